namespace MySqlDAL.CommonModel
{
    /// <summary>
    /// 标签类别
    /// </summary>
    public enum EnumLabType
    {
        /// <summary>
        /// Starts at 1, so default(EnumLabType), which is 0, names no label type.
        /// </summary>
        二级类 = 1,
        货物名 = 2
    }
}
