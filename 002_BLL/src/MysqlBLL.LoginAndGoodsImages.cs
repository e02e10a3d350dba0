/*
 * Exposes business-layer entry points that each first check an interface account with
 * CheckInterfaceUserPassword, then call the data layer, and return a ReturnModel serialized to
 * JSON whose isok is "ok" or "fail". Any exception is caught and turned into a "fail" reply
 * carrying the exception message. Covered areas are goods pictures (list, introduction, all
 * pictures, reordering), several login paths (account and password, openid, unionid) that can also
 * bind openid and unionid values onto SysUser and ClientAccountInfo rows, and saving or reading a
 * user's table layout. The login paths share ClientAccountIsHaveStore, which marks enabled
 * merchant rows as locked in the reply when no approved store exists, and InsertSystemLogin, which
 * writes a SystemLoginLog entry. A private recursive helper assigns visiting order to clients by
 * repeatedly choosing the one nearest the previous point.
 */
#region using
using MySqlDAL;
using MySqlDAL.Model;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using static MySqlDAL.DAL;
#endregion

namespace BLL
{
    public partial class MysqlBLL
    {
        #region 递归，查询咫最近距离的客户


        /// <summary>
        /// 取最近距离的客户 接口类
        /// </summary>
        /// <param name="ParentNodeLngLat"></param>
        /// <param name="list"></param>
        private void GetLastNearestClient(string ParentNodeLngLat, List<SortClientListModel> list)
        {
            // Candidates are clients still unnumbered (Sort 0) that have coordinates; the list is
            // filtered again on every recursive call, so clients numbered in earlier calls drop
            // out automatically.
            var Haveltudes = list.Where(x => x.Sort == 0 && x.LongitudeAndLatitude != "").ToList();
            // Recursion ends here when no numbered-zero client with coordinates is left; this
            // branch numbers nothing, so clients without coordinates are only numbered by the
            // single-remaining branch below.
            if (Haveltudes.Count() == 0)
            {
                return;
            }
            else
            {
                if (Haveltudes.Count() == 1)
                {
                    // With one candidate left there is nothing to compare, so it takes the next
                    // number: if the highest Sort so far is 3 it gets 4. Single throws if ClientNo
                    // is not unique in the list.
                    list.Single(x => x.ClientNo == Haveltudes.First().ClientNo).Sort = list.Max(x => x.Sort) + 1;

                    // Clients with an empty coordinate string cannot be placed by distance, so
                    // they are appended after the last located client in list order.
                    List<SortClientListModel> NoHaveltudes = list.Where(x => x.LongitudeAndLatitude == "").ToList();
                    foreach (var item in NoHaveltudes)
                    {
                        // Max is re-read after each assignment, so after the located client got 4
                        // these receive 5, 6, 7 and so on in turn.
                        list.Single(x => x.ClientNo == item.ClientNo).Sort = list.Max(x => x.Sort) + 1;
                    }
                }
                else
                {
                    //算出最近的距离
                    string MinClinetNO = "";
                    // MinDis of 0 means no candidate has been taken yet; the first candidate's
                    // distance seeds both MinDis and MinClinetNO.
                    double MinDis = 0.00;
                    foreach (var item in Haveltudes)
                    {
                        // Distance from the previously chosen point (or the caller's start point
                        // on the first call) to this candidate's coordinates.
                        double dis = Tools.GetDistanceLine(ParentNodeLngLat, item.LongitudeAndLatitude);
                        if (MinDis == 0)
                        {
                            MinDis = dis;
                            MinClinetNO = item.ClientNo;
                        }
                        else
                        {
                            // Strict less-than keeps the earlier candidate in list order when two
                            // distances are equal.
                            if (dis < MinDis)
                            {
                                MinDis = dis;
                                MinClinetNO = item.ClientNo;
                            }
                        }
                    }

                    // Every entry with the chosen ClientNo gets the next number; because Max is
                    // evaluated per entry, duplicates of that ClientNo would receive consecutive
                    // numbers.
                    list.Where(x => x.ClientNo == MinClinetNO).ToList().ForEach(con => { con.Sort = list.Max(x => x.Sort) + 1; });
                    // The chosen client's coordinates become the new origin, so the order is built
                    // greedily: each next client is the nearest unnumbered one to the previous.
                    // Recursion depth grows with the number of located clients.
                    GetLastNearestClient(list.Where(x => x.ClientNo == MinClinetNO).FirstOrDefault().LongitudeAndLatitude, list);
                }

            }
        }
        #endregion

