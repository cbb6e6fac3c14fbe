/*
 * Shows the signed-in user's name with their FIO, post and phone read from the database, and saves
 * edits through an AjaxPro method called from the browser. Page_Load fills the boxes from the
 * first row of a stored procedure result. Save escapes each value with SqlQuote and runs
 * admin_edit_user for the current login. View state is kept in session instead of the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebBudget
{
    public partial class UserSettingsRekvizit : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        //Keep view state in session
        protected override object LoadPageStateFromPersistenceMedium()
        {
            // Load and save use the same session key, so each session holds only one stored state
            // for this page.
            return Session["UserSettingsViewState"];
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["UserSettingsViewState"] = viewState;
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            var cache = Page.Response.Cache;
            // No caching, so each request reads the current values again.
            cache.SetCacheability(HttpCacheability.NoCache);

            AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsRekvizit));

            btCancel.Attributes["onclick"] = "window.close();";
            // Returning false stops the postback, so saving happens only through the Ajax call to
            // Save.
            btSave.Attributes["onclick"] = "SaveUserRekvizit();return false;";

            //Заполним страницу данными.
            lbUser.Text = UserID.Current.Name;
 
            //Текущие реквизиты пользователя
            System.Data.DataTable city = SqlCommon.ExecuteDataTable("exec [dbo].[admin_users_groups] @cMode = 'get_users_fio', @nUserId = 0");
            // With no result row, the text boxes are left unfilled.
            if (city == null || city.Rows.Count == 0) return;
            // Formatting with "{0}" turns a DBNull column into an empty string.
            tbFIO.Text = string.Format("{0}", city.Rows[0]["FIO"]);
            tbState.Text = string.Format("{0}", city.Rows[0]["POST"]);
            tbTelephone.Text = string.Format("{0}", city.Rows[0]["PHONE"]);
        } // Page_Load

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {

        }

        #region Ajax method

        //Сохранение реквизитов пользователя в БД.
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static void Save(string fio, string state, string phone)
        {
            try
            {
                string sql = string.Format("EXECUTE [dbo].[admin_edit_user] @cLoginName='{0}',@Who=-3,@Fio='{1}',@Post='{2}',@Phone='{3}'", SqlQuote(UserID.Current.Name), SqlQuote(fio), SqlQuote(state), SqlQuote(phone));
                SqlCommon.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                throw ErrorManager.ErrorAJAX(ex);
            }
        } // Save

        //Экранирование кавычек в строковом литерале SQL.
        private static string SqlQuote(string value)
        {
            // Each single quote is doubled, so O'Neil becomes O''Neil inside the quoted literal.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
