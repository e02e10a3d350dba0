/*
 * Adds status, user and type filters to the paging fields inherited from PageModel.
 */
using MySqlDAL.ClassQueryModel;

namespace MySqlDAL.Model
{
    public class QueryPurchaseApplyModel : PageModel
    {
        public string Status { get; set; }

        public string UserName { get; set; }

        public string UserTrueName { get; set; }

        public string Type { get; set; }
    }
}
