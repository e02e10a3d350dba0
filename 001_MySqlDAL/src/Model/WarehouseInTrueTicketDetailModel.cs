/*
 * Holds one stock-in ticket line: goods and category names, specification, room, integer quantity,
 * production date and expiration, lot number, weight and amount. Most members are strings;
 * Quantity and Expiration are int, and PcsWgt and Amount are float.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 入库单明细
    /// </summary>
    public class WarehouseInTrueTicketDetailModel
    {
        /// <summary>
        /// Sets PcsWgt and Amount to 0, the value float fields already take by default.
        /// </summary>
        public WarehouseInTrueTicketDetailModel()
        {
            this.PcsWgt = 0;
            this.Amount = 0;
        }

        public string  State { get; set; }
      
        public string  ID { get; set; }

        public string  SignID { get; set; }

        public string  GoodsCode { get; set; }

       public string  ParentCagegoryName { get; set; }

      
        public string  CategoryName { get; set; }


        public string  GoodsName { get; set; }

      
        public string  DictContent { get; set; }

       
        public string  KeyWord { get; set; }


        public string  RoomNO { get; set; }

      
        /// <summary>
        /// Quantity is an int, so it holds whole units only.
        /// </summary>
        public int  Quantity { get; set; }

       
        public string  ProductionDate { get; set; }

       
        public int  Expiration { get; set; }

       
        public string  ValueDate { get; set; }

       
        public string  Note { get; set; }

      
        public string  TicketCode { get; set; }

        public string  TicTicketCode { get; set; }

        public string  LotNumber { get; set; }

        public float  PcsWgt { get; set; }

        public float  Amount { get; set; }

        public  string   SpecificationID { get; set; }
    }
}
