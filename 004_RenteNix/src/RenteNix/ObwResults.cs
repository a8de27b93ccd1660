using Platform.Ext;

// DO NOT CHANGE NAMESPACE
namespace RenteNix
{
	public partial class RaldaVio
	{
		// DO NOT CHANGE FORMAT OF STRUCTURE NAME (e.g. "ObwResults")
		public class ObwResults
		{
			/// <summary>
			/// Default sizing to m_wlamMaxMimoChannels lets the object be used before
			/// InitializeAcq, which then resizes to the real chain count.
			/// </summary>
			public ResultBase.IntegrityIndicator[] Integrity = new ResultBase.IntegrityIndicator[m_wlamMaxMimoChannels];
			public bool[] BurstGood = new bool[m_wlamMaxMimoChannels];
			public double[] Obw = new double[m_wlamMaxMimoChannels];
			public void InitializeAcq(int numAcq) // this could be number of chains
			{
				// Reallocation discards earlier results; the new arrays start as NoData-equivalent
				// defaults, false and 0.0.
				Integrity = new ResultBase.IntegrityIndicator[numAcq];
				BurstGood = new bool[numAcq];
				Obw       = new double[numAcq];
			}
		}
	}
}
