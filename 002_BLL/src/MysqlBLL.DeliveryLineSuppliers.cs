/*
 * Splits each day's delivery-line demand (psNum) among the quantities bought from suppliers, and
 * puts any demand still unmet into a "仓库" (warehouse) group. Two overloads of
 * GenerateSupplierDistributionDirect share one greedy pass: lines are taken in LineName order, and
 * each supplier's goods fill them until its purchased quantity runs out. Both overloads decrement
 * one copied list of lines, so demand served by an earlier supplier is not offered again.
 * GetDeliveryLineSupplierV3 checks the interface credentials, loads purchases and daily lines
 * through DAL, runs the SupplierDetailModel overload and wraps the JSON in a ReturnModel. The rest
 * are helpers that add batch insert statements for a warehouse-in ticket to a shared ca value, a
 * client lookup, and a nested class that fills and filters map sign data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MySqlDAL.Model;
using System.Data;
using System.Collections;
using MySqlDAL;
using System.Runtime.CompilerServices;
using static MySqlDAL.CommonDAL;

namespace BLL
{
    public partial class MysqlBLL
    {
        /// <summary>
        /// 直接给每个零售线生成供货商分配列表（不涉及退单）
        /// </summary>
        private List<SupplierGroupResult> GenerateSupplierDistributionDirect(List<DeliverySupplierModel> listSupplier, List<DeliveryLineModel> listDeliveryLine)
        {
            // Result per supplier (by number and name) with its goods and the lines each goods
            // item was sent to; goods of one code bought in several rows are summed before they
            // are allocated.
            List<SupplierGroupResult> result = new List<SupplierGroupResult>();
            var listSupplierGroup = listSupplier
                .GroupBy(s => new { s.SupplierNo, s.SupplierName })
                .OrderBy(g => g.Key.SupplierName)
                .ToList();
            // Copies each line so that the psNum decrements below never touch the caller's
            // objects; the LineName order decides which lines are served first.
            List<DeliveryLineModel> deliveryLines = listDeliveryLine
                .Select(d => new DeliveryLineModel()
                {
                    LineName = d.LineName,
                    GoodsCode = d.GoodsCode,
                    GoodsName = d.GoodsName,
                    psNum = d.psNum
                })
                .OrderBy(l => l.LineName)
                .ToList();
            // Suppliers are handled in SupplierName order, so a supplier whose name sorts earlier
            // claims shared demand before a later one. For example, A and B both bought 5 of goods
            // G, and a single line needs 8: A sends 5 and B sends 3.
            foreach (var supplierGroup in listSupplierGroup)
            {
                SupplierGroupResult supplierGroupResult = new SupplierGroupResult()
                {
                    SupplierName = supplierGroup.Key.SupplierName,
                    TotalPurchased = supplierGroup.Sum(s => s.cgNum),
                    GoodsList = new List<SupplierGoodsItem>()
                };
                var goodsGroups = supplierGroup
                .GroupBy(s => new { s.GoodsCode, s.GoodsName })
                .OrderBy(g => g.Key.GoodsName)
                .ToList();
                foreach (var goodsGroup in goodsGroups)
                {
                    SupplierGoodsItem supplierGoodsItem = new SupplierGoodsItem()
                    {
                        GoodsName = goodsGroup.Key.GoodsName,
                        PurchasedAmount = goodsGroup.Sum(g => g.cgNum),
                        Lines = new List<LineDistribution>()
                    };
                    // Purchased quantity not yet placed on a line; the loop stops once it reaches
                    // zero.
                    decimal remainingPurchased = supplierGoodsItem.PurchasedAmount;
                    // Only lines with demand still left are considered, so lines filled by an
                    // earlier supplier, or with zero or negative psNum, are skipped.
                    List<DeliveryLineModel> matchingLines = deliveryLines
                    .Where(l => l.GoodsCode == goodsGroup.Key.GoodsCode && l.psNum > 0)
                    .ToList();
                    foreach (DeliveryLineModel line in matchingLines)
                    {
                        if (remainingPurchased <= 0)
                            break;
                        // Sends the smaller of the line's remaining demand and the remaining
                        // stock. With 10 bought and lines needing 6 then 7, the first line gets 6
                        // and the second gets 4, leaving 3 for later suppliers or the warehouse.
                        decimal amount = Math.Min(line.psNum, remainingPurchased);
                        supplierGoodsItem.Lines.Add(new LineDistribution()
                        {
                            LineName = line.LineName,
                            DeliveredAmount = amount
                        });
                        // Writing the decrement back to the shared copy is what stops later
                        // suppliers and the warehouse pass from counting the same demand twice.
                        line.psNum -= amount;
                        remainingPurchased -= amount;
                    }
                    // Can be less than PurchasedAmount when demand runs short; the surplus is not
                    // recorded anywhere else.
                    supplierGoodsItem.DeliveredAmount = supplierGoodsItem.Lines.Sum(l => l.DeliveredAmount);
                    supplierGroupResult.GoodsList.Add(supplierGoodsItem);
                }
                supplierGroupResult.TotalDelivered = supplierGroupResult.GoodsList.Sum(g => g.DeliveredAmount);
                result.Add(supplierGroupResult);
            }
            // 处理没有供货商的零售线（仓库配送）
            var remainingLineGroups = deliveryLines
            .Where(l => l.psNum > 0)
            .GroupBy(l => new { l.GoodsCode, l.GoodsName })
            .ToList();
            // Demand that no supplier covered is grouped per goods and shown as coming from the
            // warehouse; no group is added when every line is fully served.
            if (remainingLineGroups.Any())
            {
                SupplierGroupResult warehouseGroup = new SupplierGroupResult()
                {
                    SupplierName = "仓库",
                    GoodsList = new List<SupplierGoodsItem>()
                };
                foreach (var lineGroup in remainingLineGroups)
                {
                    SupplierGoodsItem item = new SupplierGoodsItem()
                    {
                        GoodsName = lineGroup.Key.GoodsName,
                        PurchasedAmount = 0,
                        DeliveredAmount = lineGroup.Sum(l => l.psNum),
                        Lines =
                            lineGroup
                            .Select(l => new LineDistribution()
                            {
                                LineName = l.LineName,
                                DeliveredAmount = l.psNum
                            })
                            .ToList()
                    };
                    warehouseGroup.GoodsList.Add(item);
                }
                warehouseGroup.TotalDelivered = warehouseGroup.GoodsList.Sum(g => g.DeliveredAmount);
                result.Add(warehouseGroup);
            }
            // Sorts with the default string comparer, so the "仓库" entry lands wherever its name
            // sorts and is not necessarily last.
            List<SupplierGroupResult> sortedResult = result.OrderBy(x => x.SupplierName).ToList();
            return sortedResult;
        }
        /// <summary>
        /// 获取线路分供应商结果
        /// </summary>
        public string GetDeliveryLineSupplierV3(string username, string password, string UserID)
        {
            ReturnModel returnModel = new ReturnModel();
            try
            {
                // The credentials are checked before any data is read; a failed check returns a
                // "fail" model at once.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    returnModel.msg = "接口账号密码有错";
                    returnModel.isok = "fail";
                    return Tools.ModelToJson(returnModel);
                }
                DataTable dt = DAL.Get_GoodsPurchaseList("1");
                List<SupplierDetailModel> listSuppliers= Tools.DataTableToListModel<SupplierDetailModel>(dt); ;
                DataTable dtLine = DAL.GetDeliveryLineDaily();
                // listSuppliers is a SupplierDetailModel list, so the next call binds to the V3
                // overload below and not to the one above.
                List<DeliveryLineModel> listDeliveryLines =   Tools.DataTableToListModel<DeliveryLineModel>(dtLine);
                // 3. 生成结果（直接遍历供应商，不涉及退单）
                List<SupplierGroupV3Result> result = GenerateSupplierDistributionDirect(listSuppliers, listDeliveryLines);
                // 输出 JSON 结果
                returnModel.result=Tools.ModelToJson(result);
                // The result list was already serialized into a string, so callers receive it as a
                // JSON string nested inside the outer JSON.
                returnModel.isok = "ok";
                return Tools.ModelToJson(returnModel);
            }
            catch (Exception ex)
            {
                // Any exception is returned as its message with isok "fail" instead of being
                // thrown to the caller.
                returnModel.msg = ex.Message;
                returnModel.isok = "fail";
                return Tools.ModelToJson(returnModel);
            }
        }

        /// <summary>
        /// 直接给每个零售线生成供货商分配列表（不涉及退单）
        /// </summary>
        private List<SupplierGroupV3Result> GenerateSupplierDistributionDirect(List<SupplierDetailModel> listSupplier, List<DeliveryLineModel> listDeliveryLine)
        {
            // Suppliers are grouped by name only, and each purchase row stays a separate item. Two
            // rows of the same goods therefore get separate line allocations, and both draw from
            // the same shared demand in row order.
            List<SupplierGroupV3Result> result = new List<SupplierGroupV3Result>();
            var listSupplierGroup = listSupplier
                .GroupBy(s => new { s.SupplierName })
                .OrderBy(g => g.Key.SupplierName)
                .ToList();
            List<DeliveryLineModel> deliveryLines = listDeliveryLine
                .Select(d => new DeliveryLineModel()
                {
                    LineName = d.LineName,
                    GoodsCode = d.GoodsCode,
                    GoodsName = d.GoodsName,
                    psNum = d.psNum
                })
                .OrderBy(l => l.LineName)
                .ToList();
            foreach (var supplierGroup in listSupplierGroup)
            {
                // TotalPurchased sums the ordered Quantity and TotalPickUpNum sums the raw
                // TruesQuantity, before the zero fallback applied per item below.
                SupplierGroupV3Result supplierGroupResult = new SupplierGroupV3Result()
                {
                    SupplierName = supplierGroup.Key.SupplierName,
                    TotalPurchased = supplierGroup.Sum(s => s.Quantity),
                    TotalPickUpNum = supplierGroup.Sum(s => s.TruesQuantity),
                    GoodsList = new List<SupplierGoodsItemV3Result>()
                };
                foreach (SupplierDetailModel item in supplierGroup)
                {
                    // TruesQuantity falls back to Quantity when it is 0. ConfirmInfo is the person
                    // followed by the time in parentheses, or empty when no person is set.
                    SupplierGoodsItemV3Result supplierGoodsItem = new SupplierGoodsItemV3Result()
                    {
                        ID = item.ID,
                        TruesQuantity = item.TruesQuantity == 0 ? item.Quantity : item.TruesQuantity,
                        Quantity = item.Quantity,
                        DictContent= item.DictContent,
                        GoodsAddress=item.GoodsAddress,
                        ConfirmInfo= string.IsNullOrEmpty(item.ConfirmPerson)?"":item.ConfirmPerson+ string.Format("({0})", item.ConfirmTime),
                        GoodsCode = item.GoodsCode,
                        GoodsName = item.GoodsName,
                        DeliveredAmount = 0,
                        Lines = new List<LineDistribution>()
                    };
                    // Allocation uses the ordered Quantity, not TruesQuantity.
                    decimal remainingPurchased = supplierGoodsItem.Quantity;
                    List<DeliveryLineModel> matchingLines = deliveryLines
                    .Where(l => l.GoodsCode == supplierGoodsItem.GoodsCode && l.psNum > 0)
                    .ToList();
                    foreach (DeliveryLineModel line in matchingLines)
                    {
                        if (remainingPurchased <= 0)
                            break;
                        decimal amount = Math.Min(line.psNum, remainingPurchased);
                        supplierGoodsItem.Lines.Add(new LineDistribution()
                        {
                            LineName = line.LineName,
                            DeliveredAmount = amount
                        });
                        line.psNum -= amount;
                        remainingPurchased -= amount;
                    }
                    supplierGoodsItem.DeliveredAmount = supplierGoodsItem.Lines.Sum(l => l.DeliveredAmount);
                    supplierGroupResult.GoodsList.Add(supplierGoodsItem);
                }
                supplierGroupResult.TotalDelivered = supplierGroupResult.GoodsList.Sum(g => g.DeliveredAmount);
                result.Add(supplierGroupResult);
            }
            // 处理没有供货商的零售线（仓库配送）
            var remainingLineGroups = deliveryLines
            .Where(l => l.psNum > 0)
            .GroupBy(l => new { l.GoodsCode, l.GoodsName })
            .ToList();
            if (remainingLineGroups.Any())
            {
                // Warehouse entries have no purchase figures, so every quantity total is set to
                // zero.
                SupplierGroupV3Result warehouseGroup = new SupplierGroupV3Result()
                {
                    SupplierName = "仓库",
                    TotalPurchased = 0,
                    TotalPickUpNum = 0,
                    GoodsList = new List<SupplierGoodsItemV3Result>()
                };
                foreach (var lineGroup in remainingLineGroups)
                {
                    // Warehouse items carry ID 0 and no GoodsCode, so they cannot be matched back
                    // to a purchase row.
                    SupplierGoodsItemV3Result item = new SupplierGoodsItemV3Result()
                    {
                        GoodsName = lineGroup.Key.GoodsName,
                        Quantity = 0,
                        TruesQuantity = 0,
                        ID = 0,
                        DeliveredAmount = lineGroup.Sum(l => l.psNum),
                        Lines =
                            lineGroup
                            .Select(l => new LineDistribution()
                            {
                                LineName = l.LineName,
                                DeliveredAmount = l.psNum
                            })
                            .ToList()
                    };
                    warehouseGroup.GoodsList.Add(item);
                }
                warehouseGroup.TotalDelivered = warehouseGroup.GoodsList.Sum(g => g.DeliveredAmount);
                result.Add(warehouseGroup);
            }
            List<SupplierGroupV3Result> sortedResult = result.OrderBy(x => x.SupplierName).ToList();
            return sortedResult;
        }

        /// <summary>
        /// Adds the header insert for a "退货入库" warehouse-in ticket to c.list, keyed by c._SQLpre[6]
        /// + Type. It reads c.dtReturnTotal.Rows[0], so that table must hold at least one row. The
        /// auditor fields are filled with the sales user name and c.now, which marks the ticket as
        /// already checked.
        /// </summary>
        private void A_CommonInsertInTrueTicket(decimal Qty, string TicketCode, string TicTicketCode, string Type, ref ca c)
        {
            c.list.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTrueTicket", new Hashtable
            {
                {
                    "CustomerCode",
                    _CustomerCode
                },
                {
                    "TicketCode",
                    TicketCode
                },
                {
                    "AddDate",
                    c.now
                },
                {
                    "TicTicketCode",
                    TicTicketCode
                },
                {
                    "TicketType",
                    "退货入库"
                },
                {
                    "ConvertTicketCode",
                    c.dtReturnTotal.Rows[0]["TicketCodeTic"]
                },
                {
                    "TotalQty",
                    Qty
                },
                {
                    "TotalAmount",
                    0
                },
                {
                    "RecordTime",
                    c.now
                },
                {
                    "TrueName",
                    c.returnGoodsModel_Total.XSUserName
                },
                {
                    "Auditor1",
                    c.returnGoodsModel_Total.XSUserName
                },
                {
                    "Auditor1Time",
                    c.now
                },
                {
                    "Auditor1Result",
                    "Y：数据一致"
                },
                {
                    "Auditor1Note",
                    "采购自动复核[手机]"
                }
            }, c._SQLpre[6] + Type));
        }

        /// <summary>
        /// Adds one detail insert per goods row, copying its columns from _drDetail, which must
        /// contain every column named here. The key c._SQLpre[8] + i + Type uses the index i, so
        /// each detail of one ticket gets a different key. LotNumber is c.now's date as yyyyMMdd
        /// and Amount is fixed at 0.
        /// </summary>
        private void B_CommonInsertInTrueTicketDetail(decimal Qty, string TicketCode, string TicTicketCode, DataRow _drDetail, int i, string Type, int StoreID, ref ca c)
        {
            c.list.Add(CDAL.CommonInsert_ReturnBathSql("WarehouseInTrueTicketDetail", new Hashtable
            {
                {
                    "TicketCode",
                    TicketCode
                },
                {
                    "TicTicketCode",
                    TicTicketCode
                },
                {
                    "GoodsCode",
                    _drDetail["GoodsCode"]
                },
                {
                    "GoodsName",
                    _drDetail["GoodsName"]
                },
                {
                    "CagegoryID",
                    _drDetail["CagegoryID"]
                },
                {
                    "CategoryName",
                    _drDetail["CategoryName"]
                },
                {
                    "ParentCagegoryID",
                    _drDetail["ParentCagegoryID"]
                },
                {
                    "ParentCagegoryName",
                    _drDetail["ParentCagegoryName"]
                },
                {
                    "DictContent",
                    _drDetail["DictContent"]
                },
                {
                    "Unit",
                    _drDetail["Unit"]
                },
                {
                    "LotNumber",
                    c.now.ToString("yyyyMMdd")
                },
                {
                    "Quantity",
                    Qty
                },
                {
                    "Amount",
                    0
                },
                {
                    "StoreID",
                    StoreID
                }
            }, c._SQLpre[8] + i + Type));
        }

        private static string GetClientNoByChannel(string ClientNo, ref DataTable dt_ParentCagegoryName)
        {
            // Takes the first row whose ClientNo matches and returns its ParentCagegoryName;
            // returns an empty string when no row matches.
            DataRow dataRow = dt_ParentCagegoryName.AsEnumerable().FirstOrDefault((DataRow x) => x.Field<string>("ClientNo") == ClientNo);
            if (dataRow != null)
            {
                return DataHelper.ToStringNew(dataRow["ParentCagegoryName"]);
            }
            return "";
        }

        /// <summary>
        /// Post_CgCon_InsertReturnGoods 的入库单批量语句所用的数据
        /// </summary>
        private struct ca
        {
            /// <summary>
            /// Batch statements collected in call order; the header and detail helpers append to
            /// this same list.
            /// </summary>
            public List<BathSqlModel> list;

            /// <summary>
            /// A single timestamp shared by the header and detail rows, so AddDate, RecordTime,
            /// Auditor1Time and LotNumber all agree.
            /// </summary>
            public DateTime now;

            /// <summary>
            /// Row 0 supplies the ConvertTicketCode written into the header.
            /// </summary>
            public DataTable dtReturnTotal;

            public XsReturnGoodsModel_Total returnGoodsModel_Total;

            /// <summary>
            /// Key prefixes; the helpers read index 6 for headers and index 8 for details.
            /// </summary>
            public string[] _SQLpre;
        }

        private sealed partial class bn
        {
            /// <summary>
            /// Visits searched by sq for each client's latest visit.
            /// </summary>
            public List<ClientVisitBySalesPersonModel> clientVisitBySales;

            /// <summary>
            /// Orders searched by sq; the one with the smallest rn for a client is used.
            /// </summary>
            public List<MySqlDAL.CommonModel.MapClientOrderModel> mapClients;

            /// <summary>
            /// Reference time; only its date part is used for the day count.
            /// </summary>
            public DateTime Now;

            /// <summary>
            /// Holds the responsible person and order type that sr and ss compare against.
            /// </summary>
            public MySqlDAL.ClassQueryModel.QueryMapModel query;

            /// <summary>
            /// 补上客户的最近订单与最近拜访：上次订货日、距今天数、最晚推单日（上次订货 + 下单周期），
            /// 超过下单周期未订货（或从未订货）为 "溢损"，否则 "可采"
            /// </summary>
            public void sq(MySqlDAL.CommonModel.MapSignDataModel model)
            {
                var order = mapClients.Where(x => x.ClientNo == model.ClientNo).OrderBy(x => x.rn).FirstOrDefault();
                // The default also covers clients with no order at all.
                model.OrderType = "溢损";
                if (order != null)
                {
                    model.LastOrderDate = order.AddDate.ToString("yyyy-MM-dd");
                    // Only calendar dates are compared, so the time of day is ignored. An order
                    // placed 7 days ago with a PurchasingCycle of 7 gives "可采", and at 8 days the
                    // status stays "溢损".
                    model.OrderDays = (Now.Date - order.AddDate.Date).Days;
                    model.LastPushOrderTimePre = order.AddDate.AddDays(model.PurchasingCycle).ToString("yyyy-MM-dd");
                    if (model.OrderDays <= model.PurchasingCycle)
                        model.OrderType = "可采";
                }
                // VisitTime is parsed with DataHelper.ToDateTime before sorting, and the latest
                // visit wins.
                var visit = clientVisitBySales.Where(x => x.ClientNo == model.ClientNo).OrderByDescending(x => DataHelper.ToDateTime(x.VisitTime)).FirstOrDefault();
                if (visit != null)
                {
                    model.VisitTime = visit.VisitTime;
                    model.VisitType = visit.VisitType;
                    model.VisitAccount = visit.VisitAccount;
                    model.VisitNote = visit.VisitNote;
                }
            }

            /// <summary>
            /// Filter predicate that keeps models whose ResponsiblePersonName exactly equals the
            /// query's.
            /// </summary>
            public bool sr(MySqlDAL.CommonModel.MapSignDataModel model) => model.ResponsiblePersonName == query.ResponsiblePersonName;

            /// <summary>
            /// Filter predicate that keeps models whose OrderType, as set by sq, equals the query's
            /// OrderType.
            /// </summary>
            public bool ss(MySqlDAL.CommonModel.MapSignDataModel model) => model.OrderType == query.OrderType;
        }
    }
}
