/*
 * Produces printed reports for the web client and reports their outcome. GridPrint gathers grid
 * data through DataSource and column settings from the '|'-separated settings string, then runs
 * the generator. ReportGenerate runs the generator for a prepared print outcome. Both produce a
 * GeneratorResult, which ClientGeneratorResult turns into a two-element array of a status word and
 * a message or file path. Output folders depend on whether the format is Excel.
 */
using System;
using System.Data;
using Allabex.Core.DomainObjects;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.DomainObjects.Adapters;
using Allabex.Meta.DomainObjects.OutcomeIdentifiers;
using Allabex.Core.Data;
using Allabex.Core.ReportGenerator.Base;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Allabex.Core.ReportManager;
using Allabex.Core.ReportManager.Enumerators;
using System.IO;
using Allabex.Webservice.Lib;
using WebBudget;

namespace WebBudget
{
    [Serializable]
    public class UtilsReport
    {
        /// <summary>
        /// Форматированная печать списка.
        /// </summary>
        /// <param name="code">Код настройки</param>
        /// <param name="cHeader">Заголовок</param>
        /// <param name="cFooter">Сноска</param>
        /// <param name="bTotal">Выворачивать итоги</param>
        /// <returns></returns>
        public static object[] GridPrint(string code, string mode, string refsCache, string strData, string settings, string links, string cHeader, string cFooter, string bTotal)
        {
            DataSet od = DataSource(mode, refsCache, strData, links);
            DataTable nastr = PrintAdapter.GetDefaultNastr().Tables[0];
            ReportFormatEnum reportTypeNastr = PrintAdapter.GetReportFormat(UsersSettings.GetObjPropValue("NASTR_SERVER_REPORT_MODE", "case_value", 0));
            
            string generatePath = PathProvider.Current.UserRepGenPhisical(reportTypeNastr == ReportFormatEnum.Excel);
            
            string webPath = PathProvider.Current.UserRepGenVirtual(reportTypeNastr == ReportFormatEnum.Excel);

            cHeader = Utils.IsStringEmpty(cHeader) ? "" : cHeader;
            cFooter = Utils.IsStringEmpty(cFooter) ? "" : cFooter;
            bTotal = Utils.IsStringEmpty(bTotal) ? "0" : bTotal;

            // The settings sections are 0 column names, 1 titles, 2 widths, 3 alignments and 5
            // type codes, each '^'-separated. Section 4 is not read, and fewer than six sections
            // throws.
            string cnamesv = settings.Split('|')[0];
            List<string> listColumnNames = cnamesv.Split('^').ToList();

            string naimss = settings.Split('|')[1];
            List<string> listNames = naimss.Split('^').ToList();

            string cshirks = settings.Split('|')[2];
            List<string> listWidhts = cshirks.Split('^').ToList();

            string caligns = settings.Split('|')[3];
            List<string> listAligns = caligns.Split('^').ToList();

            string cimgs = settings.Split('|')[5];
            List<string> listImgs = cimgs.Split('^').ToList();

            for(int i = 0; i < listImgs.Count; i++)
            {
                listImgs[i] = Utils.DataTypeChar(listImgs[i]);
            }

            var arguments = CommandArgumentsBuilder.Create(code, cHeader, cFooter, bTotal, listColumnNames, listNames, listWidhts, listAligns, listImgs);
            DataSet ds = DomainProxy<DataSet>.ExecuteCommand(
                new DomainCommand<DataSet>((new PrintAdapter()).GetSpisokProp), arguments);

            // The data set is passed to the template only when the layout uses grouping.
            Allabex.Core.ReportManager.TemplateClass tc = new Allabex.Core.ReportManager.TemplateClass(ds, String.Empty,
                (Allabex.Core.ReportManager.TemplateClass.CheckGroupingModeTemplate(ds)) ? od : null);

            Allabex.Core.ReportGenerator.Base.Generator generator = new Allabex.Core.ReportGenerator.Base.Generator(nastr);
            List<string> outFiles;
            GeneratorResult gr;

