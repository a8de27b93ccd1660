
namespace Platform.Ext
{
    /// <summary>
    /// This class is used to store mutli measument results, or measument results which do not have a specific container class.
    /// </summary>
    public class ResultGeneric : ResultBase
    {
        /// <summary>
        /// Raw data returned from the measument fetch.
        /// </summary>
        public double[] RawResults
        {
            get;
            private set;
        }

        internal override void Fill(double[] results)
        {
            // Keeps a reference to the caller's array, not a copy, so later changes to that array
            // show through RawResults.
            RawResults = results;
        }
    }
}
