/*
 * Holds a company's profile, location and state, with optional links to a user, a tag and a
 * resource, and collections of its members, logs, products, send plans and service orders.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class Company
    {
        public Company()
        {
            // All five child collections start empty so callers can add to a new company without
            // null checks.
            CompanyUsers = new HashSet<CompanyUser>();
            Logs = new HashSet<Log>();
            Products = new HashSet<Product>();
            SendPlans = new HashSet<SendPlan>();
            ServiceOrders = new HashSet<ServiceOrder>();
        }

        public Guid CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAlias { get; set; }
        public short CompanyState { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? ActivationDate { get; set; }
        public short CompanySource { get; set; }
        public string Website { get; set; }
        public string CompanyTel { get; set; }
        public string CompanyAddress { get; set; }
        public string LegalPerson { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// Nullable links: a company may have no user, tag or resource attached, and the matching
        /// reference below is then null.
        /// </summary>
        public Guid? UserId { get; set; }
        public bool IsShare { get; set; }
        /// <summary>
        /// Held as an opaque byte array; nothing in this class reads or sets it.
        /// </summary>
        public byte[] Tstamp { get; set; }
        public int? TagId { get; set; }
        public Guid? ResId { get; set; }
        /// <summary>
        /// Location is four free-text fields with no reference property to another type.
        /// </summary>
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }

        public virtual Resource Res { get; set; }
        public virtual Tag Tag { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<CompanyUser> CompanyUsers { get; set; }
        public virtual ICollection<Log> Logs { get; set; }
        public virtual ICollection<Product> Products { get; set; }
        public virtual ICollection<SendPlan> SendPlans { get; set; }
        public virtual ICollection<ServiceOrder> ServiceOrders { get; set; }
    }
}
