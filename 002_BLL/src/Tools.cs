/*
 * Shared helpers for the business layer: Newtonsoft.Json conversion of models, tables and
 * datasets, mapping DataTable rows to typed models and JSON arrays back to all-string tables,
 * filling the ok and fail fields of ReturnModel, and logging through LogNet. It also holds
 * distance, URL, code-number and pinyin utilities. ModelToJson and the DataTable and DataSet
 * writers share WriteSettings, and the Han transliterator is one shared instance used under a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ICU4N.Text;
using MySqlDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BLL
{
    /// <summary>
    /// 公共方法：JSON 转换（Newtonsoft.Json）、日志、返回结构赋值等
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// 在线支付订单的待支付时长（秒），到期未付自动作废
        /// </summary>
        public static int RedisExpirationSecond = 1800;

        /// <summary>
        /// 接口口令（设置 InterfacePassword）
        /// </summary>
        public static readonly string InterfacePassword = System.Configuration.ConfigurationManager.AppSettings["InterfacePassword"];

        // 输出的时间一律为 yyyy-MM-dd HH:mm:ss；读入时值为 null 的属性保持默认值
        static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" };
        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static string ModelToJson<T>(T model) => JsonConvert.SerializeObject(model, WriteSettings);

        public static string ModelToJson<T>(List<T> list) => JsonConvert.SerializeObject(list, WriteSettings);

        public static T JsonToModel2Single<T>(string json) => JsonConvert.DeserializeObject<T>(json, ReadSettings);

        public static List<T> JsonToModel2<T>(string json) => JsonConvert.DeserializeObject<List<T>>(json, ReadSettings);

        /// <summary>
        /// 按列名（不分大小写）给属性赋值，类型按属性转换
        /// </summary>
        public static List<T> DataTableToListModel<T>(DataTable dt)
        {
            // 子类用 new 隐藏的同名属性排在前面，取子类的
            var props = dt.Columns.Cast<DataColumn>()
                .Select(dc => new { dc, p = typeof(T).GetProperties().FirstOrDefault(x => x.CanWrite && string.Equals(x.Name, dc.ColumnName, StringComparison.OrdinalIgnoreCase)) })
                .Where(x => x.p != null).ToList();
            // Columns are matched to properties once, before any row is read. Each column takes
            // the first writable property whose name equals it ignoring case. Columns with no such
            // property are ignored, and so are properties with no column.
            List<T> list = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                T model = Activator.CreateInstance<T>();
                foreach (var x in props.Where(x => dr[x.dc] != DBNull.Value))
                {
                    Type type = Nullable.GetUnderlyingType(x.p.PropertyType) ?? x.p.PropertyType;
                    object v = dr[x.dc];
                    // A DateTime cell bound to a string property is written as yyyy-MM-dd
                    // HH:mm:ss. Everything else goes through Convert.ChangeType with invariant
                    // culture: a decimal 12.5 into an int property becomes 12 by
                    // round-half-to-even. An unconvertible value throws, and no list is returned.
                    x.p.SetValue(model, type == typeof(string) && v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ChangeType(v, type, CultureInfo.InvariantCulture));
                }
                list.Add(model);
            }
            return list;
        }

        public static string DataTableToJsonWithJsonNet_new(DataTable dt) => JsonConvert.SerializeObject(dt, WriteSettings);

        /// <summary>
        /// 每张表以表名为键
        /// </summary>
        public static string DataSetToJson(DataSet ds) => JsonConvert.SerializeObject(ds, WriteSettings);

        /// <summary>
        /// JSON 数组转 DataTable，列一律为字符串：同一列的数字可能先整数后小数（1、1.5），
        /// 按首行定列类型会把后面的值改掉
        /// </summary>
        public static DataTable JsonToDataTable_NEW(string json)
        {
            DataTable dt = new DataTable();
            // DateParseHandling.None keeps date-looking strings as their original text instead of
            // parsing and reformatting them. A JSON literal null yields an empty table, and a root
            // that is not an array throws.
            JArray rows = JsonConvert.DeserializeObject<JArray>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (rows == null)
                return dt;
            List<JObject> objs = rows.Children<JObject>().ToList();
            foreach (JProperty p in objs.SelectMany(o => o.Properties()))
                if (!dt.Columns.Contains(p.Name))
                    dt.Columns.Add(p.Name, typeof(string));
            foreach (JObject o in objs)
            {
                DataRow dr = dt.NewRow();
                // A key missing from one object leaves that cell DBNull. Scalars become invariant
                // strings, so 1.5 gives "1.5" and true gives "True". Nested objects or arrays are
                // stored as compact JSON text.
                foreach (JProperty p in o.Properties())
                    dr[p.Name] = p.Value.Type == JTokenType.Null ? DBNull.Value
                        : (object)(p.Value is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : p.Value.ToString(Formatting.None));
                dt.Rows.Add(dr);
            }
            return dt;
        }

        public static string DictionaryToJson(Dictionary<string, string> dic) => JsonConvert.SerializeObject(dic);

        public static Dictionary<string, string> JsonToDictionary(string json) => JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

        public static void WriteLog(string info) => LogNet.WriteLog(info);

        public static void WriteLog(string info, string title) => LogNet.WriteLog(title + " " + info);

        public static void MD_OK(ReturnModel md, string msg = "")
        {
            md.isok = "ok";
            md.msg = msg;
        }

        public static void MD_OK(ReturnModel md, string result, string msg)
        {
            md.isok = "ok";
            md.result = result;
            md.msg = msg;
        }

        public static void MD_fail(ReturnModel md, string msg, string result = "")
        {
            md.isok = "fail";
            md.msg = msg;
            md.result = result;
        }

        public static string MD_fail_Return(ReturnModel md, string msg, string result = "")
        {
            MD_fail(md, msg, result);
            return ModelToJson(md);
        }

        /// <summary>
        /// 两个 "经度,纬度" 之间的球面直线距离（米）
        /// </summary>
        public static double GetDistanceLine(string lngLat1, string lngLat2)
        {
            string[] a = lngLat1.Split(','), b = lngLat2.Split(',');
            double lat1 = double.Parse(a[1], CultureInfo.InvariantCulture) * Math.PI / 180, lat2 = double.Parse(b[1], CultureInfo.InvariantCulture) * Math.PI / 180;
            double dLng = (double.Parse(b[0], CultureInfo.InvariantCulture) - double.Parse(a[0], CultureInfo.InvariantCulture)) * Math.PI / 180;
            // This is the haversine term on a sphere of radius 6378137 m. For two points on the
            // same meridian one degree of latitude apart, h is about 7.615e-5 and the result is
            // about 111319 m.
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 6378137 * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>
        /// 图片地址：反斜杠改为 "/"，不带域名的路径加上当前请求的域名（同 PathTools.GetHttpUrl）
        /// </summary>
        public static string GetDominUrlFxg(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            url = url.Replace("\\", "/");
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return url;
            return OnlinePay.PathTools.GetHttpUrl(url.StartsWith("/") ? url : "/" + url);
        }

        /// <summary>
        /// 货物编码末尾的流水号（如 C001000123 得 123），没有数字为 0
        /// </summary>
        public static int GetNumberByGoodsCode(string GoodsCode)
        {
            // At most nine trailing digits are read, so int.Parse cannot overflow. With a longer
            // digit run, the match starts at the leftmost position from which nine digits reach
            // the end, so "A1234567890" gives 234567890. Leading zeros vanish in the parse, and a
            // null code gives 0.
            Match m = Regex.Match(GoodsCode ?? "", @"\d{1,9}$");
            return m.Success ? int.Parse(m.Value) : 0;
        }

        static readonly Transliterator HanToLatin = Transliterator.GetInstance("Han-Latin; Latin-ASCII");

        /// <summary>
        /// 拼音首字母（大写），如 "白菜" 得 "BC"；非汉字原样保留
        /// </summary>
        public static string GetSpellCode(string text)
        {
            // The lock serialises every use of the single shared transliterator. Only characters
            // in U+4E00..U+9FA5 are converted, one at a time, so "A白1" gives "AB1". A character
            // whose transliteration is empty contributes nothing.
            lock (HanToLatin)
                return string.Concat((text ?? "").Select(c => c >= '\u4e00' && c <= '\u9fa5'
                    ? new string(HanToLatin.Transliterate(c.ToString()).Trim().ToUpperInvariant().Take(1).ToArray()) : c.ToString()));
        }
    }
}