        /// <summary>
        ///【接口账户】获取某一个商品所有对应的图片
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="goodsCode">【商品】商品编号</param>
        /// <param name="userid">【用户】登录账号</param>
        /// <returns></returns>
        public string Get_GoodsImgList(string username, string password, string goodsCode, string userid)
        {
            // Reply object shared by every exit of this method; it is serialized once at the end
            // of each path.
            var model_return = new ReturnModel();
            try
            {
                // Invalid interface credentials end the call before any data access, with isok
                // "fail" and no result.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                // Rows for one goods code and user; each is mapped into a GoodsImgeModel below.
                DataTable dt = DAL.Get_GoodsImgList(goodsCode, userid);

                //声明个model集合

                List<GoodsImgeModel> list = new List<GoodsImgeModel>();

                GoodsImgeModel modelchild;

                // An empty table produces an empty list and still reports "ok", unlike
                // Get_GoodsAllPicture, which reports "fail" on no rows.
                foreach (DataRow item in dt.Rows)
                {
                    modelchild = new GoodsImgeModel();
                    modelchild.WebUrl = DataHelper.ToStringNew(item["PictureUrl"]);
                    modelchild.GoodsName = DataHelper.ToStringNew(item["GoodsName"]);
                    modelchild.GoodsCode = DataHelper.ToStringNew(item["GoodsCode"]);
                    modelchild.ID = DataHelper.ToStringNew(item["ID"]);
                    modelchild.IsCoverPhoto = DataHelper.ToStringNew(item["IsCoverPhoto"]);
                    // PictureNum is the only numeric field; it drives display order and is what
                    // Post_UpdatePictureNum changes.
                    modelchild.PictureNum = DataHelper.ToInt(item["PictureNum"]);

                    list.Add(modelchild);
                }

                model_return.isok = "ok";
                // The list is serialized on its own first and the resulting text is placed in
                // result, so the caller receives the image list as JSON text inside the outer JSON
                // reply.
                model_return.result = Tools.ModelToJson<GoodsImgeModel>(list);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                // Any failure, including a missing column in a row, is reported as "fail" with the
                // exception message rather than thrown to the caller.
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }

        }

        /// <summary>
        /// 【接口账户】获取某个商品简介
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="goodsCode">【商品】商品编号</param>
        /// <param name="userid">【用户】登录账号</param>
        /// <returns></returns>
        public string Get_GoodsIntroduce(string username, string password, string goodsCode, string userid)
        {
            var model_return = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }

