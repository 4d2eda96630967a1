/*
 * Carries one city record for a community: native flag, city, state and country names,
 * countrycode, mobiledigit and whether smsenable is on.
 */
using Newtonsoft.Json;

namespace Community.Models
{
    class ClassCityMst
    {
        public decimal cityid { get; set; }
        public decimal communityid { get; set; }
        public bool isnative { get; set; }
        public string cityname { get; set; }
        public string statename { get; set; }
        public string country { get; set; }
        public string countrycode { get; set; }
        public decimal mobiledigit { get; set; }
        public bool smsenable { get; set; }
    }
}
