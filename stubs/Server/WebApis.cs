// Stands in for the web APIs of the code's fixed hosts, which can't be had (the http_proxy of the host and of the tests
// names the local server, so a call arrives with its host; Scan/* goes to the application's own host): answered by host and
// path, doing the work on the data folder (webapi/<kind>.json):
//  - sign-in tickets: WXGZHLogin1 gives the address of a ticket's code picture (one "=" before the ticket), LogOn2 and
//    QQTicketLogin are the sign-in pages that bind a ticket to a registered user, GZHCallBack answers "true" (and opens a
//    session) once the ticket is bound; GetTicket gives the signed-in user a ticket, UserCenter1 shows whose it is;
//    CheckUserName answers the registered name or "";
//  - payment: PaymentInSoft is a page that makes no order, checkorder answers "0" (unpaid), PointCallBack refunds nothing
//    ("0", as nothing was ever charged);
//  - live QR codes (Scan/*): the signed-in user's codes, created, listed by status, renamed nowhere, deleted and restored;
//  - the phone: InsertCustomerMobileRecord / DelCustomerMobileRecord keep the user's publishing records,
//    CreateMobileWXCode keeps the id a phone is to upload to.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ValriLia.Server
{
    class WebApis
    {
        readonly string folder;
        readonly Users users;

        public WebApis(string dataFolder, Users users)
        {
            folder = Path.Combine(dataFolder, "webapi");
            Directory.CreateDirectory(folder);
            this.users = users;
        }

        internal List<XElement> Load(string kind)
        {
            string file = Path.Combine(folder, kind + ".json");
            return File.Exists(file) ? Json.Parse(File.ReadAllText(file)).Elements("item").ToList() : new List<XElement>();
        }

        internal void Save(string kind, IEnumerable<XElement> items)
        {
            File.WriteAllText(Path.Combine(folder, kind + ".json"), Json.Write(Json.Array("root", items.Select(i => new XElement(i) { Name = "item" }))));
        }

        internal static NameValueCollection Form(Uri url, string body)
        {
            var values = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var text in new[] { url.Query.TrimStart('?'), body ?? "" })
                foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    values[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            return values;
        }

        static void Text(HttpListenerResponse response, string text, string type = "text/plain")
        {
            LocalServer.Send(response, 200, type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static void Callback(HttpListenerResponse response, bool status, string msg, XElement data)
        {
            Text(response, Json.Write(Json.Object("root", Json.Bool("status", status), Json.Str("msg", msg), Json.Number("code", status ? 0 : 1),
                data ?? Json.Str("data", null))), "application/json");
        }

        /// <summary>Answers the call when it is one of the web APIs; false leaves it to the file handlers.</summary>
        public bool Answer(Uri url, HttpListenerRequest request, string body, HttpListenerResponse response, string user)
        {
            string path = url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            var form = Form(url, body);
            switch (path)
            {
                case "/account/wxgzhlogin1":
                case "/account/wxgzhloginforxp":
                    string ticket = NewTicket(null);
                    Text(response, new Uri(url, "/account/TicketCode?ticket=" + ticket).AbsoluteUri);
                    return true;
                case "/account/ticketcode":
                    // The code a phone would scan: a picture naming the ticket's sign-in page.
                    Picture(response, new Uri(url, "/account/LogOn2?ticket=" + form["ticket"]).AbsoluteUri);
                    return true;
                case "/account/logon2":
                case "/account/qqticketlogin":
                case "/account/qqapplogin":
                    SignInPage(url, request, form, response);
                    return true;
                case "/oauth/gzhcallback":
                    var bound = Load("tickets").FirstOrDefault(t => Json.Get(t, "Ticket") == form["ticket"] && Json.Get(t, "UserName") != null);
                    string token = bound == null ? null : users.Session(Json.Get(bound, "UserName"));
                    if (token != null) Users.GiveSession(response, token);
                    Text(response, token != null ? "true" : "false");
                    return true;
                case "/account/getticket":
                    Text(response, user == null ? "" : NewTicket(user));
                    return true;
                case "/account/usercenter1":
                case "/account/usercenter":
                    var owner = Load("tickets").FirstOrDefault(t => Json.Get(t, "Ticket") == form["ticket"] && Json.Get(t, "UserName") != null);
                    Text(response, Page(owner == null ? "<p>请先登录。</p>" : "<p>" + WebUtility.HtmlEncode(Json.Get(owner, "UserName")) + " 的用户中心：没有已支付的订单。</p>"), "text/html");
                    return true;
                case "/account/checkusername":
                    Text(response, Json.Get(users.Find(form["username"]), "UserName") ?? "");
                    return true;
                case "/account/paymentinsoft":
                    // No payment can be made here: the page makes no order, so getorderno gives nothing to check.
                    Text(response, Page("<p>此处不能付款。</p><script>function getorderno(){return '';}</script>"), "text/html");
                    return true;
                case "/account/checkorder":
                    Text(response, "0");
                    return true;
                case "/account/pointcallback":
                    Text(response, "0");
                    return true;
                case "/mobile/insertcustomermobilerecord":
                    if (user == null) { Text(response, "-1"); return true; }
                    var records = Load("mobile");
                    string id = "pc" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    records.Add(Json.Object("item", Json.Str("ID", id), Json.Str("UserName", user), Json.Str("Title", form["Title"]),
                        Json.Str("Images", form["Images"]), Json.Str("CreateTime", Json.Date(DateTime.Now))));
                    Save("mobile", records);
                    Text(response, id);
                    return true;
                case "/mobile/delcustomermobilerecord":
                    var kept = Load("mobile");
                    int removed = kept.RemoveAll(r => Json.Get(r, "UserName") == user && (Json.Get(r, "ID") == body.Trim() || Json.Get(r, "ID") == form["id"]));
                    Save("mobile", kept);
                    Text(response, removed > 0 ? "1" : "0");
                    return true;
                case "/mobile/createmobilewxcode":
                    var waiting = Load("phoneuploads");
                    waiting.Add(Json.Object("item", Json.Str("ImageGuid", form["imageguid"]), Json.Str("CreateTime", Json.Date(DateTime.Now))));
                    Save("phoneuploads", waiting);
                    Text(response, "true");
                    return true;
            }
            if (path.StartsWith("/scan/")) { Scan(path.Substring(6), form, user, response); return true; }
            return false;
        }

        string NewTicket(string user)
        {
            var tickets = Load("tickets");
            string ticket = Guid.NewGuid().ToString("N");
            tickets.Add(Json.Object("item", Json.Str("Ticket", ticket), Json.Str("UserName", user), Json.Str("CreateTime", Json.Date(DateTime.Now))));
            Save("tickets", tickets);
            return ticket;
        }

        static string Page(string content)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>" + content + "</body></html>";
        }

        /// <summary>The sign-in page of a ticket: a registered user's name and password bind the ticket to that user.</summary>
        void SignInPage(Uri url, HttpListenerRequest request, NameValueCollection form, HttpListenerResponse response)
        {
            string ticket = form["ticket"], message = "";
            if (request.HttpMethod == "POST" && ticket != null)
            {
                string token = users.Login(form["UserName"], form["Password"]);
                if (token == null) message = "<p>用户名或密码不对。</p>";
                else
                {
                    users.Logout(token);
                    var tickets = Load("tickets");
                    var t = tickets.FirstOrDefault(x => Json.Get(x, "Ticket") == ticket);
                    if (t == null) { t = Json.Object("item", Json.Str("Ticket", ticket)); tickets.Add(t); }
                    Json.Set(t, Json.Str("UserName", Json.Get(users.Find(form["UserName"]), "UserName")));
                    Save("tickets", tickets);
                    Text(response, Page("<p>已登录，请回到软件。</p>"), "text/html");
                    return;
                }
            }
            Text(response, Page(message + "<form method=\"post\" action=\"" + WebUtility.HtmlEncode(url.AbsolutePath + "?ticket=" + Uri.EscapeDataString(ticket ?? "")) + "\">"
                + "<input name=\"UserName\"/><input name=\"Password\" type=\"password\"/><button type=\"submit\">登录</button></form>"), "text/html");
        }

        /// <summary>A picture that shows the text (the stand-in's code picture).</summary>
        static void Picture(HttpListenerResponse response, string text)
        {
            using (var bitmap = new System.Drawing.Bitmap(240, 240))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            using (var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 9))
            {
                g.Clear(System.Drawing.Color.White);
                g.DrawString(text, font, System.Drawing.Brushes.Black, new System.Drawing.RectangleF(8, 8, 224, 224));
                var ms = new MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                LocalServer.Send(response, 200, "image/png", ms.ToArray());
            }
        }

        static XElement ScanItem(XElement s)
        {
            return Json.Object("item", Json.Number("id", Json.GetInt(s, "id") ?? 0), Json.Str("name", Json.Get(s, "name")), Json.Number("status", Json.GetInt(s, "status") ?? 0),
                Json.Number("auditStatus", Json.GetInt(s, "auditStatus") ?? 1), Json.Str("guid", Json.Get(s, "guid")), Json.Str("createTime", Json.Get(s, "createTime")));
        }

        /// <summary>The live QR codes (scanClass): status 0, 1, 2 in use, 3 emptied, 8 and 9 deleted.</summary>
        void Scan(string operation, NameValueCollection form, string user, HttpListenerResponse response)
        {
            if (user == null) { Callback(response, false, "未登录", null); return; }
            var scans = Load("scans");
            var mine = scans.Where(s => Json.Get(s, "UserName") == user).ToList();
            var one = mine.FirstOrDefault(s => Json.Get(s, "id") == form["id"]);
            switch (operation)
            {
                case "createscan":
                case "createscanbyimages":
                    if (string.IsNullOrWhiteSpace(form["name"])) { Callback(response, false, "名称不能为空", null); return; }
                    long next = scans.Select(s => (long)(Json.GetInt(s, "id") ?? 0)).DefaultIfEmpty(0).Max() + 1;
                    string guid = Guid.NewGuid().ToString("N");
                    scans.Add(Json.Object("item", Json.Number("id", next), Json.Str("name", form["name"].Trim()), Json.Number("status", 0), Json.Number("auditStatus", 1),
                        Json.Str("guid", guid), Json.Str("createTime", Json.Date(DateTime.Now)), Json.Str("UserName", user),
                        Json.Str("folder", form["folder"]), Json.Str("imagefilename", form["imagefilename"]), Json.Str("imagecount", form["imagecount"])));
                    Save("scans", scans);
                    Callback(response, true, "", Json.Object("data", Json.Number("scan_id", next), Json.Str("login_ticket", NewTicket(user)), Json.Str("guid", guid)));
                    return;
                case "getallscanenablelist":
                case "getallscandellist":
                case "getallscanemptylist":
                    var wanted = operation == "getallscanenablelist" ? new[] { 0, 1, 2 } : operation == "getallscandellist" ? new[] { 8, 9 } : new[] { 3 };
                    Callback(response, true, "", Json.Array("data", mine.Where(s => wanted.Contains(Json.GetInt(s, "status") ?? 0)).Select(ScanItem)));
                    return;
                case "getscanname":
                    if (one == null) Callback(response, false, "没有这个二维码", null);
                    else Callback(response, true, "", Json.Str("data", Json.Get(one, "name")));
                    return;
                case "getscanticket":
                    Text(response, NewTicket(user));
                    return;
                case "getscaneditinfo":
                    if (one == null) Callback(response, false, "没有这个二维码", null);
                    else Callback(response, true, "", Json.Object("data", Json.Str("login_ticket", NewTicket(user))));
                    return;
                case "delscan":
                    int status;
                    if (one == null || !int.TryParse(form["status"], out status)) { Callback(response, false, "没有这个二维码", null); return; }
                    Json.Set(one, Json.Number("status", status));
                    Save("scans", scans);
                    Callback(response, true, "", null);
                    return;
                default:
                    LocalServer.Send(response, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found"));
                    return;
            }
        }
    }
}
