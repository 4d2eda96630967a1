/*
 * Shows a full-page advertisement over a given page when the server has one. The constructor
 * stores the page and three placement flags and starts LoadAdvt at once, so the request begins as
 * soon as the object exists. LoadAdvt posts the community id, reads a JSON list of ads, pushes
 * AdvertismentViewV2 for the first one if it has an image, and then reports through GetAdvt.
 */
using Community.Models;
using Community.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Community.Services
{
    public class Advertise
    {
        /// <summary>
        /// Called with true only after an ad page was pushed; never called when no ad is shown, and
        /// may stay unset.
        /// </summary>
        public Action<bool> GetAdvt { get; set; }

        Page AdvtOn;
        bool _isDashBoard;
        bool _isFamilyDetails;
        bool _isMatrimonial;
        
        public Advertise(Page page, bool isDashBoard=true, bool isFamilyDetails=false, bool isMatrimonial=false)
        {
            AdvtOn = page;
            _isDashBoard = isDashBoard;
            _isFamilyDetails = isFamilyDetails;
            _isMatrimonial = isMatrimonial;
            LoadAdvt();
        }


        /// <summary>
        /// Fire-and-forget from the constructor, so any failure (network, bad JSON)
        /// ends silently in the empty catch.
        /// </summary>
        async void LoadAdvt()
        {
            try
            {
                var content = new FormUrlEncodedContent(new[] {new KeyValuePair<string, string>("communityid", InitData.CommunityID.ToString()) });
                var httpClient = new HttpClient();
                // The flags go into the query through bool.ToString(), so they arrive as "True" or
                // "False"; the community id travels as a form field.
                var AdvtResult = await httpClient.PostAsync(InitData.URL + "Advertisment/GETAdvt?Dashboard="+ _isDashBoard.ToString() + "&FamilyDetails="+ _isFamilyDetails.ToString() + "&Matrimonial="+ _isMatrimonial.ToString(), content);

                var AdvtContent = await AdvtResult.Content.ReadAsStringAsync();
                // A JSON "null" body deserializes to null and makes the collection constructor
                // throw, which lands in the catch.
                ObservableCollection<ModelAdvertismentImage> _adv = new ObservableCollection<ModelAdvertismentImage>(JsonConvert.DeserializeObject<List<ModelAdvertismentImage>>(AdvtContent));

                if (_adv.Count>0)
                {
                    ModelAdvertismentImage img = _adv.FirstOrDefault();
                    if (img.advtimage != null) {
                        // Only the first ad is shown, and seconds is truncated to int, so 4.9
                        // becomes 4.
                        await AdvtOn.Navigation.PushAsync(new AdvertismentViewV2(img.advtimage, (int)img.seconds));
                        GetAdvt?.Invoke(true);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        
        public class ModelAdvertismentImage
        {
            public decimal advtid { get; set; }
            public string advtimage { get; set; }
            public decimal seconds { get; set; }
            /// <summary>
            /// Decodes advtimage from Base64 each time the stream is opened; text that is not valid
            /// Base64 throws FormatException at that point.
            /// </summary>
            public ImageSource pImg
            {
                get
                {
                    return ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(Convert.FromBase64String(advtimage));
                    });
                }
            }
        }
    }
}
