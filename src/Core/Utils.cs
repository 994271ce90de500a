/*
 * Holds shared helpers: the internet check, typed reads and writes of Application.Properties, the
 * registration check built on them, and string helpers for HTML, validation and hashing.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DrabeTor.Core
{
    public static class Utils
    {
        public static bool IsNetworkAvailable()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Strings are kept as they are, other values as JSON, so that all of them last across starts.
        /// </summary>
        public static T GetPropData<T>(string key)
        {
            if (!Application.Current.Properties.TryGetValue(key, out object value) || value == null)
            {
                return default(T);
            }
            // A value that is already of type T comes back as it is; otherwise its text is read as
            // JSON, so the stored string "5" read as int gives 5.
            return value is T typed ? typed : JsonConvert.DeserializeObject<T>(value.ToString());
        }

        public static void SetPropData(string key, object value, bool save)
        {
            Application.Current.Properties[key] = value is string ? value : JsonConvert.SerializeObject(value);
            if (save)
            {
                // The save is not awaited, so this returns before the write ends.
                Application.Current.SavePropertiesAsync();
            }
        }

        public static string HtmlToPlainText(string html)
        {
            // Block tags become spaces before the other tags are dropped, so "a<br>b" gives "a b"
            // rather than "ab".
            var text = Regex.Replace(html ?? string.Empty, @"<(br|p|/p|div|/div)\s*/?>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        public static bool CheckIfRegisteredAlready()
        {
            return GetRegistrationID() > 0;
        }

        public static long GetRegistrationID()
        {
            // A missing or non-numeric value gives -1, and CheckIfRegisteredAlready also rejects 0
            // and negative IDs.
            return long.TryParse(GetPropData<string>(Constants.PROP_KEY_REGID), out long id) ? id : -1;
        }

        public static string AvoidMultipleChars(string input, char c)
        {
            // For example, c = '-' turns "a---b" into "a-b"; Regex.Escape makes a character such
            // as '.' match literally.
            return Regex.Replace(input, Regex.Escape(c.ToString()) + "{2,}", c.ToString());
        }

        public static bool IsDigitsOnly(string input)
        {
            // Empty input gives true, here and in IsAlphabetsOnly; char.IsDigit also accepts
            // non-ASCII Unicode digits.
            return input.All(char.IsDigit);
        }

        /// <summary>
        /// Letters, with the spaces and dots that a name may hold.
        /// </summary>
        public static bool IsAlphabetsOnly(string input)
        {
            return input.All(c => char.IsLetter(c) || c == ' ' || c == '.');
        }

        public static string ReverseString(string input)
        {
            return new string(input.Reverse().ToArray());
        }

        public static string ComputeMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                // Writes each byte of the hash of the UTF-8 bytes as two lowercase hex digits,
                // giving 32 characters.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }
    }
}
