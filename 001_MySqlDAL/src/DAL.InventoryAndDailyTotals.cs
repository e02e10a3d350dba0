/*
 * Reads one customer's warehouse data as DataTables: inventory snapshots, a user's authorised
 * delivery lines, a used online-payment pickup record, and today's purchase, delivery and
 * purchase-detail lists. Every query is text SQL filtered by the _CustomerCode field. Values are
 * bound as SqlParameters and run through SqlHelper.GetDataTable. The methods share no state beyond
 * that code, so they can be called in any order. The daily totals compute a half-open day window,
 * from today's midnight up to but not including tomorrow's, from the local clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using MySqlDAL.ClassQueryModel;

namespace MySqlDAL
{
    public partial class DAL
    {
        //获取库存大于0的数据
        public DataTable GetGoodsInventoryMoreThanZero()
        {
            // A goods row is kept when the sum of its three inventory columns is positive, so one
            // negative column can be outweighed by the others; e.g. 5 + 0 + (-2) = 3 passes, while
            // 2 + 0 + (-2) = 0 is dropped.
            var sql = "select  GoodsCode,GoodsName,TotalInventory,SjInventory,SpInventory   from BalanceInventoryPriceView where CustomerCode=@CustomerCode and (TotalInventory+SpInventory+SjInventory)>0 ";
            // A null customer code is bound as an empty string.
            var sps = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql.ToString(), CommandType.Text, sps);
        }

        //获取商品库存-包括不可用
        public DataTable GetGoodsInventoryBKY(bool OnlyTotalInventory = true)
        {
            // Selects goods code, store ID and the unavailable-inventory total, filtered only by
            // customer code.
            var sql = "SELECT GoodsCode,StoreID,BkyTotalInvent  FROM  BalanceBkyInventoryDetailView WHERE CustomerCode=@CustomerCode";
            var sps = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql.ToString(), CommandType.Text, sps);
        }

        //获取线路列表
        public DataTable GetDeliveryLineBase(DeliveryLineQueryModel queryMap)
        {
            // The inner join keeps only authorisations whose line exists, and the user's lines are
            // returned only when the base record is enabled ('是').
            var sql = @"select b.ID,b.LineName  from WorkAuthDeliveryLine as a 
inner join DeliveryLineBase as b on a.DeliveryLineBaseID=b.ID 
where a.CustomerCode=@CustomerCode and a.UserName=@UserName and b.IsEnable='是' ";
            // Keys carry no '@'; ToSqlParameter adds it when building the parameters.
            var sps = new Dictionary<string, string>() { { "CustomerCode", _CustomerCode }, { "UserName", queryMap.UserName } };
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sps));
        }

        //获取在线支付提货码
        public DataTable GetUserPayInfo(string TicketCode)
        {
            // The left join keeps the payment record even when AddUserID has no matching account,
            // and XcxOpenid then comes back null; only records whose UseState is '已使用' match.
            var sql = @"select  TicketCode,AddUserID,XcxOpenid,ShipmentState,a.ID,ShipmentTime  from  CompanyOnlinePayRecord as a left join ClientAccountInfo as b on a.AddUserID=b.AccountNo
where a.UseState = '已使用' and a.CustomerCode =@CustomerCode and a.TicketCode=@TicketCode";
            var sps = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@TicketCode", TicketCode) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, sps);
        }

        //采购结汇
        public DataTable GetPurchaseLineDaily()
        {
            var today = DateTime.Now;
            // Sums Quantity per supplier and goods, so each row is one supplier's total for one
            // item today, ordered by supplier.
            var sql = @"select  SupplierNo,GoodsCode,SUM(Quantity) as cgNum,GoodsName,SupplierName from       WareHouseInTicketDetailView  where  CustomerCode=@CustomerCode  AND  AddDate>=@BeginDate  AND   AddDate<@EndDate  group  by SupplierNo,GoodsCode,GoodsName,SupplierName
                order by  SupplierNo asc";
            // Dates are sent as yyyy-MM-dd strings, which drops the time part of DateTime.Now; the
            // window runs from today's midnight up to but not including tomorrow's.
            var sps = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@BeginDate", today.ToString("yyyy-MM-dd")), new SqlParameter("@EndDate", today.AddDays(1).ToString("yyyy-MM-dd")) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, sps);
        }

        //配送结汇
        public DataTable GetDeliveryLineDaily()
        {
            var today = DateTime.Now.Date;
            // Same day window as the purchase totals, but summed per delivery line and goods and
            // ordered by goods code.
            var sql = @"select  LineName,GoodsCode,SUM(Quantity) as psNum,GoodsName from       WareHouseOutTicketDeatilView  where   CustomerCode=@CustomerCode  AND  AddDate>=@BeginDate  AND   AddDate<@EndDate  group  by LineName,GoodsCode,GoodsName order by GoodsCode   asc";
            var sps = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@BeginDate", today.ToString("yyyy-MM-dd")), new SqlParameter("@EndDate", today.AddDays(1).ToString("yyyy-MM-dd")) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, sps);
        }

        //获取采购明细列表
        public DataTable Get_GoodsPurchaseList(string CgType)
        {
            var now = DateTime.Now.Date;
            // TruesQuantity falls back to the ordered Quantity when no confirmed quantity is
            // recorded, and a null ConfirmPerson becomes ''.
            var sql = @"select  b.ID,b.SupplierName,b.GoodsCode,b.GoodsName,b.DictContent,CONVERT(float,b.Quantity) as Quantity,
CONVERT(float,ISNULL(b.TrueQuantity,b.Quantity)) as TruesQuantity,b.GoodsAdress as GoodsAddress,isnull(b.ConfirmPerson,'') as ConfirmPerson,b.ConfirmTime   from WarehouseInTicket as a  left join 
WarehouseInTicketDetail as b on a.TicketCode=b.TicketCode
where a.AddDate>=@AddDate and a.TicketType='采购' and b.PrivateWarehouseFlag=@CgType  and a.CustomerCode=@CustomerCode
order by SupplierName asc,b.GoodsName asc";
            // AddDate is bound as today's midnight DateTime, so tickets from today onward match
            // with no upper bound; CgType "1" selects '及时采购', and any other value, null included,
            // selects '备货采购'.
            var sps = new SqlParameter[] { new SqlParameter("AddDate", now), new SqlParameter("CgType", CgType == "1" ? "及时采购" : "备货采购"), new SqlParameter("CustomerCode", _CustomerCode) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, sps);
        }
    }
}
