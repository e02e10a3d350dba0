/*
 * Implements the client-facing interface methods of CustomerBLL: home-page templates and their
 * read marks, featured goods lists, goods details, pickup tickets and their lines, login logging,
 * the purchase cart, new-goods applications, and order checks. Each public method checks the
 * interface account with CheckInterfaceUserPassword before calling any data method, then reads or
 * writes through DAL or CDAL. Row-returning methods turn DataTable rows into models, serialize the
 * list to JSON, and place that string in ReturnModel.result. ReturnModel is serialized again as
 * the response, so the result is a JSON string inside the outer JSON. Every method catches any
 * exception and returns it as a "fail" response carrying the exception message instead of
 * throwing. Several methods read the instance field _CustomerCode, so it must be set on the
 * instance before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlDAL;
using MySqlDAL.CommonModel;
using MySqlDAL.CustomerModel;


namespace BLL
{
    public partial class CustomerBLL
    {

        #region 客户端接口
        /// <summary>
        /// 首页的模板
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_HomeNotice(string username, string password, string userid)
        {
            // The response model is created before the try block so that the catch handler can
            // fill the same object and still return a well-formed fail response.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                // Bad interface credentials end the call here with isok "fail" and a fixed
                // message, before any database access.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // _CustomerCode is instance state shared by the class, and it scopes the template
                // query to one customer together with the user id.
                string CustomerCode = this._CustomerCode;
                DataTable dt = DAL.Get_HomeNotice(CustomerCode, userid);
                // A null or empty table is reported as "fail" with no msg and no result, so the
                // client cannot tell "no templates" from a failed query by msg alone.
                if (dt == null || dt.Rows.Count == 0)
                {
                    returnmodel.isok = "fail";
                }
                else
                {
                    List<PhomeMainEditHtmlModel> resultmodel = new List<PhomeMainEditHtmlModel>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Rows can repeat an ID, and only the first row for each ID becomes a
                        // model, keeping the order the DAL returned. For example, rows with IDs 3,
                        // 3, 5 give two models, 3 and 5, and model 3 takes its fields from the
                        // first of its two rows. The check scans the list for every row.
                        if (resultmodel.Where(x => x.ID == DataHelper.ToInt(dr["ID"])).Count() == 0)
                        {
                            PhomeMainEditHtmlModel model = new PhomeMainEditHtmlModel();
                            model.ID = DataHelper.ToInt(dr["ID"]);
                            model.Type = dr["Type"].ToString();
                            model.htmlName = dr["htmlName"].ToString();
                            model.EditHtml = dr["EditHtml"].ToString();
                            model.Sort = DataHelper.ToInt(dr["Sort"]);
                            resultmodel.Add(model);
                        }
                    }
                    returnmodel.isok = "ok";
                    // The list is serialized on its own and stored as a string, so the outer
                    // ModelToJson call embeds it as escaped JSON text and does not nest it as an
                    // array.
                    returnmodel.result = Tools.ModelToJson(resultmodel);
                }
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }

        /// <summary>
        /// 首页模板已经看过
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="MainEditID"></param>
        /// <returns></returns>
        public string PhomeMainEditHtmlReadlyTable_insert(string username, string password, string userid, string MainEditID)
        {
            // Marks a home template as seen by a user. A repeat call for the same user and
            // template changes nothing and still answers ok.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                string CustomerCode = this._CustomerCode;
                // The existence check on customer code, user id and template id comes before the
                // insert, so a template already marked as read is not inserted a second time.
                if (!DAL.PhomeMainEditHtmlReadlyTable_IsExist(CustomerCode, userid, MainEditID))
                {
                    DAL.PhomeMainEditHtmlReadlyTable_insert(CustomerCode, userid, MainEditID);
                }


                // "ok" is returned whether or not a row was inserted, because an existing read
                // mark counts as success.
                returnmodel.isok = "ok";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>
        ///  客户端获取货盘商品
        /// </summary>
        /// <returns></returns>
        public string Get_Phome_List_Batch(string username, string password, string userid)
        {
            // Builds one flat goods list from all featured batches of the user.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                DataTable dt = new DataTable();
                // The table created on the line above is replaced at once. A null result here
                // would throw on dt.Rows and be returned by the catch block as "fail".
                dt = DAL.Get_Phome_List_Batch(userid);
                
                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();

                // Each batch row carries an ActivityTheme and a GoodsNum. For each one, a separate
                // DAL query fetches that theme's goods, with GoodsNum passed as the Number
                // argument that the public Get_PhoneHome_List also takes, so the number of queries
                // grows with the number of batches.
                foreach (DataRow dr in dt.Rows)
                {
                    DataTable dtdetail = new DataTable();
                    dtdetail = DAL.Get_PhoneHome_List(userid, dr["ActivityTheme"].ToString(), DataHelper.ToInt(dr["GoodsNum"]));
                    if (dtdetail.Rows.Count > 0)
                    {
                        foreach (DataRow dr1 in dtdetail.Rows)
                        {
                            GoodsDetailsModel model = new GoodsDetailsModel();
                            // SupplierName and SupplierNo here carry the batch's ActivityTheme and
                            // Colour, not supplier data, so each goods entry records which batch
                            // it came from.
                            model.SupplierName = dr["ActivityTheme"].ToString();
                            model.SupplierNo = DataHelper.ToStringNew(dr["Colour"]);
                            // SignID joins GoodsCode, DictCode and the price formatted with
                            // "0.##", which drops trailing zeros and rounds to two places: 12.50
                            // gives "12.5", 12.00 gives "12", 3.456 gives "3.46". The same goods
                            // at two prices gets two different SignIDs. The format follows the
                            // current culture's decimal separator.
                            model.SignID = DataHelper.ToStringNew(dr1["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr1["DictCode"]) + "_" + DataHelper.ToDecimal(dr1["SaleNewPrice"]).ToString("0.##");
                            model.GoodsCode = DataHelper.ToStringNew(dr1["GoodsCode"]);
                            model.GoodsName = DataHelper.ToStringNew(dr1["GoodsName"]);
                            model.DictCode = DataHelper.ToStringNew(dr1["DictCode"]);
                            model.SalePrice = DataHelper.ToDecimal(dr1["SaleNewPrice"]);
                            // Goods lists always start with a quantity of 0. Only the cart method
                            // reads a stored quantity.
                            model.BuyNumber = 0;
                            // A ProportionValue of 0 is sent as 1, so the client never gets a zero
                            // ratio. A row holding 6 stays 6, and a row holding 0 becomes 1.
                            model.ProportionValue = DataHelper.ToInt(dr1["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr1["ProportionValue"]);
                            model.PictureUrl = DataHelper.ToStringNew(dr1["PictureUrl"]);
                            model.CagegoryID = DataHelper.ToStringNew(dr1["CagegoryID"]);
                            model.CategoryName = DataHelper.ToStringNew(dr1["CategoryName"]);
                            model.DictContent = DataHelper.ToStringNew(dr1["DictContent"]);
                            model.Note = DataHelper.ToStringNew(dr1["Note"]);
                            // A non-empty RankPrice is wrapped in parentheses for display, so "5"
                            // becomes "(5)", while an empty value stays empty.
                            model.RankPrice = DataHelper.ToStringNew(dr1["RankPrice"]) == "" ? "" : ("(" + DataHelper.ToStringNew(dr1["RankPrice"]) + ")");
                            list.Add(model);
                        }
                    }
                }
                returnmodel.result = Tools.ModelToJson(list);
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>
        /// 客户端获取货盘商品
        /// </summary>
        /// <returns></returns>
        public string Get_PhoneHome_List(string username, string password, string userid, string ActivityTheme, int Number)
        {
            // Returns the goods of one activity theme, using the same row mapping as the inner
            // loop of Get_Phome_List_Batch but without the batch's theme and colour fields.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // No null check is made on the returned table. A null table would throw on dt.Rows
                // and come back through the catch block as "fail".
                DataTable dt = DAL.Get_PhoneHome_List(userid, ActivityTheme, Number);
                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    GoodsDetailsModel model = new GoodsDetailsModel();
                    // Builds the same GoodsCode_DictCode_price key as the batch method, so SignIDs
                    // match between the two lists for the same goods and price.
                    model.SignID = DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                    model.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    model.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    model.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    model.BuyNumber = 0;
                    model.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    model.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    model.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    model.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    model.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                    model.Note = DataHelper.ToStringNew(dr["Note"]);
                    model.RankPrice = DataHelper.ToStringNew(dr["RankPrice"]) == "" ? "" : ("(" + DataHelper.ToStringNew(dr["RankPrice"]) + ")");
                    list.Add(model);
                }
                returnmodel.result = Tools.ModelToJson(list);
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>
        /// 客户端获取商品信息详情
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public string Get_GoodsDetail_list_Page(string username, string password, string userid, string GoodsCode)
        {
            // Returns every row of one goods code for a user, each with the user's collection
            // state and a sales count added.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                DataTable dt = new DataTable();
                // The table created on the line above is replaced at once by the query result for
                // this user and goods code.
                dt = DAL.Get_Goods_list_Page(userid, GoodsCode);

                // The whole sales-volume table is loaded once and passed to GetGoodsSalesVolume
                // for every row, so there is no extra query per row.
                DataTable dtResult = DAL.GetGoodsSalesVolume();

                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                // The collection state depends only on the user and the goods code. It is computed
                // once and copied to each returned row as "已收藏" or "未收藏".
                string isOk = DAL.GoodsIsExistInCommGoods(userid, GoodsCode) ? "已收藏" : "未收藏";
                foreach (DataRow dr in dt.Rows)
                {
                    GoodsDetailsModel model = new GoodsDetailsModel();
                    model.SignID = DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                    model.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    model.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    model.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    model.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    model.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                    model.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    model.BuyNumber = 0;
                    // An empty KeyWord or Rank is sent as "0", so the client always gets a value
                    // in keyWord and sortName.
                    model.keyWord = DataHelper.ToStringNew(dr["KeyWord"]) == "" ? "0" : DataHelper.ToStringNew(dr["KeyWord"]);
                    model.sortName = DataHelper.ToStringNew(dr["Rank"]) == "" ? "0" : DataHelper.ToStringNew(dr["Rank"]);
                    model.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    model.CollectState = isOk;
                    model.Note = DataHelper.ToStringNew(dr["Note"]);
                    model.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    // The sales count is looked up by GoodsCode and DictContent in the preloaded
                    // table, so rows of one goods code with different DictContent can show
                    // different counts.
                    model.SaleNumber = GetGoodsSalesVolume(model.GoodsCode, model.DictContent, dtResult);
                    list.Add(model);
                }
                returnmodel.result = Tools.ModelToJson(list);
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>提货单 获取当天</summary>
        public string Get_WarehouseOutTicket_List_Today(string username, string password, string Userid, string beginDate, string endDate)
        {
            // Returns the pickup tickets of the merchant that the user belongs to, between
            // beginDate and endDate.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // The user record supplies MajorSub and ClientNo. A missing user gives "fail" with
                // a message, and the response is still returned at the end of the try block.
                DataTable dtUser = DAL.Get_SysUser_info(Userid);
                if (dtUser == null || dtUser.Rows.Count == 0)
                {
                    returnmodel.msg = "账号未查询到商家信息";
                    returnmodel.isok = "fail";
                }
                else
                {
                    // MajorSub "主" marks a main account. Both branches run the same query on the
                    // user's ClientNo, so main and sub accounts currently see the same tickets.
                    if (DataHelper.ToStringNew(dtUser.Rows[0]["MajorSub"]) == "主")//主账号
                    {
                        DataTable dt = DAL.Get_WarehouseOutTicket_List_Today(DataHelper.ToStringNew(dtUser.Rows[0]["ClientNo"]), beginDate, endDate);
                        // The table is serialized directly with DataTableToJsonWithJsonNet_new, so
                        // column names come from the query and are not mapped into a model.
                        returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                        returnmodel.isok = "ok";
                        returnmodel.msg = "";
                    }
                    else//子账号
                    {
                        DataTable dt = DAL.Get_WarehouseOutTicket_List_Today(DataHelper.ToStringNew(dtUser.Rows[0]["ClientNo"]), beginDate, endDate);
                        returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                        returnmodel.isok = "ok";
                        returnmodel.msg = "";
                    }
                }
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }
        /// <summary>提货单商品 获取当天</summary>
        public string Get_WarehouseOutTicketDetail_List_Today(string username, string password, string TicketCode)
        {
            // Returns the goods lines of one pickup ticket.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // The lines are chosen by TicketCode alone, with no user or customer filter
                // applied at this level.
                DataTable DT = DAL.Get_WarehouseOutTicketDetail_List_Today(TicketCode);
                returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(DT);
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }
        /// <summary>
        /// 记录登录操作
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid">操作员ID</param>
        /// <param name="Content">操作内容</param>
        /// <param name="type">操作类型</param>
        /// <returns></returns>
        public string Post_User_Login(string username, string password, string userid, string Content, string type)
        {
            // Writes one system-log entry for a user action such as a login.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                string CustomerCode = this._CustomerCode;
                // The log row is tied to _CustomerCode and the user id. The second, sixth and
                // seventh arguments are passed as empty strings.
                DAL.Post_SysLog_insert(CustomerCode, "", userid, Content, type, "", "");
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }
        /// <summary>采购单增删改</summary>
        public string Post_ClientPurchaseCarTable_insertOrUpdate(string username, string password, string useid, string jsonData)
        {
            // Adds, updates or removes one cart line, depending on whether it exists and on the
            // quantity sent.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // The whole cart line arrives as one JSON object. Only GoodsCode, DictCode and
                // BuyNumber drive the branch, and the update and insert receive the full model.
                GoodsDetailsModel model = Tools.JsonToModel2Single<GoodsDetailsModel>(jsonData);
                int Result = 0;
                // The existence check uses the user and GoodsCode only. An existing line with
                // quantity 0 is deleted by user, GoodsCode and DictCode under _CustomerCode, and
                // any other quantity updates it. A line that does not exist yet is always
                // inserted, even when its quantity is 0.
                if (DAL.Get_ClientPurchaseCarTable_SingleIsExist(useid, model.GoodsCode))//已存在商品
                {
                    if (DataHelper.ToInt(model.BuyNumber) == 0)//删除该商品
                    {
                        string CustomerCode = this._CustomerCode;
                        Result = DAL.Post_ClientPurchaseCarTable_delete(CustomerCode, useid, model.GoodsCode, model.DictCode);
                    }
                    else
                    {
                        Result = DAL.Post_ClientPurchaseCarTable_Update(useid, model);
                    }
                }
                else//新增该商品
                {
                    Result = DAL.Post_ClientPurchaseCarTable_insert(useid, model);
                }
                // Result is the count returned by the chosen DAL call. Any positive count answers
                // "购物车操作成功", while 0 answers "添加购物车失败", even when the attempted action was an
                // update or delete.
                if (Result > 0)
                    Tools.MD_OK(returnmodel, "", "购物车操作成功");
                else
                    Tools.MD_fail(returnmodel, "添加购物车失败", "");

                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }
        /// <summary>获取商铺内的购物车内商品 </summary>
        public string Get_ClientPurchaseCarTable_SingleCustomerInfo(string username, string password, string useid)
        {

            // Returns the user's cart lines with their stored quantities.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                DataTable DT = new DataTable();
                DT = DAL.Get_ClientPurchaseCarTable_SingleCustomerInfo(useid);
                // An empty cart is returned as "fail" with "没有数据", not as "ok" with an empty list,
                // so clients must treat this fail as an empty cart.
                if (DT == null || DT.Rows.Count == 0)
                {
                    returnmodel.msg = "没有数据";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }

                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                foreach (DataRow dr in DT.Rows)
                {
                    GoodsDetailsModel model = new GoodsDetailsModel();
                    // The cart uses the same SignID format as the goods lists, so a cart line can
                    // be matched to a listed goods entry with the same code, DictCode and price.
                    model.SignID = DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                    model.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    model.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    model.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    model.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    model.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                    model.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    // BuyNumber comes from the stored cart row here, where the list methods always
                    // send 0.
                    model.BuyNumber = DataHelper.ToInt(dr["BuyNumber"]);
                    model.keyWord = DataHelper.ToStringNew(dr["KeyWord"]) == "" ? "0" : DataHelper.ToStringNew(dr["KeyWord"]);
                    model.sortName = DataHelper.ToStringNew(dr["Rank"]) == "" ? "0" : DataHelper.ToStringNew(dr["Rank"]);
                    // A zero ratio becomes 1, the same as in the list methods, so cart and list
                    // entries agree.
                    model.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    model.Note = DataHelper.ToStringNew(dr["Note"]);
                    model.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    list.Add(model);
                }
                returnmodel.result = Tools.ModelToJson(list);
                returnmodel.isok = "ok";
                returnmodel.msg = "";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>
        /// 新增商品申请
        /// </summary>
        public string ClientNewGoodsApply_Upload(string username, string password, string jsonData)
        {
            // Saves one client request for goods that are not yet stocked.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // CustomerCode in this record comes from the JSON payload, not from _CustomerCode,
                // so the caller decides which customer the application belongs to.
                ClientNewGoodsApplyModel model = Tools.JsonToModel2Single<ClientNewGoodsApplyModel>(jsonData);
                // The Hashtable keys are used as column names of ClientNewGoodsApply by
                // CommonInsert, so renaming a key changes the column it writes to.
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = model.CustomerCode;
                ht["ClientNo"] = model.ClientNo;
                ht["ClientName"] = model.ClientName;
                ht["UserID"] = model.UserID;
                ht["UserName"] = model.UserName;
                ht["GoodsName"] = model.GoodsName;
                ht["ReqNumber"] = model.ReqNumber;
                ht["Addtime"] = model.Addtime;
                ht["Note"] = model.Note;
                ht["State"] = model.State;
                ht["ImageUrl1"] = model.ImageUrl1;
                ht["ImageUrl2"] = model.ImageUrl2;
                ht["ImageUrl3"] = model.ImageUrl3;
                // A positive count from CommonInsert means the row was written. Zero gives
                // "插入数据失败".
                if (CDAL.CommonInsert("ClientNewGoodsApply", ht) > 0)
                {
                    returnmodel.isok = "ok";
                    returnmodel.msg = "ok";
                }
                else
                {
                    returnmodel.isok = "fail";
                    returnmodel.msg = "插入数据失败";
                }
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }


        /// <summary>
        /// 新增商品申请
        /// </summary>
        public string ClientNewGoodsApply_Get(string username, string password, string CustomerCode, string ClientNo, string Userid, string Type)
        {
            // Lists new-goods applications of one customer, filtered by user or by client.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // The Hashtable works as an equality filter on column names, and CustomerCode is
                // always included.
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = CustomerCode;
                // Type "账号" filters by UserID. Any other value, null included, filters by
                // ClientNo, so a null ClientNo there is passed into the filter unchanged.
                if (Type == "账号")
                {
                    ht["UserID"] = Userid;
                }
                else
                {
                    ht["ClientNo"] = ClientNo;
                }
                // The filter is passed to CommonSingleTableList with null as its third argument.
                DataTable dt = CDAL.CommonSingleTableList("ClientNewGoodsApply", ht, null);
                // A_ReturnModelInfoWhenDataTable writes isok, msg and result into returnmodel from
                // the table, so this method sets no result itself.
                this.A_ReturnModelInfoWhenDataTable(dt, returnmodel);
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }

        /// <summary>
        /// 获取货款额度
        /// </summary>
        public string GetOrderLimit(string username, string password, string ClientNo, string CurrentMoney)
        {
            // Checks the interface credentials and answers "ok". ClientNo and CurrentMoney are not
            // read in this method.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                returnmodel.isok = "ok";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }

        /// <summary>
        /// 是否可以下单
        /// </summary>
        public string IsCanPlaceOrder(string username, string password,string Json)
        {
            // Decides whether an order may be placed. The only check here is the area check on
            // AccountNo.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson(returnmodel);
                }
                // The request JSON is read into IsCanPlaceOrderModel, and AccountNo is the only
                // field used.
                IsCanPlaceOrderModel model = Tools.JsonToModel2Single<IsCanPlaceOrderModel>(Json);
                // isok and errmsg get placeholder values. The tuple returned by
                // IsCanPlaceOrder_Area replaces both at once.
                bool isok = false;
                string errmsg = "";
                //验证区域是否可以操作
                (isok, errmsg) = IsCanPlaceOrder_Area(_CustomerCode, model.AccountNo);
                // A refused area ends the call with the area check's own message as msg.
                if (!isok)
                {
                    returnmodel.msg = errmsg;
                    returnmodel.isok = "fail";
                    // result carries the name of MsgCode.D1000 as a string, which sets an area
                    // refusal apart from credential or exception failures, whose result is left
                    // unset.
                    returnmodel.result = MsgCode.D1000.ToString();
                    return Tools.ModelToJson(returnmodel);
                }

                // An order is allowed only after credentials and the area check both pass. No
                // other condition is tested here.
                returnmodel.isok = "ok";
                return Tools.ModelToJson(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson(returnmodel);
            }
        }




        #endregion
    }
}
