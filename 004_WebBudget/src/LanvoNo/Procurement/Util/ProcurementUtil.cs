using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using LanvoNo.Procurement.Data;

using Microsoft.ApplicationBlocks.Data;
using System.Configuration;

namespace LanvoNo.Procurement.Util
{
    public abstract class ProcurementUtil
    {
        /// Вычисляет базовый адрес страницы
        public static string GetBaseAddress()
        {
            return "http://" + HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port + HttpContext.Current.Request.ApplicationPath + "/";
        }

        /// Получает страницу для работы с документом, основываясь на его коде
        /// код вида 'CODE1_CODE2_CODE3', например: DOCUMENTS_GOS_NEED
        public static string GetPageUrlForDocumentCode(string documentCode)
        {
            switch (documentCode.ToUpper())
            {
                case "DOCUMENTS_GOS_NEED":
                    {
                        return "need.aspx";
                    }
                case "DOCUMENTS_GZW_LOT":
                    {
                        return "lot.aspx";
                    }
                case "DOCUMENTS_GZW_QUERY":
                    {
                        return "query.aspx";
                    }
                case "DOCUMENTS_GZW_PROTOCOL":
                    {
                        return "protocol.aspx";
                    }
                case "DOCUMENTS_GOS_ZAKAZ":
                    {
                        return "contract.aspx";
                    }
                default:
                    {
                        return "order.aspx";
                    }
            }
        }

        /// Преобразует значение переменной в символьное представление для инструкции SQL
        public static string ValueToSQLString(object columnValue)
        {
            if (columnValue == null)
            {
                return "NULL";
            }
            else
            {
                TypeCode typecode = System.Type.GetTypeCode(columnValue.GetType());
                switch (typecode)
                {
                    case TypeCode.String:
                        {
                            return "'" + EscapeText(columnValue.ToString()) + "'";
                        }
                    case TypeCode.DateTime:
                        {
                            DateTime date1 = Convert.ToDateTime(columnValue);
                            if ((date1.Hour != 0) || (date1.Minute != 0) || (date1.Second != 0))
                            {
                                return "'" + date1.ToString("yyyyMMdd") + " " + date1.ToString(@"HH\:mm\:ss") + "'";
                            }
                            else if (date1 > DateTime.MinValue)
                            {
                                return "'" + date1.ToString("yyyyMMdd") + "'";
                            }
                            else
                            {
                                return "NULL";
                            }
                        }
                    case TypeCode.Double:
                    case TypeCode.Single:
                    case TypeCode.Decimal:
                        {
                            return Convert.ToDouble(columnValue).ToString().Replace(',', '.');
                        }
                    case TypeCode.DBNull:
                        {
                            return "NULL";
                        }
                    default:
                        {
                            return EscapeText(columnValue.ToString());
                        }
                }
            }
        }

        private static string EscapeText(string textToEscape)
        {
            string replacedString = textToEscape.Replace("\\", "\\\\");
            string replacedStringWithQuots = replacedString.Replace("'", @"\'");
            return replacedStringWithQuots;
        }

        /// Экранирует значение для подстановки в строковый литерал SQL
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// Получает дату в строковом представлении (еез времени) 
        public static string StrFromDateWithoutTime(object value)
        {
            if ((value == null) || (value is DBNull))
            {
                return "\"не указано\"";
            }
            else if (value is DateTime)
            {
                return Convert.ToDateTime(value).ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
            }
            else
            {
                return value.ToString();
            }
        }

        /// Возвращает int-значение, переданное в переменной типа object 
        public static int IntFromValue(object value)
        {
            int outValue = 0;
            if ((value != null) && !(value is DBNull))
            {
                try
                {
                    outValue = Convert.ToInt32(value);
                }
                catch (FormatException)
                {
                    WebBudget.Logger.Warn("Попытка преобразования значения «" + value + "» в int");
                }
                catch (OverflowException) { /* ignored */ }
            }
            return outValue;
        }

        /// Возвращает DateTime-значение, переданное в переменной типа object 
        public static DateTime DateTimeFromValue(object value)
        {
            DateTime outValue = DateTime.MinValue;
            if ((value != null) && !(value is DBNull) && (value.ToString() != ""))
            {
                try
                {
                    outValue = Convert.ToDateTime(value);
                }
                catch (FormatException)
                {
                    WebBudget.Logger.Warn("Попытка преобразования значения «" + value + "» в дату");
                }
                catch (OverflowException) { /* ignored */ }
            }
            return outValue;
        }

        public static float FloatFromValue(object value)
        {
            float outValue = 0;
            if ((value != null) && !(value is DBNull))
            {
                try
                {
                    outValue = Convert.ToSingle(value);
                }
                catch (FormatException)
                {
                    WebBudget.Logger.Warn("Попытка преобразования значения «" + value + "» в float");
                }
                catch (OverflowException) { /* ignored */ }
            }
            return outValue;
        }

        public static double DoubleFromValue(object value)
        {
            double outValue = 0;
            if ((value != null) && !(value is DBNull))
            {
                try
                {
                    outValue = Convert.ToDouble(value);
                }
                catch (FormatException)
                {
                    WebBudget.Logger.Warn("Попытка преобразования значения «" + value + "» в double");
                }
                catch (OverflowException) { /* ignored */ }
            }
            return outValue;
        }

        public static string LinkValueFromIntValue(int link)
        {
            return link <= 0 ? "NULL" : link.ToString();
        }

        public static bool BoolFromValue(object value)
        {
            bool outValue = false;
            if ((value != null) && !(value is DBNull))
            {
                try
                {
                    outValue = Convert.ToBoolean(value);
                }
                catch (FormatException)
                {
                    WebBudget.Logger.Warn("Попытка преобразования значения «" + value + "» в bool");
                }
                catch (OverflowException) { /* ignored */ }
            }
            return outValue;
        }
        public static string IsEmptyString(string sourceValue, string newValue)
        {
            if (sourceValue != null)
                if (!sourceValue.Equals(String.Empty))
                    return sourceValue;
                else
                    return newValue;
            else
                return newValue;

        }
        public static string StringFromDate(DateTime sourceValue, string emptyValue)
        {
            if (!DateTime.Equals(sourceValue, DateTime.MinValue))
                return sourceValue.ToShortDateString();
            else
                return emptyValue;

        }
        public static string GetDocumentNameByCode(string code)
        {
            if (HttpContext.Current.Application["documentNameByCode_" + code] != null)
                return HttpContext.Current.Application["documentNameByCode_" + code].ToString();
            else
            {
                string documentName = WebBudget.SqlCommon.GetScalar("SELECT dbo.OBJ_NAME('" + SqlQuote(code) + "')");
                HttpContext.Current.Application["documentNameByCode_" + code] = documentName;
                return documentName;
            }
        }
        public static string GetDocumentPlaceCode(int documentLink, int mode)
        {
            return WebBudget.SqlCommon.GetScalar(String.Format("SELECT dbo.GZW_GET_DOCUMENT_PLACE({0},{1})", documentLink, mode));
        }
        public static string GetMD5Hash(string input)
        {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] bs = System.Text.Encoding.ASCII.GetBytes(input);
            bs = x.ComputeHash(bs);
            StringBuilder s = new StringBuilder();
            foreach (byte b in bs)
            {
                s.Append(b.ToString("x2"));
            }
            return s.ToString().Substring(0, s.ToString().Length - 2);
        }
        public static string GetSignString(string[] StrArray)
        {
            string signStr = "";
            foreach (string s in StrArray)
            {
                signStr = signStr + s + "|";
            }
            return signStr;
        }
        public static string GetSignStringFromArr(string objCode, string[] StrArray, string[] StrCodeArray)
        {
            try
            {
                string query = string.Format("exec GZW_EXT_SIGN_STR @cObjCode='{0}',@cTable='#reg_tt'", SqlQuote(objCode));
                StringCollection queries = new StringCollection();
                queries.Add("create table #reg_tt([text] varchar(1000),[objectCode] varchar(254))");
                for (int i = 0; i < StrArray.Length; i++)
                {
                    queries.Add(string.Format("insert into #reg_tt values('{0}','{1}')", SqlQuote(StrArray[i]), SqlQuote(StrCodeArray[i])));
                }
                DataSet ds = WebBudget.SqlCommon.ExecuteDataSet(query, new StringCollection[] { queries });
                if (ds == null)
                    throw new Exception("Сервер не вернул данные");
                else
                    return ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                string message = string.Format("Ошибка GZW_EXT_SIGN_STR({0}) [{1}] \r\n ", objCode, ex.Message);
                WebBudget.Logger.Error(message);
                throw new Exception(message);
            }
        }
        /// Получает строковое представление SQL-команды вызова соответствующей ХП из параметров SP
        public static string GetQueryFromSqlParameters(string procName, SqlParameter[] sqlParams)
        {
            string sqlText = "EXEC " + procName + " ";
            for (int i = 0; i < sqlParams.Length; i++)
                if (sqlParams[i].Value != null)
                {
                    sqlText += sqlParams[i].ParameterName + "=" + (sqlParams[i].SqlDbType == SqlDbType.VarChar ? @"'" : "") + sqlParams[i].Value + (sqlParams[i].SqlDbType == SqlDbType.VarChar ? @"'" : "");
                    sqlText += ",";
                }
            sqlText = sqlText.Substring(0, sqlText.Length - 1);
            return sqlText;
        }

