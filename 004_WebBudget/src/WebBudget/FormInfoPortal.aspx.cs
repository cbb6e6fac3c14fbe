/*
 * Builds a portal start page with two positioned blocks, accounts and news, each filled from a
 * LIST query on its own new connection. The data loaders never throw: on failure they return a
 * one-row table carrying the exception message, shaped like the normal result so the rendering
 * code still works. Page_Load also shows the user caption and the session date range and wires the
 * toolbar buttons to client script. Last of all it sets the block titles from each object's form
 * schema.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Text;

using Allabex.Core.Repmaker;

using Microsoft.ApplicationBlocks.Data;

namespace WebBudget
{
    public partial class FormInfoPortal : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            #region загрузка информации пользователя
            // UserInfo returns a fixed caption.
            lbUserInfo.Text = UserInfo(SqlCommon.NewSqlConnection());
            #endregion

            #region инициализация отметки дат
            UserSqlDates dateInfo = UserSqlDates.Instance;
            // Shows "current [begin - end]" from UserSqlDates, each converted from YMD, or "не
            // определена" when there is no instance.
            lbDate.Text = (dateInfo == null) ? "не определена" : 
                        string.Format("{0} [{1} - {2}]",
                            CustomDateTime.ConvertToDMYP(dateInfo.Current, CustomDateTime.DF.YMD),
                            CustomDateTime.ConvertToDMYP(dateInfo.Begin,CustomDateTime.DF.YMD),
                            CustomDateTime.ConvertToDMYP(dateInfo.End, CustomDateTime.DF.YMD));
            #endregion

            #region загрузка данных счетов
            // Each block gets its own connection from SqlCommon.NewSqlConnection.
            DataTable dtAccount = DataAccBlock(SqlCommon.NewSqlConnection());
            InitBlockAccs(dtAccount, pnGridAccs);
            #endregion

            #region загрузка данных новостей
            DataTable dtNews = DataNewsBlock(SqlCommon.NewSqlConnection());
            InitBlockNews(dtNews, pnGridNews);
            #endregion

            // Positioning writes the object codes into the block labels. The titles set later in
            // Page_Load overwrite them, so this call must stay before those lines.
            InitBlocksPosiotion();

            #region инициализация событий
            // The cc value is URL-encoded for the query string and then JavaScript-string-encoded
            // because it sits inside a single-quoted script literal; a missing cc becomes empty.
            ibNavigator.Attributes["onclick"] = string.Format("window.location='Navigator.aspx?cc={0}';return false;", HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(Request.QueryString["cc"] ?? string.Empty)));
            ibNastr.Attributes["onclick"] = "MakeSettings();return false;";
            ibShowDocuments.Attributes["onclick"] = "alert('В разработке');return false;";
            ibMessage.Attributes["onclick"] = "alert('В разработке');return false;";
            ibExit.Attributes["onclick"] = "window.close();return false;";
            #endregion

            #region инициализация блоков
            lbBlockAccsName.Text = TitleBlock("BLOCK_ACCOUNTS");
            lbBlockNewsName.Text = TitleBlock("BLOCK_NEWS");
            #endregion

        }


        /// <summary>
        /// Both panels are 500 by 300 pixels at top 20px; news sits at left 30px and accounts at
        /// 550px, side by side.
        /// </summary>
        private void InitBlocksPosiotion()
        {
            lbBlockAccsName.Text = "BLOCK_ACCOUNTS";
            pnAccs.Width = Unit.Pixel(500);
            pnAccs.Height = Unit.Pixel(300);
            pnAccs.Style.Add(HtmlTextWriterStyle.Top, "20px");
            pnAccs.Style.Add(HtmlTextWriterStyle.Left, "550px");

            lbBlockNewsName.Text = "BLOCK_NEWS";
            pnNews.Width = Unit.Pixel(500);
            pnNews.Height = Unit.Pixel(300);
            pnNews.Style.Add(HtmlTextWriterStyle.Top, "20px");
            pnNews.Style.Add(HtmlTextWriterStyle.Left, "30px");
        }

        /// <summary>
        /// создание специализированного блока - список новостей
        /// </summary>
        /// <param name="data"></param>
        /// <param name="container"></param>
        private void InitBlockNews(DataTable data, Control container)
        {
            // Column 0 is not rendered but feeds the click_ContinueNews link added to the second
            // shown cell, so the table needs at least three columns. Row ("12","d","text") gives
            // cells "d" and "text...далее", the link calling click_ContinueNews(12).
            Table tbl = new Table();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                DataRow dr = data.Rows[i];
                TableRow tr = new TableRow();
                for (int col = 1; col < data.Columns.Count; col++)
                {
                    TableCell cell = new TableCell();

                    cell.Font.Name = "Verdana";
                    cell.Font.Size = FontUnit.Point(8);
                    cell.Text = string.Format("{0}", dr[col]);
                    tr.Cells.Add(cell);
                }
                tr.Cells[1].Text += string.Format("...<a href='' onclick='click_ContinueNews({0});return false'>далее</a>", dr[0]);
                tbl.Rows.Add(tr);
            }
            container.Controls.Add(tbl);
        }
        /// <summary>
        /// создание специализированного блока - счета
        /// </summary>
        /// <param name="data"></param>
        /// <param name="container"></param>
        private void InitBlockAccs(DataTable data, Control container)
        {
            // Unlike the news block, every column is rendered as a cell, in column order.
            Table tbl = new Table();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                DataRow dr = data.Rows[i];
                TableRow tr = new TableRow();
                for (int col = 0; col < data.Columns.Count; col++)
                {
                    TableCell cell = new TableCell();

                    cell.Font.Name = "Verdana";
                    cell.Font.Size = FontUnit.Point(8);

                    cell.Text = string.Format("{0}", dr[col]);
                    tr.Cells.Add(cell);
                }
                tbl.Rows.Add(tr);
            }
            container.Controls.Add(tbl);
        }

        /// <summary>
        /// загрузка заголовка с сервера
        /// </summary>
        /// <param name="objCode">код объекта</param>
        /// <returns></returns>
        private string TitleBlock(string objCode)
        {
            // Any failure, such as a missing schema or TITLE property, shows the exception message
            // as the title.
            try
            {
                FormSchema schema = FormSchema.GetSchema(objCode);
                return schema.SchemaProperties["TITLE"].ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Загрузка данных счетов
        /// </summary>
        /// <param name="cn">соединение с сервером</param>
        /// <returns></returns>
        private DataTable DataAccBlock(SqlConnection cn)
        {
            // A fresh GUID identifies this request. The pre-batch inserts three named values
            // (@Account, @Corr, @expr) into SYS_VALUES under that id, and LIST receives the same
            // id as @PRID.
            DataTable result = null;

            try
            {
                Guid g=Guid.NewGuid();
                string rid=g.ToString();
                
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("declare @RID uniqueidentifier set @RID='{0}'",rid));
                sb.AppendLine(string.Format("insert [dbo].[SYS_VALUES] ([RID],[CODE],[{0}]) values (@RID,'{1}',{2})", "int", "@Account", 43427));
                sb.AppendLine(string.Format("insert [dbo].[SYS_VALUES] ([RID],[CODE],[{0}]) values (@RID,'{1}',{2})", "int", "@Corr", 1657018));
                sb.AppendLine(string.Format("insert [dbo].[SYS_VALUES] ([RID],[CODE],[{0}]) values (@RID,'{1}','{2}')", "varchar", "@expr", "[БР_ТЕК]-[КР]"));

                StringCollection before = new StringCollection();
                before.Add(sb.ToString());

                string sql = string.Format("LIST @cObjCode='BLOCK_ACCOUNTS',@PRID='{0}'",rid);
                
                result = SqlCommon.ExecuteDataTable(cn, sql, new[] { before });
            }
            catch (Exception ex)
            {
                // The fallback table has acc and sum columns and holds the message in acc, so
                // InitBlockAccs shows the error as one row.
                result = new DataTable();
                result.Columns.Add("acc", typeof(string));
                result.Columns.Add("sum", typeof(string));
                result.Rows.Add(ex.Message, "");
            }
            return result;
        }

        /// <summary>
        /// Загрузка данных новостей
        /// </summary>
        /// <param name="cn">соединение с сервером</param>
        /// <returns></returns>
        private DataTable DataNewsBlock(SqlConnection cn)
        {
            DataTable result = null;

            try
            {
                string sql = "LIST @cObjCode='BLOCK_NEWS'";
                // Plain LIST for the news object, with no pre-inserted values.
                result = SqlCommon.ExecuteDataTable(cn, sql);
            }
            catch (Exception ex)
            {
                // The fallback keeps three columns so InitBlockNews still finds column 0 and a
                // second shown cell; the message goes into mess with an empty link.
                result = new DataTable();
                result.Columns.Add("link", typeof(string));
                result.Columns.Add("date", typeof(string));
                result.Columns.Add("mess", typeof(string));
                result.Rows.Add("", "", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// загрузка информации о текущем пользователе WEB-системы
        /// (от кого вошло данное окно)
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        private string UserInfo(SqlConnection cn)
        {
            string s = "Имя пользователя";
            return s;
        }


        protected void refreshNews_Click(object sender, ImageClickEventArgs e)
        {
            
        }
    }
}
