namespace LanvoNo.Procurement.Data
{
	using System;
	using System.Data;
	using System.Xml;
	using System.Xml.Xsl;
	using System.Web;
	using System.Collections;
    using System.Data.SqlClient;
    using System.Text;
    using WebBudget;
    using LanvoNo.Procurement.Util;


    public class ProcurementObjectList : ArrayList
    {
        private int m_maxCount = 25;
        private ProcurementObjectType m_objectType;

        private int m_method_count = 5;
        private int m_state_count = 4;
        private string m_method_table_name = "method_table";
        private string m_state_table_name = "state_table";
        private string m_buyer_table_name = "buyer_table";
        private string m_org_table_name = "org_table";
        private string m_product_table_name = "product_table";
        private string m_seller_table_name = "seller_table";
        private string m_group_table_name = "group_table";

        private int m_skipCount;
        private DateTime m_dateBegin;
        private DateTime m_dateEnd;
        private string m_dateBeginProc;
        private string m_dateEndProc;
        private string m_productName;
        private string m_productCode;
        private string m_buyer;
        private string m_regNumber;
        private string m_org;
        private string m_summaFrom;
        private string m_summaTo;
        private string m_info;
        private string m_seller;
        private string m_group;

        bool[] m_method_table;
        bool[] m_state_table;
        string[] m_buyer_table;
        string[] m_org_table;
        string[] m_seller_table;
        string[] m_group_table;
        string[] m_product_table;
        string[] m_sort_params;
        string m_treeLink;
        string m_mode;

        private string munic;

        public ProcurementObjectList(ProcurementObjectType
                         procurementObjectType,
                         int maxCount,
                         DateTime dateBegin, DateTime dateEnd, 
            string buyer, string org, string seller, string productCode, string productName, string group, string summaFrom, string summaTo, string info,
            bool[] method_table, bool[] state_table, string[] buyer_table, string[] org_table, string[] product_table, string[] group_table, string[] seller_table, string[] sort_params, string regNumber, string dateBeginProc, string dateEndProc, string treeLink, string mode, string mun)
        {

            m_objectType = procurementObjectType;
            m_maxCount = maxCount;
            GetSingleObjectUrlByObjectType(procurementObjectType);

            m_dateBegin = dateBegin;
            m_dateEnd = dateEnd;
            if (dateBeginProc == "")
                m_dateBeginProc = dateBeginProc + "01.01.1900 00:00:00";
            if (dateEndProc == "") 
                m_dateEndProc = dateEndProc + "01.01.9999 23:59:59";

            m_productName = productName;
            m_productCode = productCode;
            m_buyer = buyer;
            m_org = org;
            m_group = group;
            m_summaFrom = summaFrom;
            m_summaTo = summaTo;
            m_info = info;
            m_seller = seller;

            m_method_table = new bool[m_method_count + 1];
            m_state_table = new bool[m_state_count + 1];

            m_method_table = method_table;
            m_state_table = state_table;
            m_group_table = group_table;
            m_buyer_table = buyer_table;
            m_org_table = org_table;
            m_product_table = product_table;
            m_seller_table = seller_table;
            m_sort_params = sort_params;
            m_regNumber = regNumber;
            m_treeLink = treeLink;
            m_mode = mode;
            munic = mun;

            LoadAndFillItems();
        }



        public static string GetSingleObjectUrlByObjectType(ProcurementObjectType objectType)
        {
            switch (objectType)
            {
                case ProcurementObjectType.Bid:
                    return "bid.aspx?link=";
                case ProcurementObjectType.Buyer:
                case ProcurementObjectType.Seller:
                    return "corr.aspx?link=";
                case ProcurementObjectType.Contract:
                    return "contract.aspx?link=";
                case ProcurementObjectType.Lot:
                    return "lot.aspx?link=";
                case ProcurementObjectType.Order:
                    return "order.aspx?link=";
                case ProcurementObjectType.Protocol:
                    return "protocol.aspx?link=";
                case ProcurementObjectType.StateNeed:
                    return "need.aspx?link=";
                default:
                    return "login.aspx";
            }
        }



