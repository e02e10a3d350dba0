/*
 * Implements web-service methods on the partial MysqlBLL class for warehouse order, delivery and
 * sales-return tickets, each returning a ReturnModel serialized to JSON. Every method first checks
 * the interface credentials, then reads or writes through CDAL or DAL, and puts any exception
 * message into msg with isok "fail". Queries filter tables by a Hashtable of column-to-value
 * pairs, most of them scoped by the shared _CustomerCode. A return ticket is created by
 * Post_XS_InsertReturnGoods, keyed by its TicketCodeTic, and that same key is used to list, show
 * and void it. The ticket-detail method combines order or delivery data with return rows and
 * payments to work out paid and unpaid amounts.
 */
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.CommonModel;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 单据详细信息
        /// </summary>
        public string Get_WareHouseOrderTicketDetailByTicketCode(string username, string password, string QueryJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                // The credential check runs before QueryJson is parsed, so a rejected caller gets
                // the fail result without any query being run.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                QueryOrderDetailModel Query = Tools.JsonToModel2Single<QueryOrderDetailModel>(QueryJson);
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();
                DataTable dtdetail = new DataTable();
                DataTable returngoodslist = new DataTable();//退货详单
                // hs is a column-to-value filter that is reused for several queries and cleared
                // between them.
                Hashtable hs = new Hashtable();
                hs["CustomerCode"] = _CustomerCode;
                // A code containing "PS" is matched against the TicketCode column of
                // WarehouseOutTicket, and any other code against its OrderTicket column. For
                // example, "PS001" gives hs["TicketCode"]="PS001", while "XS001" gives
                // hs["OrderTicket"]="XS001".
                if (Query.TicketCode.IndexOf("PS") >= 0)
                {
                    hs["TicketCode"] = Query.TicketCode;
                }
                else
                {
                    hs["OrderTicket"] = Query.TicketCode;
                }
                // The aliases map the delivery table's columns onto the names used by the
                // order-table query below, so both branches yield a dt with identical column names
                // for the reads at the model-building step; columns the delivery table lacks are
                // filled with constant expressions.
                string[] str = { "OrderTicketTime as AddDate", "OrderTicket as TicketCode", "TicketCode as PsTicketCode", "ClientNo", "ClientName", "Address", "OrderAcount as AddName", "TotalQty", "TotalDiscountAmount", "TotalTrueServiceCharge", "TotalMoney",
                               "ISNULL(IsPay,'未支付') as PayState", "ClientArea","ISNULL(IsDisepatch,'已处理') as State","BalanceOffsetMoney","DeductionVolumeMoney","'货到付款' as PayIsFinish","'' as ExpirationTime","TicketType","Note"};

                dt = CDAL.CommonSingleTableList("WarehouseOutTicket", hs, str);
                // No matching delivery row means the lookup falls back to WareHouseOrderTicket by
                // TicketCode, where PsTicketCode is a single space.
                if (dt == null || dt.Rows.Count == 0)
                {

                    hs.Clear();
                    hs["CustomerCode"] = _CustomerCode;
                    hs["TicketCode"] = Query.TicketCode;
                    string[] str1 = { "AddDate", "TicketCode", "' ' as PsTicketCode", "ClientNo", "ClientName", "Address", "AddName", "TotalQty", "TotalDiscountAmount", "TotalTrueServiceCharge", "TotalMoney",
                               "ISNULL(PayState,'未支付') as PayState", "ClientArea","State","BalanceOffsetMoney","DeductionVolumeMoney","PayIsFinish","ExpirationTime","TicketType","Note"};
                    dt = new DataTable();
                    dt = CDAL.CommonSingleTableList("WareHouseOrderTicket", hs, str1);
                    // The first order row is passed to VoidOrder before the order details are
                    // read.
                    VoidOrder(dt.Rows[0]);
                    string[] str2 = { "ParentCagegoryID", "ParentCagegoryName", "CagegoryID", "CategoryName", "GoodsName", "DictContent", "DiscountPrice", "Quantity" };
                    hs.Clear();
                    hs["TicketCode"] = Query.TicketCode;
                    // Order details are filtered by TicketCode alone. In this branch
                    // returngoodslist stays empty, so the return loop adds nothing and YthMoney
                    // and DthMoney remain 0.
                    dtdetail = CDAL.CommonSingleTableList("WareHouseOrderTicketDetail", hs, str2);
                }
                else
                {
                    string[] str2 = { "ParentCagegoryID", "ParentCagegoryName", "CagegoryID", "CategoryName", "GoodsName", "DictContent", "DiscountPrice", "Quantity" };
                    hs.Clear();
                    // Details and returns are keyed by the delivery code in the PsTicketCode
                    // column rather than Query.TicketCode, because the query may have carried an
                    // order code instead.
                    hs["TicketCode"] = dt.Rows[0]["PsTicketCode"].ToString();
                    dtdetail = CDAL.CommonSingleTableList("WarehouseOutTicketDetail", hs, str2);
                    returngoodslist = DAL.GetReturnGoodsList(hs["TicketCode"].ToString(), _CustomerCode);
                }

                WareHouseOrderDetailRerutnModel model = new WareHouseOrderDetailRerutnModel();
                // Only the first header row is read; the model's header fields come from it.
                DataRow dr = dt.Rows[0];
                model.AddDate = dr["AddDate"].ToString();
                model.State = DataHelper.ToStringNew(dr["State"]);
                model.TicketCode = DataHelper.ToStringNew(dr["TicketCode"]);
                model.PsTicketCode = DataHelper.ToStringNew(dr["PsTicketCode"]);
                model.ClientNo = DataHelper.ToStringNew(dr["ClientNo"]);
                model.ClientName = DataHelper.ToStringNew(dr["ClientName"]);
                model.ClientArea = DataHelper.ToStringNew(dr["ClientArea"]);
                model.Address = DataHelper.ToStringNew(dr["Address"]);
                model.TicketType = DataHelper.ToStringNew(dr["TicketType"]);
                model.TotalQty = DataHelper.ToDecimal(dr["TotalQty"], 2);
                model.TotalTrueServiceCharge = DataHelper.ToDecimal(dr["TotalTrueServiceCharge"], 2);
                model.TotalDiscountAmount = DataHelper.ToDecimal(dr["TotalDiscountAmount"], 2);
                model.TotalMoney = DataHelper.ToDecimal(dr["TotalMoney"], 2);
                model.AddName = DataHelper.ToStringNew(dr["AddName"]);
                model.Note = DataHelper.ToStringNew(dr["Note"]);
                model.PayState = DataHelper.ToStringNew(dr["PayState"]);
                // BalanceOffsetMoney and DeductionVolumeMoney are stored as YedkMoney and
                // ZkjMoney; both are subtracted when TotalMoney is recomputed further down.
                model.YedkMoney = DataHelper.ToDecimal(dr["BalanceOffsetMoney"], 2);
                model.ZkjMoney = DataHelper.ToDecimal(dr["DeductionVolumeMoney"], 2);
                model.PayIsFinish = DataHelper.ToStringNew(dr["PayIsFinish"]);
                model.ExpirationTime = DataHelper.ToStringNew(dr["ExpirationTime"]);
                List<GoodsDetail> ordergoods = new List<GoodsDetail>();
                // Each detail row becomes one GoodsDetail with no merging, unlike the return rows
                // below.
                foreach (DataRow row in dtdetail.Rows)
                {
                    GoodsDetail good = new GoodsDetail();
                    good.ParentCagegoryID = DataHelper.ToStringNew(row["ParentCagegoryID"]);
                    good.ParentCagegoryName = DataHelper.ToStringNew(row["ParentCagegoryName"]);
                    good.CagegoryID = DataHelper.ToStringNew(row["CagegoryID"]);
                    good.CategoryName = DataHelper.ToStringNew(row["CategoryName"]);
                    good.GoodsName = DataHelper.ToStringNew(row["GoodsName"]);
                    good.DictContent = DataHelper.ToStringNew(row["DictContent"]);
                    good.DiscountPrice = DataHelper.ToDecimal(row["DiscountPrice"], 2);
                    good.Quantity = DataHelper.ToDecimal(row["Quantity"], 2);
                    ordergoods.Add(good);
                }
                model.OrderGoods = ordergoods;

                List<GoodsDetail> rturngoods = new List<GoodsDetail>();
                decimal YthMoney = 0; decimal DthMoney = 0;
                foreach (DataRow row in returngoodslist.Rows)
                {
                    // Return rows with the same GoodsName, DictContent and DiscountPrice are
                    // merged into one entry whose Quantity is summed. For example, two rows of the
                    // same goods with quantities 1 and 2 give one entry with quantity 3. The
                    // category fields come from the first of those rows.
                    GoodsDetail good = rturngoods.FirstOrDefault(x => x.GoodsName == DataHelper.ToStringNew(row["GoodsName"]) && x.DictContent == DataHelper.ToStringNew(row["DictContent"]) && x.DiscountPrice == DataHelper.ToDecimal(row["DiscountPrice"], 2));
                    if (good == null)
                    {
                        GoodsDetail goodss = new GoodsDetail();
                        goodss.ParentCagegoryID = DataHelper.ToStringNew(row["ParentCagegoryID"]);
                        goodss.ParentCagegoryName = DataHelper.ToStringNew(row["ParentCagegoryName"]);
                        goodss.CagegoryID = DataHelper.ToStringNew(row["CagegoryID"]);
                        goodss.CategoryName = DataHelper.ToStringNew(row["CategoryName"]);
                        goodss.GoodsName = DataHelper.ToStringNew(row["GoodsName"]);
                        goodss.DictContent = DataHelper.ToStringNew(row["DictContent"]);
                        goodss.DiscountPrice = DataHelper.ToDecimal(row["DiscountPrice"], 2);
                        goodss.Quantity = DataHelper.ToDecimal(row["Quantity"], 2);
                        rturngoods.Add(goodss);
                    }
                    else
                    {
                        good.Quantity += DataHelper.ToDecimal(row["Quantity"], 2);
                    }
                    // DthMoney sums price times quantity over every return row, while YthMoney
                    // sums it only over rows whose IsReturn is "是". Example: row A with price 5,
                    // qty 2 and IsReturn "是", and row B with price 3, qty 1 and another flag, give
                    // DthMoney 13 and YthMoney 10.
                    DthMoney += DataHelper.ToDecimal(row["DiscountPrice"], 2) * DataHelper.ToDecimal(row["Quantity"], 2);
                    if (row["IsReturn"].ToString() == "是")
                    {
                        YthMoney += DataHelper.ToDecimal(row["DiscountPrice"], 2) * DataHelper.ToDecimal(row["Quantity"], 2);
                    }
                }
                model.RturnGoods = rturngoods;
                model.YthMoney = YthMoney;
                model.DthMoney = DthMoney;

                //处理已收未收款
                Hashtable hss = new Hashtable();
                hss["CustomerCode"] = _CustomerCode;
                // The payment lookup reuses the same "PS" rule to choose the column to match
                // against DeliverTicketCodeTotalFee.
                if (Query.TicketCode.IndexOf("PS") >= 0)
                {
                    hss["TicketCode"] = Query.TicketCode;
                }
                else
                {
                    hss["OrderTicket"] = Query.TicketCode;
                }
                string totalmoney1 = CDAL.CommonSingleTableSingleColums("DeliverTicketCodeTotalFee", "TotalTrueMoney", hss);
                // An empty string from the single-column lookup is treated as 0 paid.
                decimal YzfMoney = totalmoney1 == "" ? 0 : DataHelper.ToDecimal(totalmoney1, 2);

                // TotalMoney is overwritten with TotalDiscountAmount - TotalTrueServiceCharge -
                // YedkMoney - ZkjMoney, replacing the stored value. Example: 100 - 5 - 10 - 0 =
                // 85.
                model.TotalMoney = model.TotalDiscountAmount - model.TotalTrueServiceCharge - model.YedkMoney - model.ZkjMoney;//单据金额变为应付总金额
                // Continuing the example with YzfMoney 50, DthMoney 13 and YthMoney 10, WzfMoney
                // is 85 - 50 - 13 + 10 = 32. The net effect is that only return rows not flagged
                // "是" reduce the unpaid amount.
                decimal WzfMoney = model.TotalMoney - YzfMoney - model.DthMoney + model.YthMoney;//未支付金额 
                model.YzfMoney = YzfMoney;
                model.WzfMoney = WzfMoney;
                // result.result carries the model already serialized as a JSON string, and the
                // whole ReturnModel is then serialized again around it.
                result.result = Tools.ModelToJson(model);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception e)
            {
                result.msg = e.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }
        
        #region 新销售通业务

        /// <summary>
        /// 处理超过采购周期未下单的商家解绑销售负责人
        /// </summary>
        public string HandClientUserLastOrderThanPurchasingCycle(string username, string password)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                int successcount = 0; int failcount = 0;
                // The rows supply ID, AddDate, CustomerCode, ClientNo, ClientName,
                // ResponsiblePersonName and Days, as read below.
                DataTable dt = DAL.GetNeedUnboundClientInfo(_CustomerCode);
                List<string> sqllist = new List<string>();
                Hashtable hh = new Hashtable();
                // A single UB code, with a "UB"+yyyyMMdd prefix, is generated once per run and
                // shared by every unbound record written in this call.
                string ticketcode = CDAL.CommonGetSystemMaxCode("ClientUnboundRecord", "UBTicketCode", "UB" + DateTime.Now.ToString("yyyyMMdd"), 2, null, false);
                foreach (DataRow row in dt.Rows)
                {
                    // Each client adds two statements: an update that clears its responsible
                    // person, and an insert into ClientUnboundRecord.
                    sqllist.Add("  update ClientInfo set ResponsiblePersonName=NULL,ResponsiblePersonNo=NULL WHERE ID=" + row["ID"]);
                    hh.Clear();
                    // An empty AddDate is stored as the literal text "从未" in LastPutOrderTime.
                    string AddDate = DataHelper.ToStringNew(row["AddDate"]) == "" ? "从未" : row["AddDate"].ToString();
                    hh["CustomerCode"] = row["CustomerCode"];
                    hh["UBTicketCode"] = ticketcode;
                    hh["ClientNo"] = row["ClientNo"];
                    hh["ClientName"] = row["ClientName"];
                    hh["ResponsiblePersonName"] = row["ResponsiblePersonName"];
                    hh["LastPutOrderTime"] = AddDate;
                    hh["LastPutOrderDay"] = row["Days"];
                    hh["AddTime"] = DateTime.Now;
                    sqllist.Add(CDAL.CommonInsert_ReturnSql("ClientUnboundRecord", hh));
                    // The batch is flushed once it exceeds 100 statements. Because each client
                    // adds two, that happens at 102 statements, or 51 clients. Each batch runs
                    // through CommonTranBathSql, and the whole batch counts as success or as
                    // failure.
                    if (sqllist.Count > 100)
                    {
                        if (CDAL.CommonTranBathSql(sqllist))
                        {
                            successcount += sqllist.Count();
                        }
                        else
                        {
                            failcount += sqllist.Count();
                        }
                        sqllist.Clear();
                    }
                }
                // Any remaining statements below the threshold are flushed the same way.
                if (sqllist.Count > 0)
                {
                    if (CDAL.CommonTranBathSql(sqllist))
                    {
                        successcount += sqllist.Count();
                    }
                    else
                    {
                        failcount += sqllist.Count();
                    }
                }
                result.isok = "ok";
                // Statement counts are halved to report clients, because each client contributed
                // two statements. For example, one successful batch of 102 reports 51.
                result.result = "成功【" + (successcount / 2) + "】；失败【" + (failcount / 2) + "】";
                result.msg = "处理超过采购周期未下单的商家解绑销售负责人";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 查询配送单列表，包含强制退货商品信息
        /// </summary>
        public string Get_PsReturnList(string username, string password, string QueryJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                QueryPsOrderList Query = Tools.JsonToModel2Single<QueryPsOrderList>(QueryJson);
                DataTable dt = DAL.Get_WareHouseOutTicket_List(Query);
                // Rows are grouped on TicketCode, ClientName, TotalQty and OrderTicketTime, and
                // each group's GoodsName values are joined with commas. For example, rows "A" and
                // "B" for the same ticket give one row with GoodsName "A,B".
                var grouped = from p in dt.AsEnumerable()
                              group p by new
                              {
                                  TicketCode = p.Field<string>("TicketCode"),
                                  ClientName = p.Field<string>("ClientName"),
                                  TotalQty = p.Field<decimal>("TotalQty"),
                                  OrderTicketTime = p.Field<DateTime>("OrderTicketTime")
                              } into g
                              select new
                              {
                                  TicketCode = g.Key.TicketCode,
                                  ClientName = g.Key.ClientName,
                                  TotalQty = g.Key.TotalQty,
                                  OrderTicketTime = g.Key.OrderTicketTime,
                                  GoodsName = string.Join(",", g.Select(c => c.Field<string>("GoodsName")).ToArray())
                              };
                // Clone copies the schema without rows. Only the five grouped columns are filled
                // in each new row, and any other column is left DBNull.
                DataTable dtNew = dt.Clone();
                foreach (var row in grouped)
                {
                    DataRow newrow = dtNew.NewRow();
                    newrow["TicketCode"] = row.TicketCode;
                    newrow["ClientName"] = row.ClientName;
                    newrow["TotalQty"] = row.TotalQty;
                    newrow["OrderTicketTime"] = row.OrderTicketTime;
                    newrow["GoodsName"] = row.GoodsName;
                    dtNew.Rows.Add(newrow);
                }
                // result is filled from dtNew by the shared A_ReturnModelInfoWhenDataTable helper
                // rather than set here.
                A_ReturnModelInfoWhenDataTable(dtNew, result);
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 查询某个配送单可退货商品信息
        /// </summary>
        public string Get_CanReurntGoodsInfo(string username, string password, string psTicketCode)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                // psTicketCode is passed to the DAL query as received.
                DataTable dt = DAL.Get_CanRerutnGoodsInfo(psTicketCode);
                A_ReturnModelInfoWhenDataTable(dt, result);
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 确认销售退货
        /// </summary>
        public string Post_XS_InsertReturnGoods(string username, string password, string TotalJson, string DetailJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                // TotalJson holds one header object, and DetailJson a list of lines carrying ID,
                // ReturnQuantity and ReturnNote.
                XsReturnGoodsModel_Total total = Tools.JsonToModel2Single<XsReturnGoodsModel_Total>(TotalJson);
                List<XsReturnGoodsModel_Detail> item_detail = Tools.JsonToModel2<XsReturnGoodsModel_Detail>(DetailJson);
                // An empty detail list returns a fail result before anything is written.
                if (item_detail.Count == 0) { return Tools.MD_fail_Return(result, "未录入任何退货数据", ""); }
                Hashtable hs = new Hashtable();
                hs["CustomerCode"] = _CustomerCode;
                hs["TicketCode"] = total.PsTicketCode;
                string[] str = { "ClientNo", "ClientName", "ClientArea", "AddDate" };
                // The delivery ticket's header supplies the client fields and AddDate that are
                // copied into the return header; only its first row is used.
                DataTable dt = CDAL.CommonSingleTableList("WarehouseOutTicket", hs, str);

                string[] str2 = { "ID", "GoodsCode", "GoodsName", "CagegoryID", "CategoryName", "ParentCagegoryID", "ParentCagegoryName", "SpecificationID", "DictContent", "Quantity", "SalePrice", "DiscountPrice" };
                Hashtable hs2 = new Hashtable();
                hs2["TicketCode"] = total.PsTicketCode;
                // Every detail line of the delivery is loaded. Each one is matched to a submitted
                // line by ID, so submitted IDs that are not on this delivery are ignored.
                DataTable dt2 = CDAL.CommonSingleTableList("WarehouseOutTicketDetail", hs2, str2);

                //开始插入数据
                DateTime AddDate = DateTime.Now;
                string TodayTime = "RT" + AddDate.ToString("yyyyMMdd");
                // Two codes share the "RT"+yyyyMMdd prefix. TicketCodeTic is generated without a
                // filter, while TicketCode is generated per CustomerCode through hh. TicketCodeTic
                // later keys the totals update, voiding and the detail lookup.
                string TicketCodeTic = CDAL.CommonGetSystemMaxCode("WareHouseReturnTicket", "TicketCodeTic", TodayTime, 5, null, false);
                Hashtable hh = new Hashtable();
                hh["CustomerCode"] = _CustomerCode;
                string TicketCode = CDAL.CommonGetSystemMaxCode("WareHouseReturnTicket", "TicketCode", TodayTime, 3, hh, false);
                Hashtable ha = new Hashtable();
                ha["CustomerCode"] = _CustomerCode;
                ha["AddDate"] = AddDate;
                ha["ConvertAddDate"] = AddDate.Date;
                ha["TicketCodeTic"] = TicketCodeTic;
                ha["TicketCode"] = TicketCode;
                ha["ClientNo"] = dt.Rows[0]["ClientNo"];
                ha["ClientName"] = dt.Rows[0]["ClientName"];
                ha["ClientArea"] = dt.Rows[0]["ClientArea"];
                ha["UserName"] = total.XsUserID;
                ha["TrueName"] = total.XSUserName;
                ha["TicketType"] = "配送退货";
                ha["ConvrTicket"] = total.PsTicketCode;
                ha["ConvrTicketTime"] = dt.Rows[0]["AddDate"];
                // The totals start at 0 and are set by the final update in the detail batch.
                ha["TotalQty"] = 0;
                ha["TotalSaleAmount"] = 0;
                ha["TotalDiscountAmount"] = 0;
                ha["Note"] = total.Note;
                ha["RecordTime"] = AddDate;
                ha["SourceType"] = "手机";

                // The header is inserted on its own first. The detail inserts and the totals
                // update then run together in one CommonTranBathSql batch.
                if (CDAL.CommonInsert("WareHouseReturnTicket", ha) > 0)
                {
                    List<string> sqllist = new List<string>();
                    decimal totalqty = 0; decimal TotalSaleAmount = 0;
                    Hashtable hhd = new Hashtable();

                    foreach (DataRow item in dt2.Rows)
                    {
                        hhd.Clear();
                        // A delivery line with no submitted entry, or with a ReturnQuantity of 0,
                        // is skipped by the continue below.
                        decimal? ReturnQty = item_detail.FirstOrDefault(x => x.ID == DataHelper.ToInt(item["ID"]))?.ReturnQuantity;
                        decimal ReturnQuantity = ReturnQty == null ? 0 : DataHelper.ToDecimal(ReturnQty);
                        string ReturnNote = item_detail.FirstOrDefault(x => x.ID == DataHelper.ToInt(item["ID"]))?.ReturnNote;
                        if (ReturnQuantity == 0) { continue; }
                        // Line money is ReturnQuantity times DiscountPrice, and it is written to
                        // both SaleAmount and DiscountAmount. For example, 2 × 7.5 = 15.
                        decimal RowTotalMoney = ReturnQuantity * DataHelper.ToDecimal(item["DiscountPrice"]);
                        hhd["TicketCodeTic"] = TicketCodeTic;
                        hhd["TicketCode"] = TicketCode;
                        hhd["OutDetailID"] = item["ID"];
                        hhd["GoodsCode"] = item["GoodsCode"];
                        hhd["GoodsName"] = item["GoodsName"];
                        hhd["CagegoryID"] = item["CagegoryID"];
                        hhd["CategoryName"] = item["CategoryName"];
                        hhd["ParentCagegoryID"] = item["ParentCagegoryID"];
                        hhd["ParentCagegoryName"] = item["ParentCagegoryName"];
                        hhd["SpecificationID"] = item["SpecificationID"];
                        hhd["DictContent"] = item["DictContent"];
                        // Quantity keeps the originally delivered quantity, while ReturnQuantity
                        // holds the amount being returned.
                        hhd["Quantity"] = item["Quantity"];
                        hhd["ReturnQuantity"] = ReturnQuantity;
                        hhd["SaletPrice"] = item["SalePrice"];
                        hhd["DiscountPrice"] = item["DiscountPrice"];
                        hhd["SaleAmount"] = RowTotalMoney;
                        hhd["DiscountAmount"] = RowTotalMoney;
                        hhd["PsConUserName"] = total.XsUserID;
                        hhd["PsConTrueName"] = total.XSUserName;
                        hhd["ReturnNote"] = ReturnNote;
                        sqllist.Add(CDAL.CommonInsert_ReturnSql("WareHouseReturnTicketDetail", hhd));
                        totalqty += ReturnQuantity;
                        TotalSaleAmount += RowTotalMoney;
                    }
                    // The totals are written by TicketCodeTic, with TotalSaleAmount used for both
                    // amount columns. If every line is skipped, the batch holds only this update,
                    // and the totals stay 0.
                    sqllist.Add(string.Format("update WareHouseReturnTicket set TotalQty={0},TotalSaleAmount={1},TotalDiscountAmount={2} where TicketCodeTic='{3}'", totalqty, TotalSaleAmount, TotalSaleAmount, TicketCodeTic));
                    if (CDAL.CommonTranBathSql(sqllist))
                    {
                        result.isok = "ok";
                        result.msg = "保存成功";
                    }
                    else
                    {
                        result.isok = "fail";
                        result.msg = "保存详单失败";
                    }
                }
                else
                {
                    result.isok = "fail";
                    result.msg = "总单插入失败";
                }
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 销售退货作废
        /// </summary>
        public string Post_XS_ReturnGoodsTovoid(string username, string password, string TotalJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                XsReturnGoodsModel_Total total = Tools.JsonToModel2Single<XsReturnGoodsModel_Total>(TotalJson);
                // Voiding matches on CustomerCode and on TicketCodeTic equal to RtTicketCode. Of
                // the total model, only RtTicketCode, XsUserID and XSUserName are read.
                Hashtable where = new Hashtable();
                where["CustomerCode"] = _CustomerCode;
                where["TicketCodeTic"] = total.RtTicketCode;
                Hashtable hs = new Hashtable();
                // Voiding marks the header through TicketStare and records who voided it and when.
                // The row is kept, and its detail rows are not touched.
                hs["TicketStare"] = "作废";
                hs["ToVoidUserName"] = total.XsUserID;
                hs["ToVoidTrueName"] = total.XSUserName;
                hs["ToVoidTiem"] = DateTime.Now;
                // Success requires the update to affect at least one row, so an unknown code or a
                // code from another customer reports failure.
                if (CDAL.CommonUpdate("WareHouseReturnTicket", hs, where) > 0)
                {
                    result.isok = "ok";
                    result.msg = "作废成功";
                }
                else
                {
                    result.isok = "fail";
                    result.msg = "作废失败";
                }
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 销售退货单查询（未记账）
        /// </summary>
        public string Get_ReturnGoodsTicketList(string username, string password, string QueryJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                QueryReturnGoodsList Query = Tools.JsonToModel2Single<QueryReturnGoodsList>(QueryJson);
                DataTable dt = DAL.Get_ReturnGoodsList(Query);
                decimal totalrow = 0;
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The TotalQty values of all returned tickets are summed into the message
                    // text. For example, tickets with 3 and 4 give a total of 7.
                    totalrow = dt.AsEnumerable().Sum(s => s.Field<decimal>("TotalQty"));
                    result.isok = "ok";
                    result.msg = $"总退货件数：{totalrow}";
                    result.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }
                else
                {
                    // An empty or null table is reported as fail rather than as an empty ok list.
                    result.isok = "fail";
                    result.msg = "未查询到相关数据";
                }
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 销售退货单详细
        /// </summary>
        public string Get_ReturnGoodsTicketDetail(string username, string password, string TicketCode)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                Hashtable hs = new Hashtable();
                hs["CustomerCode"] = _CustomerCode;
                // The TicketCode argument is matched against the TicketCodeTic column, which is
                // the key assigned when the return was inserted.
                hs["TicketCodeTic"] = TicketCode;
                DataTable dt = CDAL.CommonSingleTableList("WareHouseReturnTicket", hs, null);
                DataTable dtimg = CDAL.CommonSingleTableList("WareHouseReturnTicketDetailPic", hs, new string[] { "DetailID", "UserType", "GoodsType", "PicUrl" });
                // CustomerCode is removed before the detail query because the detail rows written
                // in Post_XS_InsertReturnGoods carry TicketCodeTic but no CustomerCode column.
                hs.Remove("CustomerCode");
                DataTable dtdetail = CDAL.CommonSingleTableList("WareHouseReturnTicketDetail", hs, null);
                DataSet ds = new DataSet();
                // The table names Total, Detail and PicUrl label the three tables inside the
                // DataSet passed to DataSetToJson.
                dt.TableName = "Total";
                dtdetail.TableName = "Detail";
                dtimg.TableName = "PicUrl";
                // A DataTable can belong to only one DataSet, so adding copies avoids failing when
                // a table returned by CDAL already belongs to one.
                ds.Tables.Add(dt.Copy());
                ds.Tables.Add(dtdetail.Copy());
                ds.Tables.Add(dtimg.Copy());
                result.isok = "ok";
                result.result = Tools.DataSetToJson(ds);
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }  

        #endregion
    }
}
