// Stand-in for the app's backend: families and persons:
// member lists and lookups, add/update/delete, photo, move/separate, profile view, favourites,
// messages, notes, rights, updated records.
using System.Globalization;

namespace Community.Server;

public static class FamilyApi
{
    public static void Map(Api api)
    {
        var db = api.Db;

        api.Map("FamilyDetails/GetFamilyDetails", r =>
        {
            var viewer = db.GetPerson(r.Int("personid"));
            int fid = r.Int("familyid") != 0 ? r.Int("familyid") : viewer?.FamilyId ?? 0;
            var fam = db.GetFamily(fid);
            if (fam == null || fam.IsBlocked) return Api.Json(Array.Empty<object>());
            return Api.Json(db.Members(fid).Select(p => Rows.FamilyMember(db, p, viewer)).ToList());
        });

        api.Map("Familydetails/GetPickerData", r =>
        {
            int cid = r.Int("communityid") != 0 ? r.Int("communityid") : db.CommunityOf(db.GetPerson(r.Int("loginid")))?.CommunityId ?? 0;
            var cities = CitiesOf(db, cid).Where(c => c.IsResident).ToList();
            return Api.Json(new[] { new
            {
                businesscategory = db.BusinessCategories.Select(c => new { categoryid = c.CategoryId, categoryname = c.CategoryName }),
                businesscity = cities.Select(c => Rows.City(db, c)),
                residenttype = db.ResidentTypes.Select(x => new { residentid = x.ResidentId, residenttype = x.Residenttype }),
                educationtype = db.EducationTypes.Select(x => new { eduid = x.EduId, edutype = x.EduType }),
                bloodgrouptype = db.BloodGroups.Select(x => new { bloodgroupid = x.BloodGroupId, bloodgroup = x.Name }),
                gendertype = db.Genders.Select(x => new { genderid = x.GenderId, gender = x.Name }),
                matstatusmst = db.MatStatuses.OrderBy(x => x.StatusId).Select(x => new { statusid = x.StatusId, statusname = x.StatusName }),
                relationmst = db.Relations.Select(x => new { relationid = x.RelationId, relation = x.Name }),
                occupationmst = db.Occupations.OrderBy(x => x.OccuId).Select(x => new { occuid = x.OccuId, occupation = x.Name, isbusiness = x.IsBusiness }),
                matrimonial_country = Countries(db, cid),
                businessarea = new[] { "All" }.Concat(cities.Select(c => c.CityName)).Select(n => new { cityname = n }),
                communitygrouptitle = new[] { "All" }.Concat(db.CommunityGroups.Where(g => g.CommunityId == cid).Select(g => g.CommunityGroupTitle)).Select(t => new { communitygrouptitle = t }),
            } });
        });

        api.Map("familydetails", r => SaveMember(db, r));

        api.Map("familydetails/DeletePerson", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            var by = db.GetPerson(r.Int("update_by"));
            if (p == null) return Api.Text("Unknown person");
            if (!Rows.CanEdit(by, p)) return Api.Text("You may not delete " + p.MemberName);
            if (p.IsMain) return Api.Text("The main member can not be deleted");
            if (p.DeleteLock) return Api.Text(p.MemberName + " is locked and can not be deleted");
            p.IsDeleted = true;
            Touch(p, by);
            return Api.Text(p.MemberName + " deleted");
        });

        api.Map("family", r =>
        {
            int native = r.Int("nativeid");
            return Api.Json(db.Families.Where(f => !f.IsBlocked && (native == 0 || f.NativeId == native))
                .Select(f => new { familyid = f.FamilyId, membername = db.MainOf(f.FamilyId)?.MemberName ?? "", nativeid = f.NativeId })
                .Where(x => x.membername != "").ToList());
        });

