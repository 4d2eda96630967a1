/*
 * Sets up the PersonDetails page: the constructor stores the person to show and how the page was
 * opened, gives ListLogs its cell template, turns six icon views into tap targets and starts
 * LoadData. The other handlers close the image viewer or open a stored calling URL through the
 * Xamarin.Essentials Launcher. The global using makes Community.Models visible in every file of
 * the project.
 */
global using Community.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Community.Views
{
    public partial class PersonDetails : ContentPage
    {
        private int mPersonID, mViewFor, mCommunityID, mFamilyID;
        private string mSrchFrom, mMemberName, mCallingURL1, mCallingURL2;
        private bool mShowFamilyBtn, isNewLoad;
        private ClsPrivar mDatas;
        private ObservableCollection<ClassSamajMst> PickerCommunity;
        private ObservableCollection<ClassCityMst> PickerNative, PickerCity;
        private ObservableCollection<ModelUserType> PickerUserType;

        public PersonDetails(int PersonID, string SrchFrom, bool ShowFamilyBtn = true, int ViewFor = 0)
        {
            InitializeComponent();
            mPersonID = PersonID;
            mSrchFrom = SrchFrom;
            mShowFamilyBtn = ShowFamilyBtn;
            mViewFor = ViewFor;
            ListLogs.ItemTemplate = new DataTemplate(LoadPersonCell);
            btnFamilyIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnFamily_Clicked) });
            // Both family icons run the same btnFamily_Clicked handler.
            btnFamilyTreeIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnFamily_Clicked) });
            btnFavorite.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnFavorite_Clicked) });
            btnQRCode.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(btnQRCode_Clicked) });
            // Settings and message taps only unhide their pop-ups; nothing is loaded.
            btnSettings.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Settings_Selection.IsVisible = true) });
            btnMessage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SendMessage_Data.IsVisible = true) });
            LoadData();
        }

        private void btnCloseImage_Clicked(object sender, EventArgs e)
        {
            View_Image.IsVisible = false;
        }

        private async void MnuCall1_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null or relative mCallingURL1 makes the Uri constructor throw; that and any
                // Launcher failure are swallowed, so the tap simply does nothing.
                await Launcher.OpenAsync(new Uri(mCallingURL1));
            }
            catch (Exception)
            {
            }
        }

        private async void MnuCall2_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Launcher.OpenAsync(new Uri(mCallingURL2));
            }
            catch (Exception)
            {
            }
        }
    }
}
