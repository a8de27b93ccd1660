using System;
using System.Linq;
using Platform.Ext;

// DO NOT CHANGE NAMESPACE
namespace RenteNix
{
	public partial class RaldaVio
	{
		// DO NOT CHANGE FORMAT OF STRUCTURE NAME (e.g. "SmaskResults")
		public class SmaskResults
		{
			/// <summary>
			/// These counts look unused in the shown code.
			/// </summary>
			private const int NumDsssoffsets = 3;
			private const int NumOfdmOffsets = 4;
      
			public ResultBase.IntegrityIndicator[] Integrity = new ResultBase.IntegrityIndicator[m_wlamMaxMimoChannels];
			public bool[] BurstGood = new bool[m_wlamMaxMimoChannels];
			public double[] overallPass = new double[m_wlamMaxMimoChannels];
			public Margin[] Margins = new Margin[m_wlamMaxMimoChannels];
			public Trace[] Traces = new Trace[m_wlamMaxMimoChannels];
			/// <summary>
			/// The static center frequency and OFDM flag are shared by every SmaskResults instance,
			/// so setting them affects all chains and later objects.
			/// </summary>
			private static double m_initCenterFreq = 0.0;
            public static double InitCenterFreq
            {
                get { return m_initCenterFreq; }
                set { m_initCenterFreq = value; }
            }
            public static bool m_initIsOfdm = true;
            public static bool InitIsOfdm
            {
                get { return m_initIsOfdm; }
                set { m_initIsOfdm = value; }
            }
            public int NumRanges;
            public double mask_freq_start;
            public double mask_freq_stop;
            public SmaskResults()
			{
				for(int chain=0; chain<m_wlamMaxMimoChannels; chain++)
				{
					Margins[chain] = new Margin();
					Traces[chain] = new Trace();
				}
			}

            public void InitializeAcq(int numAcq) // this could be number of chains
			{
                Integrity = new ResultBase.IntegrityIndicator[numAcq];
				BurstGood = new bool[numAcq];
				overallPass = new double[numAcq];
				// Margin and Trace objects are rebuilt per chain, because new reference-type
				// arrays hold nulls until filled.
				Margins = new Margin[numAcq];
				Traces = new Trace[numAcq];
				for (int chain=0; chain<numAcq; chain++)
				{
					overallPass[chain] = 0.0;
					Margins[chain] = new Margin();
					Traces[chain] = new Trace();
				}
			}

            public class Margin
			{
				//the true segment count is 12 
				public const int NumSegments = 12;

