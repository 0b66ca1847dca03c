/*
 * Exercises HrReport's SQL-building and procedure-calling methods against a stubbed data layer.
 * Each test logs in, calls one report method, then checks the statement text captured in
 * DataSource.LastSql. The asserts treat that text as the statement of the most recent call, so
 * every check has to come before the next call. Tests that read results first seed a named table
 * with Table and Row, so the matching procedure returns those rows. Across the asserts the
 * logged-in user's ID appears as 7, and session keys such as ManageDepartmentsID and OrderByType
 * add extra filters or ordering.
 */
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using COSystemLib;
using Xunit;
using static ReportManagerLib.Tests.Web;

namespace ReportManagerLib.Tests
{
    public class HrReportTests
    {
        /// <summary>
        /// Shortcut to the last captured statement; read it before the next report call replaces
        /// it.
        /// </summary>
        private static string Sql
        {
            get { return DataSource.LastSql; }
        }

        [Fact]
        public void WorkflowReportsReadTheBpmDatabaseForTheUser()
        {
            Login();
            HrReport hr = new HrReport();
            // The raw filter is appended after the Deleted-state check and before the ordering,
            // and the user's department rights join on user 7.
            hr.getLeaveApplication(" And a.请假人='李四'");
            Assert.Contains(" from BPMDB..BPM_请假单 a WITH(NOLOCK) ", Sql);
            Assert.Contains("DR.UserID='7'", Sql);
            Assert.EndsWith("where b.State <> 'Deleted' \n And a.请假人='李四' Order By a.开始日期,a.结束日期 ", Sql);

            // Page 3 with 10 rows a page gives rows (3-1)*10+1 = 21 through 3*10 = 30.
            hr.getUnusualRecord(" And a.ReasonKind='1'", 10, 3);
            Assert.Contains("join BPMDB..BPM_请假单_明细 e", Sql);
            Assert.Contains("Where RowNo BETWEEN 21 AND 30", Sql);
            // Without paging arguments the statement carries the filter and the rights check
            // twice, but ChangeBeginDate only once.
            hr.getUnusualRecord(" And a.ReasonKind='1'");
            Assert.Equal(2, Regex.Matches(Sql, "And a.ReasonKind='1'").Count);
            Assert.Equal(2, Regex.Matches(Sql, "DR.UserID='7'").Count);
            Assert.Single(Regex.Matches(Sql, "ChangeBeginDate"));
        }

        [Fact]
        public void StaffStructureCarriesItsFilters()
        {
            Login();
            // Arguments are departments, work type, user type, user, start date, end date and
            // difficulty list; each non-empty value becomes its own IN or date clause, and the
            // user ID lands in the department-rights Exists check.
            new HrReport().getUserAgeAll("1,2", "3", "1", "7", "2025-01-01", "2025-12-31", "1,2");
            Assert.Contains("where 1=1  And a.isDifficulty <> 0  and a.departmentId IN(1,2)  and a.workType IN(3)  and a.UserType IN('1')  and a.workDate >= '2025-01-01' \n"
                + " and a.workDate <= '2025-12-31' \n and a.IsDifficulty in (1,2) \n And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=7 And a.DepartmentID=R.DepartmentID) \n", Sql);
        }

