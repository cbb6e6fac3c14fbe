/*
 * Supports a document search form in two directions. GetModel loads filter rows and their linked
 * records for a document code from the domain layer, and prefills them from search values sent by
 * the client. It then strips out the status row into two flags and returns an ExtJS grid model of
 * the rest. FilterText takes the edited rows back as a delimited string and normalizes values and
 * operators. It appends a status row from two checkboxes, splits selected links into a second
 * table and asks the domain layer for the condition text. The status row, with obj_code
 * DOC_ALL_SEARCH_STAT, is shared by both: "1" or "0" in value_c, or empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters.MacroAdapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers.MacroIdentifiers;

using Allabex.Webservice.Lib;
using Allabex.Core.Data;
using Allabex.Core.Identifiers;
using Allabex.Meta.DomainObjects.OutcomeFilters;

namespace WebBudget
{
    public class FormFindDocuments
    { 
        /// <summary>
        /// Returns three items in order: the grid model, cН (true when the status value is "1") and
        /// cА (true when it is "0").
        /// </summary>
        public static object[] GetModel(ParamsClient clp)
        {
            // Options for the operator combobox, where value and text are the same. The first,
            // empty row lets a filter have no operator.
            DataTable dtCmbxData = new DataTable();
            dtCmbxData.Columns.Add("value", typeof(string));
            dtCmbxData.Columns.Add("text", typeof(string));
            dtCmbxData.Rows.Add(new object[] { "", "" });
            dtCmbxData.Rows.Add(new object[] { "=", "=" });
            dtCmbxData.Rows.Add(new object[] { "<>", "<>" });
            dtCmbxData.Rows.Add(new object[] { "Пусто", "Пусто" });
            dtCmbxData.Rows.Add(new object[] { "Шаблон", "Шаблон" });

            GetDocFilterIdentifier sqlParams = new GetDocFilterIdentifier(clp["cObjCode"], null);
            sqlParams.FilterData.DocCode = clp["cObjCode"];
            sqlParams.SearchCode = clp["sc"];
            LoadCommandArguments args = new LoadCommandArguments(null, null, sqlParams);
            // The result must hold at least two tables: table 0 with one filter row per field, and
            // table 1 with linked records keyed by OBJ_CODE and RECORD.
            DocumentEditOutcome edit = DomainProxy<DocumentEditOutcome>.ExecuteCommand(new DomainCommand<DocumentEditOutcome>(new GetDocFilterAdapter().LoadOutcome), args);
            DataTable dtData = edit.Data.Tables[0];
            DataTable dtLinks = edit.Data.Tables[1];
            // These columns must exist before AdjustBySearchFields and AdjustMacroses write into
            // them.
            dtData.Columns.Add("selectedlinks", typeof(string));
            dtData.Columns.Add("datavalue", typeof(string));

            AdjustBySearchFields(dtData, dtLinks, clp);

            bool cН = false;
            bool cА = false;
            // Only the first status row is read, and it is removed so the grid does not show it.
            // If it is missing, or its value is neither "1" nor "0", both flags stay false.
            DataRow[] dr = dtData.Select("obj_code='DOC_ALL_SEARCH_STAT'");
            if (dr.Length > 0)
            {
                cН = Utils.IsStringsEqual(dr[0]["VALUE_C"], "1");
                cА = Utils.IsStringsEqual(dr[0]["VALUE_C"], "0");
                dtData.Rows.Remove(dr[0]);
            }

            AdjustMacroses(dtData, dtLinks);

            ExtJSPattern.ExtGridModel egm = new ExtJSPattern.ExtGridModel(dtData);
            egm.ID = "gridFilter";
            egm.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(dtData);
            egm.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            // All columns start hidden, and only title, oper and text are then shown. Oper and
            // text are editable.
            foreach (ExtJSPattern.ExtColumn cl in egm.ExtColumnModel)
            {
                cl.hidden = true;
            }
            ExtJSPattern.ExtColumnModel cm = egm.ExtColumnModelOBJ;
            ExtJSPattern.ExtColumn c;
            c = cm.ByName("title");
            c.width = 200;
            c.hidden = false;
            c.align = "left";
            c.header = "Наименование";
            c = cm.ByName("oper");
            c.width = 100;
            c.hidden = false;
            c.align = "center";
            c.header = "Операция";
            c.editable = true;
            c.editor = "extColumn_combobox";
            c.cmbxData = ExtJSPattern.ExtGridModel.GetArrayData(dtCmbxData);
            c = cm.ByName("text");
            c.width = 200;
            c.hidden = false;
            c.align = "center";
            c.editable = true;
            c.header = "Значение";

            return new object[] { 
                egm,
                cН,
                cА
            };
        }
        /// <summary>
        /// Changes nothing unless both SearchFields and docValues are non-empty. Fields are
        /// comma-separated, and docValues holds one part per field at the same index, separated by
        /// "_sep1_". Within a part, "_sep2_" separates the text from a "|"-separated link list. For
        /// example, fields "A,B" with "10_sep1_x_sep2_5|7" set row A to "=" with text 10. Row B
        /// gets text "x", and its links are replaced by records 5 and 7. All spaces are removed,
        /// including spaces inside values.
        /// </summary>
        private static void AdjustBySearchFields(DataTable dtData, DataTable dtLinks, ParamsClient clp)
        {
            string searchFields = clp["SearchFields"];
            string docValues = clp["docValues"];
            if (Utils.IsStringEmpty(docValues))
            {
                return;
            }
            if (Utils.IsStringEmpty(searchFields))
            {
                return;
            }

            string[] fields = searchFields.Replace(" ", "").Split(',');
            string[] values = docValues.Replace(" ", "").Split(new string[] { "_sep1_" }, StringSplitOptions.None);
            for (int i = 0; i < fields.Length; i++)
            {
                // Quotes are doubled so a field code cannot break the DataTable.Select expression.
                // Fields with no filter row are skipped.
                DataRow[] drFilt = dtData.Select(string.Format("OBJ_CODE='{0}'", fields[i].Replace("'", "''")));
                if (drFilt.Length == 0)
                {
                    continue;
                }
                string[] v = values[i].Split(new string[] { "_sep2_" }, StringSplitOptions.None);
                // An empty TYPE is treated as text. For "i" and "n" the text is also parsed into
                // VALUE_I or VALUE_N with Convert.ToDecimal, which throws on non-numeric text.
                string dataType = Utils.IsStringEmpty(drFilt[0]["TYPE"]) ? "C" : drFilt[0]["TYPE"].ToString();
                switch (dataType.ToLower())
                {
                    case "i":
                        drFilt[0]["OPER"] = "=";
                        drFilt[0]["TEXT"] = v[0];
                        drFilt[0]["VALUE_C"] = v[0];
                        drFilt[0]["VALUE_I"] = Convert.ToDecimal(v[0]);
                        break;
                    case "n":
                        drFilt[0]["OPER"] = "=";
                        drFilt[0]["TEXT"] = v[0];
                        drFilt[0]["VALUE_C"] = v[0];
                        drFilt[0]["VALUE_N"] = Convert.ToDecimal(v[0]);
                        break;
                    default:
                        drFilt[0]["OPER"] = "=";
                        drFilt[0]["TEXT"] = v[0];
                        drFilt[0]["VALUE_C"] = v[0];
                        break;
                }
                // Links are touched only when the part contains "_sep2_". Then every existing link
                // row for the field is removed before the new ones are added.
                if (v.Length > 1)
                {
                    drFilt = dtLinks.Select(string.Format("OBJ_CODE='{0}'", fields[i].Replace("'", "''")));
                    foreach (DataRow dr in drFilt)
                    {
                        dtLinks.Rows.Remove(dr);
                    }
                    string[] links = v[1].Split(new char[] { '|' });
                    foreach (string link in links)
                    {
                        DataRow dr = dtLinks.NewRow();
                        dtLinks.Rows.Add(dr);
                        dr["OBJ_CODE"] = fields[i];
                        // An empty link part stores DBNull, any other stores the link text as the
                        // record id.
                        dr["RECORD"] = Utils.IsStringEmpty(link) ? (object)DBNull.Value : (object)link;
                    }
                }
            }
        }
        
        /// <summary>
        /// Only rows with a func are processed. For each one, func is replaced by its JavaScript
        /// form and selectedlinks is set to the comma-joined RECORD values of that row's links. For
        /// example, records 5 and 7 give "5,7". Rows without func keep a null selectedlinks.
        /// </summary>
        private static void AdjustMacroses(DataTable dtData, DataTable dtLinks)
        {
            foreach (DataRow dr in dtData.Rows)
            {
                string objCode = string.Format("{0}", dr["obj_code"]);
                string func = string.Format("{0}", dr["func"]);
                if (!Utils.IsStringEmpty(func))
                {
                    // Only the text before the first "HacksSeparatorFunction" is kept.
                    string funcString = XMLParserUserFunction.FunctionsStringJS(func).Split(new String[] { "HacksSeparatorFunction" }, StringSplitOptions.None)[0];
                    dr["func"] = funcString;
                    DataRow[] drLinks = dtLinks.Select(string.Format("obj_code='{0}'", objCode));
                    string ret=string.Empty;
                    foreach (DataRow druLink in drLinks)
                    {
                        ret += string.Format("{0},", druLink["RECORD"]);
                    }
                    // TrimEnd removes the trailing comma left by the loop, and no links gives "".
                    dr["selectedlinks"] = ret.TrimEnd(new char[]{','});
                }
            }
        }

        /// <summary>
        /// The string parsed from strData must supply the columns type, text, value_c, oper,
        /// obj_code, selectedlinks, var_code, var_code_m and var_code_n, since all of them are read
        /// or written below.
        /// </summary>
        public static string FilterText(string strData, bool chY, bool chN, string docObjCode, string docSearchCode)
        {
            DataTable dtFilt = Utils.DataTableByStringValues(null, strData, "#sep#", "#sep#", "|");
            foreach (DataRow drf in dtFilt.Rows)
            {
                // For types "c" and "n", the entered text becomes the value. For "d", an empty
                // text clears the value, and otherwise the existing value_c is kept. Other types
                // are left as they are.
                switch (drf["type"].ToString().ToLower())
                {
                    case "c":
                    case "n":
                        drf["value_c"] = drf["text"];
                        break;
                    case "d":
                        drf["value_c"] = Utils.IsStringEmpty(drf["text"]) ? string.Empty : drf["value_c"];
                        break;
                    default:
                        break;
                }
                // A row with a value but no operator gets "=".
                drf["oper"] = !Utils.IsStringEmpty(drf["value_c"]) && Utils.IsStringEmpty(drf["oper"]) ? "=" : drf["oper"];
            }
            // The first condition holds when exactly one checkbox is set, and the status value is
            // then "1" for chY or "0" for chN. The second holds when both or neither are set and
            // adds an empty status value. So exactly one status row is always appended. For
            // example, chY true and chN false gives value_c "1".
            if ((!chY && chN != false) ||
                (chY && !chN))
            {
                DataRow dr = dtFilt.NewRow();
                dr["oper"] = "=";
                dr["value_c"] = chY ? "1" : "0";
                dr["text"] = "";
                dr["type"] = "STAT";
                dr["obj_code"] = "DOC_ALL_SEARCH_STAT";
                dr["var_code"] = "STAT";
                dr["var_code_m"] = "";
                dr["var_code_n"] = "STAT_N";
                dtFilt.Rows.Add(dr);
                dtFilt.AcceptChanges();
            }
            if ((chY && chN != false) ||
                (!chY && !chN))
            {
                DataRow dr = dtFilt.NewRow();
                dr["oper"] = "";
                dr["value_c"] = "";
                dr["text"] = "";
                dr["type"] = "STAT";
                dr["obj_code"] = "DOC_ALL_SEARCH_STAT";
                dr["var_code"] = "STAT";
                dr["var_code_m"] = "";
                dr["var_code_n"] = "STAT_N";
                dtFilt.Rows.Add(dr);
                dtFilt.AcceptChanges();
            }


            // One row per selected link. Obj_code "A" with selectedlinks ",5,7," gives rows (A,5)
            // and (A,7), because the outer commas are trimmed first.
            DataTable table = new DataTable();
            table.Columns.Add("obj_code");
            table.Columns.Add("record");
            foreach (DataRow dr in dtFilt.Rows)
            {
                string objCode = string.Format("{0}", dr["obj_code"]);
                string selLink = string.Format("{0}", dr["selectedlinks"]);
                if (!Utils.IsStringEmpty(selLink))
                {
                    string[] s = selLink.Trim(new char[] { ',' }).Split(new char[] { ',' });
                    foreach (string s1 in s)
                    {
                        table.Rows.Add(new object[] { objCode, s1 });
                    }
                }
            }

            DataSet dsData = new DataSet();
            dsData.Tables.Add(dtFilt);
            dsData.Tables.Add(table);

            GetDocFilterIdentifier sqlParams = new GetDocFilterIdentifier(docObjCode, null);
            sqlParams.FilterData.DocCode = docObjCode;
            sqlParams.SearchData = dsData;
            LoadCommandArguments args = new LoadCommandArguments(null, null, sqlParams);
            // Only the first string of the domain result is returned.
            List<string> ret = DomainProxy<List<string>>.ExecuteCommand(new DomainCommand<List<string>>(new GetDocFilterAdapter().GetFilterCondition), args);
            return ret[0];
        }
    }
}
