/*
 * Batch order handling, order-filter dates, area price setup, bulk price updates and
 * purchase/delivery queries for MysqlBLL, each public method exposed as an interface endpoint.
 * Each public method first checks the interface account with CheckInterfaceUserPassword, then does
 * its work and returns a ReturnModel serialized to JSON, with isok set to "ok" or "fail" and any
 * caught exception message put into msg. Auto_HandleOrder_PC holds a Redis marker for the whole
 * batch run and passes the order headers to Auto_HandleOrder_Childe; in its finally block it
 * writes a CompanyAutoHandleRecord row, and Get_OrderHandRecordList reads those rows back. Filter
 * dates are stored in CommanyAutoHandFiltration, and IsCanContinueHandOrder reads them for the
 * current day. The price endpoints compute new Goods.SaleNewPrice values with Get_NewPrice,
 * recompute the matching GoodsChangePriceInf area rows from those values, and send the SQL to
 * CDAL.CommonTranBathSql.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using MySqlDAL;
using MySqlDAL.Model;
using Newtonsoft.Json;
using System.Collections.Concurrent;
namespace BLL
{
    public partial class MysqlBLL
    {
        #region 刷新订单处理  同步接口使用
        /// <summary>
        /// Steps run in a fixed order: credential check, Redis marker, check for unreviewed
        /// documents, default buyer fallback, header load, then Auto_HandleOrder_Childe. Each early
        /// exit returns "fail" JSON, and the finally block still runs for every one of them.
        /// </summary>
        public string Auto_HandleOrder_PC(string username, string password, string UserID, string TrueName, string TicketCodeList)
        {
            System.Diagnostics.Stopwatch sw1 = new System.Diagnostics.Stopwatch();
            sw1.Start();
            string orderCode = "";
            int orderNum = 0;
            string returnmsg = "";
            // Set to true only after this call has taken the batch marker. The finally block
            // relies on it, so a call rejected by the credential check or by the marker check
            // never removes a marker that a concurrent run still holds.
            bool IsSetReids = false; //是否已经设置标记
            // The caller's own values are copied before UserID and TrueName can be replaced by the
            // default buyer settings below. This way the record written in finally names who
            // submitted the run, not the fallback account.
            string oldUserID = UserID;
            string oldTrueName = TrueName;
            ReturnModel rModel = new ReturnModel();
            // Collects text written during the child run. On success it is appended to the
            // returned message, and in finally it is always written to LogNet at INFO level.
            StringBuilder sb_log = new StringBuilder();
            BatchErrorModel errorModel = new BatchErrorModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    Tools.WriteLog(rModel.msg, "PC批量订单处理");
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }

                #region 防止异步处理
                DateTime dtNow = System.DateTime.Now;
                // A non-empty return from SetSingleValue is treated as meaning the marker is
                // already held. That text, followed by "任务正在处理中", goes back to the caller, and
                // IsSetReids stays false. dtNow is also the timestamp passed on to
                // Auto_HandleOrder_Childe.
                string returnmsg1 = RedisBLL.SetSingleValue(_CustomerCode, RedisBLL.key_OrderBathHand, $"{TrueName}于{dtNow}提交处理", 180);

                if (!string.IsNullOrEmpty(returnmsg1))
                {
                    returnmsg = returnmsg1 + ",任务正在处理中";
                    rModel.msg = returnmsg;
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                IsSetReids = true;
                #endregion

                #region 检查是否有单据未复核
                // The result is read by row position: row 0 counts unreviewed purchase orders, row
                // 1 inbound and row 2 outbound, taking the first column of each. Any count above
                // zero blocks the run. The table must hold at least three rows; with fewer, the
                // indexing throws and the catch block reports the error.
                DataTable dtResult = DAL.Get_IsCanBathHandOrder();
                string temp_error = "";
                if (MySqlDAL.DataHelper.ToInt(dtResult.Rows[0][0]) > 0)
                {
                    temp_error += "有采购单未复核，";
                }
                if (MySqlDAL.DataHelper.ToInt(dtResult.Rows[1][0]) > 0)
                {
                    temp_error += "有入库单未复核，";
                }
                if (MySqlDAL.DataHelper.ToInt(dtResult.Rows[2][0]) > 0)
                {
                    temp_error += "有出库单未复核，";
                }
                // Each pending kind adds its text followed by a full-width comma, and TrimEnd
                // removes the last one. For example, pending purchase and outbound documents give
                // "有采购单未复核，有出库单未复核".
                if (temp_error != "")
                {
                    returnmsg = temp_error.TrimEnd(',', '，');
                    rModel.msg = temp_error.TrimEnd(',', '，');
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                #endregion

                #region 账户相关信息
                // A blank caller id, after DataHelper.ToStringNew, falls back to the configured
                // default buyer account and name. From here on, only these possibly replaced
                // values are passed to the child run.
                if (DataHelper.ToStringNew(UserID) == "")
                {
                    UserID = DAL.Get_CommonParValue("默认采购员账户");
                    TrueName = DAL.Get_CommonParValue("默认采购员姓名");
                }
                #endregion

                #region 获得可处理订单单头
                // TicketCodeList is passed to the DAL unchanged. A null or empty result ends the
                // run with "无可处理订单", and that message is also what the record in finally stores.
                DataTable PS_order = DAL.Get_NeedHandleOrderListTwo(TicketCodeList);
                if (PS_order == null || PS_order.Rows.Count == 0)
                {
                    returnmsg = "无可处理订单";
                    rModel.msg = "无可处理订单";
                    rModel.isok = "fail";
                    Tools.WriteLog("无可处理订单", "PC批量订单处理");
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                #endregion


                // The count is the number of header rows loaded, not the number the child run
                // actually handled.
                orderNum = PS_order.Rows.Count;
                // orderCode is an out argument. If the child has assigned it before throwing, the
                // catch message shows that value; otherwise it stays empty there.
                Auto_HandleOrder_Childe(PS_order, dtNow, TrueName, UserID, "PC", sb_log, errorModel, out orderCode);
                sw1.Stop();
                TimeSpan t1 = sw1.Elapsed;
                // For example, 12 headers handled in 3.456 seconds give "自动处理订单【12】完成，用时【3.46秒】",
                // followed by any text gathered in sb_log.
                returnmsg = "自动处理订单【" + orderNum.ToString() + "】完成，用时【" + t1.TotalSeconds.ToString("0.00") + "秒】";
                if (sb_log.Length > 0)
                {
                    returnmsg += sb_log.ToString();
                }
                #region 判断是否处理准备待出库
                rModel.isok = "ok";
                rModel.msg = returnmsg;
                return Tools.ModelToJson<ReturnModel>(rModel);
                #endregion
            }
            catch (Exception e)
            {
                sw1.Stop();
                TimeSpan t1 = sw1.Elapsed;
                // The message holds the order code, if any, the elapsed seconds and the exception
                // text. It is also written to the tool log before being returned as "fail".
                returnmsg = string.Format("自动处理订单出错【{0}】用时【{1}秒】;异常【{2}】", orderCode, t1.TotalSeconds.ToString("0.00"), e.Message);
                Tools.WriteLog(returnmsg + "\r\n" + e.Message);
                rModel.msg = returnmsg;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            finally
            {
                // This finally block also runs after the early returns inside try, so the marker
                // is released on every path where this call set it.
                if (IsSetReids)
                {
                    RedisBLL.RemoveVaule(_CustomerCode, RedisBLL.key_OrderBathHand);
                }
                // A CompanyAutoHandleRecord row is inserted on every path, including a failed
                // credential check, and State is written as "ok" whatever the outcome. LogContetnt
                // is returnmsg plus the original id and name; returnmsg is still empty when the
                // credential check fails, because that branch sets only rModel.msg.
                Hashtable hashtable = new Hashtable();
                hashtable["CustomerCode"] = _CustomerCode;
                hashtable["Type"] = "自动订单处理[PC]";
                hashtable["State"] = "ok";
                hashtable["LogContetnt"] = returnmsg + "【[" + oldUserID + oldTrueName + "]】";
                // AddDate is stored as a date-only string, while AddTime keeps the full timestamp.
                // Get_OrderHandRecordList filters and sorts on AddTime.
                hashtable["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                hashtable["AddTime"] = DateTime.Now;
                CDAL.CommonInsert("CompanyAutoHandleRecord", hashtable);
                LogNet.WriteLog(sb_log.ToString(), LogNetType.INFO);
            }
        }


        /// <summary>
        /// 处理过期订单，返回是否可以处理
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="sb_order"></param>
        /// <param name="dtDetail"></param>
        /// <returns></returns>
        private bool HandGuoQiOrder(DataRow dr, StringBuilder sb_order, DataTable dtDetail)
        {
            // Going by the code, a true return means the order is left out of handling. It is
            // false only for an order in state "未处理" whose PayIsFinish is neither "待支付" nor "已作废",
            // that has detail rows and is not expired; only that case is logged as "可处理". Any
            // state other than "未处理" returns true.
            bool IsSuccess = false;//是否失败
            bool IsGQ = false;// 是否已过期
            Hashtable whereQD = new Hashtable();
            Hashtable keyValue1 = new Hashtable();
            // Example: state "未处理", PayIsFinish "待支付" and an ExpirationTime earlier than now sets
            // IsGQ, so the ticket is voided and true is returned. The same order with an empty
            // ExpirationTime returns true without any update.
            if (dr["State"].ToString() == "未处理")
            {
                if (dr["PayIsFinish"].ToString() == "待支付" || dr["PayIsFinish"].ToString() == "已作废")
                {
                    IsSuccess = true;
                    if (DataHelper.ToStringNew(dr["ExpirationTime"]) != "" && DataHelper.ToDateTime(dr["ExpirationTime"]) < DateTime.Now)
                    {
                        IsGQ = true;
                    }
                    sb_order.Append(string.Format("【{0}|{1}|待支付且未支付】", dr["TicketCode"], dr["State"]));
                }
                // An order with no detail rows is voided even when its payment state is not
                // pending or voided, so a paid order without details is also set to "已作废".
                if (dtDetail.Rows.Count == 0)
                {
                    sb_order.Append(string.Format("【{0}|{1}|没有详单】", dr["TicketCode"], dr["State"]));
                    IsGQ = true;
                }

                if (IsGQ)
                {
                    // The update targets WareHouseOrderTicket by ID and sets both PayIsFinish and
                    // State to "已作废". The two tables are cleared after use so they hold no stale
                    // keys.
                    whereQD["ID"] = dr["ID"];
                    keyValue1["PayIsFinish"] = "已作废";
                    keyValue1["State"] = "已作废";
                    CDAL.CommonUpdate("WareHouseOrderTicket", keyValue1, whereQD);
                    whereQD.Clear();
                    keyValue1.Clear();
                    IsSuccess = true;
                }

            }
            else
            {
                sb_order.Append(string.Format("【{0}|{1}】", dr["TicketCode"], dr["State"]));
                IsSuccess = true;
            }
            if (!IsSuccess)
            {
                sb_order.Append(string.Format("【{0}|{1}|可处理】", dr["TicketCode"], dr["State"]));
            }
            return IsSuccess;
        }

        /// <summary>
        /// dicAddress is a cache owned by the caller and shared across calls. An empty SupplierNo
        /// returns "待定" without touching the cache. A miss queries SupplierInfo for this customer
        /// and caches the result, caching "待定" too when the address is empty, so each supplier is
        /// queried once per dictionary.
        /// </summary>
        private string GetSupperInfo_GoodsAddress(Dictionary<string, string> dicAddress, string SupplierNo)
        {
            if (string.IsNullOrEmpty(SupplierNo))
            {
                return "待定";
            }
            else if (dicAddress.Keys.Contains(SupplierNo))
            {
                return dicAddress[SupplierNo];
            }
            else
            {
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["SupplierNo"] = SupplierNo;
                string GoodsAddress = CDAL.CommonSingleTableSingleColums("SupplierInfo", "GoodsAddress", ht);
                GoodsAddress = GoodsAddress == "" ? "待定" : GoodsAddress;
                dicAddress[SupplierNo] = GoodsAddress;
                return GoodsAddress;
            }
        }
        #endregion



        #region 批量订单处理记录
        /// <summary>
        /// 批量订单处理记录
        /// </summary>
        public string Get_OrderHandRecordList(string username, string password)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }

                // The conditions select this customer's records with AddTime on or after today's
                // midnight, newest first, with a page size of 15. The result therefore covers only
                // today's batch runs.
                List<MoreQueryCondition> listCondition = new List<MoreQueryCondition>()
                {
                    new MoreQueryCondition(){ ColumnName="CustomerCode",Value=_CustomerCode},
                    new MoreQueryCondition(){ ColumnName="AddTime",ColumnWhereType=MoreQueryEnum.whereGreaterEqualTo.ToString() ,Value=DateTime.Now.Date.ToString()},
                    new MoreQueryCondition(){ ColumnName="AddTime",Type=MoreQueryEnum.order.ToString(),Value=MoreQueryEnum.desc.ToString() },
                    new MoreQueryCondition(){ Type=MoreQueryEnum.Page.ToString(),ColumnWhereType=MoreQueryEnum.PageSize.ToString(),Value="15" },
                };
                DataTable dt = CDAL.CommonSingleTableList("CompanyAutoHandleRecord", listCondition, null);
                A_ReturnModelInfoWhenDataTable(dt, rModel);
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }

        #endregion


        #region 设置筛选日期
        /// <summary>
        /// 设置筛选日期
        /// </summary>
        public string Post_FilDataInsert(string username, string password, string FilDate, string AddUser)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                DateTime dtFilDate;
                // TryParse uses the current culture. An unparsable string is rejected before
                // anything touches the database.
                if (!DateTime.TryParse(FilDate, out dtFilDate))
                {
                    rModel.msg = "请选择正确的日期";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }

                Hashtable hashtable = new Hashtable();
                // Only the date part is stored, so any time of day in FilDate is dropped. This
                // matches the date-only comparison in IsCanContinueHandOrder.
                hashtable["FilDate"] = dtFilDate.Date;
                hashtable["IsEnable"] = "是";
                hashtable["CustomerCode"] = _CustomerCode;
                // The duplicate check matches only enabled rows for this customer and date. A date
                // that was cancelled (IsEnable "否") can therefore be added again.
                if (CDAL.CommonIsExist("CommanyAutoHandFiltration", hashtable) > 0)
                {
                    rModel.msg = "当前日期已经添加，请勿重复添加";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                // AddTime and AddUser are added after the existence check, so the check compares
                // only date, flag and customer. The same table then serves as the insert's column
                // set.
                hashtable["AddTime"] = DateTime.Now;
                hashtable["AddUser"] = AddUser;
                if (CDAL.CommonInsert("CommanyAutoHandFiltration", hashtable) > 0)
                {
                    rModel.msg = "添加成功";
                    rModel.isok = "ok";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                else
                {
                    rModel.msg = "添加失败";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        #endregion

        #region 作废设置的筛选日期
        /// <summary>
        ///作废设置的筛选日期
        /// </summary>
        public string Post_FilData_Cancel(string username, string password, string ID, string AddName)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                // The cancel is a soft update that sets IsEnable to "否" and records who made the
                // change and when. The row is matched by ID alone.
                Hashtable hashtableWhere = new Hashtable(){["ID"]=ID};
                Hashtable hashtableSet = new Hashtable() { ["IsEnable"] = "否", ["ModTime"] = DateTime.Now, ["ModUser"] = AddName };
                // A result above zero is taken as success; otherwise the reply is "作废失败".
                if (CDAL.CommonUpdate("CommanyAutoHandFiltration", hashtableSet, hashtableWhere) > 0)
                {
                    rModel.msg = "作废成功";
                    rModel.isok = "ok";
                }
                else
                {
                    rModel.msg = "作废失败";
                    rModel.isok = "fail";
                }
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        #endregion


        #region 获取筛选日期
        /// <summary>
        /// 获取筛选日期
        /// </summary>
        public string Get_FilData_List(string username, string password)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }

                // Returns this customer's enabled filter dates from today onward, latest date
                // first, with a page size of 50. Past dates are not listed even while still
                // enabled.
                List<MoreQueryCondition> listCondition = new List<MoreQueryCondition>()
                {
                    new MoreQueryCondition(){ ColumnName="CustomerCode",Value=_CustomerCode},
                    new MoreQueryCondition(){ ColumnName="IsEnable",Value="是"},
                    new MoreQueryCondition(){ ColumnName="FilDate",ColumnWhereType=MoreQueryEnum.whereGreaterEqualTo.ToString() ,Value=DateTime.Now.Date.ToString()},
                    new MoreQueryCondition(){ ColumnName="FilDate",Type=MoreQueryEnum.order.ToString(),Value=MoreQueryEnum.desc.ToString() },
                    new MoreQueryCondition(){ Type=MoreQueryEnum.Page.ToString(),ColumnWhereType=MoreQueryEnum.PageSize.ToString(),Value="50" },
                };
                DataTable dt = CDAL.CommonSingleTableList("CommanyAutoHandFiltration", listCondition, null);
                A_ReturnModelInfoWhenDataTable(dt, rModel);
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        #endregion 



        /// <summary>
        /// 是否能继续获取筛选过的数据
        /// </summary>
        /// <returns></returns>
        private bool IsCanContinueHandOrder(string CustomerCode)
        {
            // Uses the CustomerCode argument rather than _CustomerCode. The match needs FilDate to
            // equal today's date exactly, which holds because Post_FilDataInsert stores date-only
            // values.
            Hashtable hashtable = new Hashtable() { ["CustomerCode"] = CustomerCode, ["IsEnable"] = "是", ["FilDate"] = DateTime.Now.Date };
            if (CDAL.CommonIsExist("CommanyAutoHandFiltration", hashtable) > 0)
            {
                //如果存在，则说明需要过滤；所以返回false
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 通过商品类别建立按地域调价
        /// </summary>
        public string CreateArea_BathInsert(string username, string password, string UserID, string TrueName, string area)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }


                // Loads every goods row for the customer with only the columns needed to seed area
                // prices.
                Hashtable whereGoods = new Hashtable();
                whereGoods["CustomerCode"] = _CustomerCode;
                string[] arrayGoodsColumns = { "GoodsCode", "GoodsName", "ParentCagegoryID", "ParentCagegoryName", "SaleNewPrice" };
                DataTable dtGoods = CDAL.CommonSingleTableList("Goods", whereGoods, arrayGoodsColumns);

                DateTime dtNow = System.DateTime.Now;
                // The same condition table, now with Area added, finds the goods that already have
                // a price row for this area. Those goods are skipped below.
                whereGoods["Area"] = area;
                string[] arrayGoodsChangePriceInf = { "GoodsCode" };
                DataTable dt1 = CDAL.CommonSingleTableList("GoodsChangePriceInf", whereGoods, arrayGoodsChangePriceInf);
                Hashtable hashtable = new Hashtable();
                bool IsExits = false;//查询到的list是否含有数据
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    IsExits = true;
                }
                List<string> listSqlString = new List<string>();
                int successNum = 0;
                int errorNum = 0;
                for (int i = 0; i < dtGoods.Rows.Count; i++)
                {
                    DataRow dr = dtGoods.Rows[i];
                    // A goods row gets an insert when no area rows exist at all, or when the
                    // Select filter finds no row with its GoodsCode. The filter is built by
                    // quoting the code inside the expression string.
                    if (IsExits==false|| dt1.Select("GoodsCode='" + DataHelper.ToStringNew(dr["GoodsCode"]) + "'").Count() == 0)
                    {
                        hashtable["CustomerCode"] = _CustomerCode;
                        hashtable["GoodsCode"] = dr["GoodsCode"];
                        hashtable["GoodsName"] = dr["GoodsName"];
                        hashtable["CagegoryID"] = dr["ParentCagegoryID"];
                        hashtable["CategoryName"] = dr["ParentCagegoryName"];
                        hashtable["Area"] = area;
                        // The new area row starts with BasePrice and UnitPrice both equal to the
                        // goods' current SaleNewPrice.
                        hashtable["BasePrice"] = dr["SaleNewPrice"];
                        hashtable["UnitPrice"] = dr["SaleNewPrice"];
                        hashtable["AddModifyTime"] = dtNow;
                        hashtable["AddUserName"] = TrueName;
                        listSqlString.Add(CDAL.CommonInsert_ReturnSql("GoodsChangePriceInf", hashtable));
                        hashtable.Clear();
                    }

                    // Statements are flushed every 500 inserts and again at the last goods row,
                    // even when that row was skipped, so the remainder is always sent. For
                    // example, 1203 new rows go out as batches of 500, 500 and 203. A batch that
                    // returns false counts all its statements as failures.
                    if (listSqlString.Count == 500 || i == dtGoods.Rows.Count - 1)
                    {
                        if (CDAL.CommonTranBathSql(listSqlString))
                        {
                            successNum += listSqlString.Count;
                        }
                        else
                        {
                            errorNum += listSqlString.Count;
                        }
                        listSqlString.Clear();
                    }
                }
                rModel.isok = "ok";
                // Empty goods data skips the loop and reports zero successes and zero failures.
                rModel.msg = "成功【" + successNum.ToString() + "】条；失败【" + errorNum.ToString() + "】条";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        /// <summary>
        /// Returns the rows of CompanyWxPushMsgUserView for this customer and the given Type.
        /// </summary>
        public string Get_CompanyWxPushMsgUserView(string username, string password, string Type)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }

                Hashtable hashtable = new Hashtable();
                hashtable["CustomerCode"] = _CustomerCode;
                hashtable["Type"] = Type;
                DataTable dt = CDAL.CommonSingleTableList("CompanyWxPushMsgUserView", hashtable, null); 
                A_ReturnModelInfoWhenDataTable(dt, rModel);
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }

        /// <summary>
        /// Json is parsed into a BathUpdateGoodsInfoModel. Each listed goods row gets a new
        /// SaleNewPrice from Get_NewPrice using the request's change type, mode and amount. Each of
        /// its GoodsChangePriceInf rows is then recomputed from that new base with the row's own
        /// parameters. All statements go to CommonTranBathSql in one call.
        /// </summary>
        public string Post_BathUpdateGoodsPrice(string username, string password,string Json)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                var model = Tools.JsonToModel2Single<MySqlDAL.CommonModel.BathUpdateGoodsInfoModel>(Json);
                DataTable dt = DAL.Get_GoodsByGoodsCodeList(model.GoodsS);
                if (dt == null || dt.Rows.Count == 0)
                {
                    rModel.msg = "未查询到货物信息";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                List<string> listSqlS = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    decimal decNew= Get_NewPrice(DataHelper.ToDecimal(dr["SaleNewPrice"]), model.ChangeType, model.FixedOrPercent, DataHelper.ToDecimal(model.Numerical));
                    // String values pass through EscapeSqlValue. The price uses the decimal's
                    // default formatting, and the timestamp uses DateTime.Now.ToString in the
                    // current culture.
                    listSqlS.Add("update  Goods set SaleNewPrice='" + decNew + "',AddModifyTime='" + DateTime.Now.ToString() + "',AddUserName='" + EscapeSqlValue(model.UserName) + "' where CustomerCode='" + EscapeSqlValue(_CustomerCode) + "' and GoodsCode='" + EscapeSqlValue(DataHelper.ToStringNew(dr["GoodsCode"])) + "'");


                    Hashtable hashtable = new Hashtable();
                    hashtable["CustomerCode"] = _CustomerCode;
                    hashtable["GoodsCode"] = DataHelper.ToStringNew(dr["GoodsCode"]);
                    // One query per goods row loads its area price rows. Each area price is
                    // derived from decNew, not from the old stored price.
                    DataTable dt1 = CDAL.CommonSingleTableList("GoodsChangePriceInf", hashtable, null);
                    foreach (DataRow dr1 in dt1.Rows)
                    {
                        string ID = DataHelper.ToStringNew(dr1["ID"]);
                        decimal areaDecNew = Get_NewPrice(decNew, DataHelper.ToStringNew(dr1["ChangeType"]), DataHelper.ToStringNew(dr1["FixedOrPercent"]), DataHelper.ToDecimal(dr1["Numerical"]));
                        string temp1 = GetUpdateBaseAreaPrice(DataHelper.ToStringNew(dr["GoodsName"]),DataHelper.ToStringNew(dr["ParentCagegoryID"]),DataHelper.ToStringNew(dr["ParentCagegoryName"]),decNew.ToString(),areaDecNew.ToString() ,model.UserName, ID);
                        listSqlS.Add(temp1);
                    }
                }
                if (listSqlS.Count > 0)
                {
                    // A false result returns "价格更新失败"; otherwise the reply is "ok".
                    if (!CDAL.CommonTranBathSql(listSqlS))
                    {
                        rModel.msg = "价格更新失败";
                        rModel.isok = "fail";
                        return Tools.ModelToJson<ReturnModel>(rModel);
                    }
                }
                rModel.isok = "ok";
                rModel.msg = "ok";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        /// <summary>
        /// Same flow as Post_BathUpdateGoodsPrice, but the base price is each row's DiscountPrice.
        /// The change type, mode and amount come from each row that Get_NeedUpdatePriceByPurchase
        /// returns for the given ticket codes, not from the request. TrueName is recorded as the
        /// editor.
        /// </summary>
        public string Post_BathUpdateGoodsPrice_ByPurchase(string username, string password, string TiketCodeList, string UserID, string TrueName)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                DataTable dt = DAL.Get_NeedUpdatePriceByPurchase(TiketCodeList);
                if (dt == null || dt.Rows.Count == 0)
                {
                    rModel.msg = "未查询到货物信息";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                List<string> listSqlS = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Here dr["ChangeType"] and dr["FixedOrPercent"] use ToString directly, while
                    // the area rows below go through DataHelper.ToStringNew.
                    decimal decNew = Get_NewPrice(DataHelper.ToDecimal(dr["DiscountPrice"]),dr["ChangeType"].ToString(),dr["FixedOrPercent"].ToString(), DataHelper.ToDecimal(dr["Numerical"]));
                    listSqlS.Add("update  Goods set SaleNewPrice='" + decNew + "',AddModifyTime='" + DateTime.Now.ToString() + "',AddUserName='" + EscapeSqlValue(TrueName) + "' where CustomerCode='" + EscapeSqlValue(_CustomerCode) + "' and GoodsCode='" + EscapeSqlValue(DataHelper.ToStringNew(dr["GoodsCode"])) + "'");

                    Hashtable hashtable = new Hashtable();
                    hashtable["CustomerCode"] = _CustomerCode;
                    hashtable["GoodsCode"] = DataHelper.ToStringNew(dr["GoodsCode"]);
                    DataTable dt1 = CDAL.CommonSingleTableList("GoodsChangePriceInf", hashtable, null);
                    foreach (DataRow dr1 in dt1.Rows)
                    {
                        string ID = DataHelper.ToStringNew(dr1["ID"]);
                        decimal areaDecNew = Get_NewPrice(decNew, DataHelper.ToStringNew(dr1["ChangeType"]), DataHelper.ToStringNew(dr1["FixedOrPercent"]), DataHelper.ToDecimal(dr1["Numerical"]));
                        string temp1 = GetUpdateBaseAreaPrice(DataHelper.ToStringNew(dr["GoodsName"]), DataHelper.ToStringNew(dr["ParentCagegoryID"]), DataHelper.ToStringNew(dr["ParentCagegoryName"]), decNew.ToString(), areaDecNew.ToString(), TrueName, ID);
                        listSqlS.Add(temp1);
                    }
                }
                if (listSqlS.Count > 0)
                {
                    if (!CDAL.CommonTranBathSql(listSqlS))
                    {
                        rModel.msg = "价格更新失败";
                        rModel.isok = "fail";
                        return Tools.ModelToJson<ReturnModel>(rModel);
                    }
                }
                rModel.isok = "ok";
                rModel.msg = "ok";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }


        #region 采购配送查询
        /// <summary>
        /// 采购配送查询
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="GoodsName"></param>
        /// <returns></returns>
        public string Get_PurchasePsQuery(string username, string password, string BeginDate, string EndDate ,string GoodsName)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                Hashtable hash = new Hashtable();
                hash["CustomerCode"] = _CustomerCode;
                hash["BeginDate"] = BeginDate;
                hash["EndDate"] = EndDate;
                // The procedure gets the customer code and the raw BeginDate and EndDate strings,
                // with no parsing here.
                DataTable dt = CDAL.CommonPro_ReturnDataTable("GetGoodsCgPsInfo", hash);
                // Clone copies only the schema, so dtNew starts empty and receives just the
                // matching rows.
                DataTable dtNew = dt.Clone();
                // Any GoodsName other than "" filters by exact, case-sensitive equality. A null
                // argument also takes this branch and then matches rows whose GoodsName is DBNull.
                if (GoodsName!="")
                {
                    var EnumRows = dt.AsEnumerable().Where(x => x.Field<string>("GoodsName")== GoodsName );
                    foreach (DataRow DataRow in EnumRows)
                    {
                        dtNew.Rows.Add(DataRow.ItemArray);
                    }
                    A_ReturnModelInfoWhenDataTable(dtNew, rModel);
                }
                else
                {
                    A_ReturnModelInfoWhenDataTable(dt, rModel); 
                }                
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                // The friendlier text replaces the exception message only when it equals this
                // serializer message exactly. Any other message is returned unchanged.
                if (rModel.msg== "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    rModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }
        /// <summary>
        /// Returns the purchase-side detail rows for one goods code on AddDate, with the same
        /// credential check and the same handling of oversized results.
        /// </summary>
        public string Get_PurchasePsQuery_Detail_Cg(string username, string password, string AddDate, string GoodsCode)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                DataTable dt = DAL.Get_PurchasePsQuery_Detail_Cg(AddDate, GoodsCode);
                A_ReturnModelInfoWhenDataTable(dt, rModel);
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                if (rModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    rModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }


        /// <summary>
        /// Returns the delivery-side detail rows for one goods code on AddDate. It mirrors
        /// Get_PurchasePsQuery_Detail_Cg but calls the _Ps DAL query.
        /// </summary>
        public string Get_PurchasePsQuery_Detail_Ps(string username, string password, string AddDate, string GoodsCode)
        {
            ReturnModel rModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))/*检查接口调用的账号密码*/
                {
                    rModel.msg = "接口账号密码有错";
                    rModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rModel);
                }
                DataTable dt = DAL.Get_PurchasePsQuery_Detail_Ps(AddDate, GoodsCode);
                A_ReturnModelInfoWhenDataTable(dt, rModel);
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
            catch (Exception e)
            {
                rModel.msg = e.Message;
                if (rModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    rModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                rModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rModel);
            }
        }

        #endregion

    }
}
