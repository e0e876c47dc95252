using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DailyWord.Stubs;
using Xamarin.Essentials;
using Xunit;

// Xamarin.Forms keeps static state, so the phones run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DailyWord.Tests
{
    public class PhoneTests : IDisposable
    {
        // The tests' own words; TODAY is replaced by today's date, or by another day.
        const string Words = @"[
  { ""WordID"": 1, ""Word"": ""Abundant"", ""WordMeaning"": ""more than enough"", ""WordSentence"": ""An abundant harvest."", ""WordDate"": ""2020-04-05"" },
  { ""WordID"": 2, ""Word"": ""Eloquent"", ""WordMeaning"": ""well spoken"", ""WordSentence"": ""An eloquent speech."", ""WordDate"": ""2020-04-06"" },
  { ""WordID"": 3, ""Word"": ""Candid"", ""WordMeaning"": ""open and honest"", ""WordSentence"": ""A candid answer."", ""WordDate"": ""2020-04-08"" },
  { ""WordID"": 4, ""Word"": ""Meticulous"", ""WordMeaning"": ""careful about detail"", ""WordSentence"": ""A meticulous watchmaker."", ""WordDate"": ""TODAY"" },
  { ""WordID"": 5, ""Word"": ""Ephemeral"", ""WordMeaning"": ""lasting a short time"", ""WordSentence"": ""An ephemeral bloom."", ""WordDate"": ""2020-04-07"" }
]";
        const string NotConnected = "alert: Error: You are not connected to internet. [OK]";
        /// <summary>
        /// The List tab as Print shows it: the tab line with List selected, the search bar's
        /// placeholder, each group's heading letter unindented with its words indented two spaces,
        /// then Print's blank line.
        /// </summary>
        const string WholeList = "Daily Word | [List] | Settings\n<Search Word....>\nA\n  Abundant\nC\n  Candid\nE\n  Eloquent\n  Ephemeral\nM\n  Meticulous\n\n";
        /// <summary>
        /// The app shows dates day first: 2020-04-05 appears as 05-04-2020 in the calendar test.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("dd-MM-yyyy");
        readonly StringWriter screen = new StringWriter();
        Process api;

        public PhoneTests()
        {
            // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the Preferences file
            // sits in a new temporary folder for each test and a choice saved by one test is not
            // read by another.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // FreePort has already stopped its listener, so nothing answers at this address until
            // StartApi replaces it.
            Environment.SetEnvironmentVariable("DAILYWORD_API_URL", $"http://127.0.0.1:{FreePort()}/api/");
            // Every Run in a test writes to this one writer; Run notes its length first so that it
            // returns only its own part.
            Console.SetOut(screen);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree started through dotnet; in tests that never
            // start the service, api stays null.
            api?.Kill(true);
            api?.WaitForExit();
        }

        /// <summary>
        /// Port 0 lets the system pick an unused loopback port; the listener stops at once so that
        /// the service can bind the port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Starts stubs/WordApi on a free loopback port with the tests' words and points the app at it.
        void StartApi(bool wordToday = true)
        {
            var data = Path.GetTempFileName();
            // TODAY becomes today's date, so the start screen shows word 4, or becomes 2020-04-09,
            // a day no other entry has, so today has no word.
            File.WriteAllText(data, Words.Replace("TODAY", wordToday ? DateTime.Now.ToString("yyyy-MM-dd") : "2020-04-09"));
            var url = $"http://127.0.0.1:{FreePort()}";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // The service's path is the test's output folder with tests/DailyWord.Tests swapped
            // for stubs/WordApi, so both projects must build into matching folder layouts.
            start.ArgumentList.Add(AppContext.BaseDirectory.Replace(Path.Combine("tests", "DailyWord.Tests"), Path.Combine("stubs", "WordApi")) + "WordApi.dll");
            start.ArgumentList.Add(data);
            // The service takes its address from the urls setting, which ASP.NET Core fills from
            // ASPNETCORE_URLS.
            start.Environment["ASPNETCORE_URLS"] = url;
            var listening = new TaskCompletionSource();
            api = Process.Start(start);
            // The handler is attached before BeginOutputReadLine, so the "Now listening" line that
            // ASP.NET Core logs once it is bound cannot be missed; the wait below fails the test
            // after 30 seconds.
            api.OutputDataReceived += (sender, e) => { if (e.Data?.Contains("Now listening") == true) listening.TrySetResult(); };
            api.BeginOutputReadLine();
            Assert.True(listening.Task.Wait(TimeSpan.FromSeconds(30)), "the word service did not start");
            // Set only once the service listens, replacing the unreachable address from the
            // constructor.
            Environment.SetEnvironmentVariable("DAILYWORD_API_URL", url + "/api/");
        }

        // Starts the phone, gives it the commands, and returns what it printed.
        string Run(string commands, params string[] args)
        {
            var before = screen.GetStringBuilder().Length;
            Console.SetIn(new StringReader(commands));
            // Main reads commands until the reader runs dry and then returns; the Phone
            // constructor prints the start screen before any command.
            Phone.Main(args);
            return screen.ToString().Substring(before);
        }

        // The last screen printed: from the last tab line on.
        static string Last(string output)
        {
            // The last " | " lies in the last tab line; taking from the newline before it gives
            // that line and the screen printed under it.
            var tabs = output.LastIndexOf(" | ");
            return output.Substring(output.LastIndexOf('\n', tabs) + 1);
        }

        [Fact]
        public void OfflineStartShowsTheBuiltInWordAndTheListTabsRetry()
        {
            var output = Run("tab List\n", "offline");
            Assert.Contains($"[Daily Word] | List | Settings\nDaily Word\n{Today}\n[btnDate: icon_date]\nFlabbergasted\n", output);
            Assert.Contains(NotConnected, output);
            Assert.Equal("Daily Word | [List] | Settings\nNot Connected To Internet.\n\n Cannot Fetch List Of Words.\n[btnRetryList: Try Again]\n\n", Last(output));
        }

        [Fact]
        public void TryAgainWhileOfflineAlertsAndEnablesTheButtonAgain()
        {
            var output = Run("tab List\nclick btnRetryList\n", "offline");
            // Splitting on the alert gives one more piece than it has occurrences, so exactly two
            // alerts were printed.
            Assert.Equal(2, output.Split(NotConnected).Length - 1);
            // Show adds " (disabled)" to a disabled button, so this ending proves the button is
            // enabled again.
            Assert.EndsWith("[btnRetryList: Try Again]\n\n", Last(output));
        }

        [Fact]
        public void SpeakSpeaksTheWordAndEnablesTheButtonAgain()
        {
            var output = Run("click btnSpeak\n", "offline");
            Assert.Contains("spoken: Flabbergasted\n", output);
            Assert.Contains("\n[btnSpeak: icon_sound]\n", Last(output));
        }

        [Fact]
        public void NotificationsAreStoredToldToThePlatformAndSetAgainOnStart()
        {
            var output = Run("tab Settings\nclick btnEnableNotification\n", "offline");
            Assert.Contains("daily reminders: on\nalert: Information: Notifications Enabled. [OK]\n", output);
            Assert.Equal("Enable", Preferences.Get("Notification", null));
            // A second run reads the stored Enable, and App.OnStart calls the platform before the
            // constructor prints its first screen, so the output starts with the reminder line.
            Assert.StartsWith("daily reminders: on\n", Run("", "offline"));

            output = Run("tab Settings\nclick btnDisableNotification\n", "offline");
            Assert.Contains("daily reminders: off\nalert: Information: Notifications Disabled. [OK]\n", output);
            Assert.Equal("Disable", Preferences.Get("Notification", null));
            // With Disable stored, OnStart does not call the platform at all.
            Assert.DoesNotContain("daily reminders", Run("", "offline"));
        }

        [Fact]
        public void RateUsOpensTheStore()
        {
            Assert.Contains("opened: market://details?id=com.solrotix.dailyword\n", Run("tab Settings\nclick btnRateUS\n", "offline"));
        }

        [Fact]
        public void SuggestAndFeedbackWriteAMailWithTheirSubjects()
        {
            var output = Run("tab Settings\nclick btnSuggest\nclick btnFeedback\n", "offline");
            Assert.Contains("mail to: contact@wordaday.example; subject: Suggestions (Word a Day)\n", output);
            Assert.Contains("mail to: contact@wordaday.example; subject: Feedback (Word a Day)\n", output);
        }

        [Fact]
        public void StartShowsTodaysWordFromTheService()
        {
            StartApi();
            var output = Run("tab List\n");
            Assert.StartsWith($"[Daily Word] | List | Settings\nDaily Word\n{Today}\n[btnDate: icon_date]\nMeticulous\n[btnSpeak: icon_sound]\ncareful about detail\nA meticulous watchmaker.\n\n", output);
            Assert.StartsWith("Daily Word | [List] | Settings\n<Search Word....>\nA\n", Last(output));
        }

        [Fact]
        public void StartWithNoWordForTodayShowsTheBuiltInWord()
        {
            StartApi(wordToday: false);
            var output = Run("");
            Assert.Contains($"{Today}\n[btnDate: icon_date]\nFlabbergasted\n", output);
            Assert.DoesNotContain("alert", output);
        }

        [Fact]
        public void StartWithTheServiceUnreachableAlertsAndShowsTheListTabsRetry()
        {
            // No StartApi here, so the constructor's address has nothing listening.
            var output = Run("tab List\n");
            Assert.StartsWith("alert: Error: Cannot Get Today's Word. Check Your Internet Connection. [OK]\n", output);
            Assert.Contains("\nFlabbergasted\n", output);
            Assert.Equal("Daily Word | [List] | Settings\nNot Connected To Internet.\n\n Cannot Fetch List Of Words.\n[btnRetryList: Try Again]\n\n", Last(output));
        }

        [Fact]
        public void CalendarShowsTheChosenDatesWordOrAlerts()
        {
            StartApi();
            // The click opens the date dialog, and AskDate reads the next input line itself, so
            // 2020-04-05 answers the dialog and is never taken as a command.
            var output = Run("click btnDate\n2020-04-05\n");
            Assert.Contains("date (yyyy-MM-dd)?\n", output);
            var chosen = Last(output);
            Assert.Contains("\n05-04-2020\n[btnDate: icon_date]\nAbundant\n[btnSpeak: icon_sound]\nmore than enough\nAn abundant harvest.\n", chosen);

            // A fresh phone picks the same day, then 2020-05-01, which has no word; after the
            // alert the last screen still equals the first choice's.
            output = Run("click btnDate\n2020-04-05\nclick btnDate\n2020-05-01\n");
            Assert.Contains("alert: Error: No Data Found For Your Selected Date. [OK]\n", output);
            Assert.Equal(chosen, Last(output));
        }

        [Fact]
        public void TryAgainOnceOnlineShowsTheList()
        {
            StartApi();
            // The phone starts offline; network on changes Connectivity before Try Again is
            // pressed.
            Assert.Equal(WholeList, Last(Run("network on\ntab List\nclick btnRetryList\n", "offline")));
        }

        [Fact]
        public void ListShowsEachWordUnderItsHeading()
        {
            StartApi();
            Assert.Equal(WholeList, Last(Run("tab List\n")));

            // The page appears again, as when the app comes back: the list loads anew, with no word twice.
            var phone = new Phone(false);
            phone.Do(() => phone.Command("tab List"));
            phone.Do(() => { phone.App.MainPage.SendDisappearing(); phone.App.MainPage.SendAppearing(); });
            // Still equal to WholeList after the page appears a second time, so the reload
            // replaced the groups rather than adding to them.
            Assert.Equal(WholeList, Last(screen.ToString()));
        }

        [Fact]
        public void SearchShowsTheWordsWithThePrefixInAnyCase()
        {
            StartApi();
            var output = Run("tab List\ntype SearchBar eL\n");
            // eL matches Eloquent but not Ephemeral: the search matches a prefix and ignores case.
            Assert.Equal("Daily Word | [List] | Settings\n<eL>\nE\n  Eloquent\n\n", Last(output));
            output = Run("tab List\ntype SearchBar zz\n");
            Assert.Equal("Daily Word | [List] | Settings\n<zz>\nNo Word Found.\n\n", Last(output));
            // type with no text sets the bar to an empty string, which brings back the whole list.
            Assert.Equal(WholeList, Last(Run("tab List\ntype SearchBar zz\ntype SearchBar\n")));
        }

        [Fact]
        public void TapShowsTheWordByItsIdOrAlerts()
        {
            StartApi();
            var phone = new Phone(false);
            phone.Do(() => phone.Command("tab List"));
            // tap finds the item row whose cell text is Candid and raises the ListView's row tap;
            // the app then shows that word on the Daily Word tab.
            phone.Do(() => phone.Command("tap Candid"));
            var tapped = Last(screen.ToString());
            Assert.Contains("[Daily Word] | List | Settings\nDaily Word\n08-04-2020\n[btnDate: icon_date]\nCandid\n[btnSpeak: icon_sound]\nopen and honest\nA candid answer.\n", tapped);

            // GetWordByID is public: an ID the service does not know.
            phone.Do(async () => await ((MainPage)phone.App.MainPage).GetWordByID(99));
            Assert.Contains("alert: Error: No Data Found For Your Selected Word. [OK]\n", screen.ToString());
            // The failed lookup leaves the screen exactly as the tap left it.
            Assert.Equal(tapped, Last(screen.ToString()));
        }
    }
}
