/*
 * Code-behind for a product creation page that binds a new CreateProductViewModel and swaps the
 * iOS back button for one that navigates up a level. When the upload button is clicked, it takes
 * an image, compresses it, shows it as a preview and stores the bytes on the view model.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Plugin.ImageEdit;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateProductPage : ContentPage
    {
        private CreateProductViewModel _viewModel;

        public CreateProductPage()
        {
            InitializeComponent();

            // The field is kept so the click handler can later push the image bytes and button
            // visibility into the same bound view model.
            BindingContext = _viewModel = new CreateProductViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        // ".." navigates one level up the Shell route.
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
        }

        private async void btnUpImage_Clicked(object sender, EventArgs e)
        {
            MediaFile file = await CameraHelper.TakeImageAction();

            // Returning before the try block keeps the finally from disposing a null file.
            if (file == null)
            {
                return;
            }

            try
            {
                using (Stream stream = file.GetStream())
                {
                    byte[] imageFile = await ImageHelper.CompressImage(stream);

                     // The preview is built from the compressed bytes, not the camera stream, so
                     // it does not depend on the stream being disposed below.
                     imgProduct.Source = ImageSource.FromStream(() => { return ImageHelper.BytesToStream(imageFile); });

                    _viewModel.ImageFile = imageFile;
                    _viewModel.UpButtonIsVisible = false;

                    stream.Close();
                    stream.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
            finally
            {
                // The media file is disposed whether compression succeeded or threw.
                file.Dispose();
            }
        }
    }
}