        api.Map("familydetails/MoveToAnotherFamily", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            var fam = db.GetFamily(r.Int("familyid"));
            if (p == null || fam == null || fam.IsBlocked) return Api.Text("Unknown person or family");
            if (p.FamilyId == fam.FamilyId) return Api.Text(p.MemberName + " is already in that family");
            if (p.IsMain) return Api.Text("The main member can not be moved");
            p.FamilyId = fam.FamilyId;
            Touch(p, null);
            return Api.Text(p.MemberName + " moved to the family of " + db.MainOf(fam.FamilyId)?.MemberName);
        });

        api.Map("familydetails/SetisMain", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            foreach (var m in db.Members(p.FamilyId)) m.IsMain = false;
            p.IsMain = true;
            p.RelationId = 0;
            Touch(p, null);
            return Api.Text("SUCCESS");
        });

        api.Map("familydetails/Seperate", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            if (p.IsMain) return Api.Text("The main member can not be separated");
            var old = db.FamilyOf(p);
            var fam = new Family
            {
                FamilyId = db.NextId(db.Families, f => f.FamilyId), CommunityId = old.CommunityId, NativeId = old.NativeId,
                CityId = old.CityId, CommunityArea = old.CommunityArea, CommunityGroup = old.CommunityGroup,
            };
            db.Families.Add(fam);
            p.FamilyId = fam.FamilyId;
            p.IsMain = true;
            p.RelationId = 0;
            Touch(p, null);
            return Api.Text(p.MemberName + " separated into new family no. " + fam.FamilyId);
        });

        api.Map("city/native", r => Api.Json(CitiesOf(db, r.Int("communityid")).Where(c => c.IsNative).Select(c => Rows.City(db, c)).ToList()));

        api.Map("familydetails/RemoveImage", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            p.PhotoImage = null;
            p.PhotoAngle = 0;
            return Api.Text("SUCCESS");
        });

        api.Map("familydetails/saveimage", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            var img = r.Str("photoimage");
            if (img == "") return Api.Text("No photo received");
            if (!IsImage(img)) return Api.Text("PHOTO is not a PNG or JPEG image");
            p.PhotoImage = img;
            p.PhotoAngle = 0;
            Touch(p, db.GetPerson(r.Int("update_by")));
            return Api.Text("SUCCESS");
        });

        api.Map("FamilyDetails/RotateImage", r =>
        {
            var p = db.GetPerson(r.Has("id") ? r.Int("id") : r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            if (p.PhotoImage == null) return Api.Text("No photo to rotate");
            var turned = PngRotate.Rotate(Convert.FromBase64String(p.PhotoImage), r.Int("Angle"));
            if (turned != null) p.PhotoImage = Convert.ToBase64String(turned);
            else p.PhotoAngle = ((p.PhotoAngle + r.Int("Angle")) % 360 + 360) % 360;
            return Api.Text("SUCCESS");
        });

        api.Map("FamilyDetails/Person", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            var viewer = db.GetPerson(r.Int("viewby"));
            if (p == null || db.IsBlocked(p)) return Api.Json(Array.Empty<object>());
            if (viewer != null && viewer.FamilyId != p.FamilyId)
                db.ViewLogs.Add(new ViewLog { PersonId = p.PersonId, ViewBy = viewer.PersonId, ViewFrom = r.Str("viewfrom"), ViewFor = r.Int("viewfor"), ViewDate = DateTime.Now });
            return Api.Json(new[] { Rows.Profile(db, p, viewer) });
        });

        api.Map("Matrimonial/ViewLogs", r =>
        {
            int pid = r.Int("personid");
            return Api.Json(db.ViewLogs.Where(v => v.PersonId == pid).GroupBy(v => v.ViewBy).Select(g =>
            {
                var by = db.Persons.FirstOrDefault(x => x.PersonId == g.Key);
                var com = db.CommunityOf(by);
                return new
                {
                    personid = pid, viewby = g.Key, familyid = by?.FamilyId ?? 0, viewby_membername = by?.MemberName ?? "",
                    communityfullname = com == null ? "" : com.CommunityName + ", " + com.CommunityAlias,
                    nativename = by == null ? "" : db.NativeName(by), cityname = by == null ? "" : db.ResidentCity(by)?.CityName ?? "",
                    lastview = g.Max(v => v.ViewDate), viewcounts = g.Count(), viewfrom = g.OrderBy(v => v.ViewDate).Last().ViewFrom,
                };
            }).OrderByDescending(x => x.lastview).ToList());
        });

        api.Map("FamilyDetails/AddUpdateFavorite", r =>
        {
            int pid = r.Int("personid"), fav = r.Int("favorite");
            var target = db.GetPerson(fav);
            if (db.GetPerson(pid) == null || target == null) return Api.Text("Unknown person");
            var row = db.Favorites.FirstOrDefault(f => f.PersonId == pid && f.FavoriteId == fav);
            if (row != null) { db.Favorites.Remove(row); return Api.Text(target.MemberName + " removed from favourites"); }
            db.Favorites.Add(new Favorite { PersonId = pid, FavoriteId = fav, FavoriteFrom = r.Str("favoritefrom") });
            return Api.Text(target.MemberName + " added to favourites");
        });

        api.Map("familydetails/savemessage", r =>
        {
            var to = db.GetPerson(r.Int("messagefor"));
            if (db.GetPerson(r.Int("sender")) == null || to == null) return Api.Text("Unknown person");
            if (r.Str("messagetext").Trim() == "") return Api.Text("Message is empty");
            db.Messages.Add(new Message { MessageId = db.NextId(db.Messages, m => m.MessageId), Sender = r.Int("sender"), MessageFor = to.PersonId, MessageText = r.Str("messagetext"), SentOn = DateTime.Now });
            return Api.Text("Message sent to " + to.MemberName);
        });

        api.Map("Committee/AddMembers", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            if (db.Committee.Any(c => c.PersonId == p.PersonId)) return Api.Text(p.MemberName + " is already a committee member");
            db.Committee.Add(new CommitteeMember { PersonId = p.PersonId, CommunityId = db.FamilyOf(p).CommunityId });
            return Api.Text("SUCCESS");
        });

        api.Map("city/GetCity", r =>
        {
            var list = CitiesOf(db, r.Int("communityid"));
            if (r.Has("native")) list = list.Where(c => c.IsNative == r.Bool("native"));
            if (r.Has("resident")) list = list.Where(c => c.IsResident == r.Bool("resident"));
            if (r.Has("signup")) list = list.Where(c => c.IsSignup == r.Bool("signup"));
            return Api.Json(list.Select(c => Rows.City(db, c)).ToList());
        });

        api.Map("appusers", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            int type = r.Int("usertype", -1);
            if (!db.UserTypes.Any(u => u.Usertype == type)) return Api.Text("Unknown user type");
            p.UserType = type;
            return Api.Text("Rights of " + p.MemberName + " set to " + db.UserTypeName(type));
        });

        api.Map("familydetails/SaveProfileNotes", r =>
        {
            int pid = r.Int("personid"), fid = r.Int("notesfamilyid");
            if (db.GetPerson(pid) == null) return Api.Text("Unknown person");
            var n = db.ProfileNotes.FirstOrDefault(x => x.PersonId == pid && x.NotesFamilyId == fid);
            if (n == null) db.ProfileNotes.Add(n = new ProfileNote { PersonId = pid, NotesFamilyId = fid });
            n.ProfileNotes = r.Str("profilenotes");
            return Api.Text("SUCCESS");
        });

        api.Map("FamilyDetails/UpdatedRecords", r =>
        {
            int cid = r.Int("communityid");
            var since = Req.ParseDate(r.Str("date"))?.Date ?? DateTime.Today;
            var viewer = db.GetPerson(r.Has("loginid") ? r.Int("loginid") : r.Int("personid"));
            return Api.Json(db.Persons.Where(p => !p.IsDeleted && p.Update_Dt >= since && (cid == 0 || db.FamilyOf(p)?.CommunityId == cid) && !db.IsBlocked(p))
                .OrderByDescending(p => p.Update_Dt).Select(p => new
                {
                    personid = p.PersonId, familyid = p.FamilyId, communityid = db.FamilyOf(p).CommunityId, membername = p.MemberName,
                    localname = p.LocalName, gender = p.Gender, gendername = db.GenderName(p.Gender), matstatus = p.MatStatus,
                    statusname = db.StatusName(p.MatStatus), nativename = db.NativeName(p), cityname = db.ResidentCity(p)?.CityName ?? "",
                    maternalhome = p.MaternalHome, husbandname = p.HusbandName, inlaw_native = p.InLaw_Native,
                    view_inlaw_native = p.MatStatus == 0 && p.InLaw_Native != "", photoimage = p.PhotoImage,
                    update_dt = p.Update_Dt, updateby = db.GetPerson(p.UpdateBy)?.MemberName ?? "",
                    isedit = viewer == null || Rows.CanEdit(viewer, p), fullview = Rows.FamilyComplete(db, p.FamilyId),
                }).ToList());
        });

        api.Map("FamilyDetails/SaveLocalName", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            p.LocalName = r.Str("membername").Trim();
            return Api.Text("SUCCESS");
        });
    }

    /// <summary>POST familydetails (JSON ModelFamilyDetailsSet): personid 0 adds a member.</summary>
    static IResult SaveMember(Store db, Req r)
    {
        var by = db.GetPerson(r.Int("update_by"));
        int pid = r.Int("personid");
        var p = pid == 0 ? null : db.GetPerson(pid);
        if (pid != 0 && p == null) return Api.Text("Unknown person");
        int fid = p?.FamilyId ?? r.Int("familyid");
        var fam = db.GetFamily(fid);
        if (fam == null || fam.IsBlocked) return Api.Text("Unknown family");
        if (by == null || !(Store.IsAdmin(by) || by.UserType == 4 || by.FamilyId == fid)) return Api.Text("You may not change this family");

        string name = r.Has("membername") ? r.Str("membername") : string.Join(" ", r.Str("fname"), r.Str("mname"), r.Str("lname"));
        name = string.Join(" ", name.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        if (name.Length < 3) return Api.Text("Member name is required");
        string cc = db.GetCity(r.Int("percityid"))?.CountryCode ?? (p == null ? db.CountryCodeOf(db.MainOf(fid)) : db.CountryCodeOf(p));
        foreach (var no in new[] { r.Str("mobileno").Trim(), r.Str("alternateno").Trim() }.Where(x => x != ""))
        {
            var dup = db.Persons.FirstOrDefault(x => !x.IsDeleted && x.PersonId != pid && (x.MobileNo == no || x.AlternateNo == no));
            if (dup != null) return Api.Text("Mobile no. " + no + " is already registered for " + dup.MemberName);
        }
        string photo = r.Str("photoimage");
        if (photo != "" && !IsImage(photo)) return Api.Text("PHOTO is not a PNG or JPEG image");
        if (photo == "" && (p?.PhotoImage == null) && by.UserType == 1) return Api.Text("PHOTO of " + name + " is required");

        if (p == null)
        {
            p = new Person { PersonId = db.NextId(db.Persons, x => x.PersonId), FamilyId = fid, IsMain = !db.Members(fid).Any() };
            db.Persons.Add(p);
        }
        p.MemberName = name;
        if (r.Has("relation_id")) p.RelationId = r.Int("relation_id");
        p.MaternalHome = r.Str("maternalhome");
        if (Req.ParseDate(r.Str("dob")) is DateTime dob) p.Dob = dob.Date;
        if (TimeSpan.TryParse(r.Str("birthtime"), CultureInfo.InvariantCulture, out var bt)) p.BirthTime = bt.ToString(@"hh\:mm\:ss");
        p.BirthPlace = r.Str("birthplace");
        if (r.Has("gender")) p.Gender = r.Int("gender");
        if (r.Has("matstatus")) p.MatStatus = r.Int("matstatus");
        p.InLaw_Native = r.Str("inlaw_native");
        p.HusbandName = r.Str("husbandname");
        p.Height = r.Has("height") ? r.Str("height") : p.Height;
        p.Weight = r.Has("weight") ? r.Str("weight") : p.Weight;
        p.Education_Type = r.Str("education_type");
        p.Education = r.Str("education");
        if (r.Has("occupation_id")) p.Occupation_Id = r.Int("occupation_id");
        p.JobCompany = r.Str("jobcompany");
        p.JobDesignation = r.Str("jobdesignation");
        p.NativeArea = r.Str("nativearea");
        p.PerAddr = r.Str("peraddr");
        p.PerArea = r.Str("perarea");
        if (r.Int("percityid") != 0) p.PerCityId = r.Int("percityid");
        p.PerPin = r.Str("perpin");
        if (r.Has("residentid")) p.ResidentId = r.Int("residentid");
        p.CountryCode = cc;
        p.BloodGroup = r.Str("bloodgroup");
        p.Notes = r.Str("notes");
        p.MobileNo = r.Str("mobileno").Trim();
        p.AlternateNo = r.Str("alternateno").Trim();
        p.EmailId = r.Str("emailid").Replace(" ", "");
        p.DeleteLock = r.Bool("deletelock");
        p.PreferredCountry = r.Has("preferredcountry") ? r.Str("preferredcountry") : p.PreferredCountry;
        p.PreferredCommunity = r.Has("preferredcommunity") ? r.Str("preferredcommunity") : p.PreferredCommunity;
        p.DonateBlood = r.Bool("donateblood");
        p.Latitude = r.Dbl("latitude");
        p.Longitude = r.Dbl("longitude");
        p.CommunityLanguage = r.Str("communitylanguage");
        if (photo != "") { p.PhotoImage = photo; p.PhotoAngle = 0; }
        if (p.IsMain && p.PerCityId != 0) fam.CityId = p.PerCityId;
        p.Business = !r.Bool("isbusiness") ? null : new Business
        {
            CategoryId = r.Int("categoryid"), BusinessName = r.Str("businessname"), Description = r.Str("description"),
            BusinessAddress = r.Str("businessaddress"), CityId = r.Int("businesscityid"), BusinessArea = r.Str("businessarea"),
            GstNo = r.Str("gstno"), SellingArea = r.Has("sellingarea") ? r.Str("sellingarea") : "All",
        };
        Touch(p, by);
        return Api.Text("SUCCESS");
    }

    static void Touch(Person p, Person by)
    {
        p.Update_Dt = DateTime.Now;
        if (by != null) p.UpdateBy = by.PersonId;
    }

    /// <summary>Does this base64 text hold a PNG or JPEG?</summary>
    public static bool IsImage(string b64)
    {
        try
        {
            var b = Convert.FromBase64String(b64);
            return (b.Length > 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47) || (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8);
        }
        catch (FormatException) { return false; }
    }

    public static IEnumerable<City> CitiesOf(Store db, int communityId) =>
        db.Cities.Where(c => communityId == 0 || c.CommunityId == communityId).OrderBy(c => c.CityName);

    /// <summary>MatrimonialCountry rows: "All" then the countries of the community's resident cities.</summary>
    public static List<object> Countries(Store db, int communityId) =>
        new[] { "All" }.Concat(CitiesOf(db, communityId).Where(c => c.IsResident).Select(c => c.Country).Distinct())
            .Select(c => (object)new { country = c, countrycode = db.CountryCodes.FirstOrDefault(x => x.Country == c)?.Countrycode ?? "" }).ToList();
}
