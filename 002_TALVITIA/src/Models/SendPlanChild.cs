/*
 * Per-customer part of a send plan, linked by PlanId and CusId. It holds the customer name, the
 * message text, the state code and text, the person and completion counts, and nullable counts for
 * each send stage, like SendPlan.
 */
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
        public int? WaitCount { get; set; }
        public int? SendCount { get; set; }
        public int? ArriveCount { get; set; }
        public int? FailCount { get; set; }
        public int? ClickedCount { get; set; }
        public int? AgreeCount { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
