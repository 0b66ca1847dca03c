/*
 * Builds HR statistics and listing reports by concatenating filter arguments and session values
 * into SQL text, then runs the text through DataSource.Query into a new DataTable. The last method
 * is the exception: it calls a stored procedure instead. Two private helpers prepare values first:
 * SqlText doubles apostrophes for quoted literals, and SqlList reduces comma lists to digits. The
 * percentage reports share one batch shape: create #temp, insert grouped counts, sum them into
 * @totalPers, update the rate, optionally append a total row, select, then drop. Most methods end
 * their WHERE with an Exists on System_UserDepartmentRight keyed by the current user's id.
 */
using System;
using System.Data;

using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using COSystemLib.Base;
using COSystemLib;

namespace ReportManagerLib
{
    public partial class HrReport : BusinessBase
    {
        /// <summary>
        /// Doubles every apostrophe so the value can sit inside a single-quoted SQL literal; null
        /// comes back unchanged. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Rewrites a comma-separated id list for use after IN( or =. Each item keeps only its
        /// digits, and an item that contained an apostrophe is wrapped in single quotes again.
        /// Example: "3,'12',x7" gives "3,'12',7". An item with no digits becomes empty, so "1,a,2"
        /// gives "1,,2". Null returns null.
        /// </summary>
        private static string SqlList(string value)
        {
            if (value == null)
            {
                return value;
            }
            string[] items = value.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string digits = System.Text.RegularExpressions.Regex.Replace(items[i], "[^0-9]", "");
                // Quoting is decided on the original item, before its digits were extracted, so
                // quoted ids stay quoted and bare numbers stay bare.
                items[i] = items[i].IndexOf('\'') > -1 ? "'" + digits + "'" : digits;
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// Counts people per education level, with each level's share of the total. Department,
        /// dates and the force date come from each user's latest HR_ChangeDetail row, not from the
        /// user row alone. departmentId must be non-null, because IndexOf is called on it directly.
        /// </summary>
        public DataTable getUserLevelTotal(string departmentId, string workType, string UserType, string UserID, string BeginDate, string EndDate, string isDifficulty, string ForceEndDate, string Sex)
        {

            // This base condition is always present. Every later clause starts with "and", so
            // SQL_Where as a whole can follow "hc.TypeID<>4" in the query text.
            string SQL_Where = " And a.isDifficulty <> 0 ";
            // A comma anywhere, even at index 0, selects the list path. Otherwise a single
            // positive id selects that department through FN_System_Department_Children. A value
            // of 0 or non-numeric text adds no department filter.
            if (departmentId.IndexOf(",") > -1)
            {

                // The department is NewDep when it is set and NowDep otherwise. The rights check
                // further down uses the same expression.
                SQL_Where += " and ISNULL(hc.NewDep,hc.NowDep) IN(" + SqlList(departmentId) + ") ";
            }
            else
            {
                if (PublicFuction.CNullToInt64(departmentId) > 0)
                {
                    SQL_Where += " and ISNULL(hc.NewDep,hc.NowDep) IN (select DepartmentID from dbo.FN_System_Department_Children('" + SqlText(departmentId) + "')) \n ";

                }
            }

            // For workType, UserType and Sex, both "0" and "" mean no filter. For isDifficulty and
            // the dates, only "" does.
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {

                SQL_Where += " and A.workType IN(" + SqlList(workType) + ") ";
            }
            if (UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
            {

                SQL_Where += " and A.UserType IN(" + SqlList(UserType) + ") ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {

                SQL_Where += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {

                SQL_Where += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            }
            // Each listed IsDifficulty value is combined with the fixed "<> 0" condition above, so
            // a listed 0 can never match.
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {

                SQL_Where += " and a.IsDifficulty in (" + SqlList(isDifficulty) + ") \n";
            }

            if (Sex != null && !Sex.Equals("") && !Sex.Equals("0"))
            {

                SQL_Where += " and a.Sex in (" + SqlList(Sex) + ") \n";
            }
            //是否强制结束
            if (ForceEndDate != null && !ForceEndDate.Equals(""))
            {

                // A null ForceDate counts as 1900-01-01, so such rows always pass this upper
                // bound.
                SQL_Where += " and isnull(hc.ForceDate,'1900-01-01') <= '" + SqlText(ForceEndDate) + "' \n";
            }
            else
            {
                // With no force date given, today's date (yyyy-MM-dd) is still needed for the
                // latest-record subquery below, but no ForceDate clause is added.
                ForceEndDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            }
            // UserID goes through CNullToInt64, so only a number enters the text. A user is kept
            // only if the current user holds a right on that user's NewDep/NowDep department.
            SQL_Where += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + PublicFuction.CNullToInt64(UserID) + " And ISNULL(hc.NewDep,hc.NowDep)=R.DepartmentID) \n";
            // The inner join to max(ID) per UserId keeps one HR_ChangeDetail row per user: the
            // highest ID whose ForceDate is on or before ForceEndDate. TypeID<>4 is then tested
            // against that latest row only. Users whose eduLevel has no ParamTypeID 5 entry group
            // under level 0.
            string sqlText = @"create table #temp (eduLevel int,usercount int,rate decimal(5,2) ) 
declare @totalPers int 
insert into #temp 
select IsNull(L.ParamValue,0),count(hc.UserID) as usercount ,0 from HR_ChangeDetail hc WITH (NOLOCK) 
 left Join system_users a WITH(NOLOCK) On a.UserID=hc.UserID 
 inner join (select max(ID)id,UserId from HR_ChangeDetail WITH (NOLOCK) where ForceDate <='" + SqlText(ForceEndDate) + @"' group by UserId ) t on t.Id=hc.Id  
  Left Join System_paramValue L WITH (NOLOCK) On A.eduLevel=L.ParamValue And L.ParamTypeID='5'
 where hc.TypeID<>4 " + SQL_Where;
            // The group by must directly follow SQL_Where, and it matches the first selected
            // column, so each level yields one row.
            sqlText += "group by IsNull(L.ParamValue,0) \n";
            sqlText += "select @totalPers=sum(usercount) from  #temp  \n";
            // The rate is a percentage, because usercount*0.01*100 equals usercount. Example: 25
            // of 200 gives 25/200*100 = 12.50 in decimal(5,2). When #temp is empty, no row is
            // updated.
            sqlText += "update #temp set rate= usercount*0.01*100/@totalPers *100 \n";
            sqlText += "select * from  #temp \n";
            // The result set comes from the select before the drop; DataSource.Query fills dt from
            // it.
            sqlText += "drop table #temp  ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;
        }

        /// <summary>
        /// Counts users per ResidenceType, labelled from ParamTypeID 10400504, and adds a
        /// percentage and a total row. Department and workDate are read straight from system_users.
        /// Manager departments and the rights user come from the session.
        /// </summary>
        public DataTable getUserResidenceTypeReport(string departmentId, string workType, string BeginDate, string EndDate, string isDifficulty)
        {

            string sqlText = @"create table #temp (ResidenceType int,ResidenceTypeName varchar(50) ,usercount int,rate decimal(5,2) )  
declare @totalPers int  
insert into #temp (ResidenceType,ResidenceTypeName,UserCount,Rate)  
select IsNull(a.ResidenceType,0),IsNull(b.paramValueName,'未设置') as ResidenceTypeName,count(*) as usercount,0 from system_users a  
Left join System_Department dd  on a.departmentID=dd.DepartmentID
left join system_paramValue b on IsNull(a.ResidenceType,0) = b.paramvalue and b.paramtypeid = '10400504'  
where a.isDifficulty <> 0 ";
            // When the session holds a non-blank ManageDepartmentsID, rows are limited to those
            // departments. The value is inserted exactly as stored, so it must already be a valid
            // comma list.
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {

                sqlText += " And a.departmentId IN(" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }

            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                // The comma test is > 0 here, so a value starting with a comma goes to the subtree
                // branch below instead.
                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";

                }
                else
                {
                    // A single id matches that department and every descendant. The row's
                    // AncestorID, its own id and a trailing '|' are searched for "|id|". If
                    // AncestorID is '|1|5|', department 9 yields '|1|5|9|', which matches ids 1, 5
                    // or 9 but not 59. Apostrophes are stripped here rather than doubled.
                    sqlText += " and dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' \n";

                }
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {

                // Here workType is one quoted value compared with =, not a list as in
                // getUserLevelTotal.
                sqlText += " and a.workType='" + SqlText(workType) + "' ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {

                sqlText += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            }

            if (EndDate != null && !EndDate.Equals(""))
            {

                sqlText += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            }

            if (isDifficulty != null && !isDifficulty.Equals(""))
            {

                sqlText += " and a.IsDifficulty in (" + SqlList(isDifficulty) + ") \n";
            }

            // Session["UserID"] is inserted as text. It must be present, otherwise ToString throws
            // a NullReferenceException before any query runs.
            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And a.DepartmentID=R.DepartmentID) \n";

            // b.OrderID is in the group by so the Order By can sort on it. A residence value with
            // no label still gets its own row, named by the fallback literal in the select.
            sqlText += "group by IsNull(a.ResidenceType,0),b.paramValueName ,b.OrderID \n";
            sqlText += "Order By b.OrderID,b.paramValueName  \n";
            // @totalPers is read before the total row is inserted, so that row never counts toward
            // any rate.
            sqlText += "select @totalPers=sum(UserCount) from #temp   \n";
            sqlText += "update #temp set rate= IsNull(usercount,0)*0.01*100/@totalPers *100  \n";
            sqlText += "insert into #temp (ResidenceType,ResidenceTypeName,UserCount,Rate) \n";
            // The appended total row has key 0 and a fixed rate of 100. Its count is the sum of
            // the group rows, or 0 when there are none. An ungrouped value also produces key 0, so
            // the two rows differ only by name.
            sqlText += "Select 0,'合计',IsNull(sum(IsNull(usercount,0)),0),100 From #temp \n";
            sqlText += "select * from  #temp  \n";
            sqlText += "drop table #temp ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Same batch shape as getUserResidenceTypeReport, grouped by a.Business with labels from
        /// ParamTypeID 10400501. BusinessName is left null when no label matches, since this select
        /// has no fallback name.
        /// </summary>
        public DataTable getUserPlaceTemp(string departmentId, string workType, string BeginDate, string EndDate, string isDifficulty)
        {

            string sqlText = @"create table #temp (Business int,BusinessName varchar(50) ,usercount int,rate decimal(5,2) )  
declare @totalPers int  
insert into #temp (Business,BusinessName,UserCount,Rate)  
select IsNull(a.Business,0),b.paramValueName as BusinessName,count(*) as usercount,0 from system_users a  
Left join System_Department dd  on a.departmentID=dd.DepartmentID
left join system_paramValue b on IsNull(a.Business,0)= b.paramvalue and b.paramtypeid = '10400501'  
where a.isDifficulty <> 0 ";
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {

                sqlText += " And A.DepartmentID IN(" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ") \n";
            }

            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";

                }
                else
                {
                    sqlText += " and dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' \n";

                }
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {

                sqlText += " and a.workType='" + SqlText(workType) + "' ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {

                sqlText += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            }

            if (EndDate != null && !EndDate.Equals(""))
            {

                sqlText += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            }

            if (isDifficulty != null && !isDifficulty.Equals(""))
            {

                sqlText += " and a.IsDifficulty in (" + SqlList(isDifficulty) + ") \n";
            }

            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And a.DepartmentID=R.DepartmentID) \n";

            sqlText += "group by IsNull(a.Business,0),b.paramValueName ,b.OrderID \n";
            sqlText += "Order By b.OrderID,b.paramValueName  \n";
            sqlText += "select @totalPers=sum(UserCount) from #temp   \n";
            sqlText += "update #temp set rate= IsNull(usercount,0)*0.01*100/@totalPers *100  \n";
            sqlText += "insert into #temp (Business,BusinessName,UserCount,Rate) \n";
            sqlText += "Select 0,'合计',IsNull(sum(IsNull(usercount,0)),0),100 From #temp \n";
            sqlText += "select * from  #temp  \n";
            sqlText += "drop table #temp ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Same batch shape again, grouped by a.post with labels from ParamTypeID '30'.
        /// </summary>
        public DataTable getUserPostTemp(string departmentId, string workType, string BeginDate, string EndDate, string isDifficulty)
        {

            string sqlText = @"create table #temp (post int,postName varchar(50) ,usercount int,rate decimal(5,2) )   
declare @totalPers int  
insert into #temp (post,postName,UserCount,Rate)  
select IsNull(a.post,0),b.paramValueName as postName,count(*) as usercount,0 from system_users a  
Left join System_Department dd  on a.departmentID=dd.DepartmentID
left join system_paramValue b on IsNull(a.post,0)= b.paramvalue and b.paramtypeid = '30'  
where  a.isDifficulty <> 0 
";
            if (System.Web.HttpContext.Current.Session["ManageDepartmentsID"] != null && System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {

                sqlText += " And A.DepartmentID IN(" + System.Web.HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ") \n";
            }
            // Replace runs before the null check, so departmentId must be non-null. The
            // apostrophe-free value then feeds both branches.
            departmentId = departmentId.Replace("'", "");
            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";

                }
                else
                {
                    sqlText += " and dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' \n";

                }
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {

                sqlText += " and a.workType='" + SqlText(workType) + "' ";
            }
            if (BeginDate != null && !BeginDate.Equals(""))
            {

                sqlText += " and a.workDate >= '" + SqlText(BeginDate) + "' \n";
            }

            if (EndDate != null && !EndDate.Equals(""))
            {

                sqlText += " and a.workDate <= '" + SqlText(EndDate) + "' \n";
            }

            if (isDifficulty != null && !isDifficulty.Equals(""))
            {

                sqlText += " and a.IsDifficulty in (" + SqlList(isDifficulty) + ") \n";
            }

            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And a.DepartmentID=R.DepartmentID) \n";

            sqlText += "group by IsNull(a.post,0),b.paramValueName ,b.OrderID \n";
            sqlText += "Order By b.OrderID,b.paramValueName  \n";
            sqlText += "select @totalPers=sum(UserCount) from #temp   \n";
            sqlText += "update #temp set rate= IsNull(usercount,0)*0.01*100/@totalPers *100  \n";
            sqlText += "insert into #temp (post,postName,UserCount,Rate) \n";
            sqlText += "Select 0,'合计',IsNull(sum(IsNull(usercount,0)),0),100 From #temp \n";
            sqlText += "select * from  #temp  \n";
            sqlText += "drop table #temp ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Returns a single row: the count of users with isdifficulty 1 or 2, optionally limited by
        /// a department subtree or list and by workType, plus that count's share. Neither the
        /// session nor the rights table is consulted.
        /// </summary>
        public DataTable getUserPostTotal(string departmentId, string workType)
        {

            string sqlText = @"create table #temp (usercount int,rate decimal(5,2) )  
declare @totalPers int  
insert into #temp select x.usercount,0 from (  
select count(*) as usercount from system_users a where a.isdifficulty in (1,2)  
";
            departmentId = departmentId.Replace("'", "");
            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";
                }
                else
                {

                    sqlText += " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' And a.DepartmentID=dd.DepartmentID) \n";
                }
            }
            if (workType != null && !workType.Equals("0") && !workType.Equals(""))
            {

                sqlText += " and a.workType='" + SqlText(workType) + "' ";
            }
            // The denominator counts every user with isdifficulty 1 or 2 and ignores the
            // department and workType filters. The rate is therefore the filtered share of the
            // whole table. Example: 30 of 120 gives 25.00.
            sqlText += @") x  
select @totalPers=count(*) from system_users where isdifficulty in (1,2)   
update #temp set rate= usercount*0.01*100/@totalPers *100  
select * from  #temp  
drop table #temp ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }


