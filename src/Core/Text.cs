/*
 * Holds the texts of the sign-up screen; the header is built from Constants.APP_NAME when the
 * class is first used.
 */
namespace DrabeTor.Core
{
    public static class Text
    {
        public static string LBL_LOGIN_HEADER = "Welcome to " + Constants.APP_NAME + "!";
        public static string LBL_LOGIN_NOTES = "Register once with your phone number and name to listen to our programmes in your language.";
        public static string LBL_LOGIN_MOBILE = "Phone Number";
        public static string LBL_LOGIN_NAME = "Name";
        public static string BTN_LOGIN_GO = "Register";
    }
}
