/*
 * Tests for the Excel report classes of ReportManagerLib, run against the in-memory DataSource.
 * Each test calls Login from the Web helper, fills the tables it needs after that call, then calls
 * DataSourceCenter, ReportDataSet or ReportDataSourceDesc. The returned XML or JSON text is
 * compared whole or in part, and DataSource.LastSql is read to see which stored procedure was sent
 * and with which arguments.
 */
using System;
using System.Data;
using System.Xml;
using COSystemLib;
using ReportManagerLib.ExcelReport;
using Xunit;
using static ReportManagerLib.Tests.Web;

namespace ReportManagerLib.Tests
{
    public class ExcelReportTests
    {
        /// <summary>
        /// The XML declaration that expected full XML strings start with; outputs are compared as
        /// whole strings, so its exact spacing matters.
        /// </summary>
        private const string Head = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";

        /// <summary>
        /// Row 1 is a project (IsLeaf 0, FatherID 0) and rows 2 and 3 are its leaves, so the
        /// expected XML nests both ds elements inside one project element; row 2's ParamsName
        /// values 票据号,合并 appear as para1 and para2.
        /// </summary>
        private static DataTable Sources()
        {
            return Table("System_ExcelReportDataSource", "DataSourceID:int,FatherID:int,DataSourceName,Tip,IsLeaf:int,DataURL,DescURL,Params,ParamsName",
                Row(1, 0, "收费", "收费报表", 0, "", "", "", ""),
                Row(2, 1, "票据", "", 1, "/Excel/Bill.aspx", "/Excel/BillDesc.aspx", "BillID,IsMerge", "票据号,合并"),
                Row(3, 1, "明细", "", 1, "/Excel/Detail.aspx", "/Excel/DetailDesc.aspx", "", ""));
        }

        [Fact]
        public void DataSourceXmlNestsAProjectsDataSources()
        {
            // With "/app" as the second Login argument, the expected URLs carry that prefix, so
            // /Excel/Bill.aspx becomes /app/Excel/Bill.aspx; row 3 has empty Params, so its ds has
            // no para attributes and keeps the double space.
            Login("", "/app");
            Sources();
            Assert.Equal(Head + "<data><project text=\"收费\" tip=\"收费报表\" >"
                + "<ds id=\"2\"  para1=\"票据号\"  para2=\"合并\"  dataURL=\"/app/Excel/Bill.aspx\" descURL=\"/app/Excel/BillDesc.aspx\">票据</ds>"
                + "<ds id=\"3\"  dataURL=\"/app/Excel/Detail.aspx\" descURL=\"/app/Excel/DetailDesc.aspx\">明细</ds>"
                + "</project></data>", new DataSourceCenter().GetDataSourceXml());
            // Query(3) is expected to return the row whose DataSourceID is 3.
            Assert.Equal("明细", new DataSourceCenter().Query(3).Rows[0]["DataSourceName"]);
        }

        [Fact]
        public void DataSourceXmlNestsSubProjectsAndKeepsTopLevelLeaves()
        {
            Login();
            DataTable sources = Sources();
            // Row 4 is a non-leaf under project 1, row 5 a leaf under row 4, and row 6 a leaf with
            // FatherID 0. Row 5 has Params a,b but only one ParamsName, 甲, and its expected ds has
            // no para attribute. A top-level leaf is expected after the last project as a bare ds.
            sources.Rows.Add(4, 1, "子项目", "子", 0, "", "", "", "");
            sources.Rows.Add(5, 4, "深层", "", 1, "/d.aspx", "/dd.aspx", "a,b", "甲");
            sources.Rows.Add(6, 0, "顶层", "", 1, "/t.aspx", "/tt.aspx", "", "");
            string xml = new DataSourceCenter().GetDataSourceXml();
            Assert.Contains("<project text=\"子项目\" tip=\"子\" ><ds id=\"5\"  dataURL=\"/d.aspx\" descURL=\"/dd.aspx\">深层</ds></project></project>", xml);
            Assert.EndsWith("</project><ds id=\"6\"  dataURL=\"/t.aspx\" descURL=\"/tt.aspx\">顶层</ds></data>", xml);
        }

