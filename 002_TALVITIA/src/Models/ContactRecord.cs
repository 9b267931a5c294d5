/*
 * Records one contact with a customer: when, how, with whom and what was said, optionally tied to
 * a customer, a customer person and a user.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 沟通记录表
    /// </summary>
    public partial class ContactRecord
    {
        public Guid RecordId { get; set; }
        public Guid? CusId { get; set; }
        public Guid? UserId { get; set; }
        public DateTime ContactDate { get; set; }
        /// <summary>
        /// A short type code stored next to ContactTypeName, so the row carries both the code and
        /// its text.
        /// </summary>
        public short ContactType { get; set; }
        public string Contacts { get; set; }

        /// <summary>
        /// 沟通说明
        /// </summary>
        public string TalkNotes { get; set; }
        public string ContactTypeName { get; set; }
        public string Define1 { get; set; }
        public string Define2 { get; set; }
        public string Define3 { get; set; }
        public bool IsAuthorize { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Separate from Mobile, so the raw number and the shown text can differ.
        /// </summary>
        public string MobileDisplay { get; set; }
        public Guid? CusPersonId { get; set; }

        public virtual Customer Cus { get; set; }
        public virtual CustomerPerson CusPerson { get; set; }
        public virtual User User { get; set; }
    }
}
