using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Class must be derived from the virtual InterceptorBehavior class
    /// Class also should be decorated with Behavior attribute
    /// </summary>
    public abstract class InterceptorBehavior
    {
        /// <summary>
        /// Raises a custom SRQ with a reason text and a status byte value. The countdown and
        /// clear-mask arguments are passed as given.
        /// </summary>
        public delegate void CustomServiceRequestDelegate(String reasonString, byte statusByteValue, int forceStbClearCountdown, byte statusByteForceClearMask);
        public delegate ReadOnlyCollection<string> CommandHistoryDelegate();
        public delegate void SetBitPatternDelegate(byte bitPattern);
        public delegate byte GetBitPatternDelegate();
        public delegate void SetBoolDelegate(bool enabled);
        public delegate bool GetBoolDelegate();
        /// <summary>
        /// Lets a module call a named method on another module, chosen by targetModuleId.
        /// </summary>
        public delegate object ModuleMethodDelegate(InterceptorBehavior source, string targetModuleId, string command, params object[] arguments);
        
        /// <summary>
        /// Override this method to initialize mocking modules
        /// Method is called before mocking start (constructors, etc.)
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Override this method to initialize configuration options
        /// Method is called before mocking start (before constructors, etc.)
        /// </summary>
        public virtual void InitializeOptions(Dictionary<string, string> keyValuePairs)
        {
        }
        
        /// <summary>
        /// Override this method to clean up before quitting
        /// Method is called after TCP remoting has been stopped
        /// </summary>
        public virtual void Teardown()
        {
        }
        
        /// <summary>
        /// Override this method to handle a VISA session open event
        /// </summary>
        public virtual void SessionOpen(VisaDevicePipeline deviceHandle)
        {
        }
        
        /// <summary>
        /// Override this method to handle a VISA session close event
        /// </summary>
        public virtual void SessionClose()
        {
        }
        
        /// <summary>
        /// Override this method to receive the delegate required to request the command history
        /// </summary>
        public virtual void RegisterCommandHistoryCallback(CommandHistoryDelegate historyCallback)
        {
        }

        /// <summary>
        /// Override this method to receive callback for script to fire custom SRQ
        /// </summary>
        public virtual void RegisterFireCustomSrqCallback(CustomServiceRequestDelegate customServiceRequestDelegate)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to retrieve SRQ enable mask 
        /// </summary>
        public virtual void RegisterServiceRequestEnableGetCallback(GetBitPatternDelegate srqGetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to set SRQ enable mask 
        /// </summary>
        public virtual void RegisterServiceRequestEnableSetCallback(SetBitPatternDelegate srqSetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to clear Status Byte register bits 
        /// </summary>
        public virtual void RegisterStatusByteClearBitsCallback(SetBitPatternDelegate stbClearCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to read Status Byte
        /// </summary>
        public virtual void RegisterStatusByteReadCallback(GetBitPatternDelegate stbGetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to set Status Byte register bits 
        /// </summary>
        public virtual void RegisterStatusByteSetBitsCallback(SetBitPatternDelegate stbSetCallback)
        {
        }

        /// <summary>
        /// Override this method to receive callback for script to enable/disable shortcut SCPI
        /// </summary>
        public virtual void RegisterShortcutScpiEnableSetCallback(SetBoolDelegate shortcutScpiSetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to query shortcut SCPI enable/disable status
        /// </summary>
        public virtual void RegisterShortcutScpiEnableGetCallback(GetBoolDelegate shortcutScpiGetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to enable/disable MultiQueryResponse
        /// </summary>
        public virtual void RegisterMultiQueryEnableSetCallback(SetBoolDelegate multiQuerySetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for script to query MultiQueryResponse status
        /// </summary>
        public virtual void RegisterMultiQueryEnableGetCallback(GetBoolDelegate multiQueryGetCallback)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for the event of a pplication receiving a SRQ
        /// </summary>
        public virtual void ServiceRequestChangedOnTarget(string deviceId, byte statusByteValue, out bool srqHandled)
        {
            // Default does not claim the SRQ, so it is passed on for normal handling.
            srqHandled = false;
        }
        
        /// <summary>
        /// Override this method to receive callback for thenotification of a SRQ that occurred external to the TCL library
        /// </summary>
        public virtual void ServiceRequestChangedOnListener(string info)
        {
        }
        
        /// <summary>
        /// Override this method to receive callback for event where target application reports a received command
        /// </summary>
        public virtual void ReportTranslatorEvent(TranslatorEventType eventType, string summaryData, string detailDate, out bool handled)
        {
            // Default reports the event as not handled.
            handled = false;
        }
        
        /// <summary>
        /// Gets the ID for this behavior module
        /// </summary>
        public virtual string ModuleMethodId
        {
            // Empty means this module has not set an id.
            get { return string.Empty; }
        }
        
        /// <summary>
        /// Sends a module method command to another behavior module.
        /// </summary>
        /// <param name="command">command for the module method (not case sensitive).</param>
        /// <param name="arguments">0 to X arguments as required by the called module method.</param>
        /// <returns>return value from the called module method.</returns>
        public virtual object ModuleMethod(string command, params object[] arguments)
        {
            // Default has no module methods and returns null for every command.
            return null;
        }
        
        /// <summary>
        /// Override this method to receive callback for module method invocation.
        /// </summary>
        public virtual void RegisterModuleMethodCallback(ModuleMethodDelegate moduleMethodCallback)
        {
        }
        
        /// <summary>
        /// Override this method to handle notification of instrument select switch.
        /// </summary>
        public virtual void InstrumentSelect(string instrumentSelectId)
        {
        }
    }
}
