/*
 * Carries a client's name, number, area, address and coordinates, together with a sort position
 * and a decimal Distance.
 */
namespace MySqlDAL.Model
{
    public class SortClientListModel
    {
        public SortClientListModel()
        {
            // Sort is set to 0 explicitly, the same value an int takes by default.
            this.Sort = 0;
        }

        public string ClientName { get; set; }

        public string ClientNo { get; set; }

        public string ClientArea { get; set; }

        public string Address { get; set; }

        public string LongitudeAndLatitude { get; set; }

        public int Sort { get; set; }

        public decimal Distance { get; set; }

        /// <summary>
        /// 是否自动获取经纬度
        /// </summary>
        public string IsAutoGetLongitudeAndLatitude { get; set; }
    }
}
