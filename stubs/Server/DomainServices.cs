// Stands in for the site's WCF RIA domain services (AuthenticationService, UserRegistrationService, ProductService,
// ResourceService, QRCodeService, PayHistoryService), which can't be had. It speaks the JSON protocol of the RIA client
// stand-in (stubs/Silverlight/Sdk/DomainServices/DomainClient.cs): Query, Invoke and SubmitChanges over the entities in
// EntityStore; the signed-in user is the one the session cookie names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ValriLia.Server
{
    /// <summary>
    /// Holds no state of its own beyond the EntityStore and Users it is given, so every answer is
    /// built from the store as it stands at that call.
    /// </summary>
    class DomainServices
    {
        // SharedStatusEnum values a store shows to everybody: SharedSuggessed, Shared, MissionShared.
        static readonly string[] Public = { "2", "6", "9" };
        readonly EntityStore store;
        readonly Users users;

        public DomainServices(EntityStore store, Users users) { this.store = store; this.users = users; }

        /// <summary>Answers one call of a service (the .svc's name, e.g. ValriLia-Web-Services-ProductDomainService); user is the
        /// signed-in user's name (null when nobody is), token the session cookie's value.</summary>
        public XElement Call(string service, string operation, XElement request, string user, ref string token)
        {
            // p is null when the request has no Parameters; Param then gives null for every name.
            var p = request.Element("Parameters");
            switch (operation)
            {
                case "Login":
                    // token is passed by ref so that Login and Logout hand the new session value
                    // back to the caller, which names the signed-in user on later calls. A failed
                    // login leaves token null and answers an empty entity list.
                    token = users.Login(Json.Get(p, "userName"), Json.Get(p, "password"));
                    if (token == null) return Entities(new XElement[0]);
                    return Entities(new[] { users.UserEntity(users.NameOf(token)) });
                case "Logout":
                    users.Logout(token);
                    // An empty token, not null, goes back after Logout, and the user entity
                    // answered is that of nobody.
                    token = "";
                    return Entities(new[] { users.UserEntity(null) });
                case "GetUser":
                    return Entities(new[] { users.UserEntity(user) });
                case "CreateUser":
                    // The account's fields come inside the user object, and the password comes as
                    // a separate parameter; data is null when p is.
                    var data = p == null ? null : p.Element("user");
                    string status = users.Create(Json.Get(data, "UserName"), Json.Get(p, "password"), Json.Get(data, "Email"), Json.Get(data, "FriendlyName"),
                        Json.Get(data, "Question"), Json.Get(data, "Answer"));
                    // Users.Create answers the name of a CreateUserStatus member, which goes back
                    // as its number in the enum below: DuplicateUserName gives 6. A name the enum
                    // lacks makes Enum.Parse throw.
                    return Json.Object("root", Json.Number("Value", Convert.ToInt64(Enum.Parse(typeof(CreateUserStatus), status))));
                case "SubmitChanges":
                    return Submit(request.Element("ChangeSet"), user);
                case "GetFavarites":
                    // The user's favourites, with the Products they name (the client's Favarite.Product finds them loaded).
                    var favarites = store.All("Favarite").Where(f => user != null && Is(f, "UserName", user)).ToList();
                    var ids = favarites.Select(f => Json.Get(f, "ID")).ToList();
                    // Favourites come newest first by CreateTime.
                    var answer = Entities(Newest(favarites, "CreateTime"));
                    // Each Product is copied, renamed Entity and wrapped in an item that names its
                    // EntityType, so the element held by the store keeps its own name.
                    answer.Add(Json.Array("IncludedEntities", store.All("Product").Where(x => ids.Contains(Json.Get(x, "ID")))
                        .Select(x => Json.Object("item", Json.Str("EntityType", "Product"), new XElement(x) { Name = "Entity" }))));
                    return answer;
                case "GetUsersResourceShares":
                    // Only ProductDomainService answers in this shape. From any other service the
                    // name falls through to Query, which lists the shares the user made rather
                    // than those made to them.
                    if (!service.EndsWith("ProductDomainService")) goto default;
                    // View_UsersResourceShare: those who share with the user, for the friends' list.
                    return Entities(store.All("UsersResourceShare").Where(s => user != null && Is(s, "ToUserName", user) && Json.Get(s, "IsRefused") != "true")
                        .Select(s => Json.Object("item", Json.Number("ID", Json.GetInt(s, "ID") ?? 0), Json.Bool("IsShareMold", Json.Get(s, "IsShareMold") == "true"),
                            Json.Bool("IsShareResource", Json.Get(s, "IsShareResource") == "true"), Json.Str("ToUserName", Json.Get(s, "ToUserName")),
                            Json.Str("UserName", Json.Get(s, "UserName")))));
                default:
                    return Entities(Query(operation, p, user));
            }
        }

        /// <summary>
        /// The member order fixes the numbers the client gets, from Success as 0 to Failure as 8,
        /// so moving a member changes them.
        /// </summary>
        enum CreateUserStatus { Success, InvalidUserName, InvalidPassword, InvalidQuestion, InvalidAnswer, InvalidEmail, DuplicateUserName, DuplicateEmail, Failure }

        static XElement Entities(IEnumerable<XElement> items)
        {
            // Each entity is copied before it is renamed, so the store's elements keep their
            // names. TotalCount is the whole count, because no paging is done here.
            var list = items.Select(i => new XElement(i) { Name = "item" }).ToList();
            return Json.Object("root", Json.Array("Entities", list), Json.Number("TotalCount", list.Count));
        }

        static string Param(XElement p, string name)
        {
            var e = p == null ? null : p.Element(name);
            // A parameter sent as an object stands for its UserName member; any other parameter is
            // read as a plain value.
            if (e != null && (string)e.Attribute("type") == "object") return Json.Get(e, "UserName");
            return Json.Get(p, name);
        }

        /// <summary>
        /// Compares without regard to case, and two nulls count as equal. That is why the queries
        /// that must find nothing for a signed-out user test user != null first.
        /// </summary>
        static bool Is(XElement item, string member, string value) { return string.Equals(Json.Get(item, member), value, StringComparison.OrdinalIgnoreCase); }

        static bool HasKeyword(XElement item, string keyword, params string[] members)
        {
            // An empty or blank keyword matches everything. Otherwise the trimmed keyword must
            // occur, in any case, inside at least one of the members, and a missing member counts
            // as empty. Example: " red " matches a Title of "Dark Red Rose".
            if (string.IsNullOrWhiteSpace(keyword)) return true;
            return members.Any(m => (Json.Get(item, m) ?? "").IndexOf(keyword.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>A ResourceTypeEnum filter: none or AllResource (10) takes all, ImageandVector (9) images and vectors.</summary>
        static bool HasType(XElement item, string type)
        {
            if (string.IsNullOrEmpty(type) || type == "10") return true;
            // DataType is read first, and ResourceType only where DataType is missing. With type 9
            // an item of type 1 or 2 passes; any other filter must equal the item's type exactly.
            string t = Json.Get(item, "DataType") ?? Json.Get(item, "ResourceType");
            return type == "9" ? t == "1" || t == "2" : t == type;
        }

        static IEnumerable<XElement> Newest(IEnumerable<XElement> items, string member)
        {
            // Dates are read with Json.ReadDate; OrderByDescending keeps the incoming order among
            // equal dates.
            return items.OrderByDescending(i => Json.ReadDate(Json.Get(i, member)));
        }

        /// <summary>The names of those who share with the user and whose share the user has not refused.</summary>
        List<string> Friends(string user)
        {
            // The user is matched as recipient (ToUserName) and the sharer's UserName is returned;
            // a sharer with several shares appears once for each.
            return store.All("UsersResourceShare").Where(s => Is(s, "ToUserName", user) && Json.Get(s, "IsRefused") != "true")
                .Select(s => Json.Get(s, "UserName")).ToList();
        }

        IEnumerable<string> FriendsOf(string user, string friend)
        {
            var friends = Friends(user);
            // A friend who is among these names narrows the list to that one name; a missing or
            // unknown friend gives all of them. Example: friends [ann, bob] with friend "BOB" give
            // [BOB], and with friend "eve" they give [ann, bob].
            return friends.Contains(friend, StringComparer.OrdinalIgnoreCase) ? new[] { friend } : friends;
        }

        IEnumerable<XElement> Products(XElement p, IEnumerable<XElement> products)
        {
            // The filters stack lazily on one sequence. A class of -1, or none, leaves that filter
            // off.
            string bclass = Param(p, "bclassid"), sclass = Param(p, "sclassid"), business = Param(p, "businessid"), color = Param(p, "color");
            var result = products.Where(x => HasKeyword(x, Param(p, "keyword"), "Title", "KeyWords", "Description"));
            if (!string.IsNullOrEmpty(bclass) && bclass != "-1")
            {
                // bclassid is matched against CategoryID. The product classes under it are listed
                // once, here, and a product passes if its class is one of them.
                var classes = store.All("ProductClass").Where(c => Json.Get(c, "CategoryID") == bclass).Select(c => Json.Get(c, "ProductClassID")).ToList();
                result = result.Where(x => classes.Contains(Json.Get(x, "ProductClassID")));
            }
            if (!string.IsNullOrEmpty(sclass) && sclass != "-1") result = result.Where(x => Json.Get(x, "ProductClassID") == sclass);
            // GetInt gives a nullable number, and a null compares false, so a missing businessid
            // or color applies no filter. Color 0 still filters; businessid 0 does not.
            if (Json.GetInt(p, "businessid") > 0) result = result.Where(x => Json.Get(x, "BusinessClassID") == business);
            if (Json.GetInt(p, "color") >= 0) result = result.Where(x => Json.Get(x, "Color") == color);
            // ord 1 sorts by Hits, with a missing count read as 0. Any other ord gives newest
            // first by CreatTime.
            if (Param(p, "ord") == "1") return result.OrderByDescending(x => Json.GetInt(x, "Hits") ?? 0);
            return Newest(result, "CreatTime");
        }

        IEnumerable<XElement> Query(string operation, XElement p, string user)
        {
            switch (operation)
            {
                // ProductService
                case "GetProducts":
                    // Everyone sees only products whose ShareStatus is one of the Public values.
                    return Products(p, store.All("Product").Where(x => Public.Contains(Json.Get(x, "ShareStatus"))));
                case "GetMyProducts":
                    // Products whose ShareStatus is 5 are left out of the owner's own list as well
                    // as out of friends' lists.
                    return Products(p, store.All("Product").Where(x => user != null && Is(x, "UserName", user) && Json.Get(x, "ShareStatus") != "5"));
                case "GetFriendProducts":
                    // When nobody is signed in, owners is empty and nothing matches.
                    var owners = user == null ? new string[0] : FriendsOf(user, Param(p, "friend")).ToArray();
                    return Products(p, store.All("Product").Where(x => owners.Contains(Json.Get(x, "UserName"), StringComparer.OrdinalIgnoreCase) && Json.Get(x, "ShareStatus") != "5"));
                case "GetFavariteByID":
                    return store.All("Favarite").Where(f => Is(f, "UserName", user) && Json.Get(f, "ID") == Param(p, "id"));
                case "GetProductOnyByID":
                    return store.All("Product").Where(x => Json.Get(x, "ID") == Param(p, "id"));
                case "GetProductByFileID":
                    // Both spellings of the file id parameter are accepted, and fileId is tried
                    // first.
                    return store.All("Product").Where(x => Is(x, "FileID", Param(p, "fileId") ?? Param(p, "fileid")));
                case "GetPsds":
                    return Newest(store.All("UploadPSD").Where(x => Is(x, "UserName", user)), "CreateTime");
                // ResourceService
                case "GetMyResourceDatas":
                    // Resources sort by CreatTime, the same member name products use, while
                    // favourites and PSDs sort by CreateTime.
                    return Newest(store.All("ResourceData").Where(x => user != null && Is(x, "UserName", user) && HasType(x, Param(p, "type"))
                        && HasKeyword(x, Param(p, "keyword"), "Title", "KeyWords", "Description")), "CreatTime");
                case "GetSharedResourceDatas":
                    return Newest(store.All("ResourceData").Where(x => Public.Contains(Json.Get(x, "SharedStatus")) && HasType(x, Param(p, "type"))
                        && HasKeyword(x, Param(p, "keyword"), "Title", "KeyWords", "Description")), "CreatTime");
                case "GetFriendResourceDatas":
                    var friends = user == null ? new string[0] : FriendsOf(user, Param(p, "friend")).ToArray();
                    return Newest(store.All("ResourceData").Where(x => friends.Contains(Json.Get(x, "UserName"), StringComparer.OrdinalIgnoreCase)
                        && HasType(x, Param(p, "type")) && HasKeyword(x, Param(p, "keyword"), "Title", "KeyWords", "Description")), "CreatTime");
                case "GetUserFavarites":
                    return Newest(store.All("UserFavarite").Where(x => Is(x, "UserName", user) && HasType(x, Param(p, "type"))), "CreateTime");
                case "GetUserFavarityByID":
                    // id is tried first, then resourceId.
                    return store.All("UserFavarite").Where(x => Is(x, "UserName", user) && Json.Get(x, "ResourceId") == (Param(p, "id") ?? Param(p, "resourceId")));
                case "GetUsersResourceShares":
                    return store.All("UsersResourceShare").Where(x => Is(x, "UserName", user));
                case "GetUsersResourceSharesToMe":
                    return store.All("UsersResourceShare").Where(x => Is(x, "ToUserName", user));
                case "GetFontDuizhaos":
                    return store.All("FontDuizhao");
                case "GetFontClasses":
                    return store.All("FontClass");
                // QRCodeService
                case "GetCurrentQRICOes":
                    // QR icons and pay history are keyed by the user's UserID rather than the
                    // name. If Users can't find the user, the id is null and nothing matches.
                    string id = Json.Get(users.Find(user), "UserID");
                    return store.All("QRICO").Where(x => id != null && Is(x, "UserID", id));
                // PayHistoryService
                case "GetUserEXT":
                    return store.All("UserEXT").Where(x => Is(x, "UserName", user));
                case "GetPayHistory":
                    string uid = Json.Get(users.Find(user), "UserID");
                    // Only orders whose Paid is true are listed.
                    return Newest(store.All("MoneyOrderTemp").Where(x => uid != null && Is(x, "UserID", uid) && Json.Get(x, "Paid") == "true"), "CreateTime");
                // UserRegistrationService
                case "GetUsers":
                    // Always answers an empty list.
                    return new XElement[0];
                default:
                    // Any other operation name fails the whole call.
                    throw new InvalidOperationException("The domain service has no operation " + operation + ".");
            }
        }

        XElement Submit(XElement changeSet, string user)
        {
            // Every change needs a signed-in user; with none, nothing is applied.
            if (user == null) throw new UnauthorizedAccessException("Sign in first.");
            var answer = Json.Array("ChangeSet");
            foreach (var entry in changeSet == null ? new XElement[0] : changeSet.Elements("item"))
            {
                string type = Json.Get(entry, "EntityType"), operation = Json.Get(entry, "Operation");
                var entity = entry.Element("Entity");
                var original = entry.Element("OriginalEntity");
                // An OriginalEntity sent as JSON null counts as no original.
                if (original != null && (string)original.Attribute("type") == "null") original = null;
                // What the user changes is the user's own: a new entity is theirs, another's entity stays as it is.
                var owner = original ?? entity;
                // For anything but an insert, the original's UserName is checked if there is an
                // original, and otherwise the entity's. An entity without a UserName member is not
                // checked at all. The recipient of a UsersResourceShare may also change it.
                if (operation != "Insert" && owner.Element("UserName") != null && !Is(owner, "UserName", user)
                    && !(type == "UsersResourceShare" && Is(owner, "ToUserName", user)))
                    throw new UnauthorizedAccessException("The " + type + " is another user's.");
                // An inserted entity that carries an empty UserName gets the signed-in user's
                // name; one without that member gets none.
                if (operation == "Insert" && entity.Element("UserName") != null && string.IsNullOrEmpty(Json.Get(entity, "UserName")))
                    Json.Set(entity, Json.Str("UserName", user));
                // Entries are applied one by one, in order. When a later entry is refused, the
                // earlier ones have already reached the store, but no answer is sent.
                var stored = store.Apply(type, operation, entity, original);
                // Each answer item carries the client's Id for the entry (0 if it sent none)
                // beside the entity as stored.
                answer.Add(Json.Object("item", Json.Number("Id", Json.GetInt(entry, "Id") ?? 0), stored));
            }
            return Json.Object("root", answer);
        }
    }
}
