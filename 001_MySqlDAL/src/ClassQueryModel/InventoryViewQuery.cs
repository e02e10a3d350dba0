namespace MySqlDAL.ClassQueryModel
{
   /// <summary>
   /// Every filter defaults to an empty string, so callers can compare or concatenate them without
   /// a null check.
   /// </summary>
   public class InventoryViewQuery:PageModel
    {
        public string GoodsName { get; set; } = "";
        public string UserID { get; set; } = "";
        public string ParentCagegoryName { get; set; } = "";
        public string CagegoryName { get; set; } = "";
    }
    /// <summary>
    /// LocationCode has no default and stays null unless set, unlike the inherited filters.
    /// </summary>
    public class StoreHouseInventoryQuery : InventoryViewQuery
    {
        public string LocationCode { get; set; }
    }
    /// <summary>
    /// 根据货物的库存查询
    /// </summary>
    public class StoreHouseInventoryResultModel
    {
      
        /// <summary>
        /// 货物名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 在库存--计算库存
        /// </summary>
        public decimal TotalQty { get; set; }
        /// <summary>
        /// 可出库库存--出库库存
        /// </summary>
        public decimal CanUseQty { get; set; }
        /// <summary>
        /// 冻损库存
        /// </summary>
        public decimal FrmLossQty { get; set; }
        /// <summary>
        /// 过期库存
        /// </summary>
        public decimal ExpireQty { get; set; }
        /// <summary>
        /// 待定库存
        /// </summary>
        public decimal PendingQty { get; set; }
        /// <summary>
        /// 待释放库存
        /// </summary>
        public decimal PendingRelease { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string LocationCode { get; set; }
    }
}
