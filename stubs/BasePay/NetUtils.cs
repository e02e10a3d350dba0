// Stands in for BasePaySdk.NetUtils of the payment gateway's SDK (a billing service that can't be had
// here): answers the function codes the code sends, from the request's own values, in memory. Every
// payment stays unpaid; only a test's own call of MarkPaid marks one paid.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BasePaySdk
{
    public static class NetUtils
    {
        private static readonly Dictionary<string, Dictionary<string, object>> orders = new Dictionary<string, Dictionary<string, object>>();

        public static Dictionary<string, object> requestBasePay(Dictionary<string, object> requestParams, string funcCode, string method, MerConfig merConfig)
        {
            CoreUtils.Log(funcCode + " " + method + " " + JsonConvert.SerializeObject(requestParams));
            Dictionary<string, object> result;
            try
            {
                if (merConfig == null || string.IsNullOrEmpty(merConfig.SysId) || string.IsNullOrEmpty(merConfig.ProductId))
                {
                    throw new Exception("merConfig cannot be empty");
                }
                string req_seq_id = StringUtils.tryGetNotNullValue(requestParams, "req_seq_id");
                string req_date = StringUtils.tryGetNotNullValue(requestParams, "req_date");
                string huifu_id = StringUtils.tryGetNotNullValue(requestParams, "huifu_id");
                switch (funcCode)
                {
                    case "top.trans.pullPayInfo":
                        result = PullPayInfo(requestParams, req_seq_id, req_date, huifu_id);
                        break;
                    case "topqur.transQuery":
                        result = TransQuery(req_seq_id, req_date, huifu_id);
                        break;
                    default:
                        throw new Exception("func_code[" + funcCode + "] not supported");
                }
            }
            catch (Exception ex)
            {
                result = new Dictionary<string, object> { { "sub_resp_code", "99999999" }, { "sub_resp_desc", ex.Message } };
            }
            CoreUtils.Log(JsonConvert.SerializeObject(result));
            return result;
        }

        public static Dictionary<string, object> requestBasePayForFileUpload(Dictionary<string, object> requestParams, string filePath, string fileParamName, string funcCode, string method, MerConfig merConfig)
        {
            // Only checks that the file has bytes, then answers exactly as requestBasePay does;
            // unlike the SDK, the file itself is never uploaded.
            if (CoreUtils.File2Bytes(filePath).Length == 0)
            {
                return new Dictionary<string, object> { { "sub_resp_code", "99999999" }, { "sub_resp_desc", fileParamName + " cannot be empty" } };
            }
            return requestBasePay(requestParams, funcCode, method, merConfig);
        }

        /// <summary>Test use only: marks the payment paid, as the payer would at the gateway.</summary>
        public static bool MarkPaid(string req_seq_id)
        {
            lock (orders)
            {
                Dictionary<string, object> order;
                if (!orders.TryGetValue(req_seq_id, out order))
                {
                    return false;
                }
                order["trans_stat"] = "S";
                order["end_time"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                order["out_trans_id"] = "T" + order["hf_seq_id"];
                return true;
            }
        }

        private static Dictionary<string, object> PullPayInfo(Dictionary<string, object> requestParams, string req_seq_id, string req_date, string huifu_id)
        {
            string trans_amt = StringUtils.tryGetNotNullValue(requestParams, "trans_amt");
            decimal amount;
            if (!decimal.TryParse(trans_amt, out amount) || amount <= 0)
            {
                throw new Exception("trans_amt[" + trans_amt + "] is invalid");
            }
            var order = new Dictionary<string, object>
            {
                { "req_seq_id", req_seq_id }, { "req_date", req_date }, { "huifu_id", huifu_id },
                { "trade_type", StringUtils.tryGetNotNullValue(requestParams, "trade_type") },
                { "trans_amt", amount.ToString("0.00") }, { "hf_seq_id", req_date + req_seq_id }, { "trans_stat", "P" }
            };
            lock (orders)
            {
                if (orders.ContainsKey(req_seq_id))
                {
                    throw new Exception("req_seq_id[" + req_seq_id + "] is repeated");
                }
                orders[req_seq_id] = order;
            }
            var result = new Dictionary<string, object>(order);
            result["sub_resp_code"] = "00000100";
            result["sub_resp_desc"] = "交易处理中";
            result["qr_code"] = "https://pay.invalid/" + huifu_id + "/" + order["hf_seq_id"];
            return result;
        }

        private static Dictionary<string, object> TransQuery(string req_seq_id, string req_date, string huifu_id)
        {
            Dictionary<string, object> result;
            lock (orders)
            {
                Dictionary<string, object> order;
                if (!orders.TryGetValue(req_seq_id, out order) || (string)order["req_date"] != req_date || (string)order["huifu_id"] != huifu_id)
                {
                    throw new Exception("req_seq_id[" + req_seq_id + "] not found");
                }
                result = new Dictionary<string, object>(order);
            }
            result["sub_resp_code"] = "00000000";
            result["sub_resp_desc"] = "查询成功";
            result["bank_code"] = (string)result["trans_stat"] == "S" ? "SUCCESS" : "NOTPAY";
            return result;
        }
    }
}
