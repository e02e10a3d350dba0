/*
 * String constants shared by the business layer. They cover the two values a ReturnModel.isok can
 * take (given twice, in ApiCommon and Returnkey, with equal values), the column names of T_Goods,
 * and the operation and event categories written to the system log.
 */
namespace BLL
{
    /// <summary>
    /// ReturnModel.isok 的取值
    /// </summary>
    public static class ApiCommon
    {
        /// <summary>
        /// Callers compare by value, so ApiCommon.OK and Returnkey.ok are interchangeable; changing
        /// one string without the other would split them.
        /// </summary>
        public const string OK = "ok";
        public const string fail = "fail";
    }

    /// <summary>
    /// ReturnModel.isok 的取值
    /// </summary>
    public static class Returnkey
    {
        public const string ok = "ok";
        public const string fail = "fail";
    }

    /// <summary>
    /// 表的列名
    /// </summary>
    public static class MyTable
    {
        public static class T_Goods
        {
            public const string GoodsCode = "GoodsCode";
            public const string GoodsName = "GoodsName";
            public const string CagegoryID = "CagegoryID";
            public const string CategoryName = "CategoryName";
            public const string ParentCagegoryID = "ParentCagegoryID";
            public const string ParentCagegoryName = "ParentCagegoryName";
            public const string SpecificationID = "SpecificationID";
            public const string DictContent = "DictContent";
        }
    }

    /// <summary>
    /// 系统日志的操作类别（SysLog）
    /// </summary>
    public static class SysLogType
    {
        public const string 销售绑定openid = "销售绑定openid";
        public const string 配送单收费 = "配送单收费";
    }

    /// <summary>
    /// 系统日志的事件类别（SysLog）
    /// </summary>
    public static class SysLogEventType
    {
        public const string 修改 = "修改";
    }
}