        [Fact]
        public void DataSetsComeAsJsonOfTheTableOrProcedure()
        {
            Login();
            // GetDataSet is expected to read the user table for UserInfo, and a table named after
            // Charge_Bill_GetUsedMasterForAll, which DataSource hands back as that procedure's
            // result.
            Table("人事基本信息表", "UserID:int,UserName", Row(7, "张三"));
            Table("Charge_Bill_GetUsedMasterForAll", "BillNo", Row("B001"));
            ReportDataSet dataSet = new ReportDataSet();
            Assert.Equal("[{\"UserID\":7,\"UserName\":\"张三\"}]", dataSet.GetDataSet(EDataSourceType.UserInfo));
            Assert.Equal("[{\"BillNo\":\"B001\"}]", dataSet.GetDataSet(EDataSourceType.BillMasterInfo));
            // Numbers are written unquoted by DataSource.Literal, and the arguments appear in the
            // order they were added.
            Assert.Equal("Charge_Bill_GetUsedMasterForAll @RowID=0, @PrintType=1", DataSource.LastSql);
            // No table is set up for CouponsUseInfo, and the expected result is an empty string,
            // not "[]".
            Assert.Equal("", dataSet.GetDataSet(EDataSourceType.CouponsUseInfo));
        }

        [Fact]
        public void IsMergePicksTheBillProcedure()
        {
            Login();
            ReportDataSet dataSet = new ReportDataSet();
            // No procedure tables exist, so only LastSql is checked. IsMerge 2 picks ...MergePre,
            // 1 ...Merge and 0 the plain procedure. For sales bills, 2 is expected to give
            // ...SalesDisplayForAllMerge.
            dataSet.GetBillDetailInfo("12", "2");
            Assert.Equal("Charge_Bill_DisplayForAllMergePre @BillUsedID=12, @PrintType=1", DataSource.LastSql);
            dataSet.GetBillDetailInfo("12", "1");
            Assert.StartsWith("Charge_Bill_DisplayForAllMerge @", DataSource.LastSql);
            dataSet.GetBillDetailInfo("12", "0");
            Assert.StartsWith("Charge_Bill_DisplayForAll @", DataSource.LastSql);
            dataSet.GetSalesBillDetailInfo("12", "2");
            Assert.StartsWith("Charge_Bill_SalesDisplayForAllMerge @", DataSource.LastSql);
            dataSet.GetSalesBillDetailInfo("12", "0");
            Assert.StartsWith("Charge_Bill_SalesDisplayForAll @", DataSource.LastSql);
            dataSet.GetBillByChargeItemSum("12", "3,4");
            // The list "3,4" is passed as one string parameter, so Literal quotes it as '3,4'.
            Assert.Equal("Charge_Bill_DisplayForAll_ChargeItem @BillUsedID=12, @ChargeItemlist='3,4', @PrintType=1", DataSource.LastSql);
        }

        [Fact]
        public void ParamsAndChargeItemsAreReadFromTheirTables()
        {
            Login();
            // OrderId puts 保洁 (1) before 保安 (2), the reverse of insertion order, and the type-30
            // row must not appear; the expected JSON follows OrderId.
            Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue,ParamValueName,OrderId:int", Row("28", "1", "2", "保安", 2), Row("28", "2", "1", "保洁", 1), Row("30", "1", "9", "经理", 1));
            // Items are inserted as ID 2 then 1 and expected back sorted by ID, with ID renamed
            // ChargeItemID and Price left out.
            Table("Wygl_Charge_ChargeItem", "ID:int,ChargeItemName,Price:decimal", Row(2, "水费", 1m), Row(1, "物业费", 2m));
            ReportDataSet dataSet = new ReportDataSet();
            Assert.Equal("[{\"ParamValue\":\"1\",\"ParamValueName\":\"保洁\"},{\"ParamValue\":\"2\",\"ParamValueName\":\"保安\"}]", dataSet.GetParamsInfo("28"));
            Assert.Equal("[{\"ChargeItemID\":1,\"ChargeItemName\":\"物业费\"},{\"ChargeItemID\":2,\"ChargeItemName\":\"水费\"}]", dataSet.GetChargeItemInfo());
        }

