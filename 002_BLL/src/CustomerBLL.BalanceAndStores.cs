/*
 * Serves the online shop: viewing and editing pick-up tickets, account balance and money-flow
 * history, coupon lookup and revocation, and store and sub-account upkeep for merchants. Each
 * public method first checks the interface username and password with CheckInterfaceUserPassword.
 * It then reads or writes tables through CDAL or DAL and returns a ReturnModel serialized to JSON,
 * with isok set to "ok" or "fail". Queries are scoped by the instance field _CustomerCode, so that
 * field must hold the right customer before these methods run; GetClientCapitalTotalMoneyNew is
 * the only method here that sets it itself. Exceptions are caught in each method and turned into a
 * "fail" reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using MySqlDAL;
using CommonModel = MySqlDAL.CommonModel;
using CustomerModel = MySqlDAL.CustomerModel;
using System.Web;
using Newtonsoft.Json.Linq;


namespace BLL
{
    public partial class CustomerBLL
    {
        #region 在线商城专用接口（老接口）

        /// <summary>
        /// Returns the goods lines of one pick-up ticket and how much of each could be picked. In
        /// each row, Inventory becomes the ticket quantity plus the client's free stock from
        /// ClientAccountInventoryView, while the added value column keeps the ticket quantity. For
        /// example, ticket quantity 4 and free stock 10 give Inventory 14 and value 4. Each row
        /// also gets the goods picture URL.
        /// </summary>
        public string Get_ClientPickOutUpdateInfo(string username, string password, string SysTicketCode, string ClientNo)
        {
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable ht = new Hashtable();
                ht["SysTicketCode"] = SysTicketCode;
                // The aliases give the rows the ID and Inventory column names that the loop below
                // and the reply rely on.
                string[] fas = { "StockDetailID as ID", "GoodsCode", "GoodsName", "CategoryName", "DictContent", "LotNumber", "Quantity as Inventory", "SalePrice" };

                DataTable dt = CDAL.CommonSingleTableList("ClientAccountCarryTicketDetail", ht, fas);

                string Note;

                if (dt.Rows.Count > 0)
                {
                    // The two columns are added only when rows exist; an empty table is passed on
                    // without them.
                    dt.Columns.Add("ImgUrl", typeof(string));
                    dt.Columns.Add("value", typeof(decimal));

                    Hashtable ht2 = new Hashtable();

                    ht2["CustomerCode"] = _CustomerCode;

                    foreach (DataRow dr in dt.Rows)
                    {
                        // value is copied before Inventory is overwritten below, because after
                        // that this column is the only place the original ticket quantity remains.
                        dr["value"] = dr["Inventory"];
                        ht2["GoodsCode"] = dr["GoodsCode"];
                        // ht2 is reused for every row and only GoodsCode changes, so each picture
                        // lookup is limited to the current customer and goods.
                        dr["ImgUrl"] = CDAL.CommonSingleTableSingleColums("GoodsPictureInfSingleView_yas", "PictureUrl", ht2);
                        Hashtable htinven = new Hashtable();
                        htinven["ID"] = dr["ID"];
                        htinven["ClientNo"] = ClientNo;
                        htinven["CustomerCode"] = _CustomerCode;
                        string InvStr = CDAL.CommonSingleTableSingleColums("ClientAccountInventoryView", "Inventory", htinven);
                        // An empty string from the lookup means there is no stock row, and it
                        // counts as zero free stock.
                        decimal Inv = InvStr == "" ? 0 : DataHelper.ToDecimal(InvStr);
                        dr["Inventory"] = DataHelper.ToDecimal(dr["Inventory"]) + Inv;
                    }
                }

                // The ticket Note is read even when the detail table is empty, using the same ht
                // that filters by SysTicketCode.
                Note = CDAL.CommonSingleTableSingleColums("ClientAccountCarryTicket", "Note", ht);
                A_ReturnModelInfoWhenDataTable(dt, rmodel);

                // The Note replaces the message set by A_ReturnModelInfoWhenDataTable, but only
                // when that helper reported "ok".
                if (rmodel.isok == "ok") rmodel.msg = Note;

                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }


        }


        /// <summary>
        /// Applies the client's edited pick quantities to a pick-up ticket that is still "未处理". For
        /// each submitted line, it checks that the line belongs to the ticket and that ticket
        /// quantity plus free stock covers the new number. Lines that pass are updated, or deleted
        /// for zero or negative numbers, in both the carry-ticket detail and the matching warehouse
        /// order detail. The ticket header and warehouse order header are then overwritten with the
        /// recomputed totals, even if some lines failed, and all failures are reported together in
        /// msg.
        /// </summary>
        public string Post_ClientPickOutInfoUpdate(string username, string password, string OrderJson, string GoodsJson)
        {

            ReturnModel rmodel = new ReturnModel();
            // The raw request is kept in this string for the system log on success and for the
            // error log in the catch block.
            string jsonstr = "OrderJson【" + OrderJson + "】;GoodsJson【" + GoodsJson + "】";

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                // GoodsJson holds a list of lines, each with an ID and a PickNumber; OrderJson
                // holds one order header.
                List<CommonModel.ClientPickUpGoodsModel> model = Tools.JsonToModel2<CommonModel.ClientPickUpGoodsModel>(GoodsJson);


                CommonModel.PutOrderInfoJson mOrder = Tools.JsonToModel2Single<CommonModel.PutOrderInfoJson>(OrderJson);



                // A null or empty goods list is refused before anything is read or written.
                if (model == null || model.Count == 0)
                {
                    rmodel.msg = "提交数据为空";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }



                Hashtable htS = new Hashtable();
                htS["CustomerCode"] = _CustomerCode;
                // The ticket state is looked up within the current customer only.
                htS["SysTicketCode"] = mOrder.SysTicketCode;
                string TicState = CDAL.CommonSingleTableSingleColums("ClientAccountCarryTicket", "TicState", htS);

                // Only a ticket in state "未处理" may be edited. A ticket that does not exist yields
                // a different value and is refused the same way.
                if (TicState != "未处理")
                {
                    rmodel.msg = "当前单据已处理，不能进行修改";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable htsear = new Hashtable();
                Hashtable htInven = new Hashtable();
                StringBuilder wrongGoodsInfo = new StringBuilder();
                // The totals are rebuilt only from the submitted lines, so ticket lines left out
                // of GoodsJson add nothing to them.
                decimal TotalQty = 0; decimal TotalSaleAmount = 0;

                foreach (CommonModel.ClientPickUpGoodsModel cm in model)
                {
                    // htsear and htInven are reused on each pass; every key is overwritten, so no
                    // value carries over from the previous line.
                    htsear["StockDetailID"] = cm.ID;
                    htsear["SysTicketCode"] = mOrder.SysTicketCode;
                    string[] fs = { "ID", "GoodsName", "Quantity", "DiscountPrice" };
                    DataTable detailTb = CDAL.CommonSingleTableList("ClientAccountCarryTicketDetail", htsear, fs);
                    // A goods ID that is not on this ticket is recorded and skipped, and it adds
                    // nothing to the totals.
                    if (detailTb.Rows.Count == 0)
                    {
                        wrongGoodsInfo.Append("货物【" + cm.ID + "】不在当前单据中；");
                        continue;
                    }

                    htInven["ID"] = cm.ID;
                    htInven["ClientNo"] = mOrder.ClientNo;
                    htInven["CustomerCode"] = _CustomerCode;
                    string InvStr = CDAL.CommonSingleTableSingleColums("ClientAccountInventoryView", "Inventory", htInven);
                    decimal Inv = InvStr == "" ? 0 : DataHelper.ToDecimal(InvStr);


                    // The allowed maximum is the quantity already on the ticket plus free stock.
                    // Example: ticket quantity 5, free stock 2 and PickNumber 8 give 7 < 8, so the
                    // line stays unchanged and its old quantity 5 times DiscountPrice still counts
                    // in the totals. PickNumber 6 would pass.
                    if (DataHelper.ToDecimal(detailTb.Rows[0]["Quantity"]) + Inv < cm.PickNumber)
                    {
                        TotalQty = TotalQty + DataHelper.ToDecimal(detailTb.Rows[0]["Quantity"]);
                        TotalSaleAmount = TotalSaleAmount + DataHelper.ToDecimal(detailTb.Rows[0]["Quantity"]) * DataHelper.ToDecimal(detailTb.Rows[0]["DiscountPrice"]);
                        wrongGoodsInfo.Append("货物【" + detailTb.Rows[0]["GoodsName"].ToString() + "】库存不足；");
                    }
                    else
                    {

                        Hashtable htdetailupdate = new Hashtable();
                        htdetailupdate["ID"] = detailTb.Rows[0]["ID"];
                        htdetailupdate["SysTicketCode"] = mOrder.SysTicketCode;

                        Hashtable htStockDetailupdate = new Hashtable();

                        // The warehouse order detail is linked to the carry-ticket detail through
                        // InDetailID, so both tables are changed using the same detail ID.
                        htStockDetailupdate["InDetailID"] = detailTb.Rows[0]["ID"];

                        // A pick number of zero or less removes the line from both tables and adds
                        // nothing to the totals.
                        if (cm.PickNumber <= 0)
                        {
                            CDAL.CommonDeleteByWhere("ClientAccountCarryTicketDetail", htdetailupdate);

                            CDAL.CommonDeleteByWhere("WareHouseOrderTicketDetail", htStockDetailupdate);

                        }
                        else
                        {
                            // The line amount is the new quantity times the stored DiscountPrice,
                            // and the same figure is written as both SaleAmount and
                            // DiscountAmount. For example, 6 at 12.50 gives 75.00.
                            decimal TotalStockSaleAmount = cm.PickNumber * DataHelper.ToDecimal(detailTb.Rows[0]["DiscountPrice"]);

                            TotalQty = TotalQty + cm.PickNumber;
                            TotalSaleAmount = TotalSaleAmount + TotalStockSaleAmount;

                            Hashtable htupdate = new Hashtable();
                            htupdate["Quantity"] = cm.PickNumber;
                            htupdate["SaleAmount"] = TotalStockSaleAmount;
                            htupdate["DiscountAmount"] = TotalStockSaleAmount;

                            CDAL.CommonUpdate("ClientAccountCarryTicketDetail", htupdate, htdetailupdate);
                            CDAL.CommonUpdate("WareHouseOrderTicketDetail", htupdate, htStockDetailupdate);
                        }


                    }
                }

                // The header update runs after the loop whatever wrongGoodsInfo holds, so a partly
                // valid submission still changes the stored totals.
                Hashtable htOrderupdate = new Hashtable();

                htOrderupdate["CustomerCode"] = _CustomerCode;
                htOrderupdate["SysTicketCode"] = mOrder.SysTicketCode;

                Hashtable htupdateOrder = new Hashtable();

                htupdateOrder["TotalQty"] = TotalQty;
                htupdateOrder["TotalSaleAmount"] = TotalSaleAmount;
                // Sale, discount and total money all get the same sum, following the per-line rule
                // above.
                htupdateOrder["TotalDiscountAmount"] = TotalSaleAmount;
                htupdateOrder["TotalMoney"] = TotalSaleAmount;
                htupdateOrder["ModName"] = mOrder.OpUserID;
                htupdateOrder["ModTime"] = DateTime.Now;
                htupdateOrder["Note"] = mOrder.Note;

                CDAL.CommonUpdate("ClientAccountCarryTicket", htupdateOrder, htOrderupdate);

                // The same values go to the warehouse order whose ConvertTicketCode is this
                // ticket's code, which keeps the two headers in step.
                htOrderupdate.Clear();
                htOrderupdate["CustomerCode"] = _CustomerCode;
                htOrderupdate["ConvertTicketCode"] = mOrder.SysTicketCode;



                CDAL.CommonUpdate("WareHouseOrderTicket", htupdateOrder, htOrderupdate);


                // The log entry is written before the result is decided, so it records the request
                // even when some lines failed.
                DAL.Post_SysLog_insert(mOrder.ClientNo, mOrder.ClientName, mOrder.OpUserID, jsonstr, "取货", mOrder.SysTicketCode, "修改");

                // Any collected problem makes the whole reply "fail", although the valid lines are
                // already saved.
                if (wrongGoodsInfo.Length > 0)
                {
                    rmodel.isok = "fail";
                    rmodel.msg = wrongGoodsInfo.ToString();
                }
                else
                {
                    rmodel.isok = "ok";
                }
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                // The minutes and seconds of the current time form a short code that links the
                // client's message to the logged error text.
                string sj = DateTime.Now.ToString("mmss");
                Tools.WriteLog("取货订单修改错误【" + sj + "】：" + jsonstr + "；EX:【" + e.Message + "】", "");
                rmodel.msg = "错误码【" + sj + "】";
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }

        }

        /// <summary>
        /// Returns the client's money-flow records grouped by month, each group holding its detail
        /// rows and that month's income and expense totals. Rows come from
        /// DAL.getClientCapitalDetail, which receives skipsize and pageSize for paging. Months
        /// appear in the order their first row appears on the page.
        /// </summary>
        public string GetClientCapitalDetail(string username, string password, string ClientNo, string EndDate, int skipsize = 0, int pageSize = 0)
        {

            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                DataTable dep = DAL.getClientCapitalDetail(ClientNo, EndDate, skipsize, pageSize);

                // Records which month keys already have a group in returnModel; the stored value
                // is never read.
                Dictionary<string, string> Months = new Dictionary<string, string>();

                List<CustomerModel.ClientClientCapitalTotalModel> returnModel = new List<CustomerModel.ClientClientCapitalTotalModel>();

                if (dep != null && dep.Rows.Count > 0)
                {

                    foreach (DataRow dr in dep.Rows)
                    {
                        DateTime tempdate = DataHelper.ToDateTime(dr["Recdate"]);
                        // The grouping key is year and month; MonthShow turns it into the form
                        // "yyyy年MM月" by replacing the dash and appending 月.
                        string formatMonth = tempdate.ToString("yyyy-MM");
                        if (!Months.Keys.Contains(formatMonth))
                        {
                            CustomerModel.ClientClientCapitalTotalModel clientTotal = new CustomerModel.ClientClientCapitalTotalModel();

                            clientTotal.DetailList = new List<CustomerModel.ClientClientCapitalDetailModel>();
                            clientTotal.MonthShow = formatMonth.Replace("-", "年") + "月";
                            clientTotal.Month = formatMonth;
                            // TotalNum is the row count of the whole page and is the same for
                            // every month group, not the count within that month.
                            clientTotal.TotalNum = dep.Rows.Count;
                            string EndTime = formatMonth + "-01";
                            // The month totals cover the first day of the month up to the first
                            // day of the next month, both derived from the formatMonth string.
                            string NextdayMonth = DataHelper.ToDateTime(formatMonth).AddMonths(1).ToShortDateString();
                            DataTable dt = DAL.GetMonthTotalMoney(EndTime, NextdayMonth, ClientNo);

                            // A row with InoutType "收入" fills PayIn and any other row fills
                            // PayOut. If there are several rows of one kind, the later one wins;
                            // if there are none, the field keeps its default.
                            foreach (DataRow dr1 in dt.Rows)
                            {
                                if (dr1["InoutType"].ToString() == "收入")
                                {
                                    clientTotal.PayIn = DataHelper.ToDecimal(dr1["Money"]).ToString("F2");
                                }

                                else
                                {
                                    clientTotal.PayOut = DataHelper.ToDecimal(dr1["Money"]).ToString("F2");
                                }
                            }

                            // The key is added only after the totals query, so an exception there
                            // leaves no half-registered month.
                            Months.Add(formatMonth, "1");

                            clientTotal.DetailList.Add(new CustomerModel.ClientClientCapitalDetailModel()
                            {
                                Accounttype = dr["Accounttype"].ToString(),
                                ID = DataHelper.ToInt(dr["ID"]),
                                InoutType = dr["InoutType"].ToString(),
                                Money = DataHelper.ToDecimal(dr["Money"]).ToString("F2"),
                                Recdate = dr["Recdate"].ToString()
                            });
                            returnModel.Add(clientTotal);

                        }
                        else
                        {
                            // Single finds exactly one group because a month key is always added
                            // to Months and returnModel together.
                            CustomerModel.ClientClientCapitalTotalModel clientTotal = returnModel.Where(x => x.Month == formatMonth).Single();
                            clientTotal.DetailList.Add(new CustomerModel.ClientClientCapitalDetailModel()
                            {
                                Accounttype = dr["Accounttype"].ToString(),
                                ID = DataHelper.ToInt(dr["ID"]),
                                InoutType = dr["InoutType"].ToString(),
                                Money = DataHelper.ToDecimal(dr["Money"]).ToString("F2"),
                                Recdate = dr["Recdate"].ToString()
                            });
                        }
                    }
                    rmodel.isok = "ok";
                    // result holds the month list as a JSON string nested inside the outer JSON.
                    rmodel.result = Tools.ModelToJson<CustomerModel.ClientClientCapitalTotalModel>(returnModel);

                }

                else
                {
                    // An empty page is reported as "fail" with "没有更多了", which callers can read as
                    // the end of paging.
                    rmodel.isok = "fail";
                    rmodel.msg = "没有更多了";
                }


                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }

        }

        /// <summary>
        /// Checks the credentials and returns the client's balance, computed by the private
        /// overload, in result.
        /// </summary>
        public string GetClientCapitalTotalMoney(string username, string password, string ClientNo, string TicketCode)
        {

            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                rmodel.isok = "ok";

                rmodel.result = GetClientCapitalTotalMoney(ClientNo, TicketCode);

                return Tools.ModelToJson<ReturnModel>(rmodel);


            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                // result is set to "0" on error, so callers that read it as a number still get a
                // value.
                rmodel.result = "0";
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }

        }

        /// <summary>
        /// Computes the balance as income minus expense over a fixed wide date range, optionally
        /// limited to one TicketCode. A balance of zero or less is returned as "0", otherwise as
        /// text with two decimals. For example, income 120 and expense 45.5 give "74.50", while
        /// income 30 and expense 50 give "0".
        /// </summary>
        private string GetClientCapitalTotalMoney(string ClientNo, string TicketCode = "")
        {
            DataTable dt = new DataTable();
            // An empty TicketCode selects the DAL overload without a ticket filter; the default
            // argument makes this the path for GetClientCapitalTotalMoneyNew.
            if (TicketCode != "")
            {
                dt = DAL.GetMonthTotalMoney("2000-1-1", "2199-1-1", ClientNo, TicketCode);
            }
            else
            {
                dt = DAL.GetMonthTotalMoney("2000-1-1", "2199-1-1", ClientNo);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }

            decimal outMoney = 0;
            decimal inmoney = 0;

            foreach (DataRow dr in dt.Rows)
            {
                // Each matching row replaces the previous value rather than adding to it, so with
                // several rows of one type only the last one counts.
                if (dr["InoutType"].ToString() == "收入")
                {
                    inmoney = DataHelper.ToDecimal(dr["Money"]);
                }
                else
                {
                    outMoney = DataHelper.ToDecimal(dr["Money"]);
                }
            }

            decimal money = inmoney - outMoney;
            string str = money > 0 ? money.ToString("F2") : "0";

            return str;
        }

        /// <summary>
        /// 获取账户余额
        /// </summary>
        public string GetClientCapitalTotalMoneyNew(string ClientNo, string CustomerCode)
        {
            // The customer code is set on this object and on DAL before the lookup, and it stays
            // set for later calls on the same objects.
            _CustomerCode = CustomerCode;
            DAL._CustomerCode = CustomerCode;
            return GetClientCapitalTotalMoney(ClientNo);
        }

        /// <summary>
        /// Lists the client's coupons for an order amount, optionally for one ticket, by passing
        /// the values to DAL.GetCouponReceiveUse and letting A_ReturnModelInfoWhenDataTable build
        /// the reply. Only an empty string selects the call without a ticket; a null TicketCode
        /// goes to the three-argument call.
        /// </summary>
        public string GetCouponReceiveUseList(string username, string password, string ClientNo, decimal orderMoney, string TicketCode)
        {
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                DataTable dt = new DataTable();

                if (TicketCode == "")
                {
                    dt = DAL.GetCouponReceiveUse(ClientNo, orderMoney);
                }
                else
                {
                    dt = DAL.GetCouponReceiveUse(ClientNo, orderMoney, TicketCode);
                }


                A_ReturnModelInfoWhenDataTable(dt, rmodel);

                return Tools.ModelToJson<ReturnModel>(rmodel);
            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                rmodel.result = "0";
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
        }

        /// <summary>
        /// 订单优惠券撤回----已加API认证
        /// </summary>
        public string Post_CouponTikcketUseRevoke(string username, string password, string Type, string UserID, string TicketCode)
        {

            // Reverses the balance offset and coupon deduction on an order that is still "未处理" and
            // not "已支付". The order total is reset to TotalDiscountAmount minus TotalServiceCharge
            // and both offsets are zeroed. The ticket's capital detail is then marked "订单支付撤回-作废"
            // and the coupon use is reverted. Each step's outcome is added to msg separately, so
            // isok stays "ok" even if a step reports failure. The finally block logs the final
            // reply on every path, including a credential failure.
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["TicketCode"] = TicketCode;
                string[] fas = { "TotalMoney", "State", "PayState", "BalanceOffsetMoney", "DeductionVolumeMoney", "TotalServiceCharge", "TotalDiscountAmount" };

                DataTable dt = CDAL.CommonSingleTableList("WareHouseOrderTicket", ht, fas);
                // If no order matches, Rows[0] throws and the catch block returns "fail".
                DataRow dr = dt.Rows[0];

                string str = "";

                if (dr["State"].ToString() == "未处理" && DataHelper.ToStringNew(dr["PayState"]) != "已支付")
                {

                    Hashtable htup = new Hashtable();

                    // Nothing changes when neither offset is positive; str then stays empty and
                    // the reply is "ok" with an empty msg.
                    if (DataHelper.ToDecimal(dr["BalanceOffsetMoney"]) > 0 || DataHelper.ToDecimal(dr["DeductionVolumeMoney"]) > 0)
                    {
                        // Example: TotalDiscountAmount 100 and TotalServiceCharge 8 give
                        // TotalMoney 92, with both offsets set to zero.
                        htup["TotalMoney"] = DataHelper.ToDecimal(dr["TotalDiscountAmount"]) - DataHelper.ToDecimal(dr["TotalServiceCharge"]);
                        htup["BalanceOffsetMoney"] = 0;
                        htup["DeductionVolumeMoney"] = 0;

                        if (CDAL.CommonUpdate("WareHouseOrderTicket", htup, ht) > 0)
                        {
                            str += "【订单修改成功】";
                        }
                        else
                        {
                            str += "【订单修改失败】";
                        }


                        // The three updates are not grouped together, so an earlier one can
                        // succeed while a later one fails; the message records which ones did.
                        if (DAL.UpdateClientCapitalDetail(TicketCode, "订单支付撤回-作废") > 0)
                        {
                            str += "【余额修改成功】";
                        }
                        else
                        {
                            str += "【余额修改失败】";
                        }

                        if (DAL.UpdateCouponReceiveUse(TicketCode) > 0)
                        {
                            str += "【折扣卷修改成功】";
                        }
                        else
                        {
                            str += "【折扣卷修改失败】";
                        }
                    }
                }

                else
                {
                    str = "未进行任何撤回";
                }

                rmodel.isok = "ok";
                rmodel.msg = str;
                // The order row read before the changes is returned, so result shows the values as
                // they were before the reversal.
                rmodel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                rmodel.result = "0";
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            finally
            {
                Tools.WriteLog(Tools.ModelToJson<ReturnModel>(rmodel), "【" + Type + "撤回余额抵扣卷】[" + UserID + "][" + TicketCode + "]");
            }
        }

        /// <summary>
        /// 获取账户对应门店信息----已加API认证
        /// </summary>
        public string Get_ClientAccountStoreSingleInfo(string username, string password, string AccountNo)
        {

            // Returns one store for an account, using only enabled ("是") and approved ("已通过")
            // links from ClientStoreAccountNoView. With one store it is used directly. With
            // several, the first row marked IsDefault "是" is taken, or the first row if none is
            // marked. The client name comes from a separate GetClientName call.
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["AccountNo"] = AccountNo;
                ht["IsEnable"] = "是";
                ht["AuditorState"] = "已通过";

                DataTable StoreTab = CDAL.CommonSingleTableList("ClientStoreAccountNoView", ht, null);

                if (StoreTab == null || StoreTab.Rows.Count == 0)
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "当前账号无任何门店信息";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                CommonModel.ClientStoreInfoModel store = new CommonModel.ClientStoreInfoModel();

                DataRow ro;

                if (StoreTab.Rows.Count == 1)
                {
                    ro = StoreTab.Rows[0];
                }
                else
                {

                    // DataTable.Select returns matches in table order, so if several rows are
                    // marked default, the first one wins.
                    DataRow[] drs = StoreTab.Select("IsDefault='是'");
                    if (drs.Length < 1)
                    {
                        ro = StoreTab.Rows[0];
                    }
                    else
                    {
                        ro = drs[0];
                    }
                }

                store.ClientNo = DataHelper.ToStringNew(ro["ClientNo"]);
                store.StoreNo = DataHelper.ToStringNew(ro["StoreNo"]);
                store.StoreName = DataHelper.ToStringNew(ro["StoreName"]);
                store.Address = DataHelper.ToStringNew(ro["Address"]);
                store.ClientArea = DataHelper.ToStringNew(ro["Area"]);
                store.TelNo = DataHelper.ToStringNew(ro["Tel"]);
                store.StoreUser = DataHelper.ToStringNew(ro["StoreUser"]);
                store.ClientName = GetClientName(_CustomerCode, DataHelper.ToStringNew(ro["ClientNo"]));
                rmodel.isok = "ok";
                rmodel.result = Tools.ModelToJson<CommonModel.ClientStoreInfoModel>(store);

                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }


        }

        /// <summary>
        /// 插入或者更新商家平台门店信息----已加API认证
        /// </summary>
        public string Post_ClientStoreInsert(string username, string password, string Json, string UserID)
        {

            // Adds a new store when StoreNo is empty, or edits an existing store otherwise; both
            // paths leave the store awaiting approval ("待审批"). An empty ClientNo falls back to the
            // one GetClientNo finds for UserID, and the request is refused if it is still empty.
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                CommonModel.ClientStoreInfoModel model = Tools.JsonToModel2Single<CommonModel.ClientStoreInfoModel>(Json);

                if (model.ClientNo == "")
                {
                    model.ClientNo = GetClientNo(_CustomerCode, UserID);

                }
                if (model.ClientNo == "")
                {
                    rmodel.msg = "商家代码或账号有误";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                // New store numbers start with the ClientNo followed by "S".
                string pre = model.ClientNo + "S";

                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["ClientNo"] = model.ClientNo;

                Hashtable ht1 = new Hashtable();

                ht1["StoreName"] = model.StoreName;
                ht1["Address"] = model.Address;
                ht1["Area"] = model.ClientArea;
                ht1["Tel"] = model.TelNo;
                ht1["StoreUser"] = model.StoreUser;

                if (model.StoreNo == "")
                {
                    ht1["CustomerCode"] = _CustomerCode;
                    ht1["ClientNo"] = model.ClientNo;

                    ht1["IsEnable"] = "是";
                    ht1["AuditorState"] = "待审批";
                    ht1["AddTime"] = DateTime.Now;
                    // Each new store starts with an account limit of 3, the value
                    // Post_ClientStoreAccountInsert later checks against.
                    ht1["AccountNumner"] = 3;
                    ht1["AddUser"] = UserID;

                    // The next StoreNo comes from CDAL.CommonGetSystemMaxCode, given the prefix
                    // and the filter ht, which holds only this customer and client at this point.
                    ht1["StoreNo"] = CDAL.CommonGetSystemMaxCode("ClientStore", "StoreNo", pre, 3, ht, false);

                    if (CDAL.CommonInsert("ClientStore", ht1) > 0)
                    {
                        rmodel.isok = "ok";
                        rmodel.msg = "添加门店成功，请等待审核";
                    }
                    else
                    {
                        rmodel.isok = "fail";
                        rmodel.msg = "添加门店失败";
                    }

                }
                else
                {
                    // An edit changes only the descriptive fields and the modifier data;
                    // CustomerCode, ClientNo and the account limit are not in ht1 on this path.
                    ht1["ModiftyTime"] = DateTime.Now;
                    ht1["ModiftyUser"] = UserID;

                    ht["StoreNo"] = model.StoreNo;
                    // The first attempt matches only a store that is still awaiting approval, so
                    // its state stays the same.
                    ht["AuditorState"] = "待审批";

                    if (CDAL.CommonUpdate("ClientStore", ht1, ht) > 0)
                    {
                        rmodel.isok = "ok";
                        rmodel.msg = "修改门店成功，请等待审核";
                    }
                    else
                    {
                        // If that matched nothing, a rejected ("未通过") store is tried and moved
                        // back to "待审批". An approved store matches neither filter, so the edit is
                        // reported as failed.
                        ht["AuditorState"] = "未通过";

                        ht1["AuditorState"] = "待审批";

                        if (CDAL.CommonUpdate("ClientStore", ht1, ht) > 0)
                        {
                            rmodel.isok = "ok";
                            rmodel.msg = "修改门店成功，请等待审核";
                        }
                        else
                        {
                            ht["AuditorState"] = "未通过";

                            rmodel.isok = "fail";
                            rmodel.msg = "修改门店失败";
                        }
                    }
                }
                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }

        }

        /// <summary>
        /// 获取门店详情----已加API认证
        /// </summary>
        public string Get_ClientStoreDetail(string username, string password, string Userid, string StoreNo)
        {

            // Returns the ClientStoreView rows for StoreNo within the current customer; an empty
            // table is still reported as "ok".
            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                DataTable dt = GetSingleStoreDetailByStoreNo(StoreNo, _CustomerCode);

                rmodel.isok = "ok";
                rmodel.result = Tools.DataTableToJsonWithJsonNet_new(dt);

                return Tools.ModelToJson<ReturnModel>(rmodel);

            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }

        }

        /// <summary>
        /// 根据门店编号和客户编号获取门店信息
        /// </summary>
        private DataTable GetSingleStoreDetailByStoreNo(string StoreNo, string CustomerCode)
        {
            // The new DataTable is replaced by the query result, so the method returns whatever
            // CommonSingleTableList gives.
            DataTable dt = new DataTable();

            Hashtable ht = new Hashtable();
            ht["StoreNo"] = StoreNo;
            ht["CustomerCode"] = CustomerCode;


            dt = CDAL.CommonSingleTableList("ClientStoreView", ht, null);

            return dt;
        }


        /// <summary>
        /// Creates a sub-account ("子") for a store and links it to that store. The new AccountNo
        /// must not exist in ClientAccountInfo or as a SysUser name, and the store must be enabled,
        /// approved and below its account limit. The account row is inserted first and the link row
        /// second. If the link insert fails, the new account row is deleted so that no unlinked
        /// account remains.
        /// </summary>
        public string Post_ClientStoreAccountInsert(string username, string password, string AddUserID, string AddName, string AddPassword, string StoreNo, string UserID)
        {

            ReturnModel rmodel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rmodel.msg = "接口账号密码有错";
                    rmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable htCheck = new Hashtable();
                htCheck["CustomerCode"] = _CustomerCode;
                htCheck["AccountNo"] = AddUserID;

                Hashtable htUser = new Hashtable();
                htUser["CustomerCode"] = _CustomerCode;
                htUser["UserName"] = AddUserID;

                if (CDAL.CommonIsExist("ClientAccountInfo", htCheck) > 0 || CDAL.CommonIsExist("SysUser", htUser) > 0)
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "当前账号已被注册，请重新输入";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["StoreNo"] = StoreNo;

                DataTable dtStore = CDAL.CommonSingleTableList("ClientStore", ht, null);

                // A store number that matches no row makes Rows[0] throw, and the catch reports it
                // as "fail".
                if (dtStore.Rows[0]["IsEnable"].ToString() == "否")
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "当前门店已废弃，不能创建新的账号";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                if (dtStore.Rows[0]["AuditorState"].ToString() != "已通过")
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "当前门店未通过审核，不能创建新的账号";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                int cou = DataHelper.ToInt(dtStore.Rows[0]["AccountNumner"]);

                // The result of CommonIsExist with the store filter is compared to the limit as a
                // count. Example: AccountNumner 3 with 3 linked accounts refuses the request,
                // while 2 linked accounts lets it continue.
                int cq = CDAL.CommonIsExist("ClientStoreAccountNo", ht);

                if (cq >= cou)
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "当前门店建立账号数量已达上限【" + cou.ToString() + "】,不能创建新的账号";
                    return Tools.ModelToJson<ReturnModel>(rmodel);
                }

                // The new account belongs to the client that owns the store, not to any client
                // named in the request.
                string ClientNo = dtStore.Rows[0]["ClientNo"].ToString();

                Hashtable htAcc = new Hashtable();
                htAcc["CustomerCode"] = _CustomerCode;
                htAcc["AccountNo"] = AddUserID;
                htAcc["Password"] = AddPassword;
                htAcc["AccountName"] = AddName;
                htAcc["ClientNo"] = ClientNo;
                htAcc["MajorSub"] = "子";
                htAcc["IsLocked"] = "启用";
                htAcc["Note"] = "商家自建";
                htAcc["AddPerson"] = UserID;
                htAcc["AddTime"] = DateTime.Now;

                int newid = CDAL.CommonInsert_returnId("ClientAccountInfo", htAcc);

                if (newid > 0)
                {
                    Hashtable htsu = new Hashtable();
                    htsu["CustomerCode"] = _CustomerCode;
                    htsu["AccountNo"] = AddUserID;
                    htsu["StoreNo"] = StoreNo;
                    // A new link is never the account's default store.
                    htsu["IsDefault"] = "否";
                    htsu["ModiftyTime"] = DateTime.Now;
                    htsu["ModiftyUser"] = UserID;

                    if (CDAL.CommonInsert("ClientStoreAccountNo", htsu) > 0)
                    {
                        rmodel.isok = "ok";
                        rmodel.msg = "创建账号成功";
                    }
                    else
                    {
                        rmodel.isok = "fail";
                        rmodel.msg = "新建门店账号失败";
                        // Deletes the account row just created, using the ID returned by
                        // CommonInsert_returnId.
                        CDAL.CommonDeleteByID("ClientAccountInfo", newid.ToString());
                    }
                }
                else
                {
                    rmodel.isok = "fail";
                    rmodel.msg = "新建账号失败";
                }

                return Tools.ModelToJson<ReturnModel>(rmodel);
            }
            catch (Exception e)
            {
                rmodel.msg = e.Message;
                rmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rmodel);
            }

        }


        #endregion


    }
}
