// Stand-in for the Live web service, a sign-in service that cannot be had here. It serves, in
// memory, what the SDK's Service asks of it: bearer tokens for a client or for a registered user
// (POST token), registration, the user's profile, logout (the token is revoked) and clip upload
// (each clip is given a new PublicID). Run it as "QualefenLiveService http://127.0.0.1:PORT/" and
// point the QualefenLiveServer setting at that address.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Qualefen.Live.Contracts.V1;

namespace QualefenLiveService
{
    public sealed class LiveServiceStandIn : IDisposable
    {
        private const int s_tokenLifetimeSeconds = 3600;

        private sealed class Session
        {
            public string Email;     // null for a client's anonymous token
            public DateTime ExpiresUtc;
        }

        private readonly HttpListener m_listener = new HttpListener();
        /// <summary>
        /// Users are keyed by email ignoring case, so registering an address already present in
        /// another case is refused with 409.
        /// </summary>
        private readonly Dictionary<string, RegistrationDataContract> m_users = new Dictionary<string, RegistrationDataContract>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
        private readonly List<ClipDataContract> m_clips = new List<ClipDataContract>();
        private readonly Thread m_thread;

        /// <summary>Starts serving at the prefix, such as http://127.0.0.1:8765/.</summary>
        public LiveServiceStandIn(string prefix)
        {
            m_listener.Prefixes.Add(prefix);
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            using (new LiveServiceStandIn(prefix))
            {
                Console.WriteLine("Live service stand-in at {0}; press Enter to stop.", prefix);
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    lock (m_users) Handle(context);
                }
                catch (JsonException ex)
                {
                    Answer(context, HttpStatusCode.BadRequest, new { error = "invalid_request", error_description = ex.Message });
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

            if (request.HttpMethod == "POST" && path == "/token")
            {
                IssueToken(context, HttpUtility.ParseQueryString(body));
                return;
            }

            Session session = FindSession(request);
            if (session == null)
            {
                // Every route but POST /token needs an unexpired bearer token, so even
                // registration first needs a client_credentials token.
                Answer(context, HttpStatusCode.Unauthorized, new { Message = "Authorization has been denied for this request." });
                return;
            }

            if (request.HttpMethod == "POST" && path == "/api/v1/account/register")
            {
                var registration = JsonConvert.DeserializeObject<RegistrationDataContract>(body);
                if (registration == null || string.IsNullOrEmpty(registration.Email) || string.IsNullOrEmpty(registration.Password))
                {
                    Answer(context, HttpStatusCode.BadRequest, new { Message = "An email and a password are required." });
                }
                else if (m_users.ContainsKey(registration.Email))
                {
                    Answer(context, HttpStatusCode.Conflict, new { Message = "The email is already registered." });
                }
                else
                {
                    m_users.Add(registration.Email, registration);
                    Answer(context, HttpStatusCode.NoContent, null);
                }
            }
            else if (session.Email == null)
            {
                // A client's token (Email null) may register users but reaches nothing below,
                // since the remaining routes need a signed-in user.
                Answer(context, HttpStatusCode.Unauthorized, new { Message = "A user must be signed in." });
            }
            else if (request.HttpMethod == "GET" && path == "/api/v1/account/profile")
            {
                var user = m_users[session.Email];
                Answer(context, HttpStatusCode.OK, new UserProfileDataContract { Email = user.Email, FirstName = user.FirstName, LastName = user.LastName });
            }
            else if (request.HttpMethod == "POST" && path == "/api/v1/account/logout")
            {
                // Logout removes only the token in this request's header; other tokens of the same
                // user stay valid until they expire.
                m_sessions.Remove(BearerToken(request));
                Answer(context, HttpStatusCode.NoContent, null);
            }
            else if (request.HttpMethod == "POST" && path == "/api/v1/clips")
            {
                var clip = JsonConvert.DeserializeObject<ClipDataContract>(body);
                clip.PublicID = Guid.NewGuid().ToString("N");
                m_clips.Add(clip);
                Answer(context, HttpStatusCode.Created, clip);
            }
            else
            {
                Answer(context, HttpStatusCode.NotFound, new { Message = "No resource matches " + path });
            }
        }

        private void IssueToken(HttpListenerContext context, NameValueCollection form)
        {
            string email = null;
            if (string.IsNullOrEmpty(form["client_id"]))
            {
                Answer(context, HttpStatusCode.BadRequest, new { error = "invalid_client" });
                return;
            }
            if (form["grant_type"] == "password")
            {
                RegistrationDataContract user;
                // A password grant needs a registered username whose stored password matches
                // exactly; only the username lookup ignores case.
                if (form["username"] == null || !m_users.TryGetValue(form["username"], out user) || user.Password != form["password"])
                {
                    Answer(context, HttpStatusCode.BadRequest, new { error = "invalid_grant", error_description = "The user name or password is incorrect." });
                    return;
                }
                email = user.Email;
            }
            else if (form["grant_type"] != "client_credentials")
            {
                Answer(context, HttpStatusCode.BadRequest, new { error = "unsupported_grant_type" });
                return;
            }
            // Two base64 GUIDs of 24 characters each make a 48-character token.
            string token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            m_sessions[token] = new Session { Email = email, ExpiresUtc = DateTime.UtcNow.AddSeconds(s_tokenLifetimeSeconds) };
            Answer(context, HttpStatusCode.OK, new { access_token = token, token_type = "bearer", expires_in = s_tokenLifetimeSeconds });
        }

        private Session FindSession(HttpListenerRequest request)
        {
            Session session;
            string token = BearerToken(request);
            if (token != null && m_sessions.TryGetValue(token, out session) && session.ExpiresUtc > DateTime.UtcNow)
            {
                return session;
            }
            return null;
        }

        private static string BearerToken(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"];
            // Seven is the length of "Bearer "; the scheme is matched in any case.
            return (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) ? authorization.Substring(7) : null;
        }

        private static void Answer(HttpListenerContext context, HttpStatusCode status, object content)
        {
            context.Response.StatusCode = (int)status;
            if (content != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
