/*
 * Wraps one SqlClient connection per instance, with a shared command and transaction, to run text
 * or stored-procedure commands. Most one-shot methods open through GetCommand, run, log or swallow
 * errors and close in finally, so they return 0, "" or null on failure. Transaction work runs
 * BeginTrans, then ExcuteTransNonQuery calls, then CommitTrans or RollbackTrans, then Close,
 * because those calls leave the connection open. ExecuteTransSql and ExecuteTransSqlPar run a
 * whole list in one transaction and report a bool. SqlBulkCopy pairs a bulk insert with follow-up
 * statements.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace MySqlDAL
{
    public class MySqlHelper
    {
        /// <summary>
        /// Con, Cmd and Trans are shared by every method of an instance, so calls on one instance
        /// must not overlap.
        /// </summary>
        protected SqlConnection Con;
        protected SqlTransaction Trans;
        protected SqlCommand Cmd;
        /// <summary>
        /// Read once, when the type is first used; a missing "ConnectionString" entry makes that
        /// first use throw.
        /// </summary>
        private static readonly string connStr = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;

        /// <summary>
        /// Only creates the connection; nothing opens until Open or GetCommand runs.
        /// </summary>
        public MySqlHelper()
        {
            //创建一个连接
            Con = new SqlConnection(connStr);
        }
        public string GetDBString()
        {
            return this.Con.ConnectionString;
        }
        /// <summary>
        /// Every command method goes through here. Cmd is new only when Open actually had to open
        /// the connection.
        /// </summary>
        protected SqlCommand GetCommand()
        {
            this.Open();
            return this.Cmd;
        }
        /// <summary>
        /// 打开连接，如果数据库处于关闭状态，则重新打开
        /// </summary>
        public void Open()
        {
            // An already open connection is left as it is and keeps its existing Cmd, with any
            // parameters and Transaction still set on it.
            if (this.Con.State != ConnectionState.Open)
            {
                Con.Open();
                // A new command for each opening, with a 180-second timeout, so a command left
                // from before a Close is not reused.
                this.Cmd = Con.CreateCommand();
                Cmd.CommandTimeout = 180;
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            if (this.Con.State != ConnectionState.Closed)
            {
                Con.Close();
            }
        }
        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTrans()
        {
            // BeginTransaction needs an open connection, so Open runs first; the transaction is
            // stored in Trans for the calls that follow.
            this.Open();
            this.Trans = this.Con.BeginTransaction();
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTrans()
        {
            // Needs a prior BeginTrans on this instance and does not close the connection, so
            // callers still call Close.
            this.Trans.Commit();
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void RollbackTrans()
        {
            // A closed connection has no live transaction, so the rollback is skipped, for example
            // when Open itself failed inside a batch method.
            if (this.Con.State != ConnectionState.Closed)
            {
                this.Trans.Rollback();
            }
        }
        /// <summary>
        /// 执行增删改操作
        /// </summary>
        /// <param name="commandString">sql语句</param>
        /// <param name="cmdType">命令类型</param>
        /// <returns>返回影响的行数</returns>
        public int ExcuteNonQuery(string commandString, CommandType cmdType)
        {
            try
            {
                this.Cmd = this.GetCommand();
                Cmd.CommandText = commandString;
                Cmd.CommandType = cmdType;

                // The row count sets the flag passed to DataHelper.WriteSqlToLog: 2 rows passes
                // true, while 0 rows passes false even though nothing failed.
                int result= Cmd.ExecuteNonQuery();
                if (result > 0)
                {
                    DataHelper.WriteSqlToLog(commandString, true);
                }
                else
                {
                    DataHelper.WriteSqlToLog(commandString, false);
                }
                return result;
            }
            catch (Exception e)
            {
                DataHelper.WriteSqlToLog(commandString, false, null, e.Message);
                // A failure returns 0, the same value as a statement that matched no rows, so the
                // result alone does not tell them apart.
                return 0;
            }
            finally
            {
                // Closes at the end of every call, so using this between BeginTrans and
                // CommitTrans would close the connection under that transaction.
                this.Close();
            }
        }
        /// <summary>
        /// 执行带参数增删改操作
        /// </summary>
        /// <param name="commandString">sql语句</param>
        /// <param name="cmdType">命令类型</param>
        /// <param name="parameters">参数集合</param>
        /// <returns>返回影响的行数</returns>
        public int ExcuteNonQuery(string commandString, CommandType cmdType, SqlParameter[] parameters)
        {
            try
            {
                this.Cmd = this.GetCommand();
                // Cleared in case Cmd still holds parameters from an earlier call on a connection
                // that stayed open.
                Cmd.Parameters.Clear();
                Cmd.CommandText = commandString;
                Cmd.CommandType = cmdType;
                // A null or empty array runs the command with no parameters.
                if (parameters != null && parameters.Length != 0)
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        Cmd.Parameters.Add(parameter);
                    }
                }
                int result=Cmd.ExecuteNonQuery();

                if (result > 0)
                {
                    DataHelper.WriteSqlToLog(commandString, true, parameters);
                }
                else
                {
                    DataHelper.WriteSqlToLog(commandString, false, parameters);
                }
                return result;
            }
            catch (Exception e)
            {
                DataHelper.WriteSqlToLog(commandString, false,parameters, e.Message);
                return 0;
            }
            finally
            {
                // The disposed Cmd is not used again, since Close below makes the next Open create
                // a new one.
                this.Cmd.Dispose();
                this.Close();
            }
        }


        /// <summary>
        /// 执行事务sql 数量
        /// </summary>
        /// <param name="commandString">命令字符串</param>
        /// <param name="cmdType">命令类型</param>
        /// <returns></returns>
        public int ExcuteTransNonQuery(string commandString, CommandType cmdType)
        {
            // Called after BeginTrans: the connection is already open, so GetCommand returns the
            // same Cmd and this attaches the current Trans to it. Exceptions are not caught and
            // the connection stays open, so the caller chooses CommitTrans or RollbackTrans and
            // then calls Close.
            this.Cmd = this.GetCommand();
            Cmd.Transaction = Trans;
            Cmd.CommandText = commandString;
            Cmd.CommandType = cmdType;
            return Cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// 执行带参数的事务sql 数量
        /// </summary>
        /// <param name="commandString">命令字符串</param>
        /// <param name="cmdType">命令类型</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public int ExcuteTransNonQuery(string commandString, CommandType cmdType, SqlParameter[] parameters)
        {
            this.Cmd = this.GetCommand();
            // Cleared because Cmd is reused for every statement in the transaction, and the
            // previous statement's parameters would otherwise remain on it.
            Cmd.Parameters.Clear();
            Cmd.Transaction = Trans;
            Cmd.CommandType = cmdType;
            Cmd.CommandText = commandString;
            if (parameters != null && parameters.Length != 0)
            {
                foreach (SqlParameter parameter in parameters)
                {
                    Cmd.Parameters.Add(parameter);
                }
            }
            return Cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// 执行事务操作
        /// </summary>
        /// <param name="SqlList">sql语句List集合</param>
        /// <returns>返回对象是否发生异常，如果发生回滚操作，</returns>
        public bool ExecuteTransSql(IList<string> SqlList)
        {
            // i counts statements started, so in the error log it is the 1-based position of the
            // failing one: with three statements and the second failing, it reads 2, and 0 means
            // the failure came before any statement ran.
            int i=0;
            StringBuilder  logstr = new StringBuilder();
            // The log text, with the count and every statement, is built before anything runs; a
            // null list throws here, outside the try, and reaches the caller.
            logstr.Append(String.Format("共计【{0}】条{1}",SqlList.Count,LogNet.LogNetNewLine));
            foreach (string sql in SqlList)
            {
                logstr.Append(sql + " \r\n<br/><br/>");
            }
            try
            {
                // GetCommand opens the connection, so the Open inside BeginTrans does nothing and
                // this Cmd stays in place.
                this.Cmd = GetCommand();
                this.BeginTrans();
                Cmd.Transaction = Trans;
                Cmd.CommandType = CommandType.Text;
                // Statements run in list order on one command; the first exception stops the loop
                // and rolls back every earlier statement.
                foreach (string sql in SqlList)
                {
                    i++;
                    Cmd.CommandText = sql;
                    Cmd.ExecuteNonQuery();
                }
                // An empty list runs nothing and still commits and returns true.
                this.CommitTrans();
                DataHelper.WriteSqlToLog(logstr.ToString(), true);
                return true;
            }
            catch (Exception e)
            {
                // LogNetType.Sql sends this to the logerror_sql logger at Warn level, with the
                // failing index ahead of the whole batch text.
                LogNet.WriteLog(String.Format("错误索引：{0}{1}",i, LogNet.LogNetNewLine) + logstr.ToString(), e, LogNetType.Sql);
                this.RollbackTrans();
                return false;
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// 执行带参数事务的语句
        /// </summary>
        /// <param name="SqlList"></param>
        /// <returns></returns>
        public bool ExecuteTransSqlPar(IList<BathSqlModel> SqlList)
        {
            string msgggg = "";
            StringBuilder parlogstr = new StringBuilder();
            parlogstr.Append(String.Format("共计【{0}】条{1}", SqlList.Count, "\r\n<br/><br/>"));
            int i = 0;
            // Null entries are left out of the log text, but they stop execution below.
            foreach (BathSqlModel batchSqlM in SqlList)
            {
                if (batchSqlM != null)
                {
                    // Only parameter values are logged, comma-joined, without their names.
                    var ddd = batchSqlM.sps == null ? "" : string.Join<object>(",", batchSqlM.sps.Select(c => c.Value));
                    parlogstr.Append(batchSqlM.sql + "  " + ddd + " \r\n<br/><br/>");
                }
            }
            try
            {
                this.Cmd = GetCommand();
                this.BeginTrans();
                Cmd.Transaction = Trans;
                Cmd.CommandType = CommandType.Text;

                foreach (BathSqlModel batchSqlM in SqlList)
                {
                    i++;
                    // A null entry returns false at once, without committing or logging; the
                    // finally still closes the connection, and statements already run in this
                    // transaction are never committed.
                    if (batchSqlM == null)
                    {
                        return false;
                    }
                    Cmd.CommandText = batchSqlM.sql;
                    // Cleared for each statement because the one Cmd carries every statement of
                    // the batch.
                    Cmd.Parameters.Clear();
                    if (batchSqlM.sps != null && batchSqlM.sps.Length != 0)
                    {
                        foreach (SqlParameter par in batchSqlM.sps)
                        {
                            Cmd.Parameters.Add(par);
                        }
                    }
                    Cmd.ExecuteNonQuery();
                }
                this.CommitTrans();

                DataHelper.WriteSqlToLog(parlogstr.ToString(), true, null, "");
                return true;
            }
            catch (Exception e)
            {
                LogNet.WriteLog(String.Format("错误索引{0}{1}", i, LogNet.LogNetNewLine) + parlogstr.ToString(), e, LogNetType.Sql);
                this.RollbackTrans();
                msgggg = e.Message;
                return false;
            }
            finally
            {
                this.Close();
            }
        }



        /// <summary>
        /// 获得表id(表ID)
        /// </summary>
        /// <param name="TableName">表名称</param>
        /// <param name="FeildName">字段名称</param>
        /// <returns>返回一个字符串IDs</returns>
        public string GetMaxID(string TableName, string FeildName)
        {
            try
            {
                this.Cmd = this.GetCommand();
                Cmd.CommandType = CommandType.Text;
                Cmd.CommandText = "SELECT max(" + FeildName + ") FROM " + TableName;
                Object obj = Cmd.ExecuteScalar();
                // An empty table gives NULL, so the first ID is "1"; otherwise it is the maximum
                // plus one, so a maximum of 41 returns "42".
                if (Object.Equals(obj, null) || Object.Equals(obj, DBNull.Value))
                {
                    return "1";
                }
                else
                {
                    // The maximum must parse as an int; anything else throws, and with no catch
                    // here the exception reaches the caller after the connection is closed.
                    int result = int.Parse(obj.ToString()) + 1;
                    return result.ToString()  ?? "";
                }
            }
            finally
            {
                this.Close();
            }
        }
        /// <summary>
        /// 执行一条sql语句，返回首行首列结果，不带参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="cmdType">语句类型</param>
        /// <returns></returns>
        public string ExecuteScalar(string commandString, CommandType cmdType)
        {
            try
            {
                this.Cmd = GetCommand();
                this.Cmd.CommandType = cmdType;
                Cmd.CommandText = commandString;
                Object obj = Cmd.ExecuteScalar();
                // NULL, DBNull and errors all come back as "", so an empty string does not tell a
                // missing value from a failure.
                if (Object.Equals(obj, null) || Object.Equals(obj, DBNull.Value))
                {
                    return "";
                }
                return obj.ToString();
            }
            catch (Exception e)
            {
                return "";
            }
            finally
            {
                Cmd.Dispose();
                this.Close();
            }
        }
        /// <summary>
        //执行带参数的sql，返回首行首列的结果
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="cmdType"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public string ExecuteScalar(string commandString, CommandType cmdType, params SqlParameter[] parameters)
        {
            try
            {
                this.Cmd = this.GetCommand();
                Cmd.CommandType = cmdType;
                Cmd.CommandText = commandString;
                // Called with no trailing arguments, the params array is empty and nothing is
                // added.
                if (parameters != null && parameters.Length != 0)
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        Cmd.Parameters.Add(parameter);
                    }
                }
                Object obj = Cmd.ExecuteScalar();
                if (Object.Equals(obj, null) || Object.Equals(obj, DBNull.Value))
                {
                    return "";
                }
                return obj.ToString();
            }
            catch (Exception e)
            {
                // As in the overload above, a failure comes back as "".
                return "";
            }
            finally
            {
                this.Cmd.Dispose();
                this.Close();
            }
        }
        /// <summary>
        //得到一个datatable表
        /// </summary>
        /// <param name="commandString">sql语句</param>
        /// <param name="cmdType">命令类型</param>
        /// <returns></returns>
        public DataTable GetDataTable(string commandString, CommandType cmdType)
        {
            // A null DataSet from a failed query is passed on as null; on success only the first
            // result table is returned.
            DataSet datas =GetDataSet(commandString, cmdType);
            if (datas == null)
            {
                return null;
            }
            // A command that yields no result set leaves the DataSet with no tables, and this
            // index then throws.
            return datas.Tables[0];
        }
        /// <summary>
        ///带参数
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="cmdType"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string commandString, CommandType cmdType, SqlParameter[] parameters)
        {
            DataSet datas = this.GetDataSet(commandString, cmdType, parameters);
            return datas.Tables[0];
        }
        /// <summary>
        /// //执行一条sql，返回一个DataSet
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string commandString, CommandType cmdType)
        {
            try
            {
                this.Cmd = GetCommand();
                DataSet ds = new DataSet();
                // A new adapter on each call; because the connection is already open, Fill leaves
                // it open for the finally to close.
                SqlDataAdapter sda = this.GetDbAdapter();
                Cmd.CommandType = cmdType;
                Cmd.CommandText = commandString;
                sda.SelectCommand = Cmd;
                sda.Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                this.Cmd.Dispose();
                this.Close();
            }
        }
        /// <summary>
        /// 带参数
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="cmdType"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string commandString, CommandType cmdType, SqlParameter[] parameters)
        {
            try
            {
                this.Cmd = this.GetCommand();
                Cmd.CommandType = cmdType;
                Cmd.CommandText = commandString;
                if (parameters != null && parameters.Length != 0)
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        Cmd.Parameters.Add(parameter);
                    }
                }
                SqlDataAdapter adapter = this.GetDbAdapter();
                adapter.SelectCommand = Cmd;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                // Clearing detaches the caller's SqlParameter objects so they can be added to
                // another command, since a parameter can belong to only one collection at a time.
                this.Cmd.Parameters.Clear();
                return ds;
            }
            catch (Exception e)
            {
                return null;
            }
            finally
            {
                this.Cmd.Dispose();
                this.Close();
            }
        }

        /// <summary>
        /// 执行数据查询，返回DbDataReader对象
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public SqlDataReader ExcuteDataReader(string commandString, CommandType cmdType)
        {
            try
            {
                this.Cmd = this.GetCommand();
                Cmd.CommandType = cmdType;
                Cmd.CommandText = commandString;
                // CloseConnection ties the connection to the reader: it stays open until the
                // caller closes or disposes the reader, and closing the reader closes it. With no
                // catch, errors reach the caller.
                return Cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            finally
            {
                Cmd.Dispose();
            }
        }
        /// <summary>
        /// 执行带参的数据查询
        /// </summary>
        /// <param name="commandString">查询语句</param>
        /// <param name="cmdType">查询类型</param>
        /// <param name="parameters">参数集合</param>
        /// <returns>返回一个DataReader对象</returns>
        public SqlDataReader ExecuteReader(string commandString, CommandType cmdType, SqlParameter[] parameters)
        {
            // Set up before the try, so a failure to open throws without reaching the finally.
            this.Cmd = this.GetCommand();
            // Cleared because the connection may still be open from an earlier call, in which case
            // Open keeps the old Cmd and its parameters.
            Cmd.Parameters.Clear();
            Cmd.CommandType = cmdType;
            Cmd.CommandText = commandString;
            try
            {
                if (parameters != null && parameters.Length != 0)
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        Cmd.Parameters.Add(parameter);
                    }
                }
                return Cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            finally
            {
                Cmd.Dispose();
            }
        }
        /// <summary>
        /// 创建一个参数对象
        /// </summary>
        /// <returns></returns>
        public SqlParameter CreateParameter()
        {
            return new SqlParameter();
        }
        /// <summary>
        /// 创建一个参数实例 ，赋值名称 和值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <returns></returns>
        public SqlParameter CreateParameter(string parameterName, object value)
        {
            return new SqlParameter(parameterName, value);
        }
        /// <summary>
        /// 获取DataAdapter对象
        /// </summary>
        /// <returns></returns>
        public SqlDataAdapter GetDbAdapter()
        {
            // Returns an adapter with no command; callers assign SelectCommand before Fill.
            return new SqlDataAdapter();
        }


        /// <summary>
        /// 批量入库操作
        /// </summary>
        /// <param name="dtInsert">需要插入的数据表</param>
        /// <param name="dtName">查询该数据</param>
        /// <param name="sqls">操作数据表过程中需要改变的操作</param>
        /// <returns></returns>
        public bool SqlBulkCopy(DataTable dtInsert, string dtName, int BatchSize, List<string> sqls)
        {
            // The using block disposes the helper's own Con on exit, so this instance's connection
            // is finished after the call. Con must be closed on entry, since Open throws on an
            // open connection, and an Open failure here is outside the try.
            using (SqlConnection conn = this.Con)
            {
                conn.Open();
                using (SqlTransaction sts = conn.BeginTransaction())
                {
                    try
                    {
                        // With default options and no column mappings, columns of dtInsert map to
                        // dtName by position. BatchSize sets the rows per round trip, and 0 sends
                        // all rows in one batch.
                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, sts))
                        {
                            sbc.DestinationTableName = dtName;
                            sbc.BatchSize = BatchSize;
                            sbc.WriteToServer(dtInsert);
                        }
                        // These statements run in the same transaction after the bulk insert, so a
                        // failure in any of them also undoes the inserted rows; a null sqls throws
                        // inside the try and takes the same path.
                        foreach (string item in sqls)
                        {
                            using (SqlCommand sCommand = new SqlCommand(item, conn, sts))
                            {
                                sCommand.ExecuteNonQuery();
                            }
                        }
                        sts.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        sts.Rollback();
                        LogNet.WriteLog("批量插入失败",e, LogNetType.Sql);
                        return false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 批量处理sql结果原子
    /// </summary>
    public class BathSqlModel
    {
        /// <summary>
        /// One statement of a batch for ExecuteTransSqlPar; sps may be null or empty when the
        /// statement has no parameters.
        /// </summary>
        public string sql { get; set; }
        public SqlParameter[] sps { get; set; }
    }
}
