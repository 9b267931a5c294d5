/*
 * Holds one shared company record: profile, location, contacts with display variants, collection
 * and complaint state, usage counters, and ten tag slots with has-tag flags, plus an optional Tag.
 * Companies, customers, resource people, resource tags and user entries all point at it through
 * the five collections, so one resource can back many customers.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 分享商机表
    /// </summary>
    public partial class Resource
    {
        public Resource()
        {
            // Collections start empty so a new resource has no null children.
            Companies = new HashSet<Company>();
            Customers = new HashSet<Customer>();
            ResourcePeople = new HashSet<ResourcePerson>();
            ResourceTags = new HashSet<ResourceTag>();
            UserRes = new HashSet<UserRe>();
        }

        public Guid ResId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAlias { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string ComAddress { get; set; }
        public string WebSite { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Contacts { get; set; }
        public string MailBox { get; set; }
        public string Mobile { get; set; }
        public string CompanyCode { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public bool IsCollect { get; set; }
        public string ContactsDisplay { get; set; }
        public string MobileDisplay { get; set; }
        public bool IsAuthorize { get; set; }
        public bool IsComplaint { get; set; }
        public string ComplaintReason { get; set; }
        /// <summary>
        /// Counters are plain ints that nothing in this class increments; UnCollectCount and
        /// ContactCount are nullable, so reading them needs a null check.
        /// </summary>
        public int ClickedCount { get; set; }
        public int AuthorizeCount { get; set; }
        public int CollectCount { get; set; }
        public int? UnCollectCount { get; set; }
        public int? ContactCount { get; set; }
        /// <summary>
        /// Nullable int paired with the Tag reference below; null means no tag.
        /// </summary>
        public int? TagId { get; set; }
        public bool IsHasSales { get; set; }
        public int ShowCount { get; set; }
        /// <summary>
        /// Role counts follow the same layout as on Customer; nothing here derives them from
        /// ResourcePeople.
        /// </summary>
        public int BossCount { get; set; }
        public int BuyerCount { get; set; }
        public int SalesCount { get; set; }
        public int OtherCount { get; set; }
        /// <summary>
        /// Ten text slots with matching IsHasTag flags, in the same ten-slot layout and names that
        /// Customer uses.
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
        /// <summary>
        /// Nullable, giving an unset state beside true and false.
        /// </summary>
        public bool? IsShowCall { get; set; }
        public Guid? ComplaintUserId { get; set; }
        public int ArriveCount { get; set; }

        public virtual Tag Tag { get; set; }
        public virtual ICollection<Company> Companies { get; set; }
        public virtual ICollection<Customer> Customers { get; set; }
        public virtual ICollection<ResourcePerson> ResourcePeople { get; set; }
        public virtual ICollection<ResourceTag> ResourceTags { get; set; }
        /// <summary>
        /// UserRe is used as given; this collection holds the entries that refer to this resource.
        /// </summary>
        public virtual ICollection<UserRe> UserRes { get; set; }
    }
}
