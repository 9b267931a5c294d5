/*
 * Service order as listed to the user: a string id, the amount, the order date, the payment state
 * text, a remark and a deletable flag.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class ServiceOrder
    {
        public string ServiceOrderId { get; set; }
        public decimal Amount { get; set; }
        public DateTime OrderDate { get; set; }
        public string PayState { get; set; }
        public string Remark { get; set; }
        public bool CanDelete { get; set; }
        public string Define1 { get; set; }
    }
}