        [Fact]
        public void IdListsAndTextAreCleanedBeforeTheyEnterTheStatement()
        {
            Login();
            HrReport hr = new HrReport();
            // Malformed input: department list "1,2'; drop" keeps only "1,2", user type "1,'2" is
            // re-quoted item by item, user "7x" turns into 0, a quote in the date is doubled, and
            // work type "0" adds no clause.
            hr.getUserLevelTemp("1,2'; drop", "0", "1,'2", "7x", "2025'", "", "");
            Assert.Contains("a.departmentId IN(1,2 ) ", Sql);
            Assert.Contains("A.UserType IN('1','2') ", Sql);
            Assert.Contains("a.workDate >= '2025''' ", Sql);
            Assert.Contains("R.UserID=0 ", Sql);
            Assert.DoesNotContain("workType", Sql);

            // Items that are not numbers are dropped ("1,x,'3'" gives 1,3); a list left with no
            // number, such as "x" or "1;2", becomes IN(NULL).
            hr.getUserAgeTotal("1,x,'3'", "x", "", "7", "", "", "1;2");
            Assert.Contains("a.departmentId IN(1,3) ", Sql);
            Assert.Contains("a.workType IN(NULL) ", Sql);
            Assert.Contains("a.IsDifficulty in (NULL) ", Sql);

            // The ninth argument is sex and the eighth the cut-off date for the change history;
            // departments here filter on the newer department when one exists.
            hr.getUserLevelTotal("1,2", "'3x',4", "", "7", "", "", "", "2025-06-30", "2");
            Assert.Contains("ISNULL(hc.NewDep,hc.NowDep) IN(1,2) ", Sql);
            Assert.Contains("A.workType IN('3',4) ", Sql);
            Assert.Contains("a.Sex in (2) ", Sql);
            Assert.Contains("ForceDate <='2025-06-30' group by UserId", Sql);
            // A "0" for department and work type leaves those clauses out while the user type list
            // is still quoted.
            hr.getUserLevelTotal("0", "0", "1,2", "7", "", "", "");
            Assert.Contains("A.UserType IN('1','2') ", Sql);

            // In the cash report "1,2;x" keeps "1,2", the post "3-" is kept as given, and the name
            // filter doubles its quote inside a LIKE pattern.
            hr.getPublicCash("1,2;x", "3-", "0", "", "", "O'Neil", "0,1", "1", "7");
            Assert.Contains("z.DepartmentID IN (1,2 )", Sql);
            Assert.Contains("y.post in (3- )", Sql);
            Assert.Contains("y.UserName like ('%O''Neil%')", Sql);
        }

        [Fact]
        public void SingleDepartmentAndEmptyEndDateBranches()
        {
            Login();
            HrReport hr = new HrReport();
            // A single numeric department switches to the department-children function; an empty
            // cut-off date falls back to today and sex "0" adds nothing.
            hr.getUserAgeTotal("12", "0", "0", "7", "", "", "", "", "0");
            Assert.Contains("FN_System_Department_Children(12) dd", Sql);
            Assert.Contains("ForceDate <='" + DateTime.Today.ToString("yyyy-MM-dd") + "'", Sql);
            Assert.DoesNotContain("a.Sex", Sql);

            // "12x" is not a plain number, so no children lookup is made; sex "1" adds an IN
            // clause.
            hr.getUserAgeTotal("12x", "0", "0", "7", "", "", "", "2025-01-01", "1");
            Assert.DoesNotContain("FN_System_Department_Children", Sql);
            Assert.Contains("a.Sex IN(1)", Sql);

            // With every date empty the history cut-off is today's date and no 1900-01-01 default
            // appears.
            hr.getUserLevelTotal("0", "0", "0", "7", "", "", "", "", "");
            Assert.Contains("ForceDate <='" + DateTime.Now.ToString("yyyy-MM-dd") + "'", Sql);
            Assert.DoesNotContain("hc.ForceDate,'1900-01-01'", Sql);

            hr.getUserAgeAll("0", "0", "1,2", "7", "", "", "", "", "2");
            Assert.Contains("a.UserType IN('1','2') ", Sql);
            Assert.Contains("a.Sex in (2) ", Sql);
            Assert.Contains("WHERE ForceDate <='" + DateTime.Now.ToString("yyyy-MM-dd") + "'", Sql);
        }

