/*
 * Builds, on request, an XML string that describes the columns each Excel report data source
 * offers. GetDataSourceDesc is the only public entry point. It first loads the p303534021 field
 * from a system parameter, then switches on an EDataSourceType value to one private builder per
 * source. Most builders append a fixed list of <col> elements inside a <cols> root that follows a
 * UTF-8 XML declaration; each element has name and dataType attributes and a caption as its text.
 * A few builders change that list based on the shared field, a second system parameter or the
 * current company ID. Types with no builder of their own fall through to GetDesc, which reads the
 * DataSourceID of the current HTTP request and loads the column list from the
 * System_ExcelReportDataSourceDesc table.
 */
using System;
using System.Web;
using System.Text;
using COSystemLib;
using System.Data;
using COSystemLib.Base;
using COSystemLib.Ado;


namespace ReportManagerLib.ExcelReport
{
    /// <summary>
    /// Its only state is p303534021. Every GetDataSourceDesc call overwrites that field before any
    /// builder runs, so within one call the builders see the value read at the start of that same
    /// call.
    /// </summary>
    public class ReportDataSourceDesc
    {
        /// <summary>
        /// GetDataSourceDesc fills this from system parameter "303534021" through
        /// PublicFuction.CNullToInt. GetBillMasterInfoDsDesc, GetBillDetailInfoDsDesc and
        /// GetSalesBillMasterInfoDsDesc compare it with 1 to choose between two spellings of some
        /// column names. The builders are private and reached only through GetDataSourceDesc, so
        /// this initializer is always replaced before they read it.
        /// </summary>
        public int p303534021 = 0;

        /// <summary>
        /// Does no setup; the field keeps its initializer until GetDataSourceDesc is first called.
        /// </summary>
        public ReportDataSourceDesc()
        { }

        /// <summary>
        /// 获取数据源列头说明
        /// </summary>
        /// <param name="type">1->职工资料 ;2->单据信息(主表)</param>
        /// <returns>返回列头、列数据类型说明XML字符串</returns>
        public string GetDataSourceDesc(EDataSourceType type)
        {
            // A new SystemParamValue is created on each call. The parameter is read for every
            // type, including types whose builders never look at the field. The read has to come
            // before the switch because three builders depend on the value it stores.
            SystemParamValue pamV = new SystemParamValue();
            p303534021 = PublicFuction.CNullToInt(pamV.getParamValue("303534021", "1"));
            // Each listed case returns the builder's string at once, so only one builder runs per
            // call. Every builder except GetDesc always returns a complete XML document.
            switch (type)
            {
                case EDataSourceType.UserInfo:
                    return GetUserInfoDsDesc();
                case EDataSourceType.CuurOpInfo:
                    return GetCuurOpDsDesc();
                case EDataSourceType.BillMasterInfo:
                    return GetBillMasterInfoDsDesc();
                case EDataSourceType.BillDetailInfo:
                    return GetBillDetailInfoDsDesc();
                case EDataSourceType.SalesBillMasterInfo:
                    return GetSalesBillMasterInfoDsDesc();
                case EDataSourceType.SalesBillDetailInfo:
                    return GetSalesBillDetailInfoDsDesc();
                // Builds a three-column list of charge item ID, charge item name and amount.
                case EDataSourceType.BillByChargeItemSum://票据费用项目金额汇总
                    return GetBillByChargeItemSumDsDesc();
                case EDataSourceType.SalesCustomerClue://营销-客户意向单
                    return GetSalesCustomerClueDsDesc();
                case EDataSourceType.SalesCustomerClueInformedWay://营销-客户意向单-获知途径
                    return GetSalesCustomerClueInformedWayDsDesc();
                case EDataSourceType.CouponsSendInfo: //折扣劵发放表
                    return GetCouponsSendInfoDsDesc();
                case EDataSourceType.CouponsUseInfo: //折扣劵使用表
                    return GetCouponsUseInfoDsDesc();
                case EDataSourceType.DiscountApproveInfo: //折扣审批单
                    return GetDiscountApproveInfoDsDesc();
                case EDataSourceType.CouponsPersonalSettled: //个人结算
                    return GetCouponsPersonalSettledDsDesc();
                case EDataSourceType.CouponsCompanySettled: //公司结算
                    return GetCouponsCompanySettledDsDesc();
                case EDataSourceType.CouponsGroupSettled: //集团结算
                    return GetCouponsGroupSettledDsDesc();
                // This case and the next three use material-management builders.
                // GetMonthClosingInOutLeft also reads a system parameter of its own.
                case EDataSourceType.MaterialApplyBuyBill: //物料 - 请购单
                    return GetMaterialApplyBuyBillDsDesc();
                case EDataSourceType.OutStoreHouseBill: //物料 -领料单
                    return GetOutStoreHouseBillDsDesc();
                case EDataSourceType.ApplyInStoreHouseBill: //物料 -到货验收单
                    return GetApplyInStoreHouseBillDsDesc();
                case EDataSourceType.MonthClosingInOutLeft: //物料 -月结收发结存表
                    return GetMonthClosingInOutLeft();
                // The charge standard and rent cases use English column names with Chinese
                // captions, unlike the bill cases, which use Chinese names.
                case EDataSourceType.ChargeStandard: //收费标准表
                    return GetChargeStandardDsDesc();
                case EDataSourceType.RentChargeDetail: //出租/包租费用清单
                    return GetRentChargeDetailDsDesc();
                case EDataSourceType.ReceiptPaymentSummary: //出租/包租收付款计划
                    return GetReceiptPaymentSummaryDsDesc();
                case EDataSourceType.CouponsUseSummary: //折扣劵使用统计表
                    return GetCouponsUseSummaryDsDesc();
                // These three setting lists are two-column ID/value and name pairs; the
                // income-year and index-type lists even share column names.
                case EDataSourceType.ChargeItemInfo: //收费项目设置
                    return GetChargeItemInfoDsDesc();
                case EDataSourceType.ChargeInYearInfo: //收入年份设置
                    return GetChargeInYearInfoDsDesc();
                case EDataSourceType.IndexTypeInfo: //指标类别设置
                    return GetIndexTypeInfoDsDesc();
                case EDataSourceType.ChargePamentSumByBillNum: //票据费用项目收付汇总
                    return GetChargePamentSumByBillNumDsDesc();
                default:
                    // Any type not listed above is resolved through the DataSourceID of the
                    // request, so the type argument plays no further part. The result may be an
                    // empty string instead of XML.
                    return GetDesc();
            }
        }

