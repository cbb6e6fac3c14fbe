/*
 * Builds a settings table for a sort or totals dialog, with columns MODE, PICTURE, CAPTION,
 * NAMECOLUMN and ORDER. The constructor creates the columns and then calls the Prepare overload
 * matching the object's runtime type. If nothing matches, for example on null, the table stays
 * empty and title stays null. Every Prepare writes the same value to MODE and PICTURE, one row per
 * column.
 */
using System;

namespace WebBudget
{
    public class DataColumnsSettings
    {
        public string title;
        public System.Data.DataTable dataSettings = new System.Data.DataTable();

        public DataColumnsSettings(object obj)
        {
            dataSettings.Columns.Add("MODE");
            dataSettings.Columns.Add("PICTURE");
            dataSettings.Columns.Add("CAPTION");
            dataSettings.Columns.Add("NAMECOLUMN");
            dataSettings.Columns.Add("ORDER", typeof(Int16));

            dataSettings.Columns["PICTURE"].Caption = ""; 

            if (obj is List) Prepare(obj as List);
            if (obj is Summator) Prepare(obj as Summator);
            if (obj is System.Web.HttpContext) Prepare(obj as System.Web.HttpContext);
        }

        /// <summary>
        /// Reads request field "s" as '|'-separated sections: section 0 holds names, 2 positions
        /// and 3 captions, each '^'-separated. Section 1 is not read. Columns named "checked", or
        /// whose position compares equal to 0, are skipped. Others start with mode 5.
        /// </summary>
        public void Prepare(System.Web.HttpContext context) 
        {
            title = "Настройка сортировки";
            System.Collections.ArrayList columns = new System.Collections.ArrayList();
            System.Collections.Hashtable col_par = new System.Collections.Hashtable();
            System.Collections.Hashtable caption = new System.Collections.Hashtable();

            string str = context.Request["s"];
            string[] col_name = str.Split('|')[0].Split('^');
            string[] col_pos = str.Split('|')[2].Split('^');
            string[] col_caption = str.Split('|')[3].Split('^');

            for (int i = 0; i < col_name.Length; i++)
            {
                if (!Utils.IsStringsEqual(col_name[i], "checked") && !Utils.IsStringsEqual(col_pos[i], (object)0))
                {
                    columns.Add(col_name[i]);
                    // Hashtable.Add throws on a duplicate column name.
                    col_par.Add(col_name[i], (int)5);
                    caption.Add(col_name[i], col_caption[i]);
                }
            }
            // The sort string has the form "name:mode|name:mode". For example, "SUMMA:1|DATE:2"
            // sets SUMMA to 1 and DATE to 2. Unknown names and entries without exactly one colon
            // are ignored, and a non-numeric mode throws FormatException.
            string sort = ExtJSPattern.ExtGridModel.GetSortSettings(context.Request["id"]);
            if (sort != null)
            {
                string[] arr = sort.Split('|');
                for (int i = 0; i < arr.Length; i++)
                {
                    string key = arr[i].Split(':')[0].Trim();
                    if (col_par.Contains(key)) 
                    {
                        if (arr[i].Split(':').Length == 2) col_par[key] = Convert.ToInt32(arr[i].Split(':')[1].Trim());
                    }
                }
            }
            foreach (string key in columns)
            {
                // ORDER is 0 for every row, so rows keep the order of the columns list.
                dataSettings.Rows.Add(new object[] { col_par[key], col_par[key], caption[key], key, 0 });
            }
        }

