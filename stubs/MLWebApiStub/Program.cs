/*
 * Stub: a small working replacement of the ML web API, which can't be had here.
 * mono MLWebApiStub.exe [port] [consumer key] [consumer secret] listens on http://localhost:<port>/
 * (default 5090, example-key, example-secret). It checks the WSSE digest and Created time (UTC,
 * within 5 minutes) of api/user/autoregist and api/user/autoupdate and the OAuth 1.0 HMAC-SHA1
 * signature of every other call, keeps its users and tokens in memory, gives each new user one
 * login info (sid 1000 + n) with goods 1 to 3 and their transaction details, and answers XML, or
 * MLErrorInfo with an error code; a bad signature or an unknown token answers 401.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace MLWebApiStub
{
    public static class Program
    {
        private class User
        {
            public string Id, Password;
            public int LoginInfoSid;
            public HashSet<int> Goods = new HashSet<int> { 1, 2, 3 };
        }

        private class Failure : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public Failure(int status, string code) { Status = status; Code = code; }
        }

        private static readonly string[,] Services =
        {
            // indcd, comcd, bracd, svccd, name
            { "01", "100", "10", "S1", "Accounts receivable" },
            { "01", "100", "20", "S2", "Payroll" },
            { "02", "200", "10", "S3", "Tax return" },
        };

        private static readonly string[,] Accounts =
        {
            // indcd, bank, branch, number
            { "01", "First Bank", "Main", "1234567" },
            { "01", "Second Bank", "East", "7654321" },
            { "02", "Credit Union", "West", "5550001" },
        };

        private static readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private static readonly Dictionary<string, KeyValuePair<string, User>> tokens = new Dictionary<string, KeyValuePair<string, User>>();
        private static string consumerKey, consumerSecret;
        private static int registered;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5090;
            Start(port, args.Length > 1 ? args[1] : "example-key", args.Length > 2 ? args[2] : "example-secret");
            Console.WriteLine("ML web API stub listening on http://localhost:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts listening and serves requests on a background thread.</summary>
        public static HttpListener Start(int port, string key, string secret)
        {
            consumerKey = key;
            consumerSecret = secret;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    int status = 200;
                    string answer;
                    try
                    {
                        lock (users) { answer = Handle(context.Request); }
                    }
                    catch (Failure f)
                    {
                        status = f.Status;
                        answer = "<MLErrorInfo><errorCode>" + f.Code + "</errorCode></MLErrorInfo>";
                    }
                    catch (Exception ex)
                    {
                        status = 500;
                        answer = "<MLErrorInfo><errorCode>PD00500</errorCode></MLErrorInfo>";
                        Console.WriteLine(ex.Message);
                    }
                    Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status);
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/xml; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Handle(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath;
            int q = req.RawUrl.IndexOf('?');
            NameValueCollection prm = HttpUtility.ParseQueryString(q < 0 ? "" : req.RawUrl.Substring(q + 1), Encoding.UTF8);
            prm.Add(HttpUtility.ParseQueryString(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd(), Encoding.UTF8));

            if (path == "/api/user/autoregist" || path == "/api/user/autoupdate")
            {
                CheckWsse(req.Headers["X-WSSE"]);
                if (string.IsNullOrEmpty(prm["userid"]))
                {
                    throw new Failure(400, "PD22001");
                }
                User found;
                users.TryGetValue(prm["userid"], out found);
                if (path == "/api/user/autoregist")
                {
                    if (string.IsNullOrEmpty(prm["password"])) throw new Failure(400, "PD22001");
                    if (found != null) throw new Failure(400, "PD22004");
                    users[prm["userid"]] = new User { Id = prm["userid"], Password = prm["password"], LoginInfoSid = 1000 + ++registered };
                    return "<MLUserInfo><userInfo><userid>" + Xml(prm["userid"]) + "</userid></userInfo></MLUserInfo>";
                }
                if (string.IsNullOrEmpty(prm["newpass"])) throw new Failure(400, "PD22001");
                if (found == null || found.Password != prm["oldpass"]) throw new Failure(400, "PD22002");
                found.Password = prm["newpass"];
                return "<MLUpdUserInfo><userInfo><userid>" + Xml(found.Id) + "</userid></userInfo></MLUpdUserInfo>";
            }

            User user = CheckOAuth(req, prm);
            if (user == null && path != "/oauth/access_token")
            {
                throw new Failure(401, "PD00401");
            }
            switch (path)
            {
                case "/oauth/access_token":
                    User login;
                    if (prm["x_auth_mode"] != "client_auth" || !users.TryGetValue(prm["x_auth_username"] ?? "", out login) || login.Password != prm["x_auth_password"])
                    {
                        throw new Failure(400, "PD00101");
                    }
                    string token = NewSecret(), secret = NewSecret();
                    tokens[token] = new KeyValuePair<string, User>(secret, login);
                    return "oauth_token=" + token + "&oauth_token_secret=" + secret + "&muid=" + login.LoginInfoSid
                        + "&domainid=1&expiretime=" + DateTime.Now.AddHours(1).ToString("yyyyMMddHHmmss");
                case "/api/user/delete":
                    users.Remove(user.Id);
                    foreach (string old in tokens.Where(t => t.Value.Value == user).Select(t => t.Key).ToList())
                    {
                        tokens.Remove(old);
                    }
                    return "<result>deleted</result>";
                case "/api/sechash/refer":
                    using (var sha = SHA256.Create())
                    {
                        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(consumerSecret + "/" + user.Id + "/" + user.Password));
                        return "<MLHashInfo><sechash>" + BitConverter.ToString(hash).Replace("-", "") + "</sechash></MLHashInfo>";
                    }
                case "/api/search/service":
                    if (!string.IsNullOrEmpty(prm["indcd"]) && !Enumerable.Range(0, Services.GetLength(0)).Any(i => Services[i, 0] == prm["indcd"]))
                    {
                        throw new Failure(400, "PD00501");
                    }
                    return Rows("services", "service", Services, new[] { "indcd", "comcd", "bracd", "svccd", "name" }, prm, "PD00502");
                case "/api/account/list":
                    return Rows("accounts", "account", Accounts, new[] { "indcd", "bank", "branch", "number" }, prm, "PD10101");
                case "/api/goods/delete":
                    int sid = int.Parse(prm["logininfosid"]), gdsid = int.Parse(prm["gdsid"]);
                    if (sid <= 0) throw new Failure(400, "PD10701");
                    if (sid != user.LoginInfoSid) throw new Failure(400, "PD10702");
                    if (gdsid <= 0) throw new Failure(400, "PD10703");
                    if (!user.Goods.Remove(gdsid)) throw new Failure(400, "PD10709");
                    return "<result>deleted</result>";
                case "/api/meisai/list":
                    return Meisai(user, prm);
            }
            throw new Failure(404, "PD00404");
        }

        /// <summary>Each remaining goods of the user has one detail on 2026-12-(10 + goods id), settled the month after.</summary>
        private static string Meisai(User user, NameValueCollection prm)
        {
            if (prm["logininfosid"] != null && prm["logininfosid"] != user.LoginInfoSid.ToString()) throw new Failure(400, "PD10201");
            if (prm["gdsid"] != null && !user.Goods.Contains(int.Parse(prm["gdsid"]))) throw new Failure(400, "PD10203");
            var xml = new StringBuilder("<meisai>");
            foreach (int g in user.Goods.OrderBy(g => g))
            {
                int date = 20261210 + g, settledate = 20270110 + g, kind = g % 2 + 1;
                if ((prm["gdsid"] == null || prm["gdsid"] == g.ToString()) && (prm["startdate"] == null || date >= int.Parse(prm["startdate"]))
                    && (prm["enddate"] == null || date <= int.Parse(prm["enddate"])) && (prm["transkind"] == null || prm["transkind"] == kind.ToString())
                    && (prm["settledate"] == null || prm["settledate"] == settledate.ToString()) && (prm["settlemonth"] == null || prm["settlemonth"] == string.Format("{0}年{1}月分", settledate / 10000, settledate / 100 % 100)))
                {
                    xml.AppendFormat("<item logininfosid=\"{0}\" gdsid=\"{1}\" date=\"{2}\" transkind=\"{3}\" settledate=\"{4}\" amount=\"{5}\">Goods {1} — December</item>",
                        user.LoginInfoSid, g, date, kind, settledate, g * 1000);
                }
            }
            if (!xml.ToString().Contains("<item")) throw new Failure(400, "PD10202");
            return xml.Append("</meisai>").ToString();
        }

        /// <summary>Rows of table whose columns named in the request equal the request's values.</summary>
        private static string Rows(string root, string element, string[,] table, string[] columns, NameValueCollection prm, string noData)
        {
            var xml = new StringBuilder("<" + root + ">");
            int found = 0;
            for (int i = 0; i < table.GetLength(0); i++)
            {
                if (Enumerable.Range(0, columns.Length).All(c => string.IsNullOrEmpty(prm[columns[c]]) || prm[columns[c]] == table[i, c]))
                {
                    found++;
                    xml.Append("<" + element);
                    for (int c = 0; c < columns.Length; c++)
                    {
                        xml.AppendFormat(" {0}=\"{1}\"", columns[c], Xml(table[i, c]));
                    }
                    xml.Append(" />");
                }
            }
            if (found == 0) throw new Failure(400, noData);
            return xml.Append("</" + root + ">").ToString();
        }

        /// <summary>
        /// PasswordDigest must be Base64(SHA1(nonce + Created + consumer secret)) for this consumer key, and
        /// Created ("yyyy-MM-dd HH:mm:ssZ", UTC) within 5 minutes of now.
        /// </summary>
        private static void CheckWsse(string header)
        {
            var fields = (header ?? "").Replace("UsernameToken ", "").Split(new[] { ", " }, StringSplitOptions.None)
                .Select(f => f.Split(new[] { '=' }, 2)).Where(f => f.Length == 2).ToDictionary(f => f[0], f => f[1]);
            string user, digest, created, nonce;
            if (!fields.TryGetValue("Username", out user) || !fields.TryGetValue("PasswordDigest", out digest)
                || !fields.TryGetValue("Created", out created) || !fields.TryGetValue("Nonce", out nonce) || user != consumerKey)
            {
                throw new Failure(401, "PD00401");
            }
            DateTime at;
            if (!DateTime.TryParseExact(created, "u", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out at)
                || Math.Abs((DateTime.UtcNow - at).TotalMinutes) > 5)
            {
                throw new Failure(401, "PD00401");
            }
            using (var sha1 = SHA1.Create())
            {
                string raw = Encoding.UTF8.GetString(Convert.FromBase64String(nonce)) + created + consumerSecret;
                if (Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(raw))) != digest) throw new Failure(401, "PD00401");
            }
        }

        /// <summary>
        /// Rebuilds the signature base string from the method, URL and every parameter (OAuth header,
        /// query and body, sorted by name) and compares its HMAC-SHA1 under the consumer and token secrets.
        /// Returns the token's user, or null for a call without a token.
        /// </summary>
        private static User CheckOAuth(HttpListenerRequest req, NameValueCollection prm)
        {
            var signed = new SortedDictionary<string, string>(StringComparer.Ordinal);
            string signature = null;
            string header = req.Headers["Authorization"] ?? "";
            if (!header.StartsWith("OAuth ")) throw new Failure(401, "PD00401");
            foreach (string field in header.Substring(6).Split(','))
            {
                string[] kv = field.Split(new[] { '=' }, 2);
                string value = Uri.UnescapeDataString(kv[1].Trim('"'));
                if (kv[0] == "oauth_signature") signature = value; else signed[kv[0]] = value;
            }
            foreach (string key in prm.AllKeys)
            {
                signed[key] = prm[key];
            }
            KeyValuePair<string, User> token = new KeyValuePair<string, User>("", null);
            if (signed.ContainsKey("oauth_token") && !tokens.TryGetValue(signed["oauth_token"], out token)) throw new Failure(401, "PD00401");
            if (!signed.ContainsKey("oauth_consumer_key") || signed["oauth_consumer_key"] != consumerKey) throw new Failure(401, "PD00401");

            string text = req.HttpMethod + "&" + Uri.EscapeDataString(req.Url.GetLeftPart(UriPartial.Path)) + "&"
                + Uri.EscapeDataString(string.Join("&", signed.Select(p => p.Key + "=" + p.Value)));
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(consumerSecret + "&" + token.Key)))
            {
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))) != signature) throw new Failure(401, "PD00401");
            }
            return token.Value;
        }

        private static string NewSecret()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Xml(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
