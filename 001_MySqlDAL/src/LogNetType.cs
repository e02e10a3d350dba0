/*
 * Log categories with explicit values starting at 1.
 */
namespace MySqlDAL
{
    /// <summary>
    /// 日志类别
    /// </summary>
    public enum LogNetType
    {
        Commom = 1,
        OnlinePay = 2,
        Sql = 3,
        INFO = 4
    }
}
