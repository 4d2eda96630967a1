namespace Community.Models
{
    /// <summary>
    /// Country dialling code; _countrycode is the picker text.
    /// </summary>
    public class ClassCountryCode
    {
        public string countrycode { get; set; }
        public string _countrycode { get; set; }
        public int mobiledigit { get; set; }
        public string mapcountrycode { get; set; }
    }
}
