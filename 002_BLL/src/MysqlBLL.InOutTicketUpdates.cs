/*
 * Services a remote interface that lets callers edit warehouse in-tickets and out-tickets, turns
 * purchase tickets into in-tickets and turns delivery tickets into an out-ticket. Every public
 * method checks the interface credentials first, works through DAL or CDAL, and returns a
 * ReturnModel serialized to JSON with isok set to "ok" or "fail". Any exception is caught and its
 * message is returned as a "fail" reply. The edit flow is a pair of reads followed by a post: the
 * header getter and the detail getter hand out rows with State preset to "修改". The caller then
 * sends the header and the details back, tagging each detail "新增", "修改" or "删除", and the post
 * method routes each row by that tag. Out-ticket details, and the details of delivery tickets, are
 * split across the inventory batches returned by DAL.Get_InventoryView, filling each batch in
 * turn.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using System.Data;

using System.Collections;

namespace BLL
{
    public partial class MysqlBLL
    {

        #region 获取入库单修改数据
        /// <summary>
        /// TMS获取入库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_InTrueTicket_OrderUpdate(string username, string password, string ticketcode)
        {
            // The same reply shape is used on every path, including the catch block, so callers
            // always receive JSON with isok and msg, never an exception.
            ReturnModel result = new ReturnModel();
            try
            {
                // The credential check runs before any data access, so a wrong username or
                // password reads nothing and returns "fail".
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                DataTable dt = new DataTable();
                // The empty table built on the line above is replaced here; a null return from DAL
                // is handled by the check that follows.
                dt = DAL.Get_InTrueTicket_OrderUpdate(ticketcode);
                // A null or empty table is reported as "fail" with 无法获取到数据, not as "ok" with an
                // empty list.
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<MySqlDAL.Model.WarehouseInTrueTicketModel> mList = new List<MySqlDAL.Model.WarehouseInTrueTicketModel>();
                    // Every returned row is mapped, so the header comes back as a JSON list. Only
                    // Note, TicketType, AddDate and HandCharge are copied; all other model fields
                    // keep their defaults.
                    foreach (DataRow dr in dt.Rows)
                    {
                        MySqlDAL.Model.WarehouseInTrueTicketModel m = new MySqlDAL.Model.WarehouseInTrueTicketModel();
                        m.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                        m.TicketType = MySqlDAL.DataHelper.ToStringNew(dr["TicketType"]);
                        m.AddDate = MySqlDAL.DataHelper.ToStringNew(dr["AddDate"]);
                        m.HandCharge = MySqlDAL.DataHelper.ToStringNew(dr["HandCharge"]);
                        mList.Add(m);
                    }
                    // result.result holds a JSON string that is itself embedded in the outer JSON,
                    // so the caller decodes twice.
                    result.result = Tools.ModelToJson(mList);
                    result.isok = "ok";
                    result.msg = "";
                }
                else
                {
                    result.msg = "无法获取到数据";
                    result.isok = "fail";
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
        /// TMS获取入库单明细
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_InTrueTicketDetail_OrderUpdate(string username, string password, string ticketcode)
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
                DataTable dt = new DataTable();
                // This method has no null or empty check. An empty table gives "ok" with an empty
                // list, and a null table throws inside the loop, which the catch turns into
                // "fail".
                dt = DAL.Get_InTrueTicketDetail_OrderUpdate(ticketcode);
                List<MySqlDAL.Model.WarehouseInTrueTicketDetailModel> mList = new List<MySqlDAL.Model.WarehouseInTrueTicketDetailModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    MySqlDAL.Model.WarehouseInTrueTicketDetailModel m = new MySqlDAL.Model.WarehouseInTrueTicketDetailModel();
                    m.ID = MySqlDAL.DataHelper.ToStringNew(dr["ID"]);
                    m.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                    m.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                    m.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                    m.SpecificationID = MySqlDAL.DataHelper.ToStringNew(dr["SpecificationID"]);
                    m.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                    m.Quantity = MySqlDAL.DataHelper.ToInt(dr["Quantity"]);
                    m.RoomNO = MySqlDAL.DataHelper.ToStringNew(dr["RoomNO"]);
                    // ToShortDateString formats with the current thread culture, so the date text
                    // the caller sees depends on server settings.
                    m.ProductionDate = MySqlDAL.DataHelper.ToDateTime(dr["ProductionDate"]).ToShortDateString();
                    m.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                    // Every existing row is tagged "修改", so rows the caller returns untouched are
                    // routed to the update-by-ID branch of Post_WarehouseInTrueTicket_OrderUpdate.
                    m.State = "修改";
                    mList.Add(m);
                }
                result.result = Tools.ModelToJson(mList);
                result.isok = "ok";
                result.msg = "";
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
        /// TMS修改入库单
        /// </summary>
        /// <param name="totaljson"></param>
        /// <param name="detailjson"></param>
        /// <returns></returns>
        public string Post_WarehouseInTrueTicket_OrderUpdate(string username, string password, string userid, string ticketcode, string type, string totaljson, string detailjson)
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
                // The header arrives as a single JSON object and the details as a JSON array;
                // malformed JSON throws into the catch and nothing is written.
                MySqlDAL.Model.WarehouseInTrueTicketModel total = Tools.JsonToModel2Single<MySqlDAL.Model.WarehouseInTrueTicketModel>(totaljson);
                List<MySqlDAL.Model.WarehouseInTrueTicketDetailModel> detail = Tools.JsonToModel2<MySqlDAL.Model.WarehouseInTrueTicketDetailModel>(detailjson);
                // The ticketcode argument is overwritten with the code inside the header JSON, so
                // that code decides which ticket is edited and appears in the success message.
                ticketcode = total.TicketCode;
                string CustomerCode = this._CustomerCode;
                // Details are touched only when the header update reports at least one affected
                // row; otherwise the reply is "fail" and no detail row changes.
                if (DAL.Post_WarehouseInTrueTicket_update(userid, total.AddDate, total.TicketType, total.Note, total.HandCharge, total.TicketCode) > 0)
                {
                    // Only the first returned row is read. Its TicTicketCode and LotNumber become
                    // the base for every row added in this call.
                    DataTable dtLotNumber = DAL.Get_WarehouseInTrueTicketDetail_Lotnum(total.TicketCode);
                    string tictickcode = "";
                    // When the ticket has no rows to read, the fallback lot number is today's date
                    // in yyyyMMdd followed by "00001", which is 13 characters.
                    string lotnumber = DateTime.Now.ToString("yyyyMMdd") + "00001";
                    if (dtLotNumber != null && dtLotNumber.Rows.Count > 0)
                    {
                        tictickcode = MySqlDAL.DataHelper.ToStringNew(dtLotNumber.Rows[0]["TicTicketCode"]);
                        lotnumber = MySqlDAL.DataHelper.ToStringNew(dtLotNumber.Rows[0]["LotNumber"]);
                    }
                    // Rows whose State is none of the three tags fall through every branch and are
                    // left as they are.
                    foreach (MySqlDAL.Model.WarehouseInTrueTicketDetailModel mdetail in detail)
                    {
                        if (mdetail.State == "新增")
                        {
                            mdetail.TicketCode = total.TicketCode;
                            mdetail.TicTicketCode = tictickcode;
                            // The first 8 characters are kept and characters 8 to 12 are read as a
                            // counter, then incremented and padded to 5 digits. For example,
                            // prefix P plus "00007" becomes P plus "00008". Because the increment
                            // happens before assignment, the first added row after the fallback
                            // gets "00002". A base shorter than 13 characters makes Substring
                            // throw, but only after the header has already been updated. A counter
                            // of 99999 becomes "100000", which lengthens the string to 14
                            // characters.
                            lotnumber = lotnumber.Substring(0, 8) + (MySqlDAL.DataHelper.ToInt(lotnumber.Substring(8, 5)) + 1).ToString("00000");
                            mdetail.LotNumber = lotnumber;
                            // The expiry date is the production date plus Expiration days. For
                            // example, production date D with Expiration 30 gives D + 30 days. The
                            // result is stored as culture-formatted text.
                            mdetail.ValueDate = MySqlDAL.DataHelper.ToDateTime(mdetail.ProductionDate).AddDays(MySqlDAL.DataHelper.ToInt(mdetail.Expiration)).ToString();
                            DAL.Post_WarehouseInTrueTicketDetail_Insert(mdetail);
                        }
                        else if (mdetail.State == "修改")
                        {
                            DAL.Post_WarehouseInTrueTicketDetail_UpdateByID(mdetail);
                        }
                        else if (mdetail.State == "删除")
                        {
                            // Deletion is keyed by the detail row's ID, not by the ticket code.
                            DAL.Post_WarehouseInTrueTicket_delete(mdetail.ID);
                        }
                    }
                    // This is called once, after all detail inserts, updates and deletes, with the
                    // header's ticket code.
                    DAL.Post_WarehouseInTrueTicket_ByDetail(total.TicketCode);
                    result.isok = "ok";
                    result.msg = "";
                    // ticketcode here equals total.TicketCode because of the reassignment above.
                    result.result = "修改订单成功,订单号为:" + ticketcode;
                }
                else
                {
                    result.isok = "fail";
                    result.msg = "修改详单失败，总单修改失败";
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

        #endregion

        #region 获取出库单修改数据

        /// <summary>
        /// TMS获取出库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_OutTrueTicket_OrderUpdate(string username, string password, string ticketcode)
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
                DataTable dt = new DataTable();
                // The out-ticket header getter mirrors the in-ticket one but copies only Note and
                // AddDate.
                dt = DAL.Get_OutTrueTicket_OrderUpdate(ticketcode);
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<MySqlDAL.Model.WarehouseOutTrueTicketModel> mList = new List<MySqlDAL.Model.WarehouseOutTrueTicketModel>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        MySqlDAL.Model.WarehouseOutTrueTicketModel m = new MySqlDAL.Model.WarehouseOutTrueTicketModel();
                        m.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                        m.AddDate = MySqlDAL.DataHelper.ToStringNew(dr["AddDate"]);
                        mList.Add(m);
                    }
                    result.result = Tools.ModelToJson(mList);
                    result.isok = "ok";
                    result.msg = "";
                }
                else
                {
                    result.msg = "无法获取到数据";
                    result.isok = "fail";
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
        /// TMS获取出库单明细
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_OutTrueTicketDetail_OrderUpdate(string username, string password, string ticketcode)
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
                DataTable dt = new DataTable();
                // As with the in-ticket details, there is no null or empty check: an empty table
                // yields "ok" with an empty list.
                dt = DAL.Get_OutTrueTicketDetail_OrderUpdate(ticketcode);
                List<MySqlDAL.Model.WarehouseOutTrueTicketDetailModel> mList = new List<MySqlDAL.Model.WarehouseOutTrueTicketDetailModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    MySqlDAL.Model.WarehouseOutTrueTicketDetailModel m = new MySqlDAL.Model.WarehouseOutTrueTicketDetailModel();
                    m.ID = MySqlDAL.DataHelper.ToStringNew(dr["ID"]);
                    m.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                    m.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                    m.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                    m.Quantity = MySqlDAL.DataHelper.ToInt(dr["Quantity"]);
                    m.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                    // One extra DAL query runs per detail row, looking up the current inventory by
                    // goods name and DictContent so the caller can see what is available.
                    m.Inventory = DAL.Get_InventoryView_OrderUpdate(m.GoodsName, m.DictContent);
                    // The "修改" tag makes unchanged rows go through the re-allocation branch when
                    // they are posted back.
                    m.State = "修改";
                    mList.Add(m);
                }
                result.result = Tools.ModelToJson(mList);
                result.isok = "ok";
                result.msg = "";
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
        /// TMS修改出库单
        /// </summary>
        /// <param name="totaljson"></param>
        /// <param name="detailjson"></param>
        /// <returns></returns>
        public string Post_WarehouseOutTrueTicket_OrderUpdate(string username, string password, string userid, string ticketcode, string totaljson, string detailjson)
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
                MySqlDAL.Model.WarehouseOutTrueTicketModel total = Tools.JsonToModel2Single<MySqlDAL.Model.WarehouseOutTrueTicketModel>(totaljson);
                List<MySqlDAL.Model.WarehouseOutTrueTicketDetailModel> detail = Tools.JsonToModel2<MySqlDAL.Model.WarehouseOutTrueTicketDetailModel>(detailjson);
                // As in the in-ticket post, the header JSON's TicketCode replaces the argument.
                ticketcode = total.TicketCode;
                string CustomerCode = this._CustomerCode;

                // TicTicketCode is looked up from the stored ticket, not taken from the JSON, so
                // every re-inserted detail row carries the stored value.
                total.TicTicketCode = DAL.Get_TicTicketCode(ticketcode);
                // The header update must affect at least one row before any detail work; otherwise
                // the reply is "fail".
                if (DAL.Post_WarehouseOutTrueTicket_update(userid, total.AddDate, total.Note, total.TicketCode) > 0)
                {
                    // This is called with the header's ticket code before any detail insert. Every
                    // detail not tagged "删除" is then written anew by the allocation loop below.
                    DAL.Post_WarehouseOutTrueTicket_delete(total.TicketCode);
                    foreach (MySqlDAL.Model.WarehouseOutTrueTicketDetailModel mdetail in detail)
                    {


                        // quentity holds the amount still to be allocated to batches for this
                        // detail row.
                        int quentity = mdetail.Quantity;
                        //將各批次库存查询出来 for update 在寫入detail
                        DataTable dtInventory = new DataTable();
                        // The batch query runs for every detail row, including rows about to be
                        // deleted. The order in which DAL returns batches decides which batches
                        // are drawn first.
                        dtInventory = DAL.Get_InventoryView(CustomerCode, mdetail.GoodsName, mdetail.DictContent);
                        // Any State other than "删除" is allocated, including "新增", "修改", empty and
                        // unknown values.
                        if (mdetail.State != "删除")
                        {
                            foreach (DataRow dr in dtInventory.Rows)
                            {

                                // When a batch covers the remaining amount, one row is inserted
                                // for that remainder and allocation stops. For example, a request
                                // of 10 against batches of 4 and 8 writes rows of 4 and 6.
                                if (MySqlDAL.DataHelper.ToInt(dr["Inventory"]) >= quentity)
                                {
                                    mdetail.InDetailID = MySqlDAL.DataHelper.ToStringNew(dr["ID"]);
                                    mdetail.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                                    mdetail.CagegoryID = MySqlDAL.DataHelper.ToStringNew(dr["CagegoryID"]);
                                    mdetail.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                                    mdetail.SpecificationID = MySqlDAL.DataHelper.ToStringNew(dr["SpecificationID"]);
                                    mdetail.RoomNO = MySqlDAL.DataHelper.ToStringNew(dr["RoomNO"]);
                                    mdetail.LotNumber = MySqlDAL.DataHelper.ToStringNew(dr["LotNumber"]);
                                    mdetail.LotNumberNo = MySqlDAL.DataHelper.ToStringNew(dr["LotNumberNo"]);
                                    mdetail.ProductionDate = MySqlDAL.DataHelper.ToStringNew(dr["ProductionDate"]);
                                    mdetail.Expiration = MySqlDAL.DataHelper.ToInt(dr["Expiration"]);
                                    mdetail.ValueDate = MySqlDAL.DataHelper.ToStringNew(dr["ValueDate"]);
                                    mdetail.PcsWgt = MySqlDAL.DataHelper.ToFloat(dr["PcsWgt"]);
                                    // The requested remainder is restored here because the else
                                    // branch below overwrites Quantity with a batch's full
                                    // inventory.
                                    mdetail.Quantity = quentity;
                                    mdetail.TicketCode = total.TicketCode;
                                    mdetail.TicTicketCode = total.TicTicketCode;
                                    DAL.Post_WarehouseOutTrueTicketDetail_Insert(mdetail);
                                    break;
                                }
                                else
                                {
                                    // When a batch is too small, its whole inventory is taken. The
                                    // same mdetail object is overwritten and passed to the insert
                                    // again for each batch. A batch showing 0 produces a row with
                                    // quantity 0.
                                    mdetail.InDetailID = MySqlDAL.DataHelper.ToStringNew(dr["ID"]);
                                    mdetail.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                                    mdetail.CagegoryID = MySqlDAL.DataHelper.ToStringNew(dr["CagegoryID"]);
                                    mdetail.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                                    mdetail.SpecificationID = MySqlDAL.DataHelper.ToStringNew(dr["SpecificationID"]);
                                    mdetail.RoomNO = MySqlDAL.DataHelper.ToStringNew(dr["RoomNO"]);
                                    mdetail.LotNumber = MySqlDAL.DataHelper.ToStringNew(dr["LotNumber"]);
                                    mdetail.LotNumberNo = MySqlDAL.DataHelper.ToStringNew(dr["LotNumberNo"]);
                                    mdetail.ProductionDate = MySqlDAL.DataHelper.ToStringNew(dr["ProductionDate"]);
                                    mdetail.Expiration = MySqlDAL.DataHelper.ToInt(dr["Expiration"]);
                                    mdetail.ValueDate = MySqlDAL.DataHelper.ToStringNew(dr["ValueDate"]);
                                    mdetail.PcsWgt = MySqlDAL.DataHelper.ToFloat(dr["PcsWgt"]);
                                    mdetail.Quantity = MySqlDAL.DataHelper.ToInt(dr["Inventory"]);
                                    mdetail.TicketCode = total.TicketCode;
                                    mdetail.TicTicketCode = total.TicTicketCode;
                                    DAL.Post_WarehouseOutTrueTicketDetail_Insert(mdetail);
                                    // If the batches run out first, the leftover is never written
                                    // and no error is raised. For example, a request of 10 against
                                    // batches of 3 and 2 inserts only 5.
                                    quentity = quentity - mdetail.Quantity;
                                }
                            }
                        }
                        else if (mdetail.State == "删除")
                        {
                            // Deletion here uses the detail ID, while the call before the loop
                            // used the ticket code.
                            DAL.Post_WarehouseOutTrueTicket_delete(mdetail.ID);
                        }

                    }

                    // This is called once after all detail rows are written, with the header's
                    // ticket code.
                    DAL.Post_WarehouseOutTrueTicket_ByDetail(total.TicketCode);
                    result.isok = "ok";
                    result.msg = "";
                    result.result = "修改订单成功,订单号为:" + ticketcode;
                }
                else
                {
                    result.isok = "fail";
                    result.msg = "修改详单失败，总单修改失败";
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

        #endregion

        #region 处理采购入库单审核
        /// <summary>
        /// Converts each listed purchase ticket that is not yet marked "已处理" into a new "采购入库"
        /// in-ticket. The inserts and the status mark for each ticket are sent as one batch.
        /// </summary>
        public string PurchaseTicketAutoHandleToInTicket(string username, string password, string UserID, string TrueName, string TikcetList)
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
                // Headers and details for the whole list are fetched once; details are matched to
                // each header in memory below.
                DataTable dt = DAL.Get_PurchaseTicket_Total(TikcetList);
                DataTable dtdetail = DAL.Get_PurchaseTicket_Detail(TikcetList);
                Hashtable ht = new Hashtable();
                // ht scopes the TicTicketCode generator to the current customer code; the
                // TicketCode generator gets null instead.
                ht["CustomerCode"] = _CustomerCode;
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Tickets already marked "已处理" are skipped, which keeps repeated calls
                        // from creating a second in-ticket for the same purchase.
                        if (dr["Auditor5Result"].ToString() == "已处理")
                        {
                            //已处理 就不可以再处理，否则会造成重复入库单入出
                        }
                        else
                        {
                            List<string> sqlList = new List<string>();

                            // Details are matched to this header by TicketCode using a DataTable
                            // filter expression.
                            DataRow[] drlist = dtdetail.Select("TicketCode='" + dr["TicketCode"].ToString() + "'");

                            // A ticket with no detail rows is skipped without being marked, so a
                            // later call can still process it.
                            if (drlist.Count() == 0)
                            {
                                continue;
                            }

                            Hashtable in_Total = new Hashtable();
                            in_Total["AddDate"] = DateTime.Now;
                            in_Total["CustomerCode"] = _CustomerCode;
                            in_Total["AddUserID"] = UserID;
                            in_Total["TrueName"] = TrueName;
                            in_Total["TicketType"] = "采购入库";
                            in_Total["PurchaseCode"] = dr["TicketCode"].ToString();

                            // Both codes are generated with the prefix "RK" plus today's date, and
                            // each processed purchase ticket gets its own pair.
                            string ticketcode = CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicketCode", "RK" + DateTime.Now.ToString("yyyyMMdd"), 5, null, false);//生成单据号
                            string tictickcode = CDAL.CommonGetSystemMaxCode("WarehouseInTrueTicket", "TicTicketCode", "RK" + DateTime.Now.ToString("yyyyMMdd"), 3, ht, false);

                            in_Total["TicketCode"] = ticketcode;
                            in_Total["TicTicketCode"] = tictickcode;
                            // The in-ticket's total quantity is copied from the purchase header,
                            // not summed from the detail rows.
                            in_Total["TotalQty"] = dr["TotalQty"];
                            in_Total["RecordTime"] = DateTime.Now;
                            in_Total["HandCharge"] = 0;//采购入库 默认0
                            // The statements are only collected here; nothing is executed until
                            // CommonTranBathSql runs at the end of this ticket.
                            sqlList.Add(CDAL.CommonInsert_ReturnSql("WarehouseInTrueTicket", in_Total));

                            // z restarts at 1 for each purchase ticket, so the lot numbers inside
                            // one in-ticket are today's date followed by 00001, 00002 and so on.
                            // Two tickets processed on the same day therefore reuse the same lot
                            // numbers.
                            int z = 1;
                            foreach (DataRow drv in drlist)
                            {
                                string lotnumber = DateTime.Now.ToString("yyyyMMdd");
                                lotnumber = lotnumber + z.ToString("00000");
                                z++;

                                Hashtable _detail = new Hashtable();
                                _detail["TicTicketCode"] = tictickcode;
                                _detail["TicketCode"] = ticketcode;
                                _detail["GoodsCode"] = drv["GoodsCode"];
                                _detail["GoodsName"] = drv["GoodsName"];
                                _detail["CagegoryID"] = drv["CagegoryID"];
                                _detail["CategoryName"] = drv["CategoryName"];
                                _detail["ParentCagegoryID"] = drv["ParentCagegoryID"];
                                _detail["ParentCagegoryName"] = drv["ParentCagegoryName"];
                                _detail["SpecificationID"] = drv["SpecificationID"];
                                _detail["DictContent"] = drv["DictContent"];
                                _detail["LotNumber"] = lotnumber;
                                _detail["Quantity"] = drv["Quantity"];
                                _detail["PcsWgt"] = drv["PcsWgt"];
                                _detail["Amount"] = drv["Amount"];
                                _detail["RoomNO"] = drv["RoomNO"];
                                _detail["ProductionDate"] = drv["ProductionDate"];
                                _detail["ValueDate"] = drv["ValueDate"];

                                sqlList.Add(CDAL.CommonInsert_ReturnSql("WarehouseInTrueTicketDetail", _detail));

                            }

                            // This update follows the detail inserts in the same list, so the sum
                            // is taken over the rows just added to this ticket.
                            sqlList.Add("update  WarehouseInTrueTicket set TotalAmount=(select sum(Amount) from WarehouseInTrueTicketDetail where TicketCode='" + ticketcode + "') where TicketCode='" + ticketcode + "'");

                            // Marks the purchase ticket "已处理" and stores the new in-ticket code in
                            // Auditor5Note. The operator name passes through EscapeSqlText before
                            // it is embedded in the SQL text.
                            sqlList.Add("update WarehouseInTicket set Auditor5='" + EscapeSqlText(TrueName) + "',Auditor5Time='" + DateTime.Now.ToString() + "',Auditor5Result='已处理',Auditor5Note='" + ticketcode + "' where TicketID='" + dr["TicketID"]?.ToString() + "'");

                            // The header insert, the detail inserts, the amount update and the
                            // status mark for one purchase ticket go out in a single
                            // CommonTranBathSql call.
                            CDAL.CommonTranBathSql(sqlList);

                        }
                    }
                }
                // "ok" is returned whenever nothing throws, even if every ticket was skipped or
                // the list matched nothing.
                result.isok = "ok";
                result.result = "处理成功";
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
        /// Doubles backslashes and single quotes so the value stays inside a single-quoted SQL
        /// literal. For example, O'Neil becomes O''Neil and a\b becomes a\\b. Null stays null, and
        /// string concatenation then inserts nothing.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion

        #region 配送单审核 自动生成配送出库单

        #region 修改配送单 继续提交
        /// <summary>
        /// The reply depends only on whether the delegated call throws. Any text it appends to
        /// msgReturn, and anything it records in b, are not included in the result.
        /// </summary>
        public string PsTicketAutoHandleToOutTicket(string username, string password, string UserID, string TrueName, string TikcetList)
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


                StringBuilder msgReturn = new StringBuilder();

                MySqlDAL.Model.BatchErrorModel b = new MySqlDAL.Model.BatchErrorModel();
                //修改配送单 继续提交
                PsTicketAutoHandleToOutTicket_Child(UserID, TrueName, TikcetList, msgReturn, b, "");


                result.isok = "ok";
                result.result = "处理成功";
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
        /// Builds one "配送出库" out-ticket for the whole list, unlike the purchase flow, which creates
        /// one in-ticket per ticket. Each unprocessed delivery ticket's details are allocated
        /// across inventory batches, and the ticket is then marked "已处理".
        /// </summary>
        private void PsTicketAutoHandleToOutTicket_Child_Check(string UserID, string TrueName, string TikcetList)
        {
            DataTable dt = DAL.Get_PsTicket_Total(TikcetList);
            DataTable dtdetail = DAL.Get_PsTicket_Detail(TikcetList);
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = _CustomerCode;
            if (dt != null && dt.Rows.Count > 0)
            {

                List<string> sqlList;

                // The codes use the prefix "CK" plus today's date and are generated once for the
                // whole list.
                string ticketcode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 5, null, false);//生成单据号
                string tictickcode = CDAL.CommonGetSystemMaxCode("WarehouseOutTrueTicket", "TicTicketCode", "CK" + DateTime.Now.ToString("yyyyMMdd"), 3, ht, false);
                Hashtable out_Total = new Hashtable();
                out_Total["AddDate"] = DateTime.Now;
                out_Total["TicketCode"] = ticketcode;
                out_Total["TicTicketCode"] = tictickcode;
                out_Total["CustomerCode"] = _CustomerCode;
                out_Total["AddUserID"] = UserID;
                out_Total["TrueName"] = TrueName;
                out_Total["TicketType"] = "配送出库";
                // TotalQty starts at 0 and is filled in at the end by DAL.UpdateTotalQty.
                out_Total["TotalQty"] = 0;

                out_Total["RecordTime"] = DateTime.Now;
                // The header is inserted directly, not batched, before any ticket is examined. If
                // every ticket is skipped, the header remains with no details; if the insert
                // affects no row, the method does nothing further and reports nothing.
                if (CDAL.CommonInsert("WarehouseOutTrueTicket", out_Total) > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr["Auditor5Result"].ToString() == "已处理")
                        {
                            //已处理 就不可以再处理，否则会造成重复入库单入出
                        }
                        else
                        {

                            // Details are matched to this header by TicketCode; a ticket with none
                            // is skipped and stays unmarked.
                            DataRow[] drlist = dtdetail.Select("TicketCode='" + dr["TicketCode"].ToString() + "'");

                            if (drlist.Count() == 0)
                            {
                                continue;
                            }


                            foreach (DataRow drv in drlist)
                            {
                                // A fresh list is created for each delivery detail row, so each
                                // row's batch inserts are submitted as their own CommonTranBathSql
                                // call.
                                sqlList = new List<string>();

                                // Quantity holds the amount still to be allocated and is kept as a
                                // decimal, so fractional quantities carry through.
                                decimal Quantity = MySqlDAL.DataHelper.ToDecimal(drv["Quantity"]);

                                //将各批次库存查询出来 for update 在寫入detail
                                DataTable dtInventory = new DataTable();
                                dtInventory = DAL.Get_InventoryView(_CustomerCode, drv["GoodsName"].ToString(), drv["DictContent"].ToString());
                                foreach (DataRow drInventory in dtInventory.Rows)
                                {
                                    Hashtable _detail = new Hashtable();
                                    //首先关联下入库单信息（主要溯源用）
                                    _detail["InDetailID"] = MySqlDAL.DataHelper.ToStringNew(drInventory["ID"]);
                                    _detail["PsDetailID"] = MySqlDAL.DataHelper.ToStringNew(drv["ID"]);

                                    _detail["GoodsCode"] = MySqlDAL.DataHelper.ToStringNew(drInventory["GoodsCode"]);
                                    _detail["GoodsName"] = MySqlDAL.DataHelper.ToStringNew(drInventory["GoodsName"]);
                                    _detail["CagegoryID"] = MySqlDAL.DataHelper.ToStringNew(drInventory["CagegoryID"]);
                                    _detail["CategoryName"] = MySqlDAL.DataHelper.ToStringNew(drInventory["CategoryName"]);
                                    _detail["SpecificationID"] = MySqlDAL.DataHelper.ToStringNew(drInventory["SpecificationID"]);
                                    _detail["DictContent"] = MySqlDAL.DataHelper.ToStringNew(drInventory["DictContent"]);
                                    _detail["RoomNO"] = MySqlDAL.DataHelper.ToStringNew(drInventory["RoomNO"]);
                                    _detail["LotNumber"] = MySqlDAL.DataHelper.ToStringNew(drInventory["LotNumber"]);
                                    _detail["LotNumberNo"] = MySqlDAL.DataHelper.ToStringNew(drInventory["LotNumberNo"]);
                                    _detail["ProductionDate"] = MySqlDAL.DataHelper.ToStringNew(drInventory["ProductionDate"]);
                                    _detail["Expiration"] = MySqlDAL.DataHelper.ToInt(drInventory["Expiration"]);
                                    _detail["ValueDate"] = MySqlDAL.DataHelper.ToStringNew(drInventory["ValueDate"]);
                                    _detail["PcsWgt"] = drInventory["PcsWgt"];
                                    _detail["TicketCode"] = ticketcode;
                                    _detail["TicTicketCode"] = tictickcode;

                                    // A batch that covers the remainder gets one row for the
                                    // remainder, and allocation stops. Amount is PcsWgt times
                                    // quantity divided by 1000; for example, PcsWgt 250 and
                                    // quantity 8 give 2.
                                    if (MySqlDAL.DataHelper.ToDecimal(drInventory["Inventory"]) >= Quantity)
                                    {
                                        _detail["Quantity"] = Quantity;
                                        _detail["Amount"] = MySqlDAL.DataHelper.ToDecimal(drInventory["PcsWgt"]) * Quantity / 1000;
                                        sqlList.Add(CDAL.CommonInsert_ReturnSql("WarehouseOutTrueTicketDetail", _detail));
                                        break;
                                    }
                                    else
                                    {
                                        // A smaller batch is taken whole and the remainder shrinks
                                        // by its inventory. Any amount left when the batches run
                                        // out is not written.
                                        _detail["Quantity"] = drInventory["Inventory"];
                                        _detail["Amount"] = MySqlDAL.DataHelper.ToDecimal(drInventory["PcsWgt"]) * MySqlDAL.DataHelper.ToDecimal(drInventory["Inventory"]) / 1000;
                                        sqlList.Add(CDAL.CommonInsert_ReturnSql("WarehouseOutTrueTicketDetail", _detail));
                                        Quantity = Quantity - MySqlDAL.DataHelper.ToDecimal(drInventory["Inventory"]);
                                    }
                                }

                                // When no batch is found, the list is empty and an empty batch is
                                // submitted.
                                CDAL.CommonTranBathSql(sqlList);
                            }


                            sqlList = new List<string>();
                            // The status mark is sent in its own batch after all of this ticket's
                            // detail batches, so it is not part of the same CommonTranBathSql call
                            // as the detail inserts.
                            sqlList.Add("update WarehouseOutTicket set Auditor5='" + EscapeSqlText(TrueName) + "',Auditor5Time='" + DateTime.Now.ToString() + "',Auditor5Result='已处理',Auditor5Note='" + ticketcode + "' where TicketID='" + dr["TicketID"]?.ToString() + "'");
                            CDAL.CommonTranBathSql(sqlList);
                        }
                    }

                    // This runs once, after every ticket, with the out-ticket code generated for
                    // the whole list.
                    DAL.UpdateTotalQty(ticketcode);
                }

            }

        }
        #endregion
        #endregion

    }
}
