/*
 * Holds a stock-in ticket header: date, customer, handler name, type, ticket codes, totals, note,
 * record time and hand charge, all stored as strings.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 入库单主体
    /// </summary>
    public class WarehouseInTrueTicketModel
    {
        public string AddDate { get; set; }


        public string CustomerCode { get; set; }


        public string TrueName { get; set; }


        public string TicketType { get; set; }


        public string TicketCode { get; set; }


        public string TicTicketCode { get; set; }


        public string TotalQty { get; set; }

      
        public string TotalAmount { get; set; }


        public string Note { get; set; }


        public string RecordTime { get; set; }


        /// <summary>
        /// HandCharge, like the totals, is text and needs parsing before it can be used in sums.
        /// </summary>
        public string HandCharge { get; set; }
    }
}
