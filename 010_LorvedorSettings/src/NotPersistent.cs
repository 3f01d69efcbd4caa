using System;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Mark a Setting member variable with this attribute to not be
    /// saved with the rest of the Setting
    /// </summary>
    public class NotPersistent : Attribute
    {
        /// <summary>
        /// Marker only. It holds no data, so its presence alone excludes the member.
        /// </summary>
        public NotPersistent()
        {
        }
    }
}
