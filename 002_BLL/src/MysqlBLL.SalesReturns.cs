/*
 * Four web-service entry points each record one review step of a sales-return ticket, writing to
 * the return ticket header (WareHouseReturnTicket) and its detail rows. Every method checks the
 * interface credentials, parses a header JSON and a detail JSON, and turns each row into a batched
 * update or insert. The batch is submitted through one CommonTranBathSqlPar call, and the outcome
 * is returned as a JSON ReturnModel. The first three methods fill Auditor2, Auditor3 or Auditor4
 * with their own quantities and notes, and the first two of those can also store picture rows. The
 * final purchase confirmation fills Auditor1, posts amounts against the original outbound ticket
 * and its fee totals, creates inbound tickets, and records weighted purchase prices.
 */
using MySqlDAL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using MySqlDAL.Model;
namespace BLL
{   /// <summary>
    /// MYSql数据服务
    /// </summary>
    public partial class MysqlBLL
    {
        /// <summary>
        /// 采购接受
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TotalJson"></param>
        /// <param name="DetailJson"></param>
        /// <returns></returns>
        public string Post_CgJs_InsertReturnGoods(string username, string password, string TotalJson, string DetailJson)
        {
            // Every exit, including a credential failure or an exception, returns this model as
            // JSON instead of throwing, so callers always receive a message and an isok flag.
            var rm = new ReturnModel();
            try
            {
                // Credentials are checked before any JSON is parsed, so a bad account never
                // touches the database.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = "fail";
                    return Tools.ModelToJson(rm);
                }
                var returnGoodsModel_Total = Tools.JsonToModel2Single< XsReturnGoodsModel_Total>(TotalJson);
                List<XsReturnGoodsModel_Detail> returnGoodsModel_Detail = Tools.JsonToModel2<XsReturnGoodsModel_Detail>(DetailJson);
                List<BathSqlModel> list = new List<BathSqlModel>();
                // The result starts as inconsistent and flips to consistent once any detail row
                // arrives as accepted. For example, rows marked rejected, accepted, rejected give
                // the consistent result.
                string auditor1Result = "N：数据不一致";
                var _dicUpdate = new Hashtable();
                for (int i = 0; i < returnGoodsModel_Detail.Count; i++)
                {
                    // The same table is reused for every row. It is cleared first so that the
                    // zeroed quantity keys added for a rejected row do not carry over into the
                    // next row.
                    _dicUpdate.Clear();
                    var _dtDetialRow = returnGoodsModel_Detail[i];
                    _dicUpdate["GoodsState"] = _dtDetialRow.GoodsState;
                    _dicUpdate["CgJsNoe"] = _dtDetialRow.CgJsNoe;
                    // Accepted rows only update their state and note. Any other state also zeroes
                    // all six quantity columns, so later steps see nothing to process for that
                    // row.
                    if (_dtDetialRow.GoodsState == "已接受")
                    {
                        auditor1Result = "Y：数据一致";
                    }
                    else
                    {
                        _dicUpdate["PsConQuantifty"] = 0;
                        _dicUpdate["BkyQuantifty"] = 0;
                        _dicUpdate["CgBsNum"] = 0;
                        _dicUpdate["CgRkNum"] = 0;
                        _dicUpdate["CgXsFzNum"] = 0;
                        _dicUpdate["CgTgNum"] = 0;
                    }
                    // The where clause needs both the row ID and the return ticket code, so an ID
                    // from another ticket updates nothing. Each row gets its own tag, "B0", "B1"
                    // and so on.
                    list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicketDetail", _dicUpdate
                  , new Hashtable() { { "ID", _dtDetialRow.ID }, { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "B" + i.ToString()));
                }
                // The header's second review slot receives the combined result, the submitting
                // user, the current time and the note. It is added after all detail statements.
                list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicket", new Hashtable() { { "Auditor2Result", auditor1Result }, { "Auditor2", returnGoodsModel_Total.XSUserName }
                                                   ,{"Auditor2Time",DateTime.Now},{"Auditor2Note",returnGoodsModel_Total.Note} }
                                                   , new Hashtable() { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "A0"));
                // The statements are submitted together, and the boolean result picks the OK or
                // failure message.
                if (CDAL.CommonTranBathSqlPar(list))
                {
                    Tools.MD_OK(rm);
                }
                else
                {
                    Tools.MD_fail(rm, "采购接受提交失败");
                }
                return Tools.ModelToJson(rm);

            }
            catch (Exception e)
            {
                // The exception text goes back to the caller as the failure message.
                rm.msg = e.Message;
                rm.isok = "fail";
                return Tools.ModelToJson(rm);

            }
        }

        /// <summary>
        /// 配送确认
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TotalJson"></param>
        /// <param name="DetailJson"></param>
        /// <returns></returns>
        public string Post_Ps_InsertReturnGoods(string username, string password, string TotalJson, string DetailJson,string DetailPic)
        {
            // Same credential check and JSON shape as the acceptance step, plus an optional
            // picture list in DetailPic.
            var rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = "fail";
                    return Tools.ModelToJson(rm);
                }
                var returnGoodsModel_Total = Tools.JsonToModel2Single<XsReturnGoodsModel_Total>(TotalJson);
                List<XsReturnGoodsModel_Detail> returnGoodsModel_Detail = Tools.JsonToModel2<XsReturnGoodsModel_Detail>(DetailJson);
                List<XS_ReturnGoodsPic> _List_XS_ReturnGoodsPic = new List<XS_ReturnGoodsPic>();
                List<BathSqlModel> list = new List<BathSqlModel>();

                // Each posted detail row gets an update, whatever its state.
                for (int i = 0; i < returnGoodsModel_Detail.Count; i++)
                {
                    var _dtDetialRow = returnGoodsModel_Detail[i];

                    // Stores the delivery-confirmed quantity and note. SjConUserName takes the
                    // header's XsUserID and SjConTrueName takes XSUserName, both stamped with the
                    // current time.
                    list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicketDetail", new Hashtable() { { "PsConQuantifty", _dtDetialRow.PsConQuantifty }
                                                   ,{"SjConNote",_dtDetialRow.SjConNote},{"SjConUserName",returnGoodsModel_Total.XsUserID}
                                                   ,{"SjConTrueName",returnGoodsModel_Total.XSUserName},{"SjConTime",DateTime.Now}}
                  , new Hashtable() { { "ID", _dtDetialRow.ID }, { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "B" + i.ToString()));
                }

                // This step fills the header's third review slot.
                list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicket", new Hashtable()
                                                   { { "Auditor3", returnGoodsModel_Total.XSUserName }
                                                   ,{"Auditor3Time",DateTime.Now},{"Auditor3Note",returnGoodsModel_Total.Note} }
                                                   , new Hashtable() { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "A0"));

                // Pictures are optional. An empty or null DetailPic skips the picture inserts, and
                // the rest of the batch still goes through.
                if (!string.IsNullOrEmpty(DetailPic))
                {
                    _List_XS_ReturnGoodsPic = Tools.JsonToModel2<XS_ReturnGoodsPic>(DetailPic);
                    for (int i = 0; i < _List_XS_ReturnGoodsPic.Count; i++)
                    {
                        var model = _List_XS_ReturnGoodsPic[i];

                        // One insert per picture with DeleteMark 0, tied to the return ticket and
                        // to the detail row named by the picture's DetailID. The tags "I0", "I1"
                        // and so on keep them apart from the "B" detail tags.
                        list.Add(CDAL.CommonInsert_ReturnBathSql("WareHouseReturnTicketDetailPic", new Hashtable() { { "CustomerCode", _CustomerCode }
                                                       ,{"TicketCodeTic",returnGoodsModel_Total.RtTicketCode},{"DetailID",model.DetailID}
                                                       ,{"UserType",model.UserType},{"DeleteMark",0},{"PicUrl",model.PicUrl},{"AddUser",returnGoodsModel_Total.XSUserName},{"AddTime",DateTime.Now} }
                              , "I" + i.ToString()));
                    }
                }

                // Picture inserts and the detail and header updates are submitted together in one
                // call.
                if (CDAL.CommonTranBathSqlPar(list))
                {
                    Tools.MD_OK(rm);
                }
                else
                {
                    Tools.MD_fail(rm, "配送确认提交失败");
                }
                return Tools.ModelToJson(rm);

            }
            catch (Exception e)
            {
                rm.msg = e.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);

            }
        }

        /// <summary>
        /// 库管确认
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TotalJson"></param>
        /// <param name="DetailJson"></param>
        /// <returns></returns>
        public string Post_Kg_InsertReturnGoods(string username, string password, string TotalJson, string DetailJson, string DetailPic)
        {
            // Mirrors the delivery confirmation step but writes the warehouse-keeper fields and
            // the fourth header review slot.
            var rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = "fail";
                    return Tools.ModelToJson(rm);
                }
                var returnGoodsModel_Total = Tools.JsonToModel2Single<XsReturnGoodsModel_Total>(TotalJson);
                var returnGoodsModel_Detail = Tools.JsonToModel2<XsReturnGoodsModel_Detail>(DetailJson);
                List<XS_ReturnGoodsPic> _List_XS_ReturnGoodsPic = new List<XS_ReturnGoodsPic>();
                List<BathSqlModel> list = new List<BathSqlModel>();

                for (int i = 0; i < returnGoodsModel_Detail.Count; i++)
                {
                    var _dtDetialRow = returnGoodsModel_Detail[i];
                    // Stores both BkyQuantifty and KGConQuantifty from the posted row, plus the
                    // keeper's note, the user ID and name, and the current time.
                    list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicketDetail", new Hashtable() { { "BkyQuantifty", _dtDetialRow.BkyQuantifty }, { "KGConQuantifty", _dtDetialRow.KGConQuantifty }
                                                   ,{"KGConNote",_dtDetialRow.KGConNote},{"KGConUserName",returnGoodsModel_Total.XsUserID}
                                                   ,{"KGConTrueName",returnGoodsModel_Total.XSUserName},{"KGConTime",DateTime.Now}}
                  , new Hashtable() { { "ID", _dtDetialRow.ID }, { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "B" + i.ToString()));
                }

                // Fills the header's fourth review slot with the user, time and note.
                list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicket", new Hashtable() { { "Auditor4", returnGoodsModel_Total.XSUserName }
                                                   ,{"Auditor4Time",DateTime.Now},{"Auditor4Note",returnGoodsModel_Total.Note} }
                                                   , new Hashtable() { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, "A0"));

                // Picture handling matches the delivery step: it runs only when DetailPic is
                // non-empty and uses the same insert shape.
                if (!string.IsNullOrEmpty(DetailPic))
                {
                    _List_XS_ReturnGoodsPic = Tools.JsonToModel2<XS_ReturnGoodsPic>(DetailPic);

                    for (int i = 0; i < _List_XS_ReturnGoodsPic.Count; i++)
                    {
                        var model = _List_XS_ReturnGoodsPic[i];

                        list.Add(CDAL.CommonInsert_ReturnBathSql("WareHouseReturnTicketDetailPic", new Hashtable() { { "CustomerCode", _CustomerCode }
                                                       ,{"TicketCodeTic",returnGoodsModel_Total.RtTicketCode},{"DetailID",model.DetailID}
                                                       ,{"UserType",model.UserType},{"DeleteMark",0},{"PicUrl",model.PicUrl},{"AddUser",returnGoodsModel_Total.XSUserName},{"AddTime",DateTime.Now} }
                              , "I" + i.ToString()));
                    }
                }

                // Every statement built above is submitted in a single call.
                if (CDAL.CommonTranBathSqlPar(list))
                {
                    Tools.MD_OK(rm);
                }
                else
                {
                    Tools.MD_fail(rm, "库管确认提交失败");
                }
                return Tools.ModelToJson(rm);

            }
            catch (Exception e)
            {
                rm.msg = e.Message;
                rm.isok = "fail";
                return Tools.ModelToJson(rm);

            }
        }

        /// <summary>
        /// 采购确认
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TotalJson"></param>
        /// <param name="DetailJson"></param>
        /// <returns></returns>
        public string Post_CgCon_InsertReturnGoods(string username, string password, string TotalJson, string DetailJson)
        {
            // The final purchase confirmation. It sets split quantities per row, adjusts money on
            // the source outbound ticket, creates inbound tickets per store type, and records
            // weighted average buy prices. It is guarded against concurrent resubmission by a
            // short-lived Redis key.
            var rm = new ReturnModel();
            // Declared outside the try so the finally block can read it. It stays empty until this
            // call has successfully claimed the lock.
            string _redisKey = "";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rm);
                }
                // Despite their names, the four totalmoney_* variables add up quantities per store
                // type. Only TotalMoney holds an amount.
                decimal TotalMoney = 0, TotalQty = 0, totalmoney_RK = 0, totalmoney_TG = 0, totalmoney_BS = 0, totalmoney_Xsfz = 0;
                // Letters combined with loop indices give every batched statement a distinct tag.
                // For example, detail row 3 yields "Q3" for its return-detail update and "W3" for
                // its outbound-detail update.
                var _SQLpre = new string[19] { "Q","W","E","R","T","Y","U","I","O","P","A","S","D","F","G","H","J","K","L"};
                var now = DateTime.Now;
                var returnGoodsModel_Total = Tools.JsonToModel2Single<XsReturnGoodsModel_Total>(TotalJson);
                List<XsReturnGoodsModel_Detail> returnGoodsModel_Detail = Tools.JsonToModel2<XsReturnGoodsModel_Detail>(DetailJson);
                // The lock key is scoped per return ticket, so confirmations of different tickets
                // do not block each other.
                _redisKey = "CgCon" + returnGoodsModel_Total.RtTicketCode;
                // Stores the user name only if the key is absent. A non-empty result means another
                // submission for the same ticket already holds the key, and that returned text is
                // shown to the user.
                var _Rediss = RedisBLL.SetValueWhenNotExist(_CustomerCode, _redisKey, returnGoodsModel_Total.XSUserName, 3);
                if (!string.IsNullOrEmpty(_Rediss))
                {
                    // The key is cleared so that the finally block does not remove the lock owned
                    // by the submission already in progress.
                    _redisKey = "";
                    rm.msg = "提交失败【重复提交】【" + _Rediss + "】,请等3秒再提交";
                    rm.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rm); ;
                }
                // Refuses a second confirmation once the header's first review result already
                // reads consistent. The header update built further down writes exactly that
                // value.
                if (CDAL.CommonIsExist("WareHouseReturnTicket", new Hashtable(){
                    {"TicketCodeTic",returnGoodsModel_Total.RtTicketCode}
                    ,{"Auditor1Result","Y：数据一致"}
                }) > 0)
                {
                    Tools.MD_fail(rm, "该退货单已审核，请刷新后查看");
                    return Tools.ModelToJson<ReturnModel>(rm); 
                }
                var list = new List<BathSqlModel>();
                // Only stored detail rows in the accepted state are loaded. Their price and
                // outbound detail ID come from the database, not from the posted JSON.
                var dtDetial = CDAL.CommonSingleTableList("WareHouseReturnTicketDetail", new Hashtable()
                                            { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode }, { "GoodsState","已接受" } }
                                            , new string[] { "ID", "DiscountPrice", "OutDetailID", "GoodsCode","GoodsName", "CagegoryID", "CategoryName","ParentCagegoryID","ParentCagegoryName", "DictContent", "Unit","GoodsState","SpecificationID","SaleAmount" });

                var dtReturnTotal = CDAL.CommonSingleTableList("WareHouseReturnTicket", new Hashtable()
                                            { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }
                                            , new string[7] { "ConvrTicket", "ClientNo", "TicketType", "TicketCodeTic", "TicketCode", "ClientName", "ClientArea" });
                // Requires the return ticket header to exist. ConvrTicket links it to the outbound
                // ticket whose money is adjusted below.
                var _ConvrTicket = dtReturnTotal.Rows[0]["ConvrTicket"].ToString();
                var _hs = new Hashtable() { { "TicketCode", _ConvrTicket }, { "CustomerCode", _CustomerCode } };
                // The same filter (_hs) is reused later as the where clause for the outbound
                // ticket update.
                var dtOutticket = CDAL.CommonSingleTableList("WarehouseOutTicket", _hs, new string[]{
                        "Auditor1Result","TotalMoney"
                    });
                for (int i = 0; i < returnGoodsModel_Detail.Count; i++)
                {
                    var _DT = returnGoodsModel_Detail[i];
                    // Rows posted as rejected are skipped entirely, so they add nothing to the
                    // totals and produce no statements here.
                    if (_DT.GoodsState == "已驳回")
                        continue;
                    // Matches the posted row to its stored accepted row by ID to get the stored
                    // price and outbound detail link.
                    var _drDetail = dtDetial.AsEnumerable().FirstOrDefault(x => x.Field<int>("ID") == _DT.ID);
                    var DiscountPrice = _drDetail.Field<decimal>("DiscountPrice");
                    var __OutDetailID = _drDetail.Field<int>("OutDetailID");
                    // DiscountAmount covers the scrap, restock and return-to-supplier quantities
                    // but not CgXsFzNum. For example, 2 + 3 + 1 at price 10 gives 60.
                    list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicketDetail", new Hashtable()
                                { { "CgBsNum", _DT.CgBsNum }, { "CgRkNum", _DT.CgRkNum }, { "CgXsFzNum", _DT.CgXsFzNum }, { "CgTgNum", _DT.CgTgNum }
                                  , { "CgBsNumNote", _DT.CgBsNumNote }, { "CgRkNumNote", _DT.CgRkNumNote }, { "CgXsFzNumNote", _DT.CgXsFzNumNote }, { "CgTgNumNote", _DT.CgTgNumNote }
                                     ,{"SupplierNo",_DT.SupplierNo}, {"SupplierName",_DT.SupplierName}
                                     ,{"DiscountAmount",(_DT.CgBsNum+_DT.CgRkNum+_DT.CgTgNum)* DiscountPrice}}
                                , new Hashtable() { { "ID", _DT.ID } }, _SQLpre[0] + i.ToString()));
                    // The stored price is copied onto the posted row so that the weighted-price
                    // step later reads it from rd.
                    _DT.DiscountPrice = DiscountPrice;
                    // These per-type sums decide which inbound tickets get created further down.
                    totalmoney_RK += _DT.CgRkNum;
                    totalmoney_BS += _DT.CgBsNum;
                    totalmoney_TG += _DT.CgTgNum;
                    totalmoney_Xsfz += _DT.CgXsFzNum;


                    // Ticket totals use the same three-quantity rule as DiscountAmount, so
                    // TotalMoney equals the sum of the per-row DiscountAmount values.
                    TotalMoney += (_DT.CgBsNum + _DT.CgRkNum + _DT.CgTgNum) * DiscountPrice;
                    TotalQty += _DT.CgBsNum + _DT.CgRkNum + _DT.CgTgNum;
                    // Sets, rather than adds to, the returned quantity on the linked outbound
                    // detail row.
                    list.Add(CDAL.CommonUpdate_ReturnBathSql("WarehouseOutTicketDetail", new Hashtable()
                                {
                                    {"ReturnQuantity" , _DT.CgBsNum+_DT.CgRkNum+_DT.CgTgNum}
                                }, new Hashtable() { { "ID", __OutDetailID } }, _SQLpre[1] + i.ToString()));
                }
                // The header update marks the ticket confirmed and stores the totals. Its
                // consistent result is what both the duplicate check and the view query below
                // test.
                var HSupplier = new Hashtable()
                                {
                                    {"CgConUser", returnGoodsModel_Total.XSUserName },{"CgConTime", DateTime.Now }
                                    ,{"Auditor1", returnGoodsModel_Total.XSUserName }
                                    ,{"Auditor1Time", DateTime.Now }
                                    ,{"Auditor1Result", "Y：数据一致" }
                                    ,{"TotalQty",TotalQty}
                                    ,{"TotalDiscountAmount",TotalMoney}
                                };
                // Sums DiscountAmount over confirmed returns of the same outbound ticket. This
                // ticket is not yet confirmed in the database at this point, so its own amount is
                // excluded and TotalMoney is added separately below.
                var __dtReturnSuppList = CDAL.CommonSingleTableList("WareHouseReturnTicketDetailView", new Hashtable()
                                            {   { "CustomerCode",_CustomerCode},
                                                { "ConvrTicket", _ConvrTicket }, { "Auditor1Result", "Y：数据一致" } },
                                             new string[] { "DiscountAmount" });
                var TicketTotalReturnAmoun = __dtReturnSuppList.Rows.Count > 0 ? __dtReturnSuppList.AsEnumerable().Sum(x => x.Field<decimal>("DiscountAmount")) : 0;

                // This filter doubles as the where clause for the fee-total update.
                var _dtTotalSql = new Hashtable() { { "ClientNo", dtReturnTotal.Rows[0]["ClientNo"] }, { "CustomerCode", _CustomerCode }, { "TicketCode", _ConvrTicket } };
                var dtDeliverTotal = CDAL.CommonSingleTableList("DeliverTicketCodeTotalFee", _dtTotalSql
                              , new string[] { "BalanceMoney", "TotalDiscountAmount" });

                // A missing fee-total row counts as a balance of 0, which sends any positive
                // return amount into the debt branch.
                var oldBalanceMoney = dtDeliverTotal.Rows.Count > 0 ? DataHelper.ToDecimal(dtDeliverTotal.Rows[0]["BalanceMoney"]) : 0;
                // Example: with a balance of 50 and a return of 60, no balances are adjusted.
                // Instead, a ReturnTicketInfFee row with ReturnNeedMoney 60 is inserted, carrying
                // client details copied from the return header.
                if (oldBalanceMoney < TotalMoney)//退货金额超过销售金额进客户欠款表
                {
                    var _dicClientInfo = new Hashtable();
                    _dicClientInfo["CustomerCode"] = _CustomerCode;
                    _dicClientInfo["AddDate"] = now;
                    _dicClientInfo["TicketType"] = dtReturnTotal.Rows[0]["TicketType"];
                    _dicClientInfo["TicketCodeTic"] = dtReturnTotal.Rows[0]["TicketCodeTic"];
                    _dicClientInfo["TicketCode"] = dtReturnTotal.Rows[0]["TicketCode"];
                    _dicClientInfo["ClientNo"] = dtReturnTotal.Rows[0]["ClientNo"];
                    _dicClientInfo["ClientName"] = dtReturnTotal.Rows[0]["ClientName"];
                    _dicClientInfo["ClientArea"] = dtReturnTotal.Rows[0]["ClientArea"];
                    _dicClientInfo["ResponsiblePersonName"] = CDAL.CommonSingleTableSingleColums("ClientInfo", "ResponsiblePersonName",
                        new Hashtable() { { "ClientNo", dtReturnTotal.Rows[0]["ClientNo"] }, { "CustomerCode", _CustomerCode } });
                    _dicClientInfo["ReturnNeedMoney"] = TotalMoney;
                    list.Add(CDAL.CommonInsert_ReturnBathSql("ReturnTicketInfFee", _dicClientInfo, _SQLpre[3]));
                }
                else
                {
                    // Both the outbound ticket row and the fee-total row must exist. Otherwise
                    // neither is adjusted, and only the header and other statements proceed.
                    if (dtOutticket.Rows.Count > 0 && dtDeliverTotal.Rows.Count > 0)
                    {
                        // Example: the outbound TotalMoney is 300, earlier confirmed returns total
                        // 40, and this return is 60. The outbound TotalMoney becomes 240 and
                        // TotalReturnAmount becomes 100.
                        list.Add(CDAL.CommonUpdate_ReturnBathSql("WarehouseOutTicket", new Hashtable() { { "TotalReturnAmount", (TicketTotalReturnAmoun+TotalMoney) },
                            {"TotalMoney",(DataHelper.ToDecimal(dtOutticket.Rows[0]["TotalMoney"])-TotalMoney)} },
                            _hs, _SQLpre[4]));
                        // With a balance of 100 and this return of 60, BalanceMoney becomes 40.
                        // ReturnMoney is the earlier confirmed returns plus this one.
                        list.Add(CDAL.CommonUpdate_ReturnBathSql("DeliverTicketCodeTotalFee", new Hashtable() {
                            { "ReturnMoney", (TotalMoney+TicketTotalReturnAmoun )}
                            ,{"BalanceMoney",(DataHelper.ToDecimal(dtDeliverTotal.Rows[0]["BalanceMoney"])-TotalMoney)} },
                            _dtTotalSql, _SQLpre[5]));
                    }
                }

                // The header confirmation is added after the fee statements but before any inbound
                // ticket statements.
                list.Add(CDAL.CommonUpdate_ReturnBathSql("WareHouseReturnTicket", HSupplier,
                    new Hashtable() { { "TicketCodeTic", returnGoodsModel_Total.RtTicketCode } }, _SQLpre[2]));


                //获取各仓库单据的自增ID
                int valueBS = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKey_BS));
                int valueTG = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKey_TG));
                // Each store type has its own parameter value, handed to the detail insert for
                // that type. The KY value goes with the restock (RK) quantities.
                int valueKY = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKy_KY));
                int valueXsfz = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKey_XSFZ));

                //形成入库单号自增
                int inCode = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicketCode",
                    DataHelper.ToDateTicketString("RK"), 5, null, true));
                // Both counters start from the stored maximum for the date-based RK prefix and are
                // then bumped locally. Tickets created in one confirmation therefore get
                // consecutive numbers. The second counter is scoped to the customer and padded to
                // three digits.
                int inCodeTic = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicTicketCode",
                    DataHelper.ToDateTicketString("RK"), 3, new Hashtable() { { "CustomerCode", _CustomerCode } }, true));

                // Holds the ticket numbers created below, keyed by type. The detail loop reads
                // them back for each positive quantity.
                var _DirInTicket = new Dictionary<string, string>();
                // c is given the same list, time, header rows, posted model and prefixes, and it
                // is passed by ref to both helper calls below.
                var c = new ca { list = list, now = now, dtReturnTotal = dtReturnTotal, returnGoodsModel_Total = returnGoodsModel_Total, _SQLpre = _SQLpre };
                // Ticket creation order is fixed as BS, RK, TG, Xsfz. For example, if only BS and
                // TG have quantities and inCode starts at 7, BS gets the prefix plus "00007" and
                // TG gets the prefix plus "00008".
                if (totalmoney_BS > 0)
                {
                    _DirInTicket["BSTicket"] = DataHelper.ToDateTicketString("RK") + inCode.ToString("00000");
                    _DirInTicket["BSTicTicket"] = DataHelper.ToDateTicketString("RK") + inCodeTic.ToString("000");
                    A_CommonInsertInTrueTicket(totalmoney_BS, _DirInTicket["BSTicket"], _DirInTicket["BSTicTicket"], "BS", ref c);
                    // A number is consumed only when its ticket is created, so skipped types leave
                    // no gaps.
                    inCode++;
                    inCodeTic++;
                }
                if (totalmoney_RK > 0)
                {
                    _DirInTicket["RKTicket"] = DataHelper.ToDateTicketString("RK") + inCode.ToString("00000");
                    _DirInTicket["RKTicTicket"] = DataHelper.ToDateTicketString("RK") + inCodeTic.ToString("000");
                    A_CommonInsertInTrueTicket(totalmoney_RK, _DirInTicket["RKTicket"], _DirInTicket["RKTicTicket"], "RK", ref c);
                    inCode++;
                    inCodeTic++;
                }
                if (totalmoney_TG > 0)
                {
                    _DirInTicket["TGTicket"] = DataHelper.ToDateTicketString("RK") + inCode.ToString("00000");
                    _DirInTicket["TGTicTicket"] = DataHelper.ToDateTicketString("RK") + inCodeTic.ToString("000");
                    A_CommonInsertInTrueTicket(totalmoney_TG, _DirInTicket["TGTicket"], _DirInTicket["TGTicTicket"], "TG", ref c);
                    inCode++;
                    inCodeTic++;
                }
                if (totalmoney_Xsfz > 0)
                {
                    _DirInTicket["XsfzTicket"] = DataHelper.ToDateTicketString("RK") + inCode.ToString("00000");
                    _DirInTicket["XsfzTicTicket"] = DataHelper.ToDateTicketString("RK") + inCodeTic.ToString("000");
                    A_CommonInsertInTrueTicket(totalmoney_Xsfz, _DirInTicket["XsfzTicket"], _DirInTicket["XsfzTicTicket"], "Xsfz", ref c);
                    inCode++;
                    inCodeTic++;
                }

                // Walks the stored accepted rows rather than the posted list. The loop index i
                // feeds the statement tags.
                for (int i = 0; i < dtDetial.Rows.Count; i++)
                {
                    var _drDetail = dtDetial.Rows[i];
                    // Finds the posted row with the same ID to read the confirmed split
                    // quantities.
                    var rd = returnGoodsModel_Detail.FirstOrDefault(x => x.ID == DataHelper.ToInt(_drDetail["ID"]));
                    // Each positive quantity adds detail lines under the inbound ticket of its
                    // type. That ticket exists because the same quantity made the matching total
                    // positive.
                    if (rd.CgRkNum > 0)
                    {
                        B_CommonInsertInTrueTicketDetail(rd.CgRkNum, _DirInTicket["RKTicket"], _DirInTicket["RKTicTicket"], _drDetail, i, "RK", valueKY, ref c);
                    }
                    if (rd.CgBsNum > 0)
                    {
                        B_CommonInsertInTrueTicketDetail(rd.CgBsNum, _DirInTicket["BSTicket"], _DirInTicket["BSTicTicket"], _drDetail, i, "BS", valueBS, ref c);
                    }
                    if (rd.CgTgNum > 0)
                    {
                        B_CommonInsertInTrueTicketDetail(rd.CgTgNum, _DirInTicket["TGTicket"], _DirInTicket["TGTicTicket"], _drDetail, i, "TG", valueTG, ref c);
                    }
                    if (rd.CgXsFzNum > 0)
                    {
                        B_CommonInsertInTrueTicketDetail(rd.CgXsFzNum, _DirInTicket["XsfzTicket"], _DirInTicket["XsfzTicTicket"], _drDetail, i, "Xsfz", valueXsfz, ref c);
                    }
                    // The test uses ticket-wide totals, so every accepted row gets a price record
                    // whenever any row has restock or return-to-supplier quantities, even a row
                    // whose own share is zero.
                    if (totalmoney_RK + totalmoney_TG > 0)
                    {

                        // 更新进货库存明细表
                        var dtDrkGoodsInventory = DAL.XSTH_GetGoodsNewInventory(now, _drDetail["GoodsCode"].ToString());
                        // Both lookups are keyed by goods code and the current time. Together they
                        // supply the quantity already in stock used to weight the price.
                        var dtJsGoodsInventory = DAL.XSTH_GetGoodsDrk(now, _drDetail["GoodsCode"].ToString());
                        //加权平均计算所需
                        decimal lastNum = 0;
                        // The inventory quantity is counted only when the second lookup also
                        // returned rows.
                        if (dtJsGoodsInventory.Rows.Count > 0 && dtDrkGoodsInventory.Rows.Count > 0)
                        {
                            lastNum += DataHelper.ToDecimal(dtDrkGoodsInventory.Rows[0]["InventoryQuantity"]);
                        }
                        if (dtJsGoodsInventory.Rows.Count > 0)
                        {
                            // The quantities from the second lookup are added, and each of its
                            // rows is mirrored into GoodsDrkInf below.
                            lastNum += dtJsGoodsInventory.AsEnumerable().Sum(x => x.Field<decimal>("Quantity"));
                            for (int j = 0; j < dtJsGoodsInventory.Rows.Count; j++)
                            {
                                var _drJs = dtJsGoodsInventory.Rows[j];
                                var _hsDrk = new Hashtable() { { "GoodsCode", _drDetail["GoodsCode"].ToString() }, { "RKTicketCode", _drJs["TicketCode"] }
                                                              , { "CGTicketCode", dtReturnTotal.Rows[0]["TicketCode"] }, { "CustomerCode", _CustomerCode } };
                                // The existence check runs against the current database while the
                                // batch is being built. The batch then carries an insert for a new
                                // link or a quantity update for an existing one.
                                if (!(CDAL.CommonIsExist("GoodsDrkInf", _hsDrk) > 0))
                                {
                                    list.Add(CDAL.CommonInsert_ReturnBathSql("GoodsDrkInf", new Hashtable() { { "CustomerCode", _CustomerCode }
                                                              , { "CGTicketCode", dtReturnTotal.Rows[0]["TicketCode"] }, { "RKTicketCode", _drJs["TicketCode"] }
                                                              , { "RKDetailID", _drJs["PackID"] }, { "GoodsCode", _drJs["GoodsCode"] }
                                                              , { "DictContent", _drJs["DictContent"] }, { "Qty", _drJs["Quantity"] } }
                                                              , _SQLpre[9] + i.ToString() + j.ToString()));
                                }
                                else
                                {
                                    // An existing link, matched on goods, inbound ticket, purchase
                                    // ticket and customer, has only its Qty refreshed.
                                    list.Add(CDAL.CommonUpdate_ReturnBathSql("GoodsDrkInf", new Hashtable() { { "Qty", _drJs["Quantity"] } }
                                                              , _hsDrk, _SQLpre[10] + i.ToString() + j.ToString()));
                                }
                            }
                        }
                        // Defaults are a last price of 0 and a balance price equal to the stored
                        // discount price. These stay in effect when no earlier price record is
                        // found.
                        var _hsBalance = new Hashtable() { { "CustomerCode", _CustomerCode }, { "GoodsCode", _drDetail["GoodsCode"] }, { "GoodsName", _drDetail["GoodsName"] }
                                                          , { "DictID", _drDetail["SpecificationID"] }, { "DictContent", _drDetail["DictContent"] }
                                                          , { "LastNum", lastNum }, { "LastPrice", 0 }, { "BalancePrice", _drDetail["DiscountPrice"] }
                                                          , { "RkTicketCode", dtReturnTotal.Rows[0]["TicketCodeTic"] }, { "PriceTime", now }
                                                          , { "AddModifyTime", now }, { "AddUserName", returnGoodsModel_Total.XSUserName } };
                        // A negative stock count is stored as 0, and in that case the last price
                        // keeps its default of 0.
                        if (lastNum >= 0)
                        {
                            var dtJjGoods = DAL.XSTH_GetGoodsJj(now, _drDetail["GoodsCode"].ToString());
                            if (dtJjGoods.Rows.Count > 0)
                            {
                                _hsBalance["LastPrice"] = dtJjGoods.Rows[0]["BalancePrice"];
                                // If there is nothing to weight, meaning no incoming quantity and
                                // no stock, the new balance price simply repeats the last one.
                                if (rd.CgRkNum + rd.CgTgNum + lastNum == 0)
                                {
                                    _hsBalance["BalancePrice"] = _hsBalance["LastPrice"];
                                }
                                else
                                {
                                    // Weighted average. For example, restock 4 plus supplier
                                    // return 1 at price 10, with 15 in stock at 12, gives (50 +
                                    // 180) / 20 = 11.5.
                                    _hsBalance["BalancePrice"] = ((rd.CgRkNum + rd.CgTgNum) * rd.DiscountPrice + lastNum * DataHelper.ToDecimal(dtJjGoods.Rows[0]["BalancePrice"]))
                                                                 / (rd.CgRkNum + rd.CgTgNum + lastNum);
                                }
                            }
                        }
                        else
                        {
                            // The price fields keep their defaults here, and only the count is
                            // clamped.
                            _hsBalance["LastNum"] = 0;
                        }
                        // Always inserts a new price row rather than updating one, so each
                        // confirmation adds a record per accepted row.
                        list.Add(CDAL.CommonInsert_ReturnBathSql("GoodsBuyBalancePriceInf", _hsBalance, _SQLpre[11] + i.ToString()));
                    }
                }
                // Every statement built above, from the detail updates to the price rows, is
                // submitted in one call.
                if (CDAL.CommonTranBathSqlPar(list))
                {
                    // Profit is recalculated for the outbound ticket only after the batch
                    // succeeded, as a separate step outside the submitted batch.
                    CalcProfit(_ConvrTicket, _CustomerCode);
                    Tools.MD_OK(rm);
                }
                else
                {
                    Tools.MD_fail(rm, "采购确认提交失败");
                }
                return Tools.ModelToJson<ReturnModel>(rm);

            }
            catch (Exception e)
            {
                rm.msg = e.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);

            }
            finally
            {
                // Runs on every exit after the key was set, including the already-confirmed early
                // return and exceptions, so the lock is released without waiting for it to expire.
                RedisBLL.RemoveVaule(_CustomerCode, _redisKey);
            }
        }
    }
}
