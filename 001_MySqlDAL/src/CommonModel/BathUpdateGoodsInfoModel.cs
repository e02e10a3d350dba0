namespace MySqlDAL.CommonModel
{
   /// <summary>
   /// 批量修改商品
   /// </summary>
   public class BathUpdateGoodsInfoModel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 商品集合
        /// </summary>
        public string GoodsS { get; set; }
        /// <summary>
        /// 修改的类型
        /// </summary>
        public string ChangeType { get; set; }
        /// <summary>
        /// 百分比或金额
        /// </summary>
        public string FixedOrPercent { get; set; }
        /// <summary>
        /// 数值
        /// </summary>
        public string Numerical { get; set; }
    }
}
