/*
 * Defines an abstract base for procurement documents that loads one document's header and item
 * rows from the database by class code and link, and that builds SQL filter text for searching
 * documents. A constructor given a positive link calls LoadDocumentData. That method runs a stored
 * procedure and keeps the first result table as the header and up to six more tables. It then
 * calls FillStandardRequisites and FillItemRequisites, which copy header and item columns into
 * fields through overridable column-alias properties. Static GetList helpers run a list query and
 * hand the reader to ProcessDataReader, which finds a subclass constructor by reflection and
 * builds one object per row.
 */
namespace LanvoNo.Procurement.Data
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using LanvoNo.Procurement.Util;
    using Microsoft.ApplicationBlocks.Data;
    using WebBudget;

    /// <summary>
    /// Subclasses supply ClassCode and the base-document aliases, and can override any other alias
    /// so that the shared loading code reads their own column names.
    /// </summary>
    public abstract class DocumentObject : IDocumentClassCommon
    {
        // Fields
        protected string m_buyerAccount;
        /// <summary>
        /// Buyer account, reestr number, seller fields, full buyer name and base date are not
        /// assigned by any method here; they keep their defaults unless a subclass sets them.
        /// </summary>
        protected int m_buyerAccountLink;
        protected DateTime m_dateFirst;
        protected DateTime m_dateLast;
        protected DateTime m_documentDate;
        protected string m_documentName;
        protected string m_documentNumber;
        protected string m_regNumber;
        protected string m_reestrNumber;
        /// <summary>
        /// First table returned by the load query; only its row 0 is read for header values.
        /// </summary>
        protected DataTable m_headerTable;
        /// <summary>
        /// The item arrays are parallel: index i in each array comes from row i of m_r1Table, and
        /// FillItemRequisites gives them all the same length.
        /// </summary>
        protected string[] m_itemCodes;
        protected float[] m_itemCounts;
        protected int[] m_itemLineLinks;
        protected int[] m_itemLinks;
        protected string[] m_itemNames;
        protected string[] m_itemReqs;
        protected double[] m_itemPrices;
        protected double[] m_itemTotals;
        protected string[] m_itemUnitNames;
        protected string m_documentClassCode = "";
        protected string m_documentClassName = "";
        protected int m_link;
        protected string m_listItemDescription;
        protected string m_listItemComment;
        protected string m_listItemTitle;
        protected string m_listItemUrl;
        public string m_buyerName;
        public string m_buyerFullName;
        /// <summary>
        /// Second result table, read as item rows; the later tables are stored as returned and left
        /// for subclasses, and any table the query did not return stays null.
        /// </summary>
        protected DataTable m_r1Table;
	    protected DataTable m_r2Table;
	    protected DataTable m_r3Table;
	    protected DataTable m_r4Table;
	    protected DataTable m_r5Table;
	    protected DataTable m_r6Table;
        protected int m_sellerLink;
        protected string m_sellerName;
	    protected double m_totalSum;
        protected int m_buyerLink;
        protected int m_baseLink;
        protected string m_baseName;
        protected DateTime m_baseDate;

        // Properties
        public abstract string BaseDateFieldAlias { get; }
        /// <summary>
        /// Abstract so that each subclass must name its own base-document columns;
        /// FillStandardRequisites reads the link and name through these.
        /// </summary>
        public abstract string BaseLinkFieldAlias { get; }
        public abstract string BaseNameFieldAlias { get; }
        public abstract string ClassCode { get; }
        /// <summary>
        /// Buyer and seller aliases share the same default columns, so unless a subclass overrides
        /// one pair, buyer link and seller link map to the same column.
        /// </summary>
        public virtual string BuyerFullNameFieldAlias
        {
            get
            {
                return "UCHR_NAME";
            }
        }
        public virtual string BuyerLinkFieldAlias
        {
            get
            {
                return "UCHR";
            }
        }
        public virtual string BuyerNameFieldAlias
        {
            get
            {
                return "UCHR_SNAME";
            }
        }
        /// <summary>
        /// Looks the name up by class code only while the field is null, then keeps the result.
        /// </summary>
        public string ClassName
        {
            get
            {
                if (this.m_documentClassName == null)
                {
                    this.m_documentClassName = ProcurementUtil.GetDocumentNameByCode(this.m_documentClassCode);
                }
                return this.m_documentClassName;
            }
        }
        /// <summary>
        /// These three date aliases feed both FillStandardRequisites and the date conditions built
        /// by GetWhereClause.
        /// </summary>
        public virtual string DateFirstFieldAlias
        {
            get
            {
                return "DATE_BEGIN";
            }
        }
        public virtual string DateFieldAlias
        {
            get
            {
                return "DATE";
            }
        }
        public virtual string DateLastFieldAlias
        {
            get
            {
                return "DATE_END";
            }
        }
        /// <summary>
        /// Name and number aliases are also the columns used by the name/number overloads of
        /// GetWhereClause.
        /// </summary>
        public virtual string NameFieldAlias
        {
            get
            {
                return "NAME";
            }
        }
        public virtual string NumberFieldAlias
        {
            get
            {
                return "NUMBER";
            }
        }
        /// <summary>
        /// The item properties return the arrays themselves, so a caller that writes into one
        /// changes this object's data; they are null until FillItemRequisites has run with an item
        /// table.
        /// </summary>
        public int[] ItemLinks
        {
            get
            {
                return this.m_itemLinks;
            }
        }
        public int[] ItemLineLinks
        {
            get
            {
                return this.m_itemLineLinks;
            }
        }
        public string[] ItemNames
        {
            get
            {
                return this.m_itemNames;
            }
        }
        public string[] ItemReqs
        {
            get
            {
                return this.m_itemReqs;
            }
        }
        /// <summary>
        /// Returns the same array as ItemNames.
        /// </summary>
        public string[] Items
        {
            get
            {
                return this.m_itemNames;
            }
        }
        public float[] ItemCounts
        {
            get
            {
                return this.m_itemCounts;
            }
        }
        public double[] ItemPrices
        {
            get
            {
                return this.m_itemPrices;
            }
        }
        public double[] ItemTotals
        {
            get
            {
                return this.m_itemTotals;
            }
        }
        public string[] ItemCodes
        {
            get
            {
                return this.m_itemCodes;
            }
        }
        public string[] ItemUnitNames
        {
            get
            {
                return this.m_itemUnitNames;
            }
        }
        /// <summary>
        /// Built on first read from class name, number, name and short date, for example "ClassName
        /// №12 «Paper» от " plus the date text, then cached; a later change of number or name does
        /// not rebuild it unless the setter is given null.
        /// </summary>
        public string ListItemTitle
        {
            get
            {
                if (this.m_listItemTitle == null)
                {
                    this.m_listItemTitle = this.ClassName + " №" + this.DocumentNumber + " «" + this.DocumentName + "» от " + this.DocumentDate.ToShortDateString();
                }
                return this.m_listItemTitle;
            }
            set
            {
                this.m_listItemTitle = value;
            }
        }
        /// <summary>
        /// Same as ListItemTitle without the class name prefix, and cached in the same way.
        /// </summary>
        public string ListItemDescription
        {
            get
            {
                if (this.m_listItemDescription == null)
                {
                    this.m_listItemDescription = "№" + this.DocumentNumber + " «" + this.DocumentName + "» от " + this.DocumentDate.ToShortDateString();
                }
                return this.m_listItemDescription;
            }
            set
            {
                this.m_listItemDescription = value;
            }
        }
        public string ListItemComment
        {
            get
            {
                return this.m_listItemComment;
            }
            set
            {
                this.m_listItemComment = value;
            }
        }
        public string ListItemUrl
        {
            get
            {
                return this.m_listItemUrl;
            }
            set
            {
                this.m_listItemUrl = value;
            }
        }
        /// <summary>
        /// Zero when the object was created with a non-positive link and nothing was loaded.
        /// </summary>
        public int Link
        {
            get
            {
                return this.m_link;
            }
        }
        public DateTime DocumentDate
        {
            get
            {
                return this.m_documentDate;
            }
        }
        public string DocumentNumber
        {
            get
            {
                return this.m_documentNumber;
            }
        }
        public string DocumentName
        {
            get
            {
                return this.m_documentName;
            }
        }
        public string DocumentRegNumber
        {
            get
            {
                return this.m_regNumber;
            }
        }
        public string ReestrNumber
        {
            get
            {
                return this.m_reestrNumber;
            }
        }
        public DateTime DateFirst
        {
            get
            {
                return this.m_dateFirst;
            }
        }
        public DateTime DateLast
        {
            get
            {
                return this.m_dateLast;
            }
        }
        public int BuyerLink
        {
            get
            {
                return this.m_buyerLink;
            }
        }
        public string BuyerName
        {
            get
            {
                return this.m_buyerName;
            }
        }
        public string BuyerFullName
        {
            get
            {
                return this.m_buyerFullName;
            }
        }
        public int SellerLink
        {
            get
            {
                return this.m_sellerLink;
            }
        }
        public string SellerName
        {
            get
            {
                return this.m_sellerName;
            }
        }
        public double TotalSum
        {
            get
            {
                return this.m_totalSum;
            }
        }
        public int BaseLink
        {
            get
            {
                return this.m_baseLink;
            }
        }
        public string BaseName
        {
            get
            {
                return this.m_baseName;
            }
        }
        public DateTime BaseDate
        {
            get
            {
                return this.m_baseDate;
            }
        }
        /// <summary>
        /// Item-row aliases, read from m_r1Table by FillItemRequisites.
        /// </summary>
        public virtual string ProdCodeFieldAlias
        {
            get
            {
                return "PROD_CODE";
            }
        }
        public virtual string ProdCountFieldAlias
        {
            get
            {
                return "KOL";
            }
        }
        public virtual string ProdLineLinkFieldAlias
        {
            get
            {
                return "OC_LINK";
            }
        }
        public virtual string ProdLinkFieldAlias
        {
            get
            {
                return "PROD";
            }
        }
        public virtual string ProdNameFieldAlias
        {
            get
            {
                return "PROD_NAME";
            }
        }
        public virtual string ProdReqFieldAlias
        {
            get
            {
                return "PROD_REQ";
            }
        }
        public virtual string ProdPriceFieldAlias
        {
            get
            {
                return "CENA";
            }
        }
        public virtual string ProdSumFieldAlias
        {
            get
            {
                return "SUMMA";
            }
        }
        public virtual string ProdUnitFieldAlias
        {
            get
            {
                return "EDIZM_CODE";
            }
        }
        public virtual string RegNumFieldAlias
        {
            get
            {
                return "REG_NUMBER";
            }
        }
        /// <summary>
        /// Defaults to the same columns as the buyer aliases.
        /// </summary>
        public virtual string SellerLinkFieldAlias
        {
            get
            {
                return "UCHR";
            }
        }
        public virtual string SellerNameFieldAlias
        {
            get
            {
                return "UCHR_SNAME";
            }
        }
        /// <summary>
        /// Header total column; it has the same default name as the item-row ProdSumFieldAlias, but
        /// the two are read from different tables.
        /// </summary>
        public virtual string SumFieldAlias
        {
            get
            {
                return "SUMMA";
            }
        }


        // Methods
        public DocumentObject(string documentClassCode, int link)
        {
            // The class code must be set before loading, because LoadDocumentData uses it to pick
            // the procedure. A link of 0 or less skips the database call and leaves every loaded
            // field at its default. Because the load runs inside the base constructor, overridden
            // alias properties and fill methods run before the derived constructor body, so they
            // must not depend on state that body sets.
            this.m_documentClassCode = documentClassCode;
            if (link > 0)
            {
                this.LoadDocumentData(link);
            }
        }
        
        /// <summary>
        /// Builds a lightweight object with no database access, setting only link, name, number and
        /// date; the other fields and tables stay empty.
        /// </summary>
        public DocumentObject(string documentClassCode, int link, string name, string number, DateTime date)
        {
            this.m_documentClassCode = documentClassCode;
            this.m_link = link;
            this.m_documentName = name;
            this.m_documentNumber = number;
            this.m_documentDate = date;
        }
        
        /// <summary>
        /// Returns documents of the given class linked to a base document, built as documentType
        /// instances. A type that does not derive from DocumentObject gives an empty list without
        /// querying, and so does a query with no rows.
        /// </summary>
        protected static ArrayList GetListByBaseLink(string documentClassCode, int baseLink, Type documentType, bool dontLoadEverySingle)
        {
            ArrayList reqs = new ArrayList();
            if (documentType.IsSubclassOf(typeof(DocumentObject)))
            {
                SqlParameter[] sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter("@nBaseLink", baseLink) };
                // The parameters are turned into a command text and run on the guest connection,
                // with ConnStartSQL passed to the helper as well.
                string sql = ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_DOC", sqlParam);
                SqlDataReader dr = SqlHelper.ExecuteReader(UserID.Current.GuestConnectionString, CommandType.Text, sql, UserID.Current.CommandTimeout, UserID.ConnStartSQL);
                // ProcessDataReader is skipped for an empty reader, so the list stays empty.
                if (dr.HasRows)
                {
                    reqs = ProcessDataReader(dr, documentType, dontLoadEverySingle);
                }
                dr.Close();
            }
            return reqs;
        }
        
        protected static ArrayList GetListByBaseLink(string documentClassCode, int baseLink, Type documentType, bool dontLoadEverySingle, bool published)
        {
            ArrayList reqs = new ArrayList();
            if (documentType.IsSubclassOf(typeof(DocumentObject)))
            {
                SqlParameter[] sqlParam;
                if (published)
                    sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter("@nBaseLink", baseLink), new SqlParameter("@cWhere", " 'GZ_PUBLIC'=ANY(SELECT sn.[code] FROM s_note sn WHERE sn.[link]=(SELECT oc.[req] FROM object_credit oc  WHERE oc.[link_up]=cd.[link] AND oc.[object]=cd.[object] AND oc.[object_dict]=dbo.OBJ_ID('DICTIONARY_ANALITIC')))") };
                else
                    sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter("@nBaseLink", baseLink) };
                try
                {
                    using (SqlConnection cn = new SqlConnection(UserID.Current.GuestConnectionString))
                    {
                        cn.Open();
                        // ConnStartSQL is executed on this connection before the procedure, so it
                        // takes effect for the query that follows on the same session.
                        new SqlCommand(UserID.ConnStartSQL, cn).ExecuteNonQuery();
                        SqlCommand cmd = new SqlCommand("GZW_SELECT_DOC", cn);
                        cmd.Parameters.AddRange(sqlParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr.HasRows)
                        {
                            reqs = ProcessDataReader(dr, documentType, dontLoadEverySingle);
                        }
                        dr.Close();
                        cn.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return reqs;
        }
        
        /// <summary>
        /// Adds a condition that a protocol-to-lot link exists with credit equal to lotLink; when
        /// published is true that condition is joined after the GZ_PUBLIC check with AND.
        /// </summary>
        protected static ArrayList GetListByBaseLink(string documentClassCode, int baseLink, Type documentType, bool dontLoadEverySingle, int lotLink, bool published)
        {
            ArrayList reqs = new ArrayList();
            if (documentType.IsSubclassOf(typeof(DocumentObject)))
            {
                SqlParameter[] sqlParam;
                // lotLink is an int formatted straight into the condition text, so only the number
                // itself appears in the SQL.
                if (published)
                    sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter("@nBaseLink", baseLink), new SqlParameter("@cWhere", " 'GZ_PUBLIC'=ANY(SELECT sn.[code] FROM s_note sn WHERE sn.[link]=(SELECT oc.[req] FROM object_credit oc  WHERE oc.[link_up]=cd.[link] AND oc.[object]=cd.[object] AND oc.[object_dict]=dbo.OBJ_ID('DICTIONARY_ANALITIC')))" + "AND " + string.Format(" EXISTS(SELECT * FROM object_credit oc_prot_lot WHERE oc_prot_lot.[object]=dbo.OBJ_ID('DOCUMENTS_GZW_PROTOCOL') AND oc_prot_lot.[object_dict]=dbo.OBJ_ID('DOCUMENTS_GZW_LOT') AND oc_prot_lot.[link_up]=cd.[link] AND oc_prot_lot.[credit]={0}) ", lotLink)) };
                else
                    sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter("@nBaseLink", baseLink), new SqlParameter("@cWhere", string.Format(" EXISTS(SELECT * FROM object_credit oc_prot_lot WHERE oc_prot_lot.[object]=dbo.OBJ_ID('DOCUMENTS_GZW_PROTOCOL') AND oc_prot_lot.[object_dict]=dbo.OBJ_ID('DOCUMENTS_GZW_LOT') AND oc_prot_lot.[link_up]=cd.[link] AND oc_prot_lot.[credit]={0}) ", lotLink)) };
                try
                {
                    using (SqlConnection cn = new SqlConnection(UserID.Current.GuestConnectionString))
                    {
                        cn.Open();
                        new SqlCommand(UserID.ConnStartSQL, cn).ExecuteNonQuery();
                        SqlCommand cmd = new SqlCommand("GZW_SELECT_DOC", cn);
                        cmd.Parameters.AddRange(sqlParam);
                        cmd.CommandType = CommandType.StoredProcedure;
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr.HasRows)
                        {
                            reqs = ProcessDataReader(dr, documentType, dontLoadEverySingle);
                        }
                        dr.Close();
                        cn.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return reqs;
        }
        
        protected static ArrayList GetListByCorrLink(string documentClassCode, int corrLink, Type documentType, bool dontLoadEverySingle, bool isBuyer)
        {
            ArrayList reqs = new ArrayList();
            if (documentType.IsSubclassOf(typeof(DocumentObject)))
            {
                SqlParameter[] sqlParam;
                sqlParam = new SqlParameter[] { new SqlParameter("@cObjCode", documentClassCode), new SqlParameter(isBuyer ? "@nBuyerLink" : "@nSellerLink", corrLink) };
                string sql = ProcurementUtil.GetQueryFromSqlParameters("GZW_SELECT_DOC", sqlParam);
                // Runs on the user's connection string rather than the guest one used by the
                // base-link lists.
                SqlDataReader dr = SqlHelper.ExecuteReader(UserID.Current.ConnectionString, CommandType.Text, sql, UserID.Current.CommandTimeout, UserID.ConnStartSQL);
                if (dr.HasRows)
                {
                    reqs = ProcessDataReader(dr, documentType, dontLoadEverySingle);
                }
                dr.Close();
            }
            return reqs;
        }
        
        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile; the body only returns an
        /// empty string.
        /// </summary>
        [Obsolete("Доп.реквизитов уже не осталось", true)]
        protected string GetRequisiteValue(string fieldName)
        {
            string result = "";
            return result;
        }
        
        /// <summary>
        /// Loads one document and returns its header table. The link is stored first, so Link is
        /// set even if the query then throws.
        /// </summary>
        protected System.Data.DataTable LoadDocumentData(int link)
        {
            this.m_link = link;
            SqlParameter or1ParamClass = new SqlParameter("@cObjCode", SqlDbType.VarChar);
            or1ParamClass.Value = this.m_documentClassCode;
            SqlParameter or1ParamLink = new SqlParameter("@nLink", SqlDbType.Int);
            or1ParamLink.Value = this.m_link;
            string sql;
            SqlParameter[] sqlParams;
            // Order and lot documents use their own procedures and add @nMode and @bTrim254; every
            // other class code uses the generic procedure with only class code and link.
            switch (m_documentClassCode)
            {
                case "DOCUMENTS_GZW_ORDER":
		            sql = "GZW_SELECT_DOC_ORDER";
		            SqlParameter or1ParamMode = new SqlParameter("@nMode", SqlDbType.Int);
		            or1ParamMode.Value = 15;
		            SqlParameter or1ParamTrim254 = new SqlParameter("@bTrim254", SqlDbType.Bit);
		            or1ParamTrim254.Value = 0;
		            sqlParams = new SqlParameter[] {or1ParamClass, or1ParamLink, or1ParamMode, or1ParamTrim254};
                    break;
                case "DOCUMENTS_GZW_LOT":
                    sql = "GZW_SELECT_DOC_LOT";
		            SqlParameter or1ParamMode0 = new SqlParameter("@nMode", SqlDbType.Int);
		            or1ParamMode0.Value = 1;
		            SqlParameter or1ParamTrim2540 = new SqlParameter("@bTrim254", SqlDbType.Bit);
		            or1ParamTrim2540.Value = 0;
		            sqlParams = new SqlParameter[] {or1ParamClass, or1ParamLink, or1ParamTrim2540, or1ParamMode0};
                    break;
                default:
                    sql = "GZW_SELECT_DOC";
		            sqlParams = new SqlParameter[] {or1ParamClass, or1ParamLink};
                    break;
            }
            // Parameters are rendered into one command text, which is executed as text rather than
            // as a stored-procedure call.
            string sqlCommandString = ProcurementUtil.GetQueryFromSqlParameters(sql, sqlParams);
            try
            {
		        DataSet result = SqlHelper.ExecuteDataset(UserID.Current.ConnectionString, CommandType.Text, sqlCommandString, UserID.Current.CommandTimeout, UserID.ConnStartSQL);
                // The first table is read without checking the table count, so a result with no
                // tables throws here.
                m_headerTable = result.Tables[0];
                // Each further table is taken only if it exists; for example, three returned
                // tables fill the header, m_r1Table and m_r2Table, and leave r3 to r6 unchanged.
                if (result.Tables.Count > 1)
                {
                    m_r1Table = result.Tables[1];
                    if (result.Tables.Count > 2)
                    {
                        m_r2Table = result.Tables[2];
                        if (result.Tables.Count > 3)
                        {
                            m_r3Table = result.Tables[3];
                            if (result.Tables.Count > 4)
                            {
                                m_r4Table = result.Tables[4];
                                if (result.Tables.Count > 5)
                                {
                                    m_r5Table = result.Tables[5];
                                    if (result.Tables.Count > 6)
                                    {
                                        m_r6Table = result.Tables[6];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Appends the failing procedure, message and line number to HelpLink, with an HTML
                // break, before rethrowing.
                ex.HelpLink = ex.HelpLink + string.Format("<br> SQL ошибка [{0}] - [{1}] - [{2}]", ex.Procedure, ex.Message, ex.LineNumber);
                throw ex;
            }
            catch (Exception ex2)
            {
                // Appends the document class code to HelpLink for any other failure before
                // rethrowing.
                ex2.HelpLink += "Ошибка при загрузке документа " + this.m_documentClassCode;
                throw ex2;
            }
            // Runs only after a successful query: header fields first, then item arrays. Both are
            // virtual, so subclasses can replace either step.
            this.FillStandardRequisites();
            this.FillItemRequisites();
            return this.m_headerTable;
        }
        
        /// <summary>
        /// Rebuilds every item array from m_r1Table. Each alias column must exist in the table,
        /// because the DataRow indexer throws for an unknown column name.
        /// </summary>
        protected virtual void FillItemRequisites()
        {
            // Without an item table the arrays keep their previous values, which are null for a
            // new object.
            if (this.m_r1Table != null)
            {
                int count = this.m_r1Table.Rows.Count;
                this.m_itemCodes = new string[count];
                this.m_itemCounts = new float[count];
                this.m_itemLineLinks = new int[count];
                this.m_itemLinks = new int[count];
                this.m_itemNames = new string[count];
                this.m_itemReqs = new string[count];
                this.m_itemPrices = new double[count];
                this.m_itemTotals = new double[count];
                this.m_itemUnitNames = new string[count];
                // Codes, names, requisites and unit names use ToString, so DBNull becomes an empty
                // string; numbers and links go through the ProcurementUtil converters.
                for (int i = 0; i < count; i++)
                {
                    DataRow row = this.m_r1Table.Rows[i];
                    this.m_itemCodes[i] = row[this.ProdCodeFieldAlias].ToString();
                    this.m_itemCounts[i] = ProcurementUtil.FloatFromValue(row[this.ProdCountFieldAlias]);
                    this.m_itemLineLinks[i] = ProcurementUtil.IntFromValue(row[this.ProdLineLinkFieldAlias]);
                    this.m_itemLinks[i] = ProcurementUtil.IntFromValue(row[this.ProdLinkFieldAlias]);
                    this.m_itemNames[i] = row[this.ProdNameFieldAlias].ToString();
                    this.m_itemReqs[i] = row[this.ProdReqFieldAlias].ToString();
                    this.m_itemPrices[i] = ProcurementUtil.DoubleFromValue(row[this.ProdPriceFieldAlias]);
                    this.m_itemTotals[i] = ProcurementUtil.DoubleFromValue(row[this.ProdSumFieldAlias]);
                    this.m_itemUnitNames[i] = row[this.ProdUnitFieldAlias].ToString();
                }
            }
        }
        
        /// <summary>
        /// Copies header values from row 0 through the alias properties; further rows are ignored.
        /// </summary>
        protected virtual void FillStandardRequisites()
        {
	        // If the table is null or empty, every header field keeps its current value.
	        if (m_headerTable != null && m_headerTable.Rows.Count > 0)
            {
                this.m_documentName = this.m_headerTable.Rows[0][this.NameFieldAlias].ToString();
                this.m_documentNumber = this.m_headerTable.Rows[0][this.NumberFieldAlias].ToString();
                this.m_documentDate = ProcurementUtil.DateTimeFromValue(this.m_headerTable.Rows[0][this.DateFieldAlias]);
                this.m_dateFirst = ProcurementUtil.DateTimeFromValue(this.m_headerTable.Rows[0][this.DateFirstFieldAlias]);
                this.m_dateLast = ProcurementUtil.DateTimeFromValue(this.m_headerTable.Rows[0][this.DateLastFieldAlias]);
                this.m_buyerLink = ProcurementUtil.IntFromValue(this.m_headerTable.Rows[0][this.BuyerLinkFieldAlias]);
                this.m_buyerName = this.m_headerTable.Rows[0][this.BuyerNameFieldAlias].ToString();
                this.m_totalSum = Procurement.Util.ProcurementUtil.DoubleFromValue(this.m_headerTable.Rows[0][this.SumFieldAlias]);
                this.m_regNumber = this.m_headerTable.Rows[0][this.RegNumFieldAlias].ToString();
                this.m_baseLink = ProcurementUtil.IntFromValue(this.m_headerTable.Rows[0][this.BaseLinkFieldAlias]);
                this.m_baseName = this.m_headerTable.Rows[0][this.BaseNameFieldAlias].ToString();
            }
        }
        
        /// <summary>
        /// Turns reader rows into documentType instances chosen by constructor shape. With
        /// dontLoadEverySingle it takes the first public constructor with more than one parameter
        /// and fills it from the row; otherwise it takes the first one-parameter constructor and
        /// passes only the link, so that constructor loads the whole document with its own query.
        /// If no constructor matches, no row is read and the list is empty.
        /// </summary>
        protected static ArrayList ProcessDataReader(SqlDataReader dr, Type documentType, bool dontLoadEverySingle)
        {
            ArrayList reqs = new ArrayList();
            ConstructorInfo quickLoadConstructor = null;
            ConstructorInfo fastLoadConstructor = null;
            ConstructorInfo[] DocumentConstructors = documentType.GetConstructors();
            // The search stops at the first match in the order GetConstructors returns, so a type
            // with several matching constructors uses whichever comes first.
            foreach (ConstructorInfo constructor in DocumentConstructors)
            {
                if (dontLoadEverySingle)
                {
                    if (constructor.GetParameters().Length > 1)
                    {
                        fastLoadConstructor = constructor;
                        break;
                    }
                }
                else if (constructor.GetParameters().Length == 1)
                {
                    quickLoadConstructor = constructor;
                    break;
                }
            }
            if (fastLoadConstructor != null)
            {
                while (dr.Read())
                {
                    // Arguments are LINK as int, NAME and REG_NUMBER as strings, and DATE through
                    // DateTimeFromValue; the chosen constructor must accept exactly these four
                    // values in this order, or Invoke throws.
                    reqs.Add(fastLoadConstructor.Invoke(new object[] { dr.GetInt32(dr.GetOrdinal("LINK")), dr.GetValue(dr.GetOrdinal("NAME")).ToString(), dr.GetValue(dr.GetOrdinal("REG_NUMBER")).ToString(), ProcurementUtil.DateTimeFromValue(dr.GetValue(dr.GetOrdinal("DATE"))) }));
                }
            }
            else if (quickLoadConstructor != null)
            {
                while (dr.Read())
                {
                    // Each row triggers a separate document load from inside the constructor, so
                    // one database query runs per row while this reader is still open.
                    reqs.Add(quickLoadConstructor.Invoke(new object[] { dr.GetInt32(dr.GetOrdinal("LINK")) }));
                }
            }
            return reqs;
        }
        
        /// <summary>
        /// The two-argument form is the three-argument form with likeSearch false.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string name, bool nameIsNumber)
        {
            return ((IDocumentClassCommon)this).GetWhereClause(name, nameIsNumber, false);
        }
        
        /// <summary>
        /// Matches either the name column or the number column, with = or with LIKE. The value is
        /// passed to ValueToSQLString unchanged, so any wildcards for LIKE must already be in name.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string name, bool nameIsNumber, bool likeSearch)
        {
            if (!likeSearch)
            {
                if (!nameIsNumber)
                {
                    return " " + this.NameFieldAlias + " = " + ProcurementUtil.ValueToSQLString(name);
                }
                return " " + this.NumberFieldAlias + " = " + ProcurementUtil.ValueToSQLString(name);
            }
            if (!nameIsNumber)
            {
                return " " + this.NameFieldAlias + " LIKE " + ProcurementUtil.ValueToSQLString(name);
            }
            return " " + this.NumberFieldAlias + " LIKE " + ProcurementUtil.ValueToSQLString(name);
        }
        
        string IDocumentClassCommon.GetWhereClause(string name, bool nameIsNumber, DateTime date)
        {
            return ((IDocumentClassCommon)this).GetWhereClause(name, nameIsNumber, date, false);
        }
        
        string IDocumentClassCommon.GetWhereClause(string name, bool nameIsNumber, DateTime date, bool likeSearch)
        {
            // The name or number condition is joined with AND to an equality on the document date
            // column.
            return (((IDocumentClassCommon)this).GetWhereClause(name, nameIsNumber, likeSearch) + " AND " + this.DateFieldAlias + " = " + ProcurementUtil.ValueToSQLString(date));
        }
        
        string IDocumentClassCommon.GetWhereClause(DateTime firstDate, DateTime lastDate)
        {
            // Both bounds are strict: the start date must be after firstDate and the end date
            // before lastDate, so a document starting exactly on firstDate is excluded.
            return (" " + this.DateFirstFieldAlias + " > " + ProcurementUtil.ValueToSQLString(firstDate) + " AND " + this.DateLastFieldAlias + " < " + ProcurementUtil.ValueToSQLString(lastDate));
        }
        
        string IDocumentClassCommon.GetWhereClause(string fieldCode, object value)
        {
            return ((IDocumentClassCommon)this).GetWhereClause(fieldCode, value, false);
        }
        
        string IDocumentClassCommon.GetWhereClause(string fieldCode, object value, bool likeSearch)
        {
            // LIKE is used only for a string value; any other type falls back to =, even when
            // likeSearch is true.
            if ((value is string) && likeSearch)
            {
                return (" " + fieldCode + " LIKE " + ProcurementUtil.ValueToSQLString(value));
            }
            return (" " + fieldCode + " = " + ProcurementUtil.ValueToSQLString(value));
        }
        
        /// <summary>
        /// Pairs fields and values up to the shorter of the two arrays and joins the pairs with
        /// AND. For fields A and B with values v1 and v2 the loop builds " A = v1 AND  B = v2 AND
        /// ", and removing the last four characters leaves " A = v1 AND  B = v2 " with a trailing
        /// space. Empty arrays return an empty string.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string[] fieldCodes, object[] values)
        {
            string result = "";
            for (int i = 0; i < Math.Min(fieldCodes.Length, values.Length); i++)
            {
                result = result + " " + fieldCodes[i] + " = " + ProcurementUtil.ValueToSQLString(values[i]) + " AND ";
            }
            // The length guard keeps Remove from running on an empty result.
            if (result.Length >= 4)
            {
                result = result.Remove(result.Length - 4, 4);
            }
            return result;
        }
        
        /// <summary>
        /// With likeSearch, string values use LIKE and other values use =; without it, this
        /// delegates to the plain equality overload.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string[] fieldCodes, object[] values, bool likeSearch)
        {
            string result = "";
            if (likeSearch)
            {
                for (int i = 0; i < Math.Min(fieldCodes.Length, values.Length); i++)
                {
                    if (values[i] is string)
                    {
                        result = result + " " + fieldCodes[i] + " LIKE " + ProcurementUtil.ValueToSQLString(values[i]) + " AND ";
                    }
                    else
                    {
                        result = result + " " + fieldCodes[i] + " = " + ProcurementUtil.ValueToSQLString(values[i]) + " AND ";
                    }
                }
                if (result.Length >= 4)
                {
                    result = result.Remove(result.Length - 4, 4);
                }
            }
            else
            {
                result = ((IDocumentClassCommon)this).GetWhereClause(fieldCodes, values);
            }
            return result;
        }
        
        /// <summary>
        /// Builds an OR list on a single field. Values v1 and v2 give " F = v1 OR  F = v2 OR ", and
        /// removing four characters drops the whole last " OR ". An empty array returns an empty
        /// string.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string fieldCode, object[] values)
        {
            string result = "";
            for (int i = 0; i < values.Length; i++)
            {
                result = result + " " + fieldCode + " = " + ProcurementUtil.ValueToSQLString(values[i]) + " OR ";
            }
            if (result.Length >= 4)
            {
                result = result.Remove(result.Length - 4, 4);
            }
            return result;
        }
        
        /// <summary>
        /// The LIKE variant of the OR list follows the same rule: LIKE only for string values, =
        /// for the rest.
        /// </summary>
        string IDocumentClassCommon.GetWhereClause(string fieldCode, object[] values, bool likeSearch)
        {
            string result = "";
            if (likeSearch)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is string)
                    {
                        result = result + " " + fieldCode + " LIKE " + ProcurementUtil.ValueToSQLString(values[i]) + " OR ";
                    }
                    else
                    {
                        result = result + " " + fieldCode + " = " + ProcurementUtil.ValueToSQLString(values[i]) + " OR ";
                    }
                }
                if (result.Length >= 4)
                {
                    result = result.Remove(result.Length - 4, 4);
                }
            }
            else
            {
                result = ((IDocumentClassCommon)this).GetWhereClause(fieldCode, values);
            }
            return result;
	    }
    }
}
