/*
 * Pairs an appsid with the url string kept for it.
 */
namespace Community.Models
{
    public class ClassApiURL
    {
        public string  appsid { get; set; }
        public string url { get; set; }
    }
}
