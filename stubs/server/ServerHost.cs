// Stand-in replacement of mibeRio's web API (the real server can't be had).
// Hosts the stand-in on Kestrel and answers every /api/<name>.php the app calls. The app keeps its
// URLs (http://www.pocketledger.example/api/...) and reaches this server through HTTP_PROXY, so the
// request lines are absolute-form; only the path is used, the host is ignored.
// Replies are HTTP 200 with the JSON shape the app reads, errors included (most of the app's WebException
// branches can't run), except for an unknown path (404) and a refused login or list download (401, see
// Api.Refused).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace MibeRio.StubServer;

public static class ServerHost
{
    /// <summary>Used to build pimgurl; GET /upload/{srcname} serves the stored image.</summary>
    public const string PublicSite = "http://www.pocketledger.example";

    internal static readonly JsonSerializerOptions WriteOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new LenientStringConverter() },
    };

    /// <summary>Builds the server. args are the usual host arguments (--urls ...). The store is the
    /// built-in seed's, or a given store as it is.</summary>
    public static WebApplication Build(string[] args, Store? store = null)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // An absolute-form request line whose Host header differs is taken, not refused with 400.
        builder.WebHost.ConfigureKestrel(k => k.AllowHostHeaderOverride = true);
        store ??= Store.Load();
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        var api = new Api(store);
        app.MapPost("/api/{name}", async (string name, HttpContext ctx) => api.Handle(name, await FormData.ReadAsync(ctx.Request)));
        app.MapGet("/upload/{srcname}", (string srcname) => api.Image(srcname));
        app.MapFallback(() => Results.Text(Api.Error("找不到此網址", "404"), Api.JsonType, statusCode: 404));
        return app;
    }

    /// <summary>For tests: starts a server in this process on <paramref name="url"/> (e.g.
    /// "http://127.0.0.1:0" for a free port; see <see cref="Address"/>) with the built-in seed.
    /// Stop it with app.StopAsync() / DisposeAsync().</summary>
    public static WebApplication Start(string url)
    {
        var app = Build(new[] { "--urls", url });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>The store behind a server built here.</summary>
    public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

    /// <summary>The address the started server listens on (with the real port when 0 was asked).</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    /// <summary>dotnet run: runs until stopped.</summary>
    public static void Run(string[] args)
    {
        var app = Build(args);
        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine("mibeRio stand-in API listening on " + string.Join(", ", app.Urls)));
        app.Run();
    }
}

/// <summary>The endpoints. Each works under the store's lock on the user found by
/// username/password/api_key.</summary>
internal sealed class Api
{
    public const string JsonType = "application/json; charset=utf-8";
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly string[] MainTops = { "1", "2", "23" };
    private static readonly string[] AccountKinds = { "1", "2", "3", "4", "5", "6" };
    private static readonly string[] AccountStates = { "OPEN", "HIDE", "CLOSE" };
    private readonly Store _store;

    public Api(Store store) => _store = store;

    public IResult Handle(string fileName, FormData form)
    {
        string name = fileName.EndsWith(".php", StringComparison.OrdinalIgnoreCase) ? fileName[..^4] : fileName;
        lock (_store.Sync)
        {
            var user = _store.Authenticate(form["username"], form["password"], form["api_key"],
                                           out var errorText, out var errorId);
            if (user is null && Refused(name))
                return Results.Text(Error(errorText, errorId), JsonType, statusCode: 401);
            if (user is null && Known(name))
                return Reply(name.Equals("updateUserBook", StringComparison.OrdinalIgnoreCase)
                    ? BookError(errorText, errorId, "", "") : Error(errorText, errorId));
            try
            {
                return name.ToLowerInvariant() switch
                {
                    "userlogin" => Results.Text("{\"success_text\":\"ok\"}", JsonType),
                    "getuserprofile" => Json(user!.profile),
                    "getuseraccounts" => Json(Accounts(user!)),
                    "getuseritems" => GetItems(user!, form),
                    "getuserdiarys" => Json(user!.diaries),
                    "getusercurrency" => Json(user!.currencies),
                    "getuserlocs" => Json(user!.userLocs),
                    "getuserbook" => GetBook(user!, form),
                    "getsyslocs" => GetSysLocs(form),
                    "updateuserbook" => UpdateBook(user!, form),
                    "uploadimg" => UploadImg(user!, form),
                    "updateuseraccount" => UpdateAccount(user!, form),
                    "updateuseritem" => UpdateItem(user!, form),
                    "updateuserdiary" => UpdateDiary(user!, form),
                    "updateuserprofile" => UpdateProfile(user!, form),
                    "updateuserloc" => UpdateUserLoc(user!, form),
                    "updatesysloc" => UpdateSysLoc(user!, form),
                    _ => Results.Text(Error("找不到此 API", "404"), JsonType, statusCode: 404),
                };
            }
            catch (BadRequest e)
            {
                return Reply(name.Equals("updateUserBook", StringComparison.OrdinalIgnoreCase)
                    ? BookError(e.Message, e.Id, "", "") : Error(e.Message, e.Id));
            }
        }
    }

