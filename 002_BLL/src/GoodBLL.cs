/*
 * Serves the goods catalogue endpoints: category trees, goods lists, goods detail and user
 * favourites, plus reading and saving the custom order of top-level categories. Each public string
 * endpoint first checks the interface credentials, then queries _GoodDAL or _CDAL, maps rows to
 * models and wraps them in a ReturnModel serialized as JSON, with the payload itself a nested JSON
 * string. Exceptions become a "fail" result that carries the exception message. Label data is
 * loaded once per request by GetAllLabRelateInfo and matched to each item through
 * GetLabRelateInfo. Sales figures come from GetGoodsSalesVolume, which adds outbound totals from
 * one shared table to a base number derived from the goods code.
 */
using MySqlDAL;
using CommonModel = MySqlDAL.CommonModel;
using ClassQueryModel = MySqlDAL.ClassQueryModel;
using MySqlDAL.CommonModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Configuration;
using System.Web.Script.Serialization;

namespace BLL
{
    /// <summary>
    /// Queries are scoped by _CustomerCode from BaseBLL, which callers set through SetCustomerCode
    /// before using the instance.
    /// </summary>
    public class GoodBLL : BaseBLL
    {
        #region 商品分类接口

        #region 获取商品一级分类
        /// <summary>
        /// 获取商品一级分类
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="userid">店铺登录账号</param>
        /// <returns></returns>
        public string GetParentGoodsCategoryList(string username,string password,string userid)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                // The credential check comes before any data access; a wrong pair returns "fail"
                // without touching the database.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }

                List<CommonModel.ParentGoodsCategoryModel> list = GetParentGoodsCategoryList();

                // The list is serialized here and then again inside the ReturnModel, so clients
                // must decode result as a second JSON string.
                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }
        /// <summary>
        /// 获取商品一级分类列表
        /// </summary>
        /// <returns></returns>
        private List<CommonModel.ParentGoodsCategoryModel> GetParentGoodsCategoryList()
        {
            DataTable dt = _GoodDAL.GetParentGoodsCategoryList("");
            List<CommonModel.ParentGoodsCategoryModel> list = new List<CommonModel.ParentGoodsCategoryModel>();
            foreach (DataRow dr in dt.Rows)
            {
                CommonModel.ParentGoodsCategoryModel model = new CommonModel.ParentGoodsCategoryModel();
                model.ParentCagegoryID = DataHelper.ToStringNew(dr["ParentCagegoryID"]);
                model.ParentCagegoryName = DataHelper.ToStringNew(dr["ParentCagegoryName"]);
                model.ImgUrl = DataHelper.ToStringNew(dr["ImgUrl"]);
                list.Add(model);
            }

            return list;
        }
        #endregion

        #region 根据商品一级分类获取二级分类
        /// <summary>
        /// 根据商品一级分类获取二级分类 GetGoodsCategoryByArea
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="userid">店铺登录账号</param>
        /// <param name="ParentCagegoryName">商品一级分类名称,为空查询全部</param>
        /// <returns></returns>
        public string GetGoodsCategoryByArea(string username, string password, string userid, string ParentCagegoryName)
        {
            
            ReturnModel result = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                // The area derived from the shop account and customer code limits which
                // second-level categories are returned.
                string CurrentAccountType_area = GetClientArea(userid, _CustomerCode);
                //根据商品一级分类获取二级分类
                DataTable dt = _GoodDAL.GetGoodsCategoryByArea(CurrentAccountType_area, ParentCagegoryName);
                // Second-level categories use their own label type, keyed by category ID rather
                // than goods code.
                Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = GetAllLabRelateInfo(CommonModel.EnumLabType.二级类);
                List<CommonModel.CategoryInfoModel> list = new List<CommonModel.CategoryInfoModel>();
                foreach (DataRow item in dt.Rows)
                {
                    CommonModel.CategoryInfoModel model = new CommonModel.CategoryInfoModel(item);
                    //获取二级分类标签
                    model.Labs = GetLabRelateInfo(model.CagegoryID, dicLab);
                    list.Add(model);
                }
                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }
        #endregion

