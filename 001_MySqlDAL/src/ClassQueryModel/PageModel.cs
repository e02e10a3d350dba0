namespace MySqlDAL.ClassQueryModel
{
    /// <summary>
    /// PageRow is a starting row offset, not a page number. Every derived query model inherits the
    /// 30-row default.
    /// </summary>
    public class PageModel
    {
        /// <summary>
        /// 起始行数
        /// </summary>
        public int PageRow { get; set; }
        /// <summary>
        /// 每页行数
        /// </summary>
        public int PageSize { get; set; } = 30;


    }


}
