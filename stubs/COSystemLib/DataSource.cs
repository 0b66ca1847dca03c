// 替身（stand-in）：厂商框架 COSystemLib 的数据访问类 DataSource，以及它背后的 SQL Server 数据库。
// 这里没有 SQL Server，也不重建它的 T-SQL、存储过程和函数：
//   - 数据库是调用方填好的内存 DataSet（DataSource.Database），表名与 SQL Server 中相同；
//   - 单表 select（字段列表、where、order by）由该表回答，存储过程的结果是以过程名存放的表；
//   - 字段全是聚合、没有 group by 的 select 与 SQL Server 一样回答一行，读不懂时各值为 NULL；
//   - 其余语句（联接、union、分组、多语句、declare 批处理）超出替身的范围，回答为没有行；
//   - LastSql 保存最后收到的语句（有参数时其后是参数及其值），或存储过程名及其参数值。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using COSystemLib.Base;

namespace COSystemLib
{
    public static class DataSource
    {
        /// <summary>
        /// 内存中的数据库
        /// </summary>
        public static DataSet Database = new DataSet();

        /// <summary>
        /// 最后收到的语句（有参数时其后是参数及其值），或存储过程名及其参数值
        /// </summary>
        public static string LastSql = string.Empty;

        private const RegexOptions IC = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // select 字段列表 from 表 [(nolock)] [别名] [with(nolock)] [where ...] [order by ...]
        private static readonly Regex SelectPattern = new Regex(
            @"^select\s+(?<list>.+?)\s+from\s+(?<table>[\w\[\]\.#]+)(\s*\(\s*nolock\s*\))?" +
            @"(\s+(as\s+)?(?!where\b|order\b|with\b)(?<alias>\w+))?(\s*with\s*\(\s*nolock\s*\))?" +
            @"(?<rest>(\s+(where|order\s+by)\b.*)?)\s*$", IC);

        // 聚合字段：[名称=][ISNULL(]sum|count|avg|min|max(参数)[,默认值)][ as 名称]
        private static readonly Regex AggregateItem = new Regex(
            @"^((?<n>\w+)\s*=\s*)?(?<i>isnull\s*\(\s*)?(?<f>sum|count|avg|min|max)\s*\((?<arg>[^()]+)\)(?(i)\s*,(?<d>[^()]+)\))(\s+as\s+(?<n>\w+))?$", IC);

        public static ReturnCode Query(string sql, ParameterList pl, DataTable dt)
        {
            Fill(dt, Answer(sql, pl));
            return new ReturnCode();
        }

        public static ReturnCode Query(string sql, ParameterList pl, DataSet ds)
        {
            DataTable result = Answer(sql, pl) ?? new DataTable();
            ds.Tables.Clear();
            ds.Tables.Add(result);
            return new ReturnCode();
        }

        public static ReturnCode RunProc(string procName, ParameterList pl, DataTable dt)
        {
            Fill(dt, Proc(procName, pl));
            return new ReturnCode();
        }

        public static ReturnCode RunProc(string procName, ParameterList pl, DataSet ds)
        {
            DataTable result = Proc(procName, pl);
            if (result != null)
            {
                ds.Tables.Add(result);
            }
            return new ReturnCode();
        }

        public static ReturnCode RunProc(string procName, ParameterList pl)
        {
            Proc(procName, pl);
            return new ReturnCode();
        }

        /// <summary>
        /// 分页查询：按 ROW_NUMBER() 取第 PageIndex 页
        /// </summary>
        public static ReturnCode Query_Page(string TableOrViewName, string ColumnName, string OrderByColumn, string Condition, int PageSize, int PageIndex, int isAscending, out DataTable dt)
        {
            string sql = "select * from (select ROW_NUMBER() OVER(ORDER BY " + OrderByColumn + (isAscending == 1 ? "" : " DESC") + ") RowNum," + ColumnName
                + " from " + TableOrViewName + " where 1=1 " + Condition + ") T where RowNum between "
                + ((PageIndex - 1) * PageSize + 1) + " and " + (PageIndex * PageSize);
            dt = new DataTable();
            return Query(sql, null, dt);
        }

        /// <summary>
        /// 数据库中的表，没有时为 null
        /// </summary>
        internal static DataTable Table(string name)
        {
            name = Regex.Replace(name.Trim(), @"^(\[?dbo\]?\.)", "", IC).Trim('[', ']');
            return Database != null && Database.Tables.Contains(name) ? Database.Tables[name] : null;
        }

