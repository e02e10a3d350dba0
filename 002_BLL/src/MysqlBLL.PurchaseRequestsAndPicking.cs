/*
 * Backs the mobile interface methods for supplier returns, return profit, purchase applications
 * and picking confirmation. Each public method first checks the interface account with
 * CheckInterfaceUserPassword. It then reads JSON into models or queries tables scoped by the
 * shared _CustomerCode, and always answers with a ReturnModel serialized to JSON whose isok is
 * "ok" or "fail". Writes are collected as BathSqlModel statements from Hashtables of column values
 * and run together through CDAL.CommonTranBathSqlPar. The private helpers build supplier return
 * tickets from returned sales lines, record profit rows for a returned sales ticket, and hand
 * return picture paths to PathTools.MoveFile.
 */
using MySqlDAL;
using MySqlDAL.Model;
using RdisClass;
using System;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using BLL.OnlinePay;
using ThoughtWorks.QRCode.Codec;
using StackExchange.Redis;
using MySqlDAL.ClassQueryModel;

namespace BLL
{
    public partial class MysqlBLL
    {
        #region 退货

        /// <summary>
        /// Writes one supplier return ticket (header plus detail rows) for each supplier that has
        /// lines with CgTgNum above zero. Detail values come from the matching dtDetail rows, and
        /// ConvrTicket links every header to the first row of dtReturnTotal, so that table must
        /// have at least one row or indexing throws.
        /// </summary>
        private void CreateReturnTg(List<XsReturnGoodsModel_Detail> xsReturnGoodsModel_Details, DataTable dtDetail, DataTable dtReturnTotal, string XSUserName)
        {
            List<BathSqlModel> listBSM = new List<BathSqlModel>();

            // Distinct supplier number/name pairs, taken only from lines with a positive CgTgNum.
            // A supplier whose lines all have CgTgNum of zero or below gets no ticket.
            var supps = xsReturnGoodsModel_Details.Where(x => x.CgTgNum > 0).Select(x => new { x.SupplierNo, x.SupplierName }).GroupBy(x => new { x.SupplierNo, x.SupplierName }).Select(x => new { x.Key.SupplierNo, x.Key.SupplierName }).ToList();

            foreach (var supp in supps)
            {
                // The batch is emptied for each supplier, so every supplier's ticket is committed
                // in its own transaction, and a failure for one supplier does not undo tickets
                // already written for earlier ones.
                listBSM.Clear();

                //获得供应商退货生成的退货供应商单 退货单号
                string newTicketCodeTicM = CDAL.CommonGetSystemMaxCode("WareHouseReturnTicket", "TicketCodeTic", DataHelper.ToDateTicketString("RT"), 5, null);
                // Two codes are drawn from WareHouseReturnTicket with the same RT date prefix.
                // TicketCodeTic is built with width argument 5 and no extra filter. TicketCode
                // uses width 3 and is scoped by this customer's CustomerCode.
                string newTicketCodeTic = CDAL.CommonGetSystemMaxCode("WareHouseReturnTicket", "TicketCode", DataHelper.ToDateTicketString("RT"), 3, new Hashtable()
                {
                    {"CustomerCode",_CustomerCode }
                });

                #region 明细
                // Lines are picked by SupplierNo alone, while the ticket itself was keyed on
                // number and name.
                var xsdetails = xsReturnGoodsModel_Details.Where(x => x.SupplierNo == supp.SupplierNo);
                decimal TotalQty = 0;
                decimal TotalDiscountAmount = 0;
                //退货供应商单表 明细表插入
                foreach (var xsdetail in xsdetails)
                {
                    // Every dtDetail row whose ID equals the line's ID produces one detail insert.
                    // If several rows share the ID, the line's CgTgNum is written and totalled
                    // once per row.
                    var drs = dtDetail.AsEnumerable().Where(x => x.Field<int>("ID") == xsdetail.ID);

                    foreach (var dr in drs)
                    {
                        Hashtable htwareHouseReturnTicketDetail = new Hashtable()
                        {
                            {"TicketCodeTic",newTicketCodeTicM },
                            {"TicketCode",newTicketCodeTic},
                            {"GoodsCode",dr[MyTable.T_Goods.GoodsCode]},
                            {"GoodsName",dr[MyTable.T_Goods.GoodsName]},
                            {"CagegoryID",dr[MyTable.T_Goods.CagegoryID]},
                            {"CategoryName",dr[MyTable.T_Goods.CategoryName]},
                            {"ParentCagegoryID",dr[MyTable.T_Goods.ParentCagegoryID]},
                            {"ParentCagegoryName",dr[MyTable.T_Goods.ParentCagegoryName]},
                            {"SpecificationID",dr[MyTable.T_Goods.SpecificationID]},
                            {"DictContent",dr[MyTable.T_Goods.DictContent]},

                            {"Quantity",xsdetail.CgTgNum},
                            {"ReturnQuantity",xsdetail.CgTgNum},
                            {"TgQuantity",0},
                            {"TrueQuantity",0},
                            {"BfQuantity",0},
                            {"PsConQuantifty",0},
                            {"KGConQuantifty",0},
                            {"CgRkNum",0},
                            {"CgTgNum",xsdetail.CgTgNum},
                            {"CgXsFzNum",0},
                            {"CgBsNum",0},
                            {"SaletPrice",dr["DiscountPrice"]},
                            {"DiscountPrice",dr["DiscountPrice"]},
                            {"SaleAmount",dr["SaleAmount"]},
                            {"DiscountAmount",xsdetail.CgTgNum*xsdetail.DiscountPrice},
                            {"SupplierNo",xsdetail.SupplierNo},
                            {"SupplierName",xsdetail.SupplierName}
                        };
                        // Header totals add up the per-row amounts; for example, CgTgNum 2 at
                        // DiscountPrice 4.5 adds 2 to TotalQty and 9 to TotalDiscountAmount. This
                        // uses the model's DiscountPrice, while SaletPrice and DiscountPrice in
                        // the row come from dtDetail.
                        TotalQty += xsdetail.CgTgNum;
                        TotalDiscountAmount += xsdetail.CgTgNum * xsdetail.DiscountPrice;
                        listBSM.Add(CDAL.CommonInsert_ReturnBathSql("WareHouseReturnTicketDetail", htwareHouseReturnTicketDetail));
                    }
                }
                #endregion #region 明细

                #region 单据
                //退货供应商单
                Hashtable htWareHouseReturnTicket = new Hashtable()
                {
                    {"CustomerCode",_CustomerCode},
                    {"TicketCode",newTicketCodeTic},
                    {"AddDate",DateTime.Now},
                    {"TicketCodeTic",newTicketCodeTicM},
                    {"TicketType","配送退货退供"},
                    {"ConvertAddDate",DateTime.Now},
                    {"ConvrTicket",dtReturnTotal.Rows[0]["TicketCodeTic"]},
                    {"TotalQty",TotalQty},
                    {"TotalDiscountAmount",TotalDiscountAmount},
                    {"RecordTime",DateTime.Now},
                    {"TrueName",XSUserName},
                    {"SourceType","手机"},
                    {"ClientNo",supp.SupplierNo} ,
                    {"ClientName",supp.SupplierName}
                };
                // The header is appended after all detail statements so that its totals include
                // every row. All of them run in one batch.
                listBSM.Add(CDAL.CommonInsert_ReturnBathSql("WareHouseReturnTicket", htWareHouseReturnTicket));
                #endregion

                bool isOK = CDAL.CommonTranBathSqlPar(listBSM);

            }

        }
        #endregion

