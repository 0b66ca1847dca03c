/*
 * Builds and runs the payroll queries behind salary lists and summary reports over HR_Salary rows,
 * joined to users, departments, parameter values and pay relations. batch and newbatch assemble
 * one long T-SQL batch in steps: a temp table of status changes, then the main select and joins,
 * then optional filters, each added only when its argument is set, then the ordering and a final
 * drop of the temp table. The whole batch goes out in a single DataSource.Query call with a
 * ParameterList filled alongside it. The range reports turn a start and end year and month into
 * two integers through YearMonthParameters and compare SYear*100+SMonth against them. The
 * remaining reports pass a Hashtable plus the current user's id to stored procedures and return
 * what those procedures fill.
 */
using System;
using System.Data;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
/// <summary>
/// 工资
/// </summary>
namespace ReportManagerLib
{
    /// <summary>
    /// Payroll data access bound to the HR_Salary table through the base constructor. Every method
    /// builds its own SQL or procedure call and returns a new DataTable or DataSet, so no state is
    /// kept from one call to the next.
    /// </summary>
    public class Salary : BusinessBase
    {
        /// <summary>
        /// Only hands the table name to BusinessBase; nothing else is set up here.
        /// </summary>
        public Salary()
            : base("HR_Salary")
        {
        
        }


