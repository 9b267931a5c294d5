/*
 * One SMS send record for each contact of a plan child, linked by PlanChildId. It holds display
 * fields, the contact's mobile number and rank, a state code, and stage times. The creation time
 * is always set, while the send, arrival, click and agree times are nullable.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 短信发送记录，一个联系人一条
    /// </summary>
    public partial class SendLog
    {
        public Guid SendLogId { get; set; }
        public Guid PlanChildId { get; set; }
        public Guid? CusPersonId { get; set; }
        public string PersonDisplay { get; set; }
        public string Mobile { get; set; }
        public string Rank { get; set; }
        public string CusStateText { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? SendTime { get; set; }
        public DateTime? ArriveTime { get; set; }
        public DateTime? ClickedTime { get; set; }
        public DateTime? AgreeTime { get; set; }
        public short SendState { get; set; }
        /// <summary>
        /// Define1 holds the state icon's file name, set on the client.
        /// </summary>
        public string Define1 { get; set; }
    }
}
