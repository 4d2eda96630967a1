using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;
using Community.Controls;
using Community.Helpers;
using Community.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Community.Views
{
    public partial class StoryBoard : ContentPage
    {
        class storyinfo
        {
            public int storyid { get; set; }
            public int storyby { get; set; }
            public string storydescription { get; set; }
            public int countlike { get; set; }
            public int noofmedia { get; set; }
            public DateTime storydate { get; set; }
            public string membername { get; set; }
            public string communityname { get; set; }
            public string tiny_photoimage { get; set; }
            public ImageSource pImg
            {
                get
                {
                    if (tiny_photoimage != null)
                    {
                        // The base64 text is decoded each time the stream factory runs.
                        // Convert.FromBase64String throws FormatException if the text is not valid
                        // base64.
                        return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(tiny_photoimage)));
                    }
                    else
                    {
                        // The string converts implicitly to an ImageSource, so this falls back to
                        // a bundled icon file.
                        return "icon_male.png";
                    }
                }
            }
            public List<mediadata> media { get; set; }
            public bool isedit { get; set; }
            public bool isadd { get; set; }
            public string communityarea { get; set; }
            public string communityareagroup { get; set; }
            public bool isMedia
            {
                get
                {
                    // Any non-null list counts as media, even one with no items.
                    if (media == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            public bool isLink
            {
                get
                {
                    // The check is case-insensitive and requires a non-null description. isText
                    // reads this property too.
                    if(storydescription.ToLower().StartsWith("https://") || storydescription.ToLower().StartsWith("http://"))
                    {
                       return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            public bool isText
            {
                get
                {
                    // isText is always the opposite of isLink.
                    if(isLink)
                    {
                        return false;
                    }
                    else
                    {
                        return !isLink;
                    }
                }
            }
        }
        class mediadata
        {
            public int mediaid { get; set; }
            public string medianame { get; set; }
            public string medialocation { get; set; }
            public string path
            {
                get
                {
                    // This is an exact, case-sensitive match. For example, medianame "a.jpg" on
                    // "Server" yields InitData.URL + "storydata/a.jpg".
                    if (medialocation == "Server")
                    {
                        return InitData.URL + "storydata/" + medianame;

                    }
                    else
                    {
                        return medianame;
                    }
                }
            }
            public ImageSource _medianame
            {
                get
                {
                    // Unlike path, a server name that already starts with http in any case is
                    // passed through unchanged. Names at any other location are returned as plain
                    // strings and loaded as file images.
                    if (medialocation == "Server" && medianame.ToLower().StartsWith("http") == false)
                    {
                        return new Uri(InitData.URL + "storydata/" + medianame);
                    }
                    else
                    {
                        return medianame;                     
                    }
                }
            }
            public bool isdeleted { get; set; }

        }
    }
}
