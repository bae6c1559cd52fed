// Replacement of the Parse client: ParseUser, a row of `_User` with sign-up, log-in and log-out
// through parse-server's REST API. The logged-in user (its session token and fields) is kept in
// `parse_current_user.json` under Application.persistentDataPath, so it survives a restart.
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        private static readonly object sync = new object();
        private static ParseUser current;
        private static string currentLoadedFrom;

        private string sessionToken;

        public ParseUser() : base("_User")
        {
        }

        public string Username
        {
            get { lock (data) return data.TryGetValue("username", out object name) ? name as string : null; }
            set { this["username"] = value; }
        }

        /// <summary>Sent with the sign-up only; never read back from the server.</summary>
        public string Password { get; set; }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>("_User"); }
        }

        /// <summary>The logged-in user, or null; loaded from the data folder when that changes.</summary>
        public static ParseUser CurrentUser
        {
            get
            {
                lock (sync)
                {
                    string path = StorePath;
                    if (path != currentLoadedFrom)
                    {
                        currentLoadedFrom = path;
                        current = Load(path);
                    }
                    return current;
                }
            }
        }

        internal static string CurrentSessionToken
        {
            get { return CurrentUser?.sessionToken; }
        }

        internal override string SessionToken
        {
            get { return sessionToken ?? base.SessionToken; }
        }

        /// <summary>Creates the user on the server (username, password and the fields set) and logs it in.</summary>
        public async Task SignUpAsync()
        {
            // This sends whatever username and password are set, with no check first. The Parse
            // SDK's SignUpAsync instead throws InvalidOperationException when the username or
            // password is empty, or when the user already has an objectId.
            await SaveAsync(new Dictionary<string, object> { { "username", Username }, { "password", Password } }).ConfigureAwait(false);
            Password = null;
            SetCurrent(this);
        }

        public static async Task<ParseUser> LogInAsync(string username, string password)
        {
            var answer = await ParseRest.Send(HttpMethod.Post, "/login",
                new Dictionary<string, object> { { "username", username }, { "password", password } }).ConfigureAwait(false);
            var user = new ParseUser();
            user.Merge(answer);
            SetCurrent(user);
            return user;
        }

        /// <summary>Forgets the current user at once; its session is ended on the server in the background.</summary>
        public static void LogOut()
        {
            string token = CurrentSessionToken;
            SetCurrent(null);
            if (token != null)
                ParseRest.Send(HttpMethod.Post, "/logout", new Dictionary<string, object>(), token)
                    .ContinueWith(t => t.Exception, TaskScheduler.Default);
        }

        internal override void Merge(Dictionary<string, object> fields)
        {
            fields = new Dictionary<string, object>(fields);
            if (fields.Remove("sessionToken", out object token))
                sessionToken = (string)token;
            base.Merge(fields);
        }

        internal override void OnSaved()
        {
            lock (sync)
                if (current == this)
                    Store(currentLoadedFrom, this);
        }

        private static string StorePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "parse_current_user.json"); }
        }

        private static void SetCurrent(ParseUser user)
        {
            lock (sync)
            {
                currentLoadedFrom = StorePath;
                current = user;
                Store(currentLoadedFrom, user);
            }
        }

        private static void Store(string path, ParseUser user)
        {
            if (user == null)
            {
                File.Delete(path);
                return;
            }
            var fields = new Dictionary<string, object>();
            lock (user.data)
                foreach (var pair in user.data)
                    fields[pair.Key] = pair.Value;
            fields["objectId"] = user.ObjectId;
            fields["sessionToken"] = user.sessionToken;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, ParseRest.ToJson(fields));
        }

        private static ParseUser Load(string path)
        {
            if (!File.Exists(path))
                return null;
            try
            {
                var user = new ParseUser();
                user.Merge((Dictionary<string, object>)ParseRest.FromJson(File.ReadAllText(path)));
                return user;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }
    }
}
