/*
 * Extension and static helpers that the data layer uses to turn database values into CLR values,
 * reshape DataTables and log SQL. The reader and row getters map DBNull to a default such as '', 0
 * or DateTime.MinValue; the row getters do the same for a missing column. The converters ToInt,
 * ToDecimal and ToDateTime further down do the actual parsing. The table helpers either insert a
 * leading placeholder row into the same table or build a new table for paging or column renaming.
 * ToSqlParameter turns a name/value dictionary into '@'-prefixed parameters for SqlHelper calls,
 * and WriteSqlToLog formats a statement with its parameters and outcome for LogNet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MySqlDAL
{
    /// <summary>
    /// 数据转换帮助类
    /// </summary>
    public static class DataHelper
    {

        /// <summary>
        /// DBNull becomes an empty string; a column name the reader does not have makes the reader
        /// indexer throw IndexOutOfRangeException.
        /// </summary>
        public static string GetString(this SqlDataReader dr, string columnName)
        {
            if (dr[columnName] == DBNull.Value)
            {
                return "";
            }
            else
            {
                return dr[columnName].ToString();
            }
        }

        /// <summary>
        /// DBNull gives 0; any other value goes to Convert.ToInt32, which throws for values it
        /// cannot convert or that exceed the int range.
        /// </summary>
        public static int GetInt32(this SqlDataReader dr, string columnName)
        {
            if (dr[columnName] == DBNull.Value)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(dr[columnName]);
            }
        }

        /// <summary>
        /// Unlike the reader getters, the row getters also return the default when the column is
        /// absent from the table.
        /// </summary>
        public static string GetString(this DataRow dr, string columnName)
        {
            if (!dr.Table.Columns.Contains(columnName) || dr[columnName] == DBNull.Value)
            {
                return "";
            }
            else
            {
                return dr[columnName].ToString();
            }
        }

        /// <summary>
        /// Non-null values go through ToInt, which also maps a blank string to 0.
        /// </summary>
        public static int GetInt32(this DataRow dr, string columnName)
        {
            if (!dr.Table.Columns.Contains(columnName) || dr[columnName] == DBNull.Value)
            {
                return 0;
            }
            else
            {
                return dr[columnName].ToInt();
            }
        }
        /// <summary>
        /// Delegates to ToDecimal, so an unconvertible value yields 0 instead of throwing.
        /// </summary>
        public static decimal GetDecimal(this DataRow dr, string columnName)
        {
            if (!dr.Table.Columns.Contains(columnName) || dr[columnName] == DBNull.Value)
            {
                return 0;
            }
            else
            {
                return dr[columnName].ToDecimal();
            }
        }

        /// <summary>
        /// DateTime.MinValue is returned for a missing or null date and serves as the empty value.
        /// </summary>
        public static DateTime GetDateTime(this DataRow dr, string columnName)
        {
            if (!dr.Table.Columns.Contains(columnName) || dr[columnName] == DBNull.Value)
            {
                return DateTime.MinValue;
            }
            else
            {
                return dr[columnName].ToDateTime();
            }
        }

        /// <summary>
        /// DBNull gives 0; other values go to Convert.ToSingle on the boxed value.
        /// </summary>
        public static float GetFloat(this SqlDataReader dr, string columnName)
        {
            if (dr[columnName] == DBNull.Value)
            {
                return 0;
            }
            else
            {
                return Convert.ToSingle(dr[columnName]);
            }
        }

        /// <summary>
        /// Inserts a new first row whose given column holds '全部' while the other columns keep the
        /// table defaults; the same table instance is modified and returned, and a null table
        /// passes through as null.
        /// </summary>
        public static DataTable ToTableWithAll(this DataTable dt, string ColumnName)
        {
            if (dt == null)
            {
                return null;
            }
            else
            {
                var row = dt.NewRow();
                row[ColumnName] = "全部";
                dt.Rows.InsertAt(row, 0);
                return dt;
            }
        }

        /// <summary>
        /// Like ToTableWithAll, but with caller-chosen text and an ID value; the table must have an
        /// ID column, or the row indexer throws ArgumentException.
        /// </summary>
        public static DataTable ToTable(this DataTable dt, string ColumnName, string NewName, string NewValue)
        {
            if (dt == null)
            {
                return null;
            }
            else
            {
                var row = dt.NewRow();
                row[ColumnName] = NewName;
                row["ID"] = NewValue;
                dt.Rows.InsertAt(row, 0);
                return dt;
            }
        }

        /// <summary>
        /// PageRows is a zero-based page number: with PageRows 2 and PageSize 10, it skips 20 rows
        /// and copies rows 21 to 30 into a clone of the schema. dt must be non-null, and a page
        /// past the end yields an empty table.
        /// </summary>
        public static DataTable ToTableSkip(this DataTable dt, int PageRows, int PageSize)
        {
            var dtNew = dt.Clone();
            foreach (DataRow r in dt.AsEnumerable().Skip(PageRows * PageSize).Take(PageSize))
            {
                // ItemArray copies the values into a new row, so the new table holds no rows of
                // the source.
                dtNew.Rows.Add(r.ItemArray);
            }
            return dtNew;
        }

        /// <summary>
        /// Inserts a leading row with an empty string in the given column; this is the blank-option
        /// counterpart of ToTableWithAll.
        /// </summary>
        public static DataTable ToTableWithNull(this DataTable dt, string ColumnName)
        {
            if (dt == null)
            {
                return null;
            }
            else
            {
                var row = dt.NewRow();
                row[ColumnName] = "";
                dt.Rows.InsertAt(row, 0);
                return dt;
            }
        }

        

        public static string ToStandTimeStr(this DateTime dt)
        {
            // Uses a 24-hour clock and includes seconds.
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// null, DBNull and blank or whitespace strings give 0; anything else goes to
        /// Convert.ToInt32, so '12' gives 12 but '1.5' throws FormatException.
        /// </summary>
        public static int ToInt(this object obj)
        {
            if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
            {
                return 0;
            }
            return Convert.ToInt32(obj);
        }

        public static float ToFloat(this object obj)
        {
            if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
            {
                return 0;
            }
            // Rounds to four decimals through double, e.g. 2.345678 gives 2.3457; a non-numeric
            // string throws from Convert.ToSingle.
            return Convert.ToSingle(Math.Round(Convert.ToSingle(obj), 4));
        }

        /// <summary>
        /// Returns '' for null; otherwise it returns the value's ToString, and any exception from
        /// ToString also becomes ''.
        /// </summary>
        public static string ToStringNew(this object obj)
        {
            try
            {
                if (obj == null) return "";
                return obj.ToString();
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Every conversion failure, such as a non-numeric string or DBNull, returns 0 instead of
        /// throwing.
        /// </summary>
        public static decimal ToDecimal(this object obj)
        {
            try
            {
                return Convert.ToDecimal(obj);
            }
            catch (Exception e)
            {
                return 0;
            }
        }
        public static decimal ToDecimal(this object obj, int num)
        {
            try
            {
                // Rounds to two decimals by formatting with '#0.00' and parsing the text back,
                // e.g. 3.456 gives 3.46 and 2 gives 2.00; a failure returns 0.
                decimal d = Convert.ToDecimal(obj);
                return decimal.Parse(d.ToString("#0.00"));
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public static decimal ToDecimal(this object obj, bool isRemoveTrailingZeros )
        {
            try
            {
                // null, empty and whitespace input give 0 before any parsing.
                if (obj == null || string.IsNullOrWhiteSpace(obj.ToString())) 
                {
                    return 0;
                }
            
                decimal resultDec;
                // Parsing uses the invariant culture with NumberStyles.Any, so '1,234.50' reads as
                // 1234.50; text that still fails to parse returns 0.
                if (!decimal.TryParse(obj.ToString().Trim(), 
                    NumberStyles.Any, 
                    CultureInfo.InvariantCulture, 
                    out resultDec))
                {
                        return 0;
                }
              
                if (isRemoveTrailingZeros )
                {
                    // 使用 "G29" 格式说明符去除尾随零
                    decimal trimmed;
                    // For example, 1234.500 prints as 1234.5 and reparses with the smaller scale;
                    // the numeric value stays equal, and only its printed form changes.
                    if (decimal.TryParse(resultDec.ToString("G29", CultureInfo.InvariantCulture),
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out trimmed))
                    {
                        return trimmed;
                    }                 
                }

                // When trimming is off, or the reparse fails, the parsed value keeps its original
                // scale.
                return resultDec;
            }
            catch (Exception e)
            {
                return 0;
            }
        }


        public static DateTime ToDateTime(this object obj)
        {
            // null, DBNull and blank text return DateTime.MinValue.
            if (obj == null || obj == DBNull.Value || obj.ToString().Trim() == "")
            {
                return System.DateTime.MinValue;
            }
            // A new DateTimeFormatInfo starts from invariant settings, and the pattern set here
            // applies only when a string is parsed; a value that is already a DateTime comes back
            // from Convert.ToDateTime unchanged.
            DateTimeFormatInfo myDTFI = new DateTimeFormatInfo();
            myDTFI.ShortDatePattern = "yyyy-MM-dd HH:mm";
            return Convert.ToDateTime(obj, myDTFI);
        }

        public static string ToDateTicketString(this string obj, DateTime? now = null)
        {
            // A null now uses the local clock. The date is appended as eight digits (year, month,
            // day) with no separators.
            var time1 = now == null ? DateTime.Now : DataHelper.ToDateTime(now);
            return obj + time1.ToString("yyyyMMdd");
        }

       


        /// <summary>
        /// Builds one SqlParameter per entry, prefixing '@' to each key, with string values; the
        /// result is the same as ToSqlParameter, called without extension syntax.
        /// </summary>
        public static SqlParameter[] dicTosps(Dictionary<string, string> dic)
        {
            var sps = new SqlParameter[dic.Count];
            int i = 0;
            foreach (var sp in dic)
            {
                sps[i] = new SqlParameter("@" + sp.Key, sp.Value);
                i++;
            }
            return sps;
        }

        /// <summary>
        /// Parameters follow the dictionary's enumeration order; keys must not already start with
        /// '@', or the name gets a doubled prefix.
        /// </summary>
        public static SqlParameter[] ToSqlParameter(this Dictionary<string, string> dic)
        {
            var sps = new SqlParameter[dic.Count];
            int i = 0;
            foreach (var sp in dic)
            {
                sps[i] = new SqlParameter("@" + sp.Key, sp.Value);
                i++;
            }
            return sps;
        }

        //将时间转换为时间戳（秒），以1970-01-01 08:00为起点
        public static int ToIntByDateTime(this object obj)
        {
            // This start time is the Unix epoch written as UTC+8 wall time, so a UTC+8 local time
            // maps to the Unix seconds; e.g. 08:01:00 on that day gives 60. A blank input becomes
            // DateTime.MinValue, whose offset lies far outside the int range, so Convert.ToInt32
            // throws OverflowException.
            DateTime startTime = new DateTime(1970, 1, 1, 8, 0, 0);
            return Convert.ToInt32((ToDateTime(obj) - startTime).TotalSeconds);
        }


        //将时间戳（秒）转换为时间，以1970-01-01 08:00为起点
        public static string ToDateTimeByLong(this object obj)
        {
            // Seconds are scaled to 100-nanosecond ticks (10,000,000 per second) and added to the
            // epoch, so 60 gives 08:01 on the epoch day; the output drops the seconds.
            var time1 = Convert.ToInt64(obj) * 10000000;
            System.DateTime time2 = new System.DateTime(1970, 1, 1, 8, 0, 0);
            long time3 = time2.Ticks + time1;
            System.DateTime time4 = new System.DateTime(time3);
            return time4.ToString("yyyy-MM-dd HH:mm");
        }

        #region Log

        private static void WriteLogSql(string conten, bool result, string des = "")
        {
            try
            {
                // The outcome flag puts '【执行成功】' or '【执行失败】' before the description and content,
                // and the line goes to LogNet's Sql log.
                if (result)
                {
                    des = "【执行成功】" + des;
                }
                else
                {
                    des = "【执行失败】" + des;
                }
                LogNet.WriteLog(des + conten, LogNetType.Sql);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void WriteSqlToLog(string sql, bool Success = true, SqlParameter[] sps = null, string Ex = "")
        {
            try
            {
                string parms = "";
                // Parameters render as name=value pairs joined by '&', such as
                // '@CustomerCode=C1&@Area=A'; a null value prints as empty.
                if (sps != null && sps.Length > 0)
                {
                    foreach (var item in sps)
                    {
                        if (parms != "")
                        {
                            parms = parms + "&";
                        }
                        parms = parms + item.ParameterName + "=" + item.Value;
                    }
                }
                // The entry reads sql;sps【pairs】;ex【message】 and is passed as the content, with an
                // empty description.
                WriteLogSql(sql + ";sps【" + parms + "】"+";ex【"+Ex+"】", Success);
            }
            catch (Exception)
            {
                throw;
            }
        }



        #endregion

        public static void AppendLineLog(this StringBuilder sb, string conten)
        {
            sb.Append(conten);
            // The line break comes from LogNet.LogNetNewLine rather than Environment.NewLine.
            sb.Append(LogNet.LogNetNewLine);
        }






        /// <summary>
        /// 获取指定页的DataTable数据
        /// </summary>
        /// <param name="sourceDt">原始数据源</param>
        /// <param name="pageIndex">页码（从1开始）</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>当前页的DataTable</returns>
        public static DataTable GetPagedDataTable(this DataTable sourceDt, int pageIndex, int pageSize)
        {
            // 1. 克隆原始表结构（复制列定义，不复制数据）
            DataTable pagedDt = sourceDt.Clone();

            // 2. 计算当前页的起始行索引（页码从1开始，索引从0开始）
            int startRowIndex = (pageIndex - 1) * pageSize;

            // 3. 计算当前页的实际有效行数（处理最后一页不足pageSize的情况）
            int actualRowsInPage = Math.Min(pageSize, sourceDt.Rows.Count - startRowIndex);

            // 4. 容错：如果起始索引超出数据总数，返回空表
            if (startRowIndex >= sourceDt.Rows.Count || actualRowsInPage <= 0)
            {
                // With 25 rows and pageSize 10, page 3 starts at index 20 and takes min(10, 5) = 5
                // rows, rows 21 to 25, while page 4 starts at 30 and returns the empty table.
                // pageIndex must be at least 1: page 0 gives a start of -10 with 10 rows allowed,
                // and the row lookup then throws.
                return pagedDt; // 返回空表
            }

            // 5. 遍历当前页的行，复制到新表
            for (int i = 0; i < actualRowsInPage; i++)
            {
                // ImportRow copies the row's values and row state into the new table and leaves
                // the source untouched.
                pagedDt.ImportRow(sourceDt.Rows[startRowIndex + i]);
            }

            return pagedDt;
        }


        /// <summary>
        /// 映射 DataTable 副本（字段名设为传入字典的 value）
        /// </summary>
        /// <param name="sourceDt">原始 DataTable</param>
        /// <param name="columnMap">字段映射：key=原始字段名，value=副本字段名</param>
        /// <returns>字段名已映射的副本 DataTable</returns>
        public static DataTable MapDataTableColumnNames(this DataTable sourceDt, Dictionary<string, string> columnMap)
        {
            // A new empty table is built so that columns can be renamed; only names and data types
            // carry over, not keys, constraints or default values.
            DataTable newDt = new DataTable();

 


            // 创建副本并映射字段
            foreach (DataColumn col in sourceDt.Columns)
            {
                // 匹配字典映射字段名（不存在则用原名）
                string newColName = columnMap.ContainsKey(col.ColumnName)
                    ? columnMap[col.ColumnName]
                    : col.ColumnName;
                // Map keys that are not columns are ignored; if two columns end up with the same
                // name, Columns.Add throws DuplicateNameException.
                newDt.Columns.Add(newColName, col.DataType);
            }
            foreach (DataRow row in sourceDt.Rows)
            {
                DataRow newRow = newDt.NewRow();
                foreach (DataColumn col in sourceDt.Columns)
                {
                    string newColName = columnMap.ContainsKey(col.ColumnName)
                        ? columnMap[col.ColumnName]
                        : col.ColumnName;
                    // Each value is copied under the mapped name, so row order and column order
                    // match the source.
                    newRow[newColName] = row[col.ColumnName];
                }
                newDt.Rows.Add(newRow);
            }

            return newDt;
        }

    }
}
