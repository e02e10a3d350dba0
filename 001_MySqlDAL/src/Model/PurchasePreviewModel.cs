namespace MySqlDAL.Model
{
    /// <summary>
    /// 进销存采购预览
    /// </summary>
    public class PurchasePreviewModel
    {
        /// <summary>
        /// 条码
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 分类
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 总采购数量
        /// </summary>
        public int orderQty { get; set; }
        /// <summary>
        /// 剩余库存
        /// </summary>
        public int TotalInventory { get; set; }

        /// <summary>
        /// 差额
        /// </summary>
        public int CeQty { get; set; }
    
    }
}
