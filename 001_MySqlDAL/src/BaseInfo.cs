/*
 * Builds a new primary key from a fresh GUID as 32 hex digits with no hyphens.
 */
using System;

namespace MySqlDAL
{
    public static class BaseInfo
    {
        /// <summary>
        /// 新主键
        /// </summary>
        public static string GetNewID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
