/*
 * Holds one shared, mutable static string of two comma-separated numbers.
 */
namespace BLL
{
    public static class CommonData
    {
        /// <summary>
        /// 云澜雨街途径店铺的西区和北区
        /// </summary>
        public static string YLLngLat = "104.252983,30.847924";
    }

}