        /// <summary>
        /// Returns the root department row plus all of its descendants (departmentid,
        /// fatherdepartmentid) by walking the tree one layer at a time in SQL. For example, if the
        /// root sits at layer 2 and the deepest layer is 4, the loop runs for layers 3 and 4, and
        /// each pass adds the rows whose father is already in #temp.
        /// </summary>
        public DataTable getChild(string departmentId) {
            string sql = "declare @departmentid varchar(10),@layer int,@max_layer int\n" ;
            ParameterList pl = new ParameterList();
            // A null or "0" id skips the assignment, so @departmentid stays NULL. @layer is then
            // never set, the WHILE test NULL <= @max_layer is not true, and the seed select
            // matches nothing, so the result is an empty table rather than the whole tree.
            if (departmentId!=null && !departmentId.Equals("0"))
            {
                sql += " set @departmentid=@RootDepartmentID";
                pl.addParameter("@RootDepartmentID", departmentId);
            }

            // Each pass selects only departments exactly at the current @layer, so rows added by
            // earlier passes are never inserted again. #temp is dropped after the final select
            // inside the same batch, so the DROP has to stay after that select.
            sql += " select @layer = layer+1 from system_department where departmentid=@departmentid \n" +
                " select @max_layer = max(layer) from system_department WITH(NOLOCK) \n" +
                " select departmentid ,fatherdepartmentid into  #temp \n" +
                " from system_department WITH(NOLOCK) where departmentid=@departmentid \n" +
                " while (@layer<= @max_layer) begin \n" +
                " insert into #temp select departmentid ,fatherdepartmentid from system_department WITH(NOLOCK) \n" +
                " where fatherdepartmentid in ( select departmentid from #temp  )and layer=@layer \n" +
                " select @layer=@layer+1 end \n select * from #temp \n" +
                " drop table #temp \n";

            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 获取批量查看工资项数据
        /// </summary>
        public DataTable batch(string departmentId, string UserID, string worktype, string postType, string isDifficulty, string payType, string isPay,string year, string month, string condition,string isclose, string FinanceArea ="", string AccountID = "", Hashtable ht=null) {
            // Computes the cutoff for status changes, which is the first day of the month after
            // the requested year and month. For month "12", AddMonths rolls over to month 1 of the
            // next year, so the literal written into the SQL below is the first day of that next
            // year. This runs before any filter is checked, even when year or month is blank.
            DateTime nowdate = PublicFuction.CStrToDate(year + "-" + month + "-1");
                
            nowdate=nowdate.AddMonths(1);

            string nowmonth =nowdate.Month.ToString()  ;
            // When ht is given, every entry becomes a parameter up front. The ht-driven filters
            // further down can therefore use @SalaryMonth, @PayMonth and the rest without adding
            // them again. Their keys carry the @ prefix so that they match the SQL names.
            ParameterList pl = ht == null ? new ParameterList() : PublicFunction.Hashtable2PlNoTrans(ht);
            // #temp collects dated change records that fall before the cutoff: type 2 maps to
            // status 2, type 4 to status 3, and type 5 keeps its own userstatus. In the select
            // list, departmentName is the department's own name only at layer 1 and its parent's
            // name otherwise. paytype is 2 whenever the user has no bank code, otherwise the pay
            // relation's value with 1 as the default.
            string sql = " select * into #temp from ( \n" +
                " select userid,newdepdate as dealdate,2 as type,2 as status from hr_changedetail where typeid=2 and newdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' union \n" +
                " select userid,nowdepdate as dealdate,4 as type,3 as status from hr_changedetail where typeid=4 and nowdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' union \n" +
                " select userid,newdepdate as dealdate,5 as type,userstatus as status from hr_changedetail where typeid=5 and newdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' ) z \n" +
                " SELECT A.*,B.UserName,B.PostTitle,b.bankcode,case when c.layer=1 then C.DepartmentName else t.departmentName end as departmentName, \n" +
                " D.paramValueName as PostName,d.orderId,dbo.F_GetSplitDepartmentByType(c1.AncestorID+c1.DepartmentID,'|',2,1) NewDepartment,c1.FinanceArea,\n" +
                " case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,isNull(f.IsPay,1) as isPay,B.salaryaccountset FROM  HR_Salary A WITH(NOLOCK) \n" +
                " Left Join System_Users B WITH(NOLOCK) on A.UserId = B.UserId \n";

            // 20160629 --start 因为删除了department表里的数据，存放了多机构，worktype写的tinyint，导致查询输错，所以增加条件设置了。全页面搜索banch就可以找到了
            int login_iswork = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("1040051324", "9"));
            // The system parameter decides which department a row is reported under. A value of 0
            // joins C and C1 on the user's current department (B); any other value joins them on
            // the department stored with the salary row (A). C drives the department name, the
            // parent lookup, the ordering and the department clause further down; C1 supplies the
            // finance area and NewDepartment.
            bool is_worke = login_iswork == 0;

            if (is_worke)
            {
                sql += " Left Join System_department C WITH(NOLOCK) on B.departmentId =C.departmentId \n Left Join System_department C1 WITH(NOLOCK) on B.departmentId =C1.departmentId \n";
            }
            else
            {
                sql += " Left Join System_department C WITH(NOLOCK) on A.departmentId =C.departmentId \n Left Join System_department C1 WITH(NOLOCK) on a.departmentId =C1.departmentId \n";
            }
            // 20160629 --end

            sql +=  " Left join system_department t WITH(NOLOCK) on c.fatherdepartmentid=t.departmentId \n" +
                " Left Join System_ParamValue d WITH(NOLOCK) on B.Post =d.ParamValue and d.ParamTypeId=30 \n" + 
                " Left join system_paramvalue spv1 WITH(NOLOCK) on B.Business = spv1.paramvalue and spv1.paramtypeid = '10400501' \n" +
                " Left join system_paramvalue spv2 WITH(NOLOCK) on B.SalaryLevel = spv2.paramvalue and spv2.paramtypeid = '27' \n" + 
                " Left join HR_SalarySet e WITH(NOLOCK) on a.salaryid=e.salaryid \n" +
                " Left join HR_SalaryPayRelation f WITH(NOLOCK) on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
                " Left join ( \n" +
                "     select q.userid,isnull(w.isdifficulty,1) as isdifficulty " +
                " from system_users q WITH(NOLOCK) Left join ( \n" +
                "     select k.userid,u.status as isdifficulty from (select j.userid,max(j.dealdate) as dealdate from (select h.* from #temp h) j group by j.userid) k \n" +
                "     Left join (select l.* from #temp l  ) u on k.userid=u.userid and k.dealdate =u.dealdate \n" +
                "     union select userid,isdifficulty from system_users WITH(NOLOCK) where isdifficulty=0 ) w on q.userid=w.userid \n" +
                " ) g on a.userid=g.userid \n" + 
                " where 1=1 and b.isdifficulty in (1,2,3) \n";

            // g gives each user's status as of the cutoff. That status comes from the #temp row
            // with the latest dealdate, with an extra row of 0 for users currently marked 0, and 1
            // for users who have neither. The fixed where clause keeps only users whose current
            // isdifficulty is 1, 2 or 3, which also drops salary rows that have no matching user.
            // FinanceArea is matched as a substring of C1's finance area.
            if (!string.IsNullOrWhiteSpace(FinanceArea))
            {
                sql += " AND c1.FinanceArea LIKE '%'+@FinanceArea+'%'";
                pl.addParameter("@FinanceArea", FinanceArea);
            }

            // An AccountID of "0" adds no filter, the same as a blank one.
            if (!string.IsNullOrWhiteSpace(AccountID)&& AccountID != "0")
            {
                sql += " AND B.salaryaccountset = @AccountID";
                pl.addParameter("@AccountID", AccountID);
            }

            // Always applied: the salary row's own department (A, not the C join) must be granted
            // to the logged-in user in System_UserDepartmentRight. The session must hold UserID;
            // if it is missing, ToString on null throws before any query runs.
            sql += " And  Exists(Select 1 From System_UserDepartmentRight DR WITH(NOLOCK) Where DR.UserID=" + System.Web.HttpContext.Current.Session["UserID"] .ToString()+ " And DR.DepartmentID=A.DepartmentID ) \n";

            // departmentId may be one id or a comma list. A comma at index 0 fails the > 0 test,
            // so such a string takes the single-id branch.
            if (departmentId != null && !departmentId.Equals("0") && !departmentId.Equals(""))
            {
                pl.addParameter("@DepartmentID", departmentId);
                // Uses the same switch as the C join: the user's current department when is_worke
                // is true, the salary row's department otherwise.
                if(is_worke)//机构选择
                {
                    if (departmentId.IndexOf(",") > 0)
                    {
                        sql += " And B.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n";
                    }
                    else
                    {
                        // For a single id, this matches any department whose path
                        // AncestorID+DepartmentID+'|' contains |id|, which covers the department
                        // itself and everything below it, provided AncestorID separates ids with
                        // bars. With id 5, a path containing |5| matches, but one containing only
                        // |15| does not.
                        sql += " And Exists( Select 1 From System_Department D1 WITH(NOLOCK) Where D1.AncestorID+Convert(varchar(20),D1.DepartmentID)+'|' like '%|'+@DepartmentID+'|%' \n "+
                            " And D1.DepartmentID=B.DepartmentID"+
                            "\t) \n";
                    }
                }
                else
                {
                    if (departmentId.IndexOf(",") > 0)
                    {
                        sql += " And A.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n";
                    }
                    else
                    {
                        sql += " And Exists( Select 1 From System_Department D1 WITH(NOLOCK) Where D1.AncestorID+Convert(varchar(20),D1.DepartmentID)+'|' like '%|'+@DepartmentID+'|%' \n "+
                            " And D1.DepartmentID=A.DepartmentID"+
                            "\t) \n";
                    }
                }
                // This is added on top of the branch above: C's department, or C's father, must
                // itself be in the list. With a single id, this narrows the subtree match to the
                // department and its direct children, and deeper descendants drop out at this
                // step.
                sql += " And (C.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,','))";
                sql += " Or C.fatherDepartmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,','))) ";
            }

            // User ids follow the same rule: a comma list is split through dbo.f_splitstr, and a
            // single id uses equality. "0" and blank add no filter.
            if (UserID != null && !UserID.Equals("0") && !UserID.Equals(""))
            {
                pl.addParameter("@UserID", UserID);
                if (UserID.IndexOf(",") > 0)
                {
                    sql += " And A.UserID IN(Select F1 From dbo.f_splitstr(@UserID,',')) \n";
                }
                else
                {
                    sql += " And A.UserID =@UserID \n";
                }
            }

            // For worktype and postType, "0" means no filter; any other value is a comma list
            // tested against the user's current columns.
            if (worktype != null && !worktype.Equals("0") && !worktype.Equals(""))
            {
                sql += " And B.worktype IN(Select F1 From dbo.f_splitstr(@WorkType,',')) ";
                pl.addParameter("@WorkType", worktype);
            }
            if (postType != null && !postType.Equals("0") && !postType.Equals(""))
            {
                sql += " And B.postType  IN(Select F1 From dbo.f_splitstr(@PostType,',')) ";
                pl.addParameter("@PostType", postType);
            }
            // isDifficulty is skipped only when null or empty, so "0" is a real filter value here.
            // The test runs against g's status as of the cutoff, not the user's current flag.
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                sql += " And g.isDifficulty in (Select F1 From dbo.f_splitstr(@IsDifficulty,','))";
                pl.addParameter("@IsDifficulty", isDifficulty);
            }
            // payType is compared as a single value against the pay relation's type, with 1 as the
            // default, so rows without an HR_SalaryPayRelation match 1. The selected paytype
            // column is worked out separately and becomes 2 when the bank code is blank.
            if (payType != null && !payType.Equals("0") && !payType.Equals(""))
            {
                sql += " AND isNull(f.payType,1) = @PayType\n";
                pl.addParameter("@PayType", payType);
            }
            // As with isDifficulty, only null or empty skips this filter. Rows without a pay
            // relation count as isPay 1, which matches the selected isPay column.
            if (isPay != null && !isPay.Equals(""))
            {
                sql += " AND isNull(f.isPay,1) in(Select F1 From dbo.f_splitstr(@IsPay,',')) \n";
                pl.addParameter("@IsPay", isPay);
            }
            // Year and month filter on the stored SYear and SMonth. "0" or blank leaves that side
            // open, so a year given without a month returns every month of that year.
            if (year != null && !year.Equals("0") && !year.Equals(""))
            {
                sql += " And A.SYear = @SYear";
                pl.addParameter("@SYear", year);
            }

            // The month is bound as given. Because the comparison is against SMonth as stored, the
            // value must be written in the same form as the column, for example with or without a
            // leading zero.
            if (month != null && !month.Equals("0") && !month.Equals(""))
            {
                sql += " And A.SMonth = @SMonth";
                pl.addParameter("@SMonth", month);
            }
            //2016-05-13 增加需求的查询条件 begin