        /// <summary>
        /// Year and month give an exclusive upper bound at the first day of the next month; month
        /// 12 of 2025 rolls to 2026-01-01.
        /// </summary>
        [Fact]
        public void InsuranceReportsRollDecemberIntoTheNextYear()
        {
            Login();
            HrReport hr = new HrReport();
            hr.getUserInsuranceAddReport("2025", "12", "0", "0", "0");
            Assert.Contains("DATEDIFF(day,'2026-01-01',C.BeginDate) <0", Sql);
            // Month 5 gives '2025-6-01', without zero padding; a post of "2" adds a post clause
            // and business "0" adds none.
            hr.getUserInsuranceAddReport("2025", "5", "3,4", "2", "0");
            Assert.Contains("DATEDIFF(day,'2025-6-01',C.BeginDate) <0", Sql);
            Assert.Contains("a.DepartmentID In (3,4 )", Sql);
            Assert.Contains("and a.post=2", Sql);
            Assert.DoesNotContain("a.business", Sql);
            // A single department matches on the ancestor-path pattern '%|5|%', and business "1"
            // adds a business clause.
            hr.getUserInsuranceAbateReport("2025", "12", "5", "0", "1");
            Assert.Contains("DATEDIFF(day,'2026-01-01',F.ForceDate) <0", Sql);
            Assert.Contains("Like '%|5|%' And A.DepartmentID=dd.DepartmentID", Sql);
            Assert.Contains("and a.business=1", Sql);
        }

        [Fact]
        public void PagedInsuranceQueriesAskForTheRightPage()
        {
            // The session's managed departments "3,4" become an extra IN filter on every insurance
            // query below.
            Login().Session["ManageDepartmentsID"] = "3,4";
            HrReport hr = new HrReport();
            // Page 2 of 10 gives rows 11 to 20; the date becomes the history cut-off and the
            // session departments close the inner WHERE.
            hr.getInsuranceInfo(" And y.UserName='甲'", "2025-06-30", 10, 2);
            Assert.Contains("WHERE ForceDate <='2025-06-30'", Sql);
            Assert.Contains("where 1=1  And y.UserName='甲' And A.InsuranceInfo=1  And y.departmentId IN(3,4)) T where RowNum between 11 and 20", Sql);
            // Page 3 of 20 gives rows 41 to 60; this query checks rights through user 7 and adds
            // no session department list.
            hr.Query(" And y.UserName='乙'", 20, 3);
            Assert.Contains("DR.UserID=7", Sql);
            Assert.EndsWith("where 1=1  And y.UserName='乙') T where RowNum between 41 and 60", Sql);

            // The unpaged form puts the filter after the InsuranceInfo check and ends with the
            // session list and ordering.
            hr.getInsuranceInfo(" And A.Money>0");
            Assert.EndsWith("Where 1=1  And A.InsuranceInfo=1  \n And A.Money>0 And y.departmentId IN(3,4) ORDER BY z.OrderStr ,A.EndDate", Sql);
        }

        [Fact]
        public void CashReportsFilterAndProcedureReportsReturnRows()
        {
            Login().Session["ManageDepartmentsID"] = "3";
            HrReport hr = new HrReport();
            // Start date, department and escaped name each add one line; the session list "3"
            // comes last, and post "0" adds nothing.
            hr.getPrivadeCash("5", "0", "2025-01-01", "", "0", "O'Neil", "7");
            Assert.Contains(" and  A.EndDate>='2025-01-01' \n and y.departmentId ='5' \n and y.UserName like ('%O''Neil%') \n And y.DepartmentID IN(3) \n", Sql);
            Assert.DoesNotContain("y.post", Sql);
            // The seventh argument picks the B join check: "0" requires a matching B row, "1"
            // requires none.
            hr.getPublicCash("0", "0", "0", "", "", "", "0", "", "7");
            Assert.Contains("and B.ID Is Not Null", Sql);
            hr.getPublicCash("0", "0", "0", "", "", "", "1", "", "7");
            Assert.Contains("and B.ID Is Null", Sql);

            Table("HumanResource_ReportUserInsurance", "UserName", Row("甲"));
            // Hashtable entries become named procedure parameters, with the current user appended
            // as @UserID.
            DataTable dt = hr.getInsuranceInfo(new Hashtable { { "@Year", "2025" } });
            Assert.Equal("甲", dt.Rows[0]["UserName"]);
            Assert.Equal("HumanResource_ReportUserInsurance @Year='2025', @UserID=7", Sql);
        }

