/*
 * Writes into the page an ActiveX OBJECT tag that loads the XCrypt10.cab package from the OCX
 * folder. When a matching .version file holds a version, its codebase carries a #version suffix so
 * the browser can tell whether the installed control is current. Responses are marked not
 * cacheable so the tag is rebuilt on each request.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.IO;


namespace WebBudget
{
  /// <summary>
  /// Вызов Ексель
  /// </summary>
  public partial class CallExcl : System.Web.UI.Page
  {
    private const string OCXName = "XCrypt10.cab";
    private string OCXWithVersion;

    protected void Page_Load(object sender, EventArgs e)
    {
      this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
      

      // The cab path is built from the page folder on disk; getFileVersion looks for the sibling
      // file XCrypt10.cab.version.
      string version = this.getFileVersion(Server.MapPath("").ToString() + "/" + "OCX" + "/" + OCXName);

      // For a version file whose first line is 1,0,0,2 this becomes
      // OCX/XCrypt10.cab#version=1,0,0,2; without a version it is the bare path.
      OCXWithVersion = "OCX" + "/" + OCXName + version;

      lbObj.Text =  "<OBJECT id=\"XCrypt\" style='DISPLAY: none' " + 
                  "codeBase='" + OCXWithVersion + 
                  "' height='32' width='32' classid='CLSID:CF36DAF3-5B42-4BC0-8F1B-43AA7060802D'>" +
                  "</OBJECT>";
    }

    /// <summary>
    /// Returns "#version=" plus the first line of the .version file, or an empty string when the
    /// file is missing, unreadable or has an empty first line.
    /// </summary>
    private string getFileVersion(string pathToFile){
      StreamReader reader = null;
      string result = null;
      string pathToVersionFile = pathToFile + ".version";
      try
      {
        reader = new StreamReader(pathToVersionFile);
        result = reader.ReadLine();
        reader.Close();
      }
      catch
      {
        result = null;
      }
      if (result != null && result != ""){
        result = "#version=" + result;
      } else { 
        result = ""; 
      }
      return result;
    }


    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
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
