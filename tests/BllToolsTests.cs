/*
 * Checks BLL's Tools conversions and its pinyin-initial helper on in-memory values, and RedisBLL's
 * set-if-absent guard on a key made unique for each run by a GUID.
 */
using System;
using System.Data;
using BLL;
using Xunit;

namespace Tests
{
    public class BllToolsTests
    {
        [Fact]
        public void JsonToDataTable_KeepsLaterDecimalsAfterAnIntegerFirstRow()
        {
            // As MysqlBLL.DeliveryAndPrinting reads a posted detail list: Quantity 1 then 1.5 must not become 2.
            DataTable dt = Tools.JsonToDataTable_NEW("[{\"ID\":1,\"Quantity\":1},{\"ID\":2,\"Quantity\":1.5,\"Note\":null}]");
            Assert.Equal(1.5m, MySqlDAL.DataHelper.ToDecimal(dt.Rows[1]["Quantity"].ToString()));
            // A JSON null has to arrive as DBNull.Value, the way a database NULL would.
            Assert.Equal(DBNull.Value, dt.Rows[1]["Note"]);
        }

        [Fact]
        public void DataTableToListModel_FillsByColumnName_AndLeavesNullsAtTheDefault()
        {
            // As MysqlBLL.StockInOutTickets turns a DAL table into models: a NULL int column must not throw.
            var dt = new DataTable();
            dt.Columns.Add("ClientNo", typeof(string));
            dt.Columns.Add("AddDate", typeof(DateTime));
            dt.Columns.Add("rn", typeof(int));
            dt.Rows.Add("K1", new DateTime(2024, 5, 1, 8, 30, 0), DBNull.Value);
            // ClientNo and AddDate are matched to properties by column name; the rn cell is
            // DBNull, so the model's int keeps its default of 0.
            var m = Tools.DataTableToListModel<MySqlDAL.CommonModel.MapClientOrderModel>(dt)[0];
            Assert.Equal(("K1", new DateTime(2024, 5, 1, 8, 30, 0), 0), (m.ClientNo, m.AddDate, m.rn));
        }

        [Fact]
        public void GetSpellCode_GivesPinyinInitialsAndKeepsOtherCharacters()
        {
            Assert.Equal("BC", Tools.GetSpellCode("白菜"));
            // Digits and Latin letters pass through unchanged and only the Chinese characters
            // become capital initials, so 绿豆芽 gives LDY.
            Assert.Equal("500gLDY", Tools.GetSpellCode("500g绿豆芽"));
        }

        [Fact]
        public void SetValueWhenNotExist_ReturnsTheHolderUntilRemoved()
        {
            string key = "guard" + Guid.NewGuid().ToString("N");
            // An empty string means the value was stored; a later call with another value gets the
            // current holder back instead of replacing it.
            Assert.Equal("", RedisBLL.SetValueWhenNotExist("C01", key, "张三", 60));
            Assert.Equal("张三", RedisBLL.SetValueWhenNotExist("C01", key, "李四", 60));
            // The same key under another first argument, C02, is a separate entry, so it is still
            // free.
            Assert.Equal("", RedisBLL.SetValueWhenNotExist("C02", key, "李四", 60));
            RedisBLL.RemoveVaule("C01", key);
            Assert.Equal("", RedisBLL.SetValueWhenNotExist("C01", key, "李四", 60));
        }
    }
}
