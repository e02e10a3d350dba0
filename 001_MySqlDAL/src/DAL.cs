/*
 * Data access for a warehouse and purchasing system on SQL Server, scoped to one customer through
 * _CustomerCode: inbound purchase tickets, outbound truck loading, returned goods, suppliers and
 * per-customer WeChat settings. Each method builds a parameterised SQL statement, and the
 * SqlHelper calls run it and return a DataTable or an affected-row count. Most list queries keep
 * only rows dated from midnight today. Variable-length ID or area lists become numbered parameters
 * through InParameters, and single-value lookups go through GetScalar. Purchase detail writes
 * leave the ticket header totals alone, so Post_PurchaseTotal_update has to run afterwards to
 * bring them back in line.
 */
using log4net;
using MySqlDAL.ClassQueryModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MySqlDAL
{
	public partial class DAL : BaseDAL
	{
		/// <summary>
		/// Lists today's purchase-ticket detail lines for one goods address. CgType "1" selects the
		/// '及时采购' flag; any other value, null included, selects '备货采购'. The conditions on b in the
		/// WHERE clause drop header rows with no detail, so the left join returns only matched
		/// lines. TrueQuantity falls back to Quantity until someone confirms it, and ConfirmPerson
		/// comes back as '' instead of NULL, so callers can spot unconfirmed lines by the empty
		/// name.
		/// </summary>
		public DataTable Get_GoodsAddress(string userid, string GoodsAddress, string CgType)
		{
			// The date filter starts at midnight today, so tickets added at any time today match
			// and earlier days do not.
			DateTime date = DateTime.Now.Date;
			string commandText = "select  b.ID,b.SupplierName,b.GoodsName,b.DictContent,CONVERT(float,b.Quantity) as Quantity,\r\nCONVERT(float,ISNULL(b.TrueQuantity,b.Quantity)) as TrueQuantity,b.GoodsAdress,isnull(b.ConfirmPerson,'') as ConfirmPerson,b.ConfirmTime   from WarehouseInTicket as a  left join \r\nWarehouseInTicketDetail as b on a.TicketCode=b.TicketCode\r\nwhere a.AddDate>=@AddDate and a.TicketType='采购' and b.PrivateWarehouseFlag=@CgType  and a.CustomerCode=@CustomerCode and b.GoodsAdress=@GoodsAdress\r\norder by SupplierName asc,b.GoodsName asc";
			SqlParameter[] parameters = new SqlParameter[4]
			{
				new SqlParameter("AddDate", date),
				new SqlParameter("CgType", (CgType == "1") ? "及时采购" : "备货采购"),
				new SqlParameter("CustomerCode", _CustomerCode),
				new SqlParameter("GoodsAdress", GoodsAddress)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Same query as the three-argument overload, with one more equality filter on supplier
		/// name; the two SQL texts must be kept in step when either changes.
		/// </summary>
		public DataTable Get_GoodsAddress(string userid, string GoodsAddress, string CgType, string SupplierName)
		{
			DateTime date = DateTime.Now.Date;
			string commandText = "select  b.ID,b.SupplierName,b.GoodsName,b.DictContent,CONVERT(float,b.Quantity) as Quantity,\r\nCONVERT(float,ISNULL(b.TrueQuantity,b.Quantity)) as TrueQuantity,b.GoodsAdress,isnull(b.ConfirmPerson,'') as ConfirmPerson,b.ConfirmTime   from WarehouseInTicket as a  left join \r\nWarehouseInTicketDetail as b on a.TicketCode=b.TicketCode\r\nwhere a.AddDate>=@AddDate and a.TicketType='采购' and b.PrivateWarehouseFlag=@CgType  and a.CustomerCode=@CustomerCode and b.GoodsAdress=@GoodsAdress and b.SupplierName=@SupplierName\r\norder by SupplierName asc,b.GoodsName asc";
			SqlParameter[] parameters = new SqlParameter[5]
			{
				new SqlParameter("AddDate", date),
				new SqlParameter("CgType", (CgType == "1") ? "及时采购" : "备货采购"),
				new SqlParameter("CustomerCode", _CustomerCode),
				new SqlParameter("GoodsAdress", GoodsAddress),
				new SqlParameter("SupplierName", SupplierName)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Records a receiving confirmation on one inbound detail line: the counted quantity, who
		/// confirmed it and the server's current time. A null argument is bound as an empty string.
		/// The returned count is 0 when no row has that ID.
		/// </summary>
		public int Post_GetGoods_update(string ID, string TrueQuantity, string userName)
		{
			string s = "update WarehouseInTicketDetail set TrueQuantity=@TrueQuantity,ConfirmPerson=@ConfirmPerson,ConfirmTime=@ConfirmTime where ID=@ID";
			SqlParameter[] parameters = new SqlParameter[4]
			{
				new SqlParameter("@TrueQuantity", TrueQuantity ?? ""),
				new SqlParameter("@ConfirmPerson", userName ?? ""),
				new SqlParameter("@ConfirmTime", DateTime.Now),
				new SqlParameter("@ID", ID ?? "")
			};
			return SqlHelper.ExcuteNonQuery(s, CommandType.Text, parameters);
		}

		/// <summary>
		/// Outbound lines for one client area dated today, with the same
		/// TrueQuantity-defaults-to-Quantity and empty-ConfirmPerson conventions as the inbound
		/// confirmation list.
		/// </summary>
		public DataTable Get_NeedConfirmCkDetail(string userid, string ClientArea)
		{
			DateTime date = DateTime.Now.Date;
			string commandText = "select ID,ClientName,GoodsName,DictContent,CONVERT(float,Quantity) as Quantity,\r\nCONVERT(float,ISNULL(TrueQuantity,Quantity)) as TrueQuantity, isnull(ConfirmPerson,'') as ConfirmPerson,ConfirmTime \r\nfrom WareHouseOutTicketDeatilView where CustomerCode=@CustomerCode and AddDate>=@AddDate and ClientArea=@ClientArea\r\norder by ClientName asc,GoodsName asc";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("AddDate", date),
				new SqlParameter("CustomerCode", _CustomerCode),
				new SqlParameter("ClientArea", ClientArea)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Paged list of today's returned goods that have a positive BackQty. Type "Yes" gives the
		/// rows that already carry a CertName; any other value gives the rows still waiting for
		/// one.
		/// </summary>
		public DataTable Get_HkConfirmList(CkCarVerifyModel query)
		{
			string text = "select  ID,GoodsName,DictContent,BackQty,BackTrueQty,ISNULL(CertName,'') CertName,CertTime  from GoodsBackWareHouseInfo\r\n                            where CustomerCode=@CustomerCode  and CreateDate=@AddTime and BackQty>0 ";
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["CustomerCode"] = _CustomerCode;
			// CreateDate is compared for equality with today's date as a "yyyy-MM-dd" string, so
			// it matches only rows whose stored value equals that date exactly.
			dictionary["AddTime"] = DateTime.Now.Date.ToString("yyyy-MM-dd");
			if (!string.IsNullOrEmpty(query.GoodsName))
			{
				// The user text is bound as a parameter and wrapped in % on the SQL side, giving a
				// substring match without splicing the text into the statement. Wildcard
				// characters inside the text still act as patterns.
				text += " and GoodsName like '%'+@GoodsName+'%' ";
				dictionary["GoodsName"] = query.GoodsName;
			}
			if (query.Type == "Yes")
			{
				text += " and CertName is not null ";
			}
			else
			{
				text += " and CertName is null ";
			}
			text += " order by GoodsName asc";
			// The ORDER BY has to come before the paging clause. The first argument is PageRow
			// times PageSize, so PageRow works as a zero-based page index: PageRow 2 with PageSize
			// 20 passes 40 and 20.
			text += SkipPages(query.PageRow * query.PageSize, query.PageSize);
			SqlParameter[] commandParameters = DataHelper.dicTosps(dictionary);
			return SqlHelper.GetDataTable(text, CommandType.Text, commandParameters);
		}

		/// <summary>
		/// Per-client loading summary for the areas assigned to this worker. TotalQty sums all
		/// outbound quantity, and AlreadyQuantity sums TrueQuantity only on lines marked '已装车'. The
		/// results are ordered by the worker's own rank number in TiketCodeRankInfo, and a client
		/// with no rank is given 10000, so it sorts after every client ranked below that. This
		/// query has no AddDate bound.
		/// </summary>
		public DataTable Get_CkCarClientList(string Userid)
		{
			string commandText = "select a.*,b.Num  from (\r\n  select ClientName,CONVERT(FLOAT,SUM(Quantity)) as TotalQty,CONVERT(FLOAT,SUM(case when ConfirmState='已装车' then ISNULL(TrueQuantity,0) else 0 end)) as AlreadyQuantity\r\n   from WareHouseOutTicketDeatilView \r\n   where ClientArea in (select Area from WorkerAreaInf where woId = @Userid and CustomerCode=@CustomerCode) \r\n    and CustomerCode=@CustomerCode\r\n   group by ClientName\r\n   ) as a left join (select  Num,ClientName,ClientNo  from TiketCodeRankInfo where AddUseName=@Userid) as b on a.ClientName=b.ClientName\r\n   order by ISNULL(b.Num,10000) asc";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("Userid", Userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Today's outbound lines in the worker's areas that have not been loaded yet, meaning
		/// ConfirmState is NULL. TrueQuantity prefers CarQuantity and falls back to the ordered
		/// Quantity.
		/// </summary>
		public DataTable Get_CkCarVerify_No(string Userid)
		{
			string commandText = "select ID,ClientName,GoodsName,DictContent,CONVERT(float,ISNULL(Quantity,0)) as TotalQty,\r\nCONVERT(float, ISNULL(CarQuantity, Quantity)) as TrueQuantity\r\n   from WareHouseOutTicketDeatilView where ClientArea in (select Area from WorkerAreaInf where woId = @Userid and CustomerCode=@CustomerCode) and ConfirmState is null and CustomerCode=@CustomerCode   AND AddDate>=@AddDate";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("Userid", Userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? ""),
				new SqlParameter("AddDate", DateTime.Now.Date)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Counterpart of Get_CkCarVerify_No for lines already marked '已装车', adding the truck
		/// number and who confirmed the loading and when.
		/// </summary>
		public DataTable Get_CkCarVerify_Yes(string Userid)
		{
			string commandText = "select ID,ClientName,GoodsName,DictContent,CONVERT(float,ISNULL(Quantity,0)) as TotalQty,\r\nCONVERT(float,ISNULL(CarQuantity,Quantity)) as TrueQuantity,CarNo,ConfirmState,ConfirmPerson,ConfirmTime \r\n from WareHouseOutTicketDeatilView where ClientArea in (select Area  from WorkerAreaInf where woId=@Userid and CustomerCode=@CustomerCode) and ConfirmState='已装车' and CustomerCode=@CustomerCode   AND AddDate>=@AddDate";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("Userid", Userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? ""),
				new SqlParameter("AddDate", DateTime.Now.Date)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Paged loading list in which the caller supplies the areas as a comma-separated AreaList
		/// instead of resolving them from the worker's assignments. Type "Yes" selects loaded lines
		/// and anything else selects unloaded ones.
		/// </summary>
		public DataTable Uni_Get_CkCarVerify(CkCarVerifyModel carVerifyModel, string AreaList)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// InParameters runs while the SQL text is being built and fills dictionary with Area0,
			// Area1 and so on. An empty AreaList yields "in (NULL)", which matches no rows.
			string text = "select ID,ClientName,GoodsName,DictContent,CONVERT(float,ISNULL(Quantity,0)) as TotalQty,\r\nCONVERT(float,ISNULL(CarQuantity,Quantity)) as TrueQuantity,CarNo,ConfirmState,ConfirmPerson,ConfirmTime \r\n from WareHouseOutTicketDeatilView where ClientArea in (" + InParameters(AreaList, "Area", dictionary) + ")  \r\n            AND  CustomerCode=@CustomerCode and AddDate>=@AddDate ";
			dictionary["UserID"] = carVerifyModel.Userid;
			dictionary["CustomerCode"] = _CustomerCode;
			// The date goes in as DateTime.ToString() text, so SQL Server has to convert it back
			// for the comparison, and the result depends on how that text is formatted.
			dictionary["AddDate"] = DateTime.Now.Date.ToString();
			if (carVerifyModel.Type == "Yes")
			{
				text += " and  ConfirmState='已装车' ";
			}
			else
			{
				text += " and ConfirmState is null ";
			}
			// Only an exact empty string skips the goods-name filter.
			if (carVerifyModel.GoodsName != "")
			{
				text += " and GoodsName like '%'+@GoodsName+'%'";
				dictionary["GoodsName"] = carVerifyModel.GoodsName;
			}
			text += " order by GoodsName asc ";
			text += SkipPages(carVerifyModel.PageRow * carVerifyModel.PageSize, carVerifyModel.PageSize);
			SqlParameter[] commandParameters = DataHelper.dicTosps(dictionary);
			return SqlHelper.GetDataTable(text, CommandType.Text, commandParameters);
		}

		/// <summary>
		/// Toggles the loaded state of one outbound detail line. Type "No" means the line is
		/// currently unloaded: it records the loaded quantity, the worker's truck from
		/// UserCarNoReturn and '已装车'. Any other type clears quantity, truck and state back to NULL,
		/// which returns the line to the Get_CkCarVerify_No list. Both branches overwrite
		/// ConfirmPerson and ConfirmTime with the acting user and the current time.
		/// </summary>
		public int Post_CkCarVerify_Update(string type, string Userid, string ID, string number)
		{
			string s = "";
			SqlParameter[] parameters;
			if (type == "No")
			{
				s = "update WarehouseOutTicketDetail set CarQuantity=@CarQuantity,CarNo=@CarNo,ConfirmState=@ConfirmState,ConfirmPerson=@ConfirmPerson,ConfirmTime=@ConfirmTime where  id=@ID";
				parameters = new SqlParameter[6]
				{
					new SqlParameter("@CarQuantity", number ?? ""),
					new SqlParameter("@CarNo", UserCarNoReturn(Userid) ?? ""),
					new SqlParameter("@ConfirmState", "已装车"),
					new SqlParameter("@ConfirmPerson", Userid ?? ""),
					new SqlParameter("@ConfirmTime", DateTime.Now),
					new SqlParameter("@ID", ID ?? "")
				};
			}
			else
			{
				s = "update WarehouseOutTicketDetail set CarQuantity=NULL,ConfirmState=NULL,CarNo=NULL,ConfirmPerson=@ConfirmPerson,ConfirmTime=@ConfirmTime where  id=@ID";
				parameters = new SqlParameter[3]
				{
					new SqlParameter("@ConfirmPerson", Userid ?? ""),
					new SqlParameter("@ConfirmTime", DateTime.Now),
					new SqlParameter("@ID", ID ?? "")
				};
			}
			return SqlHelper.ExcuteNonQuery(s, CommandType.Text, parameters);
		}

		/// <summary>
		/// Resolves a user's customer code from SysUser without filtering by _CustomerCode, because
		/// this is the lookup that finds the code. When DataHelper.ToStringNew turns the result
		/// into an empty string, the lookup is handed to CustomerDAL.
		/// </summary>
		public string CustomerCodeReturn(string userid)
		{
			string commandText = "select CustomerCode  from SysUser where UserName=@UserName ";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("UserName", userid ?? "")
			};
			string text = GetScalar(commandText, parameters);
			if (DataHelper.ToStringNew(text) == "")
			{
				return new CustomerDAL().CustomerCodeReturn(userid);
			}
			return text;
		}

		/// <summary>
		/// Truck number registered for the worker within this customer. It is null when no row
		/// exists, and if several rows match, the first returned row wins.
		/// </summary>
		public string UserCarNoReturn(string userid)
		{
			string commandText = " select  CarNo from  WorkerCarInfo where woId=@Userid and CustomerCode=@CustomerCode";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("Userid", userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return GetScalar(commandText, parameters);
		}

		/// <summary>
		/// Shared single-value helper: it runs the query as a DataTable and returns the first
		/// column of the first row as a string, or null when the table is null or empty. Callers
		/// tell "no row" apart from an empty value by checking for null.
		/// </summary>
		private string GetScalar(string commandText, SqlParameter[] parameters)
		{
			DataTable dataTable = SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return null;
			}
			return DataHelper.ToStringNew(dataTable.Rows[0][0]);
		}

		private static string InParameters(string list, string prefix, Dictionary<string, string> dictionary)
		{
			List<string> names = new List<string>();
			foreach (string item in (list ?? "").Split(','))
			{
				string value = item.Trim().Trim('\'');
				if (value == "")
				{
					continue;
				}
				// Numbering by names.Count rather than by position in the split keeps the indexes
				// gap-free when empty entries are skipped. The dictionary key has no @, while the
				// SQL text does.
				string name = prefix + names.Count;
				dictionary[name] = value;
				names.Add("@" + name);
			}
			// With no usable entries the caller's SQL becomes "in (NULL)". That is valid syntax
			// and matches nothing, so an update affects 0 rows and a query returns an empty table.
			return (names.Count == 0) ? "NULL" : string.Join(",", names);
		}

		/// <summary>
		/// Supplier number for a supplier name within this customer. It returns "" rather than null
		/// when nothing is found, so callers can store the result directly.
		/// </summary>
		public string GetSupplierCode(string SupplierName, string userid)
		{
			string commandText = "select SupplierNo  from SupplierInfo where SupplierName=@SupplierName and CustomerCode=@CustomerCode";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("SupplierName", SupplierName ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			object obj = GetScalar(commandText, parameters);
			if (obj == null || DataHelper.ToStringNew(obj) == "")
			{
				return "";
			}
			return DataHelper.ToStringNew(obj);
		}

		/// <summary>
		/// Display name for a login within this customer. When no TrueName is found it falls back
		/// to the login itself, so the result is usable as a label either way.
		/// </summary>
		public string Get_SysUser_TrueName(string userid)
		{
			string commandText = "select TrueName from SysUser where UserName=@UserName and CustomerCode=@CustomerCode";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("UserName", userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			object obj = GetScalar(commandText, parameters);
			if (obj == null || DataHelper.ToStringNew(obj) == "")
			{
				return userid;
			}
			return DataHelper.ToStringNew(obj);
		}

		/// <summary>
		/// The single argument is matched against both DomainName and XcxAppID, so the same lookup
		/// works for a web domain and for a mini-program app ID.
		/// </summary>
		public DataTable Get_WxSettingInfo(string DomainName)
		{
			string commandText = "select *  from CompanyWxSettingTable where DomainName=@DomainName or XcxAppID=@DomainName";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("DomainName", DomainName ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		public DataTable Get_WxSettingInfo_ByCustomerCode(string CustomerCode)
		{
			string commandText = "select *  from CompanyWxSettingTable where CustomerCode=@CustomerCode";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("CustomerCode", CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Stores a refreshed WeChat credential and its expiry. Type "AccessToken",
		/// "AccessTokenUnionid" or "JSApiTicket" picks which pair of columns is written. The WHERE
		/// clause matches the DomainName argument against both DomainName and CustomerCode, so
		/// either identifier can be passed.
		/// </summary>
		public int Post_WxSettingInfo(string DomainName, string Type, string Token, string OutTime)
		{
			string text = "";
			text = ((!(Type == "AccessToken")) ? ((!(Type == "AccessTokenUnionid")) ? ((!(Type == "JSApiTicket")) ? text : "update CompanyWxSettingTable set JSApiTicket=@Token,JSApiTicketTimeOut=@OutTime ") : "update CompanyWxSettingTable set AccessTokenUnionid=@Token,AccessTokenTimeOutUnionid=@OutTime ") : "update CompanyWxSettingTable set AccessToken=@Token,AccessTokenTimeOut=@OutTime ");
			text += " where DomainName=@DomainName or CustomerCode=@DomainName";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("@Token", Token ?? ""),
				new SqlParameter("@OutTime", OutTime ?? ""),
				new SqlParameter("@DomainName", DomainName ?? "")
			};
			return SqlHelper.ExcuteNonQuery(text, CommandType.Text, parameters);
		}

		public DataTable Get_Area_ByUserid(string userid)
		{
			string commandText = "select Area  from WorkerAreaInf where woId=@Userid and CustomerCode=@CustomerCode";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("Userid", userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Customer branding and feature flags, reached from a domain or mini-program app ID
		/// through CompanyWxSettingTable. The b columns are NULL when the setting row has no
		/// matching customer.
		/// </summary>
		public DataTable GetCustomerInfoByDomainName(string DomainName)
		{
			string commandText = "select b.CustomerCode,b.CustomerTrueName,b.LogoUrl,b.RDC,b.IsShowChannel,b.XcxTestAccount  from CompanyWxSettingTable  as a \r\nleft join Customer as b on a.CustomerCode=b.CustomerCode\r\nwhere DomainName=@DomainName or XcxAppID=@DomainName";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("DomainName", DomainName ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Returns the first AccountNo for a client, or "" when there is none. top(1) without ORDER
		/// BY leaves open which row comes first when the client has several accounts.
		/// </summary>
		public string GetClientAccountNoByClient(string ClientNo)
		{
			string commandText = "select top(1)AccountNo  from ClientAccountInfoView where ClientNo=@ClientNo";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("ClientNo", ClientNo ?? "")
			};
			object obj = GetScalar(commandText, parameters);
			if (obj == null)
			{
				return "";
			}
			return DataHelper.ToStringNew(obj);
		}

		/// <summary>
		/// Today's supplier-assigned purchase lines for one buyer and supplier, where ReceiveAcount
		/// is not null. Type "No" gives lines still needing quantity (XqQuantity&gt;0), and any
		/// other value gives lines whose XqQuantity is 0. Both branches share the same parameter
		/// array and differ only in that condition.
		/// </summary>
		public DataTable Get_Purchase_List_NotConfirm(string userid, string type, string suppliername)
		{
			DateTime date = DateTime.Now.Date;
			SqlParameter[] parameters = new SqlParameter[4]
			{
				new SqlParameter("AddDate", date),
				new SqlParameter("BuyerAcount", userid ?? ""),
				new SqlParameter("SupplierName", suppliername ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			if (type == "No")
			{
				// Auditor1Result is turned into one of two labels, and only the exact value
				// 'Y：数据一致' counts as audited. BasePrice is the goods' SaleNewPrice, or 0 when no
				// Goods row matches.
				string commandText = "select ID,TicketCode,a.GoodsName,a.GoodsCode,SpecificationID,a.DictContent,CONVERT(float,Quantity) as Quantity,CONVERT(float,XqQuantity) as XqQuantity,CONVERT(float,Buyprice) as Buyprice,a.SupplierNo,a.SupplierName,GoodsAdress,BuyerAcount,case when Auditor1Result='Y：数据一致' then '已审核' else '未审核' end as Auditor1Result,isnull(b.SaleNewPrice,0) as BasePrice   from WareHouseInTicketDetailView as a \r\nleft join Goods as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode\r\nwhere AddDate>=@AddDate and BuyerAcount=@BuyerAcount and  XqQuantity>0 and a.SupplierName=@SupplierName and ReceiveAcount is not null and  a.CustomerCode=@CustomerCode order by a.GoodsName asc";
				return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
			}
			string commandText2 = "select ID,TicketCode,a.GoodsName,a.GoodsCode,SpecificationID,a.DictContent,CONVERT(float,Quantity) as Quantity,CONVERT(float,XqQuantity) as XqQuantity,CONVERT(float,Buyprice) as Buyprice,a.SupplierNo,a.SupplierName,GoodsAdress,BuyerAcount,case when Auditor1Result='Y：数据一致' then '已审核' else '未审核' end as Auditor1Result,ISNULL(b.SaleNewPrice,0) as BasePrice   from WareHouseInTicketDetailView as a\r\nleft join Goods as b on a.CustomerCode=b.CustomerCode and a.GoodsCode=b.GoodsCode\r\nwhere AddDate>=@AddDate and BuyerAcount=@BuyerAcount and  XqQuantity=0 and a.SupplierName=@SupplierName and ReceiveAcount is not null and  a.CustomerCode=@CustomerCode order by a.GoodsName asc";
			return SqlHelper.GetDataTable(commandText2, CommandType.Text, parameters);
		}

		/// <summary>
		/// Starting from one inbound detail ID, this finds the goods code and sums today's outbound
		/// quantity for that goods per client and responsible person. That shows where the
		/// purchased item is going.
		/// </summary>
		public DataTable GetPeiSong_ByPuchase(int ID)
		{
			DateTime date = DateTime.Now.Date;
			// "IsDisepatch != '作废'" alone would also drop NULL rows under SQL comparison rules, so
			// the explicit "is null" keeps lines that have no dispatch status. The subquery must
			// return one GoodsCode, otherwise SQL Server raises an error.
			string commandText = "select ClientName,ISNULL(ResponsiblePersonName,'')ResponsiblePersonName,SUM(Quantity)as Quantity  from WareHouseOutTicketDeatilView \r\nwhere CustomerCode=@CustomerCode AND GoodsCode=(\r\n\tselect GoodsCode  from WareHouseInTicketDetailView where ID=@ID\r\n) and AddDate>=@AddDate and (IsDisepatch !='作废' or IsDisepatch is null) GROUP BY ClientName,ResponsiblePersonName";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("CustomerCode", _CustomerCode),
				new SqlParameter("ID", ID),
				new SqlParameter("AddDate", date)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		public DataTable Get_Supplier_List(string userid)
		{
			string commandText = "select SupplierNo, SupplierName,GoodsAddress  from SupplierInfo where IsEnable = '启用' and CustomerCode = @CustomerCode ";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// GROUP BY serves as DISTINCT here, giving each non-empty goods address used by this
		/// customer's inbound lines once.
		/// </summary>
		public DataTable Get_Supplier_Address()
		{
			string commandText = "select GoodsAdress  from  WareHouseInTicketDetailView where CustomerCode=@CustomerCode  and GoodsAdress is not null and GoodsAdress!=''\r\ngroup by GoodsAdress ";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		public DataTable Get_Dictconent(string userid)
		{
			string commandText = "select* from SysDict where DictCode = 'sp' and CustomerCode = @CustomerCode";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("CustomerCode", _CustomerCode ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Single purchase line by ID. Unlike the list queries, it has no customer or date filter.
		/// </summary>
		public DataTable Get_PurchaseDetail_ById(string ID)
		{
			string commandText = "select ID,TicketCode,GoodsName,GoodsCode,SpecificationID,DictContent,CONVERT(float,Quantity) as Quantity,CONVERT(float,XqQuantity) as XqQuantity,Buyprice,SupplierNo,SupplierName,GoodsAdress,BuyerAcount  from WareHouseInTicketDetailView\r\nwhere ID = @ID";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("ID", ID)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		public DataTable Get_PurchaseDetail_ByIdS(string IDS)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string commandText = "select ID,TicketCode,GoodsName,GoodsCode,SpecificationID,DictContent,CONVERT(float,Quantity) as Quantity,CONVERT(float,XqQuantity) as XqQuantity,Buyprice,SupplierNo,SupplierName,GoodsAdress,BuyerAcount  from WareHouseInTicketDetailView\r\nwhere ID in (" + InParameters(IDS, "ID", dictionary) + ")";
			SqlParameter[] commandParameters = DataHelper.dicTosps(dictionary);
			return SqlHelper.GetDataTable(commandText, CommandType.Text, commandParameters);
		}

		/// <summary>
		/// Adds a purchase line entered from a phone. BuyAmount and DiscountAmount both equal
		/// Quantity times Buyprice, for example 3 times 2.5 gives 7.5, and DiscountPrice equals
		/// Buyprice. ReceiveAcount is set to the buyer right away, so the line shows up in the
		/// assigned lists rather than in Get_PurchaseList_NoSupplier. The ticket totals are not
		/// touched.
		/// </summary>
		public int Post_PurchaseDetail_Insert(PurchaseListModel mm)
		{
			decimal num = DataHelper.ToDecimal(mm.Quantity) * DataHelper.ToDecimal(mm.Buyprice);
			string commandText = "INSERT INTO WarehouseInTicketDetail(\r\n                    TicketCode, SupplierNo, SupplierName, GoodsCode, GoodsName, \r\n                    SpecificationID, DictContent, XqQuantity, Quantity, Buyprice,\r\n                    DiscountPrice, PrivateWarehouseFlag, BuyerAcount, BuyerName, \r\n                    GoodsAdress, BuyerTime, BuyAmount, DiscountAmount, ReceiveAcount, Note\r\n                ) VALUES (\r\n                    @TicketCode, @SupplierNo, @SupplierName, @GoodsCode, @GoodsName,\r\n                    @SpecificationID, @DictContent, @XqQuantity, @Quantity, @Buyprice,\r\n                    @DiscountPrice, @PrivateWarehouseFlag, @BuyerAcount, @BuyerName,\r\n                    @GoodsAdress, @BuyerTime, @BuyAmount, @DiscountAmount, @ReceiveAcount, @Note\r\n                )";
			SqlParameter[] parameters = new SqlParameter[20]
			{
				new SqlParameter("@TicketCode", mm.TicketCode),
				new SqlParameter("@SupplierNo", mm.SupplierNo),
				new SqlParameter("@SupplierName", mm.SupplierName),
				new SqlParameter("@GoodsCode", mm.GoodsCode),
				new SqlParameter("@GoodsName", mm.GoodsName),
				new SqlParameter("@SpecificationID", mm.SpecificationID),
				new SqlParameter("@DictContent", mm.DictContent),
				new SqlParameter("@XqQuantity", mm.XqQuantity),
				new SqlParameter("@Quantity", mm.Quantity),
				new SqlParameter("@Buyprice", mm.Buyprice),
				new SqlParameter("@DiscountPrice", mm.Buyprice),
				new SqlParameter("@PrivateWarehouseFlag", "及时采购"),
				new SqlParameter("@BuyerAcount", mm.BuyerAcount),
				new SqlParameter("@BuyerName", mm.BuyerName),
				new SqlParameter("@GoodsAdress", mm.GoodsAdress),
				new SqlParameter("@BuyerTime", DateTime.Now),
				new SqlParameter("@BuyAmount", num),
				new SqlParameter("@DiscountAmount", num),
				new SqlParameter("@ReceiveAcount", mm.BuyerAcount),
				new SqlParameter("@Note", "手机")
			};
			return SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Rewrites a purchase line's supplier, goods, quantities and prices, recomputing both
		/// amounts as Quantity times Buyprice and stamping BuyerTime with now. Ticket header totals
		/// stay stale until Post_PurchaseTotal_update runs for the line's TicketCode.
		/// </summary>
		public int Post_PurchaseDetail_update(PurchaseListModel mm)
		{
			decimal num = DataHelper.ToDecimal(mm.Quantity) * DataHelper.ToDecimal(mm.Buyprice);
			string commandText = "update WarehouseInTicketDetail set \r\n                    SupplierNo=@SupplierNo,\r\n                    SupplierName=@SupplierName,\r\n                    SpecificationID=@SpecificationID,\r\n                    DictContent=@DictContent,\r\n                    XqQuantity=@XqQuantity,\r\n                    Quantity=@Quantity,\r\n                    Buyprice=@Buyprice,\r\n                    DiscountPrice=@DiscountPrice,\r\n                    GoodsAdress=@GoodsAdress,\r\n                    BuyerTime=@BuyerTime,\r\n                    BuyAmount=@BuyAmount,\r\n                    DiscountAmount=@DiscountAmount,\r\n                    GoodsCode=@GoodsCode,\r\n                    GoodsName=@GoodsName \r\n                where ID=@ID";
			SqlParameter[] parameters = new SqlParameter[15]
			{
				new SqlParameter("@SupplierNo", mm.SupplierNo),
				new SqlParameter("@SupplierName", mm.SupplierName),
				new SqlParameter("@SpecificationID", mm.SpecificationID),
				new SqlParameter("@DictContent", mm.DictContent),
				new SqlParameter("@XqQuantity", mm.XqQuantity),
				new SqlParameter("@Quantity", mm.Quantity),
				new SqlParameter("@Buyprice", mm.Buyprice),
				new SqlParameter("@DiscountPrice", mm.Buyprice),
				new SqlParameter("@GoodsAdress", mm.GoodsAdress),
				new SqlParameter("@BuyerTime", DateTime.Now),
				new SqlParameter("@BuyAmount", num),
				new SqlParameter("@DiscountAmount", num),
				new SqlParameter("@GoodsCode", mm.GoodsCode),
				new SqlParameter("@GoodsName", mm.GoodsName),
				new SqlParameter("@ID", mm.ID)
			};
			return SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Sets only the still-needed quantity of one line. The affected-row count is discarded, so
		/// the caller cannot tell whether the ID existed.
		/// </summary>
		public void Post_PurchaseDetail_updateXqQuantity(string ID, decimal XqQuantity)
		{
			string commandText = "update WarehouseInTicketDetail set XqQuantity=@XqQuantity where ID=@ID";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("@XqQuantity", XqQuantity),
				new SqlParameter("@ID", ID)
			};
			SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Recomputes a ticket header from its detail lines. Example: lines of 2 at 5 and 3 at 1
		/// give TotalQty 5 and TotalBuyAmount 13, and TotalDiscountAmount is set to that same 13. A
		/// ticket with no detail lines gets NULL totals, because SUM over no rows is NULL.
		/// </summary>
		public void Post_PurchaseTotal_update(string ticketcode)
		{
			string commandText = "update WarehouseInTicket set TotalQty=a.Totalqty,TotalBuyAmount=a.totalBuy,TotalDiscountAmount=a.totalBuy  from (\r\nselect SUM(Quantity) as Totalqty, SUM(Quantity * Buyprice) as totalBuy  from WarehouseInTicketDetail where TicketCode = @TicketCode\r\n) as a where TicketCode = @TicketCode";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("@TicketCode", ticketcode)
			};
			SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Finds the lines in the same ticket with the same goods name and buyer as the given line
		/// that still need quantity (XqQuantity&gt;0). The given line itself is included when its
		/// own XqQuantity is positive.
		/// </summary>
		public DataTable Get_PurchaseDetail_whenXqQuantityNotEqZero(string ID)
		{
			string commandText = "select ID,XqQuantity,TicketCode  from WarehouseInTicketDetail as a where exists (\r\nselect GoodsName,TicketCode,BuyerAcount from  WarehouseInTicketDetail \r\n    where ID=@ID and a.TicketCode=TicketCode and a.GoodsName=GoodsName and a.BuyerAcount=BuyerAcount)  and XqQuantity>0";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("ID", ID ?? "")
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		public int Post_PurchaseDetail_DeleteByID(string ID)
		{
			string commandText = " delete from  WarehouseInTicketDetail where ID=@ID";
			SqlParameter[] parameters = new SqlParameter[1]
			{
				new SqlParameter("@ID", ID ?? "")
			};
			return SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Puts a line's quantity back into XqQuantity and zeroes the bought quantity and both
		/// amounts, so the line becomes outstanding again instead of being removed. Example:
		/// passing "4" leaves XqQuantity 4 and Quantity 0.
		/// </summary>
		public int Post_PurchaseDetails_UpdateBecauseDelete(string ID, string Quantity)
		{
			string s = "update WarehouseInTicketDetail set XqQuantity=@XqQuantity,Quantity=0,DiscountAmount=0,BuyAmount=0 where ID=@ID";
			SqlParameter[] parameters = new SqlParameter[2]
			{
				new SqlParameter("@XqQuantity", Quantity ?? ""),
				new SqlParameter("@ID", ID ?? "")
			};
			return SqlHelper.ExcuteNonQuery(s, CommandType.Text, parameters);
		}

		/// <summary>
		/// Today's open lines for the buyer that have no receiver assigned yet. Missing supplier
		/// recommendations are shown as the literal '暂无'.
		/// </summary>
		public DataTable Get_PurchaseList_NoSupplier(string userid)
		{
			string commandText = "select  ID,GoodsName,DictContent,CONVERT(float,XqQuantity) XqQuantity,ISNULL(RecomSuppliers,'暂无') RecomSuppliers  from WareHouseInTicketDetailView \r\nwhere BuyerAcount = @BuyerAcount and CustomerCode = @CustomerCode and ReceiveAcount is null and XqQuantity> 0 and AddDate>=@AddDate";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("BuyerAcount", userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? ""),
				new SqlParameter("AddDate", DateTime.Now.Date)
			};
			return SqlHelper.GetDataTable(commandText, CommandType.Text, parameters);
		}

		/// <summary>
		/// Counts today's lines for the buyer that still need quantity, whether or not they are
		/// assigned. count(*) always produces one row, so the 0 fallback applies only when
		/// GetScalar gets no table at all.
		/// </summary>
		public int Get_PurchaseList_Count(string userid)
		{
			string commandText = "select count(*) from WareHouseInTicketDetailView where BuyerAcount = @BuyerAcount and CustomerCode = @CustomerCode and XqQuantity> 0 and AddDate>=@AddDate";
			SqlParameter[] parameters = new SqlParameter[3]
			{
				new SqlParameter("BuyerAcount", userid ?? ""),
				new SqlParameter("CustomerCode", _CustomerCode ?? ""),
				new SqlParameter("AddDate", DateTime.Now.Date)
			};
			object obj = GetScalar(commandText, parameters);
			if (obj == null || DataHelper.ToStringNew(obj) == "")
			{
				return 0;
			}
			return Convert.ToInt32(obj);
		}

		/// <summary>
		/// Assigns supplier, supplier number, goods address and receiver to every line in the
		/// comma-separated ID list in one statement. Setting ReceiveAcount moves those lines out of
		/// Get_PurchaseList_NoSupplier and into Get_Purchase_List_NotConfirm. An empty list affects
		/// 0 rows.
		/// </summary>
		public int Post_PurchaseWorkListUpload(string ID, string SupplierName, string SupplierCode, string GoodsAddress, string userid)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// InParameters must fill dictionary before the fixed keys are added. Its keys start
			// with "ID" followed by a number, so they cannot clash with the four named fields.
			string commandText = " update WarehouseInTicketDetail set SupplierName=@SupplierName,SupplierNo=@SupplierNo,ReceiveAcount=@ReceiveAcount,GoodsAdress=@GoodsAdress where ID in (" + InParameters(ID, "ID", dictionary) + ")";
			dictionary["SupplierName"] = SupplierName ?? "";
			dictionary["SupplierNo"] = SupplierCode ?? "";
			dictionary["ReceiveAcount"] = userid ?? "";
			dictionary["GoodsAdress"] = GoodsAddress ?? "";
			SqlParameter[] parameters = DataHelper.dicTosps(dictionary);
			return SqlHelper.ExcuteNonQuery(commandText, CommandType.Text, parameters);
		}
	}
}
