/*
 * Declares what an instrument configuration must provide: checks for its application and for
 * errors, the listener types it supports, per-listener state, and applying or restoring settings.
 */
using System.Collections.Generic;

namespace Agilent.Interceptor.Framework
{
    public interface IInstrumentConfig
    {
        bool AppExists();

        bool ErrorsExist(out string errorDetails);

        string ApplicationName { get; }

        string HelpDetails { get; }

        List<ListenerType> GetSupportedListeners();

        void RestoreDefaultState();

        void SetListenerState(ListenerType interfaceName, bool enabled);

        /// <summary>
        /// Gives back a bool and also a config string through the out parameter.
        /// </summary>
        bool GetListenerState(ListenerType interfaceName, out string config);

        void ApplyChanges();

        string GetApplyChangesPromptText();

        bool ShouldPromptForChanges { get; }

        bool IsInUse(ListenerType interfaceName, string config);
    }
}
