/*
 * Builds and runs the SQL Server batches behind three age-structure head-count reports, each
 * returning one DataTable of per-group counts split into age bands. Each public method first turns
 * its filter arguments into one WHERE fragment, groupsql, passing list filters through
 * ToNumberList and doubling quotes in date text. It splices that fragment into three queries
 * inside a single batch: per-band counts per group, a band-0 total per group, and one overall head
 * count. The batch stores the rows in #temp, fills each row's percentage share from the overall
 * count, selects the table and drops it. The business report and the nine-argument post report
 * take department, post or business from each person's latest HR_ChangeDetail record up to
 * UserEndDate; the seven-argument report reads department and post straight from system_users.
 */
using System;
using System.Data;
using System.Web;
using COSystemLib.Base;
namespace ReportManagerLib
{
    public partial class HrReport : COSystemLib.BusinessBase
    {
        /// <summary>
        /// Turns a comma-separated filter value into a list of integers for an SQL IN clause. Each
        /// item is parsed as a long and re-emitted from that number, and items that do not parse
        /// are dropped. For example, " '3', 5 ,x" yields "3,5". values must not be null, because
        /// Split is called on it directly.
        /// </summary>
        private static string ToNumberList(string values)
        {
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
            foreach (string item in values.Split(','))
            {
                long number;
                // Whitespace is trimmed, then single quotes, then whitespace again, so both " '12'
                // " and "'12'" parse as 12.
                if (long.TryParse(item.Trim().Trim('\'').Trim(), out number))
                {
                    items.Add(number.ToString());
                }
            }
            // When nothing parses, the method returns the literal NULL. The caller's IN(NULL) then
            // matches no rows, so a filter with no valid numbers excludes everyone instead of
            // being ignored.
            return items.Count > 0 ? string.Join(",", items.ToArray()) : "NULL";
        }

        #region  人员结构-按业务统计
        /// <summary>
        /// Business-grouped version. Each person's department and business come from the
        /// HR_ChangeDetail row with the highest ID among that user's rows whose ForceDate is on or
        /// before UserEndDate. Rows with TypeId 4 are removed only after that maximum is picked, so
        /// a user whose latest row has TypeId 4 drops out entirely instead of falling back to an
        /// earlier row. departmentId must not be null, since IndexOf is called on it unchecked.
        /// </summary>
        public DataTable getUserAgeTotalForBusiness(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string UserEndDate, string Sex)
        {
            // Every query in the batch starts from this condition. Rows with isDifficulty 0 are
            // therefore always excluded, even when the isDifficulty filter below lists 0. For
            // example, "0,1" still yields only rows with 1.
            string groupsql = " And a.isDifficulty <> 0 ";
            //部门      
            if (departmentId.IndexOf(",") > -1)
            {
                // With a comma, the value is treated as an explicit list. Each list entry is
                // compared with the effective department, which is NewDep when it is set and
                // NowDep otherwise.
                groupsql = groupsql + " and IsNull(E.NewDep,E.NowDep) IN(" + ToNumberList(departmentId) + ") ";
            }
            else
            {
                // A single id is used only when it converts to a positive number. Otherwise no
                // department condition is added.
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                {
                    // Matches people whose effective department is among the DepartmentID rows
                    // that FN_System_Department_Children returns for this id.
                    groupsql = groupsql + " and Exists(Select 1 From FN_System_Department_Children(" + PublicFuction.CNullToInt64(departmentId) + ") dd Where  IsNull(E.NewDep,E.NowDep)=dd.DepartmentID) ";
                }
            }

            //工种
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {
                // "0" and the empty string both mean no work-type filter, and null is also
                // skipped.
                groupsql = groupsql + " and a.workType IN(" + ToNumberList(workType) + ") ";
            }
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
            {
                // UserType goes through PublicFuction.FormatIN, not ToNumberList, and its output
                // is placed inside IN(...) as returned.
                groupsql = groupsql + " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                // Dates are inserted as quoted SQL text, so single quotes are doubled to keep the
                // literal closed.
                groupsql = groupsql + " and a.workDate >= '" + BeginDate.Replace("'", "''") + "' \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                groupsql = groupsql + " and a.workDate <= '" + EndDate.Replace("'", "''") + "' \n";
            }
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                groupsql = groupsql + " and a.IsDifficulty in (" + ToNumberList(isDifficulty) + ") \n";
            }
            // Only the empty string is replaced with today's date. A null UserEndDate stays null
            // and is later concatenated into the SQL as empty text.
            if (UserEndDate == "")
            {
                UserEndDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            if (UserEndDate != null)
            {
                // Quotes are doubled here because UserEndDate is pasted into a quoted literal
                // three times in the batch below.
                UserEndDate = UserEndDate.Replace("'", "''");
            }
            if (Sex != null && !Sex.Equals("0") && !Sex.Equals(""))
            {
                // The sex filter goes through ToNumberList, so only numeric codes survive.
                groupsql = groupsql + " and a.Sex IN(" + ToNumberList(Sex) + ") ";
            }
            // Added last and to every query: a person counts only if the caller's UserID has a
            // System_UserDepartmentRight row for that person's effective department.
            groupsql = groupsql + " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + PublicFuction.CNullToInt64(UserID) + " And IsNull(E.NewDep,E.NowDep)=R.DepartmentID) \n";

