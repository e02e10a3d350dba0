/*
 * Reads and writes stock-in (RK) and stock-out (CK) tickets with their detail lines. It lists
 * per-batch stock from InventoryView, oldest production date first, for picking. It also supplies
 * the client map, sales visit records, and the source rows for turning delivery (PS) and purchase
 * (CG) tickets into stock tickets. A write usually runs in this order: generate the shared and
 * per-tenant codes, insert the header, insert each detail, then recompute the header totals from
 * the detail sums. Shared private helpers add the tenant and ticket parameters, the inclusive date
 * range, the list ordering, and the NULL mapping for empty or out-of-range dates. Header queries
 * are scoped by _CustomerCode, while some detail statements keyed only by ID or ticket code are
 * not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;

namespace MySqlDAL
{
    /// <summary>
    /// 入库单（WarehouseInTrueTicket，RK）、出库单（WarehouseOutTrueTicket，CK）、批次库存（InventoryView）、
    /// 地图与拜访记录、配送单/采购单转出入库单的取数
    /// </summary>
    public partial class DAL
    {
        #region 入库单

        /// <summary>
        /// 入库单号：RK + 日期(yyyyMMdd) + 5位流水（全库按天计，同批量处理）
        /// </summary>
        public string Get_WarehouseInTrueTicket_TicketCode(string AddDate)
        {
            // Numbering is handed to CommonDAL on the TicketCode column. It uses the prefix RK
            // plus AddDate and a five-digit serial, with no tenant filter, so all tenants share
            // one sequence per day.
            return new CommonDAL().CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicketCode", "RK" + AddDate, 5);
        }

        /// <summary>
        /// 公司内入库单号：RK + 日期(yyyyMMdd) + 3位流水（按授权码计）
        /// </summary>
        public string Create_WarehouseInTrueTicket_TicketCode_CustomerCode(string customerCode, string AddDate)
        {
            // The Hashtable adds CustomerCode as a filter, so the three-digit TicTicketCode serial
            // counts per tenant while TicketCode stays global.
            return new CommonDAL().CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicTicketCode", "RK" + AddDate, 3, new Hashtable { { "CustomerCode", customerCode } });
        }

        /// <summary>
        /// Returns the affected-row count from the insert.
        /// </summary>
        public int Post_WarehouseInTrueTicket_Insert(WarehouseInTrueTicketModel totalModel)
        {
            // TotalQty and TotalAmount are taken from the caller here.
            // Post_WarehouseInTrueTicket_ByDetail can later overwrite them from the detail sums.
            // ProcessState and PurchaseCode are not set by this insert.
            string sql = @"insert into WarehouseInTrueTicket(CustomerCode,AddDate,TicketCode,TicTicketCode,TrueName,TicketType,TotalQty,TotalAmount,Note,RecordTime,HandCharge)
values(@CustomerCode,@AddDate,@TicketCode,@TicTicketCode,@TrueName,@TicketType,@TotalQty,@TotalAmount,@Note,@RecordTime,@HandCharge)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", totalModel.CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateParam(totalModel.AddDate)),
                new SqlParameter("@TicketCode", totalModel.TicketCode ?? ""),
                new SqlParameter("@TicTicketCode", totalModel.TicTicketCode ?? ""),
                new SqlParameter("@TrueName", totalModel.TrueName ?? ""),
                new SqlParameter("@TicketType", totalModel.TicketType ?? ""),
                new SqlParameter("@TotalQty", DataHelper.ToDecimal(totalModel.TotalQty)),
                new SqlParameter("@TotalAmount", DataHelper.ToDecimal(totalModel.TotalAmount)),
                new SqlParameter("@Note", totalModel.Note ?? ""),
                new SqlParameter("@RecordTime", DateParam(totalModel.RecordTime)),
                new SqlParameter("@HandCharge", DataHelper.ToDecimal(totalModel.HandCharge))
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 入库明细；分类编号、大分类取自货物资料
        /// </summary>
        public void Post_WarehouseInTrueTicketDetail_Insert(WarehouseInTrueTicketDetailModel mdetail)
        {
            // CagegoryID and ParentCagegoryID are looked up from Goods by tenant and goods code,
            // not taken from the model. max() over no matching rows gives NULL, so the insert
            // still runs when the goods code is unknown. The category names, by contrast, come
            // from the model as given.
            string sql = @"insert into WarehouseInTrueTicketDetail(TicketCode,TicTicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,DictContent,
LotNumber,Quantity,PcsWgt,Amount,RoomNO,ProductionDate,Expiration,ValueDate,Note)
values(@TicketCode,@TicTicketCode,@GoodsCode,@GoodsName,(select max(CagegoryID) from Goods where CustomerCode=@CustomerCode and GoodsCode=@GoodsCode),@CategoryName,
(select max(ParentCagegoryID) from Goods where CustomerCode=@CustomerCode and GoodsCode=@GoodsCode),@ParentCagegoryName,@SpecificationID,@DictContent,
@LotNumber,@Quantity,@PcsWgt,@Amount,@RoomNO,@ProductionDate,@Expiration,@ValueDate,@Note)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", mdetail.TicketCode ?? ""),
                new SqlParameter("@TicTicketCode", mdetail.TicTicketCode ?? ""),
                new SqlParameter("@GoodsCode", mdetail.GoodsCode ?? ""),
                new SqlParameter("@GoodsName", mdetail.GoodsName ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@CategoryName", mdetail.CategoryName ?? ""),
                new SqlParameter("@ParentCagegoryName", mdetail.ParentCagegoryName ?? ""),
                new SqlParameter("@SpecificationID", mdetail.SpecificationID ?? ""),
                new SqlParameter("@DictContent", mdetail.DictContent ?? ""),
                new SqlParameter("@LotNumber", mdetail.LotNumber ?? ""),
                new SqlParameter("@Quantity", mdetail.Quantity),
                new SqlParameter("@PcsWgt", mdetail.PcsWgt),
                new SqlParameter("@Amount", mdetail.Amount),
                new SqlParameter("@RoomNO", mdetail.RoomNO ?? ""),
                new SqlParameter("@ProductionDate", DateParam(mdetail.ProductionDate)),
                new SqlParameter("@Expiration", mdetail.Expiration),
                new SqlParameter("@ValueDate", DateParam(mdetail.ValueDate)),
                new SqlParameter("@Note", mdetail.Note ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 入库单列表：日期含首尾，TCpx 为 asc 时按时间正序
        /// </summary>
        public DataTable Get_WarehouseInTrueTicket_List(string useid, string beginDate, string endDate, string TCpx)
        {
            // TrueTicketList adds the tenant parameter, the optional date range on AddDate, and
            // the ordering. This text must therefore end with the CustomerCode condition so the
            // appended "and" clauses attach to it.
            string sql = @"select TicketCode,TicTicketCode,AddDate,TicketType,TrueName,CONVERT(float,TotalQty) as TotalQty,CONVERT(float,TotalAmount) as TotalAmount,
CONVERT(float,HandCharge) as HandCharge,Note,ProcessState,PurchaseCode,RecordTime  from WarehouseInTrueTicket where CustomerCode=@CustomerCode";
            return TrueTicketList(sql, beginDate, endDate, TCpx);
        }

        public DataTable Get_WarehouseInTrueTicket_ByTicketCode(string ticketcode)
        {
            // Same columns as the list query, restricted to one ticket of the current tenant.
            string sql = @"select TicketCode,TicTicketCode,AddDate,TicketType,TrueName,CONVERT(float,TotalQty) as TotalQty,CONVERT(float,TotalAmount) as TotalAmount,
CONVERT(float,HandCharge) as HandCharge,Note,ProcessState,PurchaseCode,RecordTime  from WarehouseInTrueTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        public DataTable Get_WarehouseInTrueTicketDetail_ByTicketCode(string ticketcode)
        {
            // The header join supplies the tenant check. Ordering by LotNumber sorts batch numbers
            // as stored text.
            string sql = @"select a.ID,a.GoodsCode,a.GoodsName,a.CategoryName,a.SpecificationID,a.DictContent,a.RoomNO,CONVERT(float,a.Quantity) as Quantity,a.LotNumber,
a.ProductionDate,a.Expiration,a.ValueDate,a.Note  from WarehouseInTrueTicketDetail as a inner join WarehouseInTrueTicket as b on a.TicketCode=b.TicketCode
where a.TicketCode=@TicketCode and b.CustomerCode=@CustomerCode order by a.LotNumber asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 改入库单状态（作废传“已作废”，作废的入库单不再计入批次库存）
        /// </summary>
        public int Post_WarehouseInTrueTicket_UpdateState(string ticketcode, string state)
        {
            // There is no state guard here, unlike the sales ticket update, so any current
            // ProcessState is overwritten.
            string sql = "update WarehouseInTrueTicket set ProcessState=@ProcessState where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ProcessState", state ?? ""),
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 新增入库单可选的货物（启用的）
        /// </summary>
        public DataTable Get_InTrueTicketDetail(string userid)
        {
            // GoodsID is returned as SignID and DictCode as SpecificationID, so the rows line up
            // with detail-line column names. Only goods with IsEnable='是' are listed.
            string sql = @"select GoodsID as SignID,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,DictCode as SpecificationID,DictContent,keyWord as KeyWord
from Goods where CustomerCode=@CustomerCode and IsEnable='是' order by ParentCagegoryName asc,GoodsName asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 规格字典
        /// </summary>
        public DataTable Get_Goods_DictContent(string userid)
        {
            // Lists the tenant's specification dictionary in DictID order.
            string sql = "select DictID,DictCode,DictContent  from SysDict where CustomerCode=@CustomerCode order by DictID asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_InTrueTicket_OrderUpdate(string ticketcode)
        {
            // Returns only the header fields the edit page can change;
            // Post_WarehouseInTrueTicket_update writes them back.
            string sql = "select TicketCode,AddDate,TicketType,Note,CONVERT(float,HandCharge) as HandCharge  from WarehouseInTrueTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        public DataTable Get_InTrueTicketDetail_OrderUpdate(string ticketcode)
        {
            // The edit page uses the same detail rows as the display view, including ID, which the
            // per-line update and delete key on.
            return Get_WarehouseInTrueTicketDetail_ByTicketCode(ticketcode);
        }

        public int Post_WarehouseInTrueTicket_update(string userid, string AddDate, string TicketType, string Note, string HandCharge, string TicketCode)
        {
            // Header totals are not touched. Post_WarehouseInTrueTicket_ByDetail recomputes them
            // after the details change.
            string sql = "update WarehouseInTrueTicket set AddDate=@AddDate,TicketType=@TicketType,Note=@Note,HandCharge=@HandCharge where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AddDate", DateParam(AddDate)),
                new SqlParameter("@TicketType", TicketType ?? ""),
                new SqlParameter("@Note", Note ?? ""),
                new SqlParameter("@HandCharge", DataHelper.ToDecimal(HandCharge)),
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 入库单最大批次号及公司内单号（修改时新增明细接着编批次）
        /// </summary>
        public DataTable Get_WarehouseInTrueTicketDetail_Lotnum(string TicketCode)
        {
            // top(1) ordered by LotNumber descending returns the highest batch number as text,
            // together with the ticket's TicTicketCode. Rows are matched by ticket code only. If
            // the ticket has no details, the table comes back empty.
            string sql = "select top(1) TicTicketCode,LotNumber  from WarehouseInTrueTicketDetail where TicketCode=@TicketCode order by LotNumber desc";
            SqlParameter[] param = { new SqlParameter("@TicketCode", TicketCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 改一条入库明细（修改页可改的栏）
        /// </summary>
        public void Post_WarehouseInTrueTicketDetail_UpdateByID(WarehouseInTrueTicketDetailModel mdetail)
        {
            // Matched by ID alone. Category IDs, parent category, lot number, weight, amount,
            // expiry and value date keep their inserted values even when GoodsCode changes.
            string sql = @"update WarehouseInTrueTicketDetail set GoodsCode=@GoodsCode,GoodsName=@GoodsName,CategoryName=@CategoryName,SpecificationID=@SpecificationID,DictContent=@DictContent,
Quantity=@Quantity,RoomNO=@RoomNO,ProductionDate=@ProductionDate,Note=@Note where ID=@ID";
            SqlParameter[] param = {
                new SqlParameter("@GoodsCode", mdetail.GoodsCode ?? ""),
                new SqlParameter("@GoodsName", mdetail.GoodsName ?? ""),
                new SqlParameter("@CategoryName", mdetail.CategoryName ?? ""),
                new SqlParameter("@SpecificationID", mdetail.SpecificationID ?? ""),
                new SqlParameter("@DictContent", mdetail.DictContent ?? ""),
                new SqlParameter("@Quantity", mdetail.Quantity),
                new SqlParameter("@RoomNO", mdetail.RoomNO ?? ""),
                new SqlParameter("@ProductionDate", DateParam(mdetail.ProductionDate)),
                new SqlParameter("@Note", mdetail.Note ?? ""),
                new SqlParameter("@ID", DataHelper.ToInt(mdetail.ID))
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 删一条入库明细
        /// </summary>
        public void Post_WarehouseInTrueTicket_delete(string ID)
        {
            string sql = "delete from WarehouseInTrueTicketDetail where ID=@ID";
            // Matched by ID alone. The header totals stay stale until
            // Post_WarehouseInTrueTicket_ByDetail runs.
            SqlParameter[] param = { new SqlParameter("@ID", DataHelper.ToInt(ID)) };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按明细重算入库单的总数量、总重量
        /// </summary>
        public void Post_WarehouseInTrueTicket_ByDetail(string TicketCode)
        {
            // Each sum reads the detail table afresh, and ISNULL turns "no detail rows" into 0.
            // For example, lines with quantities 3 and 5 give a TotalQty of 8, and deleting both
            // later gives 0.
            string sql = @"update WarehouseInTrueTicket set TotalQty=ISNULL((select sum(Quantity) from WarehouseInTrueTicketDetail where TicketCode=@TicketCode),0),
TotalAmount=ISNULL((select sum(Amount) from WarehouseInTrueTicketDetail where TicketCode=@TicketCode),0) where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, TicketParam(TicketCode));
        }

        #endregion

        #region 出库单

        /// <summary>
        /// 出库单号：CK + 日期(yyyyMMdd) + 5位流水（全库按天计，同批量处理）
        /// </summary>
        public string Get_WarehouseOutTrueTicket_TicketCode(string AddDate)
        {
            // Same scheme as the stock-in code, with prefix CK on WarehouseOutTrueTicket.
            return new CommonDAL().CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicketCode", "CK" + AddDate, 5);
        }

        /// <summary>
        /// 公司内出库单号：CK + 日期(yyyyMMdd) + 3位流水（按授权码计）
        /// </summary>
        public string Create_WarehouseOutTrueTicket_TicketCode_CustomerCode(string customerCode, string AddDate)
        {
            // The per-tenant TicTicketCode counterpart, filtered by CustomerCode through the
            // Hashtable.
            return new CommonDAL().CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicTicketCode", "CK" + AddDate, 3, new Hashtable { { "CustomerCode", customerCode } });
        }

        public int Post_WarehouseOutTrueTicket_Insert(WarehouseOutTrueTicketModel totalModel)
        {
            // Auditor1Result is seeded at insert time. Auditor1 and Auditor1Time stay unset until
            // Post_WareHouseOutTrueTicket_UpdateState.
            string sql = @"insert into WarehouseOutTrueTicket(CustomerCode,AddDate,TicketCode,TicTicketCode,TrueName,TicketType,TotalQty,TotalAmount,Note,RecordTime,Auditor1Result)
values(@CustomerCode,@AddDate,@TicketCode,@TicTicketCode,@TrueName,@TicketType,@TotalQty,@TotalAmount,@Note,@RecordTime,@Auditor1Result)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", totalModel.CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateParam(totalModel.AddDate)),
                new SqlParameter("@TicketCode", totalModel.TicketCode ?? ""),
                new SqlParameter("@TicTicketCode", totalModel.TicTicketCode ?? ""),
                new SqlParameter("@TrueName", totalModel.TrueName ?? ""),
                new SqlParameter("@TicketType", totalModel.TicketType ?? ""),
                new SqlParameter("@TotalQty", DataHelper.ToDecimal(totalModel.TotalQty)),
                new SqlParameter("@TotalAmount", DataHelper.ToDecimal(totalModel.TotalAmount)),
                new SqlParameter("@Note", totalModel.Note ?? ""),
                new SqlParameter("@RecordTime", DateParam(totalModel.RecordTime)),
                new SqlParameter("@Auditor1Result", totalModel.Auditor1Result ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 某货物某规格还有库存的入库批次，先产先出
        /// </summary>
        public DataTable Get_InventoryView(string CustomerCode, string GoodsName, string DictContent)
        {
            // Each row is one stock-in batch with stock left; Inventory>0 drops exhausted batches.
            // Ordering by ProductionDate and then ID puts the oldest batch first, and SQL Server
            // sorts NULL production dates ahead of all others. The tenant comes from the argument,
            // not _CustomerCode.
            string sql = @"select ID,GoodsCode,GoodsName,CagegoryID,CategoryName,SpecificationID,DictContent,RoomNO,LotNumber,LotNumberNo,ProductionDate,Expiration,ValueDate,
CONVERT(float,PcsWgt) as PcsWgt,CONVERT(float,Inventory) as Inventory  from InventoryView
where CustomerCode=@CustomerCode and GoodsName=@GoodsName and DictContent=@DictContent and Inventory>0 order by ProductionDate asc,ID asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@GoodsName", GoodsName ?? ""),
                new SqlParameter("@DictContent", DictContent ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public void Post_WarehouseOutTrueTicketDetail_Insert(WarehouseOutTrueTicketDetailModel mdetail)
        {
            // InDetailID ties each stock-out line to the stock-in detail row, or batch, it draws
            // from. Get_WarehouseOutTrueTicketDetail_ByTicketCode follows that link to show the
            // source RK ticket. Unlike the stock-in insert, CagegoryID is taken from the model.
            string sql = @"insert into WarehouseOutTrueTicketDetail(TicketCode,TicTicketCode,InDetailID,GoodsCode,GoodsName,CagegoryID,CategoryName,SpecificationID,DictContent,RoomNO,
LotNumber,LotNumberNo,ProductionDate,Expiration,ValueDate,PcsWgt,Quantity,Amount,Note)
values(@TicketCode,@TicTicketCode,@InDetailID,@GoodsCode,@GoodsName,@CagegoryID,@CategoryName,@SpecificationID,@DictContent,@RoomNO,
@LotNumber,@LotNumberNo,@ProductionDate,@Expiration,@ValueDate,@PcsWgt,@Quantity,@Amount,@Note)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", mdetail.TicketCode ?? ""),
                new SqlParameter("@TicTicketCode", mdetail.TicTicketCode ?? ""),
                new SqlParameter("@InDetailID", DataHelper.ToInt(mdetail.InDetailID)),
                new SqlParameter("@GoodsCode", mdetail.GoodsCode ?? ""),
                new SqlParameter("@GoodsName", mdetail.GoodsName ?? ""),
                new SqlParameter("@CagegoryID", mdetail.CagegoryID ?? ""),
                new SqlParameter("@CategoryName", mdetail.CategoryName ?? ""),
                new SqlParameter("@SpecificationID", mdetail.SpecificationID ?? ""),
                new SqlParameter("@DictContent", mdetail.DictContent ?? ""),
                new SqlParameter("@RoomNO", mdetail.RoomNO ?? ""),
                new SqlParameter("@LotNumber", mdetail.LotNumber ?? ""),
                new SqlParameter("@LotNumberNo", mdetail.LotNumberNo ?? ""),
                new SqlParameter("@ProductionDate", DateParam(mdetail.ProductionDate)),
                new SqlParameter("@Expiration", mdetail.Expiration),
                new SqlParameter("@ValueDate", DateParam(mdetail.ValueDate)),
                new SqlParameter("@PcsWgt", mdetail.PcsWgt),
                new SqlParameter("@Quantity", mdetail.Quantity),
                new SqlParameter("@Amount", mdetail.Amount),
                new SqlParameter("@Note", mdetail.Note ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按明细重算出库单的总重量
        /// </summary>
        public void UpdateTotalAmount(string TicketCode)
        {
            // Refreshes only TotalAmount. UpdateTotalQty handles the quantity, and
            // Post_WarehouseOutTrueTicket_ByDetail does both in one statement.
            string sql = "update WarehouseOutTrueTicket set TotalAmount=ISNULL((select sum(Amount) from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode),0) where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, TicketParam(TicketCode));
        }

        /// <summary>
        /// 按明细重算出库单的总数量（配送出库）
        /// </summary>
        public int UpdateTotalQty(string ticketcode)
        {
            string sql = "update WarehouseOutTrueTicket set TotalQty=ISNULL((select sum(Quantity) from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode),0) where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            // Returns the affected-row count: 0 when the ticket does not exist for the current
            // tenant.
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 出库单列表：日期含首尾，TCpx 为 asc 时按时间正序
        /// </summary>
        public DataTable Get_WarehouseOutTrueTicket_List(string useid, string beginDate, string endDate, string TCpx)
        {
            // Same date and order handling as the stock-in list via TrueTicketList, with the audit
            // columns and ConvertTicketCode added.
            string sql = @"select TicketCode,TicTicketCode,AddDate,TicketType,TrueName,CONVERT(float,TotalQty) as TotalQty,CONVERT(float,TotalAmount) as TotalAmount,
Note,Auditor1,Auditor1Time,Auditor1Result,ConvertTicketCode,RecordTime  from WarehouseOutTrueTicket where CustomerCode=@CustomerCode";
            return TrueTicketList(sql, beginDate, endDate, TCpx);
        }

        public DataTable Get_WarehouseOutTrueTicket_ByTicketCode(string ticketcode)
        {
            string sql = @"select TicketCode,TicTicketCode,AddDate,TicketType,TrueName,CONVERT(float,TotalQty) as TotalQty,CONVERT(float,TotalAmount) as TotalAmount,
Note,Auditor1,Auditor1Time,Auditor1Result,ConvertTicketCode,RecordTime  from WarehouseOutTrueTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 出库明细，RK_TicketCode 为出自的入库单
        /// </summary>
        public DataTable Get_WarehouseOutTrueTicketDetail_ByTicketCode(string ticketcode)
        {
            // The left join keeps lines whose InDetailID matches no stock-in detail row;
            // RK_TicketCode is then NULL. Ordering by ID follows insertion order.
            string sql = @"select a.ID,a.GoodsCode,a.GoodsName,a.CategoryName,a.DictContent,a.RoomNO,CONVERT(float,a.Quantity) as Quantity,a.LotNumber,a.ProductionDate,a.Expiration,a.ValueDate,a.Note,
c.TicketCode as RK_TicketCode  from WarehouseOutTrueTicketDetail as a inner join WarehouseOutTrueTicket as b on a.TicketCode=b.TicketCode
left join WarehouseInTrueTicketDetail as c on a.InDetailID=c.ID
where a.TicketCode=@TicketCode and b.CustomerCode=@CustomerCode order by a.ID asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 确认出库单：记确认人、时间、结果
        /// </summary>
        public int Post_WareHouseOutTrueTicket_UpdateState(string ticketcode, string userid, string Auditor1Result)
        {
            // No guard on the current result, so confirming again overwrites the auditor, the time
            // and the result.
            string sql = "update WarehouseOutTrueTicket set Auditor1=@Auditor1,Auditor1Time=@Auditor1Time,Auditor1Result=@Auditor1Result where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Auditor1", userid ?? ""),
                new SqlParameter("@Auditor1Time", DateTime.Now),
                new SqlParameter("@Auditor1Result", Auditor1Result ?? ""),
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 新增出库单可选的货物：有库存的货物、规格及库存合计
        /// </summary>
        public DataTable Get_OutTrueTicketDetail(string useid)
        {
            // Groups by goods name and specification, not by code, summing stock across batches.
            // For example, batches holding 4 and 6 give 10. If two codes share a name and
            // specification, max(GoodsCode) reports just one of them.
            string sql = @"select max(GoodsCode) as GoodsCode,GoodsName,DictContent,CONVERT(float,sum(Inventory)) as Inventory  from InventoryView
where CustomerCode=@CustomerCode and Inventory>0 group by GoodsName,DictContent order by GoodsName asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_OutTrueTicket_OrderUpdate(string ticketcode)
        {
            // Only AddDate and Note are returned, matching what Post_WarehouseOutTrueTicket_update
            // writes.
            string sql = "select TicketCode,AddDate,Note  from WarehouseOutTrueTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 修改出库单的明细：分批出的同一货物规格合为一行
        /// </summary>
        public DataTable Get_OutTrueTicketDetail_OrderUpdate(string ticketcode)
        {
            // Folds the per-batch lines back into one row per goods and specification. For
            // example, lines of 3 and 2 from two batches show as a single row with Quantity 5 and
            // the smaller ID. max(Note) keeps one note.
            string sql = @"select min(a.ID) as ID,a.GoodsName,max(a.GoodsCode) as GoodsCode,a.DictContent,CONVERT(float,sum(a.Quantity)) as Quantity,max(a.Note) as Note
from WarehouseOutTrueTicketDetail as a inner join WarehouseOutTrueTicket as b on a.TicketCode=b.TicketCode
where a.TicketCode=@TicketCode and b.CustomerCode=@CustomerCode group by a.GoodsName,a.DictContent order by min(a.ID) asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, TicketParam(ticketcode));
        }

        /// <summary>
        /// 某货物某规格的库存合计
        /// </summary>
        public int Get_InventoryView_OrderUpdate(string GoodsName, string DictContent)
        {
            // ISNULL gives 0 when nothing is in stock. The (int) cast drops any fraction, so a
            // total of 7.6 comes back as 7.
            string sql = "select ISNULL(sum(Inventory),0)  from InventoryView where CustomerCode=@CustomerCode and GoodsName=@GoodsName and DictContent=@DictContent and Inventory>0";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@GoodsName", GoodsName ?? ""),
                new SqlParameter("@DictContent", DictContent ?? "")
            };
            return (int)DataHelper.ToDecimal(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        public string Get_TicTicketCode(string ticketcode)
        {
            string sql = "select TicTicketCode  from WarehouseOutTrueTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            // Lets an edit reinsert details under the ticket's existing per-tenant number.
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, TicketParam(ticketcode)));
        }

        public int Post_WarehouseOutTrueTicket_update(string userid, string AddDate, string Note, string TicketCode)
        {
            // Updates the header date and note only. Details and totals are changed through the
            // delete, insert and recompute methods.
            string sql = "update WarehouseOutTrueTicket set AddDate=@AddDate,Note=@Note where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AddDate", DateParam(AddDate)),
                new SqlParameter("@Note", Note ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 删出库单的全部明细（修改时重新按批次出库）
        /// </summary>
        public void Post_WarehouseOutTrueTicket_delete(string TicketCode)
        {
            // Removes every line of the ticket by ticket code, with no tenant check. The header
            // totals need Post_WarehouseOutTrueTicket_ByDetail afterward.
            string sql = "delete from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode";
            SqlParameter[] param = { new SqlParameter("@TicketCode", TicketCode ?? "") };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按明细重算出库单的总数量、总重量
        /// </summary>
        public void Post_WarehouseOutTrueTicket_ByDetail(string TicketCode)
        {
            // Same recomputation as the stock-in version: ISNULL yields 0 for a ticket with no
            // lines.
            string sql = @"update WarehouseOutTrueTicket set TotalQty=ISNULL((select sum(Quantity) from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode),0),
TotalAmount=ISNULL((select sum(Amount) from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode),0) where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, TicketParam(TicketCode));
        }

        /// <summary>
        /// 小程序库存查询：每个货物的库存，最近采购时间、采购价、近采结算价，加权价（最新结价），库存成本（库存×加权价）
        /// </summary>
        public DataTable Get_InventoryView_Query(InventoryViewQuery query)
        {
            // The derived table a sums stock per GoodsCode. Correlated subqueries then add the
            // latest purchase date, purchase price and discount price, with ties broken by ID
            // descending. They also add the latest settlement price, ordered by PriceTime and then
            // AddModifyTime. kccbPrice is stock multiplied by that settlement price, and it is
            // NULL when the goods has no settlement price.
            string sql = @"select a.GoodsCode,a.GoodsName,a.DictContent,a.Inventory,
(select max(AddDate) from WareHouseInTicketDetailView where CustomerCode=@CustomerCode and GoodsCode=a.GoodsCode) as LastTime,
(select top(1) CONVERT(float,Buyprice) from WareHouseInTicketDetailView where CustomerCode=@CustomerCode and GoodsCode=a.GoodsCode order by AddDate desc,ID desc) as cgPrice,
(select top(1) CONVERT(float,DiscountPrice) from WareHouseInTicketDetailView where CustomerCode=@CustomerCode and GoodsCode=a.GoodsCode order by AddDate desc,ID desc) as jcPrice,
(select top(1) CONVERT(float,BalancePrice) from GoodsBuyBalancePriceInf where CustomerCode=@CustomerCode and GoodsCode=a.GoodsCode order by PriceTime desc,AddModifyTime desc) as jzzPrice,
a.Inventory*(select top(1) CONVERT(float,BalancePrice) from GoodsBuyBalancePriceInf where CustomerCode=@CustomerCode and GoodsCode=a.GoodsCode order by PriceTime desc,AddModifyTime desc) as kccbPrice
from (select v.GoodsCode,max(v.GoodsName) as GoodsName,max(v.DictContent) as DictContent,CONVERT(float,sum(v.Inventory)) as Inventory  from InventoryView as v
left join Goods as g on v.CustomerCode=g.CustomerCode and v.GoodsCode=g.GoodsCode
where v.CustomerCode=@CustomerCode and v.Inventory>0";
            // Optional filters are appended inside the derived table, before its GROUP BY, so they
            // narrow the batches that are summed.
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            if (!string.IsNullOrEmpty(query.GoodsName))
            {
                // The name is bound as a parameter, but any % or _ inside it still acts as a LIKE
                // wildcard.
                sql += " and v.GoodsName like '%'+@GoodsName+'%'";
                param.Add(new SqlParameter("@GoodsName", query.GoodsName));
            }
            if (!string.IsNullOrEmpty(query.ParentCagegoryName))
            {
                // When a category filter is set, batches with no matching Goods row drop out,
                // because g's columns are NULL for them.
                sql += " and g.ParentCagegoryName=@ParentCagegoryName";
                param.Add(new SqlParameter("@ParentCagegoryName", query.ParentCagegoryName));
            }
            if (!string.IsNullOrEmpty(query.CagegoryName))
            {
                sql += " and g.CategoryName=@CategoryName";
                param.Add(new SqlParameter("@CategoryName", query.CagegoryName));
            }
            // Closes the derived table and fixes the order by name that paging relies on.
            sql += " group by v.GoodsCode) as a order by a.GoodsName asc";
            if (query.PageSize > 0)
            {
                // The first argument is PageRow×PageSize; for example, PageRow 2 with PageSize 20
                // passes 40. Paging is skipped entirely when PageSize is 0 or less.
                sql += SkipPages(query.PageRow * query.PageSize, query.PageSize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        #endregion

        #region 拜访记录与地图

        /// <summary>
        /// 销售在时段内（日期含首尾，空不限）的拜访记录
        /// </summary>
        public DataTable Get_VisistRecord_Detail(string userid, string BeginDate, string EndDate)
        {
            // VisitAccount is matched against userid, so only that salesperson's visits are
            // returned.
            string sql = "select ClientNo,ClientName,VisitTime,VisitType,VisitNote,IsValid  from ClientVisitBySalesPerson where CustomerCode=@CustomerCode and VisitAccount=@VisitAccount";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? ""), new SqlParameter("@VisitAccount", userid ?? "") };
            // Adds an inclusive date filter on VisitTime before the ordering is appended.
            DateRange(ref sql, param, "VisitTime", BeginDate, EndDate);
            sql += " order by VisitTime desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 地图上的商家：地区、配送线路（大于0时）筛选；负责人、订货状态与分页由调用方处理
        /// </summary>
        public DataTable Get_MapSignSourceData(QueryMapModel query)
        {
            // The max() subquery reduces several pictures to one PictureUrl per client. ISNULL
            // turns a missing responsible person into an empty string.
            string sql = @"select a.ID,a.ClientNo,a.ClientName,a.ClientArea,a.Address,a.TelPerson,a.TelNo,a.LongitudeAndLatitude,ISNULL(a.ResponsiblePersonName,'') as ResponsiblePersonName,
a.AddDate,a.PurchasingCycle,(select max(PictureUrl) from ClientPicture where CustomerCode=a.CustomerCode and ClientNo=a.ClientNo) as PictureUrl
from ClientInfo as a where a.CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            // An empty area, or the value 全部, means all areas.
            if (!string.IsNullOrEmpty(query.Area) && query.Area != "全部")
            {
                sql += " and a.ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", query.Area));
            }
            // A DeliveryLineBaseID of 0 or less applies no line filter.
            if (query.DeliveryLineBaseID > 0)
            {
                sql += " and a.DeliveryLineBaseID=@DeliveryLineBaseID";
                param.Add(new SqlParameter("@DeliveryLineBaseID", query.DeliveryLineBaseID));
            }
            sql += " order by a.ID asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 每个商家最近一次未作废订单的日期（只取最近一张，rn 为1）
        /// </summary>
        public DataTable Get_MapSignData_Order()
        {
            // ISNULL(State,'') keeps tickets with no state, while any ticket marked 已作废 is
            // skipped. After the GROUP BY there is exactly one row per client, so rn is the
            // constant 1.
            string sql = "select ClientNo,max(AddDate) as AddDate,1 as rn  from WareHouseOrderTicket where CustomerCode=@CustomerCode and ISNULL(State,'')!='已作废' group by ClientNo";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家的拜访记录（调用方取每个商家最近的一条）
        /// </summary>
        public DataTable Get_MapSignData_Visit()
        {
            // Returns every visit of the tenant, unordered.
            string sql = "select ClientNo,ClientName,VisitTime,VisitType,VisitAccount,VisitNote,IsValid  from ClientVisitBySalesPerson where CustomerCode=@CustomerCode";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 配送单、采购单转出入库单

        /// <summary>
        /// 配送单（PS）总单；TikcetList 为逗号分隔的单号，可带单引号
        /// </summary>
        public DataTable Get_PsTicket_Total(string TikcetList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // InParameters adds one entry per code to dic and returns the placeholder list.
            // CustomerCode is added to the same dictionary afterward, so a single dicTosps call
            // binds all the parameters.
            string sql = "select TicketID,TicketCode,Auditor5Result  from WarehouseOutTicket where TicketCode in (" + InParameters(TikcetList, "Code", dic) + ") and CustomerCode=@CustomerCode";
            dic["CustomerCode"] = _CustomerCode ?? "";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dic));
        }

        /// <summary>
        /// 配送单明细，带货物的换算比例
        /// </summary>
        public DataTable Get_PsTicket_Detail(string TikcetList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Goods is joined through the header's tenant, and ProportionValue is NULL when the
            // goods code has no Goods row.
            string sql = @"select a.ID,a.TicketCode,a.GoodsCode,a.GoodsName,a.CagegoryID,a.CategoryName,a.ParentCagegoryID,a.ParentCagegoryName,a.SpecificationID,a.DictContent,a.Unit,
a.Quantity,g.ProportionValue  from WarehouseOutTicketDetail as a inner join WarehouseOutTicket as b on a.TicketCode=b.TicketCode
left join Goods as g on b.CustomerCode=g.CustomerCode and a.GoodsCode=g.GoodsCode
where a.TicketCode in (" + InParameters(TikcetList, "Code", dic) + ") and b.CustomerCode=@CustomerCode order by a.ID asc";
            dic["CustomerCode"] = _CustomerCode ?? "";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dic));
        }

        /// <summary>
        /// 采购单（CG）总单
        /// </summary>
        public DataTable Get_PurchaseTicket_Total(string TikcetList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Same IN-list handling as the delivery header, with TotalQty included.
            string sql = "select TicketID,TicketCode,Auditor5Result,TotalQty  from WarehouseInTicket where TicketCode in (" + InParameters(TikcetList, "Code", dic) + ") and CustomerCode=@CustomerCode";
            dic["CustomerCode"] = _CustomerCode ?? "";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dic));
        }

        /// <summary>
        /// 采购单明细转入库明细：数量取实收（未确认取采购数），生产日期为采购日；采购单无单件重量、库位、保质期
        /// </summary>
        public DataTable Get_PurchaseTicket_Detail(string TikcetList)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // ISNULL(TrueQuantity, Quantity) uses the received quantity when there is one. For
            // example, 10 ordered and 9 received gives 9, while a line not yet received gives 10.
            // The constant columns give the rows the same shape as a stock-in detail line, with
            // the purchase date as production date.
            string sql = @"select a.ID,a.TicketCode,a.GoodsCode,a.GoodsName,a.CagegoryID,a.CategoryName,a.ParentCagegoryID,a.ParentCagegoryName,a.SpecificationID,a.DictContent,
ISNULL(a.TrueQuantity,a.Quantity) as Quantity,0 as PcsWgt,0 as Amount,'' as RoomNO,b.AddDate as ProductionDate,null as ValueDate
from WarehouseInTicketDetail as a inner join WarehouseInTicket as b on a.TicketCode=b.TicketCode
where a.TicketCode in (" + InParameters(TikcetList, "Code", dic) + ") and b.CustomerCode=@CustomerCode order by a.ID asc";
            dic["CustomerCode"] = _CustomerCode ?? "";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dic));
        }

        #endregion

        /// <summary>
        /// 入库单、出库单列表的日期与排序
        /// </summary>
        private DataTable TrueTicketList(string sql, string beginDate, string endDate, string TCpx)
        {
            // Builds the tenant parameter that the caller's SQL already references, then appends
            // the date filter and the ordering.
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            DateRange(ref sql, param, "AddDate", beginDate, endDate);
            // Only the exact value "asc" gives ascending order; anything else, including null,
            // gives descending. Either way, only one of the two fixed literals is written into the
            // SQL text.
            sql += " order by AddDate " + (TCpx == "asc" ? "asc" : "desc") + ",TicketCode " + (TCpx == "asc" ? "asc" : "desc");
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 日期筛选（含首尾），空的一端不限
        /// </summary>
        private static void DateRange(ref string sql, List<SqlParameter> param, string column, string beginDate, string endDate)
        {
            // The column name is spliced into the SQL as text, and each caller passes a fixed
            // column name. An empty string or null leaves that end of the range open.
            if (!string.IsNullOrEmpty(beginDate))
            {
                sql += " and " + column + ">=@BeginDate";
                // .Date cuts the start to midnight, so the whole start day is included.
                param.Add(new SqlParameter("@BeginDate", DataHelper.ToDateTime(beginDate).Date));
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                sql += " and " + column + "<@EndDate";
                // The end is moved to the next midnight and compared with <, so a record at 23:59
                // on the end day is still included.
                param.Add(new SqlParameter("@EndDate", DataHelper.ToDateTime(endDate).Date.AddDays(1)));
            }
        }

        private SqlParameter[] TicketParam(string ticketcode)
        {
            // Every caller's SQL refers to both @TicketCode and @CustomerCode, and this pair
            // supplies both.
            return new SqlParameter[] {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
        }

        /// <summary>
        /// 日期文本作参数：空或早于 SQL Server datetime 下限（如由空日期推算的）为 NULL
        /// </summary>
        private static object DateParam(string value)
        {
            // Out-of-range handling is delegated to the threshold below, so any result of
            // ToDateTime that falls before it is sent as NULL.
            DateTime d = DataHelper.ToDateTime(value);
            // The threshold is the lower limit of SQL Server's datetime type. A value before it,
            // such as DateTime.MinValue, becomes DBNull instead of failing at the server.
            return d < new DateTime(1753, 1, 1) ? (object)DBNull.Value : d;
        }
    }
}
