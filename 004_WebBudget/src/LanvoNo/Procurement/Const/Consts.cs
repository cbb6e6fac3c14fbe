/*
 * Gathers the text the web procurement site exchanges with its SQL Server database: stored
 * procedure and function names, SQL batches with {n} placeholders, object and dictionary codes,
 * result-column aliases and relative file paths. The top-level class holds the general names, and
 * each nested abstract class groups the aliases, codes or procedure names for one kind of document
 * or subject, reached as Consts.OrderObject.X and the like. The {n} markers are .NET composite
 * format items, so a literal brace added to any of these strings would have to be doubled. Every
 * member except E_MaxUerPrice is const, so its value is compiled into each caller and changing it
 * means rebuilding those callers.
 */
namespace LanvoNo.Procurement.Const
{
    /// <summary>
    /// Summary description for Consts.
    /// </summary>
    public class Consts
    {
        /// <summary>
        /// A plain display string with no placeholders, unlike most of the SQL text below.
        /// </summary>
        public const string SiteTitle = "WEB-Торги-JALNOZO";

        /// <summary>
        /// Жесткий код имени настройки, позволяющий разрешить/запретить
        /// высылку на бухгалтерию заявок на дополнения в план
        /// </summary>
        public const string AddRowsInPlan = "GZW_ADD_ROWS_IN_PLAN";

        /// <summary>
        /// Файл, содержащий новости
        /// </summary>
        public const string NewsFile = @"Settings\news.xml";

        /// <summary>
        /// Файл, содержащий начальные новости
        /// </summary>
        public const string NewsStartFile = @"Documents\startNews.xml";
        /// <summary>
        /// Файл, содержащий конечные новости
        /// </summary>
        public const string NewsFinishFile = @"Documents\finishNews.xml";
        /// <summary>
        /// Relative path with backslash separators and no leading separator, like NewsFile, so it
        /// resolves against whatever base folder the caller joins it to.
        /// </summary>
        public const string RegInfoFile = @"Settings\regInfo.xml";
        /// <summary>
        /// A bare upper-case key, not a path or SQL text.
        /// </summary>
        public const string BidSignString = "SIGN_STRING";
        /// <summary>
        /// Ends with a backslash, so a file or folder name can be appended by plain concatenation
        /// without adding a separator.
        /// </summary>
        public const string UserDataDirectory = @"TEMP\new_users\";
        /// <summary>
        /// The only member that is static rather than const, so it is not inlined into callers and
        /// can be reassigned at run time; any change is seen by every reader in the process. One
        /// hundred million is exactly representable as a double.
        /// </summary>
        public static double E_MaxUerPrice = 100000000;

        /// <summary>
        /// The single placeholder is inserted without quotes, so a numeric argument goes in as is
        /// and a text argument must arrive already quoted.
        /// </summary>
        public const string NavigatorQuery = "EXEC navigator_1 {0}";
        /// <summary>
        /// Upper-case column names with no placeholders, listed next to NavigatorQuery.
        /// </summary>
        public const string NavigatorInArmField = "IN_ARM";
        public const string NavigatorObjectCodeField = "OBJ_CODE";
        public const string NavigatorItemCodeField = "CODE";
        /// <summary>
        /// Three fixed gate codes kept verbatim. The guest code also appears as a literal inside
        /// GetGuestReportListQuery, so changing ArmGuestCode alone leaves that query on the old
        /// value.
        /// </summary>
        public const string ArmBuyerCode = "ARM_KS_3045674_219902";
        public const string ArmSellerCode = "ARM_KS_8616001_1937662";
        public const string ArmGuestCode = "ARM_KS_4937204_8002090";
        /// <summary>
        /// Bare procedure names without EXEC or parameters, unlike the ...Query constants further
        /// down, which carry complete batches.
        /// </summary>
        public const string NewsProcedureName = "GZW_SELECT_NEWS";
        public const string NewsExtProcedureName = "GZW_SELECT_NEWS_EXT";
        public const string NewsRssProcedureName = "GZW_SELECT_NEWS_RSS";
        /// <summary>
        /// Begins with a backslash, unlike NewsFile; Path.Combine treats such a second argument as
        /// rooted and returns it unchanged, so joining it to a base folder works only by
        /// concatenation.
        /// </summary>
        public const string XmlNewsRssPath = @"\news\new_rss.xml";
        public const string SetGetStatisticsProcedureName = "GZW_SET_GET_STATISTICS";
        public const string SetGetOrdSettingsProcedureName = "GZW_SET_GET_ORD_SETTINGS";
        public const string SelectLotsResultsProcedureName = "GZW_E_SELECT_LOTS_RESULTS";
        public const string SaveRssSettingsProcedureName = "GZW_SAVE_RSS_SETTINGS";
        //Регистрация
        public const string UserAddProcedureName = "GZW_USER_ADD";
        /// <summary>
        /// A separate add procedure from UserAddProcedureName, with its own matching get procedure
        /// in UserOpGetProcedureName.
        /// </summary>
        public const string UserOpAddProcedureName = "GZW_OP_USER_ADD";
        public const string UserLoginAddProcedureName = "GZW_LOGIN_ADD";
        public const string UserDeleteProcedureName = "GZW_USER_DELETE";
        /// <summary>
        /// Pairs with AuctionLotsGetProcedureName further down: this selects through the GZW_E_
        /// procedure, the other through the GZW_AUCTION_ one.
        /// </summary>
        public const string UserLotsGetProcedureName = "GZW_E_SELECT_USER_LOTS";
        public const string SetGetUserVersionProcedureName = "GZW_SET_GET_USER_VERSION";
        public const string SelectOrderLotsProcedureName = "GZW_SELECT_ORDER_LOTS";
        public const string SelectDocOrderPbProcedureName = "GZW_SELECT_DOC_ORDER_PB";
        public const string SelectDocLotPbProcedureName = "GZW_SELECT_DOC_LOT_PB";
        public const string SelectDocQueryProcedureName = "GZW_SELECT_DOC_QUERY";
        public const string SetGetStatParamsProcedureName = "GZW_SET_GET_STAT_GRAPH_PARAMS";

        public const string AuctionLotsGetProcedureName = "GZW_AUCTION_SELECT_USER_LOTS";
        public const string ChangeDocModeProcedureName = "GZW_CHANGE_DOC_MODE";
        public const string ESetGetTbParamsProcedureName = "GZW_E_SET_GET_TB_PARAMS";

        /// <summary>
        /// Holds the same value as GetUser, so either constant reaches the same procedure.
        /// </summary>
        public const string UserGetProcedureName = "GZW_USER_GET";
        public const string UserOpGetProcedureName = "GZW_OP_USER_GET";
        public const string SelectWebCamInfoProcedureName = "GZW_SELECT_DOC_ORD_CAM";
        /// <summary>
        /// Differs from GetEcpInfoProcedureName only by the E_ segment in the procedure name; the
        /// two are separate procedures.
        /// </summary>
        public const string EGetEcpInfoProcedureName = "GZW_E_GET_ECP_INFO";
        public const string UserRegisterProcedureName = "GZW_USER_REGISTER";
        public const string GetLotHistoryProcedureName = "GZW_E_GET_LOT_HISTORY";
        public const string MsgGetPostProcedureName = "GZW_MSG_GET_POST";
        /// <summary>
        /// Also called by GetImageEcpInfoQuery with fixed arguments for primary image files.
        /// </summary>
        public const string GetEcpInfoProcedureName = "GZW_GET_ECP_INFO";
        public const string GetEventsProcedureName = "GZW_SYS_EVENT_GET";
        public const string GetSelGrOtborProcedureName = "GZW_SELECT_GROUP_OTBOR";
        /// <summary>
        /// Holds a procedure name, like the ...ProcedureName constants around it.
        /// </summary>
        public const string UserLoginAddQuestion = "GZW_QUESTION_ADD";

