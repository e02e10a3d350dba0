/*
 * Exposes the client (merchant) endpoints of MysqlBLL: voiding a coupon, listing, creating and
 * updating clients, client photos, account locking and resets, and goods favourites, each
 * returning a ReturnModel serialized to JSON. Every public method first checks the interface
 * account with CheckInterfaceUserPassword, then calls DAL or CDAL, and turns any exception into
 * isok "fail" with the exception message instead of rethrowing. The area list has a paged variant
 * that keeps every page of an area in Redis for 120 seconds, keyed by area, page size and page
 * number. Creating a client runs a chain of follow-up steps: channel, log, account, store,
 * recommendation and a WeChat notice. Updating a client copies the changes into the store and
 * account tables through UpdateClientAllInfo.
 */
using System;
using System.Data;
using System.Web;
using System.Collections;
using MySqlDAL;
using MySqlDAL.Model;
using MySqlDAL.ClassQueryModel;
using BLL.OnlinePay;
namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 作废优惠卷
        /// </summary>
        public string Post_CouponAnnounceGrantFq(string username, string password, string ID, string UserID,string Note)
        {
            // msgModel is the one response object; each exit path, the catch included, serializes
            // it with Tools.ModelToJson, so fields set before an exception still appear in the
            // failure reply.
            ReturnModel msgModel = new ReturnModel();

            try
            {

                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // ht_W is the WHERE condition for CommonUpdate. Because it matches both ID and
                // CouponState "有效", only a coupon that is still valid can be voided; a coupon
                // already marked "废弃" or in any other state matches no row, the update returns 0
                // and the call reports "作废失败".
                Hashtable ht_W = new Hashtable();
                ht_W["ID"] =ID;
             

                ht_W["CouponState"] ="有效";
                // ht holds the SET columns: the state becomes "废弃" and Note replaces whatever note
                // the record had.
                Hashtable ht = new Hashtable();
                ht["CouponState"] = "废弃";
                ht["Note"]=Note;
                //更新字段
                if (CDAL.CommonUpdate("CouponReceiveUseInf", ht, ht_W) > 0)
                {
                    msgModel.isok = "ok";
                    // The log is written only after the update has changed at least one row; its
                    // first argument is the customer code, while the client methods below pass a
                    // ClientNo in that position.
                    DAL.Post_SysLog_insert(this._CustomerCode, "", UserID, "作废优惠卷，ID【" + ID + "】", "优惠券", "", "修改");
                }
                else
                {
                    msgModel.isok = "fail";
                    msgModel.msg = "作废失败";
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                // Errors from any step, the credential check and DAL calls included, end here and
                // are returned as a failure carrying the raw exception message.
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }


        }


        /// <summary>
        /// 获取审核中的客户列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_ClientInfo_list(string username, string password, string userid)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // The rules for which clients are returned live in DAL.Get_ClientInfo_list; this
                // layer only serializes the table, so result is a JSON string nested inside the
                // outer JSON reply.
                DataTable dt = DAL.Get_ClientInfo_list(userid);
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                msgModel.isok = "ok";
                msgModel.msg = "";

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        /// <summary>
        /// 按区域获取启用的客户列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public string Get_ClientInfo_list_ByArea(string username, string password, string userid, string area)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // Only enabled clients of the current customer are selected; area "全部" leaves out
                // the ClientArea condition, so every area is returned.
                Hashtable ht = new Hashtable();
                ht["IsEnable"] = "启用";
                ht["CustomerCode"] = this._CustomerCode;
                if (area != "全部") {
                    ht["ClientArea"] = area;
                }

                // This plain list returns five columns; the paged variant below also returns
                // TelPerson.
                string[] arrColumn = { "ClientNo", "ClientName", "ClientArea", "Address", "TelNo" };
                DataTable dt = CDAL.CommonSingleTableList("ClientInfo", ht, arrColumn);

                // Setting isok and result from dt is handed to A_ReturnModelInfoWhenDataTable, so
                // how a null or empty table is reported is decided there.
                A_ReturnModelInfoWhenDataTable(dt, msgModel);
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }


        //Redis缓存-访问区域对应数据
        public string Get_ClientInfo_list_ByArea_Paged(string username, string password, string queryJson)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // 解析请求参数
                QueryClientList queryInfo = Tools.JsonToModel2Single<QueryClientList>(queryJson);
                // PageRow is zero-based, so PageRow 0 asks for page 1 and PageRow 2 for page 3; a
                // PageRow of -1 gives pageIndex 0 and is rejected just below.
                int pageIndex = queryInfo.PageRow + 1; // PageRow从0开始转基础页码
                string area = queryInfo.Area;

                // pageSize is used unchecked in the cache keys and as the divisor of the page
                // count; with pageSize 0 and at least one row, that division throws and the catch
                // returns the exception message.
                int pageSize = queryInfo.PageSize;
                if (pageIndex < 1)
                {
                    msgModel.msg = $"页码{pageIndex}不合法，页码必须从1开始";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // 拼接区域+每页条数+页码对应的Redis键名：区域全量键名前缀 + :每页条数 + :页码（如ClientInfo_Paged:广州:20:1）
                string areaKeyName = area == "全部" ? "All" : area;
                // Because the page size is part of the prefix, the same area requested with
                // different page sizes is cached as separate page sets that never mix.
                string baseKeyPrefix = $"ClientInfo_Paged:{areaKeyName}:{pageSize}"; // 基础前缀（区分区域和每页条数）
                string totalPagesKey = $"{baseKeyPrefix}:TotalPages"; // 该区域的总页数键名
                string totalCountKey = $"{baseKeyPrefix}:TotalCount"; // 该区域的总条数键名
                string currentPageCacheKey = $"{baseKeyPrefix}:{pageIndex}"; // 当前页缓存键名

                // 配置缓存过期时间（120秒）
                int cacheExpireSeconds = 120;

                // 第一步：优先从Redis获取当前页数据（区域+页码对应的缓存）
                string cachedPageData = RedisBLL.GetValue(this._CustomerCode, currentPageCacheKey);
                // A hit serves the page straight from Redis, so clients added, edited or disabled
                // since the last refill stay invisible until the 120-second entries expire.
                if (!string.IsNullOrEmpty(cachedPageData))
                {
                    // 缓存命中：直接返回当前页数据 + 该区域的总条数/总页数
                    msgModel.isok = "ok";
                    msgModel.result = cachedPageData;
                    // The note is appended to msg rather than assigned, so it follows any earlier
                    // text in msg.
                    msgModel.msg += "（数据来自Redis缓存-当前页）";


                    // On a hit the totals come from their own keys, written during the same refill
                    // with the same lifetime, so they describe the data as of that refill and not
                    // the current table.
                    msgModel.TotalCount = MySqlDAL.DataHelper.ToInt(RedisBLL.GetValue(this._CustomerCode, totalCountKey));
                    msgModel.TotalPage = MySqlDAL.DataHelper.ToInt(RedisBLL.GetValue(this._CustomerCode, totalPagesKey));

                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // 第二步：缓存未命中，查询当前区域的全量数据
                Hashtable ht_w = new Hashtable();
                // The same conditions as the unpaged list: enabled clients of this customer, with
                // no area condition for "全部".
                ht_w["IsEnable"] = "启用";
                ht_w["CustomerCode"] = this._CustomerCode;
                if (area != "全部"){
                    ht_w["ClientArea"] = area;
                }    

                // TelPerson is included here, so cached pages carry six columns.
                string[] arrColumn = { "ClientNo", "ClientName", "ClientArea", "Address", "TelPerson","TelNo"};
                DataTable fullAreaData = CDAL.CommonSingleTableList("ClientInfo", ht_w, arrColumn);

                // A null table is replaced by an empty one so the row count below is 0 and no page
                // is cached.
                if (fullAreaData == null)
                    fullAreaData = new DataTable();
                // The whole area is loaded and paged in memory; Redis only stores the already
                // sliced pages.
                int totalCount = fullAreaData.Rows.Count; // 该区域的总条数
                // Ceiling division without floating point: 45 rows at 20 per page give (45-1)/20+1
                // = 3 pages, 40 rows give 39/20+1 = 2, and 0 rows give 0.
                int totalPageCount = totalCount == 0 ? 0 : (totalCount - 1) / pageSize + 1; // 该区域的总页数

                // 第三步：分页拆分所有页数据，全量缓存该区域的每一页
                if (totalPageCount > 0)
                {
                    // On a miss every page of the area is written, not only the one requested, so
                    // the following pages for the same area and page size are hits until they
                    // expire.
                    for (int page = 1; page <= totalPageCount; page++) // 遍历该区域所有页码，逐页缓存
                    {
                        // 每页的缓存键名：前缀 + :页码（如ClientInfo_Paged:广州:20:1、ClientInfo_Paged:广州:20:2）
                        string currentKey = $"{baseKeyPrefix}:{page}";

                        // 截取该区域当前页的纯数据（复用DataHelper的GetPagedDataTable方法，确保分页逻辑一致）
                        DataTable pagedData = DataHelper.GetPagedDataTable(fullAreaData, page, pageSize);

                        // Each page is serialized with the same DataTableToJsonWithJsonNet_new
                        // used by the other lists, and all pages share the 120-second lifetime.
                        RedisBLL.SetValue(this._CustomerCode, currentKey, Tools.DataTableToJsonWithJsonNet_new(pagedData), cacheExpireSeconds);
                    }

                    // 缓存该区域的总条数、总页数（120秒过期，与当前区域数据同步）
                    RedisBLL.SetValue(this._CustomerCode, totalPagesKey, totalPageCount.ToString(), cacheExpireSeconds);
                    // Totals are stored only when there is at least one page; an empty area writes
                    // nothing, so each request for it queries the database again.
                    RedisBLL.SetValue(this._CustomerCode, totalCountKey, totalCount.ToString(), cacheExpireSeconds);
                }

                // Totals are set before the range check, so an out-of-range request still reports
                // the real count and page count.
                msgModel.TotalCount = totalCount;
                msgModel.TotalPage = totalPageCount;


                // 第四步：返回当前请求页数据
                if (pageIndex <= totalPageCount)
                {
                    msgModel.msg = $"查询成功（首次查库，已全量缓存所有{totalPageCount}页数据）";
                    msgModel.isok = "ok";
                    // The page is read back from Redis under currentPageCacheKey, which is the key
                    // the loop wrote for page == pageIndex, so the reply goes through the same
                    // JSON as later cache hits.
                    msgModel.result = RedisBLL.GetValue(this._CustomerCode, currentPageCacheKey);
                }
                else
                {
                    // Reached when pageIndex exceeds the page count, including every request for
                    // an area with no rows; a page number with no cache key also always misses, so
                    // such requests query the database each time.
                    msgModel.msg = $"页码{pageIndex}超出总页数{totalPageCount}，无对应数据";
                    msgModel.isok = "fail";
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        /// <summary>
        /// 新建客户
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsonData"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Post_ClientInfo_Insert(string username, string password, string jsonData, string userid)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // The JSON body becomes a ClientInfoModel; a body that cannot be parsed throws and
                // is reported through the catch.
                MySqlDAL.Model.ClientInfoModel clientInfo = Tools.JsonToModel2Single<MySqlDAL.Model.ClientInfoModel>(jsonData);
                //判断该客户是否已存在
                if (DAL.Get_ClientInfo_IsExist(clientInfo.ClientName, userid))
                {
                    // The duplicate-name check is done by DAL.Get_ClientInfo_IsExist with the
                    // client name and the calling user id.
                    msgModel.isok = "fail";
                    msgModel.msg = "新建商家失败,商家名称已存在";
                    msgModel.result = "";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // Any existing client with the same telephone number blocks creation.
                DataTable dt_to = DAL.Get_ClientInfo_ByTel(clientInfo.TelNo);
                if (dt_to != null && dt_to.Rows.Count > 0)
                {
                    // The error text lists every client name already using this number, one per
                    // line, e.g. two matches give the header line followed by two names.
                    string client2 = "该电话已存在以下商家名称\r\n";
                    foreach (DataRow dr in dt_to.Rows)
                    {
                        client2 += MySqlDAL.DataHelper.ToStringNew(dr["ClientName"]) + "\r\n";
                    }
                    msgModel.isok = "fail";
                    msgModel.msg = client2;
                    msgModel.result = "";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // The creator's user row supplies names and codes; if no row comes back, Rows[0]
                // throws and the catch returns the exception message before anything is inserted.
                DataTable dt = DAL.Get_SysUser_info(userid);
                // TrueName is written both as ResponsiblePersonName and AddUserName, and is passed
                // to the follow-up steps.
                string XSUserName = MySqlDAL.DataHelper.ToStringNew(dt.Rows[0]["TrueName"]);
                // CustomerCode and CustomerName for the new row come from the user's row, while
                // the client number below is built and scoped with this._CustomerCode.
                string CustomerCode = MySqlDAL.DataHelper.ToStringNew(dt.Rows[0]["CustomerCode"]);
                string CustomerName = MySqlDAL.DataHelper.ToStringNew(dt.Rows[0]["CustomerName"]);
                Hashtable ht_w = new Hashtable();
                ht_w["CustomerCode"] = this._CustomerCode;
                // The new ClientNo is produced by CommonGetSystemMaxCode over ClientInfo.ClientNo
                // within the current customer, using _CustomerCode + "GK" as prefix; it is
                // assigned onto clientInfo so the follow-up calls see it.
                clientInfo.ClientNo = CDAL.CommonGetSystemMaxCode("ClientInfo", "ClientNo", _CustomerCode + "GK", 5, ht_w, false);
                // Column map for the insert; IsNewAdd is fixed to "是" and AddDate to the server's
                // current time, the other values come from the request or the user row.
                Hashtable ht = new Hashtable
                {
                    ["CustomerCode"] = CustomerCode,
                    ["CustomerName"] = CustomerName,
                    ["ClientNo"] = clientInfo.ClientNo,
                    ["ClientName"] = clientInfo.ClientName,
                    ["ClientArea"] = clientInfo.ClientArea,
                    ["Address"] = clientInfo.Address,
                    ["TelPerson"] = clientInfo.TelPerson,
                    ["TelNo"] = clientInfo.TelNo,
                    ["IsEnable"] = clientInfo.IsEnable,
                    ["ResponsiblePersonName"] = XSUserName,
                    ["IsNewAdd"] = "是",
                    ["PurchasingCycle"] = clientInfo.PurchasingCycle,
                    ["Note"] = clientInfo.Note,
                    ["AddDate"] = DateTime.Now,
                    ["AddUserName"] = XSUserName,
                    ["LongitudeAndLatitude"] = clientInfo.LongitudeAndLatitude,
                    ["DeliveryLineBaseID"] = clientInfo.DeliveryLineBaseID
                };

                // A returned id above 0 counts as success; every follow-up step depends on it.
                if (CDAL.CommonInsert_returnId("ClientInfo", ht) > 0)
                {
                    // The follow-up steps run one after another inside the same try; if one
                    // throws, the client row already exists but the reply becomes a failure with
                    // that exception's message.
                    DAL.Post_ClinetChannel_insert(CustomerCode, clientInfo, XSUserName);
                    msgModel.isok = "ok";
                    // Here msg carries the bare ClientNo and result the human-readable text, the
                    // reverse of how most methods in this class use the two fields.
                    msgModel.msg = clientInfo.ClientNo;
                    msgModel.result = "新建商家成功，商家编号：" + clientInfo.ClientNo;
                    // The raw request JSON is logged as the content of the insert.
                    DAL.Post_SysLog_insert(clientInfo.ClientNo, clientInfo.ClientName, userid, jsonData, "销售新建商家", clientInfo.ClientNo, "插入");

                    // A login account and mobile menu are created only when no account exists yet
                    // for this telephone number; the existence test uses TelNo while the account
                    // insert is given the ClientNo.
                    if (DAL.Get_ClientAccountNo_AccountNoIsExist(clientInfo.TelNo, userid) == false)
                    {
                        DAL.Post_ClientAccountNo_Insert(clientInfo.ClientNo, userid);
                        DAL.Post_Tb_MobileUserMenu_Insert(clientInfo.TelNo, userid, clientInfo.PayType);
                    }
                    // Store setup for the new client uses the customer code from the user row.
                    this.InitClientStoreInfo(clientInfo.ClientNo, CustomerCode, userid);
                    // ApplayID goes through DataHelper.ToInt before the recommendation record is
                    // written.
                    Post_ClientRecommendation(DataHelper.ToInt(clientInfo.ApplayID), XSUserName, clientInfo.ClientNo, CustomerCode);
                    WxHelpBLL wxBLL = new WxHelpBLL();

                    // The WeChat notice for the newly registered client is sent last, after all
                    // database steps have finished.
                    wxBLL.SendMsgWx_AfterClientRegister(this._CustomerCode, clientInfo.ClientNo);
                }
                else
                {
                    msgModel.isok = "fail";
                    msgModel.msg = "新建商家失败";
                    msgModel.result = "";
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        /// <summary>
        /// 获取个人相关的客户资料
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Get_ClientInfo_List_To_Display(string username, string password, string user)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // Same DAL query as the paged variant below, called with an empty name filter and
                // 0 for both skip and page size; how those values are treated is decided in the
                // DAL.
                DataTable dt = DAL.Get_ClientInfo_List_To_Display(user, "", 0, 0);
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                msgModel.isok = "ok";
                msgModel.msg = "";

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        /// <summary>
        /// 获取个人相关的客户资料-分页
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="user"></param>
        /// <param name="clientName"></param>
        /// <param name="SkipSize"></param>
        /// <param name="pagessize"></param>
        /// <returns></returns>
        public string Get_ClientInfo_List_To_Display_fy(string username, string password, string user, string clientName, int SkipSize, int pagessize)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // SkipSize and pagessize are passed through unchanged; unlike the Redis-paged
                // method no page-number conversion happens here.
                DataTable dt = DAL.Get_ClientInfo_List_To_Display(user, clientName, SkipSize, pagessize);
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                msgModel.isok = "ok";
                msgModel.msg = "";

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        //获取个人相关的客户资料
        public string Get_ClientInfo_List_To_Display_fy_New(string username, string password, string XsUserTrueName, string Area, string ClientNo, string TelNo, string IsVis, int PageRow, int PageSize)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // PageRow is passed to the DAL as received, without the +1 applied in
                // Get_ClientInfo_list_ByArea_Paged.
                DataTable dt = DAL.Get_ClientInfo_List_To_Display_New(XsUserTrueName, Area, ClientNo, TelNo, IsVis, PageRow, PageSize);
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                msgModel.isok = "ok";
                msgModel.msg = "";

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        /// <summary>
        /// 获取单个客户记录
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="clientno"></param>
        /// <returns></returns>
        public string Get_ClientInfo_Single(string username, string password, string clientno)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }


                // The single-client lookup is keyed only by clientno; the result is the serialized
                // table.
                DataTable dt = DAL.Get_ClientInfo_Single(clientno);
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                msgModel.isok = "ok";
                msgModel.msg = "";

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

        }





        /// <summary>
        /// 修改客户资料
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public string Post_ClientInfo_Update(string username, string password, string jsonData, string userid)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                MySqlDAL.Model.ClientInfoModel clientInfo = Tools.JsonToModel2Single<MySqlDAL.Model.ClientInfoModel>(jsonData);

                // The row to update is chosen by ClientNo taken from the request body.
                Hashtable ht_w = new Hashtable();
                ht_w["ClientNo"] = clientInfo.ClientNo;

                // Every listed column is overwritten, so a field missing from the JSON writes the
                // model's default value for that property.
                Hashtable ht = new Hashtable();
                ht["ClientName"] = clientInfo.ClientName;
                ht["ClientArea"] = clientInfo.ClientArea;
                ht["Address"] = clientInfo.Address;
                ht["TelPerson"] = clientInfo.TelPerson;
                ht["TelNo"] = clientInfo.TelNo;
                ht["IsEnable"] = clientInfo.IsEnable;
                ht["PurchasingCycle"] = clientInfo.PurchasingCycle;
                ht["Note"] = clientInfo.Note;
                // ModifyTime is the server's current time and ModifyPerson stores the user id,
                // whereas the insert stores the user's true name.
                ht["ModifyTime"] = DateTime.Now;
                ht["ModifyPerson"] = userid;
                ht["DeliveryLineBaseID"] = clientInfo.DeliveryLineBaseID;


                // The copy into store and account tables and the log run only when at least one
                // ClientInfo row changed.
                if (CDAL.CommonUpdate("ClientInfo", ht, ht_w) > 0)
                {

                    msgModel.result = "修改成功";
                    msgModel.isok = "ok";
                    msgModel.msg = "";
                    // The response is already marked ok before the sync; if the sync throws, the
                    // catch overwrites isok and msg but result keeps "修改成功".
                    UpdateClientAllInfo(clientInfo, "商家资料");
                    DAL.Post_SysLog_insert(clientInfo.ClientNo, clientInfo.ClientName, userid, jsonData, "销售修改商家", clientInfo.ClientNo, "修改");
                }
                else
                {
                    msgModel.result = "";
                    msgModel.isok = "fail";
                    msgModel.msg = "修改失败";
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        #region 私有函数
        /// <summary>
        /// Copies changed client details into ClientStore and ClientAccountInfo, both scoped by the
        /// current customer and ClientNo.
        /// </summary>
        private void UpdateClientAllInfo(MySqlDAL.Model.ClientInfoModel clientInfo, string Type)
        {
            // htWhere is reused for both lookups and both updates, and grows by one condition
            // between them.
            Hashtable htWhere = new Hashtable();
            htWhere["CustomerCode"] = this._CustomerCode;
            htWhere["ClientNo"] = clientInfo.ClientNo;
            DataTable dtStore1 = CDAL.CommonSingleTableList("ClientStore", htWhere, null);
            // The store row is updated only when exactly one store matches; a client with no store
            // or several stores is left unchanged.
            if (dtStore1.Rows.Count == 1)
            {
                Hashtable ht = new Hashtable();
                ht["StoreName"] = clientInfo.ClientName;
                ht["StoreUser"] = clientInfo.TelPerson;
                ht["Address"] = clientInfo.Address;
                ht["Area"] = clientInfo.ClientArea;
                ht["Tel"] = clientInfo.TelNo;
                // Client state "启用" maps to store flag "是"; any other state, including null, maps
                // to "否".
                ht["IsEnable"] = (clientInfo.IsEnable == "启用" ? "是" : "否");
                CDAL.CommonUpdate("ClientStore", ht, htWhere);
            }

            // Adding AccountNo narrows the second lookup to the account whose number equals the
            // TelNo from the request; if the telephone number was just changed, an account still
            // under the old number does not match.
            htWhere["AccountNo"] = clientInfo.TelNo;
            DataTable dt_AccountNo = CDAL.CommonSingleTableList("ClientAccountInfo", htWhere, null);
            // As with the store, only a single matching account is updated.
            if (dt_AccountNo.Rows.Count == 1)
            {
                Hashtable ht = new Hashtable();

                ht["ClientName"] = clientInfo.ClientName;
                ht["AccountName"] = clientInfo.TelPerson;
                ht["ClientArea"] = clientInfo.ClientArea;
                ht["Address"] = clientInfo.Address;
                // IsLocked receives IsEnable unchanged, without the "是"/"否" mapping used for the
                // store.
                ht["IsLocked"] = clientInfo.IsEnable;
                CDAL.CommonUpdate("ClientAccountInfo", ht, htWhere);
            }

        }
        #endregion
        /// <summary>
        /// 获取所有地区
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_AreaInfo(string username, string password, string userid)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // The area list comes from DAL.Get_AreaInfo for this user; an empty table is still
                // reported as ok.
                DataTable dt = DAL.Get_AreaInfo(userid);
                msgModel.isok = "ok";
                msgModel.result = Tools.DataTableToJsonWithJsonNet_new(dt);

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }


        /// <summary>
        /// 上传商家照片
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <param name="userid"></param>
        /// <param name="Url"></param>
        /// <returns></returns>
        public string Post_ClientPicture(string username, string password, string ClientNo, string userid, string Url)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }


                // An empty string from Get_ClientPicture means the client has no photo yet, which
                // decides between update and insert.
                string oldUrl = DAL.Get_ClientPicture(ClientNo, userid);
                if (oldUrl != "")
                {//如果老的图片存在
                    //转移图片
                    PathTools.MoveFile(oldUrl);

                    // The old file is moved away before the stored URL is replaced, so the record
                    // never points at a moved file after this step.
                    DAL.Post_ClientPicture_Update(ClientNo, userid, Url);
                    DAL.Post_SysLog_insert(ClientNo, "", userid, Url, "销售-商家照片", ClientNo, "修改");
                }
                else
                {
                    // First photo for this client: a new record is inserted and logged as "新增"
                    // rather than "修改".
                    DAL.Post_ClientPicture_Insert(ClientNo, userid, Url);
                    DAL.Post_SysLog_insert(ClientNo, "", userid, Url, "销售-商家照片", ClientNo, "新增");
                }
                msgModel.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(msgModel);

            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        /// <summary>
        /// 获取指定商家的商家照片
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_ClientPicture_ByClient(string username, string password, string ClientNo, string userid)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                msgModel.isok = "ok";
                // result holds whatever Get_ClientPicture_ByClient returns, without further
                // conversion.
                msgModel.result = DAL.Get_ClientPicture_ByClient(ClientNo, userid);
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }


        /// <summary>
        /// 获取指定商家的对应账号
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TelNo"></param>
        /// <returns></returns>
        public string Get_ClientAccountNo_ByClientNo(string username, string password, string TelNo)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                msgModel.isok = "ok";

                // The account lookup is keyed by the telephone number even though the DAL method
                // name refers to the client number.
                msgModel.result = DAL.Get_ClientAccountNo_ByClientNo(TelNo);
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }


        }


        public string Post_ClientAccountNo_UpdateIsLock(string username, string password, string ClientNo, string TelNo, string userid, string state)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // "开通" creates an account and sets up the store; any other state is passed to the
                // lock update keyed by TelNo.
                if (state == "开通")
                {
                    // Opening an account uses ClientNo and the current customer code; TelNo is not
                    // used on this branch.
                    DAL.Post_ClientAccountNo_Insert(ClientNo, userid);
                    this.InitClientStoreInfo(ClientNo, this._CustomerCode, userid);
                }
                else
                {
                    DAL.Post_ClientAccountNo_UpdateIsLock(TelNo, state);
                }

                // The log records ClientNo, TelNo and state together, e.g.
                // "ClientNo:X;TelNo:Y;state:开通".
                string Conten = "ClientNo:" + ClientNo + ";TelNo:" + TelNo + ";state:" + state;
                DAL.Post_SysLog_insert(ClientNo, "", userid, Conten, "账号信息修改_状态", ClientNo, "修改");
                msgModel.isok = "ok";
                msgModel.result = "";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        /// <summary>
        /// 判断客户能否下单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public string Get_Client_IsCanPutOrder(string username, string password, string ClientNo)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // After a valid credential check the answer is "是" for any ClientNo; no client
                // data is read.
                msgModel.isok = "ok";
                msgModel.result = "是";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }

        //更新商家坐标记录
        public string Update_Clinent_LongitudeAndLatitude(string username, string password, string userid, string ClientNo, string LongitudeAndLatitude)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // More than 0 changed rows counts as success; the coordinates string is stored
                // exactly as given.
                if (DAL.Update_Clinent_LongitudeAndLatitude(ClientNo, LongitudeAndLatitude) > 0)
                {
                    msgModel.result = "修改成功";
                    msgModel.isok = "ok";
                    msgModel.msg = "";
                    // The log names the client inside the content text and leaves the client
                    // fields of the log empty.
                    DAL.Post_SysLog_insert("", "", userid, "修改商家'" + ClientNo + "'的坐标信息为:" + LongitudeAndLatitude, "销售修改商家", "", "修改");
                }
                else
                {
                    msgModel.result = "";
                    msgModel.isok = "fail";
                    msgModel.msg = "修改失败";
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }

            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        public string GetAllAccountInClient(string username, string password, string userid, string ClientNo)
        {
            ReturnModel msgModel = new ReturnModel();
            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // The empty table is replaced at once by the DAL result.
                DataTable data = new DataTable();
                string customerCode = this._CustomerCode;
                data = DAL.GetAllAccountInClient(ClientNo, customerCode);
                // No accounts, or a null result, gives isok "fail" with no message, so callers
                // cannot tell an empty client from a failed lookup by msg.
                if (data == null || data.Rows.Count == 0)
                {
                    msgModel.isok = "fail";
                }
                else
                {
                    msgModel.isok = "ok";
                    msgModel.result = Tools.DataTableToJsonWithJsonNet_new(data);
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (Exception e)
            {
                msgModel.msg = e.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        /// <summary>
        /// 重置账号信息 OpenID、密码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="AccountNo"></param>
        /// <param name="type">类型：OPENID/PASSWORD</param>
        /// <returns></returns>
        public string ResetAccountInfo(string username, string password, string userid, string AccountNo, string type)
        {
            ReturnModel msgModel = new ReturnModel();
            try
            {

                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                string customerCode = this._CustomerCode;

                // "openid" is matched without regard to case; any other value, "PASSWORD" or not,
                // resets the password, and a null type throws and is reported through the catch.
                if (type.ToLower() == "openid")
                {
                    // More than 0 affected rows counts as a successful unbind for this account
                    // within the current customer.
                    if (DAL.RelieveWxOpenid(AccountNo, customerCode) > 0)
                    {
                        msgModel.isok = "ok";
                        // The log's first argument is the customer code, and the content names the
                        // account number.
                        DAL.Post_SysLog_insert(customerCode, "", userid, "解除微信绑定，商家账号：" + AccountNo, "销售修改商家", "", "修改");
                    }
                    else
                    {
                        msgModel.isok = "fail";
                        msgModel.msg = "微信解绑失败";
                    }
                }
                else
                {
                    // Password reset is also scoped by account number and current customer; 0
                    // affected rows reports "重置密码失败".
                    if (DAL.ResetPassword(AccountNo, customerCode) > 0)
                    {
                        msgModel.isok = "ok";
                        DAL.Post_SysLog_insert(customerCode, "", userid, "重置密码，商家账号：" + AccountNo, "销售修改商家", "", "修改");
                    }
                    else
                    {
                        msgModel.isok = "fail";
                        msgModel.msg = "重置密码失败";
                    }
                }

                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (Exception e)
            {
                msgModel.msg = e.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        public string PC_AddClient_InitStoreInfo(string username, string password, string ClientNo, string CustomerCode, string UserID)
        {
            ReturnModel msgModel = new ReturnModel();

            try
            {
                //判断账号 密码是否有效
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }
                // Unlike the other callers of InitClientStoreInfo, this one uses the CustomerCode
                // argument from the request, not this._CustomerCode; its bool result maps directly
                // to ok or fail.
                msgModel.isok = InitClientStoreInfo(ClientNo, CustomerCode, UserID) ? "ok" : "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
        /// <summary>
        /// 商家收藏/移除货物
        /// </summary>
        /// <param name="username">接口用户名</param>
        /// <param name="password">接口密码</param>
        /// <param name="GoodsCode">货物编码</param>
        /// <param name="GoodsName">货物名称</param>
        /// <param name="StoreNo">门店编号</param>
        /// <param name="XSUserID">操作人ID</param>
        /// <param name="OPType">操作类型：新增/删除</param>
        /// <returns>ReturnModel结果</returns>
        public string Post_ClientCommonMod(string username, string password, string GoodsCode, string GoodsName, string StoreNo, string XSUserID, string OPType)
        {
            // Favourites are stored per account, so the store number is first resolved to one of
            // its accounts.
            ReturnModel msgModel = new ReturnModel();
            try
            {
                // 1. 验证接口账号密码合法性
                if (!this.CheckInterfaceUserPassword(username, password))
                {
                    msgModel.msg = "接口账号密码有错";
                    msgModel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(msgModel);
                }

                // 查询门店所有账号列表
                DataTable dtStoreAccount = CDAL.CommonSingleTableList("ClientStoreAccountNo", new Hashtable()
                {
                    ["CustomerCode"] = this._CustomerCode,
                    ["StoreNo"] = StoreNo
                }, null);

                // 校验门店下是否有绑定账号
                if (dtStoreAccount.Rows.Count == 0)
                {
                    // A store without any account fails before any favourite row is touched.
                    return Tools.MD_fail_Return(msgModel, "当前门店未查询到账号");
                }

                // 优先取默认账号，无默认账号则取第一个账号
                string accountNo = dtStoreAccount.Rows[0]["AccountNo"].ToString(); // 默认取第一个
                // The first row whose IsDefault is "是" wins, otherwise the first row stays; e.g.
                // rows A (否), B (是), C (是) pick B.
                foreach (DataRow dr in dtStoreAccount.Rows)
                {
                    if (dr["IsDefault"].ToString() == "是")
                    {
                        accountNo = dr["AccountNo"].ToString();
                        break;
                    }
                }

                // 区分「新增」和「删除」操作
                if (OPType == "新增")
                {
                    // 检查当前账号是否已收藏该货物
                    if (CDAL.CommonIsExist("ClientCommonGoods", new Hashtable()
                    {
                        ["CustomerCode"] = this._CustomerCode,
                        ["AccountNo"] = accountNo,
                        ["GoodsCode"] = GoodsCode
                    }) > 0)
                    {
                        // Adding a goods code that this account already has in ClientCommonGoods
                        // is refused rather than duplicated.
                        return Tools.MD_fail_Return(msgModel, "当前商家已收藏该货物");
                    }

                    // 执行新增收藏逻辑
                    if (new MySqlDAL.CustomerDAL().Post_ClientCommonGoods_Insert(GoodsCode, GoodsName, accountNo, this._CustomerCode, "收藏", StoreNo) > 0)
                    {
                        // MD_OK only fills msgModel; the reply is serialized by the final return
                        // below.
                        Tools.MD_OK(msgModel, "", "收藏成功");
                    }
                    else
                    {
                        return Tools.MD_fail_Return(msgModel, "收藏货物失败");
                    }
                }
                else// 移除收藏逻辑（OPType=删除/移除）
                {
                    // 按条件删除
                    if (CDAL.CommonDeleteByWhere("ClientCommonGoods", new Hashtable()
                    {
                        ["CustomerCode"] = this._CustomerCode,
                        ["AccountNo"] = accountNo,
                        ["GoodsCode"] = GoodsCode
                    }) > 0)
                    {
                        // Any OPType other than "新增" takes this delete branch, so a misspelled add
                        // removes instead.
                        Tools.MD_OK(msgModel, "", "移除收藏成功");
                    }
                    else
                    {
                        // Deleting zero rows, including when the goods were never in the
                        // favourites, is reported as a failure.
                        return Tools.MD_fail_Return(msgModel, "移除收藏失败");
                    }
                }

                // 返回最终结果
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
            catch (System.Exception ee)
            {
                msgModel.msg = ee.Message;
                msgModel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(msgModel);
            }
        }
    }
}
