/*
 * Shared helpers for the database-backed tests. SQL runs through MySqlHelper with positional
 * values bound as @p0, @p1 and so on, and Sql fails the test, showing the statement, when no row
 * changes. Rows parses the JSON-encoded string that sits inside an answer's result field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MySqlDAL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Rows a test inserts and reads back through MySqlHelper, and the JSON the BLL answers.</summary>
    static class Db
    {
        /// <summary>
        /// A null value becomes DBNull.Value, so it is sent as SQL NULL.
        /// </summary>
        static SqlParameter[] Parameters(object[] values) => values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();

        public static void Sql(string sql, params object[] values) =>
            Assert.True(new MySqlHelper().ExcuteNonQuery(sql, CommandType.Text, Parameters(values)) > 0, sql);

        public static string One(string sql, params object[] values) => new MySqlHelper().ExecuteScalar(sql, CommandType.Text, Parameters(values));

        public static JObject Call(string json) => JObject.Parse(json);

        public static JArray Rows(JObject r) => JArray.Parse((string)r["result"]);
    }
}
