/*
 * Paged filter models for client applications, ban records and goods locations, plus a result type
 * that pairs one goods item with its shelf entries. Most string filters start as empty strings, so
 * they are not null unless a caller sets them so. QueryModel declares no members.
 */
using System;
using System.Collections.Generic;

namespace MySqlDAL.ClassQueryModel
{
    /// <summary>
    /// Has no members of its own.
    /// </summary>
    public class QueryModel
    {
    }

    public class ClientApplyQuery : PageModel
    {
        public string Type { get; set; } = "";
        public string UserID { get; set; } = "";
        public string Tel { get; set; } = "";
        public string ClientName { get; set; } = "";
    }

    public class BanRecordQuery: PageModel
    {
        public string Type { get; set; } = string.Empty;
        public string BanType { get; set; } = string.Empty;

        public string ParentCagegoryName { get; set; } = "";
        public string CagegoryName { get; set; } = "";
    }
    /// <summary>
    /// 货架查询
    /// </summary>
    public class GoodsLocationQuery:PageModel
    {
        /// <summary>
        /// Defaults to 0 when unset, while the name and location code default to empty strings.
        /// </summary>
        public int GoodsID { get; set; }
        public string GoodsName { get; set; } = string.Empty;
        /// <summary>
        /// 库位
        /// </summary>
        public string LocationCode { get; set; } = string.Empty;
    }
    /// <summary>
    /// 货架结果
    /// </summary>
    public class GoodsLocationModel
    {
        /// <summary>
        /// LocationDetails has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public int GoodsID { get; set; }
        public string GoodsName { get; set; } = string.Empty;
        /// <summary>
        /// 可用库存库存合计
        /// </summary>
        public decimal TotalInventory { get; set; }
        /// <summary>
        /// 货架
        /// </summary>
        public List<GoodsLocationDetail> LocationDetails { get; set; }
    }

    /// <summary>
    /// One shelf location entry; a goods result holds any number of these in its LocationDetails
    /// list.
    /// </summary>
    public class GoodsLocationDetail
    {
        public int StoreHouseLocationID { get; set; }
        public string LocationCode { get; set; }
    }
}
