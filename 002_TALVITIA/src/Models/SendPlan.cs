/*
 * One message campaign, owned by an optional company and user and optionally about a product. It
 * holds its text, creation and send dates, state code and text, customer state and audit opinion,
 * plus counts of planned and completed sends. The IsBoss, IsSales and IsOther flags are kept
 * alongside, and the spare Define fields are filled for display on the client.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class SendPlan
    {
        public SendPlan()
        {
            // The child collection starts empty, so a newly built plan never has a null
            // SendPlanChildren.
            SendPlanChildren = new HashSet<SendPlanChild>();
        }

        public Guid PlanId { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? ProductId { get; set; }
        public string MessageText { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? SendDate { get; set; }
        public short SendState { get; set; }
        public string SendStateText { get; set; }
        public short CusState { get; set; }
        public int PlanCount { get; set; }
        public int CompleteCount { get; set; }
        /// <summary>
        /// PlanCount and CompleteCount always have a value, but these per-stage counts are
        /// nullable, so code that adds them up must handle null.
        /// </summary>
        public int? WaitCount { get; set; }
        public int? SendCount { get; set; }
        public int? ArriveCount { get; set; }
        public int? FailCount { get; set; }
        public int? ClickedCount { get; set; }
        public int? AgreeCount { get; set; }
        public string AuditOpinion { get; set; }
        public bool IsBoss { get; set; }
        public bool IsSales { get; set; }
        public bool IsOther { get; set; }
        /// <summary>
        /// Define2, Define3 and Define5 are filled on the client: state text, icon file and colour.
        /// </summary>
        public string Define1 { get; set; }
        public string Define2 { get; set; }
        public string Define3 { get; set; }
        public string Define4 { get; set; }
        public string Define5 { get; set; }
        /// <summary>
        /// IsDefine1 to IsDefine4 say which buttons the plan's state allows; set on the client.
        /// </summary>
        public bool IsDefine1 { get; set; }
        public bool IsDefine2 { get; set; }
        public bool IsDefine3 { get; set; }
        public bool IsDefine4 { get; set; }

        public virtual ICollection<SendPlanChild> SendPlanChildren { get; set; }
    }
}
