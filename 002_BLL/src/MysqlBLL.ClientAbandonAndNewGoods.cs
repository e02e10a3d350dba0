/*
 * Serves a set of public service methods that return JSON, plus one private routine that turns
 * delivery tickets into outbound stock records. Each public method checks the interface account
 * first and returns a "fail" ReturnModel as JSON if the check fails. Otherwise it reads or writes
 * tables through DAL or CDAL and serialises the ReturnModel with isok, msg and, where filled,
 * result. Any exception is caught and returned as a "fail" result carrying the exception message,
 * so callers always get JSON back. The private routine and the create/update/audit methods share
 * the CDAL field and the _CustomerCode value held by the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySqlDAL;
using MySqlDAL.CommonModel;
using System.Collections;
using MySqlDAL.Model;
using System.Web;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// Builds one outbound header and its detail rows from the delivery tickets in TikcetList,
        /// then marks each ticket as processed. Errors are not thrown: they are appended to
        /// sbError, and processing continues wherever it can. When errorModel.IsCheck is set, the
        /// header from an earlier run is reused. PHcode is stored on a new header as
        /// ConvertTicketCode, which is the column that the reuse lookup later searches.
        /// </summary>
        private void PsTicketAutoHandleToOutTicket_Child(string UserID, string TrueName, string TikcetList, StringBuilder sbError, BatchErrorModel errorModel,string PHcode="")
        {
            // The header rows and detail rows are fetched separately with the same ticket list.
            // Detail rows are matched to their header below by TicketCode.
            DataTable dt_Total = DAL.Get_PsTicket_Total(TikcetList);
            DataTable dt_Detail = DAL.Get_PsTicket_Detail(TikcetList);
            // This holds only the current customer code. It is passed as the extra filter when the
            // per-customer TicTicketCode is generated.
            Hashtable PublicHashWhere = new Hashtable();
            PublicHashWhere["CustomerCode"] = _CustomerCode;
            List<BathSqlModel> listInsert = new List<BathSqlModel>();
            // CDAL is replaced with a fresh instance here. Other methods in this class use CDAL
            // without assigning it, so they work with whatever instance the field already holds.
            CDAL = new CommonDAL();
            // Nothing is written unless both tables have rows. An empty ticket list, or tickets
            // without details, leaves sbError untouched and returns silently.
            if (dt_Total != null && dt_Total.Rows.Count > 0 && dt_Detail != null && dt_Detail.Rows.Count > 0)
            {
                string TicketCode = "";
                string TicTicketCode = "";
                //若是撤销后复审的则直接用原先的单号
                if (errorModel.IsCheck)
                {
                    // For a recheck after a revoke, the earlier outbound header is found by its
                    // ConvertTicketCode, using errorModel.HistoryCode and the current customer.
                    // Only the first matching row is used.
                    Hashtable hwere_check = new Hashtable();
                    hwere_check["CustomerCode"] = _CustomerCode;
                    hwere_check["ConvertTicketCode"] = errorModel.HistoryCode;//配送单编号
                    DataTable dt_check = CDAL.CommonSingleTableList("WarehouseOutTrueTicket", hwere_check, new string[] { "TicketCode", "TicTicketCode" });

                    if (dt_check != null && dt_check.Rows.Count > 0)
                    {
                        TicketCode = dt_check.Rows[0]["TicketCode"].ToString();
                        TicTicketCode = dt_check.Rows[0]["TicTicketCode"].ToString();
                    }
                }

                // A new header is created when no earlier header was found or either of its codes
                // was empty. When both codes were found, the new details below are added to the
                // existing header and no header row is inserted.
                if (TicketCode == "" || TicTicketCode == "")
                {
                    // Both codes are generated with the prefix "CK" followed by the current date
                    // as yyyyMMdd. Only the TicTicketCode call passes the customer filter. The
                    // numeric arguments 5 and 3 are passed to CommonGetSystemMaxCode as they
                    // stand.
                    TicketCode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 5);
                    TicTicketCode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicTicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 3, PublicHashWhere);


                    Hashtable PublicHashInsert = new Hashtable();
                    PublicHashInsert["AddDate"] = DateTime.Now;
                    PublicHashInsert["TicketCode"] = TicketCode;
                    PublicHashInsert["TicTicketCode"] = TicTicketCode;
                    PublicHashInsert["CustomerCode"] = _CustomerCode;
                    PublicHashInsert["AddUserID"] = UserID;
                    PublicHashInsert["TrueName"] = TrueName;
                    PublicHashInsert["TicketType"] = "配送出库";
                    // TotalQty starts at 0. It is filled in by UpdateTotalQty once all tickets
                    // have been handled.
                    PublicHashInsert["TotalQty"] = 0;
                    PublicHashInsert["RecordTime"] = DateTime.Now;
                    PublicHashInsert["ConvertTicketCode"] = PHcode;//配送单编号
                    // If the header insert affects no row, the method stops before any detail is
                    // written or any ticket is marked. The caller sees only the log line.
                    if (CDAL.CommonInsert("WarehouseOutTrueTicket", PublicHashInsert) <= 0)
                    {
                        DataHelper.AppendLineLog(sbError, "生成出库总单失败");
                        return;
                    }
                }

                // The store id is read once from a common parameter and written to every detail
                // row of this run.
                int StoreID = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKy_KY));

                //此处修改出库通知单的详情
                foreach (DataRow dr_total in dt_Total.Rows)
                {
                    // Tickets already marked "已处理" (processed) are skipped. Rerunning over the
                    // same list therefore does not add their details to the header a second time.
                    if (dr_total["Auditor5Result"].ToString() == "已处理")
                        continue;
                    // Picks the detail rows whose TicketCode equals this header row's TicketCode.
                    // A header row with no matching details is skipped and stays unmarked.
                    DataRow[] drs_detail = dt_Detail.Select("TicketCode='" + dr_total["TicketCode"].ToString() + "'");
                    if (drs_detail.Count() == 0)
                    {
                        continue;
                    }
                    // The batch list is reused for each ticket. It is cleared here so that each
                    // batch holds only this ticket's detail inserts and its own status update.
                    listInsert.Clear();


                    foreach (DataRow dr_detail in drs_detail)
                    {
                        Hashtable PublicHashInsertDetail = new Hashtable();
                        PublicHashInsertDetail["PsDetailID"] = DataHelper.ToStringNew(dr_detail["ID"]);
                        PublicHashInsertDetail["GoodsCode"] = DataHelper.ToStringNew(dr_detail["GoodsCode"]);
                        PublicHashInsertDetail["GoodsName"] = DataHelper.ToStringNew(dr_detail["GoodsName"]);
                        PublicHashInsertDetail["CagegoryID"] = DataHelper.ToStringNew(dr_detail["CagegoryID"]);
                        PublicHashInsertDetail["CategoryName"] = DataHelper.ToStringNew(dr_detail["CategoryName"]);
                        PublicHashInsertDetail["ParentCagegoryID"] = DataHelper.ToStringNew(dr_detail["ParentCagegoryID"]);
                        PublicHashInsertDetail["ParentCagegoryName"] = DataHelper.ToStringNew(dr_detail["ParentCagegoryName"]);
                        PublicHashInsertDetail["SpecificationID"] = DataHelper.ToStringNew(dr_detail["SpecificationID"]);
                        PublicHashInsertDetail["DictContent"] = DataHelper.ToStringNew(dr_detail["DictContent"]);
                        PublicHashInsertDetail["Unit"] = DataHelper.ToStringNew(dr_detail["Unit"]);
                        PublicHashInsertDetail["PcsWgt"] = 0;
                        PublicHashInsertDetail["TicketCode"] = TicketCode;
                        PublicHashInsertDetail["TicTicketCode"] = TicTicketCode;
                        // Quantity is copied as read. ConvetQty, below, is the same quantity
                        // divided by the row's ProportionValue.
                        PublicHashInsertDetail["Quantity"] = DataHelper.ToDecimal(dr_detail["Quantity"]);


                        // A ProportionValue of 0 is replaced by 1 so the division cannot fail. For
                        // example, Quantity 12 with ProportionValue 4 gives ConvetQty 3, while
                        // Quantity 12 with ProportionValue 0 gives ConvetQty 12.
                        decimal ProportionValue = DataHelper.ToDecimal(dr_detail["ProportionValue"]) == 0 ? 1 : DataHelper.ToDecimal(dr_detail["ProportionValue"]);
                        PublicHashInsertDetail["ConvetQty"] = DataHelper.ToDecimal(dr_detail["Quantity"]) / ProportionValue;
                        PublicHashInsertDetail["Amount"] = 0;
                        PublicHashInsertDetail["StoreID"] = StoreID;
                        listInsert.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseOutTrueTicketDetail", PublicHashInsertDetail));
                    }
                    // Marks the source ticket as processed, records who did it and when, and keeps
                    // the outbound TicketCode in Auditor5Note. The processed mark is what the skip
                    // test above reads on later runs.
                    Hashtable PublicHashUpdate = new Hashtable();
                    PublicHashUpdate["Auditor5"] = TrueName;
                    PublicHashUpdate["Auditor5Time"] = DateTime.Now;
                    PublicHashUpdate["Auditor5Result"] = "已处理";
                    PublicHashUpdate["Auditor5Note"] = TicketCode;//配置单编号对接生成出库通知单的单据编号
                    Hashtable PublicHashWhereDetail = new Hashtable();
                    PublicHashWhereDetail["TicketID"] = dr_total["TicketID"];
                    // The status update goes into the same batch as the detail inserts, so it is
                    // submitted together with them in one CommonTranBathSqlPar call.
                    listInsert.Add(CDAL.CommonUpdate_ReturnBathSql("WarehouseOutTicket", PublicHashUpdate, PublicHashWhereDetail));

                    // A failed batch is logged with the source ticket code, and the loop moves on
                    // to the next ticket. The header stays in place.
                    if (!CDAL.CommonTranBathSqlPar(listInsert))
                    {
                        DataHelper.AppendLineLog(sbError, string.Format("出库详单失败【{0}】", dr_total["TicketCode"]));
                    }
                }


                // Totals are summed for the header after all tickets are handled. This happens
                // even if some batches failed, so the total covers only the details that were
                // written.
                if (DAL.UpdateTotalQty(TicketCode) <= 0)
                {
                    DataHelper.AppendLineLog(sbError, "出库总单汇总失败【" + TicketCode + "】");
                }
            }
        }

        //获取打印列表
        public string Get_PrintOrder_List(string username, string password, string userid, string type)
        {
            // Returns the print list for the given user and type. The list is serialised to JSON
            // and that string is stored in result, which is then serialised again inside the
            // ReturnModel, so callers must parse result a second time.
            ReturnModel RM = new ReturnModel();
            try
            {
                // Every public method in this file starts with this same account check and returns
                // before touching any data when it fails.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                DataTable dt = DAL.Get_PrintOrder_List(userid, type);
                List<PsPrintOrderModel> datap = new List<PsPrintOrderModel>();
                datap = Tools.DataTableToListModel<PsPrintOrderModel>(dt);

                RM.isok = "ok";
                RM.result = Tools.ModelToJson(datap);

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        /// <summary>
        /// 单个做打印任务
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="ticketCode"></param>
        /// <returns></returns>
        public string Post_PsPrintOrder_Insert_Single(string username, string password, string userid, string ticketCode)
        {
            // Adds one ticket to the user's print queue, unless an entry for the same user, ticket
            // and customer is already there.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                string CustomerCode = _CustomerCode;
                // The existence check and the insert are separate calls. The duplicate test is
                // this check alone.
                if (DAL.Get_PsPrintOrder_IsExist(userid, ticketCode, CustomerCode))
                {
                    RM.isok = "fail";
                    RM.msg = "当前配送单打印任务已存在，请勿重复添加";
                }
                else
                {
                    // An insert that reports no affected row is returned as "fail" with a message,
                    // not as an exception.
                    if (DAL.Post_PsPrintOrder_Insert(userid, ticketCode, CustomerCode) > 0)
                    {
                        RM.isok = "ok";
                        RM.msg = "添加成功";
                    }
                    else
                    {
                        RM.isok = "fail";
                        RM.msg = "添加失败";
                    }

                }
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        //做打印任务
        public string Post_PsPrintOrder_Insert(string username, string password, string userid, string ticketCodeList)
        {
            // Queues several tickets at once. Tickets already queued for this user and customer
            // are skipped without any message.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                string CustomerCode = _CustomerCode;
                // The list is split on commas with no trimming. For example, "A, B" yields "A" and
                // " B", and a trailing comma yields an empty code that is still checked and
                // inserted.
                string[] arr = ticketCodeList.Split(',');
                int len = arr.Length;
                int i = 0;
                for (int j = 0; j < arr.Length; j++)
                {
                    if (!DAL.Get_PsPrintOrder_IsExist(userid, arr[j].ToString(), CustomerCode))
                    {
                        if (DAL.Post_PsPrintOrder_Insert(userid, arr[j].ToString(), CustomerCode) > 0)
                        {
                            i++;
                        }
                    }

                }
                // The response is "ok" whenever the loop finishes without an exception, however
                // many of the inserts actually affected a row.
                RM.isok = "ok";
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        //获取采购预分拣列表
        public string Get_PurchasePreview(string username, string password, string userid, string type)
        {
            // Returns the purchase pre-sort list for a user and type. As with the print list,
            // result holds an already serialised JSON string.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                DataTable dt = DAL.Get_PurchasePreview(userid, type);
                List<PurchasePreviewModel> datap = new List<PurchasePreviewModel>();
                datap = Tools.DataTableToListModel<PurchasePreviewModel>(dt);

                RM.isok = "ok";
                RM.result = Tools.ModelToJson(datap);

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        //获取微信推送模板
        /// <summary>
        /// 获取微信推送模板
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="MouldName"></param>
        /// <returns></returns>
        public string Wx_GetMouldValue(string username, string password, string userid, string CustomerCode, string MouldName)
        {
            // Looks up a push message template by customer code and template name. Only the first
            // matching row's MouldValue and MouldValueCn are returned.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                // Only an empty string falls back to the service's own customer code. A null value
                // is passed on to the lookup unchanged.
                if (CustomerCode == "")
                {
                    CustomerCode = _CustomerCode;
                }
                DataTable dt = DAL.Wx_GetMouldValue(CustomerCode, MouldName);
                // A missing template is written to the system log with the customer code and
                // template name before "fail" is returned, so the failure can be traced later.
                if (dt == null || dt.Rows.Count == 0)
                {
                    RM.isok = "fail";
                    RM.msg = "未找到‘" + CustomerCode + "’公司代码下名称为‘" + MouldName + "’的模板";
                    DAL.Post_SysLog_insert(CustomerCode, "", userid, RM.msg, "模板消息推送-获取模板", "", RM.isok);
                }
                else
                {
                    RM.isok = "ok";
                    CompanyWxMsgPushMouldTableModel DM = new CompanyWxMsgPushMouldTableModel();
                    DM.MouldValue = dt.Rows[0]["MouldValue"].ToString();
                    DM.MouldValueCn = dt.Rows[0]["MouldValueCn"].ToString();

                    RM.result = Tools.ModelToJson(DM);
                }

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        //插入推送结果
        public string Wx_MsgPush_Insert(string username, string password, string JsonData)
        {
            // Stores one push result sent as JSON. An empty CustomerCode in the payload is
            // replaced by the service's own code before the insert.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                CompanyWxMsgPushResultTableModel DM = Tools.JsonToModel2Single<CompanyWxMsgPushResultTableModel>(JsonData);
                if (DM.CustomerCode == "")
                {
                    DM.CustomerCode = _CustomerCode;
                }
                if (DAL.Wx_MsgPush_Insert(DM) > 0)
                {
                    RM.isok = "ok";
                }
                else
                {
                    // On a failed insert, the raw JSON payload is appended to the log message
                    // together with the pushing user, so the lost record can be rebuilt from the
                    // log.
                    RM.isok = "fail";
                    RM.msg = "推送结果插入失败";
                    DAL.Post_SysLog_insert(DM.CustomerCode, "", DM.PushUser, RM.msg + "DATA:" + JsonData, "模板消息推送-插入推送结果", "", RM.isok);

                }

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        #region 客户放弃

        /// <summary>
        /// 发起客户放弃申请
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsonData">   "ClientNo":"客户编码",
        ///                              "UserID":"客户当前账户id",
        ///                              "ApplyTime":"申请时间",
        ///	                             "UserName":"客户账户名称"
        ///                                "State":"待处理",
        ///                              "ApplyNote":"申请理由备注"</param>
        /// <returns></returns>
        public string ClientFq_Apply(string username, string password, string jsonData)
        {
            // Records a customer abandon application exactly as sent. CustomerCode and State come
            // from the JSON, not from the service.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                ClientFqModel Sub = Tools.JsonToModel2Single<ClientFqModel>(jsonData);
                Hashtable SubHash = new Hashtable();
                SubHash["CustomerCode"] = Sub.CustomerCode;
                SubHash["ClientNo"] = Sub.ClientNo;
                SubHash["UserID"] = Sub.UserID;
                SubHash["UserName"] = Sub.UserName;
                SubHash["ApplyTime"] = Sub.ApplyTime;
                SubHash["ApplyNote"] = Sub.ApplyNote;
                // The caller supplies State. ClientFq_Hand only updates rows whose State is "待处理"
                // (pending), so an application stored with any other State can never be handled
                // there.
                SubHash["State"] = Sub.State;
                if (CDAL.CommonInsert("ClientFqTable", SubHash) > 0)
                {
                    RM.isok = "ok";
                }
                else
                {
                    RM.isok = "fail";
                    RM.msg = "插入数据失败";
                }
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        /// <summary>
        /// 处理客户放弃申请
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsonData">  "ClientNo":"客户编码",
        ///                              "HandUserID":"处理人用户id",
        ///                              "HandTime":"处理时间",
        ///	                             "HandUserName":"处理人姓名"
        ///                                "State":"状态为确定通过才执行后续状态变更",
        ///                              "HandNote":"处理意见备注"</param>
        /// <returns></returns>
        public string ClientFq_Hand(string username, string password, string jsonData)
        {
            // Handles pending abandon applications for a client. If the decision is "通过"
            // (approved), it also locks the client and then the client's accounts.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                ClientFqModel Sub = Tools.JsonToModel2Single<ClientFqModel>(jsonData);
                Hashtable SubHash = new Hashtable();
                SubHash["HandUserID"] = Sub.HandUserID;
                SubHash["HandUserName"] = Sub.HandUserName;
                SubHash["HandTime"] = Sub.HandTime;
                SubHash["HandNote"] = Sub.HandNote;
                SubHash["State"] = Sub.State;
                // The filter is ClientNo plus CustomerCode plus pending State. Every pending row
                // for that client is updated at once. A second call for the same client matches no
                // row and returns "fail".
                Hashtable PublicHashWhere = new Hashtable();
                PublicHashWhere["ClientNo"] = Sub.ClientNo;
                PublicHashWhere["CustomerCode"] = Sub.CustomerCode;
                PublicHashWhere["State"] = "待处理";
                if (CDAL.CommonUpdate("ClientFqTable", SubHash, PublicHashWhere) > 0)
                {
                    // The lock steps run only after the application update succeeded. Their
                    // results do not change the "ok" response.
                    if (Sub.State == "通过")//执行后续状态变更:
                    {
                        //1锁定状态
                        Hashtable SubHash2 = new Hashtable();
                        SubHash2["IsEnable"] = "锁定";
                        Hashtable PublicHashWhere2 = new Hashtable();
                        PublicHashWhere2["ClientNo"] = Sub.ClientNo;
                        PublicHashWhere2["CustomerCode"] = Sub.CustomerCode;
                        // Account rows are locked only when the client row update affected at
                        // least one row. Both updates use the same ClientNo and CustomerCode
                        // filter.
                        if (CDAL.CommonUpdate("ClientInfo", SubHash2, PublicHashWhere2) > 0)
                        {
                            Hashtable SubHash3 = new Hashtable();
                            SubHash3["IsLocked"] = "锁定";
                            CDAL.CommonUpdate("ClientAccountInfo", SubHash3, PublicHashWhere2);
                        }

                    }
                    RM.isok = "ok";
                    RM.msg = "ok";
                }
                else
                {
                    RM.isok = "fail";
                    RM.msg = "修改数据失败";
                }
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        /// <summary>
        /// 获取客户放弃清单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="StrWhere">获取状态  "待处理"  "通过"   "驳回"    清单  整体   "未关闭"</param>
        /// <returns></returns>
        public string ClientFq_Get(string username, string password, string CustomerCode, string StrWhere)
        {
            // Returns abandon applications for a customer, filtered by the StrWhere value as
            // DAL.GetClientFqList interprets it. A_ReturnModelInfoWhenDataTable fills the
            // ReturnModel from the table.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                DataTable dt = DAL.GetClientFqList(CustomerCode, StrWhere);
                A_ReturnModelInfoWhenDataTable(dt, RM);
                return Tools.ModelToJson(RM);

            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }

        }

        #endregion

        #region 客户新品

        /// <summary>
        /// 获取客户新品申请清单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="StrWhere">获取状态  "待处理"  "通过"   "驳回"    清单  "全部"   </param>
        /// <returns></returns>
        public string ClientNewGoodsApply_Get(string username, string password, string CustomerCode, string StrWhere)
        {
            // Returns new-goods applications for a customer, filtered by the StrWhere state value.
            // The ReturnModel is filled the same way as in ClientFq_Get.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                DataTable dt = DAL.ClientNewGoodsApply_Get(CustomerCode, StrWhere);
                A_ReturnModelInfoWhenDataTable(dt, RM);
                return Tools.ModelToJson(RM);

            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }

        }

        /// <summary>
        /// 对客户新品申请进行处理
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsondata">State 在这里区分状态 传通过或者驳回
        ///                       Leveal ：OK NO 
        ///                        HandleNote 处理意见
        ///                        HandleUserID 处理人ID
        ///                        HandleUserName 处理人姓名
        ///                        HandleTime  处理时间</param>
        /// <returns></returns>
        public string ClientNewGoodsApplyDetail_Upload(string username, string password, string jsondata)
        {
            // Writes a handling decision onto one new-goods application, chosen by ID. The row's
            // current state is not checked, so a later call overwrites an earlier decision.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                ClientNewGoodsApplyModel Sub = Tools.JsonToModel2Single<ClientNewGoodsApplyModel>(jsondata);
                Hashtable SubHash = new Hashtable();
                SubHash["Leveal"] = Sub.Leveal;
                SubHash["HandleNote"] = Sub.HandleNote;
                SubHash["HandleUserID"] = Sub.HandleUserID;
                SubHash["HandleUserName"] = Sub.HandleUserName;
                SubHash["HandleTime"] = Sub.HandleTime;
                //这里直接将每个单号的新品卡按动作来切换状态
                SubHash["State"] = Sub.State;
                Hashtable PublicHashWhere = new Hashtable();
                PublicHashWhere["ID"] = Sub.ID;
                // An ID that matches no row gives "提交失败" (submit failed) and no exception.
                if (CDAL.CommonUpdate("ClientNewGoodsApply", SubHash, PublicHashWhere) > 0)
                {
                    RM.isok = "ok";
                    RM.msg = "ok";
                }
                else
                {
                    RM.isok = "fail";
                    RM.msg = "提交失败";
                }
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        #endregion

        #region 供应商

        /// <summary>
        /// 供应鹭上传/修改
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public string Supplier_Upload(string username, string password, string JsonData)
        {
            // Creates a supplier when the JSON has no ID, and updates the supplier with that ID
            // otherwise. The shared fields are gathered first and used on both paths.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                SupplierModel DM = Tools.JsonToModel2Single<SupplierModel>(JsonData);
                Hashtable PublicHashInsert = new Hashtable();
                PublicHashInsert["SupplierName"] = DM.SupplierName;
                PublicHashInsert["SupplierArea"] = DM.SupplierArea;
                PublicHashInsert["Address"] = DM.Address;
                PublicHashInsert["LegalTel"] = DM.LegalTel;
                PublicHashInsert["Note"] = DM.Note;
                PublicHashInsert["ResponsiblePersonNo"] = DM.ResponsiblePersonNo;
                PublicHashInsert["ResponsiblePersonName"] = DM.ResponsiblePersonName;
                // ToStringNew turns the ID into a string. Only an empty result takes the insert
                // path.
                if (MySqlDAL.DataHelper.ToStringNew(DM.ID) == "")
                {
                    //不存在则插入
                    Hashtable hwere2 = new Hashtable();
                    hwere2["CustomerCode"] = DM.CustomerCode;
                    hwere2["SupplierName"] = DM.SupplierName;
                    // The name must not already exist for the same customer. This check runs only
                    // on insert, so an update can change a supplier's name to one already in use.
                    if (CDAL.CommonIsExist("SupplierInfo", hwere2) > 0)
                    {
                        RM.isok = "fail";
                        RM.msg = "当前供应商名称已存在";
                    }
                    else
                    {
                        PublicHashInsert["AddTime"] = DM.AddTime;
                        PublicHashInsert["CustomerCode"] = DM.CustomerCode;
                        PublicHashInsert["AddPerson"] = DM.AddPerson;
                        PublicHashInsert["IsEnable"] = DM.IsEnable;
                        // The supplier number is generated with the customer code followed by
                        // "GYS" as its prefix. AddTime, AddPerson and IsEnable are set only when
                        // the supplier is created.
                        PublicHashInsert["SupplierNo"] = CDAL.CommonGetSystemMaxCode("SupplierInfo", "SupplierNo", DM.CustomerCode+"GYS", 4);
                        long ID = CDAL.CommonInsert_returnId("SupplierInfo", PublicHashInsert);
                        if (ID > 0)
                        {
                            RM.isok = "ok";
                            RM.msg = "ok";
                        }
                        else
                        {
                            RM.isok = "fail";
                            RM.msg = "插入数据失败";
                        }
                    }
                }
                else
                {
                    // An update writes the shared fields plus the modify fields, matching by ID
                    // alone. CustomerCode and SupplierNo are left unchanged.
                    PublicHashInsert["ModifyPerson"] = DM.ModifyPerson;
                    PublicHashInsert["ModifyTime"] = DM.ModifyTime;
                    Hashtable PublicHashWhert = new Hashtable();
                    PublicHashWhert["ID"] = DM.ID;
                    if (CDAL.CommonUpdate("SupplierInfo", PublicHashInsert, PublicHashWhert) > 0)
                    {
                        RM.isok = "ok";
                        RM.msg = "ok";
                    }
                    else
                    {
                        RM.isok = "fail";
                        RM.msg = "修改数据失败";
                    }

                }

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        public string Supplier_Get(string username, string password, string CustomerCode, string ID)
        {
            // Without an ID, returns the name, number and ID of every enabled ("启用") supplier of
            // the customer. With an ID, returns all columns of that row, and CustomerCode is not
            // used as a filter.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }

                Hashtable PublicHashWhere = new Hashtable();
                DataTable dt = new DataTable();
                if (ID == "")
                {
                    PublicHashWhere["CustomerCode"] =CustomerCode;
                    PublicHashWhere["IsEnable"] = "启用";
                    string[] ColumsName = new string[] { "SupplierName", "SupplierNo","ID"};

                    dt = CDAL.CommonSingleTableList("SupplierInfo", PublicHashWhere, ColumsName);
                }
                else
                {
                    PublicHashWhere["ID"] = ID;
                    dt = CDAL.CommonSingleTableList("SupplierInfo", PublicHashWhere, null);
                }
                A_ReturnModelInfoWhenDataTable(dt, RM);

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }
        }

        #endregion

        #region 货物新增"
        /// <summary>
        /// 获取竞品流向比价模块
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public string Get_GoodsCompetitor_Query(string username, string password, string CustomerCode, string GoodsCode)
        {
            // Returns all competitor price rows for one goods code of a customer. The response is
            // "ok" even when no row matches.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }

                Hashtable PublicHashWhere = new Hashtable();
                PublicHashWhere["CustomerCode"] = CustomerCode;
                PublicHashWhere["GoodsCode"] = GoodsCode;
                DataTable dt = CDAL.CommonSingleTableList("GoodsCompetitorPriceInfo", PublicHashWhere, null);
                // The table is serialised here directly, not through
                // A_ReturnModelInfoWhenDataTable as the list methods above do.
                RM.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                RM.isok = "ok";
                RM.msg = "";

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }

        }

        /// <summary>
        /// 录入竞品数据
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public string Post_GoodsCompetitor_Insert(string username, string password, string JsonData)
        {
            // Inserts one competitor price row as sent. There is no duplicate check, so posting
            // the same data twice stores two rows.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                GoodsCompetitorPriceInfoModel DM = Tools.JsonToModel2Single<GoodsCompetitorPriceInfoModel>(JsonData);
                Hashtable PublicHashInsert = new Hashtable();
                PublicHashInsert["CustomerCode"] = DM.CustomerCode;
                PublicHashInsert["GoodsCode"] = DM.GoodsCode;
                PublicHashInsert["Competitor"] = DM.Competitor;
                PublicHashInsert["CompetitorPrice"] = DM.CompetitorPrice;
                PublicHashInsert["Note"] = DM.Note;
                PublicHashInsert["AddTime"] = DM.AddTime;
                PublicHashInsert["AddUser"] = DM.AddUser;
                if (CDAL.CommonInsert("GoodsCompetitorPriceInfo", PublicHashInsert) > 0)
                {
                    RM.isok = "ok";
                    RM.msg = "ok";
                }
                else
                {
                    RM.isok = "fail";
                    RM.msg = "提交失败";
                }
                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }

        }

        /// <summary>
        /// 货物录入
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        public string Post_NewGoodsAdd_Insert(string username, string password, string JsonData)
        {
            // Handles a goods entry in one of three ways. With no ID it creates a new entry. With
            // an ID on an entry still "未审核" (unaudited) it edits the fields. Otherwise it records
            // an audit decision, and an approval also triggers follow-up steps.
            ReturnModel RM = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    RM.msg = "接口账号密码有错";
                    RM.isok = "fail";
                    return Tools.ModelToJson(RM);
                }
                GoodsNewsAddModel DM = Tools.JsonToModel2Single<GoodsNewsAddModel>(JsonData);
                Hashtable PublicHashInsert = new Hashtable();
                PublicHashInsert["CustomerCode"] = DM.CustomerCode;
                PublicHashInsert["GoodsName"] = DM.GoodsName;
                PublicHashInsert["DictContent"] = DM.DictContent;
                PublicHashInsert["ThirdCagegoryID"] = DM.ThirdCagegoryID;
                PublicHashInsert["ThirdCategoryName"] = DM.ThirdCategoryName;
                PublicHashInsert["CagegoryID"] = DM.CagegoryID;
                PublicHashInsert["CategoryName"] = DM.CategoryName;
                PublicHashInsert["ParentCagegoryID"] = DM.ParentCagegoryID;
                PublicHashInsert["ParentCagegoryName"] = DM.ParentCagegoryName;
                PublicHashInsert["MeasureUnit"] = DM.MeasureUnit;
                PublicHashInsert["SaleNewPrice"] = DM.SaleNewPrice;
                PublicHashInsert["ProportionValue"] = DM.ProportionValue;
                PublicHashInsert["KeyWord"] = DM.KeyWord;
                PublicHashInsert["Channel"] = DM.Channel;
                PublicHashInsert["Note"] = DM.Note;
                PublicHashInsert["SupplierCode"] = DM.SupplierCode;
                PublicHashInsert["SupplierName"] = DM.SupplierName;
                // The modify user and time are taken from AddUser and AddTime on every path,
                // including creation.
                PublicHashInsert["ModiftyUser"] = DM.AddUser;
                PublicHashInsert["ModiftyTime"] = DM.AddTime;
                PublicHashInsert["Auditor1Result"] = DM.Auditor1Result;
                if (MySqlDAL.DataHelper.ToStringNew(DM.ID) == "")
                {
                    PublicHashInsert["AddUser"] = DM.AddUser;
                    PublicHashInsert["AddTime"] = DM.AddTime;
                    Hashtable PublicHashWhere = new Hashtable();
                    PublicHashWhere["GoodsName"] = DM.GoodsName;
                    PublicHashWhere["CustomerCode"] = DM.CustomerCode;
                    // A new entry is refused if a row with the same name and customer already
                    // exists in the Goods table. Other entries in GoodsNewsAdd are not checked for
                    // the same name.
                    if (CDAL.CommonIsExist("Goods", PublicHashWhere) > 0)
                    {
                        RM.isok = "fail";
                        RM.msg = "当前货物名称在上架产品中已存在";
                    }
                    else
                    {
                        // The new row's ID is returned in result so the caller can refer to this
                        // entry in later edit or audit calls.
                        long ID = CDAL.CommonInsert_returnId("GoodsNewsAdd", PublicHashInsert);
                        if (ID > 0)
                        {
                            RM.isok = "ok";
                            RM.msg = "ok";
                            RM.result=ID.ToString();
                        }
                        else
                        {
                            RM.isok = "fail";
                            RM.msg = "提交失败";
                        }
                    }
                }
                else
                {
                    Hashtable PublicHashWhert = new Hashtable();
                    PublicHashWhert["ID"] = DM.ID;
                    // The caller's Auditor1Result decides the path. Sending "未审核" edits the row's
                    // fields; any other value is treated as an audit decision.
                    if (DM.Auditor1Result == "未审核")//如果没审核过的话就直接修改
                    {
                        if (CDAL.CommonUpdate("GoodsNewsAdd", PublicHashInsert, PublicHashWhert) > 0)
                        {
                            RM.isok = "ok";
                            RM.msg = "ok";
                            RM.result = DM.ID;
                        }
                        else
                        {
                            RM.isok = "fail";
                            RM.msg = "修改失败";
                        }
                    }
                    else//如果审核过的话就将审核内容修改，添加本次修改表单
                    {
                        // Only the audit fields are written. The auditor name and time are taken
                        // from the caller's AddUser and AddTime.
                        Hashtable PublicHashUpdate = new Hashtable();
                        PublicHashUpdate["Auditor1"] = DM.AddUser;
                        PublicHashUpdate["Auditor1Time"] = DM.AddTime;
                        PublicHashUpdate["Auditor1Result"] = DM.Auditor1Result;
                        PublicHashUpdate["Auditor1Note"] = DM.Auditor1Note;
                        // The extra filter makes the audit apply only while the row is still
                        // unaudited. A second audit of the same ID matches no row and returns
                        // "审核失败" (audit failed).
                        PublicHashWhert["Auditor1Result"] = "未审核";
                        if (CDAL.CommonUpdate("GoodsNewsAdd", PublicHashUpdate, PublicHashWhert) > 0)
                        {
                            RM.isok = "ok";
                            RM.msg = "ok";
                            RM.result = DM.ID;
                            // Only an approval ("通过") runs the follow-up steps, and their outcome
                            // does not change the "ok" response already set above.
                            if (DM.Auditor1Result == "通过")
                            {
                                DAL.InsertFormData(DM.ID, DM.AddUser);

                                //加条微信推送
                                Hashtable PublicHashWheregods = new Hashtable();
                                PublicHashWheregods["GoodsName"] = DM.GoodsName;
                                PublicHashWheregods["CustomerCode"] = DM.CustomerCode;
                                // The goods code is looked up by name and customer after
                                // InsertFormData has run. If no Goods row matches, no message is
                                // sent.
                                string GoodsCode = CDAL.CommonSingleTableSingleColums("Goods", "GoodsCode", PublicHashWheregods);
                                if (GoodsCode != "")
                                {
                                    // The same interface account that called this method is passed
                                    // on to the message sender.
                                    WxHelpBLL WBLL = new WxHelpBLL();
                                    WBLL.SendMsgWx_AfterGoodsUp(username, password, GoodsCode);
                                }

                            }
                        }
                        else
                        {
                            RM.isok = "fail";
                            RM.msg = "审核失败";
                        }

                    }


                }

                return Tools.ModelToJson(RM);
            }
            catch (Exception ex)
            {
                RM.msg = ex.Message;
                RM.isok = "fail";
                return Tools.ModelToJson(RM);
            }

        }
        #endregion
    }
}
