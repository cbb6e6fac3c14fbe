/*
 * Builds and delivers reports and printed documents for one web request, driven by query-string
 * values and settings that earlier pages left in WBCache. Page_Load decodes the request and picks
 * a print template, then saves the legacy selection values through saveOtbors1 before handing off
 * to repDown. repDown has two paths. With a mode, it copies the user's choices into the cached
 * ReportControls, saves them, builds a positional SQL parameter string and fetches data through
 * SqlCommon.getData or streams it into DBF files. Without a mode, it loads document data with
 * getDocData. The result then goes to an XML file, an HTML document page, the ExportDBF/Excel
 * package flow (excelGenerate) or the template generator (dllGenerate). The instance fields carry
 * state between these steps, so repDown must run after Page_Load has filled them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Allabex.Reports;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using Microsoft.ApplicationBlocks.Data;
using System.Text;
using DexportDBF;
using System.Drawing.Design;
using System.Drawing;
using System.Data.SqlTypes;
using Allabex.Core.ReportManager;
using Allabex.Core.ReportManager.Enumerators;
using Allabex.Core.ReportGenerator;
using ReportProject;
namespace WebBudget
{
	/// <summary>
	/// Implements IRequiresSessionState so Session.SessionID can be passed to ExportDBF.
	/// </summary>
	public class ReportCreate : System.Web.UI.Page,System.Web.SessionState.IRequiresSessionState
	{
        /// <summary>
        /// Control set for the current report, read from WBCache under "reportControl"+repNum. It
        /// stays null on the document path (mode null), and later code checks for that before use.
        /// </summary>
        private ReportControls rc;
        /// <summary>
        /// Request state shared by repDown, excelGenerate and reportGenerateWithAdapter. checks,
        /// texts and options hold "$"-separated "code*value" entries. otbors is a comma list of
        /// selection links that goes into the parameter string.
        /// </summary>
        private string repNum = "", nameRep = "", checks = "", texts = "", otbors = "", options, otVals = "";
        /// <summary>
        /// tree is a comma list with one chosen tree link per ReportTree, in rc.Trees() order.
        /// combo holds "code=index" pairs separated by commas. group holds a grouping link,
        /// possibly wrapped in '$'.
        /// </summary>
        private string tree = "", treeNames = "", combo = "", group = "", otLinks = "", otAdd = "";
        public Hashtable columnsTypes;
        /// <summary>
        /// Set in Page_Load to true when the report code starts with "SQUERY_". It picks the
        /// getData flag and the tail that createParamString appends.
        /// </summary>
        private bool tp;
        private string repGen;
        /// <summary>
        /// Number of DBF tables written by reportGenerateWithAdapter. excelGenerate later passes it
        /// to ExportDBF.
        /// </summary>
        private int c_dataCount = 0;
        /// <summary>
        /// Parameter string built in repDown. reportGenerateWithAdapter reads it back from this
        /// field.
        /// </summary>
        private string param;
        /// <summary>
        /// repDown sets this to true at its start. It is cleared either from the row count of the
        /// "data" table or by reportGenerateWithAdapter once a result set exists.
        /// </summary>
        private bool emptyRep=false;
        private int tableNum;
        private string objCode;
        private string resDocCode;
        private string OpenDocument;
        private string reportCode;
        protected System.Web.UI.WebControls.Label LbNameRep;
        protected System.Web.UI.WebControls.Label LbResult;
        protected System.Web.UI.WebControls.Label LbResult0;
        protected System.Web.UI.WebControls.Label LbResult1;
        protected System.Web.UI.WebControls.TextBox TbProtokol;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        /// <summary>
        /// Stores one legacy selection (otbor, an object_var link) and its value for the current
        /// user. Null otbor returns -2 and "0" returns -1; otherwise the result is 0. Page_Load
        /// turns both negative codes into messages. The dict argument is not read.
        /// </summary>
        public static int saveOtbors1(string dict, string val, string links, string otbor)
        {
            if (otbor != null)
            {

                if (otbor == "0")
                {
                    Logger.Error("Вариант не соответствует отчету!");
                    return -1;
                }

                // Follows otbor to its own link_self row, then to that row's object, to find the
                // report object's code. The property set written below depends on the "SQUERY_"
                // prefix of that code.
                string code = (SqlCommon.ExecuteScalar(String.Format("select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link={0}))", otbor)));
                // The reverse of the page-level tp: true here means the report is not an SQUERY_
                // report, so the QUERY_OTBOR_* properties are written.
                bool tp = !code.StartsWith("SQUERY_");
                string otbs = "";
                int i = 0;
                string otb = otbor;
                // Clears the links stored for this selection before re-adding the ones in the
                // comma list. Without this step, links removed by the user would stay saved.
                NewLib.clearOVR(otb);
                if (links != "")
                {
                    string[] link = links.Split(',');
                    for (int j = 0; j < link.Length; j++)
                    {
                        i++;
                        NewLib.addOVR(otb, link[j]);
                    }
                }
                // The CHECK property becomes "1" when at least one link was added and ""
                // otherwise. For example, links "12,15" give i=2 and otbs "1".
                if (i > 0)
                    otbs = "1";
                // Doubles single quotes so the value can sit inside the '{1}' literal of the
                // update or insert statement.
                if (val != null) val = val.Replace("'", "''");
                if (tp)
                {
                    // Upserts the value: it counts the existing rows for this property and updates
                    // them if any exist, otherwise it inserts one row owned by the current user.
                    // The CHECK property is then handled the same way.
                    int cnt = 0;
                    cnt = Convert.ToInt32(SqlCommon.ExecuteScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')", otb)));
                    if (cnt != 0)
                        SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", otb, val));
                    else
                        SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{1}',{2}", otb, val, UserID.Current.UID));

                    cnt = Convert.ToInt32(SqlCommon.ExecuteScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otb)));
                    if (cnt != 0)
                        SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", otb, otbs));
                    else
                        SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{1}',{2}", otb, otbs, UserID.Current.UID));
                }
                else
                {
                    // Same upsert pattern as the branch above, but for the SQUERY_OTBOR_VALUE and
                    // SQUERY_OTBOR_CHECK properties.
                    int cnt1 = 0;
                    cnt1 = Convert.ToInt32(SqlCommon.ExecuteScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otb)));
                    if (cnt1 != 0)
                        SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", otb, val));
                    else
                        SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{1}',{2}", otb, val, UserID.Current.UID));

                    cnt1 = Convert.ToInt32(SqlCommon.ExecuteScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otb)));
                    if (cnt1 != 0)
                        SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", otb, otbs));
                    else
                        SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{1}',{2}", otb, otbs, UserID.Current.UID));


                }
                return 0;
            }
            else
                return -2;
        }

        /// <summary>
        /// Turns "DD.MM.YYYY" into "YYYYMMDD" for the parameter string. For example, "12.34.5678"
        /// gives pos1=2, then "34.5678" gives pos2=2, leaving "5678"; the result is "5678" + "34" +
        /// "12" = "56783412". pos2 is used as the length of the middle part. "null" in any case and
        /// empty input return null.
        /// </summary>
        private string convDate(string date)
        {
            // A null date makes this ToLower call throw before the IsNullOrEmpty check is reached.
            // Only the literal text "null" reaches the first return.
            if (date.ToLower() == "null") return null;
            if (string.IsNullOrEmpty(date)) return null;
            string selectDate = "";
            string dTmp = date;
            int pos1 = dTmp.IndexOf(".");
            dTmp = dTmp.Substring(pos1 + 1);
            int pos2 = dTmp.IndexOf(".");
            dTmp = dTmp.Substring(pos2 + 1);
            selectDate = dTmp + date.Substring(pos1 + 1, pos2) + date.Substring(0, pos1);
            return selectDate;
        }

        /// <summary>
        /// Remembers the active variant of report repNum for the user in the SQUERY_USER_VARIANT
        /// property. It updates the row if one exists and inserts otherwise. If the query returns
        /// no table, nothing is written.
        /// </summary>
        public static void saveVariant(string variant, string user, string repNum)
        {
            if (variant != null) variant = variant.Replace("'", "''");
            DataSet dsStatus = SqlCommon.ExecuteDataSet(String.Format("select value from object_var_values where link_up ={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}", repNum, user));
            if (dsStatus != null && dsStatus.Tables.Count > 0 && dsStatus.Tables[0].Rows.Count > 0)
                SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{2}' where link_up ={0} and property=(select top 1 link from s_objects where code='SQUERY_USER_VARIANT') and users={1}", repNum, user, variant));
            else
                if (dsStatus != null && dsStatus.Tables.Count > 0 && dsStatus.Tables[0].Rows.Count == 0)
                    SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,users,value) select top 1 {0}, link,{1},'{2}' from s_objects where code='SQUERY_USER_VARIANT'", repNum, user, variant));
        }


        /// <summary>
        /// Builds the parameter list that repDown passes to SqlCommon.getData: one positional value
        /// per common control in rc order, then the selection links and the tree links. All of it
        /// sits inside one outer quoted literal, followed by extra arguments. Text values are
        /// wrapped in '' and their quotes become '''' because they are nested two literal levels
        /// deep.
        /// </summary>
        private string createParamString(string otbors, string tree1)
        {
            string param = "'";
            foreach (ReportCommonControl rcc in rc.CommonControls())
            {
                switch ((rcc.ControlType().ToLower()))
                {
                    case "textbox":
                        {
                            // A null Value becomes an empty text value rather than failing. For
                            // example, a'b becomes ''a''''b''.
                            param += "''" + (rcc.Value ?? "").Replace("'", "''''") + "'',";
                            break;
                        }
                    case "editbox":
                        {
                            param += "''" + (rcc.Value ?? "").Replace("'", "''''") + "'',";
                            break;
                        }
                    case "datebox":
                        {
                            // Date controls take the text "null" as SQL Null (unquoted). Any other
                            // value goes through convDate, so a null Value throws here.
                            if (rcc.Value.ToLower() == "null")
                            {
                                param += "Null,";
                                break;
                            }
                            param += "''" + convDate(rcc.Value) + "'',";
                            break;
                        }
                    // Sends the 1-based position of Value in the comma-separated Source, or 0 when
                    // nothing matches. For example, Source "A,B,C" and Value "B" give 2. When
                    // duplicates exist, the last match wins.
                    case "optiongroup":
                        {
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 0;
                            foreach (string str in values)
                            {
                                if (str == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    // Like optiongroup, but an unmatched value falls back to position 1 instead of
                    // 0.
                    case "listbox":
                        {
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 1;
                            foreach (string str in values)
                            {
                                if (str == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    // Same 1-based lookup as listbox. repDown had already turned the incoming
                    // index into the item text, so this turns it back into a position.
                    case "combobox":
                        {
                            string val;
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 1;
                            foreach (string str in values)
                            {
                                val = str;
                                if (val == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    // Checkbox values are the captions repDown assigns: "Вкл." sends 1, and
                    // anything else sends 0.
                    case "checkbox":
                        {
                            if (rcc.Value.ToLower() == "вкл.")
                            {
                                param += "1,";
                                break;

                            }
                            param += "0,";
                            break;
                        }

                    // Other control types are sent as they are, with no quoting.
                    default:
                        {
                            param = param + rcc.Value + ",";
                            break;
                        }

                }
            }

            // Removes the trailing comma left by the last control before the selection and tree
            // lists are joined.
            param = param.TrimEnd(',');

            if (otbors != "")
            {
                // The check against "'" avoids a leading comma when no controls produced values.
                if (param != "'")
                    param = param + "," + otbors;
                else
                    param = param + otbors;
            }

            if (tree1 != "")
            {
                if (param != "'")
                    param = param + "," + tree1;
                else
                    param = param + tree1;
            }

            // Closes the outer literal. A full example: a textbox "a'b", a checked checkbox,
            // otbors "5", an empty tree and tp false give "'''a''''b'',1,5','','',5".
            param += "'";

            // SQUERY reports get the selection and tree lists again as two separate quoted
            // arguments. Other reports get the selection list unquoted, or two empty strings when
            // it is empty.
            if (tp)
            {
                param += String.Format(",'','','{0}','{1}'", otbors, tree1);
            }
            else
                if (otbors != "" && otbors != null)
                    param += String.Format(",'','',{0}", otbors);
                else
                    param += ",'',''";

            return param;
        }
         /// <summary>
         /// Same as createParamString, but adds a final positional value 1 inside the outer
         /// literal. repDown uses it for mode "3", the XML export.
         /// </summary>
         private string createParamStringForXML(string otbors, string tree1)
        {
            string param = "'";
            foreach (ReportCommonControl rcc in rc.CommonControls())
            {
                switch ((rcc.ControlType().ToLower()))
                {
                    case "textbox":
                        {
                            param += "''" + (rcc.Value ?? "").Replace("'", "''''") + "'',";
                            break;
                        }
                    case "editbox":
                        {
                            param += "''" + (rcc.Value ?? "").Replace("'", "''''") + "'',";
                            break;
                        }
                    case "datebox":
                        {
                            if (rcc.Value.ToLower() == "null")
                            {
                                param += "Null,";
                                break;
                            }
                            param += "''" + convDate(rcc.Value) + "'',";
                            break;
                        }
                    case "optiongroup":
                        {
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 0;
                            foreach (string str in values)
                            {
                                if (str == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    case "listbox":
                        {
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 1;
                            foreach (string str in values)
                            {
                                if (str == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    case "combobox":
                        {
                            string val;
                            string[] values = rcc.Source().Split(',');
                            int i = 1;
                            int j = 1;
                            foreach (string str in values)
                            {
                                val = str;
                                if (val == rcc.Value) j = i;
                                i++;
                            }
                            param = param + j + ",";
                            break;
                        }
                    case "checkbox":
                        {
                            if (rcc.Value.ToLower() == "вкл.")
                            {
                                param += "1,";
                                break;

                            }
                            param += "0,";
                            break;
                        }

                    default:
                        {
                            param = param + rcc.Value + ",";
                            break;
                        }

                }
            }

            param = param.TrimEnd(',');
            if (otbors != "")
            {
                if (param != "'")
                    param = param + "," + otbors;
                else
                    param = param + otbors;
            }

            if (tree1 != "")
            {
                if (param != "'")
                    param = param + "," + tree1;
                else
                    param = param + tree1;
            }
            // Adds the extra flag, with a comma only when something already follows the opening
            // quote. For example, with no controls and no lists the result starts with "'1'".
            if (param != "'")
                param = param + ",1";
            else
                param = param + "1";

            param += "'";

            if (tp)
            {
                param += String.Format(",'','','{0}','{1}'", otbors, tree1);
            }
            else
                if (otbors != "" && otbors != null)
                    param += String.Format(",'','',{0}", otbors);
                else
                    param += ",'',''";

            return param;
        }


        /// <summary>
        /// Main flow for one request. It normalises the incoming selections, fetches the data
        /// (report or document) and sends it to the output chosen by mode and by
        /// UserID.Current.ExportDBFmethod. Response.Redirect without a second argument ends the
        /// request, so each redirect below stops the method.
        /// </summary>
        private void repDown(string repNum1, string checks1, string texts1, string options1, string otbors1, string tree1, string mode, string print, string nMode, string cShablon)
        {
            // Starts as "empty". Only the row check below or reportGenerateWithAdapter can change
            // it.
            emptyRep = true;
            repNum = repNum1; checks = checks1; texts = texts1; otbors = otbors1;

            options = "";
            if (options1 != null)
            {
                // Rewrites "code_value" entries split on the last underscore into "code*value",
                // the format the matching loop below expects. For example, "Opt_1_2$Flag_0$"
                // becomes "Opt_1*2$Flag*0".
                string otbsTrim = options1.TrimEnd('$');
                string[] mas = otbsTrim.Split('$');
                foreach (string str123 in mas)
                {
                    if (str123 != null && str123 != "")
                    {
                        string codeOption = str123.Substring(0, str123.LastIndexOf('_'));
                        string valOption = str123.Substring(str123.LastIndexOf('_') + 1);
                        options += codeOption + "*" + valOption + "$";
                    }
                }
                options = options.TrimEnd('$');
            }

            DataSet ds = new DataSet("ds");

            if (checks == null) checks = "";
            if (texts == null) texts = "";
            if (options == null) options = "";
            if (otbors == null) otbors = "";
            if (tree == null) tree = "";
            if (combo == null) combo = "";
            // An empty mode is treated like a missing one, which selects the document path in the
            // else branch further down.
            if (mode == "") mode = null;
            if (mode != null)
            {
                rc = WBCache.Get("reportControl" + repNum) as ReportControls;
                // Without cached controls the page returns with nothing rendered.
                if (rc == null) return;

                //сохраняем варианты пользователя
                if (rc.UseVariant())
                {
                    saveVariant(rc.getActiveVariant(), UserID.Current.UID, repNum);
                }
                string[] mas;
                if (options != "")
                {
                    // Combo pairs "Cb1=2,Cb2=1" become "Cb1*2$Cb2*1", so every source uses the
                    // "code*value" form joined by '$'.
                    string checkString = (checks + texts + options + '$' + combo.Replace('=', '*').Replace(',', '$')).TrimEnd('$');
                    mas = checkString.Split('$');
                }
                else
                {
                    string checkString = (checks + texts + combo.Replace('=', '*').Replace(',', '$')).TrimEnd('$');
                    mas = checkString.Split('$');
                }

                // Each tree gets the entry at the same index in the comma list. tree therefore
                // needs at least as many entries as rc.Trees(), or the index goes out of range.
                string[] trees = tree.Split(',');
                for (int i = 0; i < rc.Trees().Length; i++)
                {
                    saveTree(trees[i], rc.Trees().GetValue(i) as ReportTree);
                }

                foreach (ReportCommonControl rcc in rc.CommonControls())
                {
                    foreach (string str in mas)
                    {
                        // Codes match case-insensitively. Each entry must contain '*', or index 1
                        // of the split does not exist.
                        if (rcc.Code().ToLower() == str.Split('*')[0].ToLower())
                        {
                            string val = str.Split('*')[1];
                            if (rcc.ControlType().ToUpper().Trim() == "CHECKBOX")
                            {
                                // Incoming checkbox values are "true"/"false"; they are stored as
                                // the on/off captions that createParamString tests for.
                                if (val.ToLower().Trim() == "true")
                                {
                                    val = "Вкл.";
                                }
                                else
                                {
                                    val = "Выкл.";
                                }

                            }
                            if (rcc.ControlType().ToUpper().Trim() == "OPTIONGROUP")
                            {
                                string[] values = rcc.Source().Split(',');
                                // Option groups arrive as a 0-based index into Source, with "-1"
                                // meaning no choice. For example, Source "A,B,C" and "1" give "B".
                                if (val != "-1")
                                    val = values[Convert.ToInt32(val)];
                                else
                                    val = "";
                            }

                            if (rcc.ControlType().ToUpper().Trim() == "COMBOBOX")
                            {
                                string[] values = rcc.Source().Split(',');
                                // Combo boxes arrive as a 1-based index. For example, "1" selects
                                // the first item of Source.
                                val = values[Convert.ToInt32(val) - 1];
                            }

                            //SaveSettings
                            if (rcc.Save())
                            {
                                saveControl(rcc.SelectedLink(), val, UserID.Current.UID);
                            }
                            rcc.Value = val;
                        }
                    }
                }
                // Runs before the parameter string is built, so the order Sort leaves in
                // CommonControls is the order of the positional values.
                rc.Sort();

                if (mode == "3") param = createParamStringForXML(otbors, tree);
                else param = createParamString(otbors, tree);

                DataSet ds1 = null;
                if (group != null)
                {
                    if (group.Trim('$') != "")
                    {
                        group = group.Trim('$');
                        // Reads the grouping fields (field code, order, name, checked) of the
                        // grouping link. The rows are only used to decide which grouping link is
                        // valid; the link itself goes to data loading.
                        ds1 = SqlCommon.ExecuteDataSet(String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", group.Trim('$')));
                        if (ds1.Tables[0].Rows.Count == 0)
                        {
                            // No fields found: it takes the owning report from link_self, runs
                            // M_UPDATE_SQUERY_GROUP for it, and reads the fields again.
                            object linkSelf = SqlCommon.ExecuteScalar("select link_self from object_var where link=" + group);
                            if (linkSelf == DBNull.Value || linkSelf == null)
                            {
                                Logger.Error("При выгрузке группировки не удалось получить линк на отчет");
                            }
                            else
                            {
                                SqlCommon.ExecuteNonQuery("EXECUTE M_UPDATE_SQUERY_GROUP " + linkSelf);
                                ds1 = SqlCommon.ExecuteDataSet(String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", group));
                            }
                        }
                        if (ds1.Tables[0].Rows.Count == 0)
                        {
                            // Still no fields: it falls back to the base grouping in link_state.
                            // If that has fields, group becomes the base link; otherwise grouping
                            // is dropped. When the base lookup fails, ds1 keeps its earlier empty
                            // result, which also leads to null.
                            object baseGrId = SqlCommon.ExecuteScalar("select link_state from object_var where link=" + group);
                            if (baseGrId == DBNull.Value || baseGrId == null)
                            {
                                Logger.Error("При выгрузке группировки не удалось получить линк на базовую группировку");
                            }
                            else
                            {
                                ds1 = SqlCommon.ExecuteDataSet(String.Format("select (select convert(varchar(20),max(value)) from object_var_values where link_up=ov.link and property=dbo.PROP_ID('SQUERY_FIELD_CODE')) as FIELD, \tovt.orders, convert(varchar(254),ovt.name) as name, ovt.checked from object_var_tree ovt, object_var ov where ovt.record=ov.link and ovt.link_up={0} order by ovt.orders", baseGrId));
                            }
                            if (ds1.Tables[0].Rows.Count > 0)
                            {
                                group = baseGrId.ToString();
                            }
                            else
                            {
                                group = null;
                            }
                        }
                    }
                    else
                    {
                        ds1 = null; group = null;
                    }
                }

                // Method 5 streams the result sets directly into DBF files, and ds is left without
                // tables. The emptiness check further down is skipped for this method.
                if (UserID.Current.ExportDBFmethod == 5)
                {
                    reportGenerateWithAdapter(group);
                }
                else
                //собственно получение данных

                {
                    //получение параметров для формирования документа
                    string docParamNames =  WBCache.Get("docParamNamesFor" + rc.Link()) != null ? WBCache.Get("docParamNamesFor" + rc.Link()).ToString() : null;
                    // Document-related settings for this report are read from WBCache under keys
                    // built from rc.Link(). Missing entries are passed as null.
                    string param1 = WBCache.Get("param1For" + rc.Link()) != null ? WBCache.Get("param1For" + rc.Link()).ToString() : null;
                    string param2 = WBCache.Get("param2For" + rc.Link()) != null ? WBCache.Get("param2For" + rc.Link()).ToString() : null;
                    objCode = WBCache.Get("ObjCodeFor" + rc.Link()) != null ? WBCache.Get("ObjCodeFor" + rc.Link()).ToString() : null;
                    string rn = WBCache.Get("rnFor" + rc.Link()) != null ? WBCache.Get("rnFor" + rc.Link()).ToString() : null;
                    string links = WBCache.Get("linksFor" + rc.Link()) != null ? WBCache.Get("linksFor" + rc.Link()).ToString() : null;
                    OpenDocument = WBCache.Get("OpenDocumentFor" + rc.Link()) != null ? WBCache.Get("OpenDocumentFor" + rc.Link()).ToString() : null;
                    resDocCode = WBCache.Get("resDocCodeFor" + rc.Link()) != null ? WBCache.Get("resDocCodeFor" + rc.Link()).ToString() : null;
                    if (tp)
                        SqlCommon.getData(ds, repNum, param, true, group, docParamNames, param1, param2, objCode, rn, links);
                    else
                        SqlCommon.getData(ds, repNum, param, false, group, docParamNames, param1, param2, objCode, rn, links);
                }

            }
            else
                ds = getDocData(repNum, print, nMode, cShablon);

            if (ds == null)
            {
                // Stores the text for Message.aspx, then redirects there.
                WBCache.Set("Ошибка получения данных.", "Message");
                Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
            }

            if (mode == "3")
            {
                string path_temp = PathProvider.Current.CommonPhisical +@"\XmlTemp";
                if(!Directory.Exists(path_temp))
                    Directory.CreateDirectory(path_temp);
                // The file name is the report number plus the current short date and time, with
                // '.' and ':' turned into '_' so they form a valid path segment.
                string path = path_temp + "\\" + repNum.ToString() + "_" +
                    DateTime.Now.ToShortDateString().Replace('.','_') + "_" +
                    DateTime.Now.ToShortTimeString().Replace('.','_').Replace(':','_') + ".xml";
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate,FileAccess.Write);
                StreamWriter Sw = new StreamWriter(fs, Encoding.UTF8);

                try
                {
                    // Writes only the "name" column of the first row of the first table. The data
                    // source is expected to return the XML text there.
                    Sw.WriteLine(ds.Tables[0].Rows[0]["name"].ToString());
                    // The link goes to the same XmlTemp path under the common virtual root, with
                    // backslashes turned into URL slashes.
                    string st = String.Format("<a href={0} id='repVP' target='_blank'>XML-файл(Нажмите, чтобы открыть)</a>", PathProvider.Current.CommonVirtual +"/"+ path.Substring(path.IndexOf("XmlTemp")).Replace("\\","/"));
                    LbResult1.Text += st + "<br/>";
                    LbResult0.Visible = LbResult1.Visible = true;
                    Sw.Close();
                    Sw.Dispose();
                    fs.Close();
                    fs.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Ошибка генерации xml файла отчета {0}", repNum), ex);
                    Sw.Close();
                    Sw.Dispose();
                    fs.Close();
                    fs.Dispose();
                    throw ex;
                }
                return;

            }

            if (mode == "2")
            {//Документ
                docGenerate(ds);
                return;

            }
            
            // ds.Tables["data"] must exist for the other methods. A missing table makes Rows throw
            // here.
            if (UserID.Current.ExportDBFmethod != 5)
                emptyRep = ds.Tables["data"].Rows.Count == 0;
            if (emptyRep)
            {
                WBCache.Set("Документ пуст.", "Message");
                Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
                return;
            }

            string siteURL = UserID.Current.RealServerAddress;
            // Report settings are looked up by the active variant when variants are used, else by
            // the report link, and on the document path (no rc) by repNum.
            DataTable repNastr = (rc != null)
                ? rc.UseVariant()
                    ? NewLib.getRepNastr(rc.getActiveVariant(),mode, texts, checks,combo,options,otVals,treeNames)
                    : NewLib.getRepNastr(rc.Link().ToString(), mode,texts, checks, combo, options, otVals, treeNames)
                : NewLib.getRepNastr(repNum, mode, texts, checks, combo, options, otVals, treeNames);
            string repType = Request.QueryString["repType"];
            string primary = Request.QueryString["primary"];
            // A primary-document request forces format "3", which the switch in dllGenerate maps
            // to Word 2007.
            if (primary == "1") repType = "3";
            // With no repType in the query, the server-wide NASTR_SERVER_REPORT_MODE setting is
            // used if exactly one such object exists, and 0 otherwise.
            if (repType == null) repType = SqlCommon.ExecuteScalar(string.Format("declare @tmp1 int select @tmp1=/*dbo.get_val_case('{0}','REPMAKER_FORMAT',0)*/null if(@tmp1 is null ) if (select count(*) from s_objects where code='NASTR_SERVER_REPORT_MODE')=1 select dbo.get_val_case('NASTR_SERVER_REPORT_MODE','case_value',0) else select 0 else select @tmp1", repNum.Replace("*", "").Replace("'", "''")));
            // Format "4" is folded into "1"; both are treated as Excel 1997.
            if(repType == "4") repType = "1";

            if (UserID.Current.ExportDBFmethod == 5)
            {
                excelGenerate(ds, siteURL, mode, cShablon, repNastr);
                return;
            }
            dllGenerate(ds, mode, cShablon, repType, repNastr, primary);
        }

        /// <summary>
        /// Saves the tree link the user chose. With LinkForSave 0, it upserts the user's object_var
        /// row tied to the tree (link_state holds the choice, name holds its name). Otherwise, it
        /// upserts the SQUERY_TREE_LINK value under LinkForSave.
        /// </summary>
        private void saveTree(string tree, ReportTree rt)
        {
            string user = UserID.Current.UID;
            string link;
            string linkState;
            string linkObj;
            if (rt.LinkForSave == 0)
            {
                link = SqlCommon.ExecuteScalar(String.Format("select top 1 link from object_var where link_self={0} and users={1}", rt.Link(), user));
                // Copies the chosen node's name so the saved row shows it. The name has its quotes
                // doubled before it goes into the SQL literal.
                linkState = SqlCommon.ExecuteScalar(String.Format("select top 1 name from object_var where link={0}", tree));
                if (linkState != null) linkState = linkState.Replace("'", "''");
                if (link != null)
                {

                    SqlCommon.ExecuteNonQuery(String.Format("update object_var set link_state={0},name='{1}' where link={2}", tree, linkState, link));
                }
                else
                {
                    // A new row is created as an object of type SQUERY_LINK_USER_TREE, owned by
                    // the current user.
                    linkObj = SqlCommon.ExecuteScalar("select top 1 link from s_objects where code='SQUERY_LINK_USER_TREE'");
                    //(Код объектов обмена) для сохранения
                    SqlCommon.ExecuteNonQuery(String.Format("insert into object_var(object,name,users,link_self,link_state) values({0},'{1}',{2},{3},{4})", linkObj, linkState, user, rt.Link(), tree));
                }
            }
            else
            {
                //обновлять
                int link1 = rt.LinkForSave;
                link = link1.ToString();
                string prop = SqlCommon.ExecuteScalar("select top 1 link from s_objects where code='SQUERY_TREE_LINK'");
                string valLink = SqlCommon.ExecuteScalar(String.Format("select top 1 link from object_var_values where LINK_UP={0} AND PROPERTY={2} AND USERS={1}", link, user, prop));
                if (valLink != null)
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values SET VALUE={0} where link={1}", tree, valLink));
                else
                    SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,property,value,users) values({0},'{1}',{2},{3})", link, prop, tree, user));
            }

        }

        /// <summary>
        /// Mode "2" output. With OpenDocument "1", it hands the data back to the opener page
        /// through a startup script and closes the window. Otherwise, it renders the DataSet to a
        /// static HTML file and redirects the browser to it.
        /// </summary>
        private void docGenerate(DataSet ds)
        {
            if (OpenDocument == "1")
            {
                // The prepared array needs at least four elements, because indexes 0–3 are put
                // into the script.
                string [] parStr = FormData.PrepareDataByEditDocSp(resDocCode, new Allabex.Core.DomainObjects.SchemableRelationalOutcome { Data = ds });
                StringBuilder result = new StringBuilder();

                result.Append(string.Format("var res=['{1}','{2}','{3}','{4}'];\r\n" +
                "EditDocSP_AfterGetDocumentData(res, '{0}');window.close();", resDocCode, parStr[0], parStr[1], parStr[2], parStr[3]));
                ClientScript.RegisterStartupScript(GetType(), "openDoc", result.ToString(), true);
                return;
            }

            if (ds == null || ds.Tables.Count == 0) return;
            string htmlStr = HTMLReport.GetHtmlCode(ds).HTMLCode;
            // The tick count gives the file name, so successive requests write to different files.
            string Name = DateTime.Now.Ticks.ToString();
            string p = string.Format("{0}\\{1}.html", PathProvider.TempFolder, Name);
            // Written in code page 1251, so the HTML is read in that encoding.
            System.IO.File.WriteAllText(p, htmlStr, Encoding.GetEncoding(1251));
            Response.Redirect(PathProvider.Current.MapCommonVirtual("") + Name + ".html");
            
        }

        /// <summary>
        /// Upserts the user's saved value (SQUERY_NASTR_VALUE) for one control link. The text
        /// "null" in any case is written without quotes so SQL stores NULL. Other values are quoted
        /// with their quotes doubled.
        /// </summary>
        public static void saveControl(int link, string val, string user)
        {
            string cnt = SqlCommon.ExecuteScalar(String.Format("select count(*) from object_var_values where link_up={0} and users={1} and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user));
            if (cnt == "0")
            {
                if (val.ToLower() != "null") SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,users,value, property) select {0},{1},'{2}',(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val.Replace("'", "''")));
                else
                    SqlCommon.ExecuteNonQuery(String.Format("insert into object_var_values(link_up,users,value, property) select {0},{1},{2},(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val));
            }
            else
            {
                if (val.ToLower() != "null") SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{2}' where link_up={0} and users={1} and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val.Replace("'", "''")));
                else
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value={2} where link_up={0} and users={1} and property=(select link from s_objects where code='SQUERY_NASTR_VALUE')", link, user, val));
            }

        }

        /// <summary>
        /// Default output path. It finds the title and the template, builds the files with the
        /// Allabex Generator in the format selected by repType, then shows links to the files or
        /// the error protocol in the page labels.
        /// </summary>
        private void dllGenerate(DataSet ds, string mode, string cShablon, string repType, DataTable repNastr, 
            string primary)
        {
            string titleStr = "";
            //получение заголовка
            if (mode == null)
            {
                // The title comes from the report's TITLE property when there is no mode, and from
                // the variant's name when mode is "1". Other modes leave it empty.
                titleStr = SqlCommon.GetScalar(String.Format("select dbo.get_val('{0}','TITLE',null)", repNum.Replace("'", "''")));
            }
            if (mode == "1")
            {
                titleStr = SqlCommon.GetScalar(String.Format("select top 1 name from object_var where link={0}",Convert.ToInt32(repNum)));
            }
            LbNameRep.Text = titleStr;
            Logger.Debug("Получение названия шаблона");
            //получение параметров
            string shablFn = NewLib.CalcTemplName(repNum, mode, cShablon, repNastr);
            Logger.Debug("Название шаблона получено:" + shablFn);
            DataSet dsShabl = new DataSet();
            try
            {
                Logger.Debug("Получение шаблона из базы");
                // Template lookup in the database. A failure is only logged as a warning, and
                // dsShabl stays an empty DataSet, which makes the file fallback below run.
                dsShabl = SqlCommon.ExecuteDataSet(string.Format("exec m_get_shabl_prop '{0}'", shablFn == null ? null : shablFn.Replace("'", "''")));
            }
            catch(Exception ex)
            {
                Logger.Warn("Ошибка при получении шаблона из базы " + ex.Message);
            }
            
	        //Если не найден шаблон в базе - пробуем найти в файловой системе.
	        if (dsShabl.Tables.Count == 0)
		    {
                try
                {
                    Logger.Debug("Получение шаблона из файла " + UserID.Current.ReportDir.TrimEnd('\\') + "\\" + shablFn);
    		        Allabex.CellConvert.CellConvert cc = new Allabex.CellConvert.CellConvert();
		            // Converts the template file in the user's report folder into a DataSet. A
		            // null result is turned into an exception that carries the converter's error
		            // count and list.
		            dsShabl = cc.ConvertToDataSet(UserID.Current.ReportDir.TrimEnd('\\') + "\\" + shablFn);
    		        if (dsShabl == null)
    		        {
    			        var sMessage = string.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}",
    				        cc.ErrorsCount, cc.Errors);
    			        Logger.Error(sMessage);
    			        throw new Exception(sMessage);
    		        }
                }
                catch(Exception ex)
                {
                    Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет", UserID.Current.ReportDir.TrimEnd('\\') + "\\" + shablFn),ex);
                    throw ex;
                }
		    }

	        ReportFormatEnum formatEnum;
	        switch (repType) //смотрим кода формат генерируемого файла
	        {
		        case "0":
		        case "1":
		        case "4":		//Формат Excel 1997
			        formatEnum = ReportFormatEnum.Excel1997;
			        break;
		        case "2":		//Формат Excel 2007
			        formatEnum = ReportFormatEnum.Excel2007;
			        break;
		        case "3":		//Формат Word 2007
			        formatEnum = ReportFormatEnum.Word2007;
			        break;
		        case "5":		//Формат PDF
			        formatEnum = ReportFormatEnum.PDF;
			        break;
		        default:
			        throw new Exception("Не определен формат(ReportFormatEnum)");
	        }

            Logger.Debug("Формат генерируемых отчётов" + formatEnum.ToString());

	        List<string> createdFiles = new List<string>();
	        GenerateStatusEnum status = GenerateStatusEnum.None;
	        string protocol = string.Empty;
	        // The Excel 1997 format uses its own physical and virtual output folders. All other
	        // formats share the second pair.
	        string virtDir = PathProvider.Current.MapVirtualRepGen(formatEnum == ReportFormatEnum.Excel1997);
	        string dirToSave = PathProvider.Current.MapPhisicalRepGen(formatEnum == ReportFormatEnum.Excel1997);
	        TemplateClass template = new TemplateClass(dsShabl, shablFn,
                TemplateClass.CheckGroupingModeTemplate(dsShabl) ? ds : null );
            Generator gen = new Generator(repNastr);
	        try
	        {
		        // createdFiles receives the physical paths of the generated files. An exception
		        // here becomes status Error, so it falls into the error branch below.
		        status = gen.Generate(ds, template, formatEnum, dirToSave, virtDir, out createdFiles);
		        protocol = gen.Protocol + ".\r\n Версия генератора отчётов: " + UserID.Current.ReportDllVersion;
	        }
	        catch(Exception ex)
	        {
                Logger.Error("Ошибка при генерации отчета", ex);
                status = GenerateStatusEnum.Error;
                protocol = gen.Protocol + ".\r\n Версия генератора отчётов: " + UserID.Current.ReportDllVersion;
            }

	        if (status == GenerateStatusEnum.Error || status == GenerateStatusEnum.GenerationErrors)
	        {
                protocol = gen.Protocol + ".\r\n Версия генератора отчётов: " + UserID.Current.ReportDllVersion;
		        Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}. [{2}]",
			        dirToSave, virtDir, protocol));
		        Logger.Error("Протокол:" + protocol);
                LbResult.Text = "Ошибка при вызове генератора отчетов.";
                LbResult.ForeColor = Color.Red;
                TbProtokol.Text = protocol + "<br/>" + protocol;
                return;
	        }

	        // Clears any output written so far before the result page is rendered.
	        Response.Clear();

	        int numberItem = 0;
	        LbResult.Text = String.Format("Файлы сформированы {0} в {1}.",
		        DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString());
	        LbResult.ForeColor = Color.Green;
		    LbResult1.Text = "";
	        // Each file gets a numbered link ("Книга1", "Книга2", …) built from its virtual path
	        // for the chosen format.
	        foreach (string fileName in createdFiles)
	        {
		        numberItem++;
                string virtPath = UtilsReport.GetVirtPathReport(fileName, formatEnum);
                string st = String.Format("<a href={0} id='repVP' target='_blank'>Книга{1}(Нажмите, чтобы открыть)</a>", virtPath, numberItem);
                LbResult1.Text += st + "<br/>";
                LbResult0.Visible = LbResult1.Visible = true;
	        }


            TbProtokol.Text = TbProtokol.Text == "" && protocol == "" ? "Файлы отчета сформированы без ошибок" : protocol;
            // For a primary-document request with exactly one file, the browser goes straight to
            // it. The physical prefix is swapped for the virtual one using the non-Excel-1997
            // folders.
            if (primary == "1" && createdFiles.Count == 1)
            {
                Response.Redirect(createdFiles[0].Replace(PathProvider.Current.MapPhisicalRepGen(false), PathProvider.Current.MapVirtualRepGen(false)).Replace('\\', '/'));
           }
        }

        /// <summary>
        /// Excel package output, used when ExportDBFmethod is 5. It picks a template and a starter
        /// module name, adds the report settings as a "nastr" table, lets ExportDBF pack
        /// everything, and redirects to CallExcl.aspx with the archive paths.
        /// </summary>
        private void excelGenerate(DataSet ds, string siteURL, string mode, string cShablon, DataTable repNastr)
        {
            DataSet newDs = new DataSet(); //repnastr
            // The settings table is wrapped in its own DataSet because ExportDBF.createReport
            // takes it as a DataSet.
            newDs.Tables.Add(repNastr);
            DataSet dsShabl = null;

            string templName = "";
            string newModName = "repmaker_h";
            string cShablName = "";
            if (!string.IsNullOrEmpty(cShablon))
            {
                cShablName = cShablon;
            }
            else
            {
                // An explicit cShablon wins. Otherwise NewLib computes the template name from the
                // report, the mode and the settings.
                cShablName = NewLib.CalcTemplName(repNum, mode, cShablon, newDs.Tables[0]);
            }

            templName = cShablName;

            if (mode != null)
            {

                // Loads two tables of Excel properties for the query report. Their "link" columns
                // are removed when present.
                dsShabl = SqlCommon.ExecuteDataSet(string.Format("M_GET_SQUERY_XL_PROP {0}", repNum)); //данные для экселя
                if (dsShabl.Tables[0].Columns["link"] != null) dsShabl.Tables[0].Columns.Remove("link");
                if (dsShabl.Tables[1].Columns["link"] != null) dsShabl.Tables[1].Columns.Remove("link");
                object val = SqlCommon.ExecuteScalar(string.Format("select value from object_var_values where property=(select dbo.obj_id('SQUERY_GENERATOR'))and link_up={0}", repNum));
                if (val != null && val != DBNull.Value)
                {
                    // Only REPMAKER_Q (with or without .xls) replaces the default "repmaker_h"
                    // starter. Any ".xls" suffix is then removed. Other stored values keep the
                    // default.
                    if (val.ToString().ToUpper().Trim() == "REPMAKER_Q" || val.ToString().ToUpper().Trim() == "REPMAKER_Q.XLS")
                        newModName = val.ToString();
                    if (newModName.ToLower().IndexOf(".xls") > -1)
                        newModName = newModName.Substring(0, newModName.ToLower().IndexOf(".xls"));
                }
                else
                {
                    // Without a stored generator value, the query starter and the fixed template
                    // "repquery" are used.
                    newModName = "REPMAKER_Q";
                    templName = "repquery";//получаем параметры для шаблона при запросах 
                }

            }

            if (templName == "")
            {
                Logger.Error("Не указан шаблон печати документа:" + repNum + "(" + nameRep + ")");
            }
            else
                if (templName.ToLower().IndexOf(".xlt") > -1)
                    templName = templName.Substring(0, templName.ToLower().IndexOf(".xlt"));

            // A copy is added because the original table already belongs to newDs, and a table can
            // belong to only one DataSet.
            ds.Tables.Add(newDs.Tables[0].Copy());
            ds.Tables[ds.Tables.Count - 1].TableName = "nastr";

            ExportDBF xl = new ExportDBF(UserID.Current.UID, repNum, checks, texts, options, ds, siteURL, Session.SessionID, otVals, treeNames, combo, group, mode, PathProvider.TempFolder, UserID.Current.ReportDir, PathProvider.TempFolderWithoutPath, UserID.Current.ExportDBFmethod, c_dataCount);


            string ret = xl.createReport(templName, newModName, UserID.Current.PackMethod.ToLower(), dsShabl, UserID.Current.PackMethod, newDs);
            
            // A non-empty return is an error text, shown through Message.aspx.
            if (ret != "")
            {
                WBCache.Set(ret, "Message");
                Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
                return;
            }
            string url;
            //в зависимости от упаковщика, свой адрес дллки
            if (UserID.Current.PackMethod == "zip")
            {
                url = string.Format(UserID.Current.RealServerAddress + "CallExcl.aspx?instpath={0}&start={1}&xlt={2}&modules={3}&data={4}&bas={5}&rapath={6}&raname={7}", 
                    xl.instPath, xl.pathOut1 + xl.repmakerName + ".zip", xl.pathOut1 + xl.templName1 + ".zip", xl.pathOut1 + "modules.zip", xl.pathOut1 + xl.v_reportName + ".zip", xl.lcAddModule, "", "");
            }
            else
            {
                url = string.Format(UserID.Current.RealServerAddress + "CallExcl.aspx?instpath={0}&start={1}&xlt={2}&modules={3}&data={4}&bas={5}&rapath={6}&raname={7}",
                    xl.instPath, xl.pathOut1 + xl.repmakerName + ".arj", xl.pathOut1 + xl.templName1 + ".arj", xl.pathOut1 + "modules.arj", xl.pathOut1 + xl.v_reportName + ".arj", xl.lcAddModule, "", "");
                
            }
            Logger.Info("Вызов XCrypt10.ocx с параметрами:"+url);
            Response.Redirect(url);
        }

        /// <summary>
        /// Overload without nMode and cShablon.
        /// </summary>
        private void repDown(string repNum1, string checks1, string texts1, string options1, string otbors1, string tree1, string mode, string print)
        {
            repDown(repNum1, checks1, texts1, options1, otbors1, tree1, mode, print, null, null);
        }

        /// <summary>
        /// Legacy document query (PRINT_SELECT_RECORDS_SQL). The selected record links go into the
        /// temporary table #table with a 1-based REC_ORDER. The stored SQL refers to that table
        /// through the [m.TempTable] placeholder.
        /// </summary>
        private DataSet OldGetData(string doc_code, string print, string nMode, string cShablon)
        {
            Logger.Debug(String.Format("Получение данных документа старым способом:{0}", doc_code));
            string sqlComm = SqlCommon.GetUserObjectPropertyValue(doc_code, "PRINT_SELECT_RECORDS_SQL");

            string[] mas = new string[print.Split(',').Length];
            // print must be a comma list of integers. Convert.ToInt64 throws on anything else.
            mas = print.Split(',');
            string TT = "#table";
            string sqlComm1 = "";
            int j = 0;
            foreach (string ms in mas)
            {
                j++;
                sqlComm1 += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES({1},{2})\r\n", TT, Convert.ToInt64(ms), j.ToString());
            }

            sqlComm = sqlComm.Replace(@"[m.TempTable]", TT);
            //чтобы было все в одном вызове - иначе связь пропадает - или решать надо по-другому!!!

            if (!sqlComm.Trim().ToLower().StartsWith("create") & !sqlComm.Trim().ToLower().StartsWith("select ") & !sqlComm.Trim().ToLower().StartsWith("declare ") & !sqlComm.Trim().ToLower().StartsWith("execute ") & !sqlComm.Trim().ToLower().StartsWith("exec "))
            {
                // Text that does not start with create, select, declare, exec or execute is taken
                // as a procedure name, so "exec " is added. When both nMode and cShablon are
                // given, nMode is added as an extra argument.
                sqlComm = "exec " + sqlComm;
                if (!string.IsNullOrEmpty(nMode) && !string.IsNullOrEmpty(cShablon))
                {
                    sqlComm += ", " + Convert.ToInt64(nMode);
                }

            }

            // Creating, filling, querying and dropping #table all go into one batch. The temporary
            // table only exists in the connection session of the single GetDS call.
            sqlComm = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", TT) + sqlComm1 + sqlComm + string.Format("\r\n DROP TABLE {0}", TT);
            // Double quotes in the stored SQL become two single quotes.
            sqlComm = sqlComm.Replace("\"", "''");

            DataSet ds = GetDS(sqlComm);

            if (ds != null)
            {
                foreach (DataTable dt in ds.Tables)
                    dt.TableName = NewLib.replaceCsIS(dt.TableName, "table", "data");
            }
            else Logger.Error("Ошибка получения данных");
            Logger.Debug(String.Format("Завершение получение данных документа старым способом:{0}", doc_code));
            return ds;

        }


        private DataSet NewGetData(string doc_code, string print, string nMode, string cShablon)
        {
            Logger.Debug(String.Format("Получение данных документа новым способом:{0}", doc_code));
            string sqlComm = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");

            string[] mas = print.Split(',');
            Guid gRid = Guid.NewGuid();
            string RID = gRid.ToString();
            string sqlComm1 = "";
            int j = 0;
            foreach (string ms in mas)
            {
                j++;
                sqlComm1 += string.Format("INSERT INTO sys_link (RID,link) VALUES('{0}',{1})\r\n", RID, Convert.ToInt64(ms));
            }

            // The document code is quoted with its quotes doubled before it is embedded as
            // @ObjCode.
            sqlComm = string.Format("Declare @RID uniqueidentifier\r\n set @RID='{0}'\r\n Declare @ObjCode varchar(30)\r\n set @ObjCode='{1}'\r\n", RID, doc_code.Replace("'", "''")) + sqlComm1 + sqlComm;

            //чтобы было все в одном вызове - иначе связь пропадает - или решать надо по-другому
            sqlComm = sqlComm.Replace("\"", "''");
            DataSet ds = GetDS(sqlComm);

            if (ds != null)
            {
                foreach (DataTable dt in ds.Tables)
                    dt.TableName = NewLib.replaceCsIS(dt.TableName, "table", "data");
            }
            else Logger.Error("Ошибка получения данных");

            Logger.Debug(String.Format("Завершение получение данных документа новым способом:{0}", doc_code));
            return ds;

        }

        /// <summary>
        /// Chooses the newer SQL_PRINT query when that property is non-empty, and the legacy query
        /// otherwise.
        /// </summary>
        private DataSet getDocData(string doc_code, string print, string nMode, string cShablon)
        {
            Logger.Debug(String.Format("Получение данных документа:{0}", doc_code));
            string sqlComm = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");
            DataSet ds;
            if (!string.IsNullOrEmpty(sqlComm))
                ds = NewGetData(doc_code, print, nMode, cShablon);
            else
                ds = OldGetData(doc_code, print, nMode, cShablon);

            Logger.Debug(String.Format("Завершение получение данных документа:{0} ", doc_code));
            return ds;
        }
       
        private DataSet getDocData(string doc_code, string print)
        {
            return getDocData(doc_code, print, null, null);
        }

        /// <summary>
        /// Maps the first row of a payment document into a fixed 43-slot array of display strings
        /// and raw values. Four payment document codes read from the "data" table; all others read
        /// from the second table. Slots that no branch sets stay null.
        /// </summary>
        private static object[] fillRowVals(DataSet dtValues, string doc_code)
        {
            object[] rows = new object[43];
            DataRow dr;
            if (doc_code.ToUpper() == "DOCUMENTS_0401002" || doc_code.ToUpper() == "DOCUMENTS_T0401002" || doc_code.ToUpper() == "DOCUMENTS_0401003" || doc_code.ToUpper() == "DOCUMENTS_VID_PP")
                dr = dtValues.Tables["data"].Rows[0];
            else
                dr = dtValues.Tables[1].Rows[0];
            // let returns its third argument when the column has a value and its second when it is
            // DBNull. It is used throughout to pick a placeholder for missing fields.
            string note1 = let(dr, "note1", " ", dr["note1"].ToString());
            string line_pl = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_LINE_PL");
            string code_pl = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_CODE_PL");
            string value_pl = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_VALUE_PL");
            string view_pl = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_VIEW_PL");
            if (view_pl == null) view_pl = "";
            string time_pl = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_TIME_PL");
            string view_oper = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_VIEW_OPER");
            string month_word = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_MONTH_WORD");
            string long_year = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_LONG_YEAR");
            string pad_kop = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_PAD_KOP");
            string sum_sign = SqlCommon.GetUserObjectPropertyValue(doc_code, "NASTR_SUM_SIGN");
            // Adds a computed column with the total of "summa" over all rows of the table. dr
            // belongs to that table, so dr["summa1"] reads the total.
            if (doc_code.ToUpper() == "DOCUMENTS_0401002" || doc_code.ToUpper() == "DOCUMENTS_T0401002" || doc_code.ToUpper() == "DOCUMENTS_0401003" || doc_code.ToUpper() == "DOCUMENTS_VID_PP")
                dtValues.Tables["data"].Columns.Add("summa1", System.Type.GetType("System.Double"), "Sum(summa)");
            else
                dtValues.Tables[1].Columns.Add("summa1", System.Type.GetType("System.Double"), "Sum(summa)");

            rows[0] = dr["date_ibank"];
            rows[1] = dr["date_acpt"];
            rows[2] = let(dr, "number", " ", dr["number"].ToString().Trim());
            rows[3] = dr["date"];
            rows[4] = let(dr, "view_Pl", " " + view_pl, dr["view_Pl"].ToString());
            rows[5] = let(dr, "paystatus", " ", " " + dr["paystatus"].ToString());

            if (dr["summa1"] != DBNull.Value)
                rows[6] = NewLib.summaprop1(Convert.ToDouble(dr["summa1"]), true, pad_kop == "1", sum_sign == "1");
            else rows[6] = " ";

            rows[8] = let(dr, "ccorr1", "", dr["ccorr1"].ToString());
            // When paystatus is filled, missing codes default to "0" (slots 9 and 16) or two
            // spaces (slots 27–33) instead of a single space or an empty string.
            if (dr["paystatus"] != DBNull.Value)
                rows[9] = let(dr, "cppu1", "0", dr["cppu1"].ToString().Trim());
            else
                rows[9] = let(dr, "cppu1", "", dr["cppu1"].ToString().Trim());

            if (dr["summa1"] != DBNull.Value)
                rows[7] = NewLib.summaprop1(Convert.ToDouble(dr["summa1"]), false, false, sum_sign == "1");
            else rows[7] = " ";

            rows[10] = let(dr, "corr_n1", "", dr["corr_n1"].ToString().Trim());
            // An account of twenty zeros is shown as blank, like a missing one.
            if (dr["caccount1"].ToString() != "00000000000000000000")
                rows[11] = let(dr, "caccount1", " ", dr["caccount1"].ToString().Trim());
            else
                rows[11] = let(dr, "caccount1", " ", " ");
            rows[12] = let(dr, "bank_n1", " ", dr["bank_n1"].ToString().Trim());
            rows[13] = let(dr, "bic1", " ", dr["bic1"].ToString());
            rows[14] = let(dr, "ks1", " ", dr["ks1"].ToString());

            rows[19] = let(dr, "bank_n2", " ", dr["bank_n2"].ToString().Trim());
            rows[20] = let(dr, "bic2", " ", " " + dr["bic2"].ToString());
            rows[21] = let(dr, "ks2", " ", dr["ks2"].ToString());

            rows[15] = let(dr, "ccorr2", "", dr["ccorr2"].ToString());
            if (dr["paystatus"] != DBNull.Value)
                rows[16] = let(dr, "cppu2", "0", dr["cppu2"].ToString().Trim());
            else
                rows[16] = let(dr, "cppu2", "", dr["cppu2"].ToString().Trim());
            rows[17] = let(dr, "corr_n2", " ", dr["corr_n2"].ToString().Trim()); //корсчет банка плательщика
            if (dr["caccount2"].ToString() != "00000000000000000000")
                rows[18] = let(dr, "caccount2", " ", " " + dr["caccount2"].ToString().Trim()); //счет организации плател.
            else
                rows[18] = " "; //счет организации плател.
            rows[25] = let(dr, "line_pl", " " + line_pl, dr["line_pl"].ToString()); //бланк строгой отчетности

            // Slots 26 and 24 are filled only when the setting is not "0". Otherwise they stay
            // null.
            if (code_pl.Trim() != "0")
                rows[26] = " " + code_pl; //бланк строгой отчетности
            if (value_pl.Trim() != "0")
                rows[24] = " " + value_pl;
            rows[23] = " " + time_pl;
            // An empty, null or "0" operation type falls back to "01".
            if (view_oper == null | view_oper == "" | view_oper == "0")
                view_oper = "01";
            rows[22] = " " + view_oper;
            if (dr["paystatus"] != DBNull.Value)
                rows[27] = let(dr, "paycincome", "  ", " " + dr["paycincome"].ToString());  //код дохода бюджета
            else
                rows[27] = let(dr, "paycincome", " ", " " + dr["paycincome"].ToString());  //код дохода бюджета

            if (dr["paystatus"] != DBNull.Value)
                rows[28] = let(dr, "paycate", "  ", " " + dr["paycate"].ToString());  //код категории бюджета
            else
                rows[28] = let(dr, "paycate", " ", " " + dr["paycate"].ToString());  //код категории бюджета

            if (dr["paystatus"] != DBNull.Value)
                rows[29] = let(dr, "payreason", "  ", " " + dr["payreason"].ToString().Trim());
            else
                rows[29] = let(dr, "payreason", " ", " " + dr["payreason"].ToString().Trim());
            if (dr["paystatus"] != DBNull.Value)
                rows[30] = let(dr, "payperiod", "  ", " " + dr["payperiod"].ToString().Trim());
            else
                rows[30] = let(dr, "payperiod", " ", " " + dr["payperiod"].ToString().Trim());

            if (dr["paystatus"] != DBNull.Value)
                rows[31] = let(dr, "payincnumb", "  ", " " + dr["payincnumb"].ToString().Trim());
            else
                rows[31] = let(dr, "payincnumb", " ", " " + dr["payincnumb"].ToString().Trim());

            string temp_payincdate = "";
            // pay_date is formatted as a short date and used for slot 32 when payincdate is DBNull
            // or empty.
            if (dr["pay_date"] != null && dr["pay_date"].ToString() != "")
            {
                DateTime temp = Convert.ToDateTime(dr["pay_date"].ToString().Trim());
                temp_payincdate = temp.ToShortDateString();
            }

            if (dr["paystatus"] != DBNull.Value)
            {
                if (dr["payincdate"] != DBNull.Value)
                {
                    if (dr["payincdate"].ToString() != "")
                    {
                        rows[32] = let(dr, "payincdate", "  ", " " + dr["payincdate"].ToString().Trim());
                    }
                    else
                    {
                        rows[32] = let(dr, "pay_date", "  ", " " + temp_payincdate);
                    }
                }
                else
                {
                    rows[32] = let(dr, "pay_date", "  ", " " + temp_payincdate);
                }
            }
            else
                if (dr["payincdate"] != DBNull.Value)
            {
                if (dr["payincdate"].ToString() != "")
                {
                    rows[32] = let(dr, "payincdate", " ", " " + dr["payincdate"].ToString().Trim());
                }
                else
                {
                    rows[32] = let(dr, "pay_date", " ", " " + temp_payincdate);
                }
            }
            else
            {
                rows[32] = let(dr, "pay_date", " ", " " + temp_payincdate);
            }


            if (dr["paystatus"] != DBNull.Value)
                rows[33] = let(dr, "payinctype", "  ", " " + dr["payinctype"].ToString().Trim());
            else
                rows[33] = let(dr, "payinctype", " ", " " + dr["payinctype"].ToString().Trim());
            // Splits the note at the first "НДС": the text before it goes to slot 34 and the rest
            // to slot 35. Without it, slots 35–38 get a space; when it is present, slots 36–38
            // stay null.
            int ind = note1.IndexOf("НДС");
            if (ind > -1)
            {
                rows[34] = note1.Substring(0, ind);
                rows[35] = note1.Substring(ind);
            }
            else
            {
                rows[34] = note1;
                rows[35] = " ";
                rows[36] = " ";
                rows[37] = " ";
                rows[38] = " ";
            }
            rows[39] = dr["rec_order"];
            rows[40] = dr["link"];
            rows[41] = dr["paystatus"];
            rows[42] = dr["summa"];
            return rows;
        }

        private static string let(DataRow dr, string ColumnName, string val1, string val2)
        {
            string temp;
            if (dr[ColumnName] == DBNull.Value)
                temp = val1;
            else
                temp = val2;
            return temp;
        }

        /// <summary>
        /// Type names must be ones Type.GetType can resolve, such as "System.String"; a null type
        /// is set otherwise.
        /// </summary>
        private static void addColumn(DataTable dt, string name, string type)
        {
            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType(type);
            dc.Caption = name;
            dc.ColumnName = name;
            dt.Columns.Add(dc);
        }

        private static DataSet addOtherDate(string doc_code, DataSet ds, SqlConnection sc)
        {
            DataSet ds1 = new DataSet("ds");
            ds1 = ds;
            return ds1;
        }

        /// <summary>
        /// Runs a batch with fixed SET options and returns all result sets. Any error is logged and
        /// null is returned, so callers use null to mean failure.
        /// </summary>
        public static DataSet GetDS(string strComm)
        {
            SqlDataAdapter oAdapter;
            DataSet ds = new DataSet();
            using (SqlConnection connection = SqlCommon.NewSqlConnection())
            {
                try
                {
                    if (connection.State != ConnectionState.Open) connection.Open();
                    // The SET options are prepended to the same command, so they apply to the same
                    // session as the query.
                    oAdapter = new SqlDataAdapter("SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF " + strComm, connection);
                    // With AcceptChangesDuringFill false, the filled rows keep the Added state.
                    oAdapter.AcceptChangesDuringFill = false;
                    // CommandTimeout is in seconds, so this gives the query 1,000,000 seconds.
                    oAdapter.SelectCommand.CommandTimeout = 1000000;
                    oAdapter.Fill(ds);
                }
                catch (SqlException ex)
                {
                    // For SQL errors, the full command text and the database name are logged.
                    Logger.Error(String.Format("{0} [{1}]", strComm, connection.Database), ex); ;
                    ds = null;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message); ;
                    ds = null;
                }
            }
            return ds;
        }

        /// <summary>
        /// Entry point. It decodes the query parameters, resolves the report and its template,
        /// turns the selections cached by earlier pages into the fields used here, and calls
        /// repDown.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string mode = Request.QueryString["corrMap"];
            repGen = Request.QueryString["repGen"];
            string repNum = Request.QueryString["repNum"]; //nCode
            if (repNum != null)
            {
                // Re-encodes the value: its UTF-8 bytes are converted to code page 1251 and then
                // read back as UTF-8. The same step is applied to nMode, mode and cShablon.
                repNum = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(Request.QueryString["repNum"])));
            }
            
            string nMode = Request.QueryString["nMode"];
            if (nMode != null)
            {
                nMode = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(Request.QueryString["nMode"])));
            }
            string week = Request.QueryString["mode"];
            if (week != null)
            {
                week = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(Request.QueryString["mode"])));
            }
            // The direct DBF/Excel method 5 is used only when mode is "1". Any other mode switches
            // the user to method 1.
            if (week != "1" && UserID.Current.ExportDBFmethod == 5)
            {
                UserID.Current.ExportDBFmethod = 1;
            }

            nameRep = repNum;
            string print = "";
            if (!String.IsNullOrEmpty(week))
            {
                // With a mode, repNum must be numeric (a variant link), and the report code is
                // found through the variant's object. Without a mode, repNum is itself the code,
                // and the records to print come from "print".
                repNum = Convert.ToInt32(repNum).ToString();
                nameRep = SqlCommon.ExecuteScalar(String.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
            }
            else
                print = Request.QueryString["print"];

            // repNum is required. Without it nameRep is null and this call throws.
            tp = nameRep.StartsWith("SQUERY_");

            string cShablon = Request.QueryString["cShablon"];

            if (cShablon != null)
            {
                cShablon = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), System.Text.Encoding.UTF8.GetBytes(Request.QueryString["cShablon"])));
            }
            object selectedVariants = WBCache.Get("SelectedPrintVariants");
            // A variant chosen earlier under SelectedPrintVariants is used when no cShablon is
            // given. The cache entry is cleared right after, so it applies to one request only.
            if (string.IsNullOrEmpty(cShablon) && selectedVariants != null && !string.IsNullOrEmpty(selectedVariants.ToString()))
            {
                cShablon = selectedVariants.ToString();
            }
            WBCache.Set(null, "SelectedPrintVariants");
            if (string.IsNullOrEmpty(cShablon))
            {
                // A per-user template setting takes precedence over the general NASTR_XL_SHABLON
                // one.
                string tShablon = SqlCommon.GetUserObjectPropertyValue(nameRep, "NASTR_XL_USER_SHABLON");
                if(string.IsNullOrEmpty(tShablon))
                {
                    tShablon = SqlCommon.GetUserObjectPropertyValue(nameRep, "NASTR_XL_SHABLON");
                }
                if (!string.IsNullOrEmpty(tShablon))
                {
                    // A multi-line setting with ':' is a list of print variants. The list is
                    // cached as PrintVariants and the user is sent to ChoicePrintVariant.aspx with
                    // the current parameters.
                    if (tShablon.IndexOf('\r') > -1 && tShablon.IndexOf(':') > -1)
                    {
                        string tShablon1 = tShablon.Trim('\n');
                        WBCache.Set(tShablon1.Trim('\r'), "PrintVariants");
                        Response.Redirect(string.Format("ChoicePrintVariant.aspx?corrMap={0}&repGen={1}&repNum={2}&mode={3}&nMode={4}&print={5}", mode, repGen, repNum, week, nMode, print));
                    }
                }
            }

            //старый вариант где есть найстройки для кнопок
            string tChecks = WBCache.Get("checks") != null ? WBCache.Get("checks").ToString() : "";
            string tTexts = WBCache.Get("texts") != null ? WBCache.Get("texts").ToString() : "";
            // Text control codes arrive with "Datex" in place of "Date_"; this restores them.
            if (tTexts != null) tTexts = tTexts.Replace("Datex", "Date_");
            string tOptions = WBCache.Get("options") != null ? WBCache.Get("options").ToString() : "";
            string tOtbors = WBCache.Get("otbors") != null ? WBCache.Get("otbors").ToString() : "";
            otbors = "";
            otVals = WBCache.Get("otVals") != null ? WBCache.Get("otVals").ToString() : "";
            treeNames = WBCache.Get("treeNames") != null ? WBCache.Get("treeNames").ToString() : "";
            tree = WBCache.Get("tree") != null ? WBCache.Get("tree").ToString() : "";
            if (tree != null) tree = tree.TrimEnd(',');
            combo = WBCache.Get("combo") != null ? WBCache.Get("combo").ToString() : "";
            group = WBCache.Get("group") != null ? WBCache.Get("group").ToString() : "";
            otLinks = WBCache.Get("otLinks") != null ? WBCache.Get("otLinks").ToString() : "";
            if (otLinks == null) otLinks = "";
            otAdd = WBCache.Get("otAdd") != null ? WBCache.Get("otAdd").ToString() : "";
            if (otAdd == null) otAdd = "";


            #region оставлено на старый вариант
            // Legacy selections. otAdd has "$"-separated "dict^…|otbor" entries, and otLinks and
            // otVals have matching "$" lists at the same index. Each entry adds its otbor link to
            // otbors (or 0 when it has no links) and is saved with saveOtbors1.
            if (otLinks != "" && otAdd != "")
            {
                // Removes the last character of otLinks, a closing separator, before splitting.
                string[] links = otLinks.Substring(0, otLinks.Length - 1).Split('$');

                string otAdds1 = otAdd.TrimEnd('$');
                string[] dicts = otAdds1.Split('$');
                string[] otlist = otVals.Split('$');
                for (int i = 0; i < dicts.Length; i++)
                {
                    if (dicts[i] != "")
                    {
                        string[] mas = dicts[i].Split('|');
                        if (links[i] != "")
                        { otbors = otbors + mas[1] + ","; }
                        else
                        { otbors += "0,"; }

                        int returnCodeCorrection;

                        if (mas.Length > 1)
                        {
                            string dict1 = mas[0].Split('^')[0];
                            // The saved value is the part after '=' of the matching otVals entry,
                            // so each entry must contain '='.
                            returnCodeCorrection = saveOtbors1(dict1, otlist[i].Split('=')[1], links[i], mas[1]);
                        }
                        else
                        {
                            string dict1 = mas[0].Split('^')[0];
                            returnCodeCorrection = saveOtbors1(dict1, otlist[i].Split('=')[1], links[i], null);
                        }
                        if (returnCodeCorrection == -1)
                        {
                            WBCache.Set("Вариант не соответствует отчету.", "Message");
                            Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
                        }
                        if (returnCodeCorrection == -2)
                        {
                            WBCache.Set("Некорректный вариант.", "Message");
                            Response.Redirect(UserID.Current.RealServerAddress + "Message.aspx");
                        }
                    }
                }
                otbors = otbors.TrimEnd(',');
            }
            #endregion

            // SQUERY reports use the otbors rebuilt above. Other reports use the raw "otbors"
            // cache value.
            if (tp)
            {
                repDown(repNum, tChecks, tTexts, tOptions, otbors, tree, week, print, nMode, cShablon);
            }
            else
            {
                repDown(repNum, tChecks, tTexts, tOptions, tOtbors, tree, week, print, nMode, cShablon);
            }
        }

        /// <summary>
        /// Method 5 data load. It runs m_exec_squery with the built parameter string and writes
        /// each result set to its own DBF file (c_data.dbf, then c_data1.dbf, c_data2.dbf, …) in
        /// the ExportDBF data folder.
        /// </summary>
        private void reportGenerateWithAdapter(string group)
        {
            SqlDataAdapter oAdapter = new SqlDataAdapter();
            oAdapter.AcceptChangesDuringFill = false;
            string sql = "SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF ";
            if (group != null)
            {
                // param already contains its own quoting and the trailing arguments. The group
                // link goes after an empty string argument.
                sql += string.Format("exec m_exec_squery {0},{1},'',{2}", repNum, param, group);
            }
            else
            {
                sql += string.Format("exec m_exec_squery {0},{1}", repNum, param);
            }
            using (SqlConnection connection = SqlCommon.NewSqlConnection())
            {
                SqlCommand comm = new SqlCommand(sql);
                comm.Connection = connection;
                comm.CommandTimeout = UserID.CmdTimeout;
                comm.CommandType = CommandType.Text;
                oAdapter.SelectCommand = comm;
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                SqlDataReader sqlReader = oAdapter.SelectCommand.ExecuteReader();
                try
                {

                    tableNum = 0;
                    // The ExportDBF instance here is only used for its pathDbf folder.
                    ExportDBF xl = new ExportDBF(UserID.Current.UID, repNum, checks, texts, options, null, UserID.Current.RealServerAddress, Session.SessionID, otVals, treeNames, combo, group, "1", PathProvider.TempFolder, UserID.Current.ReportDir, PathProvider.TempFolderWithoutPath, UserID.Current.ExportDBFmethod, c_dataCount);
                    // Loops while the reader reports columns for the current result set, one DBF
                    // file per result set.
                    while (sqlReader.FieldCount > 0)
                    {
                        IMyDBF dbf = new MyDBFClass();
                        if (tableNum > 0) dbf.Init(xl.pathDbf + "\\c_data" + tableNum + ".dbf");
                        else
                            dbf.Init(xl.pathDbf + "\\c_data.dbf");

                        // Creates the folder if it does not exist; this runs after Init but before
                        // CreateTable writes the file.
                        DirectoryInfo di = new DirectoryInfo(xl.pathDbf);
                        if (!di.Exists)
                            di.Create();
                        int i = 0;

                        DataTable schemaTable = sqlReader.GetSchemaTable();
                        for (int c = 0; c < sqlReader.FieldCount; c++)
                        {
                            string ColumnName = schemaTable.Rows[c]["ColumnName"].ToString();
                            int ColumnSize = (int)schemaTable.Rows[c]["ColumnSize"];

                            // Each DBF field type comes from the column's .NET type name and its
                            // size, through ExportDBF.getStrFieldTypeName.
                            dbf.AddField(ColumnName, ExportDBF.getStrFieldTypeName(schemaTable.Rows[c]["DataType"].ToString(), ColumnSize));
                            
                        }

                        dbf.CreateTable(); 
                        // Any result set, even one with no rows, marks the report as not empty.
                        emptyRep = false;

                        while (sqlReader.Read())
                        {
                            dbf.AddRow();
                            for (int c = 0; c < sqlReader.FieldCount; c++)
                            {
                                // Every value is written as its string form, under the column's
                                // name.
                                dbf.SetFieldValue(sqlReader.GetName(c), sqlReader.GetValue(c).ToString());
                            }
                            dbf.SaveRow();
                            i++;
                        }

                        dbf.EndSave();
                        dbf.Destroy();
                        sqlReader.NextResult();
                        // Counts the files written; excelGenerate passes the count to ExportDBF.
                        c_dataCount++;
                        tableNum++;

                    }
                }
                catch (Exception ex)
                {
                    // Export errors are logged and not rethrown, so repDown goes on with whatever
                    // files were written.
                    Logger.Error("Ошибка при выгрузке данных через SQL Reader", ex);
                }
                finally
                {
                    sqlReader.Close();
                    connection.Close();
                }
            }
        }



        #region Web Form Designer generated code
        /// <summary>
        /// Runs InitializeComponent before the base page's Init handling.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        #endregion
	}
}
