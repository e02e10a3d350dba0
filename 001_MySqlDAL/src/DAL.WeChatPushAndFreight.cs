/*
 * Provides SQL access for several jobs: WeChat push templates, push results and subscribers,
 * unbinding a merchant account from WeChat, and fee records written after online payment. Each
 * method builds a parameterized statement and hands it to `SqlHelper`, and most string arguments
 * that are null are sent as empty strings. The two fee inserts copy columns straight out of
 * `WareHouseOrderTicket` with `INSERT ... SELECT`. They only produce a row when that order is
 * already marked '已支付'. The update instead adjusts an existing total row by a delivery-order
 * payment amount.
 */
using MySqlDAL.Model;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    /// <summary>
    /// 微信消息推送、商家账号解绑、线上支付后的运费记录
    /// </summary>
    public partial class DAL
    {
        #region 微信消息推送
        /// <summary>
        /// 公司的消息模板（带占位符的推送内容及其中文说明）
        /// </summary>
        public DataTable Wx_GetMouldValue(string CustomerCode, string MouldName)
        {
            // Both the company code and the template name must match, so an unknown template name
            // matches no rows. No default template is read instead.
            string sql = "select MouldValue,MouldValueCn from CompanyWxMsgPushMouldTable where CustomerCode=@CustomerCode and MouldName=@MouldName";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@MouldName", MouldName ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 记录一次推送结果
        /// </summary>
        public int Wx_MsgPush_Insert(CompanyWxMsgPushResultTableModel m)
        {
            // Every column is written from the model as given, and null model fields are stored as
            // empty strings rather than NULL.
            string sql = @"insert into CompanyWxMsgPushResultTable (CustomerCode,MouldName,MouldValueCn,PushResult,PushMsg,PushTime,PushUser,PushOpenid,ReciverUser)
values(@CustomerCode,@MouldName,@MouldValueCn,@PushResult,@PushMsg,@PushTime,@PushUser,@PushOpenid,@ReciverUser)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", m.CustomerCode ?? ""),
                new SqlParameter("@MouldName", m.MouldName ?? ""),
                new SqlParameter("@MouldValueCn", m.MouldValueCn ?? ""),
                new SqlParameter("@PushResult", m.PushResult ?? ""),
                new SqlParameter("@PushMsg", m.PushMsg ?? ""),
                new SqlParameter("@PushTime", m.PushTime ?? ""),
                new SqlParameter("@PushUser", m.PushUser ?? ""),
                new SqlParameter("@PushOpenid", m.PushOpenid ?? ""),
                new SqlParameter("@ReciverUser", m.ReciverUser ?? "")
            };
            // The caller receives whatever count `SqlHelper.ExcuteNonQuery` reports for this
            // single-row insert.
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 订阅了“订单自动任务通知”的员工
        /// </summary>
        public DataTable Get_NeedPushMsgAfterAutoHandOrder(string CustomerCode)
        {
            // The two public wrappers differ only in the notification-type literal they pass to
            // `Get_PushMsgUser`.
            return Get_PushMsgUser(CustomerCode, "订单自动任务通知");
        }

        /// <summary>
        /// 订阅了“货物到仓通知”的员工
        /// </summary>
        public DataTable Get_NeedPushMsgAfterGoodsUp(string CustomerCode)
        {
            return Get_PushMsgUser(CustomerCode, "货物到仓通知");
        }

        /// <summary>
        /// Shared subscriber lookup that filters the view by company and notification type. `Type`
        /// comes only from the literal strings in the wrappers above.
        /// </summary>
        private DataTable Get_PushMsgUser(string CustomerCode, string Type)
        {
            string sql = "select UserName,TrueName,Openid from CompanyWxPushMsgUserView where CustomerCode=@CustomerCode and Type=@Type";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@Type", Type)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }
        #endregion

        /// <summary>
        /// 销售端为商家账号解除微信绑定（无需商家密码）
        /// </summary>
        public int RelieveWxOpenid(string AccountNo, string CustomerCode)
        {
            // Nulling `Openid` and `UnionID` removes the WeChat binding. Matching on both account
            // number and company leaves the same account number under another company untouched. A
            // count of 0 means no such account.
            string sql = "update ClientAccountInfo set Openid=NULL,UnionID=NULL,ModTime=@ModTime where AccountNo=@AccountNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@ModTime", DateTime.Now),
                new SqlParameter("@AccountNo", AccountNo ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        #region 线上支付后的运费记录
        /// <summary>
        /// 销售单线上支付后记一笔收款明细（配送单号在生成配送单时补上）
        /// </summary>
        public void Post_DeliverTicketCodeDetailFee_Insert(string TicketCode, string PayUserID)
        {
            // `INSERT ... SELECT` inserts nothing, and raises nothing, when the ticket is unknown,
            // belongs to another company, or is not yet '已支付'. `PayUserID` fills both person
            // columns, a null `PayMoney` is recorded as 0, and the payment transaction id is kept
            // in `Note`.
            string sql = @"insert into DeliverTicketCodeDetailFee (OrderTicket,CustomerCode,CustomerName,ClientNo,ClientName,ClientArea,Address,TrueMoney,Recdate,FinancialpersonUserID,Financialperson,Accounttype,IsEnable,Note)
select a.TicketCode,a.CustomerCode,a.CustomerName,a.ClientNo,a.ClientName,a.ClientArea,a.Address,ISNULL(a.PayMoney,0),@Recdate,@PayUserID,@PayUserID,'线上支付','是',a.PayTransaction_id
from WareHouseOrderTicket as a where a.TicketCode=@TicketCode and a.CustomerCode=@CustomerCode and a.PayState='已支付'";
            // The company comes from the instance's `_CustomerCode`, not from an argument, so this
            // DAL must already be set to the order's company.
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Recdate", DateTime.Now),
                new SqlParameter("@PayUserID", PayUserID ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            // The affected-row count is discarded, so the caller cannot tell whether the order
            // qualified.
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 销售单线上支付后建费用总单：已收为支付金额，余额为应收减已收
        /// </summary>
        public void Post_DeliverTicketCodeTotalFee_Insert(string TicketCode, string PayUserID)
        {
            // The balance is `TotalMoney` minus `PayMoney`, with nulls read as 0. For example, a
            // total of 120 with 100 paid gives `BalanceMoney` 20 and `TotalTrueMoney` 100.
            // `TotalMoney` is copied into the original-discount, discount and modified-total
            // columns, and `ReturnMoney` starts at 0. The left join keeps the row even without a
            // matching client, leaving `TelNo` null.
            string sql = @"insert into DeliverTicketCodeTotalFee (OrderTicket,CustomerCode,ClientNo,ClientName,ClientArea,Address,TelNo,ResponsiblePersonName,OrderTicketTime,TicketType,
TotalSalePrice,OldTotalDiscountAmount,TotalDiscountAmount,ModTotalMoney,TotalTrueMoney,ReturnMoney,BalanceMoney,AddDate,AddPerson,BalanceOffsetMoney,DeductionVolumeMoney,Jstate)
select a.TicketCode,a.CustomerCode,a.ClientNo,a.ClientName,a.ClientArea,a.Address,b.TelNo,a.ResponsiblePersonName,a.AddDate,a.TicketType,
a.TotalSaleAmount,a.TotalMoney,a.TotalMoney,a.TotalMoney,ISNULL(a.PayMoney,0),0,ISNULL(a.TotalMoney,0)-ISNULL(a.PayMoney,0),@AddDate,@PayUserID,a.BalanceOffsetMoney,a.DeductionVolumeMoney,'线上支付'
from WareHouseOrderTicket as a left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo
where a.TicketCode=@TicketCode and a.CustomerCode=@CustomerCode and a.PayState='已支付'";
            // As with the detail insert, the company filter uses `_CustomerCode` and the timestamp
            // is the application host's local clock.
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateTime.Now),
                new SqlParameter("@PayUserID", PayUserID ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// 配送单线上支付：总单已收加上、余额减去支付金额
        /// </summary>
        public void Post_DeliverTicketCodeTotalFee_Update_ByPs(string TicketCode, decimal PayMoney)
        {
            // Each call shifts the payment from balance to received. For example, received 50 and
            // balance 70 with a payment of 30 become 80 and 40. Calling it again applies the
            // payment a second time, and null columns are treated as 0 first.
            string sql = "update DeliverTicketCodeTotalFee set TotalTrueMoney=ISNULL(TotalTrueMoney,0)+@PayMoney,BalanceMoney=ISNULL(BalanceMoney,0)-@PayMoney,Jstate='线上支付' where TicketCode=@TicketCode and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@PayMoney", PayMoney),
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            // No result is returned, so a ticket with no total row passes silently.
            SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }
        #endregion
    }
}
