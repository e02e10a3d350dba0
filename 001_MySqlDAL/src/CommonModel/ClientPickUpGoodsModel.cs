/*
 * Pairs a record ID with a decimal pick quantity.
 */
namespace MySqlDAL.CommonModel
{
    public class ClientPickUpGoodsModel
    {
        public int ID { get; set; }
        public decimal PickNumber { get; set; }
    }
}
