/*
 * Service-layer entry points for return-to-warehouse records, material-pickup verification and
 * purchase tickets. Each public method returns a ReturnModel serialized to a JSON string. Each one
 * first checks the interface username and password with CheckInterfaceUserPassword, then calls
 * DAL, CDAL or Tools, and a catch-all turns any exception into isok "fail" with the exception
 * message. The return-to-warehouse methods read and write GoodsBackWareHouseInfo. The pickup
 * methods can narrow queries to the user's area list. The purchasing methods split or merge
 * purchase detail rows by comparing the purchased Quantity with the required XqQuantity, then call
 * DAL.Post_PurchaseTotal_update so the ticket totals follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MySqlDAL;
using RdisClass;
using System.Collections.Concurrent;
using MySqlDAL.Model;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.CommonModel;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 接口--确认回库数量
        /// </summary>
        /// <param name="username">接口用户名</param>
        /// <param name="password">接口密码</param>
        /// <param name="ID">ID</param>
        /// <param name="TrueQuantity">TrueQuantity</param>
        /// <param name="ConfirmPerson">ConfirmPerson</param>
        /// <returns></returns>

        public string Post_NeedHkConfirm_Update(string username, string password, string ID, string TrueQuantity,string ConfirmPerson)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                // The credential check runs before any database work. On a mismatch the method
                // returns at once with isok "fail" and no row is touched. The same guard opens
                // every public method below.
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // ht is the WHERE filter (only ID) and ht1 holds the columns to set. The
                // confirmation records who confirmed and the server's current time.
                Hashtable ht = new Hashtable();
                ht["ID"] = ID;
                Hashtable ht1 = new Hashtable();
                ht1["BackTrueQty"] = TrueQuantity;
                ht1["CertName"] = ConfirmPerson;
                ht1["CertTime"] = DateTime.Now;
                // Success is judged by the affected-row count, so an ID that matches no row gives
                // 0 and the "确认失败" reply rather than an exception.
                if (CDAL.CommonUpdate("GoodsBackWareHouseInfo", ht1, ht)> 0)
                {
                    json_model.isok = "ok";
                    json_model.result = "";
                }
                else
                {
                    json_model.isok = "fail";
                    json_model.msg = "确认失败";
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                // Any exception, including a database error or unconvertible input, becomes a fail
                // reply carrying the exception message. The same catch pattern ends every public
                // method in this class part.
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// 客户端--保存回库数据
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="HKJson"></param>
        /// <returns></returns>
        public string Post_HKAddOrUpdate(string username, string password,string HKJson)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // HKJson is a JSON array of return records. A parse that yields no items stops
                // here before any lookup; a null result would throw on Count and end in the catch.
                List<GoodsBackWareHouseModel> models = Tools.JsonToModel2<GoodsBackWareHouseModel>(HKJson);
                if (models.Count == 0)
                {
                    json_model.msg = "请至少添加一条回库数据";
                    json_model.isok = "fail";
                    return Tools.ModelToJson(json_model);
                }
                // Statements are only collected inside the loop and are all run by
                // CommonTranBathSqlPar at the end. The lookups inside the loop therefore see the
                // table as it was before this call.
                List<BathSqlModel> bathSqlModel_List = new List<BathSqlModel>();
                string Cus_TicketCode = "";
                // One timestamp is used for the whole batch, so every item gets the same AddTime
                // and, through dt.Date, the same CreateDate.
                DateTime dt = DateTime.Now;
                Hashtable ht = new Hashtable();
                Hashtable htWhere = new Hashtable();
                string msg = "";
                int num = 0;
                foreach (GoodsBackWareHouseModel model in models)
                {
                    // num counts items from 1. With a B prefix for updates or an A prefix for
                    // inserts it gives each batch statement its own tag, e.g. a third item that
                    // inserts becomes A3.
                    num++;
                    // ht is reused across items and cleared first, so insert-only columns set for
                    // an earlier item do not leak into the next one.
                    ht.Clear();
                    ht["BackQty"] = model.Qty;
                    ht["Note"] = model.Note;
                    ht["AddTime"] = dt;
                    ht["AddName"] = model.AddName;
                    // A positive ID means the client is editing a known row. It is updated by ID,
                    // and BackTrueQty is set to the submitted quantity along with BackQty.
                    if (model.ID > 0)
                    {
                        ht["BackTrueQty"] = model.Qty;
                        bathSqlModel_List.Add(CDAL.CommonUpdate_ReturnBathSql("GoodsBackWareHouseInfo", ht, new Hashtable() { { "ID", model.ID } }, "B" + num.ToString()));
                    }
                    else
                    {
                        // Without an ID, the item is matched to an existing row by customer,
                        // calendar day and goods code. htWhere is never cleared, but these same
                        // three keys are overwritten on every pass.
                        htWhere["CustomerCode"] = _CustomerCode;
                        htWhere["CreateDate"] = dt.Date;
                        htWhere["GoodsCode"] = model.GoodsCode;
                        // Only ID and BackQty are fetched; just the first matching row is looked
                        // at below.
                        DataTable dt_bhInfo = CDAL.CommonSingleTableList("GoodsBackWareHouseInfo", htWhere, new string[] { "ID","BackQty" });
                        if (dt_bhInfo != null&&dt_bhInfo.Rows.Count>0)
                        {
                            // A matching row whose BackQty is 0 is reused and filled in. A row
                            // with any other BackQty is left alone and only a message is added, so
                            // the same goods cannot get a second record for the same day. Example:
                            // goods already returned with BackQty 5 today are skipped.
                            if(DataHelper.ToDecimal( dt_bhInfo.Rows[0]["BackQty"])==0)//回库数量为0
                            {
                                ht["BackTrueQty"] = model.Qty;
                                bathSqlModel_List.Add(CDAL.CommonUpdate_ReturnBathSql("GoodsBackWareHouseInfo", ht, new Hashtable() { { "ID", dt_bhInfo.Rows[0]["ID"] } }, "B" + num.ToString()));
                            }
                            else
                            {
                                // Skipped items do not fail the batch. Their messages are appended
                                // to the success text.
                                msg += model.GoodsName + "货物已存在，不能进行新增";
                            }
                        }
                        else
                        {
                            // No row exists yet for today, so a new one is inserted. It takes the
                            // goods and category details from the client, sets all in and out
                            // quantities to 0, and copies BackTrueQty and the certifier from the
                            // submission itself.
                            ht["CustomerCode"] = _CustomerCode;
                            ht["CreateDate"] = dt.Date;
                            ht["GoodsCode"] = model.GoodsCode;
                            ht["GoodsName"] = model.GoodsName;
                            ht["CagegoryID"] = model.CagegoryID;
                            ht["CategoryName"] = model.CategoryName;
                            ht["ParentCagegoryID"] = model.ParentCagegoryID;
                            ht["ParentCagegoryName"] = model.ParentCagegoryName;
                            ht["DictContent"] = model.DictContent;
                            // The ticket code comes from CDAL.CommonGetSystemMaxCode with the "BK"
                            // date prefix from DataHelper.ToDateTicketString and length argument
                            // 3. It is requested for each inserted item while Cus_TicketCode is
                            // empty.
                            ht["TicketCode"] = Cus_TicketCode != "" ? Cus_TicketCode : CDAL.CommonGetSystemMaxCode("GoodsBackWareHouseInfo", "TicketCode", DataHelper.ToDateTicketString("BK"), 3);
                            ht["CustomerCode"] = _CustomerCode;
                            ht["InQty"] = 0;
                            ht["InTrueQty"] = 0;
                            ht["OutQty"] = 0;
                            ht["OutTrueQty"] = 0;
                            ht["BackTrueQty"] = model.Qty;
                            ht["CertName"] = model.AddName;
                            ht["CertTime"] = DateTime.Now;
                            bathSqlModel_List.Add(CDAL.CommonInsert_ReturnBathSql("GoodsBackWareHouseInfo", ht, "A" + num.ToString()));
                        }
                    }
                }
                // All collected statements go to one CommonTranBathSqlPar call, which returns a
                // single true or false for the batch. On success the reply text is "保存数据成功"
                // followed by any skip messages.
                if (CDAL.CommonTranBathSqlPar(bathSqlModel_List))
                    Tools.MD_OK(json_model, "", "保存数据成功" + msg);
                else
                {
                    Tools.MD_fail(json_model, "保存回库数据失败", "");
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// 领料通知部分
        /// 客户端-获取可供使用的客户端列表
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_CkCarClientList(string username, string password,string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = new DataTable();
                // All filtering by userid happens in DAL.Get_CkCarClientList. This layer only
                // wraps the table.
                dt = DAL.Get_CkCarClientList(userid);
                json_model.isok = "ok";
                // result holds the table already converted to a JSON string, which ModelToJson
                // then wraps inside the reply.
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// 领料通知部分
        /// 客户端-获取可供核实的单据列表
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_CkCarVerify_YesOrNo(string username, string password, string userid,string type)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = new DataTable();
                // Only the exact string "No" selects the unverified list. Any other value,
                // including null or "no", returns the verified list.
                if (type == "No")
                {
                    dt = DAL.Get_CkCarVerify_No(userid);
                }
                else
                {
                    dt = DAL.Get_CkCarVerify_Yes(userid);
                }
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// 领料通知优化-客户端-获取可供核实的单据列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string UNI_Get_CkCarVerify(string username, string password ,String json)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = new DataTable();
                // json carries a CkCarVerifyModel whose Userid decides the areas. If parsing
                // yields null, reading model.Userid throws and the catch replies fail.
                CkCarVerifyModel model=  Tools.JsonToModel2Single<CkCarVerifyModel>(json);
                string area = Get_Area_ByUserid(model.Userid);
                // A user with no areas gets an ok reply built from the empty new DataTable,
                // because no query runs.
                if (area != "")
                {
                    // area is already a quoted, comma-separated list built by Get_Area_ByUserid,
                    // e.g. values A and O'B arrive as 'A','O''B'.
                    dt = DAL.Uni_Get_CkCarVerify(model,area);
                }
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// Builds a comma-separated list of quoted values from the first column of the user's area
        /// rows. Each value has backslashes doubled and single quotes doubled, then is wrapped in
        /// single quotes. It returns an empty string when the lookup gives null or no rows, and
        /// UNI_Get_CkCarVerify treats that as no areas.
        /// </summary>
        private string Get_Area_ByUserid( string UserID)
        {
            DataTable dt = DAL.Get_Area_ByUserid(UserID);
            string area = "";
            if (dt != null && dt.Rows.Count > 0)
            {
                area = string.Join(",", Array.ConvertAll<string, string>(dt.AsEnumerable().Select(row => row[0].ToString()).ToArray(), d => "'" + d.Replace("\\", "\\\\").Replace("'", "''") + "'"));
            }
            return area;
        }
        /// <summary>
        /// Uses the same DAL lookup as Get_Area_ByUserid, but returns the raw values of the Area
        /// column as a list without quoting. It returns an empty list when there are no rows.
        /// </summary>
        private List<string> Get_Area_ByUserid_List(string UserID)
        {
            DataTable dt = DAL.Get_Area_ByUserid(UserID);
            List<string> li = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                // Field<string> reads by column name, so a table without an Area column throws
                // here, unlike the positional read in Get_Area_ByUserid.
                li = dt.AsEnumerable().Select(c => c.Field<string>("Area")).ToList();
            }
            return li;
        }
        /// <summary>
        ///  领料通知部分
        ///  客户端-核实的单据 提交确定数量
        /// </summary>
        /// <param name="type"></param>
        /// <param name="Userid"></param>
        /// <param name="ID"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public string Post_CkCarVerify_Update(string username, string password, string type, string Userid, string ID, string number)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // The raw strings go straight to DAL.Post_CkCarVerify_Update. A positive
                // affected-row count is the only success signal, and 0 gives "提交失败".
                if (DAL.Post_CkCarVerify_Update(type, Userid, ID, number) > 0)
                {
                    json_model.isok = "ok";
                }
                else
                {
                    json_model.isok = "fail";
                    json_model.msg = "提交失败";
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        #region 采购部分
        /// <summary>
        /// //----通过type【未处理或者已处理】获取采购单列表0 未处理 1 已处理 2 确认无货3 仓库调拨
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="type"></param>
        /// <param name="supplierName"></param>
        /// <returns></returns>
        public string Get_Purchase_List_NotConfirm(string username ,string password,string userid, string type,string supplierName)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // type and supplierName are passed through unchecked. All filtering happens in
                // DAL.Get_Purchase_List_NotConfirm.
                DataTable dt = DAL.Get_Purchase_List_NotConfirm(userid, type,supplierName);
                json_model.isok = "ok";
                json_model.result =  Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        public string GetPeiSong_ByPuchase(string username, string password, int ID)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                 // Returns the DAL rows for this purchase ID as they are, with no shaping in this
                 // layer.
                 DataTable dt =DAL.GetPeiSong_ByPuchase(ID);
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// --供应商列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Get_Supplier_List(string username, string password,string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = DAL.Get_Supplier_List(userid);
                // A py column is added before serialization so it travels with the rows in the
                // JSON. Each row gets Tools.GetSpellCode of its SupplierName, read through
                // DataHelper.ToStringNew.
                dt.Columns.Add("py",typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                   dr["py"] = Tools.GetSpellCode(DataHelper.ToStringNew(dr["SupplierName"]));
                }
                json_model.isok = "ok";
                json_model.result =Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        ///  获取地址信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_Supplier_Address(string username, string password, string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = DAL.Get_Supplier_Address();
                // The same py enrichment as Get_Supplier_List, but keyed on the GoodsAdress
                // column.
                dt.Columns.Add("py", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                    dr["py"] = Tools.GetSpellCode(DataHelper.ToStringNew(dr["GoodsAdress"]));
                }
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// 获取规格信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_Dictconent(string username, string password, string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = DAL.Get_Dictconent(userid);
                // The same py enrichment again, taken from the DictContent column.
                dt.Columns.Add("py", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                    dr["py"] = Tools.GetSpellCode(DataHelper.ToStringNew(dr["DictContent"]));
                }
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// //--通过ID获取采购单详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string Get_PurchaseDetail_ById(string username, string password, string ID)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // The reply is ok whatever rows DAL returns; this layer does no existence check.
                DataTable dt = DAL.Get_PurchaseDetail_ById(ID);
                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// -//--修改采购单详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        public string Post_PurchaseDetail_UpdateOrInsert(string username, string password, string jsondata)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // The raw submission is logged before parsing, so a malformed payload still leaves
                // a trace.
                Tools.WriteLog("采购单提交数据：" + jsondata,"");
                PurchaseListModel model = Tools.JsonToModel2Single<PurchaseListModel>(jsondata);
                Hashtable ht = new Hashtable();
                ht["ID"] = model.ID;
                // dt_Info is a snapshot of the detail row taken before any change below. The
                // change record at the end compares the submission against these old values, so
                // this read must stay first.
                DataTable dt_Info = CDAL.CommonSingleTableList("WarehouseInTicketDetail",ht);
                #region 适应以前单据没有供应商代码部分
                // Rows without a supplier code get one looked up from the supplier name and buyer
                // account. This happens before the code is used by the updates and by the address
                // propagation.
                if (DataHelper.ToStringNew(model.SupplierNo)=="")
                {
                    model.SupplierNo = DAL.GetSupplierCode(model.SupplierName, model.BuyerAcount);
                }
                #endregion

                // Two cases follow. If the purchased Quantity is at least the required XqQuantity,
                // the row is closed in place. If it is less, the bought part is inserted as a new
                // row and the original keeps the shortfall.
                if (DataHelper.ToDecimal(model.Quantity) >= DataHelper.ToDecimal(model.XqQuantity))
                {
                    #region 判断当前单据是否已处理
                    PurchaseListModel model1 = new PurchaseListModel();
                    DataTable dt = DAL.Get_PurchaseDetail_ById(model.ID);
                    // The stored Quantity is reread from the database. If the submission is below
                    // it, a remainder row model1 is prepared. Example: stored 10, XqQuantity 5,
                    // submitted 8 gives 8 ≥ 5 and 8 < 10, so model1 gets XqQuantity 2 and Quantity
                    // 0.
                    decimal Quanity = DataHelper.ToDecimal(dt.Rows[0]["Quantity"]);
                    if (DataHelper.ToDecimal(model.Quantity) < Quanity)
                    {
                        DataRow dr = dt.Rows[0];
                        #region 新增补货数量
                        model1.GoodsName = model.GoodsName;
                        model1.GoodsCode = model.GoodsCode;
                        model1.DictContent = model.DictContent;
                        model1.SpecificationID = model.SpecificationID;
                        model1.SupplierName = model.SupplierName;
                        model1.SupplierNo = model.SupplierNo;

                        model1.XqQuantity = (Quanity - DataHelper.ToDecimal(model.Quantity)).ToString();
                        model1.Quantity = "0";
                        // The remainder keeps the stored address and ticket code, so it stays on
                        // the same ticket. Goods, supplier, buyer and price come from the
                        // submission.
                        model1.GoodsAdress = DataHelper.ToStringNew(dr["GoodsAdress"]);
                        model1.TicketCode = DataHelper.ToStringNew(dr["TicketCode"]);
                        model1.BuyerAcount = model.BuyerAcount;
                        model1.BuyerName = model.BuyerName;
                        model1.Buyprice = model.Buyprice;
                        #endregion
                    }
                    // The submitted row is saved with nothing outstanding.
                    model.XqQuantity = "0";
                    if (DAL.Post_PurchaseDetail_update(model) > 0)
                    {
                        // Ticket totals are recomputed only after the detail update reports at
                        // least one row.
                        DAL.Post_PurchaseTotal_update(model.TicketCode);//更新采购单总需求开销、
                        json_model.isok = "ok";
                        // model1.Quantity is assigned only in the remainder branch above, so this
                        // inserts the remainder row built there, after the main row is saved.
                        if (DataHelper.ToStringNew(model1.Quantity) != "")
                        {
                            DAL.Post_PurchaseDetail_Insert(model1);//未完成订单生成新列表
                        }
                    }
                    else
                    {
                        json_model.isok = "fail";
                        json_model.msg = "提交失败,错误码001";
                    }
                    #endregion
                }
                else
                {
                    // Shortfall example: XqQuantity 10 and Quantity 6 give Quantity1 = 4. The
                    // submitted goods are inserted as a new row with XqQuantity 0, and the
                    // original row ID then keeps 4 outstanding.
                    decimal Quantity1 = DataHelper.ToDecimal(model.XqQuantity) - DataHelper.ToDecimal(model.Quantity);//该单据需补的货
                    model.XqQuantity = "0";
                    #region 生成有货无货两个单据
                    if (DAL.Post_PurchaseDetail_Insert(model) > 0)
                    {
                        // The original row's outstanding quantity changes only after the insert
                        // reports success, so a failed insert leaves it as it was.
                        DAL.Post_PurchaseDetail_updateXqQuantity(model.ID, Quantity1);//更新余下的数量
                        DAL.Post_PurchaseTotal_update(model.TicketCode);//更新采购单总需求开销、
                        json_model.isok = "ok";
                    }
                    else
                    {
                        json_model.isok = "fail";
                        json_model.msg = "提交失败,错误码002";
                    }
                    #endregion
                }
                #region 更新同一供应商的地址
                // When Auditor1Result is "2", the address is copied to other rows of the same
                // supplier code and buyer account. This runs whether or not the save above
                // succeeded.
                if (model.Auditor1Result == "2")
                {
                    DAL.Update_Address_SameSupplier(model.GoodsAdress, model.SupplierNo, model.BuyerAcount);
                }
                #endregion
                if (json_model.isok == "ok")
                {


                    // A change record is written only after a successful save, and only when the
                    // goods name or spec differs from the snapshot or the supplier name differs. A
                    // change of quantity, price or address alone does not write one.
                    if (!(DataHelper.ToStringNew(dt_Info.Rows[0]["GoodsName"]) == model.GoodsName && DataHelper.ToStringNew(dt_Info.Rows[0]["DictContent"])  == model.DictContent)
                         || DataHelper.ToStringNew(dt_Info.Rows[0]["SupplierName"]) != model.SupplierName)
                    {
                        // The record pairs the old values from dt_Info with the New* values from
                        // the submission under ModeType "采购换货". It is tagged with _CustomerCode,
                        // the detail ID, the ticket code and the current time.
                        Hashtable htInfo = new Hashtable();
                        htInfo["CustomerCode"] = _CustomerCode;
                        htInfo["ModeType"] = "采购换货";
                        htInfo["TicketID"] = model.ID;
                        htInfo["TicketCode"] = model.TicketCode;
                        htInfo["TicketDate"] = DateTime.Now;
                        htInfo["GoodsCode"] = dt_Info.Rows[0]["GoodsCode"];
                        htInfo["GoodsName"] = dt_Info.Rows[0]["GoodsName"];
                        htInfo["CagegoryID"] = dt_Info.Rows[0]["CagegoryID"];
                        htInfo["CategoryName"] = dt_Info.Rows[0]["CategoryName"];
                        htInfo["ParentCagegoryID"] = dt_Info.Rows[0]["ParentCagegoryID"];
                        htInfo["ParentCagegoryName"] = dt_Info.Rows[0]["ParentCagegoryName"];
                        htInfo["SpecificationID"] = dt_Info.Rows[0]["SpecificationID"];
                        htInfo["DictContent"] = dt_Info.Rows[0]["DictContent"];
                        htInfo["Unit"] = dt_Info.Rows[0]["Unit"];
                        htInfo["Quantity"] = dt_Info.Rows[0]["Quantity"];
                        htInfo["Buyprice"] = dt_Info.Rows[0]["Buyprice"];
                        htInfo["GoodsAdress"] = dt_Info.Rows[0]["GoodsAdress"];
                        htInfo["SupplierNo"] = dt_Info.Rows[0]["SupplierNo"];
                        htInfo["SupplierName"] = dt_Info.Rows[0]["SupplierName"];
                        htInfo["NewGoodsCode"] = model.GoodsCode;
                        htInfo["NewGoodsName"] = model.GoodsName;
                        htInfo["NewSpecificationID"] = model.SpecificationID;
                        htInfo["NewDictContent"] = model.DictContent;
                        htInfo["NewQuantity"] = model.Quantity;
                        htInfo["NewBuyprice"] = model.Buyprice;
                        htInfo["NewGoodsAdress"] = model.GoodsAdress;
                        htInfo["NewSupplierNo"] = model.SupplierNo;
                        htInfo["NewSupplierName"] = model.SupplierName;
                        CDAL.CommonInsert("DeleteTicketCodeDetailInf", htInfo);
                    }
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// 几个问题;
        /// 1.原始需求数量有没更新：有
        /// 2.本采购单需求开销：有更新
        /// 3.补充的量的入库单如果是0的话是否需要生成
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string Post_PurchaseDetail_DeleteById(string username, string password, string ID, string TicketCode, string Quantity)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }

                // Looks for a related row that still has outstanding XqQuantity for this ID. If
                // one is found, the deleted row's quantity is handed back to it: Quantity 3 with
                // that row's XqQuantity 4 gives it 7 outstanding.
                DataTable dt = DAL.Get_PurchaseDetail_whenXqQuantityNotEqZero(ID);
                if (dt != null && dt.Rows.Count > 0)//则往上层找要不要补货并更新上层补货的数量并删除当前单据
                {
                    string ID_1 = dt.Rows[0]["ID"].ToString();
                    decimal XqQuantity_1 = DataHelper.ToDecimal(dt.Rows[0]["XqQuantity"]);
                    decimal Quantity_1 = DataHelper.ToDecimal(Quantity) + XqQuantity_1;
                    // The related row is updated only after the delete reports success, and then
                    // the ticket total is recomputed from TicketCode.
                    if (DAL.Post_PurchaseDetail_DeleteByID(ID) > 0)
                    {
                        DAL.Post_PurchaseDetail_updateXqQuantity(ID_1, Quantity_1);//更新上层余下的数量
                        DAL.Post_PurchaseTotal_update(TicketCode);
                        json_model.isok = "ok";
                    }
                    else
                    {
                        json_model.isok = "fail";
                        json_model.msg = "删除失败，错误码001";
                    }
                }
                else//直接从下层调至本订单，重新计算本单总需求开销
                {

                    // Without such a row, DAL.Post_PurchaseDetails_UpdateBecauseDelete adjusts
                    // this row using Quantity directly, and the ticket total is recomputed only if
                    // that reports rows.
                    if (DAL.Post_PurchaseDetails_UpdateBecauseDelete(ID, Quantity) > 0)
                    {
                        DAL.Post_PurchaseTotal_update(TicketCode);
                        json_model.isok = "ok";
                    }
                    else
                    {
                        json_model.isok = "fail";
                        json_model.msg = "删除失败，错误码002";
                    }
                }
                json_model.isok = "ok";
                // The result carries the related-row lookup table dt, not the updated detail.
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// //-----待分配无供应商采购单列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Get_PurchaseList_NoSupplier(string username, string password, string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }

                // userid scopes the list inside DAL.Get_PurchaseList_NoSupplier; there is no
                // post-processing here.
                DataTable dt = DAL.Get_PurchaseList_NoSupplier(userid);

                json_model.isok = "ok";
                json_model.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        ///   //---修改单据供应商
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Post_PurchaseWorkListUpload(string username, string password, string json, string SupplierName, string SupplierCode, string GoodsAddress, string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                // json is an array of rows with an id column. Each value is converted with
                // DataHelper.ToInt and joined with commas, e.g. ids 5 and 9 give "5,9," and then
                // "5,9".
                DataTable dt = Tools.JsonToDataTable_NEW(json);
                string ids = "";
                foreach (DataRow row in dt.Rows)
                {
                    ids += DataHelper.ToInt(row["id"]).ToString() + ',';
                }
                // With no rows, ids is empty, LastIndexOf returns -1 and Substring throws, so the
                // catch replies fail with that message.
                ids = ids.Substring(0, ids.LastIndexOf(','));
                // Only an empty string triggers the supplier-code lookup by name and userid; a
                // null SupplierCode is passed on unchanged.
                if (SupplierCode == "")
                {
                    SupplierCode = DAL.GetSupplierCode(SupplierName, userid);
                }
                
                // All listed rows get the supplier, code and address in one DAL call, and any
                // positive affected count is treated as success.
                if (DAL.Post_PurchaseWorkListUpload(ids, SupplierName, SupplierCode, GoodsAddress, userid) > 0)
                {
                    json_model.isok = "ok";
                }
                else
                {
                    json_model.isok = "fail";
                    json_model.msg = "分配失败";
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        /// <summary>
        /// //--今日处理单据列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_PurchaseWorker_Speed(string username, string password,string userid)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                DataTable dt = DAL.Get_PurchaseWorker_Speed(userid);
                json_model.isok = "ok";
                json_model.result =Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        ///<summary>
        ///--采购员上传
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="price"></param>
        /// <param name="quantify"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string Post_PurchaseSingle_Upload(string username, string password, string userid, string useridname, string price, string quantify, string ID)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }

                PurchaseListModel model = new PurchaseListModel();
                //----------通过ID获取单据详情

                DataTable dt_1 = DAL.Get_PurchaseDetail_ById(ID);
                // A missing row gives error code 003 without calling the update helper.
                if (dt_1 == null || dt_1.Rows.Count == 0)
                {
                    json_model.isok = "fail";
                    json_model.msg = "提交失败,错误码003";
                }
                else
                {
                    DataRow dr = dt_1.Rows[0];
                    StringBuilder sbmsg = new StringBuilder();
                    // The private Post_PurchaseDetail_update overload does the per-row work and
                    // reports problems by appending to sbmsg. Any text left there turns the reply
                    // into fail with that text.
                    Post_PurchaseDetail_update(dr, userid, useridname, price, quantify, ID, sbmsg);
                    if (sbmsg.Length > 0)
                    {
                        json_model.isok = "fail";
                        json_model.msg = sbmsg.ToString();
                    }
                    else
                    {
                        json_model.isok = "ok";
                    }
                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }

        /// <summary>
        /// 采购批量上传
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PostPurchaseBathUploadV2(string username, string password, string userid, string useridname, string json)
        {
            ReturnModel json_model = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { json_model.msg = "接口账号密码有错"; json_model.isok = "fail"; return Tools.ModelToJson(json_model); }
                Tools.WriteLog("采购列表批量提交【"+ json + "】", "");
                // json is an array of entries, each with ID, price and quantify.
                List<PurchaseBathComfirmModel> model_List = Tools.JsonToModel2<PurchaseBathComfirmModel>(json);
                string ids = string.Join(",", model_List.Select(x => x.ID));
                // Entries are indexed by ID so each database row can find its submission. A
                // repeated ID makes ToDictionary throw, and the call replies fail before any row
                // is processed.
                Dictionary<int, PurchaseBathComfirmModel> dic_PBCModel = model_List.ToDictionary(x => x.ID, x => x);
                // All rows are fetched in one query with the comma-joined IDs. Submitted IDs that
                // match no row are simply not processed.
                DataTable dt_1 = DAL.Get_PurchaseDetail_ByIdS(ids);
                if (dt_1 == null || dt_1.Rows.Count == 0)
                {
                    json_model.isok = "fail";
                    json_model.msg = "提交失败,错误码003";
                }
                else
                {
                    StringBuilder sbmsg = new StringBuilder();
                    // Each row goes through the same helper as the single upload, sharing one
                    // sbmsg. Messages from all rows accumulate, and any one of them makes the
                    // whole reply fail.
                    foreach (DataRow dr in dt_1.Rows)
                    {
                        // Looks up by the database row's ID. A row ID missing from the submission
                        // would throw KeyNotFoundException into the catch.
                        PurchaseBathComfirmModel model = dic_PBCModel[DataHelper.ToInt(dr["ID"])];
                        // price, quantify and ID are turned back into strings to match the
                        // helper's signature used by the single upload.
                        Post_PurchaseDetail_update(dr, userid, useridname, model.price.ToString(), model.quantify.ToString(), model.ID.ToString(), sbmsg);
                    }
                 
                    if (sbmsg.Length > 0)
                    {
                        json_model.isok = "fail";
                        json_model.msg = sbmsg.ToString();
                    }
                    else
                    {
                        json_model.isok = "ok";
                    }


                }
                return Tools.ModelToJson(json_model);
            }
            catch (Exception e)
            {
                json_model.msg = e.Message;
                json_model.isok = "fail";
                return Tools.ModelToJson(json_model);
            }
        }
        #endregion
    }
}