        /// <summary>
        /// Lists ten columns in a fixed order. It is the only builder that adds width and align
        /// attributes, and the only one that declares a double type; both apply to the two amount
        /// columns for arrears of earlier years collected now and prepayments for later years. Any
        /// reader of this XML therefore has to allow for attributes beyond name and dataType.
        /// </summary>
        private string GetChargePamentSumByBillNumDsDesc()
        {
            // Every builder opens the same way: the declaration, then the <cols> root. The closing
            // </cols> has to be the last text appended, or the XML is not well formed.
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            // The caption of this first column is a single character meaning "sequence", and it is
            // declared String.
            strXML.Append("<col name=\"No\" dataType=\"String\">序</col>");
            strXML.Append("<col name=\"PrecinctName\" dataType=\"int\">小区名称</col>");
            strXML.Append("<col name=\"ResName\" dataType=\"String\">室号</col>");
            strXML.Append("<col name=\"CustomerName\" dataType=\"String\">姓名</col>");
            strXML.Append("<col name=\"BillNum\" dataType=\"String\">发票号</col>");
            // These two columns carry width="60" and align="right". No other column produced in
            // this file sets either attribute.
            strXML.Append("<col name=\"PrevYearPaid\" width=\"60\" dataType=\"double\" align=\"right\">补收以前年度欠款</col>");
            strXML.Append("<col name=\"NextYearPaid\" width=\"60\" dataType=\"double\" align=\"right\">预收以后年度款</col>");
            // The charge item, month and income columns come after the invoice number and the two
            // year-boundary amounts, in that order.
            strXML.Append("<col name=\"ChargeItemName\" dataType=\"String\">收费项目</col>");
            strXML.Append("<col name=\"MName\" dataType=\"String\">月份</col>");
            strXML.Append("<col name=\"PaidBalance\" dataType=\"String\">收入</col>");
            // Closing the root here ends the document; nothing may be appended after it.
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 折扣劵使用统计表
        /// </summary>
        /// <returns></returns>
        private string GetCouponsUseSummaryDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"CompanyID\" dataType=\"int\">公司编号</col>");
            strXML.Append("<col name=\"CompanyName\" dataType=\"String\">公司名称</col>");
            strXML.Append("<col name=\"TotalSendAmount\" dataType=\"String\">发放金额</col>");
            strXML.Append("<col name=\"TotalUseAmount\" dataType=\"String\">使用金额</col>");
            // The last three columns split usage by which company issued the coupon and which
            // company accepted it.
            strXML.Append("<col name=\"OwnerUseAmount\" dataType=\"String\">在本公司使用</col>");
            strXML.Append("<col name=\"UseOtherAmount\" dataType=\"String\">在他公司使用</col>");
            strXML.Append("<col name=\"OtherUseAmount\" dataType=\"String\">他公司发放在本公司使用</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 出租包租收付款计划
        /// </summary>
        /// <returns></returns>
        private string GetReceiptPaymentSummaryDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"LeaseID\" dataType=\"int\">出租编号</col>");
            strXML.Append("<col name=\"CharterID\" dataType=\"String\">包租编号</col>");
            strXML.Append("<col name=\"OwnerName\" dataType=\"String\">业主</col>");
            strXML.Append("<col name=\"TanantName\" dataType=\"String\">租户</col>");
            strXML.Append("<col name=\"HouseName\" dataType=\"String\">房号</col>");
            strXML.Append("<col name=\"ShouldChargeDate\" dataType=\"String\">应付日期</col>");

