/*
 * A page whose Page_Load only marks the response as not cacheable. OnInit calls the empty
 * InitializeComponent before base initialisation, and two properties expose the context profile
 * and application instance as typed objects.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebBudget
{
   public class WaitSaveForm : System.Web.UI.Page
   {

    protected void Page_Load(object sender, System.EventArgs e)
    {
        this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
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
