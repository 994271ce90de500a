/*
 * Holds fixed app details, texts and links, the Application.Properties keys, and the length limits
 * for a phone number and a name.
 */
namespace DrabeTor.Core
{
    public static class Constants
    {
        public static string DEFAULT_PROG_NAME = "Programme";
        public static string DEFAULT_LANG_TITLE = "English";

        public static string PROP_KEY_LANGUAGE = "Language";
        public static string PROP_KEY_LANGUAGE_MODEL = "LanguageModel";
        /// <summary>
        /// The key that Utils.GetRegistrationID reads; its value must parse as a whole number above
        /// 0 to count as registered.
        /// </summary>
        public static string PROP_KEY_REGID = "RegistrationID";

        public static string APP_NAME = "Contoso Media";
        public static string APP_VERSION = "1.0";
        public static string APP_BUILD = "1";
        public static string APP_COPYRIGHT = "Copyright © Contoso Media";
        /// <summary>
        /// Reading Config.URL_APP makes Config initialise first, and a later change to
        /// Config.URL_APP is not copied here.
        /// </summary>
        public static string APP_STORE_ANDROID = Config.URL_APP;
        public static string ABOUT_SYVEMEX_WEBSITE = "https://www.media-ministry.example";
        public static string ABOUT_SYVEMEX_PRIVACY = "https://www.media-ministry.example/privacy";

        public static string ERROR_ICON = "⚠ ";
        public static string NO_INTERNET_ICON = "✈ ";
        public static string ERROR_INTERNET = "Internet not available. Please connect to the internet and try again.";

        public static int PHONE_LEN_MIN = 10;
        public static int PHONE_LEN_MAX = 13;
        public static int NAME_LEN_MIN = 3;
        public static int NAME_LEN_MAX = 20;
    }
}