                model_return.isok = "ok";
                // The data layer's value is passed through unchanged as the result; no empty check
                // is made, so an empty introduction still reports "ok".
                model_return.result = DAL.Get_GoodsIntroduce(goodsCode, userid);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }

        }

        /// <summary>
        /// 【接口账户】获取所有图片数据
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="userid">【用户】登录账号</param>
        /// <returns></returns>
        public string Get_GoodsAllPicture(string username, string password, string userid)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                DataTable dt = DAL.Get_GoodsAllPicture(userid);

                // A null or empty table reports "fail" with no message, which callers must treat
                // as "no pictures" rather than an error.
                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                }
                else
                {
                    model_return.isok = "ok";
                    // Table rows are converted straight to JSON without mapping to a model, so the
                    // reply mirrors the query's columns.
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口账户】产品故事-首页图片-移动图片顺序
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="json">图片JSON</param>
        /// <returns></returns>
        public string Post_UpdatePictureNum(string username, string password, string json)
        {
            var model_return = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }


                // Only the first row of the parsed JSON is read; it must carry GoodsCode,
                // PictureNum, ID, type, UserID and UserName, otherwise the indexer throws and the
                // catch returns "fail".
                DataTable dt = Tools.JsonToDataTable_NEW(json);

                string GoodsCode = dt.Rows[0]["GoodsCode"].ToString();          //刷新前的商品code
                int PictureNum_before = DataHelper.ToInt(dt.Rows[0]["PictureNum"]);  //刷新前的 PictureNum
                string before_ID = dt.Rows[0]["ID"].ToString();                 //ID
                string type = dt.Rows[0]["type"].ToString();                    //是要往上移动还是下移动
                string UserID = dt.Rows[0]["UserID"].ToString();                 //操作账号ID
                string UserName = dt.Rows[0]["UserName"].ToString();                 //操作账号姓名

                int current_num = 0;
                // "left" moves the picture one place earlier and any other type one place later;
                // for PictureNum 3, "left" gives a target of 2 and anything else gives 4.
                if (type == "left")
                {
                    current_num = PictureNum_before - 1;
                }
                else
                {
                    current_num = PictureNum_before + 1;
                }

                //1.查出_min构成集合
                DataTable dt2 = DAL.GetMinPictureSort(GoodsCode, PictureNum_before.ToString(), type);

                // Collects the update statements so they are sent together in one call after all
                // are built.
                List<string> list = new List<string>();


                // Each row returned for this goods, old position and direction is given the moved
                // picture's old number, so with a move from 3 to 2 the neighbour rows take 3.
                foreach (DataRow dr in dt2.Rows)
                {
                    // Text that comes from the request or the table passes through EscapeSqlValue;
                    // the numbers come from integers and the time from DateTime.Now.ToString,
                    // whose format follows the current culture.
                    list.Add("update GoodsPictureInf set PictureNum='" + PictureNum_before.ToString() + "',AddUseName='" + EscapeSqlValue(UserID) + "',AddTrueName='" + EscapeSqlValue(UserName) + "',AddTime='" + DateTime.Now.ToString() + "' where ID='" + EscapeSqlValue(dr["ID"].ToString()) + "'");
                }

                //再添加一条自己的
                list.Add("update GoodsPictureInf set PictureNum='" + current_num.ToString() + "',AddUseName='" + EscapeSqlValue(UserID) + "',AddTrueName='" + EscapeSqlValue(UserName) + "',AddTime='" + DateTime.Now.ToString() + "' where ID='" + EscapeSqlValue(before_ID) + "'");


                // All statements go to CDAL.CommonTranBathSql as one list; "ok" is set only after
                // that call returns without throwing.
                CDAL.CommonTranBathSql(list);

                model_return.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(model_return);

            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }

        }

        /// <summary>
        /// 【接口】销售人员登录验证
        /// </summary>
        /// <param name="username">【接口账号】登录账号</param>
        /// <param name="password">【接口账号】登录密码</param>
        /// <param name="userid">【销售人员】登录账号</param>
        /// <param name="userPwd">【销售人员】登录密码</param>
        /// <returns></returns>
        public string LoginVisAll(string username, string password, string userid, string userPwd , string DominName)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                // Rows matching the sales account and password; the same DAL lookup serves
                // LoginVisAll_APP and UNI_LoginVisAll.
                DataTable dt = DAL.LoginVisAll(userid, userPwd);

                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                    model_return.msg = "请输入正确的账号和密码";
                }
                else
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        // An account that already has an Openid or UnionID stored is refused here;
                        // this early return leaves before InsertSystemLogin, so such refusals are
                        // not written to the login log.
                        if (DataHelper.ToStringNew(item["Openid"]) != "" || DataHelper.ToStringNew(item["UnionID"]) != "")
                        {
                            model_return.isok = "fail";
                            model_return.msg = "当前账户已被绑定或锁定，请联系管理人员";
                            return Tools.ModelToJson<ReturnModel>(model_return);
                        }
                        // Only merchant rows that are currently enabled are checked for a valid
                        // store.
                        if (item["type"].ToString() == "商家" && item["IsLocked"].ToString() == "启用")
                        {
                            if(!ClientAccountIsHaveStore(_CustomerCode, item["UserName"].ToString()))
                            {
                                // The lock is written only into the in-memory row, so it appears
                                // in the returned JSON but is not saved by this method; isok still
                                // becomes "ok" and msg explains the lock.
                                item["IsLocked"] = "锁定";
                                model_return.msg = "未查到有效门店信息，故商家账号自动锁定";
                            }
                        }
                    }
                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }

                // The log records the interface user as the domain and a blank login type; if this
                // insert throws, the catch below records a second, failed entry.
                InsertSystemLogin(_CustomerCode, username, userid, userPwd, "", "", "", model_return.isok, model_return.msg, model_return.result);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                // Failure path logs with an empty result; an exception thrown by this logging call
                // itself leaves the method.
                InsertSystemLogin(_CustomerCode, username, userid, userPwd, "", "", "", model_return.isok, model_return.msg, "");
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }
        /// <summary>
        /// 【接口】手机APP登录验证
        /// </summary>
        /// <param name="username">【接口账号】登录账号</param>
        /// <param name="password">【接口账号】登录密码</param>
        /// <param name="userid">【销售人员】登录账号</param>
        /// <param name="userPwd">【销售人员】登录密码</param>
        /// <returns></returns>
        public string LoginVisAll_APP(string username, string password, string userid, string userPwd, string DominName)
        {
            var model_return = new ReturnModel();
            try
            {
                // Same flow as LoginVisAll except that existing Openid or UnionID bindings do not
                // block the login.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                DataTable dt = DAL.LoginVisAll(userid, userPwd);

                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                    model_return.msg = "请输入正确的账号和密码";
                }
                else
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["type"].ToString() == "商家" && item["IsLocked"].ToString() == "启用")
                        {
                            if (!ClientAccountIsHaveStore(_CustomerCode, item["UserName"].ToString()))
                            {
                                item["IsLocked"] = "锁定";
                                model_return.msg = "未查到有效门店信息，故商家账号自动锁定";
                            }
                        }
                    }
                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }

                // Successful and ordinary failed lookups are tagged "APP登录" in the log, while the
                // exception path below logs a blank type.
                InsertSystemLogin(_CustomerCode, username, userid, userPwd, "", "", "APP登录", model_return.isok, model_return.msg, model_return.result);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                InsertSystemLogin(_CustomerCode, username, userid, userPwd, "", "", "", model_return.isok, model_return.msg, "");
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口】销售人员登录验证Openid
        /// </summary>
        /// <param name="username">【接口账号】登录账号</param>
        /// <param name="password">【接口账号】登录密码</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <returns></returns>
        public string LoginVisAll_ByOpenid(string username, string password, string openid)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                // Looks the account up by openid alone, with no password and no merchant store
                // check.
                DataTable dt = DAL.LoginVisAll_ByOpenid(openid);

                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                    model_return.msg = "请输入正确的账号和密码";
                }
                else
                {
                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }

                // The openid is logged in the openid column while the user name and password
                // columns stay blank.
                InsertSystemLogin(_CustomerCode, username, "", "", openid, "", "", model_return.isok, model_return.msg, model_return.result);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";

                InsertSystemLogin(_CustomerCode, username, "", "", openid, "", "", model_return.isok, model_return.msg, "");

                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }


        /// <summary>
        /// 【接口账户】根据openid，更新UnionID
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <param name="UnionID">UnionID</param>
        /// <returns></returns>
        public string UpdateUnionidByOpenid(string username, string password, string openid, string UnionID)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                List<string> strSqllist = new List<string>();


                // UnionID is written onto every row of this customer whose Openid equals the given
                // openid.
                Hashtable setHT = new Hashtable();
                setHT["UnionID"] = UnionID;

                Hashtable whereHT = new Hashtable();
                whereHT["CustomerCode"] = _CustomerCode;
                whereHT["Openid"] = openid;


                // The two tables are updated by separate calls, so if the second throws the first
                // update has already been executed while the reply says "fail".
                CDAL.CommonUpdate("SysUser", setHT, whereHT);
                CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);


                model_return.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 绑定UnionID
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="UnionID">UnionID</param>
        /// <param name="userid">登录账号 一般是手机号</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <returns></returns>
        public string Post_UserBindUnionID(string username, string password, string UnionID , string userid, string openid)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                List<string> strSqllist = new List<string>();


                // Binds both the UnionID and the mini-program openid (XcxOpenid) in one set of
                // values.
                Hashtable setHT = new Hashtable();
                setHT["UnionID"] = UnionID;
                setHT["XcxOpenid"] = openid;

                Hashtable whereHT = new Hashtable();
                whereHT["CustomerCode"] = _CustomerCode;
                // SysUser rows are matched by UserName.
                whereHT["UserName"] = userid;


                CDAL.CommonUpdate("SysUser", setHT, whereHT);

                // The filter is cleared before reuse so the UserName condition does not carry
                // over; ClientAccountInfo is matched by AccountNo instead.
                whereHT.Clear();
                whereHT["CustomerCode"] = _CustomerCode;
                whereHT["AccountNo"] = userid;

                CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);



                model_return.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口账户】根据UnionID，更新YSF_openID
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <param name="UnionID">UnionID</param>
        /// <returns></returns>
        public string UpdateOpenidByUnionid(string username, string password, string openid, string UnionID)
        {
            var model_return = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                List<string> strSqllist = new List<string>();


                // Writes the official-account openid into the Openid column of every row of this
                // customer sharing the UnionID.
                Hashtable setHT = new Hashtable();
                setHT["Openid"] = openid;

                Hashtable whereHT = new Hashtable();
                whereHT["CustomerCode"] = _CustomerCode;
                whereHT["UnionID"] = UnionID;


                CDAL.CommonUpdate("SysUser", setHT, whereHT);
                CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);


                model_return.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口】销售人员登录验证Openid
        /// </summary>
        /// <param name="username">【接口账号】登录账号</param>
        /// <param name="password">【接口账号】登录密码</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <returns></returns>
        public string LoginVisAll_ByUnionid(string username, string password, string openid, string unionid, string type)
        {
            var model_return = new ReturnModel();

            // "no" means mini-program; every other value, including unexpected ones, is labelled
            // as official account for messages and logging.
            string typename = type == "no" ? "小程序" : "公众号";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }

                // Lookup by unionid only; the openid argument is used afterwards for binding and
                // logging.
                DataTable dt = DAL.LoginVisAll_ByUnionid(unionid);

                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                    model_return.msg = "自动登录失败[" + typename + "]";
                }
                else
                {
                    // Same merchant store check as the other login paths, affecting only the
                    // returned rows.
                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["type"].ToString() == "商家" && item["IsLocked"].ToString() == "启用")
                        {
                            if (!ClientAccountIsHaveStore(_CustomerCode, item["UserName"].ToString()))
                            {
                                item["IsLocked"] = "锁定";
                                model_return.msg = "未查到有效门店信息，故商家账号自动锁定";
                            }
                        }
                    }

                    // "yes" calls the public UpdateOpenidByUnionid, which re-checks the same
                    // interface credentials; its JSON reply is discarded and any error it catches
                    // is not seen here.
                    if (type == "yes") //公众号的openid 更新到 YSF_openID
                    {
                        UpdateOpenidByUnionid(username, password, openid, unionid);
                    }
                    else if (type == "no") //小程序的XcxOpenid 更新到 XcxOpenid
                    {
                        bool SfmakeCia = false;
                        // The mini-program openid is written if any returned row lacks one; the
                        // update then covers every row with this unionid, overwriting ones that
                        // already had a value.
                        foreach (DataRow item in dt.Rows)
                        {
                            if (DataHelper.ToStringNew(item["XcxOpenid"])=="")
                            {
                                SfmakeCia = true;
                            }
                        }

                        if (SfmakeCia)
                        {
                            Hashtable setHT = new Hashtable();
                            setHT["XcxOpenid"] = openid;

                            Hashtable whereHT = new Hashtable();
                            whereHT["CustomerCode"] = _CustomerCode;
                            whereHT["UnionID"] = unionid;


                            CDAL.CommonUpdate("SysUser", setHT, whereHT);
                            CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);
                        }
                    }

                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }

                // The log records both identifiers and the derived type label whatever the
                // outcome.
                InsertSystemLogin(_CustomerCode, username, "", "", openid, unionid, typename, model_return.isok, model_return.msg, model_return.result);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                InsertSystemLogin(_CustomerCode, username, "", "", openid, unionid, typename, model_return.isok, model_return.msg, "");
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口】销售人员登录验证Openid
        /// </summary>
        /// <param name="username">【接口账号】登录账号</param>
        /// <param name="password">【接口账号】登录密码</param>
        /// <param name="openid">【销售人员】openid</param>
        /// <returns></returns>
        public string UNI_LoginVisAll_ByUnionid(string username, string password, string openid, string unionid, string type)
        {
            var model_return = new ReturnModel();

            string typename = type == "no" ? "小程序" : "公众号";
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }

                // Starts from an empty table instead of null so the checks below work when unionid
                // is missing and no lookup by unionid is made.
                DataTable dt = new DataTable();
                if (!string.IsNullOrEmpty(unionid))
                {
                    dt = DAL.LoginVisAll_ByUnionid(unionid);
                }

                // No unionid or no match by unionid falls back to an openid lookup in the column
                // for the type: XcxOpenid for mini-program, Openid otherwise.
                if (dt == null || dt.Rows.Count == 0)
                {
                    if (typename == "小程序")
                    {
                        dt = DAL.LoginVisAll_ByXcxOpenid(openid);//根据小程序openid查询
                    }
                    else if (typename == "公众号")
                    {
                        dt = DAL.LoginVisAll_ByOpenid(openid);//根据公众openid查询
                    }

                    if (dt == null || dt.Rows.Count == 0)
                    {
                        model_return.isok = "fail";
                        model_return.msg = "自动登录失败[" + typename + "]";
                    }
                    else
                    {
                        // When the account was found by openid and a unionid was supplied, the
                        // unionid is stored on the rows holding that openid so the next call can
                        // match by unionid directly.
                        if (!string.IsNullOrEmpty(unionid))
                        {
                            Hashtable whereHT = new Hashtable();
                            whereHT["CustomerCode"] = _CustomerCode;

                            // The filter column follows the same type choice as the fallback
                            // lookup, so the rows updated are the ones just found.
                            string openidfieldName = typename == "小程序" ? "XcxOpenid" : "Openid";
                            whereHT[openidfieldName] = openid;


                            Hashtable setHT = new Hashtable();
                            setHT["UnionID"] = unionid;

                            CDAL.CommonUpdate("SysUser", setHT, whereHT);
                            CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);
                        }
                    }
                }
                // Runs for a match found by either route; with no match the failure set above is
                // kept.
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["type"].ToString() == "商家" && item["IsLocked"].ToString() == "启用")
                        {
                            if (!ClientAccountIsHaveStore(_CustomerCode, item["UserName"].ToString()))
                            {
                                item["IsLocked"] = "锁定";
                                model_return.msg = "未查到有效门店信息，故商家账号自动锁定";
                            }
                        }
                    }

                    // Openid binding needs a unionid to select rows, so without one the found
                    // account is returned unchanged.
                    if (!string.IsNullOrEmpty(unionid))
                    {
                        if (type == "yes") //公众号的openid 更新到 YSF_openID
                        {
                            // Official-account case: the openid is copied onto all rows sharing
                            // the unionid through the public method, whose reply is ignored.
                            UpdateOpenidByUnionid(username, password, openid, unionid);
                        }
                        else if (type == "no") //小程序的XcxOpenid 更新到 XcxOpenid
                        {
                            bool SfmakeCia = false;
                            // Mini-program case: as in LoginVisAll_ByUnionid, one row lacking
                            // XcxOpenid triggers an update of all rows with this unionid.
                            foreach (DataRow item in dt.Rows)
                            {
                                if (DataHelper.ToStringNew(item["XcxOpenid"]) == "")
                                {
                                    SfmakeCia = true;
                                }
                            }

                            if (SfmakeCia)
                            {
                                Hashtable setHT = new Hashtable();
                                setHT["XcxOpenid"] = openid;

                                Hashtable whereHT = new Hashtable();
                                whereHT["CustomerCode"] = _CustomerCode;
                                whereHT["UnionID"] = unionid;


                                CDAL.CommonUpdate("SysUser", setHT, whereHT);
                                CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);
                            }
                        }
                    }
                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                    
                }

                InsertSystemLogin(_CustomerCode, username, "", "", openid, unionid, typename, model_return.isok, model_return.msg, model_return.result);
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                InsertSystemLogin(_CustomerCode, username, "", "", openid, unionid, typename, model_return.isok, model_return.msg, "");
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 借用业务员登录接口，但是返回值不一样
        /// 该接口是以 该接口是以前的逻辑 逻辑梳理如下（openid，unionid，userid，userPwd）可以任意组合，结果自动分类逻辑如下：
        /// 1.如果只有用户名和密码，那么登录成功后，不做任何绑定，如果该客户已经绑定了unionid和openid则提示失败，这两个必须为空或者不为空且匹配
        /// 登录逻辑，如下所示：
        /// 1-1）如果登录成功的时候，userPwd为空，则unionid和openid必须都为空
        /// 1-2）如果登录成功的时候，userPwd不为空且unionid为空且openid不为空则执行更新unionid的操作，如果openid已经存在了则不更新
        /// 1-3）如果登录成功的时候，userPwd不为空且unionid不为空且openid为空则执行更新openid的操作，如果unionid已经存在，则不更新
        /// 
        /// 
        /// openid	string	Yes	openid
        //unionid	string	Yes	unionid
        //userid	string	Yes	登录账号
        //userPwd	string	Yes	登录密码
        //type	string	Yes	小程序 / 公众号
        /// </summary>
        /// <returns></returns>
        public string UNI_LoginVisAll(string username, string password, string loginJson)
        {
            var model_return = new ReturnModel();
            // Created before the try so the finally block can log even when loginJson fails to
            // parse; its fields are then left at their defaults.
            MySqlDAL.CommonModel.LoginModel model = new MySqlDAL.CommonModel.LoginModel();
            try
            {
                // Parsing happens before the credential check, so a malformed loginJson fails the
                // call even with valid interface credentials.
                model = Tools.JsonToModel2Single<MySqlDAL.CommonModel.LoginModel>(loginJson);
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }
                // The credential pair comes from the parsed JSON, not from the method arguments.
                DataTable dt = DAL.LoginVisAll(model.userid, model.userPwd);

                if (dt == null || dt.Rows.Count == 0)
                {
                    model_return.isok = "fail";
                    model_return.msg = "请输入正确的账号和密码";
                }
                else
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        string UnionID = DataHelper.ToStringNew(item["UnionID"]);
                        string Openid = DataHelper.ToStringNew(item["Openid"]);
                        string Xcxid = DataHelper.ToStringNew(item["XcxOpenid"]);
                        // Empty and null parameters are normalized to the same text so the
                        // comparisons below treat them alike.
                        string parms_UnionID = DataHelper.ToStringNew(model.unionid);
                        string parms_Openid = DataHelper.ToStringNew(model.openid);

                        // A stored UnionID must equal the supplied one; for example stored "u1"
                        // with supplied "" or "u2" refuses the login.
                        if (UnionID != "" && UnionID != parms_UnionID)
                        {
                            model_return.isok = "fail";
                            model_return.msg = "当前账户已被绑定，请联系管理人员";
                            return Tools.ModelToJson<ReturnModel>(model_return);
                        }
                        // The openid check depends on model.type: "公众号" compares the Openid
                        // column, "小程序" compares XcxOpenid, and any other type skips both openid
                        // checks.
                        if (model.type == "公众号" && Openid != "" && Openid != parms_Openid)
                        {
                            model_return.isok = "fail";
                            model_return.msg = "当前账户已被绑定，请联系管理人员";
                            return Tools.ModelToJson<ReturnModel>(model_return);
                        }
                        if (model.type == "小程序" && Xcxid != "" && Xcxid != parms_Openid)
                        {
                            model_return.isok = "fail";
                            model_return.msg = "当前账户已被绑定，请联系管理人员";
                            return Tools.ModelToJson<ReturnModel>(model_return);
                        }


                        //需要绑定的字段
                        Hashtable setHT = new Hashtable();
                        // setHT receives only fields that are empty in the row and supplied in the
                        // request, so existing bindings are never overwritten here.
                        Hashtable whereHT = new Hashtable();

                        // Example: stored UnionID "" and supplied "u1" with type "小程序" and
                        // matching XcxOpenid results in setHT holding only UnionID = u1.
                        if (UnionID == "" && parms_UnionID != "")
                        {
                            setHT["UnionID"] = parms_UnionID;
                        }
                        if (model.type == "公众号" && Openid == "" && parms_Openid != "")
                        {
                            setHT["Openid"] = parms_Openid;
                        }
                        if (model.type == "小程序" && Xcxid == "" && parms_Openid != "")
                        {
                            setHT["XcxOpenid"] = parms_Openid;
                        }

                        // Merchant accounts live in ClientAccountInfo keyed by AccountNo; all
                        // other types are stored in SysUser keyed by UserName.
                        if (item["type"].ToString() == "商家")
                        {
                            //需要的条件
                            whereHT["CustomerCode"] = _CustomerCode;
                            whereHT["AccountNo"] = model.userid;
                            CDAL.CommonUpdate("ClientAccountInfo", setHT, whereHT);                            
                        }
                        else
                        {
                            //需要的条件
                            whereHT["CustomerCode"] = _CustomerCode;
                            whereHT["UserName"] = model.userid;
                            CDAL.CommonUpdate("SysUser", setHT, whereHT);                            
                        }


                        // The lock check runs after the binding update, so a merchant without a
                        // valid store still has its identifiers bound while the reply shows it
                        // locked.
                        if (item["type"].ToString() == "商家" && item["IsLocked"].ToString() == "启用")
                        {
                            if (!ClientAccountIsHaveStore(_CustomerCode, item["UserName"].ToString()))
                            {
                                item["IsLocked"] = "锁定";
                                model_return.msg = "未查到有效门店信息，故商家账号自动锁定";
                            }
                        }
                    }

                    model_return.isok = "ok";
                    model_return.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                }

                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            finally
            {
                // Runs after every exit, including the credential failure and early binding
                // refusals, so each call of this method is logged with the parsed request fields.
                InsertSystemLogin(_CustomerCode, username, model.userid, model.userPwd, model.openid, model.unionid, model.type, model_return.isok, model_return.msg, model_return.result);
            }
        }

        /// <summary>
        /// 判断用户是否还有门店
        /// </summary>
        /// <param name="CustomerCode"></param>
        /// <param name="accountNo"></param>
        /// <returns></returns>
        private bool ClientAccountIsHaveStore(string CustomerCode, string accountNo)
        {
            // Counts rows in ClientStoreAccountNoView for this customer and account that are
            // enabled ("是") and approved ("已通过"); one or more means the merchant has a store.
            Hashtable whereHT = new Hashtable();
            whereHT["CustomerCode"] = CustomerCode;
            whereHT["AccountNo"] = accountNo;
            whereHT["IsEnable"] = "是";
            whereHT["AuditorState"] = "已通过";
            if (CDAL.CommonIsExist("ClientStoreAccountNoView", whereHT) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 登录记录表
        /// </summary>
        /// <param name="CustomerCode"></param>
        /// <param name="LoginDomin"></param>
        /// <param name="LoginUserName"></param>
        /// <param name="LoginPassword"></param>
        /// <param name="LoginOpenid"></param>
        /// <param name="LoginUnionid"></param>
        /// <param name="LoginType"></param>
        /// <param name="LoginIsOk"></param>
        /// <param name="LoginMsg"></param>
        /// <param name="LoginResult"></param>
        private void InsertSystemLogin(string CustomerCode,
            string LoginDomin,
            string LoginUserName,
            string LoginPassword,
            string LoginOpenid,
            string LoginUnionid,
            string LoginType,
            string LoginIsOk,
            string LoginMsg,
            string LoginResult)
        {
            // Field names map directly to SystemLoginLog columns for CDAL.CommonInsert.
            Hashtable loginHT = new Hashtable();
            loginHT["CustomerCode"] = CustomerCode;
            // Every caller shown passes the interface account user name here.
            loginHT["LoginDomin"] = LoginDomin;
            loginHT["LoginUserName"] = LoginUserName;
            // A non-empty password is stored as "******"; a null or empty one is stored unchanged,
            // so the log shows whether a password was sent without revealing it.
            loginHT["LoginPassword"] = string.IsNullOrEmpty(LoginPassword) ? LoginPassword : "******";
            loginHT["LoginOpenid"] = LoginOpenid;
            loginHT["LoginUnionid"] = LoginUnionid;
            loginHT["LoginType"] = LoginType;
            // Timestamp uses the server's local time at the moment of logging.
            loginHT["LoginDate"] = System.DateTime.Now;
            loginHT["LoginIsOk"] = LoginIsOk;
            loginHT["LoginMsg"] = LoginMsg;
            loginHT["LoginResult"] = LoginResult;

            CDAL.CommonInsert("SystemLoginLog", loginHT);
        }

        /// <summary>
        /// 【接口】 用户保存表格样式
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="UserType">【用户】用户类型 1.管理员 2.商家 3.展示平台账号</param>
        /// <param name="Userid">【用户】账号</param>
        /// <param name="UseridName">【用户】姓名</param>
        /// <param name="LikeType">表格类型  </param>
        /// <param name="UserLike">表格列表选中的项</param>
        /// <returns></returns>
        public string Post_UserLikeTable_Modifity(string username, string password, string UserType, string Userid, string UseridName, string LikeType, string UserLike)
        {
            var model_return = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }

                // An empty string from the lookup means no saved layout for this user type, user
                // and table type, so a row is inserted; otherwise the existing row is updated.
                if (DAL.Get_UserLikeTable(UserType, Userid, LikeType) == "")
                {
                    DAL.Post_UserLikeTable_Insert(UserType, Userid, UseridName, LikeType, UserLike);
                }
                else
                {
                    // The update keeps the stored user display name; only the insert path writes
                    // UseridName.
                    DAL.Post_UserLikeTable_Update(UserType, Userid, LikeType, UserLike);
                }
                model_return.isok = "ok";
                return Tools.ModelToJson<ReturnModel>(model_return);

            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }

        /// <summary>
        /// 【接口】 查询用户表格样式
        /// </summary>
        /// <param name="username">【接口】登录账号</param>
        /// <param name="password">【接口】登录密码</param>
        /// <param name="UserType">【用户】用户类型 1.管理员 2.商家 3.展示平台账号</param>
        /// <param name="Userid">【用户】账号</param>
        /// <param name="LikeType">表格类型  OrderList 订单列表</param>
        /// <returns></returns>
        public string Get_UserLikeTable(string username, string password, string UserType, string Userid, string LikeType)
        {
            var model_return = new ReturnModel();

            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    model_return.msg = "接口账号密码有错";
                    model_return.isok = "fail";
                    return Tools.ModelToJson<ReturnModel>(model_return);
                }

                string dt = DAL.Get_UserLikeTable(UserType, Userid, LikeType);

                // No saved layout reports "fail" with no message, which callers use to fall back
                // to a default layout.
                if (dt == "")
                {
                    model_return.isok = "fail";
                }
                else
                {
                    model_return.isok = "ok";
                    // The stored layout text is returned as is, without parsing.
                    model_return.result = dt;
                }
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
            catch (Exception e)
            {
                model_return.msg = e.Message;
                model_return.isok = "fail";
                return Tools.ModelToJson<ReturnModel>(model_return);
            }
        }





    }
}