            // Age is whole months since Birthday divided by 12. One is then subtracted when adding
            // that many years to Birthday lands after now, which covers a birthday later in the
            // current month. Bands are: 1 for age 25 or under, 2 for 26–35, 3 for 36–45, 4 for
            // 46–50, 5 for 51–60, 6 for 61–70 and 7 for over 70, so age 40 falls in band 3. The
            // second half of the Union adds one row per business with sequenceId 0, counting
            // everyone in that business. The #temp column named post holds the business value
            // here.
            string sql = " create table #temp (post int,sequenceId int,usercount int,rate decimal(5,2),Age int ) \n"
                           + "declare @totalPers int \n"
                           + "insert into #temp select q.Business,q.sequenceId,q.usercount,0,q.Age from ( \n"
                           + "select Business,sequenceId,count(*) as usercount,Avg(Age) Age from  ( \n"
                           + "select b.paramValue Business,case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>60 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  \n"
                           + "end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age \n"
                           + "from system_users a WITH(NOLOCK) \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + "left join System_paramValue b WITH(NOLOCK) on ISNULL(E.NewBusiness,E.NowBusiness)=b.paramValue and b.paramTypeId='10400501' \n"
                           + "where 1=1 " + groupsql
                           + ") x \n"
                           + "group by x.Business,x.sequenceId \n"
                           + " Union  \n"
                           + "select b.paramValue Business,0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age \n"
                           + "from system_users a WITH(NOLOCK) \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + "left join System_paramValue b WITH(NOLOCK) on ISNULL(E.NewBusiness,E.NowBusiness)=b.paramValue and b.paramTypeId='10400501' \n"
                           + "where  1=1 " + groupsql
                           + " group by b.paramValue ) q order by q.Business,q.sequenceId \n"
                           + "select @totalPers=count(*) from system_users a \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + " where  1=1  \n" + groupsql
                           + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                           + "select * from  #temp \n"
                           + "drop table #temp  ";


            DataTable dt = new System.Data.DataTable();
            // rate is usercount*0.01*100/@totalPers*100, which is the group's percentage of
            // everyone passing groupsql. For example, 3 of 12 people gives 0.03, then 3.00, then
            // 0.25, then 25.00. Band-0 total rows get their share the same way. Only the final
            // select * from #temp produces a result set, because the @totalPers assignment, the
            // insert and the update return none.
            COSystemLib.DataSource.Query(sql, null, dt);
            return dt;
        }

        #endregion

