using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 客户端（商户）数据访问
    /// </summary>
    public partial class CustomerDAL : BaseDAL
    {
        /// <summary>
        /// 商户账号 获取授权码
        /// </summary>
        public string CustomerCodeReturn(string userid)
        {
            string commandText = "select CustomerCode from ClientAccountInfo where AccountNo=@AccountNo";
            SqlParameter[] parameters = new SqlParameter[1]
            {
                new SqlParameter("AccountNo", userid ?? "")
            };
            DataTable dataTable = SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return "";
            }
            return DataHelper.ToStringNew(dataTable.Rows[0][0]);
        }
    }
}
