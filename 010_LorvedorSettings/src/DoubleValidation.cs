namespace Lorvedor.Settings
{
    /// <summary>
    /// Restrict this element to decimal values that are within the specified range (inclusive)
    /// </summary>
    public class DoubleValidation : ValidationT<double>
    {
        /// <summary>
        /// Range and empty handling come from ValidationT&lt;double&gt;.
        /// </summary>
        public DoubleValidation()
        {
        }
    }
}
