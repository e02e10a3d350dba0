using System;

namespace BasePaySdk
{
    /// <summary>
    /// Instances come from BasePay.fetchConfig by merchant key and are passed to NetUtils with each
    /// request.
    /// </summary>
    public class MerConfig
    {
        /// <summary>
        /// 商户平台生成的商户自身私钥
        /// </summary>
        public String RsaPrivateKey;

        /// <summary>
        /// 商户平台生成的商户自身公钥，服务方用于核验签名
        /// </summary>
        public String RsaPublicKey;

        /// <summary>
        /// 商户系统Id，由服务方分配
        /// </summary>
        public String SysId;

        /// <summary>
        /// 商户的产品线Id，由服务方分配
        /// </summary>
        public String ProductId;
    }
}
