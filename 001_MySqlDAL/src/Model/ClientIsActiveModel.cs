/*
 * Activity row for one client: area, responsible person, visit time, state and rank, plus two int
 * day counts, lastDay and VisitDay.
 */
namespace MySqlDAL.Model
{
    public class ClientIsActiveModel
    {
        public string ClientNo { get; set; }
        public string ClientName { get; set; }
        public string ClientArea { get; set; }
        public string ResponsiblePersonName { get; set; }
        public int lastDay { get; set; }
        public string VisitTime { get; set; }
        public string Cstate { get; set; }
        public int VisitDay { get; set; }
        public string ClientRank { get; set; }
    }
}