        /// <summary>
        /// Codes passed to dbo.OBJ_ID. Several of these literals (DOCUMENTS_GZW_LOT,
        /// DOCUMENTS_GZW_ORDER, DOCUMENTS_GZW_BID, DOCUMENTS_GZW_PROTOCOL) are also written out
        /// directly inside the SQL strings below, which do not read these constants.
        /// </summary>
        public const string OrderObjectCode = "DOCUMENTS_GZW_ORDER";
        public const string LotObjectCode = "DOCUMENTS_GZW_LOT";
        public const string BidObjectCode = "DOCUMENTS_GZW_BID";
        public const string ProtocolObjectCode = "DOCUMENTS_GZW_PROTOCOL";
        /// <summary>
        /// These two codes use the GOS_ prefix, not GZW_ like the other document codes.
        /// </summary>
        public const string ContractObjectCode = "DOCUMENTS_GOS_ZAKAZ";
        public const string QueryObjectCode = "DOCUMENTS_GZW_QUERY";
        public const string StateNeedObjectCode = "DOCUMENTS_GOS_NEED";

        /// <summary>
        /// Dictionary codes share the DICTIONARY_ prefix; CorrDictionary, CorrDictionaryGzwPb and
        /// CorrPostGzDictionary are three distinct codes.
        /// </summary>
        public const string OrganizationFormDictionary = "DICTIONARY_PRAVFORM";
        public const string ProcurementMethodDictionary = "DICTIONARY_PLACE_ZAKAZ";
        public const string RateGzDictionary = "DICTIONARY_GZ_PRODUCTION";
        public const string CorrDictionary = "DICTIONARY_CORR";
        public const string CorrDictionaryGzwPb = "DICTIONARY_CORR_GZW_PB";
        public const string CorrPostGzDictionary = "DICTIONARY_CORR_POST_GZ";
        public const string ProdGroupGzDictionary = "DICTIONARY_GZW_PROD_GROUP";

        /// <summary>
        /// Lower case, while OrderObjectCode holds the same words in upper case; the default string
        /// == is ordinal and case-sensitive, so the two compare unequal unless a case-insensitive
        /// comparer is used.
        /// </summary>
        public const string DocOrderCode = "documents_gzw_order";
        /// <summary>
        /// Exactly equal to LotObjectCode.
        /// </summary>
        public const string DocLotCode = "DOCUMENTS_GZW_LOT";
        /// <summary>
        /// Two parts joined by a caret: the always-true 1=1 and a test of [CURRENT_EAUCTION]
        /// against 1. The caret is not SQL syntax, so the text has to be split before either part
        /// is used as a condition.
        /// </summary>
        public const string FilterEAucionParamCode = "1=1^[CURRENT_EAUCTION]=1";
        /// <summary>
        /// A WHERE fragment with leading and trailing spaces so it can be concatenated between
        /// other clauses. It refers to a source aliased C with a [link] column. {0} goes inside IN
        /// (...), so it takes a comma-separated list; an empty list yields IN (), which SQL Server
        /// rejects.
        /// </summary>
        public const string FilterBuyerDictParamCode = " C.link IN (SELECT corr FROM t_corr_dict WHERE corr_dict IN ({0})) AND C.[link] IN (SELECT corr FROM s_corr_tree) ";
        /// <summary>
        /// The second condition of FilterBuyerDictParamCode on its own, with no placeholder.
        /// </summary>
        public const string FilterOrgDictParamCode = " C.link IN (SELECT corr FROM s_corr_tree) ";
        /// <summary>
        /// Same value as UserAddProcedureName, and GetUser two lines down matches
        /// UserGetProcedureName.
        /// </summary>
        public const string AddUserGzwProcedure = "GZW_USER_ADD";
        public const string GetUserCorr = "GZW_USER_GET_CORR";
        public const string GetUser = "GZW_USER_GET";
        /// <summary>
        /// Relative path without a leading backslash, unlike XmlNewsPath and XmlNewsExtPath just
        /// below.
        /// </summary>
        public const string UserFaqDocPath = @"documents\info\userFaq.doc";
        public const string XmlNewsPath = @"\news\news.xml";
        public const string XmlNewsExtPath = @"\news\news_ext.xml";
        /// <summary>
        /// Same column name as CorrespondentData.FullNameField and BidMsgData.CorrNameCode.
        /// </summary>
        public const string UserOrganizationNameField = "CORR_NAME";
        public const string LoginAddGzwSQL = "DECLARE @nUser int EXEC @nUser = g_admin_add_user [{0}], [{1}], 0, 0, 1, 'Пользователь Web-торгов' IF @nUser > 0 BEGIN UPDATE s_users SET [groups] = (SELECT TOP 1 [link] FROM [gate] WHERE [code] = '{2}' AND STAT = 131) \tWHERE [uid] = @nUser EXECUTE g_adm_change_property 'NASTR_WORK_ARM', 'CASE_VALUE', '2#Не показывать АРМ#Только АРМ#Настройка АРМа', @nUser END";
        /// <summary>
        /// {0} sits inside quotes, so it becomes a string literal compared with [value]. An empty
        /// result set means no row has that value for the COLUMN_DICT_POSTGZ_LOG object; duplicates
        /// return one row each.
        /// </summary>
        public const string CheckLoginExistsQuery = "SELECT [link_up] from s_corr_app WHERE [value]='{0}' AND [object]=dbo.obj_id('COLUMN_DICT_POSTGZ_LOG')";
        /// <summary>
        /// Returns one [link] per s_corr row with this INN, so an empty result means none exists
        /// and duplicates give several rows.
        /// </summary>
        public const string CheckInnExistsQuery = "SELECT [link] FROM s_corr WHERE [inn] = '{0}'";
        public const string AddCorrGzwProcedure = "GZW_CORR_ADD";
        public const string SetUserCorrQuery = "EXEC dbo.set_val @cObj = 'NASTR_USER_CORR_LINK', @cProp = 'INT_VALUE', @nUsers = {0}, @value = {1}";
        /// <summary>
        /// Three unquoted arguments to a scalar function, returning a single row with a single
        /// column.
        /// </summary>
        public const string E_Price_ValidQuery = "select dbo.GZW_E_PRICE_VALID({0},{1},{2})";

        /// <summary>
        /// Same shape as E_Price_ValidQuery, three unquoted arguments to dbo.GET_VAL, with a
        /// one-value result.
        /// </summary>
        public const string E_NextPricePeriod = "select dbo.GET_VAL({0},{1},{2})";

        public const string GetNewPrimaryImageProcedureName = "GZW_GET_NEW_PRIMARY_IMAGE_FILE";
        public const string OrdPbClickCountProcedureName = "GZW_ORD_PB_CLICK_COUNT";
        public const string GetCorrTypeLinksProcedureName = "GZW_GET_CORR_TYPE_LINKS";
        public const string AddUserBidsProcedureName = "GZW_USER_BID_ADD";
        public const string ImportDocProcedureName = "GZW_IMPORT_DOC";
        /// <summary>
        /// A different procedure from IsLoginExistsProcedure on the next line; here {0} is
        /// unquoted, so a login string must come with its own quotes.
        /// </summary>
        public const string IsLoginQuery = "EXEC dbo.IsCorrLoginExists @cLogin={0}";
        public const string IsLoginExistsProcedure = "admin_is_user_exists";
        /// <summary>
        /// The E_ and Auction_ constants form two parallel sets, one calling GZW_E_ procedures and
        /// the other GZW_AUCTION_ ones.
        /// </summary>
        public const string E_SetLotsStateProcedure = "GZW_E_SET_LOTS_STATE";
        public const string E_SetUserPriceProcedure = "GZW_E_ADD_USER_PRICE";
        public const string Auction_SetUserPriceProcedure = "GZW_AUCTION_ADD_USER_PRICE";

        public const string Auction_SetAuctionStateProcedure = "GZW_AUCTION_SET_LOT_STATE";

