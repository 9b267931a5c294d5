/*
 * Builds the page for creating feedback with an optional photo. The constructor binds a view model
 * that also receives the page itself, and on iOS it replaces the back button with one that
 * navigates up. The image button takes a picture, compresses it, shows it in the preview and
 * passes the compressed bytes to the view model's ImageFile.
 */
using TALVITIA.Core;
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateFeedbackPage : ContentPage
    {
        CreateFeedbackViewModel _viewModel;
        public CreateFeedbackPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new CreateFeedbackViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () => await Shell.Current.GoToAsync("..")),
                    IconOverride = "back.png"
                });
            }
        }

        async void btnUpImage_Clicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            // Disabling the button blocks a second capture while one runs, and each path after the
            // capture call turns it back on.
            btn.IsEnabled = false;

            var file = await CameraHelper.TakeImageAction();

            if (file == null)
            {
                btn.IsEnabled = true;
                return;
            }

            try
            {
                using (var stream = file.GetStream())
                {
                    byte[] imageFile = await ImageHelper.CompressImage(stream);

                    // The factory rebuilds a stream from the byte array, so the preview does not
                    // depend on the camera stream that is disposed below.
                    imgFeedback.Source = ImageSource.FromStream(() => ImageHelper.BytesToStream(imageFile));

                    _viewModel.ImageFile = imageFile;
                    stream.Close();
                    stream.Dispose();
                }

                btn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ex.HandlingExceptions();
            }
            finally
            {
                // This runs whether compression succeeds or throws, while a null file has already
                // returned.
                file.Dispose();
            }
        }
    }
}
