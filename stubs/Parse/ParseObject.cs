// Replacement of the Parse client: ParseObject, a row of a Parse class kept as key/value pairs and
// saved through parse-server's REST API (POST when new, else PUT of the keys changed since).
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly HashSet<string> changed = new HashSet<string>();
        // Saves of one object go out one after another, in the order they were asked for.
        private Task saving = Task.CompletedTask;

        public ParseObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public string ObjectId { get; private set; }

        /// <summary>A missing key throws KeyNotFoundException; setting marks the key for the next save.</summary>
        public object this[string key]
        {
            get { lock (data) return data[key]; }
            set
            {
                lock (data)
                {
                    data[key] = value;
                    changed.Add(key);
                }
            }
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        internal static ParseObject Create(string className)
        {
            return className == "_User" ? new ParseUser() : new ParseObject(className);
        }

        internal string Endpoint
        {
            get { return ClassName == "_User" ? "/users" : "/classes/" + ClassName; }
        }

        internal virtual string SessionToken
        {
            get { return ParseUser.CurrentSessionToken; }
        }

        public Task SaveAsync()
        {
            return SaveAsync(null);
        }

        internal Task SaveAsync(Dictionary<string, object> extra)
        {
            lock (data)
            {
                Task previous = saving;
                saving = SaveAfter(previous, extra);
                return saving;
            }
        }

        private async Task SaveAfter(Task previous, Dictionary<string, object> extra)
        {
            try
            {
                await previous.ConfigureAwait(false);
            }
            catch
            {
            }
            await SendSave(extra).ConfigureAwait(false);
        }

        /// <summary>Sends the changed keys (plus extra ones), then takes the server's answer in.</summary>
        private async Task SendSave(Dictionary<string, object> extra)
        {
            Dictionary<string, object> body;
            lock (data)
            {
                body = changed.ToDictionary(key => key, key => data[key]);
                changed.Clear();
            }
            if (extra != null)
                foreach (var pair in extra)
                    body[pair.Key] = pair.Value;
            string id = ObjectId;
            try
            {
                var answer = await ParseRest.Send(id == null ? HttpMethod.Post : HttpMethod.Put,
                    id == null ? Endpoint : Endpoint + "/" + id, body, SessionToken).ConfigureAwait(false);
                Merge(answer);
            }
            catch
            {
                lock (data)
                    changed.UnionWith(body.Keys.Where(data.ContainsKey));
                throw;
            }
            finally
            {
                OnSaved();
            }
        }

        internal virtual void OnSaved()
        {
        }

        /// <summary>Takes in fields as the server answers them.</summary>
        internal virtual void Merge(Dictionary<string, object> fields)
        {
            lock (data)
            {
                foreach (var pair in fields)
                {
                    if (pair.Key == "objectId")
                        ObjectId = (string)pair.Value;
                    else if (pair.Key != "createdAt" && pair.Key != "updatedAt")
                        data[pair.Key] = pair.Value;
                }
            }
        }
    }
}
