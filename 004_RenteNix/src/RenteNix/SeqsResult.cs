

/*
 * Bundles one sequence's modulation, occupied-bandwidth and spectrum-mask results and sizes all
 * three per acquisition.
 */
namespace RenteNix
{
    public partial class RaldaVio
    {
        public class SeqsResult
        {
            public TxModResults m_txModResults;
            public ObwResults m_obwResults;
            public SmaskResults m_smaskResults;

            /// <summary>
            /// Call this before using the fields, which stay null until then; only the modulation
            /// results are Reset to the 9.91e-37 and NoData placeholders.
            /// </summary>
            public void SeqsResults(int numAcq)
            {
                m_txModResults = new TxModResults();
                m_obwResults = new ObwResults();
                m_smaskResults = new SmaskResults();

                m_txModResults.InitializeAcq(numAcq);
                m_obwResults.InitializeAcq(numAcq);
                m_smaskResults.InitializeAcq(numAcq);

                m_txModResults.Reset();
            }
        }
    }
}
