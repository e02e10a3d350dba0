/*
 * Menu kinds for custom sorting, with explicit values starting at 1.
 */
namespace MySqlDAL.ClassQueryModel
{
    /// <summary>
    /// 一级类别自定义排序的菜单类别
    /// </summary>
    public enum EnumParentGoodsCategoryCustomSortMenuType
    {
        单据打印排序 = 1,
        配货出库确认排序 = 2,
        客户端自定义布局 = 3
    }
}
