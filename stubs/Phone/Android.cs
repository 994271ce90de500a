// Stand-in for the few Android APIs the app calls: the home intent (which sends the app to the
// background) and Android.Net.Uri's path.
using Stubs;

namespace Android.Content
{
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryHome = "android.intent.category.HOME";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public string Category { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddCategory(string category)
        {
            // Keeps only the last category given, unlike Android's Intent, which adds each
            // category to a set.
            Category = category;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    public class Context
    {
        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionMain && intent.Category == Intent.CategoryHome)
            {
                PhoneScreen.Show("home screen: the app went to the background, playback goes on");
            }
            else
            {
                PhoneScreen.Show("activity: " + intent.Action);
            }
        }
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri uri;

        private Uri(System.Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Throws on a relative or malformed string, as System.Uri does, while Android's Uri.parse
        /// never throws.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(new System.Uri(uriString));
        }

        // Android gives the decoded path.
        public string Path => System.Uri.UnescapeDataString(uri.AbsolutePath);
    }
}
