/*
 * Keeps app settings and the signed-in person's session as static fields read across the app.
 * GetDataFromHostUrl is the shared HTTP call and returns null on any exception. OpenDashboard uses
 * it to fetch the login info, fill the session fields from the first row, and choose the main
 * page: an error page, Login, or MainPage. Encrypt and Decrypt are exact inverses that produce
 * URL-safe text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Community.Models;
using Community.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Community
{
    /// <summary>
    /// The app's settings and the signed-in person's session, shared by every page.
    /// </summary>
    public static class InitData
    {
        /// <summary>
        /// AppAsemblyName is the prefix ModelDashboard uses to build embedded image resource names.
        /// </summary>
        public static string URL, HelpURL, AppLanguage, AppsIdentityName, AppAsemblyName = "Community.", AppName, AppVersion, DataScheme;
        public static string UserName, NativeName, MobileNo, AlternateNo, CountryCode, MyCommunityName, CommunityArea = "", mOTP, EULAURL, FCMCommand;
        public static string YouTubeLink, storeurl, merchantid, merchantkey, transactionstatusurl, transactionwebsite, industrytype, transactionurl, sharelinktitle, Communitylang, iosappstoreid;
        public static string curr_countrycode = "";
        /// <summary>
        /// The m-prefixed fields (mLoginID, mCommunityID) are set alongside their plain
        /// counterparts and are kept as separate copies.
        /// </summary>
        public static int LoginID, mLoginID, CommunityID, mCommunityID, FamilyID, UserType, UpdateRequired, verdiff, CommunityGroup;
        public static decimal StoreVersion, AppsVersion;
        public static bool isLoad = true, isGPSAvailable, fullview, allrelation, getdonation;

        /// <summary>
        /// Calls the backend; method is "GET" or "POST" in any case. Null when the host does not answer.
        /// </summary>
        public static async Task<HttpResponseMessage> GetDataFromHostUrl(string url, string method, HttpContent content = null)
        {
            try
            {
                // A new HttpClient is created for each call.
                var client = new HttpClient();
                // Any method other than a case-insensitive "GET" is sent as a POST, with content
                // possibly null.
                if (method.Equals("GET", StringComparison.OrdinalIgnoreCase))
                {
                    return await client.GetAsync(url);
                }
                return await client.PostAsync(url, content);
            }
            catch (Exception)
            {
                // Any exception yields null, which callers treat as "host did not answer". HTTP
                // error statuses still return a response.
                return null;
            }
        }

        /// <summary>
        /// Opens the app for a person: Login when nobody is signed in, else the menu with the dashboard.
        /// </summary>
        public static async void OpenDashboard(int loginid)
        {
            // The person id travels in the query string; the POST body is null.
            var response = await GetDataFromHostUrl(URL + "Login/LoginInfo?personid=" + loginid, "Post");
            if (response == null)
            {
                // No response at all leads to ErrorPage(1); a 503 status leads to ErrorPage(2).
                Application.Current.MainPage = new ErrorPage(1);
                return;
            }
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                Application.Current.MainPage = new ErrorPage(2);
                return;
            }
            // Only the first row is used. An empty list or a JSON null gives info null, which
            // sends the user to Login.
            var info = JsonConvert.DeserializeObject<List<ModelLoginInfo>>(await response.Content.ReadAsStringAsync())?.FirstOrDefault();
            if (info == null)
            {
                Application.Current.MainPage = new Login();
                return;
            }
            LoginID = info.personid;
            UserName = info.membername;
            NativeName = info.nativename;
            CountryCode = info.countrycode;
            MobileNo = info.mobileno;
            CommunityID = info.communityid;
            mCommunityID = info.communityid;
            // Joins name and alias. For example, name "North" and alias "N" give "North, N".
            MyCommunityName = info.communityname + ", " + info.communityalias;
            FamilyID = info.familyid;
            UserType = info.usertype;
            // The ?? keeps CommunityArea non-null when the server sends none.
            CommunityArea = info.communityarea ?? "";
            CommunityGroup = info.communitygroup;
            fullview = info.fullview;
            allrelation = info.allrelation;
            sharelinktitle = info.sharelinktitle;
            industrytype = info.industrytype;
            transactionurl = info.transactionurl;
            AppsVersion = info.appsversion;
            // MainPage is created only after every session field above is filled.
            Application.Current.MainPage = new MainPage();
        }

        /// <summary>
        /// Asks the device where it is; sets isGPSAvailable and curr_countrycode.
        /// </summary>
        public static async Task GetCurrentLocation()
        {
            try
            {
                // Uses the last known location only; no fresh fix is requested, so the result can
                // be null.
                var location = await Geolocation.GetLastKnownLocationAsync();
                isGPSAvailable = location != null;
                if (location != null)
                {
                    var placemark = (await Geocoding.GetPlacemarksAsync(location))?.FirstOrDefault();
                    if (placemark != null)
                    {
                        // With no placemark, curr_countrycode keeps its previous value.
                        curr_countrycode = placemark.CountryCode;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, for example a permission or geocoding failure, marks GPS as
                // unavailable.
                isGPSAvailable = false;
            }
        }

        /// <summary>
        /// Encrypt and Decrypt cycle through this key, one character per byte.
        /// </summary>
        const string IdKey = "community";

        /// <summary>
        /// Turns an id into the URL-safe text used in QR codes and share links; Decrypt reverses it.
        /// </summary>
        public static string Encrypt(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte is XORed with the key character at i mod key length, so the key
                // repeats every nine bytes.
                bytes[i] ^= (byte)IdKey[i % IdKey.Length];
            }
            // Standard base64 made URL-safe: trailing '=' removed, '+' becomes '-', '/' becomes
            // '_'.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decrypt(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            // Restores the stripped padding. A length of 6 gets (4 - 2) % 4 = 2 '=' characters; a
            // length of 8 gets none. Text that is not valid base64 makes FromBase64String throw a
            // FormatException.
            var bytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            for (int i = 0; i < bytes.Length; i++)
            {
                // XOR with the same key character undoes Encrypt's step, so the original UTF-8
                // bytes come back.
                bytes[i] ^= (byte)IdKey[i % IdKey.Length];
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Removes a person's photo on the server.
        /// </summary>
        public static async Task RemoveProfileImage(int personid)
        {
            // The response, including a null one, is not inspected.
            await GetDataFromHostUrl(URL + "familydetails/RemoveImage?personid=" + personid, "Post");
        }
    }
}
