/*
 * Renders report templates through Report and manages the report definitions stored behind it. A
 * template marks a row block with [begin] and [end], which is repeated for each data row, and
 * fills (Column), (RowNumber) and {Name} tags from the row, the session user, department and
 * company. ReportView looks up a definition by ID or menu, gets its rows from the table it is
 * given, its SQL or its procedure, and renders them, falling back to an error page. The other
 * tests cover adding, finding, updating and deleting definitions, building menu lists, and
 * choosing a report server prefix by probing whether it answers.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using COSystemLib;
using Xunit;
using static ReportManagerLib.Tests.Web;

namespace ReportManagerLib.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Row template: the part between [begin] and [end] is repeated per data row, with a
        /// 1-based row number and the Name column.
        /// </summary>
        private const string Row2 = "<table><tr><td>[begin](RowNumber)</td><td>(Name)[end]</td></tr></table>";

        private static DataTable Names(params string[] names)
        {
            DataTable dt = Rows("Name");
            foreach (string name in names)
            {
                dt.Rows.Add(name);
            }
            return dt;
        }

        /// <summary>
        /// Seeds four definitions: IDs 1 and 2 share menu m1, and only ID 1 has IsSys set and a
        /// ReportServerUrl; ID 3 runs plain SQL (IsSql "1") and ID 4 a procedure (IsSql "2") with
        /// two named parameters.
        /// </summary>
        private static void Definitions()
        {
            Table("System_ReportDefinition", "ID:int,MenuID,ReportName,ReportContent,IsSql,SqlText,PageSize:int,IsSys:int,IsDefault:int,DepartmentID,CompanyID,ReportServerUrl,FineReportURL,ReportType",
                Row(1, "m1", "日报", "<b>日报</b>" + Row2, "0", "", 0, 1, 0, null, null, "/ureport/day", "", "0"),
                Row(2, "m1", "月报表", "<i>月报</i>" + Row2, "0", "", 0, 0, 0, null, null, "", "", "0"),
                Row(3, "m2", "人员", "<u>(Name)</u>", "1", "select Name from T", 0, 0, 0, null, null, "", "", "0"),
                Row(4, "m2", "过程", "<u>(Name)</u>", "2", "Proc_Names @Dep,@Year", 0, 0, 0, null, null, "", "", "0"));
        }

        [Fact]
        public void ContentViewRepeatsBeginEndRowForEachDataRow()
        {
            Login();
            // {UserName} comes from the logged-in user, not from the data table.
            string html = new Report().ReportContentView("<p>{UserName}</p>" + Row2, Names("甲", "乙"));
            Assert.Equal("<p>张三</p><table><tr><td>1</td><td>甲</td></tr><tr><td>2</td><td>乙</td></tr></table>", html);
        }

        [Fact]
        public void ContentViewFillsDepartmentCompanyAndPrintDate()
        {
            Login();
            // Department 3 and company 1 are the ones the expected output shows for the logged-in
            // user; PrintDate is today as yyyy-MM-dd.
            Table("System_Department", "DepartmentID:int,DepartmentName,AncestorName", Row(3, "财务部", "总部-财务部"), Row(4, "人事部", "总部-人事部"));
            Table("System_Company", "CompanyID:int,CompanyName,Logo", Row(1, "某物业公司", "/logo.png"));
            string html = new Report().ReportContentView("{DepartmentName}|{CompanyName}|{PrintDate}", Names("甲"));
            Assert.Equal("财务部|某物业公司|" + DateTime.Now.ToString("yyyy-MM-dd"), html);
        }

        [Fact]
        public void PageSizeTagBreaksPagesAndFooterRowStaysOnTheLastPage()
        {
            Login();
            Report report = new Report();
            // With [pagesize:2], three rows give pages of 2 and 1 rows; the table markup is
            // repeated on each page with a page-break paragraph between, and the footer shows only
            // on the last page using the last row's values.
            string html = report.ReportContentView("<table><tr><td>[begin](Name)[end]</td></tr><tr><td>[beginfooter]合计(Name)[endfooter]</td></tr></table>[pagesize:2]", Names("甲", "乙", "丙"));
            Assert.Equal("<table><tr><td>甲</td></tr><tr><td>乙</td></tr></table><p style=\"PAGE-BREAK-AFTER: always;\"></p>"
                + "<table><tr><td>丙</td></tr><tr><td>合计丙</td></tr></table>", html);
            Assert.Equal(2, report.PgaeSize);
        }

        [Fact]
        public void EmptyValueIsNbspAndIsDel0TrimsOnlyAllZeroDecimals()
        {
            Login();
            // An empty value renders as &nbsp;; with IsDel0, 12.00 becomes 12 but 12.50 stays as
            // it is.
            DataTable dt = Rows("Name,Amount:decimal", Row("", 12.00m), Row("乙", 12.50m));
            string template = "<table><tr><td>[begin](Name)</td><td>(Amount)[end]</td></tr></table>";
            Assert.Equal("<table><tr><td>&nbsp;</td><td>12.00</td></tr><tr><td>乙</td><td>12.50</td></tr></table>", new Report().ReportContentView(template, dt));
            Assert.Equal("<table><tr><td>&nbsp;</td><td>12</td></tr><tr><td>乙</td><td>12.50</td></tr></table>", new Report { IsDel0 = true }.ReportContentView(template, dt));
        }

        [Fact]
        public void ReportViewRendersTheDefinitionChosenById()
        {
            Login();
            Definitions();
            Assert.Equal("<i>月报</i><table><tr><td>1</td><td>甲</td></tr></table>", new Report().ReportView("2", Names("甲")));
            Report byMenu = new Report();
            // After SetMenuID with menu m1 and "日", the view renders definition 1 even though ID
            // "2" is passed.
            byMenu.SetMenuID("m1", "日");
            Assert.StartsWith("<b>日报</b>", byMenu.ReportView("2", Names("甲")));
        }

        [Fact]
        public void ReportViewRunsTheDefinitionsSqlOrProcedure()
        {
            Login();
            Definitions();
            Table("T", "ID:int,Name", Row(1, "甲"), Row(2, "乙"));
            Table("Proc_Names", "Name", Row("丙"));
            // For a SQL definition, SqlCondition is appended to its SqlText and the query's rows
            // replace the table passed in, so only 乙 renders.
            Assert.Equal("<u>乙</u>", new Report { SqlCondition = " where ID=2" }.ReportView("3", Names("x")));

            // Names and values pair by position, so @Dep becomes 5 and @Year becomes '2025' in the
            // procedure text.
            Report proc = new Report { ParameterName = new[] { "@Dep", "@Year" }, ParameterValue = new[] { "5", "'2025'" } };
            Assert.Equal("<u>丙</u>", proc.ReportView("4", Names("x")));
            proc.ReportProc("Proc_Names @Dep,@Year");
            Assert.Equal("Proc_Names 5,'2025'", DataSource.LastSql);
        }

        [Fact]
        public void ReportViewShowsErrorPagesAndReplacesParameters()
        {
            Login();
            Definitions();
            Report report = new Report();
            // An unknown ID and an empty data table each give ReportError's page with its own
            // message.
            Assert.Equal(report.ReportError("对不起，系统还未设置此报表！"), report.ReportView("9", Names("甲")));
            Assert.Equal(report.ReportError("对不起，没有您要查询的数据！"), report.ReportView("2", Names()));
            // The third argument holds old=new pairs joined by "|", applied to the rendered HTML.
            Assert.Equal("<i>年报</i><table><tr><td>一</td><td>甲</td></tr></table>", new Report().ReportView("2", Names("甲"), "月报=年报|<td>1<=<td>一<"));
        }

        [Fact]
        public void GetReportContentFindsByIdOrMenu()
        {
            Login();
            Definitions();
            Report report = new Report();
            // By numeric ID the raw template comes back; by menu m1 the template of definition 2;
            // an unknown menu gives an empty string.
            Assert.Equal("<u>(Name)</u>", report.GetReportContent(3L));
            Assert.StartsWith("<i>月报</i>", report.GetReportContent("m1"));
            Assert.Equal("<i>月报</i><table><tr><td>1</td><td>甲</td></tr></table>", report.GetReportContent("m1", Names("甲")));
            Assert.Equal(string.Empty, report.GetReportContent("none"));
        }

        [Fact]
        public void SubTableSectionGetsRowsBlankRowsAndRowSpan()
        {
            Login();
            DataTable plans = Rows("Name,PlansStartDate", Row("甲", "2025-03-01 00:00:00"), Row("乙", "1900-01-01"));
            // Two data rows are padded with one blank row up to the minimum of 3; (plan.RowSpan+1)
            // becomes 3+1 = 4 and the id attribute turns into rowspan. A date-time keeps only its
            // date part, and 1900-01-01 shows as blank.
            string html = new Report().ReplaceBeginEndBySelf("<table><tr><td id=\"(plan.RowSpan+1)\">计划</td></tr><tr><td>[plan](plan.RowNumber)</td><td>(Name)(PlansStartDate)[/plan]</td></tr></table>",
                "[plan]", "[/plan]", plans, 3);
            Assert.Equal("<table><tr><td rowspan=\"4\">计划</td></tr><tr><td>1</td><td>甲2025-03-01</td></tr><tr><td>2</td><td>乙</td></tr><tr><td>3</td><td></td></tr></table>", html);
            // Text without the section tags is returned unchanged.
            Assert.Equal("x", new Report().ReplaceBeginEndBySelf("x", "[plan]", "[/plan]", plans, 3));
        }

        [Fact]
        public void DefinitionsAreAddedFoundUpdatedAndDeleted()
        {
            Login();
            new Report().add("m9", "周报", "<p>周报</p>", "7", "2025-01-01", null, "", null, null, "1", "select 1", "0", "");
            // Same menu, but this definition is marked as a system report through the ninth
            // argument.
            new Report().add("m9", "系统周报", "<p>系统</p>", "7", "2025-01-01", null, "", null, "1", "", "", "0", "");
            DataTable all = new Report().QueryAll(" And MenuID='m9'");
            Assert.Equal(2, all.Rows.Count);
            string id = all.Rows[0]["ID"].ToString();
            string sysId = all.Rows[1]["ID"].ToString();

            Report found = new Report();
            found.findReport(id);
            Assert.Equal("<p>周报</p>", found.fieldByName("ReportContent"));
            Assert.Equal(1, new Report().update("m9", "周报二", "<p>二</p>", "7", "2025-01-02", null, "", null, null, "", "", "0", "", id));
            Assert.Equal("周报二", new Report().findDefinitionByCondition(" Where ID=" + id).Rows[0]["ReportName"]);
            Assert.Null(new Report().findDefinitionByCondition(""));

            Assert.True(new Report().SecherReportIsSys(sysId));
            // Deleting the system definition affects 0 rows and the plain one 1, leaving one
            // definition under m9.
            Assert.Equal(0, new Report().deleteReport(sysId));
            Assert.Equal(1, new Report().deleteReport(id));
            Assert.Single(new Report().findDefinitionList("m9").Rows);
        }

        [Fact]
        public void QueryNarrowsByPrecinctAndBilingualByMenu()
        {
            Login();
            Definitions();
            Table("System_ReportBilingual", "MenuID,Name", Row("m1", "Daily"), Row("m2", "Staff"));
            Assert.Equal("Staff", new Report().findReportBilingual("m2").Rows[0]["Name"]);
            Assert.Equal(2, new Report().findReportBilingual("").Rows.Count);

            // The precinct ID's quote is doubled where it enters the statement.
            Assert.Equal(2, new Report { PrecinctID = "5'1" }.Query(" And MenuID='m2'").Rows.Count);
            Assert.Contains("Select '5''1' As ID", DataSource.LastSql);
        }

        [Fact]
        public void MenuAndDefinitionListsCarryTheirConditions()
        {
            Login();
            // The second argument is placed in front of the SELECT, and the condition is placed
            // before ORDER BY A.MenuID.
            DataTable menus = new Report().ReportMenuList(" And A.MenuID like '10%'", "declare @x int");
            Assert.Empty(menus.Rows);
            Assert.StartsWith("declare @x int \n Select A.*", DataSource.LastSql);
            Assert.Contains(" \n And A.MenuID like '10%' ORDER BY A.MenuID ", DataSource.LastSql);

            // A prefix matches menus starting with it that are longer than it: "1'0" has length 3
            // and is written with a doubled quote; null gives '%' with length > 0.
            new Report().ReportDefinitionList("1'0");
            Assert.Contains("where a.MenuID like '1''0%' and len(a.MenuID) > 3", DataSource.LastSql);
            new Report().ReportDefinitionList(null);
            Assert.Contains("where a.MenuID like '%' and len(a.MenuID) > 0", DataSource.LastSql);
        }

        [Fact]
        public void RemoteServerPrefixIsUsedOnlyWhenItAnswers()
        {
            HttpContext context = Login();
            Definitions();
            DataTable param = Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue,ParamValueName,ParamFlagName", Row("10000000", "5", "http://prefix2", "", ""));
            Report report = new Report();
            // No answering prefix is configured yet, so the request's own host is used.
            Assert.Equal("http://localhost:8080", report.GetPrefix("/ureport", context.Request));
            Assert.Equal("http://prefix2", report.GetReportUrlPrefix2());

            // Binding to port 0 yields a free port, which is released at once, so the prefix
            // stored under ID 4 points to nothing that answers.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            param.Rows.Add("10000000", "4", prefix, "", "");
            // The stored prefix does not answer, so the URL falls back to the request host plus
            // definition 1's server path.
            Assert.Equal("http://localhost:8080/ureport/day", report.GetReportUrl("m1", context.Request));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix + "/");
            listener.Start();
            // Accepts each request and closes its response until the listener stops; the exception
            // GetContext raises on stop is swallowed and ends the loop.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try { listener.GetContext().Response.Close(); } catch (Exception) { }
                }
            });
            try
            {
                Assert.Equal(prefix + "/ureport/day", report.GetReportUrl("m1", context.Request));
                Assert.Equal(prefix, report.GetPrefix("/ureport", context.Request));
                Assert.Equal("/ureport/day", report.GetReportServerURL(1));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ReportButtonsComeFromParamsElseFromDefinitions()
        {
            Login();
            Definitions();
            // A parameter row whose ParamFlagName equals the menu supplies the button name and
            // URL; menu m1 has none, so its definitions' name and ReportServerUrl are used.
            Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue,ParamValueName,ParamFlagName", Row("30351010", "1", "/ureport/a", "甲表", "m2"));
            DataTable buttons = new Report().GetReportButton("m2");
            Assert.Equal(new object[] { "甲表", "/ureport/a" }, buttons.Rows[0].ItemArray);
            buttons = new Report().GetReportButton("m1");
            Assert.Equal(new object[] { "日报", "/ureport/day" }, buttons.Rows[0].ItemArray);
            Assert.Equal("ReportServerUrl", buttons.Columns[1].ColumnName);
        }
    }
}
