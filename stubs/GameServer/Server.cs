// Stand-in for the game's backend (config discovery, authentication, user state, purchase verification and the CDN): a small HTTP server on 127.0.0.1 that keeps its users in a file across launches ($GAME_SERVER_DATA_PATH).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using DamienG.Security.Cryptography;

namespace GameServer
{
    // Endpoints (paths of src/Assets/Scripts/Social/Protocol/Protocol.cs):
    //   GET  /                                            connection check
    //   GET  /gcs/config/cxhr/<platform_version>/<landscape>  config: {server, cdnRoot, dictionaryFilePath, stageFilePath, commonFilePath}
    //   POST /authenticate/google | /authenticate/facebook | /authenticate/ios
    //   POST /userstate, POST /authenticate/resolve, GET /userstate?hwLoginToken=
    //   POST /verifypurchase/android | /verifypurchase/ios  (always refused: result "BAD")
    //   GET  /cdn/<Tag>/meta.json, GET /cdn/<Tag>/files/<path>  (Common: <content>/DB, Stages: <content>/Levels, Database: <content>/DB/Tables)
    public static class Server
    {
        public const string CDN_META_FILE = "meta.json";
        public const string REFUSED_PURCHASE_RESULT = "BAD";
        public const string DATA_PATH_VARIABLE = "GAME_SERVER_DATA_PATH";

        private static readonly object s_lock = new object();
        private static HttpListener s_listener;
        private static Thread s_thread;
        private static string s_baseUrl;
        private static string s_contentRoot;
        private static string s_dataPath;

        private static readonly Dictionary<string, User> s_users = new Dictionary<string, User>();
        private static readonly Dictionary<string, string> s_identities = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_tokens = new Dictionary<string, string>();
        private static readonly List<Request> s_requests = new List<Request>();
        private static int s_nextUserId = 1;
        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonSerializerOptions s_fileOptions = new JsonSerializerOptions { IncludeFields = true, Encoder = s_jsonOptions.Encoder };

        public static int desiredAutoSynchronizationPeriodInSec = 60;

        public class Request
        {
            public string method;
            public string path;
            public Dictionary<string, string> form;
            public int status;

            public override string ToString()
            {
                return method + " " + path + " -> " + status;
            }
        }

        private class User
        {
            public string id;
            public string userState;
            public string countryCode;
            public string conflictingUserId;
            public List<string> identities = new List<string>();
        }

        // What the server keeps across launches.
        private class Store
        {
            public Dictionary<string, User> users;
            public Dictionary<string, string> identities;
            public Dictionary<string, string> tokens;
            public int nextUserId;
        }

        public static string baseUrl
        {
            get { lock (s_lock) { return s_baseUrl; } }
        }

        public static bool isRunning
        {
            get { lock (s_lock) { return s_listener != null; } }
        }

        /// <summary>Folder the CDN content is served from (AppContext.BaseDirectory/Resources unless Start was given another).</summary>
        public static string contentRoot
        {
            get { lock (s_lock) { return s_contentRoot; } }
        }

