/*
 * Shows a popup page with a title and an animated progress bar, which callers update with
 * ProgressTo and dismiss with Close.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ProgressDialog(string title)
        {
            InitializeComponent();
            txtTitle.Text = title;
        }

        // 진행 상태 업데이트
        public async void ProgressTo(float progress)
        {
            // Animates linearly over 500 ms toward progress, a fraction from 0 to 1; the method is
            // async void, so callers cannot await it.
            await pgBar.ProgressTo(progress, 500, Easing.Linear);
        }

        public async void Close()
        {
            // Pops the topmost popup with animation, whichever popup that is.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
