/*
 * Stores a customer's custom sort position for a top-level goods category, with a menu type, a
 * delete flag and creator details. Each property carries a DescriptionAttribute label that can be
 * read at run time through reflection or TypeDescriptor.
 */
using System;
using System.ComponentModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 一级类商品客户自定义排序
    /// </summary>
    public  class ParentGoodsCategoryCustomSortModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [Description("主键ID")]
        public int ID
        {
            // The int members ID, Sort, MenuType, IsDel and CreateID are 0 until assigned.
            get;
            set;
        }
        /// <summary>
        /// 公司代码
        /// </summary>
        [Description("公司代码")]
        public string CustomerCode
        {
            get;
            set;
        }
        /// <summary>
        /// 一级类ID
        /// </summary>
        [Description("一级类ID")]
        public string ParentCagegoryID
        {
            get;
            set;
        }
        /// <summary>
        /// 排序
        /// </summary>
        [Description("排序")]
        public int Sort
        {
            get;
            set;
        }
        /// <summary>
        /// 菜单类型
        /// </summary>
        [Description("菜单类型")]
        public int MenuType
        {
            get;
            set;
        }

        /// <summary>
        /// 是否删除
        /// </summary>
        [Description("是否删除")]
        public int IsDel
        {
            get;
            set;
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Description("创建时间")]
        public DateTime CreateDate
        {
            // CreateDate is DateTime.MinValue until assigned, because DateTime is a value type.
            get;
            set;
        }
        /// <summary>
        /// 创建人ID
        /// </summary>
        [Description("创建人ID")]
        public int CreateID
        {
            get;
            set;
        }
        /// <summary>
        /// 创建人姓名
        /// </summary>
        [Description("创建人姓名")]
        public string Creator
        {
            // Creator holds the creator's name as text, alongside the numeric CreateID.
            get;
            set;
        }
    }
}
