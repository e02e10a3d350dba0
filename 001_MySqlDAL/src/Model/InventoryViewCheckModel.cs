/*
 * Stock board row for one goods item, specification and room, with inbound and outbound counts and
 * an Inventory figure. Inventory is set on its own, and nothing here derives it from InQuantity
 * and OutQuantity.
 */
using MySqlDAL.CommonModel;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 库存看板 用于看供应商仓库库存
    /// </summary>
    public class InventoryViewCheckModel
        {
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string CategoryName { get; set; }
        public string SpecificationID { get; set; }
        public string DictContent { get; set; }
        public string RoomNO { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public int InQuantity { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public int OutQuantity { get; set; }
        /// <summary>
        /// 库存
        /// </summary>
        public int Inventory { get; set; }
        }
}
