namespace MySqlDAL.ClassQueryModel
{
    /// <summary>
    /// 获取一级类别对于的排序和查询条件
    /// </summary>
    public class ParentGoodsCategoryQueryModel : PageModel
    {
        /// <summary>
        /// 菜单类别
        /// </summary>
        public int  MenuType { get; set; }


    }

}
