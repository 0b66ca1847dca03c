// 替代（replacement）：厂商框架 COSystemLib 的业务基类 BusinessBase 及其返回码、操作类型、日志类型，
// 只含 ReportManagerLib 调用到的成员。submit 写入 DataSource.Database 中的内存表（缺少的表和字段随之建立）。
using System;
using System.Data;
using System.Data.SqlClient;
using COSystemLib.Base;

namespace COSystemLib
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperatorType
    {
        eAdd,
        eModify,
        eDelete
    }

    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LoggerType
    {
        MASTER
    }

    /// <summary>
    /// 数据库操作的返回码
    /// </summary>
    public class ReturnCode
    {
    }

    /// <summary>
    /// 业务基类：一个业务类对应一张表
    /// </summary>
    public class BusinessBase
    {
        private readonly string tableName;

        /// <summary>
        /// 待写入的字段值及条件
        /// </summary>
        public ParameterList Parameters = new ParameterList();

        /// <summary>
        /// 查询结果
        /// </summary>
        public DataSet dataSet = new DataSet();

        public BusinessBase(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>
        /// 查询结果的第一张表
        /// </summary>
        public DataTable Datatable
        {
            get { return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null; }
        }

        /// <summary>
        /// 第一行中该字段的值，没有时为 null
        /// </summary>
        public object fieldByName(string name)
        {
            DataTable dt = Datatable;
            if (dt == null || dt.Rows.Count == 0 || !dt.Columns.Contains(name))
            {
                return null;
            }
            return dt.Rows[0][name];
        }

        /// <summary>
        /// 把 Parameters 写入本表：新增一行，或修改、删除条件选中的行；返回写入的行数
        /// </summary>
        public int submit(OperatorType op)
        {
            DataTable table = DataSource.Table(tableName);
            if (table == null)
            {
                // 新表带自增的 ID 字段，如同 SQL Server 的标识列
                table = DataSource.Database.Tables.Add(tableName);
                DataColumn id = table.Columns.Add("ID", typeof(long));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
            }
            DataRow[] rows = op == OperatorType.eAdd ? new DataRow[] { table.NewRow() } : table.Select(Parameters.Conditions);
            foreach (DataRow row in rows)
            {
                if (op == OperatorType.eDelete)
                {
                    table.Rows.Remove(row);
                    continue;
                }
                foreach (SqlParameter p in Parameters.Items)
                {
                    string column = p.ParameterName.TrimStart('@');
                    if (!table.Columns.Contains(column))
                    {
                        table.Columns.Add(column, p.Value == null ? typeof(string) : p.Value.GetType());
                    }
                    row[column] = p.Value ?? DBNull.Value;
                }
                if (op == OperatorType.eAdd)
                {
                    table.Rows.Add(row);
                }
            }
            Parameters.clareParameters();
            return rows.Length;
        }

        /// <summary>
        /// 同 submit(op)；替身不记变更日志
        /// </summary>
        public int submit(OperatorType op, LoggerType logger)
        {
            return submit(op);
        }
    }
}
