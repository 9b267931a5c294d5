/*
 * Loads one product by its ProductId route value and copies its name, description and modify flag
 * into bindable properties. If a main image file is named, its bytes are downloaded and shown in
 * the page's imgProduct image. A failed image download is ignored and leaves the image as it was.
 * A malformed id or a failed product load goes to the shared exception handler.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(ProductId), nameof(ProductId))]
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class ProductDetailViewModel : BaseViewModel
    {
        private string productId;
        private string productName;
        private string productDesc;
        private bool canModify;
        private ProductDetailPage _page;

        public Command LoadMoreDataCommand { get; }

        public Product _Product { get; set; }
        public string ProductId
        {
            get { return productId; }
            set { SetProperty(ref productId, value); }
        }
        public string ProductName
        {
            get { return productName; }
            set { SetProperty(ref productName, value); }
        }
        public string ProductDesc
        {
            get { return productDesc; }
            set { SetProperty(ref productDesc, value); }
        }
        public bool CanModify
        {
            get { return canModify; }
            set { SetProperty(ref canModify, value); }
        }
        /// <summary>
        /// LoadProduct reads ProductId, so the route value must be set before it runs.
        /// </summary>
        public async void LoadProduct()
        {
            try
            {
                var data = await new TALVITIAClient<Product>("Product").GetAsync(Guid.Parse(ProductId));
                // A null result leaves every property at its previous value.
                if (data != null)
                {
                    _Product = data;
                    ProductName = _Product.ProductName;
                    ProductDesc = _Product.ProductDesc;
                    CanModify = _Product.CanModify;
                    if (_Product.MainImageFileName != null)
                    {
                        try
                        {
                            var client = new TALVITIAClient<object>("MinIO");
                            var bytes = await client.DownloadFile(_Product.MainImageFileName);
                            (_page.FindByName("imgProduct") as Image).Source = bytes.BytesToImage();
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        /// <summary>
        /// The page is kept so LoadProduct can find imgProduct by name.
        /// </summary>
        public ProductDetailViewModel(ProductDetailPage page)
        {
            _page = page;
        }
    }
}
