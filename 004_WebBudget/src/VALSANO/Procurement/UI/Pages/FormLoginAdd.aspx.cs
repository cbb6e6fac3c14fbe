/*
 * Code-behind for a user registration page that works through the guest database connection.
 * Page_Load fills two drop-down lists from GZW_GET_CORR_TREE, and client script then calls the
 * AjaxPro methods. IsChange fetches dependent list entries, SaveDoc creates the login through
 * GZW_LOGIN_ADD, and CheckUserSign checks a user's signature through a database function and may
 * delete that user. GetDocLink and IsECP read single values. Every call uses
 * UserID.Current.GuestConnectionString, and text results go back as delimited strings that the
 * client has to split.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebBudget;
using Allabex.Core.Data;
using Microsoft.ApplicationBlocks.Data;
using LanvoNo.Procurement.Util;

namespace VALSANO.Procurement.UI.Pages
{
    public partial class FormLoginAdd : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the page type with AjaxPro so that client script can call the methods
            // marked AjaxMethod below.
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormLoginAdd));
            // The header is set in both forms to ask browsers and proxies not to cache the page.
            System.Web.HttpContext.Current.Response.CacheControl = "no-cache";
            System.Web.HttpContext.Current.Response.AddHeader("Pragma", "no-cache");
            System.Web.HttpContext.Current.Response.AddHeader("Cache-Control", "no-cache");

            slBuyer.Attributes["onchange"] = "BuyerChange();";
            // Returning false stops the button's postback, so saving goes through the client
            // function rather than a server click handler.
            ButtonSave.Attributes["onclick"] = "SaveOperator();return false;";

            // When no user name is set, the request signs in with the guest account before the
            // lists are read.
            if (UserID.Current.Name == null) { LoginManager.Login("web_gz_guest", "<GUEST_PASSWORD>", string.Empty); }
            // There is no IsPostBack check, so both lists are cleared and refilled on every
            // request.
            FillDdlValue();
        }

        private void FillDdlValue()
        {
            #region tvBuyer enable data from db
            using (var connection = new System.Data.SqlClient.SqlConnection(UserID.Current.GuestConnectionString))
            {
                connection.Open();
                var command = new System.Data.SqlClient.SqlCommand(UserID.ConnStartSQL, connection);
                slBuyer.Items.Clear();

                // Mode 1 fills slBuyer; in each row, column 0 becomes the item value and column 1
                // its text.
                command = new System.Data.SqlClient.SqlCommand("GZW_GET_CORR_TREE @nMode = 1 ", connection);
                command.CommandType = System.Data.CommandType.Text;
                command.CommandTimeout = UserID.Current.CommandTimeout;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    ListItem item = new ListItem(reader.GetValue(1).ToString(), reader.GetValue(0).ToString());
                    slBuyer.Items.Add(item);
                }
                reader.Close();

                slBuyerPodv.Items.Clear();

                // Mode 2 reuses the open connection to fill slBuyerPodv with the same value/text
                // layout.
                command = new System.Data.SqlClient.SqlCommand("GZW_GET_CORR_TREE @nMode = 2 ", connection);
                command.CommandType = System.Data.CommandType.Text;
                command.CommandTimeout = UserID.Current.CommandTimeout;


                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    ListItem item = new ListItem(reader.GetValue(1).ToString(), reader.GetValue(0).ToString());
                    slBuyerPodv.Items.Add(item);
                }
                reader.Close();
                connection.Close();
            }
            #endregion
        }

        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string IsChange(int link)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(UserID.Current.GuestConnectionString))
            {
                connection.Open();
                var command = new System.Data.SqlClient.SqlCommand(UserID.ConnStartSQL, connection);

                command = new System.Data.SqlClient.SqlCommand("exec GZW_GET_CORR_TREE @nMode='3',@nLink= " + link.ToString(), connection);
                command.CommandType = System.Data.CommandType.Text;
                command.CommandTimeout = UserID.Current.CommandTimeout;

                var reader = command.ExecuteReader();
                string linealt = "";

                while (reader.Read())
                {
                    linealt += reader.GetValue(1).ToString() + "{$}" +
                               reader.GetValue(0).ToString() + "{&}";
                }
                reader.Close();
                connection.Close();
                return linealt;
            }
        }

        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string SaveDoc(int lk, string login, string pass, string fio,
            string post, string phone, string email)
        {
            // Output parameter of up to 254 characters; its text is what SaveDoc returns on
            // success.
            SqlParameter res = new System.Data.SqlClient.SqlParameter("@cRes", System.Data.SqlDbType.VarChar, 254);
            res.Direction = System.Data.ParameterDirection.Output;
            SqlParameter link = new System.Data.SqlClient.SqlParameter("@cUserLink", lk);            
            SqlParameter slogin = new System.Data.SqlClient.SqlParameter("@cUserLogin", login);
            SqlParameter spass = new System.Data.SqlClient.SqlParameter("@cUserPass", pass);
            SqlParameter sfio = new System.Data.SqlClient.SqlParameter("@cUserFio", fio);
            SqlParameter spost = new System.Data.SqlClient.SqlParameter("@cUserPost", post);
            SqlParameter sphone = new System.Data.SqlClient.SqlParameter("@cUserPhone", phone);
            SqlParameter semail = new System.Data.SqlClient.SqlParameter("@cUserEmail", email);

            SqlParameter[] parameters = { res, slogin, link, spass, sfio, spost, sphone, semail };

            try
            {
                SqlHelper.ExecuteNonQuery(UserID.Current.GuestConnectionString, System.Data.CommandType.StoredProcedure, "GZW_LOGIN_ADD", UserID.Current.CommandTimeout, parameters);
                return res.Value.ToString();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // SQL errors are returned instead of thrown, prefixed with "error{&}" so the
                // client can tell them apart using the same separator.
                return  "error{&}" + string.Format("SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
            }
        }

        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static string CheckUserSign(string link)
        {
            string result;
            if (SqlCommon.GetScalar(string.Format("SELECT dbo.gzw_presence_eds({0})", long.Parse(link)), UserID.Current.GuestConnectionString) == "1") { result = link; }
            else { result = "del"; if (link == (string)System.Web.HttpContext.Current.Session["regUserLink"]) { DeleteUser(link); } }
            return result;
        }

        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static string GetDocLink(string link)
        {
            return SqlCommon.GetScalar(string.Format("SELECT oc.[LINK_UP] FROM object_credit oc WHERE oc.[corr] = {0} AND oc.[object] = oc.[object_dict] AND oc.[object] = (SELECT dbo.obj_id('DOCUMENTS_GZW_CORR_FILES'))", long.Parse(link)), UserID.Current.GuestConnectionString);
        }

        public static void DeleteUser(string link)
        {
            SqlCommon.ExecuteNonQuery(UserID.Current.GuestConnectionString, string.Format("GZW_USER_DELETE @nLink = {0}", long.Parse(link)));
        }

        #region EDS
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public bool IsECP()
        {
            return (SqlCommon.GetScalar("select dbo.get_val('NASTR_REG_IS_ECP', 'CASE_VALUE', 1)", UserID.Current.GuestConnectionString)[0] == '1');
        }
        #endregion
    }
}
