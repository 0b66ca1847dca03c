using System;
using System.Data;
using System.Text;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Web;
using System.Net;
using System.Text.RegularExpressions;

namespace ReportManagerLib
{
    /// <summary>
    /// Report类
    /// </summary>
    public class Report : BusinessBase
    {
        #region 构造函数

        /// <summary>
        /// Binds the business object to the System_ReportDefinition table, which add, update and
        /// deleteReport submit against. findReport fills this.dataSet from the same table, and
        /// ReportView reads that row back through Datatable and fieldByName.
        /// </summary>
        public Report()
            : base("System_ReportDefinition")
		{
		}
        #endregion

        /// <summary>
        /// Parallel arrays read only by ReportProc: in each procedure argument, every occurrence of
        /// ParameterName[j] is replaced by ParameterValue[j]. ParameterValue needs at least as many
        /// entries as ParameterName; an index past its end throws inside ReportProc's try block,
        /// which then returns null.
        /// </summary>
        public System.String[] ParameterName;
        public System.String[] ParameterValue;
        /// <summary>
        /// Rows per printed page in ReportReplace; 0 turns page cuts off. ReportView overwrites it
        /// with the definition's PageSize column when that is positive, and a [pagesize:n] marker
        /// in the template overwrites it again. A value from SetPageSize therefore only survives
        /// when neither is present.
        /// </summary>
        public int PgaeSize = 20;
        /// <summary>
        /// Appended unchanged to the end of every statement ReportSql runs, after the definition's
        /// SqlText, so it has to continue that statement (for example ' AND ...' or ' ORDER BY
        /// ...'). ReportProc does not use it.
        /// </summary>
        public string SqlCondition = string.Empty;//附加的sql语句

        /// <summary>
        /// 设置报表列表页每页数据的条数
        /// </summary>
        public void SetPageSize(int intPageSize)
        {
            this.PgaeSize = intPageSize;
        }

        //菜单ID
        private string MenuID = string.Empty;
        /// <summary>
        /// While MenuID is non-empty, ReportView ignores the report ID passed to it and calls
        /// findReport(MenuID, ReportName), which matches definitions of that menu whose name starts
        /// with ReportName.
        /// </summary>
        private string ReportName = string.Empty;
        /// <summary>
        /// 设置报表的菜单ID 回阅时调用
        /// </summary>

        public void SetMenuID(string menuID, string reportName)
        {
            // Both values stay on this instance, so every later ReportView call on the same object
            // uses the menu lookup until MenuID is set back to empty.
            this.MenuID = menuID;
            this.ReportName = reportName;
        }

        /// <summary>
        /// When non-empty, limits Query and findDefinitionList to definitions for this department
        /// (or for no department), and makes findReport(menuID, reportName) prefer this
        /// department's definition. Empty means no such filter. findDefinitionList and findReport
        /// call Equals on it, so it must not be set to null.
        /// </summary>
        private string _PrecinctID = string.Empty;
        public string PrecinctID
        {
            get
            {
                return _PrecinctID;
            }
            set
            {
                _PrecinctID = value;
            }
        }

