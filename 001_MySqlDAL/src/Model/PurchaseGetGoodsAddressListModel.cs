namespace MySqlDAL.Model
{
    /// <summary>
    /// 下采购任务，按照货位显示
    /// </summary>
    public class PurchaseGetGoodsAddressListModel
    {
        /// <summary>
        /// 货位
        /// </summary>
        public string GoodsAdress { get; set; }
        /// <summary>
        /// 已打印数量
        /// </summary>
        public  string  AlreadyQuantity { get; set; }
        /// <summary> 
        /// 总数量
        /// </summary>
        public string AllQuantity { get; set; }
        /// <summary>
        /// 一级类名称数量
        /// </summary>
        public string CategoryNameCount { get; set; }

      /// <summary>
      /// Per-store breakdown under one goods location. It is never created here and starts as null.
      /// Quantities on both levels are kept as strings, so summing them needs parsing first.
      /// </summary>
      public  System.Collections.Generic.List<PurchaseGetGoodsAddressListModelKid> kids { get; set; }

    }


    /// <summary>
    /// 下采购任务，按照货位显示
    /// </summary>
    public class PurchaseGetGoodsAddressListModelKid
    {


        /// <summary>
        /// 店名
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 已打印数量
        /// </summary>
        public string AlreadyQuantity { get; set; }
        /// <summary> 
        /// 总数量
        /// </summary>
        public string AllQuantity { get; set; }



    }
}
