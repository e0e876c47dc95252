using Xamarin.Essentials;
using Xamarin.Forms;

namespace DailyWord
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
            // The settings tab stores "Enable" or "Disable" under "Notification"; an enabled daily
            // reminder is set again each time the app starts.
            if (Preferences.Get("Notification", "Disable") == "Enable")
            {
                DependencyService.Get<INotificationInterface>().EnableNotifications(true);
            }
        }
    }
}
