using System;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Mark a Setting member variable with this attribute to indicate that it is itself
    /// a setting, and should have addition wiring applied
    /// </summary>
    public class Nested : Attribute
    {
        /// <summary>
        /// Marker only. It holds no data, so its presence alone flags the member.
        /// </summary>
        public Nested()
        {
        }
    }
}
