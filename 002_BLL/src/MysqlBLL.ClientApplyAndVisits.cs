/*
 * Interface methods that check the caller's interface credentials, call the data layer and return
 * a serialized ReturnModel. They cover payment binding and confirmation for order tickets, order
 * pay state, merchant application listing and review, recommendation records, home banners, sales
 * statistics, client activity, and visit records. Each public method runs
 * CheckInterfaceUserPassword first, then one or more DAL or CDAL calls, then shapes the rows into
 * models or tables and serializes them into result. Any exception is caught and turned into isok
 * "fail" with the exception text in msg. Customer-scoped calls read the instance-wide
 * _CustomerCode rather than a request value.
 */
using MySqlDAL;
using Newtonsoft.Json;
using RdisClass;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlDAL.CommonModel;

namespace BLL
{
    public partial class MysqlBLL
    {
        //sell和box专公用
        #region 通过PayTransaction_id修改微信支付相关信息和订单绑定

        /// <summary>
        /// 订单和微信支付绑定
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="PayTransaction_id"></param>
        /// <param name="PayMoney"></param>
        /// <param name="PayTime"></param>
        /// <param name="PayAttach"></param>
        /// <param name="Paytrade_no"></param>
        /// <returns></returns>
        public string Post_WareHouseOrderTicket_PayUpdate(string username, string password, string PayTransaction_id, decimal PayMoney, string PayTime, string PayAttach,string Paytrade_no)
        {
            // Handles a payment callback for the order whose key is passed in PayAttach. With an
            // empty PayTime and a zero PayMoney, the call only binds PayTransaction_id to the
            // order under the WeChat channel. Otherwise it records the payment, but skips the
            // update when the order already reads as paid, so a repeated notification still
            // answers ok without writing twice. After a successful payment update it runs the fee
            // detail and fee total inserts for the same order.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                // Credentials are checked before any data access. On a mismatch the method returns
                // a fail model at once, and nothing is written or logged.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                // Both conditions must hold for the bind-only path. An empty PayTime with a
                // non-zero PayMoney, or a zero PayMoney with a PayTime, falls through to the full
                // payment branch. A null PayTime is not equal to "" and also takes the payment
                // branch.
                if (PayTime == "" && PayMoney == 0)
                {
                    // The DAL return is treated as an affected-row count: zero means no order
                    // matched, and the result is fail.
                    if (DAL.Post_WareHouseOrderTicket_PayUpdate(PayTransaction_id, PayAttach,"微信") > 0)
                    {
                        returnModel.isok = "ok";
                        Tools.WriteLog("[OK]订单绑定：PayTransaction_id=" + PayTransaction_id + "&PayMoney" + PayMoney + "&PayTime=" + PayTime + "&PayAttach=" + PayAttach, "");
                    }
                    else
                    {
                        returnModel.isok = "fail";
                        Tools.WriteLog("[FAIL]订单绑定：PayTransaction_id=" + PayTransaction_id + "&PayMoney" + PayMoney + "&PayTime=" + PayTime + "&PayAttach=" + PayAttach, "");
                    }
                }
                else
                {
                    // If the order keyed by PayAttach already reads as paid, the method reports ok
                    // without calling the update, the fee inserts or the log.
                    if (DAL.Get_WareHouseOrderTicket_PayState(PayAttach))
                    {
                        returnModel.isok = "ok";
                    }
                    else
                    {
                        // Paytrade_no is passed only on this path; the bind-only call does not
                        // take it.
                        if (DAL.Post_WareHouseOrderTicket_PayUpdate(PayTransaction_id, PayMoney, PayTime, PayAttach,Paytrade_no) > 0)
                        {
                        // These two inserts run only after the payment update reports at least one
                        // row. Their results are not inspected, so ok reflects the payment update
                        // alone.
                        DAL.Post_DeliverTicketCodeDetailFee_Insert(PayAttach, "");
                        DAL.Post_DeliverTicketCodeTotalFee_Insert(PayAttach, "");//更新一次货单的费用详情，只会执行一次
                        returnModel.isok = "ok";
                            Tools.WriteLog("[OK]微信支付：PayTransaction_id=" + PayTransaction_id + "&PayMoney" + PayMoney + "&PayTime=" + PayTime + "&PayAttach=" + PayAttach, "");
                        }
                        else
                        {
                            returnModel.isok = "fail";
                            Tools.WriteLog("[FAIL]微信支付：PayTransaction_id=" + PayTransaction_id + "&PayMoney" + PayMoney + "&PayTime=" + PayTime + "&PayAttach=" + PayAttach, "");
                        }
                    }
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                // The exception text is appended to the log line and also returned in msg.
                Tools.WriteLog("[FAIL]微信支付：PayTransaction_id=" + PayTransaction_id + "&PayMoney" + PayMoney + "&PayTime=" + PayTime + "&PayAttach=" + PayAttach + "\r\n&Message=" + message.Message, "");
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }


        /// <summary>
        /// 修改订单支付情况
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="orderTicket"></param>
        /// <returns></returns>
        public string Post_WareHouseOrderTicket_PayStateUpdate(string username, string password, string state, string orderTicket)
        {
            // Sets the pay state of one order ticket directly from the caller's state string,
            // without reading the current state first. Zero affected rows gives fail with a
            // submit-failed message.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                if (DAL.Post_WareHouseOrderTicket_PayStateUpdate(state, orderTicket) > 0)
                {
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "数据提交失败";
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        public string Get_WareHouseOrderTicket_ByPayTransaction_id(string username, string password, string PayTransaction_id)
        {
            // Looks up order rows by PayTransaction_id and returns them as a JSON table in result.
            // A null table and an empty one are both reported as fail with a not-found message,
            // not as an empty list.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }

                DataTable dt = new DataTable();
                dt = DAL.Get_WareHouseOrderTicket_ByPayTransaction_id(PayTransaction_id);
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "未查询到相关信息";
                }
                else
                {
                    returnModel.isok = "ok";
                    returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        #endregion

        //申请库相关------------------------------------------------------------------------------------
        #region 获取商户申请列表
        public string Get_ClientApply(string username, string password, string Type, string userid)
        {
            // Returns the merchant application list filtered by Type and userid. Each row is
            // mapped through the ClientApplayCheckTableModel row constructor, and the list is
            // serialized into result. No rows means fail with a no-information message, so callers
            // see fail rather than an empty array.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }

                DataTable dt = new DataTable();
                dt = DAL.Get_ClientApply(Type, userid);
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "无信息";
                }
                else
                {
                    List<ClientApplayCheckTableModel> clientApplayCheckTableModels = new List<ClientApplayCheckTableModel>();
                    ClientApplayCheckTableModel clientApplayCheckTableModel;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        clientApplayCheckTableModel = new ClientApplayCheckTableModel(dt.Rows[i]);
                        clientApplayCheckTableModels.Add(clientApplayCheckTableModel);
                    }
                    returnModel.isok = "ok";
                    returnModel.result = Tools.ModelToJson<ClientApplayCheckTableModel>(clientApplayCheckTableModels);
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        /// <summary>
        /// Same output shape as Get_ClientApply, but the filters arrive as one JSON object
        /// deserialized into ClientApplyQuery. The area is resolved from the query's UserID before
        /// the query runs, and both are handed to the DAL together. Malformed JSON or a failing
        /// lookup ends in the catch and returns fail with the exception message.
        /// </summary>
        public string Get_ClientApplyV2(string username, string password, string json)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                MySqlDAL.ClassQueryModel.ClientApplyQuery clientApplyQuery = Tools.JsonToModel2Single<MySqlDAL.ClassQueryModel.ClientApplyQuery>(json);
                string Area = Get_Area_ByUserid(clientApplyQuery.UserID);
                DataTable dt = new DataTable();
                dt = DAL.Get_ClientApplyV2(clientApplyQuery, Area);
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "无信息";
                }
                else
                {
                    List<ClientApplayCheckTableModel> clientApplayCheckTableModels = new List<ClientApplayCheckTableModel>();
                    ClientApplayCheckTableModel clientApplayCheckTableModel;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        clientApplayCheckTableModel = new ClientApplayCheckTableModel(dt.Rows[i]);
                        clientApplayCheckTableModels.Add(clientApplayCheckTableModel);
                    }
                    returnModel.isok = "ok";
                    returnModel.result = Tools.ModelToJson<ClientApplayCheckTableModel>(clientApplayCheckTableModels);
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }

        #endregion
        #region 商家申请审核
        /// <summary>
        /// Writes the review result (CheckState, reviewer userid, CheckNote) for the application
        /// with the given ID. Zero affected rows, for example when the ID no longer matches,
        /// returns fail with a message asking the user to refresh and retry.
        /// </summary>
        public string Post_ClientTable_Update(string username, string password, string ID, string CheckState, string userid, string CheckNote)//与 业务商家申请提交 一起使用
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                //更新商家申请表
                if (DAL.Post_ClientTable_Update(ID, CheckState, userid, CheckNote) > 0)
                {
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "商家审核失败，请刷新页面后再次操作";
                }
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        /// <summary>
        /// Records who recommended a newly registered client, based on the application row with
        /// ApplyID. A non-positive id, or an id with no application row, writes nothing, and only
        /// the first matching row is read. When RecommenderType is 1, RecommenderID is looked up as
        /// an AccountNo in ClientAccountInfo to find a ClientNo. If one is found, that client's
        /// ResponsiblePersonName is read from ClientInfo. For any other type, or when no account
        /// matches, both values are stored as empty strings. The id returned by the insert is
        /// discarded.
        /// </summary>
        private void Post_ClientRecommendation(int ApplyID,string AddUser,string RegistClientNo, string CustomerCode)
        {
            if(ApplyID<=0) { return; }
            Hashtable hashtable = new Hashtable();
            hashtable["ID"] = ApplyID;
            DataTable dt_ClientApplayCheckTable = CDAL.CommonSingleTableList("ClientApplayCheckTable", hashtable);//登记的商家将
            if (dt_ClientApplayCheckTable == null || dt_ClientApplayCheckTable.Rows.Count == 0){}
            else
            {
                string RecommendClientNo = "";
                string ResponsiblePersonNameConnect = "";
                ClientApplayCheckTableModel clientApplayCheckTableModel = new ClientApplayCheckTableModel(dt_ClientApplayCheckTable.Rows[0]);
                if(clientApplayCheckTableModel.RecommenderType  == 1)//推荐人账号
                {
                    // Both lookups are scoped by CustomerCode, so an account number under another
                    // customer code does not resolve.
                    RecommendClientNo = CDAL.CommonSingleTableSingleColums("ClientAccountInfo", "ClientNo", new Hashtable() { { "AccountNo", clientApplayCheckTableModel.RecommenderID }, { "CustomerCode", CustomerCode } });
                    // The second lookup is skipped when the first returns an empty string, which
                    // leaves ResponsiblePersonNameConnect empty.
                    if(RecommendClientNo != "")
                    {
                        ResponsiblePersonNameConnect= CDAL.CommonSingleTableSingleColums("ClientInfo", "ResponsiblePersonName", new Hashtable() { { "ClientNo", RecommendClientNo }, { "CustomerCode", CustomerCode } });
                    }
                }
                
                Hashtable hashtable_ClientRecommendation = new Hashtable();
                hashtable_ClientRecommendation["CustomerCode"] = CustomerCode;
                hashtable_ClientRecommendation["RegistClientNo"] = RegistClientNo;
                hashtable_ClientRecommendation["RecommendClientNo"] = RecommendClientNo;
                hashtable_ClientRecommendation["RecommendAccount"] = clientApplayCheckTableModel.RecommenderID;
                hashtable_ClientRecommendation["ApplyID"] = ApplyID;
                hashtable_ClientRecommendation["RecommendType"] = clientApplayCheckTableModel.RecommenderType;
                hashtable_ClientRecommendation["ResponsiblePersonNameAdd"] = AddUser;
                hashtable_ClientRecommendation["ResponsiblePersonNameConnect"] = ResponsiblePersonNameConnect;
                // AddTime is taken from the server's local clock.
                hashtable_ClientRecommendation["AddTime"] = System.DateTime.Now;
                CDAL.CommonInsert_returnId("ClientRecommendation", hashtable_ClientRecommendation);
            }
        }

        #endregion
        #region 首页滚动图
        public string Get_PhoneHomeBanner(string username, string password, string userid)
        {
            // Returns home-page banner entries for userid, copying five columns of each row into a
            // PhoneHomeBannerTableModel. Unlike the application lists, an empty table yields ok
            // with an empty array. A null table would throw on dt.Rows and end as fail.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_PhoneHomeBanner(userid);
                List<PhoneHomeBannerTableModel> phoneHomeBannerTableModels = new List<PhoneHomeBannerTableModel>();
                PhoneHomeBannerTableModel phoneHomeBannerTableModel;
                foreach (DataRow row in dt.Rows)
                {
                    phoneHomeBannerTableModel = new PhoneHomeBannerTableModel();
                    phoneHomeBannerTableModel.Type = DataHelper.ToStringNew(row["Type"]);
                    phoneHomeBannerTableModel.BannerUrl = DataHelper.ToStringNew(row["BannerUrl"]);
                    phoneHomeBannerTableModel.ActiveName = DataHelper.ToStringNew(row["ActiveName"]);
                    phoneHomeBannerTableModel.ClieckType = DataHelper.ToStringNew(row["ClieckType"]);
                    phoneHomeBannerTableModel.MainEditID = DataHelper.ToStringNew(row["MainEditID"]);
                    phoneHomeBannerTableModels.Add(phoneHomeBannerTableModel);

                }
                returnModel.isok = "ok";
                returnModel.result = Tools.ModelToJson<PhoneHomeBannerTableModel>(phoneHomeBannerTableModels);
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------
       
        #region---销售统计-----------------------
        //销售统计----------------------
       
		public string Get_GoodsSale_Statistics(string username, string password, string Userid, string BeginDate, string EndDate, string days,string CategoryName,string area)
        {
            // Returns sales statistics for a date range. A recognised days value replaces
            // BeginDate and EndDate. With no category and no area, raw sale rows are aggregated
            // per client area in memory. Otherwise the DAL's own statistics table is returned as
            // is.
            ReturnModel returnModel = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }

                // An empty days, the value 10000, or any number other than 0, 1, 7 and 30 keeps
                // the caller's dates. Each window starts at a midnight and ends at a later
                // midnight. With today as the 10th: 0 gives 10th to 11th, 1 gives 9th to 10th
                // (yesterday only), 7 gives 4th to 11th, and 30 gives the 29 days before today
                // plus today. The dates are formatted with DateTime.ToString, so their text
                // follows the current culture.
                if (days != "" && DataHelper.ToInt(days) != 10000)
                {
                    switch (DataHelper.ToInt(days))
                    {
                        case 0:
                            BeginDate = System.DateTime.Now.Date.ToString();
                            EndDate = System.DateTime.Now.AddDays(1).Date.ToString();
                            break;
                        case 1:
                            BeginDate = System.DateTime.Now.AddDays(-1).Date.ToString();
                            EndDate = System.DateTime.Now.Date.ToString();
                            break;
                        case 7:
                            BeginDate = System.DateTime.Now.AddDays(-6).Date.ToString();
                            EndDate = System.DateTime.Now.AddDays(1).Date.ToString();
                            break;
                        case 30:
                            BeginDate = System.DateTime.Now.AddDays(-29).Date.ToString();
                            EndDate = System.DateTime.Now.AddDays(1).Date.ToString();
                            break;
                        default:
                            break;
                    }
                }

                DataTable dt2 = new DataTable();
                if(CategoryName=="" && area == "")
                {
                    // Only the two dates reach the DAL here; Userid is used solely in the filtered
                    // branch.
                    DataTable sell= DAL.Get_GoodsSale_Statistics_XSNum(BeginDate, EndDate);
                    // Groups sale rows by ClientArea. Quantity, DiscountAmount and BuyAmount are
                    // summed, while DiscountPrice is a plain average over the rows, not weighted
                    // by quantity. Field<decimal> throws on a DBNull value in these columns, which
                    // ends in the catch.
                    var q = from r in sell.AsEnumerable() group r by new { ClientArea = r.Field<string>("ClientArea") } into x select new { x.Key.ClientArea, Quantity = x.Sum(c => c.Field<decimal>("Quantity")), DiscountAmount = x.Sum(c => c.Field<decimal>("DiscountAmount")), DiscountPrice = x.Average(c => c.Field<decimal>("DiscountPrice")), BuyAmount = x.Sum(c => c.Field<decimal>("BuyAmount")) };
                    // The column order here must match the positional values passed to
                    // dt2.Rows.Add below.
                    dt2.Columns.Add("ClientArea", typeof(string));
                    dt2.Columns.Add("Quantity", typeof(decimal));
                    dt2.Columns.Add("DiscountAmount", typeof(decimal));
                    dt2.Columns.Add("DiscountPrice", typeof(decimal));
                    dt2.Columns.Add("scount", typeof(int));
                    dt2.Columns.Add("BuyAmount", typeof(decimal));
                    dt2.Columns.Add("ProfitAmount", typeof(decimal));

                    foreach (var d in q)
                    {
                        // For each area, the raw rows are reselected with a DataTable filter
                        // expression and grouped by TicketCode. So scount is the number of
                        // distinct tickets in that area, not the number of sale lines: three lines
                        // on two tickets give 2. Single quotes in the area name are doubled so the
                        // name stays inside the filter's quoted literal.
                        var h= from r in sell.Select("ClientArea='"+ (d.ClientArea ?? "").Replace("'", "''") + "'").AsEnumerable() group r by new { TicketCode = r.Field<string>("TicketCode") } into x select x;
                        int scount = h.Count();
                        // Each figure is rounded by formatting it to two decimals and parsing it
                        // back. ProfitAmount is DiscountAmount minus BuyAmount, e.g. 120.50 minus
                        // 100.00 gives 20.50.
                        dt2.Rows.Add(d.ClientArea, DataHelper.ToDecimal(d.Quantity.ToString("F2")), DataHelper.ToDecimal(d.DiscountAmount.ToString("F2")), DataHelper.ToDecimal(d.DiscountPrice.ToString("F2")), scount, DataHelper.ToDecimal(d.BuyAmount.ToString("F2")), DataHelper.ToDecimal((d.DiscountAmount-d.BuyAmount).ToString("F2")));
                    }
                }
                else
                {
                    // When either filter is given, the DAL result becomes dt2 directly. Its
                    // columns are then whatever that query returns, not the seven built above.
                    dt2 = DAL.Get_GoodsSale_Statistics(Userid, BeginDate, EndDate, CategoryName, area);
                }




                returnModel.isok = "ok";
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt2);
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
      
        #endregion
        #region------销售人员拜访记录-----
        /// <summary>
        /// Lists clients with their activity state for sales follow-up. The DAL rows are mapped to
        /// ClientIsActiveModel, then either summarised per area (Type "统计") or filtered, sorted and
        /// paged as a detail list. The days argument defaults to "不指定" and is passed to the DAL
        /// unchanged.
        /// </summary>
        public string Get_Client_IsActive(string username, string password,string Type,string XsUserid,string XsUserName,string Area,string ClientName,string Sort,string ClientState, int skipsize, int pagessize, string days= "不指定")
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_Client_IsActive(XsUserid, ClientName, XsUserName, Area, days);
               
                List<MySqlDAL.Model.ClientIsActiveModel> clientIsActiveModels = new List<MySqlDAL.Model.ClientIsActiveModel>();
                clientIsActiveModels = Tools.DataTableToListModel<MySqlDAL.Model.ClientIsActiveModel>(dt);
                if (Type == "统计")
                {
                    // In summary mode the model's fields are reused as counters. ClientNo holds
                    // the number of clients in the area as text. lastDay is then overwritten with
                    // the count of clients whose Cstate is exactly "活跃".
                    var q = clientIsActiveModels.GroupBy(x => x.ClientArea).Select(x => new MySqlDAL.Model.ClientIsActiveModel() { ClientArea = x.Key, ClientNo = x.Count().ToString()}).ToList();
                    if (q != null)
                    {
                        foreach (var s in q)
                        {
                            s.lastDay = clientIsActiveModels.Where(x => x.ClientArea == s.ClientArea && x.Cstate == "活跃").Count();
                            // Visited clients are matched with Contains, so a state such as
                            // "不活跃/已拜访" counts as visited. ResponsiblePersonName ends up as
                            // visited/active/total: 3 visited, 4 active and 10 clients give
                            // "3/4/10".
                            int k = clientIsActiveModels.Where(x => x.ClientArea == s.ClientArea && x.Cstate.Contains("已拜访")).Count();
                            s.ResponsiblePersonName = k + "/" + s.lastDay + "/" + s.ClientNo;

                        }
                    }
                    // A row named "全部" carries the same three counts over all clients. It is
                    // inserted at index 0, so it comes before every per-area row.
                    var r =new MySqlDAL.Model.ClientIsActiveModel();
                    r.ClientArea = "全部";
                    r.ResponsiblePersonName = clientIsActiveModels.Where(x => x.Cstate.Contains("已拜访")).Count() + "/" + clientIsActiveModels.Where(x => x.Cstate == "活跃").Count() + "/" + clientIsActiveModels.Count();
                    q.Insert(0,r);
                    returnModel.isok = "ok";
                    returnModel.result = Tools.ModelToJson<MySqlDAL.Model.ClientIsActiveModel>(q);

                }
                else
                {
                    List<MySqlDAL.Model.ClientIsActiveModel> clientIsActiveModels2 = new List<MySqlDAL.Model.ClientIsActiveModel>();
                    
                    // Only the three listed states filter the list; any other ClientState,
                    // including an empty one, keeps every client. The "已拜访下不活跃" option matches the
                    // stored state "不活跃/已拜访" exactly.
                    if (ClientState == "活跃")
                    {
                        clientIsActiveModels = clientIsActiveModels.Where(x => x.Cstate == "活跃").ToList();
                    }else if(ClientState == "不活跃")
                    {
                        clientIsActiveModels = clientIsActiveModels.Where(x => x.Cstate == "不活跃").ToList();
                    }
                    else if (ClientState == "已拜访下不活跃")
                    {
                        clientIsActiveModels = clientIsActiveModels.Where(x => x.Cstate == "不活跃/已拜访").ToList();
                    }

                    // Any Sort value other than "升序" sorts by lastDay descending.
                    if (Sort == "升序")
                    {
                        clientIsActiveModels = clientIsActiveModels.OrderBy(x => x.lastDay).ToList();
                    }
                    else
                    {
                        clientIsActiveModels =clientIsActiveModels.OrderByDescending(x => x.lastDay).ToList();
                    }

                    // Paging happens after filtering and sorting, so a page is a slice of the
                    // ordered list. skipsize counts rows, not pages: skipsize 20 with pagessize 10
                    // returns rows 21 to 30. A pagessize of zero or less returns the whole list.
                    if (pagessize > 0)
                    {
                        clientIsActiveModels = clientIsActiveModels.Skip(skipsize).Take(pagessize).ToList();
                    }
                    returnModel.isok = "ok";
                    returnModel.result = Tools.ModelToJson<MySqlDAL.Model.ClientIsActiveModel>(clientIsActiveModels);

                }

                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }


        public string Post_ClientVisitBySalesPerson_Insert(string username, string password, string jsonModel)
        {
            // Saves one sales visit record sent as JSON. Its validity flag is computed from the
            // customer code and ClientNo and stored with the record. When the insert succeeds and
            // the flag equals "有效", the client's responsible person is set to the visiting
            // account.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                MySqlDAL.Model.ClientVisitBySalesPersonModel m = Tools.JsonToModel2Single<MySqlDAL.Model.ClientVisitBySalesPersonModel>(jsonModel);
                // CustomerCode comes from the instance-wide _CustomerCode, not from the request.
                string CustomerCode = _CustomerCode;

                // Any IsValid value sent in the JSON is replaced here. Because the check runs
                // before the insert, it sees the stored visits as they were before this one.
                m.IsValid = DAL.Get_ClientVisitBySalesPerson_IsExist(CustomerCode, m.ClientNo);

                if (DAL.Post_ClientVisitBySalesPerson_Insert(m, CustomerCode) > 0)
                {
                    if (m.IsValid == "有效")
                    {
                        // The return value of this update is not checked; ok is returned once the
                        // visit row is in.
                        DAL.Post_ClientInfo_UpdateResponsiblePersonName(m.ClientNo, m.VisitAccount);
                    }
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "提交失败";
                }

                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        public string Get_ClientInfo_Visit(string username, string password, string ClientNo, string Type)
        {
            // Returns one client's contact persons, visit records and purchased goods as a
            // three-table data set in result.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                DataSet ds=new DataSet();
              
               
                // Each DAL table is copied before it is renamed and added. The copy is a detached
                // table that can join ds even if the DAL's table already belongs to another
                // DataSet, which would otherwise throw, and renaming it leaves the DAL's table
                // untouched. The names person, record and goods become the keys in the serialized
                // result.
                DataTable dtp= DAL.Get_ClientInfo_Visit_Person(ClientNo).Copy();
                dtp.TableName = "person";
                DataTable dtr = DAL.Get_ClientInfo_Visit_Record(ClientNo).Copy(); ;
                dtr.TableName = "record";
                DataTable dtg =DAL.Get_ClientInfo_Visit_PurchaseGoods(ClientNo).Copy();
                dtg.TableName = "goods";

                ds.Tables.Add(dtp);
                ds.Tables.Add(dtr);
                ds.Tables.Add(dtg);

                returnModel.isok = "ok";
                returnModel.result = Tools.DataSetToJson(ds);
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
       
        
         /// <summary>
         /// 销售人员拜访退货统计
         /// </summary>
         /// <param name="username"></param>
         /// <param name="password"></param>
         /// <param name="userid"></param>
         /// <param name="BeginDate"></param>
         /// <param name="EndDate"></param>
         /// <returns></returns>
        public string Get_SalesReturnVisitStatisticsPro(string username, string password, string userid, string BeginDate, string EndDate)
        {
            // Builds sales visit and return statistics for a date range as three named tables.
            // Detail and Total are scoped by the instance's _CustomerCode, while the new-client
            // table is queried by dates alone.
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnModel);//未经验证，返回
                }
                string CustomerCode = _CustomerCode;

                DataSet ds = new DataSet();
                //人员详情
                DataTable dt= DAL.Get_SalesReturnVisitStatisticsPro(CustomerCode,BeginDate, EndDate).Copy();
                // The names Detail, Total and AddClient become the keys in the serialized result.
                dt.TableName = "Detail";
                //总计
                DataTable dt2 = DAL.Get_SalesReturnVisitStatistics_Total(CustomerCode, BeginDate, EndDate).Copy();
                dt2.TableName = "Total";
                //新商家
                DataTable dt3 = DAL.GetAddClient(BeginDate, EndDate).Copy();
                dt3.TableName = "AddClient";

                // Total is added first, ahead of Detail, even though Detail is queried first;
                // AddClient is added last.
                ds.Tables.Add(dt2);
                ds.Tables.Add(dt);
                ds.Tables.Add(dt3);

                returnModel.isok = "ok";
                returnModel.result = Tools.DataSetToJson(ds);
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
            catch (Exception message)
            {
                returnModel.msg = message.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnModel);
            }
        }
        #endregion
    }
}
