/*
 * Turns a pushed command string into an action on the current page. The constructor only stores
 * the page and the command. ShowNotification then tests the upper-cased command against each
 * prefix in turn, as separate ifs rather than else-if. For id commands it pushes a detail page
 * built from the number after the first colon. URLs go either to the external launcher or to an
 * in-app web view, and LOGOUT clears the stored login and resets the main page.
 */
using Community.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Community.Services
{
    public class NotificationService
    {
        string mFCMCommand;
        Xamarin.Forms.Page currentpage;
        public NotificationService(Xamarin.Forms.Page CurrentPage, string FCMCommand)
        {
            mFCMCommand = FCMCommand;
            currentpage = CurrentPage;
        }

        public void ShowNotification()
        {
            if (mFCMCommand.ToUpper().StartsWith("PROFILE"))
            {
                // "profile:42" yields 42. With no colon the [1] index throws, and non-numeric text
                // throws FormatException; neither is caught here.
                int iProfileID = int.Parse(mFCMCommand.Split(":")[1]);
                currentpage.Navigation.PushAsync(new Views.PersonDetails(iProfileID, "NOTI", true,0));
            }

            if (mFCMCommand.ToUpper().StartsWith("STORYID"))
            {
                int iStoryID = int.Parse(mFCMCommand.Split(":")[1]);
                currentpage.Navigation.PushAsync(new Views.StoryBoard(iStoryID));
            }

            if (mFCMCommand.ToUpper().StartsWith("NEWSIGNUP"))
            {
                int iSignUpId = int.Parse(mFCMCommand.Split(":")[1]);
                currentpage.Navigation.PushAsync(new Views.SignupInfo(iSignUpId));
            }

            if (mFCMCommand.ToUpper().StartsWith("REFSIGNUP"))
            {
                int iSignUpId = int.Parse(mFCMCommand.Split(":")[1]);
                currentpage.Navigation.PushAsync(new Views.SignupInfo(iSignUpId));
            }

            if (mFCMCommand.ToUpper().StartsWith("HTTP"))
            {
                string _Weburl = mFCMCommand;
                if (_Weburl != "")
                {
                    if (_Weburl.ToUpper().Contains("YOUTUBE") || _Weburl.ToUpper().Contains("YOUTU.BE"))
                    {
                        try
                        {
                            // OpenAsync is not awaited, so the catch only sees exceptions raised
                            // before it returns, such as a malformed string rejected by the Uri
                            // constructor.
                            Xamarin.Essentials.Launcher.OpenAsync(new Uri(_Weburl));
                        }
                        catch (Exception exc)
                        {
                            currentpage.DisplayAlert("Not Installed", "YouTube Not Installed...!\n" + exc.Message, "ok");
                        }
                    }
                    else
                    {
                        currentpage.Navigation.PushAsync(new OpenWebView(_Weburl));
                    }
                }
            }
            if (mFCMCommand.ToUpper().StartsWith("LOGOUT"))
            {
                // Drops the stored LoginID and starts saving the properties without awaiting, then
                // replaces the whole navigation stack with Login.
                Application.Current.Properties.Remove("LoginID");
                Application.Current.SavePropertiesAsync();
                Application.Current.MainPage = new Login();
            }

        }
    }
}
