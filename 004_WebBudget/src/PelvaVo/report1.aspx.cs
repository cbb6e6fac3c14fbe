/*
 * Builds a printed report for the document whose code and link are read from WBCache, choosing the
 * generator from the database value returned by rn_get_print_generator. The value "0" leads to
 * excelGenerate: it exports the document's data, settings and the declension dictionary into
 * per-session dBase files, packs them with templates into zips and redirects to CallExcl.aspx. Any
 * other value leads to dllGenerate, which gives SQL data and a template dataset to a report
 * generator and then redirects to the result or lists its files. The DBF writers share pathDbf,
 * pathOut and the ODBC connection oc1, so excelGenerate must set the paths and create oc1 before
 * any export runs. Written .dbf files are then rewritten through a temporary copy that patches
 * header byte 29 and may re-encode records from cp866 to windows-1251.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;

using WebBudget;
using static WebBudget.Lib;

using System.IO;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Text;
using System.Data.OleDb;

namespace PelvaVo
{
	public partial class Report1 : System.Web.UI.Page
	{
		/// <summary>
		/// Default folders under the page's physical directory. Field initializers read
		/// HttpContext.Current, so the page can only be built inside a request; excelGenerate later
		/// replaces pathTempl, pathOut and pathDbf with session-specific values.
		/// </summary>
		private string pathTempl = System.Web.HttpContext.Current.Server.MapPath("")+"\\new_rep\\";			
		private string pathOut = System.Web.HttpContext.Current.Server.MapPath("")+"\\out\\";
		private string pathDbf=System.Web.HttpContext.Current.Server.MapPath("")+"\\DBF\\";
		/// <summary>
		/// Install folder passed to CallExcl.aspx as instpath and written into v_report.ini as
		/// cells A2 and C2; the rapath argument also appends the add-in module name to it.
		/// </summary>
		private string instPath="c:\\client_Svod\\";
		/// <summary>
		/// Cache key built in excelGenerate from code, link and nodelink; curDoc reads and writes
		/// WBCache under it, so the key must be set before curDoc is touched.
		/// </summary>
		private string EditReportSession;
		private string repmakerName="";
		/// <summary>
		/// Takes the drive root of the system directory (text up to and including the first
		/// backslash, so "C:\Windows\system32" gives "C:\") and appends the ODBC data sources
		/// folder; writeDSN writes sss.dsn there and SaveDS1 points FILEDSN at it.
		/// </summary>
		private string dsnPath=Environment.SystemDirectory.Substring(0,Environment.SystemDirectory.IndexOf('\\')+1)+"program files\\common files\\odbc\\data sources";
		/// <summary>
		/// URL base of the session output folder, set in excelGenerate; every zip link in the
		/// CallExcl.aspx redirect is built on it.
		/// </summary>
		private string pathOut1="";

		protected System.Data.Odbc.OdbcConnection oc1e;

		/// <summary>
		/// Writes a file DSN for the dBase ODBC driver into dsnPath, overwriting any existing
		/// sss.dsn. DefaultDir and DBQ take pathDbf as it is at call time, so SaveDS1 calls this
		/// after excelGenerate has set the session folder. Errors are logged and swallowed, so the
		/// caller goes on even if the file was not written.
		/// </summary>
		public void writeDSN()
		{
			try
			{
				FileInfo f = new FileInfo(dsnPath+"\\sss.dsn");
				StreamWriter sw = f.CreateText();
				
				sw.WriteLine("[ODBC]");
				sw.WriteLine("DRIVER=Driver do Microsoft dBase (*.dbf)");
				sw.WriteLine("UID=admin");
				sw.WriteLine("UserCommitSync=Yes");
				sw.WriteLine("Threads=3");
				sw.WriteLine("Statistics=0");
				sw.WriteLine("SafeTransactions=0");
				sw.WriteLine("PageTimeout=5");
				sw.WriteLine("MaxScanRows=8");
				sw.WriteLine("MaxBufferSize=2048");
				sw.WriteLine("FIL=dBase 5.0");
				sw.WriteLine("DriverId=533");
				sw.WriteLine("Deleted=0");
				
				sw.WriteLine(string.Format("DefaultDir={0}",this.pathDbf));
				sw.WriteLine(string.Format("DBQ={0}",this.pathDbf));

				sw.WriteLine("CollatingSequence=ASCII");


				sw.Close();
			}
			catch(Exception ex)
			{
				string message = string.Format("Ошибка при записи DSN<br>{0}",ex.Message);
				WebBudget.Logger.Error(message,ex);
			}
		}

		/// <summary>
		/// Request state filled in Page_Load from WBCache; link is later converted with
		/// Convert.ToInt64 and delEmptyRow with Convert.ToInt32 when SQL text is built, so
		/// non-numeric values throw there.
		/// </summary>
		private string code;
		private string link;
		private string delEmptyRow;
		private string nodelink;
		/// <summary>
		/// ODBC connection to pathDbf created in excelGenerate; exportDataDbf, exportNastrDbf,
		/// exportSklonDbf and insertIntoCNastr open and close it repeatedly and depend on it
		/// existing.
		/// </summary>
		private OdbcConnection oc1;

		/// <summary>
		/// Document kept in WBCache under EditReportSession rather than in a field, so the getter
		/// returns whatever the cache holds for the current key.
		/// </summary>
		public Document curDoc
		{
			get{
				return WBCache.Get(EditReportSession) as Document;
			}
			set{
				WBCache.Set(value, EditReportSession);
			}
		}

		/// <summary>
		/// Reads the request parameters from WBCache, republishes code and link, makes sure the
		/// object properties for code are cached, then picks the generator from the database value.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{

			// Turns off response caching so every request regenerates the report instead of
			// reusing a stored copy.
			this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

			//лезем в кеш ASP.NET
			code = WBCache.Get("code") as string;
			// link is required: ToString on a missing cache entry throws, while code, delEmptyRow
			// and nodeLink simply become null through the as casts.
			link = WBCache.Get("link").ToString(); 
			delEmptyRow = WBCache.Get("delEmptyRow") as string;

			nodelink = WBCache.Get("nodeLink") as string;

			WBCache.Set(code, "erDocCode");
			WBCache.Set(link, "erDocLink");

            // The scalar is converted to a trimmed string, so a database value of 0 compares equal
            // to "0"; a null result would throw on ToString.
            string repType = SqlHelper.ExecuteScalar(
                WebBudget.UserID.Current.SvodConnectionString,
                System.Data.CommandType.Text, 
                string.Format("select dbo.rn_get_print_generator({0})", Convert.ToInt64(link)),
                WebBudget.UserID.Current.CommandTimeout).ToString().Trim();
            // Object properties are loaded from ObjectProperties.GetObjectProperty only on a cache
            // miss and stored under "Properties_" plus code for later requests.
            ObjectProperties objprops1 = WBCache.Get("Properties_" + code) as ObjectProperties;
            if (objprops1 == null)
            {
                objprops1 = ObjectProperties.GetObjectProperty(code);
                WBCache.Set(objprops1, "Properties_" + code);
            }
            
			// "0" sends the request down the DBF and Excel export path; every other value is
			// passed as is to dllGenerate, which selects the output format from it.
			if(repType=="0"){
                excelGenerate();
			}
			else{
                dllGenerate(repType);
			}
		}

        

		/// <summary>
		/// Runs RN_PRINT_SVOD twice with link and delEmptyRow, once with third argument 1 keeping
		/// the whole dataset and once with 0 keeping only its first table, reads the template name,
		/// converts the template file into a dataset and hands all three to the generator rr. The
		/// generator returns a list of produced files; more than one yields an HTML list of
		/// numbered links, exactly one yields a redirect, and a name starting with "#" is turned
		/// into text by rr.getErrorMessage and written instead.
		/// </summary>
		private void dllGenerate(string repType){
			
            DataSet dsData = SqlHelper.ExecuteDataset(
                WebBudget.UserID.Current.SvodConnectionString,
                System.Data.CommandType.Text, 
                string.Format("exec RN_PRINT_SVOD    {0},{1},1,0", Convert.ToInt64(link), Convert.ToInt32(delEmptyRow)), WebBudget.UserID.Current.CommandTimeout);

			Allabex.Repmaker.Repmaker rr = new Allabex.Repmaker.Repmaker();

			// These locals shadow the fields: pathOut is the physical temp\report folder and
			// pathTempl the same folder as a URL under RealServerAddress. Replacing pathOut by
			// pathTempl maps a produced file to its URL, e.g. "D:\site\temp\report\r.htm" becomes
			// RealServerAddress + "temp/report/r.htm".
			string pathOut = System.Web.HttpContext.Current.Server.MapPath("")+"\\temp\\report\\";
			string pathTempl =  WebBudget.UserID.Current.RealServerAddress + "temp/report/";

            DataTable dtData = SqlHelper.ExecuteDataset(
                WebBudget.UserID.Current.SvodConnectionString,
                System.Data.CommandType.Text, 
                string.Format("exec RN_PRINT_SVOD    {0},{1},0,0", Convert.ToInt64(link), Convert.ToInt32(delEmptyRow)), WebBudget.UserID.Current.CommandTimeout).Tables[0];
			// получили название шаблона
            string templ = SqlHelper.ExecuteScalar(
                WebBudget.UserID.Current.SvodConnectionString,
                System.Data.CommandType.Text, 
                string.Format("select dbo.rn_get_name_shablon({0})", Convert.ToInt64(link)),
                WebBudget.UserID.Current.CommandTimeout).ToString().Trim();

            DataSet dsTemp;
            try
            {
                Allabex.CellConvert.CellConvert cc = new Allabex.CellConvert.CellConvert();
                // The template is read from SvodReportDir; TrimEnd removes trailing backslashes so
                // exactly one separator joins folder and file name.
                dsTemp=cc.ConvertToDataSet(WebBudget.UserID.Current.SvodReportDir.TrimEnd('\\')+"\\"+templ);
            }
            catch (Exception ex)
            {
                Allabex.Repmaker.Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет",WebBudget.UserID.Current.SvodReportDir.TrimEnd('\\')+"\\"+templ),ex);
                // A template that cannot be read is logged with its full path and rethrown, so the
                // request ends before any generator runs.
                throw ex;
            }

			List<string> books;
			// A repType matching none of the cases leaves the method without writing anything to
			// the response.
			switch(repType){
				// HTML
				case "0":
				case "3":
					if(repType=="0")
						Allabex.Repmaker.Logger.Info("Настройка 'Формат генерируемых отчётов' в базе не найдена. Используем HTML формат.");
					else
						Allabex.Repmaker.Logger.Info("Формат генерируемых отчётов - HTML.");
					// Value 4 is the generator's HTML mode here; case "0" only changes the log
					// text.
					rr.reportType=4;
					try{
                        books = rr.ReportGenerate(dsTemp, dsData, dtData, pathOut, pathTempl, templ);
                        Allabex.Repmaker.Logger.Info(rr.protocol.ToString());
					}
					catch(Exception ex){
                        Allabex.Repmaker.Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.",pathOut,pathTempl),ex);
						Allabex.Repmaker.Logger.Error("Протокол:"+rr.protocol.ToString());
						Response.Write(rr.protocol.ToString());
						// On generator failure the protocol text is logged and written to the
						// response, and the method stops without a redirect.
						return;
					}
					// Response.Clear drops anything buffered so far, then each book gets a link
					// labelled Книга1, Книга2 and so on in list order.
					if (books.Count > 1)
					{
						Response.Clear();
						Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
						int i = 0;
						foreach (string book in books)
						{
							i++;
							// Maps the physical path to its URL and turns remaining backslashes
							// into slashes so the link works in a browser.
							string book1 = book.Replace(pathOut, pathTempl).Replace('\\', '/');
							Response.Write(String.Format("<tr><td><a href={0} target='_blank'>Книга{1}</a></td></tr>", book1, i));
						}
					}
					else
					{
						// The code expects at least one entry; an empty list throws on books[0].
						string fileName = books[0];
						if (fileName.StartsWith("#"))
						{
							Response.Write(rr.getErrorMessage(fileName));
							return;
						}
						// Response.Redirect ends the current response, so the return after the
						// switch is only reached in the multi-book case.
						Response.Redirect(fileName.Replace(pathOut, pathTempl));
					}
					return;
				// Эксель
				case "1":
					Allabex.Repmaker.Logger.Info("Формат генерируемых отчётов - Excel.");
					rr.reportType=1;
					// Excel output goes into an excel subfolder created on demand; both the
					// physical and the URL base get the same suffix so the Replace mapping further
					// down stays aligned.
					DirectoryInfo dir = new DirectoryInfo(pathOut+"excel\\");
					if(!dir.Exists)
						dir.Create();
					try{
                        books = rr.ReportGenerate(dsTemp, dsData, dtData, pathOut + "excel\\", pathTempl + "excel/", templ);
                        Allabex.Repmaker.Logger.Info(rr.protocol.ToString());
					}
					catch(Exception ex){
                        Allabex.Repmaker.Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.",pathOut+"excel\\",pathTempl+"excel/"),ex);
						Allabex.Repmaker.Logger.Error("Протокол:"+rr.protocol.ToString());
						Response.Write(rr.protocol.ToString());
						return;
					}
                    if (books.Count > 1)
                    {
                        Response.Clear();
                        Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
                        int i = 0;
                        foreach (string book in books)
                        {
                            i++;
                            string book1 = book.Replace(pathOut, pathTempl).Replace('\\', '/');
                            Response.Write(String.Format("<tr><td><a href={0} target='_blank'>Книга{1}</a></td></tr>", book1, i));
                        }
                    }
                    else
                    {
                        string fileName = books[0];
                        if (fileName.StartsWith("#"))
                        {
                            Response.Write(rr.getErrorMessage(fileName));
                            return;
                        }
                        // Same path-to-URL mapping as the multi-book branch, done in two steps
                        // before the redirect.
                        string fileName1 = fileName.Replace(pathOut, pathTempl);
                        fileName1 = fileName1.Replace('\\', '/');
                        Response.Redirect(fileName1);
                    }
					return;
				// ОпенОфис
				case "2":
					Allabex.Repmaker.Logger.Info("Формат генерируемых отчётов - Open Office.");
					rr.reportType=2;

                    // The generator writes into the folder named by the TEMP environment variable,
                    // which the web server does not serve, so each result is copied into pathOut
                    // and linked as pathTempl plus the file name.
                    string tempFile = Environment.GetEnvironmentVariable("TEMP");
					try{
                        books = rr.ReportGenerate(dsTemp, dsData, dtData, tempFile, pathTempl, templ);
                        Allabex.Repmaker.Logger.Info(rr.protocol.ToString());
					}
					catch(Exception ex){
                        Allabex.Repmaker.Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.",tempFile, pathTempl),ex);
						Allabex.Repmaker.Logger.Error("Протокол:"+rr.protocol.ToString());
						Response.Write(rr.protocol.ToString());
						return;
					}
                    if (books.Count > 1)
                    {
                        Response.Clear();
                        Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
                        int i = 0;
                        foreach (string book in books)
                        {
                            i++;
                            FileInfo fb = new FileInfo(book);
                            // File.Copy without the overwrite flag throws if a file of that name
                            // is already in pathOut.
                            File.Copy(book, pathOut + "\\" + fb.Name);
                            string book1 = pathTempl + "/" + fb.Name;
                            Response.Write(String.Format("<tr><td><a href={0} target='_blank'>Книга{1}</a></td></tr>", book1, i));
                        }
                    }
                    else
                    {
                        string fileName = books[0];
                        if (fileName.StartsWith("#"))
                        {
                            Response.Write(rr.getErrorMessage(fileName));
                            return;
                        }
                        FileInfo f = new FileInfo(fileName);
                        File.Copy(fileName, pathOut + "\\" + f.Name);
                        Response.Redirect(pathTempl + "/" + f.Name);
                    }
					break;
			}
		}
        
        /// <summary>
        /// Sets session folders, creates the dBase connection, loads the document, reshapes it for
        /// form14, then exports data, settings and the declension dictionary to DBF, writes
        /// v_report.ini, zips everything and redirects to CallExcl.aspx. The order matters:
        /// exportDataDbf clears the folders and renames tables to c_data, which the later steps
        /// read, and generateIni sets templName1 before packFiles and the redirect use it.
        /// </summary>
        private void excelGenerate(){
			pathTempl = WebBudget.UserID.Current.SvodReportDir;
			// Session.SessionID subfolders keep the files of concurrent sessions apart; pathOut1
			// points at the same output folder as a URL.
			pathOut = System.Web.HttpContext.Current.Server.MapPath("")+"\\out\\"+Session.SessionID+"\\";
			pathDbf = System.Web.HttpContext.Current.Server.MapPath("")+"\\DBF\\"+Session.SessionID+"\\";
			pathOut1 = WebBudget.UserID.Current.RealServerAddress+"/out/"+Session.SessionID+"/";
	
			if(!Directory.Exists(pathDbf)){
				Directory.CreateDirectory(pathDbf);
			}
			if(!Directory.Exists(pathOut)){
				Directory.CreateDirectory(pathOut);
			}

			// This driver string is embedded in foxCreateTables; oc1 built from it treats pathDbf
			// as a dBase database in which each table is a .dbf file.
			string connectionString1 = "DRIVER=Driver do Microsoft dBase (*.dbf);"
                +"UID=admin;UserCommitSync=Yes;Threads=3;Statistics=0;"
                +"SafeTransactions=0;PageTimeout=5;MaxScanRows=8;MaxBufferSize=2048;FIL=dBase 5.0;DriverId=533;Deleted=0;"
				+ String.Format("DefaultDir={0}",this.pathDbf)
				+ String.Format("DBQ={0}",this.pathDbf)
                +"CollatingSequence=ASCII";
			string foxCreateTables = 
				String.Format("CollatingSequence=ASCII;PageTimeout=5;UserCommitSync=Yes;MaxScanRows=8;DefaultDir={0};",this.pathDbf)
				+connectionString1
				+ ";"+"DriverId=533;"
				+ string.Format("DBQ={0}",this.pathDbf)
				+ ";Deleted=0;Statistics=0;FIL=dBase 5.0;UID=admin;"
				+"Driver={Driver do Microsoft dBase (*.dbf)};"
				+"MaxBufferSize=2048;Threads=3;SafeTransactions=0";

			oc1=new OdbcConnection(foxCreateTables);

			// The key must be set before curDoc is assigned, because the setter stores the
			// document under it.
			this.EditReportSession="EditReport_"+code+"_"+link+"_"+nodelink;
			// The new document is stored in WBCache, and its report.Values dataset is the source
			// of every exported table below.
			curDoc = new PelvaVo.Document(link,code,nodelink,PelvaVo.Report.TIP.PRINT,"","",Convert.ToInt32(delEmptyRow));
			bool form14;
			string lcAddModule;
			using(DataSet ds = curDoc.report.Values){
				// form14 is true when the Object value of the first REP_HEAD row starts with
				// "form14_edit" in any letter case; REP_HEAD must have at least one row.
				form14 = ds.Tables["REP_HEAD"].Rows[0]["Object"].ToString().ToLower().IndexOf("form14_edit")==0?true:false;
				if(form14)
				{
					// i advances only when a table is kept, because Remove shifts later tables
					// down; e.g. with REP_HEAD, REP_TABLE_1, X, REP_TABLE_1 is removed at index 1
					// and X is then examined at index 1. For each kept table the procedure is run
					// and its result disposed before i moves on.
					for(int i = 0; i<ds.Tables.Count; ){
						DataTable dt = ds.Tables[i];
						if(dt.TableName.ToLower().IndexOf("rep_table")==0)
						{ds.Tables.Remove(dt);}
						else
						{
                            using (SQLCommon.ExecuteDataSet(String.Format("dbo.RO_VIEW_FORM14_NASTR {0}, NULL, 1, 1", Convert.ToInt64(link))))
							{
								i++;
							}
						}
					}
                    // In form14 mode the removed rep_table tables are replaced by a single
                    // REP_TABLE_1 built from RO_VIEW_FORM14_NASTR; Copy is needed because a
                    // DataTable can belong to only one DataSet.
                    using (DataSet ds2 = SqlHelper.ExecuteDataset(
                        WebBudget.UserID.Current.SvodConnectionString,
                        System.Data.CommandType.Text,
                        String.Format("dbo.RO_VIEW_FORM14_NASTR {0}, NULL, 1, 1", Convert.ToInt64(link)),
                        WebBudget.UserID.CmdTimeout,
                        WebBudget.UserID.Current.FlagsScripts))
                    {
                        ds2.Tables[0].TableName = "REP_TABLE_1";
						ds.Tables.Add(ds2.Tables[0].Copy());
					}
				}

				// exportDataDbf must come first: it empties pathDbf and pathOut and renames
				// REP_HEAD to c_data, which the lines below look up by name.
				exportDataDbf(ds, form14, link);
				exportNastrDbf(ds);

				string con_str=WebBudget.UserID.Current.SvodConnectionString;

				exportSklonDbf(con_str);
				// Query_RepMaker is cut before ".xls" (case-insensitive), e.g. "rep.xls" gives
				// "rep"; a name without ".xls" makes IndexOf return -1 and Substring throw.
				string templ = ds.Tables["c_data"].Rows[0]["Query_Report"].ToString().Trim();

				repmakerName =(string) ds.Tables["c_data"].Rows[0]["Query_RepMaker"].ToString().Trim();
				repmakerName = this.repmakerName.Substring(0,repmakerName.ToLower().IndexOf(".xls"));
				lcAddModule = ds.Tables["c_data"].Rows[0]["Query_Add_Module"].ToString().Trim();
				// generateIni sets templName1, which packFiles and the redirect below both use, so
				// it must run before them.
				generateIni(templ);
				packFiles(lcAddModule);
			}
			Session.Remove(this.EditReportSession);
			// Redirect to the launcher page with the install folder and the URLs of the four zips
			// made by packFiles; rapath joins instPath, "modules\" and the add-in module name, and
			// raname stays empty.
			Response.Redirect(String.Format("CallExcl.aspx?instpath={0}&start={1}&xlt={2}&modules={3}&data={4}&bas={5}&rapath={6}&raname={7}",
				instPath,
				(pathOut1+repmakerName+".zip"),
				(pathOut1+templName1+".zip"),
				(pathOut1+"modules.zip"),
				(pathOut1+"v_report.zip"),
				instPath+"modules\\"+lcAddModule,
				"",
				""
				)
				);
		}


		/// <summary>
		/// Copies dictionary_sklon into sklon.dbf: column types are derived from the data, the
		/// table is created through oc1, read back empty through OLE DB, filled row by row with
		/// ODBC inserts and finally rewritten with the header patch. The read-back dataset ds only
		/// supplies the table name for the rewrite loop.
		/// </summary>
		private void exportSklonDbf(string con_str)
		{
			DataSet dsSklon=SQLCommon.ExecuteDataSet(con_str,"select * from dictionary_sklon");
			dsSklon.Tables[0].TableName="sklon";

			string connectionSting1="Collating Sequence=MACHINE;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+"Encrypt Password=False";
			// The connection is opened and closed once with the MACHINE collating sequence, then
			// the same object is switched to RUSSIAN for the later read-back.
			OleDbConnection oc = new OleDbConnection(connectionSting1);
			oc.Open();
			oc.Close();
			oc.ConnectionString="Collating Sequence=RUSSIAN;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+ "Encrypt Password=False";


			OleDbCommand oc1 = new OleDbCommand();
			OdbcCommand oc2 = new OdbcCommand();
			
			OdbcDataAdapter myDataAdapter = new OdbcDataAdapter();
			myDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

			OleDbDataAdapter myDataAdapter1 = new OleDbDataAdapter();
			myDataAdapter1.MissingSchemaAction = MissingSchemaAction.AddWithKey;

			oc1.Connection=oc;
			oc2.Connection=this.oc1;
			
			string createExpr="";

			DataSet ds = new DataSet("DSF");

			StringBuilder sb = new StringBuilder(500);

			string commnd="";

			DataTable table=dsSklon.Tables[0];
			
			this.oc1.Close();
			this.oc1.Open();
			createExpr="";
			sb = new StringBuilder(500);

			foreach(DataColumn col in table.Columns)
			{
				// dBase field names hold at most 10 characters, so names are lowercased and cut to
				// 10.
				string newColumnname=col.ColumnName.ToLower();
				if(newColumnname.Length>10)
				{
					newColumnname=newColumnname.Substring(0,10);
				}
				string tp=col.DataType.ToString();
				string sType="";
				switch(tp)
				{
					// Types missing from this switch leave sType empty, producing a column
					// definition without a type.
					case "System.Int32":sType="Int";break;
					case "System.Int16":sType="Int";break;
					case "System.Byte":sType="Int";break;
					case "System.Boolean":sType="Int";break;
					// The width is the longest text in the column; a table without rows gives
					// VarChar(0).
					case "System.String":
					{
						int mm=0;
						foreach(DataRow row in table.Rows)
						{
							if(row[col.ColumnName].ToString().Length>mm)
							{
								mm=row[col.ColumnName].ToString().Length;
							}
						}
						sType=String.Format("VarChar({0})",mm);
						break;
					}
					case "System.Decimal":sType="Money";break;
					case "System.DateTime":sType="DateTime";break;
				}

				int count=2;
				// When a cut name already appears in the comma list, its last character is
				// replaced by a counter: "department_name" and "department_code" both cut to
				// "department", so the second becomes "departmen2" and a third would go on to
				// "departmen3". IndexOf searches the whole list text, so a match inside a longer
				// name also counts.
				while (newColumnname.Length==10 && sb.ToString().IndexOf(newColumnname)>-1) 
				{
					newColumnname = newColumnname.Substring(0,9)+count.ToString();
					count++;
				}


				{
					string tmm = createExpr;
					createExpr=tmm + "["+newColumnname+"] " +sType+ " null,";

					sb.AppendFormat("{0},",newColumnname);
				}
			}


			// Drops the trailing comma; a source table with no columns would make the Substring
			// length negative and throw.
			createExpr=createExpr.Substring(0,createExpr.Length-1);

			commnd=String.Format("create table {1}({0})",createExpr,table.TableName);

			OdbcCommand command = new OdbcCommand(commnd, this.oc1);
			command.ExecuteNonQuery();

			string colNames=sb.ToString();
			colNames=colNames.Substring(0,colNames.Length-1);

			string st=String.Format("select {1} from {0}",table.TableName,colNames);
			this.oc1.Close();
			oc.Open();
			// The adapter starts with a select-all query but gets oc2's column list on the next
			// lines; Fill reads the just-created, still empty file.
			myDataAdapter1=new OleDbDataAdapter(String.Format("select * from {0}",table.TableName),String.Format("User ID=;DSN=;Collating Sequence=MACHINE;Data Source=\"{0}\";Provider=\"VFPOLEDB.1\";Cache Authentication=False;Mask Password=False;persist security info=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False",this.pathDbf));
			oc2.CommandText=st;
			myDataAdapter.SelectCommand=oc2;

			myDataAdapter1.SelectCommand=new OleDbCommand(oc2.CommandText);
			myDataAdapter1.SelectCommand.Connection= oc;
			myDataAdapter1.Fill(ds,table.TableName);
			oc.Close();


			this.oc1.Close();
			oc.Close();

			string sc1 = "";
			sb = new StringBuilder(500);
			// Recomputes the same mapped names in the same column order as the create pass, so the
			// insert column list matches the created table.
			foreach(DataColumn col in dsSklon.Tables["sklon"].Columns)
			{
				string newColumnname=col.ColumnName.ToLower();
				if(newColumnname.Length>10)
				{
					newColumnname=newColumnname.Substring(0,10);
				}
				int count=2;
				while (newColumnname.Length==10 && sb.ToString().IndexOf(newColumnname)>-1) 
				{
					newColumnname = newColumnname.Substring(0,9)+count.ToString();
					count++;
				}

				sb.AppendFormat("{0},",newColumnname);
				sc1+=string.Format("[{0}],",newColumnname);
			}
			sc1=sc1.Substring(0,sc1.Length-1);

			string vals="";
			this.oc1.Open();
			foreach(DataRow row in dsSklon.Tables["sklon"].Rows)
			{
				vals = "";
				OdbcCommand command2 = new OdbcCommand();
						
				foreach(DataColumn col in dsSklon.Tables["sklon"].Columns)
				{
					string tmp1 = "";
					// Strings go in as positional "?" parameters, so parameters must be added in
					// column order; other values are written into the SQL text.
					if(col.DataType.ToString()=="System.String")
					{
						tmp1 = "?";
						command2.Parameters.AddWithValue("p"+command2.Parameters.Count, row[col.ColumnName].ToString());
					}
					else
					{
						if(col.DataType.ToString()!="System.DateTime")
						{
							tmp1=row[col.ColumnName].ToString();
						}
						else
						{
							if(row[col.ColumnName]!=DBNull.Value)
							{
								DateTime tt=Convert.ToDateTime(row[col.ColumnName]);
								// A short date such as dd.MM.yyyy is written as dd/MM/yyyy; the
								// result depends on the current culture's date format.
								tmp1=tt.ToShortDateString();
								tmp1=tmp1.Replace('.','/');
							}
							else
							{
								tmp1="null";
							}
						}
					}
					// Empty text, including DBNull of a non-date column, is written as the SQL
					// literal null.
					if(tmp1==null || tmp1=="")
					{
						tmp1="null";
					}
					vals=vals+tmp1+",";

				}

				vals=vals.Substring(0,vals.Length-1);
				string sc2=String.Format("insert into sklon({0}) values({1})",sc1,vals);
				command2.CommandText=sc2;
				command2.Connection=this.oc1;
				command2.ExecuteNonQuery();

			}
			this.oc1.Close();

			
			bool BPcolumns=true;
			// Each created file is copied to name + "tmp": the first 31 header bytes with byte 29
			// forced to 201, then the rest of the header, then the records in chunks of one record
			// length. The copy is sequential, so every byte keeps its offset.
			for(int t=0;t<ds.Tables.Count;t++)
			{
				string tablePath = pathDbf+"//"+ds.Tables[t].TableName+".dbf";
				if(File.Exists(tablePath))
				{
					FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
					FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

					byte[] btHeader = new byte[32];
					fsSource.Read(btHeader,0,31);

					// The header and record lengths are read as little-endian words. Example:
					// bytes 8..9 = 0x41,0x01 give 65 + 256 = 321, then minus 32 = 289 bytes of
					// field descriptors to copy after the fixed 32-byte header.
					int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
					// Bytes 10..11 hold the record length the same way, e.g. 0x2C,0x00 give 44
					// bytes per read.
					int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

					// BPcolumns is declared outside the loop, so once it is cleared it stays false
					// for later tables in the same call.
					if(btHeader[29]!=201)
					{
						BPcolumns=false;
						btHeader[29]=201;
					}
					fsTarget.Write(btHeader,0,31);


					btHeader = new byte[headerLength+1];
					fsSource.Read(btHeader,0, headerLength);
					fsTarget.Write(btHeader,0,headerLength);

					btHeader=new byte[dataLength+1];
					int dbfCount=0;
					while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
					{
						if(!BPcolumns)
						{	
							// When byte 29 was not 201, each chunk is decoded as cp866 and encoded
							// as windows-1251; both are single-byte encodings, so the chunk length
							// does not change.
							btHeader = System.Text.Encoding.GetEncoding("windows-1251").GetBytes(System.Text.Encoding.GetEncoding("cp866").GetChars(btHeader,0,dataLength),0,dataLength);
						}
						fsTarget.Write(btHeader, 0, dbfCount );
					}
					fsTarget.Close();
					fsSource.Close();
				}
			}

			// A second pass swaps each temporary copy in; File.Move throws if no tmp file was made
			// for a table.
			for(int t=0;t<ds.Tables.Count;t++)
			{
				string tablePath = pathDbf+"//"+ds.Tables[t].TableName+".dbf";
				File.Delete(tablePath);
				File.Move(tablePath+"tmp",tablePath);
				File.Delete(tablePath+"tmp");
			}
		}

		/// <summary>
		/// Builds four zips in pathOut, each in its own try so a failure is logged and the others
		/// are still made: the template .xlt with the add-in module, the MODULES folder, the
		/// repmaker workbook, and the data package. Their names match the URLs in the excelGenerate
		/// redirect.
		/// </summary>
		private void packFiles(string lcAddModule)
		{
			try
			{
				WebBudget.Zipper.compress( this.pathOut+this.templName1 + ".zip", this.pathTempl, false, String.Format("(({0})|({1}))",this.templName1+".xlt","modules\\"+lcAddModule));
			}
			catch(Exception e)
			{
				WebBudget.Logger.Error(e.Message);
			}

			try
			{
				WebBudget.Zipper.compress( this.pathOut + "modules" + ".zip", this.pathTempl, true, "MODULES");
			}
			catch(Exception e)
			{
				WebBudget.Logger.Error(e.Message);
			}

			try
			{
				WebBudget.Zipper.compress( this.pathOut+this.repmakerName + ".zip", this.pathTempl, false, this.repmakerName+".xls");
			}
			catch(Exception e)
			{
				WebBudget.Logger.Error(e.Message);
			}

			try
			{
				// The regular expression selects v_report.ini and every file ending in .dbf or
				// .fpt from the session DBF folder.
				WebBudget.Zipper.compress( this.pathOut+"v_report" + ".zip", this.pathDbf, false, @"((v_report.ini)|(\.dbf$)|(\.fpt$))");
			}
			catch(Exception e)
			{
				WebBudget.Logger.Error(e.Message);
			}
		}


		/// <summary>
		/// templName1 becomes the template name cut before ".xlt", e.g. "form.xlt" gives "form";
		/// without ".xlt" the Substring throws. The ini is written into pathDbf so the v_report zip
		/// includes it, and D2 holds a query on c_data2.dbf, the first exported detail table.
		/// </summary>
		private void generateIni(string templ)
		{
			templName1 = templ.Substring(0,templ.ToLower().IndexOf(".xlt"));
			FileInfo fi = new FileInfo(pathDbf+"v_report.ini");
			StreamWriter sw = fi.CreateText();
			sw.WriteLine("[Cells]");
			sw.WriteLine(string.Format("A2={0}",instPath));
			sw.WriteLine(string.Format("B2={0}",templ));
			sw.WriteLine(string.Format("C2={0}",instPath));
			sw.WriteLine(@"D2=select * from c_data2.dbf");
			sw.Close();
		}

		/// <summary>
		/// Set by generateIni and read by packFiles and the excelGenerate redirect.
		/// </summary>
		private string templName1="";
		/// <summary>
		/// Creates c_nastr as name and value pairs and fills it with the doc_num placeholder,
		/// period keys chosen by period_type, department and responsible-person data, the work
		/// period and every REP_NASTR column, then rewrites the file header. oc1 stays open from
		/// the second Open until all inserts are done, because insertIntoCNastr needs it open.
		/// </summary>
		private void exportNastrDbf(DataSet ds)
		{
			oc1.Open();
			string commnd="create table c_nastr(nastr varChar(20), [value] text)";

			OdbcCommand command = new OdbcCommand(commnd, oc1);
			command.ExecuteNonQuery();
			oc1.Close();
			string val="";

			// doc_num is inserted as a single space.
			val+=" ";
			oc1.Open();

			commnd=string.Format("insert into c_nastr(nastr,[value]) values('{0}','{1}')","doc_num",val);
			command = new OdbcCommand(commnd, oc1);
			command.ExecuteNonQuery();
			
			// z1 and z2 default to the whole year of begin_date; they keep that value when
			// period_type is none of "1", "2" or "3".
			DateTime ddd = Convert.ToDateTime(ds.Tables["c_data"].Rows[0]["begin_date"]);
			DateTime z1 = new DateTime(ddd.Year,1,1);
			DateTime z2 = new DateTime(ddd.Year,12,31);

			switch(ds.Tables["c_data"].Rows[0]["period_type"].ToString())
			{
				case "1":
					val= Convert.ToDateTime(ds.Tables["c_data"].Rows[0]["begin_date"]).Year.ToString().Trim();
					insertIntoCNastr("cYear1",val);
					insertIntoCNastr("REM_YEAR",val);
					insertIntoCNastr("REM_DATE_TYPE","1");
					z1 = new DateTime(ddd.Year,1,1);
					z2 = new DateTime(ddd.Year,12,31);
					break;
				// Quarter: z1 is the first day of begin_date's quarter and z2 its last day, e.g. a
				// begin_date in May gives quarter 2, z1 on the 1st of April and z2 on the 30th of
				// June.
				case "2":
					val= Convert.ToDateTime(ds.Tables["c_data"].Rows[0]["begin_date"]).Year.ToString().Trim();
					insertIntoCNastr("REM_YEAR",val);
					insertIntoCNastr("REM_DATE_TYPE","2");

					val= ds.Tables["c_data"].Rows[0]["period"].ToString().Trim();
					insertIntoCNastr("REM_QUART",val);
					z1 = new DateTime(ddd.Year,(quarter(ddd)-1)*3+1,1);
					z2 = z1.AddMonths(3).AddDays(-1);
					break;
				// Month: z1 is the first of begin_date's month and z2 its last day via
				// AddMonths(1).AddDays(-1); REM_MONTH gets the full begin_date text.
				case "3":
					val= Convert.ToDateTime(ds.Tables["c_data"].Rows[0]["begin_date"]).Year.ToString().Trim();
					insertIntoCNastr("REM_YEAR",val);
					insertIntoCNastr("REM_DATE_TYPE","3");
					val= ds.Tables["c_data"].Rows[0]["begin_date"].ToString().Trim();
					insertIntoCNastr("REM_MONTH",val);
					z1 = new DateTime(ddd.Year,ddd.Month,1);
					z2 = z1.AddMonths(1).AddDays(-1);
					break;
			}
			val = ds.Tables["c_data"].Rows[0]["dep_name"].ToString().Trim();
			insertIntoCNastr("dep_name1",val);

			val=z1.ToShortDateString();
			insertIntoCNastr("date_BEG",val);
			// date_END is one day before z2 while doc_date is z2 itself, e.g. if z2 is the 30th,
			// date_END is the 29th; all three use the current culture's short date format.
			DateTime dw=z2.AddDays(-1);
			val=dw.ToShortDateString();
			insertIntoCNastr("date_END",val);
			val=z2.ToShortDateString();
			insertIntoCNastr("doc_date",val);
			// doc_quarter comes from z1, so for a yearly period it is 1.
			int c = quarter(z1);
			val=c.ToString();
			insertIntoCNastr("doc_quarter",val);
			// Only the first row of the department data is used; when the query returns nothing,
			// none of these keys is written.
			DataSet ds1 = SQLCommon.ExecuteDataSet("SELECT * FROM dbo.PrintDoc_GetDepData()");
			if(ds1.Tables.Count>0 && ds1.Tables[0].Rows.Count>0)
			{
				insertIntoCNastr("LONGNAME_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["LONGNAME"].ToString().Trim(),""));
				insertIntoCNastr("LONGNAME_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["LONGNAME"].ToString().Trim(),""));
				insertIntoCNastr("ORGNAME_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["ORGNAME"].ToString().Trim(),""));
				insertIntoCNastr("GLBUH_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["GLBUH"].ToString().Trim(),""));
				insertIntoCNastr("chief_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["chief"].ToString().Trim(),""));
				insertIntoCNastr("CHIEF_POST_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["CHIEF_POST"].ToString().Trim(),""));
				// OKPO_OUR, SONO_OUR and PPP_CODE1 carry a leading "#", and are "#" alone when the
				// value is DBNull.
				if(ds1.Tables[0].Rows[0]["OKPO"]==DBNull.Value)
				{
					insertIntoCNastr("OKPO_OUR","#");
				}
				else
				{
					insertIntoCNastr("OKPO_OUR","#"+ds1.Tables[0].Rows[0]["OKPO"].ToString().Trim());
				}
				if(ds1.Tables[0].Rows[0]["SONO"]==DBNull.Value)
				{
					insertIntoCNastr("SONO_OUR","#");
				}
				else
				{
					insertIntoCNastr("SONO_OUR","#"+ds1.Tables[0].Rows[0]["SONO"].ToString().Trim());
				}
				insertIntoCNastr("REM_SONO",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["SONO"].ToString().Trim(),""));
				insertIntoCNastr("REGION_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["REGION"].ToString().Trim(),""));
				insertIntoCNastr("USER_POST",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["USER_POST"].ToString().Trim(),""));
				insertIntoCNastr("CURR_USER",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["CURR_USER"].ToString().Trim(),""));
				insertIntoCNastr("PPP_CODE",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["PPP_CODE"].ToString().Trim(),""));
				if(ds1.Tables[0].Rows[0]["PPP_CODE"]==DBNull.Value)
				{
					insertIntoCNastr("PPP_CODE1","#");
				}
				else
				{
					insertIntoCNastr("PPP_CODE1","#"+ds1.Tables[0].Rows[0]["PPP_CODE"].ToString().Trim());
				}
				insertIntoCNastr("PPP_NAME",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["PPP_NAME"].ToString().Trim(),""));
			}
			// DBNull gives an empty string here, which is replaced by a single space before
			// insert.
			string period_work = SQLCommon.ExecuteScalar("select workdate from user_info").ToString();
			if(period_work==null || period_work==""){
				period_work=" ";
			}
			insertIntoCNastr("PERIOD_WORK",period_work);
			ds1.Clear();
			// Looks up the person with the role named in the query for the user's department; the
			// key is written only if a row comes back.
			ds1 = SQLCommon.ExecuteDataSet("select face_name from dictionary_otv_face dotf, user_info ui where ui.dep_link = dotf.dep_link and dotf.name = 'Кассир'");
			if(ds1.Tables.Count>0 && ds1.Tables[0].Rows.Count>0)
			{
				insertIntoCNastr("kassir_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["face_name"].ToString(),""));
			}
			ds1.Clear();
			ds1 = SQLCommon.ExecuteDataSet("select face_name from dictionary_otv_face dotf, user_info ui where ui.dep_link = dotf.dep_link and dotf.name = 'Рук.кадровой службы'");
			if(ds1.Tables.Count>0 && ds1.Tables[0].Rows.Count>0)
			{
				insertIntoCNastr("kadr_OUR",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["face_name"].ToString(),""));
			}
			ds1.Clear();
			ds1 = SQLCommon.ExecuteDataSet("SELECT * FROM dbo.GET_KADR_ORDER_HEADER_DATA()");
			if(ds1.Tables.Count>0 && ds1.Tables[0].Rows.Count>0)
			{
				insertIntoCNastr("HEAD",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["ORD_HEAD"].ToString(),""));
				insertIntoCNastr("TOWN",WebBudget.Lib.Comm.nvl(ds1.Tables[0].Rows[0]["TOWN"].ToString().Trim(),""));
			}
			// Each REP_NASTR column becomes one row: its name as nastr and the first row's value
			// as text, so REP_NASTR needs at least one row.
			foreach(DataColumn col in ds.Tables["REP_NASTR"].Columns)
			{
				commnd="insert into c_nastr(nastr,[value]) values(?,?)";
				command = new OdbcCommand(commnd, oc1);
				command.Parameters.AddWithValue("nastr", col.ColumnName);
				command.Parameters.AddWithValue("value", ds.Tables["REP_NASTR"].Rows[0][col.ColumnName].ToString());
				command.ExecuteNonQuery();
			}
			oc1.Close();
			// Same header rewrite as elsewhere, but via c_nastr.tmp; FileMode.CreateNew throws if
			// a leftover c_nastr.tmp exists.
			bool BPcolumns=true;
			if(File.Exists(pathDbf+"\\c_nastr.dbf"))
			{
				FileStream fsSource = File.Open(pathDbf+"\\c_nastr.dbf", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				FileStream fsTarget = File.Open(pathDbf+"\\c_nastr.tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

				byte[] btHeader = new byte[32];
				fsSource.Read(btHeader,0,31);

				int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
				int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

				if(btHeader[29]!=201)
				{
					BPcolumns=false;
					btHeader[29]=201;
				}
				fsTarget.Write(btHeader,0,31);


				btHeader = new byte[headerLength+1];
				fsSource.Read(btHeader,0, headerLength);
				fsTarget.Write(btHeader,0,headerLength);

				btHeader=new byte[dataLength+1];
				int dbfCount=0;
				while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
				{
					if(!BPcolumns)
					{	
						btHeader = System.Text.Encoding.GetEncoding("windows-1251").GetBytes(System.Text.Encoding.GetEncoding("cp866").GetChars(btHeader,0,dataLength),0,dataLength);
					}
					fsTarget.Write(btHeader, 0, dbfCount );
				}
				fsTarget.Close();
				fsSource.Close();
				File.Delete(pathDbf+"\\c_nastr.dbf");
				File.Move(pathDbf+"\\c_nastr.tmp",pathDbf+"\\c_nastr.dbf");
				File.Delete(pathDbf+"\\c_nastr.tmp");
			}
		}

		/// <summary>
		/// Empties the session folders, then turns REP_HEAD and every REP_TABLE table into c_data,
		/// c_data2, c_data3 and so on: creates each through oc1, reads its empty schema into ds1,
		/// copies the rows across, inserts the first c_data row, writes each table through the
		/// single-table overload or SqlToDbf, and finally patches headers with recodeDBF.
		/// </summary>
		private void exportDataDbf(DataSet ds, bool form14, string link)
		{
			string[] commands = new string[ds.Tables.Count+1];
			string[] cCommands = new string[ds.Tables.Count+1];

			DirectoryInfo di = new DirectoryInfo(pathDbf);

			FileInfo[] files = di.GetFiles();

			// Every file in pathDbf except empty.dbf, and every file in pathOut, is deleted so a
			// run starts clean for this session.
			foreach (FileInfo fi in files) 
			{
                if (fi.Name != "empty.dbf")
                {
                    fi.Delete();

                }
			}
			di = new DirectoryInfo(pathOut);
			files = di.GetFiles();
			foreach (FileInfo fi in files) 
			{
				fi.Delete();
			}


			string connectionString1 = "Collating Sequence=MACHINE;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+"Encrypt Password=False";
			OleDbConnection oc = new OleDbConnection(connectionString1);
			oc.Open();
			oc.Close();
			oc.ConnectionString="Collating Sequence=RUSSIAN;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+ "Encrypt Password=False";


			OleDbCommand oc1 = new OleDbCommand();
			OdbcCommand oc2 = new OdbcCommand();
			
			OdbcDataAdapter myDataAdapter = new OdbcDataAdapter();
			myDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

			OleDbDataAdapter myDataAdapter1 = new OleDbDataAdapter();
			myDataAdapter1.MissingSchemaAction = MissingSchemaAction.AddWithKey;

			oc1.Connection=oc;
			oc2.Connection=this.oc1;
			
			string createExpr="";
			using(DataSet ds1 = new DataSet("DSF"))
			{

			StringBuilder sb = new StringBuilder(500);
			StringBuilder sb2 = new StringBuilder(1000);

			int commandCount=0;
			foreach(DataTable table in ds.Tables)
			{
				// Renaming uses commandCount, the number of tables already exported: REP_HEAD,
				// REP_TABLE_1, REP_TABLE_2 become c_data, c_data2, c_data3. A REP_TABLE met before
				// any other exported table also becomes c_data.
				if(table.TableName.ToUpper().StartsWith("REP_TABLE") || table.TableName.ToUpper().StartsWith("REP_HEAD"))
				{

					string strCount="";
					if(table.TableName.ToUpper().StartsWith("REP_TABLE"))
					{
						if(commandCount!=0)
						{
							int bb=commandCount+1;
							strCount=bb.ToString();
						}
					}
					table.TableName="c_data"+strCount;
					this.oc1.Close();
					this.oc1.Open();
					createExpr="";
					sb = new StringBuilder(500);
					sb2 = new StringBuilder(500);
					foreach(DataColumn col in table.Columns)
					{
						// c_data keeps all columns, and form14 keeps all columns of every table;
						// otherwise only del, code, orders and columns starting with "col" are
						// exported.
						if(col.ColumnName=="del"||col.ColumnName=="code"||col.ColumnName=="orders"||col.ColumnName.StartsWith("col")||table.TableName=="c_data" || form14)
						{
							string newColumnname=col.ColumnName.ToLower();
							if(newColumnname.Length>10)
							{
								newColumnname=newColumnname.Substring(0,10);
							}
							string tp=col.DataType.ToString();
							string sType="";
							switch(tp)
							{
								case "System.Int32":sType="Int";break;
								case "System.Int16":sType="Int";break;
								case "System.Byte":sType="Int";break;
								case "System.Boolean":sType="Int";break;
								case "System.String":
								{
									// mm starts at 1 so a Char column is at least one wide; text
									// of 255 or more characters gives VarChar(254), e.g. a longest
									// value of 300 gives VarChar(254).
									int mm=1;
									foreach(DataRow row in table.Rows)
									{
										if(row[col.ColumnName].ToString().Length>mm)
										{
											mm=row[col.ColumnName].ToString().Length;
										}
									}
									if(mm<255)
									{
										sType=String.Format("Char({0})",mm);
									}
									else
									{
										sType=String.Format("VarChar({0})",254);
									}
									break;
								}
								case "System.Decimal":sType="Money";break;
								case "System.Double":sType="Money";break;
								case "System.DateTime":sType="DateTime";break;
							}

							int count=2;
							while (newColumnname.Length==10 && sb.ToString().IndexOf(newColumnname)>-1) 
							{
								newColumnname = newColumnname.Substring(0,9)+count.ToString();
								count++;
							}

							{
								string tmm = createExpr;
								createExpr=tmm + "["+newColumnname+"] " +sType+ " null,";

								sb.AppendFormat("{0},",newColumnname);
								sb2.AppendFormat("[{0}],",newColumnname);
							}
						}
					}

					createExpr=createExpr.Substring(0,createExpr.Length-1);

					string commnd=String.Format("create table {1}({0})",createExpr,table.TableName);

					OdbcCommand command = new OdbcCommand(commnd, this.oc1);
					command.ExecuteNonQuery();

					string colNamesC=sb2.ToString();
					colNamesC=colNamesC.Substring(0,colNamesC.Length-1);

					commnd=String.Format("select {1} from {0}",table.TableName,colNamesC);
					commands[commandCount]=commnd;
					cCommands[commandCount]=String.Format("create table {1}({0})",createExpr,table.TableName);

					this.oc1.Close();
					oc.Open();
					// The empty table is read back through OLE DB with brackets stripped from the
					// column list, giving ds1 a table of the same name whose schema receives the
					// copied rows.
					myDataAdapter1=new OleDbDataAdapter(String.Format("select * from {0}",table.TableName),String.Format("User ID=;DSN=;Collating Sequence=MACHINE;Data Source=\"{0}\";Provider=\"VFPOLEDB.1\";Cache Authentication=False;Mask Password=False;persist security info=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False",this.pathDbf));
					oc2.CommandText=commnd;
					myDataAdapter.SelectCommand=oc2;

					myDataAdapter1.SelectCommand=new OleDbCommand(oc2.CommandText.Replace("[","").Replace("]",""));
					myDataAdapter1.SelectCommand.Connection= oc;
					myDataAdapter1.Fill(ds1,table.TableName);
					oc.Close();

					commandCount++;

				}
			}
			
			this.oc1.Close();
			oc.Close();

			// Every c_dataN other than c_data gets a placeholder row ("" for strings, 0 for other
			// types) when empty, then its filtered columns are copied into the ds1 table. The copy
			// looks columns up by source name, so it needs DBF names equal to the source names up
			// to letter case, which holds for names of at most 10 characters.
			for(int i = 0; i < ds.Tables.Count; i++){
				if(ds.Tables[i].TableName.ToUpper().StartsWith("C_DATA")&&ds.Tables[i].TableName.ToUpper()!="C_DATA"){
					if(ds.Tables[i].Rows.Count== 0){
						object[] obj1 = new Object[ds.Tables[i].Columns.Count];
						for(int j = 0; j < ds.Tables[i].Columns.Count;j++){
							if(ds.Tables[i].Columns[j].DataType == Type.GetType("System.String")){
								obj1[j]="";
							}
							else{
								obj1[j]=0;
							}
						} 
						ds.Tables[i].Rows.Add(obj1);
						}
						foreach(DataRow row in ds.Tables[i].Rows)
						{
							DataRow r1 = ds1.Tables[ds.Tables[i].TableName].NewRow();
							for(int k =0; k< ds.Tables[i].Columns.Count;k++)
							{
                                if (ds.Tables[i].Columns[k].ColumnName == "orders" || ds.Tables[i].Columns[k].ColumnName == "del" || ds.Tables[i].Columns[k].ColumnName == "code" || ds.Tables[i].Columns[k].ColumnName.StartsWith("col") || form14)
								{
									ds1.Tables[ds.Tables[i].TableName].Columns[ds.Tables[i].Columns[k].ColumnName].MaxLength = ds.Tables[i].Columns[k].MaxLength;
									r1[ds.Tables[i].Columns[k].ColumnName]= row[k];
								}
							}
							ds1.Tables[ds.Tables[i].TableName].Rows.Add(r1);
						}
						


					}
			}

			// Recomputes the mapped column names for c_data exactly as the create pass did, so the
			// insert list matches the file.
			string sc="";
			sb = new StringBuilder(500);
			foreach(DataColumn col in ds.Tables["c_data"].Columns)
			{
				string newColumnname=col.ColumnName.ToLower();
				if(newColumnname.Length>10)
				{
					newColumnname=newColumnname.Substring(0,10);
				}
				int count=2;
				while (newColumnname.Length==10 && sb.ToString().IndexOf(newColumnname)>-1) 
				{
					newColumnname = newColumnname.Substring(0,9)+count.ToString();
					count++;
				}

				sb.AppendFormat("{0},",newColumnname);
				sc+=string.Format("[{0}],",newColumnname);
			}
			string vals="";
			sc=sc.Substring(0,sc.Length-1);
			OdbcCommand command1 = new OdbcCommand();
			foreach(DataColumn col in ds.Tables["c_data"].Columns)
			{
				string value_	="";
				// Strings and dates become positional "?" parameters in column order; other values
				// are inlined with commas turned into dots, e.g. "1234,56" becomes 1234.56, and
				// empty text becomes null. Only the first c_data row is inserted.
				if(col.DataType.ToString()=="System.String")
				{
					value_="?";
					command1.Parameters.AddWithValue("p"+command1.Parameters.Count, ds.Tables["c_data"].Rows[0][col.ColumnName].ToString());
				}
				else
				{
					if(col.DataType.ToString()!="System.DateTime")
					{
						value_=ds.Tables["c_data"].Rows[0][col.ColumnName].ToString().Replace(',','.');
					}
					else
					{
						DateTime tt=Convert.ToDateTime(ds.Tables["c_data"].Rows[0][col.ColumnName]);
						value_="?";
						command1.Parameters.AddWithValue("p"+command1.Parameters.Count, tt);
					}
				}

				if(value_==null || value_=="")
				{
					value_="null";
				}
				vals=vals+value_+",";
				
			}
			vals=vals.Substring(0,vals.Length-1);

			sc=String.Format("insert into c_data({0}) values({1})",sc,vals);
			command1.CommandText=sc;
			command1.Connection=this.oc1;

			this.oc1.Open();
			command1.ExecuteNonQuery();
			this.oc1.Close();

			OdbcCommandBuilder myobCb = new OdbcCommandBuilder(myDataAdapter);
			
			// Each ds1 table is handed as a copy to the single-table overload, except that c_data
			// is taken from ds with its data and, in form14 mode, c_data2 is produced by SqlToDbf
			// straight from RO_VIEW_FORM14_NASTR.
			for(int a=0;a<ds1.Tables.Count;a++)
			{
					if(ds1.Tables[a].TableName!="c_data2" || !form14){
						if(ds1.Tables[a].TableName!="c_data"){
							DataSet ds_r = new DataSet();
							ds_r.Tables.Add(ds1.Tables[a].Copy());
							this.exportDataDbf(ds_r);
						}
						else{
							DataSet ds_t = new DataSet();
							ds_t.Tables.Add(ds.Tables["c_data"].Copy());

							this.exportDataDbf(ds_t);
						}
					}
				else{
					// A new SqlConnection is created closed, so SqlToDbf opens it and closes it
					// again in its finally block.
					SqlCommand sqlComm = new SqlCommand(String.Format("dbo.RO_VIEW_FORM14_NASTR {0}, NULL, 1, 1", Convert.ToInt64(link)), new SqlConnection(WebBudget.UserID.Current.SvodConnectionString));

					SqlToDbf(sqlComm, "c_data2.dbf");
				}
			}

			recodeDBF(ds1);
		}
		}

		/// <summary>
		/// Runs the header rewrite for each table in DSF: byte 29 forced to 201 and, once any file
		/// lacked it, records re-encoded from cp866 to windows-1251. All temporary copies are
		/// written first and swapped in by a second loop.
		/// </summary>
		private void recodeDBF(DataSet DSF)
		{
			#region recodeDBF

			bool BPcolumns = true;
			for(int t=0;t<DSF.Tables.Count;t++)
			{
				string tablePath = pathDbf+"//"+DSF.Tables[t].TableName+".dbf";
				if(File.Exists(tablePath))
				{
					FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
					FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

					byte[] btHeader = new byte[32];
					fsSource.Read(btHeader,0,31);

					int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
					int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

					if(btHeader[29]!=201)
					{
						BPcolumns=false;
						btHeader[29]=201;
					}
					fsTarget.Write(btHeader,0,31);


					btHeader = new byte[headerLength+1];
					fsSource.Read(btHeader,0, headerLength);
					fsTarget.Write(btHeader,0,headerLength);

					btHeader=new byte[dataLength+1];
					int dbfCount=0;
					while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
					{
						if(!BPcolumns)
						{	
							btHeader = System.Text.Encoding.GetEncoding("windows-1251").GetBytes(System.Text.Encoding.GetEncoding("cp866").GetChars(btHeader,0,dataLength),0,dataLength);
						}
						fsTarget.Write(btHeader, 0, dbfCount );
					}
					fsTarget.Close();
					fsSource.Close();
				}
			}

			for(int t=0;t<DSF.Tables.Count;t++)
			{
				string tablePath = pathDbf+"//"+DSF.Tables[t].TableName+".dbf";
				File.Delete(tablePath);
				File.Move(tablePath+"tmp",tablePath);
				File.Delete(tablePath+"tmp");
			}

			#endregion
		}

		/// <summary>
		/// Needs oc1 open and c_nastr existing; the ODBC markers are positional, so the parameter
		/// names do not matter, only their order.
		/// </summary>
		private void insertIntoCNastr(string nastr, string val)
		{
			string commnd="insert into c_nastr(nastr,[value]) values(?,?)";
			OdbcCommand command = new OdbcCommand(commnd, oc1);
			command.Parameters.AddWithValue("nastr", nastr);
			command.Parameters.AddWithValue("value", val);
			command.ExecuteNonQuery();
		}

		private int quarter(DateTime date)
		{
			int retVal = 0;
			int[] y = new int[12];
			for(int i=0;i<12;i++)
			{
				y[i]=Convert.ToInt32(Math.Round(Convert.ToDouble(i/3)))+1;
			}
			retVal=y[date.Month-1];
			return retVal;
		}

		/// <summary>
		/// Creates the table through OLE DB with VarChar( changed to Char(, lets a command builder
		/// insert ds's rows, rereads the file and deletes it if the row counts differ. Errors from
		/// the update are swallowed; the file is then rewritten with byte 29 set to 201 and no
		/// re-encoding.
		/// </summary>
		private void SaveDS(DataSet ds, string tablename,string selCom,string crCom,string path)
		{
			try
			{
				string connectionSting1="Collating Sequence=MACHINE;"
					+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
					+ String.Format("Data Source={0};",path)
					+"Mask Password=False;"
					+ "Mode=Share Deny None;"
					+ "Extended Properties=;"
					+"Encrypt Password=False";
				OleDbConnection oc = new OleDbConnection(connectionSting1);
				oc.Open();
				oc.Close();
				oc.ConnectionString="Collating Sequence=RUSSIAN;"
					+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
					+ String.Format("Data Source={0};",path)
					+"Mask Password=False;"
					+ "Mode=Share Deny None;"
					+ "Extended Properties=;"
					+ "Encrypt Password=False";

				OleDbCommand oc1=new OleDbCommand(crCom.Replace("VarChar(","Char("),oc);
				oc.Open();
				oc1.ExecuteNonQuery();
				oc.Close();
				OleDbCommand oc2=new OleDbCommand(selCom,oc);
				OleDbDataAdapter dm=new OleDbDataAdapter(oc2);
				
				// The command builder derives the INSERT from the select, so Update inserts only
				// rows still in the Added state.
				OleDbCommandBuilder myobCb = new OleDbCommandBuilder(dm);
				
				try
				{
					dm.Update(ds,tablename);
					
					DataSet myDataSet = new DataSet();
					OleDbDataAdapter dm1=new OleDbDataAdapter("select * from "+tablename,oc);

					dm1.Fill(myDataSet);
					if(myDataSet.Tables[0].Rows.Count!=ds.Tables[tablename].Rows.Count)
					{
						FileInfo fi = new FileInfo(pathDbf+tablename+".dbf");
						if(fi.Exists)
						{
							fi.Delete();
						}
					}
				}
				catch
				{}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			string tablePath = pathDbf+tablename+".dbf";
			if(File.Exists(tablePath))
			{
				FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

				byte[] btHeader = new byte[32];
				fsSource.Read(btHeader,0,31);

				int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
				int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

				if(btHeader[29]!=201)
				{
					btHeader[29]=201;
				}
				fsTarget.Write(btHeader,0,31);


				btHeader = new byte[headerLength+1];
				fsSource.Read(btHeader,0, headerLength);
				fsTarget.Write(btHeader,0,headerLength);

				btHeader=new byte[dataLength+1];
				int dbfCount=0;
				while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
				{
					fsTarget.Write(btHeader, 0, dbfCount );
				}
				fsTarget.Close();
				fsSource.Close();
			}

			File.Delete(tablePath);
			File.Move(tablePath+"tmp",tablePath);
			File.Delete(tablePath+"tmp");
		}
		
		/// <summary>
		/// Executes the SQL command once to read its schema, builds CREATE TABLE and SELECT texts
		/// from it, creates the DBF through OLE DB, then runs the command again to fill a dataset
		/// and pushes it into the file with a command builder. IsOpen records whether the caller
		/// had the connection open, so finally closes it only if this method opened it.
		/// </summary>
		public void SqlToDbf (SqlCommand aSqlCommand,string aFileName)
		{	
			bool IsOpen = (aSqlCommand.Connection.State == ConnectionState.Open);
		         
			try
			{

				File.Delete(Path.Combine(pathDbf, aFileName));
	
				if (aSqlCommand.Connection.State != ConnectionState.Open)
				{
					aSqlCommand.Connection.Open();
				}

				// Allows the SQL command up to 600 seconds for both the schema read and the fill.
				aSqlCommand.CommandTimeout = 600;

				SqlDataReader reader = aSqlCommand.ExecuteReader();
	         
				DataTable tmpSchema = new DataTable();
				
				tmpSchema = reader.GetSchemaTable();
	         
				string createSql = "CREATE TABLE [" + Path.GetFileName(aFileName) + "] (";
				
				string selectSql = "SELECT ";
	         
				for (int col = 0; col < reader.FieldCount; col++)
				{
					selectSql += tmpSchema.Rows[col]["ColumnName"].ToString();
					
					// Column names are quoted and typed by GetDbfFieldType from the schema row's
					// DataType and ColumnSize.
					createSql += "\"" + tmpSchema.Rows[col]["ColumnName"] + "\" " + this.GetDbfFieldType(tmpSchema.Rows[col]);
	               
					if ((col + 1 < reader.FieldCount))
					{
						createSql += ", ";
						selectSql += ", ";
					}
				}
	         
				createSql += ")";
				
				selectSql += " FROM [" + Path.GetFileName(aFileName) + "]";
	               				
				reader.Close();

				string connectionSting1="Collating Sequence=MACHINE;"
					+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
					+ String.Format("Data Source={0};",this.pathDbf)
					+"Mask Password=False;"
					+ "Mode=Share Deny None;"
					+ "Extended Properties=;"
					+"Encrypt Password=False";
				string connectionSting2="Collating Sequence=RUSSIAN;"
					+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
					+ String.Format("Data Source={0};",this.pathDbf)
					+"Mask Password=False;"
					+ "Mode=Share Deny None;"
					+ "Extended Properties=;"
					+ "Encrypt Password=False";
				OleDbConnection oc = new OleDbConnection(connectionSting1);
				oc.Open();
				oc.Close();
				oc.ConnectionString=connectionSting2;
				OleDbCommand command = new OleDbCommand(createSql, oc);
				oc.Open();
				
				command.ExecuteNonQuery();
				oc.Close();
	         
				OleDbCommand dbfCommand = new OleDbCommand(selectSql, oc);
				
				SqlDataAdapter adapter;        
				OleDbDataAdapter adapter2;        
				
				DataSet ds = new DataSet();
	         
				adapter = new SqlDataAdapter(aSqlCommand);
				
				adapter2 = new OleDbDataAdapter(dbfCommand);
				
				//Fill the dataset with a SQL Data Adapter
				adapter.AcceptChangesDuringFill = false;
				adapter.Fill(ds, "tmpTable");

				OleDbCommandBuilder myobCb = new OleDbCommandBuilder(adapter2);
			
				adapter2.AcceptChangesDuringFill = false;
				adapter2.Update(ds, "tmpTable");
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (!IsOpen)
				{
					aSqlCommand.Connection.Close();
				}
			}

			// aFileName is joined to pathDbf directly, e.g. "c_data2.dbf" under the session
			// folder; the header is patched without re-encoding.
			string tablePath = pathDbf+aFileName;
			if(File.Exists(tablePath))
			{
				FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

				byte[] btHeader = new byte[32];
				fsSource.Read(btHeader,0,31);

				int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
				int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

				if(btHeader[29]!=201)
				{
					btHeader[29]=201;
				}
				fsTarget.Write(btHeader,0,31);


				btHeader = new byte[headerLength+1];
				fsSource.Read(btHeader,0, headerLength);
				fsTarget.Write(btHeader,0,headerLength);

				btHeader=new byte[dataLength+1];
				int dbfCount=0;
				while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
				{
					fsTarget.Write(btHeader, 0, dbfCount );
				}
				fsTarget.Close();
				fsSource.Close();
			}

			File.Delete(tablePath);
			File.Move(tablePath+"tmp",tablePath);
			File.Delete(tablePath+"tmp");
		}

		/// <summary>
		/// Same flow as the command overload but from a DataTable: types come from each column's
		/// .NET type and the longest text in it, and a copy of DT is pushed into the created file
		/// with a command builder.
		/// </summary>
		public void SqlToDbf (DataTable DT,string aFileName)
		{	
			try
			{
				File.Delete(Path.Combine(pathDbf, aFileName));
				using (DataTable DT1 = DT.Copy()) {

					string createSql = "CREATE TABLE [" + Path.GetFileName(aFileName) + "] (";
				
					string selectSql = "SELECT ";
	         
					for (int col = 0; col < DT1.Columns.Count; col++)
					{
						// mm starts at 20; strings always become Memo in the called overload, so
						// the width matters only for byte arrays, e.g. a byte[] column whose
						// longest text is 30 gives Char(30), and any column with text longer than
						// 254 gives Memo.
						int mm=20;
						foreach(DataRow row in DT1.Rows)
						{
							if(row[col].ToString().Length>mm)
							{
								mm=row[col].ToString().Length;
							}
						}
			
						selectSql += DT1.Columns[col].ColumnName;
					
						createSql += "\"" + DT1.Columns[col].ColumnName + "\" " + this.GetDbfFieldType(DT1.Columns[col].DataType.ToString(),mm);
	               
						if ((col + 1 < DT1.Columns.Count))
						{
							createSql += ", ";
							selectSql += ", ";
						}
					}
	         
					createSql += ")";
				
					selectSql += " FROM [" + Path.GetFileName(aFileName) + "]";

					string connectionSting1="Collating Sequence=MACHINE;"
						+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
						+ String.Format("Data Source={0};",this.pathDbf)
						+"Mask Password=False;"
						+ "Mode=Share Deny None;"
						+ "Extended Properties=;"
						+"Encrypt Password=False";
					string connectionSting2="Collating Sequence=RUSSIAN;"
						+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
						+ String.Format("Data Source={0};",this.pathDbf)
						+"Mask Password=False;"
						+ "Mode=Share Deny None;"
						+ "Extended Properties=;"
						+ "Encrypt Password=False";
					OleDbConnection oc = new OleDbConnection(connectionSting1);
					oc.Open();
					oc.Close();
					oc.ConnectionString=connectionSting2;

					OleDbCommand command = new OleDbCommand(createSql, oc);
					oc.Open();
				
					command.ExecuteNonQuery();
					oc.Close();
	         
					OleDbCommand dbfCommand = new OleDbCommand(selectSql, oc);
				
					using (DataSet ds = new DataSet())
					{
						ds.Tables.Add(DT.Copy());

						OleDbDataAdapter adapter2 = new OleDbDataAdapter(dbfCommand);
						OleDbCommandBuilder myobCb = new OleDbCommandBuilder(adapter2);
			
						adapter2.AcceptChangesDuringFill = false;
						// Update inserts the rows of DT.Copy() that are in the Added state;
						// DataTable.Copy keeps row states, so rows already accepted in DT are not
						// written.
						adapter2.Update(ds, DT.TableName);
					}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}

			string tablePath = pathDbf+aFileName;
			if(File.Exists(tablePath))
			{
				FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

				byte[] btHeader = new byte[32];
				fsSource.Read(btHeader,0,31);

				int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
				int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

				if(btHeader[29]!=201)
				{
					btHeader[29]=201;
				}
				fsTarget.Write(btHeader,0,31);


				btHeader = new byte[headerLength+1];
				fsSource.Read(btHeader,0, headerLength);
				fsTarget.Write(btHeader,0,headerLength);

				btHeader=new byte[dataLength+1];
				int dbfCount=0;
				while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
				{
					fsTarget.Write(btHeader, 0, dbfCount );
				}
				fsTarget.Close();
				fsSource.Close();
			}

			File.Delete(tablePath);
			File.Move(tablePath+"tmp",tablePath);
			File.Delete(tablePath+"tmp");
		}

		/// <summary>
		/// The size test comes first, so any column wider than 254, of any type, becomes Memo; e.g.
		/// a 100-wide string gives Char(100), an Int32 gives Numeric and a type not listed gives
		/// "Char".
		/// </summary>
		private string GetDbfFieldType(DataRow aField)
		{
			string type = aField["DataType"].ToString();
			int size = Convert.ToInt32(aField["ColumnSize"]);
	         
			if (size > 254)
			{
				return "Memo";
			}
			if (type == "System.Byte[]")
			{
				return "Char(" + size + ")";
			}
	         
			if (type == "System.String")
			{
				return "Char(" + size + ")";
			}
			if (type == "System.Boolean")
			{
				return "Logical";
			}
	         
			if (type == "System.DateTime")
			{
				return "Date";
			}
	         
			if (type == "System.Int16")
			{
				return "Numeric";
			}
	         
			if (type == "System.Int32")
			{
				return "Numeric";
			}
	         
			if (type == "System.Int64")
			{
				return "Numeric";
			}
	         
			if (type == "System.Decimal")
			{
				return "Numeric";
			}
	         
			if (type == "System.Double")
			{
				return "Numeric";
			}
	         
			if (type == "System.Single")
			{
				return "Numeric";
			}
	         
			if (type == "System.Byte")
			{
				return "Numeric";
			}
	         
			if (type == "System.Guid")
			{
				return "Char(36)";
			}
	         
			return "Char";
		}

		/// <summary>
		/// Unlike the schema-row overload, strings always map to Memo here; only Byte[] uses the
		/// size for a Char width.
		/// </summary>
		private string GetDbfFieldType(string aDataType, int aColumnSize)
		{
			if (aColumnSize > 254)
			{
				return "Memo";
			}
			if (aDataType == "System.Byte[]")
			{
				return "Char(" + aColumnSize + ")";
			}
	         
			if (aDataType == "System.String")
			{
				return "Memo";
			}
			if (aDataType == "System.Boolean")
			{
				return "Logical";
			}
	         
			if (aDataType == "System.DateTime")
			{
				return "Date";
			}
	         
			if (aDataType == "System.Int16")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Int32")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Int64")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Decimal")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Double")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Single")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Byte")
			{
				return "Numeric";
			}
	         
			if (aDataType == "System.Guid")
			{
				return "Char(36)";
			}
	         
			return "Char";
		}

		/// <summary>
		/// Creates the table through OLE DB from crCom and pushes ds's rows with a command builder,
		/// then rereads the file. If the counts differ it inserts row by row with hand-built
		/// INSERTs; if they still differ it deletes the file and hands the table index to SaveDS1.
		/// Exceptions in this part are logged, and the file is then header-patched without
		/// re-encoding.
		/// </summary>
		private void SaveDS(DataSet ds, string tablename,string selCom,string crCom,string path,int t)
		{
					WebBudget.Logger.Info("Выгрузка в стандартном режиме");
					WebBudget.Logger.Info("Количество строк:"+ds.Tables[t].Rows.Count);
					try
					{
						string connectionSting1="Collating Sequence=MACHINE;"
							+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
							+ String.Format("Data Source={0};",path)
							+"Mask Password=False;"
							+ "Mode=Share Deny None;"
							+ "Extended Properties=;"
							+"Encrypt Password=False";
						string connectionSting2="Collating Sequence=RUSSIAN;"
							+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
							+ String.Format("Data Source={0};",path)
							+"Mask Password=False;"
							+ "Mode=Share Deny None;"
							+ "Extended Properties=;"
							+ "Encrypt Password=False";
						OleDbConnection oc = new OleDbConnection(connectionSting1);
						oc.Open();
						oc.Close();
						oc.ConnectionString=connectionSting2;
						OleDbCommand oc1=new OleDbCommand(crCom,oc);
						oc.Open();
						oc1.ExecuteNonQuery();
						oc.Close();
						OleDbCommand oc2=new OleDbCommand(selCom,oc);
						OleDbDataAdapter dm=new OleDbDataAdapter(oc2);
						OleDbCommandBuilder myobCb = new OleDbCommandBuilder(dm);
						try
						{
							dm.Update(ds,tablename);

							using(DataSet myDataSet = new DataSet())
							{
							OleDbDataAdapter dm1=new OleDbDataAdapter("select * from "+tablename,oc);

							dm1.Fill(myDataSet);
							if(myDataSet.Tables[0].Rows.Count!=ds.Tables[tablename].Rows.Count)
							{
								WebBudget.Logger.Info("Попытка построчного сохранения через OleDb: Update не сработал по неизвестной причине");
								foreach(DataRow row in ds.Tables[tablename].Rows)
								{
									OleDbCommand mc = new OleDbCommand();
									string strFields="";
									string strValues="";
									foreach(DataColumn col in ds.Tables[tablename].Columns)
									{
										strFields+=String.Format("[{0}],",col.ColumnName);
										if(row[col.ColumnName]!=DBNull.Value)
										{
											if(col.DataType==typeof(string))
											{
												strValues+="?,";
												mc.Parameters.AddWithValue("p"+mc.Parameters.Count, row[col.ColumnName].ToString());
											}
											else if(col.DataType.ToString()=="System.DateTime")
											{
												// Only the date part of the text is parsed and
												// written as an OLE Automation date number.
												strValues+=((DateTime)DateTime.Parse(row[col.ColumnName].ToString().Split(' ')[0])).ToOADate()+",";
											}
											else
											{
												// Numbers are inlined with commas turned into dots;
												// strings go in as positional parameters.
												strValues+=row[col.ColumnName].ToString().Replace(',','.')+",";
											}
										}
										else
										{
											strValues+="null,";
										}
									}
									strFields=strFields.TrimEnd(',');
									strValues=strValues.TrimEnd(',');
									mc.CommandText=String.Format("insert into {0}({1})values({2})",tablename,strFields,strValues);
									mc.Connection=oc;
									oc.Open();
									mc.ExecuteNonQuery();
									oc.Close();
								}
								using(DataSet myDataSet1 = new DataSet())
								{
								dm1.Fill(myDataSet1);
								if(myDataSet1.Tables[0].Rows.Count!=ds.Tables[tablename].Rows.Count)
								{
									WebBudget.Logger.Info("Запуск ОДБЦ: Выгруженная через OleDb таблица пуста");
									FileInfo fi = new FileInfo(pathDbf+tablename+".dbf");
									if(fi.Exists)
									{
										fi.Delete();
									}
									// The ODBC fallback gets the create statement with " Y null"
									// replaced by " Currency null".
									this.SaveDS1(ds,t,crCom.Replace(" Y null"," Currency null"));
								}
								}
							}
							}
						}
						catch (OleDbException exp)
						{
							WebBudget.Logger.Error("Ошибка при выгрузке дбф",exp);
						}
						catch(Exception ex)
						{
							WebBudget.Logger.Error("Ошибка при выгрузке дбф",ex);
						}
					}
					catch (Exception ex)
					{
						throw ex;
					}

					string tablePath = pathDbf+tablename+".dbf";
					if(File.Exists(tablePath))
					{
						FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
						FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

						byte[] btHeader = new byte[32];
						fsSource.Read(btHeader,0,31);

						int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
						int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

						if(btHeader[29]!=201)
						{
							btHeader[29]=201;
						}
						fsTarget.Write(btHeader,0,31);


						btHeader = new byte[headerLength+1];
						fsSource.Read(btHeader,0, headerLength);
						fsTarget.Write(btHeader,0,headerLength);

						btHeader=new byte[dataLength+1];
						int dbfCount=0;
						while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
						{
							fsTarget.Write(btHeader, 0, dbfCount );
						}
						fsTarget.Close();
						fsSource.Close();
					}

					File.Delete(tablePath);
					File.Move(tablePath+"tmp",tablePath);
					File.Delete(tablePath+"tmp");
					WebBudget.Logger.Info("Завершение выгрузки в стандартном режиме");
		}

		/// <summary>
		/// ODBC fallback: refreshes the file DSN, runs the given create statement, then inserts
		/// each row of table t with its own open and close of the connection, and patches only that
		/// table's file, re-encoding it when byte 29 was not 201.
		/// </summary>
		private void SaveDS1(DataSet DSF,int t,string foxCreateTables)
		{
			WebBudget.Logger.Info("Выгрузка через ОДБЦ");
			WebBudget.Logger.Info("Количество строк:"+DSF.Tables[t].Rows.Count);
			// FILEDSN points at sss.dsn in dsnPath; writeDSN refreshes that file with the current
			// pathDbf before the connection is opened.
			string connectionString1 = 
				String.Format("CollatingSequence=ASCII;PageTimeout=5;UserCommitSync=Yes;MaxScanRows=8;DefaultDir={0};FILEDSN={1};DriverId=533;DBQ={0};Deleted=0;Statistics=0;FIL=dBase 5.0;UID=admin;",this.pathDbf,this.dsnPath+"\\sss.dsn")
				+"Driver={Driver do Microsoft dBase (*.dbf)};"
				+"MaxBufferSize=2048;Threads=3;SafeTransactions=0";

			writeDSN();
			


			OdbcConnection oc=new OdbcConnection(connectionString1);

			
			OdbcCommand oc1=new OdbcCommand(foxCreateTables,oc);
			if(oc.State!=ConnectionState.Open)
			{oc.Open();}
			oc1.ExecuteNonQuery();
			if(oc.State!=ConnectionState.Closed)
			{oc.Close();}
			foreach(DataRow row in DSF.Tables[t].Rows)
			{

				if(oc.State!=ConnectionState.Open)
				{
					oc.Open();
				}


				string st="";
				string varStr="";
				oc1=new OdbcCommand();
				foreach(DataColumn col in DSF.Tables[t].Columns)
				{
					st=st+"["+col.ColumnName+"],";
					if(row[col.ColumnName]!=DBNull.Value)
					{
						if(col.DataType.ToString()=="System.String")
						{
							varStr=varStr+"?,";
							oc1.Parameters.AddWithValue("p"+oc1.Parameters.Count, row[col.ColumnName].ToString());
						}
						else
						{
							if(col.DataType.ToString()!="System.DateTime")
							{
								varStr=varStr+row[col.ColumnName].ToString().Replace(',','.')+",";
							}
							else
							{
								// Dates are inlined as OLE Automation date numbers from the date
								// part of their text, numbers with commas turned into dots, and
								// DBNull as null.
								varStr +=((DateTime)DateTime.Parse(row[col.ColumnName].ToString().Split(' ')[0])).ToOADate()+",";
							}
						}
					}
					else
					{
						varStr+="null,";
					}
				}
				st=st.Substring(0,st.Length-1);
				varStr=varStr.Substring(0,varStr.Length-1);
				oc1.CommandText=string.Format("Insert into {0}({1}) values({2})",DSF.Tables[t].TableName,st,varStr);
				oc1.Connection=oc;
				oc1.ExecuteNonQuery();

				if(oc.State!=ConnectionState.Closed)
				{
					oc.Close();
				}
			}

			#region recodeDBF

			bool BPcolumns = true;
			// Loops of one pass: only table t is rewritten and swapped in.
			for(int t2=0;t2<1;t2++)
			{
				string tablePath = pathDbf+"//"+DSF.Tables[t].TableName+".dbf";
				if(File.Exists(tablePath))
				{
					FileStream fsSource = File.Open(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
					FileStream fsTarget = File.Open(tablePath+"tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

					byte[] btHeader = new byte[32];
					fsSource.Read(btHeader,0,31);

					int headerLength=Convert.ToInt32(btHeader[8]+256*btHeader[9])-32;
					int dataLength=Convert.ToInt32((btHeader[10]+256*btHeader[11]));

					if(btHeader[29]!=201)
					{
						BPcolumns=false;
						btHeader[29]=201;
					}
					fsTarget.Write(btHeader,0,31);


					btHeader = new byte[headerLength+1];
					fsSource.Read(btHeader,0, headerLength);
					fsTarget.Write(btHeader,0,headerLength);

					btHeader=new byte[dataLength+1];
					int dbfCount=0;
					while ((dbfCount = fsSource.Read(btHeader, 0, dataLength )) > 0) 
					{
						if(!BPcolumns)
						{	
							btHeader = System.Text.Encoding.GetEncoding("windows-1251").GetBytes(System.Text.Encoding.GetEncoding("cp866").GetChars(btHeader,0,dataLength),0,dataLength);
						}
						fsTarget.Write(btHeader, 0, dbfCount );
					}
					fsTarget.Close();
					fsSource.Close();
				}
			}

			for(int t1=0;t1<1;t1++)
			{
				string tablePath = pathDbf+"//"+DSF.Tables[t].TableName+".dbf";
				File.Delete(tablePath);
				File.Move(tablePath+"tmp",tablePath);
				File.Delete(tablePath+"tmp");
			}

			#endregion

			WebBudget.Logger.Info("Завершение выгрузки через ОДБЦ");
		}

		/// <summary>
		/// Maps a .NET type name to a DBF type: integer types give Int, strings Char(max) when max
		/// is under 255 and Memo otherwise, e.g. 254 gives Char(254); types not listed give an
		/// empty string.
		/// </summary>
		public static string getStrFieldTypeName(string type,int max)
		{
			String retVal="";
			
			switch(type)
			{
				case "System.Int64":
				case "System.Int32":
				case "System.Int16":
				retVal = "Int";
				break;
				case "System.String":
					if(max<255)
					{retVal=string.Format("Char({0})",max);}
					else
					{retVal="Memo";}
					break;
				case "System.Decimal":
					retVal="Currency";
				break;
				case "System.Boolean":
					retVal="Logical";
				break;
				case "System.DateTime":
					retVal="DateTime";
				break;
			}
			return retVal;
		}

		/// <summary>
		/// Renames each table's columns in place to lowercase names of at most 10 characters, so
		/// DataTable and DBF names match for the command builder, and builds create and select
		/// texts. Guid columns are left out and their first-row value set to DBNull, which needs at
		/// least one row. Decimal maps to N(20,2) and strings or objects to Char(width) or Memo.
		/// </summary>
		private void exportDataDbf(DataSet ds){
			string[] commands= new string[ds.Tables.Count+1];
			string[] cCommands = new string[ds.Tables.Count+1];
			string[] dbfNames = new string[ds.Tables.Count+1];
			string connectionString1 = "Collating Sequence=MACHINE;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+"Encrypt Password=False";
			OleDbConnection oc=new OleDbConnection(connectionString1);
			
			oc.Open();
			oc.Close();
			
			oc.ConnectionString="Collating Sequence=RUSSIAN;"
				+ "User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;"
				+ String.Format("Data Source={0};",this.pathDbf)
				+"Mask Password=False;"
				+ "Mode=Share Deny None;"
				+ "Extended Properties=;"
				+"Encrypt Password=False";
			OdbcCommand oc2=new OdbcCommand();
			
			OdbcDataAdapter myDataAdapter = new OdbcDataAdapter();
			myDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

			string createExpr="";
			using(DataSet ds1 = new DataSet("DSF")){
			StringBuilder sb = new StringBuilder(500);
			StringBuilder sb2 = new StringBuilder(1000);

			int commandCount=0;
			foreach(DataTable table in ds.Tables)
			{
				table.TableName = table.TableName;
	    			
				createExpr="";
				sb = new StringBuilder(500);
				sb2 = new StringBuilder(500);
				dbfNames[commandCount]=table.TableName;
				foreach(DataColumn col in table.Columns)
				{
					if(col.DataType==typeof(Guid))
					{
						table.Rows[0][col]=DBNull.Value;
					}
					else
					{
						string newColumnname=col.ColumnName.ToLower();
						if(newColumnname.Length>10)
						{
							newColumnname=newColumnname.Substring(0,10);
						}
						int count=2;
						while (newColumnname.Length==10 && sb.ToString().IndexOf(newColumnname)>-1) 
						{
							newColumnname = newColumnname.Substring(0,9)+count.ToString();
							count++;
						}
						col.ColumnName=newColumnname;

						string tp=col.DataType.ToString();
						string sType="";
						switch(tp)
						{
							case "System.Int64":sType="Int";break;
							case "System.Int32":sType="Int";break;
							case "System.Int16":sType="Int";break;
							case "System.Byte":sType="Int";break;

							case "System.String":
							case "System.Object":
							{int mm=1;
								foreach(DataRow row in table.Rows)
								{
									if(row[col.ColumnName].ToString().Length>mm)
									{
										mm=row[col.ColumnName].ToString().Length;
									}
								}
								if(mm<255)
								{
									sType=String.Format("Char({0})",mm);
								}
								else
								{
									sType="Memo";
								}
								break;
							}
							case "System.Decimal":sType="N(20,2)";break;
							case "System.Boolean":sType="Logical";break;
							case "System.DateTime":sType="DateTime";break;
						}

						{
							string tmm = createExpr;
							createExpr=tmm + "["+newColumnname+"] " +sType+ "null,";

							sb.AppendFormat("[{0}],",newColumnname);
							sb2.AppendFormat("[{0}],",newColumnname);
						}
					}
				}

				createExpr=createExpr.Substring(0,createExpr.Length-1);

				string colNamesC=sb2.ToString();
				colNamesC=colNamesC.Substring(0,colNamesC.Length-1);

				string commnd=String.Format("select {1} from {0}",table.TableName,colNamesC);
				commands[commandCount]=commnd;
				cCommands[commandCount]=String.Format("create table {1}({0})",createExpr,table.TableName);

				oc2.CommandText=commnd;
				myDataAdapter.SelectCommand=oc2;
				commandCount++;

			}


			// dd is copied before SaveDS runs, so the ODBC fallback still gets rows in the Added
			// state. Both branches break, so only the first table is written; the callers pass
			// one-table datasets.
			using(DataSet dd = ds.Copy()){
			int i=0;
			while(i<ds.Tables.Count){
				try{
					SaveDS(ds,dbfNames[i],commands[i].Replace("[","").Replace("]",""),cCommands[i],pathDbf,i);
					break;
				}
				catch(Exception ex){
					WebBudget.Logger.Info("Запуск ОДБЦ:"+ex.Message);
					this.SaveDS1(dd,i,cCommands[i].Replace(" Y null"," Currency null"));

					break;
				}
			}
			}
			if(oc.State==ConnectionState.Open)
			{
				oc.Close();
			}
		}
		}


		#region Web Form Designer generated code
		/// <summary>
		/// Builds the designer components before base.OnInit raises the Init event.
		/// </summary>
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
			this.oc1e = new System.Data.Odbc.OdbcConnection();
			this.oc1e.ConnectionString = "CollatingSequence=ASCII;"+
				"PageTimeout=5;UserCommitSync=Yes;MaxScanRows=8;DefaultDir=D:\\\\WORK"+
"\\\\WEB\\\\DKS_WEB\\\\DBF;"+
"DRIVER=Driver do Microsoft dBase (*.dbf);UID=admin;UserCommitSync=Yes;"+
"Threads=3;Statistics=0;SafeTransactions=0;PageTimeout=5;MaxScanRows=8;"+
"MaxBufferSize=2048;FIL=dBase 5.0;DriverId=533;Deleted=0;" 
				+ String.Format("DefaultDir={0}",this.pathDbf)
				+ String.Format("DBQ={0}",this.pathDbf)
				+ "CollatingSequence=ASCII;"
				+ "DriverId=533;DBQ=D:\\WORK\\WEB\\DKS_WEB\\DBF;"
				+ "Deleted=0;Statistics=0;FIL=dBase 5.0;UID=admin;"
				+ "Driver={Driver do Microsoft dBase (*.dbf)};"
				+ "MaxBufferSize=2048;Threads=3;SafeTransactions=0";
				
		}
		
		#endregion
    }
}
