namespace BLL
{
    /// <summary>
    /// 接口返回结构：isok 为 "ok"/"fail"，msg 提示，result 数据（多为 JSON）
    /// </summary>
    public class ReturnModel
    {
        public string isok { get; set; }
        public string msg { get; set; }
        public string result { get; set; }
        public int TotalCount { get; set; }
        public int TotalPage { get; set; }
    }
}
