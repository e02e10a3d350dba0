namespace MySqlDAL.Model
{
    public class VisitMapModel
    {
        /// <summary>
        /// number is decimal and holds the count for each VisitType.
        /// </summary>
        public string VisitType { get; set; } //类型

        public decimal number { get; set; } //数量
    }
}
