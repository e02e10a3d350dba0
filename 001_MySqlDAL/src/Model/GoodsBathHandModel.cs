namespace MySqlDAL.Model
{
    /// <summary>
    /// 商品快速通道批量修改时候判断的老数据的值
    /// </summary>
    public class GoodsBathHandModel
    {
        /// <summary>
        //负责人姓名
        /// </summary>
        public string ResponsiblePersonName { get; set; }
        /// <summary>
        //负责人编号
        /// </summary>
        public string ResponsiblePersonNo { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string SupplierNo { get; set; }
        /// <summary>
        /// 供应商名字
        /// </summary>
        public string SupplierName { get; set; }

    }
}
