using System;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Delegate for log outputing.
    /// </summary>
    /// <param name="sender">the sender of the log.</param>
    /// <param name="e">the event args.</param>
    public delegate void LogOutputDelegate(object sender, LogEventArgs e);


    /// <summary>
    /// Enumerates the possible events.
    /// </summary>
    // ***** NOTE: Do not change this without also updating the corresponding C++ version (CommandLogging.h)
    // These start at zero because the PCSS controller thing (C++) uses the values for indexing into an array.
    public enum TranslatorEventType
    {
        /// <summary>
        /// Native code uses these values as array indices, so they must stay contiguous from zero.
        /// Add new members only at the end and update the native copy too.
        /// </summary>
        UndefinedHeader     = 0,
        ConnectionError     = 1,
        UnhandledException  = 2,
        Informational       = 3,
        Other               = 4,
        SyntaxError         = 5,
    }
}