        private static DataTable Proc(string procName, ParameterList pl)
        {
            LastSql = procName + " " + Args(pl);
            // The procedure is not run: its arguments are only recorded in LastSql, and the same
            // stored rows come back whatever values they carry, whereas SQL Server executes the
            // procedure with them.
            return ProcResult(procName);
        }

        /// <summary>
        /// 参数及其值：@名称=值, ...
        /// </summary>
        private static string Args(ParameterList pl)
        {
            List<string> args = new List<string>();
            if (pl != null)
            {
                foreach (SqlParameter p in pl.Items)
                {
                    args.Add(p.ParameterName + "=" + Literal(p.Value));
                }
            }
            return string.Join(", ", args.ToArray());
        }

        /// <summary>
        /// 存储过程的结果：以过程名存放的表的副本，没有时为 null
        /// </summary>
        private static DataTable ProcResult(string procName)
        {
            DataTable table = Table(procName);
            return table == null ? null : table.Copy();
        }

        private static DataTable Answer(string sql, ParameterList pl)
        {
            LastSql = pl == null || pl.Items.Count == 0 ? sql : sql + " " + Args(pl);
            string text = sql.Trim();
            if (pl != null)
            {
                foreach (SqlParameter p in pl.Items)
                {
                    string value = Literal(p.Value);
                    // Parameter names are replaced by literals anywhere in the text, inside quoted
                    // strings as well, whereas SQL Server leaves a name within quotes as plain
                    // text; a name followed by a letter, digit or underscore is skipped, so @ID
                    // does not touch @IDList.
                    text = Regex.Replace(text, Regex.Escape(p.ParameterName) + @"\b", m => value);
                }
            }
            if (!text.StartsWith("select", StringComparison.OrdinalIgnoreCase))
            {
                // 存储过程调用：过程名 参数,...
                return ProcResult(text.Split(new char[] { ' ', '\t', '\r', '\n' })[0]);
            }

            Match match = SelectPattern.Match(text);
            DataTable source = match.Success ? Table(match.Groups["table"].Value) : null;
            // 字段全是聚合、没有 group by：与 SQL Server 一样回答一行，读不懂时各值为 NULL
            Group head = Regex.Match(Mask(text), @"^select\s+(?<list>.+?)\s+from\b(?!.*\bgroup\s+by\b)", IC).Groups["list"];
            string items = head.Success ? text.Substring(head.Index, head.Length) : string.Empty;
            bool single = head.Success && SplitTop(items, ",").TrueForAll(item => AggregateItem.IsMatch(item.Trim()));
            DataTable nulls = single ? Aggregate(items, null, null) : null;
            if (source == null)
            {
                return nulls;
            }
            try
            {
                return Select(source, match.Groups["alias"].Value, match.Groups["list"].Value, match.Groups["rest"].Value.Trim(), single);
            }
            catch (Exception)
            {
                // DataTable 读不懂的字段或条件：超出替身的范围
                return nulls;
            }
        }

