/*
 * Template entry that pairs MouldValue with its Chinese display text, MouldValueCn.
 */
namespace MySqlDAL.Model
{
    public class CompanyWxMsgPushMouldTableModel
    {
        /// <summary>
        /// 模板值
        /// </summary>
        public string MouldValue
        {
            get; set;
        }
        /// <summary>
        /// 模板中文值
        /// </summary>
        public string MouldValueCn { get; set; }
    }
}
