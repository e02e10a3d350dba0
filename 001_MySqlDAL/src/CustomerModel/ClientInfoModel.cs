namespace MySqlDAL.CustomerModel
{
    /// <summary>
    /// Store contact details, all as text.
    /// </summary>
    public class ClientInfoModel
    {
        /// <summary>
        /// 店家代号
        /// </summary>
        public string ClientNo { get; set; }
        /// <summary>
        /// 店家名称
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 所属区域
        /// </summary>
        public string ClientArea { get; set; }
        /// <summary>
        /// 门店地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string TelPerson { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string TelNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
    }

}
