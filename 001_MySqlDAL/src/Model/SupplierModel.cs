/*
 * Holds one supplier record for a customer: identity, area, rank, phone, address, enabled flag,
 * responsible person, note, and add and modify audit fields. Every member is a string, including
 * the times and IsEnable.
 */
namespace MySqlDAL.Model
{
    public class SupplierModel
    {
        public string ID { get; set; }
        public string CustomerCode { get; set; }
        public string SupplierNo { get; set; }
        public string SupplierName { get; set; }
        public string SupplierArea { get; set; }
        public string SupplierRank { get; set; }
        public string LegalTel { get; set; }
        public string Address { get; set; }
        public string IsEnable { get; set; }
        public string ResponsiblePersonNo { get; set; }
        public string ResponsiblePersonName { get; set; }
        public string Note { get; set; }
        public string AddTime { get; set; }
        public string AddPerson { get; set; }
        public string ModifyTime { get; set; }
        public string ModifyPerson { get; set; }
    }
}
