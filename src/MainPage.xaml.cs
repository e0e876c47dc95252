/*
 * Runs a tabbed page that shows one word with its date, meaning and example sentence, plus a
 * searchable list of all words grouped by first letter, all fetched from a JSON web API. Every API
 * request goes through CallWebAPI, which posts a JSON body to an endpoint under BASE_URL and
 * returns the raw response text for the caller to deserialize. When the page appears it loads
 * today's word first and then the full list. Tapping a list item switches to the first tab and
 * loads that word by ID, and picking a date loads that day's word. The unfiltered groups live in
 * WordListGrouped, and the search box builds filtered copies from them. When offline or a load
 * fails, the page falls back to a built-in word or an empty-list message with a retry button.
 */
using DailyWord.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DailyWord
{
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// The environment variable wins when it is set. The trailing slash matters: relative
        /// endpoint names such as "GetAllWords" resolve under "api/" instead of replacing that last
        /// path segment.
        /// </summary>
        private readonly string BASE_URL = Environment.GetEnvironmentVariable("DAILYWORD_API_URL") ?? "http://203.0.113.10:5775/api/";
        ObservableCollection<WordsListModelGrouped> _observableList;
        /// <summary>
        /// Sets both the order of the list's groups and which words get grouped at all. The match
        /// is a case-sensitive StartsWith, so only words whose first character is one of these 26
        /// uppercase letters appear in the list.
        /// </summary>
        private readonly string ALPHA_CHAR = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Full grouped list from the last successful load. Search always filters from this, so it
        /// must stay unfiltered, and only the two list-loading methods replace it.
        /// </summary>
        List<WordsListModelGrouped> WordListGrouped = new List<WordsListModelGrouped>();
        public MainPage()
        {
            InitializeComponent();
            // The upper bound stops the picker from offering future dates, which would have no
            // word yet.
            DPChangeDate.MaximumDate = DateTime.Now;
            DPChangeDate.MinimumDate = Convert.ToDateTime("01-04-2020");
            // The item is read from SelectedItem, not from the event args. The page switches to
            // the first tab before the request starts, so the user watches the spinner on the word
            // view while GetWordByID fills it in.
            this.lstWord.ItemTapped += async (sender, e) =>
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // do something with e.SelectedItem
                    var item = (WordsListModel)lstWord.SelectedItem;
                    this.CurrentPage = this.Children[0];
                    this.LoadingCircle.IsVisible = true;
                    this.LoadingCircle.IsRunning = true;
                    await GetWordByID(item.WordID);
                    this.LoadingCircle.IsVisible = false;
                    this.LoadingCircle.IsRunning = false;
                }
                else
                {
                    await DisplayAlert("Error", "You are not connected to internet.", "OK");
                }
            };
        }

        /// <summary>
        /// Runs each time the page appears, so every return to it triggers both requests again.
        /// Today's word is awaited and its spinner stopped before the list request starts, so the
        /// word shows without waiting for the list.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                this.LoadingCircle.IsVisible = true;
                this.LoadingCircle.IsRunning = true;
                this.LoadingCircleList.IsVisible = true;
                this.LoadingCircleList.IsRunning = true;
                this.lstWord.IsVisible = false;
                this.SearchBar.IsVisible = false;
                await GetWordByDateMain();
                this.LoadingCircle.IsVisible = false;
                this.LoadingCircle.IsRunning = false;


                await GetAllWordList();
                this.LoadingCircleList.IsVisible = false;
                this.LoadingCircleList.IsRunning = false;
            }
            else
            {
                // Offline, the word view gets the built-in word, and the list area shows the
                // message and retry button that BtnRetryList_Clicked works from.
                SetDefaultWord();
                this.lstWord.IsVisible = false;
                this.SearchBar.IsVisible = false;
                this.lblempty.IsVisible = true;
                this.btnRetryList.IsVisible = true;
                this.lblempty.Text = "Not Connected To Internet.\n\n Cannot Fetch List Of Words.";
                await DisplayAlert("Error", "You are not connected to internet.", "OK");
                return;
            }
        }

        /// <summary>
        /// Shared fallback for offline start, an empty result for today, and a failed request for
        /// today. The date label always shows the device's current date in day-month-year order.
        /// </summary>
        private void SetDefaultWord()
        {
            this.lblDate.Text = DateTime.Now.ToString("dd-MM-yyyy");
            this.lblWord.Text = "Flabbergasted";
            this.lblMeaning.Text = "completely shocked, confused or surprised";
            this.lblSentence.Text = "Rohan's parents were flabbergasted by the news that he had topped in the entrace exam.";
        }

        private async void BtnSpeak_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled until SpeakAsync finishes, so repeated taps cannot queue
            // overlapping speech, and the icon shows mute while speaking.
            this.btnSpeak.IsEnabled = false;
            this.btnSpeak.ImageSource = "icon_mute";
            await TextToSpeech.SpeakAsync(lblWord.Text);
            this.btnSpeak.ImageSource = "icon_sound";
            this.btnSpeak.IsEnabled = true;
        }

        private async void BtnEnableNotification_Clicked(object sender, EventArgs e)
        {
            // The stored "Enable"/"Disable" string and the platform service call are kept in step
            // here and in the disable handler.
            Preferences.Set("Notification", "Enable");
            DependencyService.Get<INotificationInterface>().EnableNotifications(true);
            await DisplayAlert("Information", "Notifications Enabled.", "OK");
        }

        private async void BtnDisableNotification_Clicked(object sender, EventArgs e)
        {
            Preferences.Set("Notification", "Disable");
            DependencyService.Get<INotificationInterface>().EnableNotifications(false);
            await DisplayAlert("Information", "Notifications Disabled.", "OK");
        }

        private async void BtnRateUS_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri("market://details?id=com.solrotix.dailyword"));
        }

        private async void BtnSuggest_Clicked(object sender, EventArgs e)
        {
            // FeatureNotSupportedException is caught first for devices without email support. Any
            // other failure gets the generic message.
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Suggestions (Word a Day)",
                    To = new List<string>() { "contact@wordaday.example" }
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                await DisplayAlert("Error", "This Feature is not supported.", "OK");
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                await DisplayAlert("Error", "Some Unexpected Error Occured.", "OK");
            }
        }

        private async void BtnFeedback_Clicked(object sender, EventArgs e)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Feedback (Word a Day)",
                    To = new List<string>() { "contact@wordaday.example" }
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                await DisplayAlert("Error", "This Feature is not supported.", "OK");
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                await DisplayAlert("Error", "Some Unexpected Error Occured.", "OK");
            }
        }

        /// <summary>
        /// Any exception lands in the catch and leaves the page in the empty-list state with the
        /// retry button. That includes a network error, a timeout, a non-JSON body, or a null word
        /// array (Where throws on a null source). The grouping loop is duplicated in
        /// GetAllWordListRetry, so changes must be made in both.
        /// </summary>
        public async Task GetAllWordList()
        {
            try
            {
                var rslt = await CallWebAPI("GetAllWords", "");
                var AllWords = (GETWordList)JsonConvert.DeserializeObject(rslt, typeof(GETWordList));
                WordListGrouped = new List<WordsListModelGrouped>();
                for (int i = 0; i < ALPHA_CHAR.Length; i++)
                {
                    // Scans the whole word array once per letter, so 26 passes. For example,
                    // "Apple" joins group "A", while "apple" or "3D" match no letter and are
                    // dropped.
                    List<WordsListModel> LetterWords = AllWords.Result.Where(x => x.Word.StartsWith(ALPHA_CHAR[i].ToString())).ToList();
                    if (LetterWords != null && LetterWords.Count != 0)
                    {
                        WordsListModelGrouped Group = new WordsListModelGrouped();
                        foreach (var item in LetterWords)
                        {
                            Group.Add(item);
                        }
                        Group.Heading = ALPHA_CHAR[i].ToString();
                        WordListGrouped.Add(Group);
                    }
                }

                _observableList = new ObservableCollection<WordsListModelGrouped>(WordListGrouped);
                // The plain list becomes the item source, so later changes reach the view only by
                // assigning ItemsSource again, as the search handler does.
                lstWord.ItemsSource = WordListGrouped;
                this.lstWord.IsVisible = true;
                this.SearchBar.IsVisible = true;
            }
            catch (Exception ex)
            {
                this.lstWord.IsVisible = false;
                this.SearchBar.IsVisible = false;
                this.lblempty.IsVisible = true;
                this.btnRetryList.IsVisible = true;
                this.lblempty.Text = "Not Connected To Internet.\n\n Cannot Fetch List Of Words.";
                return;
            }

        }

        /// <summary>
        /// The body is built by concatenation, e.g. WordID 42 gives { "WordID": 42}. A null Result
        /// means the server found nothing, and exceptions from the request or parsing show the
        /// generic error.
        /// </summary>
        public async Task GetWordByID(int WordID)
        {
            try
            {
                string Params = "{ \"WordID\": " + WordID.ToString() + "}";
                var rslt = await CallWebAPI("GetWordInfoByID", Params);
                FullWordResultModel FullResult = (FullWordResultModel)JsonConvert.DeserializeObject(rslt, typeof(FullWordResultModel));
                if (FullResult.Result != null)
                {
                    this.lblDate.Text = FullResult.Result.WordDate.ToString("dd-MM-yyyy");
                    this.lblWord.Text = FullResult.Result.Word;
                    this.lblMeaning.Text = FullResult.Result.WordMeaning;
                    this.lblSentence.Text = FullResult.Result.WordSentence;
                    // Setting the picker to a different day makes the picker raise DateSelected.
                    // DPChangeDate_DateSelected then also requests the word for that date.
                    this.DPChangeDate.Date = FullResult.Result.WordDate;
                }
                else
                {
                    await DisplayAlert("Error", "No Data Found For Your Selected Word.", "OK");
                    return;
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Error Occured While Getting Word Details", "OK");
            }
        }

        /// <summary>
        /// The request date is month-first while labels are day-first. For 5 March 2021 the body
        /// carries "03-05-2021" and the label shows "05-03-2021". Only the first entry of the
        /// result array is shown. A null array throws and ends in the connection-error alert.
        /// </summary>
        public async Task GetWordByDate(DateTime SelectedDate)
        {
            try
            {
                string Params = "{ \"date\": \"" + SelectedDate.ToString("MM-dd-yyyy") + "\"}";
                var rslt = await CallWebAPI("GetWordInfoByDate", Params);
                FullWordListArrayModel FullResult = (FullWordListArrayModel)JsonConvert.DeserializeObject(rslt, typeof(FullWordListArrayModel));
                if (FullResult.Result.Count != 0)
                {
                    this.lblDate.Text = FullResult.Result[0].WordDate.ToString("dd-MM-yyyy");
                    this.lblWord.Text = FullResult.Result[0].Word;
                    this.lblMeaning.Text = FullResult.Result[0].WordMeaning;
                    this.lblSentence.Text = FullResult.Result[0].WordSentence;
                }
                else
                {
                    await DisplayAlert("Error", "No Data Found For Your Selected Date.", "OK");
                    return;
                }


            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Check Your Internet Connection.", "OK");
                return;
            }
        }

        /// <summary>
        /// Same request as GetWordByDate for the current date, but an empty result quietly shows
        /// the built-in word. Only an exception adds an alert.
        /// </summary>
        public async Task GetWordByDateMain()
        {
            try
            {
                string Params = "{ \"date\": \"" + DateTime.Now.ToString("MM-dd-yyyy") + "\"}";
                var rslt = await CallWebAPI("GetWordInfoByDate", Params);
                FullWordListArrayModel FullResult = (FullWordListArrayModel)JsonConvert.DeserializeObject(rslt, typeof(FullWordListArrayModel));
                if (FullResult.Result.Count != 0)
                {
                    this.lblDate.Text = FullResult.Result[0].WordDate.ToString("dd-MM-yyyy");
                    this.lblWord.Text = FullResult.Result[0].Word;
                    this.lblMeaning.Text = FullResult.Result[0].WordMeaning;
                    this.lblSentence.Text = FullResult.Result[0].WordSentence;
                }
                else
                {
                    SetDefaultWord();
                }


            }
            catch (Exception ex)
            {
                SetDefaultWord();
                await DisplayAlert("Error", "Cannot Get Today's Word. Check Your Internet Connection.", "OK");
            }
        }

        /// <summary>
        /// A new client is created and disposed per call, with a 120-second timeout. A timeout
        /// surfaces as an exception to the caller. The body is returned whatever the HTTP status,
        /// so a server error reaches the caller's deserialization, and every caller wraps this in
        /// try/catch. An empty Parameters string sends an empty JSON-typed body, as GetAllWords
        /// does.
        /// </summary>
        public async Task<string> CallWebAPI(string EndPoint, string Parameters)
        {
            using (HttpClient APIClient = new HttpClient())
            {
                APIClient.Timeout = TimeSpan.FromSeconds(120);
                var content = new StringContent(Parameters, Encoding.UTF8, "application/json");
                APIClient.BaseAddress = new Uri(BASE_URL);
                using (var response = await APIClient.PostAsync(EndPoint, content))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Raised by the user picking a date and also by code assigning DPChangeDate.Date. The
        /// picker's Date is read directly, so the request uses the same value the picker shows.
        /// </summary>
        private async void DPChangeDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                this.LoadingCircle.IsVisible = true;
                this.LoadingCircle.IsRunning = true;
                await GetWordByDate(DPChangeDate.Date);
                this.LoadingCircle.IsVisible = false;
                this.LoadingCircle.IsRunning = false;
            }
            else
            {
                await DisplayAlert("Error", "You are not connected to internet.", "OK");
            }
        }

        private void BtnDate_Clicked(object sender, EventArgs e)
        {
            // Focusing the picker is how the button opens the picker's date selection.
            this.DPChangeDate.Focus();
        }

        /// <summary>
        /// Clearing the box restores the full grouped list and hides the empty label. Any other
        /// text keeps only words whose upper-cased form starts with the upper-cased input. For
        /// example, "fl" becomes "FL" and keeps "Flabbergasted" under heading "F". Groups with no
        /// matches are dropped. If the list never loaded, WordListGrouped is empty and any text
        /// shows "No Word Found."
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                _observableList = new ObservableCollection<WordsListModelGrouped>(WordListGrouped);
                lstWord.ItemsSource = WordListGrouped;
                this.lstWord.IsVisible = true;
                this.lblempty.IsVisible = false;
            }
            else
            {
                List<WordsListModelGrouped> MatchingWordListGrouped = new List<WordsListModelGrouped>();
                foreach (var item in WordListGrouped)
                {
                    WordsListModelGrouped Group = new WordsListModelGrouped();
                    // Builds a new group per source group, so the stored groups are never changed.
                    // The heading is copied on each match, which always gives the source group's
                    // heading.
                    foreach (var word in item.Word)
                    {
                        if (word.Word.ToUpper().StartsWith(e.NewTextValue.ToUpper()))
                        {
                            Group.Add(word);
                            Group.Heading = item.Heading;
                        }

                    }
                    if (Group.Count != 0)
                    {
                        MatchingWordListGrouped.Add(Group);
                    }
                }
                _observableList = new ObservableCollection<WordsListModelGrouped>(MatchingWordListGrouped);
                // The filtered copy becomes the item source, while WordListGrouped keeps the full
                // list for the next keystroke.
                lstWord.ItemsSource = MatchingWordListGrouped;
                if (MatchingWordListGrouped.Count == 0)
                {
                    this.lstWord.IsVisible = false;
                    this.lblempty.IsVisible = true;
                    this.lblempty.Text = "No Word Found.";
                }
                else
                {
                    this.lstWord.IsVisible = true;
                    this.lblempty.IsVisible = false;
                }
            }
        }

        private async void BtnRetryList_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled for the whole attempt and is re-enabled on both paths at
            // the end, so repeated taps cannot start parallel loads.
            this.btnRetryList.IsEnabled = false;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                this.lstWord.IsVisible = false;
                this.SearchBar.IsVisible = false;
                this.LoadingCircleList.IsVisible = true;
                this.LoadingCircleList.IsRunning = true;
                // The empty label stays visible during the retry with this text. It is hidden only
                // when GetAllWordListRetry succeeds.
                this.lblempty.Text = "Not Connected To Internet.\n\n Cannot Fetch List Of Words.";
                await GetAllWordListRetry();
                this.LoadingCircleList.IsVisible = false;
                this.LoadingCircleList.IsRunning = false;
            }
            else
            {
                await DisplayAlert("Error", "You are not connected to internet.", "OK");
            }
            this.btnRetryList.IsEnabled = true;
        }

        /// <summary>
        /// Same request and A–Z grouping as GetAllWordList. On success it also hides the empty
        /// label and retry button. On failure it leaves the current empty-list state and retry
        /// button in place and only shows an alert.
        /// </summary>
        public async Task GetAllWordListRetry()
        {
            try
            {
                var rslt = await CallWebAPI("GetAllWords", "");
                var AllWords = (GETWordList)JsonConvert.DeserializeObject(rslt, typeof(GETWordList));
                WordListGrouped = new List<WordsListModelGrouped>();
                for (int i = 0; i < ALPHA_CHAR.Length; i++)
                {
                    // Words outside the uppercase A–Z first letters are dropped here too, so the
                    // retried list matches a first-time load.
                    List<WordsListModel> LetterWords = AllWords.Result.Where(x => x.Word.StartsWith(ALPHA_CHAR[i].ToString())).ToList();
                    if (LetterWords != null && LetterWords.Count != 0)
                    {
                        WordsListModelGrouped Group = new WordsListModelGrouped();
                        foreach (var item in LetterWords)
                        {
                            Group.Add(item);
                        }
                        Group.Heading = ALPHA_CHAR[i].ToString();
                        WordListGrouped.Add(Group);
                    }
                }
                _observableList = new ObservableCollection<WordsListModelGrouped>(WordListGrouped);
                lstWord.ItemsSource = WordListGrouped;
                this.lstWord.IsVisible = true;
                this.SearchBar.IsVisible = true;
                this.lblempty.IsVisible = false;
                this.btnRetryList.IsVisible = false;
            }
            catch (Exception ex)
            {

                await DisplayAlert("Error", "Not Connected To Internet. Cannot Fetch List Of Words.", "OK");
            }
        }

    }
}
