/*
 * Holds payment request or reply fields in a key-sorted map that can be filled field by field or
 * from JSON, and written back out as JSON. Because the map is sorted, ToJson emits keys in the
 * comparer's order, whatever order they were set in.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BLL.ralsario_huifuHelp.BasePaySdk
{
    public class GraspPayData
    {
        public const string SIGN_TYPE_MD5 = "MD5";
        public const string SIGN_TYPE_HMAC_SHA256 = "HMAC-SHA256";

        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();

        public GraspPayData()
        {
        }

        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        public object GetValue(string key)
        {
            object o = null;
            m_values.TryGetValue(key, out o);
            return o;
        }

        /// <summary>
        /// Returns false both for a missing key and for a key whose value is null.
        /// </summary>
        public bool IsSet(string key)
        {
            object o = null;
            m_values.TryGetValue(key, out o);
            if (null != o)
                return true;
            else
                return false;
        }

        public string ToJson()
        {
            string jsonStr = JsonConvert.SerializeObject(m_values);
            return jsonStr;
        }

        /// <summary>
        /// Merges into the current values, overwriting equal keys, and returns the live map rather
        /// than a copy.
        /// </summary>
        public SortedDictionary<string, object> FromJson(string json)
        {
            var jsonObj = JsonConvert.DeserializeObject<SortedDictionary<string, object>>(json);
            foreach (var item in jsonObj)
            {
                m_values[item.Key] = item.Value;
            }
            return m_values;
        }

        /// <summary>
        /// Parses flat "{k|v,k|v}" text; for example "{a|1,b|2}" gives a→"1" and b→"2". A repeated
        /// key or an item with no "|" throws, and the stored values are left untouched.
        /// </summary>
        public Dictionary<string, string> getDic(String json)
        {
            Dictionary<string, string> dic = json.Trim(new char[] { '{', '}' }).Split(',')
                                      .Select(s => s.Split('|'))
                                      .ToDictionary(s => s[0], s => s[1]);
            return dic;
        }
    }
}
