/*
 * Joins one company to one user; both IDs are nullable, so either side may be absent.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class CompanyUser
    {
        public Guid CompanyUserId { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? UserId { get; set; }
        public byte[] Tstamp { get; set; }

        public virtual Company Company { get; set; }
        public virtual User User { get; set; }
    }
}
