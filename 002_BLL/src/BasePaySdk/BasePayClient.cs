/*
 * Static entry points for calling the payment service: each method resolves the merchant's
 * MerConfig by key, which defaults to "default", and passes the parameters, the function code and
 * the fixed method "post" to NetUtils.
 */
using System;
using System.Collections.Generic;

namespace BasePaySdk
{
    public class BasePayClient
    {
        /// <summary>
        /// 发送post请求
        /// </summary>
        /// <param name="funcCode">功能码</param>
        /// <param name="requestParams">入参</param>
        /// <param name="merchantKey">商户平台商户key</param>
        /// <returns></returns>
        public static Dictionary<string, Object> postRequest(string funcCode, Dictionary<string, Object> requestParams, string merchantKey = "default")
        {
            //获取配置
            MerConfig merConfig = BasePaySdk.BasePay.fetchConfig(merchantKey);

            // The response dictionary from NetUtils is returned as-is, with no checks here.
            return NetUtils.requestBasePay(requestParams, funcCode, "post", merConfig);
        }

        /// <summary>
        /// 发送Post文件请求
        /// </summary>
        /// <param name="funcCode">功能码</param>
        /// <param name="requestParams">入参</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="merchantKey">商户平台商户key</param>
        /// <returns></returns>
        public static Dictionary<string, Object> postRequestFile(string funcCode, Dictionary<string, Object> requestParams, String filePath, string merchantKey = "default")
        {
            //获取配置
            MerConfig merConfig = BasePaySdk.BasePay.fetchConfig(merchantKey);

            // The file at filePath is sent under the form field name "file" along with
            // requestParams.
            return NetUtils.requestBasePayForFileUpload(requestParams, filePath, "file", funcCode, "post", merConfig);
        }
    }
}
