/*
 * Carries one client account stock ticket: identifiers and client details as strings, quantity and
 * money totals as decimal, and AddDate as a DateTime that is DateTime.MinValue until assigned.
 */
using System;

namespace MySqlDAL.CommonModel
{
    public class ClientAccountStockTicketModel
    {
        public System.DateTime AddDate { get; set; }
        public string SysTicketCode { get; set; }
        public string TicTicketCode { get; set; }
        public string CustomerCode { get; set; }
        public string ClientNo { get; set; }
        public string ClientName { get; set; }
        public string ClientArea { get; set; }
        public string AccountNo { get; set; }
        public string TicketType { get; set; }
        /// <summary>
        /// TotalQty and all five money totals are decimal, so sums over them keep exact decimal
        /// precision.
        /// </summary>
        public decimal TotalQty { get; set; }
        public decimal TotalSaleAmount { get; set; }
        public decimal TotalServiceCharge { get; set; }
        public decimal TotalTrueServiceCharge { get; set; }
        public decimal TotalDiscountAmount { get; set; }
        public decimal TotalMoney { get; set; }
        public string TicState { get; set; }
        public string ResponsiblePersonName { get; set; }
        public string Note { get; set; }
    }
}
