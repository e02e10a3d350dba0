/*
 * Builds a category record, either empty or from an ADO.NET DataRow. From a row it copies only the
 * ID and name columns that the row's table contains. Neither constructor sets Labs, so it stays
 * null until a caller assigns a list of LabRelateInfoModel entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 公共类别模型
    /// </summary>
    public class CategoryInfoModel
    {
        /// <summary>
        /// 类别代码
        /// </summary>
        public string CagegoryID { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 标签属性集合
        /// </summary>
        public List<LabRelateInfoModel> Labs { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public CategoryInfoModel()
        {

        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="dr"></param>
        public CategoryInfoModel(System.Data.DataRow dr)
        {
            // Checking the table's columns first lets rows from queries that leave out a column
            // still load; a null dr throws here.
            System.Data.DataColumnCollection ca = dr.Table.Columns;
            if (ca.Contains("CagegoryID"))
            {
                // A DBNull value becomes an empty string through ToString, while a missing column
                // leaves the property null.
                this.CagegoryID = dr["CagegoryID"].ToString();
            }

            if (ca.Contains("CategoryName"))
            {
                this.CategoryName = dr["CategoryName"].ToString();
            }
        }
    }
}