    /// <summary>A refused login and a refused list download are answered 401 with the error body: resetPassword reads it
    /// from the failed request, login and dataDownload stop on it, and a 200 error object would be read as an empty list
    /// (a refused download would overwrite the stored lists and report success). Every caller of these
    /// handles a failed request.</summary>
    private static bool Refused(string name) => name.ToLowerInvariant() is "userlogin" or "getuserprofile"
        or "getuseraccounts" or "getuseritems" or "getuserdiarys" or "getusercurrency" or "getuserlocs";

    private static bool Known(string name) => name.ToLowerInvariant() is "userlogin" or "getuserprofile"
        or "getuseraccounts" or "getuseritems" or "getuserdiarys" or "getusercurrency" or "getuserlocs"
        or "getuserbook" or "getsyslocs" or "updateuserbook" or "uploadimg" or "updateuseraccount"
        or "updateuseritem" or "updateuserdiary" or "updateuserprofile" or "updateuserloc" or "updatesysloc";

    public IResult Image(string srcname)
    {
        lock (_store.Sync)
            foreach (var u in _store.users)
                foreach (var img in u.images.Values)
                    if (img.srcname == srcname) return Results.Bytes(img.data, img.contentType);
        return Results.NotFound();
    }

    // ---------------------------------------------------------------- replies

    private sealed class BadRequest(string message, string id = "200") : Exception(message)
    {
        public string Id { get; } = id;
    }

    private static IResult Reply(string json) => Results.Text(json, JsonType);
    private static IResult Json(object value) => Reply(JsonSerializer.Serialize(value, ServerHost.WriteOptions));

    /// <summary>The error shape (ClassLoginError; error_text first, as the app's error check wants).
    /// The update classes read error_text from it too, and success_text stays "".</summary>
    public static string Error(string text, string id) => JsonSerializer.Serialize(
        new Dictionary<string, string> { ["error_text"] = text, ["error_id"] = id, ["success_text"] = "" },
        ServerHost.WriteOptions);

