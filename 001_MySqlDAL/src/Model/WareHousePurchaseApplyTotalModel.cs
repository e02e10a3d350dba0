/*
 * Holds a purchase application header: status, ticket code, decimal buy-amount and quantity
 * totals, and the applicant's and auditor's names, times and notes as strings.
 */
namespace MySqlDAL.Model
{
    public class WareHousePurchaseApplyTotalModel
    {
        /// <summary>
        /// ID is an int key and is 0 until assigned.
        /// </summary>
        public int ID { get; set; }

        public string Status { get; set; }

        public string TicketCode { get; set; }

        public decimal TotalBuyAmount { get; set; }

        public decimal TotalQty { get; set; }

        public string ApplyTime { get; set; }

        public string ApplyUserName { get; set; }

        public string ApplyUserTrueName { get; set; }

        public string ApplyNote { get; set; }

        public string AuditTime { get; set; }

        public string AuditUserName { get; set; }

        public string AuditUserTrueName { get; set; }

        public string AuditNote { get; set; }
    }
}
