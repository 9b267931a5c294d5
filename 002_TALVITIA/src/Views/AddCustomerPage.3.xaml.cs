using TALVITIA.Models;
using TALVITIA.Servers;
using TALVITIA.ViewModels;
using Xamarin.Forms;

namespace TALVITIA.Views
{
    public partial class AddCustomerPage : ContentPage
    {
        /// <summary>
        /// Loads the page's XAML at runtime and wires the named pickers to their fields.
        /// </summary>
        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AddCustomerPage));
            // Must run after LoadFromXaml, because FindByName only finds names once the XAML has
            // built the tree.
            txtProvince = NameScopeExtensions.FindByName<Picker>(this, "txtProvince");
            txtCity = NameScopeExtensions.FindByName<Picker>(this, "txtCity");
            txtDistricts = NameScopeExtensions.FindByName<Picker>(this, "txtDistricts");
        }
    }
}
