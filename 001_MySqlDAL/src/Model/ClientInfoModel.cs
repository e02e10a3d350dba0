namespace MySqlDAL.Model
{
    /// <summary>
    /// 客户信息
    /// </summary>
    public class ClientInfoModel
    {
        /// <summary>
        /// 客户
        /// </summary>
        public string ClientNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 客户区域
        /// </summary>
        public string ClientArea { get; set; }
        /// <summary>
        /// 客户地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 客户联系人
        /// </summary>
        public string TelPerson { get; set; }
        /// <summary>
        /// 客户电话
        /// </summary>
        public string TelNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public string ChannelID { get; set; }
        /// <summary>
        /// 渠道
        /// </summary>
        public string ChannelName { get; set; }
        /// <summary>
        /// 经纬度
        /// </summary>
        public string LongitudeAndLatitude { get; set; }
        /// <summary>
        /// The cycle and line ID are ints, so a database NULL cannot be stored here and must be
        /// mapped to a value first.
        /// </summary>
        public int PurchasingCycle { get; set; }
        public int DeliveryLineBaseID { get; set; }

        /// <summary>
        /// Defaults to "启用" and falls back to it when given null or "", so IsEnable is never null
        /// or empty.
        /// </summary>
        private string _IsEnable = "启用";
        /// <summary>
        /// 是否启用
        /// </summary>
        public string IsEnable { get {
                return _IsEnable;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _IsEnable = "启用";
                }
                else
                {
                    _IsEnable = value;
                }
            }
        }
        /// <summary>
        /// 线下申请编号
        /// </summary>
        public string ApplayID { get; set; } = "";
        /// <summary>
        /// 支付方式 在线支付
        /// </summary>
        public string PayType { get; set; } = "在线支付";
    }
}
