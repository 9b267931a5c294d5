/*
 * Lists all products, opens create, edit and detail pages for them, and deletes them with
 * confirmation. ExecuteLoadItemsCommand fetches the whole list without paging, turns each
 * thumbnail into an image source and sets ShowNoData when the list is empty. OnAppearing and a
 * successful delete both run it again, so the list is always rebuilt from the server.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TALVITIA.ViewModels
{
    [QueryProperty(nameof(FuncId), nameof(FuncId))]
    public class ProductViewModel : BaseViewModel
    {
        private Product _selectedItem;
        private TALVITIAClient<Product> _client;
        private ProductPage _page;
        private bool shownodata;

        public ObservableCollection<Product> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command LoadMoreDataCommand { get; }
        public Command<Product> ItemTapped { get; }
        public Command CreateProductCommand { get; }
        public Command<Product> btnDelete { get; }
        public Command<Product> btnEdit { get; }

        public string Key { get; set; }

        public ProductViewModel(ProductPage page)
        {
            _page = page;
            Items = new ObservableCollection<Product>();
            _client = new TALVITIAClient<Product>("Product");

            ItemTapped = new Command<Product>(OnItemSelected);
            // The default name suffix counts existing items, e.g. 4 products give 005; beyond 999
            // the format simply widens.
            CreateProductCommand = new Command(async () => await CreateProduct());

            btnDelete = new Command<Product>(OnDelete);
            btnEdit = new Command<Product>(OnEdit);
        }

        public async void OnEdit(Product product)
        {
            await Shell.Current.GoToAsync($"{nameof(CreateProductPage)}?FuncId=MA030101&ProductID={product.ProductId}");
        }

        public async void OnDelete(Product product)
        {
            bool result = await _page.DisplayAlert("", "是否删除此广告？", "确定", "取消");
            if(result)
            {
                var client = new TALVITIAClient<bool>("Product");
                if (await client.DeleteAsync(product.ProductId.ToString()))
                {
                    // After a successful delete the whole list is reloaded rather than removing
                    // one item.
                    OnAppearing();
                }
            }
        }

        async System.Threading.Tasks.Task CreateProduct()
        {
            await Shell.Current.GoToAsync($"{nameof(CreateProductPage)}?FuncId=MA030101&ProductName=海报{(Items.Count + 1).ToString("000")}");
        }

        public bool ShowNoData
        {
            get { return shownodata; }
            set { SetProperty(ref shownodata, value); }
        }

        public async void ExecuteLoadItemsCommand()
        {
            try
            {
                (_page.FindByName("listView") as CollectionView).IsEnabled = false;
                ShowNoData = false;
                Items.Clear();

                var items = await _client.GetListAsync();

                (_page.FindByName("listView") as CollectionView).IsEnabled = true;
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Each product's MainImage bytes are converted once here for binding.
                        item.MainImageSource = item.MainImage.BytesToImage();
                        Items.Add(item);
                    }
                    if (Items.Count == 0)
                    {
                        ShowNoData = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // IsBusy is cleared on every path so the refresh indicator stops.
                IsBusy = false;
            }
        }

        public  void OnAppearing()
        {
            ExecuteLoadItemsCommand();
        }

        public Product SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        private async void OnItemSelected(Product item)
        {
            if (item == null)
                return;

            // Detail navigation always uses the fixed MA030102 function code, not this page's
            // FuncId.
            await Shell.Current.GoToAsync($"{nameof(ProductDetailPage)}?ProductId={item.ProductId}&FuncId=MA030102");
        }
    }
}
