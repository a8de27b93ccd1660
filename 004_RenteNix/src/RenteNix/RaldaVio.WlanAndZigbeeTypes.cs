/*
 * Builds WLAN test waveforms through the signal-studio API and supplies the port, error and result
 * helpers around them. The three generation methods share one pattern: pick the receiver address
 * from the multicast flag, set bandwidth or format, the idle gap and payload plus MAC header, save
 * a .scp settings file, generate, then export one .wfm file per transmit chain. The 802.11n path
 * writes into the shared _n7617_n object and its Config, then saves, generates and exports through
 * _n7617Mimo_n. The other two paths build and discard a private LegacyAPI on each call. WlanPorts
 * maps DUT port numbers to ModuleInfo entries and instruments; SetActiveMask must run before the
 * Active* lists and the broadcast Write/Query helpers reflect a mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
using Agilent.SignalStudio.N7617;
using PlatformExt = Platform.Ext.ResultBase;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        public partial class WlanWaveformGenerator
        {
            /// <summary>
            /// Returns false only when mcs is outside 0..7, and true after the waveform files are
            /// exported. Bandwidth, guard interval and coding have already been written to the
            /// shared objects when that early return happens, but nothing is saved or generated on
            /// that path.
            /// </summary>
            public bool nWfmGenerationOnTheFly(Bandwidth bw, int numtxChain, int Nss, InstIo inst, double gi, int mcs, string coding, string waveformname, bool macAddressMulticast)
            {
                // The two receiver strings differ only in their leading byte. The same value fills
                // all four MAC address fields below.
                string receiver = "0x010000C0FFEE";
                if (!macAddressMulticast)
                {
                    receiver = "0x000000C0FFEE";
                }

                //the sampling frequency//
                double samplingRate = 160;

                // Any bandwidth other than 40 MHz, including wider ones, falls to the default case
                // and is forced to 20 MHz.
                switch (bw)
                {
                    case Bandwidth.BW20MHz:
                    default:
                        _n7617_n.Bandwidth = Bandwidth.BW20MHz;
                        // The oversampling ratio uses integer division of the 160 rate: 160 / 20 =
                        // 8 here and 160 / 40 = 4 in the 40 MHz case.
                        _n7617_n.OversamplingRatio = Convert.ToInt16(samplingRate) / 20;
                        _n7617_n.WindowingLength = 6; // Length of windowing factor 0, or 2-6.
                        break;
                    case Bandwidth.BW40MHz:
                        _n7617_n.Bandwidth = Bandwidth.BW40MHz;
                        _n7617_n.OversamplingRatio = Convert.ToInt16(samplingRate) / 40;
                        _n7617_n.WindowingLength = 6; // Length of windowing factor 0, or 2-6.
                        break;
                }

                _n7617_n.Comment = DateTime.Now.ToString();
                //set the configuration parameters
                Config11n config = _n7617_n.Config;
                //gi=0.4 then short guard interval else normal guard interval//
                //400 ns guard interval//
                if (gi != 0.4)
                {
                    // The guard-interval test is an exact double comparison, so only a gi of
                    // exactly 0.4 selects the short guard interval. Values such as 0.40000001 get
                    // the normal one.
                    config.ShortGI = false;
                }
                else config.ShortGI = true;


                //Convolutional interleaver or BCC Interleaver//
                if (coding.ToLower().Contains("bcc"))
                {
                    // The match ignores case and looks for a substring, so "BCC", "bcc_ht" and
                    // similar inputs all select BCC. Any other string selects LDPC, and a null
                    // coding string throws before this point.
                    config.CodingType = CodingMode.BCC;
                }
                else
                {
                    config.CodingType = CodingMode.LDPC;
                }
                if ((mcs > 7) || (mcs < 0))
                {
                    return false;
                }
                // This is reached only for mcs 0..7, because the check above returns first.
                config.McsIndex.Index = mcs;

                config.NumTransmitChain = numtxChain;
                // The Nss argument is written to the space-time stream count. No check ties it to
                // numtxChain.
                config.Nsts = Nss;

                //Required only for equal power setting across all channels
                config.SpatialMappingScheme = SpatialMappingScheme.Direct;
                config.OperatingMode = GreenfieldMixed.GreenField;
                //aggregation meaningful only for a 40MHz channel, hence disabled
                config.AggregationMpduEnable = false;
                config.SmoothingEnabled = false;
                config.NotSoundingEnabled = true; // true for none soundning packet

                config.NumberOfFrames = 1;

                //document the payload inforamtion//

                //Data Length//
                PayloadConfig pc = config.Payload;
                // The payload length comes from the instrument's source settings rather than from
                // a parameter, so callers set it on inst beforehand.
                pc.DataLength = inst.SourceSettings.payloadLength;

                MacHeaderConfig pcMacheader = pc.MacHeader;
                pcMacheader.Enable = true;
                // Convert.ToInt16 with base 16 accepts the leading "0x", so this stores 0x0800
                // (2048) as the frame control value.
                pcMacheader.FrameControlContents = Convert.ToInt16("0x0800", 16);
                pcMacheader.DurationIDContents = Convert.ToInt16("0x0000", 16);
                pcMacheader.Address1Enable = true;
                // The 12-hex-digit receiver string parses into a long through Convert.ToInt64 with
                // base 16.
                pcMacheader.Address1Contents = Convert.ToInt64(receiver, 16);
                pcMacheader.Address2Enable = true;
                pcMacheader.Address2Contents = Convert.ToInt64(receiver, 16);
                pcMacheader.Address3Enable = true;
                pcMacheader.Address3Contents = Convert.ToInt64(receiver, 16);
                pcMacheader.Address4Enable = true;
                pcMacheader.Address4Contents = Convert.ToInt64(receiver, 16);
                pcMacheader.SeqControlEnable = true;
                pcMacheader.SeqControlContents = Convert.ToInt16("0x0000", 16);

                //calculation of idle time interval//
                if (inst.SourceSettings.useDutCycleFlag)
                {
                    //  the system will get the the available time region of the transmitting package by
                    //  RFburstLen and calculate the correspoding idle interval that matches the requested
                    //  duty cycle of the waveform.
                    double available_time = _n7617_n.RFBurstLen;
                    // Here IdleInterval is read as a duty-cycle percentage D, and idle = (100 - D)
                    // / D * burst length. Example: D = 25 with a 100 µs burst gives 75 / 25 * 100
                    // = 300 µs idle, so the burst fills 100 of every 400 µs, which is 25%.
                    double IdleInterval = (((100d - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * available_time);
                    _n7617_n.IdleInterval = IdleInterval;
                }
                else
                {
                    // Without the duty-cycle flag, IdleInterval is taken as microseconds and
                    // scaled to seconds, so 10 becomes 1e-5.
                    _n7617_n.IdleInterval = Convert.ToDouble(inst.SourceSettings.IdleInterval) * 1e-6;
                }

                // The settings file is written before Generate under the fixed C:\NVARB\scp
                // folder, named after waveformname.
                _n7617Mimo_n.SaveSettingsFile(@"C:\NVARB\scp\" + waveformname + ".scp");
                _n7617Mimo_n.Generate();
                // Path naming follows the chain count. One chain gives name.wfm, and three chains
                // give name_0.wfm, name_1.wfm and name_2.wfm. A count of zero gives an empty
                // array.
                string[] paths = new string[numtxChain];
                for (int i = 0; i < numtxChain; i++)
                {
                    if (numtxChain > 1)
                        paths[i] = @"C:\NVARB\temp\" + waveformname + "_" + i.ToString() + ".wfm";
                    else
                        paths[i] = @"C:\NVARB\temp\" + waveformname + ".wfm";
                }
                // ExportWaveform receives one path per transmit chain in chain order.
                _n7617Mimo_n.ExportWaveform(paths);

                return true;
            }
            /// <summary>
            /// Builds an OFDM-packet waveform on carrier 0 of a new LegacyAPI instance. The Nss,
            /// gi, mcs and coding parameters are not read here; the data rate comes from
            /// wfm11aRate.
            /// </summary>
            public bool agWfmGenerationOnTheFly(DataRate wfm11aRate, int numtxChain, int Nss, InstIo inst, double gi, int mcs, string coding, string waveformname, bool macAddressMulticast)
            {
                string receiver = "0x010000C0FFEE";
                if (!macAddressMulticast)
                {
                    receiver = "0x000000C0FFEE";
                }

                // Each call constructs its own LegacyAPI, so no carrier or header state carries
                // over between calls. The reference is nulled once export finishes.
                LegacyAPI legacyAPI = new LegacyAPI(ModelNumber.N7617B);
                bool hw = legacyAPI.Hardware.OneSG;
                WaveformLegacy _wlamWaveform = legacyAPI.WaveformSetup;
                CarrierCollection _wlamCarriers = _wlamWaveform.Carrier;
                CarrierLegacy _wlamCarrier = _wlamCarriers[0];
                PayloadConfig _wlamPayloadconfig = _wlamCarrier.Payload;
                MacHeaderConfig _wlamMacHeader = _wlamPayloadconfig.MacHeader;
                SubCarrierMask _wlamScm = _wlamCarrier.SubCarrierMask;
                ////WLAM 1RF only////

                SignalGeneratorConfig _wlamHardware = legacyAPI.Hardware;
                bool hw1 = _wlamHardware.OneSG;
                // New() runs after the waveform, carrier, payload and header references are taken.
                // Every setting below is written through those references.
                legacyAPI.New();
                //as DateTime returns method ToString may be called on it to return string

                _wlamWaveform.Comment = DateTime.Now.ToString();
                _wlamCarrier.Format = Format.OFDMPacket;
                // The head idle interval is fixed at 2 µs, given in seconds as 2e-6.
                _wlamCarrier.HeadIdleInterval = System.Convert.ToDouble(2) * 1e-6;
                if (inst.SourceSettings.useDutCycleFlag)
                {
                    //need the setting to support duty cycle.
                    //Several approaches can be taken.
                    //the WLAM GUI application provides the interface of setting IdleInterval that can
                    //    accept input range of 0-100 for 0-100%. we take the advantage of this mechanism.
                    //    roughly copy the code frag from WLAM logic to direct manipulate the IdleInterval
                    //    parameter value. 
                    _wlamCarrier.IdleInterval = 0;//reset the current idleinterval. default is 10%
                    // TotalSamplePoints is read after IdleInterval was zeroed on the previous
                    // line.
                    double totalSamplePoints = _wlamWaveform.TotalSamplePoints;
                    // Waveform length in seconds is the sample count divided by the sample rate.
                    // The sample rate is the bandwidth enum's integer value times 1e6 times the
                    // oversampling ratio. Example: 8000 points at 20 with ratio 4 gives 8000 /
                    // 80e6 = 100 µs.
                    double waveformLength = totalSamplePoints / ((int)_wlamCarrier.Bandwidth * 1e6 * _wlamWaveform.OversamplingRatio);
                    // This uses the same duty-cycle rule as the 11n path. With D = 50 and a 100 µs
                    // waveform, the idle gap is 1 * 100 µs, giving half the time on.
                    double final_idleinterval = (((100d - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * waveformLength);

                    _wlamCarrier.IdleInterval = final_idleinterval;

                }

                else
                {
                    // Without the duty-cycle flag, the value is microseconds converted to seconds.
                    _wlamCarrier.IdleInterval = System.Convert.ToDouble(inst.SourceSettings.IdleInterval) * 1e-6;
                }
                _wlamCarrier.DataRate = wfm11aRate;
                _wlamPayloadconfig.DataLength = inst.SourceSettings.payloadLength;
                _wlamMacHeader = _wlamPayloadconfig.MacHeader;
                _wlamMacHeader.Enable = true;
                _wlamMacHeader.FrameControlContents = Convert.ToInt16("0x0800", 16);
                _wlamMacHeader.DurationIDContents = Convert.ToInt16("0x0000", 16);
                _wlamMacHeader.Address1Enable = true;
                _wlamMacHeader.Address1Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address2Enable = true;
                _wlamMacHeader.Address2Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address3Enable = true;
                _wlamMacHeader.Address3Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address4Enable = true;
                _wlamMacHeader.Address4Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.SeqControlEnable = true;
                _wlamMacHeader.SeqControlContents = Convert.ToInt16("0x0000", 16);

                // Saving, generating and exporting use the same fixed folders and naming rule as
                // the 11n path, so equal waveform names overwrite each other's files.
                legacyAPI.SaveSettingsFile(@"C:\NVARB\scp\" + waveformname + ".scp");
                legacyAPI.Generate();
                string[] paths_11a = new string[numtxChain];
                for (int i = 0; i < numtxChain; i++)
                {
                    if (numtxChain > 1)
                        paths_11a[i] = @"C:\NVARB\temp\" + waveformname + "_" + i.ToString() + ".wfm";
                    else
                        paths_11a[i] = @"C:\NVARB\temp\" + waveformname + ".wfm";
                }
                legacyAPI.ExportWaveform(paths_11a);
                legacyAPI = null;
                return true;
            }
            /// <summary>
            /// Mirrors agWfmGenerationOnTheFly step for step, except that it selects the DSSS
            /// packet format and also applies the DSSS preamble type.
            /// </summary>
            public bool bWfmGenerationOnTheFly(DataRate wfm11bRate, DsssPreambleType wfm11bpretype, int numtxChain, int Nss, InstIo inst, double gi, int mcs, string coding, string waveformname, bool macAddressMulticast)
            {
                string receiver = "0x010000C0FFEE";
                if (!macAddressMulticast)
                {
                    receiver = "0x000000C0FFEE";
                }

                LegacyAPI legacyAPI = new LegacyAPI(ModelNumber.N7617B);
                bool hw = legacyAPI.Hardware.OneSG;
                WaveformLegacy _wlamWaveform = legacyAPI.WaveformSetup;
                CarrierCollection _wlamCarriers = _wlamWaveform.Carrier;
                CarrierLegacy _wlamCarrier = _wlamCarriers[0];
                PayloadConfig _wlamPayloadconfig = _wlamCarrier.Payload;
                MacHeaderConfig _wlamMacHeader = _wlamPayloadconfig.MacHeader;
                SubCarrierMask _wlamScm = _wlamCarrier.SubCarrierMask;
                ////WLAM 1RF only////

                SignalGeneratorConfig _wlamHardware = legacyAPI.Hardware;
                bool hw1 = _wlamHardware.OneSG;
                legacyAPI.New();
                //as DateTime returns method ToString may be called on it to return string

                _wlamWaveform.Comment = DateTime.Now.ToString();
                _wlamCarrier.Format = Format.DSSSPacket;
                _wlamCarrier.HeadIdleInterval = System.Convert.ToDouble(2) * 1e-6;
                // The duty-cycle idle gap is derived from TotalSamplePoints exactly as in the OFDM
                // method.
                if (inst.SourceSettings.useDutCycleFlag)
                {
                    _wlamCarrier.IdleInterval = 0;//reset the current idleinterval. default is 10%
                    double totalSamplePoints = _wlamWaveform.TotalSamplePoints;
                    double waveformLength = totalSamplePoints / ((int)_wlamCarrier.Bandwidth * 1e6 * _wlamWaveform.OversamplingRatio);
                    double final_idleinterval = (((100d - Convert.ToDouble(inst.SourceSettings.IdleInterval)) / Convert.ToDouble(inst.SourceSettings.IdleInterval)) * waveformLength);

                    _wlamCarrier.IdleInterval = final_idleinterval;

                }

                else
                {
                    _wlamCarrier.IdleInterval = System.Convert.ToDouble(inst.SourceSettings.IdleInterval) * 1e-6;
                }
                // The preamble type is set after the idle interval, since the idle length here is
                // taken from the waveform as it stands before these two settings.
                _wlamCarrier.PreambleTypeForDsssMode = wfm11bpretype;
                _wlamCarrier.DataRate = wfm11bRate;
                _wlamPayloadconfig.DataLength = inst.SourceSettings.payloadLength;
                _wlamMacHeader = _wlamPayloadconfig.MacHeader;
                _wlamMacHeader.Enable = true;
                _wlamMacHeader.FrameControlContents = Convert.ToInt16("0x0800", 16);
                _wlamMacHeader.DurationIDContents = Convert.ToInt16("0x0000", 16);
                _wlamMacHeader.Address1Enable = true;
                _wlamMacHeader.Address1Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address2Enable = true;
                _wlamMacHeader.Address2Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address3Enable = true;
                _wlamMacHeader.Address3Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.Address4Enable = true;
                _wlamMacHeader.Address4Contents = Convert.ToInt64(receiver, 16);
                _wlamMacHeader.SeqControlEnable = true;
                _wlamMacHeader.SeqControlContents = Convert.ToInt16("0x0000", 16);

                legacyAPI.SaveSettingsFile(@"C:\NVARB\scp\" + waveformname + ".scp");
                legacyAPI.Generate();
                string[] paths_11a = new string[numtxChain];
                for (int i = 0; i < numtxChain; i++)
                {
                    if (numtxChain > 1)
                        paths_11a[i] = @"C:\NVARB\temp\" + waveformname + "_" + i.ToString() + ".wfm";
                    else
                        paths_11a[i] = @"C:\NVARB\temp\" + waveformname + ".wfm";
                }
                legacyAPI.ExportWaveform(paths_11a);
                legacyAPI = null;
                return true;
            }

            /// <summary>
            /// Only user setup 0 and its first MPDU are written. The payload length, frame control
            /// and address values come from fields of the enclosing class.
            /// </summary>
            public void configure11axUserSetups(int rateIndex)
            {
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].McsIndex = rateIndex;
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].DataLength = payloadDataLength;
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Enable = true;
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.FrameControlContents = myFrameControl_val;
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Address1Enable = true;
                // myMacAddress_valAry must hold at least four entries, because indices 0..3 fill
                // Address1 to Address4. Only Address1 is explicitly enabled here.
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Address1Contents = myMacAddress_valAry[0];
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Address2Contents = myMacAddress_valAry[1];
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Address3Contents = myMacAddress_valAry[2];
                _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].MpduSetups[0].MacHeader.Address4Contents = myMacAddress_valAry[3];
            }
            /// <summary>
            /// Selects the 11ax function for the requested MIMO type and returns the transmit chain
            /// count that callers use. Example: M33 selects MuMimo_3x3 and returns 3.
            /// </summary>
            public int configure11axMimoParams(mimoTestType mimoType)
            {
                int numOfTxChains;

                if (mimoType == mimoTestType.Two80)
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.NormalWaveformSettings);
                    numOfTxChains = 1;
                }
                else if (mimoType == mimoTestType.Two80M22)
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.NormalWaveformSettings);
                    // The two-chain and two-stream values are written after NormalWaveformSettings
                    // is selected.
                    _n7617_ax_ofdma.WaveformSetup.CarrierConfig.NumOfTransmitChains = 2;
                    _n7617_ax_ofdma.WaveformSetup.CarrierConfig.UserSetups[0].NumOfSpatialStreams = 2;
                    numOfTxChains = 2;
                }
                else if (mimoType == mimoTestType.M22)
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.MuMimo_2x2);
                    numOfTxChains = 2;
                }
                else if (mimoType == mimoTestType.M33)
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.MuMimo_3x3);
                    numOfTxChains = 3;
                }
                else if (mimoType == mimoTestType.M44)
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.MuMimo_4x4);
                    numOfTxChains = 4;
                }
                else
                {
                    _n7617_ax_ofdma.SetWlan11axFunction(Mimo11axFunction.NormalWaveformSettings);
                    // Any other type keeps normal settings and returns whatever chain count the
                    // carrier config already holds.
                    numOfTxChains = _n7617_ax_ofdma.WaveformSetup.CarrierConfig.NumOfTransmitChains;
                }
                return numOfTxChains;
            }
        }
        /// <summary>
        /// Plain property holder with no logic; nothing in this class relates RuCount,
        /// RuArrangement or NumberOfEntries to each other.
        /// </summary>
        private class RuToneAllocation
        {
            public String IndicesHex { get; set; }
            public Int32 RuCount { get; set; }
            public int[] RuArrangement { get; set; }
            public Int32 NumberOfEntries { get; set; }
        }  
        /// <summary>
        /// Errors are kept first in, first out, so Pop returns the oldest error first. Each entry is
        /// a quoted "code,text" string in SCPI error-queue form.
        /// </summary>
        private class WlanScpiErrors
        {
            public int Count
            {
                get
                {
                    return m_errors.Count;
                }
            }

            public void Clear()
            {
                m_errors.Clear();
            }

            /// <summary>
            /// Dequeue throws InvalidOperationException when the queue is empty, so callers check
            /// Count first.
            /// </summary>
            public string Pop()
            {
                return m_errors.Dequeue();
            }

            /// <summary>
            /// Example: PushError(-100, "Command error") stores "\"-100,Command error\"", with the
            /// quotes included in the string.
            /// </summary>
            public void PushError(int error_num, string error_desc)
            {
                string error_str = "\"" + error_num.ToString() + "," + error_desc + "\"";
                m_errors.Enqueue(error_str);
            }

            /// <summary>
            /// This overload stores the string exactly as given. It adds no quotes, unlike the
            /// other push methods.
            /// </summary>
            public void PushError(string error)
            {
                m_errors.Enqueue(error);
            }

            /// <summary>
            /// The failing SCPI command is appended after a semicolon inside the quotes, as in
            /// "-222,Data out of range;CMD".
            /// </summary>
            public void PushErrorDataOutOfRange(string scpi_cmd)
            {
                string error_str = "\"-222,Data out of range;" + scpi_cmd + "\"";
                m_errors.Enqueue(error_str);
            }

            public void PushErrorInvalidCharData(string scpi_cmd)
            {
                string error_str = "\"-141,Invalid character data;" + scpi_cmd + "\"";
                m_errors.Enqueue(error_str);
            }

            public void PushErrorInvalidStringData(string scpi_cmd)
            {
                string error_str = "\"-151,Invalid string data;" + scpi_cmd + "\"";
                m_errors.Enqueue(error_str);
            }

            private Queue<string> m_errors = new Queue<string>();
        }

        private class WlanSavedEvmFetches
        {
            /// <summary>
            /// The fields start as null and only become empty strings after the first Clear.
            /// </summary>
            public void Clear()
            {
                evmm1 = "";
                evmm2 = "";
                evmm7 = "";
                evmm11 = "";
                evmm12 = "";
                evmm20 = "";
                evmm32 = "";
            }
            public string evmm1;
            public string evmm2;
            public string evmm7;
            public string evmm11;
            public string evmm12;
            public string evmm20;
            public string evmm32;
        }
        public class ModuleInfo
        {
            public ModuleInfo(InstIo inst, int rfio_num)
            {
                m_inst = inst;
                m_isActive = false;
                m_rfioNum = rfio_num;
            }
            /// <summary>
            /// Writes SCPI routing commands that pick the front-panel port for this module's RFIO
            /// number. A source uses the output port and an analyzer uses the input port. RFIO
            /// numbers outside 1..4 send nothing, except on FullDuplex modules.
            /// </summary>
            public void ConnectRfio(bool is_source)
            {
                // The VXTHD path uses fixed port names. The other path builds RFIO{n} names from
                // m_rfioNum.
                if (m_inst.ModuleType == EXMModuleType.VXTHD)
                {
                    if (1 <= m_rfioNum && m_rfioNum <= 2)
                    {
                        if (is_source)
                           m_inst.Write("FEED:RF:PORT:OUTP RFO");
                        else
                            m_inst.Write("FEED:RF:PORT RFIN");
                    }
                    else if (3 <= m_rfioNum && m_rfioNum <= 4)
                    {
                        // For ports 3 and 4 the VXTHD path sends two separate writes. It points
                        // the opposite direction at RFIN or RFO first, then routes the active
                        // direction to RFHD.
                        if (is_source)
                        {
                            m_inst.Write("FEED:RF:PORT RFIN");
                            m_inst.Write("FEED:RF:PORT:OUTP RFHD");
                        }
                        else
                        {
                            m_inst.Write("FEED:RF:PORT:OUTP RFO");
                            m_inst.Write("FEED:RF:PORT RFHD");
                        }
                    }
                }
                else
                {
                    // FullDuplex modules take this branch for any RFIO number, so their 3..4
                    // half-duplex commands below are never sent.
                    if ((1 <= m_rfioNum && m_rfioNum <= 2) || (m_inst.ModuleType == EXMModuleType.FullDuplex)) //Full duplex module is for N9063B VXT-H 4x2 module
                    {
                        if (is_source)
                            m_inst.Write(string.Format("FEED:RF:PORT:OUTP RFIO{0}", m_rfioNum));
                        else
                            m_inst.Write(string.Format("FEED:RF:PORT RFIO{0}", m_rfioNum));
                    }
                    else if (3 <= m_rfioNum && m_rfioNum <= 4)
                    {
                        // The RF feed and half-duplex port are joined with ";:" into one write.
                        // For example, RFIO3 as a source sends "FEED:RF:PORT:OUTP
                        // RFO;:HDUP:PORT:OUTP RFIO3".
                        if (is_source)
                            m_inst.Write(string.Format("FEED:RF:PORT:OUTP RFO;:HDUP:PORT:OUTP RFIO{0}", m_rfioNum));
                        else
                            m_inst.Write(string.Format("FEED:RF:PORT RFIN;:HDUP:PORT:INP RFIO{0}", m_rfioNum));
                    }
                }
            }
            public bool IsActive
            {
                get
                {
                    return m_isActive;
                }
                set
                {
                    m_isActive = value;
                }
            }
            public InstIo Inst
            {
                get
                {
                    return m_inst;
                }
            }

            private bool m_isActive;
            private InstIo m_inst;
            /// <summary>
            /// This field is public so that WlanPorts.DutPortToRfioNum can read it directly.
            /// </summary>
            public int m_rfioNum;
        }

        /// <summary>
        /// Maps DUT port numbers 1..32 to modules and instruments. It tracks which ports a bitmask
        /// has marked active, with bit 0 standing for port 1.
        /// </summary>
        public class WlanPorts
        {
            public int ActiveMask
            {
                get
                {
                    return m_activeMask;
                }
            }
            public List<int> ActivePortNums
            {
                get
                {
                    return m_activePortNums;
                }
            }
            public List<InstIo> ActiveInsts
            {
                get
                {
                    return m_activeInsts;
                }
            }
            public InstIo FirstActiveInst
            {
                get
                {
                    return m_activeInsts[0];
                }
            }
            public List<ModuleInfo> ActiveModules
            {
                get
                {
                    return m_activeModules;
                }
            }
            public ModuleInfo FirstActiveModule
            {
                get
                {
                    return m_activeModules[0];
                }
            }
            /// <summary>
            /// Any failure, such as an unmapped port, returns -1 instead of throwing.
            /// </summary>
            public int DutPortToRfioNum(int port_num)
            {
                try
                {
                    return m_DutportModuleMap[port_num].m_rfioNum;
                }
                catch
                {
                    return -1;
                }
            }
            /// <summary>
            /// Returns -1 both for an unmapped port and for any exception raised while reading the
            /// module index.
            /// </summary>
            public int DutPortToModuleNum(int port_num)
            {
                try
                {
                    return m_DutportModuleMap[port_num].Inst.ModuleIndex;
                }
                catch
                {
                    return -1;
                }
            }
            /// <summary>
            /// Returns the stored list itself, so changes to it alter the map. An unknown module
            /// index gives null.
            /// </summary>
            public List<int> ModuleIndexToDutPorts(int moduleidx)
            {
                try
                {
                    return m_ModuleDutportMap[moduleidx];
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// This map is filled outside this class. Every lookup below treats a missing key as an
            /// unmapped port.
            /// </summary>
            public SortedDictionary<int, ModuleInfo> m_DutportModuleMap = new SortedDictionary<int, ModuleInfo>();
            public SortedDictionary<int, List<int>> m_ModuleDutportMap = new SortedDictionary<int, List<int>>();
            public int RouteMask;
            private int m_activeMask;
            private List<int> m_activePortNums = new List<int>();
            private List<InstIo> m_activeInsts = new List<InstIo>();
            private List<ModuleInfo> m_activeModules = new List<ModuleInfo>();

            /// <summary>
            /// Rebuilds every active list from the mask and sets IsActive on each mapped module.
            /// Mapped modules whose bit is clear become inactive. Example: mask 5 (binary 101)
            /// activates ports 1 and 3.
            /// </summary>
            public void SetActiveMask(int dut_port_mask)
            {
                // The lists are cleared first so that no port from an earlier mask survives.
                m_activeMask = 0; // We are going to regenerate this based on passed in mask
                m_activePortNums.Clear();
                m_activeInsts.Clear();
                m_activeModules.Clear();

                int bitcol = 1;
                // Bit k-1 tests port k. Port 32 uses bit 31, the int sign bit, which & still tests
                // correctly. Unmapped ports are skipped, but their bits stay in the stored mask.
                for (int dut_port_num = 1; dut_port_num <= 32; dut_port_num++)
                {
                    bool tf = ((dut_port_mask & bitcol) != 0);
                    if (m_DutportModuleMap.ContainsKey(dut_port_num))
                    {
                        ModuleInfo module = m_DutportModuleMap[dut_port_num];
                        module.IsActive = tf;
                        if (tf)
                        {
                            m_activePortNums.Add(dut_port_num);
                            m_activeModules.Add(module);
                            // Several DUT ports can share one instrument. The instrument list
                            // therefore holds each instrument once, in the order of its lowest
                            // active port.
                            if (m_activeInsts.IndexOf(module.Inst) == -1)
                            {
                                // Make sure we don't add the same isnt multiple times.
                                m_activeInsts.Add(module.Inst);
                            }
                        }
                    }
                    bitcol <<= 1;
                }
                // The stored mask is the raw input, including bits for ports that have no mapping.
                m_activeMask = dut_port_mask;
            }

            /// <summary>
            /// Formats the command once and sends it to each distinct active instrument once.
            /// Nothing is sent when the mask selected no instruments.
            /// </summary>
            public void WriteAllActiveInst(string format, params object[] args)
            {
                string cmd = string.Format(format, args);
                foreach (InstIo inst in m_activeInsts)
                    inst.Write(cmd);
            }

            /// <summary>
            /// Responses come back in ActiveInsts order, one per distinct instrument, not one per
            /// port.
            /// </summary>
            public List<string> QueryAllActiveInst(string format, params object[] args)
            {
                List<string> result = new List<string>();
                string cmd = string.Format(format, args);
                string response;
                foreach (InstIo inst in m_activeInsts)
                {
                    response = inst.Query(cmd);
                    result.Add(response);
                }
                return result;
            }

            /// <summary>
            /// An unmapped port counts as inactive and does not throw.
            /// </summary>
            public bool IsActive(int dut_port_num)
            {
                bool result = (m_DutportModuleMap.ContainsKey(dut_port_num) && m_DutportModuleMap[dut_port_num].IsActive);
                return result;
            }

            /// <summary>
            /// Unlike IsActive, this indexer throws KeyNotFoundException for an unmapped port, and
            /// Write and Query inherit that.
            /// </summary>
            public InstIo Inst(int dut_port_num)
            {
                return m_DutportModuleMap[dut_port_num].Inst;
            }

            public void Write(int dut_port_num, string scpi_string)
            {
                Inst(dut_port_num).Write(scpi_string);
            }

            public string Query(int dut_port_num, string scpi_query)
            {
                return Inst(dut_port_num).Query(scpi_query);
            }

            /// <summary>
            /// Unmapped ports are skipped. Ports sharing an instrument each add it, so one
            /// instrument can appear more than once.
            /// </summary>
            public List<InstIo> MaskInsts(int dut_port_mask) //Return all instruments associated with port mask
            {
                // Note duplicates NOT removed
                List<InstIo> inst_list = new List<InstIo>();
                List<int> port_list = DutPortMaskToPortNums(dut_port_mask);
                foreach (int port in port_list)
                {
                    if (m_DutportModuleMap.ContainsKey(port))
                    {
                        inst_list.Add(m_DutportModuleMap[port].Inst);
                    }
                }
                return inst_list;
            }

            /// <summary>
            /// Example: mask 6 (binary 110) gives [2, 3]. A mask of 0 gives an empty list.
            /// </summary>
            public List<int> DutPortMaskToPortNums(int dut_port_mask)
            {
                List<int> result = new List<int>();
                int bitcol = 1;
                for (int dut_port_num = 1; dut_port_num <= 32; dut_port_num++)
                {
                    bool tf = ((dut_port_mask & bitcol) != 0);
                    if (tf)
                    {
                        result.Add(dut_port_num);
                    }
                    bitcol <<= 1;
                }
                return result;
            }
        }
        /// <summary>
        /// Holds one value per acquisition in parallel arrays, where index i is the i-th
        /// acquisition. All arrays are 16 long until InitializeAcq resizes them.
        /// </summary>
        public class ZigbeeTxAnalysisResults
        {
            public double InitCenterFreq
            {
                get
                {
                    return m_initCenterFreq;
                }
                set
                {
                    m_initCenterFreq = value;
                }
            }
            private double m_initCenterFreq;

            /// <summary>
            /// Writes false and 9.91e-37 to each slot up to BurstGood.Length. Integrity and
            /// OutputPower are not reset, and every listed array must be at least as long as
            /// BurstGood.
            /// </summary>
            public void Reset()
            {
                for (int i = 0; i < this.BurstGood.Length; i++)
                {
                    this.BurstGood[i] = false;
                    this.EvmAll[i] = 9.91e-37;
                    this.EvmPsdu[i] = 9.91e-37;
                    this.EvmShrPhr[i] = 9.91e-37;
                    this.EvmOffsetAll[i] = 9.91e-37;
                    this.EvmOffsetPsdu[i] = 9.91e-37;
                    this.EvmOffsetShrPhr[i] = 9.91e-37;
                    this.PhaseError[i] = 9.91e-37;
                    this.FrequencyErrorHz[i] = 9.91e-37;
                    this.FrequencyErrorPpm[i] = 9.91e-37;
                    this.SymbolClockErrorHz[i] = 9.91e-37;
                    this.SymbolClockErrorPpm[i] = 9.91e-37;
                    this.LOLeakage[i] = 9.91e-37;
                    this.SmaskLower[i] = 9.91e-37;
                    this.SmaskHigher[i] = 9.91e-37;
                }
            }

            /// <summary>
            /// Replaces every array with a new one of length numAcq, so all arrays keep equal
            /// lengths. Earlier values are discarded.
            /// </summary>
            public void InitializeAcq(int numAcq)
            {
                this.Integrity = new PlatformExt.IntegrityIndicator[numAcq];
                this.BurstGood = new bool[numAcq];
                this.OutputPower = new double[numAcq];

                this.EvmAll = new double[numAcq];
                this.EvmPsdu = new double[numAcq];
                this.EvmShrPhr = new double[numAcq];

                this.EvmOffsetAll = new double[numAcq];
                this.EvmOffsetPsdu = new double[numAcq];
                this.EvmOffsetShrPhr = new double[numAcq];

                this.PhaseError = new double[numAcq];

                this.FrequencyErrorHz = new double[numAcq];
                this.FrequencyErrorPpm = new double[numAcq];
                this.SymbolClockErrorHz = new double[numAcq];
                this.SymbolClockErrorPpm = new double[numAcq];

                this.LOLeakage = new double[numAcq];

                this.SmaskLower = new double[numAcq];
                this.SmaskHigher = new double[numAcq];
            }

            public PlatformExt.IntegrityIndicator[] Integrity = new PlatformExt.IntegrityIndicator[16];  //max aquisition length for a tx analysis
            public bool[] BurstGood = new bool[16];

            public double[] OutputPower = new double[16];

            public double[] EvmAll = new double[16];
            public double[] EvmPsdu = new double[16];
            public double[] EvmShrPhr = new double[16];

            public double[] EvmOffsetAll = new double[16];
            public double[] EvmOffsetPsdu = new double[16];
            public double[] EvmOffsetShrPhr = new double[16];

            public double[] PhaseError = new double[16];

            public double[] FrequencyErrorHz = new double[16];
            public double[] FrequencyErrorPpm = new double[16];
            public double[] SymbolClockErrorHz = new double[16];
            public double[] SymbolClockErrorPpm = new double[16];

            public double[] LOLeakage = new double[16];

            public double[] SmaskLower = new double[16];
            public double[] SmaskHigher = new double[16];
        }

        /// <summary>
        /// m_zigbeeTxModResults stays null until Results is called.
        /// </summary>
        public class ZigbeeResult
        {
            public ZigbeeTxAnalysisResults m_zigbeeTxModResults;

            /// <summary>
            /// Each call builds a fresh result object sized to numAcq, and earlier results are
            /// discarded.
            /// </summary>
            public void Results(int numAcq)
            {
                m_zigbeeTxModResults = new ZigbeeTxAnalysisResults();
                m_zigbeeTxModResults.InitializeAcq(numAcq);
            }
        }
        /// <summary>
        /// LIFO stack of quoted "code,text" entries, in the format of the WLAN error queue.
        /// </summary>
        private class ZigbeeScpiErrors
        {
            public int Count
            {
                get
                {
                    return m_errors.Count;
                }
            }

            public void Clear()
            {
                m_errors.Clear();
            }

            /// <summary>
            /// Returns the most recently pushed error. It throws InvalidOperationException when the
            /// stack is empty.
            /// </summary>
            public string Pop()
            {
                return m_errors.Pop();
            }

            /// <summary>
            /// Uses the same quoted "code,text" format as the WLAN queue, but entries come back
            /// newest first.
            /// </summary>
            public void PushError(int error_num, string error_desc)
            {
                string error_str = "\"" + error_num.ToString() + "," + error_desc + "\"";
                m_errors.Push(error_str);
            }

            public void PushErrorDataOutOfRange(string scpi_cmd)
            {
                string error_str = "\"-222,Data out of range;" + scpi_cmd + "\"";
                m_errors.Push(error_str);
            }

            public void PushErrorInvalidCharData(string scpi_cmd)
            {
                string error_str = "\"-141,Invalid character data;" + scpi_cmd + "\"";
                m_errors.Push(error_str);
            }

            public void PushErrorInvalidStringData(string scpi_cmd)
            {
                string error_str = "\"-151,Invalid character data;" + scpi_cmd + "\"";
                m_errors.Push(error_str);
            }

            private Stack<string> m_errors = new Stack<string>();
        }

        /// <summary>
        /// Holds one saved fetch string. Clear sets it to empty, and before the first Clear it is
        /// null.
        /// </summary>
        private class ZigbeeSavedEvmFetches
        {
            public void Clear()
            {
                ddmod = "";
            }
            public string ddmod;
        }

        private class ZigbeeSavedSeqFetches
        {
            public void Clear()
            {
                seqfetch = "";
            }
            public string seqfetch;
        }
        public partial class ZigbeePorts
        {
            public int RouteMask;
            private int m_activeMask;

            /// <summary>
            /// The active-state getters below return the live lists, so callers see later changes
            /// to them.
            /// </summary>
            public int ActiveMask
            {
                get
                {
                    return m_activeMask;
                }
            }

            public List<int> ActivePortNums
            {
                get
                {
                    return m_activePortNums;
                }
            }

            public List<InstIo> ActiveInsts
            {
                get
                {
                    return m_activeInsts;
                }
            }

            /// <summary>
            /// Both FirstActive getters throw ArgumentOutOfRangeException when their list is empty.
            /// </summary>
            public InstIo FirstActiveInst
            {
                get
                {
                    return m_activeInsts[0];
                }
            }

            public List<ModuleInfo> ActiveModules
            {
                get
                {
                    return m_activeModules;
                }
            }

            public ModuleInfo FirstActiveModule
            {
                get
                {
                    return m_activeModules[0];
                }
            }
        }
    }
}