        internal string GetMethodTempTableQuery()
        {
            string s = String.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} " +
                "create table #{0}(LINK int,CODE varchar(2)) ", m_method_table_name);
            s += String.Format("insert into #{0}(CODE) values('0') ", m_method_table_name);
            if (m_method_table[1])
                s += String.Format("insert into #{0}(CODE) values('1') ", m_method_table_name);
            if (m_method_table[2])
                s += String.Format("insert into #{0}(CODE) values('2') ", m_method_table_name);
            if (m_method_table[3])
                s += String.Format("insert into #{0}(CODE) values('3') ", m_method_table_name);
            if (m_method_table[4])
                s += String.Format("insert into #{0}(CODE) values('6') ", m_method_table_name);
            if (m_method_table[5])
                s += String.Format("insert into #{0}(CODE) values('5') ", m_method_table_name);
            return s;
        }

        internal string GetStateTempTableQuery()
        {
            string s = String.Format("IF object_id('tempdb..#{0}') is not null DROP TABLE #{0} " +
                "create table #{0}(LINK int,CODE varchar(50)) ", m_state_table_name);
            s += String.Format("insert into #{0}(CODE) values('0') ", m_state_table_name);
            if (m_state_table[1])
                s += String.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_BIDS') ", m_state_table_name);
            if (m_state_table[2])
                s += String.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_SUMMARY') ", m_state_table_name);
            if (m_state_table[3])
                s += String.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_FINISHED') ", m_state_table_name);
            if (m_state_table[4])
                s += String.Format("insert into #{0}(CODE) values('SYS_GZW_STATE_CANCELED') ", m_state_table_name);
            return s;
        }



        public static string GetCleanListUrl(ProcurementObjectType objectType)
        {
            string s = "list.aspx?mode=";

            switch (objectType)
            {
                case ProcurementObjectType.Buyer:
                    s += "buyers";
                    break;
                case ProcurementObjectType.Contract:
                    s += "contracts";
                    break;
                case ProcurementObjectType.Order:
                    s += "orders";
                    break;
                case ProcurementObjectType.Seller:
                    s += "sellers";
                    break;
                case ProcurementObjectType.StateNeed:
                    s += "needs";
                    break;
                case ProcurementObjectType.Protocol:
                    s += "protocols";
                    break;
                default:
                    s += "unknown";
                    break;
            }

            return s;
        }



        public int GetTotalCount()
        {
            return this.Count;
        }
        
        
        
        protected void LoadAndFillItems()
        {
            using (SqlConnection con = new SqlConnection(UserID.Current.ConnectionString))
            {
                SqlParameter sobjCode = new SqlParameter("@cObjCode", null);
                SqlParameter dob = new SqlParameter("@dDateBegin", m_dateBegin);
                SqlParameter del = new SqlParameter("@dDateEnd", m_dateEnd);
                SqlParameter dobproc = new SqlParameter("@dDateBeginProc", m_dateBeginProc);
                SqlParameter delproc = new SqlParameter("@dDateEndProc", m_dateEndProc);
                SqlParameter buyerName = new SqlParameter("@cBuyerName", m_buyer);
                SqlParameter orgName = new SqlParameter("@cOrgName", m_org);
                SqlParameter sellerName = new SqlParameter("@cSellerName", m_seller);
                SqlParameter productName = new SqlParameter("@cProductName", m_productName);
                SqlParameter groupName = new SqlParameter("@cGroupName", m_group);
                SqlParameter productCode = new SqlParameter("@cProductCode", m_productCode);
                SqlParameter summaFrom = new SqlParameter("@cSummaFrom", m_summaFrom);
                SqlParameter summaTo = new SqlParameter("@cSummaTo", m_summaTo);
                SqlParameter name = new SqlParameter("@cName", m_info);
                SqlParameter regNumber = new SqlParameter("@cRegNumber", m_regNumber);
                SqlParameter method_table = new SqlParameter("@cMethodTable", "#" + m_method_table_name);
                SqlParameter state_table = new SqlParameter("@cStateTable", "#" + m_state_table_name);
                SqlParameter buyer_table = new SqlParameter("@cBuyerTable", m_buyer_table != null ? "#" + m_buyer_table_name : null);
                SqlParameter product_table = new SqlParameter("@cProductTable", m_product_table != null ? "#" + m_product_table_name : null);
                SqlParameter group_table = new SqlParameter("@cGroupTable", m_group_table != null ? "#" + m_group_table_name : null);

                SqlParameter order_by_number = new SqlParameter("@cSortNumber", ProcurementUtil.IsEmptyString(m_sort_params[0], "0"));
                SqlParameter order_by_name = new SqlParameter("@cSortName", ProcurementUtil.IsEmptyString(m_sort_params[1], "0"));
                SqlParameter order_by_form = new SqlParameter("@cSortForm", ProcurementUtil.IsEmptyString(m_sort_params[2], "0"));
                SqlParameter order_by_buyer = new SqlParameter("@cSortBuyer", ProcurementUtil.IsEmptyString(m_sort_params[3], "0"));
                SqlParameter order_by_price = new SqlParameter("@cSortPrice", ProcurementUtil.IsEmptyString(m_sort_params[4], "0"));
                SqlParameter order_by_lot_count = new SqlParameter("@cSortLotCount", ProcurementUtil.IsEmptyString(m_sort_params[5], "0"));
                SqlParameter order_by_openbid = new SqlParameter("@cSortOpenBid", ProcurementUtil.IsEmptyString(m_sort_params[6], "0"));
                SqlParameter order_by_beginbid = new SqlParameter("@cSortBeginBid", ProcurementUtil.IsEmptyString(m_sort_params[7], "0"));
                SqlParameter order_by_sost = new SqlParameter("@cSortSost", ProcurementUtil.IsEmptyString(m_sort_params[8], "0"));
                SqlParameter order_by_dquote = new SqlParameter("@cSortQuoteDate", ProcurementUtil.IsEmptyString(m_sort_params[9], "0"));
                SqlParameter treeLnk = new SqlParameter("@treeLink", m_treeLink);
                SqlParameter mod = new SqlParameter("@nmode", m_mode);

                SqlParameter nmun = new SqlParameter("@nMun", munic);

                switch (m_objectType)
                {
                    case ProcurementObjectType.Contract:
                        sobjCode.Value = "DOCUMENTS_GOS_ZAKAZ";
                        break;
                    case ProcurementObjectType.Order:
                        sobjCode.Value = "DOCUMENTS_GZW_ORDER";
                        break;
                    case ProcurementObjectType.Protocol:
                        sobjCode.Value = "DOCUMENTS_GZW_PROTOCOL";
                        break;
                    case ProcurementObjectType.StateNeed:
                        sobjCode.Value = "DOCUMENTS_GOS_NEED";
                        break;
                    default:
                        sobjCode.Value = "unknown";
                        break;
                }

                string sptocname;
                SqlParameter[] paramz;
                if (m_objectType == ProcurementObjectType.Contract)
                {
                    sptocname = "GZW_SEARCH_CONTRACT";
                    SqlParameter contST = new SqlParameter("@cSellerTable", m_seller_table != null ? "#" + m_seller_table_name : null);

                    paramz = new SqlParameter[]
                     {
                         dob,
                         del,
                         buyerName,
                         productCode,
                         name,
                         sellerName,
                         productName,
                         summaFrom,
                         summaTo,
                         method_table,
                         buyer_table,
                         product_table,
                         contST
                     };
                }
                else if (m_objectType == ProcurementObjectType.Order)
                {
                    sptocname = "GZW_SEARCH_ORDER";
                    paramz = new SqlParameter[]
                    {
                        dob,
                        del,
                        buyerName,
                        regNumber,
                        orgName,
                        productCode,
                        name,
                        productName,
                        summaFrom,
                        summaTo,
                        method_table,
                        state_table,
                        buyer_table,
                        product_table,
                        groupName,
                        group_table,
                        order_by_number,
                        order_by_name,
                        order_by_form,
                        order_by_buyer,
                        order_by_price,
                        order_by_lot_count,
                        order_by_openbid,
                        order_by_beginbid,
                        order_by_sost,
                        order_by_dquote,
                        dobproc,
                        delproc,
                        treeLnk,
                        mod,
                        nmun
                    };

                }
                else if (m_objectType == ProcurementObjectType.StateNeed)
                {
                    sptocname = "GZW_SEARCH_NEED";
                    paramz = new SqlParameter[]
                     {
                         dob,
                         del,
                         buyerName,
                         productCode,
                         name,
                         productName,
                         summaFrom,
                         summaTo,
                         buyer_table,
                         product_table
                     };
                }
                else
                {
                    sptocname = "GZW_SELECT_DOC";
                    paramz = new SqlParameter[]
                     {
                         sobjCode,    
                         dob,
                         del
                     };
                }
                con.Open();
                SqlCommand c = new SqlCommand(UserID.ConnStartSQL, con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                c = new SqlCommand(GetMethodTempTableQuery(), con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                c = new SqlCommand(GetStateTempTableQuery(), con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                c = new SqlCommand(LanvoNo.Procurement.Util.ProcurementUtil.GetOtborTempTableQuery(m_buyer_table_name, m_buyer_table), con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                c = new SqlCommand(LanvoNo.Procurement.Util.ProcurementUtil.GetOtborTempTableQuery(m_product_table_name, m_product_table), con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                c = new SqlCommand(LanvoNo.Procurement.Util.ProcurementUtil.GetOtborTempTableQuery(m_group_table_name, m_group_table), con);
                c.CommandTimeout = UserID.Current.CommandTimeout;
                c.ExecuteNonQuery();
                SqlCommand cmd = new SqlCommand(sptocname, con);
                cmd.Parameters.AddRange(paramz);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = UserID.Current.CommandTimeout;
                DataSet ds1 = new DataSet();
                SqlDataReader dr = cmd.ExecuteReader();


                HttpContext cur = System.Web.HttpContext.Current;
                string pathToTemp = cur.Request.MapPath(HttpContext.Current.Request.ApplicationPath);
                string pathTo = pathToTemp + "\\TEMP\\12.02.0026\\" + cur.Session.SessionID.ToString(); //путь к файлу воорд + имя
                string pathToTempXSLT = pathToTemp + "\\templates\\xslt\\SYS_ORDER_REESTR.xslt"; //путь к xslt-файлу
     
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml("<document></document>");

                try
                {
                    ds1.WriteXml(pathTo + ".xml");
                    XmlDocument xd = new XmlDocument();
                    xd.Load(pathTo + ".xml");
                }
                catch (System.Exception exc)
                {
                    Logger.Error("Ошибка генерации файла реестра закупок", exc);
                }


                int nc = 0;
                if (dr.HasRows)
                {
                    int link = dr.GetOrdinal("LINK");
                    int name_order = dr.GetOrdinal("NAME");
                    int num = 0;
                    int date = dr.GetOrdinal("DATE");
                    int uchr = dr.GetOrdinal("UCHR_NAME");
                    int sost = 0;
                    int place = 0;
                    int start_date = 0;
                    int reg_number = 0;
                    if (m_objectType != ProcurementObjectType.Contract)
                    {
                        reg_number = dr.GetOrdinal("REG_NUMBER");
                    }
                    int summa = 0;
                    int lot_count = 0;
                    int prod_count = 0;
                    int date_quotes = 0;
                    int dateB = 0;
                    int dateE = 0;
                    int click_count = 0;
                    int trade_links = 0;
                    int ordlinks_name = 0;
                    int is_change = 0;
                    int is_tb = 0;
                    int start_date1 = 0;
                    int start_date2 = 0;
                    int date_begin1 = 0;
                    int date_quote_t = 0;
                    int see_date = 0;
                    int cmp_date = 0;
                    int begin_bid_date = 0;
               

                    if (m_objectType == ProcurementObjectType.Order)
                    {
                        sost = dr.GetOrdinal("STATE");
                        place = dr.GetOrdinal("PLACE_NAME");
                        start_date = dr.GetOrdinal("START_DATE");
                        summa = dr.GetOrdinal("START_PRICE");
                        lot_count = dr.GetOrdinal("LOT_COUNT");
                        prod_count = dr.GetOrdinal("PROD_COUNT");
                        date_quotes = dr.GetOrdinal("QUOTE_DATE");
                        dateB = dr.GetOrdinal("DATE_BEGIN");
                        dateE = dr.GetOrdinal("DATE_END");
                        click_count = dr.GetOrdinal("CLICK_COUNT");
                        trade_links = dr.GetOrdinal("TRADE_LINKS");
                        ordlinks_name = dr.GetOrdinal("ORD_LINKS_NAME");
                        is_change = dr.GetOrdinal("IS_CHANGE");
                        is_tb = dr.GetOrdinal("IS_TB");
                        start_date1 = dr.GetOrdinal("START_DATE1");
                        start_date2 = dr.GetOrdinal("START_DATE2");
                        date_begin1 = dr.GetOrdinal("DATE_BEGIN1");
                        date_quote_t = dr.GetOrdinal("QUOTE_DATE_T");
                        see_date = dr.GetOrdinal("SEE_DATE");
                        cmp_date = dr.GetOrdinal("CMP_DATE");
                        begin_bid_date = dr.GetOrdinal("BEGIN_BID_DATE");
                    }

                    while (dr.Read() && nc < m_maxCount)
                    {
                        IDocumentClassCommon d;
                        switch (m_objectType)
                        {
                            case ProcurementObjectType.Contract:
                                num = dr.GetOrdinal("NUM_REESTR");
                                d = new DocumentContract(dr.GetInt32(link), dr.GetValue(name_order).ToString(), dr.GetValue(reg_number).ToString(), dr.GetValue(num).ToString(), dr.GetValue(uchr).ToString(), dr.GetValue(place).ToString(), ProcurementUtil.DateTimeFromValue(dr.GetValue(date)));
                                break;
                            case ProcurementObjectType.Order:
                                d = new DocumentOrder(dr.GetInt32(link), dr.GetValue(name_order).ToString(), dr.GetValue(reg_number).ToString(), dr.GetValue(uchr).ToString(), dr.GetValue(sost).ToString(), dr.GetValue(place).ToString(), dr.GetValue(start_date).ToString(), dr.GetValue(dateB).ToString(), dr.GetValue(dateE).ToString(), ProcurementUtil.DateTimeFromValue(dr.GetValue(date)), dr.GetValue(lot_count).ToString(), dr.GetValue(prod_count).ToString(), dr.GetValue(summa).ToString(), dr.GetValue(click_count).ToString(), dr.GetValue(trade_links).ToString(), dr.GetValue(ordlinks_name).ToString(), dr.GetValue(is_change).ToString(),dr.GetValue(is_tb).ToString(), dr.GetValue(date_quotes).ToString(), dr.GetValue(see_date).ToString(), dr.GetValue(cmp_date).ToString(), dr.GetValue(begin_bid_date).ToString());
                                XmlNode xrent = xdoc.CreateElement("Table");

                                XmlNode xreg_numbe = xdoc.CreateElement("NAME");
                                xrent.AppendChild(xreg_numbe);
                                XmlNode xtext = xdoc.CreateTextNode("NAME");
                                xtext.Value = dr.GetValue(name_order).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("REG_NUMBER");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("REG_NUMBER");
                                xtext.Value = dr.GetValue(reg_number).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("STATE");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("STATE");
                                xtext.Value = dr.GetValue(sost).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("PLACE_NAME");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("PLACE_NAME");
                                xtext.Value = dr.GetValue(place).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("UCHR_NAME");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("UCHR_NAME");
                                xtext.Value = dr.GetValue(uchr).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("SUMMA");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("SUMMA");
                                xtext.Value = dr.GetValue(summa).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("LOT_COUNT");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("LOT_COUNT");
                                xtext.Value = dr.GetValue(lot_count).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("DATE_BEGIN");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("DATE_BEGIN");
                                xtext.Value = dr.GetValue(date_begin1).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("START_DATE1");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("START_DATE1");
                                xtext.Value = dr.GetValue(start_date1).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("START_DATE2");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("START_DATE2");
                                xtext.Value = dr.GetValue(start_date2).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xreg_numbe = xdoc.CreateElement("QUOTE_DATE_T");
                                xrent.AppendChild(xreg_numbe);
                                xtext = xdoc.CreateTextNode("QUOTE_DATE_T");
                                xtext.Value = dr.GetValue(date_quote_t).ToString();
                                xreg_numbe.AppendChild(xtext);

                                xdoc.DocumentElement.AppendChild(xrent);
                                break;
                            case ProcurementObjectType.Protocol:
                                d = new DocumentProtocol(dr.GetInt32(link), dr.GetValue(name_order).ToString(), dr.GetValue(reg_number).ToString(), ProcurementUtil.DateTimeFromValue(dr.GetValue(date)));
                                break;
                            case ProcurementObjectType.StateNeed:
                                d = new DocumentStateNeed(dr.GetInt32(link), dr.GetValue(name_order).ToString(), dr.GetValue(reg_number).ToString(), dr.GetValue(uchr).ToString(), ProcurementUtil.DateTimeFromValue(dr.GetValue(date)));
                                break;
                            default:
                                d = null;
                                break;
                        }
                        if (d != null)
                        {
                            (d as DocumentObject).ListItemUrl = GetSingleObjectUrlByObjectType(m_objectType);
                            this.Add(d);
                            nc++;
                        }
                    }
                    dr.Close();
                    con.Close();

                    XmlNode xnt = xdoc.CreateElement("Table1");
                    XmlNode xend_date = xdoc.CreateElement("CURDATE");
                    XmlNode xtext1 = xdoc.CreateTextNode("CURDATE");
                    xtext1.Value = DateTime.Now.ToString("dd.MM.yyyy");
                    xend_date.AppendChild(xtext1);
                    xnt.AppendChild(xend_date);
                    xdoc.DocumentElement.AppendChild(xnt);
                    xdoc.Save(pathTo + ".xml");
                    XslTransform xt = new XslTransform();
                    xt.Load(pathToTempXSLT);
                    XmlTextWriter out1 = new XmlTextWriter(pathTo + ".doc",
                    System.Text.Encoding.Default);
                    xt.Transform(xdoc, null, out1);
                    out1.Close();
                }


            }
        }
    }
}
