/*
 * Holds a sales ticket header: ticket codes, client and address, type, totals, state, who added it
 * and when, and the owning customer. Totals and times are strings.
 */
namespace MySqlDAL.CustomerModel
{
    /// <summary>
    /// 销售单主体
    /// </summary>
    public class WareHouseOrderTicketModel
    {
        public string TicketCodeTic { get; set; }

        public string AddDate { get; set; }

        public string TicketCode { get; set; }

        public string ClientNo { get; set; }

        public string ClientName { get; set; }

        public string ClientArea { get; set; }

        public string Address { get; set; }

        public string TicketType { get; set; }

        public string TotalQty { get; set; }


        public string TotalSaleAmount { get; set; }
       

        public string State { get; set; }

        public string AddName { get; set; }

        public string AddTime { get; set; }

        public string Note { get; set; }

        public string CustomerCode { get; set; }

        public string CustomerName { get; set; }

        public string TotalServiceCharge { get; set; }

        public string TotalMoney { get; set; }

        public string ResponsiblePersonName { get; set; }

        /// <summary>
        /// The offset and deduction amounts are decimal, unlike the string totals above, and
        /// default to 0 when unset.
        /// </summary>
        public decimal BalanceOffsetMoney { get; set; }
        public decimal DeductionVolumeMoney { get; set; }
    }
}
