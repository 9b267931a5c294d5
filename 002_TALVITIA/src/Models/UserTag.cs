/*
 * Link row joining a user to a tag by their ids.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class UserTag
    {
        public Guid UserTagId { get; set; }
        public Guid UserId { get; set; }
        public int TagId { get; set; }
    }
}
