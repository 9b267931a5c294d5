/*
 * Top-up package with a name, a current and an original price, and promotion text.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 云豆充值套餐
    /// </summary>
    public partial class ServiceProduct
    {
        public Guid ServiceProductId { get; set; }
        public string ProductName { get; set; }
        public decimal CurrentPrice { get; set; }
        public decimal OriginalPrice { get; set; }
        public string Promotion { get; set; }
    }
}
