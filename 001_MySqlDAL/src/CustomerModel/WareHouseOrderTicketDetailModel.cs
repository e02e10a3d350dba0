/*
 * Holds one line of a sales ticket: goods, category and specification identifiers, quantity and
 * prices. Quantity and the money fields are strings that need parsing before arithmetic; only
 * Buyprice is decimal. The Model namespace declares a class with the same name, so code importing
 * both namespaces must qualify it.
 */
namespace MySqlDAL.CustomerModel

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

        public decimal Buyprice { get; set; }

    }
}
