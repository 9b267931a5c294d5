// Stand-in for the Android device's screen and touch: what the Forms Android platform would show
// of the running app, as numbered text, and the user's taps and typing as commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Rg.Plugins.Popup.Services;
using TALVITIA.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALVITIA.StandIn.Host
{
    /// <summary>
    /// Starts the app on the stand-in device and drives it. One at a time per process (Forms and
    /// the app keep static state); dispose it before starting the next.
    /// </summary>
    public sealed class Screen : IDisposable
    {
        public const string DefaultApi = "http://127.0.0.1:5080/api/{0}";

        public const string Help = "tap N | type N text | pick N item | check N | refresh N | more N | tab N | back | answer accept|cancel|text|option | quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(100);
        static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

        /// <summary>A list item as the platform shows it.</summary>
        sealed class Row
        {
            public View List;
            public object Item;
            public int Index;
            public Cell Cell;
        }

        readonly UiLoop ui = new UiLoop();
        readonly List<object> dialogs = new List<object>();
        readonly List<object> controls = new List<object>();
        readonly List<string> lines = new List<string>();
        readonly List<object> tabs = new List<object>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        List<Page> shown = new List<Page>();
        StringBuilder text;
        string message;
        int errorMark, deviceMark, popupStart;
        bool disposed;

        /// <summary>True once the app has closed itself (INativeHelper.CloseApp).</summary>
        public bool Closed { get; private set; }

        /// <summary>Starts the app against the server at apiUrl ({0} = object name) and waits until it is idle.</summary>
        public Screen(string apiUrl = DefaultApi)
        {
            HttpWatch.Start();
            NativeHelper.Closed += OnClosed;
            ui.Invoke(() =>
            {
                Device.PlatformServices = new Platform(ui);
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<INativeHelper>(new NativeHelper());
                DependencyService.RegisterSingleton<IDisplayMetricsHelper>(new DisplayMetrics());
                Constants.ApiUrl = apiUrl;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => dialogs.Add(args));
                // A second start in the same process (a test's "next start"): the app registers
                // its routes again, and popups of the last run, and its handlers of their events,
                // are gone with its process.
                typeof(Routing).GetMethod("Clear", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                PopupNavigation.Instance.GetType().GetField("Popped", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(PopupNavigation.Instance, null);
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(false);
                }
                deviceMark = DeviceActions().Count;
                var app = new App();
                // As a renderer does: a new main page's shown tab is built once the UI thread is free
                // (even while the app awaits the server), not only when the app is idle.
                app.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                    {
                        ui.Post(_ => Guard(Displayed, null), null);
                    }
                };
                return true;
            });
            Settle();
        }

        /// <summary>Runs one command as the user would, waits until the app is idle and returns the screen.</summary>
        public string Run(string command)
        {
            command = command.Trim();
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            if (verb == "help")
            {
                return Help;
            }
            ui.Invoke(() =>
            {
                errorMark = ui.Errors.Count;
                deviceMark = DeviceActions().Count;
                try
                {
                    message = Closed ? "the app has closed" : Execute(verb, arg);
                }
                catch (Exception ex)
                {
                    message = "app error: " + ex.Message;
                }
                return true;
            });
            Settle();
            return Render();
        }

        /// <summary>The screen as it is now.</summary>
        public string Render() => ui.Invoke(Draw);

        /// <summary>Waits until the screen shows the text (timer-driven steps); false after ms.</summary>
        public bool WaitFor(string text, int ms = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            while (true)
            {
                ui.Invoke(() => Guard(SyncPages, false));
                if (Render().Contains(text))
                {
                    Settle();
                    return true;
                }
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>The number of the first control on the screen whose line contains the text; 0 if none.</summary>
        public int Number(string text)
        {
            Render();
            return lines.FindIndex(line => line.Contains(text)) + 1;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            NativeHelper.Closed -= OnClosed;
            ui.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                return true;
            });
            ui.Stop();
        }

        void OnClosed() => Closed = true;

        static IReadOnlyList<string> DeviceActions()
        {
            lock (Xamarin.Essentials.StandInDevice.Actions)
            {
                return Xamarin.Essentials.StandInDevice.Actions.ToArray();
            }
        }

        /// <summary>Waits for idle (10 s at most), then sends the page lifecycle; again while pages change.</summary>
        void Settle()
        {
            DateTime end = DateTime.UtcNow + MaxWait;
            do
            {
                while (DateTime.UtcNow < end && !(ui.IsIdle(Quiet, dialogs.Count > 0) && HttpWatch.IsIdle(Quiet)))
                {
                    Thread.Sleep(10);
                }
            }
            while (ui.Invoke(() => Guard(SyncPages, false)) && DateTime.UtcNow < end);
        }

        /// <summary>The page the phone shows: the Shell's presented page (its tab content created as a renderer would), or the top modal.</summary>
        static Page Displayed()
        {
            Page main = Application.Current?.MainPage;
            if (main is Shell shell)
            {
                ShellContent content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                if (content != null)
                {
                    ((IShellContentController)content).GetOrCreateContent();
                }
                return shell.CurrentPage ?? shell;
            }
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>Sends disappearing to pages no longer shown and appearing to pages now shown (popups included); true if any changed.</summary>
        bool SyncPages()
        {
            var now = new List<Page>();
            if (!Closed && Application.Current?.MainPage != null)
            {
                now.Add(Application.Current.MainPage);
                Page page = Displayed();
                now.Add(page);
                if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                {
                    now.Add(tabbed.CurrentPage);
                }
            }
            now = now.Concat(PopupNavigation.Instance.PopupStack).Distinct().ToList();
            bool changed = !now.SequenceEqual(shown);
            List<Page> old = shown;
            shown = now;
            foreach (Page page in old.Where(p => !now.Contains(p)).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (Page page in now.Where(p => !old.Contains(p)))
            {
                // As a renderer does: alerts a page raised before it was shown come out now.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            return changed;
        }

        string Draw()
        {
            text = new StringBuilder();
            controls.Clear();
            lines.Clear();
            tabs.Clear();
            if (message != null)
            {
                Line(0, "! " + message);
            }
            if (Closed)
            {
                Line(0, "(the app has closed)");
                return text.ToString();
            }
            Guard(() =>
            {
                Page page = Displayed();
                Line(0, "== " + page.Title + " ==");
                Toolbar(page);
                if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                {
                    Toolbar(tabbed.CurrentPage);
                }
                Walk(page, 0);
                Tabs(page);
                IReadOnlyList<Page> popups = PopupNavigation.Instance.PopupStack;
                popupStart = popups.Count > 0 ? controls.Count + 1 : 0;
                if (popups.Count > 0)
                {
                    Line(0, "-- popup --");
                    Walk(popups[popups.Count - 1], 0);
                }
                Dialog();
                return true;
            }, false);
            foreach (string action in DeviceActions().Skip(deviceMark))
            {
                Line(0, "device: " + action);
            }
            foreach (string error in ui.Errors.Skip(errorMark).Select(ex => ex.GetType().Name + ": " + ex.Message).Distinct())
            {
                Line(0, "! app error: " + error);
            }
            return text.ToString();
        }

        /// <summary>App code that throws while the platform builds or shows it is an app error on the screen, not the host's end.</summary>
        T Guard<T>(Func<T> func, T fallback)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                ui.Errors.Add(ex);
                Console.Error.WriteLine(ex);
                return fallback;
            }
        }

        void Line(int depth, string line)
        {
            text.Append(' ', 2 * depth).AppendLine(line);
        }

        void Add(object control, string description, int depth)
        {
            if (control is VisualElement visual && !visual.IsEnabled || control is MenuItem item && !item.IsEnabled)
            {
                description += " (disabled)";
            }
            controls.Add(control);
            lines.Add(description);
            Line(depth, "[" + controls.Count + "] " + description);
        }

        void Walk(Element element, int depth)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            bool tappable = element is View view && !(view is Button) && !(view is ImageButton)
                && view.GestureRecognizers.Any(g => g is TapGestureRecognizer);
            string leaf = Describe(element);
            if (leaf != null)
            {
                Add(element, tappable ? leaf + " (tap)" : leaf, depth);
                return;
            }
            if (tappable)
            {
                Add(element, "tap area", depth++);
            }
            switch (element)
            {
                case TabbedPage tabbed:
                    Walk(tabbed.CurrentPage, depth);
                    return;
                case ListView list:
                    ListRows(list, depth);
                    return;
                case ItemsView items:
                    ItemRows(items, depth);
                    return;
                case RefreshView refresh:
                    Add(refresh, refresh.IsRefreshing ? "refresh (refreshing)" : "refresh", depth);
                    Walk(refresh.Content, depth);
                    return;
                case SwipeView swipe:
                    Walk(swipe.Content, depth);
                    SwipeItems(swipe, depth);
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth);
            }
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return "label " + (label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                case Button button:
                    return "button " + button.Text;
                case ImageButton button:
                    return "image button " + Source(button.Source);
                case SearchBar search:
                    return "search " + Input(search.Text, search.Placeholder, false);
                case Entry entry:
                    return "entry " + Input(entry.Text, entry.Placeholder, entry.IsPassword);
                case Editor editor:
                    return "editor " + Input(editor.Text, editor.Placeholder, false);
                case Picker picker:
                    return "picker " + picker.Title + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)")
                        + " [" + string.Join(" | ", picker.Items) + "]";
                case DatePicker date:
                    return "date " + date.Date.ToString("yyyy-MM-dd");
                case Switch toggle:
                    return "switch " + (toggle.IsToggled ? "on" : "off");
                case CheckBox check:
                    return "check box " + (check.IsChecked ? "[x]" : "[ ]");
                case RadioButton radio:
                    return "radio " + (radio.IsChecked ? "(o) " : "( ) ") + radio.Content;
                case WebView web:
                    return "web " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource ? "(html)" : "");
                case Image image:
                    return "image " + Source(image.Source);
                case ActivityIndicator _:
                    return "activity indicator";
            }
            return null;
        }

        static string Input(string value, string placeholder, bool password)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "(" + placeholder + ")";
            }
            return password ? new string('*', value.Length) : value;
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return font.Glyph;
                case null:
                    return "(none)";
            }
            return "(" + source.GetType().Name + ")";
        }

        void Toolbar(Page page)
        {
            foreach (ToolbarItem item in page.ToolbarItems)
            {
                Add(item, "toolbar " + item.Text, 0);
            }
        }

        void ListRows(ListView list, int depth)
        {
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            Add(list, "list, " + cells.Count + " items" + (list.IsRefreshing ? " (refreshing)" : ""), depth);
            Walk(list.Header as View, depth + 1);
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                string cellText = cell is TextCell textCell ? " " + textCell.Text + " " + textCell.Detail : "";
                Add(new Row { List = list, Item = cell.BindingContext, Index = i, Cell = cell }, "item " + (i + 1) + cellText, depth + 1);
                Walk((cell as ViewCell)?.View, depth + 2);
            }
        }

        /// <summary>CollectionView rows are made as the Android renderer makes them: the list's own template, the item as BindingContext.</summary>
        void ItemRows(ItemsView list, int depth)
        {
            List<object> items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Add(list, "list, " + items.Count + " items", depth);
            Dictionary<object, View> views = itemViews.GetOrCreateValue(list);
            foreach (object gone in views.Keys.Where(key => !items.Contains(key)).ToList())
            {
                views.Remove(gone);
            }
            for (int i = 0; i < items.Count; i++)
            {
                object item = items[i];
                bool selected = list is SelectableItemsView selectable
                    && (selectable.SelectedItem == item || selectable.SelectedItems?.Contains(item) == true);
                if (!views.TryGetValue(item, out View view))
                {
                    views[item] = view = Guard(() => ItemView(list, item), null);
                }
                Add(new Row { List = list, Item = item, Index = i }, "item " + (i + 1) + (view == null ? " " + item : "") + (selected ? " (selected)" : ""), depth + 1);
                Walk(view, depth + 2);
            }
        }

        static View ItemView(ItemsView list, object item)
        {
            DataTemplate template = list.ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list);
            }
            object content = template?.CreateContent();
            View view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
            {
                view.BindingContext = item;
                view.Parent = list;
            }
            return view;
        }

        void SwipeItems(SwipeView swipe, int depth)
        {
            foreach (SwipeItems group in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems })
            {
                foreach (ISwipeItem item in group ?? Enumerable.Empty<ISwipeItem>())
                {
                    if (item is SwipeItem swipeItem && swipeItem.IsVisible)
                    {
                        Add(swipeItem, "swipe " + swipeItem.Text, depth);
                    }
                    else if (item is SwipeItemView itemView && itemView.IsVisible)
                    {
                        Add(itemView, "swipe", depth);
                        Walk(itemView.Content, depth + 1);
                    }
                }
            }
        }

        /// <summary>The tab bar: Shell tabs (when it has more than one and the page shows it) or a TabbedPage's tabs.</summary>
        void Tabs(Page page)
        {
            if (Application.Current.MainPage is Shell shell && shell.CurrentItem != null && Shell.GetTabBarIsVisible(page))
            {
                foreach (ShellSection section in ((IShellItemController)shell.CurrentItem).GetItems())
                {
                    tabs.Add(section);
                }
            }
            if (page is TabbedPage tabbed)
            {
                tabs.Clear();
                tabs.AddRange(tabbed.Children);
            }
            if (tabs.Count > 1)
            {
                Line(0, "tabs: " + string.Join("  ", tabs.Select((tab, i) => "[" + (i + 1) + "] " + TabTitle(tab))));
            }
            else
            {
                tabs.Clear();
            }
        }

        static string TabTitle(object tab)
        {
            bool current = tab is ShellSection section ? section.Parent is ShellItem item && item.CurrentItem == section
                : ((Page)tab).Parent is TabbedPage tabbed && tabbed.CurrentPage == tab;
            return (tab is ShellSection s ? s.Title : ((Page)tab).Title) + (current ? " *" : "");
        }

        void Dialog()
        {
            switch (dialogs.FirstOrDefault())
            {
                case AlertArguments alert:
                    Line(0, "-- alert: " + Join(alert.Title, alert.Message) + Button("accept", alert.Accept) + Button("cancel", alert.Cancel) + " --");
                    break;
                case ActionSheetArguments sheet:
                    Line(0, "-- action sheet: " + sheet.Title + string.Concat(sheet.Buttons.Select(b => " [" + b + "]"))
                        + Button("destruction", sheet.Destruction) + Button("cancel", sheet.Cancel) + " --");
                    break;
                case PromptArguments prompt:
                    Line(0, "-- prompt: " + Join(prompt.Title, prompt.Message) + " (" + prompt.Placeholder + ") " + prompt.InitialValue
                        + Button("accept", prompt.Accept) + Button("cancel", prompt.Cancel) + " --");
                    break;
            }
        }

        static string Join(string title, string body) => string.IsNullOrEmpty(title) ? body : title + ": " + body;

        static string Button(string role, string label) => label == null ? "" : " [" + role + ": " + label + "]";

        string Execute(string verb, string arg)
        {
            // An alert is modal: only an answer or the back button (which cancels it) gets through.
            if (dialogs.Count > 0 && verb != "answer" && verb != "quit")
            {
                return verb == "back" ? Answer("cancel") : "answer the alert first";
            }
            switch (verb)
            {
                case "back":
                    Back();
                    return null;
                case "answer":
                    return Answer(arg);
                case "quit":
                    return null;
                case "tap":
                case "type":
                case "pick":
                case "check":
                case "refresh":
                case "more":
                case "tab":
                    break;
                default:
                    return "unknown command; help lists them";
            }
            string[] parts = arg.Split(new[] { ' ' }, 2);
            string value = parts.Length > 1 ? parts[1] : "";
            List<object> targets = verb == "tab" ? tabs : controls;
            if (!int.TryParse(parts[0], out int n) || n < 1 || n > targets.Count)
            {
                return "no " + (verb == "tab" ? "tab " : "control ") + parts[0];
            }
            if (popupStart > 0 && (verb == "tab" || n < popupStart))
            {
                return "the popup covers that";
            }
            object target = targets[n - 1];
            if (target is VisualElement visual && !visual.IsEnabled || target is MenuItem menu && !menu.IsEnabled)
            {
                return "that is disabled";
            }
            switch (verb)
            {
                case "tap":
                    return Tap(target);
                case "type":
                    return Type(target, value);
                case "pick":
                    return Pick(target, value);
                case "check":
                    return Check(target);
                case "refresh":
                    return Refresh(target);
                case "more":
                    return More(target);
                default:
                    if (target is ShellSection section)
                    {
                        ((IShellItemController)section.Parent).ProposeSection(section, true);
                    }
                    else
                    {
                        ((TabbedPage)((Page)target).Parent).CurrentPage = (Page)target;
                    }
                    return null;
            }
        }

        static string Tap(object target)
        {
            switch (target)
            {
                case IButtonController button:
                    button.SendClicked();
                    return null;
                case SwipeItem swipe:
                    swipe.OnInvoked();
                    return null;
                case SwipeItemView swipeView:
                    swipeView.OnInvoked();
                    return null;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return null;
                case Row row when row.List is ListView list:
                    list.NotifyRowTapped(row.Index, row.Cell);
                    return null;
                case Row row when row.List is SelectableItemsView list:
                    if (list.SelectionMode == SelectionMode.Single)
                    {
                        list.SelectedItem = row.Item;
                    }
                    else if (list.SelectionMode == SelectionMode.Multiple && !list.SelectedItems.Remove(row.Item))
                    {
                        list.SelectedItems.Add(row.Item);
                    }
                    return null;
                case View view when view.GestureRecognizers.Any(g => g is TapGestureRecognizer):
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }
                    return null;
            }
            return "nothing to tap there";
        }

        /// <summary>
        /// Any text is set whatever the input's Keyboard is, unlike Android, where a numeric
        /// keyboard lets only digits be typed.
        /// </summary>
        static string Type(object target, string value)
        {
            if (!(target is InputView input) || input.IsReadOnly)
            {
                return "nothing to type into there";
            }
            // The Android keyboard stops at MaxLength.
            input.Text = value.Length > input.MaxLength ? value.Substring(0, input.MaxLength) : value;
            // Android's search view submits no empty text.
            if (input is SearchBar search && !string.IsNullOrEmpty(input.Text))
            {
                ((ISearchBarController)search).OnSearchButtonPressed();
            }
            return null;
        }

        static string Pick(object target, string value)
        {
            if (target is Picker picker)
            {
                int index = picker.Items.IndexOf(value);
                if (index < 0)
                {
                    return "no item " + value;
                }
                picker.SelectedIndex = index;
                return null;
            }
            if (target is DatePicker date)
            {
                if (!DateTime.TryParse(value, out DateTime day))
                {
                    return "not a date: " + value;
                }
                date.Date = day.Date;
                return null;
            }
            return "nothing to pick there";
        }

        static string Check(object target)
        {
            switch (target)
            {
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
            }
            return "nothing to check there";
        }

        static string Refresh(object target)
        {
            switch (target)
            {
                case RefreshView refresh:
                    refresh.IsRefreshing = true;
                    return null;
                case ListView list when list.IsPullToRefreshEnabled:
                    list.IsRefreshing = true;
                    list.SendRefreshing();
                    return null;
            }
            return "nothing to refresh there";
        }

        static string More(object target)
        {
            switch (target)
            {
                case ItemsView items when items.RemainingItemsThreshold >= 0:
                    items.SendRemainingItemsThresholdReached();
                    return null;
                case ListView list:
                    ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    if (cells.Count > 0)
                    {
                        // Only the last cell gets ItemAppearing in this stub, unlike Android,
                        // which raises it for each cell as it scrolls into view.
                        list.SendCellAppearing(cells[cells.Count - 1]);
                    }
                    return null;
            }
            return "that list loads no more";
        }

        /// <summary>Android's back button: the top popup, else the page's own handling or the Shell's back button behaviour, else back one page.</summary>
        static void Back()
        {
            IReadOnlyList<Page> popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                {
                    PopupNavigation.Instance.PopAsync();
                }
                return;
            }
            // When nothing takes the back press, this stub leaves the app as it is, unlike
            // Android, where an unhandled back press lets the activity finish.
            Page main = Application.Current.MainPage;
            Page page = Displayed();
            if (page.SendBackButtonPressed())
            {
                return;
            }
            if (main is Shell shell)
            {
                BackButtonBehavior behavior = Shell.GetBackButtonBehavior(page);
                ShellSection section = shell.CurrentItem?.CurrentItem;
                if (behavior?.Command != null)
                {
                    if (behavior.Command.CanExecute(behavior.CommandParameter))
                    {
                        behavior.Command.Execute(behavior.CommandParameter);
                    }
                }
                else if (section != null && (section.Stack.Count > 1 || section.Navigation.ModalStack.Count > 0))
                {
                    shell.GoToAsync("..");
                }
            }
            else if (main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
            }
        }

        string Answer(string value)
        {
            switch (dialogs.FirstOrDefault())
            {
                case AlertArguments alert:
                    if (alert.Accept != null && (value == "accept" || value == alert.Accept))
                    {
                        alert.SetResult(true);
                    }
                    else if (value == "cancel" || value == alert.Cancel || value == "accept")
                    {
                        alert.SetResult(false);
                    }
                    else
                    {
                        return "answer accept or cancel";
                    }
                    break;
                case ActionSheetArguments sheet:
                    value = value == "cancel" ? sheet.Cancel : value;
                    if (value != sheet.Cancel && value != sheet.Destruction && !sheet.Buttons.Contains(value))
                    {
                        return "no option " + value;
                    }
                    sheet.SetResult(value);
                    break;
                case PromptArguments prompt:
                    prompt.SetResult(value == "cancel" ? null : value == "accept" ? prompt.InitialValue ?? "" : value);
                    break;
                default:
                    return "nothing to answer";
            }
            dialogs.RemoveAt(0);
            return null;
        }
    }
}
