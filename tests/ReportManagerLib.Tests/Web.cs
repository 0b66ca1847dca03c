/*
 * Acts as the ASP.NET host for the tests. Login builds an HttpContext whose session holds a user,
 * name and department, makes it HttpContext.Current, and resets DataSource's shared DataSet and
 * LastSql. Rows, Table and Row then build typed tables and register them in that DataSet. Because
 * tests share this static state, the assembly attribute turns off parallel test runs.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportManagerLib.Tests
{
    /// <summary>
    /// 扮演 Web 宿主：登录会话与内存数据库
    /// </summary>
    public static class Web
    {
        /// <summary>
        /// 用户 7（张三，部门 3）登录；appPath 不为空时请求属于该虚拟目录下的应用
        /// </summary>
        public static HttpContext Login(string query = "", string appPath = null)
        {
            // 应用程序域的虚拟、物理路径，如同 ASP.NET 宿主所设；没有它们，Mono 的 Web 配置系统无法读取配置
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // A null appPath gives a plain root request. Otherwise SimpleWorkerRequest places the
            // request under that virtual directory.
            HttpContext context = appPath == null
                ? new HttpContext(new HttpRequest("", "http://localhost:8080/Report.aspx", query), new HttpResponse(new StringWriter()))
                : new HttpContext(new SimpleWorkerRequest(appPath, AppDomain.CurrentDomain.BaseDirectory, "Report.aspx", query, new StringWriter()));
            // Without this container, context.Session is null and the session writes below would
            // throw. It is an in-process, cookie-mode session with a 20-minute timeout.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = "7";
            context.Session["UserName"] = "张三";
            context.Session["DepartmentID"] = "3";
            HttpContext.Current = context;
            // A fresh DataSet on each login keeps tables from earlier tests from leaking in.
            DataSource.Database = new DataSet();
            DataSource.LastSql = string.Empty;
            return context;
        }

        /// <summary>
        /// 数据表：columns 为逗号分隔的字段名，后缀 :int、:decimal、:date 指明类型，默认为字符串
        /// </summary>
        public static DataTable Rows(string columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(','))
            {
                string[] parts = column.Split(':');
                // Any suffix other than int or decimal yields DateTime. For example,
                // "Id:int,Day:date,Name" gives int, DateTime and string columns, and "X:foo" also
                // becomes DateTime.
                table.Columns.Add(parts[0], parts.Length == 1 ? typeof(string) : parts[1] == "int" ? typeof(int) : parts[1] == "decimal" ? typeof(decimal) : typeof(DateTime));
            }
            foreach (object[] row in rows)
            {
                // Each row's values must follow the column order and fit the column types.
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// 在内存数据库中建表
        /// </summary>
        public static DataTable Table(string name, string columns, params object[][] rows)
        {
            DataTable table = Rows(columns, rows);
            table.TableName = name;
            // Adding a second table with the same name before the next Login throws
            // DuplicateNameException.
            DataSource.Database.Tables.Add(table);
            return table;
        }

        /// <summary>
        /// Lets a test write Row(1, "a") where the params argument expects an object array.
        /// </summary>
        public static object[] Row(params object[] values)
        {
            return values;
        }
    }
}
