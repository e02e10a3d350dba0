/*
 * Implements the client-account stock-in and pick-up interface. Each public method checks the
 * interface credentials, parses the caller's JSON or parameters, reads and writes tables through
 * CDAL and DAL, and returns a ReturnModel serialized to JSON with isok set to "ok" or "fail". A
 * stock order writes a ClientAccountStockTicket header and then one detail row per goods line. A
 * pick-up order writes a ClientAccountCarryTicket header and a linked warehouse header
 * (PickToOrderTotal), validates each line against current inventory, and queues warehouse detail
 * SQL (PickToOrderDetail). It then writes totals to both headers and voids both if any line
 * failed. The remaining methods list pickable stock, page through order headers, return one order
 * with its details, and change an unprocessed ticket's state, with every query and write scoped to
 * the shared _CustomerCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySqlDAL;
using CommonModel = MySqlDAL.CommonModel;
using CustomerModel = MySqlDAL.CustomerModel;

namespace BLL
{
    /// <summary>
    /// 客户业务类
    /// </summary>
    public partial class CustomerBLL
    {
        /// <summary>
        /// Records a stock-in order from two JSON strings: OrderJson supplies the header fields and
        /// GoodsJson the list of goods lines. The header is inserted first, and detail rows are
        /// written only when that insert returns a positive ID. On success the reply's result holds
        /// the new SysTicketCode. Any exception becomes a fail reply carrying a short error code.
        /// </summary>
        public string Post_ClientStockGoods_Insert(string username, string password, string OrderJson, string GoodsJson)
        {
            ReturnModel ret = new ReturnModel();
            // Built before the try block so that both the catch handler and the system log can
            // include the raw request text.
            string logMsg = "OrderJson【" + OrderJson + "】;GoodsJson【" + GoodsJson + "】";
            try
            {
                // Credentials are checked before any JSON is parsed, so a bad account returns fail
                // without touching the database.
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                List<CustomerModel.GoodsDetailsModel> lst = Tools.JsonToModel2<CustomerModel.GoodsDetailsModel>(GoodsJson);
                CommonModel.PutOrderInfoJson jsonOrder = Tools.JsonToModel2Single<CommonModel.PutOrderInfoJson>(OrderJson);
                if (lst == null || lst.Count == 0)
                {
                    ret.msg = "提交数据为空";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                string TableName = "ClientAccountStockTicket";
                string DetailTable = "ClientAccountStockTicketDetail";
                // The prefix is CH followed by eight date digits. It goes to both code generators
                // below, so the table-wide code and the per-customer code share the same daily
                // prefix.
                string SysTicketCodePre = "CH" + DateTime.Now.ToString("yyyyMMdd");
                DateTime AddDate = DateTime.Now;
                // 添加订单总表数据
                Hashtable htOrder = new Hashtable();
                htOrder["AddDate"] = AddDate;
                htOrder["CustomerCode"] = _CustomerCode;
                htOrder["ClientNo"] = jsonOrder.ClientNo;
                htOrder["ClientName"] = jsonOrder.ClientName;
                htOrder["AccountNo"] = jsonOrder.OpUserID;
                htOrder["TicketType"] = GetOrderType(jsonOrder.OrderType);
                // Worked example: a line with BuyNumber 2 at SalePrice 10 and a line with
                // BuyNumber 3 at SalePrice 4 give TotalQty 5 and TotalSaleAmount 2*10 + 3*4 = 32.
                htOrder["TotalQty"] = DataHelper.ToDecimal(lst.Sum(x => x.BuyNumber));
                htOrder["TotalSaleAmount"] = DataHelper.ToDecimal(lst.Sum(x => x.BuyNumber * x.SalePrice));
                htOrder["TicState"] = "未处理";
                // For self-placed orders (KF), the responsible person is looked up from the
                // client's record. Every other order type uses the operator name sent in the JSON.
                htOrder["ResponsiblePersonName"] = jsonOrder.OrderType == "KF" ?
                    DAL.GetClientResponsiblePersonName(jsonOrder.ClientNo) :
                    jsonOrder.OpUserName; //销售人员中文名
                htOrder["Note"] = jsonOrder.Note;
                htOrder["AddName"] = jsonOrder.OpUserID;
                htOrder["AddTime"] = DateTime.Now;
                DataTable dt = DAL.Get_ClientInfo_Single(jsonOrder.ClientNo);
                // ClientArea is set only when the client lookup returns a row; otherwise the key
                // never appears in the header hashtable.
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    htOrder["ClientArea"] = dr["ClientArea"].ToString();
                }
                //优先取手工修改的服务费，如果为0则由系统自动计算
                decimal ServiceCommission = jsonOrder.TotalServiceCharge;
                // A fee of 0 counts as "not set by hand", so a manual fee of exactly 0 is replaced
                // by the computed fee, and the recalculation is logged with the request text.
                if (ServiceCommission == 0)
                {
                    ServiceCommission = GET_ComputeServiceFee(jsonOrder.OpUserID, jsonOrder.ClientNo, lst);
                    Tools.WriteLog("触发服务费重新计算[客户][存货]：" + logMsg);
                }
                // The charged and true service charge both start at the same fee.
                htOrder["TotalServiceCharge"] = ServiceCommission;
                htOrder["TotalTrueServiceCharge"] = ServiceCommission;
                // No discount is applied when the order is placed, so the discount total equals
                // the sale total.
                htOrder["TotalDiscountAmount"] = htOrder["TotalSaleAmount"];

                //计算应收金额................
                htOrder["TotalMoney"] = DataHelper.ToDecimal(htOrder["TotalSaleAmount"]) - ServiceCommission;
                // SysTicketCode is generated across the whole table, while TicTicketCode below is
                // generated only within this customer's rows, because htWhere limits it to
                // _CustomerCode.
                htOrder["SysTicketCode"] = CDAL.CommonGetSystemMaxCode(TableName, "SysTicketCode", SysTicketCodePre, 3);
                Hashtable htWhere = new Hashtable();
                htWhere.Add("CustomerCode", _CustomerCode);
                htOrder["TicTicketCode"] = CDAL.CommonGetSystemMaxCode(TableName, "TicTicketCode", SysTicketCodePre, 3, htWhere);
                if (CDAL.CommonInsert_returnId(TableName, htOrder) > 0)
                {
                    // The category table is loaded once before the loop and passed to every
                    // parent-category lookup, so it is not re-queried for each line.
                    DataTable dtAllCategory = DAL.Get_GoodsCategory_list();
                    Hashtable htDetail = new Hashtable();
                    foreach (CustomerModel.GoodsDetailsModel model in lst)
                    {
                        // One hashtable is reused for every line; Clear drops the previous line's
                        // values before the table is refilled.
                        htDetail.Clear();
                        htDetail["SysTicketCode"] = htOrder["SysTicketCode"];
                        htDetail["TicTicketCode"] = htOrder["TicTicketCode"];
                        htDetail["GoodsCode"] = model.GoodsCode;
                        htDetail["GoodsName"] = model.GoodsName;
                        htDetail["CagegoryID"] = model.CagegoryID;
                        htDetail["CategoryName"] = model.CategoryName;
                        // The same lookup is called twice, once for each parent column, differing
                        // only in the flag, and both use the line's category name against the
                        // preloaded table.
                        htDetail["ParentCagegoryID"] = Get_ParentGoodsCategory(model.CategoryName, true, dtAllCategory);
                        htDetail["ParentCagegoryName"] = Get_ParentGoodsCategory(model.CategoryName, false, dtAllCategory);
                        htDetail["SpecificationID"] = model.DictCode; //规格数据字典编码
                        htDetail["DictContent"] = model.DictContent; //规格中文
                        htDetail["Quantity"] = model.BuyNumber;
                        htDetail["SalePrice"] = model.SalePrice;
                        // Discount price and discount amount simply mirror sale price and sale
                        // amount.
                        htDetail["DiscountPrice"] = model.SalePrice;
                        htDetail["SaleAmount"] = model.BuyNumber * model.SalePrice;
                        htDetail["DiscountAmount"] = model.BuyNumber * model.SalePrice;
                        // The lot number is SysTicketCode with every occurrence of CH removed,
                        // which ties each stocked line to the order it arrived on.
                        htDetail["LotNumber"] = htOrder["SysTicketCode"].ToString().Replace("CH", ""); ;
                        CDAL.CommonInsert(DetailTable, htDetail);
                        // For customer self-orders, the goods with this goods code and spec code
                        // are removed from the operator's purchase cart once ordered.
                        if (jsonOrder.OrderType == "KF")
                        {
                            DAL.Post_ClientPurchaseCarTable_delete(_CustomerCode, jsonOrder.OpUserID, model.GoodsCode, model.DictCode);
                        }
                        //客户商品库
                        if (!DAL.Get_ClientCommonGoods_IsExist(model.GoodsCode, jsonOrder.OpUserID))
                        {
                            DAL.Post_ClientCommonGoods_Insert(model.GoodsCode, model.GoodsName, jsonOrder.OpUserID, _CustomerCode, "购买", "");
                        }
                    }
                    ret.isok = "ok";
                    ret.result = htOrder["SysTicketCode"].ToString();
                }
                else
                {
                    ret.isok = "fail";
                    ret.msg = "下单失败，总单保存失败";
                }

                // 增加系统日志记录
                DAL.Post_SysLog_insert(jsonOrder.ClientNo, jsonOrder.ClientName, jsonOrder.OpUserID, logMsg, "存货", htOrder["SysTicketCode"].ToString(), "插入");

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                // The error code is the current minute and second; for example, a time of 12:34:56
                // gives 3456. The same code goes into both the log line and the reply, so a
                // caller's report can be matched to the log.
                string err = DateTime.Now.ToString("mmss");
                Tools.WriteLog("存货订单录入错误【" + err + "】：" + logMsg + "；EX:【" + ex.Message + "】");
                ret.msg = "错误码【" + err + "】";
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        /// <summary>
        /// Maps the OrderType code to the label stored in TicketType. XS, KF and PC each have their
        /// own label, and any other value, including null, falls to the XS label.
        /// </summary>
        private string GetOrderType(string type)
        {
            switch (type)
            {
                case "XS": return "销售代下单";
                case "KF": return "客户自下单";
                case "PC": return "电脑下单";
                default: return "销售代下单";
                // TicketType 销售代下单、客户自下单、 电脑下单
            }
        }

        /// <summary>
        /// 接口执行取出货
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="OrderJson"></param>
        /// <param name="GoodsJson"></param>
        /// <returns></returns>
        public string Post_ClientPickUpGoods_Insert(string username, string password, string OrderJson, string GoodsJson)
        {
            // Records a pick-up from stock. The order is: insert the carry header, create the
            // linked warehouse header, validate and insert each requested line, run the queued
            // warehouse detail SQL, and write totals to both headers. If any line was rejected,
            // both headers are voided.
            ReturnModel ret = new ReturnModel();
            string logMsg = "OrderJson【" + OrderJson + "】;GoodsJson【" + GoodsJson + "】";
            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                List<CommonModel.ClientPickUpGoodsModel> lst = Tools.JsonToModel2<CommonModel.ClientPickUpGoodsModel>(GoodsJson);
                CommonModel.PutOrderInfoJson jsonOrder = Tools.JsonToModel2Single<CommonModel.PutOrderInfoJson>(OrderJson);
                if (lst == null || lst.Count == 0)
                {
                    ret.msg = "提交数据为空";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                string TableName = "ClientAccountCarryTicket";
                string DetailTable = "ClientAccountCarryTicketDetail";
                // Address stays empty unless the client record is found; it is only passed on to
                // the warehouse header.
                string Address = "";
                // Pick-up codes use a QH prefix with the same eight date digits, so they are
                // numbered separately from CH stock orders.
                string SysTicketCodePre = "QH" + DateTime.Now.ToString("yyyyMMdd");
                DateTime AddDate = DateTime.Now;
                StringBuilder strMsg = new StringBuilder();
                // 添加总单
                Hashtable htOrder = new Hashtable();
                htOrder["AddDate"] = AddDate;
                htOrder["CustomerCode"] = _CustomerCode;
                htOrder["ClientNo"] = jsonOrder.ClientNo;
                htOrder["ClientName"] = jsonOrder.ClientName;
                DataTable dt = DAL.Get_ClientInfo_Single(jsonOrder.ClientNo);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    htOrder["ClientArea"] = dr["ClientArea"].ToString();
                    Address = dr["Address"].ToString();
                }
                htOrder["AccountNo"] = jsonOrder.OpUserID;
                htOrder["TicketType"] = GetOrderType(jsonOrder.OrderType);
                htOrder["TicState"] = "未处理";
                htOrder["ResponsiblePersonName"] = jsonOrder.OrderType == "KF" ?
                    DAL.GetClientResponsiblePersonName(jsonOrder.ClientNo) :
                    jsonOrder.OpUserName; //销售人员中文名
                htOrder["Note"] = jsonOrder.Note;
                htOrder["AddName"] = jsonOrder.OpUserID;
                htOrder["AddTime"] = DateTime.Now;
                // The carry header is inserted without totals; the totals are written after the
                // loop from only the lines actually accepted.
                htOrder["SysTicketCode"] = CDAL.CommonGetSystemMaxCode(TableName, "SysTicketCode", SysTicketCodePre, 3);
                Hashtable htWhere = new Hashtable();
                htWhere.Add("CustomerCode", _CustomerCode);
                htOrder["TicTicketCode"] = CDAL.CommonGetSystemMaxCode(TableName, "TicTicketCode", SysTicketCodePre, 3, htWhere);
                if (CDAL.CommonInsert_returnId(TableName, htOrder) > 0)
                {
                    //在取出发货订单表插入对象
                    string TicketCode = PickToOrderTotal(htOrder, Address);
                    // An empty code means the warehouse header insert failed, and the method
                    // returns fail before any line is processed.
                    if (TicketCode == "")
                    {
                        ret.isok = "fail";
                        ret.msg = "生成订单失败";
                        return Tools.ModelToJson(ret);
                    }
                    List<string> sqlList = new List<string>();
                    // Both hashtables are reused across iterations. Every key is rewritten on each
                    // pass, so no value carries over from the previous line.
                    Hashtable htPickDetail = new Hashtable();
                    Hashtable htStockDetail = new Hashtable();
                    #region 新增取货表详情
                    decimal totalQty = 0;
                    decimal totalMoney = 0;
                    foreach (CommonModel.ClientPickUpGoodsModel model in lst)
                    {
                        //先查库存数量，如果发生变化则不允许取货 ********************
                        htStockDetail["ID"] = model.ID;
                        // The inventory row is re-read by its ID from the view, scoped to this
                        // customer and client, so the checks use current stock rather than what
                        // the caller saw when selecting.
                        htStockDetail["CustomerCode"] = _CustomerCode;
                        htStockDetail["ClientNo"] = jsonOrder.ClientNo;
                        DataTable dtTem = CDAL.CommonSingleTableList("ClientAccountInventoryView", htStockDetail);
                        // Each of the three checks appends a message to strMsg and skips the goods
                        // with continue: record missing, pick quantity not above 0, and inventory
                        // below the request. For example, Inventory 5 with PickNumber 6 is
                        // rejected, while 5 with 5 passes.
                        if (dtTem == null || dtTem.Rows.Count == 0)
                        {
                            strMsg.Append("货物库存记录【" + model.ID + "】不存在，请重新查询后再勾选出货" + Environment.NewLine);
                            continue;
                        }
                        DataRow drTem = dtTem.Rows[0];
                        if (model.PickNumber <= 0)
                        {
                            strMsg.Append("货物【" + drTem["GoodsName"].ToString() + "】批次【" + drTem["LotNumber"].ToString() + "】的取货数量必须大于0" + Environment.NewLine);
                            continue;
                        }
                        if (DataHelper.ToDecimal(drTem["Inventory"]) < model.PickNumber)
                        {
                            strMsg.Append("货物【" + drTem["GoodsName"].ToString() + "】批次【" + drTem["LotNumber"].ToString() + "】的库存不满足取货要求，请重新查询后再勾选出货" + Environment.NewLine);
                            continue;
                        }
                        // Goods, category, spec, lot and price fields are taken from the inventory
                        // row, not from the caller's JSON; only the quantity comes from the
                        // request.
                        htPickDetail["StockDetailID"] = model.ID;
                        htPickDetail["SysTicketCode"] = htOrder["SysTicketCode"]; //与存货总单单号一致
                        htPickDetail["TicTicketCode"] = htOrder["TicTicketCode"];
                        htPickDetail["GoodsCode"] = drTem["GoodsCode"];
                        htPickDetail["GoodsName"] = drTem["GoodsName"];
                        htPickDetail["CagegoryID"] = drTem["CagegoryID"];
                        htPickDetail["CategoryName"] = drTem["CategoryName"];
                        htPickDetail["ParentCagegoryID"] = drTem["ParentCagegoryID"];
                        htPickDetail["ParentCagegoryName"] = drTem["ParentCagegoryName"];
                        htPickDetail["SpecificationID"] = drTem["SpecificationID"]; //规格数据字典编码
                        htPickDetail["DictContent"] = drTem["DictContent"]; //规格中文
                        htPickDetail["LotNumber"] = drTem["LotNumber"];
                        htPickDetail["SalePrice"] = drTem["SalePrice"];
                        htPickDetail["DiscountPrice"] = drTem["DiscountPrice"];
                        htPickDetail["Quantity"] = model.PickNumber;
                        // Amounts are priced at DiscountPrice. Picking 3 at a DiscountPrice of 8
                        // gives 24 for both SaleAmount and DiscountAmount.
                        htPickDetail["SaleAmount"] = model.PickNumber * DataHelper.ToDecimal(drTem["DiscountPrice"]);
                        htPickDetail["DiscountAmount"] = model.PickNumber * DataHelper.ToDecimal(drTem["DiscountPrice"]);
                        int DetailID = CDAL.CommonInsert_returnId(DetailTable, htPickDetail);
                        // A non-positive ID counts as a failed insert: a message is added, and
                        // that line's quantity and money stay out of the totals.
                        if (DetailID <= 0)
                        {
                            strMsg.Append("货物【" + drTem["GoodsName"].ToString() + "】批次【" + drTem["LotNumber"].ToString() + "】取货失败，请重新查询后再勾选出货" + Environment.NewLine);
                        }
                        else
                        {
                            totalQty += model.PickNumber;
                            totalMoney += model.PickNumber * DataHelper.ToDecimal(drTem["DiscountPrice"]);
                        }

                        //生成出货表1的语句
                        PickToOrderDetail(sqlList, htPickDetail, TicketCode, DetailID);
                    }
                    // Runs together all the warehouse detail inserts queued during the loop, so
                    // they execute only after every line has been processed.
                    CDAL.CommonTranBathSql(sqlList);
                    #endregion
                    #region 根据明细合并的计算结果更新总表
                    Hashtable whereHT = new Hashtable();
                    whereHT.Add("CustomerCode", _CustomerCode);
                    whereHT.Add("SysTicketCode", htOrder["SysTicketCode"]);
                    whereHT.Add("TicTicketCode", htOrder["TicTicketCode"]);
                    Hashtable upHT = new Hashtable();
                    // Totals cover accepted lines only. The same upHT is then applied to the
                    // warehouse header, which uses the same column names.
                    upHT.Add("TotalQty", totalQty);
                    upHT.Add("TotalSaleAmount", totalMoney);
                    upHT.Add("TotalDiscountAmount", totalMoney);
                    upHT.Add("TotalMoney", totalMoney);
                    CDAL.CommonUpdate(TableName, upHT, whereHT);
                    //出货表1
                    Hashtable whereHT2 = new Hashtable();
                    whereHT2.Add("CustomerCode", _CustomerCode);
                    whereHT2.Add("TicketCode", TicketCode);
                    // The warehouse header is located by the TicketCode returned from
                    // PickToOrderTotal, within this customer.
                    CDAL.CommonUpdate("WareHouseOrderTicket", upHT, whereHT2);
                    #endregion
                    // A single message voids both the carry header and the warehouse header, even
                    // if every other line succeeded. The reply then returns all messages, one per
                    // line. Detail rows already written stay in place.
                    if (strMsg.Length > 0)
                    {
                        //有货物取货失败时作废本次生成的取货单及仓库取货主单
                        CDAL.CommonUpdate(TableName, new Hashtable() { { "TicState", "已作废" } }, whereHT);
                        CDAL.CommonUpdate("WareHouseOrderTicket", new Hashtable() { { "State", "已作废" } }, whereHT2);
                        ret.isok = "fail";
                        ret.msg = strMsg.ToString();
                    }
                    else
                    {
                        ret.isok = "ok";
                        ret.result = htOrder["SysTicketCode"].ToString();
                    }
                }
                else
                {
                    ret.isok = "fail";
                    ret.msg = "取货失败，总单保存失败";
                }
                // 增加系统日志记录
                DAL.Post_SysLog_insert(jsonOrder.ClientNo, jsonOrder.ClientName, jsonOrder.OpUserID, logMsg, "取货", htOrder["SysTicketCode"].ToString(), "插入");
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                string err = DateTime.Now.ToString("mmss");
                Tools.WriteLog("取货订单录入错误【" + err + "】：" + logMsg + "；EX:【" + ex.Message + "】");
                ret.msg = "错误码【" + err + "】";
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 往取出的总仓单头表 WareHouseOrderTicket 插入记录
        /// </summary>
        /// <param name="ht">使用了StockGoods内部的订单头</param>
        /// <param name="Address">收货地址（客户档案表）</param>
        private string PickToOrderTotal(Hashtable ht, string Address
            )
        {
            // Copies client, note, creator and responsible-person fields from the carry header
            // hashtable into a new WareHouseOrderTicket header. It uses a local DAL instance for
            // the two ticket code generators.
            DAL dal = new DAL();
            #region 新增取货总单（出货1单头）
            Hashtable htPickTotal = new Hashtable();

            htPickTotal["ClientNo"] = ht["ClientNo"];
            htPickTotal["ClientName"] = ht["ClientName"];
            htPickTotal["ClientArea"] = ht["ClientArea"];

            htPickTotal["Address"] = Address;

            htPickTotal["CustomerCode"] = ht["CustomerCode"];

            // The ticket type is a fixed pick-up label and the state starts as unprocessed. Both
            // service charges are 0 because a pick-up carries no service fee.
            htPickTotal["TicketType"] = "存货取货";
            htPickTotal["State"] = "未处理";
            // AddDate is stored as the text form of the current time, while AddTime is stored as a
            // DateTime.
            htPickTotal["AddDate"] = (DateTime.Now).ToString();
            htPickTotal["AddName"] = ht["AddName"];
            htPickTotal["AddTime"] = (DateTime.Now);
            htPickTotal["Note"] = ht["Note"];

            htPickTotal["TotalServiceCharge"] = 0;
            htPickTotal["TotalTrueServiceCharge"] = 0;
            htPickTotal["ResponsiblePersonName"] = ht["ResponsiblePersonName"]; //销售人员中文名

            // TicketCode comes from the general generator, while TicketCodeTic is generated per
            // customer from _CustomerCode.
            htPickTotal["TicketCode"] = dal.Get_TicketCode();
            htPickTotal["TicketCodeTic"] = dal.Create_WareHouseOrderTicket_TicketCode_CustomerCode(_CustomerCode);
            // ConvertTicketCode links this header back to the carry ticket's SysTicketCode; the
            // state-update method finds this header through that column to void it.
            htPickTotal["ConvertTicketCode"] = ht["SysTicketCode"];
            // Returns the new TicketCode on a successful insert, otherwise an empty string, which
            // the caller treats as failure.
            if (CDAL.CommonInsert("WareHouseOrderTicket", htPickTotal) > 0)
            {
                return htPickTotal["TicketCode"].ToString();
            }
            return "";
            #endregion
        }

        /// <summary>
        /// 往WareHouseOrderTicketDetail体插入记录
        /// </summary>
        /// <param name="sqlList">批量语句列表</param>
        /// <param name="htPickDetail">取货详情1体</param>
        /// <param name="TicketCode">取货总单单号（WareHouseOrderTicket变量TicketCode保存的值）</param>
        /// <param name="DetailID">取货详情1体的自增ID</param>
        private void PickToOrderDetail(List<string> sqlList, Hashtable htPickDetail, string TicketCode, int DetailID)
        {
            #region 往订单（真实）体插入记录
            // Builds one WareHouseOrderTicketDetail row from the pick detail, linked to the
            // warehouse header by TicketCode and to the carry detail by InDetailID. Only the
            // insert SQL is produced and appended to the caller's list; the caller runs it.
            Hashtable htDetail2 = new Hashtable();
            htDetail2["InDetailID"] = DetailID;
            htDetail2["TicketCode"] = TicketCode;
            htDetail2["GoodsCode"] = htPickDetail["GoodsCode"];
            htDetail2["GoodsName"] = htPickDetail["GoodsName"];
            htDetail2["CagegoryID"] = htPickDetail["CagegoryID"];
            htDetail2["CategoryName"] = htPickDetail["CategoryName"];
            htDetail2["ParentCagegoryID"] = htPickDetail["ParentCagegoryID"];
            htDetail2["ParentCagegoryName"] = htPickDetail["ParentCagegoryName"];
            htDetail2["SpecificationID"] = htPickDetail["SpecificationID"];
            htDetail2["DictContent"] = htPickDetail["DictContent"];
            htDetail2["Quantity"] = htPickDetail["Quantity"];
            htDetail2["SalePrice"] = htPickDetail["SalePrice"];
            htDetail2["DiscountPrice"] = htPickDetail["DiscountPrice"];
            htDetail2["SaleAmount"] = htPickDetail["SaleAmount"];
            htDetail2["DiscountAmount"] = htPickDetail["DiscountAmount"];
            sqlList.Add(CDAL.CommonInsert_ReturnSql("WareHouseOrderTicketDetail", htDetail2));
            #endregion
        }
        /// <summary>
        /// 获取存货表的可供取货货物列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="OrderJson"></param>
        /// <returns></returns>
        public string Get_ClientStockGoodsList(string username, string password, string OrderJson)
        {
            // Lists the client's stock lots that can still be picked up, each with a picture URL.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                CommonModel.PutOrderInfoJson jsonOrder = Tools.JsonToModel2Single<CommonModel.PutOrderInfoJson>(OrderJson);
                List<MoreQueryCondition> lstQuery = new List<MoreQueryCondition>();
                // The conditions keep only rows with Inventory greater than 0 for this customer
                // and client, ordered by ID ascending, and return just the eight listed columns.
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "Inventory", ColumnWhereType = MoreQueryEnum.whereGreaterThan.ToString(), Value = "0" });
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "CustomerCode", Value = _CustomerCode });
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "ClientNo", Value = jsonOrder.ClientNo });
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "ID", Type = MoreQueryEnum.order.ToString(), Value = MoreQueryEnum.asc.ToString() });
                string[] cols = new string[] { "ID", "GoodsCode", "GoodsName", "CategoryName", "DictContent", "LotNumber", "Inventory", "SalePrice" };
                DataTable dt = CDAL.CommonSingleTableList("ClientAccountInventoryView", lstQuery, cols);
                if (dt.Rows.Count > 0)
                {
                    // The ImgUrl column is added only when rows exist. Each row then does its own
                    // lookup of the picture URL by customer and goods code.
                    dt.Columns.Add("ImgUrl", typeof(string));
                    Hashtable htPic = new Hashtable();
                    htPic["CustomerCode"] = _CustomerCode;
                    foreach (DataRow dr in dt.Rows)
                    {
                        htPic["GoodsCode"] = dr["GoodsCode"];
                        dr["ImgUrl"] = CDAL.CommonSingleTableSingleColums("GoodsPictureInfSingleView_yas", "PictureUrl", htPic); ;
                    }
                }
                // The table, empty or not, is passed to A_ReturnModelInfoWhenDataTable to fill
                // ret.
                A_ReturnModelInfoWhenDataTable(dt, ret);
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                // Unlike the insert methods, query methods put the exception message itself into
                // msg.
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        /// <summary>
        /// 客户端查询存货或取货订单列表
        /// </summary>
        /// <param name="username">账号</param>
        /// <param name="password">口令</param>
        /// <param name="InOrOut">存货：RU ,提货，QH</param>
        /// <param name="ClinetNo">用户号码</param>
        /// <param name="SkipSize"></param>
        /// <param name="PageSize"></param>
        /// <returns></returns>
        public string Get_ClientStockOrderList(string username, string password, string InOrOut, string ClinetNo, string SkipSize, string PageSize)
        {
            // Returns a page of the client's stock-in or pick-up order headers with the listed
            // columns.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                List<MoreQueryCondition> lstQuery = new List<MoreQueryCondition>();
                string TableName = "ClientAccountStockTicket";
                // Only the exact value QH selects the carry table; RU or any other value reads the
                // stock table.
                if (InOrOut == "QH") TableName = "ClientAccountCarryTicket";
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "CustomerCode", Value = _CustomerCode });
                lstQuery.Add(new MoreQueryCondition() { ColumnName = "ClientNo", Value = ClinetNo });
                lstQuery.Add(new MoreQueryCondition() { Type = MoreQueryEnum.order.ToString(), ColumnName = "AddDate", Value = MoreQueryEnum.asc.ToString() });
                // SkipSize and PageSize are passed through unchanged as strings to the paging
                // conditions, applied after ordering by AddDate ascending.
                lstQuery.Add(new MoreQueryCondition() { Type = MoreQueryEnum.Page.ToString(), ColumnWhereType = MoreQueryEnum.SkipSize.ToString(), Value = SkipSize });
                lstQuery.Add(new MoreQueryCondition() { Type = MoreQueryEnum.Page.ToString(), ColumnWhereType = MoreQueryEnum.PageSize.ToString(), Value = PageSize });
                string[] cols = new string[] {"ID", "AddDate", "SysTicketCode", "TicTicketCode", "ClientNo", "ClientName", "ClientArea", "AccountNo", "TicketType", "TotalQty", "TotalSaleAmount", "TotalServiceCharge", "TotalTrueServiceCharge", "TotalDiscountAmount", "TotalMoney", "TicState", "Note", "Auditor1", "Auditor1Time", "Auditor1Result", "Auditor1Note" };
                DataTable dt = CDAL.CommonSingleTableList(TableName, lstQuery, cols);
                A_ReturnModelInfoWhenDataTable(dt, ret);
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 作废订单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="OrderJson">订单号、存取类型（QH为取货）及操作者账号</param>
        /// <returns></returns>
        public string Post_ClientStockGoodsList_StateUpdate(string username, string password, string OrderJson)
        {
            // Sets the TicState of one ticket named in OrderJson. For pick-ups, it also voids the
            // linked warehouse header.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                CommonModel.PutOrderStateUpdateJson jsonOrder = Tools.JsonToModel2Single<CommonModel.PutOrderStateUpdateJson>(OrderJson);
                Hashtable htWhere = new Hashtable();
                htWhere.Add("CustomerCode", _CustomerCode);
                htWhere.Add("SysTicketCode", jsonOrder.SysTicketCode);
                // Because of this condition, only unprocessed tickets change. An already processed
                // or voided ticket, or an unknown code, updates 0 rows and returns fail.
                htWhere.Add("TicState", "未处理");

                Hashtable upHt = new Hashtable();
                // The state from the JSON is written as given, so this update is not limited to
                // voiding; ModName and ModTime record who changed it and when.
                upHt["TicState"] = jsonOrder.TicketState;
                upHt["ModName"] = jsonOrder.OpUserID;
                upHt["ModTime"] = DateTime.Now;

                string tableName = "ClientAccountStockTicket";
                if (jsonOrder.InOrOut == "QH") tableName = "ClientAccountCarryTicket";
                if (CDAL.CommonUpdate(tableName, upHt, htWhere) > 0)
                {
                    ret.isok = "ok";
                    //取货时还需要把仓库的取货主单作废
                    if (jsonOrder.InOrOut == "QH")
                    {
                        Hashtable htWhere2 = new Hashtable();
                        htWhere2["CustomerCode"] = _CustomerCode;
                        htWhere2["ConvertTicketCode"] = htWhere["SysTicketCode"];

                        // A fresh hashtable is needed because the warehouse table uses a State
                        // column instead of TicState.
                        upHt = new Hashtable();
                        upHt["State"] = "已作废";
                        upHt["ModName"] = jsonOrder.OpUserID;
                        upHt["ModTime"] = DateTime.Now;
                        CDAL.CommonUpdate("WareHouseOrderTicket", upHt, htWhere2);
                    }
                }
                else
                {
                    ret.isok = "fail";
                    ret.msg = "作废失败";
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        public string Post_ClientStockByTicketCode(string username, string password, string SysTicketCode, string ClientNo, string OrderType)
        {
            // Returns one ticket's header and its detail rows as a two-table JSON DataSet.
            // OrderType QH selects the pick-up tables; any other value selects the stock tables.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                Hashtable htWhere = new Hashtable();
                htWhere.Add("CustomerCode", _CustomerCode);
                htWhere.Add("SysTicketCode", SysTicketCode);
                htWhere.Add("ClientNo", ClientNo);

                Hashtable htWhere2 = new Hashtable();
                // Details are filtered only by SysTicketCode, while the header query also checks
                // customer and client. A mismatched client therefore gets no header and never
                // reaches the detail query.
                htWhere2.Add("SysTicketCode", SysTicketCode);

                string TableName = "ClientAccountStockTicket";
                string DetailTable = "ClientAccountStockTicketDetail";
                if (OrderType == "QH")
                {
                    TableName = "ClientAccountCarryTicket";
                    DetailTable = "ClientAccountCarryTicketDetail";
                }
                string[] strArr = new string[] {"AccountNo", "AddDate", "AddName", "ClientArea", "ClientName", "ClientNo", "Note", "SysTicketCode", "TicState", "TicTicketCode", "TicketType", "TotalDiscountAmount", "TotalMoney", "TotalQty", "TotalSaleAmount" };
                DataTable dtzong = CDAL.CommonSingleTableList(TableName, htWhere, strArr);
                if (dtzong == null || dtzong.Rows.Count == 0)
                {
                    // A missing header returns fail with no message, and no detail query is run.
                    ret.isok = "fail";
                }
                else
                {
                    string[] strArr2 = new string[] {"CagegoryID", "CategoryName", "DictContent", "DiscountAmount", "DiscountPrice", "GoodsCode", "GoodsName", "LotNumber", "ParentCagegoryID", "ParentCagegoryName", "Quantity", "SaleAmount", "SalePrice" };
                    DataTable dtxi = CDAL.CommonSingleTableList(DetailTable, htWhere2, strArr2);

                    dtzong.TableName = "Total";
                    dtxi.TableName = "Detail";
                    DataSet ds = new DataSet();
                    // Copies are added because a DataTable can belong to only one DataSet at a
                    // time, and the copies have no owning DataSet.
                    ds.Tables.Add(dtzong.Copy());
                    ds.Tables.Add(dtxi.Copy());
                    ret.isok = "ok";
                    // The result holds the serialized DataSet, whose tables are named Total and
                    // Detail for the caller to read.
                    ret.result = Tools.DataSetToJson(ds);
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
    }
}
