/*
 * Builds HR statistics reports as DataTables for the partial HrReport business class. The two
 * getUnusualRecord overloads assemble T-SQL text. A first batch collects matching leave-form task
 * and detail-row keys into a table variable, and a second select joins back from those keys to
 * fetch the display columns; the paged overload trims the keys to one page first. The other report
 * methods turn a Hashtable of filters into a ParameterList and run a named stored procedure,
 * several adding the logged-in SystemUsers.UserID as @opUserID. All queries go through DataSource,
 * with BPMDBSetting.DBName spliced in as the database prefix for the BPM tables.
 */
using System.Data;
using System.Data.SqlClient;

using System.Collections;

using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;
using COSystemLib.BPMWorkFlow;
using System.Web.UI;

namespace ReportManagerLib
{
    public partial class HrReport : BusinessBase
    {
        #region 人力资源统计

        // 非常态上下班统计报表
        public DataTable getUnusualRecord(string Condition)
        {
            // Fills @qingjia with one row per leave form and detail row, numbered by start date
            // and then end date; COUNT(1) OVER() stamps every row with the total number of
            // matches. Only tasks in the Running or Approved state are kept, and only those whose
            // exception type is late, early leave or absence. The departments must also appear in
            // System_UserDepartmentRight for the current user.
            string sql = @"declare @qingjia table( 
 RowNo   int, 
 TaskID	bigint, 
 TermID  bigint, 
 TotalCount int 
 ) 
insert into @qingjia(RowNo,TaskID,TermID,TotalCount) 
 select ROW_NUMBER() OVER(Order By a.开始日期,a.结束日期) RowNum, 
        A.TaskID,e.TermID,COUNT(1) OVER() AS TotalCount 
 from " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) 
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on a.TaskID=e.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID 
            and b.State in ('Running','Approved') 
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID) 
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID 
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪') 
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工') 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID + @"' and D.DepartmentID=DR.DepartmentID 
 where isnull(a.异常考勤类型ID,'')<>'' 
";
            // Condition is appended raw after the WHERE clause, so it must start with a connective
            // such as AND; null adds nothing. It is appended again to the second batch, so it may
            // use only aliases present in both queries (a, e, b, u3, d, w, w1, DR).
            if (Condition != null)
            {
                sql += Condition;
            }
            // Joins back from @qingjia on TaskID and TermID, so each key row maps to exactly its
            // own detail row. Date and day columns fall back to the detail values when the header
            // start date fails ISDATE. StateName maps Running and Approved to display text, and
            // ReasonKindName maps codes 1 to 5, returning empty for anything else. CheckUserName
            // is the handler of the step named 结束.
            sql += @" select d.AncestorName DepartmentName,u3.UserName UnusualUserName,
		case when ISDATE(a.开始日期)=1 then a.开始日期 else e.开始日期 end ChangeBeginDate,
		case when ISDATE(a.结束日期)=1 then a.结束日期 else e.结束日期 end ChangeEndDate,
		case when ISDATE(a.开始日期)=1 then CONVERT(FLOAT,a.请假天数) else CONVERT(FLOAT,e.请假天数) end  Days,
		a.请休假类别 ChangeType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 Reason,
		case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate,
		u2.UserName CheckUserName,b.FinishAt,w1.WorkCheckName UnusualType,a.ReasonKind, 
			 CASE a.ReasonKind WHEN '1' THEN '个人原因' WHEN '2' THEN '忘记打卡' WHEN '3' THEN '考勤机异常' 
			 WHEN '4' THEN '外出办事' WHEN '5' THEN '其他原因' ELSE '' END AS ReasonKindName 
 from @qingjia T
 inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON T.TaskID=A.TaskID
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on T.TaskID=e.TaskID AND e.TermID=T.TermID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved') 
 LEFT JOIN " + BPMDBSetting.DBName + @"..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束'
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount 
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID)
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID 
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪')
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工')
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID + @"' and D.DepartmentID=DR.DepartmentID 
 where isnull(a.异常考勤类型ID,'')<>'' 
";
            if (Condition != null)
            {
                sql += Condition;
            }
            // Ordering by RowNo restores the date order assigned in the first batch, because the
            // joins alone do not fix the row order.
            sql += @" Order By T.RowNo ";

            DataTable dt = new System.Data.DataTable();
            // The declare, insert and select run as one batch in a single call, since the table
            // variable exists only within that batch.
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 非常态上下班统计
        /// </summary>
        public DataTable getUnusualRecord(string Condition, int PageSize, int PageIndex)
        {
            // Same key collection as the unpaged overload, but wrapped in derived table M. This
            // computes RowNo and TotalCount over all matches before the page filter cuts them.
            string sql = @"declare @qingjia table( 
 RowNo   int, 
 TaskID	bigint, 
 TermID  bigint, 
 TotalCount int 
 ) 
insert into @qingjia(RowNo,TaskID,TermID,TotalCount) 
 Select RowNo,TaskID,TermID,TotalCount from(select ROW_NUMBER() OVER(Order By a.开始日期,a.结束日期) RowNo, 
 A.TaskID,e.TermID,COUNT(1) OVER() AS TotalCount 
 from " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) 
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on a.TaskID=e.TaskID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID 
            and b.State in ('Running','Approved') 
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID) 
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID 
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪') 
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工') 
 Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID + @"' and D.DepartmentID=DR.DepartmentID 
 where isnull(a.异常考勤类型ID,'')<>'' 
";
            if (Condition != null)
            {
                sql += Condition;
            }
            // Page bounds are 1-based: PageIndex 3 with PageSize 20 keeps RowNo 41 through 60.
            // PageIndex 0 gives the range -19 to 0, which matches no rows. TotalCount still holds
            // the full match count and is returned as a column, so callers can work out the number
            // of pages.
            sql += @" )M
