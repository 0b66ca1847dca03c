using System.Collections;
using COSystemLib;
using Xunit;
using static ReportManagerLib.Tests.Web;

namespace ReportManagerLib.Tests
{
    public class SalaryTests
    {
        [Fact]
        public void BatchFiltersDepartmentsAndCutsOffAtTheNextMonth()
        {
            Login();
            new Salary().batch("1,2", "5", "0", "0", "1,2", "0", "", "2025", "6", " And A.PayCounts=1", "");
            Assert.Contains("newdepdate<'2025-7-1'", DataSource.LastSql);
            Assert.Contains(" And B.departmentId IN(1,2) \n", DataSource.LastSql);
            Assert.Contains(" And A.UserID =5 \n And g.isDifficulty in ( 1,2 ) And A.SYear = '2025' And A.SMonth = '6' And A.PayCounts=1\n", DataSource.LastSql);
            Assert.Contains("DR.UserID=7 ", DataSource.LastSql);

            Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue", Row("1040051324", "9", "1"));
            new Salary().newbatch("2", "3", "0", "0", "0", "", "0", "", "2025", "6", null, "");
            Assert.Contains("like '%|3|%' \n  And D1.DepartmentID=A.DepartmentID", DataSource.LastSql);
            Assert.Contains("B.BelongSystem ='2'", DataSource.LastSql);
        }

        [Fact]
        public void DecemberBatchComparesAgainstTheFirstDayOfTheNextYear()
        {
            Login();
            new Salary().batch("0", "0", "0", "0", "", "0", "", "2025", "12", null, "");
            Assert.Contains("typeid=2 and newdepdate<'2026-1-1'", DataSource.LastSql);
            Assert.Contains("typeid=4 and nowdepdate<'2026-1-1'", DataSource.LastSql);
            new Salary().newbatch("", "0", "0", "0", "0", "", "0", "", "2025", "12", null, "");
            Assert.Contains("typeid=5 and newdepdate<'2026-1-1'", DataSource.LastSql);
            Assert.DoesNotContain("2025-1-1", DataSource.LastSql);
        }

        [Fact]
        public void CloseStateFollowsTheSalaryWorkflow()
        {
            Login();
            new Salary().batch("0", "0", "0", "0", "", "0", "", "2025", "6", null, "1");
            Assert.Contains("CA.IsClose in(1)", DataSource.LastSql);
            Table("WF_Business", "BusinessCode,Status:int", Row("1015", 1));
            new Salary().batch("0", "0", "0", "0", "", "0", "", "2025", "6", null, "1");
            Assert.Contains("ISNULL(CA.FlowStatus,0) IN(2)", DataSource.LastSql);
            new Salary().batch("0", "0", "0", "0", "", "0", "", "2025", "6", null, "0");
            Assert.Contains("ISNULL(CA.FlowStatus,0) IN(0,1,-1)", DataSource.LastSql);
        }

        [Fact]
        public void ProcedureReportsReturnTheirRows()
        {
            Login();
            Table("Salary_SalaryMonthCount", "SMonth:int,Total:decimal", Row(1, 100m), Row(2, 120m));
            Table("HR_SalarySet", "SalaryID:int,SalaryName,OrderID:int", Row(1, "基本工资", 2), Row(2, "绩效", 1));
            Salary salary = new Salary();
            Assert.Equal(2, salary.SalaryMonthCount(new Hashtable { { "@Year", "2025" } }).Rows.Count);
            Assert.Equal("[Salary_SalaryMonthCount] @Year='2025', @UserID=7", DataSource.LastSql);
            Assert.Empty(salary.YearBusiness(new Hashtable()).Rows);
            Assert.Equal("绩效", salary.findSalary(" And SalaryID>0").Rows[0]["SalaryName"]);
            salary.calDetail("2025", "1", "2025", "6", " And C.DepartmentID=3");
            Assert.Contains("Where A.SYear>='2025' and A.SMonth>='1' and A.SYear<='2025' and A.SMonth<='6' \n and B.worktype is not null \n And C.DepartmentID=3\n", DataSource.LastSql);
        }
    }
}
