/*
 * Loads report data sets from the database and returns each one as a JSON string produced by
 * PublicFunction.Data2Json. GetDataSet maps an EDataSourceType value to a loader, passing bill ID
 * "0" and merge flag "0" where the loader needs them. The bill loaders run stored procedures with
 * a typed parameter list and a fixed PrintType of 1. The user, charge item and parameter loaders
 * run plain queries. Each call fills its own new DataTable, so no state is kept between calls.
 */
using System;
using System.Data;
using COSystemLib.Base;
using COSystemLib;


namespace ReportManagerLib.ExcelReport
{
    public class ReportDataSet
    {
        /// <summary>
        /// 根据类型返回Json格式的数据集
        /// </summary>
        /// <param name="type">数据集类型</param>
        /// <returns></returns>
        public string GetDataSet(EDataSourceType type)
        {
            // Six enum values are dispatched here, and any other value returns an empty string
            // instead of JSON. GetChargeItemInfo and GetParamsInfo are not reached from this
            // method.
            if (type == EDataSourceType.UserInfo)
                return GetUserInfo();
            else if (type == EDataSourceType.BillMasterInfo)
                return GetBillMasterInfo("0");
            else if (type == EDataSourceType.BillDetailInfo)
                return GetBillDetailInfo("0", "0");
            else if (type == EDataSourceType.BillByChargeItemSum)
                return GetBillByChargeItemSum("0", "");
            else if (type == EDataSourceType.SalesBillMasterInfo)
                return GetSalesBillMasterInfo("0");
            else if (type == EDataSourceType.SalesBillDetailInfo)
                return GetSalesBillDetailInfo("0", "0");
            return "";
        }

        /// <summary>
        /// 获取用户信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetUserInfo()
        {
            // Returns every row and column of the table, with no filter or ordering.
            string sql = @"select * from 人事基本信息表 ";
            DataTable dt = new DataTable();
           
            DataSource.Query(sql, null, dt);

            return PublicFunction.Data2Json(dt);
         
        }

        /// <summary>
        /// 获取账单主信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetBillMasterInfo(string BillUserID)
        {
            DataTable dt = new DataTable();
            ParameterList para = new ParameterList();
            // Convert.ToInt64 turns a null ID into 0 and throws FormatException for text that is
            // not a whole number, before any database call. The result is sent as @RowID.
            para.addParameter("@RowID", System.Data.SqlDbType.BigInt, 0, Convert.ToInt64(BillUserID));
            para.addParameter("@PrintType", System.Data.SqlDbType.TinyInt, 0, 1);
            DataSource.RunProc("Charge_Bill_GetUsedMasterForAll", para, dt);

            return PublicFunction.Data2Json(dt);
        }

        /// <summary>
        /// 获取账单收费项明细信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetBillDetailInfo(string BillUserID, string IsMerge)
        {
            DataTable dt = new DataTable();
            ParameterList para = new ParameterList();
            // The same ID conversion rules as GetBillMasterInfo apply, but here the value goes to
            // @BillUsedID.
            para.addParameter("@BillUsedID", System.Data.SqlDbType.BigInt, 0, Convert.ToInt64(BillUserID));
            para.addParameter("@PrintType", System.Data.SqlDbType.TinyInt, 0, 1);
            string storeName;
            // The merge flag selects the procedure: "2" gives Charge_Bill_DisplayForAllMergePre,
            // "1" gives Charge_Bill_DisplayForAllMerge, and anything else, including null, gives
            // Charge_Bill_DisplayForAll. All three receive the same two parameters.
            if (IsMerge == "2")
            {
                storeName = "Charge_Bill_DisplayForAllMergePre";
            }
            else if (IsMerge == "1")
            {
                storeName = "Charge_Bill_DisplayForAllMerge";
            }
            else
            {
                storeName = "Charge_Bill_DisplayForAll";
            }
            DataSource.RunProc(storeName, para, dt);

            return PublicFunction.Data2Json(dt);
        }

