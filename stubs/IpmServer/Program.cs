// IpmServer: a stand-in for the IPM property-management web API and its OAuth identity service,
// for runs and tests of the QuickTask app here (it is not the real service). It answers every
// endpoint the app calls (../shared/api.md) in both forms:
//   direct  {AMSIURL}/{Controller}/?query            cookie session from POST /session/
//   ION     {iu}/{tenantId}/IPM/api/{Controller}?query  bearer token (+ X-IPM-SessionId from GET /session,
//           kept in IonSession; it ends after the tenant's sessionIdleSeconds idle, if the data file gives them)
//   OAuth   GET .../authorize -> 302 redirect_uri?code=&state=, POST .../token (form)
// Records come from the JSON file named by --data; reads filter them by the query, writes change
// them in memory only. GET /_data/{collection} returns what the server holds now (for tests); the
// data file's "Fail" rows make chosen calls fail (see Dispatch).
// Run: dotnet run --project stubs/IpmServer -- --urls http://127.0.0.1:PORT --data FILE
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Q = System.Collections.Generic.Dictionary<string, string>;

// Loads the --data JSON into the shared Api.Db object and answers every request through
// Api.Handle. Handle reads the body, then routes and runs the call under one lock, so Db and the
// token, cookie and session tables are only touched by one request at a time. Route sends each
// call to one of four places: the ION token check, the OAuth endpoints, the cookie login, or the
// controllers in Dispatch. In Dispatch, a matching Fail row is answered before any controller
// runs. Controllers read and change Db's collections in place and fill missing reply keys from the
// Defaults templates.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var dataFile = builder.Configuration["data"] ?? throw new ArgumentException("usage: IpmServer --urls URL --data FILE");
Api.Db = Api.Parse(File.ReadAllText(dataFile)).AsObject();
var app = builder.Build();
app.Run(Api.Handle);
app.Run();

record Res(int Status, string Body, string Type = "application/json; charset=utf-8");

static class Api
{
    public static JsonObject Db;
    static readonly object Gate = new();
    static readonly Dictionary<string, string> Cookies = new(), Codes = new(), Refresh = new();   // token -> user / tenant
    static readonly Dictionary<string, (string Tenant, DateTime Expires)> Access = new();
    static readonly Dictionary<string, DateTime> IonSessions = new();   // X-IPM-SessionId -> last use (its row is in Db["IonSession"])
    static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly StringComparison IC = StringComparison.OrdinalIgnoreCase;
    const string NoGuid = "00000000-0000-0000-0000-000000000000";
    const string ObjectMoved = "<html><head><title>Object moved</title></head><body><h2>Object moved to <a href=\"/Account/Login\">here</a>.</h2></body></html>";

    // Plain lookup lists: controller -> filters "queryKey[:RecordField]" (records are in Db[controller]).
    static readonly Dictionary<string, string[]> Lists = new(StringComparer.OrdinalIgnoreCase)
    {
        ["WOProperty"] = [], ["Building"] = ["PropertyId"], ["Location"] = ["PropertyId"],
        ["Lease"] = ["PropertyId", "BldgId", "UnitId"], ["EmployeeVendor"] = ["PropertyId"],
        ["GuestContactAction"] = ["contacttype:ContactType"], ["LeasingAgents"] = ["PropertyId"],
        ["GuestAction"] = ["PropertyId"], ["MovingReason"] = [], ["Community"] = [], ["PriceRange"] = [],
        ["MarketingSource"] = ["PropertyId"], ["UserTable"] = ["PropertyId", "UserCode"], ["UnitType"] = ["PropertyId"],
        ["Vendor"] = [], ["BatchApi"] = ["AppFeature"], ["JobApi"] = ["PropertyID"], ["JEApi"] = ["PropertyID", "jobid:JobKey"],
        ["ExpenseCodeApi"] = ["PropertyID", "Job", "CostType"], ["TaxCodeApi"] = ["PropertyID"],
    };

    // Keys the app requires in replies; missing keys (and nulls where the default is not null) are filled in.
    static readonly Dictionary<string, JsonObject> Defaults = new()
    {
        ["WO"] = Obj("""{"Status":"O","CreateType":"M","WOComment":"","Pets":"N","Permission":"N","BldgId":"","UnitId":"","ResiId":"0"}"""),
        ["WOProperty"] = Obj("""{"UnitLongName":"Unit","UseBldgNumber":"Y","_permitGCAdd":"Y","TrackAmenities":null}"""),
        ["Unit"] = Obj("""
            {"UnitType":"","UnitSubType":"","UnitAddress":"","City":"","State":"","Zip":"","MarketRent":0,"UnitOccuStatus":"","UnitStatus":"",
            "ExpectedMoveOutDate":null,"ExpectedTransferDate":null,"VacateDate":null,"ExpectedMakeReadyDate":null,"Bedrooms":null,"Bathrooms":null,
            "AmenityList":[{"AmenityCode":"","AmenityDesc":""}]}
            """),
        ["Guest"] = Obj("""
            {"AptShown":null,"MarketingSourceCode":null,"MarketingSource":null,"Requirements":null,"Qualified":"N","DateNeeded":null,
            "FollowupDate":null,"AppointmentDate":null,"GuestActionCode":null,"GuestActionValue":null,"GuestActionDate":null,"UnitType":null,
            "UnitSubType":null,"RangeCode":null,"RangeValue":null,"MovingCode":null,"MovingValue":null,"CommunityCode":null,"CommunityValue":null,
            "ClassStanding":null,"School":null,"HomeZipCode":null,"OrigPropID":null,"OrigGuestCardNo":0,"TermDesired":0,"GuestStatus":"P",
            "_permitAdd":"Y","_permitDelete":"Y","_permitView":"Y","_permitEdit":"Y","_permitMemos":"Y","_permitAddMemo":"Y","_permitAddContact":"Y",
            "_permitEditContact":"Y","_permitEditContactLA":"Y","UnitLongName":"Unit",
            "Address":{"AddrId":0,"AddrLine2":"","AddrLine3":"","AddrLine4":"","ZipCode":"","City":"","State":"","Country":"","Fax":"","Phone1No":"",
            "Phone2No":"","Email":"","PreferredContact":"","Notes":""},
            "Contacts":[{"ContactSeqNo":0,"ContactDate":"","ContactType":"P","LeasingAgentCode":"","ActionCode":"","Editable":"Y","ActionCodeValue":"","LeasingAgentName":""}],
            "Comments":[{"CommentSeqno":0,"CommentDate":"","CommentInitiator":"","CommentDesc":"","Editable":"Y"}],
            "Roommates":[{"GuestOccuSeqNo":0,"OccuFirstName":"","OccuSalutaion":"","OccuMiddleName":"","OccuLastName":""}]}
            """),
        // a memo's unset dates are "": the app's memo check parses every date that is not ""
        ["Memos"] = Obj("""
            {"ActionDate":"","EffectiveDate":"","ExpirationDate":"","NotifyDate":"","FormCode":"","ActualFormCode":"",
            "FormDescription":"","FreeFormTextValue":"","MemoId":0,"_permitEdit":"Y","_permitDelete":"Y",
            "GCMemoDetails":[{"DisplayMessage":"","IsRequired":"N","MaxValue":"","MinValue":"","PromptLabel":"","PromptValue":null,"TopicKey":"",
            "PromptDataType":"C","TableCode":"","PromptSeqNo":0,"ValueLength":50,"SearchItemSeqNo":0,"FormCopy":0}]}
            """),
        ["WarehousePC"] = Obj("""
            {"KeyGUID":"","InventoryID":0,"DocumentID":"","AccountingDate":null,"PostToGL":false,"ValueInventory":false,
            "WarehouseKeyGUID":"","WarehouseID":"","WarehouseDescription":"",
            "Items":[{"DetailKeyGUID":"","HeaderKeyGUID":"","SeqNo":0,"ItemKeyGUID":"","ItemID":"","ItemDescription":"","OldQuantity":0,"NewQuantity":null,
            "NewQuantitySet":false,"PhysicalCountUnitCost":0,"AdjustmentQuantity":0,"UOM":"EA","OrderUOM":"EA","StoreUOM":"EA","IssueUOM":"EA",
            "IssuePerStore":1,"IssuePerOrder":1,"StorePerOrder":1,"Bin":""}]}
            """),
        ["InvReceipt"] = Obj("""
            {"DocumentID":"","AccountingDate":null,"VendorID":"","VendorKey":null,"VendorName":"","TotalAmount":0,"ProrateAmount":0,
            "Key":"","TransType":"RC","AllowQtyReceivedToExceedOrdered":false,"AllowOverrideUnitCostAtReceiving":true,"BatchApproved":false,"BatchKey":null,
            "BatchID":"0","DetailLineItems1For1":false,"mode":"edit","PhysicalCount":"N","POComment":"","POID":"","TrackJobs":false,"ValueInventory":true,
            "EntityCompanyLabel":"Entity","ViewOnly":false,"FormMode":"edit","InventoryID":0,"AllowDelete":"Y",
            "ReceiptDetails":[{"WarehouseID":"","ItemID":"","WarehouseItemKey":"","InventorySeqNoValue":0,"QuantityEntered":0,"QuantityOnHand":0,
            "QuantityOrdered":0,"QuantityRemaining":0,"Deleted":false,"AllJobs":false,"DetailLineItems1For1":false,"DropShip":false,"MissingGLData":false,
            "WarehouseAccrueTax":false,"WarehouseAccrueTaxAsIs":false,"JobRelated":"N","Job":"","JobActivityEstimateKey":null,"JobKey":null,"Cost":"",
            "CostLevel":"","CostTypeCategory":"","Phase":"","Type":"","PoLineKey":null,"PropertyID":"","PropertyKey":null,"ExpenseCode":"",
            "ExpenseCodePO":"","SalesTaxCode":"","SalesTaxCodePO":"","SalesTaxKey":null,"TaxAmtValue":0,"TaxPct":null,"LineTotal":0,"UnitCost":0,
            "UOM":"","ReserveNeededDate":null}]}
            """),
        ["InvSettingsApi"] = Obj("""{"TrackJobs":false,"ValueInventory":true,"IsSimplifiedSetup":false}"""),
        // an invoice's detail (api.md 6.8): a data file may leave out the type, status, vendor address and line fields
        ["InvoiceApi"] = Obj("""
            {"Type":"R","Status":"N","VendorID":"","VendorShortName":"","VendorAddress1":"","VendorAddress2":"","VendorCity":"","VendorState":"","VendorZip":"",
            "DetailData":[{"LineDesc":"","LineItemAmount":0,"LineItemKey":""}]}
            """),
    };

