/*
 * Serves the mall-side goods queries for the current customer: the three-level category tree,
 * goods lists by category or area, single-item detail with its split variants, sales volume, and a
 * user's or client's common goods. GoodDAL inherits _CustomerCode from BaseDAL, and every query
 * filters on it, so results stay within one customer. Each method builds a text query and binds
 * its values as SqlParameters, either directly or through DataHelper.ToSqlParameter. It then
 * returns a DataTable or a bool from SqlHelper and keeps no state between calls. The classes after
 * GoodDAL are plain property bags for inventory and purchase-plan data.
 */
using log4net;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MySqlDAL
{
    /// <summary>
    /// 商品类
    /// </summary>
    public class GoodDAL : BaseDAL
    {
        #region 获取大分类列表 - 商城
        /// <summary>
        /// 获取大分类列表 - 商城
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetParentGoodsCategoryList(string userid)
        {
            // Only enabled parent categories ('是') are returned, ordered by FirstSort.
            var sql = @"select ParentCagegoryID,ParentCagegoryName,ImgUrl  from ParentGoodsCategory where IsEnable='是' and CustomerCode=@CustomerCode order by FirstSort asc";
            var para = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 根据配送区域 大分类名，获取小分类列表 - 商城
        /// <summary>
        /// 根据配送区域 大分类名，获取小分类列表 - 商城
        /// </summary>
        /// <param name="Area"></param>
        /// <param name="ParentCagegoryName"></param>
        /// <returns></returns>
        public DataTable GetGoodsCategoryByArea(string Area, string ParentCagegoryName)
        {
            // Distinct second-level categories are derived from the price-view rows for the area
            // and parent name; grouping collapses the many goods rows of one category into a
            // single row. A category with no GoodsCategory sort record sorts as 100, so sort
            // values 1, 5 and a missing one order as 1, 5, then the missing one.
            var sql = @"select  a.CagegoryID,a.CategoryName  from GoodsChangePriceInfView as a
left join GoodsCategory as y on a.CustomerCode=y.CustomerCode and a.CagegoryID=y.CagegoryID
where a.CustomerCode=@CustomerCode and Area=@Area and a.ParentCagegoryName=@ParentCagegoryName
group by  a.CagegoryID,a.CategoryName,y.SecondSort order by ISNULL(y.SecondSort,100) asc";
            var para = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@Area", Area), new SqlParameter("@ParentCagegoryName", ParentCagegoryName) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 根据配送区域 小分类名，获取三级分类列表 
        /// <summary>
        /// 根据配送区域 小分类，获取三级分类列表 - 商城
        /// </summary>
        /// <param name="Area"></param>
        /// <param name="CagegoryID"></param>
        /// <returns></returns>
        public DataTable GetGoodsThirdCategoryByArea(string Area, string CagegoryID)
        {
            // Same pattern one level down: distinct third-level categories under the given
            // second-level ID, with a missing ThirdSort treated as 100.
            var sql = @"select  a.ThirdCagegoryID,a.ThirdCategoryName  from GoodsChangePriceInfView as a
left join ThirdGoodsCategory as y on a.CustomerCode=y.CustomerCode and a.ThirdCagegoryID=y.ThirdCagegoryID
where a.CustomerCode=@CustomerCode and Area=@Area and a.CagegoryID=@CagegoryID
group by  a.ThirdCagegoryID,a.ThirdCategoryName,y.ThirdSort order by ISNULL(y.ThirdSort,100) asc";
            // Parameter names match the @ placeholders in the query above; a name without its
            // placeholder, or the reverse, makes the command fail.
            var para = new SqlParameter[]
            {
                new SqlParameter("@CustomerCode",_CustomerCode),
                new SqlParameter("@Area",Area),
                new SqlParameter("@CagegoryID",CagegoryID)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 根据小分类名获取商品列表 - 商城
        /// <summary>
        /// 根据小分类名获取商品列表 - 商城
        /// </summary>
        /// <param name="ByCategoryName">小分类分类名称</param>
        /// <param name="userid"></param>
        /// <param name="Area"></param>
        /// <returns></returns>
        public DataTable GetGoodslistByCategoryName(string ByCategoryName, string userid, string Area)
        {
            // Lists enabled goods in the named second-level category for the area, joined to the
            // picture view and the rank price. Both are left joins, so goods with no picture or
            // rank price still appear, with nulls in those columns. GROUP BY over every selected
            // column collapses identical rows into one. Rows are sorted by specification text,
            // then by price.
            var sql = @"select  a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice   from GoodsChangePriceInfView as a  
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是' and a.CategoryName=@CategoryName
group by CagegoryID,CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice
order by DictContent asc,SaleNewPrice asc ";

            var para = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@CategoryName", ByCategoryName), new SqlParameter("@Area", Area) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }

        /// <summary>
        /// 根据三级分类获取商品列表-商城
        /// </summary>
        /// <param name="ByThirdCagegoryID"></param>
        /// <param name="userid"></param>
        /// <param name="Area"></param>
        /// <returns></returns>
        public DataTable GetGoodslistByThirdCategoryName(string ByThirdCagegoryID, string userid, string Area)
        {
            // Same as the category-name list, except the filter is the third-level category ID and
            // the first two columns are the third-level ID and name.
            var sql = @"select  a.ThirdCagegoryID,a.ThirdCategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice   from GoodsChangePriceInfView as a  
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是' and a.ThirdCagegoryID=@ThirdCagegoryID
group by ThirdCagegoryID,ThirdCategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice
order by DictContent asc,SaleNewPrice asc ";
            var para = new SqlParameter[]
            {
                new SqlParameter("@CustomerCode",_CustomerCode),
                new SqlParameter("@ThirdCagegoryID",ByThirdCagegoryID),
                new SqlParameter("@Area",Area)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 获取所有易发货商品列表 - 商城
        /// <summary>
        /// 获取所有易发货商品列表 - 商城
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public DataTable GetGoodslistALL(string area)
        {
            // The IN subquery also requires the goods to be enabled in the Goods table itself, not
            // only in the price view; with no ORDER BY, row order is left to the database.
            var sql = @"select  a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice   from GoodsChangePriceInfView as a  
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsRankPriceView as x on a.CustomerCode=x.CustomerCode and a.GoodsCode=x.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.IsEnable='是' and a.GoodsCode in 
(select GoodsCode  from Goods where CustomerCode=@CustomerCode and IsEnable='是'  )
group by CagegoryID,CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl,x.RankPrice";
            var para = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@Area", area) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 获取商品近三个月销量
        /// <summary>
        /// 获取商品近三个月销量
        /// </summary>
        /// <param name="GoodsCode">商品；当值为空时查询所有商品销量</param>
        /// <returns></returns>
        public DataTable GetGoodsSalesVolume(string GoodsCode = "")
        {
            // TotalOutQty is returned under the alias OutTotalQuantity.
            var sql = @"select  GoodsCode,GoodsName,DictContent,TotalOutQty OutTotalQuantity   from BalanceInventoryView where CustomerCode=@CustomerCode";
            var sps = new Dictionary<string, string>();
            sps.Add("CustomerCode", _CustomerCode);
            // A null or empty GoodsCode leaves the filter off and returns every goods row for the
            // customer; the parameter is added only together with its clause, so the two stay in
            // step.
            if (!string.IsNullOrEmpty(GoodsCode))
            {
                sql = sql + " and GoodsCode=@GoodsCode";
                sps.Add("GoodsCode", GoodsCode);
            }
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sps));
        }
        #endregion
        #region 获取单品商品详情
        /// <summary>
        /// 获取单品商品详情
        /// </summary>
        /// <param name="GoodsCode"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public DataTable GetGoodDetail(string GoodsCode, string area)
        {
            // The first branch returns the goods row priced for the area. The UNION ALL branch
            // appends one row per enabled and listed ('IsUp') split item of the same goods, with
            // SplitGoodsCode in the GoodsCode column and SalePrice as SaleNewPrice. Empty-string
            // literals fill category, keyword, rank and proportion so that both branches have the
            // same twelve columns, and the column names come from the first branch. The split
            // branch has no area filter, and it looks up its picture by the parent GoodsCode.
            var sql = @"select  a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,KeyWord,Rank,ProportionValue,a.Note,b.PictureUrl   from GoodsChangePriceInfView as a
left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where a.CustomerCode=@CustomerCode and a.Area=@Area and a.GoodsCode=@GoodsCode
UNION all
select  ''CagegoryID,''CategoryName,c.SplitGoodsCode,c.GoodsName,c.DictCode,c.DictContent,c.SalePrice as SaleNewPrice,''KeyWord,''Rank,''ProportionValue,c.Note, b.PictureUrl   from GoodsSplitInf as c
left join GoodsPictureInfSingleView_yas as b on c.CustomerCode=b.CustomerCode and c.GoodsCode=b.GoodsCode
where c.CustomerCode=@CustomerCode and c.GoodsCode=@GoodsCode and c.IsEnable='是' and c.IsUp='是'";
            var para = new SqlParameter[] { new SqlParameter("@CustomerCode", _CustomerCode), new SqlParameter("@GoodsCode", GoodsCode), new SqlParameter("@Area", area) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }
        #endregion
        #region 商品是否被加入购物车中
        //商品是否被加入购物车中
        public bool GoodsIsExistInCommGoods(string userid, string goodsCode)
        {
            // Counts common-goods rows for this account, goods and customer.
            var sql = "select count(*)  from ClientCommonGoods where AccountNo=@AccountNo and GoodsCode=@GoodsCode and CustomerCode=@CustomerCode";
            var para = new SqlParameter[] { new SqlParameter("@AccountNo", userid), new SqlParameter("@GoodsCode", goodsCode), new SqlParameter("@CustomerCode", _CustomerCode) };
            var result = SqlHelper.ExecuteScalar(sql, CommandType.Text, para);
            // A null scalar or a count of 0 means the goods is absent; any count of 1 or more,
            // duplicates included, returns true.
            if (result == null || DataHelper.ToInt(result) == 0)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 获取常用商品
        //获取常用商品
        public DataTable GetCommonGoodsByAccountno(string Area, string accountNo)
        {
            // The WHERE clause tests columns of the left-joined price view, so common goods with
            // no enabled price row for the area drop out. CONVERT(FLOAT) returns the price as a
            // float column.
            var sql = @"select b.ParentCagegoryID,b.ParentCagegoryName,b.CagegoryID,b.CategoryName,a.GoodsCode,a.GoodsName,a.DictCode,a.DictContent,CONVERT(FLOAT,a.SaleNewPrice) SaleNewPrice,a.ProportionValue,c.PictureUrl
from ClientComGoodsView as a 
left join 
GoodsChangePriceInfView as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join
GoodsPictureInfSingleView_yas as c on a.CustomerCode=c.CustomerCode and a.GoodsCode=c.GoodsCode
where a.CustomerCode=@CustomerCode AND a.AccountNo=@AccountNo and b.IsEnable='是' and b.Area=@Area";
            var para = new SqlParameter[] { new SqlParameter("CustomerCode", _CustomerCode), new SqlParameter("AccountNo", accountNo), new SqlParameter("Area", Area) };
            return SqlHelper.GetDataTable(sql, CommandType.Text, para);
        }

        /// <summary>
        /// 客征获取常购商品  - 客户端
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public DataTable GetCommonGoodsByClientNo(string CategoryName, string ClientNo)
        {
            // Rows come from the client's common-goods view, filtered by ClientNo and both enabled
            // flags; empty KeyWord and Rank literals give the result the same column names as the
            // mall goods lists.
            var sql = @" select  ''KeyWord,''Rank, a.CagegoryID,a.CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,CONVERT(FLOAT,SaleNewPrice) SaleNewPrice,ProportionValue,b.PictureUrl,a.Note from ClientComGoodsView 
 as a left join GoodsPictureInfSingleView_yas as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
where ClientNo = @ClientNo and a.IsEnable = '是' and gyEnable='是' and a.CustomerCode=@CustomerCode";
            var sp = new Dictionary<string, string>();
            sp.Add("ClientNo", ClientNo);
            sp.Add("CustomerCode", _CustomerCode);
            // Only an empty string skips the category filter and returns every category. The
            // clause has to be appended before the GROUP BY added below, because WHERE conditions
            // cannot follow it.
            if (CategoryName != "")
            {
                sql = sql + " and a.CategoryName=@CategoryName ";
                sp.Add("CategoryName", CategoryName);
            }
            // Grouping on every non-literal column collapses duplicate rows into one per goods,
            // price and picture.
            sql = sql + "  group by CagegoryID,CategoryName,a.GoodsCode,a.GoodsName,DictCode,DictContent,SaleNewPrice,ProportionValue,b.PictureUrl,a.Note";
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.ToSqlParameter(sp));
        }
        #endregion
    }

    #region 采购商品  
    /// <summary>
    /// 库存模型
    /// </summary>
    public class InventoryViewModel
    {              
        /// <summary>
        /// 规格
        /// </summary>
        public string DictContent { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }  
        /// <summary>
        /// 库存数量
        /// </summary>
        public string Inventory { get; set; }
        /// <summary>
        /// 最近采购时间
        /// </summary>
        public string LastTime { get; set; }
        /// <summary>
        /// 采购价
        /// </summary>
        public string cgPrice { get; set; }
        /// <summary>
        /// 近采价
        /// </summary>
        public string jcPrice { get; set; }
        /// <summary>
        /// 加权价
        /// </summary>
        public string jzzPrice { get; set; }
        /// <summary>
        /// 库存成本价
        /// </summary>
        public string kccbPrice { get; set; }
    }
    /// <summary>
    /// 采购计划明细
    /// </summary>
    public class PurchaseListModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Like every field in this model the ticket code is a string, so numeric values such as
        /// quantities and prices arrive unparsed and the caller must convert them.
        /// </summary>
        public string TicketCode{get;set;}
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName{get;set;}
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodsCode { get;set; }
         /// <summary>
        /// 规格ID
        /// </summary>
        public string SpecificationID { get;set; }
         /// <summary>
         /// 规格
         /// </summary>
        public string DictContent { get; set; }
         /// <summary>
        /// 采购数量
         /// </summary>
        public string Quantity { get;set; }
         /// <summary>
        /// 需求数量
         /// </summary>
        public string XqQuantity { get;set; }
         /// <summary>
        /// 采购价
         /// </summary>
        public string Buyprice { get;set; }
         /// <summary>
        /// 供应商编码
         /// </summary>
        public string SupplierNo { get; set; }
         /// <summary>
        /// 供应商名称
         /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 采购地
        /// </summary>
        public string GoodsAdress { get; set; }
        /// <summary>
        /// 采购员编码
        /// </summary>
        public string BuyerAcount { get; set; }
        /// <summary>
        /// 采购员名称
        /// </summary>
        public string BuyerName { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string Auditor1Result { get; set; }


    }
    /// <summary>
    /// 采购计划批量使用参数
    /// </summary>
    public  class PurchaseBathComfirmModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID{get;set;}
        /// <summary>
        /// 数量
        /// </summary>
        public decimal quantify { get;set; }
        /// <summary>
        /// 采购价
        /// </summary>
        public decimal price { get; set; }
    }
    #endregion

}
