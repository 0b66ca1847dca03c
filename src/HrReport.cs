/*
 * Produces HR report data for a web application by sending SQL Server work through the inherited
 * DataSource. Most methods turn a Hashtable of filters into a ParameterList, add a BigInt @UserID
 * and run a named stored procedure, returning a DataTable or DataSet. The query method builds one
 * large SELECT over System_users that turns codes into names and appends a condition from the
 * caller. DepartmentPostReportA and DepartmentPostReport send whole T-SQL batches that count
 * people per department and post and pivot the counts with dynamic SQL. Several methods read the
 * ASP.NET session or SystemUsers, so they need a live HttpContext.
 */
using System;
using System.Data;
using System.Web;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace ReportManagerLib
{
	public partial class HrReport: BusinessBase
	{
		public HrReport() : base( "System_Department" )
		{
		}
		/// <summary>
		/// Returns users from System_users with lookup codes turned into names, plus their
		/// department and its parent, their newest contract and their newest HR_ChangeDetail row.
		/// The text is built in three stages: fixed columns and joins, then the caller's condition,
		/// then the rights filter, the isDifficulty filter and ORDER BY. Whatever condition
		/// supplies must leave the statement open for more ' And ...' clauses.
		/// </summary>
		public DataTable query(string condition,string UserID)
		{
			string SQLstr = "";
			SQLstr += " select a.UserID,a.bankcode,a.BusinessDate,a.certificateName,a.Children,a.homeAddress,a.homephone,a.postType,a.DepartmentID,a.birthday,a.BeginWorkDate, ";
			SQLstr += " a.homeplace, ";
			SQLstr += " a.joinWorkDate,a.mobilephone,a.nowPlaceAddress,a.officephone,a.posttitle,a.PrivadeCash,a.MobileCutty,a.companyPhone,a.CompanyCutty, ";
			SQLstr += " a.PublicCatsh,a.school,a.speciality,a.UserName,a.workDate,a.JoinClubDate,a.Remark,a.RecordCode,a.IsDifficulty,a.PrejobTrainingDate,";
			SQLstr += " B.AncestorName,B.AncestorName As DepartmentLongName,B.DepartmentName,";
			// DepartmentLongName aliases B.AncestorName, so both columns hold the same value.
			// Convert style 120 gives yyyy-mm-dd hh:mi:ss, and VARCHAR(10) keeps only the date
			// part. Age counts month boundaries crossed since Birthday and divides by 12 with
			// integer division: 407 boundaries gives 33, so the age goes up at the start of the
			// birthday month, not on the day. IsClubName falls back to the IsNull literal when no
			// lookup row matches.
			SQLstr += @" Convert(VARCHAR(10),a.birthday,120) as birth,Convert(VARCHAR(10),a.BeginWorkDate,120) as BeginWorkDateShort, 
 C.ParamValueName as PostName,c.orderId,D.paramValueName as SexName,E.paramValueName as isDifficultyName, 
 f.paramValueName as polityName,g.paramValueName as eduLevelName,x.departmentname as father,b.layer, 
 ff.paramValueName as BusinessName,gg.paramValueName as SalaryLevelName,I.paramValueName AS residenceTypeName,  l.ParamValueName As FertilityPlanningName ,p2.ParamValueName UserTypeName,IsNull(P3.ParamValueName,'否') IsClubName, P4.ParamValueName BankName,P5.ParamValueName IsprojectLeaderName,P6.ParamValueName IsPrejobTrainingName,  Convert(varchar(10),a.workDate,120) as workDateTime ,HC.BeginDate As ContractBeginDate,HC.EndDate As ContractEndDate,J.paramValueName As Titles , k.paramValueName as WorkTypeName ,
 P1.ParamValueName As MarriedName ,wc.WorkCompanyName, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12) Age
";
			// These columns come from cd, the user's newest change record. The dimission and
			// fire-type fields are filled only when that record's typeid is 4 and are an empty
			// string otherwise, while EngageNo always passes through.
			SQLstr +=			@" ,cd.EngageNo,case when cd.typeid = 4 then cd.DimissionReasonID else '' end DimissionReasonID,case when cd.typeid = 4 then cd.DimissionReason else '' end DimissionReason,case when cd.typeid = 4 then cd.SalaryEndDate else '' end SalaryEndDate ,case when cd.typeid = 4 then cdpv.ParamValueName else '' end FireTypeName, 
";
			// State, city and county names come from three separate joins to System_Area on the
			// user's codes.
			SQLstr +=			@" sa_s.AreaName StateName,sa_city.AreaName CityName,sa_c.AreaName CountyName 
";
			SQLstr +=			@" ,ptn.ParamValueName PostTypeName,ppn.ParamValueName probationPostName 
";
			// Every join is a LEFT JOIN, so a user with no matching department, lookup, contract
			// or area still appears, with nulls in those columns. Each system_paramValue alias
			// chooses its list by paramTypeId, and l matches FertilityPlanning on paramvalueid
			// instead of paramvalue. P3 maps a null IsClub to 2 before matching. HC keeps, for
			// each user, the HR_Contract row with no higher ID, so it is the newest contract by
			// ID.
			SQLstr += @"
 From System_users A WITH(NOLOCK) 
 Left Join System_department B WITH(NOLOCK) On A.departmentId = B.departmentId 
 Left Join System_paramValue C WITH(NOLOCK) On A.Post = C.ParamValue and C.paramTypeId = 30 
 Left Join System_paramValue D WITH(NOLOCK) On A.sex = D.ParamValue and D.paramTypeId = 6 
 Left Join System_paramValue E WITH(NOLOCK) On A.isDifficulty = E.ParamValue and E.paramTypeId = 31
 left join system_paramValue F WITH(NOLOCK) on a.polity = f.paramValue and f.paramTypeId = 16 
 left join system_paramValue G WITH(NOLOCK) on a.eduLevel = g.paramValue and g.paramTypeId = 5 
 left join system_paramValue H WITH(NOLOCK) on a.workType = h.paramValue and h.paramTypeId = 28
 left join system_paramValue J WITH(NOLOCK) on a.TeachDutyClass = J.paramValue and J.paramTypeId = 17
 left join system_paramValue p2 WITH(NOLOCK) on a.UserType = p2.paramValue and p2.paramTypeId = '10405009' 
 left join system_paramValue P1 WITH(NOLOCK) on a.married = P1.paramValue and P1.paramTypeId = 7
 left join system_paramValue P3 WITH(NOLOCK) on IsNull(a.IsClub,2) =P3.paramValue and P3.paramTypeId = 3 
 left join system_paramValue P4 WITH(NOLOCK) on a.BankType =P4.paramValue and P4.paramTypeId = 29 
 left join system_paramvalue ff WITH(NOLOCK) on a.Business = ff.paramvalue and ff.paramtypeid = '10400501' 
 left join system_paramvalue I WITH(NOLOCK) on a.residenceType = I.paramvalue and I.paramtypeid = '10400504' 
 left join system_paramvalue gg WITH(NOLOCK) on a.SalaryLevel = gg.paramvalue and gg.paramtypeid = '27'
 left join system_paramvalue k WITH(NOLOCK) on a.WorkType = k.paramvalue and k.paramtypeid = '28'
 left join system_paramvalue l WITH(NOLOCK) on a.FertilityPlanning = l.paramvalueid and l.paramtypeid = '10405016'
 left join system_paramvalue ptn WITH(NOLOCK) on a.postType = ptn.paramvalue and ptn.paramtypeid = '10400532' 
 left join system_paramvalue ppn WITH(NOLOCK) on a.probationPost = ppn.paramvalue and ppn.paramtypeid = '10400533' 
 left join system_paramValue P5 WITH(NOLOCK) on a.IsprojectLeader =P5.paramValue and P5.paramTypeId = 3 
 left join system_paramValue P6 WITH(NOLOCK) on a.IsPrejobTraining =P6.paramValue and P6.paramTypeId = 3 
 Left Join HR_WorkCompany wc WITH(NOLOCK) on A.WorkCompany=wc.ID 
 Left Join (
     Select A.UserID,A.BeginDate,A.EndDate From HR_Contract A WITH(NOLOCK) 
     Left Join HR_Contract B WITH(NOLOCK) On A.UserID=B.UserID And A.ID<B.ID  
         Where B.ID Is Null 
 ) HC On A.UserID=HC.UserID 
 left join system_department x WITH(NOLOCK) on b.fatherdepartmentId = x.departmentId 
 left join System_Area sa_s WITH(NOLOCK) on A.State = sa_s.AreaCode
 left join System_Area sa_city WITH(NOLOCK) on A.City = sa_city.AreaCode
 left join System_Area sa_c WITH(NOLOCK) on A.County = sa_c.AreaCode
";
			// cd keeps, for each user, the HR_ChangeDetail row with the highest ID by rejecting
			// any row that has a later ID for the same user. cdpv then names that row's
			// IsCancleWorkNo code.
			SQLstr +=			@" left join ( 
             Select UserId,IsCancleWorkNo,EngageNo,typeid,DimissionReasonID,DimissionReason,SalaryEndDate
            From HR_ChangeDetail hr_changed WITH(NOLOCK)
            Where Not Exists(Select 1 From  HR_ChangeDetail hr_cd WITH(NOLOCK) Where hr_cd.ID>hr_changed.ID And hr_cd.UserId=hr_changed.UserId) 
   ) cd on cd.UserId = A.UserID
left join system_paramvalue cdpv WITH(NOLOCK) on cd.IsCancleWorkNo = cdpv.paramvalue and cdpv.paramtypeid = '22'
";
			// A null condition gets ' WHERE 1=1 ' so the later ' And ...' clauses have something
			// to attach to.
			if (condition!=null)
			{
				// When 'left' starts at index 1 (one leading character such as a space, then
				// LEFT), the text is taken as extra joins followed by its own WHERE and appended
				// unchanged. A condition that starts with 'left' at index 0 does not take this
				// branch.
				if (condition.ToLower().IndexOf("left")==1)
					SQLstr += condition;
				else
				{
					// IndexOf returns -1 when 'and ' is absent, which is also below 5. So both '
					// and x=1' (index 1) and a condition with no 'and ' at all get the ' WHERE 1=1
					// ' prefix. Only a condition whose first 'and ' sits at index 5 or later is
					// appended as is, and it must bring its own WHERE.
					SQLstr+=(condition.ToLower().IndexOf("and ")<5)?" WHERE 1=1 "+condition:condition;	
				}
					
			}
			else
				SQLstr += " WHERE 1=1 ";
			// This checks only that the session holds a non-blank ManageDepartmentsID; its content
			// is not used here. When it is present, rows are limited to departments linked to
			// SystemUsers.UserID in System_UserDepartmentRight, not to the UserID argument.
			SQLstr += (HttpContext.Current.Session["ManageDepartmentsID"]!=null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length>0)?(" And Exists(Select 1 From System_UserDepartmentRight DR WITH(NOLOCK) Where DR.UserID="+SystemUsers.UserID+" And DR.DepartmentID=A.DepartmentID) \n"):string.Empty;
			// This comes after the condition, so every result is held to these isDifficulty codes,
			// and users whose isDifficulty is null drop out.
			SQLstr += " And A.isDifficulty in (-1,1,2,3) ";
			// OrderByType 1 sorts by the user's own OrderID first. Any other value sorts by
			// department OrderStr first and puts A.OrderID after the post and lookup orders.
			SQLstr += SystemUsers.OrderByType==1?" ORDER BY A.OrderID,B.OrderStr,c.orderId,ff.OrderID,gg.OrderID,A.workDate":" ORDER BY B.OrderStr,c.orderId,ff.OrderID,gg.OrderID,A.OrderID,A.workDate";
			DataTable dataTableResult=new DataTable();
			// No parameters are passed, since everything, the condition included, is already in
			// the SQL text.
			DataSource.Query(SQLstr,null,dataTableResult);
			return dataTableResult;
		}
		public DataTable queryUserInfo(System.Collections.Hashtable ht,string UserID)
		{
			ParameterList pl = PublicFunction.Hashtable2PlNoTrans( ht );
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
			DataTable dataTableResult=new DataTable();
			DataSource.RunProc("HumanResource_Report_UserInfoQueryResult",pl,dataTableResult);
			return dataTableResult;
		}

		/// <summary>
		/// Same steps as queryUserInfo, against the history procedure.
		/// </summary>
		public DataTable queryUserInfoHistory(System.Collections.Hashtable ht,string UserID)
		{
			ParameterList pl = PublicFunction.Hashtable2PlNoTrans( ht );
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
			DataTable dataTableResult=new DataTable();
			DataSource.RunProc("HumanResource_Report_UserInfoHistoryQueryResult",pl,dataTableResult);
			return dataTableResult;
		}

		/// <summary>
		/// Uses the signed-in SystemUsers.UserID rather than an argument and returns the
		/// procedure's ReturnCode instead of data.
		/// </summary>
		public ReturnCode ReBuildUserInfo(System.Collections.Hashtable ht)
		{
			ParameterList pl = PublicFunction.Hashtable2PlNoTrans(ht);
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,SystemUsers.UserID);
			return DataSource.RunProc("HR_UserInfoRegister_Update",pl);
		}

		/// <summary>
		/// Uses Hashtable2Pl rather than the NoTrans variant and fills a DataSet instead of a
		/// single table.
		/// </summary>
		public DataSet DepartmentPostINOUT(System.Collections.Hashtable ht,string UserID)
		{
			ParameterList pl = PublicFunction.Hashtable2Pl( ht );
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
			DataSet ds=new DataSet();
			DataSource.RunProc("HumanResource_Report_DepartmentPostInOut",pl,ds);
			return ds;
		}

		/// <summary>
		/// Same steps as DepartmentPostINOUT, for the fire-rate procedure.
		/// </summary>
		public DataSet DepartmentFireRateTotal(System.Collections.Hashtable ht,string UserID)
		{
			ParameterList pl = PublicFunction.Hashtable2Pl( ht );
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
			DataSet ds=new DataSet();
			DataSource.RunProc("HumanResource_Report_DepartmentFireRateTotal",pl,ds);
			return ds;
		}

		/// <summary>
		/// Builds a monthly department-by-post table. For each department it holds the end-of-month
		/// count, the start-of-month count, the quota from System_DepartmentPost and the moves out
		/// and in during the month, each in its own pivoted column. Convert.ToInt32 on Year and
		/// Month runs before any SQL, so non-numeric input throws FormatException and nothing is
		/// sent. The session UserID, or '-1' when absent, limits rows to departments granted in
		/// System_UserDepartmentRight.
		/// </summary>
		public DataTable DepartmentPostReportA(string Year,string Month)
		{
			// @Date1 is the first day of the month after the chosen one, so Month 12 wraps to
			// month 1 of the next year. #Temp1 gathers change rows dated before it with TypeID 1
			// or 5, or TypeID 3 rows that set a department or post. It then drops users who have a
			// TypeID 4 row and no TypeID 5 row before the date. #Temp2 is copied off before
			// pruning. #Temp1 then keeps each user's newest NewDep and #Temp2 the newest NewPost,
			// and the higher ID wins a ForceDate tie.
			string SQLstr="" +
				" \n " +
				" DECLARE @Year int,@Month int,@Date1 DateTime,@UserID varchar(20) " +
				" \n " +
				" select  @Year="+Convert.ToInt32(Year) +
				"  , @Month="+Convert.ToInt32(Month) +
				" ,@UserID='"+(HttpContext.Current.Session["UserID"]!=null?HttpContext.Current.Session["UserID"].ToString():"-1")+"' " +
				" \n " +
				" \n " +
				" DECLARE @NextYear int,@NextMonth int \n" +
				" IF(@Month=12)  " +
				" \n " +
				" Begin \n" +
				" \tset @NextMonth=1 " +
				" \n " +
				" \tset @NextYear=@Year+1 " +
				" \n " +
				" End " +
				" \n " +
				" Else \n" +
				" Begin \n" +
				" \tset @NextMonth=@Month+1 \n" +
				" \tset @NextYear=@Year \n" +
				" End " +
				" \n " +
				" \n " +
				" set @Date1=Convert(DateTime,Convert(varchar(4),@NextYear)+'-'+Convert(varchar(2),@NextMonth)+'-01') " +
				" \n " +
				" \n " +
				" --至本期未员工人数 " +
				" \n " +
				" select * Into #Temp1 from Hr_ChangeDetail WITH(NOLOCK)\n" +
				" Where ForceDate<@Date1 And \n" +
				" (TypeID in (1,5) Or (TypeID in (3) And (NewDep Is Not Null OR NewPost Is Not Null)))\n " + 
				" \n  " +
				" Delete #Temp1 Where UserID In( " +
				" \n" +
				" Select A.UserID From Hr_ChangeDetail A WITH(NOLOCK) " +
				" \n" +
				" Left Join Hr_ChangeDetail B WITH(NOLOCK) On A.UserID=B.UserID And B.TypeID=5 And B.ForceDate<@Date1 " +
				" \n" +
				" Where A.ForceDate<@Date1 And A.TypeID=4 And B.ID Is Null\n" +
				" )\n" +
				" --删除定义时间内有离职且没有复职的员工记录 " +
				" \n " +
				" \n --重启一表保存员工最后岗位 " +
				" \n" +
				" Select * Into #Temp2 from #Temp1 " +
				" \n" +
				" --Temp1 保存员工最后部门\n" +
				" --删除没有部门变动的数据\n" +
				" Delete #Temp1 Where NewDep is Null\n" +
				" --删除历史的部门变动纪录保留最后一次员工所在的部门\n" +
				" Delete #Temp1 Where ID In( " +
				" \n" +
				" Select A.ID From #Temp1 A Left Join #Temp1 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate " +
				" \n" +
				" Where B.ID is Not Null\n" +
				" )" +
				" \n" +
				" --当同一天有两条部门变动记录时以ID编号为准，保留后增加的部门变动纪录\n" +
				" Delete #Temp1 Where ID In( " +
				" \n" +
				" Select A.ID From #Temp1 A Left Join #Temp1 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate And A.ID<B.ID\n" +
				" Where B.ID is Not Null\n" +
				" )   \n" +
				" --Temp2 保存员工最后的岗位\n" +
				" --删除没有新岗位定义的数据\n" +
				" Delete #Temp2 Where NewPost is Null\n" +
				" --删除历史的岗位变动纪录保留最后一次员工所处的岗位\n" +
				" Delete #Temp2 Where ID In( " +
				" \n" +
				" Select A.ID From #Temp2 A Left Join #Temp2 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate\n" +
				" Where B.ID is Not Null\n" +
				" )   \n" +
				" --删除历史的岗位变动纪录，当同一天发生两次变动时，检查发生次序，以生成的ID编号大小为准 " +
				" \n" +
				" Delete #Temp2 Where ID In( " +
				" \n" +
				" Select A.ID From #Temp2 A Left Join #Temp2 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate  And A.ID<B.ID " +
				" \n" +
				" Where B.ID is Not Null\n" +
				" ) " +
				" \n\n" +
				" Select DISTINCT A.UserID, A.NewDep,B.NewPost into #Temp3 from #Temp1 A Left Join #Temp2 B on A.UserID=B.UserID   " +
				" \n" +
				" \n" +
				" --Select * from #Temp3 Where NewDep =1101 " +
				" \n" +
				" Select NewDep As DepartmentID,NewPost As PostID,Count(*) As PeopleNumber into #Temp4 from #Temp3 Group by NewDep,NewPost Order by NewDep  " +
				" \n" +
				" \n" +
				" Update #Temp4 Set PostID='P'+Convert(varchar(10),PostID)+'月末'" +
				" \n" +
				" \n" +
				" Declare @Date0 DateTime  " +
				" \n" +
				" set @Date0=Convert(DateTime,Convert(varchar(4),@Year)+'-'+Convert(varchar(2),@Month)+'-01')  " +
				" \n" +
				" --至本期未员工人数 \n" +
				" --Delete #Temp1 \n" +
				" \n" +
				" Select * Into #TempUp1 from Hr_ChangeDetail \n" +
				" Where ForceDate<@Date0 And " +
				" \n" +
				" (TypeID in (1,5) Or (TypeID in (3) And (NewDep Is Not Null OR NewPost Is Not Null)))\n" +
				" \n " +
				" Delete #TempUp1 Where UserID In(  " +
				" \n" +
				" Select A.UserID From Hr_ChangeDetail A  " +
				" \n" +
				" Left Join Hr_ChangeDetail B On A.UserID=B.UserID And B.TypeID=5 And B.ForceDate<@Date0 " +
				" \n" +
				" Where A.ForceDate<@Date0 And A.TypeID=4 And B.ID Is Null\n" +
				" )\n" +
				" --删除定义时间内有离职且没有复职的员工记录 " +
				" \n " +
				" \n --重启一表保存员工最后岗位 " +
				" \n" +
				" Select * Into #TempUp2 from #TempUp1 " +
				" \n" +
				" --Temp1 保存员工最后部门\n" +
				" --删除没有部门变动的数据\n" +
				" Delete #TempUp1 Where NewDep is Null\n" +
				" --删除历史的部门变动纪录保留最后一次员工所在的部门\n" +
				" Delete #TempUp1 Where ID In( " +
				" \n" +
				" Select A.ID From #TempUp1 A Left Join #TempUp1 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate " +
				" \n" +
				" Where B.ID is Not Null\n" +
				" )" +
				" \n" +
				" --当同一天有两条部门变动记录时以ID编号为准，保留后增加的部门变动纪录\n" +
				" Delete #TempUp1 Where ID In( " +
				" \n" +
				" Select A.ID From #TempUp1 A Left Join #TempUp1 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate And A.ID<B.ID\n" +
				" Where B.ID is Not Null\n" +
				" )   \n" +
				" --Temp2 保存员工最后的岗位\n" +
				" --删除没有新岗位定义的数据\n" +
				" Delete #TempUp2 Where NewPost is Null\n" +
				" --删除历史的岗位变动纪录保留最后一次员工所处的岗位\n" +
				" Delete #TempUp2 Where ID In( " +
				" \n" +
				"  Select A.ID From #TempUp2 A Left Join #TempUp2 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate\n" +
				"  Where B.ID is Not Null\n" +
				" )   \n" +
				" --删除历史的岗位变动纪录，当同一天发生两次变动时，检查发生次序，以生成的ID编号大小为准 " +
				" \n" +
				" Delete #TempUp2 Where ID In( " +
				" \n" +
				"  Select A.ID From #TempUp2 A Left Join #TempUp2 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate  And A.ID<B.ID " +
				" \n" +
				"  Where B.ID is Not Null\n" +
				" )" +
				" \n " +
				" Select DISTINCT A.UserID, A.NewDep,B.NewPost into #TempUp3 from #TempUp1 A Left Join #TempUp2 B on A.UserID=B.UserID   " +
				" \n" +
				" \n" +
				" --存入月初人数 " +
				" \n" +
				" Insert Into #Temp4   " +
				" \n" +
				" Select NewDep As DepartmentID,'P'+Convert(varchar(10),NewPost)+'月初' As PostID,Count(*) As PeopleNumber From #TempUp3 Group by NewDep,NewPost  " +
				" \n" +
				" \n insert into #Temp4 " +
				" \n" +
				" Select DepartmentID,'P'+Convert(varchar(10),PostID)+'定员',PeopleNumber From System_DepartmentPost  " +
				" \n" +
				" \n" +
				" \n" +
				" \n" +

				/*--部门岗位调动 出*/
				" --部门岗位调动 出" +
				" \n" +
				" Select * Into #TempOut1 from Hr_ChangeDetail Where Year(ForceDate)=@Year And Month(ForceDate)=@Month And ((TypeID In (3) And (NewDep is Not Null Or NewPost Is Not Null)) Or TypeID In (4)) " +
				" \n" +
				" \n" +
				" Select UserID,NowDep As DepartmentID,NowPost As PostID Into #TempOut2 From #TempOut1 Where NowDep is Not Null And NowPost is Not Null " +
				" \n" +
				" \n" +
				" Insert Into #Temp4  " +
				" \n" +
				" Select DepartmentID,'P'+Convert(varchar(10),PostID)+'出',Count(*) As PeopleNumber From #TempOut2 Group by DepartmentID,PostID " +
				" \n" +
				" \n" +
				" \n" +
				" \n" +
				/*--部门岗位调动 入*/
				" --部门岗位调动 进 " +
				" \n" +
				" Select * Into #TempIn1 from Hr_ChangeDetail Where TypeID In (1,2,3,5) And Year(ForceDate)=@Year And Month(ForceDate)=@Month And (NewDep is Not Null Or NewPost Is Not Null) " +
				" \n" +
				" \n" +
				" Select UserID,NewDep As DepartmentID,NewPost As PostID Into #TempIn2 From #TempIn1 Where NewDep is Not Null And NewPost is Not Null " +
				" \n" +
				" \n" +
				" Insert Into #TempIn2 " +
				" \n" +
				" Select UserID,NowDep,NewPost From #TempIn1 Where NewDep is Null And NewPost Is Not Null " +
				" \n" +
				" \n" +
				" Insert Into #TempIn2 " +
				" \n" +
				" Select UserID,NewDep,NowPost From #TempIn1 Where NewDep is Not Null And NewPost Is Null " +
				" \n" +
				" \n" +
				" Insert Into #Temp4 " +
				" \n" +
				" Select DepartmentID,'P'+Convert(varchar(10),PostID)+'进',Count(*) As PeopleNumber From #TempIn2 Group by DepartmentID,PostID " +
				" \n" +
				" \n" +

				" \n" +
				" \n" +				
				" declare @sql varchar(8000) \n" +
				" select @sql='' \n" +
				" \n" +
				" select @sql=@sql+',sum(case PostID when '''+PostID+''' then PeopleNumber else 0 end) as '+PostID " +
				" \n" +
				" from #Temp4 Where PostID Is Not Null " +
				" \n" +
				" group by PostID " +
				" \n" +
				" declare @sqlexe varchar(8000)    " +
				" \n" +
				" Select @sqlexe='Select A.*,B.* From System_Department A " +
				" \n" +
				"	left Join ( select DepartmentID '+@sql+' from #Temp4 group by DepartmentID ) B On A.DepartmentID=B.DepartmentID " +
				" \n" +
				"	Where Exists(Select 1 From System_UserDepartmentRight R Where R.UserID='+@UserID+' And R.DepartmentID=A.DepartmentID) \n"+
				" Order By A.OrderStr \n"+
				"'" +
				" \n" +
				" exec(@sqlexe) " +
				" \n" +
				" " +
				" \n" +
				" --Select * from #Temp5 " +
				" \n" +
				" Drop Table #Temp1 " +
				" \n" +
				" Drop Table #Temp2 " +
				" \n" +
				" Drop Table #Temp3 " +
				" \n" +
				" Drop Table #Temp4 " +
				" \n" +
				" " +
				" \n" +
				" Drop Table #TempUp1 " +
				" \n" +
				" Drop Table #TempUp2 " +
				" \n" +
				" Drop Table #TempUp3 " +
				" \n" +
				" " +
				" \n" +
				" " +			
				" \n" +
				" Drop Table #TempIn1 " +
				" \n" +
				" Drop Table #TempIn2 " +
				" \n" +
				" " +
				" \n" +			
				" Drop Table #TempOut1 " +
				" \n" +
				" Drop Table #TempOut2 " +
				" \n" +
				" " +
				" " +
				" \n" +
				" ";
			
			DataTable dataTableResult=new DataTable();
			// Within the batch, the same steps run again with @Date0, the first day of the chosen
			// month, to get start-of-month counts, and the quotas are added. Out moves count
			// NowDep/NowPost of TypeID 3 or 4 changes. In moves count NewDep/NewPost of TypeID 1,
			// 2, 3 or 5 changes, using the current value for whichever of the two is null. Each
			// PostID becomes 'P' + post + a suffix for its kind of count, and each distinct label
			// becomes one summed column. A null post gives a null label, which is skipped. The
			// built column list must fit in varchar(8000).
			DataSource.Query(SQLstr,null,dataTableResult);
			return dataTableResult;
		}

		/// <summary>
		/// Builds the same end-of-month count and quota pivot as DepartmentPostReportA, without
		/// start-of-month or move columns. The department scope comes from the session list instead
		/// of System_UserDepartmentRight.
		/// </summary>
		public DataTable DepartmentPostReport(string Year,string Month)
		{
			// Stays empty when the session has no ManageDepartmentsID, and then the IN filter is
			// left out, keeping every department in scope.
			string ManageDepartmentsID="";
			if(HttpContext.Current.Session["ManageDepartmentsID"]!=null)
			{
				ManageDepartmentsID= HttpContext.Current.Session["ManageDepartmentsID"].ToString();
			}
			// ManageDepartmentsID is spliced into an IN list inside dynamic SQL, with single
			// quotes doubled because the text lands inside a quoted literal. The While loop walks
			// from the deepest Layer found down to 1 and adds the FatherDepartmentID of each
			// listed department at that layer. A parent added on one pass is expanded again on a
			// later pass when its own Layer is lower. If no department matches, Max gives null,
			// the While test fails and the loop is skipped. #PowerDepartment removes duplicates by
			// grouping.
			string SQLstr="" +
				" \n" +
				"create table #PowerDepartmentTemp( \n" +
				" DepartmentID varchar(100) \n" +
				" ) \n" +
				" Declare @ExecSql varchar(8000) \n" +
				" set @ExecSql='Insert into #PowerDepartmentTemp select DepartmentID from System_Department Where 1=1 ' \n" +
				" \n"+
				(ManageDepartmentsID!=null && ! ManageDepartmentsID.Equals("") ? " \tSet @ExecSql=@ExecSql+'And DepartmentID in ("+ManageDepartmentsID.Replace("'","''")+ ")' \n" : "")+
				" \n Exec(@ExecSql) \n" +
				" Declare @MaxLayer int \n" +
				" Select @MaxLayer=Max(Layer) From #PowerDepartmentTemp A Left Join System_Department B On A.DepartmentID=B.DepartmentID \n" +
				" While (@MaxLayer>0) \n" +
				" Begin \n" +
				" Insert Into #PowerDepartmentTemp Select FatherDepartmentID From #PowerDepartmentTemp A \n" +
				" \tLeft Join System_Department B On A.DepartmentID=B.DepartmentID \n" +
				" \tWhere Layer=@MaxLayer And FatherDepartmentID is Not Null And LTRIM(FatherDepartmentID)<>'' \n" +
				" set @MaxLayer=@MaxLayer-1 \n" +
				" End \n" +
				" create table #PowerDepartment( \n" +
				" DepartmentID varchar(100) \n" +
				" ) \n" +
				" \n" +
				" Insert Into #PowerDepartment Select DepartmentID from #PowerDepartmentTemp Group By DepartmentID \n" +
				" \n" +
				" \n" +
				" \n" +
				" \n" +
				" DECLARE @Year int,@Month int,@Date1 DateTime \n" +
				"  set @Year="+Convert.ToInt32(Year) +
				" \n" +
				"  set @Month="+Convert.ToInt32(Month) +
				" \n" +
				" \n" +
				"  DECLARE @NextYear int,@NextMonth int \n" +
				"  IF(@Month=12) \n" +
				"  Begin \n" +
				"  \tset @NextMonth=1 \n" +
				"  \tset @NextYear=@Year+1 \n" +
				"  End \n" +
				"  Else \n" +
				"  Begin \n" +
				"  \tset @NextMonth=@Month+1 \n" +
				"  \tset @NextYear=@Year \n" +
				"  End \n" +
				" \n" +
				"  set @Date1=Convert(DateTime,Convert(varchar(4),@NextYear)+'-'+Convert(varchar(2),@NextMonth)+'-01') \n" +
				" \n" +
				"  --至本期未员工人数 \n" +
				"  select * Into #Temp1 from Hr_ChangeDetail \n" +
				" Where ForceDate<@Date1 And \n" +
				"  (TypeID in (1,5) Or (TypeID in (3) And (NewDep Is Not Null OR NewPost Is Not Null))) \n" +
				" \n" +
				"  Delete #Temp1 Where UserID In( \n" +
				"  Select A.UserID From Hr_ChangeDetail A \n" +
				"  Left Join Hr_ChangeDetail B On A.UserID=B.UserID And B.TypeID=5 And B.ForceDate<@Date1 \n" +
				"  Where A.ForceDate<@Date1 And A.TypeID=4 And B.ID Is Null \n" +
				"  ) \n" +
				"  --删除定义时间内有离职且没有复职的员工记录 \n" +
				" \n" +
				"--重启一表保存员工最后岗位 \n" +
				"  Select * Into #Temp2 from  #Temp1 \n" +
				"--Temp1 保存员工最后部门 \n" +
				"--删除没有部门变动的数据 \n" +
				"  Delete #Temp1 Where NewDep is Null \n" +
				"--删除历史的部门变动纪录保留最后一次员工所在的部门 \n" +
				"Delete #Temp1 Where ID In( \n" +
				"Select A.ID From #Temp1 A Left Join #Temp1 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate \n" +
				"Where B.ID is Not Null \n" +
				") \n" +
				"--当同一天有两条部门变动记录时以ID编号为准，保留后增加的部门变动纪录 \n" +
				"Delete #Temp1 Where ID In( \n" +
				"Select A.ID From #Temp1 A Left Join #Temp1 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate And A.ID<B.ID \n" +
				"Where B.ID is Not Null \n" +
				") \n" +
				"--Temp2 保存员工最后的岗位 \n" +
				"--删除没有新岗位定义的数据 \n" +
				"  Delete #Temp2 Where NewPost is Null \n" +
				"--删除历史的岗位变动纪录保留最后一次员工所处的岗位 \n" +
				"  Delete #Temp2 Where ID In( \n" +
				"  Select A.ID From #Temp2 A Left Join #Temp2 B On A.UserID=B.UserID And A.ForceDate<B.ForceDate \n" +
				"  Where B.ID is Not Null \n" +
				"  ) \n" +
				"--删除历史的岗位变动纪录，当同一天发生两次变动时，检查发生次序，以生成的ID编号大小为准 \n" +
				"  Delete #Temp2 Where ID In( \n" +
				"  Select A.ID From #Temp2 A Left Join #Temp2 B On A.UserID=B.UserID And A.ForceDate=B.ForceDate   And A.ID<B.ID \n" +
				"  Where B.ID is Not Null \n" +
				"  ) \n" +
				"\t \n" +
				" Select DISTINCT A.UserID, A.NewDep,B.NewPost into #Temp3 from #Temp1 A Left Join #Temp2 B on A.UserID=B.UserID \n" +
				" \n" +
				" --Select * from #Temp3  Where NewDep =1101 \n" +
				" Select NewDep As DepartmentID,NewPost As PostID,Count(*) As PeopleNumber into #Temp4 from #Temp3 Group by NewDep,NewPost Order by NewDep \n" +
				" \n" +
				" Update #Temp4 Set PostID='P'+Convert(varchar(10),PostID)+'实际' \n" +
				" insert into #Temp4 \n" +
				" Select DepartmentID,'P'+Convert(varchar(10),PostID)+'定员',PeopleNumber From  System_DepartmentPost \n" +
				" \n" +
				" \n" +
				" declare @sql varchar(8000) \n" +
				" select @sql='' \n" +
				" select @sql=@sql+',sum(case PostID when '''+PostID+''' then PeopleNumber else 0 end) as '+PostID \n" +
				" from #Temp4 Where PostID Is Not Null \n" +
				" group by PostID \n" +
				" declare @sqlexe varchar(8000) \n" +
				" set @sqlexe='Select C.*,B.* From  #PowerDepartment A left Join ( select DepartmentID '+@sql+' from #Temp4 group by DepartmentID ) B On A.DepartmentID=B.DepartmentID ' \n" +
				" set @sqlexe=@sqlexe+' Left Join System_Department C on A.DepartmentID=C.DepartmentID ' \n" +
				" exec(@sqlexe) \n" +
				" \n" +
				" --Select * from #Temp5 \n" +
				" Drop Table #Temp1 \n" +
				" Drop Table #Temp2 \n" +
				" Drop Table #Temp3 \n" +
				" Drop Table #Temp4 \n" +
				" Drop Table #PowerDepartmentTemp \n" +
				" Drop table #PowerDepartment \n" +
				" --Drop Table #Temp5 \n" +
				" ";
			DataTable dataTableResult=new DataTable();
			// Returns one row per department in scope: #PowerDepartment left-joined to the pivot
			// and to System_Department. The batch has no ORDER BY, so row order is not fixed.
			// Users whose changes never set a department are missing from the actual counts,
			// because #Temp1 drives #Temp3.
			DataSource.Query(SQLstr,null,dataTableResult);
			return dataTableResult;
		}

		/// <summary>
		/// 按部门查询年龄
		/// </summary>
		public DataTable JoinAge(System.Collections.Hashtable ht,string UserID)
		{
			DataTable dt=new DataTable();
			try
			{
				// Converts the filters with Hashtable2Pl, adds the caller's UserID as BigInt
				// @UserID and lets the procedure fill dt.
				ParameterList pl = PublicFunction.Hashtable2Pl( ht );
				pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
				DataSource.RunProc("HumanResource_Report_JoinAge",pl,dt);
				// Runs only after RunProc returns. If RunProc throws, this is skipped and the
				// exception leaves through the catch.
				pl.clareParameters();
				return dt;
			}
			catch
			{
				// The bare throw rethrows with the original stack trace, so this try/catch does
				// not change which exceptions callers see.
				throw;
			}
		}

		/// <summary>
		/// 入职按职位统计表
		/// </summary>
		public DataTable JoinPostNumberSum(System.Collections.Hashtable ht)
		{
			DataTable dt=new DataTable();
			try
			{
				ParameterList pl = PublicFunction.Hashtable2Pl( ht );
				// Takes @UserID from the session, not an argument. ToString on a missing session
				// entry throws NullReferenceException before the procedure runs, unlike
				// DepartmentPostReportA, which falls back to '-1'.
				pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,HttpContext.Current.Session["UserID"].ToString());
				// The square brackets are T-SQL identifier quoting and name the same procedure as
				// the name without them.
				DataSource.RunProc("[HumanResource_Report_JoinTotalForPost]",pl,dt);
				pl.clareParameters();
				return dt;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// 部门岗人员统计表－按部门汇总
		/// </summary>
		public DataSet DepartmentPostTotal(System.Collections.Hashtable ht,string UserID)
		{
			DataSet ds=new DataSet();
			try
			{
				ParameterList pl = PublicFunction.Hashtable2Pl( ht );
				pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
				// Fills a DataSet rather than a single table, unlike the neighbouring report
				// methods.
				DataSource.RunProc("[HumanResource_Report_DepartmentPostTotal]",pl,ds);			
				pl.clareParameters();
				return ds;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// 离职按职位统计表
		/// </summary>
		public DataTable FirePostNumberSum(System.Collections.Hashtable ht)
		{
			DataTable dt=new DataTable();
			try
			{
				ParameterList pl = PublicFunction.Hashtable2Pl( ht );
				// As in JoinPostNumberSum, a missing session UserID throws here.
				pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,HttpContext.Current.Session["UserID"].ToString());
				DataSource.RunProc("[HumanResource_Report_FireTotalForPost]",pl,dt);			
				pl.clareParameters();
				return dt;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Like ReBuildUserInfo, this uses SystemUsers.UserID, so the result follows the signed-in
		/// user and not an argument. The procedure's output comes back as a DataSet.
		/// </summary>
		public DataSet FixedPersonsReport(System.Collections.Hashtable ht)
		{
			ParameterList pl = PublicFunction.Hashtable2Pl( ht );
			pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,SystemUsers.UserID);
			DataSet ds=new DataSet();
			DataSource.RunProc("HumanResource_Report_FixedPersons",pl,ds);
			return ds;
		}
	}
}
