/*
 * Gives the customer-facing data layer its own lookup of the company code, alongside the DAL
 * methods it inherits. Here the account id passed in is itself expected to be a company code from
 * the Customer table.
 */
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 客户端（商户）数据访问；与销售端相同的方法沿用 DAL 的
    /// </summary>
    public partial class CustomerDAL : DAL
    {
        /// <summary>
        /// 客户端接口账号即商户编码（订单过期、支付通知也只凭商户编码调用），返回该编码；不存在返回 ""
        /// DAL.CustomerCodeReturn 在 SysUser 查不到时回落到这里
        /// </summary>
        public new string CustomerCodeReturn(string userid)
        {
            // Succeeds only if the value passed in exists as a CustomerCode in Customer, and then
            // returns that same code. Because the method is declared new, it runs only when called
            // through a reference typed as CustomerDAL.
            string commandText = "select CustomerCode from Customer where CustomerCode=@CustomerCode";
            SqlParameter[] parameters = new SqlParameter[1]
            {
                new SqlParameter("CustomerCode", userid ?? "")
            };
            DataTable dataTable = SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
            // A null table or one with no rows both give an empty string, never null.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return "";
            }
            return DataHelper.ToStringNew(dataTable.Rows[0][0]);
        }
    }
}
