using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.Shared;


namespace WebBudget
{
    /// <summary>
    /// Summary description for ViewBrakReason.
    /// </summary>
    public class ViewBrakReason : System.Web.UI.Page
    {
        protected Infragistics.WebUI.UltraWebGrid.UltraWebGrid UltraWebGrid1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
        protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)Context.ApplicationInstance; } }

        /// <summary>
        /// Событие возникает при загрузке страницы, для отображения причин отбраковки.
        /// Используется во вкладках "Обработки"-"Предоплата. Автозачет" и "Обработки"-"Предоплата. Поиск" 
        /// Пример вызова: View_brak_reason.aspx?links= идентификатор_документа1 _ идентификатор_документа2 _ идентификатор_документаN ___
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);            
            
            // идентификаторы документов со страницы
            string links = Request["links"];
            // With no links the page renders an empty grid.
            if (links == null || links.Trim() == "")
            {
                return;
            }

            // идентификаторы документов первичных платежей
            string[] linksArr = (links.TrimEnd('_')).Split('_');

            DataSet data = new DataSet();

            // подготовка запроса для получения данных о причинах отбраковки первичных платежей
            SqlCommand commandTab = new SqlCommand("web_temp_collection");
            commandTab.CommandType = CommandType.StoredProcedure;
            commandTab.Parameters.Add("@nMode", SqlDbType.Int);
            commandTab.Parameters["@nMode"].Value = 3;
            // Mode 3 reads the ids from the temp table, which is created and filled by the
            // statements passed with the command.
            commandTab.Parameters.Add("@cTable", SqlDbType.VarChar, "#iia_temp_link_table".Length);
            commandTab.Parameters["@cTable"].Value = "#iia_temp_link_table";

            try
            {
                // формирование sql-выражения для заполнения таблицы
                StringCollection temService = new StringCollection();
                temService.Add("create table #iia_temp_link_table(link int)");
                foreach (string i in linksArr)
                {
                    // Each id is parsed as an integer before it is put into the SQL, so only
                    // numbers reach the statement.
                    temService.Add(string.Format("insert into #iia_temp_link_table values({0})", int.Parse(i.Trim()).ToString()));            
                }
                data = SqlCommon.ExecuteDataSet(commandTab, new StringCollection[] { temService });                      
            }
            catch (Exception exp)
            {
                exp.HelpLink = exp.HelpLink + "<br>Ошибка при просмотре причин забраковки.";
                throw exp;
            }
            
            // отображаем причины отбраковки
            this.UltraWebGrid1.DataSource = data;
            this.UltraWebGrid1.DataBind();

            // скрываем недоступные колонки 
            UltraWebGrid1.Columns.FromKey("link").Hidden = true;
            UltraWebGrid1.Columns.FromKey("number").HeaderText = "Номер документа";
            UltraWebGrid1.Columns.FromKey("text").HeaderText = "Причина отбраковки";            
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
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