    static readonly string[] PolicyNos = "P3.1 P16.1 P16.2 P16.21 P16.22 P16.23 P16.24 P16.25 P16.251 P16.252 P16.253 P16.254 P16.255 P16.256 P16.257 P16.258 P16.259 P16.26 P16.261 P16.262 P17.1 P17.2".Split(' ');

    // ---------------------------------------------------------------- routing and auth
    public static async Task Handle(HttpContext ctx)
    {
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        Res res;
        lock (Gate)
        {
            try { res = Route(ctx, (ctx.Request.Path.Value ?? "").TrimEnd('/'), ctx.Request.Method.ToUpperInvariant(), ParseQuery(ctx.Request.QueryString.Value, false), body); }
            catch (JsonException e) { res = Err(400, "The request is invalid: " + e.Message); }
            catch (Exception e) { res = Err(500, e.Message); }
        }
        ctx.Response.StatusCode = res.Status;
        if (!string.IsNullOrEmpty(res.Body)) { ctx.Response.ContentType = res.Type; await ctx.Response.WriteAsync(res.Body); }
    }

    static Res Route(HttpContext ctx, string path, string method, Q q, string body)
    {
        if (path.StartsWith("/_data/", IC))
            return Json(Db.FirstOrDefault(kv => kv.Key.Equals(path[7..], IC)).Value ?? new JsonArray());
        int api = path.IndexOf("/IPM/api", IC);   // ION form: any prefix, then /{tenant}/IPM/api/{Controller}, with a token
        if (api >= 0 && (ctx.Request.Headers.Authorization.Count > 0 || q.ContainsKey("access_token"))) return Ion(ctx, path[..api].Split('/')[^1], path[(api + 8)..].Trim('/'), method, q, body);
        if (path.EndsWith("/authorize", IC)) return Authorize(ctx, q);
        // Any method sent to a path ending in /token reaches the token endpoint, and the form is
        // read from the body whatever its content type; an OAuth 2.0 token endpoint accepts only
        // POST.
        if (path.EndsWith("/token", IC)) return Token(ParseQuery(body, true));
        var seg = path.Trim('/').Split('/');
        string ctrl = seg.Length > 1 && (seg[^2] + "/" + seg[^1]).Equals("Guest/GetGuestCards", IC) ? "Guest/GetGuestCards" : seg[^1];
        if (ctrl.Equals("session", IC) && method == "POST") return Login(ctx, Parse(body));
        string cookie = ctx.Request.Cookies[".ASPXAUTH"];
        if (cookie == null || !Cookies.TryGetValue(cookie, out var name) || User(name) == null)
        {   // what the real API does for an expired forms ticket: an empty .ASPXAUTH and an "Object moved" page
            ctx.Response.Headers.SetCookie = ".ASPXAUTH=; path=/";
            return new Res(200, ObjectMoved, "text/html; charset=utf-8");
        }
        if (ctrl.Equals("session", IC) && method == "DELETE") { Cookies.Remove(cookie); return new Res(200, ""); }
        return Dispatch(ctrl, method, q, body, UserName(name));
    }

    static Res Login(HttpContext ctx, JsonNode b)
    {
        string name = S(b["UserName"]), db = S(b["DbSet"]), portal = S(b["Portal"]);
        var user = User(name);
        if (user == null || S(user["password"]) != S(b["Password"])) return new Res(401, "");
        string want = portal == null ? db : db + "|" + portal;
        if (user["portfolios"] is JsonArray pf && pf.Count > 0 && !pf.Any(p => Eq(S(p), want)))
            return Err(401, $"Portfolio '{want}' is not valid for user {name}.");
        string token = NewKey("N").ToUpperInvariant();
        Cookies[token] = UserName(name);
        ctx.Response.Headers.SetCookie = $".ASPXAUTH={token}; path=/";
        return new Res(200, "");
    }

