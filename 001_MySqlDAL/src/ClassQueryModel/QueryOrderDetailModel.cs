namespace MySqlDAL.ClassQueryModel
{
    /// <summary>
    /// Does not derive from PageModel, so this query carries no paging values.
    /// </summary>
    public class QueryOrderDetailModel
    {

        ///<summary>
        ///单号
        ///</summary>
        public string TicketCode { get; set; }
        ///<summary>
        ///来源类型(可采或者溢损)
        ///</summary>
        public string SourceType { get; set; }
        /// <summary>
        /// 小二编号
        /// </summary>
        public string UserID { get; set; }
    }

}
