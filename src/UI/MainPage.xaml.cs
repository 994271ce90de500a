/*
 * Shows the content for the user's saved language: a scrolling news line, an optional banner,
 * buttons that open other pages, and two daily audio clips called thought and promise. Each time
 * the page appears it reloads the saved language. With no language saved, it hides its buttons and
 * players and opens the language chooser on the menu page. With a language, it shows only the
 * controls whose links are set, stacks them vertically, then asks the server for the two clips'
 * current audio links. Both clips share the static AudioManager player, and the tapped clip's
 * status callback is attached before play.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DrabeTor.Modules;
using DrabeTor.Core;

namespace DrabeTor.UI
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Filled only by a successful FetchDailyContentLinkAsync. Until then they stay empty, and
        /// a play tap passes the empty string to SetMedia.
        /// </summary>
        private string thoughtLink = "", promiseLink = "";
        /// <summary>
        /// Both delegates are built once in the constructor, and the same instance is handed to
        /// SetStatusUpdateCallback on each play. AudioManager reports to whichever one was set
        /// last.
        /// </summary>
        AudioManager.UpdateStatusDelegate thoughtStatusCallback;
        AudioManager.UpdateStatusDelegate promiseStatusCallback;

        /// <summary>
        /// Assigned as a side effect inside IsLanguageAvailable. LoadControls, DisplayNews,
        /// DisplayBanner and FetchDailyContentLinkAsync all dereference it, so they run only after
        /// that check returned true.
        /// </summary>
        LanguageModel userLanguage;

        public MainPage()
        {
            InitializeComponent();
            // The language is read on each Appearing rather than once here, so a language picked
            // in the menu takes effect the next time this page is shown.
            Appearing += MainPage_AppearingAsync;

            AudioManager.Refresh();

            thoughtStatusCallback = new AudioManager.UpdateStatusDelegate(UpdateThoughtStatus);
            promiseStatusCallback = new AudioManager.UpdateStatusDelegate(UpdatePromiseStatus);

        }

        private async void MainPage_AppearingAsync(object sender, EventArgs e)
        {
            // LoadControls lays out the page at once, before the fetch is awaited. The clip links
            // arrive later, and a tap before then plays an empty link.
            if (IsLanguageAvailable())
            {
                LoadControls();
                await FetchDailyContentLinkAsync();
            }
            else
            {
                // Only the buttons and players are hidden here. lblNews, imgBanner and
                // lblLanguageSelected keep whatever the last load gave them.
                ClearControls();
            }
        }

        private void ClearControls()
        {
            btnRadio.IsVisible = false;
            btnVideo.IsVisible = false;
            btnAudio.IsVisible = false;
            thoughtPlayerView.IsVisible = false;
            promisePlayerView.IsVisible = false;
        }

        private void LoadControls()
        {
            lblLanguageSelected.Text = userLanguage.Title;
            // Each control's visibility follows whether its link is non-empty. For example, a
            // language with an empty RadioLink hides btnRadio.
            thoughtPlayerView.IsVisible = !String.IsNullOrEmpty(userLanguage.ThoughtOfDayLink);
            promisePlayerView.IsVisible = !String.IsNullOrEmpty(userLanguage.PromiseOfDayLink);
            btnRadio.IsVisible = !String.IsNullOrEmpty(userLanguage.RadioLink);
            btnVideo.IsVisible = !String.IsNullOrEmpty(userLanguage.VideoLink);
            btnAudio.IsVisible = !String.IsNullOrEmpty(userLanguage.AudioArchiveLink);

            // Both methods are async void but contain no await, so they finish synchronously. As a
            // result, imgBanner.IsVisible is already up to date when it is tested below.
            DisplayNews();
            DisplayBanner();

            // The views form a vertical chain: news, then banner, then audio buttons, then the
            // button grid. Without a banner, the audio buttons are anchored straight to stackNews.
            if (imgBanner.IsVisible)
            {
                RelativeLayout.SetYConstraint(imgBanner, Constraint.RelativeToView(stackNews, (parent, sibling) =>
                {
                    return sibling.Y + sibling.Height;
                }));

                RelativeLayout.SetYConstraint(stackDailyAudioButtons, Constraint.RelativeToView(imgBanner, (parent, sibling) =>
                {
                    return sibling.Y + sibling.Height;
                }));
            }
            else
            {
                RelativeLayout.SetYConstraint(stackDailyAudioButtons, Constraint.RelativeToView(stackNews, (parent, sibling) =>
                {
                    return sibling.Y + sibling.Height;
                }));
            }

            RelativeLayout.SetYConstraint(gridButtons, Constraint.RelativeToView(stackDailyAudioButtons, (parent, sibling) =>
            {
                return sibling.Y + sibling.Height;
            }));

            // The grid takes whatever height remains below its own Y. For example, a parent 800
            // high with the grid at Y 520 gives a height of 280.
            RelativeLayout.SetHeightConstraint(gridButtons, Constraint.RelativeToParent((parent) =>
            {
                return parent.Height - gridButtons.Y;
            }));

        }

        #region AUDIOPLAYBACK_METHODS

        /// <summary>
        /// Updates the thought status string from Event Handler
        /// </summary>
        /// <param name="status"></param>
        private void UpdateThoughtStatus(string status)
        {
            // Runs on UI thread. Modify UI directly..
            Device.BeginInvokeOnMainThread(() =>
            {
                // Player status text is shown as received. A stopped event replaces it with "Tap
                // to Play" and resets the play icon.
                lblThoughtStatus.Text = status;

                if (status.Equals(AudioManager.EVENT_STOPPED))
                {
                    btnThought.Source = "play_idea.png";
                    lblThoughtStatus.Text = "Tap to Play";
                    // The share sheet is offered only when AudioManager.IsTimeChangeUpdated()
                    // returns true at the moment playback stops.
                    if (AudioManager.IsTimeChangeUpdated())
                    {
                        DisplayShareOptions();
                    }
                }
            });

        }

        /// <summary>
        /// Updates the promise status string from Event Handler
        /// </summary>
        /// <param name="status"></param>
        private void UpdatePromiseStatus(string status)
        {
            // Runs on UI thread. Modify UI directly..
            Device.BeginInvokeOnMainThread(() =>
            {
                // Mirrors UpdateThoughtStatus for the promise clip's label and icon.
                lblPromiseStatus.Text = status;

                if (status.Equals(AudioManager.EVENT_STOPPED))
                {
                    btnPromise.Source = "play_books.png";
                    lblPromiseStatus.Text = "Tap to Play";
                    if (AudioManager.IsTimeChangeUpdated())
                    {
                        DisplayShareOptions();
                    }
                }
            });
        }

        /// <summary>
        /// Displays news if found. 
        /// </summary>
        private async void DisplayNews()
        {
            // The news is reduced to plain text and placed in a left-scrolling marquee inside a
            // small HTML page shown by the lblNews web view. News that is blank or only whitespace
            // hides the view.
            if (userLanguage.News.Trim() != "")
            {
                var html = Utils.HtmlToPlainText(userLanguage.News);
                var fontSize = "style=\"font-size:13;\"";
                var scrollAmount = "4";
                var browser = new HtmlWebViewSource();
                browser.Html = "<html><meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/><body style=\"background-color:#1565C0; padding-top:7;\"><FONT " + fontSize + " color='white' FACE='Arial'><marquee behavior='scroll' direction='left' scrollamount=" + scrollAmount + ">" + html + "</marquee></FONT></body></html>";
                lblNews.Source = browser;
                lblNews.IsVisible = true;
            }
            else
            {
                lblNews.IsVisible = false;
            }
        }

        /// <summary>
        /// Loads and displays banner.
        /// </summary>
        private async void DisplayBanner()
        {
            // A null or empty link hides the banner, and LoadControls then drops the banner from
            // the vertical chain.
            if (userLanguage.BannerImageLink != null && userLanguage.BannerImageLink != "")
            {
                try
                {
                    imgBanner.Source = userLanguage.BannerImageLink;
                    imgBanner.IsVisible = true;

                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }

            }
            else
            {
                imgBanner.IsVisible = false;
            }
        }

        private void OnBannerTapped(object sender, System.EventArgs args)
        {
            try
            {
                // The hyperlink opens only while the banner is visible and the link is non-empty.
                // A malformed link makes the Uri constructor throw, and the exception is written
                // to the console.
                if (imgBanner.IsVisible && userLanguage.BannerHyperlink != null && userLanguage.BannerHyperlink != "")
                {
                    Device.OpenUri(new Uri(userLanguage.BannerHyperlink));
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        #endregion

        #region BUTTON_EVENTS

        private void OnLanguageLabelTapped(object sender, EventArgs args)
        {
            ShowMenuLanguageSelection();
        }

        private void ShowMenuLanguageSelection()
        {
            // The menu page is found either as the app's main page or as the current page of a
            // NavigationPage. Any other main page leaves menuPage null, and nothing opens.
            Menu.MenuPage menuPage = null;
            Page page = App.Current.MainPage;
            if (page is Menu.MenuPage)
            {
                menuPage = (Menu.MenuPage)page;
            }
            else if (page is NavigationPage)
            {
                menuPage = (Menu.MenuPage)((NavigationPage)page).CurrentPage;
            }

            if (menuPage != null)
            {
                menuPage.ShowMenuToChooseLanguage();
            }
        }
        /// <summary>
        /// Because || short-circuits, userLanguage is re-read only when the stored language string
        /// is non-empty. Otherwise it keeps its previous value.
        /// </summary>
        private bool IsLanguageAvailable()
        {
            // When no language (or only its title) is stored, the chooser opens and this page
            // hides its content until it appears again.
            if (String.IsNullOrEmpty(Utils.GetPropData<String>(Constants.PROP_KEY_LANGUAGE))
                || (userLanguage = Utils.GetPropData<LanguageModel>(Constants.PROP_KEY_LANGUAGE_MODEL)) == null)
            {
                this.ShowMenuLanguageSelection();
                return false;
            }
            return true;
        }
        private async void OnRadioClicked(object sender, EventArgs args)
        {
            // Each tap pushes a new page instance onto the navigation stack.
            await Navigation.PushAsync(new RadioPage());
        }

        private async void OnVideoClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new VideosPage());
        }

        private async void OnAudioClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new AudiosPage());
        }

        private async void OnThoughtClicked(object sender, EventArgs args)
        {
            try
            {
                // The button toggles. While either clip is playing, a tap only stops playback,
                // even when the other clip is the one playing; starting this clip needs a second
                // tap.
                if (AudioManager.IsPlaying())
                {
                    AudioManager.Stop();
                    // Detaching the callback keeps later player events from reaching either label,
                    // so the idle state of both clips is restored by hand on the next lines.
                    AudioManager.SetStatusUpdateCallback(null);
                    btnThought.Source = "play_idea.png";
                    UpdateThoughtStatus("Tap to Play");
                    btnPromise.Source = "play_books.png";
                    UpdatePromiseStatus("Tap to Play");
                }
                else
                {

                    // With no network the tap does nothing and shows no message.
                    if (Utils.IsNetworkAvailable())
                    {
                        // The callback is set before SetMedia and Play so the thought label
                        // receives every status event from this playback, and only that label
                        // does.
                        AudioManager.SetStatusUpdateCallback(thoughtStatusCallback);
                        AudioManager.SetMedia(thoughtLink, false);
                        AudioManager.Play();
                        btnThought.Source = "stop.png";
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }
        private async void OnPromiseClicked(object sender, EventArgs args)
        {
            try
            {
                // Same toggle as OnThoughtClicked: any playback is stopped, the callback is
                // detached, and both clips are reset by hand.
                if (AudioManager.IsPlaying())
                {
                    AudioManager.Stop();
                    AudioManager.SetStatusUpdateCallback(null);
                    btnPromise.Source = "play_books.png";
                    UpdatePromiseStatus("Tap to Play");
                    btnThought.Source = "play_idea.png";
                    UpdateThoughtStatus("Tap to Play");
                }
                else
                {
                    if (Utils.IsNetworkAvailable())
                    {
                        // The promise callback is attached before loading, so only the promise
                        // label follows this playback.
                        AudioManager.SetStatusUpdateCallback(promiseStatusCallback);
                        AudioManager.SetMedia(promiseLink, false);
                        AudioManager.Play();
                        btnPromise.Source = "stop.png";
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        #endregion

        public async Task<bool> FetchDailyContentLinkAsync()
        {
            bool returnValue = false;
            // Both folder links are required. If either is empty, the method returns false without
            // a request, and the clip links stay as they were.
            if (String.IsNullOrEmpty(userLanguage.ThoughtOfDayLink) || String.IsNullOrEmpty(userLanguage.PromiseOfDayLink))
            {
                return false;
            }


            if (!Utils.IsNetworkAvailable())
            {
                return returnValue;
            }

            try
            {
                Random r = new Random();
                // Next's upper bound is exclusive, so the id runs from 1000 to 9998 and successive
                // request URLs usually differ.
                int random = r.Next(1000, 9999);
                string regid = Utils.GetPropData<string>(Constants.PROP_KEY_REGID);

                var url = new Uri(string.Format(Config.URL_HOST + Config.API_DAILYFILE
                    + "&thoughtdir=" + userLanguage.ThoughtOfDayLink
                    + "&promisedir=" + userLanguage.PromiseOfDayLink
                    + "&id=" + random.ToString()
                    + "&user=" + regid, string.Empty));
                using (var client = new HttpClient())
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The body must be a JSON array whose first object holds "thought" and
                            // "promise" strings. For example, [{"thought":" a.mp3
                            // ","promise":"b.mp3"}] yields thoughtLink "a.mp3". Any parse or read
                            // failure falls into the empty catch and returns false.
                            JArray jsonVal = JArray.Parse(await response.Content.ReadAsStringAsync());
                            thoughtLink = (string)jsonVal[0]["thought"];
                            promiseLink = (string)jsonVal[0]["promise"];
                            thoughtLink = thoughtLink.Trim();
                            promiseLink = promiseLink.Trim();
                            // True only after both links are read and trimmed. The Appearing
                            // handler ignores this result.
                            returnValue = true;
                        }

                    }
                }
            }
            catch (Exception e)
            {

            }
            return returnValue;
        }

        private async void DisplayShareOptions()
        {
            var title = "Found this app useful?";
            var shareApp = "Share this app";
            var supportUs = "Support us!";
            // The sheet returns the tapped button's text, or "Cancel", or null. Only the two
            // option labels trigger an action; anything else does nothing.
            var action = await DisplayActionSheet(title, "Cancel", null, shareApp, supportUs );
            if (action != null) {
              if (action.Equals(shareApp)) {
                ShareManager.ShareAsMessage();
              } else if (action.Equals(supportUs) ){
                ShareManager.Contribute();
              }
            }

        }

        protected override void OnDisappearing() {
          // Pushing another page also fires OnDisappearing, so opening Radio, Videos or Audios
          // stops a playing clip. The status callback stays attached here.
          if (AudioManager.IsPlaying())
          {
              AudioManager.Stop();
          }
          base.OnDisappearing();
      }

    }
}
