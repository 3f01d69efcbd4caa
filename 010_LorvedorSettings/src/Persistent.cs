using System;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Mark a Setting member variable with this attribute to be automatically
    /// saved with the rest of the Setting
    /// </summary>
    public class Persistent : Attribute
    {
        /// <summary>
        /// Marker only. It holds no data, so its presence alone selects the member.
        /// </summary>
        public Persistent()
        {
        }
    }
}
