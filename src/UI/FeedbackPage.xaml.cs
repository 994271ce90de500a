/*
 * Runs a feedback screen where the user picks a rating on a slider, types a comment and sends both
 * to the feedback endpoint as a multipart form. OnSendClicked checks the network and that the
 * comment isn't blank, rounds the slider up to a whole rating and passes it to
 * SubmitFeedbackAsync. SubmitFeedbackAsync takes its fields from BuildRequestDataAsync, posts
 * them, then hides the form and shows lblThanks with a thanks or failure text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace DrabeTor.UI
{
    public partial class FeedbackPage : ContentPage
    {
        /// <summary>
        /// Indexed by rating minus one, so ratings 1 to 5 map to entries 0 to 4.
        /// </summary>
        private static string[] RATING_VALUES = { "Poor", "Fair", "Good", "Very Good", "Excellent" };

        public FeedbackPage()
        {
            InitializeComponent();

            // Starts at the top rating, so the label is set to entry 4 to match.
            ratingBar.Value = 5;
            ratingText.Text = RATING_VALUES[4];
            lblThanks.Text = "Thanks for your valuable feedback & support." + Environment.NewLine +
                "We are listening & your response will help us to improve the quality of our services.";

            // SubmitFeedbackAsync later swaps these two visibilities.
            feedbackForm.IsVisible = true;
            lblThanks.IsVisible = false;
        }

        async void OnSendClicked(object sender, EventArgs args)
        {
            if (!Core.Utils.IsNetworkAvailable())
            {
                await DisplayAlert("Internet not available",
                    "Please connect to internet to submit your feedback",
                    "OK");
                return;
            }

            if (string.IsNullOrWhiteSpace(feedback.Text))
            {
                await DisplayAlert("Feedback",
                    "Please fill your feedback",
                    "OK");
                return;
            }

            // Rounds up the same way as OnSliderValueChanged, so the sent rating matches the shown
            // label; 2.1 becomes 3.
            int rating = (int)Math.Ceiling(ratingBar.Value);
            await SubmitFeedbackAsync(rating, feedback.Text.Trim());
        }

        void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            // With this rounding, 4.0 gives 4 and "Very Good", while 4.01 gives 5 and "Excellent".
            int rating = (int)Math.Ceiling(args.NewValue);
            ratingText.Text = RATING_VALUES[rating - 1];
        }

        private async System.Threading.Tasks.Task<long> SubmitFeedbackAsync(int rating, string message)
        {
            // Stays 0 unless the server returns an id; OnSendClicked awaits this method but
            // doesn't use the result.
            long regID = 0;

            KeyValuePair<string, string>[] requestData = await this.BuildRequestDataAsync(rating, message);

            try
            {
                // string.Format fills any {0} placeholder in the combined URL with an empty
                // string.
                Uri url = new Uri(string.Format(Core.Config.URL_HOST + Core.Config.API_FEEDBACK, string.Empty));
                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        foreach (var data in requestData)
                        {
                            // Each pair becomes a form part named by its key.
                            content.Add(new StringContent(data.Value), data.Key);
                        }
                        using (var response = await client.PostAsync(url, content))
                        {
                            // On a non-success status nothing on screen changes and 0 is returned.
                            if (response.IsSuccessStatusCode)
                            {
                                dynamic json = JObject.Parse(await response.Content.ReadAsStringAsync());
                                // A missing or differently shaped response path throws here and is
                                // handled by the catch below.
                                string strRegID = json.response.RegistrationID[0];
                                regID = int.Parse(strRegID);

                                // The server's id of zero or less counts as a rejected submission.
                                if (regID <= 0)
                                {
                                    lblThanks.Text = "Failed to submit feedback. Please try again later.";
                                    feedbackForm.IsVisible = false;
                                    lblThanks.IsVisible = true;
                                }
                                else
                                {
                                    // Keeps the thanks text set in the constructor.
                                    feedbackForm.IsVisible = false;
                                    lblThanks.IsVisible = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, from the request or from parsing, replaces the thanks text with
                // this message.
                lblThanks.Text = "Problem occurred during feedback submission. Please try again later.";
                feedbackForm.IsVisible = false;
                lblThanks.IsVisible = true;
            }

            return regID;
        }

        private async System.Threading.Tasks.Task<KeyValuePair<string, string>[]> BuildRequestDataAsync(int rating, string message)
        {
            // "-1" is sent when the device has no stored registration.
            string regID = "-1";
            if (Core.Utils.CheckIfRegisteredAlready())
            {
                regID = Core.Utils.GetRegistrationID().ToString();
            }
            KeyValuePair<string, string>[] requestData = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("RegistrationID", regID),
                new KeyValuePair<string, string>("Module", ""),
                new KeyValuePair<string, string>("Rating", rating.ToString()),
                new KeyValuePair<string, string>("Comments", message),
                new KeyValuePair<string, string>("Detail", ""),
            };

            return requestData;
        }
    }
}
