/*
 * Handles sales-side order intake, client store maintenance, order queries and service-fee
 * calculation over the MySQL data layer. Most public methods check the interface account with
 * CheckInterfaceUserPassword, do their work through DAL or CDAL, and return a ReturnModel
 * serialized to JSON whose isok is "ok" or "fail". Post_UploadOrder is the longest path. It parses
 * the goods JSON, refuses repeat submissions through a Redis set-if-absent keyed by the client,
 * and resolves store and account. It then builds and inserts the ticket header, inserts detail
 * rows and common-goods records, pushes a WeChat message and writes a system log. Shared state is
 * the _CustomerCode field, which scopes store lookups, ticket numbering and the Redis key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    public partial class MysqlBLL
    {
        #region 销售代下单，新建订单
        public string Post_UploadOrder(string username, string password, string ClientNo, string ClientName, string StoreNo, string des, string userid, string json,string TotalServiceCharge)
        {
            // Every exit, including the catch, ends at the Loop label, which serializes this
            // single model.
            ReturnModel RM = new ReturnModel();
            try
            {

                // A failed credential check jumps straight to serialization, so nothing is parsed,
                // locked or written.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }

                // Stays empty on every failure path, so the system log written after the insert
                // attempt records an empty ticket code when the header insert fails.
                string ticketcode = "";
                //订单明细
                List<MySqlDAL.Model.GoodsDetailsModel> goodslist = Tools.JsonToModel2<MySqlDAL.Model.GoodsDetailsModel>(json);
                // Null or empty goods input is rejected before the Redis entry is set, so an empty
                // submission does not block a later real one.
                if (goodslist == null || goodslist.Count == 0)
                {
                    RM.msg = "提交数据为空";
                    RM.isok = "fail";
                    goto Loop;
                }
                //防止重复下单
                string getret = RedisBLL.SetValueWhenNotExist(_CustomerCode, ClientNo, ClientNo, 3);
                // The Redis call is keyed by _CustomerCode and ClientNo. A non-empty return is
                // treated as an existing entry for this client, and the order is refused as a
                // repeat submission without touching the database.
                if (!string.IsNullOrEmpty(getret))
                {
                    RM.msg = "提交失败【重复提交】，请至单据列表查看是否下单成功";
                    RM.isok = "fail";
                    goto Loop;
                }

                #region 订单头
                //订单头
                MySqlDAL.Model.WareHouseOrderTicketModel TicketModel = new MySqlDAL.Model.WareHouseOrderTicketModel();
                TicketModel.ClientNo = ClientNo;
                TicketModel.ClientName = ClientName;
                //获取商家地区、地址 
                string AccountNo = "";
                // Fills store data from the first ClientStore row for _CustomerCode and StoreNo,
                // and sets AccountNo from the store-account link table, or to "" when there is no
                // link.
                MySqlDAL.CommonModel.ClientStoreInfoModel cstemp = GetClientStoreInfoModel(StoreNo, _CustomerCode, out AccountNo);
                // Rejects the order when StoreNo is empty or the found store has an empty area.
                // The header is only filled after this check passes.
                if (StoreNo == "" || cstemp.ClientArea == "")
                {
                    ticketcode = "";
                    RM.isok = "fail";
                    RM.msg = "下单失败，未找到相关门店信息，请至小程序中下单";
                    goto Loop;
                }

                TicketModel.ClientArea = cstemp.ClientArea;
                TicketModel.Address = cstemp.Address;
                TicketModel.CustomerCode = _CustomerCode;
                TicketModel.StoreNo = StoreNo;

                // With no store-account link, falls back to the client's account number. AccountNo
                // is used only when recording common goods further down.
                if (AccountNo == "")
                {
                    AccountNo = DAL.GetClientAccountNoByClient(ClientNo);
                }
                TicketModel.TicketType = "销售代下单";
                TicketModel.State = "未处理";
                // AddDate and AddTime both use DateTime.Now.ToString(), so their text format
                // follows the server's current culture.
                TicketModel.AddDate = DateTime.Now.ToString();
                TicketModel.AddName = userid;
                TicketModel.AddTime = DateTime.Now.ToString();
                TicketModel.Note = des;
                // Totals are computed from the submitted lines as they arrive. No prices are
                // re-read from the database here.
                TicketModel.TotalQty = goodslist.Sum(x => x.BuyNumber).ToString();
                TicketModel.TotalSaleAmount = goodslist.Sum(x => x.BuyNumber * x.SalePrice).ToString();
                // TicketCode and TicketCodeTic come from two separate DAL generators. TicketCode
                // is the key that the detail rows, the reply text, the WeChat push and the log
                // use.
                TicketModel.TicketCode = DAL.Get_TicketCode();
                TicketModel.TicketCodeTic = DAL.Create_WareHouseOrderTicket_TicketCode_CustomerCode(_CustomerCode);
                // A submitted charge that ToDecimal turns into zero makes the server recompute the
                // fee from the goods lines, and the inputs and result are written to the log. Any
                // non-zero submitted charge is stored as given.
                if (MySqlDAL.DataHelper.ToDecimal(TotalServiceCharge) == 0)
                {
                    TotalServiceCharge = GET_ComputeServiceFee(userid, ClientNo, goodslist).ToString();
                    Tools.WriteLog("触发服务费重新计算[销售]：ClientNo" + ClientNo + "&ClientName=" + ClientName + "&userid=" + userid + "&json=" + json + "&TotalServiceCharge=" + TotalServiceCharge, "");
                }
                TicketModel.TotalServiceCharge = TotalServiceCharge;
                // TotalMoney is sale amount minus service charge. A charge larger than the sales
                // total yields a negative value.
                TicketModel.TotalMoney = MySqlDAL.DataHelper.ToStringNew(MySqlDAL.DataHelper.ToDecimal(TicketModel.TotalSaleAmount) - MySqlDAL.DataHelper.ToDecimal(TicketModel.TotalServiceCharge));
                ticketcode = TicketModel.TicketCode;
                // A fresh CustomerDAL is created just for this lookup. The same pattern is used in
                // the loop below.
                TicketModel.ResponsiblePersonName = new MySqlDAL.CustomerDAL().GetClientResponsiblePersonName(TicketModel.ClientNo);
                #endregion
                //插入表
                if (DAL.Post_WareHouseOrderTicket_Insert(TicketModel) > 0)
                {
                    // The category table is loaded once before the loop and passed to
                    // Get_ParentGoodsCategory for every line, instead of being queried per line.
                    DataTable dtcr = DAL.Get_GoodsCategory_list();

                    //订单明细
                    foreach (MySqlDAL.Model.GoodsDetailsModel info in goodslist)
                    {
                        MySqlDAL.Model.WareHouseOrderTicketDetailModel orderDetailModel = new MySqlDAL.Model.WareHouseOrderTicketDetailModel();
                        orderDetailModel.TicketCode = TicketModel.TicketCode;
                        orderDetailModel.GoodsCode = info.GoodsCode;
                        orderDetailModel.GoodsName = info.GoodsName;
                        // Name and ID are looked up in two separate scans of the same table, both
                        // matched by the line's CategoryName.
                        orderDetailModel.ParentCagegoryName = Get_ParentGoodsCategory(info.CategoryName, false, dtcr);
                        orderDetailModel.ParentCagegoryID = Get_ParentGoodsCategory(info.CategoryName, true, dtcr);
                        orderDetailModel.CagegoryID = info.CagegoryID;
                        orderDetailModel.CategoryName = info.CategoryName;
                        orderDetailModel.SpecificationID = info.DictCode;
                        orderDetailModel.DictContent = info.DictContent;
                        orderDetailModel.Quantity = info.BuyNumber.ToString();
                        orderDetailModel.SalePrice = info.SalePrice.ToString();
                        // No discount is applied on this path: DiscountPrice repeats SalePrice,
                        // and DiscountAmount repeats SaleAmount on the next lines.
                        orderDetailModel.DiscountPrice = info.SalePrice.ToString();
                        orderDetailModel.SaleAmount = (info.BuyNumber * info.SalePrice).ToString();
                        orderDetailModel.DiscountAmount = orderDetailModel.SaleAmount;
                        // Buyprice is read per goods code for the customer, so each line costs one
                        // more DAL query.
                        orderDetailModel.Buyprice = DAL.GetGoodsBalancePrice(_CustomerCode, info.GoodsCode);
                        // The return value of the detail insert is not inspected. The outcome
                        // reported to the caller depends only on the header insert above.
                        DAL.Post_WareHouseOrderTicketDetail_Insert(orderDetailModel);
                        //常购入库
                        if (!new MySqlDAL.CustomerDAL().Get_ClientCommonGoods_IsExist(info.GoodsCode, AccountNo))
                        {
                            // Adds the goods to the account's common-goods list only when it is
                            // not already there, marked with source "购买" and the order's StoreNo.
                            new MySqlDAL.CustomerDAL().Post_ClientCommonGoods_Insert(info.GoodsCode, info.GoodsName, AccountNo, _CustomerCode, "购买", StoreNo);
                        }
                    }

                    // The success fields are set before the WeChat push. If the push throws, the
                    // catch overwrites isok and msg with a failure even though header and details
                    // are already saved, and the system log call is skipped.
                    RM.isok = "ok";
                    RM.msg = TicketModel.TotalMoney;
                    RM.result = "下单成功,订单号为:" + TicketModel.TicketCode;

                    //下单后推送消息
                    BLL.WxHelpBLL wbll = new WxHelpBLL();
                    // The push reuses the interface credentials and runs only after a successful
                    // header insert.
                    wbll.SendMsgWx_AfterPurchaseGoods(username, password, TicketModel.TicketCode, userid, "销售", "下单");
                }
                else
                {
                    // Header insert failed: no detail rows are written, but the system log below
                    // is still written with an empty ticket code.
                    ticketcode = "";
                    RM.isok = "fail";
                    RM.msg = "下单失败，总单保存失败";
                }

                //日志记录
                DAL.Post_SysLog_insert(ClientNo, ClientName, userid, json + "&TotalServiceCharge=" + TotalServiceCharge, "销售代下单", ticketcode, "插入");

            }
            catch (Exception ex)
            {
                // The exception text becomes the reply message. Execution then falls through to
                // the Loop label to serialize.
                RM.msg = ex.Message;
                RM.isok = "fail";
            }
        // Shared exit for the early goto jumps, the normal path and the catch.
        Loop:
            return Tools.ModelToJson<ReturnModel>(RM);
        }
        //获取父品名
        private string Get_ParentGoodsCategory(string CategoryName, bool isID, DataTable dt)
        {
            // Scans every row without stopping, so when several rows share the category name the
            // last one wins. No match returns "".
            string result = "";
            foreach (DataRow dr in dt.Rows)
            {
                // Matching is an exact, case-sensitive string comparison on CategoryName.
                if (dr["CategoryName"].ToString() == CategoryName)
                {
                    if (isID)
                        result = dr["ParentCagegoryID"].ToString();
                    else
                        result = dr["ParentCagegoryName"].ToString();
                }
            }
            return result;
        }
        /// <summary>
        /// Reads store data and its linked account number. Both queries filter on the _CustomerCode
        /// field together with StoreNo.
        /// </summary>
        private MySqlDAL.CommonModel.ClientStoreInfoModel GetClientStoreInfoModel(string StoreNo, string CustomerCode, out string AccountNo)
        {
            AccountNo = "";
            Hashtable paramht = new Hashtable();
            paramht["CustomerCode"] = _CustomerCode;
            paramht["StoreNo"] = StoreNo;
            DataTable dt = CDAL.CommonSingleTableList("ClientStore", paramht);
            MySqlDAL.CommonModel.ClientStoreInfoModel info = new MySqlDAL.CommonModel.ClientStoreInfoModel();
            // Only the first matching row is used. With no row, the model keeps the defaults of a
            // freshly created object.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                info.ClientNo = MySqlDAL.DataHelper.ToStringNew(row["ClientNo"]);
                info.StoreNo = MySqlDAL.DataHelper.ToStringNew(row["StoreNo"]);
                info.StoreName = MySqlDAL.DataHelper.ToStringNew(row["StoreName"]);
                info.Address = MySqlDAL.DataHelper.ToStringNew(row["Address"]);
                // Column names differ from model names here: Area goes to ClientArea and Tel goes
                // to TelNo.
                info.ClientArea = MySqlDAL.DataHelper.ToStringNew(row["Area"]);
                info.TelNo = MySqlDAL.DataHelper.ToStringNew(row["Tel"]);
                info.StoreUser = MySqlDAL.DataHelper.ToStringNew(row["StoreUser"]);
            }
            // The same filter (CustomerCode and StoreNo) is reused for the link table, and
            // AccountNo is taken from its first row.
            DataTable dt2 = CDAL.CommonSingleTableList("ClientStoreAccountNo", paramht);
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                AccountNo = MySqlDAL.DataHelper.ToStringNew(dt2.Rows[0]["AccountNo"]);
            }
            return info;
        }
        /// <summary>
        /// Makes sure a client has a store and a link between its main account and a store. Returns
        /// false when the client record is missing or an insert fails. All steps are gathered into
        /// msg and written as one log entry.
        /// </summary>
        private bool InitClientStoreInfo(string ClientNo, string CustomerCode, string UserID)
        {
            bool result = true;
            string msg = "新商家初始化门店信息【" + CustomerCode + "】【" + ClientNo + "】【" + UserID + "】；";
            Hashtable paramht = new Hashtable();
            paramht["ClientNo"] = ClientNo;
            paramht["CustomerCode"] = CustomerCode;
            // Looks up the client record by ClientNo and CustomerCode. Its address and area become
            // both the store match key and the data for a new store.
            DataTable dt = CDAL.CommonSingleTableList("ClientInfo", paramht);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // Address and Area are added to the filter, so an existing store only counts when
                // it matches the client's current address and area. A client whose address changed
                // gets a new store.
                paramht["Address"] = MySqlDAL.DataHelper.ToStringNew(row["Address"]);
                paramht["Area"] = MySqlDAL.DataHelper.ToStringNew(row["ClientArea"]);
                string storeno = CDAL.CommonSingleTableSingleColums("ClientStore", "StoreNo", paramht);
                // An empty result means no matching store, so one is created from the client
                // record with enabled set to "是" and the audit state set to "已通过".
                if (storeno == "")
                {
                    Hashtable paramht1 = new Hashtable();
                    paramht1["StoreName"] = MySqlDAL.DataHelper.ToStringNew(row["ClientName"]);
                    paramht1["Address"] = MySqlDAL.DataHelper.ToStringNew(row["Address"]);
                    paramht1["Area"] = MySqlDAL.DataHelper.ToStringNew(row["ClientArea"]);
                    paramht1["Tel"] = MySqlDAL.DataHelper.ToStringNew(row["TelNo"]);
                    paramht1["StoreUser"] = MySqlDAL.DataHelper.ToStringNew(row["TelPerson"]);
                    paramht1["CustomerCode"] = CustomerCode;
                    paramht1["ClientNo"] = MySqlDAL.DataHelper.ToStringNew(row["ClientNo"]);
                    paramht1["IsEnable"] = "是";
                    paramht1["AuditorState"] = "已通过";
                    paramht1["AuditorTime"] = DateTime.Now;
                    paramht1["Auditor"] = UserID;
                    paramht1["AuditorNote"] = "资料建档，自动通过";
                    paramht1["AddTime"] = DateTime.Now;
                    paramht1["AccountNumner"] = 3;
                    paramht1["AddUser"] = UserID;
                    // The filter is cut back to ClientNo and CustomerCode before numbering, so the
                    // new store number is derived from all of the client's stores, not only those
                    // with the same address.
                    paramht.Clear();
                    paramht["ClientNo"] = ClientNo;
                    paramht["CustomerCode"] = CustomerCode;
                    // The store number is generated with ClientNo followed by "S" as its prefix.
                    // The exact format comes from CommonGetSystemMaxCode.
                    paramht1["StoreNo"] = CDAL.CommonGetSystemMaxCode("ClientStore", "StoreNo", ClientNo + "S", 3, paramht);
                    if (CDAL.CommonInsert("ClientStore", paramht1) > 0)
                    {
                        storeno = paramht1["StoreNo"].ToString();
                        msg += "新建门店，门店号【" + storeno + "】；";
                    }
                    else
                    {
                        result = false;
                        msg += "新建门店失败；";
                    }
                }
                // Runs both for a matched store and for one just created. It is skipped only when
                // store creation failed.
                if (storeno != "")
                {
                    // Only the client's main account (MajorSub "主") is linked. Without one,
                    // nothing more happens and result stays as it is.
                    paramht = new Hashtable { ["ClientNo"] = ClientNo, ["CustomerCode"] = CustomerCode, ["MajorSub"] = "主" };
                    string accountno = CDAL.CommonSingleTableSingleColums("ClientAccountInfo", "AccountNo", paramht);
                    if (accountno != "")
                    {
                        paramht.Clear();
                        paramht["CustomerCode"] = CustomerCode;
                        paramht["AccountNo"] = accountno;
                        // The existence check filters by CustomerCode and AccountNo only, not by
                        // store. An account already linked to any store gets no new link.
                        DataTable dt0 = CDAL.CommonSingleTableList("ClientStoreAccountNo", paramht);
                        if (dt0 == null || dt0.Rows.Count == 0)
                        {
                            Hashtable paramht1 = new Hashtable();
                            paramht1["CustomerCode"] = CustomerCode;
                            paramht1["StoreNo"] = storeno;
                            paramht1["AccountNo"] = accountno;
                            // New links are created as non-default ("否").
                            paramht1["IsDefault"] = "否";
                            paramht1["ModiftyTime"] = DateTime.Now;
                            paramht1["ModiftyUser"] = UserID;
                            if (CDAL.CommonInsert("ClientStoreAccountNo", paramht1) > 0)
                            {
                                msg += "新增【成功】门店与账户【" + accountno + "】的关联；";
                            }
                            else
                            {
                                result = false;
                                msg += "新增【失败】门店与账户【" + accountno + "】的关联；";
                            }
                        }
                        else
                        {
                            // Reports which store the account is already linked to, taken from the
                            // first link row.
                            msg += $"门店【{dt0.Rows[0]["StoreNo"]}】与账户【{accountno}】的关联已存在；";
                        }
                    }
                }
            }
            else
            {
                // Without a client record no store or link is created.
                result = false;
                msg += "未查询到商家资料信息；";
            }
            // Every call writes one log entry, whatever the outcome.
            Tools.WriteLog(msg);
            return result;
        }

        /// <summary>
        /// Lists stores by Type and ID through the DAL. The rows are mapped to models, and the list
        /// is serialized into result, so result is a JSON string nested inside the reply JSON.
        /// </summary>
        public string Post_ClientStoreList(string username, string password, string UserID, string Type, string ID)
        {
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                // Type and ID are passed through unchanged. What they select is decided by
                // DAL.Get_ClientStoreList.
                DataTable dt = DAL.Get_ClientStoreList(Type, ID);
                List<MySqlDAL.CommonModel.ClientStoreAllInfoModel> infolist = Tools.DataTableToListModel<MySqlDAL.CommonModel.ClientStoreAllInfoModel>(dt);
                RM.isok = "ok";
                RM.result = Tools.ModelToJson<MySqlDAL.CommonModel.ClientStoreAllInfoModel>(infolist);
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }

        /// <summary>
        /// Records an audit decision on one store row selected by ID. AuditResult is stored as
        /// AuditorState exactly as received.
        /// </summary>
        public string Post_ClientStoreAudit_Upload(string username, string password, string UserID, string ID, string AuditResult, string AuditNote)
        {
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                Hashtable wheremodel = new Hashtable();
                wheremodel["ID"] = ID;
                Hashtable paramht = new Hashtable();
                paramht["Auditor"] = UserID;
                paramht["AuditorTime"] = DateTime.Now;
                paramht["AuditorState"] = AuditResult;
                paramht["AuditorNote"] = AuditNote;
                // Zero affected rows, for example an unknown ID, is reported as "提交失败".
                if (CDAL.CommonUpdate("ClientStore", paramht, wheremodel) > 0)
                {
                    RM.msg = "提交成功";
                    RM.isok = "ok";
                }
                else
                {
                    RM.msg = "提交失败";
                    RM.isok = "fail";
                }
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        /// <summary>
        /// Updates one store identified by _CustomerCode and the StoreNo inside the JSON. If
        /// deserialization yields null, reading its fields throws and the catch returns the
        /// exception message.
        /// </summary>
        public string Post_ClientStoreDetail_Upload(string username, string password, string UserID, string Json)
        {
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                MySqlDAL.CommonModel.ClientStoreInfoModelUpdate info = Tools.JsonToModel2Single<MySqlDAL.CommonModel.ClientStoreInfoModelUpdate>(Json);
                Hashtable parammodel = new Hashtable();
                parammodel["CustomerCode"] = _CustomerCode;
                parammodel["StoreNo"] = info.StoreNo;
                Hashtable paramht = new Hashtable();
                // These fields are always overwritten with the submitted values, including empty
                // ones.
                paramht["StoreName"] = info.StoreName;
                paramht["StoreUser"] = info.StoreUser;
                paramht["Address"] = info.Address;
                paramht["Area"] = info.ClientArea;
                paramht["Tel"] = info.TelNo;
                paramht["IsEnable"] = info.IsEnable;
                paramht["AccountNumner"] = info.AccountNumner;
                paramht["ModiftyTime"] = DateTime.Now;
                paramht["ModiftyUser"] = UserID;
                // Picture and coordinates are written only when their flags are set, so an update
                // without the flags keeps the stored values.
                if (info.IsUpdatePicture)
                {
                    paramht["PictureUrl"] = info.PictureUrl;
                }
                if (info.IsUpdateLongLat)
                {
                    paramht["LongitudeAndLatitude"] = info.LongitudeAndLatitude;
                }
                // Zero affected rows, for example a StoreNo not found for this customer, is
                // reported as "修改失败".
                if (CDAL.CommonUpdate("ClientStore", paramht, parammodel) > 0)
                {
                    RM.isok = "ok";
                    RM.msg = "修改成功";
                }
                else
                {
                    RM.isok = "fail";
                    RM.msg = "修改失败";
                }
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        #endregion


        #region 【门店订购】获取订单列表
        /// <summary>
        /// 商超之家获取订单列表
        /// </summary>
        public string Get_WareHouseOrderTicket_List(string username, string password, string Userid, string TCid, string TCBegindate, string TCEndDate, string TCpx)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }

                // The filters and the sort option are passed to the DAL unchanged, and the
                // resulting rows are returned as a JSON string in result.
                DataTable dt = DAL.Get_WareHouseOrderTicket_List(Userid, TCid, TCBegindate, TCEndDate, TCpx);

                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";

            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {

                RM.msg = ex.Message;
                RM.isok = "fail";

                return Tools.ModelToJson<ReturnModel>(RM);
            }

        }
        #endregion


        #region  admin端获取订单列表
        /// <summary>
        /// admin端获取销售下单列表
        /// </summary>
        /// <param name="XsUserTrueName">销售人员姓名</param>
        /// <param name="Area">销售区域</param>
        /// <param name="ClientNo">客户No</param>
        /// <param name="BeginDate">开始时间</param>
        /// <param name="EndDate">结束时间</param>
        /// <param name="OrderType">订单类型</param>
        /// <param name="PageRow">当前页</param>
        /// <param name="PageSize">一页显示的条数</param>
        public string Get_WareHouseOrderTicket_List_New(string username, string password, string XsUserTrueName, string Area,
                                string ClientNo, string BeginDate, string EndDate, string OrderType, int PageRow, int PageSize,string GoodsName="")
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                // Paging values and the optional GoodsName filter (default "") go straight to the
                // DAL. No range checks are made here.
                DataTable dt = DAL.Get_WareHouseOrderTicket_List_New(XsUserTrueName, Area, ClientNo, BeginDate, EndDate, OrderType, PageRow, PageSize, GoodsName);
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        #endregion


        #region 根据主订单获得单据总单信息
        /// <summary>
        /// 根据主订单获得单据总单信息
        /// </summary>
        public string Get_WareHouseOrderTicket_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                // Returns the header rows for the ticket code as JSON. An unknown code gives
                // whatever the DAL returns for no rows.
                DataTable dt = DAL.Get_WareHouseOrderTicket_ByTicketCode(ticketcode);
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";

            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        #endregion


        #region 获得单据明细信息
        /// <summary>
        /// 获得单据明细信息
        /// </summary>
        public string Get_WareHouseOrderTicketDetail_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                // Returns the detail lines for the ticket as JSON, serialized the same way as the
                // header query.
                DataTable dt = DAL.Get_WareHouseOrderTicketDetail_ByTicketCode(ticketcode);
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        #endregion


        #region 根据单据编号更改单据状态
        /// <summary>
        /// 根据单据编号更改单据状态
        /// </summary>
        public string Post_WareHouseOrderTicket_UpdateState(string username, string password, string ticketcode, string state)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                // When the DAL's state check returns false, the change is refused before any
                // update, so a ticket whose state has already moved on is not overwritten.
                if (!DAL.Get_WareHouseOrderTicket_state(ticketcode))
                {
                    RM.msg = "单据状态已变更";
                    RM.isok = "fail";
                    goto Loop;
                }

                // The requested state is written as given. The failure message "作废失败" is used
                // whatever state was asked for.
                if (DAL.Post_WareHouseOrderTicket_UpdateState(ticketcode, state) > 0)
                {
                    RM.result = "";
                    RM.isok = "ok";
                    RM.msg = "";
                }
                else
                {
                    RM.result = "";
                    RM.isok = "fail";
                    RM.msg = "作废失败";
                }
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }

        #endregion

        #region 获取服务费
        /// <summary>
        /// Computes a fee for a caller-supplied quantity. The DAL picks a per-unit rate for that
        /// quantity, client and user, and the fee is rate times quantity. For example, Number
        /// "12.5" with a rate of 2 gives 25.
        /// </summary>
        public string Get_ServiceStandardInf_List(string username, string password, string userid, string ClientNo, string Number)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                decimal StandardValue = DAL.Get_ServiceStandardInf_List(userid, ClientNo, MySqlDAL.DataHelper.ToDecimal(Number), _CustomerCode);
                decimal Fee = StandardValue * MySqlDAL.DataHelper.ToDecimal(Number);
                string LogTxt = "服务费计算：userid=" + userid + "&ClientNo=" + ClientNo + "&Number=" + Number + "&StandardValue=" + StandardValue.ToString() + "&Fee=" + Fee.ToString();
                // The inputs, the rate and the fee are logged on every successful calculation.
                Tools.WriteLog(LogTxt);
                RM.result = MySqlDAL.DataHelper.ToStringNew(Fee);
                RM.isok = "ok";
                RM.msg = "";
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }

        /// <summary>
        /// 功能：根据品项和商家，计算订单服务费
        /// </summary>
        public decimal GET_ComputeServiceFee(string userid, string ClientNo, List<MySqlDAL.Model.GoodsDetailsModel> list)
        {
            // Server-side version of the fee calculation, called by Post_UploadOrder. It has no
            // credential check and no logging of its own.
            decimal Number = 0;
            foreach (var info in list)
            {
                // Each line's quantity is divided by its ProportionValue and rounded to one
                // decimal before summing. For example, 10/4 gives 2.5 and 5/3 gives 1.7, for a
                // total of 4.2. Rounding per line can differ from rounding the sum: 1/3 plus 1/3
                // gives 0.6, not 0.7.
                double tempdb = (double)info.BuyNumber / info.ProportionValue;
                Number += MySqlDAL.DataHelper.ToDecimal(Math.Round(tempdb, 1));
            }
            // The rate is chosen for the summed quantity, so the tier depends on the whole order
            // and not on single lines.
            decimal StandardValue = DAL.Get_ServiceStandardInf_List(userid, ClientNo, MySqlDAL.DataHelper.ToDecimal(Number), _CustomerCode);
            decimal Fee = StandardValue * MySqlDAL.DataHelper.ToDecimal(Number);
            return Fee;
        }

        /// <summary>
        /// 服务费销售阶梯表
        /// </summary>
        public string Get_ServiceStandardInf_table(string username, string password, string userid, string ClientNo)
        {
            // Returns the service-fee rate table for the user and client as JSON, without any
            // quantity applied.
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                DataTable dt = DAL.Get_ServiceStandardInf_table(userid, ClientNo);
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
        #endregion

        /// <summary>
        /// Builds the goods list for editing an existing order, with the quantity already bought on
        /// that ticket in BuyNumber.
        /// </summary>
        public string Get_GoodsDetail_list_OrderUpdate(string username, string password, string ParentCagegoryName, string ticketcode, string userid)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }

                // Filters by parent category name, and uses ticketcode and userid so the DAL can
                // supply per-order quantities and prices.
                DataTable dt = DAL.Get_Goods_list_By_ParentCagegoryName_OrderUpdate(ParentCagegoryName, ticketcode, userid);

                List<MySqlDAL.Model.GoodsDetailsModel> list = new List<MySqlDAL.Model.GoodsDetailsModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    MySqlDAL.Model.GoodsDetailsModel itemnew = new MySqlDAL.Model.GoodsDetailsModel();
                    // SignID joins goods code, spec code and sale price with underscores, so the
                    // same goods at two prices or specs get different keys.
                    itemnew.SignID = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]) + "_"
                        + MySqlDAL.DataHelper.ToStringNew(dr["DictCode"]) + "_"
                        + MySqlDAL.DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString();
                    itemnew.CagegoryID = MySqlDAL.DataHelper.ToStringNew(dr["CagegoryID"]);
                    itemnew.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                    itemnew.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                    itemnew.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                    itemnew.DictCode = MySqlDAL.DataHelper.ToStringNew(dr["DictCode"]);
                    // An empty spec description is shown as "暂无".
                    itemnew.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]) == "" ? "暂无" : MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                    // SalePrice is read from the SaleNewPrice column, the same value used in
                    // SignID.
                    itemnew.SalePrice = MySqlDAL.DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    itemnew.DiscountPrice = MySqlDAL.DataHelper.ToDecimal(dr["DiscountPrice"]);
                    itemnew.BuyNumber = MySqlDAL.DataHelper.ToDecimal(dr["BuyNumber"]);
                    // A zero or missing ProportionValue becomes 1, so the per-line division in
                    // GET_ComputeServiceFee does not divide by zero for these items.
                    itemnew.ProportionValue = MySqlDAL.DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : MySqlDAL.DataHelper.ToInt(dr["ProportionValue"]);
                    list.Add(itemnew);
                }
                // The list is serialized into result, giving JSON nested inside the reply JSON.
                RM.result = Tools.ModelToJson<MySqlDAL.Model.GoodsDetailsModel>(list);

                RM.isok = "ok";
                RM.msg = "";
            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }

        /// <summary>
        /// Returns the client information tied to a ticket code as JSON rows. The lookup is done by
        /// the DAL.
        /// </summary>
        public string Get_clientInfo_ByTicketCode(string username, string password, string ticketcode)
        {
            ReturnModel RM = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    goto Loop;
                }
                DataTable dt = DAL.Get_clientInfo_ByTicketCode(ticketcode);
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";

            Loop:
                return Tools.ModelToJson<ReturnModel>(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(RM);
            }
        }
    }

}
