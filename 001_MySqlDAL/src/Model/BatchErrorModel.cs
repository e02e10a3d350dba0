/*
 * Plain holder for one batch check result: an error type, three code strings and an IsCheck flag;
 * it has no logic.
 */
namespace MySqlDAL.Model
{
    public class BatchErrorModel
    {
        public string ErrorType
        {
            get; set;
        }
        public string SuccessCode
        {
            get; set;
        }
        public string QueryCode
        {
            get; set;
        }
        public string HistoryCode
        {
            get; set;
        }
        public bool IsCheck
        {
            get; set;
        }
    }
}
