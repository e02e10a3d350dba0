using System.Collections.Generic;

namespace MySqlDAL.Model
{
    /// <summary>
    /// Menu group for the mobile sales view; ParentSort orders groups and each child's ChildSort
    /// orders entries inside a group. ChildList is never created here, so a fresh instance holds
    /// null until a caller fills it, and readers must allow for that.
    /// </summary>
    public class MobileMenuXSModel
    {
        /// <summary>
        /// 父菜单名称
        /// </summary>
        /// <returns></returns>
        public string ParentName { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public int ParentSort { get; set; }

        /// <summary>
        /// 子菜单集合
        /// </summary>
        /// <returns></returns>
        public List<MobileMenuXSModel_Child> ChildList { get; set; }
    }

    /// <summary>
    /// One entry in a menu group. IsCUse is kept as text rather than a flag, so callers compare its
    /// string value. JBNumber is a plain count that starts at zero.
    /// </summary>
    public class MobileMenuXSModel_Child
    {
        /// <summary>
        /// 子菜单Id
        /// </summary>
        /// <returns></returns>
        public string MenuID { get; set; }

        /// <summary>
        /// 子菜单名称
        /// </summary>
        /// <returns></returns>
        public string MenuName { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        /// <returns></returns>
        public int ChildSort { get; set; }

        /// <summary>
        /// 链接地址
        /// </summary>
        /// <returns></returns>
        public string ViewUrl { get; set; }

        /// <summary>
        /// 菜单地址
        /// </summary>
        /// <returns></returns>
        public string ImageUrl { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        /// <returns></returns>
        public string IsCUse { get; set; }

        //客户角标
        public int JBNumber { get; set; }

        /// <summary>
        /// 小片底路径
        /// </summary>
        public string MiniAppPath { get; set; }
    }
}
