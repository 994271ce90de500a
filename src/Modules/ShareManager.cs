/*
 * Builds share text and hands it to the system share sheet, or opens pages in a browser, through
 * Xamarin.Essentials. The texts are public static fields, so other code can change them before a
 * share.
 */
using System;
using Xamarin.Essentials;
using Share = Xamarin.Essentials.Share;
using DrabeTor.Core;

namespace DrabeTor.Modules
{
    public static class ShareManager
    {
        public static string Subject = "Try this app - SYVEMEX India Media";
        public static string Message = "Hi, " + Environment.NewLine + "I found this 'SYVEMEX India Media' app very useful in daily life to me and my family. Currently available in 70+ Indian languages. " + Environment.NewLine + Config.URL_APP;

        /// <summary>
        /// AudioMessage and AudioMessagePart2 wrap a link. The result is a greeting, the link on
        /// its own line, a blank line, and then the app download line.
        /// </summary>
        public static string AudioMessage = "Hi, " + Environment.NewLine + "I found this audio content useful. Check this out at " + Environment.NewLine;
        public static string AudioMessagePart2 = Environment.NewLine + Environment.NewLine + "Download 'SYVEMEX India Media' app at " + Environment.NewLine +  Config.URL_APP;

        public static async void ShareAsMessage()
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = Message,
                Title = "Share - SYVEMEX India Media app"
            });
        }

        /// <summary>
        /// The shared text is AudioMessage, then the link, then AudioMessagePart2. Because the
        /// method is async void, callers cannot await it.
        /// </summary>
        public static async void ShareAsAudioLink(string link)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = AudioMessage + link + AudioMessagePart2,
                Title = "Share Link - SYVEMEX India Media app"
            });
        }

        /// <summary>
        /// filename is a path to a file on the device, which is passed to the share sheet as an
        /// attachment.
        /// </summary>
        public static async void ShareAsFile(string filename)
        {
            await Share.RequestAsync(new ShareFileRequest
            {
                File = new ShareFile(filename),
                Title = "Share File - SYVEMEX India Media app"
            });
        }

        /// <summary>
        /// External opens the page in a separate browser app, while OpenUrl uses SystemPreferred,
        /// which lets the platform choose an in-app browser where it has one.
        /// </summary>
        public static async void Contribute()
        {
            await Browser.OpenAsync(Config.URL_CONTRIBUTE, BrowserLaunchMode.External);
        }

        public static async void OpenUrl(string url)
        {
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }
    }
}
