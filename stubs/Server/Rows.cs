// Stand-in for the app's backend: the shapes of the rows it answers, with the lower-case keys the
// app's models read (ModelFamilyDetails, ClsPrivar, ClsMatriMonial, ClassCityMst ...).
using System.Text.Json;

namespace Community.Server;

public static class Rows
{
    static string D(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss");
    static string Dn(DateTime? d) => d.HasValue ? D(d.Value) : null;

    public static object City(Store db, City c) => new
    {
        cityid = c.CityId, communityid = c.CommunityId, communiyid = c.CommunityId,
        isnative = c.IsNative, isresident = c.IsResident, issignup = c.IsSignup,
        cityname = c.CityName, statename = c.StateName, country = c.Country, countrycode = c.CountryCode,
        mobiledigit = c.MobileDigit, smsenable = c.SmsEnable, cityinfo = c.CityInfo,
        familycount = db.Families.Count(f => f.CityId == c.CityId && !f.IsBlocked),
        personscount = db.Persons.Count(p => !p.IsDeleted && db.ResidentCity(p)?.CityId == c.CityId),
    };

    public static object Community(Store db, CommunityRecord c) => new
    {
        communityid = c.CommunityId, communityname = c.CommunityName, communityalias = c.CommunityAlias,
        dispname = c.DispName, appsid = c.AppsId, custcareno = c.CustCareNo, defaultlang = c.DefaultLang,
        eulalink = c.EulaLink, storeurl = c.StoreUrl, youtubelink = c.YouTubeLink,
        merchantid = c.MerchantId, merchantkey = c.MerchantKey, industrytype = c.IndustryType,
        transactionurl = c.TransactionUrl, transactionstatusurl = c.TransactionStatusUrl,
        transactionwebsite = c.TransactionWebsite, getdonation = c.GetDonation, sharelinktitle = c.ShareLinkTitle,
        appsversion = c.AppsVersion,
    };

    /// <summary>May the viewer change this person's record (admin, or the same family)?</summary>
    public static bool CanEdit(Person viewer, Person p) => viewer != null && (Store.IsAdmin(viewer) || viewer.FamilyId == p.FamilyId);

    public static bool FamilyComplete(Store db, int familyId)
    {
        var main = db.MainOf(familyId);
        return main != null && main.PerAddr != "" && main.PerArea != "" && main.Longitude != 0;
    }

    public static Fair OpenFair(Store db, int communityId) =>
        db.Fairs.Where(f => f.CommunityId == communityId && f.EndDate >= DateTime.Now).OrderBy(f => f.FairDate).FirstOrDefault();

    /// <summary>ModelFamilyDetails: one member of a family as FamilyDetails lists and edits it.</summary>
    public static object FamilyMember(Store db, Person p, Person viewer)
    {
        var fam = db.FamilyOf(p);
        var edit = CanEdit(viewer, p);
        var fair = OpenFair(db, fam?.CommunityId ?? 0);
        var city = db.ResidentCity(p);
        return new
        {
            personid = p.PersonId, familyid = p.FamilyId, communityid = fam?.CommunityId ?? 0,
            membername = p.MemberName, relation_id = p.RelationId, relationid = p.RelationId, relation = db.RelationName(p.RelationId),
            maternalhome = p.MaternalHome, dob = D(p.Dob), age = Store.Age(p.Dob),
            birthtime = "1900-01-01T" + (TimeSpan.TryParse(p.BirthTime, out var bt) ? bt : TimeSpan.Zero).ToString(@"hh\:mm\:ss"),
            birthplace = p.BirthPlace, gender = p.Gender, gendername = db.GenderName(p.Gender),
            matstatus = p.MatStatus, statusname = db.StatusName(p.MatStatus),
            inlaw_native = p.InLaw_Native, husbandname = p.HusbandName, height = p.Height, weight = p.Weight,
            education_type = p.Education_Type, education = p.Education,
            occupation_id = p.Occupation_Id, occupation = db.OccupationName(p.Occupation_Id),
            jobcompany = p.JobCompany, jobdesignation = p.JobDesignation, nativearea = p.NativeArea,
            nativename = db.NativeName(p), peraddr = p.PerAddr, perarea = p.PerArea,
            percityid = city?.CityId ?? 0, cityname = city?.CityName ?? "", perpin = p.PerPin,
            residentid = p.ResidentId, residenttype = db.ResidentName(p.ResidentId),
            countrycode = db.CountryCodeOf(p), mobileno = p.MobileNo, alternateno = p.AlternateNo, emailid = p.EmailId,
            bloodgroup = p.BloodGroup, notes = p.Notes, preferredcountry = p.PreferredCountry, preferredcommunity = p.PreferredCommunity,
            donateblood = p.DonateBlood, latitude = p.Latitude, longitude = p.Longitude,
            deletelock = p.DeleteLock, ismain = p.IsMain, usertype = p.UserType, photoimage = p.PhotoImage,
            translateservice = p.TranslateService, communitylanguage = p.CommunityLanguage,
            businessdata = p.Business == null ? null : new[] { new
            {
                businessname = p.Business.BusinessName, description = p.Business.Description,
                businessaddress = p.Business.BusinessAddress, businessarea = p.Business.BusinessArea,
                gstno = p.Business.GstNo, categoryid = p.Business.CategoryId, cityid = p.Business.CityId,
                sellingarea = p.Business.SellingArea,
            } },
            update_dt = D(p.Update_Dt), updateby = db.GetPerson(p.UpdateBy)?.MemberName ?? "",
            // what the viewer may do with this row
            btndelete = edit && !p.IsMain && !p.DeleteLock && viewer.PersonId != p.PersonId,
            issetmain = edit && !p.IsMain && p.MobileNo != "" && Store.Age(p.Dob) >= 18,
            ismove = viewer?.UserType == 0 && !p.IsMain,
            isseperate = edit && !p.IsMain && p.MatStatus == 0 && Store.Age(p.Dob) >= 21,
            addinfair = edit && fair != null && db.Marriageable(p) && Store.Age(p.Dob) >= 18
                        && !db.FairRegistrations.Any(r => r.FairId == fair.FairId && r.PersonId == p.PersonId),
            fullview = viewer?.UserType == 0 || FamilyComplete(db, p.FamilyId),
        };
    }

    /// <summary>ClsPrivar: one person as PersonDetails shows them to the viewer.</summary>
    public static Dictionary<string, object> Profile(Store db, Person p, Person viewer, bool withFamily = true)
    {
        var fam = db.FamilyOf(p);
        var com = db.CommunityOf(p);
        var city = db.ResidentCity(p);
        var cc = db.CountryCodeOf(p);
        bool admin = viewer?.UserType == 0;
        bool same = viewer != null && viewer.FamilyId == p.FamilyId;
        var d = new Dictionary<string, object>
        {
            ["personid"] = p.PersonId, ["familyid"] = p.FamilyId, ["communityid"] = fam?.CommunityId ?? 0,
            ["communityname"] = com == null ? "" : com.CommunityName + ", " + com.CommunityAlias,
            ["profileid"] = db.ProfileId(p), ["membername"] = p.MemberName, ["gender"] = p.Gender,
            ["gendername"] = db.GenderName(p.Gender), ["relation"] = db.RelationName(p.RelationId),
            ["photoimage"] = p.PhotoImage, ["photoangle"] = p.PhotoAngle, ["notes"] = p.Notes,
            ["peraddr"] = p.PerAddr, ["perarea"] = p.PerArea, ["cityname"] = city?.CityName ?? "", ["perpin"] = p.PerPin,
            ["peraddr_0"] = string.Join(", ", new[] { p.PerAddr, p.PerArea, city?.CityName, city?.StateName }.Where(x => !string.IsNullOrEmpty(x)))
                            + (p.PerPin != "" ? " - " + p.PerPin : ""),
            ["latitude"] = p.Latitude, ["longitude"] = p.Longitude, ["mapcountrycode"] = db.MapCountryCode(city?.CountryCode ?? cc),
            ["nativename"] = db.NativeName(p), ["nativearea"] = p.NativeArea, ["maternalhome"] = p.MaternalHome,
            ["inlaw_native"] = p.InLaw_Native, ["husbandname"] = p.HusbandName,
            ["view_inlaw_native"] = p.MatStatus == 0 && p.InLaw_Native != "",
            ["residentid"] = p.ResidentId, ["residenttype"] = db.ResidentName(p.ResidentId),
            ["dob"] = D(p.Dob), ["age"] = Store.Age(p.Dob),
            ["view_dob"] = p.Dob.ToString("dd-MMM-yyyy") + (db.Marriageable(p) && p.BirthTime != "00:00:00" ? " " + p.BirthTime.Substring(0, Math.Min(5, p.BirthTime.Length)) + (p.BirthPlace != "" ? ", " + p.BirthPlace : "") : ""),
            ["matstatus"] = p.MatStatus, ["statusname"] = db.StatusName(p.MatStatus),
            ["height"] = p.Height, ["weight"] = p.Weight, ["education"] = p.Education, ["education_type"] = p.Education_Type,
            ["occupation"] = db.OccupationName(p.Occupation_Id), ["jobcompany"] = p.JobCompany, ["jobdesignation"] = p.JobDesignation,
            ["bloodgroup"] = p.BloodGroup, ["emailid"] = p.EmailId, ["mobileno"] = p.MobileNo, ["alternateno"] = p.AlternateNo,
            ["countrycode"] = cc, ["countrycoderesi"] = city?.CountryCode ?? cc,
            ["callingurl"] = p.MobileNo != "" ? "tel:+" + cc + p.MobileNo : "",
            ["callingurl2"] = p.AlternateNo != "" ? "tel:+" + cc + p.AlternateNo : "",
            ["profilenotes"] = db.ProfileNotes.FirstOrDefault(n => n.PersonId == p.PersonId && n.NotesFamilyId == (viewer?.FamilyId ?? -1))?.ProfileNotes ?? "",
            ["update_dt"] = D(p.Update_Dt), ["updateby"] = db.GetPerson(p.UpdateBy)?.MemberName ?? "",
            // login details only for an admin viewer (the app hides them when null)
            ["logintime"] = admin ? Dn(p.LoginTime) : null, ["deviceinfo"] = admin ? p.DeviceInfo : null,
            ["matrimonialhide"] = p.MatrimonialHide, ["hidecontacts"] = p.HideContacts,
            ["viewcounts"] = db.ViewLogs.Count(v => v.PersonId == p.PersonId),
            ["isfavorite"] = viewer != null && db.Favorites.Any(f => f.PersonId == viewer.PersonId && f.FavoriteId == p.PersonId),
            ["usertype"] = p.UserType, ["usertypename"] = db.UserTypeName(p.UserType),
            ["viewprofile"] = !db.IsBlocked(p),
            ["btnsettings"] = admin || same || Store.IsAdmin(viewer),
            ["btnqrcode"] = admin || same,
            ["btnchangecommunity"] = admin,
            ["btnaddcommittee"] = Store.IsAdmin(viewer) && !db.Committee.Any(c => c.PersonId == p.PersonId),
            ["btnchangerights"] = admin,
            ["updateinfo"] = admin || same,
            ["isedit"] = CanEdit(viewer, p),
        };
        var b = p.Business;
        d["businessinfo"] = b == null ? null : JsonSerializer.Serialize(new[] { new
        {
            categoryname = db.BusinessCategories.FirstOrDefault(c => c.CategoryId == b.CategoryId)?.CategoryName ?? "",
            businessname = b.BusinessName, description = b.Description, businessaddress = b.BusinessAddress,
            businessarea = b.BusinessArea, cityname = db.CityName(b.CityId),
        } }, Store.Json);
        var others = db.Members(p.FamilyId).Where(m => m.PersonId != p.PersonId).ToList();
        d["familypersons"] = !withFamily || others.Count == 0 ? null
            : JsonSerializer.Serialize(others.Select(m => Profile(db, m, viewer, false)).ToList(), Store.Json);
        return d;
    }

    /// <summary>ClsMatriMonial: one search result.</summary>
    public static object MatrimonialRow(Store db, Person p, Person viewer)
    {
        var city = db.ResidentCity(p);
        var fam = db.FamilyOf(p);
        var seen = db.ViewLogs.Where(v => v.PersonId == p.PersonId && v.ViewBy == (viewer?.PersonId ?? 0)).OrderBy(v => v.ViewDate).LastOrDefault();
        return new
        {
            personid = p.PersonId, familyid = p.FamilyId, profileid = db.ProfileId(p), membername = p.MemberName,
            gender = p.Gender, gendername = db.GenderName(p.Gender), dob = D(p.Dob), age = Store.Age(p.Dob),
            dob_age = p.Dob.ToString("dd-MMM-yyyy") + " (" + Store.Age(p.Dob) + " yrs)",
            matstatus = p.MatStatus, statusname = db.StatusName(p.MatStatus),
            education = p.Education, education_type = p.Education_Type, height = p.Height, weight = p.Weight,
            nativename = db.NativeName(p), maternalhome = p.MaternalHome, cityname = city?.CityName ?? "",
            country = city?.Country ?? "", residenttype = db.ResidentName(p.ResidentId),
            communityarea = fam?.CommunityArea ?? "", communitygrouptitle = db.GroupTitle(fam?.CommunityGroup ?? 0),
            photoimage = p.PhotoImage, viewcounts = db.ViewLogs.Count(v => v.PersonId == p.PersonId),
            viewfrom = seen?.ViewFrom ?? "", isviewed = seen != null,
            isvisible = !p.MatrimonialHide, fullview = FamilyComplete(db, p.FamilyId),
        };
    }
}
