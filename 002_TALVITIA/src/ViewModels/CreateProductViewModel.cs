/*
 * Creates a new product or edits an existing one, with a main image. Setting ProductID from the
 * route triggers BindProduct, which loads the product and its stored image. Without it, _product
 * stays null and saving creates a new record. Save is enabled only once ImageFile is set; OnSave
 * compresses and uploads the image, then either changes or creates the product and returns to the
 * previous page.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(ProductID), nameof(ProductID))]
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    [QueryProperty(nameof(ProductName), nameof(ProductName))]
    public class CreateProductViewModel : BaseViewModel
    {
        private CreateProductPage _page;
        public Command SaveCommand { get; }
        public Command CancelCommand { get; }
        private bool upButtonIsVisible;
        public bool UpButtonIsVisible
        {
            get { return upButtonIsVisible; }
            set { SetProperty(ref upButtonIsVisible, value); }
        }

        public Product _product { get; set; }
        private string productID;
        public CreateProductViewModel(CreateProductPage page)
        {
            _page = page;
            SaveCommand = new Command(OnSave, ValidateSave);
            CancelCommand = new Command(OnCancel);
            // Any property change re-queries ValidateSave, so setting ImageFile enables Save.
            PropertyChanged +=
                (_, __) => SaveCommand.ChangeCanExecute();
            UpButtonIsVisible = true;
        }

        public string ProductID
        {
            get { return productID; }
            // Assigning the id from navigation immediately starts loading that product.
            set { SetProperty(ref productID, value); BindProduct(); }
        }

        private async void BindProduct()
        {
            try
            {
                // A malformed ID (Guid.Parse) or a failed load goes to the shared handler.
                _product = await new TALVITIAClient<Product>("Product").GetAsync(Guid.Parse(ProductID));
                ProductName = _product.ProductName;
                if (_product.MainImageFileName != null)
                {
                    try
                    {
                        var client = new TALVITIAClient<object>("MinIO");
                        var bytes = await client.DownloadFile(_product.MainImageFileName);
                        (_page.FindByName("imgProduct") as Image).Source = bytes.BytesToImage();
                        // With a stored image on screen the upload button is hidden. A failed
                        // download leaves it visible so a new image can be chosen.
                        UpButtonIsVisible = false;
                    }
                    catch { UpButtonIsVisible = true; }
                }
                else
                {
                    UpButtonIsVisible = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private string productName;
        public string ProductName
        {
            get { return productName; }
            set { SetProperty(ref productName, value); }
        }


        private byte[] imageFile;
        public byte[] ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                SetProperty(ref imageFile, value);
            }
        }

        private bool ValidateSave()
        {
            return imageFile != null;
        }

        private async void OnSave()
        {
            try
            {
                // The page stays disabled while saving; the success, failure and exception paths
                // each enable it again.
                _page.IsEnabled = false;

                var upload = new TALVITIAClient<object>("MinIO");

                // An edit keeps the existing id, so the upload and the update reuse that key; a
                // new product gets a fresh Guid.
                var key = _product != null ? _product.ProductId : Guid.NewGuid();
                var obj = _product != null ? _product : new Product();
                obj.ProductId = key;
                obj.CompanyId = Constants.CurrentLoginInfo.CompanyID;
                obj.ProductName = productName;
                obj.CanModify = true;
                if (ImageFile != null)
                {
                    // MainImage stores a compressed copy, while the full bytes are uploaded under
                    // the same key.
                    obj.MainImage = await ImageFile.CompressSmallImage();
                    var retPath = await upload.UploadFilesAsync(new System.Collections.Generic.Dictionary<Guid, byte[]>() { { key, ImageFile } });
                    // The stored name is the returned path plus key plus .jpg, e.g. path p/ and
                    // key k give p/k.jpg.
                    obj.MainImageFileName = retPath + key.ToString() + ".jpg";
                }
                else
                {
                    obj.MainImageFileName = _product.MainImageFileName;
                }

                var client = new TALVITIAClient<Product>("Product");
                bool r = false;
                // An existing _product is changed by its key; otherwise a new record is created.
                if (_product != null)
                {
                    r = await client.ChangeAsync(key.ToString(), obj);
                }
                else
                {
                    r = await client.CreateAsync(obj);
                }
                if (r)
                {
                    _page.IsEnabled = true;
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    _page.IsEnabled = true;
                    await Shell.Current.DisplayAlert("", "保存出错！", "知道了");
                }
            }
            catch (Exception ex)
            {
                _page.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private async void OnCancel()
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}
