namespace Platform
{
    /// <summary>
    /// GSM standard frequency bands.
    /// </summary>
    public enum GsmBand
    {
        /// <summary>
        /// GSM850 downlink frequency band.
        /// </summary>
        GSM850 = 850,

        /// <summary>
        /// GSM 900 (extended) frequency band. Uplink frequencies.
        /// </summary>
        EGSM = 900,

        /// <summary>
        /// DCS 1800 frequency band.
        /// </summary>
        DCS1800 = 1800,

        /// <summary>
        /// PCS 1900 frequency band.
        /// </summary>
        PCS1900 = 1900
    }
}
