using System;

namespace Platform.Ext
{
    /// <summary>
    /// Flags representing an instrument's current operation status
    /// </summary>
    [Flags]
    public enum OperationStatus
    {
        /// <summary>
        /// The instrument is not currently taking any action
        /// </summary>
        Idle = 0,
        /// <summary>
        /// The instrument is in the process of performing calibration
        /// </summary>
        Calibrating = 1 << 0,
        /// <summary>
        /// The instrument is in the process of performing a measurement
        /// </summary>
        Measuring = 1 << 4,
        /// <summary>
        /// The instrument is waiting for an external trigger to start its next operation
        /// </summary>
        WaitingForTrigger = 1 << 5
    }
}
