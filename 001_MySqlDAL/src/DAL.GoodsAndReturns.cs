/*
 * Builds and runs read-only SQL Server queries for one partial DAL class, covering goods,
 * suppliers, order and delivery tickets, returns, stock checks, purchasing and stock locations.
 * Each method builds a SQL string, fills a SqlParameter array or a string dictionary, and hands
 * both to SqlHelper, which returns a DataTable or a single scalar. Most queries are scoped by the
 * class-level _CustomerCode, while a few take a CustomerCode argument instead. Caller-supplied
 * comma lists go through ToInParameterList, which appends one parameter per item to the same list
 * the method already holds. Paged lists append the result of SkipPages after their ORDER BY
 * clause.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace MySqlDAL
{
    public partial class DAL
    {
        /// <summary>
        /// Lists every enabled goods row for the current customer along with its supplier's
        /// responsible person; because SupplierInfo is left-joined on both customer and supplier
        /// number, goods with no matching supplier row still appear, with null responsible-person
        /// columns.
        /// </summary>
        public DataTable Get_Goods_SupplierAll()
        {
            var strSql = @"select a.GoodsCode,b.ResponsiblePersonName,b.ResponsiblePersonNo,a.SupplierNo,a.SupplierName  from Goods as a 
left join  SupplierInfo as b on a.CustomerCode=b.CustomerCode and a.SupplierNo=b.SupplierNo 
where a.IsEnable='是' and a.CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("CustomerCode",_CustomerCode),
           };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 查询商品和供应商 负责人
        /// </summary>
        /// <param name="GoodsCodes">查询下单匹配的供应商</param>
        /// <returns></returns>
        public DataTable Get_Goods_SupplierAll(string GoodsCodes)
        {
            // Uses the same base query as the parameterless overload, optionally narrowed to a
            // list of goods codes.
            var strSql = @"select a.GoodsCode,b.ResponsiblePersonName,b.ResponsiblePersonNo,a.SupplierNo,a.SupplierName  from Goods as a 
left join  SupplierInfo as b on a.CustomerCode=b.CustomerCode and a.SupplierNo=b.SupplierNo 
where a.IsEnable='是' and a.CustomerCode=@CustomerCode";
            // A List rather than an array, because ToInParameterList appends one parameter per
            // goods code after CustomerCode.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            // An empty string skips the filter and returns all enabled goods; a null string passes
            // this check, and the helper then renders IN (NULL), which matches no rows.
            if (GoodsCodes != "")
            {
                strSql += " and a.GoodsCode in (" + ToInParameterList(GoodsCodes, SP) + ")";
            }
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 查询订货单包含的商品明细
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public DataTable Get_orderTicketDetail(string TicketCode, string CustomerCode)
        {

            // Returns each detail line of one order ticket together with the goods'
            // ProportionValue; the WHERE test on b.CustomerCode keeps only lines whose goods row
            // belongs to the given customer.
            var strSql = @"select  a.*,b.ProportionValue  from WareHouseOrderTicketDetail as a left join Goods as b on a.GoodsCode=b.GoodsCode
 where a.TicketCode=@TicketCode and b.CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("TicketCode",TicketCode),
                new SqlParameter("CustomerCode",CustomerCode),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取当前客户是否有待处理的单据
        /// </summary>
        public DataTable Get_IsCanBathHandOrder()
        {
            // Three counts of unaudited tickets dated before today, one row per table in the order
            // inbound request, inbound true, outbound true; UNION ALL keeps all three rows even
            // when two counts are equal, which plain UNION would merge.
            var strSql = @"select  COUNT(*) as count  from  WarehouseInTicket where CustomerCode=@CustomerCode and AddDate<CONVERT(date, GETDATE()) and Auditor1 is null and ProcessState!='已废弃'
union all
select  COUNT(*) as count  from  WarehouseInTrueTicket where CustomerCode=@CustomerCode and AddDate<CONVERT(date, GETDATE()) and Auditor1 is null and ProcessState is null
union all
select  COUNT(*) as count  from  WarehouseOutTrueTicket where CustomerCode=@CustomerCode and AddDate<CONVERT(date, GETDATE()) and Auditor1 is null and ProcessState is null";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("CustomerCode",_CustomerCode),
           };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 商超 获取配送单据包含的合计运费信息
        /// </summary>
        /// <param name="inCodes"></param>
        /// <returns></returns>
        public DataTable GetNeedHandTotalFee(string inCodes)
        {
            // CustomerCode goes in first, so the IN placeholders generated below start at
            // @InItem1.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            // Returns the ID and OrderTicket of total-fee rows whose OrderTicket is in the
            // caller's comma list; an empty list becomes IN (NULL) and returns nothing.
            var strSql = @"select  ID,OrderTicket from  DeliverTicketCodeTotalFee where CustomerCode=@CustomerCode and OrderTicket in (" + ToInParameterList(inCodes, SP) + ")";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 商超 获取配送单据包含的明细运费信息
        /// </summary>
        /// <param name="inCodes"></param>
        /// <returns></returns>
        public DataTable GetNeedHandDetailFee(string inCodes)
        {
            // Same shape as GetNeedHandTotalFee, but reads the per-detail fee table.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            var strSql = @"select  ID,OrderTicket from  DeliverTicketCodeDetailFee where CustomerCode=@CustomerCode and OrderTicket in (" + ToInParameterList(inCodes, SP) + ")";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 通用方法获取当前KeyValue
        /// </summary>
        /// <param name="KeyType"></param>
        /// <returns></returns>
        public string Get_CommonParValue(string KeyType)
        {
            // The Hashtable carries column-name/value pairs that CommonDAL uses as equality
            // filters on sys_Parameter, here customer plus key type.
            Hashtable keyList = new Hashtable();
            keyList["CustomerCode"] = _CustomerCode;
            keyList["KeyType"] = KeyType;
            CommonDAL CommonDal = new CommonDAL();
            // Asks CommonDAL for the single KeyValue column of the matching sys_Parameter row and
            // returns that string unchanged.
            string result = CommonDal.CommonSingleTableSingleColums("sys_Parameter", "KeyValue", keyList);
            return result;
        }
        /// <summary>
        /// 返回table形式的值
        /// </summary>
        /// <param name="KeyType"></param>
        /// <returns></returns>
        public DataTable Get_CommonParValue_Table(string KeyType)
        {
            // Same customer and key-type filter as Get_CommonParValue, but keeps every matching
            // row as a table instead of one string.
            Hashtable keyList = new Hashtable();
            keyList["CustomerCode"] = _CustomerCode;
            keyList["KeyType"] = KeyType;
            CommonDAL CommonDal = new CommonDAL();
            // Only KeyValue is requested, so the returned table has that one column.
            string[] Columns = new string[] { "KeyValue" };
            DataTable result = CommonDal.CommonSingleTableList("sys_Parameter", keyList, Columns);
            return result;
        }
        /// <summary>
        /// 根据商品编码集合村存数据
        /// </summary>
        /// <param name="GoodsCodeList"></param>
        /// <returns></returns>
        public DataTable Get_GoodsByGoodsCodeList(string GoodsCodeList)
        {
            // Full Goods rows for a comma list of codes, limited to the current customer.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            string strSql = @"select  *  from Goods where GoodsCode in(" + ToInParameterList(GoodsCodeList, SP) + ")  and CustomerCode=@CustomerCode";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 获取采购订单中那批商品比如变化
        /// </summary>
        /// <param name="TicketCodeList"></param>
        /// <returns></returns>
        public DataTable Get_NeedUpdatePriceByPurchase(string TicketCodeList)
        {
            // Selects goods on the given purchase tickets that may be repriced: the WHERE tests on
            // b.PurchseLockPrice and c.ChangeType drop any row where either left join found
            // nothing, so only unlocked goods with a price-change rule come back.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            string strSql = @"select a.GoodsCode,a.GoodsName,a.CagegoryID,a.CategoryName,a.DiscountPrice,c.ChangeType,c.FixedOrPercent,c.Numerical,b.ParentCagegoryID,b.ParentCagegoryName  from WareHouseInTicketDetailView  as a 
left join Goods as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode
left join GoodsChangePriceRule as c on a.CustomerCode=c.CustomerCode and a.GoodsCode=c.GoodsCode
where a.TicketCode in(" + ToInParameterList(TicketCodeList, SP) + @")  and a.CustomerCode=@CustomerCode
and b.PurchseLockPrice='否' 
and c.ChangeType is not null";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 查询采进价查询 采购详细
        /// </summary>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public DataTable Get_PurchasePsQuery_Detail_Cg(string AddDate, string GoodsCode)
        {
            // Purchase-side detail for one goods code on one day; CONVERT style 23 turns AddDate
            // into year-month-day text with dashes, so the AddDate argument must use exactly that
            // form to match.
            string strSql = @"select GoodsName,DictContent,SupplierName,Quantity,DiscountPrice,DiscountAmount  from WareHouseInTicketDetailView where CONVERT(varchar(100), AddDate, 23)=@AddDate and GoodsCode=@GoodsCode and CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("AddDate",AddDate),
                new SqlParameter("GoodsCode",GoodsCode),
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 查询采进价查询 配送详细
        /// </summary>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public DataTable Get_PurchasePsQuery_Detail_Ps(string AddDate, string GoodsCode)
        {
            // Delivery-side counterpart of the purchase detail query: same day and goods matching,
            // but read from the outbound detail view with client name and area.
            string strSql = @"select GoodsName,DictContent,ClientName,ClientArea,Quantity,DiscountPrice,DiscountAmount  from WareHouseOutTicketDeatilView where CONVERT(varchar(100), AddDate, 23)=@AddDate and GoodsCode=@GoodsCode and CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("AddDate",AddDate),
                new SqlParameter("GoodsCode",GoodsCode),
                new SqlParameter("CustomerCode",_CustomerCode),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取需要copy的商品基础信息
        /// </summary>
        /// <param name="OldCustoerCode"></param>
        /// <param name="GoodsList"></param>
        /// <returns></returns>
        public DataTable GetNeedCopyGoodsInfo(string OldCustoerCode, string GoodsList)
        {
            // The source customer code is passed in, not _CustomerCode, because these GetNeedCopy
            // methods read rows belonging to another customer.
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("OldCustoerCode",OldCustoerCode),
            };
            string strSql = @"  select *  from Goods where CustomerCode=@OldCustoerCode and GoodsCode in(" + ToInParameterList(GoodsList, SP) + ")";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 获取需要copy的商品图谱基础信息
        /// </summary>
        /// <param name="OldCustoerCode"></param>
        /// <param name="GoodsList"></param>
        /// <returns></returns>
        public DataTable GetNeedCopyGoodsPictureInfo(string OldCustoerCode, string GoodsList)
        {
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("OldCustoerCode",OldCustoerCode),
            };
            // Only pictures flagged '启用' are copied.
            string strSql = @"  select *  from GoodsPictureInf where CustomerCode=@OldCustoerCode and IsEnable='启用' and GoodsCode in(" + ToInParameterList(GoodsList, SP) + ")";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 获取需要copy的供应商基础信息
        /// </summary>
        /// <param name="OldCustoerCode"></param>
        /// <param name="SupplierList"></param>
        /// <returns></returns>
        public DataTable GetNeedCopySupplierInfo(string OldCustoerCode, string SupplierList)
        {
            List<SqlParameter> SP = new List<SqlParameter>
            {
                new SqlParameter("OldCustoerCode",OldCustoerCode),
            };
            // Matches on SupplierNo instead of GoodsCode, with the same comma-list handling.
            string strSql = @"select  *  from SupplierInfo where CustomerCode=@OldCustoerCode and SupplierNo in(" + ToInParameterList(SupplierList, SP) + ")";
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP.ToArray());
        }
        /// <summary>
        /// 将逗号分隔的编码列表（可带单引号）转为参数占位符列表
        /// </summary>
        private static string ToInParameterList(string list, List<SqlParameter> parameters)
        {
            // Placeholder names collected in the order the items appear.
            List<string> names = new List<string>();
            // A null list is treated as empty; splitting on commas only, so a comma inside a
            // quoted code would split it in two.
            foreach (string item in (list ?? "").Split(','))
            {
                string value = item.Trim();
                // A value wrapped in single quotes is unquoted and its doubled quotes collapsed,
                // e.g. 'B''2' becomes B'2; a lone quote character has length 1, so it is passed
                // through as-is.
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                else if (value.Length == 0)
                {
                    // Empty items, such as those from ",," or a trailing comma, are skipped rather
                    // than bound as empty strings.
                    continue;
                }
                // Names are based on the current parameter count so they never clash with
                // parameters already in the list: with CustomerCode present, input "'A01',B,,C"
                // yields @InItem1,@InItem2,@InItem3 bound to A01, B and C.
                string name = "InItem" + parameters.Count;
                parameters.Add(new SqlParameter(name, value));
                names.Add("@" + name);
            }
            // With no usable items the caller's SQL becomes IN (NULL), which is still valid syntax
            // and matches no row.
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }
        /// <summary>
        /// 查出二次盘对象
        /// </summary>
        /// <param name="TicketCode">单据编号</param>
        /// <returns></returns>
        public DataTable Get_StockTasking_Second(string TicketCode, bool IsAllColumns = false)
        {
            // The column list is picked from two fixed strings, so IsAllColumns never puts caller
            // text into the SQL.
            string strSql = "select";
            if (IsAllColumns)
            {
                strSql += " * ";
            }
            else
            {
                strSql += " ID,GoodsName,DictContent,TotalInventory,AddNum,RedNum,SecondCheckState ";
            }
            // Rows needing a second count: first count finished, second still pending, and a gain
            // or loss recorded in AddNum or RedNum.
            strSql += @"  from GoodsCheckInventoryDetailView where CustomerCode = @CustomerCode and TicketCode=@TicketCode and FirstCheckState = '已完成' and SecondCheckState='待处理' and(AddNum > 0 or RedNum > 0)";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("CustomerCode",_CustomerCode),
                new SqlParameter("TicketCode",TicketCode),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);


        }
        /// <summary>
        /// 获取配送装车单据
        /// </summary>
        /// <returns></returns>
        public DataTable GetOutLoadingCarTicketList(string userid, string type)
        {
            // Sums today's outbound detail quantities per ticket and marks a ticket '未完成' while
            // the loaded quantity (null counted as 0) is below the ordered total, otherwise '已完成';
            // e.g. 10 ordered and 6 loaded gives '未完成'.
            string strSql = @"select  b.TicketCode,CONVERT(float,b.TotalQuantity) as TotalQuantity, CONVERT(float,b.TotalZcQuantity) as TotalZcQuantity, b.state  from (
select  TicketCode,
SUM(Quantity) as TotalQuantity,
SUM(ISNULL(ZcConfirmQuantity,0)) as TotalZcQuantity,
case when SUM(Quantity)-SUM(ISNULL(ZcConfirmQuantity,0))>0 then '未完成' else '已完成' end as state  from WarehouseOutTrueTicketDetailView where CustomerCode=@CustomerCode and AddDate>='{0}'
 group by TicketCode)as b ";
            // "全部" means no state filter; any other value, including null, adds the state test.
            if (type != "全部")
            {
                strSql = strSql + " WHERE b.state=@State";
            }
            // Sorts by the state text in ascending order.
            strSql += " order by b.state asc";
            // The {0} placeholder is filled only after WHERE and ORDER BY are appended, so it
            // becomes today's midnight in the current culture's text form; every later fragment
            // has no braces, which string.Format would otherwise try to read.
            strSql = string.Format(strSql, DateTime.Now.Date);
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("CustomerCode",_CustomerCode),
                new SqlParameter("State",(object)type ?? DBNull.Value),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取配送装车的单据明细
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public DataTable GetOutLoadingCarTicketInfo(string TicketCode)
        {
            // Unlike the list query, an unconfirmed loading quantity defaults here to the ordered
            // Quantity rather than 0, and a missing plate number becomes an empty string.
            string strSql = @" select ID,GoodsName,DictContent,CONVERT(float,Quantity)Quantity,ISNULL(PlateNumber,'') PlateNumber,ZcConfirmUser,ZcConfirmTime,CONVERT(float,ISNULL(ZcConfirmQuantity,Quantity)) ZcConfirmQuantity   from WarehouseOutTrueTicketDetail where TicketCode=@TicketCode  ORDER BY GoodsName ASC,DictContent ASC";
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("TicketCode",TicketCode),
            };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取需要解除绑定的业务员
        /// </summary>
        /// <param name="CustomerCode"></param>
        /// <returns></returns>
        public DataTable GetNeedUnboundClientInfo(string CustomerCode)
        {
            // Finds enabled clients with a responsible person who were created more than
            // PurchasingCycle days ago and have either never ordered (Days is null) or last
            // ordered more than that many days ago; e.g. a cycle of 30 with the last order 45 days
            // ago is included, 10 days ago is not.
            var strSql = @"select a.CustomerCode,a.ClientNo,ClientName,a.ID,a.ResponsiblePersonName,b.AddDate,b.Days,a.PurchasingCycle from ClientInfo as a left join
(
select ClientNo,CustomerCode,MAX(AddDate) as  AddDate,DATEDIFF(DAY,MAX(AddDate),GETDATE()) as Days from WareHouseOrderTicket group by ClientNo,CustomerCode 
) as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo where a.ResponsiblePersonName is not null and (b.Days is null or b.Days>a.PurchasingCycle) and a.CustomerCode=@CustomerCode and a.IsEnable='启用' and DATEDIFF(DAY, a.AddDate, GETDATE())>a.PurchasingCycle";

            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("CustomerCode",CustomerCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取门市列表
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable Get_ClientStoreList(string Type, string ID)
        {
            // One slot is enough because exactly one of the two branches below fills it.
            SqlParameter[] SP = new SqlParameter[1];
            var strSql = @"select a.*,b.ClientName,a.Area as ClientArea,a.Tel as TelNo  from ClientStore AS a  left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where  ";
            // A non-empty ID takes precedence and returns that single store regardless of Type.
            if (ID != "")
            {
                strSql += @"  a.ID=@ID";
                SP[0] = new SqlParameter("ID", ID);
            }
            else
            {
                // "已审核" returns every store not pending approval; any other Type returns only the
                // pending ones.
                if (Type == "已审核")
                {
                    strSql += @" a.CustomerCode = @CustomerCode and a.AuditorState !='待审批'";
                }
                else
                {
                    strSql += @" a.CustomerCode = @CustomerCode and a.AuditorState ='待审批'";
                }
                SP[0] = new SqlParameter("CustomerCode", _CustomerCode);
            }
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);

        }

        /// <summary>
        /// 改为外送出单
        /// </summary>
        /// <returns></returns>
        public DataTable Get_WareHouseOutTicket_List(QueryPsOrderList queryPs)
        {
            // Parameter values are collected by name and converted to SqlParameters only once the
            // SQL is complete.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string strSql = "";
            // With no goods-name filter the header table is queried and GoodsName is returned as
            // an empty string; otherwise the detail view is used, so its rows can be matched on
            // goods name.
            if (queryPs.GoodsName == "")
            {
                #region
                strSql = @"select TicketCode,ClientName,TotalQty,OrderTicketTime,'' as GoodsName   from  WareHouseOutTicket
                        where CustomerCode=@CustomerCode and OrderTicketTime>=@BeginDate and OrderTicketTime<=@EndDate and IsDisepatch is null ";
                #endregion
            }
            else
            {
                #region
                strSql = @"select TicketCode,ClientName,TotalQty,OrderTicketTime,GoodsName  from  WareHouseOutTicketDeatilView 
                        where CustomerCode=@CustomerCode and OrderTicketTime>=@BeginDate and OrderTicketTime<=@EndDate and IsDisepatch is null ";
                #endregion
            }
            dic["CustomerCode"] = _CustomerCode;
            dic["BeginDate"] = queryPs.BeginDate;
            dic["EndDate"] = queryPs.EndDate;
            // "全部" disables the salesperson filter; any other value must equal
            // ResponsiblePersonName.
            if (queryPs.TrueName != "全部")
            {
                strSql += "  and ResponsiblePersonName=@XsUserTrueName ";
                dic["XsUserTrueName"] = queryPs.TrueName;
            }
            if (queryPs.ClientNo != "")
            {
                strSql += "  and ClientNo =@ClientNo ";
                dic["ClientNo"] = queryPs.ClientNo;
            }
            // The LIKE pattern is built in SQL around the parameter, so the name matches anywhere
            // in GoodsName.
            if (queryPs.GoodsName != "")
            {
                strSql += " and GoodsName like '%'+@GoodsName+'%'";
                dic["GoodsName"] = queryPs.GoodsName;
            }
            // Only "升序" sorts ascending; any other value, including empty, sorts newest first.
            if (queryPs.OrderType == "升序")
            {
                strSql += " order by AddDate asc";
            }
            else
            {
                strSql += " order by AddDate desc";
            }
            // The row offset is PageRow times PageSize, e.g. PageRow 2 and PageSize 20 skip 40
            // rows, so PageRow counts from 0.
            strSql = strSql + SkipPages(queryPs.PageRow * queryPs.PageSize, queryPs.PageSize); //设置每页显示记录条数以及当前页码
            SqlParameter[] SP = DataHelper.dicTosps(dic);
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取能退货的商品明细
        /// </summary>
        /// <param name="PsTicketCode"></param>
        /// <returns></returns>
        public DataTable Get_CanRerutnGoodsInfo(string PsTicketCode)
        {
            // Per detail line of a delivery ticket, sums the quantities already returned for that
            // goods code, ignoring voided return tickets and rejected goods, and subtracts them:
            // 10 delivered with 3 returned gives CanReturnQuantity 7.
            var strSql = @"select ID,a.GoodsCode,GoodsName,DictContent,Quantity,DiscountPrice SalePrice,ISNULL(b.ReturnQuantity,0) as ReturnQuantity,(a.Quantity-ISNULL(b.ReturnQuantity,0)) as CanReturnQuantity  from WareHouseOutTicketDeatilView as a
                        left join (
                        select GoodsCode,SUM(ReturnQuantity) as ReturnQuantity  from WareHouseReturnTicketDetailView where (TicketStare!='作废' or TicketStare is null)  and (GoodsState is null or GoodsState!='已驳回')  and ConvrTicket=@PsTicketCode and CustomerCode=@CustomerCode
                        group by GoodsCode) as b on a.GoodsCode=b.GoodsCode
                        where a.CustomerCode=@CustomerCode and a.TicketCode=@PsTicketCode";

            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("CustomerCode",_CustomerCode),
                new SqlParameter("PsTicketCode",PsTicketCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 退货列表
        /// </summary>
        /// <returns></returns>
        public DataTable Get_ReturnGoodsList(QueryReturnGoodsList query)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The CASE branches are tested top to bottom and the first match wins, so a ticket
            // with Auditor1 set is reported as refunded or not refunded whatever the later audit
            // columns hold.
            string strSql = @"  select AddDate,TicketCodeTic,ClientName,ISNULL(TicketStare,'有效') TicketStare,TotalQty,
		                            case when Auditor1 is not null and IsReturn='是' then '已退费'
										 when Auditor1 is not null and ( IsReturn is null or IsReturn !='是') then '未退费'
                                         when CgConUser is not null then '采购已审核'
										 when Auditor4 is not null then '库管已确认'
										 when Auditor3 is not null then '配送已确认'
										 when Auditor2Result is null then '待接受' 
			                             when  Auditor2Result='Y：数据一致' then '已接受'
										 when  Auditor2Result='N：数据不一致' then '已拒绝'
										 else '未处理' end as Auditor2Result from WareHouseReturnTicket ";
            strSql += " where AddDate>=@BeginDate and AddDate<=@EndDate and CustomerCode=@CustomerCode and TicketType='配送退货'   and  TicketStare is null ";
            dic["BeginDate"] = query.BeginDate;
            dic["EndDate"] = query.EndDate;
            dic["CustomerCode"] = _CustomerCode;
            // Choosing any pending filter replaces the begin date with a fixed early date, so
            // older tickets still waiting at that step are included.
            if (query.HandState == "待接受" || query.PsConfirmState == "待确认" || query.KgConfirmState == "待确认" || query.CgConfirmState == "待审核")
            {
                dic["BeginDate"] = "2021-1-1";
            }
            // Within HandState, anything other than "全部", "待接受" or "已接受" falls through to the
            // rejected filter.
            if (query.HandState != "全部")
            {
                if (query.HandState == "待接受")
                {
                    strSql += " and Auditor2Result is null ";
                }
                else if (query.HandState == "已接受")
                {
                    strSql += " and Auditor2Result='Y：数据一致' ";
                }
                else
                {
                    strSql += " and Auditor2Result='N：数据不一致' ";
                }

            }
            if (query.ClientNo != "")
            {
                strSql += " and ClientNo=@ClientNo ";
                dic["ClientNo"] = query.ClientNo;
            }
            // UserID is compared with the ticket's UserName column.
            if (query.UserID != "全部")
            {
                //配送员工
                strSql += " and UserName=@UserName ";
                dic["UserName"] = query.UserID;
            }
            if (query.PsConfirmState != "全部")
            {
                if (query.PsConfirmState == "已确认")
                {
                    strSql += " and Auditor3 is not null ";
                }
                else
                {
                    // Pending for delivery means no delivery confirmation and no Auditor1 value.
                    strSql += " and Auditor3 is null   and Auditor1 is null";
                }

            }

            if (query.KgConfirmState != "全部")
            {
                if (query.KgConfirmState == "已确认")
                {
                    strSql += " and Auditor4 is not null  ";
                }
                else
                {
                    // Pending for the warehouse requires the delivery step to be done already, so
                    // the states form a chain: delivery, then warehouse, then purchasing.
                    strSql += " and Auditor4 is null   and Auditor1 is null and Auditor3 is not null";
                }
            }

            if (query.CgConfirmState != "全部")
            {
                if (query.CgConfirmState == "已审核")
                {
                    strSql += " and CgConUser is not null  ";
                }
                else
                {
                    // Pending purchasing review requires both the delivery and warehouse
                    // confirmations.
                    strSql += " and CgConUser is null   and Auditor1 is null and Auditor3 is not null and Auditor4 is not null ";
                }
            }

            if (query.OrderType == "升序")
            {
                strSql += " order by AddDate asc ";
            }
            else
            {
                strSql += " order by AddDate desc ";
            }
            // Same zero-based paging as the other lists: offset PageRow times PageSize.
            strSql = strSql + SkipPages(query.PageRow * query.PageSize, query.PageSize);//设置每页显示记录条数以及当前页码
            SqlParameter[] SP = DataHelper.dicTosps(dic);
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取退货代办信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public int GetReturnAgencyNumber(string type, string CustomerCode)
        {
            // Counts open delivery-return tickets waiting at the step named by type; an
            // unrecognised type adds no extra filter and counts all open ones.
            string strSql = @"select  COUNT(*)  from WareHouseReturnTicket where  TicketType='配送退货'  and TicketStare is null and CustomerCode=@CustomerCode ";
            if (type == "采购待接受")
            {
                strSql += " and Auditor2Result is null and Auditor1 is null ";
            }
            else if (type == "司机")
            {
                // Drivers see tickets accepted as consistent that they have not yet confirmed
                // (Auditor3 empty).
                strSql += " and Auditor2Result='Y：数据一致'  and Auditor3 is null and Auditor1 is null";
            }
            else if (type == "库管")
            {
                strSql += " and Auditor2Result='Y：数据一致'  and Auditor4 is null and Auditor3 is not null and Auditor1 is null";
            }
            else if (type == "采购待审核")
            {
                // Purchasing review is the last step: accepted, delivery and warehouse confirmed,
                // and CgConUser not yet set.
                strSql += " and Auditor2Result='Y：数据一致'  and Auditor4 is not null and Auditor3 is not null and Auditor1 is null and CgConUser is null";
            }
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("CustomerCode",(object)CustomerCode ?? DBNull.Value),
            };
            // COUNT(*) always returns one row, so the scalar is a number even when nothing
            // matches.
            return DataHelper.ToInt(SqlHelper.ExecuteScalar(strSql, CommandType.Text, SP));
        }
        /// <summary>
        /// 获取可确认的退货单据明细
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <param name="CustomerCode"></param>
        /// <returns></returns>
        public DataTable GetReturnGoodsList(string TicketCode, string CustomerCode)
        {
            // Quantity is the sum of the three Cg counters, and only lines where that sum is above
            // 0 are kept; a null IsReturn is shown as '否'.
            string strSql = @"select  ParentCagegoryID,ParentCagegoryName,CagegoryID,CategoryName,GoodsName,DictContent,DiscountPrice,(CgBsNum+CgRkNum+CgTgNum) as Quantity,ISNULL(IsReturn,'否') as IsReturn   from WareHouseReturnTicketDetailView 
                            where CustomerCode=@CustomerCode and ConvrTicket=@TicketCode and TicketType='配送退货' and Auditor1Result='Y：数据一致' and TicketStare is null and GoodsState='已接受' and (CgBsNum+CgRkNum+CgTgNum)>0 ";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("CustomerCode",CustomerCode),
                new SqlParameter("TicketCode",TicketCode),
};

            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取已经退货的金额
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public decimal GetAlreadyReturnFee(string TicketCode)
        {
            // Adds up ReturnTrueMoney over every return ticket created from the given delivery
            // ticket; SUM gives NULL when there are none, and converting that is left to
            // DataHelper.ToDecimal.
            string strSql = @"select  SUM(ReturnTrueMoney) as ReturnTrueMoney  from   ReturnTicketInfFee  where TicketCodeTic in (
	select  TicketCodeTic  from WareHouseReturnTicket where ConvrTicket=@TicketCode )";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("TicketCode",TicketCode),
};
            return DataHelper.ToDecimal(SqlHelper.ExecuteScalar(strSql, CommandType.Text, SP));
        }
        /// <summary>
        /// 获取商品最新的库存
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public DataTable XSTH_GetGoodsNewInventory(DateTime now, string GoodsCode)
        {
            // The stored procedure receives the cut-off time as DeadTime plus the customer and
            // goods code.
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("DeadTime",now),
                new SqlParameter("CustomerCode",_CustomerCode),
                 new SqlParameter("GoodsCode",GoodsCode),
};
            return SqlHelper.GetDataTable("GetGoodsNewInventory", CommandType.StoredProcedure, SP);
        }
        /// <summary>
        /// 获取当前商品的入库信息
        /// </summary>
        /// <param name="now"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public DataTable XSTH_GetGoodsDrk(DateTime now, string GoodsCode)
        {
            // Inbound true-ticket detail lines for the goods dated before the given time that
            // still have no Auditor1 value and no ProcessState.
            string strSql = @"select *  from WarehouseInTrueTicketDetailView where AddDate<@AddDate and CustomerCode=@CustomerCode
                            and GoodsCode=@GoodsCode and Auditor1 is null and ProcessState is null ";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("AddDate",now),
                new SqlParameter("CustomerCode",_CustomerCode),
                 new SqlParameter("GoodsCode",GoodsCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取最新的结价信息
        /// </summary>
        /// <param name="now"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public DataTable XSTH_GetGoodsJj(DateTime now, string GoodsCode)
        {
            // TOP(1) with this ordering returns the most recent balance price by PriceTime,
            // breaking ties by AddModifyTime, or no row if none exists.
            string strSql = @"select top(1)*  from GoodsBuyBalancePriceInf where CustomerCode=@CustomerCode
                            and GoodsCode=@GoodsCode  order by PriceTime desc,AddModifyTime desc";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("CustomerCode",_CustomerCode),
                 new SqlParameter("GoodsCode",GoodsCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取退货单明细
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <param name="CustomerCode"></param>
        /// <returns></returns>
        public DataTable XSTH_ReturnDetail(string TicketCode, string CustomerCode)
        {
            // Return details linked to the delivery ticket through ConvrTicket, limited to lines
            // with a positive KGConQuantifty.
            string strSql = @"select *  from WareHouseReturnTicketDetailView where ConvrTicket=@ConvrTicket 
                            and KGConQuantifty>0 and CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("ConvrTicket",TicketCode),
                 new SqlParameter("CustomerCode",CustomerCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取当前退货单商品毛利
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <param name="CustomerCode"></param>
        /// <returns></returns>
        public DataTable XSTH_GoodsProfitDetail(string TicketCode, string CustomerCode)
        {
            // Profit rows whose CKTicketCode equals the ticket code, so the ticket passed in is
            // matched as the outbound ticket.
            string strSql = @"select *  from GoodsProfit where CKTicketCode=@ConvrTicket   and CustomerCode=@CustomerCode";
            SqlParameter[] SP = new SqlParameter[]
{
                new SqlParameter("ConvrTicket",TicketCode),
                 new SqlParameter("CustomerCode",CustomerCode),
};
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取采购申请单列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public DataTable Get_PuchaseApplyList(QueryPurchaseApplyModel query)
        {
            // Lists only the requests entered under the caller's own TrueName, newest first, one
            // page at a time.
            string strSql = @"select  TicketCode,TotalBuyAmount,TotalQty,TrueName,AddDate  from WarehouseInTicket where CustomerCode=@CustomerCode  and TrueName=@TrueName ";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["CustomerCode"] = _CustomerCode;
            dic["TrueName"] = query.UserTrueName;
            strSql += " order by AddDate desc";
            strSql = strSql + SkipPages(query.PageRow * query.PageSize, query.PageSize);//设置每页显示记录条数以及当前页码
            SqlParameter[] SP = DataHelper.dicTosps(dic);
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 判断是否可以修改该申请单
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public bool Get_PuchaseIsCanUpdate(string TicketCode)
        {
            // Counts the request's detail lines that already have an Auditor1 value.
            string strSql = @"select  count(TicketCode)  from WarehouseInTicketDetail where TicketCode=@TicketCode and Auditor1 is not null";
            object obj = SqlHelper.ExecuteScalar(strSql, CommandType.Text, new SqlParameter[] { new SqlParameter("TicketCode", TicketCode) });
            // Editing is allowed only when no detail line has been audited; a null scalar is
            // treated the same as a zero count.
            if (obj == null || DataHelper.ToInt(obj) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 获取超过30天无销售额的商品
        /// </summary>
        /// <returns>滞销商品数据</returns>
        public DataTable GetUnsoldGoodsOver30Days()
        {
            // The cut-off is midnight 50 days before today, sent as a string.
            string Date = DateTime.Now.AddDays(-50).Date.ToString();
            // Anti-join: goods are left-joined to all order lines since the cut-off, and the IS
            // NULL test keeps only enabled goods with no such line.
            string strSql = @"SELECT g.GoodsID,g.GoodsName ,g.ParentCagegoryName,g.CategoryName 
                    FROM Goods g
                    LEFT JOIN (
                        SELECT b.GoodsCode  
                        FROM WareHouseOrderTicket AS a 
                        LEFT JOIN WareHouseOrderTicketDetail AS b ON a.TicketCode = b.TicketCode 
                        WHERE a.AddDate >= @AddDate 
                          AND a.CustomerCode=@CustomerCode
                    ) ordered_goods ON g.GoodsCode = ordered_goods.GoodsCode
                    WHERE g.CustomerCode=@CustomerCode 
                      AND g.IsEnable='是' 
                      AND ordered_goods.GoodsCode IS NULL";
            SqlParameter[] SP = new SqlParameter[] { new SqlParameter("AddDate", Date), new SqlParameter("CustomerCode", _CustomerCode) };
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
        /// <summary>
        /// 获取商品禁用记录
        /// </summary>
        /// <param name="query">禁售记录查询</param>
        /// <returns>禁售记录数据集</returns>
        public DataTable GetGoodsBanRecordToDay( BanRecordQuery query)
        {
            // Today's midnight and tomorrow's midnight bound the search window.
            string Bagin = DateTime.Now.Date.ToString();//当天
            string End = DateTime.Now.Date.AddDays(1).ToString();

            // The window is open at the start and closed at the end, so a ban at exactly today's
            // midnight is excluded while one at tomorrow's midnight is included; query.Type is
            // compared with the goods' IsEnable flag.
            string strSql = @"select a.*  from GoodsBanRecord as a left join Goods as b 
                            on a.CustomerCode=b.CustomerCode and a.GoodsID=b.GoodsID
                            where a.CustomerCode=@CustomerCode and a.BanDate>@Begin and a.BanDate<=@End and b.IsEnable=@Type and a.BanType=@BanType";

            Dictionary<string, string> dic = new Dictionary<string, string>
        {
            { "CustomerCode", _CustomerCode },
            { "Begin", Bagin },
            { "End", End },
            { "Type", query.Type },
            { "BanType", query.BanType }
        };

            // The category filters are added only when set; both keys differ from the five fixed
            // keys above, so Dictionary.Add cannot hit a duplicate.
            if (!string.IsNullOrEmpty(query.ParentCagegoryName))
            {
                strSql += " and a.ParentCagegoryName=@ParentCagegoryName";
                dic.Add("ParentCagegoryName", query.ParentCagegoryName);
            }
            if (!string.IsNullOrEmpty(query.CagegoryName))
            {
                strSql += " and a.CategoryName=@CategoryName";
                dic.Add("CategoryName", query.CagegoryName);
            }
            strSql += " order by GoodsName asc";
            // Paging is applied after ORDER BY GoodsName, with offset PageRow times PageSize.
            strSql = strSql + SkipPages(query.PageRow * query.PageSize, query.PageSize);//设置每页显示记录条数以及当前页码
            SqlParameter[] SP = DataHelper.ToSqlParameter(dic);
            return SqlHelper.GetDataTable(strSql, CommandType.Text, SP);
        }
         /// <summary>
        /// 货位 获取商品列表
        /// </summary>
        /// <param name="GoodsName"></param>
        /// <param name="LocationCode"></param>
        /// <param name="GoodsID"></param>
        /// <param name="ParentCagegoryName"></param>
        /// <param name="CagegoryName"></param>
        /// <param name="LocationCodeNotNull">需要库位不为空</param>
        /// <returns></returns>
        public DataTable GoodsLocationGetList(string GoodsName, string LocationCode, int GoodsID, string ParentCagegoryName, string CagegoryName,bool LocationCodeNotNull=false)
        {
            StringBuilder strSql = new StringBuilder();
            // Both location joins are left joins, so goods without a location appear with a null
            // LocationCode, and goods with several GoodsLocation rows appear once per row.
            strSql.Append(@"select  a.GoodsID,a.GoodsName,a.GoodsCode,c.LocationCode,b.StoreHouseLocationID  from Goods as a
                            left join GoodsLocation as b on a.GoodsID=b.GoodsID
                            left join StoreHouseLocation as c on b.StoreHouseLocationID=c.ID 
                            where a.CustomerCode=@CustomerCode and a.IsEnable='是'");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["CustomerCode"] = _CustomerCode;
            if (!string.IsNullOrEmpty(GoodsName))
            {
                strSql.Append(" and a.GoodsName like '%'+@GoodsName+'%'");
                dic["GoodsName"] = GoodsName;
            }
            if (!string.IsNullOrEmpty(LocationCode))
            {
                strSql.Append(" and c.LocationCode like '%'+@LocationCode+'%'");
                dic["LocationCode"] = LocationCode;
            }
            // Keeps only goods that resolved to a location code; the LocationCode LIKE filter
            // above has the same effect whenever it is used.
            if (LocationCodeNotNull)
            {
                strSql.Append(" and c.LocationCode is not null ");
            }
            // Zero or a negative id means no goods filter; the id is stored as text because the
            // dictionary holds strings.
            if (GoodsID > 0)
            {
                strSql.Append(" and a.GoodsID=@GoodsID");
                dic["GoodsID"] = GoodsID.ToString();
            }
            if (!string.IsNullOrEmpty(ParentCagegoryName))
            {
                strSql.Append(" and a.ParentCagegoryName=@ParentCagegoryName");
                dic["ParentCagegoryName"] = ParentCagegoryName;
            }
            if (!string.IsNullOrEmpty(CagegoryName))
            {
                strSql.Append(" and a.CategoryName=@CagegoryName");
                dic["CagegoryName"] = CagegoryName;
            }
            SqlParameter[] sp = DataHelper.ToSqlParameter(dic);
            return SqlHelper.GetDataTable(strSql.ToString(), CommandType.Text, sp);
        }
        /// <summary>
        /// 获取商品的期初库存信息
        /// </summary>
        /// <param name="OnlyTotalInventory"></param>
        /// <returns></returns>
        public DataTable GetGoodsInventory( bool OnlyTotalInventory = true)
        {
            // The column list is chosen from two fixed strings, so no caller text reaches the SQL;
            // the default returns only code and total inventory.
            string data = "GoodsCode,TotalInventory";
            if (!OnlyTotalInventory)
            {
                data = "GoodsCode,TotalInventory,SjInventory,InwspQuantity,OutwspQuantity";
            }
            string sql = "SELECT "+data+"  FROM  BalanceInventoryPriceView WHERE CustomerCode=@CustomerCode";
            // A null _CustomerCode is sent as DBNull, which makes the equality test match no rows.
            SqlParameter[] SP = new SqlParameter[]
            {
                new SqlParameter("CustomerCode",(object)_CustomerCode ?? DBNull.Value),
            };
            return SqlHelper.GetDataTable(sql.ToString(), CommandType.Text, SP);
        }
    }

}
