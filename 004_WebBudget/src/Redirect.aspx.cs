using WebBudget;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public partial class FormRedirect : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        var path = Request.QueryString["path"];
        if (Utils.IsStringEmpty(path))
        {
            throw new Exception("Не определен путь");
        }

        Logger.Info(string.Format("Redirect на {0}", path));
        Response.Redirect(path);
    }
}