        /// Проверяем содержит ли строка только цифры
        public static bool IsDigits(string str)
        {
            System.Text.RegularExpressions.Regex regExp = new System.Text.RegularExpressions.Regex(@"\d");
            return ((regExp.Replace(str, "") == "") ? true : false);
        }

        public static void FillItemTableRows(DocumentObject m_document, Table tableItems)
        {
            double res = 0;
            for (int i = 0; i < m_document.ItemLinks.Length; i++)
            {
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                tc.Text = m_document.ItemNames[i];
                tc.ToolTip = "Наименование продукции/услуг/работ";
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = m_document.ItemReqs[i];
                tc.ToolTip = "Характеристики";
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = m_document.ItemUnitNames[i];
                tc.ToolTip = "Единица измерения";
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = (m_document.ItemPrices[i] != 0 ? String.Format("{0:C}", m_document.ItemPrices[i]) : "");
                tc.ToolTip = "Стоимость единицы";
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = (m_document.ItemCounts[i] != 0 ? m_document.ItemCounts[i].ToString() : "");
                tc.ToolTip = "Количество единиц";
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);

                tc = new TableCell();
                double sum = m_document.ItemTotals[i];
                res += sum;
                tc.Text = String.Format("{0:C}", sum);
                tc.ToolTip = "Суммарная стоимость продукции или услуг";
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);
                tr.CssClass = "itemTableRow";

