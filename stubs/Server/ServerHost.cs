// Stand-in for the app's backend REST API: starts the minimal API (ServerHost.Start), the
// program entry (`dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--maintenance]`)
// and the request/answer helpers shared by the endpoint groups.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Community.Server;

public static class ServerHost
{
    /// <summary>The data of the server started last (each started app has its own: see DataOf).</summary>
    public static Store Data { get; private set; }

    public static Store DataOf(WebApplication app) => app.Services.GetRequiredService<Store>();

    /// <summary>Builds, starts and returns the server. url like "http://127.0.0.1:0" picks a free port (read app.Urls).</summary>
    public static WebApplication Start(string url, bool maintenance = false, string seedPath = null)
    {
        var app = Build(url, maintenance, seedPath);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static WebApplication Build(string url, bool maintenance = false, string seedPath = null)
    {
        var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        Data = store;

        // --maintenance: every call answers 503 (the app then shows ErrorPage(2)).
        if (maintenance)
            app.Use((HttpContext ctx, Func<Task> next) =>
            {
                ctx.Response.StatusCode = 503;
                return ctx.Response.WriteAsync("Server under maintenance");
            });

        var api = new Api(app, store);
        StartApi.Map(api);
        FamilyApi.Map(api);
        MatrimonialApi.Map(api);
        AdminApi.Map(api);
        SqlApi.Map(api);
        app.MapFallback((HttpContext ctx) => Results.Text("Unknown call: " + ctx.Request.Method + " " + ctx.Request.Path, statusCode: 404));
        return app;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:5080", seed = null;
        bool maintenance = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
            else if (args[i] == "--maintenance") maintenance = true;
            else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
        }
        var app = ServerHost.Start(url, maintenance, seed);
        Console.WriteLine("Community server stand-in listening on " + string.Join(", ", app.Urls) + (maintenance ? " (maintenance)" : ""));
        app.WaitForShutdown();
    }
}

/// <summary>Registers calls: every path answers GET and POST, under one lock on the data.</summary>
public class Api
{
    public readonly WebApplication App;
    public readonly Store Db;
    public Api(WebApplication app, Store db) { App = app; Db = db; }

    public void Map(string pattern, Func<Req, IResult> handler)
    {
        App.MapMethods(pattern, new[] { "GET", "POST" }, async (HttpContext ctx) =>
        {
            var req = await Req.ReadAsync(ctx, Db);
            lock (Db) return handler(req);
        });
    }

    // ---- answers ----
    public static IResult Text(string s) => Results.Text(s ?? "", "text/plain", Encoding.UTF8);
    public static IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o, Store.Json), "application/json", Encoding.UTF8);
}

/// <summary>One request: query string, form or JSON body and route values in one case-insensitive bag.</summary>
public class Req
{
    public HttpContext Ctx;
    public Store Db;
    public readonly Dictionary<string, string> Values = new(StringComparer.OrdinalIgnoreCase);
    public List<(string Name, string FileName, byte[] Data)> Files = new();

    public static async Task<Req> ReadAsync(HttpContext ctx, Store db)
    {
        var r = new Req { Ctx = ctx, Db = db };
        var request = ctx.Request;
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            foreach (var kv in form) r.Values[kv.Key] = kv.Value.ToString();
            foreach (var f in form.Files)
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                r.Files.Add((f.Name, f.FileName, ms.ToArray()));
            }
        }
        else if (request.ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true)
        {
            try
            {
                using var doc = await JsonDocument.ParseAsync(request.Body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    foreach (var p in doc.RootElement.EnumerateObject())
                        if (p.Value.ValueKind != JsonValueKind.Null)
                            r.Values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            }
            catch (JsonException) { } // not JSON after all: the query string alone counts
        }
        // Body fields first; query string and route values fill the gaps.
        foreach (var kv in request.Query) r.Values.TryAdd(kv.Key, kv.Value.ToString());
        foreach (var kv in request.RouteValues) r.Values.TryAdd(kv.Key, kv.Value?.ToString());
        return r;
    }

    public bool Has(string key) => Values.TryGetValue(key, out var v) && v != null;
    public string Str(string key) => Values.TryGetValue(key, out var v) && v != null ? v : "";
    public int Int(string key, int def = 0) => decimal.TryParse(Str(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? (int)d : def;
    public double Dbl(string key) => double.TryParse(Str(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;
    public bool Bool(string key) => Str(key).Trim().ToLowerInvariant() is "true" or "1" or "yes";

    /// <summary>The text after "query=" in the raw query string, URL-decoded (the app sends its SQL unescaped).</summary>
    public string RawQuery()
    {
        var raw = Ctx.Request.QueryString.Value ?? "";
        int i = raw.IndexOf("query=", StringComparison.OrdinalIgnoreCase);
        return i < 0 ? "" : System.Net.WebUtility.UrlDecode(raw.Substring(i + 6)).Trim();
    }

    /// <summary>A date the app sent ("dd-MMM-yyyy", "dd-MMM-yyyy HH:mm:ss", ISO ...).</summary>
    public static DateTime? ParseDate(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        string[] formats = { "dd-MMM-yyyy", "dd-MMM-yyyy HH:mm:ss", "dd-MMM-yyyy H:mm:ss", "dd-MMM-yyyy HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
        if (DateTime.TryParseExact(s.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        return null;
    }

    /// <summary>Splits a ", "-joined picker text into its items ("" gives none).</summary>
    public static List<string> Items(string s) =>
        (s ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();

    public static readonly Random Rng = new();
    public static string Code(int digits) => Rng.Next((int)Math.Pow(10, digits - 1), (int)Math.Pow(10, digits)).ToString();
}
