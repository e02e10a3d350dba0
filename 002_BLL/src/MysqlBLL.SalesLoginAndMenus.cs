/*
 * Serves a sales mobile client through the partial MysqlBLL class. It rewrites a sales order's
 * detail lines, handles sales-user login and openid lookup and binding, builds menus with badge
 * numbers, saves common-use menus, and answers collection queries and posts charges. Every public
 * method first checks the interface account with CheckInterfaceUserPassword, then calls DAL or
 * CDAL. Each one fills a ReturnModel and returns it serialized by Tools.ModelToJson, and a caught
 * exception puts its message in msg with isok set to fail. Menu building calls JBNumber_Get once
 * per menu row; that method dispatches on the row's TaskName to a JB_ helper or DAL counter and
 * caps the number at 99.
 */
using MySqlDAL;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// java接口业务逻辑处理类
    /// </summary>
    public partial class MysqlBLL
    {
        #region 订单相关

        /// <summary>
        /// 修改订单
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ticketCode"></param>
        /// <param name="des"></param>
        /// <param name="userid"></param>
        /// <param name="json"></param>
        /// <param name="TotalServiceCharge"></param>
        /// <returns></returns>
        public string Post_UploadOrder_OrderUpdate(string username, string password, string ticketCode,
            string des, string userid, string json, string TotalServiceCharge)
        {
            // Every exit path serializes this one model: early returns, the normal end and the
            // catch block.
            ReturnModel result = new ReturnModel();
            try
            {
                // The interface account is checked before the JSON is parsed, so a bad account
                // returns fail without reading or writing any order data.
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    result.msg = "接口账号密码有错";
                    result.isok = ApiCommon.fail;
                    return Tools.ModelToJson(result);
                }

                // Each deserialized line supplies BuyNumber, SalePrice and DiscountPrice. These
                // feed both the header totals below and the per-line detail rows.
                List<GoodsDetailsModel> list = Tools.JsonToModel2<GoodsDetailsModel>(json);

                //开始更新
                if (!DAL.Get_WareHouseOrderTicket_state(ticketCode))
                {
                    // Reached when Get_WareHouseOrderTicket_state returns false for the ticket.
                    // Nothing is deleted or updated, and no log entry is written on this path.
                    result.msg = "单据状态已变更";
                    result.isok = ApiCommon.fail;
                    return Tools.ModelToJson(result);
                }
                // Totals come from the submitted lines only. For example, lines (BuyNumber 2,
                // DiscountPrice 5) and (3, 4) give totalquantity 5 and SaleAmount 2×5 + 3×4 = 22.
                // An empty list sums to 0 for both.
                string totalquantity = list.Sum(x => x.BuyNumber).ToString();
                string SaleAmount = list.Sum(x => x.BuyNumber * x.DiscountPrice).ToString();//折扣价合计作为总销售金额

                // TotalMoney is the discount-price total minus the service charge. With SaleAmount
                // 22 and TotalServiceCharge "2" it becomes 20.
                string TotalMoney = (DataHelper.ToDecimal(SaleAmount) - DataHelper.ToDecimal(TotalServiceCharge)).ToString();

                // Statements are queued in this order: delete all detail rows of the ticket,
                // update the header, then one insert per submitted line. The whole list goes to
                // CDAL.CommonTranBathSql in one call. The header update writes the same
                // discount-price total into both TotalSaleAmount and TotalDiscountAmount, and
                // stores the raw TotalServiceCharge in TotalTrueServiceCharge.
                List<string> sqlist = new List<string>();
                //先删除明细
                sqlist.Add("delete from WareHouseOrderTicketDetail where TicketCode='" + EscapeSqlValue(ticketCode) + "'");
                //再新增

                //修改运费
                sqlist.Add(string.Format("update WareHouseOrderTicket set TotalQty='{0}',TotalSaleAmount='{1}',Note='{2}',TotalDiscountAmount='{3}',ModName='{4}',ModTime='{5}',TotalMoney='{6}',TotalTrueServiceCharge='{7}' where TicketCode='{8}'",
                    totalquantity, SaleAmount, EscapeSqlValue(des), SaleAmount, EscapeSqlValue(userid), DateTime.Now, TotalMoney, EscapeSqlValue(TotalServiceCharge), EscapeSqlValue(ticketCode)
                    ));

                // The category list is loaded once here and passed into every
                // Get_ParentGoodsCategory call in the loop, instead of being fetched per line.
                var allCategorylist = DAL.Get_GoodsCategory_list();
                Hashtable ht = new Hashtable();
                foreach (GoodsDetailsModel model in list)
                {
                    // One Hashtable is reused for all lines. Clearing it first means no key from
                    // the previous line survives, and CommonInsert_ReturnSql turns its current
                    // contents into SQL before the next Clear.
                    ht.Clear();
                    ht["TicketCode"] = ticketCode;
                    ht["GoodsCode"] = model.GoodsCode;
                    ht["GoodsName"] = model.GoodsName;
                    // The same helper resolves the parent category: false selects the parent's
                    // name, true (next line) its ID, both from the line's CategoryName.
                    ht["ParentCagegoryName"] = Get_ParentGoodsCategory(model.CategoryName, false, allCategorylist);
                    ht["ParentCagegoryID"] = Get_ParentGoodsCategory(model.CategoryName, true, allCategorylist);
                    ht["CagegoryID"] = model.CagegoryID;
                    ht["CategoryName"] = model.CategoryName;
                    ht["SpecificationID"] = model.DictCode;
                    ht["DictContent"] = model.DictContent;
                    ht["Quantity"] = model.BuyNumber.ToString();
                    ht["SalePrice"] = model.SalePrice.ToString();
                    ht["DiscountPrice"] = model.DiscountPrice.ToString();
                    // SaleAmount is priced at list price and DiscountAmount at discount price. For
                    // BuyNumber 2, SalePrice 6 and DiscountPrice 5 the row stores 12 and 10.
                    ht["SaleAmount"] = (model.BuyNumber * model.SalePrice).ToString();
                    ht["DiscountAmount"] = (model.BuyNumber * model.DiscountPrice).ToString();
                    // The balance price is looked up per goods code for the customer held in
                    // _CustomerCode.
                    ht["Buyprice"] = DAL.GetGoodsBalancePrice(_CustomerCode, model.GoodsCode);
                    sqlist.Add(CDAL.CommonInsert_ReturnSql("WareHouseOrderTicketDetail", ht));
                }

                // The outcome message depends only on the boolean returned by the batch call. The
                // success text includes the ticket code.
                if (CDAL.CommonTranBathSql(sqlist))
                {
                    string result2 = "修改订单成功,订单号为:" + ticketCode;
                    Tools.MD_OK(result, result2, "");
                }
                else
                {
                    Tools.MD_fail(result, "修改订单失败", "");
                }
                // The log is written after both the success and the failure branch. It is skipped
                // only by the early returns or an exception thrown before this point. Its content
                // is the raw JSON with the service charge appended.
                DAL.Post_SysLog_insert("", "", userid, json + "&TotalServiceCharge=" + TotalServiceCharge
                    , "销售修改", ticketCode, SysLogEventType.修改);

            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller as msg.
                result.msg = ex.Message;
                result.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(result);
        }

        /// <summary>
        /// 转义SQL字符串中的特殊字符（SQL Server 只需双写单引号，反斜杠不是转义符）
        /// </summary>
        static string EscapeSqlValue(string value)
        {
            // Null passes through unchanged. Otherwise each single quote is doubled, so it's
            // becomes it''s inside a quoted SQL literal.
            if (value == null) return null;
            return value.Replace("'", "''");
        }

        #endregion

        #region 销售登录和绑定openid

        #region 登录相关


        /// <summary>
        /// 销售登录验证
        /// </summary>
        public string UserLoginVis(string username, string password, string UserID, string UserPwd)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // The DAL matches on UserID and UserPwd. A null or empty table is treated as no
                // matching account.
                DataTable dt = DAL.UserLoginVis(UserID, UserPwd);

                if (dt == null || dt.Rows.Count == 0)
                {
                    rm.isok = ApiCommon.fail;
                    rm.msg = "请输入正确的账号和密码";
                }
                else
                {
                    // A boolean column's ToString renders "True", so only that exact text counts
                    // as locked. Any other value, including DBNull, which renders as an empty
                    // string, is treated as unlocked.
                    if (dt.Rows[0]["IsLocked"].ToString() == "True")
                    {
                        rm.isok = ApiCommon.fail;
                        rm.msg = "该账号已被锁";
                    }
                    else
                    {
                        rm.isok = ApiCommon.OK;
                        // The user model is serialized into rm.result and rm is serialized again,
                        // so the client receives a JSON string nested inside JSON. The row's
                        // UserName column is mapped to UserID, and TrueName to UserName.
                        SysUserModel m = new SysUserModel();
                        m.openid = dt.Rows[0]["Openid"].ToString();
                        m.UserID = dt.Rows[0]["UserName"].ToString();
                        m.UserName = dt.Rows[0]["TrueName"].ToString();
                        rm.result = Tools.ModelToJson(m);
                    }
                }
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 根据OPENID查询销售信息
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public string Get_SysUser_byOpenid(string username, string password, string openid)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // Same lookup and lock check as login, but keyed only on openid. An unknown openid
                // returns the same message as wrong credentials.
                DataTable dt = DAL.Get_SysUser_byOpenid(openid);

                if (dt == null || dt.Rows.Count == 0)
                {
                    rm.isok = ApiCommon.fail;
                    rm.msg = "请输入正确的账号和密码";
                }
                else
                {
                    if (dt.Rows[0]["IsLocked"].ToString() == "True")
                    {
                        rm.isok = ApiCommon.fail;
                        rm.msg = "该账号已被锁";
                    }
                    else
                    {
                        // Unlike the login result, this model leaves openid unset and returns only
                        // UserID and UserName.
                        SysUserModel m = new SysUserModel();
                        m.UserID = dt.Rows[0]["UserName"].ToString();
                        m.UserName = dt.Rows[0]["TrueName"].ToString();
                        rm.isok = ApiCommon.OK;
                        rm.result = Tools.ModelToJson(m);
                    }
                }

            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 绑定OPENID
        /// </summary>
        public string Post_SysUser_BindOpenid(string username, string password, string openid, string userid)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }

                // Success is decided by the affected-row count from the DAL: any positive count is
                // OK, zero means fail.
                if (DAL.Post_SysUser_BindOpenid(openid, userid) > 0)
                {
                    rm.isok = ApiCommon.OK;
                    // The binding outcome text is placed in result rather than msg, on both
                    // branches.
                    rm.result = "绑定成功";
                    // The log entry records the openid and is written only when the binding
                    // affected at least one row.
                    DAL.Post_SysLog_insert("", "", userid, "绑定微信，openid:" + openid, SysLogType.销售绑定openid, "", SysLogEventType.修改);
                }
                else
                {
                    rm.isok = ApiCommon.fail;
                    rm.result = "绑定失败";
                }
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);



        }

        #endregion

        #region 菜单相关

        /// <summary>
        /// 获取销售手机端菜单
        /// </summary>
        public string Get_menu_byUserID(string username, string password, string userid)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }

                // The menu names become one comma-separated string. Rows A, B and C give "A,B,C",
                // and an empty table gives OK with an empty string.
                DataTable dt = DAL.Get_menu_byUserID(userid);
                string menu = "";
                foreach (DataRow dr in dt.Rows)
                {
                    // The first name is added without a separator so the string never starts with
                    // a comma.
                    if (menu == "")
                    {
                        menu = menu + DataHelper.ToStringNew(dr["MenuName"]);
                    }
                    else
                    {
                        menu = menu + "," + DataHelper.ToStringNew(dr["MenuName"]);
                    }
                }

                rm.isok = ApiCommon.OK;
                rm.result = menu;
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 新获取手机端菜单和菜单数量
        /// </summary>
        public string Get_MobileMenu_ByUserID(string username, string password,string userid)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }

				// The customer code is read from the instance once and used for the menu query,
				// the common-use lookup and every badge calculation below.
				var CustomerCode = _CustomerCode;
				DataTable dt = DAL.Get_MobileMenu_ByUserID(CustomerCode,userid);
                // A null or empty menu table skips all processing and returns the no-permission
                // message.
                if (dt != null && dt.Rows.Count > 0)
                {
                    //获取常用菜单
                    string[] commonMenuID = new string[100];
                    // The user's common-use menu IDs are stored as one comma-separated string, the
                    // same format Post_MobileMenu_UserCommonUse saves.
                    string commonnnn = DAL.MobileMenu_UserCommonUse_Get(CustomerCode,userid);
                    // The string is split only when it is non-empty.
                    if (commonnnn != "")
                    {
                        commonMenuID = commonnnn.Split(',');
                    }

                    List<MobileMenuXSModel> list = new List<MobileMenuXSModel>();
                    MobileMenuXSModel m;
                    string _IsCUse = "否";
                    foreach (DataRow dr in dt.Rows)
                    {
                        _IsCUse = "否";
                        // The Length check stops marking anything when the user has no saved list.
                        // Contains compares whole IDs, so a saved "3,12" marks MenuID 12 but not
                        // 1.
                        if (commonnnn.Length>0 && commonMenuID.Contains(dr["MenuID"].ToString()))
                        {
                            _IsCUse = "是";
                        }
                        // Rows are grouped by ParentName. The first row with a new parent creates
                        // the group and fixes its ParentSort; later rows with that parent only
                        // append children. Groups appear in the order their parent first occurs in
                        // the table, and the sort values are returned to the client rather than
                        // applied here.
                        var temp = list.Where(x => x.ParentName == dr["ParentName"].ToString()).FirstOrDefault();
                        if (temp == null)
                        {
                            m = new MobileMenuXSModel();
                            m.ChildList = new List<MobileMenuXSModel_Child>();
                            m.ParentName = dr["ParentName"].ToString();
                            m.ParentSort = DataHelper.ToInt(dr["ParentSort"]);
                            // ImageUrl is built from "/UploadFile/" plus the row's ImageUrl column
                            // through PathTools.GetHttpUrl. JBNumber runs a separate badge count
                            // for each child row.
                            m.ChildList.Add(new MobileMenuXSModel_Child
                            {
                                MenuName = dr["MenuName"].ToString(),
                                ChildSort = DataHelper.ToInt(dr["ChildSort"]),
                                ImageUrl = OnlinePay.PathTools.GetHttpUrl("/UploadFile/" + dr["ImageUrl"].ToString()),
                                ViewUrl = dr["ViewUrl"].ToString(),
                                MenuID = dr["MenuID"].ToString(),
                                IsCUse = _IsCUse,
                                MiniAppPath = dr["MiniAppPath"].ToString(),
                                JBNumber= JBNumber_Get(dr["TaskName"].ToString(),CustomerCode,userid)
                            });
                            // A new group is added to the list only after its first child is
                            // attached, so every group has at least one child.
                            list.Add(m);
                        }
                        else
                        {
                            temp.ChildList.Add(new MobileMenuXSModel_Child
                            {
                                MenuName = dr["MenuName"].ToString(),
                                ChildSort = DataHelper.ToInt(dr["ChildSort"]),
                                ImageUrl = OnlinePay.PathTools.GetHttpUrl("/UploadFile/" + dr["ImageUrl"].ToString()),
                                ViewUrl = dr["ViewUrl"].ToString(),
                                MenuID = dr["MenuID"].ToString(),
                                IsCUse = _IsCUse,
                                MiniAppPath = dr["MiniAppPath"].ToString(),
                                JBNumber = JBNumber_Get(dr["TaskName"].ToString(), CustomerCode, userid)
                            });
                        }
                    }

                    rm.isok = ApiCommon.OK;
                    rm.result = Tools.ModelToJson(list);
                }
                else
                {
                    // Reached when the user has no menu rows for this customer.
                    rm.msg = "当前账号不存在相关菜单权限";
                    rm.isok = ApiCommon.fail;
                }
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 存储用户常用菜单
        /// </summary>
        public string Post_MobileMenu_UserCommonUse(string username, string password,string userid,string MenuIDList)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }

				var CustomerCode = _CustomerCode;

				// This is an upsert: an existing record for the customer and user is updated,
				// otherwise a new one is inserted. MenuIDList is stored exactly as given.
				if (DAL.MobileMenu_UserCommonUse_IsExist(CustomerCode ,userid))
                {
                    // An update that affects no rows is reported as a save failure, with a message
                    // distinct from the insert failure.
                    if (DAL.MobileMenu_UserCommonUse_Update(CustomerCode, userid, MenuIDList) > 0)
                    {
                        rm.isok = ApiCommon.OK;
                    }
                    else
                    {
                        rm.msg = "修改保存失败";
                        rm.isok = ApiCommon.fail;
                    }
                }
                else
                {
                    if (DAL.MobileMenu_UserCommonUse_Insert(CustomerCode, userid, MenuIDList) > 0)
                    {
                        rm.isok = ApiCommon.OK;
                    }
                    else
                    {
                        rm.msg = "新增保存失败";
                        rm.isok = ApiCommon.fail;
                    }
                }
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        #region 角标计算

        /// <summary>
        /// 获取菜单角标数字
        /// </summary>
        /// <param name="TaskName"></param>
        /// <returns></returns>
        int JBNumber_Get(string TaskName,string CustomerCode,string userid)
        {
            // A null or empty TaskName returns 0 without running any query.
            if (TaskName == null || TaskName == "") return 0;
            
            int result = 0;
            // TaskName must match a case label exactly. Any other text falls to default and leaves
            // the result at 0.
            switch (TaskName)
            {
                case "商家废弃申请":
                    result = JB_ClientFq(CustomerCode);
                    break;
                case "商家审核":
                    result = JB_ClientApply(userid);
                    break;
                case "商家新品需求":
                    //获取当前商家的新品需求中的未查看的数量
                    result = JB_NewGoodsXq(CustomerCode);
                    break;
                case "新品审核列表":
                    result= JB_NewGoodsApply(CustomerCode);
                    break;
                case "采购任务数":
                    result = DAL.Get_PurchaseList_Count(userid);
                    break;
                case "商家门店审核":
                    result = JB_AccountAudit(CustomerCode);
                    break;
                case "采购待接受列表":
                    result = DAL.GetReturnAgencyNumber("采购待接受", CustomerCode);
                    break;
                case "配送退货列表":
                    result = DAL.GetReturnAgencyNumber("司机", CustomerCode);
                    break;
                case "库管退货列表":
                    result = DAL.GetReturnAgencyNumber("库管", CustomerCode);
                    break;
                case "采购待审核列表":
                    result = DAL.GetReturnAgencyNumber("采购待审核", CustomerCode);
                    break;
                case "采购取货":
                    result = JB_CgQh(userid, CustomerCode,"采购取货");
                    break;
                case "备货取货":
                    result = JB_CgQh(userid, CustomerCode, "备货取货");
                    break;
                case "产品预下架":
                    result = JB_ProudtDown(userid, CustomerCode);
                    break;
                default:
                    break;
            }
            // Large counts are capped for display, so 150 becomes 99. Values at or below 99 pass
            // through unchanged.
            if (result > 99)
            {
                result = 99;
            }
            return result;
        }

        #region 各种角标

        /// <summary>
        /// 待处理废弃申请
        /// </summary>
        /// <returns></returns>
        int JB_ClientFq(string CustomerCode)
        {
            Hashtable ht = new Hashtable();
            ht["State"] = "待处理";
            ht["CustomerCode"] = CustomerCode;
            // Filters ClientFqTable on State and CustomerCode. The integer returned by
            // CommonIsExist is used directly as the badge number.
            return CDAL.CommonIsExist("ClientFqTable", ht);
        }

        /// <summary>
        /// 待销售审核商家
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        int JB_ClientApply(string UserID)
        {
            // Keyed on the user ID rather than the customer code. A null table counts as 0,
            // otherwise the row count is the badge.
            DataTable dt = DAL.Get_ClientApply("待审核", UserID);
            if (dt == null) return 0;
            else return dt.Rows.Count;
        }

        /// <summary>
        /// 新品需求里的未查看数
        /// </summary>
        /// <returns></returns>
        int JB_NewGoodsXq(string CustomerCode)
        {
            // Counts the customer's new-goods requests returned for the unviewed state. A null
            // table gives 0.
            DataTable dt = DAL.ClientNewGoodsApply_Get(CustomerCode, "待查看");
            if (dt == null) return 0;
            else return dt.Rows.Count;
        }
        
        /// <summary>
        /// 待管理员审核新品
        /// </summary>
        int JB_NewGoodsApply(string CustomerCode)
        {
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = CustomerCode;
            ht["Auditor1Result"] = "未审核";
            // Filters GoodsNewsAdd on CustomerCode and the first auditor's result. The integer
            // from CommonIsExist becomes the badge.
            return CDAL.CommonIsExist("GoodsNewsAdd", ht);
        }


        /// <summary>
        /// 待盘点审核
        /// </summary>
        /// <returns></returns>
        int JB_StockTasking(string CustomerCode)
        {
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = CustomerCode;
            ht["FirstCheckState"] = "待处理";
            // Filters GoodsCheckInventoryDetail on CustomerCode and FirstCheckState through
            // CommonIsExist.
            return CDAL.CommonIsExist("GoodsCheckInventoryDetail", ht);
        }

        /// <summary>
        /// 待二审
        /// </summary>
        /// <returns></returns>
        int JB_StockSecond(string CustomerCode)
        {
            return 0;
        }

        /// <summary>
        /// 待审批客户列表
        /// </summary>
        int JB_AccountAudit(string CustomerCode)
        {
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = CustomerCode;
            ht["AuditorState"] = "待审批";
            // Filters ClientStore on CustomerCode and AuditorState, using the integer from
            // CommonIsExist as the count.
            return CDAL.CommonIsExist("ClientStore", ht);
        }


        /// <summary>
        /// 采购取货数量
        /// </summary>
        int JB_CgQh(string userid,string CustomerCode,string Type)
        {
            // The customer code is written into the DAL instance before the query, so
            // Get_GoodsAddress_SpeedOfProgress and any later DAL call see this value until it is
            // reassigned.
            DAL._CustomerCode = CustomerCode;
            // Only the purchase-pickup type maps to "1". Every other Type, including the
            // stock-preparation pickup, maps to "2".
            string GATypeCode = Type == "采购取货" ? "1" : "2";
            DataTable dt = DAL.Get_GoodsAddress_SpeedOfProgress(userid, GATypeCode);
            int result = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    //如果已完成数量小于需求数量,则+1
                    if (DataHelper.ToDecimal(dr["AlreadyQuantity"]) < DataHelper.ToDecimal(dr["AllQuantity"]))
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 今日待预下架数量
        /// </summary>
        int JB_ProudtDown(string userid, string CustomerCode)
        {
            // The query asks for page 0 with a page size of 100, filtered to the pre-delisting ban
            // type. Neither userid nor CustomerCode is placed in the query.
            BanRecordQuery mq = new BanRecordQuery();
            mq.PageRow = 0;
            mq.PageSize = 100;
            mq.BanType = "预下架";
            mq.Type = "是";

            DataTable dt = DAL.GetGoodsBanRecordToDay(mq);

            // The badge is the number of rows returned for today.
            return dt.Rows.Count;
        }
        #endregion

        #endregion
        #endregion
        #endregion

        #region 收款相关

        /// <summary>
        /// 根据地区编号获取地区统计
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="clientNo"></param>
        /// <param name="userid"></param>
        /// <param name="Type"></param>
        /// <param name="CurrentDate"></param>
        /// <param name="Area"></param>
        /// <param name="leadUser"></param>
        /// <returns></returns>
        public string Get_charged_byClienNo(string username, string password, string clientNo, string userid, string Type, string CurrentDate, string Area, string leadUser)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // All filter values pass straight to the DAL. The table is serialized without an
                // emptiness check, so no rows still returns OK.
                DataTable dt = DAL.Get_charged_byClienNo(clientNo, userid, Type, CurrentDate, Area, leadUser);
                rm.isok = ApiCommon.OK;
                rm.result = Tools.DataTableToJsonWithJsonNet_new(dt);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 收款主界面列表,返回市级统计信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="clientNo"></param>
        /// <param name="Type"></param>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="area"></param>
        /// <param name="leadUserID"></param>
        /// <param name="cwqrState"></param>
        /// <param name="sortType"></param>
        /// <param name="PageRows"></param>
        /// <param name="PageSize"></param>
        /// <returns></returns>
        public string Get_ClientChargeList_New(string username, string password, string clientNo, string Type, string BeginDate, string EndDate
            , string area, string leadUserID, string cwqrState, string sortType, int PageRows, int PageSize)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // The DAL receives the paging values too. The totals below, however, are computed
                // over every row it returns, and the page is cut in memory afterwards.
                DataTable dt = DAL.Get_ClientChargeList_New(clientNo, Type, BeginDate, EndDate, area, leadUserID, cwqrState, sortType, PageRows, PageSize);
                #region 统计总订单，总客户数，总金额
                var count = 0;
                decimal totalmoney = 0;
                var clientcount = 0;
                if (dt != null)
                {
                    count = dt.Rows.Count;
                    // Field<decimal> needs BalanceMoney to be a non-null decimal column. A DBNull
                    // value throws, which the catch turns into a fail response.
                    totalmoney = dt.AsEnumerable().Sum(x => x.Field<decimal>("BalanceMoney"));
                    // Counts distinct client names. Rows for clients A, A and B give 2.
                    clientcount = dt.AsEnumerable().GroupBy(x => x.Field<string>("ClientName")).Count();
                }
                #endregion

                // Clone copies only the schema, so ResultList starts empty with the same columns
                // as dt.
                var ResultList = dt.Clone();//表拷贝
                // PageRows acts as a zero-based page index. PageRows 2 with PageSize 10 skips 20
                // rows and keeps rows 20–29.
                var list = dt.AsEnumerable().Skip(PageRows * PageSize).Take(PageSize);
                foreach (DataRow dr in list)
                {
                    // ItemArray copies the row's values into a new row of the cloned table,
                    // because a DataRow cannot belong to two tables.
                    ResultList.Rows.Add(dr.ItemArray);
                }

                rm.isok = ApiCommon.OK;
                rm.result = Tools.DataTableToJsonWithJsonNet_new(ResultList);
                // msg summarizes the full, unpaged result. count is the total row count, and the
                // amount is formatted to two decimals, so 1234.5 shows as 1234.50.
                rm.msg = string.Format("订单数{0}/客户数{1}/总应收(元){2}",count, clientcount, totalmoney.ToString("F2"));         
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 根据用户账号带出当前用户区域信息
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_Area_ByUserid(string username, string password, string userid)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                DataTable dt = new DataTable();
                dt = DAL.Get_Area_ByUserid(userid);
                // When no area rows exist, the response is fail with msg left unset.
                if (dt == null || dt.Rows.Count == 0)
                {
                    rm.isok = ApiCommon.fail;
                }
                else
                {
                    rm.isok = ApiCommon.OK;
                    rm.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }


        /// <summary>
        /// 获取收款的订单合计信息
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public string Get_charge_total_detail(string username, string password, string TicketCode)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // The totals for the ticket are serialized as returned, so an empty table still
                // yields OK.
                DataTable dt = DAL.Get_charge_total_detail(TicketCode);
                rm.isok = ApiCommon.OK;
                rm.result = Tools.DataTableToJsonWithJsonNet_new(dt);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 获取收款的订单商品明细
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public string Get_charge_Detail_detail(string username, string password, string TicketCode)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // The goods lines of the ticket are serialized as returned, with no emptiness
                // check.
                DataTable dt = DAL.Get_charge_Detail_detail(TicketCode);
                rm.isok = ApiCommon.OK;
                rm.result = Tools.DataTableToJsonWithJsonNet_new(dt);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        /// <summary>
        /// 收款
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TicketCode"></param>
        /// <param name="TrueMoney"></param>
        /// <param name="description"></param>
        /// <param name="Accounttype"></param>
        /// <param name="ClientNO"></param>
        /// <param name="UserID"></param>
        /// <param name="yhUserName"></param>
        /// <returns></returns>
        public string Post_charge_insert(string username, string password, string TicketCode, string TrueMoney, string description, string Accounttype, string ClientNO, string UserID, string yhUserName)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))//验证接口账号密码
                {
                    rm.msg = "接口账号密码有错";
                    rm.isok = ApiCommon.fail;
                    return Tools.ModelToJson(rm);
                }
                // The DAL call's return value is not examined. Success is reported whenever it
                // completes without throwing.
                DAL.Post_charge_insert(TicketCode, TrueMoney, description, Accounttype, ClientNO, UserID, yhUserName);
                rm.isok = ApiCommon.OK;
                rm.result = "";
                // The log caption records the ticket code, the amount collected and the payment
                // method. It is written only after the insert call has returned.
                string Caption = "配送单收费,单号:{0}；收取：{1}；收取方式：{2}";
                Caption = string.Format(Caption, TicketCode, TrueMoney, Accounttype);
                DAL.Post_SysLog_insert("", "", UserID, Caption, SysLogType.配送单收费, TicketCode, SysLogEventType.修改);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = ApiCommon.fail;
            }
            return Tools.ModelToJson(rm);
        }

        #endregion
    }
}