            // The In and Out suffixes split each pair into money collected and money paid out,
            // with the planned amount before the settled one.
            strXML.Append("<col name=\"ActualChargeSumIn\" dataType=\"String\">应收</col>");
            strXML.Append("<col name=\"PaidChargeSumIn\" dataType=\"String\">已收</col>");
            strXML.Append("<col name=\"ActualChargeSumOut\" dataType=\"String\">应付</col>");
            strXML.Append("<col name=\"PaidChargeSumOut\" dataType=\"String\">已付</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 出租包租费用清单
        /// </summary>
        /// <returns></returns>
        private string GetRentChargeDetailDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"HouseID\" dataType=\"int\">房产编号</col>");
            strXML.Append("<col name=\"ResName\" dataType=\"String\">房号</col>");
            strXML.Append("<col name=\"HouseName\" dataType=\"String\">房产地址</col>");
            strXML.Append("<col name=\"StartRentDate\" dataType=\"String\">起租日期</col>");
            strXML.Append("<col name=\"EndRentDate\" dataType=\"String\">到租日期</col>");
            // Lease rent and charter rent are separate columns, LeasePreCycAmount and
            // CharterPreCycAmount, so one row can show both sides of the arrangement.
            strXML.Append("<col name=\"LeasePreCycAmount\" dataType=\"String\">出租租金</col>");
            strXML.Append("<col name=\"ContractPackageItem\" dataType=\"String\">合同包费项目</col>");
            strXML.Append("<col name=\"AgencyCommissionAmount\" dataType=\"String\">中介佣金</col>");
            strXML.Append("<col name=\"MonthFee\" dataType=\"String\">月管理费</col>");
            strXML.Append("<col name=\"CharterPreCycAmount\" dataType=\"String\">包租租金</col>");
            strXML.Append("<col name=\"Amount\" dataType=\"String\">合同保费项目金额</col>");
            strXML.Append("<col name=\"ChargeID\" dataType=\"String\">收费标准编号</col>");
            strXML.Append("<col name=\"ChargeName\" dataType=\"String\">收费标准名称</col>");
            strXML.Append("<col name=\"PayOut\" dataType=\"String\">支出</col>");
            strXML.Append("<col name=\"CostType\" dataType=\"String\">费用类型</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 收费标准表
        /// </summary>
        /// <returns></returns>
        private string GetChargeStandardDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"ChargeID\" dataType=\"String\">费用编号</col>");
            strXML.Append("<col name=\"ChargeName\" dataType=\"String\">费用名称</col>");
            strXML.Append("<col name=\"ChargeItemID\" dataType=\"String\">费用项目编号</col>");
            strXML.Append("<col name=\"Price\" dataType=\"String\">单价</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }


        /// <summary>
        /// 获取数据源列头说明
        /// </summary>
        /// <returns></returns>
        private string GetDesc()
        {
            // HttpRequest's indexer looks the key up across the query string, form, cookies and
            // server variables. A missing key gives 0 without calling CNullToInt; a present value
            // is converted by it.
            int dataSourceID = HttpContext.Current.Request["DataSourceID"] != null ? PublicFuction.CNullToInt(HttpContext.Current.Request["DataSourceID"]) : 0;
            // A zero ID returns an empty string, not an XML document with an empty root. Callers
            // therefore get two different shapes for "no columns": an empty string here, or
            // declaration plus "<cols></cols>" when an ID is given but matches no rows.
            if (dataSourceID == 0)
            {
                return string.Empty;
            }
            else
            {
                // The output order follows OrderID, with ID breaking ties between equal OrderID
                // values. WITH(NOLOCK) lets SQL Server read the table without taking shared locks,
                // so rows that other sessions have not yet committed can be read.
                string sql = @"Select A.* From System_ExcelReportDataSourceDesc A WITH(NOLOCK) Where A.DataSourceID=@DataSourceID Order By A.OrderID,A.ID ";
                ParameterList pList = new ParameterList();
                // The ID is bound as a typed Int parameter instead of being placed in the SQL
                // text.
                pList.addParameter("@DataSourceID", SqlDbType.Int, 0, dataSourceID);

                // DataSource.Query fills the table passed to it. The table is created empty here,
                // so it holds only this query's rows.
                DataTable dt = new DataTable();
                DataSource.Query(sql, pList, dt);
                // The parameter list is cleared once the query has run; nothing below uses it
                // again.
                pList.clareParameters();

                StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

                // The row count is read once in the loop header, so the loop visits each row
                // exactly once in query order.
                for (int i = 0, recordCount = dt.Rows.Count; i < recordCount; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // The row's Name, DataType and Value become the name attribute, the dataType
                    // attribute and the caption text. The values are joined into the string
                    // exactly as stored. A DBNull in any of them adds an empty string, because
                    // DBNull converts to "" in string concatenation.
                    strXML.Append("<col name=\"" + dr["Name"] + "\" dataType=\"" + dr["DataType"] + "\">" + dr["Value"] + "</col>");
                }
                strXML.Append("</cols>");

                return strXML.ToString();
            }
        }

        /// <summary>
        /// 集团结算
        /// </summary>
        /// <returns></returns>
        private string GetCouponsGroupSettledDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");
            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"CompanyName\" dataType=\"String\">公司</col>");
            strXML.Append("<col name=\"TotalSendAmount\" dataType=\"String\">累计发放金额</col>");
            // OtherUseAmount and UseOtherAmount differ only in word order. By their captions, the
            // first is the amount this company issued that has been used, and the second is the
            // cumulative amount used.
            strXML.Append("<col name=\"OtherUseAmount\" dataType=\"String\">发放已使用金额</col>");
            strXML.Append("<col name=\"UseOtherAmount\" dataType=\"String\">累计使用金额</col>");
            strXML.Append("<col name=\"ShouldSettledAmount\" dataType=\"String\">应结算金额</col>");
            strXML.Append("<col name=\"HasSettledAmount\" dataType=\"String\">集团已结算金额</col>");
            strXML.Append("<col name=\"IssueSettledAmount\" dataType=\"String\">本期结算金额</col>");
            strXML.Append("<col name=\"CanSettledAmount\" dataType=\"String\">可结算金额</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 公司结算
        /// </summary>
        /// <returns></returns>
        private string GetCouponsCompanySettledDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");
            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"CouponsNo\" dataType=\"String\">劵号</col>");
            strXML.Append("<col name=\"SendCompanyName\" dataType=\"String\">发放公司</col>");
            strXML.Append("<col name=\"UsedCompanyName\" dataType=\"String\">使用公司</col>");
            // The column name UsedDateF has an F suffix, unlike UsedDate; the report has to supply
            // a field by exactly this name.
            strXML.Append("<col name=\"UsedDateF\" dataType=\"String\">使用日期</col>");
            strXML.Append("<col name=\"Number\" dataType=\"String\">对应折扣单</col>");
            strXML.Append("<col name=\"UsedAmount\" dataType=\"String\">使用金额</col>");
            strXML.Append("<col name=\"ShouldSettledAmount\" dataType=\"String\">本期应结金额</col>");
            strXML.Append("<col name=\"HasSettledAmount\" dataType=\"String\">已结算金额</col>");
            strXML.Append("<col name=\"ActualSettledAmount\" dataType=\"String\">本次结算金额</col>");
            strXML.Append("<col name=\"CanSettledAmount\" dataType=\"String\">可结算金额</col>");
            strXML.Append("<col name=\"OpUserName\" dataType=\"String\">经办人</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 个人结算
        /// </summary>
        /// <returns></returns>
        private string GetCouponsPersonalSettledDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"UserName\" dataType=\"String\">姓名</col>");
            strXML.Append("<col name=\"CardID\" dataType=\"String\">身份证号码</col>");
            strXML.Append("<col name=\"CouponsNo\" dataType=\"String\">劵号</col>");
            // SendAmount, UsedAmount and HasSettledAmount all carry the same caption, 金额. In this
            // description only the name attribute tells the three amounts apart.
            strXML.Append("<col name=\"SendAmount\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"SendCompanyFullName\" dataType=\"String\">发放公司</col>");
            strXML.Append("<col name=\"SendDate\" dataType=\"String\">发放时间</col>");
            strXML.Append("<col name=\"UsedAmount\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"UsedCompanyFullName\" dataType=\"String\">使用公司</col>");
            strXML.Append("<col name=\"OpDate\" dataType=\"String\">使用时间</col>");
            strXML.Append("<col name=\"HasSettledAmount\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"SettlementDate\" dataType=\"String\">结算时间</col>");
            strXML.Append("<col name=\"Balance\" dataType=\"String\">余额</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 折扣单使用表
        /// </summary>
        /// <returns></returns>
        private string GetCouponsUseInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"CouponsNo\" dataType=\"String\">劵号</col>");
            strXML.Append("<col name=\"CurUserName\" dataType=\"String\">姓名</col>");
            // The column named PostTitle carries the caption 证件号码 (document number). Report
            // templates bind to the name, not the caption.
            strXML.Append("<col name=\"PostTitle\" dataType=\"String\">证件号码</col>");
            strXML.Append("<col name=\"UsedAmount\" dataType=\"String\">使用金额</col>");
            strXML.Append("<col name=\"OpdateF\" dataType=\"String\">使用时间</col>");
            strXML.Append("<col name=\"DraftPerson\" dataType=\"String\">经办人</col>");
            strXML.Append("<col name=\"HouseName\" dataType=\"String\">房产名称</col>");
            strXML.Append("<col name=\"SendCompanyFullName\" dataType=\"String\">发放公司</col>");
            strXML.Append("<col name=\"UsedCompanyFullName\" dataType=\"String\">使用公司</col>");
            strXML.Append("<col name=\"CheckName\" dataType=\"String\">审核状态</col>");
            strXML.Append("<col name=\"IsCanceled\" dataType=\"String\">是否有效</col>");
            strXML.Append("<col name=\"DiscountApproveNumber\" dataType=\"String\">折扣审批单</col>");
            strXML.Append("<col name=\"ProjectName\" dataType=\"String\">项目名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }
        /// <summary>
        /// 折扣单发放表
        /// </summary>
        /// <returns></returns>
        private string GetCouponsSendInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"CouponsNo\" dataType=\"String\">劵号</col>");
            strXML.Append("<col name=\"UserName\" dataType=\"String\">姓名</col>");
            strXML.Append("<col name=\"CardID\" dataType=\"String\">身份证号码</col>");
            strXML.Append("<col name=\"MobilePhone\" dataType=\"String\">手机号码</col>");
            // As with the other coupon lists, the date column name ends in F (SendDateF).
            strXML.Append("<col name=\"SendDateF\" dataType=\"String\">发放时间</col>");
            strXML.Append("<col name=\"SendAmount\" dataType=\"String\">发放金额</col>");
            strXML.Append("<col name=\"SendCompanyFullName\" dataType=\"String\">发放公司</col>");
            strXML.Append("<col name=\"SendTypeName\" dataType=\"String\">发放类型</col>");
            strXML.Append("<col name=\"SendYear\" dataType=\"String\">发放年份</col>");
            strXML.Append("<col name=\"SubmitCheckName\" dataType=\"String\">审核状态</col>");
            strXML.Append("<col name=\"Remark\" dataType=\"String\">备注</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }
        /// <summary>
        /// 客户意向单
        /// </summary>
        /// <returns></returns>
        private string GetSalesCustomerClueDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"PrecinctName\" dataType=\"String\">项目名称</col>");
            strXML.Append("<col name=\"ClueDate\" dataType=\"String\">登记日期</col>");
            strXML.Append("<col name=\"ClueName\" dataType=\"String\">客户姓名</col>");
            // The caption adds "(名称)" (name) to mark this as the display text for sex, not a
            // stored code.
            strXML.Append("<col name=\"SexName\" dataType=\"String\">性别(名称)</col>");
            strXML.Append("<col name=\"AgeName\" dataType=\"String\">年龄范围</col>");
            strXML.Append("<col name=\"VocationName\" dataType=\"String\">从事行业</col>");
            strXML.Append("<col name=\"CustomerKindName\" dataType=\"String\">客户性质</col>");
            strXML.Append("<col name=\"HouseAreaName\" dataType=\"String\">需求面积</col>");
            strXML.Append("<col name=\"CanAcceptPriceName\" dataType=\"String\">预期总价</col>");
            strXML.Append("<col name=\"ConsultantName\" dataType=\"String\">置业顾问</col>");
            strXML.Append("<col name=\"DecorateStyleName\" dataType=\"String\">精装修风格</col>");
            strXML.Append("<col name=\"DecorateStandardName\" dataType=\"String\">精装修标准</col>");
            strXML.Append("<col name=\"BuyHousePurposeName\" dataType=\"String\">购房目的</col>");
            strXML.Append("<col name=\"PayMoneyWayName\" dataType=\"String\">付款方式</col>");
            strXML.Append("<col name=\"OwnHouseAreaName\" dataType=\"String\">目前居住面积</col>");
            strXML.Append("<col name=\"LiveRegionName\" dataType=\"String\">居住区域</col>");
            strXML.Append("<col name=\"CarportCountName\" dataType=\"String\">购买车位</col>");
            strXML.Append("<col name=\"PredictLiveWayName\" dataType=\"String\">常住类型</col>");
            strXML.Append("<col name=\"PropertyTypeName\" dataType=\"String\">物业类型</col>");
            strXML.Append("<col name=\"EducationLevelName\" dataType=\"String\">教育背景</col>");
            strXML.Append("<col name=\"CurrPropertyTypeName\" dataType=\"String\">目前居住的物业类型</col>");
            strXML.Append("<col name=\"YardAreaName\" dataType=\"String\">庭院面积</col>");
            strXML.Append("<col name=\"IntentionLevelName\" dataType=\"String\">意向等级</col>");
            strXML.Append("<col name=\"CustomerStateName\" dataType=\"String\">客户状态</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 客户意向单-获知途径
        /// </summary>
        /// <returns></returns>
        private string GetSalesCustomerClueInformedWayDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"ClueName\" dataType=\"String\">客户姓名</col>");
            // "(值)" (value) in the caption marks the raw value; the next column holds the readable
            // name.
            strXML.Append("<col name=\"InformedWay\" dataType=\"String\">获知途径(值)</col>");
            strXML.Append("<col name=\"InformedWayName\" dataType=\"String\">获知途径</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 报表导出数据源[当前操作用户]
        /// </summary>
        /// <returns></returns>
        private string GetCuurOpDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"UserID\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"UserName\" dataType=\"String\">姓名</col>");
            strXML.Append("<col name=\"Account\" dataType=\"String\">帐号</col>");
            strXML.Append("<col name=\"Company\" dataType=\"String\">公司名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 职工资料,物业系统[职工管理->职工资料]
        /// </summary>
        /// <returns></returns>
        private string GetUserInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"序号\" dataType=\"int\">序号</col>");
            strXML.Append("<col name=\"编号\" dataType=\"int\">编号</col>");
            strXML.Append("<col name=\"员工编号\" dataType=\"int\">员工编号</col>");
            strXML.Append("<col name=\"员工姓名\" dataType=\"String\">员工姓名</col>");
            strXML.Append("<col name=\"部门全称\" dataType=\"String\">部门全称</col>");
            strXML.Append("<col name=\"部门名称\" dataType=\"String\">部门名称</col>");
            // Four fixed department-level columns (levels one to four) come after the full and
            // short department names; a deeper hierarchy has no column of its own.
            strXML.Append("<col name=\"一级部门\" dataType=\"String\">一级部门</col>");
            strXML.Append("<col name=\"二级部门\" dataType=\"String\">二级部门</col>");
            strXML.Append("<col name=\"三级部门\" dataType=\"String\">三级部门</col>");
            strXML.Append("<col name=\"四级部门\" dataType=\"String\">四级部门</col>");
            strXML.Append("<col name=\"部门类型\" dataType=\"String\">部门类型</col>");
            strXML.Append("<col name=\"岗位\" dataType=\"String\">岗位</col>");
            strXML.Append("<col name=\"职位\" dataType=\"String\">职位</col>");
            strXML.Append("<col name=\"员工状态\" dataType=\"String\">员工状态</col>");
            strXML.Append("<col name=\"用工类型\" dataType=\"String\">用工类型</col>");
            strXML.Append("<col name=\"薪资级别\" dataType=\"String\">薪资级别</col>");
            strXML.Append("<col name=\"职员类别\" dataType=\"String\">职员类别</col>");
            strXML.Append("<col name=\"技术职称\" dataType=\"String\">技术职称</col>");
            strXML.Append("<col name=\"入职日期\" dataType=\"String\">入职日期</col>");
            strXML.Append("<col name=\"转正日期\" dataType=\"String\">转正日期</col>");
            strXML.Append("<col name=\"定级日期\" dataType=\"String\">定级日期</col>");
            strXML.Append("<col name=\"离职日期\" dataType=\"String\">离职日期</col>");
            strXML.Append("<col name=\"银行卡号\" dataType=\"String\">银行卡号</col>");
            strXML.Append("<col name=\"公积金帐号\" dataType=\"String\">公积金帐号</col>");
            strXML.Append("<col name=\"固定电话\" dataType=\"String\">固定电话</col>");
            strXML.Append("<col name=\"手机\" dataType=\"String\">手机</col>");
            strXML.Append("<col name=\"电子邮件\" dataType=\"String\">电子邮件</col>");
            strXML.Append("<col name=\"紧急联系人\" dataType=\"String\">紧急联系人</col>");
            strXML.Append("<col name=\"紧急联系电话\" dataType=\"String\">紧急联系电话</col>");
            strXML.Append("<col name=\"性别\" dataType=\"String\">性别</col>");
            strXML.Append("<col name=\"身份证\" dataType=\"String\">身份证</col>");
            strXML.Append("<col name=\"社会保障号\" dataType=\"String\">社会保障号</col>");
            strXML.Append("<col name=\"出生日期\" dataType=\"String\">出生日期</col>");
            strXML.Append("<col name=\"政治面貌\" dataType=\"String\">政治面貌</col>");
            strXML.Append("<col name=\"婚姻状况\" dataType=\"String\">婚姻状况</col>");
            strXML.Append("<col name=\"民族\" dataType=\"String\">民族</col>");
            strXML.Append("<col name=\"最高学历\" dataType=\"String\">最高学历</col>");
            strXML.Append("<col name=\"血型\" dataType=\"String\">血型</col>");
            strXML.Append("<col name=\"是否退伍军人\" dataType=\"String\">是否退伍军人</col>");
            strXML.Append("<col name=\"身高\" dataType=\"String\">身高</col>");
            strXML.Append("<col name=\"体重\" dataType=\"String\">体重</col>");
            strXML.Append("<col name=\"是否政审\" dataType=\"String\">是否政审</col>");
            strXML.Append("<col name=\"有无犯罪记录\" dataType=\"String\">有无犯罪记录</col>");
            strXML.Append("<col name=\"所学专业\" dataType=\"String\">所学专业</col>");
            strXML.Append("<col name=\"健康状况\" dataType=\"String\">健康状况</col>");
            strXML.Append("<col name=\"户籍\" dataType=\"String\">户籍</col>");
            strXML.Append("<col name=\"籍贯\" dataType=\"String\">籍贯</col>");
            strXML.Append("<col name=\"户籍地址邮政编码\" dataType=\"String\">户籍地址邮政编码</col>");
            strXML.Append("<col name=\"户籍地址\" dataType=\"String\">户籍地址</col>");
            strXML.Append("<col name=\"现居住地邮政编码\" dataType=\"String\">现居住地邮政编码</col>");
            strXML.Append("<col name=\"现居住地\" dataType=\"String\">现居住地</col>");
            strXML.Append("<col name=\"援助证\" dataType=\"String\">援助证</col>");
            strXML.Append("<col name=\"居住证\" dataType=\"String\">居住证</col>");
            strXML.Append("<col name=\"入党日期\" dataType=\"String\">入党日期</col>");
            strXML.Append("<col name=\"参加工作日期\" dataType=\"String\">参加工作日期</col>");
            strXML.Append("<col name=\"特长\" dataType=\"String\">特长</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// [票据管理->票据受理]
        /// </summary>
        /// <returns></returns>
        private string GetBillMasterInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            // Alongside the full billing date, the year, month and day each get their own column,
            // so a template can place them separately.
            strXML.Append("<col name=\"开票日期\" dataType=\"String\">开票日期</col>");
            strXML.Append("<col name=\"开票年\" dataType=\"String\">开票年</col>");
            strXML.Append("<col name=\"开票月\" dataType=\"String\">开票月</col>");
            strXML.Append("<col name=\"开票日\" dataType=\"String\">开票日</col>");
            strXML.Append("<col name=\"付款户名\" dataType=\"String\">付款户名</col>");
            // A value of 1 selects names without parentheses, such as 百万小写 ("millions,
            // lowercase"); any other value selects parenthesised names, such as 百万(小写). Both
            // branches append the same 21 columns in the same order: two house-number columns, the
            // lowercase total, nine lowercase digit columns and nine uppercase ones. Only the name
            // strings differ, so a template built for one setting finds none of these names under
            // the other.
            if (p303534021 == 1)
            {
                strXML.Append("<col name=\"房号车位号\" dataType=\"String\">房号车位号</col>");
                strXML.Append("<col name=\"主房号车位号\" dataType=\"String\">主房号车位号</col>");
                strXML.Append("<col name=\"合计人民币小写\" dataType=\"String\">合计人民币小写</col>");
                // The digit columns run from millions down to fen (0.01 yuan), nine positions in
                // all. Each column holds one digit of the amount, for printing into preformatted
                // boxes.
                strXML.Append("<col name=\"百万小写\" dataType=\"String\">百万小写</col>");
                strXML.Append("<col name=\"十万小写\" dataType=\"String\">十万小写</col>");
                strXML.Append("<col name=\"万小写\" dataType=\"String\">万小写</col>");
                strXML.Append("<col name=\"千小写\" dataType=\"String\">千小写</col>");
                strXML.Append("<col name=\"百小写\" dataType=\"String\">百小写</col>");
                strXML.Append("<col name=\"十小写\" dataType=\"String\">十小写</col>");
                strXML.Append("<col name=\"元小写\" dataType=\"String\">元小写</col>");
                strXML.Append("<col name=\"角小写\" dataType=\"String\">角小写</col>");
                strXML.Append("<col name=\"分小写\" dataType=\"String\">分小写</col>");
                // The uppercase (大写) series repeats the same nine positions in the formal Chinese
                // numerals used on financial documents.
                strXML.Append("<col name=\"百万大写\" dataType=\"String\">百万大写</col>");
                strXML.Append("<col name=\"十万大写\" dataType=\"String\">十万大写</col>");
                strXML.Append("<col name=\"万大写\" dataType=\"String\">万大写</col>");
                strXML.Append("<col name=\"千大写\" dataType=\"String\">千大写</col>");
                strXML.Append("<col name=\"百大写\" dataType=\"String\">百大写</col>");
                strXML.Append("<col name=\"十大写\" dataType=\"String\">十大写</col>");
                strXML.Append("<col name=\"元大写\" dataType=\"String\">元大写</col>");
                strXML.Append("<col name=\"角大写\" dataType=\"String\">角大写</col>");
                strXML.Append("<col name=\"分大写\" dataType=\"String\">分大写</col>");
            }
            else
            {
                // The parenthesised spellings mirror the branch above one for one.
                strXML.Append("<col name=\"房号(车位号)\" dataType=\"String\">房号(车位号)</col>");
                strXML.Append("<col name=\"主房号(车位号)\" dataType=\"String\">主房号(车位号)</col>");
                strXML.Append("<col name=\"合计人民币(小写)\" dataType=\"String\">合计人民币(小写)</col>");
                strXML.Append("<col name=\"百万(小写)\" dataType=\"String\">百万(小写)</col>");
                strXML.Append("<col name=\"十万(小写)\" dataType=\"String\">十万(小写)</col>");
                strXML.Append("<col name=\"万(小写)\" dataType=\"String\">万(小写)</col>");
                strXML.Append("<col name=\"千(小写)\" dataType=\"String\">千(小写)</col>");
                strXML.Append("<col name=\"百(小写)\" dataType=\"String\">百(小写)</col>");
                strXML.Append("<col name=\"十(小写)\" dataType=\"String\">十(小写)</col>");
                strXML.Append("<col name=\"元(小写)\" dataType=\"String\">元(小写)</col>");
                strXML.Append("<col name=\"角(小写)\" dataType=\"String\">角(小写)</col>");
                strXML.Append("<col name=\"分(小写)\" dataType=\"String\">分(小写)</col>");
                strXML.Append("<col name=\"百万(大写)\" dataType=\"String\">百万(大写)</col>");
                strXML.Append("<col name=\"十万(大写)\" dataType=\"String\">十万(大写)</col>");
                strXML.Append("<col name=\"万(大写)\" dataType=\"String\">万(大写)</col>");
                strXML.Append("<col name=\"千(大写)\" dataType=\"String\">千(大写)</col>");
                strXML.Append("<col name=\"百(大写)\" dataType=\"String\">百(大写)</col>");
                strXML.Append("<col name=\"十(大写)\" dataType=\"String\">十(大写)</col>");
                strXML.Append("<col name=\"元(大写)\" dataType=\"String\">元(大写)</col>");
                strXML.Append("<col name=\"角(大写)\" dataType=\"String\">角(大写)</col>");
                strXML.Append("<col name=\"分(大写)\" dataType=\"String\">分(大写)</col>");
            }
            
            // These columns come after the flag-dependent block, whichever branch ran, so their
            // order is fixed.
            strXML.Append("<col name=\"付款方式\" dataType=\"String\">付款方式</col>");
            strXML.Append("<col name=\"备注内容\" dataType=\"String\">备注内容</col>");
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");
            strXML.Append("<col name=\"开票人\" dataType=\"String\">开票人</col>");
            strXML.Append("<col name=\"身份证号\" dataType=\"String\">身份证号</col>");
            strXML.Append("<col name=\"机器编号\" dataType=\"String\">机器编号</col>");
            strXML.Append("<col name=\"收款人\" dataType=\"String\">收款人</col>");
            strXML.Append("<col name=\"仪表读数\" dataType=\"String\">仪表读数</col>");
            strXML.Append("<col name=\"非主房号\" dataType=\"String\">非主房号</col>");
            strXML.Append("<col name=\"票据号码\" dataType=\"String\">票据号码</col>");
            strXML.Append("<col name=\"发票代码\" dataType=\"String\">发票代码</col>");
            strXML.Append("<col name=\"打印次数\" dataType=\"String\">打印次数</col>");
            strXML.Append("<col name=\"智能卡号\" dataType=\"String\">智能卡号</col>");
            strXML.Append("<col name=\"小区服务电话\" dataType=\"String\">小区服务电话</col>");
            strXML.Append("<col name=\"正负\" dataType=\"String\">正负</col>");
            strXML.Append("<col name=\"是否已退押金\" dataType=\"String\">是否已退押金</col>");
            strXML.Append("<col name=\"房产计费面积\" dataType=\"String\">房产计费面积</col>");
            strXML.Append("<col name=\"当前打印日期\" dataType=\"String\">当前打印日期</col>");
            strXML.Append("<col name=\"房产业主\" dataType=\"String\">房产业主</col>");
            // The invoice QR code and the owner's prepayment balance are plain String columns,
            // like all the others in this list.
            strXML.Append("<col name=\"发票二维码\" dataType=\"String\">发票二维码</col>");
            strXML.Append("<col name=\"业主预收款余额\" dataType=\"String\">业主预收款余额</col>");
            strXML.Append("<col name=\"开票单位\" dataType=\"String\">开票单位</col>");
            strXML.Append("<col name=\"公司名称\" dataType=\"String\">公司名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 票据明细
        /// </summary>
        /// <returns></returns>
        private string GetBillDetailInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            // Both 收费项目 (charge item) and 收费项目列表 (charge item list) are offered, so a template can
            // bind either a single item or a list of items.
            strXML.Append("<col name=\"收费项目\" dataType=\"String\">收费项目</col>");
            strXML.Append("<col name=\"收费项目列表\" dataType=\"String\">收费项目列表</col>");
            strXML.Append("<col name=\"计费周期\" dataType=\"String\">计费周期</col>");
            strXML.Append("<col name=\"数量\" dataType=\"String\">数量</col>");
            strXML.Append("<col name=\"面积\" dataType=\"String\">面积</col>");
            strXML.Append("<col name=\"单价\" dataType=\"String\">单价</col>");
            strXML.Append("<col name=\"金额\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"违约金\" dataType=\"String\">违约金</col>");
            strXML.Append("<col name=\"仪表读数\" dataType=\"String\">仪表读数</col>");
            strXML.Append("<col name=\"项目名称\" dataType=\"String\">项目名称</col>");
            strXML.Append("<col name=\"房间简称\" dataType=\"String\">房间简称</col>");
            strXML.Append("<col name=\"组团\" dataType=\"String\">组团</col>");
            strXML.Append("<col name=\"缴款月份\" dataType=\"String\">缴款月份</col>");
            strXML.Append("<col name=\"往月欠缴\" dataType=\"String\">往月欠缴</col>");
            strXML.Append("<col name=\"单位\" dataType=\"String\">单位</col>");
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");
            strXML.Append("<col name=\"正负\" dataType=\"String\">正负</col>");
            // Same rule as in GetBillMasterInfoDsDesc: 1 selects unparenthesised names, any other
            // value selects parenthesised ones. Unlike the master list, this block has only the
            // nine lowercase and nine uppercase digit columns, with no house-number or total
            // column.
            if (p303534021 == 1)
            {
                strXML.Append("<col name=\"百万小写\" dataType=\"String\">百万小写</col>");
                strXML.Append("<col name=\"十万小写\" dataType=\"String\">十万小写</col>");
                strXML.Append("<col name=\"万小写\" dataType=\"String\">万小写</col>");
                strXML.Append("<col name=\"千小写\" dataType=\"String\">千小写</col>");
                strXML.Append("<col name=\"百小写\" dataType=\"String\">百小写</col>");
                strXML.Append("<col name=\"十小写\" dataType=\"String\">十小写</col>");
                strXML.Append("<col name=\"元小写\" dataType=\"String\">元小写</col>");
                strXML.Append("<col name=\"角小写\" dataType=\"String\">角小写</col>");
                strXML.Append("<col name=\"分小写\" dataType=\"String\">分小写</col>");
                strXML.Append("<col name=\"百万大写\" dataType=\"String\">百万大写</col>");
                strXML.Append("<col name=\"十万大写\" dataType=\"String\">十万大写</col>");
                strXML.Append("<col name=\"万大写\" dataType=\"String\">万大写</col>");
                strXML.Append("<col name=\"千大写\" dataType=\"String\">千大写</col>");
                strXML.Append("<col name=\"百大写\" dataType=\"String\">百大写</col>");
                strXML.Append("<col name=\"十大写\" dataType=\"String\">十大写</col>");
                strXML.Append("<col name=\"元大写\" dataType=\"String\">元大写</col>");
                strXML.Append("<col name=\"角大写\" dataType=\"String\">角大写</col>");
                strXML.Append("<col name=\"分大写\" dataType=\"String\">分大写</col>");
            }
            else
            {
                strXML.Append("<col name=\"百万(小写)\" dataType=\"String\">百万(小写)</col>");
                strXML.Append("<col name=\"十万(小写)\" dataType=\"String\">十万(小写)</col>");
                strXML.Append("<col name=\"万(小写)\" dataType=\"String\">万(小写)</col>");
                strXML.Append("<col name=\"千(小写)\" dataType=\"String\">千(小写)</col>");
                strXML.Append("<col name=\"百(小写)\" dataType=\"String\">百(小写)</col>");
                strXML.Append("<col name=\"十(小写)\" dataType=\"String\">十(小写)</col>");
                strXML.Append("<col name=\"元(小写)\" dataType=\"String\">元(小写)</col>");
                strXML.Append("<col name=\"角(小写)\" dataType=\"String\">角(小写)</col>");
                strXML.Append("<col name=\"分(小写)\" dataType=\"String\">分(小写)</col>");
                strXML.Append("<col name=\"百万(大写)\" dataType=\"String\">百万(大写)</col>");
                strXML.Append("<col name=\"十万(大写)\" dataType=\"String\">十万(大写)</col>");
                strXML.Append("<col name=\"万(大写)\" dataType=\"String\">万(大写)</col>");
                strXML.Append("<col name=\"千(大写)\" dataType=\"String\">千(大写)</col>");
                strXML.Append("<col name=\"百(大写)\" dataType=\"String\">百(大写)</col>");
                strXML.Append("<col name=\"十(大写)\" dataType=\"String\">十(大写)</col>");
                strXML.Append("<col name=\"元(大写)\" dataType=\"String\">元(大写)</col>");
                strXML.Append("<col name=\"角(大写)\" dataType=\"String\">角(大写)</col>");
                strXML.Append("<col name=\"分(大写)\" dataType=\"String\">分(大写)</col>");
            }
            
            // From here on the columns do not depend on p303534021.
            strXML.Append("<col name=\"收费标准\" dataType=\"String\">收费标准</col>");
            strXML.Append("<col name=\"应收金额\" dataType=\"String\">应收金额</col>");
            strXML.Append("<col name=\"减免金额\" dataType=\"String\">减免金额</col>");
            strXML.Append("<col name=\"缴款年月日\" dataType=\"String\">缴款年月日</col>");
            // The 缴款时间 (payment time) column is added only when the current SystemCompany's
            // CompanyID is 172 or 139. Other companies get a list that is one column shorter, and
            // every later column moves up one position. A SystemCompany instance is created for
            // each comparison.
            if (new SystemCompany().CompanyID == 172 || new SystemCompany().CompanyID == 139)
            {
                strXML.Append("<col name=\"缴款时间\" dataType=\"String\">缴款时间</col>");
            }
            // These fourteen columns close the list in fixed order; 实际月1 and 实际月2 are the last
            // two.
            strXML.Append("<col name=\"仪表倍率\" dataType=\"String\">仪表倍率</col>");
            strXML.Append("<col name=\"欠费\" dataType=\"String\">欠费</col>");
            strXML.Append("<col name=\"摘要\" dataType=\"String\">摘要</col>");
            strXML.Append("<col name=\"月数量\" dataType=\"String\">月数量</col>");
            strXML.Append("<col name=\"月单价\" dataType=\"String\">月单价</col>");
            strXML.Append("<col name=\"收款方式明细汇总\" dataType=\"String\">收款方式明细汇总</col>");
            strXML.Append("<col name=\"减免类型\" dataType=\"String\">减免类型</col>");
            strXML.Append("<col name=\"收据类别\" dataType=\"String\">收据类别</col>");
            strXML.Append("<col name=\"上次度数\" dataType=\"String\">上次度数</col>");
            strXML.Append("<col name=\"本次度数\" dataType=\"String\">本次度数</col>");
            strXML.Append("<col name=\"冲抵金额\" dataType=\"String\">冲抵金额</col>");
            strXML.Append("<col name=\"仪表类型\" dataType=\"String\">仪表类型</col>");
            strXML.Append("<col name=\"实际月1\" dataType=\"String\">实际月1</col>");
            strXML.Append("<col name=\"实际月2\" dataType=\"String\">实际月2</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 票据金额项目金额汇总
        /// </summary>
        /// <returns></returns>
        private string GetBillByChargeItemSumDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"收费项目ID\" dataType=\"String\">收费项目ID</col>");
            strXML.Append("<col name=\"收费项目\" dataType=\"String\">收费项目</col>");
            strXML.Append("<col name=\"金额\" dataType=\"String\">金额</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 折扣审批单
        /// </summary>
        /// <returns></returns>
        private string GetDiscountApproveInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"公司名称\" dataType=\"String\">公司名称</col>");
            strXML.Append("<col name=\"房源\" dataType=\"String\">房源</col>");
            strXML.Append("<col name=\"总价\" dataType=\"String\">总价</col>");
            strXML.Append("<col name=\"单价\" dataType=\"String\">单价</col>");
            strXML.Append("<col name=\"面积\" dataType=\"String\">面积</col>");
            strXML.Append("<col name=\"正常折扣\" dataType=\"String\">正常折扣</col>");
            strXML.Append("<col name=\"特殊折扣\" dataType=\"String\">特殊折扣</col>");
            strXML.Append("<col name=\"合同价\" dataType=\"String\">合同价</col>");
            strXML.Append("<col name=\"申请日期\" dataType=\"String\">申请日期</col>");
            strXML.Append("<col name=\"审批状态\" dataType=\"String\">审批状态</col>");
            strXML.Append("<col name=\"审批日期\" dataType=\"String\">审批日期</col>");
            strXML.Append("<col name=\"使用状态\" dataType=\"String\">使用状态</col>");
            strXML.Append("<col name=\"使用金额\" dataType=\"String\">使用金额</col>");
            strXML.Append("<col name=\"未使用金额\" dataType=\"String\">未使用金额</col>");
            strXML.Append("<col name=\"经办人\" dataType=\"String\">经办人</col>");
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 请购单
        /// </summary>
        /// <returns></returns>
        private string GetMaterialApplyBuyBillDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"序号\" dataType=\"String\">序号</col>");
            strXML.Append("<col name=\"物资名称\" dataType=\"String\">物资名称</col>");
            strXML.Append("<col name=\"规格型号\" dataType=\"String\">规格型号</col>");
            strXML.Append("<col name=\"单位\" dataType=\"String\">单位</col>");
            strXML.Append("<col name=\"申请数量\" dataType=\"String\">申请数量</col>");
            strXML.Append("<col name=\"库存数量\" dataType=\"String\">库存数量</col>");
            strXML.Append("<col name=\"采购数量\" dataType=\"String\">采购数量</col>");
            strXML.Append("<col name=\"计划到位时间\" dataType=\"String\">计划到位时间</col>");
            strXML.Append("<col name=\"实际到位时间\" dataType=\"String\">实际到位时间</col>");
            strXML.Append("<col name=\"用途\" dataType=\"String\">用途</col>");
            strXML.Append("<col name=\"申请单价\" dataType=\"String\">申请单价</col>");
            strXML.Append("<col name=\"申请金额\" dataType=\"String\">申请金额</col>");

            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 领料单
        /// </summary>
        /// <returns></returns>
        private string GetOutStoreHouseBillDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"序号\" dataType=\"String\">序号</col>");
            strXML.Append("<col name=\"手工单号\" dataType=\"String\">手工单号</col>");
            strXML.Append("<col name=\"品名及规格\" dataType=\"String\">品名及规格</col>");
            strXML.Append("<col name=\"单位\" dataType=\"String\">单位</col>");
            strXML.Append("<col name=\"数量\" dataType=\"String\">数量</col>");
            strXML.Append("<col name=\"实发数量\" dataType=\"String\">实发数量</col>");
            strXML.Append("<col name=\"单价\" dataType=\"String\">单价</col>");
            strXML.Append("<col name=\"金额\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"不含税金额\" dataType=\"String\">不含税金额</col>");
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");

