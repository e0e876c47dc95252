// Stand-in phone: does a platform's part in hosting the DailyWord app (platform services, main
// thread, alerts, date dialog, notifications) and prints the screen as text in place of a renderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(DailyWord.Stubs.Notifications))]

namespace DailyWord.Stubs
{
    public class Phone : SynchronizationContext, IPlatformServices
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread mainThread = Thread.CurrentThread;
        int operations;

        public App App { get; private set; }

        TabbedPage Tabs => (TabbedPage)App.MainPage;

        // The views of the current tab that are shown, in order.
        IEnumerable<View> Screen => Visible(((ContentPage)Tabs.CurrentPage).Content);

        static Phone()
        {
            // The platform's alert dialog: shows the alert and presses its only button.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                // The alert is answered at once, as if its cancel button were pressed, where a
                // real platform shows a dialog and waits for the user.
                alert.SetResult(false);
            });
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        public Phone(bool offline)
        {
            Connectivity.NetworkAccess = offline ? NetworkAccess.None : NetworkAccess.Internet;
            Device.PlatformServices = this;
            Do(() =>
            {
                App = new App();
                Application.Current = App;
                foreach (var page in Tabs.Children.Append<Page>(Tabs))
                {
                    page.IsPlatformEnabled = true;
                }
                foreach (var picker in Tabs.Descendants().OfType<DatePicker>())
                {
                    picker.FocusChangeRequested += (sender, e) => AskDate(picker, e);
                }
                App.SendStart();
                Tabs.SendAppearing();
            });
        }

        public static void Main(string[] args)
        {
            var phone = new Phone(args.Contains("offline"));
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                phone.Do(() => phone.Command(line));
            }
        }

        /// <summary>Runs the action on the main thread, waits until every async handler it started has finished, then prints the screen.</summary>
        public void Do(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            Post(_ => action(), null);
            while (work.TryTake(out var next, operations > 0 ? Timeout.Infinite : 0))
            {
                next();
            }
            SetSynchronizationContext(previous);
            Print();
        }

        public void Command(string line)
        {
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            var views = Screen.ToList();
            switch (verb)
            {
                case "tab":
                    Tabs.CurrentPage = Tabs.Children.FirstOrDefault(p => p.Title == rest) ?? Tabs.CurrentPage;
                    break;
                case "click":
                    views.OfType<Button>().FirstOrDefault(b => b.StyleId == rest)?.SendClicked();
                    break;
                case "type":
                    var name = rest.Split(' ')[0];
                    var bar = views.OfType<SearchBar>().FirstOrDefault(b => b.StyleId == name);
                    if (bar != null) bar.Text = rest.Substring(name.Length).Trim();
                    break;
                case "tap":
                    foreach (var list in views.OfType<ListView>())
                    {
                        var row = Rows(list).FirstOrDefault(r => r.Row >= 0 && CellText(r.Cell) == rest);
                        if (row.Cell != null) list.NotifyRowTapped(row.Group, row.Row, row.Cell);
                    }
                    break;
                case "network":
                    Connectivity.NetworkAccess = rest == "off" ? NetworkAccess.None : NetworkAccess.Internet;
                    break;
                default:
                    Console.WriteLine("commands: tab TITLE, click NAME, type NAME [TEXT], tap TEXT, network on|off, quit");
                    break;
            }
        }

        // The platform's date dialog.
        static void AskDate(DatePicker picker, VisualElement.FocusRequestArgs e)
        {
            Console.WriteLine("date (yyyy-MM-dd)?");
            if (DateTime.TryParseExact(Console.ReadLine(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                picker.Date = date;
            }
            e.Result = true;
        }

        void Print()
        {
            Console.WriteLine(string.Join(" | ", Tabs.Children.Select(p => p == Tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
            foreach (var line in Screen.SelectMany(Show))
            {
                Console.WriteLine(line);
            }
            Console.WriteLine();
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view == null || !view.IsVisible) return Enumerable.Empty<View>();
            var inner = view is ScrollView scroll ? new[] { scroll.Content } : (view as Layout<View>)?.Children;
            return inner == null ? new[] { view } : inner.SelectMany(Visible);
        }

        static IEnumerable<string> Show(View view) => view switch
        {
            Label label => new[] { label.Text },
            Button button => new[] { $"[{button.StyleId}: {button.Text ?? (button.ImageSource as FileImageSource)?.File}]" + (button.IsEnabled ? "" : " (disabled)") },
            SearchBar bar => new[] { $"<{(string.IsNullOrEmpty(bar.Text) ? bar.Placeholder : bar.Text)}>" },
            ActivityIndicator spinner when spinner.IsRunning => new[] { "(loading)" },
            ListView list => Rows(list).Select(r => (r.Row < 0 ? "" : "  ") + CellText(r.Cell)),
            _ => Enumerable.Empty<string>()
        };

        // The rows as a renderer gets them: each group's header cell (Row -1), then its item cells.
        static IEnumerable<(Cell Cell, int Group, int Row)> Rows(ListView list)
        {
            var groups = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < groups.Count; g++)
            {
                var group = groups.GetGroup(g);
                yield return (group.HeaderContent, g, -1);
                for (int r = 0; r < group.Count; r++)
                {
                    yield return (group[r], g, r);
                }
            }
        }

        static string CellText(Cell cell) => cell is TextCell text ? text.Text : string.Join(" ", Visible(((ViewCell)cell).View).SelectMany(Show));

        public override void Post(SendOrPostCallback d, object state) => work.Add(() => d(state));
        public override void OperationStarted() => operations++;
        public override void OperationCompleted() => operations--;

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;
        /// <summary>
        /// Always reports Android, whichever system runs the process, where real platform services
        /// report their own platform.
        /// </summary>
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => Post(_ => action(), null);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Named font sizes come from a fixed table indexed by the enum value, not from the
        /// device's font settings as on a real platform.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new[] { 14, 10, 12, 16, 20, 16, 20, 24, 18, 12 }[(int)size];
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
        {
            if (callback()) StartTimer(interval, callback);
        }));
        // Nothing the app does calls these.
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so none of the system styles that a real platform supplies exist
        /// here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The platform's implementation of the app's notification interface.
    public class Notifications : INotificationInterface
    {
        public void EnableNotifications(bool Enable) => Console.WriteLine("daily reminders: " + (Enable ? "on" : "off"));
    }
}
