/*
 * Base for data-access classes: each instance creates its own MySqlHelper and gives subclasses
 * access to it, plus helpers that produce a SQL Server OFFSET/FETCH paging clause.
 */
using System.Data.SqlClient;

namespace MySqlDAL
{
    public class BaseDAL
    {
        protected   MySqlHelper SqlHelper;
        public string _CustomerCode;
        public BaseDAL()
        {
            SqlHelper = new MySqlHelper();
            _CustomerCode = "";
        }
        /// <summary>
        ///  获取分页 
        /// 官方语法
        /// </summary>
        /// <param name="SkipSize"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        protected string SkipPages(int SkipSize, int pagesize)
        {
            return "  OFFSET (" + SkipSize.ToString() + ") ROWS FETCH NEXT (" + pagesize.ToString() + ") ROWS ONLY";
        }
        /// <summary>
        /// 获取分页    按行计算
        /// </summary>
        /// <param name="PagesRow"></param>
        /// <param name="Pagesize"></param>
        /// <returns></returns>
        protected string SkipPagesV2(int PagesRow, int Pagesize)
        {
            // Page numbers start at 1: PagesRow 3 with Pagesize 20 skips (3-1)*20 = 40 rows and
            // fetches the next 20.
            return SkipPages((PagesRow - 1) * Pagesize, Pagesize);
        }
    }
}
