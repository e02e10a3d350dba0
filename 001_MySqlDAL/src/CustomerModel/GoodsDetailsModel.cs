using System.Collections.Generic;

namespace MySqlDAL.CustomerModel
{
    /// <summary>
    /// Goods card shown to stores. Prices are decimal, BuyNumber is the limit count, and
    /// ProportionValue is units per case, so 5 cases at 12 per case is 60 units. Labs starts as
    /// null.
    /// </summary>
    public class GoodsDetailsModel
    {
        /// <summary>
        /// 商品签入ID
        /// </summary>
        public string SignID { get; set; }
        /// <summary>
        /// 三级类代码
        /// </summary>
        public string CagegoryID { get; set; }
        /// <summary>
        /// 三级类名称
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 供应商代码
        /// </summary>
        public string SupplierNo { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 规格id
        /// </summary>
        public string DictCode { get; set; }
        /// <summary>
        /// 规格名称
        /// </summary>
        public string DictContent { get; set; }

        /// <summary>
        /// 销售价
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>
        /// 优惠价
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 限购数量
        /// </summary>
        public int BuyNumber { get; set; }

        /// <summary>
        /// 排序名称
        /// </summary>
        public string sortName { get; set; }
        /// <summary>
        /// 关键词
        /// </summary>
        public string keyWord { get; set; }
        /// <summary>
        /// 箱入数
        /// </summary>
        public int ProportionValue { get; set; }    //箱入数
        /// <summary>
        /// 图片URl
        /// </summary>
        public string PictureUrl { get; set; }

        /// <summary>
        /// 商品备注信息
        /// </summary>
        public string Note { get; set; }    //商品备注信息


        /// <summary>
        /// 收藏标识
        /// </summary>
        public string CollectState { get; set; }    //收藏标识


        /// <summary>
        /// 商品等级价格
        /// </summary>
        public string RankPrice { get; set; }


        /// <summary>
        /// 再售天数
        /// </summary>
        public string SaleNumber { get; set; }


        /// <summary>
        /// 商品促销类型
        /// </summary>
        public List<CommonModel.LabRelateInfoModel> Labs { get; set; }
    }
}
