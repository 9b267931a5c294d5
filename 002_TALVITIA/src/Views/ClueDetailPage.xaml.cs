/*
 * Builds the clue detail page: the constructor loads the XAML, creates a view model that is given
 * this page and also serves as its binding context, then stores a code-built item template in the
 * page resources under "PersonItemTemplate". The template shows each contact as a ViewCell whose
 * gestures and button carry that contact as their command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.ViewModels;
using TALVITIA.Services;
using Plugin.ImageEdit;
using Plugin.Media;
using TALVITIA.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClueDetailPage : ContentPage
    {
        /// <summary>
        /// Kept alongside BindingContext so the page holds the view model with its concrete type.
        /// </summary>
        ClueDetailViewModel _viewModel;

        public ClueDetailPage()
        {
            InitializeComponent();
            // The view model needs this page (FindByName, Call); Shell query parameters reach it
            // only as the BindingContext.
            BindingContext = _viewModel = new ClueDetailViewModel(this);
            // Set after InitializeComponent, so this key does not exist yet while the XAML is
            // being loaded; a lookup made during loading would not find it.
            Resources["PersonItemTemplate"] = CreatePersonItemTemplate();
        }

        // 联系人列表项模板
        private static DataTemplate CreatePersonItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 5) };
                // Column 0 takes the width left over after column 1, which sizes to its content
                // (send state and call button).
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var itemTap = new TapGestureRecognizer();
                // The path "." binds to the cell's own BindingContext, the CustomerPerson item, so
                // the parameter is the whole contact rather than one of its properties.
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                grid.GestureRecognizers.Add(itemTap);

                var labelName = new Label { FontAttributes = FontAttributes.Bold };
                labelName.SetBinding(Label.TextProperty, nameof(CustomerPerson.PersonDisplay));

                var labelRank = new Label();
                labelRank.SetBinding(Label.TextProperty, nameof(CustomerPerson.Rank));

                var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                headerLayout.Children.Add(labelName);
                headerLayout.Children.Add(labelRank);
                // Grid.Children.Add takes column then row: name and rank share the top-left cell.
                grid.Children.Add(headerLayout, 0, 0);

                var labelMobile = new Label();
                labelMobile.SetBinding(Label.TextProperty, nameof(CustomerPerson.MobileDisplay));
                grid.Children.Add(labelMobile, 0, 1);

                var labelSendState = new Label();
                labelSendState.SetBinding(Label.TextProperty, nameof(CustomerPerson.SendState));
                var sendTap = new TapGestureRecognizer();
                sendTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                labelSendState.GestureRecognizers.Add(sendTap);
                grid.Children.Add(labelSendState, 1, 0);

                var callButton = new Button();
                // The call button is shown only for contacts whose IsShowCall is true.
                callButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerPerson.IsShowCall));
                callButton.SetBinding(Button.CommandParameterProperty, ".");
                grid.Children.Add(callButton, 1, 1);

                var nameTap = new TapGestureRecognizer();
                nameTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                labelName.GestureRecognizers.Add(nameTap);

                return new ViewCell { View = grid };
            });
        }
    }
}
