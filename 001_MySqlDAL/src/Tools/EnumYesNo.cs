/*
 * Yes/no flag where 是 is 1 and 否 is 0, so an unset value reads as 否.
 */
namespace MySqlDAL.Tools
{
    public enum EnumYesNo
    {
        是 = 1,
        否 = 0
    }
}
