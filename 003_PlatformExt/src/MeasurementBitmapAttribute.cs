namespace Platform.Ext
{
    /// <summary>
    /// Associates a result type with the measurement bitmap it is created for.
    /// </summary>
    internal class MeasurementBitmapAttribute : System.Attribute
    {
        /// <summary>
        /// Measurement bitmap of the result type.
        /// </summary>
        public int Bitmap { get; set; }

        /// <summary>
        /// The bitmap is the key under which ResultBase.ResultTypes registers the decorated result
        /// type.
        /// </summary>
        public MeasurementBitmapAttribute(int bitmap)
        {
            Bitmap = bitmap;
        }
    }
}
