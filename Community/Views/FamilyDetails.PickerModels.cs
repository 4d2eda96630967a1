/*
 * Declares small private data shapes for the family details page and holds the selection tests for
 * three of its pickers. The shapes carry option lists for the pickers and a named map position.
 * Each test takes one option record and checks whether its text equals the entry currently
 * selected in the matching picker, so it can serve as a predicate over that picker's option list.
 */
using Community.Controls;
using Community.Models;
using Community.Resx;
using Community.View_Models;
using Community.ViewModels;
using Community.Views.ReceiptView;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Screenshot;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Community.Views
{
    public partial class FamilyDetails : ContentPage
    {
        private class MatrimonialCommunityArea
        {
            public string communitygrouptitle { get; set; }
        }
        /// <summary>
        /// Holds one option list per picker category. The area and community entries use the nested
        /// types declared here.
        /// </summary>
        private class ModelPickers
        {
            public List<ModelBusinessCategory> businesscategory { get; set; }
            public List<ClassCityMst> businesscity { get; set; }
            public List<ClsResident> residenttype { get; set; }
            public List<ClsEducation> educationtype { get; set; }
            public List<ClsBloodgroup> bloodgrouptype { get; set; }
            public List<ClsGender> gendertype { get; set; }
            public List<ClsMatstatus> matstatusmst { get; set; }
            public List<ClsRelation> relationmst { get; set; }
            public List<ClsOccupation> occupationmst { get; set; }
            public List<MatrimonialCountry> matrimonial_country { get; set; }
            public List<modelBusinessCity> businessarea { get; set; }
            public List<MatrimonialCommunityArea> communitygrouptitle { get; set; }
        }
        private class modelBusinessCity
        {
            public string cityname { get; set; }
        }

        /// <summary>
        /// Compares ordinally and case-sensitively against the displayed text. SelectedIndex must
        /// be a valid index: at -1, with nothing chosen, the Items lookup throws, and a null
        /// relation value throws as well.
        /// </summary>
        private bool IsSelectedRelation(ClsRelation x)
        {
            return x.relation.Equals(PicRelation.Items[PicRelation.SelectedIndex]);
        }

        /// <summary>
        /// Same preconditions as the relation test, applied to the marital status picker.
        /// </summary>
        private bool IsSelectedMatStatus(ClsMatstatus x)
        {
            return x.statusname.Equals(PicMatStatus.Items[PicMatStatus.SelectedIndex]);
        }

        /// <summary>
        /// Same preconditions as the relation test, applied to the occupation picker.
        /// </summary>
        private bool IsSelectedOccupation(ClsOccupation x)
        {
            return x.occupation.Equals(PicOccupation.Items[PicOccupation.SelectedIndex]);
        }

        /// <summary>
        /// Pairs a map Position with a display name.
        /// </summary>
        private class myCurrPlace
        {
            public Position currposition { get; set; }
            public string MyName { get; set; }
        }
    }
}
