/*
 * One statistics row: a Type label and a decimal value for one category code and name.
 */
using MySqlDAL.CommonModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 客户类目统计表
    /// </summary>
    public class ClientCategoryStatisticsModel
    {
        public string Type { get; set; }

        public decimal StatisticsValue { get; set; }

        public string CategoryCode { get; set;}
        public string CategoryName { get; set; }
    }
}
