/*
 * Shows the full text of one BLOCK_NEWS record, chosen by the posted link value, in a label.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WebBudget
{
	/// <summary>
	/// Страница отображения новости (грузится курсором fFormInfoPortalDetailNew.xml)
	/// </summary>
	public class FormInfoPortalDetailNew : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lbText;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            string link = Request.Form["link"];
            if (Utils.IsStringEmpty(link))
            {
                throw new Exception("Пустой параметр link");
            }

            // int.Parse throws on a non-integer link, so only a number is placed into the EDIT
            // command text.
            string cmd = string.Format("EDIT @ObjCode='BLOCK_NEWS',@Link={0}", int.Parse(link));
            DataTable dt = SqlCommon.ExecuteDataTable(cmd);
            // Each check has its own message, so a missing table, row or FULLMSG column can be
            // told apart. Only the first row is shown.
            if (dt==null) throw new Exception("Сервер не вернул данные (dt=null)");
            if (dt.Rows.Count == 0) throw new Exception("Сервер не вернул данные (dt.Rows.Count=0)");
            if (dt.Columns.Contains("FULLMSG") == false) throw new Exception("Сервер не вернул данные (не найдена колонка FULLMSG)");

            lbText.Text = string.Format("{0}", dt.Rows[0]["FULLMSG"]);
        }
	}
}
