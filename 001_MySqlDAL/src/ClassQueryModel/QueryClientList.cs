/*
 * Paged filter models for client lists, client orders, return goods and map point selection, each
 * inheriting the row offset and page size from PageModel. Dates, states and types are held as
 * plain strings rather than typed values.
 */
namespace MySqlDAL.ClassQueryModel
{
    public class QueryClientList : PageModel
    {
        public string Userid { get; set; }
        public string Area { get; set; }
    }

    public class QueryClientOrderList : PageModel
    {
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string HandState { get; set; }
        public string OrderType { get; set; }
        public string UserID { get; set; }
    }
    /// <summary>
    /// Inherits every date, state, type and user field of the client order filter, and adds goods,
    /// name and client number filters on top.
    /// </summary>
    public class QueryPsOrderList : QueryClientOrderList
    {
        public string GoodsName { get; set; }
        public string TrueName { get; set; }
        public string ClientNo { get; set; }


    }

    public class QueryReturnGoodsList : PageModel
    {
        
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string HandState { get; set; }
        public string UserID { get; set; }
        public string ClientNo { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// 配送确认状态
        /// </summary>
        public string PsConfirmState { get; set; } = "全部";
        /// <summary>
        /// 库管确认状态
        /// </summary>
        public string KgConfirmState { get; set; } = "全部";
        /// <summary>
        /// 采购确认状态
        /// </summary>
        public string CgConfirmState { get; set; } = "全部";
    }

    /// <summary>
    /// 客户端地图选点
    /// </summary>
    public class QueryMapModel : PageModel
    {
        public string Area { get; set; }
        public string ResponsiblePersonName { get; set; }
        /// <summary>
        /// 订单类别：可采或者溢损
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 配送线路ID
        /// </summary>
        public int DeliveryLineBaseID { get; set; }
    }
}