        /// <summary>
        /// 获取账单按收费项、按合计信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetBillByChargeItemSum(string BillUserID, string ChargeItemlist)
        {
            DataTable dt = new DataTable();
            ParameterList para = new ParameterList();
            para.addParameter("@BillUsedID", System.Data.SqlDbType.BigInt, 0, Convert.ToInt64(BillUserID));
            // The item list is passed through unchanged as one VarChar parameter declared with
            // length 1000.
            para.addParameter("@ChargeItemlist", System.Data.SqlDbType.VarChar, 1000, ChargeItemlist);
            para.addParameter("@PrintType", System.Data.SqlDbType.TinyInt, 0, 1);
            string storeName = "Charge_Bill_DisplayForAll_ChargeItem";
            DataSource.RunProc(storeName, para, dt);

            return PublicFunction.Data2Json(dt);
        }

        /// <summary>
        /// 获取收费项信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetChargeItemInfo()
        {
            // ID is aliased to ChargeItemID, so each JSON record carries ChargeItemID and
            // ChargeItemName, in ascending ID order.
            string sql = @"select ID as ChargeItemID,ChargeItemName from Wygl_Charge_ChargeItem WITH(NOLOCK) order by ID ";
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);

            return PublicFunction.Data2Json(dt);

        }

        //<summary>
        //获取参数信息的Json格式数据集
        //</summary>
        //<returns></returns>
        public string GetParamsInfo(string ParamTypeID)
        {
            string sql = @"select ParamValue,ParamValueName from System_ParamValue WITH(NOLOCK) where ParamTypeID = @ParamTypeID order by OrderId";
            ParameterList para = new ParameterList();
            // A null type ID is sent as an empty string, so the query then matches only rows whose
            // ParamTypeID is empty.
            para.addParameter("@ParamTypeID", System.Data.SqlDbType.VarChar, 100, ParamTypeID ?? "");
            DataTable dt = new DataTable();

         
            DataSource.Query(sql, para, dt);
            return PublicFunction.Data2Json(dt);

        }

        /// <summary>
        /// 获取账单主信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetSalesBillMasterInfo(string BillUserID)
        {
            DataTable dt = new DataTable();
            ParameterList para = new ParameterList();
            // Uses the same @RowID conversion and PrintType as GetBillMasterInfo, but calls the
            // sales master procedure.
            para.addParameter("@RowID", System.Data.SqlDbType.BigInt, 0, Convert.ToInt64(BillUserID));
            para.addParameter("@PrintType", System.Data.SqlDbType.TinyInt, 0, 1);
            DataSource.RunProc("Charge_Bill_GetSalesUsedMasterForAll", para, dt);

            return PublicFunction.Data2Json(dt);
        }

        /// <summary>
        /// 获取账单收费项明细信息的Json格式数据集
        /// </summary>
        /// <returns></returns>
        public string GetSalesBillDetailInfo(string BillUserID, string IsMerge)
        {
            DataTable dt = new DataTable();
            ParameterList para = new ParameterList();
            para.addParameter("@BillUsedID", System.Data.SqlDbType.BigInt, 0, Convert.ToInt64(BillUserID));
            para.addParameter("@PrintType", System.Data.SqlDbType.TinyInt, 0, 1);
            string storeName;
            // Unlike GetBillDetailInfo, flags "2" and "1" both select
            // Charge_Bill_SalesDisplayForAllMerge. Any other flag, including null, selects
            // Charge_Bill_SalesDisplayForAll.
            if (IsMerge == "2")
            {
                storeName = "Charge_Bill_SalesDisplayForAllMerge";
            }
            else if (IsMerge == "1")
            {
                storeName = "Charge_Bill_SalesDisplayForAllMerge";
            }
            else
            {
                storeName = "Charge_Bill_SalesDisplayForAll";
            }
            DataSource.RunProc(storeName, para, dt);

            return PublicFunction.Data2Json(dt);
        }
    }
}