            strXML.Append("<col name=\"领料部门\" dataType=\"String\">领料部门</col>");
            strXML.Append("<col name=\"领料日期\" dataType=\"String\">领料日期</col>");
            strXML.Append("<col name=\"单据号\" dataType=\"String\">单据号</col>");
            strXML.Append("<col name=\"发料人\" dataType=\"String\">发料人</col>");
            strXML.Append("<col name=\"领料人\" dataType=\"String\">领料人</col>");
            // 仅单据号 ("bill number only") is a separate column from 单据号 (bill number) at 773, so a
            // template can bind to either.
            strXML.Append("<col name=\"仅单据号\" dataType=\"String\">仅单据号</col>");
            strXML.Append("<col name=\"物料备注\" dataType=\"String\">物料备注</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 到货验收单
        /// </summary>
        /// <returns></returns>
        private string GetApplyInStoreHouseBillDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"序号\" dataType=\"String\">序号</col>");
            // 商品名称 (product name) and 规格 (specification) appear separately, and the combined 品名及规格
            // (name and specification) appears as well, so a template may use either form.
            strXML.Append("<col name=\"商品名称\" dataType=\"String\">商品名称</col>");
            strXML.Append("<col name=\"规格\" dataType=\"String\">规格</col>");
            strXML.Append("<col name=\"供应商\" dataType=\"String\">供应商</col>");
            strXML.Append("<col name=\"品名及规格\" dataType=\"String\">品名及规格</col>");
            strXML.Append("<col name=\"单位\" dataType=\"String\">单位</col>");
            strXML.Append("<col name=\"数量\" dataType=\"String\">数量</col>");
            strXML.Append("<col name=\"单价\" dataType=\"String\">单价</col>");
            strXML.Append("<col name=\"金额\" dataType=\"String\">金额</col>");
            strXML.Append("<col name=\"税率\" dataType=\"String\">税率</col>");
            strXML.Append("<col name=\"不含税金额\" dataType=\"String\">不含税金额</col>");
            strXML.Append("<col name=\"品牌\" dataType=\"String\">品牌</col>");
            strXML.Append("<col name=\"产地\" dataType=\"String\">产地</col>");
            strXML.Append("<col name=\"验证结果\" dataType=\"String\">验证结果</col>");
            strXML.Append("<col name=\"验证人\" dataType=\"String\">验证人</col>");
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");

