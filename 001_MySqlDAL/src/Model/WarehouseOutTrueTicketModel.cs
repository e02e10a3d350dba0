/*
 * Holds a stock-out ticket header: date, customer, handler, type, ticket codes, string totals,
 * note and record time, plus the first auditor's name, time and result.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 出库单主题
    /// </summary>
    public class WarehouseOutTrueTicketModel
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
        /// Auditor1Time and Auditor1Result are also strings, so this class enforces no date or
        /// result format.
        /// </summary>
        public string Auditor1 { get; set; }

        public string Auditor1Time { get; set; }

        public string Auditor1Result { get; set; }
    }
}
