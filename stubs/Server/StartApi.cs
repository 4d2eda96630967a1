// Stand-in for the app's backend: start-up, theme, session, login, sign-up, opt-out, dashboard,
// adverts, events and files.
namespace Community.Server;

/// <summary>
/// Registers the start-up calls on the shared Api, and each handler reads the request bag and reads
/// or changes the one Store held in db. When a lookup by id finds nothing, the call answers an
/// empty JSON array or a short text with the default status; only the file routes answer 404, for
/// an unknown key. Login, sign-up SendOTP and opt-out SendCode each draw a random code with
/// Req.Code, record it through db.Send and also return it in the answer. LoadStartApp gathers, in
/// one row, the active alerts, upcoming events, pending relations, an open fair the person may
/// still join, and unconfirmed mass weddings of the family's members. Community lists go through
/// ForApp, which falls back to every community when none carries the app id. Files are kept as
/// base64 text keyed by folder and name, and their content type is taken from the extension.
/// </summary>
public static class StartApi
{
    public static void Map(Api api)
    {
        var db = api.Db;

        // ---- theme and files ----
        api.Map("misc/GetTheme", r =>
        {
            var t = db.Theme;
            var colors = new Dictionary<string, string>(t.Colors);
            if (r.Str("thememode").Equals("DARK", StringComparison.OrdinalIgnoreCase))
                foreach (var kv in t.DarkColors) colors[kv.Key] = kv.Value;
            var row = new Dictionary<string, object>
            {
                ["ver_android"] = t.Ver_Android, ["ver_ios"] = t.Ver_Ios, ["appleid"] = t.AppleId, ["verdiff"] = t.VerDiff,
                ["splashlabel"] = t.SplashLabel, ["splashimage"] = t.SplashImage ?? "",
            };
            foreach (var kv in colors) row[kv.Key] = kv.Value;
            return Api.Json(new[] { row });
        });
        api.Map("splash/{name}", r => File(db, "splash/" + r.Str("name")));
        api.Map("storydata/{name}", r => File(db, "storydata/" + r.Str("name")));

        // ---- session ----
        api.Map("Login/LoginInfo", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null || db.IsBlocked(p)) return Api.Json(Array.Empty<object>());
            var fam = db.FamilyOf(p);
            var com = db.CommunityOf(p);
            p.LoginTime = DateTime.Now;
            p.LoggedIn = true;
            var ua = r.Ctx.Request.Headers.UserAgent.ToString();
            if (ua != "") p.DeviceInfo = ua;
            return Api.Json(new[] { new
            {
                personid = p.PersonId, membername = p.MemberName, nativename = db.NativeName(p),
                countrycode = db.CountryCodeOf(p), mobileno = p.MobileNo, alternateno = p.AlternateNo, emailid = p.EmailId,
                communityid = com.CommunityId, communityname = com.CommunityName, communityalias = com.CommunityAlias,
                familyid = p.FamilyId, usertype = p.UserType, communityarea = fam.CommunityArea, communitygroup = fam.CommunityGroup,
                fullview = p.UserType == 0 || Rows.FamilyComplete(db, p.FamilyId),
                allrelation = p.UserType == 0, sharelinktitle = com.ShareLinkTitle, industrytype = com.IndustryType,
                transactionurl = com.TransactionUrl, appsversion = db.Theme.Ver_Android,
            } });
        });

        api.Map("Login", r =>
        {
            string mobile = r.Str("mobileno").Trim(), cc = r.Str("countrycode").Trim().TrimStart('+');
            var p = mobile == "" ? null : db.Persons.FirstOrDefault(x => !x.IsDeleted && !db.IsBlocked(x)
                        && (x.MobileNo == mobile || x.AlternateNo == mobile) && (cc == "" || db.CountryCodeOf(x) == cc));
            if (p == null) return Api.Json(Array.Empty<object>());
            var otp = Req.Code(4);
            db.Send(new SentCode { Kind = "LOGIN", CountryCode = cc, MobileNo = mobile, EmailId = p.EmailId, PersonId = p.PersonId, Code = otp, SentOn = DateTime.Now });
            return Api.Json(new[] { new
            {
                personid = p.PersonId, otp, mobileno = p.MobileNo, alternateno = p.AlternateNo,
                smsemail = db.CountryCodeOf(p) == "91" || p.EmailId == "" ? "SMS" : "EMAIL", emailid = p.EmailId,
            } });
        });

        api.Map("Language/LanguageChange", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            p.Language = r.Str("langcode");
            return Api.Text("SUCCESS");
        });

        api.Map("Login/LoadStartApp", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null || db.IsBlocked(p)) return Api.Json(Array.Empty<object>());
            var fam = db.FamilyOf(p);
            var com = db.CommunityOf(p);
            var members = db.Members(p.FamilyId).ToList();
            var alerts = db.Alerts.Where(a => a.IsActive && a.CommunityId == fam.CommunityId).Select(a => new { alert = a.Text }).ToList();
            var events = db.Events.Where(e => e.CommunityId == fam.CommunityId && e.EventDate.Date >= DateTime.Today).OrderBy(e => e.EventDate)
                .Select(e => new
                {
                    presentid = db.EventPresents.FirstOrDefault(x => x.EventId == e.EventId && x.FamilyId == p.FamilyId)?.PresentId ?? 0,
                    eventid = e.EventId, eventname = e.EventName, eventdate = e.EventDate, persons = members.Count,
                    amountperpax = e.AmountPerPax, notes = e.Notes,
                }).ToList();
            var pending = db.PendingRelations.Where(x => x.FamilyId == p.FamilyId).Select(x => new { membername = x.MemberName, relation = x.Relation }).ToList();
            // an open fair is offered while the signed-in person can register for it (the app registers that person)
            var fair = Rows.OpenFair(db, fam.CommunityId);
            var fairs = fair != null && db.Marriageable(p) && Store.Age(p.Dob) >= 18 && !db.FairRegistrations.Any(x => x.FairId == fair.FairId && x.PersonId == p.PersonId)
                ? new[] { new
                {
                    fairid = fair.FairId, communityname = com.CommunityName + ", " + com.CommunityAlias, fairdate = fair.FairDate,
                    enddate = fair.EndDate, address = fair.Address, femaleamount = fair.FemaleAmount, maleamount = fair.MaleAmount, remarks = fair.Remarks,
                } }.ToList() : new();
            var weddings = db.MassWeddings.Where(w => w.Confirmed == null && members.Any(m => m.PersonId == w.PersonId))
                .Select(w => new
                {
                    id = w.WeddingId, personid = w.PersonId.ToString(), weddingid = w.WeddingId, weddingdate = w.WeddingDate,
                    details = w.Details, organizedby = w.OrganizedBy, membername = db.GetPerson(w.PersonId)?.MemberName ?? "", msg = w.Msg,
                }).ToList();
            return Api.Json(new[] { new { alert = alerts, events, pendingrelations = pending, matrimonialfairs = fairs, masswedding = weddings } });
        });

        api.Map("Events/AddMassWeddingConfirmation", r => ConfirmWedding(db, r, true));
        api.Map("Events/NoMassWeddingConfirmation", r => ConfirmWedding(db, r, false));

        api.Map("Events/SetPresent", r =>
        {
            var ev = db.Events.FirstOrDefault(e => e.EventId == r.Int("eventid"));
            if (ev == null) return Api.Text("Unknown event");
            int fid = r.Int("familyid"), pax = r.Int("noofpax");
            if (db.GetFamily(fid) == null) return Api.Text("Unknown family");
            var row = db.EventPresents.FirstOrDefault(x => x.EventId == ev.EventId && x.FamilyId == fid);
            if (row == null)
                db.EventPresents.Add(row = new EventPresent { PresentId = db.NextId(db.EventPresents, x => x.PresentId), EventId = ev.EventId, FamilyId = fid });
            row.NoOfPax = pax;
            row.UpdateBy = r.Int("updateby");
            return Api.Text($"Registered {pax} person(s) for {ev.EventName}");
        });

        api.Map("events/AddEventPerson", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            var ev = db.Events.FirstOrDefault(e => e.EventId == r.Int("eventid"));
            if (p == null || ev == null) return Api.Json(Array.Empty<object>());
            var row = db.EventPresents.FirstOrDefault(x => x.EventId == ev.EventId && x.FamilyId == p.FamilyId);
            // a family with no booking has no dishes: nothing is counted
            if (row != null) row.Presents++;
            return Api.Json(new[] { new { personid = p.PersonId, membername = p.MemberName, noofpax = row?.NoOfPax ?? 0, presents = row?.Presents ?? 0 } });
        });

        api.Map("Events/RegisterMatrimonialMember", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            var fair = r.Int("fairid") == 0 ? Rows.OpenFair(db, db.FamilyOf(p).CommunityId) : db.Fairs.FirstOrDefault(f => f.FairId == r.Int("fairid"));
            if (fair == null || fair.EndDate < DateTime.Now) return Api.Text("No matrimonial fair is open");
            if (!db.Marriageable(p) || Store.Age(p.Dob) < 18) return Api.Text(p.MemberName + " can not be registered in the matrimonial fair");
            if (db.FairRegistrations.Any(x => x.FairId == fair.FairId && x.PersonId == p.PersonId)) return Api.Text(p.MemberName + " is already registered");
            db.FairRegistrations.Add(new FairRegistration
            {
                FairId = fair.FairId, PersonId = p.PersonId, RegisterBy = r.Int("registerby"),
                Height = r.Has("height") ? r.Str("height") : p.Height, Weight = r.Has("weight") ? r.Str("weight") : p.Weight,
            });
            return Api.Text("");
        });

        // ---- communities ----
        api.Map("community", r =>
        {
            var list = ForApp(db, r.Str("appsid"));
            if (r.Bool("ISSignup")) list = list.Where(c => c.IsSignup);
            return Api.Json(list.Select(c => Rows.Community(db, c)).ToList());
        });
        api.Map("community/geteula", r => Api.Json(ForApp(db, r.Str("appsid")).Select(c => Rows.Community(db, c)).ToList()));
        api.Map("community/{id:int}", r =>
        {
            var c = db.GetCommunity(r.Int("id"));
            return Api.Json(c == null ? Array.Empty<object>() : new[] { Rows.Community(db, c) });
        });
        api.Map("community/getdashboard", r =>
        {
            var c = db.GetCommunity(r.Int("communityid")) ?? db.CommunityOf(db.GetPerson(r.Int("personid")));
            if (c == null) return Api.Json(Array.Empty<object>());
            var tiles = db.Dashboard.Where(t => t.IsActive).OrderBy(t => t.Id)
                .Select(t => new { id = t.Id, title = t.Title, icon = t.Icon, backcolor = t.BackColor }).ToList();
            return Api.Json(new[] { new { communityid = c.CommunityId, communityname = c.CommunityName, communityalias = c.CommunityAlias, dashboard = tiles } });
        });
        api.Map("community/GetShareApps", r =>
        {
            var c = db.CommunityOf(db.GetPerson(r.Int("personid")));
            return Api.Json(c == null ? Array.Empty<object>() : new[] { new { msg = c.ShareMsg } });
        });
        api.Map("community/GetGroupTitle", r =>
        {
            var coms = ForApp(db, r.Str("appsid")).Select(c => c.CommunityId).ToList();
            string area = r.Str("grouparea");
            return Api.Json(db.CommunityGroups.Where(g => coms.Contains(g.CommunityId) && g.CommunityArea.Equals(area, StringComparison.OrdinalIgnoreCase))
                .Select(g => new { communitygroupid = g.CommunityGroupId, communityarea = g.CommunityArea, communitygrouptitle = g.CommunityGroupTitle, helpurl = g.HelpUrl }).ToList());
        });

        api.Map("Advertisment/GETAdvt", r =>
        {
            int cid = r.Int("communityid");
            bool dash = r.Bool("Dashboard"), family = r.Bool("FamilyDetails"), mat = r.Bool("Matrimonial");
            return Api.Json(db.Adverts.Where(a => a.IsActive && (cid == 0 || a.CommunityId == cid)
                    && ((dash && a.Dashboard) || (family && a.FamilyDetails) || (mat && a.Matrimonial)))
                .Select(a => new { advtid = a.AdvtId, advtimage = a.AdvtImage, seconds = a.Seconds }).ToList());
        });

        // ---- sign-up ----
        api.Map("FamilyDetails/SendOTP", r =>
        {
            var otp = Req.Code(4);
            db.Send(new SentCode { Kind = "MOBILE", CountryCode = r.Str("countrycode"), MobileNo = r.Str("mobileno"), EmailId = r.Str("emailid"), Code = otp, SentOn = DateTime.Now });
            return Api.Text(otp);
        });
        api.Map("signup", r =>
        {
            string mobile = r.Str("mobileno").Trim();
            if (r.Str("fname").Trim() == "" || mobile == "") return Api.Text("Name and mobile no. are required");
            if (db.Persons.Any(p => !p.IsDeleted && (p.MobileNo == mobile || p.AlternateNo == mobile)))
                return Api.Text("Mobile no. " + mobile + " is already registered");
            var s = new Signup
            {
                SignupId = db.NextId(db.Signups, x => x.SignupId),
                SamajId = r.Has("samajid") ? r.Int("samajid") : r.Int("communityid"),
                FName = r.Str("fname").Trim(), MName = r.Str("mname").Trim(), LName = r.Str("lname").Trim(),
                MobileNo = mobile, CountryCode = r.Str("countrycode").TrimStart('+'), EmailId = r.Str("emailid").Trim(),
                NativeId = r.Int("nativeid"), CityId = r.Int("cityid"), FamilyId = r.Int("familyid"), PersonId = r.Int("personid"),
                CommunityArea = r.Str("communityarea"), CommunityGroup = r.Str("communitygroup"), RefMobileNo = r.Str("refmobileno"),
                SignupDate = DateTime.Now,
            };
            db.Signups.Add(s);
            return Api.Text("SUCCESS: sign-up request no. " + s.SignupId + " sent to the community");
        });
        api.Map("signup/get", r =>
        {
            var s = db.Signups.FirstOrDefault(x => x.SignupId == r.Int("signupid"));
            if (s == null) return Api.Json(Array.Empty<object>());
            var c = db.GetCommunity(s.SamajId) ?? db.Communities.FirstOrDefault();
            return Api.Json(new[] { new
            {
                signupid = s.SignupId, samajid = s.SamajId, fname = s.FName, mname = s.MName, lname = s.LName,
                mobileno = s.MobileNo, countrycode = s.CountryCode, emailid = s.EmailId, nativeid = s.NativeId, nativename = db.CityName(s.NativeId),
                cityid = s.CityId, cityname = db.CityName(s.CityId), familyid = s.FamilyId, isactivate = s.IsActivate, personid = s.PersonId,
                communityarea = s.CommunityArea, communitygroup = s.CommunityGroup, refmobileno = s.RefMobileNo, signupdate = s.SignupDate,
                custcareno = c?.CustCareNo ?? "", communityname = c?.CommunityName ?? "", communityalias = c?.CommunityAlias ?? "", defaultlang = c?.DefaultLang ?? "",
            } });
        });

        // ---- opt-out ----
        api.Map("Optout/GetFirstPerson", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null || db.IsBlocked(p)) return Api.Json(Array.Empty<object>());
            return Api.Json(new[] { OptOutRow(db, p, "") });
        });
        api.Map("Optout/SendCode", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null || db.IsBlocked(p)) return Api.Json(Array.Empty<object>());
            var code = Req.Code(6);
            db.FamilyOf(p).OptOutCode = code;
            var main = db.MainOf(p.FamilyId) ?? p;
            db.Send(new SentCode { Kind = "OPTOUT", CountryCode = db.CountryCodeOf(main), MobileNo = main.MobileNo, EmailId = main.EmailId, PersonId = p.PersonId, Code = code, SentOn = DateTime.Now });
            return Api.Json(new[] { OptOutRow(db, p, code) });
        });
        api.Map("Optout", r =>
        {
            var fam = db.GetFamily(r.Int("familyid"));
            var p = db.GetPerson(r.Int("personid"));
            if (fam == null || fam.IsBlocked || p == null || p.FamilyId != fam.FamilyId) return Api.Json(Array.Empty<object>());
            fam.IsBlocked = true;
            fam.BlockedOn = DateTime.Now;
            foreach (var m in db.Members(fam.FamilyId)) m.LoggedIn = false;
            return Api.Json(new[] { new { familyid = fam.FamilyId, personid = p.PersonId, membername = r.Str("membername"), isblocked = true, optoutdate = fam.BlockedOn } });
        });
    }

    static object OptOutRow(Store db, Person p, string code)
    {
        // the code goes to the family's main member
        var main = db.MainOf(p.FamilyId) ?? p;
        return new { personid = p.PersonId, mobileno = main.MobileNo, optoutcode = code, familyid = p.FamilyId, countrycode = db.CountryCodeOf(main), emailid = main.EmailId };
    }

    static IResult ConfirmWedding(Store db, Req r, bool yes)
    {
        var w = db.MassWeddings.FirstOrDefault(x => x.WeddingId == r.Int("weddingid") && x.PersonId == r.Int("personid"));
        if (w == null) return Api.Text("Unknown mass wedding");
        w.Confirmed = yes;
        w.ConfirmBy = r.Int("confirmby");
        return Api.Text("SUCCESS");
    }

    /// <summary>The communities of an app id; every community when none carries that id.</summary>
    public static IEnumerable<CommunityRecord> ForApp(Store db, string appsid)
    {
        var list = db.Communities.Where(c => c.AppsId.Equals(appsid ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
        return list.Count > 0 ? list : db.Communities;
    }

    static IResult File(Store db, string key)
    {
        if (!db.Files.TryGetValue(key, out var b64)) return Results.Text("No such file: " + key, statusCode: 404);
        var ext = Path.GetExtension(key).ToLowerInvariant();
        var type = ext switch { ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", ".mp4" => "video/mp4", _ => "application/octet-stream" };
        return Results.Bytes(Convert.FromBase64String(b64), type);
    }
}
