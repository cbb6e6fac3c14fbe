/*
 * Holds the state of one dictionary selection dialog: the dictionary code, the mode, filter and
 * sort settings, and groups of caller-specific input values for each mode. Instances are
 * [Serializable] and are shared through WBCache under "DA_"+DictionaryCode and "DP_"+RN, and
 * Current reads them back by dictionary code. Several getters derive their values. OpenCode,
 * CloseCode and the caching flags come from a FormSchema that is loaded lazily and then kept.
 * SortSettings and GridSettings are read on first use from per-user files. IsMultiSelect depends
 * on Mode and a few mode flags. ConnString should be set, for example by CorrectConnString, before
 * Schema is first read, because the schema is not reloaded afterwards.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Allabex.Core.Utils;

namespace WebBudget
{
    /// <summary>
    /// Структура, содержаа в себе данные о диалоге
    /// </summary>
    [Serializable]
    public class DictionaryParametrs
    {
        bool m_ctrlMode;
        string m_filterSettings;
        /// <summary>
        /// This value forms the second cache key ("DP_"+RN) written by the instance Save.
        /// </summary>
        string m_rn;
        string m_title;

        /// <summary>
        /// The field starts as MODE.UNKNOWN, the zero value, until a caller assigns a mode.
        /// </summary>
        MODE m_mode;
        /// <summary>
        /// The Schema getter fills this on first read and keeps it, so later changes to
        /// DictionaryCode or ConnString have no effect until Schema is assigned again.
        /// </summary>
        FormSchema m_formSchema;
        /// <summary>
        /// The dictionary code keys the "DA_" cache entry, the schema lookup and the names of the
        /// sort and grid settings files.
        /// </summary>
        string m_dictionaryCode;
        string m_openCode;
        string m_closeCode;
        /// <summary>
        /// There is no setter; only the GridSettings getter fills this field, from a file.
        /// </summary>
        string m_gridSettings;
		/// <summary>
		/// Null means the value has not been loaded yet; the SortSettings getter then reads it from
		/// the user's file.
		/// </summary>
		string m_sortSettings;//настройки сортировки
        string m_sqlSortString;
		/// <summary>
		/// The ControlValue setter stores this with its single quotes already doubled.
		/// </summary>
		string m_controlValue;//значение для подчеркивания (то которое в контроле)
        string m_clientFilter;
        string m_serverFilter;
        string m_sqlFilterString;
        string m_callerCode;
        string m_dictionaryColumnList;

        string m_dictionaryFieldList;

        string m_selectedLinks;
        /// <summary>
        /// The table is a field, so it is serialized with the object whenever the instance is
        /// serialized.
        /// </summary>
        DataTable m_selectedLinksTable;

        /// <summary>
        /// The raw stored value; the bUseRefNastr getter substitutes "0" when it is empty.
        /// </summary>
        string m_bUseRefNastr;
        string m_query; 
        /// <summary>
        /// When non-null, this selects the FormSchema.GetSchema overload that takes a connection
        /// string.
        /// </summary>
        string m_connString;
        string m_own;

        string m_columnForOtborInfo;

        bool   m_noCheck;
        /// <summary>
        /// The raw stored value; the VarLink getter substitutes the text "NULL" when it is empty.
        /// </summary>
        string m_VarLink;

        /// <summary>
        /// Starts as STATUS.UNKNOWN, the zero value.
        /// </summary>
        STATUS m_status;

        string m_paramKey;
        string m_paramNames;
        string m_paramValues;
        string m_paramRelations;
        // ----------------------------

        // ---- acсstates ----
        string m_inAccStateLink;
        string m_inAccStateBOLink;
        // -------------------

        // ---- GetDictBK ----
        bool   m_isCallerGetDictBK;
        string m_inDictBKdate;
        string m_inDictBKperiod;
        string m_inDictBKaccount;
        string m_inDictBKcorr;
        // -------------------

        string m_callerRN;

        // sys values select
        string m_inBOselect_values;

        // ---- KBK select ---
        string m_InKBKselect_docLinkValue;
        string m_InKBKselect_docData;
        string m_InKBKselect_dtct;
        string m_InKBKselect_bkType;
        string m_InKBKselect_currBKvalue;
        string m_InKBKselect_corrValue;
        string m_InKBKselect_accountValue;
        string m_InKBKselect_bcorrValue;
        string m_InKBKselect_dateValue;
        string m_InKBKselect_cDictFields;
        string m_InKBKselect_cColFields;
        string m_InKBKselect_cCondDelete;
        string m_InKBKselect_currCellValue;
        string m_InKBKselect_cellNameForCurrValue;
        string m_InKBKselect_addKBKAny;
        string m_InKBKselect_gridLinkName;
        string m_InKBKselect_gridLinkValue;
        string m_InKBKselect_initFormProg;
        string m_InKBKselect_currFullBKvalue;
        string m_InKBKselect_Postfix;
        string m_InKBKselect_useSums;
        bool   m_InKBKselect_byRelBK;
        bool   m_InKBKselect_useGrid;
        string m_InKBKselect_action;
        DocumentModel m_InKBKselect_docModel;
        // ---- -------- ----

        // doc filter
        bool   m_isCallerDocFilter;
        bool   m_inDocFilterIsMulty;
        string m_inDocFilterAlias;
        string m_inDocFilterCondition;
        string m_inDocFilterParamNames;
        string m_inDocFilterParamRelations;
        string m_inDocFilterParamValues;
        string m_inDocFilterSysLinks;
        string m_inDocFilterSysLinksValues;
        // end doc filter

        // sysvalues params
        string m_inSysValues_ParamNames;
        string m_inSysValues_ParamRelations;
        string m_inSysValues_ParamValues;
        string m_inSysValues_CustomQueryMode;
        string m_inSysValues_grAlias;
        string m_inSysValues_grData;
        string m_inSysValues_gridTableVar;
        // end sysvalues params
               
        // LoadSumVed
        string m_inLoadSumVed_ParamNames;
        string m_inLoadSumVed_ParamRelations;
        string m_inLoadSumVed_ParamValues;
        string m_inLoadSumVed_ModeDict;
        // end LoadSumVed

        // MBT
        string m_InMBT_DocLinkValue;
        string m_InMBT_ParamNames;
        string m_InMBT_ParamValues;
        string m_InMBT_ParamRels;
        string m_InMBT_BK;
        // end MBT

        // InServiceModuleExt
        string m_InServiceModuleExt_linksList;
        string m_InServiceModuleExt_tableList;
        string m_InServiceModuleExt_dictMask;
        string m_InServiceModuleExt_closeCodeList;
        // end InServiceModuleExt

        // InServiceModule
        string m_InServiceModule_ModeCode;
        // end InServiceModule

        // InUsRefers params
        string m_InUsRefers_CodeObj;
        string m_InUsRefers_CodeNastr;
        string m_InUsRefers_UID;
        bool   m_InUsRefers_IsMulti;
        // end

        // InExistingData
        string m_InExistingData_rnBindDSDict;

        public string InAccStateLink
        {
            get { return m_inAccStateLink; }
            set { m_inAccStateLink = value; }
        }

        public string InAccStateBOLink
        {
            get { return m_inAccStateBOLink; }
            set { m_inAccStateBOLink = value; }
        }

        public bool IsCallerGetDictBK
        {
            get { return m_isCallerGetDictBK; }
            set { m_isCallerGetDictBK = value; }
        }

        public string InDictBKdate
        {
            get { return m_inDictBKdate; }
            set { m_inDictBKdate = value; }
        }

        public string InDictBKperiod
        {
            get { return m_inDictBKperiod; }
            set { m_inDictBKperiod = value; }
        }

        public string InDictBKaccount
        {
            get { return m_inDictBKaccount; }
            set { m_inDictBKaccount = value; }
        }

        public string InDictBKcorr
        {
            get { return m_inDictBKcorr; }
            set { m_inDictBKcorr = value; }
        }

        public string InBOselect_values
        {
            get { return m_inBOselect_values; }
            set { m_inBOselect_values = value; }
        }

        public DocumentModel InKBKselect_docModel
        {
            get { return m_InKBKselect_docModel; }
            set { m_InKBKselect_docModel = value; }
        }

        public string InKBKselect_docLinkValue
        {
            get { return m_InKBKselect_docLinkValue; }
            set { m_InKBKselect_docLinkValue = value; }
        }

        public string InKBKselect_docData
        {
            get { return m_InKBKselect_docData; }
            set { m_InKBKselect_docData = value; }
        }

        public string InKBKselect_currBKvalue
        {
            get { return m_InKBKselect_currBKvalue; }
            set { m_InKBKselect_currBKvalue = value; }
        }

        public string InKBKselect_currFullBKvalue
        {
            get { return m_InKBKselect_currFullBKvalue; }
            set { m_InKBKselect_currFullBKvalue = value; }
        }

        public string InKBKselect_corrValue
        {
            get { return m_InKBKselect_corrValue; }
            set { m_InKBKselect_corrValue = value; }
        }

        public string InKBKselect_accountValue
        {
            get { return m_InKBKselect_accountValue; }
            set { m_InKBKselect_accountValue = value; }
        }

        public string InKBKselect_bcorrValue
        {
            get { return m_InKBKselect_bcorrValue; }
            set { m_InKBKselect_bcorrValue = value; }
        }

        public string InKBKselect_dateValue
        {
            get { return m_InKBKselect_dateValue; }
            set { m_InKBKselect_dateValue = value; }
        }

        public string InKBKselect_cDictFields
        {
            get { return m_InKBKselect_cDictFields; }
            set { m_InKBKselect_cDictFields = value; }
        }

        public string InKBKselect_cColFields
        {
            get { return m_InKBKselect_cColFields; }
            set { m_InKBKselect_cColFields = value; }
        }

        public string InKBKselect_cCondDelete
        {
            get { return m_InKBKselect_cCondDelete; }
            set { m_InKBKselect_cCondDelete = value; }
        }

        public string InKBKselect_currCellValue
        {
            get { return m_InKBKselect_currCellValue; }
            set { m_InKBKselect_currCellValue = value; }
        }

        public string InKBKselect_cellNameForCurrValue
        {
            get { return m_InKBKselect_cellNameForCurrValue; }
            set { m_InKBKselect_cellNameForCurrValue = value; }
        }

        public string InKBKselect_addKBKAny
        {
            get { return m_InKBKselect_addKBKAny; }
            set { m_InKBKselect_addKBKAny = value; }
        }

        public string InKBKselect_gridLinkName
        {
            get { return m_InKBKselect_gridLinkName; }
            set { m_InKBKselect_gridLinkName = value; }
        }

        public string InKBKselect_gridLinkValue
        {
            get { return m_InKBKselect_gridLinkValue; }
            set { m_InKBKselect_gridLinkValue = value; }
        }

        public string InKBKselect_initFormProg
        {
            get { return m_InKBKselect_initFormProg; }
            set { m_InKBKselect_initFormProg = value; }
        }

        public string InKBKselect_dtct
        {
            get { return m_InKBKselect_dtct; }
            set { m_InKBKselect_dtct = value; }
        }

        public string InKBKselect_bkType
        {
            get { return m_InKBKselect_bkType; }
            set { m_InKBKselect_bkType = value; }
        }

        public string InKBKselect_Postfix
        {
            get { return m_InKBKselect_Postfix; }
            set { m_InKBKselect_Postfix = value; }
        }

        /// <summary>
        /// This is an auto-property with compiler-generated storage, unlike the explicitly backed
        /// properties around it.
        /// </summary>
        public string InKBKselect_cDictSums { get; set; }

        public string InKBKselect_cColSums { get; set; }

        public string InKBKselect_useSums
        {
            get { return m_InKBKselect_useSums; }
            set { m_InKBKselect_useSums = value; }
        }

        public bool InKBKselect_byRelBK
        {
            get { return m_InKBKselect_byRelBK; }
            set { m_InKBKselect_byRelBK = value; }
        }
        
        public bool InKBKselect_useGrid
        {
            get { return m_InKBKselect_useGrid; }
            set { m_InKBKselect_useGrid = value; }
        }

        public string InKBKselect_action
        {
            get { return m_InKBKselect_action; }
            set { m_InKBKselect_action = value; }
        }

        public bool IsCallerDocFilter
        {
            get { return m_isCallerDocFilter; }
            set { m_isCallerDocFilter = value;  }
        }

        public bool InDocFilterIsMulty
        {
            get { return m_inDocFilterIsMulty; }
            set { m_inDocFilterIsMulty = value; }
        }

        public string InDocFilterAlias
        {
            get { return m_inDocFilterAlias; }
            set { m_inDocFilterAlias = value; }
        }

        public string InDocFilterCondition
        {
            get { return m_inDocFilterCondition; }
            set { m_inDocFilterCondition = value; }
        }

        public string InDocFilterParamNames
        {
            get { return m_inDocFilterParamNames; }
            set { m_inDocFilterParamNames = value; }
        }

        public string InDocFilterParamRelations
        {
            get { return m_inDocFilterParamRelations; }
            set { m_inDocFilterParamRelations = value; }
        }

        public string InDocFilterParamValues
        {
            get { return m_inDocFilterParamValues; }
            set { m_inDocFilterParamValues = value; }
        }

        public string InDocFilterSysLinks
        {
            get { return m_inDocFilterSysLinks; }
            set { m_inDocFilterSysLinks = value; }
        }

        public string InDocFilterSysLinksValues
        {
            get { return m_inDocFilterSysLinksValues; }
            set { m_inDocFilterSysLinksValues = value; }
        }


        public string InSysValues_grAlias
        {
            get { return m_inSysValues_grAlias; }
            set { m_inSysValues_grAlias = value; }
        }

        public string InSysValues_grData
        {
            get { return m_inSysValues_grData; }
            set { m_inSysValues_grData = value; }
        }

        public string InSysValues_gridTableVar
        {
            get { return m_inSysValues_gridTableVar; }
            set { m_inSysValues_gridTableVar = value; }
        }
        // end sysvalues params

        // sysvalues params
        public string InSysValues_ParamNames
        {
            get { return m_inSysValues_ParamNames; }
            set { m_inSysValues_ParamNames = value; }
        }

        public string InSysValues_ParamRelations
        {
            get { return m_inSysValues_ParamRelations; }
            set { m_inSysValues_ParamRelations = value; }
        }

        public string InSysValues_ParamValues
        {
            get { return m_inSysValues_ParamValues; }
            set { m_inSysValues_ParamValues = value; }
        }

        public string InSysValues_CustomQueryMode
        {
            get { return m_inSysValues_CustomQueryMode; }
            set { m_inSysValues_CustomQueryMode = value; }
        }
        // end sysvalues params


        // LoadSumVed
        public string InLoadSumVed_ParamNames
        {
            get { return m_inLoadSumVed_ParamNames; }
            set { m_inLoadSumVed_ParamNames = value; }
        }

        public string InLoadSumVed_ParamRelations
        {
            get { return m_inLoadSumVed_ParamRelations; }
            set { m_inLoadSumVed_ParamRelations = value; }
        }

        public string InLoadSumVed_ParamValues
        {
            get { return m_inLoadSumVed_ParamValues; }
            set { m_inLoadSumVed_ParamValues = value; }
        }

        public string InLoadSumVed_ModeDict
        {
            get { return m_inLoadSumVed_ModeDict; }
            set { m_inLoadSumVed_ModeDict = value; }
        }
        // end LoadSumVed

        // MBT
        public string InMBT_DocLinkValue
        {
            get { return m_InMBT_DocLinkValue; }
            set { m_InMBT_DocLinkValue = value; }
        }

        public string InMBT_ParamNames
        {
            get { return m_InMBT_ParamNames; }
            set { m_InMBT_ParamNames = value; }
        }

        public string InMBT_ParamValues
        {
            get { return m_InMBT_ParamValues; }
            set { m_InMBT_ParamValues = value; }
        }

        public string InMBT_ParamRels
        {
            get { return m_InMBT_ParamRels; }
            set { m_InMBT_ParamRels = value; }
        }

        public string InMBT_BK
        {
            get { return m_InMBT_BK; }
            set { m_InMBT_BK = value; }
        }
        // end MBT

        public string InServiceModuleExt_linksList
        {
            get { return m_InServiceModuleExt_linksList; }
            set { m_InServiceModuleExt_linksList = value; }
        }

        public string InServiceModuleExt_tableList
        {
            get { return m_InServiceModuleExt_tableList; }
            set { m_InServiceModuleExt_tableList = value;  }
        }

        public string InServiceModuleExt_dictMask
        {
            get { return m_InServiceModuleExt_dictMask; }
            set { m_InServiceModuleExt_dictMask = value; }
        }

        public string InServiceModuleExt_closeCodeList
        {
            get { return m_InServiceModuleExt_closeCodeList; }
            set { m_InServiceModuleExt_closeCodeList = value; }
        }
        // end InServiceModuleExt

        // InServiceModule
        public string InServiceModule_ModeCode
        {
            get { return m_InServiceModule_ModeCode; }
            set { m_InServiceModule_ModeCode = value; }
        }
        // end InServiceModule

        // InUsRefers params
        public string InUsRefers_CodeObj
        {
            get { return m_InUsRefers_CodeObj; }
            set { m_InUsRefers_CodeObj = value; }
        }

        public string InUsRefers_CodeNastr
        {
            get { return m_InUsRefers_CodeNastr; }
            set { m_InUsRefers_CodeNastr = value; }
        }

        public string InUsRefers_UID
        {
            get { return m_InUsRefers_UID; }
            set { m_InUsRefers_UID = value; }
        }

        public bool InUsRefers_IsMulti
        {
            get { return m_InUsRefers_IsMulti; }
            set { m_InUsRefers_IsMulti = value; }
        }
        // end

        // InExistingData
        public string InExistingData_rnBindDSDict
        {
            get { return m_InExistingData_rnBindDSDict; }
            set { m_InExistingData_rnBindDSDict = value; }
        }

        public string ParamKey
        {
            get { return m_paramKey; }
            set { m_paramKey = value; }
        }
      
        public string ParamNames
        {
            get { return m_paramNames; }
            set { m_paramNames = value; }
        }

        public string ParamValues
        {
            get { return m_paramValues; }
            set { m_paramValues = value; }
        }

        public string ParamRelations
        {
            get { return m_paramRelations; }
            set { m_paramRelations = value; }
        }

        public bool CtrlMode
        {
            get { return m_ctrlMode; }
            set { m_ctrlMode = value; }
        }

        public bool NoCheck
        {
            get { return m_noCheck; }
            set { m_noCheck = value; }
        }

        public string FilterSettings
        {
            get { return m_filterSettings; }
            set { m_filterSettings = value; }
        }

        public string RN
        {
            get { return m_rn; }
            set { m_rn = value; }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }
        /// <summary>
        /// Режим диалога
        /// </summary>
        public MODE Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
        public STATUS Status
        {
            get { return m_status; }
            set { m_status = value; }
        }
        /// <summary>
        /// Returns the enum member's name, so MODE.KBK_SELECT gives "KBK_SELECT".
        /// </summary>
        public string sMode
        {
            get { return m_mode.ToString(); }
        }
        public string OpenCode
        {
            get
            {
                // Reading Schema here can trigger the first schema load. The result is "" when
                // there is no schema or its OPEN_CODE is empty, and there is no setter to override
                // it.
                if (Schema == null || Utils.IsStringEmpty(Schema.SchemaProperties["OPEN_CODE"])) {
                    return "";
                }
                else {
                    return Schema.SchemaProperties["OPEN_CODE"] as string;
                }
            }
        }

        public string CloseCode
        {
            get 
            {
                // An explicitly assigned close code takes priority. Only when it is empty does the
                // getter fall back to the schema's CLOSE_CODE, and then to "".
                if (Utils.IsStringEmpty(m_closeCode))
                {
                    if (Schema == null || Utils.IsStringEmpty(Schema.SchemaProperties["CLOSE_CODE"]))
                    {
                        return "";
                    }
                    else
                    {
                        return Schema.SchemaProperties["CLOSE_CODE"] as string;
                    }
                }
                else
                {
                    return m_closeCode;
                }
            }
            set { m_closeCode = value; }     
        }
        /// <summary>
        /// Код загружаемого справочника
        /// </summary>
        public string DictionaryCode
        {
            get {return m_dictionaryCode;}
            set { m_dictionaryCode = value; }
        }

        public string ControlValue
        {
            get { return m_controlValue; }
            // Each apostrophe is doubled on the way in, as quotes are escaped inside a
            // single-quoted SQL literal, so "O'Neil" is stored and returned as "O''Neil". Null
            // passes through unchanged, and setting an already escaped value doubles the quotes
            // again.
            set { m_controlValue = value == null ? value : value.Replace("'","''"); }
        }

        public string ClientFilter
        {
            get { return m_clientFilter; }
            set { m_clientFilter = value; }
        }

        public string ServerFilter
        {
            get { return m_serverFilter; }
            set { m_serverFilter = value; }
        }

        public string SqlFilterString
        {
            get { return m_sqlFilterString; }
            set { m_sqlFilterString = value; }
        }
        
        public string SqlSortString
        {
            get { return m_sqlSortString; }
            set { m_sqlSortString = value; }
        }

        public string CallerCode
        {
            get { return m_callerCode; }
            set { m_callerCode = value; }
        }

        public string CallerRN
        {
            get { return m_callerRN; }
            set { m_callerRN = value; }
        }

        public bool IsMultiSelect
        {
            // MBT, ACCSTATE, BOEXEC, GROSBUH, OTBORDOC, LOADSUMVED, OTBORLINKS, OTBORREP, OLD_BK,
            // OTBORSV and EXISTINGDATA are always multi-select. FINDDOC, USREFERS and KBK_SELECT
            // are multi-select only when their own flag is set.
            get {
                if (Mode == MODE.MBT) return true;                          // МБТ
                if (Mode == MODE.ACCSTATE) return true;                     // ACCSTATE
                if (Mode == MODE.BOEXEC) return true;                       // BOEXEC
                if (Mode == MODE.GROSBUH) return true;                      // GROSBUH

                if (Mode == MODE.FINDDOC && InDocFilterIsMulty) return true;// FINDDOC
                if (Mode == MODE.USREFERS && InUsRefers_IsMulti) return true; // USREFERS
                if (Mode == MODE.KBK_SELECT && InKBKselect_useGrid) return true; // KBK_SELECT
                if (Mode == MODE.OTBORDOC) return true;                     // OTBORDOC
                if (Mode == MODE.LOADSUMVED) return true;                   // LOADSUMVED

                if (Mode == MODE.OTBORLINKS) return true;                   // OTBORLINKS
                if (Mode == MODE.OTBORREP) return true;                     // OTBORREP
                if (Mode == MODE.OLD_BK) return true;                       // OLD
                if (Mode == MODE.OTBORSV) return true;                      // OTBORSV
                if (Mode == MODE.EXISTINGDATA) return true;                 // EXISTINGDATA
                // IndexOf is a substring search on ",1,3,". A mask of "1" or "3" matches, and so
                // do "1,3" or ",3,". An empty mask matches at index 0, so it counts as
                // multi-select, and a null mask makes IndexOf throw ArgumentNullException.
                if (Mode == MODE.SERVICEMODULEEXT && ",1,3,".IndexOf(InServiceModuleExt_dictMask) != -1) return true; // SERVICEMODULEEXT

                // UNKNOWN, BO_SELECT, SYS_VALUES, BINDDSDICT, SERVICEMODULE and GETUSERLIST always
                // end here as single-select, as do the conditional modes whose flag is off.
                return false;
            }
        }

        public string SelectedLinks
        {
            get { return m_selectedLinks; }
            set { m_selectedLinks = value; }
        }

        public DataTable SelectedLinksTable
        {
            get { return m_selectedLinksTable; }
            set { m_selectedLinksTable = value; }
        }

        public string DictionaryFieldList
        {
            get { return m_dictionaryFieldList; }
            set { m_dictionaryFieldList = value; }
        }

        public string DictionaryColumnList
        {
            get { return m_dictionaryColumnList; }
            set { m_dictionaryColumnList = value; }
        }

        public string Query
        {
            get { return m_query; }
            set { m_query = value; }
        }

        public string ConnString
        {
            get { return m_connString; }
            set { m_connString = value; }
        }

        public string Own
        {
            get { return m_own; }
            set { m_own = value; }
        }

        public string VarLink
        {
            get
            {
                // Setting null or "" still reads back as the text "NULL", because the setter
                // stores the raw value and the getter supplies the substitute.
                if (!Utils.IsStringEmpty(m_VarLink))
                    return m_VarLink;
                else
                    return "NULL";
            }
            set
            {
                m_VarLink = value;
            }
        }

        public string bUseRefNastr
        {
            get
            {
                // An empty stored value reads back as "0"; any other value is returned unchanged.
                if (!Utils.IsStringEmpty(m_bUseRefNastr))
                    return m_bUseRefNastr;
                else
                    return "0";
            }
            set
            {
                m_bUseRefNastr = value;
            }
        }

        public string ColumnForOtborInfo
        {
            get { return m_columnForOtborInfo; }
            set { m_columnForOtborInfo = value; }
        }

        /// <summary>
        /// Получить текущие обработаные данные
        /// </summary>
        /// <param name="dictionarycode">Код выбора</param>
        /// <returns>Параметры обработанные парсером</returns>
        public static DictionaryParametrs Current(string dictionarycode)
        {
            // Returns null when nothing is cached under "DA_"+code or when the cached object is
            // not a DictionaryParametrs.
            return WBCache.Get("DA_" + dictionarycode) as DictionaryParametrs;
        }

        /// <summary>
        /// Сохранить обработанные данные
        /// </summary>
        /// <param name="dictionaryParametrs">Параметры обработанные парсером</param>
        public static void Save(DictionaryParametrs dictionaryParametrs)
        {
            // Unlike the instance Save, this writes only the "DA_" key and not the "DP_"+RN key.
            WBCache.Set(dictionaryParametrs, "DA_" + dictionaryParametrs.DictionaryCode);
        }

        public void Save()
        {
            // The same object is stored under two keys, so it can be found by dictionary code
            // through Current or by RN. With a null RN the second key is just "DP_".
            WBCache.Set(this, "DA_" + DictionaryCode);
            WBCache.Set(this, "DP_" + RN);
        }

        public void CorrectConnString(string corrMap)
        {
            var maps = WBCache.Get("Map") as Maps;
            // A null corrMap, or no "Map" entry in the cache, falls back to the current user's
            // connection string. Otherwise corrMap is parsed as an int to pick a map entry, so
            // text that is not numeric throws FormatException. Call this before Schema is first
            // read.
            ConnString = corrMap == null || maps == null ? UserID.Current.ConnectionString : maps.ConnectionString(System.Convert.ToInt32(corrMap));
        }

        public FormSchema Schema
        {
            get
            {
                // The schema is loaded only while m_formSchema is null. Assigning null through the
                // setter forces a reload on the next read, which again uses the connection-string
                // overload if ConnString is set.
                if (this.m_connString != null)
                    m_formSchema = m_formSchema == null ? FormSchema.GetSchema(DictionaryCode, m_connString) : m_formSchema;
                else
                    m_formSchema = m_formSchema == null ? FormSchema.GetSchema(DictionaryCode) : m_formSchema;
                return m_formSchema;
            }
            set
            {
                m_formSchema = value;
            }
        }
        public string DictionaryType
        {
            // The type comes from the schema's DOCUMENT_TYPE property. The "as" cast gives null
            // when that property is not a string.
            get { return Schema.SchemaProperties["DOCUMENT_TYPE"] as string; }
        }

        public bool Caching
        {
            get
            {
                // Caching is on when bit 16 is clear: "48" gives 48&16=16, so false, and "32"
                // gives true. Convert.ToInt32 turns a null string into 0, so a null type means
                // caching is on. Any exception, such as FormatException on text that is not
                // numeric, is caught and turns caching off.
                try { return (System.Convert.ToInt32(DictionaryType) & 16) != 16; }
                catch (Exception) { return false; }
            }
        }

        public bool CacheForAllUsers
        {
            get
            {
                int res;
                // A type that cannot be parsed makes the cache shared by all users.
                try { res = System.Convert.ToInt32(DictionaryType); }
                catch (Exception) { return true; }

                // When caching is off, the result is still true, so this flag matters only for
                // dictionaries that do cache.
                if (!Caching) return true;
                // Bit 32 marks a per-user cache. For example, "32" passes the Caching check and
                // 32&32=32 gives false, while "0" gives true.
                if ((res & 32) == 32) return false;
                return true;
            }
        }

        public string SortSettings
        {
            get
            {
                // Once a non-null value is held, no file is read. If the file read returns null,
                // the file is read again on the next access.
                if (m_sortSettings != null)
                {
                    return m_sortSettings;
                }
                // The file name combines the mapped CACHES/LAYOUTS/DICTIONARY folder, the current
                // user name and the dictionary code, so each user has one file per dictionary.
                string FileName = string.Format("{0}/sort_{1}_{2}",
                    PathProvider.Current.MapCommonPhisical("CACHES/LAYOUTS/DICTIONARY"),
                    UserID.Current.Name, DictionaryCode);
                m_sortSettings = Utils.GetTextFromFile(FileName);
                return (m_sortSettings);
            }
            set
            {
                m_sortSettings = value;
                string FileName = string.Format("{0}/sort_{1}_{2}",
                   PathProvider.Current.MapCommonPhisical("CACHES/LAYOUTS/DICTIONARY"),
                   UserID.Current.Name, DictionaryCode);
                // Setting null clears only the cached value and leaves the file in place, so the
                // next get reads the old file contents back.
                if (m_sortSettings != null)
                    Utils.SaveTextToFile(FileName, m_sortSettings);
            }
        }

        /// <summary>
        /// Настройки таблицы справочника пользователя (файл рядом с настройками сортировки)
        /// </summary>
        public string GridSettings
        {
            get
            {
                if (m_gridSettings != null)
                {
                    return m_gridSettings;
                }
                // This follows the same per-user naming scheme as SortSettings, with a "grid_"
                // prefix instead of "sort_".
                string FileName = string.Format("{0}/grid_{1}_{2}",
                    PathProvider.Current.MapCommonPhisical("CACHES/LAYOUTS/DICTIONARY"),
                    UserID.Current.Name, DictionaryCode);
                m_gridSettings = Utils.GetTextFromFile(FileName);
                return (m_gridSettings);
            }
        }

        /// <summary>
        /// Определить стартовые линки для многорядного выбора
        /// </summary>
        /// <param name="rn">rn документа</param>
        public void SetStartSelectedLinks(string rn)
        {
            // Both early returns leave m_selectedLinks unchanged from any earlier value.
            if (Utils.IsStringEmpty(rn))
                return;

            if (Utils.IsStringEmpty(m_dictionaryColumnList))
                return;

            // из rn извлекаем аллиас
            var doc = WBCache.Get("document" + rn) as Document;
            if (doc == null) { Logger.Error(string.Format("Ошибка [SetStartSelectedLinks]: Не удалсь извлечь документ из кеша [document{0}]", rn)); return; }
            if (doc.Data == null || doc.Data.Values == null) { Logger.Error(string.Format("Ошибка [SetStartSelectedLinks]: Не удалсь извлечь данные документа [document{0}]", rn)); return; }

            // из m_dictionaryColumnList извлекаем аллиас
            string f = m_dictionaryColumnList.Split(',')[0];
            // The alias is the prefix before the first dot of the first listed column:
            // "T1.CODE,T1.NAME" gives "T1". A column with no dot, such as "CODE,NAME", falls back
            // to InDocFilterAlias.
            string alias = f.Split('.').Length <= 1 ? InDocFilterAlias : f.Split('.')[0];
            // извлекаем значения из строк
            string keyField = doc.Data.PropertyValueFromAlias(alias, "KEY_FIELD");
            DataTable tmp = doc.Data.CurrentTable(alias);
            try
            {
                // The list is reset before the loop and each key is followed by a comma, so keys 5
                // and 7 give "5,7,". If the loop fails, for example on a null table or a missing
                // column, the error is logged and the partial string is kept.
                m_selectedLinks = "";
                foreach (DataRow dr in tmp.Rows)
                    m_selectedLinks += string.Format("{0},", dr[keyField]);
            }
            catch (Exception e) { Logger.Error("Ошибка [SetStartSelectedLinks]: при определении стартовых линков [{0}]", e); }
        }

        /// <summary>
        /// Определить стартовые линки для многорядного выбора МБТ
        /// </summary>
        /// <param name="rn">rn документа</param>
        public void SetStartSelectedLinksMBT(string rn)
        {
            if (Utils.IsStringEmpty(rn))
                return;

            var doc = WBCache.Get("document" + rn) as Document;
            // Unlike SetStartSelectedLinks, a missing document here throws instead of being
            // logged, and doc.Data is not checked before use.
            if (doc == null) throw new Exception(string.Format("Не определен документ из кеша [document{0}]", rn));

            // This uses the fixed table alias "4" and always reads the LINK column, with the same
            // trailing-comma format as SetStartSelectedLinks.
            DataTable tmp = doc.Data.CurrentTable("4");
            try
            {
                m_selectedLinks = "";
                foreach (DataRow dr in tmp.Rows)
                    m_selectedLinks += string.Format("{0},", dr["LINK"]);
            }
            catch (Exception e) { Logger.Error("Ошибка [SetStartSelectedLinksMBT]: при определении стартовых линков [{0}]", e); }
        }

        /// <summary>
        /// Модификация диалога
        /// </summary>
        public enum MODE
        {
            /// <summary>
            /// The members take implicit values from 0 in declaration order, so inserting a member
            /// in the middle renumbers every later member.
            /// </summary>
            UNKNOWN,
            KBK_SELECT,         // КБК
            OLD_BK,
            BO_SELECT,          // Плановые БО
            OTBORDOC,           // Отбор докуменов по фильтру
            OTBORREP,           // Настройка отчетов
            FINDDOC,            // Открыть
            ACCSTATE,
            BOEXEC,             // БО исполнения
            SYS_VALUES,         // Выбор значений из плоских таблиц
            OTBORSV,
            BINDDSDICT,         // Выбор созависимого справочника
            MBT,
            OTBORLINKS,
            SERVICEMODULE,
            SERVICEMODULEEXT,
            GETUSERLIST,        // Получение списка пользователей
            USREFERS,           // Получение справочных элементов пользовательского отбора
            LOADSUMVED,         // Загрузка сводной ведомости
            EXISTINGDATA,       // Заполнение существующей ТЧ из таблицы
            GROSBUH,            // грос-бух
        }

        public enum STATUS
        { 
            /// <summary>
            /// STATUS.UNKNOWN is the zero value, so it is the status of any instance whose Status
            /// was never set.
            /// </summary>
            UNKNOWN,
            REFRESH  //Обновление записи
        }
    }
}
