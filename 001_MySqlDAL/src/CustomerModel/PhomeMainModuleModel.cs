/*
 * Describes a phone home-page module as a grid of Rows by Columns holding option entries, each of
 * which can list goods as GoodsDetailsModel items.
 */
using System.Collections.Generic;

namespace MySqlDAL.CustomerModel
{
    public class PhomeMainModuleModel
    {
        public int Rows { get; set; }

        public int Columns { get; set; }

        public string AssemblyName { get; set; }

        public bool IsShowName { get; set; }

        public string NameColour { get; set; }

        public List<PhomeMainModuleOptionModel> OptionList { get; set; }

        /// <summary>
        /// AssemblyType defaults to an empty string, while the other string members and OptionList
        /// stay null until assigned.
        /// </summary>
        public string AssemblyType { get; set; } = "";

    }

    public class PhomeMainModuleOptionModel
    {
        public string ControlName { get; set; }

        public string CoverPicture { get; set; }

        public string ConSystemType { get; set; }

        public string ConValueID { get; set; }

        public int GoodsNum { get; set; }

        public List<GoodsDetailsModel> GoodsList { get; set; }

    }
}
