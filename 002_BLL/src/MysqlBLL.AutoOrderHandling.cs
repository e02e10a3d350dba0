/*
 * Turns a batch of sales orders into one picking list, one outbound ticket per order, fee rows for
 * unpaid orders, picking-list goods lines and then purchase (inbound) tickets.
 * Auto_HandleOrder_Childe walks the order table once. It creates the picking-list header on the
 * first order that HandGuoQiOrder does not skip, and queues each order's records as one batch.
 * After the loop, the existing fee rows of paid orders are re-pointed to the new outbound tickets.
 * It then fills PackListInfo per goods, splitting demand into stock and purchase quantities,
 * resets errorModel and calls AutoCreatePushcaseOrder; if at least one order's batch succeeded, it
 * finally calls PsTicketAutoHandleToOutTicket_Child. sbError collects every failure message of the
 * run, and errorModel carries ticket codes and already-processed IDs from one step to the next.
 */
using MySqlDAL;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 自动处理订单下级 包含采购单等
        /// </summary>
        /// <param name="dt_NeedOrder"></param>
        /// <param name="NowTime"></param>
        /// <param name="TrueName"></param>
        /// <param name="UserID"></param>
        /// <param name="HandType"></param>
        /// <param name="sbError"></param>
        /// <param name="errorModel"></param>
        /// <param name="ErrorCode"></param>
        private void Auto_HandleOrder_Childe(DataTable dt_NeedOrder, DateTime NowTime, string TrueName, string UserID, string HandType, StringBuilder sbError, BatchErrorModel errorModel, out string ErrorCode)
        {
            // One BathOrderHandBLL instance serves the whole run: CreateOrderDetail receives every
            // order code before the loop, and the per-order detail lookups and code generators
            // below are then called on that same instance.
            BathOrderHandBLL orderHandBLL = new BathOrderHandBLL(CDAL, DAL, _CustomerCode);
            // The picking-list code prefix is "PG" plus the current clock's date in yyyyMMdd form,
            // not NowTime's date; CommonGetSystemMaxCode is given this prefix and 3.
            string packPreCode = "PG" + DateTime.Now.ToString("yyyyMMdd");
            // Stays empty until the first order that passes HandGuoQiOrder; that emptiness is what
            // triggers creating the single picking-list header, and every later record of the run
            // carries this code.
            string pmaxCoder = "";
            StringBuilder logInfo = new StringBuilder();
            // Collects the outbound ticket codes of orders whose batch succeeded, as a quoted,
            // comma-terminated list such as 'A','B', which is trimmed later and handed on as
            // QueryCode.
            StringBuilder outSTr = new StringBuilder();
            // Both hashtables are reused for every order and cleared before each fill.
            Hashtable table_WarehousingOutTicket = new Hashtable();
            Hashtable table_DeliverTicketCodeTotalFee = new Hashtable();
            List<BathSqlModel> mylist;
            List<string> TicketCodeList = dt_NeedOrder.AsEnumerable().Select(dr => dr.Field<string>("TicketCode")).ToList();
            orderHandBLL.CreateOrderDetail(TicketCodeList);
            // Distinct goods codes across all orders that were not skipped; used after the loop to
            // load buyer and supplier info in one GetDicGoodsInfo call.
            HashSet<string> goodsSet = new HashSet<string>();
            // Keyed by order code and filled only for paid orders; Dictionary.Add below requires
            // each paid order code to appear at most once in dt_NeedOrder.
            Dictionary<string, string> wareHouseOutTickCode = new Dictionary<string, string>();
            foreach (DataRow dr in dt_NeedOrder.Rows)
            {
                // The detail rows are fetched before the skip check because HandGuoQiOrder is
                // given them as well.
                DataTable packDetal = orderHandBLL.GetOrderDetailByTicketCode(DataHelper.ToStringNew(dr["TicketCode"]));
                // When HandGuoQiOrder returns true, the order gets no records here, and its goods
                // never enter goodsSet.
                if (HandGuoQiOrder(dr, logInfo, packDetal))
                    continue;
                if (pmaxCoder == "")
                {//生成配送单总单
                    // ErrorCode holds the step in progress; on the early return below, this label
                    // is what the caller receives.
                    ErrorCode = "生成配货单";
                    pmaxCoder = CDAL.CommonGetSystemMaxCode("WareHousePackList", "TicketCode", packPreCode, 3);
                    Hashtable newBatch = new Hashtable();
                    newBatch["AddDate"] = NowTime;
                    newBatch["CustomerCode"] = _CustomerCode;
                    newBatch["TicketCode"] = pmaxCoder;
                    // The three totals are summed over every row of dt_NeedOrder, including rows
                    // that HandGuoQiOrder skips, not just the orders handled.
                    newBatch["TotalQty"] = DataHelper.ToDecimal(dt_NeedOrder.Compute("SUM(TotalQty)", ""));
                    newBatch["TotalSaleAmount"] = DataHelper.ToDecimal(dt_NeedOrder.Compute("SUM(TotalSaleAmount)", ""));
                    newBatch["TotalDiscountAmount"] = DataHelper.ToDecimal(dt_NeedOrder.Compute("SUM(TotalDiscountAmount)", ""));
                    newBatch["ProcessState"] = "未完成";
                    newBatch["RecordPerson"] = TrueName;
                    newBatch["RecordTime"] = System.DateTime.Now;
                    // If the header insert fails, the method returns before any order is written,
                    // so neither the purchase step nor the outbound step runs.
                    if (CDAL.CommonInsert("WareHousePackList", newBatch) <= 0)
                    {
                        pmaxCoder = "";
                        DataHelper.AppendLineLog(sbError, "生成配送单总单失败");
                        return;
                    }
                }

                // Each order gets a fresh statement list, handed to CommonTranBathSqlPar at the
                // end of the iteration, so a failing order does not hold back the others.
                mylist = new List<BathSqlModel>();
                ErrorCode = DataHelper.ToStringNew(dr["TicketCode"]);
                // Each order gets its own outbound ticket code, which is reused as the TicketCode
                // of the fee header, the link row and every detail row of this order.
                string maxTicketCode = orderHandBLL.GetCodeByWarehouseOutTicket();
                table_WarehousingOutTicket.Clear();
                table_WarehousingOutTicket["AddDate"] = NowTime;
                table_WarehousingOutTicket["ConvertAddDate"] = NowTime.Date;
                table_WarehousingOutTicket["TicketCode"] = maxTicketCode;
                table_WarehousingOutTicket["PackTicketCode"] = pmaxCoder;
                table_WarehousingOutTicket["CustomerCode"] = _CustomerCode;
                table_WarehousingOutTicket["ClientNo"] = DataHelper.ToStringNew(dr["ClientNo"]);
                table_WarehousingOutTicket["ClientName"] = DataHelper.ToStringNew(dr["ClientName"]);
                table_WarehousingOutTicket["ClientArea"] = DataHelper.ToStringNew(dr["ClientArea"]);
                table_WarehousingOutTicket["Address"] = DataHelper.ToStringNew(dr["Address"]);
                table_WarehousingOutTicket["TrueName"] = TrueName;
                table_WarehousingOutTicket["TicketType"] = DataHelper.ToStringNew(dr["TicketType"]);
                table_WarehousingOutTicket["OrderTicket"] = DataHelper.ToStringNew(dr["TicketCode"]);
                // The order's own date is stored as the text from ToStringNew, while AddDate and
                // ConvertAddDate come from NowTime.
                table_WarehousingOutTicket["OrderTicketTime"] = DataHelper.ToStringNew(dr["AddDate"]);
                table_WarehousingOutTicket["OrderAcount"] = DataHelper.ToStringNew(dr["AddName"]);
                table_WarehousingOutTicket["TotalQty"] = DataHelper.ToDecimal(dr["TotalQty"]);
                table_WarehousingOutTicket["TotalSaleAmount"] = DataHelper.ToDecimal(dr["TotalSaleAmount"]);
                table_WarehousingOutTicket["TotalDiscountAmount"] = DataHelper.ToDecimal(dr["TotalDiscountAmount"]);
                table_WarehousingOutTicket["TotalReturnAmount"] = 0;
                table_WarehousingOutTicket["TotalServiceCharge"] = DataHelper.ToDecimal(dr["TotalServiceCharge"]);
                table_WarehousingOutTicket["TotalTrueServiceCharge"] = DataHelper.ToDecimal(dr["TotalTrueServiceCharge"]);
                table_WarehousingOutTicket["TotalMoney"] = DataHelper.ToDecimal(dr["TotalMoney"]);
                table_WarehousingOutTicket["ResponsiblePersonName"] = DataHelper.ToStringNew(dr["ResponsiblePersonName"]);
                table_WarehousingOutTicket["IsPay"] = DataHelper.ToStringNew(dr["PayState"]);
                table_WarehousingOutTicket["RecordTime"] = System.DateTime.Now;
                table_WarehousingOutTicket["Note"] = DataHelper.ToStringNew(dr["Note"]);
                table_WarehousingOutTicket["BalanceOffsetMoney"] = DataHelper.ToDecimal(dr["BalanceOffsetMoney"]);
                table_WarehousingOutTicket["DeductionVolumeMoney"] = DataHelper.ToDecimal(dr["DeductionVolumeMoney"]);
                table_WarehousingOutTicket["StoreNo"] = DataHelper.ToStringNew(dr["StoreNo"]);
                mylist.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseOutTicket", table_WarehousingOutTicket));
                // Only orders that are not of type 存货取货 are considered for fees; 存货取货 orders
                // instead mark their ClientAccountCarryTicket further down.
                if (dr["TicketType"].ToString() != "存货取货")
                {
                    // For an unpaid order a new fee header is queued with nothing received yet;
                    // for example, TotalMoney 120 sets OldTotalDiscountAmount,
                    // TotalDiscountAmount, ModTotalMoney and BalanceMoney all to 120, with
                    // TotalTrueMoney 0.
                    if (DataHelper.ToStringNew(dr["PayState"]) != "已支付")
                    {
                        table_DeliverTicketCodeTotalFee.Clear();
                        table_DeliverTicketCodeTotalFee["CustomerCode"] = _CustomerCode;
                        table_DeliverTicketCodeTotalFee["ClientNo"] = DataHelper.ToStringNew(dr["ClientNo"]);
                        table_DeliverTicketCodeTotalFee["ClientName"] = DataHelper.ToStringNew(dr["ClientName"]);
                        table_DeliverTicketCodeTotalFee["ClientArea"] = DataHelper.ToStringNew(dr["ClientArea"]);
                        table_DeliverTicketCodeTotalFee["Address"] = DataHelper.ToStringNew(dr["Address"]);
                        table_DeliverTicketCodeTotalFee["TelNo"] = DataHelper.ToStringNew(dr["TelNo"]);
                        table_DeliverTicketCodeTotalFee["ResponsiblePersonName"] = DataHelper.ToStringNew(dr["ResponsiblePersonName"]);
                        table_DeliverTicketCodeTotalFee["TicketCodeDate"] = NowTime;
                        table_DeliverTicketCodeTotalFee["TicketCode"] = maxTicketCode;
                        table_DeliverTicketCodeTotalFee["OrderTicketTime"] = DataHelper.ToStringNew(dr["AddDate"]);
                        table_DeliverTicketCodeTotalFee["OrderTicket"] = DataHelper.ToStringNew(dr["TicketCode"]);
                        table_DeliverTicketCodeTotalFee["TicketType"] = DataHelper.ToStringNew(dr["TicketType"]);
                        table_DeliverTicketCodeTotalFee["TotalSalePrice"] = DataHelper.ToDecimal(dr["TotalSaleAmount"]);
                        table_DeliverTicketCodeTotalFee["OldTotalDiscountAmount"] = DataHelper.ToDecimal(dr["TotalMoney"]);
                        table_DeliverTicketCodeTotalFee["TotalDiscountAmount"] = DataHelper.ToDecimal(dr["TotalMoney"]);
                        table_DeliverTicketCodeTotalFee["ModTotalMoney"] = DataHelper.ToDecimal(dr["TotalMoney"]);
                        table_DeliverTicketCodeTotalFee["TotalTrueMoney"] = 0;
                        table_DeliverTicketCodeTotalFee["ReturnMoney"] = 0;
                        table_DeliverTicketCodeTotalFee["BalanceMoney"] = DataHelper.ToDecimal(dr["TotalMoney"]);
                        table_DeliverTicketCodeTotalFee["AddDate"] = NowTime;
                        table_DeliverTicketCodeTotalFee["AddPerson"] = TrueName;
                        table_DeliverTicketCodeTotalFee["PackTicketCode"] = pmaxCoder;
                        table_DeliverTicketCodeTotalFee["BalanceOffsetMoney"] = DataHelper.ToDecimal(dr["BalanceOffsetMoney"]);
                        table_DeliverTicketCodeTotalFee["DeductionVolumeMoney"] = DataHelper.ToDecimal(dr["DeductionVolumeMoney"]);
                        mylist.Add(CDAL.CommonInsert_ReturnBathSql("DeliverTicketCodeTotalFee", table_DeliverTicketCodeTotalFee));
                    }
                    else
                    {
                        //把生成成功的记录到字典里，后面费用分单
                        wareHouseOutTickCode.Add(DataHelper.ToStringNew(dr["TicketCode"]), maxTicketCode);
                    }
                }
                // The link row ties together the picking list, the outbound ticket and the source
                // order.
                Hashtable insertInfo = new Hashtable();
                insertInfo["CustomerCode"] = _CustomerCode;
                insertInfo["PackTicketCode"] = pmaxCoder;
                insertInfo["CKTicketCode"] = maxTicketCode;
                insertInfo["OrderTicketCode"] = DataHelper.ToStringNew(dr["TicketCode"]);
                mylist.Add(CDAL.CommonInsert_ReturnBathSql("PackTicketRelationInfo", insertInfo));
                foreach (DataRow data in packDetal.Rows)
                {
                    goodsSet.Add(DataHelper.ToStringNew(data["GoodsCode"]));
                    // A ProportionValue of 0 is treated as 1, so the division below cannot hit
                    // zero; Quantity 12 with ProportionValue 3 gives ConvetQty 4, and with
                    // ProportionValue 0 gives 12.
                    decimal convetQty = DataHelper.ToDecimal(data["ProportionValue"]);
                    convetQty = convetQty == 0 ? 1 : convetQty;
                    Hashtable newWarehouseOutTicketDetail = new Hashtable();
                    newWarehouseOutTicketDetail["TicketCode"] = maxTicketCode;
                    newWarehouseOutTicketDetail["IsAuto"] = "是";
                    newWarehouseOutTicketDetail["GoodsCode"] = DataHelper.ToStringNew(data["GoodsCode"]);
                    newWarehouseOutTicketDetail["GoodsName"] = DataHelper.ToStringNew(data["GoodsName"]);
                    newWarehouseOutTicketDetail["CagegoryID"] = DataHelper.ToStringNew(data["CagegoryID"]);
                    newWarehouseOutTicketDetail["CategoryName"] = DataHelper.ToStringNew(data["CategoryName"]);
                    newWarehouseOutTicketDetail["ParentCagegoryID"] = DataHelper.ToStringNew(data["ParentCagegoryID"]);
                    newWarehouseOutTicketDetail["ParentCagegoryName"] = DataHelper.ToStringNew(data["ParentCagegoryName"]);
                    newWarehouseOutTicketDetail["SpecificationID"] = DataHelper.ToStringNew(data["SpecificationID"]);
                    newWarehouseOutTicketDetail["DictContent"] = DataHelper.ToStringNew(data["DictContent"]);
                    newWarehouseOutTicketDetail["Quantity"] = DataHelper.ToDecimal(data["Quantity"]);

                    // True and returned quantities start at zero on the outbound detail.
                    newWarehouseOutTicketDetail["TrueQuantity"] = 0;
                    newWarehouseOutTicketDetail["ReturnQuantity"] = 0;
                    newWarehouseOutTicketDetail["SalePrice"] = DataHelper.ToDecimal(data["SalePrice"]);
                    newWarehouseOutTicketDetail["DiscountPrice"] = DataHelper.ToDecimal(data["DiscountPrice"]);
                    newWarehouseOutTicketDetail["SaleAmount"] = DataHelper.ToDecimal(data["SaleAmount"]);
                    newWarehouseOutTicketDetail["DiscountAmount"] = DataHelper.ToDecimal(data["DiscountAmount"]);
                    newWarehouseOutTicketDetail["Note"] = DataHelper.ToStringNew(data["Note"]);
                    newWarehouseOutTicketDetail["ConvetQty"] = DataHelper.ToDecimal(data["Quantity"]) / convetQty; //已售可下单数 = 数量/系数
                    newWarehouseOutTicketDetail["Buyprice"] = DataHelper.ToDecimal(data["Buyprice"]);
                    mylist.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseOutTicketDetail", newWarehouseOutTicketDetail));
                }
                //订单标注已处理
                mylist.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseOrderTicket", new Hashtable() { { "State", "已处理" }, { "PackTicketCode", pmaxCoder } }, new Hashtable() { { "TicketCode", DataHelper.ToStringNew(dr["TicketCode"]) } }));
                // Orders of type 存货取货 also set the carry ticket found through ConvertTicketCode to
                // 已处理 in the same batch.
                if (dr["TicketType"].ToString() == "存货取货")
                {
                    mylist.Add(CDAL.CommonUpdate_ReturnBathSql("ClientAccountCarryTicket", new Hashtable() { { "TicState", "已处理" } }, new Hashtable() { { "SysTicketCode", DataHelper.ToStringNew(dr["ConvertTicketCode"]) } }));
                }
                // On success, the outbound code is queued for the outbound step. On failure, the
                // error is logged and the paid-order entry is dropped; for unpaid orders, Remove
                // finds no key and does nothing.
                if (CDAL.CommonTranBathSqlPar(mylist))
                {
                    outSTr.Append("'" + maxTicketCode + "',");
                }
                else
                {
                    DataHelper.AppendLineLog(sbError, $"配送单失败,订单号[{dr["TicketCode"]}]");
                    wareHouseOutTickCode.Remove(DataHelper.ToStringNew(dr["TicketCode"]));
                }
            }
            #region 需要修复下费用单
            // Paid orders are recorded in the dictionary before their transaction commits, and
            // are removed again if that transaction fails. Only committed orders have their
            // existing fee rows re-pointed to the new dispatch ticket and picking list.
            if (wareHouseOutTickCode.Keys.Count > 0)
            {
                // Example: order codes A1 and B2 become 'A1','B2', which is passed to both fee
                // queries.
                List<string> tempTicketCodeList = wareHouseOutTickCode.Keys.ToList();
                string sqlIn = string.Join(",", tempTicketCodeList.Select(code => "'" + code + "'"));
                DataTable totalFee = DAL.GetNeedHandTotalFee(sqlIn);
                DataTable detailFee = DAL.GetNeedHandDetailFee(sqlIn);
                List<BathSqlModel> updContent = new List<BathSqlModel>();
                // Fee headers receive the new TicketCode, TicketCodeDate and pack code, while fee
                // details further down receive only TicketCode. The ContainsKey check limits the
                // updates to returned rows whose OrderTicket is in the map.
                foreach (DataRow dr in totalFee.Rows)
                {
                    string OrderTicket = DataHelper.ToStringNew(dr["OrderTicket"]);
                    if (wareHouseOutTickCode.ContainsKey(OrderTicket))
                    {
                        updContent.Add(CDAL.CommonUpdate_ReturnBathSql("DeliverTicketCodeTotalFee", new Hashtable() { { "TicketCode", wareHouseOutTickCode[OrderTicket] }, { "TicketCodeDate", NowTime }, { "PackTicketCode", pmaxCoder } }, new Hashtable() { { "ID", dr["ID"] } }));
                    }
                }
                if (updContent.Count > 0)
                {
                    // Header and detail updates run as separate batches; a failure in either is
                    // only logged and does not stop the other.
                    if (!CDAL.CommonTranBathSqlPar(updContent))
                    {
                        DataHelper.AppendLineLog(sbError, "费用总单失败");
                    }
                }
                updContent.Clear();
                foreach (DataRow dr in detailFee.Rows)
                {
                    string OrderTicket = DataHelper.ToStringNew(dr["OrderTicket"]);
                    if (wareHouseOutTickCode.ContainsKey(OrderTicket))
                    {
                        updContent.Add(CDAL.CommonUpdate_ReturnBathSql("DeliverTicketCodeDetailFee", new Hashtable() { { "TicketCode", wareHouseOutTickCode[OrderTicket] } }, new Hashtable() { { "ID", dr["ID"] } }));
                    }
                }
                if (updContent.Count > 0)
                {
                    if (!CDAL.CommonTranBathSqlPar(updContent))
                    {
                        DataHelper.AppendLineLog(sbError, "费用详单失败");
                    }
                }
            }
            #endregion

            // The log entry is written whether or not the fee updates failed, labelled with the
            // picking-list code and operator; logInfo holds what HandGuoQiOrder appended.
            Tools.WriteLog(logInfo.ToString(), "PC批量订单处理【配货单：" + pmaxCoder + "】【操作人：" + TrueName + "】");

            #region 配货单生成采购单
            // Loaded once for all goods seen; it supplies buyer and supplier defaults here and is
            // passed to AutoCreatePushcaseOrder, which then skips its own load.
            Dictionary<string, GoodsBathHandModel> dicGoodsInfo = orderHandBLL.GetDicGoodsInfo(goodsSet.ToList());

            ErrorCode = "生成配货单详表";
            Hashtable insertDetailIn = new Hashtable();
            insertDetailIn["ticketCode"] = pmaxCoder;
            insertDetailIn["CustomerCode"] = _CustomerCode;
            // Called with PcBalanceTicketDtail and the pack code; each returned row is one goods
            // line, and its OrderQty and kcQty drive the stock/purchase split below.
            DataTable insertDetailTb = CDAL.CommonPro_ReturnDataTable("PcBalanceTicketDtail", insertDetailIn);
            if (insertDetailTb != null && insertDetailTb.Rows.Count > 0)
            {
                foreach (DataRow dr in insertDetailTb.Rows)
                {
                    ErrorCode = $"生成配货单详表[{DataHelper.ToStringNew(dr["GoodsCode"])}]";
                    // The buyer defaults to the operator running the batch.
                    string buyerAcount = UserID; //采购员编号
                    string buyerName = TrueName;
                    string defaultSupplierNo = "";
                    string defaultSupplierName = "";
                    if (dicGoodsInfo.ContainsKey(DataHelper.ToStringNew(dr["GoodsCode"])))
                    {
                        GoodsBathHandModel tempModel = dicGoodsInfo[DataHelper.ToStringNew(dr["GoodsCode"])];
                        // A non-empty responsible person on the goods overrides the operator.
                        // Empty supplier number and name both fall back to the resolved
                        // buyerAcount, not buyerName. Goods missing from dicGoodsInfo keep an
                        // empty supplier.
                        buyerAcount = tempModel.ResponsiblePersonNo == "" ? buyerAcount : tempModel.ResponsiblePersonNo;
                        buyerName = tempModel.ResponsiblePersonName == "" ? buyerName : tempModel.ResponsiblePersonName;
                        defaultSupplierNo = tempModel.SupplierNo == "" ? buyerAcount : tempModel.SupplierNo;
                        defaultSupplierName = tempModel.SupplierName == "" ? buyerAcount : tempModel.SupplierName;
                    }
                    //  向配货清单中插入记录
                    Hashtable newPackOrder = new Hashtable();
                    newPackOrder["CustomerCode"] = _CustomerCode;
                    newPackOrder["PackTicketCode"] = pmaxCoder;
                    newPackOrder["GoodsCode"] = DataHelper.ToStringNew(dr["GoodsCode"]);
                    newPackOrder["GoodsName"] = DataHelper.ToStringNew(dr["GoodsName"]);
                    newPackOrder["CategoryName"] = DataHelper.ToStringNew(dr["CategoryName"]);
                    newPackOrder["DictContent"] = DataHelper.ToStringNew(dr["DictContent"]);
                    newPackOrder["OrderQty"] = DataHelper.ToStringNew(dr["OrderQty"]);
                    newPackOrder["kcQty"] = DataHelper.ToStringNew(dr["kcQty"]);
                    newPackOrder["CgState"] = "未采购";
                    newPackOrder["BuyerAcount"] = buyerAcount;
                    newPackOrder["BuyerName"] = buyerName;
                    newPackOrder["SupplierNo"] = defaultSupplierNo;
                    newPackOrder["SupplierName"] = defaultSupplierName;
                    // Stock covers what it can and the rest goes to purchase. OrderQty 10 with
                    // kcQty 4 gives kfch 4 and cgl 6; OrderQty 3 with kcQty 5 gives kfch 3 and cgl
                    // 0; a kcQty of 0 or less gives kfch 0 and cgl equal to OrderQty.
                    if (DataHelper.ToDecimal(dr["kcQty"]) > 0)
                    {
                        if (DataHelper.ToDecimal(dr["OrderQty"]) - DataHelper.ToDecimal(dr["kcQty"]) > 0)
                        {
                            newPackOrder["kfch"] = dr["kcQty"];
                            newPackOrder["cgl"] = DataHelper.ToDecimal(dr["OrderQty"]) - DataHelper.ToDecimal(dr["kcQty"]);
                        }
                        else//如果存在库存,则库存满足大于等于订购数量,则库存取订购数量，采购数量为0
                        {
                            newPackOrder["kfch"] = dr["OrderQty"];
                            newPackOrder["cgl"] = 0;
                        }
                    }
                    else
                    {
                        newPackOrder["kfch"] = 0;
                        newPackOrder["cgl"] = DataHelper.ToStringNew(dr["OrderQty"]);
                    }
                    // Each goods line is inserted on its own; a failure is logged and the loop
                    // continues, so the picking list can end up partly filled.
                    if (CDAL.CommonInsert("PackListInfo", newPackOrder) <= 0)
                    {
                        DataHelper.AppendLineLog(sbError, $"配货单失败，货物【{dr["GoodsCode"]}】");
                    }
                }
            }

            // Drops the trailing comma, so 'A','B', becomes 'A','B'; the result is empty when no
            // order's batch succeeded.
            string tempOutStr = outSTr.ToString().TrimEnd(',');
            #region 生成采购单
            // errorModel is reset for the purchase step: IsCheck false makes
            // AutoCreatePushcaseOrder create a new inbound ticket and skip no detail IDs.
            errorModel.ErrorType = "采购单";
            errorModel.IsCheck = false;
            errorModel.QueryCode = tempOutStr;
            errorModel.HistoryCode = pmaxCoder;
            errorModel.SuccessCode = "";
            // When any outbound ticket succeeded, the ErrorCode returned here is replaced by the
            // next step's label, so the caller sees that label instead.
            AutoCreatePushcaseOrder(HandType, pmaxCoder, orderHandBLL, TrueName, dicGoodsInfo, sbError, errorModel, out ErrorCode);
            #endregion
            #endregion
            #region 生成出库单
            // The outbound step runs only if at least one order's batch succeeded. errorModel is
            // reset again because AutoCreatePushcaseOrder may have appended IDs to SuccessCode.
            if (outSTr.Length > 0)
            {
                ErrorCode = "开始生成出库单";
                errorModel.ErrorType = "出库单";
                errorModel.QueryCode = tempOutStr;
                errorModel.IsCheck = false;
                errorModel.HistoryCode = pmaxCoder;
                errorModel.SuccessCode = "";
                PsTicketAutoHandleToOutTicket_Child(UserID,TrueName, tempOutStr, sbError, errorModel, pmaxCoder);
            }
            #endregion
        }

        /// <summary>
        /// 自动生成采购单
        /// </summary>
        /// <param name="HandType"></param>
        /// <param name="pmaxCoder"></param>
        /// <param name="orderHandBLL"></param>
        /// <param name="TrueName"></param>
        /// <param name="dicGoodsInfo"></param>
        /// <param name="sbError"></param>
        /// <param name="errorModel"></param>
        /// <param name="ErrorCode"></param>
        public void AutoCreatePushcaseOrder(string HandType, string pmaxCoder, BathOrderHandBLL orderHandBLL, string TrueName, Dictionary<string, GoodsBathHandModel> dicGoodsInfo, StringBuilder sbError, BatchErrorModel errorModel, out string ErrorCode)
        {
            // Holds the statements of one picking list at a time and is cleared at the start of
            // each one.
            List<BathSqlModel> mylist = new List<BathSqlModel>();
            // Collects detail IDs queued since the last batch call that returned 1; they move into
            // errorModel.SuccessCode only on that return value.
            StringBuilder wareHousingSTr = new StringBuilder();
            // On a check run, SuccessCode lists detail IDs already turned into purchase lines by
            // an earlier run; this list is consulted only when IsCheck is true.
            string[] errorPackIDList = errorModel.SuccessCode.Split(',');
            // The batch setting applies by default and the manual setting applies when HandType is
            // "PC"; only the value "是" enables purchase tickets, otherwise the method goes
            // straight to setting ErrorCode.
            string isAutoCreate = DAL.Get_CommonParValue("批量处理时生成采购单");
            if (HandType == "PC")
            {
                isAutoCreate = DAL.Get_CommonParValue("手动处理时生成采购单");
            }
            if (isAutoCreate == "是")
            {
                Dictionary<string, string> wareHousherGetAddressDic = new Dictionary<string, string>();
                Hashtable getPack = new Hashtable();
                getPack["CustomerCode"] = _CustomerCode;
                getPack["TicketCode"] = pmaxCoder;
                DataTable wareHousePackTb = CDAL.CommonSingleTableList("WareHousePackList", getPack);
                if (wareHousePackTb != null && wareHousePackTb.Rows.Count > 0)
                {
                    ErrorCode = "配货单生成采购单";
                    foreach (DataRow dr in wareHousePackTb.Rows)
                    {
                        // Picking lists already marked 已完成 are skipped; this is the same state
                        // written at the end of each loop pass, so a repeat call does not purchase
                        // twice.
                        if (DataHelper.ToStringNew(dr["ProcessState"]) == "已完成")
                        {
                            continue;
                        }
                        mylist.Clear();
                        string WParcheckCode = "";
                        // On a check run, an inbound ticket already linked to this picking list is
                        // reused; a new code and header are created only when none is found or
                        // when not checking.
                        if (errorModel.IsCheck)
                        {
                            WParcheckCode = CDAL.CommonSingleTableSingleColums("WarehouseInTicket", "TicketCode", new Hashtable()
                            {
                                { "OrderTicket",DataHelper.ToStringNew(dr["TicketCode"])}
                            });
                        }
                        if (string.IsNullOrEmpty(WParcheckCode))
                        {
                            WParcheckCode = orderHandBLL.GetCodeByWarehouseInTicket();
                            Hashtable WareHouseInTicketParameters = new Hashtable();
                            WareHouseInTicketParameters["AddDate"] = System.DateTime.Now;
                            WareHouseInTicketParameters["TicketCode"] = WParcheckCode;
                            WareHouseInTicketParameters["OrderTicket"] = DataHelper.ToStringNew(dr["TicketCode"]);
                            WareHouseInTicketParameters["CustomerCode"] = _CustomerCode;
                            WareHouseInTicketParameters["TicketType"] = "采购";
                            WareHouseInTicketParameters["TotalQty"] = 0;
                            WareHouseInTicketParameters["TotalBuyAmount"] = 0;
                            WareHouseInTicketParameters["TotalDiscountAmount"] = 0;
                            WareHouseInTicketParameters["RecordTime"] = System.DateTime.Now;
                            WareHouseInTicketParameters["TrueName"] = TrueName;
                            // The inbound header is queued with zero totals.
                            mylist.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTicket", WareHouseInTicketParameters));
                        }
                        DataTable packTicketDetailTb = DAL.Get_PackListInfo_Detail(DataHelper.ToStringNew(dr["TicketCode"]));

                        // dicGoodsInfo is null only when the caller passes null; it is then built
                        // from the first picking list's goods and reused for any later ones.
                        if (dicGoodsInfo == null)
                        {
                            List<string> goodsCodeSetial = packTicketDetailTb.AsEnumerable().Select(x => x.Field<string>("GoodsCode")).ToList();
                            dicGoodsInfo = orderHandBLL.GetDicGoodsInfo(goodsCodeSetial);
                        }
                        foreach (DataRow wul in packTicketDetailTb.Rows)
                        {
                            string tempPacID = DataHelper.ToStringNew(wul["ID"]);
                            // On check runs, detail IDs already recorded in SuccessCode are
                            // skipped.
                            if (errorModel.IsCheck && errorPackIDList.Contains(tempPacID))
                            {
                                continue;
                            }
                            ErrorCode = $"配货单生成采购单，配货单详单ID【{tempPacID}】";
                            #region 生成采购单
                            Hashtable wareHousingDetailInData = new Hashtable();
                            // supperNo stays empty for goods missing from dicGoodsInfo, and the
                            // SupplierNo and SupplierName keys are then left out of the row.
                            string supperNo = "";
                            if (dicGoodsInfo.ContainsKey(DataHelper.ToStringNew(wul["GoodsCode"])))
                            {
                                GoodsBathHandModel curGoodsModel = dicGoodsInfo[DataHelper.ToStringNew(wul["GoodsCode"])];
                                supperNo = curGoodsModel.SupplierNo;
                                wareHousingDetailInData["SupplierNo"] = supperNo;
                                wareHousingDetailInData["SupplierName"] = curGoodsModel.SupplierName;
                            }
                            wareHousingDetailInData["PackID"] = tempPacID;
                            wareHousingDetailInData["TicketCode"] = WParcheckCode;
                            wareHousingDetailInData["PrivateWarehouseFlag"] = "及时采购";
                            wareHousingDetailInData["GoodsCode"] = DataHelper.ToStringNew(wul["GoodsCode"]);
                            wareHousingDetailInData["GoodsName"] = DataHelper.ToStringNew(wul["GoodsName"]);
                            wareHousingDetailInData["CagegoryID"] = DataHelper.ToStringNew(wul["CagegoryID"]);
                            wareHousingDetailInData["CategoryName"] = DataHelper.ToStringNew(wul["CategoryName"]);
                            wareHousingDetailInData["ParentCagegoryID"] = DataHelper.ToStringNew(wul["ParentCagegoryID"]);
                            wareHousingDetailInData["ParentCagegoryName"] = DataHelper.ToStringNew(wul["ParentCagegoryName"]);
                            wareHousingDetailInData["SpecificationID"] = DataHelper.ToStringNew(wul["SpecificationID"]);
                            wareHousingDetailInData["DictContent"] = DataHelper.ToStringNew(wul["DictContent"]);
                            wareHousingDetailInData["Unit"] = DataHelper.ToStringNew(wul["Unit"]);
                            // The required quantity is the purchase amount cgl worked out when
                            // PackListInfo was filled; received quantity and all prices start at
                            // zero.
                            wareHousingDetailInData["XqQuantity"] = DataHelper.ToDecimal(wul["cgl"]);
                            wareHousingDetailInData["Quantity"] = 0;
                            wareHousingDetailInData["Buyprice"] = 0;
                            wareHousingDetailInData["SalePrice"] = 0;
                            wareHousingDetailInData["DiscountPrice"] = 0;
                            wareHousingDetailInData["BuyAmount"] = 0;
                            wareHousingDetailInData["DiscountAmount"] = 0;
                            wareHousingDetailInData["BuyerAcount"] = DataHelper.ToStringNew(wul["BuyerAcount"]);
                            wareHousingDetailInData["BuyerName"] = DataHelper.ToStringNew(wul["BuyerName"]);
                            wareHousingDetailInData["ReceiveAcount"] = DataHelper.ToStringNew(wul["BuyerAcount"]); //收货人编码 = 采购人编码
                            // The address lookup is given the same wareHousherGetAddressDic for
                            // every line of this call.
                            wareHousingDetailInData["GoodsAdress"] = GetSupperInfo_GoodsAddress(wareHousherGetAddressDic, supperNo);
                            mylist.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTicketDetail", wareHousingDetailInData));
                            wareHousingSTr.Append(tempPacID + ",");
                            // The result is read in three ways: 0 logs a failure, 1 moves the
                            // queued IDs into errorModel.SuccessCode, and any other value leaves
                            // them pending in wareHousingSTr.
                            int tempBackCode = CDAL.CommonTranBathSqlParCheckAndExct(mylist, 50);
                            if (tempBackCode == 0)
                            {
                                DataHelper.AppendLineLog(sbError, $"采购单失败,配货单号[{dr["TicketCode"]}]");
                            }
                            else if (tempBackCode == 1)
                            {
                                errorModel.SuccessCode += wareHousingSTr.ToString();
                                wareHousingSTr.Clear();
                            }
                            #endregion
                        }
                        // After all lines, the 已完成 update is appended to mylist and executed; if
                        // that fails, the picking list keeps its old state and is picked up again
                        // on a later call.
                        mylist.Add(CDAL.CommonUpdate_ReturnBathSql("WareHousePackList", new Hashtable() { { "ProcessState", "已完成" } }, new Hashtable() { { "TicketCode", DataHelper.ToStringNew(dr["TicketCode"]) } }));
                        if (!CDAL.CommonTranBathSqlPar(mylist))
                        {
                            DataHelper.AppendLineLog(sbError, $"采购单失败,配货单号[{dr["TicketCode"]}]");
                        }
                    }
                }
            }
            // sbError is shared with the caller's earlier steps, so an error logged anywhere in
            // the run yields the generic message, not only errors from this method.
            if (sbError.Length > 0)
            {
                ErrorCode = "生成单据出错，请联系管理员";
            }
            else
            {
                ErrorCode = "";
            }
        }


    }
}
