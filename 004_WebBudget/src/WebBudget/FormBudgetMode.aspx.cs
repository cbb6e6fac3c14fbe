/*
 * Serves the budget mode page, whose only server-side work is turning off response caching. The
 * Profile and ApplicationInstance properties return the current context's profile and application
 * object, cast to their generated types.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using Allabex.Core;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Adapters;
using Allabex.Core.Data;

namespace WebBudget
{
    public partial class FormBudgetMode : System.Web.UI.Page
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    protected void Page_Load(object sender, EventArgs e)
    {
        this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
    }
    }
}
