/*
 * Writes and deletes order-timer keys in Redis, each stored as customer code, underscore, key with
 * a time to live. All of them go through one ConnectionMultiplexer held in RedisData._conn.
 * InitConn creates that connection lazily under a lock on the RedisData type, and each write or
 * delete calls it first, so no separate setup call is needed.
 */
using System;
using System.Configuration;
using StackExchange.Redis;

namespace RdisClass
{
    /// <summary>
    /// 订单计时用的 Redis 连接（appSettings "RedisConnection"，默认 127.0.0.1:6379）
    /// </summary>
    public static class RedisData
    {
        public static ConnectionMultiplexer _conn;

        private static readonly string Address = ConfigurationManager.AppSettings["RedisConnection"] ?? "127.0.0.1:6379";

        internal static ConnectionMultiplexer Connect()
        {
            return ConnectionMultiplexer.Connect(Address);
        }
    }

    /// <summary>
    /// 键为 "商户编码_键"：键过期时订阅方按 '_' 拆出商户和单号
    /// </summary>
    public class RedisInit
    {
        /// <summary>
        /// Defaults to empty, which gives keys such as "_123"; set it before calling the setters.
        /// </summary>
        public string _CustomerCode = "";

        public void InitConn()
        {
            lock (typeof(RedisData))
            {
                if (RedisData._conn == null)
                    RedisData._conn = RedisData.Connect();
            }
        }

        public void SetValueTicketCode(string key, string value, int seconds)
        {
            InitConn();
            RedisData._conn.GetDatabase().StringSet(_CustomerCode + "_" + key, value, TimeSpan.FromSeconds(seconds));
        }

        public void RemoveTicketCode(string key)
        {
            InitConn();
            RedisData._conn.GetDatabase().KeyDelete(_CustomerCode + "_" + key);
        }
    }
}
