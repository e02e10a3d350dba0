/*
 * Serves the purchasing, delivery-sequencing, undelivered-return and printing endpoints of the
 * business layer. Each public method first checks the interface account with
 * CheckInterfaceUserPassword. It then works through DAL, CDAL or RedisBLL and reports back through
 * a ReturnModel serialized to JSON, with isok set to "ok" or "fail" and any exception message
 * copied into msg. Client ordering is shared: when a driver has no rank rows yet,
 * Get_CurrentDayClientName and Get_ReturnGoods_ByUserid call AutoSortToClient, which orders
 * clients with GetLastNearestClient starting from CommonData.YLLngLat and writes each rank through
 * InsertClientSort, the same routine the manual sort endpoint uses. Delivery confirmation updates
 * outbound detail lines first, then the outbound header, then the return ticket lines.
 */
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace BLL
{
    /// <summary>
    /// Mysql的工作处理
    /// </summary>
    public partial class MysqlBLL
    {
        /// <summary>
        /// 【采购提交】修改采购的数据内容 采购员更新采购量 采购单位更新采购价各字段
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <param name="price"></param>
        /// <param name="quantify"></param>
        /// <param name="ID"></param>
        /// <param name="error"></param>
        private void Post_PurchaseDetail_update(DataRow dr, string userid, string useridname, string price, string quantify, string ID, System.Text.StringBuilder error)
        {

            // Copies the catalogue fields from the source row but takes quantity, buyer account,
            // buyer name and price from the caller; ID is the caller's ID. Failures are appended
            // to the shared error builder instead of being thrown, so a caller looping over
            // several items can collect every item's message.
            PurchaseListModel m = new PurchaseListModel();
            m.ID = ID;
            m.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
            m.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
            m.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
            m.SpecificationID = DataHelper.ToStringNew(dr["SpecificationID"]);
            m.SupplierName = DataHelper.ToStringNew(dr["SupplierName"]);
            m.SupplierNo = DataHelper.ToStringNew(dr["SupplierNo"]);
            m.XqQuantity = DataHelper.ToStringNew(dr["XqQuantity"]);
            m.Quantity = quantify;
            m.GoodsAdress = DataHelper.ToStringNew(dr["GoodsAdress"]);
            m.TicketCode = DataHelper.ToStringNew(dr["TicketCode"]);
            m.BuyerAcount = userid;
            m.BuyerName = useridname;
            m.Buyprice = price;


            // Both sides go through DataHelper.ToDecimal. For example, need 10 and purchased 12
            // takes this branch; need 10 and purchased 6 takes the split branch below.
            if (DataHelper.ToDecimal(m.Quantity) >= DataHelper.ToDecimal(m.XqQuantity))//采购数量 大于等于需求数量
            {
                // The need is fully covered, so the updated row is written with zero remaining
                // need.
                m.XqQuantity = "0";
                //修改采购数据
                if (DAL.Post_PurchaseDetail_update(m) > 0)//修改采购单
                {
                    // The ticket's total is refreshed only after the detail update reported
                    // success; its own return value is not examined.
                    DAL.Post_PurchaseTotal_update(m.TicketCode);//修改采购 统计单
                }
                else
                    error.Append("【" + m.GoodsName + "】提交失败,错误码001;");
            }
            else
            {
                // This is the part of the need still open, for example 10 − 6 = 4.
                decimal outdecimal = DataHelper.ToDecimal(m.XqQuantity) - DataHelper.ToDecimal(m.Quantity); //需求数量跟采购数量的差
                // The new row records only what was bought now, so it carries zero remaining need;
                // the open amount stays on the original row.
                m.XqQuantity = "0";
                // A new purchase row holds the purchased quantity and price. Only after a positive
                // return does the original row ID get its need reduced to the shortfall and the
                // ticket total get refreshed.
                if (DAL.Post_PurchaseDetail_Insert(m) > 0)//新增一条采购数据
                {
                    // Only the insert outcome decides whether an error is appended; the results of
                    // this call and the total update are not read.
                    DAL.Post_PurchaseDetail_updateXqQuantity(m.ID, outdecimal);
                    DAL.Post_PurchaseTotal_update(m.TicketCode);//修改采购 统计单
                }
                else
                    error.Append("【" + m.GoodsName + "】提交失败,错误码001;");

            }


        }







        /// <summary>
        /// 【采购提交】采购任务退回
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ID"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <returns></returns>
        public string Post_ReturnWork(string username, string password, string ID, string userid, string useridname)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            // Every endpoint here uses the same shape: credential check, one data call, JSON
            // result, and any exception turned into a "fail" response carrying ex.Message.
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // A positive return from the DAL counts as success; zero or less gives the fixed
                // failure message.
                if (DAL.Post_ReturnWork(ID, userid, useridname) > 0)
                {
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "采购任务退回失败";
                }

                // Both the success and the failure outcome reach the caller as a serialized
                // ReturnModel, never as an exception.
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }
        /// <summary>
        /// 【更换采购员】
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ID"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <returns></returns>
        public string Post_UpdtePurchaseer(string username, string password, string ID, string OldUserid, string OlduserName, string NewUserid, string NewUserName)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            // Takes the same credential check and exception handling as the other endpoints.
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // Both the old and the new buyer identity are passed to the DAL together with the
                // task ID; a positive return means the change took effect.
                if (DAL.Post_UpdtePurchaseer(ID, OldUserid, OlduserName, NewUserid, NewUserName) > 0)
                {
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "更换采购员失败";
                }

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }
        /// <summary>
        /// 【更换采购员】获取采购员信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_Purchaseer(string username, string password, string userid)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // Fetches the buyer information for the given user id.
                DataTable dt = DAL.Get_Purchaseer(userid);
                // How isok and result are filled from the table is left to
                // A_ReturnModelInfoWhenDataTable.
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }

        }


        /// <summary>
        /// 【排序】获取当天线路包含的商家
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_CurrentDayClientName(string username, string password, string userid)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                DataTable dt = new DataTable();
                // On the first request, when no rank rows exist for this user, an automatic
                // ordering is built so the query below has sort values to use.
                if (!DAL.Get_TiketCodeRankInfo_IsexistAll(userid))//如果信息表中不存在数据  则自动排序
                {
                    // AutoSortToClient logs and swallows its own exceptions, so a failure there
                    // does not stop the listing; the query then runs against whatever rank rows
                    // exist.
                    AutoSortToClient(username, password, userid);
                }

                // The query runs after the possible auto-sort, so a first-time user already sees
                // the generated order.
                dt = DAL.Get_CurrentDayClientName(userid);
                returnModel.isok = "ok";
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// Returns the day's clients on the driver's enabled delivery line, with the responsible
        /// salesperson's phone attached, in a nearest-next order from the fixed start point. The
        /// JSON is cached in Redis under the line ID.
        /// </summary>
        public string Get_CurrentDayClientNameToMap(string username, string password, string userid)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // Looks up the ID in DeliveryLineBase where DriverName equals userid and IsEnable
                // is "是"; DataHelper.ToInt turns the single value into an int, and 0 is treated as
                // "no line".
                int id = DataHelper.ToInt(CDAL.CommonSingleTableSingleColums("DeliveryLineBase", "ID", new Hashtable() { { "DriverName", userid }, {"IsEnable","是" } }));
                // With no line ID there is nothing to key the cache or the client query on, so the
                // method stops here.
                if (id == 0)
                {
                    returnModel.msg = "当前配送员没有线路";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                //范例：DeliveryLineMap10000168
                string redisKey = RedisKeyEnum.DeliveryLineMap.ToString() + id.ToString();
                // The key depends only on the line ID, so the cached list is shared by every
                // caller whose lookup yields the same line.
                string cacheValue = RedisBLL.GetValue(_CustomerCode, redisKey);
                // On a cache hit the stored JSON string is returned as is, skipping the user
                // lookup, the query and the distance ordering.
                if (!string.IsNullOrEmpty(cacheValue))
                {
                    returnModel.result = cacheValue;
                    returnModel.isok = "ok";
                    return Tools.ModelToJson(returnModel);
                }
                // Loads every unlocked user of this customer code so each client's
                // ResponsiblePersonName can be matched to a phone number.
                DataTable dt_user = CDAL.CommonSingleTableList("SysUser", new Hashtable() { { "CustomerCode", _CustomerCode }, { "IsLocked", 0 } }, new string[] { "TrueName", "Tel" });
                Dictionary<string, string> dic_user = new Dictionary<string, string>();
                foreach (DataRow dr in dt_user.Rows)
                {
                    // The dictionary is keyed by TrueName, so when two users share a name the
                    // later row's Tel overwrites the earlier one.
                    dic_user[dr["TrueName"].ToString()] = DataHelper.ToStringNew(dr["Tel"]);
                }
                DataTable dt = new DataTable();
                // Client rows for the line; each row needs ClientNo, LongitudeAndLatitude and
                // ResponsiblePersonName for the steps below.
                dt = DAL.GetCurrentDayClientSortToMap(id);

                // The column must exist before the loop writes into it; rows without a matching
                // salesperson keep it null.
                dt.Columns.Add("XSTel", typeof(string));

                // Builds one lightweight model per row, with Sort reset to 0, so
                // GetLastNearestClient can assign positions without touching the DataTable.
                List<SortClientListModel> li_cl = new List<SortClientListModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    SortClientListModel sclm = new SortClientListModel();
                    sclm.ClientNo = dr["ClientNo"].ToString();
                    sclm.LongitudeAndLatitude = dr["LongitudeAndLatitude"].ToString();
                    sclm.Sort = 0;
                    li_cl.Add(sclm);
                    // Lookup uses the same ToStringNew conversion as the key side, so null names
                    // fall through harmlessly instead of throwing.
                    if (dic_user.ContainsKey(DataHelper.ToStringNew(dr["ResponsiblePersonName"])))
                    {
                        dr["XSTel"] = dic_user[DataHelper.ToStringNew(dr["ResponsiblePersonName"])];
                    }
                }
                // Assigns each model's Sort in the list, starting from the fixed coordinate
                // CommonData.YLLngLat.
                GetLastNearestClient(CommonData.YLLngLat, li_cl);
                // The Sort column is added only after the ordering is computed, because its values
                // come from the list models.
                dt.Columns.Add("Sort", typeof(int));
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row takes the Sort of the first model with the same ClientNo, so rows
                    // that share a ClientNo get the same position. Every row has a model because
                    // the list was built from these same rows.
                    dr["Sort"] = li_cl.Where(c => c.ClientNo == dr["ClientNo"].ToString()).FirstOrDefault().Sort;
                }
                // Setting the view's sort does not reorder dt itself; ToTable on the next line
                // produces a new table in that order.
                dt.DefaultView.Sort = "Sort asc";
                dt = dt.DefaultView.ToTable();
                returnModel.isok = "ok";
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                // Stores the serialized result under the line key, so later calls that find it
                // take the early return above instead of recomputing.
                RedisBLL.SetValueCuurentDay(_CustomerCode, redisKey, returnModel.result);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }


        }


        /// <summary>
        /// 【未配送退货提交】获取待退货的商品列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_ReturnGoods_ByUserid(string username, string password, string userid, string ver)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // Same first-time auto-sort as Get_CurrentDayClientName, so the return list can
                // follow the driver's client order.
                if (!DAL.Get_TiketCodeRankInfo_IsexistAll(userid))//如果信息表中不存在数据  则自动排序
                {
                    AutoSortToClient(username, password, userid);
                }
                // The ver value is passed through to the DAL unchanged.
                DataTable dt = DAL.Get_ReturnGoods_ByUserid(userid, ver);
                returnModel.isok = "ok";
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 【未配送退货提交】根据配送单号和配送员ID信息 获取配送单的商品详情信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_ReturnGoodsDetail_ByTicketCode(string username, string password, string ticketcode, string userid)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                DataTable dt = new DataTable();
                // Detail lines of the outbound ticket for this driver; the ordering below needs
                // its ParentCagegoryID and ID columns.
                dt = DAL.Get_ReturnGoodsDetail_ByTicketCode(ticketcode, userid);


                  // The goods layer gets the same customer code, so the category sort numbers it
                  // returns belong to the same customer's data.
                  GoodBLL good_bll = new GoodBLL();
                    good_bll.SetCustomerCode(_CustomerCode);
                    //查询所有1盘点主菜单分类对应的SortNum
                    var paramCategory = new ParentGoodsCategoryQueryModel();
                   
                    // MenuType 1 limits the lookup to the main inventory-count menu categories.
                    paramCategory.MenuType = 1; //只查询盘点商品主菜单分类
                    // Maps parent category ID, as a string, to its configured SortNum.
                    Dictionary<string, int> mainCategorySortMap = good_bll.GetGetParentGoodsCategorySortDic(paramCategory);

                    // When there are no rows or no configured sort numbers, the table is returned
                    // in the DAL's order and the steps below are skipped.
                    if (dt != null && dt.Rows.Count > 0 && mainCategorySortMap != null && mainCategorySortMap.Count > 0)
                    {
                     
                    // 2. 为 DataTable 添加临时排序列 (如果尚未添加)
                    const string tempSortColumn = "TempSortValue";
                    // The check stops Add from throwing if a column of that name already exists in
                    // the returned table.
                    if (!dt.Columns.Contains(tempSortColumn))
                    {
                        dt.Columns.Add(tempSortColumn, typeof(int));
                    }

                    // 3. 填充临时排序列的值 (处理空值和缺失值)
                    foreach (DataRow row in dt.Rows)
                    {
                        // A DBNull value becomes an empty string here, which will not match any
                        // configured ID and so gets the fallback value.
                        string rowCategoryId = row["ParentCagegoryID"]?.ToString() ?? string.Empty;

                        // For example, with a map of {"12": 3}, a row in category "12" gets 3 and
                        // a row in category "99" gets 999.
                        if (mainCategorySortMap.TryGetValue(rowCategoryId, out int sortValue))
                        {
                            row[tempSortColumn] = sortValue; // 使用配置的 SortNum
                        }
                        else
                        {
                            // 999 places unconfigured categories after every configured SortNum
                            // below 999.
                            row[tempSortColumn] = 999; // 未匹配到的排在最后
                        }
                    }

                    // 4. 按临时排序列和 ID 排序
                    DataView dv = dt.DefaultView;
                    // Rows with the same sort value keep a stable order by ID; the ID column must
                    // exist or the sort throws and the catch returns "fail".
                    dv.Sort = $"{tempSortColumn} ASC, ID ASC"; // 主按 SortNum 升序，次按 ID 升序

                    // 5. 获取排序后的 DataTable
                    dt = dv.ToTable();
                }
                returnModel.isok = "ok";
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }



        /// <summary>
        /// 【未配送退货提交】根据配送单号和配送员ID信息 获取配送单的商品详情信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <returns></returns>
        public string Get_ReturnGoodsDetail_yh(string username, string password, string ticketcode)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                returnModel.isok = "ok";
                // Whatever the DAL returns is put into result in its string form, without going
                // through the DataTable serializer.
                returnModel.result = DAL.Get_ReturnGoodsDetail_yh(ticketcode).ToString();
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 【未配送退货提交】配送单确认提交
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketcode"></param>
        /// <param name="note"></param>
        /// <param name="jsondata"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <returns></returns>
        public string Post_PeiSongQueRen_upload(string username, string password, string ticketcode, string note, string jsondata, string userid, string useridname, string ServerCharge)
        {
            //创建返回值实体
            Tools.WriteLog("---------------------------配送确认提交------begin-----", "");
            // The raw inputs, including the full jsondata, are logged before the credential check,
            // so every call is logged even when it is rejected.
            string temp = string.Format("ticketcode：{0}&note：{1}&jsondata：{2}&userid：{3}&useridname{4}", ticketcode, note, jsondata, userid, useridname);//测试用日志
            Tools.WriteLog(temp, "");

            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // A ticket that already has fee details is refused, which keeps a second
                // submission from updating the detail lines and return records again.
                if (DAL.Get_DeliverTicketCodeDetailFee_Count(ticketcode))
                {
                    returnModel.msg = "当前配送单已有收费详情，不能多次提交";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                string tt = "";
                // Each JSON row must carry Quantity, DiscountPrice, ReturnQuantity and ID; a
                // missing column throws on access and the catch turns it into "fail".
                DataTable dt = Tools.JsonToDataTable_NEW(jsondata);

                decimal countPrice =0;
                countPrice = 0;
                // First pass: each outbound detail line is rewritten with its delivered quantity,
                // discounted price and line total. A failed update is only logged, and the
                // remaining rows still go through.
                foreach (DataRow dr in dt.Rows)
                {
                    decimal OutputQuanity = DataHelper.ToDecimal(dr["Quantity"].ToString());
                    decimal sellingprice = DataHelper.ToDecimal(dr["DiscountPrice"].ToString());
                    // For example, Quantity 3 at DiscountPrice 2.5 gives a line total of 7.5,
                    // which is also added to countPrice.
                    decimal totalprice = OutputQuanity * sellingprice;

                    countPrice = countPrice + totalprice;
                    decimal ReturnQuantity = DataHelper.ToDecimal(dr["ReturnQuantity"]);
                    string ID = dr["ID"].ToString();

                    if (!(DAL.Post_WarehouseOutTicketDetail_Update(ID, OutputQuanity, sellingprice, totalprice) > 0))
                    {
                        Tools.WriteLog(string.Format("失败：DAL.Post_WarehouseOutTicketDetail_Update({0}, {1}, {2}, {3})", ID, OutputQuanity, sellingprice, totalprice), "");
                    }

                }

                // The outbound header is updated once, after all detail lines, with the note, the
                // confirming user and the service charge; its return value is not checked.
                DAL.Post_WarehouseOutTicket_update(ticketcode, note, userid, useridname,ServerCharge);
                // The running total becomes net of the service charge, for example 7.5 + 4 − 1.5 =
                // 10.
                countPrice = countPrice - DataHelper.ToDecimal(ServerCharge);

                // Second pass, over the same rows, for returns; it runs only after the header
                // update.
                foreach (DataRow dr in dt.Rows)
                {
                    decimal OutputQuanity = DataHelper.ToDecimal(dr["Quantity"].ToString());
                    decimal sellingprice = DataHelper.ToDecimal(dr["DiscountPrice"].ToString());
                    decimal totalprice = OutputQuanity * sellingprice;
                    decimal ReturnQuantity = DataHelper.ToDecimal(dr["ReturnQuantity"]);
                    string ID = dr["ID"].ToString();

                    // Only rows whose ReturnQuantity is above zero produce return records.
                    if (ReturnQuantity > 0)//销货量大于0 则退货
                    {
                        // The return ticket code is fetched for each returning row; an empty
                        // string means no return ticket is available, and that row is skipped.
                        tt = DAL.Get_WareHouseReturnTicket_TicketCode(ticketcode, userid, useridname);
                        if (tt != "")
                        {
                            // The returned amount is valued at the same discounted price, for
                            // example 2 × 2.5 = 5.
                            decimal totalprice1 = ReturnQuantity * sellingprice;
                            // Return detail is keyed by outbound line ID within the return ticket,
                            // so an existing line is updated and a new one is inserted.
                            if (DAL.Get_WareHouseReturnTicketDetail_IsExist(ID, tt))
                            {
                                if (!(DAL.Post_WareHouseReturnTicketDetail_Update(tt, ReturnQuantity, totalprice1, ID, OutputQuanity, sellingprice) > 0))
                                {
                                    Tools.WriteLog(string.Format("失败：DAL.Post_WareHouseReturnTicketDetail_Update({0}, {1}, {2}, {3},{4},{5})", tt, ReturnQuantity, totalprice1, ID, OutputQuanity, sellingprice), "");
                                }
                            }
                            else
                            {
                                if (!(DAL.Post_WareHouseReturnTicketDetail_insert(tt, ReturnQuantity, totalprice1, ID) > 0))
                                {
                                    Tools.WriteLog(string.Format("失败：DAL.Post_WareHouseReturnTicketDetail_insert({0}, {1}, {2}, {3})", tt, ReturnQuantity, totalprice1, ID), "");
                                }
                            }
                        }
                    }
                }
                // tt holds the code fetched for the last returning row; when no row had a return,
                // it is still "", and the header refresh is skipped.
                if (tt != "")
                {
                    DAL.Post_WareHouseReturnTicket_update(tt);
                }
                returnModel.isok = "ok";
                returnModel.result = "";
                Tools.WriteLog("---------------------------配送确认提交------end-----", "");
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                Tools.WriteLog("ex.Message" + ex.Message, "");
                Tools.WriteLog("---------------------------配送确认提交------end-----", "");
                return Tools.ModelToJson(returnModel);
            }
        }
        /// <summary>
        /// 【打印界面】获取需要打印的清单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string GetNeedPrintTicket(string username, string password, string userid)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                DataTable dt = new DataTable();

                dt = DAL.GetNeedPrintTicket(userid);

                // The helper fills returnModel from the table first.
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                // result is then overwritten with this JSON of the same table, whatever the helper
                // put there.
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }


        /// <summary>
        /// 【打印界面】获取需要打印的商品清单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public string GetNeedPrintGoods(string username, string password, string userid, string ClientNo)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                DataTable dt = new DataTable();
                // Goods still to be printed for this driver and client.
                dt = DAL.GetNeedPrintGoods(userid, ClientNo);
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                // As in GetNeedPrintTicket, result is replaced after the helper runs.
                returnModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }





        /// <summary>
        /// 【打印功能】用户设备连接打印设备信息添加
        /// </summary>
        /// <returns></returns>
        public string UserConnectPrint_Insert(string username, string password, string userid, string serviceId, string name, string clientNo, string TicketCode)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // The filter identifies a user's printer binding by customer code and user ID.
                Hashtable htwhere = new Hashtable();
                htwhere["CustomerCode"] = _CustomerCode;
                htwhere["UserID"] = userid;
                Hashtable ht = new Hashtable();
                ht["serviceId"] = serviceId;
                ht["name"] = name;
                // The timestamp is taken from the server clock at the time of the call.
                ht["ModiftyTime"] = DateTime.Now;

                // A clientNo of "-1" selects the device-binding path; any other value is treated
                // as a print event for a client's ticket.
                if (DataHelper.ToStringNew(clientNo) == "-1")
                {
                    // Upsert: one UserConnectPrint row per customer and user, updated in place
                    // when it exists.
                    if (CDAL.CommonIsExist("UserConnectPrint", htwhere) > 0)
                    {
                        CDAL.CommonUpdate("UserConnectPrint", ht, htwhere);
                    }
                    else
                    {
                        // The key fields are added only for the insert; on update they act solely
                        // as the filter.
                        ht["CustomerCode"] = _CustomerCode;
                        ht["UserID"] = userid;
                        CDAL.CommonInsert("UserConnectPrint", ht);
                    }
                }
                else
                {
                    ht["CustomerCode"] = _CustomerCode;
                    ht["UserID"] = userid;
                    ht["ClientNo"] = clientNo;
                    ht["TicketCode"] = TicketCode;
                    // Every print event adds a new UserPrintRecord row, so repeated calls
                    // accumulate records rather than replacing one.
                    CDAL.CommonInsert("UserPrintRecord", ht);

                    // The outbound ticket's state is changed after the print record is written.
                    DAL.SetOutTicketState(TicketCode);
                }
                returnModel.isok = "ok";
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }


        /// <summary>
        /// 【打印功能】获取连接打印机配置信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string UserConnectPrint_Return(string username, string password, string userid)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["UserID"] = userid;
                // Only the device service ID and name are returned for the binding.
                string[] columns = new string[] { "serviceId", "name" };
                DataTable dt = CDAL.CommonSingleTableList("UserConnectPrint", ht, columns);
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }




        /// <summary>
        /// 【打印界面】打印设备连接客户信息返回方法
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public string Print_GetCustomerInfo(string username, string password, string userid, string ClientNo, string TicketCode)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                string[] cutomercolumns = new string[] { "CustomerName", "Tel", "Address", "ShopName" };
                // Copy gives a table that belongs to no DataSet, so it can be changed and added to
                // the new DataSet below without an ownership conflict.
                DataTable dtCustomer = CDAL.CommonSingleTableList("Customer", ht, cutomercolumns).Copy();
                // Distinct table names are needed because DataSet.Tables rejects two tables with
                // the same name.
                dtCustomer.TableName = "Customer";


                // The same hashtable is reused, so this filter is customer code plus ClientNo.
                ht["ClientNo"] = ClientNo;
                string[] clientcolumns = new string[] { "ClientName", "ClientArea", "Address", "TelNo", "ClientNo", "ResponsiblePersonName" };
                DataTable dtClientInfo = CDAL.CommonSingleTableList("ClientInfo", ht, clientcolumns).Copy();
                dtClientInfo.Columns.Add("PrintTimes", typeof(int));
                // Assumes at least one client row; with none, Rows[0] throws and the catch returns
                // "fail".
                dtClientInfo.Rows[0]["PrintTimes"] = DAL.GetPrintTimes(userid, TicketCode);
                dtClientInfo.TableName = "ClientNo";

                // Clearing drops the ClientNo filter before the user lookup; the customer code is
                // then added back.
                ht.Clear();

                ht["CustomerCode"] = _CustomerCode;
                // The driver's user id is matched against the UserName column.
                ht["UserName"] = userid;
                string[] userInfocolumns = new string[] { "TrueName", "Tel" };
                DataTable dtPsUserinfo = CDAL.CommonSingleTableList("SysUser", ht, userInfocolumns);

                // The columns are added even when no user row is found, in which case they stay
                // null.
                dtCustomer.Columns.Add("PsUser", typeof(string));
                dtCustomer.Columns.Add("PsTel", typeof(string));

                if (dtPsUserinfo.Rows.Count > 0)
                {
                    // Writes into the first customer row; this assumes the Customer query returned
                    // at least one row.
                    dtCustomer.Rows[0]["PsUser"] = dtPsUserinfo.Rows[0]["TrueName"];
                    dtCustomer.Rows[0]["PsTel"] = dtPsUserinfo.Rows[0]["Tel"];
                }

                DataSet ds = new DataSet();
                // The order of tables in the set is customer first, then client.
                ds.Tables.Add(dtCustomer);
                ds.Tables.Add(dtClientInfo);

                returnModel.isok = "ok";
                returnModel.result = Tools.DataSetToJson(ds);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }



        /// <summary>
        /// 【排序】修改保存配送商家的排序
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <param name="ClientName"></param>
        /// <param name="ClientArea"></param>
        /// <param name="Num"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <returns></returns>
        public string Post_TiketCodeRankInfo_insertOrupdate(string username, string password, string ClientNo, string ClientName, string ClientArea, int Num, string userid, string useridname)
        {
            //创建返回值实体
            ReturnModel returnModel = new ReturnModel();
            try
            {
                //验证接口账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // InsertClientSort decides between update and insert and shifts the other clients.
                string result = InsertClientSort(ClientNo, ClientName, ClientArea, Num, userid, useridname);
                // Only the exact string "ok" counts as success.
                if (result == "ok")
                {
                    returnModel.isok = "ok";
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "修改失败";
                }
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 修改或插入某个商家的排序
        /// 根据商家是否存在于当前人的排序列表判断
        ///如果商家存在则改成新编号，并且商家编号小于等于新编号的
        ///商家排序都需要 “加1”
        /// </summary>
        /// <param name="ClientNo"></param>
        /// <param name="ClientName"></param>
        /// <param name="ClientArea"></param>
        /// <param name="Num"></param>
        /// <param name="userid"></param>
        /// <param name="useridname"></param>
        /// <returns></returns>
        private string InsertClientSort(string ClientNo, string ClientName, string ClientArea, int Num, string userid, string useridname)
        {
            string result = "";
            // Whether a rank row exists for this client and user decides update or insert.
            if (DAL.Get_TiketCodeRankInfo_Isexist(ClientNo, userid))//商家存在 则修改，不存在则插入
            {
                if (DAL.Post_TiketCodeRankInfo_updateSingle(ClientNo, userid, Num) > 0)//修改商家排序
                {
                    result = "ok";
                    // The other clients' positions are adjusted only after the single update
                    // succeeded, so a failed update leaves every rank unchanged.
                    DAL.Post_TiketCodeRankInfo_updateOthehers(ClientNo, userid, Num);
                }
                else
                {
                    result = "fail";
                }

            }
            else
            {
                // New client: its rank row is inserted with position Num, and then the others are
                // adjusted around it in the same way as on update.
                if (DAL.Post_TiketCodeRankInfo_insert(ClientNo, ClientName, ClientArea, Num, userid, useridname) > 0)//批量插入  商家编号小于等于新编号的       
                {
                    result = "ok";
                    DAL.Post_TiketCodeRankInfo_updateOthehers(ClientNo, userid, Num);
                }
                else
                {
                    result = "fail";
                }
            }
            return result;
        }

        /// <summary>
        /// 【排序】自动排序
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        private void AutoSortToClient(string username, string password, string userid)
        {
            // Any exception is logged with the user id as tag and not rethrown, so callers go on
            // to their own query.
            try
            {
                string lanlat = CommonData.YLLngLat;
                DataTable dtTicket = new DataTable();
                // Clients that need a position for this driver; with no rows nothing is written.
                dtTicket = DAL.Get_CurrentNeedSortClient_ListByUserid(userid);
                if (dtTicket != null && dtTicket.Rows.Count > 0)
                {
                    List<SortClientListModel> licl = new List<SortClientListModel>();
                    // Maps the table columns onto SortClientListModel so GetLastNearestClient can
                    // set Sort on each model.
                    licl = Tools.DataTableToListModel<SortClientListModel>(dtTicket);
                    if (licl.Count > 0)
                    {
                        // Sets each model's Sort, starting from the fixed start coordinate.
                        GetLastNearestClient(lanlat, licl);
                        // The display name is fetched once and reused for every inserted rank row.
                        string userName = DAL.Get_SysUser_TrueName(userid);
                        // Ascending Sort means positions are written from first to last; since
                        // each write also adjusts the other ranks, this order affects the final
                        // numbering.
                        var cc = licl.OrderBy(x => x.Sort);
                        foreach (SortClientListModel sclm in cc)
                        {
                            // Each client goes through the same insert-or-update path as a manual
                            // reorder.
                            InsertClientSort(sclm.ClientNo, sclm.ClientName, sclm.ClientArea, sclm.Sort, userid, userName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.WriteLog(ex.Message, "【" + userid + "】【商家排序】");
            }
        }
    }
}