            strXML.Append("<col name=\"发货单位\" dataType=\"String\">发货单位</col>");
            strXML.Append("<col name=\"收货单位\" dataType=\"String\">收货单位</col>");
            strXML.Append("<col name=\"验收日期\" dataType=\"String\">验收日期</col>");
            strXML.Append("<col name=\"单据号\" dataType=\"String\">单据号</col>");
            strXML.Append("<col name=\"验货人\" dataType=\"String\">验货人</col>");
            strXML.Append("<col name=\"仅单据号\" dataType=\"String\">仅单据号</col>");

            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 月结收发结存表
        /// </summary>
        /// <returns></returns>
        private string GetMonthClosingInOutLeft()
        {
            // The setting is on only when system parameter "30502015" read through getParamValue
            // equals the string "1" exactly; any other returned text turns it off.
            bool isShowNoneTax = new SystemParamValue().getParamValue("30502015", "3") == "1";

            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"品名\" dataType=\"String\">品名</col>");
            strXML.Append("<col name=\"单位\" dataType=\"String\">单位</col>");

            strXML.Append("<col name=\"上期库存数量\" dataType=\"String\">上期库存数量</col>");
            strXML.Append("<col name=\"上期库存金额\" dataType=\"String\">上期库存金额</col>");
            // Each before-tax column comes right after its group's amount, so turning the setting
            // on moves every later column.
            if (isShowNoneTax)
            {
                strXML.Append("<col name=\"上期库存不含税金额\" dataType=\"String\">上期库存不含税金额</col>");
            }
            
