/*
 * Holds one user's balance record as three decimal amounts, linked to its owner through UserId and
 * to any number of bills.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace TALVITIA.Models
{
    public partial class Account
    {
        public Account()
        {
            // Starts the bill set empty, so a new account never has a null collection.
            Bills = new HashSet<Bill>();
        }

        public Guid AccountId { get; set; }
        public Guid UserId { get; set; }
        public decimal MasterAccount { get; set; }
        public decimal SubAccount { get; set; }
        public decimal TotalAccount { get; set; }

        public virtual User User { get; set; }
        public virtual ICollection<Bill> Bills { get; set; }
    }
}
