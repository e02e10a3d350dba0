namespace MySqlDAL.CommonModel
{
   /// <summary>
   /// 退补订单信息更新数据结构
   /// </summary>
    public class PutOrderStateUpdateJson:PutOrderBaseJson
    {
      /// <summary>
      /// 退补订单状态---类型：配送确认、库管确认、采购确认
      /// </summary>
      public string TicketState { get; set; }
      /// <summary>
      /// 退补订单编号T_ClientNoteInfo
      /// </summary>
      public string SysTicketCode { get; set; }
      /// <summary>
      /// 入库或者出库
      /// </summary>
      public string InOrOut { get; set; }
         
    }
}
