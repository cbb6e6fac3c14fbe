/*
 * Reads the "path" query value, throws if it is empty or fails IsLocalPath, then logs it and
 * redirects the response there.
 */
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

        if (!IsLocalPath(path))
        {
            throw new Exception("Недопустимый путь");
        }

        Logger.Info(string.Format("Redirect на {0}", path));
        Response.Redirect(path);
    }

    private static bool IsLocalPath(string path)
    {
        foreach (char c in path)
        {
            if (c < ' ') return false;
        }
        string p = path.Trim();
        if (p.StartsWith("//") || p.StartsWith("/\\") || p.StartsWith("\\")) return false;
        int colon = p.IndexOf(':');
        int stop = p.IndexOfAny(new[] { '/', '\\', '?', '#' });
        return colon < 0 || (stop >= 0 && stop < colon);
    }
}
