/*
 * Configures the Agilent Signal Studio WLAN generator objects held by the enclosing
 * WlanWaveformGenerator (_n7617_ax_ofdma, _n7617_ax and _n7617_ac). Each call then saves a .scp
 * settings file, generates the waveform and exports one or more .wfm files. OFDMAUserGeneration
 * fills an 11ax OFDMA setup resource unit by resource unit and user by user, and exports to
 * myDestinationPath. axWfmGenerationOnTheFly and acWfmGenerationOnTheFly build single-user frames
 * with a fixed MAC header and export per-chain files under C:\NVARB\temp. The 11ax path also
 * configures the 11ac generator to get a spatial mapping matrix string, and uses the shared
 * firstWaweformConfiguration flag so the Multiple_User function switch on both generators happens
 * only on the first call. Settings a method does not touch stay as earlier calls left them on the
 * shared generator objects.
 */
#region using directives
using System;
using System.IO;
using System.Web.Script.Serialization;
using Agilent.Interceptor.Framework;
#endregion
namespace RenteNix
{
public partial class RaldaVio:InterceptorBehavior
{
    public partial class WlanWaveformGenerator
    {
        #region 802.11ax OFDMA_user
        /// <summary>
        /// Puts the OFDMA generator in OFDMA_User mode, applies the tone plan, then configures
        /// every user of the first numRUs resource units from mcs, coding, numMpdu, datalength and
        /// stationId. Each of these arrays must hold at least numRUs entries, all indexed by RU.
        /// After saving the settings it generates the waveform and exports it to myDestinationPath;
        /// configure11axMimoParams gives the file count, which is doubled for 80+80 MHz.
        /// </summary>
        public void OFDMAUserGeneration(mimoTestType mimoType, Agilent.SignalStudio.Wlan11ax.Bandwidth bw, string resourceUnitTonePlan, int numRUs, int[] mcs, string n_ssconfig, string[] coding, bool compression, int[] numMpdu, int[] datalength, string waveformname,int[] stationId)
        {

            // The compression flag is used twice: it is written to CompressionSigB, and only when
            // it is false are the tone plan values written.
            bool addMpdu = compression;

            bool STBC=false;
            // Shared toggle for alternating fixed_pattern and random payload data types. It starts
            // true and carries across every user of every RU, so the alternation continues from
            // one user to the next instead of restarting.
            bool firstAMPDUfield = true;
            // The returned array is consumed by position as the A1..D2 tone plan values below.
            string[] a_resourceUnitTonePlan = StringToByteStringArray(resourceUnitTonePlan);
            // The return value is the number of exported waveform files before the 80+80 MHz
            // doubling further down.
            int NumberOfExportWaveform = configure11axMimoParams(mimoType);

            // The idle interval is scaled by 1e-6, so a value of 100 becomes 0.0001.
            _n7617_ax_ofdma.WaveformSetup.FrameIdleInterval = myIdleInterval_us * Convert.ToDouble(1E-6);

            #region generation mode and bandwidth
            _n7617_ax_ofdma.WaveformSetup.GenerationMode = Agilent.SignalStudio.Wlan11ax.GenerationMode.OFDMA_User;
            _n7617_ax_ofdma.WaveformSetup.Bandwidth = bw; 
            #endregion
            #region set ofdmAcarrier configuration
            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.CompressionSigB = addMpdu;
            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.STBC = STBC;
            if (addMpdu == false)
            {
                // Entries map by position to A1, B1, C1, D1, A2, B2, C2, D2. A plan with fewer
                // than eight entries leaves the remaining fields as they were. A ninth entry
                // reaches the default case and throws after the first eight have been written.
                for (int i=0;i< a_resourceUnitTonePlan.Length;i++)
                {
                    switch (i)
                    {
                        case 0:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.A1_Value = a_resourceUnitTonePlan[0];
                            break;
                        case 1:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.B1_Value = a_resourceUnitTonePlan[1];
                            break;
                        case 2:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.C1_Value = a_resourceUnitTonePlan[2];
                            break;
                        case 3:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.D1_Value = a_resourceUnitTonePlan[3];
                            break;
                        case 4:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.A2_Value = a_resourceUnitTonePlan[4];
                            break;
                        case 5:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.B2_Value = a_resourceUnitTonePlan[5];
                            break;
                        case 6:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.C2_Value = a_resourceUnitTonePlan[6];
                            break;
                        case 7:
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.D2_Value = a_resourceUnitTonePlan[7];
                            break;
                        default:
                            throw new System.Exception("ss_function_ax.WaveformSetup.OfdmaCarrierConfig configuration error");
                    }
                }
            }
            #endregion

            #region set user configuration
            Random random = new Random();

            // The user count per RU is read from the generator's RUSetups, not from the arguments,
            // and RUSetups must have at least numRUs entries.
            for (int i = 0; i < numRUs; i++)
            {
                for (int j = 0; j < _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserNumber; j++)
                {
                    // A value of 999 is replaced by 9 in the caller's array itself, so every user
                    // of this RU gets MCS 9 and the caller sees 9 afterwards.
                    if (mcs[i] == 999)
                    {
                        mcs[i] = 9;
                    }
                    _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].McsIndex = mcs[i];
                    // All users of RU i share stationId[i]. The scrambler init below divides first
                    // in integer math: numRUs = 3 gives 42, so RUs 0, 1, 2 get 0, 42, 84, and
                    // numRUs above 128 gives 0 for every RU.
                    _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].STAID = stationId[i];
                    // different scrambler inits in order to avoid same d1d2
                    _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].ScramblerInit = 128 / numRUs * i;

