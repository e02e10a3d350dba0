/*
 * Tests the MySqlDAL helpers that run without a database: value conversions, second-count
 * timestamps, DataRow readers, DataTable paging and first-row insertion, the SQL filter, and
 * LogNet's routing to named loggers. Each test builds its own table or appender. The logging test
 * is the only one that touches shared state, the global log4net configuration.
 */
using System;
using System.Data;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using MySqlDAL;
using Xunit;

namespace Tests
{
    public class DataHelperTests
    {
        [Fact]
        public void Conversions_TreatBlankAsZeroAndKeepTheirRounding()
        {
            Assert.Equal(0, DBNull.Value.ToInt());
            Assert.Equal(0, " ".ToInt());
            // Blank and DBNull both read as 0, but on text such as abc ToInt throws while
            // ToDecimal returns 0.
            Assert.Throws<FormatException>(() => "abc".ToInt());
            Assert.Equal(0m, "abc".ToDecimal());
            Assert.Equal(3.46m, 3.456m.ToDecimal(4));
            Assert.Equal("2.5", "2.500".ToDecimal(true).ToString());
            Assert.Equal(1234.5m, "1,234.50".ToDecimal(false));
            Assert.Equal(DateTime.MinValue, "".ToDateTime());
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), "2024-03-05 14:30".ToDateTime());
            // The prefix is followed by the given date as year, month and day digits with no
            // separators.
            Assert.Equal("CG20240305", "CG".ToDateTicketString(new DateTime(2024, 3, 5)));
        }

        [Fact]
        public void Timestamps_CountSecondsFrom1970At8()
        {
            // 3600 seconds is one hour past the 08:00 base, and the reverse conversion turns that
            // string back into 3600.
            Assert.Equal("1970-01-01 09:00", 3600.ToDateTimeByLong());
            Assert.Equal(3600, "1970-01-01 09:00".ToIntByDateTime());
        }

        [Fact]
        public void Row_ReadsMissingOrNullColumnsAsEmpty()
        {
            var dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Qty", typeof(decimal));
            var row = dt.Rows.Add(DBNull.Value, 2.5m);
            // A DBNull cell and an absent column both read as an empty string, and GetDateTime on
            // an absent column gives MinValue instead of throwing.
            Assert.Equal("", row.GetString("Name"));
            Assert.Equal("", row.GetString("Absent"));
            Assert.Equal(2.5m, row.GetDecimal("Qty"));
            Assert.Equal(DateTime.MinValue, row.GetDateTime("Absent"));
        }

        [Fact]
        public void Paging_SkipsWholePages()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(int));
            for (int i = 0; i < 25; i++) dt.Rows.Add(i);
            // ToTableSkip counts pages from zero: page 2 of size 10 skips 20 of the 25 rows, and
            // page 3 skips 30, which leaves none.
            Assert.Equal(new[] { 20, 21, 22, 23, 24 }, dt.ToTableSkip(2, 10).AsEnumerable().Select(r => r.Field<int>("ID")));
            Assert.Equal(0, dt.ToTableSkip(3, 10).Rows.Count);
            // SkipPagesV2 counts pages from one: page 3 of size 20 offsets (3 − 1) × 20 = 40 rows.
            Assert.Equal("  OFFSET (40) ROWS FETCH NEXT (20) ROWS ONLY", new PagingDAL().Page(3, 20));
        }

        [Fact]
        public void FirstRowHelpers_InsertAtTop()
        {
            var dt = new DataTable();
            dt.Columns.Add("ID");
            dt.Columns.Add("Name");
            dt.Rows.Add("1", "米");
            Assert.Equal("全部", dt.ToTableWithAll("Name").Rows[0]["Name"]);
            Assert.Equal("0", dt.ToTable("Name", "请选择", "0").Rows[0]["ID"]);
            // Both helpers insert into the table they are given, so the one data row plus the two
            // inserted rows makes 3.
            Assert.Equal(3, dt.Rows.Count);
        }

        [Fact]
        public void SqlFilter_FlagsPunctuationAndKeywords()
        {
            Assert.True(MysqlTools.SqlFilter("a'b"));
            Assert.True(MysqlTools.SqlFilter("select name"));
            Assert.True(MysqlTools.SqlFilter("x;drop"));
            Assert.False(MysqlTools.SqlFilter("大米 5kg"));
        }

        [Fact]
        public void LogNet_RoutesEachTypeToItsLogger()
        {
            var memory = new MemoryAppender();
            // Attached at the root, the memory appender receives events from every named logger,
            // and the prefix filter below drops events that other code logged.
            log4net.Config.BasicConfigurator.Configure(memory);
            LogNet.WriteLog("route a", LogNetType.Sql);
            LogNet.WriteLog("route b", LogNetType.OnlinePay);
            LogNet.WriteLog("route c", LogNetType.Commom);
            LogNet.WriteLog("route d");
            LogNet.WriteLog("route f", LogNetType.INFO);
            LogNet.WriteLog("route e", new Exception("x"));
            var events = memory.GetEvents().Where(e => e.RenderedMessage.StartsWith("route ")).ToArray();
            Assert.Equal(new[] { "loginfo_sql", "loginfo_zf", "loginfo_Commom", "loginfo", "loginfo", "logerror" }, events.Select(e => e.LoggerName));
            Assert.Equal(Level.Error, events.Last().Level);
        }

        private class PagingDAL : BaseDAL
        {
            public string Page(int row, int size) { return SkipPagesV2(row, size); }
        }
    }
}
