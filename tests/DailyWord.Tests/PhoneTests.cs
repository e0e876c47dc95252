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
    public class PhoneTests
    {
        const string NotConnected = "alert: Error: You are not connected to internet. [OK]";
        static readonly string Today = DateTime.Now.ToString("dd-MM-yyyy");
        readonly StringWriter screen = new StringWriter();

        public PhoneTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("DAILYWORD_API_URL", $"http://127.0.0.1:{FreePort()}/api/");
            Console.SetOut(screen);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Starts the phone, gives it the commands, and returns what it printed.
        string Run(string commands, params string[] args)
        {
            var before = screen.GetStringBuilder().Length;
            Console.SetIn(new StringReader(commands));
            Phone.Main(args);
            return screen.ToString().Substring(before);
        }

        // The last screen printed: from the last tab line on.
        static string Last(string output)
        {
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
            Assert.Equal(2, output.Split(NotConnected).Length - 1);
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
            Assert.StartsWith("daily reminders: on\n", Run("", "offline"));

            output = Run("tab Settings\nclick btnDisableNotification\n", "offline");
            Assert.Contains("daily reminders: off\nalert: Information: Notifications Disabled. [OK]\n", output);
            Assert.Equal("Disable", Preferences.Get("Notification", null));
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
    }
}
