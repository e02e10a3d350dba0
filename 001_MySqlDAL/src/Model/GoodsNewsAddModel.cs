/*
 * Input for adding or editing a goods item: name, three category levels, unit, price, keyword,
 * supplier, a first audit step and a picture list. Numeric values such as SaleNewPrice and
 * ProportionValue arrive as strings, and picList has no initializer, so it is null until set.
 */
using System.Collections.Generic;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 商品新增与修改
    /// </summary>
    public class GoodsNewsAddModel
    {
        public string ID { get; set; }
        public string CustomerCode { get; set; }
        public string GoodsName { get; set; }
        public string DictContent { get; set; }
        public string ParentCagegoryID { get; set; }
        public string ParentCagegoryName { get; set; }
        public string CagegoryID { get; set; }
        public string CategoryName { get; set; }
        public string ThirdCagegoryID { get; set; }
        public string ThirdCategoryName { get; set; }
        public string MeasureUnit { get; set; }
        /// <summary>
        /// Kept as text, so an empty or malformed price only shows up when a caller converts it.
        /// </summary>
        public string SaleNewPrice { get; set; }
        public string ProportionValue { get; set; }
        public string KeyWord { get; set; }
        /// <summary>
        /// 1.走快速通道
        /// </summary>
        public string Channel { get; set; }
        public string SupplierCode { get; set; }
        public string SupplierName { get; set; }
        public string Note { get; set; }
        public string AddUser { get; set; }
        public string AddTime { get; set; }

        /// <summary>
        /// The four Auditor1 fields hold a single audit step: reviewer, time, result and note.
        /// </summary>
        public string Auditor1 { get; set; }
        public string Auditor1Time { get; set; }
        public string Auditor1Result { get; set; }
        public string Auditor1Note { get; set; }

        /// <summary>
        /// 图片信息
        /// </summary>
        public List<UploadPcitureModel> picList { get; set; }
    }
}
