/*
 * Lets a user tick records of a dictionary or document list and saves them as the selection of a
 * query variable. The Dict query value names the object and may carry a filter after '|', and
 * otbor gives the variable's link. Page_Load fetches the list through the object's configured SQL
 * and shows only the columns marked visible. On first load it also ticks the rows already saved
 * under otbor. Button1 runs saveOtbors, which replaces the stored records with the close-code
 * values of the ticked rows, updates the summary and check properties, then sets the hidden flag
 * to 1.
 */
namespace WebBudget
{
    using Infragistics.WebUI.UltraWebGrid;
    using Allabex.Core.Functions;
    using static Lib;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public partial class SelectOtbors : Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string closeCode = "";
            string openCode = "";
            string PARAM = Request.QueryString["Dict"];
            string[] dictNames = PARAM.Split('|');
            string owner1 = dictNames[0].Replace("'", "''");
            UserID otbor = UserID.Current;
            // Joins the variable's saved record values, each followed by ';', e.g. "12;57;", or
            // gives an empty string when there are none; SqlLink turns a missing or non-numeric
            // otbor into null.
            string otborStr = SqlCommon.GetScalar(string.Format("declare @rec varchar(8000) set @rec = '' select @rec = @rec + convert(varchar(100), record)"
                + "+ ';' from object_var_records where link_up={0} order by link_up,link select @rec", SqlLink(Request.QueryString["otbor"])));
            string sql = SqlCommon.GetScalar(String.Format("select dbo.get_val('{0}','SELECT_RECORDS_METHOD_SQL',null)", owner1));

            // The filter after '|' becomes @cWhere. A '[m.cWhere]' placeholder is replaced in
            // place. A bare name with no space or quote gets it as the first argument, so SYS_DICT
            // becomes SYS_DICT @cWhere='x'. Anything else already has arguments, so the filter is
            // appended after a comma.
            if (dictNames.Length > 1)
            {
                if (sql.IndexOf("@cWhere='[m.cWhere]'") > -1)
                {
                    sql = sql.Replace("[m.cWhere]", dictNames[1].Replace("'", "''"));
                }
                else if ((sql.Trim().IndexOf(" ") == -1) && (sql.Trim().IndexOf("'") == -1))
                {
                    sql = sql + String.Format(" @cWhere='{0}'", dictNames[1].Replace("'", "''"));
                }
                else
                {
                    sql = sql + String.Format(",@cWhere='{0}'", dictNames[1].Replace("'", "''"));
                }
            }
            // Procedures starting with SYS_DOCLIST also get the object code as @cObject.
            if (sql.Trim().IndexOf("SYS_DOCLIST") == 0)
            {
                sql = sql.TrimEnd() + " @cObject = '" + owner1 + "'";
            }
            DataSet dictTable = SqlCommon.ExecuteDataSet(sql);
            dictTable.Tables[0].TableName = "dict";

            // Only fields whose VISIBLE value has bit 4 set come back; their FIELD_DATA names are
            // matched against grid columns below.
            DataSet fieldsTable = SqlCommon.ExecuteDataSet(String.Format("execute web_get_doc_field_columns '{0}','TITLE,FIELD_DATA,VISIBLE',@CWHERE = 'VISIBLE&4>0'", owner1));
            fieldsTable.Tables[0].TableName = "fields";

            closeCode = SqlCommon.GetScalar(String.Format("select dbo.get_val('{0}','CLOSE_CODE',null)", owner1));
            openCode = SqlCommon.GetScalar(String.Format("select dbo.get_val('{0}','OPEN_CODE',null)", owner1));


            // The hidden flag is created on every request so Button1_Click can find it. Its value
            // is set to the open code only on first load; on postback it keeps the posted value.
            HtmlInputHidden newCtrl = new HtmlInputHidden();
            newCtrl.ID = "flag";
            if (!Page.IsPostBack)
                newCtrl.Value = openCode;

            FindControl("Form1").Controls.Add(newCtrl);