            // Receipts for this period come after the opening balance, keeping the order opening,
            // in, out, closing.
            strXML.Append("<col name=\"本期收入数量\" dataType=\"String\">本期收入数量</col>");
            strXML.Append("<col name=\"本期收入金额\" dataType=\"String\">本期收入金额</col>");
            if (isShowNoneTax)
            {
                strXML.Append("<col name=\"本期收入不含税金额\" dataType=\"String\">本期收入不含税金额</col>");
            }

            strXML.Append("<col name=\"本期付出数量\" dataType=\"String\">本期付出数量</col>");
            strXML.Append("<col name=\"本期付出金额\" dataType=\"String\">本期付出金额</col>");
            if (isShowNoneTax)
            {
                strXML.Append("<col name=\"本期付出不含税金额\" dataType=\"String\">本期付出不含税金额</col>");
            }
            

            // The closing-stock group is last before the remark, with the same quantity, amount
            // and optional before-tax layout as the other three groups.
            strXML.Append("<col name=\"本期结存数量\" dataType=\"String\">本期结存数量</col>");
            strXML.Append("<col name=\"本期结存金额\" dataType=\"String\">本期结存金额</col>");
            if (isShowNoneTax)
            {
                strXML.Append("<col name=\"本期结存不含税金额\" dataType=\"String\">本期结存不含税金额</col>");
            }
            
