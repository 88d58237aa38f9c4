// Stands in for the https web APIs of the code's fixed hosts, which can't be had (the proxy setting sends them to the
// local server, answered by path), doing the work on the data folder and on what was sent:
//  - a picture from the phone: the phone that scanned a code (Mobile/CreateMobileWXCode keeps its id) calls
//    h5/scanToUpload?ImageGuid= and then posts the picture to h5/uploadImage?ImageGuid=&ext= (the phone's side, which the
//    program doesn't call); h5/isScanToUpload and h5/isImageUploaded answer code 1 once that happened (the latter with the
//    extension as msg), and the picture is kept where uploads/{guid}.{ext} reads it (hosts/api.imagestore.example/uploads);
//  - the mini-program's files: wechat/getUserFiles lists, a page at a time, the files of webapi/userfiles.json that are the
//    user's whose session the Token header names (their .json and pictures are files under hosts/<host>/);
//  - the mobile store: oss/getProductByPCID lists the mobile templates made from a PC template, oss/product makes one
//    (ID 0) or replaces it, oss/fileProduct keeps the pictures a template uses (webapi/mobileproducts.json); the classes
//    (wechat/getClass, getBusinessClass) are files under hosts/<host>/;
//  - the online image search (h5/fanyi): the pictures of hosts/api.imagesearch.example/images whose names hold the text;
//  - common/ttfToBase64: the font that a text names (the server's fonts, fonts/ttf), as base64.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ValriLia.Server
{
    class HostApis
    {
        readonly string dataFolder;
        readonly Users users;
        /// <summary>Keeps the lists in the web APIs' folder (webapi/<kind>.json).</summary>
        readonly WebApis lists;

        public HostApis(string dataFolder, Users users, WebApis lists)
        {
            this.lists = lists;
            this.dataFolder = dataFolder;
            this.users = users;
        }

        static void Reply(HttpListenerResponse response, int code, string msg, XElement data)
        {
            LocalServer.Send(response, 200, "application/json; charset=utf-8", System.Text.Encoding.UTF8.GetBytes(Json.Write(
                Json.Object("root", Json.Number("code", code), Json.Bool("status", code == 1), Json.Str("msg", msg), Json.Str("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), data ?? Json.Str("data", null)))));
        }

        /// <summary>Answers the call when it is one of these APIs; false leaves it to the others.</summary>
        public bool Answer(Uri url, NameValueCollection form, byte[] data, string headerToken, HttpListenerResponse response, string user)
        {
            switch (url.AbsolutePath.TrimEnd('/').ToLowerInvariant())
            {
                case "/h5/scantoupload":
                case "/h5/uploadimage":
                case "/h5/isscantoupload":
                case "/h5/isimageuploaded":
                    Phone(url.AbsolutePath.Substring(4).ToLowerInvariant(), form, data, response);
                    return true;
                case "/wechat/getuserfiles":
                    UserFiles(form, users.NameOf(headerToken), response);
                    return true;
                case "/oss/getproductbypcid":
                    var made = lists.Load("mobileproducts").Where(p => Json.Get(p, "PCID") == form["PCID"]).ToList();
                    Reply(response, made.Count > 0 ? 1 : 0, made.Count > 0 ? "返回成功" : "没有上传过", Json.Array("data", made));
                    return true;
                case "/oss/product":
                    MobileProduct(form, user, response);
                    return true;
                case "/oss/fileproduct":
                    var products = lists.Load("mobileproducts");
                    var linked = products.FirstOrDefault(p => Json.Get(p, "ID") == form["ID"]);
                    if (user == null || linked == null) { Reply(response, 0, user == null ? "请先登录" : "没有这个模板", null); return true; }
                    Json.Set(linked, Json.Str("Images", form["Images"]));
                    lists.Save("mobileproducts", products);
                    Reply(response, 1, "关联成功", null);
                    return true;
                case "/h5/fanyi":
                    SearchImages(url, form, response);
                    return true;
                case "/common/ttftobase64":
                    string ttf = new[] { form["filename"], form["fontfamily"] }.Select(n => Path.Combine(dataFolder, "fonts", "ttf", Fonts.Normalize(n) + ".ttf"))
                        .FirstOrDefault(File.Exists);
                    if (ttf == null) Reply(response, 0, "没有这个字体", null);
                    else Reply(response, 1, "", Json.Object("data", Json.Str("base64", Convert.ToBase64String(File.ReadAllBytes(ttf)))));
                    return true;
            }
            return false;
        }

        /// <summary>The phone's upload to the id that Mobile/CreateMobileWXCode kept: scanned, then the picture.</summary>
        void Phone(string operation, NameValueCollection form, byte[] data, HttpListenerResponse response)
        {
            var waiting = lists.Load("phoneuploads");
            var one = waiting.FirstOrDefault(w => Json.Get(w, "ImageGuid") == form["ImageGuid"]);
            if (one == null) { Reply(response, 0, "没有这个上传码", null); return; }
            string ext = (form["ext"] ?? "").Trim('.').ToLowerInvariant();
            switch (operation)
            {
                case "scantoupload":
                    Json.Set(one, Json.Bool("Scanned", true));
                    break;
                case "uploadimage":
                    if (Json.Get(one, "Scanned") != "true" || ext.Length == 0 || ext.Any(c => !char.IsLetterOrDigit(c)) || data.Length == 0) { Reply(response, 0, "上传失败", null); return; }
                    string uploads = Path.Combine(dataFolder, "hosts", "api.imagestore.example", "uploads");
                    Directory.CreateDirectory(uploads);
                    File.WriteAllBytes(Path.Combine(uploads, Path.GetFileName(form["ImageGuid"]) + "." + ext), data);
                    Json.Set(one, Json.Str("Ext", ext));
                    break;
                case "isscantoupload":
                    Reply(response, Json.Get(one, "Scanned") == "true" ? 1 : 0, "", null);
                    return;
                default:
                    string uploaded = Json.Get(one, "Ext");
                    Reply(response, uploaded != null ? 1 : 0, uploaded ?? "", null);
                    return;
            }
            lists.Save("phoneuploads", waiting);
            Reply(response, 1, "", null);
        }

        void UserFiles(NameValueCollection form, string user, HttpListenerResponse response)
        {
            if (user == null) { Reply(response, 0, "登录已过期", null); return; }
            int page, size;
            if (!int.TryParse(form["page"], out page) || page < 1) page = 1;
            if (!int.TryParse(form["page_num"], out size) || size < 1) size = 12;
            string keyword = form["keyword"] ?? "";
            var files = lists.Load("userfiles").Where(f => Json.Get(f, "UserName") == user && (Json.Get(f, "Title") ?? "").Contains(keyword))
                .Skip((page - 1) * size).Take(size)
                .Select(f => Json.Object("item", Json.Number("ID", Json.GetInt(f, "ID") ?? 0), Json.Str("FileName", Json.Get(f, "FileName")),
                    Json.Str("Title", Json.Get(f, "Title")), Json.Str("Image", Json.Get(f, "Image")), Json.Str("ImageType", Json.Get(f, "ImageType"))));
            Reply(response, 1, "", Json.Object("data", Json.Array("data", files)));
        }

        /// <summary>A mobile template made from a PC one (ID 0) or the one of that ID replaced; its new ID is answered.</summary>
        void MobileProduct(NameValueCollection form, string user, HttpListenerResponse response)
        {
            if (user == null) { Reply(response, 0, "请先登录", null); return; }
            var products = lists.Load("mobileproducts");
            int id;
            int.TryParse(form["ID"], out id);
            var old = products.FirstOrDefault(p => Json.GetInt(p, "ID") == id);
            if (id != 0 && old == null) { Reply(response, 0, "没有这个模板", null); return; }
            if (id == 0) id = products.Select(p => Json.GetInt(p, "ID") ?? 0).DefaultIfEmpty(0).Max() + 1;
            var product = Json.Object("item", Json.Number("ID", id), form.AllKeys.Where(k => k != null && k != "ID").Select(k => Json.Str(k, form[k])));
            if (old != null) products[products.IndexOf(old)] = product; else products.Add(product);
            lists.Save("mobileproducts", products);
            Reply(response, 1, "上传成功", Json.Object("data", Json.Number("ID", id)));
        }

        /// <summary>The pictures whose names hold the text, a page of size at a time, with their addresses on the search's host.</summary>
        void SearchImages(Uri url, NameValueCollection form, HttpListenerResponse response)
        {
            int page, size;
            if (!int.TryParse(form["page"], out page) || page < 1) page = 1;
            if (!int.TryParse(form["size"], out size) || size < 1) size = 20;
            string images = Path.Combine(dataFolder, "hosts", url.Host, "images");
            var found = (Directory.Exists(images) ? Directory.GetFiles(images) : new string[0])
                .Where(f => Path.GetFileNameWithoutExtension(f).Contains(form["text"] ?? "")).OrderBy(f => f, StringComparer.Ordinal)
                .Skip((page - 1) * size).Take(size).Select(f =>
                {
                    string address = "https://" + url.Host + "/images/" + Uri.EscapeDataString(Path.GetFileName(f));
                    using (var picture = System.Drawing.Image.FromFile(f))
                        return Json.Object("item", Json.Str("ID", Path.GetFileName(f)), Json.Str("big", address), Json.Str("small", address), Json.Str("UserName", ""),
                            Json.Number("Width", picture.Width), Json.Number("Height", picture.Height));
                }).ToList();
            Reply(response, 1, "", Json.Array("data", found));
        }
    }
}