            if (!Page.IsPostBack)
            {
                // Column 0 is the added checkbox column; data columns start at index 1, which is
                // why the loop below starts there.
                UltraWebGrid1.Columns.Clear();
                UltraWebGrid1.DataSource = dictTable.Tables["dict"];

                UltraWebGrid1.Columns.Add("select", "М");
                UltraWebGrid1.Columns[0].Type = ColumnType.CheckBox;
                UltraWebGrid1.Columns[0].AllowUpdate = Infragistics.WebUI.UltraWebGrid.AllowUpdate.Yes;
                UltraWebGrid1.DataBind();
                int posClose = 0;
                int i, j;
                for (i = 1; i < UltraWebGrid1.Columns.Count; i++)
                {
                    // Each data column starts hidden and is shown only if its header matches a
                    // visible field's FIELD_DATA, ignoring case and outer spaces; its header then
                    // becomes that field's title.
                    UltraWebGrid1.Columns[i].Hidden = true;

                    // The close-code column is found before headers are replaced by titles; if
                    // none matches, posClose stays 0.
                    if (UltraWebGrid1.Columns[i].HeaderText.Trim() == closeCode)
                    { posClose = i; }

                    for (j = 0; j < fieldsTable.Tables["fields"].Rows.Count; j++)
                    {

                        if (fieldsTable.Tables["fields"].Rows[j]["FIELD_DATA"].ToString().Trim().ToUpper() == UltraWebGrid1.Columns[i].HeaderText.Trim().ToUpper())
                        {
                            UltraWebGrid1.Columns[i].Hidden = false;
                            UltraWebGrid1.Columns[i].HeaderText = fieldsTable.Tables["fields"].Rows[j]["TITLE"].ToString();

                        }
                    }

                }
                // next is -1 when nothing was saved, so the loop ends at once. Otherwise each
                // row's close-code cell is looked up as ";value;" in the ';'-wrapped list, so 5
                // matches ";5;" but not the 5 in ";57;".
                int next = otborStr.IndexOf(";");
                string savedStr = ";" + otborStr;
                for (i = 0; i < UltraWebGrid1.Rows.Count; i++)
                {
                    if (next <= -1) break;
                    string elem = ";" + UltraWebGrid1.Rows[i].Cells[posClose].Text + ";";
                    if (savedStr.IndexOf(elem) > -1)
                    {
                        UltraWebGrid1.Rows[i].Cells[0].Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the parsed long as text, or the literal null, so the result can be placed straight
        /// into SQL.
        /// </summary>
        private static string SqlLink(string value)
        {
            long link;
            return long.TryParse(value, out link) ? link.ToString() : "null";
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
        /// <summary>
        /// Запись в базу выбранных элементов ОВР
        /// </summary>
        private void saveOtbors()
        {
            string otbor = SqlLink(Request.QueryString["otbor"]);
            UserID objUserID = UserID.Current;
            SqlConnection cnnc = new SqlConnection(objUserID.ConnectionString);
            String PARAM = Request.QueryString["Dict"];
            String[] dictNames = PARAM.Split('|');
            string owner1 = dictNames[0];

            // The object behind the variable's link_self decides the property codes: a code
            // starting with SQUERY_ uses the SQUERY_OTBOR properties, any other code uses
            // QUERY_OTBOR.
            string query = SqlCommon.GetScalar(String.Format("select code from s_objects where link=(select object from object_var where link=(select link_self from object_var where link={0}))", otbor));
            bool bQ = !query.StartsWith("SQUERY_");

            // The close-code column is matched by header or by bound column name, since Page_Load
            // may have renamed the header; the last match wins and the default is 1.
            String CLOSE_CODE = Lib.Sql.get_prop(cnnc, owner1, "CLOSE_CODE");
            int closeInd = 1;
            int i;
            for (i = 0; i < UltraWebGrid1.Columns.Count; i++)
            {
                if (UltraWebGrid1.Columns[i].HeaderText == CLOSE_CODE || UltraWebGrid1.Columns[i].BaseColumnName == CLOSE_CODE)
                { closeInd = i; }
            }
            String otborStr = "";
            int numOtbor = 0;
            int useCell = 0;
            String useCells = "";
            String sobj = "";
            sobj = otbor;
            // All saved records are cleared first. Then one record is added for each row whose
            // checkbox cell text is "true", using that row's close-code value.
            Lib.Sql.clearOVR(sobj, objUserID);
            SqlConnection newcon = new SqlConnection(objUserID.ConnectionString);
            for (i = 0; i < UltraWebGrid1.Rows.Count; i++)
            {
                if (UltraWebGrid1.Rows[i].Cells[0].Text.ToLower() == "true")
                {
                    numOtbor++;
                    useCell = i;
                    Lib.Sql.addOVR(sobj, UltraWebGrid1.Rows[i].Cells[closeInd].Text, newcon);
                }
            }
            // The check value is "1" when any row is ticked, and always for
            // DICTIONARY_PERSONAL_ACCOUNT; otherwise it is empty.
            if (numOtbor > 0)
            {
                otborStr = "1";
            }
            if (owner1 == "DICTIONARY_PERSONAL_ACCOUNT") otborStr = "1";
            // The summary text holds the ticked count, or a none text for zero. For exactly one
            // row it holds that row's open-code value, found by bound column name with index 1 as
            // the default.
            string strotbor = string.Format("Отобрано элементов:{0}", numOtbor);
            if (numOtbor == 0) strotbor = "Не отобрано";
            if (numOtbor == 1)
            {
                string OPEN_CODE = Lib.Sql.get_prop(cnnc, owner1, "OPEN_CODE");
                int opindex = 1;
                for (int j = 0; j < UltraWebGrid1.Columns.Count; j++)
                {
                    if (UltraWebGrid1.Columns[j].BaseColumnName == OPEN_CODE)
                    { opindex = j; }
                }
                string otb = UltraWebGrid1.Rows[useCell].Cells[opindex].Text;
                strotbor = string.Format("Выбрано:{0}", otb);
            }
            // Single quotes are doubled because the text is placed inside a quoted SQL literal.
            strotbor = strotbor.Replace("'", "''");


            // Each of the two properties is upserted: it is counted, then updated if a row exists
            // or inserted with the current user's id.
            if (bQ)
            {
                int ocount = 0;
                ocount = Convert.ToInt32(SqlCommon.GetScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE')", sobj, strotbor)));

                if (ocount != 0)
                {
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select link from s_objects where code='QUERY_OTBOR_VALUE')", sobj, strotbor));
                }
                else
                {
                    SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_VALUE'),'{1}',{2}", sobj, strotbor, Lib.Comm.getUserId(UserID.Current)));
                }

                ocount = Convert.ToInt32(SqlCommon.GetScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", sobj, strotbor)));
                if (ocount != 0)
                {
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK')", sobj, otborStr));
                }
                else
                {
                    SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='QUERY_OTBOR_CHECK'),'{1}',{2}", sobj, otborStr, Lib.Comm.getUserId(UserID.Current)));
                }
            }
            else
            {
                int scount = 0;
                scount = Convert.ToInt32(SqlCommon.GetScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", sobj, strotbor)));
                if (scount != 0)
                {
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE')", sobj, strotbor));
                }
                else
                {
                    SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_VALUE'),'{1}',{2}", sobj, strotbor, Lib.Comm.getUserId(UserID.Current)));
                }

                scount = Convert.ToInt32(SqlCommon.GetScalar(String.Format("select count(*) from object_var_values where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", sobj, strotbor)));
                if (scount != 0)
                {
                    SqlCommon.ExecuteNonQuery(String.Format("update object_var_values set value='{1}' where link_up={0} and property=(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK')", sobj, otborStr));
                }
                else
                {
                    SqlCommon.ExecuteNonQuery(string.Format("insert into object_var_values(link_up,property,value,users) select {0},(select top 1 link from s_objects where code='SQUERY_OTBOR_CHECK'),'{1}',{2}", sobj, otborStr, Lib.Comm.getUserId(UserID.Current)));
                }

            }

        }
        /// <summary>
        /// Saves the ticks, then sets the hidden flag to 1 for the page's client side.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            saveOtbors();
            Control newCtrl = FindControl("flag");
            ((HtmlInputHidden)newCtrl).Value = "1";
        }
        protected void Button2_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < UltraWebGrid1.Rows.Count; i++)
            {
                UltraWebGrid1.Rows[i].Cells[0].Value = true;
            }
        }

        protected void Button3_Click(object sender, EventArgs e)
        {
            int i;
            for (i = 0; i < UltraWebGrid1.Rows.Count; i++)
            {
                UltraWebGrid1.Rows[i].Cells[0].Value = false;
            }
        }
    }
}
