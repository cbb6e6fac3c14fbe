/*
 * Runs a report print as a long command on the report service that the fixture started, then lists
 * it and cancels it. The test first sets ApplicationContext.Current to a stub user that supplies
 * the user name. One proxy executes the command under a fresh id. A second proxy, built with that
 * id, lists the command and cancels it, and a second cancel must fail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Allabex.Core;
using Allabex.Core.Collections;
using Allabex.Core.Collections.Models;
using Allabex.Core.Data;
using Allabex.Meta.DomainObjects;
using Allabex.Meta.ReportGenerator.Service;
using Allabex.Webservice.Lib.LongCommands;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// The report service route (Report.GetPrintOutcome with OnService, ReportSrvList): a long
    /// command run, listed and cancelled on the report service through LongCommandProxy.
    /// </summary>
    [Collection("site")]
    public class ReportServiceTests
    {
        private readonly SiteFixture site;

        public ReportServiceTests(SiteFixture site) { this.site = site; }

        [Fact]
        public void AReportPrintedOnTheServiceIsListedWithItsStateAndCancelled()
        {
            // Set before the arguments and proxy are built. Of the User stub's members, only
            // UserName is given a value.
            ApplicationContext.Current = new User { UserName = "budget" };
            // The trailing list passes MetaPrintQueryLongCommand's service version with the
            // command arguments.
            var args = CommandArgumentsBuilder.Create(new PrintOutcome { Code = "SQUERY_PAY_REGISTER", TaskArguments = new ReportTaskArguments() },
                new ReportOutcome { Link = "1040" }, new List<object> { MetaPrintQueryLongCommand.GetServiceVersion() });
            args.ConnectionSettings = new ConnectionSettings
            {
                ConnectionString = "Data Source=127.0.0.1," + site.DbPort + ";User ID=budget;Password=budget",
                ServiceUrl = "http://127.0.0.1:" + site.ReportPort,
            };
            // The id names the command on the service. The second proxy uses it to find the
            // command again in the list and to cancel it.
            Guid id = Guid.NewGuid();
            var progress = new List<string>();
            using (var proxy = new LongCommandProxy { ByWebService = true })
            {
                // Progress messages are collected and checked only after the first proxy is
                // disposed.
                proxy.OnProgress += (s, e) => progress.Add(e.Message);
                // .Result blocks until the service finishes the command and returns the filled
                // PrintOutcome.
                var printed = (PrintOutcome)proxy.ExecuteLongCommand<object>(id, new MetaPrintQueryLongCommand().ReportGenerate, args).Result;
                DataTable rows = printed.TaskArguments.ReportData.PrintDataSets.Data.Tables[0];
                // The SUMMA values are compared in row order, so both the sums and their order
                // must match.
                Assert.Equal(new[] { 152340.5m, 4120m }, rows.Rows.Cast<DataRow>().Select(r => (decimal)r["SUMMA"]));
            }
            Assert.Equal(new[] { "Начато выполнение команды", "Команда выполнена" }, progress);
            // Built with the id, so GetCommandsList and CancelExecution address the command run
            // above.
            using (var proxy = new LongCommandProxy(id) { ByWebService = true })
            {
                DataSet list = proxy.GetCommandsList(args).Data;
                // Table 0 holds the commands: the row filter picks this id's row, and Single fails
                // if there is none or more than one.
                Assert.Equal("Выполнена", list.Tables[0].Select("ID='" + id + "'").Single()["STATE"]);
                // Table 1 describes the list's columns. The STATE column carries its caption.
                Assert.Equal("Состояние", list.Tables[1].Select("COLUMN='STATE'").Single()["CAPTION"]);
                proxy.CancelExecution(args);
                // After the cancel the id no longer appears among the listed commands.
                Assert.Empty(proxy.GetCommandsList(args).Data.Tables[0].Select("ID='" + id + "'"));
                // Cancelling an id the service no longer knows throws. The message carries the
                // "#msg#" prefix and the service's name before the id.
                var again = Assert.Throws<InvalidOperationException>(() => proxy.CancelExecution(args));
                Assert.Equal("#msg#Сервис отчётов: Команда не найдена: " + id, again.Message);
            }
        }

        /// <summary>The signed-in user whose name the proxy hands the service.</summary>
        private class User : ApplicationContext
        {
            public override string UserName { get; set; }
            public override bool IsAnonymousUser => false;
            public override string SessionID { get; set; }
            public override ConnectionSettings ConnectionSettings { get; set; }
            /// <summary>
            /// The test sets no project, session, cache or entry assembly, so these answer null or
            /// false.
            /// </summary>
            public override ProjectClass ProjectClass => null;
            public override bool ProjectClassBuilt => false;
            public override ICollectionStore UserSession => null;
            public override IMemoryCache Cache => null;
            public override Assembly EntryAssembly => null;
            public override ApplicationType ApplicationType => ApplicationType.Web;
        }
    }
}
