/*
 * Reads and writes the customer-facing data of one company: home notices and their read marks,
 * promotion themes and their goods, search history, goods details, common goods, the shopping
 * cart, a bookkeeping ledger, account addresses, registration applications and delivery tickets.
 * Each method builds a parameterized SQL text, puts an empty string in place of any null string
 * argument, and runs it through SqlHelper, returning a DataTable, a row count, or a bool from a
 * count. Most methods scope rows by the _CustomerCode field, but several take the company code as
 * an argument instead. Goods prices come from GoodsChangePriceInfView filtered by one area, which
 * is either passed in or looked up from the account through ClientAreaReturn. Check-then-write
 * pairs, such as the read marks and the cart, are separate calls: the caller runs the existence
 * check and then picks insert or update.
 */
using MySqlDAL.CommonModel;
using MySqlDAL.CustomerModel;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 客户端：首页公告、货盘、搜索、商品详情、常用货物、购物车、记账本、注册申请
    /// </summary>
    public partial class CustomerDAL
    {
        #region 首页公告
        /// <summary>
        /// 首页模板（未看过的）
        /// </summary>
        public DataTable Get_HomeNotice(string CustomerCode, string userid)
        {
            // Returns the enabled notices this user has not yet marked as read, ordered by Sort.
            // Once PhomeMainEditHtmlReadlyTable_insert records a notice for the user, that notice
            // drops out of this list.
            string sql = @"select ID,Type,htmlName,EditHtml,Sort from PhomeMainEditHtmlTable
where CustomerCode=@CustomerCode and IsEnable='是'
and ID not in (select MainEditID from PhomeMainEditHtmlReadlyTable where CustomerCode=@CustomerCode and userid=@userid)
order by Sort asc";
            // The company code comes from the argument here, not from the _CustomerCode field, so
            // the caller must pass it.
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@userid", userid ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Tells whether the user already has a read mark for this notice. Call it before
        /// PhomeMainEditHtmlReadlyTable_insert, because the insert does no such check itself.
        /// </summary>
        public bool PhomeMainEditHtmlReadlyTable_IsExist(string CustomerCode, string userid, string MainEditID)
        {
            string sql = "select count(*) from PhomeMainEditHtmlReadlyTable where CustomerCode=@CustomerCode and userid=@userid and MainEditID=@MainEditID";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@MainEditID", DataHelper.ToInt(MainEditID))
            };
            // The scalar count goes through DataHelper.ToInt and is compared with zero, so one or
            // more matching marks all give true.
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// Adds a read mark stamped with the current server time. Calling it twice for the same
        /// notice and user adds a second row; the NOT IN filter in Get_HomeNotice hides the notice
        /// either way.
        /// </summary>
        public void PhomeMainEditHtmlReadlyTable_insert(string CustomerCode, string userid, string MainEditID)
        {
            string sql = "insert into PhomeMainEditHtmlReadlyTable (CustomerCode,userid,MainEditID,ReadTime) values(@CustomerCode,@userid,@MainEditID,@ReadTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@MainEditID", DataHelper.ToInt(MainEditID)),
                new SqlParameter("@ReadTime", DateTime.Now)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 静态页面内容，Sign为AboutUs、ActiveProblem等
        /// </summary>
        public string GetHtmlContent(string customerCode, string Userid, string ModuleName, string Sign)
        {
            // Looks up one static HTML block by company, module name and Sign. The Userid argument
            // plays no part in the query.
            string sql = "select HtmlContent from HtmlContentTable where CustomerCode=@CustomerCode and ModuleName=@ModuleName and Sign=@Sign";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", customerCode ?? ""),
                new SqlParameter("@ModuleName", ModuleName ?? ""),
                new SqlParameter("@Sign", Sign ?? "")
            };
            DataTable dt = SqlHelper.GetDataTable(sql, CommandType.Text, param);
            // When no block is configured, the method returns an empty string rather than null, so
            // callers can render the result directly.
            if (dt.Rows.Count == 0)
            {
                return "";
            }
            // If several rows match, only the first row the query returns is used.
            return DataHelper.ToStringNew(dt.Rows[0][0]);
        }
        #endregion

        #region 货盘
        /// <summary>
        /// 货盘主题
        /// </summary>
        public DataTable Get_Phome_List_Batch(string userid)
        {
            // Lists the enabled promotion themes in Sort order for the company in _CustomerCode;
            // the userid argument is not used.
            string sql = "select ActivityTheme,Colour,GoodsNum from PhoneHomeBatchTable where CustomerCode=@CustomerCode and IsEnable='是' order by Sort asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 货盘主题下的商品（按账号所在区域的价格），取前Number个
        /// </summary>
        public DataTable Get_PhoneHome_List(string userid, string ActivityTheme, int Number)
        {
            // The inner join keeps only goods of the theme that are enabled and priced in the
            // user's area. The two left joins keep goods that have no picture or no rank price,
            // with null in those columns. SkipPages(0, Number) is appended after the order by, so
            // it applies to the sorted rows.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.ProportionValue,a.Note,b.PictureUrl,x.RankPrice from PhoneHomeBatchGoods as g
inner join GoodsChangePriceInfView as a on g.CustomerCode=a.CustomerCode and g.GoodsCode=a.GoodsCode
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where g.CustomerCode=@CustomerCode and g.ActivityTheme=@ActivityTheme and a.IsEnable='是' and a.Area=@Area
order by g.Sort asc" + SkipPages(0, Number);
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ActivityTheme", ActivityTheme ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(userid))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 搜索
        /// <summary>
        /// The parameter named _CustomerCode hides the class field inside this method, so the
        /// company code the caller passes is the one stored, not the field's value.
        /// </summary>
        public void InsertClientSearch(string _CustomerCode, string userid, string ConValueID)
        {
            // Each call adds a new row, even for a keyword searched before. Both history queries
            // below depend on these repeated rows: one for recency, the other for counting.
            string sql = "insert into ClientSearchRecord (CustomerCode,Userid,KeyWord,SearchTime) values(@CustomerCode,@Userid,@KeyWord,@SearchTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Userid", userid ?? ""),
                new SqlParameter("@KeyWord", ConValueID ?? ""),
                new SqlParameter("@SearchTime", DateTime.Now)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Unlike the detail and cart queries, the area comes from the caller (ClientArea) rather
        /// than from ClientAreaReturn. Userid is not used.
        /// </summary>
        public DataTable Get_GoodsBy_Serach(string Userid, string KeyWord, string customerCode, string ClientArea)
        {
            // A goods row matches when the keyword appears anywhere in its name or in its KeyWord
            // column. An empty keyword becomes the pattern '%%', which matches every non-null
            // name, so all enabled goods in the area are returned.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.ProportionValue,a.Note,b.PictureUrl from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是'
and (a.GoodsName like '%'+@KeyWord+'%' or a.KeyWord like '%'+@KeyWord+'%')
order by a.GoodsName asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", customerCode ?? ""),
                new SqlParameter("@Area", ClientArea ?? ""),
                new SqlParameter("@KeyWord", KeyWord ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 本人最近搜索的10个关键字
        /// </summary>
        public DataTable Get_History_SerachKeyWord(string Userid, string customerCode)
        {
            // Grouping by KeyWord returns each keyword once. Ordering by MAX(SearchTime) puts the
            // keyword searched most recently first, even if it was also searched long ago, and
            // SkipPages(0, 10) then keeps ten.
            string sql = "select KeyWord from ClientSearchRecord where CustomerCode=@CustomerCode and Userid=@Userid group by KeyWord order by MAX(SearchTime) desc" + SkipPages(0, 10);
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", customerCode ?? ""),
                new SqlParameter("@Userid", Userid ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 公司内搜索最多的10个关键字
        /// </summary>
        public DataTable Get_History_SerachKeyWord(string customerCode)
        {
            // Same grouping over all users of the company, ordered by how many search rows each
            // keyword has. A keyword searched 7 times comes before one searched 3 times.
            string sql = "select KeyWord from ClientSearchRecord where CustomerCode=@CustomerCode group by KeyWord order by COUNT(*) desc" + SkipPages(0, 10);
            SqlParameter[] param = { new SqlParameter("@CustomerCode", customerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 商品详情、常用货物
        /// <summary>
        /// Returns the goods row priced for the user's area. Unlike the list queries there is no
        /// IsEnable filter, so a disabled goods item still shows here. The table is empty when the
        /// goods has no price row for that area.
        /// </summary>
        public DataTable Get_Goods_list_Page(string userid, string GoodsCode)
        {
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.KeyWord,a.Rank,a.ProportionValue,a.Note,b.PictureUrl from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode and a.GoodsCode=@GoodsCode and a.Area=@Area";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(userid))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public bool GoodsIsExistInCommGoods(string userid, string GoodsCode)
        {
            // Delegates to GoodDAL, copying this object's company code so the check runs against
            // the same company.
            return new GoodDAL() { _CustomerCode = _CustomerCode }.GoodsIsExistInCommGoods(userid, GoodsCode);
        }

        /// <summary>
        /// Returns the number of rows deleted; 0 means the goods was not in this account's common
        /// goods.
        /// </summary>
        public int Post_ClientCommonGoods_delete(string accountNo, string GoodsCode)
        {
            string sql = "delete from ClientCommonGoods where AccountNo=@AccountNo and GoodsCode=@GoodsCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", accountNo ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 账号所在区域上架、且还不在常用货物中的商品
        /// </summary>
        public DataTable Get_AllGoodsNotInCommonGoods_byAccountNo(string AccountNO)
        {
            // Lists enabled goods in the account's area that the account has not yet added to
            // ClientCommonGoods, sorted by category name and then goods name.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,b.PictureUrl from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode and a.IsEnable='是' and a.Area=@Area
and a.GoodsCode not in (select GoodsCode from ClientCommonGoods where AccountNo=@AccountNo and CustomerCode=@CustomerCode)
order by a.CategoryName asc,a.GoodsName asc";
            // The same account number does two jobs: it selects the common-goods rows to exclude,
            // and through ClientAreaReturn it selects the price area.
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AccountNo", AccountNO ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(AccountNO))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 购物车
        /// <summary>
        /// Checks whether this goods is already in the user's cart. The caller uses the answer to
        /// choose between Post_ClientPurchaseCarTable_insert and
        /// Post_ClientPurchaseCarTable_Update.
        /// </summary>
        public bool Get_ClientPurchaseCarTable_SingleIsExist(string useid, string GoodsCode)
        {
            string sql = "select count(*) from ClientPurchaseCarTable where CustomerCode=@CustomerCode and userid=@userid and GoodsCode=@GoodsCode";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@userid", useid ?? ""),
                new SqlParameter("@GoodsCode", GoodsCode ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param)) > 0;
        }

        /// <summary>
        /// Adds one cart line stamped with the current time. AddTime later sets the cart's display
        /// order.
        /// </summary>
        public int Post_ClientPurchaseCarTable_insert(string useid, GoodsDetailsModel model)
        {
            string sql = @"insert into ClientPurchaseCarTable (CustomerCode,userid,GoodsCode,SpecificationID,GoodsName,DictContent,SalePrice,BuyNumber,AddTime)
values(@CustomerCode,@userid,@GoodsCode,@SpecificationID,@GoodsName,@DictContent,@SalePrice,@BuyNumber,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@userid", useid ?? ""),
                new SqlParameter("@GoodsCode", model.GoodsCode ?? ""),
                new SqlParameter("@SpecificationID", model.DictCode ?? ""),
                new SqlParameter("@GoodsName", model.GoodsName ?? ""),
                new SqlParameter("@DictContent", model.DictContent ?? ""),
                new SqlParameter("@SalePrice", model.SalePrice),
                new SqlParameter("@BuyNumber", model.BuyNumber),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Overwrites BuyNumber and SalePrice instead of adding to them. To add 2 to a line that
        /// already holds 3, the caller must pass 5.
        /// </summary>
        public int Post_ClientPurchaseCarTable_Update(string useid, GoodsDetailsModel model)
        {
            string sql = "update ClientPurchaseCarTable set BuyNumber=@BuyNumber,SalePrice=@SalePrice where CustomerCode=@CustomerCode and userid=@userid and GoodsCode=@GoodsCode";
            SqlParameter[] param = {
                new SqlParameter("@BuyNumber", model.BuyNumber),
                new SqlParameter("@SalePrice", model.SalePrice),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@userid", useid ?? ""),
                new SqlParameter("@GoodsCode", model.GoodsCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 购物车商品，按账号所在区域的现价
        /// </summary>
        public DataTable Get_ClientPurchaseCarTable_SingleCustomerInfo(string useid)
        {
            // Cart lines are joined to the price view for the user's area and filtered on
            // IsEnable. Lines whose goods are disabled or unpriced there disappear from the result
            // but stay in the table. The price shown is the current SaleNewPrice, not the
            // SalePrice stored with the line.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.KeyWord,a.Rank,a.ProportionValue,a.Note,b.PictureUrl,c.BuyNumber from ClientPurchaseCarTable as c
inner join GoodsChangePriceInfView as a on c.CustomerCode=a.CustomerCode and c.GoodsCode=a.GoodsCode
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where c.CustomerCode=@CustomerCode and c.userid=@userid and a.IsEnable='是' and a.Area=@Area
order by c.AddTime asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@userid", useid ?? ""),
                new SqlParameter("@Area", ClientAreaReturn(useid))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 记账本
        /// <summary>
        /// 一个月的记账记录，month如 2024-05
        /// </summary>
        public DataTable ClientPurchaseMoneyRecordBySignleDay(string month, string ClientNoINfo)
        {
            // The month text is parsed by DataHelper.ToDateTime, and only its year and month are
            // kept.
            DateTime d = DataHelper.ToDateTime(month);
            // The range starts at the first day of that month and ends, exclusively, at the first
            // day of the next month through AddMonths(1). A December value therefore ends on the
            // first of January of the following year, and a parsed day such as the 17th still
            // covers the whole month.
            DateTime begin = new DateTime(d.Year, d.Month, 1);
            string sql = @"select ID,TicketCodeDate,CustomerName,AllMoney,AccountNo,AccountName from ClientMoneyRecord
where CustomerCode=@CustomerCode and ClientNo=@ClientNo and TicketCodeDate>=@BeginDate and TicketCodeDate<@EndDate
order by TicketCodeDate desc,ID desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNoINfo ?? ""),
                new SqlParameter("@BeginDate", begin),
                new SqlParameter("@EndDate", begin.AddMonths(1))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Records one ledger entry. The date and amount arrive as strings and are converted by
        /// DataHelper before binding; AddTime is the server's current time.
        /// </summary>
        public int Post_ClientMoneyRecord_insert(string TicketCodeDate, string CustomerName, string allMoney, string ClientNoINfo, string ClientNamenINfo, string AccountNo, string AccountNameNamenINfo)
        {
            string sql = @"insert into ClientMoneyRecord (CustomerCode,TicketCodeDate,CustomerName,AllMoney,ClientNo,ClientName,AccountNo,AccountName,AddTime)
values(@CustomerCode,@TicketCodeDate,@CustomerName,@AllMoney,@ClientNo,@ClientName,@AccountNo,@AccountName,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@TicketCodeDate", DataHelper.ToDateTime(TicketCodeDate)),
                new SqlParameter("@CustomerName", CustomerName ?? ""),
                new SqlParameter("@AllMoney", DataHelper.ToDecimal(allMoney)),
                new SqlParameter("@ClientNo", ClientNoINfo ?? ""),
                new SqlParameter("@ClientName", ClientNamenINfo ?? ""),
                new SqlParameter("@AccountNo", AccountNo ?? ""),
                new SqlParameter("@AccountName", AccountNameNamenINfo ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家记过账的收款人
        /// </summary>
        public DataTable Get_ClientRecordCustomerList(string ClientNoINfo)
        {
            // Grouping by CustomerName returns each payee once, in name order, for the ledger
            // owner ClientNoINfo.
            string sql = "select CustomerName from ClientMoneyRecord where CustomerCode=@CustomerCode and ClientNo=@ClientNo group by CustomerName order by CustomerName asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNoINfo ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_ClientRecord_ByID(string ID)
        {
            // Fetches one ledger entry by numeric ID. The company condition keeps an ID from
            // another company from matching.
            string sql = "select * from ClientMoneyRecord where ID=@ID and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ID", DataHelper.ToInt(ID)),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public int Post_clientRecord_Delete(string ID)
        {
            // Returns rows deleted; 0 when the ID does not exist under this company.
            string sql = "delete from ClientMoneyRecord where ID=@ID and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ID", DataHelper.ToInt(ID)),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 账号
        /// <summary>
        /// 与该账号同一商家的所有账号及地址（账号没有填的取商家的）
        /// </summary>
        public DataTable Get_Client_AddressByAccount(string accountNo)
        {
            // The subquery finds the ClientNo of the given account, and the outer query lists
            // every account under that merchant. For address, name and area, ISNULL takes the
            // account's own value and falls back to the merchant's ClientInfo value when the
            // account's value is null. An unknown account number yields an empty table.
            string sql = @"select a.AccountNo,a.MajorSub,ISNULL(a.Address,b.Address) as Address,a.ClientNo,ISNULL(a.ClientName,b.ClientName) as ClientName,b.TelNo,ISNULL(a.ClientArea,b.ClientArea) as ClientArea from ClientAccountInfo as a
left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where a.CustomerCode=@CustomerCode and a.ClientNo in (select ClientNo from ClientAccountInfo where AccountNo=@AccountNo and CustomerCode=@CustomerCode)
order by a.MajorSub asc,a.AccountNo asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AccountNo", accountNo ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家账号绑定微信；DominName 只记在日志里
        /// </summary>
        public int Post_SysUser_BindOpenid(string openid, string userid, string DominName)
        {
            // Stores the openid on the account row and returns the number of rows updated, 0 when
            // the account is not found under this company. DominName is not used in this method.
            string sql = "update ClientAccountInfo set Openid=@Openid where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Openid", openid ?? ""),
                new SqlParameter("@AccountNo", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 注册申请
        /// <summary>
        /// Returns the raw number of applications with this openid rather than a bool, so callers
        /// can tell whether an application exists.
        /// </summary>
        public int ClientApplyIsExist(ClientApplayCheckTableModel model)
        {
            string sql = "select count(*) from ClientApplayCheckTable where CustomerCode=@CustomerCode and ApplayOpenid=@ApplayOpenid";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ApplayOpenid", model.ApplayOpenid ?? "")
            };
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        public int Post_ClientApply_Update(ClientApplayCheckTableModel model)
        {
            // Overwrites every listed field of the application picked by ID and company, including
            // CheckState and ApplayTime, which are stored as the strings given.
            string sql = @"update ClientApplayCheckTable set ClientName=@ClientName,ClientArea=@ClientArea,ClientAddress=@ClientAddress,ClientTel=@ClientTel,
ClientTelPerson=@ClientTelPerson,ApplayTime=@ApplayTime,CheckState=@CheckState,RecommenderID=@RecommenderID,RecommenderType=@RecommenderType
where ID=@ID and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientName", model.ClientName ?? ""),
                new SqlParameter("@ClientArea", model.ClientArea ?? ""),
                new SqlParameter("@ClientAddress", model.ClientAddress ?? ""),
                new SqlParameter("@ClientTel", model.ClientTel ?? ""),
                new SqlParameter("@ClientTelPerson", model.ClientTelPerson ?? ""),
                new SqlParameter("@ApplayTime", model.ApplayTime ?? ""),
                new SqlParameter("@CheckState", model.CheckState ?? ""),
                new SqlParameter("@RecommenderID", model.RecommenderID ?? ""),
                new SqlParameter("@RecommenderType", model.RecommenderType),
                new SqlParameter("@ID", DataHelper.ToInt(model.ID)),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按openid或申请ID查申请，openid为空时按unionid查
        /// </summary>
        public DataTable Get_ClientApplayInfo(string openidOrID, string Unionid)
        {
            // Returns the newest application first, since both branches end with order by ID desc.
            string sql = "select * from ClientApplayCheckTable where CustomerCode=@CustomerCode";
            SqlParameter[] param;
            // A non-empty first argument may be either an openid or a numeric application ID, so
            // both are tried in one query.
            if (!string.IsNullOrEmpty(openidOrID))
            {
                int id;
                // If the text is not an integer, TryParse leaves id at 0. For example, "abc"
                // searches ApplayOpenid='abc' or ID=0, and "42" searches ApplayOpenid='42' or
                // ID=42.
                int.TryParse(openidOrID, out id);
                sql += " and (ApplayOpenid=@openid or ID=@ID) order by ID desc";
                param = new SqlParameter[] {
                    new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                    new SqlParameter("@openid", openidOrID),
                    new SqlParameter("@ID", id)
                };
            }
            else
            {
                // Only when the first argument is null or empty does the lookup switch to
                // ApplayUnionID.
                sql += " and ApplayUnionID=@UnionID order by ID desc";
                param = new SqlParameter[] {
                    new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                    new SqlParameter("@UnionID", Unionid ?? "")
                };
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 该openid的申请要通知的业务员（负责申请区域的）
        /// </summary>
        public DataTable Get_ClientApplySendMsg_AimUser(string openid)
        {
            // Returns one row per worker assigned in WorkerAreaInf to the application's area who
            // also has a SysUser row. An area with two workers gives two rows. An application
            // whose area has no worker gives no rows, even though the application exists.
            string sql = @"select a.ID,a.ClientName,a.ClientTel,a.ClientTelPerson,a.ClientAddress,a.ApplayTime,b.woId,c.TrueName as woname,c.Openid from ClientApplayCheckTable as a
inner join WorkerAreaInf as b on a.CustomerCode=b.CustomerCode and a.ClientArea=b.Area
inner join SysUser as c on b.CustomerCode=c.CustomerCode and b.woId=c.UserName
where a.CustomerCode=@CustomerCode and a.ApplayOpenid=@openid";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@openid", openid ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 提货单
        public DataTable Get_WarehouseOutTicket_List_Today(string ClientNo, string beginDate, string endDate)
        {
            // Lists the merchant's delivery tickets with AddDate in a span that includes both end
            // days, newest first.
            string sql = @"select TicketCode,ClientNo,ClientName,Address,TotalQty,TotalMoney,OrderTicketTime,AddDate,PayState,IsDisepatch from WarehouseOutTicket
where CustomerCode=@CustomerCode and ClientNo=@ClientNo and AddDate>=@BeginDate and AddDate<@EndDate order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@BeginDate", DataHelper.ToDateTime(beginDate).Date),
                new SqlParameter("@EndDate", DataHelper.ToDateTime(endDate).Date.AddDays(1))
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_WarehouseOutTicketDetail_List_Today(string TicketCode)
        {
            // The detail rows are filtered on the company through the join to the ticket header,
            // whose CustomerCode is checked. Lines come back in ID order.
            string sql = @"select a.ID,a.GoodsCode,a.GoodsName,a.DictContent,a.Quantity,a.DiscountPrice,a.DiscountAmount from WarehouseOutTicketDetail as a
inner join WarehouseOutTicket as b on a.TicketCode=b.TicketCode
where b.CustomerCode=@CustomerCode and a.TicketCode=@TicketCode order by a.ID asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion
    }
}
