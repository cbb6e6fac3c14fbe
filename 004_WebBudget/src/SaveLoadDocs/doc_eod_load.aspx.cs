/*
 * Accepts an uploaded package file and turns its contents into SQL work for the next page.
 * UploadFile saves the file under a per-session temporary folder and sets the name, type and
 * format fields that every later step reads. Names whose three-character extension starts with PP,
 * PF, RP, BR, LB or BO are pipe-delimited text: GenerateInsertScripts, and only then
 * GenerateCreateScriptsMF, build insert, create and post-processing scripts, which are cached
 * under one GUID before a redirect to FormReceive.aspx. Other names are archives: they are
 * extracted with arj32, DBF headers are patched and records recoded, the tables are read through
 * the Visual FoxPro OLE DB provider, and table layouts are picked from Settings/Config.xml.
 * GenerateScripts then creates matching temporary tables on one SQL connection, fills them, caches
 * that connection and transfers to doceodcontrol.aspx.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.OleDb;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using WebBudget;

namespace SaveLoadDocs
{
	/// <summary>
	/// Сводная страница для работы с пакетами из программы ekis_AU
	/// </summary>
	public class doc_eod_load : System.Web.UI.Page
	{
		/// <summary>
		/// File input posted with the form; UploadFile treats a missing control or a null
		/// PostedFile as "nothing to process".
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputFile UploadedFile;
		protected System.Web.UI.WebControls.RequiredFieldValidator ReqValid;
		protected System.Web.UI.HtmlControls.HtmlForm Save;
		protected System.Web.UI.WebControls.Label lbInfo;
		protected System.Web.UI.WebControls.Button btnSave;

		/// <summary>
		/// GUID created in Page_Load for each request; it suffixes the cache keys and is passed to
		/// the next page as packageID or rn.
		/// </summary>
		private string m_randomNumber;
		/// <summary>
		/// m_fileName is the bare uploaded name, m_dirName its text before the first dot and also
		/// the subfolder name, m_tempFolder the per-session upload root, and m_uploadedFileName the
		/// full path of the saved upload.
		/// </summary>
		protected string m_fileName, m_dirName, m_tempFolder, m_uploadedFileName;
		/// <summary>
		/// True for the pipe-delimited text formats, which btnSave_Click handles without
		/// extraction.
		/// </summary>
		protected bool m_isMF;
		/// <summary>
		/// Format version read from the text header in GenerateInsertScripts; it chooses the insert
		/// column lists there and the division by 100 in GenerateCreateScriptsMF, so the insert
		/// step has to run first.
		/// </summary>
		protected int m_verMF;
		/// <summary>
		/// m_documentType is "PP", "BR" or "BO" for text packages; m_protocolNum starts as
		/// m_dirName and is cut to two characters in GenerateDBFDataSet when its seventh character
		/// is a digit.
		/// </summary>
		protected string m_documentType, m_documentCode, m_protocolNum;
		/// <summary>
		/// Num attribute of the Doc node chosen from Config.xml, cached as "eodsampleData" for the
		/// next page.
		/// </summary>
		protected int sampleData;

		/// <summary>
		/// One entry per Table node selected from Config.xml, in node order; entries skipped in
		/// GenerateDBFDataSet keep their default values.
		/// </summary>
		protected HTables[] HedTables;
		/// <summary>
		/// Used as a set: keys are upper-cased base names of the extracted .dbf files, and every
		/// value is true.
		/// </summary>
		protected Hashtable foxTableNames;


		/// <summary>
		/// Column layout read from Config.xml; type already holds SQL type text, and name is used
		/// with "_" inserted at index 1 when the temporary table is created.
		/// </summary>
		[Serializable]
		protected struct HColumns
		{
			public int order;
			/// <summary>
			/// SQL type built in GenerateDBFDataSet, e.g. "[character]" with length "20" becomes
			/// "varchar(20)".
			/// </summary>
			public string type;
			public string length;
			public string desc;
			public string name;
		}
		[Serializable]
		protected struct HTables
		{
			public string name;
			public string new_name;
			public string desc;
			public string dict;
			public HColumns[] columns;
		}

		/// <summary>
		/// Обработчик события загрузки страницы
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Отключаем какое-либо кэширование для этой страницы.
			Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// Получаем код документа
			m_documentCode = Request["documentCode"];

			// Определяем пути до папок
			m_tempFolder = String.Format(@"{0}\eod\{1}\upload",
				WebBudget.PathProvider.TempFolder, Session.SessionID);

			// Генерируем случайный идентификатор
			// В дальнейшем он будет использоваться как идентификатор области,
			// в которую будет помещен пакет
			m_randomNumber = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Обработчик нажатия на кнопку "Cохранить"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			// Загружаем файл на сервер
			if (!UploadFile()) { return; }

			// МФ - имеет другой формат. Обрабатываем отдельно
			if (m_isMF)
			{
				// Коллекции для добавляемых строк
				StringCollection insertScripts, createScripts, additionalScripts;

				// Filled by the two generator calls below and then placed in the cache, where the
				// next page finds them by key.
				insertScripts = new StringCollection();
				createScripts = new StringCollection();
				additionalScripts = new StringCollection();

				// Генерируем строки вставки
				GenerateInsertScripts(insertScripts);
				// Генерируем строки создания временных таблиц и
				// строки, после выполнения которых, будет производиться конвертация
				GenerateCreateScriptsMF(createScripts, additionalScripts);

				//бросим скрипты в кэш
				WebBudget.WBCache.Set(insertScripts, "i"+m_randomNumber);
				// The "i", "c" and "a" prefixes keep the insert, create and additional scripts
				// apart under the one GUID passed as packageID.
				WebBudget.WBCache.Set(createScripts, "c"+m_randomNumber);
				WebBudget.WBCache.Set(additionalScripts, "a"+m_randomNumber);

				// перейти на страницу помещения содержимого пакета в соответствующую область
				Response.Redirect("FormReceive.aspx?packageID=" + m_randomNumber + 
					"&documentCode=" + m_documentCode);
				// Ends the text-package path so that the extraction steps below run only for
				// archives.
				return;
			}

			// Распаковываем архив
			ExtractArchive();

			// Получаем список распакованных файлов и меняем их
			// кодировку если необходимо
			string[] extractedFiles = GetExtractedFilesAndChangeEncoding();

			// Создаем данные из файлов 
			DataSet fromDBF = GenerateDBFDataSet(extractedFiles);
			// GenerateDBFDataSet returns null when no table was loaded or the file name is of an
			// unsupported kind; only the second case puts a message in lbInfo.
			if (fromDBF == null) { return; }

			// Генерируем вставки
			GenerateScripts(fromDBF);
		}

		/// <summary>
		/// Stores the upload as m_tempFolder\m_dirName\m_fileName and sets the naming and type
		/// fields; returns false with a message in lbInfo when there is no file or the folder or
		/// file cannot be written.
		/// </summary>
		private bool UploadFile()
		{
			// загружаем файл на сервер
			if (this.UploadedFile == null || UploadedFile.PostedFile == null)
			{
				lbInfo.Text = "Не удалось обработать файл";
				return false;
			}

			HttpPostedFile uploadedFile = this.UploadedFile.PostedFile;

			// для IE имя файла передается вместе с полным путем
			// для остальных - только имя файла
			Regex r = new Regex(@"\\|/");
			// Splits on either separator and keeps the last piece, so "C:\in\0001234.PP1" and
			// "0001234.PP1" both give "0001234.PP1".
			string[] list = r.Split(uploadedFile.FileName);
			m_fileName = list[list.GetUpperBound(0)];

			// оставляем только имя файла
			m_dirName = m_fileName.Substring(0, m_fileName.IndexOf("."));
			// A name with no dot makes IndexOf return -1 and Substring throw; for "0001234.PP1"
			// the folder and protocol name become "0001234".
			m_protocolNum = m_dirName;

			// Takes the two characters before the last one: for "0001234.PP1" (length 11) this is
			// Substring(8, 2) = "PP". Names shorter than three characters make Substring throw.
			switch (m_fileName.Substring(m_fileName.Length - 3, 2).ToUpper())
			{
				case "PP":
				case "PF":
				case "RP":
					m_isMF = true;
					m_documentType = "PP";
					break;
				case "BR":
				case "LB":
					m_isMF = true;
					m_documentType = "BR";
					break;
				case "BO":
					m_isMF = true;
					m_documentType = "BO";
					break;
				default:
					m_isMF = false;
					break;
			}

			// Узнаем имя полученного архива
			string tempFolder = String.Format(@"{0}\{1}", m_tempFolder, m_dirName);
			// The saved file sits inside the folder it names, which is also where arj32 extracts
			// and where the DBF files are looked up.
			m_uploadedFileName = String.Format(@"{0}\{1}\{2}", m_tempFolder, m_dirName, m_fileName);

			// если папка уже сущетсвует, то удаляем ее
			if (Directory.Exists(tempFolder))
			{
				// A folder left by an earlier upload with the same base name in this session is
				// removed, so only the new package's files are found later.
				try
				{
					Directory.Delete(tempFolder, true);
				}
				catch (Exception ex)
				{
					WebBudget.Logger.Error(String.Format("Ошибка при удалении папки [{0}]", tempFolder), ex);
					lbInfo.Text = String.Format("Не удалось обработать файл [{0}]", ex.Message);
					return false;
				}
			}

			// сохраняем файл
			try
			{
				// CreateDirectory also creates the session folder and its eod parent if they are
				// missing.
				Directory.CreateDirectory(tempFolder);
				UploadedFile.PostedFile.SaveAs(m_uploadedFileName);
			}
			catch (Exception ex)
			{
				WebBudget.Logger.Error(String.Format("Ошибка при попытке сохранить файл [{0}]", m_uploadedFileName), ex);
				lbInfo.Text = String.Format("Не удалось обработать файл [{0}]", ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Распаковка архива.
		/// </summary>
		private void ExtractArchive()
		{
			// Runs arj32 synchronously in the package folder; only a failure to start the process
			// raises the wrapped exception, and the tool's exit code is not read.
			WebBudget.Logger.Info("Распаковка архива.");
			Process startProcess = new Process();
			try
			{
				startProcess.StartInfo.FileName = "arj32";
				// For dir "0001234" and file "0001234.ARJ" this gives e -y "T\0001234\0001234.ARJ"
				// "T\0001234\\"; under the usual Windows argument rules the doubled backslash
				// keeps the closing quote from being taken as escaped.
				string sParam = string.Format(@"e -y ""{0}\{1}\{2}"" ""{0}\{1}\\""", m_tempFolder, m_dirName, m_fileName);
				startProcess.StartInfo.Arguments = sParam;
				WebBudget.Logger.Info(String.Format("Параметры распаковки посылки [{0}]", sParam));
				startProcess.Start();
				// Waiting here ensures the extracted .dbf files exist before
				// GetExtractedFilesAndChangeEncoding lists them.
				startProcess.WaitForExit();
				startProcess.Close();
			}
			catch (Exception ex)
			{
				WebBudget.Logger.Error( String.Format("Ошибка при распаковке архива [{0}]", ex.Message), ex);
				throw new Exception("Ошибка при распаковке архива.", ex);
			}
			WebBudget.Logger.Info("Распаковка архива закончена.");
		}

		/// <summary>
		/// Генерация вставок для МФ-документов
		/// </summary>
		/// <param name="insertScripts">Указатель на коллекцию вставок</param>
		private void GenerateInsertScripts(StringCollection insertScripts)
		{
			// Reads the uploaded text file itself, not extracted content, decoding it as
			// windows-1251.
			using(StreamReader sr = new StreamReader(m_uploadedFileName, System.Text.Encoding.GetEncoding("windows-1251")))
			{
				if (m_documentType == "PP")
				{
					//в случае платежки переносы строк внутри записи удаляются
					string sLines = sr.ReadToEnd();
					// Rejoins records split across lines: line breaks directly before "PP" (which
					// covers both PP| and PPST|) are kept and all others removed, so
					// "PP|1|a\r\nb|\r\nPPST|..." becomes "PP|1|ab|\r\nPPST|...".
					sLines = sLines.Replace("\r\nPP", "#PP#");
					sLines = sLines.Replace("\r\n", "");
					sLines = sLines.Replace("#PP#", "\r\nPP");
					StringReader sLinesReaded = new StringReader(sLines);

					// The first line is the header; "|2005.08|" gives version 8, "|2005.12|" or
					// "|2007.07|" gives 12, "MFRF|2005.01" gives 1, "MFRF|2005.02" gives 2,
					// anything else gives 6. An empty file leaves line null and IndexOf throws.
					string line=sLinesReaded.ReadLine();
					//HEAD|2005.08|Код организации|пакет №|пакет (кол-во|сумма) пп|сумма пп|Пустая строка
					//HEAD|2005.12|Код организации|пакет №|пакет (кол-во|сумма) пп|сумма пп|ло (кол|сумма)|пл (кол|сумма)|Пустая строка

					if(line.IndexOf("|2005.08|")!=-1)
					{
						m_verMF = 8;
					}
					else if(line.IndexOf("|2005.12|")!=-1 || line.IndexOf("|2007.07|")!=-1)
					{
						m_verMF = 12;
					}
					else if(line.IndexOf("MFRF|2005.01")!=-1)
					{
						m_verMF = 1;
					}
					else if(line.IndexOf("MFRF|2005.02")!=-1)
					{
						m_verMF = 2;
					}
					else
					{
						// все ошибки приводим к версии по умолчанию
						m_verMF = 6;
					}
					// CounterPP numbers PP records from 1 and becomes their link; each PPST row
					// gets its own number as link and the current CounterPP as link_up, tying it
					// to the latest PP above it.
					int CounterPP = 0;
					int CounterPPST = 0;

					while((line=sLinesReaded.ReadLine())!=null)
					{
						line=line.Trim();
						// Drops one character that follows the last "|": "PP|1|2|x" (length 8,
						// last "|" at 6) becomes "PP|1|2|", while a line already ending in "|" is
						// unchanged.
						if(line.Length == line.LastIndexOf("|")+2)
						{
							line = line.Substring(0, line.LastIndexOf("|") + 1);
						}

						// платёжное поручение
						if(line.StartsWith("PP|"))
						{
							CounterPP++;
							line=line.Replace("PP|","");
							// Removes the trailing "|" so that Split yields no empty last field:
							// "1|2|" becomes "1|2" and then ["1", "2"].
							line=line.Remove(line.Length-1,1);
							
							// Field i fills the (i+1)-th column after link in the insert list, so
							// the number of fields has to match that list; version 12 expects one
							// more field for NAME_BUDG.
							string[] strParams = line.Split('|');

							//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_PP_AND_PPST
							
							StringBuilder strParamString = new StringBuilder();

							// в зависимости от версии вставляем разный набор полей
							switch (m_verMF)
							{
								case 1:
								case 2:
								case 6:
								case 8:
									// Produces "insert #PP (...) select N" with N the record
									// number; the loop below appends the field values after it.
									strParamString.AppendFormat(
										"insert #PP (link, NUM_PP, DATE_PP, VID_PL, SUM_PP, INN_PAY,"
										+" KPP_PAY, KOD_BP_PAY, NAME_BP_PAY, NAME_PAY, NUM_LS_PAY,"
										+" KOD_TOFK_PAY, INN_OK_PAY, NM_OK_PAY, RS_PAY, BIK_PAY,"
										+" BANK_PAY, FILIAL_PAY, KS_PAY, INN_RCP, KPP_RCP, NAME_RCP,"
										+" INN_OK_RCP, NM_OK_RCP, RS_RCP, LS_RCP, BIK_RCP,"
										+" BANK_RCP, FILIAL_RCP, KS_RCP, TIME_PAY, ORDER_PAY, PURPOSE,"
										+" PRINT_KPP, PAYSTATUS, KBKD, PAYOKATO, OSNPLAT, NAL_PER,"
										+" N_DOK,D_DOK, TYPE_PL) select "+CounterPP);
									break;
								case 12:
									strParamString.AppendFormat(
										"insert #PP (link, NUM_PP, DATE_PP, VID_PL, SUM_PP, INN_PAY,"
										+" KPP_PAY, KOD_BP_PAY, NAME_BP_PAY, NAME_PAY, NUM_LS_PAY,"
										+" KOD_TOFK_PAY, INN_OK_PAY, NM_OK_PAY, RS_PAY, BIK_PAY,"
										+" BANK_PAY, FILIAL_PAY, KS_PAY, INN_RCP, KPP_RCP, NAME_RCP,"
										+" INN_OK_RCP, NM_OK_RCP, RS_RCP, LS_RCP, BIK_RCP,"
										+" BANK_RCP, FILIAL_RCP, KS_RCP, TIME_PAY, ORDER_PAY, PURPOSE,"
										+" PRINT_KPP, PAYSTATUS, KBKD, PAYOKATO, OSNPLAT, NAL_PER,"
										+" N_DOK,D_DOK, TYPE_PL, NAME_BUDG) select "+CounterPP);
									break;
								case 7:
									break;
							}

							// Each field is trimmed; an empty one becomes null, otherwise it is
							// quoted with inner quotes doubled, so " a'b " becomes 'a''b'.
							for(int i=0;i<strParams.Length;i++)
							{
								strParamString.AppendFormat(", {0}", 
									strParams[i].ToString().Trim()==""?
									"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
							}

							insertScripts.Add(strParamString.ToString());
							
							// если есть КБК
							if(UserID.Current.KBKEnabled)
							{
								ParsePackage PP = new ParsePackage();
								// Разбор КБК
								string strReplaceKBK = PP.RazborKBKnew(strParams[31],CounterPP);
								if(!Utils.IsStringEmpty(strReplaceKBK))
								{
									insertScripts.Add(strReplaceKBK);
								}
							}
						}
						if(line.StartsWith("PPST|"))
						{
							// PPST lines are handled like PP lines but go to #PPST with link and
							// link_up prefixed.
							CounterPPST++;
							line=line.Replace("PPST|","");
							line=line.Remove(line.Length-1,1);
							
							string[] strParams = line.Split('|');

							//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_PP_AND_PPST

							StringBuilder strParamString = new StringBuilder();
							
							// в зависимости от версии вставляем разный набор полей
							switch (m_verMF)
							{
								// Column lists differ by version: 2 lacks KOD_FP, 8 adds KKIVNF,
								// KKIVF and KDOH, and 12 drops KOD_FP and FOND_P while adding
								// ADD_KLASS, KOD_FIN and REZERV.
								case 1:
									strParamString.AppendFormat(
										"insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID,"
										+" KOD_FP, E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P)"
										+" select {0}, {1}", CounterPPST, CounterPP);
									break;
								case 2:
									strParamString.AppendFormat(
										"insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID,"
										+" E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P)"
										+" select {0}, {1}", CounterPPST, CounterPP);
									break;
								case 6:
									strParamString.AppendFormat(
										"insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID,"
										+" KOD_FP, E_KLASS, NUM_BO, MON_FIN, SUM_STR, FOND_P)"
										+" select {0}, {1}", CounterPPST, CounterPP);
									break;
								case 8:
									strParamString.AppendFormat(
										"insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID,"
										+" KOD_FP, E_KLASS, KKIVNF, KKIVF, KDOH,"
										+" NUM_BO, MON_FIN, SUM_STR, FOND_P)"
										+" select {0}, {1}", CounterPPST, CounterPP);
									break;
								case 12:
									strParamString.AppendFormat(
										"insert #PPST (link, link_up, GLAVA, RAZDEL, STATIA, VID,"
										+" E_KLASS, KKIVNF, KKIVF, KDOH, ADD_KLASS, KOD_FIN,"
										+" NUM_BO, MON_FIN, SUM_STR, REZERV)"
										+" select {0}, {1}", CounterPPST, CounterPP);
									break;
								case 7:
									break;
							}

							for(int i=0;i<strParams.Length;i++)
							{
								strParamString.AppendFormat(", {0}", 
									strParams[i].ToString().Trim()==""?
									"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
							}
							
							insertScripts.Add(strParamString.ToString());
						}
					}
				}
				else if (m_documentType == "BR")
				{
					string sLines = sr.ReadToEnd();
					// Same rejoining as for PP, but line breaks are kept before "FROM", "TO" and
					// "RL" (the last also covering RLO and RLST).
					sLines = sLines.Replace("\r\nFROM", "#FROM#");
					sLines = sLines.Replace("\r\nTO", "#TO#");
					sLines = sLines.Replace("\r\nRL", "#RL#");
					sLines = sLines.Replace("\r\n", "");
					sLines = sLines.Replace("#FROM#", "\r\nFROM");
					sLines = sLines.Replace("#TO#", "\r\nTO");
					sLines = sLines.Replace("#RL#", "\r\nRL");
					StringReader sLinesReaded = new StringReader(sLines);

					// The header is read but both branches below set version 2, so every BR file
					// uses the 2006.02 column lists.
					string line=sLinesReaded.ReadLine();

					//HEAD|2006.02|Код организации|пакет №|пакет (кол-во|сумма) пп|сумма пп|Пустая строка

					if(line.IndexOf("|2006.02|")!=-1)
					{
						m_verMF = 2;
					}
					else
					{
						// все ошибки приводим к версии 2006.02
						m_verMF = 2;
					}
					// RL records are numbered from 1; RLO and RLST rows use their own counters as
					// link and the current CounterRL as link_up.
					int CounterRL = 0;
					int CounterRLO = 0;
					int CounterRLST = 0;

					while((line=sLinesReaded.ReadLine())!=null)
					{
						// Sender and recipient lines are skipped without producing any script; the
						// check runs before trimming.
						if (!line.StartsWith("FROM|") && !line.StartsWith("TO|"))
						{
							line=line.Trim();
							if(line.Length == line.LastIndexOf("|")+2)
							{
								line = line.Substring(0, line.LastIndexOf("|") + 1);
							}


							// документ
							if(line.StartsWith("RL|"))
							{
								CounterRL++;
								line=line.Replace("RL|","");
								line=line.Remove(line.Length-1,1);
							
								string[] strParams = line.Split('|');

								//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_RL_RLO_RLST

								StringBuilder strParamString = new StringBuilder();
							
								// в зависимости от версии вставляем разный набор полей
								switch (m_verMF)
								{
									case 2:
										strParamString.AppendFormat(
											"insert #RL (link, PERIOD, TYPE_RL, VID_RL, NUMBER, DATE,"
											+" DATE_EXEC, KOD_RBS, NAME_RBS, ACC_NUM, ACC_SEND, KOD_BP,"
											+" NAME_BP, ACC_RCP, IST, YEAR_GOD, PRIM)"
											+" select {0}", CounterRL);
										break;
								}

								for(int i=0;i<strParams.Length;i++)
								{
									strParamString.AppendFormat(", {0}", 
										strParams[i].ToString().Trim()==""?
										"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
								}
							
								insertScripts.Add(strParamString.ToString());
							}
							if(line.StartsWith("RLO|"))
							{
								CounterRLO++;
								line=line.Replace("RLO|","");
								line=line.Remove(line.Length-1,1);
							
								string[] strParams = line.Split('|');

								//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_RL_RLO_RLST
							
								StringBuilder strParamString = new StringBuilder();

								// в зависимости от версии вставляем разный набор полей
								switch (m_verMF)
								{
									case 2:
										// The leading line break only separates statements
										// visually when the scripts are joined and does not change
										// the SQL.
										strParamString.AppendFormat(
											"\r\n insert #RLO (link, link_up, NOM_OSNOV, DATE_OSNOV,"
											+" OSNOV) select {0}, {1}", CounterRLO, CounterRL);
										break;
								}

								for(int i=0;i<strParams.Length;i++)
								{
									strParamString.AppendFormat(", {0}", 
										strParams[i].ToString().Trim()==""?
										"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
								}

								insertScripts.Add(strParamString.ToString());
							}
							if(line.StartsWith("RLST|"))
							{
								CounterRLST++;
								line=line.Replace("RLST|","");
								line=line.Remove(line.Length-1,1);
							
								string[] strParams = line.Split('|');

								//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_RL_RLO_RLST

								StringBuilder strParamString = new StringBuilder();

								// в зависимости от версии вставляем разный набор полей
								switch (m_verMF)
								{
									case 2:
										strParamString.AppendFormat(
											"\r\n insert #RLST (link, link_up, GLAVA, RAZDEL, STATIA,"
											+" VID, E_KLASS, KKIVNF, KKIVF, KOD_DOH, ADD_KLASS,"
											+" SUM1, SUM2, SUM3, SUM4, SUM5, SUM6, SUM7, SUM8, SUM9,"
											+" SUM10, SUM11, SUM12, PRIM_STR) select {0}, {1}", CounterRLST, CounterRL);
										break;
								}

								for(int i=0;i<strParams.Length;i++)
								{
									strParamString.AppendFormat(", {0}", 
										strParams[i].ToString().Trim()==""?
										"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
								}
							
								insertScripts.Add(strParamString.ToString());
							}
						}
					}
				}
				else if (m_documentType == "BO")
				{
					// Keeps line breaks before "FROM", "TO" and "BO" (also covering BOST) and
					// joins all other lines.
					string sLines = sr.ReadToEnd();
					sLines = sLines.Replace("\r\nFROM", "#FROM#");
					sLines = sLines.Replace("\r\nTO", "#TO#");
					sLines = sLines.Replace("\r\nBO", "#BO#");
					sLines = sLines.Replace("\r\n", "");
					sLines = sLines.Replace("#FROM#", "\r\nFROM");
					sLines = sLines.Replace("#TO#", "\r\nTO");
					sLines = sLines.Replace("#BO#", "\r\nBO");
					StringReader sLinesReaded = new StringReader(sLines);

					string line=sLinesReaded.ReadLine();
					if(line.IndexOf("|2006.02|")!=-1)
					{
						m_verMF = 2;
					}
					else
					{
						// все ошибки приводим к версии 2006.02
						m_verMF = 2;
					}
					// BO records are numbered from 1; each BOST row takes the current CounterBO as
					// link_up.
					int CounterBO = 0;
					int CounterBOST = 0;

					while((line=sLinesReaded.ReadLine())!=null)
					{
						if (!line.StartsWith("FROM|") && !line.StartsWith("TO|"))
						{
							line=line.Trim();
							if(line.Length == line.LastIndexOf("|")+2)
							{
								line = line.Substring(0, line.LastIndexOf("|") + 1);
							}


							// бюджетное обязательство
							if(line.StartsWith("BO|"))
							{
								CounterBO++;
								line=line.Replace("BO|","");
								line=line.Remove(line.Length-1,1);
							
								string[] strParams = line.Split('|');

								//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_BO_BOST
							
								StringBuilder strParamString = new StringBuilder();

								// в зависимости от версии вставляем разный набор полей
								switch (m_verMF)
								{
									case 2:
										strParamString.AppendFormat(
											"\r\n insert #BO (link, TYPE_BO, NUM_REG, DATE_REG, NUM_REG_NEW,"
											+" DATE_REG_NEW, ACTIVE, NUM_CONTR, DATE_BEGIN, DATE_END,"
											+" KOD_PL, NAME_PL, ACC_NUM, ACC_SEND, KOD_POL, NAME_POL,"
											+" INN_POL, CONTENT, CONDITIONS, YEAR_GOD, YEAR_GOD_NEW)"
											+" select {0}", CounterBO);
										break;
								}

								for(int i=0;i<strParams.Length;i++)
								{
									strParamString.AppendFormat(", {0}", 
										strParams[i].ToString().Trim()==""?
										"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
								}

								insertScripts.Add(strParamString.ToString());
							}
							if(line.StartsWith("BOST|"))
							{
								CounterBOST++;
								line=line.Replace("BOST|","");
								line=line.Remove(line.Length-1,1);
							
								string[] strParams = line.Split('|');

								//аналогичная STORED PROCEDURE WEB_EOD_EXPORT_BO_BOST
							
								StringBuilder strParamString = new StringBuilder();
							
								// в зависимости от версии вставляем разный набор полей
								switch (m_verMF)
								{
									case 2:
										strParamString.AppendFormat(
											"\r\n insert #BOST (link, link_up, GLAVA, RAZDEL, STATIA,"
											+" VID, E_KLASS, ADD_KLASS, NUM_BO, DATE_BO, NUM_BO_NEW,"
											+" SUM1, SUM2, SUM3, SUM4, SUM5, SUM6, SUM7, SUM8,"
											+" SUM9, SUM10, SUM11, SUM12)"
											+" select {0}, {1}", CounterBOST, CounterBO);
										break;
								}

								for(int i=0;i<strParams.Length;i++)
								{
									strParamString.AppendFormat(", {0}", 
										strParams[i].ToString().Trim()==""?
										"null":"'"+strParams[i].ToString().Trim().Replace("'", "''")+"'");
								}
							
								insertScripts.Add(strParamString.ToString());
							}
						}
					}
				}
				sr.Close();
			}
		}

		/// <summary>
		/// Получаем список распакованных файлов и меняем их
		/// кодировку если необходимо.
		/// </summary>
		/// <returns>Список файлов</returns>
		private string[] GetExtractedFilesAndChangeEncoding()
		{
			// Rewrites every extracted .dbf into a "...dbftmp" copy whose header code-page byte is
			// forced to 201 and, if it was anything else, whose record bytes are recoded from
			// cp866 to windows-1251; a second pass then replaces the originals and records the
			// table names.
			WebBudget.Logger.Info("Получаем список распакованных файлов и меняем их кодировку если необходимо.");

			// Получаем список распакованных файлов
			// используем полный путь, для точности
			string sPath = String.Format(@"{0}\{1}\", m_tempFolder, m_dirName);
			// Only files with the .dbf extension directly in the package folder are processed and
			// later loaded.
			string[] extractedFiles = Directory.GetFiles(sPath, "*.dbf");
			WebBudget.Logger.Info(String.Format(@"Папка с файлами [{0}]", sPath));
			
			// Перебираем распакованные файлы и, если это нужно, меняем их кодировку
			// первоначальные файлы удаляем, а новые переименовываем.
			bool allRight = true;
			foreach(string fullFileName in extractedFiles)
			{
				allRight = true;
				if (File.Exists(fullFileName))
				{
					// CreateNew throws if a "...dbftmp" file is already present.
					using (FileStream fs = File.Open(fullFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite),
									 newfs = File.Open(fullFileName + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite) )
					{
						// The first block of a DBF file carries the header size (bytes 8-9) and
						// record size (bytes 10-11), both little-endian, and the code-page byte at
						// offset 29.
						Byte[] file = new Byte[32];
						fs.Read(file, 0, 31);
						// E.g. bytes 8 = 65 and 9 = 1 give 65 + 256 = 321, so hlen = 289 bytes
						// still to copy after the first block.
						int hlen  = Convert.ToInt32(file[8] + 256 * file[9]) - 32;
						int reclen = Convert.ToInt32(file[10] + 256 * file[11]);
						// A file not marked 201 is treated as cp866 text: the mark is changed and
						// allRight makes the record loop recode every block.
						if (file[29] != 201)
						{
							allRight = false;
							file[29] = 201;
						}
						newfs.Write(file,0,31);
						file = new Byte[hlen + 1];
						fs.Read(file, 0, hlen);
						newfs.Write(file,0,hlen);
						file = new Byte[reclen + 1];
				        
						int nReallyRead;
						// Copies the data in record-sized blocks; conversion keeps the byte count
						// because both code pages are single-byte, and ASCII digits and letters
						// keep their values, so numeric fields are unaffected.
						while ((nReallyRead = fs.Read(file, 0, reclen)) > 0)
						{
							if (!allRight)
							{
								file = Encoding.GetEncoding("windows-1251").GetBytes( Encoding.GetEncoding("cp866").GetChars(file, 0, reclen), 0, reclen);
							}
							newfs.Write(file, 0, nReallyRead);
						}

						newfs.Close();
						fs.Close();
					}
				}
			}

			// Built in the second pass; GenerateDBFDataSet uses these names to select Config.xml
			// tables by @Name.
			foxTableNames = new Hashtable();
			foreach(string fullFileName in extractedFiles)
			{
				string tmp = fullFileName;
				tmp = tmp.Substring(tmp.LastIndexOf(@"\") + 1);
				tmp = tmp.Substring(0, tmp.IndexOf("."));
				// Base name without extension, upper-cased, e.g. "C:\t\0001234\pp.dbf" gives "PP".
				foxTableNames.Add(tmp.ToUpper(), true);

				// The converted copy takes the original path, so later steps read only recoded
				// files.
				File.Delete(fullFileName);
				File.Move(fullFileName + "tmp", fullFileName);
				File.Delete(fullFileName + "tmp");
			}
			WebBudget.Logger.Info("Получение списка файлов и их перекодировка закончена.");
			// The returned paths were listed before the swap and now name the converted files.
			return extractedFiles;
		}

		/// <summary>
		/// Creates one SQL temporary table per HedTables entry and reads its empty schema into a
		/// DataSet on the same connection, copies the DBF rows into it, inserts them through a
		/// command builder, caches the connection and settings, and transfers to
		/// doceodcontrol.aspx.
		/// </summary>
		private bool GenerateScripts(DataSet datasetFromDBF)
		{
			StringCollection scripts = new StringCollection();
			StringCollection scripts2 = new StringCollection();
			//data set with created template
			using(SqlConnection conn = SqlCommon.NewSqlConnection())
			{
				SqlCommand command = new SqlCommand();
				SqlCommand command2 = new SqlCommand();

				SqlDataAdapter adapter = new SqlDataAdapter();

				command.Connection = conn;
				command2.Connection = conn;

				string[] strSelects = new string[HedTables.Length];
				DataSet builededSchema = new DataSet();
				for(int i=0; i<HedTables.Length; i++)
				{
					// E.g. name "[#PP]" with column "[KOD]" of type varchar(10) gives "create
					// table [#PP] ([_KOD] varchar(10))" once the trailing ", " is trimmed below.
					string strNewQuery = String.Format("create table {0} (", HedTables[i].name);

					foreach(HColumns column in HedTables[i].columns)
					{
						strNewQuery += String.Format("{0} {1}, ", column.name.Insert(1,"_"), column.type);
					}
					string strQuery = strNewQuery.TrimEnd(' ');
					strNewQuery = strQuery.TrimEnd(',') + ")";
					command.CommandText = strNewQuery;
					command.ExecuteNonQuery();
					// scripts and scripts2 record the statements run here; they are not passed on
					// from this method.
					scripts.Add(strNewQuery);
					{
						string strSelectScript = String.Format("select * from {0}", HedTables[i].name);
						scripts2.Add(strSelectScript);
						command2.CommandText = strSelectScript;
						strSelects[i] = strSelectScript;
						adapter.SelectCommand = command2;
						// Filling from the new, empty table adds a DataTable named like the SQL
						// table with its columns and no rows; with distinct names, table i of
						// builededSchema lines up with strSelects[i].
						adapter.Fill(builededSchema, HedTables[i].name);
					}
				}
				// Rows copied here are in the Added state, so Update below turns each into an
				// INSERT.
				CopyDataFromFoxToBuilded(builededSchema, datasetFromDBF);
				{
					// The builder follows the adapter's current SelectCommand; RefreshSchema after
					// changing the select text makes it derive the INSERT for that table instead
					// of the previous one.
					SqlCommandBuilder bulider = new SqlCommandBuilder(adapter);
					for(int i=0; i<builededSchema.Tables.Count; i++)
					{
						command2.CommandText = strSelects[i];
						adapter.SelectCommand = command2;
						bulider.RefreshSchema();
						adapter.Update(builededSchema, builededSchema.Tables[i].TableName.ToString());
					}

					// Marks all rows unchanged after they have been sent to the server.
					builededSchema.AcceptChanges();

					// The connection holding the temporary tables, mode 0, the protocol number and
					// the procedure name "web_eod_load" are left in the cache for the target page.
					WebBudget.WBCache.Set(conn, "eodconn");
					WebBudget.WBCache.Set(0, "eodnMode");
					WebBudget.WBCache.Set(sampleData, "eodsampleData");
					WebBudget.WBCache.Set("web_eod_load", "ProcName");

					// The target page receives the request GUID as rn.
					Server.Transfer("doceodcontrol.aspx?rn=" + m_randomNumber);
				}
			}
			return true;
		}

		/// <summary>
		/// For each target table, strips "#", "[" and "]" from its name to find the DBF table
		/// ("[#PP]" becomes "PP") and copies every row, moving source column X into target column
		/// "_X"; source columns with no target are ignored and unmatched target columns stay empty.
		/// </summary>
		private static void CopyDataFromFoxToBuilded(DataSet buildedSchema, DataSet datasetFromDBF)
		{
			foreach(DataTable table in  buildedSchema.Tables)
			{
				string strName = table.TableName.ToString().Replace("#","").Replace("[","").Replace("]","");
				if(datasetFromDBF.Tables[strName] != null)
				{
					foreach(DataRow tableRow in datasetFromDBF.Tables[strName].Rows)
					{
						DataRow row = table.NewRow();
						foreach(DataColumn column in datasetFromDBF.Tables[strName].Columns)
						{
							string strColName = String.Format("_{0}",column.ColumnName);
							if(table.Columns.Contains(strColName))
							{
								// The source column's MaxLength is copied to the target column
								// before the value is assigned.
								table.Columns[strColName].MaxLength = datasetFromDBF.Tables[strName].Columns[column.ColumnName].MaxLength;
								row[strColName] = tableRow[column.ColumnName];	
							}
						}
						table.Rows.Add(row);
					}
				}
			}

		}

		/// <summary>
		/// Генерация строк для создания временных таблиц и
		/// строки, после выполнения которых, будет производиться конвертация
		/// для МФ-документов
		/// </summary>
		/// <param name="createScripts">Указатель на коллекцию строк создания 
		/// временных таблиц</param>
		/// <param name="additionalScripts">Указатель на коллекцию
		/// дополнительных строк</param>
		private void GenerateCreateScriptsMF(
			StringCollection createScripts,
			StringCollection additionalScripts)
		{
			// в зависимости от типа, генерируем разный набор скриптов
			if (m_documentType == "PP")
			{
				// Создаем скрипт создания временных таблиц
				createScripts.Add("create table #PP (link int, NUM_PP varchar(100), DATE_PP varchar(100), VID_PL varchar(10), SUM_PP decimal(17, 2), INN_PAY varchar(120), KPP_PAY varchar(90), KOD_BP_PAY varchar(50), NAME_BP_PAY varchar(612), NAME_PAY varchar(260), NUM_LS_PAY varchar(110), KOD_TOFK_PAY varchar(40), INN_OK_PAY varchar(120), NM_OK_PAY varchar(220), RS_PAY varchar(200), BIK_PAY varchar(90), BANK_PAY varchar(100), FILIAL_PAY varchar(100), KS_PAY varchar(100), INN_RCP varchar(120), KPP_RCP varchar(90), NAME_RCP varchar(260), INN_OK_RCP varchar(120), NM_OK_RCP varchar(220), RS_RCP varchar(100), LS_RCP varchar(110), BIK_RCP varchar(90), BANK_RCP varchar(100), FILIAL_RCP varchar(100), KS_RCP varchar(100), TIME_PAY varchar(100), ORDER_PAY varchar(10), PURPOSE varchar(800), PRINT_KPP varchar(10), PAYSTATUS varchar(20), KBKD varchar(100), PAYOKATO varchar(110), OSNPLAT varchar(20), NAL_PER varchar(100), N_DOK varchar(100), D_DOK varchar(100), TYPE_PL varchar(20), NAME_BUDG varchar(255))");
				// #PPST, like #PP above, carries the union of the columns used by all
				// version-specific insert lists, so the insert of any detected version fits.
				createScripts.Add("create table #PPST (link int, link_up int, GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), KOD_FP varchar(30), E_KLASS varchar(30), KKIVNF varchar(50), KKIVF varchar(50), KDOH varchar(50), ADD_KLASS varchar(50), KOD_FIN varchar(10), NUM_BO varchar(50), MON_FIN varchar(20), SUM_STR decimal(17, 2), FOND_P varchar(100), REZERV varchar(100))");
				
				// для МФ с2005.08 (электр) и 2005.12 надо сумму разделить на 100
				if (m_verMF == 8 ||
					m_verMF == 12)
				{
					// Text versions 8 and 12 carry amounts in hundredths; after loading, 12345
					// becomes 123.45 in both tables.
					additionalScripts.Add(
						"update #PP set SUM_PP = SUM_PP / 100 update #PPST set SUM_STR = SUM_STR / 100");
				}
			}
			// The #RL, #RLO and #RLST columns match the version 2 insert lists built for BR files.
			if (m_documentType == "BR")
			{
				// Создаем скрипт создания временных таблиц
				createScripts.Add("create table #RL (link int, PERIOD varchar(1), TYPE_RL varchar(1), VID_RL varchar(1), NUMBER varchar(15), DATE varchar(10), DATE_EXEC varchar(10), KOD_RBS varchar(5), NAME_RBS varchar(512), ACC_NUM varchar(20), ACC_SEND varchar(20), KOD_BP varchar(5), NAME_BP varchar(512), ACC_RCP varchaR(20), IST varchar(20), YEAR_GOD decimal(15,2), PRIM varchar(512))");
				createScripts.Add("create table #RLO (link int, link_up int, NOM_OSNOV varchar(10), DATE_OSNOV varchar(10), OSNOV varchar(512))");
				createScripts.Add("create table #RLST (link int, link_up int, GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), E_KLASS varchar(30), KKIVNF varchar(50), KKIVF varchar(50), KOD_DOH varchar(50), ADD_KLASS varchar(50), SUM1 decimal(15, 2), SUM2 decimal(15, 2), SUM3 decimal(15, 2), SUM4 decimal(15, 2), SUM5 decimal(15, 2), SUM6 decimal(15, 2), SUM7 decimal(15, 2), SUM8 decimal(15, 2), SUM9 decimal(15, 2), SUM10 decimal(15, 2), SUM11 decimal(15, 2), SUM12 decimal(15, 2), PRIM_STR varchar(255))");
			}
			// The #BO and #BOST columns match the version 2 insert lists built for BO files.
			if (m_documentType == "BO")
			{
				// Создаем скрипт создания временных таблиц
				createScripts.Add("create table #BO (link int, TYPE_BO varchar(1), NUM_REG varchar(7), DATE_REG varchar(10), NUM_REG_NEW varchar(7), DATE_REG_NEW varchar(10), ACTIVE varchar(1), NUM_CONTR varchar(15), DATE_BEGIN varchar(10), DATE_END varchar(10), KOD_PL varchar(5), NAME_PL varchar(512), ACC_NUM varchar(20), ACC_SEND varchar(20), KOD_POL varchar(5), NAME_POL varchar(512), INN_POL varchar(12), CONTENT varchar(230), CONDITIONS varchar(230), YEAR_GOD decimal(15, 2), YEAR_GOD_NEW decimal(15, 2))");
				createScripts.Add("create table #BOST (link int, link_up int, GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), E_KLASS varchar(30), ADD_KLASS varchar(50), NUM_BO varchar(15), DATE_BO varchar(10), NUM_BO_NEW varchar(15), SUM1 decimal(15, 2), SUM2 decimal(15, 2), SUM3 decimal(15, 2), SUM4 decimal(15, 2), SUM5 decimal(15, 2), SUM6 decimal(15, 2), SUM7 decimal(15, 2), SUM8 decimal(15, 2), SUM9 decimal(15, 2), SUM10 decimal(15, 2), SUM11 decimal(15, 2), SUM12 decimal(15, 2))");
			}
		}

		/// <summary>
		/// Loads every extracted DBF into a DataSet, reads the Spr to Cursor mapping from table
		/// C_SYNDBF, picks the Doc node in Config.xml from the file name, and fills HedTables and
		/// sampleData with the matching table layouts; returns null when nothing was loaded or the
		/// name is of an unsupported kind.
		/// </summary>
		private DataSet GenerateDBFDataSet(string[] extractedFiles)
		{
			WebBudget.Logger.Info("Создание DATASET из файлов.");

			//data set with load data
			DataSet datasetFox = new DataSet();

			// прежде всего, надо проверить можно ли работать
			// с кодировкой RUSSIAN.  
			string sConnectionString;
			// The data source is the package folder, so each .dbf in it can be queried by base
			// name as a free table.
			sConnectionString = String.Format(@"Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0}\{1};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", m_tempFolder, m_dirName);

			using (OleDbConnection connectionFox = new OleDbConnection(sConnectionString))
			{
				// Opening and closing with MACHINE collation first means a provider or folder
				// failure throws before the RUSSIAN connection is used.
				connectionFox.Open();
				connectionFox.Close();
			}

			// если по фиг, то грузим 2 раз
			sConnectionString = String.Format(@"Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0}\{1};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", m_tempFolder, m_dirName);

			using (OleDbConnection connectionFox = new OleDbConnection(sConnectionString))
			{
				OleDbCommand commandFox = new OleDbCommand();
				OleDbDataAdapter adapterFox = new OleDbDataAdapter();

				connectionFox.Open();
				// создаем команду, открывающую курсор с кодировкой RUSSIAN
				OleDbCommand commandSetRussianCollate = 
					new OleDbCommand 
					{
						Connection = connectionFox,
						CommandText = WebBudget.UserID.ConnStartSQL
					};
				// The startup command from UserID.ConnStartSQL runs on this connection before any
				// select.
				commandSetRussianCollate.ExecuteNonQuery();
				
				commandFox.Connection = connectionFox;

				foreach(string fullFileName in extractedFiles)
				{
					string fileName = fullFileName.Substring(fullFileName.LastIndexOf(@"\")+1);
					fileName = fileName.Substring(0,fileName.IndexOf("."));
					// Each file is queried by its base name, and the resulting DataSet table takes
					// that name in its original case.
					commandFox.CommandText = string.Format("select * from {0}",fileName);
					adapterFox.SelectCommand = commandFox;
					adapterFox.Fill(datasetFox,fileName);
				}

				// An empty package folder ends here with null and no message.
				if (datasetFox.Tables.Count == 0)
				{
					return null;
				}

				connectionFox.Close();
			}
			Hashtable mapFox = new Hashtable();
			// The package must contain C_SYNDBF; without it the indexer returns null and this line
			// throws. Keys are upper-cased, and a repeated Spr keeps its last Cursor.
			for(int i=0;i<datasetFox.Tables["C_SYNDBF"].Rows.Count;i++)
			{
				string key = datasetFox.Tables["C_SYNDBF"].Rows[i]["Spr"].ToString().Trim();
				string value = datasetFox.Tables["C_SYNDBF"].Rows[i]["Cursor"].ToString().Trim();
				mapFox[key.ToUpper()] = value;
			}

			//загружаем шаблон
			XmlDocument schemaXml = new XmlDocument();
			// MapPath resolves the settings file relative to this page's folder.
			schemaXml.Load(Server.MapPath("Settings/Config.xml"));

			XmlNode DBnode;
			// по номеру протокола
			if (Char.IsNumber(m_protocolNum, 6))
			{
				m_protocolNum = m_protocolNum.Substring(3,2);
				DBnode = schemaXml.SelectSingleNode(String.Format("Documents/Doc[Protocols/Protocol/@Num='{0}']", m_protocolNum));
			}
			else
			{
				// Seventh character R, L or B selects Doc 1, P selects Doc 2, D selects Doc 3,
				// e.g. "00012AR" gives Doc 1; any other letter sets a message and returns null.
				string occurrences = "RLB";
				char[] delimiters = occurrences.ToCharArray();
				if (m_protocolNum.Substring(6, 1).ToUpper().IndexOfAny(delimiters, 0, 1) > -1)
				{
					DBnode = schemaXml.SelectSingleNode(String.Format("Documents/Doc[@Num='{0}']", 1));
				}
				else if (m_protocolNum.Substring(6, 1).ToUpper() == "P")
				{
					DBnode = schemaXml.SelectSingleNode(String.Format("Documents/Doc[@Num='{0}']", 2));
				}
				else if (m_protocolNum.Substring(6, 1).ToUpper() == "D")
				{
					DBnode = schemaXml.SelectSingleNode(String.Format("Documents/Doc[@Num='{0}']", 3));
				}
				else
				{
					lbInfo.Text = "не поддерживаемый формат документа";
					return null;
				}
			}

			if (DBnode == null)
			{
				throw new Exception(String.Format("Не найден протокол: <b>{0}</b> в файле конфигурации Config.xml", m_protocolNum));
			}
			
			//узнаем какой протокол
			sampleData = Convert.ToInt16(DBnode.SelectSingleNode("./@Num").Value.ToString());

			// Builds an XPath predicate matching Table nodes whose @Dict is a C_SYNDBF key or
			// whose @Name is "[NAME]" for an extracted table; names containing "C_SYNC" are left
			// out of the @Name part.
			IDictionaryEnumerator en = mapFox.GetEnumerator();
			string whereClause = "";
			bool first = true;
			while(en.MoveNext())
			{
				if(first)
				{
					first = false;
					whereClause += String.Format("@Dict = '{0}'", en.Key);
				}
				whereClause += String.Format(" or @Dict = '{0}'", en.Key);
			}

			en=foxTableNames.GetEnumerator();
			while(en.MoveNext())
			{
				if(en.Key.ToString().IndexOf("C_SYNC") < 0)
				{
					whereClause += String.Format(" or @Name = '[{0}]'", en.Key);
				}
			}

			XmlNodeList DBTables = DBnode.SelectNodes(String.Format("Tables/Table[{0}]", whereClause));

			// Если не выбрались таблицы, которые необходимы для работы, 
			// то прервать дальнейшую обработку.
			if (DBTables == null)
			{
				throw new Exception("Не найден раздел с описанием таблиц");
			}

			// One slot per selected node, filled in node order.
			HedTables = new HTables[DBTables.Count];

			for(int nTableNumber = 0; nTableNumber < DBTables.Count; nTableNumber++)
			{
				if(DBTables[nTableNumber].SelectSingleNode("@Dict") != null)
				{
					// Hashtable lookup is case-sensitive and keys were upper-cased, so an @Dict
					// value that is not in upper case is skipped and its slot keeps default
					// values.
					if(!mapFox.Contains(DBTables[nTableNumber].SelectSingleNode("@Dict").Value))
					{
						continue;
					}
					// Dictionary tables are named after their Cursor value, with "]" doubled for
					// bracket quoting, e.g. cursor "SPR" gives "[#SPR]".
					HedTables[nTableNumber].name = String.Format("[#{0}]", ((string)mapFox[DBTables[nTableNumber].SelectSingleNode("@Dict").Value]).Replace("]", "]]"));
				}
				else
				{
					// Inserting "#" at index 1 turns "[PP]" into "[#PP]", a local temporary table
					// name.
					HedTables[nTableNumber].name = DBTables[nTableNumber].SelectSingleNode("@Name").Value.Insert(1,"#");
				}
				HedTables[nTableNumber].desc = DBTables[nTableNumber].SelectSingleNode("@Desc").Value;
				HedTables[nTableNumber].dict = (DBTables[nTableNumber].SelectSingleNode("@Dict") == null?"": DBTables[nTableNumber].SelectSingleNode("@Dict").Value);
					
				XmlNodeList DBColumns = DBTables[nTableNumber].SelectNodes("Column");
				HedTables[nTableNumber].columns = new HColumns[DBColumns.Count];
				for(int nColumnNumber = 0; nColumnNumber < DBColumns.Count; nColumnNumber++)
				{
					HedTables[nTableNumber].columns[nColumnNumber].order = Convert.ToInt16(DBColumns[nColumnNumber].SelectSingleNode("@Order").Value);

					string type = DBColumns[nColumnNumber].SelectSingleNode("@Type").Value.ToLower();
					string length = DBColumns[nColumnNumber].SelectSingleNode("@Length").Value;
					// Types are compared lower-cased with their brackets; length is inserted as
					// written, e.g. "10" gives numeric(10), and an unknown type goes into the
					// create statement as the text "[unknown type = ...]".
					switch(type)
					{
						case "[character]":
							type = String.Format("varchar({0})", length);
							break;
						case "[numeric]":
							type = String.Format("numeric({0})", length);
							break;
						case "[integer]":
							type = "int";
							break;
						case "[date]":
							type = "datetime";
							break;
						case "[logical]":
							type = "bit";
							break;
						default:
							type = String.Format("[unknown type = {0}]", type);
							break;
					}

					HedTables[nTableNumber].columns[nColumnNumber].type = type;

					HedTables[nTableNumber].columns[nColumnNumber].desc = DBColumns[nColumnNumber].SelectSingleNode("@Desc").Value;
					HedTables[nTableNumber].columns[nColumnNumber].name = DBColumns[nColumnNumber].SelectSingleNode("@Name").Value;
				}
			}
			return datasetFox;
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent has an empty body, so this override adds nothing before
			// base.OnInit raises the Init event.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

	}
}
