// 替代（replacement）：厂商框架 COSystemLib.Ado 中的 SystemUsers（当前登录用户，取自会话）、
// SystemCompany（公司信息，取自 System_Company）、SystemParamValue（系统参数，取自 System_ParamValue）、
// SystemDepartment（部门，取自 System_Department），只含 ReportManagerLib 调用到的成员。
using System;
using System.Data;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class SystemUsers
    {
        public static long UserID
        {
            get { return PublicFuction.CNullToInt64(Session("UserID")); }
        }

        public static long DepartmentID
        {
            get { return PublicFuction.CNullToInt64(Session("DepartmentID")); }
        }

        /// <summary>
        /// 人员排序方式：1 按人员顺序在前
        /// </summary>
        public static int OrderByType
        {
            get { return PublicFuction.CNullToInt(Session("OrderByType")); }
        }

        private static object Session(string key)
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[key];
        }
    }

    /// <summary>
    /// 公司信息
    /// </summary>
    public class SystemCompany
    {
        public int CompanyID;
        public string CompanyName = string.Empty;
        public string Logo = string.Empty;

        public SystemCompany()
        {
            DataTable dt = new DataTable();
            DataSource.Query("select CompanyID,CompanyName,Logo from System_Company", null, dt);
            if (dt.Rows.Count > 0)
            {
                CompanyID = PublicFuction.CNullToInt(dt.Rows[0]["CompanyID"]);
                CompanyName = PublicFuction.CNullToStr(dt.Rows[0]["CompanyName"]);
                Logo = PublicFuction.CNullToStr(dt.Rows[0]["Logo"]);
            }
        }
    }

    /// <summary>
    /// 系统参数
    /// </summary>
    public class SystemParamValue
    {
        /// <summary>
        /// 参数类型 typeID、参数编号 valueID 的参数值，没有时为空
        /// </summary>
        public string getParamValue(string typeID, string valueID)
        {
            try
            {
                ParameterList pl = new ParameterList();
                pl.addParameter("@ParamTypeID", typeID);
                pl.addParameter("@ParamValueID", valueID);
                DataTable dt = new DataTable();
                DataSource.Query("select ParamValue from System_ParamValue where ParamTypeID=@ParamTypeID and ParamValueID=@ParamValueID", pl, dt);
                return dt.Rows.Count > 0 ? PublicFuction.CNullToStr(dt.Rows[0]["ParamValue"]) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// 部门
    /// </summary>
    public class SystemDepartment
    {
        /// <summary>
        /// 按部门名称模糊查询部门，Condition 为附加条件
        /// </summary>
        public DataTable queryDepartmentLike(string DepartmentName, string Condition)
        {
            string sql = "select A.* from System_Department A where 1=1 ";
            if (!string.IsNullOrEmpty(DepartmentName))
            {
                sql += " And A.DepartmentName like '%" + DepartmentName.Replace("'", "''") + "%'";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql + Condition, null, dt);
            return dt;
        }
    }
}