        /// <summary>
        /// {0} is matched against oc.[credit]; rows are kept only where [object_dict] equals
        /// [object] and the object is the lot document. MAX over GZW_E_TIME_OUT of each row's
        /// [link_up] at GETDATE() yields one row, NULL when nothing matches. Each later fragment
        /// starts with a space, while FROM follows the closing parenthesis directly, so any new
        /// fragment needs its own leading space.
        /// </summary>
        public const string E_GetOrderStopDate = "SELECT MAX( dbo.GZW_E_TIME_OUT(oc.[link_up],GETDATE(),0))"
                                              + "FROM object_credit oc"
                                              + " WHERE oc.[credit]={0}"
                                              + " AND oc.[object_dict]=oc.[object]"
                                              + " AND oc.[object]=dbo.OBJ_ID('DOCUMENTS_GZW_LOT')";

        /// <summary>
        /// No aggregate, so zero or several rows may come back for order {0}; the trailing space
        /// allows further text to be appended.
        /// </summary>
        public const string E_GetOrderStartDate = "SELECT [date_first]"
                                              + " FROM object_credit"
                                              + " WHERE [link_up]={0}"
                                              + " AND [object]=dbo.OBJ_ID('DOCUMENTS_GZW_ORDER')"
                                              + " AND [object_dict]=dbo.OBJ_ID('COLUMN_GZW_ORD_PLACE_CMP_BID') ";
        /// <summary>
        /// Identical to E_GetOrderStartDate except for the column code COLUMN_GZW_ORD_PLACE_OPEN.
        /// </summary>
        public const string E_GetOrderOpenDate = "SELECT [date_first]"
                                              + " FROM object_credit"
                                              + " WHERE [link_up]={0}"
                                              + " AND [object]=dbo.OBJ_ID('DOCUMENTS_GZW_ORDER')"
                                              + " AND [object_dict]=dbo.OBJ_ID('COLUMN_GZW_ORD_PLACE_OPEN') ";


        /// <summary>
        /// Placeholder order differs from position: {0}, the seller number compared as a quoted
        /// string, sits in the JOIN condition, and {1}, the unquoted [credit], sits in WHERE. Each
        /// matching bid returns a row containing 1, so an empty result means the number is not
        /// taken.
        /// </summary>
        public const string AuctionUserNumValid = "SELECT 1"
                                                  + " FROM object_credit oc INNER JOIN object_credit oc_num ON (oc_num.[link_up]=oc.[link_up] AND oc_num.[object]=dbo.obj_id('DOCUMENTS_GZW_BID') AND oc_num.[object_dict]=dbo.OBJ_ID('COLUMN_GZW_BID_SELLER_NUMBER') AND oc_num.[value]='{0}')"
                                                  + " WHERE oc.[object]=oc.[object_dict]"
                                                  + " AND oc.[object]=dbo.obj_id('DOCUMENTS_GZW_BID')"
                                                  + " AND oc.[credit]={1} ";

        /// <summary>
        /// {0} is unquoted while {1} and {2} go inside quotes.
        /// </summary>
        public const string IsElectronStateNameQuery = "SELECT dbo.GZW_IS_DOCUMENT_PLACE({0},'{1}','{2}')";

        /// <summary>
        /// {0} is unquoted and {1} quoted.
        /// </summary>
        public const string GetChangeDocModeFlagNameQuery = "SELECT dbo.GZW_GET_CHANGE_DOC_MODE_FLAG({0},'{1}')";

        /// <summary>
        /// SET DATEFORMAT runs first in the same batch, so string-to-date conversions read
        /// year-month-day order; the setting remains on that connection after the batch ends. {0}
        /// is unquoted and {1} quoted.
        /// </summary>
        public const string GetDocFilePubDateNameQuery = "set dateformat ymd select [dbo].[GZW_GET_DOC_PUB_DATE]({0},'{1}')";
        /// <summary>
        /// Both named parameters are filled unquoted.
        /// </summary>
        public const string GetOrdBidsStateQuery = "EXEC [dbo].[GZW_GET_ORD_BIDS_STATE] @nLink={0}, @nMode={1}";
        /// <summary>
        /// No placeholders, so it can run without formatting.
        /// </summary>
        public const string IsUpdateVersionStateQuery = "SELECT [dbo].[GZW_IS_USER_RECENT_VER]()";
        /// <summary>
        /// Both arguments unquoted, unlike IsElectronStateNameQuery, where the later arguments are
        /// quoted.
        /// </summary>
        public const string GetDocPlaceNameQuery = "SELECT dbo.GZW_GET_DOCUMENT_PLACE({0},{1})";

        /// <summary>
        /// All three arguments are placed inside single quotes.
        /// </summary>
        public const string CheckSignNameQuery = "exec xp_checkdigt '{0}','{1}','{2}'";
        public const string ProcessLotLinesProcedure = "GZW_PROCESS_LOT_LINES";
        public const string SelectDocumentProcedure = "GZW_SELECT_DOC";
        /// <summary>
        /// A predicate fragment, not a whole query: it starts with a space and refers to cd.[link]
        /// and cd.[object], so the outer query must alias its source cd. The inner
        /// sn.[link]=(SELECT ...) must return at most one row, otherwise SQL Server raises an
        /// error; it is true when 'GZ_PUBLIC' equals any matching s_note code.
        /// </summary>
        public const string SetAnaliticPublicQuery = " 'GZ_PUBLIC'=ANY(SELECT sn.[code] FROM s_note sn WHERE sn.[link]=(SELECT oc.[req] FROM object_credit oc " +
                                                         " WHERE oc.[link_up]=cd.[link] AND oc.[object]=cd.[object] AND oc.[object_dict]=dbo.OBJ_ID('DICTIONARY_ANALITIC')))";
        /// <summary>
        /// Despite the name, an EXISTS predicate: it is true for each cd row whose [link] is the
        /// [link_up] of a protocol-to-lot row in object_credit with [credit] equal to {0}. The
        /// outer query must alias its source cd.
        /// </summary>
        public const string SelectLotProtocolsProcedure = " EXISTS(SELECT * "
                                       + "FROM object_credit oc_prot_lot "
                                       + "WHERE oc_prot_lot.[object]=dbo.OBJ_ID('DOCUMENTS_GZW_PROTOCOL') "
                                       + "AND oc_prot_lot.[object_dict]=dbo.OBJ_ID('DOCUMENTS_GZW_LOT') "
                                       + "AND oc_prot_lot.[link_up]=cd.[link] "
                                       + "AND oc_prot_lot.[credit]={0}) ";
        public const string SelectLotBidsProcedure = "GZW_SELECT_LOT_BIDS";
        public const string ProcessOrderProcedure = "GZW_PROCESS_ORDER";
        public const string SelectCorrDataProcedure = "GZW_SELECT_CORR_DATA";
        /// <summary>
        /// {0} goes inside quotes as an object code such as the ...ObjectCode values.
        /// </summary>
        public const string GetObjectNameQuery = "SELECT dbo.OBJ_NAME('{0}')";
        /// <summary>
        /// Takes no placeholders. It returns code and name for gate rows that share [object_var]
        /// with the entry linking SQUERY_USER to GOSZAKAZ_REPORT_CATALOG and whose [link_self] is
        /// the gate with the guest code.
        /// </summary>
        public const string GetGuestReportListQuery = "SELECT g.code, g.name FROM gate g INNER JOIN s_objects so_rep ON (so_rep.code = 'SQUERY_USER') INNER JOIN gate g_rep ON (g_rep.code = 'GOSZAKAZ_REPORT_CATALOG') INNER JOIN gate g_reps ON (g_reps.object = so_rep.link AND g_reps.link_self = g_rep.link) INNER JOIN gate g_arm ON (g_arm.code = 'ARM_KS_4937204_8002090') WHERE g.object_var = g_reps.object_var AND g.link_self = g_arm.link";

