namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 门店信息模型
    /// </summary>
    public class ClientStoreInfoModel
    {
        /// <summary>
        /// 店家代码
        /// </summary>
        /// <returns></returns>
        public string ClientNo { get; set; } = "";
        /// <summary>
        /// 店家名称
        /// </summary>
        /// <returns></returns>
        public string ClientName { get; set; } = "";
        /// <summary>
        /// 门店编码
        /// </summary>
        public string StoreNo { get; set; } = "";
        /// <summary>
        /// 门店名称
        /// </summary>
        /// <returns></returns>
        public string StoreName { get; set; } = "";
        /// <summary>
        /// 店面管理员
        /// </summary>
        /// <returns></returns>
        public string StoreUser { get; set; } = "";
        /// <summary>
        /// 门店地址
        /// </summary>
        /// <returns></returns>
        public string Address { get; set; } = "";
        /// <summary>
        /// 门店所属地区
        /// </summary>
        /// <returns></returns>
        public string ClientArea { get; set; } = "";
        /// <summary>
        /// 电话
        /// </summary>
        /// <returns></returns>
        public string TelNo { get; set; } = "";
        /// <summary>
        /// 是否启用
        /// </summary>
        /// <returns></returns>
        public string IsEnable { get; set; } = "";
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditorState { get; set; } = "";
        /// <summary>
        /// 门头照片地址
        /// </summary>
        /// <returns></returns>
        public string PictureUrl { get; set; } = "";
        /// <summary>
        /// 经纬度
        /// </summary>
        /// <returns></returns>
        public string LongitudeAndLatitude { get; set; } = "";

    }

    /**
     *  门店账号信息查询
     */
    public class ClientStoreAccountInfoModel
    {
        /**
         * 账号编码
         */
        public string AccountNo { get; set; }
        /**
         * 账号名称
         */
        public string AccountName { get; set; }
        /**
         * 是否绑定微信
         */
        public string IsBindWx { get; set; }
        /**
         * 是否锁定
         */
        public string IsLocked { get; set; }
    }

    /**
     * 查询门店所有信息
     */
    public class ClientStoreAllInfoModel : ClientStoreInfoModel
    {
        /**
         * id主键
         */
        public string ID { get; set; }
        /// <summary>
        /// AccountNumner has no default, unlike the inherited fields, and starts as null.
        /// </summary>
        public string AccountNumner { get; set; }
        /**
         * 添加时间
         */
        public string AddTime { get; set; }
        /**
         * 添加人
         */
        public string AddUser { get; set; }
        /**
         * 修改时间
         */
        public string ModiftyTime { get; set; }
        /**
         * 修改人
         */
        public string ModiftyUser { get; set; }
        /**
         * 审核人
         */
        public string Auditor { get; set; }
        /**
         * 审核时间
         */
        public string AuditorTime { get; set; }
        /**
         * 审核备注
         */
        public string AuditorNote { get; set; }

    }

    /// <summary>
    /// Update request. IsUpdatePicture and IsUpdateLongLat tell the saver whether to change the
    /// picture and the coordinates; both are false unless set.
    /// </summary>
    public class ClientStoreInfoModelUpdate: ClientStoreInfoModel
    {
        /// <summary>
        /// 是否修改了图片
        /// </summary>
        public bool IsUpdatePicture { get; set; }

        /// <summary>
        /// 是否创建门店时启用上次经纬度
        /// </summary>
        public bool IsUpdateLongLat { get; set; }

        /// <summary>
        /// Starts as null, unlike the inherited store fields, which start as "".
        /// </summary>
        public string AccountNumner { get; set; }
    }
}
