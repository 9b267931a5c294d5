/*
 * Builds a customer-entry form in code: a scrolling stack of labelled entries and pickers, each
 * bound to a property of an AddCustomerViewModel that serves as binding context, plus submit and
 * cancel buttons bound to its commands. The layout is built before the context is set, and the
 * bindings resolve once the view model is assigned. The name entry's text handler copies the name
 * into the alias while the alias is empty or still matches the previous name.
 */
using TALVITIA.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCustomerPage : ContentPage
    {
        AddCustomerViewModel _viewModel;
        private Picker txtProvince;
        private Picker txtCity;
        private Picker txtDistricts;
        public AddCustomerPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new AddCustomerViewModel();

            // Only iOS gets a replacement back button, which navigates up one level in the shell.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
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

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An edit over 50 characters is undone by restoring the old text, which raises this
            // handler again with a value that passes.
            if (e.NewTextValue?.Length > 50)
            {
                ((Entry)sender).Text = e.OldTextValue;
                return;
            }

            // Example: alias "Acme" and name changing from "Acme" to "Acme Ltd" gives alias "Acme
            // Ltd"; once the user types a different alias, it stops following.
            if (string.IsNullOrEmpty(_viewModel.CusAlias) || _viewModel.CusAlias == e.OldTextValue)
            {
                _viewModel.CusAlias = e.NewTextValue;
            }
        }

        private void InitializeComponent()
        {
            SetBinding(TitleProperty, new Binding("Title"));
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.White;
            Shell.SetTabBarIsVisible(this, false);

            var layout = new StackLayout { Padding = new Thickness(15) };

            layout.Children.Add(CreateLabel("企业名称 *"));
            var nameEntry = CreateEntry("CusName", "请输入企业名称", 100);
            nameEntry.TextColor = Color.Black;
            nameEntry.TextChanged += Entry_TextChanged;
            layout.Children.Add(nameEntry);

            layout.Children.Add(CreateLabel("企业简称 *"));
            var aliasEntry = CreateEntry("CusAlias", "请输入企业简称", 50);
            aliasEntry.TextColor = Color.Black;
            layout.Children.Add(aliasEntry);

            layout.Children.Add(CreateLabel("客户类型 *"));
            layout.Children.Add(CreatePicker("选择客户类型", "CusTypes", "TagName", "CusType", 0));

            layout.Children.Add(CreateLabel("企业地址 *"));
            var addressGrid = new Grid();
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) });
            addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.34, GridUnitType.Star) });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            txtProvince = CreatePicker("省份 *", "Provinces", "DistName", "Province", 0);
            addressGrid.Children.Add(txtProvince);
            txtCity = CreatePicker("城市 *", "Citys", "DistName", "City", 1);
            addressGrid.Children.Add(txtCity);
            txtDistricts = CreatePicker("区县", "Districts", "DistName", "Dist", 2);
            addressGrid.Children.Add(txtDistricts);

            var addressEntry = CreateEntry("CusAddress", "输入办公地址", 100);
            addressEntry.TextColor = Color.Black;
            Grid.SetColumn(addressEntry, 0);
            Grid.SetColumnSpan(addressEntry, 3);
            Grid.SetRow(addressEntry, 1);
            addressGrid.Children.Add(addressEntry);
            layout.Children.Add(addressGrid);

            layout.Children.Add(CreateLabel("联系人 *"));
            var contactEntry = CreateEntry("Contacts", "请输入联系人", 50);
            contactEntry.TextColor = Color.Black;
            layout.Children.Add(contactEntry);

            layout.Children.Add(CreateEntry("Rank", "请输入职务", 50));

            layout.Children.Add(CreateLabel("手机号 *"));
            var mobileEntry = CreateEntry("Mobile", "请输入手机号", 11);
            mobileEntry.TextColor = Color.Black;
            mobileEntry.Keyboard = Keyboard.Numeric;
            layout.Children.Add(mobileEntry);

            layout.Children.Add(CreateLabel("电子邮箱"));
            var mailEntry = CreateEntry("MailBox", "请输入电子邮箱", 200);
            mailEntry.TextColor = Color.Black;
            mailEntry.Keyboard = Keyboard.Email;
            layout.Children.Add(mailEntry);

            var messageLabel = new Label
            {
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            messageLabel.SetBinding(Label.TextProperty, new Binding("Message", BindingMode.TwoWay));
            layout.Children.Add(messageLabel);

            var buttons = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(10, 10, 10, 20),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            var saveButton = new Button
            {
                Text = "提交",
                CornerRadius = 23,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            saveButton.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
            buttons.Children.Add(saveButton);

            var cancelButton = new Button
            {
                Text = "取消",
                CornerRadius = 23,
                BackgroundColor = Color.FromRgb(255, 244, 225),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));
            buttons.Children.Add(cancelButton);

            layout.Children.Add(buttons);

            Content = new ScrollView { Content = layout };
        }

        private static Color GetColorResource(string key)
        {
            // A missing key, or a value that is not a Color, throws here.
            return (Color)Application.Current.Resources[key];
        }

        private static Label CreateLabel(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                TextColor = GetColorResource("LabelTextColor")
            };
        }

        private static Entry CreateEntry(string path, string placeholder, int maxLength)
        {
            var entry = new Entry
            {
                Placeholder = placeholder,
                PlaceholderColor = GetColorResource("LabelTextColor"),
                MaxLength = maxLength,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Entry)),
                BackgroundColor = GetColorResource("EnterBackgroundColor")
            };
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            return entry;
        }

        /// <summary>
        /// Each picker goes in row 0 at the given column, so the three address pickers sit above
        /// the address entry in row 1.
        /// </summary>
        private static Picker CreatePicker(string title, string itemsPath, string displayPath, string selectedPath, int column)
        {
            var picker = new Picker
            {
                Title = title,
                TitleColor = GetColorResource("LabelTextColor"),
                TextColor = Color.Black,
                BackgroundColor = GetColorResource("EnterBackgroundColor"),
                ItemDisplayBinding = new Binding(displayPath)
            };
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            Grid.SetColumn(picker, column);
            Grid.SetRow(picker, 0);
            return picker;
        }

        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AddCustomerPage));
            txtProvince = NameScopeExtensions.FindByName<Picker>(this, "txtProvince");
            txtCity = NameScopeExtensions.FindByName<Picker>(this, "txtCity");
            txtDistricts = NameScopeExtensions.FindByName<Picker>(this, "txtDistricts");
        }
    }
}