    static Res Ion(HttpContext ctx, string tenant, string ctrl, string method, Q q, string body)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        string token = auth.StartsWith("Bearer ", IC) ? auth[7..].Trim() : q.GetValueOrDefault("access_token");
        q.Remove("access_token");
        if (token == null || !Access.TryGetValue(token, out var t) || t.Expires < DateTime.UtcNow || !Eq(t.Tenant, tenant))
        {
            ctx.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
            return new Res(401, "");
        }
        string name = UserName(S(Tenant(tenant)?["user"]));
        string sid = ctx.Request.Headers["X-IPM-SessionId"];
        if (name == null) return new Res(401, "");
        bool opening = ctrl.Equals("session", IC) && method == "GET" && !q.ContainsKey("role");
        if (!opening && !string.IsNullOrEmpty(sid))
        {   // a session ends when it is left idle longer than the tenant's sessionIdleSeconds (if given)
            var row = Rows("IonSession").OfType<JsonObject>().FirstOrDefault(r => S(r["SessionId"]) == sid && Eq(S(r["Tenant"]), tenant));
            double idle = Num(Tenant(tenant)["sessionIdleSeconds"]);
            if (row == null || !IonSessions.TryGetValue(sid, out var last) || (idle > 0 && last.AddSeconds(idle) < DateTime.UtcNow))
            {
                IonSessions.Remove(sid);
                return new Res(401, "");
            }
            IonSessions[sid] = DateTime.UtcNow;
            row["Requests"] = Num(row["Requests"]) + 1;
        }
        if (opening)
        {
            string id = NewKey();
            IonSessions[id] = DateTime.UtcNow;
            Rows("IonSession").Add(new JsonObject { ["SessionId"] = id, ["Tenant"] = tenant, ["UserName"] = name, ["Requests"] = 0 });
            return Json(new JsonObject { ["sessionId"] = id });
        }
        return Dispatch(ctrl, method, q, body, name);
    }

    static Res Authorize(HttpContext ctx, Q q)
    {
        // This endpoint issues a code at once, with no sign-in of the user and no check of
        // response_type or of redirect_uri against the client; an OAuth 2.0 authorization server
        // authenticates the resource owner before it issues a code.
        string ru = q.GetValueOrDefault("redirect_uri"), state = Uri.EscapeDataString(q.GetValueOrDefault("state") ?? "");
        if (string.IsNullOrEmpty(ru)) return new Res(400, """{"error":"invalid_request"}""");
        string tenant = Tenants().FirstOrDefault(t => S(t.Value?["clientId"]) == q.GetValueOrDefault("client_id")).Key;
        // An unknown client_id is still redirected to redirect_uri with error=unauthorized_client.
        // Under OAuth 2.0, an invalid client identifier must not cause an automatic redirect; the
        // error is shown to the user instead.
        string reply = "error=unauthorized_client";
        if (tenant != null) { string code = NewKey("N"); Codes[code] = tenant; reply = "code=" + code; }
        ctx.Response.Headers.Location = ru + (ru.Contains('?') ? "&" : "?") + reply + "&state=" + state;
        return new Res(302, "");
    }

    static Res Token(Q f)
    {
        string tenant = null;
        // redirect_uri is not compared with the one the code was issued for, though OAuth 2.0
        // requires that match when the authorization request carried a redirect_uri.
        bool ok = f.GetValueOrDefault("grant_type") switch
        {
            "authorization_code" => f.TryGetValue("code", out var c) && Codes.Remove(c, out tenant),
            "refresh_token" => f.TryGetValue("refresh_token", out var r) && Refresh.TryGetValue(r, out tenant),
            _ => false,
        };
        if (!ok) return new Res(400, """{"error":"invalid_grant"}""");
        var t = Tenant(tenant);
        // The client is checked only on what it sends: a request with no client_id passes, and so
        // does one with no client_secret even when the tenant has a secret. OAuth 2.0 requires a
        // client that has a secret to authenticate at this endpoint.
        if ((f.TryGetValue("client_id", out var id) && id != S(t["clientId"])) ||
            (t["clientSecret"] != null && f.TryGetValue("client_secret", out var sec) && sec != S(t["clientSecret"])))
            return new Res(401, """{"error":"invalid_client"}""");
        int life = (int)(Num(t["expiresIn"]) is > 0 and var n ? n : 3600);
        string at = NewKey("N"), rt = NewKey("N");
        Access[at] = (tenant, DateTime.UtcNow.AddSeconds(life));
        Refresh[rt] = tenant;
        return Json(new JsonObject { ["access_token"] = at, ["refresh_token"] = rt, ["token_type"] = "bearer", ["expires_in"] = life });
    }

    static IEnumerable<KeyValuePair<string, JsonNode>> Tenants() => Db["tenants"] as JsonObject ?? new JsonObject();
    static JsonObject Tenant(string id) => Tenants().FirstOrDefault(t => Eq(t.Key, id)).Value as JsonObject;
    static string UserName(string name) => (Db["users"] as JsonObject ?? new JsonObject()).Select(u => u.Key).FirstOrDefault(k => name != null && Eq(k, name));
    static JsonObject User(string name) => UserName(name) is string k ? Db["users"][k] as JsonObject : null;

    // ---------------------------------------------------------------- controllers
    static Res Dispatch(string ctrl, string method, Q q, string body, string userName)
    {
        var user = User(userName);
        // a failing server: the data file's "Fail" rows ({"Call":"METHOD Controller","Times":N,"Status":S,"Body":"..."})
        // answer the next N such calls with that status and body
        var fail = Rows("Fail").OfType<JsonObject>().FirstOrDefault(f => Eq(S(f["Call"]), method + " " + ctrl) && Num(f["Times"]) > 0);
        if (fail != null) { fail["Times"] = Num(fail["Times"]) - 1; return new Res((int)Num(fail["Status"]), S(fail["Body"]) ?? ""); }
        switch (ctrl.ToLowerInvariant())
        {
            case "session":
                return Text(q.TryGetValue("role", out var role) && user["roles"] is JsonArray roles && roles.Any(r => S(r) == "*" || Eq(S(r), role)) ? "true" : "false");
            case "version":
                return Num(Db["version"]) is > 1 and var v ? Text(v.ToString(CultureInfo.InvariantCulture)) : Err(404, "No HTTP resource was found that matches the request URI.");
            case "device":
                var dev = Parse(body).AsObject();
                dev["UserName"] = userName;
                Rows("Device").Add(dev);
                return new Res(200, "");
            case "unit": return Units(q);
            case "wo": return WorkOrders(method, q, body);
            case "tip":
                string code = q.ContainsKey("ItemGUID") ? "P" : q.ContainsKey("TypeGUID") ? "I" : "T";
                return Json(Filter("TIP", q, "TypeGUID", "ItemGUID").Where(r => Eq(S(r["TIPCode"]), code)));
            case "image": return Images(method, q, body);
            case "po": return PurchaseOrders(method, q, userName);
            case "invoiceapi": return Invoices(method, q, body);
            case "invsettingsapi": return Json(Fill(Db["InvSettingsApi"]?.DeepClone() ?? new JsonObject(), "InvSettingsApi"));
            case "property":
                return Json(Rows("WOProperty").OfType<JsonObject>().Select(p => new JsonObject { ["Code"] = S(p["KeyGUID"]), ["Desc"] = S(p["PropertyId"]) + "|" + S(p["PropertyName"]) }));
            case "warehouse":
                return Json(Rows("Warehouse").OfType<JsonObject>().Select(w => new JsonObject { ["Code"] = S(w["WarehouseID"]), ["Desc"] = S(w["WarehouseDesc"]) }));
            case "whitem":
                return Json(Filter("WHItem", q, "WarehouseID").Select(i => new JsonObject
                {
                    ["Code"] = S(i["Code"]),
                    ["Desc"] = string.Join("|", S(i["ItemID"]), S(i["ItemDescription"]), S(i["WarehouseID"]), "", S(i["PropertyID"]), S(i["PropertyKey"]), "",
                        S(i["UOM"]), F(Num(i["UnitCost"])), Bool(i["AccrueTaxAsIs"]) ? "True" : "False", F(Num(i["QtyOnHand"])), F(Num(i["QtyOrdered"]))),
                }));
            case "uomapi":
                return Json(Filter("WHItem", q, "whitemKeyguid:Code").Select(i => new JsonObject { ["Code"] = S(i["UOM"]), ["Desc"] = S(i["UOM"]), ["MoreInfo"] = S(i["UOM"]) + "|" + F(Num(i["UnitCost"])) }));
            case "guest/getguestcards":
                return Json(Filter("Guest", q, "PropertyId").Select(g =>
                {
                    var o = Fill(g.DeepClone(), "Guest");
                    var r = Pick(o, "PropertyId GuestCardNo GuestStatus _permitAdd _permitDelete _permitEdit _permitView _permitMemos _permitAddMemo");
                    // unless the card names it, the status follows its contacts: the first one's type (P/V/I), R once it has visited again
                    var types = (g["Contacts"] as JsonArray)?.OfType<JsonObject>().Select(c => (S(c["ContactType"]) ?? "").ToUpperInvariant()).Where(t => t != "").ToList() ?? [];
                    r["GuestStatus"] = S(g["GuestStatus"]) ?? (types.Count(t => t == "V") > 1 ? "R" : types.FirstOrDefault()) ?? "P";
                    r["GuestFirstName"] = S(o["Roommates"]?[0]?["OccuFirstName"]);
                    r["GuestLastName"] = S(o["Roommates"]?[0]?["OccuLastName"]);
                    return r;
                }));
            case "guest": return Guests(method, q, body);
            case "policies":
                var pol = Filter("Policies", q, "PropertyId", "AreaRelevance").Select(p => (JsonObject)p.DeepClone()).ToList();
                string pid = q.GetValueOrDefault("PropertyId"), ptype = S(One("WOProperty", "PropertyId", pid)?["PropertyType"]) ?? "1";
                foreach (var no in PolicyNos.Where(no => !pol.Any(p => S(p["PolicyNo"]) == no)))   // unlisted policies: not required
                    pol.Add(new JsonObject { ["PropertyId"] = pid, ["PolicyNo"] = no, ["PolicyValue"] = no == "P3.1" ? null : "N" });
                foreach (var p in pol) { p["PolicyCode"] ??= S(p["PolicyNo"]); p["PropertyType"] ??= ptype; }   // keys a data file may leave out
                return Json(pol);
            case "memos": return MemoSvc(method, q, body);
            case "warehousepc": return PhysicalCounts(method, q, body);
            case "invreceipt": return Receipts(method, q, body);
        }
        var list = Lists.Keys.FirstOrDefault(k => Eq(k, ctrl));   // the collection is named like the controller
        if (list != null) return Json(Filter(list, q, Lists[list]).Select(r => Fill(r.DeepClone(), list)));
        return Err(404, "No HTTP resource was found that matches the request URI.");
    }

    static Res Units(Q q)
    {
        var rows = Filter("Unit", q, "PropertyId", "BldgId", "UnitId");
        if (Is(q, "caller", "availability"))
        {
            // The filters select exactly: a unit type is the pair type|subtype (an empty subtype is the plain type).
            string type = q.GetValueOrDefault("unittype"), sub = q.GetValueOrDefault("unitsubtype"), beds = q.GetValueOrDefault("bedrooms");
            rows = rows.Where(u => (Blank(type) || Eq(S(u["UnitType"]), type) && Eq(S(u["UnitSubType"]), sub)) && (Blank(beds) || Eq(S(u["Bedrooms"]), beds)));
            if (q.ContainsKey("VA") || q.ContainsKey("NA"))
                rows = rows.Where(u => S(u["UnitOccuStatus"])?.ToUpperInvariant() is "VA" or "NA" && Is(q, S(u["UnitOccuStatus"]), "Y"));
            var byType = rows.OrderBy(u => S(u["UnitType"]) ?? "", StringComparer.OrdinalIgnoreCase).ThenBy(u => S(u["UnitSubType"]) ?? "", StringComparer.OrdinalIgnoreCase);
            rows = q.GetValueOrDefault("SortOrder") switch
            {
                "1" => ById(byType.ThenBy(u => Date(u["VacateDate"]))),          // most days vacant first; not vacated last
                "2" => ById(byType.ThenBy(u => Date(u["ExpectedMakeReadyDate"]))),
                "3" => ById(byType.ThenBy(u => Num(u["MarketRent"]))),
                "4" => ById(byType),
                "5" => ById(rows.OrderBy(u => 0)),
                _ => rows,
            };
        }
        return Json(rows.Select(u => Fill(u.DeepClone(), "Unit")));
    }
    static IEnumerable<JsonObject> ById(IOrderedEnumerable<JsonObject> rows) =>
        rows.ThenBy(u => S(u["BldgId"]) ?? "", StringComparer.OrdinalIgnoreCase).ThenBy(u => S(u["UnitId"]) ?? "", StringComparer.OrdinalIgnoreCase);
    static DateTime Date(JsonNode n) => DateTime.TryParse(S(n), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MaxValue;

    // ---- work orders: records {KeyGUID, WONumber, header fields, Status, Tasks:[{DetailGUID, ..., AssignedToGUID, Status}]}
    static Res WorkOrders(string method, Q q, string body)
    {
        if (method == "POST")
        {
            var b = Parse(body).AsObject();
            return Is(q, "actionType", "ct") ? CloseTask(b) : SaveWO(b, Is(q, "AddEdit", "add"));
        }
        if (q.TryGetValue("WOKeyGUID", out var key))
        {
            var wo = One("WO", "KeyGUID", key);
            if (wo == null) return Err(404, $"Work order {key} was not found.");
            return Json(q.TryGetValue("WODetailKey", out var dk) ? TaskDetail(wo, dk, q.GetValueOrDefault("empguid")) : WODetail(wo));
        }
        var wos = Rows("WO").OfType<JsonObject>();
        if (q.TryGetValue("EmployeeId", out var emp))
        {
            var mine = Rows("EmployeeVendor").Where(e => emp != "" && Eq(S(e["EmployeeId"]), emp)).Select(e => S(e["AssignedToGUID"])).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Json(from w in wos where Open(w) from t in Tasks(w)
                        where Open(t) && (emp == "" ? Blank(S(t["AssignedToGUID"])) : mine.Contains(S(t["AssignedToGUID"]) ?? ""))
                        select new JsonObject
                        {
                            ["WONumber"] = long.TryParse(S(w["WONumber"]), out var n) ? JsonValue.Create(n) : (JsonNode)S(w["WONumber"]),
                            ["WOTitle"] = S(w["WOTitle"]), ["Priority"] = TaskPriority(S(w["Priority"])), ["SubmittedOn"] = S(w["SubmittedOn"]),
                            ["TaskTitle"] = S(t["TaskTitle"]) ?? "", ["TaskDesc"] = S(t["TaskDesc"]) ?? "", ["PropertyName"] = PropertyName(w),
                            ["BldgId"] = Blank(S(w["BldgId"])) ? null : S(w["BldgId"]),   // a location's work order has no building
                            ["Location"] = LocationDesc(w), ["UnitId"] = S(w["UnitId"]), ["TaskCreated"] = S(t["TaskCreated"]) ?? S(w["SubmittedOn"]),
                            ["DetailGUID"] = S(t["DetailGUID"]), ["HeaderGUID"] = S(w["KeyGUID"]),
                            ["EmployeeGUID"] = Blank(S(t["AssignedToGUID"])) ? NoGuid : S(t["AssignedToGUID"]),
                        });
        }
        string bldg = q.GetValueOrDefault("BldgId") ?? "";   // a location's GUID comes as BldgId
        return Json(wos.Where(w => Match(w, q, "PropertyId", "UnitId") && (bldg == "" || Eq(S(w["BldgId"]), bldg) || Eq(S(w["LocationGUID"]), bldg)))
            .Select(w =>
            {
                var r = Pick(Fill(w.DeepClone(), "WO"), "WOTitle Priority Status SubmittedOn KeyGUID CreateType");
                r["WONumber"] = S(w["WONumber"]);
                return r;
            }));
    }

    static JsonObject WODetail(JsonObject w)
    {
        var tasks = Tasks(w).ToList();
        var f = Fill(w.DeepClone(), "WO");
        var d = Pick(f, "WOTitle WOComment Pets Permission Priority Status BldgId UnitId");
        d["WONumber"] = S(w["WONumber"]);
        d["ResiId"] = S(f["ResiId"]);   // a string here, though Lease sends it as a number
        d["ResidentName"] = Filter("Lease", Keys(f, "PropertyId", "BldgId", "UnitId", "ResiId"), "PropertyId", "BldgId", "UnitId", "ResiId")
            .Select(l => S(l["First"]) + " " + S(l["Last"])).FirstOrDefault() ?? "";
        d["PropertyName"] = PropertyName(w);
        d["Location"] = LocationDesc(w);
        if (!Blank(S(w["LocationGUID"]))) d["LocationGUID"] = S(w["LocationGUID"]);
        TaskFields(d, tasks.FirstOrDefault() ?? new JsonObject());
        d["AdditionalTasks"] = new JsonArray(tasks.Skip(1).Select(t => (JsonNode)TaskFields(new JsonObject(), t)).ToArray());
        return d;
    }

    static JsonObject TaskFields(JsonObject o, JsonObject t)
    {
        foreach (var k in new[] { "DetailGUID", "TaskTitle", "TaskDesc", "TaskComment" }) o[k] = S(t[k]) ?? "";
        foreach (var k in new[] { "Type", "Item", "Problem" })
        {
            string g = S(t[k + "GUID"]) ?? "";
            o[k + "GUID"] = g;
            o[k + "Value"] = S(One("TIP", "KeyGUID", g)?["Desc"]) ?? "";
        }
        var ev = One("EmployeeVendor", "AssignedToGUID", S(t["AssignedToGUID"]));
        o["AssignedToType"] = S(ev?["AssignedToType"]);
        o["AssignedToValue"] = S(ev?["AssignedToValue"]) ?? "";
        o["AssignedToGUID"] = S(ev?["AssignedToGUID"]) ?? "";
        return o;
    }

    static JsonObject TaskDetail(JsonObject w, string detailKey, string emp)
    {
        var t = Tasks(w).FirstOrDefault(x => Eq(S(x["DetailGUID"]), detailKey)) ?? throw new InvalidOperationException($"Task {detailKey} was not found.");
        var ev = One("EmployeeVendor", "AssignedToGUID", emp);
        var name = (S(ev?["AssignedToValue"]) ?? "").Split(' ', 2);
        var d = new JsonObject
        {
            ["BillableYN"] = S(t["BillableYN"]) ?? "N", ["EmployeeId"] = S(ev?["EmployeeId"]) ?? "",
            ["EmployeeFirst"] = S(ev?["EmployeeFirst"]) ?? name[0], ["EmployeeLast"] = S(ev?["EmployeeLast"]) ?? name.ElementAtOrDefault(1) ?? "",
            ["TimeEntryComment"] = S(t["TimeEntryComment"]) ?? "", ["TaskTitle"] = S(t["TaskTitle"]), ["TaskDesc"] = S(t["TaskDesc"]),
            ["WOTitle"] = S(w["WOTitle"]), ["ClosingComment"] = S(t["ClosingComment"]) ?? "",
            ["CurrentLastOpenTask"] = !Tasks(w).Any(x => x != t && Open(x)),
        };
        foreach (var k in new[] { "RegularHours", "RegularRate", "OvertimeHours", "OvertimeRate", "MaterialCost", "LaborCost" }) d[k] = Num(t[k]);
        return d;
    }

    static Res SaveWO(JsonObject b, bool add)
    {
        JsonObject w;
        if (add)
        {
            w = new JsonObject { ["KeyGUID"] = NewKey(), ["WONumber"] = NextNum("WO", "WONumber", 1001), ["Status"] = "O", ["CreateType"] = "M",
                ["SubmittedOn"] = IsoDate(S(b["SubmittedOn"])) ?? Now() };
            Rows("WO").Add(w);
        }
        else if ((w = One("WO", "KeyGUID", S(b["KeyGUID"]))) == null) return Err(400, "The work order was not found.");
        if (!Blank(S(b["PropertyId"]))) w["PropertyId"] = S(b["PropertyId"]);
        foreach (var k in new[] { "WOTitle", "BldgId", "UnitId", "ResiId", "LocationGUID", "WOComment", "Pets", "Permission", "Priority" }) w[k] = S(b[k]) ?? "";
        var old = Tasks(w).ToList();
        var given = new[] { b }.Concat((b["AdditionalTasks"] as JsonArray)?.OfType<JsonObject>() ?? []);   // every repeated AdditionalTasks key counts
        var tasks = new JsonArray();
        foreach (var g in given)
        {
            var t = old.FirstOrDefault(x => !Blank(S(g["DetailGUID"])) && Eq(S(x["DetailGUID"]), S(g["DetailGUID"])))?.DeepClone().AsObject()
                    ?? new JsonObject { ["DetailGUID"] = NewKey(), ["TaskCreated"] = Now(), ["Status"] = "O" };
            foreach (var k in new[] { "TaskTitle", "TaskDesc", "TaskComment", "TypeGUID", "ItemGUID", "ProblemGUID", "AssignedToGUID" }) t[k] = S(g[k]) ?? "";
            tasks.Add(t);
        }
        w["Tasks"] = tasks;   // tasks left out of the save are removed
        return Json(new JsonObject { ["KeyGUID"] = S(w["KeyGUID"]), ["WONumber"] = C(w["WONumber"]) });
    }

    static Res CloseTask(JsonObject b)
    {
        var w = One("WO", "KeyGUID", S(b["HeaderGUID"]));
        var t = w == null ? null : Tasks(w).FirstOrDefault(x => Eq(S(x["DetailGUID"]), S(b["DetailGUID"])));
        if (t == null) return Err(400, "The task was not found.");
        t["Status"] = "C";
        t["ClosedOn"] = IsoDate(S(b["ClosedOnDateTime"])) ?? Now();
        t["ClosingComment"] = S(b["ClosingComment"]) ?? "";
        if (!Tasks(w).Any(Open)) { w["Status"] = "C"; w["ClosingComment"] = S(b["HeaderClosingComments"]) ?? ""; }
        return Json(new JsonObject { ["DetailGUID"] = S(t["DetailGUID"]), ["Status"] = "C", ["WOStatus"] = S(w["Status"]) });
    }

    // task rows carry the priority as a rank, 0 (emergency) to 3 (low); work order rows carry the letter
    static string TaskPriority(string p) => p switch { "E" => "0", "H" => "1", "M" => "2", "L" => "3", _ => p };
    static IEnumerable<JsonObject> Tasks(JsonObject w) => (w["Tasks"] as JsonArray)?.OfType<JsonObject>() ?? [];
    static bool Open(JsonObject r) => Eq(S(r["Status"]) ?? "O", "O");
    static string PropertyName(JsonObject w) => S(One("WOProperty", "PropertyId", S(w["PropertyId"]))?["PropertyName"]) ?? "";
    static string LocationDesc(JsonObject w) => S(One("Location", "LocationGUID", S(w["LocationGUID"]))?["LocationDesc"]) ?? "";

    static Res Images(string method, Q q, string body)
    {
        var all = Rows("Image");
        if (method == "POST")
        {
            var b = Parse(body);
            string key = S(b["KeyGUID"]), id = NewKey();
            all.Add(new JsonObject { ["ImageGUID"] = id, ["KeyGUID"] = key, ["SeqNo"] = all.Count(i => Eq(S(i["KeyGUID"]), key)) + 1,
                ["EntityType"] = S(b["EntityType"]), ["DocumentMode"] = S(b["DocumentMode"]), ["Desc"] = S(b["Desc"]), ["Base64EncodedImage"] = S(b["Base64EncodedImage"]) });
            return Json(new JsonObject { ["ImageGUID"] = id });
        }
        if (q.TryGetValue("ImageGUID", out var g))
            return One("Image", "ImageGUID", g) is JsonObject img ? Json(new JsonObject { ["Base64EncodedImage"] = S(img["Base64EncodedImage"]) }) : Err(404, "The image was not found.");
        return Json(Filter("Image", q, "KeyGUID", "entitytype:EntityType").Select(i => Pick(i, "SeqNo ImageGUID")));
    }

    // ---- purchase orders: {KeyGUID, POId, PODesc, POAmount, Vendor, PODate, Status P|A|D|R, Notes, POItems:[{TranKeyGUID, POItemDesc, POItemAmount, budget fields}]}
    static Res PurchaseOrders(string method, Q q, string userName)
    {
        if (method == "PUT")
        {
            var po = One("PO", "KeyGUID", q.GetValueOrDefault("POKeyGUID"));
            if (po == null) return Err(400, "The purchase order was not found.");
            string act = (q.GetValueOrDefault("sApproveDeny") ?? "").ToLowerInvariant();
            string[] done = act switch { "a" => ["A", "approved"], "d" => ["D", "denied"], "r" => ["R", "returned for revision"], _ => null };
            if (done == null) return Err(400, "sApproveDeny must be a, d or r.");
            po["Status"] = done[0];
            po["ApprovalNotes"] = q.GetValueOrDefault("sNotes") ?? "";
            po["ApprovedBy"] = userName;
            return Text($"PO {S(po["POId"])} has been {done[1]}.");
        }
        if (q.TryGetValue("POKeyGUID", out var k))
            return One("PO", "KeyGUID", k) is JsonObject po ? Json(po.DeepClone()) : Err(404, "The purchase order was not found.");
        if (q.TryGetValue("TranKeyGUID", out var tk))
        {
            var line = Rows("PO").SelectMany(p => (p["POItems"] as JsonArray)?.OfType<JsonObject>() ?? []).FirstOrDefault(l => Eq(S(l["TranKeyGUID"]), tk));
            if (line == null) return Err(404, "The line item was not found.");
            var d = line.DeepClone().AsObject();
            d["LineItemAmount"] = Num(line["POItemAmount"]);
            d["TransDesc"] ??= S(line["POItemDesc"]);
            return Json(d);
        }
        if (q.ContainsKey("notes")) return Text(S(One("PO", "KeyGUID", q.GetValueOrDefault("KeyGUID"))?["Notes"]) ?? "");
        return Json(Rows("PO").OfType<JsonObject>().Where(p => Eq(S(p["Status"]) ?? "P", "P")).Select(p => Pick(p, "POId PODesc POAmount KeyGUID")));
    }

    // ---- invoices: {InvoiceGUID, ..., PropertyGuid, VendorKey, Authorized, DetailData:[{LineDesc, LineItemAmount, LineItemKey, ExpenseCode}]}
    static Res Invoices(string method, Q q, string body)
    {
        if (method == "POST")
        {
            int n = 0;
            foreach (var sel in Parse(body).AsArray().OfType<JsonObject>())
                if (One("InvoiceApi", "InvoiceGUID", S(sel["InvoiceGUID"])) is JsonObject inv) { inv["Authorized"] = true; n++; }
            return Text($"{n} invoice(s) authorized.");
        }
        if (q.Count == 0) return Json(Bool(Db["InvSettingsApi"]?["IsSimplifiedSetup"]) ? "Y" : "N");
        if (q.TryGetValue("invoiceguid", out var g))
        {
            if (One("InvoiceApi", "InvoiceGUID", g) is not JsonObject inv) return Err(404, "The invoice was not found.");
            var d = Fill(inv.DeepClone(), "InvoiceApi");
            d["Key"] = g;
            return Json(d);
        }
        string ec = q.GetValueOrDefault("expenseCode") ?? "";
        return Json(Filter("InvoiceApi", q, "vendorKey:VendorKey")
            .Where(i => (Is(q, "allProperties", "Y") || Match(i, q, "propertyGuid:PropertyGuid")) && !(Is(q, "onlyUnauthorized", "Y") && Bool(i["Authorized"]))
                        && (ec == "" || ((i["DetailData"] as JsonArray)?.Any(l => Eq(S(l?["ExpenseCode"]), ec)) ?? false)))
            .Select(i => Pick(i, "InvoiceGUID InvoiceID InvoiceDesc InvoiceDate DueDate VendorID VendorShortName InvoiceAmount")));
    }

    // ---- guest cards: the detail shape of api.md 7.3 plus GuestStatus and _permitAdd/_permitDelete
    static Res Guests(string method, Q q, string body)
    {
        if (method != "POST")
        {
            var card = Rows("Guest").OfType<JsonObject>().FirstOrDefault(c => Match(c, q, "PropertyId", "guestcardno:GuestCardNo"));
            if (card == null) return Err(404, "The guest card was not found.");
            // descriptions come from the lookups by code (a save sends back the app's "Desc (CODE)" labels)
            var o = Fill(card.DeepClone(), "Guest");
            Describe(o, "GuestActionCode", "GuestActionValue", "GuestAction", "Id", "Value");
            Describe(o, "CommunityCode", "CommunityValue", "Community", "Code", "Desc");
            Describe(o, "MovingCode", "MovingValue", "MovingReason", "Code", "Desc");
            Describe(o, "MarketingSourceCode", "MarketingSource", "MarketingSource", "MktgSourceCode", "MktgSourceDesc");
            foreach (var c in o["Contacts"].AsArray().OfType<JsonObject>())
            {
                Describe(c, "ActionCode", "ActionCodeValue", "GuestContactAction", "Id", "Value");
                Describe(c, "LeasingAgentCode", "LeasingAgentName", "LeasingAgents", "Code", "AgentName");
            }
            return Json(o);
        }
        var b = Parse(body).AsObject();
        bool add = Is(q, "AddEdit", "add");
        var old = add ? null : Rows("Guest").OfType<JsonObject>().FirstOrDefault(c => Num(c["GuestCardNo"]) == Num(b["GuestCardNo"]) && Eq(S(c["PropertyId"]), S(b["PropertyId"])));
        if (!add && old == null) return Err(400, "The guest card was not found.");
        var rec = b.DeepClone().AsObject();
        rec.Remove("mode");
        rec["GuestCardNo"] = add ? NextNum("Guest", "GuestCardNo", 1) : Num(b["GuestCardNo"]);
        rec["Qualified"] = Bool(b["Qualified"]) ? "Y" : "N";
        foreach (var k in new[] { "GuestStatus", "_permitAdd", "_permitDelete" }) if (old?[k] != null) rec[k] = C(old[k]);
        (rec["Address"] as JsonObject)?.Remove("mode");
        foreach (var (list, seq) in new[] { ("Contacts", "ContactSeqNo"), ("Comments", "CommentSeqno"), ("Roommates", "GuestOccuSeqNo") })
        {
            var items = (rec[list] as JsonArray)?.OfType<JsonObject>().ToList() ?? [];
            double next = Math.Max(0, items.Select(i => Num(i[seq])).DefaultIfEmpty(0).Max());
            foreach (var i in items)
            {
                if (Num(i[seq]) <= 0) i[seq] = ++next;
                i.Remove("mode"); i.Remove("AddEdit");
            }
        }
        // A guest action whose GuestAction row names a MemoType asks the app to open that memo type.
        string memo = "0", action = S(b["GuestActionCode"]);
        if (!Blank(action) && !Eq(action, S(old?["GuestActionCode"])))
            memo = S(Filter("GuestAction", new Q(StringComparer.OrdinalIgnoreCase) { ["PropertyId"] = S(b["PropertyId"]) ?? "" }, "PropertyId").FirstOrDefault(a => Eq(S(a["Id"]), action))?["MemoType"]) ?? "0";
        var cards = Rows("Guest");
        if (old != null) cards[cards.IndexOf(old)] = rec; else cards.Add(rec);
        return Json(new JsonObject { ["mode"] = memo, ["GuestCardNo"] = C(rec["GuestCardNo"]) });
    }

    static void Describe(JsonObject o, string code, string field, string coll, string key, string desc)
    {
        if (One(coll, key, S(o[code])) is JsonObject r) o[field] = S(r[desc]);
    }

    // ---- memos: Memos holds the memos, MemoForms the forms {FormCode, FormDescription, MemoType, [PropertyId], GCMemoDetails:[prompts]}
    static Res MemoSvc(string method, Q q, string body)
    {
        var memos = Rows("Memos");
        if (method == "POST")
        {
            var b = Parse(body).AsObject();
            double id = Num(b["MemoId"]);
            var old = id == 0 ? null : One("Memos", "MemoId", F(id));
            string act = (q.GetValueOrDefault("AddEdit") ?? "").ToLowerInvariant();
            if (act == "delete") { if (old != null) memos.Remove(old); return Json(new JsonObject { ["MemoId"] = id }); }
            if (act == "edit" && old == null) return Err(400, "The memo was not found.");
            var rec = new JsonObject();
            foreach (var k in new[] { "GuestCardNo", "PropertyId", "FormCode", "ActualFormCode", "FormDescription", "FreeFormTextValue", "ActionDate", "EffectiveDate", "ExpirationDate", "NotifyDate" })
                rec[k] = C(b[k]);
            rec["MemoId"] = old != null ? id : NextNum("Memos", "MemoId", 1);
            rec["_permitEdit"] = "Y"; rec["_permitDelete"] = "Y";
            rec["GCMemoDetails"] = new JsonArray((b["GCMemoDetails"] as JsonArray)?.OfType<JsonObject>().Where(d => S(d["PromptDataType"]) != "P").Select(d => d.DeepClone()).ToArray() ?? []);
            if (old != null) memos[memos.IndexOf(old)] = rec; else memos.Add(rec);
            return Json(new JsonObject { ["MemoId"] = C(rec["MemoId"]) });
        }
        if (q.TryGetValue("MemoId", out var mid))
        {
            if (Num(mid) != 0)
                return One("Memos", "MemoId", mid) is JsonObject m ? Json(Fill(m.DeepClone(), "Memos")) : Err(404, "The memo was not found.");
            var form = One("MemoForms", "FormCode", q.GetValueOrDefault("FormCode"));
            if (form == null) return Err(404, "The memo form was not found.");
            return Json(Fill(new JsonObject
            {
                ["GuestCardNo"] = Num(q.GetValueOrDefault("GuestCardNo")), ["PropertyId"] = q.GetValueOrDefault("PropertyId"), ["FormCode"] = S(form["FormCode"]),
                ["ActualFormCode"] = S(form["ActualFormCode"]) ?? S(form["FormCode"]), ["FormDescription"] = S(form["FormDescription"]),
                ["EffectiveDate"] = DateTime.Today.ToString("s"), ["GCMemoDetails"] = C(form["GCMemoDetails"]),
            }, "Memos"));
        }
        if (q.ContainsKey("GuestCardNo"))
        {
            string type = q.GetValueOrDefault("memotype") ?? "";
            return Json(Filter("Memos", q, "PropertyId", "GuestCardNo")
                .Where(m => type == "" || Eq(S(One("MemoForms", "FormCode", S(m["FormCode"]))?["MemoType"]), type)).Select(m => Fill(m.DeepClone(), "Memos")));
        }
        return Json(Filter("MemoForms", q, "PropertyId", "filtercode:MemoType").Select(f => new JsonObject { ["Id"] = S(f["FormCode"]), ["Value"] = S(f["FormDescription"]) }));
    }

    // ---- physical counts: Warehouse {KeyGUID, WarehouseID, WarehouseDesc, PropertyGUID}, WHItem {Code, WarehouseID, ItemID, QtyOnHand, ...},
    //      WarehousePC holds the counts in progress (api.md 9.7 shape)
    static Res PhysicalCounts(string method, Q q, string body)
    {
        var counts = Rows("WarehousePC");
        if (method != "POST")
        {
            if (!q.TryGetValue("WHKeyGUID", out var wk))
                return Json(Rows("Warehouse").Select(w =>
                {
                    var r = Pick(w, "WarehouseID WarehouseDesc KeyGUID PropertyGUID");
                    r["IsPCInProgress"] = One("WarehousePC", "WarehouseKeyGUID", S(w["KeyGUID"])) != null;
                    r["WHItemCount"] = Rows("WHItem").Count(i => Eq(S(i["WarehouseID"]), S(w["WarehouseID"])));
                    return r;
                }));
            return One("WarehousePC", "WarehouseKeyGUID", wk) is JsonObject pc ? Json(Fill(pc.DeepClone(), "WarehousePC")) : Err(400, "No physical count is in progress for this warehouse.");
        }
        var b = Parse(body).AsObject();
        string act = (q.GetValueOrDefault("action") ?? "").ToLowerInvariant();
        if (act == "add")
        {
            var wh = One("Warehouse", "KeyGUID", S(b["WarehouseKeyGUID"]));
            if (wh == null) return Err(400, "The warehouse was not found.");
            if (One("WarehousePC", "WarehouseKeyGUID", S(wh["KeyGUID"])) != null) return Err(400, $"A physical count is already in progress for warehouse {S(wh["WarehouseID"])}.");
            string head = NewKey();
            int inv = (int)Math.Max(NextNum("WarehousePC", "InventoryID", 1), NextNum("InvReceipt", "InventoryID", 1));
            var items = Filter("WHItem", new Q { ["WarehouseID"] = S(wh["WarehouseID"]) }, "WarehouseID").Select((i, n) =>
            {
                var it = Pick(i, "ItemID ItemDescription UOM Bin");
                it["DetailKeyGUID"] = NewKey(); it["HeaderKeyGUID"] = head; it["SeqNo"] = n + 1; it["ItemKeyGUID"] = S(i["Code"]);
                it["OldQuantity"] = Num(i["QtyOnHand"]); it["NewQuantity"] = null; it["PhysicalCountUnitCost"] = Num(i["UnitCost"]);
                foreach (var u in new[] { "OrderUOM", "StoreUOM", "IssueUOM" }) it[u] = S(i[u]) ?? S(i["UOM"]);
                foreach (var u in new[] { "IssuePerStore", "IssuePerOrder", "StorePerOrder" }) if (i[u] != null) it[u] = Num(i[u]);
                return (JsonNode)FillFrom(it, Defaults["WarehousePC"]["Items"][0].AsObject());
            }).ToArray();
            counts.Add(new JsonObject
            {
                ["KeyGUID"] = head, ["InventoryID"] = inv, ["DocumentID"] = "PC" + inv, ["AccountingDate"] = DateTime.Today.ToString("s"), ["PostToGL"] = false,
                ["ValueInventory"] = Bool(Db["InvSettingsApi"]?["ValueInventory"]), ["WarehouseKeyGUID"] = S(wh["KeyGUID"]), ["WarehouseID"] = S(wh["WarehouseID"]),
                ["WarehouseDescription"] = S(wh["WarehouseDesc"]), ["Items"] = new JsonArray(items),
            });
            return Json(new JsonObject { ["KeyGUID"] = head });
        }
        var cur = One("WarehousePC", "KeyGUID", S(b["KeyGUID"])) ?? One("WarehousePC", "WarehouseKeyGUID", S(b["WarehouseKeyGUID"]));
        if (cur == null) return Err(400, "No physical count is in progress for this warehouse.");
        if (act == "delete") { counts.Remove(cur); return Json(new JsonObject { ["KeyGUID"] = S(cur["KeyGUID"]) }); }
        foreach (var k in new[] { "DocumentID", "AccountingDate", "PostToGL" }) if (b.ContainsKey(k)) cur[k] = C(b[k]);
        if (S(cur["AccountingDate"]) is string ad) cur["AccountingDate"] = IsoDate(ad);
        foreach (var bi in (b["Items"] as JsonArray)?.OfType<JsonObject>() ?? [])
        {
            if ((cur["Items"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(i => Eq(S(i["DetailKeyGUID"]), S(bi["DetailKeyGUID"]))) is not JsonObject it) continue;
            bool set = Bool(bi["NewQuantitySet"]);
            it["NewQuantitySet"] = set;
            it["NewQuantity"] = set ? Num(bi["NewQuantity"]) : null;
            it["AdjustmentQuantity"] = set ? Num(bi["NewQuantity"]) - Num(it["OldQuantity"]) : 0;
            if (bi["PhysicalCountUnitCost"] != null) it["PhysicalCountUnitCost"] = Num(bi["PhysicalCountUnitCost"]);
        }
        if (act == "apply")
        {
            foreach (var it in (cur["Items"] as JsonArray)?.OfType<JsonObject>().Where(i => Bool(i["NewQuantitySet"])) ?? [])
                if (One("WHItem", "Code", S(it["ItemKeyGUID"])) is JsonObject item) item["QtyOnHand"] = Num(it["NewQuantity"]);
            counts.Remove(cur);
        }
        return Json(new JsonObject { ["KeyGUID"] = S(cur["KeyGUID"]) });
    }

    // ---- inventory receipts: the detail shape of api.md 9.3; saving adds the received quantities to WHItem.QtyOnHand
    static Res Receipts(string method, Q q, string body)
    {
        var all = Rows("InvReceipt");
        if (method != "POST")
        {
            if (q.TryGetValue("IRKeyGUID", out var k))
                return One("InvReceipt", "Key", k) is JsonObject r ? Json(Fill(r.DeepClone(), "InvReceipt")) : Err(404, "The receipt was not found.");
            return Json(all.Select(r => Pick(Fill(r.DeepClone(), "InvReceipt"), "InventoryID DocumentID VendorID AccountingDate TotalAmount POID AllowDelete Key")));
        }
        var b = Parse(body).AsObject();
        string act = (q.GetValueOrDefault("action") ?? "").ToLowerInvariant();
        var old = act == "add" ? null : One("InvReceipt", "Key", S(b["Key"]));
        if (act != "add" && old == null) return Err(400, "The receipt was not found.");
        if (act == "delete" && (S(old["AllowDelete"]) ?? "Y") != "Y") return Err(400, "Receipt transaction cannot be deleted.");
        if (old != null) OnHand(old, -1);
        if (act == "delete") { all.Remove(old); return Text("Receipt " + S(old["DocumentID"]) + " deleted."); }
        var rec = b.DeepClone().AsObject();
        var lines = (b["ReceiptDetails"] as JsonArray)?.OfType<JsonObject>().Where(l => !Bool(l["Deleted"])).Select(l => l.DeepClone()).ToArray() ?? [];
        rec["ReceiptDetails"] = new JsonArray(lines);
        rec["Key"] = S(old?["Key"]) ?? NewKey();
        rec["InventoryID"] = old != null ? C(old["InventoryID"]) : Math.Max(NextNum("InvReceipt", "InventoryID", 1), NextNum("WarehousePC", "InventoryID", 1));
        rec["FormMode"] = "edit"; rec["mode"] = "edit";
        if (Bool(b["Credit"])) rec["TransType"] = "CR";
        rec["TotalAmount"] ??= lines.Sum(l => Num(l["LineTotal"]));
        rec["AllowDelete"] = Blank(S(rec["POID"])) && !Bool(rec["BatchApproved"]) ? "Y" : "N";
        if (old != null) all[all.IndexOf(old)] = rec; else all.Add(rec);
        OnHand(rec, 1);
        return Json(new JsonObject { ["Key"] = S(rec["Key"]), ["InventoryID"] = C(rec["InventoryID"]) });
    }

    static void OnHand(JsonObject receipt, int sign)
    {
        if (S(receipt["TransType"]) == "CR") sign = -sign;
        foreach (var l in (receipt["ReceiptDetails"] as JsonArray)?.OfType<JsonObject>() ?? [])
            if (One("WHItem", "Code", S(l["WarehouseItemKey"])) is JsonObject item) item["QtyOnHand"] = Num(item["QtyOnHand"]) + sign * Num(l["QuantityEntered"]);
    }

    // ---------------------------------------------------------------- helpers
    static JsonArray Rows(string coll) => Db[coll] as JsonArray ?? (JsonArray)(Db[coll] = new JsonArray());
    static JsonObject One(string coll, string field, string value) =>
        Blank(value) ? null : Rows(coll).OfType<JsonObject>().FirstOrDefault(r => Eq(S(r[field]), value));
    static IEnumerable<JsonObject> Filter(string coll, Q q, params string[] specs) => Rows(coll).OfType<JsonObject>().Where(r => Match(r, q, specs));

    // A record matches when, for each "queryKey[:Field]", the query value is empty (or the empty GUID),
    // or the record lacks the field, or they are equal ignoring case.
    static bool Match(JsonObject r, Q q, params string[] specs) => specs.All(spec =>
    {
        var p = spec.Split(':');
        string want = q.GetValueOrDefault(p[0]), have = S(r[p[^1]]);
        return Blank(want) || want == NoGuid || have == null || Eq(have, want);
    });

    static JsonObject Pick(JsonNode r, string keys) => new(keys.Split(' ').Select(k => KeyValuePair.Create(k, C(r[k]))));
    static Q Keys(JsonObject r, params string[] keys) => keys.ToDictionary(k => k, k => S(r[k]) ?? "", StringComparer.OrdinalIgnoreCase);

    static JsonObject Fill(JsonNode rec, string kind) => Defaults.TryGetValue(kind, out var d) ? FillFrom(rec.AsObject(), d) : rec.AsObject();
    static JsonObject FillFrom(JsonObject rec, JsonObject template)
    {
        foreach (var (k, def) in template)
        {
            var v = rec[k];
            if (def is JsonObject sub) { if (v is JsonObject o) FillFrom(o, sub); else if (!rec.ContainsKey(k)) rec[k] = null; }
            else if (def is JsonArray arr) { if (v is JsonArray a) foreach (var e in a.OfType<JsonObject>()) FillFrom(e, (JsonObject)arr[0]); else rec[k] = new JsonArray(); }
            else if (v == null && (def != null || !rec.ContainsKey(k))) rec[k] = def?.DeepClone();
        }
        return rec;
    }

    static Q ParseQuery(string s, bool form)
    {
        var d = new Q(StringComparer.OrdinalIgnoreCase);
        foreach (var part in (s ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = part.IndexOf('=');
            string k = i < 0 ? part : part[..i], v = i < 0 ? "" : part[(i + 1)..];
            d[form ? WebUtility.UrlDecode(k) : Uri.UnescapeDataString(k)] = form ? WebUtility.UrlDecode(v) : Uri.UnescapeDataString(v);
        }
        return d;
    }

    // JSON parsing that keeps every element of a repeated array key (the app's WO save repeats "AdditionalTasks").
    public static JsonNode Parse(string s)
    {
        using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(s) ? "{}" : s, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        return Node(doc.RootElement);
    }
    static JsonNode Node(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var o = new JsonObject();
                foreach (var p in e.EnumerateObject())
                    if (o[p.Name] is JsonArray a && p.Value.ValueKind == JsonValueKind.Array) foreach (var x in p.Value.EnumerateArray()) a.Add(Node(x));
                    else o[p.Name] = Node(p.Value);
                return o;
            case JsonValueKind.Array: return new JsonArray(e.EnumerateArray().Select(Node).ToArray());
            case JsonValueKind.Null: return null;
            default: return JsonValue.Create(e.Clone());
        }
    }
    static JsonObject Obj(string json) => Parse(json).AsObject();

    static string S(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    static double Num(JsonNode n) => Num(S(n));
    static double Num(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
    static bool Bool(JsonNode n) => S(n) is "true" or "True" or "Y" or "y";
    static JsonNode C(JsonNode n) => n?.DeepClone();
    static string F(double d) => d.ToString(CultureInfo.InvariantCulture);
    static bool Eq(string a, string b) => string.Equals(a ?? "", b ?? "", IC);
    static bool Blank(string s) => string.IsNullOrEmpty(s);
    static bool Is(Q q, string key, string value) => Eq(q.GetValueOrDefault(key), value);
    static string NewKey(string format = "D") => Guid.NewGuid().ToString(format);
    static string Now() => DateTime.Now.ToString("s");
    static int NextNum(string coll, string field, int first) => (int)Rows(coll).Select(r => Num(r?[field])).DefaultIfEmpty(first - 1).Max() + 1;
    static string IsoDate(string s) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(s, out d) ? d.ToString("s") : s;

    static Res Json(JsonNode n) => new(200, n?.ToJsonString(Out) ?? "null");
    static Res Json(IEnumerable<JsonNode> rows) => Json((JsonNode)new JsonArray(rows.Select(r => r.Parent == null ? r : r.DeepClone()).ToArray()));
    static Res Json(IEnumerable<JsonObject> rows) => Json(rows.Cast<JsonNode>());
    static Res Text(string s) => new(200, s, "text/plain; charset=utf-8");
    static Res Err(int status, string message) => new(status, new JsonObject { ["Message"] = message }.ToJsonString(Out));
}
