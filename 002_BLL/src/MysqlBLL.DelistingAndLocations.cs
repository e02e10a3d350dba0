/*
 * These are business-layer endpoints of MysqlBLL for warehouse goods: confirming packing-list
 * receipts, pre-delisting goods and then disabling them, maintaining goods-to-location links, an
 * inventory view by location, and delivery-line lookups. Every public method first calls
 * CheckInterfaceUserPassword and stops with a fail result if it returns false. After that it reads
 * through DAL or writes through the generic CDAL helpers, and always answers with a ReturnModel
 * serialized to JSON, with isok set to "ok" or "fail". The _CustomerCode field scopes inserts,
 * update conditions and several queries to the current customer. Bulk writes are built as
 * BathSqlModel lists and sent to CDAL.CommonTranBathSqlPar, either all at once or in chunks of
 * 101.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using System.Diagnostics;
using MySqlDAL;
using StackExchange.Redis;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;

namespace BLL
{
    public partial class MysqlBLL
    {
        #region 包材收货确认上传

        /// <summary>
        /// 包材收货确认上传
        /// </summary>
        public string Post_PackOutConfirmUpload(string username, string password, string UserID, string UserTrueName, string DetailJson)
        {

            // Exceptions anywhere below are caught and returned as a fail result whose msg is the
            // exception message, so the caller always gets JSON back.
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // DetailJson must describe rows that carry at least the ID and kfchtrue columns,
                // because each row is indexed by those names further down.
                DataTable dt = Tools.JsonToDataTable_NEW(DetailJson);
                // A null table or a table with no rows is rejected before any SQL is built, so an
                // empty selection never sends an empty batch.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return Tools.MD_fail_Return(ret_value, "请至少勾选一条货物", "");
                }
                List<BathSqlModel> bathlist = new List<BathSqlModel>();
                // The timestamp is taken once, so every row confirmed in this call gets the same
                // CertTime.
                DateTime certtime = DateTime.Now;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // The first Hashtable holds the columns to set and the second holds the WHERE
                    // conditions. Adding CustomerCode to the conditions means a row ID belonging
                    // to another customer matches nothing. Each statement gets its own tag, B0, B1
                    // and so on.
                    bathlist.Add(CDAL.CommonUpdate_ReturnBathSql("PackListInfo",
                        new Hashtable()
                        {
                            {"kfchtrue",dr["kfchtrue"] },
                            {"CertTime",certtime },
                            {"CertName",UserTrueName }
                        },
                        new Hashtable()
                        {
                            {"ID",dr["ID"] },
                            {"CustomerCode",_CustomerCode }
                        },
                        "B" + i.ToString()));
                }
                // All rows go to CommonTranBathSqlPar in one call, and its single boolean result
                // decides between ok and the save-failure message for the whole upload.
                if (CDAL.CommonTranBathSqlPar(bathlist))
                {
                    Tools.MD_OK(ret_value, "", "");
                }
                else
                {
                    Tools.MD_fail(ret_value, "保存数据失败", "");
                }
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }

        #endregion 

        #region 批量生成下架货物
        public string AutoHandUnsoldGoodsOver30Days(string username, string password, string UserID, string TrueName)
        {
            ReturnModel ret_value = new ReturnModel();
            // remarkRet is set in both the try and catch paths so the finally block can record the
            // outcome. If the method returns early on bad credentials, it is still empty at that
            // point.
            string remarkRet = "";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // Each returned row becomes one GoodsBanRecord insert. The row must supply
                // GoodsID, GoodsName, ParentCagegoryName and CategoryName.
                DataTable dt = DAL.GetUnsoldGoodsOver30Days();
                List<BathSqlModel> bathlist = new List<BathSqlModel>();

                // One Hashtable is cleared and refilled for every row before being turned into a
                // batch statement.
                Hashtable htIns = new Hashtable();
                int failNum = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    htIns.Clear();
                    htIns["CustomerCode"] = _CustomerCode;
                    htIns["GoodsID"] = dr["GoodsID"];
                    htIns["GoodsName"] = dr["GoodsName"];
                    htIns["ParentCagegoryName"] = dr["ParentCagegoryName"];
                    htIns["CategoryName"] = dr["CategoryName"];
                    htIns["BanDate"] = DateTime.Now;
                    htIns["OpUser"] = TrueName;
                    // Records are inserted with the pre-delisting ban type. GetGoodsBanRecordToDay
                    // later filters on this same literal.
                    htIns["BanType"] = "预下架";
                    bathlist.Add(CDAL.CommonInsert_ReturnBathSql("GoodsBanRecord", htIns, ""));

                    // The batch is flushed once it holds more than 100 statements, so chunks are
                    // 101 long. For 250 rows, flushes happen after rows 101 and 202, and the last
                    // 48 are sent after the loop.
                    if (bathlist.Count > 100)
                    {
                        if (!CDAL.CommonTranBathSqlPar(bathlist))
                        {
                            // A failed flush counts its whole chunk as failed. If the second of
                            // those chunks fails, failNum becomes 101 even if only one statement
                            // was at fault.
                            failNum += bathlist.Count;
                        }
                        bathlist.Clear();
                    }
                }

                if (bathlist.Count > 0)
                {
                    if (!CDAL.CommonTranBathSqlPar(bathlist))
                    {
                        failNum += bathlist.Count;
                    }
                }
                // The summary message reports the total row count and the failed count. isok stays
                // "ok" even when some chunks failed, so callers must read msg to see partial
                // failure.
                remarkRet = string.Format("共计[{0}]条,失败[{1}]条", dt.Rows.Count, failNum);
                ret_value.msg = remarkRet;
                ret_value.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch(Exception er)
            {
                remarkRet = er.Message;
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                Tools.WriteLog(er.ToString(), "批量生成下架货物");
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            finally
            {
                // The finally block runs on every exit, including the early return for bad
                // credentials and the catch path. It always writes one CompanyAutoHandleRecord
                // with State "ok", using remarkRet plus the user ID and name as content.
                Hashtable htDaily = new Hashtable();
                htDaily["CustomerCode"] = _CustomerCode;
                htDaily["Type"] = "产品预下架";
                htDaily["State"] = "ok";
                htDaily["LogContetnt"] = remarkRet + "【[" + UserID + TrueName + "]】";
                // AddDate holds the day as a yyyy-MM-dd string and AddTime holds the full
                // timestamp.
                htDaily["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                htDaily["AddTime"] = DateTime.Now;
                CDAL.CommonInsert("CompanyAutoHandleRecord", htDaily);
            }
        }
        #endregion

        #region 删除下架产品

        public string GetGoodsBanRecordToDay(string username, string password,string Json)
        {

            ReturnModel ret_value = new ReturnModel();
            string remarkRet = "";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // BanType is overwritten after deserializing, so whatever the caller sent, only
                // pre-delisting records are queried.
                BanRecordQuery query = Tools.JsonToModel2Single<BanRecordQuery>(Json);
                query.BanType = "预下架";
                DataTable dt = DAL.GetGoodsBanRecordToDay(query);

                // Stock rows are loaded once and then scanned linearly for each ban record, so
                // cost grows with records times stock rows.
                DataTable dtInventory = DAL.GetGoodsInventoryMoreThanZero();
                // StockInfo is added to the result table so each ban record can carry a note about
                // remaining stock.
                dt.Columns.Add("StockInfo", typeof(string));
                foreach (DataRow dr in dt.Rows)
                {
                   
                    // Stock is matched by GoodsName, not GoodsID, and only the first matching
                    // stock row is used.
                    var myLo = (from x in dtInventory.AsEnumerable()
                                where x.Field<string>("GoodsName") == dr["GoodsName"].ToString()
                                select new
                                {
                                    TotalInventory = x.Field<decimal>("TotalInventory"),
                                    SjInventory = x.Field<decimal>("SjInventory"),
                                    SpInventory = x.Field<decimal>("SpInventory")
                                }).FirstOrDefault();
                    if(myLo!=null)
                    {
                        string myStr = "";
                        // The first positive quantity wins, checked in the order TotalInventory,
                        // SjInventory, SpInventory. With 0 total and 12.50 available, the text
                        // uses SjInventory formatted as 12.5. If all three are zero, the prefix
                        // stays empty but the handle-stock suffix is still appended.
                        if (myLo.TotalInventory > 0)
                        {
                            myStr = "库存为：" + myLo.TotalInventory.ToString("0.##");
                        }
                        else if (myLo.SjInventory > 0)
                        {
                            myStr = "可用库存为：" + myLo.SjInventory.ToString("0.##");
                        }
                        else if (myLo.SpInventory > 0)
                        {
                            myStr = "现有库存为：" + myLo.SpInventory.ToString("0.##");
                        }
                        dr["StockInfo"] = myStr + "；请先处理库存";
                    }
                    else
                    {
                        // Goods with no matching stock row get an empty note.
                        dr["StockInfo"] = "";
                    }
                }
                // A_ReturnModelInfoWhenDataTable fills ret_value from the enriched table.
                A_ReturnModelInfoWhenDataTable(dt, ret_value);

                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                remarkRet = er.Message;
                ret_value.msg = er.Message;
                ret_value.isok = "fail";

                return Tools.ModelToJson<ReturnModel>(ret_value);
            }


        }
        public string PostBanRecordByRecordToDay(string username, string password, string IDS,string TrueName)
        {

            ReturnModel ret_value = new ReturnModel();
            string remarkRet = "";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // IDS is a comma-separated list of goods IDs, such as "3,5,9", which gives three
                // updates. An empty string still yields one empty ID. A null IDS throws, and the
                // catch path reports the failure.
                string[] idArr = IDS.Split(',');
                List<BathSqlModel> bathlist = new List<BathSqlModel>();
                Hashtable ht = new Hashtable();
                // whHt carries the values to set and ht carries the GoodsID and customer conditions. All updates
                // share the same time and user.
                Hashtable whHt = new Hashtable();
                // The goods row is disabled rather than deleted, by setting IsEnable to the "no"
                // value together with the modifier and modification time.
                whHt["IsEnable"] = "否";
                whHt["AddModifyTime"] = DateTime.Now;
                whHt["AddUserName"] = TrueName;
                int delFailNum = 0;
                foreach (string id in idArr)
                {
                    // The same condition Hashtable is overwritten for each ID before the update
                    // statement is built.
                    ht["GoodsID"] = id;
                    ht["CustomerCode"] = _CustomerCode;
                    bathlist.Add(CDAL.CommonUpdate_ReturnBathSql("Goods", whHt, ht, ""));
                    // Chunking and failure counting work as in AutoHandUnsoldGoodsOver30Days: a
                    // flush happens at 101 statements, and a failed flush adds its whole chunk
                    // size to delFailNum.
                    if (bathlist.Count > 100)
                    {
                        if (!CDAL.CommonTranBathSqlPar(bathlist))
                        {
                            delFailNum += bathlist.Count;
                        }
                        bathlist.Clear();
                    }
                }

                if (bathlist.Count > 0)
                {
                    if (!CDAL.CommonTranBathSqlPar(bathlist))
                    {
                        delFailNum += bathlist.Count;
                    }
                }
                // The total is the number of split IDs, including empty entries, not the number of
                // rows actually changed.
                remarkRet = string.Format("共计[{0}]条,失败[{1}]条", idArr.Length, delFailNum);
                ret_value.msg = remarkRet;
                ret_value.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                remarkRet = er.Message;
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            finally
            {
                // Every call is logged with the user name, the raw IDS string and the outcome
                // text, including failed credential checks, where the outcome text is empty.
                Tools.WriteLog("[" + TrueName + "]批量下架产品[" + IDS + "][" + remarkRet + "]", "");
            }
        }
        #endregion

        #region 产品货位维护

        public string GoodsLocationGetList(string username, string password,string json)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                GoodsLocationQuery query= Tools.JsonToModel2Single<GoodsLocationQuery>(json);
                // Every goods-location row matching the filters is loaded, and paging is applied
                // later in memory.
                DataTable dt = DAL.GoodsLocationGetList(query.GoodsName, query.LocationCode, query.GoodsID, "", "", false);
                DataTable dtInventory = DAL.GetGoodsInventory(true);
                // Only inventory rows with a positive TotalInventory are kept, so goods without
                // positive stock show a TotalInventory of 0.
                var goodsInvent = (from x in dtInventory.AsEnumerable()
                                   where x.Field<decimal>("TotalInventory") > 0
                                   select new
                                   {
                                       GoodsCode = x.Field<string>("GoodsCode"),
                                       TotalInventory = x.Field<decimal>("TotalInventory")
                                   }).ToList();
                List<GoodsLocationModel> glList = new List<GoodsLocationModel>();
                foreach (DataRow dr in dt.Rows)
                {
                    int GoodsID = DataHelper.ToInt(dr["GoodsID"]);
                    string GoodsName = dr["GoodsName"].ToString();
                    string LocationCode = dr["LocationCode"].ToString();
                    string GoodsCode = dr["GoodsCode"].ToString();
                    int StoreHouseLocationID = DataHelper.ToInt(dr["StoreHouseLocationID"]);
                    // Rows are folded into one GoodsLocationModel per GoodsID. The first row for a
                    // goods creates the model, and later rows only append their location.
                    GoodsLocationModel glFile = glList.FirstOrDefault(x => x.GoodsID == GoodsID);
                    var gcm = goodsInvent.FirstOrDefault(x => x.GoodsCode == GoodsCode);
                    if (glFile == null)
                    {
                        GoodsLocationModel glm = new GoodsLocationModel();
                        glm.GoodsID = GoodsID;
                        glm.GoodsName = GoodsName;
                        // Inventory is looked up by GoodsCode and only taken from the row that
                        // creates the model. A later row with a different GoodsCode for the same
                        // GoodsID does not change it.
                        glm.TotalInventory = gcm == null ? 0 : gcm.TotalInventory;
                        glm.LocationDetails = new List<GoodsLocationDetail>();
                        glm.LocationDetails.Add(new GoodsLocationDetail { LocationCode = LocationCode, StoreHouseLocationID = StoreHouseLocationID });
                        glList.Add(glm);
                    }
                    else
                    {
                        glFile.LocationDetails.Add(new GoodsLocationDetail { LocationCode = LocationCode, StoreHouseLocationID = StoreHouseLocationID });
                    }
                }
                // Models are sorted by stock, highest first, and then paged. PageRow acts as a
                // zero-based page index: with PageRow 2 and PageSize 20, items 41 to 60 are
                // returned.
                glList = glList.OrderByDescending(x => x.TotalInventory).Skip(query.PageRow * query.PageSize).Take(query.PageSize).ToList();
                ret_value.isok = "ok";
                ret_value.result = Tools.ModelToJson<List<GoodsLocationModel>>(glList);
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }

        public string GoodsLocationAdd(string username, string password, string GoodsID, string StoreHouseLocationID,string TrueName)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // The duplicate check uses only GoodsID and StoreHouseLocationID, while the insert
                // below also stores CustomerCode.
                Hashtable htExist = new Hashtable();
                htExist["GoodsID"] = GoodsID;
                htExist["StoreHouseLocationID"] = StoreHouseLocationID;
                // An existing pair is reported as a failure and nothing is inserted.
                if (CDAL.CommonIsExist("GoodsLocation", htExist)>0)
                {
                    ret_value.msg = "已存在记录";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                ht["GoodsID"] = GoodsID;
                ht["StoreHouseLocationID"] = StoreHouseLocationID;
                ht["CreateDate"] = DateTime.Now;
                // CreateID is stored as 0, and the creator is identified only by TrueName.
                ht["CreateID"] = 0;
                ht["Creator"] = TrueName;
                // CommonInsert's return value is treated as success when it is above zero.
                if (CDAL.CommonInsert("GoodsLocation", ht)>0)
                {
                    ret_value.msg = "保存成功";
                    ret_value.isok = "ok";
                }
                else
                {
                    ret_value.msg = "保存失败";
                    ret_value.isok = "fail";
                }
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }
        public string GoodsLocationDel(string username, string password, string GoodsID, string StoreHouseLocationID, string TrueName)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                Hashtable ht = new Hashtable();
                ht["GoodsID"] = GoodsID;
                ht["StoreHouseLocationID"] = StoreHouseLocationID;
                ht["CustomerCode"] = _CustomerCode;
                // The delete condition includes the customer code, so a pair owned by another
                // customer is not removed and is reported as a delete failure.
                if (CDAL.CommonDeleteByWhere("GoodsLocation", ht) > 0)
                {
                    ret_value.msg = "删除成功";
                    ret_value.isok = "ok";
                    // The system log entry is written only when at least one row was deleted.
                    DAL.Post_SysLog_insert(_CustomerCode, "",TrueName, "GoodsID["+ GoodsID + "]StoreHouseLocationID["+ StoreHouseLocationID + "]", "货物货位", "","删除");

                }
                else
                {
                    ret_value.msg = "删除失败";
                    ret_value.isok = "fail";
                }
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }

        }

        public string StoreHouseLocationGetList(string username, string password)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                // Only the ID and LocationCode columns of the customer's storage locations are
                // returned.
                string[] selField = new string[] { "ID", "LocationCode" };

                DataTable dt = CDAL.CommonSingleTableList("StoreHouseLocation", ht, selField);
                A_ReturnModelInfoWhenDataTable(dt, ret_value);
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }

        }

        public string Get_InventoryViewStore(string username, string password,string json)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
               
                // The stopwatch times the whole lookup, and its elapsed milliseconds are returned
                // in msg on success.
                Stopwatch sw =new Stopwatch();
                sw.Start();

                StoreHouseInventoryQuery query = Tools.JsonToModel2Single<StoreHouseInventoryQuery>(json);


                List<StoreHouseInventoryResultModel> result = new List<StoreHouseInventoryResultModel>();
                // Passing 0 as the goods ID leaves that filter to the DAL, while the name,
                // location and category filters come from the query.
                DataTable dtLocation=DAL.GoodsLocationGetList(query.GoodsName, query.LocationCode, 0, query.ParentCagegoryName, query.CagegoryName, false);
                DataTable dtInventory = DAL.GetGoodsInventory(false);
                DataTable dtBKYInventory = DAL.GetGoodsInventoryBKY(true);
                // Two store IDs are read from common parameters. Quantities held in the store with
                // GQID are reported as ExpireQty, and those in the store with BSID as FrmLossQty.
                int BSID = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKey_BS));
                int GQID = DataHelper.ToInt(DAL.Get_CommonParValue(StoreTypeKey_GQ));

                if (dtLocation != null && dtLocation.Rows.Count > 0)
                {
                    // Location rows are grouped by GoodsName and GoodsCode, and each group's
                    // non-empty location codes are joined with commas. Rows with A-01, an empty
                    // code and B-02 give "A-01,B-02".
                    var groupLocation = (from x in dtLocation.AsEnumerable()
                                         group x by new
                                         {
                                             GoodsName = x.Field<string>("GoodsName"),
                                             GoodsCode = x.Field<string>("GoodsCode"),
                                         } into y
                                         select new
                                         {
                                             GoodsName = y.Key.GoodsName,
                                             GoodsCode = y.Key.GoodsCode,
                                             LocationCode = string.Join(",", y.Select(c => c.Field<string>("LocationCode")).Where(loc => !string.IsNullOrEmpty(loc)))

                                         }).ToList();
                    foreach (var q in groupLocation)
                    {
                        StoreHouseInventoryResultModel model = new StoreHouseInventoryResultModel();
                        model.GoodsName = q.GoodsName;
                        model.LocationCode = q.LocationCode;
                        // Quantities come from the first inventory row with the same GoodsCode,
                        // and each one falls back to 0 when the goods has no inventory row.
                        var myLo = (from x in dtInventory.AsEnumerable()
                                    where x.Field<string>("GoodsCode") == q.GoodsCode
                                    select new
                                    {
                                        TotalInventory = x.Field<decimal>("TotalInventory"),
                                        SjInventory = x.Field<decimal>("SjInventory"),
                                        InwspQuantity = x.Field<decimal>("InwspQuantity"),
                                        OutwspQuantity = x.Field<decimal>("OutwspQuantity")

                                    }).FirstOrDefault();
                        model.TotalQty = myLo == null ? 0 : myLo.TotalInventory;
                        model.CanUseQty = myLo == null ? 0 : myLo.SjInventory;
                        model.PendingQty = myLo == null ? 0 : myLo.InwspQuantity;
                        model.PendingRelease = myLo == null ? 0 : myLo.OutwspQuantity;

                        // BKY rows for the goods are collected per store, and then only the rows
                        // for the two configured stores are read.
                        var storeOrd = (from x in dtBKYInventory.AsEnumerable()
                                        where x.Field<string>("GoodsCode") == q.GoodsCode
                                        select new
                                        {
                                            StoreID = x.Field<int>("StoreID"),
                                            BkyTotalInvent = x.Field<decimal>("BkyTotalInvent")
                                        }).ToList();

                        var myGQLo = storeOrd.FirstOrDefault(x => x.StoreID == GQID);
                        var myBSLo = storeOrd.FirstOrDefault(x => x.StoreID == BSID);
                        model.ExpireQty = myGQLo == null ? 0 : myGQLo.BkyTotalInvent;
                        model.FrmLossQty = myBSLo == null ? 0 : myBSLo.BkyTotalInvent;
                        result.Add(model);
                    }

                }
                // If no location rows matched, result stays empty and the call still returns ok.
                // Paging is applied after sorting by total quantity, highest first, using the same
                // zero-based PageRow rule as GoodsLocationGetList.
                result = result.OrderByDescending(x => x.TotalQty).Skip(query.PageRow * query.PageSize).Take(query.PageSize).ToList();
                sw.Stop();
                ret_value.result = Tools.ModelToJson<StoreHouseInventoryResultModel>(result);
                ret_value.isok = "ok";

                ret_value.msg = sw.ElapsedMilliseconds.ToString();
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch (Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }
        #endregion

        #region 配送计划单工作台
        public string GetDeliveryLineBase(string username, string password, string json)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }
                // With no JSON, the method returns only enabled lines of the current customer,
                // limited to LineName and ID. With JSON, the filtering is left to
                // DAL.GetDeliveryLineBase.
                if (string.IsNullOrEmpty(json))
                {
                    Hashtable htWhere = new Hashtable()
                              {
                                    { "IsEnable",MySqlDAL.Tools.EnumYesNo.是.ToString()},
                                    { "CustomerCode",_CustomerCode},
                              };
                    string[] selField = new string[]
                    {
                                 "LineName",
                                 "ID"
                    };
                    DataTable dtLine = CDAL.CommonSingleTableList("DeliveryLineBase", htWhere, selField);
                    ret_value.isok = "ok";
                    ret_value.result = Tools.DataTableToJsonWithJsonNet_new(dtLine);
                }
                else
                {
                    DeliveryLineQueryModel query = Tools.JsonToModel2Single<DeliveryLineQueryModel>(json);
                    DataTable dtLine = DAL.GetDeliveryLineBase(query);
                    ret_value.isok = "ok";
                    ret_value.result = Tools.DataTableToJsonWithJsonNet_new(dtLine);
                }
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
           catch(Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }

        public string GetDeliveryLineSupplierV2(string username, string password, string UserID)
        {
            ReturnModel ret_value = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    ret_value.msg = "接口账号密码有错";
                    ret_value.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(ret_value);
                }

                // Daily purchase lines and daily delivery lines are loaded separately and mapped
                // to model lists by column name.
                DataTable dtBase = DAL.GetPurchaseLineDaily();
                List<DeliverySupplierModel> goodsList = Tools.DataTableToListModel<DeliverySupplierModel>(dtBase);

                DataTable dt = DAL.GetDeliveryLineDaily();
                List<DeliveryLineModel> goodsSupplierList = Tools.DataTableToListModel<DeliveryLineModel>(dt);


                // GenerateSupplierDistributionDirect combines the two lists into
                // SupplierGroupResult groups, and that list is serialized as the result.
                var groupResult = GenerateSupplierDistributionDirect(goodsList, goodsSupplierList);

                ret_value.result = Tools.ModelToJson<List<SupplierGroupResult>>(groupResult);
                ret_value.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
            catch(Exception er)
            {
                ret_value.msg = er.Message;
                ret_value.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(ret_value);
            }
        }

        #endregion
    }
}
