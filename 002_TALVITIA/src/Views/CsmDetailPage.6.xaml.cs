using TALVITIA.DataStore;
using TALVITIA.Extensions;
using TALVITIA.Models;
using IxdavioMyLib;
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\CSM\\CsmDetailPage.xaml")]
    public partial class CsmDetailPage : TabbedPage
    {
        /// <summary>
        /// questionId selects the inquiry whose contact records the page model loads.
        /// </summary>
        public CsmDetailPage(string questionId)
        {
            // InitializeComponent must run before BindingContext is set, so the XAML bindings
            // exist and pick up the model.
            InitializeComponent();
            // 初始化該頁面DataContext為 CsmDetailPageModel 物件實體，並使用所指定的留言問題主題ID初始化該物件。
            BindingContext = new CsmDetailPageModel(questionId)
            {
                // 並設定該物件的 DisplayAlert 與 DisplayActionSheet 參考位置為本物件之相對應函式位置。
                DisplayAlert = (title, message, cancel) => DisplayAlert(title, message, cancel),
                DisplayActionSheet = (title, cancel, dest, buttons) => DisplayActionSheet(title, cancel, dest, buttons)
            };

            // 啟用 Android 平台的左右滑動切換分頁。
            if (IxdavioDevice.IsAndroidPlatform)
            { this.On<Android>().SetIsSwipePagingEnabled(true); }
        }

        /// <summary>
        /// 聯絡紀錄項目的資料範本。
        /// </summary>
        internal static DataTemplate ContactRecordTemplate => new DataTemplate(() =>
        {
            var contactDate = new Label();
            contactDate.SetBinding(Label.TextProperty, nameof(ContactRecord.ContactDate));

            var contactTypeName = new Label();
            contactTypeName.SetBinding(Label.TextProperty, nameof(ContactRecord.ContactTypeName));

            var contacts = new Label();
            contacts.SetBinding(Label.TextProperty, nameof(ContactRecord.Contacts));

            var mobileDisplay = new Label();
            mobileDisplay.SetBinding(Label.TextProperty, nameof(ContactRecord.MobileDisplay));

            var talkNotes = new Label();
            talkNotes.SetBinding(Label.TextProperty, nameof(ContactRecord.TalkNotes));

            // The labels stack in this order: date, contact type, contacts, mobile number, call
            // notes.
            return new StackLayout
            {
                Children = { contactDate, contactTypeName, contacts, mobileDisplay, talkNotes }
            };
        });

        protected override void OnAppearing()
        {   // 呼叫基礎函式。
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {   //若有警訊對話盒顯示中則強迫關閉之。
            // Alerts are checked before popups, so one press closes the alert and a later press
            // closes the popup.
            if (MyAlertNotifier.IsNotifierShowing)
            {   // 關閉所有的警訊對話盒。
                MyAlertNotifier.CloseNotifier(true);
            }
            else if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            { //若有彈跳頁面顯示中則強迫關閉。
                // The pop runs on the main thread because it changes the visible UI; this handler
                // returns without waiting for it to finish.
                Device.BeginInvokeOnMainThread(async () =>
                {   //移除最頂層的彈跳頁面。
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                });
            }
            // Always true, so the back key never leaves this page here; it only closes an open
            // alert or the topmost popup, and does nothing when neither is showing.
            return true;
        }
    }
}
