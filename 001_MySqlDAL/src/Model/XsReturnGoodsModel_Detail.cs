using System;

namespace MySqlDAL.Model
{
    /// <summary>
    /// 销售目录商品退回模型类  详情
    /// </summary>
    public class XsReturnGoodsModel_Detail
    {
        /// <summary>
        /// One returned goods line, checked in turn by delivery staff, stock keeper and driver.
        /// </summary>
        public int ID { get; set; }



        /// <summary>
        /// 退货商品数量
        /// </summary>
        public decimal ReturnQuantity { get; set; }

        /// <summary>
        /// 配送员姓名
        /// </summary>
        public string PsConUserName { get; set; }

        /// <summary>
        /// 配送员确认的真实姓名
        /// </summary>
        public string PsConTrueName { get; set; }

        /// <summary>
        /// 配送员确认数量
        /// </summary>
        public decimal PsConQuantifty { get; set; }

        /// <summary>
        /// 对方的退单备注
        /// </summary>
        public string ReturnNote { get; set; }

        /// <summary>
        /// 配送员确认是，判断商品情况的 批注
        /// </summary>
        public string PsConNote { get; set; }

        /// <summary>
        /// 配送员确认时间
        /// </summary>
        public DateTime PsConTime { get; set; }

        /// <summary>
        /// 库管确认用户名
        /// </summary>
        public string KGConUserName { get; set; }

        /// <summary>
        /// 库管确认真实姓名
        /// </summary>
        public string KGConTrueName { get; set; }

        /// <summary>
        /// 库管确认数量
        /// </summary>
        public decimal KGConQuantifty { get; set; }

        /// <summary>
        /// 盘盈数量
        /// </summary>
        public decimal BkyQuantifty { get; set; }



        /// <summary>
        /// 库管确认备注
        /// </summary>
        public string KGConNote { get; set; }

        /// <summary>
        /// 库管确认时间
        /// </summary>
        public DateTime KGConTime { get; set; }

        /// <summary>
        /// 司机确认用户名
        /// </summary>
        public string SjConUserName { get; set; }

        /// <summary>
        /// 司机确认真实姓名
        /// </summary>
        public string SjConTrueName { get; set; }



        /// <summary>
        /// c司机确认备注
        /// </summary>
        public string SjConNote { get; set; }

        /// <summary>
        /// 司机确认时间
        /// </summary>
        public DateTime SjConTime { get; set; }

        /// <summary>
        /// 商品破损状态  0：正常   1： 破损
        /// </summary>
        public string GoodsState { get; set; }

        /// <summary>
        /// 采购残缺状态，0 不残缺  1 残缺
        /// </summary>
        public string CgJsNoe { get; set; }

        /// <summary>
        /// 采购破损数量
        /// </summary>
        public decimal CgBsNum { get; set; }

        /// <summary>
        /// 采购入库数量
        /// </summary>
        public decimal CgRkNum { get; set; }

        /// <summary>
        /// 采购销售返账数量
        /// </summary>
        public decimal CgXsFzNum { get; set; }

        /// <summary>
        /// 采购推广数量
        /// </summary>
        public decimal CgTgNum { get; set; }

        /// <summary>
        /// 采购破损备注
        /// </summary>
        public string CgBsNumNote { get; set; }

        /// <summary>
        /// 采购入库备注
        /// </summary>
        public string CgRkNumNote { get; set; }

        /// <summary>
        /// 采购销售返账备注
        /// </summary>
        public string CgXsFzNumNote { get; set; }

        /// <summary>
        /// 采购推广备注
        /// </summary>
        public string CgTgNumNote { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// Supplier fields start as empty strings, so a line with no supplier set never gives null.
        /// </summary>
        public string SupplierNo { get; set; } = "";
        public string SupplierName { get; set; } = "";
    }
}
