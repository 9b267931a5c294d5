using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.Helpers;
using TALVITIA.Models;
using Xamarin.Essentials;
using TALVITIA.Services;
using TALVITIA.ViewModels;
using static TALVITIA.Views.CustomerImage;
using Plugin.Media.Abstractions;
using Plugin.ImageEdit;
using TALVITIA.Views.Popups;
using Rg.Plugins.Popup.Services;
using System.Net.Http;

namespace TALVITIA.Views
{
    /// <summary> 创建回款计划任务 </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSendPlanPage : ContentPage
    {
        /// <summary> 搜索到客户数据 </summary>
        private ObservableCollection<Customer> _customers;
        /// <summary> 下拉刷新标志 </summary>
        private bool _isRefreshing;
        /// <summary> 客户列表 </summary>
        private Command _loadMoreCustomerCommand;
        /// <summary> 是否滚到底 </summary>
        private bool _isBottom;
        /// <summary> 当前下标 </summary>
        private int _currentPage;

        /// <summary> 客户列表项模板 </summary>
        private static DataTemplate CreateCustomerItemTemplate()
        {
            // The factory runs once per realized cell, so every cell gets its own label instances
            // bound to that row's Customer through the inherited BindingContext.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
                nameLabel.SetBinding(Label.TextProperty, nameof(Customer.CusName));

                var tagLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // All six tag labels are always created; a tag with its IsHasTag flag false is
                // only hidden, so each row keeps the same child count.
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag1), nameof(Customer.Tag1)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag2), nameof(Customer.Tag2)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag3), nameof(Customer.Tag3)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag4), nameof(Customer.Tag4)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag5), nameof(Customer.Tag5)));
                tagLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasTag6), nameof(Customer.Tag6)));

                var countLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The four contact counts follow the same rule as the tags: each label is present
                // in every row and shown only when its IsHas flag is true.
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasBoss), nameof(Customer.BossCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasBuyer), nameof(Customer.BuyerCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasSales), nameof(Customer.SalesCount)));
                countLayout.Children.Add(CreateFlagLabel(nameof(Customer.IsHasOther), nameof(Customer.OtherCount)));

                var contactsLabel = new Label();
                contactsLabel.SetBinding(Label.TextProperty, nameof(Customer.ContactsDisplay));
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, nameof(Customer.MobileDisplay));

                var provinceLabel = new Label();
                provinceLabel.SetBinding(Label.TextProperty, nameof(Customer.Province));
                var cityLabel = new Label();
                cityLabel.SetBinding(Label.TextProperty, nameof(Customer.City));
                var addressLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                addressLayout.Children.Add(provinceLabel);
                addressLayout.Children.Add(cityLabel);

                // Child order here fixes the on-screen order: name, tags, counts, contacts,
                // mobiles, then province and city side by side.
                var layout = new StackLayout { Padding = new Thickness(10, 5) };
                layout.Children.Add(nameLabel);
                layout.Children.Add(tagLayout);
                layout.Children.Add(countLayout);
                layout.Children.Add(contactsLabel);
                layout.Children.Add(mobileLabel);
                layout.Children.Add(addressLayout);

                // A ViewCell wrapper is required because ListView templates must return a Cell,
                // not a bare View.
                return new ViewCell { View = layout };
            });
        }

        /// <summary> 按标志显示的标签 </summary>
        private static Label CreateFlagLabel(string visiblePath, string textPath)
        {
            var label = new Label();
            // Both bindings are set with paths only, with no source, so they resolve against
            // whatever BindingContext the cell receives later.
            label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            label.SetBinding(Label.TextProperty, textPath);
            return label;
        }
    }
}
