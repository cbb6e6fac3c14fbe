/*
 * Fills a chart widget: the c and l query values go to UtilsPortal.WiShow, and every column name
 * in the returned data set is lower-cased. The data must hold at least two tables, and the first
 * two must each have rows. The data is then emitted as the client array "dsChart" for the chart
 * script. Any failure is logged, and its message is written into the response instead.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data;

namespace WebBudget
{
    public partial class widget_chart3 : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            
            string dataSource = Request.QueryString["c"];
            string more = Request.QueryString["l"];

            try
            {
                //определяем наполенение виджета                
                DataSet dsQuery = UtilsPortal.WiShow(dataSource,more);
                
                //все названия колонок в нижний регистр
                Utils.DataSetWithLowerColumnNames(dsQuery);
                
                // A null result or one with fewer than two tables is reported as the server
                // returning no data.
                if ((dsQuery == null) || (dsQuery.Tables.Count < 2))
                {
                    throw new Exception("Сервер не вернул данные.");
                }
                // Only the first two tables are checked. Either one being empty means there is no
                // data.
                if ((dsQuery.Tables[0].Rows.Count == 0) || (dsQuery.Tables[1].Rows.Count == 0))
                {
                    throw new Exception("Отсутствуют данные.");
                }
               
                //заносим серию JavaScript в dsChart               
                //JavaScript "чартит" ---> ReDraw()
                ClientScript.RegisterArrayDeclaration("dsChart", UtilsConvert.ConvertJsonNS(dsQuery));
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included, goes to the log, while the user sees
                // only its message.
                Logger.Error(string.Format("Ошибка при отрисовке виджета [{0}]",ex));

                Response.Write(ex.Message);
            }
        }

        protected System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
    }
}
