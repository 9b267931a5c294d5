/*
 * Logs one call made by a user, keeping the numbers involved, display text, state codes paired
 * with their text, and the bills raised from it.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class CallLog
    {
        public CallLog()
        {
            Bills = new HashSet<Bill>();
        }

        public Guid CallLogId { get; set; }
        /// <summary>
        /// Nullable, so a call can be logged without a matched customer person; UserId is required.
        /// </summary>
        public Guid? CusPersonId { get; set; }
        public Guid UserId { get; set; }
        public DateTime CreateTime { get; set; }
        public string UserMobile { get; set; }
        public string RelationMobile { get; set; }
        public string CusPsnMobile { get; set; }
        public string PersonDisplay { get; set; }
        public string Rank { get; set; }
        /// <summary>
        /// Rank and OldRank sit side by side so a call row keeps both the current and the earlier
        /// value.
        /// </summary>
        public string OldRank { get; set; }
        public short CallState { get; set; }
        public string CallStateText { get; set; }
        public short? CusState { get; set; }
        public string CusStateText { get; set; }

        public virtual CustomerPerson CusPerson { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<Bill> Bills { get; set; }
    }
}
