/*
 * Empty application class, so every application event keeps the HttpApplication default.
 */
using System.Web;
using System.Web.SessionState;

namespace WebBudget
{
    public class Global : System.Web.HttpApplication
    {
    }
}
