/*
 * Copies goods with their specs, categories, area prices and pictures, and copies suppliers, from
 * one company into one or more target companies; it also lists stock-taking tickets, returns their
 * detail lines and records counted quantities. Each public method checks the interface account
 * first and always answers with a ReturnModel serialized to JSON, setting isok to "ok" or "fail".
 * The goods copy builds the target's lookup data level by level (spec dictionary, first-level
 * categories, second-level categories, then goods). Each level's inserts run as one batch and the
 * target table is re-read before the next level, so later rows can find the IDs just created. The
 * stock-taking methods scope every query and update to the _CustomerCode field rather than to a
 * caller-supplied company.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlDAL;
using ThoughtWorks.QRCode.Codec;


namespace BLL
{
    /// <summary>
    /// 处理与数据库交互
    /// </summary>
    public partial class MysqlBLL
    {
 #region//公司之间共享
        /// <summary>
        /// Shares goods from OldCustomerCode into each '|'-separated company in
        /// NewCustomerCodeList. Companies without area rows are skipped and noted in msg. Counts of
        /// created rows go into result, for example "新建货物:3条；".
        /// </summary>
        public string Post_GoodsCopayToOtherCompany(string username, string password, string OldCustomerCode, string NewCustomerCodeList, string GoodsCodeList, string OpUser)
        {
            ReturnModel P_ReturnModel = new ReturnModel();
            try
            {
                // A wrong interface account jumps straight to the shared return at label A with
                // isok "fail", so no data is read.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    P_ReturnModel.msg = "接口账号密码有错";
                    P_ReturnModel.isok = "fail";
                    goto A;
                }
                // Splitting "C01|C02" gives two targets. A trailing '|' would add an empty code,
                // which is queried like any other.
                string[] NewCustomerCodeArry = NewCustomerCodeList.Split('|');
                StringBuilder sb = new StringBuilder();
                // Collects per-kind creation counts across all target companies; each entry
                // becomes one "kind:count条；" fragment of result.
                Dictionary<string, string> key = new Dictionary<string, string>();
                // The source goods and picture rows are read once and reused for every target
                // company.
                DataTable dtGoods = DAL.GetNeedCopyGoodsInfo(OldCustomerCode, GoodsCodeList);
                DataTable dtPic = DAL.GetNeedCopyGoodsPictureInfo(OldCustomerCode, GoodsCodeList);
                foreach (string NewCustomerCode in NewCustomerCodeArry)
                {
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = NewCustomerCode;
                    string[] areafiled = { "Area"};
                    // Area rows are needed later because every newly created good gets one price
                    // row per area of the target company.
                    DataTable dtarea = CDAL.CommonSingleTableList("AreaInf", ht, areafiled);
                    if (dtarea == null || dtarea.Rows.Count == 0)
                    {
                        sb.Append("公司代码【" + NewCustomerCode + "】不存在区域信息，共享货物信息失败\r\n");
                        continue;
                    }

                    //先处理规格的数据
                    Hashtable htSpec = new Hashtable();
                    htSpec["CustomerCode"] = NewCustomerCode;
                    htSpec["DictCode"] = "sp";
                    string[] menufiled = { "DictID", "DictContent" };
                    // Loads the target's spec dictionary entries (DictCode "sp") so source spec
                    // texts can be matched by DictContent.
                    DataTable dtSpec = CDAL.CommonSingleTableList("SysDict", htSpec, menufiled);

                    List<string> InsertSqlList = new List<string>();
                    // Reduces the source goods to their distinct spec texts, so each missing spec
                    // is inserted once even if many goods share it.
                    var result = (from x in dtGoods.AsEnumerable()
                                  group x by new
                                  {
                                      x1 = x.Field<string>("DictContent")
                                  } into g
                                  select new
                                  {
                                      DictContent = g.Key.x1,
                                  }).ToList();
                    var specdatarr = dtSpec.AsEnumerable();
                    foreach (var i in result)
                    {
                        // Matching is by exact text, so a spec that differs only in spacing or
                        // case is treated as new.
                        if (specdatarr.Where(x => x.Field<string>("DictContent") == i.DictContent).Count() == 0)
                        {
                            Hashtable htt = new Hashtable();
                            htt["CustomerCode"] = NewCustomerCode;
                            htt["DictCode"] = "sp";
                            htt["DictContent"] = i.DictContent;
                            htt["Note"] = "共享货物新建";
                            htt["AddModifyTime"] = DateTime.Now;
                            htt["AddUserName"] = OpUser;
                            InsertSqlList.Add(CDAL.CommonInsert_ReturnSql("SysDict", htt));
                        }
                    }
                    if (InsertSqlList.Count() > 0)
                    {
                        // Runs this level's inserts as one batch and re-reads the dictionary, so
                        // the goods step below can pick up the DictID of specs created here.
                        CDAL.CommonTranBathSql(InsertSqlList);
                        dtSpec = CDAL.CommonSingleTableList("SysDict", htSpec, menufiled);
                        // Assigned rather than added, so with several targets this entry shows the
                        // count from the latest company that needed new specs.
                        key["新建规格"] = InsertSqlList.Count().ToString();
                    }


                    Hashtable htParentGoodsCategory = new Hashtable();
                    htParentGoodsCategory["CustomerCode"] = NewCustomerCode;
                    string[] pgcfiled = { "ParentCagegoryID", "ParentCagegoryName" };
                    DataTable dtParentGoodsCategory = CDAL.CommonSingleTableList("ParentGoodsCategory", htParentGoodsCategory, pgcfiled);
                    List<string> InsertSqlList1 = new List<string>();
                    var result1 = (from x in dtGoods.AsEnumerable()
                                   group x by new
                                   {
                                       x1 = x.Field<string>("ParentCagegoryName")
                                   } into g
                                   select new
                                   {
                                       ParentCagegoryName = g.Key.x1,
                                   }).ToList();
                    var ParentGoodsCategoryarr = dtParentGoodsCategory.AsEnumerable();
                    // New first-level category IDs count up from this number, one per insert. For
                    // example, 7 gives "YJ" + 7.ToString("00000") = "YJ00007", and the next one
                    // becomes YJ00008.
                    int pmaxcode = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("ParentGoodsCategory", "ParentCagegoryID", "YJ", 5, null, true));
                    foreach (var i in result1)
                    {
                        // Only parent category names missing in the target are created; existing
                        // ones keep their IDs.
                        if (ParentGoodsCategoryarr.Where(x => x.Field<string>("ParentCagegoryName") == i.ParentCagegoryName).Count() == 0)
                        {
                            Hashtable htt1 = new Hashtable();
                            htt1["CustomerCode"] = NewCustomerCode;
                            htt1["ParentCagegoryID"] = "YJ" + pmaxcode.ToString("00000");
                            htt1["ParentCagegoryName"] = i.ParentCagegoryName;
                            htt1["IsEnable"] = "是";
                            htt1["AddModifyTime"] = DateTime.Now;
                            htt1["AddUserName"] = OpUser;
                            htt1["Note"] = "共享货物新建";
                            InsertSqlList1.Add(CDAL.CommonInsert_ReturnSql("ParentGoodsCategory", htt1));
                            pmaxcode++;
                        }
                    }
                    if (InsertSqlList1.Count() > 0)
                    {
                        CDAL.CommonTranBathSql(InsertSqlList1);
                        // Re-read after the batch so the second-level step can resolve parent IDs,
                        // including the ones just created.
                        dtParentGoodsCategory = CDAL.CommonSingleTableList("ParentGoodsCategory", htParentGoodsCategory, pgcfiled);
                        key["新建一级类"] = InsertSqlList1.Count().ToString();
                    }

                    Hashtable htGoodsCategory = new Hashtable();
                    htGoodsCategory["CustomerCode"] = NewCustomerCode;
                    string[] gcfiled = { "CagegoryID", "CategoryName", "ParentCagegoryID", "ParentCagegoryName" };
                    DataTable dtGoodsCategory = CDAL.CommonSingleTableList("GoodsCategory", htGoodsCategory, gcfiled);
                    List<string> InsertSqlList2 = new List<string>();
                    // Second-level categories are distinct by the pair (CategoryName,
                    // ParentCagegoryName), so the same name under two parents yields two
                    // categories.
                    var result2 = (from x in dtGoods.AsEnumerable()
                                   group x by new
                                   {
                                       x1 = x.Field<string>("CategoryName"),
                                       x2 = x.Field<string>("ParentCagegoryName")
                                   } into g
                                   select new
                                   {
                                       CategoryName = g.Key.x1,
                                       ParentCagegoryName = g.Key.x2,
                                   }).ToList();
                    var GoodsCategoryarr = dtGoodsCategory.AsEnumerable();
                    // Same numbering scheme as the parent categories, with the "EJ" prefix; 12
                    // produces "EJ00012".
                    int ecmaxcode = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("GoodsCategory", "CagegoryID", "EJ", 5, null, true));
                    foreach (var i in result2)
                    {
                        if (GoodsCategoryarr.Where(x => x.Field<string>("CategoryName") == i.CategoryName && x.Field<string>("ParentCagegoryName") == i.ParentCagegoryName).Count() == 0)
                        {
                            // Looks up the target's parent category by name in the refreshed
                            // table, so the new category points at the target's own parent ID, not
                            // the source's.
                            var parentgoodsmodel = dtParentGoodsCategory.AsEnumerable().Where(x => x.Field<string>("ParentCagegoryName") == i.ParentCagegoryName).Select(x =>
                            new
                            {
                                ParentCagegoryID = x.Field<string>("ParentCagegoryID"),
                                ParentCagegoryName = x.Field<string>("ParentCagegoryName"),
                            }).FirstOrDefault();
                            Hashtable htt2 = new Hashtable();
                            htt2["CustomerCode"] = NewCustomerCode;
                            htt2["CagegoryID"] = "EJ" + ecmaxcode.ToString("00000");
                            htt2["CategoryName"] = i.CategoryName;
                            htt2["ParentCagegoryID"] = parentgoodsmodel.ParentCagegoryID;
                            htt2["ParentCagegoryName"] = parentgoodsmodel.ParentCagegoryName;
                            htt2["IsEnable"] = "是";
                            htt2["AddModifyTime"] = DateTime.Now;
                            htt2["AddUserName"] = OpUser;
                            htt2["Note"] = "共享货物新建";
                            InsertSqlList2.Add(CDAL.CommonInsert_ReturnSql("GoodsCategory", htt2));
                            ecmaxcode++;
                        }
                    }
                    if (InsertSqlList2.Count() > 0)
                    {
                        CDAL.CommonTranBathSql(InsertSqlList2);
                        // Refreshed so each copied good can take its CagegoryID from the target's
                        // own categories.
                        dtGoodsCategory = CDAL.CommonSingleTableList("GoodsCategory", htGoodsCategory, gcfiled);
                        key["新建二级类"] = InsertSqlList2.Count().ToString();
                    }

                    Hashtable htGoods = new Hashtable();
                    htGoods["CustomerCode"] = NewCustomerCode;
                    string[] goodsfiled = { "GoodsCode", "GoodsName" };
                    // Target goods are read once per company before any goods are inserted; the
                    // name check below compares against this snapshot.
                    DataTable dtGoodss = CDAL.CommonSingleTableList("Goods", htGoods, goodsfiled);

                    List<string> InsertSqlList3 = new List<string>();
                    // Goods codes are the company code followed by a six-digit counter. For
                    // company "C01" and counter 42 the code is "C01000042".
                    int maxcode = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("Goods", "GoodsCode", NewCustomerCode, 6, null, true));
                    foreach (DataRow dr in dtGoods.Rows)
                    {
                        // A source good is copied only when the target has no good with the same
                        // GoodsName; an empty or missing target goods table means every source
                        // good is copied.
                        if (dtGoodss == null || dtGoodss.Rows.Count == 0 || dtGoodss.AsEnumerable().Where(x => x.Field<string>("GoodsName") == dr["GoodsName"].ToString()).Count() == 0)
                        {
                            // Category and spec are resolved by their text in the target's
                            // refreshed tables, because the source IDs belong to the source
                            // company.
                            var GoodsCategoryModel = dtGoodsCategory.AsEnumerable().Where(x => x.Field<string>("CategoryName") == dr["CategoryName"].ToString() && x.Field<string>("ParentCagegoryName") == dr["ParentCagegoryName"].ToString()).FirstOrDefault();
                            var SpecModel= dtSpec.AsEnumerable().Where(x => x.Field<string>("DictContent") == dr["DictContent"].ToString()).Select(x =>
                             new
                             {
                                DictCode = x.Field<int>("DictID"),
                             }).FirstOrDefault();


                            // The counter moves only when a good is actually created, so skipped
                            // duplicates leave no gaps in the codes.
                            string goodscode = NewCustomerCode + maxcode.ToString("000000");
                            maxcode++;
                            Hashtable htt3 = new Hashtable();
                            htt3["CustomerCode"] = NewCustomerCode;
                            htt3["GoodsCode"] = goodscode;
                            htt3["GoodsName"] = dr["GoodsName"];
                            htt3["CagegoryID"] = GoodsCategoryModel.Field<string>("CagegoryID");
                            htt3["CategoryName"] = GoodsCategoryModel.Field<string>("CategoryName");
                            htt3["ParentCagegoryID"] = GoodsCategoryModel.Field<string>("ParentCagegoryID");
                            htt3["ParentCagegoryName"] = GoodsCategoryModel.Field<string>("ParentCagegoryName");
                            // Stores the target's DictID for the spec, while DictContent keeps the
                            // source text.
                            htt3["DictCode"] = SpecModel.DictCode;
                            htt3["DictContent"] = dr["DictContent"];
                            htt3["MeasureUnit"] = dr["MeasureUnit"];
                            htt3["SaleNewPrice"] = dr["SaleNewPrice"];
                            htt3["KeyWord"] = dr["KeyWord"];
                            htt3["Rank"] = dr["Rank"];
                            htt3["ProportionValue"] = dr["ProportionValue"];
                            htt3["IsEnable"] = dr["IsEnable"];
                            htt3["Note"] = dr["Note"];
                            htt3["Remark"] = dr["Remark"];
                            htt3["AddModifyTime"] = DateTime.Now;
                            htt3["AddUserName"] = OpUser;
                            InsertSqlList3.Add(CDAL.CommonInsert_ReturnSql("Goods", htt3));

                            // Counters are kept as strings in the dictionary, so each increment
                            // parses the stored value, adds one and formats it again.
                            if (key.ContainsKey("新建货物"))
                                key["新建货物"] = (DataHelper.ToInt(key["新建货物"]) + 1).ToString();
                            else
                                key["新建货物"] = "1";

                            // One GoodsChangePriceInf row per target area. Base and unit price
                            // both start at the source SaleNewPrice, with a change value of 0.
                            foreach (DataRow dr1 in dtarea.Rows)
                            {
                                Hashtable htup = new Hashtable();
                                htup["CustomerCode"] = NewCustomerCode;
                                htup["GoodsCode"] = goodscode;
                                htup["GoodsName"] = dr["GoodsName"];
                                htup["CagegoryID"] = GoodsCategoryModel.Field<string>("CagegoryID");
                                htup["CategoryName"] = GoodsCategoryModel.Field<string>("CategoryName");
                                htup["Area"] = dr1["Area"];
                                htup["BasePrice"] = dr["SaleNewPrice"];
                                htup["UnitPrice"] = dr["SaleNewPrice"];
                                htup["ChangeType"] = "修改基础价";
                                htup["FixedOrPercent"] = "修改基础价";
                                htup["Numerical"] = 0;
                                htup["AddModifyTime"] = DateTime.Now;
                                htup["AddUserName"] = OpUser;
                                InsertSqlList3.Add(CDAL.CommonInsert_ReturnSql("GoodsChangePriceInf", htup));

                                if (key.ContainsKey("新建区域货物"))
                                    key["新建区域货物"] = (DataHelper.ToInt(key["新建区域货物"]) + 1).ToString();
                                else
                                    key["新建区域货物"] = "1";
                            }
                            //-------插入图片表
                            if (dtPic != null && dtPic.Rows.Count > 0)
                            {
                                // Pictures are matched on the source GoodsCode, then written under
                                // the newly generated code, so each copy gets the pictures of its
                                // own source good.
                                List<DataRow> pricearr = dtPic.AsEnumerable().Where(x => x.Field<string>("GoodsCode") == dr["GoodsCode"].ToString()).ToList();
                                foreach (DataRow pic in pricearr)
                                {
                                    Hashtable htpic = new Hashtable();
                                    htpic["CustomerCode"] = NewCustomerCode;
                                    htpic["GoodsCode"] = goodscode;
                                    htpic["GoodsName"] = pic["GoodsName"];
                                    htpic["PictureUrl"] = pic["PictureUrl"];
                                    htpic["PictureNum"] = pic["PictureNum"];
                                    htpic["IsEnable"] = pic["IsEnable"];
                                    htpic["AddUseName"] = OpUser;
                                    htpic["AddTime"] = DateTime.Now;
                                    InsertSqlList3.Add(CDAL.CommonInsert_ReturnSql("GoodsPictureInf", htpic));

                                    if (key.ContainsKey("新建货物图片"))
                                        key["新建货物图片"] = (DataHelper.ToInt(key["新建货物图片"]) + 1).ToString();
                                    else
                                        key["新建货物图片"] = "1";
                                }
                            }
                      

                        }
                    }
                    // Goods, area prices and pictures for one company go out in a single batch,
                    // after the category batches for that company have already run.
                    if (InsertSqlList3.Count() > 0)
                    {
                        CDAL.CommonTranBathSql(InsertSqlList3);
                    }
                }
                // Builds result from the accumulated counts; with nothing created, result stays
                // unset and msg holds only the skipped-company notes.
                foreach (var item in key)
                {
                    P_ReturnModel.result += item.Key + ":" + item.Value.ToString() + "条；";
                }
                P_ReturnModel.msg = sb.ToString();
                P_ReturnModel.isok = "ok";
            // Label A is the early exit for a bad interface account, and the normal success path
            // also returns through it.
            A: return Tools.ModelToJson(P_ReturnModel);
            }
            catch (Exception ex)
            {
                P_ReturnModel.msg = ex.Message;
                // The serializer's length-exceeded message is swapped for a user-facing message;
                // any other exception text is returned as it is.
                if (P_ReturnModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    P_ReturnModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                P_ReturnModel.isok = "fail";
                return Tools.ModelToJson(P_ReturnModel);
            }


        }
        /// <summary>
        /// 供应商共享
        /// </summary>
        /// <param name="OldCustomerCode">老公司(被共享)</param>
        /// <param name="NewCustomerCodeList">新公司(要共享的公司，用|隔开)</param>
        /// <param name="SupplierList">供应商类型</param>
        /// <param name="OpUser">操作人</param>
        /// <returns></returns>
        public string Post_SupplierCopayToOtherCompany(string username, string password, string OldCustomerCode, string NewCustomerCodeList, string SupplierList, string OpUser)
        {
            // Collects source suppliers once, then for each target company creates those whose
            // SupplierName the target does not have yet.
            ReturnModel P_ReturnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    P_ReturnModel.msg = "接口账号密码有错";
                    P_ReturnModel.isok = "fail";
                    goto A;
                }

                // Targets are split on '|' in the same way as for goods sharing.
                string[] NewCustomerCodeArry = NewCustomerCodeList.Split('|');
                StringBuilder sb = new StringBuilder();
                Dictionary<string, string> key = new Dictionary<string, string>();
                DataTable dtSupplier = DAL.GetNeedCopySupplierInfo(OldCustomerCode, SupplierList);
                // A single list is shared by all target companies, so one batch inserts everything
                // and the reported count is the total across companies.
                List<string> InsertSqlList = new List<string>();
                foreach (string NewCustomerCode in NewCustomerCodeArry)
                {
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = NewCustomerCode;
                    string[] menufiled = { "SupplierNo", "SupplierName" };
                    DataTable dtNewSupplier = CDAL.CommonSingleTableList("SupplierInfo", ht, menufiled);
                    var result = dtNewSupplier.AsEnumerable();
                    // Supplier numbers are the company code, "GYS" and a four-digit counter. For
                    // "C01" and 3 that is "C01GYS0003". Unlike the goods case, the hashtable
                    // filter is passed to the max-code lookup here.
                    int smaxcode = DataHelper.ToInt(CDAL.CommonGetSystemMaxCode("SupplierInfo", "SupplierNo", NewCustomerCode+"GYS", 4, ht, true));
                    foreach (DataRow dr in dtSupplier.Rows)
                    {
                        // Duplicates are detected by exact SupplierName against the target's rows
                        // read before this company's inserts.
                        if (result.Where(x => x.Field<string>("SupplierName") == dr["SupplierName"].ToString()).Count() == 0)
                        {
                            Hashtable htt = new Hashtable();
                            htt["CustomerCode"] = NewCustomerCode;
                            htt["SupplierNo"] = NewCustomerCode + "GYS" + smaxcode.ToString("0000");
                            htt["SupplierName"] = dr["SupplierName"];
                            htt["SupplierArea"] = dr["SupplierArea"];
                            htt["SupplierRank"] = dr["SupplierRank"];
                            htt["LegalPerson"] = dr["LegalPerson"];
                            htt["Identityno"] = dr["Identityno"];
                            htt["LegalTel"] = dr["LegalTel"];
                            htt["Address"] = dr["Address"];
                            htt["IsEnable"] = dr["IsEnable"];
                            htt["AddTime"] = DateTime.Now;
                            htt["AddPerson"] = OpUser;
                            htt["Note"] = "共享新建";
                            InsertSqlList.Add(CDAL.CommonInsert_ReturnSql("SupplierInfo", htt));
                            // Incremented only for created suppliers, so each new row in one
                            // company gets the next number.
                            smaxcode++;
                        }
                    }
                }
                // Runs after every company has been processed, so nothing is written until all
                // targets have been scanned.
                CDAL.CommonTranBathSql(InsertSqlList);
                P_ReturnModel.isok = "ok";
                // Reports the total number of insert statements, for example "共新建供应商信息[5]条".
                P_ReturnModel.result= "共新建供应商信息[" + InsertSqlList.Count().ToString()+"]条";
            A: return Tools.ModelToJson(P_ReturnModel);
            }
            catch (Exception ex)
            {
                // Same error mapping as the other endpoints: only the serializer length message is
                // replaced.
                P_ReturnModel.msg = ex.Message;
                if (P_ReturnModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    P_ReturnModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                P_ReturnModel.isok = "fail";
                return Tools.ModelToJson(P_ReturnModel);
            }
        }
        #endregion//公司之间共享

        #region//盘点单
        /// <summary>
        /// Lists the stock-taking tickets still waiting to be counted, with their SKU and inventory
        /// totals, for the current _CustomerCode.
        /// </summary>
        public string Get_StockTaskingList(string username, string password,string Userid)
        {
            ReturnModel P_ReturnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    P_ReturnModel.msg = "接口账号密码有错";
                    P_ReturnModel.isok = "fail";
                    // Unlike the sharing methods, this returns the failure JSON directly instead
                    // of jumping to a label.
                    return Tools.ModelToJson(P_ReturnModel);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = _CustomerCode;
                // Only tickets in the state "待盘点" (waiting for stock-taking) are listed, read from
                // the totals view.
                ht["State"] = "待盘点";
                string[] menufiled = { "TicketCode", "TotalSKU", "FirstCheckSKU", "SecondCheckSKU", "TotalInventory",
                    "TotalTrueInventory","ReduceNum" };
                DataTable dt = CDAL.CommonSingleTableList("GoodsCheckInventoryTotalView", ht, menufiled);
                // The table is handed to A_ReturnModelInfoWhenDataTable, which fills the reply
                // before it is serialized.
                A_ReturnModelInfoWhenDataTable(dt, P_ReturnModel);
                return Tools.ModelToJson(P_ReturnModel);
            }
            catch (Exception ex)
            {
                P_ReturnModel.msg = ex.Message;
                if (P_ReturnModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    P_ReturnModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                P_ReturnModel.isok = "fail";
                return Tools.ModelToJson(P_ReturnModel);
            }
        }
        /// <summary>
        /// Returns the detail lines of one ticket. Type "First" selects the first-count pass; any
        /// other value uses the second-count query.
        /// </summary>
        public string Get_StockTasking(string username, string password ,string Userid,string Type,string TicketCode)
        {
            ReturnModel P_ReturnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    P_ReturnModel.msg = "接口账号密码有错";
                    P_ReturnModel.isok = "fail";
                    return Tools.ModelToJson(P_ReturnModel);
                }
                Hashtable ht = new Hashtable();
                // The same column list is used for both passes and for the fallback queries, so
                // the client always sees the same fields.
                string[] menufiled = { "ID", "GoodsName", "DictContent","TotalInventory", "AddNum", "RedNum","FirstCheckState","SecondCheckState" };
                // The comparison is case-sensitive; "first" goes down the second-count branch.
                if (Type == "First")
                {
                    ht["CustomerCode"] = _CustomerCode;
                    // First pass: only lines whose first check is still pending ("待处理") are shown.
                    ht["FirstCheckState"] = "待处理";
                    ht["TicketCode"]= TicketCode;
                    DataTable dt = CDAL.CommonSingleTableList("GoodsCheckInventoryDetail", ht, menufiled);
                    // When no pending lines remain, or the ticket has none, the filter is dropped
                    // and all lines of the ticket are returned. The client therefore gets the full
                    // ticket rather than an empty list.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        // The hashtable is cleared so the state filter is not carried into the
                        // fallback query.
                        ht.Clear();
                        ht["CustomerCode"] = _CustomerCode;
                        ht["TicketCode"] = TicketCode;
                        dt = CDAL.CommonSingleTableList("GoodsCheckInventoryDetail", ht, menufiled);
                    }
                    A_ReturnModelInfoWhenDataTable(dt, P_ReturnModel);
                }
                else
                {
                    // The second-pass lines come from a dedicated data-layer query; an empty
                    // result falls back to all lines of the ticket as in the first branch.
                    DataTable dt = DAL.Get_StockTasking_Second(TicketCode, false);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        ht.Clear();
                        ht["CustomerCode"] = _CustomerCode;
                        ht["TicketCode"] = TicketCode;
                        dt = CDAL.CommonSingleTableList("GoodsCheckInventoryDetail", ht, menufiled);
                    }
                    A_ReturnModelInfoWhenDataTable(dt, P_ReturnModel);
                }
                return Tools.ModelToJson(P_ReturnModel);
            }
            catch (Exception ex)
            {
                P_ReturnModel.msg = ex.Message;
                if (P_ReturnModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    P_ReturnModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                P_ReturnModel.isok = "fail";
                return Tools.ModelToJson(P_ReturnModel);
            }
        }
        /// <summary>
        /// Records a counted quantity on one detail line. Type names the column to write, and the
        /// line is marked as first-check complete.
        /// </summary>
        public string Post_StockTasking(string username, string password, string ID, string Type, string Num,string Opuser)
        {
            ReturnModel P_ReturnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    P_ReturnModel.msg = "接口账号密码有错";
                    P_ReturnModel.isok = "fail";
                    return Tools.ModelToJson(P_ReturnModel);
                }
                // Type becomes a column name in the update, so only identifier-shaped values (a
                // letter or underscore, then letters, digits or underscores) are accepted.
                // "AddNum" passes, while "Add Num" or "1x" fail with "修改失败".
                if (Type == null || !Regex.IsMatch(Type, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    P_ReturnModel.isok = "fail";
                    P_ReturnModel.msg = "修改失败";
                    return Tools.ModelToJson(P_ReturnModel);
                }
                Hashtable ht = new Hashtable();
                // The quantity is stored as an absolute value, so "-5" and "5" both write 5. The
                // direction is carried by which column Type names.
                ht[Type] = Math.Abs(DataHelper.ToDecimal(Num));
                ht["CheckPerson"] = Opuser;
                ht["CheckTime"] = DateTime.Now;
                // This is set whatever Type is, so a write to any column marks the line's first
                // check as done.
                ht["FirstCheckState"] = "已完成";
                Hashtable wht = new Hashtable();
                wht["ID"] = ID;
                // The row must match both ID and the current _CustomerCode, so IDs from another
                // company update nothing and end in "修改失败".
                wht["CustomerCode"] = _CustomerCode;
                // Success depends on the affected-row count; a missing ID gives 0 and is reported
                // as a failure rather than an exception.
                if (CDAL.CommonUpdate("GoodsCheckInventoryDetail", ht, wht) > 0)
                {
                    P_ReturnModel.isok = "ok";
                }
                else
                {
                    P_ReturnModel.isok = "fail";
                    P_ReturnModel.msg = "修改失败";
                }
                return Tools.ModelToJson(P_ReturnModel);
            }
            catch (Exception ex)
            {
                // As in every endpoint here, an exception becomes a "fail" reply carrying the
                // exception message, unless it is the serializer length error.
                P_ReturnModel.msg = ex.Message;
                if (P_ReturnModel.msg == "使用 JSON JavaScriptSerializer 进行序列化或反序列化时出错。字符串的长度超过了为 maxJsonLength 属性设置的值。")
                {
                    P_ReturnModel.msg = "查询时间跨度过大，数据较多，加载失败，请重新选择时间";
                }
                P_ReturnModel.isok = "fail";
                return Tools.ModelToJson(P_ReturnModel);
            }
        }
        #endregion//盘点单
    }
}
