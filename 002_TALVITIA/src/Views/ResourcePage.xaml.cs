using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class ResourcePage : ContentPage
    {
        /// <summary>
        /// Page for browsing prospective customers: search with recent-query shortcuts, filtering,
        /// and following one or all shown companies.
        /// </summary>
        ResourceViewModel _viewModel;
        /// <summary>
        /// Maps a followed resource's ResId to the first id returned by NewCollect; only single
        /// follows made on this page are tracked, and the values become Constants.CusIDList once
        /// five are collected.
        /// </summary>
        private Dictionary<Guid, Guid> cusidDic = new Dictionary<Guid, Guid>();
        public ResourcePage()
        {
            InitializeComponent();
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                androidView.IsVisible = true;
            }
            else
            {
                iosView.IsVisible = true;
            }
            BindingContext = _viewModel = new ResourceViewModel(this);
            LoadQueryKey();
        }
        public async void LoadQueryKey()
        {
            var client = new TALVITIAClient<UserQueryKey>("UserQueryKey");
            var listQueryKey = await client.GetListAsync();
            // Rebuilds the shortcut row only when the list came back; the "历史:" label is always
            // the first child, followed by one button per saved key.
            if (listQueryKey != null)
            {
                btnQueryKey.Children.Clear();
                var label = new Xamarin.Forms.Label { Text = "历史:" };
                label.VerticalOptions = Xamarin.Forms.LayoutOptions.Center;
                label.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                label.FontSize = 10;
                label.TextColor = Xamarin.Forms.Color.FromHex("#595857");
                btnQueryKey.Children.Add(label);
                foreach (var item in listQueryKey)
                {
                    var btn = new Button
                    {
                        Text = item.QueryKey,
                        Padding = new Xamarin.Forms.Thickness(0)
                    };
                    btn.HorizontalOptions = Xamarin.Forms.LayoutOptions.Start;
                    btn.BackgroundColor = Xamarin.Forms.Color.FromHex("#eeeeee");
                    btn.TextColor = Xamarin.Forms.Color.FromHex("#595857");
                    btn.HeightRequest = 25;
                    // Width grows with the key length: a 4-character key gets 4 * 13 + 20 = 72.
                    btn.WidthRequest = item.QueryKey.Length * 13 + 20;
                    btn.CornerRadius = 6;
                    btn.FontSize = 10;
                    // The key record travels with the button; the click handler reads only the
                    // button text.
                    btn.BindingContext = item;
                    btn.Clicked += Btn_Clicked;
                    btnQueryKey.Children.Add(btn);
                }
            }
        }
        private void Btn_Clicked(object sender, EventArgs e)
        {
            var atn = sender as Button;
            // The shortcut's text becomes the search key, then the list reloads with it.
            _viewModel.Key = atn.Text;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                androidSearchBar.Focus();
            }
            else
            {
                iosSearchBar.Focus();
            }
            _viewModel.OnAppearing();
        }
        private async void btnCollectAll_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                var isTrue = await DisplayAlert("", $"是否将当前展示的{_viewModel.Items.Count}家企业全部加关注？", "确定", "取消");
                if (isTrue)
                {
                    var list = new List<Guid>();
                    foreach (var item in _viewModel.Items)
                    {
                        if (!item.IsCollect)
                            list.Add(item.ResId);
                    }
                    // Nothing to follow when every shown company is already followed, so no
                    // request is sent and the button stays enabled.
                    if (list.Count == 0)
                        return;
                    // Disabled during the request so repeated taps cannot send duplicate follow
                    // calls; re-enabled in the catch as well.
                    btn.IsEnabled = false;
                    var client = new TALVITIAClient<string>("Resource");
                    var result = await client.NewCollect(list);
                    btn.IsEnabled = true;
                    btn.BackgroundColor = Color.FromHex("#fff4e1");
                    if (result != null)
                    {
                        // Reload the list so each row's follow state reflects the server.
                        refView_Refreshing(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            try
            {
                var client = new TALVITIAClient<string>("Resource");
                var resource = btn.BindingContext as Resource;
                // The row's Resource decides the direction: followed rows unfollow after
                // confirmation, others follow straight away.
                if (resource.IsCollect)
                {
                    var isTrue = await DisplayAlert("是否取消关注？", "取消后该客户相关信息将被删除且不可恢复。", "确定", "取消");
                    if (isTrue)
                    {
                        //调用取消关注接口
                        var list = new List<System.Guid>();
                        list.Add(resource.ResId);
                        btn.IsEnabled = false;
                        var result = await client.UnCollect(list);
                        btn.IsEnabled = true;
                        if (result)
                        {
                            // Update the model and restyle in place instead of reloading the list;
                            // the styles must match Button_BindingContextChanged.
                            resource.IsCollect = false;
                            btn.Text = "+关注";
                            btn.TextColor = Color.FromHex("#DD492B");
                            btn.BorderColor = Color.FromHex("#DD492B");
                            btn.BackgroundColor = Color.White;
                            if (cusidDic.ContainsKey(resource.ResId))
                            {
                                cusidDic.Remove(resource.ResId);
                            }
                        }
                        else
                        {
                            await DisplayAlert("", "取消关注出错，请刷新重试", "知道了");
                        }
                    }
                }
                else
                {
                    //调用关注接口
                    var list = new List<System.Guid>();
                    list.Add(resource.ResId);
                    btn.IsEnabled = false;
                    var result = await client.NewCollect(list);
                    btn.IsEnabled = true;
                    if (result != null)
                    {
                        resource.IsCollect = true;
                        btn.Text = "已关注";
                        btn.TextColor = Color.Gray;
                        btn.BorderColor = Color.Gray;
                        btn.BackgroundColor = Color.White;
                        if (!cusidDic.ContainsKey(resource.ResId))
                        {
                            // The same ResId may be followed again after an unfollow, so an
                            // existing entry is overwritten rather than added twice.
                            cusidDic.Add(resource.ResId, result.First());
                        }
                        else
                        {
                            cusidDic[resource.ResId] = result.First();
                        }
                        // Fires only when the count reaches exactly 5; if the user cancels, the
                        // entries stay, so the sixth follow passes 5 and the prompt does not
                        // appear again until unfollows bring it back to 5.
                        if (cusidDic.Count == 5)
                        {
                            var isSend = await DisplayAlert("", $"已经关注了{cusidDic.Count}个潜在客户，是否给他们发广告？", "立即发送", "取消");
                            if (isSend)
                            {
                                // Hand the collected ids to the send-plan page through Constants
                                // before navigating, then clear so counting starts again from
                                // zero.
                                Constants.CusIDList = cusidDic.Values.ToList();
                                await Shell.Current.GoToAsync("CreateSendPlanPage?FuncId=MA030402");
                                cusidDic.Clear();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                btn.IsEnabled = true;
                ExceptionHelper.HandlingExceptions(ex);
            }
        }

        private void refView_Refreshing(object sender, EventArgs e)
        {
            // Both the refresh view and list are disabled while loading, presumably re-enabled by
            // the view model when the load finishes.
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        private void ItemsListView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            // -1 turns off the threshold so the event cannot fire again while this page is
            // loading.
            _viewModel.RemainingItemsThreshold = -1;
            _viewModel.LoadData();
        }

        private async void btnFilter_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new FilterPage(_viewModel));
        }
        private async void btnMyCollected_Clicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("CluePage?FuncId=MA0302");
        }

        private void iosSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            //在IOS手动清空搜索框时，没有触发Searched事件，检测到文本变化后，如果为空，就执行查询
            _viewModel.Key = e.NewTextValue;
            // iOS raises no Searched event when the box is cleared by hand, so a change from
            // non-empty text to empty reruns the query.
            if (!string.IsNullOrEmpty(e.OldTextValue) && e.OldTextValue.Length > 0 && string.IsNullOrEmpty(e.NewTextValue))
            {
                _viewModel.OnAppearing();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Keep the tab bar visible whenever this page comes back on screen.
            Shell.SetTabBarIsVisible(this, true);
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            refView.IsEnabled = false;
            ItemsListView.IsEnabled = false;
            _viewModel.ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Recycled list cells receive a new Resource through the binding context, so the follow
        /// button's text and colours are reset here from IsCollect.
        /// </summary>
        private void Button_BindingContextChanged(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var data = btn.BindingContext as Resource;
            if (data.IsCollect)
            {
                btn.Text = "已关注";
                btn.TextColor = Color.Gray;
                btn.BorderColor = Color.Gray;
                btn.BackgroundColor = Color.White;
            }
            else
            {
                btn.Text = "+关注";
                btn.TextColor = Color.FromHex("#DD492B");
                btn.BorderColor = Color.FromHex("#DD492B");
                btn.BackgroundColor = Color.White;
            }
        }
    }
}
