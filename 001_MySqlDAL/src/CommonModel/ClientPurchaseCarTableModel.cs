/*
 * Holds string keys linking a user's purchase cart entry to a goods code and specification.
 */
namespace MySqlDAL.CommonModel
{
    public class ClientPurchaseCarTableModel
    {
        public string CustomerCode { get; set; }
        public string userid { get; set; }
        public string GoodsCode { get; set; }
        public string SpecificationID { get; set; }
        public string GoodsName { get; set; }
    }
}
