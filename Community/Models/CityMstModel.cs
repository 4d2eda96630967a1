namespace Community.Models
{
    /// <summary>
    /// A city as CityMst saves or deletes it through RESTServices; uid 0 adds a new city.
    /// </summary>
    public class CityMstModel
    {
        public int uid { get; set; }
        public string CityName { get; set; }
        public string stateName { get; set; }
        public string CountryCode { get; set; }
        public string MobileDigit { get; set; }
        public bool isNative { get; set; }
        public bool isResident { get; set; }
        public bool isSignup { get; set; }
        public string CityInfo { get; set; }
    }
}
