/*
 * Links one resource to one tag with an integer SignCount; both keys are required.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class ResourceTag
    {
        public Guid ResTagId { get; set; }
        public Guid ResId { get; set; }
        public int TagId { get; set; }
        public int SignCount { get; set; }

        public virtual Resource Res { get; set; }
        public virtual Tag Tag { get; set; }
    }
}
