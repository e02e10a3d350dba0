/*
 * Pairs an account type string with a decimal amount, TrueMoney.
 */
namespace MySqlDAL.Model
{
    public class ChargeFeeModel
    {
        public string Accounttype
        {
            get; set;
        }
        public decimal TrueMoney { get; set; }
    }
}
