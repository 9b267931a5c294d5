using TALVITIA.HttpManager;
using TALVITIA.IServices;
using TALVITIA.Models;
using TALVITIA.Utilities;
using TALVITIA.Values;
using TALVITIA.Value;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using TALVITIA.Resources;
using TALVITIA.Views.Work.MDR;
using TALVITIA.Pages.Account;
using TALVITIA.Views.Pop.MDR.Clue;
using TALVITIA.Views.Pop.Consultant;
using Rg.Plugins.Popup.Extensions;
using TALVITIA.Views.Pop.Plan;
using TALVITIA.Views.Pop.CommonPop;

namespace TALVITIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\Work\\MDR\\ClueDetailPage.xaml")]
    public partial class ClueDetailPage : ContentPage
    {
        public ClueDetailPage()
        {
            InitializeComponent();
            Resources["PersonItemTemplate"] = CreatePersonItemTemplate();
            labelFromCommodityDescription.IsVisible = false;
            // All four subscriptions share the message key "ClueDetailPage" and are told apart
            // only by sender type. They subscribe with this page as the subscriber, so each
            // selection made in a picker page reaches this page.
            MessagingCenter.Subscribe<ClietView.SelPersonViewSelect, PersonModel>(this, "ClueDetailPage", (p, s) =>
            {
                // The delay differs per selection (100, 1000, 5000, default), so results arrive at
                // different times after the picker closes. The title is restored from labelTitle
                // inside the callback, after the picker page has gone.
                AppUtils.PushForPortraitOpen(this, async () =>
                {
                    Title = labelTitle.Text;
                    SelPerson(s); // 选联系人
                    await Task.CompletedTask;
                }, 100);
            });
            MessagingCenter.Subscribe<ClietView.SelOpportunityViewSelect, TALVITIA.Value.Customers.CustomerChanceRecord>(this, "ClueDetailPage", (p, s) =>
            {
                AppUtils.PushForPortraitOpen(this, async () =>
                {
                    Title = labelTitle.Text;
                    SelOpportunity(s); // 选机会点
                    await Task.CompletedTask;
                }, 1000);
            });
            MessagingCenter.Subscribe<ClietView.SelPipelineViewSelect, Pipelines>(this, "ClueDetailPage", (p, s) =>
            {
                AppUtils.PushForPortraitOpen(this, async () =>
                {
                    Title = labelTitle.Text;
                    // Only a pipeline selection marks the page as changed. Picking a person, an
                    // opportunity or a lead source here does not trigger the exit warning.
                    isHasChange = true;
                    SelPipeline(s.PipelineTypeId); // 选项目类型
                    await Task.CompletedTask;
                }, 5000);
            });
            MessagingCenter.Subscribe<SelClueCategory, CodeValue>(this, "ClueDetailPage", (p, s) =>
            {
                AppUtils.PushForPortraitOpen(this, async () =>
                {
                    Title = labelTitle.Text;
                    SelClueCategory(s.Value); // 选线索来源
                    await Task.CompletedTask;
                });
            });
        }

        // 联系人列表项模板
        private static DataTemplate CreatePersonItemTemplate()
        {
            // The factory runs once per row, so every cell gets its own grid, labels and gesture
            // recognizers. Each tap target binds its CommandParameter to ".", which hands the
            // whole CustomerPerson row to the command.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 5) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var itemTap = new TapGestureRecognizer();
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                grid.GestureRecognizers.Add(itemTap);

                var labelName = new Label { FontAttributes = FontAttributes.Bold };
                labelName.SetBinding(Label.TextProperty, nameof(CustomerPerson.PersonDisplay));

                var labelRank = new Label();
                labelRank.SetBinding(Label.TextProperty, nameof(CustomerPerson.Rank));

                var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                headerLayout.Children.Add(labelName);
                headerLayout.Children.Add(labelRank);
                // The header row puts the name and rank side by side in the star-width column. The
                // send state and the call button sit in the auto-width column.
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
                // The call button is shown only when the row's IsShowCall is true.
                callButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CustomerPerson.IsShowCall));
                callButton.SetBinding(Button.CommandParameterProperty, ".");
                grid.Children.Add(callButton, 1, 1);

                // Tapping the name label is wired separately from the whole-row tap, so the name
                // carries its own recognizer on top of the grid's.
                var removeTap = new TapGestureRecognizer();
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                labelName.GestureRecognizers.Add(removeTap);

                return new ViewCell { View = grid };
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The guard is registered on every appearance. The callback is evaluated lazily and
            // reports the current unsaved-change flag, together with whether MdrEditAccessLevel is
            // zero or below.
            ConfirmExitHelper.ConfirmExitAsync(this, () =>
            {
                return (isHasChange, CNAAccess.MdrEditAccessLevel <= 0);
            });
        }

        private void SelPerson(PersonModel item)
        {
            // A selected item is added only when SelectMultiple1 returns false, so picking an item
            // that is already present does not append a duplicate.
            if (this.list_Person.SelectMultiple1(item) == false)
                this.list_Person.Add1(item);
        }

        private void SelOpportunity(TALVITIA.Value.Customers.CustomerChanceRecord item)
        {
            if (this.list_Opportunity.SelectMultiple1(item) == false)
                this.list_Opportunity.Add1(item);
        }

        private void SelPipeline(int typeid)
        {
            // Every match is assigned and the last match wins. If no id matches, the field keeps
            // its previous text.
            foreach (var item in pipelineTypeItems.values)
            {
                if (item.Id == typeid)
                    this.filedPipelineType.Text = item.Name;
            }
        }

        private void SelClueCategory(string value)
        {
            // Values are compared with ordinal string equality. A null or unmatched value leaves
            // the field text unchanged.
            foreach (var item in commonSource.values)
            {
                if (item.Value == value)
                    this.filedFromBussinessTypeCode.Text = item.Name;
            }
        }
    }
}