                tableItems.Rows.Add(tr);
            }
            if (tableItems.Rows.Count > 0)
            {
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();
                tc.ColumnSpan = tableItems.Rows[0].Cells.Count - 1;
                tc.Text = "Итого:";
                tc.HorizontalAlign = HorizontalAlign.Right;
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = String.Format("{0:C}", res);
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);

                tableItems.Rows.Add(tr);
            }
        }

        public static void FillUserTableRows(DocumentAuctionCard m_document, Table tableItems)
        {
            for (int i = 0; i < m_document.UserLinks.Length; i++)
            {
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();

                tc.Text = m_document.UserNames[i];
                tc.ToolTip = "Наименование (ФИО)";
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = m_document.UserINNs[i];
                tc.ToolTip = "ИНН";
                tc.HorizontalAlign = HorizontalAlign.Center;
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Text = m_document.UserAdrs[i];
                tc.ToolTip = "Юридический адрес(прописки)";
                tc.HorizontalAlign = HorizontalAlign.Left;
                tr.Cells.Add(tc);
                tr.CssClass = "itemTableRow";

                tableItems.Rows.Add(tr);
            }
        }
        public static string GetSellersList(DocumentAuctionCard m_document)
        {
            string sellers = "";
            for (int i = 0; i < m_document.UserLinks.Length; i++)
            {
                sellers += string.Format("<b>{0}</b>, ", m_document.UserNames[i]);
            }
            if (sellers.Length == 0) return "<b>отсутствуют</b>";
            return sellers.Substring(0, sellers.Length - 2);
        }

        public static string ExportTzDoc(string link)
        {
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_EXPORT_DOC",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link));
            }
            catch (SqlException e)
            {
                WebBudget.Logger.Error("Ошибка экспорта данных документа", e);
                return e.Message.Replace("'", "");
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml("<?xml version='1.0' ?> <document></document>");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    XmlNode xnEl = xmlDoc.CreateElement("lot");
                    for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                    {
                        XmlNode x = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                        x.InnerText = ds.Tables[0].Rows[i][x.Name].ToString();
                        xnEl.AppendChild(x);
                    }
                    xmlDoc.DocumentElement.AppendChild(xnEl);
                }
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ContentType = "file";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + "exportFile.xml");

                HttpContext.Current.Response.HeaderEncoding = Encoding.UTF8;
                HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
                HttpContext.Current.Response.Write(xmlDoc.InnerXml);
                HttpContext.Current.Response.End();
            }
            catch (Exception e)
            {
                WebBudget.Logger.Error("Ошибка экспорта документа", e);
                return e.Message.Replace("'", "");
            }
            return "ok";
        }

        public static void FillDocFilesTableRows(DocumentFiles m_doc, Table tableItems, Panel panel, string code)
        {
            HiddenField hf = new HiddenField();//сколько хидденов будет (сколько файлов доков)
            hf.ID = code;
            hf.Value = m_doc.FileDocNumber.Length.ToString();
            panel.Controls.Add(hf);

            for (int i = 0; i < m_doc.FileDocNumber.Length; i++)
            {
                HiddenField doc = new HiddenField();
                doc.ID = code + i;
                doc.Value = m_doc.FilePath[i];
                panel.Controls.Add(doc);

                TableRow tr = new TableRow();
                tr.Attributes["style"] = "border-color:White;border-width:1px;border-style:solid;";
                TableCell tc = new TableCell();
                tc.Attributes["style"] = "border-color:White;border-width:1px;border-style:solid;";
                string tch = "<a id=" + code + "doc" + i + " href='' target='_blank'>"+m_doc.FileName[i];
                tc.Text = tch + "</a>";
                tc.ToolTip = "Файл";
                tc.HorizontalAlign = HorizontalAlign.Left;
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Attributes["style"] = "border-color:White;border-width:1px;border-style:solid;";
                tc.Text = m_doc.FileDate[i];
                tc.ToolTip = "Дата размещения";
                tc.HorizontalAlign = HorizontalAlign.Right;
                tc.CssClass = "itemCell";
                tr.Cells.Add(tc);

                tc = new TableCell();
                tc.Attributes["style"] = "border-color:White;border-width:1px;border-style:solid;";
                tc.Text = "<a id=" + code + "html" + i + " href=''><img src='images/FormDictionary/next.png'/></a>";
                tc.CssClass = "itemCell";
                tr.CssClass = "itemTableRow2";
                tableItems.Rows.Add(tr);
            }

        }

        public static string GetBaseUrl(string str)
        {
            string[] url = str.Replace("||", "|").Split('|');
            if(url.Length<=2)
                return "";            
            return url[0] + "//" + url[1] +"/"+ url[2] + "/";
        }
        public static string GetFullAdr(string adr)
        {
            string[] m = adr.Split('/');
            if (m.Length == 1)
            {
                return adr;
            }
            else
                return string.Format("{0},г.{1}, ул. {2}, корп.{3}, дом {4}, кв./офис {5}", m[1],m[0],m[2],m[4],m[3],m[5] );
        }
        /// Получаем линк типа корреспондента ГЗ почтовый адрес
        public static string GetPostGzTypeLink()
        {
            return WebBudget.SqlCommon.GetScalar("select [link]  from s_corr where [object]=dbo.obj_id('DICTIONARY_CORR_TYPE')  and [inn]='POST_GZ'");
        }

        /// Получение текущей даты/времени
        public static string GetCurrentTime()
        {
            return WebBudget.SqlCommon.GetScalar("select GETDATE()");
        }

        /// Получение значения переев на объекте
        public static string GetVal(string cObjCode, string cProp,int nUsers)
        {
            return WebBudget.SqlCommon.GetScalar(string.Format("select dbo.get_val('{0}', '{1}', {2}) ", SqlQuote(cObjCode), SqlQuote(cProp), nUsers));
        }

        /// Получение информации о операторах
        public static string GetGzOperatorInfo()
        {
            return WebBudget.SqlCommon.GetScalar("select [dbo].[GZW_GET_OPERATOR_INFO]()");
        }
        
        /// Получение информации о распиании
        public static string GetGzSiteTimeTableInfo()
        {
            return WebBudget.SqlCommon.GetScalar("select [dbo].[GZW_GET_SITE_TIME_TABLE]()");
        }

        /// Процедура поиска расстановки точек (сокращение фамилии до первой буквы)
        public static string GetNormalizedStr(string str)
        {
            string st = "";
            for (int i = 0; i < str.Length; i++)
            {
                st += str[i];
                if (str[i] == '.')
                    st += " ";
            }
            return st;
        }

        public static string GetShortCommName(string manName)
        {
            string[] mas = ProcurementUtil.GetNormalizedStr(manName).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return mas[1][0]+ "." + mas[2][0] + ". " + mas[0];
        }
        public static string[] GetComission(string comission)
        {
            string[] comList = (comission.Contains(",") ? comission.Split(new char[] { ',' }) : comission.Split(new char[] { '\r' }));
            for (int i = 0; i < comList.Length; i++)
            {
                comList[i] = comList[i].Replace('\n',  ' ');
                comList[i] = comList[i].Trim();
            }
            return comList;
        }

        public static string[] GetNonComission(string[] comission, string[] comissionPresent)
        {
            string[] comissionNonPresent = new string[comission.Length - comissionPresent.Length];
            int count = 0;
            for (int i = 0; i < comission.Length; i++)
            {
                bool check = false;
                for (int j = 0; j < comissionPresent.Length; j++)
                {
                    if (comission[i] == comissionPresent[j])
                        check = true;
                }
                if (!check)
                {
                    comissionNonPresent[count] = comission[i];
                    count++;
                }
            }
            return comissionNonPresent;
        }
        public static int GetManPosition(string manName, string[] comission)
        {
            for (int i = 0; i < comission.Length; i++)
            {
                if (comission[i] == manName)
                    return i + 1;
            }
            return 0;
        }
        /// Процедура генерации файла протокола
        public static string GenerateProtocolDoc(string link)
        {
            string resCheck = CheckDocPubState(link, "SYS_PRIM_PROTOCOL_FILE");
            if (resCheck == "0")
            {
                XmlDocument xmlProtocol = new XmlDocument();
                string sqlText;
                try
                {
                    sqlText = string.Format("exec GZW_SELECT_PROTOCOL_DATA @_nCreditLink = {0}", Convert.ToInt64(link));
                    xmlProtocol = WebBudget.SqlCommon.ExecuteXmlDocument(sqlText);
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                    throw WebBudget.ErrorManager.ErrorAJAX(ex, "Ошибка GenerateProtocolDoc()");
                }
                if (xmlProtocol == null)
                    return "Ошибка. Сервер не вернул данные.";

                HttpContext currContext = HttpContext.Current;
                string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
                string pathProt = string.Empty;
                string pathDowProt = string.Empty;
                try
                {
                    //Получаем файл готовой форм-лы
                    string fileName = docPath + @"\templates\xslt\" + xmlProtocol.DocumentElement.ChildNodes[0].InnerText + ".xslt";
                    string filePath = WebBudget.PathProvider.TempFolder + "XmlTemplate" + xmlProtocol.DocumentElement.ChildNodes[1].InnerText + ".xml";
                    pathProt = WebBudget.PathProvider.TempFolder + "XmlTemplate" + xmlProtocol.DocumentElement.ChildNodes[1].InnerText + ".doc";
                    pathDowProt = xmlProtocol.DocumentElement.ChildNodes[2].InnerText;
                    xmlProtocol.Save(filePath);
                    XslTransform myXslTransform = new XslTransform();
                    myXslTransform.Load(fileName);
                    XmlTextWriter myWriter = new XmlTextWriter(pathProt.ToLower(), Encoding.Default);
                    myXslTransform.Transform(xmlProtocol, null, myWriter);
                    myWriter.Close();

                    SaveGenerateFile(pathProt, "Протокол", link, 5);
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                    throw WebBudget.ErrorManager.ErrorAJAX(ex, "Ошибка GenerateProtocolDoc()");
                }
                return "ok";

            }
            return resCheck;
        }

        /// Процедура генерации файла извещения
        public static string GenerateNotificationDoc(string link, int mode)
        {
            string resCheck = CheckDocPubState(link, "SYS_PRIM_NOTIFICATION_FILE");
            if (resCheck == "0")
            {
                XmlNode xnEl = null;
                HttpContext currContext = HttpContext.Current;
                string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
                DataSet ds = new DataSet();
                try
                {
                    SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                    objConn.Open();
                    SqlParameter param1 = new SqlParameter("@nLink", link);
                    SqlParameter param2 = new SqlParameter("@nMode", mode);
                    SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                    objCmd.ExecuteNonQuery();
                    objCmd = new SqlCommand("GZW_SELECT_NOTIFIC_DATA", objConn);
                    objCmd.Parameters.Add(param1);
                    objCmd.Parameters.Add(param2);
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                    SqlDataAdapter da = new SqlDataAdapter(objCmd);
                    da.Fill(ds);
                    objConn.Close();
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла извещения", ex);
                    string msg = ex.Message.Replace("'", "");
                    return msg;
                }

                string pathView = ds.Tables[0].Rows[0]["code"].ToString();
                string name = ds.Tables[1].Rows[0]["fileName"].ToString();


                string xmlPath = WebBudget.PathProvider.TempFolder + "XmlTemplate";
                if (!Directory.Exists(xmlPath))
                {
                    Directory.CreateDirectory(xmlPath);
                }
                string path_xml = xmlPath + "\\" + name + ".xml";
                string path_xslt = docPath + @"\templates\xslt\" + pathView + ".xslt";
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml("<document></document>");
                    ds.WriteXml(path_xml);

                    XmlDocument xmlAgregator = new XmlDocument();
                    xmlAgregator.Load(path_xml);
                    xmlAgregator.DocumentElement.InnerXml = xmlAgregator.DocumentElement.InnerXml.Replace("$o$", "<").Replace("$c$", ">");
                    XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                    for (int i = 0; i < 3; i++)
                    {
                        XmlNode xEl = xProts[i];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }

                    int k = 3;
                    for (; System.Convert.ToInt32(xProts[k].Name.Replace("Table", "")) == 3; k++)
                    {
                        XmlNode xEl = xProts[k];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }

                    for (int i = k; i < xProts.Count; i++)
                    {
                        int key = ((System.Convert.ToInt32((xProts[i].Name.Replace("Table", ""))) - 4 + 1) % 17);
                        if (key == 0) key = 17;
                        if (key == 1)
                            xnEl = xmldoc.CreateElement("lot");
                        XmlNode newEl = xmldoc.CreateElement("Table" + key);
                        newEl.InnerXml = xProts[i].InnerXml;
                        xnEl.AppendChild(newEl);
                        if (i == xProts.Count - 1)
                        {
                            xmldoc.DocumentElement.AppendChild(xnEl);
                        }
                        else if ((key == 17) && (xProts[i].Name != xProts[i + 1].Name))
                        {
                            xmldoc.DocumentElement.AppendChild(xnEl);
                        }
                    }
                    xmldoc.Save(path_xml);

                    XsltSettings settings = new XsltSettings(false, true);
                    XslCompiledTransform myXslTrans = new XslCompiledTransform();
                    myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                    string path_xml_view = xmlPath + "\\" + name + ".doc";
                    XmlTextWriter myWriter = new XmlTextWriter(path_xml_view.ToLower(), Encoding.Default);
                    myXslTrans.Transform(xmldoc, null, myWriter);
                    myWriter.Close();

                    SaveGenerateFile(path_xml_view, name, link, mode);
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла извещения", ex);
                    string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                    return msg;
                }
                return "ok";
            }
            return resCheck;
        }
        public static string SaveGenerateFile(string pass, string fileName, string link, int mode)
        {
            string path;
            try
            {
                path = WebBudget.UploadServiceWrapper.UploadFile(pass);
            }
            catch (Exception ex)
            {
                string message = string.Format("Ошибка при сохранении файла первички на СП с использованием сервиса UploadService [{0}] при генерации документа [{1}]",
                ex.Message, mode);
                WebBudget.Logger.Error(message);
                throw new Exception(message);
            }
            try
            {
                SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                objConn.Open();
                SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                objCmd.ExecuteNonQuery();
                objCmd = new SqlCommand("dbo.[GZW_SAVE_FILE_PATH]", objConn);
                objCmd.CommandType = CommandType.StoredProcedure;
                SqlParameter[] parArr = new SqlParameter[]{
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@cPath", path),
                    new SqlParameter("@cFileName", fileName + ".doc"),
                    new SqlParameter("@nMode", mode)};
                objCmd.Parameters.AddRange(parArr);
                objCmd.ExecuteNonQuery();
                objConn.Close();
            }
            catch (SqlException ex)
            {
                string message = string.Format("Ошибка при сохранении пути файла первички в базу с использованием ХП {1} , [{0}]", ex.Message, "dbo.[GZW_SAVE_FILE_PATH]");
                WebBudget.Logger.Error(message, ex);
                throw new Exception(message);
            }
            return "ok";
        }
        /// Процедура генерации файла документации
        public static string GenerateDocumentationDoc(string link, int mode)
        {
            string resCheck = CheckDocPubState(link, "SYS_PRIM_DOCUMENTATION_FILE");
            if (resCheck != "0")
            {
                return resCheck;
            }

            XmlNode xnEl = null;
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);

            DataSet ds = new DataSet();
            try
            {
                SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                objConn.Open();
                SqlParameter param1 = new SqlParameter("@nLink", link);
                SqlParameter param2 = new SqlParameter("@nMode", mode);
                SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                objCmd.ExecuteNonQuery();
                objCmd = new SqlCommand("GZW_SELECT_DOCUMENTATION_DATA", objConn);
                objCmd.Parameters.Add(param1);
                objCmd.Parameters.Add(param2);
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                SqlDataAdapter da = new SqlDataAdapter(objCmd);
                da.Fill(ds);
                objConn.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла документации", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }

            string pathView = ds.Tables[0].Rows[0]["code"].ToString();
            string name = ds.Tables[1].Rows[0]["fileName"].ToString();

            string xmlPath = WebBudget.PathProvider.TempFolder + "XmlTemplate";
            if (!Directory.Exists(xmlPath))
            {
                Directory.CreateDirectory(xmlPath);
            }
            string path_xml = xmlPath + "\\" + name + ".xml";
            string path_xslt = docPath + @"\templates\xslt\" + pathView + ".xslt";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<document></document>");
                ds.WriteXml(path_xml);

                XmlDocument xmlAgregator = new XmlDocument();
                xmlAgregator.Load(path_xml);
                xmlAgregator.DocumentElement.InnerXml = xmlAgregator.DocumentElement.InnerXml.Replace("$o$", "<").Replace("$c$", ">");
                XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                for (int i = 0; i < 3; i++)
                {
                    XmlNode xEl = xProts[i];
                    if (xEl != null)
                    {
                        XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                        xmldoc.DocumentElement.AppendChild(xnNewNode);
                    }
                }

                int k = 3;
                try
                {
                    for (; System.Convert.ToInt32(xProts[k].Name.Replace("Table", "")) == 3; k++)
                    {
                        XmlNode xEl = xProts[k];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла документации", ex);
                    string msg = "не указаны лоты.";
                    return msg;
                }

                for (int i = k; i < xProts.Count; i++)
                {
                    int key = ((System.Convert.ToInt32((xProts[i].Name.Replace("Table", ""))) - 4 + 1) % 17);
                    if (key == 0) key = 17;
                    if (key == 1)
                        xnEl = xmldoc.CreateElement("lot");
                    XmlNode newEl = xmldoc.CreateElement("Table" + key);
                    newEl.InnerXml = xProts[i].InnerXml;
                    xnEl.AppendChild(newEl);
                    if (i == xProts.Count - 1)
                    {
                        xmldoc.DocumentElement.AppendChild(xnEl);
                    }
                    else if ((key == 17) && (xProts[i].Name != xProts[i + 1].Name))
                    {
                        xmldoc.DocumentElement.AppendChild(xnEl);
                    }
                }
                xmldoc.Save(path_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform myXslTrans = new XslCompiledTransform();
                myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                string path_xml_view = xmlPath + "\\" + name + ".doc";
                XmlTextWriter myWriter = new XmlTextWriter(path_xml_view.ToLower(), Encoding.Default);
                myXslTrans.Transform(xmldoc, null, myWriter);
                myWriter.Close();
                SaveGenerateFile(path_xml_view, name, link, mode);

                return "ok";
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла документации", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }
        }

        /// Процедура генерации заявки на проведение размещения для постингов торгов
        public static string GeneratePlaceBidDoc(string link)
        {
            XmlNode xnEl = null;
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
            
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_SELECT_DOCUMENTATION_DATA",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),new SqlParameter("@nMode", 6));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла заявки на проведение размещения", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            string pathView = ds.Tables[0].Rows[0]["code"].ToString();
            string name = ds.Tables[1].Rows[0]["fileName"].ToString();
            string path_xml = docPath + "\\documents\\PlaceBid\\" + name + ".xml";
            string path_xslt = docPath + @"\templates\xslt\" + pathView + ".xslt";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<document></document>");

                ds.WriteXml(path_xml);

                XmlDocument xmlAgregator = new XmlDocument();
                xmlAgregator.Load(path_xml);
                XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                for (int i = 0; i < 3; i++)
                {
                    XmlNode xEl = xProts[i];
                    if (xEl != null)
                    {
                        XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                        xmldoc.DocumentElement.AppendChild(xnNewNode);
                    }
                }

                int k = 3;
                try
                {
                    for (; System.Convert.ToInt32(xProts[k].Name.Replace("Table", "")) == 3; k++)
                    {
                        XmlNode xEl = xProts[k];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла заявки на проведение размещения", ex);
                    string msg = "не указаны лоты.";
                    return msg;
                }

                for (int i = k; i < xProts.Count; i++)
                {
                    int key = ((System.Convert.ToInt32((xProts[i].Name.Replace("Table", ""))) - 4 + 1) % 17);
                    if (key == 0) key = 17;
                    if (key == 1)
                        xnEl = xmldoc.CreateElement("lot");
                    XmlNode newEl = xmldoc.CreateElement("Table" + key);
                    newEl.InnerXml = xProts[i].InnerXml;
                    xnEl.AppendChild(newEl);
                    if (i == xProts.Count - 1)
                    {
                        xmldoc.DocumentElement.AppendChild(xnEl);
                    }
                    else if ((key == 17) && (xProts[i].Name != xProts[i + 1].Name))
                    {
                        xmldoc.DocumentElement.AppendChild(xnEl);
                    }
                }
                xmldoc.Save(path_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform myXslTrans = new XslCompiledTransform();
                myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                string path_xml_view = docPath + "\\documents\\PlaceBid\\" + name + ".doc";
                XmlTextWriter myWriter = new XmlTextWriter(path_xml_view.ToLower(), Encoding.Default);
                myXslTrans.Transform(xmldoc, null, myWriter);
                myWriter.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла заявки на проведение размещения", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }
            try
            {
                SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                                CommandType.StoredProcedure,
                                "dbo.[GZW_SAVE_FILE_PATH]",
                                WebBudget.UserID.Current.CommandTimeout,
                                new SqlParameter("@nLink", link),
                                new SqlParameter("@cPath", "documents/PlaceBid/" + name + ".doc"),
                                new SqlParameter("@cFileName", name + ".doc"),
                                new SqlParameter("@nMode", 6));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла заявки на проведение размещения", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            return "ok";
        }

        /// Процедура генерации файла сообщения 
        public static string GenerateDocumentationMsg(string link)
        {
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);

            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_SELECT_MSG",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@nMode", SqlDbType.BigInt));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла уведомления о внесении изменений в документацию", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            string changeOrder = ds.Tables[0].Rows[0]["changeOrder"].ToString(); //Порядковый номер изменения
            string file_xml = docPath + @"\documents\documentation\msg\DOCUM_CHANGE_MSG" + link  + changeOrder + ".xml"; //Путь к xml-файлу
            string file_xslt = docPath + @"\templates\xslt\DOCUM_CHANGE_MSG.xslt"; //Путь к xslt-файлу
            string file_name = "DOCUM_CHANGE_MSG" + link  + changeOrder;
            try
            {
                ds.WriteXml(file_xml);

                XmlDocument doc = new XmlDocument();
                doc.Load(file_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform xslTrans = new XslCompiledTransform();
                xslTrans.Load(file_xslt, settings, new XmlUrlResolver());

                string file_view = docPath + @"\documents\documentation\msg\DOCUM_CHANGE_MSG" + link   + changeOrder + ".doc"; //Путь к doc-файлу
                XmlTextWriter xmlWriter = new XmlTextWriter(file_view.ToLower(), Encoding.Default);
                xslTrans.Transform(doc, null, xmlWriter);
                xmlWriter.Close();

            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла уведомления о внесении изменений в документацию", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }

            try
            {
                SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "dbo.[GZW_SAVE_FILE_PATH]",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@cPath", "\\documents\\documentation\\msg\\" + file_name),
                    new SqlParameter("@cFileName", file_name),
                    new SqlParameter("@nMode", 4));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла уведомления о внесении изменений в документацию", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            return "ok";
        }
        /// Процедура генерации заявок обычной процедуры
        public static string GenerateOrdinaryDoc(string link)
        {
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);

            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_SELECT_GEN_DOC_ORDINARY",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@nMode", SqlDbType.BigInt));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }

            string File_name = ds.Tables[0].Rows[0]["fileName"].ToString();
            string file_xml = docPath + ds.Tables[0].Rows[0]["xmlFile"]; //Путь к xml-файлу
            string file_xslt = docPath + ds.Tables[0].Rows[0]["xsltFile"]; //Путь к xslt-файлу
            string file_view = docPath + ds.Tables[0].Rows[0]["filePath"]; //Путь к doc-файлу

            try
            {
                ds.WriteXml(file_xml);
                XmlDocument doc = new XmlDocument();
                doc.Load(file_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform xslTrans = new XslCompiledTransform();
                xslTrans.Load(file_xslt, settings, new XmlUrlResolver());
                XmlTextWriter xmlWriter = new XmlTextWriter(file_view, Encoding.Default);
                xslTrans.Transform(doc, null, xmlWriter);
                xmlWriter.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }
            try
            {
                SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "dbo.[GZW_SAVE_FILE_PATH]",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@cPath", file_view + File_name),
                    new SqlParameter("@cFileName", File_name),
                    new SqlParameter("@nMode", 5));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            return "ok";
        }
        /// Процедура генерации файла rss
        public static string GenerateRssXml(string link)
        {
            DataTable leadChannel = new DataTable();
            DataTable newsChannel = new DataTable();
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
            string file_view = docPath + @"\documents\Rss\" + link + ".xml"; //Путь к xml-файлу
            XmlDocument xmloldnews = new XmlDocument();
            int mode;
            try
            {
                xmloldnews.Load(file_view);
                mode = 0;
            }
            catch (Exception)
            {
                mode = 1;
            }

            DataSet ds;
            string sChannel, sUpdate;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_SELECT_RSS_CHANNEL",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@nMode", mode));
                sChannel = ds.Tables[0].Rows[0]["title"].ToString();
                sUpdate = ds.Tables[0].Rows[0]["update"].ToString();
                if (ds.Tables.Count > 1)
                {
                    leadChannel = ds.Tables[1];
                    if (ds.Tables.Count > 2)
                        newsChannel = ds.Tables[2];
                }
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            try
            {
                if (sUpdate == "1")
                {
                    XmlDocument xmlnews = new XmlDocument();
                    xmlnews.LoadXml(sChannel);

                    for (int i = 0; i < leadChannel.Columns.Count; i++)
                    {
                        XmlNode xnew = xmlnews.CreateNode(XmlNodeType.Element, leadChannel.Columns[i].Caption, "");
                        xnew.InnerText = leadChannel.Rows[0][i].ToString();
                        xmlnews.DocumentElement["channel"].AppendChild(xnew);
                    }

                    for (int i = 0; i < newsChannel.Rows.Count; i++)
                    {
                        XmlNode xnew = xmlnews.CreateNode(XmlNodeType.Element, "item", "");

                        for (int j = 0; j < newsChannel.Columns.Count; j++)
                        {
                            string columnName = newsChannel.Columns[j].Caption;
                            string columnValue = newsChannel.Rows[i][j].ToString();
                            if (columnName == "pubDate")
                            {
                                columnValue = String.Format("{0:R}", DateTimeFromValue(columnValue));
                            }
                            XmlNode xnews = xmlnews.CreateNode(XmlNodeType.Element, columnName, "");
                            xnews.InnerText = columnValue;
                            xnews.InnerXml = xnews.InnerXml.Replace("$open$", "<").Replace("$close$", ">");
                            xnew.AppendChild(xnews);
                        }

                        xmlnews.DocumentElement["channel"].AppendChild(xnew);
                    }
                    xmlnews.Save(file_view);
                }
                return file_view;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static string[] GetLinkTable(string str)
        {
            if (!string.IsNullOrEmpty(str) && str != "undefined")
            {
                string[] arrayStr = str.Split(',');
                return arrayStr;
            }
            else return null;
        }

        public static string GetOtborTempTableQuery(string m_table_name, string[] m_table)
        {
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(LINK int,CREDIT int) ", m_table_name);
            if (m_table != null)
                for (int i = 0; i < m_table.Length; i++)
                    m_sqlTempTable += string.Format("insert into #{0}(CREDIT) values({1}) ", m_table_name, m_table[i]);

            return m_sqlTempTable;
        }

        public static string GetTempTableQuery(string m_table_name, string m_table_head, string[] m_table)
        {

            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}({1}) ", m_table_name, m_table_head);
            if (m_table != null)
                for (int i = 0; i < m_table.Length; i++)
                    m_sqlTempTable += string.Format("insert into #{0} values({1}) ", m_table_name, m_table[i]);

            return m_sqlTempTable;
        }
        public static string GetMethodTempTableQuery(string m_method_table_name, bool[] m_method_table)
        {
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(LINK int,CODE varchar(1)) ", m_method_table_name);
            m_sqlTempTable += string.Format("insert into #{0}(CODE) values('0') ", m_method_table_name);
            if (m_method_table[1]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('1') ", m_method_table_name);
            if (m_method_table[2]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('2') ", m_method_table_name);
            if (m_method_table[3]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('3') ", m_method_table_name);
            if (m_method_table[4]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('4') ", m_method_table_name);
            if (m_method_table[5]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('5') ", m_method_table_name);
            if (m_method_table.Length > 6)
            {
                if (m_method_table[6]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('6') ", m_method_table_name);
                if (m_method_table.Length > 7)
                    if (m_method_table[7]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('7') ", m_method_table_name);
            }
            return m_sqlTempTable;
        }
        public static string GetStateTempTableQuery(string m_state_table_name, bool[] m_state_table)
        {
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(LINK int,CODE varchar(50)) ", m_state_table_name);
            m_sqlTempTable += string.Format("insert into #{0}(CODE) values('0') ", m_state_table_name);
            if (m_state_table[1]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_BIDS') ", m_state_table_name);
            if (m_state_table[2]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_SUMMARY') ", m_state_table_name);
            if (m_state_table[3]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_FINISHED') ", m_state_table_name);
            if (m_state_table[4]) m_sqlTempTable += string.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_CANCELED') ", m_state_table_name);
            return m_sqlTempTable;
        }

        public static string GetStatisticTempTableQuery(string m_table_name, string[,] m_table)
        {
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(LINK int,USER_COUNT varchar(50),LOT_COUNT varchar(50),SUMMA varchar(50),START_SUMMA varchar(50),CHECKED varchar(10)) ", m_table_name);
            if (m_table != null)
                for (int i = 0; i < m_table.Length / 6; i++)
                    m_sqlTempTable += string.Format("insert into #{0}(LINK,LOT_COUNT,USER_COUNT,START_SUMMA,SUMMA,CHECKED) values({1},'{2}','{3}','{4}','{5}','{6}') ", m_table_name, m_table[i, 0], m_table[i, 1], m_table[i, 2], m_table[i, 3], m_table[i, 4], m_table[i, 5]);

            return m_sqlTempTable;
        }
        public static string GetLotsValueTempTableQuery(string m_table_name, string[] m_table, string[] m_lots_contr_terms)
        {
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(value varchar(254),contractTerms varchar(6000)) ", m_table_name);
            if (m_table != null)
                for (int i = 0; i < m_table.Length; i++)
                    m_sqlTempTable += string.Format("insert into #{0}(value,contractTerms ) values('{1}','{2}') ", m_table_name, m_table[i], m_lots_contr_terms[i]);

            return m_sqlTempTable;
        }
        public static string GetCodeTextTempTableQuery(string m_table_name, XmlDocument xmlDoc, string tag)
        {
            XmlNodeList objNodes = xmlDoc.GetElementsByTagName(tag)[0].ChildNodes;
            string m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}(code varchar(50),value varchar(1000)) ", m_table_name);

            for (int i = 0; i < objNodes.Count; i++)
                m_sqlTempTable += string.Format("insert into #{0}(code,value) values('{1}','{2}') ", m_table_name, objNodes[i].Name, objNodes[i].InnerText);
            return m_sqlTempTable;
        }

        public static string GetUnlimitedTempTableQuery(string m_table_name, XmlDocument xmlDoc, string tag)
        {
            string m_sqlTempTable = "";
            string m_sqlTempTableValue = "";
            XmlNodeList m_xmlTables = xmlDoc.GetElementsByTagName(tag);
            XmlNodeList objNodes = m_xmlTables[0].ChildNodes;
            for (int i = 0; i < objNodes.Count; i++)
            {
                string size = objNodes[i].Name.Split('_')[1].Trim();
                size = (size != "" ? size : "1000");

                string paramName = objNodes[i].Name.Split('_')[0].Trim();
                paramName = (paramName != "" ? paramName : "param" + i);

                m_sqlTempTable += string.Format(" {0} varchar ({1})", paramName, size);
                m_sqlTempTableValue += string.Format("{0} ", paramName);
                if (i < objNodes.Count - 1)
                {
                    m_sqlTempTable += ",";
                    m_sqlTempTableValue += ",";
                }
            }
            m_sqlTempTable = string.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} create table #{0}({1}) ", m_table_name, m_sqlTempTable);
            for (int i = 0; i < m_xmlTables.Count; i++)
            {
                objNodes = m_xmlTables[i].ChildNodes;
                string strResValue = "";
                for (int j = 0; j < objNodes.Count; j++)
                {
                    strResValue += "'" + objNodes[j].InnerText + "'";
                    if (j < objNodes.Count - 1)
                        strResValue += ",";
                }
                m_sqlTempTable += string.Format("insert into #{0}({1}) values({2})  ", m_table_name, m_sqlTempTableValue, strResValue);
            }
            return m_sqlTempTable;
        }
        public static int GetSecFromStrMS(string str)
        {
            string[] strMass = str.Split(':');
            return Convert.ToInt32(strMass[0]) * 60 + Convert.ToInt32(strMass[1]);
        }

        public static bool IsChecked(char s)
        {
            return (s == '1');
        }

        public static string SymbChecked(bool ch)
        {
            if (!ch) return "0";
            return "1";
        }

        public static string GetStrFromMSTime(DateTime dt)
        {
            int m = dt.Minute;
            int s = dt.Second;
            string strS = s.ToString();
            string strM = m.ToString();
            if (m < 10)
                strM = "0" + strM;
            if (s < 10)
                strS = "0" + strS;
            if (m == 0 && s == 0)
                return "00:00";
            if (m == 0)
                return "00:" + strS;
            if (s == 0)
                return strM + ":00";
            return strM + ":" + strS;
        }

        public static string GetDocFilePubDate(int link, string code)
        {
            return WebBudget.SqlCommon.GetScalar(string.Format("set dateformat ymd select [dbo].[GZW_GET_DOC_PUB_DATE]({0},'{1}')", link, SqlQuote(code)));
        }

        public static string GetOrdBidsState(int link, int mode)
        {
            //далее ХП
            return WebBudget.SqlCommon.GetScalar(String.Format("EXEC [dbo].[GZW_GET_ORD_BIDS_STATE] @nLink={0}, @nMode={1}", link, mode));
        }
        public static string GetOrdPbClickCount(int link, int mode)
        {
            //далее ХП
            SqlConnection objConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlParameter prLink = new SqlParameter("@nLink", SqlDbType.Int);
            prLink.Value=link;
            SqlParameter prMode = new SqlParameter("@nMode", SqlDbType.Int);
            prMode.Value = mode;
            SqlParameter prResult = new SqlParameter("@nCounter", SqlDbType.Int);
            prResult.Direction = ParameterDirection.Output;
            SqlCommand objCmd = new SqlCommand("GZW_ORD_PB_CLICK_COUNT", objConn);
            objCmd.CommandTimeout = ProcurementUtil.getTimeOutValue();
            objCmd.CommandType = CommandType.StoredProcedure;
            objCmd.Parameters.Add(prLink);
            objCmd.Parameters.Add(prResult);
            objCmd.Parameters.Add(prMode);
            try
            {
                objConn.Open();
                objCmd.ExecuteNonQuery();
                string curRes = prResult.Value.ToString();
                objConn.Close();
                return curRes;
            }
            catch (SqlException ex)
            {
                ex.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
                throw ex;
            }

        }
        public static string GetNewPrimaryImage()
        {
            //далее ХП
            SqlConnection objConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlParameter prResult = new SqlParameter("@cRes", SqlDbType.VarChar, 20);
            prResult.Direction = ParameterDirection.Output;
            SqlCommand objCmd = new SqlCommand("GZW_GET_NEW_PRIMARY_IMAGE_FILE", objConn);
            objCmd.CommandTimeout = 10000;
            objCmd.CommandType = CommandType.StoredProcedure;
            objCmd.Parameters.Add(prResult);
            try
            {
                objConn.Open();
                objCmd.ExecuteNonQuery();
                string curRes = prResult.Value.ToString();
                objConn.Close();
                return curRes;
            }
            catch (SqlException ex)
            {
                ex.HelpLink += String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
                return "0";
            }
        }
        public static string GetCorrTypeLinks(bool IsAuctionPublic, bool IsElectronAuction, bool IsTenderPublic, bool IsQuotation)
        {
            SqlParameter prIsAuctionPublic = new SqlParameter("@nIsAuctionPublic", SqlDbType.Int);
            prIsAuctionPublic.Value = IsAuctionPublic ? 1 : 0;

            SqlParameter prIsElectronAuction = new SqlParameter("@nIsElectronAuction", SqlDbType.Int);
            prIsElectronAuction.Value = IsElectronAuction ? 1 : 0;

            SqlParameter prIsTenderPublic = new SqlParameter("@nIsTenderPublic", SqlDbType.Int);
            prIsTenderPublic.Value = IsTenderPublic ? 1 : 0;

            SqlParameter prIsQuotation = new SqlParameter("@nIsQuotation", SqlDbType.Int);
            prIsQuotation.Value = IsQuotation ? 1 : 0;

            SqlParameter[] parArr = new SqlParameter[] { prIsAuctionPublic, prIsElectronAuction, prIsTenderPublic, prIsQuotation };
            try
            {
                DataSet ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_GET_CORR_TYPE_LINKS",
                    100000, parArr);
                return ds.Tables[0].Rows[0]["res"].ToString();
            }
            catch (SqlException ex)
            {
                return String.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
            }
        }

        public static int getTimeOutValue()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["commandtimeout"]);
        }
        public static string getPageHeadName()
        {
            return ConfigurationManager.AppSettings["pageHeadName"];
        }
        public static string getPageFooterSity()
        {
            return ConfigurationManager.AppSettings["pageFooterSity"];
        }
        public static string getPageFooterAdr()
        {
            return ConfigurationManager.AppSettings["pageFooterAdr"];
        }
        public static string getPageMainLink()
        {
            return ConfigurationManager.AppSettings["pageMainLink"];
        }
        public static string getPbDictOtborRowCount()
        {
            return ConfigurationManager.AppSettings["publicDictOtborRowCount"];
        }
        public static string getSiteDocsRelAdr()
        {
            return ConfigurationManager.AppSettings["siteDocsRelAdr"];
        }
        public static string getDocFilePathFolder()
        {
            return IsEmptyString(ConfigurationManager.AppSettings["docFilePathFolder"], "TEMP");
        }
        public static string StrToAsciiParam(string str)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            string res = "";
            int byteCount = asciiEncoding.GetByteCount(str.ToCharArray(), 0, str.Length);
            byte[] bytes = new Byte[byteCount];
            asciiEncoding.GetBytes(str, 0, str.Length, bytes, 0);
            for (int i = 0; i < byteCount; i++)
                res += bytes[i] + "*";
            return res.Substring(0, res.Length - 1);
        }
        public static string AsciiToStrParam(string str)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            string[] charCodes = str.Split('*');
            Byte[] bytes = new Byte[charCodes.Length];
            for (int i = 0; i < charCodes.Length; i++)
                bytes[i] = Convert.ToByte(charCodes[i]);
            return asciiEncoding.GetString(bytes);
        }

        public static string setRegInfo()
        {
            HttpContext currContext = HttpContext.Current;
            string path = currContext.Server.MapPath(currContext.Request.ApplicationPath.TrimEnd('/') + "/Settings/regInfo.xml");
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(path);
                XmlNodeList objNodes = xmldoc.DocumentElement.ChildNodes;
                return objNodes[0].InnerText;
            }
            catch (SqlException ex)
            {
                return ex.Message.Replace("'", "");
            }
        }

        public static string GetUserRole()
        {
            return WebBudget.SqlCommon.GetScalar("SELECT dbo.GZW_GET_USER_ROLE(0)");
        }

        /// Получение таблицы ЭЦП
        public static DataTable GetBidEcpInfo(string link)
        {
            DataSet dsEcp = new DataSet();
            using (SqlConnection objConn = new SqlConnection(WebBudget.UserID.ConnString))
            {
                if (link != null)
                {
                    SqlCommand objCmd = new SqlCommand("web_temp_collection", objConn);
                    objCmd.Parameters.Add("@nMode", SqlDbType.SmallInt);
                    objCmd.Parameters["@nMode"].Value = 4;
                    objCmd.Parameters.Add("@cTable", SqlDbType.VarChar, "#temp_link_table".Length);
                    objCmd.Parameters["@cTable"].Value = "#temp_link_table";
                    objCmd.Parameters.Add("@cSqlTable", SqlDbType.VarChar, "CREDIT_DOC".Length);
                    objCmd.Parameters["@cSqlTable"].Value = "CREDIT_DOC";
                    objCmd.Parameters.Add("@cObjCode", SqlDbType.VarChar, "DOCUMENTS_GZW_BID".Length);
                    objCmd.Parameters["@cObjCode"].Value = "DOCUMENTS_GZW_BID";
                    objCmd.Parameters.Add("@cTextOut", SqlDbType.VarChar, 1000);
                    objCmd.Parameters["@cTextOut"].Direction = ParameterDirection.Output;
                    objCmd.CommandType = CommandType.StoredProcedure;
                    try
                    {
                        objConn.Open();
                        SqlHelper.ExecuteNonQuery(objConn, CommandType.Text, "create table #temp_link_table(link int)", WebBudget.UserID.CmdTimeout);                        
                        SqlCommand insertCmd = new SqlCommand("insert into #temp_link_table (link) values(@link)", objConn);
                        insertCmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                        insertCmd.Parameters.AddWithValue("@link", link);
                        insertCmd.ExecuteNonQuery();
                        SqlDataAdapter myAdapter = new SqlDataAdapter(objCmd);
                        myAdapter.Fill(dsEcp);
                        objConn.Close();
                    }
                    catch (Exception ex)
                    {
                        ex.HelpLink += "<br>Ошибка при получении информации ЭЦП";
                        WebBudget.Logger.Info("Ошибка при получении информации ЭЦП.");
                        throw ex;
                    }
                }
            }
            try
            {
                DataTable dtEcp = dsEcp.Tables[0];
                return dtEcp;
            }
            catch (Exception ex)
            {
                ex.HelpLink += "<br>Источник данных null.";
                WebBudget.Logger.Info("Источник данных null.");
                throw ex;
            }

        }

        /// Процедура генерации документа требования
        public static string GenerateDemandDoc(string link)
        {
            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);

            DataSet ds = new DataSet();
            try
            {
                SqlConnection _sqlConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                _sqlConn.Open();
                SqlParameter _prmLink = new SqlParameter("@nLink", link);
                SqlParameter _prmMode = new SqlParameter("@nMode", 1);
                SqlCommand _cmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, _sqlConn);
                _cmd.ExecuteNonQuery();
                _cmd = new SqlCommand("GZW_SELECT_DATA_DEMAND", _sqlConn);
                _cmd.Parameters.Add(_prmLink);
                _cmd.Parameters.Add(_prmMode);
                _cmd.CommandType = CommandType.StoredProcedure;
                _cmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                SqlDataAdapter _sqlDa = new SqlDataAdapter(_cmd);
                _sqlDa.Fill(ds);
                _sqlConn.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }
            string pathView = ds.Tables[0].Rows[0]["shabl_name"].ToString();
            string xmlPath = WebBudget.PathProvider.TempFolder + "XmlTemplate";
            if (!Directory.Exists(xmlPath))
            {
                Directory.CreateDirectory(xmlPath);
            }
            string path_xml = xmlPath + "\\" + pathView + link + ".xml";
            string path_xslt = docPath + @"\templates\xslt\" + pathView + ".xslt";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<document></document>");
                ds.WriteXml(path_xml);
                XmlDocument xmlAgregator = new XmlDocument();
                xmlAgregator.Load(path_xml);
                XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                for (int i = 0; i < xProts.Count; i++)
                {
                    XmlNode xEl = xProts[i];
                    if (xEl != null)
                    {
                        XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                        xmldoc.DocumentElement.AppendChild(xnNewNode);
                    }
                }

                xmldoc.Save(path_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform myXslTrans = new XslCompiledTransform();
                myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                string path_xml_view = xmlPath + "\\" + pathView + link + ".doc";
                XmlTextWriter myWriter = new XmlTextWriter(path_xml_view, Encoding.Default);
                myXslTrans.Transform(xmldoc, null, myWriter);
                myWriter.Close();

                SaveGenerateFile(path_xml_view, pathView + link + ".doc", link, 11);

            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }
            return "ok";
        }

        public static string CheckDocEditAnaliticState(string link, string doc)
        {
            SqlParameter _prmLink = new SqlParameter("@nLink", link);
            SqlParameter _prmCode = new SqlParameter("@cDoc", doc);
            SqlParameter _prmRes = new SqlParameter("@cRes", SqlDbType.VarChar, 100);
            _prmRes.Direction = ParameterDirection.Output;
            SqlConnection _sqlConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlCommand _cmd = new SqlCommand("GZW_CHECK_DOC_EDIT_ANALITIC_STATE", _sqlConn);
            _cmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
            _cmd.CommandType = CommandType.StoredProcedure;
            _cmd.Parameters.Add(_prmLink);
            _cmd.Parameters.Add(_prmCode);
            _cmd.Parameters.Add(_prmRes);
            try
            {
                _sqlConn.Open();
                _cmd.ExecuteNonQuery();
                _sqlConn.Close();
                return _prmRes.Value.ToString();
            }
            catch (SqlException ex)
            {
                _sqlConn.Close();
                return ex.Message.Replace("'", "");
            }
        }

        public static void GenerateDownLoadFile(string link, string mode, string code, string fileName)
        {
            string docFile = "";
            DataSet ds;
            try
            {
                ds = SqlHelper.ExecuteDataset(WebBudget.UserID.Current.ConnectionString,
                    CommandType.StoredProcedure,
                    "GZW_GET_ECP_INFO",
                    WebBudget.UserID.Current.CommandTimeout,
                    new SqlParameter("@nLink", link),
                    new SqlParameter("@nMode", mode),
                    new SqlParameter("@cObjCode", code));
            }
            catch (SqlException ex)
            {
                WebBudget.Logger.Error("Ошибка экспорта данных документа", ex);
                throw ex;
            }
            try
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    docFile = ds.Tables[0].Rows[0][ds.Tables[0].Columns[0].ColumnName].ToString();
                }
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ContentType = "file";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + fileName);

                HttpContext.Current.Response.HeaderEncoding = Encoding.UTF8;
                HttpContext.Current.Response.ContentEncoding = Encoding.GetEncoding(1251);
                HttpContext.Current.Response.Write(docFile);
                HttpContext.Current.Response.End();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка экспорта документа", ex);
                throw ex;
            }
        }

        public static void GenerateDownLoadFile(string text, string fileName)
        {
            try
            {
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ClearHeaders();
                HttpContext.Current.Response.ContentType = "file";
                HttpContext.Current.Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
                HttpContext.Current.Response.HeaderEncoding = Encoding.GetEncoding(1251);
                HttpContext.Current.Response.ContentEncoding = Encoding.GetEncoding(1251);
                HttpContext.Current.Response.Write(text);
                HttpContext.Current.Response.End();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка экспорта документа", ex);
                throw ex;
            }
        }

        public static string GetCertNumber(string path)
        {
            X509Certificate2 myCert = new X509Certificate2(path);
            return myCert.SerialNumber;
        }
        public static string GetCertName(string path)
        {
            X509Certificate2 myCert = new X509Certificate2(path);
            return myCert.SubjectName.Name;
        }

        public static string CheckDocPubState(string link, string doc)
        {
            SqlParameter _prmLink = new SqlParameter("@nLink", link);
            SqlParameter _prmCode = new SqlParameter("@cDoc", doc);
            SqlParameter _prmRes = new SqlParameter("@cRes", SqlDbType.VarChar, 100);
            _prmRes.Direction = ParameterDirection.Output;
            SqlConnection _sqlConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlCommand _cmd = new SqlCommand("GZW_CHECK_DOC_PUB_STATE", _sqlConn);
            _cmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
            _cmd.CommandType = CommandType.StoredProcedure;
            _cmd.Parameters.Add(_prmLink);
            _cmd.Parameters.Add(_prmCode);
            _cmd.Parameters.Add(_prmRes);
            try
            {
                _sqlConn.Open();
                _cmd.ExecuteNonQuery();
                _sqlConn.Close();
                return _prmRes.Value.ToString();
            }
            catch (SqlException ex)
            {
                _sqlConn.Close();
                return ex.Message.Replace("'", "");
            }
        }

        public static string CheckBlockState(string link, string doc)
        {
            SqlParameter _prmLink = new SqlParameter("@nLink", link);
            SqlParameter _prmRes = new SqlParameter("@cRes", SqlDbType.VarChar, 100);
            _prmRes.Direction = ParameterDirection.Output;
            SqlConnection _sqlConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlCommand _cmd = new SqlCommand("GZW_CHECK_DOC_BLOCK_STATE", _sqlConn);
            _cmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
            _cmd.CommandType = CommandType.StoredProcedure;
            _cmd.Parameters.Add(_prmLink);
            _cmd.Parameters.Add(_prmRes);
            try
            {
                _sqlConn.Open();
                _cmd.ExecuteNonQuery();
                _sqlConn.Close();
                return _prmRes.Value.ToString();
            }
            catch (SqlException ex)
            {
                _sqlConn.Close();
                return ex.Message.Replace("'", "");
            }
        }
        /// Форма обращения
        public static string GenerateOrder0Doc(string link)
        {
            string resCheck = CheckDocPubState(link, "");
            if (resCheck != "0")
            {
                return resCheck;
            }
            int nMode = 0;//означает форму обращений
            if (resCheck == "0")
            {
                XmlNode xnEl = null;
                HttpContext currContext = HttpContext.Current;
                string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
                DataSet ds = new DataSet();
                try
                {
                    SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                    objConn.Open();
                    SqlParameter param1 = new SqlParameter("@nLink", link);
                    SqlParameter param2 = new SqlParameter("@nMode", nMode);
                    SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                    objCmd.ExecuteNonQuery();
                    objCmd = new SqlCommand("GZW_SELECT_NOTIFIC_DATA", objConn);
                    objCmd.Parameters.Add(param1);
                    objCmd.Parameters.Add(param2);
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                    SqlDataAdapter da = new SqlDataAdapter(objCmd);
                    da.Fill(ds);
                    objConn.Close();
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла извещения", ex);
                    string msg = ex.Message.Replace("'", "");
                    return msg;
                }

                string pathView = ds.Tables[0].Rows[0]["code"].ToString();
                pathView = "SYS_PUBLIC_ADDRESS_FORM";
                string name = ds.Tables[1].Rows[0]["fileName"].ToString();
                name = "SYS_PUBLIC_ADDRESS_FORM" + link.ToString();
                string path_xml = docPath + @"\documents\notification\" + name + ".xml";
                string path_xslt = docPath + @"\templates\xslt\" + pathView + ".xslt";
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml("<document></document>");

                    ds.WriteXml(path_xml);

                    XmlDocument xmlAgregator = new XmlDocument();
                    xmlAgregator.Load(path_xml);
                    xmlAgregator.DocumentElement.InnerXml = xmlAgregator.DocumentElement.InnerXml.Replace("$o$", "<").Replace("$c$", ">");
                    XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                    for (int i = 0; i < 3; i++)
                    {
                        XmlNode xEl = xProts[i];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }

                    int k = 3;
                    for (; System.Convert.ToInt32(xProts[k].Name.Replace("Table", "")) == 3; k++)
                    {
                        XmlNode xEl = xProts[k];
                        if (xEl != null)
                        {
                            XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                            xmldoc.DocumentElement.AppendChild(xnNewNode);
                        }
                    }

                    for (int i = k; i < xProts.Count; i++)
                    {
                        int key = ((System.Convert.ToInt32((xProts[i].Name.Replace("Table", ""))) - 4 + 1) % 17);
                        if (key == 0) key = 17;
                        if (key == 1)
                            xnEl = xmldoc.CreateElement("lot");
                        XmlNode newEl = xmldoc.CreateElement("Table" + key);
                        newEl.InnerXml = xProts[i].InnerXml;
                        xnEl.AppendChild(newEl);
                        if (i == xProts.Count - 1)
                            xmldoc.DocumentElement.AppendChild(xnEl);
                        else if ((key == 17) && (xProts[i].Name != xProts[i + 1].Name))
                            xmldoc.DocumentElement.AppendChild(xnEl);
                    }
                    xmldoc.Save(path_xml);

                    XsltSettings settings = new XsltSettings(false, true);
                    XslCompiledTransform myXslTrans = new XslCompiledTransform();
                    myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                    string path_xml_view = docPath + @"\documents\notification\" + name + ".doc";
                    XmlTextWriter myWriter = new XmlTextWriter(path_xml_view.ToLower(), Encoding.Default);
                    myXslTrans.Transform(xmldoc, null, myWriter);
                    myWriter.Close();
                }
                catch (Exception ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации файла извещения", ex);
                    string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                    return msg;
                }
                try
                {
                    SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                    objConn.Open();
                    SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                    objCmd.ExecuteNonQuery();
                    objCmd = new SqlCommand("dbo.[GZW_SAVE_FILE_PATH]", objConn);
                    objCmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter[] parArr = new SqlParameter[]{
                        new SqlParameter("@nLink", link),
                        new SqlParameter("@cPath", "documents/notification/" + name + ".doc"),
                        new SqlParameter("@cFileName", name + ".doc"),
                        new SqlParameter("@nMode", 22),
                        new SqlParameter("@cComment", "Форма обращения")
                    };
                    objCmd.Parameters.AddRange(parArr);
                    objCmd.ExecuteNonQuery();
                    objConn.Close();
                }
                catch (SqlException ex)
                {
                    WebBudget.Logger.Error("Ошибка генерации формы обращения", ex);
                    string msg = ex.Message.Replace("'", "");
                    return msg;
                }
                return "ok";
            }
            return resCheck;
        }
        /// RTF Жунрал заявок
        public static string GenerateBidJournal(string link)
        {

            HttpContext currContext = HttpContext.Current;
            string docPath = currContext.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
            DataSet ds = new DataSet();
            try
            {
                SqlConnection objConn = new SqlConnection(WebBudget.UserID.Current.ConnectionString);
                objConn.Open();
                SqlParameter param2 = new SqlParameter("@nMode", 1);
                SqlCommand objCmd = new SqlCommand(WebBudget.UserID.ConnStartSQL, objConn);
                objCmd.ExecuteNonQuery();
                objCmd = new SqlCommand("GZW_GENERATE_BID_LIST", objConn);
                objCmd.Parameters.Add(param2);
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
                SqlDataAdapter da = new SqlDataAdapter(objCmd);
                da.Fill(ds);
                objConn.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                string msg = ex.Message.Replace("'", "");
                return msg;
            }

            string timestamp = currContext.Session.SessionID.ToString() + "_journal";
            string pathView = "Temp/12.02.0026/"; 
            string path_xml = docPath + "/" + pathView + timestamp + ".xml";
            string path_xslt = docPath + @"\templates\xslt\SYS_GZW_BIDS_JOURNAL.xslt";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml("<document></document>");

                ds.WriteXml(path_xml);

                XmlDocument xmlAgregator = new XmlDocument();
                xmlAgregator.Load(path_xml);
                xmlAgregator.DocumentElement.InnerXml = xmlAgregator.DocumentElement.InnerXml.Replace("$o$", "<").Replace("$c$", ">");
                xmlAgregator.DocumentElement.InnerXml = xmlAgregator.DocumentElement.InnerXml.Replace("<Table>", "").Replace("</Table>", "");
                XmlNodeList xProts = xmlAgregator.DocumentElement.ChildNodes;
                for (int i = 0; i < xProts.Count; i++)
                {
                    XmlNode xEl = xProts[i];
                    if (xEl != null)
                    {
                        XmlNode xnNewNode = xmldoc.ImportNode(xEl, true);
                        xmldoc.DocumentElement.AppendChild(xnNewNode);
                    }
                }
                xmldoc.Save(path_xml);

                XsltSettings settings = new XsltSettings(false, true);
                XslCompiledTransform myXslTrans = new XslCompiledTransform();
                myXslTrans.Load(path_xslt, settings, new XmlUrlResolver());

                XmlTextWriter myWriter = new XmlTextWriter(docPath + "/" + pathView + timestamp + ".doc", Encoding.Default);
                myXslTrans.Transform(xmldoc, null, myWriter);
                myWriter.Close();
            }
            catch (Exception ex)
            {
                WebBudget.Logger.Error("Ошибка генерации файла протокола", ex);
                string msg = ex.Message.Replace("'", "").Replace(@"\", @"/");
                return msg;
            }
            return "ok^" + pathView + timestamp + ".doc";
        }

        /// Клонирование документа
        public static string GetDocClone(int link, string objcode)
        {
            SqlParameter _prmLink = new SqlParameter("@nLink", link);
            SqlParameter _prmObjCode = new SqlParameter("@cObjCode", objcode);
            SqlParameter _prmRes = new SqlParameter("@cRes", SqlDbType.VarChar, 100);
            _prmRes.Direction = ParameterDirection.Output;

            SqlConnection _sqlConn = new SqlConnection(WebBudget.UserID.ConnString);
            SqlCommand _cmd = new SqlCommand("GZW_GET_DOC_CLONE", _sqlConn);
            _cmd.CommandTimeout = WebBudget.UserID.CmdTimeout;
            _cmd.CommandType = CommandType.StoredProcedure;
            _cmd.Parameters.Add(_prmLink);
            _cmd.Parameters.Add(_prmObjCode);
            _cmd.Parameters.Add(_prmRes);
            try
            {
                _sqlConn.Open();
                _cmd.ExecuteNonQuery();
                _sqlConn.Close();
                return _prmRes.Value.ToString();
            }
            catch (SqlException ex)
            {
                _sqlConn.Close();
                return ex.Message.Replace("'", "");
            }
        }
    }
}
