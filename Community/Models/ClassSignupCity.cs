namespace Community.Models
{
    /// <summary>
    /// City row with int id and digit count, for Signup's native and city pickers.
    /// </summary>
    public class ClassSignupCity
    {
        public int cityid { get; set; }
        public string cityname { get; set; }
        public string countrycode { get; set; }
        public int mobiledigit { get; set; }
    }
}
