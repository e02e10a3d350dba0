/*
 * Builds SQL statements for arbitrary tables and runs them against SQL Server through a
 * MySqlHelper held per instance. Column names come from Hashtable keys or MoreQueryCondition
 * items, and values are passed as SqlParameters. Most methods execute immediately. The
 * _ReturnBathSql variants only build a BathSqlModel holding sql and sps, which callers collect and
 * later run together through CommonTranBathSqlPar or CommonTranBathSqlParCheckAndExct. The PreSign
 * counter is shared by every BathSql builder and bumped on each call, so parameter names stay
 * distinct when several statements share one batch. Condition lists pass through AddSqlParameter,
 * which appends WHERE terms, then ORDER BY, then OFFSET/FETCH.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace MySqlDAL
{
    /// <summary>
    /// 该类统一处理增删改查
    /// </summary>
    public class CommonDAL
    {
        private MySqlHelper SqlHelper;
        /// <summary>
        /// Counter that PreSignGet appends to parameter prefixes. It only grows until PreSignClear
        /// resets it, so one instance building several batch statements gets suffixes 1, 2, 3 and
        /// so on.
        /// </summary>
        private int PreSign;//开关 

        public CommonDAL()
        {
            SqlHelper = new MySqlHelper();
            // Starting at 0 means the first PreSignGet call yields suffix 1.
            PreSignClear();
        }

        /// <summary>
        /// 清空预备标记
        /// </summary>
        public void PreSignClear()
        {
            PreSign = 0;
        }
        /// <summary>
        /// 打印数据库连接串
        /// </summary>
        public void PrintDBString()
        {
            // Writes the connection string reported by MySqlHelper to the common log.
            string conn = SqlHelper.GetDBString();
            LogNet.WriteLog("打印数据库连接串----" + conn, LogNetType.Commom);
        }

        /// <summary>
        /// 获取预备符
        /// </summary>
        /// <param name="P"></param>
        private string PreSignGet(string P)
        {
            // The counter is incremented before use, so with P = "" successive calls yield "1",
            // "2", and with P = "a" they yield "a1", "a2".
            PreSign = PreSign + 1;
            return P + PreSign.ToString();
        }
        /// <summary>
        /// 插入数据类
        /// </summary>
        /// <param name="TableName">表名称</param>
        /// <param name="ht">插入数据的哈希表</param>
        /// <returns>返回成功插入的行数</returns>
        public int CommonInsert(string TableName, System.Collections.Hashtable ht)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" Insert Into ");
            sb.Append(TableName);
            sb.Append("(");

            StringBuilder sbColums = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            // One parameter slot per key. Columns, placeholders and parameters are filled in the
            // same loop, so their order matches even though Hashtable order is unspecified.
            SqlParameter[] sps = new SqlParameter[ht.Count];
            int ins = 0;
            foreach (string key in ht.Keys)
            {
                // Each piece starts with a comma; the Substring calls below strip the first one.
                sbColums.Append("," + key);
                sbValues.Append(",@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(ht[key]));
                ins = ins + 1;
            }

            // Substring(1, Length - 1) drops the leading comma. For example, keys Name and Age
            // give " Insert Into T(Name,Age) Values (@Name,@Age)".
            sb.Append(DataHelper.ToStringNew(sbColums).Substring(1, DataHelper.ToStringNew(sbColums).Length - 1) + ") Values (");
            sb.Append(DataHelper.ToStringNew(sbValues).Substring(1, DataHelper.ToStringNew(sbValues).Length - 1) + ")");
            // Returns the affected-row count reported by MySqlHelper.ExcuteNonQuery.
            return SqlHelper.ExcuteNonQuery(DataHelper.ToStringNew(sb), CommandType.Text, sps);

        }
        /// <summary>
        /// 获取插入数据库的语句
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public string CommonInsert_ReturnSql(string TableName, System.Collections.Hashtable ht)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" Insert Into ");
            sb.Append(TableName);
            sb.Append("(");

            StringBuilder sbColums = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            foreach (string key in ht.Keys)
            {
                sbColums.Append("," + key);
                // Values are inlined as quoted literals with every single quote doubled, so O'Neil
                // becomes 'O''Neil'. A null value becomes '' because the null-conditional chain
                // yields null and concatenation treats null as empty.
                sbValues.Append(",'" + ht[key]?.ToString()?.Replace("'", "''") + "'");
            }

            sb.Append(DataHelper.ToStringNew(sbColums).Substring(1, DataHelper.ToStringNew(sbColums).Length - 1) + ") Values (");
            sb.Append(DataHelper.ToStringNew(sbValues).Substring(1, DataHelper.ToStringNew(sbValues).Length - 1) + ")");
            // Only returns the text; nothing is executed here.
            return DataHelper.ToStringNew(sb);
        }
        /// <summary>
        /// 获取插入插入数据库的BathSqlModel对象
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ht"></param>
        /// <param name="ParSign">分组标记：相同的标记作为一组   如果希望插入的数据是同一组，则需要用相同的标记</param>
        /// <returns></returns> 
        public BathSqlModel CommonInsert_ReturnBathSql(string TableName, System.Collections.Hashtable ht, string ParSign = "")
        {
            // ParSign is replaced by ParSign plus the next counter value. Two calls with the
            // default "" therefore produce names like @1Name and @2Name, which can sit in one
            // batch without clashing.
            ParSign = PreSignGet(ParSign);

            var item = new BathSqlModel();
            StringBuilder sb = new StringBuilder();
            sb.Append(" Insert Into ");
            sb.Append(TableName);
            sb.Append("(");

            StringBuilder sbColums = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            SqlParameter[] sps = new SqlParameter[ht.Count];
            int ins = 0;
            foreach (string key in ht.Keys)
            {
                sbColums.Append("," + key);
                sbValues.Append(",@" + ParSign + key);
                sps[ins] = new SqlParameter("@" + ParSign + key, DataHelper.ToStringNew(ht[key]));
                ins = ins + 1;
            }

            sb.Append(DataHelper.ToStringNew(sbColums).Substring(1, DataHelper.ToStringNew(sbColums).Length - 1) + ") Values (");
            sb.Append(DataHelper.ToStringNew(sbValues).Substring(1, DataHelper.ToStringNew(sbValues).Length - 1) + ")");

            // Nothing runs here; the caller executes item.sql with item.sps later.
            item.sql = sb.ToString();
            item.sps = sps;
            return item;

        }
        /// <summary>
        /// 插入并返回主键    需要主键为数值
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public int CommonInsert_returnId(string TableName, System.Collections.Hashtable ht)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" Insert Into ");
            sb.Append(TableName);
            sb.Append("(");

            StringBuilder sbColums = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            SqlParameter[] sps = new SqlParameter[ht.Count];
            int ins = 0;
            foreach (string key in ht.Keys)
            {
                sbColums.Append("," + key);
                sbValues.Append(",@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(ht[key]));
                ins = ins + 1;
            }

            sb.Append(DataHelper.ToStringNew(sbColums).Substring(1, DataHelper.ToStringNew(sbColums).Length - 1) + ") Values (");
            sb.Append(DataHelper.ToStringNew(sbValues).Substring(1, DataHelper.ToStringNew(sbValues).Length - 1) + ")");

            // Adds a second statement to the same command. @@IDENTITY returns the last identity
            // value generated in the session, and DataHelper.ToInt converts that scalar into the
            // return value.
            sb.Append(" ;select @@IDENTITY as id");
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(DataHelper.ToStringNew(sb), CommandType.Text, sps));
        }
        /// <summary>
        /// 修改数据方法
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htValue"></param>
        /// <param name="htWhere"></param>
        /// <returns></returns>
        public int CommonUpdate(string TableName, System.Collections.Hashtable htValue, System.Collections.Hashtable htWhere)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" Update ");
            sb.Append(TableName);
            sb.Append(" Set ");
            bool isFirst = true;
            // Set and where parameters share one array. Where parameters get an @W prefix, so a
            // column used in both, such as Status, binds as @Status and @WStatus.
            SqlParameter[] sps = new SqlParameter[htValue.Count + htWhere.Count];
            int ins = 0;
            foreach (string key in htValue.Keys)
            {
                // Only the first Set item is written without a leading comma.
                if (isFirst == true)
                {
                    isFirst = false;
                    sb.Append(key);
                    sb.Append("=");
                    sb.Append("@" + key);
                    sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htValue[key]));
                }
                else
                {
                    sb.Append("," + key);
                    sb.Append("=");
                    sb.Append("@" + key);
                    sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htValue[key]));

                }
                ins = ins + 1;
            }
            // where 1=1 lets every following condition start with and.
            sb.Append(" where 1=1 ");
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@W" + key);
                sps[ins] = new SqlParameter("@W" + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            // An empty htWhere returns 0 before executing, so this method never runs an update
            // without a condition.
            if (htWhere.Count == 0)
            {
                return 0;
            }

            return SqlHelper.ExcuteNonQuery(DataHelper.ToStringNew(sb), CommandType.Text, sps);
        }
        /// <summary>
        /// 获取修改库语句的BathSqlModel对象
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htValue"></param>
        /// <param name="htWhere"></param>
        /// <param name="ParSign"></param>
        /// <returns></returns>
        public BathSqlModel CommonUpdate_ReturnBathSql(string TableName, System.Collections.Hashtable htValue, System.Collections.Hashtable htWhere, string ParSign = "")
        {
            // Uses the same counter suffix as inserts: with ParSign "" and the counter at 2, Name
            // binds as @3Name and its where value as @W3Name.
            ParSign = PreSignGet(ParSign);
            var item = new BathSqlModel();

            StringBuilder sb = new StringBuilder();
            sb.Append(" Update ");
            sb.Append(TableName);
            sb.Append(" Set ");
            bool isFirst = true;
            SqlParameter[] sps = new SqlParameter[htValue.Count + htWhere.Count];
            int ins = 0;
            foreach (string key in htValue.Keys)
            {
                if (isFirst == true)
                {
                    isFirst = false;
                    sb.Append(key);
                    sb.Append("=");
                    sb.Append("@" + ParSign + key);
                    sps[ins] = new SqlParameter("@" + ParSign + key, DataHelper.ToStringNew(htValue[key]));
                }
                else
                {
                    sb.Append("," + key);
                    sb.Append("=");
                    sb.Append("@" + ParSign + key);
                    sps[ins] = new SqlParameter("@" + ParSign + key, DataHelper.ToStringNew(htValue[key]));

                }
                ins = ins + 1;
            }
            sb.Append(" where 1=1 ");
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@W" + ParSign + key);
                sps[ins] = new SqlParameter("@W" + ParSign + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            // For an empty htWhere this returns null instead of a model, and the counter has
            // already been incremented.
            if (htWhere.Count == 0)
            {
                return null;
            }

            item.sql = sb.ToString();
            item.sps = sps;
            return item;
        }
        /// <summary>
        /// 判断是否存在该记录
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htWhere"></param>
        /// <returns></returns>
        public int CommonIsExist(string TableName, System.Collections.Hashtable htWhere)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            SqlParameter[] sps = new SqlParameter[htWhere.Count];
            int ins = 0;
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            // Returns the number of matching rows, not just 0 or 1; a null result and a zero count
            // both give 0. An empty htWhere counts the whole table.
            object result = SqlHelper.ExecuteScalar(DataHelper.ToStringNew(sb), CommandType.Text, sps);
            if (result == null || DataHelper.ToInt(result) == 0)
            {
                return 0;
            }
            else
            {
                return DataHelper.ToInt(result);
            }
        }
        /// <summary>
        /// 获取单表数据 支持相等查询
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htWhere"></param>
        /// <param name="strColumn">为空则查询*</param>
        /// <returns></returns>
        public DataTable CommonSingleTableList(string TableName, System.Collections.Hashtable htWhere, string[] strColumn = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select ");
            // Columns are joined with commas and no comma follows the last one. A null or empty
            // array selects *.
            if (strColumn != null && strColumn.Length > 0)
            {
                for (int i = 0; i < strColumn.Length; i++)
                {
                    if (i == strColumn.Length - 1)
                    {
                        sb.Append(strColumn[i]);
                    }
                    else
                    {
                        sb.Append(strColumn[i] + ",");
                    }
                }
            }
            else
            {
                sb.Append(" * ");
            }
            sb.Append(" from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            // An empty htWhere leaves only 1=1, so every row is returned.
            SqlParameter[] sps = new SqlParameter[htWhere.Count];
            int ins = 0;
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            return SqlHelper.GetDataTable(DataHelper.ToStringNew(sb), CommandType.Text, sps);
        }
        /// <summary>
        /// 获取单表数据   可以支持  多种类型的比较操作
        /// </summary>
        /// <param name="TableName">操作表名</param>
        /// <param name="list">操作类型集合</param>
        /// <param name="strColumn">获取列名字符串数组</param>
        /// <returns></returns>
        public DataTable CommonSingleTableList(string TableName, List<MoreQueryCondition> list = null, string[] strColumn = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select ");
            if (strColumn != null && strColumn.Length > 0)
            {
                for (int i = 0; i < strColumn.Length; i++)
                {
                    if (i == strColumn.Length - 1)
                    {
                        sb.Append(strColumn[i]);
                    }
                    else
                    {
                        sb.Append(strColumn[i] + ",");
                    }
                }
            }
            else
            {
                sb.Append(" * ");
            }
            sb.Append(" from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            //添加参数
            var sps = AddSqlParameter(sb, list);
            // With list null, AddSqlParameter appends nothing and returns null, which is passed on
            // as the parameter array.
            return SqlHelper.GetDataTable(DataHelper.ToStringNew(sb), CommandType.Text, sps);
        }

        /// <summary>
        /// 查询表 返回单列
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Column"></param>
        /// <param name="htWhere"></param>
        /// <returns></returns>
        public string CommonSingleTableSingleColums(string TableName, string Column, System.Collections.Hashtable htWhere)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select ");
            sb.Append(Column);
            sb.Append(" from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            SqlParameter[] sps = new SqlParameter[htWhere.Count];
            int ins = 0;
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            // ExecuteScalar gives the first column of the first row. A null result and a value
            // that converts to an empty string both return "".
            var Result = SqlHelper.ExecuteScalar(DataHelper.ToStringNew(sb), CommandType.Text, sps);
            if (Result == null || DataHelper.ToStringNew(Result) == "")
            {
                return "";
            }
            return DataHelper.ToStringNew(Result);

        }
        public string CommonSingleTableSingleColums(string TableName, string Column, List<MoreQueryCondition> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select ");
            sb.Append(Column);
            sb.Append(" from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            //添加参数
            var sps = AddSqlParameter(sb, list);
            var Result = SqlHelper.ExecuteScalar(DataHelper.ToStringNew(sb), CommandType.Text, sps);
            if (Result == null || DataHelper.ToStringNew(Result) == "")
            {
                return "";
            }
            return DataHelper.ToStringNew(Result);

        }
        /// <summary>
        /// 获取某表的某列的最大值 格式返回
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="ColumnName">具体列名称</param>
        /// <param name="PreData">生成格式的类型字符</param>
        /// <param name="LastNumber">总长度</param>
        /// <param name="ht">筛选条件：为NULL代表不要筛选条件</param>
        /// <param name="ReturnMaxNum">默认为false,如果传true 表明返回最大数使用</param>
        /// <returns></returns>
        public string CommonGetSystemMaxCode(string TableName, string ColumnName, string PreData, int LastNumber, Hashtable ht = null, bool ReturnMaxNum = false)
        {
            string ReZhan = "";
            int SystemMaxCode = 0;
            List<SqlParameter> sps = new List<SqlParameter>();
            // PreData is the code prefix. It is bound once and used both in the like filter and in
            // the order by.
            sps.Add(new SqlParameter("@PreData", DataHelper.ToStringNew(PreData)));
            // Matches codes that begin with the prefix; top(1) with the descending order below
            // picks the highest numeric suffix.
            string Sql = "select top(1) " + ColumnName + " from " + TableName + " where " + ColumnName + " like @PreData + '%' ";
            object SqlResult;
            if (ht != null)
            {
                int ins = 0;
                foreach (var item in ht.Keys)
                {
                    // Extra equality filters use positional parameter names @H0, @H1 and so on,
                    // rather than column names.
                    Sql = Sql + " and " + DataHelper.ToStringNew(item) + "=@H" + ins.ToString() + " ";
                    sps.Add(new SqlParameter("@H" + ins.ToString(), ht[item]?.ToString() ?? ""));
                    ins = ins + 1;
                }
            }
            // Sorts by the numeric remainder rather than by text, so ORD10 ranks above ORD9. The
            // remainder after the prefix is removed must convert to int.
            Sql = Sql + " order by CONVERT(int,REPLACE(" + ColumnName + ",@PreData,'')) desc";
            SqlResult = SqlHelper.ExecuteScalar(Sql, CommandType.Text, sps.ToArray());
            if (SqlResult == null || DataHelper.ToStringNew(SqlResult) == "")
            {
                // When no code matches, numbering starts at 1.
                SystemMaxCode = 1;
            }
            else
            {
                // Strips the prefix from the highest code and adds 1 to get the next number.
                SystemMaxCode = DataHelper.ToInt(DataHelper.ToStringNew(SqlResult).Replace(PreData, "")) + 1;
            }

            // LastNumber is the digit width. It grows to fit larger numbers, so width 3 with 1000
            // gives 4 digits.
            if (DataHelper.ToStringNew(SystemMaxCode).Length > LastNumber)
            {
                LastNumber = DataHelper.ToStringNew(SystemMaxCode).Length;
            }
            for (int i = 0; i < LastNumber; i++)
            {
                // Builds a custom numeric format of LastNumber zeros, for example "0000".
                ReZhan = ReZhan + "0";
            }
            if (ReturnMaxNum)
            {
                return DataHelper.ToStringNew(SystemMaxCode);    //返回的是具体的数
            }
            // Example: PreData "ORD", highest code "ORD0041", LastNumber 4 gives 41 + 1 = 42, and
            // 42.ToString("0000") yields "ORD0042". With ReturnMaxNum set, "42" is returned
            // instead.
            return PreData + SystemMaxCode.ToString(ReZhan);//返回的是带格式的数据
        }
        /// <summary>
        /// 获取唯一的单据编号 格式返回    存在并发问题，添加循环校验
        /// </summary>
        /// <param name="CustomerCode">客户编码</param>
        /// <param name="TicketType">单据类型</param>
        /// <param name="PreData">生成格式的类型字符</param>
        /// <param name="LastNumber">总长度</param>
        /// <param name="IsCustomer">默认false,如果为true,表示该单据编号根据客户区分</param>
        /// <returns></returns>
        public string CommonGetUniqueTicketCode(string CustomerCode, string TicketType, string PreData, int LastNumber, bool IsCustomer = false)
        {
            // Up to three attempts. Each attempt computes the next code from TicketCodeInf and
            // records it there.
            int NeedCirCle = 3;     //单据生成最大循环次数
            string TicketCode = "";
            while (NeedCirCle > 0)
            {
                if (IsCustomer)
                {
                    // With IsCustomer, the maximum is searched only among rows with this
                    // CustomerCode, so each customer gets its own sequence. Otherwise one sequence
                    // spans all customers.
                    TicketCode = CommonGetSystemMaxCode("TicketCodeInf", "TicketCode", PreData, LastNumber, new Hashtable() { { "CustomerCode", CustomerCode } });
                }
                else
                {
                    TicketCode = CommonGetSystemMaxCode("TicketCodeInf", "TicketCode", PreData, LastNumber);
                }
                //执行插入单据码记录表
                var htValue = new Hashtable() { { "CustomerCode", CustomerCode }, { "AddDate", DateTime.Now.Date }, { "TicketType", TicketType }, { "TicketCode", TicketCode }, { "AddTime", DateTime.Now } };
                // An insert result above 0 ends the loop; any other result recomputes the code on
                // the next pass.
                if (CommonInsert("TicketCodeInf", htValue) > 0)
                {
                    NeedCirCle = 0;
                }
                else
                {
                    NeedCirCle = NeedCirCle - 1;
                }
            }
            // Returns the last computed code, including when no insert reported a row.
            return TicketCode;
        }
        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int CommonDeleteByID(string TableName, string ID)
        {
            // Deletes by a column named ID, with the id bound as a string parameter.
            string sqlStr = "delete from " + TableName + " where ID=@ID";
            SqlParameter[] sps = new SqlParameter[]
            {
                new SqlParameter("@ID",ID)
            };
            return SqlHelper.ExcuteNonQuery(sqlStr, CommandType.Text, sps);
        }
        /// <summary>
        /// 根据HashTable删除      条件是相等关系
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htWhere"></param>
        /// <returns></returns>
        public int CommonDeleteByWhere(string TableName, System.Collections.Hashtable htWhere)
        {
            // A null or empty condition returns 0 before executing, so this overload never deletes
            // without a condition.
            if (htWhere == null || htWhere.Count == 0)
            {
                return 0;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(" Delete  from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            SqlParameter[] sps = new SqlParameter[htWhere.Count];
            int ins = 0;
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                sb.Append("@" + key);
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }

            return SqlHelper.ExcuteNonQuery(DataHelper.ToStringNew(sb), CommandType.Text, sps);
        }
        /// <summary>
        /// 获取删除数据库的BathSqlModel对象   根据HashTable删除      条件是相等关系
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="htWhere"></param>
        /// <returns></returns>
        public BathSqlModel CommonDeleteByWhere_ReturnBathSql(string TableName, System.Collections.Hashtable htWhere, string ParSign = "")
        {
            // The counter is incremented before the null check, so an empty condition still
            // consumes a suffix.
            ParSign = PreSignGet(ParSign);

            BathSqlModel item = new BathSqlModel();
            if (htWhere == null || htWhere.Count == 0)
            {
                // Returns null rather than a model when there are no conditions.
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(" Delete  from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            SqlParameter[] sps = new SqlParameter[htWhere.Count];
            int ins = 0;
            foreach (string key in htWhere.Keys)
            {
                sb.Append(" and " + key);
                sb.Append("=");
                // The @D prefix plus the counter keeps delete parameters apart from insert and
                // update ones in the same batch, for example @D4ID.
                sb.Append("@D" + ParSign + key);
                sps[ins] = new SqlParameter("@D" + ParSign + key, DataHelper.ToStringNew(htWhere[key]));
                ins = ins + 1;
            }
            item.sql = sb.ToString();
            item.sps = sps;
            return item;
        }
        /// <summary>
        /// 快速删除数据方法    多种类型的筛选条件
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="list">筛选条件</param>
        /// <returns></returns>
        public int CommonDeleteByWhere(string TableName, List<MoreQueryCondition> list)
        {
            // Returns 0 without executing when the list is null or empty.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(" Delete  from ");
            sb.Append(TableName);
            sb.Append(" where 1=1 ");
            var sps = AddSqlParameter(sb, list);
            return SqlHelper.ExcuteNonQuery(DataHelper.ToStringNew(sb), CommandType.Text, sps);
        }
        /// <summary>
        /// 执行批处理    ； 作为语句分割 ，执行时左右会各添加一个；
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool CommonTranBathSql(List<string> list)
        {
            // Hands the raw SQL strings to MySqlHelper.ExecuteTransSql and returns its result.
            var result = SqlHelper.ExecuteTransSql(list);
            return result;
        }


        /// <summary>
        /// 深复制 BathSqlModel 集合
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public List<BathSqlModel> DeepCopyBathSqlModelList(List<BathSqlModel> source)
        {
            // Builds new models and new SqlParameter objects carrying only name and value, so the
            // copy can be executed separately; an ADO.NET SqlParameter cannot belong to two
            // commands at once. A null sps stays null.
            return source.Select(item => new BathSqlModel
            {
                sql = item.sql,
                sps = item.sps?.Select(
                                    sp => new SqlParameter(sp.ParameterName, sp.Value)).ToArray()
            }).ToList();
        }
        /// <summary>
        /// 执行批处理    带有参数的操作方法
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool CommonTranBathSqlPar(List<BathSqlModel> list)
        {
            // Any exception from the batch, SqlException or otherwise, is caught and turned into
            // false, so callers get no error detail.
            try
            {
                var result = SqlHelper.ExecuteTransSqlPar(list);
                return result;
            }
            catch (System.Data.SqlClient.SqlException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
           
        }
        /// <summary>
        ///  获取Sql长度  达到size 执行一次并清空集合
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int CommonTranBathSqlParCheckAndExct(List<BathSqlModel> list,int size =100)
        {
            // Result codes: -1 when the list holds fewer than size items and nothing ran, 1 when
            // the batch reported success, 0 when it reported failure.
            int result = -1;
            if (list.Count >= size)
            {
                if (SqlHelper.ExecuteTransSqlPar(list)==true)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                // The list is cleared after execution whether it succeeded or not. Items below
                // size stay in the list for the caller to run. Exceptions are not caught here, so
                // on an exception the clear is skipped.
                list.Clear();
            }
            return result;
        }
        /// <summary>
        /// 快速往数据库表插入DataTable   注：dt的表名和数据库里的表名一致，并且字段的名称和数据类型也一致
        /// </summary>
        /// <param name="dtInsert">dt表</param>
        /// <param name="dtName">数据库里表的名称</param>
        /// <param name="sqls">需要拼接dt表的临时表行的具体字段 例如，addtime = GETDATE() </param>
        /// <returns></returns>
        public bool SqlBulkCopy(DataTable dtInsert, string dtName, List<string> sqls)
        {
            // Passes the row count of dtInsert to the helper together with the extra column
            // expressions in sqls.
            return SqlHelper.SqlBulkCopy(dtInsert, dtName, dtInsert.Rows.Count, sqls);
        }
        /// <summary>
        /// 执行存储过程  参数通过HashTable构成 例如 ht.Add("ID",100) 那么对应的存储过程ID参数值为100
        /// </summary>
        /// <param name="ProName"></param>
        /// <param name="htPar"></param>
        /// <returns></returns>
        public DataTable CommonPro_ReturnDataTable(string ProName, System.Collections.Hashtable htPar)
        {
            int ins = 0;
            // Each key becomes @key, so ht.Add("ID",100) binds @ID to the value produced by
            // DataHelper.ToStringNew.
            SqlParameter[] sps = new SqlParameter[htPar.Count];
            foreach (string key in htPar.Keys)
            {
                sps[ins] = new SqlParameter("@" + key, DataHelper.ToStringNew(htPar[key]));
                ins = ins + 1;
            }
            // ProName is run as the command text with CommandType.StoredProcedure.
            return SqlHelper.GetDataTable(ProName, CommandType.StoredProcedure, sps);
        }
        /// <summary>
        /// 参数适配器   SQL条件判断添加各种类型的条件equalTo、GreaterThan、GreaterEqualTo、like、likeLeft、likRight、
        /// 但主要的还是关系运算符 并且排序必须在所有的条件最后 两两之间用and连接 
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private SqlParameter[] AddSqlParameter(StringBuilder sb, List<MoreQueryCondition> list)
        {
            // For a null or empty list, nothing is appended to sb and null is returned.
            if (list != null && list.Count > 0)
            {
                // Only items whose Type equals DataHelper.ToStringNew(MoreQueryEnum.where) become
                // conditions; both Type and ColumnWhereType are compared as strings.
                List<MoreQueryCondition> MoreQueryConditionList = list.Where(x => x.Type == DataHelper.ToStringNew(MoreQueryEnum.where)).ToList();
                int ins = 0;
                // The array is sized for all where items, but is null and is not null items fill
                // no slot, so the unused slots are filtered out at the end.
                SqlParameter[] sps = new SqlParameter[MoreQueryConditionList.Count];
                string tempParameterName = "";
                bool ifAddParameter = true;
                foreach (var item in MoreQueryConditionList)
                {
                    ifAddParameter = true;
                    // The name combines the counter and the column, for example @L0Age and @L1Age,
                    // so one column can appear in several conditions.
                    tempParameterName = "@L" + ins.ToString() + item.ColumnName;
                    sb.Append(" and " + item.ColumnName);
                    if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereEqualTo))
                    {
                        sb.Append(" = " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereEqualToNo))
                    {
                        sb.Append(" != " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereGreaterThan))
                    {
                        sb.Append(" > " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereLessThan))
                    {
                        sb.Append(" < " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereGreaterEqualTo))
                    {
                        sb.Append(" >= " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereLittleQqualTo))
                    {
                        sb.Append(" <= " + tempParameterName);
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereLike))
                    {
                        // like puts % on both sides of the value; likeLeft puts it only before,
                        // matching values that end with it; likeRight puts it only after, matching
                        // values that start with it.
                        sb.Append(" like '%'+ " + tempParameterName + " + '%'");
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereLikeLeft))
                    {
                        // Example: Value "abc" with likeLeft matches "xabc" but not "abcx".
                        sb.Append(" like '%'+ " + tempParameterName + " + ''");
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereLikeRight))
                    {
                        sb.Append(" like ''+ " + tempParameterName + " + '%'");
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereIsNull))
                    {
                        // These operators take no operand, so ifAddParameter stays false and no
                        // slot is used.
                        sb.Append(" is null");
                        ifAddParameter = false;
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.whereIsNotNull))
                    {
                        sb.Append(" is not null");
                        ifAddParameter = false;
                    }
                    else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.AddDateLike))
                    {
                        // Same day as the value, whatever the time of day.
                        sb.Append(" is not null and DATEDIFF(DAY, " + item.ColumnName + ", " + tempParameterName + ") = 0");
                    }

                    // The counter advances only when a parameter is stored, which keeps the filled
                    // slots contiguous.
                    if (ifAddParameter)
                    {
                        sps[ins] = new SqlParameter(tempParameterName, item.Value);
                        ins = ins + 1;
                    }
                }
                //排序
                var orderList = list.Where(x => x.Type == DataHelper.ToStringNew(MoreQueryEnum.order)).ToList();
                if (orderList != null && orderList.Count() > 0)
                {
                    sb.Append(" order by ");
                    bool is1 = true;
                    foreach (var item in orderList)
                    {
                        if (is1)
                        {
                            sb.Append(item.ColumnName + " " + OrderDirection(item.Value));
                            is1 = false;
                        }
                        else
                        {
                            sb.Append("," + item.ColumnName + " " + OrderDirection(item.Value));
                        }
                    }

                }
                //分页  
                List<MoreQueryCondition> PageList = list.Where(x => x.Type == DataHelper.ToStringNew(MoreQueryEnum.Page)).ToList();
                // Page items use ColumnWhereType SkipSize or PageSize with values read through
                // DataHelper.ToInt; a missing one stays 0. SQL Server accepts OFFSET/FETCH only
                // after ORDER BY.
                if (PageList != null && PageList.Count > 0)
                {
                    //处理分页            
                    var SkipSize = 0;
                    var pageSize = 0;
                    foreach (var item in PageList)
                    {
                        if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.SkipSize))
                        {
                            SkipSize = DataHelper.ToInt(item.Value);

                        }
                        else if (item.ColumnWhereType == DataHelper.ToStringNew(MoreQueryEnum.PageSize))
                        {
                            pageSize = DataHelper.ToInt(item.Value);
                        }
                    }
                    // Example: SkipSize 40 and PageSize 20 produce OFFSET (40) ROWS FETCH NEXT
                    // (20) ROWS ONLY.
                    var str = " OFFSET (" + SkipSize.ToString() + ") ROWS FETCH NEXT (" + pageSize.ToString() + ") ROWS ONLY ";

                    sb.Append(str);
                }
                // Drops the null slots left by is null and is not null items.
                return sps.Where(sqlP => sqlP != null).ToArray();
            }
            return null;
        }

        /// <summary>
        /// 排序方向  只取 asc / desc，其余按默认排序
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string OrderDirection(string value)
        {
            // Null becomes empty, and the value is trimmed and compared case-insensitively, so "
            // DESC " gives desc. Anything else returns "" and the column sorts in SQL Server's
            // default ascending order.
            var direction = (value ?? "").Trim();
            if (direction.Equals("desc", StringComparison.OrdinalIgnoreCase))
            {
                return "desc";
            }
            if (direction.Equals("asc", StringComparison.OrdinalIgnoreCase))
            {
                return "asc";
            }
            return "";
        }




    }

    /// <summary>
    /// One query item. Type selects where, order or Page handling in AddSqlParameter;
    /// ColumnWhereType selects the operator or page field; Value holds the operand, sort direction
    /// or page number.
    /// </summary>
    public class MoreQueryCondition
    {
        public MoreQueryCondition()
        {
            // These defaults make a new item an equality where condition.
            Type = DataHelper.ToStringNew(MoreQueryEnum.where);
            ColumnWhereType = DataHelper.ToStringNew(MoreQueryEnum.whereEqualTo);
        }
        public string Type { get; set; }
        public string ColumnName { get; set; }
        public string ColumnWhereType { get; set; }

        public string Value { get; set; }
    }
}
