/*
 * Serves the client-facing endpoints for stores, store accounts and the phone home page, and every
 * public method returns a ReturnModel serialized to JSON. Each public method first checks the
 * interface credentials with CheckInterfaceUserPassword, then queries through CDAL or DAL scoped
 * by _CustomerCode, and turns any exception into isok "fail" with the exception message. Store
 * endpoints decide what a caller may see or change from the ClientAccountInfo row for UserID and
 * its MajorSub value. Home page endpoints resolve a layout module number, build assembly and
 * option models, and page goods through GetGoodsDetailsList, which dispatches on ConSystemType.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.Data;
using MySqlDAL;
using MySqlDAL.CommonModel;
using MySqlDAL.CustomerModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BLL
{
    public partial class CustomerBLL
    {
        /// <summary>
        /// Returns the caller's stores. When AccountType is "商家代码", UserID is used directly as a
        /// ClientNo. Otherwise UserID is an AccountNo looked up in ClientAccountInfo. A "主" account
        /// sees every store of its client, and any other account sees only the stores linked to it
        /// in ClientStoreAccountNoView.
        /// </summary>
        public string Get_ClientStoreList(string username, string password, string AccountType, string IsAll, string UserID)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                // A credential failure returns before any table is read.
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                DataTable dt = new DataTable();
                List<ClientStoreInfoModel> list = new List<ClientStoreInfoModel>();
                if (AccountType == "商家代码")
                {
                    Hashtable ht = new Hashtable();

                    ht["CustomerCode"] = _CustomerCode;
                    ht["ClientNo"] = UserID;
                    // Only IsAll "否" adds the enabled and approved filters. Any other value,
                    // including empty, returns every store of the client whatever its state.
                    if (IsAll == "否")//展示是和已通过
                    {
                        ht["IsEnable"] = "是";
                        ht["AuditorState"] = "已通过";
                    }

                    dt = CDAL.CommonSingleTableList("ClientStore", ht, null);

                }
                else//账号登陆
                {
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = _CustomerCode;
                    ht["AccountNo"] = UserID;
                    DataTable dtinfo = CDAL.CommonSingleTableList("ClientAccountInfo", ht, null);
                    // Rows[0] assumes the account exists. For an unknown UserID the indexer
                    // throws, and the catch below returns that message as a "fail" result.
                    string ClientNo = DataHelper.ToStringNew(dtinfo.Rows[0]["ClientNo"]);
                    string MajorSub = DataHelper.ToStringNew(dtinfo.Rows[0]["MajorSub"]);

                    if (MajorSub == "主")
                    {
                        Hashtable ht1 = new Hashtable();
                        ht1["CustomerCode"] = _CustomerCode;
                        ht1["ClientNo"] = ClientNo;
                        if (IsAll == "否")//展示是和已通过
                        {
                            ht1["IsEnable"] = "是";
                            ht1["AuditorState"] = "已通过";
                        }
                        dt = CDAL.CommonSingleTableList("ClientStore", ht1, null);
                    }
                    else
                    {
                        // Non-main accounts ignore IsAll. The IsEnable "是" and AuditorState "已通过"
                        // filters are always applied to the account's linked stores.
                        Hashtable htsto = new Hashtable();

                        htsto["CustomerCode"] = _CustomerCode;
                        htsto["AccountNo"] = UserID;
                        htsto["IsEnable"] = "是";
                        htsto["AuditorState"] = "已通过";

                        dt = CDAL.CommonSingleTableList("ClientStoreAccountNoView", htsto, null);
                    }
                }

                // The client name is fetched from the first row's ClientNo and copied onto every
                // following row. If the lookup returns "", it is retried on the next row.
                string ClientName = "";
                foreach (DataRow row in dt.Rows)
                {
                    ClientStoreInfoModel csm = new ClientStoreInfoModel();
                    csm.ClientNo = DataHelper.ToStringNew(row["ClientNo"]);
                    csm.StoreNo = DataHelper.ToStringNew(row["StoreNo"]);
                    csm.StoreName = DataHelper.ToStringNew(row["StoreName"]);
                    csm.Address = DataHelper.ToStringNew(row["Address"]);
                    csm.ClientArea = DataHelper.ToStringNew(row["Area"]);
                    csm.TelNo = DataHelper.ToStringNew(row["Tel"]);
                    csm.AuditorState = DataHelper.ToStringNew(row["AuditorState"]);
                    csm.IsEnable = DataHelper.ToStringNew(row["IsEnable"]);
                    csm.StoreUser = DataHelper.ToStringNew(row["StoreUser"]);
                    csm.PictureUrl = Tools.GetDominUrlFxg(DataHelper.ToStringNew(row["PictureUrl"]));
                    csm.LongitudeAndLatitude = DataHelper.ToStringNew(row["LongitudeAndLatitude"]);

                    if (ClientName == "")
                    {
                        ClientName = GetClientName(_CustomerCode, DataHelper.ToStringNew(row["ClientNo"]));
                    }
                    csm.ClientName = ClientName;

                    list.Add(csm);
                }

                rm.isok = "ok";
                // Rows are sorted by IsEnable in descending string order. Within each IsEnable
                // value, rows whose AuditorState is "未通过" come last, because false sorts before
                // true.
                list = list.OrderByDescending(x => x.IsEnable).ThenBy(x => x.AuditorState == "未通过").ToList<ClientStoreInfoModel>();
                // The list is serialized on its own into rm.result, and then the whole ReturnModel
                // is serialized around it.
                rm.result = Tools.ModelToJson<ClientStoreInfoModel>(list);
                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                // Any exception, including a missing account row, ends as isok "fail" with the
                // exception text in msg.
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
        }

        /// <summary>
        /// Lists the accounts linked to StoreNo within this customer, with lock state and WeChat
        /// binding state. An empty StoreNo is passed to the query as given.
        /// </summary>
        public string Get_ClientStoreAccountNoList(string username, string password, string UserID, string StoreNo)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["StoreNo"] = StoreNo;

                DataTable dt = CDAL.CommonSingleTableList("ClientStoreAccountNoView", ht, null);
                List<ClientStoreAccountInfoModel> list = new List<ClientStoreAccountInfoModel>();
                foreach (DataRow row in dt.Rows)
                {
                    ClientStoreAccountInfoModel csm = new ClientStoreAccountInfoModel();
                    // DBNull.ToString() yields "", so null columns become empty strings rather
                    // than throwing.
                    csm.AccountName = row["AccountName"].ToString();
                    csm.AccountNo = row["AccountNo"].ToString();

                    // A non-empty value in either Openid or UnionID counts as bound. Only when
                    // both are empty is the account "未绑定".
                    if (DataHelper.ToStringNew(row["Openid"]) != "" || DataHelper.ToStringNew(row["UnionID"]) != "")
                    {
                        csm.IsBindWx = "已绑定";
                    }
                    else
                    {
                        csm.IsBindWx = "未绑定";
                    }

                    csm.IsLocked = row["IsLocked"].ToString();

                    list.Add(csm);
                }
                rm.isok = "ok";
                rm.result = Tools.ModelToJson<ClientStoreAccountInfoModel>(list);
                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
        }

        /// <summary>
        /// Applies the action named by Type to AccountNo on behalf of UserID. It checks self-action
        /// first, then checks the caller's permission over the target, then runs one branch per
        /// Type. Every attempt is written to the system log in finally.
        /// </summary>
        public string Post_ClientStoreAccountNoUpdate(string username, string password, string UserID, string AccountNo, string Type, string NewPassword, string aimStoreNo)
        {
            ReturnModel rm = new ReturnModel();
            // Collects the target account's link rows as JSON so the log entry in finally records
            // what the account looked like before the change.
            string jsonStr = "";
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                // These preset values are what an unrecognized Type returns, because no branch
                // below overwrites them.
                rm.isok = "fail";
                rm.msg = "非法参数";
                // An account may move itself to another store, but any other action on its own
                // AccountNo is refused. The comparison is an exact, case-sensitive string match.
                if (UserID.Equals(AccountNo) && Type != "变更门店")
                {
                    rm.msg = "不能对自己的账号进行【" + Type + "】";
                    return Tools.ModelToJson<ReturnModel>(rm);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["AccountNo"] = UserID;
                DataTable dtinfo = CDAL.CommonSingleTableList("ClientAccountInfo", ht, null);
                string ClientNo = DataHelper.ToStringNew(dtinfo.Rows[0]["ClientNo"]);
                string MajorSub = DataHelper.ToStringNew(dtinfo.Rows[0]["MajorSub"]);

                // A main account may act on any account linked under its ClientNo. A sub account
                // may act only when the target has exactly one store link and the caller is linked
                // to that same store.
                bool isok = false;//判断当前用户是否有权限进行下一步操作
                Hashtable ht1 = new Hashtable();
                ht1["CustomerCode"] = _CustomerCode;
                ht1["ClientNo"] = ClientNo;
                ht1["AccountNo"] = AccountNo;
                // These rows are the target account's store links within the caller's client. No
                // rows means the target is outside that client, so isok stays false.
                DataTable dt1 = CDAL.CommonSingleTableList("ClientStoreAccountNoView", ht1, null);
                string StoreNo = "";
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    // The first link's StoreNo is kept as the target's current store, which the
                    // "变更门店" branch moves away from.
                    StoreNo = dt1.Rows[0]["StoreNo"].ToString();
                    jsonStr += Tools.DataTableToJsonWithJsonNet_new(dt1);
                    if (MajorSub == "主")
                    {
                        if (dt1.Rows.Count > 0)
                        {
                            isok = true;
                        }
                    }
                    else
                    {
                        // A target with two or more store links is refused for sub accounts, even
                        // if the caller shares one of those stores.
                        if (dt1.Rows.Count == 1)
                        {
                            Hashtable ht2 = new Hashtable();
                            ht2["CustomerCode"] = _CustomerCode;
                            ht2["ClientNo"] = ClientNo;
                            ht2["AccountNo"] = UserID;
                            ht2["StoreNo"] = StoreNo;

                            // CommonIsExist returns a count. Any positive value means the caller
                            // is linked to the target's store.
                            if (CDAL.CommonIsExist("ClientStoreAccountNoView", ht2) > 0)
                            {
                                isok = true;
                            }
                        }
                    }
                }
                // Refuses the request with "当前账号无权限操作" when the permission rules above were not
                // met.
                if (!isok)
                {
                    rm.msg = "当前账号无权限操作";
                    rm.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(rm);
                }

                // Every update below is limited to the target account within the current customer.
                Hashtable htwhere = new Hashtable();
                htwhere["CustomerCode"] = _CustomerCode;
                htwhere["AccountNo"] = AccountNo;

                if (Type == "微信解绑")
                {
                    // A positive return from RelieveWxOpenid is read as success, and zero as
                    // failure.
                    if (new MySqlDAL.DAL().RelieveWxOpenid(AccountNo, _CustomerCode) > 0)
                    {
                        rm.isok = "ok";
                        rm.msg = "该账号微信解绑成功";
                    }
                    else
                    {
                        rm.isok = "fail";
                        rm.msg = "该账号微信解绑失败";
                    }
                }
                else if (Type == "账号锁定")
                {
                    // Locking writes IsLocked "锁定" and stamps ModPerson and ModTime. If zero rows
                    // are updated, for example because no row matches, the result is "fail".
                    Hashtable ht2 = new Hashtable();
                    ht2["IsLocked"] = "锁定";
                    ht2["ModPerson"] = UserID;
                    ht2["ModTime"] = DateTime.Now;
                    if (CDAL.CommonUpdate("ClientAccountInfo", ht2, htwhere) > 0)
                    {
                        rm.isok = "ok";
                        rm.msg = "该账号锁定成功";
                    }
                    else
                    {
                        rm.isok = "fail";
                        rm.msg = "该账号锁定失败";
                    }
                }
                else if (Type == "账号启用")
                {
                    // Uses the same shape as locking, but writes IsLocked "启用".
                    Hashtable ht2 = new Hashtable();
                    ht2["IsLocked"] = "启用";
                    ht2["ModPerson"] = UserID;
                    ht2["ModTime"] = DateTime.Now;
                    if (CDAL.CommonUpdate("ClientAccountInfo", ht2, htwhere) > 0)
                    {
                        rm.isok = "ok";
                        rm.msg = "该账号启用成功";
                    }
                    else
                    {
                        rm.isok = "fail";
                        rm.msg = "该账号启用失败";
                    }
                }
                else if (Type == "密码重置")
                {
                    // NewPassword is written to the Password column exactly as received, with the
                    // same audit stamp as the other updates.
                    Hashtable ht2 = new Hashtable();
                    ht2["Password"] = NewPassword;
                    ht2["ModPerson"] = UserID;
                    ht2["ModTime"] = DateTime.Now;
                    if (CDAL.CommonUpdate("ClientAccountInfo", ht2, htwhere) > 0)
                    {
                        rm.isok = "ok";
                        rm.msg = "该账号密码重置成功";
                    }
                    else
                    {
                        rm.isok = "fail";
                        rm.msg = "该账号密码重置失败";
                    }
                }
                else if (Type == "变更门店")
                {
                    // The guards run in order: the target needs a current store, the destination
                    // must differ from it, and the destination must belong to the caller's client.
                    // Only then is the link updated.
                    if (StoreNo == "")
                    {
                        rm.isok = "fail";
                        rm.msg = "变更门店失败，未找到原门店";
                    }
                    else if (StoreNo.Equals(aimStoreNo))
                    {
                        rm.isok = "fail";
                        rm.msg = "变更门店失败，当前门店和变更门店相同";
                    }
                    else if (!IsClientStore(ClientNo, aimStoreNo))
                    {
                        rm.isok = "fail";
                        rm.msg = "当前账号无权限操作";
                    }
                    else
                    {
                        // Matching on the old StoreNo moves only the link for that store. The
                        // audit columns are written under the names ModiftyTime and ModiftyUser,
                        // as they are spelled.
                        Hashtable ht2 = new Hashtable();
                        ht2["CustomerCode"] = _CustomerCode;
                        ht2["AccountNo"] = AccountNo;
                        ht2["StoreNo"] = StoreNo;

                        Hashtable ht3 = new Hashtable();
                        ht3["StoreNo"] = aimStoreNo;
                        ht3["ModiftyTime"] = DateTime.Now;
                        ht3["ModiftyUser"] = UserID;
                        if (CDAL.CommonUpdate("ClientStoreAccountNo", ht3, ht2) > 0)
                        {
                            rm.isok = "ok";
                            rm.msg = "变更门店成功";
                        }
                        else
                        {
                            rm.isok = "fail";
                            rm.msg = "变更门店失败";
                        }
                    }

                }



                // When Type matched no branch, the "非法参数" preset from above is returned.
                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
            finally
            {
                // finally runs on every path, including a credential failure and the self-action
                // refusal, so each attempt is logged. It serializes rm in whatever state it
                // reached, then appends jsonStr, which is empty when the permission query found
                // nothing.
                string note = "AccountNo[" + AccountNo + "];Type[" + Type + "];aimStoreNo[" + aimStoreNo + "];" + Tools.ModelToJson<ReturnModel>(rm) + ";" + jsonStr;
                DAL.Post_SysLog_insert(_CustomerCode, "", UserID, note, "门店【" + Type + "】", "", "修改");
            }
        }

        /// <summary>
        /// Reads the ClientName column of ClientInfo for ClientNo. The lookup is scoped by the
        /// _CustomerCode field.
        /// </summary>
        private string GetClientName(string CustomerCode, string ClientNo)
        {
            Hashtable htwhere = new Hashtable();
            htwhere["CustomerCode"] = _CustomerCode;
            htwhere["ClientNo"] = ClientNo;
            return CDAL.CommonSingleTableSingleColums("ClientInfo", "ClientName", htwhere);
        }

        /// <summary>
        /// Returns true when ClientStore has at least one row pairing ClientNo with StoreNo under
        /// the current customer.
        /// </summary>
        private bool IsClientStore(string ClientNo, string StoreNo)
        {
            Hashtable htwhere = new Hashtable();
            htwhere["CustomerCode"] = _CustomerCode;
            htwhere["ClientNo"] = ClientNo;
            htwhere["StoreNo"] = StoreNo;
            return CDAL.CommonIsExist("ClientStore", htwhere) > 0;
        }

        /// <summary>
        /// Reads the ClientNo column of ClientAccountInfo for the account given as UserID, scoped
        /// by _CustomerCode.
        /// </summary>
        private string GetClientNo(string CustomerCode, string UserID)
        {
            Hashtable htwhere = new Hashtable();
            htwhere["CustomerCode"] = _CustomerCode;
            htwhere["AccountNo"] = UserID;
            return CDAL.CommonSingleTableSingleColums("ClientAccountInfo", "ClientNo", htwhere);
        }

        //校验该登录人所在门店是否支持下单
        private (bool, string) IsCanPlaceOrder_Area(string CustomerCode, string AccountNo)
        {
            // Returns (false, message) at the first failed check and (true, "") only when all
            // pass. The checks are: the account's store has an Area, AreaInf has a row for that
            // Area, and that row is enabled.
            Hashtable htwhere = new Hashtable();
            htwhere["CustomerCode"] = CustomerCode;
            htwhere["AccountNo"] = AccountNo;
            // An empty Area covers both an account with no store link and a store whose area is
            // blank.
            string Area = CDAL.CommonSingleTableSingleColums("ClientStoreAccountNoView", "Area", htwhere);
            if (Area == "")
            {
                return (false, "当前用户门店区域查询异常");
            }

            // The same Hashtable is cleared and reused, so the AccountNo filter does not carry
            // over into the AreaInf query.
            htwhere.Clear();
            htwhere["CustomerCode"] = CustomerCode;
            htwhere["Area"] = Area;
            string[] strCols = { "Area", "IsEnable", "Note" };
            DataTable dtArea = CDAL.CommonSingleTableList("AreaInf", htwhere, strCols);

            if (dtArea == null || dtArea.Rows.Count == 0)
            {
                return (false, "当前用户门店所在区域【" + Area + "】查询异常");
            }


            string IsEnable = dtArea.Rows[0]["IsEnable"].ToString();
            string Note = dtArea.Rows[0]["Note"].ToString();

            // An empty IsEnable is treated like "否", and any other value passes. For example,
            // IsEnable "否" with Note "n" returns the fixed refusal text followed by "n".
            if (IsEnable == "" || IsEnable == "否")
            {
                string strdesc = "当前用户门店所在区域【" + Area + "】暂不能进行下单,具体事宜请联系相关销售人员;";
                if (!string.IsNullOrEmpty(Note))
                {
                    strdesc += Note;
                }

                return (false, strdesc);
            }

            return (true, "");
        }

        //当前账号获取手机端主菜单
        public string Get_PhomeModuleJson(string username, string password, string AccountNo, string ModuleNoInput)
        {
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                // Only an exactly empty ModuleNoInput triggers the layout lookup. A null value
                // differs from "", so null is passed on as the module number.
                string strModuleNo = ModuleNoInput != "" ? ModuleNoInput : GetLayoutModuleNo(_CustomerCode, AccountNo);

                List<PhomeMainModuleModel> modelList = GetModuleModelsList(AccountNo, strModuleNo);

                rm.isok = "ok";
                // On success, msg carries the module number actually used instead of a message.
                rm.msg = strModuleNo;
                rm.result = Tools.ModelToJson<PhomeMainModuleModel>(modelList);
                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
        }

        //获取布局模板编号
        private string GetLayoutModuleNo(string CustomerCode, string AccountNo)
        {
            // Returns "" when there is no layout configuration, and also when neither the specific
            // parameter row nor the general "通用" row is found.
            string strModuleNo = "";

            Hashtable htwhere = new Hashtable();
            htwhere["CustomerCode"] = CustomerCode;
            DataTable dtPhoneHomeLayoutType = CDAL.CommonSingleTableList("PhoneHomeLayoutType", htwhere, null);
            if (dtPhoneHomeLayoutType == null || dtPhoneHomeLayoutType.Rows.Count == 0)
            {
                strModuleNo = "";
            }
            else
            {
                // Only the first PhoneHomeLayoutType row is used, and its LayoutType decides how
                // LayoutParameter is derived.
                string LayoutType = dtPhoneHomeLayoutType.Rows[0]["LayoutType"].ToString();
                Hashtable phtwhere = new Hashtable();
                phtwhere["CustomerCode"] = CustomerCode;
                phtwhere["LayoutType"] = LayoutType;

                DataTable dt = new DataTable();
                if (LayoutType == "通用")
                {
                    phtwhere["LayoutParameter"] = "通用";
                }
                else if (LayoutType == "区域")
                {
                    // For "区域" layouts the parameter is the account's client area, and for "经营类型"
                    // it is the account's first parent category. Both come from DAL calls.
                    phtwhere["LayoutParameter"] = DAL.ClientAreaReturn(AccountNo);
                }
                else if (LayoutType == "经营类型")
                {
                    phtwhere["LayoutParameter"] = DAL.GetClientFirstParentCagegory(CustomerCode, AccountNo);
                }

                // A LayoutType other than the three handled leaves LayoutParameter unset. The
                // query then filters only by CustomerCode and LayoutType.
                dt = CDAL.CommonSingleTableList("PhoneHomeLayoutTypePar", phtwhere, null);
                if (dt == null || dt.Rows.Count == 0)
                {
                    //查询是否有通用的主菜单配置
                    phtwhere.Clear();
                    phtwhere["CustomerCode"] = CustomerCode;
                    phtwhere["LayoutType"] = "通用";
                    phtwhere["LayoutParameter"] = "通用";
                    // This is the fallback to the general "通用"/"通用" configuration when no row
                    // matched the specific parameter.
                    DataTable dtgd = CDAL.CommonSingleTableList("PhoneHomeLayoutTypePar", phtwhere, null);
                    if (dtgd == null || dtgd.Rows.Count == 0)
                    {
                        strModuleNo = "";
                    }
                    else
                    {
                        strModuleNo = dtgd.Rows[0]["ModuleNo"].ToString();
                    }
                }
                else
                {
                    strModuleNo = dt.Rows[0]["ModuleNo"].ToString();
                }
            }

            return strModuleNo;
        }

        //根据布局获取手机端主菜单
        private List<PhomeMainModuleModel> GetModuleModelsList(string AccountNo, string ModuleNo)
        {
            // Builds one model per assembly row of the module, and each model carries its option
            // list. Options come from the parent category list or from the assembly's detail rows.
            DataTable dt = DAL.Get_PhoneHomeLayoutAssemblyList(ModuleNo);
            List<PhomeMainModuleModel> models = new List<PhomeMainModuleModel>();
            PhomeMainModuleModel pmmodel;
            // One GoodBLL set to this customer is reused for every category assembly in the loop.
            GoodBLL goodbll = new GoodBLL();
            goodbll.SetCustomerCode(_CustomerCode);
            foreach (DataRow dr in dt.Rows)
            {
                pmmodel = new PhomeMainModuleModel();
                pmmodel.AssemblyType = dr["AssemblyType"].ToString();
                pmmodel.AssemblyName = dr["AssemblyName"].ToString();
                // IsShowName is true only for the exact value "是". Rows and Columns go through
                // DataHelper.ToInt.
                pmmodel.IsShowName = dr["IsShowName"].ToString() == "是" ? true : false;
                pmmodel.NameColour = dr["NameColour"].ToString();
                pmmodel.Rows = DataHelper.ToInt(dr["Rows"]);
                pmmodel.Columns = DataHelper.ToInt(dr["Columns"]);

                List<PhomeMainModuleOptionModel> optionModels = new List<PhomeMainModuleOptionModel>();
                PhomeMainModuleOptionModel pmomodel;
                // Assemblies whose type starts with "一级类" ignore their stored detail rows. Their
                // options are the sorted parent categories, with GoodsNum 0, so no goods are
                // preloaded for them.
                if (pmmodel.AssemblyType.StartsWith("一级类"))
                {
                    List<ParentGoodsCategoryModel> pgclist = goodbll.GetParentGoodsCategorySortList(new MySqlDAL.ClassQueryModel.ParentGoodsCategoryQueryModel()
                    {
                        MenuType = 3
                    });
                    foreach (ParentGoodsCategoryModel pm in pgclist)
                    {
                        pmomodel = new PhomeMainModuleOptionModel();
                        pmomodel.ControlName = pm.ParentCagegoryName;
                        pmomodel.CoverPicture = Tools.GetDominUrlFxg(pm.ImgUrl);
                        pmomodel.ConSystemType = "一级类";
                        pmomodel.ConValueID = pm.ParentCagegoryID;
                        pmomodel.GoodsNum = 0;

                        optionModels.Add(pmomodel);
                    }
                }
                else
                {
                    DataTable dtoption = DAL.Get_PhoneHomeAssemblyDetailList(dr["AssemblyNo"].ToString());
                    foreach (DataRow drtemp in dtoption.Rows)
                    {
                        pmomodel = new PhomeMainModuleOptionModel();
                        pmomodel.ControlName = drtemp["ControlName"].ToString();
                        pmomodel.CoverPicture = Tools.GetDominUrlFxg(drtemp["CoverPicture"].ToString());
                        pmomodel.ConSystemType = drtemp["ConSystemType"].ToString();
                        //专属菜单名称替换
                        if (pmomodel.ConSystemType == "专属菜单")
                        {
                            // For "专属菜单" options, the configured ControlName is replaced by the
                            // result of GetClientAccountName for the current account.
                            pmomodel.ControlName = GetClientAccountName(AccountNo, _CustomerCode);
                        }

                        // "自定义" options take ControlID as their value, and all other options take
                        // ConValueID. This value is later sent back as ConValueID to the goods
                        // queries.
                        pmomodel.ConValueID = pmomodel.ConSystemType == "自定义" ? drtemp["ControlID"].ToString() : drtemp["ConValueID"].ToString();
                        pmomodel.GoodsNum = DataHelper.ToInt(drtemp["GoodsNum"]);

                        //获取货物列表信息
                        if ((pmmodel.AssemblyType == "货物[列表]" || pmmodel.AssemblyType == "Tab列表") && (pmomodel.GoodsNum > 0))
                        {
                            // Goods are preloaded only for "货物[列表]" and "Tab列表" assemblies with a
                            // positive GoodsNum. The call fetches from offset 0, takes GoodsNum
                            // items, and applies no category filter.
                            pmomodel.GoodsList = GetGoodsDetailsList(AccountNo, pmomodel.ConSystemType, pmomodel.ConValueID, 0, pmomodel.GoodsNum, "");
                        }

                        optionModels.Add(pmomodel);
                    }
                }

                pmmodel.OptionList = optionModels;
                models.Add(pmmodel);
            }

            return models;
        }

        //获取首页配置类别-分组
        public string Get_ModuleHomeGoodsGroup_List(string username, string password, string userid, string ConSystemType, string ConValueID)
        {
            // Builds the category groups for one configured entry and also loads the first 30
            // goods of the first group. Both are returned together. A ConSystemType not handled
            // below leaves dt empty, so the result is "fail".
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                DataTable dt = new DataTable();

                if (ConSystemType == "自定义")
                {
                    dt = DAL.Get_PhoneHomeControlGoodsList_Group_zdy(userid, ConValueID);
                }
                else if (ConSystemType == "自定义渠道")
                {
                    dt = DAL.Get_PhoneHomeControlGoodsList_Group_zdyqd(userid, ConValueID);
                }
                else if (ConSystemType == "专属菜单")
                {
                    string guid = "";
                    // guid is filled through ref with the channel used by the account's exclusive
                    // menu, and it keys the ChannelCategory name lookup.
                    DataTable dtHome = DAL.Get_PhoneHomeClientCommonGoodsList_Group_zscdqd(userid, ref guid);

                    Hashtable htTemp = new Hashtable();
                    htTemp["CustomerCode"] = _CustomerCode;
                    htTemp["ChannelID"] = guid;
                    string[] strCols = { "CagegoryID", "CategoryName" };
                    DataTable dtChannelCag = CDAL.CommonSingleTableList("ChannelCategory", htTemp, strCols);

                    // Clone copies only the schema. Rows.Add(key, name) fills the first two
                    // columns by position.
                    dt = dtHome.Clone();
                    // Grouping by CagegoryID leaves one row per category in order of first
                    // appearance. Categories that have no name in ChannelCategory are dropped.
                    var categoryGroups = dtHome.AsEnumerable()
                    .GroupBy(x => x.Field<string>("CagegoryID"))
                    .ToList();
                    foreach (var group in categoryGroups)
                    {
                        string categoryName = dtChannelCag.AsEnumerable()
                     .FirstOrDefault(x => x.Field<string>("CagegoryID") == group.Key)?
                     .Field<string>("CategoryName");

                        // 只有当找到分类名称时才添加行
                        if (!string.IsNullOrEmpty(categoryName))
                        {
                            dt.Rows.Add(group.Key, categoryName);
                        }
                    }
                }
                else if (ConSystemType == "渠道推荐")
                {
                    // Works the same way as "专属菜单", except that the channel is ConValueID itself
                    // rather than a looked-up guid.
                    DataTable dtHome = DAL.Get_ChannelCageByArea_Group_qdtjqd(userid, ConValueID);

                    Hashtable htTemp = new Hashtable();
                    htTemp["CustomerCode"] = _CustomerCode;
                    htTemp["ChannelID"] = ConValueID;
                    string[] strCols = { "CagegoryID", "CategoryName" };
                    DataTable dtChannelCag = CDAL.CommonSingleTableList("ChannelCategory", htTemp, strCols);

                    dt = dtHome.Clone();
                    var categoryGroups = dtHome.AsEnumerable()
                    .GroupBy(x => x.Field<string>("CagegoryID"))
                    .ToList();
                    foreach (var group in categoryGroups)
                    {
                        string categoryName = dtChannelCag.AsEnumerable()
                     .FirstOrDefault(x => x.Field<string>("CagegoryID") == group.Key)?
                     .Field<string>("CategoryName");

                        // 只有当找到分类名称时才添加行
                        if (!string.IsNullOrEmpty(categoryName))
                        {
                            dt.Rows.Add(group.Key, categoryName);
                        }
                    }
                }
                else if (ConSystemType == "搜索")
                {
                    // The search term is recorded before the grouped search runs, so a search that
                    // returns nothing is still recorded.
                    DAL.InsertClientSearch(_CustomerCode, userid, ConValueID);

                    dt = DAL.Get_GoodsBy_SerachGroupBy_New(userid, ConValueID);
                }

                // Walking backwards keeps RemoveAt from shifting rows not yet visited. Rows with a
                // null or blank first column are removed, and DBNull counts as blank because its
                // ToString() is "".
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    if (dt.Rows[i][0] == null || dt.Rows[i][0].ToString().Trim() == "")
                    {
                        dt.Rows.RemoveAt(i);
                    }
                }

                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                if (dt.Rows.Count > 0)
                {
                    // The first remaining category decides which goods are preloaded, as the first
                    // 30 items from offset 0.
                    list = GetGoodsDetailsList(userid, ConSystemType, ConValueID, 0, 30, dt.Rows[0]["CagegoryID"].ToString());
                }

                // JsonConvert writes the Tuple as Item1, the category table, and Item2, the goods
                // list.
                var tuple = new Tuple<DataTable, List<GoodsDetailsModel>>(dt, list);
                if (dt.Rows.Count > 0)
                {
                    rm.isok = "ok";
                    rm.result = JsonConvert.SerializeObject(tuple);
                }
                else
                {
                    rm.isok = "fail";
                    rm.msg = "未查询到相关数据";
                }

                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
        }

        //获取首页配置货物信息-分组
        public string Get_ModuleHomeGoods_List(string username, string password, string userid, string ConSystemType, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            // Returns one page of goods for a configured entry and category. An empty page,
            // including one past the end, comes back as "fail" with "未查询到相关数据".
            ReturnModel rm = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password)) { rm.msg = "接口账号密码有错"; rm.isok = "fail"; return Tools.ModelToJson<ReturnModel>(rm); }

                List<GoodsDetailsModel> list = GetGoodsDetailsList(userid, ConSystemType, ConValueID, pageRows, pageSize, CagegoryID);

                if (list.Count > 0)
                {
                    rm.isok = "ok";
                    rm.result = Tools.ModelToJson<GoodsDetailsModel>(list);
                }
                else
                {
                    rm.isok = "fail";
                    rm.msg = "未查询到相关数据";
                }

                return Tools.ModelToJson<ReturnModel>(rm);
            }
            catch (Exception ex)
            {
                rm.msg = ex.Message;
                rm.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(rm);
            }
        }

        //按配置类型分页获取货物列表
        private List<GoodsDetailsModel> GetGoodsDetailsList(string userid, string ConSystemType, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            // Picks the DAL query by ConSystemType. An unrecognized type leaves dt as an empty
            // table, so the conversion returns whatever GetGoodsListToPhone makes of no rows.
            DataTable dt = new DataTable();
            if (ConSystemType == "自定义")
            {
                dt = DAL.Get_PhoneHomeControlGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID);
            }
            else if (ConSystemType == "自定义渠道")
            {
                dt = DAL.Get_PhoneHomeControlGoodsList_qd(userid, ConValueID, pageRows, pageSize, CagegoryID);
            }
            else if (ConSystemType == "专属菜单")
            {
                dt = DAL.Get_PhoneHomeClientCommonGoodsList_zscdqd(userid, ConValueID, pageRows, pageSize, CagegoryID);
            }
            else if (ConSystemType == "渠道推荐")
            {
                dt = DAL.Get_PhoneHomeChannelGoods_qdtjqd(userid, ConValueID, pageRows, pageSize, CagegoryID);
            }
            else if (ConSystemType == "搜索")
            {
                dt = DAL.Get_GoodsBy_Serach_New(userid, ConValueID, pageRows, pageSize, CagegoryID);
            }

            // The second argument is a label built from the request parameters, without
            // CagegoryID. For example, userid "u1", "搜索", "tea", 0, 30 gives
            // "[u1][搜索][tea][0][30]" followed by the fixed suffix.
            List<GoodsDetailsModel> list = GetGoodsListToPhone(dt, string.Format("[{0}][{1}][{2}][{3}][{4}]更多推荐加载货物列表", userid, ConSystemType, ConValueID, pageRows, pageSize));
            return list;
        }
    }
}
