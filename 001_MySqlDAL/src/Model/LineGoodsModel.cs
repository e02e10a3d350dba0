/*
 * Row of line name, goods name and a decimal psNum.
 */
namespace MySqlDAL.Model
{
    public class LineGoodsModel
    {
        public string LineName { get; set; }
        public string GoodsName { get; set; }
        public decimal psNum { get; set; }
    }
}
