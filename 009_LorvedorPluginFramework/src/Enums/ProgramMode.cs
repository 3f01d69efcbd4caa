namespace Lorvedor.PluginFramework.Enums
{
    /// <summary>
    /// Values rise with user expertise, so numeric comparisons between modes follow the levels.
    /// </summary>
    public enum ProgramMode : int
    {
        /// <summary>
        /// Tooltips only
        /// </summary>
        Demo = 0,
        /// <summary>
        /// Beginner mode
        /// </summary>
        Simple = 1,
        /// <summary>
        /// The most advanced
        /// </summary>
        Expert = 2,
        /// <summary>
        /// Automatic register polling is off
        /// </summary>
        PhotoMode = 3,
        /// <summary>
        /// A selected region is recorded into statistics
        /// </summary>
        RECORD = 4
    }
}