        private static DataTable Select(DataTable source, string alias, string list, string rest, bool single)
        {
            if (alias.Length > 0)
            {
                rest = Regex.Replace(rest, @"\b" + Regex.Escape(alias) + @"\.", "", IC);
                list = Regex.Replace(list, @"\b" + Regex.Escape(alias) + @"\.", "", IC);
            }
            string where = string.Empty;
            string order = string.Empty;
            Match orderBy = Regex.Match(Mask(rest), @"\border\s+by\b", IC);
            if (orderBy.Success)
            {
                order = rest.Substring(orderBy.Index + orderBy.Length).Trim();
                rest = rest.Substring(0, orderBy.Index);
            }
            if (rest.Trim().Length > 0)
            {
                // 最外层 and 连接的条件中，含子查询的（用户权限、公司检查）视为成立
                List<string> terms = new List<string>();
                foreach (string term in SplitTop(rest.Trim().Substring(5), @"\s+and\s+"))
                {
                    if (!Regex.IsMatch(term, @"\(\s*select\b", IC))
                    {
                        terms.Add(term);
                    }
                }
                where = string.Join(" AND ", terms.ToArray());
            }
            if (single)
            {
                return Aggregate(list, source, where);
            }

            DataTable work = source.Copy();
            DataTable result = new DataTable(source.TableName);
            List<string> columns = new List<string>();
            foreach (string item in SplitTop(list, ","))
            {
                string expr = item.Trim();
                string name = null;
                if (expr == "*")
                {
                    foreach (DataColumn dc in source.Columns)
                    {
                        columns.Add(dc.ColumnName);
                        result.Columns.Add(dc.ColumnName, dc.DataType);
                    }
                    continue;
                }
                Match named = Regex.Match(expr, @"^(?<e>.+?)\s+as\s+(?<n>[\w\[\]]+)$", IC);
                if (!named.Success)
                {
                    named = Regex.Match(expr, @"^(?<e>[\w\[\]]+)\s+(?<n>[\w\[\]]+)$", IC);
                }
                if (named.Success)
                {
                    expr = named.Groups["e"].Value.Trim();
                    name = named.Groups["n"].Value.Trim('[', ']');
                }
                string column = expr.Trim('[', ']');
                if (!work.Columns.Contains(column))
                {
                    // 不是字段：作为 DataColumn 表达式计算
                    column = "Expr" + work.Columns.Count;
                    work.Columns.Add(column, typeof(object), expr);
                    name = name ?? "Column" + (columns.Count + 1);
                }
                columns.Add(column);
                result.Columns.Add(name ?? work.Columns[column].ColumnName, work.Columns[column].DataType);
            }
            foreach (DataRow row in work.Select(where, order))
            {
                DataRow newRow = result.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    newRow[i] = row[columns[i]];
                }
                result.Rows.Add(newRow);
            }
            return result;
        }

        /// <summary>
        /// 聚合字段的一行：各值在 source 中满足 where 的行上计算，没有行时取 ISNULL 的默认值；source 为 null 时为 NULL
        /// </summary>
        private static DataTable Aggregate(string list, DataTable source, string where)
        {
            DataTable result = new DataTable();
            List<object> values = new List<object>();
            foreach (string item in SplitTop(list, ","))
            {
                Match m = AggregateItem.Match(item.Trim());
                object value = source == null ? DBNull.Value : source.Compute(m.Groups["f"].Value + "(" + m.Groups["arg"].Value.Trim() + ")", where);
                if (source != null && value is DBNull && m.Groups["d"].Success)
                {
                    // The ISNULL default comes back as a string with its quotes trimmed, so
                    // ISNULL(SUM(x),0) over no matching rows gives the text "0", whereas SQL
                    // Server returns a number of the first argument's type.
                    value = m.Groups["d"].Value.Trim().Trim('\'');
                }
                result.Columns.Add(m.Groups["n"].Value, typeof(object));
                values.Add(value);
            }
            result.Rows.Add(values.ToArray());
            return result;
        }

        /// <summary>
        /// 遮住括号和引号中的字符，只留最外层
        /// </summary>
        private static string Mask(string text)
        {
            char[] chars = text.ToCharArray();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = text[i];
                if (ch == '\'')
                {
                    quoted = !quoted;
                    continue;
                }
                if (!quoted && ch == ')')
                {
                    depth--;
                }
                if (quoted || depth > 0)
                {
                    chars[i] = '_';
                }
                if (!quoted && ch == '(')
                {
                    depth++;
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// 按最外层的分隔符拆分
        /// </summary>
        private static List<string> SplitTop(string text, string separator)
        {
            List<string> parts = new List<string>();
            int start = 0;
            foreach (Match m in Regex.Matches(Mask(text), separator, IC))
            {
                parts.Add(text.Substring(start, m.Index - start));
                start = m.Index + m.Length;
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        private static void Fill(DataTable target, DataTable result)
        {
            if (result == null)
            {
                return;
            }
            foreach (DataColumn dc in result.Columns)
            {
                if (!target.Columns.Contains(dc.ColumnName))
                {
                    target.Columns.Add(dc.ColumnName, dc.DataType);
                }
            }
            foreach (DataRow row in result.Rows)
            {
                DataRow newRow = target.NewRow();
                foreach (DataColumn dc in result.Columns)
                {
                    newRow[dc.ColumnName] = row[dc];
                }
                target.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// 参数值写成 SQL 常量
        /// </summary>
        private static string Literal(object value)
        {
            if (value == null || value is DBNull)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            if (value is string || !(value is IFormattable))
            {
                return "'" + value.ToString().Replace("'", "''") + "'";
            }
            return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
        }
    }
}
