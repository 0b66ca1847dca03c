/*
 * Staffing and insurance report queries for the partial HrReport class: each method either passes
 * a Hashtable of conditions to a stored procedure with the signed-in user's ID appended, or builds
 * T-SQL text by concatenating SqlText-escaped values and caller-written condition fragments, then
 * fills a DataTable or DataSet through DataSource. The headcount helpers return one summed value
 * as a string read from row 0. The change-detail queries read hr_changedetail joined to users,
 * parameter values and departments. The insurance queries pair each hr_insurance row with a
 * related row and limit results to the department ID list held in the session under
 * ManageDepartmentsID. None of the methods depends on another having run first.
 */
using System;
using COSystemLib;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using System.Web;
using COSystemLib.Base;
using COSystemLib.Ado;
namespace ReportManagerLib
{
    /// <summary>
    /// 人事管理-报表
    /// </summary>
    public partial class HrReport : BusinessBase
    {
        /// <summary>
        /// Runs HumanResource_Report_FixedPersonsForZA and returns a DataSet, so every result set
        /// the procedure produces reaches the caller.
        /// </summary>
        public DataSet FixedPersonsReportForZA(Hashtable ht)
        {
            // Hashtable2Pl turns the caller's conditions into the parameter list; @UserID is
            // appended after them so the procedure also receives the current user's ID from
            // SystemUsers.UserID.
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSet myReturn = new DataSet();

            DataSource.RunProc("HumanResource_Report_FixedPersonsForZA", pl, myReturn);
            return myReturn;
        }

        #region 岗位设置报表

        /// <summary>
        /// 查询部门职位编制情况
        /// </summary>
        /// <param name="ht">条件</param>
        /// <returns></returns>
        public DataTable DepartmentBusiness(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable myReturn = new DataTable();

            // Same pattern as the other procedure calls, but the result is a single DataTable
            // rather than a DataSet.
            DataSource.RunProc("HumanResource_Report_DepartmentBusiness", pl, myReturn);

            return myReturn;
        }

        /// <summary>
        /// 部门岗位查询
        /// </summary>
        public DataTable DepartmentPost(Hashtable ht)
        {
            // @DepartmentID may hold several IDs separated by commas; Convert.ToString turns a
            // missing key (null) into an empty string before it is escaped and embedded.
            object DepartmentID =ht["@DepartmentID"];
            // f_splitstr splits the ID list into the @Dep table variable, and the inner join on
            // System_Department keeps only posts of those departments. sd counts users with
            // isDifficulty 1 or 2 per department and post as OnPeopleNumber, which stays NULL when
            // no user matches; for example, a post with three users whose isDifficulty values are
            // 1, 2 and 3 gets OnPeopleNumber 2. ShijiNum and PeopleNumber fall back to 0 through
            // IsNull. The WHERE test on sp.ParamTypeID drops every post that has no parameter row
            // of type 30.
            string sql = @"DECLARE @DID	varchar(max)	='',	@UserID	bigint	, @UserName varchar(200)	= ''
Declare @Dep Table( DepartmentID bigint)
Insert Into @Dep(DepartmentID) Select* From f_splitstr('"+ SqlText(Convert.ToString(DepartmentID)) +@"', ',') T SELECT A.*,sd.OnPeopleNumber,d.AncestorName,d.DepartmentName,IsNull(A.ShijiNum,0) ShijiNum,IsNull(A.PeopleNumber,0) As PeopleNum FROM System_DepartmentPost
 A LEFT JOIN System_ParamValue sp
 ON a.PostID = sp.ParamValue
LEFT JOIN
(SELECT u.DepartmentID, u.Post AS PostID, COUNT(*) AS OnPeopleNumber FROM
 dbo.System_Users u  Where u.isDifficulty In (1,2) GROUP BY u.DepartmentID,u.post) sd
ON A.DepartmentID = sd.DepartmentID AND A.PostID = sd.PostID
INNER JOIN
(SELECT* FROM  dbo.System_Department WHERE DepartmentID IN 
(SELECT DepartmentID FROM @Dep)) d
ON a.DepartmentID = d.DepartmentID
WHERE
sp.ParamTypeID = '30'  
ORDER BY A.DepartmentID";

            DataTable dt = new DataTable();

            // No parameter list is passed because every value has already been written into the
            // SQL text.
            DataSource.Query(sql, null, dt);

            return dt;

        }

