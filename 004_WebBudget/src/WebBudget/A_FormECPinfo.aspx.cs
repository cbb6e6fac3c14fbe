/*
 * Builds a client-side ExtJS grid of ЭЦП information for the comma-separated record links given in
 * the query string for object stCode. Page_Load looks up the object's SQL table, creates and fills
 * #temp_link_table through a script handed to SqlCommon, and runs web_temp_collection in mode 4.
 * The '&'-separated @cTextOut output becomes the column headers. The finished model is cached
 * under GRID plus the rn value, and the static GetGrid AjaxPro method returns it to the client.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WebBudget;
using Microsoft.ApplicationBlocks.Data;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace WebBudget
{
	/// <summary>
	/// Summary description for FormECPinfo.
	/// </summary>
	public class FormECPinfo : System.Web.UI.Page
	{
		private string objCode;
		private string links;
        private string columns;
        private DataTable tableSource;
		/// <summary>
		/// m_randomNumber comes from the rn query value and keys the cached grid, so GetGrid must
		/// be called with the same rn.
		/// </summary>
		private string m_randomNumber;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormECPinfo));
			
			links = Request.QueryString["links"];

            objCode = Request.QueryString["stCode"];
			m_randomNumber = Request.QueryString["rn"];
			string SqlTable = "";

			FormSchema schema;
			try
			{
				// The SQL table name comes from the object's form schema. Any failure is logged
				// and rethrown as a new exception that names the object code.
				schema = FormSchema.GetSchema(objCode);
				SqlTable = schema.ValueInSchemaProperties("SQL_TABLE_NAME");
			}
			catch(Exception ex)
			{
				string Mess = string.Format("Ошибка при определении SQL_TABLE_NAME объекта [{0}]::[{1}]", objCode, ex.Message);
				Logger.Error(Mess);
				throw new Exception(Mess);
			}

			if (!string.IsNullOrEmpty(links))
			{
				// A trailing comma is added when missing, so Split always yields a final empty
				// element, which lCount excludes. For example, "5,7" becomes "5,7,", giving three
				// parts and an lCount of 2.
				if (!links.TrimEnd().EndsWith(","))
					links += ",";

				string[] links1 = links.Split(',');
				int lCount = links1.Length - 1;

                SqlCommand cmdInfo = new SqlCommand("web_temp_collection");
                cmdInfo.CommandType = CommandType.StoredProcedure;
                cmdInfo.Parameters.Add("@nMode", System.Data.SqlDbType.SmallInt);
                cmdInfo.Parameters["@nMode"].Value = 4;
                // Each varchar parameter is sized to the length of its value.
                cmdInfo.Parameters.Add("@cTable", System.Data.SqlDbType.VarChar, ("#temp_link_table").Length);
                cmdInfo.Parameters["@cTable"].Value = "#temp_link_table";
                cmdInfo.Parameters.Add("@cSqlTable", System.Data.SqlDbType.VarChar, SqlTable.Length);
                cmdInfo.Parameters["@cSqlTable"].Value = SqlTable;
                cmdInfo.Parameters.Add("@cObjCode", System.Data.SqlDbType.VarChar, objCode.Length);
                cmdInfo.Parameters["@cObjCode"].Value = objCode;
                cmdInfo.Parameters.Add("@cTextOut", System.Data.SqlDbType.VarChar, 1000);
                cmdInfo.Parameters["@cTextOut"].Direction = ParameterDirection.Output;

				try 
				{
                    // The collection holds the script that creates and fills #temp_link_table. It
                    // is passed to SqlCommon with the command, and the procedure receives the
                    // table's name in @cTable.
                    StringCollection HackForProxy = new StringCollection();
                    HackForProxy.Add("create table #temp_link_table(link int)");
                    
                    for (int i = 0; i < lCount; i++)
                    {
                        int linkValue;
                        // Entries that do not parse as integers, such as blanks, are skipped.
                        if (int.TryParse(links1[i].Trim(), out linkValue))
                            HackForProxy.Add(string.Format("insert into #temp_link_table (link) values({0})", linkValue));
                    }

					DataSet DSInfo = SqlCommon.ExecuteDataSet( cmdInfo, new StringCollection[] {HackForProxy} );
					
                    tableSource = DSInfo.Tables[0];
                    // @cTextOut carries the '&'-separated header text used to title the columns
                    // below.
                    columns = cmdInfo.Parameters["@cTextOut"].Value as string;
				}
				catch(Exception ex)
				{
					// The error text is appended to HelpLink, and the exception is rethrown after
					// logging.
					ex.HelpLink += "<br>Ошибка при получении информации ЭЦП";
					Logger.Info("Ошибка при получении информации ЭЦП.");
					throw ex;
				}
			}

            // Without links no grid is built or cached, so a later GetGrid call for this rn
            // throws.
            if (tableSource == null)
                return;

            // The link column is dropped before the grid model is built.
            // DataColumnCollection.Remove throws if the result has no link column.
            tableSource.Columns.Remove("link");

            ExtJSPattern.ExtGridModel grid = new ExtJSPattern.ExtGridModel(tableSource);
            // The first '&' part is skipped and column i takes part i+1. For example, "X&Date&Sum"
            // titles columns 0 and 1 Date and Sum; columns without a part keep their default
            // header.
            string[] pvsHeaders = columns.Split(new char[] { '&' });

            for (int i = 0; i < grid.ExtColumnModel.Count; i++)
            {
                ExtJSPattern.ExtColumn pvColumn = grid.ExtColumnModel[i];
                if (i + 1 < pvsHeaders.Length)
                    pvColumn.header = pvsHeaders[i + 1];

                switch (pvColumn.id)
                {
                    // The summa column is drawn with the money renderer.
                    case "summa":
                        {
                            pvColumn.crenderer = "extColumn_moneybox";
                            break;
                        }
                }
            }

            // Row data is embedded in the model and CLIENT source mode is set, so the rows travel
            // with the cached model.
            grid.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(tableSource, grid.ExtColumnModelOBJ);
            grid.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            grid.ID = "grECPinfo";

            // Hidden fields return the links, the object code and rn to the client page.
            ClientScript.RegisterHiddenField("hlinks", links);
            ClientScript.RegisterHiddenField("hobjCode", objCode);
            ClientScript.RegisterHiddenField("rn", m_randomNumber);

            // Caching under GRID plus rn lets several windows hold separate grids.
            WBCache.Set(grid, String.Format("GRID{0}", m_randomNumber));
		}

        /// <summary>
        /// Получить объект класса GridModel из кеша по ключу rn
        /// </summary>
        /// <param name="rn"></param>
        /// <returns></returns>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public static ExtJSPattern.ExtGridModel GetGrid(string rn)
        {
            // Static AjaxPro entry that returns the model cached by Page_Load under GRID plus rn.
            // A missing entry raises an exception naming the key.
            ExtJSPattern.ExtGridModel tmp = WBCache.Get(String.Format("GRID{0}", rn)) as ExtJSPattern.ExtGridModel;
            if (tmp == null)
            {
                throw new Exception(string.Format("Ошибка получения объекта класса ExtGridModel из кеша GRID{0}", rn));
            }

            return tmp;
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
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
