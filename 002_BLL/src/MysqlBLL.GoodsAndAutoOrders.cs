/*
 * Serves interface calls for new-goods picture uploads, goods picture management, goods edits with
 * area price recalculation, delivery queries, and a daily automatic order batch with a later
 * repair pass. Each public method first checks the interface account, does its work through the
 * CDAL and DAL table helpers scoped by the shared _CustomerCode, and returns a ReturnModel
 * serialized to JSON whose isok is "ok" or "fail". Each public method also catches exceptions and
 * returns them as a fail result. Auto_HandleOrder takes a Redis key as a lock, processes the due
 * orders and writes a CompanyAutoHandleRecord row carrying a BatchErrorModel as JSON.
 * Auto_HandleOrderCheck later reads today's failed system records back and replays the
 * purchase-order or outbound-order step each error names.
 */
using BLL.OnlinePay;
using MySqlDAL;
using MySqlDAL.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace BLL
{

    public partial class MysqlBLL
    {

        /// <summary>
        /// Replaces the picture set of one new-goods application. JsonData is a list of
        /// UploadPcitureModel. Existing GoodsNewsAdd_Pciture rows for the CKID are deleted, then
        /// every item is inserted with a 1-based Sort. The result is "ok" only when every insert
        /// reports at least one affected row.
        /// </summary>
        public string Post_NewGoodsAdd_Picture_Insert(string username, string password, string JsonData)
        {
            ReturnModel returnModel = new ReturnModel();

            try
            {
                // Rejects the call before any parsing or database work when the interface account
                // does not match. The same guard opens every public method in this class part.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                List<UploadPcitureModel> pur = Tools.JsonToModel2<UploadPcitureModel>(JsonData);
                Hashtable CKHT = new Hashtable();
                // The delete condition uses only the first item's CKID. If JsonData yields an
                // empty list, FirstOrDefault returns null, reading CKID throws, and the catch
                // returns a fail with the exception message.
                CKHT["CKID"] = pur.FirstOrDefault().CKID;
                //check 有没有 如果有就先删除
                if (CDAL.CommonIsExist("GoodsNewsAdd_Pciture", CKHT) > 0)
                {
                    // Deleting first makes the upload a full replacement rather than an append, so
                    // resending the same list does not add a second copy of the rows.
                    CDAL.CommonDeleteByWhere("GoodsNewsAdd_Pciture", CKHT);
                }


                int oksum = 0;
                foreach (var item in pur)
                {
                    Hashtable htPut = new Hashtable();
                    htPut["CKID"] = item.CKID;
                    htPut["ImagUrl"] = item.ImagUrl;
                    // Sort is the item's position in the list plus one, so the third picture gets
                    // Sort 3.
                    htPut["Sort"] = pur.IndexOf(item) + 1;
                    if (CDAL.CommonInsert("GoodsNewsAdd_Pciture", htPut) > 0)
                    {
                        oksum++;
                    }
                }
                // Example: 4 pictures with 3 inserts reporting success give failSum 1, and the
                // result is fail with a message that one picture failed.
                int failSum = pur.Count - oksum;
                if (failSum > 0)
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "其中‘" + failSum + "’张上传失败";
                }
                else
                {
                    returnModel.isok = "ok";
                }
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 获取新货申请列表
        /// </summary>
        /// <param name="username">接口账号（调用方提供）</param>
        /// <param name="password">接口密码（调用方提供）</param>
        /// <param name="CustomerCode">商家code</param>
        /// <param name="type">区分是采购人员 还是超市   值1是超市，值2采购端</param>
        /// <param name="ID">针对超市的区分   0：待审查 1：我发起的 2：已审查货物</param>
        /// <returns></returns>
        public string Get_NewGoodsApply_List(string username, string password, string CustomerCode, string Userid, string type, string ID)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // The meaning of type and ID as filters is applied inside
                // DAL.Get_GoodsNewAdd_List; this method only passes them through.
                DataTable dtMain = DAL.Get_GoodsNewAdd_List(CustomerCode, Userid, type, ID);
                List<GoodsNewsAddModel> List_GoodsNewsAddModels = Tools.DataTableToListModel<GoodsNewsAddModel>(dtMain);

                // Builds a comma-separated ID list. IDs 5 and 8 give "5,8,", which TrimEnd turns
                // into "5,8", so the pictures of all listed applications come back in a single
                // query.
                string IDList = "";
                List_GoodsNewsAddModels.ForEach(x => { IDList = IDList + x.ID + ","; });

                DataTable dt_Picture = DAL.Get_Picuter_List(IDList.TrimEnd(','));

                List<UploadPcitureModel> list_Pic = Tools.DataTableToListModel<UploadPcitureModel>(dt_Picture);
                // Gives each application the pictures whose CKID equals its ID. An application
                // without pictures gets an empty list rather than null.
                List_GoodsNewsAddModels.ForEach(x =>
                {
                    List<UploadPcitureModel> lpic = list_Pic.Where(c => c.CKID == x.ID).ToList();
                    x.picList = lpic;
                });


                returnModel.isok = "ok";
                // result is set to the list already serialized, and then the whole model is
                // serialized again. The list therefore travels as a string inside the outer JSON.
                returnModel.result = Tools.ModelToJson(List_GoodsNewsAddModels);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }

        }


        /// <summary>
        /// 超市端 获取商家的账户余额
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_AccountMoney(string username, string password, string userid)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }


                //1 获取商家的额度情况
                DataTable dt = DAL.Get_AccountMoney();
                // A_ReturnModelInfoWhenDataTable fills returnModel from the table. The same shared
                // helper serves both delivery queries further down.
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        //商品添加 图片插入
        public string Post_BaseGoodsInsertPicture(string username, string password, string userid, string GoodsCode,string GoodsName, string PicJson)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // PicJson holds the pictures to add. Only ImagUrl is taken from each item; the
                // goods code and name come from the parameters.
                List<UploadPcitureModel> pur = Tools.JsonToModel2<UploadPcitureModel>( PicJson);

                Hashtable htCon = new Hashtable();
                htCon["CustomerCode"] = _CustomerCode;
                htCon["GoodsCode"] = GoodsCode;

                // The value returned for the customer's existing pictures of this goods is used as
                // a count. New pictures are numbered after it, and the cover is decided from it.
                int IsCoverPhoto = CDAL.CommonIsExist("GoodsPictureInf", htCon);
                foreach (var item in pur)
                {
                    Hashtable htPut = new Hashtable();
                    htPut["CustomerCode"] = _CustomerCode;
                    htPut["GoodsCode"] = GoodsCode;
                    htPut["GoodsName"] = GoodsName;
                    htPut["PictureUrl"] = item.ImagUrl;
                    // Example: with 2 existing pictures and 3 uploaded, PictureNum becomes 3, 4
                    // and 5 and none becomes the cover. With none existing, the first gets
                    // PictureNum 1 and IsCoverPhoto "是", and the next get 2 and 3 with "否".
                    htPut["PictureNum"] = IsCoverPhoto + 1;
                    htPut["IsCoverPhoto"] = IsCoverPhoto == 0 ? "是" : "否";//如果之前没有数据 就是封面
                    htPut["IsEnable"] = "启用";
                    htPut["AddUseName"] = userid;
                    htPut["AddTime"] = DateTime.Now;
                    CDAL.CommonInsert("GoodsPictureInf", htPut);
                    // The increment after each insert gives consecutive numbers within the batch.
                    // It also means only the first picture of an empty set becomes the cover.
                    IsCoverPhoto = IsCoverPhoto + 1;
                }

                returnModel.isok = "ok";
                returnModel.msg = "ok";

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// Deletes one picture row by ID. After that it moves the file, renumbers the remaining
        /// pictures of the same goods, and writes an operation log.
        /// </summary>
        public string DeletePicture_Goods(string username, string password, string userid, string ID,string GoodsName)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                Hashtable htCon = new Hashtable();
                htCon["CustomerCode"] = _CustomerCode;
                htCon["ID"] = ID;


                // GoodsCode, PictureNum and PictureUrl are read before the delete because the
                // steps after it need them. If no row matches ID and _CustomerCode, Rows[0] throws
                // and the catch returns a fail.
                string[] columns = new string[] { "GoodsCode", "PictureNum", "PictureUrl" };
                DataTable dtPicture = CDAL.CommonSingleTableList("GoodsPictureInf", htCon, columns);
                string GoodsCode = DataHelper.ToStringNew(dtPicture.Rows[0]["GoodsCode"]);
                int PictureNum = DataHelper.ToInt(dtPicture.Rows[0]["PictureNum"]); ;
                // The delete itself filters by ID alone. The lookup above already throws for an ID
                // outside this customer, so the call does not reach this line in that case.
                if (CDAL.CommonDeleteByID("GoodsPictureInf", ID) > 0)
                {

                    // The file move and the renumbering run only after the row is gone. A delete
                    // that affects no rows leaves the file and the numbering as they were.
                    PathTools.MoveFile(dtPicture.Rows[0]["PictureUrl"].ToString());
                    // The deleted PictureNum is passed along so DAL.UpdatePictureSortByDelete
                    // knows which position was removed from this goods' sequence.
                    DAL.UpdatePictureSortByDelete(GoodsCode, _CustomerCode, PictureNum);
                    returnModel.isok = "ok";
                    returnModel.msg = "ok";
                    // The log names the goods by the GoodsName the caller sent, not by a value
                    // read from the deleted row.
                    DAL.Post_SysLog_insert(_CustomerCode, "", userid, "货物名称【" + GoodsName + "】", "删除图片", "", "删除");
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "删除失败";
                }

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// Makes one picture the cover in two updates. First every picture of the goods is set to
        /// "否", then the row with ID is set to "是". Code 001 in msg means the first update affected
        /// no rows, and code 002 means the second one did not.
        /// </summary>
        public string Post_SetGoodsCoverPhonto(string username, string password, string userid, string ID, string GoodsCode)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                Hashtable htCon = new Hashtable();
                htCon["CustomerCode"] = _CustomerCode;
                htCon["GoodsCode"] = GoodsCode;

                Hashtable htPut = new Hashtable();
                htPut["IsCoverPhoto"] = "否";

                if (CDAL.CommonUpdate("GoodsPictureInf", htPut, htCon) > 0)
                {

                    // Adding ID to the same condition table narrows the second update to one
                    // picture while keeping the CustomerCode and GoodsCode filters. If this update
                    // affects no rows, the goods is left with no picture marked as cover.
                    htCon["ID"] = ID;
                    Hashtable h = new Hashtable();
                    h["IsCoverPhoto"] = "是";
                    h["AddUseName"] = userid;
                    h["AddTime"] = DateTime.Now;

                    if (CDAL.CommonUpdate("GoodsPictureInf", h, htCon) > 0)
                    {
                        returnModel.isok = "ok";
                        returnModel.msg = "ok";
                    }
                    else
                    {
                        returnModel.isok = "fail";
                        returnModel.msg = "修改失败，code:002";
                    }
                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "修改失败，code:001";
                }

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 修改商品
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="Json">商品信息</param>
        /// <param name="OpUserName">操作人</param>
        /// <returns></returns>
        public string Post_UpdateBaseGoodsInfo(string username, string password, string Json, string OpUserName)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }


                // Json holds a single AllBaseGoodsModel. Its GoodsCode selects the goods row that
                // is changed.
                AllBaseGoodsModel ab = Tools.JsonToModel2Single<AllBaseGoodsModel>(Json);

                // A name clash reported by DAL.IsExistGoodsName stops the edit before any goods
                // data is read or written.
                if (DAL.IsExistGoodsName(ab.GoodsName, ab.GoodsCode))
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "当前货物名称已存在";
                    return Tools.ModelToJson(returnModel);
                }

                //如果没有供应商编码 就要重新设置
                ab.SupplierNo = string.IsNullOrEmpty(ab.SupplierNo) ? DAL.GetSupplierCode(ab.SupplierName, OpUserName) : ab.SupplierNo;


                //修改日志 记录价格栏位

                Hashtable ht_Con = new Hashtable();
                ht_Con["CustomerCode"] = _CustomerCode;
                ht_Con["GoodsCode"] = ab.GoodsCode;

                // The current row is read before the update so the old sale price and old IsEnable
                // can be compared with the new values. If GoodsCode is not found for this
                // customer, Rows[0] throws and the call fails.
                DataTable dt_Goods = CDAL.CommonSingleTableList("Goods", ht_Con, null);

                string oldSaleNewPrice = DataHelper.ToStringNew(dt_Goods.Rows[0]["SaleNewPrice"]);  //旧售价
                string oldIsable = DataHelper.ToStringNew(dt_Goods.Rows[0]["IsEnable"]);//旧上下架状态

                Hashtable htPut = new Hashtable();
                htPut["GoodsName"] = ab.GoodsName;
                htPut["DictContent"] = ab.DictContent;
                htPut["DictCode"] = ab.DictCode;
                htPut["CategoryName"] = ab.CategoryName;
                htPut["CagegoryID"] = ab.CagegoryID;
                htPut["ParentCagegoryID"] = ab.ParentCagegoryID;
                htPut["ParentCagegoryName"] = ab.ParentCagegoryName;
                // The model's SalePrice is written into the SaleNewPrice column, the same column
                // read above as the old price.
                htPut["SaleNewPrice"] = ab.SalePrice;
                htPut["keyWord"] = ab.keyWord;
                htPut["SupplierName"] = ab.SupplierName;
                htPut["SupplierNo"] = ab.SupplierNo;
                htPut["IsEnable"] = ab.IsEnable;
                htPut["AddModifyTime"] = DateTime.Now;
                htPut["AddUserName"] = OpUserName;
                htPut["ThirdCagegoryID"] = ab.ThirdCagegoryID;
                htPut["ThirdCategoryName"] = ab.ThirdCategoryName;
                // Note is only written when it differs from the empty string, so an empty Note
                // keeps the stored value.
                if (ab.Note != "")
                {
                    htPut["Note"] = ab.Note;
                }


                //下架检查
                //1：如果库存大于0，不让下架  如果要下架需要把库存为0才可以

                if (ab.IsEnable == "否" && oldIsable == "是")
                {
                    // Only a switch from "是" to "否" is checked here. The SpInventory value from
                    // BalanceInventoryView must be 0 or less. For example, a stock of 3 blocks the
                    // change and returns before the update.
                    string currentStockPrice = CDAL.CommonSingleTableSingleColums("BalanceInventoryView", "SpInventory", ht_Con);
                    if (DataHelper.ToDecimal(currentStockPrice) > 0)
                    {
                        returnModel.isok = "fail";
                        returnModel.msg = "修改失败,当前货物存在库存，不能下架";
                        return Tools.ModelToJson(returnModel);
                    }
                }



                // Price propagation and the listing push run only when the goods row update
                // affects a row.
                if (CDAL.CommonUpdate("Goods", htPut, ht_Con) > 0)
                {
                    returnModel.isok = "ok";
                    returnModel.msg = "ok";
                    //1:商品价格有修改 就要相应的修改设置过自动改价的区域价格
                    if (DataHelper.ToDecimal(oldSaleNewPrice) != DataHelper.ToDecimal(ab.SalePrice))
                    {

                        // Collects one UPDATE statement per price rule, and all of them go to
                        // DAL.Post_UpdateBaseGoodsPrice in a single call.
                        List<string> BatchSql = new List<string>();

                        // Reads every GoodsChangePriceInf rule of this goods for this customer,
                        // using the same condition as the goods row.
                        DataTable dt = CDAL.CommonSingleTableList("GoodsChangePriceInf", ht_Con, null);

                        // Each rule's UnitPrice is derived from the new sale price, never from the
                        // old one or from a previous UnitPrice. This way repeated edits do not
                        // compound a rule.
                        decimal BasePrice = DataHelper.ToDecimal(ab.SalePrice);

                        string ChangeType = "";
                        string FixedOrPercent = "";
                        decimal Numerical = 0;
                        decimal UnitPrice = 0;
                        string ID = "";
                        foreach (DataRow dr in dt.Rows)
                        {
                            string singSql = "";
                            ChangeType = DataHelper.ToStringNew(dr["ChangeType"]);
                            FixedOrPercent = DataHelper.ToStringNew(dr["FixedOrPercent"]);
                            Numerical = DataHelper.ToDecimal(dr["Numerical"]);
                            ID = DataHelper.ToStringNew(dr["ID"]);

                            // Example: a new price of 10 with a percentage raise of 0.2 gives 12,
                            // and a fixed lowering of 1.5 gives 8.5.
                            UnitPrice = Get_NewPrice(BasePrice, ChangeType, FixedOrPercent, Numerical);

                            // The goods name is written onto the rule row along with both prices.
                            // The parent category ID and name go into the rule row's CagegoryID
                            // and CategoryName columns.
                            singSql = GetUpdateBaseAreaPrice(ab.GoodsName, ab.ParentCagegoryID, ab.ParentCagegoryName, BasePrice.ToString(), UnitPrice.ToString(), OpUserName, ID);
                            BatchSql.Add(singSql);
                        }

                        // No DAL call is made when the goods has no price rules.
                        if (BatchSql.Count > 0)
                        {
                            DAL.Post_UpdateBaseGoodsPrice(BatchSql);
                        }

                    }

                    //如果是上架 就要去发一个超市图文推送
                    if (oldIsable == "否" && ab.IsEnable== "是")
                    {
                        // Only a switch from "否" to "是" triggers WxHelpBLL.SendMsgWx_AfterGoodsUp,
                        // which receives the caller's interface credentials and the goods code.
                        WxHelpBLL wx = new WxHelpBLL();
                        wx.SendMsgWx_AfterGoodsUp(username, password, ab.GoodsCode);

                    }

                }
                else
                {
                    returnModel.isok = "fail";
                    returnModel.msg = "修改失败";
                }

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }
        /// <summary>
        /// Builds one UPDATE statement for the GoodsChangePriceInf row with the given ID. Each
        /// parameter passes through EscapeSqlValue before it is quoted. The timestamp is
        /// DateTime.Now.ToString(), so its format follows the server's current culture.
        /// </summary>
        private string GetUpdateBaseAreaPrice(string GoodsName, string CagegoryID, string CategoryName, string BasePrice, string UnitPrice, string AddUserName, string ID)
        {
            string sql = "update GoodsChangePriceInf set GoodsName='" + EscapeSqlValue(GoodsName) + "',CagegoryID='" + EscapeSqlValue(CagegoryID) + "',CategoryName='" + EscapeSqlValue(CategoryName) + "',BasePrice='" + EscapeSqlValue(BasePrice) + "',UnitPrice='" + EscapeSqlValue(UnitPrice) + "',AddModifyTime='" + DateTime.Now.ToString() + "',AddUserName='" + EscapeSqlValue(AddUserName) + "' where ID='" + EscapeSqlValue(ID) + "'";
            return sql;
        }

        /// <summary>
        /// Applies one price rule. "上浮" raises and "下调" lowers; "固定值" treats Numerical as an amount
        /// and "百分比" as a fraction. With BasePrice 20 and Numerical 0.1, a percentage raise gives
        /// 22, a percentage lowering gives 18, and a fixed raise gives 20.1. Any other combination
        /// returns BasePrice unchanged, and the result is neither rounded nor clamped.
        /// </summary>
        private decimal Get_NewPrice(decimal BasePrice, string ChangeType, string FixedOrPercent, decimal Numerical)
        {
            decimal UnitPrice = 0;
            if (ChangeType == "上浮" && FixedOrPercent == "固定值")
            {
                UnitPrice = BasePrice + Numerical;

            }
            else if (ChangeType == "上浮" && FixedOrPercent == "百分比")
            {
                UnitPrice = BasePrice * (Numerical + 1);
            }
            else if (ChangeType == "下调" && FixedOrPercent == "百分比")
            {
                UnitPrice = BasePrice * (1 - Numerical);
            }
            else if (ChangeType == "下调" && FixedOrPercent == "固定值")
            {
                UnitPrice = BasePrice - Numerical;
            }
            else
            {
                UnitPrice = BasePrice;
            }
        return UnitPrice;
    }

    /// <summary>
    /// 获取送货商品订单
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <param name="userid"></param>
    /// <returns></returns>
    public string Get_WarehouseDelivery_CurrentDay(string username, string password, string userid)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // The DAL query gets no arguments from this method. The userid parameter only
                // takes part through the credential check above.
                DataTable dt = DAL.Get_WarehouseDelivery_CurrentDay();
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 获取每天要求送货下单数
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string Get_EveryDayDeliveryDemand(string username, string password, string userid)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // Returns the day's required delivery order counts as produced by
                // DAL.Get_EveryDayDeliveryDemand, filled into returnModel by the shared table
                // helper.
                DataTable dt = DAL.Get_EveryDayDeliveryDemand();
                A_ReturnModelInfoWhenDataTable(dt, returnModel);
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 自动订单处理
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string Auto_HandleOrder(string username, string password, string UserID, string TrueName)
        {
            // Runs the automatic order batch in a fixed order: credentials, Redis lock, configured
            // cut-off time, date filter for system runs, the pending-review check, default buyer,
            // then the order list and Auto_HandleOrder_Childe. The stopwatch times the whole run
            // for the message that is logged and pushed.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // currentOrder is filled through an out parameter, so values assigned before an
            // exception remain visible to the catch, which names the order in progress.
            string currentOrder = ""; //当前处理中的订单             

            // mesage lives outside the try because the finally block stores it in
            // CompanyAutoHandleRecord however the method exits.
            string mesage = "";
            int allHandleCount = 0;
            // IsSetRedis records whether this call took the lock. The finally block then removes
            // the key only when this call set it, never when another run holds it.
            bool IsSetRedis = false;

            // useid and trueName keep the caller's original values for the record in finally,
            // because UserID and TrueName may be replaced by the default buyer below.
            string useid = UserID;
            string trueName = TrueName;
            // The account "00000" marks a scheduled system run; any other account is logged as a
            // phone request.
            string LogSource = useid == "00000" ? "系统" : "手机";
            StringBuilder stringBuilder = new StringBuilder();
            ReturnModel returnModel = new ReturnModel();
            // model collects batch errors during the run. It is serialized into the record's
            // ErrorJson, which Auto_HandleOrderCheck reads back later.
            BatchErrorModel model = new BatchErrorModel();
            try
            {
                //1 检查接口的账号密码

                if (!CheckInterfaceUserPassword(username, password))
                {
                    mesage = "接口账号密码有错";
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // NowTime is taken once, so the lock text and the date used to build the cut-off
                // time refer to the same moment.
                DateTime NowTime = DateTime.Now;
                // A non-empty return is treated as the key already being held. That text is placed
                // before the busy message and the batch does not start.
                string SetRredis = RedisBLL.SetSingleValue(_CustomerCode, RedisBLL.key_OrderBathHand, string.Format("{0}于{1}提交处理", TrueName, NowTime), 180);
                if (!string.IsNullOrEmpty(SetRredis))
                {
                    mesage = SetRredis + ",任务正在处理中";
                    returnModel.msg = mesage;
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                else
                {
                    IsSetRedis = true;
                }

                string value = DAL.Get_CommonParValue("自动处理订单时间");    //如果没有 结束程序 如果有 对比是不是在时间范围内

                if (value == "")
                {
                    mesage = "未指定订单自动处理时间";
                    returnModel.msg = "未指定订单自动处理时间";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                // The configured value is a time of day. For "17:30" this yields today's year,
                // month and day followed by 17:30, which ToDateTime parses and ToString reformats
                // before it selects the due orders.
                value = NowTime.Year + "-" + NowTime.Month + "-" + NowTime.Day + " " + value;
                value = DataHelper.ToDateTime(value).ToString();

                // Only system runs are stopped on dates filtered by IsCanContinueHandOrder; a
                // phone request can still process orders on those days.
                if (LogSource == "系统")
                {
                    if (!IsCanContinueHandOrder(_CustomerCode))
                    {
                        mesage = "当前日期在过滤日期内";
                        returnModel.msg = "当前日期在过滤日期内";
                        returnModel.isok = "fail";
                        return Tools.ModelToJson(returnModel);
                    }
                }
                //是否能处理 有没有没有复核的采购单 没有复核的入库单 没有复核的出库单
                DataTable dtIsCan = DAL.Get_IsCanBathHandOrder();

                string NoCheckMsg = "";
                // The result is read as three rows in a fixed order: unreviewed purchase orders,
                // inbound documents and outbound documents. Each count above zero adds its reason,
                // and a table with fewer than three rows makes the index throw into the catch.
                if (DataHelper.ToInt(dtIsCan.Rows[0][0]) > 0)
                {
                    NoCheckMsg += "有采购单未复核，";
                }
                if (DataHelper.ToInt(dtIsCan.Rows[1][0]) > 0)
                {
                    NoCheckMsg += "有入库单未复核，";
                }
                if (DataHelper.ToInt(dtIsCan.Rows[2][0]) > 0)
                {
                    NoCheckMsg += "有出库单未复核，";
                }

                if (NoCheckMsg != "")
                {
                    // The reasons are joined and the trailing full-width comma is trimmed. For
                    // example, pending purchase and outbound documents give two reasons separated
                    // by one comma.
                    mesage = NoCheckMsg.TrimEnd('，');
                    returnModel.msg = NoCheckMsg.TrimEnd('，');
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }

                // An empty caller or the system account runs under the configured default buyer
                // account and name. useid and trueName still record the original caller.
                if (DataHelper.ToStringNew(UserID) == "" || UserID == "00000")    //设置默认采购员
                {
                    UserID = DAL.Get_CommonParValue("默认采购员账户");
                    TrueName = DAL.Get_CommonParValue("默认采购员姓名");
                }
                //如果有 获取可以用来处理的订单集合 根据物流码排序

                CDAL.PrintDBString();
                DataTable listNeedToHandOrder = DAL.Get_NeedHandleOrderList(value);
                if (listNeedToHandOrder == null || listNeedToHandOrder.Rows.Count == 0)
                {
                    //已处理  就看看今天有没有生成自动记录 如果有就是已处理

                    Hashtable htCon1 = new Hashtable();
                    htCon1["CustomerCode"] = _CustomerCode;
                    htCon1["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                    // This check matches on customer and today's date only. A hit sets result to
                    // "已处理" so a caller can tell a day already handled from one with no orders;
                    // both cases report fail.
                    if (CDAL.CommonIsExist("CompanyAutoHandleRecord", htCon1) > 0)
                    {
                        mesage = "没有可处理订单/已处理";
                        returnModel.msg = "没有可处理订单";
                        returnModel.isok = "fail";
                        returnModel.result = "已处理";
                    }
                    else
                    {
                        mesage = "没有可处理订单";
                        returnModel.msg = "没有可处理订单";
                        returnModel.isok = "fail";
                    }

                    return Tools.ModelToJson(returnModel);
                }
                // The row count is kept for the completion message, which reports how many orders
                // were taken into the batch.
                allHandleCount = listNeedToHandOrder.Rows.Count;

                // Problems appended to stringBuilder turn the result into fail below, and model
                // travels on into the stored record.
                Auto_HandleOrder_Childe(listNeedToHandOrder, NowTime, TrueName, UserID, LogSource, stringBuilder, model, out currentOrder);


                stopwatch.Stop();
                TimeSpan ts3 = stopwatch.Elapsed;
                mesage = "自动处理订单【" + allHandleCount + "】完成，用时【" + ts3.TotalSeconds.ToString("0.00") + "秒】";

                //写一个日志
                Tools.WriteLog(mesage + "\r\n", "");


                returnModel.isok = "ok";
                // Any text in stringBuilder turns a completed run into fail and is appended after
                // the timing, so partial problems still reach the response and the push.
                if (stringBuilder.Length > 0)
                {
                    mesage += stringBuilder.ToString();
                    returnModel.isok = "fail";
                }
                returnModel.msg = mesage;
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                // The message names the order held in currentOrder when the exception escaped. The
                // exception text goes only to the log file, not to the response.
                stopwatch.Stop();
                TimeSpan ts3 = stopwatch.Elapsed;
                mesage = "自动处理订单出错【" + currentOrder + "】" + "用时【" + ts3.TotalSeconds.ToString("0.00") + "秒】";
                //写一个日志
                Tools.WriteLog(mesage + "\r\n" + ex.Message, "");

                returnModel.msg = mesage;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
            finally
            {
                //清除

                if (IsSetRedis)
                {
                    // Releasing the lock in finally frees it on every exit after it was taken,
                    // including early returns and exceptions.
                    RedisBLL.RemoveVaule(_CustomerCode, RedisBLL.key_OrderBathHand);
                }

                //添加处理记录日志
                Hashtable htIns = new Hashtable();
                // Every exit path reaches this insert, even the credential and busy failures.
                // These are the rows the no-orders check above and Auto_HandleOrderCheck look up.
                htIns["CustomerCode"] = _CustomerCode;
                // Only the system type string uses square brackets. Auto_HandleOrderCheck filters
                // on exactly that string, so it never repairs phone runs.
                htIns["Type"] = useid == "00000" ? "自动订单处理[系统]" : "自动订单处理【手机】";
                htIns["State"] = returnModel.isok;
                htIns["LogContetnt"] = mesage + "【[" + useid + trueName + "]】";
                htIns["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                htIns["AddTime"] = DateTime.Now;
                // ErrorJson holds the serialized model so Auto_HandleOrderCheck can rebuild the
                // error type, query code and history code.
                htIns["ErrorJson"] = Tools.ModelToJson(model);
                CDAL.CommonInsert("CompanyAutoHandleRecord", htIns);

                LogNet.WriteLog(stringBuilder.ToString(), LogNetType.OnlinePay);
                // The push runs for every outcome of this method, including the busy and
                // credential cases.
                PushOrderHandMsg(returnModel, mesage);
            }
        }

        /// <summary>
        /// 自动订单检查
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="UserID"></param>
        /// <param name="TrueName"></param>
        /// <returns></returns>
        public string Auto_HandleOrderCheck(string username, string password, string UserID, string TrueName)
        {
            // Replays failed steps recorded by today's failed system batches. For "采购单" it reruns
            // purchase-order creation for HistoryCode and then the outbound step. For "出库单" it
            // reruns only the outbound step, and other error types are skipped.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            string currentOrder = ""; //当前处理中的订单             

            string mesage = "";

            string useid = UserID;
            string trueName = TrueName;
            string LogSource = useid == "00000" ? "系统" : "手机";
            StringBuilder stringBuilder = new StringBuilder();
            ReturnModel returnModel = new ReturnModel();
            bool IsDoingSomething = false;//是否做了自动修复
            try
            {
                //1 检查接口的账号密码
                if (!CheckInterfaceUserPassword(username, password))
                {
                    mesage = "接口账号密码有错";
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                
                DateTime NowTime = DateTime.Now;

                //判断是不是已经有自动处理记录 没有就去处理  如果有  获取到订单  检查要生成的单据有没有生成 没有就生成
                Hashtable htCon = new Hashtable();
                htCon["CustomerCode"] = _CustomerCode;
                // Only today's records with State fail and the system batch Type are read, so
                // successful runs and phone runs are not revisited.
                htCon["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                htCon["State"] = "fail";
                htCon["Type"] = "自动订单处理[系统]";
                DataTable dt = CDAL.CommonSingleTableList("CompanyAutoHandleRecord", htCon, null);

                
                foreach (DataRow item in dt.Rows)
                {
                    string ErrorJson = DataHelper.ToStringNew(item["ErrorJson"]);
                    // Records without ErrorJson are skipped. This method's own records store an
                    // empty ErrorJson and use a different Type, so they never trigger another
                    // repair.
                    if (!string.IsNullOrEmpty(ErrorJson))
                    {
                        BatchErrorModel model = Tools.JsonToModel2Single<BatchErrorModel>(ErrorJson);
                        if (model != null && !string.IsNullOrEmpty(model.ErrorType))
                        {
                            if (model.ErrorType == "采购单" )    //如果是数组 说明采购单有问题  要去重做采购单  同时过滤采购单失败的出库单 做完后 再做出库单
                            {
                                IsDoingSomething = true;
                                // IsCheck is set only on the in-memory model passed to the repair
                                // calls. This method does not update the stored record, so a later
                                // check reads the same error again.
                                model.IsCheck = true;
                                mesage += "自动修复采购单；";

                                // A new BathOrderHandBLL is built from this instance's CDAL, DAL
                                // and _CustomerCode for the purchase-order repair.
                                BathOrderHandBLL bathOrderHandBLL = new BathOrderHandBLL(CDAL, DAL, _CustomerCode);
                                // currentOrder is updated through the out parameter so the catch
                                // can report the order being repaired.
                                AutoCreatePushcaseOrder(LogSource, model.HistoryCode, bathOrderHandBLL, TrueName, null, stringBuilder, model, out currentOrder);
                                mesage += "同步修复出库单；";
                                PsTicketAutoHandleToOutTicket_Child(UserID, TrueName, model.QueryCode, stringBuilder, model, model.HistoryCode);//采购单自动修复弄了 同步做出库单肯定成功 所以判断传一个历史订单过去

                            }
                            else if (model.ErrorType == "出库单")
                            {
                                IsDoingSomething = true;
                                model.IsCheck = true;
                                mesage += "自动修复出库单；";
                                // The outbound repair receives the QueryCode and HistoryCode
                                // stored with the error, the same values used by the purchase
                                // branch.
                                PsTicketAutoHandleToOutTicket_Child(UserID, TrueName, model.QueryCode, stringBuilder, model, model.HistoryCode);
                            }
                        }
                    }

                }


                stopwatch.Stop();
                TimeSpan ts3 = stopwatch.Elapsed;

                // When nothing was repaired, the message is replaced rather than appended to, and
                // the push in finally is skipped.
                if (!IsDoingSomething)
                {
                    mesage = "无需要修复的单据";
                }
                mesage = mesage + "用时【" + ts3.TotalSeconds.ToString("0.00") + "秒】";

                //写一个日志
                Tools.WriteLog(mesage + "\r\n", "");


                returnModel.isok = "ok";
                if (stringBuilder.Length > 0) //订单有问题  提示失败
                {
                    mesage += stringBuilder.ToString();
                    returnModel.isok = "fail";
                }
                returnModel.msg = mesage;

                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                TimeSpan ts3 = stopwatch.Elapsed;
                mesage = "自动订单检查出错【" + currentOrder + "】" + "用时【" + ts3.TotalSeconds.ToString("0.00") + "秒】";
                //写一个日志
                Tools.WriteLog(mesage + "\r\n" + ex.Message, "");

                returnModel.msg = mesage;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
            finally
            {
                //添加处理记录日志
                Hashtable htIns = new Hashtable();
                htIns["CustomerCode"] = _CustomerCode;
                // Check records use their own Type strings, which never match the filter this
                // method reads above.
                htIns["Type"] = useid == "00000" ? "自动订单检查[系统]" : "自动订单检查【手机】";
                htIns["State"] = returnModel.isok;
                htIns["LogContetnt"] = mesage + "【[" + useid + trueName + "]】";
                htIns["AddDate"] = DateTime.Now.ToString("yyyy-MM-dd");
                htIns["AddTime"] = DateTime.Now;
                htIns["ErrorJson"]="";
                CDAL.CommonInsert("CompanyAutoHandleRecord", htIns);
                LogNet.WriteLog(stringBuilder.ToString(), LogNetType.OnlinePay);
                // Only runs that attempted a repair send a notification, while Auto_HandleOrder
                // pushes on every exit.
                if (IsDoingSomething)
                {
                    PushOrderHandMsg(returnModel, mesage);
                }
            }
        }


        /// <summary>
        /// Sends the batch outcome through WxHelpBLL.SendMsgWx_AfterOrderAutoHand with the current
        /// time formatted to seconds. isok "ok" maps to "正常" and any other value to "处理异常", and msg
        /// is passed as the body.
        /// </summary>
        private void PushOrderHandMsg(ReturnModel md,string msg)
        {
            WxHelpBLL wxHelpBLL = new WxHelpBLL();
            wxHelpBLL.SendMsgWx_AfterOrderAutoHand(_CustomerCode, "新志为订单系统", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), md.isok == "ok" ? "正常" : "处理异常", msg);//推送消息
        }



    }
}
