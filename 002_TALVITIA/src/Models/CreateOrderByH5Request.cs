/*
 * Carries three string IDs in a request to create an order.
 */
namespace TALVITIA.Models
{
    public partial class CreateOrderByH5Request
    {
        public string MerchantId { get; set; }
        public string AppId { get; set; }
        public string ProductId { get; set; }
    }
}
