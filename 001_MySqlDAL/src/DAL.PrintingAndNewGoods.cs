/*
 * Data-access methods on the partial DAL class for delivery print queues, today's delivery
 * tickets, batch order handling, new-goods approval, goods pictures, client balances and client
 * abandonment requests. Each method builds SQL text with bound parameters and hands it to
 * SqlHelper, which returns a DataTable, a scalar count or an affected-row count. Most queries are
 * scoped by the merchant code in the _CustomerCode field, though some take it as an argument
 * instead. Optional filters are appended with their parameters before the final order by. The
 * "today" queries compare against DateTime.Now.Date, which is midnight by the application server's
 * clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 打印任务、配送确认、批量处理订单取数、新货录入、货物图片与改价、客户余额与放弃申请的取数
    /// </summary>
    public partial class DAL
    {
        #region 配送确认、打印任务

        /// <summary>
        /// 配送单是否已有有效的收费详情
        /// </summary>
        public bool Get_DeliverTicketCodeDetailFee_Count(string ticketcode)
        {
            // Fee rows whose IsEnable is not '是' are ignored, and the merchant comes from
            // _CustomerCode rather than from an argument.
            string sql = "select COUNT(*) from DeliverTicketCodeDetailFee where TicketCode=@TicketCode and CustomerCode=@CustomerCode and IsEnable='是'";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// 该用户是否已添加过这张配送单的打印任务
        /// </summary>
        public bool Get_PsPrintOrder_IsExist(string userid, string ticketCode, string CustomerCode)
        {
            // Unlike the check above, the merchant code comes from the argument. The insert below
            // does not look for an existing row itself, so this check is the only way a repeated
            // task is detected.
            string sql = "select COUNT(*) from PsPrintOrder where AddUser=@userid and TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@TicketCode", ticketCode ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// 添加打印任务；配送单不存在时不插入，返回0
        /// </summary>
        public int Post_PsPrintOrder_Insert(string userid, string ticketCode, string CustomerCode)
        {
            // Because the row is produced by insert…select, no row is written and 0 is returned
            // when no WarehouseOutTicket matches the ticket and merchant. More than one matching
            // ticket row would insert one task per row.
            string sql = @"insert into PsPrintOrder (CustomerCode,TicketCode,AddUser,AddTime)
select CustomerCode,TicketCode,@userid,@AddTime from WarehouseOutTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now),
                new SqlParameter("@TicketCode", ticketCode ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 用户今天的打印任务；type 为“未打印”/“已打印”时按配送单打印状态筛选，其他值取全部
        /// </summary>
        public DataTable Get_PrintOrder_List(string userid, string type)
        {
            // ModTotalQty is shown in place of TotalQty whenever it is not null, and a null
            // PrintState reads as '未打印'. PrintTime is the latest UserPrintRecord time in style 120
            // (yyyy-mm-dd hh:mi:ss), and it stays null for a ticket with no print record.
            string sql = @"select a.TicketCode,b.ClientName,b.ClientNo,b.Address,b.ClientArea,CONVERT(float,ISNULL(b.ModTotalQty,b.TotalQty)) as TotalQty,
CONVERT(float,ISNULL(b.TotalDiscountAmount,0)) as TotalDiscountAmount,ISNULL(b.PrintState,'未打印') as PrintState,
CONVERT(varchar(100),a.AddTime,120) as AddTime,a.AddUser,
(select CONVERT(varchar(100),MAX(p.ModiftyTime),120) from UserPrintRecord as p where p.CustomerCode=a.CustomerCode and p.TicketCode=a.TicketCode) as PrintTime
from PsPrintOrder as a inner join WarehouseOutTicket as b on a.CustomerCode=b.CustomerCode and a.TicketCode=b.TicketCode
where a.AddUser=@userid and a.CustomerCode=@CustomerCode and a.AddTime>=@Today";
            List<SqlParameter> param = new List<SqlParameter> {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Today", DateTime.Now.Date)
            };
            // Any other type, including null, returns every task added today. The filter repeats
            // the ISNULL, so tickets with a null PrintState match '未打印'.
            if (type == "未打印" || type == "已打印")
            {
                sql += " and ISNULL(b.PrintState,'未打印')=@PrintState";
                param.Add(new SqlParameter("@PrintState", type));
            }
            // The order by is appended only after all optional filters, because SQL needs it to
            // come last.
            sql += " order by a.AddTime asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 今天的配送单
        /// </summary>
        public DataTable Get_WarehouseDelivery_CurrentDay()
        {
            // Modified totals take precedence over the originals when present. Rows are sorted by
            // area and then client, so one area's tickets sit together.
            string sql = @"select TicketCode,OrderTicket,ClientNo,ClientName,ClientArea,Address,ResponsiblePersonName,TicketType,
CONVERT(float,ISNULL(ModTotalQty,TotalQty)) as TotalQty,CONVERT(float,ISNULL(ModTotalMoney,TotalMoney)) as TotalMoney,ISNULL(PrintState,'未打印') as PrintState,Auditor4Result,AddDate
from WarehouseOutTicket where CustomerCode=@CustomerCode and AddDate>=@Today order by ClientArea,ClientNo,TicketCode";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Today", DateTime.Now.Date)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按区域：要求每天送货（采购周期为1天）的启用客户数，及其中今天已下单的客户数
        /// </summary>
        public DataTable Get_EveryDayDeliveryDemand()
        {
            // DemandCount counts every client in the area with PurchasingCycle=1 whose IsEnable is
            // not '锁定', and a null IsEnable counts as enabled. OrderCount adds 1 per client that
            // has at least one non-voided order since midnight. For example, three such clients,
            // one with two orders today and two with none, give DemandCount 3 and OrderCount 1.
            string sql = @"select a.ClientArea,COUNT(*) as DemandCount,
SUM(case when exists (select 1 from WareHouseOrderTicket as o where o.CustomerCode=a.CustomerCode and o.ClientNo=a.ClientNo and o.AddDate>=@Today and ISNULL(o.State,'')<>'已作废') then 1 else 0 end) as OrderCount
from ClientInfo as a where a.CustomerCode=@CustomerCode and a.PurchasingCycle=1 and ISNULL(a.IsEnable,'')<>'锁定'
group by a.ClientArea order by a.ClientArea";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Today", DateTime.Now.Date)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 批量处理订单

        private const string NeedHandleOrderSql = @"select a.*,c.TelNo from WareHouseOrderTicket as a
left join ClientInfo as c on a.CustomerCode=c.CustomerCode and a.ClientNo=c.ClientNo
where a.CustomerCode=@CustomerCode";

        /// <summary>
        /// 截止时间（含）前下的未处理订单，按客户的配送线路排序
        /// </summary>
        public DataTable Get_NeedHandleOrderList(string value)
        {
            // The cutoff is inclusive. Sorting by DeliveryLineBaseID first groups the orders by
            // delivery line.
            string sql = NeedHandleOrderSql + " and a.State='未处理' and a.AddDate<=@EndTime order by c.DeliveryLineBaseID,a.ClientArea,a.TicketCode";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@EndTime", DataHelper.ToDateTime(value))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 指定单号（逗号分隔，可带单引号）的订单，不论状态（由调用方跳过并说明）；不指定时取全部未处理订单
        /// </summary>
        public DataTable Get_NeedHandleOrderListTwo(string TicketCodeList)
        {
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            string sql = NeedHandleOrderSql;
            // A null or empty list falls back to all unprocessed orders. A given list is not
            // filtered by state, so processed or voided orders in it come back too.
            if (string.IsNullOrEmpty(TicketCodeList))
            {
                sql += " and a.State='未处理'";
            }
            else
            {
                // ToInParameterList receives param, so any values it binds for the IN list go into
                // the same list that is passed to GetDataTable.
                sql += " and a.TicketCode in (" + ToInParameterList(TicketCodeList, param) + ")";
            }
            sql += " order by c.DeliveryLineBaseID,a.ClientArea,a.TicketCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 一批订单（单引号分隔的单号）的明细，带货物的换算比例；同 Get_orderTicketDetail
        /// </summary>
        public DataTable Get_NeedHandleTicketDetail(string batchINString)
        {
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            // The merchant test is on the left-joined Goods table. Detail rows with no Goods row
            // for this merchant therefore drop out, as with an inner join. The detail rows
            // themselves are matched only by ticket code.
            string sql = @"select a.*,b.ProportionValue from WareHouseOrderTicketDetail as a left join Goods as b on a.GoodsCode=b.GoodsCode
where a.TicketCode in (" + ToInParameterList(batchINString, param) + ") and b.CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 配货单中需要采购（cgl>0）的货物，带分类、规格编码和单位
        /// </summary>
        public DataTable Get_PackListInfo_Detail(string PackTicketCode)
        {
            // The Goods columns (category IDs, DictCode, MeasureUnit) are null when no Goods row
            // matches. The condition cgl>0 drops packing lines with nothing to purchase.
            string sql = @"select a.ID,a.GoodsCode,a.GoodsName,b.CagegoryID,a.CategoryName,b.ParentCagegoryID,b.ParentCagegoryName,b.DictCode as SpecificationID,a.DictContent,
b.MeasureUnit as Unit,a.cgl,a.BuyerAcount,a.BuyerName
from PackListInfo as a left join Goods as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.PackTicketCode=@PackTicketCode and a.CustomerCode=@CustomerCode and a.cgl>0 order by a.ID";
            SqlParameter[] param = {
                new SqlParameter("@PackTicketCode", PackTicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 采购预分拣：未处理订单的订购总数、现有库存及差额（订购减库存）；type 为“1”时只取差额大于0的货物
        /// </summary>
        public DataTable Get_PurchasePreview(string userid, string type)
        {
            // The inner query sums the ordered quantity per goods across all unprocessed orders of
            // the merchant, and takes inventory from the view, or 0 when the view has no row.
            // CONVERT(int) truncates: orders of 12.5 and 3 sum to 15.5, shown as 15, and with
            // inventory 4 the difference is 11.5, shown as 11.
            string sql = @"select x.GoodsCode,x.GoodsName,x.CategoryName,CONVERT(int,x.orderQty) as orderQty,CONVERT(int,x.TotalInventory) as TotalInventory,
CONVERT(int,x.orderQty-x.TotalInventory) as CeQty from (
select d.GoodsCode,MAX(d.GoodsName) as GoodsName,MAX(d.CategoryName) as CategoryName,SUM(d.Quantity) as orderQty,
ISNULL((select MAX(v.TotalInventory) from BalanceInventoryPriceView as v where v.CustomerCode=@CustomerCode and v.GoodsCode=d.GoodsCode),0) as TotalInventory
from WareHouseOrderTicketDetail as d inner join WareHouseOrderTicket as o on d.TicketCode=o.TicketCode
where o.CustomerCode=@CustomerCode and o.State='未处理' group by d.GoodsCode) as x";
            if (type == "1")
            {
                // The comparison uses the untruncated values. An orderQty of 4.2 against inventory
                // 4 is kept even though its CeQty shows 0.
                sql += " where x.orderQty>x.TotalInventory";
            }
            sql += " order by x.CategoryName,x.GoodsName";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 新货录入、货物资料

        /// <summary>
        /// 新货申请列表。type “2”（采购端）：本人录入的；其他（超市端）按 ID：“0”待审查，“1”我发起的，“2”已审查
        /// </summary>
        public DataTable Get_GoodsNewAdd_List(string CustomerCode, string Userid, string type, string ID)
        {
            string sql = "select * from GoodsNewsAdd where CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", CustomerCode ?? "") };
            // Type "2" always limits the list to the user's own entries, whatever ID is. Otherwise
            // ID "1" does the same, "0" and "2" split entries by audit state, and any other ID
            // returns all of the merchant's entries.
            if (type == "2" || ID == "1")
            {
                sql += " and AddUser=@Userid";
                param.Add(new SqlParameter("@Userid", Userid ?? ""));
            }
            else if (ID == "0")
            {
                sql += " and Auditor1Result='未审核'";
            }
            else if (ID == "2")
            {
                sql += " and Auditor1Result<>'未审核'";
            }
            sql += " order by AddTime desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 新货申请的图片，IDList 为逗号分隔的申请ID
        /// </summary>
        public DataTable Get_Picuter_List(string IDList)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // The ordering groups each request's pictures together in their display order.
            string sql = "select CKID,ImagUrl,Sort from GoodsNewsAdd_Pciture where CKID in (" + ToInParameterList(IDList, param) + ") order by CKID,Sort";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 审核通过的新货上架：按申请建货物（编码为商家编码+6位流水），申请图片转为货物图片（第一张为封面）
        /// </summary>
        public void InsertFormData(string ID, string AddUser)
        {
            // The request is looked up by ID alone, with no merchant filter. An unknown ID makes
            // the method return without writing anything.
            DataTable dt = SqlHelper.GetDataTable("select * from GoodsNewsAdd where ID=@ID", CommandType.Text, new SqlParameter[] { new SqlParameter("@ID", ID ?? "") });
            if (dt.Rows.Count == 0)
            {
                return;
            }
            DataRow dr = dt.Rows[0];
            string CustomerCode = DataHelper.ToStringNew(dr["CustomerCode"]);
            // The new goods code is generated before the transaction and bound to both statements,
            // which is what links the pictures to the new goods row.
            string GoodsCode = new CommonDAL().CommonGetSystemMaxCode("Goods", "GoodsCode", CustomerCode, 6);
            List<BathSqlModel> list = new List<BathSqlModel>();
            // DictCode is found by matching the request's DictContent text in SysDict. MAX picks
            // one value when several match, and the result is null when none does.
            list.Add(new BathSqlModel
            {
                sql = @"insert into Goods (CustomerCode,GoodsCode,GoodsName,DictContent,DictCode,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,ThirdCagegoryID,ThirdCategoryName,
MeasureUnit,SaleNewPrice,ProportionValue,keyWord,SupplierNo,SupplierName,Note,IsEnable,AddModifyTime,AddUserName)
select a.CustomerCode,@GoodsCode,a.GoodsName,a.DictContent,(select MAX(s.DictID) from SysDict as s where s.CustomerCode=a.CustomerCode and s.DictContent=a.DictContent),a.CagegoryID,a.CategoryName,a.ParentCagegoryID,a.ParentCagegoryName,a.ThirdCagegoryID,a.ThirdCategoryName,
a.MeasureUnit,a.SaleNewPrice,a.ProportionValue,a.KeyWord,a.SupplierCode,a.SupplierName,a.Note,'是',@AddTime,@AddUser from GoodsNewsAdd as a where a.ID=@ID",
                sps = new SqlParameter[] {
                    new SqlParameter("@GoodsCode", GoodsCode),
                    new SqlParameter("@AddTime", DateTime.Now),
                    new SqlParameter("@AddUser", AddUser ?? ""),
                    new SqlParameter("@ID", ID)
                }
            });
            // Only the picture with Sort=1 becomes the cover, so a request without a Sort 1
            // picture yields no cover. A request with no pictures inserts nothing here.
            list.Add(new BathSqlModel
            {
                sql = @"insert into GoodsPictureInf (CustomerCode,GoodsCode,GoodsName,PictureUrl,PictureNum,IsCoverPhoto,IsEnable,AddUseName,AddTime)
select a.CustomerCode,@GoodsCode,a.GoodsName,p.ImagUrl,p.Sort,case when p.Sort=1 then '是' else '否' end,'启用',@AddUser,@AddTime
from GoodsNewsAdd_Pciture as p inner join GoodsNewsAdd as a on p.CKID=a.ID where a.ID=@ID",
                sps = new SqlParameter[] {
                    new SqlParameter("@GoodsCode", GoodsCode),
                    new SqlParameter("@AddUser", AddUser ?? ""),
                    new SqlParameter("@AddTime", DateTime.Now),
                    new SqlParameter("@ID", ID)
                }
            });
            // Both inserts are passed together in one list, so the goods row and its pictures are
            // written as one batch.
            SqlHelper.ExecuteTransSqlPar(list);
        }

        /// <summary>
        /// 本商家是否有别的货物（编码不同）已用这个名称
        /// </summary>
        public bool IsExistGoodsName(string GoodsName, string GoodsCode)
        {
            // Excluding the item's own code lets an existing item keep its current name without
            // counting as a clash.
            string sql = "select COUNT(*) from Goods where CustomerCode=@CustomerCode and GoodsName=@GoodsName and GoodsCode<>@GoodsCode";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@GoodsName", GoodsName ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// 在一个事务里执行区域价格的改价语句
        /// </summary>
        public void Post_UpdateBaseGoodsPrice(List<string> BatchSql)
        {
            // The statements arrive as finished SQL text without parameters, so their content is
            // entirely up to the caller.
            SqlHelper.ExecuteTransSql(BatchSql);
        }

        /// <summary>
        /// 与要移动的图片交换位置的那张：left 取序号减1的，其他取序号加1的
        /// </summary>
        public DataTable GetMinPictureSort(string GoodsCode, string PictureNum, string type)
        {
            // Example: PictureNum "3" with type "left" looks up sort 2. Any other type looks up
            // sort 4. At either end no row matches and an empty table is returned.
            int num = DataHelper.ToInt(PictureNum) + (type == "left" ? -1 : 1);
            string sql = "select ID from GoodsPictureInf where CustomerCode=@CustomerCode and GoodsCode=@GoodsCode and PictureNum=@PictureNum";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@PictureNum", num)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 删除图片后，排在它后面的图片序号前移一位
        /// </summary>
        public void UpdatePictureSortByDelete(string GoodsCode, string CustomerCode, int PictureNum)
        {
            // This closes the gap left by a deleted picture. With pictures 1–5 and 3 deleted, 4
            // and 5 become 3 and 4.
            string sql = "update GoodsPictureInf set PictureNum=PictureNum-1 where CustomerCode=@CustomerCode and GoodsCode=@GoodsCode and PictureNum>@PictureNum";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@PictureNum", PictureNum)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        #endregion

        #region 客户

        /// <summary>
        /// 各客户的账户余额（有效的收入减支出）
        /// </summary>
        public DataTable Get_AccountMoney()
        {
            // Any InoutType other than '收入', including null, counts as an outflow. With 收入 100 and
            // 支出 30, InMoney is 100, OutMoney 30 and BalanceMoney 70. ClientName is whichever name
            // MAX picks for that client.
            string sql = @"select ClientNo,MAX(ClientName) as ClientName,
SUM(case when InoutType='收入' then Money else 0 end) as InMoney,SUM(case when InoutType='收入' then 0 else Money end) as OutMoney,
SUM(case when InoutType='收入' then Money else -Money end) as BalanceMoney
from ClientCapitalDetail where CustomerCode=@CustomerCode and Isenable='是' group by ClientNo order by ClientNo";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 客户放弃申请：StrWhere 为状态（待处理/通过/驳回）；“未关闭”取未通过的；“整体”或空取全部
        /// </summary>
        public DataTable GetClientFqList(string CustomerCode, string StrWhere)
        {
            string sql = @"select a.*,b.ClientName,b.ClientArea,b.ResponsiblePersonName from ClientFqTable as a
left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo where a.CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", CustomerCode ?? "") };
            // '未关闭' keeps every request not in state '通过', including those with a null state. Any
            // other non-empty value apart from '整体' is matched exactly against State.
            if (StrWhere == "未关闭")
            {
                sql += " and ISNULL(a.State,'')<>'通过'";
            }
            else if (!string.IsNullOrEmpty(StrWhere) && StrWhere != "整体")
            {
                sql += " and a.State=@State";
                param.Add(new SqlParameter("@State", StrWhere));
            }
            sql += " order by a.ApplyTime desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        #endregion
    }
}
