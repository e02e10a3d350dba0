/*
 * Business-layer handlers for a customer-facing interface, each returning a JSON envelope with
 * isok, msg and result. Nearly every public handler first calls CheckInterfaceUserPassword, which
 * stores the caller's customer code in _CustomerCode and in the DAL object; later steps, including
 * background tasks, read that shared state. Goods listings map DataTable rows into models and
 * attach an adjusted sales figure. Placing an order writes a header row, then one detail row per
 * purchased item. Unpaid orders also get a Redis key with an expiry, and the expired-key
 * subscription set up in InitReadis routes back into SetTicketCodeState.
 */
using MySqlDAL;
using MySqlDAL.CommonModel;
using MySqlDAL.CustomerModel;
using Newtonsoft.Json.Linq;
using RdisClass;
using StackExchange.Redis;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace BLL
{
    public partial class CustomerBLL
    {
        /// <summary>
        /// Generic data access, used by Post_UploadOrder to insert and update rows by table name
        /// with a Hashtable of column values.
        /// </summary>
        CommonDAL CDAL;
        /// <summary>
        /// Customer queries; after a successful credential check it also carries the caller's
        /// customer code in its _CustomerCode field.
        /// </summary>
        CustomerDAL DAL;

        /// <summary>
        /// Empty until CheckInterfaceUserPassword succeeds; only a matching password replaces it,
        /// and handlers read it after the check, so the check must run first on each call.
        /// </summary>
        string _CustomerCode = "";

        /// <summary>
        /// Each instance builds its own data-access objects, so the customer code copied into DAL
        /// belongs to this instance alone.
        /// </summary>
        public CustomerBLL()
        {
            CDAL = new CommonDAL();
            DAL = new CustomerDAL();
        }
        /// <summary>
        /// Returns true only when the password equals the shared interface password and the
        /// username maps to a non-empty customer code; as a side effect it stores that code on this
        /// instance and on DAL.
        /// </summary>
        private bool CheckInterfaceUserPassword(string username, string password)
        {
            if (password == Tools.InterfacePassword)
            {
                //获取授权码
                _CustomerCode = DAL.CustomerCodeReturn(username);
                // An empty code means the username resolved to no customer, which is treated the
                // same as a wrong password.
                if (_CustomerCode == "")
                {
                    return false;
                }
                else
                {
                    // Later DAL calls on this instance may depend on this value, so it is set here
                    // before any handler issues its queries.
                    DAL._CustomerCode = _CustomerCode; //DAO 层是dll ，所以 只能 重新设计先
                    return true;
                }
            }
            else
                return false;
        }
        /// <summary>
        /// DataTable返回
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="md"></param>
        private void A_ReturnModelInfoWhenDataTable(DataTable dt, ReturnModel md)
        {
            // A null table and a table with zero rows both become "fail" with the no-data message,
            // so callers cannot tell them apart.
            if (dt == null || dt.Rows.Count == 0)
            {
                md.isok = "fail";
                md.msg = "无数据";
            }
            else
            {
                // The whole table is serialized into result as JSON; msg is cleared so a success
                // carries no message text.
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";//调用成功返回"ok"，调用失败返回"fail"
                md.msg = "";
            }
        }

        #region Redis 操作

        /*
          * 实现 当key 过期时，处理相应逻辑的示例 自动到期删除订单
          */
        public RedisInit InitReadis(string _CustomerCode)
        {
            // Any exception while connecting or subscribing is logged and turned into a null
            // return; both callers below check for null before using the result.
            try
            {
                // A fresh wrapper is made per call and tagged with the customer code, while the
                // connection itself lives in the static RedisData._conn.
                RedisInit RR = new RedisInit();
                RR._CustomerCode = _CustomerCode;
                // The expiry subscription is registered only when the static connection is first
                // created, so one subscription serves every later caller in the process.
                if (RedisData._conn == null)
                {
                    RR.InitConn();
                    ISubscriber sub = RedisData._conn.GetSubscriber();
                    // This channel carries key-expired events for database 0; the message payload
                    // is the name of the key that expired, and it is passed on as the ticket key.
                    sub.Subscribe("__keyevent@0__:expired", (channel, notificationType) =>
                    {
                        string newStr = notificationType + " 过期了--" + DateTime.Now.ToString();

                        // 订单到期自动删除处理
                        SetTicketCodeState((string)notificationType);
                    });
                }
                return RR;
            }
            catch (Exception ex)
            {
                Tools.WriteLog(ex.Message, "初始化redis失败");
                return null;
            }
        }
        void RedisSetValue(string key, string value, string CustomerCode)
        {
            // Connecting may also register the expiry subscription on first use, and a failed
            // connection silently skips the write.
            RedisInit RR = InitReadis(CustomerCode);
            if (RR != null)
                RR.SetValueTicketCode(key, value, Tools.RedisExpirationSecond + 20); //多20秒是为了 订单支付后的再进行查询等属性
        }
        public void RedisRemove(string key, string CustomerCode)
        {
            // Removing the key before it expires means no expiry event fires for it, so
            // SetTicketCodeState is not triggered for that key.
            RedisInit RR = InitReadis(CustomerCode);
            if (RR != null)
                RR.RemoveTicketCode(key);
        }
        /// <summary>
        /// Called from the expired-key handler with the expired key's name; failures are only
        /// logged, because nothing waits on this result.
        /// </summary>
        public void SetTicketCodeState(string key)
        {
            try
            {
                // For example, a key "A_B" splits into "A" and "B"; any parts after the second are
                // ignored.
                string[] arr = key.Split('_');
                // A key with no underscore produces one part and is skipped without any update.
                if (arr.Length > 1)
                {
                    // The first part is passed where interface calls take the username, together
                    // with the shared interface password, and the second part is passed as the
                    // final argument.
                    string ss = Post_BatchUpdateOrderState(arr[0], Tools.InterfacePassword, arr[1]);
                    Tools.WriteLog(ss, "[订单过期订阅事件处理返回结果【" + key + "】]");
                }
            }
            catch (Exception ex)
            {
                Tools.WriteLog(ex.Message, "[订单过期订阅事件处理异常【" + key + "】]");
            }
        }
        #endregion

        public string GetQuestionInfo(string username, string password, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                // Failed credentials return at once, so _CustomerCode is read below only after a
                // successful check.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }


                // The customer code comes from the credential check rather than from a parameter.
                string CustomerCode = _CustomerCode;
                DataTable dt = DAL.GetQuestionInfo(CustomerCode);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }
        /// <summary>
        /// 客户获取订单消息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public string GetWxOpneidByClientNoToPushMsg(string username, string password, string ClientNo)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                // Filters only by ClientNo; the customer code from the check is not passed
                // explicitly.
                DataTable dt = DAL.GetWxOpneidByClientNoToPushMsg(ClientNo);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        /// <summary>
        /// 根据客户客户获取客户负责人信息，以推送消息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public string GetClientResponsiblePersonNameOpenid(string username, string password, string ClientNo)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                // Same envelope rules as the other single-table queries: zero rows give "fail"
                // with the no-data message.
                DataTable dt = DAL.GetClientResponsiblePersonNameOpenid(ClientNo);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        public string Get_ParentGoodsCategory_list(string username, string password, string strwhere, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }
                // Unlike A_ReturnModelInfoWhenDataTable, an empty table here still returns "ok"
                // with an empty list in result.
                DataTable dt = DAL.Get_ParentGoodsCategory_list(strwhere, userid);
                List<ParentGoodsCategoryModel> listReturn = new List<ParentGoodsCategoryModel>();
                ParentGoodsCategoryModel submd;
                foreach (DataRow item in dt.Rows)
                {
                    submd = new ParentGoodsCategoryModel();

                    submd.ParentCagegoryID = item["ParentCagegoryID"].ToStringNew();
                    submd.ParentCagegoryName = item["ParentCagegoryName"].ToStringNew();//菜单名称
                    // The icon is always sent as an empty string, whatever the query returned.
                    submd.ImgUrl = "";//菜单图标

                    listReturn.Add(submd);
                }
                md.result = Tools.ModelToJson<ParentGoodsCategoryModel>(listReturn);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        public string Get_GoodsDetail_list(string username, string password, string ParentCagegoryName, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                DataTable dt = new DataTable();
                // An empty name lists every goods row for the user, while any other value, null
                // included, takes the by-name query.
                if (ParentCagegoryName != "")
                {
                    dt = DAL.Get_Goods_list_By_ParentCagegoryName(ParentCagegoryName, userid);
                }
                else
                {
                    dt = DAL.Get_Goods_list_ALL(userid);
                }

                // Sales totals are loaded once and reused for every row instead of querying inside
                // the loop.
                DataTable DTSaleNumber = DAL.GetGoodsSalesVolume();

                List<GoodsDetailsModel> listReturn = new List<GoodsDetailsModel>();
                GoodsDetailsModel submd;
                foreach (DataRow item in dt.Rows)
                {
                    submd = new GoodsDetailsModel();
                    // SignID joins code, spec code and price; "0.##" drops trailing zeros, so a
                    // price of 5.00 gives "GCV0222_SCV1867_5" and 5.50 gives "..._5.5".
                    submd.SignID = item["GoodsCode"].ToStringNew() + "_" + item["DictCode"].ToStringNew() + "_" + item["SaleNewPrice"].ToDecimal().ToString("0.##");
                    submd.CagegoryID = item["CagegoryID"].ToStringNew();
                    submd.CategoryName = item["CategoryName"].ToStringNew();
                    submd.GoodsCode = item["GoodsCode"].ToStringNew();
                    submd.GoodsName = item["GoodsName"].ToStringNew();
                    submd.DictCode = item["DictCode"].ToStringNew();
                    submd.DictContent = item["DictContent"].ToStringNew();
                    submd.SalePrice = item["SaleNewPrice"].ToDecimal();
                    submd.BuyNumber = 0;
                    // Empty keyword and rank values become "0" so clients always receive a value.
                    submd.keyWord = item["KeyWord"].ToStringNew() == "" ? "0" : item["KeyWord"].ToStringNew();
                    submd.sortName = item["Rank"].ToStringNew() == "" ? "0" : item["Rank"].ToStringNew();
                    // A proportion of 0, which includes values that fail to convert, is replaced
                    // by 1.
                    submd.ProportionValue = item["ProportionValue"].ToInt() == 0 ? 1 : item["ProportionValue"].ToInt();
                    submd.Note = item["Note"].ToStringNew();


                    submd.PictureUrl = item["PictureUrl"].ToStringNew();
                    // A non-empty rank price is wrapped in parentheses, so "3.5" becomes "(3.5)".
                    submd.RankPrice = item["RankPrice"].ToStringNew() == "" ? "" : "(" + item["RankPrice"].ToStringNew() + ")";
                    // The displayed sales count is adjusted rather than raw; see
                    // GetGoodsSalesVolume.
                    submd.SaleNumber = GetGoodsSalesVolume(submd.GoodsCode, submd.DictContent, DTSaleNumber);

                    listReturn.Add(submd);
                }
                md.result = Tools.ModelToJson<GoodsDetailsModel>(listReturn);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        /// <summary>
        /// 按照不同的调用方式[客户端自行或者 公共账号为客户-担保退货提交订单]
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ParentCagegoryName"></param>
        /// <param name="clientNo"></param>
        /// <returns></returns>
        public string Get_GoodsDetail_List_Common(string username, string password, string ParentCagegoryName, string clientNo, string accountNo)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }
                DataTable dt = new DataTable();
                // A non-empty account number selects the account-based query, which also filters
                // by ParentCagegoryName; otherwise the client-based query runs and
                // ParentCagegoryName is not used.
                if (DataHelper.ToStringNew(accountNo) != "")
                {
                    dt = DAL.Get_Goods_list_common_By_ParentCagegoryName_accountNo(ParentCagegoryName, accountNo);
                }
                else
                {
                    dt = DAL.Get_Goods_list_common_By_ParentCagegoryName_ClientNo("", clientNo);
                }

                DataTable DTSaleNumber = DAL.GetGoodsSalesVolume();

                List<GoodsDetailsModel> listReturn = new List<GoodsDetailsModel>();
                GoodsDetailsModel model_second;
                foreach (DataRow item in dt.Rows)
                {
                    model_second = new GoodsDetailsModel();
                    model_second.SignID = item["GoodsCode"].ToStringNew() + "_" + item["DictCode"].ToStringNew() + "_" + item["SaleNewPrice"].ToDecimal().ToString("0.##");
                    // Rows with the same code, spec and formatted price collapse to the first one
                    // seen, and this linear search runs once per row.
                    if (listReturn.Where(x => x.SignID == model_second.SignID).FirstOrDefault() != null)
                        continue;
                    model_second.CagegoryID = item["CagegoryID"].ToStringNew();
                    model_second.CategoryName = item["CategoryName"].ToStringNew();
                    model_second.GoodsCode = item["GoodsCode"].ToStringNew();
                    model_second.GoodsName = item["GoodsName"].ToStringNew();
                    model_second.DictCode = item["DictCode"].ToStringNew();
                    model_second.DictContent = item["DictContent"].ToStringNew();
                    model_second.SalePrice = item["SaleNewPrice"].ToDecimal();
                    model_second.BuyNumber = 0;
                    model_second.ProportionValue = item["ProportionValue"].ToInt() == 0 ? 1 : item["ProportionValue"].ToInt();
                    model_second.SaleNumber = GetGoodsSalesVolume(model_second.GoodsCode, model_second.DictContent, DTSaleNumber);
                    model_second.PictureUrl = item["PictureUrl"].ToStringNew();

                    listReturn.Add(model_second);
                }
                md.result = Tools.ModelToJson<GoodsDetailsModel>(listReturn);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }


        /// <summary>
        /// 获取商品的销量
        /// </summary>
        /// <param name="GoodsCode"></param>
        /// <param name="DictContent"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetGoodsSalesVolume(string GoodsCode, string DictContent, DataTable dt)
        {
            /* 
             因产品需求，对配货端生成虚拟的销售单数据。
如果货品的销量大于500，则虚拟量显示为500；
如果货品的销量小于200，则虚拟量等于200＋库中的统计值，
其他情况不作调整。
             */
            int RandomNumber = Tools.GetNumberByGoodsCode(GoodsCode);
            // The base value from GetNumberByGoodsCode is reshaped: 650 becomes 500, 120 becomes
            // 320, and 300 stays 300.
            if (RandomNumber > 500)
            {
                RandomNumber = 500;
            }
            else if (RandomNumber < 200)
            {
                RandomNumber = 200 + RandomNumber;
            }
            // Without a sales table, only the adjusted base value is returned.
            if (dt == null)
                return RandomNumber.ToString();
            // Field<string> requires the GoodsCode and DictContent columns to hold strings; a
            // match needs both code and spec text to be equal.
            DataRow q = dt.AsEnumerable().Where(x => x.Field<string>("GoodsCode") == GoodsCode && x.Field<string>("DictContent") == DictContent).FirstOrDefault();
            if (q == null)
            {
                return RandomNumber.ToString();
            }
            else
            {
                // Recorded quantity is added to the base and rounded by the "0" format; for
                // example, base 320 plus 45.6 gives "366". A DBNull quantity makes Field<decimal>
                // throw.
                return (RandomNumber + q.Field<decimal>("OutTotalQuantity")).ToString("0");
            }
        }

        public string Get_GoodsCategoryByArea(string username, string password, string userid, string ParentCagegoryName)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                // Whatever ClientAreaReturn gives for the user becomes the first filter of the
                // category query; the code from the credential check is not used here.
                string CustomerCode = DAL.ClientAreaReturn(userid);
                DataTable dt = DAL.Get_GoodsCategoryByArea(CustomerCode, ParentCagegoryName);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        /// <summary>
        /// 客户根据类别名称获取商品
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="CategoryName"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_GoodsDetail_ByCategoryName(string username, string password, string CategoryName, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                DataTable dt = new DataTable();
                // Same two-way choice as Get_GoodsDetail_list, but filtered by category name
                // instead of parent category name.
                if (CategoryName != "")
                {
                    dt = DAL.Get_Goods_list_By_ByCategoryName(CategoryName, userid);
                }
                else
                {
                    dt = DAL.Get_Goods_list_ALL(userid);
                }

                DataTable DTSaleNumber = DAL.GetGoodsSalesVolume();

                List<GoodsDetailsModel> listReturn = new List<GoodsDetailsModel>();
                GoodsDetailsModel submd;
                foreach (DataRow item in dt.Rows)
                {
                    submd = new GoodsDetailsModel();
                    submd.SignID = item["GoodsCode"].ToStringNew() + "_" + item["DictCode"].ToStringNew() + "_" + item["SaleNewPrice"].ToDecimal().ToString("0.##");
                    submd.CagegoryID = item["CagegoryID"].ToStringNew();
                    submd.CategoryName = item["CategoryName"].ToStringNew();
                    submd.GoodsCode = item["GoodsCode"].ToStringNew();
                    submd.GoodsName = item["GoodsName"].ToStringNew();
                    submd.DictCode = item["DictCode"].ToStringNew();
                    submd.DictContent = item["DictContent"].ToStringNew();
                    submd.SalePrice = item["SaleNewPrice"].ToDecimal();
                    submd.BuyNumber = 0;
                    submd.keyWord = item["KeyWord"].ToStringNew() == "" ? "0" : item["KeyWord"].ToStringNew();
                    submd.sortName = item["Rank"].ToStringNew() == "" ? "0" : item["Rank"].ToStringNew();
                    submd.ProportionValue = item["ProportionValue"].ToInt() == 0 ? 1 : item["ProportionValue"].ToInt();
                    submd.Note = item["Note"].ToStringNew();


                    submd.PictureUrl = item["PictureUrl"].ToStringNew();
                    submd.RankPrice = item["RankPrice"].ToStringNew() == "" ? "" : "(" + item["RankPrice"].ToStringNew() + ")";
                    submd.SaleNumber = GetGoodsSalesVolume(submd.GoodsCode, submd.DictContent, DTSaleNumber);

                    listReturn.Add(submd);
                }
                md.result = Tools.ModelToJson<GoodsDetailsModel>(listReturn);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
        }

        /// <summary>
        /// 客户下单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ClientNo"></param>
        /// <param name="address"></param>
        /// <param name="StoreNo"></param>
        /// <param name="des"></param>
        /// <param name="userid"></param>
        /// <param name="json">
        /// 下单数据
        /// [{ 'CagegoryID': 'CF8ED8BC31474897B62FEB5C51461D0D', 'CategoryName': '原味糊', 'GoodsCode': 'GCV0222', 'GoodsName': '红薯糊', 'DictCode': 'SCV1867', 'DictContent': '8*100克', 'SalePrice': 5, 'BuyNumber': 0, 'keyWord': '', 'sortName': '', 'ProportionValue': 1, 'PictureUrl': '', 'RankPrice': '', 'SaleNumber': '', 'SignID': 'GCV0222_SCV1867_5' }]
        /// </param>
        /// <returns></returns>
        public string Post_UploadOrder(string username, string password, string ClientNo, string address, string StoreNo, string des, string userid, string json, string TotalServiceCharge, string yeMoney = "", string zkjIDList = "")
        {
            // Empty until a ticket code is generated, so the log written in finally has no ticket
            // code for calls that stop earlier.
            string sys_ticketcode = "";
            ReturnModel md = new ReturnModel();
            // The elapsed time is read in finally and logged in whole seconds.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }
                // Quantities and prices come from the client JSON; an unparsable or empty list is
                // rejected before anything is written.
                List<GoodsDetailsModel> listModel = Tools.JsonToModel2<GoodsDetailsModel>(json);
                if (listModel == null || listModel.Count == 0)
                {
                    md.msg = "提交数据为空";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                //从客户的授权码查询客户数据信息
                WareHouseOrderTicketModel totalMD = new WareHouseOrderTicketModel();
                totalMD.ClientNo = ClientNo;

                // The store lookup uses the customer code set by the credential check; the first
                // matching row supplies area, customer code and client name for the header.
                DataTable storedt = GetSingleStoreDetailByStoreNo(StoreNo, this._CustomerCode);
                if (storedt == null || storedt.Rows.Count == 0)
                {
                    md.msg = "下单失败";
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }
                // Only the first row is used if the store lookup returns several.
                DataRow pdr = storedt.Rows[0];
                totalMD.ClientArea = pdr["Area"].ToString();
                totalMD.Address = address;
                totalMD.CustomerCode = pdr["CustomerCode"].ToString();
                totalMD.ClientName = pdr["ClientName"].ToString();

                //判断区域信息
                var berv = IsCanPlaceOrder_Area(_CustomerCode, userid);
                // The area check returns a pair: whether ordering is allowed and the message to
                // send back when it is not.
                bool IsCanPlaceOrder = berv.Item1;
                string CanPlaceOrder_msg = berv.Item2;
                if (!IsCanPlaceOrder)//下单区域不在预设配置文件中
                {
                    md.msg = CanPlaceOrder_msg;
                    md.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(md);
                }

                totalMD.TicketType = "客户自下单";
                totalMD.State = "未处理";
                totalMD.AddDate = DateTime.Now.ToString();
                totalMD.AddName = userid;
                totalMD.AddTime = DateTime.Now.ToString();
                totalMD.Note = des;
                // Every submitted line counts toward the totals; for example, 3 at 5 and 2 at 10
                // give quantity 5 and amount 35.
                totalMD.TotalQty = listModel.Sum<GoodsDetailsModel>(x => x.BuyNumber).ToString();//总数量
                totalMD.TotalSaleAmount = listModel.Sum(x => x.BuyNumber * x.SalePrice).ToString();//总销售金额

                // 服务费，含担保模块，全部在业务端实现
                if (DataHelper.ToDecimal(TotalServiceCharge) == decimal.Zero)
                {
                    // A supplied fee that converts to zero is replaced by a computed fee, and the
                    // recomputation is logged with the request JSON.
                    TotalServiceCharge = GET_ComputeServiceFee(userid, ClientNo, listModel).ToString();
                    Tools.WriteLog("触发服务费重新计算[客户]：ClientNo=" + ClientNo + "&ClientName=" + totalMD.ClientName + "&userid=" + userid + "&json=" + json + "&TotalServiceCharge=" + TotalServiceCharge, "");
                }
                DAL hi = new DAL();
                totalMD.TotalServiceCharge = TotalServiceCharge; //服务费
                // The amount due is the sale amount minus the service fee; with 35 and a fee of 2,
                // TotalMoney is 33.
                totalMD.TotalMoney = (totalMD.TotalSaleAmount.ToDecimal() - totalMD.TotalServiceCharge.ToDecimal()).ToString();//总应付金额

                // Both ticket codes are generated before the insert; TicketCode is the key later
                // used for detail rows, Redis and the void update.
                totalMD.TicketCode = hi.Get_TicketCode();
                totalMD.TicketCodeTic = hi.Create_WareHouseOrderTicket_TicketCode_CustomerCode(_CustomerCode);
                sys_ticketcode = totalMD.TicketCode;
                totalMD.ResponsiblePersonName = DAL.GetClientResponsiblePersonName(totalMD.ClientNo);
                totalMD.BalanceOffsetMoney = 0;
                totalMD.DeductionVolumeMoney = 0;

                
                // The header row is written as column-name/value pairs; the keys must match the
                // WareHouseOrderTicket column names.
                Hashtable tbn = new Hashtable();
                tbn["AddDate"] = totalMD.AddDate;
                tbn["TicketCode"] = totalMD.TicketCode;
                tbn["TicketCodeTic"] = totalMD.TicketCodeTic;
                tbn["CustomerCode"] = totalMD.CustomerCode;
                tbn["CustomerName"] = totalMD.CustomerName;
                tbn["ClientNo"] = totalMD.ClientNo;
                tbn["ClientName"] = totalMD.ClientName;
                tbn["ClientArea"] = totalMD.ClientArea;
                tbn["Address"] = totalMD.Address;
                tbn["TicketType"] = totalMD.TicketType;
                tbn["TotalQty"] = totalMD.TotalQty;
                tbn["TotalSaleAmount"] = totalMD.TotalSaleAmount;
                tbn["TotalServiceCharge"] = totalMD.TotalServiceCharge;
                // At creation the true service charge equals the charged fee, and the discount
                // amount equals the sale amount.
                tbn["TotalTrueServiceCharge"] = totalMD.TotalServiceCharge;
                tbn["TotalDiscountAmount"] = totalMD.TotalSaleAmount;
                tbn["TotalMoney"] = totalMD.TotalMoney;
                tbn["State"] = totalMD.State;
                tbn["AddName"] = totalMD.AddName;
                tbn["AddTime"] = totalMD.AddTime;
                tbn["Note"] = totalMD.Note;
                tbn["ResponsiblePersonName"] = totalMD.ResponsiblePersonName;
                tbn["BalanceOffsetMoney"] = totalMD.BalanceOffsetMoney;
                tbn["DeductionVolumeMoney"] = totalMD.DeductionVolumeMoney;
                tbn["StoreNo"] = StoreNo;

                // A true result makes the order cash on delivery; any other result makes it an
                // online-payment order that must be paid before it expires.
                bool IsFinishNow = Get_menu_byUserID("货到付款", userid, null); //该用户的菜单信息
                //默认在线付款
                if (!IsFinishNow)//如果是在线付款
                {
                    tbn["PayIsFinish"] = "待支付";
                    // The stored expiry uses RedisExpirationSecond, while the Redis key set later
                    // lives 20 seconds longer.
                    tbn["ExpirationTime"] = DateTime.Now.AddSeconds(Tools.RedisExpirationSecond);
                }

                // Detail rows are written only after the header insert reports at least one
                // affected row.
                if (CDAL.CommonInsert("WareHouseOrderTicket", tbn) > 0)
                {
                    // The category table is loaded once and searched for each line to fill in
                    // parent category name and ID.
                    DataTable dt_totalPd = DAL.Get_GoodsCategory_list();

                    List<ClientPurchaseCarTableModel> listPurchaseClear = new List<ClientPurchaseCarTableModel>(); //购物车要清除的内容

                    WareHouseOrderTicketDetailModel u;
                    foreach (GoodsDetailsModel item in listModel)
                    {
                        // Lines with zero or negative quantity are left out of the detail rows and
                        // the cart clearing.
                        if (item.BuyNumber <= 0)
                            continue;
                        u = new WareHouseOrderTicketDetailModel();
                        u.TicketCode = totalMD.TicketCode;
                        u.GoodsCode = item.GoodsCode;
                        u.GoodsName = item.GoodsName;
                        // The same category table is scanned twice per line, once for the parent
                        // name and once for its ID.
                        u.ParentCagegoryName = Get_ParentGoodsCategory(item.CategoryName, false, dt_totalPd);
                        u.ParentCagegoryID = Get_ParentGoodsCategory(item.CategoryName, true, dt_totalPd);
                        u.CagegoryID = item.CagegoryID;
                        u.CategoryName = item.CategoryName;
                        u.SpecificationID = item.DictCode;
                        u.DictContent = item.DictContent;
                        u.Quantity = item.BuyNumber.ToString();
                        u.SalePrice = item.SalePrice.ToString();
                        u.SaleAmount = (item.BuyNumber * item.SalePrice).ToString(); //小计
                        u.DiscountPrice = item.SalePrice.ToString();
                        u.DiscountAmount = (item.BuyNumber * item.SalePrice).ToString();


                        DAL DO = new DAL();
                        // The balance price is looked up for each line with a new DAL object,
                        // keyed by this customer's code and the goods code.
                        u.Buyprice = DO.GetGoodsBalancePrice(_CustomerCode, item.GoodsCode); //参见数据中脚本调用等情况

                        // Each detail is written on its own; on the first failure the loop stops
                        // and the order is abandoned.
                        if (DAL.Post_WareHouseOrderTicketDetail_Insert(u) > 0)
                        {
                            listPurchaseClear.Add(new ClientPurchaseCarTableModel()
                            {
                                CustomerCode = totalMD.CustomerCode,
                                GoodsCode = u.GoodsCode,
                                userid = userid,
                                SpecificationID = u.SpecificationID,
                                GoodsName = u.GoodsName
                            });
                        }
                        else
                        {
                            // The header is located by customer code and ticket code and marked
                            // void with a reason, rather than deleted.
                            Hashtable up = new Hashtable();
                            up["CustomerCode"] = totalMD.CustomerCode;
                            up["TicketCode"] = sys_ticketcode;

                            Hashtable tbwhn = new Hashtable();
                            tbwhn["Auditor1Result"] = "详单插入失败自动作废";
                            tbwhn["State"] = "已作废";
                            CDAL.CommonUpdate("WareHouseOrderTicket", tbwhn, up);
                            md.isok = "fail";
                            md.msg = "下单失败，货物保存失败";
                            return Tools.ModelToJson<ReturnModel>(md);
                        }
                    }

                    // Cart clearing and common-goods bookkeeping run in the background after all
                    // details are saved, so the response does not wait for them and their errors
                    // are not reported.
                    Task.Run(() =>
                    {
                        foreach (ClientPurchaseCarTableModel item in listPurchaseClear)
                        {
                            DAL.Post_ClientPurchaseCarTable_delete(item.CustomerCode, item.userid, item.GoodsCode, item.SpecificationID);
                            // A product is added to the user's common goods only if it is not
                            // already recorded there.
                            if (!DAL.Get_ClientCommonGoods_IsExist(item.GoodsCode, item.userid))
                            {
                                DAL.Post_ClientCommonGoods_Insert(item.GoodsCode, item.GoodsName, userid, _CustomerCode, "购买", StoreNo);
                            }
                        }
                    });

                    md.isok = "ok";
                    // On success msg carries the amount due rather than text, and result carries
                    // the success text followed by the ticket code.
                    md.msg = totalMD.TotalMoney; //应付款
                    md.result = "下单成功" + totalMD.TicketCode;

                    if (!IsFinishNow)  //不是及时处理  redis 计时
                    {
                        // Only unpaid online orders get a Redis key; its expiry is 20 seconds
                        // longer than ExpirationTime, and the expired-key subscription from
                        // InitReadis handles the key when it lapses.
                        RedisBLL.SetValue(_CustomerCode, totalMD.TicketCode, totalMD.TicketCode, Tools.RedisExpirationSecond + 20);
                    }
                    // 推送消息给相关人员 T
                    Task.Run(() =>
                    {
                        // The message push runs in the background with the same credentials, so a
                        // push failure does not change the response.
                        WxHelpBLL w = new WxHelpBLL();
                        w.SendMsgWx_AfterPurchaseGoods(username, password, totalMD.TicketCode, userid, "商家", "下单");
                    });
                }
                else
                {
                    md.isok = "fail";
                    md.msg = "下单失败，总单保存失败";
                }
                return Tools.ModelToJson<ReturnModel>(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(md);
            }
            finally
            {
                // The finally block runs on every path, including the early credential and
                // validation returns.
                sw.Stop();
                // The log is written in the background and records the elapsed time, the request
                // JSON, the fee (after any recomputation), the serialized response and the ticket
                // code.
                Task.Run(() =>
                {
                    DAL DD = new DAL();
                    // Whole seconds come from integer division, so 2500 ms is logged as 2.
                    DD.Post_SysLog_insert(ClientNo, "", userid, string.Format("用时【{0}秒】", sw.ElapsedMilliseconds / 1000) + json + "&TotalServiceCharge=" + TotalServiceCharge + "【" + Tools.ModelToJson<ReturnModel>(md) + "】", "客户自下单", sys_ticketcode, "插入");
                });
            }
        }
        /// <summary>
        /// Returns the parent category ID when isID is true and the parent name otherwise, for the
        /// row whose CategoryName matches.
        /// </summary>
        private string Get_ParentGoodsCategory(string CategoryName, bool isID, DataTable dt)
        {
            string CategoryParentName = "";
            // Every row is scanned without stopping early, so when several rows match, the last
            // one wins.
            foreach (DataRow item in dt.Rows)
            {
                if (item["CategoryName"].ToString() == CategoryName)
                {
                    if (isID)
                        CategoryParentName = item["ParentCagegoryID"].ToString();
                    else
                        CategoryParentName = item["ParentCagegoryName"].ToString();
                }
            }
            // If no row matches, the result is an empty string, which is then stored on the detail
            // row as is.
            return CategoryParentName;
        }
    }
}
