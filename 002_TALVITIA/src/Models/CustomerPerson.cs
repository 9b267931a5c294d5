/*
 * Holds one contact person at a customer, with contact details, display text, custom fields,
 * complaint and audit details, and links to the parent customer, a resource person, and logs of
 * calls, contacts and sends.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class CustomerPerson
    {
        public CustomerPerson()
        {
            // Starts the call, contact and send logs empty, so a new person has no null
            // collections.
            CallLogs = new HashSet<CallLog>();
            ContactRecords = new HashSet<ContactRecord>();
            SendLogs = new HashSet<SendLog>();
        }

        public Guid CusPersonId { get; set; }
        public Guid? CusId { get; set; }
        public string PersonName { get; set; }
        public string Rank { get; set; }
        public string MailBox { get; set; }
        public string WeChat { get; set; }
        public string Mobile { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string PersonDisplay { get; set; }
        public string MobileDisplay { get; set; }
        /// <summary>
        /// Copy of a customer name kept on the row alongside the Cus link.
        /// </summary>
        public string CusName { get; set; }
        public bool IsAuthorize { get; set; }
        public bool IsManualEntry { get; set; }
        public string Define1 { get; set; }
        public string Define2 { get; set; }
        public string Define3 { get; set; }
        /// <summary>
        /// Each custom field Define1 to Define3 has a matching IsDefine flag.
        /// </summary>
        public bool IsDefine1 { get; set; }
        public bool IsDefine2 { get; set; }
        public bool IsDefine3 { get; set; }
        public string SendState { get; set; }
        public string ContactState { get; set; }
        public string OldRank { get; set; }
        public bool? IsShowCall { get; set; }
        /// <summary>
        /// Optional link to a ResourcePerson, reached through ResPerson below.
        /// </summary>
        public Guid? ResPersonId { get; set; }
        /// <summary>
        /// Complaint flag, reason and complaining user go together; only the flag is non-nullable.
        /// </summary>
        public bool IsComplaint { get; set; }
        public string ComplaintReason { get; set; }
        public Guid? ComplaintUserId { get; set; }
        public int? Yundou { get; set; }
        /// <summary>
        /// Audit fields are all nullable, so a person may carry no audit values at all.
        /// </summary>
        public bool? IsAudited { get; set; }
        public DateTime? AuditDate { get; set; }
        public string AuditDesc { get; set; }

        public virtual Customer Cus { get; set; }
        public virtual ResourcePerson ResPerson { get; set; }
        public virtual ICollection<CallLog> CallLogs { get; set; }
        public virtual ICollection<ContactRecord> ContactRecords { get; set; }
        public virtual ICollection<SendLog> SendLogs { get; set; }
    }
}
