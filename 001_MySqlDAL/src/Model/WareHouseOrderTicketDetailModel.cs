/*
 * Holds one sales ticket line in the Model namespace: goods, category and specification
 * identifiers, quantity and prices. Quantity and the amounts are strings that must be parsed
 * before arithmetic, while Buyprice is decimal.
 */
namespace MySqlDAL.Model

{
    /// <summary>
    /// 销售单号明细
    /// </summary>
    public class WareHouseOrderTicketDetailModel
    {
        public string TicketCode { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }


        public string CagegoryID { get; set; }


        public string CategoryName { get; set; }


        public string ParentCagegoryID { get; set; }

        
        public string ParentCagegoryName { get; set; }

       
        public string SpecificationID { get; set; }

       
        public string DictContent { get; set; }

      
        public string Quantity { get; set; }

       
        public string DiscountPrice { get; set; }

        
        public string SalePrice { get; set; }

       
        public string SaleAmount { get; set; }

        
        public string DiscountAmount { get; set; }

        /// <summary>
        /// Because it is decimal, Buyprice is 0 rather than null when a row leaves it unset.
        /// </summary>
        public decimal Buyprice { get; set; }

    }
}
