// Stands in for BasePaySdk.BasePay of the payment gateway's SDK (a billing service that can't be had
// here): holds the merchant configurations the code sets. Compiled into the BLL (002_BLL/BLL.csproj).
using System;
using System.Collections.Generic;

namespace BasePaySdk
{
    public static class BasePay
    {
        /// <summary>When set, CoreUtils.Log writes the requests and answers to the console.</summary>
        public static bool debug;

        private static readonly Dictionary<string, MerConfig> merConfigs = new Dictionary<string, MerConfig>();

        public static void initWithMerConfigs(Dictionary<string, MerConfig> configs)
        {
            lock (merConfigs)
            {
                foreach (var item in configs)
                {
                    merConfigs[item.Key] = item.Value;
                }
            }
        }

        /// <summary>Throws when no configuration was set for the key.</summary>
        public static MerConfig fetchConfig(string merchantKey)
        {
            lock (merConfigs)
            {
                MerConfig config;
                if (merchantKey == null || !merConfigs.TryGetValue(merchantKey, out config))
                {
                    throw new Exception("merchantKey[" + merchantKey + "] has no config");
                }
                return config;
            }
        }
    }
}
