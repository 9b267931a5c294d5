/*
 * Holds one contact person on a shared resource, with contact details, display text, complaint and
 * audit data, and the customer people created from it.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class ResourcePerson
    {
        public ResourcePerson()
        {
            // Starts empty so a new resource person has no null set.
            CustomerPeople = new HashSet<CustomerPerson>();
        }

        public Guid ResPersonId { get; set; }
        /// <summary>
        /// Nullable, so a person may exist without a parent resource.
        /// </summary>
        public Guid? ResId { get; set; }
        public string PersonName { get; set; }
        public string Rank { get; set; }
        public string MailBox { get; set; }
        public string WeChat { get; set; }
        public string Mobile { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string PersonDisplay { get; set; }
        public string MobileDisplay { get; set; }
        public bool IsAuthorize { get; set; }
        public string OldRank { get; set; }
        public bool? IsShowCall { get; set; }
        public bool IsComplaint { get; set; }
        public string ComplaintReason { get; set; }
        public Guid? ComplaintUserId { get; set; }
        public int? Yundou { get; set; }
        /// <summary>
        /// Audit fields are all nullable, so none of them needs a value.
        /// </summary>
        public bool? IsAudited { get; set; }
        public DateTime? AuditDate { get; set; }
        public string AuditDesc { get; set; }

        public virtual Resource Res { get; set; }
        public virtual ICollection<CustomerPerson> CustomerPeople { get; set; }
    }
}
