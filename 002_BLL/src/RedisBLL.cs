/*
 * Static Redis helpers for caching values and blocking duplicate submissions, with every key
 * prefixed by customer code and an underscore. All calls go through Db, which lazily opens a
 * connection of its own via RedisData.Connect under a lock on the RedisBLL type, then reuses it.
 */
using System;
using RdisClass;
using StackExchange.Redis;

namespace BLL
{
    /// <summary>
    /// Redis 缓存/防重复提交。键为 "商户编码_键"（与 RedisInit 相同，订单过期订阅按此拆分）。
    /// 连接与 RedisData._conn 分开：CustomerBLL.InitReadis 在 _conn 为空时才订阅过期事件。
    /// </summary>
    public static class RedisBLL
    {
        /// <summary>
        /// 订单批量处理的运行锁
        /// </summary>
        public const string key_OrderBathHand = "OrderBathHand";

        static ConnectionMultiplexer _conn;

        static IDatabase Db()
        {
            lock (typeof(RedisBLL))
            {
                if (_conn == null)
                    _conn = RedisData.Connect();
            }
            return _conn.GetDatabase();
        }

        public static string GetValue(string CustomerCode, string key)
        {
            // A missing key gives null through the RedisValue-to-string conversion.
            return Db().StringGet(CustomerCode + "_" + key);
        }

        public static void SetValue(string CustomerCode, string key, string value, int seconds)
        {
            Db().StringSet(CustomerCode + "_" + key, value, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// 键不存在时写入并返回 ""；已存在时不改动，返回已有的值（调用方据此提示重复提交）。SET NX GET 一步完成（Redis 7 起）
        /// </summary>
        public static string SetValueWhenNotExist(string CustomerCode, string key, string value, int seconds)
        {
            // With When.NotExists this sends SET NX GET. On a fresh key it stores the value, Redis
            // returns null, and the ?? turns that into "". On an existing key it stores nothing
            // and returns the old value.
            return (string)Db().StringSetAndGet(CustomerCode + "_" + key, value, TimeSpan.FromSeconds(seconds), false, When.NotExists) ?? "";
        }

        /// <summary>
        /// 只允许一个持有者：同 SetValueWhenNotExist
        /// </summary>
        public static string SetSingleValue(string CustomerCode, string key, string value, int seconds)
        {
            return SetValueWhenNotExist(CustomerCode, key, value, seconds);
        }

        public static void RemoveVaule(string CustomerCode, string key)
        {
            Db().KeyDelete(CustomerCode + "_" + key);
        }

        /// <summary>
        /// 当天有效，次日零点过期
        /// </summary>
        public static void SetValueCuurentDay(string CustomerCode, string key, string value)
        {
            // The time to live runs until the next midnight; for example, a call at 18:00 gives 6
            // hours.
            Db().StringSet(CustomerCode + "_" + key, value, DateTime.Today.AddDays(1) - DateTime.Now);
        }
    }
}
