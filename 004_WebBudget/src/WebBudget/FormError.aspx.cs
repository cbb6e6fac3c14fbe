/*
 * Shows the details of an exception kept in session under the key "ex" followed by the number
 * query parameter. When the debugState app setting is exactly "false", a fixed notice is shown
 * instead. A message carrying a "#err#" or "#msg#" marker is sent to FormShowMessage as text. Any
 * other exception is laid out as name/value rows in a grid, removed from the session, and logged.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebBudget
{
    public partial class FormError : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Label lbError;
    protected System.Web.UI.WebControls.DataGrid dg;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        if (ConfigurationManager.AppSettings["debugState"] == "false")
        {
            lbError.Visible = true;
            // With debugState set to "false" the page stops here, so the session entry is neither
            // read nor cleared.
            lbError.Text = "Данная возможность заблокирована в пробной версии.Обратитесь к разработчикам.";
            return;
        }
        string num = Request.QueryString["number"];
        Exception ex = (Exception)Session["ex" + num];
        // Only one level is unwrapped: when an inner exception exists it replaces the outer one,
        // and deeper inner exceptions are not followed.
        ex = (ex == null ? ex : (ex.InnerException == null ? ex : ex.InnerException));

        if (ex == null) return;

        #region Выводим сообщения пользователю
        // The marker is searched for in the trimmed, lower-cased message, but the text is cut from
        // the original message. For example, "Failed #err#No access" gives a1 = 7 and the text "No
        // access".
        string error = ex.Message.Trim().ToLower();
        if (error.IndexOf("#err#") != -1)
        {
            int a1 = error.IndexOf("#err#");
            // Every '#' in the passed text becomes "_resh_", and FormShowMessage mode "0" turns it
            // back into '#'. On the redirect paths the session entry is left in place.
            Response.Redirect(string.Format("FormShowMessage.aspx?m=0&txt={0}", ex.Message.Substring(a1 + 5).Replace("#", "_resh_")));
            return;
        }

        // "#err#" is checked first, so a message that contains both markers is routed by its
        // "#err#" part.
        if (error.IndexOf("#msg#") != -1)
        {
            int a2 = error.IndexOf("#msg#");
            Response.Redirect(string.Format("FormShowMessage.aspx?m=0&txt={0}", ex.Message.Substring(a2 + 5).Replace("#", "_resh_")));
            return;
        }

        #endregion


        //create table
        DataTable dt = new DataTable();
        dt.Columns.Add("Name", typeof(string));
        dt.Columns.Add("Value", typeof(string));

        dt.Rows.Add(new object[] { "Сообщение", ex.Message });
        dt.Rows.Add(new object[] { "Метод вызвавший ошибку", ex.TargetSite == null ? "не определено" : ex.TargetSite.ToString() });
        dt.Rows.Add(new object[] { "Стек ошибки", ex.StackTrace });
        dt.Rows.Add(new object[] { "Тип ошибки", ex.GetType() });
        dt.Rows.Add(new object[] { "Инфо", ex.HelpLink });
        dt.Rows.Add(new object[] { "Источник", ex.Source });
        dt.Rows.Add(new object[] { "Версия", "13.1.1.6515" });

        // The session entry is cleared only on the grid path, after all the rows have been read
        // from the exception.
        Session["ex" + num] = null;
        dg.DataSource = dt;
        dg.DataBind();

        Logger.Error(ex.HelpLink, ex);
    }
}
}
