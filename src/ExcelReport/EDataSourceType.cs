namespace ReportManagerLib.ExcelReport
{
    /// <summary>
    /// Each member carries an explicit number, so reordering members keeps their values, but
    /// renumbering one changes what any integer cast to this type maps to. Casting a number not
    /// listed here gives an unnamed value that Enum.IsDefined rejects.
    /// </summary>
    public enum EDataSourceType
    {
        /// <summary>
        /// 用户
        /// </summary>
        UserInfo = 1,
        /// <summary>
        /// 当前操作员
        /// </summary>
        CuurOpInfo = 2,
        /// <summary>
        /// 票据
        /// </summary>
        BillMasterInfo = 3,
        /// <summary>
        /// 票据详情
        /// </summary>
        BillDetailInfo=4,
        /// <summary>
        /// 按收费项目统计票据详情
        /// </summary>
        BillByChargeItemSum=5,
        /// <summary>
        /// 客户线索
        /// </summary>
        SalesCustomerClue = 6,
        /// <summary>
        /// 客户线索-告知途径
        /// </summary>
        SalesCustomerClueInformedWay = 7,
        /// <summary>
        /// 优惠券发放记录
        /// </summary>
        CouponsSendInfo=8,
        /// <summary>
        /// 优惠券使用
        /// </summary>
        CouponsUseInfo=9,
        /// <summary>
        /// 优惠审批
        /// </summary>
        DiscountApproveInfo=10,
        /// <summary>
        /// 优惠券
        /// </summary>
        CouponsPersonalSettled=11,
        /// <summary>
        /// 优惠券
        /// </summary>
        CouponsCompanySettled=12,
        /// <summary>
        /// 优惠券
        /// </summary>
        CouponsGroupSettled=13,
        /// <summary>
        /// 物品采购单
        /// </summary>
        MaterialApplyBuyBill=14,
        /// <summary>
        /// 物品入库单
        /// </summary>
        ApplyInStoreHouseBill=15,
        /// <summary>
        /// 出库领用单
        /// </summary>
        OutStoreHouseBill=16,
        /// <summary>
        /// 收费标准数据
        /// </summary>
        ChargeStandard=17,
        /// <summary>
        /// 物业费收费明细
        /// </summary>
        RentChargeDetail=18,
        /// <summary>
        /// 收退款汇总
        /// </summary>
        ReceiptPaymentSummary=19,
        /// <summary>
        /// 月底结转进出存
        /// </summary>
        MonthClosingInOutLeft=20,
        /// <summary>
        /// 出入优惠券汇总
        /// </summary>
        CouponsUseSummary=21,
        /// <summary>
        /// 收费项目
        /// </summary>
        ChargeItemInfo=22,
        /// <summary>
        /// 按年收费情况汇总
        /// </summary>
        ChargeInYearInfo=23,
        /// <summary>
        /// 用量类型
        /// </summary>
        IndexTypeInfo=24,
        /// <summary>
        /// 收退金额小计（按票据数量统计）
        /// </summary>
        ChargePamentSumByBillNum=25,
        /// <summary>
        /// 销售票据
        /// </summary>
        SalesBillMasterInfo=26,
        /// <summary>
        /// 销售票据详情
        /// </summary>
        SalesBillDetailInfo=27,
        /// <summary>
        /// Zero is what default(EDataSourceType) and any unassigned field of this type hold, so
        /// Default stands for "no source chosen". It is listed last, but its position does not
        /// change its value.
        /// </summary>
        Default = 0
    }
}
