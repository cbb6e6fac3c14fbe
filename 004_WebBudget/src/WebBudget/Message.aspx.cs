/*
 * Shows a message left in WBCache under the key Message, once, and then closes the window.
 * Page_Load places the text into a startup script as a single-quoted JavaScript string and clears
 * the cache entry. A second load therefore registers no script.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

		namespace WebBudget
		{
		  /// <summary>
		  /// Показ сообщения и закрытие окна.
		  /// </summary>
		  public partial class Message : System.Web.UI.Page
		  {
        protected void Page_Load(object sender, EventArgs e)
        {
          this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

          object pastMessage = WBCache.Get("Message");
          if (pastMessage != null)
          {
            // Backslashes are escaped first so the backslashes added for line breaks and quotes
            // are not doubled again; a text of it's becomes it\'s. The script only defines
            // ShowMess, and something else must call it.
            string script = "<script> function ShowMess(){alert('" + pastMessage.ToString().Replace(@"\", @"\\").Replace("\n", @"\n").Replace("\r", @"\r").Replace("'", @"\'") + "');window.close();}</script>";
            RegisterStartupScript("ss", script);
            // The entry is cleared straight after use, so the message is shown only once.
            WBCache.Set(null, "Message");
          }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
          InitializeComponent();
          base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
        #endregion
      }
    }
