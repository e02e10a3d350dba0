/*
 * Paged query filter that adds one user search string to PageModel paging.
 */
namespace MySqlDAL.ClassQueryModel
{
    public class DeliveryLineQueryModel : PageModel
    {
        /// <summary>
        /// 配送员名字、手机号
        /// </summary>
        public string UserName { get; set; }
    }


}
