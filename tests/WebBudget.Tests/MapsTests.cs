/*
 * Drives the head's map workstation through a signed-in session. Its Ajax methods answer by the
 * color of the map image at a point: red is the northern district and white is no district. Each
 * test opens the map or signs in first, so every page and Ajax call runs for a known user. Most
 * assertions pair the HTML or JSON answer with the database log, so a change in the SQL sent is
 * caught as well as one in the page.
 */
using System.Collections.Generic;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>The head's map workstation MAP_1: FormMaps and its AjaxMethods, ControlPanel, the plan charts, the district's details and the inpayments by branch.</summary>
    [Collection("site")]
    public class MapsTests
    {
        private readonly SiteFixture site;

        public MapsTests(SiteFixture site) { this.site = site; }

        // A new session with the map of FormMaps.aspx in it.
        private string OpenMap(string user = "budget")
        {
            site.SignIn(user, user);
            return site.GetText("FormMaps.aspx");
        }

        [Fact]
        public void MapListsTheDistrictsAndTellsTheFiguresOfTheDistrictUnderTheMouse()
        {
            var html = OpenMap();
            Assert.Contains("<span id=\"NameMap\">Исполнение бюджетов районов</span>", html);
            Assert.Contains("src=\"images/map_raion.bmp\"", html);
            Assert.Contains("<td>0</td><td>Администрация Северного района</td>", html);
            Assert.Contains("<td>0</td><td>Администрация Южного района</td>", html);
            // Red pixel: the northern district on the last day up to the period's end, with its population.
            var north = site.Ajax("WebBudget.FormMaps", "GetRaionInfo", "{\"X\":0,\"Y\":0}");
            // 48 250 is the population, grouped by a space. The incomes row gives plan, execution
            // and percent: 4 200 000,50 out of 5 000 000,00 is 84,0.
            Assert.Contains(">48 250</td>", north);
            Assert.Contains(">Доходы</td><td align='right'><font style='FONT-SIZE:11px;COLOR:#000000;FONT-FAMILY:Tahoma'>5 000 000,00</td><td align='right'><font style='FONT-SIZE:11px;COLOR:#000000;FONT-FAMILY:Tahoma'>4 200 000,50</td><td align='center'><font style='FONT-SIZE:11px;COLOR:#000000;FONT-FAMILY:Tahoma'>84,0</td>", north);
            Assert.Contains(">30.11.2026</td>", north);
            Assert.Contains("3 150 000,00", site.Ajax("WebBudget.FormMaps", "GetRaionInfo", "{\"X\":1,\"Y\":0}"));
            // White: no district.
            Assert.Equal("{\"value\":\"NoInfo\"}", site.Ajax("WebBudget.FormMaps", "GetRaionInfo", "{\"X\":2,\"Y\":1}"));
            // The figures come from one report procedure, called with the northern district's code
            // and the period's end.
            Assert.Contains("VJ_REPORT_DRAMEVIA @corr=21001,@date='20261231'", site.Log("database.log"));
        }

        [Fact]
        public void MapClickNamesTheDistrictAndItsMenu()
        {
            OpenMap();
            // getColor returns the RGB value as an integer. 16711680 is 0xFF0000, the red of the
            // northern district.
            Assert.Equal("{\"value\":16711680}", site.Ajax("WebBudget.FormMaps", "getColor", "{\"X\":0,\"Y\":1}"));
            // MapsClick answers the district code and a second field joined by ^. A white point
            // gives NoInfo, as GetRaionInfo does.
            Assert.Equal("{\"value\":\"21001^0\"}", site.Ajax("WebBudget.FormMaps", "MapsClick", "{\"X\":0,\"Y\":0}"));
            Assert.Equal("{\"value\":\"21002^0\"}", site.Ajax("WebBudget.FormMaps", "MapsClick", "{\"X\":1,\"Y\":1}"));
            Assert.Equal("{\"value\":\"NoInfo\"}", site.Ajax("WebBudget.FormMaps", "MapsClick", "{\"X\":2,\"Y\":0}"));
            // getMenu takes the color rather than the code. The red district's menu has the
            // inpayments entry, and the menu of color 32768 has none.
            var north = site.Ajax("WebBudget.FormMaps", "getMenu", "{\"color\":16711680}");
            Assert.Contains("YMenu.addItem(21002,21001,\\\"Поступления по районам\\\",\\\"OpenReportFromOtherServer('INPAY_MAP',21001)\\\");", north);
            Assert.Contains("OpenFormInpayments(21001)", north);
            Assert.DoesNotContain("OpenFormInpayments", site.Ajax("WebBudget.FormMaps", "getMenu", "{\"color\":32768}"));
            Assert.Contains("exec get_Map_Menu_New @UserID=5,@color=32768", site.Log("database.log"));
            // SetNewPeriod answers the period's start and end as yyyyMMdd, joined by |.
            Assert.Equal("{\"value\":\"20260101|20261231\"}", site.Ajax("WebBudget.FormMaps", "SetNewPeriod", "{}"));
            // No report of the district in the report folder of the setting.
            Assert.Equal("{\"value\":\"\"}", site.Ajax("WebBudget.FormMaps", "GetPathReport", "{\"reportCode\":\"INPAY_MAP\",\"corr\":21001}"));
        }

        [Fact]
        public void ControlPanelTitlesItselfByTheMapAndShowsTheDaysFigures()
        {
            site.SignIn();
            var html = site.GetText("ControlPanel.aspx");
            Assert.Contains("<span id=\"Label1\" align=\"center\">Исполнение бюджетов районов</span>", html);
            // Label6 shows the figure unformatted with four decimals, unlike the grouped numbers
            // of the map.
            Assert.Contains("<span id=\"Label6\">1100000000,0000</span>", html);
        }

        [Fact]
        public void PlanChartsSetEachDistrictsExecutionAgainstItsPlan()
        {
            OpenMap();
            // Each data row pairs the executed sum with the plan. The northern 4200000,5 stands
            // under its 5000000, while another district's 3150000 runs over its 3000000.
            var income = site.GetText("FormMapPlanChart.aspx?tip=0");
            Assert.Contains("Исполнение плана по доходам.", income);
            Assert.Contains("<td>4200000,5000</td><td>5000000,0000</td>", income);
            Assert.Contains("<td>3150000,0000</td><td>3000000,0000</td>", income);
            Assert.Contains("<td>2000000,0000</td><td>2900000,0000</td>", site.GetText("FormMapPlanChart.aspx?tip=1"));
        }

        [Fact]
        public void DetailsShowTheDistrictsExecutionBySectionForThePeriod()
        {
            OpenMap();
            // The escaped district name comes back in the title, followed by the period as
            // ddMMyyyy.
            var html = site.GetText("FormMapDetails.aspx?corr=21001&start=20260101&end=20261231&mode=0&name=" + System.Uri.EscapeDataString("Северный район"));
            Assert.Contains("<span id=\"lbText\">Северный район [01012026-31122026]</span>", html);
            Assert.Contains("<td>Налоговые и неналоговые доходы</td><td align=\"center\">010</td><td>00010000000000000000</td><td align=\"right\">4200000,50</td><td align=\"right\">0,00</td>", html);
            Assert.Contains("<td>Источники финансирования дефицита</td><td align=\"center\">500</td><td>00090000000000000000</td><td align=\"right\">-600000,50</td>", html);
            // The southern district has figures of 2027 only after the period asked for.
            html = site.GetText("FormMapDetails.aspx?corr=21002&start=20270101&end=20271231&mode=0&name=x");
            Assert.Contains("<td align=\"right\">90000,00</td>", html);
            Assert.DoesNotContain("3150000,00", html);
            // The details run the summary-value procedure with the district and both ends of the
            // asked period.
            Assert.Contains("exec VJ_REPORT_SVOD_VALUE @linkRep=0, @corr_In=21002, @dDateBegin='20270101', @dDateEnd='20271231'", site.Log("database.log"));
        }

        [Fact]
        public void InpaymentsChartSumsTheChosenBranchesOfTheYearUpToTheDay()
        {
            // admin: the chart's settings file of budget stays as FormPagesTests expects it.
            site.SignIn("admin", "admin");
            // otrasl lists branches split by ';', and capacity sets the unit. The building branch
            // reads 750 here with capacity=1, in thousands, and 750000 in the branch-choice test
            // with capacity=0.
            var html = site.GetText("FormMapInpayments.aspx?corr=21001&otrasl=1;3&select=1&capacity=1");
            Assert.Contains("по состоянию с 01.01.2026 по 13.01.2026г., Северный район(в тысячах рублей)", html);
            Assert.Contains("<td>Сельское хозяйство</td><td>1500</td><td>3000</td>", html);
            Assert.Contains("<td>Строительство</td><td>750</td><td>1500</td>", html);
            Assert.Contains("exec get_stat '#temp',21001,'20260113',1,0", site.Log("database.log"));
            // A district without branch figures gets a plain message instead of the chart page.
            Assert.StartsWith("Нет данных для построения диаграмм", site.GetText("FormMapInpayments.aspx?corr=21002&otrasl=1;3&select=2&capacity=0"));
            // -1, the workstation's button: every district.
            Assert.Contains("<td>Обрабатывающие производства</td><td>3,4</td><td>6,8</td>", site.GetText("FormMapInpayments.aspx?corr=-1&otrasl=2&select=2&capacity=2"));
        }

        [Fact]
        public void BranchChoiceReturnsToTheChartWithTheTickedBranches()
        {
            site.SignIn("admin", "admin");
            // The post below sends only the save button, so the branches come from opening the
            // chart first with 2 and 3.
            site.GetText("FormMapInpayments.aspx?corr=21001&otrasl=2;3&select=4&capacity=0");
            var answer = site.PostBack("FormMapInpayments.2.aspx?corr=21001&select=4&capacity=0", new Dictionary<string, string> { { "btnSave", "Сохранить" } });
            // The redirect appends otrasl after the other parameters, with a ';' after each ticked
            // branch, escaped as %3b.
            Assert.Equal("?corr=21001&select=4&capacity=0&otrasl=2%3b3%3b", answer.RequestMessage.RequestUri.Query);
            var html = answer.Content.ReadAsStringAsync().Result;
            Assert.Contains("<td>Обрабатывающие производства</td><td>400000</td><td>800000</td>", html);
            Assert.Contains("<td>Строительство</td><td>750000</td><td>1500000</td>", html);
        }
    }
}
