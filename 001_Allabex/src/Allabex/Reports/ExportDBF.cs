/*
 * Exports every table of a report DataSet into dBase/FoxPro .dbf files inside a per-session
 * folder, then packs a spreadsheet template, macro modules, a workbook and the exported data into
 * archives. The constructor fixes all paths, a random report name and an ODBC connection string,
 * and createReport must be called afterwards to drive the whole run. In that run, createDir clears
 * the working folders and exportDataDbf turns each DataTable's columns into FoxPro create and
 * select statements, handing each table to a writer chosen by the export mode. generateIni then
 * writes a small settings file and packFiles builds the archives. The writers share pathDbf, str_c
 * and the DataSet, and after writing each one rewrites the .dbf header through a temporary file,
 * setting header byte 29 to 201. Errors are handled differently per path: some are logged only,
 * some are returned as text, and others propagate as exceptions.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

using ICSharpCode.SharpZipLib.Zip;
using WebBudget;
using ReportProject;
using Logger = ReportProject.Logger;

namespace Allabex.Reports
{
    /// <summary>
    /// One instance serves one report run. The constructor binds it to a session folder and a
    /// random report name, and createReport overwrites repmakerName, templName, templName1 and
    /// lcAddModule, so a second createReport call on the same instance starts from the changed
    /// values.
    /// </summary>
    public class ExportDBF
    {
        /// <summary>
        /// пути к папкам шаблонов
        /// </summary>
        public string pathTempl;
        /// <summary>
        /// путь для результирующего архива
        /// </summary>
        public string pathOut;
        /// <summary>
        /// путь для дбфов
        /// </summary>
        public string pathDbf;
        /// <summary>
        /// ODBC connection string built by the constructor from pathDbf and the sss.dsn file in
        /// dsnPath. SaveDS1 and SaveDS2 open their connections with it, and SaveDSMode3 saves it
        /// and puts it back around its call to SaveDS1.
        /// </summary>
        private string str_c;
        private int c_dataCount;

        private SqlConnection sc;

        /// <summary>
        /// информация об клиенте и параметрах
        /// </summary>
        private string userID;
        private string repNum; 
        private string texts; 
        private string checks; 
        private string options; 
        private string otVals;
        private string treeNames;
        private string combo; 
        private string group;
        /// <summary>
        /// DataSet passed to the constructor. createDir compares its table names with files in
        /// pathDbf, and exportDataDbf later renames its tables in place with a "c_" prefix, so
        /// createDir runs while the names are still unprefixed.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Selects the writer that exportDataDbf uses for each table. 0 runs SaveDS and falls back
        /// to SaveDS1 on an exception, 1 runs SaveDSMode1, 2 runs SaveDSMode2, 3 runs SaveDSMode3,
        /// and 4 or 5 run SaveDSMode4. Any other value matches no case, so no table is written.
        /// </summary>
        private int exportMethod = 0;

        /// <summary>
        /// Written into the INI file as cells A2 and C2, and used by createReport as the prefix
        /// when it expands lcAddModule after packing.
        /// </summary>
        public string instPath = @"c:\client";
        /// <summary>
        /// Base name of the workbook that packFiles archives. createReport replaces this default
        /// with its repmaker argument before anything else, and the value "REPMAKER_Q" (any case,
        /// trimmed) enables the export of additional tables.
        /// </summary>
        public string repmakerName = "repmaker_h";
        /// <summary>
        /// When not empty, packFiles adds this value as an extra alternative in the module pattern.
        /// createReport then rewrites it to instPath + "modules\\" + value, so the raw value is
        /// what reaches the archive step.
        /// </summary>
        public string lcAddModule = "";
        /// <summary>
        /// Drive root of the system directory plus a fixed folder. For a system directory of
        /// "C:\Windows\system32", the text up to and including the first backslash is "C:\", giving
        /// "C:\program files\common files\odbc\data sources". writeDSN, writeDSN1 and str_c all
        /// place or look for their .dsn files here.
        /// </summary>
        private string dsnPath = Environment.SystemDirectory.Substring(0, Environment.SystemDirectory.IndexOf('\\') + 1) + "program files\\common files\\odbc\\data sources";

        /// <summary>
        /// запись DSN для драйвера ODBC
        /// </summary>
        public void writeDSN()
        {
            #region запись DSN для драйвера ODBC
            // Writes the file DSN that str_c names through FILEDSN, for the dBase ODBC driver; its
            // keys repeat those in str_c, and DefaultDir and DBQ point at pathDbf. Any exception
            // is logged and swallowed, so a failed write shows up only later, when SaveDS1 opens
            // its ODBC connection.
            try
            {                
                // CreateText replaces an existing sss.dsn, so each call rewrites it with the
                // current pathDbf. SaveDS1 calls this once for every table it writes.
                FileInfo dsn = new FileInfo(dsnPath + "\\sss.dsn");
                StreamWriter sw = dsn.CreateText();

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
                sw.WriteLine(String.Format("DefaultDir={0}", pathDbf));
                sw.WriteLine(String.Format("DBQ={0}", pathDbf));
                sw.WriteLine("CollatingSequence=ASCII");

                sw.Close();
            }
            catch (Exception _exp)
            {
                string err = String.Format("Ошибка при записи DSN<br>{0}", _exp.Message);
                Logger.Error(err, _exp);
            }
            #endregion
        }

        /// <summary>
        /// запись DSN для драйвера ODBC
        /// </summary>
        public void writeDSN1()
        {
            #region запись DSN для драйвера ODBC
            // Follows the same pattern as writeDSN but writes a separate sss2.dsn describing a
            // FoxPro driver with SourceType DBF and SourceDB set to pathDbf. str_c does not refer
            // to this file, and errors are again logged only.
            try
            {                

                FileInfo dsn = new FileInfo(dsnPath + "\\sss2.dsn");
                StreamWriter sw = dsn.CreateText();

                sw.WriteLine("[ODBC]");
                sw.WriteLine("DRIVER=Microsoft FoxPro VFP Driver (*.dbf)");
                sw.WriteLine("UID=");
                sw.WriteLine("Deleted=Yes");
                sw.WriteLine("Null=Yes");
                sw.WriteLine("Collate=Machine");
                sw.WriteLine("BackgroundFetch=Yes");
                sw.WriteLine("Exclusive=No");
                sw.WriteLine("SourceType=DBF");
                sw.WriteLine(String.Format("SourceDB={0}", pathDbf));

                sw.Close();
            }
            catch (Exception _exp)
            {
                string err = String.Format("Ошибка при записи DSN<br>{0}", _exp.Message);
                Logger.Error(err, _exp);
            }
            #endregion
        }

        /// <summary>
        /// конструктор класса экспорта dbf файлов
        /// </summary>
        /// <param name="user"></param>
        /// <param name="rep"></param>
        /// <param name="checks1"></param>
        /// <param name="texts1"></param>
        /// <param name="options1"></param>
        /// <param name="ds_1"></param>
        /// <param name="path"></param>
        /// <param name="sessionID"></param>
        /// <param name="otVals1"></param>
        /// <param name="treeNames1"></param>
        /// <param name="combo1"></param>
        /// <param name="group1"></param>
        public ExportDBF(string user, string rep, string checks1, string texts1, string options1, System.Data.DataSet ds_1, string path, string sessionID, string otVals1, string treeNames1, string combo1, string group1, string mod, string tempFolder, string reportDir, string tempFolderWP,int exportMode,int cDataCount)
        {
            // The constructor only builds strings and paths; no folder, file or database is
            // touched until createReport runs.
            c_dataCount = cDataCount;
            exportMethod = exportMode;

            #region установка путей
            // tempFolder must already end with a separator, because "out\" and "DBF\" are appended
            // directly. With tempFolder "D:\tmp\" and sessionID "abc", pathOut becomes
            // "D:\tmp\out\abc\" and pathDbf becomes "D:\tmp\DBF\abc\". The value given to
            // pathTempl here is replaced by reportDir a few lines below.
            pathTempl = tempFolder + @"\new_rep\";
            pathOut = tempFolder + @"out\";
            pathDbf = tempFolder + @"DBF\";

            mode = mod;
            
            userID = user;
            repNum = rep;
            texts = texts1;
            checks = checks1;
            options = options1;
            otVals = otVals1;
            treeNames = treeNames1;
            combo = combo1;
            group = group1;
            // Built with forward slashes from path, tempFolderWP and the session id, unlike the
            // file-system paths. Inside this class it is only stored in the public field.
            pathOut1 = path + tempFolderWP + @"/OUT/" + sessionID + "/";
            pathOut = pathOut + sessionID + @"\";
            pathDbf = pathDbf + sessionID + @"\";
            // packFiles reads the template, the .bas modules and the workbook from this folder.
            pathTempl = reportDir;
            #endregion

            // A nine-digit random suffix keeps report names apart: 123456789 gives
            // "v_report123456789". This name is used for the INI file and the data archive.
            Random rnd = new Random();
            int r = rnd.Next(100000000, 999999999);
            v_reportName = "v_report" + r; 
            // установка DataSet
            ds = ds_1;

            #region установка строки подключения к базе данных dBase
            // Uses the same settings as the DSN that writeDSN writes, plus FILEDSN pointing at
            // sss.dsn. DefaultDir and DBQ both take pathDbf, so the ODBC driver creates and reads
            // tables in the session's DBF folder.
            str_c = String.Format("CollatingSequence=ASCII;PageTimeout=5;UserCommitSync=Yes;MaxScanRows=8;DefaultDir={0};FILEDSN={1};DriverId=533;DBQ={0};Deleted=0;Statistics=0;FIL=dBase 5.0;UID=admin;", pathDbf, dsnPath+@"\sss.dsn") +
                                  @"Driver={Driver do Microsoft dBase (*.dbf)};MaxBufferSize=2048;Threads=3;SafeTransactions=0";
            #endregion
        }

        /// <summary>
        /// This default is replaced in the constructor by the randomised name.
        /// </summary>
        public string v_reportName = "v_report";

        /// <summary>
        /// создание отчета
        /// </summary>
        /// <param name="cShablon"></param>
        public string createReport(string cShablon, string repmaker, string repName, DataSet addDbf, string packMethod,System.Data.DataSet dsNastr)
        {
            // Runs in a fixed order: prepare folders, export the main DataSet (a non-empty message
            // from exportDataDbf is returned at once), read c_nastr, export additional tables for
            // REPMAKER_Q, resolve the template name, write the INI, then pack. Returns "" on
            // success or a message text. Exceptions from the OLE DB calls and from most writers
            // are not caught here and reach the caller.
            string result = "";
            repmakerName = repmaker;

            // создание рабочих папок (DBF и Output)
            createDir();

            // exportDataDbf renames the tables of ds in place, so from here on the table names
            // carry the "c_" prefix.
            result = exportDataDbf(ds);
            if (result != "") return result;

            // The two strings differ only in Collating Sequence. As in every OLE DB writer below,
            // the connection is opened and closed once with MACHINE before being switched to
            // RUSSIAN for the real work.
            string strs = @"Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False";
            string strs1 = @"Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False";

            // exportDataDbf turns an InvalidOperationException from Open into a returned message,
            // but a failure here propagates out of createReport.
            OleDbConnection oledb = new OleDbConnection(strs);
            oledb.Open();
            oledb.Close();

            oledb.ConnectionString = strs1;
            DataSet dspDbf = new DataSet("ds1");
            // Needs c_nastr.dbf in pathDbf. exportDataDbf produces that file only when the DataSet
            // holds a table named "nastr", because it adds the "c_" prefix. exportNastrDbf renames
            // its first table to "nastr" for exactly this result. If the file is missing, Fill
            // throws and the report stops here.
            OleDbDataAdapter odda = new OleDbDataAdapter("select * from c_nastr", oledb);

            odda.Fill(dspDbf);

            // Additional tables are exported only when the workbook name, trimmed and upper-cased,
            // equals "REPMAKER_Q", and only when the DataSet is non-null and has at least one
            // table.
            if (addDbf != null && repmakerName.ToUpper().Trim()=="REPMAKER_Q")
            {
                if (addDbf.Tables.Count > 0)
                    exportAddDbf(addDbf);
            }
            
            // A name with no dot gets ".xlt": "budget" becomes templName "budget.xlt" and
            // templName1 "budget". When a dot is already present, templName1 drops only the part
            // after the last dot, so "a.b.xlt" gives "a.b".
            if (cShablon.IndexOf('.') == -1)
            {
                cShablon += ".xlt";
            }
            templName = cShablon;

            templName1 = cShablon.Substring(0, cShablon.LastIndexOf('.')) ;
            // The ".xlt" test is case-insensitive and matches anywhere in the name, so "Form.XLT"
            // passes. A name such as "form.xls" fails; the .dbf files already written stay in
            // pathDbf while the message below is returned.
            if (cShablon.ToLower().IndexOf(".xlt") > -1)
            {
                // создание INI файла
                generateIni(cShablon);

                // запаковка полученных результатов
                packFiles(packMethod);
                if (lcAddModule != "")
                {
                    // Runs after packFiles, which has already used the raw module name; only the
                    // field, as the caller sees it afterwards, holds the expanded path.
                    lcAddModule = instPath + "modules\\" + lcAddModule;
                }

                return result;
            }
            return "Не получается определить корректное имя шаблона.";
        }

        /// <summary>
        /// templName1 names the template archive (templName1 + ".zip" or ".arj"), and templName is
        /// the file packed into it. createReport sets both before packFiles reads them.
        /// </summary>
        public string templName1 = "";
        public string pathOut1 = "";
        public string templName = "test";
        /// <summary>
        /// таблица настройки, как старые данные
        /// </summary>
        /// <param name="dsNastr"></param>
        /// <returns></returns>
        private string exportNastrDbf(DataSet dsNastr)
        {
            // Renames the first table to "nastr", which exportDataDbf then prefixes to "c_nastr",
            // the table createReport reads. Returns "" when dsNastr is null or has no tables,
            // otherwise whatever exportDataDbf returns. Every other table in dsNastr also gets the
            // prefix.
            string result = "";
            if (dsNastr != null && dsNastr.Tables.Count > 0)
            {
                dsNastr.Tables[0].TableName = "nastr";
                result = exportDataDbf(dsNastr);
            }
            return result;
        }

        /// <summary>
        /// Writes up to four extra tables, renamed in order to c_stru1, c_stru2, c_header and
        /// c_footer; a fifth table makes tbls[t] throw IndexOutOfRangeException. Statements are
        /// built as in exportDataDbf, except that Guid columns are kept and only integer, text,
        /// Decimal, Boolean and DateTime columns receive a FoxPro type. Every table goes through
        /// SaveDS with SaveDS1 as fallback, whatever exportMethod is. The parameter ds hides the
        /// field of the same name.
        /// </summary>
        private void exportAddDbf(DataSet ds)
        {

            string[] texts = new string[ds.Tables.Count + 1];
            string[] strTables = new string[ds.Tables.Count + 1];
            string[] strNames = new string[ds.Tables.Count + 1];
            OleDbCommand oleCommand = new OleDbCommand();
            OdbcCommand sqlCommand = new OdbcCommand();
            OleDbCommand command = new OleDbCommand();
            OdbcDataAdapter da = new OdbcDataAdapter();

            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;

            OleDbConnection oledb = new OleDbConnection(@"Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False");
            oledb.Open();
            oledb.Close();

            oledb.ConnectionString = @"Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False";
            string strtables = "";
            string strCreates = "";

            DataSet dspDbf = new DataSet("DSF");

            StringBuilder sb = new StringBuilder(500);
            StringBuilder sb1 = new StringBuilder(1000);

            // Position in ds.Tables decides the name: the first table always becomes c_stru1 and
            // the third c_header, whatever they were called before.
            string[] tbls = new String[4] { "c_stru1", "c_stru2", "c_header", "c_footer" };

            int t = 0;
            foreach (DataTable tb in ds.Tables)
            {
                tb.TableName = tbls[t];
                strCreates = "";
                sb = new StringBuilder(500);
                strNames[t] = tb.TableName;
                foreach (DataColumn col in tb.Columns)
                {
                    strtables += col.ColumnName + ":" + col.DataType.ToString() + ",";
                    string _Name = col.ColumnName;
                    string _Type = col.DataType.ToString();
                    string _FoxType = "";
                    // Maps CLR types for the create statement: Int64, Int32 and Int16 become Int,
                    // Decimal becomes Y, Boolean becomes Logical, and DateTime stays DateTime.
                    // Text columns are sized from their data below.
                    switch (_Type)
                    {
                        case "System.Int64":
                        case "System.Int32":
                        case "System.Int16":
                            _FoxType = "Int";
                            break;
                        case "System.String":
                        case "System.Object":
                            // Width is the longest ToString() length in the column, starting at 1.
                            // A column whose longest value has 12 characters becomes Char(12), an
                            // all-empty or all-null column becomes Char(1), and 255 characters or
                            // more turn it into Memo.
                            int max = 1;
                            foreach (DataRow row in tb.Rows)
                            {
                                if (row[col.ColumnName].ToString().Length > max)
                                    max = row[col.ColumnName].ToString().Length;
                            }
                            if (max < 255)
                                _FoxType = String.Format("Char({0})", max);
                            else
                                _FoxType = "Memo";
                            break;
                        case "System.Decimal":
                            _FoxType = "Y";
                            break;
                        case "System.Boolean":
                            _FoxType = "Logical";
                            break;
                        case "System.DateTime":
                            _FoxType = "DateTime";
                            break;
                    }

                    // Each column adds "[name] type null,". For example, columns id (Int32) and
                    // title (String, longest 12) give "[id] Int null,[title] Char(12) null,"
                    // before the trailing comma is cut.
                    strCreates += "[" + _Name + "] " + _FoxType + " null,";
                    sb.AppendFormat("[{0}],",_Name);
                }
                
                // A table with no columns leaves these strings empty, and Substring(0, -1) then
                // throws ArgumentOutOfRangeException.
                strCreates = strCreates.Substring(0, strCreates.Length - 1);
                string strFields = sb.ToString();
                strFields = strFields.Substring(0, strFields.Length - 1);
                
                // For the example above this gives "select [id],[title] from c_stru1" and "create
                // table c_stru1([id] Int null,[title] Char(12) null)".
                string strupd = string.Format("select {1} from {0}", tb.TableName, strFields);

                texts[t] = strupd;
                strTables[t] = string.Format("create table {1}({0})", strCreates, tb.TableName);

                sqlCommand.CommandText = strupd;
                da.SelectCommand = sqlCommand;
                t++;
            }
            // The copy is taken after renaming, so its table names match the created .dbf files
            // when SaveDS1 uses it as the fallback source.
            dspDbf = ds.Copy();

            for (int i = 0; i < ds.Tables.Count; i++)
            {
                try
                {
                    // Brackets are removed from the select statement only, so "select [id],[title]
                    // from c_stru1" becomes "select id,title from c_stru1". The create statement
                    // keeps its brackets.
                    SaveDS(ds, strNames[i], texts[i].Replace("[", "").Replace("]", ""), strTables[i], pathDbf, i);
                }
                catch (Exception e1)
                {
                    Logger.Warn("Запуск ОДБЦ:" + e1.Message);

                    // The ODBC fallback gets Currency in place of Y. The replacement matches only
                    // the exact text " Y null" produced for Decimal columns.
                    SaveDS1(dspDbf, i, strTables[i].Replace(" Y null", " Currency null"));
                }                                
            }

            if (oledb.State == ConnectionState.Open)
            {
                oledb.Close();
            }
        }

        /// <summary>
        /// изменение формата таблицы c_data.dbf (кодировка)
        /// </summary>
        private void convertDbfFormat()
        {
            // Works on the fixed file c:\client\c_data.dbf. It copies the file to c_data.tmp with
            // header byte 29 forced to 201, recodes the data chunks from cp866 to windows-1251
            // when that byte held another value, then swaps the temporary file into place.
            // FileMode.CreateNew makes the copy fail with an IOException if c_data.tmp already
            // exists.
            bool Char = true;
            if (File.Exists(@"c:\client\c_data.dbf"))
            {
                FileStream textfile = File.Open(@"c:\client\c_data.dbf", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                FileStream textfile1 = File.Open(@"c:\client\c_data.tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                // The header buffer holds 32 bytes, but only 31 are read and written. c is
                // computed as a[8] + 256 * a[9] - 32; for example, a[8]=65 and a[9]=1 give 289
                // bytes copied after the first 31. b is a[10] + 256 * a[11], the chunk size used
                // for the remaining copy.
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                // Char stays true only when the byte already equals 201; false means the loop
                // below must recode the bytes it copies.
                if (a[29] != 201)
                {
                    Char = false;
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                // a[8]+256*a[9] and a[10]+256*a[11] are little-endian 16-bit values; in the dBase
                // header layout these positions hold the header length and the record length.
                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    if (!Char)
                    {
                        // cp866 and windows-1251 are both single-byte encodings, so b characters
                        // turn back into b bytes. The recoded array replaces a, and n bytes of it
                        // are written.
                        a = Encoding.GetEncoding("windows-1251").GetBytes(Encoding.GetEncoding("cp866").GetChars(a, 0, b), 0, b);
                    }
                    textfile1.Write(a, 0, n);
                }

                textfile1.Close();
                textfile.Close();

                // Deleting the original and then moving the temporary file replaces c_data.dbf
                // with the rewritten copy.
                File.Delete(@"c:\client\c_data.dbf");
                File.Move(@"c:\client\c_data.tmp", @"c:\client\c_data.dbf");
                File.Delete(@"c:\client\c_data.tmp");
            }
        }

        /// <summary>
        /// создание рабочих папок (DBF и Output)
        /// </summary>
        private void createDir()
        {
            // Creates pathDbf if needed, deletes any file whose whole name (extension included)
            // equals one of the DataSet's table names, and removes every subfolder with its
            // contents. It then creates pathOut if needed and deletes all files directly in it, so
            // archives from an earlier run in the same session do not remain. Subfolders of
            // pathOut are left in place.
            DirectoryInfo dir = new DirectoryInfo(pathDbf);
            if (!dir.Exists)
            {
                dir.Create();
            }
            FileInfo[] files = dir.GetFiles();
            DirectoryInfo[] dirs = dir.GetDirectories();

            foreach (FileInfo file in files)
            {
                foreach (DataTable tb in ds.Tables)
                {
                    if (file.Name == tb.TableName)
                    {
                        file.Delete();
                    }
                }
            }
            foreach (DirectoryInfo subDir in dirs)
            {
                subDir.Delete(true);
            }

            dir = new DirectoryInfo(pathOut);
            if (!dir.Exists)
            {
                dir.Create();
            }
            files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }

        #region Метод выгрузки через OdbcDataAdapter (неуправляемый код)
        /// <summary>
        /// метод экспорта и фигни в DBF
        /// </summary>
        private string exportDataDbf(DataSet ds)
        {
            // Returns a message when the OLE DB provider cannot be opened; otherwise returns ""
            // after handing each table to the writer chosen by exportMethod. Exceptions from the
            // writers propagate to createReport, apart from those caught in mode 0 and those
            // swallowed by SaveDSMode2.
            string[] texts = new string[ds.Tables.Count + 1];
            string[] strTables = new string[ds.Tables.Count + 1];
            string[] strNames = new string[ds.Tables.Count + 1];
            OleDbCommand oleCommand = new OleDbCommand();
            OdbcCommand sqlCommand = new OdbcCommand();
            OleDbCommand command = new OleDbCommand();
            OdbcDataAdapter da = new OdbcDataAdapter();

            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            
            OleDbConnection oledb = new OleDbConnection(@"Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False");
            try
            {
                // OleDbConnection.Open throws InvalidOperationException when the named provider is
                // not registered on the machine. That case becomes the returned text; other
                // exception types propagate.
                oledb.Open();
            }
            catch (InvalidOperationException ex)
            {
                return ex.Message+"\r\nЕсли на вашем сервере приложений установлена 64-битная операционная система - используйте другой формат генерируемых отчетов.\r\nЕсли 32-битная, то на нём необходимо зарегистрировать vfpoledb.dll";
            }
            oledb.Close();

            oledb.ConnectionString = @"Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source=" + pathDbf + ";Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False";
            string strtables = "";
            string strCreates = "";

            DataSet dspDbf = new DataSet("DSF");

            StringBuilder sb = new StringBuilder(500);
            StringBuilder sb1 = new StringBuilder(1000);

            int t = 0;
            foreach (DataTable tb in ds.Tables)
            {
                // Renames the caller's tables in place: a table "data" becomes "c_data", which is
                // the file name the query in generateIni refers to.
                tb.TableName = "c_" + tb.TableName;
                strCreates = "";
                sb = new StringBuilder(500);
                strNames[t] = tb.TableName;
                foreach (DataColumn col in tb.Columns)
                {
                    // Guid columns are left out of the create and select statements. Row 0's value
                    // is cleared when the table has rows.
                    if (col.DataType == typeof(System.Guid))
                    {
                        if (tb.Rows.Count > 0)
                            tb.Rows[0][col] = DBNull.Value;
                        continue;
                    }


                    // Uses the same sizing rules as exportAddDbf with two additions: Byte maps to
                    // Int, and Double or Single map to Double. Guid columns never reach this
                    // point.
                    strtables += col.ColumnName + ":" + col.DataType.ToString() + ",";
                    string _Name = col.ColumnName;
                    string _Type = col.DataType.ToString();
                    string _FoxType = "";
                    switch (_Type)
                    {
                        case "System.Int64":
                        case "System.Int32":
                        case "System.Int16":
                        case "System.Byte":
                            _FoxType = "Int";
                            break;
                        case "System.Double":
                        case "System.Single":
                            _FoxType = "Double";
                            break;
                        case "System.String":
                        case "System.Object":
                            int max = 1;
                            foreach (DataRow row in tb.Rows)
                            {
                                if (row[col.ColumnName].ToString().Length > max)
                                    max = row[col.ColumnName].ToString().Length;
                            }
                            if (max < 255)
                                _FoxType = String.Format("Char({0})", max);
                            else
                                _FoxType = "Memo";
                            break;
                        case "System.Decimal":
                            _FoxType = "Y";
                            break;
                        case "System.Boolean":
                            _FoxType = "Logical";
                            break;
                        case "System.DateTime":
                            _FoxType = "DateTime";
                            break;
                    }

                    strCreates += "[" + _Name + "] " + _FoxType + " null,";
                    sb.AppendFormat("[{0}],",_Name);
                }
                
                // A table that has no columns, or only Guid columns, leaves these strings empty,
                // and Substring(0, -1) throws ArgumentOutOfRangeException.
                strCreates = strCreates.Substring(0, strCreates.Length - 1);
                string strFields = sb.ToString();
                strFields = strFields.Substring(0, strFields.Length - 1);
                
                string strupd = string.Format("select {1} from {0}", tb.TableName, strFields); 

                texts[t] = strupd;
                strTables[t] = string.Format("create table {1}({0})", strCreates, tb.TableName);

                sqlCommand.CommandText = strupd;
                da.SelectCommand = sqlCommand;
                t++;
            }
            // The copy is taken after renaming and after Guid values in row 0 were cleared.
            // SaveDS1 uses it when the mode-0 writer throws.
            dspDbf = ds.Copy();

            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // Tables are written one at a time in DataSet order. In mode 0, an exception from
                // SaveDS switches only that table to SaveDS1 and the loop carries on; an exception
                // from SaveDS1 itself propagates.
                switch (exportMethod)
                {
                    case 0:
                        try
                        {                    
                            SaveDS(ds, strNames[i], texts[i].Replace("[", "").Replace("]", ""), strTables[i], pathDbf, i);                            
                        }
                        catch (Exception e1)
                        {
                            Logger.Warn("Запуск ОДБЦ:" + e1.Message);
                            
                            SaveDS1(dspDbf, i, strTables[i].Replace(" Y null", " Currency null"));
                        }
                        break;
                    case 1:                    
                        SaveDSMode1(ds, strNames[i], texts[i].Replace("[", "").Replace("]", ""), strTables[i], pathDbf, i);                    
                        break;
                    case 2:
                        SaveDSMode2(ds, strNames[i], texts[i].Replace("[", "").Replace("]", ""), strTables[i], pathDbf, i);
                        break;
                    case 3:
                        SaveDSMode3(ds, strNames[i], texts[i].Replace("[", "").Replace("]", ""), strTables[i], pathDbf, i);
                        break;
                    // Modes 4 and 5 reach SaveDSMode4, which writes nothing, so no .dbf files are
                    // produced in these modes.
                    case 4:
                    case 5:
                        SaveDSMode4(ds, strNames[i], pathDbf, i);
                        break; 
                }               
            }
            
            if (oledb.State == ConnectionState.Open)
            {
                oledb.Close();
            }
            // Always returns "" from here, even when a writer logged an error and left a table
            // missing.
            return "";
        }
        #endregion

        #region Метод выгрузки через DataTablePlus (неуправляемый код через COM+)

        /// <summary>
        /// Writes only a debug log entry; no table or file is created.
        /// </summary>
        private void SaveDSMode4(DataSet ds, string p, string pathDbf, int t)
        {
            Logger.Debug("Заглушка выгрузки через DexportDBF");            
        }

        #endregion

        /// <summary>
        /// Static helper that maps a CLR type name and a width to a FoxPro column type.
        /// ("System.String", 40) gives "Char(40)", ("System.String", 300) gives "Memo", and
        /// "System.Decimal" gives "Currency" directly. Types not listed, such as System.Object or
        /// System.Double, give "".
        /// </summary>
        public static string getStrFieldTypeName(string type, int max)
        {
            switch (type)
            {
                case "System.Int64":
                case "System.Int32":
                case "System.Int16":
                    return "Int";
                case "System.String":
                    if (max < 255)
                        return String.Format("Char({0})", max);
                    else
                        return "Memo";
                case "System.Decimal":
                    return "Currency";
                case "System.Boolean":
                    return "Logical";
                case "System.DateTime":
                    return "DateTime";
            }
            return "";            
        }
        
        #region Метод выгрузки через управляемый код OleDBDataAdapter
        
        /// <summary>
        /// ODBC writer. It rewrites sss.dsn, runs the create statement, then inserts every row of
        /// table t with its own insert statement, opening and closing the connection around each
        /// row. Afterwards it copies the file to a "tmp" twin with header byte 29 forced to 201,
        /// recodes the records from cp866 to windows-1251 when the byte was different, and moves
        /// the copy over the original.
        /// </summary>
        private void SaveDS1(DataSet DSF, int t, string foxCreateTables)
        {
            OdbcConnection sqlCon = new OdbcConnection(str_c);
            // The connection object is built before writeDSN runs, but the DSN file is read only
            // when Open is called, so by then it holds the current pathDbf.
            writeDSN();           

            OdbcCommand cmd = new OdbcCommand(foxCreateTables, sqlCon);
            if (sqlCon.State != ConnectionState.Open)
                sqlCon.Open();
            cmd.ExecuteNonQuery();

            if (sqlCon.State != ConnectionState.Closed)
                sqlCon.Close();
            foreach (DataRow row in DSF.Tables[t].Rows)
            {
                if (sqlCon.State != ConnectionState.Open)
                    sqlCon.Open();
                string strFields = "", strValues = "";
                cmd = new OdbcCommand();
                cmd.Connection = sqlCon;

                foreach (DataColumn col in DSF.Tables[t].Columns)
                {
                    // Guid columns are skipped here as well, matching the create statement from
                    // exportDataDbf.
                    if (col.DataType == typeof(System.Guid))
                        continue;
                    strFields += "[" + col.ColumnName + "],"; 
                    
                    // DBNull becomes a literal null. Non-null DateTime values keep only their date
                    // part: ToString() is split at the first space, parsed back in the current
                    // culture and inserted as an OLE Automation date number, so the time of day is
                    // lost.
                    if (row[col.ColumnName] != DBNull.Value)
                    {
                        // String and Object values travel as positional "?" parameters, added in
                        // column order so they line up with the markers. Every other value is
                        // written into the SQL text, with any comma turned into a dot.
                        if (col.DataType.ToString() == "System.String" || col.DataType.ToString() == "System.Object")
                        {
                            strValues += "?,";
                            cmd.Parameters.AddWithValue("?", row[col.ColumnName].ToString());
                        }
                        else if (col.DataType.ToString() == "System.DateTime")
                            strValues += DateTime.Parse(row[col.ColumnName].ToString().Split(' ')[0]).ToOADate() + ",";
                        else
                            strValues += row[col.ColumnName].ToString().Replace(',', '.') + ",";
                    }
                    else strValues += "null,";
                }
                strFields = strFields.Substring(0, strFields.Length - 1);
                strValues = strValues.Substring(0, strValues.Length - 1);

                // A row (5, "abc", 12,5) under a comma-decimal culture gives "Insert into
                // c_data([id],[name],[amount]) values(5,?,12.5)", with "abc" as the single
                // parameter.
                cmd.CommandText = String.Format("Insert into {0}({1}) values({2})", DSF.Tables[t].TableName, strFields, strValues);
                cmd.ExecuteNonQuery();

                if (sqlCon.State != ConnectionState.Closed)
                    sqlCon.Close();
            }

            // Char records whether header byte 29 already equals 201; if it does not, every data
            // chunk below is recoded from cp866 to windows-1251.
            bool Char = true;
            string dbfPath = pathDbf + "//" + DSF.Tables[t].TableName + ".dbf";
            
            if (File.Exists(dbfPath))
            {
                FileStream textfile = File.Open(dbfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                // CreateNew throws IOException if a file with the "tmp" suffix is already present
                // next to the .dbf.
                FileStream textfile1 = File.Open(dbfPath + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                if (a[29] != 201)
                {
                    Char = false;
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    if (!Char)
                    {
                        a = Encoding.GetEncoding("windows-1251").GetBytes(Encoding.GetEncoding("cp866").GetChars(a, 0, b), 0, b);
                    }
                    textfile1.Write(a, 0, n);
                }
                                
                textfile1.Close();
                textfile.Close();
            }

            dbfPath = pathDbf + "//" + DSF.Tables[t].TableName + ".dbf";
            File.Delete(dbfPath);
            File.Move(dbfPath + "tmp", dbfPath);
            File.Delete(dbfPath + "tmp");
            
        }

        /// <summary>
        /// Alternative writer that creates the table through OLE DB with the RUSSIAN collation and
        /// then inserts rows over ODBC. Dates are sent as ctod('...') built from the current
        /// culture's short date text. Guid columns are not skipped, and no header rewrite follows.
        /// </summary>
        private void SaveDS2(DataSet DSF, int t, string foxCreateTables, string path)
        {
            OdbcConnection sqlCon = new OdbcConnection(str_c);                            
            sqlCon.Open();
            sqlCon.Close();

            sqlCon = new OdbcConnection(str_c.Replace("Collate=Machine", "Collate=RUSSIAN"));
            OdbcCommand cmd = new OdbcCommand(foxCreateTables, sqlCon);


            string nastr1001 = String.Format("Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False",path);
            string nastr1251 = String.Format("Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                  @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False",path);

            OleDbConnection oledb = new OleDbConnection(nastr1001);
            oledb.Open();
            oledb.Close();
   
            oledb.ConnectionString = nastr1251;
            OleDbCommand oleCommand = new OleDbCommand(foxCreateTables, oledb);

            oledb.Open();
            oleCommand.ExecuteNonQuery();
            oledb.Close();

            // Each row gets its own command and parameter list; the ODBC connection is opened
            // before and closed after each insert.
            foreach (DataRow row in DSF.Tables[t].Rows)
            {
                if (sqlCon.State != ConnectionState.Open)
                    sqlCon.Open();
                string strFields = "", strValues = "";
                cmd = new OdbcCommand();
                cmd.Connection = sqlCon;

                foreach (DataColumn col in DSF.Tables[t].Columns)
                {
                    strFields += "[" + col.ColumnName + "],";

                    if (row[col.ColumnName] != DBNull.Value)
                    {
                        // Only String values become "?" parameters here. Object values go into the
                        // SQL text like numbers do.
                        if (col.DataType.ToString() == "System.String")
                        {
                            strValues += "?,";
                            cmd.Parameters.AddWithValue("?", row[col.ColumnName].ToString());
                        }
                        else if (col.DataType.ToString() == "System.DateTime")
                            strValues += String.Format("ctod('{0}'),", Convert.ToDateTime(row[col.ColumnName]).ToShortDateString());
                        else
                            strValues += row[col.ColumnName].ToString().Replace(',', '.') + ",";
                    }
                    else strValues += "null,";
                }
                strFields = strFields.Substring(0, strFields.Length - 1);
                strValues = strValues.Substring(0, strValues.Length - 1);
                cmd.CommandText = String.Format("Insert into {0}({1}) values({2})", DSF.Tables[t].TableName, strFields, strValues);

                cmd.ExecuteNonQuery();

                if (sqlCon.State != ConnectionState.Closed)
                    sqlCon.Close();
            }
        }
        #endregion
        #region Управляемый метод выгрузки через OLEDBDataAdapter
        /// <summary>
        /// Standard writer. It creates the table through OLE DB, then lets OleDbDataAdapter.Update
        /// insert the rows, and counts the rows in the new file. On a mismatch it inserts row by
        /// row; on a second mismatch it deletes the file and rebuilds it with SaveDS1. Any
        /// exception deletes the .dbf and is rethrown, which in mode 0 makes exportDataDbf retry
        /// the table with SaveDS1.
        /// </summary>
        private void SaveDS(DataSet ds, string tablename, string selCom, string crCom, string path, int t)
        {
            Logger.Debug("Выгрузка в стандартном режиме");
            Logger.Debug("Количество строк:" + ds.Tables[t].Rows.Count);
            try
            {
                string nastr1001 = String.Format("Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);
                string nastr1251 = String.Format("Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);

                OleDbConnection oledb = new OleDbConnection(nastr1001);
                oledb.Open();
                oledb.Close();

                oledb.ConnectionString = nastr1251;
                OleDbCommand oleCommand = new OleDbCommand(crCom, oledb);
                oledb.Open();
                oleCommand.ExecuteNonQuery();
                oledb.Close();

                OleDbCommand command = new OleDbCommand(selCom, oledb);
                OleDbDataAdapter da = new OleDbDataAdapter(command);
                // OleDbCommandBuilder derives the insert command from selCom, so the select lists
                // the columns that get written. Update sends only rows whose RowState is Added,
                // Modified or Deleted; Unchanged rows produce no inserts.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da);
                try
                {
                    da.Update(ds, tablename);
                    DataSet ds1 = new DataSet();
                    OleDbDataAdapter oda = new OleDbDataAdapter("select * from " + tablename, oledb);
                    oda.Fill(ds1);
                    // Compares the file's row count with the DataSet's. Equal counts, including 0
                    // and 0 for an empty table, end the database part of the method.
                    if (ds1.Tables[0].Rows.Count != ds.Tables[tablename].Rows.Count)
                    {
                        Logger.Warn("Попытка построчного сохранения через OleDb: Update не сработал по неизвестной причине");

                        // поэлементная выгрузка по таблица
                        foreach (DataRow r in ds.Tables[tablename].Rows)
                        {
                            // The fallback inserts every row again with its own command. Rows that
                            // Update did insert stay in the file, so in that case the count check
                            // below differs and leads to the ODBC rebuild.
                            OleDbCommand comm = new OleDbCommand();
                            string strFields = "", strValues = "";
                            foreach (DataColumn col in ds.Tables[tablename].Columns)
                            {
                                strFields += String.Format("[{0}],", col.ColumnName);
                                if (r[col.ColumnName] != DBNull.Value)
                                {
                                    // Only String columns go as "?" parameters here; Object
                                    // columns fall through to the literal branch, unlike in
                                    // SaveDS1.
                                    if (col.DataType == System.Type.GetType("System.String"))
                                    {
                                        strValues += "?,";
                                        comm.Parameters.AddWithValue("?", r[col.ColumnName].ToString());
                                    }
                                    else if (col.DataType.ToString() == "System.DateTime")
                                    {
                                        // Keeps the date part only, as an OLE Automation date
                                        // number parsed in the current culture.
                                        strValues += DateTime.Parse(r[col.ColumnName].ToString().Split(' ')[0]).ToOADate() + ",";
                                    }
                                    else
                                        strValues += r[col.ColumnName].ToString().Replace(',', '.') + ",";
                                }
                                else strValues += "null,";
                            }
                            strFields = strFields.TrimEnd(',');
                            strValues = strValues.TrimEnd(',');

                            // The connection is opened and closed around each single insert.
                            comm.CommandText = String.Format("insert into {0}({1})values({2})", tablename, strFields, strValues);
                            comm.Connection = oledb;
                            oledb.Open();
                            comm.ExecuteNonQuery();
                            oledb.Close();
                        }
                        ds1 = new DataSet();
                        oda.Fill(ds1);
                        if (ds1.Tables[0].Rows.Count != ds.Tables[tablename].Rows.Count)
                        {
                            Logger.Warn("Запуск ОДБЦ: Выгруженная через OleDb таблица пуста");
                            // The file is deleted before the call, so SaveDS1's create statement
                            // starts without an existing table; SaveDS1 then also performs its own
                            // header rewrite.
                            FileInfo f = new FileInfo(pathDbf + tablename + ".dbf");
                            if (f.Exists)
                                f.Delete();                            
                            SaveDS1(ds, t, crCom.Replace(" Y null", " Currency null"));
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    // Both handlers close the connection, delete the half-written .dbf and
                    // rethrow. The rethrown exception leaves this method before the header rewrite
                    // below.
                    Logger.Error("Ошибка при выгрузке дбф", ex);
                    oledb.Close();
                    File.Delete(pathDbf + tablename + ".dbf");
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error("Ошибка при выгрузке дбф",ex);
                    oledb.Close();
                    File.Delete(pathDbf + tablename + ".dbf");
                    throw;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            // The header rewrite in this mode sets byte 29 to 201 but copies the record bytes
            // without recoding.
            bool Char = true;

            string dbfPath = pathDbf + tablename + ".dbf";
            if (File.Exists(dbfPath))
            {
                FileStream textfile = File.Open(dbfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                FileStream textfile1 = File.Open(dbfPath + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                if (a[29] != 201)
                {
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    textfile1.Write(a, 0, n);
                }
                textfile1.Close();
                textfile.Close();
            }

            File.Delete(dbfPath);
            File.Move(dbfPath + "tmp", dbfPath);
            File.Delete(dbfPath + "tmp");
            Logger.Debug("Завершение выгрузки в стандартном режиме");
        }
        #endregion
        #region Управляемый метод выгрузки через OLEDBCommand.Update
        /// <summary>
        /// Update-only writer. It creates the table, runs OleDbDataAdapter.Update once, then
        /// rewrites the header with byte 29 set to 201 and no recoding. Rows not marked Added,
        /// Modified or Deleted are not written. Exceptions are logged and rethrown, so
        /// exportDataDbf stops and createReport fails.
        /// </summary>
        private void SaveDSMode1(DataSet ds, string tablename, string selCom, string crCom, string path, int t)
        {
            Logger.Debug("Выгрузка через OleDB Update");            
            Logger.Debug("Количество строк:" + ds.Tables[t].Rows.Count);

            try
            {
                string nastr1001 = String.Format("Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);
                string nastr1251 = String.Format("Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);

                OleDbConnection oledb = new OleDbConnection(nastr1001);
                oledb.Open();
                oledb.Close();

                oledb.ConnectionString = nastr1251;
                OleDbCommand oleCommand = new OleDbCommand(crCom, oledb);
                oledb.Open();
                oleCommand.ExecuteNonQuery();
                oledb.Close();

                OleDbCommand command = new OleDbCommand(selCom, oledb);
                OleDbDataAdapter da = new OleDbDataAdapter(command);
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da);
                try
                {
                    // This mode does no row-count check and has no fallback. Failures are
                    // logged and passed on to the caller.
                    da.Update(ds, tablename);                    
                    DataSet ds1 = new DataSet();
                    OleDbDataAdapter oda = new OleDbDataAdapter("select * from " + tablename, oledb);
                    oda.Fill(ds1);                    
                }
                catch (OleDbException ex)
                {
                    Logger.Error("Ошибка при выгрузке дбф", ex);
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error("Ошибка при выгрузке дбф", ex);
                    throw;
                }
            }
            catch (Exception e)
            {
                throw e;
            }            

            string dbfPath = pathDbf + tablename + ".dbf";
            // Unlike SaveDS, this mode swaps in the temporary file only when the .dbf exists.
            if (File.Exists(dbfPath))
            {
                FileStream textfile = File.Open(dbfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                FileStream textfile1 = File.Open(dbfPath + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);

                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                if (a[29] != 201)
                {
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    textfile1.Write(a, 0, n);
                }
                textfile1.Close();
                textfile.Close();
                File.Delete(dbfPath);
                File.Move(dbfPath + "tmp", dbfPath);
                File.Delete(dbfPath + "tmp");
            }
            Logger.Debug("Завершение выгрузки через OleDB Update");
        }
        #endregion
        #region Управляемый метод выгрузки через OLEDBCommand построчно
        /// <summary>
        /// Row-by-row OLE DB writer. It creates the table, inserts each row with its own command,
        /// opening and closing the connection each time, then rewrites the header without recoding.
        /// Exceptions are logged and not rethrown, so a failed table leaves a partial or missing
        /// .dbf and the export continues with the next table.
        /// </summary>
        private void SaveDSMode2(DataSet ds, string tablename, string selCom, string crCom, string path, int t)
        {
            Logger.Debug("Выгрузка через OleDB Iteration");           
            Logger.Debug("Количество строк:" + ds.Tables[t].Rows.Count);

            try
            {
                string nastr1001 = String.Format("Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);
                string nastr1251 = String.Format("Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;" +
                                      @"Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", path);

                OleDbConnection oledb = new OleDbConnection(nastr1001);
                oledb.Open();
                oledb.Close();

                oledb.ConnectionString = nastr1251;
                OleDbCommand oleCommand = new OleDbCommand(crCom, oledb);
                oledb.Open();
                oleCommand.ExecuteNonQuery();
                oledb.Close();

                foreach (DataRow row in ds.Tables[tablename].Rows)
                {
                    OleDbCommand comm = new OleDbCommand();
                    string strFields = "", strValues = "";
                    foreach (DataColumn col in ds.Tables[tablename].Columns)
                    {
                        strFields += String.Format("[{0}],", col.ColumnName);
                        if (row[col.ColumnName] != DBNull.Value)
                        {
                            // String values go as positional parameters. Other non-null values,
                            // Object columns included, are written as literal text with commas
                            // turned into dots.
                            if (col.DataType == System.Type.GetType("System.String"))
                            {
                                strValues += "?,";
                                comm.Parameters.AddWithValue("?", row[col.ColumnName].ToString());
                            }
                            else if (col.DataType.ToString() == "System.DateTime")
                            {
                                // Only the date part survives, inserted as an OLE Automation date
                                // number.
                                strValues += DateTime.Parse(row[col.ColumnName].ToString().Split(' ')[0]).ToOADate() + ",";
                            }
                            else
                                strValues += row[col.ColumnName].ToString().Replace(',', '.') + ",";
                        }
                        else strValues += "null,";
                    }
                    strFields = strFields.TrimEnd(',');
                    strValues = strValues.TrimEnd(',');

                    comm.CommandText = String.Format("insert into {0}({1})values({2})", tablename, strFields, strValues);
                    comm.Connection = oledb;
                    oledb.Open();
                    comm.ExecuteNonQuery();
                    oledb.Close();
                }
            }
            catch (OleDbException ex)
            {
                Logger.Error("Ошибка при выгрузке дбф", ex);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при выгрузке дбф", ex);
            }

            string dbfPath = pathDbf + tablename + ".dbf";
            if (File.Exists(dbfPath))
            {                
                FileStream textfile = File.Open(dbfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                FileStream textfile1 = File.Open(dbfPath + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                if (a[29] != 201)
                {
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    textfile1.Write(a, 0, n);
                }
                textfile1.Close();
                textfile.Close();

                File.Delete(dbfPath);
                File.Move(dbfPath + "tmp", dbfPath);
                File.Delete(dbfPath + "tmp");
            }
            Logger.Debug("Завершение выгрузки через OleDB Iteration");
        }
        #endregion
        #region Управляемый метод выгрузки через Odbc построчно
        /// <summary>
        /// ODBC writer that delegates to SaveDS1 with Y replaced by Currency, then rewrites the
        /// header a second time. SaveDS1 has already set byte 29 to 201 and recoded the records, so
        /// this pass copies bytes unchanged. Exceptions from SaveDS1 propagate.
        /// </summary>
        private void SaveDSMode3(DataSet ds, string tablename, string selCom, string crCom, string path, int t)
        {
            Logger.Debug("Выгрузка через ODBC Iteration");            
            Logger.Debug("Количество строк:" + ds.Tables[t].Rows.Count);

            string temppath = str_c;            
            SaveDS1(ds, t, crCom.Replace(" Y null", " Currency null"));
            string dbfPath = pathDbf + tablename + ".dbf";
            if (File.Exists(dbfPath))
            {
                FileStream textfile = File.Open(dbfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                FileStream textfile1 = File.Open(dbfPath + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] a = new byte[32];
                textfile.Read(a, 0, 31);
                int c = Convert.ToInt32(a[8] + 256 * a[9]) - 32;
                int b = Convert.ToInt32(a[10] + 256 * a[11]);
                if (a[29] != 201)
                {
                    a[29] = 201;
                }
                textfile1.Write(a, 0, 31);

                a = new byte[c + 1];
                textfile.Read(a, 0, c);
                textfile1.Write(a, 0, c);

                a = new byte[b + 1];
                int n;
                while ((n = textfile.Read(a, 0, b)) > 0)
                {
                    textfile1.Write(a, 0, n);
                }
                textfile1.Close();
                textfile.Close();

                File.Delete(dbfPath);
                File.Move(dbfPath + "tmp", dbfPath);
                File.Delete(dbfPath + "tmp");
            }
            str_c = temppath;
            Logger.Debug("Завершение выгрузки через ODBC Iteration");
        }
        #endregion
        
        /// <summary>
        /// создание файла настроек
        /// </summary>
        /// <param name="templ"></param>
        private void generateIni(object templ)
        {
            // With v_reportName "v_report123456789" and template "budget.xlt", this writes pathDbf
            // + "v_report123456789.ini" holding a [Cells] section with B2=budget.xlt. packFiles
            // later adds the file to the data archive.
            FileInfo ini = new FileInfo(pathDbf + v_reportName + ".ini");
            StreamWriter sw = ini.CreateText();

            sw.WriteLine("[Cells]");
            sw.WriteLine(String.Format("A2={0}", instPath));
            sw.WriteLine(String.Format("B2={0}", templ));
            sw.WriteLine(String.Format("C2={0}", instPath));
            // The query is fixed text, so the workbook reads c_data.dbf, which exists only when
            // the exported DataSet had a table named "data".
            sw.WriteLine(String.Format("D2={0}", "select * from c_data.dbf"));
            sw.Close();
        }

        private string mode = "";
        /// <summary>
        /// запаковка результатов в архив
        /// </summary>
        private void packFiles( string packMethod)
        {
            // Only the exact lower-case "zip" selects the in-process archiver; any other value,
            // including null, writes and runs a batch file for arj32. Each zip step has its own
            // try block, so one failed archive is logged and the remaining archives are still
            // built.
            if (packMethod == "zip")
            {
                try
                {
                    // For the template "budget.xlt" this produces budget.zip in pathOut,
                    // containing templName taken from pathTempl.
                    Zipper.compress( pathOut + templName1 + ".zip", pathTempl, false, templName);                    
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при запаковке файла(" + pathOut + templName1 + ".zip)", exc);
                }
                try//пакует модули
                {
                    // The pattern lists the fixed .bas module names, each ending in $. When
                    // lcAddModule is set, its raw value is placed unchanged as the first
                    // alternative.
                    if (String.IsNullOrEmpty(lcAddModule))
                    {
                        Zipper.compress(pathOut + @"modules.zip",
                        pathTempl, true, "((repmaker_h.bas$)|(repmaker_t.bas$)|(repmaker.bas$)|(function.bas$)|(odbc.bas$)|(projbudg.bas$)|(StringFunc.bas$)|(rro.bas$)|(Rhidden.bas$)|(rowcommit_new.bas$))");
                    }
                    else
                    {
                        Zipper.compress(pathOut + @"modules.zip",
                        pathTempl, true, "((" + lcAddModule + ")|(repmaker_h.bas$)|(repmaker_t.bas$)|(repmaker.bas$)|(function.bas$)|(odbc.bas$)|(projbudg.bas$)|(StringFunc.bas$)|(rro.bas$)|(Rhidden.bas$)|(rowcommit_new.bas$))");
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при запаковке файла(" + pathOut + @"modules.zip)", exc);
                }
                
                try
                {//файл репмайдер
                    // The archive is named after repmakerName, so "repmaker_h" gives
                    // repmaker_h.zip holding repmaker_h.xls.
                    Zipper.compress(pathOut + repmakerName + ".zip",
                        pathTempl, false, repmakerName + ".xls");
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при запаковке файла(" + pathOut + repmakerName + ".zip)",exc);
                }



                try
                {//файлы настроек v_report.ini и*.dbf и*.fpt
                    // Takes this run's INI plus every .dbf and .fpt file in pathDbf. FoxPro stores
                    // Memo column data in .fpt files next to the .dbf.
                    Zipper.compress(pathOut + v_reportName + ".zip", pathDbf, false,
                                  String.Format("(({0}.ini)|(\\.dbf$)|(\\.fpt$))", v_reportName));
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при запаковке файла(" + pathOut + v_reportName + ".zip)", exc);
                }
            }
            else
            {
                // Drive prefixes include the colon: "D:\reports\" gives "D:". A path without a
                // colon gives "" because IndexOf returns -1. The batch file switches drive before
                // each cd, since cd alone does not change the current drive in cmd.
                string disk1 = pathTempl.Substring(0, pathTempl.IndexOf(':') + 1);
                string disk2 = pathDbf.Substring(0, pathDbf.IndexOf(':') + 1);

                // создание .bat файла для запаковки dbf файлов
                FileInfo bat = new FileInfo(pathOut + "arjpak.bat");
                StreamWriter sw = bat.CreateText();

                sw.WriteLine(disk1);
                sw.WriteLine("cd " + pathTempl);
                // Each block repeats the drive switch and the cd, so every arj32 call runs in the
                // folder that holds its files.
                sw.WriteLine("arj32 a " + pathOut + templName1 + ".arj " + templName);                
                sw.WriteLine(disk1);
                sw.WriteLine("cd " + pathTempl);
                // Unlike the zip branch, the modules archive takes an entry named MODULES rather
                // than the .bas pattern, and lcAddModule plays no part here.
                sw.WriteLine("arj32 a " + pathOut + "modules.arj MODULES");
                sw.WriteLine(disk1);
                sw.WriteLine("cd " + pathTempl);                
                // The .xls-to-.arj replacement changes only names that contain ".xls"; for
                // "repmaker_h" the archive argument is the lowercased name unchanged.
                sw.WriteLine("arj32 a " + pathOut + repmakerName.ToLower().Replace(".xls", ".arj") + " " + repmakerName + ".xls");
                sw.WriteLine(disk2);
                sw.WriteLine("cd " + pathDbf);
                // For v_reportName "v_report123456789" this writes "arj32 a " + pathOut +
                // "v_report123456789.arj v_report123456789.ini *.dbf *.fpt".
                sw.WriteLine("arj32 a " + pathOut + String.Format("{0}.arj {0}.ini *.dbf *.fpt", v_reportName));
                
                sw.Close();

                Logger.Debug("Запаковка файлов." + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()
                    + userID);
                // запуск .bat файла
                Process p = new Process();
                try
                {
                    // The batch file is started from pathOut, and WaitForExit blocks until it
                    // ends, so the archives exist when createReport returns. The exit code is not
                    // read.
                    p.StartInfo.FileName = "arjpak.bat";
                    p.StartInfo.Arguments = " ";
                    p.StartInfo.WorkingDirectory = pathOut;
                    p.Start();
                    p.WaitForExit();
                    p.Close();
                }
                catch (IOException x)
                {
                    // An IOException is logged in parts and swallowed. Any other exception is
                    // logged the same way and rethrown to createReport.
                    Logger.Error(x.Message);
                    if (x.InnerException != null)
                        Logger.Error(x.InnerException.Message);
                    Logger.Error(x.Source);
                    Logger.Error(x.StackTrace);
                }
                catch (Exception x)
                {
                    Logger.Error(x.Message);
                    if (x.InnerException != null)
                        Logger.Error(x.InnerException.Message);
                    Logger.Error(x.Source);
                    Logger.Error(x.StackTrace);
                    throw x;
                }
            }
        }
    }
}