        /// <summary>
        /// Read through IsDel0 only in ReportReplace's row loop, where decimal-typed columns pass
        /// through PublicFuction.CStrDelDot0 before insertion. Placeholders filled outside the row
        /// section, in page and footer text, get the plain ToString value.
        /// </summary>
        private bool isDel0 = false; //用于替换小数点后全部为0的情况
        public bool IsDel0
        {
            get { return isDel0; }
            set { isDel0 = value; }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' literal of the
            // concatenated SQL; for example, a'b becomes a''b. A null argument returns null, which
            // string concatenation then inserts as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 报表查询

        /// <summary>
        /// 独立sql语句查询
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable ReportSql(string sql)
        {
            // SqlCondition is appended before the length check, so a non-empty condition on its
            // own is still executed. An empty statement returns an empty table. Any exception
            // returns null, which ReportView shows as a query error rather than as 'no data'.
            sql = sql + SqlCondition;
            DataTable dt = new DataTable();
            try
            {
                if (sql.Length > 0)
                {
                    DataSource.Query(sql, null, dt);
                }

                return dt;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 存储过程查询数据
        /// </summary>
        public DataTable ReportProc(string Proc)
        {
            DataTable dt = new DataTable();//数据表
            // An empty call text returns an empty table, not null, so ReportView reports 'no data'
            // for it.
            if (Proc.Length < 1) { return dt; }
            try
            {
                // The text is split on single spaces, and the first non-empty piece is the
                // procedure name, kept with one trailing space. That piece is then cut out of Proc
                // at its first occurrence, which is the name itself, since only spaces can precede
                // it. For example, 'p_Rpt @Dept,@Kind' gives the name 'p_Rpt ' and leaves '
                // @Dept,@Kind'.
                string[] s = Proc.Trim().Split(' ');
                string strProcName = string.Empty;//存储过程名
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i].Length > 0)
                    {
                        strProcName = strProcName + s[i] + " ";
                        Proc = Proc.Remove(Proc.IndexOf(s[i]), s[i].Length);
                        break;
                    }
                }
                // Whatever follows the name is split on every comma, one piece per argument, so a
                // comma inside a quoted literal also splits it.
                string[] Parameters = Proc.Trim().Split(',');               

                // Arguments are added back only when ParameterName is set. When it is null, the
                // command is the bare procedure name and any arguments written in SqlText are left
                // out.
                if (ParameterName != null)
                {
                    for (int i = 0; i < Parameters.Length; i++)
                    {
                        for (int j = 0; j < ParameterName.Length; j++)
                        { 
                            // Each name is matched as literal text (Regex.Escape), ignoring case.
                            // The value comes from a match evaluator, so a '$' in it is inserted
                            // as-is rather than read as a substitution pattern. For example, the
                            // name '@dept' with the value '12' turns '@Dept' into '12'.
                            Parameters[i] = Regex.Replace(Parameters[i], Regex.Escape(ParameterName[j]), m => ParameterValue[j], RegexOptions.IgnoreCase); 
                        }
                        // Every argument gets a trailing comma; the last one is trimmed
                        // afterwards.
                        strProcName = strProcName + Parameters[i] + ",";
                    }
                }


                //去掉最后一个逗号
                if (strProcName.Length > 2 && strProcName.Substring(strProcName.Length - 1, 1).Equals(","))
                {
                    // Only one trailing comma is removed, and only when the text is longer than
                    // two characters. With no arguments, the command ends in the space left after
                    // the name.
                    strProcName = strProcName.Substring(0, strProcName.Length - 1);
                }
                // The assembled text, such as 'p_Rpt 12,@Kind', is sent as a plain command batch
                // with no separate parameters. Values in ParameterValue therefore carry their own
                // quotes when the procedure expects strings.
                COSystemLib.DataSource.Query(strProcName, null, dt);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 根据报表ID 得到报表的内容
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public string GetReportContent(long ReportID)
        {
            // Returns the stored template text as is, without expanding placeholders or applying
            // Convert. The numeric ID is concatenated into the SQL, and no matching row yields an
            // empty string.
            string Sqlstr = "Select ReportContent From System_ReportDefinition Where ID=" + ReportID;
            DataTable dt = new DataTable();
            DataSource.Query(Sqlstr, null, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["ReportContent"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据菜单ID 得到报表的内容
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public string GetReportContent(string MenuID)
        {
            // Goes through findDefinitionList, so the session user's department rights, the
            // company filter and PrecinctID all apply. Its descending ID order makes the newest
            // visible definition for the menu win. It needs Session["UserID"] to be set.
            DataTable dt = findDefinitionList(MenuID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["ReportContent"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据菜单ID 传入数据集 得到报表的内容
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public string GetReportContent(string MenuID, DataTable dt)
        {
            // Renders the newest visible definition for the menu through ReportView. ReportView
            // may still replace dt when that definition has IsSql set, and if SetMenuID was called
            // it looks up by the stored MenuID instead of this ID.
            DataTable dtTemp = findDefinitionList(MenuID);
            if (dtTemp.Rows.Count > 0)
            {
                return ReportView(dtTemp.Rows[0]["ID"].ToString(), dt);
            }
            return string.Empty;
        }



        /// <summary>
        /// 传入模板内容 数据集替代内容里边的标签
        /// </summary>
        public string ReportContentView(string Content, DataTable dt)
        {
            // Renders a template supplied by the caller without loading a definition.
            // ReportReplace writes the pages into strOutText, and Convert then fills the global
            // placeholders once. A table with no rows produces an empty string.
            StringBuilder strOutText = new StringBuilder();
            ReportReplace(ref strOutText, Content, dt);
            return Convert(strOutText.ToString());
        }

        /// <summary>
        /// Expands a template against dt and appends the result to strOutText. Placeholders are
        /// column names in parentheses, such as (Amount). The repeated section is the whole table
        /// row around [begin]...[end]: from the last '&lt;tr' before [begin] to the '&gt;' closing
        /// the first '/tr&gt;' after [end]. Each full page is written from the template without its
        /// footer row; the last, or only, page is written from the template with the footer row
        /// kept.
        /// </summary>
        private string ReportReplace(ref StringBuilder strOutText, string Content, DataTable dt)
        {
            int i = Content.IndexOf("[begin]");
            int j = Content.IndexOf("[end]");

            // A [begin] that is missing or at index 0 leaves strBegin empty and startIndex at -1,
            // which sends the section extraction to its whole-template fallback.
            String strBegin = i <= 0 ? "" : Content.Substring(0, i);
            int startIndex = strBegin.ToLower().LastIndexOf("<tr");

            // When [end] is missing (j = -1) or at index 0, the search for '/tr>' runs over the
            // whole template instead of only the text after [end].
            String strEnd = Content.Length - j <= 0 || j <= 0 ? Content : Content.Substring(j, Content.Length - j);
            int endIndex = strEnd.ToLower().IndexOf("/tr>");

            i = startIndex;

            // j becomes the absolute index of the '/' in '/tr>', so adding 4 takes the section
            // through its '>'. For example, with '<tr' at 40, [end] at 90 and '/tr>' 8 characters
            // later, j = 98 and the section is Substring(40, 62), ending at index 101.
            j = j + endIndex;

            // If no start was found, or the computed length is not positive, the whole template is
            // used as the row section.
            String str_section = ((j - i + 4 <= 0) || (i <= 0)) ? Content : Content.Substring(i, j - i + 4);

            //定义列表页的每页记录数
            int iPageSize = Content.IndexOf("[pagesize:");
            // A '[pagesize:n]' marker sets the rows per page. The text after its 10-character
            // prefix, up to the next ']', is converted, so '[pagesize:15]' gives 15, and only a
            // positive result replaces PgaeSize. The marker is removed from Content after
            // str_section has already been cut. It is not recognised at index 0, because IndexOf
            // must be greater than 0.
            if (iPageSize > 0)
            {
                int jPageSize = Content.IndexOf("]", iPageSize);
                if (jPageSize > 0)
                {
                    int GetPageSize = PublicFuction.CStrToInt(Content.Substring(iPageSize + 10, jPageSize - iPageSize - 10));
                    this.PgaeSize = GetPageSize > 0 ? GetPageSize : this.PgaeSize;
                    Content = Content.Remove(iPageSize, jPageSize - iPageSize + 1);
                }
            }
            

            // contents keeps the template as it is now, footer row included, and is used for the
            // last page. Content loses the footer row below and is used for every earlier page, so
            // when that cut succeeds the footer appears only at the end.
            String contents = Content;

            //合计开始及结束的标识
            int iNumberGroupBegin = Content.IndexOf("[beginfooter]");
            int iNumberGroupEnd = Content.IndexOf("[endfooter]");
            // The footer is the whole row around [beginfooter]...[endfooter], bounded the same way
            // as the row section, but with case-sensitive searches for '<tr' and '/tr>'. It is cut
            // from Content only when both markers and both row bounds are found past index 0;
            // otherwise earlier pages keep it.
            if (iNumberGroupBegin > 0 && iNumberGroupEnd > 0)
            {
                string s1 = Content.Substring(0, iNumberGroupBegin);
                string s2 = Content.Substring(iNumberGroupEnd, Content.Length - iNumberGroupEnd);
                int begin = s1.LastIndexOf("<tr");
                int end = s2.IndexOf("/tr>");
                if (begin > 0 && end > 0)
                {
                    Content = Content.Substring(0, begin) + s2.Substring(end + 4, s2.Length - end - 4);
                }
            }

            // Collects the filled rows of the current page and is emptied after each page is
            // written.
            StringBuilder strText = new StringBuilder();
            DataTable dtTenantConfig = new DataTable();
            // This lookup runs on every render. When a System_Company row with CompanyID '49'
            // exists and the loaded definition's ReportName equals the fixed name below,
            // strplatformopenid becomes "49". Earlier pages are then written without page-break
            // paragraphs, and the last page has class="PageNext" removed.
            string sqlTenantConfig = "select 1 from System_Company where  CompanyID='49'";
            COSystemLib.DataSource.Query(sqlTenantConfig, null, dtTenantConfig);
            string strplatformopenid = "";
            if (this.fieldByName("ReportName") != null && this.fieldByName("ReportName").ToString() == "事务明细表-滨江专用" && dtTenantConfig.Rows.Count > 0)
            {
                strplatformopenid = "49";
            }
            // Each data row appends a fresh copy of the section and fills it. The replacements run
            // over the whole page buffer, but earlier copies have no placeholders left, so only
            // the new copy changes.
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                strText.Append(str_section);
                for (int l = 0; l < dt.Columns.Count; l++)
                {

                    // The '> 0' test never matches a placeholder at index 0. The section starts
                    // with '<tr' whenever its bounds were found, so this only matters with the
                    // whole-template fallback.
                    if (strText.ToString().IndexOf("(" + dt.Columns[l].ColumnName + ")") > 0)
                    {
                        // Empty values, including DBNull (whose ToString is empty), are written as
                        // &nbsp; so the cell still has content.
                        if (!dt.Rows[k][l].ToString().Equals(""))
                        {
                            if (this.IsDel0 && dt.Columns[l].DataType.ToString().Equals("System.Decimal"))
                            {
                                strText = strText.Replace("(" + dt.Columns[l].ColumnName + ")", PublicFuction.CStrDelDot0(dt.Rows[k][l].ToString()));
                            }
                            else
                            {
                                strText = strText.Replace("(" + dt.Columns[l].ColumnName + ")", dt.Rows[k][l].ToString());
                            }
                        }
                        else
                        {
                            strText = strText.Replace("(" + dt.Columns[l].ColumnName + ")", "&nbsp;");
                        }
                    }
                }

                // (RowNumber) is the 1-based position in the whole result and is not reset per
                // page: with 20 rows per page, the first row of page 2 is numbered 21.
                strText = strText.Replace("(RowNumber)", (k + 1).ToString());

                //== 判断列表分页
                if (PgaeSize != 0 && (k + 1) % PgaeSize == 0 && k != dt.Rows.Count - 1)
                {
                    // Reached after every PgaeSize-th row unless that row is the last one, which
                    // the final-row branch handles instead. For example, 45 rows at 20 per page
                    // give cuts after rows 20 and 40 (k = 19, 39), then the last 5 rows go out
                    // with the footer; exactly 40 rows give one cut and no empty last page. A full
                    // page is the footer-less template with the section swapped for this page's
                    // rows. Placeholders outside the section, such as header fields, take values
                    // from row k, the page's last row.
                    string StrContentTemp = Content;
                    StrContentTemp = StrContentTemp.Replace(str_section, strText.ToString());
                    StrContentTemp = StrContentTemp.Replace("[begin]", "").Replace("[end]", "");

                    for (int l = 0; l < dt.Columns.Count; l++)
                    {
                        if (StrContentTemp.IndexOf("(" + dt.Columns[l].ColumnName + ")") > 0)
                        {
                            StrContentTemp = StrContentTemp.Replace("(" + dt.Columns[l].ColumnName + ")", dt.Rows[k][l].ToString());
                        }
                    }

                    strOutText.Append(StrContentTemp);

                    if (strplatformopenid != "49")
                    {
                        // A paragraph with page-break-after forces a new printed page between
                        // report pages.
                        strOutText.Append("<p style=\"PAGE-BREAK-AFTER: always;\"></p>");
                    }

                    // The section is recut from the current Content, which no longer has the
                    // page-size marker or the footer row. Later pages therefore search for text
                    // taken from the same template they are substituted into.
                    i = Content.IndexOf("[begin]");
                    j = Content.IndexOf("[end]");

                    strBegin = i <= 0 ? "" : Content.Substring(0, i);
                    startIndex = strBegin.ToLower().LastIndexOf("<tr");

                    strEnd = Content.Length - j <= 0 || j <= 0 ? Content : Content.Substring(j, Content.Length - j);
                    endIndex = strEnd.ToLower().IndexOf("/tr>");

                    i = startIndex;

                    j = j + endIndex;

                    str_section = ((j - i + 4 <= 0) || (i <= 0)) ? Content : Content.Substring(i, j - i + 4);
                    strText.Remove(0, strText.Length);
                }

                // The last data row writes the final page from contents, which still holds the
                // footer row.
                if (k == dt.Rows.Count - 1)
                {
                    // string.Replace throws on an empty search string, so an empty section leaves
                    // contents unchanged.
                    contents = str_section.Equals("") ? str_section : contents.Replace(str_section, strText.ToString());

                    contents = contents.Replace("[begin]", "").Replace("[end]", "");

                    // The footer markers are removed, but the footer row stays. It and any other
                    // placeholders outside the section are filled from the last data row by the
                    // loop that follows.
                    contents = contents.Replace("[beginfooter]", "").Replace("[endfooter]", "");

                    for (int l = 0; l < dt.Columns.Count; l++)
                    {
                        if (contents.IndexOf("(" + dt.Columns[l].ColumnName + ")") > 0)
                        {
                            contents = contents.Replace("(" + dt.Columns[l].ColumnName + ")", dt.Rows[k][l].ToString());
                        }
                    }

                    if (strplatformopenid == "49")
                    {
                        // For the same case that suppresses page-break paragraphs, the
                        // class="PageNext" attribute is stripped from the final page.
                        contents = contents.Replace("class=\"PageNext\"", "");
                    }

                    strOutText.Append(contents);

                }
            }
            return Convert(strOutText.ToString());
        }
        /// <summary>
        /// 根据报表ID 通用替换
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public string ReportView(string ReportID, DataTable dt)
        {
            // Loads a definition, gets its data and renders it. Every failure returns a
            // ReportError notice at once, without Convert. ReportID is used only when MenuID is
            // empty, and it is concatenated into the SQL as a number.
            StringBuilder strOutText = new StringBuilder();

            if (MenuID == string.Empty)
                findReport(ReportID);
            else
                findReport(MenuID, this.ReportName);


            if (!(this.Datatable == null || this.Datatable.Rows.Count < 1))
            {
                // IsSql '1' runs SqlText as a statement through ReportSql, with SqlCondition
                // appended. '2' treats SqlText as a procedure call through ReportProc. Any other
                // value, or an empty SqlText, keeps the caller's dt. dt.Clear() empties the
                // caller's table before the local variable is pointed at the new result, so
                // whenever SqlText is used the caller's own table ends up empty.
                switch (this.fieldByName("IsSql").ToString().Trim())
                {
                    case "1":
                        if (this.fieldByName("SqlText").ToString().Trim().Length > 0)
                        {
                            dt.Clear();
                            dt = ReportSql(this.fieldByName("SqlText").ToString().Trim());
                        }
                        break;
                    case "2":
                        if (this.fieldByName("SqlText").ToString().Trim().Length > 0)
                        {
                            dt.Clear();
                            dt = ReportProc(this.fieldByName("SqlText").ToString().Trim());
                        }
                        break;
                }

                // The checks run in order: no template text, then a null table (a query failure),
                // then zero rows. Each returns its own message.
                if (this.fieldByName("ReportContent") != null)
                {
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            // A positive PageSize column overrides PgaeSize; a [pagesize:n] marker
                            // in the template can still override it inside ReportReplace.
                            if (this.fieldByName("PageSize") != null && PublicFuction.CNullToInt(this.fieldByName("PageSize")) > 0)
                            {
                                this.PgaeSize = PublicFuction.CNullToInt(this.fieldByName("PageSize"));
                            }
                            string Content = this.fieldByName("ReportContent") != null ? this.fieldByName("ReportContent").ToString() : "";
                            ReportReplace(ref strOutText, Content, dt);
                        }
                        else
                        {
                            strOutText.Append(ReportError("对不起，没有您要查询的数据！"));
                            return strOutText.ToString();
                        }
                    }
                    else
                    {
                        strOutText.Append(ReportError("对不起，查询出错了！"));
                        return strOutText.ToString();
                    }
                }
                else
                {
                    strOutText.Append(ReportError("查询出错了！系统还没有设置此报表模板！"));
                    return strOutText.ToString();
                }
            }
            else
            {
                strOutText.Append(ReportError("对不起，系统还未设置此报表！"));
                return strOutText.ToString();
            }

            // Convert fills the global placeholders once, over all pages.
            return Convert(strOutText.ToString());
        }

        /// <summary>
        /// Expands a named row block, such as BeginName '[Task]' with a matching EndName, padding
        /// with blank rows up to BlankRow, and returns the changed Content without Convert. Content
        /// comes back untouched when BeginName is absent. Otherwise EndName must occur after it and
        /// a '&lt;tr' must precede it, because there is no fallback as in ReportReplace.
        /// </summary>
        public string ReplaceBeginEndBySelf(string Content, string BeginName, string EndName, DataTable dt, int BlankRow)
        {
            int i = Content.IndexOf(BeginName);
            if (i < 0) return Content;
            int j = Content.IndexOf(EndName);

            String strBegin = Content.Substring(0, i);
            int startIndex = strBegin.ToLower().LastIndexOf("<tr");

            String strEnd = Content.Substring(j, Content.Length - j);
            int endIndex = strEnd.ToLower().IndexOf("/tr>");

            i = startIndex;

            j = j + endIndex;

            String str_section = Content.Substring(i, j - i + 4);
            StringBuilder strText = new StringBuilder();
            string strTemp;

            // BlankRow_new is the larger of the row count and BlankRow: 3 rows with BlankRow 5
            // give 5, and 8 rows give 8. It feeds the rowspan values set at the end.
            int BlankRow_new = dt.Rows.Count > 0 ? dt.Rows.Count : BlankRow;
            BlankRow_new = BlankRow_new < BlankRow ? BlankRow : BlankRow_new;

            // The begin name without brackets forms ids that are later replaced by rowspan
            // attributes. For '[Task]', id="(Task.RowSpan)" becomes rowspan="8" when BlankRow_new
            // is 8, and the +1 and +2 forms become 9 and 10.
            string beginname_RowSpan = "id=\"(" + BeginName.Replace("[", "").Replace("]", "") + ".RowSpan)\"";
            string beginname_RowSpan1 = "id=\"(" + BeginName.Replace("[", "").Replace("]", "") + ".RowSpan+1)\"";
            string beginname_RowSpan2 = "id=\"(" + BeginName.Replace("[", "").Replace("]", "") + ".RowSpan+2)\"";
            if (dt.Rows.Count > 0)
            {
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    strTemp = str_section;
                    for (int l = 0; l < dt.Columns.Count; l++)
                    {
                        // These four column names are passed through PublicFuction.CDateToEmpty.
                        // The test is a substring search in the list, so a column named, for
                        // example, 'StartDate' or 'EndDate' also matches.
                        if ("PlansStartDate,PlansEndDate,ActualStartDate,ActualEndDate".IndexOf(dt.Columns[l].ColumnName) >= 0)
                            strTemp = strTemp.Replace("(" + dt.Columns[l].ColumnName + ")", PublicFuction.CDateToEmpty(dt.Rows[k][l].ToString()));
                        else
                            strTemp = strTemp.Replace("(" + dt.Columns[l].ColumnName + ")", dt.Rows[k][l].ToString());
                    }

                    // Placeholders such as (Task.RowNumber) get the 1-based row position.
                    strTemp = strTemp.Replace("(" + BeginName.Replace("[", "").Replace("]", "") + ".RowNumber)", (k + 1).ToString());
                    strText.Append(strTemp);
                }

                // Pads with blank copies from the row count up to BlankRow, clearing placeholders
                // and continuing the numbering: 3 rows with BlankRow 5 add rows numbered 4 and 5.
                // Nothing is added once the rows reach BlankRow.
                for (int k = dt.Rows.Count; k < BlankRow; k++)
                {
                    strTemp = str_section;
                    for (int l = 0; l < dt.Columns.Count; l++)
                    {
                        strTemp = strTemp.Replace("(" + dt.Columns[l].ColumnName + ")", string.Empty);
                    }

                    strTemp = strTemp.Replace("(" + BeginName.Replace("[", "").Replace("]", "") + ".RowNumber)", (k + 1).ToString());
                    strText.Append(strTemp);
                }
            }
            else
            {
                // With no data, BlankRow blank rows are written; BlankRow 0 removes the section
                // entirely.
                for (int k = 0; k < BlankRow; k++)
                {
                    strTemp = str_section;
                    for (int l = 0; l < dt.Columns.Count; l++)
                    {
                        strTemp = strTemp.Replace("(" + dt.Columns[l].ColumnName + ")", "");
                    }

                    strTemp = strTemp.Replace("(" + BeginName.Replace("[", "").Replace("]", "") + ".RowNumber)", (k + 1).ToString());
                    strText.Append(strTemp);
                }
            }

            // Every occurrence of the section text is replaced. The markers are then removed and
            // the rowspan ids filled.
            Content = Content.Replace(str_section, strText.ToString());
            Content = Content.Replace(BeginName, "").Replace(EndName, "");
            Content = Content.Replace(beginname_RowSpan, "rowspan=\"" + BlankRow_new.ToString() + "\"");
            Content = Content.Replace(beginname_RowSpan1, "rowspan=\"" + (BlankRow_new + 1).ToString() + "\"");
            Content = Content.Replace(beginname_RowSpan2, "rowspan=\"" + (BlankRow_new + 2).ToString() + "\"");
            return Content;
        }


        public string ReportError(string ErrorMsg)
        {

            // Builds a self-contained notice: the message sits in a fieldset with a link that
            // closes the window, and a script closes the window after 8000 ms. ErrorMsg goes into
            // the markup as given.
            StringBuilder strOutText = new StringBuilder();
            strOutText.Append("<br><fieldset style='width:320; height:180' align=center><legend>&nbsp;提示信息&nbsp;</legend><br><div align=center ><span style=\"color:red;font-size:16px;\">" + ErrorMsg + "</span><br><br><br><div><a href='javascript:window.close();' style=\"text-decoration:underline;\">关闭窗口</a>, 或八秒后自动关闭</div><br><br></fieldset> ");
            strOutText.Append("<script>window.setTimeout(\"window.close()\",8000);</script>");
            return strOutText.ToString();
        }

        /// <summary>
        /// 根据报表ID 报表中传入变量return string
        /// </summary>
        public string ReportView(string ReportID, DataTable dt, string paramter)
        {
            //'格式化参数 0="123"|1="a"|2="c"|3="d"
            string reportcontenttext = this.ReportView(ReportID, dt);
            // Renders first, then applies literal replacements to the HTML. Each '|'-separated
            // piece is split on '=', pieces without '=' are skipped, and args[0] is replaced
            // everywhere by args[1]. Text after a second '=' is dropped, and a short key such as 0
            // also matches inside other text. The replacements also apply to a ReportError notice
            // if rendering failed.
            string[] arrayparamter = paramter.Split('|');
            if (arrayparamter.Length > 0)
            {
                for (int i = 0; i < arrayparamter.Length; i++)
                {
                    string strparamter = arrayparamter[i];
                    string[] args = strparamter.Split('=');
                    if (args.Length < 2) continue;
                    reportcontenttext = reportcontenttext.Replace(args[0], args[1]);
                }
            }
            return reportcontenttext;

        }
        #endregion


        #region 根据查询条件获得报表字段

        /// <summary>
        ///  根据查询条件获得菜单列表
        /// </summary>
        public DataTable ReportMenuList(string strWhere, string strDeclare)
        {
            #region===SQL语句

            // Lists every menu with an IsSet flag ('已设置' or '未设置'). A menu counts as set when it
            // has a report definition, or when a System_Menu_Middle entry's MenuID minus its last
            // two characters equals it; for example, the entry '101005' counts for menu '1010'.
            string sqlStr =
            " Select A.*, \n case when (B.CountNum>0 or C.CountNum>0) then '已设置' else '未设置' end as IsSet \n" +
            " From System_Menu A \n" +
            " Left Join (Select MenuID ,Count(ID) As CountNum From System_ReportDefinition Group By MenuID) B on A.MenuID=B.MenuID \n" +
            " Left Join (select substring(MenuID,1,len(MenuID)-2) MenuID, count(*) CountNum from System_Menu_Middle where len(MenuID) > 0 group by substring(MenuID,1,len(MenuID)-2)) C on A.MenuID=C.MenuID \n" +
            " Where 1 = 1 \n";

            #endregion

            #region===查询条件

            // strDeclare goes in front of the SELECT so that declarations come first. strWhere
            // follows 'Where 1 = 1' and must start with its own AND or OR.
            if ((strDeclare != null) && !(strDeclare.Equals("")))
                sqlStr = strDeclare + " \n" + sqlStr;
            if ((strWhere != null) && !(strWhere.Equals("")))
                sqlStr = sqlStr + " \n" + strWhere;
            sqlStr = sqlStr + " ORDER BY A.MenuID ";

            #endregion
            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据报表ID查询出来
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public DataTable findReportBilingual(string MenuID)
        {
            string sqlStr =
            " Select * \n" +
            " From System_ReportBilingual A \n";

            // A null or empty MenuID returns every row of System_ReportBilingual.
            if (!(MenuID == null || MenuID.Equals("")))
            {
                sqlStr = sqlStr + " Where MenuID='" + EscapeSql(MenuID) + "' \n";
            }

            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据查询条件获得报表列表
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public DataTable ReportDefinitionList(string MenuID)
        {
            #region===SQL语句

            // The constant ItemID column gives definition rows and the function-item rows added
            // below the same shape. An empty MenuID lists all definitions, newest first.
            string sqlStr =
            " Select A.ID, A.ReportName, A.CreateDateTime, B.MenuName, ItemID = '',\n" +
            " case when A.IsSys=1 then '是' else '否' end as IsSysSet \n" +
            " From System_ReportDefinition A \n" +
            " Left Join System_Menu B on A.MenuID=B.MenuID  \n";

            if (!(MenuID == null || MenuID.Equals("")))
            {
                sqlStr = sqlStr + " Where A.MenuID='" + EscapeSql(MenuID) + "' \n";
            }
            sqlStr = sqlStr + " ORDER BY A.CreateDateTime Desc ";

            #endregion

            #region === 添加报表功能项目组合 ===

            DataTable dt = new DataTable();
            //报表
            DataSource.Query(sqlStr, null, dt);

            // Second source: child menus whose MenuID starts with MenuID and is longer, joined to
            // System_Menu_Middle rows with a non-empty ItemID. With an empty MenuID the pattern is
            // '%' and the length test is > 0, so every such menu qualifies.
            sqlStr = @"select a.MenuName, b.ItemID, b.CreationDate from System_Menu a
left join System_Menu_Middle b on b.MenuID = a.MenuID
where a.MenuID like '" + EscapeSql(MenuID) + @"%' and len(a.MenuID) > " + (MenuID ?? "").Length + " and len(isnull(b.ItemID,'')) > 0";
            DataTable dtMiddle = new DataTable();
            DataSource.Query(sqlStr, null, dtMiddle);
            //功能项目组合
            foreach (DataRow dr in dtMiddle.Rows)
            {
                string menuName = dr["MenuName"].ToString();
                string itemID = dr["ItemID"].ToString();
                string creationDate = dr["CreationDate"].ToString();

                // Each added row gets a synthetic ID one above the current maximum, recomputed
                // after each add, or 1 for an empty table; with IDs up to 57, the added rows get
                // 58, 59 and so on. These rows do not come from System_ReportDefinition, and they
                // stay at the end, outside the date ordering.
                long id = 1;
                if (dt.Rows.Count > 0)
                {
                    id = long.Parse(dt.Compute("max(ID)", "").ToString()) + 1;
                }
                DataRow newRow = dt.NewRow();
                newRow["ID"] = id;
                newRow["ReportName"] = menuName;
                newRow["CreateDateTime"] = PublicFuction.CStrToDate(creationDate);
                newRow["MenuName"] = menuName;
                newRow["IsSysSet"] = "否";
                newRow["ItemID"] = itemID;
                dt.Rows.Add(newRow);
            }
            #endregion

            return dt;
        }

        /// <summary>
        /// 得到数据二维视图
        /// </summary>
        public DataTable Query(string Condition)
        {
            #region === 登陆系统权限 ===
            // Returns a narrow column set for definitions whose CompanyID (null read as 0) is 0 or
            // appears in System_Company. Condition is appended after the closing parenthesis, so
            // it must start with AND.
            string sqlStr =
 @" Select 
                ID,MenuID,ReportName,IsDefault,IsSys,ReportServerUrl,FineReportURL,ReportType
                From System_ReportDefinition WITH(NOLOCK) 
                Where IsNull(CompanyID,0) IN (
                    Select 0 As CompanyID 
                    union 
                    Select IsNull(CompanyID,0) As CompanyID From System_Company  WITH(NOLOCK)
                )";

            sqlStr = sqlStr + Condition;

            // A set PrecinctID keeps only definitions with no department (null read as '0') or
            // with that department.
            if (!string.IsNullOrEmpty(PrecinctID))
            {
                sqlStr = sqlStr + string.Format(@" And IsNull(DepartmentID,'0') IN( 
                        Select '0' As ID 
                        union 
                        Select '{0}' As ID 
                    )", EscapeSql(PrecinctID));
            }
            sqlStr = sqlStr + " ORDER BY ID  ";
            #endregion

            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据菜单ID查询出来
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public DataTable findDefinitionList(string MenuID)
        {
            // Selects every definition for the menu that the signed-in user may see, highest ID
            // first, so callers that take Rows[0] get the newest one.
            string sqlStr =
            " Select *  From System_ReportDefinition WITH(NOLOCK)  ";

            if (!(MenuID == null || MenuID.Equals("")))
            {
                sqlStr = sqlStr + " Where MenuID='" + EscapeSql(MenuID) + "' \n";
            }

            #region === 登陆系统权限 ===
            // Department rights: DepartmentID is null or 0, or it is the ID of a top-level
            // CRM_HouseInfo row (ParentID = 0) linked to one of the user's CRM_OperatorHouse rows.
            // AncestorID holds '|'-delimited IDs. A house is linked when the operator row's
            // AncestorID contains '|id|', when it is the operator row's HouseID, or when its own
            // AncestorID contains that HouseID. The user comes from Session["UserID"], which must
            // be set.
            string eleStr = @" And IsNull(DepartmentID,'0') IN( 
                    Select 0 As ID union Select A.ID From CRM_HouseInfo A WITH(NOLOCK) 
                    inner join CRM_OperatorHouse b WITH(NOLOCK) 
                    on b.AncestorID like '%|'+convert(varchar(20),a.id)+'|%' 
                    or (a.id=b.HouseID) 
                    or a.AncestorID like +'%|'+convert(varchar(20),b.HouseID)+'|%' 
                    where b.OperatorCode = '" + EscapeSql(System.Web.HttpContext.Current.Session["UserID"].ToString()) + @"' And A.ParentID=0 
                    ) 
                    ";
            sqlStr = sqlStr + eleStr;
            // Same company filter as Query: CompanyID, with null read as 0, must be 0 or a company
            // in System_Company.
            sqlStr = sqlStr + @" And IsNull(CompanyID,0) IN (
     Select 0 As CompanyID union 
     Select IsNull(CompanyID,0) As CompanyID From System_Company WITH(NOLOCK) 
    )
";


            // With a PrecinctID, a definition qualifies when its DepartmentID is that precinct. It
            // also qualifies when it has no department but has a branch company whose child
            // departments, from FN_System_Department_ChildrenAll, include the precinct, or when it
            // has neither a department nor a branch company.
            if (!PrecinctID.Equals(string.Empty))//如果包含在当前授权中
            {
                sqlStr = sqlStr + @" AND (
                    ISNULL(DepartmentID,'0') <> '0' AND DepartmentID = '" + EscapeSql(PrecinctID) + @"' 
                    " + @"
		            OR ISNULL(DepartmentID,'0') = '0' AND ISNULL(BranchCompanyID,'0') <> '0' AND '" + EscapeSql(PrecinctID) + @"' IN (SELECT DepartmentID FROM FN_System_Department_ChildrenAll(BranchCompanyID)) 
                    " + @"
                    OR ISNULL(DepartmentID,'0') = '0' AND ISNULL(BranchCompanyID,'0') = '0' AND ISNULL(DepartmentID,'0') IN( Select '0' As ID union Select '" + EscapeSql(PrecinctID) + @"' As ID))";
            }
            #endregion
            sqlStr = sqlStr + " ORDER BY ID Desc ";

            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据查询条件获得报表列表
        /// </summary>
        /// <param name="MenuID"></param>
        /// <returns></returns>
        public DataTable QueryAll(string Condition)
        {
            // Returns all columns of all definitions, with Condition appended after 'Where 1=1',
            // so Condition starts with AND. Unlike Query and findDefinitionList, it adds no
            // company, department or precinct filter.
            string sqlStr =
            " Select A.* \n" +
            " From System_ReportDefinition A WITH(NOLOCK) Where 1=1 ";

            if (!(Condition == null || Condition.Equals("")))
            {
                sqlStr = sqlStr + Condition + " \n";
            }

            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }

        public DataTable findDefinitionByCondition(string Condition)
        {
            string sqlStr =
            " Select * \n" +
            " From System_ReportDefinition WITH(NOLOCK) ";

            // There is no WHERE here, so Condition has to supply it. An empty Condition returns
            // null instead of a table.
            if (!(Condition == null || Condition.Equals("")))
            {
                sqlStr = sqlStr + Condition + " \n";
            }
            else { return null; }


            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            return dt;
        }
        /// <summary>
        /// 判断报表是否系统报表
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public bool SecherReportIsSys(string ReportID)
        {
            // Returns true when a definition with this ID has IsSys = 1; deleteReport excludes
            // such rows.
            string sqlStr =
            @"Select * from System_ReportDefinition WITH(NOLOCK) ";

            if (!(ReportID == null || ReportID.Equals("")))
            {
                sqlStr = sqlStr + " Where ID='" + EscapeSql(ReportID) + "' And  IsSys=1 \n";
            }

            DataTable dt = new DataTable();
            DataSource.Query(sqlStr, null, dt);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据报表ID查找该报表信息
        /// </summary>
        /// <param name="ReportID">报表ID</param>
        /// <returns></returns>
        public virtual ReturnCode findReport(string ReportID)
        {
            // Loads the definition into this.dataSet for ReportView and returns the query's
            // ReturnCode. The ID is inserted without quotes, so it has to be numeric text.
            string sqlStr =
            " Select *  From System_ReportDefinition  WITH(NOLOCK)\n" +
            " Where ID=" + ReportID + "  \n";
            ReturnCode rc = DataSource.Query(sqlStr, null, this.dataSet);
            return rc;
        }

        /// <summary>
        /// 根据报表ID查找该报表信息
        /// </summary>
        /// <param name="ReportID">报表ID</param>
        /// <returns></returns>
        public virtual ReturnCode findReport(string menuID, string reportName)
        {
            // Matches definitions of the menu whose ReportName starts with reportName (LIKE
            // 'name%'), so several rows can come back.
            string sqlStr =
            " Select *  From System_ReportDefinition WITH(NOLOCK) \n" +
            " Where MenuID='" + EscapeSql(menuID) + "' And  ReportName Like '" + EscapeSql(reportName) + "%' \n";
            if (!PrecinctID.Equals(string.Empty))//优先显示当前管理处
            {
                // With a PrecinctID, the query becomes a T-SQL IF batch. If no matching definition
                // belongs to that department, all matches are returned; otherwise only that
                // department's are. For example, if menu M has one definition for department 7 and
                // one for no department, PrecinctID 7 returns only the first and PrecinctID 9
                // returns both.
                sqlStr = " IF Not Exists(" + sqlStr + " And DepartmentID='" + EscapeSql(PrecinctID) + @"') 
Begin 
" + sqlStr + @"
End 
Else 
Begin 
" + sqlStr + " And DepartmentID='" + EscapeSql(PrecinctID) + @"' 
End";
            }


            ReturnCode rc = DataSource.Query(sqlStr, null, this.dataSet);
            return rc;
        }

        #endregion

        #region Convert 回阅页,列表页转换方法

        ///<summary>
        ///将在回阅页，列表页使用的标签替换成指定的内容
        ///标签为形式 {...} =>中的内容将被替换 ;或者 (....) =>中的内容将被替换 
        ///</summary>
        ///<param name="Content">模板内容</param>
        ///<returns>返回转换后模板的所有内容</returns>
        public String Convert(String Content)
        {
            // Placeholders are literal, case-sensitive strings replaced everywhere in Content.
            // {UserName} comes from Session["UserName"] and is empty when that is missing;
            // HttpContext.Current and its Session must exist.
            Content = Content.Replace("{UserName}", System.Web.HttpContext.Current.Session["UserName"] != null ? System.Web.HttpContext.Current.Session["UserName"].ToString() : "");


            // Department placeholders are filled only when a user is signed in and the lookup for
            // SystemUsers.DepartmentID returns exactly one row; zero or several rows leave them
            // empty. Without a signed-in user they stay in the text unreplaced.
            if (System.Web.HttpContext.Current.Session["UserID"] != null)
            {
                SystemDepartment sd = new SystemDepartment();
                DataTable dt = sd.queryDepartmentLike(null, string.Format(" And  A.DepartmentID ='{0}'", SystemUsers.DepartmentID));

                //如果只有一个部门角色
                Content = Content.Replace("{DepartmentName}", dt.Rows.Count == 1 ? dt.Rows[0]["DepartmentName"].ToString() : "");
                Content = Content.Replace("{DepartmentID}", dt.Rows.Count == 1 ? dt.Rows[0]["DepartmentID"].ToString() : "");
                Content = Content.Replace("{DepartmentAncestorName}", dt.Rows.Count == 1 ? dt.Rows[0]["AncestorName"].ToString() : "");
            }

            // All date placeholders use a single DateTime.Now reading, so they agree within one
            // render. {PrintDateCN} uses the year, month and day characters.
            DateTime dtNow = DateTime.Now;
            Content = Content.Replace("{PrintTime}", dtNow.ToString("yyyy-MM-dd HH:mm:ss"));
            Content = Content.Replace("{PrintDate}", dtNow.ToString("yyyy-MM-dd"));
            Content = Content.Replace("{PrintDateCN}", dtNow.ToString("yyyy年MM月dd日"));
            Content = Content.Replace("{yyyy}", dtNow.ToString("yyyy"));
            Content = Content.Replace("{MM}", dtNow.ToString("MM"));//零式时间
            Content = Content.Replace("{dd}", dtNow.ToString("dd"));//零式时间
            // {CompanyLogo} becomes an <img> tag, while (CompanyLogo) inserts the bare Logo path,
            // for a template that builds its own markup around it.
            SystemCompany sc = new SystemCompany();
            Content = Content.Replace("{CompanyName}", sc.CompanyName);
            Content = Content.Replace("{CompanyLogo}", "<img src=\"" + sc.Logo + "\" />");
            Content = Content.Replace("(CompanyLogo)", sc.Logo);

            return Content;
        }
        #endregion

        #region 连接锐浪报表服务器的function

        /// <summary>
        /// UReport报表服务路径
        /// </summary>
        public static string UReportServerURL = new SystemParamValue().getParamValue("90104030", "1");

        /// <summary>
        /// UReport服务器报表查阅加密Key值
        /// </summary>
        public static string UReportServerKEY = new SystemParamValue().getParamValue("90104030", "2");

        /// <summary>
        /// 帆软报表（FineReport）服务器系统中比较常用，新增的报表服务器地址
        /// </summary>
        public static string FineReportServerURL = new SystemParamValue().getParamValue("10000000", "101");

        /// <summary>
        /// 锐浪报表专用,获得转入UFms.UReporter报表的令牌信息
        /// 
        ///     传递的参数列表，使用|分隔
        ///     参数格式：参数名=参数值|参数名=参数值|参数名=参数值......
        /// 
        /// </summary>
        public static string GetUReportToken
        {
            get
            {
                // Builds 'UserID#yyyyMMddHHmmss#key' from the current user, the local time and
                // UReportServerKEY, then encrypts it with PublicFuction.Encrypt. The token is
                // rebuilt on every read, so each one carries the time of that read.
                // UReportServerKEY is a static field, read from system parameters once when the
                // class's static fields are initialized.
                string tokenStr = string.Format("{0}#{1}#{2}", SystemUsers.UserID, DateTime.Now.ToString("yyyyMMddHHmmss"), UReportServerKEY);
                return PublicFuction.Encrypt(tokenStr);
            }
        }

        /// <summary>
        /// 获得报表访问路径前缀
        /// </summary>
        /// <returns></returns>
        public string GetReportUrlPrefix()
        {
            // Read from system parameters on every call, unlike the static server fields.
            // GetPrefix and GetReportUrl treat an empty result as no configured prefix.
            return new SystemParamValue().getParamValue("10000000", "4");
        }

        /// <summary>
        /// 获得报表访问路径前缀
        /// </summary>
        /// <returns></returns>
        public string GetReportUrlPrefix2()
        {
            // Reads a second prefix value from the same parameter group, on every call.
            return new SystemParamValue().getParamValue("10000000", "5");
        }

        /// <summary>
        /// 
        /// 增加一条数据ReportContent eConsttype为字段名，vConsttype为字段的值
        /// 
        /// </summary>	
        public int add(string MenuID, string ReportName, string ReportContent, string CreateUserID, string CreateDateTime, string Remark, string DepartmentID, string IsDefault, string IsSys, string IsSql, string SqlText, string ReportType, string FineReportURL, string BranchCompanyID = "", string BranchCompanyName = "")
        {
            // Queues named parameters on this.Parameters and inserts them through submit(eAdd)
            // with master logging. Empty DepartmentID, BranchCompanyID and BranchCompanyName are
            // stored as null, and Remark is sent only when it is non-null.
            this.Parameters.addParameter("@MenuID", MenuID);
            this.Parameters.addParameter("@ReportName", ReportName);
            // The template is sent as NText with a declared size of 1000000.
            this.Parameters.addParameter("@ReportContent", System.Data.SqlDbType.NText, 1000000, ReportContent);
            this.Parameters.addParameter("@CreateUserID", CreateUserID);
            this.Parameters.addParameter("@CreateDateTime", CreateDateTime);
            if (DepartmentID != null && !DepartmentID.Equals(""))
                this.Parameters.addParameter("@DepartmentID", DepartmentID);
            else
            {
                this.Parameters.addParameter("@DepartmentID", null);
            }
            if (BranchCompanyID != null && !BranchCompanyID.Equals("")) this.Parameters.addParameter("@BranchCompanyID", BranchCompanyID); else this.Parameters.addParameter("@BranchCompanyID", null);
            if (BranchCompanyName != null && !BranchCompanyName.Equals("")) this.Parameters.addParameter("@BranchCompanyName", BranchCompanyName); else this.Parameters.addParameter("@BranchCompanyName", null);

            if (Remark != null)
                this.Parameters.addParameter("@Remark", Remark);
            // IsDefault and IsSys become bit 1 for any non-null string, including "0" or ""; only
            // null gives 0.
            if (IsDefault != null)
                this.Parameters.addParameter("@IsDefault", System.Data.SqlDbType.Bit, 1, 1);
            else
            {
                this.Parameters.addParameter("@IsDefault", System.Data.SqlDbType.Bit, 1, 0);
            }
            if (IsSys != null)
            {
                this.Parameters.addParameter("@IsSys", System.Data.SqlDbType.Bit, 1, 1);
            }
            else
            {
                this.Parameters.addParameter("@IsSys", System.Data.SqlDbType.Bit, 1, 0);
            }
            // IsSql and SqlText are sent only when IsSql is non-empty, and a SqlText of "0" is
            // stored as null. With IsSql empty neither is sent, whereas update writes "0" and null
            // in that case. SqlText must be non-null whenever IsSql is set, since Equals is called
            // on it.
            if (IsSql != null && !IsSql.Equals(""))
            {
                this.Parameters.addParameter("@IsSql", IsSql);
                if (!SqlText.Equals("0"))
                {
                    this.Parameters.addParameter("@SqlText", SqlText);
                }
                else
                {
                    this.Parameters.addParameter("@SqlText", null);
                }
            }

            // ReportType and FineReportURL are always sent, null values included.
            this.Parameters.addParameter("@ReportType", ReportType);
            this.Parameters.addParameter("@FineReportURL", FineReportURL);

            return this.submit(OperatorType.eAdd, LoggerType.MASTER);
        }

        /// <summary>
        ///   删除一条报表数据
        /// </summary>
        /// <param name="Id">ID值</param>
        /// <returns></returns>
        public int deleteReport(string Id)
        {
            // Because of the IsSys<>1 condition, system reports are never deleted. Id is inserted
            // into the condition as given, so it has to be numeric text.
            this.Parameters.addConditions("AND", "IsSys<>1 And ID=" + Id);
            return this.submit(OperatorType.eDelete);
        }

        /// <summary>
        /// 
        /// 更新一条数据，eConsttype为字段名，vConsttype为字段的值
        /// 
        /// </summary>	
        public int update(string MenuID, string ReportName, string ReportContent, string CreateUserID, string CreateDateTime, string Remark, string DepartmentID, string IsDefault, string IsSys, string IsSql, string SqlText, string ReportType, string FineReportURL, string Id, string BranchCompanyID = "", string BranchCompanyName = "")
        {
            // Same parameter rules as add, applied through submit(eModify) to the row matched by
            // ID=Id. CreateUserID and CreateDateTime are overwritten with the given values as
            // well.
            this.Parameters.addParameter("@MenuID", MenuID);
            this.Parameters.addParameter("@ReportName", ReportName);
            this.Parameters.addParameter("@ReportContent", System.Data.SqlDbType.NText, 1000000, ReportContent);
            this.Parameters.addParameter("@CreateUserID", CreateUserID);
            this.Parameters.addParameter("@CreateDateTime", CreateDateTime);
            if (DepartmentID != null && !DepartmentID.Equals(""))
                this.Parameters.addParameter("@DepartmentID", DepartmentID);
            else
            {
                this.Parameters.addParameter("@DepartmentID", null);
            }
            if (BranchCompanyID != null && !BranchCompanyID.Equals("")) this.Parameters.addParameter("@BranchCompanyID", BranchCompanyID); else this.Parameters.addParameter("@BranchCompanyID", null);
            if (BranchCompanyName != null && !BranchCompanyName.Equals("")) this.Parameters.addParameter("@BranchCompanyName", BranchCompanyName); else this.Parameters.addParameter("@BranchCompanyName", null);

            if (Remark != null)
                this.Parameters.addParameter("@Remark", Remark);
            if (IsDefault != null)
                this.Parameters.addParameter("@IsDefault", System.Data.SqlDbType.Bit, 1, 1);
            else
            {
                this.Parameters.addParameter("@IsDefault", System.Data.SqlDbType.Bit, 1, 0);
            }
            if (IsSys != null)
            {
                this.Parameters.addParameter("@IsSys", System.Data.SqlDbType.Bit, 1, 1);
            }
            else
            {
                this.Parameters.addParameter("@IsSys", System.Data.SqlDbType.Bit, 1, 0);
            }
            if (IsSql != null && !IsSql.Equals(""))
            {
                this.Parameters.addParameter("@IsSql", IsSql);
                if (!SqlText.Equals("0"))
                {
                    this.Parameters.addParameter("@SqlText", SqlText);
                }
                else
                {
                    this.Parameters.addParameter("@SqlText", null);
                }
            }
            else
            {
                // Unlike add, an empty IsSql resets the row to IsSql "0" with SqlText null.
                this.Parameters.addParameter("@IsSql", "0");
                this.Parameters.addParameter("@SqlText", null);
            }
            this.Parameters.addParameter("@ReportType", ReportType);
            this.Parameters.addParameter("@FineReportURL", FineReportURL);
            // Id is concatenated into the condition, so it has to be numeric text.
            this.Parameters.addConditions("AND", "ID=" + Id);


            return this.submit(OperatorType.eModify, LoggerType.MASTER);
        }

        #endregion

        #region === 远程报表服务 ===
        /// <summary>
        /// 根据菜单编号和查询条件获得远程报表服务URL
        /// </summary>
        /// <param name="MenuID"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public string GetReportUrl(string MenuID, System.Web.HttpRequest Request)
        {
            // An empty report name lets any definition of the menu that has a server URL be used.
            return GetReportUrl(MenuID, string.Empty, Request);
        }

        /// <summary>
        /// 获得远程报表服务URL
        /// </summary>
        /// <param name="MenuID"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public string GetPrefix(string Postfix, System.Web.HttpRequest Request)
        {
            bool reportServerExist = true;
            string ReportPrefix = GetReportUrlPrefix();
            if (ReportPrefix.Length > 0)
            {
                if (!UrlExistsUsingHttpWebRequest(ReportPrefix + Postfix))
                {
                    reportServerExist = false;
                }
            }
            else
            {
                reportServerExist = false;
            }
            if (!reportServerExist)
            {
                ReportPrefix = "http://" + Request.Url.Host + ":" + Request.Url.Port;
            }
            return ReportPrefix;
        }

        /// <summary>
        /// 获得指定报表的报表服务器URL
        /// </summary>
        /// <param name="ReportID"></param>
        /// <returns></returns>
        public string GetReportServerURL(long ReportID)
        {
            // Goes through Query, so the company and PrecinctID filters apply. Returns the trimmed
            // ReportServerUrl of the lowest matching ID, or an empty string.
            DataTable dtReportDefinition = this.Query(" And ID=" + ReportID);
            if (dtReportDefinition.Rows.Count > 0) return dtReportDefinition.Rows[0]["ReportServerUrl"].ToString().Trim();
            return string.Empty;
        }
        /// <summary>
        /// 获得远程报表服务URL
        /// </summary>
        /// <param name="MenuID"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public string GetReportUrl(string MenuID, string MenuName, System.Web.HttpRequest Request)
        {
            string ReportServerUrlPrefix = string.Empty;
            // Takes the first definition of the menu with a non-empty ReportServerUrl, optionally
            // matching ReportName exactly (here exact, whereas findReport matches a prefix). The
            // query has no ORDER BY, so with several matches the database decides which row comes
            // first.
            string strSql = "select ReportServerUrl from System_ReportDefinition WITH(NOLOCK) where len(ReportServerUrl) > 0 and MenuID = '" + EscapeSql(MenuID) + "'";
            if (MenuName.Length > 0)
            {
                strSql = strSql + " and ReportName = '" + EscapeSql(MenuName) + "'";
            }
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(strSql, null, dt);
            if (dt.Rows.Count > 0)
            {
                string ReportServerUrlPostfix = dt.Rows[0][0].ToString();
                if (ReportServerUrlPostfix.Length > 0)
                {
                    bool reportServerExist = true;
                    string ReportPrefix = GetReportUrlPrefix();
                    if (ReportPrefix.Length > 0)
                    {
                        ReportServerUrlPrefix = ReportPrefix + ReportServerUrlPostfix;
                        if (!UrlExistsUsingHttpWebRequest(ReportServerUrlPrefix))
                        {
                            reportServerExist = false;
                        }
                    }
                    else
                    {
                        reportServerExist = false;
                    }
                    if (!reportServerExist)
                    {
                        ReportServerUrlPrefix = "http://" + Request.Url.Host + ":" + Request.Url.Port + ReportServerUrlPostfix;
                    }
                }
            }
            return ReportServerUrlPrefix;
        }

        /// <summary>
        /// 判断UrlString地址是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool UrlExistsUsingHttpWebRequest(string url)
        {

            // Only WebException is caught. Timeouts, refused connections and error statuses, which
            // GetResponse raises as WebException, return false; other exceptions, such as one for
            // a malformed URL, reach the caller.
            try
            {
                //Create a HttpWebRequest object and point to the resource  
                //you want to connect.  
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                //Specify what kind of request you need among the various  
                //HTTP methods. The best most way to determine if a  
                //resource is there is to use the "HEAD" method. This  
                //method will get only the header returned with out the  
                //entire content.  
                request.Method = "HEAD";

                //Set the Time out as required.  
                //This indicates how much time should be waited to get a  
                //response from the requets we have sent.  
                request.Timeout = 2000;

                //Compile the HTTP request and get the response along with  
                //other header information like Response status, etc..  
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Any status other than 200 that GetResponse returns without throwing also
                    // counts as unavailable.
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (WebException)
            {
                return false;
            }

        }

        /// <summary>
        /// 获得所有报表列表
        /// </summary>
        /// <param name="MenuID"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable GetReportButton(string MenuID)
        {
            DataTable dt = new DataTable();

            // Report buttons come first from System_ParamValue entries of parameter type 30351010
            // whose ParamFlagName is the menu ID. These are aliased to ReportName and
            // ReportServerUrl so that both sources return the same columns.
            string strSql = "select ParamValueName ReportName, ParamValue ReportServerUrl from System_ParamValue WITH(NOLOCK) where ParamTypeID = '30351010' and ParamFlagName = '"
                + EscapeSql(MenuID) + "'";

            COSystemLib.DataSource.Query(strSql, null, dt);
            // Only when no such entries exist are the menu's definitions with a non-empty
            // ReportServerUrl used instead.
            if (dt.Rows.Count == 0)
            {
                dt = new DataTable();
                strSql = "SELECT ReportName, "
+ "[ReportServerUrl] FROM System_ReportDefinition  WITH(NOLOCK) "
+ "WHERE len(ReportServerUrl) > 0 and "
+ "[MenuID] = '" + EscapeSql(MenuID) + "'";
                COSystemLib.DataSource.Query(strSql, null, dt);
            }

            return dt;
        }
        #endregion
    }
}