            // Generate runs before Protocol and Result are read, so outFiles is already set.
            try
            {
                gr = new GeneratorResult
                {
                    Status = generator.Generate(od, tc, reportTypeNastr, generatePath, webPath, out outFiles),
                    Protocol = generator.Protocol,
                    Result = outFiles,
                    Format = reportTypeNastr,
                    
                };
            }
            catch (Exception)
            {
                // The exception is not stored here, so ClientGeneratorResult reports this case
                // through the protocol branch.
                gr = new GeneratorResult
                {
                    Status = GenerateStatusEnum.EXCEPTION,
                    Protocol = generator.Protocol,
                    Format = reportTypeNastr
                };
            }
            return ClientGeneratorResult(gr);
        }


        /// <summary>
        /// In "list" mode, data comes from the cached list with the given ID. Without links, the
        /// whole table is copied; with links, only rows whose CloseCode column matches a link are
        /// kept. In any other mode, the table is parsed from strData.
        /// </summary>
        public static DataSet DataSource(string mode, string lpID, string strData, string links)
        {
            DataSet ds = new DataSet();

            if (mode == "list")
            {
                List list = List.Get(lpID);
                if (list == null) throw new Exception(String.Format("Ошибка получения списка [{0}]", lpID));
                if (Utils.IsStringEmpty(links))
                {
                    ds.Tables.Add(list.SourceDT.Copy());
                    return ds;
                }
                string[] la = links.Split(',');
                string key = list.CloseCode;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < la.Length; i++)
                {
                    // Numeric links are left unquoted and others are quoted with doubled
                    // apostrophes. For example, links "12,AB" with key CODE give "CODE=12 OR
                    // CODE='AB' OR ".
                    if (!Utils.IsStringEmpty(la[i])) sb.AppendFormat(Int32.TryParse(la[i], out _) ? "{0}={1} OR " : "{0}='{1}' OR ", key, la[i].Replace("'", "''"));
                }
                DataTable dtTargetList = list.SourceDT.Clone();
                ds.Tables.Add(dtTargetList);
                // Removes the trailing " OR " (4 characters).
                string filter = (sb.Length > 0) ? sb.Remove(sb.Length - 4, 4).ToString() : "";
                // If every link entry is empty, an empty clone of the table is returned.
                if (Utils.IsStringEmpty(filter)) return ds;
                DataRow[] rows = list.SourceDT.Select(filter);
                for (int i = 0; i < rows.Length; i++)
                {
                    // Copying ItemArray adds detached copies, because a row cannot belong to two
                    // tables.
                    dtTargetList.Rows.Add(rows[i].ItemArray);
                }
            }
            else
            {
                ds.Tables.Add();
                Utils.DataTableByStringValues(ds.Tables[0], strData, "#sep#", "#sep#", "|");
            }
            return ds;
        }

        /// <summary>
        /// The string "1" selects the Excel folder. The result joins the virtual folder and the
        /// bare file name with '/', for example "C:\rep\a.xls" becomes "&lt;virtual&gt;/a.xls".
        /// </summary>
        public static string GetVirtPathReport(string fnFullPhis, string reportTypeNastr)
        {
            FileInfo fi = new FileInfo(fnFullPhis);
            string WebPath = PathProvider.Current.UserRepGenVirtual(reportTypeNastr == "1");
            return String.Format("{0}/{1}", WebPath, fi.Name);
        }

        public static string GetVirtPathReport(string fnFullPhis, ReportFormatEnum format)
        {
            FileInfo fi = new FileInfo(fnFullPhis);
            string WebPath = PathProvider.Current.UserRepGenVirtual(ReportFormatEnum.Excel == format);
            return String.Format("{0}/{1}", WebPath, fi.Name);
        }

