namespace Lorvedor.Settings
{
    /// <summary>
    /// Restrict this element to integer values that are within the specified range (inclusive)
    /// </summary>
    public class IntValidation : ValidationT<int>
    {
        /// <summary>
        /// Range and empty handling come from ValidationT&lt;int&gt;.
        /// </summary>
        public IntValidation()
        {
        }
    }
}
