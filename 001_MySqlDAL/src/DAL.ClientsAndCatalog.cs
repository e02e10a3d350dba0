/*
 * Sales-side data access for one company: areas, channels and categories, the goods catalogue with
 * area prices, client records, accounts and pictures, coupons, orders placed on a client's behalf,
 * and order lists. Each method binds parameters with an empty string in place of null and runs the
 * SQL through SqlHelper or GetScalar. Methods with optional filters start from a base query,
 * append " and ..." clauses with matching parameters to a list, and add the order by last,
 * followed by SkipPages when paging is requested. Empty values, and the word 全部 where it is
 * checked, mean no filter. Date spans are delegated to DateRange, either directly or through
 * AddOrderFilter. Most queries use the _CustomerCode field, though some take the company code as
 * an argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MySqlDAL.Model;

namespace MySqlDAL
{
    /// <summary>
    /// 销售端：公司配置、商品目录、客户资料与账号、优惠券、代下单、订单查询
    /// </summary>
    public partial class DAL
    {
        #region 公司配置
        /// <summary>
        /// 商品地区列表（各地区有各自的价格）
        /// </summary>
        public DataTable Get_CustomerArea(string userid)
        {
            // The userid argument is not used; the area list comes from the company in
            // _CustomerCode, sorted by name.
            string sql = "select Area  from AreaInf where CustomerCode=@CustomerCode order by Area asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 所有地区及其是否可下单
        /// </summary>
        public DataTable Get_AreaInfo(string userid)
        {
            // Same source as Get_CustomerArea but also returns IsEnable and Note for each area;
            // userid is again unused.
            string sql = "select Area,IsEnable,Note  from AreaInf where CustomerCode=@CustomerCode order by Area asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 渠道（商家所属的大分类）列表；strwhere 为名称关键字，空为全部
        /// </summary>
        public DataTable Get_Channel_list(string strwhere, string userid)
        {
            // Columns are renamed to ChannelID and ChannelName, so callers read channel names even
            // though the rows come from ParentGoodsCategory.
            string sql = "select ParentCagegoryID as ChannelID,ParentCagegoryName as ChannelName  from ParentGoodsCategory where IsEnable='是' and CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            // The name filter is added only for a non-empty strwhere, and its parameter is added
            // in the same step so the SQL and the list always match.
            if (!string.IsNullOrEmpty(strwhere))
            {
                sql += " and ParentCagegoryName like '%'+@strwhere+'%'";
                param.Add(new SqlParameter("@strwhere", strwhere));
            }
            // The order by must come after every optional filter, because the filters are appended
            // as plain " and" text.
            sql += " order by FirstSort asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 销售人员信息及所属公司
        /// </summary>
        public DataTable Get_SysUser_info(string userid)
        {
            // The left join still returns the user row when the company has no Customer row, with
            // CustomerName null. The query is limited to users of the current company.
            string sql = @"select a.UserName,a.TrueName,a.UserType,a.Tel,a.CustomerCode,b.CustomerName  from SysUser as a
left join Customer as b on a.CustomerCode=b.CustomerCode
where a.UserName=@UserName and a.CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@UserName", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 商品目录
        /// <summary>
        /// 二级分类，按大分类；CustomerCode 由调用方给出
        /// </summary>
        public DataTable Get_GoodsCategory_list(string ParentCagegoryName, string CustomerCode)
        {
            // ISNULL(SecondSort,100) gives unsorted categories a position of 100. With sorts 5,
            // null and 200, the order is 5, then the null one, then 200.
            string sql = "select CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName  from GoodsCategory where CustomerCode=@CustomerCode and ParentCagegoryName=@ParentCagegoryName and IsEnable='是' order by ISNULL(SecondSort,100) asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@ParentCagegoryName", ParentCagegoryName ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 三级分类，按二级分类
        /// </summary>
        public DataTable Get_ThirdGoodsCategory_list(string CagegoryID, string CustomerCode)
        {
            // Third-level categories use the same rule: a null ThirdSort is ordered as 100.
            string sql = "select ThirdCagegoryID,ThirdCategoryName,CagegoryID  from ThirdGoodsCategory where CustomerCode=@CustomerCode and CagegoryID=@CagegoryID and IsEnable='是' order by ISNULL(ThirdSort,100) asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@CagegoryID", CagegoryID ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 地区价格的商品列表；大分类、关键字（货物名或关键词）为空时不筛选
        /// </summary>
        public DataTable Get_AllGoods(string ParentCagegoryName, string area, string CustomerCode, string SearchWord)
        {
            // The parent category name goes into the private overload's type slot. No second-level
            // name is passed, and PageSize 0 means the full list with no paging; only the search
            // word is extra.
            return Get_AllGoods_xcx("", area, CustomerCode, ParentCagegoryName, "", 0, 0, SearchWord);
        }

        /// <summary>
        /// 小程序：地区价格的商品列表，按大分类（type）、二级分类名；PageSize 为0时不分页（PageRow 从0起）
        /// </summary>
        public DataTable Get_AllGoods_xcx(string userid, string area, string CustomerCode, string type, string CategoryName, int PageRow, int PageSize)
        {
            // With seven arguments this public overload is chosen, and it forwards an empty search
            // word, so no keyword filter is applied.
            return Get_AllGoods_xcx(userid, area, CustomerCode, type, CategoryName, PageRow, PageSize, "");
        }

        private DataTable Get_AllGoods_xcx(string userid, string area, string CustomerCode, string type, string CategoryName, int PageRow, int PageSize, string SearchWord)
        {
            // Only enabled goods priced for the given area are listed. The left join keeps goods
            // without a picture, with PictureUrl null.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.KeyWord,a.Rank,a.ProportionValue,a.Note,b.PictureUrl  from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是'";
            List<SqlParameter> param = new List<SqlParameter>
            {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@Area", area ?? "")
            };
            // Each filter is applied only when its value is non-empty. An empty type and category
            // name list every enabled goods in the area.
            if (!string.IsNullOrEmpty(type))
            {
                sql += " and a.ParentCagegoryName=@ParentCagegoryName";
                param.Add(new SqlParameter("@ParentCagegoryName", type));
            }
            if (!string.IsNullOrEmpty(CategoryName))
            {
                sql += " and a.CategoryName=@CategoryName";
                param.Add(new SqlParameter("@CategoryName", CategoryName));
            }
            if (!string.IsNullOrEmpty(SearchWord))
            {
                // A goods row matches when the search word appears anywhere in its name or its
                // KeyWord column.
                sql += " and (a.GoodsName like '%'+@SearchWord+'%' or a.KeyWord like '%'+@SearchWord+'%')";
                param.Add(new SqlParameter("@SearchWord", SearchWord));
            }
            sql += " order by a.CagegoryID asc,a.GoodsName asc";
            // PageRow counts pages from 0, so it is multiplied by the page size before being
            // passed on. PageRow 2 with PageSize 20 passes 40 and 20 to SkipPages, that is, the
            // third page. The stable sort on category and name comes before it.
            if (PageSize > 0)
            {
                sql += SkipPages(PageRow * PageSize, PageSize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 小程序：某地区某大分类下有商品的二级分类，同 GoodDAL.GetGoodsCategoryByArea
        /// </summary>
        public DataTable Get_CategoryNamelistByArea_xcx(string area, string ParentCagegoryName)
        {
            // Delegates to GoodDAL, carrying this object's company code.
            return new GoodDAL { _CustomerCode = _CustomerCode }.GetGoodsCategoryByArea(area, ParentCagegoryName);
        }

        /// <summary>
        /// 小程序：某地区商家常购货物的二级分类（有重复，调用方去重）
        /// </summary>
        public DataTable Get_CategoryNamelistByCommon_xcx(string area)
        {
            // Returns one row per common-goods entry of every client in the area. A category
            // shared by many clients repeats, and the query itself does not remove duplicates.
            string sql = @"select a.CagegoryID,a.CategoryName  from ClientComGoodsView as a
inner join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where a.CustomerCode=@CustomerCode and b.ClientArea=@Area and a.IsEnable='是'";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Area", area ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 货物基础资料（AllBaseGoodsModel）；GoodsCode 为空时全部
        /// </summary>
        public DataTable Get_AllBaseGoods(string GoodsCode)
        {
            // Passing empty parent-category and name filters makes this a lookup by goods code
            // only. An empty code returns all goods of the company.
            return Get_AllBaseGoods(GoodsCode, "", "");
        }

        /// <summary>
        /// 小程序：货物基础资料，按大分类（type）和货物名关键字（name），为空时不筛选
        /// </summary>
        public DataTable Get_AllBaseGoods_xcx(string type, string name)
        {
            // Passing an empty goods code leaves only the category and name filters.
            return Get_AllBaseGoods("", type, name);
        }

        private DataTable Get_AllBaseGoods(string GoodsCode, string ParentCagegoryName, string GoodsName)
        {
            // Reads the Goods table directly rather than the area price view, so there is no area
            // filter and disabled goods are included, with IsEnable returned as a column.
            // SaleNewPrice is returned as SalePrice and Rank as sortName. A null ProportionValue
            // becomes 1 and is converted to int, and a null Note becomes an empty string.
            string sql = @"select a.CagegoryID,a.CategoryName,a.SupplierNo,a.SupplierName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice as SalePrice,
a.Rank as sortName,a.keyWord,CONVERT(int,ISNULL(a.ProportionValue,1)) as ProportionValue,b.PictureUrl,ISNULL(a.Note,'') as Note,a.ThirdCagegoryID,a.ThirdCategoryName,
a.IsEnable,a.ParentCagegoryID,a.ParentCagegoryName  from Goods as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            if (!string.IsNullOrEmpty(GoodsCode))
            {
                sql += " and a.GoodsCode=@GoodsCode";
                param.Add(new SqlParameter("@GoodsCode", GoodsCode));
            }
            if (!string.IsNullOrEmpty(ParentCagegoryName))
            {
                sql += " and a.ParentCagegoryName=@ParentCagegoryName";
                param.Add(new SqlParameter("@ParentCagegoryName", ParentCagegoryName));
            }
            if (!string.IsNullOrEmpty(GoodsName))
            {
                // The goods name is a partial match, while the goods code and parent category name
                // are exact matches.
                sql += " and a.GoodsName like '%'+@GoodsName+'%'";
                param.Add(new SqlParameter("@GoodsName", GoodsName));
            }
            sql += " order by a.ParentCagegoryID asc,a.CagegoryID asc,a.GoodsName asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 批量处理：启用的全部货物
        /// </summary>
        public DataTable Get_AllGoodsNew()
        {
            // Converting SaleNewPrice to float gives callers a floating-point column instead of
            // the column's stored type.
            string sql = @"select GoodsCode,GoodsName,DictCode,DictContent,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,CONVERT(float,SaleNewPrice) as SaleNewPrice  from Goods
where CustomerCode=@CustomerCode and IsEnable='是' order by GoodsName asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 批量处理：启用的全部货物及供应商、取货地址、图片
        /// </summary>
        public DataTable Get_AllGoodsAndSubsidiaryInfo()
        {
            // The left joins keep goods that have no supplier row or no picture, with GoodsAddress
            // or PictureUrl null.
            string sql = @"select a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.CagegoryID,a.CategoryName,a.ParentCagegoryID,a.ParentCagegoryName,CONVERT(float,a.SaleNewPrice) as SaleNewPrice,
a.SupplierNo,a.SupplierName,b.GoodsAddress,c.PictureUrl  from Goods as a
left join SupplierInfo as b on a.CustomerCode=b.CustomerCode and a.SupplierNo=b.SupplierNo
left join GoodsPictureInfSingleView_yas as c on a.CustomerCode=c.CustomerCode and a.GoodsCode=c.GoodsCode
where a.CustomerCode=@CustomerCode and a.IsEnable='是' order by a.GoodsName asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 修改订单：订单地区、某大分类下的商品，带订单中已订数量（BuyNumber）与成交价
        /// </summary>
        public DataTable Get_Goods_list_By_ParentCagegoryName_OrderUpdate(string ParentCagegoryName, string ticketcode, string userid)
        {
            // Lists every enabled goods of the parent category at the order's area price. The
            // detail join has the ticket code in its ON clause, so goods not yet on the order
            // still appear with BuyNumber 0 and DiscountPrice equal to the current SaleNewPrice.
            // The area comes from the order header through a subquery; an unknown ticket gives
            // null there, so no rows match. The userid argument is not used.
            string sql = @"select a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,a.SaleNewPrice,a.ProportionValue,
ISNULL(d.DiscountPrice,a.SaleNewPrice) as DiscountPrice,ISNULL(d.Quantity,0) as BuyNumber  from GoodsChangePriceInfView as a
left join WareHouseOrderTicketDetail as d on d.TicketCode=@TicketCode and a.GoodsCode=d.GoodsCode
where a.CustomerCode=@CustomerCode and a.IsEnable='是' and a.ParentCagegoryName=@ParentCagegoryName
and a.Area=(select ClientArea from WareHouseOrderTicket where TicketCode=@TicketCode and CustomerCode=@CustomerCode)
order by a.CagegoryID asc,a.GoodsName asc";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", ticketcode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ParentCagegoryName", ParentCagegoryName ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        #region 客户资料与账号
        public bool Get_ClientInfo_IsExist(string ClientName, string userid)
        {
            string sql = "select count(*)  from ClientInfo where ClientName=@ClientName and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientName", ClientName ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            // Checks for a duplicate client name within the company. The scalar result goes
            // through DataHelper.ToInt and is compared with zero; userid is not used.
            return DataHelper.ToInt(GetScalar(sql, param)) > 0;
        }

        public DataTable Get_ClientInfo_ByTel(string TelNo)
        {
            // Can return several clients when more than one has the same phone number.
            string sql = "select ClientNo,ClientName  from ClientInfo where TelNo=@TelNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@TelNo", TelNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_ClientInfo_Single(string ClientNo)
        {
            // Returns every column of the client row, or an empty table when the number is unknown
            // in this company.
            string sql = "select *  from ClientInfo where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 审核中（销售新建）的客户，限该销售负责的地区
        /// </summary>
        public DataTable Get_ClientInfo_list(string userid)
        {
            // Lists newly added clients marked IsNewAdd='是' whose area is one of those assigned to
            // this salesperson in WorkerAreaInf, newest first.
            string sql = @"select ClientNo,ClientName,ClientArea,Address,TelPerson,TelNo,ResponsiblePersonName,AddUserName,AddDate  from ClientInfo
where CustomerCode=@CustomerCode and IsNewAdd='是' and ClientArea in (select Area from WorkerAreaInf where woId=@Userid and CustomerCode=@CustomerCode)
order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Userid", userid ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 该销售负责的客户；clientName 为空时不筛选，pagessize 为0时不分页（SkipSize 为跳过条数）
        /// </summary>
        public DataTable Get_ClientInfo_List_To_Display(string user, string clientName, int SkipSize, int pagessize)
        {
            // Clients are matched by ResponsiblePersonName against the salesperson's TrueName, not
            // the login name. If the user is not found, the subquery is null and no rows come
            // back. If it finds more than one SysUser row, SQL Server raises an error.
            string sql = @"select ClientNo,ClientName,ClientArea,Address,TelPerson,TelNo,LongitudeAndLatitude,ResponsiblePersonName,IsEnable,PurchasingCycle,DeliveryLineBaseID,Note  from ClientInfo
where CustomerCode=@CustomerCode and ResponsiblePersonName=(select TrueName from SysUser where UserName=@UserName and CustomerCode=@CustomerCode)";
            List<SqlParameter> param = new List<SqlParameter>
            {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@UserName", user ?? "")
            };
            if (!string.IsNullOrEmpty(clientName))
            {
                sql += " and ClientName like '%'+@ClientName+'%'";
                param.Add(new SqlParameter("@ClientName", clientName));
            }
            sql += " order by ClientNo asc";
            // SkipSize is passed on as it is, not multiplied like PageRow in the other list
            // methods. Page 3 of 20 rows therefore needs SkipSize 40.
            if (pagessize > 0)
            {
                sql += SkipPages(SkipSize, pagessize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 管理端客户列表：负责人、地区、客户、电话（模糊）、是否拜访过（是/否）；空或“全部”不筛选，PageRow 从0起
        /// </summary>
        public DataTable Get_ClientInfo_List_To_Display_New(string XsUserTrueName, string Area, string ClientNo, string TelNo, string IsVis, int PageRow, int PageSize)
        {
            string sql = @"select ClientNo,ClientName,ClientArea,Address,TelPerson,TelNo,LongitudeAndLatitude,ResponsiblePersonName,IsEnable,PurchasingCycle,DeliveryLineBaseID,Note,AddDate  from ClientInfo
where CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            // The word 全部 is treated like an empty value for the salesperson and area filters.
            if (!string.IsNullOrEmpty(XsUserTrueName) && XsUserTrueName != "全部")
            {
                sql += " and ResponsiblePersonName=@ResponsiblePersonName";
                param.Add(new SqlParameter("@ResponsiblePersonName", XsUserTrueName));
            }
            if (!string.IsNullOrEmpty(Area) && Area != "全部")
            {
                sql += " and ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", Area));
            }
            // The client number is an exact match, while the phone number below is a partial
            // match.
            if (!string.IsNullOrEmpty(ClientNo))
            {
                sql += " and ClientNo=@ClientNo";
                param.Add(new SqlParameter("@ClientNo", ClientNo));
            }
            if (!string.IsNullOrEmpty(TelNo))
            {
                sql += " and TelNo like '%'+@TelNo+'%'";
                param.Add(new SqlParameter("@TelNo", TelNo));
            }
            // 是 keeps clients with at least one row in ClientVisitBySalesPerson, 否 keeps clients
            // with none, and any other value adds no visit filter. The correlated subquery matches
            // on both company and client number.
            if (IsVis == "是" || IsVis == "否")
            {
                sql += (IsVis == "是" ? " and" : " and not") + " exists (select 1 from ClientVisitBySalesPerson as v where v.CustomerCode=ClientInfo.CustomerCode and v.ClientNo=ClientInfo.ClientNo)";
            }
            sql += " order by ClientNo asc";
            if (PageSize > 0)
            {
                sql += SkipPages(PageRow * PageSize, PageSize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        public int Update_Clinent_LongitudeAndLatitude(string ClientNo, string LongitudeAndLatitude)
        {
            // Returns rows updated; 0 when the client number is not found in this company.
            string sql = "update ClientInfo set LongitudeAndLatitude=@LongitudeAndLatitude where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@LongitudeAndLatitude", LongitudeAndLatitude ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 新建商家时记录所属渠道
        /// </summary>
        public void Post_ClinetChannel_insert(string CustomerCode, ClientInfoModel clientInfo, string XSUserName)
        {
            // Uses the company code argument rather than the field. Every call adds a new row, so
            // calling it twice for one client records the channel twice.
            string sql = "insert into ClientParentGoodsCategory(CustomerCode,ClientNo,ParentCagegoryID,ParentCagegoryName,AddUser,AddTime) values(@CustomerCode,@ClientNo,@ParentCagegoryID,@ParentCagegoryName,@AddUser,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@ClientNo", clientInfo.ClientNo ?? ""),
                new SqlParameter("@ParentCagegoryID", clientInfo.ChannelID ?? ""),
                new SqlParameter("@ParentCagegoryName", clientInfo.ChannelName ?? ""),
                new SqlParameter("@AddUser", XSUserName ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家照片地址，没有为""
        /// </summary>
        public string Get_ClientPicture(string ClientNo, string userid)
        {
            string sql = "select PictureUrl  from ClientPicture where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            // GetScalar gives the first picture URL found; a null result becomes an empty string.
            return GetScalar(sql, param) ?? "";
        }

        public string Get_ClientPicture_ByClient(string ClientNo, string userid)
        {
            // Same lookup as Get_ClientPicture, under a second name.
            return Get_ClientPicture(ClientNo, userid);
        }

        public void Post_ClientPicture_Insert(string ClientNo, string userid, string Url)
        {
            // Adds a picture row without checking for an existing one. Post_ClientPicture_Update
            // is the way to replace a client's picture.
            string sql = "insert into ClientPicture(CustomerCode,ClientNo,PictureUrl,AddUser,AddTime) values(@CustomerCode,@ClientNo,@PictureUrl,@AddUser,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@PictureUrl", Url ?? ""),
                new SqlParameter("@AddUser", userid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public void Post_ClientPicture_Update(string ClientNo, string userid, string Url)
        {
            // Rewrites the URL, user and time on every picture row of the client. When the client
            // has no row yet, nothing is changed and no error is reported.
            string sql = "update ClientPicture set PictureUrl=@PictureUrl,AddUser=@AddUser,AddTime=@AddTime where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@PictureUrl", Url ?? ""),
                new SqlParameter("@AddUser", userid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public bool Get_ClientAccountNo_AccountNoIsExist(string TelNo, string userid)
        {
            // The TelNo argument is compared with AccountNo, because accounts are opened with the
            // phone number as the account number. The userid argument is not used.
            string sql = "select count(*)  from ClientAccountInfo where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", TelNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return DataHelper.ToInt(GetScalar(sql, param)) > 0;
        }

        /// <summary>
        /// 商家账号（电话）的状态：启用/锁定，未开通为""
        /// </summary>
        public string Get_ClientAccountNo_ByClientNo(string TelNo)
        {
            // Returns the IsLocked text of the account, or an empty string when no account exists.
            string sql = "select IsLocked  from ClientAccountInfo where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AccountNo", TelNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return GetScalar(sql, param) ?? "";
        }

        /// <summary>
        /// 以客户电话开通主账号，初始密码为电话后6位
        /// </summary>
        public void Post_ClientAccountNo_Insert(string ClientNo, string userid)
        {
            // The account row is copied from the client's own ClientInfo row by INSERT ... SELECT.
            // An unknown client number inserts nothing and raises no error. RIGHT(TelNo,6) sets
            // the password to the last six characters of the phone, for example the last 6 of an
            // 11-digit number; a number shorter than six is used whole. The row is created as 主,
            // 启用 and 销售开通.
            string sql = @"insert into ClientAccountInfo(AccountNo,Password,AccountName,ClientNo,ClientName,ClientArea,Address,MajorSub,IsLocked,Note,AddPerson,AddTime,CustomerCode)
select TelNo,RIGHT(TelNo,6),TelPerson,ClientNo,ClientName,ClientArea,Address,'主','启用','销售开通',@AddPerson,@AddTime,CustomerCode  from ClientInfo where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@AddPerson", userid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public void Post_ClientAccountNo_UpdateIsLock(string TelNo, string state)
        {
            // Writes whatever state text is given, together with ModTime, to the account; an
            // unknown account changes nothing.
            string sql = "update ClientAccountInfo set IsLocked=@IsLocked,ModTime=@ModTime where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@IsLocked", state ?? ""),
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@AccountNo", TelNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 密码重置为账号后6位
        /// </summary>
        public int ResetPassword(string AccountNo, string customerCode)
        {
            // The password is rebuilt from the stored AccountNo by the same last-six-characters
            // rule used when the account is opened. Returns rows updated, 0 for an unknown
            // account.
            string sql = "update ClientAccountInfo set Password=RIGHT(AccountNo,6),ModTime=@ModTime where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@AccountNo", AccountNo ?? ""),
                new SqlParameter("@CustomerCode", customerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public DataTable GetAllAccountInClient(string ClientNo, string customerCode)
        {
            // Lists every account under the client with its lock state and bound openid, ordered
            // by MajorSub descending and then by account number.
            string sql = "select AccountNo,AccountName,MajorSub,IsLocked,Openid,AddPerson,AddTime  from ClientAccountInfo where ClientNo=@ClientNo and CustomerCode=@CustomerCode order by MajorSub desc,AccountNo asc";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", customerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 新账号的付款方式菜单（在线支付/货到付款）
        /// </summary>
        public void Post_Tb_MobileUserMenu_Insert(string TelNo, string userid, string PayType)
        {
            // Inserts one menu link per Tb_MobileMenu row whose MenuName equals PayType. A name
            // with no match inserts nothing, and repeated calls add duplicate links.
            string sql = "insert into Tb_MobileUserMenu(CustomerCode,UserID,MenuID) select @CustomerCode,@UserID,ID  from Tb_MobileMenu where MenuName=@MenuName";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@UserID", TelNo ?? ""),
                new SqlParameter("@MenuName", PayType ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion

        #region 优惠券
        /// <summary>
        /// 可由销售发放的优惠券
        /// </summary>
        public DataTable Get_CouponAnnounce_List()
        {
            // Lists only enabled coupons whose ActiveType is 销售发放, newest first.
            string sql = "select *  from CouponAnnounceView where CustomerCode=@CustomerCode and Isenable='是' and ActiveType='销售发放' order by ID desc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 优惠券发放记录：客户、发放方式（Type）、领取日期段、地区、负责销售；空或“全部”不筛选
        /// </summary>
        public DataTable Get_CouponAnnounceGrantList(string clientNo, string Type, string BeginDate, string EndDate, string area, string leadUserID)
        {
            // The left join to ClientInfo supplies area and salesperson. Once the area or
            // salesperson filter is applied, grant rows without a matching client drop out,
            // because their null columns fail the comparison.
            string sql = @"select a.ID,a.ClientNo,a.ClientName,a.CouponID,a.CouponName,a.CouponState,a.GrantType,a.ReceiveTime,a.DeadLine,a.UseTime,a.UseTicketCode,a.AddName,a.Note,b.ClientArea,b.ResponsiblePersonName  from CouponReceiveUseInf as a
left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where a.CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            if (!string.IsNullOrEmpty(clientNo))
            {
                sql += " and a.ClientNo=@ClientNo";
                param.Add(new SqlParameter("@ClientNo", clientNo));
            }
            if (!string.IsNullOrEmpty(Type) && Type != "全部")
            {
                sql += " and a.GrantType=@GrantType";
                param.Add(new SqlParameter("@GrantType", Type));
            }
            // DateRange appends the ReceiveTime conditions and parameters; it is called before the
            // order by is added.
            DateRange(ref sql, param, "a.ReceiveTime", BeginDate, EndDate);
            if (!string.IsNullOrEmpty(area) && area != "全部")
            {
                sql += " and b.ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", area));
            }
            if (!string.IsNullOrEmpty(leadUserID))
            {
                // The salesperson is given as a login name and turned into a TrueName by subquery,
                // because clients store the salesperson's TrueName.
                sql += " and b.ResponsiblePersonName=(select TrueName from SysUser where UserName=@LeadUserID and CustomerCode=@CustomerCode)";
                param.Add(new SqlParameter("@LeadUserID", leadUserID));
            }
            sql += " order by a.ReceiveTime desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }
        #endregion

        #region 代下单与订单查询
        public int Post_WareHouseOrderTicket_Insert(WareHouseOrderTicketModel m)
        {
            // Inserts the order header. TotalSaleAmount is written to both the sale and discount
            // total columns, and TotalServiceCharge to both service charge columns. The balance
            // offset and coupon deduction start at 0.
            string sql = @"insert into WareHouseOrderTicket(TicketCode,TicketCodeTic,AddDate,CustomerCode,CustomerName,ClientNo,ClientName,ClientArea,Address,StoreNo,TicketType,State,
TotalQty,TotalSaleAmount,TotalDiscountAmount,TotalServiceCharge,TotalTrueServiceCharge,TotalMoney,BalanceOffsetMoney,DeductionVolumeMoney,ResponsiblePersonName,AddName,AddTime,Note)
values(@TicketCode,@TicketCodeTic,@AddDate,@CustomerCode,@CustomerName,@ClientNo,@ClientName,@ClientArea,@Address,@StoreNo,@TicketType,@State,
@TotalQty,@TotalSaleAmount,@TotalSaleAmount,@TotalServiceCharge,@TotalServiceCharge,@TotalMoney,0,0,@ResponsiblePersonName,@AddName,@AddTime,@Note)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", m.TicketCode ?? ""),
                new SqlParameter("@TicketCodeTic", m.TicketCodeTic ?? ""),
                new SqlParameter("@AddDate", DataHelper.ToDateTime(m.AddDate)),
                new SqlParameter("@CustomerCode", m.CustomerCode ?? ""),
                new SqlParameter("@CustomerName", m.CustomerName ?? ""),
                new SqlParameter("@ClientNo", m.ClientNo ?? ""),
                new SqlParameter("@ClientName", m.ClientName ?? ""),
                new SqlParameter("@ClientArea", m.ClientArea ?? ""),
                new SqlParameter("@Address", m.Address ?? ""),
                new SqlParameter("@StoreNo", m.StoreNo ?? ""),
                new SqlParameter("@TicketType", m.TicketType ?? ""),
                new SqlParameter("@State", m.State ?? ""),
                new SqlParameter("@TotalQty", DataHelper.ToDecimal(m.TotalQty)),
                new SqlParameter("@TotalSaleAmount", DataHelper.ToDecimal(m.TotalSaleAmount)),
                new SqlParameter("@TotalServiceCharge", DataHelper.ToDecimal(m.TotalServiceCharge)),
                new SqlParameter("@TotalMoney", DataHelper.ToDecimal(m.TotalMoney)),
                new SqlParameter("@ResponsiblePersonName", m.ResponsiblePersonName ?? ""),
                new SqlParameter("@AddName", m.AddName ?? ""),
                new SqlParameter("@AddTime", DataHelper.ToDateTime(m.AddTime)),
                new SqlParameter("@Note", m.Note ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public void Post_WareHouseOrderTicketDetail_Insert(WareHouseOrderTicketDetailModel m)
        {
            // Inserts one order line. Lines are tied to the header only by TicketCode, so the
            // header and its lines must share the same code.
            string sql = @"insert into WareHouseOrderTicketDetail(TicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,DictContent,
Quantity,SalePrice,DiscountPrice,SaleAmount,DiscountAmount,Buyprice)
values(@TicketCode,@GoodsCode,@GoodsName,@CagegoryID,@CategoryName,@ParentCagegoryID,@ParentCagegoryName,@SpecificationID,@DictContent,
@Quantity,@SalePrice,@DiscountPrice,@SaleAmount,@DiscountAmount,@Buyprice)";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", m.TicketCode ?? ""),
                new SqlParameter("@GoodsCode", m.GoodsCode ?? ""),
                new SqlParameter("@GoodsName", m.GoodsName ?? ""),
                new SqlParameter("@CagegoryID", m.CagegoryID ?? ""),
                new SqlParameter("@CategoryName", m.CategoryName ?? ""),
                new SqlParameter("@ParentCagegoryID", m.ParentCagegoryID ?? ""),
                new SqlParameter("@ParentCagegoryName", m.ParentCagegoryName ?? ""),
                new SqlParameter("@SpecificationID", m.SpecificationID ?? ""),
                new SqlParameter("@DictContent", m.DictContent ?? ""),
                new SqlParameter("@Quantity", DataHelper.ToDecimal(m.Quantity)),
                new SqlParameter("@SalePrice", DataHelper.ToDecimal(m.SalePrice)),
                new SqlParameter("@DiscountPrice", DataHelper.ToDecimal(m.DiscountPrice)),
                new SqlParameter("@SaleAmount", DataHelper.ToDecimal(m.SaleAmount)),
                new SqlParameter("@DiscountAmount", DataHelper.ToDecimal(m.DiscountAmount)),
                new SqlParameter("@Buyprice", m.Buyprice)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 销售负责地区的订单；TCid 为客户编号，日期含首尾，TCpx 为 asc 时按时间正序
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_List(string Userid, string TCid, string TCBegindate, string TCEndDate, string TCpx)
        {
            // Limited to orders whose ClientArea is one of this salesperson's areas in
            // WorkerAreaInf. The totals are converted to float for the caller.
            string sql = @"select TicketCode,TicketCodeTic,AddDate,ClientNo,ClientName,ClientArea,Address,StoreNo,TicketType,State,PayIsFinish,CONVERT(float,TotalQty) as TotalQty,
CONVERT(float,TotalSaleAmount) as TotalSaleAmount,CONVERT(float,TotalServiceCharge) as TotalServiceCharge,CONVERT(float,TotalMoney) as TotalMoney,ResponsiblePersonName,AddName,Note  from WareHouseOrderTicket
where CustomerCode=@CustomerCode and ClientArea in (select Area from WorkerAreaInf where woId=@Userid and CustomerCode=@CustomerCode)";
            List<SqlParameter> param = new List<SqlParameter>
            {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Userid", Userid ?? "")
            };
            // TCid filters on ClientNo; both dates go to DateRange on AddDate.
            AddOrderFilter(ref sql, param, "ClientNo", TCid, TCBegindate, TCEndDate);
            // Only the literals asc and desc ever reach the SQL text. TCpx "asc" sorts oldest
            // first, and any other value, including empty, sorts newest first.
            sql += " order by AddDate " + (TCpx == "asc" ? "asc" : "desc");
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 管理端订单列表：负责销售、地区、客户、日期（含首尾）、订单类型、货物名；空或“全部”不筛选，PageRow 从0起
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_List_New(string XsUserTrueName, string Area, string ClientNo, string BeginDate, string EndDate, string OrderType, int PageRow, int PageSize, string GoodsName)
        {
            string sql = @"select TicketCode,TicketCodeTic,AddDate,ClientNo,ClientName,ClientArea,Address,StoreNo,TicketType,State,PayIsFinish,CONVERT(float,TotalQty) as TotalQty,
CONVERT(float,TotalSaleAmount) as TotalSaleAmount,CONVERT(float,TotalServiceCharge) as TotalServiceCharge,CONVERT(float,TotalMoney) as TotalMoney,ResponsiblePersonName,AddName,Note  from WareHouseOrderTicket
where CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            if (!string.IsNullOrEmpty(XsUserTrueName) && XsUserTrueName != "全部")
            {
                sql += " and ResponsiblePersonName=@ResponsiblePersonName";
                param.Add(new SqlParameter("@ResponsiblePersonName", XsUserTrueName));
            }
            if (!string.IsNullOrEmpty(Area) && Area != "全部")
            {
                sql += " and ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", Area));
            }
            if (!string.IsNullOrEmpty(OrderType) && OrderType != "全部")
            {
                sql += " and TicketType=@TicketType";
                param.Add(new SqlParameter("@TicketType", OrderType));
            }
            if (!string.IsNullOrEmpty(GoodsName))
            {
                // An order matches when any of its lines has a goods name containing the text, and
                // it appears once however many lines match.
                sql += " and TicketCode in (select TicketCode from WareHouseOrderTicketDetail where GoodsName like '%'+@GoodsName+'%')";
                param.Add(new SqlParameter("@GoodsName", GoodsName));
            }
            // The client and date filters go through AddOrderFilter before the order by, because
            // its clauses are plain " and" appends.
            AddOrderFilter(ref sql, param, "ClientNo", ClientNo, BeginDate, EndDate);
            sql += " order by AddDate desc";
            if (PageSize > 0)
            {
                // Same page arithmetic as the catalogue: PageRow 0 with PageSize 30 passes 0 and
                // 30 to SkipPages.
                sql += SkipPages(PageRow * PageSize, PageSize);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// Appends an exact-match condition for the given column only when the value is non-empty,
        /// then the AddDate span through DateRange. The column name is joined into both the SQL and
        /// the parameter name, so callers pass a fixed column name such as "ClientNo", never user
        /// input.
        /// </summary>
        private static void AddOrderFilter(ref string sql, List<SqlParameter> param, string column, string value, string BeginDate, string EndDate)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sql += " and " + column + "=@" + column;
                param.Add(new SqlParameter("@" + column, value));
            }
            DateRange(ref sql, param, "AddDate", BeginDate, EndDate);
        }

        /// <summary>
        /// 服务费阶梯表（Get_ServiceStandardInf_List 所取的表）
        /// </summary>
        public DataTable Get_ServiceStandardInf_table(string userid, string ClientNo)
        {
            // Returns the service fee bands ordered by BeginNumber, with numbers converted to
            // float. Both arguments are ignored and only the company code from the field is used.
            string sql = "select CONVERT(float,BeginNumber) as BeginNumber,CONVERT(float,EndNumber) as EndNumber,CONVERT(float,StandardValue) as StandardValue  from ServiceStandardInf where CustomerCode=@CustomerCode order by BeginNumber asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion
    }
}
