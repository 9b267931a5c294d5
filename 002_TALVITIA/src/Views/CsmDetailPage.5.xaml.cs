using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALVITIA.Models;
using TALVITIA.Resource;
using TALVITIA.ViewModels;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CsmDetailPage : TabbedPage
    {
        /// <summary>
        /// Builds the view for one contact-history entry. Its bindings assume the BindingContext is
        /// a ContactRecord.
        /// </summary>
        private View CreateContactRecordView()
        {
            var swipeView = new SwipeView
            {
                BackgroundColor = Color.FromHex("#EEEEEE")
            };

            var swipeItems = new SwipeItems();

            var deleteItem = new SwipeItemView
            {
                BackgroundColor = Color.Red,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The entry's own BindingContext is the ContactRecord, so the command is looked up on
            // the nearest ancestor whose BindingContext is a CsmDetailViewModel. If no such
            // ancestor exists, the command stays unbound and the swipe action does nothing.
            deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnDeleteRecord",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
            // "." passes the whole ContactRecord of this entry to the view model's command.
            deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            deleteItem.Content = new Label
            {
                Text = "删除",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            swipeItems.Add(deleteItem);

            var editItem = new SwipeItemView
            {
                BackgroundColor = Color.LightGreen,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The command is found the same way as for delete, so both actions reach the same view
            // model.
            editItem.SetBinding(SwipeItemView.CommandProperty, new Binding("btnEditRecord",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CsmDetailViewModel))));
            editItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            editItem.Content = new Label
            {
                Text = "修改",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            swipeItems.Add(editItem);

            // Right items appear when the entry is swiped left. Delete was added first, so it
            // comes before Edit.
            swipeView.RightItems = swipeItems;

            var container = new StackLayout
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 1, 0, 0),
                BackgroundColor = Color.White
            };

            var headerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(headerRow, 0);
            Grid.SetRow(headerRow, 0);
            Grid.SetColumnSpan(headerRow, 2);

            headerRow.Children.Add(new Image
            {
                Source = ImageSource.FromFile("sendrecord.png"),
                Aspect = Aspect.AspectFill,
                HeightRequest = 16,
                WidthRequest = 16
            });

            var dateLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)FindResource("LabelTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Shows date, hours and minutes on a 24-hour clock, with no seconds.
            dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.ContactDate), stringFormat: "{0:yyyy-MM-dd HH:mm}"));
            headerRow.Children.Add(dateLabel);

            var typeLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(typeLabel, 3);
            Grid.SetRow(typeLabel, 0);
            typeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.ContactTypeName), stringFormat: "{0}"));
            headerRow.Children.Add(typeLabel);

            var contactsLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(contactsLabel, 2);
            Grid.SetRow(contactsLabel, 0);
            contactsLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.Contacts)));
            headerRow.Children.Add(contactsLabel);

            var mobileLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)FindResource("LabelTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(mobileLabel, 0);
            Grid.SetRow(mobileLabel, 2);
            mobileLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.MobileDisplay)));
            headerRow.Children.Add(mobileLabel);

            container.Children.Add(headerRow);

            var notesLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(notesLabel, 0);
            Grid.SetRow(notesLabel, 1);
            Grid.SetColumnSpan(notesLabel, 4);
            notesLabel.SetBinding(Label.TextProperty, new Binding(nameof(ContactRecord.TalkNotes)));
            // A dynamic resource keeps the style in step with later changes to
            // "ListItemTextStyle".
            notesLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            // This font size is set as a local value, so it takes precedence over any font size in
            // the style.
            notesLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            container.Children.Add(notesLabel);

            swipeView.Content = container;
            return swipeView;
        }

        /// <summary>
        /// Looks in the page's own resources first, then falls back to the application resources.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The application indexer throws if the key is missing there as well. Callers cast the
            // result to Color, so the resource must also hold a Color.
            return Application.Current.Resources[key];
        }
    }
}
