/*
 * Exposes interface methods on the partial MysqlBLL class. Each one checks the interface account
 * with CheckInterfaceUserPassword, calls the DAL or CDAL helpers, and returns a ReturnModel
 * serialized to JSON with isok set to "ok" or "fail". Stock-taking approval writes first-review or
 * second-review states on GoodsCheckInventoryDetail; on second review it also builds gain
 * in-tickets and loss out-tickets and runs all the SQL as one transactional batch. The
 * loading-ticket methods list tickets, show their details, and record loaded quantities, splitting
 * a detail row when only part of it was loaded. The fee lookup gathers a ticket, its details and
 * its delivery returns into a DataSet with freight and balance columns, and voids expired unpaid
 * order tickets along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using MySqlDAL;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 盘点 一审 二审 通过
        /// </summary>
        /// <param name="username">账号</param>
        /// <param name="password">密码</param>
        /// <param name="Type">First 一审 Second 二审</param>
        /// <param name="Opuser">操作员工号</param>
        /// <param name="TicketCode">盘点单号</param>
        /// <returns>ReturnModel</returns>
        public string Post_StockTasking_All(string username, string password, string Type, string Opuser, string TicketCode)
        {
            // rem is the single response object; every exit path sets isok on it and returns it
            // serialized, including the catch block.
            ReturnModel rem = new ReturnModel();
            try
            {
                // Credentials are checked before any data access, and a mismatch returns early
                // without touching the database.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rem.msg = "接口账号密码有错";
                    rem.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rem);
                }
                // Opuser and TicketCode are spliced into SQL text below, so their single quotes
                // are doubled first; for example, O'Neil becomes O''Neil.
                string opuserSql = EscapeStockTaskingSqlLiteral(Opuser);
                string ticketCodeSql = EscapeStockTaskingSqlLiteral(TicketCode);
                // bl starts true, so if the second-review query returns no rows, nothing is
                // written and the response still reports ok.
                bool bl = true;
                // Any Type other than exactly "First" takes the second-review path, not only
                // "Second".
                if (Type == "First")
                {
                    List<string> sqllist = new List<string>();
                    // This must run before the next statement. It matches rows whose
                    // FirstCheckState is still 待处理 and that have no gain or loss (AddNum=0 and
                    // RedNum=0), marking their second review done at once. The next statement
                    // changes FirstCheckState, so swapping the two would leave this one matching
                    // nothing.
                    sqllist.Add("update GoodsCheckInventoryDetail set SecondPerson='" + opuserSql + "',SecondTime='" + DateTime.Now.ToString() + "',SecondCheckState='已完成' where  CustomerCode='" + _CustomerCode + "' and TicketCode='" + ticketCodeSql + "' and FirstCheckState='待处理' and AddNum=0 and RedNum=0");
                    sqllist.Add("update GoodsCheckInventoryDetail set CheckPerson='" + opuserSql + "',CheckTime='" + DateTime.Now.ToString() + "',FirstCheckState='已完成' where FirstCheckState='待处理' and TicketCode='" + ticketCodeSql + "' and CustomerCode='" + _CustomerCode + "'");
                    // Both statements are sent in one CommonTranBathSql batch, whose boolean
                    // result becomes bl.
                    bl = CDAL.CommonTranBathSql(sqllist);
                }
                else
                {
                    // Rows read here must carry the ID, AddNum, RedNum and goods columns used in
                    // the loop below.
                    DataTable dt = DAL.Get_StockTasking_Second(TicketCode, true);
                    if (dt.Rows.Count > 0)
                    {
                        // Idin collects the detail IDs of gain rows and Ideq those of loss rows,
                        // as comma-separated text for the state updates after the loop.
                        string Idin = "", Ideq = "";
                        List<string> sqllist = new List<string>();
                        decimal AddNums = 0, RedNums = 0;
                        int xhcli1 = 1;//序号 计数材料的 
                        //创建 入库单信息 和 出库单信息
                        Hashtable houtseh = new Hashtable();
                        // houtseh filters the TicTicketCode generation below by the current
                        // customer.
                        houtseh["CustomerCode"] = _CustomerCode;
                        Hashtable hinsert = new Hashtable();
                        hinsert["AddDate"] = DateTime.Now; hinsert["CustomerCode"] = _CustomerCode;
                        hinsert["AddUserID"] = Opuser;
                        hinsert["TrueName"] = Opuser;
                        hinsert["TicketType"] = "盘盈入库";
                        // In-ticket codes use "RK" plus today's yyyyMMdd as the prefix and are
                        // generated before any row is examined, so every gain detail can reference
                        // them; they are generated even when no gain rows exist.
                        string RKTicketCode = CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicketCode", "RK" + DateTime.Now.ToString("yyyyMMdd"), 5, null, false), RKtic_TicketCode = CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicTicketCode", "RK" + DateTime.Now.ToString("yyyyMMdd"), 3, houtseh, false);
                        hinsert["TicketCode"] = RKTicketCode;
                        hinsert["TicTicketCode"] = RKtic_TicketCode;
                        hinsert["RecordTime"] = DateTime.Now;
                        hinsert["HandCharge"] = 0;
                        Hashtable hputout = new Hashtable();
                        // Out-ticket codes are generated the same way with the "CK" prefix and are
                        // referenced by every loss detail.
                        hputout["AddDate"] = DateTime.Now; string CKTicketCode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 5, null, false), CKtic_TicketCode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicTicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 3, houtseh, false);
                        hputout["TicketCode"] = CKTicketCode; hputout["TicTicketCode"] = CKtic_TicketCode;
                        hputout["CustomerCode"] = _CustomerCode;
                        hputout["AddUserID"] = Opuser;
                        hputout["TrueName"] = Opuser;
                        hputout["TicketType"] = "盘亏出库";
                        hputout["RecordTime"] = DateTime.Now;

                        foreach (DataRow drs in dt.Rows)
                        {
                            // The lot number is today's yyyyMMdd followed by a five-digit counter,
                            // so the third row gets the suffix 00003. The counter advances on
                            // every row, including loss and zero rows, so gain-row lot numbers can
                            // skip values.
                            string Lotnumber = DateTime.Now.ToString("yyyyMMdd");
                            Lotnumber = Lotnumber + xhcli1.ToString("00000"); xhcli1++; //xhcli1 全批次时使用 序号 计数材料的 
                            // cyqty is AddNum minus RedNum. For AddNum 5 and RedNum 2 it is 3,
                            // giving a gain detail of quantity 3. For AddNum 1 and RedNum 4 it is
                            // -3, giving a loss detail of Abs 3. When the two are equal it is 0:
                            // the row gets no detail, and its ID is not collected for the state
                            // updates.
                            decimal cyqty = DataHelper.ToDecimal(drs["AddNum"]) - DataHelper.ToDecimal(drs["RedNum"]);
                            decimal cyqtyPositive = Math.Abs(cyqty);
                            if (cyqty > 0)
                            {
                                AddNums += cyqtyPositive;
                                Idin = Idin + drs["ID"].ToString() + ",";//更改状态用
                                Hashtable hpandev1 = new Hashtable();
                                hpandev1["TicTicketCode"] = RKtic_TicketCode;
                                hpandev1["TicketCode"] = RKTicketCode; hpandev1["GoodsCode"] = drs["GoodsCode"];
                                hpandev1["GoodsName"] = drs["GoodsName"];
                                hpandev1["CagegoryID"] = drs["CagegoryID"];
                                hpandev1["CategoryName"] = drs["CategoryName"];
                                hpandev1["DictContent"] = drs["DictContent"];
                                hpandev1["LotNumber"] = Lotnumber;
                                hpandev1["Quantity"] = cyqtyPositive;
                                hpandev1["PcsWgt"] = 0;
                                hpandev1["Amount"] = 0;
                                // CommonInsert_ReturnSql only builds the INSERT text here; it runs
                                // with the other statements in the batch at the end.
                                sqllist.Add(CDAL.CommonInsert_ReturnSql("WarehouseInTrueTicketDetail", hpandev1));
                            }
                            else if (cyqty < 0)
                            {
                                RedNums += cyqtyPositive;
                                Ideq = Ideq + drs["ID"].ToString() + ",";//更改状态用
                                Hashtable hpandev2 = new Hashtable();
                                // The loss detail copies more goods columns than the gain detail,
                                // each converted with DataHelper.ToStringNew.
                                hpandev2["GoodsCode"] = DataHelper.ToStringNew(drs["GoodsCode"]);
                                hpandev2["GoodsName"] = DataHelper.ToStringNew(drs["GoodsName"]);
                                hpandev2["CagegoryID"] = DataHelper.ToStringNew(drs["CagegoryID"]);
                                hpandev2["CategoryName"] = DataHelper.ToStringNew(drs["CategoryName"]);
                                hpandev2["ParentCagegoryID"] = DataHelper.ToStringNew(drs["ParentCagegoryID"]);
                                hpandev2["ParentCagegoryName"] = DataHelper.ToStringNew(drs["ParentCagegoryName"]);
                                hpandev2["SpecificationID"] = DataHelper.ToStringNew(drs["SpecificationID"]);
                                hpandev2["DictContent"] = DataHelper.ToStringNew(drs["DictContent"]);
                                hpandev2["Unit"] = DataHelper.ToStringNew(drs["Unit"]);
                                hpandev2["PcsWgt"] = 0; hpandev2["TicketCode"] = CKTicketCode; hpandev2["TicTicketCode"] = CKtic_TicketCode; hpandev2["Quantity"] = cyqtyPositive;
                                hpandev2["Amount"] = 0;

                                sqllist.Add(CDAL.CommonInsert_ReturnSql("WarehouseOutTrueTicketDetail", hpandev2));
                            }
                        }
                        // The header TotalQty is the sum of the absolute differences, and the
                        // header is inserted only when that sum is positive, so a ticket with no
                        // details gets no header row.
                        hinsert["TotalQty"] = AddNums;
                        if (AddNums > 0)
                        {
                            sqllist.Add(CDAL.CommonInsert_ReturnSql("WarehouseInTrueTicket", hinsert));
                        }
                        hputout["TotalQty"] = RedNums;
                        if (RedNums > 0)
                        {
                            sqllist.Add(CDAL.CommonInsert_ReturnSql("WarehouseOutTrueTicket", hputout));
                        }
                        // Trailing commas are removed so the lists form a valid IN (...) clause;
                        // an empty list skips its update entirely.
                        Idin = Idin.TrimEnd(',');
                        Ideq = Ideq.TrimEnd(',');
                        if (Idin.Length > 0)
                        {
                            // TotalTrueInventory is recomputed in SQL from each row's own columns,
                            // so TotalInventory 10, AddNum 3 and RedNum 0 gives 13. InOutTicket
                            // links gain rows to the RK ticket.
                            sqllist.Add("update GoodsCheckInventoryDetail set TotalTrueInventory=TotalInventory+AddNum-RedNum,SecondPerson='" + opuserSql + "',SecondTime='" + DateTime.Now.ToString() + "',SecondCheckState='已完成',InOutTicket='" + RKTicketCode + "' where ID in(" + Idin + ")");
                        }
                        if (Ideq.Length > 0)
                        {
                            // Loss rows get the same recomputation, with InOutTicket set to the CK
                            // ticket code.
                            sqllist.Add("update GoodsCheckInventoryDetail set TotalTrueInventory=TotalInventory+AddNum-RedNum,SecondPerson='" + opuserSql + "',SecondTime='" + DateTime.Now.ToString() + "',SecondCheckState='已完成',InOutTicket='" + CKTicketCode + "' where ID in(" + Ideq + ")");
                        }
                        // The stock-taking total is marked complete whenever this branch runs,
                        // however many detail rows changed.
                        sqllist.Add(" update GoodsCheckInventoryTotal set State='已完成',StateUser='" + opuserSql + "',StateTime='" + DateTime.Now.ToString() + "' where TicketCode='" + ticketCodeSql + "'");

                        // Details, headers and state updates run in one transactional batch, and
                        // its result decides the response.
                        bl = CDAL.CommonTranBathSql(sqllist);

                    }
                }

                if (bl)
                    rem.isok = "ok";
                else
                {
                    rem.isok = "fail";
                    rem.msg = "盘点失败";
                }
                return Tools.ModelToJson<ReturnModel>(rem);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the batch, is returned as the fail message.
                rem.msg = ex.Message;
                rem.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
        }

        /// <summary>
        /// Doubles single quotes for SQL string literals; a null input is returned as null.
        /// </summary>
        private static string EscapeStockTaskingSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        ///  装车单
        /// </summary>
        /// <param name="username">账号</param>
        /// <param name="password">密码</param>
        /// <param name="Userid">用户可查看库房编号 多个用,隔开</param>
        /// <param name="type">车辆 或 人力</param>
        /// <returns>装车单</returns>
        public string GetOutLoadingCarTicketList(string username, string password, string Userid, string type)
        {
            ReturnModel rem = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rem.msg = "接口账号密码有错"; rem.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rem); }
                // Userid is passed through to the DAL query together with the vehicle or manual
                // type.
                DataTable dt = DAL.GetOutLoadingCarTicketList(Userid, type);
                // A_ReturnModelInfoWhenDataTable fills rem from the query result before
                // serialization.
                A_ReturnModelInfoWhenDataTable(dt, rem);
                return Tools.ModelToJson<ReturnModel>(rem);
            }
            catch (Exception ex)
            {
                rem.msg = ex.Message;
                // Only this exact serializer message, raised when the JSON exceeds maxJsonLength,
                // is replaced with a hint to narrow the time range; any other message is returned
                // as is.
                if (rem.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    rem.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                rem.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
        }

        /// <summary>
        /// 装车单详情
        /// </summary>
        /// <param name="username">账号</param>
        /// <param name="password">密码</param>
        /// <param name="TicketCode">条码</param>
        /// <returns></returns>
        public string GetOutLoadingCarTicketInfo(string username, string password, string TicketCode)
        {
            ReturnModel rem = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rem.msg = "接口账号密码有错"; rem.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rem); }
                // Details are looked up by the given ticket code alone.
                DataTable dt = DAL.GetOutLoadingCarTicketInfo(TicketCode);
                A_ReturnModelInfoWhenDataTable(dt, rem);
                return Tools.ModelToJson<ReturnModel>(rem);
            }
            catch (Exception ex)
            {
                rem.msg = ex.Message;
                // The same message substitution as the list method applies here.
                if (rem.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    rem.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                rem.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
        }

        /// <summary>
        /// 装车单详情 车次号 装车数量 修改 逻辑 判断装车数量 和 详情数量一样，正常修改 不一样要拆分
        /// </summary>
        /// <param name="username">账号</param>
        /// <param name="password">密码</param>
        /// <param name="ID">详情ID</param>
        /// <param name="PlatNumber">车次号</param>
        /// <param name="ZcQuntity">装车数量</param>
        /// <param name="userid">操作人员 账号ID</param>
        /// <returns></returns>
        public string Post_OutLoadingCarTicketInfo_upload(string username, string password, string ID, string PlatNumber, string ZcQuntity, string userid)
        {
            ReturnModel rem = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rem.msg = "接口账号密码有错"; rem.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rem); }
                Hashtable hw1 = new Hashtable();
                hw1["ID"] = ID;
                // The detail row is loaded by ID. If no row matches, Rows[0] throws and the catch
                // returns the exception message as a failure.
                DataTable dt = CDAL.CommonSingleTableList("WarehouseOutTrueTicketDetail", hw1, null);
                DataRow dr = dt.Rows[0];
                // sy is the quantity left after loading. Quantity 10 with 4 loaded gives 6, so the
                // row is split. Loading 10 gives 0, and 12 gives -2; both take the plain update,
                // which leaves Quantity unchanged.
                decimal sy = DataHelper.ToDecimal(dr["Quantity"]) - DataHelper.ToDecimal(ZcQuntity);
                if (sy <= 0)
                {
                    Hashtable hup1 = new Hashtable();
                    hup1["PlateNumber"] = PlatNumber;
                    hup1["ZcConfirmUser"] = userid;
                    hup1["ZcConfirmTime"] = DateTime.Now;
                    hup1["ZcConfirmQuantity"] = ZcQuntity;
                    // CommonUpdate returns an affected count, and only a positive count is treated
                    // as success.
                    if (CDAL.CommonUpdate("WarehouseOutTrueTicketDetail", hup1, hw1) > 0)
                        rem.isok = "ok"; else
                    {
                        rem.isok = "fail";
                        rem.msg = "修改失败";
                    }
                }
                else
                {
                    // For a split, the original row is reduced to the loaded quantity and receives
                    // the plate number and confirmation fields.
                    Hashtable hup1 = new Hashtable();
                    hup1["PlateNumber"] = PlatNumber;
                    hup1["ZcConfirmUser"] = userid;
                    hup1["ZcConfirmTime"] = DateTime.Now;
                    hup1["ZcConfirmQuantity"] = ZcQuntity;
                    hup1["Quantity"] = ZcQuntity;

                    if (CDAL.CommonUpdate("WarehouseOutTrueTicketDetail", hup1, hw1) > 0)
                    {
                        // The new row copies the original's columns but sets Quantity to the
                        // remainder and PlateNumber to empty, and it carries no ZcConfirm fields,
                        // so the remainder waits for another loading.
                        Hashtable hinsert1 = new Hashtable();
                        hinsert1["TicketCode"] = dr["TicketCode"];
                        hinsert1["TicTicketCode"] = dr["TicTicketCode"];
                        hinsert1["PsDetailID"] = dr["PsDetailID"];
                        hinsert1["InDetailID"] = dr["InDetailID"];
                        hinsert1["GoodsCode"] = dr["GoodsCode"];
                        hinsert1["GoodsName"] = dr["GoodsName"];
                        hinsert1["CagegoryID"] = dr["CagegoryID"];
                        hinsert1["CategoryName"] = dr["CategoryName"];
                        hinsert1["ParentCagegoryID"] = dr["ParentCagegoryID"];
                        hinsert1["ParentCagegoryName"] = dr["ParentCagegoryName"];
                        hinsert1["SpecificationID"] = dr["SpecificationID"];
                        hinsert1["DictContent"] = dr["DictContent"];
                        hinsert1["Unit"] = dr["Unit"];
                        hinsert1["Quantity"] = sy;
                        hinsert1["ConvetQty"] = dr["ConvetQty"];
                        hinsert1["PcsWgt"] = dr["PcsWgt"];
                        hinsert1["Amount"] = dr["Amount"];
                        hinsert1["RoomNO"] = dr["RoomNO"];
                        hinsert1["LotNumber"] = dr["LotNumber"];
                        hinsert1["ChargeMethod"] = dr["ChargeMethod"];
                        hinsert1["PrivateWarehouseFlag"] = dr["PrivateWarehouseFlag"];
                        hinsert1["ProductionDate"] = dr["ProductionDate"];
                        hinsert1["Expiration"] = dr["Expiration"];
                        hinsert1["ValueDate"] = dr["ValueDate"];
                        hinsert1["GoodsLotNumber"] = dr["GoodsLotNumber"];
                        hinsert1["Provider"] = dr["Provider"];
                        hinsert1["ProjectNo"] = dr["ProjectNo"];
                        hinsert1["GoodsNumber"] = dr["GoodsNumber"];
                        hinsert1["CountryNo"] = dr["CountryNo"];
                        hinsert1["OldInCount"] = dr["OldInCount"];
                        hinsert1["PlateNumber"] = "";
                        hinsert1["RKTicketCode"] = dr["RKTicketCode"];
                        hinsert1["ContractNo"] = dr["ContractNo"];
                        hinsert1["Note"] = dr["Note"];
                        hinsert1["ZcWorkUser"] = dr["ZcWorkUser"];
                        // The update above and this insert are separate calls; the two failure
                        // messages show which step did not succeed.
                        if (CDAL.CommonInsert("WarehouseOutTrueTicketDetail", hinsert1) >= 0)
                            rem.isok = "ok";
                        else
                        {
                            rem.isok = "fail";
                            rem.msg = "拆分插入数据失败";
                        }
                    }
                    else
                    {
                        rem.isok = "fail";
                        rem.msg = "拆分修改数据失败";
                    }
                }
                return Tools.ModelToJson<ReturnModel>(rem);
            }
            catch (Exception ex)
            {
                rem.msg = ex.Message;
                rem.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
        }

        /// <summary>
        /// 根据 出库单查出运费
        /// </summary>
        /// <param name="username">账户</param>
        /// <param name="password">密码</param>
        /// <param name="ticketcode">配送单或配送退货</param>
        /// <returns></returns>
        public string Get_WareHouseOrderTicket_ByTicketCode_ToGetFee(string username, string password, string ticketcode)
        {
            ReturnModel rem = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    rem.msg = "接口账号密码有错";
                    rem.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rem);
                }
                // ds receives three tables named Total, Detail and BackGoods; dt2 stays empty
                // unless an outbound ticket is found.
                DataSet ds = new DataSet();
                DataTable dt0 = new DataTable();
                DataTable dt1 = new DataTable();
                DataTable dt2 = new DataTable();   //配送退货
                                                   //根据出库单号 查明细
                Hashtable hw0 = new Hashtable();
                hw0["CustomerCode"] = _CustomerCode;
                // A ticket code containing "PS" anywhere is matched on TicketCode; any other code
                // is matched on OrderTicket.
                if (ticketcode.IndexOf("PS") >= 0)
                {
                    hw0["TicketCode"] = ticketcode;
                }
                else
                    hw0["OrderTicket"] = ticketcode;

                // Outbound columns are aliased to the same names as the order-ticket fallback,
                // with constant State and PayIsFinish values and an empty ExpirationTime, so both
                // paths produce the same Total shape.
                string[] _columns0 = new string[] { "OrderTicketTime as AddDate",
                "OrderTicket as TicketCode","TicketCode as PsTicketCode","ClientNo","ClientName",
                "Address","OrderAcount as AddName","TotalQty","TotalDiscountAmount",
                "TotalTrueServiceCharge","TotalMoney","ISNULL(IsPay,'未支付') as PayState",
                "ClientArea","'已处理' as State","BalanceOffsetMoney","DeductionVolumeMoney",
                "'货到付款' as PayIsFinish","'' as ExpirationTime",
                "TicketType","Note" };

                dt0 = CDAL.CommonSingleTableList("WarehouseOutTicket", hw0, _columns0);
                // When no outbound ticket matches, the code is looked up as an order ticket
                // instead.
                if (dt0 == null || dt0.Rows.Count == 0)
                {
                    //配送退货里面看是否有这个单
                    hw0.Clear();
                    hw0["CustomerCode"] = _CustomerCode;
                    // The fallback always matches on TicketCode, whatever the code contains.
                    hw0["TicketCode"] = ticketcode;
                    string[] _columns01 = new string[] { "AddDate",
                "TicketCode",
                "' ' as PsTicketCode","ClientNo","ClientName",
                "Address","AddName","TotalQty","TotalDiscountAmount",
                "TotalTrueServiceCharge","TotalMoney","ISNULL(PayState,'未支付') as PayState",
                "ClientArea","State","BalanceOffsetMoney","DeductionVolumeMoney",
                "PayIsFinish","ExpirationTime",
                "TicketType","Note" };
                    dt0 = new DataTable();
                    dt0 = CDAL.CommonSingleTableList("WareHouseOrderTicket", hw0, _columns01);
                    // Rows[0] throws if the order ticket is also missing, and the catch returns
                    // that as a failure. VoidOrder may change the row in memory so that the
                    // returned Total shows the voided state.
                    VoidOrder(dt0.Rows[0]);
                    string[] _columns1 = new string[] { "ParentCagegoryID",
                    "ParentCagegoryName","CagegoryID","CategoryName",
                    "GoodsName","DictContent","DiscountPrice","Quantity" };

                    hw0.Clear();
                    hw0["TicketCode"] = ticketcode;
                    // Order-ticket details are filtered by ticket code only.
                    dt1 = CDAL.CommonSingleTableList("WareHouseOrderTicketDetail", hw0, _columns1);
                }
                else
                {
                    string[] _columns1 = new string[] { "ParentCagegoryID",
                    "ParentCagegoryName","CagegoryID","CategoryName",
                    "GoodsName","DictContent","DiscountPrice","Quantity" };
                    hw0.Clear();
                    // Details are fetched by the delivery ticket code taken from the found row,
                    // which works whether the match was on TicketCode or OrderTicket.
                    hw0["TicketCode"] = dt0.Rows[0]["PsTicketCode"].ToString();
                    dt1 = CDAL.CommonSingleTableList("WarehouseOutTicketDetail", hw0, _columns1);

                    //根据配送单查配送退货 ConvrTicket
                    List<MoreQueryCondition> lmq1 = new List<MoreQueryCondition>();
                    lmq1.Add(new MoreQueryCondition() { ColumnName = "CustomerCode", Value = _CustomerCode });
                    // hw0["TicketCode"] was set just above, so the returns are looked up by the
                    // same delivery code through ConvrTicket.
                    lmq1.Add(new MoreQueryCondition() { ColumnName = "ConvrTicket", Value =hw0["TicketCode"].ToString() });
                    lmq1.Add(new MoreQueryCondition() { ColumnName = "TicketType", Value = "配送退货" });
                    // Only return rows with ReturnQuantity greater than 0 are kept, and that
                    // column is renamed Quantity to match the Detail columns.
                    lmq1.Add(new MoreQueryCondition() { ColumnName = "ReturnQuantity", ColumnWhereType = MoreQueryEnum.whereGreaterThan.ToString(), Value = "0" });
                    string[] _columns2 = new string[] { "ParentCagegoryID",
                    "ParentCagegoryName","CagegoryID","CategoryName",
                    "GoodsName","DictContent","DiscountPrice","ReturnQuantity as Quantity" };//配送退货 实际出库数量
                    dt2 = CDAL.CommonSingleTableList("WareHouseReturnTicketDetailView", lmq1, _columns2);
                }

                // These table names label the three parts of the serialized output.
                dt0.TableName = "Total";
                dt1.TableName = "Detail";
                dt2.TableName = "BackGoods";

                // Only the first Total row is used for the money calculation.
                decimal totalMoney = DataHelper.ToDecimal(dt0.Rows[0]["TotalMoney"]);
                Hashtable hws = new Hashtable();
                hws["CustomerCode"] = _CustomerCode;
                // The same "PS" rule chooses the filter column for the freight table.
                if (ticketcode.IndexOf("PS") >= 0)
                {
                    hws["TicketCode"] = ticketcode;
                }
                else
                    hws["OrderTicket"] = ticketcode;

                string TotalTrueMoney = CDAL.CommonSingleTableSingleColums("DeliverTicketCodeTotalFee", "TotalTrueMoney", hws);//运费

                // An empty result is treated as zero freight.
                decimal Fee = TotalTrueMoney == "" ? 0 : DataHelper.ToDecimal(TotalTrueMoney);

                // balance is the ticket money minus freight; for example, TotalMoney 120 and Fee
                // 20 give 100.
                decimal balance = totalMoney - Fee;
                string Fee1 = balance < 0 ? "-" + balance.ToString() : balance.ToString();

                // The two columns are added after the query and filled only on the first row.
                dt0.Columns.Add(new DataColumn("TotalTrueMoneyFee", typeof(decimal)));
                dt0.Columns.Add(new DataColumn("BalanceFee", typeof(string)));

                dt0.Rows[0]["TotalTrueMoneyFee"] = Fee;
                dt0.Rows[0]["BalanceFee"] = Fee1;
                // Copies of the three tables are added to ds before serialization.
                ds.Tables.Add(dt0.Copy());
                ds.Tables.Add(dt1.Copy());
                ds.Tables.Add(dt2.Copy());
                rem.result = Tools.DataSetToJson(ds);
                rem.isok = "ok";
                rem.msg = "";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
            catch (Exception ex)
            {
                rem.msg = ex.Message;
                rem.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rem);
            }
        }

        /// <summary>
        /// Voids an order ticket only when all four conditions hold: State is 未处理, PayState is not
        /// 已支付, PayIsFinish is 待支付, and ExpirationTime is earlier than now. It updates the database
        /// by TicketCode, then the in-memory row. The update's return value is not checked.
        /// </summary>
        private void VoidOrder(DataRow dr)
        {
            if (DataHelper.ToStringNew(dr["State"]) == "未处理"
                 && DataHelper.ToStringNew(dr["PayState"]) != "已支付"
                 && DataHelper.ToStringNew(dr["PayIsFinish"]) == "待支付"
                 && DataHelper.ToDateTime(dr["ExpirationTime"]) < DateTime.Now)
            {
                Hashtable hup = new Hashtable();
                hup["PayIsFinish"] = "已作废";
                hup["State"] = "已作废";
                Hashtable hws = new Hashtable();
                hws["TicketCode"] = dr["TicketCode"];
                CDAL.CommonUpdate("WareHouseOrderTicket", hup, hws);

                // Updating the row in memory lets the caller return the voided state without
                // querying again.
                dr["PayIsFinish"] = "已作废";
                dr["State"] = "已作废";
            }

        }
    }
}