        /// <summary>
        /// {0} is unquoted; the next query quotes its first argument and leaves the second
        /// unquoted.
        /// </summary>
        public const string GetEnabledControlListByMethodLinkQuery = "SELECT dbo.GZW_GET_CONTROL_LIST_FOR_METHOD({0})";
        public const string GetDisabledControlListByCurrentRoleQuery = "SELECT dbo.GZW_GET_DISABLED_CONTROLS_BY_ROLE('{0}',{1})";
        /// <summary>
        /// The trailing space lets arguments be appended straight after the procedure name.
        /// </summary>
        public const string MakeBidsPassedQuery = "EXEC dbo.GZW_BIDS_MAKE_PASSED ";
        public const string MakeImgFilePubSignQuery = "EXEC dbo.GZW_IMG_FILES_MAKE_PUB @nMode={0},@cSignInfo='{1}'";
        public const string MakeImgFilePubQuery = "EXEC dbo.GZW_IMG_FILES_MAKE_PUB @nMode={0}";
        public const string GetDmdPlanQuery = "EXEC dbo.GZW_GET_DMD_PLAN @nMode={0}";
        /// <summary>
        /// Unlike its neighbours, the procedure name has no dbo. prefix, so SQL Server resolves it
        /// through the caller's default schema.
        /// </summary>
        public const string SaveTableLinksQuery = "EXEC GZW_SAVE_TABLE_LINKS @cObjCode='{0}'";
        /// <summary>
        /// Passes the name #tbLink as a string. A SQL Server temporary table is visible only in the
        /// session that created it, so any table of that name must already exist on the same
        /// connection.
        /// </summary>
        public const string GetImageEcpInfoQuery = "EXEC dbo.GZW_GET_ECP_INFO @cObjCode='DOCUMENT_MODE_PRIMARY_IMAGE_GZ',@cTable= '#tbLink', @nMode=1";
        public const string MsgGetPostQuery = "EXEC dbo.GZW_MSG_GET_POST @nMode={0}";
        /// <summary>
        /// {0} is unquoted, so a code string such as those in ProtocolsTypesObject must be supplied
        /// with its own quotes.
        /// </summary>
        public const string GzAddProtocolQuery = "EXEC dbo.GZW_PROTOCOL_ADD @cProtocolTypeCode={0}";
        /// <summary>
        /// Both arguments are quoted, like the quoted table name in GenerateContractsQuery.
        /// </summary>
        public const string ChangeDocModeQuery = "EXEC dbo.GZW_CHANGE_DOC_MODE @cMode='{0}',@cComment='{1}'";
        public const string GenerateContractsQuery = "EXEC dbo.GZW_GENERATE_CONTRACTS_FROM_ORDER @cTable = '{0}'";

        /// <summary>
        /// Summary description for GzDocumentCommonFields.
        /// </summary>
        public abstract class GzDocumentCommonFields
        {
            /// <summary>
            /// Частые значения LINK в документе
            /// </summary>
            public const string LinkFieldAlias = "LINK";
        
            /// <summary>
            /// Частые значения LINK_UP в документе
            /// </summary>
            public const string LinkUpFieldAlias = "LINK_UP";
            /// <summary>
            /// Частые значения NUMBER в документе
            /// </summary>
            public const string NumberFieldAlias = "NUMBER";
            /// <summary>
            /// Same value as OrderObject.RegNumFieldCode and the LotObject field that reads
            /// REG_NUMBER.
            /// </summary>
            public const string RegNumberFieldAlias = "REG_NUMBER";
            /// <summary>
            /// Частые значения DATE в документе
            /// </summary>
            public const string DateFieldAlias = "DATE";
            /// <summary>
            /// Частые значения NAME в документе
            /// </summary>
            public const string NameFieldAlias = "NAME";
            /// <summary>
            /// Частые значения UCHR_NAME в документе
            /// </summary>
            public const string UchrNameFieldAlias = "UCHR_NAME";
            /// <summary>
            /// Частые значения NUM_REESTR в документе
            /// </summary>
            public const string ReestrNumberFieldAlias = "NUM_REESTR";
            /// <summary>
            /// Частые значения DATE_BEGIN в документе
            /// </summary>
            public const string DateFirstFieldAlias = "DATE_BEGIN";
            /// <summary>
            /// Частые значения DATE_END в документе
            /// </summary>
            public const string DateLastFieldAlias = "DATE_END";
            /// <summary>
            /// The three PLACE aliases cover link, name and date; PLACE_NAME is shared with
            /// OrderObject.MethodNameFieldCode and other ...NameFieldCode constants.
            /// </summary>
            public const string CDBaseLinkFieldAlias = "PLACE";
            public const string CDBaseNameFieldAlias = "PLACE_NAME";
            public const string CDBaseDateFieldAlias = "PLACE_DATE";
            /// <summary>
            /// Buyer and seller aliases share values: both link aliases are UCHR and both short
            /// names are UCHR_SNAME. Two const strings with equal values cannot both be case labels
            /// in one switch, since that is a compile error.
            /// </summary>
            public const string SCBuyLinkFieldAlias = "UCHR";
            public const string SCBuyNameFieldAlias = "UCHR_SNAME";
            public const string SCBuyFullNameFieldAlias = "UCHR_NAME";
            public const string SCSellLinkFieldAlias = "UCHR";
            public const string SCSellNameFieldAlias = "UCHR_SNAME";
            /// <summary>
            /// Equal to R3cLinkFieldAlias further down, and RCSumFieldAlias equals SummaFieldAlias.
            /// </summary>
            public const string RCLinkFieldAlias = "R3C_LINK";
            public const string RCSumFieldAlias = "SUMMA";
            /// <summary>
            /// Same value as OCProdLinkFieldAlias.
            /// </summary>
            public const string OCLinkFieldAlias = "OC_LINK";
            public const string SummaFieldAlias = "SUMMA";
            public const string ObjectFieldAlias = "OBJECT";
            /// <summary>
            /// The OCProd aliases name product-line columns (price CENA, quantity KOL, unit
            /// EDIZM_CODE), the same names used by the OrderObject and ContractObject item aliases.
            /// </summary>
            public const string OCProdLinkFieldAlias="OC_LINK";
            public const string OCProdPriceFieldAlias = "CENA";
            public const string OCProdOrdersFieldAlias = "ORDERS";
            public const string OCProdValueFieldAlias = "KOL";
            public const string OCProdUnitFieldAlias = "EDIZM_CODE";
            public const string OCProdCreditFieldAlias = "PROD";
            public const string OCProdNameFieldAlias = "PROD_NAME";
            public const string OCProdReqFieldAlias = "PROD_REQ";
            public const string OCProdCodeFieldAlias = "PROD_CODE";
            public const string R3cLinkFieldAlias = "R3C_LINK";
            public const string R3cCreditFieldAlias = "R3C_CREDIT";
            public const string OCProdKbkFieldAlias = "KBK";
            public const string OCProdKbkCodeFieldAlias = "KBK_CODE";
            public const string OCProdKbkNameFieldAlias = "KBK_NAME";
            public const string OCProdDateFirstFieldAlias = "PROD_DATE";
            /// <summary>
            /// The only alias here not taken from a document column name.
            /// </summary>
            public const string MarkerFieldAlias = "CHECKED";
        }

        /// <summary>
        /// Summary description for ProtocolLotObject.
        /// </summary>
        public abstract class ProtocolLotObject
        {
            /// <summary>
            /// The five USER_ codes from USER_LINK to USER_ADR repeat the values in AuctionObject.
            /// </summary>
            public const string UserLinkCode = "USER_LINK";
            public const string UserNameCode = "USER_NAME";
            public const string UserInnCode = "USER_INN";
            public const string UserTypeCode = "USER_TYPE";
            public const string UserAdrCode = "USER_ADR";
            public const string UserMailAdrCode = "USER_MAIL_ADR";
            public const string UserPhoneCode = "USER_PHONE";
            public const string UserDocCode = "USER_DOC";
            public const string UserPravFormCode = "USER_PRAV_FORM";
            public const string BidDateCode = "BID_DATE";
            public const string BidReasonCode = "BID_REASON";
            public const string BidPlaceCode = "BID_PLACE";
            public const string BidPresentCode = "BID_PRESENT";
            public const string BidNameCode = "BID_NAME";
            public const string BidCountCode = "BID_COUNT";
            public const string BidReasonCountCode = "BID_REASON_COUNT";
            /// <summary>
            /// A procedure name placed among field codes in this class.
            /// </summary>
            public const string SelectProtLotProcedureName = "GZW_SELECT_DOC_PROTOCOL_LOT";
        }

