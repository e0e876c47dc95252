// Stand-in for Xamarin.Essentials, the phone's device functions: only the members DailyWord calls.
// The served package's netstandard build throws for each of them, so here the device is the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }

    public static class Connectivity
    {
        // The stand-in phone sets None while it is in airplane mode.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class Preferences
    {
        // One key=value line a preference, kept so that a choice lasts from one run to the next.
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "xamarin-essentials-preferences");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))
            : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            var all = Read();
            all[key] = value;
            File.WriteAllLines(FilePath, all.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text)
        {
            Console.WriteLine("spoken: " + text);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("opened: " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("mail to: " + string.Join(", ", message.To) + "; subject: " + message.Subject);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
