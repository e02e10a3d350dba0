/*
 * Holds one goods row's code and name, its category and parent category IDs and names, and its
 * specification ID and content, all as strings.
 */
namespace MySqlDAL.CommonModel
{
    public class BaseGoodsModel
    {
        public string GoodsCode { get; set; }

        public string GoodsName { get; set; }

        public string CagegoryID { get; set; }

        public string CategoryName { get; set; }

        public string ParentCagegoryID { get; set; }

        public string ParentCagegoryName { get; set; }

        public string SpecificationID { get; set; }

        public string DictContent { get; set; }
    }
}
