/*
 * Records a client's application to open an account, with its review fields and recommender
 * details. An instance is either built empty or filled from a DataRow, where each property reads
 * the column of the same name through DataHelper. A null row yields an object whose strings are
 * null and whose RecommenderType is 0.
 */
using System.Text;

namespace MySqlDAL.CommonModel
{
    public class ClientApplayCheckTableModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        /// <returns></returns>
        public string ID { get; set; }
        /// <summary>
        /// 公司代码
        /// </summary>
        /// <returns></returns>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 店面名称
        /// </summary>
        /// <returns></returns>
        public string ClientName { get; set; }
        /// <summary>
        /// 店面区域
        /// </summary>
        /// <returns></returns>
        public string ClientArea { get; set; }
        /// <summary>
        /// 门店地址
        /// </summary>
        /// <returns></returns>
        public string ClientAddress { get; set; }
        /// <summary>
        /// 门店电话
        /// </summary>
        /// <returns></returns>
        public string ClientTel { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        /// <returns></returns>
        public string ClientTelPerson { get; set; }
        /// <summary>
        /// 申请时间
        /// </summary>
        /// <returns></returns>
        public string ApplayTime { get; set; }
        /// <summary>
        /// 申请人微信唯一识别码
        /// </summary>
        /// <returns></returns>
        public string ApplayOpenid { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        /// <returns></returns>
        public string CheckState { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        /// <returns></returns>
        public string CheckUser { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        /// <returns></returns>
        public string CheckTime { get; set; }
        /// <summary>
        /// 审核备注
        /// </summary>
        /// <returns></returns>
        public string CheckNote { get; set; }
        /// <summary>
        /// 状态类型, 添加还是（添加）审核
        /// </summary>
        /// <returns></returns>
        public string AccountState { get; set; }

        //添加配送关系人信息
        public string RecommenderID { get; set; }
        /// <summary>
        /// This is the only numeric member; it is 0 whenever the row is null or the parameterless
        /// constructor is used.
        /// </summary>
        public int RecommenderType { get; set; }
        /// <summary>
        /// The DataRow constructor does not read a UnionID column, so this stays null until a
        /// caller sets it.
        /// </summary>
        public string UnionID { get; set; }

        /// <summary>
        /// Leaves every string property null, for callers that fill the fields by hand.
        /// </summary>
        public ClientApplayCheckTableModel()
        {

        }
        public ClientApplayCheckTableModel(System.Data.DataRow dr)
        {
            // Guards the DataHelper calls, so a null row produces an empty object instead of an
            // exception from these lines.
            if (dr != null)
            {
                // Column names passed to DataHelper must match the table's column names exactly;
                // the string fields are all read through GetString and do not depend on each
                // other's order.
                this.ApplayOpenid = DataHelper.GetString(dr, "ApplayOpenid");
                this.ApplayTime = DataHelper.GetString(dr, "ApplayTime");
                this.CheckNote = DataHelper.GetString(dr, "CheckNote");
                this.CheckState = DataHelper.GetString(dr, "CheckState");
                this.CheckTime = DataHelper.GetString(dr, "CheckTime");
                this.CheckUser = DataHelper.GetString(dr, "CheckUser");
                this.ClientAddress = DataHelper.GetString(dr, "ClientAddress");
                this.ClientArea = DataHelper.GetString(dr, "ClientArea");
                this.ClientName = DataHelper.GetString(dr, "ClientName");
                this.ClientTel = DataHelper.GetString(dr, "ClientTel");
                this.ClientTelPerson = DataHelper.GetString(dr, "ClientTelPerson");
                this.CustomerCode = DataHelper.GetString(dr, "CustomerCode");
                this.ID = DataHelper.GetString(dr, "ID");
                this.AccountState = DataHelper.GetString(dr, "AccountState");
                this.RecommenderID = DataHelper.GetString(dr, "RecommenderID");
                // RecommenderType is read with GetInt32 rather than GetString because the property
                // is an int.
                this.RecommenderType = DataHelper.GetInt32(dr, "RecommenderType");
            }
        }
    }
}
