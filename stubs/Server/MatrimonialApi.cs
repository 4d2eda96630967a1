// Stand-in for the app's backend: matrimonial search and the story board.
namespace Community.Server;

public static class MatrimonialApi
{
    public static void Map(Api api)
    {
        var db = api.Db;

        api.Map("Matrimonial/allcountry", r => Api.Json(FamilyApi.Countries(db, r.Int("communityid"))));

        api.Map("matrimonial/GetMarriageable", r =>
        {
            var login = db.GetPerson(r.Int("loginid"));
            if (login == null || db.IsBlocked(login)) return Api.Json(null);
            var list = db.Members(login.FamilyId).Where(p => db.Marriageable(p) && Store.Age(p.Dob) >= 18).Select(p =>
            {
                int age = Store.Age(p.Dob);
                bool male = p.Gender == 1;
                return new
                {
                    personid = p.PersonId, membername = p.MemberName, gender = p.Gender, age, matstatus = p.MatStatus,
                    // the search range ends at agerange and spans 6 years below it: a man looks at his age and
                    // younger, a woman at her age and up to 6 years older
                    agerange = Math.Clamp(male ? age : age + 6, 21, 65), minage = 21, maxage = 65,
                    preferredcountry = p.PreferredCountry, communityarea = PreferredAreas(db, p),
                };
            }).ToList();
            return Api.Json(list.Count == 0 ? null : list);
        });

        api.Map("Matrimonial/GetCommunityAreaGroup", r =>
        {
            var areas = Req.Items(r.Str("communityarea"));
            return Api.Json(db.CommunityGroups.Where(g => areas.Count == 0 || areas.Contains(g.CommunityArea, StringComparer.OrdinalIgnoreCase))
                .Select(g => new { communitygroupid = g.CommunityGroupId, communityarea = g.CommunityArea, communitygrouptitle = g.CommunityGroupTitle, helpurl = g.HelpUrl }).ToList());
        });

        api.Map("matrimonial/GETMatrimonialList", r =>
        {
            var viewer = db.GetPerson(r.Int("personid"));
            var seeker = db.GetPerson(r.Int("viewfor")) ?? viewer;
            if (viewer == null || seeker == null) return Api.Text("");
            int min = r.Int("minage"), max = r.Has("maxage") ? r.Int("maxage") : 200, status = r.Int("statusid", -1);
            int seekerGender = r.Has("srhMFType") ? r.Int("srhMFType") : seeker.Gender;
            var edu = Req.Items(r.Str("edutype"));
            var areas = Req.Items(r.Str("communityarea"));
            var residents = Req.Items(r.Str("residenttype"));
            var groups = Req.Items(r.Str("communitygrouptitle"));
            string country = r.Str("country");
            var found = db.Persons.Where(p => !p.IsDeleted && !db.IsBlocked(p) && !p.MatrimonialHide
                    && p.FamilyId != seeker.FamilyId && p.FamilyId != viewer.FamilyId
                    && p.Gender != seekerGender && db.Marriageable(p) && (status < 0 || p.MatStatus == status)
                    && Store.Age(p.Dob) >= min && Store.Age(p.Dob) <= max
                    && (edu.Count == 0 || edu.Contains("All") || edu.Contains(p.Education_Type, StringComparer.OrdinalIgnoreCase))
                    && (country == "" || country == "All" || (db.ResidentCity(p)?.Country ?? "") == country)
                    && (areas.Count == 0 || areas.Contains(db.FamilyOf(p).CommunityArea, StringComparer.OrdinalIgnoreCase))
                    && (residents.Count == 0 || residents.Contains(db.ResidentName(p.ResidentId), StringComparer.OrdinalIgnoreCase))
                    && (groups.Count == 0 || groups.Contains("All") || groups.Contains(db.GroupTitle(db.FamilyOf(p).CommunityGroup), StringComparer.OrdinalIgnoreCase)))
                .OrderBy(p => p.Dob).Select(p => Rows.MatrimonialRow(db, p, viewer)).ToList();
            return found.Count == 0 ? Api.Text("") : Api.Json(found);
        });

        // ---- stories ----
        api.Map("storyboard/getstory", r =>
        {
            var viewer = db.GetPerson(r.Int("personid"));
            int sid = r.Int("storyid");
            var fam = db.FamilyOf(viewer);
            var list = db.Stories.Where(s => sid != 0 ? s.StoryId == sid
                    : (fam == null || s.CommunityId == fam.CommunityId)
                      && (Store.IsAdmin(viewer) || s.StoryBy == viewer?.PersonId || s.CommunityArea == ""
                          || Req.Items(s.CommunityArea).Contains(fam?.CommunityArea ?? "", StringComparer.OrdinalIgnoreCase)))
                .OrderByDescending(s => s.StoryDate).ToList();
            // no story: JSON null, on which the app shows the add button by the user's type
            if (list.Count == 0) return Api.Json(null);
            return Api.Json(list.Select(s =>
            {
                var by = db.Persons.FirstOrDefault(p => p.PersonId == s.StoryBy);
                var com = db.GetCommunity(s.CommunityId);
                return new
                {
                    storyid = s.StoryId, storyby = s.StoryBy, storydescription = s.StoryDescription, countlike = s.CountLike,
                    noofmedia = s.Media.Count, storydate = s.StoryDate, membername = by?.MemberName ?? "",
                    communityname = com == null ? "" : com.CommunityName + ", " + com.CommunityAlias,
                    tiny_photoimage = by?.PhotoImage,
                    media = s.Media.Count == 0 ? null : s.Media.Select(m => new { mediaid = m.MediaId, medianame = m.MediaName, medialocation = m.MediaLocation }).ToList(),
                    isedit = viewer != null && (s.StoryBy == viewer.PersonId || Store.IsAdmin(viewer)),
                    isadd = viewer != null && viewer.UserType != 1,
                    communityarea = s.CommunityArea, communityareagroup = s.CommunityAreaGroup,
                };
            }).ToList());
        });

        api.Map("storyboard/AddEditStory", r =>
        {
            var by = db.GetPerson(r.Int("storyby"));
            if (by == null) return Api.Text("Unknown person");
            if (r.Str("storydescription").Trim() == "") return Api.Text("Story is empty");
            var s = db.Stories.FirstOrDefault(x => x.StoryId == r.Int("storyid"));
            if (s == null)
            {
                s = new Story { StoryId = db.NextId(db.Stories, x => x.StoryId), CommunityId = db.FamilyOf(by).CommunityId, StoryBy = by.PersonId, StoryDate = DateTime.Now, CountLike = r.Int("countlike") };
                db.Stories.Add(s);
            }
            s.StoryDescription = r.Str("storydescription");
            s.CommunityArea = r.Str("communityarea");
            s.CommunityAreaGroup = r.Str("communityareagroup");
            return Api.Text(s.StoryId.ToString());
        });

        api.Map("storyboard/AddMedia", r =>
        {
            var s = db.Stories.FirstOrDefault(x => x.StoryId == r.Int("storyid"));
            if (s == null) return Api.Text("Unknown story");
            if (r.Files.Count == 0) return Api.Text("No file received");
            foreach (var f in r.Files)
            {
                int id = db.NextId(db.Stories.SelectMany(x => x.Media), m => m.MediaId);
                var ext = Path.GetExtension(f.FileName);
                var name = $"{r.Str("prefix")}_{s.StoryId}_{id}{(ext == "" ? ".png" : ext)}";
                db.Files["storydata/" + name] = Convert.ToBase64String(f.Data);
                s.Media.Add(new Media { MediaId = id, MediaName = name, MediaLocation = "Server" });
            }
            return Api.Text("SUCCESS");
        });

        api.Map("storyboard/AddYouTubeMedia", r =>
        {
            var s = db.Stories.FirstOrDefault(x => x.StoryId == r.Int("storyid"));
            if (s == null) return Api.Text("Unknown story");
            var link = r.Str("medianame").Trim();
            if (!link.Contains("youtu", StringComparison.OrdinalIgnoreCase)) return Api.Text("Not a YouTube link");
            s.Media.Add(new Media { MediaId = db.NextId(db.Stories.SelectMany(x => x.Media), m => m.MediaId), MediaName = link, MediaLocation = "YouTube" });
            return Api.Text("SUCCESS");
        });

        api.Map("storyboard/Deletestory", r =>
        {
            var s = db.Stories.FirstOrDefault(x => x.StoryId == r.Int("storyid"));
            if (s == null) return Api.Text("Unknown story");
            db.Stories.Remove(s);
            return Api.Text("SUCCESS");
        });
    }

    /// <summary>The areas a member's preferred group titles belong to ("All" or none: every area).</summary>
    public static string PreferredAreas(Store db, Person p)
    {
        int cid = db.FamilyOf(p).CommunityId;
        var titles = Req.Items(p.PreferredCommunity);
        var groups = db.CommunityGroups.Where(g => g.CommunityId == cid && (titles.Count == 0 || titles.Contains("All") || titles.Contains(g.CommunityGroupTitle)));
        var areas = groups.Select(g => g.CommunityArea).Distinct().ToList();
        if (areas.Count == 0) areas = db.Areas.Where(a => a.CommunityId == cid).Select(a => a.CommunityArea).ToList();
        return string.Join(", ", areas);
    }
}
