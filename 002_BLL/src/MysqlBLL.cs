/*
 * Serves a set of interface calls for a mall front end and a mini program. Each call checks an
 * interface username and password, reads or writes data through the DAL and CommonDAL data layers,
 * and returns a ReturnModel serialized to JSON. CheckInterfaceUserPassword must run first in every
 * public method. It resolves the customer code for the username, stores it in _CustomerCode and
 * copies it into the DAL instance, so later queries in the same call use that customer. Every
 * public method wraps its work in a try/catch and reports failures through isok "fail" and msg,
 * without rethrowing. Table results are turned into JSON either directly or through
 * A_ReturnModelInfoWhenDataTable, which treats an empty table as a failure. The goods methods
 * flatten rows into GoodsDetailsModel lists with defaults for blank columns, and the coupon
 * methods grant coupons in one batched transaction and page grant lists.
 */
using MySqlDAL;
using MySqlDAL.CommonModel;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// Main data access object. CheckInterfaceUserPassword sets its _CustomerCode after a
        /// successful check, so the results of its queries depend on which customer was last
        /// authenticated on this instance.
        /// </summary>
        MySqlDAL.DAL DAL;
        /// <summary>
        /// Generic table helper. It is used here for single-column lookups, filtered list queries,
        /// building insert SQL and running a batch of SQL statements as one transaction.
        /// </summary>
        MySqlDAL.CommonDAL CDAL;

        /// <summary>
        /// Customer code from the last credential check on this instance; empty until a check
        /// resolves one. Public methods read it only after the check has passed.
        /// </summary>
        private string _CustomerCode = "";
        /// <summary>
        /// 微商城批量处理可用商品库位类型
        /// </summary>
        private string StoreTypeKy_KY = "批量处理下的可用";
        /// <summary>
        /// 微商城商品不可用库位类型 报损
        /// </summary>
        private string StoreTypeKey_BS = "不可用报损";
        /// <summary>
        /// 微商城商品不可用库位类型 退供
        /// </summary>
        private string StoreTypeKey_TG = "不可用退供";
        /// <summary>
        /// 微商城商品不可用库位类型 过期
        /// </summary>
        private string StoreTypeKey_GQ = "不可用过期";
        /// <summary>
        /// 微商城商品不可用库位类型 销售负责
        /// </summary>
        private string StoreTypeKey_XSFZ = "不可用销售负责";

        /// <summary>
        /// Creates one DAL and one CommonDAL per MysqlBLL instance. Both are then reused by every
        /// method call on that instance.
        /// </summary>
        public MysqlBLL()
        {
            this.DAL = new MySqlDAL.DAL();
            this.CDAL = new CommonDAL();
        }
        #region 基础方法

        /// <summary>
        /// Returns true only when the password equals Tools.InterfacePassword and the username maps
        /// to a non-empty customer code. If the password is wrong, _CustomerCode is left unchanged.
        /// If the password matches, _CustomerCode is overwritten by the lookup, even when the
        /// lookup returns an empty string.
        /// </summary>
        private bool CheckInterfaceUserPassword(string username, string password)
        {
            if (password == Tools.InterfacePassword)
            {
                this._CustomerCode = DAL.CustomerCodeReturn(username);

                // An empty customer code from the lookup means the username has no customer, so
                // the check fails. The DAL instance's customer code is not updated in that case.
                if (this._CustomerCode == "")
                {
                    return false;
                }
                else
                {
                    // Copies the customer code into the DAL so that its customer-scoped queries in
                    // this call use the authenticated customer.
                    DAL._CustomerCode = this._CustomerCode;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 查询表有数据时返回对应信息
        /// </summary>
        private void A_ReturnModelInfoWhenDataTable(DataTable dt, ReturnModel md)
        {
            // A null table or a table with zero rows sets isok to "fail" with the no-data message.
            // Callers that use this helper therefore report an empty result as a failure, unlike
            // methods that serialize the table directly.
            if (dt == null || dt.Rows.Count == 0)
            {
                md.isok = "fail";
                md.msg = "无数据";
            }
            else
            {
                // On success the result holds the JSON text of the whole table, and msg is reset
                // to empty.
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
            }
        }

        #endregion
        #region 前端通用接口
        //获得客户编号
        public string Get_CompanyCode(string username, string password, string userid)
        {
            // Authenticates and returns the customer code resolved for the username as the result.
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // _CustomerCode is known to be non-empty here because the check returned true.
                md.isok = "ok";
                md.result = this._CustomerCode;
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //微信单据提醒参数获取信息
        public string Get_WxSettingInfo(string username, string password, string DomainName, string Type)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }

                // Looks up the settings rows for the domain name. Type names the column to read.
                DataTable dt = DAL.Get_WxSettingInfo(DomainName);

                // No matching row gives a failure whose message names the domain.
                if (dt == null || dt.Rows.Count == 0)
                {
                    md.isok = "fail";
                    md.msg = "未查询到‘" + DomainName + "’对应的微信配置信息";
                }
                else
                {
                    md.isok = "ok";
                    // Only the first row is read. Type must be an existing column name: an unknown
                    // name makes the DataRow indexer throw, and the catch reports it with the
                    // domain in the message.
                    md.result = DataHelper.ToStringNew(dt.Rows[0][Type]);
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                // The message includes the domain name and the exception text.
                md.msg = "查询‘" + DomainName + "’失败ex：" + ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //微信单据提醒参数设置
        public string Post_WxSettingInfo(string username, string password, string DomainName, string Type, string Token, string OutTime)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // res is the row count returned by the DAL update. Zero or less means nothing was
                // written, which is reported as a failure naming the domain and Type.
                int res = DAL.Post_WxSettingInfo(DomainName, Type, Token, OutTime);
                if (res > 0)
                {
                    md.isok = "ok";
                }
                else
                {
                    md.isok = "fail";
                    md.msg = "更新‘" + DomainName + "’下‘" + Type + "’的数据失败";
                }

                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                // Exceptions from the update are reported the same way as in the lookup methods,
                // with the domain name prepended.
                md.msg = "查询‘" + DomainName + "’失败ex：" + ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //根据客户编号获取微信配置
        public string Get_WxSettingInfo_ByCustomerCode(string username, string password, string CustomerCode, string Type)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }

                // Like Get_WxSettingInfo, but the row is found by the CustomerCode argument rather
                // than by domain. The argument is independent of the authenticated customer code.
                DataTable dt = DAL.Get_WxSettingInfo_ByCustomerCode(CustomerCode);

                if (dt == null || dt.Rows.Count == 0)
                {
                    md.isok = "fail";
                    md.msg = "未查询到‘" + CustomerCode + "’对应的微信配置信息";
                }
                else
                {
                    md.isok = "ok";
                    // Reads the column named by Type from the first row only. An unknown column
                    // name throws and is reported by the catch.
                    md.result = DataHelper.ToStringNew(dt.Rows[0][Type]);
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = "查询‘" + CustomerCode + "’失败ex：" + ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //微信小程序链接到H5时，将小程序页面路径和小程序用户编号发送给h5
        public string Get_XCX_Info(string username, string password, string ID)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // First lookup: the XcxYSID column from CompanyWxSettingTable, filtered by the
                // authenticated customer code.
                Hashtable ht_where = new Hashtable();
                ht_where["CustomerCode"] =this._CustomerCode;
                string XcxYSID= CDAL.CommonSingleTableSingleColums("CompanyWxSettingTable", "XcxYSID", ht_where);
                // A fresh Hashtable is used so the CustomerCode condition does not carry into the
                // Tb_MobileMenu lookup, which filters by ID only.
                ht_where = new Hashtable();
                ht_where["ID"] = ID;
                string MiniAppPath = CDAL.CommonSingleTableSingleColums("Tb_MobileMenu", "MiniAppPath", ht_where);
                H5ToMiniAppModel md_h5 = new H5ToMiniAppModel();
                md_h5.XcxYsId= XcxYSID;
                md_h5.XcxMiniAppPath= MiniAppPath;
                md.isok = "ok";
                // The result is the JSON of H5ToMiniAppModel, stored as a string inside the outer
                // ReturnModel JSON. The caller therefore parses the result a second time.
                md.result = Tools.ModelToJson(md_h5);
                return Tools.ModelToJson(md);
            }
            catch (Exception)
            {
                // On an exception only isok is set to "fail"; msg is left as the model's default.
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        /// <summary>
        /// 根据子域名匹配公司信息
        /// </summary>
        public string GetCustomerInfoByDomainName(string username, string password, string DomainName)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // Rows matching the domain name are converted to CompanyInfoModel only when at
                // least one row exists.
                DataTable dt = DAL.GetCustomerInfoByDomainName(DomainName);
                List<CompanyInfoModel> list = new List<CompanyInfoModel>();
                if (dt != null && dt.Rows.Count>0)
                {
                    list = Tools.DataTableToListModel<CompanyInfoModel>(dt);

                }
                // Reports "ok" even when nothing matched; the result is then the serialized empty
                // list.
                md.isok = "ok";
                md.result = Tools.ModelToJson(list);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //微商城获取平台后台公共参数表数据（year,sell）
        public string GetSystemParameter(string username, string password, string type)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // Reads the common parameter rows selected by type. An empty table becomes a
                // failure through the shared helper.
                DataTable dt = DAL.Get_CommonParValue_Table(type);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //商品地区列表
        public string Get_CustomerArea(string username, string password, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // The table is serialized directly, so an empty area list still returns "ok".
                DataTable dt = DAL.Get_CustomerArea(userid);
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //获取渠道信息
        public string Get_Channel_list(string username, string password, string strwhere, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // strwhere and userid are passed unchanged to the DAL, and the table is serialized
                // with no empty check.
                DataTable dt = DAL.Get_Channel_list(strwhere, userid);
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //货物父分类
        public string Get_ParentGoodsCategory_list(string username, string password, string strwhere, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // Same pattern as the channel list: direct serialization, with "ok" even for zero
                // rows.
                DataTable dt = DAL.Get_ParentGoodsCategory_list(strwhere, userid);
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //微商城获取货物明细、货物图片
        public string Get_GoodsDetail_list(string username, string password, string ParentCagegoryName, string userid, string area, string SearchWord)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // Goods are queried for the authenticated customer, not for a customer code passed
                // by the caller.
                string CustomerCode = this._CustomerCode;

                DataTable dt = DAL.Get_AllGoods(ParentCagegoryName, area, CustomerCode, SearchWord);
                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    GoodsDetailsModel Gmodel = new GoodsDetailsModel();
                    // SignID is built as area_GoodsCode_DictCode_price, with the price formatted
                    // as "0.##". For example, area "A", goods "G1", dict "D2" and price 12.50 give
                    // "A_G1_D2_12.5", and a price of 12.00 gives "A_G1_D2_12".
                    Gmodel.SignID = area + "_" + DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                    Gmodel.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    Gmodel.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    Gmodel.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    Gmodel.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    Gmodel.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    // A blank DictContent is shown as "暂无". A blank KeyWord or Rank becomes "0",
                    // so sort and keyword fields are never empty strings.
                    Gmodel.DictContent = DataHelper.ToStringNew(dr["DictContent"]) == "" ? "暂无" : DataHelper.ToStringNew(dr["DictContent"]);
                    Gmodel.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    // Each goods item starts with a purchase quantity of zero.
                    Gmodel.BuyNumber = 0;
                    Gmodel.keyWord = DataHelper.ToStringNew(dr["KeyWord"]) == "" ? "0" : DataHelper.ToStringNew(dr["KeyWord"]);
                    Gmodel.sortName = DataHelper.ToStringNew(dr["Rank"]) == "" ? "0" : DataHelper.ToStringNew(dr["Rank"]);
                    // A ProportionValue of 0 is replaced by 1, so the value is never zero.
                    Gmodel.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    Gmodel.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    list.Add(Gmodel);
                }
                // The list is serialized as a string and nested inside the outer ReturnModel JSON.
                md.result = Tools.ModelToJson(list);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //商品大类
        public string Get_GoodsCategory_list(string username, string password, string ParentCagegoryName, string CustomerCode)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // A null or empty CustomerCode falls back to the authenticated customer, so
                // callers may query either another customer or their own.
                if (string.IsNullOrEmpty(CustomerCode)) { CustomerCode = this._CustomerCode; }
                DataTable dt = DAL.Get_GoodsCategory_list(ParentCagegoryName, CustomerCode);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        /// <summary>
        /// 新的商品细类
        /// </summary>
        public string Get_ThirdGoodsCategory_list(string username, string password, string CagegoryID, string CustomerCode)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // Same fallback to the authenticated customer code as the category list. An empty
                // table becomes a failure through the shared helper.
                if (string.IsNullOrEmpty(CustomerCode)) { CustomerCode = this._CustomerCode; }
                DataTable dt = DAL.Get_ThirdGoodsCategory_list(CagegoryID,CustomerCode);
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //批量处理中，查询商品全部货物
        public string Get_AllGoodsNew(string username, string password)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                DataTable dt = DAL.Get_AllGoodsNew();
                // Adds a "py" column and fills each row with what Tools.GetSpellCode returns for
                // its GoodsName, before the table is serialized.
                dt.Columns.Add("py", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                    dr["py"] = Tools.GetSpellCode(DataHelper.ToStringNew(dr["GoodsName"]));
                }
                // The column is added before the empty check, so an empty table still gets the
                // column but is reported as no data.
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //批量处理中，查询商品全部货物
        public string Get_AllGoodsAndSubsidiaryInfo(string username, string password)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                DataTable dt = DAL.Get_AllGoodsAndSubsidiaryInfo();
                // Same "py" column step as Get_AllGoodsNew, applied to the table that includes
                // subsidiary information.
                dt.Columns.Add("py", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                    dr["py"] = Tools.GetSpellCode(DataHelper.ToStringNew(dr["GoodsName"]));
                }
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        /// <summary>
        /// Converts the rows for GoodsCode into AllBaseGoodsModel objects. It returns "ok" whenever
        /// the conversion succeeds, with no empty-table check.
        /// </summary>
        public string Get_AllBaseGoods(string username, string password,string GoodsCode)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                DataTable dt = DAL.Get_AllBaseGoods(GoodsCode);
                List<AllBaseGoodsModel> list = Tools.DataTableToListModel<AllBaseGoodsModel>(dt);
                md.isok = "ok";
                md.result = Tools.ModelToJson(list);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //微信小程序批量处理中，查询商品全部货物
        public string Get_AllBaseGoods_xcx(string username, string password, string type, string name)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // type and name are passed to the DAL unchanged, and the converted list is
                // returned the same way as Get_AllBaseGoods.
                DataTable dt = DAL.Get_AllBaseGoods_xcx(type, name);
                List<AllBaseGoodsModel> list = Tools.DataTableToListModel<AllBaseGoodsModel>(dt);
                md.isok = "ok";
                md.result = Tools.ModelToJson(list);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        //根据地区查询类目集合
        public string Get_CategoryNamelistByArea_xcx(string username, string password, string area, string ParentCagegoryName)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
               // Starts as an empty table; either branch below replaces it with a query result.
               DataTable dt_temp = new DataTable();

                // Any category name other than "常用货物" is queried per area. The common-goods branch
                // uses a separate query whose rows can repeat categories.
                if (ParentCagegoryName!= "常用货物")
                {
                    //这里查询每个地区对应的商品类目
                    dt_temp = DAL.Get_CategoryNamelistByArea_xcx(area, ParentCagegoryName);
                }
                else
                {
                    // The common-goods rows are projected to (CagegoryID, CategoryName) pairs.
                    // Distinct compares anonymous objects by value, so repeated pairs collapse.
                    // They are then sorted by CagegoryID as strings, so "10" sorts before "2".
                    dt_temp = DAL.Get_CategoryNamelistByCommon_xcx(area);
                    //去除重复项 并重新排序

                    var result = dt_temp.AsEnumerable()
                     .Select(x => new
                     {
                         CagegoryID= x.Field<string>("CagegoryID"),
                         CategoryName = x.Field<string>("CategoryName"),
                     }).Distinct().OrderBy(x=>x.CagegoryID).ToList();

                    // Clear removes the rows but keeps the columns.
                    dt_temp.Clear();
                    foreach (var item in result)
                    {
                        // Rows.Add assigns values by column position, so the query's first two
                        // columns must be CagegoryID and CategoryName, in that order.
                        dt_temp.Rows.Add(item.CagegoryID, item.CategoryName);
                    }
                }
                // Either branch ends in the shared empty check, so no categories is reported as a
                // failure.
                A_ReturnModelInfoWhenDataTable(dt_temp, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //微商城获取货物明细、货物图片
        public string Get_GoodsDetail_list_xcx(string username, string password, string type, string CategoryName, string userid, string area, string ClientNo)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                string CustomerCode = this._CustomerCode;
                List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
                // The customer-specific branch runs only when ClientNo is not "" and type is
                // "常用货物". A null ClientNo is not equal to "", so it also takes that branch.
                // CustomerDAL gets the authenticated customer code before querying.
                DataTable dt = new DataTable();
                //如果是常用货物中，并且是门店下单调用该方法
                if (ClientNo !="" &&  type == "常用货物")
                {
                    CustomerDAL cd = new CustomerDAL();
                    cd._CustomerCode = this._CustomerCode;
                    dt = cd.Get_Goods_list_common_By_ParentCagegoryName_ClientNo(CategoryName, ClientNo);
                }
                else
                {
                    // All other calls use DAL.Get_AllGoods_xcx, passing userid, area, the
                    // authenticated customer code, type, CategoryName and two zero arguments.
                    dt = DAL.Get_AllGoods_xcx(userid, area, CustomerCode, type, CategoryName, 0, 0);
                }

                // Only a null table is reported as "未查询到相关数据". An empty table falls through and
                // returns "ok" with an empty list.
                if (dt == null)
                {
                    md.isok = "fail";
                    md.msg = "未查询到相关数据";
                    return Tools.ModelToJson(md);
                }

                foreach (DataRow dr in dt.Rows)
                {
                    GoodsDetailsModel Gmodel = new GoodsDetailsModel();
                    // Here the price in SignID is formatted with "F2", unlike "0.##" in
                    // Get_GoodsDetail_list. A price of 12.5 gives "..._12.50" here and "..._12.5"
                    // there, so the SignID text from the two methods differs.
                    Gmodel.SignID = area + "_" + DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("F2");
                    Gmodel.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                    Gmodel.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                    Gmodel.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                    Gmodel.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                    Gmodel.DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                    Gmodel.DictContent = DataHelper.ToStringNew(dr["DictContent"]) == "" ? "暂无" : DataHelper.ToStringNew(dr["DictContent"]);
                    Gmodel.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                    Gmodel.BuyNumber = 0;
                    Gmodel.keyWord = DataHelper.ToStringNew(dr["KeyWord"]) == "" ? "0" : DataHelper.ToStringNew(dr["KeyWord"]);
                    Gmodel.sortName = DataHelper.ToStringNew(dr["Rank"]) == "" ? "0" : DataHelper.ToStringNew(dr["Rank"]);
                    Gmodel.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                    Gmodel.PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
                    // Unlike Get_GoodsDetail_list, each row's Note is also copied, so the source
                    // table must have a Note column.
                    Gmodel.Note = DataHelper.ToStringNew(dr["Note"]);
                    list.Add(Gmodel);
                }
                md.result = Tools.ModelToJson(list);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }


        #region 物流人员代客户下单专用方法
        //获取优惠券发布列表
        public string Get_CouponAnnounce_List(string username, string password, string userid)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                // The list comes from the DAL without parameters and is serialized directly, so an
                // empty list still returns "ok".
                DataTable dt = DAL.Get_CouponAnnounce_List();
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        //向客户发放优惠券

        public string Post_GrantCouponAnnounce(string username, string password, string UserID, string TrueName, string CouponID, string ClientJson)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                Hashtable ht_where = new Hashtable();
                ht_where["ID"] = CouponID;
                // Loads the coupon announcement by ID. If no row matches, Rows[0] throws and the
                // catch returns "fail" with the exception message.
                DataTable dt_ca= CDAL.CommonSingleTableList("CouponAnnounceView", ht_where);
                // Remaining coupons are CouponNum minus UseNumber. For example, 100 issued and 97
                // used leave 3, so only the first 3 clients in ClientJson receive one.
                int CouponNum = DataHelper.ToInt(dt_ca.Rows[0]["CouponNum"]) - DataHelper.ToInt(dt_ca.Rows[0]["UseNumber"]);
                DateTime CBegDate = DataHelper.ToDateTime(dt_ca.Rows[0]["BegDate"]);
                DateTime CEndDate = DataHelper.ToDateTime(dt_ca.Rows[0]["EndDate"]);
                string EffectTimeType = dt_ca.Rows[0]["EffectTimeType"].ToString();
                int DayNum= DataHelper.ToInt(dt_ca.Rows[0]["DayNum"]);
                int HourNum = DataHelper.ToInt(dt_ca.Rows[0]["HourNum"]);
                int MinuteNum = DataHelper.ToInt(dt_ca.Rows[0]["MinuteNum"]);
                string CouponName = dt_ca.Rows[0]["CouponName"].ToString();
                // For the "天数" type, validity runs from now until now plus DayNum days, HourNum
                // hours and MinuteNum minutes. For example, 1 day, 2 hours and 30 minutes starting
                // at 10:00 ends at 12:30 the next day. For any other type, EndDate from the row is
                // kept.
                if (EffectTimeType == "天数")
                {
                    CBegDate = DateTime.Now;
                    DateTime dt= DateTime.Now;
                    dt= dt.AddDays(DayNum);
                    dt=dt.AddHours(HourNum);
                    CEndDate =dt.AddMinutes(MinuteNum);
                }

                // ClientJson is parsed into a table whose rows must carry ClientNo and ClientName
                // columns.
                DataTable dt_kh = Tools.JsonToDataTable_NEW(ClientJson);
                Hashtable ht_insert = new Hashtable();
                List<string> sqlstr = new List<string>();
                string clientNoStr = "";
                foreach (DataRow item in dt_kh.Rows)
                {
                    // The loop stops as soon as the remaining count reaches zero. Later clients
                    // get no coupon and are not listed in the result.
                    if (CouponNum <= 0) { break; }
                    ht_insert["CustomerCode"] = this._CustomerCode;
                    ht_insert["GrantType"] = "销售发放";
                    ht_insert["ClientNo"] = item["ClientNo"];
                    ht_insert["ClientName"] = item["ClientName"];
                    ht_insert["CouponID"] = CouponID;
                    ht_insert["CouponName"] = CouponName;
                    ht_insert["CouponState"] = "有效";
                    ht_insert["EffectTimeType"] = EffectTimeType;
                    ht_insert["DayNum"] = DayNum;
                    ht_insert["ReceiveTime"] = DateTime.Now;
                    ht_insert["DeadLine"] = CEndDate;
                    ht_insert["AddName"] = TrueName;
                    // Only the insert SQL is built here; nothing is written until the batch runs.
                    // The Hashtable is cleared after each row so it can be reused for the next
                    // client.
                    sqlstr.Add(CDAL.CommonInsert_ReturnSql("CouponReceiveUseInf", ht_insert));
                    ht_insert.Clear();
                    CouponNum--;
                    // Builds a comma-separated list of the clients that were granted a coupon. For
                    // example, "C1,C2," becomes "C1,C2" after TrimEnd.
                    clientNoStr += item["ClientNo"].ToString()+",";
                }

                // All inserts run through CommonTranBathSql as one batch. On a false result, no
                // client numbers are returned.
                if (CDAL.CommonTranBathSql(sqlstr))
                {
                    md.isok = "ok";
                    md.result = clientNoStr.TrimEnd(',');
                }
                else
                {
                    md.isok = "fail";
                    md.msg = "发放失败";
                    md.result = "";
                }

                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }

        /// <summary>
        /// Returns one page of coupon grant rows, with a used/valid summary for the whole filtered
        /// set in msg.
        /// </summary>
        public string Get_CouponAnnounceGrant_List(string username, string password, 
            string clientNo, string Type, string BeginDate, string EndDate,
            string area, string leadUserID,
            int PageRows, int PageSize)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = "fail";
                    return Tools.ModelToJson(md);
                }
                DataTable dt = DAL.Get_CouponAnnounceGrantList(clientNo, Type, BeginDate,EndDate, area, leadUserID);

                int usedNum = 0;decimal useMoney = 0;
                int validNum = 0;
                // The counts are taken from the full, unpaged table, so the summary covers every
                // matching grant and not just the current page.
                if (dt != null && dt.Rows.Count >= 0)
                {
                    //统计已使用和有效的优惠券数量
                    usedNum = dt.AsEnumerable().Where(x => x.Field<string>("CouponState") == "已使用").Count();
                    // Rows whose CouponState is neither "已使用" nor "有效" are counted in neither
                    // total.
                    validNum = dt.AsEnumerable().Where(x => x.Field<string>("CouponState") == "有效").Count();
                }
                
                // The page is cut from the full table by DataHelper.ToTableSkip, using PageRows
                // and PageSize.
                DataTable dt_return = DataHelper.ToTableSkip(dt, PageRows, PageSize);
                md.isok = "ok";
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt_return);
                // On success msg holds the summary rather than an error. For example, 5 used and
                // 12 valid give "已使用5/未使用12".
                md.msg = string.Format("已使用{0}/未使用{1}", usedNum, validNum);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = "fail";
                return Tools.ModelToJson(md);
            }
        }
        #endregion
        #endregion
    }
}
