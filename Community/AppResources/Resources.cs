/*
 * Holds the app's English texts as static string properties and lets XAML look them up by key.
 * ProvideValue finds the static property whose name equals Key by reflection. Because of this, a
 * property's name is the key used in markup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Community.AppResources
{
    /// <summary>
    /// The app's texts (English). Also a markup extension, so XAML can say {Lang:Resources Key}.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class Resources : IMarkupExtension<string>
    {
        public string Key { get; set; }

        /// <summary>
        /// When no public static property has that name, GetProperty returns null, ?. gives null,
        /// and the key itself is shown. For example, Key "BTNSave" yields "Save", while a key such
        /// as "BTNSaev" is displayed as "BTNSaev".
        /// </summary>
        public string ProvideValue(IServiceProvider serviceProvider) => (string)typeof(Resources).GetProperty(Key)?.GetValue(null) ?? Key;

        /// <summary>
        /// The non-generic interface member forwards to the typed method, so both paths give the
        /// same text.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        /// <summary>
        /// Renaming any of these properties silently breaks the XAML that names it. Lookup is by
        /// reflection, so the screen would show the raw key instead of failing at build time.
        /// </summary>
        public static string Age => "Age";
        public static string AlternateNo => "Alternate No.";
        public static string AnotherOption => "Having trouble? Try another option";
        /// <summary>
        /// BTNClose and Close hold the same text under two keys; each key stays reachable on its
        /// own.
        /// </summary>
        public static string BTNClose => "Close";
        public static string BTNDelete => "Delete";
        public static string BTNNext => "Next";
        public static string BTNSave => "Save";
        public static string BTNSearch => "Search";
        public static string BTNWithoutPhoto => "Save without photo";
        public static string Close => "Close";
        public static string Community => "Community";
        public static string CommunityArea => "Community area";
        public static string ERRDataMissing => "Some details are missing";
        public static string ERRFamilyDetailsRequired => "Please complete your family details first";
        public static string ERRFirstPersonDetails => "Please fill in the maternal home of the first member first";
        public static string ERRHeightWeight => "Enter a valid height and weight";
        public static string ERRInLawData => "Enter the in-law native and husband's name (3 letters or more)";
        public static string ERRJobsData => "Enter the company and designation";
        public static string ERRNotValidRelation => "Select a valid relation";
        public static string ERRPhotoRequired => "A photo is required";
        public static string ERRWrongBirthDate => "The birth date does not fit the relation";
        public static string Education => "Education";
        public static string EntryNoofPax => "No. of guests";
        public static string ExitMobileEditing => "Cancel mobile change";
        public static string Height => "Height";
        public static string HomeLocationError => "Set the home location";
        public static string InformationTitle => "Information";
        public static string Latitude => "Latitude";
        public static string Longitude => "Longitude";
        public static string MaritalStatus => "Marital status";
        public static string MaternalHome => "Maternal home";
        public static string MatrimonialCharacter => "Search for";
        public static string MatrimonialCharacterError => "No unmarried member in your family to search for";
        /// <summary>
        /// This is a string.Format pattern with placeholders {0} through {7}, so callers must pass
        /// at least eight arguments or Format throws a FormatException. "\n" puts each detail on
        /// its own line of the message.
        /// </summary>
        public static string MatrimonialFairDetails => "Matrimonial fair of {0}\nDate: {1} {2}\nPlace: {3}\nLast date: {4}\nFee (female): {5}\nFee (male): {6}\n{7}\nDo you want to register?";
        public static string MatrimonialPreferredCountry => "Preferred country";
        public static string Menu08 => "App users";
        public static string MobileNo => "Mobile No.";
        public static string MsgOTPLimited => "Too many OTP requests. Please try again later";
        public static string Native => "Native place";
        public static string NeedHelp => "Need help? Call us";
        public static string No => "No";
        public static string NoOfRecords => "Record(s)";
        public static string Ok => "Ok";
        public static string OptOut => "Opt out";
        public static string PostPublish => "Who can see this story";
        public static string RegVldSelectCityName => "Please enter the city name";
        public static string ResidentType => "Resident type";
        public static string Send => "Send";
        public static string ThankYouMassWedding => "Thank you for your confirmation";
        /// <summary>
        /// UnderMaintenance01 to 04 are four separate lines of one maintenance message.
        /// </summary>
        public static string UnderMaintenance01 => "Under maintenance";
        public static string UnderMaintenance02 => "The server is being updated.";
        public static string UnderMaintenance03 => "Please try again after some time.";
        public static string UnderMaintenance04 => "Sorry for the inconvenience.";
        public static string Weight => "Weight";
        public static string Yes => "Yes";
    }
}
