/*
 * Third-level category record that copies its ID and name from a DataRow only when the row's table
 * has those columns.
 */
using System;
using System.Linq;
using System.Data;
namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 三级类别
    /// </summary>
    public class ThirdCategoryInfoModel
    {
        /// <summary>
        /// 三级类别代码
        /// </summary>
        public string ThirdCagegoryID { get; set; }

        /// <summary>
        /// 三级类别名称
        /// </summary>
        public string ThirdCategoryName { get; set; }


        /// <summary>
        /// Leaves both values null.
        /// </summary>
        public ThirdCategoryInfoModel() { }
        public ThirdCategoryInfoModel(DataRow dr)
        {
            DataColumnCollection c = dr.Table.Columns;
            if (c.Contains("ThirdCagegoryID"))
            {
                // Calls ToString directly, so a DBNull cell yields an empty string rather than
                // null.
                ThirdCagegoryID = dr["ThirdCagegoryID"].ToString();
            }
            if (c.Contains("ThirdCategoryName"))
            {
                ThirdCategoryName = dr["ThirdCategoryName"].ToString();
            }
        }
    }
}