				public int NumMeas;
				public int BadCount = 0;
				/// <summary>
				/// Freqs and Margins are fixed at 12 entries, which is why NumMeas above 12 cannot
				/// be placed.
				/// </summary>
				public double[] Freqs = new double[NumSegments];
				/// <summary>
				/// Margins array. Sorted negative to positive. For DSSS, the first and last value
				/// must be on the PSD trace since they are calculated masks -- we check out margin values 
				/// but not out-of-band ranges for point on PSD.  Margins contained in remaining entries are
				/// always displayed and will be checked for out-of-band (out of band is defined
				/// when the positive and negative half of the arrays begin to have overlapping frequencies
				/// such that one can stop looking for points on the PSD).
				/// For OFDM, the number of margins is determined by the span.  These regions have flat limit but
				/// variable thresholds depending on the frequency (defined in the OFDM spectrum mask standards).
				/// The i+j frequnecy loop limits are override for 12 segments in GenerateOfdm and this override
				/// might need to be extended in future if more than 12 segments are  required.
				/// </summary>
				public double[] Margins = new double[NumSegments];
				//NumMeas can only be 6, 8, 10, 12
				public void AssignFreqs(double[] neg_freqs, double[] pos_freqs)
				{
					// Any NumMeas other than 6, 8, 10 or 12 matches no case and leaves Freqs
					// unchanged. neg_freqs and pos_freqs need at least NumMeas/2 entries each.
					switch(NumMeas)
					{
					case 6: //six out of twelve segments green, for DSSS maker display
						// The negative side is stored reversed, so Freqs runs from the farthest
						// negative offset through to the farthest positive. For 6 that gives
						// neg[2], neg[1], neg[0], pos[0], pos[1], pos[2].
						Freqs[0] = neg_freqs[2];
						Freqs[1] = neg_freqs[1];
						Freqs[2] =	neg_freqs[0];
						Freqs[3] = pos_freqs[0];
						Freqs[4] = pos_freqs[1];
						Freqs[5] = pos_freqs[2];
						Freqs[6]	= 0.0;
						Freqs[7]	= 0.0;
						Freqs[8]	= 0.0;
						Freqs[9] = 0.0;
						Freqs[10] = 0.0;
						Freqs[11] = 0.0;
						break;
					case 8: //eight out of twelve segments green
						Freqs[0] = neg_freqs[3];
						Freqs[1] = neg_freqs[2];
						Freqs[2] =	neg_freqs[1];
						Freqs[3] =	neg_freqs[0];
						Freqs[4] = pos_freqs[0];
						Freqs[5] = pos_freqs[1];
						Freqs[6] = pos_freqs[2];
						Freqs[7] = pos_freqs[3];
						Freqs[8]	= 0.0;
						Freqs[9] = 0.0;
						Freqs[10] = 0.0;
						Freqs[11] = 0.0;
						break;
					case 10: //ten out of twelve segments green, for OFDM maker display
						Freqs[0] = neg_freqs[4];
						Freqs[1] = neg_freqs[3];
						Freqs[2] =	neg_freqs[2];
						Freqs[3] =	neg_freqs[1];
						Freqs[4] = neg_freqs[0];
						Freqs[5] = pos_freqs[0];
						Freqs[6] = pos_freqs[1];
						Freqs[7] = pos_freqs[2];
						Freqs[8] = pos_freqs[3];
						Freqs[9] = pos_freqs[4];
						Freqs[10] = 0.0;
						Freqs[11] = 0.0;
						break;
					case 12: //twelve out of twelve segments green
						Freqs[0] = neg_freqs[5];
						Freqs[1] = neg_freqs[4];
						Freqs[2] =	neg_freqs[3];
						Freqs[3] =	neg_freqs[2];
						Freqs[4] =	neg_freqs[1];
						Freqs[5] = neg_freqs[0];
						Freqs[6] = pos_freqs[0];
						Freqs[7] = pos_freqs[1];
						Freqs[8] = pos_freqs[2];
						Freqs[9] = pos_freqs[3];
						Freqs[10] = pos_freqs[4];
						Freqs[11] = pos_freqs[5];
						break;
					}
				}
				public void AssignPowers(double[] neg_powers, double[] pos_powers)
				{
					// BadCount is cleared first so that repeated calls do not add to an earlier
					// count.
					BadCount = 0;
					double maxPower = 0.0;
					switch(NumMeas)
					{
					case 6: //six out of twelve segments green, for DSSS maker display
						Margins[0] = neg_powers[2];
						Margins[1] = neg_powers[1];
				        // The two inner segments are made relative to the larger of the two inner
				        // powers. For example, with neg[0]=-3 and pos[0]=-5, maxPower is -3,
				        // giving margins of 0 and -2.
				        maxPower = Math.Max(neg_powers[0],pos_powers[0]);
                        Margins[2] = neg_powers[0]-maxPower;//For DSSS made margin can be greater than 0 and still go Pass 
						Margins[3] = pos_powers[0]-maxPower;
						Margins[4] = pos_powers[1];
						Margins[5] = pos_powers[2];
						Margins[6]	= 0.0;
						Margins[7]	= 0.0;
						Margins[8]	= 0.0;
						Margins[9] = 0.0;
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 8: //eight out of twelve segments green
						Margins[0] = neg_powers[3];
						Margins[1] = neg_powers[2];
						Margins[2]	= neg_powers[1];
						maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[3] = neg_powers[0]- maxPower;
						Margins[4] = pos_powers[0]-maxPower;
						Margins[5] = pos_powers[1];
						Margins[6] = pos_powers[2];
						Margins[7] = pos_powers[3];
						Margins[8]	= 0.0;
						Margins[9] = 0.0;
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 10: //ten out of twelve segments green, for OFDM maker display
						Margins[0] = neg_powers[4];
						Margins[1] = neg_powers[3];
						Margins[2]	= neg_powers[2];
						Margins[3]	= neg_powers[1];
						maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[4] = neg_powers[0]-maxPower;
						Margins[5] = pos_powers[0]-maxPower;
						Margins[6] = pos_powers[1];
						Margins[7] = pos_powers[2];
						Margins[8] = pos_powers[3];
						Margins[9] = pos_powers[4];
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 12: //twelve out of twelve segments green
						Margins[0] = neg_powers[5];
						Margins[1] = neg_powers[4];
						Margins[2] =	neg_powers[3];
						Margins[3] =	neg_powers[2];
						Margins[4] =	neg_powers[1];
                        maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[5] = neg_powers[0] - maxPower;
						Margins[6] = pos_powers[0] - maxPower;
						Margins[7] = pos_powers[1];
						Margins[8] = pos_powers[2];
						Margins[9] = pos_powers[3];
						Margins[10] = pos_powers[4];
						Margins[11] = pos_powers[5];
						break;
					}

                    // The loop starts at 1, so segment 0 is never counted, and only positive
                    // margins are counted as bad.
                    for(int i=1;i<NumMeas;i++)//The first measurement is always 0. Do not inclulde it in count.  Only the max power DUT point margin. 
					{
						if(Margins[i] > 0.0)
						{
							BadCount++;
						}
					}
				}

