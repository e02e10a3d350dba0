/*
 * Types for an address-to-coordinates lookup result: a status and message wrapping a result that
 * holds a location, address parts, an adcode, reliability and level. Property names follow the
 * lowercase and snake_case spelling of the result fields, so renaming one can stop it being
 * filled.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 地址解析经纬度返回结果
    /// </summary>
    public class GetLngLatByAddressModel
    {
        public int status { get; set; }
        public string message { get; set; }
        public GetLngLatByAddress_resultModel result { get; set; }
    }

    public class GetLngLatByAddress_resultModel
    {
        public GetLngLatByAddress_result_locationModel location { get; set; }
        public GetLngLatByAddress_result_address_componentsModel address_components { get; set; }
        public GetLngLatByAddress_result_ad_infoModel ad_info { get; set; }
        public int reliability { get; set; }
        public int level { get; set; }
    }

    public class GetLngLatByAddress_result_locationModel
    {
        /// <summary>
        /// lat and lng are strings, so callers parse them before any numeric use.
        /// </summary>
        public string lat { get; set; }
        public string lng { get; set; }
    }

    public class GetLngLatByAddress_result_address_componentsModel
    {
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
        public string street { get; set; }
        public string street_number { get; set; }
    }

    public class GetLngLatByAddress_result_ad_infoModel
    {
        public string adcode { get; set; }
    }
}
