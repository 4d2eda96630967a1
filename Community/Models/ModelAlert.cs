/*
 * A single-field row holding one alert text.
 */
namespace Community.Models
{
    public class ModelAlert
    {
        public string alert { get; set; }
    }
}
