/*
 * Builds sales ticket numbers and reads or changes sales tickets in WareHouseOrderTicket, along
 * with their detail lines and client info. It also serves the lookups used while taking an order:
 * category lists, the latest settlement price, and the per-piece service-charge tier. Most queries
 * are scoped to the instance's _CustomerCode. The number builders and the price and tier lookups
 * take the tenant code as an argument instead. A state change succeeds only while the ticket is
 * still 未处理, the same condition that Get_WareHouseOrderTicket_state tests.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 销售单（WareHouseOrderTicket）：单号、状态、明细、服务费等，销售端与客户端共用
    /// </summary>
    public partial class DAL
    {
        /// <summary>
        /// 新销售单号：XS + yyyyMMdd + 3位流水（全库按天计）
        /// </summary>
        public string Get_TicketCode()
        {
            // The prefix is "XS" plus the current local date as eight digits (yyyyMMdd). The day
            // therefore rolls over at local midnight.
            string new_ticket = "XS" + DateTime.Now.ToString("yyyyMMdd");
            // RIGHT(TicketCode,3) keeps the last three characters, and max compares them as text.
            // That gives the numeric maximum only because every suffix is zero-padded to three
            // digits. There is no CustomerCode filter, so the count is shared by all tenants for
            // the day.
            string sql = "select max(RIGHT(TicketCode,3)) as maxNum  from  WareHouseOrderTicket where TicketCode like @TicketCode+'%'";
            SqlParameter[] param = { new SqlParameter("@TicketCode", new_ticket) };
            string obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            // Example: if today's highest suffix is "041", ToInt gives 41 and the result is the
            // prefix plus "042". The "000" format pads to at least three digits, so a thousandth
            // ticket is written with four digits, and the next lookup's RIGHT(...,3) reads only
            // "000" from it.
            return new_ticket + (DataHelper.ToInt(obj) + 1).ToString("000");
        }

        /// <summary>
        /// 公司内销售单号：XS + yyyyMMdd + 3位流水（按授权码计）
        /// </summary>
        public string Create_WareHouseOrderTicket_TicketCode_CustomerCode(string CustomerCode)
        {
            string new_ticket = "XS" + DateTime.Now.ToString("yyyyMMdd");
            // Same scheme as Get_TicketCode, but it counts on TicketCodeTic within one tenant.
            // Each tenant's daily sequence therefore starts from 001 on its own, independent of
            // the shared TicketCode sequence.
            string sql = "select max(RIGHT(TicketCodeTic,3)) as maxNum  from  WareHouseOrderTicket where CustomerCode=@CustomerCode and TicketCodeTic like @TicketCodeTic+'%'";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@TicketCodeTic", new_ticket)
            };
            string obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            return new_ticket + (DataHelper.ToInt(obj) + 1).ToString("000");
        }

        /// <summary>
        /// 单据是否仍为“未处理”（可修改、可作废）
        /// </summary>
        public bool Get_WareHouseOrderTicket_state(string ticketcode)
        {
            string sql = "select State  from WareHouseOrderTicket where TicketCode=@TicketCode";
            SqlParameter[] param = { new SqlParameter("@TicketCode", ticketcode ?? "") };
            // True only when State equals the literal 未处理 exactly. This lookup is keyed on ticket
            // code alone, with no tenant filter.
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) == "未处理";
        }

        public DataTable Get_WareHouseOrderTicket_ByTicketCode(string ticketcode)
        {
            // Scoped to the current tenant, so a ticket code that belongs to another tenant yields
            // an empty table.
            string sql = "select *  from WareHouseOrderTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_WareHouseOrderTicketDetail_ByTicketCode(string ticketcode)
        {
            // Detail rows are filtered through the joined header's CustomerCode, which keeps
            // another tenant's lines out. Quantity comes back as float, and rows are ordered by
            // parent category name and then goods name.
            string sql = @"select a.TicketCode,a.GoodsCode,a.GoodsName,a.CagegoryID,a.CategoryName,a.ParentCagegoryID,a.ParentCagegoryName,a.SpecificationID,a.DictContent,
CONVERT(float,a.Quantity) as Quantity,a.SalePrice,a.SaleAmount,a.DiscountPrice,a.DiscountAmount
from WareHouseOrderTicketDetail as a inner join WareHouseOrderTicket as b on a.TicketCode=b.TicketCode
where a.TicketCode=@TicketCode and b.CustomerCode=@CustomerCode order by a.ParentCagegoryName asc,a.GoodsName asc";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 订单的客户信息（修改订单时显示）
        /// </summary>
        public DataTable Get_clientInfo_ByTicketCode(string ticketcode)
        {
            // The left join keeps the ticket even when no ClientInfo row matches; TelNo and
            // TelPerson are then NULL. The join also matches on CustomerCode, so a client number
            // reused by another tenant does not pair up.
            string sql = @"select a.TicketCode,a.ClientNo,a.ClientName,a.ClientArea,a.Address,a.StoreNo,a.Note,a.TotalServiceCharge,b.TelNo,b.TelPerson
from WareHouseOrderTicket as a left join ClientInfo as b on a.ClientNo=b.ClientNo and a.CustomerCode=b.CustomerCode
where a.TicketCode=@TicketCode and a.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public int Post_WareHouseOrderTicket_UpdateState(string ticketcode, string state)
        {
            // The State='未处理' guard makes the update match nothing once the ticket has been
            // processed or voided. For example, a second void call returns 0 rows, and callers can
            // read that 0 as "not changed". ModTime is set to the local current time.
            string sql = "update WareHouseOrderTicket set State=@State,ModTime=@ModTime where TicketCode=@TicketCode and CustomerCode=@CustomerCode and State='未处理'";
            SqlParameter[] param = {
                new SqlParameter("@State", state ?? ""),
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 二级分类及其大分类（下单时由分类名找大分类）
        /// </summary>
        public DataTable Get_GoodsCategory_list()
        {
            // ISNULL(SecondSort,100) gives categories without a sort value the position 100. They
            // sort after any category with a smaller value.
            string sql = "select CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName  from GoodsCategory where CustomerCode=@CustomerCode order by ISNULL(SecondSort,100) asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 大分类列表，同 GoodDAL.GetParentGoodsCategoryList
        /// </summary>
        public DataTable Get_ParentGoodsCategory_list(string strwhere, string userid)
        {
            // Delegates to GoodDAL with this instance's tenant copied in. Only userid is
            // forwarded; strwhere does not reach the query.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetParentGoodsCategoryList(userid);
        }

        /// <summary>
        /// 货品的结算进价：最近一次结算价，没有为0
        /// </summary>
        public decimal GetGoodsBalancePrice(string CustomerCode, string GoodsCode)
        {
            // top(1) ordered by PriceTime descending picks the most recent settlement price for
            // the tenant and goods code that are passed in.
            string sql = "select top(1) BalancePrice  from GoodsBuyBalancePriceInf where CustomerCode=@CustomerCode and GoodsCode=@GoodsCode order by PriceTime desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? "")
            };
            return DataHelper.ToDecimal(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        /// <summary>
        /// 服务费标准（每件）：按件数落在的阶梯 [BeginNumber, EndNumber) 取值，没有为0
        /// </summary>
        public decimal Get_ServiceStandardInf_List(string userid, string ClientNo, decimal Number, string CustomerCode)
        {
            // Tiers are half-open ranges. With tiers [0,10)=2 and [10,50)=1.5, a Number of 9 gets
            // 2, and a Number of 10 gets 1.5. If ranges overlap, ordering by BeginNumber
            // descending picks the tier that starts highest. Only CustomerCode and Number filter
            // the lookup.
            string sql = "select top(1) StandardValue  from ServiceStandardInf where CustomerCode=@CustomerCode and BeginNumber<=@Number and EndNumber>@Number order by BeginNumber desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@Number", Number)
            };
            return DataHelper.ToDecimal(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }
    }
}
