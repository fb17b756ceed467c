// Stand-in for the phone's screen (the renderers of Xamarin.Forms.Platform.Android). After every
// step it prints the page on top as text: its title, tabs, labels, entries, buttons (with
// "(disabled)"), switches, check boxes, list rows with their texts and buttons, web views with the
// text of the loaded page, map pins, a pending alert or action sheet and an open popup. It takes
// the rider's commands, one per line:
//   menu                          opens the flyout menu (its header and items)
//   go <route | menu title>       a flyout item by its title, else Shell.GoToAsync(route)
//   tap <text | AutomationId | x:Name>
//                                 a button, tappable label, list row, tab, web link, toolbar or
//                                 (with the menu open) menu item
//   enter <name> <text>           types into an entry or editor (x:Name, AutomationId, placeholder
//                                 or its number #n on the screen), or sets a slider
//   toggle <name>                 a switch or check box (x:Name, AutomationId or the label before it)
//   item <n> [tap <text> | toggle [<name>]]
//                                 the n-th list row: taps it, a button in it, or its switch
//   pin <tag | label>             clicks a map pin
//   swipe                         the rider's swipe to the next page of a carousel
//   invoke <method> <argument>    calls the activity's method exported under that name
//                                 ([Java.Interop.Export]) with the argument, as a test driver's
//                                 backdoor does
//   answer <button | text>        answers the alert, action sheet or prompt; taps a popup's button
//   location <lat> <lon>          moves the phone
//   offline | online              switches the phone's network
//   gps off | gps on              switches the phone's GPS
//   back                          the back key (closes the app on its first page)
//   wait <seconds>                lets timers and background work run
//   quit                          closes the app; so does the end of the input
// An empty line prints the screen again. After each command the app's work on the main thread runs
// until it is idle (at most SCREEN_IDLE_SECONDS, default 30) before the screen is printed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Drives a loaded Xamarin.Forms app from typed commands and prints its top page as text in
    /// place of the Android renderers. Run reads input on a background thread into a queue and
    /// posts an empty action to the main loop for each line to wake it; each command then goes to
    /// Execute, which parses the verb and, for most verbs, rebuilds the screen with Build so that
    /// Find can match a target by name, AutomationId or text before Act or Enter drives that
    /// element. Build and Find share one walk over the shown pages, so a target is found only where
    /// that walk would print it. While an alert, action sheet or prompt waits, Execute accepts only
    /// the verbs in idleCommands. After every command RunUntilIdle pumps the main loop, and IsBusy,
    /// called during that pumping, raises Appearing and Disappearing, syncs web views and drops
    /// finished tracked tasks, printing those that failed.
    /// </summary>
    public sealed class TextScreen
    {
        private static TextWriter output;
        private readonly List<object> dialogs = new List<object>();
        private readonly List<Task> tasks = new List<Task>();
        private readonly WebPages web = new WebPages();
        private readonly ConditionalWeakTable<object, View> itemViews = new ConditionalWeakTable<object, View>();
        private List<Page> shown = new List<Page>();
        private Application loaded;
        private bool isMenuOpen;
        private bool isAttached;

        private TextScreen()
        {
        }

        public static TextScreen Current { get; } = new TextScreen();

        /// <summary>Where the screen writes: standard output unless a test sets another writer.</summary>
        public static TextWriter Out
        {
            get => output ?? Console.Out;
            set => output = value;
        }

        /// <summary>How long the screen waits at most for the app to become idle.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(
            double.TryParse(Environment.GetEnvironmentVariable("SCREEN_IDLE_SECONDS"), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) ? seconds : 30);

        public Application Application => loaded ?? Application.Current;

        public bool HasQuit { get; private set; }

        internal global::Android.App.Activity Activity { get; set; }

        public static void Print(string text)
        {
            var writer = Out;
            lock (writer)
            {
                writer.WriteLine(text);
            }
        }

        public void Quit() => HasQuit = true;

        internal void Load(Application application) => loaded = application;

        /// <summary>A fresh screen for a test: no alerts, popups, menu or loaded app left from before.</summary>
        internal void Reset()
        {
            lock (dialogs) dialogs.Clear();
            tasks.Clear();
            shown = new List<Page>();
            loaded = null;
            isMenuOpen = false;
            HasQuit = false;
            foreach (var popup in BasePopup.OpenPopups)
            {
                popup.LightDismiss();
            }
        }

        internal void Attach()
        {
            if (isAttached)
            {
                return;
            }
            isAttached = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, args) => AddDialog(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, args) => AddDialog(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, args) => AddDialog(args));
        }

        private void AddDialog(object args)
        {
            lock (dialogs) dialogs.Add(args);
        }

        private object PendingDialog
        {
            get { lock (dialogs) return dialogs.FirstOrDefault(); }
        }

        #region running

        /// <summary>Reads commands until quit or the end of the input, printing the screen after each.</summary>
        public int Run(TextReader input, bool echo)
        {
            var loop = MainLoop.Current;
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                    loop.Post(() => { });
                }
                lines.CompleteAdding();
                loop.Post(() => { });
            }) { IsBackground = true, Name = "screen input" }.Start();

            if (!RunUntilIdle())
            {
                Print("(the app is still busy)");
            }
            Print(Render());
            while (!HasQuit)
            {
                if (!echo)
                {
                    Out.Write("> ");
                    Out.Flush();
                }
                string command;
                while (!lines.TryTake(out command))
                {
                    if (lines.IsCompleted)
                    {
                        return 0;
                    }
                    loop.RunPending();
                    loop.WaitForWork(TimeSpan.FromMilliseconds(100));
                }
                if (echo)
                {
                    Print("> " + command);
                }
                Execute(command);
                if (Activity?.IsFinishing == true)
                {
                    Quit();
                }
                if (!HasQuit)
                {
                    Print(Render());
                }
            }
            return 0;
        }

        /// <summary>Runs the app's work on the main thread until it is idle; false if it was still busy.</summary>
        public bool RunUntilIdle() => RunUntilIdle(IdleTimeout);

        public bool RunUntilIdle(TimeSpan maxTime)
        {
            var loop = MainLoop.Current ?? throw new InvalidOperationException("Call Forms.Init() first.");
            return loop.RunUntilIdle(maxTime, IsBusy, () => PendingDialog != null || BasePopup.OpenPopups.Count > 0);
        }

        private bool IsBusy()
        {
            UpdateShown();
            var roots = ShownChain().Cast<Element>().Concat(BasePopup.OpenPopups);
            foreach (var view in roots.SelectMany(Tree).OfType<WebView>())
            {
                web.Sync(view);
            }
            foreach (var task in tasks.Where(t => t.IsCompleted).ToList())
            {
                tasks.Remove(task);
                if (task.IsFaulted)
                {
                    Print($"Failed: {task.Exception.GetBaseException().Message}");
                }
            }
            return web.IsLoading || tasks.Count > 0;
        }

        private void Track(Task task) => tasks.Add(task);

        /// <summary>The pages shown, from the main (or top modal) page to the innermost one.</summary>
        private List<Page> ShownChain()
        {
            var chain = new List<Page>();
            var root = Application?.MainPage;
            if (root == null)
            {
                return chain;
            }
            Page page = root.Navigation.ModalStack.LastOrDefault(p => p != null) ?? root;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page switch
                {
                    // A Shell page's content is made when it is first shown, as its renderer does.
                    Shell shell => shell.CurrentPage ?? ((IShellContentController)shell.CurrentItem?.CurrentItem?.CurrentItem)?.GetOrCreateContent(),
                    NavigationPage navigation => navigation.CurrentPage,
                    FlyoutPage flyout => flyout.Detail,
                    TabbedPage tabbed => tabbed.CurrentPage,
                    CarouselPage carousel => carousel.CurrentPage,
                    _ => null
                };
            }
            return chain;
        }

        /// <summary>What a renderer does: pages that came on screen appear, pages that left disappear.</summary>
        private void UpdateShown()
        {
            var chain = ShownChain();
            foreach (var page in Enumerable.Reverse(shown).Where(p => !chain.Contains(p)).ToList())
            {
                page.SendDisappearing();
            }
            var before = shown;
            shown = chain;
            foreach (var page in chain.Where(p => !before.Contains(p)))
            {
                ((IVisualElementController)page).IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            IEnumerable<Element> children = element switch
            {
                ContentPage page => new Element[] { page.Content },
                TabbedPage tabbed => tabbed.Children,
                CarouselPage carousel => carousel.Children,
                ScrollView scroll => new Element[] { scroll.Content },
                ContentView content => new Element[] { content.Content },
                Layout layout => ((ILayoutController)layout).Children,
                ViewCell cell => new Element[] { cell.View },
                BasePopup popup => new Element[] { popup.Content },
                _ => Array.Empty<Element>()
            };
            return children.Where(c => c != null);
        }

        private static IEnumerable<Element> Tree(Element element)
            => new[] { element }.Concat(Children(element).SelectMany(Tree));

        #endregion

        #region the screen's text

        private sealed class Target
        {
            public string Kind;
            public Element Element;
            public string Text = "";
            public string Name;
            public bool Enabled = true;
            public int Item;
            public bool InPopup;
            public object Data;
        }

        private sealed class Screen
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Target> Targets = new List<Target>();
            public readonly Dictionary<Element, string> Names = new Dictionary<Element, string>();
            public int Items;
            public int Inputs;
            public string LastLabel;
            public bool InPopup;
        }

        /// <summary>The screen as text.</summary>
        public string Render() => string.Join(Environment.NewLine, Build().Lines);

        private Screen Build()
        {
            var screen = new Screen();
            var chain = ShownChain();
            if (chain.Count == 0)
            {
                screen.Lines.Add("(no page)");
                return screen;
            }
            var top = chain.Last();
            var tabs = chain.LastOrDefault(p => p is TabbedPage || p is CarouselPage);
            var shell = chain.OfType<Shell>().FirstOrDefault();
            string title = new[] { tabs?.Title, top.Title, shell?.CurrentItem?.CurrentItem?.CurrentItem?.Title, top.GetType().Name }
                .First(t => !string.IsNullOrEmpty(t));
            screen.Lines.Add($"=== {title} ===");
            if (tabs != null)
            {
                var pages = Children(tabs).Cast<Page>().ToList();
                screen.Lines.Add("Tabs: " + string.Join(" | ", pages.Select(p => p == top ? $"[{p.Title}]" : p.Title)));
                screen.Targets.AddRange(pages.Select(p => new Target { Kind = "tab", Element = p, Text = p.Title ?? "", Data = tabs }));
            }
            foreach (var page in chain)
            {
                AddNames(screen, page);
            }
            foreach (var item in top.ToolbarItems)
            {
                screen.Lines.Add($"[Toolbar: {item.Text}]");
                screen.Targets.Add(new Target { Kind = "toolbar", Element = item, Text = item.Text, Enabled = item.IsEnabled });
            }
            Walk(screen, top is ContentPage content ? content.Content : top, "", top.IsEnabled, 0);
            if (isMenuOpen && shell != null)
            {
                screen.Lines.Add("--- Menu ---");
                if (shell.FlyoutHeader is View header)
                {
                    Walk(screen, header, "  ", true, 0);
                }
                foreach (var item in FlyoutItems(shell))
                {
                    bool isCurrent = item == shell.CurrentItem || item == shell.CurrentItem?.CurrentItem || item == shell.CurrentItem?.CurrentItem?.CurrentItem;
                    screen.Lines.Add($"  {(isCurrent ? "*" : "-")} {TitleOf(item)}");
                    screen.Targets.Add(new Target { Kind = "flyout", Element = item, Text = TitleOf(item), Data = shell });
                }
            }
            foreach (var popup in BasePopup.OpenPopups)
            {
                screen.Lines.Add("+-- Popup --");
                screen.InPopup = true;
                AddNames(screen, popup);
                Walk(screen, popup.Content, "| ", popup.IsEnabled, 0);
            }
            switch (PendingDialog)
            {
                case AlertArguments alert:
                    screen.Lines.Add($"+-- Alert: {alert.Title}");
                    screen.Lines.AddRange((alert.Message ?? "").Split('\n').Select(l => "| " + l.TrimEnd('\r')));
                    screen.Lines.Add("| answer: " + string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
                    break;
                case ActionSheetArguments sheet:
                    screen.Lines.Add($"+-- Choose: {sheet.Title}");
                    screen.Lines.Add("| answer: " + string.Join(" / ", sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null)));
                    break;
                case PromptArguments prompt:
                    screen.Lines.Add($"+-- Prompt: {prompt.Title}");
                    screen.Lines.Add("| " + prompt.Message);
                    screen.Lines.Add($"| answer <text> ({prompt.Accept}) / answer {prompt.Cancel}");
                    break;
            }
            return screen;
        }

        private void Walk(Screen screen, Element element, string prefix, bool enabled, int item)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            enabled &= (element as VisualElement)?.IsEnabled ?? (element as Cell)?.IsEnabled ?? true;
            AddNames(screen, element);
            screen.Names.TryGetValue(element, out string name);
            name ??= string.IsNullOrEmpty(element.AutomationId) ? null : element.AutomationId;
            string disabled = enabled ? "" : " (disabled)";
            string Named(string kind) => name == null ? kind : $"{kind} {name}";
            void Line(string text) => screen.Lines.Add(prefix + text);
            void Add(string kind, string text, object data = null) => screen.Targets.Add(new Target
            {
                Kind = kind, Element = element, Text = text ?? "", Name = name, Enabled = enabled, Item = item, InPopup = screen.InPopup, Data = data
            });
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

            switch (element)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (label.TextType == TextType.Html && text != null)
                    {
                        text = WebPages.ToText(text, null, null);
                    }
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return;
                    }
                    var lines = text.Replace("\r", "").Split('\n');
                    foreach (string line in lines.Take(lines.Length - 1))
                    {
                        Line(line);
                    }
                    Line(lines.Last() + (tap != null ? " [tap]" : ""));
                    screen.LastLabel = text.Trim();
                    if (tap != null)
                    {
                        Add("tap", text.Trim(), tap);
                    }
                    return;
                case Button button:
                    Line($"[Button: {button.Text ?? name}]{disabled}");
                    Add("button", button.Text);
                    return;
                case ImageButton imageButton:
                    Line($"[ImageButton: {name}]{disabled}");
                    Add("button", name);
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    string number = "#" + ++screen.Inputs;
                    string value = input is Entry entry && entry.IsPassword ? new string('*', (input.Text ?? "").Length) : input.Text ?? "";
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    Line($"[{input.GetType().Name} {name ?? number}: \"{value}\"{(string.IsNullOrEmpty(placeholder) ? "" : $" ({placeholder})")}]{disabled}");
                    Add("entry", placeholder, number);
                    return;
                case Slider slider:
                    Line($"[Slider {name ?? screen.LastLabel}: {slider.Value:0.##} ({slider.Minimum:0.##} to {slider.Maximum:0.##})]{disabled}");
                    Add("entry", screen.LastLabel, "#" + ++screen.Inputs);
                    return;
                case Switch @switch:
                    Line($"[Switch {name ?? screen.LastLabel}: {(@switch.IsToggled ? "on" : "off")}]{disabled}");
                    Add("toggle", screen.LastLabel);
                    return;
                case CheckBox checkBox:
                    Line($"[CheckBox {name ?? screen.LastLabel}: {(checkBox.IsChecked ? "checked" : "unchecked")}]{disabled}");
                    Add("toggle", screen.LastLabel);
                    return;
                case ProgressBar progress:
                    Line($"[Progress {progress.Progress:P0}]");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line("[Busy]");
                    }
                    return;
                case Image image:
                    if (image.Source is FileImageSource file)
                    {
                        Line($"[Image: {file.File}]");
                    }
                    return;
                case WebView webView:
                    var page = web.Get(webView);
                    Line($"[{Named("WebView")}: {page.Url ?? (page.Lines.Count > 0 ? "HTML" : "(empty)")}]");
                    foreach (string line in page.Lines)
                    {
                        Line("  | " + line);
                    }
                    foreach (var link in page.Links)
                    {
                        Add("link", link.Text, link.Url);
                    }
                    return;
                case Map map:
                    var pins = map.Pins.Where(p => p.IsVisible).ToList();
                    var region = map.VisibleRegion;
                    Line($"[{Named("Map")}: {pins.Count} pin(s){(region == null ? "" : $" around {region.Center} within {region.Radius.Kilometers:0.#} km")}]{disabled}");
                    foreach (var pin in pins)
                    {
                        Line($"  pin {pin.Tag}: {pin.Label} ({IconText(pin.Icon)})");
                        Add("pin", pin.Tag?.ToString(), pin);
                        screen.Targets.Last().Name = pin.Label;
                    }
                    return;
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    Line($"[{Named("List")}: {cells.Count} item(s)]{disabled}");
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        WalkItem(screen, cell, prefix, enabled && cell.IsEnabled, new Target { Kind = "row", Element = cell, Data = (list, i) });
                    }
                    return;
                case ItemsView items:
                    var sources = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    Line($"[{Named("List")}: {sources.Count} item(s)]{disabled}");
                    foreach (var source in sources)
                    {
                        WalkItem(screen, ItemView(items, source), prefix, enabled, new Target { Kind = "select", Element = items, Data = source });
                    }
                    return;
            }
            if (element is TextCell textCell)
            {
                Line(textCell.Text);
                if (!string.IsNullOrEmpty(textCell.Detail))
                {
                    Line(textCell.Detail);
                }
                return;
            }
            if (element is SwitchCell switchCell)
            {
                Line($"[Switch {switchCell.Text}: {(switchCell.On ? "on" : "off")}]{disabled}");
                Add("toggle", switchCell.Text);
                return;
            }
            if (tap != null)
            {
                Line("[tap area:]");
                Add("tap", string.Join(" ", Tree(element).OfType<Label>().Select(l => l.Text)), tap);
            }
            foreach (var child in Children(element))
            {
                Walk(screen, child, prefix, enabled, item);
            }
        }

        /// <summary>One list row: its lines numbered n, and a target that taps the row.</summary>
        private void WalkItem(Screen screen, Element content, string prefix, bool enabled, Target row)
        {
            int n = ++screen.Items;
            string marker = $"{n}.".PadLeft(4) + " ";
            int start = screen.Lines.Count;
            screen.LastLabel = null;
            Walk(screen, content, prefix + new string(' ', marker.Length), enabled, n);
            if (screen.Lines.Count == start)
            {
                screen.Lines.Add(prefix + marker + content?.BindingContext);
            }
            else
            {
                screen.Lines[start] = prefix + marker + screen.Lines[start].Substring(prefix.Length + marker.Length);
            }
            row.Item = n;
            row.Enabled = enabled;
            row.InPopup = screen.InPopup;
            row.Text = string.Join("\n", screen.Lines.Skip(start).Select(l => l.Substring(prefix.Length + marker.Length)).Where(l => !l.StartsWith("[")));
            screen.Targets.Add(row);
        }

        /// <summary>A CollectionView's item made from its template, kept while the item lives.</summary>
        private View ItemView(ItemsView items, object item)
        {
            if (item == null || item.GetType().IsValueType || item is string)
            {
                return new Label { Text = item?.ToString() };
            }
            return itemViews.GetValue(item, _ =>
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var content = template?.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                view.Parent = items;
                return view;
            });
        }

        private static readonly ConditionalWeakTable<Type, FieldInfo[]> nameFields = new ConditionalWeakTable<Type, FieldInfo[]>();

        /// <summary>The x:Name fields of an element whose class was written in XAML.</summary>
        private static void AddNames(Screen screen, Element element)
        {
            var fields = nameFields.GetValue(element.GetType(), type =>
            {
                var found = new List<FieldInfo>();
                for (var t = type; t != null && !t.Assembly.GetName().Name.StartsWith("Xamarin."); t = t.BaseType)
                {
                    found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && !f.Name.Contains('<')));
                }
                return found.ToArray();
            });
            foreach (var field in fields)
            {
                if (field.GetValue(element) is Element named && !screen.Names.ContainsKey(named))
                {
                    screen.Names[named] = field.Name;
                }
            }
        }

        private static List<Element> FlyoutItems(Shell shell)
            => ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g)
                .Where(e => !(e is BaseShellItem item) || (item.IsVisible && item.FlyoutItemIsVisible)).ToList();

        private static string TitleOf(Element element) => (element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text ?? "";

        private static string IconText(BitmapDescriptor icon)
        {
            if (icon == null)
            {
                return "default marker";
            }
            if (icon.BundleName != null)
            {
                return icon.BundleName;
            }
            var named = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == icon.Color);
            return "marker " + (named?.Name ?? icon.Color.ToHex());
        }

        #endregion

        #region commands

        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }

        private static readonly string[] idleCommands = { "", "answer", "back", "wait", "quit", "location", "offline", "online", "gps" };

        /// <summary>Runs one typed command, then the app until it is idle.</summary>
        public void Execute(string command)
        {
            command = command?.Trim() ?? "";
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            bool wasMenuOpen = isMenuOpen;
            isMenuOpen = false;
            try
            {
                if (PendingDialog != null && !idleCommands.Contains(verb))
                {
                    throw new CommandException("An alert waits for an answer: answer <button>.");
                }
                switch (verb)
                {
                    case "":
                        isMenuOpen = wasMenuOpen;
                        break;
                    case "menu":
                        isMenuOpen = ShownChain().OfType<Shell>().Any() ? true : throw new CommandException("This page has no menu.");
                        break;
                    case "go":
                        Go(rest);
                        break;
                    case "tap":
                        Act(Find(rest, null, wasMenuOpen, "button", "tap", "row", "select", "tab", "link", "toolbar", "flyout"));
                        break;
                    case "enter":
                        int split = rest.IndexOf(' ');
                        Enter(Find(split < 0 ? rest : rest.Substring(0, split), null, false, "entry"), split < 0 ? "" : rest.Substring(split + 1));
                        break;
                    case "toggle":
                        Act(Find(rest, null, false, "toggle"));
                        break;
                    case "item":
                        Item(rest);
                        break;
                    case "pin":
                        Act(Find(rest, null, false, "pin"));
                        break;
                    case "swipe":
                        Swipe();
                        break;
                    case "invoke":
                        Invoke(rest);
                        break;
                    case "answer":
                        Answer(rest);
                        break;
                    case "location":
                        SetLocation(rest);
                        break;
                    case "offline":
                    case "online":
                        CrossConnectivity.SetIsConnected(verb == "online");
                        Print($"The phone is {verb}.");
                        break;
                    case "gps":
                        global::Android.Locations.LocationManager.SetGpsEnabled(rest.ToLowerInvariant() != "off");
                        Print($"GPS is {(rest.ToLowerInvariant() == "off" ? "off" : "on")}.");
                        break;
                    case "back":
                        if (Activity != null)
                        {
                            Activity.OnBackPressed();
                        }
                        else
                        {
                            GoBack();
                        }
                        if (Activity?.IsFinishing == true)
                        {
                            Print("The app was closed with the back key.");
                        }
                        break;
                    case "wait":
                        double seconds = double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : throw new CommandException("wait <seconds>");
                        MainLoop.Current.RunFor(TimeSpan.FromSeconds(seconds));
                        break;
                    case "quit":
                        Quit();
                        return;
                    default:
                        throw new CommandException($"Unknown command \"{verb}\". Commands: menu, go, tap, enter, toggle, item, pin, swipe, invoke, answer, location, offline, online, gps, back, wait, quit.");
                }
            }
            catch (CommandException e)
            {
                Print(e.Message);
            }
            if (!RunUntilIdle())
            {
                Print("(the app is still busy)");
            }
        }

        /// <summary>The first target on screen named so: by its text, x:Name or AutomationId, else by part of its text.</summary>
        private Target Find(string what, int? item, bool withMenu, params string[] kinds)
        {
            var screen = Build();
            bool popupOpen = BasePopup.OpenPopups.Count > 0;
            var targets = screen.Targets.Where(t => kinds.Contains(t.Kind) && t.InPopup == popupOpen && (item == null || t.Item == item) && (withMenu || t.Kind != "flyout")).ToList();
            if (item != null && string.IsNullOrEmpty(what))
            {
                return targets.FirstOrDefault() ?? throw new CommandException($"Nothing in item {item} to {string.Join("/", kinds)}.");
            }
            bool Is(string a) => a != null && string.Equals(a.Trim(), what, StringComparison.OrdinalIgnoreCase);
            return targets.FirstOrDefault(t => Is(t.Name) || Is(t.Element?.AutomationId) || Is(t.Data as string) || t.Text.Split('\n').Any(Is))
                ?? targets.FirstOrDefault(t => what.Length > 0 && t.Text.Contains(what, StringComparison.OrdinalIgnoreCase))
                ?? throw new CommandException(popupOpen ? $"Not in the open popup: {what} (answer <button> or back)" : $"Not on the screen: {what}");
        }

        private void Act(Target target)
        {
            if (!target.Enabled)
            {
                throw new CommandException($"\"{target.Text.Split('\n')[0]}\" is disabled.");
            }
            switch (target.Kind)
            {
                case "button":
                    ((IButtonController)target.Element).SendClicked();
                    break;
                case "tap":
                    ((TapGestureRecognizer)target.Data).SendTapped((View)target.Element);
                    break;
                case "row":
                    var (list, index) = ((ListView, int))target.Data;
                    ((IListViewController)list).NotifyRowTapped(index, (Cell)target.Element);
                    break;
                case "select":
                    ((SelectableItemsView)target.Element).SelectedItem = target.Data;
                    break;
                case "tab":
                    if (target.Data is TabbedPage tabbed)
                    {
                        tabbed.CurrentPage = (Page)target.Element;
                    }
                    else
                    {
                        ((CarouselPage)target.Data).CurrentPage = (ContentPage)target.Element;
                    }
                    break;
                case "link":
                    web.Follow((WebView)target.Element, (string)target.Data);
                    break;
                case "toolbar":
                    ((IMenuItemController)target.Element).Activate();
                    break;
                case "flyout":
                    ((IShellController)target.Data).OnFlyoutItemSelected(target.Element);
                    break;
                case "toggle":
                    switch (target.Element)
                    {
                        case Switch @switch:
                            @switch.IsToggled = !@switch.IsToggled;
                            break;
                        case CheckBox checkBox:
                            checkBox.IsChecked = !checkBox.IsChecked;
                            break;
                        case SwitchCell cell:
                            cell.On = !cell.On;
                            break;
                    }
                    break;
                case "pin":
                    ((Map)target.Element).SendPinClicked((Pin)target.Data);
                    break;
            }
        }

        private void Enter(Target target, string text)
        {
            if (!target.Enabled)
            {
                throw new CommandException($"{target.Name ?? target.Data} is disabled.");
            }
            if (target.Element is Slider slider)
            {
                slider.Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                    ? Math.Clamp(value, slider.Minimum, slider.Maximum)
                    : throw new CommandException("A slider takes a number.");
                return;
            }
            ((InputView)target.Element).Text = text;
        }

        private void Item(string rest)
        {
            var words = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !int.TryParse(words[0], out int n))
            {
                throw new CommandException("item <n> [tap <text> | toggle [<name>]]");
            }
            string action = words.Length > 1 ? words[1].ToLowerInvariant() : "";
            string what = words.Length > 2 ? words[2] : "";
            switch (action)
            {
                case "":
                    Act(Find("", n, false, "row", "select"));
                    break;
                case "tap":
                    Act(Find(what, n, false, "button", "tap"));
                    break;
                case "toggle":
                    Act(Find(what, n, false, "toggle"));
                    break;
                default:
                    throw new CommandException("item <n> [tap <text> | toggle [<name>]]");
            }
        }

        private void Swipe()
        {
            var carousel = ShownChain().OfType<CarouselPage>().LastOrDefault() ?? throw new CommandException("There is no carousel to swipe.");
            int next = carousel.Children.IndexOf(carousel.CurrentPage) + 1;
            carousel.CurrentPage = next < carousel.Children.Count ? carousel.Children[next] : throw new CommandException("This is the carousel's last page.");
        }

        /// <summary>Calls the activity's method exported under the name given, on the main thread.</summary>
        private void Invoke(string rest)
        {
            int split = rest.IndexOf(' ');
            string name = split < 0 ? rest : rest.Substring(0, split);
            var method = Activity?.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == name)
                ?? throw new CommandException($"The activity exports no method \"{name}\".");
            method.Invoke(Activity, new object[] { split < 0 ? "" : rest.Substring(split + 1) });
        }

        private void Answer(string answer)
        {
            bool Is(string button) => button != null && string.Equals(button, answer, StringComparison.OrdinalIgnoreCase);
            var dialog = PendingDialog;
            switch (dialog)
            {
                case null when BasePopup.OpenPopups.Count > 0:
                    Act(Find(answer, null, false, "button", "tap"));
                    return;
                case null:
                    throw new CommandException("Nothing to answer.");
                case AlertArguments alert when Is(alert.Accept) || Is(alert.Cancel):
                    Close(dialog, () => alert.SetResult(Is(alert.Accept)));
                    return;
                case ActionSheetArguments sheet:
                    string chosen = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).FirstOrDefault(Is);
                    if (chosen != null)
                    {
                        Close(dialog, () => sheet.SetResult(chosen));
                        return;
                    }
                    break;
                case PromptArguments prompt:
                    Close(dialog, () => prompt.SetResult(Is(prompt.Cancel) ? null : answer));
                    return;
            }
            throw new CommandException("That is not one of the answers.");
        }

        private void Close(object dialog, Action setResult)
        {
            lock (dialogs) dialogs.Remove(dialog);
            setResult();
        }

        private void Go(string where)
        {
            var shell = ShownChain().OfType<Shell>().FirstOrDefault() ?? Application?.MainPage as Shell
                ?? throw new CommandException("The app shows no Shell to navigate in.");
            var item = FlyoutItems(shell).FirstOrDefault(e => string.Equals(TitleOf(e), where, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                ((IShellController)shell).OnFlyoutItemSelected(item);
                return;
            }
            Track(shell.GoToAsync(where));
        }

        /// <summary>The back key: closes an alert or popup, pops a modal page or the navigation stack.</summary>
        public bool GoBack()
        {
            switch (PendingDialog)
            {
                case AlertArguments alert:
                    Close(alert, () => alert.SetResult(false));
                    return true;
                case ActionSheetArguments sheet:
                    Close(sheet, () => sheet.SetResult(sheet.Cancel));
                    return true;
                case PromptArguments prompt:
                    Close(prompt, () => prompt.SetResult(null));
                    return true;
            }
            var popup = BasePopup.OpenPopups.LastOrDefault();
            if (popup != null)
            {
                popup.LightDismiss();
                return true;
            }
            var root = Application?.MainPage;
            if (root == null)
            {
                return false;
            }
            var modal = root.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    Track(root.Navigation.PopModalAsync());
                }
                return true;
            }
            return root.SendBackButtonPressed();
        }

        private static void SetLocation(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2
                || !double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
            {
                throw new CommandException("location <latitude> <longitude>");
            }
            // The phone's position lives in the Xamarin.Essentials stand-in, which builds on this one.
            var setter = Type.GetType("Xamarin.Essentials.Geolocation, Xamarin.Essentials")?.GetMethod("SetDeviceLocation", new[] { typeof(double), typeof(double) })
                ?? throw new CommandException("The app has no location service.");
            setter.Invoke(null, new object[] { latitude, longitude });
            Print($"The phone is at {latitude.ToString(CultureInfo.InvariantCulture)}, {longitude.ToString(CultureInfo.InvariantCulture)}.");
        }

        #endregion
    }
}
