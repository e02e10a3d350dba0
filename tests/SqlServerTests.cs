using System;
using System.Collections;
using System.Collections.Generic;
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using Xunit;

namespace Tests
{
    /// <summary>The DAL against the SQL Server stand-in (stubs/SqlServer) that test.sh starts on 127.0.0.1:14330.</summary>
    public class SqlServerTests
    {
        /// <summary>
        /// The code is T plus the first 12 hex digits of a new GUID, 13 characters in all.
        /// </summary>
        static string Code() => "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

        [Fact]
        public void InsertReturnsItsIdAndUpdateCountsTheRowsItChanged()
        {
            var cdal = new CommonDAL();
            string code = Code();
            int id = cdal.CommonInsert_returnId("ClientInfo", new Hashtable { { "CustomerCode", code }, { "ClientName", "张三" }, { "AddDate", DateTime.Now } });
            Assert.True(id > 0);
            Assert.Equal(1, cdal.CommonUpdate("ClientInfo", new Hashtable { { "ClientName", "李四" } }, new Hashtable { { "ID", id } }));
            // An update whose key matches no row answers 0, not an error.
            Assert.Equal(0, cdal.CommonUpdate("ClientInfo", new Hashtable { { "ClientName", "李四" } }, new Hashtable { { "ID", id + 1000 } }));
            Assert.Equal("李四", cdal.CommonSingleTableSingleColums("ClientInfo", "ClientName", new Hashtable { { "ID", id } }));
            // The key and value are given in lower case and are still found, so column names and
            // text compare without regard to case.
            Assert.Equal(1, cdal.CommonIsExist("ClientInfo", new Hashtable { { "customercode", code.ToLower() } }));
        }

        [Fact]
        public void FailingStatementRollsTheTransactionBack()
        {
            var cdal = new CommonDAL();
            string code = Code();
            var list = new List<BathSqlModel>
            {
                cdal.CommonInsert_ReturnBathSql("AreaInf", new Hashtable { { "CustomerCode", code }, { "Area", "东区" } }),
                cdal.CommonInsert_ReturnBathSql("AreaInf", new Hashtable { { "CustomerCode", code }, { "NoSuchColumn", "x" } })
            };
            // The second statement names a column AreaInf lacks, so the batch fails and the first
            // insert is rolled back too. The count stays 0 until the first statement runs alone.
            Assert.False(cdal.CommonTranBathSqlPar(list));
            Assert.Equal(0, cdal.CommonIsExist("AreaInf", new Hashtable { { "CustomerCode", code } }));
            Assert.True(cdal.CommonTranBathSqlPar(list.GetRange(0, 1)));
            Assert.Equal(1, cdal.CommonIsExist("AreaInf", new Hashtable { { "CustomerCode", code } }));
        }

        [Fact]
        public void DatesCompareAsDatesWithPaging()
        {
            var cdal = new CommonDAL();
            string code = Code();
            // Ticket A is dated now and B one day earlier; only A's detail is expected back. Its
            // text Quantity 2.50 returns as TrueQuantity 2.5, a double.
            foreach (var (ticket, added) in new[] { ("A", DateTime.Now), ("B", DateTime.Now.AddDays(-1)) })
            {
                cdal.CommonInsert("WarehouseOutTicket", new Hashtable { { "TicketCode", code + ticket }, { "CustomerCode", code }, { "ClientArea", "东区" }, { "AddDate", added } });
                cdal.CommonInsert("WarehouseOutTicketDetail", new Hashtable { { "TicketCode", code + ticket }, { "GoodsName", "白菜" + ticket }, { "Quantity", "2.50" } });
            }
            var dal = new DAL { _CustomerCode = code };
            var today = dal.Get_NeedConfirmCkDetail("u", "东区");
            Assert.Equal("白菜A", ((System.Data.DataRow)Assert.Single(today.Rows))["GoodsName"]);
            Assert.Equal(2.5, today.Rows[0]["TrueQuantity"]);

            for (int i = 0; i < 3; i++)
                cdal.CommonInsert("GoodsBackWareHouseInfo", new Hashtable { { "CustomerCode", code }, { "GoodsName", "萝卜" + i }, { "BackQty", "1" }, { "CreateDate", DateTime.Now.Date } });
            // Three rows match; with PageRow 1 and PageSize 2, the second page holds only the
            // third row, 萝卜2.
            var page = dal.Get_HkConfirmList(new CkCarVerifyModel { GoodsName = "萝卜", PageRow = 1, PageSize = 2 });
            Assert.Equal("萝卜2", ((System.Data.DataRow)Assert.Single(page.Rows))["GoodsName"]);
        }

        [Fact]
        public void StoredProcedureReturnsStockAtTheGivenTime()
        {
            var cdal = new CommonDAL();
            string code = Code();
            // Each movement has its own ticket: 5 in two days ago, 2 out yesterday and 7 in
            // tomorrow. At the current time the procedure should answer 5 − 2 = 3, leaving out the
            // future receipt.
            foreach (var (kind, qty, added) in new[] { ("In", "5", -2), ("Out", "2", -1), ("In", "7", 1) })
            {
                string ticket = Code();
                cdal.CommonInsert($"Warehouse{kind}TrueTicket", new Hashtable { { "TicketCode", ticket }, { "CustomerCode", code }, { "AddDate", DateTime.Now.AddDays(added) } });
                cdal.CommonInsert($"Warehouse{kind}TrueTicketDetail", new Hashtable { { "TicketCode", ticket }, { "GoodsCode", "G1" }, { "Quantity", qty } });
            }
            var dt = new DAL { _CustomerCode = code }.XSTH_GetGoodsNewInventory(DateTime.Now, "G1");
            Assert.Equal(3m, dt.Rows[0]["InventoryQuantity"]);
        }
    }
}
