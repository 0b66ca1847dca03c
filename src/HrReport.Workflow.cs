/*
 * Builds read-only report queries over workflow form tables, held in the database named by
 * BPMWorkFlow.BPMDBSetting.DBName, and over local System_ and HR_ tables, and returns each result
 * as a new DataTable. Each method assembles one SQL string. The query limits rows to departments
 * that the current SystemUsers.UserID holds in System_UserDepartmentRight, appends the caller's
 * Condition text verbatim after the WHERE predicates, and adds sorting or paging. Every query runs
 * through DataSource.Query. The methods share no state; the current user is read again on each
 * call, and the WITH(NOLOCK) hints let reads see uncommitted rows. The three outing reports open
 * with the same recursive CTE, which turns a comma-separated account list into one row per
 * account.
 */
using COSystemLib.Ado;
using System.Data.SqlClient;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using BPMWorkFlow = COSystemLib.BPMWorkFlow;

namespace ReportManagerLib
{
    public partial class HrReport : BusinessBase
    {

        #region 行政综合
        /// <summary>
        /// 文件处理单表报表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getDocumentHandling(string Condition)
        {
            // The department ID is cut from DepartmentFullName, from character 12 up to just
            // before the first '-'. If the first '-' is at position 16, SUBSTRING takes positions
            // 12 to 15. A value whose first '-' comes before position 12, or that has none, gives
            // SUBSTRING a negative length. The inner join on DR needs D.DepartmentID, so forms
            // whose department doesn't resolve through d drop out despite the left join.
            string sql = " select b.SerialNum,a.Title,a.发文内容 Content,b.ProcessName,a.CreateDate 	\n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_文件处理单 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on SUBSTRING(a.DepartmentFullName,12,CHARINDEX('-',a.DepartmentFullName)-12) =d.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on a.DraftAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[收文登记人帐号]=u2.Account \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where b.State <> 'Deleted' \n";
            // Condition is raw SQL placed right after the WHERE predicate, so it must begin with a
            // connector such as "and". Null adds nothing, and so does an empty string.
            if (Condition != null)
                sql = sql + Condition;
            // ORDER BY is appended after Condition, so Condition must not carry its own ORDER BY.
            sql = sql + " Order By b.SerialNum ";

            DataTable dt = new DataTable();
            // The statement goes out with a null second argument and no parameters, and dt, handed
            // in as the table to fill, is what the method returns.
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 请假条报表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getLeaveApplication(string Condition)
        {
            // BusinessName comes from System_ParamValue rows of type 10400501, matched on the
            // applicant's Business value through u3. FinishDate uses CONVERT style 20 cut to
            // varchar(10), which keeps only the yyyy-mm-dd part of FinishAt. Department rights are
            // checked against the form's 所在部门ID, not the applicant's user record.
            string sql = " select a.所在部门全称 DepartmentName,a.请假人 LeaveName,a.开始日期 + '～' +a.结束日期 LeaveDate,CONVERT(FLOAT,a.请假天数) LeaveDays,a.请休假类别 LeaveType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on a.所在部门ID=d.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " left join System_Users u3 WITH(NOLOCK) on a.[请假人Account]=u3.Account \n"
                        + " left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where b.State <> 'Deleted' \n";
            // Condition can refer to a, b, d, u1, u2, u3, p1 and DR.
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.开始日期,a.结束日期 ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 请假条报表
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="JoinTable"></param>
        /// <returns></returns>
        public DataTable getLeaveApplication(string Condition, string JoinTable)
        {
            // Returns the same columns and order as the one-argument overload; the only change is
            // that extra join text can be spliced in.
            string sql = " select a.所在部门全称 DepartmentName,a.请假人 LeaveName,a.开始日期 + '～' +a.结束日期 LeaveDate,CONVERT(FLOAT,a.请假天数) LeaveDays,a.请休假类别 LeaveType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on a.所在部门ID=d.DepartmentID \n";
            // JoinTable goes in after the d join and before the user joins, so its ON clause can
            // use a, b and d but not u1, u2, u3, p1 or DR. Condition can then filter on its
            // columns. A null JoinTable passes this test, but C# concatenation treats null as
            // empty, so it adds nothing, the same as "".
            if (JoinTable != "")
                sql = sql + JoinTable;

            sql = sql + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " left join System_Users u3 WITH(NOLOCK) on a.[请假人Account]=u3.Account \n"
                        + " left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where b.State <> 'Deleted' \n";
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.开始日期,a.结束日期 ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        #endregion

        #region 人力资源
        /// <summary>
        /// 人事任免报表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getPromote(string Condition)
        {
            // Content is the newest comment at node '本体建设部经办人意见', the top 1 by highest stepid.
            // deptComments joins every comment at node '本体建设部意见' through FOR XML PATH(''), each
            // followed by a comma, so "x" and "y" give "x,y,"; XML escaping turns & or < into
            // entities. A department column is either a numeric ID or a string with a URL-style
            // prefix. In the second case, SUBSTRING from 0 with length charindex returns
            // charindex-1 characters, so prefix+'1234-name' becomes '1234' after the prefix is
            // replaced.
            string sql = " select b.SerialNum,a.DepartmentFullName DepartmentName,a.Name UserName,a.NowJob,a.拟任部门全称 NewDepartmentName,a.GrantJob, \n"
                        + " a.调整后工资总额 NewSalary,a.ForceDate,a.职级,a.考评等级,a.JoinDate,sp.ParamValueName as GradeLevelName, \n"
                        + " (select top 1 a1.Comments from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps a1 where a1.TaskID =a.TaskID and a1.NodeName='本体建设部经办人意见' order by a1.stepid desc ) as Content, \n"
                        + " (select convert(nvarchar(max), Comments)+',' from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps where TaskID =a.TaskID and NodeName='本体建设部意见' FOR XML PATH('') ) as deptComments \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_人事任免 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID  \n"
                        + " left join System_Department d WITH(NOLOCK) on case when ISNUMERIC(A.Department)=1 then a.Department else Replace(Substring(A.Department,0,charindex('-',A.Department)),'ObtelixOU://','') end =d.DepartmentID "
                        + " left join System_Department e WITH(NOLOCK) on case when ISNUMERIC(A.拟任部门)=1 then a.拟任部门	else Replace(Substring(A.拟任部门,0,charindex('-',A.拟任部门)),'ObtelixOU://','') end=e.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " left join System_ParamValue sp WITH(NOLOCK) on sp.ParamTypeID=1040051170 and a.新职级ID=sp.ParamValue \n"
                        + " where b.State <> 'Deleted' and (EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='"
                        + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID) \n";
            // The parenthesis opened after "and (" closes here, so the two EXISTS tests are ORed.
            // A form shows if the user holds rights on its current department d or its proposed
            // department e. Condition follows as an AND outside that group.
            sql += " or EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='" + SystemUsers.UserID.ToString() + "' and e.DepartmentID=DR.DepartmentID) ) \n";

            if (Condition != null)
                sql = sql + Condition;


            // Forms sharing an 起始月份 value come out in TaskID order.
            sql = sql + " Order By a.起始月份,a.TaskID ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 转正报表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getQualified(string Condition)
        {
            // SSalary1 to SSalary7 and SSalaryTotal come from the 试用期 columns, and TSalary1 to
            // TSalary7 and TSalaryTotal from the matching 调整后 columns in the same order, so column
            // n of one set pairs with column n of the other. Workdate and BeginWorkDate come from
            // the user matched on a.Account and are cut to yyyy-mm-dd.
            string sql = "select a.Name UserName,a.Job,a.起始月份 BeginDate,d.AncestorName,CONVERT(varchar(10), u1.Workdate,20) Workdate, CONVERT(varchar(10), u1.BeginWorkDate,20) BeginWorkDate,b.SerialNum,  \n"
                        + " a.试用期基本工资 SSalary1,a.试用期效益工资 SSalary2,a.试用期通讯津贴 SSalary3,a.试用期餐费津贴 SSalary4, \n"
                        + " a.试用期交通津贴 SSalary5,a.试用期加班补贴 SSalary6,a.试用期其他补贴 SSalary7,a.试用期工资总额 SSalaryTotal, \n"
                        + " a.调整后基本工资 TSalary1,a.调整后效益工资 TSalary2,a.调整后通讯津贴 TSalary3,a.调整后餐费津贴 TSalary4, \n"
                        + " a.调整后交通津贴 TSalary5,a.调整后加班补贴 TSalary6,a.调整后其他补贴 TSalary7,a.调整后工资总额 TSalaryTotal \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_转正 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on a.Department =d.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on a.Account=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where b.State <> 'Deleted' \n";
            // Condition can refer to a, b, d, u1, u2 and DR.
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.起始月份,a.TaskID ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 薪资调整
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getSalaryAdjust(string Condition)
        {
            // Uses the same SSalary and TSalary column names as getQualified, filled here from the
            // 原 and 现 columns. Workdate comes from u3, the user on the form's Account, not from
            // u1, who owns the task.
            string sql = "select b.SerialNum,CONVERT(varchar(10), u3.Workdate,20) Workdate,a.Name UserName,a.Job,a.StartMonth BeginDate, \n"
                        + " a.原基本工资 SSalary1,a.原效益工资 SSalary2,a.原通讯津贴 SSalary3,a.原餐费津贴 SSalary4, \n"
                        + " a.原交通津贴 SSalary5,a.原加班补贴 SSalary6,a.原其他补贴 SSalary7,a.原工资总额 SSalaryTotal, \n"
                        + " a.现基本工资 TSalary1,a.现效益工资 TSalary2,a.现通讯津贴 TSalary3,a.现餐费津贴 TSalary4, \n"
                        + " a.现交通津贴 TSalary5,a.现加班补贴 TSalary6,a.现其他补贴 TSalary7,a.现工资总额 TSalaryTotal \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_薪资调整 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on a.Department =d.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " left join System_Users u3 WITH(NOLOCK) on a.[Account]=u3.Account \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where b.State <> 'Deleted' \n";
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.StartMonth,a.TaskID ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 人员调动
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getDeptChange(string Condition)
        {
            // YearAward maps 调出年终奖金 values 1 and 2 to fixed wording. Any other value gives '其他-'
            // plus 调出年终奖金其他方案, and with SQL Server's default null handling that is NULL when the
            // scheme text is NULL. Each of the three comment columns gathers all comments of one
            // approval node through FOR XML PATH(''), every comment followed by a comma. d and e
            // are matched on the full-name columns, while the Department and ToDepart text is
            // returned as stored.
            string sql = " select b.SerialNum,CONVERT(varchar(10), u3.Workdate,20) Workdate,a.Department OutDepartmentName,a.Name UserName,a.Job OutJob,a.ToDepart InDepartmentName, \t\n"
                        + " a.调入人员岗位 InJob,a.调动日期 ChangeDate,a.职级,sp1.ParamValueName AS 新职级, \n"
                        + " case when a.调出年终奖金=1 then '全年承担' when a.调出年终奖金=2 then '按实际工作月份承担（调出单位按同岗位年终奖标准系数发放，调入单位按该员工考核系数发放）' else '其他-'+a.调出年终奖金其他方案 end YearAward,"
                        + " (select convert(nvarchar(max), Comments)+',' from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps where TaskID =a.TaskID and NodeName='本体建设部意见' FOR XML PATH('') ) as deptComments, \n"
                        + " (select convert(nvarchar(max), Comments)+',' from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps where TaskID =a.TaskID and NodeName='行政管理中心分管领导意见' FOR XML PATH('') ) as dept1Comments, \n"
                        + " (select convert(nvarchar(max), Comments)+',' from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps where TaskID =a.TaskID and NodeName='总经理审批意见' FOR XML PATH('') ) as dept2Comments \n"
                        + " from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_人员调动 a WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID \n"
                        + " left join System_Department d WITH(NOLOCK) on a.DepartmentFullName=d.DepartmentID \n"
                        + " left join System_Department e WITH(NOLOCK) on a.ToDepartFullName=e.DepartmentID \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " left join System_Users u2 WITH(NOLOCK) on a.[本体建设部经办人]=u2.Account \n"
                        + " left join System_Users u3 WITH(NOLOCK) on a.[Account]=u3.Account \n"
                        + " left join System_ParamValue sp1 WITH(NOLOCK) on sp1.ParamTypeID='1040051170' and sp1.ParamValue=a.新职级ID \n"
                        + " where b.State <> 'Deleted' and (EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='"
                        + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID) \n";
            // Closes the group opened before the first EXISTS: a transfer shows if the user holds
            // rights on the outgoing department d or the receiving department e.
            sql += " or EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='" + SystemUsers.UserID.ToString() + "' and e.DepartmentID=DR.DepartmentID) ) \n";
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.调动日期,a.TaskID ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Reads HR_ChangeDetail directly rather than a workflow form. It lists each change record
        /// that has an EngageNo, with ForceDate cut to yyyy-mm-dd by style 120.
        /// </summary>
        public DataTable getEngageNoChange(string Condition)
        {
            // The new value wins and the current one is the fallback. If NewDep finds no c2 row,
            // c2.AncestorName is NULL and c1's name is used; d2 and d1 work the same way for
            // ParamTypeId 10400501. Because b is a left join, a record with no matching user still
            // appears, with a NULL UserName, as long as it passes the rights test on c1 or c2.
            string sql = " select a.EngageNo,b.UserName,convert(varchar(10),a.ForceDate,120) ForceDate, 	\n"
                        + " CASE WHEN c2.AncestorName IS NOT NULL THEN c2.AncestorName ELSE c1.AncestorName END DepartmentName, \n"
                        + " CASE WHEN d2.ParamValueName IS NOT NULL THEN d2.ParamValueName ELSE d1.ParamValueName END BusinessName \n"
                        + " from HR_ChangeDetail a WITH(NOLOCK) \n"
                        + " left join System_Users b WITH(NOLOCK) on a.UserId = b.UserID \n"
                        + " left join System_Department c1 WITH(NOLOCK) on a.NowDep = c1.DepartmentID \n"
                        + " left join System_Department c2 WITH(NOLOCK) on a.NewDep = c2.DepartmentID \n"
                        + " Left Join System_ParamValue d1 WITH(NOLOCK) on a.NowBusiness =d1.ParamValue and d1.ParamTypeId=10400501 \n"
                        + " Left Join System_ParamValue d2 WITH(NOLOCK) on a.NewBusiness =d2.ParamValue and d2.ParamTypeId=10400501 \n"
                        + " where a.EngageNo is not null and (EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='" + SystemUsers.UserID.ToString() + "' and c1.DepartmentID=DR.DepartmentID) \n"
                        + " or EXISTS(select 1 from System_UserDepartmentRight DR WITH(NOLOCK) WHERE DR.UserID='" + SystemUsers.UserID.ToString() + "' and c2.DepartmentID=DR.DepartmentID) ) \n";

            // Condition can refer to a, b, c1, c2, d1 and d2.
            if (Condition != null)
                sql = sql + Condition;
            // Keeps all changes under one EngageNo together, in ForceDate order.
            sql = sql + " Order By a.EngageNo,a.ForceDate ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 外出打卡记录表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecord(string Condition)
        {
            // Splits the comma-separated 请假人Account of each form whose leave type is the
            // HR_WorkCheckType named '外出'. A comma is appended first so the last account also ends
            // in one. For 'acc1,acc2', the anchor yields Account 'acc1' with Split 'acc2,', and
            // the recursive step yields 'acc2' with Split '', where split>'' stops it. Both
            // columns are cast to nvarchar(500) because the anchor and recursive parts must match
            // in type. SQL Server's default limit of 100 recursion levels applies, and the leading
            // ';' ends any statement before WITH.
            string cte = ";with Table_Account as \n"
              + " (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), \n"
              + "      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500)) \n"
              + "       from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a  WITH(NOLOCK)\n"
              + "       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出'  \n"
              + "   union all \n"
              + "   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), \n"
              + "       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) \n"
              + " from Table_Account where split>'' \n"
              + "   ) \n";

            // Returns one row per account per form, naming the person from u3 and that person's
            // own department d. Only Running or Approved tasks are joined, so StateName always
            // hits one of its two branches. CheckUserName is the handler at node '结束', and it is
            // NULL while no such step exists. "where 1=1" lets Condition begin with "and".
            string sql = cte + " select d.AncestorName DepartmentName,u3.UserName OutName,a.开始日期 + '～' +a.结束日期 OutDate,CONVERT(FLOAT,a.请假天数) OutDays, \n"
              + " a.请休假类别 OutType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 OutReason, \n"
                        + " case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, \n"
                        + " u2.UserName CheckUserName,b.FinishAt  \n"
                        + " from Table_Account t WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  \n"
                        + " LEFT JOIN " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  \n"
                        + " left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account \n"
                        + " left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  \n"
                        + " left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where 1=1 \n";
            // Condition can refer to t, a, b, c, u1, u2, u3, d, p1 and DR.
            if (Condition != null)
                sql = sql + Condition;
            sql = sql + " Order By a.开始日期,a.结束日期 ";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 外出打卡记录表(分页)
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecord(string Condition, int PageSize, int PageIndex)
        {
            string cte = ";with Table_Account as \n"
              + " (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), \n"
              + "      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500)) \n"
              + "       from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a  WITH(NOLOCK) \n"
              + "       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出' \n"
              + "   union all \n"
              + "   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), \n"
              + "       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) \n"
              + " from Table_Account where split>'' \n"
              + "   ) \n";

            // The query is wrapped as derived table M. ROW_NUMBER numbers rows in the same
            // start-date and end-date order as the unpaged report. COUNT(1) OVER() puts the total
            // number of matching rows, counted before paging, on every row.
            string sql = cte + "Select * from( select ROW_NUMBER() OVER(Order By a.开始日期,a.结束日期) RowNum, d.AncestorName DepartmentName,u3.UserName OutName,a.开始日期 + '～' +a.结束日期 OutDate,CONVERT(FLOAT,a.请假天数) OutDays, \n"
              + " a.请休假类别 OutType,p1.ParamValueName BusinessName,convert(varchar(10),b.FinishAt,20) FinishDate,a.请休假原因 OutReason, \n"
                        + " case when b.State='Running' then '审批中' when b.State='Approved' then '已通过' end StateName,u1.UserName CreateUserName,b.CreateAt CreateDate, \n"
                        + " u2.UserName CheckUserName,b.FinishAt,COUNT(1) OVER() AS TotalCount \n"
                        + " from Table_Account t WITH(NOLOCK) \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  \n"
                        + " LEFT JOIN " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstProcSteps c WITH(NOLOCK) ON a.TaskID=c.TaskID AND c.NodeName='结束' \n"
                        + " left join System_Users u1 WITH(NOLOCK) on b.OwnerAccount=u1.Account \n"
                        + " LEFT JOIN System_Users u2 WITH(NOLOCK) ON u2.Account=c.HandlerAccount  \n"
                        + " left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account \n"
                        + " left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  \n"
                        + " left join System_ParamValue p1 WITH(NOLOCK) on u3.Business=p1.ParamValue and p1.ParamTypeID=10400501 \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where 1=1 \n";
            // Condition sits inside M, so it filters rows before they are numbered and counted.
            if (Condition != null)
                sql = sql + Condition;
            // Bounds are 1-based: PageIndex 3 with PageSize 20 selects rows 41 to 60, and
            // PageIndex 1 selects rows 1 to PageSize. A PageIndex or PageSize of 0 makes the upper
            // bound 0, so no rows match.
            sql += " )M \n"
            + "Where RowNum BETWEEN " + ((PageIndex - 1) * PageSize + 1) + " AND " + PageIndex * PageSize;


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 外出人员统计表
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable getOutRecordSum(string Condition)
        {
            string cte = ";with Table_Account as \n"
             + " (select a.TaskID,Account=cast(left(a.[请假人Account],charindex(',',a.[请假人Account]+',')-1) as nvarchar(500)), \n"
             + "      Split=cast(stuff(a.[请假人Account]+',',1,charindex(',',a.[请假人Account]+','),'') as nvarchar(500))  \n"
             + "       from " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a  WITH(NOLOCK)\n"
             + "       inner join HR_WorkCheckType w WITH(NOLOCK) on w.ID=a.请休假类别ID and w.WorkCheckName='外出'  \n"
             + "   union all \n"
             + "   select TaskID,Account=cast(left(Split,charindex(',',Split)-1) as nvarchar(500)), \n"
             + "       Split= cast(stuff(Split,1,charindex(',',Split),'') as nvarchar(500)) \n"
             + " from Table_Account where split>'' \n"
             + "   ) \n";

            // Both halves of the UNION sit in derived table A, so a single ORDER BY sorts detail
            // and subtotal rows together.
            string sql = cte + "Select * from (";
            // Gives one detail row per department AncestorName and salary department. The salary
            // department is d.SalaryDepartmentID resolved through e, shown as '未设置' when its name
            // is NULL or empty. OutDays adds 请假天数 once per account row, so a 1.5-day form naming
            // two accounts adds 3. OutUsers counts distinct UserID values, so one person on
            // several forms counts once.
            sql = sql + " select d.AncestorName DepartmentName,Sum(CONVERT(FLOAT,a.请假天数)) OutDays, \n"
              + " CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END SalaryDepartmentName,COUNT(DISTINCT u3.UserID) OutUsers  \n"
                        + " from Table_Account t \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID \n"
                        + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  \n"
                        + " left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account \n"
                        + " left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  \n"
                        + " LEFT JOIN dbo.System_Department e WITH(NOLOCK) ON d.SalaryDepartmentID=e.DepartmentID \n"
                        + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
                        + " where 1=1 \n";
            // Condition is applied here and again in the subtotal half, so it may only use aliases
            // both halves share: t, a, b, u3, d, e and DR.
            if (Condition != null)
                sql = sql + Condition;

            sql += " Group by d.AncestorName,e.DepartmentName ";
            // UNION, unlike UNION ALL, drops rows that are identical in all four columns.
            sql += "  UNION \n";
            // Subtotal rows carry DepartmentName '小计' and total days and distinct users across all
            // departments of one salary department.
            sql += " select '小计' DepartmentName,Sum(CONVERT(FLOAT,a.请假天数)) OutDays, \n"
            + " CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END SalaryDepartmentName,COUNT(DISTINCT u3.UserID) OutUsers  \n"
            + " from Table_Account t inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPM_请假单 a WITH(NOLOCK) ON t.TaskID=a.TaskID \n"
            + " inner join " + BPMWorkFlow.BPMDBSetting.DBName + "..BPMInstTasks b WITH(NOLOCK) on a.TaskID = b.TaskID and b.State in ('Running','Approved')  \n"
            + " left join System_Users u3 WITH(NOLOCK) on u3.Account=t.Account \n"
            + " left join System_Department d WITH(NOLOCK) on u3.DepartmentID=d.DepartmentID  \n"
            + " LEFT JOIN dbo.System_Department e WITH(NOLOCK) ON d.SalaryDepartmentID=e.DepartmentID \n"
            + " Inner join System_UserDepartmentRight DR WITH(NOLOCK) on DR.UserID='" + SystemUsers.UserID.ToString() + "' and D.DepartmentID=DR.DepartmentID \n"
            + " where 1=1 \n";
            if (Condition != null)
                sql = sql + Condition;
            // Groups by the same CASE expression it selects, so NULL and empty salary-department
            // names fall into a single '未设置' subtotal.
            sql += " Group By CASE WHEN ISNULL(e.DepartmentName,'')='' THEN '未设置' ELSE e.DepartmentName END ";
            // Sorts by salary department, then puts the '小计' row after the detail rows (the CASE
            // ranks it 1 and the others 0), then sorts by department name. Salary department X
            // with departments P and Q gives X/P, X/Q, X/小计.
            sql += " ) A  Order by SalaryDepartmentName,case when DepartmentName='小计' then 1 else 0 end, DepartmentName";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        #endregion
    }
}
