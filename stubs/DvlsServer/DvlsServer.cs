// Stand-in for the DVLS server: HttpListener on 127.0.0.1 answering the routes the launcher's
// DvlsWebClient calls (and the ReportManager's error report), in the envelope RestClient reads ({"Result":..,"Data":..,"ErrorMessage":..}).
// Users, entries and the token lifetime come from the data file; tokens, codes sent to the outbox,
// Duo approvals, session logs and the launcher's error reports are kept in memory. Routes under /standin/ are the stand-in's own:
// they stand for the user's phone and mailbox and let a test look at what the server recorded.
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
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DvlsStandIn
{
    /// <summary>
    /// Answers each request on its own thread-pool task. Handle collapses repeated slashes in the
    /// path and picks the first route whose method and pattern match. It maps the tokenId header to
    /// a user through the live-token table or the partial-login table, as the route's Access asks,
    /// and wraps the handler's result, or any exception it throws, in the envelope. Login takes one
    /// step per call: a wrong password gives result 2, a missing second factor gets a Challenge
    /// with a partial token, and a factor that passes reaches LoggedIn, which drops the user's
    /// partial tokens and issues a token whose expiry each use extends. The one sync lock guards
    /// every shared table and list, and the read properties return copies of the lists.
    /// </summary>
    public class DvlsServer : IDisposable
    {
        // SaveResult of the envelope.
        private const int Error = 0, Success = 1, AccessDenied = 2, InvalidData = 3, NotFound = 6;

        // ServerLoginResult of a LoginEntity.
        private const int InvalidUserNamePassword = 2, TwoFactorIsRequired = 21, TwoFactorSecondStepIsRequired = 23,
            TwoFactorUserIsDenied = 24, TwoFactorSmsSended = 25, TwoFactorTimeout = 26;

        private enum Access
        {
            Anyone,
            PartialLogin,
            LoggedIn
        }

        private sealed class Route
        {
            public string Method;
            public Regex Pattern;
            public Access Access;
            public Func<Call, Answer> Handler;
        }

        private sealed class Call
        {
            public Match Match;
            public string Body;
            public NameValueCollection Query;
            public Guid Token;
            public DvlsUser User;
        }

        private sealed class Answer
        {
            public int Status;
            public string Json;
        }

        private sealed class Session
        {
            public string UserName;
            public DateTime Expires;
        }

        private sealed class Approval
        {
            public string UserName;
            public readonly TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>();
        }

        private readonly object sync = new object();
        private readonly DvlsData data;
        private readonly ServerKey serverKey = new ServerKey();
        private readonly List<Route> routes = new List<Route>();
        private readonly Dictionary<Guid, Session> tokens = new Dictionary<Guid, Session>();
        private readonly Dictionary<Guid, string> partialLogins = new Dictionary<Guid, string>();
        private readonly Dictionary<string, string> sentCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> usedYubikeyCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, Approval> approvals = new Dictionary<Guid, Approval>();
        private readonly List<OutboxMessage> outbox = new List<OutboxMessage>();
        private readonly List<SessionLog> logs = new List<SessionLog>();
        private readonly List<ErrorReport> errorReports = new List<ErrorReport>();
        private HttpListener listener;

        public DvlsServer(DvlsData data)
        {
            this.data = data;

            AddRoute("GET", "api/server-information", Access.Anyone, ServerInformation);
            AddRoute("POST", "api/login/partial", Access.Anyone, Login);
            AddRoute("POST", "api/2fa/send-validation-code-sms", Access.PartialLogin, c => SendValidationCode(c, TwoFactorType.Sms));
            AddRoute("POST", "api/2fa/send-validation-code-email", Access.PartialLogin, c => SendValidationCode(c, TwoFactorType.Email));
            AddRoute("GET", "api/account", Access.LoggedIn, Account);
            AddRoute("GET", "api/validate_token", Access.Anyone, c => Ok(c.User != null));
            AddRoute("GET", "api/is-logged", Access.Anyone, c => Json(200, c.User != null));
            AddRoute("GET", "api/logout", Access.Anyone, Logout);
            AddRoute("POST", "api/launcher/search", Access.LoggedIn, Search);
            AddRoute("GET", "api/launcher/logopened/(?<id>[^/]+)", Access.LoggedIn, LogOpened);
            AddRoute("POST", "api/launcher/logclosed/(?<id>[^/]+)", Access.LoggedIn, LogClosed);
            AddRoute("GET", "api/launcher/(?<id>[^/]+)", Access.LoggedIn, GetEntry);
            AddRoute("POST", "api/error-report", Access.Anyone, ReceiveErrorReport);
            AddRoute("GET", "standin/outbox", Access.Anyone, c => Json(200, Outbox));
            AddRoute("GET", "standin/logs", Access.Anyone, c => Json(200, Logs));
            AddRoute("GET", "standin/error-reports", Access.Anyone, c => Json(200, ErrorReports));
            AddRoute("POST", "standin/duo/(?<id>[^/]+)/(?<answer>approve|deny)", Access.Anyone, AnswerDuo);
        }

        /// <summary>
        /// dvls-data.json beside this program (where it was loaded from, when a test runner shadow-copies it).
        /// </summary>
        public static string DefaultDataFile => Path.Combine(Path.GetDirectoryName(new Uri(typeof(DvlsServer).Assembly.CodeBase).LocalPath), "dvls-data.json");

        public string BaseAddress { get; private set; }

        /// <summary>
        /// The server's time (UTC), for token lifetimes and authenticator codes.
        /// </summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        /// <summary>
        /// Where each request and each outbox message is printed.
        /// </summary>
        public TextWriter Log { get; set; } = Console.Out;

        /// <summary>
        /// A file that each outbox message is appended to, when set.
        /// </summary>
        public string OutboxFile { get; set; }

        public IList<OutboxMessage> Outbox
        {
            get { lock (sync) return outbox.ToList(); }
        }

        public IList<SessionLog> Logs
        {
            get { lock (sync) return logs.ToList(); }
        }

        public IList<ErrorReport> ErrorReports
        {
            get { lock (sync) return errorReports.ToList(); }
        }

        /// <summary>
        /// Listens on http://127.0.0.1:{port}/; port 0 takes a free one.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            BaseAddress = $"http://127.0.0.1:{port}/";
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add(BaseAddress);
            httpListener.Start();
            listener = httpListener;
            new Thread(() => Listen(httpListener)) { IsBackground = true, Name = "DVLS stand-in" }.Start();
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The user's phone answers a Duo push or call; false when no such request waits.
        /// </summary>
        public bool AnswerDuo(Guid approvalId, bool approve)
        {
            Approval approval;
            lock (sync)
            {
                if (!approvals.TryGetValue(approvalId, out approval))
                {
                    return false;
                }

                approvals.Remove(approvalId);
            }

            Log.WriteLine($"Duo request {approvalId} of {approval.UserName} {(approve ? "approved" : "denied")}");
            return approval.Answer.TrySetResult(approve);
        }

        private void AddRoute(string method, string pattern, Access access, Func<Call, Answer> handler)
        {
            routes.Add(new Route { Method = method, Pattern = new Regex("^/" + pattern + "/?$", RegexOptions.IgnoreCase), Access = access, Handler = handler });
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

                // A Duo push waits for the phone's answer, which comes on another request.
                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            // A user URL ending in '/' gives the client paths such as "//api/...".
            var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/");
            Answer answer;

            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Guid.TryParse(request.Headers["tokenId"], out var token);
                var call = new Call { Body = body, Query = request.QueryString, Token = token };
                var route = routes.FirstOrDefault(r => r.Method == request.HttpMethod && r.Pattern.IsMatch(path));

                if (route == null)
                {
                    answer = Json(404, Envelope(NotFound, null, $"The DVLS stand-in has no route {request.HttpMethod} {path}."));
                }
                else
                {
                    call.Match = route.Pattern.Match(path);
                    call.User = route.Access == Access.PartialLogin ? FindPartialLogin(token) : FindLiveUser(token);
                    answer = route.Access != Access.Anyone && call.User == null
                        ? Json(401, Envelope(AccessDenied, null, "Not logged in: the tokenId header names no live token."))
                        : route.Handler(call);
                }
            }
            catch (Exception ex)
            {
                answer = Json(500, Envelope(Error, null, ex.GetType().Name + ": " + ex.Message));
            }

            Log.WriteLine($"{request.HttpMethod} {path} -> {answer.Status} {Shorten(answer.Json)}");

            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer.Json);
                context.Response.StatusCode = answer.Status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is IOException)
            {
                // The client went away or the server stopped.
            }
        }

        private Answer ServerInformation(Call call)
        {
            return Ok(new JObject
            {
                ["AuthenticationWithMembership"] = true,
                ["AuthenticationWithAzureAD"] = false,
                ["Servername"] = "DVLS stand-in",
                ["PublicKey"] = serverKey.PublicKey,
                ["TokenValidTime"] = Math.Max(1, data.TokenValidTime)
            });
        }

        /// <summary>
        /// Checks the password, then the user's second factor, one step per call as the client
        /// drives it.
        /// </summary>
        private Answer Login(Call call)
        {
            var body = JObject.Parse(call.Body);
            var parameters = body.GetValue("LoginParameters", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject();
            var userName = Text(body, "userName") ?? Text(parameters, "UserName");
            var user = data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));

            string password;
            try
            {
                password = serverKey.DecryptPassword(Text(parameters, "SafePassword"), Text(parameters, "SafeSessionKey"));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                return LoginAnswer(InvalidUserNamePassword, "The password could not be read: send it as SafePassword with SafeSessionKey under this server's public key.");
            }

            if (user == null || password != user.Password)
            {
                return LoginAnswer(InvalidUserNamePassword, "Invalid user name or password.");
            }

            var code = Text(parameters, "TwoFactorID");
            switch (user.TwoFactor)
            {
                case TwoFactorType.None:
                    return LoggedIn(user);

                case TwoFactorType.GoogleAuthenticator:
                    if (string.IsNullOrEmpty(code))
                    {
                        return Challenge(user, TwoFactorIsRequired);
                    }

                    return Totp.Verify(user.AuthenticatorSecret, code, Clock()) ? LoggedIn(user) : Denied("Wrong authenticator code.");

                case TwoFactorType.Yubikey:
                    if (string.IsNullOrEmpty(code))
                    {
                        return Challenge(user, TwoFactorIsRequired);
                    }

                    return IsYubikeyCode(user, code) ? LoggedIn(user) : Denied("Wrong or already used Yubikey code.");

                case TwoFactorType.Sms:
                case TwoFactorType.Email:
                    if (string.IsNullOrEmpty(code))
                    {
                        return Challenge(user, TwoFactorIsRequired);
                    }

                    return TakeSentCode(user, code) ? LoggedIn(user) : Denied("Wrong validation code.");

                case TwoFactorType.Duo:
                    return DuoLogin(user, code, Text(parameters, "Twofactor"));
            }

            return LoginAnswer(TwoFactorUserIsDenied, $"Second factor {user.TwoFactor} is not supported.");
        }

        /// <summary>
        /// First the devices, then the chosen device's push or call (approved on the phone), or its
        /// SMS followed by the code.
        /// </summary>
        private Answer DuoLogin(DvlsUser user, string code, string twoFactorXml)
        {
            string capability = null, deviceId = null;
            if (!string.IsNullOrWhiteSpace(twoFactorXml))
            {
                var info = XElement.Parse(twoFactorXml.Trim('\uFEFF', ' ', '\r', '\n'));
                code = (string)info.Element("ValidationCode") ?? code;
                deviceId = (string)info.Element("DuoSelectedDeviceID");
                capability = ((string)info.Element("DuoSelectedCapability") ?? string.Empty)
                    .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => c.ToLowerInvariant())
                    .FirstOrDefault(c => c != "none");
            }

            if (!string.IsNullOrEmpty(code))
            {
                return TakeSentCode(user, code) ? LoggedIn(user) : Denied("Wrong Duo passcode.");
            }

            if (deviceId == null || capability == null)
            {
                return Challenge(user, TwoFactorSecondStepIsRequired);
            }

            var device = user.DuoDevices.FirstOrDefault(d => (string)d["device"] == deviceId);
            if (device == null || !(device["capabilities"] as JArray ?? new JArray()).Values<string>().Contains(capability))
            {
                return Denied($"Duo device {deviceId} cannot do {capability}.");
            }

            var to = $"{(string)device["display_name"]} ({deviceId}, {(string)device["number"]})";
            if (capability == "sms")
            {
                Send(user, "duo-sms", to, NewCode(user), null, "Duo passcode: {0}");
                return Challenge(user, TwoFactorSmsSended);
            }

            var approvalId = Guid.NewGuid();
            var approval = new Approval { UserName = user.UserName };
            lock (sync)
            {
                approvals[approvalId] = approval;
            }

            Send(user, "duo-" + capability, to, null, approvalId,
                $"Duo {capability} login request: POST {BaseAddress}standin/duo/{approvalId}/approve (or /deny)");

            if (!approval.Answer.Task.Wait(TimeSpan.FromSeconds(data.DuoApprovalTimeoutSeconds)))
            {
                lock (sync)
                {
                    approvals.Remove(approvalId);
                }

                return LoginAnswer(TwoFactorTimeout, "The Duo request was not answered in time.");
            }

            return approval.Answer.Task.Result ? LoggedIn(user) : Denied("The Duo request was denied.");
        }

        private Answer SendValidationCode(Call call, TwoFactorType type)
        {
            var user = call.User;
            if (user.TwoFactor != type)
            {
                return Json(200, Envelope(InvalidData, null, $"{user.UserName} has no {type} second factor."));
            }

            var to = type == TwoFactorType.Sms ? user.Phone : user.Email;
            Send(user, type.ToString().ToLowerInvariant(), to, NewCode(user), null, "Your validation code is {0}");
            return type == TwoFactorType.Sms ? Ok("Sent to " + to) : Json(200, Envelope(Success, null, null));
        }

        private Answer Account(Call call)
        {
            var user = call.User;
            return Ok(new JObject
            {
                ["UserName"] = user.UserName,
                ["FirstName"] = user.FirstName,
                ["LastName"] = user.LastName,
                ["Email"] = user.Email,
                ["CellPhone"] = user.Phone,
                ["GravatarUrl"] = user.GravatarUrl,
                ["HasTwoFactorEnabled"] = user.TwoFactor != TwoFactorType.None
            });
        }

        private Answer Logout(Call call)
        {
            lock (sync)
            {
                if (call.User == null || !tokens.Remove(call.Token))
                {
                    return Json(200, Envelope(AccessDenied, null, "Not logged in."));
                }
            }

            return Ok(new JObject { ["Result"] = Success });
        }

        /// <summary>
        /// Entries whose name, host or URL holds the search text (any case).
        /// </summary>
        private Answer Search(Call call)
        {
            var term = ReadJsonString(call.Body) ?? string.Empty;
            var found = data.Entries
                .Where(e => new[] { Text(e, "Name"), Text(e, "Hostname"), Text(e, "Url") }
                    .Any(t => t != null && t.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(e => new JObject
                {
                    ["Id"] = Text(e, "Id"),
                    ["Name"] = Text(e, "Name"),
                    ["SessionType"] = e.GetValue("SessionType", StringComparison.OrdinalIgnoreCase),
                    ["Hostname"] = Text(e, "Hostname") ?? Text(e, "Url")
                });

            return Ok(new JObject { ["Entries"] = new JArray(found) });
        }

        private Answer GetEntry(Call call)
        {
            var entry = FindEntry(call.Match.Groups["id"].Value);
            return entry == null ? Json(200, Envelope(NotFound, null, "No entry has the id " + call.Match.Groups["id"].Value + ".")) : Ok(entry);
        }

        private Answer LogOpened(Call call)
        {
            var entry = FindEntry(call.Match.Groups["id"].Value);
            if (entry == null)
            {
                return Json(200, Envelope(NotFound, null, "No entry has the id " + call.Match.Groups["id"].Value + "."));
            }

            var log = new SessionLog
            {
                LogId = Guid.NewGuid(),
                EntryId = Guid.Parse(Text(entry, "Id")),
                EntryName = Text(entry, "Name"),
                UserName = call.User.UserName,
                Platform = call.Query["platform"],
                Opened = Clock()
            };

            lock (sync)
            {
                logs.Add(log);
            }

            return Ok(log.LogId.ToString());
        }

        private Answer LogClosed(Call call)
        {
            if (!Guid.TryParse(call.Match.Groups["id"].Value, out var logId) || !int.TryParse(ReadJsonString(call.Body), out var seconds))
            {
                return Json(200, Envelope(InvalidData, null, "Expected a log id and a JSON string of seconds."));
            }

            lock (sync)
            {
                var log = logs.FirstOrDefault(l => l.LogId == logId);
                if (log == null)
                {
                    return Json(200, Envelope(NotFound, null, "No session log has the id " + logId + "."));
                }

                log.Closed = Clock();
                log.ActiveSeconds = seconds;
            }

            return Json(200, Envelope(Success, null, null));
        }

        /// <summary>
        /// The launcher's error report: {"email","company","message","diagnostic","attachments":[{"name","bytes":base64}]}.
        /// </summary>
        private Answer ReceiveErrorReport(Call call)
        {
            var report = JsonConvert.DeserializeObject<ErrorReport>(call.Body);
            if (report == null)
            {
                return Json(400, Envelope(InvalidData, null, "Expected a JSON error report."));
            }

            report.Time = Clock();
            lock (sync)
            {
                errorReports.Add(report);
            }

            Log.WriteLine($"ERROR REPORT from {report.Email} ({report.Company}): {report.Message}{Environment.NewLine}{report.Diagnostic}");
            foreach (var attachment in report.Attachments ?? new List<ErrorReportAttachment>())
            {
                Log.WriteLine($"  attachment {attachment.Name}, {attachment.Bytes?.Length ?? 0} bytes");
            }

            return Json(200, Envelope(Success, null, null));
        }

        private Answer AnswerDuo(Call call)
        {
            var found = Guid.TryParse(call.Match.Groups["id"].Value, out var approvalId)
                && AnswerDuo(approvalId, call.Match.Groups["answer"].Value.Equals("approve", StringComparison.OrdinalIgnoreCase));
            return found ? Ok(true) : Json(200, Envelope(NotFound, null, "No Duo request waits with that id."));
        }

        private Answer LoggedIn(DvlsUser user)
        {
            var token = Guid.NewGuid();
            lock (sync)
            {
                foreach (var partial in partialLogins.Where(p => p.Value == user.UserName).Select(p => p.Key).ToList())
                {
                    partialLogins.Remove(partial);
                }

                tokens[token] = new Session { UserName = user.UserName, Expires = Clock().AddMinutes(Math.Max(1, data.TokenValidTime)) };
            }

            return Ok(new JObject { ["Result"] = Success, ["TokenId"] = token });
        }

        /// <summary>
        /// Asks for the second factor; the token it hands out only allows sending a code.
        /// </summary>
        private Answer Challenge(DvlsUser user, int loginResult)
        {
            var token = Guid.NewGuid();
            lock (sync)
            {
                partialLogins[token] = user.UserName;
            }

            var twoFactor = new JObject { ["TwoFactorAuthenticationType"] = (int)user.TwoFactor };
            if (user.TwoFactor == TwoFactorType.Duo)
            {
                twoFactor["DuoDevices"] = new JArray(user.DuoDevices);
            }

            return LoginAnswer(loginResult, "A second factor is required.", token, twoFactor);
        }

        private static Answer Denied(string message)
        {
            return LoginAnswer(TwoFactorUserIsDenied, message);
        }

        private static Answer LoginAnswer(int loginResult, string message, Guid? token = null, JObject twoFactor = null)
        {
            var login = new JObject { ["Result"] = loginResult };
            if (token != null)
            {
                login["TokenId"] = token;
            }

            if (twoFactor != null)
            {
                login["TwoFactorEntity"] = twoFactor;
            }

            var envelope = Envelope(Error, login, message);
            envelope["DetailedErrorMessage"] = message;
            return Json(200, envelope);
        }

        private string NewCode(DvlsUser user)
        {
            var bytes = new byte[4];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var code = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
            lock (sync)
            {
                sentCodes[user.UserName] = code;
            }

            return code;
        }

        /// <summary>
        /// A sent code is good for one login.
        /// </summary>
        private bool TakeSentCode(DvlsUser user, string code)
        {
            lock (sync)
            {
                if (sentCodes.TryGetValue(user.UserName, out var sent) && sent == code.Trim())
                {
                    sentCodes.Remove(user.UserName);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 44 modhex characters starting with the key's id, each accepted once.
        /// </summary>
        private bool IsYubikeyCode(DvlsUser user, string code)
        {
            // This accepts any 44-character modhex code that starts with the key's id and has not
            // been seen before. Nothing in the code is decrypted or checked beyond that, unlike
            // real YubiKey OTP validation, which decrypts each code and checks its counter.
            code = code.Trim();
            lock (sync)
            {
                return code.Length == 44
                    && !string.IsNullOrEmpty(user.YubikeyId)
                    && code.StartsWith(user.YubikeyId, StringComparison.OrdinalIgnoreCase)
                    && code.ToLowerInvariant().All(c => "cbdefghijklnrtuv".IndexOf(c) >= 0)
                    && usedYubikeyCodes.Add(code);
            }
        }

        private void Send(DvlsUser user, string channel, string to, string code, Guid? approvalId, string text)
        {
            var message = new OutboxMessage
            {
                Time = Clock(),
                UserName = user.UserName,
                Channel = channel,
                To = to,
                Code = code,
                ApprovalId = approvalId,
                Text = string.Format(text, code)
            };

            lock (sync)
            {
                outbox.Add(message);
                if (OutboxFile != null)
                {
                    File.AppendAllText(OutboxFile, $"{message.Time:u} {channel} to {user.UserName} at {to}: {message.Text}{Environment.NewLine}");
                }
            }

            Log.WriteLine($"OUTBOX {channel} to {user.UserName} at {to}: {message.Text}");
        }

        private DvlsUser FindLiveUser(Guid token)
        {
            lock (sync)
            {
                if (!tokens.TryGetValue(token, out var session))
                {
                    return null;
                }

                var now = Clock();
                if (session.Expires <= now)
                {
                    tokens.Remove(token);
                    return null;
                }

                session.Expires = now.AddMinutes(Math.Max(1, data.TokenValidTime));
                return FindUser(session.UserName);
            }
        }

        private DvlsUser FindPartialLogin(Guid token)
        {
            lock (sync)
            {
                return partialLogins.TryGetValue(token, out var userName) ? FindUser(userName) : null;
            }
        }

        private DvlsUser FindUser(string userName)
        {
            return data.Users.FirstOrDefault(u => u.UserName == userName);
        }

        private JObject FindEntry(string id)
        {
            return Guid.TryParse(id, out var guid)
                ? data.Entries.FirstOrDefault(e => Guid.TryParse(Text(e, "Id"), out var entryId) && entryId == guid)
                : null;
        }

        private static string Text(JObject json, string name)
        {
            var token = json.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        /// <summary>
        /// The client sends a string body as a JSON string literal; other text is taken as it is.
        /// </summary>
        private static string ReadJsonString(string body)
        {
            try
            {
                var token = JToken.Parse(body);
                return token.Type == JTokenType.String ? (string)token : token.ToString();
            }
            catch (JsonReaderException)
            {
                return body;
            }
        }

        private static JObject Envelope(int result, JToken data, string message)
        {
            return new JObject
            {
                ["Result"] = result,
                ["Data"] = data,
                ["ErrorMessage"] = message ?? string.Empty,
                ["IsWarning"] = false
            };
        }

        private static Answer Ok(object data)
        {
            return Json(200, Envelope(Success, data == null ? null : JToken.FromObject(data), null));
        }

        private static Answer Json(int status, object body)
        {
            return new Answer { Status = status, Json = JsonConvert.SerializeObject(body) };
        }

        private static string Shorten(string text)
        {
            return text.Length <= 160 ? text : text.Substring(0, 160) + "...";
        }
    }
}
