/*
 * Receives an uploaded XML file, saves it under a per-session folder and imports it into the
 * database. The flow runs ButtonOk_Click, ImportDoc, ImportDocExec, GetXmlData and SaveData.
 * GetXmlData stores a temp-table script in queryLots, which SaveData runs before calling a stored
 * procedure on the same connection. The procedure's @cRes output becomes the text shown in lbInfo.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Allabex.Core.Repmaker;
using LanvoNo.Procurement.Util;

namespace WebBudget.Forms
{
	/// <summary>
	/// Реализация работы выпадающей формы загрузки документов XML.
	/// </summary>
    public partial class FormImportXml : System.Web.UI.Page
    {
        /// <summary>
        /// Temp table name; SaveData passes it with a "#" prefix, the SQL Server local temp table
        /// form, so the procedure reads rows created on this connection.
        /// </summary>
        private string m_prod_table_name = "prod_table";
        private string queryLots;

        /// <summary>
        /// Создание временной таблицы для последующей вставки строк
        /// </summary>
        protected void GetXmlData(XmlDocument xmlDoc)
        {
            queryLots = ProcurementUtil.GetUnlimitedTempTableQuery(m_prod_table_name, xmlDoc, "prod");

        }

		protected void Page_Load(object sender, System.EventArgs e)
		{
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormImportXml));
            // Without a current user the form is disabled and nothing else is wired.
            if (UserID.Current == null) { formImportXml.Disabled = true; return; }
			ButtonCancel.Attributes["onclick"]="window.close();return false;";

            // otbor takes its request value only on the first load; later postbacks keep the
            // hidden field's own value.
            if (!IsPostBack && Request.Params["otbor"]!=null)
            {
                otbor.Value = Request.Params["otbor"];
            }
		}

        public string SaveData()
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(UserID.Current.ConnectionString))
            {
                try
                {
                    connection.Open();

                    // ConnStartSQL runs first, then the temp-table script, all on one open
                    // connection, because a local temp table exists only for the connection that
                    // created it.
                    var command = new System.Data.SqlClient.SqlCommand(UserID.ConnStartSQL, connection);
                    command.ExecuteNonQuery();

                    var command2 = new System.Data.SqlClient.SqlCommand(queryLots, connection);
                    command2.ExecuteNonQuery();

                    var cs="GZW_ADD_ROWS_IN_PLAN";
                    var s1 = new System.Data.SqlClient.SqlParameter("@cProdTable", "#" + m_prod_table_name);
                    var s2 = new System.Data.SqlClient.SqlParameter("@cRes", System.Data.SqlDbType.VarChar, 8000);
                    s2.Direction = System.Data.ParameterDirection.Output;
             
                    // A non-empty mode field switches from GZW_ADD_ROWS_IN_PLAN to GZW_IMPORT_DOC
                    // with the same parameters.
                    if(mode.Value!="")
                    {
                        cs="GZW_IMPORT_DOC";
                    }
         
                    command2 = new System.Data.SqlClient.SqlCommand(cs, connection);
                    command2.Parameters.Add(s1);
                    command2.Parameters.Add(s2);


                    if (otbor.Value != "")
                    {
                        // Trailing commas are cut from the link list, so "12,15," becomes "12,15";
                        // an empty otbor leaves @cLinks out.
                        var slinks = new System.Data.SqlClient.SqlParameter("@cLinks", otbor.Value.TrimEnd(','));
                        command2.Parameters.Add(slinks);
                    }

                    command2.CommandType = System.Data.CommandType.StoredProcedure;
                    command2.CommandTimeout = UserID.Current.CommandTimeout;
                    command2.ExecuteScalar();
                    connection.Close();
                    var res = s2.Value.ToString();
                    // "ok" maps to the success message; any other @cRes text is shown as is.
                    return res == "ok" ? "Загрузка документов успешно завершена." : res;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    Logger.Error("Ошибка импорта XML", ex);
                    connection.Close();
                    return ex.Message.Replace("'","").Replace("\\", "/");
                }
            }
        }

        public string ImportDocExec(string path)
        {
            Logger.Info("импорт XML-файла");
            var xmlDoc = new XmlDocument();
            // A null XmlResolver stops Load from resolving external resources such as DTDs or
            // external entities.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.Load(path);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка загрузки XML-файла!", ex);
                return "Ошибка загрузки XML-файла!";
            }

            GetXmlData(xmlDoc);
            return SaveData();
        }

        public void ImportDoc()
        {
            if (fileUpload == null || Utils.IsStringEmpty(fileUpload.FileName) || fileUpload.PostedFile == null)
            {
                lbInfo.Text = "Ошибка приема документа.";
                return;
            }
            
             var file = fileUpload.PostedFile;
             Logger.Info(string.Format("Электронный прием документов [{0}]", fileUpload.FileName));
   
 
            // Splitting on either slash keeps only the last segment when the client sends a full
            // path.
            var rx = new Regex(@"\\|/");
            var names = rx.Split(file.FileName);
            var name = names[names.GetUpperBound(0)];
            // The folder is the name before its first dot, so "plan.v1.xml" goes to folder "plan",
            // placed under UPLOAD and then the session id.
            var newFolder = name.IndexOf(".") < 0 ? name : name.Substring(0, name.IndexOf("."));
            var absPath = PathProvider.Current.MapUserPhisical(string.Format(@"{0}\{1}\{2}", "UPLOAD", Session.SessionID, newFolder));
            var fileName = Path.Combine(absPath, name);
            var baseDir = Path.GetFullPath(absPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The resolved file path must start with the resolved folder plus a separator,
            // otherwise the upload is refused.
            if (!Path.GetFullPath(fileName).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                lbInfo.Text = "Ошибка приема документа.";
                return;
            }
            fileUpload.PostedFile.SaveAs(fileName);
      
			lbInfo.Text = ImportDocExec(fileName);
            path.Value = fileName;

        }

        protected void ButtonOk_Click(object sender, EventArgs e)
        {
            ImportDoc();
            // The file panel is hidden after every import attempt, whatever lbInfo reports.
            panelDmdFile.Visible = false;
        }
    }
}
