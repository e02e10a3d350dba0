/*
 * Pairs a line name with its decimal delivered amount.
 */
namespace MySqlDAL.Model
{
    /// <summary>
    /// 线路配送数量
    /// </summary>
    public class LineDistribution
    {
        public string LineName { get; set; }
        public decimal DeliveredAmount { get; set; }
    }
}
