// Stand-in for Photon PUN (no game server here): the Hashtable that PUN uses for custom properties.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Property table; reading a missing key gives null instead of throwing.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>Copies the entries of other in; a null value removes its key (as Photon does).</summary>
        internal void MergeFrom(Hashtable other)
        {
            if (other == null) return;
            foreach (var pair in new List<KeyValuePair<object, object>>(other))
            {
                if (pair.Value == null) Remove(pair.Key);
                else base[pair.Key] = pair.Value;
            }
        }
    }
}
