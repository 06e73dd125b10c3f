// Stand-in for the Hub server and its sign-in service (an OpenID Connect provider): HttpListener bound
// to 127.0.0.1, whose base address is both the Hub URL and the sign-in authority.
// Sign-in, as the launcher's device login uses it: GET /.well-known/openid-configuration, GET
// /.well-known/jwks, POST /oauth/device, POST /oauth/token (device code and refresh token grants). The
// user approves a device code with POST /device (form user_code, username): that request stands for the
// browser step, and GET /device shows its form. The ID token is an RS256 JWT that carries the user's
// private key encrypted to the public key the device sent (claim private_key).
// Hub, as the launcher's HubClient calls it, with "Authorization: Bearer <access token>": GET
// /api/healthz, POST /api/authentication/pre-login (403 with the reason when the user may not sign in),
// POST /api/authentication/login, GET /api/vaults/{vault}/entries/{entry}[/sensitive-key|/password-key].
// Entries are kept encrypted with the hub key, which a user gets encrypted to the user's own key pair.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HubStandIn
{
    public class HubServer : IDisposable
    {
        private const string DeviceCodeGrant = "urn:ietf:params:oauth:grant-type:device_code";

        private sealed class DeviceGrant
        {
            public string UserCode;
            public string ClientId;
            public string Scope;
            public byte[] PublicKey;
            public DateTime Expires;
            public HubUser User;
        }

        /// <summary>
        /// One sign-in: its access tokens and refresh token lead here.
        /// </summary>
        private sealed class Session
        {
            public HubUser User;
            public bool LoggedIn;
        }

        private sealed class StoredEntry
        {
            public Guid VaultId;
            public string Data;
            public byte[] SensitiveKey;
            public byte[] PasswordKey;
        }

        private sealed class Answer
        {
            public int Status;
            public string ContentType;
            public string Body;
        }

        private readonly object sync = new object();
        private readonly HubData data;
        private readonly RSACryptoServiceProvider signingKey = new RSACryptoServiceProvider(2048);
        private readonly string keyId;
        private readonly byte[] hubKey = Crypto.NewKey();
        private readonly Dictionary<Guid, StoredEntry> entries = new Dictionary<Guid, StoredEntry>();
        private readonly Dictionary<string, DeviceGrant> deviceGrants = new Dictionary<string, DeviceGrant>();
        private readonly Dictionary<string, KeyValuePair<Session, DateTime>> accessTokens = new Dictionary<string, KeyValuePair<Session, DateTime>>();
        private readonly Dictionary<string, Session> refreshTokens = new Dictionary<string, Session>();
        private readonly Dictionary<HubUser, byte[][]> userKeys = new Dictionary<HubUser, byte[][]>();
        private HttpListener listener;

        public HubServer(HubData data)
        {
            this.data = data;
            using (var sha = SHA256.Create())
            {
                keyId = Crypto.Base64Url(sha.ComputeHash(signingKey.ExportParameters(false).Modulus)).Substring(0, 16);
            }

            foreach (var vault in data.Vaults)
            {
                foreach (var entry in vault.Entries)
                {
                    entries[(Guid)entry["ID"]] = Store(vault.Id, (JObject)entry.DeepClone());
                }
            }
        }

        /// <summary>
        /// hub-data.json in the program's folder.
        /// </summary>
        public static string DefaultDataFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hub-data.json");

        /// <summary>
        /// http://127.0.0.1:{port}, without a closing '/': the issuer of the tokens.
        /// </summary>
        public string BaseAddress { get; private set; }

        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>
        /// The server's time (UTC), for token and device code lifetimes.
        /// </summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        /// <summary>
        /// Listens on http://127.0.0.1:{port}/; port 0 takes a free one.
        /// </summary>
        public HubServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            BaseAddress = $"http://127.0.0.1:{port}";
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add(BaseAddress + "/");
            httpListener.Start();
            listener = httpListener;
            new Thread(() => Listen(httpListener)) { IsBackground = true, Name = "Hub stand-in" }.Start();
            return this;
        }

        public void Dispose()
        {
            listener?.Close();
            listener = null;
        }

        /// <summary>
        /// Encrypts each secret of the entry with the entry's sensitive or password key, then the
        /// whole entry with the hub key.
        /// </summary>
        private StoredEntry Store(Guid vaultId, JObject entry)
        {
            var stored = new StoredEntry { VaultId = vaultId, SensitiveKey = Crypto.NewKey(), PasswordKey = Crypto.NewKey() };
            foreach (var secret in entry.Descendants().OfType<JObject>().Where(o => o.Count == 2 && o["Data"]?.Type == JTokenType.String && o["Type"] != null).ToList())
            {
                var type = (int)secret["Type"];
                var encrypted = Crypto.EncryptWithKey(Encoding.UTF8.GetBytes((string)secret["Data"]), type == 0 ? stored.SensitiveKey : stored.PasswordKey);
                secret.Replace(new JObject { ["Data"] = Convert.ToBase64String(encrypted), ["Type"] = type }.ToString(Formatting.None));
            }

            stored.Data = Convert.ToBase64String(Crypto.EncryptWithKey(Encoding.UTF8.GetBytes(entry.ToString(Formatting.None)), hubKey));
            return stored;
        }

        private void Listen(HttpListener httpListener)
        {
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/").TrimEnd('/');
            Answer answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                answer = Route(request.HttpMethod, path, HttpUtility.ParseQueryString(body), request.Headers["Authorization"]);
            }
            catch (Exception ex)
            {
                answer = Text(500, ex.GetType().Name + ": " + ex.Message);
            }

            Log.WriteLine($"{request.HttpMethod} {path} -> {answer.Status}");
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer.Body);
                context.Response.StatusCode = answer.Status;
                context.Response.ContentType = answer.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
            {
            }
        }

        private Answer Route(string method, string path, NameValueCollection form, string authorization)
        {
            switch (method + " " + path)
            {
                case "GET /.well-known/openid-configuration":
                    // OpenID Connect Discovery marks authorization_endpoint,
                    // response_types_supported and subject_types_supported as required in this
                    // document. This stub leaves all three out and lists only what the device
                    // login reads, so a client that checks for the required fields would reject
                    // it.
                    return Json(200, new
                    {
                        issuer = BaseAddress,
                        jwks_uri = BaseAddress + "/.well-known/jwks",
                        device_authorization_endpoint = BaseAddress + "/oauth/device",
                        token_endpoint = BaseAddress + "/oauth/token",
                        grant_types_supported = new[] { DeviceCodeGrant, "refresh_token" },
                        id_token_signing_alg_values_supported = new[] { "RS256" }
                    });
                case "GET /.well-known/jwks":
                    var key = signingKey.ExportParameters(false);
                    return Json(200, new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, e = Crypto.Base64Url(key.Exponent), n = Crypto.Base64Url(key.Modulus) } } });
                case "POST /oauth/device":
                    return AuthorizeDevice(form);
                case "GET /device":
                    return new Answer { Status = 200, ContentType = "text/html; charset=utf-8", Body = "<!DOCTYPE html><html><body><h1>Hub stand-in sign-in</h1><form method=\"post\" action=\"/device\">"
                        + "<p>Code shown by the launcher <input name=\"user_code\"></p><p>User (email) <input name=\"username\"></p><p><button>Approve</button></p></form></body></html>" };
                case "POST /device":
                    return ApproveDevice(form);
                case "POST /oauth/token":
                    return IssueToken(form);
                case "GET /api/healthz":
                    return Json(200, new { version = data.HubVersion });
            }

            if (!path.StartsWith("/api/"))
            {
                return Text(404, $"The Hub stand-in has no route {method} {path}.");
            }

            var session = FindSession(authorization);
            if (session == null)
            {
                return Text(401, "The bearer token is missing, unknown or expired.");
            }

            var entryRoute = Regex.Match(path, "^/api/vaults/(?<vault>[^/]+)/entries/(?<entry>[^/]+)(?<key>/sensitive-key|/password-key)?$");
            if (method == "POST" && path == "/api/authentication/pre-login")
            {
                return PreLogin(session);
            }
            else if (method == "POST" && path == "/api/authentication/login")
            {
                return Login(session);
            }
            else if (method == "GET" && entryRoute.Success)
            {
                return GetEntry(session, entryRoute.Groups["vault"].Value, entryRoute.Groups["entry"].Value, entryRoute.Groups["key"].Value);
            }

            return Text(404, $"The Hub stand-in has no route {method} {path}.");
        }

        private Answer AuthorizeDevice(NameValueCollection form)
        {
            if (!data.ClientIds.Contains(form["client_id"]))
            {
                return OAuthError("invalid_client");
            }

            if (!(form["scope"] ?? "").Split(' ').Contains("openid"))
            {
                return OAuthError("invalid_scope");
            }

            byte[] publicKey;
            try
            {
                publicKey = Crypto.FromBase64Url(form["public_key"]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(publicKey);
                }
            }
            catch (Exception)
            {
                return OAuthError("invalid_request");
            }

            var deviceCode = Crypto.Base64Url(Crypto.NewKey());
            var letters = Crypto.NewKey().Take(8).Select(b => (char)('A' + b % 26)).ToArray();
            var grant = new DeviceGrant
            {
                UserCode = new string(letters, 0, 4) + "-" + new string(letters, 4, 4),
                ClientId = form["client_id"],
                Scope = form["scope"],
                PublicKey = publicKey,
                Expires = Clock().AddMinutes(data.DeviceCodeMinutes)
            };
            lock (sync)
            {
                deviceGrants[deviceCode] = grant;
            }

            return Json(200, new
            {
                device_code = deviceCode,
                user_code = grant.UserCode,
                verification_uri = BaseAddress + "/device",
                expires_in = data.DeviceCodeMinutes * 60,
                interval = data.PollingIntervalSeconds
            });
        }

        /// <summary>
        /// The browser step: the user signs in and confirms the code the launcher shows.
        /// </summary>
        private Answer ApproveDevice(NameValueCollection form)
        {
            var userCode = (form["user_code"] ?? "").Trim().ToUpperInvariant();
            var user = data.Users.FirstOrDefault(u => string.Equals(u.Email, form["username"]?.Trim(), StringComparison.OrdinalIgnoreCase));
            lock (sync)
            {
                var grant = deviceGrants.Values.FirstOrDefault(g => g.UserCode == userCode && g.Expires > Clock());
                if (grant == null)
                {
                    return Text(400, "No device waits for this code.");
                }

                if (user == null)
                {
                    return Text(400, "No such user.");
                }

                grant.User = user;
            }

            return Text(200, $"Signed in as {user.Email}: the launcher goes on.");
        }

        private Answer IssueToken(NameValueCollection form)
        {
            if (form["grant_type"] == DeviceCodeGrant)
            {
                DeviceGrant grant;
                lock (sync)
                {
                    deviceGrants.TryGetValue(form["device_code"] ?? "", out grant);
                    if (grant == null || grant.ClientId != form["client_id"])
                    {
                        return OAuthError("invalid_grant");
                    }

                    if (grant.Expires <= Clock())
                    {
                        deviceGrants.Remove(form["device_code"]);
                        return OAuthError("expired_token");
                    }

                    // Every early poll gets authorization_pending, however often the device polls.
                    // RFC 8628 also defines slow_down for a device that polls faster than its
                    // interval, but this stub never sends it.
                    if (grant.User == null)
                    {
                        return OAuthError("authorization_pending");
                    }

                    deviceGrants.Remove(form["device_code"]);
                }

                var answer = Tokens(new Session { User = grant.User }, grant.Scope);
                answer["id_token"] = IdToken(grant.User, grant.ClientId, grant.PublicKey);
                return Json(200, answer);
            }

            if (form["grant_type"] == "refresh_token")
            {
                Session session;
                lock (sync)
                {
                    if (!refreshTokens.TryGetValue(form["refresh_token"] ?? "", out session))
                    {
                        return OAuthError("invalid_grant");
                    }

                    refreshTokens.Remove(form["refresh_token"]);
                }

                return Json(200, Tokens(session, null));
            }

            return OAuthError("unsupported_grant_type");
        }

        private JObject Tokens(Session session, string scope)
        {
            var accessToken = Crypto.Base64Url(Crypto.NewKey());
            var refreshToken = Crypto.Base64Url(Crypto.NewKey());
            lock (sync)
            {
                accessTokens[accessToken] = new KeyValuePair<Session, DateTime>(session, Clock().AddMinutes(data.AccessTokenMinutes));
                refreshTokens[refreshToken] = session;
            }

            return new JObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = data.AccessTokenMinutes * 60,
                ["refresh_token"] = refreshToken,
                ["scope"] = scope
            };
        }

        private string IdToken(HubUser user, string clientId, byte[] devicePublicKey)
        {
            var now = new DateTimeOffset(Clock()).ToUnixTimeSeconds();
            var header = new JObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = keyId };
            var payload = new JObject
            {
                ["iss"] = BaseAddress,
                ["sub"] = user.Email,
                ["aud"] = clientId,
                ["iat"] = now,
                ["nbf"] = now,
                ["exp"] = now + data.AccessTokenMinutes * 60,
                ["username"] = user.Email,
                ["name"] = user.Name,
                ["private_key"] = Crypto.Base64Url(Crypto.EncryptAsymmetric(UserKeys(user)[1], devicePublicKey))
            };
            var signed = Crypto.Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "." + Crypto.Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return signed + "." + Crypto.Base64Url(signingKey.SignData(Encoding.ASCII.GetBytes(signed), "SHA256"));
        }

        /// <summary>
        /// The user's key pair (public, private), made at the user's first sign-in.
        /// </summary>
        private byte[][] UserKeys(HubUser user)
        {
            lock (sync)
            {
                if (!userKeys.TryGetValue(user, out var keys))
                {
                    Crypto.NewKeyPair(out var publicKey, out var privateKey);
                    userKeys[user] = keys = new[] { publicKey, privateKey };
                }

                return keys;
            }
        }

        private Session FindSession(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer "))
            {
                return null;
            }

            lock (sync)
            {
                return accessTokens.TryGetValue(authorization.Substring(7), out var token) && token.Value > Clock() ? token.Key : null;
            }
        }

        private static string RefusalReason(HubUser user)
        {
            return user.Disabled ? "UserIsDisabled"
                : user.InvitationPending ? "InvitationStateInvalid"
                : user.WebSetupPending ? "FirstLoginMustBeDoneOnTheWeb"
                : user.TwoFactorMissing ? "TwoFARequired"
                : null;
        }

        private Answer PreLogin(Session session)
        {
            var reason = RefusalReason(session.User);
            if (reason != null)
            {
                return Text(403, reason);
            }

            return Json(200, new
            {
                authenticatedUser = new { email = session.User.Email, name = session.User.Name, isEnabled = true },
                encryptedHubKey = Convert.ToBase64String(Crypto.EncryptAsymmetric(hubKey, UserKeys(session.User)[0]))
            });
        }

        private Answer Login(Session session)
        {
            var reason = RefusalReason(session.User);
            if (reason != null)
            {
                return Text(403, reason);
            }

            session.LoggedIn = true;
            return Json(200, new { email = session.User.Email });
        }

        /// <summary>
        /// An empty vault ID stands for whichever vault holds the entry.
        /// </summary>
        private Answer GetEntry(Session session, string vaultText, string entryText, string key)
        {
            if (!session.LoggedIn)
            {
                return Text(403, "Sign in first (POST /api/authentication/login).");
            }

            if (!Guid.TryParse(vaultText, out var vaultId) || !Guid.TryParse(entryText, out var entryId))
            {
                return Text(400, "The vault and entry IDs are GUIDs.");
            }

            entries.TryGetValue(entryId, out var entry);
            var vault = entry == null ? null : data.Vaults.FirstOrDefault(v => v.Id == entry.VaultId && (vaultId == Guid.Empty || vaultId == v.Id));
            if (vault == null)
            {
                return Text(404, "No such entry in this vault.");
            }

            if (!vault.Members.Contains(session.User.Email, StringComparer.OrdinalIgnoreCase))
            {
                return Text(403, "Not a member of this vault.");
            }

            switch (key)
            {
                case "/sensitive-key":
                    return Json(200, new { sensitiveKey = Convert.ToBase64String(entry.SensitiveKey) });
                case "/password-key":
                    return Json(200, new { passwordKey = Convert.ToBase64String(entry.PasswordKey) });
                default:
                    return Json(200, new { id = entryId, data = entry.Data });
            }
        }

        private static Answer OAuthError(string error)
        {
            return Json(400, new { error });
        }

        private static Answer Json(int status, object value)
        {
            return new Answer { Status = status, ContentType = "application/json; charset=utf-8", Body = JsonConvert.SerializeObject(value) };
        }

        private static Answer Text(int status, string text)
        {
            return new Answer { Status = status, ContentType = "text/plain; charset=utf-8", Body = text };
        }
    }
}
