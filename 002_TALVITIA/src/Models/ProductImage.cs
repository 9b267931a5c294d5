/*
 * Stores one image file name and description for a product, with an integer ImageIndex ordering it
 * among that product's images.
 */
using System;

#nullable disable

namespace TALVITIA.Models
{
    public partial class ProductImage
    {
        public Guid ProductId { get; set; }
        public Guid ProductImageId { get; set; }
        public string ProductImageDesc { get; set; }
        public string ImageFileName { get; set; }
        public int ImageIndex { get; set; }

        public virtual Product Product { get; set; }
    }
}
