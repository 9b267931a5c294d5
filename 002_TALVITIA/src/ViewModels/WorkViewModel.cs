/*
 * Builds the sales work page: fills the gSalesMgr grid with a tile for each qualifying MA03
 * function from Constants.Funcs, and keeps the tiles' red count badges and a set of funnel totals
 * up to date from the server. The constructor computes AutoScale, wires the commands and builds
 * the menu; through LoadMenu it also triggers the first RefreshCount. OnAppearing repeats the
 * count refresh each time the page shows. Badges created in CreateButton are kept in two
 * dictionaries keyed by FuncId, so RefreshCount can change them later without rebuilding the grid.
 */
using TALVITIA.Core;
using TALVITIA.Models;
using TALVITIA.Services;
using TALVITIA.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace TALVITIA.ViewModels
{
    public class WorkViewModel : BaseViewModel
    {
        private bool tabBarIsVisible;
        private TALVITIAClient<TALVITIA.Models.Func> _client;
        private WorkPage _page;
        private float autoScale;
        /// <summary>
        /// Holds the badge label and circle for each tile, keyed by FuncId; only CreateButton fills
        /// them.
        /// </summary>
        private Dictionary<string, Label> taskCountDic;
        private Dictionary<string, Ellipse> taskCountEllipseDic;
        private int newCount;
        private int sendCount;
        private int clickCount;
        private int authCount;
        private double newRatio;
        private double sendRatio;
        private double clickRatio;
        private double authRatio;

        /// <summary>
        /// 是否显示tabBar （true:显示 false:隐藏）
        /// </summary>
        public bool TabBarIsVisible
        {
            get { return tabBarIsVisible; }
            set { SetProperty(ref tabBarIsVisible, value); }
        }
        public List<Func> Items { get; }
        public float AutoScale
        {
            get { return autoScale; }
            set { SetProperty(ref autoScale, value); }
        }
        public Command<Func> ItemTapped { get; }
        public Command<string> btnMyCollected { get; }
        public WorkViewModel(WorkPage page)
        {
            _page = page;
            Items = new List<Func>();
            _client = new TALVITIAClient<TALVITIA.Models.Func>("Func");
            Title = Constants.Funcs["MA03"].FuncName;
            taskCountDic = new Dictionary<string, Label>();
            taskCountEllipseDic = new Dictionary<string, Ellipse>();
            AutoScale = 1;
            // On Android screens no larger than 1080 by 1920, the scale is width over 1080; for
            // example, a width of 720 gives 0.667. Larger screens and other platforms stay at 1.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                var dm = DependencyService.Get<IDisplayMetricsHelper>();
                if (dm.GetWidth() <= 1080 && dm.GetHeight() <= 1920)
                {
                    AutoScale = dm.GetWidth() / 1080.0f;
                }
            }
            ItemTapped = new Command<Func>(OnItemSelected);
            btnMyCollected = new Command<string>(btnMyCollected_Clicked);

            // 获取功能菜单
            LoadMenu();
            WriteLog("MA03");
        }
        private async void btnMyCollected_Clicked(string state)
        {
            // Opens the clue page under function MA0302, passing the command parameter as the
            // CusState filter.
            await Shell.Current.GoToAsync($"CluePage?FuncId=MA0302&CusState={state}");
        }

        #region 功能菜单
        /// <summary>
        /// LoadMenu is async void and is not awaited by the constructor, so the count refresh at
        /// its end finishes after construction returns.
        /// </summary>
        private async void LoadMenu()
        {
            if (Constants.Funcs == null) return;

            // Keeps six-character ids containing MA03, except MA0303, sorted by id so the tiles
            // appear in id order.
            var funcs = Constants.Funcs.Values.Where(m => m.FuncId.Contains("MA03") && !m.FuncId.Contains("MA0303") && m.FuncId.Length == 6).OrderBy(r => r.FuncId).ToList();

            var col = 0;
            var row = 0;
            Grid grid = _page.FindByName("gSalesMgr") as Grid;
            foreach (Func item in funcs)
            {
                CreateButton(grid, item, col, row);
                col++;
                // Tiles fill four columns and then wrap: six functions land at (0,0) through
                // (3,0), then at (0,1) and (1,1).
                if (col == 4)
                {
                    col = 0;
                    row++;
                }
            }
            await RefreshCount();
        }

        private void CreateButton(Grid grid, Func item, int col, int row)
        {
            // Insets the badge from the cell's right edge by half of a quarter of the page width,
            // minus 32. For example, a page 400 wide gives 400*0.25/2-32 = 18.
            double badgeRightMargin = Application.Current.MainPage.Width * 0.25 / 2 - 32;
            Ellipse ellipse = new Ellipse
            {
                Fill = Color.Red,
                WidthRequest = 13,
                HeightRequest = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = new Thickness(0, 7, badgeRightMargin, 0)
            };
            Label badgeLabel = new Label
            {
                Text = item.TaskCount.ToString(),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 13,
                HeightRequest = 13,
                FontSize = 8,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                Margin = new Thickness(0, 7, badgeRightMargin, 0)
            };
            // The circle and number show only for a positive initial TaskCount; RefreshCount
            // changes this later for the functions it counts.
            if (item.TaskCount > 0)
            {
                ellipse.IsVisible = true;
                badgeLabel.IsVisible = true;
            }
            StackLayout sl = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            Image img = new Image
            {
                Source = item.FuncIcon,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40
            };
            Label btnLabel = new Label
            {
                Text = item.FuncName,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 13
            };
            TapGestureRecognizer tapGesture = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = ItemTapped,
                CommandParameter = item
            };

            sl.Children.Add(img);
            sl.Children.Add(btnLabel);
            sl.GestureRecognizers.Add(tapGesture);

            Frame mainFrame = new Frame
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 15,
                HasShadow = false,
                BackgroundColor = Color.FromHex("#fff4e1"),
                Content = sl
            };
            // Dictionary.Add throws on a FuncId already present, so each function may get only one
            // tile per view model.
            taskCountDic.Add(item.FuncId, badgeLabel);
            taskCountEllipseDic.Add(item.FuncId, ellipse);
            // Frame, circle and label share one grid cell. Because the label is added last it
            // draws over the circle, which draws over the tile.
            grid.Children.Add(mainFrame, col, row);
            grid.Children.Add(ellipse, col, row);
            grid.Children.Add(badgeLabel, col, row);
        }

        async void OnItemSelected(Func func)
        {
            if (func == null)
            {
                return;
            }
            // The target route comes from the function's PageUrl and receives the function's
            // FuncId as a query value.
            await Shell.Current.GoToAsync($"{func.PageUrl}?FuncId={func.FuncId}");
        }
        #endregion

        #region 数量计算和显示
        public int NewCount
        {
            get { return newCount; }
            set { SetProperty(ref newCount, value); }
        }
        public int SendCount
        {
            get { return sendCount; }
            set { SetProperty(ref sendCount, value); }
        }
        public int ClickCount
        {
            get { return clickCount; }
            set { SetProperty(ref clickCount, value); }
        }
        public int AuthCount
        {
            get { return authCount; }
            set { SetProperty(ref authCount, value); }
        }
        public double NewRatio
        {
            get { return newRatio; }
            set { SetProperty(ref newRatio, value); }
        }
        public double SendRatio
        {
            get { return sendRatio; }
            set { SetProperty(ref sendRatio, value); }
        }
        public double ClickRatio
        {
            get { return clickRatio; }
            set { SetProperty(ref clickRatio, value); }
        }
        public double AuthRatio
        {
            get { return authRatio; }
            set { SetProperty(ref authRatio, value); }
        }
        /// <summary>
        /// Fetches per-state customer counts and turns them into cumulative funnel totals, then
        /// updates two task badges. Any error, including a list with fewer than six entries, goes
        /// to ExceptionHelper and skips the updates that follow it.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshCount()
        {
            try
            {
                TALVITIAClient<TALVITIA.Models.Customer> client = new TALVITIAClient<Customer>("Customer");
                List<int> list = await client.GetStateCount();
                // Each stage counts customers in that state or any later one. For counts
                // [10,5,4,3,2,1], New is 25, Send 10, Click 6 and Auth 3.
                NewCount = list[0] + list[1] + list[2] + list[3] + list[4] + list[5];
                SendCount = list[2] + list[3] + list[4] + list[5];
                ClickCount = list[3] + list[4] + list[5];
                AuthCount = list[4] + list[5];

                // The ratios are shares of NewCount, so NewRatio is fixed at 1, and the example
                // gives 0.4, 0.24 and 0.12. With no customers all ratios are 0 instead of dividing
                // by zero.
                NewRatio = 1;
                if (NewCount == 0)
                {
                    SendRatio = 0;
                    ClickRatio = 0;
                    AuthRatio = 0;
                }
                else
                {
                    SendRatio = (double)SendCount / (double)(NewCount);
                    ClickRatio = (double)ClickCount / (double)(NewCount);
                    AuthRatio = (double)AuthCount / (double)(NewCount);
                }

                // The count for state 0 drives the MA0302 badge. The shared TaskCount in
                // Constants.Funcs is updated, and so are the tile's label and circle if the tile
                // exists.
                var taskCount = await client.GetCount(0);
                if (Constants.Funcs.ContainsKey("MA0302"))
                {
                    Constants.Funcs["MA0302"].TaskCount = taskCount;
                    if (taskCountDic.ContainsKey("MA0302"))
                    {
                        taskCountDic["MA0302"].Text = taskCount.ToString();
                        if (taskCount > 0)
                        {
                            taskCountEllipseDic["MA0302"].IsVisible = true;
                            taskCountDic["MA0302"].IsVisible = true;
                        }
                        else
                        {
                            taskCountEllipseDic["MA0302"].IsVisible = false;
                            taskCountDic["MA0302"].IsVisible = false;
                        }
                    }
                }
                // The state 4 count goes to MA0303. Because LoadMenu builds no MA0303 tile, only
                // its shared TaskCount changes here.
                taskCount = await client.GetCount(4);
                if (Constants.Funcs.ContainsKey("MA0303"))
                {
                    Constants.Funcs["MA0303"].TaskCount = taskCount;
                    if (taskCountDic.ContainsKey("MA0303"))
                    {
                        taskCountDic["MA0303"].Text = taskCount.ToString();
                        if (taskCount > 0)
                        {
                            taskCountEllipseDic["MA0303"].IsVisible = true;
                            taskCountDic["MA0303"].IsVisible = true;
                        }
                        else
                        {
                            taskCountEllipseDic["MA0303"].IsVisible = false;
                            taskCountDic["MA0303"].IsVisible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandlingExceptions(ex);
            }
        }
        #endregion

        /// <summary>
        /// Runs whenever the page appears: shows the tab bar and re-fetches the counts. It is async
        /// void, so callers do not wait for the refresh.
        /// </summary>
        public async void OnAppearing()
        {
            TabBarIsVisible = true;
            await RefreshCount();
        }
    }
}
