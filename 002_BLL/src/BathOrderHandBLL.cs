/*
 * Supports batch ticket handling for one customer: it issues sequential outbound (PS) and inbound
 * (CG) ticket codes for the current day, maps goods codes to responsible-person and supplier info,
 * and caches ticket detail rows so per-ticket lookups can be served from memory. Code lists go to
 * the DAL in chunks of 200 quoted, escaped values. CreateOrderDetail must run before
 * GetOrderDetailByTicketCode for the cache to be used; until then each lookup queries the
 * database.
 */
using MySqlDAL.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BLL
{
    public class BathOrderHandBLL
    {
        private MySqlDAL.CommonDAL CDAL;
        private MySqlDAL.DAL DAL;
        /// <summary>
        /// 批量出库单
        /// </summary>
        private DataTable dtOrderDetail;
        public BathOrderHandBLL(MySqlDAL.CommonDAL _cdal, MySqlDAL.DAL _dal,string _customerCode)
        {
            CDAL = _cdal;
            DAL = _dal;
            CustomerCode = _customerCode;
            // The date part is fixed at construction, so codes issued after midnight by the same
            // instance still carry the earlier day.
            codeMid = DateTime.Now.ToString("yyyyMMdd");
        }
        private string CustomerCode = "";
        private string codeMid = "";
        /// <summary>
        /// Next sequence numbers to issue; 0 marks one that hasn't been seeded from the database
        /// yet.
        /// </summary>
        private int maxPsNum = 0;
        private int maxCgNum = 0;
        public string GetCodeByWarehouseOutTicket()
        {
            if (maxPsNum == 0)
            {
                maxPsNum = MySqlDAL.DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("WarehouseOutTicket", "TicketCode", "PS"+ codeMid, 3, null, true));
            }
            // Example: with maxPsNum 7 the code is "PS", the eight-digit date, then "007"; numbers
            // above 999 keep all their digits because PadLeft never truncates.
            string returnCode = "PS"+ codeMid+ maxPsNum.ToString().PadLeft(3, '0');
            // Incrementing in memory gives each call on this instance a new number without
            // querying again.
            maxPsNum++;
            return returnCode;
        }
        public string GetCodeByWarehouseInTicket()
        {
            if (maxCgNum == 0)
            {
                maxCgNum = MySqlDAL.DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("WarehouseInTicket", "TicketCode", "CG" + codeMid, 3, null, true));
            }
            string returnCode = "CG" +  codeMid + maxCgNum.ToString().PadLeft(3, '0');
            maxCgNum++;
            return returnCode;
        }
        private GoodsBathHandModel GetBathHandModel(DataRow dr)
        {
            GoodsBathHandModel model = new GoodsBathHandModel()
            {
                ResponsiblePersonName = MySqlDAL.DataHelper.ToStringNew(dr["ResponsiblePersonName"]),
                ResponsiblePersonNo = MySqlDAL.DataHelper.ToStringNew(dr["ResponsiblePersonNo"]),
                SupplierName = MySqlDAL.DataHelper.ToStringNew(dr["SupplierName"]),
                SupplierNo = MySqlDAL.DataHelper.ToStringNew(dr["SupplierNo"])
            };
            return model;
        }

        public Dictionary<string, GoodsBathHandModel> GetDicGoodsInfo()
        {
            Dictionary<string, GoodsBathHandModel> dic = new Dictionary<string, GoodsBathHandModel>();
            DataTable dt = DAL.Get_Goods_SupplierAll("");
            foreach (DataRow dr in dt.Rows)
            {
                // Dictionary.Add throws if the DAL returns the same GoodsCode twice.
                dic.Add( MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]), GetBathHandModel(dr));
            }
            return dic;
        }

        /// <summary>
        /// 分批查询，防止码太多导致SQL太长
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, GoodsBathHandModel> GetDicGoodsInfo(List<string> GoodsCode)
        {
            Dictionary<string, GoodsBathHandModel> dic = new Dictionary<string, GoodsBathHandModel>();
            int batchSize = 200;

            // Example: 450 codes are queried in batches of 200, 200 and 50.
            for (int i = 0; i < GoodsCode.Count; i += batchSize)
            {
                var batch = GoodsCode.GetRange(i, Math.Min(batchSize, GoodsCode.Count - i));
                // Each code is escaped and wrapped in single quotes, giving text such as
                // 'A1','B''2'.
                var batchINString = string.Join(",", batch.Select(code => $"'{EscapeSqlValue(code)}'"));
                DataTable dt = DAL.Get_Goods_SupplierAll(batchINString);
                foreach (DataRow dr in dt.Rows)
                {
                    // A GoodsCode that comes back in more than one batch makes Add throw.
                    dic.Add(MySqlDAL.DataHelper.ToStringNew(dr["GoodsCode"]), GetBathHandModel(dr));
                }
            }

            return dic;
        }

        /// <summary>
        /// 创建订单详情
        /// </summary>
        /// <param name="TicketCodes"></param>
        public  void CreateOrderDetail(List<string> TicketCodes)
        {
            int batchSize = 200;
            for (int i = 0; i < TicketCodes.Count; i += batchSize)
            {
                var batch = TicketCodes.GetRange(i, Math.Min(batchSize, TicketCodes.Count - i));
                var batchINString = string.Join(",", batch.Select(code => $"'{EscapeSqlValue(code)}'"));
                DataTable dt = DAL.Get_NeedHandleTicketDetail(batchINString);
                // The first batch's copy seeds the cache and later batches are merged into it;
                // calling the method again adds to the existing cache.
                if (dtOrderDetail == null)
                {
                    dtOrderDetail = dt.Copy();
                }
                else
                {
                    //合并两个结构相同的DataTable
                    dtOrderDetail.Merge(dt.Copy());
                }
            }
        }

        private static string EscapeSqlValue(string value)
        {
            if (value == null)
            {
                // Null passes through, and inside the interpolated quotes it becomes ''.
                return value;
            }
            // Example: O'Brien\x becomes O''Brien\\x.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public DataTable GetOrderDetailByTicketCode(string TicketCode)
        {
            try
            {
                // Once any rows are cached, a ticket absent from the cache returns an empty table
                // instead of falling back to the database.
                if (dtOrderDetail != null && dtOrderDetail.Rows.Count > 0)
                {
                    DataRow[] selectRow = dtOrderDetail.Select("TicketCode='" + TicketCode + "'");
                    if (selectRow == null || selectRow.Length == 0)
                    {
                        return new DataTable();
                    }
                    else
                    {
                        // CopyToDataTable builds a new table, so callers can change the result
                        // without touching the cache.
                        return selectRow.CopyToDataTable();
                    }
                }
                else
                {
                    return DAL.Get_orderTicketDetail(TicketCode, this.CustomerCode);
                }
            }
            catch(Exception)
            {
                // Any exception, from the filter expression or the database, yields an empty
                // table, so failures look the same as no rows.
                return new DataTable();
            } 
        }
    }
}
