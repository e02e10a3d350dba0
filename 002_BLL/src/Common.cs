/*
 * Enumerations for the business layer: a Redis key kind, a message code, and numbered setting
 * columns from domain name to payment merchant ID.
 */
using MySqlDAL;
using Newtonsoft.Json;

namespace BLL
{
    public enum RedisKeyEnum
    {
        DeliveryLineMap = 1,
    }

    public enum MsgCode
    {
        D1000 = 0,
    }

    public enum settingColumn
    {
        DomainName = 0,
        WxAppID = 1,
        WxSecret = 2,
        AccessToken = 3,
        AccessTokenTimeOut = 4,
        JSApiTicket = 5,
        JSApiTicketTimeOut = 6,
        PayHfMchID = 7,
    }
}
