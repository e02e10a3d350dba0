/*
 * Kinds of query condition, covering matches, comparisons, null checks, sort direction and paging
 * values, each with a fixed number from 1 to 19.
 */
namespace MySqlDAL
{
    /// <summary>
    /// 查询条件类别
    /// </summary>
    public enum MoreQueryEnum
    {
        where = 1,
        order = 2,
        whereLike = 3,
        whereLikeLeft = 4,
        whereLikeRight = 5,
        whereGreaterThan = 6,
        whereLessThan = 7,
        whereGreaterEqualTo = 8,
        whereLittleQqualTo = 9,
        whereIsNull = 10,
        whereIsNotNull = 11,
        whereEqualTo = 12,
        whereEqualToNo = 13,
        asc = 14,
        desc = 15,
        Page = 16,
        PageSize = 17,
        SkipSize = 18,
        AddDateLike = 19
    }
}
