// Part of the stand-in for the site's servers: the accounts behind sign-in, kept in <data folder>/users.json
// (passwords only as salted SHA-256 hashes), and the signed-in sessions (a cookie names one; the site's "token" cookie,
// which its web APIs take in a Token header, names the same).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace ValriLia.Server
{
    class Users
    {
        public const string Cookie = "ValriLiaAuth";
        readonly string file;
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public Users(string dataFolder) { file = Path.Combine(dataFolder, "users.json"); }

        /// <summary>The cookies that name a session (empty: none), for the site's pages and for its web APIs.</summary>
        public static void GiveSession(System.Net.HttpListenerResponse response, string token)
        {
            response.Headers.Add("Set-Cookie", Cookie + "=" + token + "; path=/");
            response.Headers.Add("Set-Cookie", "token=" + token + "; path=/");
        }

        List<XElement> All()
        {
            if (!File.Exists(file)) return new List<XElement>();
            return Json.Parse(File.ReadAllText(file)).Elements("item").ToList();
        }

        void Save(List<XElement> users) { File.WriteAllText(file, Json.Write(Json.Array("root", users))); }

        public XElement Find(string userName)
        {
            return userName == null ? null : All().FirstOrDefault(u => string.Equals(Json.Get(u, "UserName"), userName, StringComparison.OrdinalIgnoreCase));
        }

        static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }

        /// <summary>Registers an account; answers a CreateUserStatus value's name.</summary>
        public string Create(string userName, string password, string email, string friendlyName, string question, string answer)
        {
            if (string.IsNullOrWhiteSpace(userName)) return "InvalidUserName";
            if (string.IsNullOrEmpty(password) || password.Length < 6) return "InvalidPassword";
            var users = All();
            if (users.Any(u => string.Equals(Json.Get(u, "UserName"), userName, StringComparison.OrdinalIgnoreCase))) return "DuplicateUserName";
            if (!string.IsNullOrEmpty(email) && users.Any(u => string.Equals(Json.Get(u, "Email"), email, StringComparison.OrdinalIgnoreCase))) return "DuplicateEmail";
            string salt = Guid.NewGuid().ToString("N");
            users.Add(new XElement("item", new XAttribute("type", "object"),
                Json.Str("UserName", userName), Json.Str("Email", email), Json.Str("FriendlyName", friendlyName),
                Json.Str("Question", question), Json.Str("Answer", answer),
                Json.Str("UserID", Guid.NewGuid().ToString()), Json.Str("Salt", salt), Json.Str("Hash", Hash(salt, password)),
                Json.Bool("Paid", false)));
            Save(users);
            return "Success";
        }

        /// <summary>Checks the password and opens a session; null when the name or password is wrong.</summary>
        public string Login(string userName, string password)
        {
            var user = Find(userName);
            if (user == null || Hash(Json.Get(user, "Salt"), password ?? "") != Json.Get(user, "Hash")) return null;
            string token = Guid.NewGuid().ToString("N");
            lock (sessions) sessions[token] = Json.Get(user, "UserName");
            return token;
        }

        /// <summary>Opens a session for a registered user whose sign-in another page checked (a bound ticket); null for no such user.</summary>
        public string Session(string userName)
        {
            var user = Find(userName);
            if (user == null) return null;
            string token = Guid.NewGuid().ToString("N");
            lock (sessions) sessions[token] = Json.Get(user, "UserName");
            return token;
        }

        public void Logout(string token) { if (token != null) lock (sessions) sessions.Remove(token); }

        public string NameOf(string token)
        {
            string name;
            lock (sessions) return token != null && sessions.TryGetValue(token, out name) ? name : null;
        }

        public bool IsPaid(string userName) { return Json.Get(Find(userName), "Paid") == "true"; }

        public void SetPaid(string userName, bool paid)
        {
            var users = All();
            var user = users.FirstOrDefault(u => string.Equals(Json.Get(u, "UserName"), userName, StringComparison.OrdinalIgnoreCase));
            if (user == null) throw new ArgumentException("No user " + userName + " is registered.");
            Json.Set(user, Json.Bool("Paid", paid));
            Save(users);
        }

        /// <summary>The User entity the client reads (its [DataMember]s); an anonymous one when nobody is signed in.</summary>
        public XElement UserEntity(string userName)
        {
            var user = Find(userName);
            return Json.Object("item", Json.Str("Name", user == null ? "" : Json.Get(user, "UserName")),
                Json.Str("FriendlyName", Json.Get(user, "FriendlyName")), Json.Number("Gain", 0),
                Json.Str("QQ", null), Json.Array("Roles"), Json.Str("WangWang", null));
        }
    }
}
