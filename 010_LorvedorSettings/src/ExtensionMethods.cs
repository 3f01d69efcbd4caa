using System.Collections.Generic;

namespace Lorvedor.Settings
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Adds the specified dictionary, overwriting any duplicate keys encountered
        /// </summary>
        public static Dictionary<string, object> addOrReplace(this Dictionary<string, object> basis, Dictionary<string, object> dic)
        {
            // Later keys win: an entry in dic replaces the same key in basis. basis itself is
            // changed in place and also returned, so calls can be chained.
            foreach (var x in dic)
                basis[x.Key] = x.Value;
            return basis;
        }
    }
}