        /// <summary>
        /// Summary description for PostGzObject.
        /// </summary>
        public abstract class PostGzObject
        {
            /// <summary>
            /// Three full and short name pairs. The values are Cyrillic literals compared as exact
            /// strings, so the source file must be read in its own encoding to keep them intact.
            /// </summary>
            public const string NaturalPersonTypeName = "Физическое лицо";
            public const string NaturalPersonTypeSName = "ФЛ";
            public const string LegalPersonTypeName = "Юридическое лицо";
            public const string LagalPersonTypeSName = "ЮР";
            public const string PrivatePersonTypeName = "Индивидуальный предприниматель";
            public const string PrivatePersonTypeSName = "ИП";
        }

        /// <summary>
        /// Summary description for ProtocolsTypesObject.
        /// </summary>
        public abstract class ProtocolsTypesObject
        {
            //Вскрытия конвенрта
            public const string TenderOpenBid = "SYS_GZW_PRL_TENDER_OPEN_BID";
            /// <summary>
            /// Every code starts with SYS_GZW_PRL_, then the method, then the stage. Tender has
            /// three stages, auction two, electronic auction one, and quotation has PRE and COMP
            /// rather than EXAM.
            /// </summary>
            public const string TenderExamBid = "SYS_GZW_PRL_TENDER_EXAM_BID";
            public const string TenderCompBid = "SYS_GZW_PRL_TENDER_COMP_BID";
            public const string AuctionExamBid = "SYS_GZW_PRL_AUCTION_EXAM_BID";
            public const string AuctionCompBid = "SYS_GZW_PRL_AUCTION_COMP_BID";
            public const string EAuctionCompBid = "SYS_GZW_PRL_EAUCTION_COMP_BID";
            public const string QuotCompBid = "SYS_GZW_PRL_QUOT_COMP_BID";
            public const string QuotPreBid = "SYS_GZW_PRL_QUOT_PRE_BID";
        }

        /// <summary>
        /// Summary description for MethodCodesObject.
        /// </summary>
        public abstract class MethodCodesObject
        {
            /// <summary>
            /// Nine method codes, all with the SYS_ prefix; the urgent quotation code has no
            /// PRIVATE segment in its value.
            /// </summary>
            public const string EAuctionCode = "SYS_EAUCTION";
            public const string AuctionPublicCode = "SYS_AUCTION_PUBLIC";
            public const string TenderPublicCode = "SYS_TENDER_PUBLIC";
            public const string TenderPrivateCode = "SYS_TENDER_PRIVATE";
            public const string AuctionPrivateCode = "SYS_AUCTION_PRIVATE";
            public const string QuotationCode = "SYS_QUOTATION";
            public const string PreselectionCode = "SYS_PRESELECTION";
            public const string QuotationUrgentPrivateCode = "SYS_QUOTATION_URGENT";
            public const string SibgleSupplierCode = "SYS_SINGLE_SUPPLIER";
        }

        /// <summary>
        /// Summary description for AuctionObject.
        /// </summary>
        public abstract class AuctionObject
        {
            /// <summary>
            /// Equal to LotStopDateCode below, and LotState equals LotStateCode, so those pairs
            /// cannot be told apart by value.
            /// </summary>
            public const string StopDateCode = "LOT_STOP_DATE";
            public const string LotNameCode = "LOT_NAME";
            public const string OrdLinkCode = "ORD_LINK";
            public const string OutDateCode = "LOT_TIME_OUT";
            /// <summary>
            /// Mixed case, unlike the upper-case codes around it; an ordinal comparison will not
            /// match an upper-case spelling.
            /// </summary>
            public const string notificPubDateCode = "notificPubDate";
            /// <summary>
            /// Four bidder positions follow, First, Second, Last and Before, and they do not carry
            /// the same fields: First has price, name, number, date and address; Second has no
            /// number; Last and Before have no address.
            /// </summary>
            public const string FirstPriceCode = "LOT_FIRST_PRICE";
            public const string FirstNameCode = "LOT_FIRST_POST";
            public const string FirstNumCode = "LOT_FIRST_POST_NUM";

            public const string FirstDateCode = "LOT_FIRST_DATE";
            public const string FirstAdrCode = "LOT_FIRST_POST_ADR";
            /// <summary>
            /// Absolute and percentage discount side by side, as with ORD_STEP and ORD_STEP_PERC
            /// and the item and cent next-price pair.
            /// </summary>
            public const string DiscountValCode = "DISCOUNT_VAL";
            public const string DiscountPercCode = "DISCOUNT_PERC";
            public const string SecondPriceCode = "LOT_SECOND_PRICE";
            public const string SecondNameCode = "LOT_SECOND_POST";
            public const string SecondDateCode = "LOT_SECOND_DATE";
            public const string SecondAdrCode = "LOT_SECOND_POST_ADR";
            public const string LastPriceCode = "LOT_LAST_PRICE";
            public const string LastNameCode = "LOT_LAST_POST";
            public const string LastDateCode = "LOT_LAST_DATE";
            public const string LastNumCode = "LOT_LAST_POST_NUM";
            public const string NextPriceItemCode = "LOT_NEXT_PRICE_ITEM";
            public const string NextPriceCentCode = "LOT_NEXT_PRICE_CENT";
            public const string OrdStepCode = "ORD_STEP";
            public const string OrdStepPercCode = "ORD_STEP_PERC";
            public const string BeforePriceCode = "LOT_BEFORE_PRICE";
            public const string BeforeNameCode = "LOT_BEFORE_POST";
            public const string BeforeDateCode = "LOT_BEFORE_DATE";
            public const string BeforeNumCode = "LOT_BEFORE_POST_NUM";
            public const string UserLinkCode = "USER_LINK";
            public const string UserNameCode = "USER_NAME";
            public const string UserINNCode = "USER_INN";
            public const string UserAdrCode = "USER_ADR";
            /// <summary>
            /// Upper and lower price limit codes for a lot.
            /// </summary>
            public const string TopLimitCode = "LOT_TOP_LIMIT";
            public const string LowLimitCode = "LOT_LOW_LIMIT";
            public const string BidNumber = "BID_NUMBER";
            public const string BidUserNumber = "BID_USER_NUMBER";
            public const string BidLink = "BID_LINK";
            public const string BidPassed = "BID_PASSED";
            public const string BidOtkaz = "BID_OTKAZ";
            public const string LotState = "LOT_STATE";

            /// <summary>
            /// Mixed case, like notificPubDateCode.
            /// </summary>
            public const string EfailedReason = "EfailedReason";
            public const string BidPermitCount = "BID_PERMIT_COUNT";
            public const string LotStateCodeCode = "LOT_STATE_CODE";
            public const string LotStateCode = "LOT_STATE";
            public const string CurrentDateCode = "CUR_DATE";
            public const string StepNumberCode = "STEP_NUMBER";
            public const string StepValueCode = "STEP_VALUE";
            public const string LotCurPriceCode = "LOT_CUR_PRICE";
            public const string UserCountCode = "USER_COUNT";
            public const string LotNumberCode = "LOT_NUMBER";
            public const string LotRegNumberCode = "LOT_REG_NUMBER";
            public const string LotDateCode = "LOT_DATE";
            public const string LotBeginPriceCode = "LOT_BEGIN_PRICE";
            public const string LotBeginCodeCode = "LOT_BEGIN_CODE";
            public const string LotStopDateCode = "LOT_STOP_DATE";
            public const string AuctionBeginDateCode = "AUCTION_BEGIN_DATE";
            /// <summary>
            /// Setting names with the NASTR_ prefix, in the same style as AddRowsInPlan above.
            /// </summary>
            public const string NastrGetBidEcpCode = "NASTR_GET_BID_ECP";
            public const string NastrIsEcpCode = "NASTR_IS_ECP";
            public const string AuctNum = "AUCT_NUM";
            public const string LotNum = "LOT_NUM";
            public const string LotCount = "LOT_COUNT";
        }

