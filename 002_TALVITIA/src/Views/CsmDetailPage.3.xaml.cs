using TALVITIA.Helpers;
using TALVITIA.Models;
using TALVITIA.Resources.Languages;
using TALVITIA.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmDetailPage : TabbedPage
    {
        public CsmDetailPage()
        {
            InitializeComponent();
            Init();
        }

        #region 构造方法
        public CsmDetailPage(MyCustomer customer) : base()
        {
            // InitializeComponent builds the XAML tabs and the CsmDetailViewModel binding context,
            // so it must run before Init touches them.
            InitializeComponent();
            Init();
        }
        #endregion

        private void Init()
        {

        }

        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            // ".." navigates Shell back one level to the page this one was pushed from.
            await Shell.Current.GoToAsync("..");
        }
    }
}
