using System.Data;
using System.IO;
using System.Web;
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
        public static HttpContext Login(string query = "")
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost:8080/Report.aspx", query), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.Session["UserID"] = "7";
            context.Session["UserName"] = "张三";
            context.Session["DepartmentID"] = "3";
            HttpContext.Current = context;
            DataSource.Database = new DataSet();
            DataSource.LastSql = string.Empty;
            return context;
        }

        /// <summary>
        /// 在内存数据库中建表：columns 为逗号分隔的字段名，":int" 等后缀指明类型，默认为字符串
        /// </summary>
        public static DataTable Table(string name, string columns, params object[][] rows)
        {
            DataTable table = DataSource.Database.Tables.Add(name);
            foreach (string column in columns.Split(','))
            {
                string[] parts = column.Split(':');
                table.Columns.Add(parts[0], parts.Length == 1 ? typeof(string) : parts[1] == "int" ? typeof(int) : parts[1] == "decimal" ? typeof(decimal) : typeof(System.DateTime));
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        public static object[] Row(params object[] values)
        {
            return values;
        }
    }
}