        /// <summary>
        /// Summary description for SignInfoObject.
        /// </summary>
        public abstract class SignInfoObject
        {
            /// <summary>
            /// Mixed-case keys, except ReasonCode, which is upper case.
            /// </summary>
            public const string CheckSignatureCode = "CheckSignature";
            public const string FindCertificateCode = "FindCertificate";
            public const string CheckChainCode = "CheckChain";
            public const string ReasonCode = "REASON";
            public const string SubjectNameCode = "SubjectName";
            public const string CadesCheckCode = "CadesCheck";
        }

        /// <summary>
        /// Summary description for OrderObject.
        /// </summary>
        public abstract class OrderObject
        {
            /// <summary>
            /// Two procedure names sit at the top of a class that otherwise holds column names.
            /// </summary>
            public const string SearchProcedure = "GZW_SEARCH_ORDER";
            public const string SelectProcedure = "GZW_SELECT_DOC_ORDER";

            public const string NumberFieldCode = "NUMBER";
            public const string DateFieldCode = "DATE";
            /// <summary>
            /// Same value as DateBeginFieldCode, and BidEndDateFieldCode equals DateEndFieldCode.
            /// </summary>
            public const string BidStartDateFieldCode = "DATE_BEGIN";
            public const string StartDateFieldCode = "START_DATE";
            public const string StopDateFieldCode = "STOP_DATE";
            public const string DateBeginFieldCode = "DATE_BEGIN";
            public const string DateEndFieldCode = "DATE_END";
            public const string ClickCountFieldCode = "CLICK_COUNT";
            public const string ClickTradeLinksFieldCode = "TRADE_LINKS";
            public const string ClickOrdLinksNameFieldCode = "ORD_LINKS_NAME";
            public const string IsChangeFieldCode = "IS_CHANGE";
            public const string IsTbFieldCode = "IS_TB";
            /// <summary>
            /// The _FORMATTED aliases are separate columns from DATE_BEGIN and DATE_END.
            /// </summary>
            public const string DateBeginFormatFieldCode = "DATE_BEGIN_FORMATTED";
            public const string DateEndFormatFieldCode = "DATE_END_FORMATTED";
            public const string LotCountFieldCode = "LOT_COUNT";
            public const string StartPriceFieldCode = "START_PRICE";
            public const string QuoteDateFieldCode = "QUOTE_DATE";
            public const string ProdCountFieldCode = "PROD_COUNT";
            
            /// <summary>
            /// A short alias NUM, distinct from NUMBER and NUM_LOT.
            /// </summary>
            public const string RowNumFieldCode = "NUM";
            public const string BidEndDateFieldCode = "DATE_END";
            public const string BuyerLinkFieldCode = "UCHR";
            public const string BuyerNameFieldCode = "UCHR_SNAME";
            public const string NameFieldCode = "NAME";
            public const string SumFieldCode = "SUMMA";

            /// <summary>
            /// Регистрационный номер торгов
            /// </summary>
            public const string RegNumFieldCode = "REG_NUMBER";

            /// <summary>
            /// Алиас строкового представления способа закупки
            /// </summary>
            public const string MethodNameFieldCode = "PLACE_NAME";

            /// <summary>
            /// Алиас строкового представления способа закупки
            /// </summary>
            public const string TypeFieldCode = "PLACE_NAME";

            /// <summary>
            /// Код позиции
            /// </summary>
            public const string ItemCodeFieldAlias = "PROD_CODE";
            /// <summary>
            /// Имя позиции
            /// </summary>
            public const string ItemNameFieldAlias = "PROD_NAME";
            /// <summary>
            /// Количество позиции
            /// </summary>
            public const string ItemCountFieldAlias = "KOL";
            /// <summary>
            /// Линк строки описания
            /// </summary>
            public const string ItemLineLinkFieldAlias = "LINK";
            /// <summary>
            /// Линк строки описания
            /// </summary>
            public const string ItemLinkFieldAlias = "PROD";
            /// <summary>
            /// Цена позиции
            /// </summary>
            public const string ItemPriceFieldAlias = "CENA";
            /// <summary>
            /// Сумма позиции
            /// </summary>
            public const string ItemTotalFieldAlias = "SUMMA";
            /// <summary>
            /// Единицы измерения позиции
            /// </summary>
            public const string ItemUnitNameFieldAlias = "EDIZM_CODE";
            /// <summary>
            /// Линк лота позиции
            /// </summary>
            public const string ItemLotLinkFieldAlias = "LOT";
            /// <summary>
            /// Номер лота позиции
            /// </summary>
            public const string ItemLotNumberFieldAlias = "NUM_LOT";

            // id polja - AUCT_STEP
            public const string AuctionStepFieldCode = "AUCT_STEP";
            /// <summary>
            /// Bid and contract assurance each come as an amount code (_SUM) and a terms code
            /// (_ORD).
            /// </summary>
            public const string BidAssuranceSizeFieldCode = "BID_A_SUM";
            public const string BidAssuranceTermsFieldCode = "BID_A_ORD";
            public const string BidElectronicSiteFieldCode = "BID_SITE";
            public const string BidPlaceFieldCode = "BID_PLACE";
            public const string BidTermsFieldCode = "BID_ORDER";
            public const string ContractAssuranceSizeFieldCode = "CNT_AS_SUM";
            public const string ContractAssuranceTermsFieldCode = "CNT_AS_ORD";
            public const string DestinationFieldCode = "PROD_PLACE";
            /// <summary>
            /// Same value as PeriodFieldCode below.
            /// </summary>
            public const string DestinationDateFieldCode = "PROD_TERM";
            public const string DocumentationTermsFieldCode = "DOC_PLACE";
            public const string DocumentationPaymentTermsFieldCode = "DOC_PAY";
            public const string ExaminationDateFieldCode = "BID_S_DATE";
            public const string ExaminationTermsFieldCode = "BID_S_ORD";
            public const string InvalidPreferencesFieldCode = "PREF_INV";
            public const string PaymentTermsFieldCode = "PROD_PAY";
            public const string PenitentiariesPreferencesFieldCode = "PREF_CRIM";
            public const string PeriodFieldCode = "PROD_TERM";
            public const string RequirementsFieldCode = "BASE_REQ";
            public const string RulesFieldCode = "BID_RATE";
            public const string SmallBusinessPreferencesFieldCode = "PREF_BUS";
            
            /// <summary>
            /// Same value as ContractObject.SourceFieldCode.
            /// </summary>
            public const string SourceFieldCode = "SF1_SNAME";
            public const string TechnicalRequirementsFieldCode = "TECH_REQ";
            /// <summary>
            /// Same value as BidOpenDateCode, and UnsealTermsFieldCode equals BidOpenPlaceCode.
            /// </summary>
            public const string UnsealDateFieldCode = "OPEN_DATE";

            public const string UnsealTermsFieldCode = "OPEN_PLACE";
            public const string StateFieldCode = "STATE";

            /// <summary>
            /// Unlike the open date, the comparison date alias is the formatted column.
            /// </summary>
            public const string BidCmpDateCode = "BID_CMP_DATE_FORMATTED";
            public const string BidCmpPlaceCode = "BID_CMP_ORD";
            public const string BidOpenDateCode = "OPEN_DATE";
            public const string BidOpenPlaceCode = "OPEN_PLACE";
            public const string PlaceCodeCode = "PLACE_CODE";
            /// <summary>
            /// The TB_ group names timing and state columns; the _MSG_BODY and _MSG_HEAD pair come
            /// with TB_STATE and TB_STATE_CODE.
            /// </summary>
            public const string TbBeginCode = "TB_BEGIN";
            public const string TbEndCode = "TB_END";
            public const string TbNoteCode = "TB_NOTE";
            public const string TbNextEndCode = "TB_NEXT_END";
            public const string TbNextNoteCode = "TB_NEXT_NOTE";
            public const string TbStateCode = "TB_STATE";
            public const string TbStateCodeCode = "TB_STATE_CODE";
            public const string TbStateMsgBody = "TB_STATE_MSG_BODY";
            public const string TbStateMsgHead = "TB_STATE_MSG_HEAD";
            public const string IsOrdActive = "ORD_IS_ACTIVE";
            public const string IsTbHead = "TB_HEAD_ACTIVE";
            public const string IsTbAuto = "TB_AUTO_MODE";
            