            strXML.Append("<col name=\"备注\" dataType=\"String\">备注</col>");

            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 收费项目设置
        /// </summary>
        /// <returns></returns>
        private string GetChargeItemInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ChargeItemID\" dataType=\"String\">收费项目ID</col>");
            strXML.Append("<col name=\"ChargeItemName\" dataType=\"String\">收费项目名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 收入年份设置
        /// </summary>
        /// <returns></returns>
        private string GetChargeInYearInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ParamValue\" dataType=\"String\">收入年份值</col>");
            strXML.Append("<col name=\"ParamValueName\" dataType=\"String\">收入年份名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 指标类别设置
        /// </summary>
        /// <returns></returns>
        private string GetIndexTypeInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"ParamValue\" dataType=\"String\">指标类别值</col>");
            strXML.Append("<col name=\"ParamValueName\" dataType=\"String\">指标类别名称</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 销售票据信息
        /// </summary>
        /// <returns></returns>
        private string GetSalesBillMasterInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"开票日期\" dataType=\"String\">开票日期</col>");
            strXML.Append("<col name=\"开票年\" dataType=\"String\">开票年</col>");
            strXML.Append("<col name=\"开票月\" dataType=\"String\">开票月</col>");
            strXML.Append("<col name=\"开票日\" dataType=\"String\">开票日</col>");
            strXML.Append("<col name=\"付款户名\" dataType=\"String\">付款户名</col>");
            strXML.Append("<col name=\"房号\" dataType=\"String\">房号</col>");
            strXML.Append("<col name=\"付款方式\" dataType=\"String\">付款方式</col>");
            // This branch uses the same two spellings as the property bill builders, so both kinds
            // of bill template follow one setting.
            if (p303534021 == 1)
            {
                strXML.Append("<col name=\"合计人民币小写\" dataType=\"String\">合计人民币小写</col>");
            }
            else
            {
                strXML.Append("<col name=\"合计人民币(小写)\" dataType=\"String\">合计人民币(小写)</col>");
            }
            // The remark, issuer and bill number columns follow the total in fixed order,
            // whichever spelling was chosen.
            strXML.Append("<col name=\"备注内容\" dataType=\"String\">备注内容</col>");
            strXML.Append("<col name=\"开票人\" dataType=\"String\">开票人</col>");
            strXML.Append("<col name=\"票据号码\" dataType=\"String\">票据号码</col>");

            strXML.Append("</cols>");

            return strXML.ToString();
        }

        /// <summary>
        /// 销售票据信息
        /// </summary>
        /// <returns></returns>
        private string GetSalesBillDetailInfoDsDesc()
        {
            StringBuilder strXML = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cols>");

            strXML.Append("<col name=\"票据内容\" dataType=\"String\">票据内容</col>");
            strXML.Append("<col name=\"房款类型\" dataType=\"String\">房款类型</col>");
            strXML.Append("<col name=\"面积\" dataType=\"String\">面积</col>");
            strXML.Append("<col name=\"单价\" dataType=\"String\">单价</col>");
            strXML.Append("<col name=\"金额\" dataType=\"String\">金额</col>");
            strXML.Append("</cols>");

            return strXML.ToString();
        }
    }
}
