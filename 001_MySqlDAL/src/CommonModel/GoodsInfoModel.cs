/*
 * Builds a goods record from a query DataRow. A column is copied only when the row's table
 * contains it, so one constructor serves result sets with different column lists. The code,
 * parameter code, sale price and order count are set first. The price can come from SalePrice or,
 * when both columns are present, from SaleNewPrice. SignID is then formed from code, parameter
 * code and price before any other column is read. Some columns get substitutes for empty values:
 * an empty rank or keyword becomes "0", and a zero proportion becomes 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class GoodsInfoModel
    {
        /// <summary>
        /// {GoodsCode}_{DictCode}_{SalePrice}
        /// </summary>
        public string SignID { get; set; }
        /// <summary>
        /// 类别代码
        /// </summary>
        public string CagegoryID { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string SupplierNo { get; set; }
        /// <summary>
        /// 供应商名字
        /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 货物代码
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// 货物名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 参数代码
        /// </summary>
        public string DictCode { get; set; }
        /// <summary>
        /// 参数
        /// </summary>
        public string DictContent { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>
        /// 折扣价
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 请购数
        /// </summary>
        public int BuyNumber { get; set; }
        /// <summary>
        /// 货物排序：1置顶；2正常
        /// </summary>
        public string sortName { get; set; }
        /// <summary>
        /// 略写
        /// </summary>
        public string keyWord { get; set; }
        /// <summary>
        /// 订货规格
        /// </summary>
        public int ProportionValue { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string PictureUrl { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 关注状态
        /// </summary>
        public string CollectState { get; set; }
        /// <summary>
        /// Kept as a string, copied unchanged from the RankPrice column.
        /// </summary>
        public string RankPrice { get; set; }
        /// <summary>
        /// 销售量
        /// </summary>
        public int SaleNumber { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public List<LabRelateInfoModel> Labs { get; set; }

        /// <summary>
        /// Leaves every property at its default, so SignID, Labs and all strings are null.
        /// </summary>
        public GoodsInfoModel() { }
        public GoodsInfoModel(DataRow dr)
        {
            // Set before the column checks so that a row lacking these columns still gives empty
            // codes and a zero price for SignID.
            GoodsCode = "";
            DictCode = "";
            SalePrice = 0;
            BuyNumber = 0;
            // Each column name is checked against the row's table first, because indexing a
            // DataRow by a missing column name throws.
            DataColumnCollection c = dr.Table.Columns;
        
                
                if (c.Contains("GoodsCode"))
                {
                    GoodsCode = DataHelper.ToStringNew(dr["GoodsCode"]);
                }
                if (c.Contains("DictCode"))
                {
                    DictCode = DataHelper.ToStringNew(dr["DictCode"]);
                }
                if (c.Contains("SalePrice"))
                {
                    SalePrice = DataHelper.ToDecimal(dr["SalePrice"]);
                }
                // Checked after SalePrice, so when both columns exist SaleNewPrice overwrites the
                // earlier value.
                if (c.Contains("SaleNewPrice"))
                {
                    SalePrice = DataHelper.ToDecimal(dr["SaleNewPrice"]);
                }
                // Uses the final price in "0.##" form under the current culture. For example, code
                // A01, parameter D2 and price 12.50 give A01_D2_12.5, and a price of 12.00 gives
                // A01_D2_12.
                SignID = string.Format("{0}_{1}_{2}", GoodsCode, DictCode, DataHelper.ToDecimal(SalePrice).ToString("0.##"));
          
           
            // The remaining columns are copied one to one. An absent column leaves its property at
            // the default: null for strings and zero for numbers.
            if (c.Contains("CagegoryID"))
            {
                CagegoryID = DataHelper.ToStringNew(dr["CagegoryID"]);
            }
            if (c.Contains("CategoryName"))
            {
                CategoryName = DataHelper.ToStringNew(dr["CategoryName"]);
            }
            if (c.Contains("SupplierNo"))
            {
                SupplierNo = DataHelper.ToStringNew(dr["SupplierNo"]);
            }
            if (c.Contains("SupplierName"))
            {
                SupplierName = DataHelper.ToStringNew(dr["SupplierName"]);
            }
            if (c.Contains("GoodsName"))
            {
                GoodsName = DataHelper.ToStringNew(dr["GoodsName"]);
            }
            if (c.Contains("DictContent"))
            {
                DictContent = DataHelper.ToStringNew(dr["DictContent"]);
            }
            if (c.Contains("DiscountPrice"))
            {
                DiscountPrice = DataHelper.ToDecimal(dr["DiscountPrice"]);
            }
            if (c.Contains("BuyNumber"))
            {
                BuyNumber = DataHelper.ToInt(dr["BuyNumber"]);
            }
            // The Rank column fills the sortName property.
            if (c.Contains("Rank"))
            {
                // A Rank value that converts to an empty string is stored as "0".
                sortName = DataHelper.ToStringNew(dr["Rank"]) == "" ? "0" : DataHelper.ToStringNew(dr["Rank"]);
            }
            if (c.Contains("KeyWord"))
            {
                // Same substitution as Rank: an empty KeyWord is stored as "0".
                keyWord = DataHelper.ToStringNew(dr["KeyWord"]) == "" ? "0" : DataHelper.ToStringNew(dr["KeyWord"]);
            }
            if (c.Contains("ProportionValue"))
            {
                // A proportion that converts to 0 is stored as 1, so 0 gives 1 and 6 gives 6.
                // Negative values pass through unchanged.
                ProportionValue = DataHelper.ToInt(dr["ProportionValue"]) == 0 ? 1 : DataHelper.ToInt(dr["ProportionValue"]);
            }
            if (c.Contains("PictureUrl"))
            {
                PictureUrl = DataHelper.ToStringNew(dr["PictureUrl"]);
            }
            if (c.Contains("Note"))
            {
                Note = DataHelper.ToStringNew(dr["Note"]);
            }
            if (c.Contains("CollectState"))
            {
                CollectState = DataHelper.ToStringNew(dr["CollectState"]);
            }
            if (c.Contains("RankPrice"))
            {
                RankPrice = DataHelper.ToStringNew(dr["RankPrice"]);
            }
            if (c.Contains("SaleNumber"))
            {
                SaleNumber = DataHelper.ToInt(dr["SaleNumber"]);
            }




        }
    }
}