            /// <summary>
            /// Order summary aliases with the ORD_ prefix, separate from LOT_COUNT and START_PRICE
            /// above.
            /// </summary>
            public const string OrdProdCount = "ORD_PROD_COUNT";
            public const string OrdLotCount = "ORD_LOT_COUNT";
            public const string OrdDateBegin = "ORD_DATE_BEGIN";
            public const string OrdDateStart = "ORD_DATE_START";
            public const string OrdStartPrice = "ORD_START_PRICE";
            public const string OrdResListCount = "ORD_RES_LIST_COUNT";
        }

        /// <summary>
        /// Summary description for LotObject.
        /// </summary>
        public abstract class LotObject
        {
            /// <summary>
            /// The registration number alias reads NUMBER, while RequirementsFieldCode holds
            /// REG_NUMBER and DescriptionFieldCode holds NAME.
            /// </summary>
            public const string RegNumberFieldCode = "NUMBER";
            public const string DateFieldCode = "DATE";
            public const string DescriptionFieldCode = "NAME";
            public const string StateFieldCode = "STATE_NAME";
            public const string StateCodeFieldCode = "STATE_CODE";

            public const string StartPriceFieldCode = "SUMMA";
            public const string DateBeginFieldCode = "DATE_BEGIN";
            public const string DateEndFieldCode = "DATE_END";
            public const string RequirementsFieldCode = "REG_NUMBER";
            public const string DestinationFieldCode = "PROD_PLACE";
            public const string ProdDateFieldCode = "PROD_DATE";

            /// <summary>
            /// A different procedure from SelectDocLotPbProcedureName in the outer class.
            /// </summary>
            public const string SelectProcedure = "GZW_SELECT_DOC_LOT";

            public const string OrderFieldCode = "PLACE";
            
            /// <summary>
            /// ORDERS is shared with GzDocumentCommonFields.OCProdOrdersFieldAlias and
            /// BidObject.RankFieldCode.
            /// </summary>
            public const string ItemNumberFieldCode = "ORDERS";
            public const string ItemNameFieldCode = "PROD_NAME";
            public const string ItemPriceFieldCode = "CENA";
            public const string ItemCountFieldCode = "KOL";
            public const string ItemUnitFieldCode = "EDIZM_CODE";
        }

        /// <summary>
        /// Summary description for BidObject.
        /// </summary>
        public abstract class BidObject
        {
            /// <summary>
            /// Transform for Bid documents list for user
            /// Номер документа
            /// </summary>
            public const string NumberFieldCode = "NUMBER";
            /// <summary>
            /// Transform for bid documents list for user
            /// Дата документа
            /// </summary>
            public const string DateFieldCode = "DATE";
            /// <summary>
            /// Holds NAME, the same column alias other classes use for names.
            /// </summary>
            public const string TermsFieldCode = "NAME";
            /// <summary>
            /// Transform for bid documents list for user
            /// Цена документа
            /// </summary>
            public const string PriceFieldCode = "SUMMA";
            /// <summary>
            /// Codes for presence, rejection reasons, rank, comment and passed status; REASON also
            /// appears in SignInfoObject.
            /// </summary>
            public const string PresenceFieldCode = "PRESENT";
            public const string RejectionReasonsFieldCode = "REASON";
            public const string RankFieldCode = "ORDERS";
            public const string CommentFieldCode = "COMMENT";
            public const string PassedFieldCode = "PASSED";
            
            /// <summary>
            /// Transform for user bids list
            /// Наименование подавшего заявку
            /// </summary>
            public const string SellerNameFieldCode = "UCHR_SNAME";
            /// <summary>
            /// Transform for user bids list
            /// Наименование лота
            /// </summary>
            public const string LotNameFieldCode = "PLACE_NAME";
        }

        /// <summary>
        /// Summary description for ProtocolObject.
        /// </summary>
        public abstract class ProtocolObject
        {
            /// <summary>
            /// LOT_NUM and LOT are separate aliases for lot number and lot link.
            /// </summary>
            public const string NumberFieldCode = "NUMBER";
            public const string DateFieldCode = "DATE";
            public const string NameFieldCode = "NAME";
            public const string CommitteeFieldCode = "COMMITTEE";
            public const string LotsFieldCode = "LOT_NUM";
            public const string LotLinkFieldCode = "LOT";
            public const string TypeNameFieldCode = "TYPE_NAME";
            public const string CommentFieldCode = "NOTE";
            public const string DataPublicFieldCode = "DATE_PUBLIC";

            public const string OrderNameFieldCode = "PLACE_NAME";
        }

        /// <summary>
        /// Summary description for ContractObject.
        /// </summary>
        public abstract class ContractObject
        {
            /// <summary>
            /// PriceFieldCode equals TotalSumFieldAlias; the register number is NUM_REESTR while
            /// NumberBuyerFieldCode is NUMBER.
            /// </summary>
            public const string SearchProcedure = "GZW_SEARCH_CONTRACT";
            public const string DateLastFieldCode = "DATE_ISP";
            public const string BuyerLinkFieldCode = "UCHR";
            public const string BuyerNameFieldCode = "UCHR_SNAME";
            public const string DateFieldCode = "DATE";
            public const string NumberFieldCode = "NUM_REESTR";
            public const string PriceFieldCode = "SUMMA_ALL";
            public const string SellerLinkFieldCode = "POST";
            public const string SellerNameFieldCode = "POST_SNAME";

            public const string NumberBuyerFieldCode = "NUMBER";
            public const string ProtocolFieldCode = "OPIS_DOC";

            public const string SourceFieldCode = "SF1_SNAME";

            public const string TotalSumFieldAlias = "SUMMA_ALL";
            public const string ItemCodeFieldAlias = "PROD_CODE";
            public const string ItemNameFieldAlias = "PROD_NAME";
            public const string ItemCountFieldAlias = "KOL";
            public const string ItemLineLinkFieldAlias = "LINK";
            public const string ItemLinkFieldAlias = "PROD";
            public const string ItemPriceFieldAlias = "CENA";
            public const string ItemTotalFieldAlias = "SUMMA";
            public const string ItemUnitNameFieldAlias = "EDIZM_CODE";
            /// <summary>
            /// The ORDER_ aliases name the order a contract is based on.
            /// </summary>
            public const string BaseLinkFieldAlias = "ORDER_LINK";
            public const string BaseNumberFieldAlias = "ORDER_NUM";
            public const string BaseNameFieldAlias = "ORDER_NAME";
            public const string BaseDateFieldAlias = "ORDER_DATE";
        }

        /// <summary>
        /// Summary description for QueryObject.
        /// </summary>
        public abstract class QueryObject
        {
            /// <summary>
            /// The answer is read from NAME and the question from QUERY.
            /// </summary>
            public const string NumberFieldCode = "NUMBER";
            public const string DateFieldCode = "DATE";
            public const string AnswerFieldCode = "NAME";
            public const string AnswerAuthorFieldCode = "AUTHOR";
            public const string QuestionFieldCode = "QUERY";
            /// <summary>
            /// Transform for query list for user
            /// </summary>
            public const string TypeNameFieldCode = "LINK";
            public const string SellerNameFieldCode = "UCHR_SNAME";

            /// <summary>
            /// Transform for query list for user
            /// </summary>
            public const string OrderNameFieldCode = "PLACE_NAME";
        }

        /// <summary>
        /// Summary description for StateNeedObject.
        /// </summary>
        public abstract class StateNeedObject
        {
            /// <summary>
            /// ItemPriceFieldCode, UnitFieldCode and ItemUnitFieldCode all hold EDIZM_CODE, and
            /// ContestDateFieldCode equals DateBeginFieldCode.
            /// </summary>
            public const string SearchProcedure = "GZW_SEARCH_NEED";
            public const string NumberFieldCode = "NUMBER";
            public const string DateFieldCode = "DATE";

