/*
 * Shows one user's login and registration record as a two-column table and serves Ajax calls that
 * act on that user. Page_Load reads the query parameters and checks access. It then runs InitForm,
 * LoadData, CreateTable and ShowButtons in that order, because each step uses what the one before
 * it set. LoadData fills the shared table field, and CreateTable reads only the first row of it.
 * CreateTable routes some fields into hidden inputs and the rest into Table1. The static Ajax
 * methods pass an integer user link to UserAdministration and return its string result.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;
using WebBudget;
using System.Data.SqlClient;
using System.Globalization;



namespace LanvoNo.Administration
{
  public partial class UserLoginRegInfo : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
  {
      #region == CONTROLS ======================================
      protected HtmlTitle pageTitle;
      protected Table Table1;
      protected Button btnGenFile;
      protected HtmlGenericControl Div1;
      protected Button btnAuth;
      protected HtmlGenericControl Div2;
      protected Button btnSetLogin;
      protected HtmlGenericControl nonregister;
      protected Button btnSetProblem;
      protected HtmlGenericControl noncorrect;
      protected Button btnDeleteUser;
      protected HtmlGenericControl deleteUser;
      protected Button btnDeleteLogin;
      protected HtmlGenericControl deletelogin;
      protected Button btnStopRegister;
      protected HtmlGenericControl stopregister;
      protected Button btnStartRegister;
      protected HtmlGenericControl startregister;
      protected HtmlInputHidden sign;
      protected HtmlInputHidden signString;
      protected HtmlInputHidden pwd;
      protected HtmlInputHidden link;
      protected HtmlInputHidden status;
      protected HtmlInputHidden opType;
      protected HtmlInputHidden mode;
      protected HtmlInputHidden basecorrlink;
      protected HtmlInputHidden pravformlink;
      protected HtmlGenericControl dataform;
      protected HtmlForm formUserRegInfo;
      #endregion


      #region == POST AND METHODS ===========================================
      /// <summary>
      /// Sends m_link and mode.Value, both raw query-string text, as Int parameters, so they are
      /// converted only when the command runs and a non-numeric value fails at that point.
      /// </summary>
      protected void LoadData()
      {

          SqlParameter linkParam = new SqlParameter("@nLink", SqlDbType.Int);
          linkParam.Value = m_link; ;

          SqlParameter modeParam = new SqlParameter("@nMode", SqlDbType.Int);
          modeParam.Value = mode.Value; ;

          SqlParameter[] parameters = new SqlParameter[] { 
              linkParam,modeParam,
           };

          try
          {
              DataSet ds = SqlHelper.ExecuteDataset(UserID.Current.GuestConnectionString, CommandType.StoredProcedure, "GZW_USER_GET_LOGIN"
                  , UserID.Current.CommandTimeout, parameters);

              // Only the first result table is kept, and CreateTable needs it to have at least one
              // row.
              table = ds.Tables[0];
          }
          catch (System.Data.SqlClient.SqlException x)
          {
              // Adds the procedure name, message and SQL line number to HelpLink, then rethrows
              // the exception.
              x.HelpLink = x.HelpLink + string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", x.Procedure, x.Message, x.LineNumber);
              throw x;
          }
          catch (Exception ex)
          {
              ex.HelpLink = ex.HelpLink + "Ошибка при загрузке формы ";
              throw ex;
          }
      }
      #endregion

      #region == PROPS ======================================

      /// <summary>
      /// Stays null until LoadData runs, so CreateTable must not be called before it.
      /// </summary>
      protected DataTable table;
      private string m_link;

      #endregion


      #region === PAGE METHODS ==============================
      protected void Page_Load(object sender, EventArgs e)
      {
          //no-cache
          Response.CacheControl = "no-cache";
          Response.AddHeader("Pragma", "no-cache");
          Response.Expires = -1;
          Response.AddHeader("Cache-Control", "no-cache");

          
          AjaxPro.Utility.RegisterTypeForAjax(typeof(UserLoginRegInfo));
          m_link = Request.Params["nLink"];
          status.Value = Request.Params["status"];
          mode.Value = Request.Params["mode"];
          // Replaces the nLink value read above, so the rest of the page uses the lk parameter as
          // the user link.
          m_link = Request.Params["lk"];
          link.Value = m_link;

          // Admins always pass this check. Any other user needs mode "0" or "2" and an lk value
          // equal to Session["regUserLink"]. For example, a non-admin request with mode=1 is
          // redirected.
          if (!UserID.Current.IsAdmin && ((mode.Value != "2" && mode.Value != "0") || m_link != (string)Session["regUserLink"]))
          {
              // Passing true ends the response, so the return below is not normally reached.
              Response.Redirect("login.aspx", true);
              return;
          }
         
          InitForm();
        
          LoadData();
          CreateTable();
          ShowButtons();

      }
      protected void InitForm()
      {
          string linkArg = LinkArgument();
          btnSetLogin.Attributes["onclick"] = "AddLogin(" + linkArg + ");return false;";
          btnDeleteUser.Attributes["onclick"] = "DelUser(" + linkArg + ");return false;";
          btnDeleteLogin.Attributes["onclick"] = "DelLogin(" + linkArg + ");return false;";
          btnAuth.Attributes["onclick"] = "ChangeLocation();return false;";
      }
      /// <summary>
      /// Puts only digits into the onclick script. For example, "42" gives "42", while "abc" or an
      /// empty value gives "", which makes the handler "AddLogin();".
      /// </summary>
      private string LinkArgument()
      {
          int value;
          return int.TryParse(link.Value, out value) ? value.ToString(CultureInfo.InvariantCulture) : "";
      }
      /// <summary>
      /// Runs after CreateTable, so status.Value may already come from the data row's "status"
      /// field rather than the query string. Modes other than "0", "1" and "2" leave the markup
      /// defaults unchanged.
      /// </summary>
      protected void ShowButtons()
      {
          if (mode.Value == "0" || mode.Value =="2")
          {
              nonregister.Visible = false;
              noncorrect.Visible = false;
              deletelogin.Visible = false;
              deleteUser.Visible = false;

              stopregister.Visible = false;
              btnStartRegister.Visible = false;
              stopregister.Style.Value = "display:block";



              btnGenFile.Visible = false;
              
              btnAuth.Visible = true;
          }

          if (mode.Value == "1")
          {
              // Status "0" offers the non-register panel and user deletion. Any other status
              // offers only login deletion.
              if (status.Value == "0")
              {
                  nonregister.Visible = true;
                  deleteUser.Visible = true;
                  deletelogin.Visible = false;
              }
              else
              {
                  nonregister.Visible = false;
                  deletelogin.Visible = true;
              }

              noncorrect.Visible = false;

              stopregister.Visible = false;
              btnStartRegister.Visible = false;
              stopregister.Style.Value = "display:block";

              btnGenFile.Visible = false;
              btnAuth.Visible = false;
          }
        
      }

    

      /// <summary>
      /// Each column of row 0 holds text in the form "name#&amp;#value" and must contain the
      /// separator, or the data[1] read throws. For example, "pwd#&amp;#x" sets the pwd hidden
      /// field and skips the row via continue. "Name#&amp;#Ivan" adds a visible row instead.
      /// </summary>
      protected void CreateTable()
      {

          for (int i = 0; i < table.Columns.Count; i++)
          {

              string val = table.Rows[0][i].ToString();
              string[] data = val.Split(new string[] { "#&#" }, StringSplitOptions.None);

              // These five names are moved into hidden fields for client script and are never
              // shown in Table1.
              switch (data[0])
              {
                  case "pwd":
                      pwd.Value = data[1];
                      continue;
                  case "status":
                      status.Value = data[1];
                      continue;
                  case "optype":
                      opType.Value = data[1];
                      continue;
                  case "basecorrlink":
                      basecorrlink.Value = data[1];
                      continue;
                  case "pravformlink":
                    pravformlink.Value = data[1];
                    continue;
              }

              TableRow r = new TableRow();

              TableCell c = new TableCell();
              c.Attributes["style"] = "border-color: White;border-width:1px";
              // Both cells are HTML-encoded, so text from the database is shown as literal text.
              c.Text = HttpUtility.HtmlEncode(data[0]);
              r.Cells.Add(c);
              
              c = new TableCell();
              c.Attributes["style"] = "border-color: White;border-width:1px";
              c.CssClass = "opValueCell";
              // The "&head&" marker produces a header row with an empty value cell, styled as
              // itemHeadTableRow on the line below.
              c.Text = data[1] != "&head&" ? HttpUtility.HtmlEncode(data[1]) : "";
              r.Cells.Add(c);

            

              r.CssClass = data[1] != "&head&" ? "itemTableRow" : "itemHeadTableRow";

              Table1.Rows.Add(r);

          }
      }

      #endregion

      /// <summary>
      /// Client script calls these with ReadWrite session access. The int argument is the link that
      /// InitForm puts into the AddLogin, DelUser and DelLogin handlers.
      /// </summary>
      [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
      public static string AddUserAccount(int userlink)
      {

          return UserAdministration.AddLogin(userlink);

      }
      /// <summary>
      /// Passes the link to UserAdministration.SetOpUserProblem and returns its string result.
      /// </summary>
      [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
      public static string AddUserProblem(int userlink)
      {

          return UserAdministration.SetOpUserProblem(userlink);

      }

      /// <summary>
      /// Passes the link to UserAdministration.DeleteUserFromTable and returns its string result.
      /// </summary>
      [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
      public static string DeleteUser(int userlink)
      {
          return UserAdministration.DeleteUserFromTable(userlink);
      }
      /// <summary>
      /// Passes the link to UserAdministration.DeleteLogin and returns its string result.
      /// </summary>
      [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
      public static string DeleteLogin(int userlink)
      {

          return UserAdministration.DeleteLogin(userlink);

      }
   
    }
}