        #endregion

        /// <summary>
        /// 查询部门职位编制情况 单独改写
        /// </summary>
        /// <param name="ht">条件</param>
        /// <returns></returns>
        public DataSet DepartmentBusinessLC(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSet myReturn = new DataSet();

            // Same inputs as DepartmentBusiness, but it calls the _ForLC procedure and returns a
            // DataSet.
            DataSource.RunProc("HumanResource_Report_DepartmentBusiness_ForLC", pl, myReturn);
            return myReturn;
        }

        /// <summary>
        /// 递归方式得上级部门总人数
        /// </summary>
        /// <param name="departmentId"></param>
        /// <returns></returns>
        public DataTable getChild(string departmentId)
        {
            // @departmentid is varchar(10), so SET silently cuts an ID longer than ten characters
            // to its first ten.
            string sql = "declare @departmentid varchar(10),@layer int,@max_layer int\n";

            // When departmentId is null or "0", @departmentid is never set and stays NULL; both
            // equality tests then match nothing, #temp is created empty, the loop condition is
            // unknown and the method returns an empty table that still has its columns.
            if (departmentId != null && !departmentId.Equals("0"))
            {
                sql = sql + " set @departmentid='" + SqlText(departmentId) + "'";

            }

            // The script walks down the department tree one layer at a time, relying on each child
            // having its parent's layer plus one. Starting at layer 2 with a maximum layer of 4,
            // passes run for layers 3 and 4, each adding departments whose father is already in
            // #temp. Rows come back deepest layer first, and the start department itself is
            // included.
            sql += @" select @layer = layer+1 from system_department WITH(NOLOCK) where departmentid=@departmentid 
 select @max_layer = max(layer) from system_department WITH(NOLOCK) 
 select departmentid ,fatherdepartmentid,fixedpersons,departmentName,layer into  #temp 
 from system_department WITH(NOLOCK) where departmentid=@departmentid 
 while (@layer<= @max_layer) begin 
 insert into #temp select departmentid ,fatherdepartmentid,fixedpersons,departmentName,layer from system_department WITH(NOLOCK) 
 where fatherdepartmentid in ( select departmentid from #temp  )and layer=@layer 
 select @layer=@layer+1 end 
 select * from #temp order by layer desc 
 drop table #temp 
";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }


        /// <summary>
        /// 本月初在职人数
        /// </summary>
        /// <param name="departmentId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public string preMonthUsers(string departmentId, string year, string month)
        {
            // year and month are escaped once here and reused in all three date literals below,
            // forming the first day of the month as year-month-1.
            year = SqlText(year);
            month = SqlText(month);
            // Sums fixedPers instead of counting rows. A user counts when isdifficulty is 1 or 2
            // and workDate is before the first of the month, or when isdifficulty is 3, children
            // is on or after that day and workDate is before it. ISNULL makes the query return 0
            // when nothing matches, so row 0 always exists.
            string sql = @"SELECT preMonthUsers=ISNULL(sum(fixedPers),0)  FROM System_users WITH(NOLOCK) 
 WHERE 1=1 and ((Isdifficulty in (1,2) and workDate<'" + year + @"-" + month + @"-1' ) 
 or ( isdifficulty =3 and children>='"+ year + @"-" + month + @"-1' and workdate<'"+ year + @"-" + month + @"-1')) 
";
            // A null departmentId leaves out the department filter, so the total covers all users.
            if (departmentId != null)
            {

                sql = sql + "  AND departmentId = '" + SqlText(departmentId) + "'\n";
            }

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt.Rows[0]["preMonthUsers"].ToString();
        }


        /// <summary>
        /// 本月调入数
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public string countInPers(string departmentId, string year, string month)
        {
            // Counts change rows of typeid 1, 3 or 5 whose ForceDate falls in the given year and
            // month and whose NewDep is the department, summing each user's fixedPers. datepart
            // returns an int, so SQL Server converts the quoted text to int and a month of "05"
            // matches the same as "5". Because of the left join, change rows without a user add
            // NULL, and SUM ignores NULL.
            string sql = @"SELECT countInPers=ISNULL(sum(b.fixedPers),0) from hr_changedetail a WITH(NOLOCK) 
 left join system_users b WITH(NOLOCK) on a.userid=b.userid 
 where 1=1 
 and (a.typeid in (1,3,5) and datepart(yy,a.ForceDate)='"+ SqlText(year) + @"' and datepart(mm,a.ForceDate)='" + SqlText(month) + @"' and a.NewDep='"+ SqlText(departmentId) + @"') 
";


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            // ISNULL around the sum guarantees one row, so Rows[0] is always present.
            return dt.Rows[0]["countInPers"].ToString();
        }

        /// <summary>
        /// 本月调出数
        /// </summary>
        /// <param name="departmentId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public string countOutPers(string departmentId, string year, string month)
        {
            year = SqlText(year);
            month = SqlText(month);
            departmentId = SqlText(departmentId);
            // AND binds tighter than OR, so this reads as typeid 4 in the month for NowDep, or
            // typeid 3 in the month for NowDep; the leading 1=1 does not change either branch.
            string sql = @"SELECT countOutPers=ISNULL(sum(b.fixedPers),0) from hr_changedetail a WITH(NOLOCK) 
 left join system_users b WITH(NOLOCK) on a.userid=b.userid 
 where 1=1 
 and (a.typeid =4 and datepart(yy,a.ForceDate)='" + year + "' and datepart(mm,a.ForceDate)='" + month + "' and a.NowDep='" + departmentId + @"') 
 or (a.typeid=3 and datepart(yy,a.ForceDate)='"+ year + @"' and datepart(mm,a.ForceDate)='" + month + @"' and a.NowDep='" + departmentId + @"') 
";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt.Rows[0]["countOutPers"].ToString();
        }

        /// <summary>
        /// 通过查询条件查出员工集合
        /// </summary>
        /// <returns></returns>
        public DataTable getUserInOut(string Condition, string OutContion)
        {
            // The first branch (InOutSign 1) lists arrivals by NewDep for typeid 1, 3 and 5,
            // labelled 新进, 调入 and 复职. F_GetUserDeparetmentRight keeps only departments returned
            // for the current user. The test dvE.Status=1 removes rows with no HR_Department_View
            // match, because dvE is left joined and NULL fails the test. ROW_NUMBER numbers rows
            // within each department for this branch only, so a department with two arrivals and
            // three departures gets 1 to 2 here and 1 to 3 in the second branch.
            string sql = @"
			select * from (
select 1 as InOutSign,dv.dDepartmentID,dvE.AncestorName dAncestorName,dvE.OrderStr dOrderStr,
 ROW_NUMBER() OVER( PARTITION BY e.departmentId order by e.OrderID, 
  c.orderId,b.workdate) RowNum, A.NewDep as departmentId,e.AncestorName, b.userName,
 c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,
 c.orderId,
 h.ParamValueName As WorkTypeName,a.typeid, 
 case when a.typeid=1 then '新进' when a.typeid=3 then '调入' when a.typeid=5 then '复职' end as type, 
 convert(varchar(10),a.ForceDate,102) as responseDate ,b.workdate ,e.OrderStr deptOrder
 from hr_changedetail a WITH(NOLOCK) 
 left join system_users b WITH(NOLOCK) on a.userid = b.userid 
 left join System_Users U WITH(NOLOCK) on a.UserID = U.UserID 
 INNER JOIN dbo.F_GetUserDeparetmentRight('8005400505','"+ SystemUsers.UserID + @"') GU ON a.newDep=GU.departmentId
 left join system_paramvalue c WITH(NOLOCK) on a.newPost = c.paramValue and c.paramtypeid=30 
 left join system_paramvalue gg WITH(NOLOCK) on a.NewSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' 
 left join system_paramvalue ff WITH(NOLOCK) on a.NewBusiness = ff.paramvalue and ff.paramtypeid = '10400501' 
 left join system_paramvalue h WITH(NOLOCK) on b.WorkType = h.paramvalue and h.paramtypeid = '28' 
 left join system_department e WITH(NOLOCK) on a.newDep = e.departmentId 
 left join HR_Department_View dv on a.NewDep = dv.DepartmentID 
 left join system_department dvE WITH(NOLOCK) on dv.DDepartmentID = dvE.DepartmentID 
 where (a.typeid in (1,3,5) ) and dvE.Status=1 
";
            // Condition is pasted directly after the first branch's WHERE clause, so it must be a
            // complete predicate that starts with And.
            if (Condition != null)
            {
                sql = sql + Condition;
            }
            // Arrivals without a NewDep are dropped so that every row of this branch has a
            // department.
            sql = sql + "  And A.NewDep is not null \n";
            sql = sql + " Union All \n";

            // The second branch (InOutSign 2) lists departures by nowDep. typeid 3 is labelled 调出,
            // and typeid 4 takes its label from parameter type 22 matched on isCancleWorkNo. It
            // uses the same department-rights function and Status filter as the first branch.
            sql = sql + @" select 2 as InOutSign,dv.dDepartmentID,dvE.AncestorName dAncestorName,dvE.OrderStr dOrderStr,
ROW_NUMBER() OVER(PARTITION BY e.departmentId order by e.OrderID,c.orderId,b.workdate) RowNum, A.nowDep as departmentId,e.AncestorName,b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,
 c.orderId,  h.ParamValueName As WorkTypeName,a.typeid, 
 case when a.typeid=3 then '调出' when a.typeid=4 then d.paramValueName end as type, 
 case when a.typeid=3 then convert(varchar(10),a.ForceDate,102) 
 when a.typeId=4 then convert(varchar(10),a.ForceDate,102) end as responseDate ,b.workdate ,e.OrderStr deptOrder
 from hr_changedetail a WITH(NOLOCK) 
 left join system_users b WITH(NOLOCK) on a.userid = b.userid 
 left join System_Users U WITH(NOLOCK) on a.UserID = U.UserID 
 INNER JOIN dbo.F_GetUserDeparetmentRight('8005400505','" + SystemUsers.UserID + @"') GU ON a.nowDep=GU.departmentId
 left join system_paramvalue c WITH(NOLOCK) on a.nowPost = c.paramValue and c.paramtypeid=30 
 left join system_paramvalue gg WITH(NOLOCK) on a.NowSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' 
 left join system_paramvalue ff WITH(NOLOCK) on a.NowBusiness = ff.paramvalue and ff.paramtypeid = '10400501' 
 left join system_paramvalue d WITH(NOLOCK) on a.typeId = 4 and a.isCancleWorkNo = d.paramValue and d.paramtypeid='22' 
 left join system_paramvalue h WITH(NOLOCK) on b.WorkType = h.paramvalue and h.paramtypeid = '28' 
 left join system_department e WITH(NOLOCK) on a.nowDep = e.departmentId 
 left join HR_Department_View dv on a.nowDep = dv.DepartmentID 
 left join system_department dvE WITH(NOLOCK) on dv.DDepartmentID = dvE.DepartmentID 
 where 1=1  and dvE.Status=1 
";
            // OutContion applies only to the departure branch; it also must begin with And.
            if (OutContion != null)
            {
                sql = sql + OutContion;
            }
            // Limits departures to transfers that have a NewDep or to typeid 4, then closes the
            // derived table DtUserInfo that was opened at the start of the SQL.
            sql = sql + " and ( (a.typeid =3 And A.NewDep is Not Null ) or (a.typeid =4 ) ) ) DtUserInfo   \n";
            // Ordering the wrapped union lets one ORDER BY cover both branches: departments by
            // their ancestor OrderStr, then own OrderStr, with arrivals before departures, then
            // post order and work date.
            sql = sql + " order by dOrderStr,DtUserInfo.deptOrder,DtUserInfo.InOutSign,DtUserInfo.orderId, DtUserInfo.workdate \n";


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 通过查询条件查出员工入职信息集合
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getUserIn(string departmentId,string Condition)
        {
            // Arrivals for one department only: typeid 1, 3 or 5 with NewDep equal to the escaped
            // departmentId. Unlike getUserInOut, no department-rights function is applied.
            string sql = " select b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                 + " c.orderId,  h.ParamValueName As WorkTypeName,\n"
                 + " case when a.typeid=1 then '新进' when a.typeid=3 then '调入' when a.typeid=5 then '复职' end as type, \n"
                 + " convert(varchar(10),a.ForceDate,102) as responseDate from hr_changedetail a WITH(NOLOCK) \n"
                 + " left join system_users b WITH(NOLOCK) on a.userid = b.userid \n"
                 + " left join System_Users U WITH(NOLOCK) on a.UserID = U.UserID \n"
                 + " left join system_paramvalue c WITH(NOLOCK) on a.newPost = c.paramValue and c.paramtypeid=30 \n"
               + " left join system_paramvalue gg WITH(NOLOCK) on a.NewSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                 + " left join system_paramvalue ff WITH(NOLOCK) on a.NewBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                 + " left join system_paramvalue h WITH(NOLOCK) on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                 + " left join system_department e WITH(NOLOCK) on a.newDep = e.departmentId \n"
                 + " where (a.typeid in (1,3,5) ) "
                 + " And ( A.NewDep='" + SqlText(departmentId) + "') \n";

            // Condition is appended after the department test and must start with And; a null
            // value adds nothing.
            if (Condition != null)
            {
                sql = sql + Condition;
            }
            sql = sql + " order by c.orderId,b.workdate \n";


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 通过查询条件查出员工离职信息集合
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getUserOut(string departmentId,string Condition)
        {
            // Departures for one department. e is joined on nowDep, so the test on e.departmentId
            // requires nowDep to equal the given ID. typeid 3 rows need a NewDep and typeid 4 rows
            // do not; the typeid 4 label comes from parameter type 22.
            string sql = " select b.userName,c.ParamValueName as postName,ff.ParamValueName as BusinessName,gg.ParamValueName as SalaryLevelName,\n"
                  + " c.orderId,  h.ParamValueName As WorkTypeName,\n"
                  + " case when a.typeid=3 then '调出' when a.typeid=4 then d.paramValueName end as type, \n"
                  + " case when a.typeid=3 then convert(varchar(10),a.ForceDate,102) \n"
                  + " when a.typeId=4 then convert(varchar(10),a.ForceDate,102) end as responseDate from hr_changedetail a WITH(NOLOCK) \n"
                  + " left join system_users b WITH(NOLOCK) on a.userid = b.userid \n"
                  + " left join System_Users U WITH(NOLOCK) on a.UserID = U.UserID \n"
                  + " left join system_paramvalue c WITH(NOLOCK) on a.nowPost = c.paramValue and c.paramtypeid=30 \n"
              + " left join system_paramvalue gg WITH(NOLOCK) on a.NowSalaryLevel = gg.paramvalue and gg.paramtypeid = '27' \n"
                  + " left join system_paramvalue ff WITH(NOLOCK) on a.NowBusiness = ff.paramvalue and ff.paramtypeid = '10400501' \n"
                  + " left join system_paramvalue d WITH(NOLOCK) on a.typeId = 4 and a.isCancleWorkNo = d.paramValue and d.paramtypeid='22' \n"
                  + " left join system_paramvalue h WITH(NOLOCK) on b.WorkType = h.paramvalue and h.paramtypeid = '28' \n"
                  + " left join system_department e WITH(NOLOCK) on a.nowDep = e.departmentId \n"
                  + " where 1=1 \n"
                  + "and (e.departmentId = '" + SqlText(departmentId) + "') \n"
                  + " and ( (a.typeid =3 And A.NewDep is Not Null ) or (a.typeid =4 ) )\n";
            // Extra filters are appended after the typeid test, so Condition must begin with and.
            if (Condition != null)
            {
                sql = sql + Condition;
            }
            sql = sql + " order by c.orderId,b.workdate \n";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }     

        /// <summary>
        /// 通过查询条件查出员工信息调动标准集合
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public DataTable get15(string Id)
        {
            // Returns change rows with the new department's name and the new post's name from
            // parameter type 30, with no filter on typeid.
            string sql = " select a.*,b.departmentName,c.paramValueName as postName \n"
                 + " from hr_changeDetail a WITH(NOLOCK) \n"
                 + " left join system_department b WITH(NOLOCK) on a.newDep = b.departmentId  \n"
                 + " left join system_paramValue c WITH(NOLOCK) on c.paramTypeId =30 and a.newPost = c.paramValue \n";
            

            // Without an Id, every change row is returned, ordered by operatorDate.
            if (Id != null)
            {
                sql = sql + "  where A.Id = '" + SqlText(Id) + "'\n";
            }

            sql = sql + " ORDER BY A.operatorDate ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 通过查询条件查出员工离职标准集合
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public DataTable get4(string Id)
        {
            // Limited to typeid 4 rows. The department and postName come from the current side
            // (nowDep, nowPost), and fireType is looked up in parameter type 22 using newPost.
            string sql = " select a.*,b.departmentName,c.paramValueName as postName,d.paramValueName as fireType \n"
                 + " from hr_changeDetail a WITH(NOLOCK) \n"
                 + " left join system_department b WITH(NOLOCK) on a.nowDep = b.departmentId  \n"
                 + " left join system_paramValue c WITH(NOLOCK) on c.paramTypeId =30 and a.nowPost = c.paramValue \n"
                 + " left join system_paramValue d WITH(NOLOCK) on d.paramTypeid =22 and a.newPost = d.paramValue \n"
                 + " where A.typeId = 4 \n";

            if (Id != null)
            {
                sql = sql + "  and A.Id = '" + SqlText(Id) + "'\n";
            }

            sql = sql + " ORDER BY A.operatorDate ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 通过查询条件查出员工调动标准集合
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public DataTable get3(string Id)
        {
            // Limited to typeid 3 rows. Departments and posts are named twice, once for the now
            // side and once for the new side, and the rows are ordered by ForceDate.
            string sql = " select a.*,b.departmentName as nowDepName,c.paramValueName as nowPostName, \n"
                 + " d.departmentName as newDepName,e.paramValueName as newPostName \n"
                 + " from hr_changeDetail a WITH(NOLOCK) \n"
                 + " left join system_department b WITH(NOLOCK) on a.nowDep = b.departmentId  \n"
                 + " left join system_paramValue c WITH(NOLOCK) on c.paramTypeId =30 and a.nowPost = c.paramValue \n"
                 + " left join system_department d WITH(NOLOCK) on a.newDep = d.departmentId \n"
                 + " left join system_paramValue e WITH(NOLOCK) on e.paramTypeId =30 and a.newPost = e.paramValue \n"
                 + " where A.typeId = 3 \n";

            if (Id != null)
            {
                sql = sql + "  and A.Id = '" + SqlText(Id) + "'\n";
            }

            sql = sql + " ORDER BY A.ForceDate ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }
        /// <summary>
        /// 个人保密费
        /// </summary>
        /// <returns></returns>
        public DataTable getPrivadeCash(string departmentId, string post, string BeginDate, string EndDate, string ResidenceType, string UserName, string UserID)
        {
            // Pairs each insurance row A of type 1 with rows B of the same user and type whose
            // InsuranceInfo is not 1, but only when A.InsuranceInfo is 1. The BeginDate column is
            // A.EndDate and EndDate is B.enddate. Remark comes from B when a B row exists,
            // otherwise from A. A user with several matching B rows appears once for each of them.
            string sql = @"Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate,y.UserName,z.DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash, 
 Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark 
 from hr_insurance A WITH(NOLOCK) Left Join hr_insurance B WITH(NOLOCK) on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=1 And B.InsuranceInfo Not In (1)
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 left join system_paramValue w WITH(NOLOCK) on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
 Where A.insuranceType='1' 
";

            // Both date bounds test A.EndDate and include their limits; a null or empty bound is
            // skipped.
            if ((BeginDate != null) && (!BeginDate.Equals("")))
            {
                sql = sql + " and  A.EndDate>='" + SqlText(BeginDate) + "' \n";
            }
            if ((EndDate != null) && (!EndDate.Equals("")))
            {
                sql = sql + " and (A.EndDate<='" + SqlText(EndDate) + "') \n";
            }

            // departmentId and post use "0" to mean no filter; Equals is called on them directly,
            // so a null for either throws NullReferenceException.
            if (!departmentId.Equals("0"))
            {
                sql = sql + " and y.departmentId ='" + SqlText(departmentId) + "' \n";

            }

            if (!post.Equals("0"))
            {
                sql = sql + " and y.post ='" + SqlText(post) + "' \n";

            }

            // ResidenceType is skipped when it is null, empty or "0".
            if ((ResidenceType != null && !ResidenceType.Equals("")) && !ResidenceType.Equals("0"))
            {

                sql = sql + " and y.ResidenceType ='" + SqlText(ResidenceType) + "' \n";

            }


            // UserName matches as a substring anywhere in the name.
            if ((UserName != null) && (!UserName.Equals("")))
            {
                sql = sql + " and y.UserName like ('%" + SqlText(UserName) + "%') \n";

            }

            // When the session holds a non-blank ManageDepartmentsID, it is placed as is inside
            // IN(...), so it must be a comma-separated list of department IDs; without it, no
            // department restriction is added.
            sql += (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0) ? " And y.DepartmentID IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim() + ") \n" : string.Empty;
           sql += "  ORDER BY z.OrderStr ,A.RegisterTime ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        public DataTable getInsuranceInfo(string Condition)
        {
            // Keeps insurance rows with InsuranceInfo 1 and pairs each one with the row B that its
            // LinkID points to, of the same type. When B exists, Remark is the name of B's
            // InsuranceInfo from type 10405008 joined with B.Remark; under SQL Server's default
            // setting, a missing name makes that sum NULL. D supplies SalaryEndDate from typeid 4
            // rows whose Summary contains [申请离职], so several such rows for one user repeat the
            // insurance row.
            string sql = @"Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),A.OutDate,120) as EndDate,convert(varchar(10),A.ChargeDate,120) as ChargeDate,A.Money, 
y.UserName,z.AncestorName DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash,y.publicCatsh, 
t.paramValueName As insuranceTypeName, Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then X.paramValueName+B.Remark End As Remark 
 ,s.ParamValueName as SexName,convert(varchar(10),y.Workdate,120) as Workdate,convert(varchar(10),D.SalaryEndDate,120) AS SalaryEndDate 
 from hr_insurance A WITH(NOLOCK) 
 Left Join hr_insurance B WITH(NOLOCK) on A.UserID=B.UserID And A.LinkID=B.ID And A.insuranceType=B.insuranceType  
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 left join system_paramValue w WITH(NOLOCK) on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
 left join system_paramValue X WITH(NOLOCK) on B.InsuranceInfo= X.paramValue and X.paramTypeId='10405008' 
 left join system_paramValue t WITH(NOLOCK) on A.insuranceType= t.paramValue and t.paramTypeId='10400503' 
 left join system_paramValue s WITH(NOLOCK) on y.Sex= s.paramValue and s.paramTypeId='6' 
 LEFT JOIN (SELECT * FROM dbo.HR_ChangeDetail WITH(NOLOCK) WHERE CHARINDEX('[申请离职]',Summary) >0 AND TypeId=4) D ON D.UserId=y.UserID 
 Where 1=1  And A.InsuranceInfo=1  
";
            // Condition follows the InsuranceInfo test, so it must start with And; null or empty
            // adds nothing.
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            // The session list is checked after trimming and then inserted inside IN(...),
            // limiting rows to the user's managed departments.
            if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                sql = sql + " And y.departmentId IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }
            sql += " ORDER BY z.OrderStr ,A.EndDate";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        public DataTable getInsuranceInfo(string Condition, string EndDate)
        {
            // Same query as the one-argument overload, plus WorkTypeName from type 28 and a join
            // E. E holds, for each user, the change row with the highest ID whose ForceDate is on
            // or before EndDate, and only when that row is not typeid 4. For example, a user with
            // change IDs 10 (typeid 3) and 15 (typeid 4) gets NULLs from E. E's columns are not
            // selected, so they matter only through conditions that Condition writes against E.
            string sql = @"Select A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),A.OutDate,120) as EndDate,convert(varchar(10),A.ChargeDate,120) as ChargeDate,A.Money, 
y.UserName,z.AncestorName DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash,y.publicCatsh, 
t.paramValueName As insuranceTypeName,F.ParamValueName WorkTypeName, Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then X.paramValueName+B.Remark End As Remark 
 ,s.ParamValueName as SexName,convert(varchar(10),y.Workdate,120) as Workdate,convert(varchar(10),D.SalaryEndDate,120) AS SalaryEndDate 
 from hr_insurance A WITH(NOLOCK) 
 Left Join hr_insurance B WITH(NOLOCK) on A.UserID=B.UserID And A.LinkID=B.ID And A.insuranceType=B.insuranceType  
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 left join system_paramValue w WITH(NOLOCK) on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
 left join system_paramValue X WITH(NOLOCK) on B.InsuranceInfo= X.paramValue and X.paramTypeId='10405008' 
 left join system_paramValue t WITH(NOLOCK) on A.insuranceType= t.paramValue and t.paramTypeId='10400503' 
 left join system_paramValue s WITH(NOLOCK) on y.Sex= s.paramValue and s.paramTypeId='6' 
 LEFT JOIN System_ParamValue F WITH(NOLOCK) on y.WorkType = F.ParamValue AND F.ParamTypeID=28 
 LEFT JOIN (SELECT * FROM dbo.HR_ChangeDetail WITH(NOLOCK) WHERE CHARINDEX('[申请离职]',Summary) >0 AND TypeId=4) D ON D.UserId=y.UserID 
 Left JOIN ( 
     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) 
     INNER JOIN ( 
        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) 
        WHERE ForceDate <='" + SqlText(EndDate) + @"' 
        GROUP BY UserId 
     )T ON HC.ID=T.ID 
     WHERE HC.TypeId <> 4 
 ) E ON A.UserID=E.UserId 
 Where 1=1  And A.InsuranceInfo=1  
";
            if (!string.IsNullOrEmpty(Condition))
            {
                sql += Condition;
            }
            if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                sql = sql + " And y.departmentId IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }
            sql += " ORDER BY z.OrderStr ,A.EndDate";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }
        //社保报表
        public DataTable getInsuranceInfo(Hashtable ht)
        {

            // Procedure-based insurance report; the caller's Hashtable becomes the parameters and
            // @UserID is appended.
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable myReturn = new DataTable();

            DataSource.RunProc("HumanResource_ReportUserInsurance", pl, myReturn);
            // The parameter list is emptied after the procedure has filled the table.
            pl.clareParameters();
            return myReturn;
        }


        public DataTable getInsuranceInfo(string Condition, string EndDate,int PageSize,int PageIndex)
        {
            // Uses the same columns and joins as the two-argument overload, split into a column
            // list and a FROM text so that Query_Page can build one page of rows.
            string ColumnName = @" A.UserId,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),A.OutDate,120) as EndDate,convert(varchar(10),A.ChargeDate,120) as ChargeDate,A.Money, 
y.UserName,z.AncestorName DepartmentName,w.paramValueName as ResidenceType,y.PostTitle,y.PrivadeCash,y.publicCatsh, 
t.paramValueName As insuranceTypeName,F.ParamValueName WorkTypeName, Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then X.paramValueName+B.Remark End As Remark 
 ,s.ParamValueName as SexName,convert(varchar(10),y.Workdate,120) as Workdate,convert(varchar(10),D.SalaryEndDate,120) AS SalaryEndDate 
";
            // EndDate is escaped and embedded in E's subquery in the same way as in the non-paged
            // version.
            string TableOrViewName = @" hr_insurance A WITH(NOLOCK) 
 Left Join hr_insurance B WITH(NOLOCK) on A.UserID=B.UserID And A.LinkID=B.ID And A.insuranceType=B.insuranceType  
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 left join system_paramValue w WITH(NOLOCK) on y.residenceType= w.paramValue and w.paramTypeId='10400504' 
 left join system_paramValue X WITH(NOLOCK) on B.InsuranceInfo= X.paramValue and X.paramTypeId='10405008' 
 left join system_paramValue t WITH(NOLOCK) on A.insuranceType= t.paramValue and t.paramTypeId='10400503' 
 left join system_paramValue s WITH(NOLOCK) on y.Sex= s.paramValue and s.paramTypeId='6' 
 LEFT JOIN System_ParamValue F WITH(NOLOCK) on y.WorkType = F.ParamValue AND F.ParamTypeID=28 
 LEFT JOIN (SELECT * FROM dbo.HR_ChangeDetail WITH(NOLOCK) WHERE CHARINDEX('[申请离职]',Summary) >0 AND TypeId=4) D ON D.UserId=y.UserID 
 Left JOIN ( 
     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) 
     INNER JOIN ( 
        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) 
        WHERE ForceDate <='" + SqlText(EndDate) + @"' 
        GROUP BY UserId 
     )T ON HC.ID=T.ID 
     WHERE HC.TypeId <> 4 
 ) E ON A.UserID=E.UserId 
";

            // The InsuranceInfo test is added to Condition instead of the FROM text; if Condition
            // is null, C# concatenation treats it as empty, so only this fragment remains.
            Condition += " And A.InsuranceInfo=1 ";
            if (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0)
            {
                Condition = Condition + " And y.departmentId IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString() + ")";
            }
            string OrderByColumn = @" z.OrderStr ,A.EndDate";
            int isAscending = 1;

            DataTable dt;
            // Query_Page receives the page size and index with the OrderStr and EndDate ordering,
            // and returns the page through the out table.
            DataSource.Query_Page(TableOrViewName, ColumnName, OrderByColumn, Condition, PageSize, PageIndex, isAscending, out dt);
            return dt;
        }
    }
}
