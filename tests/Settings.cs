using System;
using System.Runtime.CompilerServices;

// Test classes run one after another: under Mono, classes loading System.Data at once can fail with "Method has zero rva" or crash the test host,
// and the stock-out ticket number is taken from the highest one of the day across tenants.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    /// <summary>
    /// Under Mono, once a test sets HttpContext.Current the process reads settings through the web configuration,
    /// which does not see Tests.dll.config: the settings the code keeps in static fields are read first, here.
    /// </summary>
    internal static class Settings
    {
        [ModuleInitializer]
        internal static void ReadFirst()
        {
            RuntimeHelpers.RunClassConstructor(typeof(MySqlDAL.MySqlHelper).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(BLL.WxHelpBLL).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(RdisClass.RedisData).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(BLL.Tools).TypeHandle);
        }
    }
}