				private void ReplaceIfSmaller(int curAvg, int margIx, int pwrIx, ref double[] Powers, ref double[] OffsFreqs)
				{
					// When curAvg is 1 the value is taken unconditionally, so the first average
					// overwrites stale data. After that, the smallest power seen is kept together
					// with its frequency.
					if(Powers[pwrIx] < Margins[margIx] || curAvg == 1)
					{
						Margins[margIx] = Powers[pwrIx];
						Freqs[margIx] = OffsFreqs[pwrIx];
					}
				}

				//NumMeas can only be 6, 8, 10, 12
				public void AssignMaxPowersAndFreqs(int curAvg, double[] neg_powers, double[] pos_powers, 
					double[] neg_freqs, double[] pos_freqs)
				{
					BadCount = 0;
					double maxPower = 0.0;
					switch(NumMeas)
					{
					case 6: //six out of twelve segments green, for DSSS maker display
						ReplaceIfSmaller(curAvg, 0, 2, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 1, 1, ref neg_powers, ref neg_freqs);
						maxPower = Math.Max(neg_powers[0],pos_powers[0]);
						// This case subtracts maxPower here, as AssignPowers and the
						// 12-segment case do.
						Margins[2] = neg_powers[0] - maxPower;
						Margins[3] = pos_powers[0] - maxPower;
						ReplaceIfSmaller(curAvg, 4, 1, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 5, 2, ref pos_powers, ref pos_freqs);
						Margins[6]	= 0.0;
						Margins[7]	= 0.0;
						Margins[8]	= 0.0;
						Margins[9] = 0.0;
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 8: //eight out of twelve segments green
						ReplaceIfSmaller(curAvg, 0, 3, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 1, 2, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 2, 1, ref neg_powers, ref neg_freqs);
						maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[3] = neg_powers[0] - maxPower;
						Margins[4] = pos_powers[0] - maxPower;
						ReplaceIfSmaller(curAvg, 5, 1, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 6, 2, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 7, 3, ref pos_powers, ref pos_freqs);
						Margins[8]	= 0.0;
						Margins[9] = 0.0;
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 10: //ten out of twelve segments green, for OFDM maker display
						ReplaceIfSmaller(curAvg, 0, 4, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 1, 3, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 2, 2, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 3, 1, ref neg_powers, ref neg_freqs);
						maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[4] = neg_powers[0] - maxPower;
						Margins[5] = pos_powers[0] - maxPower;
						ReplaceIfSmaller(curAvg, 6, 1, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 7, 2, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 8, 3, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 9, 4, ref pos_powers, ref pos_freqs);
						Margins[10] = 0.0;
						Margins[11] = 0.0;
						break;
					case 12: //twelve out of twelve segments green
                        ReplaceIfSmaller(curAvg, 0, 5, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 1, 4, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 2, 3, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 3, 2, ref neg_powers, ref neg_freqs);
						ReplaceIfSmaller(curAvg, 4, 1, ref neg_powers, ref neg_freqs);
						maxPower = Math.Max(neg_powers[0], pos_powers[0]);
						Margins[5] = neg_powers[0]-maxPower;
						Margins[6] = pos_powers[0]-maxPower;
						ReplaceIfSmaller(curAvg, 7, 1, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 8, 2, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 9, 3, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 10, 4, ref pos_powers, ref pos_freqs);
						ReplaceIfSmaller(curAvg, 11, 5, ref pos_powers, ref pos_freqs);
						break;
					}

					// This count covers all 12 entries, including index 0 and any zero-filled
					// unused slots, and zeros are not counted.
					for(int i=0; i<Margins.Length; i++)
					{
						if(Margins[i] > 0.0)
						{
							BadCount++;
						}
					}
				}
			}

