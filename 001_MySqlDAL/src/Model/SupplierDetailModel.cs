/*
 * Per-goods detail under a supplier: Quantity and TruesQuantity, goods address, and who confirmed
 * it and when; ConfirmTime is a non-nullable DateTime, so it cannot hold null.
 */
namespace MySqlDAL.Model
{
    public class SupplierDetailModel
    {
        public int ID { get; set; }
        public string SupplierName { get; set; }
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string DictContent { get; set; }
        public int Quantity { get; set; }
        public int TruesQuantity { get; set; }
        public string GoodsAddress { get; set; }
        public string ConfirmPerson { get; set; }
        public System.DateTime ConfirmTime { get; set; }
    }
}
