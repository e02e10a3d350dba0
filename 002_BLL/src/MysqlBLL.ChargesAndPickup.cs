/*
 * Serves interface endpoints for delivery-ticket charges, goods pick-up progress and warehouse-out
 * confirmation, each taking interface credentials and returning a ReturnModel serialized to JSON.
 * Each public endpoint first checks the interface account through CheckInterfaceUserPassword, then
 * either reads through DAL/CDAL and shapes rows, or writes and reports success by affected rows or
 * a batch result. The charge and discard endpoints claim a keyed value through
 * RedisBLL.SetValueWhenNotExist before doing any work, so the same submission is refused while the
 * key lives. Goods-address lists are enriched from GetLineGoodsInfo, which keeps a per-customer
 * cache built from the daily delivery lines. Every endpoint catches exceptions and returns their
 * message with isok set to "fail".
 */
using MySqlDAL;
using ClassQueryModel = MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace BLL
{
    /// <summary>
    /// 数据业务逻辑类（日配送配送单）
    /// </summary>
    public partial class MysqlBLL
    {
        /// <summary>
        /// 收费/无需轨迹信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Post_charge_insertNew(string username, string password, string TicketCode, string description, string ClientNO, string UserID, string yhUserName, string DetailJson)
        {
            // Created before the try so the catch block can still fill and serialize it; isok is
            // "ok" or "fail", msg carries the reason and result carries the payload JSON.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                // The credential check comes before any parsing or writing, so bad interface
                // credentials never touch the duplicate-submission key or the database.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                // DetailJson is expected to be a JSON array of charge lines; only lines with
                // TrueMoney above zero are used further down.
                List<ChargeFeeModel> ChargeFeeList = Tools.JsonToModel2<ChargeFeeModel>(DetailJson);

                // Rejects both an empty list and a list whose amounts are all zero or negative, so
                // at least one insert is always built below.
                if (ChargeFeeList.Count == 0 || ChargeFeeList.Where(x => x.TrueMoney > 0).Count() == 0)
                {
                    return Tools.MD_fail_Return(returnmodel, "请至少录入一条数据");
                }
                //验证提交次数
                StringBuilder redisKey = new StringBuilder();
                // The key combines the ticket with every line's amount in list order, zero amounts
                // included. For ticket T1 with amounts 50 and 20.5 the key is "charge_T15020.5",
                // so only a resubmission with the same amounts in the same order is caught.
                redisKey.Append("charge_" + TicketCode);
                ChargeFeeList.ForEach(con =>
                {
                    redisKey.Append(con.TrueMoney.ToString());
                });
                // A non-empty return is treated as an earlier identical submission still inside
                // its window; the 60 matches the wait given in the message below. Because the key
                // is claimed before the lookups and the write, a later failure still blocks the
                // same submission until the key lapses.
                string wcqDataInHand_RedisCount = RedisBLL.SetValueWhenNotExist(_CustomerCode, redisKey.ToString(), UserID, 60);
                if (!string.IsNullOrEmpty(wcqDataInHand_RedisCount))
                {
                    returnmodel.msg = "提交失败【存在相同金额的重复提交】,请等60秒再提交";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                //获取基础信息
                DataTable CustomerTable = CDAL.CommonSingleTableList("ClientInfo", new Hashtable() { { "ClientNo", ClientNO }, { "CustomerCode", _CustomerCode } }, new string[] { "CustomerCode", "CustomerName", "ClientName", "ClientArea", "Address" });
                // The order number comes from the warehouse-out ticket and is copied onto every
                // detail row.
                string OrderTicket = CDAL.CommonSingleTableSingleColums("WarehouseOutTicket", "OrderTicket", new Hashtable() { { "TicketCode", TicketCode } });
                //收费信息
                DataTable ReceivableTable = CDAL.CommonSingleTableList("DeliverTicketCodeTotalFee", new Hashtable() { { "ClientNo", ClientNO }, { "TicketCode", TicketCode } }, new string[] { "TotalTrueMoney", "BalanceMoney" });
                // All three lookups must succeed: the client row supplies the copied name and area
                // fields, OrderTicket must be non-empty, and a total-fee row must already exist
                // for this client and ticket so the summary update has something to add to.
                if (CustomerTable.Rows.Count == 0 || string.IsNullOrEmpty(OrderTicket) || ReceivableTable.Rows.Count == 0)
                {
                    return Tools.MD_fail_Return(returnmodel, "获取收费基础信息失败,请联系后台处理");
                }
                List<BathSqlModel> SQLS = new List<BathSqlModel>();
                // One timestamp is taken so every detail row inserted in this call shares the same
                // Recdate.
                DateTime reqdate = DateTime.Now;
                decimal TotalTrueMoney = 0;
                //收费明细逐条录入
                for (int i = 0; i < ChargeFeeList.Count; i++)
                {
                    ChargeFeeModel ModelItem = ChargeFeeList[i];
                    // Non-positive lines are skipped here as well, so they neither get a row nor
                    // count toward the total.
                    if (ModelItem.TrueMoney <= 0) continue;
                    // The tag "I" plus the loop index keeps each batch entry distinct; skipped
                    // lines leave gaps, so amounts 0, 30, 20 yield tags I1 and I2.
                    SQLS.Add(CDAL.CommonInsert_ReturnBathSql("DeliverTicketCodeDetailFee", new Hashtable() {
                        { "CustomerCode",_CustomerCode},
                        { "CustomerName",CustomerTable.Rows[0]["CustomerName"] },
                        { "ClientNo",ClientNO},
                        { "ClientName",CustomerTable.Rows[0]["ClientName"] },
                        { "ClientArea",CustomerTable.Rows[0]["ClientArea"] },
                        { "Address",CustomerTable.Rows[0]["Address"] },

                        { "TicketCode",TicketCode},
                        { "OrderTicket",OrderTicket},
                        { "TrueMoney",ModelItem.TrueMoney},
                        { "Recdate",reqdate},
                        { "FinancialpersonUserID",UserID},
                        { "Financialperson",yhUserName},
                        { "Accounttype",ModelItem.Accounttype},
                        { "IsEnable","是"},
                        { "Note",description}

                    }, "I" + i.ToString()));
                    // TotalTrueMoney adds only the inserted amounts; for 0, 30, 20 it ends at 50,
                    // which is what the summary update below adds to the ticket's total.
                    TotalTrueMoney += ModelItem.TrueMoney;
                }
                //修改汇总表

                SQLS.Add(DAL.Post_DeliverTicketCodeTotalFee_AddTrueMoney_ReturnBathSql(ClientNO, TicketCode, TotalTrueMoney));
                //整体事务执行
                bool result = CDAL.CommonTranBathSqlPar(SQLS);
                // Only the batch result decides success; the detail inserts and the summary update
                // are submitted together as one list.
                if (result)
                    Tools.MD_OK(returnmodel);
                else
                    Tools.MD_fail(returnmodel, "保存失败");

                // The log records the raw DetailJson as submitted, including any lines that were
                // skipped.
                string logmsg = "配送单收费,单号:{0}；收取：{1}";
                logmsg = string.Format(logmsg, TicketCode, DetailJson);
                // Logged under the operator's UserID with the ticket code as the reference key.
                DAL.Post_SysLog_insert("", "", UserID, logmsg, "配送单收费", TicketCode, "修改");

                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        /// <summary>
        /// 作废配送点应收详情
        /// </summary>
        /// <returns></returns>
        public string Post_charge_Discard(string username, string password, string ID, string userid)
        {
            // Voids one charge detail row by its ID, but only while its first audit result is
            // still empty.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                // Same credential gate as the other endpoints.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                //验证提交次数
                StringBuilder redisKey = new StringBuilder();
                // The key depends only on the row ID, so any repeat void request for the same row
                // within the window is refused, whoever sends it.
                redisKey.Append("cDiscard_" + ID);
                string wcqDataInHand_RedisCount = RedisBLL.SetValueWhenNotExist(_CustomerCode, redisKey.ToString(), ID, 60);
                if (!string.IsNullOrEmpty(wcqDataInHand_RedisCount))
                {
                    returnmodel.msg = "提交失败【存在相同ID的重复提交】,请等60秒再提交";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                //获取详情信息
                Hashtable ht = new Hashtable();
                ht["ID"] = ID;
                // Auditor1Result is the only field used to decide; TicketCode and CustomerCode are
                // read but not used below.
                string[] filds = { "TicketCode", "CustomerCode", "Auditor1Result" };
                DataTable table = CDAL.CommonSingleTableList("DeliverTicketCodeDetailFee", ht, filds);
                if (table != null && table.Rows.Count > 0)
                {
                    // An empty first audit result means the row has not been processed yet, so
                    // voiding is allowed; any audit value returns the [002] failure.
                    if (string.IsNullOrEmpty(DataHelper.ToStringNew(table.Rows[0]["Auditor1Result"])))
                    {
                        // Success is reported as soon as this call returns without throwing; its
                        // outcome is not inspected.
                        DAL.Post_charge_Discard(ID, userid);
                        returnmodel.isok = "ok";
                        returnmodel.result = "";

                        string logmsg = "配送单详情作废,ID:{0}；操作人：{1}";
                        logmsg = string.Format(logmsg, ID, userid);
                        DAL.Post_SysLog_insert("", "", userid, logmsg, "配送单详情作废", ID, "修改");
                    }
                    else
                    {
                        Tools.MD_fail(returnmodel, "作废失败，该条详单已处理[002]");
                    }
                }
                else
                {
                    // [001] covers both a null table and no row with that ID.
                    Tools.MD_fail(returnmodel, "作废失败[001]");
                }
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        /// <summary>
        /// 收费人查看账单详情
        /// </summary>
        public string Get_charge_SinglePerson(string username, string password, string userid, string CustomerCode, string BeginDate, string EndDate)
        {
            // Returns the charge records for one collector over a date range; filtering by userid,
            // CustomerCode and the date strings happens in the DAL query.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                DataTable dataTable = DAL.Get_charge_SinglePerson(userid, CustomerCode, BeginDate, EndDate);
                // The shared helper fills returnmodel from the table before it is serialized.
                A_ReturnModelInfoWhenDataTable(dataTable, returnmodel);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Get_GoodsAddress_SpeedOfProgress(string username, string password, string userid, string CgType)
        {
            // Returns per-pick-up-address progress rows as a list of
            // PurchaseGetGoodsAddressListModel for the given user and purchase type.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                DataTable table = DAL.Get_GoodsAddress_SpeedOfProgress(userid, CgType);

                List<PurchaseGetGoodsAddressListModel> list = new List<PurchaseGetGoodsAddressListModel>();
                PurchaseGetGoodsAddressListModel m;
                // Each column is copied as a string, so numbers reach the client in whatever text
                // form DataHelper.ToStringNew produces.
                foreach (DataRow row in table.Rows)
                {
                    m = new PurchaseGetGoodsAddressListModel();
                    m.AllQuantity = DataHelper.ToStringNew(row["AllQuantity"]);
                    m.GoodsAdress = DataHelper.ToStringNew(row["GoodsAdress"]);
                    m.AlreadyQuantity = DataHelper.ToStringNew(row["AlreadyQuantity"]);
                    m.CategoryNameCount = DataHelper.ToStringNew(row["CategoryNameCount"]);
                    list.Add(m);
                }

                returnmodel.isok = "ok";
                // The list is serialized to JSON and stored as a string inside result, so the
                // outer JSON carries the inner JSON as text.
                returnmodel.result = Tools.ModelToJson<PurchaseGetGoodsAddressListModel>(list);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Get_GoodsAddress(string username, string password, string userid, string GoodsAddress, string CgType)
        {
            // Returns the goods at one pick-up address, each row enriched with the delivery lines
            // that carry that goods name.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                DataTable table = DAL.Get_GoodsAddress(userid, GoodsAddress, CgType);
                Dictionary<string, string> LineGoodsInfoDic = GetLineGoodsInfo();
                // The added column goes on a copy, and the copy is what gets serialized.
                DataTable tb = table.Copy();
                tb.Columns.Add("LineGoodsInfo", typeof(string));
                foreach (DataRow dr in tb.Rows)
                {
                    string LineGoodsInfo;
                    // Rows whose goods name has no entry in the line dictionary keep LineGoodsInfo
                    // null.
                    if (LineGoodsInfoDic.TryGetValue(DataHelper.ToStringNew(dr["GoodsName"]), out LineGoodsInfo))
                    {
                        dr["LineGoodsInfo"] = LineGoodsInfo;
                    }
                }
                returnmodel.isok = "ok";
                returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(tb);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }

        public string Get_GoodsAddressV2(string username, string password, string userid, string GoodsAddress, string CgType, string SupperName)
        {
            // Same as Get_GoodsAddress with an extra supplier-name filter passed to the DAL query;
            // the enrichment and output are identical.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                DataTable table = DAL.Get_GoodsAddress(userid, GoodsAddress, CgType, SupperName);
                Dictionary<string, string> LineGoodsInfoDic = GetLineGoodsInfo();
                DataTable tb = table.Copy();
                tb.Columns.Add("LineGoodsInfo", typeof(string));
                foreach (DataRow dr in tb.Rows)
                {
                    string LineGoodsInfo;
                    // Matched by exact goods name text, as in Get_GoodsAddress.
                    if (LineGoodsInfoDic.TryGetValue(DataHelper.ToStringNew(dr["GoodsName"]), out LineGoodsInfo))
                    {
                        dr["LineGoodsInfo"] = LineGoodsInfo;
                    }
                }
                returnmodel.isok = "ok";
                returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(tb);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }

        /// <summary>
        /// Maps each goods name to a comma-joined list of the delivery lines carrying it, read from
        /// a per-customer cache entry when present and rebuilt from the daily delivery lines
        /// otherwise.
        /// </summary>
        public Dictionary<string, string> GetLineGoodsInfo()
        {
            string json = RedisBLL.GetValue(_CustomerCode, "LineGoodsInfo");
            Dictionary<string, string> list = new Dictionary<string, string>();
            // A missing or empty cached value triggers a rebuild from the database.
            if (string.IsNullOrEmpty(json))
            {
                DataTable dtSearch = DAL.GetDeliveryLineDaily();
                foreach (DataRow item in dtSearch.Rows)
                {
                    string s;
                    // Rows for the same goods name are appended in query order. For Apple on line
                    // L1 with psNum 12 and line L2 with psNum 3 the entry becomes "L1[12],L2[3]".
                    if (list.TryGetValue(DataHelper.ToStringNew(item["GoodsName"]), out s))
                    {
                        s += string.Format(",{0}[{1}]", DataHelper.ToStringNew(item["LineName"]), DataHelper.ToDecimal(item["psNum"], true));
                    }
                    else
                        s = string.Format("{0}[{1}]", DataHelper.ToStringNew(item["LineName"]), DataHelper.ToDecimal(item["psNum"], true));

                    // The indexer assigns both new and existing keys, so repeated goods names grow
                    // one entry instead of throwing on duplicates.
                    list[DataHelper.ToStringNew(item["GoodsName"])] = s;
                }

                // The rebuilt dictionary is cached under the customer code with a lifetime of 120,
                // so callers within that window reuse it instead of querying again.
                RedisBLL.SetValue(_CustomerCode, "LineGoodsInfo", Tools.DictionaryToJson(list), 120);
            }
            else
            {
                // On a cache hit the stored JSON is turned back into the dictionary and the
                // database is not read.
                list = Tools.JsonToDictionary(json);
            }
            return list;
        }
        public string Post_GetGoods_update(string username, string password, string ID, string TrueQuantity, string ConfirmPerson)
        {
            // Confirms a pick-up row's true quantity; the DAL returns an affected count and
            // anything above zero counts as success.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                if (DAL.Post_GetGoods_update(ID, TrueQuantity, ConfirmPerson) > 0)
                {
                    returnmodel.isok = "ok";
                    returnmodel.result = "";
                }
                else
                {
                    returnmodel.isok = "fail";
                    returnmodel.msg = "确认失败";
                }
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Get_CkConfirmArea(string username, string password, string userid)
        {
            // Summarizes today's warehouse-out details by client area for the areas this user
            // belongs to.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                string[] field = new string[] { "ClientNo", "Quantity", "TrueQuantity", "ClientArea" };
                List<MoreQueryCondition> more = new List<MoreQueryCondition>();
                more.Add(new MoreQueryCondition { ColumnName = "CustomerCode", Value = _CustomerCode });
                // Only rows with AddDate on or after midnight today are read, built from
                // DateTime.Now.Date.
                more.Add(new MoreQueryCondition { ColumnName = "AddDate", Value = DateTime.Now.Date.ToString(), ColumnWhereType = MoreQueryEnum.whereGreaterEqualTo.ToString() });

                DataTable tb = CDAL.CommonSingleTableList("WareHouseOutTicketDeatilView", more, field);
                // Builds the distinct area and client pairs used to count clients per area; an
                // area with rows for clients C1, C1 and C2 counts 2.
                var drgroup = tb.AsEnumerable().GroupBy(x => new { ClientArea = x.Field<string>("ClientArea"), ClientNo = x.Field<string>("ClientNo") }).Select(x => new { x.Key.ClientArea, x.Key.ClientNo }).ToList();

                // Area totals sum Quantity and TrueQuantity; Field<decimal> needs both to be
                // non-null, and a null throws into the catch below. Totals are formatted with two
                // decimals, so 12 becomes "12.00".
                List<PurchaseGetGoodsAddressListModel> list = tb.AsEnumerable().GroupBy(x => new { GoodsAdress = x.Field<string>("ClientArea") }).Select(
                    x => new PurchaseGetGoodsAddressListModel
                    {
                        GoodsAdress = x.Key.GoodsAdress,
                        AllQuantity = x.Sum(c => c.Field<decimal>("Quantity")).ToString("0.00"),
                        AlreadyQuantity = x.Sum(c => c.Field<decimal>("TrueQuantity")).ToString("0.00"),
                        CategoryNameCount = drgroup.Where(c => c.ClientArea == x.Key.GoodsAdress).Count().ToString()
                    }).ToList();
                //按用户所属区域筛选
                List<string> _data = Get_Area_ByUserid_List(userid);
                // The area filter runs after aggregation; since groups are keyed by area, each
                // kept area's totals are unchanged by it.
                list = list.Where(x => _data.Contains(x.GoodsAdress)).ToList();
                returnmodel.isok = "ok";
                returnmodel.result = Tools.ModelToJson<PurchaseGetGoodsAddressListModel>(list);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Get_CkConfirmGoods(string username, string password, string userid)
        {
            // Summarizes today's warehouse-out details by goods name, with a per-area breakdown,
            // for the areas this user belongs to.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                string[] field = new string[] { "ClientNo", "Quantity", "TrueQuantity", "ClientArea", "GoodsName", "ClientName" };
                List<MoreQueryCondition> more = new List<MoreQueryCondition>();
                more.Add(new MoreQueryCondition { ColumnName = "CustomerCode", Value = _CustomerCode });
                more.Add(new MoreQueryCondition { ColumnName = "AddDate", Value = DateTime.Now.Date.ToString(), ColumnWhereType = MoreQueryEnum.whereGreaterEqualTo.ToString() });

                DataTable tb = CDAL.CommonSingleTableList("WareHouseOutTicketDeatilView", more, field);
                //判断小区

                List<string> _AreaList = Get_Area_ByUserid_List(userid);
                // Here the area filter runs before grouping, so both the goods totals and their
                // area children count only the user's areas.
                List<DataRow> rows = tb.AsEnumerable().Where(x => _AreaList.Contains(x.Field<string>("ClientArea"))).ToList();

                // Per goods-and-area totals form the child rows of each goods entry.
                var drgroup = rows.GroupBy(x => new { GoodsName = x.Field<string>("GoodsName"), ClientArea = x.Field<string>("ClientArea") })
                    .Select(x => new
                    {
                        x.Key.GoodsName,
                        x.Key.ClientArea,
                        AllQuantity = x.Sum(c => c.Field<decimal>("Quantity")).ToString("0.00"),
                        AlreadyQuantity = x.Sum(c => c.Field<decimal>("TrueQuantity")).ToString("0.00")
                    }).ToList();
                // GoodsAdress carries the goods name and each child's ClientName carries the area;
                // CategoryNameCount is how many of the user's areas hold that goods.
                List<PurchaseGetGoodsAddressListModel> list = rows.GroupBy(x => new { GoodsAdress = x.Field<string>("GoodsName") }).Select(
                    x => new PurchaseGetGoodsAddressListModel
                    {
                        GoodsAdress = x.Key.GoodsAdress,
                        AllQuantity = x.Sum(c => c.Field<decimal>("Quantity")).ToString("0.00"),
                        AlreadyQuantity = x.Sum(c => c.Field<decimal>("TrueQuantity")).ToString("0.00"),
                        CategoryNameCount = drgroup.Where(c => c.GoodsName == x.Key.GoodsAdress).Count().ToString(),
                        kids = drgroup.Where(c => c.GoodsName == x.Key.GoodsAdress).Select(c => new PurchaseGetGoodsAddressListModelKid
                        {
                            AllQuantity = c.AllQuantity,
                            AlreadyQuantity = c.AlreadyQuantity,
                            ClientName = c.ClientArea
                        }).ToList()
                    }).ToList<PurchaseGetGoodsAddressListModel>();

                // Goods whose formatted totals differ come first, then those fully confirmed, each
                // group sorted by name. With AllQuantity "10.00" and AlreadyQuantity "4.00" the
                // key is 0, so that goods sorts ahead of one at "5.00" and "5.00".
                list = list.OrderBy(x => { if (x.AllQuantity != x.AlreadyQuantity) { return 0; } else { return 1; }; }).ThenBy(x => x.GoodsAdress).ToList();

                returnmodel.isok = "ok";
                returnmodel.result = Tools.ModelToJson<PurchaseGetGoodsAddressListModel>(list);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Get_NeedConfirmCkDetail(string username, string password, string userid, string ClientArea)
        {
            // Lists warehouse-out detail rows awaiting confirmation in one client area for the
            // user.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                DataTable table = DAL.Get_NeedConfirmCkDetail(userid, ClientArea);
                foreach (DataRow dr in table.Rows)
                {
                    // A zero true quantity with no confirmer is shown as the planned quantity, so
                    // the client sees a default to confirm. A row with Quantity 8, TrueQuantity 0
                    // and no ConfirmPerson shows 8; a row confirmed at zero keeps 0 because
                    // ConfirmPerson is set. A DBNull confirmer prints as an empty string, so it
                    // counts as unconfirmed.
                    if (DataHelper.ToDecimal(dr["TrueQuantity"]) == 0 && dr["ConfirmPerson"].ToString() == "")
                    {
                        dr["TrueQuantity"] = dr["Quantity"];
                    }
                }
                returnmodel.isok = "ok";
                returnmodel.result = Tools.DataTableToJsonWithJsonNet_new(table);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
        public string Post_NeedConfirmCk_Update(string username, string password, string ID, string TrueQuantity, string ConfirmPerson)
        {
            // Records the confirmed quantity, confirmer and current time on one warehouse-out
            // detail row chosen by ID.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                Hashtable ht = new Hashtable()
                {
                    {"ID",ID}
                };
                // TrueQuantity is passed through as the caller's string.
                Hashtable hd = new Hashtable() {
                    { "TrueQuantity",TrueQuantity},
                    { "ConfirmPerson",ConfirmPerson},
                    { "ConfirmTime",DateTime.Now}
                };

                // Zero affected rows, such as an unknown ID, return the "确认失败" failure.
                if (CDAL.CommonUpdate("WarehouseOutTicketDetail", hd, ht) > 0)
                {
                    returnmodel.isok = "ok";
                    returnmodel.result = "";
                }
                else
                {
                    returnmodel.isok = "fail";
                    returnmodel.msg = "确认失败";
                }

                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }

        public string Get_HkConfirmList(string username, string password, string QueryJson)
        {
            // Returns return-goods confirmation rows filtered by the query model parsed from
            // QueryJson.
            ReturnModel returnmodel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnmodel.msg = "接口账号密码有错";
                    returnmodel.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(returnmodel);
                }
                ClassQueryModel.CkCarVerifyModel model = Tools.JsonToModel2Single<ClassQueryModel.CkCarVerifyModel>(QueryJson);
                DataTable dataTable = DAL.Get_HkConfirmList(model);
                foreach (DataRow item in dataTable.Rows)
                {
                    // Any zero BackTrueQty is replaced by BackQty for display; unlike
                    // Get_NeedConfirmCkDetail there is no confirmer check, so a confirmed zero is
                    // replaced as well.
                    if (DataHelper.ToDecimal(item["BackTrueQty"]) == 0)
                    {
                        item["BackTrueQty"] = item["BackQty"];
                    }
                }
                // The adjusted table, not a copy, goes to the shared helper that fills
                // returnmodel.
                A_ReturnModelInfoWhenDataTable(dataTable, returnmodel);
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
            catch (Exception ex)
            {
                returnmodel.msg = ex.Message;
                returnmodel.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(returnmodel);
            }
        }
    }
}
