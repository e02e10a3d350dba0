/*
 * Record of an application and its handling: who applied, when and why, then who handled it, when
 * and with what note.
 */
namespace MySqlDAL.Model
{
    public class ClientFqModel
    {
        public string ID { get; set; }
        public string CustomerCode { get; set; }
        public string ClientName { get; set; }
        public string Address { get; set; }
        public string ClientNo { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string ApplyTime { get; set; }
        public string ApplyNote { get; set; }
        /// <summary>
        /// 0.申请中 1.同意  2.拒绝
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// The handler fields are separate strings with nothing tying them to State, whose values
        /// are listed above.
        /// </summary>
        public string HandUserID { get; set; }
        public string HandUserName { get; set; }
        public string HandTime { get; set; }
        public string HandNote { get; set; }

    }
}