        /// <summary>
        /// 获取商品三级分类列表
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="userid">店铺登录账号</param>
        /// <param name="CagegoryID">商品二级类ID 为空查询全部</param>
        /// <returns></returns>
        public string GetGoodsThirdCategoryByArea(string username, string password, string userid, string CagegoryID)
        {
            ReturnModel result = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                string CurrentAccountType_area = GetClientArea(userid, _CustomerCode);

                // Unlike second-level categories, third-level categories get no labels.
                DataTable dt = _GoodDAL.GetGoodsThirdCategoryByArea(CurrentAccountType_area, CagegoryID);
                List<CommonModel.ThirdCategoryInfoModel> list = new List<CommonModel.ThirdCategoryInfoModel>();
                foreach (DataRow item in dt.Rows)
                {
                    CommonModel.ThirdCategoryInfoModel model = new CommonModel.ThirdCategoryInfoModel(item);

                    list.Add(model);
                }
                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="CategoryName">子类分类名称(为空查全部)</param>
        /// <param name="userid">店铺登录账号</param>
        /// <returns></returns>
        public string GetGoodsListByCategoryName(string username, string password,  string CategoryName, string userid)
        {
            ReturnModel result = new ReturnModel();
            try
            {

                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                DataTable dt = new DataTable();
                string CurrentAccountType_area = GetClientArea(userid, _CustomerCode);
                // Only an empty string selects all goods in the area; a null CategoryName is not
                // equal to "" and takes the category-name branch.
                if (CategoryName != "")
                {
                    dt = _GoodDAL.GetGoodslistByCategoryName(CategoryName, userid, CurrentAccountType_area);
                }
                else
                {
                    dt = _GoodDAL.GetGoodslistALL(CurrentAccountType_area);
                }


                //总销量
                DataTable dtCount = _GoodDAL.GetGoodsSalesVolume("");
                //获取全部商品标签
                Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = GetAllLabRelateInfo(CommonModel.EnumLabType.货物名);
               
                List<GoodsInfoModel> list = new List<GoodsInfoModel>();
                foreach (DataRow item in dt.Rows)
                {
                    // Each row becomes one item; unlike the favourites list, duplicates are not
                    // removed here.
                    GoodsInfoModel model = new GoodsInfoModel(item);
                    //计算总销量
                    model.SaleNumber = GetGoodsSalesVolume(model.GoodsCode, model.DictContent, dtCount);

                    //获取商品标签
                    model.Labs = GetLabRelateInfo(model.GoodsCode, dicLab);
                    list.Add(model);
                }

                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }


        /// <summary>
        /// 根据三级类获取商品列表
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ThirdCagegoryID"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string GetGoodsListByThirdCategoryName(string username, string password,  string ThirdCagegoryID, string userid)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                DataTable dt = new DataTable();
                string CurrentAccountType_area = GetClientArea(userid, _CustomerCode);
                // Same branching as the category-name list: an empty ID returns every goods item
                // in the area.
                if (ThirdCagegoryID != "")
                {
                    dt = _GoodDAL.GetGoodslistByThirdCategoryName(ThirdCagegoryID, userid, CurrentAccountType_area);
                }
                else
                {
                    dt = _GoodDAL.GetGoodslistALL(CurrentAccountType_area);
                }


                //总销量
                DataTable dtCount = _GoodDAL.GetGoodsSalesVolume("");
                //获取全部商品标签
                Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = GetAllLabRelateInfo(CommonModel.EnumLabType.货物名);

                List<GoodsInfoModel> list = new List<GoodsInfoModel>();
                foreach (DataRow item in dt.Rows)
                {
                    GoodsInfoModel model = new GoodsInfoModel(item);
                    //计算总销量
                    model.SaleNumber = GetGoodsSalesVolume(model.GoodsCode, model.DictContent, dtCount);

                    //获取商品标签
                    model.Labs = GetLabRelateInfo(model.GoodsCode, dicLab);
                    list.Add(model);
                }

                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 获取自定义排序后的商品一级分类
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="QueryJson">查询条件</param>
        /// <returns></returns>
        public string GetParentGoodsCategoryCustomSortList(string username, string password, string QueryJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                // The deserialized MenuType selects which saved sort set is applied.
                ClassQueryModel.ParentGoodsCategoryQueryModel queryModel = Tools.JsonToModel2Single<ClassQueryModel.ParentGoodsCategoryQueryModel>(QueryJson);
                List<CommonModel.ParentGoodsCategoryModel> list = GetParentGoodsCategorySortList(queryModel);

                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }

        /// <summary>
        /// 获取一级分类自定义排序(一级分类ID对应排序号)
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public Dictionary<string, int> GetGetParentGoodsCategorySortDic(ClassQueryModel.ParentGoodsCategoryQueryModel queryModel)
        {
            Hashtable ht = new Hashtable();
            ht["MenuType"] = queryModel.MenuType;
            ht["CustomerCode"] = _CustomerCode;
            ht["IsDel"] = 0;
            // Only non-deleted sort rows for this customer and menu type are read, and only the
            // Sort and ParentCagegoryID columns.
            DataTable dt = _CDAL.CommonSingleTableList("ParentGoodsCategoryCustomSort", ht, new string[] { "Sort", "ParentCagegoryID" });
            Dictionary<string, int> dicSort = new Dictionary<string, int>();
            foreach (DataRow dr in dt.Rows)
            {
                // If one category ID appears more than once, the first row's sort number is kept
                // and later ones are ignored.
                if (!dicSort.ContainsKey(DataHelper.ToStringNew(dr["ParentCagegoryID"])))
                {
                    dicSort.Add(DataHelper.ToStringNew(dr["ParentCagegoryID"]), DataHelper.ToInt(dr["Sort"]));
                }
            }
            return dicSort;
        }

        /// <summary>
        /// 获取按自定义排序的一级分类列表,未设置排序的排在最后
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public List<CommonModel.ParentGoodsCategoryModel> GetParentGoodsCategorySortList(ClassQueryModel.ParentGoodsCategoryQueryModel queryModel)
        {
            Dictionary<string, int> sortDict = GetGetParentGoodsCategorySortDic(queryModel);
            List<CommonModel.ParentGoodsCategoryModel> list = GetParentGoodsCategoryList();
            // Categories without a saved sort get int.MaxValue and go last; OrderBy is stable, so
            // they keep their original relative order. For example, sorts {B:1, A:2} applied to
            // [A, B, C] give [B, A, C].
            list = list.OrderBy(x =>
            {
                int sort;
                return sortDict.TryGetValue(x.ParentCagegoryID, out sort) ? sort : int.MaxValue;
            }).ToList();
            return list;
        }

        /// <summary>
        /// 保存一级分类自定义排序
        /// </summary>
        /// <param name="username">接口账号</param>
        /// <param name="password">接口密码</param>
        /// <param name="UserName">操作人</param>
        /// <param name="PostJson">排序数据</param>
        /// <returns></returns>
        public string PostParentGoodsCategorySort(string username, string password, string UserName, string PostJson)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                List<MySqlDAL.Model.ParentGoodsCategoryCustomSortModel> list = Tools.JsonToModel2<MySqlDAL.Model.ParentGoodsCategoryCustomSortModel>(PostJson);
                // An empty post is rejected before any SQL is built.
                if (!(list.Count > 0))
                {
                    result.msg = "一级类自定义排序数据为空";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                // All items must share one MenuType, because the soft delete below uses
                // list[0].MenuType for the whole set.
                if (list.GroupBy(x => x.MenuType).Count() != 1)
                {
                    result.msg = "一级类自定义排序菜单类型只能有一个值";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                List<BathSqlModel> listSql = new List<BathSqlModel>();
                //先将原排序标记为删除
                Hashtable htWhere = new Hashtable();
                htWhere["CustomerCode"] = _CustomerCode;
                htWhere["MenuType"] = list[0].MenuType;
                Hashtable htUpdate = new Hashtable();
                htUpdate["IsDel"] = 1;
                // Every existing sort row for this customer and menu type is marked deleted, and
                // the new rows are inserted after it in the same batch, so the posted list
                // replaces the whole previous order.
                listSql.Add(_CDAL.CommonUpdate_ReturnBathSql("ParentGoodsCategoryCustomSort", htUpdate, htWhere, ""));
                // One timestamp is taken so that all rows in this save share the same CreateDate.
                DateTime now = DateTime.Now;
                Hashtable htInsert = new Hashtable();
                foreach (MySqlDAL.Model.ParentGoodsCategoryCustomSortModel item in list)
                {
                    // The same Hashtable is reused for every row, so each insert call must build
                    // its SQL from these values before the next Clear.
                    htInsert.Clear();
                    htInsert["CustomerCode"] = _CustomerCode;
                    htInsert["MenuType"] = item.MenuType;
                    htInsert["ParentCagegoryID"] = item.ParentCagegoryID;
                    htInsert["Sort"] = item.Sort;
                    htInsert["CreateDate"] = now;
                    // CreateID is always 0; the operator is recorded only by name in Creator.
                    htInsert["CreateID"] = 0;
                    htInsert["Creator"] = UserName;
                    htInsert["IsDel"] = 0;
                    listSql.Add(_CDAL.CommonInsert_ReturnBathSql("ParentGoodsCategoryCustomSort", htInsert, ""));
                }
                // The update and all inserts are sent together in one batch call; a false result
                // is reported as a failed save.
                if (!_CDAL.CommonTranBathSqlPar(listSql))
                {
                    result.msg = "一级类自定义排序更新失败";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                result.result = null;
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
        }


        #endregion
        #region 货物接口
        /// <summary>
        /// 货物详情
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public string GetGoodDetail(string username, string password, string userid, string GoodsCode)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }
                DataTable dt = new DataTable();
                string CurrentAccountType_area = GetClientArea(userid, _CustomerCode);
                dt = _GoodDAL.GetGoodDetail(GoodsCode, CurrentAccountType_area);
                //获取全部商品标签
                Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = GetAllLabRelateInfo(CommonModel.EnumLabType.货物名);

                // Only the first matching row is used; no rows produces "fail" with a not-found
                // message.
                if (dt != null && dt.Rows.Count > 0)
                {
                    //总销量
                    DataTable dtCount = _GoodDAL.GetGoodsSalesVolume(GoodsCode);
                    // Favourite state is resolved per shop account and goods code and stored as
                    // display text.
                    string CollectState = _GoodDAL.GoodsIsExistInCommGoods(userid, GoodsCode) ? "已收藏" : "未收藏";

                    GoodsInfoModel model = new GoodsInfoModel(dt.Rows[0]);
                    //获取商品标签
                    model.Labs = GetLabRelateInfo(model.GoodsCode, dicLab);
                    model.CollectState = CollectState;

                    model.SaleNumber = GetGoodsSalesVolume(model.GoodsCode, model.DictContent, dtCount);
                    result.result = Tools.ModelToJson(model);
                    result.isok = "ok";
                    result.msg = "";
                }
                else
                {
                    result.msg = "没有找到该商品";
                    result.isok = "fail";
                }

                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
            
           
        }
        /// <summary>
        /// 获取用户收藏商品
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="ParentCagegoryName"></param>
        /// <param name="clientNo"></param>
        /// <param name="accountNo"></param>
        /// <returns></returns>
        public string GetUserCommonGoods(string username, string password, string ParentCagegoryName,string clientNo,string accountNo)
        {
            ReturnModel result = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    result.msg = "接口账号密码有错";
                    result.isok = "fail";
                    return Tools.ModelToJson(result);
                }

                DataTable dt = new DataTable();
                // A non-empty shop account selects favourites scoped by its area; otherwise
                // favourites are read by client number with an empty first argument.
                if (DataHelper.ToStringNew(accountNo) != "")
                {
                    //根据店铺账号查询
                    string CurrentAccountType_area = GetClientArea(accountNo, _CustomerCode);
                    dt = _GoodDAL.GetCommonGoodsByAccountno(CurrentAccountType_area, accountNo);
                }
                else
                {
                    dt = _GoodDAL.GetCommonGoodsByClientNo("",clientNo);
                }

               
                //总销量
                DataTable dtCount = _GoodDAL.GetGoodsSalesVolume("");
                //获取全部商品标签
                Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = GetAllLabRelateInfo(CommonModel.EnumLabType.货物名);

                List<GoodsInfoModel> list = new List<GoodsInfoModel>();
                foreach (DataRow item in dt.Rows)
                {
                    GoodsInfoModel model = new GoodsInfoModel(item);
                    //同一个分类下有同一个产品重复
                    if (list.Any(x => x.SignID == model.SignID))
                    {
                        continue;
                    }
                    //计算总销量
                    model.SaleNumber = GetGoodsSalesVolume(model.GoodsCode, model.DictContent, dtCount);
                    // Every returned item came from the favourites query, so all are marked as
                    // favourited.
                    model.CollectState = "已收藏";
                    //获取商品标签
                    model.Labs = GetLabRelateInfo(model.GoodsCode, dicLab);
                    list.Add(model);
                }

                result.result = Tools.ModelToJson(list);
                result.isok = "ok";
                result.msg = "";
                return Tools.ModelToJson(result);
            }
            catch (Exception ex)
            {
                result.msg = ex.Message;
                result.isok = "fail";
                return Tools.ModelToJson(result);
            }
           
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 根据关联ID获取标签
        /// </summary>
        /// <param name="RelateID"></param>
        /// <param name="dicLabRelateInfo"></param>
        /// <returns></returns>
        public List<CommonModel.LabRelateInfoModel> GetLabRelateInfo(string RelateID, Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLabRelateInfo)
        {
            List<CommonModel.LabRelateInfoModel> strReturn;
            // A found entry returns the list held in the dictionary, so callers share it; a
            // missing ID gets a new empty list rather than null.
            if (dicLabRelateInfo.TryGetValue(RelateID, out strReturn))
            {
                return strReturn;
            }
            else
            {
                return new List<CommonModel.LabRelateInfoModel>();
            }
        }
        /// <summary>
        /// 获取对应类型的标签信息
        /// </summary>
        /// <param name="enumLabType"></param>
        /// <returns></returns>
        public Dictionary<string, List<CommonModel.LabRelateInfoModel>> GetAllLabRelateInfo(CommonModel.EnumLabType enumLabType)
        {
            // Filters by the enum member's name as RelateMod, the current customer, and enabled
            // labels only.
            Hashtable htLab = new Hashtable
            {
                { "RelateMod",enumLabType.ToString()},
                {"CustomerCode",_CustomerCode},
                {"IsEnable","是" }
            };
            DataTable dt = _CDAL.CommonSingleTableList("LabRelateInfo", htLab, new string[] { "RelateID", "LabType", "LabName", "PicUrl" });
            List<CommonModel.LabRelateInfoModel> list = new List<CommonModel.LabRelateInfoModel>();
            //商品ID对应的标签集合
            Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicRelateToLabInfo = new Dictionary<string, List<CommonModel.LabRelateInfoModel>>();
            foreach (DataRow dr in dt.Rows)
            {
                string RelateID = DataHelper.ToStringNew(dr["RelateID"]);
                // Rows with an empty RelateID are skipped, so such labels never reach any item.
                if (!string.IsNullOrEmpty(RelateID))
                {
                    //让一个RelateID 存放多个标签
                    if (dicRelateToLabInfo.ContainsKey(RelateID))
                    {
                        dicRelateToLabInfo[RelateID].Add(new CommonModel.LabRelateInfoModel(dr));
                    }
                    else
                    {
                        // The first label for a RelateID creates its list; later labels for the
                        // same ID append to it, keeping row order.
                        dicRelateToLabInfo[RelateID] = new List<CommonModel.LabRelateInfoModel>();
                        dicRelateToLabInfo[RelateID].Add(new CommonModel.LabRelateInfoModel(dr));
                    }
                }
            }
            return dicRelateToLabInfo;
        }
        /// <summary>
        /// 获取商品的一级父级分类
        /// </summary>
        /// <returns></returns>
        public  Dictionary<string, string> GetAllGoodsParentCagegoryName()
        {
            // Maps each enabled goods code to its top-level category name; if a code appears more
            // than once, the first row wins.
            string[] strColumn = new string[] { "ParentCagegoryName", "GoodsCode" };
            Hashtable ht = new Hashtable();

            ht["IsEnable"] = "是";
            DataTable dt = _CDAL.CommonSingleTableList("Goods", ht, strColumn);
            Dictionary<string, string> dicGoods = new Dictionary<string, string>();
            foreach (DataRow dr in dt.Rows)
            {
                if (!dicGoods.ContainsKey(DataHelper.ToStringNew(dr["GoodsCode"])))
                {
                    dicGoods.Add(DataHelper.ToStringNew(dr["GoodsCode"]), DataHelper.ToStringNew(dr["ParentCagegoryName"]));
                }
            }
            return dicGoods;
        }
        /// <summary>
        /// 计算商品销量(基础数值200到500加上统计的出库数量)
        /// </summary>
        /// <param name="GoodsCode"></param>
        /// <param name="DictContent"></param>
        /// <param name="dt"></param>
        private int GetGoodsSalesVolume(string GoodsCode, string DictContent, DataTable dt)
        {
            // Base figure from the goods code: values above 500 are capped at 500 and values below
            // 200 get 200 added, e.g. 650 becomes 500, 150 becomes 350, and 300 is unchanged.
            int Sales = Tools.GetNumberByGoodsCode(GoodsCode);
            if (Sales > 500)
            {
                Sales = 500;
            }
            else if (Sales < 200)
            {
                Sales = 200 + Sales;
            }

            // With no volume table the base figure is returned alone.
            if (dt == null) return DataHelper.ToInt(Sales);

            // A row must match both goods code and spec text; if several match, only the first is
            // used.
            DataRow drCount = dt.AsEnumerable().Where(x => x.Field<string>("GoodsCode") == GoodsCode && x.Field<string>("DictContent") == DictContent).FirstOrDefault();
            if (drCount == null)
            {
                return DataHelper.ToInt(Sales);
            }
            else
            {
                //查询统计的数量+输入的数量(为了避免调用2次sql执行一次后面加上逻辑生成的数值)
                decimal Total = Sales + drCount.Field<decimal>("OutTotalQuantity");
                // Base plus counted outbound quantity, e.g. base 350 and OutTotalQuantity 12 give
                // 362.
                return DataHelper.ToInt(Total);
            }
        }

        #endregion 
    }
}