        [Fact]
        public void CertificateReportsCarryFiltersAndEscapedNames()
        {
            Login();
            HrReport hr = new HrReport();
            // Single department 12 uses the ancestor-path match; "1,2x" for difficulty keeps 1,2,
            // and the name's quote is doubled.
            hr.getUserCertificateRecheck("12", "2", "O'Brien", "2025-01-01", "", "0", "", "1,2", "1,2x");
            Assert.Contains("Like '%|12|%' And b.DepartmentID=dd.DepartmentID", Sql);
            Assert.Contains(" and a.certificateType ='2' \n and a.certificateName ='O''Brien' \n and crc.TrainingType in(1,2) \n and crc.RecheckDate >='2025-01-01' \n and b.isDifficulty in (1,2) \n", Sql);
            // With ten arguments a department list becomes an IN clause, level "3" adds a level
            // check, and type "0" adds none.
            hr.getUserCertificateRecheck("1,2", "0", "", "3", "", "", "", "", "0", "");
            Assert.Contains("b.departmentId IN(1,2)", Sql);
            Assert.Contains("and a.CertificateLevel ='3'", Sql);
            Assert.DoesNotContain("a.certificateType =", Sql);

            // A null argument adds no clause; the date becomes a DATEDIFF check on ValidDate and
            // the name a LIKE pattern.
            hr.getCertificate("5", "0", null, "2025-01-01", "", "电工'");
            Assert.Contains("and b.departmentId =5 \n and DATEDIFF (Day , '2025-01-01',a.ValidDate ) >=0 \n and a.certificateName like ( '%电工''%')", Sql);
            hr.getCertificate(" And a.UserId=7", "2025-06-30");
            Assert.Contains("ForceDate <='2025-06-30'", Sql);
            Assert.EndsWith("where 1=1 \n And a.UserId=7 Order By C.OrderStr,A.UserID,A.CertificateType,A.TransferDate ", Sql);
            // The total groups by the parameter value name and ends with the rights check for user
            // 7.
            hr.getCertTotal("1,2", "0", "3", "电工", "", "", "1");
            Assert.Contains("b.departmentId IN(1,2)", Sql);
            Assert.Contains("b.business  IN(3)", Sql);
            Assert.EndsWith("R.UserID=7 And b.DepartmentID=R.DepartmentID) \n group by sp.ParamValueName \n ", Sql);
        }

        [Fact]
        public void StaffingProceduresReturnTheirResults()
        {
            Login();
            HrReport hr = new HrReport();
            // Each seeded table answers the procedure of the same name; column types follow the
            // "Name:type" spec.
            Table("HumanResource_Report_DepartmentBusiness", "DepartmentID:int,PeopleNum:int", Row(3, 12));
            Table("HumanResource_Report_JoinTotalForPost", "PostID:int,Total:int", Row(9, 2));
            Table("HumanResource_Report_DepartmentPostInOut", "DepartmentID:int", Row(3), Row(4));
            Assert.Equal(12, hr.DepartmentBusiness(new Hashtable { { "@Year", "2025" } }).Rows[0]["PeopleNum"]);
            Assert.Equal("HumanResource_Report_DepartmentBusiness @Year='2025', @UserID=7", Sql);
            Assert.Equal(2, hr.JoinPostNumberSum(new Hashtable()).Rows[0]["Total"]);
            Assert.Equal(2, hr.DepartmentPostINOUT(new Hashtable(), "7").Tables[0].Rows.Count);
            // No table is seeded for this procedure, so its DataSet comes back with no tables.
            Assert.Empty(hr.DepartmentPostTotal(new Hashtable(), "7").Tables);
        }

        [Fact]
        public void StaffBeforeTheMonthAreSummedForTheDepartment()
        {
            Login();
            // Four staff rows: three in department 9 with fixedPers 1, 2 and 4 and one in
            // department 10 with 8.
            Table("System_users", "DepartmentID:int,fixedPers:int,workDate:date,Isdifficulty:int,children:date",
                Row(9, 1, new DateTime(2020, 1, 1), 1, DBNull.Value), Row(9, 2, new DateTime(2026, 10, 1), 2, DBNull.Value),
                Row(9, 4, new DateTime(2026, 11, 15), 1, DBNull.Value), Row(10, 8, new DateTime(2020, 1, 1), 1, DBNull.Value));
            HrReport hr = new HrReport();
            // Before November 2026 only the 2020-01-01 and 2026-10-01 rows of department 9 count,
            // so 1+2 = 3; the 2026-11-15 row and department 10 are left out.
            Assert.Equal("3", hr.preMonthUsers("9", "2026", "11"));
            // No row starts before November 2019, so the sum is "0" rather than empty.
            Assert.Equal("0", hr.preMonthUsers("9", "2019", "11"));
            Assert.Equal("", hr.countInPers("9", "2026", "11"));
        }