			public class Trace
			{
				/// <summary>
				/// Spectrum mask trace and associated frequencies.
				/// </summary>
				public double[] Powers = new double[1];
				/// <summary>
				/// For OFDM the positive and negative values are calculated to fille out the array.
				/// For DSSS, they will be measured from the trace.
				/// </summary>
				public double[] Freqs = new double[1];

				public void AssignResults(double[] trace_points)
				{
					// Powers is reallocated only when the length changes, so repeated traces of
					// the same size reuse one array.
					if (Powers.Length != trace_points.Length)
						Powers = new double[trace_points.Length];
					double maxPower = trace_points.Max();
					for (int i = 0; i < trace_points.Length; i++)
					{
						// Powers are normalised so that the peak is 0 dB. For example, a trace of
						// [-10, -4, -7] becomes [-6, 0, -3]. An empty trace makes Max throw.
						Powers[i] = trace_points[i] - maxPower;
					}
				}

				public void CalculateSmaskFrequencies(double smask_span)
				{
					// Freqs follows Powers, so AssignResults must run first or only the single
					// default entry gets a frequency.
					if (Freqs.Length != Powers.Length)
						Freqs = new double[Powers.Length];
					int center_index = Freqs.Length / 2;
					//The calculated freqs of the Smask are simply the points that immediately enclose 
					//the three regions - for example 7.5MHz to 15 MHz, the points are -15 to -7.5, and 7.5 and 15.
					//The measured frequencies for DSSS bandwidth will be measured directly when margin is
					//available in descending order but not out-of-band, indicating something bad happened
					//in the point of PSD measurements.  
					Freqs[center_index] = SmaskResults.InitCenterFreq;
					// Points are spread evenly over the span around InitCenterFreq. For example,
					// with 5 points and a 20 MHz span, the step is 5 MHz, giving offsets of -10,
					// -5, 0, 5 and 10 MHz. With an even length, the lower side has one point more.
					double step_size = smask_span / (Freqs.Length - 1);
					int pos_ix = center_index + 1;
					int neg_ix = center_index - 1;
					for (int i = 1; pos_ix < Freqs.Length; i++)
					{
						double offset = step_size * i;
						Freqs[pos_ix++] = SmaskResults.InitCenterFreq + offset;
						Freqs[neg_ix--] = SmaskResults.InitCenterFreq - offset;
					}
					if (neg_ix == 0)
						Freqs[0] = SmaskResults.InitCenterFreq - step_size * center_index;
				}
			}
		}
	}
}
