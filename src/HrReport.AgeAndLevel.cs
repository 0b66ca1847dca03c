/*
 * Builds HR headcount tables: employees by age bracket, by post or business line crossed with
 * education level, and by education level alone. Each public method appends optional filters to a
 * WHERE fragment and splices it into one SQL Server batch. That batch fills a #temp table,
 * computes each row's share of a total, selects the table and drops it. The result comes back
 * through DataSource.Query. Overloads with a Sex argument take department, and in the level
 * reports post or business, from each person's newest HR_ChangeDetail row dated on or before a
 * cutoff. Every method keeps a non-zero isDifficulty and the caller's department rights.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace ReportManagerLib
{
    public partial class HrReport : BusinessBase
    {
        /// <summary>
        /// Cuts a comma list down to the characters 0-9, comma and space so it can be pasted into
        /// an IN (...) clause. For example, "3, 5;x7" becomes "3, 57": the semicolon and the letter
        /// are dropped and the digits on either side join up.
        /// </summary>
        private static string FilterIdList(string value)
        {
            // A null argument gives an empty string rather than an exception.
            if (value == null)
                return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                // Minus signs, decimal points, quotes and letters all fail this test and are
                // silently discarded.
                if ((ch >= '0' && ch <= '9') || ch == ',' || ch == ' ')
                    sb.Append(ch);
            }
            // The result keeps the kept characters in their original order and adds nothing, so an
            // input with no digits comes back as only commas and spaces, or empty.
            return sb.ToString();
        }

        /**
         * 员工年龄分段统计
         */
        public DataTable getUserAgeAll(string departmentId, string workType, string UserType,string UserID, string BeginDate, string EndDate, string isDifficulty)
        {
            // Baseline filter: only rows with a non-zero isDifficulty are ever counted, and the
            // isDifficulty argument further down can only narrow within those.
            string sWhere = " And a.isDifficulty <> 0 ";
            // departmentId must not be null, because IndexOf is called on it directly. A value
            // containing a comma is treated as an explicit list matched against a.departmentId
            // alone, with no sub-departments added.
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and a.departmentId IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                // A single id is converted with PublicFuction.CNullToInt64 and used only when the
                // result is positive, so 0 or an empty value adds no department filter. The LIKE
                // builds AncestorID followed by the department's own id and a pipe. It keeps the
                // user when the requested id appears between pipes in that string. That matches
                // the department itself as well as any department whose AncestorID contains the
                // id.
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and Exists(Select 1 From System_Department dd Where "
                        + " dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId)
                        + "|%' And A.DepartmentID=dd.DepartmentID) ";
            }
            // For workType and UserType, null, "" and "0" all mean no filter.
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and a.workType IN(" + FilterIdList(workType) + ") ";
            // UserType goes through PublicFuction.FormatIN instead of FilterIdList, so the rules
            // for its list come from that helper.
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            // Both date bounds are inclusive and compare a.workDate with the text passed through
            // SqlText. Either end can be left open by passing null or "".
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            // Here only null or "" skips the filter, so any other list narrows the non-zero values
            // already kept by the baseline.
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            // Always appended last, so even with no other filter the counts cover only departments
            // for which the given UserID has a System_UserDepartmentRight row. The same fragment
            // is reused three times in the batch, so the buckets, the all-employees row and
            // @totalPers all see identical rows.
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
            // Age is in whole years: months between Birthday and now divided by 12, minus one when
            // adding that many years to Birthday lands after now. For example, DATEDIFF counts 360
            // months for someone whose birthday falls later in the current month, giving 30. The
            // 30th anniversary is still ahead, so the age is 29. Brackets are 1 for up to 25, 2
            // for 26-35, 3 for 36-45, 4 for 46-50 and 5 for 51-60. CASE takes the first match, so
            // 6 receives only 61-70, and 7 is over 70.
            string sql = " create table #temp (sequenceId int,usercount int,rate decimal(5,2), Age int ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp select q.sequenceId,q.usercount,0,q.Age from ( \n"
                + "select sequenceId,count(*) as usercount,Avg(Age) Age from  ( \n"
                + "select case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  \n"
                + "end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age  \n"
                + "from system_users a \n"
                + "where 1=1 " + sWhere
                + ") x \n"
                + "group by x.sequenceId \n"
                + " Union  \n"
                + "select 0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age \n"
                + "from system_users a \n"
                + "where  1=1 " + sWhere
                + ") q  order by q.sequenceId \n"
                + "select @totalPers=count(*) from system_users a where 1=1 " + sWhere
                + "update #temp set rate= usercount*0.01*100/NULLIF(@totalPers,0) *100 \n"
                + "select * from  #temp \n"
                + "drop table #temp  ";

            // The returned rows are sequenceId, usercount, rate and Age. Row 0 comes from the
            // second half of the UNION and holds the overall count and average age. rate is
            // usercount as a percentage of @totalPers: 30 of 120 gives 30*0.01*100 = 30, then /120
            // = 0.25, then *100 = 25.00. NULLIF turns a zero total into a NULL rate instead of a
            // divide error.
            DataTable tab = new DataTable();
            // Among the batch's statements only the final select * from #temp produces a result
            // set, and that is what fills tab.
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /**
         * 员工年龄分段统计,加入离职
         */
        public DataTable getUserAgeAll(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string UserEndDate, string Sex)
        {
            // Works like the first overload, except that each user's department is the NewDep of
            // their newest HR_ChangeDetail row, falling back to NowDep. Sex and a cutoff date are
            // also added.
            string sWhere = " And a.isDifficulty <> 0 ";
            // A comma list is matched against that effective department directly, with no
            // sub-departments added.
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and IsNull(E.NewDep,E.NowDep) IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                // A single positive id is expanded through FN_System_Department_Children. The user
                // is kept when their effective department is one of the rows that function
                // returns.
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and Exists(Select 1 From FN_System_Department_Children(" + PublicFuction.CNullToInt64(departmentId) + ") dd Where "
                        + " IsNull(E.NewDep,E.NowDep)=dd.DepartmentID) ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and a.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            // Sex follows the workType convention: null, "" or "0" counts both.
            if (Sex != null && !Sex.Equals("") && !Sex.Equals("0"))
                sWhere += " and a.Sex in (" + FilterIdList(Sex) + ") \n";
            // With no cutoff, today's date in yyyy-MM-dd form is used, so change records effective
            // up to today are considered.
            if (UserEndDate == null || UserEndDate.Equals(""))
                UserEndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Rights are checked against the effective department from the change record, not
            // against a.DepartmentID.
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And IsNull(E.NewDep,E.NowDep)=R.DepartmentID) \n";
            // The derived table E appears in all three queries. For each UserId it takes the row
            // with the highest ID among HR_ChangeDetail rows whose ForceDate is on or before the
            // cutoff. The user is then dropped entirely when that row has TypeId 4. The inner join
            // leaves out users with no change row by the cutoff. Because MAX(ID) chooses the row,
            // "newest" means highest ID, not latest ForceDate.
            string sql = " create table #temp (sequenceId int,usercount int,rate decimal(5,2), Age int ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp select q.sequenceId,q.usercount,0,q.Age from ( \n"
                + "select sequenceId,count(*) as usercount,Avg(Age) Age from  ( \n"
                + "select case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 \n"
                + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  \n"
                + "end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age  \n"
                + "from system_users a \n"
                + " Inner JOIN ( \n"
                + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                + "     INNER JOIN ( \n"
                + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                + "        WHERE ForceDate <='" + SqlText(UserEndDate) + "' \n"
                + "        GROUP BY UserId \n"
                + "     )T ON HC.ID=T.ID \n"
                + "     WHERE HC.TypeId <> 4 \n"
                + " ) E ON A.UserID=E.UserId \n"
                + "where 1=1 " + sWhere
                + ") x \n"
                + "group by x.sequenceId \n"
                + " Union  \n"
                + "select 0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age \n"
                + "from system_users a \n"
                + " Inner JOIN ( \n"
                + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                + "     INNER JOIN ( \n"
                + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                + "        WHERE ForceDate <='" + SqlText(UserEndDate) + "' \n"
                + "        GROUP BY UserId \n"
                + "     )T ON HC.ID=T.ID \n"
                + "     WHERE HC.TypeId <> 4 \n"
                + " ) E ON A.UserID=E.UserId \n"
                + "where  1=1 " + sWhere
                + ") q  order by q.sequenceId \n"
                + "select @totalPers=count(*) from system_users a \n"
                + " Inner JOIN ( \n"
                + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                + "     INNER JOIN ( \n"
                + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                + "        WHERE ForceDate <='" + SqlText(UserEndDate) + "' \n"
                + "        GROUP BY UserId \n"
                + "     )T ON HC.ID=T.ID \n"
                + "     WHERE HC.TypeId <> 4 \n"
                + " ) E ON A.UserID=E.UserId \n"
                + " where 1=1 " + sWhere
                + "update #temp set rate= usercount*0.01*100/NULLIF(@totalPers,0) *100 \n"
                + "select * from  #temp \n"
                + "drop table #temp  ";

            // Result shape and rate arithmetic match the first overload, with @totalPers counted
            // over the same joined and filtered rows.
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /**
         * 特殊职级（营业站长、专业人员、经营管理）员工结构
         */
        public DataTable getUserLevelTempForBusiness(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty)
        {
            // Filters are built exactly as in the first getUserAgeAll overload, with department,
            // work date and rights all read from system_users.
            string sWhere = " And a.isDifficulty <> 0 ";
            // As there, a comma list is matched on a.departmentId only, while a single id also
            // takes in departments whose AncestorID contains it.
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and a.departmentId IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and Exists(Select 1 From System_Department dd Where "
                        + " dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId)
                        + "|%' And A.DepartmentID=dd.DepartmentID) ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and A.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and A.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
            // Users are grouped by the pair (Business parameter value, eduLevel parameter value).
            // A Business or eduLevel with no System_paramValue row of the given ParamTypeID
            // becomes 0, so all unmatched values merge into one 0 group on that axis.
            string sql = "create table #temp (post int,eduLevel int,usercount int,rate decimal(5,2) ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp  \n"
                + "select  IsNull(P.ParamValue,0),IsNull(L.ParamValue,0),count(*) as usercount ,0 from system_users a \n"
                + " Left Join System_paramValue P On A.Business=P.ParamValue And P.ParamTypeID='10400501' \n"
                + " Left Join System_paramValue L On A.eduLevel=L.ParamValue And L.ParamTypeID='5'\n"
                + "  where 1=1 " + sWhere;
            // @totalPers is the sum of the inserted counts, so the rates across all rows add up to
            // roughly 100. For example, groups of 3, 5 and 12 give 15.00, 25.00 and 60.00. If
            // nothing was inserted, the update touches no rows and an empty table comes back.
            sql += "group by IsNull(P.ParamValue,0),IsNull(L.ParamValue,0) \n"
                    + "select @totalPers=sum(usercount) from  #temp   \n"
                    + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                    + "select * from  #temp \n"
                    + "drop table #temp  ";
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /**
         * 特殊职级（营业站长、专业人员、经营管理）员工结构，加入离职
         */
        public DataTable getUserLevelTempForBusiness(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string ForceEndDate, string Sex)
        {
            // Filters mirror the other Sex overloads, but counting starts from HR_ChangeDetail
            // rows rather than from system_users.
            string sWhere = " And a.isDifficulty <> 0 ";
            // A comma list is compared with NewDep, falling back to NowDep, on the selected change
            // row.
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and ISNULL(hc.NewDep,hc.NowDep) IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                // A single positive id keeps change rows whose effective department is among the
                // rows FN_System_Department_Children returns for it.
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and ISNULL(hc.NewDep,hc.NowDep) IN (select DepartmentID from dbo.FN_System_Department_Children('" + PublicFuction.CNullToInt64(departmentId) + "')) \n ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and A.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and A.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            if (Sex != null && !Sex.Equals("") && !Sex.Equals("0"))
                sWhere += " and a.Sex in (" + FilterIdList(Sex) + ") \n";
            // A given cutoff is applied twice: in the subquery that picks each user's latest row,
            // and here on hc.ForceDate. In this second test a null ForceDate counts as the
            // earliest date and always passes. Without a cutoff, only the subquery uses today's
            // date and this extra test is skipped.
            if (ForceEndDate != null && !ForceEndDate.Equals(""))
                sWhere += " and isnull(hc.ForceDate,'1900-01-01') <= '" + SqlText(ForceEndDate) + "' \n";
            else
                ForceEndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            // Rights are tested on the effective department of the change row, not on the user's
            // current DepartmentID.
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And ISNULL(hc.NewDep,hc.NowDep)=R.DepartmentID) \n";
            // Subquery t keeps, for each user, only the change row with the highest ID dated by
            // the cutoff. hc.TypeId<>4 then removes that row, which drops the user. Business comes
            // from NewBusiness, falling back to NowBusiness, while education still comes from
            // system_users. system_users is left-joined, but sWhere always tests a.isDifficulty,
            // so change rows with no matching user fail it and are not counted.
            string sql = "create table #temp (post int,eduLevel int,usercount int,rate decimal(5,2) ) \n"
                + "declare @totalPers int \n"
                + " insert into #temp  \n"
                + " select IsNull(P.ParamValue,0),IsNull(L.ParamValue,0),count(hc.UserID) as usercount ,0 from HR_ChangeDetail hc WITH (NOLOCK) \n"
                + " left Join system_users a WITH(NOLOCK) On a.UserID=hc.UserID \n"
                + " inner join (select max(ID)id,UserId from HR_ChangeDetail WITH (NOLOCK) where ForceDate <='" + SqlText(ForceEndDate) + "' group by UserId ) t on t.Id=hc.Id  \n"
                + "  Left Join System_paramValue P WITH (NOLOCK) On isnull(hc.NewBusiness,hc.NowBusiness)=P.ParamValue And P.ParamTypeID='10400501' \n"
                + " Left Join System_paramValue L WITH (NOLOCK) On A.eduLevel=L.ParamValue And L.ParamTypeID='5' \n"
                + " where hc.TypeId<>4 " + sWhere;
            // Same percentage step as the other level reports: each group's share of the summed
            // counts.
            sql += "group by IsNull(P.ParamValue,0),IsNull(L.ParamValue,0) \n"
                    + "select @totalPers=sum(usercount) from  #temp   \n"
                    + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                    + "select * from  #temp \n"
                    + "drop table #temp  ";
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /**
         * 员工结构(职务,学历) 
         */
        public DataTable getUserLevelTemp(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty)
        {
            // Filters match the first getUserLevelTempForBusiness overload. The difference is that
            // rows are grouped by Post instead of Business.
            string sWhere = " And a.isDifficulty <> 0 ";
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and a.departmentId IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and Exists(Select 1 From System_Department dd Where "
                        + " dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId)
                        + "|%' And A.DepartmentID=dd.DepartmentID) ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and A.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and A.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
            // Groups by (Post parameter value, education parameter value). A Post or eduLevel with
            // no parameter row of the listed ParamTypeID is reported as 0.
            string sql = "create table #temp (post int,eduLevel int,usercount int,rate decimal(5,2) ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp  \n"
                + "select  IsNull(P.ParamValue,0),IsNull(L.ParamValue,0),count(*) as usercount ,0 from system_users a \n"
                + " Left Join System_paramValue P On A.Post=P.ParamValue And P.ParamTypeID='30' \n"
                + " Left Join System_paramValue L On A.eduLevel=L.ParamValue And L.ParamTypeID='5'\n"
                + "  where 1=1 " + sWhere;
            // Rates are shares of the summed counts; an empty #temp yields an empty result.
            sql += "group by IsNull(P.ParamValue,0),IsNull(L.ParamValue,0) \n"
                    + "select @totalPers=sum(usercount) from  #temp   \n"
                    + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                    + "select * from  #temp \n"
                    + "drop table #temp  ";
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /// <summary>
        /// Counterpart of getUserLevelTemp that reads post and department from each user's latest
        /// HR_ChangeDetail row up to ForceEndDate. It also adds a Sex filter and drops users whose
        /// latest row has TypeID 4. Education level still comes from system_users.
        /// </summary>
        public DataTable getUserLevelTemp(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string ForceEndDate, string Sex)
        {
            // Because every row starts from a change record, a user with no HR_ChangeDetail row
            // dated by the cutoff is never counted.
            string sWhere = " And a.isDifficulty <> 0 ";
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and ISNULL(hc.NewDep,hc.NowDep) IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and ISNULL(hc.NewDep,hc.NowDep) IN (select DepartmentID from dbo.FN_System_Department_Children('" + PublicFuction.CNullToInt64(departmentId) + "')) \n ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and A.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and A.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            if (Sex != null && !Sex.Equals("") && !Sex.Equals("0"))
                sWhere += " and a.Sex in (" + FilterIdList(Sex) + ") \n";
            // As in the business overload, a supplied cutoff is checked both here and in subquery
            // t. An empty one becomes today's date for the subquery only.
            if (ForceEndDate != null && !ForceEndDate.Equals(""))
                sWhere += " and isnull(hc.ForceDate,'1900-01-01') <= '" + SqlText(ForceEndDate) + "' \n";
            else
                ForceEndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And ISNULL(hc.NewDep,hc.NowDep)=R.DepartmentID) \n";
            // Post is NewPost when set and otherwise NowPost, taken from the single change row
            // that subquery t selects for each user.
            string sql = "create table #temp (post int,eduLevel int,usercount int,rate decimal(5,2) ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp  \n"
                + "select  IsNull(P.ParamValue,0),IsNull(L.ParamValue,0),count(hc.UserID) as usercount ,0 from HR_ChangeDetail hc WITH (NOLOCK) \n"
                + " left Join system_users a WITH(NOLOCK) On a.UserID=hc.UserID \n"
                + " inner join (select max(ID)id,UserId from HR_ChangeDetail WITH (NOLOCK) where ForceDate <='" + SqlText(ForceEndDate) + "' group by UserId ) t on t.Id=hc.Id  \n"
                + "  Left Join System_paramValue P WITH (NOLOCK) On ISNULL(hc.NewPost,hc.NowPost)=P.ParamValue And P.ParamTypeID='30' \n"
                + " Left Join System_paramValue L WITH (NOLOCK) On A.eduLevel=L.ParamValue And L.ParamTypeID='5'\n"
                + "  where hc.TypeID<>4 " + sWhere;
            // The percentage step is the same as in the other level reports, over the summed
            // counts of these groups.
            sql += "group by IsNull(P.ParamValue,0),IsNull(L.ParamValue,0) \n"
                    + "select @totalPers=sum(usercount) from  #temp   \n"
                    + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                    + "select * from  #temp \n"
                    + "drop table #temp  ";
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
        /**
         * 学历人数统计
         */
        public DataTable getUserLevelTotal(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty)
        {
            // Filters are the same as in the first getUserAgeAll overload, with department and
            // rights taken from system_users.
            string sWhere = " And a.isDifficulty <> 0 ";
            if (departmentId.IndexOf(",") > -1)
                sWhere += " and a.departmentId IN(" + FilterIdList(departmentId) + ") ";
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                    sWhere += " and Exists(Select 1 From System_Department dd Where "
                        + " dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId)
                        + "|%' And A.DepartmentID=dd.DepartmentID) ";
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
                sWhere += " and A.workType IN(" + FilterIdList(workType) + ") ";
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
                sWhere += " and A.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            if (BeginDate != null && !BeginDate.Equals(""))
                sWhere += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            if (EndDate != null && !EndDate.Equals(""))
                sWhere += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            if (isDifficulty != null && !isDifficulty.Equals(""))
                sWhere += " and a.IsDifficulty in (" + FilterIdList(isDifficulty) + ") \n";
            sWhere += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID="
                + PublicFuction.CNullToInt64(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
            // Counts employees per education parameter value only. eduLevel values without a
            // matching parameter row all land in group 0.
            string sql = "create table #temp (eduLevel int,usercount int,rate decimal(5,2) ) \n"
                + "declare @totalPers int \n"
                + "insert into #temp \n"
                + "select IsNull(L.ParamValue,0),count(*) as usercount ,0 from system_users a \n"
                + " Left Join System_paramValue L On A.eduLevel=L.ParamValue And L.ParamTypeID='5'\n"
                + "  where 1=1 " + sWhere;
            // Example: education groups of 10, 30 and 60 give @totalPers 100 and rates 10.00,
            // 30.00 and 60.00.
            sql += "group by IsNull(L.ParamValue,0) \n"
                     + "select @totalPers=sum(usercount) from  #temp  \n"
                     + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                     + "select * from  #temp \n"
                     + "drop table #temp  ";
            // The returned columns are eduLevel, usercount and rate, with one row per distinct
            // education value found.
            DataTable tab = new DataTable();
            DataSource.Query(sql, null, tab);
            return tab;
        }
    }
}
