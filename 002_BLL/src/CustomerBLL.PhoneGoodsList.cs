/*
 * Builds the phone-facing goods list from a detail DataTable, keeping one entry per
 * goods/spec/price and attaching goods-name labels, and looks up a client account's display name.
 * GetGoodsListToPhone uses a GoodBLL bound to this customer's code, so labels come from the same
 * customer scope. It loads every label once and then matches labels to each row from that map. Any
 * exception is logged under the caller's Type tag and turned into an empty list.
 */
using MySqlDAL.CustomerModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using MySqlDAL;
using CommonModel = MySqlDAL.CommonModel;
using System.Web.Script.Serialization;

namespace BLL
{
    public partial class CustomerBLL
    {
        private List<GoodsDetailsModel> GetGoodsListToPhone(DataTable dtDetail,string Type)
        {
            List<GoodsDetailsModel> list = new List<GoodsDetailsModel>();
            GoodBLL BLL = new GoodBLL();
            // Must run before GetAllLabRelateInfo, because that query filters labels by the
            // customer code held in the GoodBLL instance.
            BLL.SetCustomerCode(_CustomerCode);
            try
            {
                if (dtDetail.Rows.Count > 0)
                {
                    // One query loads all enabled goods-name labels keyed by RelateID; each row
                    // below then reads from this map instead of querying again.
                    Dictionary<string, List<CommonModel.LabRelateInfoModel>> dicLab = BLL.GetAllLabRelateInfo(CommonModel.EnumLabType.货物名);
                    foreach (DataRow dr in dtDetail.Rows)
                    {
                        GoodsDetailsModel model = new GoodsDetailsModel();
                        // The dedup key joins code, spec and price with "0.##" formatting, e.g.
                        // GoodsCode "A1", DictCode "D2", price 12.50 gives "A1_D2_12.5", so 12.50
                        // and 12.5 produce the same key.
                        model.SignID = DataHelper.ToStringNew(dr["GoodsCode"]) + "_" + DataHelper.ToStringNew(dr["DictCode"]) + "_" + DataHelper.ToDecimal(dr["SaleNewPrice"]).ToString("0.##");
                        //同一个商品同规格同价格只保留一条
                        if (list.FirstOrDefault(x => x.SignID == model.SignID) != null)
                        {
                            // The first row with a given key wins; later duplicates are dropped,
                            // and the lookup scans the whole list each time.
                            continue;
                        }
                        model.GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                        model.GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
                        model.DictCode = DataHelper.ToStringNew(dr["DictCode"]);

                        model.SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);

                        model.BuyNumber = 0;
                        // A ProportionValue of 0 is stored as 1; any other value is kept as is.
                        model.ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
                        model.PictureUrl = Tools.GetDominUrlFxg(DataHelper.ToStringNew(dr["PictureUrl"]));
                        model.CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
                        model.CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
                        model.DictContent = DataHelper.ToStringNew(dr["DictContent"]);
                        model.Note = DataHelper.ToStringNew(dr["Note"]);
                        // A non-empty RankPrice is wrapped in parentheses, e.g. "5" becomes "(5)";
                        // an empty one stays "".
                        model.RankPrice = DataHelper.ToStringNew(dr["RankPrice"]) == "" ? "" : "(" + DataHelper.ToStringNew(dr["RankPrice"]) + ")";
                        //获取商品标签
                        model.Labs = BLL.GetLabRelateInfo(model.GoodsCode, dicLab);
                        list.Add(model);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Tools.WriteLog(ex.Message, "【"+Type+"获取货物列表失败】");
                // On failure the caller gets an empty list, never the rows built before the error.
                return new List<GoodsDetailsModel>();
            }
        }

        /// <summary>
        /// 获取客户账号名称
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="CustomerCode"></param>
        /// <returns></returns>
        public string GetClientAccountName(string UserID, string CustomerCode)
        {
            Hashtable ht = new Hashtable(
            );
            ht["AccountNo"] = UserID;
            ht["CustomerCode"] = CustomerCode;
            // Reads the AccountName column from ClientAccountInfo where AccountNo equals UserID
            // and CustomerCode matches.
            return CDAL.CommonSingleTableSingleColums("ClientAccountInfo", "AccountName", ht);
        }
    }
}
