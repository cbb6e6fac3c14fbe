/*
 * Turns the state of a report's controls into one parameter string. The one-argument overload
 * collects the Otbors values into a comma list and passes it to the three-argument overload. That
 * overload encodes each common control by its type, appends the Otbors list and tree value, and
 * closes the quoted literal. It then adds a trailing tuple that repeats both. Private helpers
 * quote nested values and reorder dates.
 */
using System;

namespace ReportProject
{
    public class ReportUtils
    {
        public static String createParamString(Allabex.Reports.ReportControls rcTmp)
        {

            // There is one slot per Otbors entry, kept in order; ij tracks the slot because
            // foreach gives no index.
            String[] otborsStr = new String[rcTmp.Otbors().Length];

            int ij = 0;
            foreach (Allabex.Reports.ReportOtbor ro in rcTmp.Otbors())
            {
                if (ro.Check)
                {

                    // Checked entries contribute SelectedUserSquery and unchecked ones contribute
                    // 0, so positions stay aligned with Otbors; for example, a checked 5 and an
                    // unchecked entry give 5,0.
                    otborsStr[ij] = ro.SelectedUserSquery.ToString();
                }
                else
                {
                    otborsStr[ij] = "0";
                }
                ij++;
            }

            String otbors = "";

            foreach (String ob in otborsStr)
            {
                otbors += ob + ",";
            }

            // This removes the separator after the last value; with no entries the string stays
            // empty and the overload appends nothing for it.
            otbors = otbors.TrimEnd(',');


            return createParamString(otbors, "", rcTmp);
        }

        

        public static String createParamString(String otbors, String tree1, Allabex.Reports.ReportControls rc)
        {
            // The whole parameter list is one single-quoted literal, so string values inside it
            // carry doubled quotes as ''value''.
            String param = "'";
            foreach (Allabex.Reports.ReportCommonControl elem in rc.CommonControls())
            {
                switch (elem.ControlType().ToLower())
                {
                    case "textbox":
                        param += "''" + quoteNested(elem.Value) + "'',";
                        break;
                    case "editbox":
                        param += "''" + quoteNested(elem.Value) + "'',";
                        break;
                    case "datebox":
                        // A literal null date becomes an unquoted Null; any other value is
                        // reordered by convDate and quoted.
                        if (elem.Value.ToLower() == "null")
                        {
                            param += "Null,";
                        }
                        else
                        {
                            param += "''" + quoteNested(convDate(elem.Value)) + "'',";
                        }
                        break;
                    case "optiongroup":
                    {
                        // The choice is encoded as its 1-based position in the comma-separated
                        // Source; for example, Source a,b,c with Value c gives 3. A value that is
                        // not found gives 0 here, while listbox and combobox below default to 1.
                        // With duplicates, the last match wins.
                        string[] par = elem.Source().Split(',');

                        int cnt = 1;
                        int res = 0;
                        foreach (string s1 in par)
                        {
                            if (s1 == elem.Value)
                            {
                                res = cnt;
                            }
                            cnt++;
                        }
                        param += res + ",";
                        break;
                    }
                    case "listbox":
                    {
                        string[] par1 = elem.Source().Split(',');

                        int cnt1 = 1;
                        int res1 = 1;
                        foreach (string s1 in par1)
                        {
                            if (s1 == elem.Value)
                            {
                                res1 = cnt1;
                            }
                            cnt1++;
                        }
                        param += res1 + ",";
                        break;
                    }
                    case "combobox":
                    {
                        String[] par2 = elem.Source().Split(',');

                        int cnt2 = 1;
                        int res2 = 1;
                        foreach (string s1 in par2)
                        {
                            if (s1 == elem.Value)
                            {
                                res2 = cnt2;
                            }
                            cnt2++;
                        }
                        param += res2 + ",";
                        break;
                    }
                    case "checkbox":

                        // The comparison ignores case, so Вкл. and ВКЛ. both give 1; any other
                        // value gives 0.
                        if (elem.Value.ToLower() == "вкл.")
                            param += "1,";
                        else
                            param += "0,";

                        break;
                    default:
                        // Unknown control types are inserted raw, without quoting.
                        param += elem.Value + ",";
                        break;
                }
            }


            // TrimEnd drops every trailing comma, including one that ended the last raw value.
            param = param.TrimEnd(',');

            //Добавляю в конец параметров строку с отборами и tree   
            if (otbors != "")
            {
                // If param still equals the opening quote, no control produced anything, so no
                // leading comma is needed.
                if (param != "'")
                    param += "," + otbors;
                else
                    param += otbors;
            }

            if (tree1 != "")
            {
                //если не 1-й параметр то поставить запятую
                if (param != "'")
                    param += "," + tree1;
                else
                    param += tree1;
            }

            param += "'";
            //Строчка для окна ПАРАМЕТРЫ
            param += String.Format(",'','','{0}','{1}'", otbors, tree1);
            return param;
        }


        /// <summary>
        /// Удваивает кавычки значения для строки, вложенной в строковый параметр
        /// </summary>
        private static String quoteNested(String value)
        {
            if (value == null) return null;
            // Each quote becomes four because the value sits two quoting levels deep, inside
            // ''...'' within the outer literal; for example, it's becomes it''''s. A null value
            // passes through and concatenates as empty.
            return value.Replace("'", "''''");
        }

        /// <summary>
        /// Получает дату в формате dd.MM.yyyy возвращает дату в формате yyyyMMdd 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static String convDate(String date)
        {
            // A literal null yields null; the datebox case already handles null before calling
            // here.
            if (date.ToLower() == "null") return null;

            String convDateVar = "";

            String forDivide = date;

            int firstDot = forDivide.IndexOf(".");

            forDivide = forDivide.Substring(firstDot + 1);

            int lastDot = forDivide.IndexOf(".");

            forDivide = forDivide.Substring(lastDot + 1);

            convDateVar = forDivide.ToString();
            // For input D.M.Y, firstDot is the length of D. After the first cut, lastDot is the
            // dot's index within M.Y, which equals the length of M, so it works as the length
            // here. The result is Y then M then D, which is yyyyMMdd order.
            convDateVar += date.Substring(firstDot + 1, lastDot);
            convDateVar += date.Substring(0, firstDot);

            return convDateVar;
        }
    }
}