        public static GeneratorResult ReportGenerate(Allabex.Meta.DomainObjects.PrintOutcome po)
        {
            GeneratorResult gr;

            // A bad input status or a preset generate status skips generation. That status is
            // returned with a protocol holding one empty line and no files.
            if (po.TaskArguments.InputErrorStatusCode != GenerateErrorStatusEnum.SUCCESSFUL || po.TaskArguments.InputGenerateStatusCode != GenerateStatusEnum.NONE)
            {
                gr = new GeneratorResult();
                gr.Status = po.TaskArguments.InputGenerateStatusCode;
                gr.Protocol = new Protocol();
                gr.Protocol.Add(String.Empty);
                gr.Format = po.TaskArguments.ReportBaseParameters.ReportFormat;
                gr.PO = po;
                return gr;
            }

            string generatePath = PathProvider.Current.UserRepGenPhisical(po.TaskArguments.ReportBaseParameters.ReportFormat == ReportFormatEnum.Excel);
            string webPath = PathProvider.Current.UserRepGenVirtual(po.TaskArguments.ReportBaseParameters.ReportFormat == ReportFormatEnum.Excel);

            Allabex.Core.ReportGenerator.Base.Generator generator = new Allabex.Core.ReportGenerator.Base.Generator(po.TaskArguments.ReportData.PrintDataSets.Nastr);

            try
            {
                return gr = new GeneratorResult
                {
                    Status = generator.Generate(po.TaskArguments, generatePath, webPath, out List<string> outFiles),
                    Protocol = generator.Protocol,
                    Result = outFiles,
                    Format = po.TaskArguments.ReportBaseParameters.ReportFormat,
                    PO = po 
                };
            }
            catch (Exception ex)
            {
                // Here Protocol stays null and the exception is kept, which ClientGeneratorResult
                // relies on to pick its first branch.
                return gr = new GeneratorResult
                {
                    Status = GenerateStatusEnum.EXCEPTION,
                    exception = ex,
                    Format = po.TaskArguments.ReportBaseParameters.ReportFormat,
                    PO = po
                };
            }
        }

        /// <summary>
        /// Branches are checked in this order. EXCEPTION with a stored exception gives ERROR with
        /// the exception text. EXCEPTION or NONE gives ERROR with the protocol. ERROR or WARNING
        /// gives INFO. Anything else gives PRINT with the first output file.
        /// </summary>
        public static object[] ClientGeneratorResult(GeneratorResult gr)
        {
            // errmsg comes from the outcome's input protocol, with newlines turned into "<br>". It
            // stays empty when there is no outcome, as with GridPrint.
            string errmsg = gr.PO == null ? String.Empty : gr.PO.TaskArguments.InputProtocol.ToString().Replace(Environment.NewLine, "<br>");
            if (gr.Status == GenerateStatusEnum.EXCEPTION && gr.exception != null)
            {
                return new object[] { "ERROR", String.Format("#err#Ошибка вызова модуля 'ПЕЧАТЬ'. {1} <br> {0}", gr.exception, errmsg) };
            }
            if (gr.Status == GenerateStatusEnum.EXCEPTION || gr.Status == GenerateStatusEnum.NONE)
            {
                return new object[] { "ERROR", String.Format("#err#Ошибка вызова модуля 'ПЕЧАТЬ'. {0} <br> {1}", errmsg, gr.Protocol.ToString()) };
            }
            if (gr.Status == GenerateStatusEnum.ERROR || gr.Status == GenerateStatusEnum.WARNING)
            {
                return new object[] { "INFO", Utils.AddJSScriptsSource(String.Format("#msg#{0} <br> {1}", errmsg, gr.Protocol.ToString())) };
            }
            // Only the first generated file is returned, as a virtual path.
            return new object[] { "PRINT", GetVirtPathReport(gr.Result[0], gr.Format) };
        }

    }

    /// <summary>
    /// Outcome of one generation run: output files, protocol, status, format, any caught exception,
    /// and the print outcome it came from.
    /// </summary>
    [Serializable]
    public class GeneratorResult
    {
        public List<string> Result { get; set; }

        public Protocol Protocol { get; set; }

        public GenerateStatusEnum Status { get; set; }

        public ReportFormatEnum Format { get; set; }

        public Exception exception { get; set; }

        public PrintOutcome PO { get; set; }
    }

}