        /// <summary>File the users, their accounts and sign-in tokens are kept in: $GAME_SERVER_DATA_PATH, else GameServer/users.json under the user's local application data folder.</summary>
        public static string dataPath
        {
            get
            {
                lock (s_lock)
                {
                    return s_dataPath ?? (s_dataPath = Environment.GetEnvironmentVariable(DATA_PATH_VARIABLE)
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameServer", "users.json"));
                }
            }
        }

        /// <summary>Starts the server on a free port of 127.0.0.1 (once; a second call returns the same URL) and returns its base URL, e.g. "http://127.0.0.1:41234".</summary>
        public static string Start(string contentRoot = null)
        {
            lock (s_lock)
            {
                s_contentRoot = Path.GetFullPath(contentRoot ?? Path.Combine(AppContext.BaseDirectory, "Resources"));
                if (s_listener != null)
                {
                    return s_baseUrl;
                }

                Exception last = null;
                for (int attempt = 0; attempt < 10; attempt++)
                {
                    int port = GetFreePort();
                    var listener = new HttpListener();
                    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    try
                    {
                        listener.Start();
                    }
                    catch (HttpListenerException e)
                    {
                        last = e;
                        listener.Close();
                        continue;
                    }
                    s_listener = listener;
                    s_baseUrl = "http://127.0.0.1:" + port;
                    Load();
                    s_thread = new Thread(() => Listen(listener)) { IsBackground = true, Name = "GameServer" };
                    s_thread.Start();
                    Log("started at " + s_baseUrl + ", content from " + s_contentRoot + ", users in " + dataPath);
                    return s_baseUrl;
                }
                throw new InvalidOperationException("GameServer: no free port on 127.0.0.1", last);
            }
        }

        public static void Stop()
        {
            HttpListener listener;
            lock (s_lock)
            {
                listener = s_listener;
                s_listener = null;
                s_baseUrl = null;
            }
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                Log("stopped");
            }
        }

        /// <summary>Forgets every user, token and recorded request.</summary>
        public static void Reset()
        {
            lock (s_lock)
            {
                s_users.Clear();
                s_identities.Clear();
                s_tokens.Clear();
                s_requests.Clear();
                s_nextUserId = 1;
                Save();
            }
        }

