using System;
using System.IO.Ports;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    /// <summary>
    /// A template for scalar validation
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ValidationT<T> : ValidationRule where T : IComparable
    {
        /// <summary>
        /// Compared through IComparable, which is why T is constrained to it.
        /// </summary>
        public T min { get; set; }
        public T max { get; set; }
        /// <summary>
        /// Defaults to true, so empty input is allowed unless markup sets this to false.
        /// </summary>
        public bool allowEmpty { get; set; } = true;

        public ValidationT()
        {
        }
    }
}
