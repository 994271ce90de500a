using System.IO;
using System.Linq;
using DrabeTor.UI;
using Stubs;
using Xamarin.Essentials;
using Xunit;

namespace DrabeTor.Tests
{
    public class FeedbackTests
    {
        private static void OpenFeedback()
        {
            TestPhone.Home();
            Host.OpenMenu();
            Host.Row("Feedback");
            Host.WaitFor(() => Host.Visible is FeedbackPage);
        }

        [Fact]
        public void ARatedFeedbackIsPostedWithTheRegistrationAndThanked()
        {
            OpenFeedback();
            // A bar value of 2.4 must show 'Good' and post Rating 3, so the value is not rounded
            // to the nearest whole number.
            Host.Slide("ratingBar", 2.4);
            Assert.Equal("Good", Host.Text("ratingText"));
            Host.Type("feedback", " Very helpful ");
            Host.Tap("btnSend");
            Host.WaitFor(() => Host.IsShown("lblThanks") && !Host.IsShown("feedbackForm"));
            Assert.StartsWith("Thanks for your valuable feedback", Host.Text("lblThanks"));

            var posted = File.ReadLines(Path.Combine(TestPhone.Store, "feedback.jsonl")).Last();
            // The back end appends one JSON line per kept post, so the last line is this send;
            // Comments must arrive trimmed of the spaces typed around the text, with Module empty.
            Assert.Contains("\"RegistrationID\":\"7\",\"Module\":\"\",\"Rating\":\"3\",\"Comments\":\"Very helpful\"", posted);
        }

        [Fact]
        public void AnEmptyOrOfflineFeedbackIsAskedForAgain()
        {
            OpenFeedback();
            Host.Tap("btnSend");
            TestPhone.WaitToSee("dialog 'Feedback': Please fill your feedback");
            Host.Answer("OK");

            // Going offline after the empty-send dialog checks that a filled comment is still held
            // back when the Connectivity stub reports no network.
            Connectivity.AirplaneMode = true;
            Host.Type("feedback", "Very helpful");
            Host.Tap("btnSend");
            TestPhone.WaitToSee("dialog 'Internet not available'");
            Host.Answer("OK");
            Assert.True(Host.IsShown("feedbackForm"));
        }
    }
}