        [Fact]
        public void MovementReportsCarryMonthAndDepartment()
        {
            Login().Session["ManageDepartmentsID"] = "3,4";
            HrReport hr = new HrReport();
            // The department's quote is doubled inside the NewDep check, and the extra filter
            // follows before the ordering.
            hr.getUserIn("5'", " And a.ForceDate>='2025-01-01'");
            Assert.Contains("And ( A.NewDep='5''') \n And a.ForceDate>='2025-01-01' order by c.orderId,b.workdate \n", Sql);
            hr.getFirePsersByDep("1,2x", "2025");
            Assert.Contains("datepart(yy,a.ForceDate)='2025' and datepart(mm,a.ForceDate)=@month and a.userStatus=1 and b.departmentId in (1,2)", Sql);
            // The yearly bound is the start of the next year, and each month's bound is the first
            // day of the following month, as with January's '2025'+'-2-1'.
            hr.getMonthAveragePers("3", "2025");
            Assert.Contains("a.workDate<'2026'+'-1-1'", Sql);
            Assert.Contains("a.workDate<'2025'+'-2-1'", Sql);
            // Year and month are set as variables, and the session departments are passed as a
            // quoted filter string.
            hr.DepartmentPostReport("2025", "12");
            Assert.Contains("set @Year=2025 \n  set @Month=12 \n", Sql);
            Assert.Contains("'And DepartmentID in (3,4)'", Sql);
            Assert.Contains(" from #Temp4 Where PostID Is Not Null \n group by PostID", Sql);
            // The year must parse as a number, so a non-digit year throws FormatException.
            Assert.Throws<FormatException>(() => hr.DepartmentPostReport("二〇二五", "12"));
        }

        [Fact]
        public void StaffQueryAndProceduresTakeTheUserAndParameters()
        {
            System.Web.HttpContext context = Login();
            context.Session["ManageDepartmentsID"] = "3";
            // OrderByType in the session changes the ORDER BY of the staff query.
            context.Session["OrderByType"] = "1";
            HrReport hr = new HrReport();
            hr.query(" and a.UserName='甲'", "7");
            Assert.Contains(" WHERE 1=1  and a.UserName='甲' And Exists(Select 1 From System_UserDepartmentRight DR WITH(NOLOCK) Where DR.UserID=7 And DR.DepartmentID=A.DepartmentID) \n And A.isDifficulty in (-1,1,2,3)  ORDER BY A.OrderID,", Sql);

            Table("HumanResource_Report_UserInfoQueryResult", "UserName", Row("甲"), Row("乙"));
            // Here the user is passed quoted as '7', unlike the procedures that take the session
            // user unquoted.
            Assert.Equal(2, hr.queryUserInfo(new Hashtable { { "@DepartmentID", "" } }, "7").Rows.Count);
            Assert.Equal("HumanResource_Report_UserInfoQueryResult @DepartmentID='', @UserID='7'", Sql);
            // An empty value becomes NULL, and this procedure takes the user as @opUserID.
            hr.UserReduceAssess(new Hashtable { { "@Year", "" } });
            Assert.Equal("HumanResource_Report_UserReduceAssess @Year=NULL, @opUserID=7", Sql);
            hr.ReBuildUserInfo(new Hashtable());
            Assert.Equal("HR_UserInfoRegister_Update @UserID=7", Sql);

            Table("HR_WorkCheckType", "WorkCheckName,KindID", Row("事假", "3"), Row("病假", "3"));
            Assert.Equal(2, hr.GetLeaveType().Rows.Count);
        }
    }
}
