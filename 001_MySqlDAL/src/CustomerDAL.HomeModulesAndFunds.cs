/*
 * Holds the CustomerDAL queries for a client's balance ledger, coupons, phone home-page modules
 * and registration notices. Balance and coupon reads take an optional ticket code so that an order
 * being edited is not blocked by its own deduction or coupons, and UpdateClientCapitalDetail and
 * UpdateCouponReceiveUse release those for a ticket. Home-page goods come from two private
 * builders that take a WHERE fragment from the string constants; each public pair returns the
 * sub-categories and the paged goods list for one kind of home control. Every query filters on a
 * customer code, the _CustomerCode member except in GetClientFirstParentCagegory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 客户端：余额与资金明细、优惠券、首页模块货物、注册申请通知
    /// </summary>
    public partial class CustomerDAL
    {
        #region 余额、资金明细
        /// <summary>
        /// 截止EndDate（含当天）的有效资金明细，时间倒序；pageSize为0时不分页
        /// </summary>
        public DataTable getClientCapitalDetail(string ClientNo, string EndDate, int skipsize, int pageSize)
        {
            // Only rows with Isenable '是' count, so entries voided by UpdateClientCapitalDetail
            // drop out of the ledger.
            string sql = "select ID,Accounttype,InoutType,Money,Recdate from ClientCapitalDetail where CustomerCode=@CustomerCode and ClientNo=@ClientNo and Isenable='是'";
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@CustomerCode", _CustomerCode ?? ""));
            param.Add(new SqlParameter("@ClientNo", ClientNo ?? ""));
            // Comparing Recdate with < against the next day's midnight keeps the whole of the end
            // day: an EndDate of day D keeps entries up to 23:59:59 on D; an empty EndDate leaves
            // no upper bound.
            if (!string.IsNullOrEmpty(EndDate))
            {
                sql += " and Recdate<@EndDate";
                param.Add(new SqlParameter("@EndDate", DataHelper.ToDateTime(EndDate).Date.AddDays(1)));
            }
            // ID desc breaks ties between equal Recdate values, so page boundaries stay the same
            // between calls.
            sql += " order by Recdate desc,ID desc";
            // skipsize is already a row offset and is passed straight to SkipPages, unlike the
            // home-page lists, which multiply a page number by the size.
            if (pageSize > 0)
            {
                sql += SkipPages(skipsize, pageSize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// [EndTime, NextdayMonth) 内按收入/支出合计的金额
        /// </summary>
        public DataTable GetMonthTotalMoney(string EndTime, string NextdayMonth, string ClientNo)
        {
            // An empty ticket code leaves every enabled entry in the totals.
            return GetMonthTotalMoney(EndTime, NextdayMonth, ClientNo, "");
        }

        /// <summary>
        /// 同上，但不计该单据自己的抵扣（修改订单时可重新使用）
        /// </summary>
        public DataTable GetMonthTotalMoney(string EndTime, string NextdayMonth, string ClientNo, string TicketCode)
        {
            // Returns one row per InoutType with its summed Money for Recdate in [EndTime,
            // NextdayMonth); both bounds are used as full timestamps, not cut to dates.
            string sql = @"select InoutType,SUM(Money) as Money from ClientCapitalDetail
where CustomerCode=@CustomerCode and ClientNo=@ClientNo and Isenable='是' and Recdate>=@BeginDate and Recdate<@EndDate";
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@CustomerCode", _CustomerCode ?? ""));
            param.Add(new SqlParameter("@ClientNo", ClientNo ?? ""));
            param.Add(new SqlParameter("@BeginDate", DataHelper.ToDateTime(EndTime)));
            param.Add(new SqlParameter("@EndDate", DataHelper.ToDateTime(NextdayMonth)));
            if (!string.IsNullOrEmpty(TicketCode))
            {
                // ISNULL keeps entries that carry no ticket code, which a plain <> comparison
                // against NULL would drop.
                sql += " and ISNULL(PayTickeCode,'')<>@TicketCode";
                param.Add(new SqlParameter("@TicketCode", TicketCode));
            }
            sql += " group by InoutType";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 作废该单据的余额抵扣
        /// </summary>
        public int UpdateClientCapitalDetail(string TicketCode, string Note)
        {
            // Voids rather than deletes, and only enabled rows match, so a second call for the
            // same ticket returns 0.
            string sql = "update ClientCapitalDetail set Isenable='否',Note=@Note where CustomerCode=@CustomerCode and PayTickeCode=@TicketCode and Isenable='是'";
            SqlParameter[] param = {
                new SqlParameter("@Note", Note ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 优惠券
        /// <summary>
        /// 订单金额可用的有效优惠券（满EnoughDiscount可用）
        /// </summary>
        public DataTable GetCouponReceiveUse(string ClientNo, decimal orderMoney)
        {
            return GetCouponReceiveUse(ClientNo, orderMoney, "");
        }

        /// <summary>
        /// 同上，并带上该单据已使用的优惠券（修改订单时可重新选择）
        /// </summary>
        public DataTable GetCouponReceiveUse(string ClientNo, decimal orderMoney, string TicketCode)
        {
            // A coupon qualifies when its threshold, null read as 0, is at most the order amount
            // and its deadline has not passed: an order of 80 gets a coupon with EnoughDiscount 50
            // but not one with 100. With an empty TicketCode the @TicketCode<>'' test fails and
            // only '有效' coupons return; with a ticket code, coupons already used by that ticket
            // return too. Highest face value comes first, then the earliest deadline.
            string sql = @"select a.ID,a.CouponID,a.CouponName,b.CouponNumerica,b.EnoughDiscount,a.ReceiveTime,a.DeadLine,a.CouponState,a.UseTicketCode from CouponReceiveUseInf as a
inner join CouponAnnounce as b on a.CouponID=b.ID and a.CustomerCode=b.CustomerCode
where a.CustomerCode=@CustomerCode and a.ClientNo=@ClientNo and ISNULL(b.EnoughDiscount,0)<=@OrderMoney and a.DeadLine>=@Now
and (a.CouponState='有效' or (a.CouponState='已使用' and a.UseTicketCode=@TicketCode and @TicketCode<>''))
order by b.CouponNumerica desc,a.DeadLine asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@OrderMoney", orderMoney),
                new SqlParameter("@Now", DateTime.Now),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 逗号分隔的ID中仍有效、未过期的优惠券及其面额
        /// </summary>
        public DataTable GetGetCouponReceiveUse(string ZkjDkIDList)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            List<string> names = new List<string>();
            // Each non-blank ID gets its own numbered parameter: the list "5, ,9" yields @ID0=5
            // and @ID1=9 and an IN list of @ID0,@ID1; values go through DataHelper.ToInt.
            foreach (string id in (ZkjDkIDList ?? "").Split(','))
            {
                if (id.Trim() == "")
                {
                    continue;
                }
                names.Add("@ID" + names.Count);
                param.Add(new SqlParameter(names[names.Count - 1], DataHelper.ToInt(id.Trim())));
            }
            // With no IDs the list becomes NULL, and IN (NULL) matches no row, so the result is
            // empty rather than a syntax error.
            string sql = "select a.ID,a.CouponName,a.ClientNo,b.CouponNumerica from CouponReceiveUseInf as a inner join CouponAnnounce as b on a.CouponID=b.ID and a.CustomerCode=b.CustomerCode where a.ID in (" + (names.Count == 0 ? "NULL" : string.Join(",", names)) + ") and a.CustomerCode=@CustomerCode and a.CouponState='有效' and a.DeadLine>=@Now";
            param.Add(new SqlParameter("@CustomerCode", _CustomerCode ?? ""));
            param.Add(new SqlParameter("@Now", DateTime.Now));
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 撤回该单据使用的优惠券
        /// </summary>
        public int UpdateCouponReceiveUse(string TicketCode)
        {
            // Only coupons in state '已使用' for this ticket are reset to '有效', with use time and
            // ticket cleared; the return value is the number of coupons released.
            string sql = "update CouponReceiveUseInf set CouponState='有效',UseTime=NULL,UseTicketCode=NULL where CustomerCode=@CustomerCode and UseTicketCode=@TicketCode and CouponState='已使用'";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 首页模块
        /// <summary>
        /// 账号所属商家的（第一个）经营类型，即渠道大分类名
        /// </summary>
        public object GetClientFirstParentCagegory(string CustomerCode, string AccountNo)
        {
            // top(1) has no ORDER BY, so when the client has several categories the row chosen is
            // left to the database; the method is typed object but returns the string from
            // ToStringNew.
            string sql = @"select top(1) a.ParentCagegoryName from ClientParentGoodsCategory as a
inner join ClientAccountInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where b.AccountNo=@AccountNo and b.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", AccountNo ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? "")
            };
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        /// <summary>
        /// 布局模板下的组件
        /// </summary>
        public DataTable Get_PhoneHomeLayoutAssemblyList(string ModuleNo)
        {
            string sql = "select AssemblyNo,AssemblyName,AssemblyType,IsShowName,NameColour,[Rows],[Columns] from PhoneHomeLayoutAssembly where CustomerCode=@CustomerCode and ModuleNo=@ModuleNo order by Sort asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ModuleNo", ModuleNo ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 组件下的选项
        /// </summary>
        public DataTable Get_PhoneHomeAssemblyDetailList(string AssemblyNo)
        {
            string sql = "select ControlID,ControlName,CoverPicture,ConSystemType,ConValueID,GoodsNum from PhoneHomeAssemblyDetail where CustomerCode=@CustomerCode and AssemblyNo=@AssemblyNo order by Sort asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AssemblyNo", AssemblyNo ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        //自定义：选项配置的货物
        private const string HomeControlGoods = " and a.GoodsCode in (select GoodsCode from PhoneHomeControlGoods where CustomerCode=@CustomerCode and ControlID=@ConValueID)";
        //渠道：商家所属渠道（大分类）的货物
        private const string HomeClientChannel = " and a.ParentCagegoryName in (select c.ParentCagegoryName from ClientParentGoodsCategory as c inner join ClientAccountInfo as d on c.CustomerCode=d.CustomerCode and c.ClientNo=d.ClientNo where d.AccountNo=@userid and d.CustomerCode=@CustomerCode)";
        //专属菜单：账号的常购货物
        private const string HomeCommonGoods = " and a.GoodsCode in (select GoodsCode from ClientCommonGoods where AccountNo=@userid and CustomerCode=@CustomerCode)";
        //渠道推荐：渠道下配置的小分类
        private const string HomeChannelCategory = " and a.CagegoryID in (select CagegoryID from ChannelCategory where CustomerCode=@CustomerCode and ChannelID=@ConValueID)";
        //搜索：名称或关键字
        private const string HomeSearch = " and (a.GoodsName like '%'+@ConValueID+'%' or a.KeyWord like '%'+@ConValueID+'%')";

        /// <summary>
        /// 账号所在区域上架货物中满足条件的小分类
        /// </summary>
        private DataTable Get_HomeGoodsGroup(string userid, string ConValueID, string where)
        {
            // y.SecondSort is grouped so it can drive the order; ISNULL(...,100) places categories
            // without a SecondSort after those numbered below 100, e.g. SecondSort 3 lists before
            // a category with none. The fragment is appended as-is, and @userid and @ConValueID
            // are always bound whether or not it uses them.
            string sql = @"select a.CagegoryID,a.CategoryName from GoodsChangePriceInfView as a
left join GoodsCategory as y on a.CustomerCode=y.CustomerCode and a.CagegoryID=y.CagegoryID
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是'" + where + @"
group by a.CagegoryID,a.CategoryName,y.SecondSort order by ISNULL(y.SecondSort,100) asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(userid)),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@ConValueID", ConValueID ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 账号所在区域上架货物中满足条件的货物，可按小分类筛选；pageRows为从0起的页号
        /// </summary>
        private DataTable Get_HomeGoodsList(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID, string where)
        {
            Dictionary<string, string> sp = new Dictionary<string, string>();
            sp.Add("CustomerCode", _CustomerCode ?? "");
            sp.Add("Area", ClientAreaReturn(userid));
            sp.Add("userid", userid ?? "");
            sp.Add("ConValueID", ConValueID ?? "");
            // The optional category condition joins the caller's fragment before the SQL is built,
            // so it sits inside WHERE ahead of ORDER BY.
            if (!string.IsNullOrEmpty(CagegoryID))
            {
                where += " and a.CagegoryID=@CagegoryID";
                sp.Add("CagegoryID", CagegoryID);
            }
            // The offset is pageRows * pageSize: pageRows 3 with pageSize 10 skips 30 rows.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.ProportionValue,a.Note,b.PictureUrl,x.RankPrice from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是'" + where + @"
order by a.CategoryName asc,a.GoodsName asc,a.DictContent asc" + SkipPages(pageRows * pageSize, pageSize);
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sp));
        }

        public DataTable Get_PhoneHomeControlGoodsList_Group_zdy(string userid, string ConValueID)
        {
            return Get_HomeGoodsGroup(userid, ConValueID, HomeControlGoods);
        }

        public DataTable Get_PhoneHomeControlGoodsList(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            return Get_HomeGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID, HomeControlGoods);
        }

        public DataTable Get_PhoneHomeControlGoodsList_Group_zdyqd(string userid, string ConValueID)
        {
            // Concatenating both fragments ANDs them: goods must be configured for the control and
            // also fall under one of the account's channel categories.
            return Get_HomeGoodsGroup(userid, ConValueID, HomeControlGoods + HomeClientChannel);
        }

        public DataTable Get_PhoneHomeControlGoodsList_qd(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            return Get_HomeGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID, HomeControlGoods + HomeClientChannel);
        }

        /// <summary>
        /// 专属菜单的小分类；guid 返回商家所属渠道ID，调用方按它取渠道的小分类名
        /// </summary>
        public DataTable Get_PhoneHomeClientCommonGoodsList_Group_zscdqd(string userid, ref string guid)
        {
            // guid receives the channel's ParentCagegoryID through a top(1) without ORDER BY, as
            // in GetClientFirstParentCagegory; the category list built below does not use it.
            string sql = @"select top(1) a.ParentCagegoryID from ClientParentGoodsCategory as a
inner join ClientAccountInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where b.AccountNo=@AccountNo and b.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            guid = DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
            // ConValueID is passed empty because HomeCommonGoods filters only on @userid.
            return Get_HomeGoodsGroup(userid, "", HomeCommonGoods);
        }

        public DataTable Get_PhoneHomeClientCommonGoodsList_zscdqd(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            return Get_HomeGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID, HomeCommonGoods);
        }

        public DataTable Get_ChannelCageByArea_Group_qdtjqd(string userid, string ConValueID)
        {
            return Get_HomeGoodsGroup(userid, ConValueID, HomeChannelCategory);
        }

        public DataTable Get_PhoneHomeChannelGoods_qdtjqd(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            return Get_HomeGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID, HomeChannelCategory);
        }

        public DataTable Get_GoodsBy_SerachGroupBy_New(string userid, string ConValueID)
        {
            // With an empty ConValueID both LIKE patterns become '%%', which matches any goods
            // whose name or keyword is not null, so nearly every category in the area comes back.
            return Get_HomeGoodsGroup(userid, ConValueID, HomeSearch);
        }

        public DataTable Get_GoodsBy_Serach_New(string userid, string ConValueID, int pageRows, int pageSize, string CagegoryID)
        {
            return Get_HomeGoodsList(userid, ConValueID, pageRows, pageSize, CagegoryID, HomeSearch);
        }
        #endregion

        #region 注册申请通知
        /// <summary>
        /// 该申请要通知的业务员（负责申请区域的）
        /// </summary>
        public DataTable Get_ClientApplySendMsg_AimUserByID(string ID)
        {
            // The inner joins return one row per worker assigned to the application's ClientArea,
            // with that worker's openid; an area with no worker, or a worker without a SysUser
            // row, yields no row. ID is bound through DataHelper.ToInt.
            string sql = @"select a.ID,a.ClientName,a.ClientTel,a.ClientTelPerson,a.ClientAddress,a.ApplayTime,b.woId,c.TrueName as woname,c.Openid from ClientApplayCheckTable as a
inner join WorkerAreaInf as b on a.CustomerCode=b.CustomerCode and a.ClientArea=b.Area
inner join SysUser as c on b.CustomerCode=c.CustomerCode and b.woId=c.UserName
where a.CustomerCode=@CustomerCode and a.ID=@ID";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ID", DataHelper.ToInt(ID))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion
    }
}
