// Stand-in for the app's backend: admin calls (users, meetings, cities) and
// the push-sending ones (notification/send, misc/sendlogout, misc/sendBulklogout): pushes are
// recorded in Store.Notifications, nothing is sent.
namespace Community.Server;

public static class AdminApi
{
    public static void Map(Api api)
    {
        var db = api.Db;

        // ---- app users and pushes ----
        api.Map("appusers/GetUsers", r =>
        {
            var caller = db.GetPerson(r.Int("loginid"));
            int cid = r.Int("communityid");
            return Api.Json(db.Persons.Where(p => !p.IsDeleted && p.LoginTime != null && !db.IsBlocked(p) && (cid == 0 || db.FamilyOf(p).CommunityId == cid))
                .OrderByDescending(p => p.LoginTime).Select(p => new
                {
                    personid = p.PersonId, membername = p.MemberName, familyid = p.FamilyId, communityid = db.FamilyOf(p).CommunityId,
                    usertype = p.UserType, usertypename = db.UserTypeName(p.UserType),
                    fullmobileno = "+" + db.CountryCodeOf(p) + p.MobileNo, mobileno = p.MobileNo, countrycode = db.CountryCodeOf(p),
                    notification_id = p.Notification_Id, logintime = p.LoginTime, deviceinfo = p.DeviceInfo,
                    cityname = db.ResidentCity(p)?.CityName ?? "", nativename = db.NativeName(p),
                    fullview = Rows.FamilyComplete(db, p.FamilyId), isloggedin = p.LoggedIn,
                    loginas = caller?.UserType == 0 && caller.PersonId != p.PersonId,
                    logout = Store.IsAdmin(caller) && p.LoggedIn && caller.PersonId != p.PersonId,
                }).ToList());
        });

        api.Map("notification/send", r =>
        {
            var to = r.Str("to");
            var p = to == "" ? null : db.Persons.FirstOrDefault(x => !x.IsDeleted && x.Notification_Id == to);
            if (p == null) return Api.Text("Unknown device token");
            db.Notifications.Add(new Notification { To = to, PersonId = p.PersonId, Title = r.Str("title"), Body = r.Str("body"), AppCommand = r.Str("appcommand"), SentOn = DateTime.Now });
            return Api.Text("SUCCESS");
        });

        api.Map("misc/sendlogout", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            if (p == null) return Api.Text("Unknown person");
            Logout(db, p);
            return Api.Text("SUCCESS");
        });

        // the app sends the swiped row's person and login date: everyone of that community logged in up to that day, the row's person too
        api.Map("misc/sendBulklogout", r =>
        {
            var caller = db.GetPerson(r.Int("personid"));
            var upto = Req.ParseDate(r.Str("logintime"))?.Date.AddDays(1) ?? DateTime.MaxValue;
            int cid = db.FamilyOf(caller)?.CommunityId ?? 0;
            foreach (var p in db.Persons.Where(x => !x.IsDeleted && x.LoggedIn && x.LoginTime < upto && (cid == 0 || db.FamilyOf(x).CommunityId == cid)).ToList())
                Logout(db, p);
            return Api.Text("SUCCESS");
        });

        // ---- meetings ----
        api.Map("Meeting/get", r =>
        {
            int cid = r.Int("communityid");
            var now = DateTime.Now;
            return Api.Json(db.Meetings.Where(m => cid == 0 || m.CommunityId == cid).OrderByDescending(m => m.StartDate).Select(m => new
            {
                meetingid = m.MeetingId, communityid = m.CommunityId, meetingtype = m.Meetingtype,
                meetingname = db.MeetingTypes.FirstOrDefault(t => t.Meetingtype == m.Meetingtype)?.MeetingName ?? "",
                startdate = m.StartDate, enddate = m.EndDate, place = m.Place, agenda = m.Agenda, minutesinfo = m.MinutesInfo,
                present = db.MeetingPresents.Count(x => x.MeetingId == m.MeetingId),
                createdby = m.CreatedBy,
                agendaedit = m.StartDate > now,
                minutesinfoedit = m.StartDate <= now && m.StartDate > now.AddDays(-30),
                showqrcode = m.StartDate.Date == now.Date,
            }).ToList());
        });

        api.Map("meeting/meetingtype", r => Api.Json(db.MeetingTypes.Select(t => new { meetingtype = t.Meetingtype, meetingname = t.MeetingName }).ToList()));

        api.Map("Meeting/Save", r =>
        {
            var start = Req.ParseDate(r.Str("startdate"));
            var end = Req.ParseDate(r.Str("enddate"));
            if (start == null || end == null) return Api.Text("Wrong meeting date");
            if (end <= start) return Api.Text("Mismatch start time and end time");
            if (!db.MeetingTypes.Any(t => t.Meetingtype == r.Int("meetingtype"))) return Api.Text("Select Meeting Type");
            bool isNew = r.Str("meetingid").Trim() == "" || r.Int("meetingid") == 0;
            var m = isNew ? null : db.Meetings.FirstOrDefault(x => x.MeetingId == r.Int("meetingid"));
            if (!isNew && m == null) return Api.Text("Unknown meeting");
            if (m == null)
            {
                m = new Meeting { MeetingId = db.NextId(db.Meetings, x => x.MeetingId), CreatedBy = r.Int("personid") };
                db.Meetings.Add(m);
            }
            m.CommunityId = r.Int("communityid") != 0 ? r.Int("communityid") : db.CommunityOf(db.GetPerson(r.Int("personid")))?.CommunityId ?? m.CommunityId;
            m.Meetingtype = r.Int("meetingtype");
            m.StartDate = start.Value;
            m.EndDate = end.Value;
            m.Place = r.Str("place");
            m.Agenda = r.Str("agenda");
            m.MinutesInfo = r.Str("minutesinfo");
            return Api.Text((isNew ? "Meeting saved, no. " : "Meeting updated, no. ") + m.MeetingId);
        });

