namespace Platform
{
    /// <summary>
    /// State of an instrument.
    /// </summary>
    public enum StatusState
    {
        /// <summary>
        /// No connection has been attempted to be established with the instrument.
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// The instrument is connected.
        /// </summary>
        Connected,

        /// <summary>
        /// The instrument has been unresponsive.
        /// </summary>
        Unresponsive,

        /// <summary>
        /// An error has occurred with the instrument.
        /// </summary>
        Error,

        /// <summary>
        /// Currently trying to connect to the instrument.
        /// </summary>
        Connecting,

        /// <summary>
        /// Waiting for a trigger or other event before staring a measurement.
        /// </summary>
        WaitingForTrigger,

        /// <summary>
        /// The instrument is ready.
        /// </summary>
        Armed,

        /// <summary>
        /// Time out while waiting for a trigger.
        /// </summary>
        TriggerTimeout,

        /// <summary>
        /// Connected and not measuring.
        /// </summary>
        Idle,

        /// <summary>
        /// The instrument cannot be used (not opened, or lost).
        /// </summary>
        Unavailable,

        /// <summary>
        /// A measurement is running.
        /// </summary>
        Measuring,

        /// <summary>
        /// The trigger did not arrive as expected.
        /// </summary>
        TriggerProblem,

        /// <summary>
        /// The connection was lost or closed.
        /// </summary>
        Disconnected
    }
}
