// Stand-in for the app's backend: `sql?query=` and `sql/GetJsonResult?query=`. The app sends its own
// SQL text; this reads it (first word = procedure name, or for select the table named) and answers
// from the data. No SQL is run.
using System.Text.RegularExpressions;

namespace Community.Server;

/// <summary>
/// Routes both sql paths to Run, which reads the first word of the query text. A select goes to
/// Select, which takes the table after "from" and the first "where column = value". Any other word
/// is looked up as a procedure name, and Args splits its comma-separated arguments and unquotes
/// them. Each known name reads or changes the shared Store and answers JSON. An empty query, or an
/// unknown name or table, answers 400, and a missing argument reads as empty text or zero.
/// </summary>
public static class SqlApi
{
    public static void Map(Api api)
    {
        api.Map("sql", r => Run(api.Db, r.RawQuery()));
        api.Map("sql/GetJsonResult", r => Run(api.Db, r.RawQuery()));
    }

    public static IResult Run(Store db, string sql)
    {
        var m = Regex.Match(sql, @"^\s*(\w+)\s*(.*)$", RegexOptions.Singleline);
        if (!m.Success) return Results.Text("Empty query", statusCode: 400);
        string verb = m.Groups[1].Value, rest = m.Groups[2].Value;
        if (verb.Equals("select", StringComparison.OrdinalIgnoreCase)) return Select(db, sql);
        var args = Args(rest);
        string A(int i) => i < args.Count ? args[i] : "";
        int N(int i) => int.TryParse(A(i), out var n) ? n : 0;

        switch (verb.ToLowerInvariant())
        {
            case "getallcountrycode":
                return Api.Json(db.CountryCodes.Select(c => new
                {
                    countrycode = c.Countrycode, _countrycode = "+" + c.Countrycode + " " + c.Country, country = c.Country,
                    mobiledigit = c.MobileDigit, mapcountrycode = c.MapCountryCode,
                }).ToList());

            case "checkduplicatemobile":
            {
                string mobile = A(0), cc = A(2).TrimStart('+');
                int pid = N(1);
                return Api.Json(db.Persons.Where(p => !p.IsDeleted && p.PersonId != pid && mobile != ""
                        && (p.MobileNo == mobile || p.AlternateNo == mobile) && (cc == "" || db.CountryCodeOf(p) == cc))
                    .Select(p => new { personid = p.PersonId, membername = p.MemberName, familyid = p.FamilyId, mobileno = p.MobileNo }).ToList());
            }

            case "move_to_anothercommunity":
            {
                var fam = db.GetFamily(N(0));
                var com = db.GetCommunity(N(1));
                if (fam == null || com == null) return Results.Text("Unknown family or community", statusCode: 400);
                fam.CommunityId = com.CommunityId;
                if (N(2) != 0) fam.NativeId = N(2);
                if (N(3) != 0)
                {
                    fam.CityId = N(3);
                    foreach (var p in db.Members(fam.FamilyId)) p.PerCityId = N(3);
                }
                return Api.Json(Array.Empty<object>());
            }

            case "getmatrimonialstatus":
                return Api.Json(db.MatStatuses.Where(s => s.Marriageable).OrderBy(s => s.StatusId)
                    .Select(s => new { statusid = s.StatusId, statusname = s.StatusName }).ToList());

            case "sp_getnativeidfrommobileno":
            {
                string mobile = A(0);
                var p = db.Persons.FirstOrDefault(x => !x.IsDeleted && !db.IsBlocked(x) && mobile != "" && (x.MobileNo == mobile || x.AlternateNo == mobile)
                                                       && (N(3) == 0 || db.FamilyOf(x).CommunityId == N(3)));
                if (p == null) return Api.Text("");
                return Api.Json(new[] { new { personid = p.PersonId, nativeid = db.FamilyOf(p).NativeId, familyid = p.FamilyId, membername = p.MemberName } });
            }

            case "getusertypemst":
            {
                var login = db.GetPerson(N(0));
                var types = login?.UserType == 0 ? db.UserTypes
                          : login?.UserType == 2 ? db.UserTypes.Where(t => t.Usertype != 0).ToList()
                          : db.UserTypes.Where(t => t.Usertype == (login?.UserType ?? 1)).ToList();
                return Api.Json(types.Select(t => new { usertype = t.Usertype, usertypename = t.UserTypeName }).ToList());
            }

            case "getcommunityarea":
            {
                var com = db.CommunityOf(db.GetPerson(N(0)));
                var areas = db.Areas.Where(a => com == null || a.CommunityId == com.CommunityId).Select(a => a.CommunityArea).Distinct();
                return Api.Json(areas.Select(a => new { communityarea = a }).ToList());
            }
        }
        return Results.Text("Unknown procedure: " + verb, statusCode: 400);
    }

    static IResult Select(Store db, string sql)
    {
        var table = Regex.Match(sql, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value.ToLowerInvariant();
        var where = Regex.Match(sql, @"\bwhere\s+(\w+)\s*=\s*'?([^'\s)]*)", RegexOptions.IgnoreCase);
        switch (table)
        {
            case "familydetails":
            {
                int pid = where.Success && where.Groups[1].Value.Equals("personid", StringComparison.OrdinalIgnoreCase) && int.TryParse(where.Groups[2].Value, out var n) ? n : -1;
                return Api.Json(db.Persons.Where(p => !p.IsDeleted && (pid < 0 || p.PersonId == pid))
                    .Select(p => new { personid = p.PersonId, photoimage = p.PhotoImage }).ToList());
            }
            case "educationtype":
                return Api.Json(db.EducationTypes.Select(e => new { eduid = e.EduId, edutype = e.EduType }).ToList());
            case "residentmst":
                return Api.Json(db.ResidentTypes.Select(x => new { residentid = x.ResidentId, residenttype = x.Residenttype }).ToList());
        }
        return Results.Text("Unknown table: " + table, statusCode: 400);
    }

    /// <summary>Procedure arguments: comma separated, quotes stripped, '' unescaped.</summary>
    static List<string> Args(string s)
    {
        var list = new List<string>();
        foreach (Match a in Regex.Matches(s, @"\s*('(?:[^']|'')*'|[^,]*)\s*(,|$)"))
        {
            if (a.Index >= s.Length && a.Length == 0) break;
            var v = a.Groups[1].Value.Trim();
            if (v.Length >= 2 && v[0] == '\'' && v[^1] == '\'') v = v[1..^1].Replace("''", "'");
            list.Add(v);
        }
        return list;
    }
}
