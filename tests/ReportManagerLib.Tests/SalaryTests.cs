/*
 * Checks that Salary builds its payroll statements with SQL parameters and sends the values as a
 * named parameter list after the statement. The tests look at the month cut-off dates, the
 * department, difficulty, user type and close-state filters, and the year-month ranges. They also
 * check the procedure reports that return seeded rows, as captured in DataSource.LastSql, with the
 * logged-in user appearing as 7.
 */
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
            // Each non-zero filter adds a clause that refers to a named parameter, and the values
            // follow the statement; month 6 of 2025 gives the exclusive bound '2025-7-1'. The
            // Hashtable entries are appended as further parameters.
            new Salary().batch("1,2", "5", "0", "0", "1,2", "0", "", "2025", "6", " And A.PayCounts=1", "", "华东", "2", new Hashtable { { "@PayMonth", "2025-07" }, { "@UserType", "1,2" } });
            Assert.Contains("newdepdate<'2025-7-1'", DataSource.LastSql);
            Assert.Contains(" AND c1.FinanceArea LIKE '%'+@FinanceArea+'%' AND B.salaryaccountset = @AccountID", DataSource.LastSql);
            Assert.Contains(" And B.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n", DataSource.LastSql);
            Assert.Contains(" And A.UserID =@UserID \n And g.isDifficulty in (Select F1 From dbo.f_splitstr(@IsDifficulty,',')) And A.SYear = @SYear And A.SMonth = @SMonth", DataSource.LastSql);
            Assert.Contains(" And A.PayMonth=Replace(@PayMonth,'-','') And B.UserType IN(Select F1 From dbo.f_splitstr(@UserType,',')) And A.PayCounts=1\n", DataSource.LastSql);
            Assert.Contains("DR.UserID=7 ", DataSource.LastSql);
            Assert.Contains("@FinanceArea='华东', @AccountID='2', @DepartmentID='1,2', @UserID='5', @IsDifficulty='1,2', @SYear='2025', @SMonth='6'", DataSource.LastSql);
            Assert.Contains("@PayMonth='2025-07'", DataSource.LastSql);

            // Seeds this parameter row before newbatch; a single department then matches on the
            // '|'+@DepartmentID+'|' path, and the first argument becomes @BelongSystem.
            Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue", Row("1040051324", "9", "1"));
            new Salary().newbatch("2", "3", "0", "0", "0", "", "0", "", "2025", "6", null, "");
            Assert.Contains("like '%|'+@DepartmentID+'|%' \n  And D1.DepartmentID=A.DepartmentID", DataSource.LastSql);
            Assert.Contains("B.BelongSystem =@BelongSystem", DataSource.LastSql);
            Assert.Contains("@DepartmentID='3', @SYear='2025', @SMonth='6', @BelongSystem='2'", DataSource.LastSql);

            // The root department is passed as @RootDepartmentID and copied into @departmentid
            // before the select.
            new Salary().getChild("3");
            Assert.Contains(" set @departmentid=@RootDepartmentID select", DataSource.LastSql);
            Assert.EndsWith(" @RootDepartmentID='3'", DataSource.LastSql);
        }

        [Fact]
        public void DecemberBatchComparesAgainstTheFirstDayOfTheNextYear()
        {
            Login();
            // Month 12 rolls the bound to '2026-1-1' for both the new and current department
            // checks, and no 2025-1-1 bound is produced.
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
            // With no WF_Business row, the close state goes straight in as the @IsClose parameter
            // list.
            new Salary().batch("0", "0", "0", "0", "", "0", "", "2025", "6", null, "1");
            Assert.Contains("CA.IsClose in(Select F1 From dbo.f_splitstr(@IsClose,','))", DataSource.LastSql);
            Assert.EndsWith("@IsClose='1'", DataSource.LastSql);
            // Once business 1015 has status 1, close state "1" maps to flow status 2 and "0" to 0,
            // 1 or -1.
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
            // The procedure name is bracketed, and the current user is added as @UserID.
            Assert.Equal("[Salary_SalaryMonthCount] @Year='2025', @UserID=7", DataSource.LastSql);
            Assert.Empty(salary.YearBusiness(new Hashtable()).Rows);
            Assert.Equal("绩效", salary.findSalary(" And SalaryID>0").Rows[0]["SalaryName"]);
            // Begin and end year-month go in as a between range on SYear*100+SMonth, and the raw
            // filter is appended after the worktype check.
            salary.calDetail("2025", "1", "2025", "6", " And C.DepartmentID=3");
            Assert.Contains("Where A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n and B.worktype is not null \n And C.DepartmentID=3\n", DataSource.LastSql);
        }

        [Fact]
        public void MonthRangesCrossTheYearAndFiltersComeAsParameters()
        {
            Login();
            Salary salary = new Salary();
            // November 2024 to February 2025 become 2024*100+11 = 202411 and 2025*100+2 = 202502,
            // so the range crosses the year.
            salary.calTempToal("3,4", "2024", "11", "2025", "2", "");
            Assert.Contains("y.departmentid in (Select F1 From dbo.f_splitstr(@DepartmentID,','))", DataSource.LastSql);
            Assert.EndsWith(" @BeginYearMonth=202411, @EndYearMonth=202502, @DepartmentID='3,4'", DataSource.LastSql);
            // Rows with an empty or missing bank code are given pay type 2; a single department is
            // compared with =, and the salary IDs are split from a list.
            salary.getByPayType("3", "2024", "11", "2025", "2", "1,2");
            Assert.Contains("case when (b.bankcode is null or b.bankcode='') then 2", DataSource.LastSql);
            Assert.Contains("A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n and d.departmentId = @DepartmentID \n and g.salaryid in (Select F1 From dbo.f_splitstr(@SalaryID,','))", DataSource.LastSql);
            Assert.EndsWith(" @BeginYearMonth=202411, @EndYearMonth=202502, @DepartmentID='3', @SalaryID='1,2'", DataSource.LastSql);
        }
    }
}
