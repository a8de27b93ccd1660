/*
 * Handles the WLAN sense list-mode commands. On CONFigure:INITiate it checks the per-segment lists
 * and builds list sequences of numbered acquisitions, one sequence per port on EXTC or a single
 * one otherwise. It then writes per-segment demodulation configurations to the instruments on
 * sense port 1, loads each sequence, binds acquisitions to those configurations, and arms the
 * trigger. The segment FETCh and the CALCulate queries share bFetchDone, which the initiate
 * clears. A query that finds no fetch done runs WlanFetchList once, then formats results from
 * sequencesResult[0].
 */
using System;
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
namespace RenteNix
{
	public partial class RaldaVio : InterceptorBehavior
	{
		/// <summary>
		/// Rebuilds the whole list sequence from the m_wlanSenseList* arrays on every call. Any
		/// exception ends the run, pushes one generic error and is not rethrown, so instrument
		/// writes made before the failure stay in place.
		/// </summary>
		[Intercept(":QCOM:WLAN:SENSe:LIST:CONFigure:INITiate")]
		public void WlanSenseListConfigureInitiate(string[] parms)
		{
			// Msg is reused as the message buffer for both LoadSequence and ArmTrigger and is
			// cleared before each call, so a nonempty value always belongs to the last call.
			string Msg = "";
			// Clearing bFetchDone makes the next CALCulate query fetch the new results instead of
			// returning the previous run's.
			this.bTrigArmedOnLastCommand = false;
			this.bFetchDone = false;
			// The list is read as WLAN results, whatever a BT measurement left set.
			Platform.Ext.ResultBase.resultTechTypeFlag = Platform.Ext.ResultBase.ResultTechType.None;
			try
			{
				int elemCount = USER_INFO_ELEMENT_COUNT;
				double freqStep = 1.0;
				// With no durations configured, the method returns before seqs, the maps or any
				// instrument is touched.
				if (this.m_wlanSenseListDuration.Length < 1)
				{
					return;
				}
				this.sequenceType = SequenceType.MultipleAcq;
				bool bFirstSegment = true;
				double freqGuardBand = 0.0;
				int delayBeforeFirstTrig = 10;
				this.seq.Acquisitions.Clear();
				int combPortMask = 0;
				// ORs the port masks of all segments: masks 1, 4 and 4 give combPortMask 5.
				for (int i = 0; i < this.m_wlanSenseListSegmentCount; i++)
				{
					combPortMask |= this.m_wlanSenseListSegmentPortMask[i];
				}
				int numPorts = 0;
				// Off EXTC each segment gets its own slot, so every per-port array below is
				// indexed by segment; on EXTC it is indexed by port.
				if (this.m_model == RaldaVio.InstrumentModel.EXTC)
				{
					numPorts = this.highestPortInPortMask(combPortMask);
					this.Num1sInMask(combPortMask);
				}
				else
				{
					numPorts = this.m_wlanSenseListSegmentCount;
				}
				// These per-port arrays are sized once here; on EXTC, GetValuesBasedOnPortMask
				// later fills them by ref, and off EXTC they are replaced by the member arrays
				// themselves.
				double[] tmpRefLevel = new double[numPorts];
				double[] tmpDuration = new double[numPorts];
				double[] measOffSeg = new double[numPorts];
				double[] measDurationSeg = new double[numPorts];
				double[] freq = new double[numPorts];
				double[] bandwidthSeg = new double[numPorts];
				double[] refleveltracker = new double[numPorts];
				double[] triggerLevelSeg = new double[numPorts];
				double[] triggerOffsetSeg = new double[numPorts];
				double[] listNavDuration_ms = new double[numPorts];
				int[] avgCountInt = new int[numPorts];
				bool[] confSeg = new bool[numPorts];
				bool[] confModulSeg = new bool[numPorts];
				bool[] confPowerSeg = new bool[numPorts];
				string[] paramsStd = new string[numPorts];
				string[] paramsioloss = new string[numPorts];
				// One sequence per port slot; off EXTC only seqs[0] receives acquisitions and is
				// loaded.
				this.seqs = InitializeArray<Platform.Ext.ListSequence>(numPorts);
				// The length checks are chained, so only the first shortfall is reported. The
				// checks for ERROR 901 to 903 only push an error. The later ones also call
				// Complete*Array with the segment count and a default (0.0, false or 1 average).
				if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListRefLevel.Length)
				{
					this.m_wlanScpiErrors.PushError("ERROR 901 - Sense sequence configuration: Power level segments configured are shorter than total segment count configured");
				}
				else
				{
					if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListFrequency.Length)
					{
						this.m_wlanScpiErrors.PushError("ERROR 902 - Sense sequence configuration: Frequency segments configured are shorter than total segment count configured");
					}
					else
					{
						if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListDuration.Length)
						{
							this.m_wlanScpiErrors.PushError("ERROR 903 - Sense sequence configuration: Duration segments configured are shorter than total segment count configured");
						}
						else
						{
							if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListMOffset.Length)
							{
								this.m_wlanScpiErrors.PushError("ERROR 904 - Sense sequence configuration: Measurement offset segments configured are shorter than total segment count configured");
								this.CompleteDoubleArray(ref this.m_wlanSenseListMOffset, this.m_wlanSenseListSegmentCount, 0.0);
							}
							else
							{
								if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListMDuration.Length)
								{
									this.m_wlanScpiErrors.PushError("ERROR 905 - Sense sequence configuration: Measurement duration segments configured are shorter than total segment count configured");
									this.CompleteDoubleArray(ref this.m_wlanSenseListMDuration, this.m_wlanSenseListSegmentCount, 0.0);
								}
								else
								{
									if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListConfModulation.Length)
									{
										this.m_wlanScpiErrors.PushError("ERROR 906 - Sense sequence configuration: Modulation segments to measure configured are shorter than total segment count configured");
										this.CompleteBoolArray(ref this.m_wlanSenseListConfModulation, this.m_wlanSenseListSegmentCount, false);
									}
									else
									{
										if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListConfPower.Length)
										{
											this.m_wlanScpiErrors.PushError("ERROR 907 - Sense sequence configuration: Power segments to measure configured are shorter than total segment count configured");
											this.CompleteBoolArray(ref this.m_wlanSenseListConfPower, this.m_wlanSenseListSegmentCount, false);
										}
										else
										{
											if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListConfSmask.Length)
											{
												this.m_wlanScpiErrors.PushError("ERROR 908 - Sense sequence configuration: Mask segments to measure configured are shorter than total segment count configured");
												this.CompleteBoolArray(ref this.m_wlanSenseListConfSmask, this.m_wlanSenseListSegmentCount, false);
											}
											else
											{
												if (this.m_wlanSenseListSegmentCount > this.m_wlanSenseListAverageCount.Length)
												{
													this.m_wlanScpiErrors.PushError("ERROR 909 - Sense sequence configuration: Averaging segments configured are shorter than total segment count configured");
													this.CompleteIntArray(ref this.m_wlanSenseListAverageCount, this.m_wlanSenseListSegmentCount, 1);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				int curPorts = 0;
				double refLevelTrigger;
				if (this.m_model == RaldaVio.InstrumentModel.EXTC)
				{
					// On EXTC, curPorts advances by each segment's port count, so it is the offset
					// of that segment's first entry in the flattened member arrays.
					for (int segCount = 0; segCount < this.m_wlanSenseListSegmentCount; segCount++)
					{
						this.GetValuesBasedOnPortMask<double>(ref tmpRefLevel, this.m_wlanSenseListRefLevel, curPorts, this.m_wlanSenseListSegmentPortMask[segCount]);
						if (segCount == 0)
						{
							// The first segment seeds the per-port maximum reference level and
							// later segments only raise it.
							Array.Copy(tmpRefLevel, refleveltracker, numPorts);
						}
						else
						{
							for (int portstracker = 0; portstracker < tmpRefLevel.Length; portstracker++)
							{
								if (tmpRefLevel[portstracker] > refleveltracker[portstracker])
								{
									refleveltracker[portstracker] = tmpRefLevel[portstracker];
								}
							}
						}
						// A mask with the lowest numPorts bits set: numPorts 3 gives 2^3 - 1 = 7,
						// selecting every port.
						int allochannelmask = (int)(Math.Pow(2.0, (double)numPorts) - 1.0);
						this.GetValuesBasedOnPortMask<double>(ref tmpDuration, this.m_wlanSenseListDuration, curPorts, allochannelmask);
						if (segCount == 0)
						{
							// listNavDuration_ms ends as the per-port sum of all segment
							// durations.
							Array.Copy(tmpDuration, listNavDuration_ms, numPorts);
						}
						else
						{
							for (int channelnavgap = 0; channelnavgap < tmpDuration.Length; channelnavgap++)
							{
								listNavDuration_ms[channelnavgap] += tmpDuration[channelnavgap];
							}
						}
						curPorts += this.m_wlanSenseListSegmentPortCount[segCount];
					}
				}
				else
				{
					// These assignments alias the member arrays rather than copying them.
					tmpRefLevel = this.m_wlanSenseListRefLevel;
					tmpDuration = this.m_wlanSenseListDuration;
					refLevelTrigger = 0.0;
					// refLevelTrigger is reused here as a running sum: durations 0.01 and 0.02
					// give 0.03 for every slot.
					for (int loopseg = 0; loopseg < tmpDuration.Length; loopseg++)
					{
						refLevelTrigger += tmpDuration[loopseg];
					}
					for (int j = 0; j < listNavDuration_ms.Length; j++)
					{
						listNavDuration_ms[j] = refLevelTrigger;
					}
				}
				string firstacqTrigType = "RFBurst";
				string firstOutputTrigger = "INTernal";
				double[] frequnavgap = new double[numPorts];
				double[] refLevelGap = new double[numPorts];
				for (int i2 = 0; i2 < numPorts; i2++)
				{
					// -9999 marks "no previous segment" in the gap trackers before the first pass.
					frequnavgap[i2] = -9999.0;
					refLevelGap[i2] = -9999.0;
				}
				double[] durationnavgap = new double[numPorts];
				double[] tmpDurationGap = new double[numPorts];
				double[] measModeDelaySeg = new double[numPorts];
				Platform.Ext.Acquisition[] mainAcq = InitializeArray<Platform.Ext.Acquisition>(numPorts);
				Platform.Ext.Acquisition[] acqMeasMode = InitializeArray<Platform.Ext.Acquisition>(numPorts);
				Platform.Ext.AnalysisStep[] analysisStep1 = new Platform.Ext.AnalysisStep[numPorts];
				Platform.Ext.AnalysisStep[] analysisStepMeasMode = new Platform.Ext.AnalysisStep[numPorts];
				int acqNum = 1;
				double possibleExtraDuration = 0.0;
				curPorts = 0;
				int segCountMax = 0;
				// EXTC makes one pass per segment over the ports. Other models make a single pass
				// in which the inner loop walks the segments.
				if (this.m_model == RaldaVio.InstrumentModel.EXTC)
				{
					segCountMax = this.m_wlanSenseListSegmentCount;
				}
				else
				{
					segCountMax = 1;
				}
				// These collections are refilled from acqNum 1. Clearing them stops a second
				// initiate from hitting keys left over from the last one when Add is called.
				this.dummyAcqPresent.Clear();
				this.m_wlanSenseListAcqIndexPerSegment.Clear();
				this.m_wlanSenseListModeSequenceConfigWithSegModeDic.Clear();
				for (int segCount2 = 0; segCount2 < segCountMax; segCount2++)
				{
					int numActivePorts = this.m_wlanSenseListSegmentPortCount[segCount2];
					int currentportsmask = this.m_wlanSenseListSegmentPortMask[segCount2];
					if (this.m_model == RaldaVio.InstrumentModel.EXTC)
					{
						// Each segment reads its own slice of every list, starting at curPorts and
						// filtered by the segment's port mask.
						this.GetValuesBasedOnPortMask<double>(ref tmpRefLevel, this.m_wlanSenseListRefLevel, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref tmpDuration, this.m_wlanSenseListDuration, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref measOffSeg, this.m_wlanSenseListMOffset, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref measDurationSeg, this.m_wlanSenseListMDuration, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref freq, this.m_wlanSenseListFrequency, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<bool>(ref confModulSeg, this.m_wlanSenseListConfModulation, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<bool>(ref confPowerSeg, this.m_wlanSenseListConfPower, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<bool>(ref confSeg, this.m_wlanSenseListConfSmask, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<int>(ref avgCountInt, this.m_wlanSenseListAverageCount, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref triggerLevelSeg, this.m_wlanSenseListTriggerLevel, curPorts, currentportsmask);
						this.GetValuesBasedOnPortMask<double>(ref triggerOffsetSeg, this.m_wlanSenseListTriggerOffset, curPorts, currentportsmask);
						curPorts += numActivePorts;
					}
					else
					{
						tmpRefLevel = this.m_wlanSenseListRefLevel;
						tmpDuration = this.m_wlanSenseListDuration;
						measOffSeg = this.m_wlanSenseListMOffset;
						measDurationSeg = this.m_wlanSenseListMDuration;
						freq = this.m_wlanSenseListFrequency;
						confModulSeg = this.m_wlanSenseListConfModulation;
						confPowerSeg = this.m_wlanSenseListConfPower;
						confSeg = this.m_wlanSenseListConfSmask;
						avgCountInt = this.m_wlanSenseListAverageCount;
						triggerLevelSeg = this.m_wlanSenseListTriggerLevel;
						triggerOffsetSeg = this.m_wlanSenseListTriggerOffset;
					}
					if (this.m_wlanSenseListSegmentOperation.Length > 0 && this.m_wlanSenseListSegmentOperation.Length < this.m_wlanSenseListSegmentCount)
					{
						string seg_op = this.m_wlanSenseListSegmentOperation[0].ToString();
					}
					else
					{
						string seg_op = this.m_wlanSenseListSegmentOperation[segCount2].ToString();
					}
					if (this.m_model != RaldaVio.InstrumentModel.PXA && this.m_model != RaldaVio.InstrumentModel.MXG)
					{
						// Sense port 1 and its correction table are selected on each pass, except
						// on PXA and MXG.
						this.RFPortConfigurationSense(1);
						this.CorrectionTableSwitch(1, CorrDirection.SENSE);
					}
					Platform.Ext.ListSequence seqTemp = new Platform.Ext.ListSequence();
					
					double mOffmsSeg = 0;
					double mDurfor1stMeasMode = 0;
					for (int ports = 0; ports < numPorts; ports++)
					{
						// One entry per port pass, measured or not, holding the number of its first
						// acquisition.
						this.m_wlanSenseListAcqIndexPerSegment.Add(acqNum);
						// newConf holds one configuration per segment. On EXTC, ports is a port
						// of segment segCount2; elsewhere ports is the segment.
						int confIndex = this.m_model == RaldaVio.InstrumentModel.EXTC ? segCount2 : ports;
						// A port slot with no mask, modulation or power measurement adds no
						// acquisition, but it still got an AcqIndexPerSegment entry above.
						if ((confSeg[ports] || confModulSeg[ports]) || confPowerSeg[ports])
						{
							// Offsets arrive in seconds: 0.002 becomes 2 ms.
							mOffmsSeg = measOffSeg[ports] * 1000.0;
							mDurfor1stMeasMode = 0.0;
							// Durations under 5 ms are used as given: 0.004 s gives 4 ms. Anything
							// longer is replaced by m_wlanListModeMeasLength_ms.
							if (measDurationSeg[ports] < .005)
							{
								mDurfor1stMeasMode = measDurationSeg[ports] * 1000.0; // input was in sec
							}
							else
							{
								mDurfor1stMeasMode = this.m_wlanListModeMeasLength_ms;
							}
							if (this.m_model == RaldaVio.InstrumentModel.EXTC)
							{
								// seqTemp names the seqs entry that the load loop later sends for
								// this port bit, so acquisitions added through it go into that
								// sequence.
								seqTemp = this.seqs[ports];
							}
							else
							{
								seqTemp = this.seqs[0];
							}
							
							// On EXTC only ports whose bit is set in combPortMask add
							// acquisitions: with mask 5, port 1 (bit value 2) is skipped.
							if ((1 << ports & combPortMask) > 0 || this.m_model != RaldaVio.InstrumentModel.EXTC)
							{
								if (freq != frequnavgap)
								{
									possibleExtraDuration = 0.0;
								} 
								else if ((!bFirstSegment && tmpRefLevel != refLevelGap) || durationnavgap[ports] + tmpDuration[ports] > freqStep)
								{
									possibleExtraDuration = 0.0;
								} 
								else
								{
									possibleExtraDuration -= freqGuardBand * elemCount;
								}

								durationnavgap[ports] = 0.0;
								tmpDurationGap[ports] = 0.0;
								// Only an acquisition numbered 1 waits for an RF burst and drives
								// the internal output trigger; later ones trigger internally with
								// no output. These values are used only by the offset acquisition
								// below.
								if (acqNum > 1)
								{
									firstacqTrigType = "INTernal";
									firstOutputTrigger = "NONE";
								}
								else
								{
									firstacqTrigType = "RFBurst";
									firstOutputTrigger = "INTernal";
								}
								refLevelTrigger = tmpRefLevel[ports];
								// A positive measurement offset adds a 1 ms placeholder
								// acquisition whose DelayAfter covers the rest of the offset. A 5
								// ms offset gives DelayAfter 4 ms plus
								// m_wlanListModeAcqMeasOffset_ms. Its number is recorded in
								// dummyAcqPresent.
								if (mOffmsSeg > 0.0)
								{
									dummyAcqPresent.Add(acqNum);
									// The map key is the acquisition number and the value is the
									// segment index. acqNum increases after every Add, so the keys
									// never repeat.
									this.m_wlanSenseListModeSequenceConfigWithSegModeDic.Add(acqNum, confIndex);
									// Its trigger level sits 25 below the reference level and its
									// trigger delay is trigOffset converted by a factor of 1000.
									acqMeasMode[ports] = new Platform.Ext.Acquisition
									{
										Standard = "WLAN",
										Number = acqNum,
										FreqChan = (freq[ports] / 1E+06).ToString(),
										Power = refLevelTrigger,
										DelayAfter = mOffmsSeg - 1 + m_wlanListModeAcqMeasOffset_ms,
										Duration = 1,
										InputTriggerType = firstacqTrigType,
										InputTriggerLevel = refLevelTrigger - 25,
										OutputTrigger = firstOutputTrigger,
										AvgCount = 1,
										InputTriggerDelay = this.trigOffset * 1E+3
									};

									analysisStepMeasMode[ports] = new Platform.Ext.AnalysisStep(mainAcq[ports])
									{
										Number = 1,
										Power = refLevelTrigger,
										AbsoluteOffset = 0,
										Duration = 0.5
									};
									analysisStepMeasMode[ports].MeasurementBitmap = 1;
									acqMeasMode[ports].AnalysisSteps.Add(analysisStepMeasMode[ports]);

									seqTemp.Acquisitions.Add(acqMeasMode[ports]);
									acqNum++;
								}
								// Each averaging repetition appends a fresh set of acquisitions
								// with new numbers. An average count of 0 adds none for this port,
								// though the offset acquisition may already be in place.
								for (int modeCount = 0; modeCount < avgCountInt[ports]; modeCount++)
								{
									
									// The modulation acquisition triggers on an RF burst at the
									// reference level plus m_wlanListModetriggerLevelOffset.
									if (confModulSeg[ports])  // Add mod acquisition
									{
										Platform.Ext.Acquisition acqMod = new Platform.Ext.Acquisition
										{
											Number = acqNum,
											Standard = "WLAN",
											Power = tmpRefLevel[ports],
											FreqChan = (freq[ports] / 1E+06).ToString(),
											DelayAfter = 1,
											Duration = mDurfor1stMeasMode,
											InputTriggerType = "RFBurst",
											InputTriggerLevel = tmpRefLevel[ports] + this.m_wlanListModetriggerLevelOffset,
											OutputTrigger = "NONe",
											AvgCount = 1,
											InputTriggerDelay = -10 * 1e-3
										};

										seqTemp.Acquisitions.Add(acqMod);
										this.m_wlanSenseListModeSequenceConfigWithSegModeDic.Add(acqNum, confIndex);
										acqNum = acqNum + 1;

										analysisStep1[ports] = new Platform.Ext.AnalysisStep(acqMod)
										{
											Number = 1,
											Power = tmpRefLevel[ports] - 10,
											AbsoluteOffset = 0,
											Duration = mDurfor1stMeasMode,
											MeasurementBitmap = 2048 + (m_wlanDemodHasPower ? 0 : WlanMeasurementFilterType.OmitPowerAvgWarning)
										};
										acqMod.AnalysisSteps.Add(analysisStep1[ports]);
									}
									
									// The mask acquisition also sets the shared SmaskResults
									// initial centre frequency, in MHz, and marks it OFDM.
									if (confSeg[ports])  // Add mask acquisition
									{
										tmpDurationGap[ports] = 0.0;
										SmaskResults.InitCenterFreq = freq[ports] / 1e6;
										SmaskResults.InitIsOfdm = true;

										Platform.Ext.Acquisition acqMask = new Platform.Ext.Acquisition
										{
											Number = acqNum,
											Standard = "WLAN",
											IntegrationType = "PRIMary",
											DelayAfter = 1,
											Power = tmpRefLevel[ports],
											FreqChan = (freq[ports] / 1E+06).ToString(),
											Duration = 0.050,
											InputTriggerType = "RFBurst",
											InputTriggerLevel = tmpRefLevel[ports] - 25,
											OutputTrigger = "NONe",
											InputTriggerDelay = 10 * 1e-3
										};

										Platform.Ext.AnalysisStep maskStep = new Platform.Ext.AnalysisStep(acqMask)
										{
											Number = 1,
											Power = tmpRefLevel[ports] - 10,
											AbsoluteOffset = 0,
											Duration = 0.03,
											MeasurementBitmap = 512
										};

										// -999 means "not set". A set trigger delay becomes the
										// step offset and lengthens the acquisition: delay 0.01
										// and time 0.02 give duration 0.050 + 0.01 + 0.02 = 0.08,
										// with step offset 0.01 and duration 0.02.
										if (this.m_wlanFtmSemTriggerDelaySiso != -999)
										{
											maskStep.AbsoluteOffset = this.m_wlanFtmSemTriggerDelaySiso;
											acqMask.Duration = acqMask.Duration + this.m_wlanFtmSemTriggerDelaySiso;
										}

										if (this.m_wlanFtmSemAcquisitionTimeSiso != -999)
										{
											maskStep.Duration = this.m_wlanFtmSemAcquisitionTimeSiso;
											acqMask.Duration = acqMask.Duration + this.m_wlanFtmSemAcquisitionTimeSiso;
										}

										seqTemp.Acquisitions.Add(acqMask);
										this.m_wlanSenseListModeSequenceConfigWithSegModeDic.Add(acqNum, confIndex);
										acqNum++;
										acqMask.AnalysisSteps.Add(maskStep);

										// Now let's add the acquisitions to seqTemp
										string triggerType = "IMMediate";
										{
											// With N from WlanSenseMaskAcqNumberInSeqMode, j runs
											// from 3 + (N+1)*ports + d to (N+1)*(ports+1) + d,
											// where d is 1 with an offset acquisition. That is
											// always N - 1 extra acquisitions: N = 5 adds 4. They
											// are not entered in the configuration map.
											int j = 3 + (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) + 1) * ports + ((mOffmsSeg > 0.0) ? 1 : 0);
											while (j <= (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) + 1) * (ports + 1) + ((mOffmsSeg > 0.0) ? 1 : 0))
											{
												triggerType = "IMMediate";
												string integrationType = "LOWer";
												// The local index k = j - 3 - (N+1)*ports - d splits
												// at (N-1)/2 with integer division. For N = 5, k 0
												// and 1 are LOWer and k 2 and 3 are UPPer. For N =
												// 4, k 0 is LOWer and k 1 and 2 are UPPer.
												if (j - (3 + (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) + 1) * ports) - ((mOffmsSeg > 0.0) ? 1 : 0) < (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) - 1) / 2)
												{
													integrationType = "LOWer";
													// Inside each half, the offsets below
													// m_wlanTrigTypeForSeqMaskOffsetNumb switch to an RF
													// burst trigger; the others trigger immediately.
													if (j - (3 + (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) + 1) * ports) - ((mOffmsSeg > 0.0) ? 1 : 0) < this.m_wlanTrigTypeForSeqMaskOffsetNumb)
													{
														triggerType = "RFBurst";
													} 
												}
												else
												{
													integrationType = "UPPer";
													// With m_wlanTrigTypeForSeqMaskOffsetNumb 1 and N =
													// 5, k 0 and 2 use RFBurst and k 1 and 3 use
													// IMMediate.
													if (j - (3 + (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) + 1) * ports) - ((mOffmsSeg > 0.0) ? 1 : 0) - (this.WlanSenseMaskAcqNumberInSeqMode(this.m_wlanSenseListBandwidth[ports], this.m_wlanSenseListFrequency[ports]) - 1) / 2 < this.m_wlanTrigTypeForSeqMaskOffsetNumb)
													{
														triggerType = "RFBurst";
													} 
												}
												Platform.Ext.Acquisition acquisition = new Platform.Ext.Acquisition
												{
													Number = acqNum,
													Standard = "WLAN",
													InputTriggerType = triggerType,
													IntegrationType = integrationType,
													DelayAfter = 1
												};
												seqTemp.Acquisitions.Add(acquisition);
												acqNum++;
												j++;
											}
										}
									}

									// A power-only acquisition is added only when power is the
									// sole measurement; with modulation or mask enabled, power
									// comes from those acquisitions.
									if (confPowerSeg[ports] && !confModulSeg[ports] && !confSeg[ports])
									{
										Platform.Ext.Acquisition acqPow = new Platform.Ext.Acquisition
										{
											Number = acqNum,
											Standard = "WLAN",
											Power = tmpRefLevel[ports],
											FreqChan = (freq[ports] / 1E+06).ToString(),
											DelayAfter = 1,
											Duration = mDurfor1stMeasMode,
											InputTriggerType = "RFBurst",
											InputTriggerLevel = tmpRefLevel[ports] + this.m_wlanListModetriggerLevelOffset,
											OutputTrigger = "NONe",
											AvgCount = 1,
											InputTriggerDelay = 10 * 1e-3
										};

										seqTemp.Acquisitions.Add(acqPow);
										this.m_wlanSenseListModeSequenceConfigWithSegModeDic.Add(acqNum, confIndex);
										acqNum = acqNum + 1;

										analysisStep1[ports] = new Platform.Ext.AnalysisStep(acqPow)
										{
											Number = 1,
											Power = tmpRefLevel[ports] - 10,
											AbsoluteOffset = 0,
											Duration = 0.05,
											MeasurementBitmap = 1
										};
										acqPow.AnalysisSteps.Add(analysisStep1[ports]);
									}
								}
								// Save this for next segment
								frequnavgap = freq;
								refLevelGap = tmpRefLevel;
							}
							// Each port slot's duration is accumulated whether or not its bit was
							// active.
							double test = tmpDuration[ports];
							durationnavgap[ports] += test;
							measModeDelaySeg[ports] += tmpDuration[ports];
						}
					}
				}
				if (this.m_model == RaldaVio.InstrumentModel.EXM)
				{
					delayBeforeFirstTrig += 5;
				}
				delayBeforeFirstTrig = Math.Min(10, delayBeforeFirstTrig);
				int portmask = 0;
				int length = 0;
				int portBit = 0;
				// availableModes and newConf hold one entry per segment and are rewritten on every
				// instrument and port-bit pass.
				string[] availableModes = new string[this.m_wlanSenseListSegmentCount];
				string[] newConf = new string[this.m_wlanSenseListSegmentCount];
				// Off EXTC the mask is 1, so the outer loop runs exactly once, with portBit 0.
				if (this.m_model == RaldaVio.InstrumentModel.EXTC)
				{
					portmask = combPortMask;
					segCountMax = this.m_wlanSenseListSegmentCount;
				}
				else
				{
					portmask = 1;
					segCountMax = this.m_wlanSenseListSegmentCount;
				}
				// Each set bit of portmask loads the sequence for that bit's port: mask 5 loads
				// seqs[0] and seqs[2]. length counts loads across all bits.
				while (portmask > 0)
				{
					if ((portmask & 1) == 1)
					{
						// The sequences are loaded only to the instruments on sense port 1. length
						// advances once per instrument and per active bit.
						foreach (RaldaVio.InstIo ins in this.m_wlanSensePorts[1].ActiveInsts)
						{
							// Every instrument gets the configurations of all segments, not only
							// those of the current port.
							for (int segCount3 = 0; segCount3 < segCountMax; segCount3++)
							{
								int spm = this.m_wlanSenseListSegmentPortMask[segCount3];
								if (this.m_wlanWlanSenseMethod == WlanSenseMethod.Param)
								{
									if (this.m_model == RaldaVio.InstrumentModel.EXTC)
									{
										// On EXTC the value for the segment is taken at index spm
										// - 1 of the extracted array, so a mask of 1 reads entry
										// 0.
										this.GetValuesBasedOnPortMask<string>(ref paramsioloss, this.m_wlanSenseListParameter, segCount3, spm);
										this.WlanEnumNameToStdListMode(paramsioloss[spm - 1], ref availableModes[segCount3]);
									}
									else
									{
										paramsioloss = this.m_wlanSenseListParameter;
										this.WlanEnumNameToStdListMode(paramsioloss[segCount3], ref availableModes[segCount3]);
									}
								}
								else
								{
									// With ParamStd the standard name comes from GetWlanStd, built
									// from the standard parameter and the segment bandwidth.
									if (this.m_wlanWlanSenseMethod == WlanSenseMethod.ParamStd)
									{
										if (this.m_model == RaldaVio.InstrumentModel.EXTC)
										{
											this.GetValuesBasedOnPortMask<string>(ref paramsStd, this.m_wlanSenseListParameterStd, segCount3, spm);
											this.GetValuesBasedOnPortMask<double>(ref bandwidthSeg, this.m_wlanSenseListBandwidth, segCount3, spm);
											availableModes[segCount3] = this.GetWlanStd(paramsStd[spm - 1], bandwidthSeg[spm - 1]);
										}
										else
										{
											paramsStd = this.m_wlanSenseListParameterStd;
											bandwidthSeg = this.m_wlanSenseListBandwidth;
											availableModes[segCount3] = this.GetWlanStd(paramsStd[segCount3], bandwidthSeg[segCount3]);
										}
									}
								}
								ins.Write("LSEQ:WLAN:RAD:STAN:WLAN " + availableModes[segCount3]);
								this.WlanListModeConfigureSmaskCenter(ins, availableModes[segCount3], segCount3);
								// The configuration name is quoted and 1-based: segment index 0
								// ends in "_SEGMENT_1". It is the name used later in
								// LSEQ:ACQn:CONF.
								newConf[segCount3] = "\"CONFIG_WLAN_" + availableModes[segCount3] + "_SEGMENT_" + (segCount3 + 1) + "\"";
								// The contains test is case-insensitive. A name containing "ac"
								// takes this branch even if it also contains "ax".
								if (availableModes[segCount3].ToLower().Contains("ac"))
								{
									ins.Write("LSEQ:WLAN:DEM:" + availableModes[segCount3] + ":FORM SIG");
									ins.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");
									// "PRE" or "PREAMBLE" in any case selects preamble-based
									// equalizer training; any other value selects data-based
									// training.
									if (this.m_wlanSenseListSegmentEvmOcem[segCount3].ToUpper() == "PRE" || this.m_wlanSenseListSegmentEvmOcem[segCount3].ToUpper() == "PREAMBLE")
									{
										ins.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SEQ");
									}
									else
									{
										ins.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SDAT");
									}
									if (this.m_wlanSenseListSegmentCfoOem[segCount3].ToUpper() == "PRE" || this.m_wlanSenseListSegmentCfoOem[segCount3].ToUpper() == "PREAMBLE")
									{
										ins.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
									}
									else
									{
										ins.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
									}
									if (this.m_wlanEqSmoothing == 1)
									{
										ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 1");
										ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ:LENG " + this.m_wlanEqSmoothinglen);
									}
									else
									{
										ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 0");
									}
									if (this.m_wlanEqUseLLTF == 0)
									{
										ins.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 0");
									}
									else
									{
										ins.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 1");
									}
								}
								else
								{
									// The "ax" settings add signal-derived guard interval and HLTF
									// size to the settings used for "ac". Other standards get
									// neither set.
									if (availableModes[segCount3].ToLower().Contains("ax"))
									{
										ins.Write("LSEQ:WLAN:DEM:" + availableModes[segCount3] + ":FORM SIG");
										ins.Write("LSEQ:WLAN:DEM:" + availableModes[segCount3] + ":GINT SIG");
										ins.Write("CALC:LSEQ:WLAN:EVM:HLTF:SIZE SIG");
										ins.Write("CALC:LSEQ:WLAN:EVM:SYMB:CLOC:COMP 1");
										if (this.m_wlanSenseListSegmentEvmOcem[segCount3].ToUpper() == "PRE" || this.m_wlanSenseListSegmentEvmOcem[segCount3].ToUpper() == "PREAMBLE")
										{
											ins.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SEQ");
										}
										else
										{
											ins.Write("CALC:LSEQ:WLAN:EVM:EQU:TMOD SDAT");
										}
										if (this.m_wlanSenseListSegmentCfoOem[segCount3].ToUpper() == "PRE" || this.m_wlanSenseListSegmentCfoOem[segCount3].ToUpper() == "PREAMBLE")
										{
											ins.Write("LSEQ:WLAN:EVM:FREQ:SYNC PRE");
										}
										else
										{
											ins.Write("LSEQ:WLAN:EVM:FREQ:SYNC PPD");
										}
										if (this.m_wlanEqSmoothing == 1)
										{
											ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 1");
											ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ:LENG " + this.m_wlanEqSmoothinglen);
										}
										else
										{
											ins.Write(":CALC:LSEQ:WLAN:EVM:SMEQ 0");
										}
										if (this.m_wlanEqUseLLTF == 0)
										{
											ins.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 0");
										}
										else
										{
											ins.Write(":CALC:LSEQ:WLAN:EVM:EQU:LLTF 1");
										}
									}
								}
								// The configuration is added only after its standard and
								// demodulation settings were written.
								ins.Write("LSEQ:CONF:ADD WLAN," + newConf[segCount3]);
							}
							if (this.m_wlanMaskMultipleAcq != 0)
							{
								ins.Write("SERV:LSEQ:MULT:ACQ:STAT 1");
							}
							// With SEQ_STUDIO_DEBUG at 1 the trigger timeout is disabled;
							// otherwise m_wlanListModetriggertimeoutlen is used and the timeout is
							// enabled.
							if (SEQ_STUDIO_DEBUG == 1)
							{
								ins.Write("LSEQ:TIM:TRIG:STAT 0");
							}
							else
							{
								ins.Write(":LSEQ:TIM:TRIG " + this.m_wlanListModetriggertimeoutlen);
								ins.Write(":LSEQ:TIM:TRIG:STAT 1");
							}
							ins.Write("SERV:TRIG:LSEQ:GMAS:TYP LOW");
							// 0.2e-4 s is a 20 microsecond gate.
							ins.Write("SERV:TRIG:LSEQ:GMAS:TIM 0.2e-4");
							// RF level auto rules are turned off for every model except VXT and
							// EXM.
							if (this.m_model != RaldaVio.InstrumentModel.VXT && this.m_model != RaldaVio.InstrumentModel.EXM)
							{
								ins.PlatformInst.SequencerSettings.RFLevelAutoRules = Platform.Ext.SequencerSetup.RFLevelAutoRuleType.NONE;
							}
							Msg = "";


							// The sequence built for this port bit is loaded (seqs[0] off EXTC). The
							// file suffix ends in "p" plus the load count, so each load gets its own file.
							ins.PlatformInst.LoadSequence(seqs[this.m_model == RaldaVio.InstrumentModel.EXTC ? portBit : 0], ref Msg, this.m_destFilenameSuffix + "p" + length);
							// A load message is pushed as an error, but the run goes on to bind
							// configurations and arm.
							if (Msg != "")
							{
								this.m_wlanScpiErrors.PushError(Msg);
							}
							// acqNum is one past the last acquisition number, so acqs + 1 covers
							// every number used. Only numbers in the map are bound, which leaves
							// the mask offset acquisitions unbound. The numbering runs on across
							// ports, so every load binds the whole map.
							for (int acqs = 0; acqs < acqNum; acqs++)
							{
								if (this.m_wlanSenseListModeSequenceConfigWithSegModeDic.ContainsKey(acqs + 1)) {
									ins.Write("LSEQ:ACQ" + (acqs + 1) + ":CONF " + newConf[this.m_wlanSenseListModeSequenceConfigWithSegModeDic[acqs + 1]]);
								}
							}
							// With m_wlanlistmodesimulation nonzero, the source list and trigger
							// arming are skipped and only the sequence is loaded.
							if (this.m_wlanlistmodesimulation == 0.0)
							{
								bool init = this.WlanSenseListModeConfigureSourceList(ins, this.m_wlanSenseListSegmentCount, this.m_wlanSenseListDuration);
								if (!init)
								{
									this.m_wlanScpiErrors.PushError("Source List Init failed");
									// continue skips length++, so the next instrument reuses the
									// same file suffix.
									continue;
								}
								else
								{
									Msg = "";
									// The trigger is armed only after the source list set up
									// successfully.
									ins.PlatformInst.ArmTrigger(ref Msg, false, 5000, null);
									if (Msg != "")
									{
										this.m_wlanScpiErrors.PushError(Msg);
									}
								}
							}
							length++;
						}
					}
					// Shifting out the tested bit ends the loop after the highest set bit. portBit
					// tracks the bit's position and selects seqs for EXTC.
					portmask >>= 1;
					portBit++;
				}
			}
			catch
			{
				// Any failure above, including an index past the end of a short list, is reported
				// only as this single error.
				this.m_wlanScpiErrors.PushError("INIT:POWER:LIST failed");
			}
		}
		/// <summary>
		/// Accepts the command and does nothing; arming is done by ArmTrigger in
		/// WlanSenseListConfigureInitiate.
		/// </summary>
		[Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:INITiate")]
		public void WlanSenseListInitiate(string[] parms)
		{
		}
		/// <summary>
		/// Fetching here sets bFetchDone, so the CALCulate queries that follow reuse these results
		/// instead of fetching again.
		/// </summary>
		[Intercept(":QCOM:WLAN:SENSe:LIST:SEGMent:FETCh")]
		public void WlanSenseListFetch(string[] parms)
		{
			this.WlanFetchList(this.m_wlanSenseListConfModulation, this.m_wlanSenseListConfSmask, this.m_wlanSenseListConfPower, this.m_wlanSenseListAverageCount);
			this.bFetchDone = true;
		}

		/// <summary>
		/// Returns a fixed "2000" whatever the configured durations are.
		/// </summary>
		[Intercept("QCOM:WLAN:SENSe:LIST:CONFigure:DURation?")]
		public string WlanSenseListConfDuration(string[] parms)
		{
			this.bTrigArmedOnLastCommand = false;
			return "2000";
		}

		/// <summary>
		/// Fetches only if no fetch happened since the last initiate. It then passes the segment
		/// count, modulation flags, integrity and data rate from sequencesResult[0] to
		/// ActiveResultList.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:RATE?")]
		public string WlanCalculateListSegmentRate(string[] parms)
		{
			this.bTrigArmedOnLastCommand = false;
			if (!this.bFetchDone)
			{
				this.WlanFetchList(this.m_wlanSenseListConfModulation, this.m_wlanSenseListConfSmask, this.m_wlanSenseListConfPower, this.m_wlanSenseListAverageCount);
				this.bFetchDone = true;
			}
			// Only the first sequence's results are read, so the answer is the same however many
			// ports were loaded.
			int port = 0;
			return ActiveResultList(this.m_wlanSenseListSegmentCount, this.m_wlanSenseListConfModulation, this.sequencesResult[port].m_txModResults.Integrity, this.sequencesResult[port].m_txModResults.DataRate);
		}

		/// <summary>
		/// Same lazy fetch as the rate query, reporting EvmChain.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:EVM?")]
		public string WlanCalculateListSegmentEvm(string[] parms)
		{
			this.bTrigArmedOnLastCommand = false;
			if (!this.bFetchDone)
			{
				this.WlanFetchList(this.m_wlanSenseListConfModulation, this.m_wlanSenseListConfSmask, this.m_wlanSenseListConfPower, this.m_wlanSenseListAverageCount);
				this.bFetchDone = true;
			}
			int port = 0;
			return ActiveResultList(this.m_wlanSenseListSegmentCount, this.m_wlanSenseListConfModulation, this.sequencesResult[port].m_txModResults.Integrity, this.sequencesResult[port].m_txModResults.EvmChain);
		}

		/// <summary>
		/// Same lazy fetch and port 0 results, reporting AmplitudeError.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:EAMPlitude?")]
		public string WlanCalculateListSegmentEAmplitude(string[] parms)
		{
			this.bTrigArmedOnLastCommand = false;
			if (!this.bFetchDone)
			{
				this.WlanFetchList(this.m_wlanSenseListConfModulation, this.m_wlanSenseListConfSmask, this.m_wlanSenseListConfPower, this.m_wlanSenseListAverageCount);
				this.bFetchDone = true;
			}
			int port = 0;
			return ActiveResultList(this.m_wlanSenseListSegmentCount, this.m_wlanSenseListConfModulation, this.sequencesResult[port].m_txModResults.Integrity, this.sequencesResult[port].m_txModResults.AmplitudeError);
		}

		/// <summary>
		/// Same lazy fetch and port 0 results, reporting PhaseError.
		/// </summary>
		[Intercept("QCOM:WLAN:CALCulate:LIST:SEGMent:EPHase?")]
		public string WlanCalculateListSegmentEPhase(string[] parms)
		{
			this.bTrigArmedOnLastCommand = false;
			if (!this.bFetchDone)
			{
				this.WlanFetchList(this.m_wlanSenseListConfModulation, this.m_wlanSenseListConfSmask, this.m_wlanSenseListConfPower, this.m_wlanSenseListAverageCount);
				this.bFetchDone = true;
			}
			int port = 0;
			return ActiveResultList(this.m_wlanSenseListSegmentCount, this.m_wlanSenseListConfModulation, this.sequencesResult[port].m_txModResults.Integrity, this.sequencesResult[port].m_txModResults.PhaseError);
		}
	}
}
