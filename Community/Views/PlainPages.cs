/*
 * Declares bare ContentPages that set only a Title and no content. Fourteen take the title from a
 * single string argument, which suits callers that build pages by reflection with one string;
 * three set a fixed title instead.
 */
using Xamarin.Forms;

namespace Community.Views
{
    // Pages that the dashboard opens but whose content is not part of this app yet: each shows its title.
    public class Business : ContentPage
    {
        /// <summary>
        /// The one-string constructor is the only one, so the page can be built only with a title
        /// argument, and a parameterless reflection call fails.
        /// </summary>
        public Business(string title)
        {
            Title = title;
        }
    }

    public class ShoppingDashboard : ContentPage
    {
        public ShoppingDashboard(string title)
        {
            Title = title;
        }
    }

    public class ListFavorites : ContentPage
    {
        public ListFavorites(string title)
        {
            Title = title;
        }
    }

    public class Messages : ContentPage
    {
        public Messages(string title)
        {
            Title = title;
        }
    }

    public class Jobs : ContentPage
    {
        public Jobs(string title)
        {
            Title = title;
        }
    }

    public class Recipe : ContentPage
    {
        public Recipe(string title)
        {
            Title = title;
        }
    }

    public class BloodDonnerGroup : ContentPage
    {
        public BloodDonnerGroup(string title)
        {
            Title = title;
        }
    }

    public class MyReview : ContentPage
    {
        public MyReview(string title)
        {
            Title = title;
        }
    }

    public class Committee : ContentPage
    {
        public Committee(string title)
        {
            Title = title;
        }
    }

    public class Traditional : ContentPage
    {
        public Traditional(string title)
        {
            Title = title;
        }
    }

    public class ChangeCommunity : ContentPage
    {
        public ChangeCommunity(string title)
        {
            Title = title;
        }
    }

    public class NewCommittee : ContentPage
    {
        public NewCommittee(string title)
        {
            Title = title;
        }
    }

    public class Troubleshooting : ContentPage
    {
        public Troubleshooting(string title)
        {
            Title = title;
        }
    }

    public class ListNotifications : ContentPage
    {
        /// <summary>
        /// Parameterless, unlike the title-taking pages, so it is built with no arguments.
        /// </summary>
        public ListNotifications()
        {
            Title = "Notifications";
        }
    }

    public class Donation : ContentPage
    {
        public Donation()
        {
            Title = "Donation";
        }
    }

    public class SignUpCommunity : ContentPage
    {
        public SignUpCommunity(string countrycode, string mobileno)
        {
            Title = "New community";
        }
    }
}

namespace Community.Views.FamilyBook
{
    /// <summary>
    /// Inside Community.Views the simple name FamilyBook resolves to this namespace, so code there
    /// has to write FamilyBook.FamilyBook to reach the class.
    /// </summary>
    public class FamilyBook : ContentPage
    {
        public FamilyBook(string title)
        {
            Title = title;
        }
    }
}
