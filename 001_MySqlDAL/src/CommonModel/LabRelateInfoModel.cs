/*
 * Describes one label attached to goods, with a type, a name and a picture URL, built either empty
 * or from a DataRow.
 */
using System;
using System.Linq;

namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 标签属性信息
    /// </summary>
    public class LabRelateInfoModel
    {
        public string LabType { get; set; }

        public string LabName { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        /// <returns></returns>
        public string PicUrl { get; set; } = "";

        /// <summary>
        /// 构造方法
        /// </summary>
        public LabRelateInfoModel()
        {

        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="dr"></param>
        public LabRelateInfoModel(System.Data.DataRow dr)
        {
            // Each column is copied only when the row's table has it. A missing PicUrl column
            // leaves the empty-string default, whereas missing LabType or LabName columns leave
            // null.
            System.Data.DataColumnCollection ca = dr.Table.Columns;
            if (ca.Contains("LabType"))
            {
                this.LabType = dr["LabType"].ToString();
            }

            if (ca.Contains("LabName"))
            {
                this.LabName = dr["LabName"].ToString();
            }

            if (ca.Contains("PicUrl"))
            {
                this.PicUrl = dr["PicUrl"].ToString();
            }
        }
    }
}
