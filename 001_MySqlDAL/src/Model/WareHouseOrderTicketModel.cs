/*
 * Holds a sales ticket header in the Model namespace: ticket codes, client, address, type, totals,
 * state, creator, customer and store number. All members are strings, including the totals and
 * times, so callers parse them before calculating.
 */
namespace MySqlDAL.Model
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
        /// StoreNo carries a store code in addition to ClientNo.
        /// </summary>
        public string StoreNo { get; set; }
    }
}
