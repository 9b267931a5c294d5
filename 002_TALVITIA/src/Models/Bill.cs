/*
 * Describes one line in a user's bill listing; most links and figures are nullable, so a row may
 * carry an amount, an SMS count, or neither.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 账单明细表
    /// </summary>
    public partial class Bill
    {
        public Guid BillId { get; set; }
        /// <summary>
        /// Nullable, so a bill can exist without being tied to an account, while UserId below is
        /// always required.
        /// </summary>
        public Guid? AccountId { get; set; }
        public DateTime BillDate { get; set; }
        public short BillType { get; set; }
        public string BillTypeIcon { get; set; }
        public string BillTypeTextColor { get; set; }
        public string PayDesc { get; set; }
        public string ServiceOrderId { get; set; }
        /// <summary>
        /// Both nullable, so an absent value stays distinct from a zero amount or zero count.
        /// </summary>
        public decimal? Amount { get; set; }
        public int? SmsCount { get; set; }
        public Guid? SendLogId { get; set; }
        public Guid UserId { get; set; }
        public Guid? CallLogId { get; set; }

        public virtual Account Account { get; set; }
        public virtual CallLog CallLog { get; set; }
        public virtual SendLog SendLog { get; set; }
        public virtual ServiceOrder ServiceOrder { get; set; }
        public virtual User User { get; set; }
    }
}
