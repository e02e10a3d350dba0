/*
 * Competitor price record for one goods code of one customer; every field, the price and AddTime
 * included, is a string.
 */
namespace MySqlDAL.Model
{
    public class GoodsCompetitorPriceInfoModel
    {

        public string ID { get; set; }
        public string CustomerCode { get; set; }
        public string GoodsCode { get; set; }
        public string Competitor { get; set; }
        public string CompetitorPrice { get; set; }
        public string Note { get; set; }
        public string AddTime { get; set; }
        public string AddUser { get; set; }
    }
}