            public const string ContestDateFieldCode = "DATE_BEGIN";
            public const string UnitFieldCode = "EDIZM_CODE";
            public const string ItemCountFieldCode = "KOL";
            public const string NameFieldCode = "NAME";
            public const string ItemFieldCode = "PROD_NAME";
            public const string ItemUnitFieldCode = "EDIZM_CODE";
            public const string ItemContestDateFieldCode = "PROD_DATE";

            public const string DateBeginFieldCode = "DATE_BEGIN";
            public const string DateEndFieldCode = "DATE_END";
            public const string AmountFieldCode = "R3C_LINK";
            public const string BuyerFieldCode = "UCHR_SNAME";
            public const string ItemPriceFieldCode = "EDIZM_CODE";

            public const string KBKFieldCode = "KBK_CODE";
        }

        /// <summary>
        /// Summary description for StateDictionary.
        /// </summary>
        public abstract class StateDictionary
        {
            /// <summary>
            /// Four state codes sharing the SYS_GZW_STATE_ prefix.
            /// </summary>
            public const string StateFinishedCodeField = "SYS_GZW_STATE_FINISHED";
            public const string StateFailedCodeField = "SYS_GZW_STATE_FAILED";
            public const string StateActiveCodeField = "SYS_GZW_STATE_ACTIVE";
            public const string StateCanceledCodeField = "SYS_GZW_STATE_CANCELED";
        }

        /// <summary>
        /// Summary description for BidMsgData.
        /// </summary>
        public abstract class BidMsgData
        {
            /// <summary>
            /// SelectMsgprocedure equals DocumentsGenerateData.SelectMsg.
            /// </summary>
            public const string BidNumberCode = "BID_NUMBER";
            public const string BidDateCode = "BID_DATE";
            public const string BidPassedCode = "BID_PASSED";
            public const string BidOtkazCode = "BID_OTKAZ";
            public const string LotNameCode = "LOT_NAME";
            public const string LotRegNumberCode = "LOT_REG_NUMBER";
            public const string CorrNameCode = "CORR_NAME";
            public const string CorrEmailCode = "CORR_EMAIL";
            public const string SelectMsgprocedure = "GZW_SELECT_MSG";
        }

        /// <summary>
        /// Summary description for PrimImgCode.
        /// </summary>
        public abstract class PrimImgCode
        {
            public const string PrimNotificCode = "SYS_PRIM_NOTIFICATION_FILE";
        }

        /// <summary>
        /// Summary description for DocumentsGenerateData.
        /// </summary>
        public abstract class DocumentsGenerateData
        {
            /// <summary>
            /// Most paths begin and end with a backslash, so a root goes in front and a file name
            /// after by concatenation. RssDocRedirectPath uses forward slashes and no leading
            /// separator, and RssXmlDocPath differs from RssDocPath only in letter case.
            /// </summary>
            public const string XsltTemplatePath = @"\templates\xslt\";
            public const string XmlTemplatePath = @"\templates\xml\";
            public const string XmlTemplate = "XmlTemplate";
            public const string DemandDocPath = @"\documents\Demand\";
            public const string NotificationDocPath = @"\documents\notification\";
            public const string RssDocPath = @"\documents\Rss\";
            public const string RssDocRedirectPath = @"documents/Rss/";
            public const string PlaceBidDocPath = @"\documents\PlaceBid\";
            public const string DocumentationDocPath = @"\documents\documentation\";
            public const string DocumentationDocMsgPath = @"\documents\documentation\msg\";
            public const string RssXmlDocPath = @"\documents\rss\";

            public const string DocumentationDocMsgCode = "DOCUM_CHANGE_MSG";

            public const string OrdinaryDocPath = @"\documents\upload\";

            /// <summary>
            /// Unlike its bare-name neighbours, a full EXEC batch with an unquoted {0}.
            /// </summary>
            public const string SelectProtDataProcedure = "exec GZW_SELECT_PROTOCOL_DATA @_nCreditLink = {0}";
            public const string GetProtMailRecipProcedure = "GZW_GET_DOC_PROT_MAIL_RECIP";
            public const string GetProtMailDataProcedure = "GZW_GET_DOC_PROT_MAIL_DATA";
            public const string SelectNotificDataProcedure = "GZW_SELECT_NOTIFIC_DATA";
            public const string SelectDocumentationDataProcedure = "GZW_SELECT_DOCUMENTATION_DATA";
            public const string SelectExportDocDataProcedure="GZW_EXPORT_DOC";
            public const string SelectRssChannelProcedure = "GZW_SELECT_RSS_CHANNEL";

            /// <summary>
            /// Schema-qualified and bracketed, unlike the other procedure names in this class.
            /// </summary>
            public const string SaveFilePathProcedure = "dbo.[GZW_SAVE_FILE_PATH]";

            public const string SelectMsg = "GZW_SELECT_MSG";

            public const string SelectOrdinaryDocProcedure = "GZW_SELECT_GEN_DOC_ORDINARY";
        }

        /// <summary>
        /// Summary description for MailExploder.
        /// </summary>
        public abstract class MailExploder
        {
            /// <summary>
            /// PbFilesCodes.SelectOrderBids holds the same value.
            /// </summary>
            public const string SelectOrderBids="GZW_SELECT_ORDER_BIDS";
        }

        /// <summary>
        /// Summary description for PbFilesCodes.
        /// </summary>
        public abstract class PbFilesCodes
        {
            public const string SelectOrderBids="GZW_SELECT_ORDER_BIDS";
            /// <summary>
            /// Short lower-case codes, unlike the upper-case constants elsewhere.
            /// </summary>
            public const string docCode="docum";
            public const string noticeCode="notice";
            public const string pbFilesCode="pbfiles";
            public const string protCode="prot";
        }

        /// <summary>
        /// Summary description for CorrespondentData.
        /// </summary>
        public abstract class CorrespondentData
        {
            /// <summary>
            /// The INN is read from CCORR and the link from CORR; FullNameField equals
            /// UserOrganizationNameField.
            /// </summary>
            public const string BossDocumentField = "DOC";
            public const string BossNameField = "FIO_BOSS";
            public const string BossPostField = "POST_BOSS";
            public const string ContactNameField = "FIO_BUH";
            public const string EmailField = "EMAIL";
            public const string FaxField = "PHONE_BUH";
            public const string FullNameField = "CORR_NAME";
            public const string InnField = "CCORR";
            public const string JuridicalAddressField = "ADDRESS";
            public const string LinkField = "CORR";
            public const string PhoneField = "PHONE";
            public const string PostAddressField = "POCHTA";
            public const string RegistrationDateField = "DATEREG";
            public const string ShortNameField = "CORR_SNAME";

            public const string UnfairDateField = "DATEBAD";
            /// <summary>
            /// DATEBAD and MEMOBAD form a date and reason pair.
            /// </summary>
            public const string UnfairReasonField = "MEMOBAD";

            /// <summary>
            /// Field with count of buyer orders
            /// </summary>
            public const string CountBuyerOrderField = "ORDER_BUYER_COUNT";

            /// <summary>
            /// Field with count of active orders
            /// </summary>
            public const string CountActiveOrderField = "ACTIVE_ORDER_COUNT";

            /// <summary>
            /// Field with count of canceled orders
            /// </summary>
            public const string CountCanceledOrderField = "CANCELED_ORDER_COUNT";

            /// <summary>
            /// Field with count of finished orders
            /// </summary>
            public const string CountFinishedOrderField = "FINISHED_ORDER_COUNT";

            /// <summary>
            /// Field with count of buyer contracts
            /// </summary>
            public const string CountBuyerContractField = "CONTRACT_BUYER_COUNT";

            /// <summary>
            /// Field with count of seller contracts
            /// </summary>
            public const string CountSellerContractField = "CONTRACT_SELLER_COUNT";

            /// <summary>
            /// Field with count of seller orders
            /// </summary>
            public const string CountSellerOrderField = "ORDER_SELLER_COUNT";

            /// <summary>
            /// Field with count of unpassed bids
            /// </summary>
            public const string CountBidUnpassedField = "UNPASSED_BID_COUNT";

            /// <summary>
            /// Field with count of won bids
            /// </summary>
            public const string CountBidWonField = "WON_BID_COUNT";
        }
    }
}
