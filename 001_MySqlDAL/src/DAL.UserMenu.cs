/*
 * Returns the menus granted to a user under the instance's `_CustomerCode`. It joins the user-menu
 * link table to the menu table and sorts by parent then child sort order, so callers get the menus
 * in display order.
 */
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    public partial class DAL
    {
        /// <summary>
        /// 用户（销售或商家账号）拥有的菜单
        /// </summary>
        public DataTable Get_menu_byUserID(string userid)
        {
            string sql = @"select b.ID as MenuID,b.MenuName from Tb_MobileUserMenu as a
inner join Tb_MobileMenu as b on a.MenuID=b.ID
where a.UserID=@UserID and a.CustomerCode=@CustomerCode order by b.ParentSort asc,b.ChildSort asc";
            SqlParameter[] param = {
                new SqlParameter("@UserID", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
    }
}
