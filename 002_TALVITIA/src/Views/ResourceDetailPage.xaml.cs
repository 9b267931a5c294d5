using TALVITIA.Core;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourceDetailPage : ContentPage
    {
        private ResourceDetailViewModel _view;
        public ResourceDetailPage()
        {
            InitializeComponent();
            this.BindingContext = _view = new ResourceDetailViewModel(this);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Only iOS gets the custom back button; its command goes up one route level with
                // "..".
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior
                {
                    Command = new Command(async () =>
                    {
                        await Shell.Current.GoToAsync("..");
                    }),
                    IconOverride = "back.png"
                });
            }
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            try
            {
                TALVITIAClient<string> client = new TALVITIAClient<string>("Resource");
                // The current flag picks the direction. Unfollowing asks for confirmation first;
                // following does not.
                if (_view.resource.IsCollect)
                {
                    if (await DisplayAlert("", "是否取消关注？取消后该客户相关信息将被删除且不可恢复", "确定", "取消"))
                    {
                        List<Guid> lstId = new List<Guid>();
                        lstId.Add(_view.resource.ResId);
                        btn.IsEnabled = false;
                        var r = await client.UnCollect(lstId);
                        btn.IsEnabled = true;
                        if (r)
                        {
                            // The flag changes only after the server reports success, so the next
                            // tap takes the matching branch.
                            _view.resource.IsCollect = false;
                            btn.Text = "+关注";
                            btn.TextColor = Color.FromHex("#DD492B");
                            btn.BorderColor = Color.FromHex("#DD492B");
                            btn.BackgroundColor = Color.White;
                        }
                        else
                        {
                            await DisplayAlert("", "取消关注出错，请刷新重试", "知道了");
                        }
                    }
                }
                else
                {
                    List<Guid> lstId = new List<Guid>();
                    lstId.Add(_view.resource.ResId);
                    // The button is disabled during the request so a second tap cannot send a
                    // duplicate follow.
                    btn.IsEnabled = false;
                    var result = await client.NewCollect(lstId);
                    btn.IsEnabled = true;
                    // Success means a non-null result with one entry per requested id, here
                    // exactly one. Any other result leaves the flag and the button unchanged, with
                    // no message shown.
                    if (result != null && result.Count() == lstId.Count)
                    {
                        _view.resource.IsCollect = true;
                        btn.Text = "已关注";
                        btn.TextColor = Color.Gray;
                        btn.BorderColor = Color.Gray;
                        btn.BackgroundColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                // Re-enable here as well, because an exception between disabling and re-enabling
                // would otherwise leave the button dead.
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
    }
}
