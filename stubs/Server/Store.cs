// The stand-in for the app's backend: the in-memory store, loaded at start from seed.json, and the
// behaviour behind the endpoints: sessions, verification codes, credits and bills, collecting
// companies into customers, revealing numbers, send plans, and the SMS stand-in's outbox.
// Entities are JSON objects keyed by the app's object names, with the camelCase names the app reads.
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TALVITIA.StandIn.Server;

/// <summary>One SMS the stand-in gateway "sent": written to the console and kept in the store.</summary>
public record Sms(DateTime Time, string Mobile, string Text, string Kind);

public partial class Store
{
    public const string Paid = "支付成功";
    const string RegFail = "注册失败";
    static readonly string[] CusText = { "新关注", "待审核", "待发/已发", "已点击", "已显号码", "已联系", "", "发送失败" };
    static readonly string[] PlanText = { "待审核", "待发送", "正在发送", "发送完成", "已暂停", "审核未通过", "已作废" };
    static readonly Dictionary<string, string> KeyOf = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AppInfo"] = "appId", ["District"] = "distCode", ["Tag"] = "tagId", ["Func"] = "funcId", ["User"] = "userId",
        ["Company"] = "companyId", ["Account"] = "accountId", ["Bill"] = "billId", ["ServiceProduct"] = "serviceProductId",
        ["ServiceOrder"] = "serviceOrderId", ["Resource"] = "resId", ["ResourcePerson"] = "resPersonId",
        ["Customer"] = "cusId", ["CustomerPerson"] = "cusPersonId", ["ContactRecord"] = "recordId", ["Product"] = "productId",
        ["Feedback"] = "feedbackId", ["SendPlan"] = "planId", ["SendPlanChild"] = "planChildId", ["SendLog"] = "sendLogId",
        ["Log"] = "logId", ["UserCity"] = "userCityId", ["UserTag"] = "userTagId", ["UserQueryKey"] = "queryKeyId",
    };

    /// <summary>Every request and every public method holds this lock.</summary>
    public readonly object Gate = new();
    readonly Dictionary<string, List<JsonObject>> sets = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, byte[]> files = new();
    readonly Dictionary<string, Guid> sessions = new();
    readonly Dictionary<string, (string Code, DateTime Until)> codes = new();
    readonly Dictionary<string, DateTime> verified = new();
    readonly List<Sms> outbox = new();

    /// <summary>When set (e.g. "V3.1.0"), AppInfo answers this version and marks the update forced.</summary>
    public string? ForcedVersion { get; set; }

    public static Store Load(string seedPath)
    {
        var s = new Store();
        var seed = JsonNode.Parse(File.ReadAllText(seedPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();
        foreach (var (name, node) in seed)
        {
            if (node is JsonArray a)
                s.Set(name).AddRange(a.Select(x => (JsonObject)x!.DeepClone()));
        }
        foreach (var (name, b64) in seed["Files"]?.AsObject() ?? new JsonObject())
            s.files[name] = Convert.FromBase64String(b64!.GetValue<string>());
        // Companies carry their contacts and tag ids in the seed; they become ResourcePerson and
        // ResourceTag rows. Seed order is newest first.
        var start = new DateTimeOffset(2024, 3, 1, 9, 0, 0, TimeSpan.FromHours(8));
        var res = s.Set("Resource");
        for (int i = 0; i < res.Count; i++)
        {
            var r = res[i];
            r["resId"] ??= $"10000000-0000-0000-0000-{i + 1:D12}";
            r["createDate"] ??= start.AddHours(-i).ToString("yyyy-MM-ddTHH:mm:sszzz");
            r["country"] ??= "中国";
            r["companyAlias"] ??= S(r, "companyName");
            foreach (var p in (r["persons"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var q = (JsonObject)p.DeepClone();
                q["resPersonId"] = NewId();
                q["resId"] = S(r, "resId");
                q["createDate"] = S(r, "createDate");
                s.Set("ResourcePerson").Add(q);
            }
            foreach (var t in r["tagIds"] as JsonArray ?? new JsonArray())
                s.Set("ResourceTag").Add(new JsonObject { ["resTagId"] = NewId(), ["resId"] = S(r, "resId"), ["tagId"] = t!.GetValue<int>(), ["signCount"] = 1 });
            r.Remove("persons");
            r.Remove("tagIds");
        }
        return s;
    }

    // ---- The in-process API for tests ----

    /// <summary>The billing stand-in's "payment arrived": the order becomes paid and its credits are added.</summary>
    public bool MarkOrderPaid(string orderId)
    {
        lock (Gate)
        {
            var o = Find("ServiceOrder", orderId);
            if (o == null || S(o, "payState") == Paid) return false;
            var p = Find("ServiceProduct", S(o, "serviceProductId"));
            o["payState"] = Paid;
            o["canDelete"] = false;
            AddCredits(G(o, "userId"), N(p, "yundou"), "充值", $"购买{S(p, "productName")}，订单{orderId}", orderId);
            return true;
        }
    }

    /// <summary>Every SMS the stand-in gateway sent (verification codes, ad plans, notifications).</summary>
    public IReadOnlyList<Sms> Outbox { get { lock (Gate) return outbox.ToList(); } }

    /// <summary>The verification code currently valid for a mobile, or null.</summary>
    public string? LastCode(string mobile)
    {
        lock (Gate) return codes.TryGetValue(mobile, out var c) && c.Until > DateTime.Now ? c.Code : null;
    }

    /// <summary>A user's credits (云豆).</summary>
    public decimal Balance(Guid userId)
    {
        lock (Gate) return N(AccountOf(userId), "totalAccount");
    }

    /// <summary>Hands every approved plan whose send date has come to the SMS stand-in (also run before each request).</summary>
    public void SendDuePlans()
    {
        lock (Gate)
        {
            foreach (var p in Set("SendPlan").Where(p => I(p, "sendState") == 1 && D(p, "sendDate") <= DateTimeOffset.Now).ToList())
                Send(p);
        }
    }

    /// <summary>A copy of one entity by object name and key, e.g. ("User", id), or null.</summary>
    public JsonObject? Get(string objectName, string id)
    {
        lock (Gate) return Find(objectName, id)?.DeepClone() as JsonObject;
    }

    public string PayPage(string id)
    {
        lock (Gate)
        {
            var o = Find("ServiceOrder", id);
            var info = o == null ? "没有这个订单。" : $"订单 {id}：{S(o, "remark")}，金额 ¥{N(o, "amount"):0.00}，状态：{S(o, "payState")}";
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>支付替身</title></head><body>"
                + "<h1>TALVITIA 支付替身 (payment stand-in)</h1><p>这是 TALVITIA 替身服务器上的支付替身页面，不会真正付款。"
                + "This page is the payment stand-in of the TALVITIA stand-in server; no payment takes place here.</p>"
                + $"<p>{WebUtility.HtmlEncode(info)}</p></body></html>";
        }
    }

    // ---- JSON helpers ----

    List<JsonObject> Set(string name) => sets.TryGetValue(name, out var l) ? l : sets[name] = new();
    JsonObject? Find(string set, string? id) => id == null ? null : Set(set).FirstOrDefault(e => Is(e, KeyOf[set], id));
    static string NewId() => Guid.NewGuid().ToString();
    static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
    static string? S(JsonObject? e, string k) => e?[k] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString().Trim('"')) : null;
    static decimal N(JsonObject? e, string k) => decimal.TryParse(S(e, k), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;
    static int I(JsonObject? e, string k) => (int)N(e, k);
    static bool B(JsonObject? e, string k) => S(e, k) == "true";
    static Guid G(JsonObject? e, string k) => Guid.TryParse(S(e, k), out var g) ? g : Guid.Empty;
    static DateTimeOffset D(JsonObject? e, string k) =>
        DateTimeOffset.TryParse(S(e, k), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d : DateTimeOffset.MinValue;
    static bool Is(JsonObject? e, string k, object? id) => string.Equals(S(e, k), id?.ToString(), StringComparison.OrdinalIgnoreCase);
    static IEnumerable<JsonObject> Newest(IEnumerable<JsonObject> items, string field) =>
        Enumerable.Reverse(items.ToList()).OrderByDescending(e => D(e, field));
    static void Merge(JsonObject to, JsonObject from, params string[] keys)
    {
        foreach (var k in keys)
        {
            if (from.ContainsKey(k)) to[k] = from[k]?.DeepClone();
        }
    }
    static string? MaskMobile(string? m) => string.IsNullOrEmpty(m) || m.Length < 7 ? m : m[..3] + "****" + m[^4..];
    static string? MaskName(string? n) => string.IsNullOrEmpty(n) ? n : n[0] + "**";
    static bool IsMobile(string? m) => Regex.IsMatch(m ?? "", @"^1\d{10}$");
    static bool IsStaff(JsonObject? u) => (u?["roles"] as JsonArray)?.Any(x => x?.GetValue<string>() == "staff") == true;

    // ---- Users, sessions, credits ----

    JsonObject? UserByMobile(string? m) => Set("User").FirstOrDefault(u => S(u, "mobile") == m);
    bool Verified(string? mobile) => mobile != null && verified.TryGetValue(mobile, out var t) && t > DateTime.Now;

    void SendSms(string mobile, string text, string kind)
    {
        outbox.Add(new Sms(DateTime.Now, mobile, text, kind));
        Console.WriteLine($"[SMS {kind}] {mobile}: {text}");
    }

    JsonObject AccountOf(Guid uid)
    {
        var a = Set("Account").FirstOrDefault(x => Is(x, "userId", uid));
        if (a == null)
            Set("Account").Add(a = new JsonObject { ["accountId"] = NewId(), ["userId"] = uid.ToString(), ["masterAccount"] = 0, ["subAccount"] = 0, ["totalAccount"] = 0 });
        return a;
    }

    /// <summary>Changes a balance and writes the bill line.</summary>
    void AddCredits(Guid uid, decimal amount, string label, string desc, string? orderId = null, int? smsCount = null)
    {
        var a = AccountOf(uid);
        a["masterAccount"] = N(a, "masterAccount") + amount;
        a["totalAccount"] = N(a, "masterAccount") + N(a, "subAccount");
        Set("Bill").Add(new JsonObject
        {
            ["billId"] = NewId(), ["accountId"] = S(a, "accountId"), ["billDate"] = Now(), ["billType"] = amount >= 0 ? 1 : 2,
            ["billTypeIcon"] = amount >= 0 ? "complete.png" : "sendrecord.png", ["billTypeTextColor"] = label, ["payDesc"] = desc,
            ["serviceOrderId"] = orderId, ["amount"] = amount, ["smsCount"] = smsCount, ["userId"] = uid.ToString(),
        });
    }

    JsonObject UserView(JsonObject u, Guid me)
    {
        var v = (JsonObject)u.DeepClone();
        v.Remove("password");
        v.Remove("roles");
        v["freeSmsCount"] = (int)N(AccountOf(G(u, "userId")), "totalAccount");
        v["canDelete"] = !IsStaff(u) && G(u, "userId") != me;
        return v;
    }

    IEnumerable<JsonObject> Funcs(JsonObject me)
    {
        // A role grants every function whose id starts with one of its entries.
        var roles = (me["roles"] as JsonArray ?? new JsonArray()).Select(x => x!.GetValue<string>()).ToHashSet();
        var grants = Set("Role").Where(r => roles.Contains(S(r, "roleId")!)).SelectMany(r => r["funcs"]!.AsArray().Select(x => x!.GetValue<string>())).ToList();
        return Set("Func").Where(f => grants.Any(g => S(f, "funcId")!.StartsWith(g)));
    }

    void DeleteUser(JsonObject u)
    {
        var id = G(u, "userId");
        foreach (var c in Set("Customer").Where(c => Is(c, "userId", id)).ToList()) DeleteCustomer(c);
        foreach (var p in Set("SendPlan").Where(p => Is(p, "userId", id)).ToList()) DeletePlan(p);
        foreach (var set in new[] { "Account", "Bill", "ServiceOrder", "Feedback", "UserCity", "UserTag", "UserQueryKey", "ResComplaint" })
            Set(set).RemoveAll(x => Is(x, "userId", id));
        var comp = Find("Company", S(u, "companyId"));
        if (comp != null && Is(comp, "userId", id))
        {
            Set("Company").Remove(comp);
            Set("Product").RemoveAll(p => Is(p, "companyId", S(comp, "companyId")));
        }
        Set("User").Remove(u);
        foreach (var t in sessions.Where(kv => kv.Value == id).Select(kv => kv.Key).ToList()) sessions.Remove(t);
    }

    // ---- Companies (resources), customers, persons ----

    static void Counts(JsonObject v, List<JsonObject> persons)
    {
        static string Kind(string? rank) => rank == null ? "Other" : rank.Contains("采购") ? "Buyer" : rank.Contains("销售") ? "Sales"
            : rank.Contains('总') || rank.Contains("董事") || rank.Contains("老板") || rank.Contains("负责人") ? "Boss" : "Other";
        foreach (var k in new[] { "Boss", "Buyer", "Sales", "Other" })
        {
            int n = persons.Count(p => Kind(S(p, "rank")) == k);
            v[char.ToLowerInvariant(k[0]) + k[1..] + "Count"] = n;
            v["isHas" + k] = n > 0;
        }
        v["personCount"] = persons.Count;
    }

    static void Tags(JsonObject v, IEnumerable<string?> names)
    {
        var l = names.OfType<string>().Take(6).ToList();
        for (int i = 1; i <= 6; i++)
        {
            v["tag" + i] = i <= l.Count ? l[i - 1] : null;
            v["isHasTag" + i] = i <= l.Count;
        }
    }

    IEnumerable<string?> TagNames(string? resId) => Set("ResourceTag").Where(t => Is(t, "resId", resId))
        .OrderByDescending(t => I(t, "signCount")).Select(t => S(Find("Tag", S(t, "tagId")), "tagName"));

    List<JsonObject> Persons(JsonObject? c) =>
        Set("CustomerPerson").Where(p => c != null && Is(p, "cusId", S(c, "cusId")) && !B(p, "isComplaint")).ToList();

    List<JsonObject> Recipients(JsonObject child) =>
        Persons(Find("Customer", S(child, "cusId"))).Where(p => !string.IsNullOrEmpty(S(p, "mobile"))).ToList();

    bool HasNumber(JsonObject c) => I(c, "cusSource") == 1 || Persons(c).Any(p => B(p, "isAuthorize"));

    void SetCusState(JsonObject c, int state)
    {
        c["cusState"] = state;
        c["sendState"] = CusText[state];
        if (state == 5) c["contactState"] = "已联系";
        c["updateDate"] = Now();
    }

    /// <summary>Moves a customer on to a later state (a failed send may always move on).</summary>
    void Raise(JsonObject c, int state)
    {
        int cur = I(c, "cusState");
        if (cur < state || cur == 7) SetCusState(c, state);
    }

    JsonObject ResView(JsonObject r, Guid uid)
    {
        var v = (JsonObject)r.DeepClone();
        var rid = S(r, "resId");
        var ps = Set("ResourcePerson").Where(p => Is(p, "resId", rid)).ToList();
        var cus = Set("Customer").FirstOrDefault(c => Is(c, "userId", uid) && Is(c, "resId", rid));
        var shown = Persons(cus).Where(p => B(p, "isAuthorize")).Select(p => S(p, "resPersonId") ?? "").ToHashSet(StringComparer.OrdinalIgnoreCase);
        var complaint = Set("ResComplaint").LastOrDefault(c => Is(c, "userId", uid) && Is(c, "resId", rid));
        Counts(v, ps);
        Tags(v, TagNames(rid));
        var main = ps.FirstOrDefault();
        bool open = main != null && shown.Contains(S(main, "resPersonId")!);
        string? name = S(main, "personName"), mobile = S(main, "mobile");
        v["contacts"] = open ? name : MaskName(name);
        v["contactsDisplay"] = open ? name : MaskName(name);
        v["mobile"] = open ? mobile : MaskMobile(mobile);
        v["mobileDisplay"] = open ? mobile : MaskMobile(mobile);
        v["isCollect"] = cus != null;
        v["isAuthorize"] = shown.Count > 0;
        v["isComplaint"] = complaint != null;
        v["complaintReason"] = S(complaint, "complaintReason");
        return v;
    }

    JsonObject ResPersonView(JsonObject p, Guid uid)
    {
        var v = (JsonObject)p.DeepClone();
        bool open = Set("CustomerPerson").Any(cp => Is(cp, "resPersonId", S(p, "resPersonId")) && B(cp, "isAuthorize")
            && Is(Find("Customer", S(cp, "cusId")), "userId", uid));
        v["isAuthorize"] = open;
        v["personDisplay"] = open ? S(p, "personName") : MaskName(S(p, "personName"));
        v["mobile"] = open ? S(p, "mobile") : MaskMobile(S(p, "mobile"));
        v["mobileDisplay"] = v["mobile"]?.DeepClone();
        return v;
    }

    JsonObject CusView(JsonObject c)
    {
        var v = (JsonObject)c.DeepClone();
        var ps = Persons(c);
        Counts(v, ps);
        var main = ps.FirstOrDefault(p => B(p, "isAuthorize")) ?? ps.FirstOrDefault();
        bool open = main == null ? I(c, "cusSource") == 1 : B(main, "isAuthorize");
        string? name = main == null ? S(c, "contacts") : S(main, "personName"), mobile = main == null ? S(c, "mobile") : S(main, "mobile");
        v["contacts"] = open ? name : MaskName(name);
        v["contactsDisplay"] = open ? name : MaskName(name);
        v["mobile"] = open ? mobile : MaskMobile(mobile);
        v["mobileDisplay"] = open ? mobile : MaskMobile(mobile);
        v["rank"] = S(main, "rank") ?? S(c, "rank");
        Tags(v, S(c, "resId") != null ? TagNames(S(c, "resId")) : new[] { S(Find("Tag", S(c, "cusType")), "tagName") });
        return v;
    }

    static JsonObject PersonView(JsonObject p)
    {
        var v = (JsonObject)p.DeepClone();
        bool open = B(p, "isAuthorize");
        v["personDisplay"] = open ? S(p, "personName") : MaskName(S(p, "personName"));
        v["mobile"] = open ? S(p, "mobile") : MaskMobile(S(p, "mobile"));
        v["mobileDisplay"] = MaskMobile(S(p, "mobile"));
        return v;
    }

    static JsonObject NewPerson(JsonObject c, string? name, string? rank, string? mobile, string? mail, bool open, string? resPersonId) => new()
    {
        ["cusPersonId"] = NewId(), ["cusId"] = S(c, "cusId"), ["personName"] = name, ["rank"] = rank, ["mobile"] = mobile,
        ["mailBox"] = mail, ["createDate"] = Now(), ["cusName"] = S(c, "cusName"), ["isAuthorize"] = open,
        ["isManualEntry"] = resPersonId == null, ["resPersonId"] = resPersonId, ["isComplaint"] = false,
    };

    /// <summary>Follows a company: the caller's customer for it, with its contacts (numbers hidden).</summary>
    JsonObject? Collect(Guid resId, JsonObject me)
    {
        var uid = S(me, "userId");
        var c = Set("Customer").FirstOrDefault(x => Is(x, "userId", uid) && Is(x, "resId", resId));
        var r = Find("Resource", resId.ToString());
        if (c != null || r == null) return c;
        c = new JsonObject
        {
            ["cusId"] = NewId(), ["cusName"] = S(r, "companyName"), ["cusAlias"] = S(r, "companyAlias"), ["cusType"] = r["tagId"]?.DeepClone(),
            ["cusAddress"] = S(r, "comAddress"), ["mailBox"] = S(r, "mailBox"), ["createDate"] = Now(), ["userId"] = uid,
            ["sales"] = S(me, "userName"), ["resId"] = S(r, "resId"), ["country"] = S(r, "country"), ["province"] = S(r, "province"),
            ["city"] = S(r, "city"), ["district"] = S(r, "district"), ["cusSource"] = 0, ["contactState"] = "未联系",
        };
        SetCusState(c, 0);
        Set("Customer").Add(c);
        foreach (var p in Set("ResourcePerson").Where(p => Is(p, "resId", resId)))
            Set("CustomerPerson").Add(NewPerson(c, S(p, "personName"), S(p, "rank"), S(p, "mobile"), S(p, "mailBox"), false, S(p, "resPersonId")));
        r["collectCount"] = I(r, "collectCount") + 1;
        return c;
    }

    /// <summary>Reveals one number of a customer for 5 credits; "" when nothing was obtained.</summary>
    string Reveal(JsonObject c, string? psnid, Guid uid)
    {
        var ps = Persons(c);
        var p = psnid is null or "" or "null"
            ? ps.FirstOrDefault(x => !B(x, "isAuthorize")) ?? ps.FirstOrDefault()
            : ps.FirstOrDefault(x => Is(x, "cusPersonId", psnid));
        if (p == null) return "";
        if (!B(p, "isAuthorize"))
        {
            if (N(AccountOf(uid), "totalAccount") < 5) return "";
            p["isAuthorize"] = true;
            AddCredits(uid, -5, "获取电话", $"获取{S(c, "cusName")} {S(p, "personName")}的电话");
        }
        Raise(c, 4);
        return S(c, "cusId")!;
    }

    void DeleteCustomer(JsonObject c)
    {
        var id = S(c, "cusId");
        Set("Customer").Remove(c);
        Set("CustomerPerson").RemoveAll(p => Is(p, "cusId", id));
        Set("ContactRecord").RemoveAll(r => Is(r, "cusId", id));
        var r = Find("Resource", S(c, "resId"));
        if (r != null) r["collectCount"] = Math.Max(0, I(r, "collectCount") - 1);
    }

    // ---- Send plans and the SMS stand-in ----

    List<JsonObject> Children(JsonObject plan) => Set("SendPlanChild").Where(ch => Is(ch, "planId", S(plan, "planId"))).ToList();
    List<JsonObject> Logs(JsonObject child) => Set("SendLog").Where(l => Is(l, "planChildId", S(child, "planChildId"))).ToList();

    static void SetLog(JsonObject log, int state, string text)
    {
        log["sendState"] = state;
        log["cusStateText"] = text;
    }

    static void SetCounts(JsonObject x, int wait, int done, int fail)
    {
        x["waitCount"] = wait;
        x["sendCount"] = done;
        x["arriveCount"] = done;
        x["failCount"] = fail;
        x["completeCount"] = done;
        x["clickedCount"] ??= 0;
        x["agreeCount"] ??= 0;
    }

    /// <summary>Sets a plan's state and brings its children and counts in step with its send logs.</summary>
    void SetPlan(JsonObject p, int state, string? text = null)
    {
        p["sendState"] = state;
        p["sendStateText"] = text ?? PlanText[state];
        int wait = 0, done = 0, fail = 0;
        foreach (var ch in Children(p))
        {
            var logs = Logs(ch);
            int w = logs.Count == 0 ? I(ch, "personCount") : logs.Count(l => I(l, "sendState") < 3);
            int d = logs.Count(l => I(l, "sendState") == 3), f = logs.Count(l => I(l, "sendState") > 3);
            SetCounts(ch, w, d, f);
            bool complete = logs.Count > 0 && d == logs.Count;
            ch["sendState"] = complete ? 3 : state;
            ch["sendStateText"] = complete ? PlanText[3] : S(p, "sendStateText");
            wait += w;
            done += d;
            fail += f;
        }
        SetCounts(p, wait, done, fail);
    }

    /// <summary>The SMS stand-in sends each waiting message of a plan; one credit each, one bill line.</summary>
    void Send(JsonObject p)
    {
        var owner = G(p, "userId");
        var sign = S(Find("Company", S(p, "companyId")), "companyName");
        int sent = 0;
        bool low = false;
        foreach (var log in Children(p).SelectMany(Logs).Where(l => I(l, "sendState") == 1).ToList())
        {
            var person = Find("CustomerPerson", S(log, "cusPersonId"));
            if (person == null || B(person, "isComplaint") || string.IsNullOrEmpty(S(person, "mobile")))
            {
                SetLog(log, 5, "号码无效");
            }
            else if (N(AccountOf(owner), "totalAccount") - sent < 1)
            {
                SetLog(log, 7, "余额不足");
                low = true;
            }
            else
            {
                SendSms(S(person, "mobile")!, (sign == null ? "" : $"【{sign}】") + S(p, "messageText"), "广告");
                SetLog(log, 3, "已送达");
                log["sendTime"] = Now();
                log["arriveTime"] = Now();
                sent++;
            }
        }
        if (sent > 0) AddCredits(owner, -sent, "短信发送", $"发送广告短信{sent}条", smsCount: sent);
        SetPlan(p, low ? 4 : 3, low ? "余额不足，已暂停" : null);
    }

    void DeletePlan(JsonObject p)
    {
        foreach (var ch in Children(p))
        {
            Set("SendLog").RemoveAll(l => Is(l, "planChildId", S(ch, "planChildId")));
            Set("SendPlanChild").Remove(ch);
        }
        Set("SendPlan").Remove(p);
    }

    bool AddPlan(JsonObject me, JsonObject? raw)
    {
        if (raw == null) return false;
        var kids = (raw["sendPlanChildren"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
            .Select(k => (k, c: Set("Customer").FirstOrDefault(c => Is(c, "cusId", S(k, "cusId")) && Is(c, "userId", S(me, "userId")))))
            .Where(t => t.c != null).ToList();
        var p = Strip(raw);
        var text = S(p, "messageText") ?? "";
        if (kids.Count == 0 || text.Trim() == "" || text.Length > 104) return false;
        p["planId"] ??= NewId();
        p["userId"] = S(me, "userId");
        p["companyId"] = S(me, "companyId");
        p["createDate"] = Now();
        p["define1"] = S(me, "userName");
        p["define4"] = S(me, "companyName");
        p["auditOpinion"] = null;
        p["planCount"] = kids.Count;
        Set("SendPlan").Add(p);
        foreach (var (k, c) in kids)
        {
            Set("SendPlanChild").Add(new JsonObject
            {
                ["planChildId"] = S(k, "planChildId") ?? NewId(), ["planId"] = S(p, "planId"), ["cusId"] = S(c, "cusId"),
                ["cusName"] = S(c, "cusName"), ["createDate"] = Now(), ["messageText"] = text,
                ["personCount"] = Persons(c).Count(x => !string.IsNullOrEmpty(S(x, "mobile"))),
            });
            Raise(c!, 1);
        }
        SetPlan(p, 0);
        return true;
    }

    /// <summary>The plan buttons and the audit; "" when done, otherwise the reason.</summary>
    string PlanAction(JsonObject p, string action, string opinion)
    {
        int st = I(p, "sendState");
        switch (action)
        {
            case "doagree" when st == 0:
                p["auditOpinion"] = opinion;
                p["messageText"] = opinion;
                foreach (var ch in Children(p))
                {
                    var c = Find("Customer", S(ch, "cusId"));
                    if (c != null) Raise(c, 2);
                    foreach (var ps in Recipients(ch))
                    {
                        Set("SendLog").Add(new JsonObject
                        {
                            ["sendLogId"] = NewId(), ["planChildId"] = S(ch, "planChildId"), ["cusPersonId"] = S(ps, "cusPersonId"),
                            ["personDisplay"] = PersonView(ps)["personDisplay"]?.DeepClone(), ["mobile"] = MaskMobile(S(ps, "mobile")),
                            ["rank"] = S(ps, "rank"), ["createTime"] = Now(), ["sendState"] = 1, ["cusStateText"] = "待发送",
                        });
                    }
                }
                SetPlan(p, 1);
                SendDuePlans();
                return "";
            case "dodisagree" when st == 0:
                p["auditOpinion"] = opinion;
                foreach (var c in Children(p).Select(ch => Find("Customer", S(ch, "cusId"))).OfType<JsonObject>().Where(c => I(c, "cusState") == 1))
                    SetCusState(c, 7);
                SetPlan(p, 5);
                return "";
            case "dostop" when st is 1 or 2:
                SetPlan(p, 4);
                return "";
            case "docontinue" when st == 4:
                foreach (var l in Children(p).SelectMany(Logs).Where(l => I(l, "sendState") == 7)) SetLog(l, 1, "待发送");
                SetPlan(p, 1);
                SendDuePlans();
                return "";
            case "donullify" when st is 0 or 1 or 2:
                foreach (var l in Children(p).SelectMany(Logs).Where(l => I(l, "sendState") == 1)) SetLog(l, 6, "已作废");
                SetPlan(p, 6);
                return "";
            case "dodelete" when st is 0 or 6 || st == 5 && I(p, "completeCount") == 0:
                DeletePlan(p);
                return "";
        }
        return $"计划当前状态为“{S(p, "sendStateText")}”，不能执行此操作";
    }
}
