/*
 * Holds one stock-out ticket line: goods, category and specification, unit, room, lot numbers,
 * dates, quantity, weight and amount, plus InDetailID and RK_TicketCode. Quantity, Expiration,
 * InQuantity, OutQuantity and Inventory are int; PcsWgt and Amount are float.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 出库单明细
    /// </summary>
    public class WarehouseOutTrueTicketDetailModel
    {
        /// <summary>
        /// Sets PcsWgt and Amount to 0, matching the float default.
        /// </summary>
        public WarehouseOutTrueTicketDetailModel()
        {
            this.PcsWgt = 0;
            this.Amount = 0;
        }

        public string State { get; set; }
      

        public string  ID { get; set; }

        public string SignID { get; set; }


        public string GoodsName { get; set; }


        public string GoodsCode { get; set; }

        public string InDetailID   { get; set; }
        public string ParentCagegoryName
        { get; set; }


        public string CategoryName { get; set; }

        public string CagegoryID { get; set; }

        public string SpecificationID { get; set; }

        public string DictContent { get; set; }


        public string Unit { get; set; }

        public string RoomNO { get; set; }


        /// <summary>
        /// The int count fields are 0 until assigned, so a line with no stock figures reads as zero
        /// rather than missing.
        /// </summary>
        public int Quantity { get; set; }
       

        public string ProductionDate { get; set; }

        
        public int Expiration { get; set; }

        
        public string ValueDate { get; set; }

        
        public string Note { get; set; }

       
        public string TicketCode { get; set; }

       
        public string TicTicketCode { get; set; }

       
        public string LotNumber { get; set; }


        public string LotNumberNo { get; set; }


        public float PcsWgt { get; set; }

       
        public float Amount { get; set; }


        public int InQuantity { get; set; }


        public int OutQuantity { get; set; }
       

        public int Inventory { get; set; }



        public  string RK_TicketCode { get; set; }
    }
}