        [Fact]
        public void DataSourceDescDescribesAFixedType()
        {
            Login();
            // CouponsUseSummary has a fixed column list in which CompanyID is the only column
            // expected with dataType int.
            Assert.Equal(Head + "<cols><col name=\"CompanyID\" dataType=\"int\">公司编号</col><col name=\"CompanyName\" dataType=\"String\">公司名称</col>"
                + "<col name=\"TotalSendAmount\" dataType=\"String\">发放金额</col><col name=\"TotalUseAmount\" dataType=\"String\">使用金额</col>"
                + "<col name=\"OwnerUseAmount\" dataType=\"String\">在本公司使用</col><col name=\"UseOtherAmount\" dataType=\"String\">在他公司使用</col>"
                + "<col name=\"OtherUseAmount\" dataType=\"String\">他公司发放在本公司使用</col></cols>",
                new ReportDataSourceDesc().GetDataSourceDesc(EDataSourceType.CouponsUseSummary));
            // Every type except Default must give well-formed XML, since LoadXml throws on
            // anything else and fails the test.
            foreach (EDataSourceType type in Enum.GetValues(typeof(EDataSourceType)))
            {
                if (type != EDataSourceType.Default)
                {
                    new XmlDocument().LoadXml(new ReportDataSourceDesc().GetDataSourceDesc(type));
                }
            }
        }

        [Fact]
        public void Switch303534021ChangesTheBillColumns()
        {
            Login();
            // ParamValue 0 keeps the column name 房号(车位号). The test later changes ParamValue on
            // this same DataTable and expects the next call to read the new value 1: the name
            // becomes 房号车位号, 分大写 appears and p303534021 becomes 1.
            DataTable param = Table("System_ParamValue", "ParamTypeID,ParamValueID,ParamValue", Row("303534021", "1", "0"));
            ReportDataSourceDesc desc = new ReportDataSourceDesc();
            string xml = desc.GetDataSourceDesc(EDataSourceType.BillMasterInfo);
            Assert.Contains("<col name=\"房号(车位号)\" dataType=\"String\">房号(车位号)</col>", xml);
            Assert.DoesNotContain("房号车位号", xml);
            param.Rows[0]["ParamValue"] = "1";
            xml = desc.GetDataSourceDesc(EDataSourceType.BillMasterInfo);
            Assert.Contains("<col name=\"房号车位号\" dataType=\"String\">房号车位号</col>", xml);
            Assert.Contains("<col name=\"分大写\" dataType=\"String\">分大写</col>", xml);
            Assert.Equal(1, desc.p303534021);
        }

        [Fact]
        public void DefaultDescIsReadForTheRequestedDataSource()
        {
            Login();
            // With no DataSourceID given, Default is expected to give an empty string.
            Assert.Equal(string.Empty, new ReportDataSourceDesc().GetDataSourceDesc(EDataSourceType.Default));

            // DataSourceID 8 is expected to select only rows with that ID, ordered by OrderID, so
            // Name (1) precedes Money (2) and row 3 (DataSourceID 9) is left out.
            Login("DataSourceID=8");
            Table("System_ExcelReportDataSourceDesc", "ID:int,DataSourceID:int,OrderID:int,Name,DataType,Value",
                Row(1, 8, 2, "Money", "double", "金额"), Row(2, 8, 1, "Name", "String", "姓名"), Row(3, 9, 1, "X", "String", "别的"));
            Assert.Equal(Head + "<cols><col name=\"Name\" dataType=\"String\">姓名</col><col name=\"Money\" dataType=\"double\">金额</col></cols>",
                new ReportDataSourceDesc().GetDataSourceDesc(EDataSourceType.Default));
        }
    }
}
