/*
 * Holds one customer's profile, contacts, location, sales stage and summary counts, plus ten tag
 * slots each paired with a has-tag flag. It links optionally to an owning user, a resource, a Tag
 * used through CusTypeNavigation and a sales stage, and owns collections of contact records,
 * people, sales orders and send-plan children.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class Customer
    {
        public Customer()
        {
            // Each child collection starts empty so a new customer can be given records without
            // null checks.
            ContactRecords = new HashSet<ContactRecord>();
            CustomerPeople = new HashSet<CustomerPerson>();
            SalesOrders = new HashSet<SalesOrder>();
            SendPlanChildren = new HashSet<SendPlanChild>();
        }

        public Guid CusId { get; set; }
        public string CusName { get; set; }
        public string CusAlias { get; set; }
        /// <summary>
        /// Matched by CusTypeNavigation below, which points at a Tag, so the type comes from tag
        /// data; null means no type is set.
        /// </summary>
        public int? CusType { get; set; }
        public string CusAddress { get; set; }
        public string Contacts { get; set; }
        public string MailBox { get; set; }
        public string Mobile { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public short CusState { get; set; }
        /// <summary>
        /// String key matched by StageCodeNavigation, which points at a SalesStage.
        /// </summary>
        public string StageCode { get; set; }
        public Guid? UserId { get; set; }
        public string Sales { get; set; }
        public string Define1 { get; set; }
        public string Define2 { get; set; }
        public string Define3 { get; set; }
        public string Define4 { get; set; }
        public string Define5 { get; set; }
        public Guid? ResId { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        /// <summary>
        /// Display variants are kept beside Contacts and Mobile, so the raw and shown values can
        /// differ.
        /// </summary>
        public string ContactsDisplay { get; set; }
        public string MobileDisplay { get; set; }
        public string Rank { get; set; }
        public short CusSource { get; set; }
        public string SendState { get; set; }
        public string ContactState { get; set; }
        /// <summary>
        /// Counters stored on the row; nothing in this class keeps them in step with
        /// CustomerPeople.
        /// </summary>
        public int PersonCount { get; set; }
        public int BossCount { get; set; }
        public int BuyerCount { get; set; }
        public int SalesCount { get; set; }
        public int OtherCount { get; set; }
        /// <summary>
        /// Ten tag text slots, each with a matching IsHasTag flag below; adding an eleventh needs a
        /// new property in both groups.
        /// </summary>
        public string Tag1 { get; set; }
        public string Tag2 { get; set; }
        public string Tag3 { get; set; }
        public string Tag4 { get; set; }
        public string Tag5 { get; set; }
        public string Tag6 { get; set; }
        public string Tag7 { get; set; }
        public string Tag8 { get; set; }
        public string Tag9 { get; set; }
        public string Tag10 { get; set; }
        public bool IsHasBoss { get; set; }
        public bool IsHasBuyer { get; set; }
        public bool IsHasOther { get; set; }
        public bool IsHasTag1 { get; set; }
        public bool IsHasTag2 { get; set; }
        public bool IsHasTag3 { get; set; }
        public bool IsHasTag4 { get; set; }
        public bool IsHasTag5 { get; set; }
        public bool IsHasTag6 { get; set; }
        public bool IsHasTag7 { get; set; }
        public bool IsHasTag8 { get; set; }
        public bool IsHasTag9 { get; set; }
        public bool IsHasTag10 { get; set; }
        public bool IsHasSales { get; set; }
        /// <summary>
        /// Nullable, so unlike the other flags it has a third, unset state.
        /// </summary>
        public bool? IsShowCall { get; set; }

        public virtual Tag CusTypeNavigation { get; set; }
        public virtual Resource Res { get; set; }
        public virtual SalesStage StageCodeNavigation { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<ContactRecord> ContactRecords { get; set; }
        public virtual ICollection<CustomerPerson> CustomerPeople { get; set; }
        public virtual ICollection<SalesOrder> SalesOrders { get; set; }
        public virtual ICollection<SendPlanChild> SendPlanChildren { get; set; }
    }
}
