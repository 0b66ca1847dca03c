/*
 * Builds T-SQL for HR reports on insurance periods, certificates, leavers and headcount, runs it
 * through DataSource and returns each result as a DataTable. Most methods start from a fixed
 * SELECT and append an " and ..." clause for each filter that is set. Free text goes through
 * EscapeSqlText and id lists through SanitizeIdList before being pasted in. Several reports send
 * one multi-statement batch that loops over months 1 to 12, fills a #temp table and selects it
 * back. Methods that read HttpContext.Current.Session need a live web request, and some limit rows
 * to departments granted to a user id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Text;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
namespace ReportManagerLib
{
    public partial class HrReport: COSystemLib.BusinessBase
	{
		/// <summary>
		/// Self-joins hr_insurance so that each A row (type 2, InsuranceInfo 1) pairs with every
		/// later row B of the same user with InsuranceInfo other than 1. A.EndDate is shown as
		/// BeginDate and B.enddate as EndDate, and Remark comes from B when a pair exists,
		/// otherwise from A. An A row with two later B rows therefore appears twice.
		/// </summary>
		public DataTable getPublicCash(string departmentId, string post, string business, string BeginDate, string EndDate, string UserName, string State, string isDifficulty,string UserID)
		{
			string sqlstr= @"Select A.UserId,a.Money,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate,y.UserName,z.AncestorName DepartmentName,y.PostTitle,y.PublicCatsh, 
 Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark 
from hr_insurance A Left Join hr_insurance B on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=2 And A.EndDate<B.EndDate And  B.InsuranceInfo Not In (1) 
left join system_users y on A.userId=y.userId 
left join system_department z on y.departmentId = z.departmentId 
Where A.insuranceType='2' And A.insuranceInfo in (1) 
";
			// Both date filters test A.EndDate, the value shown in the BeginDate column, not the
			// paired B date.
			if((BeginDate!=null)&&(BeginDate!=""))
			{
				sqlstr=sqlstr+" and  A.EndDate>='"+EscapeSqlText(BeginDate)+"' \n";
			}
			if((EndDate!=null)&&(EndDate!=""))
			{
				sqlstr=sqlstr+" and (A.EndDate<='"+EscapeSqlText(EndDate)+"') \n";
			}
			// "0" or "" means no department filter. departmentId must not be null, because Equals
			// is called on it.
			if(!departmentId.Equals("0")&&!departmentId.Equals(""))
			{
				// A comma after the first character selects exact ids with IN. A single id instead
				// matches a department when "|id|" occurs in its AncestorID followed by its own
				// DepartmentID and "|", so the department itself and any department carrying that
				// segment in AncestorID are included.
				if(departmentId.IndexOf(",")>0)
				{     
					sqlstr=sqlstr+" and z.DepartmentID IN ("+SanitizeIdList(departmentId)+" )  \n";
				}
				else
				{
					sqlstr=sqlstr+" and z.AncestorID+Convert(varchar(20),z.DepartmentID)+'|' Like '%|"+departmentId.Replace("'","")+"|%' \n";
				}
			}
			if((post!=null)&&(!post.Equals("0")&&!post.Equals("")))
			{
                sqlstr = sqlstr + " and y.post in (" + SanitizeIdList(post) + " )\n";
			}
			if(UserName!=null&&!UserName.Equals(""))
			{
				sqlstr=sqlstr+" and y.UserName like ('%"+EscapeSqlText(UserName)+"%') \n";
			}
			// Empty or "0" adds no business filter.
			if((business!=null)&&(!business.Equals("")))
			{
				if(!business.Equals("0"))
				{
					sqlstr=sqlstr+" and y.business in ("+SanitizeIdList(business)+" )\n";
				}
			}
			if(isDifficulty!=null && !isDifficulty.Equals(""))
				sqlstr=sqlstr+" and y.IsDifficulty In ("+SanitizeIdList(isDifficulty)+") \n";
			// "0" keeps only rows paired with a later record, "1" keeps only unpaired ones, and
			// "0,1" or any other value adds no clause.
			if(State!=null)
			{
				switch(State)
				{
					case "0":          
						sqlstr=sqlstr+" and B.ID Is Not Null \n";
						break;
					case "1":
						sqlstr=sqlstr+" and B.ID Is Null \n";
						break;
					case "0,1":
						break;
				}
			}
			// A non-blank ManageDepartmentsID in the session narrows the result further to those
			// departments of the user.
			if(HttpContext.Current.Session["ManageDepartmentsID"]!=null&&HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length>0)
			{
				sqlstr +=" And y.departmentId IN(" + SanitizeIdList(HttpContext.Current.Session["ManageDepartmentsID"].ToString())+ ")";
			}
			sqlstr=sqlstr+" ORDER BY z.OrderStr,A.RegisterTime  \n";
			DataTable dt=new DataTable();
			DataSource.Query(sqlstr,null,dt);
			return dt;
		}
		/// <summary>
		/// Paged form of the getPublicCash join. Condition is passed to Query_Page as a ready SQL
		/// fragment, together with the fixed field list, order and isAscending 1.
		/// </summary>
		public DataTable Query(string Condition,int PageSize,int PageIndex)
		{
			string strField=" A.UserId,a.Money,convert(varchar(10),A.EndDate,120) as BeginDate,convert(varchar(10),B.enddate,120) as EndDate, \n y.UserName,z.AncestorName DepartmentName,y.PostTitle,y.PublicCatsh, \n Case when  B.ID Is Null then A.Remark when B.ID Is Not Null Then B.Remark End As Remark \n";
			// The inner join to System_UserDepartmentRight drops every row whose user's department
			// has no right row for SystemUsers.UserID. WITH(NOLOCK) reads without taking shared
			// locks.
			string strFrom=@" hr_insurance A WITH(NOLOCK) Left Join hr_insurance B WITH(NOLOCK) 
  on A.UserID=B.UserID And A.InsuranceInfo=1 and B.insuranceType=2 And A.EndDate<B.EndDate And  B.InsuranceInfo Not In (1) 
 left join system_users y WITH(NOLOCK) on A.userId=y.userId 
 left join system_department z WITH(NOLOCK) on y.departmentId = z.departmentId 
 INNER JOIN System_UserDepartmentRight DR WITH(NOLOCK) ON Y.DepartmentID=DR.DepartmentID AND  DR.UserID="+COSystemLib.Ado.SystemUsers.UserID+@" 
";
			string strOrderBy=" z.OrderStr,A.RegisterTime";
			int isAscending=1;
			DataTable dt;
			DataSource.Query_Page(strFrom,strField,strOrderBy,Condition,PageSize,PageIndex,isAscending,out dt);
			return dt;
		}
		/// <summary>
		/// Lists certificates with their type name. The isDifficulty NOT IN (3) test also drops
		/// rows with no matching user, because NOT IN on a NULL value is not true.
		/// </summary>
		public DataTable getCertificate(string departmentId,string post,string business,string begindate,string enddate,string certificateName)
		{
			string sql = @" select a.UserId,convert(varchar(10),a.transferDate,120) as TransferDate,	
 convert(varchar(10),a.validDate,120) as ValidDate,a.CertificateName,P.ParamValueName As CertificateTypeName, 
 a.CertificateNo,a.ByDep,a.Remark,b.UserName,c.DepartmentName 
 from hr_certificate a 
 left join system_users b on a.userId=b.userId 
 left join system_paramvalue p on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 
 left join system_department c on b.departmentId=c.departmentId  where b.isDifficulty not in (3)  
";
			// departmentId and post must be non-null. "0" skips the filter, and the comparison
			// uses =, so a single id is expected.
			if(!departmentId.Equals("0"))
			{
				sql = sql +" and b.departmentId ="+SanitizeIdList(departmentId)+ " \n";
			}
			if(!post.Equals("0"))
			{
				sql = sql +" and b.post ="+SanitizeIdList(post) + " \n";
			}
			if(business!=null&&!business.Equals("0"))
			{
				sql = sql +" and b.business ="+SanitizeIdList(business) + " \n";
			}
			// Dates are compared to ValidDate by whole days. begindate keeps certificates valid on
			// or after it, and enddate keeps those valid on or before it.
			if(begindate!="")
			{
				sql=sql+" and DATEDIFF (Day , '"+EscapeSqlText(begindate)+"',a.ValidDate ) >=0 \n";
			}
			if(enddate!="")
			{
				sql=sql+" and  DATEDIFF (Day , '"+EscapeSqlText(enddate)+"',a.ValidDate )<=0 \n";
			}			
			if(certificateName!="")
			{
				sql=sql+" and a.certificateName like ( '%"+EscapeSqlText(certificateName)+"%') \n";
			}
			DataTable dt = new DataTable();
			DataSource.Query(sql,null,dt);
			return dt;
		}
		/// <summary>
		/// Resolves the certificate name through System_ParamValue rows whose fatherParamTypeID
		/// equals the certificate type, and also resolves level and work type. Condition is
		/// appended raw after the WHERE, so it must begin with " and"; null adds nothing.
		/// </summary>
		public DataTable getCertificate(string Condition)
		{
			string sql = @" select a.UserId,convert(varchar(10),a.transferDate,120) as TransferDate,P2.ParamValueName CertificateLevelName,	
 convert(varchar(10),a.validDate,120) as ValidDate,sp.ParamValueName as CertificateName,P.ParamValueName As CertificateTypeName,P1.ParamValueName As WorkTypeName, 
 a.CertificateNo,a.ByDep,a.Remark,b.UserName,c.AncestorName DepartmentName 
 from hr_certificate a 
 left join system_users b on a.userId=b.userId 
 left join system_paramvalue p on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 
 left join system_paramvalue p1 on b.workType=p1.ParamValueID And P1.ParamTypeID=28 
 left join system_paramvalue p2 on a.CertificateLevel=p2.ParamValue And P2.ParamTypeID=10400538 
 left join system_department c on b.departmentId=c.departmentId  left join System_ParamValue sp on A.CertificateName = sp.ParamValueID and sp.ParamTypeId='10400537' and sp.fatherParamTypeID=A.CertificateType 
 where b.isDifficulty not in (3)  
";
			if(Condition != null)
			{
				sql += Condition;
			}
			sql +=" Order By C.OrderStr,A.UserID,A.CertificateType,A.TransferDate "; 
			DataTable dt = new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}

		/// <summary>
		/// Keeps only users whose HR_ChangeDetail row with the highest ID among those with
		/// ForceDate on or before EndDate has a TypeId other than 4. Users with no such row are
		/// dropped by the inner join. "Latest" here means highest ID, not latest ForceDate.
		/// </summary>
		public DataTable getCertificate(string Condition,string EndDate)
		{
			// The joins differ from the one-argument overload: p1 uses ParamValue, p2 uses
			// ParamValueID, and sp compares ParamValue converted to varchar. Changing one overload
			// therefore does not carry over to the other. B.CertificateName is returned as
			// EmployeeID.
			string sql = @" select a.UserId,a.reimburseAmount,convert(varchar(10),a.transferDate,120) as TransferDate,P2.ParamValueName CertificateLevelName,	
 convert(varchar(10),a.validDate,120) as ValidDate,sp.ParamValueName as CertificateName,P.ParamValueName As CertificateTypeName,P1.ParamValueName As WorkTypeName, 
 a.CertificateNo,a.ByDep,a.Remark,b.UserName,B.CertificateName as EmployeeID,c.AncestorName DepartmentName 
 from hr_certificate a WITH(NOLOCK) 
 left join system_users b WITH(NOLOCK) on a.userId=b.userId 
 left join system_paramvalue p WITH(NOLOCK) on a.CertificateType=p.ParamValueID And P.ParamTypeID=10405010 
 left join system_paramvalue p1 WITH(NOLOCK) on b.workType=p1.ParamValue And P1.ParamTypeID=28 
 left join system_paramvalue p2 WITH(NOLOCK) on a.CertificateLevel=p2.ParamValueID And P2.ParamTypeID=10400538 
 left join system_department c WITH(NOLOCK) on b.departmentId=c.departmentId  left join System_ParamValue sp WITH(NOLOCK) on A.CertificateName = convert(varchar(10),sp.ParamValue) and sp.ParamTypeId='10400537' and convert(varchar(10),sp.fatherParamTypeID)=A.CertificateType 
 Inner JOIN ( 
     SELECT HC.* FROM HR_ChangeDetail HC WITH(NOLOCK) 
     INNER JOIN ( 
        SELECT MAX(ID) ID FROM HR_ChangeDetail WITH(NOLOCK) 
        WHERE ForceDate <='"+EscapeSqlText(EndDate)+ @"' 
        GROUP BY UserId 
     )T ON HC.ID=T.ID 
     WHERE HC.TypeId <> 4 
 ) E ON A.UserID=E.UserId 
 where 1=1 
";
			if(Condition != null)
			{
				sql += Condition;
			}
			sql +=" Order By C.OrderStr,A.UserID,A.CertificateType,A.TransferDate ";
			DataTable dt = new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}

		/// <summary>
		/// For each month of year, counts typeid 4 change rows in departmentIds, with userStatus 1
		/// in the probation column and userStatus 2 in normal. Month 13 is then added holding the
		/// sums of both columns, so the result always has 13 rows.
		/// </summary>
		public DataTable getFirePsersByDep(string departmentIds,string year)
		{
			string sql;
			// Both values are cleaned once here because they are pasted into both counting queries
			// of the loop.
			year = EscapeSqlText(year);
			departmentIds = SanitizeIdList(departmentIds);
				sql=" declare @month int,@count1 int,@count2 int,@count3 int,@count4 int	\t"+
				"create table #temp(month int,probation int,normal int) "+
				"select @month=1 "+
				"while @month<=12 "+	
				"begin "+
				" select @count1 = count(*) from hr_changedetail a "+
				"left join system_users b on a.userId = b.userId "+		
				"left join system_department c on b.departmentId=c.departmentId "+
				"where a.typeid=4 and datepart(yy,a.ForceDate)='" + year + "' and datepart(mm,a.ForceDate)=@month and a.userStatus=1 and b.departmentId in ("+departmentIds+") "+
				"select @count2 = count(*) from hr_changedetail a "+
				"left join system_users b on a.userId = b.userId "+		
				"left join system_department c on b.departmentId=c.departmentId "+
				"where a.typeid=4 and datepart(yy,a.ForceDate)='" + year + "' and datepart(mm,a.ForceDate)=@month and a.userStatus=2 and b.departmentId in ("+departmentIds+") "+
				"insert into #temp values(@month,@count1,@count2) "+
				"select @month=@month+1  "+
				"end	"+
				"select @count3=sum(probation) from #temp "+
				"select @count4=sum(normal) from #temp "+
				"insert into #temp values (13,@count3,@count4) "+
				"select * from  #temp "+
				"drop table #temp  "; 
			DataTable dt = new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}
		public DataTable getDepartmentJoinReport(System.Collections.Hashtable ht)
		{

			DataTable outdt = new DataTable();
			try
			{
				ParameterList pl = PublicFunction.Hashtable2Pl(ht);
				pl.addParameter("@UserID",SqlDbType.BigInt,0,HttpContext.Current.Session["UserID"].ToString());
				DataSource.RunProc("HumanResource_Report_JoinTotalForDepartment",pl, outdt);
				pl.clareParameters();
				return outdt;
			} 
			catch
			{
				// Rethrows the same exception with its stack; nothing is handled here.
				throw;
			}
		}

		/// <summary>
		/// Same flow as getDepartmentJoinReport but runs the FireTotal procedure.
		/// </summary>
		public DataTable getDepartmentQuitReport(System.Collections.Hashtable ht)
		{

			DataTable outdt = new DataTable();
			try 
			{
				ParameterList pl = PublicFunction.Hashtable2Pl(ht);
				pl.addParameter("@UserID",SqlDbType.BigInt,0,HttpContext.Current.Session["UserID"].ToString());
				DataSource.RunProc("HumanResource_Report_FireTotalForDepartment",pl, outdt);
				pl.clareParameters();
				return outdt;
			} 
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Sums fixedPers at monthly boundaries and returns one row: (S(Feb 1) + 2×(S(Mar
		/// 1)+…+S(Dec 1)) + S(next Jan 1)) / 2 using integer division. A user counts at a boundary
		/// when workDate is before it and Isdifficulty is 1 or 2, or when Isdifficulty is 3 with
		/// children on or after it. Example: if every boundary sum is 10, the total is 10 + 200 +
		/// 10 = 220, and the result is 110.
		/// </summary>
		public DataTable getMonthAveragePers(string departmentIds,string year)
		{
			// nextYear is derived from the numeric value of year before year is escaped.
			string nextYear = PublicFuction.CNullToStr(PublicFuction.CStrToInt(year) + 1);
			year = EscapeSqlText(year);
			string sql;
			sql=" declare @month int,@count1 int,@count2 int,@count3 int,@count4 int "+
				"create table #temp(total int) "+
				"select @month=1 "+
				"select @count4=0 "+
				"while @month<=12 "+
				"begin "+
				"if @month=1 "+
				"begin "+
				"SELECT @count1=ISNULL(sum(a.fixedPers),0) FROM System_users a "+
				"left join system_department b on a.departmentId=b.departmentId "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+year+"'+'-2-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+year+"-2-1' and a.workdate<'"+year+"-2-1')) "+		
				"";
			// The department clause has to be appended inside each of the three branches, before
			// their "end", so that every SELECT is filtered. A null or empty list means all
			// departments.
			if(departmentIds!=null&&!departmentIds.Equals(""))
			{
				sql=sql+"and b.departmentId in ("+SanitizeIdList(departmentIds)+") \n";
			}		
			sql=sql+"end "+
				"else if @month=12 "+
				"begin "+
				"SELECT @count1=ISNULL(sum(a.fixedPers),0) FROM System_users a "+
				"left join system_department b on a.departmentId=b.departmentId "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+nextYear+"'+'-1-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+nextYear+"-1-1' and a.workdate<'"+nextYear+"-1-1')) "+
				"";
			if(departmentIds!=null&&!departmentIds.Equals(""))
			{
				sql=sql+"and b.departmentId in ("+SanitizeIdList(departmentIds)+") \n";
			}		
			// Middle months build the boundary from @month+1. For @month 3 the text becomes
			// year-4-1.
			sql=sql+"end "+
				"else "+
				"begin "+
				"SELECT @count1=2*(ISNULL(sum(a.fixedPers),0)) FROM System_users a "+
				"left join system_department b on a.departmentId=b.departmentId "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+year+"-'+convert(varchar(2),(@month+1))+'-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+year+"-'+convert(varchar(2),(@month+1))+'-1' and a.workdate<'"+year+"-'+convert(varchar(2),(@month+1))+'-1')) "+
				"";
			if(departmentIds!=null&&!departmentIds.Equals(""))
			{
				sql=sql+"and b.departmentId in ("+SanitizeIdList(departmentIds)+") \n";
			}		
				// The loop adds each month's @count1 into @count4, and the final /2 truncates.
				sql=sql+"end "+
				"select @count4 = @count4+@count1 "+
				"select @month=@month+1 "+
				"end "+
				"insert into #temp values(@count4/2) "+
				"select * from  #temp "+
				"drop table #temp ";
		
			DataTable dt=new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}

		/// <summary>
		/// Returns one row per month for a single post (compared with =). topPers sums fixedPers at
		/// the first of that month, and buttomPers at the first of the next month, using
		/// nextYear-1-1 for December. Plain decimal is decimal(18,0), so averagePers is rounded to
		/// a whole number; 7 and 8 give 8.
		/// </summary>
		public DataTable getEveryMonthPers(string post,string year)
		{
			string nextYear = PublicFuction.CNullToStr(PublicFuction.CStrToInt(year) + 1);
			year = EscapeSqlText(year);
			post = SanitizeIdList(post);
			string  sql;
				sql=" declare @month int,@count1 decimal,@count2 decimal "+
				"create table #temp(month int ,topPers decimal,buttomPers decimal,averagePers decimal) "+
				"select @month=1  "+
				"while @month<=12 "+
				"begin  "+
				"SELECT @count1=ISNULL(sum(a.fixedPers),0) FROM System_users a "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+year+"-'+convert(varchar(2),@month)+'-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+year+"-'+convert(varchar(2),@month)+'-1' and a.workdate<'"+year+"-'+convert(varchar(2),@month)+'-1')) "+
				"and a.post = "+post+"  "+		
				" if @month<12 "+
				"begin  "+
				"SELECT @count2=ISNULL(sum(a.fixedPers),0) FROM System_users a "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+year+"-'+convert(varchar(2),(@month+1))+'-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+year+"-'+convert(varchar(2),(@month+1))+'-1' and a.workdate<'"+year+"-'+convert(varchar(2),(@month+1))+'-1')) "+
				"and a.post = "+post+"  "+		
				"end "+
				"else  "+
				"begin  "+
				"SELECT @count2=ISNULL(sum(a.fixedPers),0) FROM System_users a "+
				"WHERE 1=1 and ((a.Isdifficulty in (1,2) and a.workDate<'"+nextYear+"-1-1' ) "+
				"or ( a.isdifficulty =3 and a.children>='"+nextYear+"-1-1' and a.workdate<'"+nextYear+"-1-1')) "+
				"and a.post = "+post+"  "+		
				"end "+
				" insert into #temp values(@month,@count1,@count2,(@count1 +@count2)/2) "+
				"select @month=@month+1 "+
				"end  "+
				"select * from  #temp "+
				"drop table #temp "+
				"";
			DataTable dt=new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}
		
		/// <summary>
		/// Counts certificates per resolved certificate name. Rows whose name does not resolve fall
		/// into one NULL group.
		/// </summary>
		public DataTable getCertTotal(string depId,string post,string business,string certificateName,string BeginDate,string EndDate,string isDifficulty)
		{
			string sql = " select sp.ParamValueName CertificateName,count(*) as UserCount from hr_certificate a "+
				"left join system_users b on a.userId=b.userId "+
				"left join system_department c on b.departmentId=c.departmentId "+
				"left join system_paramValue d on b.post=d.paramValue and d.paramTypeId=30 left join System_ParamValue sp on A.CertificateName = sp.ParamValueID and sp.ParamTypeId='10400537' and sp.fatherParamTypeID=A.CertificateType "+
				"where b.isDifficulty <> 0 ";
			// Quotes are removed first. "0" or "" gives no filter. A single id whose converted
			// value is positive selects that department and its AncestorID descendants, and a
			// comma list uses IN. A single id that does not convert to a positive number adds
			// nothing.
			depId = depId.Replace("'","");
			if(depId.Equals("0") || depId.Equals(""))
			{
			}
			else if(depId.IndexOf(",")<1 && PublicFuction.CNullToInt64(depId)>0)
			{
				sql +=" and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|"+PublicFuction.CNullToInt64(depId)+"|%' And b.DepartmentID=dd.DepartmentID) ";
			}
			else if(depId.IndexOf(",")>0)
			{
				sql=sql+" and b.departmentId IN("+ SanitizeIdList(depId) +") \n";
			}

			// post and business must be non-null; "0" or "" skips each of them.
			if(post.Equals("0") || post.Equals(""))
			{
			}
			else
			{
				sql=sql+" and b.post IN("+ SanitizeIdList(post) +") \n";				
			}
		
			if(business.Equals("0") || business.Equals(""))
			{
			}
			else
			{
				sql=sql+" and b.business  IN("+ SanitizeIdList(business) +") \n";			
			}

			if(certificateName!=null && !certificateName.Equals(""))
			{
				sql=sql+" and sp.ParamValueName like ('%"+EscapeSqlText(certificateName)+"%') \n";			
			}
			// These dates filter on the user's workDate, not on certificate dates.
			if(BeginDate!=null && !BeginDate.Equals(""))
			{
				sql=sql+" and b.workDate >= '"+EscapeSqlText(BeginDate)+"' \n";			
			}
			if(EndDate!=null && !EndDate.Equals(""))
			{
				sql=sql+" and b.workDate <= '"+EscapeSqlText(EndDate)+"' \n";			
			}
			if(isDifficulty!=null && !isDifficulty.Equals(""))
			{
				sql=sql+" and b.IsDifficulty in ("+SanitizeIdList(isDifficulty)+") \n";			
			}
			// 数据权限
			sql += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + SanitizeIdList(HttpContext.Current.Session["UserID"].ToString()) + " And b.DepartmentID=R.DepartmentID) \n";

			DataTable dt = new DataTable();
			// GROUP BY has to come after every WHERE clause, including the permission clause
			// above.
			sql += " group by sp.ParamValueName \n ";
			DataSource.Query(sql, null,dt);
			return dt;
		}

		/// <summary>
		/// Builds one Condition on alias a and reuses it three times: in the age-bucket query, in
		/// the per-business totals and in the overall headcount. This keeps all three counts over
		/// the same users. departmentId must be non-null.
		/// </summary>
		public DataTable getUserAgeTotalForBusiness(string departmentId,string workType,string UserType,string UserID,string BeginDate,string EndDate,string isDifficulty)
		{
			string Condition = " And a.isDifficulty <> 0 ";
			// Any comma, even at the first position, selects IN. Otherwise a positive single id
			// selects that department and its AncestorID descendants.
			if(departmentId.IndexOf(",") > -1)
			{
				Condition+=" and a.departmentId IN("+SanitizeIdList(departmentId)+") ";
			}
			else
			{
			    if(PublicFuction.CNullToInt64(departmentId) > 0)
			    {
				    Condition +=" and Exists(Select 1 From System_Department dd Where  dd.AncestorID+Convert(varchar(20),dd.DepartmentID)+'|' Like '%|"+PublicFuction.CNullToInt64(departmentId)+"|%' And A.DepartmentID=dd.DepartmentID) ";
			    }
			}
			if(workType != null && !workType.Equals("0") && !workType.Equals(""))
			{
				Condition+=" and a.workType IN("+SanitizeIdList(workType)+") ";
			}
			if(UserType != null && !UserType.Equals("0") && !UserType.Equals(""))
			{
                // UserType is formatted by PublicFuction.FormatIN, not by SanitizeIdList.
                Condition += " and a.UserType IN(" + PublicFuction.FormatIN(UserType) + ") ";
			}
			if(BeginDate!=null && !BeginDate.Equals(""))
			{
				Condition=Condition+" and a.workDate >= '"+EscapeSqlText(BeginDate)+"' \n";			
			}
			if(EndDate!=null && !EndDate.Equals(""))
			{
				Condition=Condition+" and a.workDate <= '"+EscapeSqlText(EndDate)+"' \n";			
			}
			if(isDifficulty!=null && !isDifficulty.Equals(""))
			{
				Condition=Condition+" and a.IsDifficulty in ("+SanitizeIdList(isDifficulty)+") \n";			
			}
			// 数据权限
			Condition += " And Exists(Select 1 From System_UserDepartmentRight R Where R.UserID=" + SanitizeIdList(UserID) + " And a.DepartmentID=R.DepartmentID) \n";
			
			// Age is whole months since Birthday divided by 12, minus 1 when adding those years to
			// Birthday lands after now. Example: 360 month boundaries crossed with the birthday
			// not yet reached this month gives 30 - 1 = 29. Buckets: ≤25→1, 26–35→2, 36–45→3,
			// 46–50→4, 51–60→5, 61–70→6, >70→7. A null Birthday leaves sequenceId NULL. The #temp
			// column named post holds the business value.
			string sql = @" create table #temp (post int,sequenceId int,usercount int,rate decimal(5,2),Age int ) 
declare @totalPers int 
insert into #temp select q.Business,q.sequenceId,q.usercount,0,q.Age from ( 
select Business,sequenceId,count(*) as usercount,Avg(Age) Age from  ( 
select b.paramValue Business,case when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=25 then 1 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>25 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=35 then 2 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>35 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=45 then 3 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>45 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=50 then 4 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>50 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=60 then 5 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>60 and ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)<=70 then 6 
when ((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)>70 then 7  
end as sequenceId ,((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end) Age 
from system_users a 
left join System_paramValue b on a.Business=b.paramValue and b.paramTypeId='10400501' 
where 1=1 "+ Condition;
			// The UNION adds one row per business with sequenceId 0, carrying that business's
			// total count and average age.
			sql = sql + @") x 
group by x.Business,x.sequenceId 
 Union  
select b.paramValue Business,0 sequenceId ,count(*) as usercount,Avg((DATEDIFF(MONTH,A.Birthday,GETDATE())/12)+case when DATEADD(YEAR, (DATEDIFF(MONTH,A.Birthday,GETDATE())/12), A.Birthday  ) >getDate() then -1 else 0 end)  Age 
from system_users a 
left join System_paramValue b on a.Business=b.paramValue and b.paramTypeId='10400501' 
where  1=1 "+Condition+" group by b.paramValue ) q order by q.Business,q.sequenceId \n"; 
			// The overall headcount uses the same Condition, so rate is each group's share of all
			// matching users.
			sql = sql + "select @totalPers=count(*) from system_users a where  1=1  \n" + Condition;
			// rate is a percentage: 5 of 20 users gives 5×0.01×100 = 5.00, then /20 = 0.25, then
			// ×100 = 25.00. When nothing matches, #temp is empty and the update touches no rows,
			// so a @totalPers of 0 is never used as a divisor.
			sql = sql + "update #temp set rate= usercount*0.01*100/@totalPers *100 \n"+
				  "select * from  #temp \n"+
				  "drop table #temp  "; 
			DataTable dt = new DataTable();
			DataSource.Query(sql, null,dt);
			return dt;
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside a '...' literal; O'Neil becomes O''Neil.
		/// Null is returned as null.
		/// </summary>
		private static string EscapeSqlText(string value)
		{
			if(value==null)
			{
				return null;
			}
			return value.Replace("'","''");
		}

		/// <summary>
		/// Keeps only digits, commas, hyphens and spaces: "3, 7;x" becomes "3, 7". Input with none
		/// of these gives "", and null returns null.
		/// </summary>
		private static string SanitizeIdList(string value)
		{
			if(value==null)
			{
				return null;
			}
			StringBuilder sb=new StringBuilder();
			foreach(char ch in value)
			{
				if((ch>='0'&&ch<='9')||ch==','||ch=='-'||ch==' ')
				{
					sb.Append(ch);
				}
			}
			return sb.ToString();
		}
    }
}
