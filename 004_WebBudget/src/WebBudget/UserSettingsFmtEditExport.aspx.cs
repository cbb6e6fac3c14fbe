/*
 * A page for exporting row-format settings to a downloadable SQL file. Page_Load puts the current
 * user's export folder into WBCache twice: once as a physical path and once as a URL under the
 * page's directory. The AJAX method ExportFmtPrim takes the UserSettingsFmtLogic object held in
 * the cache under "usfl" and produces the export text. It writes that text to fmtExport.sql in the
 * folder and returns the file's URL. The "$EXPORT_ERROR$" marker is returned both when the export
 * itself reports it and when any step throws.
 */
namespace WebBudget
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using AjaxPro;

    public class UserSettingsFmtEditExport : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.CheckBox CheckBox5;
        protected System.Web.UI.WebControls.CheckBox CheckBox6;
        protected System.Web.UI.WebControls.CheckBox CheckBox7;
        protected System.Web.UI.WebControls.CheckBox CheckBox8;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Panel Panel2;
        protected System.Web.UI.WebControls.CheckBox CheckBox1;
        protected System.Web.UI.WebControls.CheckBox CheckBox2;
        protected System.Web.UI.WebControls.CheckBox CheckBox3;
        protected System.Web.UI.WebControls.CheckBox CheckBox4;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Panel Panel1;
        protected System.Web.UI.WebControls.Button exButton;
        protected System.Web.UI.WebControls.Button quitButton;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenError;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
        }

        protected new ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            Logger.Info("Открываем форму экспорта формата строки");

            AjaxPro.Utility.RegisterTypeForAjax(typeof(UserSettingsFmtEditExport));
            exButton.Attributes["onclick"] = "ExportData();return false;";
            quitButton.Attributes["onclick"] = "window.close();return false;";

            //Сохраняем путь к экспортируемому файлу
            try
            {
                // The physical folder is TempFolder\format_export\<user name>, so each user has
                // one folder.
                WBCache.Set(String.Format("{0}\\format_export\\{1}", PathProvider.TempFolder, UserID.Current.Name),
                            "PhysPathFmt");
                
                // Cuts the request URL after its last '/', so
                // ".../app/UserSettingsFmtEditExport.aspx" becomes ".../app".
                string absUriFmt = Request.Url.ToString().Substring(0, Request.Url.ToString().LastIndexOf("/"));
                WBCache.Set(String.Format("{0}/temp/format_export/{1}", absUriFmt, UserID.Current.Name),
                            "AbsUriFmt");
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка открытия формы экспорта формата строки", ex);  
                // "$_ERROR_$" in the hidden field lets client script notice that the paths could
                // not be prepared.
                hiddenError.Value = "$_ERROR_$";
            }
        }
        
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public string ExportFmtPrim(string[] exportParams)
        {
            Logger.Debug("Экспортируем формата строки");

            // If nothing is cached under "usfl", the call below throws and the catch turns it into
            // "$EXPORT_ERROR$".
            UserSettingsFmtLogic USF = WBCache.Get("usfl") as UserSettingsFmtLogic;
            string result;

            try
            {
                result = USF.ExportFmtPrim(exportParams);

                if (result != "$EXPORT_ERROR$")
                {
                    //Сохраняем результат в файл
                    string fileName = "fmtExport.sql";
                    // This also throws, and is caught, when Page_Load did not cache the path.
                    string phisPath = WBCache.Get("PhysPathFmt").ToString();

                    if (!System.IO.Directory.Exists(phisPath))
                    {
                        System.IO.Directory.CreateDirectory(phisPath);
                    }

                    phisPath += String.Format("\\{0}", fileName);

                    System.IO.StreamWriter sw;
                    // CreateText overwrites any existing file, so each export replaces the user's
                    // previous fmtExport.sql.
                    sw = System.IO.File.CreateText(phisPath);
                    sw.Write(result);
                    sw.Close();

                    // On success the returned value is the file's URL rather than the export text.
                    result = String.Format("{0}/{1}", WBCache.Get("AbsUriFmt"), fileName);

                    // Records the full physical path of the written file under "ExportPath".
                    WBCache.Set(phisPath, "ExportPath");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка сохранения результатов экспорта", ex);
                result = "$EXPORT_ERROR$";
            }

            return result;
        }

        /// <summary>
        /// InitializeComponent is empty, so this only passes through to the base class.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}