        /// <summary>
        /// Lists users with IsDifficulty 1 or 2 whose status-1 contract began before the end of the
        /// chosen month. Users are left out when a type 1/info 1 HR_Insurance row exists, found by
        /// testing B.ID Is Null after the left join. PostTitle is split into 18 one-character
        /// columns P1 to P18; characters past 18 are not returned, and positions past a shorter
        /// title give empty strings. Rows are ordered by WorkDate.
        /// </summary>
        public DataTable getUserInsuranceAddReport(string Year, string Month, string departmentId, string post, string business)
        {
            // The AssuranceInfo test wraps the list in commas and compares its first three
            // characters with ',1,'. It is true only when the first item is exactly 1. Example:
            // '1,3' becomes ',1,3,' and matches; '12,3' becomes ',12,3,' and does not.
            string sqlText = @"Select A.UserName, 
Substring(A.PostTitle,1,1)as P1,
Substring(A.PostTitle,2,1)as P2, 
Substring(A.PostTitle,3,1)as P3, 
Substring(A.PostTitle,4,1)as P4, 
Substring(A.PostTitle,5,1)as P5, 
Substring(A.PostTitle,6,1)as P6, 
Substring(A.PostTitle,7,1)as P7, 
Substring(A.PostTitle,8,1)as P8, 
Substring(A.PostTitle,9,1)as P9, 
Substring(A.PostTitle,10,1)as P10, 
Substring(A.PostTitle,11,1)as P11, 
Substring(A.PostTitle,12,1)as P12, 
Substring(A.PostTitle,13,1)as P13, 
Substring(A.PostTitle,14,1)as P14, 
Substring(A.PostTitle,15,1)as P15, 
Substring(A.PostTitle,16,1)as P16, 
Substring(A.PostTitle,17,1)as P17, 
Substring(A.PostTitle,18,1)as P18, 
Convert(varchar(4),Year(C.BeginDate)) as YearDate, 
Convert(varchar(2),Month(C.BeginDate)) as MonthDate, 
d.paramValueName as residenceType 
From System_Users A  
Left Join HR_Insurance B On A.UserID=B.UserID And B.InsuranceType='1' And B.InsuranceInfo='1' 
Left Join HR_Contract C On A.UserID=C.UserID And C.Status='1' 
left join system_paramValue D on a.residenceType = D.paramValue and D.paramTypeId='10400504'  
Where 
substring(','+A.AssuranceInfo+',',1,3)=',1,' And A.IsDifficulty In (1,2) 
And B.ID Is Null  
";

            departmentId = departmentId.Replace("'", "");
            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";
                }
                else
                {

                    sqlText += " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' And A.DepartmentID=dd.DepartmentID) \n";
                }

            }
            // A value of "0" for post or business means no filter; a null value throws at Equals.
            // The reduced value is compared with =, so a single id is expected.
            if (!post.Equals("0"))
            {

                sqlText += " and a.post=" + SqlList(post);
            }
            if (!business.Equals("0"))
            {

                sqlText += " and a.business=" + SqlList(business);
            }
            // The cutoff is the first day of the month after Month, and December rolls over to
            // January 1 of Year+1. Example: Month 3 gives 'Year-4-01'; Month 12 gives
            // '(Year+1)-01-01'. DATEDIFF(...) < 0 keeps BeginDate before the cutoff. A null
            // BeginDate, meaning no status-1 contract, yields null and drops the user.
            if (PublicFuction.CStrToInt(Month) == 12)
            {

                sqlText += "And DATEDIFF(day,'" + (PublicFuction.CStrToInt(Year) + 1).ToString() + "-01-01',C.BeginDate) <0 \n";
            }
            else
            {

                sqlText += "And DATEDIFF(day,'" + SqlText(Year) + "-" + (PublicFuction.CStrToInt(Month) + 1).ToString() + "-01',C.BeginDate) <0 \n";
            }

            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And a.DepartmentID=R.DepartmentID) \n";

            sqlText += " Order By A.WorkDate ";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }
        /// <summary>
        /// Lists users with IsDifficulty 3 whose AssuranceInfo starts with 1 and who have no type 1
        /// insurance row with info 2, 3 or 4. Each result also needs a TypeID 4 HR_ChangeDetail
        /// record with ForceDate before the end of the chosen month. YearDate, MonthDate and
        /// OtherInfo come from that record. A user with several such records appears once per
        /// qualifying record. No ordering is applied.
        /// </summary>
        public DataTable getUserInsuranceAbateReport(string Year, string Month, string departmentId, string post, string business)
        {
            string sqlText = @"Select A.UserName, 
Substring(A.PostTitle,1,1)as P1,
Substring(A.PostTitle,2,1)as P2, 
Substring(A.PostTitle,3,1)as P3, 
Substring(A.PostTitle,4,1)as P4, 
Substring(A.PostTitle,5,1)as P5, 
Substring(A.PostTitle,6,1)as P6, 
Substring(A.PostTitle,7,1)as P7, 
Substring(A.PostTitle,8,1)as P8, 
Substring(A.PostTitle,9,1)as P9, 
Substring(A.PostTitle,10,1)as P10, 
Substring(A.PostTitle,11,1)as P11, 
Substring(A.PostTitle,12,1)as P12, 
Substring(A.PostTitle,13,1)as P13, 
Substring(A.PostTitle,14,1)as P14, 
Substring(A.PostTitle,15,1)as P15, 
Substring(A.PostTitle,16,1)as P16, 
Substring(A.PostTitle,17,1)as P17, 
Substring(A.PostTitle,18,1)as P18, 
Convert(varchar(4),Year(F.ForceDate)) as YearDate, 
Convert(varchar(2),Month(F.ForceDate)) as MonthDate, 
d.paramValueName as residenceType, 
E.DepartmentName As DepartmentName,F.OtherInfo  
From System_Users A  
Left Join HR_Insurance B On A.UserID=B.UserID And B.InsuranceType='1' And B.InsuranceInfo in ('2','3','4') 
Left Join HR_Contract C On A.UserID=C.UserID And C.Status='3' 
left join system_paramValue D on a.residenceType = D.paramValue and D.paramTypeId='10400504'  
Left Join System_Department E on A.DepartmentID=E.DepartmentID  
Left Join Hr_ChangeDetail F On A.UserID=F.UserID And F.TypeID=4 Where 
substring(','+A.AssuranceInfo+',',1,3)=',1,' And A.IsDifficulty In (3) 
And B.ID Is Null  
";

            departmentId = departmentId.Replace("'", "");
            if (departmentId != null && departmentId != "" && departmentId != "0")
            {

                if (departmentId.IndexOf(",") > 0)
                {

                    sqlText += " and a.DepartmentID In (" + SqlList(departmentId) + " )  \n";
                }
                else
                {

                    sqlText += " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + departmentId.Replace("'", "") + "|%' And A.DepartmentID=dd.DepartmentID) \n";
                }

            }
            if (!post.Equals("0"))
            {

                sqlText += " and a.post=" + SqlList(post);
            }
            if (!business.Equals("0"))
            {

                sqlText += " and a.business=" + SqlList(business);
            }
            // Same month cutoff as getUserInsuranceAddReport, applied to F.ForceDate. A user with
            // no TypeID 4 record has a null ForceDate and is dropped.
            if (PublicFuction.CStrToInt(Month) == 12)
            {

                sqlText += "And DATEDIFF(day,'" + (PublicFuction.CStrToInt(Year) + 1).ToString() + "-01-01',F.ForceDate) <0 \n";
            }
            else
            {

                sqlText += "And DATEDIFF(day,'" + SqlText(Year) + "-" + (PublicFuction.CStrToInt(Month) + 1).ToString() + "-01',F.ForceDate) <0 \n";
            }

            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And a.DepartmentID=R.DepartmentID) \n";

            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }


        /// <summary>
        /// Lists recheck records, each matched to its certificate by owner and certificate number,
        /// then to the owner's user row and to labels. Every string argument must be non-null
        /// because Equals is called on it, and "0" or "" means no filter. The certificate name
        /// label resolves only when its fatherParamTypeID equals the certificate's type.
        /// </summary>
        public DataTable getUserCertificateRecheck(string departmentId, string certificateType, string certificateName, string BeginDate, string EndDate, string BeginValidDate, string EndValidDate, string isDifficulty, string TrainingType)
        {
            string sqlText = @" select crc.*, g.paramValueName CertificateTypeName,h.paramValueName CertificateNameName,b.UserName,b.workDate,d.paramValueName business ,c.AncestorName departmentName,a.transferDate,a.validDateStart,a.validDate validDateEnd,a.certificateNo,jf.ParamValueName TrainingTypeName  
from HR_CertificateReCheck crc 
left join hr_certificate a on crc.OwnUserID=a.userId and crc.CertificateNo=a.CertificateNo 
left join system_users b on a.userId=b.userId 
left join system_department c on b.departmentId=c.departmentId 
left join system_paramValue d on b.business=d.paramValue and d.paramTypeId=10400501  left join System_ParamValue g on a.CertificateType = g.ParamValueID and g.ParamTypeID= 10405010	--证书类型 
 left join System_ParamValue h on a.CertificateName = h.ParamValueID and h.ParamTypeID= 10400537 and h.fatherParamTypeID=a.CertificateType	--证书名称 
 left join System_ParamValue jf on crc.TrainingType = jf.ParamValue and jf.ParamTypeID= '10400540' 
where 1=1 ";
            departmentId = departmentId.Replace("'", "");
            // A single positive id uses the subtree LIKE, with the parsed Int64 so only digits
            // enter the text. A list with a comma after index 0 uses IN. Anything else, such as 0,
            // an empty value or non-numeric text, adds no department filter.
            if (!departmentId.Equals("0") && departmentId.IndexOf(",") < 1 && PublicFuction.CNullToInt64(departmentId) > 0)
            {

                sqlText += " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId) + "|%' And b.DepartmentID=dd.DepartmentID) ";
            }
            else
            {
                if (departmentId.IndexOf(",") > 0)
                {
                    sqlText += " and b.departmentId IN(" + SqlList(departmentId) + ") \n";
                }
            }
            if (certificateType.Equals("0") || certificateType.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.certificateType ='" + SqlText(certificateType) + "' \n";

            }
            if (certificateName.Equals("0") || certificateName.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.certificateName ='" + SqlText(certificateName) + "' \n";

            }

            //新增培训形式
            if (TrainingType.Equals("0") || TrainingType.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.TrainingType in(" + SqlList(TrainingType) + ") \n";

            }

            if (BeginDate.Equals("0") || BeginDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.RecheckDate >='" + SqlText(BeginDate) + "' \n";

            }
            if (EndDate.Equals("0") || EndDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.RecheckDate <='" + SqlText(EndDate) + "' \n";

            }
            if (BeginValidDate.Equals("0") || BeginValidDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.validDateStart >='" + SqlText(BeginValidDate) + "' \n";

            }
            if (EndValidDate.Equals("0") || EndValidDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.validDate <='" + SqlText(EndValidDate) + "' \n";

            }
            if (isDifficulty.Equals("0") || isDifficulty.Equals(""))
            {

            }
            else
            {

                sqlText += " and b.isDifficulty in (" + SqlList(isDifficulty) + ") \n";

            }
            // The rights test uses b.DepartmentID from a left join. A recheck record with no
            // matching certificate or user has null there, so it never passes and is dropped.
            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And b.DepartmentID=R.DepartmentID) \n";

            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;


        }
        /// <summary>
        /// Ten-argument overload: the same query and filters as the nine-argument version, plus a
        /// CertificateLevelName column from ParamTypeID '10400538' and an optional CertificateLevel
        /// filter.
        /// </summary>
        public DataTable getUserCertificateRecheck(string departmentId, string certificateType, string certificateName, string CertificateLevel, string BeginDate, string EndDate, string BeginValidDate, string EndValidDate, string isDifficulty, string TrainingType)
        {
            string sqlText = @" select crc.*, g.paramValueName CertificateTypeName,h.paramValueName CertificateNameName,b.UserName,b.workDate,d.paramValueName business ,  c.AncestorName departmentName,a.transferDate,a.validDateStart,a.validDate validDateEnd,a.certificateNo,jf.ParamValueName TrainingTypeName,m.ParamValueName as CertificateLevelName  
from HR_CertificateReCheck crc 
left join hr_certificate a on crc.OwnUserID=a.userId and crc.CertificateNo=a.CertificateNo 
left join system_users b on a.userId=b.userId 
left join system_department c on b.departmentId=c.departmentId 
left join system_paramValue d on b.business=d.paramValue and d.paramTypeId=10400501  left join System_ParamValue g on a.CertificateType = g.ParamValueID and g.ParamTypeID= 10405010	--证书类型 
 left join System_ParamValue h on a.CertificateName = h.ParamValueID and h.ParamTypeID= 10400537 and h.fatherParamTypeID=a.CertificateType	--证书名称 
 left join System_ParamValue jf on crc.TrainingType = jf.ParamValue and jf.ParamTypeID= '10400540' 
 left join System_ParamValue m on a.CertificateLevel = m.ParamValueID and m.ParamTypeID= '10400538' 
 where 1=1 ";
            departmentId = departmentId.Replace("'", "");
            if (!departmentId.Equals("0") && departmentId.IndexOf(",") < 1 && PublicFuction.CNullToInt64(departmentId) > 0)
            {

                sqlText += " and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|" + PublicFuction.CNullToInt64(departmentId) + "|%' And b.DepartmentID=dd.DepartmentID) ";
            }
            else
            {
                if (departmentId.IndexOf(",") > 0)
                {
                    sqlText += " and b.departmentId IN(" + SqlList(departmentId) + ") \n";
                }
            }
            if (certificateType.Equals("0") || certificateType.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.certificateType ='" + SqlText(certificateType) + "' \n";

            }
            if (certificateName.Equals("0") || certificateName.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.certificateName ='" + SqlText(certificateName) + "' \n";

            }

            //新增培训形式
            if (TrainingType.Equals("0") || TrainingType.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.TrainingType in(" + SqlList(TrainingType) + ") \n";

            }

            if (BeginDate.Equals("0") || BeginDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.RecheckDate >='" + SqlText(BeginDate) + "' \n";

            }
            if (EndDate.Equals("0") || EndDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and crc.RecheckDate <='" + SqlText(EndDate) + "' \n";

            }
            if (BeginValidDate.Equals("0") || BeginValidDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.validDateStart >='" + SqlText(BeginValidDate) + "' \n";

            }
            if (EndValidDate.Equals("0") || EndValidDate.Equals(""))
            {

            }
            else
            {

                sqlText += " and a.validDate <='" + SqlText(EndValidDate) + "' \n";

            }
            if (isDifficulty.Equals("0") || isDifficulty.Equals(""))
            {

            }
            else
            {

                sqlText += " and b.isDifficulty in (" + SqlList(isDifficulty) + ") \n";

            }
            if (CertificateLevel.Equals("0") || CertificateLevel.Equals(""))
            {
                
            }
            else
            {

                // The level is compared as one quoted value, in the same way as certificate type
                // and name.
                sqlText += " and a.CertificateLevel ='" + SqlText(CertificateLevel) + "' \n";

            }
            sqlText += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And b.DepartmentID=R.DepartmentID) \n";

            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;


        }

        public DataTable getUserInfoIntegrityRateByUser(System.Collections.Hashtable ht)
        {
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
                DataSource.RunProc("HumanResource_Report_UserInfoIntegrityRate", pl, dt);
                // clareParameters runs only after RunProc succeeds; if RunProc throws, this line
                // is skipped.
                pl.clareParameters();
                return dt;
            }
            catch
            {
                // A bare throw rethrows with the original stack, so callers see the exception
                // exactly as RunProc or the parameter setup raised it.
                throw;
            }

        }


    }
}
