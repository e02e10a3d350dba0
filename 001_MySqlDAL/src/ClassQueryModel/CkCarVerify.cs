/*
 * Paged query filters: one by user, type and goods name, another by goods name only.
 */
using System;

namespace MySqlDAL.ClassQueryModel
{
    public class CkCarVerifyModel: PageModel
    {
        public string Userid { get; set; }
        public string Type { get; set; }
        public string GoodsName { get; set; }
    }

    public class QueryInOutConfirmModel : PageModel
    {
        public string GoodsName { get; set; }
    }
}
