/*
 * Loads a report's settings through domain commands and turns them into a ReportModel for the
 * browser client. It also rebuilds a Report from that model when it comes back as JSON, and drives
 * the printing of reports and documents. The ten-argument constructor is the display entry point:
 * it fetches the ReportOutcome, casts its controls, builds the optional SummaryDocument and fills
 * the model, including JavaScript literal strings for the settings tree, the hierarchy trees and
 * the group grid. Get reverses this for a posted model and checks the date span with CheckReport;
 * Save and GetPrintOutcome then work on the rebuilt outcome. Printing first lists the templates,
 * marks one row CHECKED and prepares it, then either loads the result locally or hands generation
 * to the report service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Allabex.Cell;
using Allabex.Core.Calculator;
using Allabex.Core.Configuration;
using Allabex.Core.Data;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjects.Abstract;
using Allabex.Core.DomainObjects.Nodes;
using Allabex.Core.Identifiers;
using Allabex.Core.Tree;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.ReportProject;
using Allabex.Webservice.Lib;
using Allabex.Webservice.Lib.LongCommands;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WebBudget
{
    /// <summary>
    /// Holds the state of one report session. ReportOutcome and ReportControls come from a server
    /// load or from Get, and most instance methods read them, so both must be set before
    /// GetPrintOutcome, Save, GetExecSQData, GetGroupModel or the tree builders are called.
    /// </summary>
    [Serializable]
    public class Report
    {
        /// <summary>
        /// Код отчета
        /// </summary>
        public string ReportCode { get; set; }

        /// <summary>
        /// Имя сформированного отчета.
        /// </summary>
        public ReportOutcome ReportOutcome { get; set; }

        /// <summary>
        /// Отчет.
        /// </summary>
        public ReportControls ReportControls { get; set; }

        /// <summary>
        /// Причина формирования отчета.
        /// </summary>
        public SummaryDocument SummaryDocument { get; set; }

        /// <summary>
        /// Идентификатор объекта для выпоняемой внутри отчета процедуры SQ.
        /// </summary>
        public string TargetCodeOnExecSQ { get; set; }

        /// <summary>
        /// Статья для печати отчета в случае вызова из табов карточек и в режиме пакетной печати
        /// </summary>
        public string LinkTemplate { get; set; }

        /// <summary>
        /// Печать на сервисе формирования печатных форм
        /// </summary>
        public bool OnService { get; set; }

        /// <summary>
        /// Модель отчета для отслуживания в js
        /// </summary>
        public ReportModel Model { get; set; }

        /// <summary>
        /// Leaves every property unset; Get uses it with an object initializer and fills only part
        /// of the state.
        /// </summary>
        public Report()
        {
            
        }

        /// <summary>
        /// Конструктор класса "Отчет".
        /// </summary>
        /// <param name="objCode">Код объекта.</param>
        /// <param name="link">Линк отчета.</param>
        /// <param name="linkVar">Линк варианта отчета.</param>
        /// <param name="docCode">Код документа, вызвавшего формирование отчета.</param>
        /// <param name="pNames">Наименование дополнительных параметров</param>
        /// <param name="pValues">Значения дополнительных параметров</param>
        /// <param name="sysLinks">Системные настройки (participants)</param>
        public Report(string objCode, string link, string linkVar, string docCode, string pNames, string pValues,
            string sysLinks, string targetCode, string formDoc, string mode)
        {
            // Must be assigned before SummaryDocumentInfo runs below, because that method copies
            // ReportCode into SummaryDocument.Code.
            ReportCode = objCode;
            // The mode argument picks the identifier shape in GetReportOutcome. link and linkVar
            // must each be empty or an integer string, otherwise int.Parse throws FormatException.
            ReportOutcome = GetReportOutcome(objCode, link, linkVar, mode);
            // The as-cast yields null when the outcome's controls are not ReportControls, and the
            // check below turns that null into an exception.
            ReportControls = ReportOutcome.ReportControls as ReportControls;
            // Yields null when formDoc is empty, so SummaryDocument is optional for the rest of
            // the object.
            SummaryDocument = SummaryDocumentInfo(docCode, pNames, pValues, sysLinks, targetCode, formDoc);
            // The singleton is read once, so the current, begin and end dates in the model all
            // come from the same instance.
            UserSqlDates usd = UserSqlDates.Instance;

            // Stops construction before the model is built, because every step that follows
            // dereferences ReportControls.
            if (ReportControls == null)
                throw new Exception(string.Format("Не определены контролы для objCode=[{0}], string link[{1}]", objCode, link));

            var rm = new ReportModel();
            rm.ObjCode = objCode;
            rm.TargetCodeOnExecSQ = targetCode;
            rm.Link = ReportControls.Link().ToString();
            rm.Mode = mode;
            rm.SaveUser = ReportControls.SaveUser;
            rm.CurrUser = UserID.Current.UID.ToString();
            rm.IsAdmin = ReportControls.IsAdmin;
            rm.IsBase = ReportControls.IsBase;
            rm.IsSystem = ReportControls.IsSystem;
            rm.IsOwner = ReportControls.IsOwner;
            rm.ShotForm = ReportControls.ShotForm;
            rm.ActiveVariant = ReportControls.GetActiveVariant();
            rm.VariantName = ReportOutcome.VariantName;
            // ToList copies each collection at this moment. If SortByOrders, which
            // GetReportTreeJSON calls later, reorders the underlying array, rm.Controls keeps the
            // order from here.
            rm.Controls = ReportControls.CommonControls().Cast<ReportCommonControl>().ToList();
            rm.SysControls = ReportControls.SystemControls().Cast<ReportSystemControls>().ToList();
            rm.Otbors = ReportControls.Otbors().Cast<ReportOtbor>().ToList();
            rm.Trees = ReportControls.Trees().Cast<ReportTree>().ToList();
            rm.Groups = ReportControls.Groups().Cast<ReportsGroup>().ToList();
            rm.Squerys = ReportControls.Squerys().Cast<ReportSquery>().ToList();
            rm.Variants = ReportControls.Variants().Cast<ReportVariant>().ToList();
            // The settings tree, one literal per hierarchy tree and the group grid are all derived
            // from the same ReportControls and ReportOutcome.
            rm.TreeJSON = GetReportTreeJSON();
            rm.TreesJSON = GetTreesJSON();
            rm.GroupModel = GetGroupModel();
            rm.Title = ReportControls.Title;
            // All three dates are formatted with the YMD pattern of CustomDateTime.
            rm.CurrData = CustomDateTime.ConvertToDMYP(usd.Current, CustomDateTime.DF.YMD);
            rm.BeginData = CustomDateTime.ConvertToDMYP(usd.Begin, CustomDateTime.DF.YMD);
            rm.EndData = CustomDateTime.ConvertToDMYP(usd.End, CustomDateTime.DF.YMD);
            rm.SummaryDocument = SummaryDocument;
            // Toolbar items come from the outcome's toolbar code. The report link is passed as an
            // int? that is null when link is empty; a non-numeric link throws here as it does in
            // GetReportOutcome.
            rm.TbItems = new ExtToolBar(ReportOutcome.ToolbarCode, Allabex.Core.DomainObjects.Adapters.BaseToolbarAdapter.Visible.Edit, 65535, 0, !Utils.IsStringEmpty(link) ? (int?)int.Parse(link) : null).extItemsTB;

            Model = rm;
        }

        /// <summary>
        /// Получить результирующий объект класса "Отчет".
        /// </summary>
        /// <param name="objCode">Код объекта.</param>
        /// <param name="link">Линк отчета.</param>
        /// <param name="linkVar">Линк варианта отчета.</param>
        /// <returns></returns>
        public static ReportOutcome GetReportOutcome(string objCode, string link, string linkVar, string mode)
        {
            // An empty string maps to a null link; anything else must parse as an int.
            int? outERLink = !Utils.IsStringEmpty(link) ? (int?)int.Parse(link) : null;
            int? variantLink = !Utils.IsStringEmpty(linkVar) ? (int?)int.Parse(linkVar) : null;
            ReportIdentifier ident;
            
            // The value "filter" builds a search identifier with a fixed base document class and
            // toolbar code. Every other mode, including null, loads the report by its link. The
            // object code and the variant link are passed in both cases.
            switch (mode)
            {
                case "filter":
                    // In filter mode the report link is dropped even if the caller supplied one;
                    // only the variant link is kept.
                    ident = new ReportIdentifier(objCode, null, null, variantLink)
                    {
                        BusinessPeriod = UserSqlDates.BusinessPeriod,
                        UserID = UserID.Current.UID,
                        BaseDocumentClass = "SQUERY_FILTER_CLASS",
                        ToolbarCode = "SQUERY_SEARCH_TOOLBAR_OBJECT",
                    };
                    break;
                default:
                    ident = new ReportIdentifier(objCode, "", outERLink, variantLink)
                    {
                        UserID = UserID.Current.UID,
                        BusinessPeriod = UserSqlDates.BusinessPeriod,
                    };
                    break;
            }
            // Only the identifier is filled in. ReportAdapter.LoadOutcome runs through
            // DomainProxy, and its result is returned unchanged.
            var args = new LoadCommandArguments(null, null, ident);
            return DomainProxy<ReportOutcome>.ExecuteCommand(new ReportAdapter().LoadOutcome, args);
        }

        /// <summary>
        /// Получить наименование, код шаблона для печати отчета.
        /// </summary>
        /// <returns></returns>
        public DataTable GetNameTemplateRep()
        {
            // The link and the active variant are read from ReportControls, so this works both on
            // a freshly loaded report and on one rebuilt by Get.
            string objCode = ReportControls.Code();
            int? reportLink = !Utils.IsStringEmpty(ReportControls.Link()) ? (int?)int.Parse(ReportControls.Link().ToString()) : null;
            int? variantReportLink = !Utils.IsStringEmpty(ReportControls.GetActiveVariant()) ? (int?)int.Parse(ReportControls.GetActiveVariant()) : null;
            PrintOutcome by = new PrintOutcome
            {
                Code = objCode,
            };
            // Uses the same positional argument layout as GetPrintOutcome, so keep the order of
            // the null slots and the true flag when changing either call.
            var args = CommandArgumentsBuilder.Create(objCode, null, reportLink, variantReportLink, null, null, true, null);
            by = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().GetNameShablons, args);


            // Returns the first template table, or null when the command returned nothing, no
            // DataTemplate or an empty DataSet. A table with zero rows is still returned.
            if (by != null && by.DataTemplate != null && by.DataTemplate.Tables.Count > 0)
                return by.DataTemplate.Tables[0];

            return null;
        }

        /// <summary>
        /// Подготовить печатную форму (активный шаблон) к выполнению в WebBudget
        /// </summary>
        /// <returns></returns>
        public PrintOutcome GetPrintOutcome()
        {
            // Performs the same template lookup as GetNameTemplateRep; the outcome returned by
            // GetNameShablons is the one marked and prepared below.
            string objCode = ReportControls.Code();
            int? reportLink = !Utils.IsStringEmpty(ReportControls.Link()) ? (int?)int.Parse(ReportControls.Link().ToString()) : null;
            int? variantReportLink = !Utils.IsStringEmpty(ReportControls.GetActiveVariant()) ? (int?)int.Parse(ReportControls.GetActiveVariant()) : null;
            PrintOutcome by = new PrintOutcome(); 
            by.Code = objCode; 
            var args = CommandArgumentsBuilder.Create(objCode, null, reportLink, variantReportLink, null, null, true, null);
            by = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().GetNameShablons, args);

            //при вызове из табов карточек и в режиме пакетной печати выбираем требуемый шаблон
            if (by.DataTemplate != null && by.DataTemplate.Tables.Count > 0 && by.DataTemplate.Tables[0].Rows.Count > 0)
            {
                // When LinkTemplate is set, only the first row whose LINK equals it is marked; for
                // LinkTemplate "17", a row with LINK=17 gets CHECKED=1, and if no row matches,
                // nothing is marked. Without LinkTemplate the first row is marked. LinkTemplate
                // goes into the filter expression as is, so it must be a value the LINK column
                // accepts.
                DataRow[] dr = !Utils.IsStringEmpty(LinkTemplate) ? by.DataTemplate.Tables[0].Select(string.Format("LINK={0}", LinkTemplate)) : by.DataTemplate.Tables[0].Select();
                if (dr.Length > 0)
                    dr[0]["CHECKED"] = 1;
            } 
            // Called only after the CHECKED mark has been written into the table held by by.
            new PrintAdapter().PrepareTemplate(by);
            

            // In service mode the report is generated remotely and the method returns null, so
            // callers get no PrintOutcome on this path.
            if (OnService)
            {
                by = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().GetOtborsForPrintService, CommandArgumentsBuilder.Create(by, ReportControls));
                args = CommandArgumentsBuilder.Create(by, ReportOutcome, UserSqlDates.BusinessPeriod, UserID.Current.UID, DocumentReportEnum.OperationMode.Data, new CellShell());
                // The using block disposes the proxy whether ExecuteLongCommand returns or throws.
                using (LongCommandProxy lc = new LongCommandProxy() { ByWebService = true })
                {
                    // Each progress event is routed to OnCommandProgress.
                    lc.OnProgress += OnCommandProgress;
                    // The service URL and the timeout are read from SystemSettings for each call.
                    args.ConnectionSettings.ServiceUrl = SystemSettings.Instance.ReportService;
                    args.ConnectionSettings.ServiceTimeout = SystemSettings.Instance.WebserviceTimeout;

                    List<string> serviceVersion = MetaPrintQueryLongCommand.GetServiceVersion();
                    object[] arguments = args.Arguments;
                    // The argument array grows by one slot, and the last slot receives a list
                    // wrapping the service version list; n arguments become n + 1, with the
                    // wrapper at index n.
                    Array.Resize(ref arguments, ((object[])args.Arguments).Length + 1);
                    arguments[arguments.Length - 1] = new List<object> { serviceVersion };
                    args.Arguments = arguments;

                    // The result of the long command is not used.
                    lc.ExecuteLongCommand<object>(Guid.Empty, new MetaPrintQueryLongCommand().ReportGenerate, args);
                }
                return null;
            }

            by = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().LoadReport, CommandArgumentsBuilder.Create(by, ReportOutcome, UserSqlDates.BusinessPeriod, UserID.Current.UID, DocumentReportEnum.OperationMode.Data, new CellShell()));
            new PrintAdapter().CopyTemplate(by);
            return by;
        }

        /// <summary>
        /// Casts the sender to LongCommandProxy, so only that proxy type may raise this event, and
        /// calls LeaveExecution on it for every progress event.
        /// </summary>
        private void OnCommandProgress(object sender, LongCommandEventArgs e)
        {
            var p = (LongCommandProxy)sender;
            p.LeaveExecution();
        }

        /// <summary>
        /// Наименования шаблонов для печати документа
        /// </summary>
        public static DataTable GetNameTemplateDoc(string docCode)
        {
            // The document code is the only argument, and the DataTable the command produces is
            // returned as is.
            return DomainProxy<DataTable>.ExecuteCommand(new PrintAdapter().GetNameTemplateDoc, CommandArgumentsBuilder.Create(docCode));
        }

        /// <summary>
        /// Подготовить печатную форму документа к выполнению в WebBudget
        /// </summary>
        /// <param name="docCode"></param>
        /// <param name="links"></param>
        /// <param name="shablon"></param>
        /// <param name="docData"></param>
        /// <returns></returns>
        public static PrintOutcome GetPrintOutcome(string docCode, List<string> links, string shablon, DataSet docData, string linkTmp)
        {
            // A null shablon becomes an empty string, so the builder always receives a string.
            shablon = shablon ?? string.Empty;

            PrintOutcome printOutcome = new PrintOutcome(); 
            printOutcome.Code = docCode;
            // Unlike the report overload, this passes the document code and shablon with no report
            // or variant links.
            var args = CommandArgumentsBuilder.Create(docCode, null, null, null, shablon, null, null, null);
            printOutcome = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().GetNameShablons, args);

            //при вызове из табов карточек и в режиме пакетной печати выбираем требуемый шаблон
            if (printOutcome.DataTemplate != null && printOutcome.DataTemplate.Tables.Count > 0 && printOutcome.DataTemplate.Tables[0].Rows.Count > 0 && !Utils.IsStringEmpty(linkTmp))
            {
                // Unlike the instance overload, nothing is marked when linkTmp is empty; the first
                // row is not picked by default.
                DataRow[] dr = printOutcome.DataTemplate.Tables[0].Select(string.Format("LINK={0}", linkTmp));
                if (dr.Length > 0)
                    dr[0]["CHECKED"] = 1;
            } 

            new PrintAdapter().PrepareTemplate(printOutcome);
            // LoadDoc receives the prepared outcome, the requested links and the caller's document
            // data.
            args = CommandArgumentsBuilder.Create(printOutcome, links, null, docData, new CellShell());
            printOutcome = DomainProxy<PrintOutcome>.ExecuteCommand(new PrintAdapter().LoadDoc, args);
            new PrintAdapter().CopyTemplate(printOutcome);
            return printOutcome;
        }

        /// <summary>
        /// Создает новый объект <see cref="Report"/> по данным из <see cref="ReportModel"/>
        /// </summary>
        public static Report Get(string jsonReportModel)
        {
            // ReportControlConverter is passed so the control lists are deserialized into the
            // concrete control types the loops below expect.
            ReportModel jsonReport = JsonConvert.DeserializeObject(jsonReportModel, typeof(ReportModel), new ReportControlConverter()) as ReportModel;
            // ReportControls takes ArrayLists, so each typed list is copied into one. variants and
            // variantRelations stay empty, and the model's Squerys are not passed on.
            ArrayList common = new ArrayList();
            ArrayList sys = new ArrayList();
            ArrayList otbors = new ArrayList();
            ArrayList trees = new ArrayList();
            ArrayList groups = new ArrayList();
            ArrayList variants = new ArrayList();
            ArrayList variantRelations = new ArrayList();

            foreach (ReportCommonControl rcc in jsonReport.Controls)
                common.Add(rcc);
            foreach (ReportSystemControls sysc in jsonReport.SysControls)
                sys.Add(sysc);
            foreach (ReportsGroup rg in jsonReport.Groups)
                groups.Add(rg);
            foreach (ReportOtbor rot in jsonReport.Otbors)
                otbors.Add(rot);
            foreach (ReportTree rt in jsonReport.Trees)
                trees.Add(rt);

            // Convert.ToInt32 gives 0 for a null Link and throws FormatException for non-numeric
            // text.
            int link = Convert.ToInt32(jsonReport.Link);
            ReportControls rc = new ReportControls(common, sys, otbors, trees, groups, variants, variantRelations, jsonReport.SaveUser, link, jsonReport.ObjCode, jsonReport.ActiveVariant, jsonReport.IsAdmin);
            // Validation runs before the outcome is built, so a period that is too long aborts Get
            // with the message from CheckReport.
            CheckReport(rc);
            // The rebuilt outcome holds only Link, the controls and, when present, GroupAndSort;
            // other data from the original load is absent.
            var ro = new ReportOutcome { Link = jsonReport.Link, ReportControls = rc };
            
            // StrGroupData is split into a table using the "#sep#" and "|" separators. The orders
            // column is then renumbered in row order, so three rows get orders 1, 2 and 3 whatever
            // values came in.
            if (!string.IsNullOrEmpty(jsonReport.StrGroupData))
            {
                ro.GroupAndSort = new DataSet();
                ro.GroupAndSort.Tables.Add(new DataTable());
                Utils.DataTableByStringValues(ro.GroupAndSort.Tables[0], jsonReport.StrGroupData, "#sep#", "#sep#", "|");
                int order = 1;
                foreach (DataRow dr in ro.GroupAndSort.Tables[0].Rows)
                    dr["orders"] = order++;
            }

            // ReportCode, LinkTemplate and OnService are left unset on the rebuilt report.
            Report toSaveReport = new Report
            {
                Model = jsonReport,
                ReportControls = rc,
                ReportOutcome = ro,
                SummaryDocument = jsonReport.SummaryDocument,
                TargetCodeOnExecSQ = jsonReport.TargetCodeOnExecSQ
            };

            return toSaveReport;
        }

        /// <summary>
        /// Throws when the span between the report's two date controls exceeds the
        /// SQUERY_MAX_PERIOD system setting. It returns without error for null controls, a missing
        /// date pair, a missing setting or a setting of 0.
        /// </summary>
        public static void CheckReport(ReportControls rcs)
        {
            string resultMessage = string.Empty;
            // Any exception inside the try is swallowed and leaves resultMessage empty, so the
            // check passes. Examples are a date value Convert.ToDateTime cannot parse, or a
            // setting that is not a ReportCommonControl.
            try
            {
                if (rcs == null)
                    return;

                List <ReportCommonControl>  controls = rcs.CommonControls().Cast<ReportCommonControl>().ToList();
                // Codes are compared after ToLower, so "DDATE1" also matches.
                ReportCommonControl ddate1 = controls.Find(p => p.Code.ToLower() == "ddate1");
                ReportCommonControl ddate2 = controls.Find(p => p.Code.ToLower() == "ddate2");
                // When either ddate1 or ddate2 is missing, ddate1 falls back to ddate_1. The next
                // line re-tests using that new ddate1, so when ddate1 is absent but both ddate2
                // and ddate_1 exist, the pair becomes ddate_1 and ddate2.
                ddate1 = ddate1 == null || ddate2 == null ? controls.Find(p => p.Code.ToLower() == "ddate_1") : ddate1;
                ddate2 = ddate1 == null || ddate2 == null ? controls.Find(p => p.Code.ToLower() == "ddate_2") : ddate2;
                if (ddate1 == null || ddate2 == null)
                    return;

                foreach (ReportSystemControls srcs in rcs.SystemControls())
                {
                    if (srcs.Code == "SQUERY_MAX_PERIOD")
                    {
                        // The setting is cast to ReportCommonControl to read its Value; a
                        // converted value of 0 disables the limit.
                        int maxPeriod = Allabex.Core.Calculator.Utils.ConvertToInt(((ReportCommonControl)srcs).Value);
                        if (maxPeriod != 0)
                        {
                            // Only whole days are counted: a 45-day span with maxPeriod 31 sets
                            // the message and stops the loop, while exactly 31 days passes. A
                            // negative span, where the second date comes first, never exceeds the
                            // limit.
                            if ((Convert.ToDateTime(ddate2.Value) - Convert.ToDateTime(ddate1.Value)).Days > maxPeriod)
                            {
                                resultMessage = string.Format("#msg#Период формирования отчета превышает максимальный доступный. Администратором задан максимальный период дней равный {0}.", maxPeriod);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // The exception is raised outside the try, so the empty catch above cannot swallow it.
            if (!Utils.IsStringEmpty(resultMessage))
                throw new Exception(resultMessage);
        }

        /// <summary>
        /// Формирование значения у системной настройки 636 "Причина формирования документа"
        /// </summary>
        /// <param name="docCode">Код объекта документа</param>
        /// <param name="pNames">Имена дополнительных параметров</param>
        /// <param name="pValues">Значения дополнительных параметров</param> 
        /// <param name="sysLinks">грид участвующих в формировании объектов</param>
        /// <param name="targetCode">Идентификатор объекта для проведения проверки наличия объекта</param> 
        public SummaryDocument SummaryDocumentInfo(string docCode, string pNames, string pValues, string sysLinks, string targetCode, string formDoc)
        {
            // formDoc acts only as a switch: any non-empty value creates the summary, and its
            // content is not used.
            if(string.IsNullOrEmpty(formDoc))
                return null;

            // FormSLink is 1 when sysLinks is non-empty and 0 otherwise, and ShowProtocol is
            // always 1. For Links, ",12,34," trims to "12,34" and gives [12, 34]; an empty segment
            // such as "12,,34" or a non-numeric part makes int.Parse throw.
            return new SummaryDocument()
            {
                Code = ReportCode,
                FormSLink = string.IsNullOrEmpty(sysLinks) ? 0: 1,
                Parametrs = pNames,
                Values = pValues,
                ObjCode = docCode,
                ShowProtocol = 1,
                Links = !string.IsNullOrEmpty(sysLinks) ? sysLinks.Trim(',').Replace(" ", " ").Split(',').Select(a => int.Parse(a)).ToList() : null
            };
        }

        /// <summary>
        /// Получить данные процедуры Execsq
        /// </summary>
        /// <returns></returns>
        public string[] GetExecSQData()
        {
            // Only SummaryDocument is set on the identifier; the command also receives the whole
            // ReportOutcome.
            ReportIdentifier ident = new ReportIdentifier();
            ident.SummaryDocument = SummaryDocument;
            var args = CommandArgumentsBuilder.Create(ReportOutcome, ident);
            object[] result = DomainProxy<object[]>.ExecuteCommand(new PrintAdapter().GetDataExecSQ, args);
            //возвращает наименование процедуры для формы(w_din_form), наименование процедуры для списка(w_din_grid), имя первого датасорса в случае списка закладокTba или null в случае списка, параметры процедуры w_din_grid
            string[] data = new string[4] { "", "", "", "-1" };
            // The default array is returned unless the first result is a
            // SchemableRelationalOutcome with at least one table.
            if (result[0] is SchemableRelationalOutcome && (result[0] as SchemableRelationalOutcome).Data != null && (result[0] as SchemableRelationalOutcome).Data.Tables.Count > 0)
            {
                // TargetCodeOnExecSQ takes priority. SummaryDocument.ObjCode is used when it is
                // empty, so SummaryDocument must be non-null in that case.
                data = FormData.PrepareDataByEditDocSp(Utils.IsStringEmpty(TargetCodeOnExecSQ) ? SummaryDocument.ObjCode : TargetCodeOnExecSQ, (result[0] as SchemableRelationalOutcome));
            }
            return data;
        }

        /// <summary>
        /// Сохраняет измененные данные в базе
        /// </summary>
        public SaveResult Save()
        {
            // SaveUser is read through a cast to ReportControls; both the constructor and Get
            // store a ReportControls instance there.
            var args = CommandArgumentsBuilder.Create(ReportOutcome, (ReportOutcome.ReportControls as ReportControls).SaveUser, UserID.Current.UID);
            return DomainProxy<SaveResult>.ExecuteCommand(new ReportAdapter().SaveChanges, args);
        }

        /// <summary>
        /// Maps "tree" and "group" to their modes; any other string, null included, yields Filter.
        /// </summary>
        public static DocumentReportEnum.VariantMode VariantMode(string mode)
        {
            switch (mode)
            {
                case "tree":
                    return DocumentReportEnum.VariantMode.Tree;
                case "group":
                    return DocumentReportEnum.VariantMode.Group;
                default:
                    return DocumentReportEnum.VariantMode.Filter;
            }
        }

        /// <summary>
        /// Сохраняет данные варианта отчета в базе и возвращает новые данные настроек варианта
        /// </summary>
        public static object SaveVariant(string linkVariant, string linkBaseVariant, string linkSaveVariant, string linkState, string user, string mode)
        {
            // Only "tree" returns a tree literal string. Every other mode, "filter" included, goes
            // to the group variant and returns a grid model, hence the object return type.
            switch (mode)
            {
                case "tree":
                    return SaveTreeVariant(linkVariant, linkBaseVariant, linkSaveVariant, linkState, user);
                default:
                    return SaveGroupVariant(linkVariant, linkBaseVariant, linkSaveVariant, linkState, user);
            }
        }

        /// <summary>
        /// Загрузка/сохранение иерархии для отчета
        /// </summary>
        public static string SaveTreeVariant(string linkVariant, string linkBaseVariant, string linkSaveVariant, string linkState, string user)
        {
            // All four links must be integer strings. The first table of the returned DataObject
            // is turned into a two-level tree literal by the DataTable overload of
            // GetOneTreesJSON.
            var args = CommandArgumentsBuilder.Create(int.Parse(linkVariant), int.Parse(linkBaseVariant), int.Parse(linkSaveVariant), int.Parse(linkState), string.Empty, DocumentReportEnum.VariantMode.Tree, user);
            var dataObject = DomainProxy<DataObject>.ExecuteCommand(new ReportAdapter().SelectVariant, args);
            return GetOneTreesJSON(dataObject.Data.Tables[0]);
        }

        /// <summary>
        /// Сохранение группы для отчета
        /// </summary>
        public static object SaveGroupVariant(string linkVariant, string linkBaseVariant, string linkSaveVariant, string linkState, string user)
        {
            // Makes the same SelectVariant call as SaveTreeVariant but in Group mode, and turns
            // the first table into a grid model.
            var args = CommandArgumentsBuilder.Create(int.Parse(linkVariant), int.Parse(linkBaseVariant), int.Parse(linkSaveVariant), int.Parse(linkState), string.Empty, DocumentReportEnum.VariantMode.Group, user);
            var dataObject = DomainProxy<DataObject>.ExecuteCommand(new ReportAdapter().SelectVariant, args);
            return GetGroupModel(dataObject.Data.Tables[0]);
        }

        /// <summary>
        /// Получает модель грида из данных <see cref="Report.ReportOutcome.GroupAndSort"/>
        /// </summary>
        public ExtJSPattern.ExtGridModel GetGroupModel()
        {
            // Returns null when nothing was loaded into GroupAndSort; the constructor stores that
            // null in rm.GroupModel as is.
            if (ReportOutcome.GroupAndSort == null || ReportOutcome.GroupAndSort.Tables.Count == 0)
                return null;
            return GetGroupModel(ReportOutcome.GroupAndSort.Tables[0]);
        }

        /// <summary>
        /// Получает модель грида из данных <see cref="DataTable"/>
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static ExtJSPattern.ExtGridModel GetGroupModel(DataTable dt)
        {
            // Every column is first hidden and locked. Then only "checked" and "name" are moved to
            // the front and shown, so the client sees exactly two columns: a 30-wide editable
            // checkbox column headed "M" and a 350-wide name column.
            var g = new ExtJSPattern.ExtGridModel(dt);
            var cm = g.ExtColumnModelOBJ;
            foreach (ExtJSPattern.ExtColumn c in g.ExtColumnModel)
            {
                c.hidden = true;
                c.editable = false;
            }

            ExtJSPattern.ExtColumn ext = cm.MoveExtColumn("checked", 0);
            ext.crenderer = "extColumn_checkbox";
            ext.editable = true;
            ext.hidden = false;
            ext.header = "M";
            ext.width = 30;
            ext.align = "center";


            ext = cm.MoveExtColumn("name", 1);
            ext.header = "Наименование";
            ext.hidden = false;
            ext.width = 350;
            
            // The row arrays are built against the final column model, after both moves.
            g.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(dt, cm);
            g.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            g.ID = "grGroup";
            g.IsExistRowNumberer = false;
            return g;
        }

        /// <summary>
        /// Builds a template-choice grid with "obj_name" and "shablon" first, each 150 wide and
        /// left-aligned. Unlike GetGroupModel, visibility is set after the moves, by hiding every
        /// column whose id is neither of those two.
        /// </summary>
        public static ExtJSPattern.ExtGridModel GetTemplateGridModel(DataTable dt)
        {
            var g = new ExtJSPattern.ExtGridModel(dt);
            var cm = g.ExtColumnModelOBJ;

            ExtJSPattern.ExtColumn ext = cm.MoveExtColumn("obj_name", 0);
            ext.header = "Шаблон";
            ext.width = 150;
            ext.align = "left";

            ext = cm.MoveExtColumn("shablon", 1);
            ext.header = "Наименование шаблона";
            ext.width = 150;
            ext.align = "left";

            foreach (ExtJSPattern.ExtColumn c in g.ExtColumnModel)
                c.hidden = c.id != "shablon" && c.id != "obj_name";

            g.ArrData = ExtJSPattern.ExtGridModel.GetArrayData(dt, cm);
            g.m_sourceMode = ExtJSPattern.ExtGridModel.SOURCEMODE.CLIENT;
            g.ID = "grTemplates";
            return g;
        }

        /// <summary>
        /// In short form, controls flagged Save are hidden from the settings tree unless they are
        /// DATEBOX controls; outside short form every control is shown.
        /// </summary>
        bool ShowControl(ReportCommonControl rcc)
        {
            if (ReportControls.ShotForm && rcc.Save && rcc.ControlType != "DATEBOX")
                return false;

            return true;
        }
        
        /// <summary>
        /// Builds the navigation tree as group nodes for settings, system settings, trees,
        /// grouping, queries and filters, each with leaf children. Trees, grouping and queries are
        /// left out in short form. Strings use single quotes, so the result is a JavaScript literal
        /// for the client, not strict JSON.
        /// </summary>
        private string GetReportTreeJSON()
        {
            StringBuilder strH = new StringBuilder("[");
            StringBuilder str = new StringBuilder("");

            if (ReportControls.CommonControls().Length > 0)
            {
                // Sorts the common controls before they are listed, so the leaf order follows that
                // sort.
                ReportControls.SortByOrders();
                // Each leaf ends with a comma, and the "x_unused" marker appended after the loop
                // lets the final Replace calls drop it; "{a},{b},x_unused" becomes "{a},{b}", and
                // a section with no visible controls ends with empty children.
                foreach (ReportCommonControl rcc in ReportControls.CommonControls().Cast<ReportCommonControl>().Where(rcc => ShowControl(rcc)))
                    str.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':1,'expanded':true,'iconCls':'nav_ic_settings'}},", rcc.Name, rcc.Code);
                str.Append("x_unused");
                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группа настроек", ReportElementEnum.Settings, ReportElementEnum.Settings, str);
            }

            if (ReportControls.SystemControls().Length > 0)
            {
                str = new StringBuilder("");
                // System controls are cast to ReportCommonControl for ShowControl and back to
                // ReportSystemControls to read the User value.
                foreach (ReportCommonControl rcc in ReportControls.SystemControls().Cast<ReportCommonControl>().Where(rcc => ShowControl(rcc)))
                    str.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','sysnastr_user':'{2}','leaf':1,'expanded':true,'iconCls':'nav_ic_settings'}},", rcc.Name, rcc.Code, ((ReportSystemControls)rcc).User);
                str.Append("x_unused");
                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группа системных настроек", ReportElementEnum.SystemSettings, ReportElementEnum.SystemSettings, str);
            }

            if (!ReportControls.ShotForm && ReportControls.Trees().Length > 0 && ReportControls.Trees().Length > 0)
            {
                str = new StringBuilder("");
                foreach (ReportTree rt in ReportControls.Trees())
                    str.AppendFormat("{{'text':'{0}','x_code':'{1}','x_type':'tree','id':'{1}','leaf':1,'expanded':true,'iconCls':'nav_ic_tree'}},", rt.Name, rt.Code);
                str.Append("x_unused");
                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группа иерархических отборов", ReportElementEnum.Trees, ReportElementEnum.Trees, str);
            }

            if (!ReportControls.ShotForm && ReportControls.Groups().Length > 0 && ReportControls.Groups().Length > 0)
            {
                str = new StringBuilder("");
                // Only the first group is shown, with the id "GROUP" plus its link. No trailing
                // comma or marker is added because there is exactly one child.
                str.AppendFormat("{{'text':'{0}','x_code':'{1}','x_type':'group','id':'{1}','leaf':1,'expanded':true,'iconCls':'nav_ic_group'}}",
                    ((ReportsGroup)ReportControls.Groups().GetValue(0)).Name,
                    "GROUP" + ((ReportsGroup)ReportControls.Groups().GetValue(0)).Link);

                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группировка и сортировка", ReportElementEnum.Groups, ReportElementEnum.Groups, str);
            }

            if (!ReportControls.ShotForm && ReportControls.Squerys().Length > 0)
            {
                str = new StringBuilder("");
                // checkstate is written as the CheckState enum name, Checked or Unchecked. The
                // icon is filter_empty when no links are selected or SelectedLinks ends with "-
                // 0", and filter_on otherwise.
                foreach (ReportSquery rsq in ReportControls.Squerys())
                    str.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{2}','key':'{2}','checkstate':'{3}','leaf':1,'expanded':true,'iconCls':'nav_ic_{4}'}},",
                        rsq.Name,
                        rsq,
                        rsq.Code,
                        rsq.Check ? CheckState.Checked : CheckState.Unchecked,
                        !rsq.IsSelectedLinks || rsq.SelectedLinks.EndsWith("- 0") ? "filter_empty" : "filter_on");
                str.Append("x_unused");
                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группа запросов", ReportElementEnum.Squerys, ReportElementEnum.Squerys, str);
            }

            if (ReportControls.Otbors().Length > 0)
            {
                str = new StringBuilder("");
                // Hidden filters are skipped. In short form only filters that are not BaseCheck
                // and are either unchecked or viewed by an admin appear. The icon is filter_xor_on
                // for excluding filters, filter_on when links are selected and filter_empty
                // otherwise.
                foreach (ReportOtbor ro in ReportControls.Otbors().Cast<ReportOtbor>().Where(ro => !ro.NotVisible && (!ReportControls.ShotForm || (!ro.BaseCheck && (ReportOutcome.IsAdmin || !ro.Check)))))
                    str.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{2}','key':'{2}','checked':{3},'leaf':1,'expanded':true,'iconCls':'nav_ic_{4}'}},",
                        ro.Name,
                        ro,
                        ro.Code,
                        ro.Check ? "true" : "false",
                        ro.Excluding ? "filter_xor_on" : ro.IsSelectedLinks ? "filter_on" : "filter_empty");
                str.Append("x_unused");
                strH.AppendFormat("{{'text':'{0}','tag_':'{1}','id':'{1}','leaf':0,'Key':'{2}','expanded':true,'children':[{3}]}},", "Группа отборов", ReportElementEnum.Otbors, ReportElementEnum.Otbors, str);
            }
            // The marker also trails the last group node. ",x_unused" removes every trailing comma
            // and a bare "x_unused" covers empty lists, so with no groups at all the result is
            // "[]". Carriage returns become spaces, and newlines and NUL characters are removed,
            // so the literal stays on one line.
            return strH.Append("x_unused").Replace(",x_unused", "").Replace("x_unused", "").Append("]").ToString()
                        .Replace("\r", " ").Replace("\n", "").Replace("\0", "");
        }

        private List<string> GetTreesJSON()
        {
            // Produces one literal per tree, in Trees() order. Each tree's outcome is looked up in
            // HierarchicalTrees by name, and its root output is wrapped in brackets because
            // GetOneTreesJSON returns a root's children without an enclosing node.
            return ReportControls.Trees().Cast<ReportTree>().Select(rt => "[" + GetOneTreesJSON(((ReportOutcome.HierarchicalTrees[rt.Name] as NavigationTreeOutcome).Tree).Root).Replace("\r", " ").Replace("\n", "").Replace("\0", "") + "]").ToList();
        }

        public static string GetOneTreesJSON(INode<INavigationItem> inode)
        {
            // Recursion stops at non-root leaves, which become leaf nodes with the id "ot" plus
            // the code; checked is true when Access equals 1. A root with no children yields an
            // empty string, which becomes "[]" after wrapping.
            if (!inode.HasChild && !inode.IsRoot)
                return string.Format("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'nav_ic_currency','expanded':true,'checked':{2}}}",
                    inode.Data.Code,
                    EscapeScriptLiteral(inode.Data.Name),
                    Utils.IsStringsEqual(inode.Data.Access, 1) ? "true" : "false");

            StringBuilder strChildren = new StringBuilder();
            // child.IsLast decides whether a comma follows, so no trailing comma is produced.
            foreach (INode<INavigationItem> child in inode.DirectChildren.Nodes)
                strChildren.Append(GetOneTreesJSON(child) + (child.IsLast ? "" : ","));
            
            // Inner nodes wrap their children in a bag node, while the root returns only the
            // joined children.
            if (!inode.IsRoot)
                return string.Format("{{'id':'ot{0}','text':'{1}','leaf':0,'iconCls':'nav_ic_bag','expanded':true,'children':[{2}],'checked':{3}}}",
                             inode.Data.Code,
                             EscapeScriptLiteral(inode.Data.Name),
                             strChildren,
                             Utils.IsStringsEqual(inode.Data.Access, 1) ? "true" : "false");
            
            return strChildren.ToString();
        }

        /// <summary>
        /// Escapes a value for a single-quoted JavaScript string; null gives an empty string.
        /// Backslashes are doubled first, so the ones added for quotes are not doubled again, and a
        /// name like A'B becomes A\'B. Angle brackets become \x3C and \x3E so text such as a
        /// closing script tag cannot end an enclosing script block, and line breaks become \r and
        /// \n escapes.
        /// </summary>
        private static string EscapeScriptLiteral(object value)
        {
            string s = Convert.ToString(value) ?? string.Empty;
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
                    .Replace("<", "\\x3C").Replace(">", "\\x3E").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Builds a two-level tree from a variant table: rows with ORDERS &gt; 0 are parents, and
        /// rows whose LINK_SELF equals a parent's LINK are its children. Each child's checked flag
        /// is taken from its parent's CHECKED value, and names are escaped.
        /// </summary>
        public static string GetOneTreesJSON(DataTable dt)
        {
            StringBuilder tmpStr = new StringBuilder("[");
            DataRow[] drs_Parents = dt.Select("ORDERS>0");
            for (int i = 0; i < drs_Parents.Length; i++)
            {
                StringBuilder children = new StringBuilder("[");
                // The parent's LINK value is inserted into the filter expression as is.
                DataRow[] drs_Childs = dt.Select(string.Format("[LINK_SELF]={0}", drs_Parents[i]["LINK"]));
                for (int j = 0; j < drs_Childs.Length; j++)
                {
                    children.AppendFormat("{{'id':'ot{0}','text':'{1}','leaf':1,'iconCls':'nav_ic_currency','expanded':true,'checked':{2}}},", drs_Childs[j]["LINK"], EscapeScriptLiteral(drs_Childs[j]["NAME"]), Utils.IsStringsEqual(drs_Parents[i]["CHECKED"], 1) ? "true" : "false");
                }
                // The inner marker removal closes the child array, so a parent with no children
                // gets 'children':[].
                children.Append("x_unused]").Replace(",x_unused", "").Replace("x_unused", "");
                tmpStr.AppendFormat("{{'id':'ot{0}','text':'{1}','leaf':0,'iconCls':'nav_ic_bag','expanded':true,'checked':{2},'children':{3}}},", drs_Parents[i]["LINK"], EscapeScriptLiteral(drs_Parents[i]["NAME"]), Utils.IsStringsEqual(drs_Parents[i]["CHECKED"], 1) ? "true" : "false", children);
            }
            // The outer marker removal and line-break cleanup work as in GetReportTreeJSON, so a
            // table with no parent rows gives "[]".
            return tmpStr.Append("x_unused]").Replace(",x_unused", "").Replace("x_unused", "").ToString()
            .Replace("\r", " ").Replace("\n", "").Replace("\0", "");
        }
    }
}
