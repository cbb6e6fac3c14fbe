/*
 * Turns an uploaded package file into SQL Server temp tables, runs the stored procedure SIMPLEEOD
 * over them and renders its first result table as HTML with a checkbox per document. A file whose
 * extension starts with ARJ is unpacked by an external process, and its dbf files are re-encoded,
 * read over OLE DB and laid out by Settings/Config.xml. Any other file is parsed as pipe-separated
 * text into create and insert script lists. Payment-purpose text can be expanded into #aps_kbk
 * inserts by RazborKBKnew and the KBK_* methods, which share insquery, kbkString, kbkLink and two
 * substitution dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using log4net;


namespace WebBudget
{
    /// <summary>
    /// Класс, содержащий в себе алгоритмы разбора поступивших посылок.
    /// </summary>
    [Serializable]
    public class ParsePackage
    {
        /// <summary>
        /// Код объекта подписывания. Используется при выполнении последовательности sql-скриптов.
        /// </summary>
        private readonly string m_documentCode;
        /// <summary>
        /// Полный путь к файлу посылки. Пример: C:\ Scan \ 010501636000 \ PP.021124.366!.006!
        /// </summary>
        private readonly string m_fileName;

        /// <summary>
        /// Посылка Минфина.
        /// </summary>
        public bool m_isMinfinFormat;
        /// <summary>
        /// Тип документа посылки.
        /// </summary>
        private readonly string m_documentType;
        /// <summary>
        /// Номер протокола посылки. Пример: PP
        /// </summary>
        private string m_protocolNumber;

        /// <summary>
        /// Версия формата файла.
        /// </summary>
        private int m_verMF;
        /// <summary>
        /// Количество разобранных документов.
        /// </summary>
        private int m_numberOfParsedDocuments;
        /// <summary>
        /// Полный путь к папке, содержащую посылку.
        /// </summary>
        private readonly string m_directory;
        /// <summary>
        /// Ссылки документов, полученных из посылки.
        /// </summary>
        public string m_links;
        /// <summary>
        /// Passed as the additional script list to SqlCommon.ExecuteDataSet together with the
        /// SIMPLEEOD call, and cached by PushDataToSession under "a" plus the package id.
        /// </summary>
        public StringCollection m_additionalScripts;
        /// <summary>
        /// INSERT statements built by GenerateInsertScripts, one or more per parsed record line, in
        /// file order; cached under "i" plus the package id.
        /// </summary>
        public StringCollection m_insertScripts;
        /// <summary>
        /// CREATE TABLE statements plus the #eod_filename insert; for non-RF text files they come
        /// from the layout returned by SIMPLEEOD_GETTABLES. Cached under "c" plus the package id.
        /// </summary>
        public StringCollection m_createScripts;
        /// <summary>
        /// Tables read from the extracted dbf files on the ARJ path, one DataTable per file named
        /// after it; CopyDataFromFoxToBuilded copies rows from here and PushDataToSession caches it
        /// under "dbf".
        /// </summary>
        private DataSet m_dbfDataSet;

        /// <summary>
        /// Table layouts read from Config.xml by GenerateDBFDataSet, which GenerateScripts then
        /// extends with their create and select text; cached under "table".
        /// </summary>
        private List<TableDescriptor> m_tableDescriptors;

        /// <summary>
        /// Collects the #aps_kbk insert text for one payment purpose; RazborKBKnew replaces it with
        /// a fresh builder and returns its text as soon as a KBK_* method reports a match.
        /// </summary>
        private StringBuilder insquery;
        /// <summary>
        /// Payment-purpose text that every KBK_* method matches against; several of those methods
        /// declare a local with the same name, which hides this field during their second-level
        /// matching.
        /// </summary>
        private string kbkString;
        /// <summary>
        /// Record number written as the last value of every #aps_kbk row, tying those rows to the
        /// record inserted with the same link.
        /// </summary>
        private int kbkLink;
        /// <summary>
        /// Leaf names such as GLAVA or LS02 mapped to regex fragments; KBK_CompleteRegExp
        /// substitutes them last, after the bracket syntax has been converted, so the character
        /// classes inside these fragments are never rewritten.
        /// </summary>
        private StringDictionary g_npSubst0 = new StringDictionary();
        /// <summary>
        /// Composite template names mapped to template text that may name other composites or
        /// leaves; KBK_Unwind keeps expanding them until a pass changes nothing.
        /// </summary>
        private StringDictionary g_npSubst = new StringDictionary();


        /// <summary>
        /// Конструктор по умолчанию. По скольку данный объект попадает в сессию, то обязательно
        /// нужно реализовать public-конструктор по умолчанию для возможности сериализации.
        /// </summary>
        public ParsePackage()
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="documentCode">Код документа.</param>
        /// <param name="fileName">Наименование файла.</param>
        public ParsePackage(string documentCode, string fileName)
        {
            m_documentCode = documentCode;
            m_fileName = fileName;
            m_insertScripts = new StringCollection();
            m_createScripts = new StringCollection();
            m_additionalScripts = new StringCollection();
            // The extension keeps its leading dot, which is trimmed before the first two or three
            // characters are taken. An extension shorter than three characters after the dot
            // therefore makes Substring throw here or in the ARJ test below. Example: for the
            // sample path in the field comment the extension is .006!, which gives eodType 00.
            FileInfo fileInfoObj = new FileInfo(fileName);
            string eodType = fileInfoObj.Extension.Trim(new char[]{'.'}).Substring(0, 2).ToUpper();
            // The protocol number is the file name up to its first dot, so PP.021124.366!.006!
            // yields PP. A name without a dot makes IndexOf return -1, and Substring then throws.
            m_protocolNumber = fileInfoObj.Name.Substring(0, fileInfoObj.Name.IndexOf('.'));
            m_directory = fileInfoObj.DirectoryName;
            // Only an extension that starts with ARJ, in any letter case, selects the archive
            // path. Every other extension is handled as a text package.
            if (fileInfoObj.Extension.Trim(new char[]{'.'}).Substring(0, 3).ToUpper() == "ARJ")
            {
                m_isMinfinFormat = false;
            }
            else
            {
                m_isMinfinFormat = true;
                // Only the RF prefix sets m_documentType. For any other prefix it stays null,
                // which sends GenerateInsertScripts to the ParseFile branch and skips the fixed RF
                // tables in GenerateCreateScriptsMF.
                switch (eodType)
                {
                    case "RF":
                        m_documentType = "RF";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Свойство встроенное из-за check_log.aspx
        /// </summary>
        public int NumberOfParsedDocuments
        {
            // Stays 0 until GenerateHTMLTable has run, because no other code assigns the counter.
            get { return m_numberOfParsedDocuments; }
        }

        /// <summary>
        /// Метод, возвращающий HTML-вид разобранной посылки.
        /// </summary>
        /// <returns>Разобранная посылка в HTML-формате.</returns>
        public string GetHTMLView()
        {
            // Parses the file as well, so a second call on the same object appends the same
            // scripts to the collections again.
            return GetHTMLView(true);
        }

        /// <summary>
        /// Метод, возвращающий HTML-вид разобранной посылки.
        /// </summary>
        /// <returns>Разобранная посылка в HTML-формате.</returns>
        public string GetHTMLView(bool ParseFiles)
        {
            // The ARJ path ignores ParseFiles and extracts and loads the archive again on every
            // call.
            if (m_isMinfinFormat)
            {
                // With ParseFiles false the script collections are sent as they stand, so scripts
                // filled by an earlier call are reused without being duplicated.
                if (ParseFiles)
                    FillCreateInsertScripts();
                return GetHTMLFromMinfinFormat();
            }
            else
            {
                return GetHTMLFromARJ();
            }
        }

        /// <summary>
        /// Разбор посылки в формате *.ARJ
        /// </summary>
        /// <returns>HTML-таблица с разобранными документами.</returns>
        private string GetHTMLFromARJ()
        {
            // The order matters. Extraction must put the dbf files in the directory before they
            // are listed. Listing fills foxTableNames, which widens the Config.xml table filter.
            // The descriptors gathered while reading are the ones GenerateScripts turns into temp
            // tables.
            ExtractArchive(); //Распаковка.
            Hashtable foxTableNames = new Hashtable();
            string[] extractedFiles = GetExtractedFilesAndChangeEncoding(foxTableNames);
            m_tableDescriptors = new List<TableDescriptor>();
            m_dbfDataSet = GenerateDBFDataSet(extractedFiles, foxTableNames, m_tableDescriptors);
            string queryResult;
            // queryResult receives the SIMPLEEOD @Text output, which GenerateHTMLTable splits into
            // the header row.
            DataSet dataset = GenerateScripts(m_dbfDataSet, out queryResult, m_tableDescriptors);

            return GenerateHTMLTable(dataset, queryResult);
        }

        /// <summary>
        /// Tables are paired by name with the hash and brackets removed, so a built table [#ABC]
        /// takes rows from the dbf table ABC. Columns are paired by adding a leading underscore,
        /// matching the [_NAME] columns GenerateScripts creates. Source tables without a built
        /// counterpart, and source columns without an underscored twin, are skipped.
        /// </summary>
        public static void CopyDataFromFoxToBuilded(DataSet buildedSchema, DataSet datasetFromDBF)
        {
            foreach (DataTable dt in buildedSchema.Tables)
            {
                string desttablename = dt.TableName.Replace("#", "").Replace("[", "").Replace("]", "");
                if (datasetFromDBF.Tables[desttablename] != null)
                {
                    foreach (DataRow dSrcRow in datasetFromDBF.Tables[desttablename].Rows)
                    {
                        DataRow dr = dt.NewRow();
                        foreach (DataColumn dc in datasetFromDBF.Tables[desttablename].Columns)
                        {
                            string desctcolumname = string.Format("_{0}", dc.ColumnName);
                            if (dt.Columns.Contains(desctcolumname))
                            {
                                // Sets the target column's MaxLength to the dbf column's before
                                // the value is assigned; the same value is written again for every
                                // row.
                                dt.Columns[desctcolumname].MaxLength = datasetFromDBF.Tables[desttablename].Columns[dc.ColumnName].MaxLength;
                                dr[desctcolumname] = dSrcRow[dc.ColumnName];
                            }
                        }
                        // New rows stay in the Added state, which is what makes daAdapter.Update
                        // in GenerateScripts send them as inserts.
                        dt.Rows.Add(dr);
                    }
                }
            }
        }
        /// <summary>
        /// Из распакованных файлов посылки создать DATASET и
        /// собрать описания таблиц по файлу конфигурации.
        /// </summary>
        /// <param name="extractedFiles">Распакованные файлы.</param>
        /// <returns>DataSet из распакованных файлов посылки.</returns>
        private DataSet GenerateDBFDataSet(IEnumerable<string> extractedFiles, Hashtable foxTableNames,
                                           ICollection<TableDescriptor> descriptors)
        {
            Logger.Info("Создание DATASET из файлов.");
            DataSet dataset = new DataSet();
            // Both connection strings point the provider at the package directory, so each dbf
            // file there is addressed as a table by its base name. The first open uses the MACHINE
            // collating sequence and is closed straight away; every query below runs on the
            // second, RUSSIAN one.
            string connstr = string.Format(
                "Collating Sequence=MACHINE;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", m_directory);

            using (OleDbConnection conn = new OleDbConnection(connstr))
            {
                conn.Open();
                conn.Close();
                connstr = string.Format(
                "Collating Sequence=RUSSIAN;User ID=;DSN=;Password=;Provider=VFPOLEDB.1;Cache Authentication=False;Data Source={0};Mask Password=False;Mode=Share Deny None;Extended Properties=;Encrypt Password=False", m_directory);
                conn.ConnectionString = connstr;
                OleDbCommand comm = new OleDbCommand();
                OleDbDataAdapter da = new OleDbDataAdapter();
                conn.Open();
                comm.Connection = conn;

                // The table name is the file name between the last backslash and the first dot.
                // For example, C:\Scan\X\C_SYNDBF.dbf gives C_SYNDBF, and the DataTable takes the
                // same name.
                foreach (string file in extractedFiles)
                {
                    string tablename = file.Substring(file.LastIndexOf("\\") + 1);
                    tablename = tablename.Substring(0, tablename.IndexOf("."));
                    comm.CommandText = string.Format("select * from {0}", tablename);
                    da.SelectCommand = comm;
                    da.Fill(dataset, tablename);
                }
                // When no file was read, the method returns null from inside the using block,
                // which still disposes the connection.
                if (dataset.Tables.Count == 0)
                {
                    return null;
                }
                conn.Close();
            }
            Hashtable dbfNames = new Hashtable();
            // C_SYNDBF must be among the extracted tables. Each of its rows maps a dictionary code
            // from Spr, trimmed and upper-cased, to a cursor name from Cursor. Without that table
            // the indexer yields null and the loop throws.
            foreach (DataRow dbfrow in dataset.Tables["C_SYNDBF"].Rows)
            {
                string dict = dbfrow["Spr"].ToString().Trim();
                string curs = dbfrow["Cursor"].ToString().Trim();
                dbfNames[dict.ToUpper()] = curs;
            }
            //Загружаем файл Config.xml
            XmlDocument docConfig = new XmlDocument();
            // The config path is resolved against the current web request, so this method works
            // only while a request is being served.
            docConfig.Load(HttpContext.Current.Server.MapPath("Settings/Config.xml"));


            XmlNode nodeDoc;
            // The seventh character (index 6) decides how Doc is looked up. When it is a digit,
            // characters 4 and 5 become the protocol number, so PRT0512 gives 05, and Doc is found
            // by Protocols/Protocol/@Num. A protocol number shorter than seven characters throws
            // here. m_protocolNumber is overwritten, so later messages show the short form.
            if (char.IsNumber(m_protocolNumber, 6))
            {
                m_protocolNumber = m_protocolNumber.Substring(3, 2);
                nodeDoc = docConfig.SelectSingleNode(string.Format("Documents/Doc[Protocols/Protocol/@Num='{0}']", m_protocolNumber));
            }
            else
            {
                // Otherwise the letter at index 6 chooses Doc by @Num: R, L or B select 1, P
                // selects 2, D selects 3, and anything else throws. IndexOfAny searches only the
                // one extracted character.
                string s = "RLB";
                char[] charSymbols = s.ToCharArray();
                if (m_protocolNumber.Substring(6, 1).ToUpper().IndexOfAny(charSymbols, 0, 1) > -1)
                {
                    nodeDoc = docConfig.SelectSingleNode(string.Format("Documents/Doc[@Num='{0}']", 1));
                }
                else if (m_protocolNumber.Substring(6, 1).ToUpper() == "P")
                {
                    nodeDoc = docConfig.SelectSingleNode(string.Format("Documents/Doc[@Num='{0}']", 2));
                }
                else if (m_protocolNumber.Substring(6, 1).ToUpper() == "D")
                {
                    nodeDoc = docConfig.SelectSingleNode(string.Format("Documents/Doc[@Num='{0}']", 3));
                }
                else
                {
                    throw new Exception(String.Format("Не найден протокол: <b>{0}</b> в файле конфигурации Config.xml", m_protocolNumber));
                }
            }

            // Catches a protocol that passed the tests above but has no matching Doc node in
            // Config.xml.
            if (nodeDoc == null)
            {
                throw new Exception(String.Format("Не найден протокол: <b>{0}</b> в файле конфигурации Config.xml", m_protocolNumber));
            }

            // Builds an XPath predicate that admits tables by dictionary code or by dbf file name.
            // Example: dictionary codes A and B with file T give @Dict = 'A' or @Dict = 'B' or
            // @Name = '[T]'.
            string whereCondition = "";
            foreach (DictionaryEntry de in dbfNames)
            {
                whereCondition += string.Format("@Dict = '{0}' or ", de.Key);
            }
            // Drops the trailing " or " (four characters). If C_SYNDBF had no rows, the string is
            // still empty here and Substring throws on length -4.
            whereCondition = whereCondition.Substring(0, whereCondition.Length - 4);

            foreach (DictionaryEntry de in foxTableNames)
            {
                whereCondition += string.Format(" or @Name = '[{0}]'", de.Key);
            }
            XmlNodeList nodeTables = nodeDoc.SelectNodes(string.Format("Tables/Table[{0}]", whereCondition));
            if (nodeTables == null)
            {
                throw new Exception("Не найден раздел с описанием таблиц");
            }
           
            foreach (XmlNode nodeTable in nodeTables)
            {
                string nameTable;
                // A dictionary table whose code is not a key of dbfNames is skipped. The keys were
                // upper-cased, so only an upper-case @Dict finds its entry. The temp table is
                // named after the cursor with ] doubled for bracket quoting, so cursor KBK becomes
                // [#KBK].
                if (nodeTable.SelectSingleNode("@Dict") != null)
                {
                    if (!dbfNames.Contains(nodeTable.SelectSingleNode("@Dict").Value)) continue;
                    nameTable = string.Format("[#{0}]", dbfNames[nodeTable.SelectSingleNode("@Dict").Value].ToString().Replace("]", "]]"));
                }
                else
                {
                    // A named table keeps its configured name with # inserted after the opening
                    // bracket, so [T] becomes [#T], a session temp table.
                    nameTable = nodeTable.SelectSingleNode("@Name").Value.Insert(1, "#");
                }
                TableDescriptor desc = new TableDescriptor();
                // The descriptor is added to the list before it is filled. The list holds the same
                // object, so the assignments below still reach it.
                descriptors.Add(desc);
                desc.name = nameTable;
                desc.desc = nodeTable.SelectSingleNode("@Desc").Value;
                desc.dict = nodeTable.SelectSingleNode("@Dict") != null ? nodeTable.SelectSingleNode("@Dict").Value : "";

                XmlNodeList columnList = nodeTable.SelectNodes("Column");
                foreach (XmlNode xnodeColumn in columnList)
                {
                    ColumnDescriptor cdesc = new ColumnDescriptor();
                    cdesc.order = Convert.ToInt16(xnodeColumn.SelectSingleNode("@Order").Value);
                    // Type and Length come straight from the config; the type text keeps its
                    // square brackets, as the case labels expect.
                    string columnType = xnodeColumn.SelectSingleNode("@Type").Value.ToLower();
                    string columnLen = xnodeColumn.SelectSingleNode("@Length").Value;
                    // Maps config types to SQL types. Character and memo become varchar(Length),
                    // and numeric becomes numeric(Length), so Length 12 gives numeric(12). Integer
                    // becomes int, date becomes datetime and logical becomes bit. Any other type
                    // goes into the create statement as the text [unknown type = ...].
                    switch (columnType)
                    {
                        case "[character]":
                        case "[memo]":
                            columnType = string.Format("varchar({0})", columnLen);
                            break;
                        case "[numeric]":
                            columnType = string.Format("numeric({0})", columnLen);
                            break;
                        case "[integer]":
                            columnType = "int";
                            break;
                        case "[date]":
                            columnType = "datetime";
                            break;
                        case "[logical]":
                            columnType = "bit";
                            break;
                        default:
                            columnType = string.Format("[unknown type = {0}]", columnType);
                            break;
                    }
                    cdesc.type = columnType;
                    cdesc.desc = xnodeColumn.SelectSingleNode("@Desc").Value;
                    // Column names are expected in brackets, like [NAME]; GenerateScripts inserts
                    // an underscore after the first character.
                    cdesc.name = xnodeColumn.SelectSingleNode("@Name").Value;
                    desc.columnsDescriptors.Add(cdesc);
                }
            }

            return dataset;
        }

        /// <summary>
        /// Из распакованных файлов посылки создать DATASET, затем
        /// выполнить последовательность sql-скриптов.
        /// </summary>
        /// <param name="datasetFromDBF">DATASET из распакованных файлов.</param>
        /// <param name="queryResult">Результат выполнения скриптов.</param>
        /// <returns>DATASET после выполнения скриптов.</returns>
        private DataSet GenerateScripts(DataSet datasetFromDBF, out string queryResult,
            IEnumerable<TableDescriptor> descriptors)
        {
            DataSet builddataset = new DataSet();

            foreach (TableDescriptor desc in descriptors)
            {
                // Builds one create statement per descriptor. Example: table [#T] with columns [A]
                // varchar(10) and [B] int yields create table [#T] ([_A] varchar(10), [_B] int)
                // once the trailing space and comma are trimmed.
                string sqlCreateTable = string.Format("create table {0} (", desc.name);
                foreach (ColumnDescriptor column in desc.columnsDescriptors)
                {
                    sqlCreateTable += string.Format("{0} {1}, ", column.name.Insert(1, "_"), column.type);
                }
                string sqlCreateTableFinal = sqlCreateTable.TrimEnd(new char[] { ' ' });
                sqlCreateTable = sqlCreateTableFinal.TrimEnd(new char[] { ',' }) + ")";
                desc.sqlCreateTable = sqlCreateTable;
                {
                    // The same select first reads the empty table's schema and later serves as the
                    // adapter's select when the rows are written back.
                    string sqlSelTable = string.Format("select * from {0}", desc.name);
                    desc.sqlSelTable = sqlSelTable;
                }
            }
            // Creating the tables, filling them and running SIMPLEEOD all go through this one
            // connection object. Local # tables belong to the session that created them, so the
            // steps rely on sharing it.
            using (SqlConnection conn = SqlCommon.NewSqlConnection())
            {
                SqlDataAdapter daAdapter = new SqlDataAdapter();
                // The command builder derives INSERT commands from whatever SelectCommand the
                // adapter holds when Update runs.
                var cb = new SqlCommandBuilder(daAdapter);
                foreach (TableDescriptor desc in descriptors)
                {
                    SqlCommon.ExecuteNonQuery(conn, desc.sqlCreateTable);
                    SqlCommand comm = new SqlCommand(desc.sqlSelTable, conn);
                    daAdapter.SelectCommand = comm;
                    // Filling from a freshly created table yields columns but no rows. The
                    // DataTable is stored under the descriptor's bracketed name, which
                    // CopyDataFromFoxToBuilded then matches.
                    daAdapter.Fill(builddataset, desc.name);
                }
                
                CopyDataFromFoxToBuilded(builddataset, datasetFromDBF);
                
                foreach (TableDescriptor desc in descriptors)
                {
                    SqlCommand comm = new SqlCommand(desc.sqlSelTable, conn);
                    daAdapter.SelectCommand = comm;
                    // RefreshSchema is needed because SelectCommand changes for each table;
                    // without it the builder would keep the insert command made for the previous
                    // table.
                    cb.RefreshSchema();
                    daAdapter.Update(builddataset, desc.name);
                }
                // Marks the written rows unchanged, so builddataset no longer reports pending
                // inserts.
                builddataset.AcceptChanges();

                SqlCommand command = new SqlCommand("SIMPLEEOD", conn);

                command.CommandType = CommandType.StoredProcedure;
                // @ObjCode is sized to the code's own length, so the char value is not padded, and
                // a null m_documentCode throws here. The name @isShowList carries a trailing
                // space, and the Value assignment repeats it exactly.
                command.Parameters.Add("@ObjCode", SqlDbType.Char, m_documentCode.Length);
                command.Parameters["@ObjCode"].Value = m_documentCode;
                command.Parameters.Add("@isShowList ", SqlDbType.Int);
                command.Parameters["@isShowList "].Value = 1;

                // @Text is an output parameter that is read after execution; GenerateHTMLTable
                // splits its text on & into header cells.
                command.Parameters.Add("@Text", SqlDbType.VarChar, 8000);
                command.Parameters["@Text"].Direction = ParameterDirection.Output;

                DataSet ds = SqlCommon.ExecuteDataSet(conn, command);
                queryResult = command.Parameters["@Text"].Value.ToString();

                return ds;
            }
        }

        /// <summary>
        /// Получение списка распакованных файлов и изменение их кодировки
        /// если необходимо.
        /// </summary>
        /// <returns>Список распакованных файлов.</returns>
        private string[] GetExtractedFilesAndChangeEncoding(IDictionary foxTableNames)
        {
            // Получить список распакованных файлов
            Logger.Info("Получаем список распакованных файлов и меняем их кодировку если необходимо.");
            // Takes every dbf file in the package directory, including any that were there before
            // extraction.
            string[] files = Directory.GetFiles(m_directory, "*.dbf");
            Logger.Info(string.Format("Папка с файлами [{0}]", m_directory));

            bool encondingOk = true;
            foreach (string fileName in files)
            {
                // Reset for each file, so every file's own header decides whether its records are
                // converted.
                encondingOk = true;
                if (File.Exists(fileName))
                {
                    // Each file is copied to the same path with tmp appended, so A.dbf is copied
                    // to A.dbftmp. CreateNew throws if a file with that name already exists.
                    using (FileStream inFile = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    using (FileStream outFile = File.Open(fileName + "tmp", FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        //Read the file header
                        byte[] buffer = new byte[32];
                        // In the dbf header layout, bytes 8 and 9 hold the header size and bytes
                        // 10 and 11 the record size, both little-endian. Example: bytes 8 and 9 of
                        // 0x41 and 0x01 give 65 + 256 = 321, so 289 header bytes follow the first
                        // 32-byte block. The record size is computed the same way.
                        inFile.Read(buffer, 0, 31);
                        int dataStarting = Convert.ToInt32(buffer[8] + 256 * buffer[9]) - 32;
                        int dataLen = Convert.ToInt32(buffer[10] + 256 * buffer[11]);

                        // Header byte 29 is compared with 201. A file with another value gets 201
                        // written into its copy and has its record bytes converted below.
                        if (buffer[29] != 201)
                        {
                            //Языковой драйвер не 866
                            encondingOk = false;
                            buffer[29] = 201;
                        }
                        outFile.Write(buffer, 0, 31);

                        buffer = new byte[dataStarting + 1];
                        // Copies the rest of the header, which holds the field descriptors,
                        // unchanged.
                        inFile.Read(buffer, 0, dataStarting);
                        outFile.Write(buffer, 0, dataStarting);

                        buffer = new byte[dataLen + 1];

                        int read;
                        // Records are copied one record length at a time. When conversion is on,
                        // each chunk is decoded as cp866 and re-encoded as windows-1251 before it
                        // is written.
                        while ((read = inFile.Read(buffer, 0, dataLen)) > 0)
                        {
                            if (!encondingOk)
                            {
                                buffer = Encoding.GetEncoding("windows-1251").GetBytes(
                                    Encoding.GetEncoding("cp866").GetChars(buffer, 0, dataLen), 0, dataLen);
                            }
                            outFile.Write(buffer, 0, read);                            
                        }                        
                        outFile.Close();
                    }
                }
            }

            // The second pass registers each table name (the file name up to its first dot,
            // upper-cased) in foxTableNames, then replaces the original file with its converted
            // copy. Hashtable.Add throws if two files produce the same name.
            foreach (string file in files)
            {
                string tmpTableName = file;
                tmpTableName = tmpTableName.Substring(tmpTableName.LastIndexOf("\\") + 1);
                tmpTableName = tmpTableName.Substring(0, tmpTableName.IndexOf("."));
                foxTableNames.Add(tmpTableName.ToUpper(), true);
                File.Delete(file);
                File.Move(file + "tmp", file);
                File.Delete(file + "tmp");
            }

            Logger.Info("Получение списка файлов и их перекодировка закончена.");

            // The returned paths are the original ones, which now hold the converted content.
            return files;
        }

        /// <summary>
        /// Распаковка архива.
        /// </summary>
        private void ExtractArchive()
        {
            Logger.Info("Распаковка архива.");
            // Runs the external archiver named in StartInfo.FileName with the arguments e -y, the
            // package path and the package directory, so files are extracted next to the package.
            Process proc = new Process();
            try
            {
                proc.StartInfo.FileName = "arj32";
                string parameters = string.Format("e -y {0} {1}", m_fileName, m_directory);
                proc.StartInfo.Arguments = parameters;
                Logger.Info(string.Format("Параметры распаковки посылки [{0}]", parameters));
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                // Standard output is read to the end before WaitForExit; waiting first could block
                // once the redirected output buffer fills.
                String outLOG = proc.StandardOutput.ReadToEnd();
                // A GUID file name gives each run its own log file in the package directory.
                File.WriteAllText(m_directory + "/" + Guid.NewGuid().ToString() + ".log", outLOG);
                Logger.Info(string.Format("Результат распаковки [{0}]", outLOG));
                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Ошибка при распаковке архива [{0}]", e.Message), e);
                // Any failure while starting or reading the process is logged and then rethrown
                // wrapped, with the original kept as the inner exception.
                throw new Exception("Ошибка при распаковке архива.", e);
            }
            Logger.Info("Распаковка архива закончена.");
        }

        public void FillCreateInsertScripts()
        {
            // Inserts come first. For non-RF files this call also adds the create statements from
            // the parsed layout, and GenerateCreateScriptsMF then appends the RF tables and
            // #eod_filename. Calling this method twice appends everything twice.
            GenerateInsertScripts(m_createScripts, m_insertScripts);
            GenerateCreateScriptsMF(m_createScripts, m_additionalScripts);
        }

        

        /// <summary>
        /// Разбор посылки в формате *.sp, *.bd....
        /// </summary>
        /// <returns>HTML-таблица с разобранными документами.</returns>
        private string GetHTMLFromMinfinFormat()
        {
            string queryResult;
            // Sends the create, insert and additional lists together with the SIMPLEEOD call, and
            // receives the @Text output through queryResult.
            DataSet dataset = LoadIntoDataBase(m_additionalScripts, m_createScripts, m_documentCode,
                                               m_insertScripts, out queryResult);
            // Rejects an empty result before GenerateHTMLTable, which reads the rows of the first
            // table.
            if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0)
            {
                string errorMessage =
                    String.Format("Ошибка при приеме документов. DataSet после выполнения [SIMPLEEOD] пуст.");
                Logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            // Both checks log before throwing, so no HTML is produced for an incomplete result.
            if (Utils.IsStringEmpty(queryResult))
            {
                string errorMessage =
                   String.Format("Ошибка при приеме документов. Параметр @cText после выполнения [SIMPLEEOD] пуст.");
                Logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            string HTMLTable = GenerateHTMLTable(dataset, queryResult);

            return HTMLTable;
        }

        /// <summary>
        /// Запись посылки в базу данных.
        /// </summary>
        /// <param name="additionalScripts">Набор дополнительных скриптов.</param>
        /// <param name="createScripts">Набор скриптов вида: CREATE TABLE</param>
        /// <param name="documentCode">Код документа.</param>
        /// <param name="insertScripts">Набор скриптов вида: INSERT INTO ... SELECT.</param>
        /// <param name="queryResult">Результат выполнения.</param>
        /// <returns>Представленные данные в виде DataSet.</returns>
        private static DataSet LoadIntoDataBase(StringCollection additionalScripts, StringCollection createScripts,
                                                string documentCode, StringCollection insertScripts,
                                                out string queryResult)
        {
            try
            {
                // The command is built without a connection; SqlCommon.ExecuteDataSet receives it
                // along with the three script lists.
                SqlCommand command = new SqlCommand("SIMPLEEOD");

                command.CommandType = CommandType.StoredProcedure;

                // The timeout comes from the current user's settings rather than from the
                // command's default.
                command.CommandTimeout = UserID.Current.CommandTimeout;

                // The parameters mirror those in GenerateScripts: @ObjCode sized to the code,
                // @isShowList (with its trailing space) set to 1, and an 8000-character @Text
                // output.
                command.Parameters.Add("@ObjCode", SqlDbType.Char, documentCode.Length);
                command.Parameters["@ObjCode"].Value = documentCode;
                command.Parameters.Add("@isShowList ", SqlDbType.Int);
                command.Parameters["@isShowList "].Value = 1;

                command.Parameters.Add("@Text", SqlDbType.VarChar, 8000);
                command.Parameters["@Text"].Direction = ParameterDirection.Output;

                DataSet ds = SqlCommon.ExecuteDataSet(command, createScripts, insertScripts, additionalScripts);
                // The output parameter is read only after ExecuteDataSet has returned.
                queryResult = command.Parameters["@Text"].Value.ToString();

                return ds;
            }
            catch (SqlException sex)
            {
                Logger.Error("Не удалось принять документы.", sex);
                throw new Exception(String.Format("Ошибка загрузки документов [{0}-{1}]", sex.Procedure, sex.Message));
            }
            catch (Exception e)
            {
                Logger.Error("Не удалось принять документы.", e);
                throw new Exception(String.Format("Ошибка загрузки документов [{0}]", e.Message));
            }
        }

        /// <summary>
        /// Генерация HTML-вида разобранных документов.
        /// </summary>
        /// <param name="dataset">DataSet с первыми двумя колонками:
        /// 1) link
        /// 2) имие файла
        /// </param>
        /// <returns>HTML-вид документов по посылке.</returns>
        private string GenerateHTMLTable(DataSet dataset, string queryResult)
        {
            // The row count of the first table is what NumberOfParsedDocuments reports.
            m_numberOfParsedDocuments = dataset.Tables[0].Rows.Count;
            // The header texts are the &-separated parts of @Text, with the first part replaced by
            // M, which marks the select-all checkbox cell. Example: x&A&B gives the cells
            // checkbox, A and B. A later part that is itself M also becomes a checkbox.
            string[] firstHeaderColumns = queryResult.Split('&');
            firstHeaderColumns[0] = "M";

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("<TABLE style='background-color:Black;border-style:none' border='0' cellpadding = '3' cellspacing='1'>");
            //пишем хедеры
            sb.AppendFormat("<TR style='background-color:#CCEECC'>");
            foreach (string firstHeaderColumn in firstHeaderColumns)
            {
                if (firstHeaderColumn != "M")
                {
                    sb.AppendFormat("<TD>{0}</TD>", firstHeaderColumn);
                }
                else
                {
                    sb.AppendFormat("<TD><input type='checkbox' name ='all' id ='all' checked onclick='invert();'/></TD>");
                }
            }
            sb.AppendFormat("</TR>");

            // Rows alternate between two shades, and the first row gets the lighter #EEEEEE.
            bool odd = false;
            int counter = 0; //Порядковый номер для корректного расставления id чекбоксов
            foreach (DataRow rw in dataset.Tables[0].Rows)
            {
                odd = !odd;
                if (odd)
                {
                    sb.AppendFormat("<TR style='background-color:#EEEEEE'>");
                }
                else
                {
                    sb.AppendFormat("<TR style='background-color:#DDDDDD'>");
                }
                sb.AppendFormat("<TD>");
                // Checkbox ids run option_0, option_1 and so on in row order, and each carries the
                // row's link value, so the first table must have a link column.
                sb.AppendFormat("<input type='checkbox' name ='option_{0}' id ='option_{0}' value = '{1}' checked />", counter++, rw["link"]);
                sb.AppendFormat("</TD>");
                // Every other column becomes an HTML-encoded cell in table order. The headers line
                // up with these cells only when @Text lists the same columns in the same order
                // after its first part.
                foreach (DataColumn cl in dataset.Tables[0].Columns)
                {
                    if (cl.ColumnName != "link")
                    {
                        sb.AppendFormat("<TD>");
                        sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rw[cl])));
                        sb.AppendFormat("</TD>");
                    }
                }
                sb.AppendFormat("</TR>");
            }
            sb.AppendFormat("</TABLE>");
            return sb.ToString();
        }

        
        /// <summary>
        /// Генерация final.sql - скрипта.
        /// </summary>
        /// <param name="createScripts">Набор скриптов вида: CREATE TABLE</param>
        /// <param name="additionalScripts">Дополнительные скрипты.</param>
        private void GenerateCreateScriptsMF(StringCollection createScripts, StringCollection additionalScripts)
        {
            // The file name has its single quotes doubled so it can sit inside the SQL literal
            // below; for example, O'K.RF1 becomes O''K.RF1.
            FileInfo fi = new FileInfo(m_fileName);
            string eodFilename = fi.Name.Replace("'", "''");

            // The fixed RF layout, whose column lists match the insert statements built in
            // GenerateInsertScripts. #RFST declares ADD_BK, which only the 200707 insert fills.
            if (m_documentType == "RF")
            {
                createScripts.Add("create table #FROM (link int, KOD_RBS varchar(10), NAME_RBS varchar(512), KOD_TOFK_RBS varchar(10), NAME_TOFK_RBS varchar(300))"   );
                createScripts.Add("create table #TO (link int, KOD_TOFK_PBS varchar(10), NAME_TOFK_PBS varchar(300))");
                createScripts.Add("create table #RF (link int, NOM_RSTR varchar(100), DATE_RSTR varchar(100), TIP_RSTR varchar(10), VID_RSTR varchar(10), KOD_FO varchar(10), NAME_FO varchar(512), ACC_NOM varchar(50), NAME_BUDG varchar(300), SUM_TTL decimal(17, 2), COMM varchar(512), NAME_BOSS varchar(100), NAME_BUH varchar(100), DOL_ISP varchar(100), NAME_ISP varchar(100), TEL_ISP varchar(100), KOD_GRS varchar(10), NAME_GRS varchar(512), KOD_RBS varchar(10), NAME_RBS varchar(512), KOD_TOFK_RBS varchar(10), AC_RBS varchar(11))");

			    createScripts.Add("create table #RFST (link int, link_up int, KOD_BP varchar(10), NAME_BP varchar(512), ACCOUNT varchar(11), GLAVA varchar(30), RAZDEL varchar(40), STATIA varchar(70), VID varchar(30), E_KLASS varchar(30), ADD_KLASS varchar(50), ADD_BK varchar(50), KOD_FIN varchar(10), COMM varchar(300), SUM decimal(17, 2))");
            }
            // Added for every text package after any tables above, with one row holding the
            // package file name.
            createScripts.Add("create table #eod_filename ([filename] varchar(100))");
            createScripts.Add(string.Format("insert #eod_filename ([filename]) values ('{0}')", eodFilename));
        }

        /// <summary>
        /// Добавление ссылки в строку.
        /// </summary>
        /// <param name="link">Link.</param>
        private void AddLink(string link)
        {
            // Appends the link and a comma, so links 1, 2 and 3 give 1,2,3, with a trailing comma.
            // Starting from null, the first concatenation yields just 1,.
            m_links += string.Format("{0},", link);
        }

        /// <summary>
        /// Добавление ссылки в строку.
        /// </summary>
        /// <param name="link">Link.</param>
        private void AddLink(int link)
        {
            AddLink(link.ToString());
        }

        /// <summary>
        /// Получение строки, содержащую ссылки на только что созданные документы.
        /// </summary>
        /// <returns>Строка, содержащая ссылки на только что созданные документы.</returns>
        public string GetLinks()
        {
            // Returns null when no top-level record has been parsed yet.
            return m_links;
        }

        /// <summary>
        /// Создание insert-скриптов.
        /// </summary>
        /// <param name="createScripts">Набор скриптов вида: CREATE TABLE</param>
        /// <param name="insertScripts">Набор скриптов вида: INSERT INTO ... SELECT.</param>
        public void GenerateInsertScripts(StringCollection createScripts, StringCollection insertScripts)
        {
            // The package is read as windows-1251 text.
            using (StreamReader sr = new StreamReader(m_fileName, Encoding.GetEncoding("windows-1251")))
            {
                if (m_documentType == "RF")
                {
                    //Замены запрещенных символов 
                    string result = replaceBannedSymbols(sr.ReadToEnd(),
                        getNastrCharTranslate("PROTOCOLS_EOD_1H_RF_IN"));
                    // Удаление перевода строки
                    result = result.Replace("\n", "");
                    // After every line break is removed, each record marker is moved onto a new
                    // line in two steps: it is first tagged with # and then turned into a line
                    // break. Example: FROM|a|b|TO|c| becomes FROM|a|b| and TO|c| on separate
                    // lines. Text before the first marker stays on the first line.
                    result = result.Replace("\r", "");
                    result = result.Replace("FROM|", "#FROM#|");
                    result = result.Replace("TO|", "#TO#|");
                    result = result.Replace("RF|", "#RF#|");
                    result = result.Replace("RFST|", "#RFST#|");
                    result = result.Replace("#FROM#", "\r\nFROM");
                    result = result.Replace("#TO#", "\r\nTO");
                    result = result.Replace("#RF#", "\r\nRF");
                    result = result.Replace("#RFST#", "\r\nRFST");
                    StringReader sr1 = new StringReader(result);
                    //проверка на format
                    string firstString = sr1.ReadLine();
                    // The first line, which holds the text before the first marker, sets the
                    // format version: either of the two version markers tested selects 200707, and
                    // anything else selects 200512.
                    if ((firstString.IndexOf("|2007.07|") != -1) || (firstString.IndexOf("|2008.03|") != -1)) 
                        m_verMF = 200707; else m_verMF =200512;

                    // Each counter numbers the records of its kind from 1. RFST rows carry the
                    // current linkRF as link_up, which ties them to the last RF record above them.
                    // Example: RF, RFST, RFST, RF, RFST gives the RFST rows (1,1), (2,1) and (3,2)
                    // as (link, link_up).
                    int linkFrom = 0;
                    int linkTo = 0;
                    int linkRF = 0;
                    int linkRFST = 0;
                    while ((firstString = sr1.ReadLine()) != null)
                    {
                        firstString = firstString.Trim();
                        // Drops a single character that follows the final pipe. Example: RF|a|b|x
                        // has length 8 and its last pipe at index 6, so it becomes RF|a|b|.
                        if (firstString.Length == firstString.LastIndexOf("|") + 2) firstString = firstString.Substring(0, firstString.LastIndexOf("|") + 1);
                        // The ifs are separate, but a line starting with RFST| never starts with
                        // RF|, so each record takes exactly one branch.
                        if (firstString.StartsWith("FROM|"))
                        {
                            linkFrom++;
                            firstString = firstString.Replace("FROM|", "");
                            // After the marker is removed, the final character, the closing pipe,
                            // is cut off, so RF|a|b| gives the fields a and b.
                            firstString = firstString.Remove(firstString.Length - 1, 1);
                            string[] fields = firstString.Split('|');
                            StringBuilder sbFrom = new StringBuilder();
                            // The link comes first, then one SqlValue per field. The field count
                            // must match the column list, and only SQL Server checks this when the
                            // script runs.
                            sbFrom.AppendFormat("insert #FROM (link, KOD_RBS, NAME_RBS, KOD_TOFK_RBS, NAME_TOFK_RBS) select {0}",linkFrom);
                            for (int i = 0; i < fields.Length; i++)
                                sbFrom.AppendFormat(", {0}", SqlValue(fields[i]));
                            insertScripts.Add(sbFrom.ToString());

                        }
                        if (firstString.StartsWith("TO|"))
                        {
                            linkTo++;
                            firstString = firstString.Replace("TO|", "");
                            firstString = firstString.Remove(firstString.Length - 1, 1);
                            string[] fields = firstString.Split('|');
                            StringBuilder sbTo = new StringBuilder();
                            sbTo.AppendFormat("insert #TO (link, KOD_TOFK_PBS, NAME_TOFK_PBS) select {0}", linkTo);
                            for (int i = 0; i < fields.Length; i++)
                                sbTo.AppendFormat(", {0}", SqlValue(fields[i]));
                            insertScripts.Add(sbTo.ToString());

                        }

                        if (firstString.StartsWith("RF|"))
                        {
                            linkRF++;
                            // Only RF records are added to m_links; FROM, TO and RFST rows are
                            // not.
                            AddLink(linkRF);
                            firstString = firstString.Replace("RF|", "");
                            firstString = firstString.Remove(firstString.Length - 1, 1);
                            string[] fields = firstString.Split('|');
                            StringBuilder sbRF = new StringBuilder();
                            // Both versions share one RF column list; only the RFST insert differs
                            // by version.
                            switch (m_verMF)
                            {
                                case 200512:
                                case 200707:
                                    sbRF.AppendFormat("insert #RF (link, NOM_RSTR, DATE_RSTR, TIP_RSTR, VID_RSTR, KOD_FO, NAME_FO, ACC_NOM, NAME_BUDG, SUM_TTL, COMM, NAME_BOSS, NAME_BUH, DOL_ISP, NAME_ISP, TEL_ISP, KOD_GRS, NAME_GRS, KOD_RBS, NAME_RBS, KOD_TOFK_RBS, AC_RBS) select {0}", linkRF);
                                    
                                    break;
                            }
                            for (int i = 0; i < fields.Length; i++)
                                sbRF.AppendFormat(", {0}", SqlValue(fields[i]));
                            insertScripts.Add(sbRF.ToString());

                        }

                        if (firstString.StartsWith("RFST|"))
                        {
                            linkRFST++;
                            firstString = firstString.Replace("RFST|", "");
                            firstString = firstString.Remove(firstString.Length - 1, 1);
                            string[] fields = firstString.Split('|');
                            StringBuilder sbRFST = new StringBuilder();
                            // 200707 adds ADD_BK between ADD_KLASS and KOD_FIN. 200512 leaves it
                            // out, so such a file must carry one field fewer per RFST record.
                            switch (m_verMF)
                            {
                                case 200512:
                                    sbRFST.AppendFormat("insert #RFST (link, link_up, KOD_BP, NAME_BP, ACCOUNT, GLAVA, RAZDEL, STATIA, VID, E_KLASS, ADD_KLASS, KOD_FIN, COMM, SUM) select {0}, {1}", linkRFST, linkRF);
                                    
                                    break;
                                case 200707:
                                    sbRFST.AppendFormat("insert #RFST (link, link_up, KOD_BP, NAME_BP, ACCOUNT, GLAVA, RAZDEL, STATIA, VID, E_KLASS, ADD_KLASS, ADD_BK, KOD_FIN, COMM, SUM) select {0}, {1}", linkRFST, linkRF);
                                    break;
                            }
                            for (int i = 0; i < fields.Length; i++)
                                sbRFST.AppendFormat(", {0}", SqlValue(fields[i]));
                            insertScripts.Add(sbRFST.ToString());

                        }
                    }
                }
                else
                {
                    // Non-RF text packages take their layout from the database through ParseFile.
                    // A VB file also pulls in its BD and SP companion files through EodVB.
                    EodTxtFileDescriptor fileDescriptor = ParseFile(m_fileName);
                    if (fileDescriptor.fileEodType == "VB")
                    {
                        EodVB(fileDescriptor, createScripts, insertScripts);
                    }

                    else
                    {
                        CollectCreateInsertScriptsByFileDescriptor(fileDescriptor, createScripts, insertScripts);
                    }
                }
                sr.Close();
            }
        }

        /// <summary>
        /// Добавление команд create и insert в сабмит из "пакета" описывающего посылку (кейс стандартных протоколов)
        /// </summary>
        /// <param name="fd"></param>
        /// <param name="createScripts"></param>
        /// <param name="insertScripts"></param>
        public void CollectCreateInsertScriptsByFileDescriptor(EodTxtFileDescriptor fd, StringCollection createScripts, StringCollection insertScripts)
        {
            // Flattens a descriptor: all create statements first, then each marker's inserts in
            // marker order. That order is the file's record order, followed by the additional
            // inserts that ParseFile appends last.
            foreach (string CYCcreateString in fd.createString)
                createScripts.Add(CYCcreateString);

            foreach (MarkerDescriptor FindMarker in fd.markers)
            {
                foreach (string CYCinsertString in FindMarker.insertString)
                    insertScripts.Add(CYCinsertString);
            }
        }

        /// <summary>
        /// Добавление команд create и insert в сабмит из файла с кодом EONG2007 протокола VB
        /// </summary>
        /// <param name="fileVBdesc">описатель набора команд место хранения СП и БД</param>
        public void EodVB(EodTxtFileDescriptor fileVBdesc, StringCollection createScripts, StringCollection insertScripts)
        {

            // Reads the account LS and the report date DATE_OTCH from the file's VB record; both
            // have their quotes doubled for the SQL text below.
            MarkerDescriptor fileVB = ListUtils.Find<MarkerDescriptor>(fileVBdesc.markers, MarkerDescriptor.MarkerNameIs, "VB");
            string Ac = fileVB.ValueByColumnName("LS").Replace("'", "''");
            string date_otch = fileVB.ValueByColumnName("DATE_OTCH").Replace("'", "''");

            // The account is doubled once more because it sits in a literal nested inside the
            // @cWhere literal. An account with no row in the account dictionary stops the load
            // with a #MSG# message.
            DataSet dsT = SqlCommon.ExecuteDataSet(string.Format(@"exec dbo.select_dict_baccount @cWhere='a.account=''{0}'''", Ac.Replace("'", "''")));
            if ((dsT.Tables.Count == 0) || (dsT.Tables[0].Rows.Count == 0))
            {
                throw new Exception(string.Format("#MSG#Справочник 'Счета бюджета': не найден cчет '{0}' (реквизит в НСИ не найден)", Ac));
            }
            // Rejects a statement already stored for the same date and account. The query builds
            // the message text itself, which becomes the exception. The date text is converted
            // with style 104, which is dd.mm.yyyy.
            dsT = SqlCommon.ExecuteDataSet(string.Format(
                @"select 'Выписка из лицевого счета бюджета '+coalesce(sa.account,'не указан')+' от '+convert(varchar(10),r1.date_exec,104)+' уже принималась! Повторный прием невозможен.'
                from dbo.[rem1] r1 
                inner join dbo.s_objects so on so.link=r1.object and so.code='DOCUMENTS_0531775'
                inner join account_group ag on ag.gaccount=r1.baccount
                inner join s_account sa on sa.link=ag.account
                where r1.date = convert(datetime,'{0}',104) and sa.account = '{1}'", date_otch, Ac)); 
            if ((dsT.Tables.Count != 0) && (dsT.Tables[0].Rows.Count != 0))
            {
                throw new Exception(string.Format("#MSG#{0}", dsT.Tables[0].Rows[0][0].ToString()));
            }

            // The VB file's own scripts are added first, then those of BD, then those of SP, so
            // they appear in the lists in that order.
            CollectCreateInsertScriptsByFileDescriptor(fileVBdesc, createScripts, insertScripts);

            string GUID_FK = fileVB.ValueByColumnName("GUID_FK");

            // Prefers a BD file that names this GUID_FK. Otherwise the name is derived by swapping
            // .VB for .BD, so X.VB1 becomes X.BD1. A missing BD file is simply skipped.
            string DBFileFullPath = FindFileGUID(fileVBdesc.fileNameWithPath, "BD", GUID_FK);
            if (DBFileFullPath == null)
                DBFileFullPath = String.Format(fileVBdesc.fileNameWithPath.Replace(fileVBdesc.fileName, fileVBdesc.fileName.Replace(".VB", ".BD")));
            if (File.Exists(DBFileFullPath))
            {
                EodTxtFileDescriptor fileDescriptor = ParseFile(DBFileFullPath);
                CollectCreateInsertScriptsByFileDescriptor(fileDescriptor, createScripts, insertScripts);
            }

            string SPFileFullPath = FindFileGUID(fileVBdesc.fileNameWithPath, "SP", GUID_FK);
            if (SPFileFullPath == null)
                SPFileFullPath = String.Format(fileVBdesc.fileNameWithPath.Replace(fileVBdesc.fileName, fileVBdesc.fileName.Replace(".VB", ".SP")));
            // A missing SP file ends the method without an error.
            if (!File.Exists(SPFileFullPath))
                return;

            EodTxtFileDescriptor fileDescriptorSP = ParseFile(SPFileFullPath);
            CollectCreateInsertScriptsByFileDescriptor(fileDescriptorSP, createScripts, insertScripts);

        }

        /// <summary>
        /// Разбор посылки *VB.txt, *BD.txt, *ZR.txt комбинация протокола в файле
        /// </summary>
        /// <returns>Описатель разобранного файла.</returns>
        public EodTxtFileDescriptor ParseFile(string path)
        {
            // The EodTxtFileDescriptor supplies the fileName and fileNameWithPath for the given
            // path.
            EodTxtFileDescriptor result = new EodTxtFileDescriptor(path);
            string fileName = result.fileName;
            string nastrCharTranslate = "";
            string headerLine = "";


            result.markers = new List<MarkerDescriptor>();

            using (StreamReader sr = new StreamReader(result.fileNameWithPath, Encoding.GetEncoding("windows-1251")))
            {

                // The first line is the header. It is sent with the file name to
                // SIMPLEEOD_GETTABLES, whose rows give each record marker its parent marker,
                // create statement, insert prefix and character settings.
                headerLine = sr.ReadLine();

                DataSet dsSIMPLEEOD_GETTABLES = SqlCommon.ExecuteDataSet(
                    string.Format("exec dbo.[SIMPLEEOD_GETTABLES] @FileName='{0}', @HeaderLine='{1}'",fileName.Replace("'", "''"), headerLine.Replace("'", "''")));
                Dictionary<string, string> prevmarkers = new Dictionary<string, string>();
                Dictionary<string, string> createfields = new Dictionary<string, string>();
                Dictionary<string, int> linkCounter = new Dictionary<string, int>();

                DataTable dtSIMPLEEOD_GETTABLES = dsSIMPLEEOD_GETTABLES.Tables[0];
                // No layout rows means the combination of file name and header is not supported.
                if (dtSIMPLEEOD_GETTABLES.Rows.Count == 0)
                {
                    throw new Exception(string.Format("#MSG#Формат посылки не поддерживается в текущей версии [{0} {1}]",
                                                      fileName, headerLine));
                }

                // Rows of type create register a marker with its create statement, its insert
                // prefix, a counter starting at 0 and its parent marker. Rows of type insert
                // contribute only their create text here; their insert text is appended after all
                // records. A duplicate marker makes Dictionary.Add throw.
                for (int CYC = 0; CYC < dtSIMPLEEOD_GETTABLES.Rows.Count; CYC++)
                {
                    int additional = 0;
                    int.TryParse(dtSIMPLEEOD_GETTABLES.Rows[CYC]["additional"].ToString(), out additional);

                    string CYCmarker = dtSIMPLEEOD_GETTABLES.Rows[CYC]["marker"].ToString();
                    string CYCprevmarker = dtSIMPLEEOD_GETTABLES.Rows[CYC]["prevmarker"].ToString();
                    string CYCcreate = dtSIMPLEEOD_GETTABLES.Rows[CYC]["create"].ToString();
                    string CYCinsert = dtSIMPLEEOD_GETTABLES.Rows[CYC]["insert"].ToString();
                    // Overwritten for each row, so the setting of the last row is the one applied
                    // to the whole file.
                    nastrCharTranslate = dtSIMPLEEOD_GETTABLES.Rows[CYC]["nastrCharTranslate"].ToString();

                    switch (additional)
                    {
                        case (int)StringCommand.create:
                            result.createString.Add(CYCcreate);
                            createfields.Add(CYCmarker, CYCinsert);
                            linkCounter.Add(CYCmarker, 0);
                            prevmarkers.Add(CYCmarker, CYCprevmarker);

                            break;
                        case (int)StringCommand.insert:
                            result.createString.Add(CYCcreate);
                            break;
                    }
                }

                //Замены запрещенных символов 
                string result1 = replaceBannedSymbols(sr.ReadToEnd(), nastrCharTranslate);
                     // Удаление перевода строки
                     result1 = result1.Replace("\n", "");
                     // Line breaks are dropped before records are re-split by marker, so a record
                     // may span several physical lines in the file.
                     result1 = result1.Replace("\r", "");

                // Each registered marker enclosed in pipes is first tagged with # and then
                // replaced by a line break placed in front of it. Example: with marker PPT,
                // PP|1|2|PPT|3| becomes PP|1|2| and PPT|3| on separate lines. The first record has
                // no pipe before it, so it stays at the start of the text.
                foreach (string eodType in createfields.Keys)
                {

                    if (!Utils.IsStringEmpty(eodType))
                        result1 = result1.Replace(string.Format("|{0}|", eodType), string.Format("|#{0}#|", eodType));

                }

                foreach (string eodType in createfields.Keys)
                {
                    if (!Utils.IsStringEmpty(eodType))
                        result1 = result1.Replace(string.Format("#{0}#", eodType), string.Format("\r\n{0}", eodType));
                }

                RazborKBK kbk = null;

                // A RazborKBK object is created only in new mode; otherwise RazborKBKnew is used
                // below.
                if (UserID.Current.KBKNewMode)
                    kbk = new RazborKBK();


                StringReader sr1 = new StringReader(result1);
                string str = "";
                string prevstr = "";
                int irow = 1;
                while ((str = sr1.ReadLine()) != null)
                {
                    irow++;
                    // prevstr keeps the untrimmed record for the error message.
                    prevstr = str;
                    MarkerDescriptor markerLine = new MarkerDescriptor();
                    str = str.Trim();

                    // The marker is the text before the first pipe. Lines whose marker has no
                    // create row, including empty lines, are skipped.
                    string eodTypePars = str.Split('|')[0];
                    if (prevmarkers.ContainsKey(eodTypePars))
                    {
                        string prevmarker = prevmarkers[eodTypePars];
                        markerLine.marker = eodTypePars;
                        markerLine.prevmarker = prevmarker;
                        // Each marker has its own counter, incremented before use, so links start
                        // at 1. Only markers without a parent add their link to m_links.
                        int counter = ++linkCounter[eodTypePars];

                        if (string.IsNullOrEmpty(prevmarker)) AddLink(counter);

                        // Removes the marker prefix and the closing pipe, so PP|1|2| gives the
                        // fields 1 and 2.
                        str = str.Replace(string.Format("{0}|", eodTypePars), "");
                        str = str.Remove(str.Length - 1, 1);

                        string[] arStr = str.Split('|');

                        StringBuilder sb = new StringBuilder();
                        string[] data;
                        // A record without a parent is inserted with its own counter. One with a
                        // parent also gets the parent's current counter, which is the number of
                        // the latest parent record. Example with PPT under PP: PP, PPT, PPT, PP,
                        // PPT gives the PPT pairs (1,1), (2,1) and (3,2). data mirrors the same
                        // values for the column check and later lookups by column name.
                        if (string.IsNullOrEmpty(prevmarker))
                        {
                            // Без якоря
                            sb.AppendFormat("{0} select {1}", createfields[eodTypePars], counter);
                            data = new string[arStr.Length + 1];
                            data[0] = counter.ToString();
                            arStr.CopyTo(data, 1);
                        }
                        else
                        {
                            // С якорем 
                            int prevcounter = linkCounter[prevmarker];
                            sb.AppendFormat("{0} select {1}, {2}", createfields[eodTypePars], counter, prevcounter);
                            data = new string[arStr.Length + 2];
                            data[0] = counter.ToString();
                            data[1] = prevcounter.ToString();
                            arStr.CopyTo(data, 2);
                        }

                        for (int CYCstr = 0; CYCstr < arStr.Length; CYCstr++)
                        {
                            sb.AppendFormat(", {0}", SqlValue(arStr[CYCstr]));
                        }
                        
                        markerLine.insertString.Add(sb.ToString());
                        
                        // Payment-purpose parsing runs only when KBK is enabled for the current
                        // user, and its scripts follow the record's own insert.
                        if (UserID.Current.KBKEnabled)
                        {
                            // PP records with more than 30 fields take the purpose from index 31.
                            // PPT records in files whose name contains .PP, .RP or .PF take it
                            // from index 21.
                            if ((eodTypePars == "PP" && arStr.GetLength(0) > 30) ||
                                (eodTypePars == "PPT" && (fileName.ToUpper().Contains(".PP") || fileName.ToUpper().Contains(".RP") || fileName.ToUpper().Contains(".PF"))))
                            {
                                int s = eodTypePars == "PP" ? 31 : 21;
                                string kbkString;
                                if (UserID.Current.KBKNewMode)
                                    kbkString = kbk.GetScriptsForSqlServer(arStr[s], counter);
                                else
                                    kbkString = RazborKBKnew(arStr[s], counter);


                                // An empty result leaves an SQL comment that holds the text
                                // instead, with its comment delimiters broken up by CommentText.
                                if (!Utils.IsStringEmpty(kbkString))
                                {
                                    markerLine.insertString.Add(kbkString);
                                }
                                else
                                {
                                    markerLine.insertString.Add(string.Format("/* Не удалось распарсить назначение платежа [{0}]*/", CommentText(arStr[s])));
                                }
                            }
                            // ZR records take the field at index 26, or at 27 under a TXZR120701
                            // header, or at 23 under a TXZR09 header.
                            if (fileName.ToUpper().Contains(".ZR") && eodTypePars == "ZR")
                            {
                                int s = 26;
                                if (headerLine.Contains("TXZR120701"))
                                    s = 27;
                                else if (headerLine.Contains("TXZR09"))
                                    s = 23;
                               
                                string kbkString;
                                if (UserID.Current.KBKNewMode)
                                    kbkString = kbk.GetScriptsForSqlServer(arStr[s], counter);
                                else
                                    kbkString = RazborKBKnew(arStr[s], counter);

                                if (!Utils.IsStringEmpty(kbkString))
                                {
                                    markerLine.insertString.Add(kbkString);
                                }
                                else
                                {
                                    markerLine.insertString.Add(string.Format("/* Не удалось распарсить назначение платежа [{0}]*/", CommentText(arStr[s])));
                                }
                            }
                        }

                        // Column names come from the insert prefix. It is split on commas, the
                        // first item is cut after the opening parenthesis and the last before the
                        // closing one. Example: insert #PP (link, A, B) gives link, A and B, with
                        // the middle item keeping its leading space.
                        markerLine.columns = createfields[eodTypePars].Split(',');
                        string temp = markerLine.columns[0];
                        markerLine.columns[0] = temp.Substring(temp.IndexOf("(") + 1).Trim();
                        temp = markerLine.columns[markerLine.columns.Length - 1];
                        markerLine.columns[markerLine.columns.Length - 1] = temp.Substring(0, temp.IndexOf(")")).Trim();

                        markerLine.data = data;
                        result.markers.Add(markerLine);
                        // data holds the counter, the parent counter when there is a parent, and
                        // then the fields, so its length must equal the column count. Example:
                        // five columns and a parent-free record with three fields give a data
                        // length of 4, reported as 3 fields against 4 allowed.
                        if (markerLine.columns.Length != markerLine.data.Length)
                        {
                            int procShift = string.IsNullOrEmpty(markerLine.prevmarker) ? 1 : 2;
                            int errorType = new Random().Next();
                            string description = string.Format("Ошибка в структуре файла {0}. <br>Строка {1}: Информационных полей {2} (допустимое значение {3})<br>{4}",
                                                               result.fileName, irow, markerLine.data.Length - procShift,
                                                               markerLine.columns.Length - procShift, prevstr);
                            // The message is stored in WBCache under a random number, and the
                            // browser is sent to FormShowMessage.aspx with that id.
                            // Response.Redirect with one argument ends the current response.
                            WBCache.Set(description, errorType.ToString());
                            HttpContext.Current.Response.Redirect(string.Format("FormShowMessage.aspx?id={0}", errorType));
                            
                        }
                    }
                }

                // After all records are read, each insert row's text is added as a marker with no
                // data, so these statements follow every record insert.
                for (int CYC = 0; CYC < dtSIMPLEEOD_GETTABLES.Rows.Count; CYC++)
                {
                    int additional = 0;
                    int.TryParse(dtSIMPLEEOD_GETTABLES.Rows[CYC]["additional"].ToString(), out additional);
                    string CYCinsert = dtSIMPLEEOD_GETTABLES.Rows[CYC]["insert"].ToString();
                    switch (additional)
                    {
                        case (int)StringCommand.insert:
                            MarkerDescriptor markerInsertAdditional = new MarkerDescriptor();
                            markerInsertAdditional.insertString.Add(CYCinsert);
                            result.markers.Add(markerInsertAdditional);
                            break;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Поиск файла по заданной маске и наличию в описательной части заданного GUID
        /// </summary>
        /// <param name="fullpath">путь до определенного файла</param>
        /// <param name="mask">вид какой либо части файла (*типа файла*.vx[x])</param>
        /// <param name="guid">шаблон поиска в описательной части файла</param>
        /// <returns></returns>
        public string FindFileGUID(string fullpath, string mask, string guid)
        {
            // Looks in the directory of fullpath for names matching *.MASK*, such as *.BD*, and
            // reads each as windows-1251. A file qualifies when one of its lines starts with
            // MASK|, contains |guid|, and contains two characters of fullpath's extension between
            // pipes, such as |VB| for X.VB1. The first file that qualifies wins; the result is
            // null when none does.
            string fileFullName = null;
            string m = String.Format("*.{0}*", mask);
            FileInfo fi = new FileInfo(fullpath);
            string[] FileNames = Directory.GetFiles(fi.DirectoryName, m);
            if (FileNames.Length > 0)
            {
                foreach (string FileName in FileNames)
                {
                    string[] mFile = File.ReadAllLines(FileName, Encoding.GetEncoding(1251));
                    foreach (string curLine in mFile)
                        if ((curLine.StartsWith(String.Format("{0}|", mask))) && (curLine.Contains(String.Format("|{0}|", guid))) && (curLine.Contains(String.Format("|{0}|", fi.Extension.Substring(1,2)))))
                        {
                            fileFullName = FileName;
                            break;
                        }
                    if (fileFullName != null) break;
                }

            }

            return fileFullName;
        }

        /// <summary>
        /// Расшифровка реквизита НАЗНПЛАТ
        /// </summary>
        /// <param name="razbor">разбираемая строка</param>
        /// <param name="link">связака с сопроводительным документом</param>
        /// <returns></returns>
        public string RazborKBKnew(string razbor, int link)
        {
            // Resets the shared state, so the KBK_* methods start from an empty insquery and this
            // purpose text.
            insquery = new StringBuilder();
            kbkString = razbor;
            kbkLink = link;
            g_npSubst0.Clear();
            g_npSubst.Clear();

            // Leaf fragments. LS0302 and LS03 contain capture groups of their own, which shift the
            // group numbers that the KBK_* methods read.
            g_npSubst0.Add("GLAVA", @"\d{3}");

            g_npSubst0.Add("RAZDEL", @"\d{4}");

            g_npSubst0.Add("STATIA", @"\d{7}");

            g_npSubst0.Add("VID", @"\d{3}");

            g_npSubst0.Add("E_KLASS", @"\d{3}");

            g_npSubst0.Add("ADD_KLASS", @"[а-я0-9\.]{1,20}");

            g_npSubst0.Add("KOD_FP", @"\d{1,3}");

            g_npSubst0.Add("KDOH", @"\d{20}");

            g_npSubst0.Add("SUMMA", @"\d{1,12}(?:\.\d{2})?");

            g_npSubst0.Add("NBO", @"[а-я0-9-]{1,10}");

            g_npSubst0.Add("NBO_1", @"[а-я0-9-]{1,10}");

            g_npSubst0.Add("NBO_2", @"\d{1,3}");

            g_npSubst0.Add("NBO_3", @"\d{5,9}");

            g_npSubst0.Add("MBO", @"\d{1,2}");

            g_npSubst0.Add("LS02", @"02\d{9}");

            g_npSubst0.Add("LS0302", @"\d{5}(\d{5})\d");

            g_npSubst0.Add("LS03", @"(?:01|03|04|05|06|07|09|11|12|13)\d{3}([a-zа-я0-9]\d{4})\d");

            g_npSubst0.Add("SEP_KL", "[-,.]");

            g_npSubst0.Add("SEP_SUM", "[=-]");

            g_npSubst0.Add("SEP_LS", @"л[/\\]?[сc]");


            // Composite templates: square brackets mark optional parts, a space means optional
            // whitespace, and \2 refers back to the separator captured by SEP_KL.
            g_npSubst.Add("RASH_KLASS", @"(GLAVA) (SEP_KL) (RAZDEL) \2 (STATIA) \2 (VID) \2 (E_KLASS)");

            // The variants ending in M describe a repeated part in which leading codes may be left
            // out. There \7 or \8 stand for the sum separator of the main match; the KBK_* methods
            // replace these references with the captured text before matching.
            g_npSubst.Add("RASH_KLASS_M", @"[(GLAVA) \2 ]?[(RAZDEL) \2 ][(STATIA) \2 ][(VID) \2 ](E_KLASS)");

            g_npSubst.Add("RASH_1", @"RASH_KLASS[ \2 (ADD_KLASS)] (SEP_SUM) (SUMMA)[ \2 (NBO)[ \2 (MBO)]]");

            g_npSubst.Add("RASH_1M", @"RASH_KLASS_M[ \2 (ADD_KLASS)] \8 (SUMMA)[ \2 (NBO)[ \2 (MBO)]]");

            g_npSubst.Add("RASH_2", @"RASH_KLASS (SEP_SUM) (SUMMA)[ \2 (NBO) \2 (MBO)][ \2 (KOD_FP)]");

            g_npSubst.Add("RASH_2M", @"RASH_KLASS_M \7 (SUMMA)[ \2 (NBO) \2 (MBO)][ \2 (KOD_FP)]");

            // Which templates to try comes from a bit mask setting; a non-numeric value gives 0,
            // so no template is tried.
            string nastr = SqlCommon.GetScalar(@"select dbo.get_val_case('PROTOCOLS_EOD_0401002', 'NASTR_EOD_NAZNPLAT_TEMPLATE', 0)");
            int nastrval = Utils.IsNumber(nastr) ? Convert.ToInt32(nastr) : 0;
            bool ret = false;

            // Bits 0 to 31 are tested in order, and bit i runs the kbkTemplate case with value i.
            // The first template that returns true ends the search. Example: a mask of 5 tries
            // bits 0 and 2.
            for (int i = 0; i < 32; i++)
            {
                if ((nastrval & (1 << i)) == (1 << i))
                    switch (i)
                    {
                        case (int)kbkTemplate.RASH_1:
                            ret = KBK_RASH_1();
                            break;
                        case (int)kbkTemplate.RASH_2:
                            ret = KBK_RASH_2();
                            break;
                        case (int)kbkTemplate.RASH_3:
                            ret = KBK_RASH_3();
                            break;
                        case (int)kbkTemplate.RASH_4:
                            ret = KBK_RASH_4();
                            break;
                        case (int)kbkTemplate.RASH_5:
                            ret = KBK_RASH_5();
                            break;
                        case (int)kbkTemplate.DOH_1_1:
                            ret = KBK_DOH_1(1);
                            break;
                        case (int)kbkTemplate.DOH_1_2:
                            ret = KBK_DOH_1(2);
                            break;
                        case (int)kbkTemplate.DOH_2:
                            ret = KBK_DOH_2();
                            break;
                        case (int)kbkTemplate.VB_1:
                            ret = KBK_VB_1();
                            break;
                        case (int)kbkTemplate.VB_2:
                            ret = KBK_VB_2();
                            break;
                        default:
                            break;
                    }
                 else
                    ret = false;

                if (ret)
                {
                    return(insquery.ToString());
                }
            }
            
            // When nothing matched, the failure is logged and a row holding only the link is
            // inserted, so the purpose still gets a #aps_kbk row.
            string m = String.Format(@"Невозможно расшифровать назначение платежа документа. NASTR_EOD_NAZNPLAT_TEMPLATE=[{0}] :: [{1}]", nastrval, kbkString);
            Logger.Error(m);
            return (String.Format(@"INSERT INTO #aps_kbk (link) VALUES({0})", link));
                            
        }

        /// <summary>
        /// Expands a template in three steps: composites are unwound, the bracket and space syntax
        /// becomes regex, and only then are leaf names replaced, because leaf fragments contain
        /// square brackets of their own. Example: [SEP_LS] (LS0302) becomes (?:SEP_LS)?\s*(LS0302),
        /// then (?:л[/\\]?[сc])?\s*(\d{5}(\d{5})\d).
        /// </summary>
        private string KBK_Template2RegExp(string strKBK)
        {
            return KBK_CompleteRegExp(KBK_ReplaceServiceChars(KBK_Unwind(strKBK)));
        }

        /// <summary>
        /// Each pass replaces every composite name found as a whole word. Passes repeat until one
        /// changes nothing, because an expansion such as RASH_1 brings in RASH_KLASS. The \b
        /// boundary keeps RASH_KLASS from matching inside RASH_KLASS_M, since the underscore is a
        /// word character.
        /// </summary>
        private string KBK_Unwind(string strInKBK)
        {
            string strKBK;
            do
            {
                strKBK = strInKBK;
                foreach (string key in g_npSubst.Keys)
                {
                    Regex r2 = new Regex(@"\b" + key.ToUpper() + @"\b");
                    strInKBK = r2.Replace(strInKBK, g_npSubst[key]);
                }
            } while (!Utils.IsStringsEqual(strInKBK, strKBK));
            return strInKBK;
        }

        /// <summary>
        /// [ becomes (?:. A ] not followed by * closes an optional group, while a ] followed by *
        /// closes a plain group so the star repeats it. Each run of whitespace becomes \s*.
        /// Example: [ , X]* turns into (?:\s*,\s*X)*.
        /// </summary>
        private string KBK_ReplaceServiceChars(string strInKBK)
        {
            strInKBK = strInKBK.Replace("[", "(?:");
            Regex r0 = new Regex(@"](?!\*)");
            strInKBK = r0.Replace(strInKBK, ")?");
            r0 = new Regex(@"](?=\*)");
            strInKBK = r0.Replace(strInKBK, ")");
            r0 = new Regex(@"\s+");
            strInKBK = r0.Replace(strInKBK, @"\s*");
            return strInKBK;
        }

        /// <summary>
        /// Whole-word matching keeps LS03 from replacing the start of LS0302 and keeps NBO from
        /// touching NBO_1.
        /// </summary>
        private string KBK_CompleteRegExp(string strInKBK)
        {
            foreach (string key in g_npSubst0.Keys)
            {
                Regex r2 = new Regex(@"\b" + key.ToUpper() + @"\b");
                strInKBK = r2.Replace(strInKBK, g_npSubst0[key]);
            }
            return strInKBK;
        }

        private bool KBK_RASH_1()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 12.087.87,GPM1725 =810,00 л/с корр. счет.основной,БО-6 ; 041.354.14,PENYA/1777   =810,00     л/с 04581973540 ; 02.123.64,RABSHT1615=49,72 л/с корр. счет.основной,43
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 322.03.06,MBTRANS_4700 = л/с 05571307730 л/с 0521040050100
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 322.01.02,MBTRANS_4400 = л/с 05571307730 л/с 0211040050100

            string KBK = @"^ \( RASH_1([ ; RASH_1M]*) [SEP_LS] (LS02) \) [SEP_LS] (LS03)";
            // Capture groups are read by position from n = 1, so editing a template, or a fragment
            // with groups of its own, changes which value each index holds.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            // The pattern is anchored at the start, so there is at most one match; any other count
            // means this template does not apply and the next bit is tried.
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            string glava = match.Groups[n + 0].Value;
            string razdel = match.Groups[n + 2].Value;
            string statia = match.Groups[n + 3].Value;
            string vid = match.Groups[n + 4].Value;
            // Group numbers include the groups inside the repeated tail. After the six RASH_KLASS
            // groups, ADD_KLASS, SEP_SUM, SUMMA, NBO, MBO and the tail (group 12) come nine tail
            // groups, so LS02 is group 22. LS03 is group 23 and its inner part, group 24, is what
            // NBO holds.
            string LS02 = match.Groups[n + 21].Value;
            string LS03 = match.Groups[n + 22].Value;
            string NBO = match.Groups[n + 23].Value;
            // VALUES are filled by position, so the column each value lands in follows the column
            // list, not the names of the local variables.
            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, MFIN, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}',{12})"
        , glava
        , razdel
        , statia
        , vid
        , match.Groups[n + 5].Value
        , match.Groups[n + 6].Value
        , match.Groups[n + 8].Value
        , match.Groups[n + 9].Value
        , match.Groups[n + 10].Value
        , LS03
        , NBO
        , LS02
        , kbkLink
        ));

            // A non-empty tail is matched again with RASH_1M, after the \2 and \8 references are
            // replaced by the separators captured in the main match. A tail part that leaves out
            // glava, razdel, statia or vid inherits them from the previous row, and each part adds
            // its own #aps_kbk row.
            if (!Utils.IsStringEmpty(match.Groups[n + 11].Value))
            {
                string kbkString;
                kbkString = KBK_Template2RegExp(@"RASH_1M");
                kbkString = kbkString.Replace(@"\2", match.Groups[n + 1].Value);
                kbkString = kbkString.Replace(@"\8", match.Groups[n + 7].Value);
                Regex r11 = new Regex(kbkString, RegexOptions.IgnoreCase);
                MatchCollection m11 = r11.Matches(match.Groups[n + 11].Value);
                foreach (Match match1 in m11)
                {
                    glava = !Utils.IsStringEmpty(match1.Groups[n + 0].Value) ? match1.Groups[n + 0].Value : glava;
                    razdel = !Utils.IsStringEmpty(match1.Groups[n + 1].Value) ? match1.Groups[n + 1].Value : razdel;
                    statia = !Utils.IsStringEmpty(match1.Groups[n + 2].Value) ? match1.Groups[n + 2].Value : statia;
                    vid = !Utils.IsStringEmpty(match1.Groups[n + 3].Value) ? match1.Groups[n + 3].Value : vid;

                    insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, MFIN, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}',{12})" 
        , glava
        , razdel
        , statia
        , vid
        , match1.Groups[n + 4].Value
        , match1.Groups[n + 5].Value
        , match1.Groups[n + 6].Value
        , match1.Groups[n + 7].Value
        , match1.Groups[n + 8].Value
        , LS03
        , NBO
        , LS02
        , kbkLink
        ));
            }

            }

            return true;
        }

        private bool KBK_RASH_2()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 553.14.14,TF = л/с 01173154570
            string KBK = @"^ \( RASH_2([ ; RASH_2M]*) [SEP_LS] (LS0302) \)";
            // Same flow as KBK_RASH_1 with the RASH_2 template and a single account part; the
            // inner group of LS0302 supplies kod_bp_pay.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            string glava = match.Groups[n + 0].Value;
            string razdel = match.Groups[n + 2].Value;
            string statia = match.Groups[n + 3].Value;
            string vid = match.Groups[n + 4].Value;
            string ls_pay = match.Groups[n + 21].Value;
            string kod_bp_pay = match.Groups[n + 22].Value;
            string summa2 = match.Groups[n + 7].Value;
            string no02 = match.Groups[n + 8].Value;
            string SUMMA=match.Groups[n + 9].Value;

            // When both no02 and SUMMA are 0, the two are written as empty strings.
            if (no02 == "0" && SUMMA == "0")
            { no02 = ""; SUMMA = ""; }

            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, MFIN, ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}',{11})"
                , glava
                , razdel
                , statia
                , vid
                , match.Groups[n + 5].Value
                , match.Groups[n + 10].Value
                , summa2
                , no02
                , SUMMA
                , ls_pay
                , kod_bp_pay
                , kbkLink
                ));
            // Tail parts are matched again with RASH_2M after \2 and \7 are replaced by the
            // captured separators. Each part sets its own sums and gets the same blanking of
            // zeros.
            if (!Utils.IsStringEmpty(match.Groups[n + 11].Value))
            {
                string kbkString;
                kbkString = KBK_Template2RegExp(@"RASH_2M");
                kbkString = kbkString.Replace(@"\2", match.Groups[n + 1].Value);
                kbkString = kbkString.Replace(@"\7", match.Groups[n + 6].Value);
                Regex r11 = new Regex(kbkString, RegexOptions.IgnoreCase);
                MatchCollection m11 = r11.Matches(match.Groups[n + 11].Value);
                foreach(Match match1 in m11)
                {
                    glava = !Utils.IsStringEmpty(match1.Groups[n + 0].Value) ? match1.Groups[n + 0].Value : glava;
                    razdel = !Utils.IsStringEmpty(match1.Groups[n + 1].Value) ? match1.Groups[n + 1].Value : razdel;
                    statia = !Utils.IsStringEmpty(match1.Groups[n + 2].Value) ? match1.Groups[n + 2].Value : statia;
                    vid = !Utils.IsStringEmpty(match1.Groups[n + 3].Value) ? match1.Groups[n + 3].Value : vid;
                    summa2 = match1.Groups[n + 5].Value;
                    no02 = match1.Groups[n + 6].Value;
                    SUMMA = match1.Groups[n + 7].Value;
                    if (no02 == "0" && SUMMA == "0")
                    { no02 = ""; SUMMA = ""; }

                    insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, MFIN, ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}',{11})"
        , glava
        , razdel
        , statia
        , vid
        , match1.Groups[n + 4].Value
        , match1.Groups[n + 8].Value
        , summa2
        , no02
        , SUMMA
        , ls_pay
        , kod_bp_pay
        , kbkLink
        ));
                }
            }



            return true;
        }

        private bool KBK_RASH_3()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 562.00.00,NW305 =50289,00, 562.14.14,TF = л/с 01173154570
            string KBK = @"^ \( RASH_KLASS[ \2 (ADD_KLASS)] (SEP_SUM) (SUMMA)([ , RASH_KLASS_M[ \2 (ADD_KLASS)] \8 (SUMMA)]*) [SEP_LS] (LS02) \) [SEP_LS] (LS03)[ \2 (NBO)]";
            // The template is written out in full: one classification with a sum, a repeated tail
            // of comma-separated classifications with sums, then two account numbers and an
            // optional code.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            string glava = match.Groups[n + 0].Value;
            string razdel = match.Groups[n + 2].Value;
            string statia = match.Groups[n + 3].Value;
            string vid = match.Groups[n + 4].Value;
            string LS02 = match.Groups[n + 17].Value;
            string LS03 = match.Groups[n + 18].Value;
            string NBO = match.Groups[n + 19].Value;
            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}',{11})"
        , glava
        , razdel
        , statia
        , vid
        , match.Groups[n + 5].Value
        , match.Groups[n + 6].Value
        , match.Groups[n + 8].Value
        , match.Groups[n + 20].Value
        , LS03
        , NBO
        , LS02
        , kbkLink
        ));
            // Tail rows are written without the NBO column.
            if (!Utils.IsStringEmpty(match.Groups[n + 9].Value)) 
            {
                string kbkString;
                kbkString = KBK_Template2RegExp(@"RASH_KLASS_M[ \2 (ADD_KLASS)] \8 (SUMMA)");
                kbkString = kbkString.Replace(@"\2", match.Groups[n + 1].Value);
                kbkString = kbkString.Replace(@"\8", match.Groups[n + 7].Value);
                Regex r11 = new Regex(kbkString, RegexOptions.IgnoreCase);
                MatchCollection m11 = r11.Matches(match.Groups[n + 9].Value);
                foreach (Match match1 in m11)
                {
                    glava = !Utils.IsStringEmpty(match1.Groups[n + 0].Value) ? match1.Groups[n + 0].Value : glava;
                    razdel = !Utils.IsStringEmpty(match1.Groups[n + 1].Value) ? match1.Groups[n + 1].Value : razdel;
                    statia = !Utils.IsStringEmpty(match1.Groups[n + 2].Value) ? match1.Groups[n + 2].Value : statia;
                    vid = !Utils.IsStringEmpty(match1.Groups[n + 3].Value) ? match1.Groups[n + 3].Value : vid;

                    insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}',{10})"
        , glava
        , razdel
        , statia
        , vid
        , match1.Groups[n + 4].Value
        , match1.Groups[n + 5].Value
        , match1.Groups[n + 6].Value
        , LS03
        , NBO
        , LS02
        , kbkLink
        ));
                }
            }
            return true;
        }

        private bool KBK_RASH_4()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 182.1.01.02000.01.0001.110,32948 =365,046 л/с07031707710 БО АЗ0035530
            string KBK = @"^ \( RASH_KLASS[ \2 (ADD_KLASS)] (SEP_SUM) (SUMMA) [SEP_LS] (LS02) \) [SEP_LS] (LS03)[ БО (NBO)]";
            // A single classification with a sum, then two account numbers and an optional БО
            // code; there is no repeated tail.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            // Groups: 1 GLAVA, 2 separator, 3 RAZDEL, 4 STATIA, 5 VID, 6 E_KLASS, 7 ADD_KLASS, 8
            // SEP_SUM, 9 SUMMA, 10 LS02, 11 LS03, 12 its inner part, 13 NBO. So the local SUMMA
            // (13) fills the NBO column and the local NBO (12) fills kod_bp_pay.
            string glava = match.Groups[n + 0].Value;
            string razdel = match.Groups[n + 2].Value;
            string statia = match.Groups[n + 3].Value;
            string vid = match.Groups[n + 4].Value;
            string LS02 = match.Groups[n + 9].Value;
            string LS03 = match.Groups[n + 10].Value;
            string NBO = match.Groups[n + 11].Value;
            string SUMMA = match.Groups[n + 12].Value;
            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, NBO, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}',{11})"
        , glava
        , razdel
        , statia
        , vid
        , match.Groups[n + 5].Value
        , match.Groups[n + 6].Value
        , match.Groups[n + 8].Value
        , SUMMA
        , LS03
        , NBO
        , LS02
        , kbkLink
        ));
            return true;
        }

        private bool KBK_RASH_5()
        {
            // Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 041.391.11.80000.03.3200.540,8 бюд.код 663 , л/с 02871406860 , л/с 02673004380 950
            // Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр 365.11.15.40.00.20.150.242,5521005 , л/с 02871423940 , л/с 03100642000
            string KBK = @"^ \( RASH_KLASS[ , К.Ц. (KOD_FP)][ SEP_SUM (SUMMA)] , [SEP_LS] (LS02) \) , [SEP_LS] (LS03) (KOD_FP)?";
            // Groups: 1 to 6 RASH_KLASS, 7 the К.Ц. code, 8 SUMMA, 9 LS02, 10 LS03, 11 its inner
            // part, 12 the trailing code. In VALUES, LS03 and its inner part go to ls_pay and
            // kod_bp_pay, and LS02 goes to ls_02.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            string glava = match.Groups[n + 0].Value;
            string razdel = match.Groups[n + 2].Value;
            string statia = match.Groups[n + 3].Value;
            string vid = match.Groups[n + 4].Value;
            string KOD_FP = match.Groups[n + 6].Value;
            // A К.Ц. code is accepted only up to 990, and only when no trailing code follows.
            // Without it, the trailing code is used and must be at least 900. Example: a trailing
            // 950 passes, while 850 makes the method return false before anything is written.
            if (!Utils.IsStringEmpty(KOD_FP))
            {
                if ((Convert.ToInt32(KOD_FP) > 990) || (!Utils.IsStringEmpty(match.Groups[n + 11].Value))) return false;
            }
            else
            {
                KOD_FP = match.Groups[n + 11].Value;
                if (!Utils.IsStringEmpty(KOD_FP))
                {
                    if (Convert.ToInt32(KOD_FP) < 900) return false;
                }
            }

            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, SUMMA, ls_pay, kod_bp_pay, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}',{10})"
        , glava
        , razdel
        , statia
        , vid
        , match.Groups[n + 5].Value
        , KOD_FP
        , match.Groups[n + 7].Value
        , match.Groups[n + 9].Value
        , match.Groups[n + 10].Value
        , match.Groups[n + 8].Value
        , kbkLink
        ));
            return true;
        }

        private bool KBK_DOH_1(int iCase)
        {
            //Код: КДОХ не зависит от реквизита =17200000000  л/с 02692247550 00251 .1622,50
            //Код: КДОХ не зависит от реквизита =17200000000  л/с 02692247550 00251 
            //Код: КДОХ не зависит от реквизита =17200000000  л/с 02692247550 00251
            string KBK = (iCase == 1) ? @"^ \( (KDOH) SEP_SUM (SUMMA)( [SEP_LS] (LS02))? \) [SEP_LS] (LS0302)" : @"^ \( (KDOH) SEP_SUM (SUMMA) [SEP_LS] (LS0302) \)";
            // Case 1 groups: 1 KDOH, 2 SUMMA, 3 the optional account part, 4 LS02, 5 LS0302, 6 its
            // inner part. Case 2 has no LS02 part, so LS0302 and its inner part are groups 3 and
            // 4.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            // no02 is 1 when the optional account part is absent and 0 when it is present.
            insquery.Append((iCase == 1) ? string.Format(@"
 INSERT INTO #aps_kbk (kdoh, summa, ls_pay, kod_bp_pay, no02, ls_02, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}',{6})"
        , match.Groups[n + 0].Value
        , match.Groups[n + 1].Value
        , match.Groups[n + 4].Value
        , match.Groups[n + 5].Value
        , Utils.IsStringEmpty(match.Groups[n + 2].Value) ? 1 : 0
        , match.Groups[n + 3].Value
        , kbkLink
        )
        : string.Format(@"
 INSERT INTO #aps_kbk (kdoh, summa, ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}','{2}','{3}',{4})"
        , match.Groups[n + 0].Value
        , match.Groups[n + 1].Value
        , match.Groups[n + 2].Value
        , match.Groups[n + 3].Value
        , kbkLink
        )
        );
            return true;
        }

        private bool KBK_DOH_2()
        {
            //Код: КДОХ не зависит от реквизита =17200000000  , л/с 02692247550 
            string KBK = @"^ \( (KDOH) , [SEP_LS] (LS0302) \)";
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];

            // The characters at indices 4 to 6 of the 20-digit code choose kod_fp: 302 and 303 map
            // to 30200000 and 30300000, and anything else to an empty string. Example:
            // 00003020000000000000 gives 302.
            string kod_fp = match.Groups[n + 0].Value.Substring(4, 3);
            switch(kod_fp)
            {
                case "302":
                    kod_fp= "30200000";
                    break;
                case "303":
                    kod_fp= "30300000";
                    break;
                default:
                    kod_fp= "";
                    break;

            }


            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (kdoh, kod_fp, ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}','{2}','{3}',{4})"
        , match.Groups[n + 0].Value
        , kod_fp
        , match.Groups[n + 1].Value
        , match.Groups[n + 2].Value
        , kbkLink
        )
        );

            return true;
        }

        private bool KBK_VB_1()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр //Число, с которого рассматриваются операции, отражаемые на данном счете04031000000000004110510302 л/с 03173000390   Приходные операции за  10/07/2008. Остаток на конец дня 1866 989.30
            string KBK = @"^ [SEP_LS] (LS0302)";
            // Expands to ^\s*(?:л[/\\]?[сc])?\s*(\d{5}(\d{5})\d), so group 1 is the whole account
            // and group 2 its middle five digits. Example: 12345678901 gives ls_pay 12345678901
            // and kod_bp_pay 67890.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}',{2})"
        , match.Groups[n + 0].Value
        , match.Groups[n + 1].Value
        , kbkLink
        )
        );
            return true;
        }

        private bool KBK_VB_2()
        {
            //Код: ккк Р/разд Р/подр Р/цс Р/вр Р/ку Р/обр Р/п кк Р/ос Р/экр //Число, с которого рассматриваются операции, отражаемые на данном счете(03.116.81.60.10.00.230.244 , л/с 03173000390) Приходные операции за  10/07/2008. Остаток на конец дня 1866 989.30
            string KBK = @"^ \( (ADD_KLASS) (SEP_KL) (GLAVA) \2 (RAZDEL) \2 (STATIA) \2 (VID) \2 (E_KLASS) , [SEP_LS] (LS0302) \)";
            // Groups: 1 ADD_KLASS, 2 separator (which \2 repeats), 3 GLAVA, 4 RAZDEL, 5 STATIA, 6
            // VID, 7 E_KLASS, 8 LS0302, 9 its inner part. ADD_KLASS therefore fills kod_fp, and
            // the classification fills DEPARTMENT to ITEM.
            Regex r1 = new Regex(KBK_Template2RegExp(KBK), RegexOptions.IgnoreCase);
            MatchCollection m1 = r1.Matches(kbkString);
            if (m1.Count != 1) return false;
            int n = 1;
            Match match = m1[0];
            insquery.Append(string.Format(@"
 INSERT INTO #aps_kbk (DEPARTMENT, DIVISION, TARGET_ITEM, EXPEND, ITEM, kod_fp, ls_pay, kod_bp_pay, link) 
 VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})"
        , match.Groups[n + 2].Value
        , match.Groups[n + 3].Value
        , match.Groups[n + 4].Value
        , match.Groups[n + 5].Value
        , match.Groups[n + 6].Value
        , match.Groups[n + 0].Value
        , match.Groups[n + 7].Value
        , match.Groups[n + 8].Value
        , kbkLink
        )
        );
            return true;
        }

        #region Для взаимодействия с архивом посылок

        /// <summary>
        /// Caches only the state the current format needs, keyed by a prefix plus packageID.
        /// Example: package 7 stores i7, c7 and a7 for a text package, and dbf7 and table7 for an
        /// archive.
        /// </summary>
        public void PushDataToSession(string packageID)
        {
            if (m_isMinfinFormat)
            {
                WBCache.Set(m_insertScripts, "i" + packageID);
                WBCache.Set(m_createScripts, "c" + packageID);
                WBCache.Set(m_additionalScripts, "a" + packageID);
            }
            else
            {
                WBCache.Set(m_dbfDataSet, "dbf" + packageID);
                WBCache.Set(m_tableDescriptors, "table" + packageID);
            }
        }

        #endregion

        /// <summary>
        /// nastr holds two lines separated by CRLF: first, comma-separated from-to ranges of
        /// windows-1251 byte codes to delete; second, comma-separated from=to code pairs to
        /// translate. Translation runs first, so a character translated into a deleted range is
        /// deleted too, and code 124 is left out of both. Example: 1-8,11-12 then 150=45 turns byte
        /// 150's character into byte 45's and removes codes 1 to 8 and 11 to 12.
        /// </summary>
        private static string replaceBannedSymbols(string text, string nastr)
        {
            StringBuilder result = new StringBuilder(text);
            try
            {
                Encoding enc = Encoding.GetEncoding("windows-1251");
                string[] separator = new string[1] { "\r\n" };

                // A setting without its second line, with a from greater than its to, with a code
                // above 255 or with a non-number throws, and the catch wraps the error with the
                // setting text.
                string[] ar1251Format = nastr.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                separator[0] = ",";
                string[] ar1251 = ar1251Format[0].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                string[] arSimbols = ar1251Format[1].Split(separator, StringSplitOptions.RemoveEmptyEntries);

                separator[0] = "=";
                foreach (string st in arSimbols)
                {
                    string[] mas = st.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                    if (mas[0] != "124")
                    {
                        char from = getCharFromByte(Convert.ToByte(mas[0]), enc);
                        char to = getCharFromByte(Convert.ToByte(mas[1]), enc);
                        result = result.Replace(from, to);
                    }
                }

                separator[0] = "-";

                // строка с недопустимыми символами
                List<char> charsForRemove = new List<char>();

                foreach (string st in ar1251)
                {
                    string[] mas = st.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    int from = Convert.ToInt16(mas[0]);
                    int to = Convert.ToInt16(mas[1]);
                    if (from > to) throw new Exception();

                    for (int i = from; i <= to; i++)
                    {
                        if (i != 124)
                        {
                            charsForRemove.Add(getCharFromByte(Convert.ToByte(i), enc));
                        }
                    }
                }
                text = result.ToString();
                // Walks the translated text and removes every occurrence of each banned character
                // it meets.
                foreach (char c in text)
                {
                    if (charsForRemove.Contains(c))
                    {
                        result = result.Replace(c.ToString(), "");
                    }
                }
                // StringBuilder.Replace changes the builder in place, so the quotes are doubled
                // even though the return value is not used.
                result.Replace("'", "''");
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Не корректная настройка: {0}", nastr), e);
            }

            return result.ToString();
        }

        /// <summary>
        /// Trims the field, and an empty value becomes an unquoted null. Quotes already doubled by
        /// replaceBannedSymbols are collapsed before doubling, so they are not doubled twice: O'K
        /// arrives as O''K and leaves as 'O''K'.
        /// </summary>
        private static string SqlValue(string field)
        {
            string value = field.Trim();
            if (value == "") return "null";
            return "'" + value.Replace("''", "'").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Breaks up comment delimiters, so the text can sit inside an SQL block comment without
        /// ending it.
        /// </summary>
        private static string CommentText(string text)
        {
            return text.Replace("*/", "* /").Replace("/*", "/ *");
        }

        /// <summary>
        /// With the windows-1251 encoding passed by the callers, each byte decodes to exactly one
        /// character.
        /// </summary>
        private static char getCharFromByte(byte b, Encoding enc)
        {
            byte[] bs = new byte[1];
            bs[0] = b;
            char[] chars = enc.GetChars(bs);
            return chars[0];
        }

        /// <summary>
        /// Reads the NASTR_CHAR_TRANSLATE setting of the given protocol. On failure the same
        /// exception object is rethrown with text appended to its HelpLink.
        /// </summary>
        private static string getNastrCharTranslate(string protocolName)
        {
            try
            {
                string sql = string.Format("select dbo.get_val('{0}','NASTR_CHAR_TRANSLATE',0)", protocolName);
                string res = SqlCommon.GetScalar(sql);
                return res;
            }
            catch (Exception e)
            {
                e.HelpLink += "Ошибка получения алгоритма подписывания.";
                throw (e);
            }
        }
    }
}
