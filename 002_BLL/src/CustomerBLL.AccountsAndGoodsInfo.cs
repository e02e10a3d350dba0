/*
 * Each public method is an interface endpoint: it checks the interface username and password with
 * CheckInterfaceUserPassword, calls DAL or CDAL, and returns a ReturnModel serialized to JSON,
 * with isok set to "ok" or "fail" and either msg or result filled. Exceptions inside each method
 * are caught and returned as a fail response carrying the exception message, so callers read every
 * outcome from the JSON. The methods cover account addresses, WeChat openid binding and cached
 * WeChat info, menu checks, a bookkeeping record set, common goods, goods pictures and
 * introductions, likes, registration applications and keyword search. The shared _CustomerCode
 * field scopes lookups and fills the customer code on written rows. Bookkeeping methods first turn
 * AccountNo into a ClientNo through DAL.Get_SysUser_info and then work on that merchant's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using MySqlDAL;
using MySqlDAL.Model;
using MySqlDAL.CommonModel;
using MySqlDAL.CustomerModel;
using GoodsDetailsModel = MySqlDAL.CustomerModel.GoodsDetailsModel;
using RdisClass;

namespace BLL
{
    public partial class CustomerBLL
    {
        /// <summary>
        ///获取客户账号下的地址，并返回哪一个是登录的地址，第一个下，本账号主和从地址。第二个：其他账号主和从地址
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="accountNo"></param>
        /// <returns></returns>
        public string Get_Client_AddressByAccount(string username, string password, string accountNo)
        {
            // Each branch below sets isok and then msg or result before the model is serialized.
            ReturnModel ret = new ReturnModel();
            try
            {
                // This credential gate opens every public method here; on failure it returns
                // before any database call.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The rows can belong to several accounts: the loops compare each row's AccountNo
                // with accountNo and split them into the login account's rows and the others.
                DataTable dt = DAL.Get_Client_AddressByAccount(accountNo);
                // A null or empty table is a fail whose message asks for a correct account and
                // password.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.isok = "fail";
                    ret.msg = "请输入正确的账号和密码";
                }
                else
                {
                    #region returnvalue

                    //是否是本人
                    bool bothisOrNo = false;

                    // Every column is a string. IsDisplay is "是" for rows of the login account and
                    // "否" for the others, and CustomerCode comes from _CustomerCode rather than
                    // from the query.
                    DataTable dtReturn = new DataTable();
                    dtReturn.Columns.Add("IsDisplay", typeof(System.String));
                    dtReturn.Columns.Add("Address", typeof(System.String));
                    dtReturn.Columns.Add("ClientNo", typeof(System.String));
                    dtReturn.Columns.Add("ClientName", typeof(System.String));
                    dtReturn.Columns.Add("TelNo", typeof(System.String));
                    dtReturn.Columns.Add("ClientArea", typeof(System.String));
                    dtReturn.Columns.Add("CustomerCode", typeof(System.String));

                    DataRow dr;
                    // First pass: only the login account's rows are collected. Meeting one of its
                    // rows marked "主" stops the pass and switches to the full list below.
                    foreach(DataRow dr1 in dt.Rows)
                    {
                        if (DataHelper.ToStringNew(dr1["AccountNo"]) == accountNo)
                        {
                            // The break fires on the first "主" row of the login account. Rows
                            // already added before it are thrown away by the Clear below, so the
                            // row order in dt does not change the final result.
                            if (DataHelper.ToStringNew(dr1["MajorSub"]) == "主")
                            {
                                bothisOrNo = true;
                                break;
                            }
                            // This row is a non-"主" row of the login account. If no "主" row turns
                            // up, only rows like this are returned, each with IsDisplay "是".
                            dr = dtReturn.NewRow();
                            dr["IsDisplay"] = "是";
                            dr["Address"] = DataHelper.ToStringNew(dr1["Address"]);
                            dr["ClientNo"] = DataHelper.ToStringNew(dr1["ClientNo"]);
                            dr["ClientName"] = DataHelper.ToStringNew(dr1["ClientName"]);
                            dr["TelNo"] = DataHelper.ToStringNew(dr1["TelNo"]);
                            dr["ClientArea"] = DataHelper.ToStringNew(dr1["ClientArea"]);
                            dr["CustomerCode"] = _CustomerCode;
                            dtReturn.Rows.Add(dr);
                        }
                    }

                    // For a main account, every row in dt is returned, including rows of other
                    // accounts.
                    if (bothisOrNo)
                    {
                        // Clear drops the rows gathered before the break so none of them appear
                        // twice.
                        dtReturn.Rows.Clear();
                        foreach (DataRow dr1 in dt.Rows)
                        {
                            
                            dr = dtReturn.NewRow();
                            // Example: login account A has a "主" row and dt holds rows for A, B
                            // and C. The output keeps all three, with A marked "是" and B and C
                            // marked "否".
                            if (DataHelper.ToStringNew(dr1["AccountNo"]) == accountNo)
                            {
                                dr["IsDisplay"] = "是";
                            }
                            else//当前登录账号买的账号就是是否显示改"否"，否则为是,主账号都是是
                            {
                                dr["IsDisplay"] = "否";
                            }
                            dr["Address"] = DataHelper.ToStringNew(dr1["Address"]);
                            dr["ClientNo"] = DataHelper.ToStringNew(dr1["ClientNo"]);
                            dr["ClientName"] = DataHelper.ToStringNew(dr1["ClientName"]);
                            dr["TelNo"] = DataHelper.ToStringNew(dr1["TelNo"]);
                            dr["ClientArea"] = DataHelper.ToStringNew(dr1["ClientArea"]);
                            dr["CustomerCode"] = _CustomerCode;
                            dtReturn.Rows.Add(dr);
                        }
                    }

                    // The result is "ok" even when dtReturn is empty, which happens when no row's
                    // AccountNo equals accountNo exactly.
                    ret.isok = "ok";
                    // The table becomes a JSON string inside result, and ret is serialized again
                    // on return, so callers get JSON nested as a string.
                    ret.result =Tools.DataTableToJsonWithJsonNet_new(dtReturn);
                    #endregion

                }

                return Tools.ModelToJson(ret);

            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller as msg.
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        /// <summary>
        /// Binds an openid to a user for a domain name. Success depends only on DAL reporting more
        /// than zero affected rows.
        /// </summary>
        public string Post_SysUser_BindOpenid(string username, string password, string openid, string userid, string DominName)
        {
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // A count of 0 means no row was changed, and the call is reported as a fail.
                if (DAL.Post_SysUser_BindOpenid(openid, userid, DominName) > 0)
                {
                    ret.isok = "ok";
                    ret.result = "绑定成功";
                    // A log row is written only after a successful bind; its text records the
                    // openid and the domain.
                    DAL.Post_SysLog_insert("", "", userid,
                        "绑定微信，openid:" + openid + ";域名：" + DominName, "客户绑定openid", "", "修改");
                }
                else
                {
                    // On failure the text goes into result, not msg.
                    ret.isok = "fail";
                    ret.result = "绑定失败";
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        /// <summary>
        /// 获取或保存用户的微信信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="type"></param>
        /// <param name="userid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string PostOrGet_UserWxInfo(string username, string password, string type,
            string userid,
            string data)
        {
            // With type "get" the method returns the stored WeChat info; any other value saves
            // data for the account.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                // ht is the row filter, customer code plus account number, and both the read and
                // the update use it.
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["AccountNo"] = userid;
                
                // Only the exact string "get" reads. Null, "set" or any other value takes the
                // update branch.
                if (type == "get")
                {
                    #region get
                    // Only the two columns needed for the freshness check are read.
                    string[] colums = { "WxInfo", "WxInfoLastUpdate" };
                    DataTable dt = CDAL.CommonSingleTableList("ClientAccountInfo", ht, colums);
                    // When no row exists for the account, the response is a fail with "无数据".
                    if (dt.Rows.Count > 0)
                    {
                        // An empty WxInfo counts as no data, even if a timestamp is present.
                        if (DataHelper.ToStringNew(dt.Rows[0]["WxInfo"]) == "")
                        {
                            ret.isok = "fail";
                            ret.msg = "无数据";
                        }
                        else
                        {
                            // Stored info expires 30 days after WxInfoLastUpdate. Info saved 31
                            // days ago gives a date one day before now and is reported as no data.
                            // Info saved 29 days ago is returned.
                            if (DataHelper.ToDateTime(dt.Rows[0]["WxInfoLastUpdate"]).AddDays(30) < DateTime.Now)
                            {
                                ret.isok = "fail";
                                ret.msg = "无数据";
                            }
                            else
                            {
                                ret.isok = "ok";
                                ret.result = DataHelper.ToStringNew(dt.Rows[0]["WxInfo"]);
                            }
                        }
                    }
                    else
                    {
                        ret.isok = "fail";
                        ret.msg = "无数据";
                    }
                    #endregion
                }
                else
                {
                    // ht2 holds the columns to set. Stamping the current time restarts the 30-day
                    // window checked in the get branch.
                    Hashtable ht2 = new Hashtable();
                    ht2["WxInfo"] = data;
                    ht2["WxInfoLastUpdate"] = DateTime.Now;

                    // The update's outcome is not read, so "ok" is returned even if no row matched
                    // the filter.
                    CDAL.CommonUpdate("ClientAccountInfo", ht2, ht);

                    ret.isok = "ok";
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 这个是获取用户菜单信息,如果菜单名称不为空则判断是否有指定的菜单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="menuName"></param>
        /// <returns></returns>
        public string Get_menu_byUserID(string username, string password, string userid,string menuName)
        {
            // With an empty menuName the whole menu list is returned; otherwise the response is
            // "ok" only when the user has that menu.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                // The menu table is loaded once and handed to the private overload, so the check
                // does not query again.
                DataTable dt = DAL.Get_menu_byUserID(userid);
                // Only an exact empty string returns the list. A null menuName goes to the else
                // branch, where the overload treats it as an empty name.
                if (menuName == "")
                {
                    A_ReturnModelInfoWhenDataTable(dt, ret);
                }
                else
                {
                    // Because a DataTable is passed, this call binds to the private three-argument
                    // overload, not to this public method.
                    if (Get_menu_byUserID(menuName, userid, dt) == true)
                    {
                        ret.isok = "ok";
                        ret.result = "ok";
                    }
                    else
                    {
                        // A missing menu gives a fail with no msg.
                        ret.isok = "fail";
                    }

                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// Returns true when a row's MenuName equals menuName exactly. The table is loaded from DAL
        /// only when none is passed in.
        /// </summary>
        private bool Get_menu_byUserID(string menuName,string userid,DataTable dt=null)
        {
            if (dt == null)
                dt = DAL.Get_menu_byUserID(userid);
            // The name is placed inside a DataTable.Select filter, so single quotes are doubled: a
            // name with one apostrophe gets two, which keeps the filter string valid.
            if(dt.Select("MenuName='"+ (menuName ?? "").Replace("'", "''") + "'").Count() > 0)
            {
                return true;
            }
            return false;
        }


        public string ClientPurchaseMoneyRecordBySignleDay(string username, string password,string month,string AccountNo)
        {
            // The caller's account is turned into a merchant ClientNo before the monthly query, so
            // the records read belong to that merchant.
            ReturnModel ret = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                //根据账号获取ClientNo信息
                DataTable dt = DAL.Get_SysUser_info(AccountNo);
                // An account with no user row gives a fail saying that no merchant was found.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.msg = "账号未查询到商家信息";
                    ret.isok = "fail";
                }
                else
                {
                    // When several user rows come back, only the first row's ClientNo is used.
                    string ClientNoINfo = DataHelper.ToStringNew(dt.Rows[0]["ClientNo"]);
                    //sql语句查询数据

                    DataTable dtResult = DAL.ClientPurchaseMoneyRecordBySignleDay(month, ClientNoINfo);
                    // month is passed to DAL as given, and an empty result is still "ok".
                    ret.isok = "ok";
                    ret.result = Tools.DataTableToJsonWithJsonNet_new(dtResult);
                }



                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        //插入记录
        public string Post_ClientMoneyRecord_insert(string username, string password,string TicketCodeDate,string CustomerName,string allMoney, string AccountNo)
        {
            // ClientNo, ClientName and AccountName for the new record are read from the account's
            // user row, not taken from the caller.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                //根据账号获取ClientNo信息
                DataTable dt = DAL.Get_SysUser_info(AccountNo);
                // Without a user row nothing is inserted.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.msg = "账号未查询到商家信息";
                    ret.isok = "fail";
                }
                else
                {
                    // Only the first user row supplies the merchant fields. allMoney stays a
                    // string and goes to DAL unchanged.
                    string ClientNoINfo = DataHelper.ToStringNew(dt.Rows[0]["ClientNo"]);
                    string ClientNamenINfo = DataHelper.ToStringNew(dt.Rows[0]["ClientName"]);
                    string AccountNameNamenINfo = DataHelper.ToStringNew(dt.Rows[0]["AccountName"]); 
                    //插入数据数据
                    if (DAL.Post_ClientMoneyRecord_insert(TicketCodeDate, CustomerName, allMoney, ClientNoINfo, 
                        ClientNamenINfo, AccountNo, AccountNameNamenINfo)>0)
                    {
                        // Success means DAL reported more than zero inserted rows; result is set
                        // to an empty string.
                        ret.isok = "ok";
                        ret.result = "";
                    }
                    else
                    {
                        ret.isok = "fail";
                        ret.msg = "添加信息失败";
                    }
                    
                }

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }


        //获取收款人列表
        public string Get_ClientRecordCustomerList(string username, string password, string AccountNo)
        {
            // Returns the customers this merchant has recorded, found through the account's
            // ClientNo.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                //根据账号获取ClientNo信息
                DataTable dt = DAL.Get_SysUser_info(AccountNo);
                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.msg = "账号未查询到商家信息";
                    ret.isok = "fail";
                }
                else
                {
                    // The list is filtered by the merchant's ClientNo, so accounts of the same
                    // merchant see the same customers.
                    string ClientNoINfo = DataHelper.ToStringNew(dt.Rows[0]["ClientNo"]);
                    //获取该商家已经买过的客户list
                    DataTable dtResult = DAL.Get_ClientRecordCustomerList(ClientNoINfo);
                    ret.isok = "ok";
                    ret.result = Tools.DataTableToJsonWithJsonNet_new(dtResult);

                }



                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        //删除记录
        public string Post_clientRecord_Delete(string username, string password, string AccountNo, string ID)
        {
            // Deletes a bookkeeping record only when it belongs to the caller's merchant, and logs
            // the deleted content.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The record and the account are both loaded so their ClientNo values can be
                // compared.
                DataTable dt = DAL.Get_ClientRecord_ByID(ID);
                DataTable dtUser = DAL.Get_SysUser_info(AccountNo);
                // The record must exist, the account must exist, and the two ClientNo values must
                // match. A record owned by another merchant gets the same "already deleted"
                // message as a missing one.
                if (dt == null || dt.Rows.Count == 0 || dtUser == null || dtUser.Rows.Count == 0 || DataHelper.ToStringNew(dt.Rows[0]["ClientNo"]) != DataHelper.ToStringNew(dtUser.Rows[0]["ClientNo"]))
                {
                    ret.msg = "当前记录已被删除，请重新查询";
                    ret.isok = "fail";
                }
                else
                {
                    // The record is serialized before it is deleted, so the log text keeps what
                    // was removed.
                    string u = Tools.DataTableToJsonWithJsonNet_new(dt);
                    string typeofLike = u;

                    // The log entry is written only when DAL reports at least one deleted row.
                    if (DAL.Post_clientRecord_Delete(ID) > 0)
                    {
                        ret.isok = "ok";
                        ret.result = "";
                        DAL.Post_SysLog_insert("", "", AccountNo, typeofLike, "记账本删除", "", "删除");

                    }
                    else
                    {
                        ret.isok = "fail";
                        ret.msg = "删除失败";
                    }

                }



                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }

        public string Post_ClientCommonGoods_delete(string username, string password, string accountNo, string GoodsCode)
        {
            // The goods row is removed by account number and goods code. When no row matches, the
            // count is 0 and the response is a fail.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                if (DAL.Post_ClientCommonGoods_delete(accountNo, GoodsCode) > 0)
                {
                    ret.isok = "ok";
                    ret.result = "删除成功";
                }
                else
                {
                    ret.msg = "删除失败";
                    ret.isok = "fail";
                }



                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        public string Post_ClientCommonGoods_Insert(string username, string password, string goodsCode,string goodsName, string AccountNO)
        {
            // Adds a goods item to the account's common goods unless it is already there.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                //判断是否已经在，该商品
                if (DAL.Get_ClientCommonGoods_IsExist(goodsCode, AccountNO))
                {
                    // An item already in the account's list is rejected before any insert.
                    ret.msg = "添加失败,当前货物信息已经存在常用货物中";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // New rows carry _CustomerCode, the fixed marker "收藏" and an empty last argument.
                if (DAL.Post_ClientCommonGoods_Insert(goodsCode, goodsName, AccountNO, _CustomerCode,"收藏","") > 0)
                {
                    ret.isok = "ok";
                    ret.result = "添加成功";
                }
                else
                {
                    ret.msg = "添加失败";
                    ret.isok = "fail";
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        public string Get_AllGoodsNotInCommonGoods_byAccountNo(string username, string password, string AccountNO)
        {
            // Lists goods not yet in the account's common goods; an empty table is still "ok".
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The table from DAL is passed straight to the JSON conversion with no row
                // mapping.
                DataTable dtReturn = DAL.Get_AllGoodsNotInCommonGoods_byAccountNo(AccountNO);//结果赋值
                ret.isok = "ok";
                ret.result = Tools.DataTableToJsonWithJsonNet_new(dtReturn);
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取静态页面内容
        /// </summary>
        /// <param name="Sign"></param>
        /// sign为AboutUs关于我们，ActiveProblem活动问题，ActiveRestriction活动限定，EasyToThink易思考，DefinitionOrder定单规则
        /// <returns></returns>
        public string GetHtmlContent(string username, string password, string Userid, string ModuleName, string Sign)
        {
            // Returns stored page content selected by customer code, user, module and sign; the
            // doc comment above lists the sign values.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The customer code comes from the instance field, not from the caller.
                string customerCode = this._CustomerCode;

                ret.isok = "ok";
                // The DAL string goes into result unchanged, with no table conversion.
                ret.result = DAL.GetHtmlContent(customerCode,Userid,ModuleName, Sign);
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取商品图片
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="goodsCode"></param>
        /// <returns></returns>
        public string Get_GoodsImgList(string username, string password, string goodsCode,string userid)
        {
            // Returns the pictures and videos of one goods item as a JSON list.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                // A null table would throw in the loop below; the catch turns that into a fail
                // with the exception text.
                DataTable dt = DAL.Get_GoodsImgList(goodsCode, userid);

                #region 组合model转成json返回
                // Each row becomes a GoodsImgeModel, and the PictureUrl column is exposed as
                // WebUrl.
                List<GoodsImgeModel> list = new List<GoodsImgeModel>();
                GoodsImgeModel model;
                foreach (DataRow dr in dt.Rows)
                {
                    model = new GoodsImgeModel();
                    model.WebUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    model.VideoUrl = DataHelper.ToStringNew(dr["VideoUrl"]);
                    list.Add(model);
                }
                ret.isok = "ok";
                // The list is serialized on its own, then nested as a string inside the outer
                // JSON.
                ret.result = Tools.ModelToJson(list);
                #endregion
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取商品介绍
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="goodsCode"></param>
        /// <returns></returns>
        public string Get_GoodsIntroduce(string username, string password, string goodsCode, string userid)
        {
            // Returns the introduction text of a goods item for a user.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                ret.isok = "ok";
                // The text is returned as DAL gives it; an empty introduction is still "ok".
                ret.result = DAL.Get_GoodsIntroduce(goodsCode, userid);

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取待分享商品图片
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_GoodsAllPicture(string username, string password, string userid)
        {
            // Returns the pictures available for sharing to this user.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }

                DataTable dt = DAL.Get_GoodsAllPicture(userid);
                // No pictures gives a fail with no msg, so callers must check isok, not msg.
                if(dt==null || dt.Rows.Count == 0)
                {
                    ret.isok = "fail";
                }
                else
                {
                    ret.isok = "ok";
                    ret.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                   
                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 更新用户是否赞过商家
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="UserType"></param>
        /// <param name="Userid"></param>
        /// <param name="UseridName"></param>
        /// <param name="LikeType"></param>
        /// <param name="UserLike"></param>
        /// <returns></returns>
        public string Post_UserLikeTable_Modifity(string username, string password, string UserType, string Userid, string UseridName, string LikeType, string UserLike)
        {
            // Creates or updates the user's like record for one like type.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // An empty string from the lookup means no record exists, so the first call
                // inserts and later calls update.
                if (DAL.Get_UserLikeTable(UserType, Userid, LikeType) == "")
                {
                    DAL.Post_UserLikeTable_Insert(UserType, Userid, UseridName, LikeType, UserLike);
                }
                else
                {
                    DAL.Post_UserLikeTable_Update(UserType, Userid, LikeType, UserLike);
                }

                // The insert and update results are not read, so "ok" is returned whenever neither
                // throws.
                ret.isok = "ok";
               
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取用户是否赞过商品
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="UserType"></param>
        /// <param name="Userid"></param>
        /// <param name="LikeType"></param>
        /// <returns></returns>
        public string Get_UserLikeTable(string username, string password, string UserType, string Userid,string LikeType)
        {
            // Reports whether the user has a like record of the given type.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                string likeuser = DAL.Get_UserLikeTable(UserType, Userid, LikeType);
                // An empty lookup result means no record and gives a fail with no msg; any other
                // value is returned as-is in result.
                if(likeuser == "")
                {
                    ret.isok = "fail";
                }
                else
                {
                    ret.isok = "ok";
                    ret.result = likeuser;
                }

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取注册申请信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="openidOrID"></param>
        /// <returns>1:传openid，openid，2：传unionid，优先传openid</returns>
        public string Get_ClientApplayInfo(string username, string password, string openidOrID, string Unionid)
        {
            // Looks up a registration application by openid or unionid and returns the first match
            // as a model.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // This empty table is replaced at once by the DAL result.
                DataTable dt = new DataTable();
                // Both identifiers are handed to DAL; per the doc comment, an openid is preferred
                // when both are given.
                dt = DAL.Get_ClientApplayInfo(openidOrID, Unionid);

                if (dt == null || dt.Rows.Count == 0)
                {
                    ret.isok = "fail";
                    ret.msg = "无信息";
                }
                else
                {
                    ret.isok = "ok";
                    // Only the first matching row is converted, through the model's DataRow
                    // constructor.
                    ClientApplayCheckTableModel model = new ClientApplayCheckTableModel(dt.Rows[0]);
                    ret.result = Tools.ModelToJson(model);
                }


                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
       /// <summary>
       /// 插入注册申请
       /// </summary>
       /// <param name="username"></param>
       /// <param name="password"></param>
       /// <param name="json"></param>
       /// <returns></returns>
        public string Post_ClientApplay_Insert(string username, string password, string json)
        {
            // Saves a registration application from JSON. ID 0 inserts a new application and
            // notifies staff; any other ID updates the existing one.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The JSON is turned into the model. If it yields null, the next line throws and
                // the catch returns a fail.
                ClientApplayCheckTableModel model = Tools.JsonToModel2Single<ClientApplayCheckTableModel>(json);
                // The caller's CustomerCode is replaced by this instance's code before any check
                // or write.
                model.CustomerCode = this._CustomerCode;

                // Only the length is checked: exactly 11 characters passes, whatever they are. A
                // 10-character value is rejected with a request for a correct phone number.
                if (DataHelper.ToStringNew(model.ClientTel).Length != 11)
                {
                    ret.isok = "fail";
                    ret.msg = "请输入正确的手机号，方便客服联系您！";
                    return Tools.ModelToJson(ret);
                }
                // A zero ID marks a new application; a non-zero ID updates an existing row through
                // DAL.
                if (DataHelper.ToInt(model.ID) == 0)
                {
                    // A positive count from the existence check blocks a second application for
                    // the same WeChat user.
                    if (DAL.ClientApplyIsExist(model)>0)
                    {
                        ret.isok = "fail";
                        ret.msg = "当前微信号已存在申请记录，请刷新页面查询";
                    }
                    else
                    {
                        // These are the insert columns. The model's UnionID is stored in
                        // ApplayUnionID, and ApplayTime and CheckState are taken from the caller's
                        // JSON.
                        Hashtable ht2 = new Hashtable();
                        ht2["CustomerCode"] = this._CustomerCode;
                        ht2["ClientName"] = model.ClientName;
                        ht2["ClientArea"] = model.ClientArea;
                        ht2["ClientAddress"] = model.ClientAddress;
                        ht2["ClientTel"] = model.ClientTel;
                        ht2["ClientTelPerson"] = model.ClientTelPerson;
                        ht2["ApplayTime"] = model.ApplayTime;
                        ht2["ApplayOpenid"] = model.ApplayOpenid;
                        ht2["CheckState"] = model.CheckState;
                        ht2["RecommenderID"] = model.RecommenderID;
                        ht2["ApplayUnionID"] = model.UnionID;
                        ht2["RecommenderType"] = model.RecommenderType;
                        // The helper returns the new row's ID; a value above 0 counts as success.
                        int id = CDAL.CommonInsert_returnId("ClientApplayCheckTable", ht2);
                        if (id > 0)
                        {
                            ret.isok = "ok";
                            // The new ID goes back as result so the caller can later update the
                            // application.
                            ret.result = id.ToString();

                            //注册完成后-发消息通知客服
                            WxHelpBLL wxhBLL = new WxHelpBLL();
                            // The notification is sent after ret is already "ok". If it throws,
                            // the catch below changes the response to fail with that message even
                            // though the row was inserted.
                            wxhBLL.SendMsgWx_AfterClientRegister(username, password, id.ToString());
                        }
                        else
                        {
                            ret.isok = "fail";
                            ret.msg = "注册信息提交失败";
                        }
                    }

                }
                else
                {
                    //修改申请信息
                    if (DAL.Post_ClientApply_Update(model) > 0)
                    {
                        // An update success returns "ok" with no result.
                        ret.isok = "ok";
                    }
                    else
                    {
                        ret.isok = "fail";
                        ret.msg = "注册信息修改失败";
                    }

                }
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        public string Get_ClientApplySendMsg_AimUser(string username, string password, string openid)
        {
            // Returns the users targeted by application notifications for an openid, as a JSON
            // table.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                // The empty table is replaced at once by the DAL result.
                DataTable dt = new DataTable();
                dt = DAL.Get_ClientApplySendMsg_AimUser(openid);
                ret.isok = "ok";
                ret.result = Tools.DataTableToJsonWithJsonNet_new(dt);

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        #region 搜索关键字
        /// <summary>
        /// 搜索获取商品
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="Userid"></param>
        /// <param name="KeyWord"></param>
        /// <returns></returns>
        public string Get_GoodsBy_Serach(string username, string password, string Userid, string KeyWord)
        {
            // Searches goods by keyword for a user within the user's area and returns the matches
            // as goods models.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                string customerCode = this._CustomerCode;
                // The user's area is looked up first and passed to the search as a filter.
                string ClientArea = DAL.ClientAreaReturn(Userid);

                //查询之前插入记录
                DAL.InsertClientSearch(customerCode, Userid, KeyWord);

                // The keyword is recorded before this query, so a search is logged even if the
                // query fails.
                DataTable dt = DAL.Get_GoodsBy_Serach(Userid, KeyWord, customerCode, ClientArea);
                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                GoodsDetailsModel model;
                foreach (DataRow dr in dt.Rows)
                {
                    model = new GoodsDetailsModel();
                    // SignID joins goods code, dict code and price with "_". The "0.##" format
                    // trims zeros: code G01, dict D2 and price 12.50 give "G01_D2_12.5", and 12.00
                    // gives "G01_D2_12".
                    model.SignID = DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                    model.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    model.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    model.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    // Search results start with a buy count of 0.
                    model.BuyNumber = 0;
                    // A ProportionValue of 0 is replaced with 1, so callers never receive 0 here.
                    model.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    model.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    model.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    model.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    model.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                    model.Note = DataHelper.ToStringNew(dr["Note"]);

                    list.Add(model);

                }
                // The list is serialized separately and nested as a string in result.
                ret.result = Tools.ModelToJson(list);
                ret.isok = "ok";
                ret.msg = "";
                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        /// <summary>
        /// 获取搜索关键字
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="Userid"></param>
        /// <returns></returns>
        public string Get_History_SerachKeyWord(string username, string password, string Userid)
        {
            // Returns two keyword lists: this user's history and the customer-wide history.
            ReturnModel ret = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret.msg = "接口账号密码有错";
                    ret.isok = "fail";
                    return Tools.ModelToJson(ret);
                }
                string customerCode = this._CustomerCode;
                DataTable dt = new DataTable();
                // Copy detaches the result from any DataSet it belongs to, because a DataTable
                // already in another DataSet cannot be added to dsNew.
                dt = DAL.Get_History_SerachKeyWord(Userid, customerCode).Copy();

                DataTable dt1 = new DataTable();
                // This single-argument overload is scoped only by customer code, so it yields the
                // customer-wide list.
                dt1 = DAL.Get_History_SerachKeyWord(customerCode).Copy();

                // Distinct names tell the two tables apart in the DataSet, and Tables.Add rejects
                // two tables with the same name.
                dt.TableName = "person";
                dt1.TableName = "company";
                DataSet dsNew = new DataSet();
                dsNew.Tables.Add(dt);
                dsNew.Tables.Add(dt1);


                ret.isok = "ok";
                // Both tables are serialized together as one DataSet JSON string.
                ret.result = Tools.DataSetToJson(dsNew);

                return Tools.ModelToJson(ret);
            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
                ret.isok = "fail";
                return Tools.ModelToJson(ret);
            }
        }
        #endregion
    }
}
