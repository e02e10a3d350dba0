/*
 * Goods detail row with category, supplier, specification, price, keyword and picture fields, and
 * the base for the wider goods list models. Prices and BuyNumber are decimal, while
 * ProportionValue is an int.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 商品详情
    /// </summary>
    public class GoodsDetailsModel
    {
        public string SignID { get; set; }
        public string CagegoryID { get; set; }
        public string CategoryName { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierName { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string DictCode { get; set; }
        public string DictContent { get; set; }
        /// <summary>
        /// 折扣价格
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 销售价格
        /// </summary>
        public decimal SalePrice { get; set; }
        public decimal BuyNumber { get; set; }
        public string sortName { get; set; }
        public string keyWord { get; set; }
        /// <summary>
        /// BusysBaseGoodsModel hides this int and SalePrice and BuyNumber with decimal properties
        /// of its own, so a value set through one type does not show through the other.
        /// </summary>
        public int ProportionValue { get; set; }
        /// <summary>
        /// 首图
        /// </summary>
        public string PictureUrl { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// 三级类目编号
        /// </summary>
        public string ThirdCagegoryID { get; set; }
        /// <summary>
        /// 三级类目
        /// </summary>
        public string ThirdCategoryName { get; set; }
    }
}
