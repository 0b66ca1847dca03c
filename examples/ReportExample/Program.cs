/*
 * Plays the part of an ASP.NET host and database so that ReportManagerLib calls can run in a
 * console. Main first attaches a session holding a user, name and department to a fresh
 * HttpContext and makes it the current one. It then fills the shared DataSource.Database with
 * tables through Add. Only after that does it create the report objects and print what each
 * returns, so the session and rows are already in place whichever of them the library reads.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using ReportManagerLib;
using ReportManagerLib.ExcelReport;

namespace ReportExample
{
    /// <summary>
    /// 调用 ReportManagerLib 的示例：扮演 Web 宿主，填好内存数据库，打印几张报表
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // 1. 登录会话，如同 ASP.NET 页面所持有的
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Report.aspx", ""), new HttpResponse(new StringWriter()));
            // Attaching a session container is what makes context.Session non-null; without it the
            // three assignments below would fail on a null Session.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = "7";
            context.Session["UserName"] = "张三";
            context.Session["DepartmentID"] = "3";
            // Code that reads the ambient HttpContext.Current sees this session only after this
            // assignment.
            HttpContext.Current = context;

            // 2. 数据库中的几行数据
            DataSet db = DataSource.Database;
            // The row with ID 2 is the one asked for by ReportView("2", staff) below.
            Add(db, "System_ReportDefinition", "ID,MenuID,ReportName,ReportContent,IsSql,SqlText,PageSize",
                new object[] { 1, "1001", "日报", "<table><tr><td>[begin](Name)[end]</td></tr></table>", "0", "", 0 },
                new object[] { 2, "1001", "人员名单", "<h1>{CompanyName} {DepartmentName}</h1><table><tr><td>[begin](RowNumber)</td><td>(Name)</td><td>(Post)[end]</td></tr></table>", "0", "", 0 });
            Add(db, "System_Company", "CompanyID,CompanyName,Logo", new object[] { 1, "某物业公司", "/logo.png" });
            // DepartmentID 3 here matches the session's DepartmentID "3", though the column is
            // typed int and the session holds a string.
            Add(db, "System_Department", "DepartmentID,DepartmentName,AncestorName", new object[] { 3, "财务部", "总部-财务部" });
            Add(db, "System_ParamValue", "ParamTypeID,ParamValueID,ParamValue", new object[] { "303534021", "1", "1" });
            // FatherID builds a two-level tree: row 1 (IsLeaf 0) is the parent of leaves 2 and 3.
            Add(db, "System_ExcelReportDataSource", "DataSourceID,FatherID,DataSourceName,Tip,IsLeaf,DataURL,DescURL,Params,ParamsName",
                new object[] { 1, 0, "收费", "收费报表", 0, "", "", "", "" },
                new object[] { 2, 1, "票据", "", 1, "/Excel/Bill.aspx", "/Excel/BillDesc.aspx", "BillID", "票据号" },
                new object[] { 3, 1, "明细", "", 1, "/Excel/Detail.aspx", "/Excel/DetailDesc.aspx", "", "" });
            // UserID 7 matches the session's UserID "7".
            Add(db, "人事基本信息表", "UserID,UserName", new object[] { 7, "张三" }, new object[] { 8, "李四" });

            // 3. 报表
            DataTable staff = new DataTable();
            // Columns added by name only are typed string.
            staff.Columns.Add("Name");
            staff.Columns.Add("Post");
            staff.Rows.Add("张三", "会计");
            staff.Rows.Add("李四", "出纳");
            Console.WriteLine("-- Report.ReportView\n" + new Report().ReportView("2", staff));
            Console.WriteLine("-- DataSourceCenter.GetDataSourceXml\n" + new DataSourceCenter().GetDataSourceXml());
            Console.WriteLine("-- ReportDataSet.GetDataSet\n" + new ReportDataSet().GetDataSet(EDataSourceType.UserInfo));
            Console.WriteLine("-- ReportDataSourceDesc.GetDataSourceDesc\n" + new ReportDataSourceDesc().GetDataSourceDesc(EDataSourceType.SalesBillMasterInfo));
            // 证书统计：SQL Server 才能算出的统计，替身回答为没有行；这里看它发出的语句
            DataTable certificates = new HrReport().getCertTotal("3", "0", "0", "电工", "", "", "1,2");
            Console.WriteLine("-- HrReport.getCertTotal: " + certificates.Rows.Count + " rows\n" + DataSource.LastSql);
        }

        /// <summary>
        /// Creates a table named name in db, with one column per comma-separated name, and adds
        /// every row. Column types come from the first row, so rows must hold at least one row
        /// whose values are all non-null and at least as many as the columns. A table name already
        /// in db makes Tables.Add throw.
        /// </summary>
        private static void Add(DataSet db, string name, string columns, params object[][] rows)
        {
            DataTable table = db.Tables.Add(name);
            foreach (string column in columns.Split(','))
            {
                // Columns.Count is the index of the column being added, so column i takes the type
                // of rows[0][i]: for System_Company, 1 gives int and "某物业公司" gives string.
                table.Columns.Add(column, rows[0][table.Columns.Count].GetType());
            }
            foreach (object[] row in rows)
            {
                // Values are matched to columns by position; a later row whose value cannot be
                // converted to the first row's type makes Rows.Add throw.
                table.Rows.Add(row);
            }
        }
    }
}
