using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Xamarin.Forms;

#nullable disable

namespace TALVITIA.Models
{
    /// <summary>
    /// 广告海报
    /// </summary>
    public partial class Product
    {
        public Product()
        {
            ProductImages = new HashSet<ProductImage>();
        }

        public Guid ProductId { get; set; }
        public Guid? CompanyId { get; set; }
        public string ProductName { get; set; }
        public string ProductDesc { get; set; }
        public string MainImageFileName { get; set; }
        public bool CanModify { get; set; }
        /// <summary>
        /// MainImage is the small picture shown in lists; the full picture is in the file store.
        /// </summary>
        public byte[] MainImage { get; set; }
        [JsonIgnore]
        public ImageSource MainImageSource { get; set; }

        public virtual ICollection<ProductImage> ProductImages { get; set; }
    }
}
