using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class SendPlanChild
    {
        public Guid PlanChildId { get; set; }
        public Guid PlanId { get; set; }
        public Guid CusId { get; set; }
        public string CusName { get; set; }
        public string MessageText { get; set; }
        public short SendState { get; set; }
        public string SendStateText { get; set; }
        public int CompleteCount { get; set; }
        public int PersonCount { get; set; }
        public DateTime CreateDate { get; set; }
        public string Statuses { get; set; }
        public bool IsShowClearBtn { get; set; }
    }
}