        /// <summary>
        /// Columns come from the saved grid order, skipping "checked" and untitled names. If that
        /// gives none, the list's default order is used instead. A null list throws.
        /// </summary>
        public void Prepare(List list)
        {
            if (list == null) throw new Exception("Не найден в кеше объект списка документа (list = null)");
            title = "Настройка сортировки";
            System.Collections.ArrayList columns = new System.Collections.ArrayList();
            System.Collections.Hashtable col_par = new System.Collections.Hashtable();
            if (!Utils.IsStringEmpty(list.GridSettings))
            {
                GridSettings gs = new GridSettings(list.GridSettings);
                if (gs.ColumnNamesOrder != null && gs.ColumnNamesOrder.Count>0)
                {
                    foreach (string name in gs.ColumnNamesOrder)
                    {
                        if (!Utils.IsStringsEqual(name, "checked") && !Utils.IsStringEmpty(list.GetColumnTitle(name)))
                        {
                            columns.Add(name);
                            col_par.Add(name, (int)5);
                        }
                    }
                }
            }
            if (columns.Count == 0)
            {
                foreach (string name in list.ColumnNamesInDefaultOrder)
                {
                    if (!Utils.IsStringsEqual(name, "checked"))
                    {
                        columns.Add(name);
                        col_par.Add(name, (int)5);
                    }
                }
            }

            // Parsed the same way as the request sort string above, so modes override the default
            // of 5.
            if (list.ListParams.StrOrderValue != null)
            {
                string[] arr = list.ListParams.StrOrderValue.Split('|');
                for (int i = 0; i < arr.Length; i++)
                {
                    string key = arr[i].Split(':')[0].Trim();
                    if (col_par.Contains(key)) 
                    {
                        if (arr[i].Split(':').Length == 2) col_par[key] = Convert.ToInt32(arr[i].Split(':')[1].Trim());
                    }
                }
            }
            foreach (string key in columns)
            {
                dataSettings.Rows.Add(new object[] { col_par[key], col_par[key], list.GetColumnTitle(key), key, 0 });
            }
        }

        /// <summary>
        /// Only columns with a non-empty title are included, starting at mode 0. Settings entries
        /// with value 2 are numbered first, then those with value 1, each in order of appearance.
        /// All other columns share the next number.
        /// </summary>
        public void Prepare(Summator summator)
        {
            if (summator == null) throw new Exception("Не найден в кеше объект сумматора (summator = null)");
            title = "Настройка итогов";
            System.Collections.Hashtable col_par = new System.Collections.Hashtable();
            System.Collections.Hashtable col_pos = new System.Collections.Hashtable();
            System.Collections.Hashtable caption = new System.Collections.Hashtable();

            string[] columns = summator.AllSelfColumnNames;
            string[] headers = summator.AllSelfColumnTitles;
            for (int i = 0; i < columns.Length; i++)
            {
                if (!Utils.IsStringEmpty(headers[i]))
                {
                    col_par.Add(columns[i], (int)0); 
                    caption.Add(columns[i], headers[i]);
                }
            }

            int order = 0;
            string[] klsts = summator.Settings.Split('|');
            for (int i = 0; i < klsts.Length; i++)
            {
                // For example, settings "A:1|B:2|C:0" with columns A, B, C and D give B mode 2 and
                // order 0, A mode 1 and order 1, and C and D mode 0 and order 2.
                if (klsts[i].IndexOf(':') != -1)
                {
                    string key = klsts[i].Split(':')[0].Trim();
                    string val = klsts[i].Split(':')[1].Trim();
                    if (Utils.IsStringsEqual(val, 2.ToString()) && col_par.Contains(key))
                    {
                        col_par[key] = Convert.ToInt32(val); 
                        col_pos[key] = order++;
                    }
                }
            }
            for (int i = 0; i < klsts.Length; i++)
            {
                if (klsts[i].IndexOf(':') != -1)
                {
                    string key = klsts[i].Split(':')[0].Trim();
                    string val = klsts[i].Split(':')[1].Trim();
                    if (Utils.IsStringsEqual(val, 1.ToString()) && col_par.Contains(key))
                    {
                        col_par[key] = Convert.ToInt32(val); 
                        col_pos[key] = order++;
                    }
                }
            }
            int allorder = order;
            foreach (string col in columns)
            {
                 string key = col;
                 if (col_par.Contains(key) && caption.Contains(key))
                 {
                     int pos = !col_pos.Contains(key) ? allorder : Convert.ToInt32(col_pos[key]);
                     dataSettings.Rows.Add(new object[] { col_par[key], col_par[key], caption[key], key, pos });
                 }
            }
            // Rows are re-selected sorted by ORDER, and the table is rebuilt from them so that
            // display follows the totals order.
            System.Data.DataRow [] rows = dataSettings.Select("", "ORDER");
            dataSettings = Utils.TableFromRows(dataSettings, rows, Utils.ModeRewrite.YES);
        }
    }
}