                    #region Set coding value.
                    // Coding is written only for 20 MHz; at any other bandwidth each user keeps
                    // the coding type the generator already holds. Any string other than exactly
                    // "LDPC" (case-sensitive) selects BCC.
                    if (_n7617_ax_ofdma.WaveformSetup.Bandwidth == Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20)
                    {
                        if (coding[i] == "LDPC")
                        {
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.LDPC;
                        }
                        else
                        {
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.BCC;
                        }
                    }
                    #endregion Set coding value.

                    // generate the header length
                    if (numMpdu[i] > 1)
                    {
                        // With more than one MPDU, MPDU 0 is fixed_pattern and the toggle is
                        // forced false, so MPDU 1 is random, MPDU 2 fixed_pattern and so on. For
                        // example numMpdu = 3 gives fixed, random, fixed and leaves the toggle
                        // false for the next user.
                        _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].AggregatedMpdu = true;
                        // Set DataType
                        _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[0].DataLength = datalength[i];
                        _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[0].DataType = Agilent.SignalStudio.Wlan11ax.DataType.fixed_pattern;
                        firstAMPDUfield = false;
                        for (int k = 1; k < numMpdu[i]; k++)
                        {
                            // MpduSetups[k] is written right after the k-th AddMpdu call, so each
                            // call must add one entry for index k to exist.
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].AddMpdu();
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[k].DataLength = datalength[i];
                            if (firstAMPDUfield)
                            {
                                _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[k].DataType = Agilent.SignalStudio.Wlan11ax.DataType.fixed_pattern;
                                firstAMPDUfield = false;
                            }
                            else
                            {
                                _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[k].DataType = Agilent.SignalStudio.Wlan11ax.DataType.random;
                                firstAMPDUfield = true;
                            }
                        }
                    }
                    else
                    {
                        // Single-MPDU users take their length on non_AMPDU and their data type on
                        // MpduSetups[0] from the shared toggle. The first such user of a call gets
                        // fixed_pattern. After an aggregated user with numMpdu = 2, which leaves
                        // the toggle true, the next one also gets fixed_pattern.
                        _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].AggregatedMpdu = false;
                        _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].non_AMPDU.DataLength = datalength[i];
                        if (firstAMPDUfield)
                        {
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[0].DataType = Agilent.SignalStudio.Wlan11ax.DataType.fixed_pattern;
                            firstAMPDUfield = false;
                        }
                        else
                        {
                            _n7617_ax_ofdma.WaveformSetup.OfdmaCarrierConfig.RUSetups[i].UserSetups[j].MpduSetups[0].DataType = Agilent.SignalStudio.Wlan11ax.DataType.random;
                            firstAMPDUfield = true;
                        }
                    }
                }
            }
            #endregion
            #region Save settings file.
            // This name also forms the .scp and .wfm file names below.
            _n7617_ax_ofdma.WaveformSetup.WaveformName = waveformname;
            // This copy of the settings always goes to the fixed scp folder before Generate,
            // whatever mySaveSettingEnable says.
            _n7617_ax_ofdma.SaveSettingsFile(@"" + "C:\\NVARB\\scp\\" + waveformname + ".scp");
            #endregion
            #region Generate wvaeform and set multiple value start from 0.
            // Export follows Generate, so the files hold the waveform just built from the settings
            // above.
            _n7617_ax_ofdma.Generate();

            // When the configured destinationDir does not exist, the field itself is reset to
            // C:\NVARB, so the change persists for later calls.
            if (Directory.Exists(destinationDir) == false)
            {
                destinationDir = @"" + "C:\\NVARB";
            }

            if (_n7617_ax_ofdma.WaveformSetup.Bandwidth == Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80)
            {
                // 80+80 MHz doubles the file count; for example 2 becomes 4, named with suffixes
                // _0 to _3.
                NumberOfExportWaveform = NumberOfExportWaveform * 2;
            }
            #region 
            if (mySaveSettingEnable)
            {
                // Optional second copy of the settings file, placed next to the exported
                // waveforms.
                _n7617_ax_ofdma.SaveSettingsFile(myDestinationPath+"\\"+waveformname+".scp");
            }
            #endregion
            string[] ExportWavFilePath = new string[NumberOfExportWaveform];
            // With more than one file each name gets an index suffix, e.g. name_0.wfm and
            // name_1.wfm for two. A count of 0 or 1 takes the else branch and exports one file
            // without a suffix.
            if (NumberOfExportWaveform>1)
            {
                for (int i = 0; i < (NumberOfExportWaveform); i++)
                {
                    ExportWavFilePath[i] = myDestinationPath+ "\\" + waveformname +"_"+ i + ".wfm";
                }
                _n7617_ax_ofdma.ExportWaveform(ExportWavFilePath);
            }
            else
            {
                _n7617_ax_ofdma.ExportWaveform(new string[] { myDestinationPath + "\\" + waveformname + ".wfm" });
            }
            #endregion

        }
        #endregion

        #region 802.11ax

        //802.11ax - on the fly - Wfm generation 
        public bool axWfmGenerationOnTheFly(Agilent.SignalStudio.Wlan11ax.Bandwidth bw, int numtxChain,
            int Nss, InstIo inst, Double gi, int mcs, string coding, string waveformname, int para_wfm11axLTF, bool macAddressMulticast, int headidlelength = 0)
        {
            // Builds a single-user 11ax frame on _n7617_ax, first configuring _n7617_ac to read a
            // spatial mapping matrix from it. It returns false, before anything is saved,
            // generated or exported, only for BCC coding at a bandwidth other than 20 MHz;
            // settings already applied to both generators stay in place. The multicast flag only
            // picks which of two fixed address strings goes into the MAC header.
            string modemMacAddress = "0x010000C0FFEE";

            if (macAddressMulticast == false)
            {
                modemMacAddress = "0x000000C0FFEE";
            }

                // The flag is read here before it is set at the 11ax switch further down. On the
                // first call both the 11ac and the 11ax generator are switched to Multiple_User;
                // setting the flag any earlier would skip the 11ac switch.
                if (!firstWaweformConfiguration)
            {
                _n7617_ac.SetWlan11acFunction(Agilent.SignalStudio.N7617.Mimo11acFunction.Multiple_User);
            }

            #region Set waveform parameter.
            // 160 / 1 is integer math giving 160. Each ratio below is 160 divided by the channel
            // width: 8 for 20 MHz, 2 for 80 MHz, 1 for 160 MHz, and 80+80 MHz divides by 80 and
            // also gets 2.
            Double sampleRate = 160 / 1;

            #region Configure the 11ac waveform
            // The 11ac settings made here feed the spatial mapping matrix string read below, which
            // is copied to the 11ax carrier. Bandwidth values not listed leave the previous 11ac
            // settings untouched.
            switch (bw)
            {
                // case: 20MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20:
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW20;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 20;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 40MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40:
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW40;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 40;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 80Mhz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80:
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 160MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160:
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW160;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 160;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;

                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80:// case: 80+80MHz
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80_80;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;
            }
            // The comment field is stamped with the current local time in the default culture
            // format.
            _n7617_ac.WaveformSetup.Comment = System.DateTime.Now.ToString();

            // With the duty-cycle flag set, IdleInterval is read as the percentage of each period
            // the burst occupies: idle = (100 - x) / x * burst. For example x = 25 with a 1 ms
            // burst gives 3 ms idle, a 25% duty cycle. Otherwise the same setting is taken in
            // microseconds and scaled by 1e-6.
            if (inst.SourceSettings.useDutCycleFlag == true)
            {
                Double RFBurstLen = _n7617_ac.WaveformSetup.RFBurstLen;
                Double IdleInterval = (((100 - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * RFBurstLen);
                _n7617_ac.WaveformSetup.FrameIdleInterval = IdleInterval;
            }
            else
            {
                _n7617_ac.WaveformSetup.FrameIdleInterval = Convert.ToDouble(inst.SourceSettings.IdleInterval) * Convert.ToDouble(1E-06);
            }

            #region spatial mapping matrix setting

            Agilent.SignalStudio.Wlan11ac.CarrierSetup acCarrierConfig = _n7617_ac.WaveformSetup.CarrierConfig;
            Agilent.SignalStudio.Wlan11ac.UserSetup acUserSetup = acCarrierConfig.UserSetups[0];
            #region hack to change transmit chains
            // Streams are set to 1 before the chain count changes and set to Nss only afterwards,
            // so the chain count never changes while a larger stream count is in place.
            acUserSetup.NumOfSpatialStreams = 1;
            #endregion
            acCarrierConfig.NumOfTransmitChains = numtxChain;
            acUserSetup.NumOfSpatialStreams = Nss;
            acCarrierConfig.SpatialMappingScheme = Agilent.SignalStudio.Wlan11ac.SpatialMappingScheme.Direct_Mapping;

            // This captures the direct-mapping matrix string for these chain and stream counts. It
            // is applied to the 11ax carrier only after that carrier's own chain and stream counts
            // are set.
            string SMM = acCarrierConfig.SpatialMappingMatrixGui;
            #endregion Spatial mapping matrix settings.
            #endregion

            #region Create a 11ax waveform 
            if (!firstWaweformConfiguration)
            {
                _n7617_ax.SetWlan11axFunction(Agilent.SignalStudio.N7617.Mimo11axFunction.Multiple_User);
                firstWaweformConfiguration = true;
            }



            // Single_User mode is set on every call, after the one-time Multiple_User function
            // switch above.
            _n7617_ax.WaveformSetup.GenerationMode = Agilent.SignalStudio.Wlan11ax.GenerationMode.Single_User;

            sampleRate = 160 / 1;
            #region  sampling rate
            // Same oversampling ratios as the 11ac switch above; bandwidths not listed leave the
            // previous 11ax settings.
            switch (bw)
            {
                // case: 20MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20: //
                    _n7617_ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20;
                    _n7617_ax.WaveformSetup.OversamplingRatio = sampleRate / 20;
                    _n7617_ax.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 40MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40:
                    _n7617_ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW40;
                    _n7617_ax.WaveformSetup.OversamplingRatio = sampleRate / 40;
                    _n7617_ax.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 80Mhz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80:
                    _n7617_ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80;
                    _n7617_ax.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ax.WaveformSetup.WindowingLength = 6;
                    break;
                // case: 160MHz
                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160:
                    _n7617_ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW160;
                    _n7617_ax.WaveformSetup.OversamplingRatio = sampleRate / 160;
                    _n7617_ax.WaveformSetup.WindowingLength = 6;

                    break;

                case Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80:// case: 80+80MHz
                    _n7617_ax.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ax.Bandwidth.BW80_80;
                    _n7617_ax.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ax.WaveformSetup.WindowingLength = 6;
                    break;
            }
            #endregion
            _n7617_ax.WaveformSetup.Comment = System.DateTime.Now.ToString();

            Agilent.SignalStudio.Wlan11ax.CarrierSetup wlanCarrierConfig = _n7617_ax.WaveformSetup.CarrierConfig;

            #region Generate waveform.            
            // The thresholds use >=, so a guard interval of 2.0 takes the 1.6 branch. At 3.2 and
            // above the result is 4x LTF with 0.8us LTF GI whatever para_wfm11axLTF is. Below 1.6
            // only para_wfm11axLTF decides: gi 0.8 with 2 gives 2x LTF, and with 4 gives 4x LTF.
            if (gi >= 3.2) // HE with GI set to 3.2us must use HE-LTF variant with 4x LTF and 0.8us LTF GI
            {
                if (para_wfm11axLTF == 4)
                {
                    //43 use 4x LTF and 0.8us LTF GI
                    wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._4x_HELTF_Plus_0_point8us_HELTFGI;
                }
                else
                {
                    // 43 use 4x LTF and 0.8us LTF GI
                    wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._4x_HELTF_Plus_0_point8us_HELTFGI;
                }
            }
            else if (gi >= 1.6) // HE with GI set to 1.6us must use HE-LTF variant with 2x LTF and 0.8us LTF GI
            {
                if (para_wfm11axLTF == 2)
                {
                    //42 use 2x LTF and 0.8us LTF GI
                    wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._2x_HELTF_Plus_0_point8us_HELTFGI;
                }
                else
                {
                    //41 use 1x LTF and 0.8us LTF GI
                    wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._1x_HELTF_Plus_0_point8us_HELTFGI;
                }
            }
            else if (para_wfm11axLTF == 1)
            {
                //11 use 1x LTF and 3.2us LTF GI ( GI of Data symbol is 0.8us)
                wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._1x_HELTF;
            }
            else if (para_wfm11axLTF == 2)
            {
                //22 use 2x LTF and 3.2us LTF GI ( GI of Data symbol is 0.8us)
                wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._2x_HELTF;
            }
            else
            {
                //Should not see.
                // use 4x LTF
                wlanCarrierConfig.HELTFType = Agilent.SignalStudio.Wlan11ax.HELTFSymbolIntervalMode._4x_HELTF;
            }



            #region set parameter 
            // Same order as the 11ac setup: streams to 1, then the chain count, then Nss, and only
            // then the matrix string taken from the 11ac carrier.
            Agilent.SignalStudio.Wlan11ax.UserSetup userSetup = wlanCarrierConfig.UserSetups[0];
            #region hack to change transmit chains
            userSetup.NumOfSpatialStreams = 1;
            #endregion
            wlanCarrierConfig.NumOfTransmitChains = numtxChain;
            userSetup.NumOfSpatialStreams = Nss;
            wlanCarrierConfig.SpatialMappingMatrixGui = SMM;

            // The test is case-insensitive and matches any string containing bcc. BCC at any
            // bandwidth other than 20 MHz returns false here. Non-BCC coding sets LDPC only at 20
            // MHz; other bandwidths keep the generator's existing coding type.
            if (coding.ToLower().Contains("bcc"))
            {
                if (bw != Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20)
                {
                    return false;
                }
                userSetup.CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.BCC;
            }
            else if (bw == Agilent.SignalStudio.Wlan11ax.Bandwidth.BW20)
            { userSetup.CodingType = Agilent.SignalStudio.Wlan11ax.CodingType.LDPC; }
            userSetup.McsIndex = mcs;


            Agilent.SignalStudio.Wlan11ax.MpduSetup MpduSetup;
            #endregion parameter

            MpduSetup = userSetup.MpduSetups[0];
            // The payload length comes from the instrument source settings, not from a parameter.
            MpduSetup.DataLength = inst.SourceSettings.payloadLength;

            #region set Mac header
            // All four address fields get the same address string chosen by the multicast flag.
            MpduSetup.MacHeader.Enable = true;
            // m_wlamMaxMimoChannels is passed as Convert's fromBase argument. A 0x prefix parses
            // only in base 16, so these header conversions need it to equal 16; any other value
            // makes them throw.
            MpduSetup.MacHeader.FrameControlContents = Convert.ToInt16("0x0800", m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address1Enable = true;
            MpduSetup.MacHeader.Address1Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address2Enable = true;
            MpduSetup.MacHeader.Address2Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address3Enable = true;
            MpduSetup.MacHeader.Address3Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address4Enable = true;
            MpduSetup.MacHeader.Address4Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.SeqControlEnable = true;
            MpduSetup.MacHeader.SeqControlContents = Convert.ToInt16("0x0000", m_wlamMaxMimoChannels);
            #endregion
            #endregion Generate waveform.

            #region RF Burst settings for 11ax.
            // The pulse and ALC hold markers of the first signal generator are both routed to
            // Marker2.
            _n7617_ax.Hardware.SGArray[0].MarkerRoutingPulse = Agilent.SignalStudio.N7617.MarkerRouting.Marker2;
            _n7617_ax.Hardware.SGArray[0].MarkerRoutingAlcHold = Agilent.SignalStudio.N7617.MarkerRouting.Marker2;
            // headidlelength is in microseconds: the default 0 gives no head idle, and 5 gives
            // 5e-6.
            _n7617_ax.WaveformSetup.HeadIdleInterval = Convert.ToDouble(headidlelength) * Convert.ToDouble(1E-06);
            _n7617_ax.WaveformSetup.FrameIdleInterval = Convert.ToDouble(100) * Convert.ToDouble(1E-06);
            #region Idle Interval.
            // Same duty-cycle rule as for the 11ac generator above, but RFBurstLen now comes from
            // the 11ax generator.
            if (inst.SourceSettings.useDutCycleFlag == true)
            {
                Double RFBurstLen = _n7617_ax.WaveformSetup.RFBurstLen;
                Double IdleInterval = (((100 - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * RFBurstLen);
                _n7617_ax.WaveformSetup.FrameIdleInterval = IdleInterval;
            }
            else
            {
                _n7617_ax.WaveformSetup.FrameIdleInterval = Convert.ToDouble(inst.SourceSettings.IdleInterval) * Convert.ToDouble(1E-06);
            }
            #endregion Idle Interval.
            #endregion
            #region Save scp setting file.
            // Settings are saved before Generate, always to the fixed scp folder.
            _n7617_ax.SaveSettingsFile(@"" + "C:\\NVARB\\scp\\" + waveformname + ".scp");
            #endregion
            #region Generate wvaeform and set multiple value start from 0.
            _n7617_ax.Generate();

            #region Export sw file.
            // One file per transmit chain: two chains give name_0.wfm and name_1.wfm, and one
            // chain gives name.wfm. A numtxChain of 0 passes an empty path array to
            // ExportWaveform.
            string[] ExportWavFilePath = new string[numtxChain];
            for (int i = 0; i < numtxChain; i++)
            {
                if (numtxChain > 1)
                {
                    ExportWavFilePath[i] = "C:\\NVARB\\temp\\" + waveformname + "_" + i + ".wfm";
                }
                else
                {
                    ExportWavFilePath[i] = "C:\\NVARB\\temp\\" + waveformname + ".wfm";
                }


            }
            _n7617_ax.ExportWaveform(ExportWavFilePath);
            #endregion Export sw file.
            #endregion
            #endregion
            #endregion
            // Reached only after save, generate and export. The BCC bandwidth check above is the
            // only false return.
            return true;
        }
        #endregion

        #region 802.11ac

        //802.11ac - on the fly - Wfm generation 
        public bool acWfmGenerationOnTheFly(Agilent.SignalStudio.Wlan11ac.Bandwidth bw, int numtxChain,
            int Nss, InstIo inst, double gi, int mcs, string coding, string waveformname, bool macAddressMulticast)
        {
            // Builds a single-user 11ac frame on _n7617_ac with the same steps as the 11ax method,
            // with these differences: no Multiple_User function switch, a fixed 2 us head idle, an
            // explicit guard interval choice, and BCC allowed at every bandwidth. The multicast
            // flag picks which of two fixed address strings fills the MAC header.
            string modemMacAddress = "0x010000C0FFEE";

            if (macAddressMulticast == false)
            {
                modemMacAddress = "0x000000C0FFEE";
            }
            // Each ratio is 160 divided by the channel width, e.g. 4 for 40 MHz; 80+80 MHz divides
            // by 80. Values not listed leave the previous bandwidth and ratio.
            Double sampleRate = 160;

            switch (bw)
            {
                case Agilent.SignalStudio.Wlan11ac.Bandwidth.BW20: // case: 20MHz
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW20;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 20;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;

                case Agilent.SignalStudio.Wlan11ac.Bandwidth.BW40: // case: 40MHz                      
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW40;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 40;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;

                case Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80: // case: 80Mhz
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;

                case Agilent.SignalStudio.Wlan11ac.Bandwidth.BW160: // case: 160MHz
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW160;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 160;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;

                case Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80_80: // case: 80+80MHz
                    _n7617_ac.WaveformSetup.Bandwidth = Agilent.SignalStudio.Wlan11ac.Bandwidth.BW80_80;
                    _n7617_ac.WaveformSetup.OversamplingRatio = sampleRate / 80;
                    _n7617_ac.WaveformSetup.WindowingLength = 6;
                    break;
            }
            _n7617_ac.WaveformSetup.Comment = System.DateTime.Now.ToString();

            Agilent.SignalStudio.Wlan11ac.CarrierSetup wlanCarrierConfig = _n7617_ac.WaveformSetup.CarrierConfig;

            // This is an exact double comparison: only a value equal to 0.4 selects the short
            // guard interval, so 0.8, 0.41 or any other value gives the long one.
            if (gi != 0.4) // LGI 0.8us
            {
                wlanCarrierConfig.ShortGuardInterval = false;
            }
            else        // SGI 0.4us
            {
                wlanCarrierConfig.ShortGuardInterval = true;
            }
            // Streams go to 1 before the chain count changes and to Nss afterwards, and then
            // direct mapping is selected.
            Agilent.SignalStudio.Wlan11ac.UserSetup userSetup = wlanCarrierConfig.UserSetups[0];
            #region hack to change transmit chains
            userSetup.NumOfSpatialStreams = 1;
            #endregion
            wlanCarrierConfig.NumOfTransmitChains = numtxChain;
            userSetup.NumOfSpatialStreams = Nss;
            wlanCarrierConfig.SpatialMappingScheme = Agilent.SignalStudio.Wlan11ac.SpatialMappingScheme.Direct_Mapping;

            // Any coding string containing bcc, in any case, selects BCC. Everything else,
            // including an empty string, selects LDPC, at every bandwidth.
            if (coding.ToLower().Contains("bcc"))
            {
                userSetup.CodingType = Agilent.SignalStudio.Wlan11ac.CodingType.BCC;
            }
            else
            {
                userSetup.CodingType = Agilent.SignalStudio.Wlan11ac.CodingType.LDPC;
            }

            userSetup.McsIndex = mcs;


            Agilent.SignalStudio.Wlan11ac.MpduSetup MpduSetup = userSetup.MpduSetups[0];
            // As in the 11ax method, the payload length comes from the source settings.
            MpduSetup.DataLength = inst.SourceSettings.payloadLength;

            MpduSetup.MacHeader.Enable = true;
            // Same header contents and fromBase requirement as in the 11ax method:
            // m_wlamMaxMimoChannels must be 16 for these 0x-prefixed strings to parse.
            MpduSetup.MacHeader.FrameControlContents = Convert.ToInt16("0x0800", m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address1Enable = true;
            MpduSetup.MacHeader.Address1Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address2Enable = true;
            MpduSetup.MacHeader.Address2Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address3Enable = true;
            MpduSetup.MacHeader.Address3Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.Address4Enable = true;
            MpduSetup.MacHeader.Address4Contents = Convert.ToInt64(modemMacAddress, m_wlamMaxMimoChannels);
            MpduSetup.MacHeader.SeqControlEnable = true;
            MpduSetup.MacHeader.SeqControlContents = Convert.ToInt16("0x0000", m_wlamMaxMimoChannels);

            _n7617_ac.Hardware.SGArray[0].MarkerRoutingPulse = Agilent.SignalStudio.N7617.MarkerRouting.Marker2;
            _n7617_ac.Hardware.SGArray[0].MarkerRoutingAlcHold = Agilent.SignalStudio.N7617.MarkerRouting.Marker2;
            // The head idle here is fixed at 2 microseconds rather than taken from a parameter.
            _n7617_ac.WaveformSetup.HeadIdleInterval = Convert.ToDouble(2) * Convert.ToDouble(1E-06);
            _n7617_ac.WaveformSetup.FrameIdleInterval = Convert.ToDouble(100) * Convert.ToDouble(1E-06);
            // In the duty-cycle branch, x = 50 gives an idle time equal to RFBurstLen. Otherwise
            // IdleInterval is taken in microseconds and scaled by 1e-6.
            if (inst.SourceSettings.useDutCycleFlag == true)
            {
                Double RFBurstLen = _n7617_ac.WaveformSetup.RFBurstLen;
                Double IdleInterval = (((100 - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * RFBurstLen);
                _n7617_ac.WaveformSetup.FrameIdleInterval = IdleInterval;
            }
            else
            {
                _n7617_ac.WaveformSetup.FrameIdleInterval = Convert.ToDouble(inst.SourceSettings.IdleInterval) * Convert.ToDouble(1E-06);
            }

            #region Save scp setting file.
            // As in the 11ax method, settings are saved to the fixed scp folder before Generate.
            _n7617_ac.SaveSettingsFile(@"" + "C:\\NVARB\\scp\\" + waveformname + ".scp");
            #endregion Save scp setting file.

            #region Generate wvaeform and set multiple value start from 0.
            _n7617_ac.Generate();

            #region below is the scripts for downloading binary file to the device
            // Same per-chain naming as the 11ax export: a suffix _i only when there is more than
            // one chain.
            string[] ExportWavFilePath = new string[numtxChain];
            for (int i = 0; i < numtxChain; i++)
            {
                if (numtxChain > 1)
                {
                    ExportWavFilePath[i] = "C:\\NVARB\\temp\\" + waveformname + "_" + i + ".wfm";
                }
                else
                {
                    ExportWavFilePath[i] = "C:\\NVARB\\temp\\" + waveformname + ".wfm";
                }

            }
            _n7617_ac.ExportWaveform(ExportWavFilePath);
            #endregion
            #endregion

            // Returns true whenever no exception occurs; this method has no false path.
            return true;
        }
        #endregion
    }

}
}