            if (ht != null)
            {
                //增加对工资年月的查询
                if (ht["@SalaryMonth"] != null && !string.IsNullOrEmpty(ht["@SalaryMonth"].ToString()))
                {
                    // A year-month of 6 or 7 characters gets '01' appended to make a full day; any
                    // other length is converted as it is. The year and month of the result are
                    // compared as varchar with SYear and SMonth. A six-character value made of
                    // four year digits and two month digits therefore becomes an eight-digit
                    // yyyyMMdd string.
                    sql += " And A.SYear=CONVERT(varchar(20),Year(Case When Len(@SalaryMonth) IN(6,7) " +
                                                "Then CONVERT(DateTime,@SalaryMonth+'01') " +
                                                "Else CONVERT(DateTime,@SalaryMonth) End)) " +
                                                " And A.SMonth=CONVERT(varchar(20),Month(Case When Len(@SalaryMonth) IN(6,7) "+
                                                "Then CONVERT(DateTime,@SalaryMonth+'01') "+
                                                "Else CONVERT(DateTime,@SalaryMonth) End)) ";                
                }
                //增加对发放月份的查询
                if (ht["@PayMonth"] != null && !string.IsNullOrEmpty(ht["@PayMonth"].ToString()))
                {
                    // Dashes are removed from the parameter, so a value entered with dashes
                    // matches a PayMonth stored without them.
                    sql += " And A.PayMonth=Replace(@PayMonth,'-','')";
                }
                //增加对工资发放次数的查询               
                if (ht["@PayCounts"] != null && !string.IsNullOrEmpty(ht["@PayCounts"].ToString()) && ht["@PayCounts"].ToString() != "0")
                {
                    // A PayCounts of "0" adds no filter. Rows with no count are treated as count
                    // 1.
                    sql += " And IsNull(A.PayCounts,1) =Convert(varchar(20),@PayCounts)";
                }
                //增加对工资结构查询
                if (ht["@SalaryID"] != null && !string.IsNullOrEmpty(ht["@SalaryID"].ToString()))
                {
                    // Salary item ids are matched through the E join on HR_SalarySet, so a row
                    // whose salaryid has no HR_SalarySet entry never matches.
                    sql += " And E.SalaryID IN(Select F1 From dbo.f_splitstr(@SalaryID,','))";
                }
                // 增加对员工业务上级的查询
                if (ht["@BusinessID"] != null && !string.IsNullOrEmpty(ht["@BusinessID"].ToString()))
                {
                    // Business, Post, UserType and the later company, level and social-security
                    // filters all test the user's current columns in System_Users, and each
                    // accepts a comma list.
                    sql += " And B.Business IN(Select F1 From dbo.f_splitstr(@BusinessID,',')) ";
                }
                if (ht["@PostID"] != null && !string.IsNullOrEmpty(ht["@PostID"].ToString()))
                {
                    sql += " And B.Post IN(Select F1 From dbo.f_splitstr(@PostID,',')) ";
                }
                //增加人员类型的查询
                if (ht["@UserType"] != null && !string.IsNullOrEmpty(ht["@UserType"].ToString()))
                {
                    sql += " And B.UserType IN(Select F1 From dbo.f_splitstr(@UserType,','))";
                }
                // 增加是否不显示为0的查询-------
                if(ht["@IsShow0"] != null && !string.IsNullOrEmpty(ht["@IsShow0"].ToString()))
                {
                    // Any non-empty @IsShow0, even "0", hides rows whose PersonMoney is null or
                    // zero.
                    sql += " And IsNull(A.PersonMoney,0)!=0";
                }
                //增加原工资账套查询
                if(ht["@OldSalaryAccountSet"] != null && !string.IsNullOrEmpty(ht["@OldSalaryAccountSet"].ToString()) && !ht["@OldSalaryAccountSet"].ToString().Equals("0"))
                {
                    // Keeps the row when some HR_CompanyAccount row CA exists for which the user's
                    // account set as of CA.OpDate equals the parameter. The latest change record
                    // at or before OpDate supplies NewSalaryAccountSet when that value is above 0.
                    // Otherwise the user's current SalaryAccountSet is used, which is also what
                    // happens when the user has no change record. CA here ranges over all
                    // company-account rows, not only A.CAID.
                    sql += " And Exists( "+
                                    "\t\t\t\t\t\tSelect 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK)"+
                                            "\t\tWHERE exists        (SELECT * FROM System_Users U1 WITH(NOLOCK)"+
                                            "        LEFT JOIN HR_SalaryAccountSetChangeDetail sa WITH(NOLOCK) ON sa.UserID = U1.UserID"+
                                            "        WHERE U1.UserID = A.UserID And"+
                                            "        CASE WHEN ISNULL(sa.NewSalaryAccountSet,0) > 0 THEN sa.NewSalaryAccountSet"+
                                            "        ELSE U1.SalaryAccountSet END = @OldSalaryAccountSet AND (sa.ID = (SELECT TOP 1 sa1.ID FROM "+
                                            "        HR_SalaryAccountSetChangeDetail sa1 WITH(NOLOCK) WHERE sa1.ActionTime <= CA.OpDate and sa1.UserID = A.UserId "+
                                            "         ORDER BY ActionTime DESC) OR sa.ID IS NULL))"+
                                            "\t\t\t)";
                }

                //20191211 增加离职员工是否在批量查看中正常显示

                if (ht["@IsShowFire"] != null && !string.IsNullOrEmpty(ht["@IsShowFire"].ToString()) && !ht["@IsShowFire"].ToString().Equals("1"))
                {

                    // Any non-empty value other than "1" hides users whose current IsDifficulty is
                    // 3; a value of "1" leaves them in the result.
                    sql += " And not Exists( "+
                                    "\t\t\t\t SELECT 1 FROM System_Users U2 WITH(NOLOCK) WHERE U2.IsDifficulty IN (3)  AND U2.UserID = A.UserID"+
                                            "\t\t\t\t)";
                }

                //20191220 发放批次不是离职发放批次的条件判断
                if (ht["@IsDestroyFireBatch"] != null && !string.IsNullOrEmpty(ht["@IsDestroyFireBatch"].ToString()) && ht["@IsDestroyFireBatch"].ToString().Equals("1"))
                {

                    // Applied only for the exact value "1": rows whose batch (A.CAID) carries the
                    // fixed remark text are removed.
                    sql += " And not Exists( "+
                                    "\t\t\t Select 1 FROM dbo.HR_CompanyAccount  CA WITH(NOLOCK)                WHERE CA.RemarkText = '离职发放批次' and CA.ID = A.CAID "+
                                            "\t\t\t)";
                }

                //增加工资关系归属单位
                if (ht["@WorkCompany"] != null && !string.IsNullOrEmpty(ht["@WorkCompany"].ToString()))
                {
                    sql += " And B.WorkCompany IN (Select F1 From dbo.f_splitstr(@WorkCompany,','))";
                }
                //增加查询条件--职级
                if (ht["@GradeLevelID"] != null && !string.IsNullOrEmpty(ht["@GradeLevelID"].ToString()))
                {
                    sql += " And B.GradeLevel IN (Select F1 From dbo.f_splitstr(@GradeLevelID,','))";
                }
                //增加查询条件--职级时间
                if (ht["@SalaryLevelID"] != null && !string.IsNullOrEmpty(ht["@SalaryLevelID"].ToString()))
                {
                    sql += " And B.SalaryLevel IN (Select F1 From dbo.f_splitstr(@SalaryLevelID,','))";
                }
                //增加查询条件--预算归属单位
                if (ht["@FinanceCompany"] != null && !string.IsNullOrEmpty(ht["@FinanceCompany"].ToString()))
                {
                    sql += " And B.FinanceCompany IN (Select F1 From dbo.f_splitstr(@FinanceCompany,','))";
                }
                //增加查询条件--成本类型
                if (ht["@CostTypes"] != null && !string.IsNullOrEmpty(ht["@CostTypes"].ToString()))
                {
                    sql += " And B.CostTypes IN (Select F1 From dbo.f_splitstr(@CostTypes,','))";
                }
                //社保--缴纳部门
                if (ht["@socialPayDepartID"] != null && !string.IsNullOrEmpty(ht["@socialPayDepartID"].ToString()))
                {
                    sql += " And B.socialPayDepartID IN (Select F1 From dbo.f_splitstr(@socialPayDepartID,','))";
                }
                //公积金--缴纳部门
                if (ht["@fundPayDepartID"] != null && !string.IsNullOrEmpty(ht["@fundPayDepartID"].ToString()))
                {
                    sql += " And B.fundPayDepartID IN (Select F1 From dbo.f_splitstr(@fundPayDepartID,','))";
                }
                //社保--法律单位
                if (ht["@LegalUnitID"] != null && !string.IsNullOrEmpty(ht["@LegalUnitID"].ToString()))
                {
                    // LegalUnitID is tested on D, the post parameter row joined with ParamTypeId
                    // 30, not on the user.
                    sql += " And D.LegalUnitID IN (Select F1 From dbo.f_splitstr(@LegalUnitID,','))";
                }
                //社保--归属机构
                if (ht["@socialDepartID"] != null && !string.IsNullOrEmpty(ht["@socialDepartID"].ToString()))
                {
                    sql += " And B.socialDepartID IN (Select F1 From dbo.f_splitstr(@socialDepartID,','))";
                }
                //公积金--归属机构
                if (ht["@fundDepartID"] != null && !string.IsNullOrEmpty(ht["@fundDepartID"].ToString()))
                {
                    sql += " And B.fundDepartID IN (Select F1 From dbo.f_splitstr(@fundDepartID,','))";
                }
                //增加工资类型筛选
                if (ht["@SalaryType"] != null && !string.IsNullOrEmpty(ht["@SalaryType"].ToString()))
                {
                    // @SalaryType is used in IN as a single parameter and is not split. It
                    // therefore matches one value of the batch's IsAnnualBonus, with null counted
                    // as 0.
                    sql += " And Exists( "+
					"\t\t\t\t\t\t\tSelect 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK)    WHERE ISNULL(CA.IsAnnualBonus,0) IN (@SalaryType) and CA.ID = A.CAID \t\t)";
                }
                if (ht["@showAccountSet"] != null && !string.IsNullOrEmpty(ht["@showAccountSet"].ToString()) && !ht["@showAccountSet"].ToString().Equals("0"))
                {
                    sql += "";
                }
            }
            //2016-05-13 增加需求的查询条件 end
            if (condition != null)
            {
                // condition is raw SQL appended as it is, after all the built filters and before
                // the ordering, so it must begin with its own connective such as And. An empty
                // string adds only a newline.
                sql += condition + "\n";
            }
            // How isclose is read depends on whether an active WF_Business row with code '1015'
            // exists. That lookup is a separate query that runs every time isclose is set.
            if (isclose != null  && !isclose.Equals("") ) {

                string sql1 = " SELECT 1 FROM WF_Business A WHERE A.BusinessCode='1015' And A.Status=1 ";
                DataTable dt1 = new DataTable();
                DataSource.Query(sql1, null, dt1);

                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    // When that row exists, only "0" (FlowStatus 0, 1 or -1, with null counted as
                    // 0) and "1" (FlowStatus 2) filter anything. Any other value adds nothing, and
                    // @IsClose is not added.
                    if (isclose == "0")
                        sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID And ISNULL(CA.FlowStatus,0) IN(0,1,-1)) ";
                    else if (isclose == "1")
                        sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID And ISNULL(CA.FlowStatus,0) IN(2)) ";
                }
                else
                {
                    // Otherwise isclose is a comma list matched against the batch's IsClose flag.
                    sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID AND CA.IsClose in(Select F1 From dbo.f_splitstr(@IsClose,','))) ";
                    pl.addParameter("@IsClose", isclose);
                }
            }
            // With OrderByType 1, users are sorted by their own OrderID right after year and
            // month; otherwise department OrderStr and the post, business and level orders come
            // first. The DROP of #temp has to stay after this final select.
            sql += (SystemUsers.OrderByType == 1?"  ORDER BY A.SYear,A.SMonth,B.OrderID,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.workDate, A.UserID ":
                "\t ORDER BY A.SYear,A.SMonth,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.OrderID,B.workDate, A.UserID ") +
                " drop table #temp \n";

            DataTable dataTable = new DataTable();
            // The temp table is created, read and dropped inside this single batch.
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// Runs the same query as batch, with two differences. It adds an optional BelongSystem
        /// filter, and its department filter always uses the salary row's department (A) whatever
        /// the system parameter says. The C and C1 joins still follow the parameter. Filters,
        /// parameter handling, the isclose lookup and the ordering otherwise behave as in batch.
        /// </summary>
        public DataTable newbatch(string BelongSystem, string departmentId, string UserID, string worktype, string postType, string isDifficulty, string payType, string isPay, string year, string month, string condition, string isclose, string FinanceArea ="", string AccountID = "", Hashtable ht=null) {
            DateTime nowdate = PublicFuction.CStrToDate(year + "-" + month + "-1");
                
            nowdate=nowdate.AddMonths(1);

            string nowmonth =nowdate.Month.ToString()  ;
            ParameterList pl = ht == null ? new ParameterList() : PublicFunction.Hashtable2PlNoTrans(ht);
            string sql = " select * into #temp from ( \n" +
                " select userid,newdepdate as dealdate,2 as type,2 as status from hr_changedetail where typeid=2 and newdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' union \n" +
                " select userid,nowdepdate as dealdate,4 as type,3 as status from hr_changedetail where typeid=4 and nowdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' union \n" +
                " select userid,newdepdate as dealdate,5 as type,userstatus as status from hr_changedetail where typeid=5 and newdepdate<'" + nowdate.Year + "-" + nowmonth + "-1' ) z \n" +
                " SELECT A.*,B.UserName,B.PostTitle,b.bankcode,case when c.layer=1 then C.DepartmentName else t.departmentName end as departmentName, \n" +
                " D.paramValueName as PostName,d.orderId,dbo.F_GetSplitDepartmentByType(c1.AncestorID+c1.DepartmentID,'|',2,1) NewDepartment,c1.FinanceArea,\n" +
                " case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,isNull(f.IsPay,1) as isPay,B.salaryaccountset FROM  HR_Salary A WITH(NOLOCK) \n" +
                " Left Join System_Users B WITH(NOLOCK) on A.UserId = B.UserId \n";

            // 20160629 --start 因为删除了department表里的数据，存放了多机构，worktype写的tinyint，导致查询输错，所以增加条件设置了。全页面搜索banch就可以找到了
            int login_iswork = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("1040051324", "9"));
            // As in batch, this switch picks the department that C and C1 join on. Here it does
            // not affect the subtree or list test below.
            bool is_worke = login_iswork == 0;

            if (is_worke)
            {
                sql += " Left Join System_department C WITH(NOLOCK) on B.departmentId =C.departmentId \n Left Join System_department C1 WITH(NOLOCK) on B.departmentId =C1.departmentId \n";
            }
            else
            {
                sql += " Left Join System_department C WITH(NOLOCK) on A.departmentId =C.departmentId \n Left Join System_department C1 WITH(NOLOCK) on a.departmentId =C1.departmentId \n";
            }
            // 20160629 --end

            sql +=  " Left join system_department t WITH(NOLOCK) on c.fatherdepartmentid=t.departmentId \n" +
                " Left Join System_ParamValue d WITH(NOLOCK) on B.Post =d.ParamValue and d.ParamTypeId=30 \n" + 
                " Left join system_paramvalue spv1 WITH(NOLOCK) on B.Business = spv1.paramvalue and spv1.paramtypeid = '10400501' \n" +
                " Left join system_paramvalue spv2 WITH(NOLOCK) on B.SalaryLevel = spv2.paramvalue and spv2.paramtypeid = '27' \n" + 
                " Left join HR_SalarySet e WITH(NOLOCK) on a.salaryid=e.salaryid \n" +
                " Left join HR_SalaryPayRelation f WITH(NOLOCK) on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
                " Left join ( \n" +
                "     select q.userid,isnull(w.isdifficulty,1) as isdifficulty " +
                " from system_users q WITH(NOLOCK) Left join ( \n" +
                "     select k.userid,u.status as isdifficulty from (select j.userid,max(j.dealdate) as dealdate from (select h.* from #temp h) j group by j.userid) k \n" +
                "     Left join (select l.* from #temp l  ) u on k.userid=u.userid and k.dealdate =u.dealdate \n" +
                "     union select userid,isdifficulty from system_users WITH(NOLOCK) where isdifficulty=0 ) w on q.userid=w.userid \n" +
                " ) g on a.userid=g.userid \n" + 
                " where 1=1 and b.isdifficulty in (1,2,3) \n";

            if (!string.IsNullOrWhiteSpace(FinanceArea))
            {
                sql += " AND c1.FinanceArea LIKE '%'+@FinanceArea+'%'";
                pl.addParameter("@FinanceArea", FinanceArea);
            }

            if (!string.IsNullOrWhiteSpace(AccountID)&& AccountID != "0")
            {
                sql += " AND B.salaryaccountset = @AccountID";
                pl.addParameter("@AccountID", AccountID);
            }

            sql += " And  Exists(Select 1 From System_UserDepartmentRight DR WITH(NOLOCK) Where DR.UserID=" + System.Web.HttpContext.Current.Session["UserID"] .ToString()+ " And DR.DepartmentID=A.DepartmentID ) \n";

            if (departmentId != null && !departmentId.Equals("0") && !departmentId.Equals(""))
            {
                pl.addParameter("@DepartmentID", departmentId);
                // Unlike batch, this step never checks is_worke: the list or subtree match always
                // runs on A.departmentId.
                if (departmentId.IndexOf(",") > 0)
                {
                    sql += " And A.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n";
                }
                else
                {
                    sql += " And Exists( Select 1 From System_Department D1 WITH(NOLOCK) Where D1.AncestorID+Convert(varchar(20),D1.DepartmentID)+'|' like '%|'+@DepartmentID+'|%' \n "+
                        " And D1.DepartmentID=A.DepartmentID"+
                        "\t) \n";
                }
                // C or its father must be in the list. When is_worke is true, C is the user's
                // current department while the test above used A's, so both departments have to
                // pass their own test.
                sql += " And (C.departmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,','))";
                sql += " Or C.fatherDepartmentId IN(Select F1 From dbo.f_splitstr(@DepartmentID,','))) ";
            }

            if (UserID != null && !UserID.Equals("0") && !UserID.Equals(""))
            {
                pl.addParameter("@UserID", UserID);
                if (UserID.IndexOf(",") > 0)
                {
                    sql += " And A.UserID IN(Select F1 From dbo.f_splitstr(@UserID,',')) \n";
                }
                else
                {
                    sql += " And A.UserID =@UserID \n";
                }
            }

            if (worktype != null && !worktype.Equals("0") && !worktype.Equals(""))
            {
                sql += " And B.worktype IN(Select F1 From dbo.f_splitstr(@WorkType,',')) ";
                pl.addParameter("@WorkType", worktype);
            }
            if (postType != null && !postType.Equals("0") && !postType.Equals(""))
            {
                sql += " And B.postType  IN(Select F1 From dbo.f_splitstr(@PostType,',')) ";
                pl.addParameter("@PostType", postType);
            }
            if (isDifficulty != null && !isDifficulty.Equals(""))
            {
                sql += " And g.isDifficulty in (Select F1 From dbo.f_splitstr(@IsDifficulty,','))";
                pl.addParameter("@IsDifficulty", isDifficulty);
            }
            if (payType != null && !payType.Equals("0") && !payType.Equals(""))
            {
                sql += " AND isNull(f.payType,1) = @PayType\n";
                pl.addParameter("@PayType", payType);
            }
            if (isPay != null && !isPay.Equals(""))
            {
                sql += " AND isNull(f.isPay,1) in(Select F1 From dbo.f_splitstr(@IsPay,',')) \n";
                pl.addParameter("@IsPay", isPay);
            }
            if (year != null && !year.Equals("0") && !year.Equals(""))
            {
                sql += " And A.SYear = @SYear";
                pl.addParameter("@SYear", year);
            }

            if (month != null && !month.Equals("0") && !month.Equals(""))
            {
                sql += " And A.SMonth = @SMonth";
                pl.addParameter("@SMonth", month);
            }
            //2016-05-13 增加需求的查询条件 begin

            if (!string.IsNullOrEmpty(BelongSystem))
            {
                // Matches BelongSystem as one whole item of a comma-separated column. For example,
                // "3" matches "3", "3,5", "1,3" and "1,3,5", but not "13" or "31,5".
                sql += " And (B.BelongSystem like '%,'+@BelongSystem or " +
                       " B.BelongSystem like @BelongSystem+',%'" +
                       " or B.BelongSystem like '%,'+@BelongSystem+',%'" +
                       " or B.BelongSystem =@BelongSystem) ";
                pl.addParameter("@BelongSystem", BelongSystem);
            }         

            if (ht != null)
            {
                //增加对工资年月的查询
                if (ht["@SalaryMonth"] != null && !string.IsNullOrEmpty(ht["@SalaryMonth"].ToString()))
                {
                    sql += " And A.SYear=CONVERT(varchar(20),Year(Case When Len(@SalaryMonth) IN(6,7) " +
                                                "Then CONVERT(DateTime,@SalaryMonth+'01') " +
                                                "Else CONVERT(DateTime,@SalaryMonth) End)) " +
                                                " And A.SMonth=CONVERT(varchar(20),Month(Case When Len(@SalaryMonth) IN(6,7) "+
                                                "Then CONVERT(DateTime,@SalaryMonth+'01') "+
                                                "Else CONVERT(DateTime,@SalaryMonth) End)) ";                
                }
                //增加对发放月份的查询
                if (ht["@PayMonth"] != null && !string.IsNullOrEmpty(ht["@PayMonth"].ToString()))
                {
                    sql += " And A.PayMonth=Replace(@PayMonth,'-','')";
                }
                //增加对工资发放次数的查询               
                if (ht["@PayCounts"] != null && !string.IsNullOrEmpty(ht["@PayCounts"].ToString()) && ht["@PayCounts"].ToString() != "0")
                {
                    sql += " And IsNull(A.PayCounts,1) =Convert(varchar(20),@PayCounts)";
                }
                //增加对工资结构查询
                if (ht["@SalaryID"] != null && !string.IsNullOrEmpty(ht["@SalaryID"].ToString()))
                {
                    sql += " And E.SalaryID IN(Select F1 From dbo.f_splitstr(@SalaryID,','))";
                }
                // 增加对员工业务上级的查询
                if (ht["@BusinessID"] != null && !string.IsNullOrEmpty(ht["@BusinessID"].ToString()))
                {
                    sql += " And B.Business IN(Select F1 From dbo.f_splitstr(@BusinessID,',')) ";
                }
                if (ht["@PostID"] != null && !string.IsNullOrEmpty(ht["@PostID"].ToString()))
                {
                    sql += " And B.Post IN(Select F1 From dbo.f_splitstr(@PostID,',')) ";
                }
                //增加人员类型的查询
                if (ht["@UserType"] != null && !string.IsNullOrEmpty(ht["@UserType"].ToString()))
                {
                    sql += " And B.UserType IN(Select F1 From dbo.f_splitstr(@UserType,','))";
                }
                // 增加是否不显示为0的查询-------
                if(ht["@IsShow0"] != null && !string.IsNullOrEmpty(ht["@IsShow0"].ToString()))
                {
                    sql += " And IsNull(A.PersonMoney,0)!=0";
                }
                //增加原工资账套查询
                if(ht["@OldSalaryAccountSet"] != null && !string.IsNullOrEmpty(ht["@OldSalaryAccountSet"].ToString()) && !ht["@OldSalaryAccountSet"].ToString().Equals("0"))
                {
                    sql += " And Exists( "+
                                    "\t\t\t\t\t\tSelect 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK)"+
                                            "\t\tWHERE exists        (SELECT * FROM System_Users U1 WITH(NOLOCK)"+
                                            "        LEFT JOIN HR_SalaryAccountSetChangeDetail sa WITH(NOLOCK) ON sa.UserID = U1.UserID"+
                                            "        WHERE U1.UserID = A.UserID And"+
                                            "        CASE WHEN ISNULL(sa.NewSalaryAccountSet,0) > 0 THEN sa.NewSalaryAccountSet"+
                                            "        ELSE U1.SalaryAccountSet END = @OldSalaryAccountSet AND (sa.ID = (SELECT TOP 1 sa1.ID FROM "+
                                            "        HR_SalaryAccountSetChangeDetail sa1 WITH(NOLOCK) WHERE sa1.ActionTime <= CA.OpDate and sa1.UserID = A.UserId "+
                                            "         ORDER BY ActionTime DESC) OR sa.ID IS NULL))"+
                                            "\t\t\t)";
                }

                //20191211 增加离职员工是否在批量查看中正常显示

                if (ht["@IsShowFire"] != null && !string.IsNullOrEmpty(ht["@IsShowFire"].ToString()) && !ht["@IsShowFire"].ToString().Equals("1"))
                {

                    sql += " And not Exists( "+
                                    "\t\t\t\t SELECT 1 FROM System_Users U2 WITH(NOLOCK) WHERE U2.IsDifficulty IN (3)  AND U2.UserID = A.UserID"+
                                            "\t\t\t\t)";
                }

                //20191220 发放批次不是离职发放批次的条件判断
                if (ht["@IsDestroyFireBatch"] != null && !string.IsNullOrEmpty(ht["@IsDestroyFireBatch"].ToString()) && ht["@IsDestroyFireBatch"].ToString().Equals("1"))
                {

                    sql += " And not Exists( "+
                                    "\t\t\t Select 1 FROM dbo.HR_CompanyAccount  CA WITH(NOLOCK)                WHERE CA.RemarkText = '离职发放批次' and CA.ID = A.CAID "+
                                            "\t\t\t)";
                }

                //增加工资关系归属单位
                if (ht["@WorkCompany"] != null && !string.IsNullOrEmpty(ht["@WorkCompany"].ToString()))
                {
                    sql += " And B.WorkCompany IN (Select F1 From dbo.f_splitstr(@WorkCompany,','))";
                }
                //增加查询条件--职级
                if (ht["@GradeLevelID"] != null && !string.IsNullOrEmpty(ht["@GradeLevelID"].ToString()))
                {
                    sql += " And B.GradeLevel IN (Select F1 From dbo.f_splitstr(@GradeLevelID,','))";
                }
                //增加查询条件--职级时间
                if (ht["@SalaryLevelID"] != null && !string.IsNullOrEmpty(ht["@SalaryLevelID"].ToString()))
                {
                    sql += " And B.SalaryLevel IN (Select F1 From dbo.f_splitstr(@SalaryLevelID,','))";
                }
                //增加查询条件--预算归属单位
                if (ht["@FinanceCompany"] != null && !string.IsNullOrEmpty(ht["@FinanceCompany"].ToString()))
                {
                    sql += " And B.FinanceCompany IN (Select F1 From dbo.f_splitstr(@FinanceCompany,','))";
                }
                //增加查询条件--成本类型
                if (ht["@CostTypes"] != null && !string.IsNullOrEmpty(ht["@CostTypes"].ToString()))
                {
                    sql += " And B.CostTypes IN (Select F1 From dbo.f_splitstr(@CostTypes,','))";
                }
                //社保--缴纳部门
                if (ht["@socialPayDepartID"] != null && !string.IsNullOrEmpty(ht["@socialPayDepartID"].ToString()))
                {
                    sql += " And B.socialPayDepartID IN (Select F1 From dbo.f_splitstr(@socialPayDepartID,','))";
                }
                //公积金--缴纳部门
                if (ht["@fundPayDepartID"] != null && !string.IsNullOrEmpty(ht["@fundPayDepartID"].ToString()))
                {
                    sql += " And B.fundPayDepartID IN (Select F1 From dbo.f_splitstr(@fundPayDepartID,','))";
                }
                //社保--法律单位
                if (ht["@LegalUnitID"] != null && !string.IsNullOrEmpty(ht["@LegalUnitID"].ToString()))
                {
                    sql += " And D.LegalUnitID IN (Select F1 From dbo.f_splitstr(@LegalUnitID,','))";
                }
                //社保--归属机构
                if (ht["@socialDepartID"] != null && !string.IsNullOrEmpty(ht["@socialDepartID"].ToString()))
                {
                    sql += " And B.socialDepartID IN (Select F1 From dbo.f_splitstr(@socialDepartID,','))";
                }
                //公积金--归属机构
                if (ht["@fundDepartID"] != null && !string.IsNullOrEmpty(ht["@fundDepartID"].ToString()))
                {
                    sql += " And B.fundDepartID IN (Select F1 From dbo.f_splitstr(@fundDepartID,','))";
                }
                //增加工资类型筛选
                if (ht["@SalaryType"] != null && !string.IsNullOrEmpty(ht["@SalaryType"].ToString()))
                {
                    sql += " And Exists( "+
					"\t\t\t\t\t\t\tSelect 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK)    WHERE ISNULL(CA.IsAnnualBonus,0) IN (@SalaryType) and CA.ID = A.CAID \t\t)";
                }
                if (ht["@showAccountSet"] != null && !string.IsNullOrEmpty(ht["@showAccountSet"].ToString()) && !ht["@showAccountSet"].ToString().Equals("0"))
                {
                    sql += "";
                }
            }
            //2016-05-13 增加需求的查询条件 end
            if (condition != null)
            {
                sql += condition + "\n";
            }
            // The same WF_Business lookup as in batch decides whether isclose is tested against
            // FlowStatus or against the IsClose list.
            if (isclose != null  && !isclose.Equals("") ) {

                string sql1 = " SELECT 1 FROM WF_Business A WHERE A.BusinessCode='1015' And A.Status=1 ";
                DataTable dt1 = new DataTable();
                DataSource.Query(sql1, null, dt1);

                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    if (isclose == "0")
                        sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID And ISNULL(CA.FlowStatus,0) IN(0,1,-1)) ";
                    else if (isclose == "1")
                        sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID And ISNULL(CA.FlowStatus,0) IN(2)) ";
                }
                else
                {
                    sql += " And Exists( SELECT 1 FROM dbo.HR_CompanyAccount CA WITH(NOLOCK) WHERE CA.ID = A.CAID AND CA.IsClose in(Select F1 From dbo.f_splitstr(@IsClose,','))) ";
                    pl.addParameter("@IsClose", isclose);
                }
            }
            sql += (SystemUsers.OrderByType == 1?"  ORDER BY A.SYear,A.SMonth,B.OrderID,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.workDate, A.UserID ":
                "\t ORDER BY A.SYear,A.SMonth,C.OrderStr,d.orderId,spv1.orderid,spv2.orderid,B.OrderID,B.workDate, A.UserID ") +
                " drop table #temp \n";

            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 查找工资项结构
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>工资项</returns>
        public DataTable findSalary(string condition) {
            // Lists salary item definitions in OrderID order. A null condition adds nothing;
            // otherwise the condition is appended verbatim after WHERE 1=1 and must start with
            // And.
            string sql = "SELECT * from HR_SalarySet WITH(NOLOCK)  WHERE 1=1 \n";
            if (condition != null) {
                sql += condition + "\n";
            }
            sql += " ORDER BY OrderID ";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 工资月份统计表
        /// </summary>
        public DataTable SalaryMonthCount(Hashtable ht)
        {
            // The hashtable entries become procedure parameters, and @UserID is added from the
            // logged-in user, so the procedure receives the caller's id. clareParameters empties
            // the list only after the procedure has filled dt. The catch only rethrows, so a
            // failure reaches the caller with its original stack trace.
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_SalaryMonthCount]", pl, dt); 
                pl.clareParameters();
                return dt;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 工资月份统计表(按人员属性)
        /// </summary>
        public DataTable SalaryMonthCountByType(Hashtable ht)
        {
            // Uses the same parameter handling as SalaryMonthCount, including the added @UserID; a
            // different procedure fills the table.
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_SalaryMonthCountByType]", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查询按月份统计的员工变动（离职、入职、调离）数
        /// </summary>
        public DataTable YearBusiness(Hashtable ht)
        {
            // The hashtable supplies the procedure's own parameters, and @UserID is added from the
            // session user before the call.
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[HR_Salary_Report_MonthBusiness]", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                throw;
            }

        }
        /// <summary>
        /// 起止年月的参数 @BeginYearMonth、@EndYearMonth：年*100+月，跨年的区间也连续
        /// </summary>
        private static ParameterList YearMonthParameters(string beginYear, string beginMonth, string endYear, string endMonth)
        {
            // Encodes each bound as year*100+month, so months stay in order across a change of
            // year. For example, month 12 of year Y gives Y*100+12, and month 1 of Y+1 gives
            // (Y+1)*100+1, which is larger. The queries compare SYear*100+SMonth against these
            // bounds with BETWEEN, so both ends are included.
            ParameterList pl = new ParameterList();
            pl.addParameter("@BeginYearMonth", SqlDbType.Int, 0, PublicFuction.CStrToInt(beginYear) * 100 + PublicFuction.CStrToInt(beginMonth));
            pl.addParameter("@EndYearMonth", SqlDbType.Int, 0, PublicFuction.CStrToInt(endYear) * 100 + PublicFuction.CStrToInt(endMonth));
            return pl;
        }

        /// <summary>
        /// 工资部门合计表
        /// </summary>
        public DataTable calDetail(string beginYear,string beginMonth,string endYear,string endMonth,string condition)
        {
            // Sums PersonMoney per department, work type and salary item over the range. D
            // supplies how many distinct users of each department and work type were paid in the
            // range: its inner group by collapses a user's many salary rows into one before
            // counting. Both the department and the count use the user's current department and
            // work type, not values stored with the salary row.
            string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
                " C.departmentId,C.departmentName,C.OrderStr,C.layer,B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
                " left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
                " left join System_ParamValue E WITH(NOLOCK)  on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
                " left join System_department C WITH(NOLOCK)  on B.departmentid=C.departmentid \n" +
                " left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
                " left join ( \n" +
                " select count(*) as userCount,g.departmentid,g.worktype from \n" +
                " (select x.userid,y.worktype,y.departmentid from Hr_salary x,system_users y \n" +
                " where x.userid=y.userid and x.SYear*100+x.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and y.worktype is not null \n" +
                " group by x.userid,y.worktype,y.departmentid ) g \n" +
                " group by g.departmentid,g.worktype \n" +
                " ) D on D.DepartmentId = C.departmentid and B.workType = D.workType \n" +
                " Where A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and B.worktype is not null \n";
            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            // condition must not be null here, because Equals on null throws. A non-empty value is
            // appended verbatim before the group by, so it narrows the rows that are summed but
            // not the user counts in D.
            if (!condition.Equals(""))
            {
                sql += condition + "\n";
            }
            // D.userCount is in the group by so it can be selected next to the sum. Each
            // department and work type matches only one D row, so it does not split any group.
            sql += " group by D.userCount,C.departmentId,C.departmentName,C.OrderStr,C.layer,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n";
            sql += " order by C.OrderStr,B.workType,F.OrderId \n";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }


        public DataTable calTotal(string beginYear, string beginMonth, string endYear, string endMonth, string condition)
        {
            // Produces the same totals as calDetail but across all departments. The sum is per
            // work type and salary item, and D counts distinct paid users per work type. condition
            // again must be non-null.
            string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
                " B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
                " left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
                " left join System_ParamValue E WITH(NOLOCK)  on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
                " left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
                " left join ( \n" +
                " select count(*) as userCount,g.worktype from \n" +
                " (select x.userid,y.worktype from Hr_salary x,system_users y \n" +
                " where x.userid=y.userid and x.SYear*100+x.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and y.worktype is not null \n" +
                " group by x.userid,y.worktype) g \n" +
                " group by g.worktype \n" +
                " ) D on B.workType = D.workType \n" +
                " Where A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and B.worktype is not null \n";
            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            if (!condition.Equals(""))
            {
                sql += condition + "\n";
            }
            sql += " group by D.userCount,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n";
            sql += " order by B.workType,F.OrderId \n";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }
        public DataTable calTempToal(string asdf, string beginYear, string beginMonth, string endYear, string endMonth, string condition)
        {
            // Works like calTotal but is limited to the departments in the comma list asdf. The
            // list applies both to the summed rows (through S, the user's department) and to the
            // user counts in D. Departments are matched exactly, so children of a listed
            // department are not included.
            string sql = " select sum(A.PersonMoney) as totalMoney,D.userCount, \n" +
                " B.WorkType,E.ParamValueName as TypeName,A.SalaryId,F.OrderId from HR_Salary A WITH(NOLOCK)  \n" +
                " left join System_users B WITH(NOLOCK)  on A.userid =B.userid \n" +
                " left join System_ParamValue E on B.workType = E.ParamValue and E.ParamTypeId =28 \n" +
                " left join system_department S on B.departmentid = S.departmentid \n" +
                " left join HR_SalarySet F WITH(NOLOCK)  on F.SalaryId =A.SalaryId \n" +
                " left join ( \n" +
                " select count(*) as userCount,g.worktype from \n" +
                " (select x.userid,y.worktype from Hr_salary x,system_users y \n" +
                " where x.userid=y.userid and x.SYear*100+x.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and y.departmentid in (Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n" +
                " and y.worktype is not null \n" +
                " group by x.userid,y.worktype) g \n" +
                " group by g.worktype \n" +
                " ) D on B.workType = D.workType \n" +
                " Where A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and s.departmentid  in (Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n" +
                " and B.worktype is not null \n";
            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            pl.addParameter("@DepartmentID", asdf);
            if (!condition.Equals(""))
            {
                sql += condition + "\n";
            }
            sql += " group by D.userCount,B.WorkType,E.ParamValueName,A.SalaryId,F.OrderId \n";
            sql += " order by B.workType,F.OrderId \n";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 工资银行发放汇总表
        /// </summary>
        /// <param name="depId">部门</param>
        /// <param name="beginYear">开始年份</param>
        /// <param name="beginMonth">开始月份</param>
        /// <param name="endYear">结束年份</param>
        /// <param name="endMonth">结束月份</param>
        /// <param name="salarys">工资结构</param>
        public DataTable getByPayType(string depId, string beginYear, string beginMonth, string endYear, string endMonth,string salarys)
        {
            // Totals one department's salary rows by payment type and salary item. paytype is 2
            // for users without a bank code, otherwise the pay relation's value with 1 as the
            // default. count(*) counts salary rows, so a user paid an item in several months
            // counts once per row. The department match is exact, so sub-departments are left out.
            string sql = " select sum(x.personmoney) as ToTalMoney,count(*) as userCount,x.paytype,x.salaryId,x.orderId from ( \n" +
                " select a.userid,d.departmentid,d.fatherdepartmentid,d.departmentName,a.personmoney,g.salaryId, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,g.orderId \n" +
                " from HR_Salary A WITH(NOLOCK)  \n" +
                " left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
                " left join system_department d WITH(NOLOCK)  on b.departmentid = d.departmentid \n" +
                " left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
                " left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
                " Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and d.departmentId = @DepartmentID \n";

            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            pl.addParameter("@DepartmentID", depId);
            // salarys must not be null. An empty string means all salary items; anything else is a
            // comma list.
            if (!salarys.Equals(""))
            {
                sql += " and g.salaryid in (Select F1 From dbo.f_splitstr(@SalaryID,',')) \n";
                pl.addParameter("@SalaryID", salarys);
            }
            
            // Because only one department passes the filter, fatherdepartmentid and departmentName
            // each hold a single value and do not split the totals.
            sql += " ) x \n" +
                " group by x.paytype,x.salaryId,x.fatherdepartmentid,x.departmentName,x.orderId \n"+
                " order by x.paytype,x.orderId \n";

            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        public DataTable getByPayTypeTempToal(string asdf, string beginYear, string beginMonth, string endYear, string endMonth, string salarys)
        {
            // Totals the departments in the comma list asdf. Grouping only by paytype, item and
            // order merges the listed departments into one total per item and payment type.
            string sql = " select sum(x.personmoney) as ToTalMoney,count(*) as userCount,x.paytype,x.salaryId,x.orderId from ( \n" +
                " select a.userid,d.departmentid,d.fatherdepartmentid,a.personmoney,g.salaryId, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,e.departmentName ,g.orderId \n" +
                " from HR_Salary A WITH(NOLOCK)  \n" +
                " left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
                " left join system_department d WITH(NOLOCK)  on b.departmentid = d.departmentid \n" +
                " left join system_department e WITH(NOLOCK)  on d.fatherdepartmentid = e.departmentid \n" +
                " left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
                " left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
                " Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n" +
                " and d.departmentid in (Select F1 From dbo.f_splitstr(@DepartmentID,',')) \n";

            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            pl.addParameter("@DepartmentID", asdf);
            if (!salarys.Equals(""))
            {
                sql += " and g.salaryid in (Select F1 From dbo.f_splitstr(@SalaryID,',')) \n";
                pl.addParameter("@SalaryID", salarys);
            }
            
            sql += " ) x \n" +
                " group by x.paytype,x.salaryId,x.orderId \n" +
                " order by x.paytype,x.orderId \n";

            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        public DataTable getByPayTypeToal(string beginYear, string beginMonth, string endYear, string endMonth, string salarys)
        {
            // Totals every department, with no department filter, but still only for users whose
            // isdifficulty is 1, 2 or 3.
            string sql = " select sum(personmoney) as ToTalMoney ,count(*) as userCount,paytype,salaryId,orderId  \n" +
                " from(select a.personmoney, case when (b.bankcode is null or b.bankcode='') then 2 else isNull(f.paytype,1) end as paytype,g.salaryId,g.orderId from HR_Salary A WITH(NOLOCK)  \n" +
                " left join system_users b WITH(NOLOCK)  on a.userid =b.userid \n" +
                " left join HR_SalaryPayRelation f WITH(NOLOCK)  on a.syear=f.syear and a.smonth = f.smonth and a.userid=f.userid \n" +
                " left join hr_salaryset g WITH(NOLOCK)  on a.salaryid=g.salaryId \n" +
                " Where b.isdifficulty in (1,2,3) and A.SYear*100+A.SMonth between @BeginYearMonth and @EndYearMonth \n";
            ParameterList pl = YearMonthParameters(beginYear, beginMonth, endYear, endMonth);
            if (!salarys.Equals(""))
            {
                sql += " and g.salaryid in (Select F1 From dbo.f_splitstr(@SalaryID,',')) \n";
                pl.addParameter("@SalaryID", salarys);
            }

            sql +=  ") temp \n";                
            sql +=" group by paytype,salaryid,orderId \n order by paytype,orderId \n";
                
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, pl, dataTable);
            return dataTable;
        }

        /// <summary>
        /// 获取部门变动统计表(按人员属性) 
        /// </summary>
        public DataTable DepartmentBusinessCount(Hashtable ht)
        {
            // The hashtable supplies the procedure's parameters, and @UserID from the logged-in
            // user is added before the call.
            DataTable dt = new DataTable();
            try
            {
                ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("HR_Salary_Report_DepartmentBusiness", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 部门人员发放统计表（数据表一（部门统计），数据表二（部门员工日常考勤统计表：员工工资考勤天数，员工福利账户月度报表））
        /// </summary>
        public DataSet UserSalaryDeptSum(Hashtable ht)
        {
            // Fills a DataSet rather than a DataTable so that the procedure can return more than
            // one result set; parameters are handled as in the other procedure-based reports.
            DataSet dt = new DataSet();
            try
            {
                ParameterList pl = COSystemLib.Base.PublicFunction.Hashtable2Pl(ht);
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                DataSource.RunProc("[Salary_UserDeptSalarySum]", pl, dt);
                pl.clareParameters();
                return dt;
            }
            catch
            {
                throw;
            }
        }


    }
}
