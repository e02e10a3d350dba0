using System.Collections.Generic;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 微信小程序物流信息-消息推送
    /// </summary>
    public class WxOrderShipmentOrder
    {
        /// <summary>
        /// Property names match the WeChat shipping upload JSON keys, so renaming one breaks the
        /// request body.
        /// </summary>
        public WxOrderShipmentOrderKey order_key { get; set; }
        /// <summary>
        /// 1:统一发货2:分拆发货
        /// </summary>
        public int delivery_mode { get; set; }
        /// <summary>
        /// 1:快递2:同城配送3:虚拟商品4:用户自提
        /// </summary>
        public int logistics_type { get; set; }
        /// <summary>
        /// shipping_list
        /// </summary>
        public List<WxOrderShipmentShipping> shipping_list { get; set; }
        public string upload_time { get; set; }
        public WxOrderShipmentPayer payer { get; set; }
    }

    /// <summary>
    /// 订单号类型，用于确认需要上传详情的订单。枚举值1，使用下单商户号和商户侧单号；枚举值2，使用微信支付单号。
    /// </summary>
    public enum EnumOrderNumberType
    {
        /// <summary>
        /// 下单商户号和商户侧单号
        /// </summary>
        MerchantOrder=1, //"下单商户号和商户侧单号"
        /// <summary>
        /// 微信支付单号
        /// </summary>
        PayOrder=2 //"微信支付单号"
    }
    /// <summary>
    /// 发货模式，发货模式枚举值：1、UNIFIED_DELIVERY（统一发货）2、SPLIT_DELIVERY（分拆发货） 示例值: 1
    /// </summary>
    public enum EnumDeliveryMode
    {
        UNIFIED_DELIVERY=1,
        SPLIT_DELIVERY=2
    }

    /// <summary>
    /// 订单详情
    /// </summary>
    public class WxOrderShipmentOrderKey
    {
        /// <summary>
        /// Only transaction_id is carried, which fits order_number_type 2 (PayOrder). Type 1 would
        /// need merchant-side fields this class lacks.
        /// </summary>
        public int order_number_type { get; set; }
        public string transaction_id { get; set; }
    }

    /// <summary>
    /// 物流模式枚举值：1、EXPRESS（实体物流配送采用快递公司进行实体物流配送形式）2、CITY_DELIVERY（同城配送）3、VIRTUAL（虚拟商品，虚拟商品，例如话费充值，点卡等，无实体配送形式）4、SELF_TAKE（用户自提） 示例值: 1
    /// </summary>
    public enum EnumLogisticsType
    {
        /// <summary>
        /// EXPRESS（实体物流配送采用快递公司进行实体物流配送形式）
        /// </summary>
       EXPRESS=1,
        /// <summary>
        /// CITY_DELIVERY（同城配送）
        /// </summary>
       CITY_DELIVERY=2,
        /// <summary>
        /// VIRTUAL（虚拟商品，虚拟商品，例如话费充值，点卡等，无实体配送形式）
        /// </summary>
       VIRTUAL=3,
        /// <summary>
        /// SELF_TAKE（用户自提）4
        /// </summary>
       SELF_TAKE=4
    }
    /// <summary>
    /// 发货物流单列表，示例值: [{"tracking_no": "323244567777","express_company": "UC","item_desc": "微信红包抱枕*1个"}] 物流单 示例值: {"tracking_no": "323244567777","express_company": "UC","item_desc": "微信红包抱枕*1个"}物流单列表 
    /// </summary>
    public class WxOrderShipmentShipping
    {
        /// <summary>
        /// 订单类型是实体商品，且物流类型为实体物流配送（EXPRESS）时 必填： 运单ID 示例值: 323244567777 长度最低：8个字节长度最高：128个字节
        /// </summary>
        public string tracking_no { get; set; }
        /// <summary>
        ///  订单类型是实体商品，且物流类型为实体物流配送（EXPRESS）时 必填： 快递公司编码 示例值: YUNDA 长度最低：1个字节长度最高：128个字节
        /// </summary>
        public string express_company { get; set; }
        /// <summary>
        /// 商品单据信息 示例值: 微信红包抱枕*1个长度最低：1个字节长度最高：1024个字节
        /// </summary>
        public string item_desc { get; set; }
        /// <summary>
        /// 联系方式
        /// </summary>
        public WxOrderShipmentContact contact { get; set; }
    }

    /// <summary>
    /// 示例值：{"consignor_contact": "189****1234"}
    /// </summary>
    public class WxOrderShipmentContact
    {
        /// <summary>
        /// 发货人联系方式，若传入，微信侧可直接呼起电话。物流类型为虚拟物流（VIRTUAL）时，可不传，没有意义。格式为：脱敏联系方式+分机号，如0755****1234-1234，或直接的11位手机号，如189****1234。 长度最低：1个字节长度最高：32个字节
        /// </summary>
        public string consignor_contact { get; set; }
    }

    /// <summary>
    /// Identifies the paying user by openid in the shipping upload.
    /// </summary>
    public class WxOrderShipmentPayer
    {
        public string openid { get; set; }
    }
}
