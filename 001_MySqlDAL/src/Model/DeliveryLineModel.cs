/*
 * Delivery line row holding a goods code and name with a decimal psNum.
 */
namespace MySqlDAL.Model
{
    public class DeliveryLineModel
    {
        public string LineName { get; set; }
        public string GoodsCode { get; set; }
        public decimal psNum { get; set; }

        public string GoodsName { get; set; }
    }
}
