namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Enumeration for various filter types.  Note that these are based on the registry key value names.
    /// Do not change these values.
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// The numbers match stored registry value names and must stay as they are.
        /// </summary>
        Exact = 0,
        RegEx = 1,
        SimpleWildcard = 2,
        AdvancedWildcard = 3,
        ScpiMatch = 4,
    }
}
