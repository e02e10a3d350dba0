/*
 * Holds one line of a purchase application: supplier, goods, category and specification, a decimal
 * quantity and price, and the goods location.
 */
namespace MySqlDAL.Model
{
    public class WareHousePurchaseApplyDetail
    {
        public int ID { get; set; }

        public string TicketCode { get; set; }

        public string SupplierNo { get; set; }

        public string SupplierName { get; set; }      //供应商名称

        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public string CagegoryID { get; set; }

        public string CategoryName { get; set; }

        public string ParentCagegoryID { get; set; }

        public string ParentCagegoryName { get; set; }

        public string SpecificationID { get; set; }

        public string DictContent { get; set; }

        /// <summary>
        /// Quantity and DiscountPrice are decimal, so fractional quantities are kept, and both are
        /// 0 when unset.
        /// </summary>
        public decimal Quantity { get; set; }

        public decimal DiscountPrice { get; set; }


        public string GoodsAdress { get; set; }
    }
}
