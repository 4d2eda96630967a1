/*
 * Posts city records to the server as form-encoded fields and hands back the response body as
 * text, whatever the HTTP status. The insert call sends every edited field plus the community id
 * read from InitData, while the delete call sends only uid and name. Each call creates its own
 * HttpClient and shares no state with the other.
 */
using Community.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Community.Services
{
    /// <summary>
    /// Saves and deletes the cities of CityMst on the server; each call answers the server's text.
    /// </summary>
    public class RESTServices
    {
        /// <summary>
        /// Booleans are sent as the text bool.ToString gives, True or False, and uid as its decimal
        /// digits.
        /// </summary>
        public async Task<string> InsertCityMstDetailsAsync(CityMstModel item)
        {
            var values = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("uid", item.uid.ToString()),
                new KeyValuePair<string, string>("cityname", item.CityName),
                new KeyValuePair<string, string>("statename", item.stateName),
                new KeyValuePair<string, string>("countrycode", item.CountryCode),
                new KeyValuePair<string, string>("mobiledigit", item.MobileDigit),
                new KeyValuePair<string, string>("isnative", item.isNative.ToString()),
                new KeyValuePair<string, string>("isresident", item.isResident.ToString()),
                new KeyValuePair<string, string>("issignup", item.isSignup.ToString()),
                new KeyValuePair<string, string>("cityinfo", item.CityInfo),
                new KeyValuePair<string, string>("communityid", InitData.CommunityID.ToString())
            });
            var httpClient = new HttpClient();
            // PostAsync throws only when the request itself fails; a 4xx or 5xx answer is read and
            // returned like any other body.
            var response = await httpClient.PostAsync(InitData.URL + "city", values);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Only uid and cityname identify the city here; no community id goes with the delete.
        /// </summary>
        public async Task<string> DeleteCityMstDetailsAsync(CityMstModel item)
        {
            var values = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("uid", item.uid.ToString()),
                new KeyValuePair<string, string>("cityname", item.CityName)
            });
            var httpClient = new HttpClient();
            var response = await httpClient.PostAsync(InitData.URL + "city/DeleteCity", values);
            return await response.Content.ReadAsStringAsync();
        }
    }
}
