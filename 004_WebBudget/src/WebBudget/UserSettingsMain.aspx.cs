/*
 * Holds code-behind for several pages in one namespace. UserSettingsMain also serves JSON for a
 * settings tree when an action parameter is sent. widget renders a data widget into an HTML table
 * from a DataSet returned by UtilsPortal.WiShow. FormDocList builds a document-list model from
 * query parameters and serializes it for client script, while FormBK and FormAddData only turn off
 * response caching. The classes share no state; each works only from its own request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

namespace WebBudget
{
  public partial class UserSettingsMain : System.Web.UI.Page
    { 
     protected void Page_Load(object sender, EventArgs e)
                       {
          Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
      
          // With an action parameter the page answers a tree request with JSON and stops; without
          // one it renders normally.
          if (Request["action"] != null)
          {
            string node = Request.Form["node"];
            // The tree root is sent as "root" and maps to an empty node.
            node = (node == "root" ? "" : node);
            // A node may carry its object code after a comma: "15,SETTINGS" gives node "15" and oc
            // "SETTINGS"; a node with no comma keeps oc from the query string.
            string oc = (node.IndexOf(",") > -1 ? node.Split(',')[1] : Request.QueryString["oc"]);
            node = node.Split(',')[0];
            string json = UsersSettings.GetJSONObjNastrTree(oc, node);
            Response.Write(json);
            // Ending the response here keeps the page markup out of the JSON reply.
            Response.End();
          }
            
            // The query-string oc is JavaScript-encoded and quoted so client script receives it as
            // a string in _dc.
            RegisterArrayDeclaration("_dc", "'"+HttpUtility.JavaScriptStringEncode(Request.QueryString["oc"])+"'");
          }
     }
  
  public partial class FormBK : System.Web.UI.Page
    { 
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);            
        }
    }
    public partial class widget : System.Web.UI.Page
    {
        /// <summary>
        /// Builds a widget table from the DataSet for code c and date filter l. Table 0 gives the
        /// title, table 1 describes columns by field_data with title, type and tooltip, table 2
        /// holds the rows, and an optional table 3 gives link data in its first row. Any error is
        /// logged and its message written to the response.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string Code = Request.QueryString["c"];
            string DateFilter = Request.QueryString["l"];

            try
            {
                DataSet dsWiData = UtilsPortal.WiShow(Code, DateFilter);
                // Only WI_ACCSTATE also loads WI_FINANCE_DAY for the same filter; its table 2
                // supplies each cell's change figure below.
                DataSet dsFinDay = Code == "WI_ACCSTATE" ? UtilsPortal.WiShow("WI_FINANCE_DAY", DateFilter) : null;
                
                if (dsWiData == null)
                {
                    throw new Exception("Сервер не вернул данные");
                }

                // Tables 0 to 2 must exist and have rows, and table 3, if present, must have rows;
                // each check throws into the handler at the end.
                if (dsWiData.Tables.Count < 3)
                {
                    throw new Exception("Сервер не вернул данные (число таблиц < 3)");
                }
                if (dsWiData.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("Сервер не вернул данные (Нет записей в [0] таблице)");
                }
                if (dsWiData.Tables[1].Rows.Count == 0)
                {
                    throw new Exception("Сервер не вернул данные (Нет записей в [1] таблице)");
                }
                if (dsWiData.Tables[2].Rows.Count == 0)
                {
                    throw new Exception("Сервер не вернул данные (Нет записей в [2] таблице)");
                }
                if (dsWiData.Tables.Count > 3 && dsWiData.Tables[3].Rows.Count == 0)
                {
                    throw new Exception("Сервер не вернул данные (Нет записей в [3] таблице)");
                }
                HtmlTable dataTable = Page.FindControl("table") as HtmlTable;

                // These five values come from the first row of table 3 and are empty when it is
                // absent; the date is formatted as yyyyMMdd for the client calls.
                string as_link = dsWiData.Tables.Count > 3 ? dsWiData.Tables[3].Rows[0]["as_link"].ToString() : "";
                string date = dsWiData.Tables.Count > 3 ? string.Format("{0:yyyyMMdd}", dsWiData.Tables[3].Rows[0]["date"]) : "";
                string account = dsWiData.Tables.Count > 3 ? dsWiData.Tables[3].Rows[0]["account"].ToString() : "";
                string baccount = dsWiData.Tables.Count > 3 ? dsWiData.Tables[3].Rows[0]["baccount"].ToString() : "";
                string corr = dsWiData.Tables.Count > 3 ? dsWiData.Tables[3].Rows[0]["corr"].ToString() : "";

                if (Code == "WI_ACCSTATE")
                {
                    // For WI_ACCSTATE the title becomes a link that passes as_link, baccount,
                    // account and corr to AccStateShowAccount.
                    wi_title.InnerHtml = string.Format("<a href=\"#\" onclick=\"AccStateShowAccount('DOCUMENTS_ACCSTATE', {1}, {2}, {3}, {4}); return false;\">{0}</a>", dsWiData.Tables[0].Rows[0]["TITLE"].ToString(), as_link, baccount, account, corr);
                }



                HtmlTableRow titles = new HtmlTableRow();

                // Header cells are made only for table 2 columns that have a matching field_data
                // row in table 1, titled from that row; the data loop below skips the same
                // columns, so headers and cells stay aligned.
                foreach (DataColumn dcColumn in dsWiData.Tables[2].Columns)
                {
                    titles.Attributes["class"] = "grid_title";
                    string fieldData = dcColumn.ColumnName;

                    DataRow[] drCurrent = dsWiData.Tables[1].Select(string.Format("field_data = '{0}'", fieldData));

                    if (drCurrent.Length > 0)
                    {
                        HtmlTableCell ce = new HtmlTableCell();

                        Label lbColumn = new Label();
                        lbColumn.Text = drCurrent[0]["title"].ToString();
                        ce.Controls.Add(lbColumn);
                        titles.Cells.Add(ce);
                    }
                }
                dataTable.Rows.Add(titles);
                
                foreach (DataRow drRow in dsWiData.Tables[2].Rows)
                {
                    HtmlTableRow cells = new HtmlTableRow();

                    foreach (DataColumn dcColumn in dsWiData.Tables[2].Columns)
                    {

                        string fieldData = dcColumn.ColumnName;

                        DataRow[] drCurrent = dsWiData.Tables[1].Select(string.Format("field_data = '{0}'", fieldData));

                        if (drCurrent.Length > 0 )
                        {
                                HtmlTableCell cell = new HtmlTableCell();
                                
                                Label l = new Label();
                                Label l1 = new Label();

                                // Types "2" and "3" are shown as sums; every other type, and any
                                // sum that fails to parse as a decimal, is shown as raw text.
                                switch (drCurrent[0]["type"].ToString())
                                {
                                    case "2":
                                    case "3":   // Сумма
                                        decimal data2;
                                        cell.Attributes["class"] = "summa";
                                        if (decimal.TryParse(drRow[fieldData].ToString(), out data2))
                                        {
                                            l.Text = string.Format("{0:# ### ### ### ##0.00}<br>", data2);

                                            // Without table 3 a sum is shown without click
                                            // handlers or a change figure.
                                            if (dsWiData.Tables.Count > 3)
                                            {
                                                // The clicked column's name is passed as the cut
                                                // argument of AccStateMoveCtrl.
                                                string cut = fieldData;
                                                // coldata and acc are parallel lists: "[account]"
                                                // pairs with table 3's account, and each dimension
                                                // column found in table 2, checked in this fixed
                                                // order, adds its name and this row's value. With
                                                // dep and item present, account 40101, dep 5 and
                                                // item 12, coldata is "[account],dep,item" and acc
                                                // is "40101,5,12".
                                                string coldata = "[account]";
                                                string acc = dsWiData.Tables[3].Rows[0]["account"].ToString();
                                                if (dsWiData.Tables[2].Columns.Contains("dep"))
                                                {
                                                    coldata += ",dep";
                                                    acc += "," + drRow["dep"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("div"))
                                                {
                                                    coldata += ",div";
                                                    acc += "," + drRow["div"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("tgt"))
                                                {
                                                    coldata += ",tgt";
                                                    acc += "," + drRow["tgt"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("exp"))
                                                {
                                                    coldata += ",exp";
                                                    acc += "," + drRow["exp"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("item"))
                                                {
                                                    coldata += ",item";
                                                    acc += "," + drRow["item"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("add_bk"))
                                                {
                                                    coldata += ",add_bk";
                                                    acc += "," + drRow["add_bk"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("lcl"))
                                                {
                                                    coldata += ",lcl";
                                                    acc += "," + drRow["lcl"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("svc"))
                                                {
                                                    coldata += ",svc";
                                                    acc += "," + drRow["svc"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("prp"))
                                                {
                                                    coldata += ",prp";
                                                    acc += "," + drRow["prp"].ToString();
                                                }
                                                if (dsWiData.Tables[2].Columns.Contains("prg"))
                                                {
                                                    coldata += ",prg";
                                                    acc += "," + drRow["prg"].ToString();
                                                }
                                                l.Attributes["onclick"] = string.Format("AccStateMoveCtrl({0}, {1}, {2}, '{3}', '{4}', '{5}', '{6}');return false;", as_link, 0, 0, date, cut, coldata, acc);
                                                l.ToolTip = drCurrent[0]["tooltip"].ToString();
                                                l.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
                                                l.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");

                                                
                                                // The filter skips index 0, the account entry, and
                                                // joins the other pairs with " and ", so the example
                                                // above gives "dep = 5 and item = 12".
                                                string[] ss1 = coldata.Split(',');
                                                string[] ss0 = acc.Split(',');

                                                StringBuilder sqlwhere = new StringBuilder();
                                                for (int ii = 1; ii < ss1.Length; ii++)
                                                {
                                                    sqlwhere.Append(string.Format("{0} = {1}", ss1[ii], ss0[ii]));
                                                    if (ii < ss1.Length - 1)
                                                    {
                                                        sqlwhere.Append(" and ");
                                                    }
                                                }
                                                // For widgets other than WI_ACCSTATE there is no
                                                // finance-day data, so the empty array leaves the
                                                // change label blank.
                                                DataRow[] drFinDay = dsFinDay != null ? dsFinDay.Tables[2].Select(sqlwhere.ToString()) : new DataRow[0];

                                                decimal minus_data;
                                                // The first matching finance-day row's value for the
                                                // same column becomes the change figure, styled inc,
                                                // dec or summa by its sign.
                                                if (drFinDay.Length > 0 && decimal.TryParse(drFinDay[0][fieldData].ToString(), out minus_data))
                                                {
                                                    if (minus_data > 0)
                                                    {
                                                        l1.Attributes["class"] = "inc";
                                                        // Only positive changes get an explicit "+";
                                                        // negative ones carry the minus sign from
                                                        // formatting.
                                                        l1.Text = string.Format("(+{0:### ### ### ##0.00})", minus_data);
                                                        
                                                    }
                                                    if (minus_data < 0)
                                                    {
                                                        l1.Attributes["class"] = "dec";
                                                        l1.Text = string.Format("({0:### ### ### ##0.00})", minus_data);
                                                    }
                                                    if (minus_data == 0)
                                                    {
                                                        l1.Attributes["class"] = "summa";
                                                        l1.Text = string.Format("({0:### ### ### ##0.00})", minus_data);
                                                    }
                                                    UserSqlDates _date = UserSqlDates.Instance;
                                                    // The change label adds the current user date as an
                                                    // eighth argument, which the sum label's call does
                                                    // not pass.
                                                    l1.Attributes["onclick"] = string.Format("AccStateMoveCtrl({0}, {1}, {2}, '{3}', '{4}', '{5}', '{6}', '{7}');return false;", as_link, 0, 0, date, cut, coldata, acc, _date.Current);
                                                    // The tooltip parses the current user date as
                                                    // yyyyMMdd and shows it as dd.MM.yyyy; a value in
                                                    // another form throws into the handler below.
                                                    l1.ToolTip = string.Format("{0} за {1:dd.MM.yyyy}", drCurrent[0]["tooltip"].ToString(), DateTime.ParseExact(_date.Current, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces));
                                                    l1.Style.Add(HtmlTextWriterStyle.Cursor, "hand");
                                                    l1.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");

                                                }
                                            }

                                        }
                                        else
                                        {
                                            l.Text = drRow[fieldData].ToString();
                                        }
                                        break;
                                    default:
                                        l.Text = drRow[fieldData].ToString();
                                        break;
                                }
                                cell.Controls.Add(l);
                                // The second label is added even when empty, so every cell holds
                                // exactly two labels.
                                cell.Controls.Add(l1);
                                cells.Cells.Add(cell);
                        }
                    }
                    dataTable.Rows.Add(cells);
                }
            } catch (Exception ex)
            {
                // Rows added before the error stay in the table, and the message is written to the
                // response as well.
                Logger.Error(string.Format("Ошибка при отрисовке виджета [{0}]", ex));
                Response.Write(ex.Message);
            }
        }
    }

    public partial class FormAddData: System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        }
    }

    public partial class FormDocList : System.Web.UI.Page
    {
        /// <summary>
        /// Builds the document list for an object that a calling document needs filled in, from
        /// query-string parameters, and serializes it for client script as _dlModel.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string cr = Request.QueryString["rn"];
            string docCode = Request.QueryString["documentCode"];//код документа, который вызвал этот список
            string objCode = Request.QueryString["codeObject"];//документ, который требует заполнения
            string parN = Request.QueryString["parn"];//параметры которые были переданы. название
            string parV = Request.QueryString["parv"];//параметры которые были переданы. значения
            string LVar = Request.QueryString["vl"];//переменная, которую требует объект
            string lpLink = Request.QueryString["link"];
            string lpValues = Request.QueryString["values"];

            string strFilterRepValue = Request.QueryString["f"];


            Logger.Info("Создаем список документов.");
            // DL mode with unused columns removed; the parameter names, values and links are
            // passed through as they arrive.
            ListParameters lpm = new ListParameters
            {
                ObjectCode = objCode,
                CallerCode = docCode,
                LinkVar = LVar,
                ParamNames = parN,
                ParamValues = parV,
                Links = lpLink,
                ModeList = ListParameters.MODELIST.DL,
                CacheID = cr,
                RemoveUnusedColumns = true,
                StrFilterRepValue = strFilterRepValue
            };
           
            // When values are given, they are split on commas and paired by index with the
            // comma-split links: values "10,20" with link "A,B" give ["10","A"] and ["20","B"]; a
            // value with no link at its index is dropped.
            if (!Utils.IsStringEmpty(lpValues))
            {
                List<string[]> parValues = new List<string[]>();
                string[] Values = lpValues.Split(',');
                string[] links = lpLink.Split(',');

                for (int i = 0; i < Values.Length; i++)
                {
                    if (links.Length > i && !Utils.IsStringEmpty(links))
                    {
                        parValues.Add(new[] { Values[i], links[i] });
                    }
                }
                lpm.Values = parValues;
                // The pairs take the place of the link string, so Links is cleared once Values is
                // set.
                lpm.Links = null;
            }

            DocumentList dl = new DocumentList(lpm);
            // The toolbar is built for the list's object code; an empty link variable becomes
            // null, otherwise it is converted to an integer.
            dl.ExtToolBar = new ExtToolBar(dl.ListParams.ObjectCode, Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.TOOLBAR, 65535, 0, Utils.IsStringEmpty(lpm.LinkVar) ? (int?)null : Convert.ToInt32(lpm.LinkVar));
            DocumentListClient docClient = new DocumentListClient(dl);
            
            ClientScript.RegisterArrayDeclaration("_dlModel", UtilsConvert.ConvertJsonNS(docClient));
        }
    }
}
