/*
 * Serves the customer-facing interface for warehouse order tickets, outbound tickets, unpaid
 * lists, order edits, fees and account login, with most methods returning a ReturnModel serialized
 * to JSON whose isok is "ok" or "fail". Most entry points first verify the interface username and
 * password with CheckInterfaceUserPassword, then query through DAL or the generic table helpers on
 * CDAL. Any exception is caught into a "fail" reply carrying the exception message. Several list
 * methods resolve the caller's account first: an account whose MajorSub is "主" sees records by its
 * ClientNo, and any other account sees records by its own user ID. Expired unpaid order tickets
 * are set to "已作废" both when a single ticket is read and by the batch method, while order edits
 * rebuild a ticket's header and detail rows in one batch submitted through CommonTranBathSqlPar.
 */
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.CustomerModel;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace BLL
{
    public partial class CustomerBLL
    {
        /// <summary>
        /// 获取商品配送费
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ClientNo"></param>
        /// <param name="list">商品的列表信息，实体对象，商品编码,数量,打包比例</param>
        /// <returns></returns>
        public decimal GET_ComputeServiceFee(string userid, string ClientNo, List<MySqlDAL.CustomerModel.GoodsDetailsModel> list)
        {
            // Sums, for every item, the number of packs it fills: BuyNumber divided by
            // ProportionValue, rounded to one decimal. Example: 7 units at 2 per pack give 3.5,
            // and 5 units at 3 per pack give 1.666…, which rounds to 1.7, so TotalNum is 5.2. An
            // empty list leaves TotalNum at 0, so the returned fee is 0 whatever rate is looked
            // up.
            decimal TotalNum = 0;
            foreach(GoodsDetailsModel m in list)
            {
                // Both values are converted to double before dividing so the part-pack fraction is
                // kept for rounding; Math.Round with one digit uses the default to-even rule at
                // exact midpoints, so 0.25 becomes 0.2.
                double XX = (double)m.BuyNumber / (double)m.ProportionValue;

                TotalNum += DataHelper.ToDecimal(Math.Round(XX, 1));
            }


            // The DAL returns a per-pack rate chosen for this user, client, total pack count and
            // customer code; the fee is that rate times TotalNum, so a rate of 2 for 5.2 packs
            // gives 10.4.
            decimal serviceFee = new MySqlDAL.DAL().Get_ServiceStandardInf_List(userid, ClientNo, TotalNum, _CustomerCode);
            decimal RealFee = (serviceFee * DataHelper.ToDecimal(TotalNum));
            return RealFee;
        }
        /// <summary>
        /// Lists order tickets for the account identified by Userid. When no account is found, isok
        /// is set to "fail" and the code falls through to the shared return with no result set.
        /// </summary>
        public string Get_WareHouseOrderTicket_List(string username, string password, string Userid)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }

                DataTable atble = DAL.Get_SysUser_info(Userid);
                if (atble == null || atble.Rows.Count == 0)
                {
                    model.msg = "账号未查询到商家信息";
                    model.isok = "fail";

                }
                else
                {
                    // An account whose MajorSub is "主" gets every ticket under its ClientNo; any
                    // other account gets only the tickets tied to its own user ID.
                    if (DataHelper.ToStringNew(atble.Rows[0]["MajorSub"]) == "主")
                    {
                        DataTable dataTable = DAL.Get_WareHouseOrderTicket_List_IsMain(DataHelper.ToStringNew(atble.Rows[0]["ClientNo"]));
                        model.result = Tools.DataTableToJsonWithJsonNet_new(dataTable);
                        model.isok = "ok";
                        model.msg = "";
                    }
                    else
                    {
                        DataTable dataTable = DAL.Get_WareHouseOrderTicket_List(Userid);
                        model.result = Tools.DataTableToJsonWithJsonNet_new(dataTable);
                        model.isok = "ok";
                        model.msg = "";
                    }
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Uses the same account lookup as Get_WareHouseOrderTicket_List, but the filters arrive as
        /// a JSON QueryClientOrderList and a single DAL query serves both kinds of account.
        /// </summary>
        public string Get_WareHouseOrderTicket_List_New(string username, string password, string Json)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                // Json is parsed before the account lookup because the user ID to look up is
                // carried inside it as UserID; JSON that cannot be parsed ends in the catch.
                QueryClientOrderList m = Tools.JsonToModel2Single<MySqlDAL.ClassQueryModel.QueryClientOrderList>(Json);
                DataTable atble = DAL.Get_SysUser_info(m.UserID);
                if (atble == null || atble.Rows.Count == 0)
                {
                    model.msg = "账号未查询到商家信息";
                    model.isok = "fail";

                }
                else
                { string Cl = DataHelper.ToStringNew(atble.Rows[0]["MajorSub"]) == "主" ? DataHelper.ToStringNew(atble.Rows[0]["ClientNo"]) : "";
                    // Cl is the ClientNo for a "主" account and an empty string for any other
                    // account, and it is passed to the DAL together with the query model.
                    DataTable dataTable = DAL.Get_WareHouseOrderTicket_List_New(m, Cl);
                    A_ReturnModelInfoWhenDataTable(dataTable, model);
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Returns one order ticket by its code and, while reading it, voids the ticket if it has
        /// expired without payment.
        /// </summary>
        public string Get_WareHouseOrderTicket_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable dataTable = DAL.Get_WareHouseOrderTicket_ByTicketCode(ticketcode);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Only the first returned row is examined for expiry.
                    DataRow dr= dataTable.Rows[0];
                    DateTime NowTime = DateTime.Now;
                   //库存订单,未处理,支付:待支付，超时 设置为已作废
                    if (DataHelper.ToStringNew(dr["State"]) == "未处理"
                        && DataHelper.ToStringNew(dr["PayState"]) != "已支付"
                        && DataHelper.ToStringNew(dr["PayIsFinish"]) == "待支付"
                        && DataHelper.ToDateTime(dr["ExpirationTime"]) < NowTime)
                    {
                        // This block runs when State is "未处理", PayState is not "已支付", PayIsFinish
                        // is "待支付" and ExpirationTime is earlier than the time captured above. The
                        // ticket is then set to "已作废" in both PayIsFinish and State, matched by
                        // its TicketCode.
                        Hashtable h2 = new Hashtable();
                        h2["PayIsFinish"] = "已作废";
                        h2["State"] = "已作废";
                        Hashtable WhereParam2 = new Hashtable();
                        WhereParam2["TicketCode"] = dr["TicketCode"];
                        CDAL.CommonUpdate("WareHouseOrderTicket", h2, WhereParam2);
                        // The row already in memory is patched to match the database update, so
                        // the JSON returned below shows the voided state without a second query.
                        dataTable.Rows[0]["PayIsFinish"] = "已作废";
                        dataTable.Rows[0]["State"] = "已作废";
                    }
                }
                model.result = Tools.DataTableToJsonWithJsonNet_new(dataTable);
                model.isok = "ok";
                model.msg = "";
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Returns the detail lines of one order ticket. Unlike the header read, nothing is checked
        /// or updated here, and an empty table still yields "ok".
        /// </summary>
        public string Get_WareHouseOrderTicketDetail_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable dataTable = DAL.Get_WareHouseOrderTicketDetail_ByTicketCode(ticketcode);
                model.result = Tools.DataTableToJsonWithJsonNet_new(dataTable);
                model.isok = "ok";
                model.msg = "";
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Writes a new state to an order ticket, but only after the state guard passes.
        /// </summary>
        public string Post_WareHouseOrderTicket_UpdateState(string username, string password, string ticketcode, string state)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                // The DAL check must pass before any write. When it returns false, the request is
                // rejected with "单据状态已变更" and nothing is changed.
                if (!new MySqlDAL.DAL().Get_WareHouseOrderTicket_state(ticketcode))
                {
                    model.msg = "单据状态已变更";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }

                // A positive affected-row count means the update took effect. Only then is the
                // Redis value for this customer code and ticket removed, so a failed update leaves
                // the cache as it was.
                if (DAL.Post_WareHouseOrderTicket_UpdateState(ticketcode, state) > 0)
                {
                    model.result = "";
                    model.isok = "ok";
                    model.msg = "";
                    RedisBLL.RemoveVaule(_CustomerCode, ticketcode);
                }
                else
                {
                    model.result = "";
                    model.isok = "fail";
                    model.msg = "作废失败";
                }
                return Tools.ModelToJson<ReturnModel>(model);

            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// This method and the next pass the call unchanged to a new MysqlBLL instance; this class
        /// does no credential check for them.
        /// </summary>
        public string Get_WareHouseOrderTicket_ByTicketCode_ToGetFee(string username, string password, string ticketcode)
        {
            return new MysqlBLL().Get_WareHouseOrderTicket_ByTicketCode_ToGetFee(username, password, ticketcode);
        }
        public string Get_WareHouseOrderTicketDetailByTicketCode(string username, string password, string QueryJson)
        {
            return new MysqlBLL().Get_WareHouseOrderTicketDetailByTicketCode(username, password, QueryJson);
        }
        /// <summary>
        /// Voids expired unpaid order tickets for the current customer code: all of them, or only
        /// the given ticket when TicketCode is not an empty string.
        /// </summary>
        public string Post_BatchUpdateOrderState(string username, string password, string TicketCode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                Hashtable WhereParam = new Hashtable();
                WhereParam["CustomerCode"] = _CustomerCode;
                // Only tickets whose PayIsFinish is "待支付" are loaded, so the loop below does not
                // test that field again.
                WhereParam["PayIsFinish"] = "待支付";
                if (TicketCode != "")
                {
                    WhereParam["TicketCode"] = TicketCode;
                }


                // Only the columns the expiry test and the update need are fetched, plus
                // TicketCode for the list of failures.
                string[] columns = new string[] { "PayIsFinish", "ExpirationTime", "ID", "State", "PayState", "TicketCode" };
                DataTable dataTable = CDAL.CommonSingleTableList("WareHouseOrderTicket", WhereParam, columns);
                int success = 0;
                StringBuilder errorsb = new StringBuilder();
                string OrderList = "";
                // h1 and h2 are reused across rows as the WHERE and SET tables. They are cleared
                // after each update, so a later row never inherits the previous row's values.
                Hashtable h1 = new Hashtable();
                Hashtable h2 = new Hashtable();


                foreach (DataRow dr in dataTable.Rows)
                {
                    // Every loaded row, voided or not, adds a
                    // 【TicketCode|State|PayState|ExpirationTime】 entry to OrderList. The first
                    // field is the TicketCode argument, not the row's own code.
                    OrderList += string.Format("【{0}|{1}|{2}|{3}】", TicketCode, dr["State"], dr["PayState"], DataHelper.ToStringNew(dr["ExpirationTime"]));
                    //库存订单,未处理,支付:待支付，超时 设置为已作废
                    if (dr["State"].ToString() == "未处理"
                        && dr["PayState"].ToString() != "已支付"
                        && DataHelper.ToStringNew(dr["ExpirationTime"]) != ""
                        && DataHelper.ToDateTime(dr["ExpirationTime"]) < DateTime.Now)
                    {
                        // A row is voided when State is "未处理", PayState is not "已支付", and
                        // ExpirationTime is non-blank and earlier than now; a blank ExpirationTime
                        // keeps the row unchanged. Each update is matched by ID and counts as a
                        // success only if it reports affected rows; otherwise the row's ticket
                        // code is added to errorsb.
                        h1["ID"] = dr["ID"];
                        h2["PayIsFinish"] = "已作废";
                        h2["State"] = "已作废";
                        if (CDAL.CommonUpdate("WareHouseOrderTicket", h2, h1)>0)
                        {
                            success++;
                        }
                        else
                        {
                            errorsb.Append("【" + dr["TicketCode"].ToString() + "】");
                        }
                        h1.Clear();
                        h2.Clear();
                    }
                }
                // The batch as a whole always reports "ok", and the per-row outcome goes in
                // result. Example: three expired rows where two updates succeed and one fails give
                // "成功【2】条,失败单号：【T3】".
                model.isok = "ok";
                model.result = "成功【" + success.ToString() + "】条";
                if (errorsb.Length > 0)
                {
                    model.result += ",失败单号：" + errorsb.ToString();
                }
            
                // The per-row trace is appended to msg, not to result.
                model.msg += OrderList;
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Lists outbound tickets using the same "主" versus own-user-ID split as the order ticket
        /// list.
        /// </summary>
        public string Get_WarehouseOutTicket_List(string username, string password, string Userid)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable atble = DAL.Get_SysUser_info(Userid);
                if (atble == null || atble.Rows.Count == 0)
                {
                    model.msg = "账号未查询到商家信息";
                    model.isok = "fail";

                }
                else
                {  
                    // This empty table is replaced by whichever branch runs.
                    DataTable dataTable = new DataTable();
                    if (DataHelper.ToStringNew(atble.Rows[0]["MajorSub"]) == "主")
                    {
                        dataTable = DAL.Get_WarehouseOutTicket_List_IsMain(DataHelper.ToStringNew(atble.Rows[0]["ClientNo"]));
                    }
                    else
                    {
                        //子账号，查询自己名下的
                        dataTable = DAL.Get_WarehouseOutTicket_List(Userid);
                    }
                    A_ReturnModelInfoWhenDataTable(dataTable, model);
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Returns the header totals of one outbound ticket under the current customer code, with
        /// an added BalanceMoney column.
        /// </summary>
        public string Get_WarehouseOutTicket_Total(string username, string password, string TicketCode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                string[] columns = new string[]
                {
                    "AddDate","TicketCode","ClientNo","ClientName","Address","TicketType",
                    "TotalQty","TotalTrueServiceCharge","TotalSaleAmount","TotalMoney","Note"
                };
                Hashtable WhereParam = new Hashtable();
                WhereParam["CustomerCode"] = _CustomerCode;
                WhereParam["TicketCode"] = TicketCode;
                DataTable dataTable = CDAL.CommonSingleTableList("WarehouseOutTicket", WhereParam, columns);
                // BalanceMoney comes from a separate table and is attached as a string column
                // after the query. Row 0 is written directly, so when no ticket matches, the
                // indexer throws and the catch returns a "fail" reply carrying the exception
                // message.
                string BalanceMoney = this.GetBalanceMoney_pS(_CustomerCode, TicketCode);
                dataTable.Columns.Add("BalanceMoney", typeof(string));
                dataTable.Rows[0]["BalanceMoney"] = BalanceMoney;
                A_ReturnModelInfoWhenDataTable(dataTable, model);
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Reads BalanceMoney for the customer and ticket from DeliverTicketCodeTotalFee. A blank
        /// value, or any value at or below zero, becomes "0"; a positive value is returned as its
        /// stored text. Example: "-3.50" gives "0", while "12.30" comes back as "12.30".
        /// </summary>
        public string GetBalanceMoney_pS(string CustomerCode, string TicketCode)
        {
            Hashtable h1 = new Hashtable();
            h1["CustomerCode"] = CustomerCode;
            h1["TicketCode"] = TicketCode;
            string str = CDAL.CommonSingleTableSingleColums("DeliverTicketCodeTotalFee", "BalanceMoney", h1);
            if (str == "")
            {
                return "0";
            }
            if (DataHelper.ToDecimal(str) <= 0M)
            {
                return "0";
            }
            return str;
        }

        /// <summary>
        /// Returns the detail lines of one outbound ticket, selected by its code alone.
        /// </summary>
        public string Get_WarehouseOutTicket_Detail(string username, string password, string TicketCode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                // The Quantity entry is an SQL expression that converts the stored quantity to
                // float and aliases it back to Quantity, so callers see the usual column name.
                string[] columns = new string[]
                {
                     "TicketCode","GoodsCode","GoodsName",  "CagegoryID","CategoryName",
                     "ParentCagegoryID", "ParentCagegoryName","SpecificationID", "DictContent",
                       "CONVERT(float,Quantity) as Quantity", "SalePrice", "SaleAmount",
                   "DiscountPrice", "DiscountAmount"
                };
                Hashtable WhereParam = new Hashtable();
                WhereParam["TicketCode"] = TicketCode;
                DataTable dataTable = CDAL.CommonSingleTableList("WarehouseOutTicketDetail", WhereParam, columns);
                A_ReturnModelInfoWhenDataTable(dataTable, model);
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Lists unpaid items for the account. The DAL receives the account's MajorSub, ClientNo
        /// and user ID instead of this method picking a query by MajorSub.
        /// </summary>
        public string Get_ClientNotPay_List(string username, string password, string Userid)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable atble = DAL.Get_SysUser_info(Userid);
                if (atble == null || atble.Rows.Count == 0)
                {
                    model.msg = "账号未查询到商家信息";
                    model.isok = "fail";

                }
                else
                {
                    DataTable dataTable = DAL.Get_NotPay_List(DataHelper.ToStringNew(atble.Rows[0]["MajorSub"]), DataHelper.ToStringNew(atble.Rows[0]["ClientNo"]), Userid);
                    A_ReturnModelInfoWhenDataTable(dataTable, model);
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Loads goods for one parent category and the given ticket and maps each row to a
        /// GoodsDetailsModel. This is the same model that GET_ComputeServiceFee and
        /// Post_UploadOrder_OrderUpdate accept.
        /// </summary>
        public string Get_GoodsDetail_list_OrderUpdate(string username, string password, string ParentCagegoryName, string ticketcode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable dataTable = DAL.Get_Goods_list_By_ParentCagegoryName_OrderUpdate(ParentCagegoryName, ticketcode);
                List<MySqlDAL.CustomerModel.GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                GoodsDetailsModel m;
                foreach (DataRow dr in dataTable.Rows)
                {
                    m = new GoodsDetailsModel();
                    // SignID joins goods code, spec code and sale price, with the price written
                    // without trailing zeros. Example: GoodsCode G01, DictCode D2 and price 12.50
                    // give "G01_D2_12.5", and a price of 3.00 ends in "_3".
                    m.SignID = string.Format("{0}_{1}_{2}", DataHelper.ToStringNew(dr["GoodsCode"]), DataHelper.ToStringNew(dr["DictCode"]), DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##"));
                    m.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    m.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    m.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    m.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    m.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    m.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                    // SalePrice is filled from the SaleNewPrice column, the same value used in
                    // SignID.
                    m.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    m.DiscountPrice = DataHelper.ToDecimal(dr["DiscountPrice"]);
                    m.BuyNumber = DataHelper.ToInt(dr["BuyNumber"]);
                    // A ProportionValue that converts to 0 is stored as 1, so the pack division in
                    // GET_ComputeServiceFee never divides by zero for these items.
                    m.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    list.Add(m);
                }
                // The list is serialized into result as a JSON string, and that string is
                // serialized again as part of the model.
                model.result = Tools.ModelToJson<MySqlDAL.CustomerModel.GoodsDetailsModel>(list);
                model.isok = "ok";
                model.msg = "";
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Returns client details for the ticket's code; an empty table still yields "ok".
        /// </summary>
        public string Get_clientInfo_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable dataTable = DAL.Get_clientInfo_ByTicketCode(ticketcode);
                model.result = Tools.DataTableToJsonWithJsonNet_new(dataTable);
                model.isok = "ok";
                model.msg = "";
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }

        /// <summary>
        /// Replaces the contents of an existing order ticket with the submitted goods list. It
        /// recomputes the header totals, deletes the old detail rows, inserts the new ones in one
        /// batch, and then logs the request.
        /// </summary>
        public string Post_UploadOrder_OrderUpdate(string username, string password, string ticketCode, string des, string userid, string json, string TotalServiceCharge, string yeMoney = "", string zkjIDList = "")
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                // json must be a list of GoodsDetailsModel. Parsing happens before the state
                // guard, so a malformed list fails in the catch before the ticket state is
                // checked.
                List<GoodsDetailsModel> list = Tools.JsonToModel2<MySqlDAL.CustomerModel.GoodsDetailsModel>(json);
                if (!new MySqlDAL.DAL().Get_WareHouseOrderTicket_state(ticketCode))
                {
                    model.msg = "单据状态已变更";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                //修改的方法
                string TotalQty = list.Sum(x => x.BuyNumber).ToString();
                // Totals are taken over the submitted list: TotalQty sums BuyNumber,
                // TotalSaleAmount sums BuyNumber × DiscountPrice, and TotalMoney subtracts
                // TotalServiceCharge. Example: 2 at 10 and 3 at 5 give 35, and a charge of 4 gives
                // a TotalMoney of 31.
                string TotalSaleAmount = list.Sum(x => x.BuyNumber * x.DiscountPrice).ToString();
                string TotalMoney = (DataHelper.ToDecimal(TotalSaleAmount) - DataHelper.ToDecimal(TotalServiceCharge)).ToString();
                Hashtable w1 = new Hashtable();
                w1["TicketCode"] = ticketCode;
                string ClientNo = CDAL.CommonSingleTableSingleColums("WareHouseOrderTicket", "ClientNo", w1);

                // Statements run in list order: first the header update, then deletion of every
                // existing detail row, then one insert per kept item. Because the delete comes
                // before the inserts, a successful batch leaves the ticket with exactly the
                // submitted lines.
                List<BathSqlModel> sqls = new List<BathSqlModel>();
                sqls.Add(DAL.Post_WareHouseOrderTicket_update_ReturnBathSql(ticketCode, TotalQty, TotalSaleAmount, des, TotalServiceCharge, TotalMoney));
                sqls.Add(DAL.Post_wareHouseOrderTicketDetail_delete_ReturnBathSql(ticketCode));
                // The category table is loaded once and reused for every item's parent-category
                // lookup.
                DataTable dt = DAL.Get_GoodsCategory_list();
                foreach (GoodsDetailsModel m in list)
                {
                    // Items with a BuyNumber of zero or less get no detail row.
                    if (m.BuyNumber <= 0) { continue; }
                    WareHouseOrderTicketDetailModel m2 = new WareHouseOrderTicketDetailModel();
                    m2.TicketCode = ticketCode;
                    m2.GoodsCode = m.GoodsCode;
                    m2.GoodsName = m.GoodsName;
                    // The same helper fills the parent category name when called with false and
                    // the parent category ID when called with true; both are looked up from the
                    // item's CategoryName in dt.
                    m2.ParentCagegoryName = Get_ParentGoodsCategory(m.CategoryName, false, dt);
                    m2.ParentCagegoryID = Get_ParentGoodsCategory(m.CategoryName, true, dt);
                    m2.CagegoryID = m.CagegoryID;
                    m2.CategoryName = m.CategoryName;
                    m2.SpecificationID = m.DictCode;
                    m2.DictContent = m.DictContent;
                    m2.Quantity = m.BuyNumber.ToString();
                    m2.SalePrice = m.SalePrice.ToString();
                    // SaleAmount uses the list price and DiscountAmount uses the discounted price,
                    // each multiplied by the quantity.
                    m2.SaleAmount = (m.BuyNumber * m.SalePrice).ToString();
                    m2.DiscountPrice = m.DiscountPrice.ToString();
                    m2.DiscountAmount = (m.BuyNumber * m.DiscountPrice).ToString();
                    // Buyprice is read per item, outside the batch, through a new DAL instance,
                    // for this customer code and goods code.
                    m2.Buyprice = new MySqlDAL.DAL().GetGoodsBalancePrice(_CustomerCode, m.GoodsCode);
                    sqls.Add(DAL.Post_WareHouseOrderTicketDetail_Insert_ReturnBathSql(m2));
                }
                // Only the batch outcome sets isok. On failure, msg is "修改订单失败，总单修改失败" and result
                // stays unset. The log entry below is written whether the batch succeeded or
                // failed.
                if (CDAL.CommonTranBathSqlPar(sqls))
                {
                    model.isok = "ok";
                    model.msg = "";
                    model.result = "修改订单成功,订单号为:" + ticketCode;
                }
                else
                {
                    model.isok = "fail";
                    model.msg = "修改订单失败，总单修改失败";
                }
                //保存日志信息
                DAL.Post_SysLog_insert("", "", userid, json + "&TotalServiceCharge=" + TotalServiceCharge, "客户修改", ticketCode, "修改");//记录客户的例操作
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Checks a customer's user ID and password through the DAL. On success it returns the
        /// account's openid, AccountNo and AccountName.
        /// </summary>
        public string UserLoginVis(string username, string password, string UserID, string UserPwd)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                DataTable dt = DAL.UserLoginVis(UserID, UserPwd);
                // No matching row means the ID or the password is wrong; the reply does not say
                // which.
                if (dt == null || dt.Rows.Count == 0)
                {
                    model.isok = "fail";
                    model.msg = "请输入正确的账号和密码";
                }
                else
                {
                    // IsLocked is compared as text with "True", the form a boolean takes through
                    // ToString. A locked account fails even when the password matched.
                    if (dt.Rows[0]["IsLocked"].ToString() == "True")
                    {
                        model.isok = "fail";
                        model.msg = "该账号已被锁";
                    }
                    else
                    {
                        model.isok = "ok";
                        SysUserModel m = new MySqlDAL.CustomerModel.SysUserModel();
                        m.openid = dt.Rows[0]["Openid"].ToString();
                        m.UserID = dt.Rows[0]["AccountNo"].ToString();
                        m.UserName = dt.Rows[0]["AccountName"].ToString();
                        
                        model.result = Tools.ModelToJson<MySqlDAL.CustomerModel.SysUserModel>(m);
                    }
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }

        /// <summary>
        /// Changes an account password. The DAL also receives the old password, and zero affected
        /// rows is reported as a wrong old password.
        /// </summary>
        public string UpdateClientAccountInfo(string username, string password, string UserID, string NewPassword, string OldPassword)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                if (DAL.UpdateClientAccountInfo(UserID, NewPassword, OldPassword) > 0)
                {
                    model.msg = "修改密码成功";
                    model.isok = "ok";
                    // A success is written to the system log under the current customer code; a
                    // failure is recorded with Tools.WriteLog instead.
                    DAL.Post_SysLog_insert(_CustomerCode, "", UserID, "修改密码", "修改密码", "", "修改");
                }
                else
                {
                    model.msg = "修改密码失败,请输入正确的旧密码";
                    model.isok = "fail";
                    Tools.WriteLog("【ID:" + UserID + "】", "【密码修改失败】");

                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Removes the openid binding from an account once the DAL matches the login password. The
        /// result handling and logging follow the same pattern as UpdateClientAccountInfo.
        /// </summary>
        public string RelieveWxOpenid(string username, string password, string UserID,string LoginPassword)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                if (DAL.RelieveWxOpenid(UserID, LoginPassword) > 0)
                {
                    model.msg = "解除绑定成功";
                    model.isok = "ok";
                    DAL.Post_SysLog_insert(_CustomerCode, "", UserID, "解除微信绑定", "解除微信绑定", "", "修改");
                }
                else
                {
                    model.msg = "解除绑定失败，请输入正确的密码";
                    model.isok = "fail";
                    Tools.WriteLog("【ID:" + UserID + "】", "【解除绑定失败】");

                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
        /// <summary>
        /// Looks up an account by openid, with the same lock check as UserLoginVis. The returned
        /// model carries only UserID and UserName, not the openid.
        /// </summary>
        public string Get_SysUser_byOpenid(string username, string password, string openid)
        {
            ReturnModel model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model.msg = "接口账号密码有错";
                    model.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model);
                }
                // A missing account gets the same message as a failed login, asking for a correct
                // ID and password.
                DataTable dt = DAL.Get_SysUser_byOpenid(openid);
                if (dt == null || dt.Rows.Count == 0)
                {
                    model.isok = "fail";
                    model.msg = "请输入正确的账号和密码";
                }
                else
                {
                    if (dt.Rows[0]["IsLocked"].ToString() == "True")
                    {
                        model.isok = "fail";
                        model.msg = "该账号已被锁";
                    }
                    else
                    {
                        SysUserModel m = new MySqlDAL.CustomerModel.SysUserModel();
                        m.UserID = dt.Rows[0]["AccountNo"].ToString();
                        m.UserName = dt.Rows[0]["AccountName"].ToString();
                        model.isok = "ok";
                        model.result = Tools.ModelToJson<MySqlDAL.CustomerModel.SysUserModel>(m);
                    }
                }
                return Tools.ModelToJson<ReturnModel>(model);
            }
            catch (Exception ex)
            {
                model.msg = ex.Message;
                model.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model);
            }
        }
    }

}
