namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// All three identifiers are strings with no default, so unset ones are null.
    /// </summary>
    public class IsCanPlaceOrderModel
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string ClientNo { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string StoreNo { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string AccountNo { get; set; }
    }
}
