/*
 * Plays a radio stream for the language stored in the app properties. The constructor loads that
 * language, sets the labels and registers title and status callbacks with AudioManager. Each
 * callback posts its label change to the main thread. On every appearance the page checks that the
 * language has a radio link and that a network is available, then shows either the player or a
 * message. The button switches between play and stop. Leaving the page stops playback, and the
 * back button can instead send the app to the home screen with audio still playing.
 */
using System;
using Android.Content;
using DrabeTor.Core;
using DrabeTor.Modules;
using Xamarin.Forms;

namespace DrabeTor.UI
{
    public partial class RadioPage : ContentPage
    {
        /// <summary>
        /// Set only by LoadUserSettings and null when no language string is stored, so every use
        /// below has to allow for null.
        /// </summary>
        private LanguageModel userLanguage;
        public RadioPage()
        {
            InitializeComponent();
            LoadUserSettings();
            NotificationManager.Initialize();
            ToggleError(false);
            // userLanguage stays null when no language is stored; the page then says the radio
            // is not supported.
            Title = "Radio | " + userLanguage?.GetDisplayTitle;
            lblTitle.Text = "";
            lblStatus.Text = "";
            lblDescription.Text = userLanguage?.GetDisplayTitle;
            // The callbacks are registered after Refresh, and both of them post their label writes
            // to the main thread.
            AudioManager.Refresh();
            AudioManager.SetTitleUpdateCallback(UpdateTitle);
            AudioManager.SetStatusUpdateCallback(UpdateStatus);
            // The support and network checks run on every appearance, not once in the constructor,
            // so a network that comes back is picked up when the user returns to the page.
            this.Appearing += Page_AppearingAsync;
        }

        private async void Page_AppearingAsync(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // CheckIfSupported runs before ToggleError because both set viewRadio.IsVisible,
                // and the later call wins.
                if (!CheckIfSupported()) return;
                if (!Utils.IsNetworkAvailable())
                {
                    ToggleError(true, Constants.ERROR_INTERNET);
                    return;
                }
                // Hides an error left from an earlier, offline appearance.
                ToggleError(false);
            });
        }

        private void LoadUserSettings()
        {
            // The model is read only when the language string is non-empty, so a stored model with
            // no language leaves userLanguage null.
            if (!string.IsNullOrEmpty(Utils.GetPropData<string>(Constants.PROP_KEY_LANGUAGE)))
            {
                userLanguage = Utils.GetPropData<LanguageModel>(Constants.PROP_KEY_LANGUAGE_MODEL);
            }
        }

        void ToggleError(bool show, string message = "")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The icon is written even when hiding, so the label never keeps a stale message.
                lblError.Text = $"{Constants.ERROR_ICON}{message}";
                lblError.IsVisible = show;
                viewRadio.IsVisible = !show;
            });
        }

        private bool CheckIfSupported()
        {
            // A null userLanguage also lands in the else branch, where the message then shows "()"
            // for the title.
            if (!string.IsNullOrEmpty(userLanguage?.RadioLink))
            {
                lblNotSupported.IsVisible = false;
                viewRadio.IsVisible = true;
                return true;
            }
            else
            {
                lblNotSupported.Text = $"'Radio' feature is not supported" +
                    Environment.NewLine + $" in the selected language ({userLanguage?.Title}).";
                lblNotSupported.IsVisible = true;
                viewRadio.IsVisible = false;
                return false;
            }
        }

        async void OnRadioClicked(object sender, EventArgs args)
        {
            try
            {
                if (AudioManager.IsPlaying())
                {
                    // The image is set before Stop, so it shows play even if Stop throws. When
                    // starting, it changes only after Play returns, so a failure caught below
                    // leaves it on play.
                    btnRadio.Source = "play.png";
                    AudioManager.Stop();
                    NotificationManager.ClearNotifications();
                }
                else
                {
                    AudioManager.SetMedia(userLanguage.RadioLink, false);
                    AudioManager.Play();
                    btnRadio.Source = "stop.png";
                    NotificationManager.ShowNotification("Radio", $"Playing radio stream: {userLanguage.RadioLink}");
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateStatus(string status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblStatus.Text = status;
            });
        }

        private void UpdateTitle(string title)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblTitle.Text = title;
            });
        }

        protected override void OnDisappearing()
        {
            try
            {
                if (AudioManager.IsPlaying())
                {
                    AudioManager.Stop();
                    NotificationManager.ClearNotifications();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Paused or stopped audio gets no prompt and falls through to the default back
            // handling.
            if (AudioManager.IsPlaying() && !AudioManager.IsPaused())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert("Minimize the app?", "Do you want to play audio in background?", "Yes", "No");
                    if (answer)
                    {
                        // Starting the home activity puts the app in the background without
                        // stopping the audio. NewTask is required when starting an activity from
                        // the application context.
                        Intent intent = new Intent(Intent.ActionMain);
                        intent.AddCategory(Intent.CategoryHome);
                        intent.SetFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(intent);
                    }
                    else
                    {
                        // we want to stop audio if the back button is pressed and the user has decided to not to run in the background
                        AudioManager.Stop();
                        NotificationManager.ClearNotifications();
                        base.OnBackButtonPressed();
                        await Navigation.PopAsync();
                    }
                });
                // Returning true consumes the press while the dialog runs asynchronously, and the
                // No branch then pops the page itself.
                return true;
            }
            base.OnBackButtonPressed();
            return false;
        }
    }
}
