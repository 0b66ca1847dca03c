// 替代（replacement）：厂商框架 COSystemLib.Base 中的参数表 ParameterList 和公共函数类
// PublicFunction、PublicFuction（调用方就是这样拼写的两个类，成员互不重叠），只含 ReportManagerLib 调用到的成员。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace COSystemLib.Base
{
    /// <summary>
    /// 参数表：SQL 参数，以及修改、删除时的条件
    /// </summary>
    public class ParameterList
    {
        internal List<SqlParameter> Items = new List<SqlParameter>();
        internal string Conditions = string.Empty;

        public void addParameter(string name, object value)
        {
            SqlParameter p = new SqlParameter();
            p.ParameterName = name;
            p.Value = value;
            Items.Add(p);
        }

        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            SqlParameter p = new SqlParameter(name, type, size);
            p.Value = value;
            Items.Add(p);
        }

        /// <summary>
        /// 追加条件，以 op（AND、OR）与前面的条件相连
        /// </summary>
        public void addConditions(string op, string condition)
        {
            Conditions += (Conditions.Length > 0 ? " " + op + " " : "") + "(" + condition + ")";
        }

        public void clareParameters()
        {
            Items.Clear();
            Conditions = string.Empty;
        }
    }

    public class PublicFunction
    {
        /// <summary>
        /// Hashtable 转为参数表，空字符串转为 NULL
        /// </summary>
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            return ToParameterList(ht, true);
        }

        /// <summary>
        /// Hashtable 转为参数表，值原样不转换
        /// </summary>
        public static ParameterList Hashtable2PlNoTrans(Hashtable ht)
        {
            return ToParameterList(ht, false);
        }

        private static ParameterList ToParameterList(Hashtable ht, bool emptyToNull)
        {
            ParameterList pl = new ParameterList();
            if (ht != null)
            {
                foreach (DictionaryEntry de in ht)
                {
                    pl.addParameter(de.Key.ToString(), emptyToNull && "".Equals(de.Value) ? null : de.Value);
                }
            }
            return pl;
        }

        /// <summary>
        /// 数据表转为 Json
        /// </summary>
        public static string Data2Json(DataTable dt)
        {
            return JsonConvert.SerializeObject(dt);
        }
    }

    public class PublicFuction
    {
        public static int CNullToInt(object value)
        {
            return (int)CNullToInt64(value);
        }

        public static long CNullToInt64(object value)
        {
            long result;
            if (value == null || value is DBNull || value is string)
            {
                return long.TryParse(CNullToStr(value).Trim(), out result) ? result : 0;
            }
            try
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static string CNullToStr(object value)
        {
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }

        public static int CStrToInt(string value)
        {
            return CNullToInt(value);
        }

        /// <summary>
        /// 字符串转为日期，不是日期时为 1900-01-01
        /// </summary>
        public static DateTime CStrToDate(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// 去掉小数点后全部为 0 的部分：12.00 => 12
        /// </summary>
        public static string CStrDelDot0(string value)
        {
            int dot = value.IndexOf('.');
            return dot >= 0 && value.Substring(dot + 1).Trim('0').Length == 0 ? value.Substring(0, dot) : value;
        }

        /// <summary>
        /// 日期格式化为 yyyy-MM-dd，空日期（1900-01-01 及以前）或不是日期时为空
        /// </summary>
        public static string CDateToEmpty(string value)
        {
            DateTime date = CStrToDate(value);
            return date.Year <= 1900 ? string.Empty : date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 逗号分隔的值格式化为 IN 列表：1,2 => '1','2'
        /// </summary>
        public static string FormatIN(string value)
        {
            string[] items = (value ?? "").Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = "'" + items[i].Trim().Trim('\'').Replace("'", "''") + "'";
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// AES 加密，随机 IV 放在密文之前，Base64 输出
        /// </summary>
        public static string Encrypt(string value)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("COSystemLib.PublicFuction"));
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(value);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
