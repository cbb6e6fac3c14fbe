/*
 * Holds the parameter set for opening a list, dictionary or grid view: codes, titles, filter and
 * sort strings, grid settings, a date range, classification codes and account pairs. Almost every
 * member is a plain get/set pair over a private field with no validation, so unset strings and
 * lists stay null. The computed members read the list schema for ObjectCode and test bit flags of
 * its DOCUMENT_TYPE to decide how caching behaves. Save and Get move whole instances through
 * WBCache under a key built from CacheID, so CacheID must be set before saving and reused for
 * reading. KBK groups twelve code strings carried in the KBK property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allabex.Core.Serialization;

namespace WebBudget
{
    /// <summary>
    /// Marked [Serializable] and tagged with the BSON format through the Allabex serialization
    /// attribute; Save writes instances of it into WBCache.
    /// </summary>
    [Serializable]
    [SerializationFormat(Allabex.Core.Serialization.SerializationFormat.Bson)]
    public class ListParameters
    {
        /// <summary>
        /// Only Save and the static Save read this flag, to skip the cache write. Nothing in this
        /// class sets it, so callers must set IsSaved themselves to suppress repeated writes.
        /// </summary>
        private bool m_isSaved;
        public bool RefreshDo
        {
            get { return m_refreshDo; }
            set { m_refreshDo = value; }
        }

        public bool IsTree
        {
            get { return m_isTree; }
            set { m_isTree = value; }
        }

        public bool IsSaved
        {
            get { return m_isSaved; }
            set { m_isSaved = value; }
        }

        /// <summary>
        /// An ordinary backing field for CloseCode, declared just outside the field region.
        /// </summary>
        private string m_closeCode;

        #region fields of ListParams
        /// <summary>
        /// Backing fields for the public properties below. Only m_isGrp, m_dtct, m_mode and
        /// m_settingsMode have initializers, so strings and lists start as null, ints as 0, bools
        /// as false and dates as DateTime.MinValue.
        /// </summary>
        private string m_closeCodeUnique;
        private string m_openCode;
        private string m_title;
        private string m_ObjectCode;
        private string m_CallerCode;
        private string m_LinkVar;
        private string m_PLinkVar;
        private string m_gateLink;
        private string m_ParamNames;
        private string m_ParamValues;
        private string m_Links;
        private string m_SearchText;
        private string m_FilterText;
        private string m_addKBKAny;
        private int m_User;
        private string m_PropCode;
        private string m_GridTableVar;
        private string m_GridAlias;
        private string m_GridColumns;
        private string m_GridFilterColumns;
        private string m_GridFilterValues;
        /// <summary>
        /// The property setter stores the DataSet reference as given, so later changes to that
        /// DataSet are visible through DocumentData.
        /// </summary>
        private DataSet m_DocumentData;
        private bool m_MultiSelect;
        private int m_Otbor;
        private int m_bUseRefNastr;
        private string m_CacheID;

        private string m_SqlOrderValue;
        private string m_StrOrderValue;

        private string m_SqlFilterValue;
        private string m_StrFilterValue;
        private string m_StrFilterRepValue;

        private string m_ClientFilter;

        private bool m_fastFindON;
        private bool m_removeUnusedColumns;

        private string m_ModeCode;


        /// <summary>
        /// Backs ModeList. It defaults to the first enum member, DL, until a caller assigns another
        /// value.
        /// </summary>
        private MODELIST m_modeList;

        private string m_tableName;
        private DateTime m_Date;
        private DateTime m_EndDate;
        /// <summary>
        /// Both lists of string arrays start as null and are never created in this class, so
        /// callers must assign a list before adding items.
        /// </summary>
        private List<string[]> m_whereValues;
        private List<string[]> m_values;
        private string m_field;
        private bool m_isGrp = false;

        private bool m_isTree;
        private string m_codeField;
        private string m_codeFieldName;

        private string m_bcorr;
        private string m_bkType;

        private string m_clientData;

        private KBK m_kbk;

        private string m_DictionaryFieldList;
        /// <summary>
        /// Dtct returns "3" until a caller overwrites it.
        /// </summary>
        private string m_dtct = "3";

        /// <summary>
        /// These integer corr and account pairs sit beside the string pairs prefixed s and c below.
        /// The class keeps all three sets independent and converts nothing between them.
        /// </summary>
        private int m_corr1;
        private int m_corr2;
        private int m_account1;
        private int m_account2;

        private string m_scorr1;
        private string m_scorr2;
        private string m_saccount1;
        private string m_saccount2;

        private string m_ccorr1;
        private string m_ccorr2;
        private string m_caccount1;
        private string m_caccount2;

        /// <summary>
        /// Mode starts as the string "0" and SettingsMode as the integer 0; both are exposed
        /// without any checks.
        /// </summary>
        private string m_mode = "0";

        private string m_cNumBo;

        private string m_sumkind;

        private bool m_isPp;
        private bool m_isDraft;
        /// <summary>
        /// The explicit 0 matches the default value an int field would get anyway.
        /// </summary>
        private int m_settingsMode = 0;

        private string m_sBKvalues;

        private bool m_refreshDo;

        public string RelKey
        {
            get { return m_relKey; }
            set { m_relKey = value; }
        }
        public string RelUp
        {
            get { return m_relUp; }
            set { m_relUp = value; }
        }
        public string ColumnTree
        {
            get { return m_columnTree; }
            set { m_columnTree = value; }
        }
        /// <summary>
        /// Backing fields for RelKey, RelUp and ColumnTree, declared after their properties. They
        /// have no initializer, so they read null until set.
        /// </summary>
        private string m_relKey;
        private string m_relUp;
        private string m_columnTree;

        public string SBKvalues
        {
            get { return m_sBKvalues; }
            set { m_sBKvalues = value; }
        }
        public string GateLink 
        {
            get { return m_gateLink; }
            set { m_gateLink = value; }                    
        }
        public bool IsPP {
            get { return m_isPp; }
            set { m_isPp = value; }
        }
        public bool IsDraft
        {
            get { return m_isDraft; }
            set { m_isDraft = value; }
        }
        public int SettingsMode
        {
            get { return m_settingsMode; }
            set { m_settingsMode = value; }
        }
        public string Caccount1
        {
            get { return m_caccount1; }
            set { m_caccount1 = value; }
        }

        public string Caccount2
        {
            get { return m_caccount2; }
            set { m_caccount2 = value; }
        }

        public string Ccorr1
        {
            get { return m_ccorr1; }
            set { m_ccorr1 = value; }
        }

        public string Ccorr2
        {
            get { return m_ccorr2; }
            set { m_ccorr2 = value; }
        }

        public string sAccount1
        {
            get { return m_saccount1; }
            set { m_saccount1 = value; }
        }

        public string sAccount2
        {
            get { return m_saccount2; }
            set { m_saccount2 = value; }
        }

        public string sCorr1
        {
            get { return m_scorr1; }
            set { m_scorr1 = value; }
        }

        public string sCorr2
        {
            get { return m_scorr2; }
            set { m_scorr2 = value; }
        }

        public string AddKBKAny
        {
            get { return m_addKBKAny; }
            set { m_addKBKAny = value; }
        }

        public string CNumBO
        {
            get { return m_cNumBo; }
            set { m_cNumBo = value; }
        }

        public string Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public string Dtct
        {
            get { return m_dtct; }
            set { m_dtct = value; }
        }

        public string Sumkind
        {
            get { return m_sumkind; }
            set { m_sumkind = value; }
        }

        public string DictionaryFieldList
        {
            get { return m_DictionaryFieldList; }
            set { m_DictionaryFieldList = value; }
        }

        public string OpenCode
        {
            get { return m_openCode; }
            set { m_openCode = value; }
        }

        public string CloseCode
        {
            get { return m_closeCode; }
            set { m_closeCode = value; }
        }

        public string CloseCodeUnique
        {
            get { return m_closeCodeUnique; }
            set { m_closeCodeUnique = value; }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public KBK KBK
        {
            get { return m_kbk; }
            set { m_kbk = value; }
        }

        public string Bcorr
        {
            get { return m_bcorr; }
            set { m_bcorr = value; }
        }

        public string BkType
        {
            get { return m_bkType; }
            set { m_bkType = value; }
        }

        public string ClientData
        {
            get { return m_clientData; }
            set { m_clientData = value; }
        }

        public string CodeField
        {
            get { return m_codeField; }
            set { m_codeField = value; }
        }
        public string CodeFieldName
        {
            get { return m_codeFieldName; }
            set { m_codeFieldName = value; }
        }

        public int Corr1
        {
            get { return m_corr1; }
            set { m_corr1 = value; }
        }

        public int Corr2
        {
            get { return m_corr2; }
            set { m_corr2 = value; }
        }

        public int Account1
        {
            get { return m_account1; }
            set { m_account1 = value; }
        }

        public int Account2
        {
            get { return m_account2; }
            set { m_account2 = value; }
        }

        /// <summary>
        /// Date and EndDate are set independently. Nothing here checks that EndDate is not earlier
        /// than Date.
        /// </summary>
        public DateTime Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        public DateTime EndDate
        {
            get { return m_EndDate; }
            set { m_EndDate = value; }
        }

        public string ModeCode
        {
            get { return m_ModeCode; }
            set { m_ModeCode = value; }
        }

        /// <summary>
        /// The getter returns the stored list itself, not a copy, so items added through it change
        /// the parameters held by this instance.
        /// </summary>
        public List<string[]> WhereValues
        {
            get { return m_whereValues; }
            set { m_whereValues = value; }
        }

        public string TableName
        {
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        public List<string[]> Values
        {
            get { return m_values; }
            set { m_values = value; }
        }

        public string Field
        {
            get { return m_field; }
            set { m_field = value; }
        }

        public bool IsGrp
        {
            get { return m_isGrp; }
            set { m_isGrp = value; }
        }

        public string ObjectCode
        {
            get { return m_ObjectCode; }
            set { m_ObjectCode = value; }
        }

        public string CallerCode
        {
            get { return m_CallerCode; }
            set { m_CallerCode = value; }
        }

        public string LinkVar
        {
            get { return m_LinkVar; }
            set { m_LinkVar = value; }
        }
        public string PLinkVar
        {
            get { return m_PLinkVar; }
            set { m_PLinkVar = value; }
        }

        public string ParamNames
        {
            get { return m_ParamNames; }
            set { m_ParamNames = value; }
        }

        public string ParamValues
        {
            get { return m_ParamValues; }
            set { m_ParamValues = value; }
        }

        public string Links
        {
            get { return m_Links; }
            set { m_Links = value; }
        }

        public string SearchText
        {
            get { return m_SearchText; }
            set { m_SearchText = value; }
        }

        public string FilterText
        {
            get { return m_FilterText; }
            set { m_FilterText = value; }
        }

        /// <summary>
        /// User is an int that reads 0 until it is assigned.
        /// </summary>
        public int User
        {
            get { return m_User; }
            set { m_User = value; }
        }

        #region Поля грида
        public string PropCode
        {
            get { return m_PropCode; }
            set { m_PropCode = value; }
        }
        public string GridTableVar
        {
            get { return m_GridTableVar; }
            set { m_GridTableVar = value; }
        }
        public string GridAlias
        {
            get { return m_GridAlias; }
            set { m_GridAlias = value; }
        }
        public string GridColumns
        {
            get { return m_GridColumns; }
            set { m_GridColumns = value; }
        }
        public string GridFilterColumns
        {
            get { return m_GridFilterColumns; }
            set { m_GridFilterColumns = value; }
        }
        public string GridFilterValues
        {
            get { return m_GridFilterValues; }
            set { m_GridFilterValues = value; }
        }

        #endregion

        public DataSet DocumentData
        {
            get { return m_DocumentData; }
            set { m_DocumentData = value; }
        }

        public int Otbor
        {
            get { return m_Otbor; }
            set { m_Otbor = value; }
        }

        /// <summary>
        /// CacheID forms the WBCache key used by Save and Get, so two instances with the same
        /// CacheID share one key.
        /// </summary>
        public string CacheID
        {
            get { return m_CacheID; }
            set { m_CacheID = value; }
        }

        public string SqlOrderValue
        {
            get { return m_SqlOrderValue; }
            set { m_SqlOrderValue = value; }
        }
        /// <summary>
        /// Параметры фильтра для построения SQL-запроса (сокращенный вид)
        /// </summary>
        public string SqlFilterValue
        {
            get { return m_SqlFilterValue; }
            set { m_SqlFilterValue = value; }
        }

        public string ClientFilter
        {
            get { return m_ClientFilter; }
            set { m_ClientFilter = value; }
        }

        /// <summary>
        /// Переключатель режима быстрого поиска
        /// </summary>
        public bool FastFindON
        {
            get { return m_fastFindON; }
            set { m_fastFindON = value; }
        }

        public string StrOrderValue
        {
            get { return m_StrOrderValue; }
            set { m_StrOrderValue = value; }
        }
        /// <summary>
        /// Параметры фильтра для построения SQL-запроса (полный вид)
        /// </summary>
        public string StrFilterValue
        {
            get { return m_StrFilterValue; }
            set { m_StrFilterValue = value; }
        }

        /// <summary>
        /// Параметры фильтра для построения SQL-запроса (полный вид с префиксом) для отчётов
        /// Определяется как _OBJ_TYPE=18; _OBJ_SUB_TYPE=44; _TAG_SELECT=1 для КВО,...
        /// </summary>
        public string StrFilterRepValue
        {
            get { return m_StrFilterRepValue; }
            set { m_StrFilterRepValue = value; }
        }

        /// <summary>
        /// Необходимо ли вырезать неиспользуемые колонки в дочернем вызываемом справочнике
        /// </summary>
        public bool RemoveUnusedColumns
        {
            get { return m_removeUnusedColumns; }
            set { m_removeUnusedColumns = value; }
        }

        public int BUseRefNastr
        {
            get { return m_bUseRefNastr; }
            set { m_bUseRefNastr = value; }
        }

        public bool MultiSelect
        {
            get { return m_MultiSelect; }
            set { m_MultiSelect = value; }
        }

        public MODELIST ModeList
        {
            get { return m_modeList; }
            set { m_modeList = value; }
        }

        /// <summary>
        /// Тип справочника
        /// </summary>
        public string DictionaryType
        {
            // Looks the schema up on every access. Each use of DictionaryType, Caching or
            // CacheForAllUsers queries it again for the current ObjectCode, so ObjectCode must be
            // set first.
            get
            {
                return FormSchema.GetDocumentListSchema(ObjectCode).Property("DOCUMENT_TYPE");
            }
        }

        public bool Caching
        {
            get
            {
                try
                {
                    // Caching is on when bit 0x0010 of the type is clear. For example, "16" gives
                    // 16 & 16 = 16, so the result is false, while "32" gives 0, so it is true. A
                    // null type converts to 0 and caches; a non-numeric type throws and is caught
                    // as false.
                    return (Convert.ToInt32(DictionaryType) & 0x0010) != 0x0010;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Decides whether a cache entry may be shared between users. It is false only when caching
        /// is on and bit 0x0020 is set.
        /// </summary>
        public bool CacheForAllUsers
        {
            get
            {
                int type;
                try
                {
                    // The type is parsed here and again inside Caching. An unparsable value
                    // returns true before Caching is consulted.
                    type = Convert.ToInt32(DictionaryType);
                }
                catch (Exception)
                {
                    // предполагается очень редкая ситуация, когда поле параметров ТипИС не задано
                    return true;
                }

                // When caching is off, the answer is true regardless of bit 0x0020. For example,
                // "48" (0x30) has 0x0010 set, so Caching is false and this returns true.
                if (!Caching)
                {
                    return true;
                }

                // Example: "32" (0x20) leaves 0x0010 clear, so Caching is true, and the 0x0020 bit
                // makes this false. A type of "0" returns true.
                if ((type & 0x0020) == 0x0020)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        public ListParameters()
        {

        }

        /// <summary>
        /// Writes this instance to WBCache in INPROC_FILES mode, under "ListParameters_" followed
        /// by CacheID, unless IsSaved is already true. The key format must stay identical in Get
        /// and the static Save.
        /// </summary>
        public void Save()
        {
            if (IsSaved)
                return;
            string f = string.Format("ListParameters_{0}", CacheID);
            WBCache.Set(this, f, WBCache.MODE.INPROC_FILES);
        }

        /// <summary>
        /// Works like the instance Save, with the same key and mode. lp must not be null, because
        /// its IsSaved is read first.
        /// </summary>
        public static void Save(ListParameters lp)
        {
            if (lp.IsSaved)
                return;
            WBCache.Set(lp, string.Format("ListParameters_{0}", lp.CacheID), WBCache.MODE.INPROC_FILES);
        }

        public static ListParameters Get(string cacheID)
        {
            // The as cast yields null when the cached value is not a ListParameters, so callers
            // need a null check before using the result.
            return WBCache.Get(string.Format("ListParameters_{0}", cacheID),
                               WBCache.MODE.INPROC_FILES) as ListParameters;
        }

        #region перечисление Типов

        /// <summary>
        /// Stored in m_modeList and exposed through ModeList; no code in this class branches on it.
        /// </summary>
        public enum MODELIST
        {
            DL,
            DICT,
            BO,
            KBK,
            REP,
            LDT,
            PRIMARY,
            LDICTT //локальный справочник из шаблона листов дел
        }

        #endregion
    }

    /// <summary>
    /// Serializable holder for twelve independent code strings, carried by ListParameters.KBK. It
    /// has no logic, and every field starts as null.
    /// </summary>
    [Serializable]
    public class KBK
    {
        private string m_dep;
        private string m_div;
        private string m_tgt;
        private string m_exp;
        private string m_item;
        private string m_addBk;
        private string m_lcl;
        private string m_svc;
        private string m_src;
        private string m_prp;
        private string m_prg;
        private string m_inc;

        public string Dep
        {
            get { return m_dep; }
            set { m_dep = value; }
        }

        public string Div
        {
            get { return m_div; }
            set { m_div = value; }
        }

        public string Tgt
        {
            get { return m_tgt; }
            set { m_tgt = value; }
        }

        public string Exp
        {
            get { return m_exp; }
            set { m_exp = value; }
        }

        public string Item
        {
            get { return m_item; }
            set { m_item = value; }
        }

        public string AddBK
        {
            get { return m_addBk; }
            set { m_addBk = value; }
        }

        public string Lcl
        {
            get { return m_lcl; }
            set { m_lcl = value; }
        }

        public string Svc
        {
            get { return m_svc; }
            set { m_svc = value; }
        }

        public string Prp
        {
            get { return m_prp; }
            set { m_prp = value; }
        }

        public string Prg
        {
            get { return m_prg; }
            set { m_prg = value; }
        }

        public string Inc
        {
            get { return m_inc; }
            set { m_inc = value; }
        }

        public string Src
        {
            get { return m_src; }
            set { m_src = value; }
        }
    }
}
