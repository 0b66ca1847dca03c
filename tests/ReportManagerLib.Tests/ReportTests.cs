using System.Data;
using Xunit;

namespace ReportManagerLib.Tests
{
    public class ReportTests
    {
        [Fact]
        public void ContentViewRepeatsBeginEndRowForEachDataRow()
        {
            Web.Login();
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Rows.Add("甲");
            dt.Rows.Add("乙");
            string html = new Report().ReportContentView("<p>{UserName}</p><table><tr><td>[begin](RowNumber)</td><td>(Name)[end]</td></tr></table>", dt);
            Assert.Equal("<p>张三</p><table><tr><td>1</td><td>甲</td></tr><tr><td>2</td><td>乙</td></tr></table>", html);
        }
    }
}
