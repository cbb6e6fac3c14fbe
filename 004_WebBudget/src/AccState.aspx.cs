/*
 * Shows the state of one account for a variant. It reads the "varn" and "v" query parameters and
 * looks up the account row through Select_Dict_Account. It then calls AccStateShow in a single
 * batch that stages the account keys in Sys_Control_Corr_Acc, and builds an HTML table from the
 * two result tables into the DOC placeholder. Any failure along the way is rethrown with a message
 * prefix. Otherwise varn is written into a script in the page header.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebBudget;

public partial class pda_AccState : System.Web.UI.Page
{
    private long varn;

    #region web controls filds
    protected System.Web.UI.WebControls.TextBox tbDate;
    protected System.Web.UI.WebControls.TextBox tbAccount;
    protected System.Web.UI.WebControls.Label AccName;
    protected System.Web.UI.WebControls.PlaceHolder DOC;
    protected System.Web.UI.WebControls.HyperLink hlBack;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        // Control panel type 0 gets the first back page; any other value gets the second.
        if (UserID.Current.ControlPanelType == 0)
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";
        else
            hlBack.NavigateUrl = "pda.ControlPanel1.aspx";
        try
        {
            varn = Convert.ToInt64(Request.QueryString["varn"]);
            // The date is shown in DMYP format and converted back to YMD for @cEndDate below, so
            // both formats must round-trip.
            tbDate.Text = WebBudget.CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);

            // Without "v" only the date and back link are filled; no query runs and nothing is
            // rendered in DOC.
            if (Request.QueryString["v"] != null)
            {
                String v = Request.QueryString["v"];
                // "v" must split into exactly three parts: the first is the account link and the
                // third the correspondent link, and the middle part is not read. For example,
                // "12,x,34" gives acc_link 12 and corr_link 34.
                String[] key_fld = v.Split(',');
                if (key_fld.Length != 3)
                    throw new Exception("Словарь вернул некорректное значение");

                long acc_link = Convert.ToInt64(key_fld[0]);
                long corr_link = Convert.ToInt64(key_fld[2]);

                // Quotes inside the SQL fragments are doubled because the fragments are passed as
                // string literals. {0} is acc_link, {1} is varn and {2} is corr_link.
                string query = String.Format(@"EXECUTE [dbo].[Select_Dict_Account] @nMode = 0, @nLink = {0}, @cCode = Null, @cSearch = '', @cFields = 'key_fld = LTrim(Str(a.link)) + ''-'' + LTrim(Str(c.link))', @cFrom = 'INNER JOIN [dbo].[T_Corr_Dict] tcd ON (tcd.[corr] = c.[link])
                        INNER JOIN [dbo].[T_Acc_Dict] tad ON (tad.[account] = a.[link])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_ACCOUNT_TYPE'', Null) atp ON (atp.[record] = tad.[account_dict])
                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_CORR_TYPE'', Null) ctp ON (ctp.[record] = tcd.[corr_dict])
                        ', @cWhere = ' a.state = 1 AND t.corr={2} ', @cInto = '', @GroupAccount = 0, @SumKindCode = Null"
                        , acc_link, varn, corr_link);

                DataSet ds = SqlCommon.ExecuteDataSet(query);
                // Only the first returned row is used; with no rows the page shows nothing more.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    tbAccount.Text = ds.Tables[0].Rows[0]["CACCOUNT"].ToString(); ;
                    string b_acc;
                    // A database null becomes the literal text NULL, so the INSERT below stores
                    // NULL rather than an empty value.
                    if (ds.Tables[0].Rows[0]["BACCOUNT"] != DBNull.Value)
                        b_acc = Convert.ToInt64(ds.Tables[0].Rows[0]["BACCOUNT"]).ToString();
                    else
                        b_acc = "NULL";
                    string acc;
                    if (ds.Tables[0].Rows[0]["ACCOUNT"] != DBNull.Value)
                        acc = Convert.ToInt64(ds.Tables[0].Rows[0]["ACCOUNT"]).ToString();
                    else
                        acc = "NULL";
                    string corr;
                    if (ds.Tables[0].Rows[0]["CORR"] != DBNull.Value)
                        corr = Convert.ToInt64(ds.Tables[0].Rows[0]["CORR"]).ToString();
                    else
                        corr = "NULL";

                    AccName.Text = ds.Tables[0].Rows[0]["CORR_SNAME"].ToString();

                    // The steps must stay in this order. The rows go into Sys_Control_Corr_Acc
                    // under a new RID, AccStateShow reads them by that RID, and then they are
                    // deleted. The last call, without RID, returns the field list as the second
                    // result table.
                    query = @"
                        declare @RID uniqueidentifier set @RID=NEWID()
                        
                        INSERT [dbo].[Sys_Control_Corr_Acc](RID,account,baccount,corr)
                            select @RID,{1},{2},{3}

                        EXECUTE [dbo].[AccStateShow] @RID = @RID,
                            @nLink = {0}, @cEndDate = '{4}'

                        DELETE FROM [dbo].[Sys_Control_Corr_Acc] WHERE [rid] =
                            @RID

                        -- Поля
                        EXECUTE [dbo].[AccStateShow] @nLink = {0}
                    ";

                    // Placeholders: {0} varn, {1} ACCOUNT, {2} BACCOUNT, {3} CORR, {4} the date
                    // box converted to YMD.
                    query = String.Format(query, varn, acc, b_acc, corr, WebBudget.CustomDateTime.ConvertToYMD(tbDate.Text, CustomDateTime.DF.DMYP));

                    ds = SqlCommon.ExecuteDataSet(query);

                    // Table 0 holds the data rows from the first AccStateShow call, and table 1
                    // the field list from the second call. Both are required, and the field list
                    // must be non-empty.
                    if (ds != null && ds.Tables.Count >= 2 && ds.Tables[1].Rows.Count > 0)
                    {
                        string body = "<table class=\"dict\" cellspacing=\"0\">";
                        body += "<tr>";

                        // Fields whose field_data is "checked" are skipped here and in every row,
                        // so headers and cells stay aligned.
                        foreach (DataRow dr in ds.Tables[1].Rows)
                            if ("checked".CompareTo(dr["field_data"]) != 0)
                                body += "<th class=\"row0\">" + dr["title"].ToString() + "</th>";

                        body += "</tr>";

                        // k alternates 1, 0, 1, … so data rows get the classes row1 and row0 in
                        // turn.
                        int k = 1;
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            body += String.Format("<tr class=\"row{0}\">", k);
                            k = 1 - k;

                            foreach (DataRow f in ds.Tables[1].Rows)
                                if ("checked".CompareTo(f["field_data"]) != 0)
                                {
                                    // field_data names the column of table 0 that holds this
                                    // field's value.
                                    string tmp = dr[f["field_data"].ToString()].ToString();
                                    string input_mask = f["input_mask"].ToString();
                                    // A non-empty input_mask marks a numeric field: the value is
                                    // formatted with group separators and two decimals in the
                                    // current culture and right-aligned. For example, 1234.5
                                    // becomes 1,234.50 under an English culture.
                                    if (!String.IsNullOrEmpty(input_mask))
                                    {
                                        if (!String.IsNullOrEmpty(tmp))
                                            tmp = Convert.ToDouble(tmp).ToString("#,0.00");
                                        // Empty values are written as &nbsp; so the cell still
                                        // renders.
                                        body += String.Format("<td style=\"text-align:right\">{0}</td>", String.IsNullOrEmpty(tmp) ? "&nbsp;" : tmp);
                                    }
                                    else
                                        body += String.Format("<td>{0}</td>", String.IsNullOrEmpty(tmp) ? "&nbsp;" : tmp);
                                }

                            body += "</tr>";
                        }

                        body += "</table>";

                        DOC.Controls.Add(new LiteralControl(body));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Only the original message is carried into the new exception, after the prefix.
            throw new Exception("Некорректные входные параметры.\r\n" + ex.Message);
        }
        // Reached only when no exception occurred; varn is written as a plain number into a script
        // variable.
        Page.Header.Controls.Add(new LiteralControl("<script>var varn=" + varn.ToString() + ";</script>"));
    }
}
