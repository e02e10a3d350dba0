/*
 * Reads and writes sales-side records in SQL Server through parameterized SQL run by SqlHelper.
 * The records cover user login and openid binding, mobile menus, delivery-ticket receivables and
 * receipts, merchant applications, visits and sales statistics, and today's purchase pickup
 * progress. Most statements are scoped by the shared _CustomerCode field, while some methods take
 * CustomerCode as an argument instead. Two private helpers build filter or column text that
 * several queries share: ChargeWhere and SalesReturnVisitColumns. Writes that must change two
 * tables together are queued as BathSqlModel items and run as one list by ExecuteTransSqlPar. The
 * AddTrueMoney_ReturnBathSql method only builds such an item and hands it back to the caller.
 */
using MySqlDAL.ClassQueryModel;
using MySqlDAL.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 销售端：登录绑定、菜单、收款、商家申请、拜访与统计、采购取货进度、系统日志
    /// </summary>
    public partial class DAL
    {
        #region 登录和绑定openid

        /// <summary>
        /// Returns the matching account only when user name, password and the current _CustomerCode
        /// all match, so an empty table means failed login. Locked accounts are not filtered out;
        /// IsLocked is returned so the caller can decide, and Openid shows whether the account is
        /// already bound.
        /// </summary>
        public DataTable UserLoginVis(string UserID, string UserPwd)
        {
            string sql = "select UserName,TrueName,IsLocked,Openid from SysUser where UserName=@UserName and Password=@Password and CustomerCode=@CustomerCode";
            // Every parameter is coalesced to "" because an ADO.NET SqlParameter whose Value is
            // null is treated as not supplied and the command fails.
            SqlParameter[] param = {
                new SqlParameter("@UserName", UserID ?? ""),
                new SqlParameter("@Password", UserPwd ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Looks up an account by its bound openid within the current customer. The table has no
        /// password check, so a bound openid alone is enough to find the account.
        /// </summary>
        public DataTable Get_SysUser_byOpenid(string openid)
        {
            string sql = "select UserName,TrueName,IsLocked from SysUser where Openid=@Openid and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Openid", openid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Writes the openid onto the account with this user name in the current customer and
        /// returns the affected row count, which is 0 when the user name does not exist.
        /// </summary>
        public int Post_SysUser_BindOpenid(string openid, string userid)
        {
            string sql = "update SysUser set Openid=@Openid where UserName=@UserName and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Openid", openid ?? ""),
                new SqlParameter("@UserName", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 系统操作日志；第一个参数多为商家编号，也有调用方传公司代码或空
        /// </summary>
        public void Post_SysLog_insert(string ClientNo, string ClientName, string UserID, string LogContent, string LogType, string SysTicketCode, string EventType)
        {
            string sql = @"insert into SysLog (CustomerCode,ClientNo,ClientName,UserID,LogContent,LogType,SysTicketCode,EventType,AddTime)
values(@CustomerCode,@ClientNo,@ClientName,@UserID,@LogContent,@LogType,@SysTicketCode,@EventType,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@ClientName", ClientName ?? ""),
                new SqlParameter("@UserID", UserID ?? ""),
                new SqlParameter("@LogContent", LogContent ?? ""),
                new SqlParameter("@LogType", LogType ?? ""),
                new SqlParameter("@SysTicketCode", SysTicketCode ?? ""),
                new SqlParameter("@EventType", EventType ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        #endregion

        #region 菜单

        /// <summary>
        /// Returns the menus granted to a user, in display order of parent group then child. The
        /// inner join drops grant rows whose MenuID has no Tb_MobileMenu row. Null image, view,
        /// mini-app path and task values become "" so callers can read them as strings.
        /// </summary>
        public DataTable Get_MobileMenu_ByUserID(string CustomerCode, string userid)
        {
            string sql = @"select b.ID as MenuID,b.MenuName,b.ParentName,b.ParentSort,b.ChildSort,ISNULL(b.ImageUrl,'') ImageUrl,ISNULL(b.ViewUrl,'') ViewUrl,ISNULL(b.MiniAppPath,'') MiniAppPath,ISNULL(b.TaskName,'') TaskName
from Tb_MobileUserMenu as a inner join Tb_MobileMenu as b on a.MenuID=b.ID
where a.UserID=@UserID and a.CustomerCode=@CustomerCode order by b.ParentSort asc,b.ChildSort asc";
            SqlParameter[] param = {
                new SqlParameter("@UserID", userid ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Reads the user's saved list of frequently used menu IDs as one stored string, in
        /// whatever format the writer stored it.
        /// </summary>
        public string MobileMenu_UserCommonUse_Get(string CustomerCode, string userid)
        {
            string sql = "select MenuIDList from MobileMenu_UserCommonUse where CustomerCode=@CustomerCode and UserID=@UserID";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@UserID", userid ?? "")
            };
            // No row and an empty list both read as "".
            return DataHelper.ToStringNew(GetScalar(sql, param));
        }

        /// <summary>
        /// Answers whether a row exists for the customer and user pair. Insert adds a row without
        /// checking, and Update only changes an existing row, returning 0 when there is none, so
        /// this check tells which of the two applies.
        /// </summary>
        public bool MobileMenu_UserCommonUse_IsExist(string CustomerCode, string userid)
        {
            string sql = "select count(*) from MobileMenu_UserCommonUse where CustomerCode=@CustomerCode and UserID=@UserID";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@UserID", userid ?? "")
            };
            return DataHelper.ToInt(GetScalar(sql, param)) > 0;
        }

        /// <summary>
        /// Each call adds a new row, so calling it when a row already exists for the pair leaves
        /// more than one row for that user.
        /// </summary>
        public int MobileMenu_UserCommonUse_Insert(string CustomerCode, string userid, string MenuIDList)
        {
            string sql = "insert into MobileMenu_UserCommonUse (CustomerCode,UserID,MenuIDList,ModifyTime) values(@CustomerCode,@UserID,@MenuIDList,@ModifyTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@UserID", userid ?? ""),
                new SqlParameter("@MenuIDList", MenuIDList ?? ""),
                new SqlParameter("@ModifyTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Replaces the whole stored list rather than merging it, and refreshes ModifyTime from the
        /// application clock.
        /// </summary>
        public int MobileMenu_UserCommonUse_Update(string CustomerCode, string userid, string MenuIDList)
        {
            string sql = "update MobileMenu_UserCommonUse set MenuIDList=@MenuIDList,ModifyTime=@ModifyTime where CustomerCode=@CustomerCode and UserID=@UserID";
            SqlParameter[] param = {
                new SqlParameter("@MenuIDList", MenuIDList ?? ""),
                new SqlParameter("@ModifyTime", DateTime.Now),
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@UserID", userid ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 客户新品需求；State 为空或“全部”时取全部
        /// </summary>
        public DataTable ClientNewGoodsApply_Get(string CustomerCode, string State)
        {
            // Newest requests come first. The customer filter always comes first so the optional
            // state condition can be appended with " and".
            string sql = "select a.* from ClientNewGoodsApply as a where a.CustomerCode=@CustomerCode";
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", CustomerCode ?? "") };
            if (!string.IsNullOrEmpty(State) && State != "全部")
            {
                sql += " and a.State=@State";
                param.Add(new SqlParameter("@State", State));
            }
            sql += " order by a.Addtime desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        #endregion

        #region 收款

        /// <summary>
        /// 按商家汇总配送单应收；空或“全部”的条件不过滤。Type：未收款 = 余额大于0，已收款 = 余额不大于0
        /// </summary>
        public DataTable Get_charged_byClienNo(string clientNo, string userid, string Type, string CurrentDate, string Area, string leadUser)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            string where = ChargeWhere(param, "", clientNo, Type, Area);
            DateTime day;
            // An unparsable or empty date adds no date filter. A parsed value keeps only its date,
            // so an input carrying 15:30 still selects from that midnight up to, but not
            // including, the next midnight.
            if (DateTime.TryParse(CurrentDate, out day))
            {
                where += " and TicketCodeDate>=@DayBegin and TicketCodeDate<@DayEnd";
                param.Add(new SqlParameter("@DayBegin", day.Date));
                param.Add(new SqlParameter("@DayEnd", day.Date.AddDays(1)));
            }
            // The responsible person is matched by name here, while the list query matches by
            // person number through ClientInfo.
            if (!string.IsNullOrEmpty(leadUser) && leadUser != "全部")
            {
                where += " and ResponsiblePersonName=@ResponsiblePersonName";
                param.Add(new SqlParameter("@ResponsiblePersonName", leadUser));
            }
            string sql = @"select ClientNo,ClientName,ClientArea,COUNT(*) as TicketNum,SUM(ISNULL(ModTotalMoney,0)) as ModTotalMoney,
SUM(ISNULL(TotalTrueMoney,0)) as TotalTrueMoney,SUM(ISNULL(BalanceMoney,0)) as BalanceMoney
from DeliverTicketCodeTotalFee where " + where + " group by ClientNo,ClientName,ClientArea order by ClientArea asc,ClientName asc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 收款列表，每张配送单一行；分页由调用方在内存中做（合计要算全部行）。
        /// cwqrState：已确认 = 收款明细都经财务确认，未确认 = 有未确认的收款明细；sortType：升序 按单据日期升序，其余降序
        /// </summary>
        public DataTable Get_ClientChargeList_New(string clientNo, string Type, string BeginDate, string EndDate, string area, string leadUserID, string cwqrState, string sortType, int PageRows, int PageSize)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // The "a." prefix is needed because the confirmation subqueries also refer to alias d,
            // and ChargeWhere must run first: it adds @CustomerCode, which the person filter below
            // reuses.
            string where = ChargeWhere(param, "a.", clientNo, Type, area);
            // Begin and end dates are passed as strings and converted by SQL Server. The start is
            // inclusive and the end exclusive, so an end value of a day's midnight excludes that
            // whole day.
            if (!string.IsNullOrEmpty(BeginDate))
            {
                where += " and a.TicketCodeDate>=@BeginDate";
                param.Add(new SqlParameter("@BeginDate", BeginDate));
            }
            if (!string.IsNullOrEmpty(EndDate))
            {
                where += " and a.TicketCodeDate<@EndDate";
                param.Add(new SqlParameter("@EndDate", EndDate));
            }
            if (!string.IsNullOrEmpty(leadUserID) && leadUserID != "全部")
            {
                where += " and a.ClientNo in (select ClientNo from ClientInfo where CustomerCode=@CustomerCode and ResponsiblePersonNo=@ResponsiblePersonNo)";
                param.Add(new SqlParameter("@ResponsiblePersonNo", leadUserID));
            }
            // A receipt line counts as unconfirmed when it is enabled and has an empty
            // Auditor1Result. Voided lines carry a result, so they never count as unconfirmed.
            string unconfirmed = "select ID from DeliverTicketCodeDetailFee as d where d.TicketCode=a.TicketCode and d.ClientNo=a.ClientNo and d.IsEnable='是' and ISNULL(d.Auditor1Result,'')=''";
            if (cwqrState == "未确认")
            {
                where += " and exists (" + unconfirmed + ")";
            }
            else if (cwqrState == "已确认")
            {
                where += " and not exists (" + unconfirmed + ") and exists (select ID from DeliverTicketCodeDetailFee as d where d.TicketCode=a.TicketCode and d.ClientNo=a.ClientNo and d.IsEnable='是')";
            }
            string sql = @"select a.ID,a.TicketCode,a.OrderTicket,a.ClientNo,a.ClientName,a.ClientArea,a.Address,a.TelNo,a.ResponsiblePersonName,a.TicketCodeDate,
ISNULL(a.ModTotalMoney,0) as ModTotalMoney,ISNULL(a.TotalTrueMoney,0) as TotalTrueMoney,ISNULL(a.ReturnMoney,0) as ReturnMoney,ISNULL(a.BalanceMoney,0) as BalanceMoney
from DeliverTicketCodeTotalFee as a where " + where
                + (sortType == "升序" ? " order by a.TicketCodeDate asc" : " order by a.TicketCodeDate desc");
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// Returns a where-clause that always starts with the customer condition, so callers can
        /// keep appending " and ..." safely, and adds the matching parameters to param as a side
        /// effect. The argument a is a column prefix such as "a." or "".
        /// </summary>
        private string ChargeWhere(List<SqlParameter> param, string a, string clientNo, string Type, string Area)
        {
            string where = a + "CustomerCode=@CustomerCode";
            param.Add(new SqlParameter("@CustomerCode", _CustomerCode ?? ""));
            if (!string.IsNullOrEmpty(clientNo))
            {
                where += " and " + a + "ClientNo=@ClientNo";
                param.Add(new SqlParameter("@ClientNo", clientNo));
            }
            if (!string.IsNullOrEmpty(Area) && Area != "全部")
            {
                where += " and " + a + "ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", Area));
            }
            // A null balance is read as 0, so tickets with a null or zero balance count as
            // collected. For example, a balance of 0.01 is uncollected and -5 is collected. Any
            // other Type value adds no balance filter.
            if (Type == "未收款")
            {
                where += " and ISNULL(" + a + "BalanceMoney,0)>0";
            }
            else if (Type == "已收款")
            {
                where += " and ISNULL(" + a + "BalanceMoney,0)<=0";
            }
            return where;
        }

        /// <summary>
        /// Returns the full money breakdown of one ticket in the current customer, with null
        /// amounts read as 0.
        /// </summary>
        public DataTable Get_charge_total_detail(string TicketCode)
        {
            string sql = @"select ID,TicketCode,OrderTicket,ClientNo,ClientName,ClientArea,Address,TelNo,ResponsiblePersonName,TicketCodeDate,OrderTicketTime,
ISNULL(TotalSalePrice,0) TotalSalePrice,ISNULL(TotalDiscountAmount,0) TotalDiscountAmount,ISNULL(ModTotalMoney,0) ModTotalMoney,ISNULL(BalanceOffsetMoney,0) BalanceOffsetMoney,
ISNULL(DeductionVolumeMoney,0) DeductionVolumeMoney,ISNULL(ReturnMoney,0) ReturnMoney,ISNULL(TotalTrueMoney,0) TotalTrueMoney,ISNULL(BalanceMoney,0) BalanceMoney
from DeliverTicketCodeTotalFee where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_charge_Detail_detail(string TicketCode)
        {
            // TrueQuantity falls back to Quantity when it was never filled in, and ReturnQuantity
            // defaults to 0. The float conversion keeps the returned numbers without trailing
            // decimal places.
            string sql = @"select b.ID,b.GoodsCode,b.GoodsName,b.DictContent,CONVERT(float,b.Quantity) as Quantity,CONVERT(float,ISNULL(b.TrueQuantity,b.Quantity)) as TrueQuantity,
CONVERT(float,ISNULL(b.ReturnQuantity,0)) as ReturnQuantity,b.DiscountPrice,b.DiscountAmount
from WarehouseOutTicket as a inner join WarehouseOutTicketDetail as b on a.TicketCode=b.TicketCode
where a.TicketCode=@TicketCode and a.CustomerCode=@CustomerCode order by b.GoodsName asc";
            SqlParameter[] param = {
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 应收汇总按收款金额累加实收、冲减余额（在语句里相加，同时的收款都计入）
        /// </summary>
        public BathSqlModel Post_DeliverTicketCodeTotalFee_AddTrueMoney_ReturnBathSql(string ClientNO, string TicketCode, decimal TrueMoney)
        {
            string sql = "update DeliverTicketCodeTotalFee set TotalTrueMoney=ISNULL(TotalTrueMoney,0)+@TrueMoney,BalanceMoney=ISNULL(BalanceMoney,0)-@TrueMoney where ClientNo=@ClientNo and TicketCode=@TicketCode";
            SqlParameter[] param = {
                new SqlParameter("@TrueMoney", TrueMoney),
                new SqlParameter("@ClientNo", ClientNO ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return new BathSqlModel { sql = sql, sps = param };
        }

        /// <summary>
        /// 单笔收款：记一条收款明细（商家信息取自应收汇总），并在同一事务里冲减应收余额
        /// </summary>
        public void Post_charge_insert(string TicketCode, string TrueMoney, string description, string Accounttype, string ClientNO, string UserID, string yhUserName)
        {
            // The amount arrives as text and is converted by DataHelper.ToDecimal before both
            // statements use the same decimal value.
            decimal money = DataHelper.ToDecimal(TrueMoney);
            List<BathSqlModel> list = new List<BathSqlModel>();
            // The receipt line copies merchant, area, address and order fields from the summary
            // row through insert-select. If no summary row matches ticket, merchant and customer,
            // nothing is inserted, and the update below changes nothing either.
            list.Add(new BathSqlModel
            {
                sql = @"insert into DeliverTicketCodeDetailFee (CustomerCode,ClientNo,ClientName,ClientArea,Address,TicketCode,OrderTicket,TrueMoney,Recdate,FinancialpersonUserID,Financialperson,Accounttype,IsEnable,Note)
select CustomerCode,ClientNo,ClientName,ClientArea,Address,TicketCode,OrderTicket,@TrueMoney,@Recdate,@UserID,@UserName,@Accounttype,'是',@Note
from DeliverTicketCodeTotalFee where TicketCode=@TicketCode and ClientNo=@ClientNo and CustomerCode=@CustomerCode",
                sps = new SqlParameter[] {
                    new SqlParameter("@TrueMoney", money),
                    new SqlParameter("@Recdate", DateTime.Now),
                    new SqlParameter("@UserID", UserID ?? ""),
                    new SqlParameter("@UserName", yhUserName ?? ""),
                    new SqlParameter("@Accounttype", Accounttype ?? ""),
                    new SqlParameter("@Note", description ?? ""),
                    new SqlParameter("@TicketCode", TicketCode ?? ""),
                    new SqlParameter("@ClientNo", ClientNO ?? ""),
                    new SqlParameter("@CustomerCode", _CustomerCode ?? "")
                }
            });
            // Applies the same relative arithmetic as AddTrueMoney_ReturnBathSql, but also filters
            // by customer. For example, a balance of 100 with a receipt of 40 leaves 60 and raises
            // TotalTrueMoney by 40.
            list.Add(new BathSqlModel
            {
                sql = "update DeliverTicketCodeTotalFee set TotalTrueMoney=ISNULL(TotalTrueMoney,0)+@TrueMoney,BalanceMoney=ISNULL(BalanceMoney,0)-@TrueMoney where TicketCode=@TicketCode and ClientNo=@ClientNo and CustomerCode=@CustomerCode",
                sps = new SqlParameter[] {
                    new SqlParameter("@TrueMoney", money),
                    new SqlParameter("@TicketCode", TicketCode ?? ""),
                    new SqlParameter("@ClientNo", ClientNO ?? ""),
                    new SqlParameter("@CustomerCode", _CustomerCode ?? "")
                }
            });
            // Both queued statements go to ExecuteTransSqlPar in list order, as one batch.
            SqlHelper.ExecuteTransSqlPar(list);
        }

        /// <summary>
        /// 作废一条有效的收款明细：把金额加回应收余额，明细记为作废（Auditor1Result 有值，之后不能再作废）
        /// </summary>
        public void Post_charge_Discard(string ID, string userid)
        {
            // Order matters: the first statement reads the receipt line only while it is still
            // enabled, so running the disable step first would leave the balance unrestored. For
            // example, a 40 receipt on a ticket with balance 60 takes TotalTrueMoney down by 40
            // and brings the balance back to 100.
            List<BathSqlModel> list = new List<BathSqlModel>();
            list.Add(new BathSqlModel
            {
                sql = @"update DeliverTicketCodeTotalFee set TotalTrueMoney=ISNULL(TotalTrueMoney,0)-a.TrueMoney,BalanceMoney=ISNULL(BalanceMoney,0)+a.TrueMoney
from (select TicketCode,ClientNo,CustomerCode,TrueMoney from DeliverTicketCodeDetailFee where ID=@ID and IsEnable='是') as a
where DeliverTicketCodeTotalFee.TicketCode=a.TicketCode and DeliverTicketCodeTotalFee.ClientNo=a.ClientNo and DeliverTicketCodeTotalFee.CustomerCode=a.CustomerCode",
                sps = new SqlParameter[] { new SqlParameter("@ID", ID ?? "") }
            });
            // Disabling and stamping Auditor1Result makes the line count as neither enabled nor
            // unconfirmed afterwards. A second call for the same ID matches nothing in either
            // statement, so it changes no amounts.
            list.Add(new BathSqlModel
            {
                sql = "update DeliverTicketCodeDetailFee set IsEnable='否',Auditor1Result='作废',Auditor1=@Auditor1,Auditor1Time=@Auditor1Time where ID=@ID and IsEnable='是'",
                sps = new SqlParameter[] {
                    new SqlParameter("@Auditor1", userid ?? ""),
                    new SqlParameter("@Auditor1Time", DateTime.Now),
                    new SqlParameter("@ID", ID ?? "")
                }
            });
            SqlHelper.ExecuteTransSqlPar(list);
        }

        /// <summary>
        /// 收费人自己在时段内录入的收款明细
        /// </summary>
        public DataTable Get_charge_SinglePerson(string userid, string CustomerCode, string BeginDate, string EndDate)
        {
            string sql = @"select ID,TicketCode,OrderTicket,ClientNo,ClientName,ClientArea,TrueMoney,Accounttype,Recdate,IsEnable,ISNULL(Auditor1Result,'') Auditor1Result,Note
from DeliverTicketCodeDetailFee where FinancialpersonUserID=@UserID and CustomerCode=@CustomerCode and Recdate>=@BeginDate and Recdate<@EndDate order by Recdate desc";
            SqlParameter[] param = {
                new SqlParameter("@UserID", userid ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@BeginDate", BeginDate ?? ""),
                new SqlParameter("@EndDate", EndDate ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 在线支付

        /// <summary>
        /// Sets the payment state of one order in the current customer and returns the affected row
        /// count, which is 0 when the order code is not found.
        /// </summary>
        public int Post_WareHouseOrderTicket_PayStateUpdate(string state, string orderTicket)
        {
            string sql = "update WareHouseOrderTicket set PayState=@PayState where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@PayState", state ?? ""),
                new SqlParameter("@TicketCode", orderTicket ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Finds the order or orders carrying this payment transaction id within the current
        /// customer and returns all their columns.
        /// </summary>
        public DataTable Get_WareHouseOrderTicket_ByPayTransaction_id(string PayTransaction_id)
        {
            string sql = "select * from WareHouseOrderTicket where PayTransaction_id=@PayTransaction_id and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@PayTransaction_id", PayTransaction_id ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 商家申请

        /// <summary>
        /// 该销售负责区域内某状态的商家申请
        /// </summary>
        public DataTable Get_ClientApply(string Type, string userid)
        {
            string sql = @"select * from ClientApplayCheckTable where CustomerCode=@CustomerCode and CheckState=@CheckState
and ClientArea in (select Area from WorkerAreaInf where woId=@Userid and CustomerCode=@CustomerCode) order by ApplayTime desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@CheckState", Type ?? ""),
                new SqlParameter("@Userid", userid ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Area 是 'a','b' 形式的区域列表（空列表查不到数据）；Type/Tel/ClientName 为空时不过滤
        /// </summary>
        public DataTable Get_ClientApplyV2(ClientApplyQuery query, string Area)
        {
            // Parameters are collected as name-value pairs and turned into SqlParameters only at
            // the end. The keys are the placeholder names without the "@" sign.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string sql = "select * from ClientApplayCheckTable where ClientArea in (" + InParameters(Area, "Area", dictionary) + ") and CustomerCode=@CustomerCode";
            // Unlike most methods here, _CustomerCode is stored without a "" fallback.
            dictionary["CustomerCode"] = _CustomerCode;
            if (!string.IsNullOrEmpty(query.Type))
            {
                sql += " and CheckState=@CheckState";
                dictionary["CheckState"] = query.Type;
            }
            if (!string.IsNullOrEmpty(query.Tel))
            {
                // Phone and name are substring matches: the value is wrapped in % on the SQL side,
                // so a search for 138 also finds 0138 and 1380.
                sql += " and ClientTel like '%'+@Tel+'%'";
                dictionary["Tel"] = query.Tel;
            }
            if (!string.IsNullOrEmpty(query.ClientName))
            {
                sql += " and ClientName like '%'+@ClientName+'%'";
                dictionary["ClientName"] = query.ClientName;
            }
            sql += " order by ApplayTime desc";
            // The page clause is appended after ORDER BY. Its first argument is PageRow * PageSize
            // rows, so PageRow counts from zero: PageRow 2 with PageSize 10 starts after the first
            // 20 rows.
            sql += SkipPages(query.PageRow * query.PageSize, query.PageSize);
            return SqlHelper.GetDataTable(sql, CommandType.Text, DataHelper.dicTosps(dictionary));
        }

        /// <summary>
        /// Records the review result, reviewer and time on one application and returns the affected
        /// row count. It does not check the current CheckState, so a reviewed application can be
        /// overwritten.
        /// </summary>
        public int Post_ClientTable_Update(string ID, string CheckState, string userid, string CheckNote)
        {
            string sql = "update ClientApplayCheckTable set CheckState=@CheckState,CheckUser=@CheckUser,CheckTime=@CheckTime,CheckNote=@CheckNote where ID=@ID and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@CheckState", CheckState ?? ""),
                new SqlParameter("@CheckUser", userid ?? ""),
                new SqlParameter("@CheckTime", DateTime.Now),
                new SqlParameter("@CheckNote", CheckNote ?? ""),
                new SqlParameter("@ID", ID ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        #endregion

        #region 首页滚动图

        /// <summary>
        /// Banners are ordered by Sort, with ID breaking ties so the order stays stable. Only the
        /// current customer filters the rows.
        /// </summary>
        public DataTable Get_PhoneHomeBanner(string userid)
        {
            string sql = "select Type,BannerUrl,ActiveName,ClieckType,MainEditID from PhoneHomeBannerTable where CustomerCode=@CustomerCode order by Sort asc,ID asc";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 销售统计

        /// <summary>
        /// 时段内（含起不含止）未作废销售订单的明细，调用方按区域汇总
        /// </summary>
        public DataTable Get_GoodsSale_Statistics_XSNum(string BeginDate, string EndDate)
        {
            // BuyAmount is worked out per line as quantity times buy price, with nulls as 0. For
            // example, 3 units at buy price 4 give 12. An order whose State is null still counts,
            // because only the voided state is excluded.
            string sql = @"select a.TicketCode,a.ClientArea,ISNULL(b.Quantity,0) as Quantity,ISNULL(b.DiscountPrice,0) as DiscountPrice,ISNULL(b.DiscountAmount,0) as DiscountAmount,
ISNULL(b.Quantity,0)*ISNULL(b.Buyprice,0) as BuyAmount
from WareHouseOrderTicket as a inner join WareHouseOrderTicketDetail as b on a.TicketCode=b.TicketCode
where a.CustomerCode=@CustomerCode and a.AddDate>=@BeginDate and a.AddDate<@EndDate and ISNULL(a.State,'')!='已作废'";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@BeginDate", BeginDate ?? ""),
                new SqlParameter("@EndDate", EndDate ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 按品类或区域筛选后，每个货物一行的销售统计（列同区域统计）
        /// </summary>
        public DataTable Get_GoodsSale_Statistics(string Userid, string BeginDate, string EndDate, string CategoryName, string area)
        {
            string sql = @"select b.GoodsName,b.CategoryName,SUM(b.Quantity) as Quantity,SUM(b.DiscountAmount) as DiscountAmount,AVG(b.DiscountPrice) as DiscountPrice,
COUNT(distinct a.TicketCode) as scount,SUM(b.Quantity*ISNULL(b.Buyprice,0)) as BuyAmount,SUM(b.DiscountAmount)-SUM(b.Quantity*ISNULL(b.Buyprice,0)) as ProfitAmount
from WareHouseOrderTicket as a inner join WareHouseOrderTicketDetail as b on a.TicketCode=b.TicketCode
where a.CustomerCode=@CustomerCode and a.AddDate>=@BeginDate and a.AddDate<@EndDate and ISNULL(a.State,'')!='已作废'";
            List<SqlParameter> param = new List<SqlParameter> {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@BeginDate", BeginDate ?? ""),
                new SqlParameter("@EndDate", EndDate ?? "")
            };
            if (!string.IsNullOrEmpty(CategoryName))
            {
                sql += " and b.CategoryName=@CategoryName";
                param.Add(new SqlParameter("@CategoryName", CategoryName));
            }
            if (!string.IsNullOrEmpty(area))
            {
                sql += " and a.ClientArea=@ClientArea";
                param.Add(new SqlParameter("@ClientArea", area));
            }
            sql += " group by b.GoodsName,b.CategoryName order by SUM(b.DiscountAmount) desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        #endregion

        #region 销售人员拜访

        /// <summary>
        /// 启用商家的活跃度。lastDay/VisitDay：距最后下单/拜访的天数（从未则 10000）。
        /// 周期 = days（数字时）否则商家的采购周期；周期内下过单为“活跃”，否则周期内拜访过为“不活跃/已拜访”，再否则“不活跃”
        /// </summary>
        public DataTable Get_Client_IsActive(string XsUserid, string ClientName, string XsUserName, string Area, string days)
        {
            int cycle;
            List<SqlParameter> param = new List<SqlParameter> { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
            string cycleSql = "ISNULL(a.PurchasingCycle,0)";
            // A numeric days value is passed as one parameter for every merchant. Otherwise each
            // merchant's own PurchasingCycle is inlined, with null read as 0, and a cycle of 0
            // treats only an order placed today as active.
            if (int.TryParse(days, out cycle))
            {
                cycleSql = "@Cycle";
                param.Add(new SqlParameter("@Cycle", cycle));
            }
            string sql = @"select x.ClientNo,x.ClientName,x.ClientArea,x.ResponsiblePersonName,x.lastDay,x.VisitTime,x.VisitDay,
case when x.lastDay<=x.Cycle then '活跃' when x.VisitDay<=x.Cycle then '不活跃/已拜访' else '不活跃' end as Cstate
from (
select a.ClientNo,a.ClientName,a.ClientArea,ISNULL(a.ResponsiblePersonName,'') as ResponsiblePersonName," + cycleSql + @" as Cycle,
ISNULL(DATEDIFF(DAY,b.LastDate,GETDATE()),10000) as lastDay,c.VisitTime,ISNULL(DATEDIFF(DAY,c.VisitTime,GETDATE()),10000) as VisitDay
from ClientInfo as a
left join (select ClientNo,MAX(AddDate) as LastDate from WareHouseOrderTicket where CustomerCode=@CustomerCode and ISNULL(State,'')!='已作废' group by ClientNo) as b on a.ClientNo=b.ClientNo
left join (select ClientNo,MAX(VisitTime) as VisitTime from ClientVisitBySalesPerson where CustomerCode=@CustomerCode group by ClientNo) as c on a.ClientNo=c.ClientNo
where a.CustomerCode=@CustomerCode and a.IsEnable='启用'";
            if (!string.IsNullOrEmpty(ClientName))
            {
                sql += " and a.ClientName like '%'+@ClientName+'%'";
                param.Add(new SqlParameter("@ClientName", ClientName));
            }
            if (!string.IsNullOrEmpty(XsUserName) && XsUserName != "全部")
            {
                sql += " and a.ResponsiblePersonName=@XsUserName";
                param.Add(new SqlParameter("@XsUserName", XsUserName));
            }
            if (!string.IsNullOrEmpty(Area) && Area != "全部")
            {
                sql += " and a.ClientArea=@Area";
                param.Add(new SqlParameter("@Area", Area));
            }
            // Closing the derived table after the optional filters keeps them on the inner query,
            // where the columns are still named a.*.
            sql += ") as x";
            return SqlHelper.GetDataTable(sql, CommandType.Text, param.ToArray());
        }

        /// <summary>
        /// 当天已有该商家的拜访记录为“无效”，否则“有效”
        /// </summary>
        public string Get_ClientVisitBySalesPerson_IsExist(string CustomerCode, string ClientNo)
        {
            string sql = "select count(*) from ClientVisitBySalesPerson where CustomerCode=@CustomerCode and ClientNo=@ClientNo and VisitTime>=@Today";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@Today", DateTime.Now.Date)
            };
            return DataHelper.ToInt(GetScalar(sql, param)) > 0 ? "无效" : "有效";
        }

        public int Post_ClientVisitBySalesPerson_Insert(ClientVisitBySalesPersonModel m, string CustomerCode)
        {
            string sql = @"insert into ClientVisitBySalesPerson (CustomerCode,ClientNo,ClientName,VisitTime,VisitType,VisitAccount,VisitNote,IsValid,AddTime)
values(@CustomerCode,@ClientNo,@ClientName,@VisitTime,@VisitType,@VisitAccount,@VisitNote,@IsValid,@AddTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@ClientNo", m.ClientNo ?? ""),
                new SqlParameter("@ClientName", m.ClientName ?? ""),
                new SqlParameter("@VisitTime", string.IsNullOrEmpty(m.VisitTime) ? (object)DateTime.Now : m.VisitTime),
                new SqlParameter("@VisitType", m.VisitType ?? ""),
                new SqlParameter("@VisitAccount", m.VisitAccount ?? ""),
                new SqlParameter("@VisitNote", m.VisitNote ?? ""),
                new SqlParameter("@IsValid", m.IsValid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 有效拜访后，拜访人成为尚无负责销售（已解绑）的商家的负责人
        /// </summary>
        public void Post_ClientInfo_UpdateResponsiblePersonName(string ClientNo, string VisitAccount)
        {
            string sql = @"update ClientInfo set ResponsiblePersonNo=@UserName,ResponsiblePersonName=(select TrueName from SysUser where UserName=@UserName and CustomerCode=@CustomerCode)
where ClientNo=@ClientNo and CustomerCode=@CustomerCode and ISNULL(ResponsiblePersonName,'')=''";
            SqlParameter[] param = {
                new SqlParameter("@UserName", VisitAccount ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Returns the merchant's profile within the current customer, with a missing responsible
        /// person shown as "".
        /// </summary>
        public DataTable Get_ClientInfo_Visit_Person(string ClientNo)
        {
            string sql = @"select ClientNo,ClientName,ClientArea,Address,TelNo,TelPerson,ISNULL(ResponsiblePersonName,'') ResponsiblePersonName,PurchasingCycle,AddDate
from ClientInfo where ClientNo=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        public DataTable Get_ClientInfo_Visit_Record(string ClientNo)
        {
            // The left join keeps visits by accounts missing from SysUser, and shows the account
            // itself as the name.
            string sql = @"select a.VisitTime,a.VisitType,a.VisitAccount,ISNULL(b.TrueName,a.VisitAccount) as VisitName,a.VisitNote,a.IsValid
from ClientVisitBySalesPerson as a left join SysUser as b on a.VisitAccount=b.UserName and a.CustomerCode=b.CustomerCode
where a.ClientNo=@ClientNo and a.CustomerCode=@CustomerCode order by a.VisitTime desc";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 商家买过的货物（未作废订单），按数量多的在前
        /// </summary>
        public DataTable Get_ClientInfo_Visit_PurchaseGoods(string ClientNo)
        {
            // Groups by goods code, name and dictionary content, so the same code with different
            // names or contents forms separate rows. LastDate is the most recent order date for
            // that group.
            string sql = @"select b.GoodsCode,b.GoodsName,b.DictContent,CONVERT(float,SUM(b.Quantity)) as Quantity,COUNT(distinct a.TicketCode) as TicketNum,MAX(a.AddDate) as LastDate
from WareHouseOrderTicket as a inner join WareHouseOrderTicketDetail as b on a.TicketCode=b.TicketCode
where a.ClientNo=@ClientNo and a.CustomerCode=@CustomerCode and ISNULL(a.State,'')!='已作废'
group by b.GoodsCode,b.GoodsName,b.DictContent order by SUM(b.Quantity) desc";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 每个销售在时段内（含起不含止）的拜访、有效拜访、退货单、退货金额、新增商家数；只列有数的人
        /// </summary>
        public DataTable Get_SalesReturnVisitStatisticsPro(string CustomerCode, string BeginDate, string EndDate)
        {
            string sql = "select * from (select a.UserName,a.TrueName," + SalesReturnVisitColumns("a.UserName", "a.TrueName")
                + " from SysUser as a where a.CustomerCode=@CustomerCode) as x where x.VisitNum>0 or x.ReturnNum>0 or x.AddClientNum>0 order by x.VisitNum desc";
            return SqlHelper.GetDataTable(sql, CommandType.Text, SalesReturnVisitParameters(CustomerCode, BeginDate, EndDate));
        }

        public DataTable Get_SalesReturnVisitStatistics_Total(string CustomerCode, string BeginDate, string EndDate)
        {
            // With no user columns the subqueries are not correlated, so this SELECT without FROM
            // returns one row of totals over all users in the period.
            string sql = "select " + SalesReturnVisitColumns(null, null);
            return SqlHelper.GetDataTable(sql, CommandType.Text, SalesReturnVisitParameters(CustomerCode, BeginDate, EndDate));
        }

        /// <summary>
        /// Builds five subquery columns that share one date range: start inclusive, end exclusive.
        /// Visits and returns are tied to the user by UserName, but new merchants are tied by
        /// matching AddUserName to TrueName. For example, passing "a.UserName" appends " and
        /// VisitAccount=a.UserName".
        /// </summary>
        private static string SalesReturnVisitColumns(string userName, string trueName)
        {
            string visit = "from ClientVisitBySalesPerson where CustomerCode=@CustomerCode and VisitTime>=@BeginDate and VisitTime<@EndDate" + (userName == null ? "" : " and VisitAccount=" + userName);
            string back = "from WareHouseReturnTicket where CustomerCode=@CustomerCode and AddDate>=@BeginDate and AddDate<@EndDate" + (userName == null ? "" : " and UserName=" + userName);
            string client = "from ClientInfo where CustomerCode=@CustomerCode and AddDate>=@BeginDate and AddDate<@EndDate" + (trueName == null ? "" : " and AddUserName=" + trueName);
            return "(select count(*) " + visit + ") as VisitNum,(select count(*) " + visit + " and IsValid='有效') as ValidVisitNum,"
                + "(select count(*) " + back + ") as ReturnNum,(select ISNULL(SUM(TotalDiscountAmount),0) " + back + ") as ReturnAmount,"
                + "(select count(*) " + client + ") as AddClientNum";
        }

        /// <summary>
        /// Shared by the per-user and total queries so both bind the same three placeholders used
        /// by SalesReturnVisitColumns.
        /// </summary>
        private SqlParameter[] SalesReturnVisitParameters(string CustomerCode, string BeginDate, string EndDate)
        {
            return new SqlParameter[] {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@BeginDate", BeginDate ?? ""),
                new SqlParameter("@EndDate", EndDate ?? "")
            };
        }

        /// <summary>
        /// 时段内（含起不含止）新建的商家
        /// </summary>
        public DataTable GetAddClient(string BeginDate, string EndDate)
        {
            string sql = @"select ClientNo,ClientName,ClientArea,Address,ISNULL(AddUserName,'') AddUserName,ISNULL(ResponsiblePersonName,'') ResponsiblePersonName,AddDate
from ClientInfo where CustomerCode=@CustomerCode and AddDate>=@BeginDate and AddDate<@EndDate order by AddDate desc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@BeginDate", BeginDate ?? ""),
                new SqlParameter("@EndDate", EndDate ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion

        #region 采购取货

        /// <summary>
        /// 今天各取货地址的进度（同 Get_GoodsAddress 的范围）：需求数量、已确认数量、货物种数
        /// </summary>
        public DataTable Get_GoodsAddress_SpeedOfProgress(string userid, string CgType)
        {
            // Progress covers purchase tickets added from today's midnight onward. Only lines with
            // a confirming person add to AlreadyQuantity. For example, a line of 5 confirmed with
            // true quantity 4 plus an unconfirmed line of 3 gives AllQuantity 8 and
            // AlreadyQuantity 4.
            string sql = @"select b.GoodsAdress,CONVERT(float,SUM(b.Quantity)) as AllQuantity,
CONVERT(float,SUM(case when ISNULL(b.ConfirmPerson,'')!='' then ISNULL(b.TrueQuantity,0) else 0 end)) as AlreadyQuantity,COUNT(distinct b.GoodsName) as CategoryNameCount
from WarehouseInTicket as a inner join WarehouseInTicketDetail as b on a.TicketCode=b.TicketCode
where a.AddDate>=@AddDate and a.TicketType='采购' and b.PrivateWarehouseFlag=@CgType and a.CustomerCode=@CustomerCode
group by b.GoodsAdress order by b.GoodsAdress asc";
            SqlParameter[] param = {
                new SqlParameter("@AddDate", DateTime.Now.Date),
                new SqlParameter("@CgType", (CgType == "1") ? "及时采购" : "备货采购"),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        #endregion
    }
}
