/*
 * Handles intercepted WLAN commands of two kinds: queries that return per-segment list results,
 * and commands that set up the signal sources (port routing, reset, ARB waveform loading, standard
 * and output state). The result queries run one shared fetch with the current list configuration,
 * but only while bFetchDone is false, and then format one measurement array from the first entry
 * of sequencesResult. The ARB load handlers keep the last port mask, waveform parameter and stream
 * count in fields, so a repeated identical request on the multi-port models returns without
 * reloading. They also record each waveform's sample rate and size in dictionaries keyed by file
 * name. On PXA and MXG every per-port loop is forced to a single pass, and output commands go to
 * m_exmInsts.Inst(1).
 */
using System;
using System.IO;
using System.Windows.Forms;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
	public partial class RaldaVio : InterceptorBehavior
	{
		/// <summary>
		/// Returns the clock error in Hz for each list segment. The first result query after
		/// bFetchDone is cleared runs WlanFetchList with the stored modulation, spectrum mask,
		/// power and average settings. While the flag stays true, later queries reuse the results
		/// already in sequencesResult without measuring again.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:ECLock:HZ?")]
		public string WlanCalculateListSegmentEClockHz(string[] parms)
		{
			// A result query is not a trigger-arm command, so the flag that records an arm on the
			// previous command is cleared.
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			// Only sequencesResult[0] is read. ActiveResultList receives the segment count, the
			// modulation-enable configuration, the integrity array and the value array.
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfModulation, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.ClockErrorHz);
		}

		/// <summary>
		/// Same fetch and format path as the Hz query, but returns the clock error in ppm.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:ECLock[:PPM]?")]
		public string WlanCalculateListSegmentEClockPpm(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfModulation, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.ClockErrorPpm);
		}

		/// <summary>
		/// Same pattern, returning the frequency error in Hz from the modulation results.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:EFRequency:HZ?")]
		public string WlanCalculateListSegmentEFrequencyHz(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfModulation, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.FrequencyErrorHz);
		}

		/// <summary>
		/// Same pattern, returning the frequency error in ppm.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:EFRequency[:PPM]?")]
		public string WlanCalculateListSegmentEFrequencyPpm(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfModulation, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.FrequencyErrorPpm);
		}

		/// <summary>
		/// Same pattern, returning the IQ leakage values.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:LEAKage?")]
		public string WlanCalculateListSegmentLeakage(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfModulation, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.IqLeakage);
		}

		/// <summary>
		/// Same pattern, but the power configuration takes the place of the modulation
		/// configuration, so segments are selected by the power setting.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:POWer:AVERage?")]
		public string WlanCalculateListSegmentPowerAverage(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfPower, sequencesResult[ei].m_txModResults.Integrity, sequencesResult[ei].m_txModResults.BurstPowerAvg);
		}

		/// <summary>
		/// Uses the spectrum-mask configuration together with the spectrum-mask integrity and
		/// overall pass arrays instead of the modulation results.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:SMASk:MARGin:VIOLation?")]
		public string WlanCalculateListSegmentSmaskMarginViolation(string[] parms)
		{
			bTrigArmedOnLastCommand = false;

			if (!bFetchDone)
			{
				WlanFetchList(m_wlanSenseListConfModulation, m_wlanSenseListConfSmask, m_wlanSenseListConfPower, m_wlanSenseListAverageCount);
				bFetchDone = true;
			}
			int ei = 0;
			return ActiveResultList(m_wlanSenseListSegmentCount, m_wlanSenseListConfSmask, sequencesResult[ei].m_smaskResults.Integrity, sequencesResult[ei].m_smaskResults.overallPass);
		}

		/// <summary>
		/// Defines the instrument paths behind a DUT port mask. VXT uses its own routing call and a
		/// waveform directory on C:, creating the directory if it is absent. Every other model uses
		/// the generic routing call with a directory on D:, which is not created here.
		/// </summary>
		[Intercept("QCOM:WLAN:SOURce:ROUTe:PMASk")]
		[Intercept("QCOM:WLAN:SOURce:ROUTe[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:ROUTe[:PMASk]")]
		public void WlanSourceRouteDefinePort(string fullText, int pmasIndex, int dut_port_mask, string[] inst_paths)
		{
			if (m_model == InstrumentModel.VXT)
			{
				WlanRouteDefinePort_VXT(dut_port_mask, inst_paths, true, m_wlanSourcePorts[pmasIndex], "QCOM:WLAN:SOURce:ROUTe[:DEFINE][:PMASk]");
				wlanGenerator.destinationDir = "C:\\NVARB";

				if (!Directory.Exists(@"C:\NVARB\"))
				{
					Directory.CreateDirectory(@"C:\NVARB\");
				}

			}
			else
			{
				WlanRouteDefinePort(dut_port_mask, inst_paths, true, m_wlanSourcePorts[pmasIndex], "QCOM:WLAN:SOURce:ROUTe[:DEFINE][:PMASk]");
				wlanGenerator.destinationDir = "D:\\NVARB";

			}

		}

		[Intercept("QCOM:WLAN:SOURce:PORT")]
		[Intercept("QCOM:WLAN:SOURce:PMASk")]
		public void WlanSourcePort(string fullText, int pmasIndex, int dut_port_mask)
		{
			// PXA gets no active-mask change; every other model applies the mask to the chosen
			// source port set.
			if (m_model != InstrumentModel.PXA)
			{
				WlanSetActivePortMask(dut_port_mask, m_wlanSourcePorts[pmasIndex], "QCOM:WLAN:SOURce:PMASk");
			}

		}

		/// <summary>
		/// Resets the sources and then the per-port repeat and trigger settings.
		/// </summary>
		[Intercept("QCOM:WLAN:SOURce:RESet[:PMASk]")]
		[Intercept("QCOM:WLAN:SOURce:RESet[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:RESet:PMASk")]
		public void WlanSourceReset(string fullText, int pmasIndex, int dut_port_mask)
		{
			if (m_model == InstrumentModel.PXA)
			{
				// The PXA path resets the single instrument and then waits on *OPC? so that the
				// reset finishes before any following command.
				m_exmInsts.CheckMessageSession();
				m_exmInsts.Inst(1).Write("*RST");
				m_exmInsts.Inst(1).Query("*OPC?");
			}
			else
			{
				// On the other models, synchronized playback is stopped first. Each instrument in
				// the mask is then preset and waited on in turn, and the test speed flag is reset.
				WlanQueryAndStopSourceSync(pmasIndex);
				foreach (InstIo inst_src in m_wlanSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
				{
					inst_src.Write(":SOUR:PRES");
					inst_src.Query("*OPC?");
				}

				resetTestSpeedFlag();
			}

			// This runs for every model: each repeat count returns to 0 and each trigger type
			// returns to continuous.
			for (int q = 0; q < m_wlanRepeatCount.Length; q++)
			{
				m_wlanRepeatCount[q] = 0;
				m_wlanTrigTypes[q] = TrigType.CONT;
			}

		}

		/// <summary>
		/// Loads an ARB waveform on each port in the mask. File names are either given by the
		/// caller or built from the standard and rate. After each load the sample rate and size are
		/// recorded and, for multi-stream setups, the sync configuration is written.
		/// </summary>
		[Intercept("QCOM:WLAN:SOURce:ARB:LOAD:PMASk")]
		[Intercept("QCOM:WLAN:SOURce:ARB:LOAD[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]")]
		public void WlanSourceArbLoad(string fullText, int pmasIndex, int dut_port_mask, string enum_wfm_parameter, int stream_count, string[] wfm_filenames = null)
		{
			m_wlanWlanSourceMethod = WlanSourceMethod.ARBLoad;

			// Any change of port set or DUT mask since the previous load marks the waveform as
			// changed, which rules out the skip check below.
			if (pmasIndex != latestArbPmask || dut_port_mask != latestDutPortMask_Source)
			{
				b_wfmChangeFlag = true;
			}

			latestArbPmask = pmasIndex;
			latestDutPortMask_Source = dut_port_mask;


			if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
			{
				// Substring drops the first and last characters, so the parameter must arrive
				// wrapped in quotes with a length of at least 2, for example "AC80_MCS7" with its
				// quotes becomes AC80_MCS7. When this matches the cached parameter and the stream
				// count is unchanged and no sync stop is forced, nothing is reloaded.
				if (!b_wfmChangeFlag)
				{
					//Remove " from enum_wfm_parameter str
					string enum_wfm_parameter_org = enum_wfm_parameter.Substring(1, enum_wfm_parameter.Length - 2);

					if (m_wlanSourceArbEnumWfmParameter == enum_wfm_parameter_org && stream_count == m_sourceStreamCount && !b_forceSyncStop)
					{
						return;
					}
				}

				// From here a reload always happens, so synchronized playback is stopped before
				// any waveform changes.
				b_wfmChangeFlag = true;
				b_forceSyncStop = false;

				WlanSourcesSyncStop();
				bTrigArmedOnLastCommand = false;
			}
			else
			{
				bTrigArmedOnLastCommand = false;
				dut_port_mask = 1; // this will force loop to execute once
			}

			// Normalizes every given name: single quotes are removed, .wfm is appended unless the
			// name already ends in .wfm or .bin in any case, and the result is rewrapped in single
			// quotes. For example, abc becomes 'abc.wfm' and x.BIN stays as 'x.BIN'.
			if (wfm_filenames != null)
			{
				for (int i = 0; i < wfm_filenames.Length; i++)
				{
					string wfm_file = wfm_filenames[i].Replace("'", "");

					if (StringExtension.GetLast(wfm_file, 4).ToUpper() != ".WFM" && StringExtension.GetLast(wfm_file, 4).ToUpper() != ".BIN")
					{
						wfm_file = wfm_file + ".wfm";
					}
					wfm_filenames[i] = "'" + wfm_file + "'";
				}
			}

			enum_wfm_parameter = enum_wfm_parameter.Replace("'", "");

			// Null and CW requests skip validation. The check can rewrite the parameter, the
			// stored standard and the rate through its ref arguments. On failure a command goes to
			// instrument 1 and nothing is loaded.
			if (!enum_wfm_parameter.Contains("Null") && !enum_wfm_parameter.ToLower().Contains("cw"))
			{
				if (!WlanSourceArbLoadParmsOk(pmasIndex, dut_port_mask, ref enum_wfm_parameter, stream_count, wfm_filenames, ref m_wlanSourceStdOld, ref m_wlanSourceRate, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]"))
				{
					m_exmInsts.Inst(1).Write("output off5");
					return;
				}
			}
			// The cache is emptied before loading and set again only after every port succeeds.
			// Any early return therefore leaves it empty, and the next identical request reloads.
			m_wlanSourceArbEnumWfmParameter = "";
			// Splits the parameter on underscores. The last token is the rate and the tokens
			// before it form the standard prefix, so AC80_MCS7 gives AC80 and MCS7.
			string[] wfms = enum_wfm_parameter.Split(new char[] { '_' });
			m_sourceStreamCount = stream_count;
			// loop is the position within the masked ports and indexes the file list and the
			// per-stream arrays. loop_v2 counts ports only for the ACT80 suffixes.
			int loop = 0;
			int loop_v2 = 0;
			foreach (int i in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
			{
				InstIo inst_src = m_wlanSourcePorts[pmasIndex].Inst(i);
				string wfm_std = "";
				string wfm_filename = "";

				if (wfm_filenames != null)
				{
					// Port N takes the Nth given name; ports beyond the list reuse the first name.
					if (loop < wfm_filenames.Length)
					{
						wfm_filename = wfm_filenames[loop].Trim();
					}
					else
					{
						wfm_filename = wfm_filenames[0].Trim();

					}
				}
				else
				{
					if (enum_wfm_parameter.ToLower().Contains("cw"))
					{
						wfm_filename = "'CW.bin'";
					}

					else if (fullText.Contains("20") && fullText.Contains("MCS9") && m_11axTemp != 0)
					{
						if (m_wlan11axGI.Contains("1/16"))
						{
							if (m_wlan11axHeLTF.Contains("2x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF2x_GI1_16.wfm'";
							}
							else if (m_wlan11axHeLTF.Contains("4x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF4x_GI1_16.wfm'";
							}
							else
							{
								wfm_filename = "'11ax_80_MCS11_LTF1x_GI1_16.wfm'";
							}

						}
						else if (m_wlan11axGI.Contains("1/8"))
						{
							if (m_wlan11axHeLTF.Contains("2x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF2x_GI1_8.wfm'";
							}
							else if (m_wlan11axHeLTF.Contains("4x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF4x_GI1_8.wfm'";
							}
							else
							{
								wfm_filename = "'11ax_80_MCS11_LTF1x_GI1_8.wfm'";
							}

						}
						else
						{
							if (m_wlan11axHeLTF.Contains("2x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF2x_GI1_4.wfm'";
							}
							else if (m_wlan11axHeLTF.Contains("4x"))
							{
								wfm_filename = "'11ax_80_MCS11_LTF4x_GI1_4.wfm'";
							}
							else
							{
								wfm_filename = "'11ax_80_MCS11_LTF1x_GI1_4.wfm'";
							}

						}

					}

					else if (fullText.Contains("AX"))
					{
						// Rebuilds the prefix from every token except the last. For the tokens
						// BW80 and MCS7 this gives BW80_, which becomes HE80_ and then HE80_LDPC_.
						int j = 0;
						for (j = 0; j < wfms.Length - 1; j++)
						{
							wfm_std = wfm_std + wfms[j] + "_";
						}

						wfm_std = wfm_std.Replace("BW", "HE");
						wfm_std = wfm_std + "LDPC_";
						// The 11ax stream count replaces both the argument and the stored stream
						// count for the naming below.
						stream_count = m_wlan11axsteamcount;
						m_sourceStreamCount = m_wlan11axsteamcount;
						// Only the presence of MCS in the last token matters; the digit comes from
						// m_wlanSourceRate. Rates 0 to 9 append the digit, 10 appends A and 11
						// appends B. With several streams the stream count minus one comes first,
						// so 2 streams at rate 7 give MCS17. Any other rate appends nothing.
						if (wfms[j].ToUpper().Contains("MCS"))
						{
							if (m_wlan11axsteamcount > 1)
							{
								if (m_wlanSourceRate <= 9)
								{
									wfm_std = wfm_std + "MCS" + (m_wlan11axsteamcount - 1).ToString() + (m_wlanSourceRate).ToString();
								}
								else if (m_wlanSourceRate == 10)
								{
									wfm_std = wfm_std + "MCS" + (m_wlan11axsteamcount - 1).ToString() + "A";
								}
								else if (m_wlanSourceRate == 11)
								{
									wfm_std = wfm_std + "MCS" + (m_wlan11axsteamcount - 1).ToString() + "B";
								}
							}
							else
							{
								if (m_wlanSourceRate <= 9)
								{
									wfm_std = wfm_std + "MCS" + (m_wlanSourceRate).ToString();
								}
								else if (m_wlanSourceRate == 10)
								{
									wfm_std = wfm_std + "MCSA";
								}
								else if (m_wlanSourceRate == 11)
								{
									wfm_std = wfm_std + "MCSB";
								}
							}
						}

						// Payloads longer than 2000 select the _4K waveform variant.
						if (inst_src.SourceSettings.payloadLength > 2000)
						{
							wfm_std = wfm_std + "_4K";
						}
						// Streams outside the MI group select the _UNICAST variant.
						if (m_sourceMIGroup[loop] == false)
						{
							wfm_std = wfm_std + "_UNICAST";
						}

						// The port index is appended only for multi-stream loads, so the first
						// port at 2 streams gets 'QC_HE80_LDPC_MCS17_0.wfm'.
						string stream_num = stream_count > 1 ? "_" + (loop).ToString() : "";

						wfm_filename = "'QC_" + wfm_std;
						wfm_filename = wfm_filename + stream_num + ".wfm'";
					}


					else if (enum_wfm_parameter.Contains("Null"))
					{
						wfm_filename = "'NullWaveform.wfm'";
					}

					else
					{
						// The legacy path builds the same prefix. LDPC_ is added only when the
						// stored standard has none of AG, BG, P5 or P10 and this port's FEC type
						// is LDPC.
						int j = 0;
						for (j = 0; j < wfms.Length - 1; j++)
						{
							wfm_std = wfm_std + wfms[j] + "_";
						}
						if (m_wlanSourceStdOld.Contains("AG") == false && m_wlanSourceStdOld.Contains("BG") == false
							&& m_wlanSourceStdOld.Contains("P5") == false && m_wlanSourceStdOld.Contains("P10") == false
							&& m_sourceFecTypes[loop] == "LDPC")
						{
							wfm_std = wfm_std + "LDPC_";
						}

						// MCS rates are encoded as in the 11ax path, but with the stream count
						// argument.
						if (wfms[j].ToUpper().Contains("MCS"))
						{
							if (stream_count > 1)
							{
								if (m_wlanSourceRate <= 9)
								{
									wfm_std = wfm_std + "MCS" + (stream_count - 1).ToString() + (m_wlanSourceRate).ToString();
								}
								else if (m_wlanSourceRate == 10)
								{
									wfm_std = wfm_std + "MCS" + (stream_count - 1).ToString() + "A";
								}
								else if (m_wlanSourceRate == 11)
								{
									wfm_std = wfm_std + "MCS" + (stream_count - 1).ToString() + "B";
								}
							}
							else
							{
								if (m_wlanSourceRate <= 9)
								{
									wfm_std = wfm_std + "MCS" + (m_wlanSourceRate).ToString();
								}
								else if (m_wlanSourceRate == 10)
								{
									wfm_std = wfm_std + "MCSA";
								}
								else if (m_wlanSourceRate == 11)
								{
									wfm_std = wfm_std + "MCSB";
								}
							}
						}
						else
						{
							// Non-MCS rates get _MBPS unless they already end in MBPS, so the
							// tokens AG and 54 give AG_54_MBPS and the file 'QC_AG_54_MBPS.wfm'.
							wfm_std = wfm_std + wfms[j] + (wfms[j].ToUpper().EndsWith("MBPS") ? "" : "_MBPS");
						}

						// The 4K variant here applies only to standards containing AC.
						if (m_wlanSourceStdOld.Contains("AC") && inst_src.SourceSettings.payloadLength > 2000)
						{
							wfm_std += "_4K";
						}
						if (m_sourceMIGroup[loop] == false)
						{
							wfm_std = wfm_std + "_UNICAST";
						}

						string stream_num = stream_count > 1 ? "_" + (loop).ToString() : "";

						// The given names are null in this branch, so the name starts as 'QC_'
						// followed by the built standard.
						wfm_filename = wfm_filenames != null ? wfm_filenames[loop].Trim() : "'QC_" + wfm_std;

						// ACT80 uses its own suffixes. With one stream and active mask 15, ports 0
						// and 1 share _0 and ports 2 and 3 share _1. With one stream and any other
						// mask, each port gets _0, _1 and so on. With several streams the first
						// four ports get _0_0, _0_1, _1_0 and _1_1.
						if (m_wlanSourceStdOld == "ACT80")
						{
							if (stream_count == 1)
							{
								if (m_wlanSourcePorts[pmasIndex].ActiveMask == 15)
								{
									if (loop_v2 == 0)
										wfm_filename = wfm_filename + "_0" + ".wfm'";
									else if (loop_v2 == 1)
										wfm_filename = wfm_filename + "_0" + ".wfm'";
									else if (loop_v2 == 2)
										wfm_filename = wfm_filename + "_1" + ".wfm'";
									else if (loop_v2 == 3)
										wfm_filename = wfm_filename + "_1" + ".wfm'";
									loop_v2++;
								}
								else
								{
									wfm_filename = wfm_filename + "_" + loop_v2.ToString();
									loop_v2++;
									wfm_filename = wfm_filename + stream_num + ".wfm'";
								}
							}
							else
							{
								if (loop_v2 == 0)
									wfm_filename = wfm_filename + "_0_0" + ".wfm'";
								else if (loop_v2 == 1)
									wfm_filename = wfm_filename + "_0_1" + ".wfm'";
								else if (loop_v2 == 2)
									wfm_filename = wfm_filename + "_1_0" + ".wfm'";
								else if (loop_v2 == 3)
									wfm_filename = wfm_filename + "_1_1" + ".wfm'";
								loop_v2++;
							}
						}
						else
						{
							wfm_filename = wfm_filename + stream_num + ".wfm'";
						}

					}

				}

				// A failed load stops the whole command. Ports loaded earlier keep their new
				// waveform, and the cache stays empty.
				if (!WlanLoadArbWaveform(inst_src, wfm_filename, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]", false))
				{
					return;
				}

				// The rate is parsed with the invariant culture. The dictionary key is the file
				// name without single or double quotes, and only the first value seen for a key is
				// kept.
				double sampleRate = double.Parse(inst_src.Query(":SOURce:RADio:ARB:SCLock:RATE?"), System.Globalization.CultureInfo.InvariantCulture);
				string wfmKey = wfm_filename.Replace("'", "");
				wfmKey = wfmKey.Replace("\"", "");
				if (!waveformSampleRate.ContainsKey(wfmKey))
				{
					waveformSampleRate.Add(wfmKey, sampleRate);
				}

				// Takes the third comma-separated field of the catalog reply as the sample size;
				// the first size recorded for a key is kept.
				string[] tokens = inst_src.Query("SOURce:RADio:ARB:CATalog:WAVeform? \"" + wfmKey + "\"").Split(',');
				int sampleSize = Int32.Parse(tokens[2]);

				if (!waveformSampleSize.ContainsKey(wfmKey))
				{
					waveformSampleSize.Add(wfmKey, sampleSize);

				}
				// PXA API has no support of MIMO - no SYNC states
				if (m_model == InstrumentModel.PXA)
				{
					// The PXA load ends after the first port, before the cache is set at the end
					// of the method, so the cache stays empty.
					return;
				}

				// Configure total number of streams
				string[] TYPES1 = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH",
					"EIGH", "EIGH" };
				string[] TYPES2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH",
					"EIGH", "EIGH" };
				string[] TYPES;
				// Firmware below 1506 uses NON for a single stream and later firmware uses NONE.
				// Indices run from 0 to 7, and counts 5 to 8 all map to EIGH.
				if (g_fwVersion < 1506)
				{
					TYPES = TYPES1;
				}
				else
				{
					TYPES = TYPES2;
				}

				if (stream_count > 1)
				{
					// ACT80 always uses the DTWO sync mode whatever the stream count; other
					// standards index the table with the stream count minus one.
					if (m_wlanSourceStdOld == "ACT80")
					{
						inst_src.Write("SOUR:SYNC:CONF DTWO");
					}
					else
					{
						inst_src.Write("SOUR:SYNC:CONF " + TYPES[stream_count - 1]);
					}
				}
				loop++;
			}
			// Stores the quote-free parameter that the next skip check compares against.
			m_wlanSourceArbEnumWfmParameter = enum_wfm_parameter;

		}

		/// <summary>
		/// Loads IQ waveform files and sets the sample clock. Without file names the whole request
		/// is passed to the ARB load with no sample-rate change. This path has no skip check and
		/// does not fill the sample-rate or sample-size dictionaries.
		/// </summary>
		[Intercept("QCOM:WLAN:SOURce:ARB:IQ:LOAD[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:ARB:IQ:LOAD:PMASk")]
		[Intercept("QCOM:WLAN:SOURce:ARB:IQ:LOAD[:PMASk]")]
		public void WlanSourceArbIQLoad(string fullText, int pmasIndex, int dut_port_mask, string enum_wfm_parameter, int stream_count, int samplerate, int percentScale, string[] wfm_filenames = null)
		{
			m_wlanWlanSourceMethod = WlanSourceMethod.ARBLoad;
			bTrigArmedOnLastCommand = false;

			if (wfm_filenames == null)
			{
				WlanSourceArbLoad(fullText, pmasIndex, dut_port_mask, enum_wfm_parameter, stream_count, null);
				return;
			}

			if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
			{
				// Playback is stopped every time here, since no cached state is compared first.
				WlanQueryAndStopSourceSync(pmasIndex);
			}

			if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
			{
				dut_port_mask = 1; // this will force loop to execute once
			}

			if (wfm_filenames != null)
			{
				for (int i = 0; i < wfm_filenames.Length; i++)
				{
					string wfm_file = wfm_filenames[i].Replace("'", "");

					if (StringExtension.GetLast(wfm_file, 4).ToUpper() != ".WFM" && StringExtension.GetLast(wfm_file, 4).ToUpper() != ".BIN")
					{
						wfm_file = wfm_file + ".wfm";
					}
					wfm_filenames[i] = "'" + wfm_file + "'";
				}
			}

			enum_wfm_parameter = enum_wfm_parameter.Replace("'", "");

			if (!enum_wfm_parameter.Contains("Null") && !enum_wfm_parameter.ToLower().Contains("cw"))
			{
				if (!WlanSourceArbLoadParmsOk(pmasIndex, dut_port_mask, ref enum_wfm_parameter, stream_count, wfm_filenames, ref m_wlanSourceStdOld, ref m_wlanSourceRate, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]"))
				{
					m_exmInsts.Inst(1).Write("output off5");
					return;
				}
			}
			m_wlanSourceArbEnumWfmParameter = "";
			m_sourceStreamCount = stream_count;
			int loop = 0;
			foreach (int i in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
			{
				InstIo inst_src = m_wlanSourcePorts[pmasIndex].Inst(i);
				string wfm_filename = "";

				if (wfm_filenames != null)
				{
					if (loop < wfm_filenames.Length)
					{
						wfm_filename = wfm_filenames[loop].Trim();
					}
					else
					{
						wfm_filename = wfm_filenames[0].Trim();

					}
				}
				if (!WlanLoadArbWaveform(inst_src, wfm_filename, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]", false))
				{
					return;
				}
				// The requested sample rate is written after the load; the integer is appended as
				// text.
				inst_src.Write(":SOUR:RAD:ARB:SCL:RATE " + samplerate);
				// Configure total number of streams
				if (m_model == InstrumentModel.PXA)
				{
					// As in the ARB load, PXA stops after its single port and leaves the cache
					// empty.
					return;
				}
				string[] TYPES1 = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH",
					"EIGH", "EIGH" };
				string[] TYPES2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH",
					"EIGH", "EIGH" };
				string[] TYPES;
				if (g_fwVersion < 1506)
				{
					TYPES = TYPES1;
				}
				else
				{
					TYPES = TYPES2;
				}

				if (stream_count > 1)
				{
					// The ACT80 check reads the per-port standard array, not the single stored
					// standard that the ARB load uses.
					if (m_wlanSourceStd[loop] == "ACT80")
					{
						inst_src.Write("SOUR:SYNC:CONF DTWO");
					}
					else
					{
						inst_src.Write("SOUR:SYNC:CONF " + TYPES[stream_count - 1]);
					}
				}

				loop++;

			}
			m_wlanSourceArbEnumWfmParameter = enum_wfm_parameter;

		}

		/// <summary>
		/// Checks the mask against the number of values, then stores each port's standard trimmed,
		/// in upper case and without single quotes, in port order, so 'ag' becomes AG. It also
		/// marks the source method as parameter standard.
		/// </summary>
		[Intercept("QCOM:WLAN:SOURce:PARameters:STANdard:PMASk")]
		[Intercept("QCOM:WLAN:SOURce:PARameters:STANdard[:PMASk]")]
		public void WLanSourceParametersStandard(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
		{
			if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
			{
				dut_port_mask = 1; // this will force loop to execute once
			}
			bTrigArmedOnLastCommand = false;
			m_wlanWlanSourceMethod = WlanSourceMethod.ParamStd;

			if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:PARameters:STANdard[:PMASk]"))
			{
				int loop = 0;
				foreach (int i in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
				{

					m_sourceParameterStd[loop] = parms[loop].Trim().ToUpper();
					m_sourceParameterStd[loop] = m_sourceParameterStd[loop].Replace("'", "");
					loop++;
				}
			}
		}

		[Intercept("QCOM:WLAN:SOURce:ARB:STATe[:PMASk]")]
		[Intercept("QCOM:WLAN:SOURce:ARB:STATe[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:ARB:STATe:PMASk")]
		public void WLanSourceArbState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
		{
			if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
			{
				dut_port_mask = 1; // this will force loop to execute once
			}
			bTrigArmedOnLastCommand = false;

			if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:ARB:STATe[:PMASk]"))
			{
				int loop = 0;
				bool state = false;

				foreach (int i in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
				{
					// A value that Str2Bool cannot parse leaves that port's stored state
					// unchanged.
					if (Str2Bool(parms[loop], ref state))
					{
						m_sourceArbOutputState[loop] = state;
					}
					loop++;
				}

				loop = 0;

				// Check instrument type
				if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
				{
					// PXA and MXG check only the first state. Turning it off sends output off, ARB
					// off and modulation off to the single instrument, each followed by an *OPC?
					// wait.
					if (m_sourceArbOutputState[loop] == false)
					{
						m_exmInsts.Inst(1).Write("OUTP OFF");
						m_exmInsts.Inst(1).Query("*OPC?");
						m_exmInsts.Inst(1).Write("SOUR:RAD:ARB OFF");
						m_exmInsts.Inst(1).Query("*OPC?");
						m_exmInsts.Inst(1).Write("OUTP:MOD OFF");
						m_exmInsts.Inst(1).Query("*OPC?");
					}
				}
				else
				{
					// Walks the active instruments and indexes the states by position in that list
					// rather than by the mask, so the two must line up. A true state sends no
					// command here.
					foreach (InstIo inst_src in m_wlanSourcePorts[pmasIndex].ActiveInsts)
					{
						if (m_sourceArbOutputState[loop] == false)
						{
							inst_src.Write("SOUR:LIST OFF");
							inst_src.Query("*OPC?");
							inst_src.Write("OUTP OFF");
							inst_src.Query("*OPC?");
							inst_src.Write("OUTP:MOD OFF");
							inst_src.Query("*OPC?");
							inst_src.Write("SOUR:RAD:ARB OFF");
							inst_src.Query("*OPC?");
						}
						loop++;
					}

				}
			}
		}

		[Intercept("QCOM:WLAN:SOURce:STATe:PMASk")]
		[Intercept("QCOM:WLAN:SOURce:STATe[:PORT]")]
		[Intercept("QCOM:WLAN:SOURce:STATe[:PMASk]")]
		public void WLanSourceState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
		{
			if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
			{
				dut_port_mask = 1; // this will force loop to execute once
			}
			bTrigArmedOnLastCommand = false;

			if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:STATe[:PMASk]"))
			{
				int loop = 0;

				foreach (int i in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
				{
					// Accepts 1 or ON and 0 or OFF in any case. Other values push an out-of-range
					// error and leave the stored state unchanged.
					string str_state = parms[loop].Trim().ToUpper();
					switch (str_state)
					{
						case "1":
						case "ON":
							m_sourceState[loop] = true;
							break;
						case "0":
						case "OFF":
							m_sourceState[loop] = false;
							break;
						default:
							m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SOURce:STATe[:PMASk] " + str_state);
							break;
					}
					loop++;
				}

				loop = 0;

				// Check instrument type
				if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
				{
					// Turning off on PXA and MXG switches only the RF output of the single
					// instrument.
					if (m_sourceState[loop] == false)
					{
						m_exmInsts.Inst(1).Write("OUTP OFF");
						m_exmInsts.Inst(1).Query("*OPC?");
					}
				}
				else
				{
					loop = 0;
					foreach (InstIo inst_src in m_wlanSourcePorts[pmasIndex].ActiveInsts)
					{
						// Turning off stops list mode and the RF output, but leaves the ARB and
						// modulation settings as they are.
						if (m_sourceState[loop] == false)
						{
							inst_src.Write("SOUR:LIST OFF");
							inst_src.Query("*OPC?");
							inst_src.Write("OUTP OFF");
							inst_src.Query("*OPC?");
						}
						loop++;
					}

				}
			}
		}
	}
}
