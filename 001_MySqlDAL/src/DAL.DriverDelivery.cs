/*
 * Reads and writes the delivery-side tables (purchase receipts, outbound delivery tickets, return
 * tickets, client delivery order, goods pictures and notes, logins, user preferences and payment
 * state) through SqlHelper, always with parameterised SQL except for generated ticket-code
 * prefixes. Nearly every query is scoped by the shared _CustomerCode field, and many restrict rows
 * to today by comparing AddDate or similar columns with the current date. Return handling runs
 * through several calls: a return ticket is found or created for an outbound ticket, detail rows
 * are checked, then inserted or updated, and the header totals are recomputed from those details.
 * Delivery order rank is kept in TiketCodeRankInfo, where shifting the other clients and setting
 * one client's number are separate calls.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace MySqlDAL
{
    public partial class DAL
    {
        /// <summary>
        /// Builds a per-supplier summary of today's receipts for one receiving account. Each row
        /// carries the summed Quantity, XqQuantity as SUM(XqQuantity)+SUM(Quantity), and the count
        /// of distinct goods codes, sorted by XqQuantity descending. For example, two rows for a
        /// supplier with Quantity 2 and 3 and XqQuantity 1 and 1 give Quantity 5 and XqQuantity 7.
        /// </summary>
        public DataTable Get_PurchaseWorker_Speed(string userid)
        {
            // Copied from the shared field so the whole query uses one customer code.
            string CustomerCode = _CustomerCode;
            // The inner grouping by SupplierName and GoodsCode collapses duplicate goods first, so
            // CategoryNameCount counts distinct goods per supplier, not rows.
            string sql = "select *  from (select b.SupplierName,b.Quantity,b.XqQuantity,c.CategoryNameCount  from (\r\n" +
                "select SupplierName, CONVERT(float, SUM(Quantity)) Quantity,CONVERT(float, (SUM(XqQuantity) + SUM(Quantity))) XqQuantity from WareHouseInTicketDetailView\r\n  where ReceiveAcount = @userid and CustomerCode = @CustomerCode  and AddDate>= @AddDate\r\n" +
                "group by SupplierName\r\n" +
                ") as b left join \r\n  (\r\n  select SupplierName,COUNT(GoodsCode) as CategoryNameCount   from (\r\n    select SupplierName, GoodsCode from WareHouseInTicketDetailView\r\n       where ReceiveAcount = @userid and CustomerCode = @CustomerCode  and AddDate>= @AddDate\r\n    group by SupplierName,GoodsCode\r\n\t ) as a group by SupplierName\r\n  ) as c on b.SupplierName=c.SupplierName) as x order by x.XqQuantity desc";

            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@CustomerCode", CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateTime.Now.Date)
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }


        /// <summary>
        /// Releases a receipt detail row: buyer and receiver are cleared and ReleaseState records
        /// who released it. Returns the affected row count, 0 when the ID matches nothing.
        /// </summary>
        public int Post_ReturnWork(string ID, string userid, string userName)
        {
            // The state text is the caller's name followed by a fixed literal, so it reads as
            // "<name> <literal>".
            string releseState = userName + " 退回";
            string sql = "update WarehouseInTicketDetail set BuyerAcount=null,BuyerName=null, ReceiveAcount=null,ReleaseState=@ReleaseState where ID=@ID";
            SqlParameter[] param = {
                new SqlParameter("@ReleaseState", releseState),
                new SqlParameter("@ID", ID ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Hands a receipt detail row to another buyer. The new buyer's account and name are
        /// written, any receiver is cleared, and ReleaseState records the previous buyer's name
        /// with a fixed literal.
        /// </summary>
        public int Post_UpdtePurchaseer(string ID, string OldUserid, string OlduserName, string NewUserid, string NewUserName)
        {
            string releseState = OlduserName + " 更换采购员";
            string sql = "update WarehouseInTicketDetail set BuyerAcount=@NewUserid,BuyerName=@NewUserName, ReceiveAcount=null,ReleaseState=@ReleaseState where ID=@ID";

            SqlParameter[] param = 
            {
                 new SqlParameter("@NewUserid",NewUserid),
                  new SqlParameter("@NewUserName",NewUserName),
                   new SqlParameter("@ReleaseState",releseState),
                    new SqlParameter("@ID",ID)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Lists users a row can be reassigned to. It excludes the calling user, locked users and
        /// those whose UserType equals the excluded literal, and sorts by TrueName.
        /// </summary>
        public DataTable Get_Purchaseer(string userid)
        {
            // The explicit "or UserType is null" is required because a NULL UserType makes "!="
            // unknown in SQL, which would otherwise drop those users.
            string sql = "select UserName,TrueName  from SysUser where ( UserType !='内测' or UserType is null) and IsLocked=0 and CustomerCode=@CustomerCode and UserName!=@userid order by TrueName asc";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@userid", userid ?? "")
            };

            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Writes one goods address onto every detail row that this buyer has today from the given
        /// supplier. The subquery selects the IDs through the view, and the update targets the base
        /// table. The return value is how many rows changed.
        /// </summary>
        public int Update_Address_SameSupplier(string GoodsAddress, string SupplierNo, string Userid)
        {
            DateTime nowDate = DateTime.Now.Date;
            string sql = "update WareHouseInTicketDetail set GoodsAdress=@GoodsAddress \r\n" +
                "where ID in(  select  ID from WareHouseInTicketDetailView \r\n" +
                "where BuyerAcount = @Userid and AddDate>=@AddDate and CustomerCode = @CustomerCode and SupplierNo=@SupplierNo)";
            SqlParameter[] param = {
                new SqlParameter("@GoodsAddress", GoodsAddress ?? ""),
                new SqlParameter("@Userid", Userid ?? ""),
                new SqlParameter("@AddDate", nowDate),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@SupplierNo", SupplierNo ?? "")
            };

            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Lists today's outbound delivery tickets in the worker's assigned areas. Each row carries
        /// quantity, amount net of service charge, print and pay state, and the worker's own rank
        /// number for that client.
        /// </summary>
        public DataTable Get_ReturnGoods_ByUserid(string userid, string ver)
        {
            DateTime dt = DateTime.Now;
            // The date is passed as a short date string, so SQL Server converts it back to a date
            // for the ">= @NOW" comparison.
            string dt1 = dt.ToShortDateString();
            // TotalQty uses ModTotalQty when it is set. The amount is TotalMoney when
            // ModTotalMoney is null, otherwise ModTotalMoney minus ModTotalServiceCharge, with
            // that charge treated as 0 when null.
            string sql = "select TicketCode,a.ClientName,a.ClientNo,a.Address,a.ClientArea,CONVERT(float,ISNULL(ModTotalQty,TotalQty)) as TotalQty,CONVERT(float,\r\n  case when ModTotalMoney is null then TotalMoney else ModTotalMoney-ISNULL(ModTotalServiceCharge,0) end\r\n) as TotalDiscountAmount,\r\nAuditor4Note,Auditor4,ISNULL(a.PrintTimes,0) PrintTimes,ISNULL(a.PrintState,'未打印') PrintState,b.Num,c.TelNo,ISNULL(a.IsPay,'未支付') as IsPay,a.Note,ISNULL(a.BalanceOffsetMoney,0) YEMoney,ISNULL(a.DeductionVolumeMoney,0)YHJMoney\r\nfrom WarehouseOutTicket as a left join (select  Num,ClientName,ClientNo  from TiketCodeRankInfo where AddUseName=@userid) as b \r\non a.ClientNo=b.ClientNo\r\nLEFT JOIN ClientInfo AS c on a.ClientNo=c.ClientNo\r\n where a.ClientArea in (select Area  from WorkerAreaInf where woId=@userid and CustomerCode=@CustomerCode)  and a.CustomerCode=@CustomerCode\r\nand a.AddDate>=@NOW ";
            // The ver filter has three outcomes: "No" or "no" keeps unaudited tickets (Auditor4
            // null), any casing of "yes" keeps audited ones, and any other value adds no audit
            // filter.
            if (ver == "No" || ver == "no")
            {
                sql += " and a.Auditor4 is null";
            }else if (ver.ToLower() == "yes"){
                sql += " and a.Auditor4 is not null";
            }
            // Clients without a rank number sort as 10000. Because the order is descending,
            // unranked clients come first, then ranked ones from high number to low.
            sql += "  order by ISNULL(b.Num,10000) desc, a.ClientName desc,a.TicketCode asc ";
            SqlParameter[] param = { new SqlParameter("userid", userid),
            new SqlParameter("CustomerCode", _CustomerCode),
           new SqlParameter("NOW", dt1)};

            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }


        /// <summary>
        /// Returns the lines of one outbound ticket, together with how much of each line is already
        /// on open return tickets and the goods' unit proportion.
        /// </summary>
        public DataTable Get_ReturnGoodsDetail_ByTicketCode(string ticketcode, string userid)
        {
            // The shown quantity falls back to Quantity when TrueQuantity is null or 0, so a
            // TrueQuantity of 0 never displays as zero. ReturnQuantity only sums return details
            // whose TicketStare is null, and ProportionValue defaults to 1.
            string sql = @"select a.ID,a.GoodsName,a.DictContent,
case when a.TrueQuantity is null then a.Quantity when a.TrueQuantity=0 then a.Quantity else a.TrueQuantity end as Quantity,
CONVERT(float,a.DiscountPrice) as DiscountPrice,
CONVERT(float,ISNULL(b.ReturnQuantity,0)) as  ReturnQuantity,
ISNULL(c.ProportionValue,1)as ProportionValue  ,
CONVERT(float,a.DiscountAmount) as DiscountAmount,a.ParentCagegoryID,a.ParentCagegoryName
from WarehouseOutTicketDetail as a left join (
	select OutDetailID,SUM(ReturnQuantity) as ReturnQuantity  from WareHouseReturnTicketDetailView where TicketStare is null group by OutDetailID
) as b on a.ID = b.OutDetailID 
left join Goods as c on a.GoodsCode=c.GoodsCode
where a.TicketCode=@ticketcode";



            SqlParameter[] param = { new SqlParameter("ticketcode", ticketcode) };
            sql = string.Format(sql, ticketcode);
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Reads the ticket's TotalTrueServiceCharge as text. A NULL column becomes 0 in SQL, and a
        /// missing ticket gives a null scalar, which also returns "0".
        /// </summary>
        public string Get_ReturnGoodsDetail_yh(string ticketCode)
        {
            string sql = @"select CONVERT(float,ISNULL(TotalTrueServiceCharge,0)) as TotalTrueServiceCharge
from WarehouseOutTicket where TicketCode=@ticketcode";


            SqlParameter[] param = { new SqlParameter("ticketcode", ticketCode) };
            object obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);

            if (obj == null)
            {
                return "0";
            }

            return obj.ToString();
        }

        /// <summary>
        /// Sets the true quantity on one outbound detail line. Post_WarehouseOutTicket_update later
        /// sums these values into the ticket header.
        /// </summary>
        public int Post_WarehouseOutTicketDetail_Update(string id, decimal quantity, decimal DiscountPrice, decimal DiscountAmount)
        {
            string sql = "update WarehouseOutTicketDetail set TrueQuantity=@quantity where ID=@ID";
            SqlParameter[] param = {
                new SqlParameter("@quantity", quantity),
                new SqlParameter("@ID", id ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Marks an outbound ticket as audited by this user, with note, result name and the current
        /// time. ModTotalQty is set to the sum of TrueQuantity over the ticket's lines.
        /// </summary>
        public int Post_WarehouseOutTicket_update(string ticketcode, string note, string userid, string username,string ServerCharge)
        {
            // SUM skips NULL TrueQuantity values, and if every line's TrueQuantity is NULL then
            // ModTotalQty becomes NULL. Get_ReturnGoods_ByUserid then falls back to TotalQty.
            string sql = @"update  WarehouseOutTicket set ModTotalQty=a.Quantity,Auditor4=@userid,Auditor4Note=@note,Auditor4Result=@username,Auditor4Time=@Auditor4Time from ( select SUM(TrueQuantity) as Quantity,SUM(DiscountAmount) as DiscountAmount 
                                            from WarehouseOutTicketDetail where TicketCode=@ticketcode  )as a 
            where TicketCode=@ticketcode";
            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@note", note ?? ""),
                new SqlParameter("@username", username ?? ""),
                new SqlParameter("@Auditor4Time", DateTime.Now),
                new SqlParameter("@ticketcode", ticketcode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }


        /// <summary>
        /// Returns the return-ticket code linked to an outbound ticket, creating the return ticket
        /// first if none exists yet. An empty result means creation inserted nothing, for example
        /// when the outbound ticket code matches no row.
        /// </summary>
        public string Get_WareHouseReturnTicket_TicketCode(string OutTicketCode, string userid, string username)
        {
            string sql = "select  TicketCodeTic  from WareHouseReturnTicket where ConvrTicket=@OutTicketCode";
            SqlParameter[] param = { new SqlParameter("@OutTicketCode", OutTicketCode ?? "") };
            object obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (DataHelper.ToStringNew(obj) == "")
            {
                return Create_WareHouseReturnTicket_TicketCode(OutTicketCode, userid, username);
            }
            return DataHelper.ToStringNew(obj);
        }

        /// <summary>
        /// Creates a return ticket header copied from the outbound ticket and returns its
        /// TicketCodeTic, or "" when the insert affects no rows.
        /// </summary>
        private string Create_WareHouseReturnTicket_TicketCode(string OutTicketCode, string userid, string username)
        {
            // Codes are "RT", the current date as yyyyMMdd, then a zero-padded sequence. If
            // today's highest three-character suffix is 007, the next code ends in 008.
            string new_ticket = "RT" + DateTime.Now.ToString("yyyyMMdd");
            // The prefix concatenated into the LIKE pattern contains only "RT" and formatted date
            // digits. This sequence is searched across all customers.
            string sql_findMax = "select max(RIGHT(TicketCodeTic,3)) as maxNum  from  WareHouseReturnTicket where TicketCodeTic like '" + new_ticket + "%'";
            object obj = SqlHelper.ExecuteScalar(sql_findMax, CommandType.Text);
            new_ticket += (DataHelper.ToInt(obj) + 1).ToString("000");

            // A second code, TicketCode, is numbered per customer code by its own sequence, so
            // TicketCodeTic and TicketCode can carry different suffixes.
            string TicketCode = Create_WareHouseReturnTicket_TicketCode_CustomerCode(userid);

            // INSERT ... SELECT copies customer and client fields from the outbound ticket.
            // ConvrTicket and ConvrTicketTime hold that ticket's code and AddDate, so no row is
            // inserted when OutTicketCode matches nothing.
            string sql_insert = @"insert into  WareHouseReturnTicket 
(CustomerCode,CustomerName,AddDate,ConvertAddDate,TicketCodeTic,ClientNo,ClientName,ClientArea,UserName,TrueName,TicketType,ConvrTicket,ConvrTicketTime,RecordTime,TicketCode)
select CustomerCode,CustomerName,@AddDate,@ConvertAddDate,@TicketCodeTic,ClientNo,ClientName,ClientArea,@UserName,@TrueName,@TicketType,TicketCode,AddDate,@RecordTime,@TicketCode  from WarehouseOutTicket where TicketCode=@OutTicketCode";
            SqlParameter[] param = {
                new SqlParameter("@AddDate", DateTime.Now),
                new SqlParameter("@ConvertAddDate", DateTime.Now.ToShortDateString()),
                new SqlParameter("@TicketCodeTic", new_ticket),
                new SqlParameter("@UserName", userid ?? ""),
                new SqlParameter("@TrueName", username ?? ""),
                new SqlParameter("@TicketType", "配送退货"),
                new SqlParameter("@RecordTime", DateTime.Now),
                new SqlParameter("@TicketCode", TicketCode),
                new SqlParameter("@OutTicketCode", OutTicketCode ?? "")
            };

            if (SqlHelper.ExcuteNonQuery(sql_insert, CommandType.Text, param) > 0)
            {
                return new_ticket;
            }
            return "";
        }

        /// <summary>
        /// Computes the next per-customer return TicketCode without inserting anything. Two calls
        /// before an insert therefore return the same code.
        /// </summary>
        public string Create_WareHouseReturnTicket_TicketCode_CustomerCode(string userid)
        {
            string new_ticket = "RT" + DateTime.Now.ToString("yyyyMMdd");
            // Unlike the TicketCodeTic search, this maximum is limited to the current customer's
            // rows.
            string sql_findMax = "select max(RIGHT(TicketCode,3)) as maxNum  from  WareHouseReturnTicket where CustomerCode=@CustomerCode and TicketCode like '" + new_ticket + "%'";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", _CustomerCode ?? "") };
           
            object obj = SqlHelper.ExecuteScalar(sql_findMax, CommandType.Text, param);
            // ToString("000") pads to at least three digits. A maximum of 41 gives suffix 042.
            new_ticket += (DataHelper.ToInt(obj) + 1).ToString("000");
            return new_ticket;
        }

        /// <summary>
        /// Maps a TicketCodeTic back to the per-customer TicketCode stored on the same header row.
        /// The text comes from DataHelper.ToStringNew of the scalar.
        /// </summary>
        public string Get_WareHouseReturnTicket_TicketCode_CustomerCode(string TicketCodeTic)
        {
            string sql = "select  TicketCode  from WareHouseReturnTicket where TicketCodeTic=@TicketCodeTic";
            SqlParameter[] param = { new SqlParameter("@TicketCodeTic", TicketCodeTic ?? "") };
            return DataHelper.ToStringNew(SqlHelper.ExecuteScalar(sql, CommandType.Text, param));
        }

        /// <summary>
        /// Adds one return line copied from an outbound detail line. The caller supplies
        /// ReturnQuantity and DiscountAmount, and OutDetailID links back to the source line. The
        /// per-customer TicketCode is looked up from the header first so both codes are stored on
        /// the line.
        /// </summary>
        public int Post_WareHouseReturnTicketDetail_insert(string TicketCodeTic, decimal ReturnQuantity, decimal DiscountAmount, string ID)
        {
            string TicketCode = Get_WareHouseReturnTicket_TicketCode_CustomerCode(TicketCodeTic);
            // Quantity and DiscountPrice come from the outbound line itself. If the ID matches no
            // outbound line, nothing is inserted and 0 is returned.
            string Sql_Selet = @"insert  into  WareHouseReturnTicketDetail 
(TicketCodeTic,TicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,
DictContent,Unit,Quantity,ReturnQuantity,DiscountPrice,DiscountAmount,OutDetailID)
select @TicketCodeTic,@TicketCode,GoodsCode,GoodsName,CagegoryID,CategoryName,ParentCagegoryID,ParentCagegoryName,SpecificationID,
DictContent,Unit,Quantity,@ReturnQuantity,DiscountPrice,@DiscountAmount,@ID from  WarehouseOutTicketDetail where ID=@ID";
            SqlParameter[] param = {
                new SqlParameter("@TicketCodeTic", TicketCodeTic ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@ReturnQuantity", ReturnQuantity),
                new SqlParameter("@DiscountAmount", DiscountAmount),
                new SqlParameter("@ID", ID ?? "")
            };
            return SqlHelper.ExcuteNonQuery(Sql_Selet, CommandType.Text, param);
        }

        /// <summary>
        /// Reports whether a return line already exists for this outbound line on this return
        /// ticket. It is true for any count above zero.
        /// </summary>
        public bool Get_WareHouseReturnTicketDetail_IsExist(string outId,string TicketCodeTic)
        {
            string Sql_Selet = "select COUNT(OutDetailID) as cou from WareHouseReturnTicketDetail where OutDetailID=@outId and TicketCodeTic=@TicketCodeTic";
            SqlParameter[] param = {
                new SqlParameter("@outId", outId ?? ""),
                new SqlParameter("@TicketCodeTic", TicketCodeTic ?? "")
            };
            if (DataHelper.ToInt(SqlHelper.ExecuteScalar(Sql_Selet, CommandType.Text, param)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites an existing return line that is matched by outbound detail ID and return
        /// ticket. The caller passes Quantity and DiscountPrice again here, whereas the insert
        /// copies them from the outbound line.
        /// </summary>
        public int Post_WareHouseReturnTicketDetail_Update(string TicketCodeTic, decimal ReturnQuantity, decimal ReturnDiscountAmount, string ID,decimal Quantity,decimal DiscountPrice)
        {
            string Sql_Selet = @" update WareHouseReturnTicketDetail set ReturnQuantity=@ReturnQuantity,DiscountAmount=@DiscountAmount,Quantity=@Quantity,DiscountPrice=@DiscountPrice where OutDetailID=@ID and TicketCodeTic=@TicketCodeTic ";
            SqlParameter[] param = {
                new SqlParameter("@ReturnQuantity", ReturnQuantity),
                new SqlParameter("@DiscountAmount", ReturnDiscountAmount),
                new SqlParameter("@Quantity", Quantity),
                new SqlParameter("@DiscountPrice", DiscountPrice),
                new SqlParameter("@ID", ID ?? ""),
                new SqlParameter("@TicketCodeTic", TicketCodeTic ?? "")
            };
            return SqlHelper.ExcuteNonQuery(Sql_Selet, CommandType.Text, param);
        }

        /// <summary>
        /// Recomputes the return ticket header totals as the sums of ReturnQuantity and
        /// DiscountAmount over its lines. It has to run after lines are inserted or updated,
        /// because otherwise the header keeps stale totals.
        /// </summary>
        public int Post_WareHouseReturnTicket_update(string TicketCodeTic)
        {
            string sql_update = "update WareHouseReturnTicket set TotalQty=a.ReturnQuantity,TotalDiscountAmount=a.DiscountAmount from (select SUM(ReturnQuantity) as ReturnQuantity ,SUM(DiscountAmount) as DiscountAmount\r\n                                                from WareHouseReturnTicketDetail where TicketCodeTic=@TicketCodeTic) as a where TicketCodeTic=@TicketCodeTic";
            SqlParameter[] param = { new SqlParameter("@TicketCodeTic", TicketCodeTic ?? "") };
            return SqlHelper.ExcuteNonQuery(sql_update, CommandType.Text, param);
        }

        /// <summary>
        /// Groups today's unaudited outbound tickets in the worker's areas by client, with quantity
        /// and money totals. A NULL TotalMoney counts as 0, but SUM(TotalQty) simply skips NULLs.
        /// </summary>
        public DataTable GetNeedPrintTicket(string UserID)
        {
            string Sql = @" SELECT  ClientArea,ClientNo,ClientName,Address,SUM(TotalQty) AS TotalQty,SUM(ISNULL(TotalMoney,0)) AS TotalMoney  FROM WarehouseOutTicket WHERE ClientArea in (select Area  from WorkerAreaInf where woId=@UserID and CustomerCode=@CustomerCode)  and CustomerCode=@CustomerCode
and AddDate>=@AddDate and Auditor4 is null
GROUP BY ClientArea,ClientNo,ClientName,Address";
            SqlParameter[] param = {
                new SqlParameter("@UserID", UserID ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateTime.Now.Date)
            };
            return SqlHelper.GetDataTable(Sql, CommandType.Text, param);
        }

        /// <summary>
        /// Summarises today's goods for one client in the worker's areas, grouped by goods name and
        /// DictContent. DiscountPrice is summed like the other columns, so with several lines it is
        /// a total, not a unit price.
        /// </summary>
        public DataTable GetNeedPrintGoods(string UserID, string ClientNo)
        {
            string Sql = @"select  GoodsName,DictContent,SUM(Quantity) Quantity,SUM(DiscountPrice) DiscountPrice,SUM(DiscountAmount) DiscountAmount  from WareHouseOutTicketDeatilView WHERE ClientArea in (select Area  from WorkerAreaInf where woId=@UserID and CustomerCode=@CustomerCode)  and CustomerCode=@CustomerCode
and AddDate>=@AddDate  and ClientNo=@ClientNo
group by GoodsName,DictContent";
            SqlParameter[] param = {
                new SqlParameter("@UserID", UserID ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AddDate", DateTime.Now.Date),
                new SqlParameter("@ClientNo", ClientNo ?? "")
            };
            return SqlHelper.GetDataTable(Sql, CommandType.Text, param);
        }

        /// <summary>
        /// Counts today's print records for this user and ticket in UserPrintRecord. A null scalar
        /// gives 0.
        /// </summary>
        public int GetPrintTimes(string Userid, string TicketCode)
        {
            string Sql = "select COUNT(*)  from UserPrintRecord where CustomerCode=@CustomerCode and UserID=@Userid and TicketCode=@TicketCode and ModiftyTime>=@ModiftyTime";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@Userid", Userid ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? ""),
                new SqlParameter("@ModiftyTime", DateTime.Now.Date)
            };
            object ob = SqlHelper.ExecuteScalar(Sql, CommandType.Text, param);
            if (ob == null)
            {
                return 0;
            }
            return DataHelper.ToInt(ob);
        }

        /// <summary>
        /// Bumps PrintTimes, treating NULL as 0 so the first print stores 1, and sets PrintState to
        /// the printed literal. Get_ReturnGoods_ByUserid reads both fields back.
        /// </summary>
        public int SetOutTicketState(string TicketCode)
        {
            string Sql = @"  update  WarehouseOutTicket set PrintTimes=ISNULL(PrintTimes,0)+1,PrintState='已打印' where TicketCode=@TicketCode";
            SqlParameter[] param = { new SqlParameter("TicketCode", TicketCode) };
            return SqlHelper.ExcuteNonQuery(Sql, CommandType.Text, param);
        }

        /// <summary>
        /// Lists the distinct clients with tickets today in the worker's areas, each with the
        /// worker's rank number. Clients without a rank get 10000 and sort last because the order
        /// is ascending.
        /// </summary>
        public DataTable Get_CurrentDayClientName(string userid)
        {
            DateTime dt = DateTime.Now.Date;
            string sql = "select a.ClientNo,a.ClientName,a.ClientArea,a.Address,ISNULL(b.Num,10000) Num  from (\r\n" +
                " select ClientName,ClientNo,ClientArea,Address  from WarehouseOutTicket where ClientArea in (select Area  from WorkerAreaInf where woId=@userid and CustomerCode=@CustomerCode) " +
" and CustomerCode=@CustomerCode\r\n     and AddDate>=@AddDate  group by  ClientName,ClientNo,ClientArea,Address\r\n" +
")" +
" as a left join (select Num,ClientName,ClientNo  from TiketCodeRankInfo where AddUseName=@userid and CustomerCode=@CustomerCode ) as b \r\non a.ClientNo=b.ClientNo order by Num asc";
            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AddDate", dt)
            };

            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Returns client records and pictures for clients on the given delivery line that have an
        /// outbound ticket today.
        /// </summary>
        public DataTable GetCurrentDayClientSortToMap(int LinID)
        {
            DateTime dt = DateTime.Now.Date;
            // ClientInfo is left-joined, yet the WHERE on a.DeliveryLineBaseID drops clients with
            // no ClientInfo row. DISTINCT removes repeats from multiple tickets, but a client with
            // several pictures still yields one row per picture.
            string sql = @"select DISTINCT  a.ID,a.ClientNo,a.ClientName,a.ClientArea,a.Address,a.TelPerson,a.TelNo,a.LongitudeAndLatitude,
a.ResponsiblePersonName,a.AddDate,a.PurchasingCycle,cp.PictureUrl  from WarehouseOutTicket  as wot
left join ClientInfo as a on wot.ClientNo=a.ClientNo
left join ClientPicture as cp on a.ClientNo=cp.ClientNo
where wot.CustomerCode=@CustomerCode AND  wot.AddDate>=@AddDate 
and a.DeliveryLineBaseID=@LinID
";
            SqlParameter[] param = {
             new SqlParameter("LinID", LinID),
               new SqlParameter("AddDate", dt),
                 new SqlParameter("CustomerCode", _CustomerCode)
            
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Inserts one rank row that stores the position of a client in this user's delivery order.
        /// It checks nothing about duplicates, so callers use Get_TiketCodeRankInfo_Isexist before
        /// choosing insert or update.
        /// </summary>
        public int Post_TiketCodeRankInfo_insert(string ClientNo, string ClientName, string ClientArea, int Num, string userid, string useridname)
        {
            string sql = @"insert TiketCodeRankInfo (CustomerCode,ClientNo,ClientName,ClientArea,Num,AddTime,AddUseName,AddTrueName)
values(@CustomerCode, @ClientNo, @ClientName, @ClientArea, @Num, @AddTime, @AddUseName, @AddTrueName)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@ClientName", ClientName ?? ""),
                new SqlParameter("@ClientArea", ClientArea ?? ""),
                new SqlParameter("@Num", Num),
                new SqlParameter("@AddTime", DateTime.Now),
                new SqlParameter("@AddUseName", userid ?? ""),
                new SqlParameter("@AddTrueName", useridname ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        public bool Get_TiketCodeRankInfo_Isexist(string ClientNo, string userid)
        {
            // Matches on client and user only, with no customer code or date filter, so a rank row
            // from any earlier day counts as existing.
            string sql = "select count(*) from TiketCodeRankInfo where ClientNo=@ClientNo and AddUseName=@userid";
            SqlParameter[] param = {
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@userid", userid ?? "")
            };
            object objRe = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (DataHelper.ToStringNew(objRe) == "" || DataHelper.ToInt(objRe) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when this user has added or updated any rank row today for the current customer.
        /// Post_TiketCodeRankInfo_updateSingle refreshes AddTime, so updated rows count.
        /// </summary>
        public bool Get_TiketCodeRankInfo_IsexistAll(string userid)
        {
            string sql = "select count(*) from TiketCodeRankInfo where AddUseName=@userid" +
                " and AddTime>=@AddTime and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@AddTime", DateTime.Now.Date),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            object objRe = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (DataHelper.ToStringNew(objRe) == "" || DataHelper.ToInt(objRe) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets one client's rank number and stamps AddTime with now.
        /// </summary>
        public int Post_TiketCodeRankInfo_updateSingle(string ClientNo, string userid, int num)
        {
            string sql =
                "update TiketCodeRankInfo set Num=@Num,AddTime=@AddTime where ClientNo=@ClientNo and AddUseName=@userid and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Num", num),
                new SqlParameter("@AddTime", DateTime.Now),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Opens a slot at position num by moving every other client of this user at or after num
        /// down by one. With ranks A=1, B=2, C=3, moving C to 2 makes B 3, and a following
        /// updateSingle then sets C to 2.
        /// </summary>
        public int Post_TiketCodeRankInfo_updateOthehers(string ClientNo, string userid, int num)
        {
            string sql = " update TiketCodeRankInfo set Num=Num+1 where Num>=@Num and AddUseName=@userid and ClientNo!=@ClientNo and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@Num", num),
                new SqlParameter("@userid", userid ?? ""),
                new SqlParameter("@ClientNo", ClientNo ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Lists today's clients in the worker's areas with their stored coordinates, the
        /// auto-coordinate flag and address, for ordering the route. The join uses both customer
        /// code and client number, so a client without a ClientInfo row comes back with nulls in
        /// those columns.
        /// </summary>
        public DataTable Get_CurrentNeedSortClient_ListByUserid(string useid)
        {
            DateTime dt = DateTime.Now.Date;
            string sql = "select a.*,b.LongitudeAndLatitude,b.IsAutoGetLongitudeAndLatitude,b.Address  from (\r\n" +
                " select ClientName,ClientNo,ClientArea,CustomerCode  from WarehouseOutTicket where ClientArea in (select Area  from WorkerAreaInf where woId=@useid" +
                " and CustomerCode=@CustomerCode) " +
" and CustomerCode=@CustomerCode\r\n     and AddDate>=@AddDate  group by  ClientName,ClientNo,ClientArea,CustomerCode\r\n" +
"\t ) as a left join ClientInfo as b on a.CustomerCode=b.CustomerCode and a.ClientNo=b.ClientNo";
            SqlParameter[] param = {
                new SqlParameter("@useid", useid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@AddDate", dt)
            };

            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// An empty goods code lists the single-picture view for the whole customer. Any other code
        /// lists that goods' enabled pictures by PictureNum. A null code is not equal to "", so it
        /// takes the single-goods branch and is sent as "".
        /// </summary>
        public DataTable Get_GoodsImgList(string goodsCode, string userid)
        {
            string sql = "";
            if (goodsCode != "")
            {
                sql = "select *  from GoodsPictureInf where CustomerCode=@CustomerCode and GoodsCode=@goodsCode and IsEnable='启用' order by PictureNum asc";
            }
            else
            {
                sql = " select *  from GoodsPictureInfSingleView_yas where CustomerCode=@CustomerCode";
            }
            // Both parameters are always supplied, even though the whole-customer query does not
            // reference @goodsCode.
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@goodsCode", goodsCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Returns the goods Note. A missing row, a NULL note or an empty note returns a fixed
        /// placeholder text instead.
        /// </summary>
        public string Get_GoodsIntroduce(string goodsCode, string userid)
        {
            string sql = " select Note  from Goods where CustomerCode=@CustomerCode and GoodsCode=@goodsCode";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@goodsCode", goodsCode ?? "")
            };
            object obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (obj == null || DataHelper.ToStringNew(obj) == "")
            {
                return "暂无";
            }
            return DataHelper.ToStringNew(obj);
        }

        /// <summary>
        /// Merges goods that have a non-empty note with goods that have a picture, via a full join.
        /// Each goods code therefore appears once, with its note or "" and its first picture or "".
        /// </summary>
        public DataTable Get_GoodsAllPicture(string userid)
        {
            string CustomerCode = _CustomerCode;
            // The CASE columns take code and name from whichever side matched. The picture chosen
            // is the GoodsPictureInf row whose ID equals the smallest ID per goods code in the
            // single-picture view.
            string sql = @"select 
     case when a.GoodsCode is null then b.GoodsCode else a.GoodsCode end as GoodsCode,
	 case when a.GoodsName is null then b.GoodsName else a.GoodsName end as GoodsName,
	 ISNULL(a.Note,'') as Note,
	 ISNULL(b.PictureUrl,'') as PictureUrl
  from(
  select GoodsCode,GoodsName,Note  from Goods  where CustomerCode=@CustomerCode and LEN(Note)>0
  ) as a 
full join
(
 select a.GoodsCode,a.GoodsName,PictureUrl from GoodsPictureInf a,
  (select GoodsCode,MIN(ID) as val  from GoodsPictureInfSingleView_yas where CustomerCode=@CustomerCode  group by GoodsCode) b 
  where a.GoodsCode = b.GoodsCode and a.ID = b.val  and a.CustomerCode=@CustomerCode
  ) as b on a.GoodsCode=b.GoodsCode";
            SqlParameter[] param = { new SqlParameter("@CustomerCode", CustomerCode ?? "") };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Looks up a login in both staff users and client accounts with the same name, password
        /// and customer code. The rows carry a type literal marking the source.
        /// </summary>
        public DataTable LoginVisAll(string userid, string password)
        {
            // In UNION ALL the column names come from the first select, so client accounts also
            // appear under UserName and TrueName. Staff IsLocked is turned into text, while the
            // client view's IsLocked is passed through as stored.
            string sql = @"select '销售' as type,UserName,TrueName,Openid,case when IsLocked=1 then '废弃' else '启用' end as IsLocked,UnionID,XcxOpenid from SysUser where UserName=@UserName and Password=@Password and CustomerCode=@CustomerCode
union all
select '商家' as type,AccountNo,AccountName,Openid,IsLocked,UnionID,XcxOpenid from ClientAccountInfoView where AccountNo = @UserName and Password = @Password and CustomerCode=@CustomerCode ";
            SqlParameter[] param = { 
                new SqlParameter("@UserName",userid),
                  new SqlParameter("@Password",password),
                    new SqlParameter("@CustomerCode",_CustomerCode)
            
            };

            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Same two-source lookup keyed by Openid. This variant returns no XcxOpenid column.
        /// </summary>
        public DataTable LoginVisAll_ByOpenid(string openid)
        {
            string sql = @"select '销售' as type,UserName,TrueName,Openid,case when IsLocked=1 then '废弃' else '启用' end as IsLocked,UnionID from SysUser where Openid=@openid and CustomerCode=@CustomerCode
union all
select '商家' as type,AccountNo,AccountName,Openid,IsLocked,UnionID from ClientAccountInfoView where Openid = @openid and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@openid", openid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Same lookup keyed by UnionID. A NULL XcxOpenid is returned as "".
        /// </summary>
        public DataTable LoginVisAll_ByUnionid(string UnionID)
        {
            string sql = @"select '销售' as type,UserName,TrueName,Openid,case when IsLocked=1 then '废弃' else '启用' end as IsLocked,UnionID,ISNULL(XcxOpenid,'') XcxOpenid from SysUser where UnionID=@UnionID and CustomerCode=@CustomerCode
union all
select '商家' as type,AccountNo,AccountName,Openid,IsLocked,UnionID,ISNULL(XcxOpenid,'') XcxOpenid from ClientAccountInfoView where UnionID = @UnionID and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@UnionID", UnionID ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Same lookup keyed by XcxOpenid. Since the match is on XcxOpenid itself, ISNULL only
        /// affects the shape of the output.
        /// </summary>
        public DataTable LoginVisAll_ByXcxOpenid(string openid)
        {
            string sql = @"select '销售' as type,UserName,TrueName,Openid,case when IsLocked=1 then '废弃' else '启用' end as IsLocked,UnionID,ISNULL(XcxOpenid,'') XcxOpenid from SysUser where XcxOpenid=@openid and CustomerCode=@CustomerCode
union all
select '商家' as type,AccountNo,AccountName,Openid,IsLocked,UnionID,ISNULL(XcxOpenid,'') XcxOpenid from ClientAccountInfoView where XcxOpenid = @openid and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@openid", openid ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.GetDataTable(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Stores a new preference value for a user and preference type. It checks nothing for an
        /// existing row, so callers use Get_UserLikeTable or the update's return count to avoid
        /// duplicate rows.
        /// </summary>
        public int Post_UserLikeTable_Insert(string UserType, string Userid, string UserName, string LikeType, string UserLike)
        {
            string sql = @"insert into UserLikeTable (CustomerCode,UserType,Userid,UserName,LikeType,UserLike,ModifityTime)
values(@CustomerCode,@UserType,@Userid,@UserName,@LikeType,@UserLike,@ModifityTime)";
            SqlParameter[] param = {
                new SqlParameter("@CustomerCode", _CustomerCode ?? ""),
                new SqlParameter("@UserType", UserType ?? ""),
                new SqlParameter("@Userid", Userid ?? ""),
                new SqlParameter("@UserName", UserName ?? ""),
                new SqlParameter("@LikeType", LikeType ?? ""),
                new SqlParameter("@UserLike", UserLike ?? ""),
                new SqlParameter("@ModifityTime", DateTime.Now)
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Replaces the value and timestamp of an existing preference. It returns 0 when no
        /// matching row exists, and nothing is inserted in that case.
        /// </summary>
        public int Post_UserLikeTable_Update(string UserType, string Userid, string LikeType, string UserLike)
        {
            string sql = "update  UserLikeTable set UserLike=@UserLike,ModifityTime=@ModifityTime where UserType=@UserType and Userid=@Userid and LikeType=@LikeType and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@UserLike", UserLike ?? ""),
                new SqlParameter("@ModifityTime", DateTime.Now),
                new SqlParameter("@UserType", UserType ?? ""),
                new SqlParameter("@Userid", Userid ?? ""),
                new SqlParameter("@LikeType", LikeType ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Reads one preference value. It returns "" when no row exists or the value is empty, so
        /// absence and an empty setting look the same.
        /// </summary>
        public string Get_UserLikeTable(string UserType, string Userid, string LikeType)
        {
            string sql = "select UserLike from UserLikeTable  where UserType=@UserType and Userid=@Userid and LikeType=@LikeType and CustomerCode=@CustomerCode";
            SqlParameter[] param = {
                new SqlParameter("@UserType", UserType ?? ""),
                new SqlParameter("@Userid", Userid ?? ""),
                new SqlParameter("@LikeType", LikeType ?? ""),
                new SqlParameter("@CustomerCode", _CustomerCode ?? "")
            };
            object obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (obj == null || DataHelper.ToStringNew(obj) == "")
            {
                return "";
            }
            return DataHelper.ToStringNew(obj);
        }

        /// <summary>
        /// Records a transaction id and pay type on an order ticket before payment completes. The
        /// pay type defaults to the literal given in the signature, and the state fields are left
        /// untouched.
        /// </summary>
        public int Post_WareHouseOrderTicket_PayUpdate(string PayBeforeTransaction_id, string TicketCode, string type = "微信")
        {

            string sql = "update WareHouseOrderTicket set PayTransaction_id=@PayTransaction_id,PayType=@PayType where TicketCode=@TicketCode";
            SqlParameter[] param = {
                new SqlParameter("@PayTransaction_id", PayBeforeTransaction_id ?? ""),
                new SqlParameter("@PayType", type ?? ""),
                new SqlParameter("@TicketCode", TicketCode ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// Marks an order ticket paid from a payment result. PayAttach carries the ticket code.
        /// </summary>
        public int Post_WareHouseOrderTicket_PayUpdate(string PayTransaction_id, decimal PayMoney, string PayTime, string PayAttach, string Paytrade_no)
        {
            // "PayState is null" makes this a one-time transition: a repeated notification for an
            // already paid ticket updates 0 rows and leaves the first payment data in place.
            string sql = "update WareHouseOrderTicket set PayState='已支付',PayMoney=@PayMoney,PayTransaction_id=@PayTransaction_id,PayTime=@PayTime,Paytrade_no=@Paytrade_no,PayIsFinish='已支付' where TicketCode=@TicketCode and PayState is null";
            SqlParameter[] param = {
                new SqlParameter("@PayMoney", PayMoney),
                new SqlParameter("@PayTransaction_id", PayTransaction_id ?? ""),
                new SqlParameter("@PayTime", PayTime ?? ""),
                new SqlParameter("@Paytrade_no", Paytrade_no ?? ""),
                new SqlParameter("@TicketCode", PayAttach ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

        /// <summary>
        /// True only when the stored PayState equals the paid literal written by the payment
        /// update. A missing ticket or any other state gives false.
        /// </summary>
        public bool Get_WareHouseOrderTicket_PayState(string PayAttach)
        {
            string sql = "select PayState  from WareHouseOrderTicket where TicketCode=@TicketCode";
            SqlParameter[] param = { new SqlParameter("@TicketCode", PayAttach ?? "") };
            object obj = SqlHelper.ExecuteScalar(sql, CommandType.Text, param);
            if (obj == null || DataHelper.ToStringNew(obj) != "已支付")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks an outbound delivery ticket paid, with PayAttach again as the ticket code. Unlike
        /// the order-ticket version it has no PayState condition, so calling it again overwrites
        /// the earlier payment fields.
        /// </summary>
        public int Post_WarehouseOutTicket_PayUpdate(string PayTransaction_id, decimal PayMoney, string PayTime, string PayAttach, string Paytrade_no)
        {
            string sql = "update WarehouseOutTicket set PayState='已支付',PayMoney=@PayMoney,PayTransaction_id=@PayTransaction_id,PayTime=@PayTime,Paytrade_no=@Paytrade_no where TicketCode=@TicketCode";
            SqlParameter[] param = {
                new SqlParameter("@PayMoney", PayMoney),
                new SqlParameter("@PayTransaction_id", PayTransaction_id ?? ""),
                new SqlParameter("@PayTime", PayTime ?? ""),
                new SqlParameter("@Paytrade_no", Paytrade_no ?? ""),
                new SqlParameter("@TicketCode", PayAttach ?? "")
            };
            return SqlHelper.ExcuteNonQuery(sql, CommandType.Text, param);
        }

    }
}
