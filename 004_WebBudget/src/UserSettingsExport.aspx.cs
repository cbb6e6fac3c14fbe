/*
 * Serves an export file prepared elsewhere as a plain-text download. It reads the file path from
 * WBCache under "ExportPath". If that lookup throws, the error is logged and the path is treated
 * as empty. An existing file is sent whole as a UTF-8 attachment; otherwise the response gets
 * status 500.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.IO;
using System.Web.UI.HtmlControls;

/// <summary>
/// Summary description for UserSettingsExport.
/// </summary>
public partial class UserSettingsExport : System.Web.UI.Page
{
    protected HtmlForm form1;

    protected void Page_Load(object sender, System.EventArgs e)
    { 
        Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
		String path;

		try 
		{
			path = WebBudget.WBCache.Get("ExportPath") as String;
		}
		catch (Exception ee) 
		{
			WebBudget.Logger.Error("Ошибка экспорта файла", ee);
			path = "";
		}

		if (path != "" && System.IO.File.Exists(path))
		{
			Response.ContentEncoding = Encoding.UTF8;
			Response.ContentType = "text/plain";
			// The download name is the last backslash-separated segment, so a path ending in
			// "\out\a.txt" is offered as "a.txt".
			String[] s = path.Split('\\');
			String filename = s[s.Length - 1];
			Response.AddHeader("content-disposition", "attachment; filename=\"" + filename + "\"");
			using (StreamReader reader = new StreamReader(path))
			{
				Response.Write(reader.ReadToEnd()); 
				// Response.End stops the request once the content is written, so no page markup
				// follows the file text.
				Response.End();
			}
			return;
		}

		// Экспорт не удался
		Response.StatusCode = 500;
		Response.StatusDescription = "<HTML><HEAD></HEAD><BODY>Ошибка открытия результатов экспорта</BODY></HTML>";
    }
}
