/*
 * Carries a city record with names, country data, cityinfo, resident and signup flags and family
 * and person counts, and adds two read-only views: mobiledigit as an int and the city joined with
 * its state.
 */
using Newtonsoft.Json;

namespace Community.Models
{
    class ModelCityMst
    {
        public decimal cityid { get; set; }
        public decimal communiyid { get; set; }
        public bool isnative { get; set; }
        public string cityname { get; set; }
        public string statename { get; set; }
        public string country { get; set; }
        public string countrycode { get; set; }
        public string cityinfo { get; set; }

        public decimal mobiledigit { get; set; }

        /// <summary>
        /// Casts the decimal and drops any fraction, so 10.7 gives 10; a value beyond int range
        /// throws OverflowException.
        /// </summary>
        public int _mobiledigit
        {
            get
            {
                return (int)mobiledigit;
            }
        }
        public bool isresident { get; set; }
        public bool issignup { get; set; }
        public string fullcityname
        {
            get
            {
                return cityname + ", " + statename;
            }
        }

        public int familycount { get; set; }

        public int personscount { get; set; }
    }
}
