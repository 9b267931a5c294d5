using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALVITIA.ViewModels;
using System.Text.Json;
using System.Net.Http.Headers;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Net.Http;
using TALVITIA.Models;
using Rg.Plugins.Popup.Extensions;

namespace TALVITIA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateSendPlanPage : ContentPage
	{
		/// <summary>
		/// Stays null until GetSelector runs or the Template button is tapped, and the Product
		/// button checks for that before opening the popup.
		/// </summary>
		CreateSendPlanViewModel _viewModel;
        #region Settings
        public static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }
        private static string _userToken = null;
        private static string _customerToken = null;

        public static string ProductToken
        {
            get { return _customerToken; }
            set { AppSettings.AddOrUpdateValue("products_token", value); }
        }

        public static string CustomerToken
        {
            get { return _userToken; }
            set { AppSettings.AddOrUpdateValue("customers_token", value); }
        }
        #endregion
        public CreateSendPlanPage()
		{
			InitializeComponent();

			BindingContext = new CreateSendPlanViewModel();

			// Goes back one level in the Shell route, on the main thread because navigation
			// touches the UI.
			btnCancel.Clicked += delegate (object sender, EventArgs e)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Shell.Current.GoToAsync("..");
				});
			};
            btnCreateDemo.Clicked += delegate (object sender, EventArgs e) {
                Task.Run(async () => {
                   _viewModel = (CreateSendPlanViewModel)BindingContext;
                });

            };
            // The product popup opens only after the view model has been captured, and it is given
            // the current Id; otherwise the user is asked to select a product.
            btnShowProduct.Clicked += delegate (object sender, EventArgs e) {
                if (_viewModel != null)
                {
                    pup.ProductList product = new pup.ProductList(_viewModel.Id);
                    Navigation.PushPopupAsync(product);
                }
                else

                {
                    displayAlert("Alert", "Please Select a product", "Ok");
                }
            };

        }

        private async void displayAlert(string title,string content,string button)
        {
            await this.DisplayAlert(title, content, button);

        }
        /// <summary>
        /// Each bound field is set to null and then to its final value, so the labels end on empty
        /// text and the template prompt.
        /// </summary>
        public void UpdateProductMsg(Boolean isSelected,string msg) 
        {

           if (!isSelected)
           {
                _viewModel.SelectedProduct = null;

           }
           _viewModel.Id = null;
           _viewModel.SendCustomerCountMsg = null;
           _viewModel.SelectedProduct = null;
           _viewModel.MessageDemo = null;
           _viewModel.ProductDescAndLink = null;
           _viewModel.Id = "";
           _viewModel.SendCustomerCountMsg = msg;
           _viewModel.ProductDescAndLink = "";
           _viewModel.SendCustomerCountMsg = "";
           _viewModel.MessageDemo = "Please Choose Template!";

        
        }

        public async void UpdateTemplateMsg(Boolean isSelected)
        {
            if (!isSelected)
            {
                _viewModel.MessageDemo = "Please Choose Template!";
               

            }
            // A missing token becomes an empty string, and the Bearer header is added only when
            // the token is non-empty.
            var token = ProductToken == null ? "" : ProductToken.ToString();
           
            HttpClient hc = new HttpClient();
            if (token != null && token != "" && token.Length != 0)
            {
                hc.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            hc.BaseAddress = new Uri("https://api.shop.example");

            // The product name from the view model is sent as a JSON body of the form
            // {"productName": ...}.
            string ItemApiEndpoint = "/api/Product/getAllProducts";
            var content = new StringContent(JsonSerializer.Serialize(new
            {
                productName = _viewModel.ProductName
            }), System.Text.Encoding.UTF8, "application/json");
            // The response is disposed when the method exits, after its body has been read.
            using var response = await hc.PostAsync(ItemApiEndpoint, content);

            // Case-insensitive matching lets camelCase JSON names fill the model's properties.
            var payload = JsonSerializer.Deserialize<GetProductResult>(await response.Content.ReadAsStringAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // Only a result of exactly one product replaces the customer list; zero or several
            // matches reset the page as an invalid product name.
            if (payload.data.Total > 0)
            {
                if (payload.data.Total == 1)
                {
                    // The list is cleared first, so customers from an earlier product are never
                    // mixed with the new ones.
                    _viewModel.Items.Clear();
                    foreach (Customer item in payload.produstCustomers)
                        _viewModel.Items.Add(item);
                }
                else
                {
                    _viewModel.SelectedProduct = null;
                    _viewModel.Id = null;
                    _viewModel.SendCustomerCountMsg = null;
                    _viewModel.SelectedProduct = null;
                    _viewModel.MessageDemo = null;
                    _viewModel.ProductDescAndLink = null;

                    _viewModel.Id = "";
                    _viewModel.SendCustomerCountMsg = "Invalid Product Name";
                    _viewModel.ProductDescAndLink = "";
                    _viewModel.SendCustomerCountMsg = "";
                    _viewModel.MessageDemo = "Please Choose Template!";


                }
            }
            else
            {
                _viewModel.SelectedProduct = null;
                _viewModel.Id = null;
                _viewModel.SendCustomerCountMsg = null;
                _viewModel.SelectedProduct = null;
                _viewModel.MessageDemo = null;
                _viewModel.ProductDescAndLink = null;
                _viewModel.Id = "";
                _viewModel.SendCustomerCountMsg = "Invalid Product Name";
                _viewModel.ProductDescAndLink = "";
                _viewModel.SendCustomerCountMsg = "";
                _viewModel.MessageDemo = "Please Choose Template!";
            }


        }
        /// <summary>
        /// Fills the page from a chosen plan; sendPlan.Products must not be null, because its Id,
        /// name and description are read.
        /// </summary>
        public void GetSelector(SendPlan sendPlan)
        {
            _viewModel = (CreateSendPlanViewModel)BindingContext;
            _viewModel.Id = sendPlan.Products.Id;
            _viewModel.SendCustomerCountMsg = sendPlan.Products.ProductName;
           _viewModel.MessageDemo =sendPlan.Message;
            _viewModel.ImageUrl = sendPlan.ProductImageUrl;

            // With the tunnel "T" and the description "D" this builds "Product Link\nT\nProduct
            // Desc\nD"; when the description is null or empty, it builds only "Product Link\nT".
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Product Link");
            sb.Append(sendPlan.ProductTunnel);
            if (sendPlan.Products.ProductDesc != null) {
                if (sendPlan.Products.ProductDesc.Length > 0) {
                    // Ends the link line so that the description heading starts on a line of its
                    // own.
                    sb.AppendLine("");
                    sb.AppendLine("Product Desc");
                    sb.Append(sendPlan.Products.ProductDesc);
                }
            }

            _viewModel.ProductDescAndLink = sb.ToString();

        }
    }
}