Where RowNo BETWEEN " + ((PageIndex - 1) * PageSize + 1) + " AND " + PageIndex * PageSize + @"  
 select d.AncestorName DepartmentName,u3.UserName UnusualUserName,
		case when ISDATE(a.开始日期)=1 then a.开始日期 else e.开始日期 end ChangeBeginDate,
		case when ISDATE(a.结束日期)=1 then a.结束日期 else e.结束日期 end ChangeEndDate,
		case when ISDATE(a.开始日期)=1 then CONVERT(FLOAT,a.请假天数) else CONVERT(FLOAT,e.请假天数) end  Days,
		a.请休假类别 ChangeType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 Reason,
		case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate,
		u2.UserName CheckUserName,b.FinishAt,w1.WorkCheckName UnusualType,a.ReasonKind, 
			 CASE a.ReasonKind WHEN '1' THEN '个人原因' WHEN '2' THEN '忘记打卡' WHEN '3' THEN '考勤机异常' 
			 WHEN '4' THEN '外出办事' WHEN '5' THEN '其他原因' ELSE '' END AS ReasonKindName,T.TotalCount 
 from @qingjia T
 inner join " + BPMDBSetting.DBName + @"..BPM_请假单 a WITH(NOLOCK) ON T.TaskID=A.TaskID
 left join " + BPMDBSetting.DBName + @"..BPM_请假单_明细 e with(nolock) on T.TaskID=e.TaskID AND e.TermID=T.TermID 
 inner join " + BPMDBSetting.DBName + @"..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID  
 LEFT JOIN " + BPMDBSetting.DBName + @"..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束'
 left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account
 LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount 
 left join System_Users u3 WITH(NOLOCK) on isnull(a.[请假人UserID],'')= convert(varchar(10),u3.UserID)
 left join System_Department d WITH(NOLOCK) on isnull(a.所在部门ID,'')=d.DepartmentID 
 left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501
 inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName in ('出勤','病假','事假','调休','出差','培训','保安8工时出勤','保安12工时出勤','保安12工时加班计薪')
 inner join HR_WorkCheckType w1 WITH(NOLOCK) on w1.ID=a.异常考勤类型ID and w1.WorkCheckName in ( '迟到','早退','旷工')
";
            // Filtering here happens only in the key batch; this select relies on @qingjia holding
            // just the current page's keys.
            sql += @" Order By T.RowNo ";

            DataTable dt = new System.Data.DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 人员请假统计
        /// </summary>
        public DataTable UserQingjiaSum(Hashtable ht)
        {
            // The result table is filled by the stored procedure. The bare catch rethrows the
            // exception unchanged, so callers see the original error.
            DataTable result = new DataTable();
            try
            {
                // Hashtable2Pl turns each filter entry into a procedure parameter. clareParameters
                // empties the list once the call has filled the result.
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                DataSource.RunProc("HumanResource_Report_UserQingjiaSum", pl, result);
                pl.clareParameters();
                return result;
            }
            catch { throw; }
        }

        /// <summary>
        /// 人员福利，奖惩统计
        /// </summary>
        public DataTable UserWelfareGoodIdea(Hashtable ht)
        {
            DataTable result = new DataTable();
            try
            {
                // Same pattern as UserQingjiaSum, only with a different procedure and no user
                // parameter.
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                DataSource.RunProc("HumanResource_Report_UserWelfareGoodIdea", pl, result);
                pl.clareParameters();
                return result;
            }
            catch { throw; }
        }


        /// <summary>
        /// 淘汰原因统计
        /// </summary>
        public DataTable UserReduceAssess(Hashtable ht)
        {
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            // Adds the current user's ID as a BigInt @opUserID alongside the hashtable's entries,
            // so the procedure can scope results to that user.
            pl.addParameter("@opUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataTable result = new DataTable();
            DataSource.RunProc("HumanResource_Report_UserReduceAssess", pl, result);
            return result;
        }


        public DataTable UserBPMListQuery(Hashtable ht)
        {
            DataTable result = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                DataSource.RunProc("HR_UserBPMList_Query", pl, result);
                pl.clareParameters();
                return result;
            }
            catch { throw; }
        }

        /// <summary>
        /// 人员人数统计查询
        /// </summary>
        public DataTable UserCountQuery(Hashtable ht)
        {
            DataTable result = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                // @opUserID carries the logged-in user into the department count procedure
                // alongside the caller's filters.
                pl.addParameter("@opUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("HumanResource_Report_DepartmentUserCountQuery", pl, result);
                pl.clareParameters();
                return result;
            }
            catch { throw; }
        }

        public DataTable UserCountDetailQuery(Hashtable ht)
        {
            DataTable result = new DataTable();
            try
            {
                ParameterList pl = PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@opUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("HumanResource_Report_DepartmentUserDetailQuery", pl, result);
                pl.clareParameters();
                return result;
            }
            catch { throw; }
        }

        // 获取请假类别
        public DataTable GetLeaveType()
        {
            // Returns only the WorkCheckName column for work-check types whose KindID is among the
            // parameter values selected by the given ParamTypeID and ParamValueID pair.
            string sql = @"Select A.WorkCheckName From HR_WorkCheckType(nolock) A Where KindID IN (select ParamValue From System_ParamValue(nolock) where ParamTypeID='10401570' And ParamValueID='3')";

            DataTable table = new System.Data.DataTable();
            // The query takes no parameters, so null is passed and the table is filled directly.
            DataSource.Query(sql, null, table);

            return table;
        }

        #endregion
    }
}
