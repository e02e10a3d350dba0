/*
 * Throws when a required entry is missing, null, empty or whitespace-only, and otherwise returns
 * it cast to string; a value that isn't a string makes the cast throw instead.
 */
using System;
using System.Collections.Generic;

namespace BasePaySdk
{
    public class StringUtils
    {
        /// <summary>
        /// 尝试从Dictionary中取key对应的值，取不到则抛异常
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string tryGetNotNullValue(Dictionary<string, Object> dict, string key)
        {
            Object value = null;
            dict.TryGetValue(key, out value);
            if (value == null || string.IsNullOrWhiteSpace((string)value))
            {
                throw new Exception(key + " cannot be empty");
            }

            return (string)value;
        }

        public StringUtils() { }
    }
}
