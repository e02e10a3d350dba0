/*
 * Serves interface calls for customer visits, map sign-in data, stock-in tickets, stock-out
 * tickets and inventory queries, and each call returns a JSON string. Every public method follows
 * the same path: check the interface username and password, call one or more DAL methods, turn the
 * resulting DataTable into model lists or JSON, and wrap that in a ReturnModel whose isok is "ok"
 * or "fail". The payload in result is itself JSON text, so a caller decodes the outer envelope and
 * then parses result a second time. Any exception is caught and its message is returned in a fail
 * envelope instead of propagating. The two insert methods write a ticket header first and its
 * detail lines after it, because the lines take their ticket codes from that header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.CommonModel;
using MySqlDAL.Model;

namespace BLL
{
    public partial class MysqlBLL
    {

        /// <summary>
        /// 拜访记录接口
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        public string Get_VisistRecord_Detail(string username, string password, string userid, string BeginDate, string EndDate)
        {
            // Returns ok with the mapped list even when the query finds no rows, unlike the form
            // lookups below, which answer fail on an empty table.
            ReturnModel re = new ReturnModel();
            try
            {
                // The credential check runs before any of this method's DAL queries, so a wrong
                // pair returns the fail envelope without the visit query being made.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                // BeginDate and EndDate are passed through as unparsed strings together with
                // userid.
                DataTable dtVisitRecord = DAL.Get_VisistRecord_Detail(userid, BeginDate, EndDate);
                List<ClientVisitBySalesPersonModel> listVist = new List<ClientVisitBySalesPersonModel>();
                ClientVisitBySalesPersonModel temp;
                // Only these four columns are copied into each model, and each one goes through
                // ToStringNew; any other columns the query returns are dropped.
                foreach (DataRow dr in dtVisitRecord.Rows)
                {
                    temp = new ClientVisitBySalesPersonModel();
                    temp.VisitTime = MySqlDAL.DataHelper.ToStringNew(dr["VisitTime"]);
                    temp.VisitNote = MySqlDAL.DataHelper.ToStringNew(dr["VisitNote"]);
                    temp.VisitType = MySqlDAL.DataHelper.ToStringNew(dr["VisitType"]);
                    temp.ClientName = MySqlDAL.DataHelper.ToStringNew(dr["ClientName"]);
                    listVist.Add(temp);
                }
                re.isok = "ok";
                // result holds the list already serialized, and the whole envelope is serialized
                // again on return, so the list arrives as a JSON string inside JSON.
                re.result = Tools.ModelToJson(listVist);
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                // Exceptions from the DAL or from mapping, such as a column missing from the
                // table, end here, and their message text goes back to the caller as msg.
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 获取地图签收数据
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="QueryJson"></param>
        /// <returns></returns>
        public string Get_MapSignSourceData(string username, string password, string QueryJson)
        {
            // Loads every client row that matches the query, filters and pages them in memory, and
            // returns one page. An empty page, including one past the end, is reported as fail
            // with a not-found message.
            ReturnModel re = new ReturnModel();
            try
            {
                // The fields set on _ below (Now, query, mapClients, clientVisitBySales) are all
                // assigned once per call, before the row loop starts.
                bn _ = new bn();
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                _.Now = DateTime.Now;
                // If this yields null, the call ends in the catch block at the latest when the
                // query's filter fields are read further down.
                _.query = Tools.JsonToModel2Single<QueryMapModel>(QueryJson);
                DataTable _dt = DAL.Get_MapSignSourceData(_.query);

                // Order and visit data are fetched once for the whole call rather than once per
                // client row, and they are held on _ alongside the query.
                _.mapClients = Tools.DataTableToListModel<MapClientOrderModel>(DAL.Get_MapSignData_Order());
                _.clientVisitBySales = Tools.DataTableToListModel<ClientVisitBySalesPersonModel>(DAL.Get_MapSignData_Visit());

                List<MapSignDataModel> _list = new List<MapSignDataModel>();
                MapSignDataModel model;
                // Plain ToString on DBNull gives an empty string, so null ID, ClientNo and similar
                // cells become empty text, while a column missing from the table throws and ends
                // in the catch.
                foreach (DataRow dr in _dt.Rows)
                {
                    model = new MapSignDataModel();
                    model.ID = dr["ID"].ToString();
                    model.ClientNo = dr["ClientNo"].ToString();
                    model.ClientName = dr["ClientName"].ToString();
                    model.ClientArea = dr["ClientArea"].ToString();
                    model.Address = dr["Address"].ToString();
                    model.TelPerson = dr["TelPerson"].ToString();
                    model.TelNo = dr["TelNo"].ToString();
                    model.LongitudeAndLatitude = dr["LongitudeAndLatitude"].ToString();
                    model.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    model.ResponsiblePersonName = DataHelper.ToStringNew(dr["ResponsiblePersonName"]);
                    // The DataRow indexer returns DBNull rather than null for an empty cell, so
                    // this also becomes an empty string, like the plain ToString calls above.
                    model.RegisterTime = dr["AddDate"]?.ToString();
                    model.PurchasingCycle = DataHelper.ToInt(dr["PurchasingCycle"]);
                    // _.sq is called on each model after all of its columns are set and before it
                    // is added to the list.
                    _.sq(model);
                    _list.Add(model);
                }
                // Both filters run in memory on the full loaded row set, and each one runs only
                // when its query field is non-empty; with both fields empty, every loaded row is
                // kept.
                if (!string.IsNullOrEmpty(_.query.ResponsiblePersonName))
                {
                    _list = _list.Where(_.sr).ToList();
                }
                if (!string.IsNullOrEmpty(_.query.OrderType))
                {
                    _list = _list.Where(_.ss).ToList();
                }

                // PageRow acts as a zero-based page index: with PageRow 2 and PageSize 20,
                // Skip(40) and Take(20) return rows 41 to 60 of the filtered list. Paging comes
                // after filtering, so page numbers count only rows that passed the filters. A
                // PageSize of 0 gives an empty list and therefore a fail response.
                _list = _list.Skip(_.query.PageRow * _.query.PageSize).Take(_.query.PageSize).ToList();

                // Fail here means no row landed on the requested page, not a database error, so a
                // caller paging forward receives it once it passes the last page.
                if (_list.Count > 0)
                {
                    re.isok = "ok";
                    re.result = Tools.ModelToJson(_list);
                }
                else
                {
                    re.isok = "fail";
                    re.msg = "未查询到相关数据";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }


        /// <summary>
        /// 入库单NewAdd.html
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_InTrueTicketDetail(string username, string password, string userid)
        {
            // Returns the DAL table as JSON for the stock-in entry form. A null or empty table is
            // answered with fail and a could-not-get-data message instead of an empty result.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                // The new DataTable is replaced at once by the DAL result, so the null check below
                // is what handles a null return.
                DataTable dt = new DataTable();
                dt = DAL.Get_InTrueTicketDetail(userid);
                if (dt != null && dt.Rows.Count > 0)
                {
                    re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.msg = "无法获取到数据";
                    re.isok = "fail";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 入库单NewAdd.html
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_Goods_DictContent(string username, string password, string userid)
        {
            // Follows the same shape as Get_InTrueTicketDetail but reads the goods dictionary
            // content for the user, and empty results also come back as fail.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_Goods_DictContent(userid);
                if (dt != null && dt.Rows.Count > 0)
                {
                    re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.msg = "无法获取到数据";
                    re.isok = "fail";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 新增入库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="totaljson"></param>
        /// <param name="detailjson"></param>
        /// <returns></returns>
        public string Post_WarehouseInTrueTicket_Insert(string username, string password, string userid, string totaljson, string detailjson)
        {
            // Creates a stock-in ticket. The header comes from totaljson and the lines from
            // detailjson, and ticket codes, totals, user name and lot data are filled in by the
            // server before the header is written.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                // Both JSON arguments are parsed before any DAL call, so if either parse throws,
                // nothing has been written.
                var totalModel = Tools.JsonToModel2Single<WarehouseInTrueTicketModel>(totaljson);
                var detailModels = Tools.JsonToModel2<WarehouseInTrueTicketDetailModel>(detailjson);
                // The customer code comes from this instance rather than from the request, so any
                // CustomerCode sent in totaljson is overwritten.
                var customerCode = _CustomerCode;
                totalModel.CustomerCode = customerCode;
                // Both ticket codes are keyed on the header's AddDate formatted as yyyyMMdd, so
                // numbering follows the ticket's own date and not the moment it is recorded.
                // TicTicketCode also takes the customer code.
                totalModel.TicketCode = DAL.Get_WarehouseInTrueTicket_TicketCode(DataHelper.ToDateTime(totalModel.AddDate).ToString("yyyyMMdd"));
                totalModel.TicTicketCode = DAL.Create_WarehouseInTrueTicket_TicketCode_CustomerCode(customerCode, DataHelper.ToDateTime(totalModel.AddDate).ToString("yyyyMMdd"));
                totalModel.TrueName = DAL.Get_SysUser_TrueName(userid);
                totalModel.RecordTime = DateTime.Now.ToString();
                // Totals are summed from the lines the client sent: quantities 5 and 3 with
                // amounts 2 and 1 give TotalQty "8" and TotalAmount "3". An empty detail list
                // gives totals of 0 and a header with no lines.
                totalModel.TotalQty = detailModels.Sum(x => x.Quantity).ToString();
                totalModel.TotalAmount = detailModels.Sum(x => x.Amount).ToString();
                // Lines are written only after the header insert reports at least one affected
                // row. The result of each line insert is not checked, so ok is returned once the
                // header is in.
                if (DAL.Post_WarehouseInTrueTicket_Insert(totalModel) > 0)
                {
                    foreach (var detail in detailModels)
                    {
                        // The lot number is the server's current date (not AddDate) as yyyyMMdd
                        // followed by the line's 1-based position padded to five digits, so the
                        // third line gets the date plus 00003.
                        string lotNumber = DateTime.Now.ToString("yyyyMMdd");
                        lotNumber += (detailModels.IndexOf(detail) + 1).ToString("00000");
                        detail.LotNumber = lotNumber;
                        // ValueDate is ProductionDate plus Expiration days: Expiration 30 gives
                        // the day 30 days after production, stored with DateTime's default
                        // ToString format for the current culture.
                        detail.ValueDate = DataHelper.ToDateTime(detail.ProductionDate).AddDays(DataHelper.ToInt(detail.Expiration)).ToString();
                        // Each line copies both codes from the header generated above, which is
                        // why the header has to be built and inserted before the lines.
                        detail.TicketCode = totalModel.TicketCode;
                        detail.TicTicketCode = totalModel.TicTicketCode;
                        DAL.Post_WarehouseInTrueTicketDetail_Insert(detail);
                    }
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.isok = "fail";
                    re.msg = "总单插入失败";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }


        /// <summary>
        /// 入库单管理
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="useid"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="TCpx"></param>
        /// <returns></returns>
        public string Get_WarehouseInTrueTicket_List(string username, string password, string useid, string beginDate, string endDate, string TCpx)
        {
            // Unlike the form lookups, an empty table is not turned into fail: the DAL table is
            // serialized as it is, and the date range and TCpx are passed through unchanged.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseInTrueTicket_List(useid, beginDate, endDate, TCpx);
                re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 查看入库详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_WarehouseInTrueTicket_ByTicketCode(string username, string password, string ticketcode)
        {
            // Returns the header row for one ticket code as table JSON. A code that matches
            // nothing still gives isok "ok".
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseInTrueTicket_ByTicketCode(ticketcode);
                re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 获取入库详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_WarehouseInTrueTicketDetail_ByTicketCode(string username, string password, string ticketcode)
        {
            // Maps the detail rows to models instead of serializing the table, which fixes which
            // fields are returned and how the dates and numbers look.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseInTrueTicketDetail_ByTicketCode(ticketcode);
                List<WarehouseInTrueTicketDetailModel> list = new List<WarehouseInTrueTicketDetailModel>();
                WarehouseInTrueTicketDetailModel model;
                foreach (DataRow dr in dt.Rows)
                {
                    model = new WarehouseInTrueTicketDetailModel();
                    model.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                    model.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                    model.RoomNO = MySqlDAL.DataHelper.ToStringNew(dr["RoomNO"]);
                    model.Quantity = MySqlDAL.DataHelper.ToInt(dr["Quantity"]);
                    model.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                    // ToShortDateString drops the time and formats the date by the current
                    // culture, so this text depends on the server's culture settings.
                    model.ProductionDate = DataHelper.ToDateTime(dr["ProductionDate"]).ToShortDateString();
                    model.Expiration = DataHelper.ToInt(dr["Expiration"]);
                    model.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                    list.Add(model);
                }
                re.result = Tools.ModelToJson(list);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 作废入库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public string Post_WarehouseInTrueTicket_UpdateState(string username, string password, string ticketcode, string state)
        {
            // Reports ok only when the DAL update affects at least one row, so a ticket code that
            // matches nothing yields the void-failed message. The state value is passed through
            // exactly as given.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                if (DAL.Post_WarehouseInTrueTicket_UpdateState(ticketcode, state) > 0)
                {
                    re.result = "";
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.result = "";
                    re.isok = "fail";
                    re.msg = "作废失败";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 新增出库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="useid"></param>
        /// <returns></returns>
        public string Get_OutTrueTicketDetail(string username, string password, string useid)
        {
            // Feeds the stock-out form by mapping each row to name, code, dictionary content and
            // Inventory. It answers fail when the table is null or empty.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_OutTrueTicketDetail(useid);
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<WarehouseOutTrueTicketDetailModel> list = new List<WarehouseOutTrueTicketDetailModel>();
                    WarehouseOutTrueTicketDetailModel model;
                    foreach (DataRow dr in dt.Rows)
                    {
                        model = new WarehouseOutTrueTicketDetailModel();
                        model.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                        model.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                        model.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                        model.Inventory = DataHelper.ToInt(dr["Inventory"]);
                        list.Add(model);
                    }
                    re.result = Tools.ModelToJson(list);
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.msg = "无法获取到数据";
                    re.isok = "fail";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 新增出库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Post_WarehouseOutTrueTicket_Insert(string username, string password, string userid, string totaljson, string detailjson)
        {
            // Creates a stock-out ticket and splits each requested line across inventory rows,
            // writing one detail line for each inventory row it draws from.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                var totalModel = Tools.JsonToModel2Single<WarehouseOutTrueTicketModel>(totaljson);
                var detailModels = Tools.JsonToModel2<WarehouseOutTrueTicketDetailModel>(detailjson);
                var customerCode = _CustomerCode;
                // New stock-out tickets start as not yet confirmed, and
                // Post_WareHouseOutTrueTicket_UpdateState is the call that later passes a new
                // Auditor1Result for the ticket.
                totalModel.Auditor1Result = "未确认";
                totalModel.CustomerCode = customerCode;
                totalModel.TicketCode = DAL.Get_WarehouseOutTrueTicket_TicketCode(DataHelper.ToDateTime(totalModel.AddDate).ToString("yyyyMMdd"));
                totalModel.TicTicketCode = DAL.Create_WarehouseOutTrueTicket_TicketCode_CustomerCode(customerCode, DataHelper.ToDateTime(totalModel.AddDate).ToString("yyyyMMdd"));
                totalModel.TrueName = DAL.Get_SysUser_TrueName(userid);
                totalModel.RecordTime = DateTime.Now.ToString();
                // These totals come from the client's lines before allocation, and the allocation
                // below can change quantities and amounts. UpdateTotalAmount is called on the
                // ticket once all lines are written.
                totalModel.TotalQty = detailModels.Sum(x => x.Quantity).ToString();
                totalModel.TotalAmount = detailModels.Sum(x => x.Amount).ToString();
                if (DAL.Post_WarehouseOutTrueTicket_Insert(totalModel) > 0)
                {
                    var nowdate = DateTime.Now.ToString("yyyyMMdd");
                    foreach (var detail in detailModels)
                    {
                        // qty is the amount still to allocate for this line, and it shrinks as
                        // inventory rows are used up.
                        int qty = detail.Quantity;
                        DataTable dtInventory = new DataTable();
                        // Inventory rows are matched on this customer, goods name and dictionary
                        // content, and they are drawn from in the order the DAL returns them.
                        dtInventory = DAL.Get_InventoryView(customerCode, detail.GoodsName, detail.DictContent);
                        // A row holding enough takes everything that is left and ends the loop,
                        // while a smaller row is used up entirely and the rest carries on to the
                        // next row. For example, 10 requested against rows of 4, 3 and 8 writes
                        // lines of 4, 3 and 3. Against rows of 4 and 3 only, lines of 4 and 3 are
                        // written and the remaining 3 are dropped without an error. With no rows,
                        // nothing is written for this line.
                        foreach (DataRow dr in dtInventory.Rows)
                        {
                            // Because the test is >=, a row holding exactly the remaining amount
                            // closes the line. A requested quantity of 0 writes one zero line from
                            // the first row when that row's inventory is at least 0.
                            if (DataHelper.ToInt(dr["Inventory"]) >= qty)
                            {
                                // The same detail object is overwritten and inserted again for
                                // each row it draws from, so each insert has to take the values as
                                // they are at call time. Fields not set here, such as Note, keep
                                // the client's values on every split line.
                                detail.InDetailID = DataHelper.ToStringNew(dr["ID"]);
                                detail.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                                detail.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                                detail.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                                detail.SpecificationID = DataHelper.ToStringNew(dr["SpecificationID"]);
                                detail.RoomNO = DataHelper.ToStringNew(dr["RoomNO"]);
                                detail.LotNumber = DataHelper.ToStringNew(dr["LotNumber"]);
                                detail.LotNumberNo = DataHelper.ToStringNew(dr["LotNumberNo"]);
                                detail.ProductionDate = DataHelper.ToStringNew(dr["ProductionDate"]);
                                detail.Expiration = DataHelper.ToInt(dr["Expiration"]);
                                detail.ValueDate = DataHelper.ToStringNew(dr["ValueDate"]);
                                detail.PcsWgt = DataHelper.ToFloat(dr["PcsWgt"]);
                                detail.Quantity = qty;
                                // Amount is PcsWgt times quantity over 1000, so a PcsWgt of 250
                                // and 4 pieces give 1.
                                detail.Amount = detail.PcsWgt * detail.Quantity / 1000;
                                detail.TicketCode = totalModel.TicketCode;
                                detail.TicTicketCode = totalModel.TicTicketCode;
                                DAL.Post_WarehouseOutTrueTicketDetail_Insert(detail);
                                break;
                            }
                            else
                            {
                                // This row cannot cover what is left, so its whole Inventory
                                // becomes this line's quantity and is subtracted from qty. A row
                                // with Inventory 0 writes a zero-quantity line and leaves qty
                                // unchanged.
                                detail.InDetailID = DataHelper.ToStringNew(dr["ID"]);
                                detail.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                                detail.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                                detail.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                                detail.SpecificationID = DataHelper.ToStringNew(dr["SpecificationID"]);
                                detail.RoomNO = DataHelper.ToStringNew(dr["RoomNO"]);
                                detail.LotNumber = DataHelper.ToStringNew(dr["LotNumber"]);
                                detail.LotNumberNo = DataHelper.ToStringNew(dr["LotNumberNo"]);
                                detail.ProductionDate = DataHelper.ToStringNew(dr["ProductionDate"]);
                                detail.Expiration = DataHelper.ToInt(dr["Expiration"]);
                                detail.ValueDate = DataHelper.ToStringNew(dr["ValueDate"]);
                                detail.PcsWgt = DataHelper.ToFloat(dr["PcsWgt"]);
                                detail.Quantity = DataHelper.ToInt(dr["Inventory"]);
                                detail.Amount = detail.PcsWgt * detail.Quantity / 1000;
                                detail.TicketCode = totalModel.TicketCode;
                                detail.TicTicketCode = totalModel.TicTicketCode;
                                DAL.Post_WarehouseOutTrueTicketDetail_Insert(detail);
                                // This subtracts the row's inventory that was just assigned to
                                // Quantity, so 10 remaining minus a row of 4 leaves 6 for the next
                                // row.
                                qty -= detail.Quantity;
                            }
                        }
                    }
                    // Runs once per ticket, after every line, split lines included, has been
                    // inserted.
                    DAL.UpdateTotalAmount(totalModel.TicketCode);
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.isok = "fail";
                    re.msg = "总单插入失败";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }


        /// <summary>
        /// 出库管理
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="useid"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="TCpx"></param>
        /// <returns></returns>
        public string Get_WarehouseOutTrueTicket_List(string username, string password, string useid, string beginDate, string endDate, string TCpx)
        {
            // Follows the same pattern as the stock-in list: the filters are passed through and
            // the table is serialized even when it is empty.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseOutTrueTicket_List(useid, beginDate, endDate, TCpx);
                re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 查看出库详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_WarehouseOutTrueTicket_ByTicketCode(string username, string password, string ticketcode)
        {
            // Returns the stock-out header for one ticket code as table JSON, and isok is "ok"
            // even when no row matches.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseOutTrueTicket_ByTicketCode(ticketcode);
                re.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 获取出库详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_WarehouseOutTrueTicketDetail_ByTicketCode(string username, string password, string ticketcode)
        {
            // Uses the same mapping as the stock-in detail lookup and adds RK_TicketCode for each
            // line.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_WarehouseOutTrueTicketDetail_ByTicketCode(ticketcode);
                List<WarehouseOutTrueTicketDetailModel> list = new List<WarehouseOutTrueTicketDetailModel>();
                WarehouseOutTrueTicketDetailModel model;
                foreach (DataRow dr in dt.Rows)
                {
                    model = new WarehouseOutTrueTicketDetailModel();
                    model.GoodsName = MySqlDAL.DataHelper.ToStringNew(dr["GoodsName"]);
                    model.GoodsCode = MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.CategoryName = MySqlDAL.DataHelper.ToStringNew(dr["CategoryName"]);
                    model.RoomNO = MySqlDAL.DataHelper.ToStringNew(dr["RoomNO"]);
                    model.Quantity = MySqlDAL.DataHelper.ToInt(dr["Quantity"]);
                    model.DictContent = MySqlDAL.DataHelper.ToStringNew(dr["DictContent"]);
                    model.ProductionDate = DataHelper.ToDateTime(dr["ProductionDate"]).ToShortDateString();
                    model.Expiration = DataHelper.ToInt(dr["Expiration"]);
                    model.Note = MySqlDAL.DataHelper.ToStringNew(dr["Note"]);
                    model.RK_TicketCode = MySqlDAL.DataHelper.ToStringNew(dr["RK_TicketCode"]);
                    list.Add(model);
                }
                re.result = Tools.ModelToJson(list);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }

        /// <summary>
        /// 确认出库单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <param name="userid"></param>
        /// <param name="Auditor1Result"></param>
        /// <returns></returns>
        public string Post_WareHouseOutTrueTicket_UpdateState(string username, string password, string ticketcode, string userid, string Auditor1Result)
        {
            // Passes the confirming user and the audit result to the DAL. The call is ok only when
            // at least one row is updated; otherwise it returns the confirm-failed message.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                if (DAL.Post_WareHouseOutTrueTicket_UpdateState(ticketcode, userid, Auditor1Result) > 0)
                {
                    re.result = "";
                    re.isok = "ok";
                    re.msg = "";
                }
                else
                {
                    re.result = "";
                    re.isok = "fail";
                    re.msg = "确认失败";
                }
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }



        /// <summary>
        /// 接口查询库存
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public string Get_InventoryView_Query_xcx(string username, string password, string json)
        {
            // Query filters come from the json body, and DataTableToListModel maps the table into
            // InventoryViewModel items, which are then serialized. An empty result is still
            // reported as ok.
            ReturnModel re = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    re.msg = "接口账号密码有错";
                    re.isok = "fail";
                    return Tools.ModelToJson(re);
                }
                InventoryViewQuery query = Tools.JsonToModel2Single<InventoryViewQuery>(json);
                var table = DAL.Get_InventoryView_Query(query);
                var list = Tools.DataTableToListModel<InventoryViewModel>(table);
                re.result = Tools.ModelToJson(list);
                re.isok = "ok";
                re.msg = "";
                return Tools.ModelToJson(re);
            }
            catch (Exception ex)
            {
                re.msg = ex.Message;
                re.isok = "fail";
                return Tools.ModelToJson(re);
            }
        }


    }
}
