/*
 * Builds training statistics reports by assembling a T-SQL batch as text and handing it to
 * DataSource.Query, each public method returning the filled DataTable. Every report begins the
 * same way: it reads the caller's ManageDepartmentsID from System_UserPermission, turns an empty
 * value into NULL, and appends it as an IN filter on a department column only when it is not NULL.
 * Most reports first insert rows into a temporary table through a dynamic @ExecSql string. They
 * then build a second dynamic SELECT whose columns come from the distinct values in that table,
 * giving one column per department, month, lesson or lesson date. SqlDate and IsNumber normalise
 * or check caller text before it is spliced into the script.
 */
using System;
using COSystemLib;
using System.Data;
using System.Globalization;

namespace ReportManagerLib.Training
{
    /// <summary>
    /// 培训报表业务类
    /// </summary>
    public class TrainingReport : BusinessBase
    {
        /// <summary>
        /// Passes the name "System_Report" to the BusinessBase constructor; nothing else is set up
        /// here.
        /// </summary>
        public TrainingReport()
            : base("System_Report")
        {
        }

        /// <summary>
        /// 将日期值格式化为可嵌入动态SQL字符串的格式
        /// </summary>
        private static string SqlDate(string value)
        {
            // Parses with the invariant culture and writes the date back as eight digits (year,
            // month, day) with no separators, a form SQL Server reads the same way under any
            // language or date-format setting. Any time part is dropped. Text that does not parse
            // throws FormatException before any SQL runs.
            return DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 判断是否为纯数字
        /// </summary>
        private static bool IsNumber(string value)
        {
            // Returns true only if every character is an ASCII digit 0-9, so signs, spaces and
            // full-width digits give false. An empty string has no characters and returns true, so
            // callers must reject empty input themselves, as PostRating does.
            foreach (char ch in value)
            {
                if (ch < '0' || ch > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 各部门评分统计
        /// </summary>
        public DataTable DepartmentRating(string UserID, string BeginDate, string EndDate)
        {
            // UserID goes through long.Parse and back to text, so only the normalised number
            // reaches the script, and non-numeric input throws FormatException. #Report1 holds one
            // row per charge department and scored department with its summed AssessScore, which
            // the pivot at the end turns into columns.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
CREATE TABLE #Report1( 
 ChargeDepartmentID VARCHAR (50)  null , 
 DepartmentID VARCHAR (50)  null , 
 ChargeDepartmentName VARCHAR (200)  null , 
 DepartmentName VARCHAR (200)  null , 
 AssessScore decimal(9,0)  null  
 ) 
Declare @ExecSql varchar(8000) 
";

            // Everything up to the closing quote added below is a string literal inside the batch,
            // so every quote in it is doubled. Only department trainings (IsDepartmentTraining=1)
            // are counted, grouped by the charge department and the department being scored.
            sql += @"Set @ExecSql=' insert into #Report1  
 select D.ChargeDepartmentID ,B.DepartmentID,E.DepartmentName,C.DepartmentName,Sum(B.AssessScore) As AssessCore  
 from HR_TrainingAppriseAssess A left Join HR_TrainingDepartmentAssess B on A.AppriseID=B.AppriseID  
 Left Join System_Department C On B.DepartmentID=C.DepartmentID 
 Left Join HR_TrainingApprise D On A.AppriseID=D.AppriseID 
 Left Join System_Department E on D.ChargeDepartmentID=E.DepartmentID 
 Where D.IsDepartmentTraining=1 
";
            // A null or empty BeginDate adds no lower bound, leaving that side of the range open.
            if (!(BeginDate == null || BeginDate.Equals("")))
            {
                // The doubled quotes become single quotes once @ExecSql runs. DATEDIFF by day
                // ignores the time of day, so >=0 keeps assessments on or after the start day,
                // inclusive.
                sql += " And DATEDIFF(day,''" + SqlDate(BeginDate) + "'',A.AssessDate)>=0 \n";
            }
            if (!(EndDate == null || EndDate.Equals("")))
            {
                // <=0 keeps assessments on or before the end day, so an assessment late on the end
                // day is still included.
                sql += " And DATEDIFF(day,''" + SqlDate(EndDate) + "'',A.AssessDate)<=0 \n";
            }
            // Closes the @ExecSql literal. The department filter and GROUP BY are then added by
            // T-SQL concatenation, and they must come in that order so the IN condition lands in
            // the WHERE clause before GROUP BY.
            sql += " ' \n";
            // The stored ManageDepartmentsID text is placed verbatim inside IN ( ), so it has to
            // be a comma-separated list that reads as SQL values. A NULL (no permission row, or an
            // empty string) leaves every department visible.
            sql += @" IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And B.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
";
            sql += "Set @ExecSql=@ExecSql+' Group by D.ChargeDepartmentID,E.DepartmentName,B.DepartmentID,C.DepartmentName ' \n";
            // Adds one column per distinct charge department, summing AssessScore where
            // ChargeDepartmentID matches and 0 otherwise, named by QUOTENAME of the department
            // name; REPLACE doubles any quote in the ID. For example, charge departments X and Y
            // give columns DepartmentID, DepartmentName, X and Y, ordered by DepartmentID. If
            // #Report1 is empty, @sql stays '' and only the two key columns come back, with no
            // rows.
            sql += @"Exec (@ExecSql) 
 declare @sql varchar(max) 
 select @sql='' 
 select @sql=@sql+',sum(case ChargeDepartmentID when '''+REPLACE(ChargeDepartmentID,'''','''''')+''' then AssessScore else 0 end) as '+QUOTENAME(ChargeDepartmentName) 
 from #Report1 
 group by ChargeDepartmentID,ChargeDepartmentName 
 exec('select DepartmentID ,DepartmentName'+@sql+' from #Report1 group by DepartmentID,DepartmentName Order by DepartmentID ') 
 Drop Table #Report1 
";
            // The batch is passed with a null parameter argument, and the same table object is
            // returned as the report.
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        /// <summary>
        /// 各部门评分统计（按月）
        /// </summary>
        public DataTable DepartmentRatingSummary(string UserID, string Year)
        {
            // Uses the same permission prelude. The temporary table stores one row per department
            // and month plus one total row per department, told apart by MonthNum.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
 CREATE TABLE #ReportTrainingDepartmentRatingSummary(  
 
 DepartmentID VARCHAR (50)  null , 
 DepartmentName VARCHAR (50)  null , 
 MonthNum VARCHAR (50),
 AssessScore decimal(9,0)   
  ) 
 declare @Year int 
";
            // A non-empty Year must parse as int or FormatException is thrown. A null or empty
            // Year falls back to the current year of the application's clock (DateTime.Now).
            if (!(Year == null || Year.Equals("")))
            {
                sql += "  Select @Year=" + int.Parse(Year).ToString() + "\n";
            }
            else
            {
                sql += "  Select @Year=" + System.DateTime.Now.Year.ToString() + "\n";
            }
            // First pass: monthly sums. Month() returns 1 to 12, stored as the text '1' to '12' in
            // MonthNum, which the CASE tests in the final SELECT compare against. The only
            // condition here is the year, so IsDepartmentTraining does not restrict these rows.
            sql += @"Declare @ExecSql varchar(8000) 
Set @ExecSql='insert into #ReportTrainingDepartmentRatingSummary  
 select B.DepartmentID,C.DepartmentName,Month(A.AssessDate),Sum(B.AssessScore) As AssessCore  
 from HR_TrainingAppriseAssess A left Join HR_TrainingDepartmentAssess B on A.AppriseID=B.AppriseID  
 Left Join System_Department C On B.DepartmentID=C.DepartmentID 
 Where 1=1
  And Year(A.AssessDate)='+Convert(varchar(4),@Year)+' '
";
            // Applies the department filter before GROUP BY and runs the monthly insert. The
            // second @ExecSql then sums the whole year per department, with MonthNum set to the
            // literal total marker.
            sql += @" IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And B.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
Set @ExecSql=@ExecSql+' Group by B.DepartmentID,C.DepartmentName,Month(A.AssessDate) ' 
Exec (@ExecSql) 
Set @ExecSql='insert into #ReportTrainingDepartmentRatingSummary  
 select B.DepartmentID,C.DepartmentName,''合计'',Sum(B.AssessScore) As AssessCore  
 from HR_TrainingAppriseAssess A left Join HR_TrainingDepartmentAssess B on A.AppriseID=B.AppriseID 
 Left Join System_Department C On B.DepartmentID=C.DepartmentID 
 Where 1=1
 And Year(A.AssessDate)= '+Convert(varchar(4),@Year)+' ' 
";
            // The final SELECT pivots into fixed columns for months 1 to 12 plus the total, and a
            // month with no row gives 0. For example, monthly sums of 15 in month 3 and 7 in month
            // 9 show 15 and 7 in those columns and 22 under the total.
            sql += @" IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And B.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
Set @ExecSql=@ExecSql+' Group by B.DepartmentID,C.DepartmentName ' 
Exec (@ExecSql) 
 select DepartmentID ,DepartmentName 
 ,sum(case MonthNum when '1' then AssessScore else 0 end) as '1月'
 ,sum(case MonthNum when '2' then AssessScore else 0 end) as '2月'
 ,sum(case MonthNum when '3' then AssessScore else 0 end) as '3月'
 ,sum(case MonthNum when '4' then AssessScore else 0 end) as '4月'
 ,sum(case MonthNum when '5' then AssessScore else 0 end) as '5月'
 ,sum(case MonthNum when '6' then AssessScore else 0 end) as '6月'
 ,sum(case MonthNum when '7' then AssessScore else 0 end) as '7月'
 ,sum(case MonthNum when '8' then AssessScore else 0 end) as '8月'
 ,sum(case MonthNum when '9' then AssessScore else 0 end) as '9月'
 ,sum(case MonthNum when '10' then AssessScore else 0 end) as '10月'
 ,sum(case MonthNum when '11' then AssessScore else 0 end) as '11月'
 ,sum(case MonthNum when '12' then AssessScore else 0 end) as '12月'
 ,sum(case MonthNum when '合计' then AssessScore else 0 end) as '合计'
 from #ReportTrainingDepartmentRatingSummary group by DepartmentID,DepartmentName order by DepartmentID
 Drop Table #ReportTrainingDepartmentRatingSummary
";
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        /// <summary>
        /// 各组织部门课件达标情况统计
        /// </summary>
        public DataTable OrganizationsDepartmentRatingSummary(string UserID, string BeginDate, string EndDate)
        {
            // Returns the dynamic SELECT directly, with no temporary table or pivot. D averages
            // HR_TrainingDepartmentAssessAnti scores per training and charge department and rounds
            // them. E reduces Hr_TrainingDepartmentAssess to distinct training and lesson pairs,
            // so each pair joins once. Each row is a charge department, training, AttendUserID and
            // lesson, with TrainingNum fixed at 1 and AssessScore the summed rounded average
            // converted to int.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
Declare @ExecSql varchar(8000) 
Set @ExecSql=' select B.ChargeDepartmentID,C.DepartmentName,E.LessonID,F.LessonName,1 As TrainingNum,A.AttendUserID As TrainingUserNum,Convert(int,Sum(D.AssessScore)) As AssessScore 
 from HR_TrainingAppriseAssess A  
 Left Join HR_TrainingApprise B On A.AppriseID=B.AppriseID 
 Left Join System_Department C on B.ChargeDepartmentID=C.DepartmentID 
 Left Join ( 
	 Select AppriseID, ChargeDepartmentID,Round(avg(AssessScore),0) As AssessScore  
	 from Hr_TrainingDepartmentAssessAnti Group By AppriseID,ChargeDepartmentID 
	 ) D  On A.AppriseID=D.AppriseID And B.ChargeDepartmentID=D.ChargeDepartmentID 
 Left Join ( 
	Select AppriseID,LessonID From Hr_TrainingDepartmentAssess 
 	Group By AppriseID,LessonID 
	) E On A.AppriseID=E.AppriseID  
 Left Join Hr_TrainingLesson F On E.LessonID=F.LessonID 
 Where B.IsDepartmentTraining=1 
";
            // The date bounds work as in DepartmentRating: whole days, inclusive, each bound
            // optional.
            if (!(BeginDate == null || BeginDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(BeginDate) + "'',A.AssessDate)>=0 \n";
            }
            if (!(EndDate == null || EndDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(EndDate) + "'',A.AssessDate)<=0 \n";
            }
            // The filter uses C.DepartmentID, which the join makes equal to the charge department,
            // so the permission list restricts by the department that ran the training. Rows are
            // ordered by charge department, then lesson.
            sql += @" ' 
  IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And C.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
Set @ExecSql=@ExecSql+' Group by B.ChargeDepartmentID,C.DepartmentName,A.AppriseID,A.AttendUserID,E.LessonID,F.LessonName 
 Order by B.ChargeDepartmentID,E.LessonID ' 
Exec (@ExecSql) 
";
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        /// <summary>
        /// 个人出勤统计
        /// </summary>
        public DataTable UserAttend(string UserID, string BeginDate, string EndDate)
        {
            // Covers only non-department trainings (IsDepartmentTraining 0 or NULL) that have an
            // assessment date. Each attendance record is inserted ungrouped, with AttendCase
            // converted to int.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
CREATE TABLE #ReportUserAttend(   
 UserID Bigint  null ,   
 UserName VARCHAR (50)  null ,   
 DepartmentID VARCHAR (200)  null ,   
 DepartmentName VARCHAR (200)  null ,  
 LessonID varchar (50) null,  
 LessonName varchar (200) null,   
 AssessDate DateTime null,    
 AttendCase int  null    
 )   
Declare @ExecSql varchar(8000) 
Set @ExecSql=' insert into #ReportUserAttend    
 select A.UserID,E.UserName,F.DepartmentID,F.DepartmentName,A.LessonID,G.LessonName,B.AssessDate,Convert(int,A.AttendCase)  
 from HR_TrainingUserAssess A  
 Left Join HR_TrainingAppriseAssess B on A.AppriseID=B.AppriseID    
 Left Join HR_TrainingApprise C On A.AppriseID=C.AppriseID   
 Left Join System_Users E On A.UserID=E.UserID  
 Left Join System_Department F On E.DepartmentID=F.DepartmentID  
 Left Join Hr_TrainingLesson G On A.LessonID=G.LessonID  
 Where (C.IsDepartmentTraining =0 OR C.IsDepartmentTraining Is Null)  
 And B.AssessDate Is Not Null  
";
            if (!(BeginDate == null || BeginDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(BeginDate) + "'',B.AssessDate)>=0 \n";
            }
            if (!(EndDate == null || EndDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(EndDate) + "'',B.AssessDate)<=0 \n";
            }
            // Each pivot column is keyed by lesson name plus the assessment date cut to the first
            // 11 characters of style 20 (the date part), giving one column per lesson and day. A
            // cell sums AttendCase and is NULL rather than 0 when the user has no record for that
            // lesson and day. Rows are grouped per user and ordered by department, then user.
            sql += @" ' 
 IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And E.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
Exec (@ExecSql) 
declare @sql varchar(max)   
 select @sql=''   
 select @sql=@sql+',sum(case LessonName+''|''+Convert(varchar(11),AssessDate,20) when '''+REPLACE(LessonName,'''','''''')+'|'+Convert(varchar(11),AssessDate,20)+''' then AttendCase else Null end) as '''+REPLACE(LessonName,'''','''''')+'''''|'''''+Convert(varchar(11),AssessDate,20)+''''  
 from #ReportUserAttend   
 group by LessonName,AssessDate  
 exec ('select UserID ,UserName,DepartmentID,DepartmentName '+@sql+'   
 from #ReportUserAttend   
 group by UserID ,UserName,DepartmentID,DepartmentName Order by DepartmentID,UserID ')  
 Drop Table #ReportUserAttend  
";
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        /// <summary>
        /// 个人评分统计
        /// </summary>
        public DataTable UserRating(string UserID, string BeginDate, string EndDate)
        {
            // Same sources and filters as UserAttend, but the insert sums LessonScore per user,
            // lesson and assessment date.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
 CREATE TABLE #ReportUserRating(   
 UserID Bigint  null ,   
 UserName VARCHAR (50)  null ,   
 DepartmentID VARCHAR (200)  null ,   
 DepartmentName VARCHAR (200)  null ,  
 LessonID varchar (50) null,  
 LessonName varchar (200) null,   
 AssessDate DateTime null,    
 LessonScore decimal(9,0)  null    
 )   
Declare @ExecSql varchar(8000) 
Set @ExecSql='insert into #ReportUserRating    
 select A.UserID,E.UserName,F.DepartmentID,F.DepartmentName,A.LessonID,G.LessonName,B.AssessDate,Sum(A.LessonScore) As LessonScore  
 from HR_TrainingUserAssess A  
 Left Join HR_TrainingAppriseAssess B on A.AppriseID=B.AppriseID    
 Left Join HR_TrainingApprise C On A.AppriseID=C.AppriseID   
 Left Join System_Users E On A.UserID=E.UserID  
 Left Join System_Department F On E.DepartmentID=F.DepartmentID  
 Left Join Hr_TrainingLesson G On A.LessonID=G.LessonID  
 Where (C.IsDepartmentTraining =0 OR C.IsDepartmentTraining Is Null)  
 And B.AssessDate Is Not Null  
";
            if (!(BeginDate == null || BeginDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(BeginDate) + "'',B.AssessDate)>=0 \n";
            }
            if (!(EndDate == null || EndDate.Equals("")))
            {
                sql += " And DATEDIFF(day,''" + SqlDate(EndDate) + "'',B.AssessDate)<=0 \n";
            }
            sql += @" ' 
 IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And E.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
";
            // GROUP BY is appended after the optional department filter so the IN condition stays
            // in the WHERE clause.
            sql += "Set @ExecSql=@ExecSql+' Group by A.UserID,E.UserName,F.DepartmentID,F.DepartmentName,A.LessonID,G.LessonName,B.AssessDate  ' \n";
            // Pivots like the attendance report, one column per lesson name and date, but a
            // missing combination gives 0 instead of NULL.
            sql += @"Exec (@ExecSql) 
 declare @sql varchar(max)   
 select @sql=''   
 select @sql=@sql+',sum(case LessonName+''|''+Convert(varchar(11),AssessDate,20) when '''+REPLACE(LessonName,'''','''''')+'|'+Convert(varchar(11),AssessDate,20)+''' then LessonScore else 0 end) as '''+REPLACE(LessonName,'''','''''')+'''''|'''''+Convert(varchar(11),AssessDate,20)+''''  
 from #ReportUserRating   
 group by LessonName,AssessDate  
 exec ('select UserID ,UserName,DepartmentID,DepartmentName '+@sql+'   
 from #ReportUserRating   
 group by UserID ,UserName,DepartmentID,DepartmentName Order by DepartmentID,UserID ')  
 Drop Table #ReportUserRating  
";
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        /// <summary>
        /// 岗位评分统计
        /// </summary>
        public DataTable PostRating(string UserID, string PostID)
        {
            // #ReportLessonPost will list the lessons that apply to the post. #ReportPostRating
            // holds the summed score per user and lesson for users in that post.
            string sql = @"Declare @UserID int 
Set @UserID=" + long.Parse(UserID).ToString() + @" 
Declare @ManageDepartmentsID varchar(8000) 
Select @ManageDepartmentsID=ManageDepartmentsID FROM System_UserPermission Where UserID=@UserID 
 IF( Len(@ManageDepartmentsID)<1) 
 BEGIN 
	Set @ManageDepartmentsID=NULL 
 END 
 CREATE TABLE #ReportPostRating(  
 UserID Bigint  null ,  
 UserName VARCHAR (50)  null ,  
 DepartmentID VARCHAR (200)  null ,  
 DepartmentName VARCHAR (200)  null , 
 LessonID varchar (50) null, 
 LessonName varchar (200) null,  
 LessonScore int null   
 ) 
 CREATE TABLE #ReportLessonPost(  
 LessonID varchar (50)  null ,  
 LessonName VARCHAR (300)  null ,  
 PostID  varchar (50)  null  
 )  
 declare @PostID varchar (50) 
";
            // PostID is spliced into the script as text, so it must be non-empty and all digits.
            // Otherwise an empty DataTable with no columns is returned and no SQL runs.
            if (!(PostID == null || PostID.Equals("")) && IsNumber(PostID))
            {
                sql += " select @PostID ='" + PostID + "' \n";
            }
            else
            {
                return new DataTable();
            }
            // A lesson applies when its comma-separated PostID list contains the post, or when its
            // PostID is NULL or empty. Wrapping both sides in commas stops partial matches: for
            // post 2, the list '12,25' becomes ',12,25,' and fails '%,2,%', while '2,7' matches.
            // Every user whose Post equals the post is then left-joined to every applicable
            // lesson, so each user gets a row per lesson, with a NULL sum where no score exists.
            sql += @" declare @Sql varchar (max) 
 set @Sql=' insert into #ReportLessonPost Select LessonID,LessonName ,'''+@PostID+''' As PostID From Hr_TrainingLesson Where '',''+PostID+'','' like (''%,'+@PostID+',%'') Or PostID is null Or PostID='''' ' 
 exec (@Sql) 
Declare @ExecSql varchar(8000) 
Set @ExecSql='insert into #ReportPostRating 
 select A.UserID,A.UserName,A.DepartmentID,C.DepartmentName,AA.LessonID,AA.LessonName,Sum(B.LessonScore) 
 from System_Users A 
 Left Join #ReportLessonPost AA On AA.PostID='+@PostID+' 
 Left Join HR_TrainingUserAssess B on A.UserID=B.UserID And AA.LessonID=B.LessonID 
 Left Join System_Department C On A.DepartmentID=C.DepartmentID 
 Where A.Post='+@PostID+' 
";
            // Closes the literal and, when a permission list exists, restricts users by their own
            // department.
            sql += @" ' 
 IF (@ManageDepartmentsID Is Not Null )
		Begin 
		Set @ExecSql=@ExecSql+'And A.DepartmentID in ('+@ManageDepartmentsID+')' 
		End 
";
            sql += "Set @ExecSql=@ExecSql+' Group By A.UserID,A.UserName,A.DepartmentID,C.DepartmentName,AA.LessonID,AA.LessonName ' \n";
            // Adds one column per lesson name; a cell is NULL where the user has no score. Lessons
            // that share a name fall into one column, since grouping is by LessonName only. Both
            // temporary tables are dropped at the end of the batch.
            sql += @"Exec (@ExecSql) 
 select @sql=''  
 select @sql=@sql+',Sum(case LessonName when '''+REPLACE(LessonName,'''','''''')+''' then LessonScore else null end) as '''+REPLACE(LessonName,'''','''''')+'''' 
 from #ReportPostRating 
 group by LessonName 
 exec ('select UserID ,UserName,DepartmentID,DepartmentName '+@sql+'  
 from #ReportPostRating  
 group by UserID ,UserName,DepartmentID,DepartmentName Order by DepartmentID,UserID ') 
 Drop Table #ReportLessonPost  
 Drop Table #ReportPostRating  
";

            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

    }
}