        /// <summary>
        /// Records profit effects of a sales return ticket. Goods lines with an audited return line
        /// (Auditor1Result "Y：数据一致") get a new GoodsReturnProfit row. Other lines that still carry
        /// a ReturnQuantity have their GoodsProfit row reset to no return. All statements run in
        /// one transaction, and failures are only logged, never thrown to the caller.
        /// </summary>
        private void CalcProfit(string TicketCode, string CustomerCode)
        {
            try
            {
                // dtResult holds the return lines and dtGoodsProfit the goods profit lines of the
                // ticket. The category list is fetched once and passed by ref into
                // GetClientNoByChannel for every row.
                DataTable dtResult = DAL.XSTH_ReturnDetail(TicketCode, CustomerCode);
                DataTable dtGoodsProfit = DAL.XSTH_GoodsProfitDetail(TicketCode, CustomerCode);
                var dtParentCagegoryName = CDAL.CommonSingleTableList("ClientParentGoodsCategory", new Hashtable()
                {
                    { "CustomerCode", CustomerCode }
                }, new[]
                {
                    "ParentCagegoryName", "ClientNo"
                });

                // With no profit lines nothing is queued and no transaction runs.
                if (dtGoodsProfit != null && dtGoodsProfit.Rows.Count > 0)
                { 
                    //创建插入利润表
                    List<BathSqlModel> listBSM = new List<BathSqlModel>();
                    // The three Hashtables are reused across rows and cleared before each use, so
                    // no column from the previous goods line leaks into the next statement.
                    Hashtable htProfit = new Hashtable();
                    Hashtable htProfitW = new Hashtable();
                    Hashtable htProfitU = new Hashtable();
                    foreach (DataRow dr in dtGoodsProfit.Rows)
                    {
                        //获得对应的销售退货单对应的id
                        DataRow drr = dtResult.AsEnumerable().FirstOrDefault(x => x.Field<string>("GoodsCode") == DataHelper.ToStringNew(dr["GoodsCode"])
                        && x.Field<string>("DictContent") == DataHelper.ToStringNew(dr["DictContent"])
                        && x.Field<string>("Auditor1Result") == "Y：数据一致");

                        // A goods line matches a return line when GoodsCode and DictContent are
                        // equal and the audit result is exactly "Y：数据一致". Only the first such
                        // return line is used.
                        if (drr != null)
                        {
                            htProfit.Clear();
                            htProfit["CustomerCode"] = CustomerCode;
                            htProfit["CustomerName"] = "";
                            htProfit["PSTicketCode"] = dr["CKTicketCode"];
                            htProfit["PSTicketCodeTime"] = dr["CKTicketCodeTime"];
                            htProfit["OrderTicketCode"] = dr["OrderTicketCode"];
                            htProfit["ReturnTicketCode"] = drr["TicketCodeTic"];
                            htProfit["ReturnTicketCodeTime"] = drr["AddDate"];
                            htProfit["UseName"] = dr["UseName"];
                            htProfit["TrueName"] = dr["TrueName"];

                            htProfit["ClientNo"] = dr["ClientNo"];
                            htProfit["ClientName"] = dr["ClientName"];
                            htProfit["ClientArea"] = dr["ClientArea"];
                            // Channel is derived from the client number through
                            // GetClientNoByChannel, using the category table loaded above.
                            htProfit["Channel"] = GetClientNoByChannel(DataHelper.ToStringNew(dr["ClientNo"]), ref dtParentCagegoryName);


                            htProfit["GoodsCode"] = dr["GoodsCode"];
                            htProfit["GoodsName"] = dr["GoodsName"];
                            htProfit["CagegoryID"] = dr["CagegoryID"];
                            htProfit["CategoryName"] = dr["CategoryName"];
                            htProfit["ParentCagegoryID"] = dr["ParentCagegoryID"];
                            htProfit["ParentCagegoryName"] = dr["ParentCagegoryName"];
                            htProfit["SpecificationID"] = dr["SpecificationID"];
                            htProfit["DictContent"] = dr["DictContent"];
                            htProfit["Unit"] = dr["Unit"];
                            htProfit["Quantity"] = dr["Quantity"];
                            htProfit["ReturnQuantity"] = drr["KGConQuantifty"];
                            htProfit["BuyPrice"] = dr["Buyprice"];
                            htProfit["SalePrice"] = dr["SalePrice"];
                            htProfit["ReturnPrice"] = drr["DiscountPrice"];

                            // Money fields use the returned quantity KGConQuantifty, not the sold
                            // Quantity. For example, Buyprice 3, SalePrice 6, DiscountPrice 5 and
                            // KGConQuantifty 2 give BuyTotalMoney 6, SaleTotalMoney 12 and
                            // ReturnTotalMoney 10.
                            htProfit["BuyTotalMoney"] = DataHelper.ToDecimal(dr["Buyprice"]) * DataHelper.ToDecimal(drr["KGConQuantifty"]);
                            htProfit["SaleTotalMoney"] = DataHelper.ToDecimal(dr["SalePrice"]) * DataHelper.ToDecimal(drr["KGConQuantifty"]);
                            htProfit["ReturnTotalMoney"] = DataHelper.ToDecimal(drr["DiscountPrice"]) * DataHelper.ToDecimal(drr["KGConQuantifty"]);
                            // BalanceMoney is the buy cost of the returned quantity minus its
                            // return value; with the numbers above, 6 minus 10 gives -4.
                            htProfit["BalanceMoney"] = DataHelper.ToDecimal(dr["Buyprice"]) * DataHelper.ToDecimal(drr["KGConQuantifty"])
                                - DataHelper.ToDecimal(drr["DiscountPrice"]) * DataHelper.ToDecimal(drr["KGConQuantifty"]);

                            listBSM.Add(CDAL.CommonInsert_ReturnBathSql("GoodsReturnProfit", htProfit));
                        }
                        else
                        {
                            //处理计算
                            //从销售单表获得退货数量
                            if (DataHelper.ToDecimal(dr["ReturnQuantity"]) > 0)
                            {
                                // Without an audited return line, a profit row that still shows a
                                // positive ReturnQuantity is updated by its ID so that return
                                // price, quantity and money become 0.
                                htProfitW.Clear();
                                htProfitW["ID"] = dr["ID"];
                                htProfitU.Clear();
                                htProfitU["ReturnPrice"] = 0;
                                htProfitU["ReturnQuantity"] = 0;
                                htProfitU["ReturnTotalMoney"] = 0;
                                // The balance falls back to sale minus buy with a zero return; for
                                // example, SaleTotalMoney 12 and BuyTotalMoney 9 give 3.
                                htProfitU["BalanceMoney"] = DataHelper.ToDecimal(dr["SaleTotalMoney"]) - 0 - DataHelper.ToDecimal(dr["BuyTotalMoney"]);

                                listBSM.Add(CDAL.CommonUpdate_ReturnBathSql("GoodsProfit", htProfitU, htProfitW));
                            }
                        }
                    }
                    // A failed transaction is logged with an empty second argument and the method
                    // returns normally.
                    if (!CDAL.CommonTranBathSqlPar(listBSM))
                    {
                        Tools.WriteLog("销售退货生成利润失败", "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from a missing column in the returned tables, is
                // logged with its message and swallowed.
                Tools.WriteLog("销售退货生成利润失败" + ex.Message, "");
            }
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="listPic"></param>
        private void DeleteReurnGoodsPic(List<XS_ReturnGoodsPic> listPic)
        {
            // Each picture's PicUrl is passed to PathTools.MoveFile in list order; an empty list
            // makes no call.
            foreach (var item in listPic)
            {
                PathTools.MoveFile(item.PicUrl);
            }
        }


        #region 采购申请

        //添加或更新采购申请单
        public string Post_PuchaseApplyInsertOrUpdate(string username, string password, string TotalJson, string DetailJson)
        {
            // Every exit path, including exceptions, returns this model serialized to JSON with
            // isok "ok" or "fail".
            ReturnModel r = new ReturnModel();
            try
            {
                //用户账号密码验证
                if (!CheckInterfaceUserPassword(username, password))
                {
                    r.msg = "接口账号密码有错";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }

                // Header and detail lines come from two separate JSON strings. A parse failure or
                // a null detail list ends in the catch block, which returns the exception message.
                WareHousePurchaseApplyTotalModel WarehouseInTicketTotalModel = Tools.JsonToModel2Single<WareHousePurchaseApplyTotalModel>(TotalJson);

                //获取明细

                List<WareHousePurchaseApplyDetail> WarehouseInTicketDetailList = Tools.JsonToModel2Single<List<WareHousePurchaseApplyDetail>>(DetailJson);

                DateTime NowTime = DateTime.Now;
                // A new CG date-prefixed code is drawn on every call, but the update path below
                // replaces it with the ticket's stored code.
                string TicketCode = CDAL.CommonGetSystemMaxCode("WarehouseInTicket", "TicketCode", DataHelper.ToDateTicketString("CG"), 3);

                //数量总计
                WarehouseInTicketTotalModel.TotalQty = WarehouseInTicketDetailList.Sum(x => x.Quantity);
                WarehouseInTicketTotalModel.TotalBuyAmount = WarehouseInTicketDetailList.Sum(x => x.Quantity * x.DiscountPrice);


                //单据主数据
                var WarehouseInTicketTotal_ht = new Hashtable()
                    {
                        {"AddDate",NowTime},
                        {"CustomerCode",_CustomerCode},
                        { "TrueName",WarehouseInTicketTotalModel.ApplyUserTrueName},
                        {"TicketType", "采购"},
                        {"TotalQty",WarehouseInTicketTotalModel.TotalQty},
                        {"TotalBuyAmount",WarehouseInTicketTotalModel.TotalBuyAmount},
                        {"TotalDiscountAmount",WarehouseInTicketTotalModel.TotalBuyAmount},
                        {"RecordTime",NowTime},
                        {"Note",WarehouseInTicketTotalModel.ApplyNote}
                    };




                List<BathSqlModel> listBSM = new List<BathSqlModel>();



                // An ID above zero means edit the existing ticket with that TicketID; zero or less
                // inserts a new one.
                if (WarehouseInTicketTotalModel.ID > 0) //修改
                {
                    Hashtable htWhere = new Hashtable()
                    {
                        {"TicketID",WarehouseInTicketTotalModel.ID}
                    };
                    // The stored TicketCode is loaded so that details are deleted and reinserted
                    // under the existing code. The header update does not change TicketCode.
                    TicketCode = CDAL.CommonSingleTableSingleColums("WarehouseInTicket", "TicketCode", htWhere);
                    var ProcessState = CDAL.CommonSingleTableSingleColums("WarehouseInTicket", "ProcessState", htWhere);
                    if (ProcessState == "已废弃")
                    {
                        r.msg = "当前单据已废弃，不能进行修改";
                        r.isok = "fail";
                        return Tools.ModelToJson(r);
                    }
                    //复核后不能修改
                    var isUpdate = DAL.Get_PuchaseIsCanUpdate(TicketCode);
                    // Edits are refused for discarded tickets and for tickets that
                    // Get_PuchaseIsCanUpdate reports as no longer editable. Both checks return
                    // before anything is queued.
                    if (!isUpdate)
                    {
                        r.msg = "当前单据已复核，不能进行修改";
                        r.isok = "fail";
                        return Tools.ModelToJson(r);
                    }
                    // The header update, the delete of all old details and the detail inserts are
                    // tagged "A", "D" and "B0", "B1", … and run in one transaction. The old lines
                    // are therefore replaced as a whole, or not at all if any statement fails.
                    listBSM.Add(CDAL.CommonUpdate_ReturnBathSql("WarehouseInTicket", WarehouseInTicketTotal_ht, htWhere, "A"));
                    //删除明细表
                    Hashtable htdelete = new Hashtable()
                    {
                        {"TicketCode",TicketCode}
                    };
                    listBSM.Add(CDAL.CommonDeleteByWhere_ReturnBathSql("WarehouseInTicketDetail", htdelete, "D"));

                }
                else //新增
                {
                    // Only new tickets get TicketCode written into the header row.
                    WarehouseInTicketTotal_ht["CustomerCode"] = _CustomerCode;
                    WarehouseInTicketTotal_ht["TicketCode"] = TicketCode;
                    listBSM.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTicket", WarehouseInTicketTotal_ht, "A"));
                }

                //单据明细数据
                var WarehouseInTicketDetail_ht = new Hashtable();
                // Each line is stored with XqQuantity and Quantity both set to the requested
                // quantity, and Buyprice and DiscountPrice both set to the line's DiscountPrice.
                // Buyer and receiver are the applying user.
                for (int index = 0; index < WarehouseInTicketDetailList.Count; index++)
                {
                    var one = WarehouseInTicketDetailList[index];
                    WarehouseInTicketDetail_ht["TicketCode"] = TicketCode;
                    WarehouseInTicketDetail_ht["SupplierNo"] = one.SupplierNo;
                    WarehouseInTicketDetail_ht["SupplierName"] = one.SupplierName;
                    WarehouseInTicketDetail_ht["RecomSuppliers"] = one.SupplierName;
                    WarehouseInTicketDetail_ht["GoodsCode"] = one.GoodsCode;
                    WarehouseInTicketDetail_ht["GoodsName"] = one.GoodsName;
                    WarehouseInTicketDetail_ht["CagegoryID"] = one.CagegoryID;
                    WarehouseInTicketDetail_ht["CategoryName"] = one.CategoryName;
                    WarehouseInTicketDetail_ht["ParentCagegoryID"] = one.ParentCagegoryID;
                    WarehouseInTicketDetail_ht["ParentCagegoryName"] = one.ParentCagegoryName;
                    WarehouseInTicketDetail_ht["SpecificationID"] = one.SpecificationID;
                    WarehouseInTicketDetail_ht["DictContent"] = one.DictContent;
                    WarehouseInTicketDetail_ht["XqQuantity"] = one.Quantity;
                    WarehouseInTicketDetail_ht["Quantity"] = one.Quantity;
                    WarehouseInTicketDetail_ht["Buyprice"] = one.DiscountPrice;
                    WarehouseInTicketDetail_ht["DiscountPrice"] = one.DiscountPrice;
                    WarehouseInTicketDetail_ht["BuyAmount"] = DataHelper.ToDecimal(one.Quantity) * DataHelper.ToDecimal(one.DiscountPrice);
                    WarehouseInTicketDetail_ht["DiscountAmount"] = DataHelper.ToDecimal(one.Quantity) * DataHelper.ToDecimal(one.DiscountPrice);
                    WarehouseInTicketDetail_ht["PrivateWarehouseFlag"] = "备货采购";
                    WarehouseInTicketDetail_ht["BuyerAcount"] = WarehouseInTicketTotalModel.ApplyUserName;
                    WarehouseInTicketDetail_ht["ReceiveAcount"] = WarehouseInTicketTotalModel.ApplyUserName;
                    WarehouseInTicketDetail_ht["BuyerName"] = WarehouseInTicketTotalModel.ApplyUserTrueName;
                    WarehouseInTicketDetail_ht["BuyerTime"] = NowTime;
                    WarehouseInTicketDetail_ht["GoodsAdress"] = one.GoodsAdress;
                    listBSM.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTicketDetail", WarehouseInTicketDetail_ht, "B" + index));
                    // The shared Hashtable is emptied after each insert is queued, so every row
                    // starts from an empty set of columns.
                    WarehouseInTicketDetail_ht.Clear();
                }
                // The result depends only on whether the whole batch committed.
                if (CDAL.CommonTranBathSqlPar(listBSM))
                {
                    r.msg = "保存成功";
                    r.isok = "ok";
                }
                else
                {
                    r.msg = "保存失败";
                    r.isok = "fail";
                }
                return Tools.ModelToJson(r);


            }
            catch (Exception ex)
            {
                // Exceptions are not logged here; the message is returned to the caller in msg.
                r.msg = ex.Message;
                r.isok = "fail";
                return Tools.ModelToJson(r);
            }

        }


        //获取采购申请单
        public string Get_PuchaseApplyList(string username, string password, string QueryJson)
        {
            ReturnModel r = new ReturnModel();
            try
            {
                //用户账号密码验证
                if (!CheckInterfaceUserPassword(username, password))
                {
                    r.msg = "接口账号密码有错";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }

                // The query model is passed straight to DAL.Get_PuchaseApplyList.
                QueryPurchaseApplyModel QueryPurchaseApplyModel = Tools.JsonToModel2Single<QueryPurchaseApplyModel>(QueryJson);

                var dt = DAL.Get_PuchaseApplyList(QueryPurchaseApplyModel);

                // A_ReturnModelInfoWhenDataTable fills the reply from the query result table.
                A_ReturnModelInfoWhenDataTable(dt, r);

                return Tools.ModelToJson(r);


            }
            catch (Exception ex)
            {
                r.msg = ex.Message;
                r.isok = "fail";
                return Tools.ModelToJson(r);
            }

        }

        //废弃采购申请单
        public string Post_PuchaseApplyCancel(string username, string password, string CancelJson)
        {
            ReturnModel r = new ReturnModel();
            try
            {

                //用户账号密码验证
                if (!CheckInterfaceUserPassword(username, password))
                {
                    r.msg = "接口账号密码有错";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }
                //获得主表id
                WareHousePurchaseApplyTotalModel WarehouseInTicketTotalModel = Tools.JsonToModel2Single<WareHousePurchaseApplyTotalModel>(CancelJson);

                Hashtable htWhere = new Hashtable()
                {
                    {"TicketID",WarehouseInTicketTotalModel.ID}
                };
                // If no ticket has this TicketID, Rows[0] throws and the catch returns the
                // exception message as a failure.
                var dtS = CDAL.CommonSingleTableList("WarehouseInTicket", htWhere, new[] { "TicketCode", "ProcessState" });
                // A ticket already marked discarded, or one that Get_PuchaseIsCanUpdate reports as
                // not editable, cannot be cancelled.
                if (DataHelper.ToStringNew(dtS.Rows[0]["ProcessState"]) == "已废弃")
                {
                    r.msg = "当前单据状态为已废弃，不能进行作废操作";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }
                //复核后不能修改
                var isUpdate = DAL.Get_PuchaseIsCanUpdate(dtS.Rows[0]["TicketCode"].ToString());
                if (!isUpdate)
                {
                    r.msg = "当前单据已复核，不能进行作废操作";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }
                // Cancelling only marks the header discarded and records the applicant's name and
                // the time in Auditor1 fields. Detail rows are left as they are.
                Hashtable htUpdate = new Hashtable()
                {
                    { "ProcessState","已废弃"},
                    { "Auditor1",WarehouseInTicketTotalModel.ApplyUserTrueName},
                    { "Auditor1Time",DateTime.Now},
                };

                // This is a direct single update rather than a batch, and success means at least
                // one row was affected.
                if (CDAL.CommonUpdate("WarehouseInTicket", htUpdate, htWhere) > 0)
                {
                    Tools.MD_OK(r, "作废成功");
                }
                else
                {
                    Tools.MD_fail(r, "作废失败");
                }


                return Tools.ModelToJson(r);
            }
            catch (Exception ex)
            {
                r.msg = ex.Message;
                r.isok = "fail";
                return Tools.ModelToJson(r);
            }
        }


        /// <summary>
        /// 单据详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public string Get_PuchaseApplyDetail(string username, string password, string TicketCode)
        {
            ReturnModel r = new ReturnModel();
            try
            {
                //用户账号密码验证
                if (!CheckInterfaceUserPassword(username, password))
                {
                    r.msg = "接口账号密码有错";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }

                // Header and details are both filtered by TicketCode alone.
                Hashtable htWhere = new Hashtable(){
                {"TicketCode",TicketCode}
                };

                // TicketID is returned under the alias ID, matching the ID field the insert/update
                // method reads from its JSON.
                string[] TotalField = new[] { " TicketID AS ID", "AddDate",
                "TrueName","TicketCode","TotalQty",
                    "TotalBuyAmount","Note","ProcessState" };
                DataTable TotalDt = CDAL.CommonSingleTableList("WarehouseInTicket", htWhere, TotalField);

                DataTable DetailDt = CDAL.CommonSingleTableList("WarehouseInTicketDetail", htWhere, null);

                // When the header has no ProcessState, the status is derived: "未复核" unless any
                // detail row has a non-empty Auditor1, which makes it "已复核". If no header row
                // exists, Rows[0] throws and the catch returns a failure.
                if (DataHelper.ToStringNew(TotalDt.Rows[0]["ProcessState"]) == "")
                {
                    TotalDt.Rows[0]["ProcessState"] = "未复核";
                    foreach (DataRow dr in DetailDt.Rows)
                    {
                        if (dr["Auditor1"] != null && dr["Auditor1"].ToString() != "")
                        {
                            TotalDt.Rows[0]["ProcessState"] = "已复核";
                            break;
                        }
                    }
                }
                // The table names become the keys "Total" and "Detail" in the JSON result.
                TotalDt.TableName = "Total";
                DetailDt.TableName = "Detail";

                DataSet ds = new DataSet();
                // Copies are added because a DataTable can belong to only one DataSet at a time.
                ds.Tables.Add(TotalDt.Copy());
                ds.Tables.Add(DetailDt.Copy());
                r.isok = "ok";
                r.result = Tools.DataSetToJson(ds);
                return Tools.ModelToJson(r);
            }
            catch (Exception ex)
            {
                r.msg = ex.Message;
                r.isok = "fail";
                return Tools.ModelToJson(r);
            }
        }
        #endregion

        #region 拣货确认

        /// <summary>
        /// Lists today's pick lines for this customer that still have stock. Lines without a
        /// certificate come before lines with one, and each line gets a comma-joined LocationCode.
        /// The UserID argument is not used in the query.
        /// </summary>
        public string Get_PackOutConfirmList(string username, string password, string UserID)
        {
            ReturnModel r = new ReturnModel();
            try
            {
                //用户账号密码验证
                if (!CheckInterfaceUserPassword(username, password))
                {
                    r.msg = "接口账号密码有错";
                    r.isok = "fail";
                    return Tools.ModelToJson(r);
                }

                //通过视图去查询
                List<MoreQueryCondition> MoreQueryConditions = new List<MoreQueryCondition>();
                // The first filter limits the view to this customer.
                MoreQueryConditions.Add(new MoreQueryCondition()
                {
                    ColumnName = "CustomerCode",
                    Value = _CustomerCode
                });
                var NowTime = DateTime.Now;
                // The AddDate filter gets today's date as DateTime.Date.ToString(), so only rows
                // added today are returned.
                MoreQueryConditions.Add(new MoreQueryCondition()
                {
                    ColumnName = "AddDate",
                    ColumnWhereType = MoreQueryEnum.AddDateLike.ToString(),
                    Value = NowTime.Date.ToString()
                });
                // Only lines with kcQty greater than 0 are kept.
                MoreQueryConditions.Add(new MoreQueryCondition()
                {
                    ColumnName = "kcQty",
                    ColumnWhereType = MoreQueryEnum.whereGreaterThan.ToString(),
                    Value = "0"
                });

                // The ISNULL fallbacks make kfchtrue default to kfch and CertName default to an
                // empty string. The split below depends on CertName being "" rather than null.
                string[] allFiled = new[] { "GoodsName",
                        "kfch",
                        "ISNULL(kfchtrue,kfch) kfchtrue",
                    "ID",
                    "CertTime",
                    "ISNULL(CertName,'')CertName",
                    "ParentCagegoryID",
                    "ParentCagegoryName"
                };
                DataTable dt = CDAL.CommonSingleTableList("WareHousePackListV2View", MoreQueryConditions, allFiled);
                // LocationCode is added before Clone so that the cloned table has the same
                // columns, and rows can be copied across by ItemArray.
                dt.Columns.Add("LocationCode", typeof(string));
                DataTable dtClaone = dt.Clone();
                #region 增加分类排序
                // The category sort dictionary maps ParentCagegoryID to a sort number for MenuType
                // 2.
                GoodBLL goodBll = new GoodBLL();
                goodBll.SetCustomerCode(_CustomerCode);
                // 调用方法获取分类排序字典
                Dictionary<string, int> dicParentCategorySort = goodBll.GetGetParentGoodsCategorySortDic(new ParentGoodsCategoryQueryModel()
                {
                    MenuType = 2
                });
                #endregion
                // 非证件商品
                List<DataRow> data = dt.AsEnumerable().Where(x => x.Field<string>("CertName") == "").OrderBy(x =>
                  {
                      // Categories missing from the dictionary sort as 10000, which places them
                      // after listed categories with smaller sort numbers. Ties are ordered by
                      // GoodsName.
                      return dicParentCategorySort.TryGetValue(x.Field<string>("ParentCagegoryID"), out int sort) ? sort : 10000;
                  }).ThenBy(x => x.Field<string>("GoodsName")).ToList();
                // 证件商品
                List<DataRow> data1 = dt.AsEnumerable().Where(x => x.Field<string>("CertName") != "").OrderBy(x =>
                           {
                              // Certificate lines use the same category-then-name ordering but
                              // form a separate group.
                              return dicParentCategorySort.TryGetValue(x.Field<string>("ParentCagegoryID"), out int sort) ? sort : 10000;
                           }).ThenBy(x => x.Field<string>("GoodsName")).ToList();

                #region 获取库位信息
                // All goods locations are loaded once and turned into a GoodsName → locations
                // lookup.
                var loctionDt = DAL.GoodsLocationGetList("", "", 0, "", "");
                // Locations are joined per GoodsName and GoodsCode, then per GoodsName, skipping
                // empty codes at both steps. For example, name A with code 1 at L1 and L2 and code
                // 2 at L3 gives "L1,L2,L3".
                var first = loctionDt.AsEnumerable().GroupBy(x => new
                {
                    GoodsName = x.Field<string>("GoodsName"),
                    GoodsCode = x.Field<string>("GoodsCode")
                }).Select(x => new
                {
                    GoodsName = x.Key.GoodsName,
                    GoodsCode = x.Key.GoodsCode,
                    LocationCode = String.Join(",", x.Select(c => c.Field<string>("LocationCode")).Where(loc => !string.IsNullOrEmpty(loc)))

                }).GroupBy(x => x.GoodsName).ToDictionary(g => g.Key, g => String.Join(",", g.Select(c => c.LocationCode).Where(loc => !string.IsNullOrEmpty(loc))));
                #endregion
                #region 合并
                // The two groups share no rows, since they split on CertName, so Union keeps every
                // row: all non-certificate rows first, then all certificate rows, each in its
                // sorted order.
                foreach (var row in data.Union(data1))
                {
                    // The location is written into the source row before ItemArray is copied, so
                    // the copy carries it. Goods not in the lookup get an empty string.
                    row["LocationCode"] = first.TryGetValue(row["GoodsName"].ToString(), out string loctionStr) ? loctionStr : "";
                    dtClaone.Rows.Add(row.ItemArray);
                }
                #endregion

                // The reply is filled from the ordered copy, not from the unsorted query table.
                A_ReturnModelInfoWhenDataTable(dtClaone, r);
                return Tools.ModelToJson(r);
            }
            catch (Exception ex)
            {
                r.msg = ex.Message;
                r.isok = "fail";
                return Tools.ModelToJson(r);
            }
        }


        #endregion

    }
}
