/*
 * Warehouse return row that adds an ID, a decimal Qty, a note and AddName to BaseGoodsModel.
 */
using MySqlDAL.CommonModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 商品仓库返回
    /// </summary>
    public class GoodsBackWareHouseModel : BaseGoodsModel
    {
        public int ID { get; set; }
        public decimal Qty { get; set; }
        public string Note { get; set; }
        public string AddName { get; set; }

    }
}
