namespace Lorvedor.Settings
{
    /// <summary>
    /// Restrict this element to float values that are within the specified range (inclusive)
    /// </summary>
    public class FloatValidation : ValidationT<float>
    {
        /// <summary>
        /// Range and empty handling come from ValidationT&lt;float&gt;.
        /// </summary>
        public FloatValidation()
        {
        }
    }
}
