/*
 * Shows the logged-in user's account balance and a pricing note, and fills a grid on the page with
 * one purchase card per service product. OnAppearing calls LoadData, which fetches the account and
 * the product list and then rebuilds the cards. The frames field records the cards from the
 * previous load so they can be removed before new ones are added. The bill and order commands
 * navigate to child pages, and each card's buy button opens the payment page for that card's
 * product.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using Plugin.ImageEdit;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Windows.Input;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), "FuncId")]
    public class MyAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the cards that the last LoadData added to gvProduct, so the next load removes
        /// exactly those and leaves the page's own grid children in place.
        /// </summary>
        List<Frame> frames = new List<Frame>();
        private decimal totalAccount;
        private MyAccountPage _page;
        private string priceDesc;

        public ICommand RechargeCommand { get; }
        public ICommand MyBillCommand { get; }
        public ICommand MyOrderCommand { get; }

        public decimal TotalAccount { get => totalAccount; set => SetProperty(ref totalAccount, value); }
        public string PriceDesc { get => priceDesc; set => SetProperty(ref priceDesc, value); }

        public MyAccountViewModel(MyAccountPage page)
        {
            _page = page;
            RechargeCommand = new Command(OnRecharge);
            MyBillCommand = new Command(OnMyBill);
            MyOrderCommand = new Command(OnMyOrder);
            // The note is chosen once, at construction, from whether Constants.Funcs contains the
            // key "MA0102". Later changes to Funcs do not update it.
            if (Constants.Funcs.ContainsKey("MA0102"))
            {
                PriceDesc = "每发1条短信需1个云豆，每获得1个联系人电话需5个云豆";
            }
            else
            {
                PriceDesc = "每发1条短信需1个云豆";
            }
        }

        private async void OnMyBill()
        {
            // The child page's FuncId is this page's FuncId with "01" appended, so a FuncId of "X"
            // becomes "X01".
            await Shell.Current.GoToAsync($"MyBillPage?FuncId={FuncId}01");
        }

        private async void OnMyOrder()
        {
            // Same scheme as the bill page, but with "03" appended.
            await Shell.Current.GoToAsync($"MyServiceOrderPage?FuncId={FuncId}03");
        }

        private async void OnRecharge()
        {
            await Shell.Current.DisplayAlert("", "充值功能开发中", "知道了");
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Any failure inside the try goes to
        /// ExceptionHelper, and cards already added at that point stay in the grid. If the account
        /// lookup returns null, the previous TotalAccount is kept.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                TALVITIAClient<Account> client = new TALVITIAClient<Account>("Account");

                var model = await client.GetAsync(Constants.CurrentLoginInfo.UserID);
                if (model != null)
                {
                    TotalAccount = model.TotalAccount;
                }

                var products = await new TALVITIAClient<ServiceProduct>("ServiceProduct").GetListAsync();

                // Cards start at column 0, row 4, which leaves rows 0 to 3 of gvProduct for
                // content the page defines itself.
                int col = 0;
                int row = 4;
                Grid gvProduct = _page.FindByName("gvProduct") as Grid;
                // Removes the previous load's cards first, so calling OnAppearing again does not
                // stack duplicate cards in the same cells.
                if (frames.Count > 0) 
                {
                    foreach (var frame in frames)
                    {
                        gvProduct.Children.Remove(frame);
                    }
                    frames.Clear();
                }
                foreach (var product in products)
                {
                    var frame = new Frame { Padding = (5), BackgroundColor = Color.FromHex("#fff4e1"), HasShadow = false};

                    StackLayout stackLayout = new StackLayout { 
                        Margin = new Thickness(0, 3, 0, 0),
                        Spacing = 2
                    };

                    frame.Content = stackLayout;

                    Label txtProductName = new Label { 
                        Text = product.ProductName, 
                        TextColor = Color.Black, 
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stackLayout.Children.Add(txtProductName);
                    Label txtCurrentPrice = new Label
                    {
                        Text = string.Format("{0:###.#}元", product.CurrentPrice),
                        TextColor = Color.Red,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stackLayout.Children.Add(txtCurrentPrice);
                    Label txtOriginalPrice = new Label
                    {
                        Text = string.Format("原价{0:###.#}元", product.OriginalPrice, (product.OriginalPrice - product.CurrentPrice)),
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        FontAttributes = FontAttributes.Italic,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stackLayout.Children.Add(txtOriginalPrice);
                    Label txtPromotion = new Label
                    {
                        Text = product.Promotion,
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Center
                    };
                    stackLayout.Children.Add(txtPromotion);
                    // Setting BindingContext to the product lets the single shared Button_Clicked
                    // handler find out which product's button was tapped.
                    Button btnBuy = new Button
                    {
                        Text = "立即购买",
                        Margin = new Thickness(5),
                        HeightRequest = 32,
                        Padding = 0,
                        CornerRadius = 15,
                        BindingContext = product,
                    };
                    btnBuy.Clicked += Button_Clicked;
                    stackLayout.Children.Add(btnBuy);
                    gvProduct.Children.Add(frame, col, row);
                    frames.Add(frame);
                    col += 1;
                    // Wraps to the next row after three cards. For example, the fifth product
                    // (index 4) lands in column 1 of row 5.
                    if (col == 3)
                    {
                        col = 0;
                        row += 1;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.HandlingExceptions(e);
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The price is formatted with "###.##" and URL-encoded before it goes into the query
            // string. The FuncId sent to the payment page is the fixed value "MA050202", not
            // derived from this page.
            var product = (sender as Button).BindingContext as ServiceProduct;
            await Shell.Current.GoToAsync($"PaymentPage?FuncId=MA050202&Amount={UrlEncoder.Default.Encode(product.CurrentPrice.ToString("###.##"))}&ProductId={product.ServiceProductId}");
        }

        /// <summary>
        /// Reloads the balance and rebuilds all cards every time the page appears.
        /// </summary>
        public void OnAppearing()
        {
            LoadData();
        }
    }
}