        private static void Load()
        {
            s_users.Clear();
            s_identities.Clear();
            s_tokens.Clear();
            s_nextUserId = 1;
            if (!File.Exists(dataPath))
            {
                return;
            }
            Store store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataPath), s_fileOptions);
            foreach (KeyValuePair<string, User> pair in store.users)
            {
                s_users[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, string> pair in store.identities)
            {
                s_identities[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, string> pair in store.tokens)
            {
                s_tokens[pair.Key] = pair.Value;
            }
            s_nextUserId = store.nextUserId;
        }

        // Written whole after each change (under s_lock), through a temporary file.
        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataPath)));
            string temp = dataPath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(new Store { users = s_users, identities = s_identities, tokens = s_tokens, nextUserId = s_nextUserId }, s_fileOptions));
            File.Move(temp, dataPath, true);
        }

        public static List<Request> GetRequests()
        {
            lock (s_lock)
            {
                return new List<Request>(s_requests);
            }
        }

        /// <summary>Stored state of the user a social account (network "google" or "facebook", its player id) signs in to; null if none.</summary>
        public static string GetUserState(string network, string socialId)
        {
            lock (s_lock)
            {
                string userId;
                User user;
                if (s_identities.TryGetValue(Identity(network, socialId), out userId) && s_users.TryGetValue(userId, out user))
                {
                    return user.userState;
                }
                return null;
            }
        }

        /// <summary>Sets the stored state of the user of a social account, creating that user if the account is new; returns its user id.</summary>
        public static string SetUserState(string network, string socialId, string userState)
        {
            lock (s_lock)
            {
                User user = FindOrCreateUser(Identity(network, socialId), null);
                user.userState = userState;
                Save();
                return user.id;
            }
        }

        private static string Identity(string network, string socialId)
        {
            return network + ":" + socialId;
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void Log(string message)
        {
            Console.WriteLine("[GameServer] " + message);
        }

        private static void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = new Request { method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath, form = new Dictionary<string, string>() };
            byte[] body;
            string contentType = "application/json; charset=utf-8";
            try
            {
                foreach (KeyValuePair<string, string> pair in ParseQuery(context.Request.Url.Query))
                {
                    request.form[pair.Key] = pair.Value;
                }
                if (context.Request.HasEntityBody)
                {
                    string text;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    foreach (KeyValuePair<string, string> pair in ParseQuery(text))
                    {
                        request.form[pair.Key] = pair.Value;
                    }
                }
                body = Route(request, ref contentType);
            }
            catch (Exception e)
            {
                request.status = 500;
                body = Encoding.UTF8.GetBytes(Json(new Dictionary<string, object> { { "error", e.Message } }));
            }

            lock (s_lock)
            {
                s_requests.Add(request);
            }
            Log(request.ToString());

            try
            {
                context.Response.StatusCode = request.status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.OutputStream.Close();
            }
            catch (Exception)
            {
            }
        }

        private static byte[] Route(Request request, ref string contentType)
        {
            string path = request.path.TrimEnd('/');
            request.status = 200;

            if (request.method == "GET" && path == "")
            {
                contentType = "text/plain; charset=utf-8";
                return Encoding.UTF8.GetBytes("OK");
            }
            if (request.method == "GET" && path.StartsWith("/gcs/config/cxhr/", StringComparison.Ordinal))
            {
                return Utf8(Config());
            }
            if (request.method == "GET" && path.StartsWith("/cdn/", StringComparison.Ordinal))
            {
                return Cdn(request, path.Substring("/cdn/".Length), ref contentType);
            }
            if (request.method == "POST")
            {
                switch (path)
                {
                    case "/authenticate/google":
                        return Utf8(AuthenticateGoogle(request));
                    case "/authenticate/facebook":
                        return Utf8(AuthenticateFacebook(request));
                    case "/authenticate/ios":
                        return Utf8(AuthenticateIos(request));
                    case "/userstate":
                        return Utf8(SaveUserState(request, false));
                    case "/authenticate/resolve":
                        return Utf8(SaveUserState(request, true));
                    case "/verifypurchase/android":
                    case "/verifypurchase/ios":
                        return Utf8(VerifyPurchase(request));
                }
            }
            if (request.method == "GET" && path == "/userstate")
            {
                return Utf8(GetUserState(request));
            }

            return Fail(request, 404, "not found", true);
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static string Fail(Request request, int status, string message)
        {
            request.status = status;
            return Json(new Dictionary<string, object> { { "error", message } });
        }

        private static byte[] Fail(Request request, int status, string message, bool bytes)
        {
            return Utf8(Fail(request, status, message));
        }

        private static string Reply(string type, Dictionary<string, object> fields)
        {
            var d = new Dictionary<string, object> { { "_type", type } };
            foreach (KeyValuePair<string, object> pair in fields)
            {
                d[pair.Key] = pair.Value;
            }
            return Json(new Dictionary<string, object> { { "d", d } });
        }

        private static string Json(object value)
        {
            return JsonSerializer.Serialize(value, s_jsonOptions);
        }

        private static string Config()
        {
            string url = baseUrl;
            return Json(new Dictionary<string, object>
            {
                { "server", url },
                { "cdnRoot", url + "/cdn" },
                { "dictionaryFilePath", "/Database/" + CDN_META_FILE },
                { "stageFilePath", "/Stages/" + CDN_META_FILE },
                { "commonFilePath", "/Common/" + CDN_META_FILE },
            });
        }

        #region authentication

        private static string AuthenticateGoogle(Request request)
        {
            string idToken = Field(request, "googleIdToken");
            string subject = GetIdTokenSubject(idToken);
            if (subject == null)
            {
                return Fail(request, 401, "invalid google id token");
            }
            return Authenticate(request, Identity("google", subject));
        }

        private static string AuthenticateFacebook(Request request)
        {
            string accessToken = Field(request, "facebookAccessToken");
            string fbUserId = Field(request, "faceBookUserId");
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(fbUserId))
            {
                return Fail(request, 401, "invalid facebook login");
            }
            return Authenticate(request, Identity("facebook", fbUserId));
        }

        private static string AuthenticateIos(Request request)
        {
            string playerId = Field(request, "gameCenterPlayerId");
            if (string.IsNullOrEmpty(playerId) || string.IsNullOrEmpty(Field(request, "signature")))
            {
                return Fail(request, 401, "invalid game center login");
            }
            return Authenticate(request, Identity("gamecenter", playerId));
        }

        // The payload (second part) of a JWT id token holds the player's id as "sub".
        private static string GetIdTokenSubject(string idToken)
        {
            if (string.IsNullOrEmpty(idToken))
            {
                return null;
            }
            string[] parts = idToken.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using (JsonDocument doc = JsonDocument.Parse(Convert.FromBase64String(payload)))
                {
                    JsonElement sub;
                    if (doc.RootElement.TryGetProperty("sub", out sub) && sub.ValueKind == JsonValueKind.String)
                    {
                        return sub.GetString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static string Authenticate(Request request, string identity)
        {
            lock (s_lock)
            {
                User oldUser = null;
                string oldToken = Field(request, "hwOldLoginToken");
                string oldUserId;
                if (!string.IsNullOrEmpty(oldToken) && s_tokens.TryGetValue(oldToken, out oldUserId))
                {
                    s_users.TryGetValue(oldUserId, out oldUser);
                }

                User user = FindOrCreateUser(identity, oldUser);
                string country = Field(request, "countryCode");
                if (!string.IsNullOrEmpty(country))
                {
                    user.countryCode = country;
                }

                string conflictingUserState = null;
                user.conflictingUserId = null;
                if (oldUser != null && oldUser != user && !string.IsNullOrEmpty(oldUser.userState) && oldUser.userState != user.userState)
                {
                    conflictingUserState = oldUser.userState;
                    user.conflictingUserId = oldUser.id;
                }

                string token = Guid.NewGuid().ToString("N");
                s_tokens[token] = user.id;
                Save();

                return Reply("ServerAuthenticationResponse", new Dictionary<string, object>
                {
                    { "hwLoginToken", token },
                    { "hwUserId", user.id },
                    { "hwUserState", user.userState ?? "" },
                    { "conflictingUserState", conflictingUserState ?? "" },
                    { "desiredAutoSynchronizationPeriodInSec", desiredAutoSynchronizationPeriodInSec },
                });
            }
        }

        // A new social account joins the user who was signed in before (hwOldLoginToken), if any.
        private static User FindOrCreateUser(string identity, User oldUser)
        {
            string userId;
            User user;
            if (s_identities.TryGetValue(identity, out userId) && s_users.TryGetValue(userId, out user))
            {
                return user;
            }
            user = oldUser;
            if (user == null)
            {
                user = new User { id = "hw" + (s_nextUserId++).ToString("D6") };
                s_users[user.id] = user;
            }
            user.identities.Add(identity);
            s_identities[identity] = user.id;
            return user;
        }

        #endregion

        #region user state

        private static User GetUserByToken(Request request)
        {
            string token = Field(request, "hwLoginToken");
            string userId;
            User user;
            if (!string.IsNullOrEmpty(token) && s_tokens.TryGetValue(token, out userId) && s_users.TryGetValue(userId, out user))
            {
                return user;
            }
            return null;
        }

        private static string SaveUserState(Request request, bool resolve)
        {
            lock (s_lock)
            {
                User user = GetUserByToken(request);
                if (user == null)
                {
                    return Fail(request, 401, "unknown hwLoginToken");
                }
                string userState;
                if (!request.form.TryGetValue("userState", out userState) || string.IsNullOrEmpty(userState))
                {
                    return Fail(request, 400, "no userState");
                }
                user.userState = userState;

                User other;
                if (resolve && user.conflictingUserId != null && s_users.TryGetValue(user.conflictingUserId, out other))
                {
                    // the conflict is resolved: the other user's accounts join this one
                    foreach (string identity in other.identities)
                    {
                        s_identities[identity] = user.id;
                        user.identities.Add(identity);
                    }
                    var tokens = new List<string>();
                    foreach (KeyValuePair<string, string> pair in s_tokens)
                    {
                        if (pair.Value == other.id)
                        {
                            tokens.Add(pair.Key);
                        }
                    }
                    foreach (string token in tokens)
                    {
                        s_tokens[token] = user.id;
                    }
                    s_users.Remove(other.id);
                }
                user.conflictingUserId = null;
                Save();

                return Reply("ServerSaveDataPostResponse", new Dictionary<string, object>());
            }
        }

        private static string GetUserState(Request request)
        {
            lock (s_lock)
            {
                User user = GetUserByToken(request);
                if (user == null)
                {
                    return Fail(request, 401, "unknown hwLoginToken");
                }
                return Reply("SaveDataGetResponse", new Dictionary<string, object>
                {
                    { "userId", user.id },
                    { "hwUserState", user.userState ?? "" },
                });
            }
        }

        #endregion

        private static string VerifyPurchase(Request request)
        {
            // no store can be asked here: every purchase is refused
            return Reply("PurchaseVerificationData", new Dictionary<string, object> { { "result", REFUSED_PURCHASE_RESULT } });
        }

        #region cdn

        private static readonly Dictionary<string, string> s_cdnFolders = new Dictionary<string, string>
        {
            { "Common", "DB" },
            { "Stages", "Levels" },
            { "Database", "DB/Tables" },
        };

        private static byte[] Cdn(Request request, string subPath, ref string contentType)
        {
            int slash = subPath.IndexOf('/');
            string tag = slash < 0 ? subPath : subPath.Substring(0, slash);
            string rest = slash < 0 ? "" : subPath.Substring(slash + 1);
            string folder;
            if (!s_cdnFolders.TryGetValue(tag, out folder))
            {
                return Fail(request, 404, "unknown cdn tag", true);
            }
            string root = contentRoot;
            string dir = Path.Combine(root, folder);

            if (rest == CDN_META_FILE)
            {
                return Utf8(Json(CdnMeta(tag, root, dir)));
            }
            if (rest.StartsWith("files/", StringComparison.Ordinal))
            {
                string relative = Uri.UnescapeDataString(rest.Substring("files/".Length));
                string file = Path.GetFullPath(Path.Combine(dir, relative));
                if (!file.StartsWith(Path.GetFullPath(dir) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                {
                    return Fail(request, 404, "no such file", true);
                }
                contentType = "application/octet-stream";
                return File.ReadAllBytes(file);
            }
            return Fail(request, 404, "not found", true);
        }

        // Meta: { "<name>": { "url": ..., "crc32": ... } }. Common and Database files are named by their file name, stage files
        // by their path under the content root with '/' as '_' (as CDNManagerStages looks them up).
        private static Dictionary<string, object> CdnMeta(string tag, string root, string dir)
        {
            var meta = new Dictionary<string, object>();
            if (!Directory.Exists(dir))
            {
                return meta;
            }
            bool nested = tag == "Stages";
            string[] files = Directory.GetFiles(dir, "*", nested ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string relative = Path.GetRelativePath(dir, file).Replace(Path.DirectorySeparatorChar, '/');
                string name = nested ? Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/').Replace("/", "_").Replace(" ", "_") : relative;
                var escaped = new List<string>();
                foreach (string part in relative.Split('/'))
                {
                    escaped.Add(Uri.EscapeDataString(part));
                }
                meta[name] = new Dictionary<string, object>
                {
                    { "url", baseUrl + "/cdn/" + tag + "/files/" + string.Join("/", escaped) },
                    { "crc32", Crc32.Compute(File.ReadAllBytes(file)) },
                };
            }
            return meta;
        }

        #endregion

        private static string Field(Request request, string name)
        {
            string value;
            return request.form.TryGetValue(name, out value) ? value : null;
        }

        private static Dictionary<string, string> ParseQuery(string text)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            if (text.StartsWith("?", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                result[Unescape(key)] = Unescape(value);
            }
            return result;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
