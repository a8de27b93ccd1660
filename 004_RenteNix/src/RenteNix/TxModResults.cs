using Platform.Ext;

// DO NOT CHANGE NAMESPACE
namespace RenteNix
{
	public partial class RaldaVio
	{
		// DO NOT CHANGE FORMAT OF STRUCTURE NAME (e.g. "TxModResults")
		public partial class TxModResults
		{
            // This function will be called everytime before measurements
			public void Reset()
			{
				// reset data to error codes
                for (int chain = 0; chain < BurstGood.Length;chain++)
				{
					// Every per-chain array is sized by InitializeAcq, and the loop runs to
					// BurstGood.Length, so InitializeAcq must run first or this throws on a null
					// array.
					Integrity[chain] = ResultBase.IntegrityIndicator.NoData;
					BurstGood[chain] = false;
					// 9.91e-37 is the "no result" marker used for every numeric field, so any
					// value still equal to it after a measurement was never written.
					BurstPowerAvg[chain] = 9.91e-37;
					BurstPowerAvgMin[chain] = 9.91e-37;
					BurstPowerAvgMax[chain] = 9.91e-37;
					BurstPowerPeak[chain] = 9.91e-37;
					BurstPowerPeakMin[chain] = 9.91e-37;
					BurstPowerPeakMax[chain] = 9.91e-37;
					EvmChain[chain] = 9.91e-37;
					EvmChainMin[chain] = 9.91e-37;
					EvmChainMax[chain] = 9.91e-37;
					EvmStream[chain] = 9.91e-37;
					EvmStreamMin[chain] = 9.91e-37;
					EvmStreamMax[chain] = 9.91e-37;
					DataRate[chain] = 9.91e-37;
					FrequencyErrorHz[chain] = 9.91e-37;
					FrequencyErrorPpm[chain] = 9.91e-37;
					ClockErrorHz[chain] = 9.91e-37;
					ClockErrorPpm[chain] = 9.91e-37;
					AmplitudeError[chain] = 9.91e-37;
					AmplitudeErrorMin[chain] = 9.91e-37;
					AmplitudeErrorMax[chain] = 9.91e-37;
					PhaseError[chain] = 9.91e-37;
					PhaseErrorMin[chain] = 9.91e-37;
					PhaseErrorMax[chain] = 9.91e-37;
					IqLeakage[chain] = 9.91e-37;
					// A fresh 5000-entry array is allocated for each chain on every reset, so any
					// references held to the old per-symbol arrays stop seeing updates.
					EvmSymbol[chain] = new double[5000]; // allocate the space
					for (int subcarrier = 0; subcarrier < 5000; subcarrier++)
						EvmSymbol[chain][subcarrier] = 9.91e-37;
                    // An empty string marks a chain that has no plan yet.
                    RUTPlan[chain] = "";
                    FEC[chain] = 9.91e-37;
                    DCM[chain] = 9.91e-37;
                }
			}
			//
			// add this function to initialize your results (optional)
			// this is an example which shows how to initialize the 
			// arrays that are contained in the structure
			public void InitializeAcq(int numAcq) // this could be number of chains
			{
				// Reallocating replaces every array, so any values written before this call are
				// lost and any arrays captured earlier are left stale.
				Integrity			        = new ResultBase.IntegrityIndicator[numAcq];
				BurstGood			        = new bool[numAcq];
				BurstPowerAvg		        = new double[numAcq];
				BurstPowerAvgMin	        = new double[numAcq];
				BurstPowerAvgMax	        = new double[numAcq];
				BurstPowerPeak		        = new double[numAcq];
				BurstPowerPeakMin	        = new double[numAcq];
				BurstPowerPeakMax	        = new double[numAcq];
				EvmChain			        = new double[numAcq];
				EvmChainMin			        = new double[numAcq];
				EvmChainMax			        = new double[numAcq];
				EvmStream			        = new double[numAcq];
				EvmStreamMin		        = new double[numAcq];
				EvmStreamMax		        = new double[numAcq];
				DataRate			        = new double[numAcq];
				FrequencyErrorHz	        = new double[numAcq];
				FrequencyErrorPpm	        = new double[numAcq];
				ClockErrorHz		        = new double[numAcq];
				ClockErrorPpm		        = new double[numAcq];
				AmplitudeError		        = new double[numAcq];
				AmplitudeErrorMin	        = new double[numAcq];
				AmplitudeErrorMax	        = new double[numAcq];
				PhaseError			        = new double[numAcq];
				PhaseErrorMin		        = new double[numAcq];
				PhaseErrorMax		        = new double[numAcq];
				IqLeakage			        = new double[numAcq];
                RUTPlan                     = new string[numAcq];
                FEC                         = new double[numAcq];
                DCM                         = new double[numAcq];

                // Only the outer array is created here. The loop below fills each chain slot,
                // because a jagged array starts with null rows.
                EvmSymbol                   = new double[numAcq][];

				for (int chain = 0; chain < numAcq; chain++)
				{
                    //initilize EVMsymbol for w6 to 5000 for N7617C and N7625C
                    EvmSymbol[chain] = new double[5000];
					for (int subcarrier = 0; subcarrier < 5000; subcarrier++)
						EvmSymbol[chain][subcarrier] = 9.91e-37;
                }
			}
		}

		/// <summary>
		/// Holds per-chain EVM symbol arrays plus an averaging count, sized to
		/// m_wlamMaxMimoChannels rather than to the acquisition count.
		/// </summary>
		public class TxEvmSymbolResults
		{
			public double[][] EvmSymbol = new double[m_wlamMaxMimoChannels][];
			public int[] averageNumber = new int[m_wlamMaxMimoChannels];
			//initialize the average number to 1
			public TxEvmSymbolResults()
			{
				for (int chain = 0; chain < m_wlamMaxMimoChannels; chain++)
				{
					EvmSymbol[chain] = new double[5000];
					// An average number of 1 marks the first pass, as ReplaceIfSmaller in
					// SmaskResults does with curAvg.
					averageNumber[chain] = 1;
				}
			}

			//reset all EVM Symbol results to NA result
			public void Reset()
			{
				for (int chain = 0; chain < m_wlamMaxMimoChannels; chain++)
				{
					EvmSymbol[chain] = new double[5000];
					for (int i = 0; i < EvmSymbol[chain].Length;  i++ )
						EvmSymbol[chain][i] = 9.91e-37;
					averageNumber[chain] = 1;  // reset average number to 1
				}
			}
		}
	}
}
