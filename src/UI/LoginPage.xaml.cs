/*
 * Registers the user: the login button's handler validates the typed name and phone, checks for a
 * network, posts a multipart form of user and device details to the registration endpoint, stores
 * the returned registration id on the device and then swaps this page for the menu page. Each step
 * reports through the error label and returns early on failure. Once the busy indicator is on,
 * every early return turns it off again so the form comes back for a retry. Validation hands the
 * cleaned values back through ref parameters, and the server call returns -1 when it gets no id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using DrabeTor.Core;
using DrabeTor.UI.Menu;

namespace DrabeTor.UI
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            Localize();
            // Clears the error label so the page opens with no message.
            ShowError ("");
        }

        #region localize
        private void Localize()
		{
            lblNotes.Text = Text.LBL_LOGIN_NOTES;
            lblHeading.Text = Text.LBL_LOGIN_HEADER;
            txtPhone.Placeholder = Text.LBL_LOGIN_MOBILE;
            txtName.Placeholder = Text.LBL_LOGIN_NAME;
            btnLogin.Text = Text.BTN_LOGIN_GO;
        }
        #endregion

        #region events, eventhandlers
        /// <summary>
        /// Runs the registration steps in order, and each step must pass before the next starts.
        /// </summary>
        private async void OnRegisterClicked(object sender, EventArgs args)
        {
            var inputName = string.Empty;
            var inputPhone = string.Empty;            

            ShowError("");

            // ValidateInputs fills both locals with the cleaned text and shows its own messages,
            // so here it only has to stop.
            if (ValidateInputs(ref inputName, ref inputPhone) == false)
            {
                return;
            }
            // The network check comes after validation, so bad input is reported even when
            // offline.
            if (Utils.IsNetworkAvailable() == false)
            {
                ShowError(Constants.ERROR_INTERNET);
                return;
            }
               
            //registration with server
            ToggleActivityIndicator(true);
            var registrationID = await RegisterUserInServerAsync(inputName, inputPhone);
            // Catches both the -1 sentinel and a zero or negative id from the server; the message
            // was already shown inside RegisterUserInServerAsync.
            if (registrationID <= 0)
            {
                ToggleActivityIndicator(false);
                return;
            }

            //device local store
            if (PersistRegistrationInDevice(registrationID) == false)
            {
                ToggleActivityIndicator(false);
                return;
            }

            //next page to display
            ShowMainPage();
        }
		#endregion

		#region UI
        private void ToggleActivityIndicator (bool show)
		{
            // The input view and the spinner are shown in turn, never together, so the form is
            // hidden while a request is running.
            viewInput.IsVisible = (!show);
            activityIndicator.IsRunning = show;
            activityIndicator.IsVisible = show;
        }
        
        private async void ShowMainPage()
		{
            await Navigation.PushAsync(new MenuPage());
            // The menu page is pushed first and this page is then taken out of the stack, so going
            // back from the menu does not return to login.
            Navigation.RemovePage(this);
        }
        
        private void ShowError (string error)
		{
            lblError.Text = error;
        }
        #endregion

        #region process
        private bool ValidateInputs (ref string username, ref string phone)
		{
            var err = new StringBuilder();
            var success = true;
            
            // An entry that was never edited can have null Text, so it becomes empty before Trim
            // and Length run.
            username = txtName.Text ?? string.Empty;
            phone = txtPhone.Text ?? string.Empty;

            username = username.Trim();
            phone = phone.Trim();

            username = Utils.AvoidMultipleChars(username, ' ');
            username = Utils.AvoidMultipleChars(username, '.');
                        
            // The digits check runs only when the length is in range, so each field adds at most
            // one line; both fields are always checked, so two messages can show at once.
            if (phone.Length < Constants.PHONE_LEN_MIN || phone.Length > Constants.PHONE_LEN_MAX)
            {
                err.AppendLine("Please enter a valid phone number");
                success = false;
            }
            else if (Utils.IsDigitsOnly(phone) == false)
            {
                err.AppendLine("Please enter only numbers in the phone");
                success = false;
            }

            // The name limits apply after trimming and AvoidMultipleChars, so they count the
            // cleaned text.
            if (username.Length < Constants.NAME_LEN_MIN || username.Length > Constants.NAME_LEN_MAX)
            {
                err.AppendLine("Please enter a valid name");
                success = false;
            }
            else if (Utils.IsAlphabetsOnly(username) == false)
            {
                err.AppendLine("Please enter a valid name");
                success = false;
            }
            if (success == false)            
                ShowError(err.ToString());
            return success;
        }
                      
        //send registration details to server, fetch registration id in return to bind all calls
        //                                                               uploads, logs and all
        private async Task<long> RegisterUserInServerAsync(string username, string phone)
        {
            // Stays -1 when the status is not successful or anything in the try throws.
            long regID = -1; //no error, no reg id

            //build data
            var requestData = await BuildRequestDataAsync(username, phone);
            
            try
            {
                //setup url	
                var uri = new Uri(string.Format( Config.URL_HOST + Config.API_REGISTRATION, string.Empty));

                //setup form http content
                using (var client = new HttpClient())
                {
                    using (var content = new MultipartFormDataContent())
                    {
                        foreach (var kvp in requestData)
                        {
                            // Each pair becomes one text form field named by its key.
                            content.Add(new StringContent(kvp.Value), kvp.Key);
                        }
                        
                        using (var response = await client.PostAsync (uri, content))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                // The first element of the JSON "response" array must carry
                                // RegistrationID as text; Int32.Parse throws on text it can't read
                                // or on a value beyond Int32, and the catch below reports it.
                                dynamic data = JObject.Parse(await response.Content.ReadAsStringAsync());
                                
                                string strRegID = data.response[0].RegistrationID;
                                regID = Int32.Parse(strRegID);
                                if (regID <= 0)
                                {
                                    ShowError("Registration failed");
                                }
                            }
                            else
                            {
                                ShowError("Registration failed");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ShowError("Problem occurred during registration");
            }

            return regID;
        }

        /// <summary>
        /// Has no await inside, so it runs synchronously; ImeiNo, SimNo and NetworkOperator are
        /// always sent as empty strings.
        /// </summary>
        private async Task<KeyValuePair<string, string>[]> BuildRequestDataAsync (string username, string phone)
		{ 
            var imeiNo = string.Empty;
            
            var deviceDets = $"{Xamarin.Essentials.DeviceInfo.Idiom.ToString()}," +
                               $"{Xamarin.Essentials.DeviceInfo.DeviceType.ToString()}," +
                               $"{Xamarin.Essentials.DeviceInfo.Name}";
            var simNo = string.Empty;
            var opName = string.Empty;

            var osVer = Xamarin.Essentials.DeviceInfo.VersionString;
            var osApi = Xamarin.Essentials.DeviceInfo.Platform.ToString();
            var devManufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer;
            var devMod = Xamarin.Essentials.DeviceInfo.Model;
            var pkg = Config.PACKAGE_NAME;

            username = username.Trim();
            phone = phone.Trim();
            
            // Track is called before CurrentVersion and CurrentBuild are read.
            Xamarin.Essentials.VersionTracking.Track(); //important call to track versions
            var appVer = Xamarin.Essentials.VersionTracking.CurrentVersion;
            var appVerCode = Xamarin.Essentials.VersionTracking.CurrentBuild;

            // The app id is built from the phone and the phone reversed, e.g. "12345" and "54321".
            var appId = Plugin.DeviceInfo.CrossDeviceInfo.Current.GenerateAppId(true, phone, Utils.ReverseString(phone));

            // The hash is MD5 over app id, device details, OS version and model joined with no
            // separator, so the same device and phone give the same value.
            var devHash = Utils.ComputeMD5Hash(appId + deviceDets + osVer + devMod);
            
            return new[]
            {
                new KeyValuePair<string, string>("Phone", phone),
                new KeyValuePair<string, string>("ImeiNo", imeiNo),
                new KeyValuePair<string, string>("Name", username),
                new KeyValuePair<string, string>("DeviceHash", devHash),
                new KeyValuePair<string, string>("DeviceDets", deviceDets),
                new KeyValuePair<string, string>("SimNo", simNo),
                new KeyValuePair<string, string>("NetworkOperator", opName),
                new KeyValuePair<string, string>("OsVersion", osVer),
                new KeyValuePair<string, string>("OsAPI", osApi),
                new KeyValuePair<string, string>("Device", devManufacturer),
                new KeyValuePair<string, string>("DeviceModel", devMod),
                new KeyValuePair<string, string>("AppPackage", pkg),
                new KeyValuePair<string, string>("AppVersion", appVer),
                new KeyValuePair<string, string>("AppVersionCode", appVerCode)
            };
		}

        /// <summary>
        /// Stores the id as decimal text under PROP_KEY_REGID, passing true as the third argument.
        /// </summary>
        private bool PersistRegistrationInDevice (long registrationID)
        {
            //Save registration id in device
            Utils.SetPropData (Constants.PROP_KEY_REGID, registrationID.ToString(), true);
            return true;
        }        
        #endregion
    }
}
