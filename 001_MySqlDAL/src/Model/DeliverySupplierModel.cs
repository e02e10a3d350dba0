/*
 * Supplier row holding supplier number and name, goods code and name, and a decimal cgNum.
 */
namespace MySqlDAL.Model
{
    public class DeliverySupplierModel
    {
        public string SupplierNo { get; set; }
        public string GoodsCode { get; set; }
        public decimal cgNum { get; set; }

        public string GoodsName { get; set; }
        public string SupplierName { get; set; }
    }
}
