/*
 * A province and city attached to a user by UserId.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class UserCity
    {
        public Guid UserCityId { get; set; }
        public Guid UserId { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
    }
}
