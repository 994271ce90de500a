/*
 * Shows a list of videos for the user's stored language, or a notice when that language has no
 * video link. The constructor loads the stored language first and then queues SetupBinding on the
 * main thread. SetupBinding stops early when no language is stored, when the language is
 * unsupported or when there is no network. Otherwise it sets the binding context to a view model
 * built from the language's video link. Selecting a list item opens that video's YouTube watch
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrabeTor.Core;
using DrabeTor.Modules;

namespace DrabeTor.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideosPage : ContentPage
    {
        /// <summary>
        /// Stays null unless the plain language key holds a non-empty string, and SetupBinding then
        /// leaves the page unbound.
        /// </summary>
        private LanguageModel userLanguage = null;
        public static int YT_PLAYLIST_MAX_RESULTS = 50;

        public VideosPage()
        {
            InitializeComponent();
            LoadUserSettings();
            // Runs through the main-thread dispatcher, because SetupBinding changes the visibility
            // and text of page controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetupBinding();
            });
            Title = "Videos";
        }

        private void LoadUserSettings()
        {
            var userValue = Utils.GetPropData<string>(Constants.PROP_KEY_LANGUAGE);
            if (!string.IsNullOrEmpty(userValue))
            {
                userLanguage = Utils.GetPropData<LanguageModel>(Core.Constants.PROP_KEY_LANGUAGE_MODEL);
            }
        }
        /// <summary>
        /// Only called after SetupBinding has ruled out a null language. An empty or null VideoLink
        /// hides the video view and names the language in the notice.
        /// </summary>
        private bool CheckIfSupported()
        {
            if (!string.IsNullOrEmpty(userLanguage.VideoLink))
            {
                lblNotSupported.IsVisible = false;
                viewVideo.IsVisible = true;
                return true;
            }
            else
            {
                lblNotSupported.Text = "'Video' feature is not supported" + Environment.NewLine + " in the selected language (" + userLanguage.Title + ").";
                lblNotSupported.IsVisible = true;
                viewVideo.IsVisible = false;
                return false;
            }
        }
        private void ToggleLoading(bool isRunning)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                activityIndicator.IsVisible = isRunning;
                activityIndicator.IsRunning = isRunning;
            });
        }
        private void ToggleError(bool show, string message = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The text is rebuilt even when hiding, so a hidden label holds just the icon.
                lblError.Text = Core.Constants.ERROR_ICON + message;
                lblError.IsVisible = show;
            });
        }

        private void SetupBinding()
        {
            ToggleError(false, "");
            if (userLanguage == null)
            {
                return;
            }
            if (!CheckIfSupported())
            {
                return;
            }
            if (!Utils.IsNetworkAvailable())
            {
                ToggleError(true, Core.Constants.ERROR_INTERNET);
                return;
            }
            ToggleLoading(true);
            BindingContext = new Modules.YoutubeViewModel(userLanguage.VideoLink);
            ToggleLoading(false);
        }
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem;
            if (item != null)
            {
                YoutubeItem ytItem = (YoutubeItem)item;
                // An empty id opens nothing, but the selection is still cleared below.
                if (ytItem.VideoId != "")
                {
                    Modules.ShareManager.OpenUrl("https://www.youtube.com/watch?v="+ ytItem.VideoId);
                }
                // Cleared so that tapping the same video again selects, and opens, it anew.
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
