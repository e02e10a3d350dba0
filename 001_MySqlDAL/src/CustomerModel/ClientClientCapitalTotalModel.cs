/*
 * Groups capital movements by month: each total carries the month, its display text, a count,
 * pay-in and pay-out amounts, and the detail list.
 */
using System.Collections.Generic;

namespace MySqlDAL.CustomerModel
{
    public class ClientClientCapitalTotalModel
    {
        public string Month { get; set; }
        public string MonthShow { get; set; }
        public int TotalNum { get; set; }

        /// <summary>
        /// PayIn and PayOut start as the string "0", so an unfilled month shows zero rather than
        /// null.
        /// </summary>
        public string PayIn { get; set; } = "0";
        public string PayOut { get; set; } = "0";
        public List<ClientClientCapitalDetailModel> DetailList { get; set; }
    }
    public class ClientClientCapitalDetailModel
    {
        public int ID { get; set; }
        public string InoutType { get; set; }
        public string Accounttype { get; set; }
        public string Money { get; set; }
        public string Recdate { get; set; }
    }
}
