/*
 * Builds an XML tree of report data sources from the System_ExcelReportDataSource table.
 * GetDataSourceXml loads every row once through Query and emits the rows whose FatherID is 0.
 * GetChildDataSourceXml then walks down by FatherID over that same table. Each non-leaf row
 * becomes a project element wrapping its children, and each leaf row becomes a ds element built by
 * GetDsNodeXmlStr. Names, tips and URLs pass through SecurityElement.Escape before they are placed
 * in attributes or element text.
 */
using System;
using System.Data;
using System.Security;
using System.Text;
using COSystemLib;
using COSystemLib.Base;


namespace ReportManagerLib.ExcelReport
{
    /// <summary>
    /// 数据源创建者
    /// </summary>
    public class DataSourceCenter
    {
        /// <summary>
        /// projectTemp is left open; the caller appends the children and then the closing tag.
        /// dsTemp takes the ID, a prebuilt string of para attributes, the two URLs and the escaped
        /// name as element text.
        /// </summary>
        private string projectTemp = "<project text=\"{0}\" tip=\"{1}\" >";
        private string dsTemp = "<ds id=\"{0}\" {1} dataURL=\"{2}\" descURL=\"{3}\">{4}</ds>";
        /// <summary>
        /// This is read once when the object is constructed, so an instance must be created while
        /// HttpContext.Current is set. A root application ("/") gives an empty prefix, so a DataURL
        /// of "/x.aspx" stays "/x.aspx", while under "/app" it becomes "/app/x.aspx".
        /// </summary>
        private string iPath = System.Web.HttpContext.Current.Request.ApplicationPath == "/" ? "" : System.Web.HttpContext.Current.Request.ApplicationPath;

        /// <summary>
        /// 返回Xml格式的数据源列表
        /// </summary>
        /// <returns></returns>
        public string GetDataSourceXml()
        {

            DataTable dataSources = Query();
            StringBuilder dsNodeBuilder = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8"" ?><data>");
            if (dataSources != null)
            {
                // Only rows with FatherID 0 start the tree. A row whose FatherID matches no
                // DataSourceID is never reached by either method.
                DataRow[] rows =  dataSources.Select(" FatherID=0");
                for (int i = 0; i < rows.Length; i++)
                {
                    DataRow dr = rows[i];
                    int ID = PublicFuction.CNullToInt(dr["DataSourceID"]);
                    string name = PublicFuction.CNullToStr(dr["DataSourceName"]);
                    string tip = PublicFuction.CNullToStr(dr["Tip"]);
                    bool isLeaf = PublicFuction.CNullToInt(dr["IsLeaf"]) == 1;

                    // Any IsLeaf value other than 1 is treated as a folder. A folder row with no
                    // children still produces an empty project element.
                    if (!isLeaf)
                    {

                        dsNodeBuilder.Append(string.Format(projectTemp, SecurityElement.Escape(name), SecurityElement.Escape(tip)));
                        //加入子节点
                        dsNodeBuilder.Append(GetChildDataSourceXml(dataSources, ID));
                        dsNodeBuilder.Append("</project>");
                    }
                    else
                    {
                        dsNodeBuilder.Append(this.GetDsNodeXmlStr(dr, ID, name));
                    }
                }

            }
            dsNodeBuilder.Append("</data>");
            return dsNodeBuilder.ToString();
        }

        private string GetDsNodeXmlStr(DataRow dr, int ID, string name)
        {
            // The application path prefix is joined by plain concatenation, so the stored URLs are
            // expected to begin with a slash.
            string dataURL = this.iPath + PublicFuction.CNullToStr(dr["DataURL"]);
            string descURL = this.iPath + PublicFuction.CNullToStr(dr["DescURL"]);

            string[] Params = PublicFuction.CNullToStr(dr["Params"]).Split(new char[] { ',' });
            string[] ParamName = PublicFuction.CNullToStr(dr["ParamsName"]).Split(new char[] { ',' });
            string pString = "";
            // Para attributes are written only when both columns split to the same count;
            // otherwise the ds element gets none. Only the names are output, and the Params entry
            // merely decides whether a slot appears. Each number keeps its position, so Params
            // "a,,c" with names "x,y,z" yields para1="x" and para3="z". Two empty columns each
            // split to one empty entry and add nothing.
            if (Params.Length == ParamName.Length)
            {
                for (int i = 0; i < Params.Length; i++)
                {

                    if (!"".Equals(Params[i]))
                    {
                        pString = pString + " para" + (i + 1) + "=\"" + SecurityElement.Escape(ParamName[i]) + "\" ";
                    }

                }
            }


            return string.Format(this.dsTemp, ID, pString, SecurityElement.Escape(dataURL), SecurityElement.Escape(descURL), SecurityElement.Escape(name));
        }




        /// <summary>
        /// This is the recursive step of GetDataSourceXml for the rows under fatherID, making the
        /// same project or ds choice. The FatherID links must form a tree, because a row that is
        /// its own ancestor would recurse without end.
        /// </summary>
        private StringBuilder GetChildDataSourceXml(DataTable dt, int fatherID)
        {
            DataRow[] rows = dt.Select(" FatherID=" + fatherID);
            StringBuilder sb = new StringBuilder("");
            for (int i = 0; i < rows.Length; i++)
            {
                DataRow dr = rows[i];
                int ID = PublicFuction.CNullToInt(dr["DataSourceID"]);
                string name = PublicFuction.CNullToStr(dr["DataSourceName"]);
                string tip = PublicFuction.CNullToStr(dr["Tip"]);
                bool isLeaf = PublicFuction.CNullToInt(dr["IsLeaf"]) == 1;
                if (!isLeaf)
                {
                    sb.Append(string.Format(projectTemp, SecurityElement.Escape(name), SecurityElement.Escape(tip)));
                    //加入子节点
                    sb.Append(GetChildDataSourceXml(dt, ID));
                    sb.Append("</project>");
                }
                else
                {
                    sb.Append(this.GetDsNodeXmlStr(dr, ID, name));
                }
            }

            return sb;
        }

        /// <summary>
        /// 返回数据源列表
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable Query()
        {
            // WITH(NOLOCK) reads without taking shared locks, so rows that are mid-update may be
            // returned.
            string sql = @"select * from System_ExcelReportDataSource WITH(NOLOCK)";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 返回指定的数据源
        /// </summary>
        /// <param name="dataSourceID"></param>
        /// <returns></returns>
        public System.Data.DataTable Query(int dataSourceID)
        {
            // The ID is sent as a typed parameter. An unknown ID gives an empty table.
            string sql = @"select * from System_ExcelReportDataSource WITH(NOLOCK) where DataSourceID=@DataSourceID";
            ParameterList param = new ParameterList();
            param.addParameter("@DataSourceID", SqlDbType.Int, 0, dataSourceID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt;
        }

    }
}
