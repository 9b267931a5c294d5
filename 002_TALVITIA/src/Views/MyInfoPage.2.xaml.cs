using System;
using TALVITIA.Models;
using TALVITIA.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyInfoPage : ContentPage
    {
        public MyInfoPage()
        {
            InitializeComponent();
        }

        private void txtProvince_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cascade only reloads when the picked province differs from the view model's, or
            // none was set yet. The (int) casts throw if the picked item or the view model is null
            // while a province is set.
            if
            (((BindingContext as MyInfoViewModel)?.Province != null && (int)(txtProvince.SelectedItem as District)?.ID != (int)(BindingContext as MyInfoViewModel)?.Province.ID) ||
             (BindingContext as MyInfoViewModel)?.Province == null)
            {
                // If a saved province exists and the stored address doesn't start with its name,
                // the stored address is cleared and the pick is reverted.
                if ((BindingContext as MyInfoViewModel)?.Province?.ID > 0
                    &&

                    !(MainPage.userinfo?.CompanyAddress?.StartsWith((BindingContext as MyInfoViewModel).Province.DistName) ?? false))
                {
                    // Detached so resetting SelectedItem doesn't re-enter this handler.
                    txtProvince.SelectedIndexChanged -= txtProvince_SelectedIndexChanged;
                    MainPage.userinfo.CompanyAddress = "";
                    txtProvince.SelectedItem = (BindingContext as MyInfoViewModel).Province;
                    txtProvince.SelectedIndexChanged += txtProvince_SelectedIndexChanged;
                    return;
                }

                (BindingContext as MyInfoViewModel)?.SetCitys((txtProvince.SelectedItem as District)?.DistCode);
            }

            (BindingContext as MyInfoViewModel).Province = txtProvince.SelectedItem as District;
            // City and district no longer fit the new province, so both are cleared.
            txtCity.SelectedItem = null;
            txtDistricts.SelectedItem = null;
        }

        private void txtCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unlike the province handler, nothing reloads while City is still null.
            if ((BindingContext as MyInfoViewModel)?.City != null && (int)(txtCity.SelectedItem as District)?.ID != (int)(BindingContext as MyInfoViewModel)?.City.ID)
            {
                if ((BindingContext as MyInfoViewModel)?.City?.ID > 0
                    &&
                    !(MainPage.userinfo?.CompanyAddress?.StartsWith((BindingContext as MyInfoViewModel).City.DistName) ?? false))
                {
                    // Detached so restoring the saved city doesn't re-enter this handler.
                    txtCity.SelectedIndexChanged -= txtCity_SelectedIndexChanged;
                    MainPage.userinfo.CompanyAddress = "";
                    txtCity.SelectedItem = (BindingContext as MyInfoViewModel).City;
                    txtCity.SelectedIndexChanged += txtCity_SelectedIndexChanged;
                    return;
                }
                (BindingContext as MyInfoViewModel)?.SetDistricts((txtCity.SelectedItem as District)?.DistCode);
            }
                (BindingContext as MyInfoViewModel).City = txtCity.SelectedItem as District;
                (BindingContext as MyInfoViewModel).Dist = null;
        }
    }
}