    private static string BookError(string text, string id, string successWids, string errorWids) =>
        JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["error_text"] = text, ["error_id"] = id, ["error_wids"] = errorWids,
            ["success_text"] = "", ["success_wids"] = successWids,
        }, ServerHost.WriteOptions);

    private static IResult Ok(Dictionary<string, string> fields)
    {
        fields["success_text"] = "ok";
        fields["error_text"] = "";
        return Json(fields);
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>The "records" JSON object as a case-insensitive map.</summary>
    private static Dictionary<string, string?> Record(FormData form)
    {
        var map = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        string json = form["records"] ?? throw new BadRequest("缺少 records");
        try
        {
            if (json.StartsWith('[')) json = JsonSerializer.Deserialize<List<JsonElement>>(json)!.FirstOrDefault().GetRawText();
            var parsed = JsonSerializer.Deserialize<Dictionary<string, string?>>(json, Store.ReadOptions)!;
            foreach (var (k, v) in parsed) map[k] = v?.Trim();
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or ArgumentNullException)
        {
            throw new BadRequest("records 格式錯誤");
        }
        return map;
    }

    private static string? Get(Dictionary<string, string?> rec, string key) =>
        rec.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v) ? v : null;

    /// <summary>urAction from its own field, else from the record: NEW or EDIT, and DELE where the app
    /// deletes (book records only).</summary>
    private static string Action(FormData form, Dictionary<string, string?> rec, bool canDelete = false)
    {
        string? action = form["urAction"] is { Length: > 0 } a ? a : Get(rec, "urAction");
        if (action is "NEW" or "EDIT" || (canDelete && action == "DELE")) return action;
        throw new BadRequest("urAction 錯誤: " + action);
    }

    private static bool TryNumber(string? text, out double value) =>
        double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, Inv, out value);

    private static double Number(string? text) => TryNumber(text, out var v) ? v : 0;

    private static string Format(double value) => value.ToString("0.##", Inv);

    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    private static bool TryDay(string? text, out DateTime day) =>
        DateTime.TryParseExact((text ?? "").Trim(), new[] { "yyyy-MM-dd", "yyyy-M-d", "yyyy/MM/dd", "yyyy/M/d" },
                               Inv, DateTimeStyles.None, out day);

    // ---------------------------------------------------------------- gets

    /// <summary>Accounts with zbalance = zdefmoney + income - expense -/+ transfers (fee counts on the from side).</summary>
    private static List<Account> Accounts(UserData user)
    {
        var balance = user.accounts.ToDictionary(a => a.uid, a => Number(a.zdefmoney));
        void Add(string id, double amount) { if (balance.ContainsKey(id)) balance[id] += amount; }
        foreach (var b in user.book)
            switch (b.ztype)
            {
                case "EXP": Add(b.paccid, -Number(b.zmoney)); break;
                case "INC": Add(b.paccid, Number(b.zmoney)); break;
                case "TRANS":
                    Add(b.pfromaccid, -Number(b.zmoney) - Number(b.zfee));
                    Add(b.ptoaccid, Number(b.ztomoney) != 0 ? Number(b.ztomoney) : Number(b.zmoney));
                    break;
            }
        foreach (var a in user.accounts) a.zbalance = Format(balance[a.uid]);
        return user.accounts;
    }

    /// <summary>searchLevel 2 = main categories, 3 = sub categories.</summary>
    private static IResult GetItems(UserData user, FormData form) => form["searchLevel"] switch
    {
        "2" => Json(user.itemsMain),
        "3" => Json(user.itemsSub),
        _ => throw new BadRequest("searchLevel 錯誤 (2 = 主分類, 3 = 次分類)"),
    };

    /// <summary>Records with startDate &lt;= zdate &lt;= endDate (dateType "T"), of main category topItem
    /// (-1 = all), newest first, at most maxRecs.</summary>
    private IResult GetBook(UserData user, FormData form)
    {
        DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
        if (form["startDate"] is { Length: > 0 } s && !TryDay(s, out from)) throw new BadRequest("startDate 格式錯誤");
        if (form["endDate"] is { Length: > 0 } e && !TryDay(e, out to)) throw new BadRequest("endDate 格式錯誤");
        string top = form["topItem"] ?? "-1";
        int max = int.TryParse(form["maxRecs"], out var m) && m > 0 ? m : 1000;

        var list = user.book
            .Where(b => TryDay(b.zdate, out var d) && d >= from && d <= to)
            .Where(b => top is "" or "-1" || b.ptopid == top)
            .OrderByDescending(b => b.zdate, StringComparer.Ordinal)
            .ThenByDescending(b => b.ztime, StringComparer.Ordinal)
            .Take(max)
            .Select(b => WithImageUrl(user, b))
            .ToList();
        return Json(list);
    }

    private static BookRecord WithImageUrl(UserData user, BookRecord b)
    {
        var copy = b.Copy();
        if (b.pimguid.Length > 0 && user.images.TryGetValue(b.pimguid, out var img))
            copy.pimgurl = ServerHost.PublicSite + "/upload/" + img.srcname;
        return copy;
    }

    /// <summary>System places inside the box boxLatLng = {NE_Lat, NE_Lng, SW_Lat, SW_Lng} (strings or
    /// numbers, either decimal mark), at most maxRecs.</summary>
    private IResult GetSysLocs(FormData form)
    {
        string json = form["boxLatLng"] ?? throw new BadRequest("缺少 boxLatLng");
        Dictionary<string, string?> box;
        try { box = new(JsonSerializer.Deserialize<Dictionary<string, string?>>(json, Store.ReadOptions)!, StringComparer.OrdinalIgnoreCase); }
        catch (JsonException) { throw new BadRequest("boxLatLng 格式錯誤"); }
        if (!TryNumber(Get(box, "NE_Lat"), out var neLat) || !TryNumber(Get(box, "NE_Lng"), out var neLng)
            || !TryNumber(Get(box, "SW_Lat"), out var swLat) || !TryNumber(Get(box, "SW_Lng"), out var swLng))
            throw new BadRequest("boxLatLng 缺少座標");
        int max = int.TryParse(form["maxRecs"] ?? Get(box, "maxRecs"), out var m) && m > 0 ? m : 1000;
        double latLo = Math.Min(swLat, neLat), latHi = Math.Max(swLat, neLat);
        double lngLo = Math.Min(swLng, neLng), lngHi = Math.Max(swLng, neLng);

        var list = _store.sysLocs.Where(p => TryNumber(p.lat, out var lat) && TryNumber(p.lng, out var lng)
                                             && lat >= latLo && lat <= latHi && lng >= lngLo && lng <= lngHi)
                                 .Take(max).ToList();
        return Json(list);
    }

    // ---------------------------------------------------------------- book and images

    /// <summary>records = JSON array of ClassUserBookNode; urAction NEW (uid "-1": a new uid is given),
    /// EDIT or DELE (by uid). Reply: success_wids / error_wids (comma-separated wids), success_text
    /// "OK" when every record went through.</summary>
    private IResult UpdateBook(UserData user, FormData form)
    {
        string json = form["records"] ?? throw new BadRequest("缺少 records");
        List<BookRecord> records;
        try
        {
            if (json.StartsWith('{')) json = "[" + json + "]";
            records = JsonSerializer.Deserialize<List<BookRecord>>(json, Store.ReadOptions) ?? new();
        }
        catch (JsonException) { throw new BadRequest("records 格式錯誤"); }
        if (records.Count == 0) throw new BadRequest("records 沒有資料");
        string action = Action(form, new Dictionary<string, string?>(), canDelete: true);

        var ok = new List<string>(); var bad = new List<string>(); var errors = new List<string>();
        foreach (var rec in records)
        {
            rec.FillNulls();
            string? problem = action == "DELE" ? null : CheckBook(user, rec);
            int at = user.book.FindIndex(b => b.uid == rec.uid);
            if (problem is null && action != "NEW" && at < 0) problem = "找不到帳目 " + rec.uid;
            if (problem is not null) { bad.Add(rec.wid); errors.Add(problem); continue; }

            switch (action)
            {
                case "NEW":
                    rec.uid = _store.NewUid();
                    rec.meditdate = Now();
                    user.book.Add(rec);
                    break;
                case "EDIT":
                    rec.meditdate = Now();
                    user.book[at] = rec;
                    break;
                case "DELE":
                    user.book.RemoveAt(at);
                    break;
            }
            rec.pimgurl = "";
            ok.Add(rec.wid);
        }
        if (bad.Count > 0)
            return Reply(BookError(string.Join("; ", errors), "200", string.Join(",", ok), string.Join(",", bad)));
        return Json(new Dictionary<string, string>
        {
            ["error_text"] = "", ["error_wids"] = "", ["success_text"] = "OK", ["success_wids"] = string.Join(",", ok),
        });
    }

    private static string? CheckBook(UserData user, BookRecord b)
    {
        if (b.ztype is not ("EXP" or "INC" or "TRANS")) return "ztype 錯誤: " + b.ztype;
        if (!TryDay(b.zdate, out _)) return "zdate 格式錯誤: " + b.zdate;
        if (!TryNumber(b.zmoney, out _)) return "zmoney 不是數字: " + b.zmoney;
        bool Has(string id) => user.accounts.Any(a => a.uid == id);
        if (b.ztype == "TRANS")
        {
            if (!Has(b.pfromaccid) || !Has(b.ptoaccid)) return "轉帳帳戶不存在";
        }
        else if (!Has(b.paccid)) return "帳戶不存在: " + b.paccid;
        return null;
    }

    /// <summary>Fields username/password/api_key and a file part (the app's is "zpic"). Reply
    /// {srcname, uid, success_text "ok"}; the uid goes into the record's pimguid.</summary>
    private IResult UploadImg(UserData user, FormData form)
    {
        var part = form.Part("zpic") ?? form.Parts.Values.FirstOrDefault(p => p.FileName is not null);
        if (part is null || part.Data.Length == 0) throw new BadRequest("沒有收到圖片檔案");
        string ext = Path.GetExtension(part.FileName ?? "").ToLowerInvariant();
        if (ext is not (".jpg" or ".jpeg" or ".png" or ".gif")) ext = ".jpg";
        var img = new StoredImage
        {
            uid = _store.NewUid(),
            filename = part.FileName ?? "",
            contentType = ext switch { ".png" => "image/png", ".gif" => "image/gif", _ => "image/jpeg" },
            data = part.Data,
        };
        img.srcname = "img" + img.uid + ext;
        user.images[img.uid] = img;
        return Ok(new Dictionary<string, string> { ["srcname"] = img.srcname, ["uid"] = img.uid });
    }

    // ---------------------------------------------------------------- user lists

    /// <summary>records = updateUserAccount {urAction, uid, pgbaccid, pgcurrency, zaccname, zdefmoney,
    /// zstatus, zorder, wid}; urAction NEW (uid "-1") / EDIT. Reply: the account, success_text "ok".</summary>
    private IResult UpdateAccount(UserData user, FormData form)
    {
        var rec = Record(form);
        string action = Action(form, rec);
        Account acc;
        if (action == "NEW")
        {
            acc = new Account { uid = _store.NewUid(), zorder = (user.accounts.Count + 1).ToString(Inv) };
        }
        else
        {
            acc = user.accounts.FirstOrDefault(a => a.uid == Get(rec, "uid"))
                  ?? throw new BadRequest("找不到帳戶 " + Get(rec, "uid"), "404");
        }
        string name = Get(rec, "zaccname") ?? acc.zaccname;
        string kind = Get(rec, "pgbaccid") ?? acc.pgbaccid;
        string currency = Get(rec, "pgcurrency") ?? acc.pgcurrency;
        string state = (Get(rec, "zstatus") ?? acc.zstatus).ToUpperInvariant();
        string money = Get(rec, "zdefmoney") ?? acc.zdefmoney;
        if (name.Trim().Length == 0) throw new BadRequest("請輸入帳戶名稱");
        if (!AccountKinds.Contains(kind)) throw new BadRequest("帳戶類別錯誤: " + kind);
        if (!user.currencies.Any(c => c.cuid == currency)) throw new BadRequest("幣別錯誤: " + currency);
        if (!AccountStates.Contains(state)) throw new BadRequest("帳戶狀態錯誤: " + state);
        if (!TryNumber(money, out _)) throw new BadRequest("期初金額不是數字: " + money);
        acc.zaccname = name; acc.pgbaccid = kind; acc.pgcurrency = currency; acc.zstatus = state; acc.zdefmoney = money;
        acc.zorder = Get(rec, "zorder") ?? acc.zorder;
        if (action == "NEW") user.accounts.Add(acc);
        return Ok(AccountReply(acc, action, rec));
    }

    private static Dictionary<string, string> AccountReply(Account a, string action, Dictionary<string, string?> rec) => new()
    {
        ["pgbaccid"] = a.pgbaccid, ["pgcurrency"] = a.pgcurrency, ["uid"] = a.uid, ["urAction"] = action,
        ["wid"] = Get(rec, "wid") ?? "", ["zaccname"] = a.zaccname, ["zdefmoney"] = a.zdefmoney,
        ["zorder"] = a.zorder, ["zstatus"] = a.zstatus,
    };

    /// <summary>records = updateUserItems {uid, urAction, searchLevel, ptopid, zenable, ztypename, zorder,
    /// zcomuse, wid}, plus fields urAction and searchLevel. Level 2: a main category (ptopid 1/2/23);
    /// level 3: a sub category (ptopid = its main's uid).</summary>
    private IResult UpdateItem(UserData user, FormData form)
    {
        var rec = Record(form);
        string action = Action(form, rec);
        string level = form["searchLevel"] is { Length: > 0 } l ? l : Get(rec, "searchLevel") ?? "";
        var list = level switch
        {
            "2" => user.itemsMain,
            "3" => user.itemsSub,
            _ => throw new BadRequest("searchLevel 錯誤 (2 = 主分類, 3 = 次分類)"),
        };
        ItemNode item;
        if (action == "NEW")
            item = new ItemNode { uid = _store.NewUid(), zorder = (list.Count + 1).ToString(Inv) };
        else
            item = list.FirstOrDefault(i => i.uid == Get(rec, "uid"))
                   ?? throw new BadRequest("找不到分類 " + Get(rec, "uid"), "404");
        string top = Get(rec, "ptopid") ?? item.ptopid;
        string name = Get(rec, "ztypename") ?? item.ztypename;
        if (level == "2" && !MainTops.Contains(top)) throw new BadRequest("主分類的 ptopid 須為 1、2 或 23");
        if (level == "3" && !user.itemsMain.Any(m => m.uid == top)) throw new BadRequest("找不到主分類 " + top);
        if (name.Trim().Length == 0) throw new BadRequest("請輸入分類名稱");
        item.ptopid = top;
        item.ztypename = name;
        item.zenable = Get(rec, "zenable") ?? item.zenable;
        item.zcomuse = Get(rec, "zcomuse") ?? item.zcomuse;
        item.zorder = Get(rec, "zorder") ?? item.zorder;
        if (action == "NEW") list.Add(item);
        return Ok(ItemReply(item, action, level, rec));
    }

    private static Dictionary<string, string> ItemReply(ItemNode i, string action, string level, Dictionary<string, string?> rec) => new()
    {
        ["ptopid"] = i.ptopid, ["searchLevel"] = level, ["uid"] = i.uid, ["urAction"] = action,
        ["wid"] = Get(rec, "wid") ?? "", ["zcomuse"] = i.zcomuse, ["zenable"] = i.zenable,
        ["zorder"] = i.zorder, ["ztypename"] = i.ztypename,
    };

    /// <summary>records = updateUserDiarys {uid ("-1" when new), wid, ztitle, ztype, zinlist}; field
    /// urAction NEW / EDIT.</summary>
    private IResult UpdateDiary(UserData user, FormData form)
    {
        var rec = Record(form);
        string action = Action(form, rec);
        Diary diary;
        if (action == "NEW")
            diary = new Diary { uid = _store.NewUid(), zstartdate = DateTime.Today.ToString("yyyy-MM-dd", Inv) };
        else
            diary = user.diaries.FirstOrDefault(d => d.uid == Get(rec, "uid"))
                    ?? throw new BadRequest("找不到專案 " + Get(rec, "uid"), "404");
        string title = Get(rec, "ztitle") ?? diary.ztitle;
        if (title.Trim().Length == 0) throw new BadRequest("請輸入專案名稱");
        string inList = Get(rec, "zinlist") ?? diary.zinlist;
        if (inList is not ("0" or "1")) throw new BadRequest("zinlist 須為 0 或 1");
        diary.ztitle = title;
        diary.ztype = Get(rec, "ztype") ?? diary.ztype;
        diary.zinlist = inList;
        diary.zeditdate = Now();
        if (action == "NEW") user.diaries.Add(diary);
        return Ok(DiaryReply(diary, rec));
    }

    private static Dictionary<string, string> DiaryReply(Diary d, Dictionary<string, string?> rec) => new()
    {
        ["uid"] = d.uid, ["wid"] = Get(rec, "wid") ?? "", ["zinlist"] = d.zinlist, ["ztitle"] = d.ztitle, ["ztype"] = d.ztype,
    };

    /// <summary>records = updateUserProfile {currency} (a currency cuid). grade is never taken.</summary>
    private IResult UpdateProfile(UserData user, FormData form)
    {
        var rec = Record(form);
        var p = user.profile;
        if (Get(rec, "currency") is { } cuid)
        {
            if (!user.currencies.Any(c => c.cuid == cuid)) throw new BadRequest("幣別錯誤: " + cuid);
            p.currency = cuid;
        }
        return Ok(new Dictionary<string, string> { ["currency"] = p.currency });
    }

    /// <summary>records = ClassupdateUserLoc {location (a system place uid), ifuse Y/N}: sets ifuse on the
    /// user's place for it, or adds that system place to the user's places.</summary>
    private IResult UpdateUserLoc(UserData user, FormData form)
    {
        var rec = Record(form);
        string location = Get(rec, "location") ?? throw new BadRequest("缺少 location");
        string ifuse = (Get(rec, "ifuse") ?? "Y").ToUpperInvariant();
        if (ifuse is not ("Y" or "N")) throw new BadRequest("ifuse 須為 Y 或 N");
        var mine = user.userLocs.FirstOrDefault(l => l.location == location)
                   ?? user.userLocs.FirstOrDefault(l => l.uid == location);
        if (mine is null)
        {
            var sys = _store.sysLocs.FirstOrDefault(s => s.uid == location)
                      ?? throw new BadRequest("找不到地點 " + location, "404");
            mine = Link(user, sys);
        }
        mine.ifuse = ifuse;
        return Ok(new Dictionary<string, string> { ["ifuse"] = mine.ifuse, ["location"] = mine.location, ["uid"] = mine.uid });
    }

    private UserLoc Link(UserData user, SysLoc sys)
    {
        var loc = new UserLoc
        {
            uid = _store.NewUid(), location = sys.uid, ifuse = "Y", name = sys.name, city = sys.city, city_string = sys.city_string,
        };
        user.userLocs.Add(loc);
        return loc;
    }

    /// <summary>records = ClassupdateSysLoc {name, lat, lng, zoom}: creates a system place (city taken from
    /// the nearest known place within about 20 km) and adds it to the user's places.</summary>
    private IResult UpdateSysLoc(UserData user, FormData form)
    {
        var rec = Record(form);
        string name = Get(rec, "name") ?? "";
        if (name.Trim().Length == 0) throw new BadRequest("請輸入地點名稱");
        if (!TryNumber(Get(rec, "lat"), out var lat) || !TryNumber(Get(rec, "lng"), out var lng)
            || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
            throw new BadRequest("座標錯誤");
        var near = _store.sysLocs
            .Select(s => (s, d: TryNumber(s.lat, out var a) && TryNumber(s.lng, out var b) ? Math.Abs(a - lat) + Math.Abs(b - lng) : double.MaxValue))
            .Where(x => x.d < 0.2).OrderBy(x => x.d).Select(x => x.s).FirstOrDefault();
        var sys = new SysLoc
        {
            uid = _store.NewUid(), name = name.Trim(),
            lat = lat.ToString("0.######", Inv), lng = lng.ToString("0.######", Inv),
            zoom = TryNumber(Get(rec, "zoom"), out var z) ? Format(z) : "15",
            city = near?.city ?? "", city_string = near?.city_string ?? "",
        };
        _store.sysLocs.Add(sys);
        var mine = Link(user, sys);
        return Ok(new Dictionary<string, string>
        {
            ["lat"] = sys.lat, ["lng"] = sys.lng, ["location"] = mine.uid, ["name"] = sys.name, ["uid"] = sys.uid, ["zoom"] = sys.zoom,
        });
    }
}