        api.Map("Meeting/DeleteMeeting", r =>
        {
            var m = db.Meetings.FirstOrDefault(x => x.MeetingId == r.Int("meetingid"));
            if (m == null) return Api.Text("Unknown meeting");
            db.Meetings.Remove(m);
            db.MeetingPresents.RemoveAll(x => x.MeetingId == m.MeetingId);
            return Api.Text("SUCCESS");
        });

        api.Map("Meeting/GetMeetingsPresent", r =>
        {
            int mid = r.Int("meetingid");
            return Api.Json(db.MeetingPresents.Where(x => x.MeetingId == mid).OrderBy(x => x.PresentTime).Select(x =>
            {
                var p = db.Persons.FirstOrDefault(y => y.PersonId == x.PersonId);
                return new
                {
                    personid = x.PersonId, membername = p?.MemberName ?? "", nativename = p == null ? "" : db.NativeName(p),
                    cityname = p == null ? "" : db.ResidentCity(p)?.CityName ?? "", presenttime = x.PresentTime,
                };
            }).ToList());
        });

        api.Map("meeting/addpresent", r =>
        {
            var p = db.GetPerson(r.Int("personid"));
            var m = db.Meetings.FirstOrDefault(x => x.MeetingId == r.Int("meetingid"));
            if (m == null) return Api.Text("Unknown meeting");
            if (p == null || db.IsBlocked(p)) return Api.Text("Unknown person");
            if (db.FamilyOf(p).CommunityId != m.CommunityId) return Api.Text(p.MemberName + " is not a member of this community: not allowed");
            // without bypassrule (the member's own scan) attendance is taken from an hour before the start to the end
            if (!r.Bool("bypassrule") && (DateTime.Now < m.StartDate.AddHours(-1) || DateTime.Now > m.EndDate))
                return Api.Text("Attendance is not allowed now: the meeting is on " + m.StartDate.ToString("dd-MMM-yyyy hh:mm tt"));
            if (db.MeetingPresents.Any(x => x.MeetingId == m.MeetingId && x.PersonId == p.PersonId))
                return Api.Text(p.MemberName + " is already present");
            db.MeetingPresents.Add(new MeetingPresent { MeetingId = m.MeetingId, PersonId = p.PersonId, PresentTime = DateTime.Now });
            return Api.Text(p.MemberName + " added as present");
        });

        // ---- cities (CityMst) ----
        api.Map("city", r =>
        {
            int uid = r.Has("uid") ? r.Int("uid") : r.Int("cityid");
            string name = r.Str("cityname").Trim();
            if (name == "") return Api.Text("City name is required");
            var c = uid == 0 ? null : db.GetCity(uid);
            if (uid != 0 && c == null) return Api.Text("Unknown city");
            int cid = r.Int("communityid") != 0 ? r.Int("communityid") : c?.CommunityId ?? db.Communities.FirstOrDefault()?.CommunityId ?? 0;
            if (db.Cities.Any(x => x.CityId != uid && x.CommunityId == cid && x.CityName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                return Api.Text(name + " already exists");
            if (c == null) db.Cities.Add(c = new City { CityId = db.NextId(db.Cities, x => x.CityId) });
            string cc = r.Str("countrycode").Trim().TrimStart('+');
            var country = db.CountryCodes.FirstOrDefault(x => x.Countrycode == cc);
            c.CommunityId = cid;
            c.CityName = name;
            c.StateName = r.Has("statename") ? r.Str("statename") : c.StateName;
            if (cc != "") { c.CountryCode = cc; c.Country = country?.Country ?? c.Country; }
            c.MobileDigit = r.Int("mobiledigit") > 0 ? r.Int("mobiledigit") : country?.MobileDigit ?? c.MobileDigit;
            c.IsNative = r.Bool("isnative");
            c.IsResident = r.Bool("isresident");
            c.IsSignup = r.Bool("issignup");
            c.CityInfo = r.Has("cityinfo") ? r.Str("cityinfo") : c.CityInfo;
            return Api.Text("SUCCESS");
        });

        api.Map("city/DeleteCity", r =>
        {
            var c = db.GetCity(r.Has("uid") ? r.Int("uid") : r.Int("cityid"));
            if (c == null) return Api.Text("Unknown city");
            if (r.Str("cityname") != "" && !c.CityName.Equals(r.Str("cityname").Trim(), StringComparison.OrdinalIgnoreCase))
                return Api.Text("City name does not match");
            int used = db.Families.Count(f => f.CityId == c.CityId || f.NativeId == c.CityId) + db.Persons.Count(p => !p.IsDeleted && p.PerCityId == c.CityId);
            if (used > 0) return Api.Text(c.CityName + " is in use and can not be deleted");
            db.Cities.Remove(c);
            return Api.Text("SUCCESS");
        });
    }

    static void Logout(Store db, Person p)
    {
        p.LoggedIn = false;
        db.Notifications.Add(new Notification { To = p.Notification_Id, PersonId = p.PersonId, Title = "Logout", AppCommand = "LOGOUT", SentOn = DateTime.Now });
    }
}
