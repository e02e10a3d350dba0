using MySqlDAL.Tools;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// Dates, register time and coordinates are held as strings, so formatting is left to the query
    /// that fills them.
    /// </summary>
    public class MapSignDataModel
    {
        public string ID { get; set; }
        /// <summary>
        /// 客户编码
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
        /// 联系人
        /// </summary>
        public string TelPerson { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string TelNo { get; set; }
        /// <summary>
        /// 上次订货时间
        /// </summary>
        public string LastOrderDate { get; set; }
        /// <summary>
        /// 经纬坐标
        /// </summary>
        public string LongitudeAndLatitude { get; set; }
        /// <summary>
        /// 订货周期
        /// </summary>
        public decimal OrderDays { get; set; }
        /// <summary>
        /// 配送组长名字
        /// </summary>
        public string ResponsiblePersonName { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string PictureUrl { get; set; }
        /// <summary>
        /// 最晚推单时间
        /// </summary>
        public string LastPushOrderTimePre { get; set; }
        /// <summary>
        /// 下单周期-确定该客户上面喝下周都需要下单
        /// </summary>
        public int PurchasingCycle { get; set; }
        /// <summary>
        /// 客户注册时间
        /// </summary>
        public string RegisterTime { get; set; }
        /// <summary>
        /// 订单类别：可采或者溢损
        /// </summary>
        public string OrderType { get; set; } = "";
        /// <summary>
        /// 距离本次下单的时长
        /// </summary>
        public string VisitTime { get; set; } = "";
        /// <summary>
        /// 问候、服务、知会
        /// </summary>
        public string VisitType { get; set; } = "";
        /// <summary>
        /// 拜访账户
        /// </summary>
        public string VisitAccount { get; set; } = "";
        /// <summary>
        /// 拜访备注
        /// </summary>
        public string VisitNote { get; set; } = "";



       
      
       

      
    }
}
