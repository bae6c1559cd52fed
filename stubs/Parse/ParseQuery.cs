// Replacement of the Parse client: ParseQuery<T>, a query on a Parse class run through
// parse-server's REST API (GET with a `where` of equalities). Each Where... returns a new query.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string className;
        private readonly Dictionary<string, object> where;

        internal ParseQuery(string className, Dictionary<string, object> where = null)
        {
            this.className = className;
            this.where = where ?? new Dictionary<string, object>();
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return new ParseQuery<T>(className, new Dictionary<string, object>(where) { [key] = value });
        }

        /// <summary>The matching rows, as many as the server gives without a limit (its default).</summary>
        public Task<IEnumerable<T>> FindAsync()
        {
            return Find(null);
        }

        public async Task<T> FirstOrDefaultAsync()
        {
            return (await Find(1).ConfigureAwait(false)).FirstOrDefault();
        }

        private async Task<IEnumerable<T>> Find(int? limit)
        {
            string path = (className == "_User" ? "/users" : "/classes/" + className)
                + "?where=" + System.Uri.EscapeDataString(ParseRest.ToJson(where))
                + (limit.HasValue ? "&limit=" + limit.Value : "");
            var answer = await ParseRest.Send(HttpMethod.Get, path, null, ParseUser.CurrentSessionToken).ConfigureAwait(false);
            var rows = new List<T>();
            foreach (Dictionary<string, object> fields in (List<object>)answer["results"])
            {
                var row = (T)ParseObject.Create(className);
                row.Merge(fields);
                rows.Add(row);
            }
            return rows;
        }
    }
}