        #region  人员结构-按岗位统计
        /// <summary>
        /// Post-grouped version without a change-history lookup. Department, post and the other
        /// filtered columns are read straight from system_users, and there is no UserEndDate or Sex
        /// filter. It returns the same #temp layout: post, sequenceId 0–7, usercount, rate and
        /// average Age.
        /// </summary>
        public DataTable getUserAgeTotal(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty)
        {
            // As in the other reports, isDifficulty 0 is always excluded, regardless of the
            // isDifficulty argument.
            string groupsql = " And a.isDifficulty <> 0 ";
            //部门      
            if (departmentId.IndexOf(",") > -1)
            {
                // The comma-list form compares the list with system_users.departmentId directly.
                groupsql = groupsql + " and a.departmentId IN(" + ToNumberList(departmentId) + ") ";
            }
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                {
                    // A single id matches any department whose AncestorID, followed by its own ID
                    // and '|', contains |id|. For example, AncestorID "|1|4|" with DepartmentID 9
                    // becomes "|1|4|9|", which matches ids 1, 4 and 9, so the department and its
                    // descendants are included.
                    groupsql = groupsql + " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId) + "|%' And A.DepartmentID=dd.DepartmentID) ";
                }
            }
            //工种
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {
                // "0", empty and null all leave work type unfiltered.
                groupsql = groupsql + " and a.workType IN(" + ToNumberList(workType) + ") ";
            }
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
            {
                // UserType goes through PublicFuction.FormatIN, and its output is placed inside
                // IN(...) as returned.
                groupsql = groupsql + " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                // Quotes are doubled because the date becomes a quoted SQL literal.
                groupsql = groupsql + " and a.workDate >= '" + BeginDate.Replace("'", "''") + "' \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                groupsql = groupsql + " and a.workDate <= '" + EndDate.Replace("'", "''") + "' \n";
            }
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                // This narrows rows further, but the base isDifficulty <> 0 condition still
                // applies.
                groupsql = groupsql + " and a.IsDifficulty in (" + ToNumberList(isDifficulty) + ") \n";
            }
            // The permission check uses the department stored on system_users, because this
            // version has no change-history join.
            groupsql = groupsql + " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + PublicFuction.CNullToInt64(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
            // Uses the same age formula and fixed bands 1–7 as the business report, plus a band-0
            // total row per post. The overall count here queries system_users alone with groupsql.
            // This works because every condition in this version refers only to alias a.
            string sql = " create table #temp (post int,sequenceId int,usercount int,rate decimal(5,2),Age int  ) \n"
                           + "declare @totalPers int \n"
                           + "insert into #temp select q.post,q.sequenceId,q.usercount,0,q.Age from ( \n"
                           + "select post,sequenceId,count(*) as usercount,avg(Age) Age from  ( \n"
                           + "select a.post,case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>60 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 \n"
                           + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  \n"
                           + "end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age \n"
                           + "from system_users a \n"
                           + "left join System_paramValue b on a.post=b.paramValue and b.paramTypeId='30' \n"
                           + "where  1=1 " + groupsql
                           + ") x \n"
                           + "group by x.post,x.sequenceId \n"
                           + " Union  \n"
                           + "select a.post,0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age \n"
                            + "from system_users a \n"
                            + "left join System_paramValue b on a.post=b.paramValue and b.paramTypeId='30' \n"
                            + "where  1=1 " + groupsql
                           + " group by a.post ) q order by q.post,q.sequenceId \n"
                           + "select @totalPers=count(*) from system_users a where 1=1\n" + groupsql
                           + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                           + "select * from  #temp \n"
                           + "drop table #temp  ";


            DataTable dt = new System.Data.DataTable();
            // The batch produces one result set, from its final select * from #temp.
            COSystemLib.DataSource.Query(sql, null, dt);
            return dt;
        }

        #endregion

        /// <summary>
        ///  人员结构年龄统计表(按岗位统计)
        /// </summary>
        public System.Data.DataTable getUserAgeTotal(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string UserEndDate, string Sex)
        {
            // Nine-argument post report. Post and department come from each user's latest
            // HR_ChangeDetail row with ForceDate on or before UserEndDate, and a user whose latest
            // row has TypeId 4 is dropped. Band boundaries are fixed unless CompanyID is 95, in
            // which case they are read from AgeCompositionSet.
            string groupsql = " And a.isDifficulty <> 0 ";
            //部门      
            if (departmentId.IndexOf(",") > -1)
            {
                // The comma-list form compares the list with the effective department, which is
                // NewDep when it is set and NowDep otherwise.
                groupsql = groupsql + " and IsNull(E.NewDep,E.NowDep) IN(" + ToNumberList(departmentId) + ") ";
            }
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                {
                    // Matches people whose effective department is among the DepartmentID rows
                    // that FN_System_Department_Children returns for this id.
                    groupsql = groupsql + " and Exists(Select 1 From FN_System_Department_Children(" + PublicFuction.CNullToInt64(departmentId) + ") dd Where  IsNull(E.NewDep,E.NowDep)=dd.DepartmentID) ";
                }
            }

            //工种
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {
                // "0", empty and null all leave work type unfiltered.
                groupsql = groupsql + " and a.workType IN(" + ToNumberList(workType) + ") ";
            }
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
            {
                // UserType goes through PublicFuction.FormatIN, and its output is placed inside
                // IN(...) as returned.
                groupsql = groupsql + " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                groupsql = groupsql + " and a.workDate >= '" + BeginDate.Replace("'", "''") + "' \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                groupsql = groupsql + " and a.workDate <= '" + EndDate.Replace("'", "''") + "' \n";
            }
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                groupsql = groupsql + " and a.IsDifficulty in (" + ToNumberList(isDifficulty) + ") \n";
            }
            // Only the empty string becomes today's date in yyyy-MM-dd form. A null value stays
            // null and is concatenated as empty text.
            if (UserEndDate == "")
            {
                UserEndDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            if (UserEndDate != null)
            {
                // Quotes are doubled because UserEndDate appears inside three quoted literals in
                // the batch.
                UserEndDate = UserEndDate.Replace("'", "''");
            }
            if (Sex != null && !Sex.Equals("0") && !Sex.Equals(""))
            {
                // Sex codes pass through ToNumberList, so non-numeric entries are dropped.
                groupsql = groupsql + " and a.Sex IN(" + ToNumberList(Sex) + ") ";
            }
            // Every query in the batch is limited to departments the given UserID has rights to,
            // judged by the effective department.
            groupsql = groupsql + " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + PublicFuction.CNullToInt64(UserID) + " And IsNull(E.NewDep,E.NowDep)=R.DepartmentID) \n";

            // Holds the CASE ... WHEN chain that assigns sequenceId. It deliberately has no
            // closing end, because the batch below appends "end as sequenceId" right after it.
            string strSQL = "";
            // Only when SystemCompany reports CompanyID 95 are band boundaries read from the
            // database. Every other company uses the fixed bands in the else branch.
            if (new COSystemLib.Ado.SystemCompany().CompanyID == 95)
            {
                // 从数据库中获取年龄段集合，使用字符串拼接出sql语句，只针对特定企业有用，别的企业若需要使用，跟进调整
                DataTable dt = new System.Data.DataTable();
                // All AgeCompositionSet rows are read, and row i becomes band i+1, using its
                // UpLimit and LowLimit columns.
                COSystemLib.DataSource.Query("Select * From AgeCompositionSet ", null, dt);
                if (dt.Rows.Count > 0)
                {
                    // Example with three rows (LowLimit, UpLimit) of (0,30), (30,50) and (50,any).
                    // This produces "case when age<=30 then 1", "when >0 and <=30 then 1", "when
                    // >30 and <=50 then 2" and "when >50 then 3". The last row uses only LowLimit,
                    // so its UpLimit is ignored.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (i == 0)
                        {
                            // The first row opens the CASE with an upper-bound-only test, so ages
                            // at or under its UpLimit get band 1.
                            strSQL += string.Format("case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<={0} then {1} \n", dt.Rows[i]["UpLimit"].ToString(), (i + 1).ToString());
                        }
                        // This if/else runs for every row, including the first. With a single row,
                        // the CASE becomes "<=UpLimit then 1" followed by ">LowLimit then 1".
                        if (i == dt.Rows.Count - 1)
                        {
                            // The last row is open-ended: any age above its LowLimit gets the last
                            // band number.
                            strSQL += string.Format("when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>{0} then {1}  \n", dt.Rows[i]["LowLimit"].ToString(), (i + 1).ToString());
                        }
                        else
                        {
                            // Middle rows test LowLimit < age <= UpLimit. The limit values are
                            // inserted as their ToString text.
                            strSQL += string.Format("when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>{0} and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<={1} then {2} \n", dt.Rows[i]["LowLimit"].ToString(), dt.Rows[i]["UpLimit"].ToString(), (i + 1).ToString());
                        }
                    }
                }

            }
            else
            {
                // These are the same fixed bands as the other reports: 1 for age 25 or under, 2
                // for 26–35, 3 for 36–45, 4 for 46–50, 5 for 51–60, 6 for 61–70 and 7 for over 70.
                strSQL = "case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>60 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 \n"
                                  + "when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  \n";
            }
            // The band chain is spliced between "select ... post," and "end as sequenceId". The
            // second half of the Union adds a sequenceId 0 total per effective post. @totalPers
            // counts everyone passing groupsql over the same history join without the
            // parameter-value join, and rate becomes each row's percentage of that total, so 3 of
            // 12 people gives 25.00.
            string sql = " create table #temp (post int,sequenceId int,usercount int,rate decimal(5,2),Age int  ) \n"
                           + "declare @totalPers int \n"
                           + "insert into #temp select q.post,q.sequenceId,q.usercount,0,q.Age from ( \n"
                           + "select post,sequenceId,count(*) as usercount,avg(Age) Age from  ( \n"
                           + "select ISNULL(E.NewPost,E.NowPost) post,\n" + strSQL
                           + "end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age \n"
                           + "from system_users a WITH(NOLOCK) \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + "left join System_paramValue b WITH(NOLOCK) on ISNULL(E.NewPost,E.NowPost)=b.paramValue and b.paramTypeId='30' \n"
                           + "where  1=1 " + groupsql
                           + ") x \n"
                           + "group by x.post,x.sequenceId \n"
                           + " Union  \n"
                           + "select ISNULL(E.NewPost,E.NowPost),0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age \n"
                           + "from system_users a WITH(NOLOCK) \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + "left join System_paramValue b WITH(NOLOCK) on ISNULL(E.NewPost,E.NowPost)=b.paramValue and b.paramTypeId='30' \n"
                           + "where  1=1 " + groupsql
                           + " group by ISNULL(E.NewPost,E.NowPost) ) q order by q.post,q.sequenceId \n"
                           + "select @totalPers=count(*) from system_users a \n"
                           + " Inner JOIN ( \n"
                           + "     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) \n"
                           + "     INNER JOIN ( \n"
                           + "        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) \n"
                           + "        WHERE ForceDate <='" + UserEndDate + "' \n"
                           + "        GROUP BY UserId \n"
                           + "     )T ON HC.ID=T.ID \n"
                           + "     WHERE HC.TypeId <> 4 \n"
                           + " ) E ON A.UserID=E.UserId \n"
                           + " where 1=1\n" + groupsql
                           + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"
                           + "select * from  #temp \n"
                           + "drop table #temp  ";


            DataTable dt2 = new System.Data.DataTable();
            // The batch yields one result set, from select * from #temp. The temporary table is
            // dropped at the end of the same batch.
            COSystemLib.DataSource.Query(sql, null, dt2);
            return dt2;
        }


    }
}
