/*
 * Builds and runs the customer-side SQL Server statements of CustomerDAL through SqlHelper:
 * account login and password changes, message recipients, goods lists, common goods and cart
 * lines, order editing, and order and delivery-note listings. Most statements filter on the
 * _CustomerCode member, so it has to be set on the instance before these methods are called; the
 * goods methods hand it on to a new GoodDAL. Many goods queries first resolve the account's
 * delivery area with ClientAreaReturn and then filter goods by that area. The order-edit builders
 * return a BathSqlModel holding SQL text and parameters without running it, and most null string
 * arguments are bound as empty strings.
 */
using MySqlDAL.ClassQueryModel;
using MySqlDAL.CustomerModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 客户端：登录与账号、商品列表、下单与修改、订单及配送单查询
    /// </summary>
    public partial class CustomerDAL
    {
        #region 账号
        /// <summary>
        /// 商家账号登录；IsLocked 为 'True'/'False'
        /// </summary>
        public new DataTable UserLoginVis(string UserID, string UserPwd)
        {
            // Account number, password and customer code must all match, so a wrong password or an
            // account under another customer code yields no rows; ISNULL turns an unbound Openid
            // into an empty string so readers need not test for DBNull.
            string sql = "select AccountNo,AccountName,ISNULL(Openid,'') Openid,case when IsLocked='锁定' then 'True' else 'False' end as IsLocked from ClientAccountInfo where AccountNo=@AccountNo and Password=@Password and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", UserID ?? ""),
                new SqlParameter("@Password", UserPwd ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public new DataTable Get_SysUser_byOpenid(string openid)
        {
            // Finds the account bound to a WeChat openid within the current customer code;
            // IsLocked is mapped to the same 'True'/'False' strings as in UserLoginVis, so both
            // results are read the same way.
            string sql = "select AccountNo,AccountName,case when IsLocked='锁定' then 'True' else 'False' end as IsLocked from ClientAccountInfo where Openid=@Openid and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Openid", openid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家账号信息：主/子账号、客户编号、客户名称
        /// </summary>
        public new DataTable Get_SysUser_info(string Userid)
        {
            // The left join keeps the account row even when no ClientInfo row matches, in which
            // case ClientName comes back null; joining on CustomerCode as well as ClientNo keeps
            // another tenant's client with the same number from being picked up.
            string sql = @"select a.AccountNo,a.AccountName,a.MajorSub,a.ClientNo,b.ClientName,a.CustomerCode from ClientAccountInfo as a
left join ClientInfo as b on a.ClientNo=b.ClientNo and a.CustomerCode=b.CustomerCode
where a.AccountNo=@AccountNo and a.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", Userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 修改密码，旧密码不对时返回0
        /// </summary>
        public int UpdateClientAccountInfo(string UserID, string NewPassword, string OldPassword)
        {
            // The old password sits in the WHERE clause, so a wrong old password, an unknown
            // account or another customer code updates no rows and the method returns 0; ModPerson
            // is set to the account itself.
            string sql = "update ClientAccountInfo set Password=@NewPassword,ModPerson=@AccountNo,ModTime=@ModTime where AccountNo=@AccountNo and Password=@OldPassword and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@NewPassword", NewPassword ?? ""),
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@AccountNo", UserID ?? ""),
                new SqlParameter("@OldPassword", OldPassword ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家自己解除微信绑定，需登录密码
        /// </summary>
        public new int RelieveWxOpenid(string UserID, string LoginPassword)
        {
            // Setting Openid to NULL removes the binding, after which Get_SysUser_byOpenid no
            // longer finds this account by that openid; a wrong password touches no rows, so the
            // caller sees 0.
            string sql = "update ClientAccountInfo set Openid=NULL,ModPerson=@AccountNo,ModTime=@ModTime where AccountNo=@AccountNo and Password=@Password and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@AccountNo", UserID ?? ""),
                new SqlParameter("@Password", LoginPassword ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 账号所在客户的配送区域
        /// </summary>
        public string ClientAreaReturn(string AccountNo)
        {
            // The inner join drops accounts whose ClientNo has no ClientInfo row; the scalar is
            // the first column of the first row, converted by DataHelper.ToStringNew, and it feeds
            // the @Area filter of the goods queries in this class.
            string sql = @"select b.ClientArea from ClientAccountInfo as a inner join ClientInfo as b on a.ClientNo=b.ClientNo and a.CustomerCode=b.CustomerCode
where a.AccountNo=@AccountNo and a.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", AccountNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        public DataTable GetQuestionInfo(string CustomerCode)
        {
            // Filters on the CustomerCode argument instead of the _CustomerCode member; only rows
            // whose IsEnable is '是' are returned, in ascending Sort order.
            string sql = "select ID,Question,Answer  from QuestionInfo where CustomerCode=@CustomerCode and IsEnable='是' order by Sort asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 消息推送对象
        /// <summary>
        /// 客户各账号的微信 openid（主账号在前）
        /// </summary>
        public DataTable GetWxOpneidByClientNoToPushMsg(string ClientNo)
        {
            // Ordering by MajorSub groups accounts by their main/sub flag; both openid columns
            // come back as empty strings when unset, so a sender can skip blank ones.
            string sql = @"select a.AccountNo,b.ClientName,ISNULL(a.Openid,'') Openid,ISNULL(a.XcxOpenid,'') XcxOpenid from ClientAccountInfo as a
left join ClientInfo as b on a.ClientNo=b.ClientNo and a.CustomerCode=b.CustomerCode
where a.ClientNo=@ClientNo and a.CustomerCode=@CustomerCode order by a.MajorSub";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 客户负责销售的姓名与 openid
        /// </summary>
        public DataTable GetClientResponsiblePersonNameOpenid(string ClientNo)
        {
            // The join matches the client's ResponsiblePersonName to SysUser.TrueName, so no row
            // comes back when no system user has exactly that name, and several rows come back
            // when more users in the customer code share it.
            string sql = @"select a.ResponsiblePersonName,ISNULL(b.Openid,'') Openid from ClientInfo as a
inner join SysUser as b on a.ResponsiblePersonName=b.TrueName and a.CustomerCode=b.CustomerCode
where a.ClientNo=@ClientNo and a.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 客户负责销售的姓名（ClientNo 全库唯一，销售端以新实例调用）
        /// </summary>
        public string GetClientResponsiblePersonName(string ClientNo)
        {
            string sql = "select ResponsiblePersonName from ClientInfo where ClientNo=@ClientNo";
            SqlParameter[] param = { new SqlParameter("@ClientNo", ClientNo ?? "") };
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }
        #endregion

        #region 商品
        public DataTable Get_Goods_list_ALL(string userid)
        {
            // Hands the account's area, resolved by ClientAreaReturn, to a GoodDAL that shares
            // this instance's customer code.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetGoodslistALL(ClientAreaReturn(userid));
        }

        public DataTable Get_Goods_list_By_ByCategoryName(string CategoryName, string userid)
        {
            // Passes the category name, the userid and the resolved area through to GoodDAL.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetGoodslistByCategoryName(CategoryName, userid, ClientAreaReturn(userid));
        }

        public DataTable Get_Goods_list_By_ParentCagegoryName(string ParentCagegoryName, string userid)
        {
            // GROUP BY over every selected column works like DISTINCT, folding fully identical
            // rows that the two left joins can multiply; results run by category, then
            // specification text, then price.
            string sql = @"select  a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice   from GoodsChangePriceInfView as a  
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是' and a.ParentCagegoryName=@ParentCagegoryName
group by CagegoryID,CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice
order by CategoryName asc,DictContent asc,SaleNewPrice asc ";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(userid)),
                new SqlParameter("@ParentCagegoryName", ParentCagegoryName ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_GoodsCategoryByArea(string Area, string ParentCagegoryName)
        {
            // The area is taken as given rather than resolved from an account.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetGoodsCategoryByArea(Area, ParentCagegoryName);
        }

        public DataTable GetGoodsSalesVolume()
        {
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetGoodsSalesVolume();
        }

        /// <summary>
        /// 账号的常购商品（大分类名不参与筛选，同 GoodBLL.GetUserCommonGoods）
        /// </summary>
        public DataTable Get_Goods_list_common_By_ParentCagegoryName_accountNo(string ParentCagegoryName, string accountNo)
        {
            // The area comes from accountNo, which is also passed as the account whose common
            // goods are read.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetCommonGoodsByAccountno(ClientAreaReturn(accountNo), accountNo);
        }

        /// <summary>
        /// 客户（门店）的常购商品；CategoryName 为空时不按分类筛选
        /// </summary>
        public DataTable Get_Goods_list_common_By_ParentCagegoryName_ClientNo(string CategoryName, string clientNo)
        {
            // KeyWord and Rank are constant empty columns and the price is converted to FLOAT; a
            // row needs both IsEnable and gyEnable equal to '是'.
            string sql = @"select ''KeyWord,''Rank,a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,CONVERT(FLOAT,SaleNewPrice) SaleNewPrice,ProportionValue,b.PictureUrl,a.Note from ClientComGoodsView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.ClientNo=@ClientNo and a.IsEnable='是' and a.gyEnable='是' and a.CustomerCode=@CustomerCode";
            Dictionary<string, string> sp = new Dictionary<string, string>();
            sp.Add("ClientNo", clientNo ?? "");
            sp.Add("CustomerCode", _CustomerCode ?? "");
            // The clause and its parameter are added together so the SQL and the parameter list
            // stay in step; a null or empty CategoryName adds neither.
            if (!string.IsNullOrEmpty(CategoryName))
            {
                sql += " and a.CategoryName=@CategoryName ";
                sp.Add("CategoryName", CategoryName);
            }
            // GROUP BY is appended only after any optional category condition, because WHERE
            // conditions must precede it in SQL.
            sql += " group by a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,ProportionValue,b.PictureUrl,a.Note";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sp));
        }

        /// <summary>
        /// 修改订单：订单区域内某大分类的商品，带上单中已订数量和折后价；大分类为空时取全部
        /// </summary>
        public DataTable Get_Goods_list_By_ParentCagegoryName_OrderUpdate(string ParentCagegoryName, string ticketcode)
        {
            // Goods are joined on the ticket's own ClientArea, so the list follows the area stored
            // on the order rather than the account's current one; the left join to the detail
            // lines gives unordered goods BuyNumber 0 and DiscountPrice equal to SaleNewPrice,
            // e.g. goods priced 10 not on the order come back as 0 and 10.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.ProportionValue,
ISNULL(d.DiscountPrice,a.SaleNewPrice) as DiscountPrice,CONVERT(float,ISNULL(d.Quantity,0)) as BuyNumber
from WareHouseOrderTicket as t
inner join GoodsChangePriceInfView as a on t.CustomerCode=a.CustomerCode and t.ClientArea=a.Area
left join WareHouseOrderTicketDetail as d on d.TicketCode=t.TicketCode and d.GoodsCode=a.GoodsCode and d.SpecificationID=a.DictCode
where t.TicketCode=@TicketCode and t.CustomerCode=@CustomerCode and a.IsEnable='是'";
            Dictionary<string, string> sp = new Dictionary<string, string>();
            sp.Add("TicketCode", ticketcode ?? "");
            sp.Add("CustomerCode", _CustomerCode ?? "");
            if (!string.IsNullOrEmpty(ParentCagegoryName))
            {
                sql += " and a.ParentCagegoryName=@ParentCagegoryName";
                sp.Add("ParentCagegoryName", ParentCagegoryName);
            }
            // ORDER BY is appended after the optional category filter so the filter stays inside
            // WHERE.
            sql += " order by a.CategoryName asc,a.GoodsName asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sp));
        }
        #endregion

        #region 常购与购物车
        /// <summary>
        /// 账号是否已有该常购商品（AccountNo 全库唯一，销售端以新实例调用）
        /// </summary>
        public bool Get_ClientCommonGoods_IsExist(string GoodsCode, string userid)
        {
            // Counts without a customer-code filter; any count above zero reads as true, so
            // duplicate rows still report existing.
            string sql = "select count(*)  from ClientCommonGoods where AccountNo=@AccountNo and GoodsCode=@GoodsCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", userid ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// 加入常购；AddType：购买/收藏
        /// </summary>
        public int Post_ClientCommonGoods_Insert(string GoodsCode, string GoodsName, string userid, string CustomerCode, string AddType, string StoreNo)
        {
            // The customer code comes from the argument, not from _CustomerCode, and AddTime is
            // the local time of the calling process.
            string sql = @"insert into ClientCommonGoods (CustomerCode,AccountNo,GoodsCode,GoodsName,AddType,StoreNo,AddTime)
values(@CustomerCode,@AccountNo,@GoodsCode,@GoodsName,@AddType,@StoreNo,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@AccountNo", userid ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@GoodsName", GoodsName ?? ""),
                new SqlParameter("@AddType", AddType ?? ""),
                new SqlParameter("@StoreNo", StoreNo ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public int Post_ClientPurchaseCarTable_delete(string CustomerCode, string userid, string GoodsCode, string SpecificationID)
        {
            // Only the line matching both goods code and specification is deleted, so other
            // specifications of the same goods stay in the cart; the return value is the number of
            // rows removed.
            string sql = "delete from ClientPurchaseCarTable where CustomerCode=@CustomerCode and userid=@userid and GoodsCode=@GoodsCode and SpecificationID=@SpecificationID";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@SpecificationID", SpecificationID ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 下单与修改订单
        public int Post_WareHouseOrderTicketDetail_Insert(WareHouseOrderTicketDetailModel u)
        {
            // Runs the statement from the batch builder at once, so single and batched inserts
            // share one statement text.
            BathSqlModel m = Post_WareHouseOrderTicketDetail_Insert_ReturnBathSql(u);
            return SqlHelper.ExcuteNonQuery(m.sql, CommandType.Text, m.sps);
        }

        public BathSqlModel Post_WareHouseOrderTicketDetail_Insert_ReturnBathSql(WareHouseOrderTicketDetailModel u)
        {
            // Quantity, prices and amounts go through DataHelper.ToDecimal while Buyprice is bound
            // as the model value; SaleAmount and DiscountAmount are stored as given, not
            // recomputed here.
            string sql = @"insert into WareHouseOrderTicketDetail (TicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,DictContent,Quantity,SalePrice,DiscountPrice,SaleAmount,DiscountAmount,Buyprice)
values(@TicketCode,@GoodsCode,@GoodsName,@CagegoryID,@CategoryName,@ParentCagegoryID,@ParentCagegoryName,@SpecificationID,@DictContent,@Quantity,@SalePrice,@DiscountPrice,@SaleAmount,@DiscountAmount,@Buyprice)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", u.TicketCode ?? ""),
                new SqlParameter("@GoodsCode", u.GoodsCode ?? ""),
                new SqlParameter("@GoodsName", u.GoodsName ?? ""),
                new SqlParameter("@CagegoryID", u.CagegoryID ?? ""),
                new SqlParameter("@CategoryName", u.CategoryName ?? ""),
                new SqlParameter("@ParentCagegoryID", u.ParentCagegoryID ?? ""),
                new SqlParameter("@ParentCagegoryName", u.ParentCagegoryName ?? ""),
                new SqlParameter("@SpecificationID", u.SpecificationID ?? ""),
                new SqlParameter("@DictContent", u.DictContent ?? ""),
                new SqlParameter("@Quantity", DataHelper.ToDecimal(u.Quantity)),
                new SqlParameter("@SalePrice", DataHelper.ToDecimal(u.SalePrice)),
                new SqlParameter("@DiscountPrice", DataHelper.ToDecimal(u.DiscountPrice)),
                new SqlParameter("@SaleAmount", DataHelper.ToDecimal(u.SaleAmount)),
                new SqlParameter("@DiscountAmount", DataHelper.ToDecimal(u.DiscountAmount)),
                new SqlParameter("@Buyprice", u.Buyprice)
            };
            // Nothing is executed here; the caller runs the returned sql with sps.
            return new BathSqlModel { sql = sql, sps = param };
        }

        /// <summary>
        /// 客户修改未处理订单的合计（折后金额即销售金额）
        /// </summary>
        public BathSqlModel Post_WareHouseOrderTicket_update_ReturnBathSql(string ticketCode, string TotalQty, string TotalSaleAmount, string des, string TotalServiceCharge, string TotalMoney)
        {
            // TotalTrueServiceCharge is written from the same @TotalServiceCharge, so after this
            // update the two charge columns hold equal values; the State='未处理' condition means the
            // statement changes no row once the order has moved to another state.
            string sql = @"update WareHouseOrderTicket set TotalQty=@TotalQty,TotalSaleAmount=@TotalSaleAmount,TotalDiscountAmount=@TotalSaleAmount,Note=@Note,
TotalServiceCharge=@TotalServiceCharge,TotalTrueServiceCharge=@TotalServiceCharge,TotalMoney=@TotalMoney,ModTime=@ModTime
where TicketCode=@TicketCode and CustomerCode=@CustomerCode and State='未处理'";
            // Every total arrives as a string and is converted with DataHelper.ToDecimal before
            // binding.
            SqlParameter[] param = {
                new SqlParameter("@TotalQty", DataHelper.ToDecimal(TotalQty)),
                new SqlParameter("@TotalSaleAmount", DataHelper.ToDecimal(TotalSaleAmount)),
                new SqlParameter("@Note", des ?? ""),
                new SqlParameter("@TotalServiceCharge", DataHelper.ToDecimal(TotalServiceCharge)),
                new SqlParameter("@TotalMoney", DataHelper.ToDecimal(TotalMoney)),
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@TicketCode", ticketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return new BathSqlModel { sql = sql, sps = param };
        }

        public BathSqlModel Post_wareHouseOrderTicketDetail_delete_ReturnBathSql(string ticketCode)
        {
            // The subquery limits the delete to tickets of the current customer code, so a ticket
            // code belonging to another tenant deletes nothing; every detail line of the ticket
            // goes at once.
            string sql = "delete from WareHouseOrderTicketDetail where TicketCode=@TicketCode and TicketCode in (select TicketCode from WareHouseOrderTicket where CustomerCode=@CustomerCode)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return new BathSqlModel { sql = sql, sps = param };
        }
        #endregion

        #region 订单与配送单查询
        /// <summary>
        /// Column list shared by the three order queries below; TotalQty is cast to float, so
        /// readers get a double rather than a decimal.
        /// </summary>
        private const string OrderListColumns = "TicketCode,AddDate,ClientNo,ClientName,Address,StoreNo,TicketType,CONVERT(float,TotalQty) as TotalQty,TotalSaleAmount,TotalServiceCharge,TotalMoney,State,PayState,PayIsFinish,ExpirationTime,AddName,Note";

        /// <summary>
        /// 主账号：客户全部订单
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_List_IsMain(string ClientNo)
        {
            string sql = "select " + OrderListColumns + " from WareHouseOrderTicket where ClientNo=@ClientNo and CustomerCode=@CustomerCode order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 子账号：自己下的订单
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_List(string Userid)
        {
            string sql = "select " + OrderListColumns + " from WareHouseOrderTicket where AddName=@AddName and CustomerCode=@CustomerCode order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@AddName", Userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 订单分页查询：ClientNo 不为空（主账号）查客户全部，否则查本人；日期含结束日；HandState 为空或“全部”不筛选
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_List_New(QueryClientOrderList m, string ClientNo)
        {
            List<SqlParameter> sps = new List<SqlParameter>();
            // The date range is half-open: BeginDate is cut to midnight and EndDate moved to
            // midnight of the next day, so BeginDate and EndDate both on day D select AddDate from
            // D 00:00 up to but not including D+1 00:00.
            string sql = "select " + OrderListColumns + " from WareHouseOrderTicket where CustomerCode=@CustomerCode and AddDate>=@BeginDate and AddDate<@EndDate ";
            sps.Add(new SqlParameter("@CustomerCode", _CustomerCode ?? ""));
            sps.Add(new SqlParameter("@BeginDate", DataHelper.ToDateTime(m.BeginDate).Date));
            sps.Add(new SqlParameter("@EndDate", DataHelper.ToDateTime(m.EndDate).Date.AddDays(1)));
            // Only the exact empty string selects the per-account branch; any other ClientNo
            // selects every order of that client.
            if (ClientNo != "")
            {
                sql += " and ClientNo=@ClientNo ";
                sps.Add(new SqlParameter("@ClientNo", ClientNo));
            }
            else
            {
                sql += " and AddName=@AddName ";
                sps.Add(new SqlParameter("@AddName", m.UserID ?? ""));
            }
            // A null, empty or '全部' HandState leaves the state unfiltered.
            if (!string.IsNullOrEmpty(m.HandState) && m.HandState != "全部")
            {
                sql += " and State=@State ";
                sps.Add(new SqlParameter("@State", m.HandState));
            }
            // Any OrderType other than '升序' sorts newest first.
            sql += m.OrderType == "升序" ? " order by AddDate asc" : " order by AddDate desc";
            // PageRow is a zero-based page number: PageRow 2 with PageSize 20 gives SkipPages an
            // offset of 40 and a size of 20; it is appended after ORDER BY so paging follows the
            // chosen sort.
            sql += SkipPages(m.PageRow * m.PageSize, m.PageSize);
            return SqlHelper.GetDataTable(sql, CommandType.Text, sps.ToArray());
        }

        /// <summary>
        /// Column list shared by the delivery-note queries; a null PayState is returned as an empty
        /// string.
        /// </summary>
        private const string OutListColumns = "TicketCode,OrderTicket,AddDate,ClientNo,ClientName,Address,CONVERT(float,TotalQty) as TotalQty,TotalDiscountAmount,TotalTrueServiceCharge,TotalMoney,ISNULL(PayState,'') PayState,OrderAcount,Note";

        /// <summary>
        /// 主账号：客户全部配送单
        /// </summary>
        public DataTable Get_WarehouseOutTicket_List_IsMain(string ClientNo)
        {
            string sql = "select " + OutListColumns + " from WarehouseOutTicket where ClientNo=@ClientNo and CustomerCode=@CustomerCode order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 子账号：自己订单生成的配送单
        /// </summary>
        public DataTable Get_WarehouseOutTicket_List(string Userid)
        {
            string sql = "select " + OutListColumns + " from WarehouseOutTicket where OrderAcount=@OrderAcount and CustomerCode=@CustomerCode order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@OrderAcount", Userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 未付款的配送单：主账号查客户全部，子账号查本人
        /// </summary>
        public DataTable Get_NotPay_List(string MajorSub, string ClientNo, string Userid)
        {
            // ISNULL on both PayState and IsPay counts notes with null markers as unpaid; a note
            // drops out as soon as either column reads '已支付'.
            string sql = "select " + OutListColumns + " from WarehouseOutTicket where CustomerCode=@CustomerCode and ISNULL(PayState,'')!='已支付' and ISNULL(IsPay,'')!='已支付' ";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["CustomerCode"] = _CustomerCode;
            // Only MajorSub '主' selects the whole client; any other value, including null, filters
            // by the ordering account.
            if (MajorSub == "主")
            {
                sql += " and ClientNo=@ClientNo";
                dic["ClientNo"] = ClientNo;
            }
            else
            {
                sql += " and OrderAcount=@OrderAcount";
                dic["OrderAcount"] = Userid ?? "";
            }
            sql += " order by AddDate desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dic));
        }
        #endregion
    }
}
