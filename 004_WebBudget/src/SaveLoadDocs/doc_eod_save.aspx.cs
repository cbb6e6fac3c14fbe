/*
 * Exports the documents named by the stLink query list for the document code in stDocument, and
 * prepares signing in the browser, choosing its path from the nMode query value. Modes 1 and 2 run
 * Initialize and then RequestData, write the returned rows into FoxPro tables, print an HTML
 * registry and pack everything with arj32. Mode 1 then offers the archive for download; mode 2
 * emits script that passes it to the XCrypt ActiveX control. Mode 3 writes one text file per
 * document and posts the signatures back; mode 6 deletes signatures; modes 4, 5 and the rest build
 * text packages in formTextFile. The helpers share this page's fields, so Page_Load must set the
 * paths, Mode and AlgoCrypt before calling them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Xml;
using System.Xml.Xsl;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Diagnostics;
using WebBudget;


namespace SaveLoadDocs
{
	/// <summary>
	/// Summary description for doc_eod_save.
	/// </summary>
	public class doc_eod_save : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		#region HelpVariables

		/// <summary>
		/// Holds the SQL results. In modes 1 and 2, table 0 lists the names of the tables that
		/// follow it; signDocList and DeleteEDS replace it with their own result.
		/// </summary>
		protected DataSet DS = new DataSet();
		/// <summary>
		/// Receives the FoxPro tables read back through OLE DB. Its tables are added in HedTables
		/// order, and writing them back depends on that order.
		/// </summary>
		protected DataSet DSF = new DataSet();
		/// <summary>
		/// Holds Settings/Config.xml once Initialize has run; xmlDoc points at the matched Doc node
		/// inside it.
		/// </summary>
		protected XmlDocument xmlConfig = new XmlDocument();
		/// <summary>
		/// Describes one table from Config.xml. The name goes into "create table" exactly as
		/// written; with its first and last characters removed it becomes the .dbf file name.
		/// </summary>
		[Serializable]
		protected struct HTables{
			public string name;
			public string desc;
			public HColumns[] columns;
		}
		[Serializable]
		protected struct HColumns{
			public int    order;
			public string type;
			public string length;
			public string desc;
			public string name;
		}
		/// <summary>
		/// Describes one output of formTextFile. The filename and filebody come from the procedure;
		/// fullpath and url are set once the file is written or fetched. A true download flag means
		/// filebody is a key for UploadServiceWrapper rather than text to write.
		/// </summary>
		[Serializable]
		protected class GeneratedTextFiles{

			public string filename;
			public string fullpath;
			public string url;
			public string filebody;
			public bool download;
		}

		/// <summary>
		/// lbInfo takes the status text, and in signing modes client script overwrites it with the
		/// password form; lbObj carries the XCrypt OBJECT tag.
		/// </summary>
		protected System.Web.UI.WebControls.Label lbInfo;
		protected System.Web.UI.WebControls.HyperLink hlDownLoad;
		protected System.Web.UI.WebControls.Label lbObj;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// docCode comes from stDocument. fileNameDown names the working folder and the download
		/// archive, and fileNameServer names the registry and the archive meant for the server;
		/// both are set by RequestData, signDocList or formTextFile.
		/// </summary>
		protected string docCode;
		protected string docName;
		protected string outputType;
		protected string virtualPath;
		/// <summary>
		/// Per-session working folders, eod/&lt;SessionID&gt;, resolved through PathProvider on the
		/// first request only.
		/// </summary>
		protected string phisicalPath;
		protected string fileNameDown;
		protected string fileNameServer;
		protected string pathtosave;
		protected string emailserver;
		protected string fileNameDBF;
		protected XmlNode xmlDoc;
		/// <summary>
		/// Filled by Initialize, one entry per Tables/Table node, in the node order of Config.xml.
		/// </summary>
		protected HTables[] HedTables;
		/// <summary>
		/// Holds the "select * from name" text for each HedTables index, so it can be reused when
		/// DSF is written back table by table.
		/// </summary>
		private string[] foxSelTables;
		/// <summary>
		/// The nMode query value. A missing nMode converts to 0 and falls through to the text-file
		/// branch; a value that is not a number throws before the try block.
		/// </summary>
		private int Mode;
		/// <summary>
		/// Becomes "ocx/XCrypt10.cab" plus an optional "#version=..." suffix, used as the codeBase
		/// of the OBJECT tag.
		/// </summary>
		private string OCXWithVersion;

		#endregion

		#region WebConstructor

		/// <summary>
		/// Typed access to the profile and application objects, made by casting what Context holds.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get { return (ASP.global_asax)Context.ApplicationInstance; }
		}

		#endregion

		/// <summary>
		/// Name of the cab file; getFileVersion looks for a ".version" file beside it under the
		/// page's ocx folder.
		/// </summary>
		private const string OCXName="XCrypt10.cab";
		/// <summary>
		/// Signing algorithm number. It stays 1 unless modes 2, 3 or 5 read NASTR_ALGO_CRYPT. 1 and
		/// 3 sign with the key id from get_keyid, passing key type 1 or 5; 2 uses the cached
		/// signPassword with key type 0.
		/// </summary>
		private int AlgoCrypt = 1;

		/// <summary>
		/// On the first request, builds the files for the mode and registers the client script
		/// "ss", whose Execute function drives the window. On postback, caches the password and
		/// then closes the window (modes 2 and 5) or stores the signatures (mode 3).
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Turns off caching, so each time the window opens it builds new files and script and
			// does not replay an earlier page.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Mode =  Convert.ToInt16(Request.QueryString["nMode"]);
			try
			{
				if (!IsPostBack)
				{
					// These paths exist only on the first request. The postback branch does not
					// use them; the mode 3 postback writes to the SIGN folder instead.
					virtualPath		= PathProvider.Current.MapUserVirtual(string.Format("eod/{0}", Session.SessionID));
					phisicalPath	= PathProvider.Current.MapUserPhisical(string.Format(@"eod\{0}", Session.SessionID));

					// Server.MapPath("") resolves to the page's own folder. getFileVersion returns
					// "" when no version file can be read, which leaves a bare codeBase.
					var ocxVersion = getFileVersion(string.Format(@"{0}/ocx/{1}", Server.MapPath(""), OCXName));

					OCXWithVersion = string.Format("ocx/{0}{1}", OCXName, ocxVersion);

					// Only the signing modes read the algorithm. Modes 1, 4 and 6 keep the default
					// 1, and so does any other mode that reaches the text-file branch.
					if (Mode==2 || Mode==3 || Mode==5 )
						AlgoCrypt = get_algo_crypt();
					// Mode 3 returns here after signDocList has registered its script; its
					// signatures come back in the postback branch below.
					if (Mode==3)
					{
						Directory.CreateDirectory(phisicalPath);
						signDocList();
						return;
					}
					// Mode 4 only produces downloadable text files. formTextFile(true) registers
					// an empty Execute itself, so no signing script is added.
					if (Mode==4){
						Directory.CreateDirectory(phisicalPath);
						formTextFile(true);
						return;
					}
					// Mode 6 writes its report straight to the response and ends it inside
					// DeleteEDS.
					if (Mode == 6)
					{
						DeleteEDS();
						return;
					}

					// Stays null on the DBF/archive path. Further down, null selects the registry
					// window and a single ExecuteURL on the archive; a list selects one ExecuteURL
					// per generated file.
					List<GeneratedTextFiles> generatedTextFiles = null;
					if (Mode==1 || Mode==2)
					{
						// Initialize must run before RequestData, because RequestData sends xmlDoc
						// with the Links element that Initialize added. A failure in either step
						// adds a tag to HelpLink and rethrows.
						try{
							Initialize(); //инициализация настроек
						}catch(Exception ex){
							ex.HelpLink = ex.HelpLink+"<br>ERROR: Initialize: "+ex.Message;
							throw ex;
						}
						try{
							RequestData();//запрос данных в Config vs SQLproc
						}catch(Exception ex){
							ex.HelpLink = ex.HelpLink+"<br>ERROR: SQL: "+ex.Message;
							throw ex;
						}
						// The folder phisicalPath/fileNameDown is used as the data source of the
						// Visual FoxPro OLE DB provider. The tables created below become .dbf
						// files in it, and later the registry HTML and the archive are written
						// there as well.
						Directory.CreateDirectory(phisicalPath+"/"+fileNameDown);
						OleDbConnection sqlConn = new OleDbConnection("Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source="+phisicalPath+"/"+fileNameDown+";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False");
						sqlConn.Open();
						sqlConn.Close();
						// The connection is opened and closed once with the MACHINE collating
						// sequence, then reopened with RUSSIAN before the tables are created.
						sqlConn.ConnectionString = "Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source="+phisicalPath+"/"+fileNameDown+";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False";
						OleDbCommand myCmd   = new OleDbCommand();
						OleDbCommand myCmdS1 = new OleDbCommand();
						OleDbCommand myCmdS2 = new OleDbCommand();
						OleDbDataAdapter MyAda = new OleDbDataAdapter();
						sqlConn.Open();
						myCmd.Connection      = sqlConn;
						myCmdS1.Connection    = sqlConn;
						myCmdS2.Connection    = sqlConn;
						// AddWithKey lets Fill bring in the column schema, such as MaxLength and
						// keys, even though every new table is empty.
						MyAda.MissingSchemaAction = MissingSchemaAction.AddWithKey;

						// For each table, builds and runs a create statement, then fills DSF with
						// the empty result to get its schema. For example, columns A of type C and
						// length 10 and B of type N and length 5 give "create table T (A C(10), B
						// N(5))".
						foxSelTables = new string[HedTables.Length];
						for(int t = 0; t < HedTables.Length; t++){
							string SQLdropTable = "create table "+HedTables[t].name+" (";
							for(int i = 0; i < HedTables[t].columns.Length; i++)
							{
								if (i!=0)
									SQLdropTable += ", ";

								SQLdropTable += HedTables[t].columns[i].name+" "+HedTables[t].columns[i].type+"("+HedTables[t].columns[i].length+")";
							}
							SQLdropTable += ")";
							myCmdS1.CommandText = SQLdropTable;
							myCmdS1.ExecuteNonQuery();
							// The text is stored in foxSelTables[t] so the same select can drive
							// the command builder when DSF table t is saved.
							string cmdText = String.Format("select * from {0}",HedTables[t].name);
							myCmdS2.CommandText = cmdText;
							MyAda.SelectCommand = myCmdS2;
							foxSelTables[t] = cmdText;
							MyAda.Fill(DSF, HedTables[t].name);
						}
						sqlConn.Close();
						// Row k of DS table 0 names DS.Tables[k+1]; renaming them lets the copy
						// below match result tables to DBF tables by name. For example, rows "T1"
						// and "T2" rename tables 1 and 2. A rename that throws, for example when
						// there are fewer tables than rows or a name repeats, is logged and
						// skipped.
						int c=1; // счетчик
						foreach(DataRow DSRow in DS.Tables[0].Rows){
							try{
								DS.Tables[c].TableName = DSRow[0].ToString();
							}catch(Exception ex){
								Logger.Error(ex.ToString());
							}
							c++;
						}

						// Copies rows only for DBF tables that have a result table of the same
						// name; any other DBF table stays empty. Columns are matched by position,
						// so the procedure must return them in the order Config.xml lists them.
						// MaxLength is copied from the SQL column before each value is set.
						for(int f = 0; f < DSF.Tables.Count; f++){
							string key = DSF.Tables[f].TableName;
							if (DS.Tables[key] != null){
								foreach(DataRow DSRow in DS.Tables[key].Rows){
									DataRow DSRowNew = DSF.Tables[f].NewRow();
									for(int r=0;r<DS.Tables[key].Columns.Count;r++){
										//  делаем длину полей для dbf как у поля в таблице
										DSF.Tables[f].Columns[r].MaxLength = DS.Tables[key].Columns[r].MaxLength;
										DSRowNew[r]= DSRow[r];
									}
									DSF.Tables[f].Rows.Add(DSRowNew);
								}
							}
						}
						{
							// For each table, the select text and RefreshSchema make the command
							// builder produce insert commands for that table alone before Update
							// writes its new rows to the .dbf.
							OleDbCommandBuilder cb = new OleDbCommandBuilder(MyAda);
							for(int k = 0; k < DSF.Tables.Count; k++)
							{
								myCmdS2.CommandText = foxSelTables[k];
								MyAda.SelectCommand = myCmdS2;
								cb.RefreshSchema();
								MyAda.Update(DSF,DSF.Tables[k].TableName);
							}
							DSF.AcceptChanges();
							sqlConn.Close();

							// Rewrites each .dbf through a "tmp" copy in 1000-byte chunks. Only
							// the first chunk is changed: its byte at index 29 is set to 0xC9, and
							// every other byte is copied as read. CreateNew throws if a tmp file
							// from an earlier run is still there.
							for(int i = 0; i < HedTables.Length; i++){
								fileNameDBF = phisicalPath+"/"+fileNameDown+"/"+HedTables[i].name.Substring(1,HedTables[i].name.Length-2)+".dbf";
								if( File.Exists(fileNameDBF) ){
									FileStream fileFoxPro = File.Open(fileNameDBF, FileMode.Open,FileAccess.ReadWrite, FileShare.ReadWrite);
									FileStream fileFoxProTMP = File.Open(fileNameDBF+"tmp", FileMode.CreateNew,FileAccess.ReadWrite, FileShare.ReadWrite);
									byte[] array = new byte[1001];
									bool first = true;
									int CountBytes;
									while((CountBytes = fileFoxPro.Read(array,0,1000))>0){
										if (first){
											array[29] = 0xC9;
											first = false;
										}
										fileFoxProTMP.Write(array,0,CountBytes);
									}
									fileFoxProTMP.Close();
									fileFoxPro.Close();
								}
							}
							// Puts the patched copy in place of the original. The last Delete
							// targets a path that Move has already emptied, and File.Delete does
							// not throw on a missing file.
							for(int i = 0; i < HedTables.Length; i++){
								fileNameDBF = phisicalPath+"/"+fileNameDown+"/"+HedTables[i].name.Substring(1,HedTables[i].name.Length-2)+".dbf";
								File.Delete(fileNameDBF);
								File.Move(fileNameDBF+"tmp",fileNameDBF);
								File.Delete(fileNameDBF+"tmp");
							}

							// печать реестра и создание архива
							PrintReestr();
							// The registry HTML is written into the folder first, so arj32's "a -e
							// ... *.*" packs it together with the .dbf files. Mode 1 names the
							// archive fileNameDown.arj and mode 2 names it fileNameServer.arj.
							Process myProc = new Process();
							try
							{
								myProc.StartInfo.FileName = "arj32";
								if (Mode==1)	myProc.StartInfo.Arguments = "a -e "+phisicalPath+"/"+fileNameDown+"/"+fileNameDown+".arj "
									+phisicalPath+"/"+fileNameDown+"/*.*";
								else			myProc.StartInfo.Arguments = "a -e "+phisicalPath+"/"+fileNameDown+"/"+fileNameServer+".arj "
									+phisicalPath+"/"+fileNameDown+"/*.*";

								myProc.StartInfo.RedirectStandardOutput = true;
								myProc.StartInfo.UseShellExecute = false;
								myProc.StartInfo.CreateNoWindow = true;
								myProc.Start();

								// Standard output is read to its end before WaitForExit, so a full
								// pipe cannot stall the child process. The output is saved to a
								// log file with a GUID name in the same folder.
								string strOutput = myProc.StandardOutput.ReadToEnd();
								File.WriteAllText(phisicalPath+"/"+fileNameDown+"/"+Guid.NewGuid().ToString()+".log", strOutput);

								myProc.WaitForExit();
								myProc.Close();
							}catch(Exception ex){
								// If arj32 fails to start, the message goes to lbInfo and the page
								// goes on, still offering the archive link.
								this.lbInfo.Text = "cmd line error: "+ex.Message;
							}
						}
					}else {
						// If formTextFile returns a single entry with no url, the procedure
						// reported an error; formTextFile has already shown it and registered its
						// script, so nothing more is added.
						Directory.CreateDirectory(phisicalPath);
						generatedTextFiles = formTextFile(false);
						if (generatedTextFiles.Count == 1 && generatedTextFiles[0].url == null)
							return;
					}
					StringBuilder scriptStr = new StringBuilder();
					// Mode 1 only needs the download link, so Execute is left empty.
					if (Mode==1)
					{
                        lbInfo.Text += "Файл с документами \"" + docName + "\" сформирован.<br>";
						hlDownLoad.Text ="Скачать файл.";
						hlDownLoad.NavigateUrl=virtualPath+"/"+fileNameDown+"/"+fileNameDown+".arj";

						scriptStr.Append("<script>");
						scriptStr.Append("function Execute(){");
						scriptStr.Append("};");
						scriptStr.Append("</script>");
					}else
					{
						lbInfo.Text += "Документы подготовлены к подписыванию.<br>";

						// The signing branch covers mode 2 and every mode that reached
						// formTextFile except 4.
						lbObj.Text += string.Format("<OBJECT id=\"XCrypt\" style='DISPLAY: none' codeBase='{0}' height='32' width='32' classid='CLSID:CF36DAF3-5B42-4BC0-8F1B-43AA7060802D'></OBJECT>", this.OCXWithVersion);

						scriptStr.Append("<script>");
						scriptStr.Append("function Execute(){ ");
						scriptStr.Append("document.title.innerHTML=\"Подписывание выделенных документов\";\n");
						// A registry page exists only on the archive path. It opens in a new
						// window so the user can see what is being signed.
						if (generatedTextFiles == null)
						{
							string registry=virtualPath+"/"+fileNameDown+"/"+fileNameServer+".htm";
							scriptStr.Append("var paramObj=new Object(); paramObj.registry='"+registry+"';");
							scriptStr.Append("window.open('"+registry+"', '_blank', '');");
						}
						string kID;
						int userKeyId;
						// Same mapping as in signDocList: algorithm 2 signs with the password
						// cached on an earlier postback, and the others sign with the key id from
						// the database.
						switch(AlgoCrypt)
						{
							case 1:
								kID = get_keyid();
								userKeyId = 1;
								break;
							case 2:
								kID = WBCache.Get("signPassword") as string;
								userKeyId = 0;
								break;
							case 3:
								kID = get_keyid();
								userKeyId = 5;
								break;
							default:
								kID = get_keyid();
								userKeyId = 1;
								break;
						}
						// The password box is filled with kID. When kID is not empty, Execute
						// calls Sign at once and the user does not have to type anything.
						scriptStr.Append("document.all['lbInfo'].innerHTML = \"Пароль: <input type='password' name='passw' id='passw' onkeypress='checkKey()' value='"+kID+"'><br>"
							+"<input type='button' name='bSign' id='bSign' value='Подписать' onclick='Sign()'><input type='button' name='bCancel' id='bCancel' value='Отменить' onclick='window.close()'><br>\"\n");
						scriptStr.Append("document.all['passw'].focus();");
						scriptStr.Append("document.all['passw'].select();");
						if (kID !="" && kID != null)
							scriptStr.Append("Sign(); ");
						scriptStr.Append("}; ");
						scriptStr.Append("function Sign(){ ");
						scriptStr.Append("var ret = 0;\n");
						// A JavaScript expression: either kID as a literal, or a read of the
						// password box at the moment Sign runs.
						string idKey = string.IsNullOrEmpty(kID) ? "document.all['passw'].value" : "'"+kID+"'";
						if (generatedTextFiles == null)
						{
							// The calls are chained on ret, so each ExecuteURL runs only while
							// every earlier call has returned 0. The form is submitted only when
							// all of them succeed; for example, if the second of three files
							// returns 1, the third is skipped and nothing is posted.
							scriptStr.AppendFormat("if (ret == 0) var ret = document.all['XCrypt'].ExecuteURL('{0}/{1}/{2}.arj', '', '{3}',{4}, {5}); ", virtualPath, fileNameDown, fileNameServer, emailserver, idKey, userKeyId);
						}
						else
						{
							foreach (GeneratedTextFiles textfile in generatedTextFiles)
							{
								// Here the e-mail address comes from get_emailserver, because
								// RequestData, which sets emailserver, does not run on this path.
								scriptStr.AppendFormat("if (ret == 0) var ret = document.all['XCrypt'].ExecuteURL('{0}', '', '{1}',{2}, {3}); ", textfile.url, get_emailserver(), idKey, userKeyId);
							}
						}
						// Submitting Form1 posts back, and the postback branch then caches the
						// password and closes the window.
						scriptStr.Append("if (ret == 0) document.Form1.submit();");
						scriptStr.Append("}; ");
						scriptStr.Append("function checkKey(){ ");
						scriptStr.Append("if (window.event.keyCode == 13){");
						scriptStr.Append("event.returnValue=false;");
						scriptStr.Append("document.all['bSign'].click();");
						scriptStr.Append("}");
						scriptStr.Append("};");
						scriptStr.Append("</script>");
					}
					RegisterStartupScript("ss",scriptStr.ToString());
				}else
				{
					// The password the user typed is cached on the first postback that finds the
					// cache empty; algorithm 2 reads it back as kID on later requests.
					object signPassword = WBCache.Get("signPassword"); //этот код должен быть IsPostBack=true
					if (Utils.IsStringEmpty(signPassword))
					{
						global::WebBudget.WBCache.Set(Request.Form["passw"], "signPassword");
					}
					// Modes 2 and 5 have nothing to store, because XCrypt has already sent the
					// files, so the reply only closes the window.
					if (Mode==2 || Mode==5)
					{
						StringBuilder scriptEndStr = new StringBuilder();
						scriptEndStr.Append("<script>");
						scriptEndStr.Append("function Execute(){ ");
						scriptEndStr.Append("window.close();");
						scriptEndStr.Append("}");
						scriptEndStr.Append("</script>");
						RegisterStartupScript("ss",scriptEndStr.ToString());
					}else if (Mode == 3)
					{
						// In mode 3, each link's signature comes from the hidden field "link<id>"
						// that signDocList's script filled. The fields are gathered into
						// <Links><Link Link=".." Signature=".."/></Links> for web_sign_DocsSign.
						docCode = Convert.ToString(Request.QueryString["stDocument"]);
						string[] Links = Request.QueryString["stLink"].Split(',');
						XmlDocument xmlTemp = new XmlDocument();
						XmlElement xmlTempLinks = xmlTemp.CreateElement("Links");
						foreach(string Link in Links){
							XmlElement xmlTempLink = xmlTemp.CreateElement("Link");
							XmlAttribute xmlTempattr = xmlTemp.CreateAttribute("Link");
							xmlTempattr.Value = Link;
							xmlTempLink.Attributes.Append(xmlTempattr);
							xmlTempattr = xmlTemp.CreateAttribute("Signature");
							xmlTempattr.Value = Request.Form["link"+Link];
							xmlTempLink.Attributes.Append(xmlTempattr);
							xmlTempLinks.AppendChild(xmlTempLink);

						}
						xmlTemp.AppendChild(xmlTempLinks);
						SqlCommand myCmd  = new SqlCommand("web_sign_DocsSign");
						myCmd.CommandType = CommandType.StoredProcedure;
						myCmd.Parameters.Add( new SqlParameter("@cDocCode", SqlDbType.VarChar,100) );
						myCmd.Parameters["@cDocCode"].Direction = ParameterDirection.Input;
						myCmd.Parameters["@cDocCode"].Value = docCode;
						myCmd.Parameters.Add( new SqlParameter("@xmlLinks", SqlDbType.Text) );
						myCmd.Parameters["@xmlLinks"].Direction = ParameterDirection.Input;
						// A declaration naming windows-1251 is put in front, because OuterXml
						// carries none.
						myCmd.Parameters["@xmlLinks"].Value = xmlTemp.OuterXml.Insert(0,"<?xml version=\"1.0\" encoding=\"windows-1251\" ?>");
						myCmd.Parameters.Add( new SqlParameter("@out", SqlDbType.VarChar,100) );
						myCmd.Parameters["@out"].Direction = ParameterDirection.Output;
						// The result tables are rendered as an HTML report. Having no table at all
						// is treated as a failure.
						DataSet DS = WebBudget.SqlCommon.ExecuteDataSet(myCmd,null);
						if ( DS.Tables.Count == 0 )
						{
							throw new Exception("Ошибка получения результатов подписи.");
						}

						string strOutput = WebBudget.HTMLReport.GetHtmlCode(DS).HTMLCode.ToString() +"<br>";
						// The match is case-sensitive, so the resize is added only when the report
						// contains "<BODY>" exactly.
						strOutput = strOutput.Replace("<BODY>","<BODY onload = 'window.resizeTo(800, 600);'>");
						string htmlFileName;
						string htmlHrefName;
						DateTime dt = DateTime.Now;
						// Ticks plus the session id give a new file name on each signing, which
						// the browser is then redirected to.
						htmlFileName = dt.Ticks.ToString()+Session.SessionID.ToString()+".htm";

						string fullFilePath = PathProvider.Current.MapUserPhisical("SIGN")+"\\"+htmlFileName;
						htmlHrefName = PathProvider.Current.MapUserVirtual("SIGN")+"/"+htmlFileName;
						File.WriteAllText(fullFilePath, strOutput, Encoding.GetEncoding(1251));
						Response.Redirect(htmlHrefName);

					}
				}

			}catch(Exception ex){
				// Every failure is logged with its exception, and the bare throw keeps the
				// original stack.
				Logger.Error(ex.ToString(), ex);
				throw;
			}
		}

		#region PrintReestr

		private void PrintReestr()
		{
			using (SqlConnection conn = SqlCommon.NewSqlConnection())
			{
				// Empty items are dropped, so "12,,15" gives 12 and 15. Each id is parsed as a
				// long, so a value that is not a number throws before any SQL runs.
				string[] links = Request.QueryString["stLink"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				string tmpTableName = "#tmpLinks";
				// Drops any #tmpLinks already on the connection before creating it, then adds one
				// insert per link in the same batch.
				var sql = String.Format(
					"if object_id( 'tempdb..{0}') is not null drop table {0} create table {0} (link int) ",
					tmpTableName
				);
				for (int x=0; x<links.Length; x++) sql+= String.Format("insert #tmpLinks (link) values({0}) ", long.Parse(links[x]));
				SqlCommand myCmd = new SqlCommand(sql, conn);
				myCmd.ExecuteNonQuery();
				SqlCommand myCmd2	= new SqlCommand();
				myCmd2.CommandText	= "web_eod_save_sample_2_repxml";
				myCmd2.Connection	= conn;
				myCmd2.CommandType	= CommandType.StoredProcedure;
				myCmd2.CommandTimeout = WebBudget.UserID.CmdTimeout;
				myCmd2.Parameters.Add( new SqlParameter("@cTableLink", SqlDbType.VarChar,100) );
				myCmd2.Parameters["@cTableLink"].Direction	= ParameterDirection.Input;
				myCmd2.Parameters["@cTableLink"].Value		= tmpTableName;


				XmlReader Reader = myCmd2.ExecuteXmlReader();

				XmlDocument Doc = new XmlDocument();
				Doc.Load(Reader);

				XslTransform xslt = new XslTransform();
				xslt.Load(Server.MapPath(@"Settings\ppregistry.xslt"));
				XsltArgumentList myXsltArg = new XsltArgumentList();
				XmlTextWriter writer;
				// The output location follows the mode. Modes 1 and 2 write inside the archive
				// folder, under fileNameDown and fileNameServer respectively. Other modes (mode 3
				// through signDocList) write fileNameServer.htm directly under phisicalPath, which
				// is the registry URL signDocList opens.
				if (Mode==1) {
					myXsltArg.AddParam("file","",fileNameDown);
					writer = new XmlTextWriter(phisicalPath+"/"+fileNameDown+"/"+fileNameDown+".htm", System.Text.Encoding.GetEncoding("windows-1251"));
				}else if (Mode==2) {
					myXsltArg.AddParam("file","",fileNameServer);
					writer = new XmlTextWriter(phisicalPath+"/"+fileNameDown+"/"+fileNameServer+".htm", System.Text.Encoding.GetEncoding("windows-1251"));
				}else {
					myXsltArg.AddParam("file","",fileNameServer);
					writer = new XmlTextWriter(phisicalPath+"/"+fileNameServer+".htm", System.Text.Encoding.GetEncoding("windows-1251"));
				}
				NewLib nl = new NewLib();
				myXsltArg.AddExtensionObject("urn:my-functions", nl);
				xslt.Transform(Doc, myXsltArg, writer, null);
				Reader.Close();
				writer.Close();
			}
		}

		#endregion

		#region "Start procedures"
		/// <summary>
		/// Finds the Doc node in Config.xml whose protocol lists the document code, takes its
		/// description, and appends a Links element with one Link per stLink value, so RequestData
		/// can send it. It then turns Tables/Table into HedTables. A missing attribute gives a null
		/// node and a NullReferenceException, which is logged and rethrown.
		/// </summary>
		protected void Initialize()
		{
			try{
				docCode		= Convert.ToString(Request.QueryString["stDocument"]);
				xmlConfig.Load(Server.MapPath(@"Settings/Config.xml"));
				// The code is quoted through xpathLiteral, so quotes in stDocument cannot break
				// the XPath expression.
				xmlDoc = xmlConfig.SelectSingleNode("Documents/Doc[Protocols/Protocol/Koddok/@Code="+xpathLiteral(docCode)+"]");
				if (xmlDoc==null)
					throw new Exception("Не найден документ: <b>"+HttpUtility.HtmlEncode(docCode)+"</b> в файле конфигурации Config.xml");
				docName	= xmlDoc.SelectSingleNode("Protocols/Protocol/Koddok[@Code="+xpathLiteral(docCode)+"]/@Desc").Value;
				XmlElement xmlTempElm = xmlConfig.CreateElement("Links");
				if (Request.QueryString["stLink"]==null)
					throw new Exception("не заданы линки документов");
				string[] Links = Request.QueryString["stLink"].Split(',');
				try{
					foreach(string Link in Links){
						XmlElement xmlTempLink = xmlConfig.CreateElement("Link");
						XmlAttribute xmlTempattr = xmlConfig.CreateAttribute("Link");
						xmlTempattr.Value = Link;
						xmlTempLink.Attributes.Append(xmlTempattr);
						xmlTempElm.AppendChild(xmlTempLink);
					}
				}catch(Exception ex){
					throw new Exception("Ошибка при получении линка <b>"+HttpUtility.HtmlEncode(Request.QueryString["stLink"])+"</b> Message: "+ex.Message);
				}
				// The Links element is added to the loaded configuration in memory only; the file
				// is never saved.
				xmlDoc.AppendChild(xmlTempElm);
				XmlNodeList xmlTables = xmlDoc.SelectNodes("Tables/Table");
				if (xmlTables == null) throw new Exception("Не найден раздел с описанием таблиц"); 
				HedTables = new HTables[xmlTables.Count];
				for(int i = 0; i<xmlTables.Count; i++){
					HedTables[i].name = xmlTables[i].SelectSingleNode("@Name").Value;
					HedTables[i].desc = xmlTables[i].SelectSingleNode("@Desc").Value;
					XmlNodeList xmlColumns = xmlTables[i].SelectNodes("Column");
					HedTables[i].columns = new HColumns[xmlColumns.Count];
					for(int j = 0; j<xmlColumns.Count; j++){
						// Convert.ToInt16 throws on an order value that is not a number or that
						// lies outside -32768..32767.
						HedTables[i].columns[j].order  = Convert.ToInt16(xmlColumns[j].SelectSingleNode("@Order").Value);
						HedTables[i].columns[j].type   = xmlColumns[j].SelectSingleNode("@Type").Value;
						HedTables[i].columns[j].length = xmlColumns[j].SelectSingleNode("@Length").Value;
						HedTables[i].columns[j].desc   = xmlColumns[j].SelectSingleNode("@Desc").Value;
						HedTables[i].columns[j].name   = xmlColumns[j].SelectSingleNode("@Name").Value;
					}
				}
			}catch(Exception ex){
				Logger.Error(ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Makes an XPath string literal for any value. "abc" becomes 'abc', and it's becomes
		/// "it's". a'b"c becomes concat('a',"'",'b"c'), because each apostrophe is cut out and
		/// rejoined as a quoted piece. Null is treated as empty.
		/// </summary>
		private static string xpathLiteral(string value)
		{
			value = value ?? "";
			if (value.IndexOf('\'') < 0) return "'" + value + "'";
			if (value.IndexOf('"') < 0) return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#endregion

		/// <summary>
		/// Runs web_eod_save with the document code and the configuration XML, keeps the returned
		/// tables in DS, and reads the file names, save path and robot e-mail from output
		/// parameters. A SqlException gets every SqlError appended to its HelpLink before it is
		/// rethrown.
		/// </summary>
		protected void RequestData()
		{
			SqlCommand myCmd;
			try{
				myCmd = new SqlCommand("web_eod_save");
				myCmd.CommandType        = CommandType.StoredProcedure;
				myCmd.Parameters.Add( new SqlParameter("@cTable", SqlDbType.VarChar,100) );
				myCmd.Parameters["@cTable"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@cTable"].Value     = "test";
				myCmd.Parameters.Add( new SqlParameter("@cDocCode", SqlDbType.VarChar,100) );
				myCmd.Parameters["@cDocCode"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@cDocCode"].Value     = docCode;
				myCmd.Parameters.Add( new SqlParameter("@xmlconfig", SqlDbType.NText) );
				myCmd.Parameters["@xmlconfig"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@xmlconfig"].Value     = xmlDoc.OuterXml.Insert(0,"<?xml version=\"1.0\" encoding=\"windows-1251\" ?>");
				myCmd.Parameters.Add( new SqlParameter("@filenameload", SqlDbType.VarChar,100) );
				myCmd.Parameters["@filenameload"].Direction = ParameterDirection.Output;
				myCmd.Parameters.Add( new SqlParameter("@filenameserver", SqlDbType.VarChar,100) );
				myCmd.Parameters["@filenameserver"].Direction = ParameterDirection.Output;
				myCmd.Parameters.Add( new SqlParameter("@pathtosave", SqlDbType.VarChar,500) );
				myCmd.Parameters["@pathtosave"].Direction = ParameterDirection.Output;
				myCmd.Parameters.Add( new SqlParameter("@emailserver", SqlDbType.VarChar,100) );
				myCmd.Parameters["@emailserver"].Direction = ParameterDirection.Output;
				DS = WebBudget.SqlCommon.ExecuteDataSet(myCmd,null);
			}catch(SqlException ex){
				string strSQLError = "";
				foreach(SqlError err in ex.Errors){
					strSQLError += string.Format("Message: {0} LineNumber: {1}  Source: {2} Procedure: {3} <br>",err.Message,err.LineNumber,err.Source,err.Procedure);
				}
				ex.HelpLink = ex.HelpLink+"<br>"+strSQLError;
				throw ex;
			}
			// A DBNull output becomes "" through ToString, so the empty checks below catch values
			// the procedure did not set.
			fileNameDown   = myCmd.Parameters["@filenameload"].Value.ToString();
			fileNameServer = myCmd.Parameters["@filenameserver"].Value.ToString();
			pathtosave     = myCmd.Parameters["@pathtosave"].Value.ToString();
			emailserver    = myCmd.Parameters["@emailserver"].Value.ToString();
			// Every mode except 1 needs the server file name, the save path and the e-mail; all
			// modes need fileNameDown, which names the working folder.
			if (Mode!=1){
				if (fileNameServer == null || fileNameServer=="")
					throw new Exception("Процедура вернула некорректное имя файла для отправки на сервер связи");
				if (pathtosave == null || pathtosave=="")
					throw new Exception("Не задана настройка \"Путь к файлам приема\"");
				if (emailserver == null || emailserver=="")
					throw new Exception("Не задана настройка \"E-Mail почтового робота\"");
			}
			if (fileNameDown==null || fileNameDown=="")
				throw new Exception("Процедура вернула некорректное имя файла для сохранения");
		}

		#region ECP sign
		/// <summary>
		/// Mode 3. SIGNGETTEXT returns one row per link, with "link" and "text" columns. Each text
		/// is written to a .dat file, and a script is built that signs the files one after another
		/// with XCrypt.CalcURL, puts each result in the hidden field "link&lt;id&gt;" and submits
		/// the form for the postback branch.
		/// </summary>
		private void signDocList() {
			docCode = Convert.ToString(Request.QueryString["stDocument"]);
			// When the document's SQL_TABLE_NAME is IMAGES, each "text" value is a key for an
			// uploaded file; that file's URL is signed and no registry is printed.
			string sqlTable = WebBudget.SqlCommon.GetUserObjectPropertyValue(docCode.ToUpper(), "SQL_TABLE_NAME").ToUpper();

			if (Request.QueryString["stLink"]==null)
				throw new Exception("не заданы линки документов");
			string links = Request.QueryString["stLink"];
			try{
				// Each query gets a new RID; ExecuteQueryWithSysLink takes the RID together with
				// the raw link list.
				Guid RID = Guid.NewGuid();
				string cmdText	= "exec dbo.SIGNGETTEXT @ObjCode='"+docCode.Replace("'", "''")+"', @RID = '"+RID+"', @Mode='SIGN', @isSlimClient=1";
				DS = WebBudget.SqlScriptUtils.ExecuteQueryWithSysLink(RID, links, cmdText);
			}catch (SqlException ex) {
				throw ex;
			}
			// The names are built from the hour, minute and second with no zero padding, so
			// 9:05:07 gives "registry957". Different times can therefore give the same name.
			fileNameDown	= WebBudget.UserID.Current.Name+DateTime.Now.Hour.ToString()+DateTime.Now.Minute.ToString()+DateTime.Now.Second.ToString();
			fileNameServer = "registry" + DateTime.Now.Hour.ToString()+DateTime.Now.Minute.ToString()+DateTime.Now.Second.ToString();
			if (sqlTable!="IMAGES")
				PrintReestr();

			StringBuilder scriptStr = new StringBuilder();
			lbInfo.Text += "Документы подготовлены к подписыванию.<br>";
			lbObj.Text += string.Format("<OBJECT id=\"XCrypt\" style='DISPLAY: none' codeBase='{0}' height='32' width='32' classid='CLSID:CF36DAF3-5B42-4BC0-8F1B-43AA7060802D'></OBJECT>", this.OCXWithVersion);
			scriptStr.Append("<script>");
			scriptStr.Append("function Execute(){ ");
			scriptStr.Append("document.title.innerHTML=\"Подписывание выделенных документов\";\n");
			string registry=virtualPath+"/"+fileNameServer+".htm";
			if (sqlTable!="IMAGES") {
				scriptStr.AppendFormat("var paramObj=new Object(); paramObj.registry='{0}';", registry);
				scriptStr.AppendFormat("window.open('{0}', '_blank', '');", registry);
			}
			string kID;
			// The algorithm number becomes the key type given to XCrypt: 1 stays 1, 2 becomes 0, 3
			// becomes 5, and anything else is treated as 1.
			int userKeyId	= AlgoCrypt;
			switch(userKeyId){
				case 1:
					kID =  get_keyid();
					userKeyId = 1;
					break;
				case 2:
					kID	= global::WebBudget.WBCache.Get("signPassword") as string;
					userKeyId = 0;
					break;
				case 3:
					kID =  get_keyid();
					userKeyId = 5;
					break;
				default:
					kID =  get_keyid();
					userKeyId = 1;
					break;
			}
			scriptStr.AppendFormat("document.all['lbInfo'].innerHTML = \"Пароль: <input type='password' name='passw' id='passw' onkeypress='checkKey()' value='{0}'><br><input type='button' name='bSign' id='bSign' value='Подписать' onclick='Sign()'><input type='button' name='bCancel' id='bCancel' value='Отменить' onclick='window.close()'><br>\";\n", kID);

			// g[r] holds the link, the text, and a new GUID-based .dat name. The file is written
			// in windows-1251 under phisicalPath, which virtualPath maps for CalcURL.
			int rowCount = DS.Tables[0].Rows.Count;
			string[][] g = new string[rowCount][];
			for (int r = 0; r < rowCount; r++) {
				g[r] = new string[3];
				g[r][0] = DS.Tables[0].Rows[r]["link"].ToString();
				g[r][1] = DS.Tables[0].Rows[r]["text"].ToString();
				g[r][2] = Guid.NewGuid().ToString() + ".dat";
				StreamWriter sw = new StreamWriter(string.Format("{0}/{1}", phisicalPath, g[r][2]), false, Encoding.GetEncoding("windows-1251"));
				sw.Write(g[r][1]);
				sw.Close();
				// One empty hidden field per link; the postback reads it back as
				// Request.Form["link<id>"].
				scriptStr.AppendFormat("document.all['lbInfo'].innerHTML += \"<input type='hidden' name='link{0}' id='link{0}' value='' style='DISPLAY: none'>\";\n", g[r][0]);
			}
			scriptStr.Append("document.all['lbInfo'].innerHTML += \"<div id=prText style='text-align:center'></div>\";\n");
			scriptStr.Append("document.all['passw'].focus();");
			scriptStr.Append("document.all['passw'].select();");
			if (!string.IsNullOrEmpty(kID))
				scriptStr.Append("Sign(); ");
			scriptStr.Append("}; ");
			// ret and uidKey are global so they survive between the Sign functions chained by
			// setTimeout. ret starts as 'gg', which marks "nothing signed yet".
			scriptStr.Append("var uidKey; ");
			scriptStr.Append("var ret; ");
			scriptStr.Append("function Sign(){ ");
			scriptStr.Append("ret = 'gg';\n");
			// An empty password box gives an empty idKey instead of undefined.
			scriptStr.AppendFormat("var idKey={0};if(!idKey)idKey='';", string.IsNullOrEmpty(kID) ? "document.all['passw'].value" : "'"+kID+"'");
			// The certificate filter OID and the key validity setting are read from the database
			// while the page is built and written into the script as literals.
			scriptStr.AppendFormat("document.all['XCrypt'].SetParams('FilterOID={0}');", dbo_get_val("NASTR_EDS_OID","CHAR_VALUE"));
			scriptStr.AppendFormat("document.all['XCrypt'].SetParams('SecretKeyValidity={0}');", dbo_get_val("NASTR_EDS_PRIVATE_KEY_VALIDITY","INT_VALUE"));
			// Key type 1 lets XCrypt choose a certificate that matches idKey; the other key types
			// use idKey directly.
			scriptStr.Append(userKeyId==1 ? "uidKey = document.all['XCrypt'].SelectCertificate(idKey);" : "uidKey = idKey;");
			// The bar grows to 200 px in equal steps; for 4 documents it shows 50, 100, 150 and
			// 200 px. With no rows, no SignN functions are made and Sign ends on the final check
			// with ret still 'gg'.
			double step = g.Length==0 ? 200 : (200.0/g.Length);
			for(int j=0; j<g.Length; j++) {
				scriptStr.AppendFormat("document.all['prText'].innerHTML = '({0} из {1})';", j+1, g.Length);
				scriptStr.Append("var pr = document.all['progressBar'];");
				scriptStr.Append("document.all['progressBarx'].style.visibility = 'visible';");
				scriptStr.AppendFormat("pr.innerHTML = \"<div style='width:{0}px; height:5px; background-color:#0000FF; visibility:visible;' align='center'/>\";", (int)((j+1)*step));
				// Ends the current function with a 100 ms timer that calls Sign<j> and opens that
				// function. Sign leads to Sign0, Sign0 to Sign1, and so on, so the page can show
				// progress between signatures.
				scriptStr.AppendFormat("setTimeout('Sign{0}()', 100)", j); scriptStr.Append("}");
				scriptStr.AppendFormat("function Sign{0}()",j); scriptStr.Append("{");
				var filename		= g[j][2];
				var filenameread	= g[j][1];
				// For IMAGES, the first file that UploadServiceWrapper returns for the key is
				// signed through its absolute URL; an empty result stops the page build.
				if (sqlTable=="IMAGES")
				{
					List<UploadFileInfo> files = UploadServiceWrapper.DownLoadingFiles(filenameread);
					if (files.Count == 0) {
						throw new Exception(String.Format("Ошибка загрузки файла [{0}]", filenameread));
					}
					Uri url = new Uri(files[0].Url);
					scriptStr.AppendFormat("if (uidKey != ''){{ ret = document.all['XCrypt'].CalcURL('{0}', uidKey, {1});\n", String.Format("{0}", url.AbsoluteUri.ToString()), userKeyId);
				}
				else scriptStr.AppendFormat("if (uidKey != ''){{ ret = document.all['XCrypt'].CalcURL('{0}/{1}', uidKey, {2});\n", virtualPath, filename, userKeyId);
				// CalcURL and the field update run only when a key was found; otherwise the field
				// stays empty and ret keeps its last value.
				scriptStr.AppendFormat("document.Form1.namedItem('link{0}').value = ret;}}\n", g[j][0]);
			}
			// This closing code goes into the last function of the chain. The window closes
			// without posting when ret is empty or still 'gg'.
			scriptStr.Append("if (ret == '' || ret == 'gg') {self.close();return false;};");
			scriptStr.Append("if (ret != '') document.Form1.submit();");
			scriptStr.Append("}; ");
			scriptStr.Append("function checkKey(){ ");
			scriptStr.Append("if (window.event.keyCode == 13){");
			scriptStr.Append("event.returnValue=false;");
			scriptStr.Append("document.all['bSign'].click();");
			scriptStr.Append("}");
			scriptStr.Append("}; ");
			scriptStr.Append("</script>");
			RegisterStartupScript("ss",scriptStr.ToString());
		}

		/// <summary>
		/// Mode 6. DOC_SIGN_DELETE runs for the links, the result is written as an HTML report
		/// resized to 800x600, and the response ends, so the rest of Page_Load does not run.
		/// </summary>
		private void DeleteEDS() {
			docCode = Convert.ToString(Request.QueryString["stDocument"]);


			if (Request.QueryString["stLink"]==null)
				throw new Exception("не заданы линки документов");
			string links = Request.QueryString["stLink"];
			try{
				Guid RID = Guid.NewGuid();
				string cmdText	= "exec dbo.DOC_SIGN_DELETE @ObjCode='"+(docCode ?? "").Replace("'", "''")+"', @RID = '"+RID+"'";
				DS = WebBudget.SqlScriptUtils.ExecuteQueryWithSysLink(RID, links, cmdText);
				Response.Write("<script>window.resizeTo(800, 600);</script>"+WebBudget.HTMLReport.GetHtmlCode(DS).HTMLCode);
				Response.End();
			}catch (SqlException ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Reads the user's key id with dbo.getUserKeyId(0); a failure gets a note added to
		/// HelpLink and is rethrown.
		/// </summary>
		private static string get_keyid()
		{
			try{
				return WebBudget.SqlCommon.ExecuteScalar("select dbo.getUserKeyId(0)");
			}catch (Exception ex) {
				ex.HelpLink += "Ошибка получения идентификатора ключа.";
				throw ex;
			}
		}

		/// <summary>
		/// Reads the robot e-mail setting NASTR_EOD_EMAIL through dbo.get_val.
		/// </summary>
		private static string get_emailserver()
		{
			try{
				return WebBudget.SqlCommon.GetScalar("select dbo.get_val('NASTR_EOD_EMAIL','CHAR_VALUE',0)");
			}catch (Exception ex) {
				ex.HelpLink += "Ошибка получения E-mail почтового робота.";
				throw ex;
			}
		}


		/// <summary>
		/// Reads any setting through dbo.get_val(obj, prop, 0); signDocList uses it for the XCrypt
		/// parameters.
		/// </summary>
		private static string dbo_get_val(string obj, string prop)
		{
			try{
				return WebBudget.SqlCommon.GetScalar("select dbo.get_val('"+obj+"','"+prop+"',0)");
			}catch (Exception ex) {
				ex.HelpLink += "Ошибка получения значения get_val("+obj+","+prop+")";
				throw ex;
			}
		}

		/// <summary>
		/// The setting holds the number before the first '#'; "3#text" gives 3. A value with no '#'
		/// makes Substring throw, and the error is rethrown with a note in HelpLink.
		/// </summary>
		private static int get_algo_crypt()
		{
			try{
				string idPublicKey = WebBudget.SqlCommon.GetScalar("select dbo.get_val('NASTR_ALGO_CRYPT','CASE_VALUE',0)") ;
				return Int32.Parse(idPublicKey.Substring(0, idPublicKey.IndexOf("#")));
			}catch (Exception ex) {
				ex.HelpLink += "Ошибка получения алгоритма подписывания.";
				throw ex;
			}
		}
		#endregion

		#region FormatText
		private List<GeneratedTextFiles> formTextFile(bool registerClientScript)
		{
			int mode = 0;

			docCode = Convert.ToString(Request.QueryString["stDocument"]);

			// Bit 0x01 of @nMode is set only for the document code DOCUMENTS_X700116; every other
			// code sends 0.
			if (Utils.IsStringsEqual(docCode, "DOCUMENTS_X700116")) mode |= 0x01;

			if (Request.QueryString["stLink"]==null)
				throw new Exception("не заданы линки документов");
			// The ids go into #ftf_docslinks through a script passed to ExecuteDataSet with the
			// command, and the procedure receives the table name in @cTable. Each id is parsed as
			// a long.
			string[] Links = Request.QueryString["stLink"].Split(new String[] {","}, StringSplitOptions.RemoveEmptyEntries);
			string otvtxt = null;
			SqlCommand myCmd  = new SqlCommand("web_eod_form_text");

			string myTableName;
			StringCollection myScriptCollection;
			DataSet DS;

			try{
				myTableName = "#ftf_docslinks";
				myScriptCollection = new StringCollection();
				myScriptCollection.Add(String.Format("create table {0} (link int)", myTableName));
				foreach (string Link in Links) {
					myScriptCollection.Add(String.Format("insert {0} (link) select {1}", myTableName, long.Parse(Link)));
				}

				myCmd.CommandType = CommandType.StoredProcedure;

				myCmd.Parameters.Add( new SqlParameter("@nMode", SqlDbType.SmallInt) );
				myCmd.Parameters["@nMode"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@nMode"].Value = mode;

				myCmd.Parameters.Add( new SqlParameter("@cDocCode", SqlDbType.VarChar, 30) );
				myCmd.Parameters["@cDocCode"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@cDocCode"].Value = docCode;


				myCmd.Parameters.Add( new SqlParameter("@cTable", SqlDbType.VarChar,100) );
				myCmd.Parameters["@cTable"].Direction = ParameterDirection.Input;
				myCmd.Parameters["@cTable"].Value = myTableName;

				myCmd.Parameters.Add( new SqlParameter("@filename", SqlDbType.VarChar,100));
				myCmd.Parameters["@filename"].Direction = ParameterDirection.Output;

				myCmd.Parameters.Add( new SqlParameter("@return", SqlDbType.Int));
				myCmd.Parameters["@return"].Direction = ParameterDirection.ReturnValue;

				DS = SqlCommon.ExecuteDataSet(myCmd, new StringCollection[] {myScriptCollection});
				if (DS.Tables.Count == 0) throw new Exception("Сервер не вернул данные");
			}catch(SqlException ex) {
				string strSQLError = "";
				foreach(SqlError err in ex.Errors) {
					strSQLError += string.Format("Message: {0} LineNumber: {1}  Source: {2} Procedure: {3} <br>",err.Message,err.LineNumber,err.Source,err.Procedure);
				}
				ex.HelpLink += String.Format("<br>formTextFile: Ошибка получения посылки. {0} - ({1}).", myCmd.CommandText, strSQLError);
				throw ex;
			}catch (Exception ex) {
				ex.HelpLink += String.Format("<br>formTextFile: Ошибка получения посылки. {0}. {1}", myCmd.CommandText, ex.Message);
				throw ex;
			}


			fileNameDown   = myCmd.Parameters["@filename"].Value.ToString();

			// The return value must be an integer. A value of 1 means the procedure reported a
			// message instead of files.
			int i = int.Parse(myCmd.Parameters["@return"].Value.ToString());
			List<GeneratedTextFiles> ret = new List<GeneratedTextFiles>();
			StringBuilder scriptStr = new StringBuilder();
			if (i==1){
				//show errors returned from procedures
				otvtxt = DS.Tables[0].Rows[0][0].ToString();
				string lbInfoResize = "<script>window.resizeTo(800,600);</script>";
				lbInfo.Text = otvtxt.ToString()+lbInfoResize;

				hlDownLoad.Text = "<input type='button' name='bOK' value='Ok' onclick='window.close();'>";
				scriptStr.Append("<script>");
				scriptStr.Append("function Execute(){ ");
				scriptStr.Append("document.all['bOK'].focus();");
				scriptStr.Append("}");
				scriptStr.Append("</script>");
				RegisterStartupScript("ss",scriptStr.ToString());

				GeneratedTextFiles textfile = new GeneratedTextFiles();
				textfile.filebody = otvtxt;
				ret.Add(textfile);
				return ret;
			}else
			{

				// передача нескольких файлов из процедуры
				if (DS.Tables[0].Columns.Contains("filename"))
				{
					// When table 0 has a "filename" column, each row is a separate file. Otherwise
					// one file named by @filename holds the text of the first row.
					foreach (DataRow textFile in DS.Tables[0].Rows)
					{
						var textfile = new GeneratedTextFiles();
						textfile.filename = textFile["filename"].ToString();
						textfile.filebody = textFile["text"].ToString();
						if (DS.Tables[0].Columns.Contains("download"))
						{
							// The download flag is read only when the column exists and the value
							// is a bool; DBNull or any other type counts as false.
							textfile.download = textFile["download"] is bool ? (bool)textFile["download"] : false;
						}
						ret.Add(textfile);
					}
				}
				else
				{
					GeneratedTextFiles textfile = new GeneratedTextFiles();
					textfile.filename = fileNameDown;
					textfile.filebody = DS.Tables[0].Rows[0]["text"].ToString();
					ret.Add(textfile);
				}


				lbInfo.Text += "Посылка сформирована.";

				foreach (GeneratedTextFiles textfile in ret)
				{
					// By default the file is written under the common unloads folder with its own
					// name, so two entries with the same name overwrite each other.
					string localsFilepath	= string.Format(@"{0}/{1}", PathProvider.Current.CommonPhisicalUnloads, textfile.filename);
					string wwwFilepath		= string.Format(@"{0}/{1}", PathProvider.Current.CommonVirtualUnloads, textfile.filename);

					// Files to download are not written here. The first file UploadServiceWrapper
					// returns for the key supplies the local path and the URL, with backslashes
					// turned into forward slashes.
					if (textfile.download)
					{
						List<UploadFileInfo> files;
						try
						{
							files = WebBudget.UploadServiceWrapper.DownLoadingFiles(textfile.filebody);
						}
						catch (Exception exc)
						{
							throw ErrorManager.ErrorAJAX(exc, "Ошибка при получении файла первички");
						}

						if (files.Count == 0) {
							throw new Exception(String.Format("Ошибка загрузки файла [{0}]", textfile.filebody));
						}
						
						localsFilepath	= files[0].FilePath;
						wwwFilepath		= files[0].Url.Replace("\\", "/");
					}
					else
					{
						StreamWriter sw = new StreamWriter(localsFilepath, false, Encoding.GetEncoding(1251));
						sw.Write(textfile.filebody);
						sw.Close();
					}

					// A new GUID keys two cache entries, "<guid>filepath" and "<guid>filename",
					// that GetFile.aspx?id=<guid> can use to serve the file.
					var fileId = System.Guid.NewGuid();
					var fileIdStr = fileId.ToString();

					WebBudget.WBCache.Set(localsFilepath, string.Format("{0}{1}", fileIdStr, "filepath"));
					WebBudget.WBCache.Set(textfile.filename, string.Format("{0}{1}", fileIdStr, "filename"));

					hlDownLoad.Text += string.Format("<a href='GetFile.aspx?id={0}'>Скачать ({1})</a><br/>", fileIdStr, textfile.filename);

					// The path and URL are set on the same objects the list holds, so the caller
					// sees them.
					textfile.fullpath		= localsFilepath;
					textfile.url			= wwwFilepath;
				}

				scriptStr.Append("<script>");
				scriptStr.Append("function Execute(){ ");
				scriptStr.Append("}");
				scriptStr.Append("</script>");
				// Page_Load passes false when it is going to register its own signing script under
				// the same key.
				if (registerClientScript) RegisterStartupScript("ss",scriptStr.ToString());

				return ret;
			}
		}

		/// <summary>
		/// Reads the first line of "&lt;path&gt;.version" and returns "#version=&lt;line&gt;". A
		/// missing or unreadable file, or an empty first line, gives "", so the codeBase has no
		/// version.
		/// </summary>
		private static string getFileVersion(string pathToFile)
		{
			var pathToFileVersion = string.Format("{0}.version", pathToFile);

			string version;
			try
			{
				StreamReader sr = new StreamReader(pathToFileVersion);
				version = sr.ReadLine();
				sr.Close();
			}
			catch (Exception)
			{
				version = null;
			}

			version = !string.IsNullOrEmpty(version) ? string.Format("#version={0}", version) : "";

			return version;
		}
		#endregion

	}
}
