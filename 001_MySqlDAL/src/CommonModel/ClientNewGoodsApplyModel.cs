/*
 * Holds a client's request for a new goods item: who asked, the goods name, the requested number
 * and specification, up to three image URLs, and how and when the request was handled. Every
 * member is a string, including ReqNumber and the times.
 */
namespace MySqlDAL.CommonModel
{
    public class ClientNewGoodsApplyModel
    {
        public string ID { get; set; }
        public string CustomerCode { get; set; }
        public string ClientNo { get; set; }
        public string ClientName { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string GoodsName { get; set; }
        public string ReqNumber { get; set; }
        public string Addtime { get; set; }
        public string Note { get; set; }
        public string StandardName { get; set; }
        public string ImageUrl1 { get; set; }
        public string ImageUrl2 { get; set; }
        public string ImageUrl3 { get; set; }
        public string State { get; set; }
        public string Leveal { get; set; }
        public string HandleUserID { get; set; }
        public string HandleUserName { get; set; }
        public string HandleNote { get; set; }
        public string HandleTime { get; set; }
    }
}
