#define TRACE
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Resources;
using Agilent.Interceptor.Framework;
using Platform;
using Platform.Ext;
using static Platform.Ext.ResultBase;
using System.Threading;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Nested Types
        public class BtTxAnalysisResults
        {
            public void Reset()
            {
                // Only the first BurstGood.Length packets are reset, so the loop follows the size
                // set by InitializeAcq. Integrity, EDRGFSKAvgPower and EDRDPSKAvgPower are left as
                // they are.
                for( int pkt = 0; pkt < BurstGood.Length; pkt++ )
                {
                    // This is 9.91e-37, a negative exponent, not the 9.91E+37 error value listed
                    // below. Code that compares against the error value will not match a reset
                    // slot.
                    var value = 9.91e-37;
                    BurstGood[pkt] = false;
                    GFSKAvgPower[pkt] = value;
                    GFSKPeakPower[pkt] = value;
                    OutputPower[pkt] = value;
                    DeltaF1Avg[pkt] = value;
                    DeltaF2Avg[pkt] = value;
                    MinDeltaF2Max[pkt] = value;
                    ICFT[pkt] = value;
                    MaxFreqDrift[pkt] = value;
                    MaxDriftRate[pkt] = value;
                    EDRRelativePower[pkt] = value;
                    EDRRmsDEVM[pkt] = value;
                    EDRPeakDEVM[pkt] = value;
                    EDR99PctDEVM[pkt] = value;
                    EDRFreqOffsetWi[pkt] = value;
                    EDRFreqOffsetWo[pkt] = value;
                    EDRFreqOffsetWio[pkt] = value;
                }
            }

            // SCPI fetch return:
            // (IntegrityIndicator),
            // (BurstGood), (GFSKAvgPower),  (GFSKPeakPower), (OutputPower),
            // (DeltaF1Avg), (DeltaF2Avg), (MinDeltaF2Max), (ICFT)
            // (MaxFreqDrift), (MaxDriftRate),
            // (EDRRelativePower), (EDRRmsDEVM), (EDRPeakDEVM), (EDR99PctDEVM),
            // (EDRFreqOffsetWi), (EDRFreqOffsetWo), (EDRFreqOffsetWio)

            // VXT service fetch return:
            // Integrity,
            // BurstGood, GFSKAvgPower, GFSKPeakPower, PowerAvgBdr, PeakPowerBdr, AvgPowerEdr, PeakPowerEdr, CtrlChanPowerBdr, CtrlChanPowerEdr, AvgFreqErrorBdr,
            // DeltaF1AvgBdr, DeltaF2AvgBdr, MinDeltaF2MaxBdr, FrequencyDriftBdr
            // ModBitsErrorRateEdr, ModSymbolsErrorRmsEdr, ModSymbolsErrorPeakEdr, ModSymbolsError99PeakEdr, AvgFreqErrorEdr, SymbolRateErrorEdr

            // ID#	Name	Unit	Condition	Error value
            // 00	integrity		Always returned.
            // 01	burst good		Returns 1 when all measured bursts pass the analysis. Otherwise, 0.
            // 02	power avg bdr	dBm	Only if burst qualifies	9.91E+37
            // 03	power peak bdr	dBm	Only if burst qualifies	9.91E+37
            // 04	power avg edr	dBm	Only if burst qualifies	9.91E+37
            // 05	power peak edr	dBm	Only if burst qualifies	9.91E+37
            // 06	delta f1 avg	Hz	Only if burst qualifies	9.91E+37
            // 07	delta f2 avg	Hz	Only if burst qualifies	9.91E+37
            // 08	delta f2 max	%	Only if burst qualifies	9.91E+37
            // 09	icft	Hz	Only if burst qualifies	9.91E+37
            // 10	frequency drift	Hz	Only if burst qualifies	9.91E+37
            // 11	drift rate	Hz	Only if burst qualifies	9.91E+37
            // 12	edr relative power	dB	Only if burst qualifies	9.91E+37
            // 13	edr rms devm	%	Only if burst qualifies	9.91E+37
            // 14	edr peak devm	%	Only if burst qualifies	9.91E+37
            // 15	edr 99% devm	%	Only if burst qualifies	9.91E+37
            // 16	edr delta f0-n	Hz	Only if burst qualifies	9.91E+37
            // 17	edr delta f0-k	Hz	Only if burst qualifies	9.91E+37
            // 18	edr delta f(I-O)	Hz	Only if burst qualifies	9.91E+37

            public void InitializeAcq( int numAcq )
            {
                // Every per-acquisition array is replaced by a new one of length numAcq, so
                // results from earlier acquisitions are dropped. A Reset call afterwards fills the
                // slots, because new double arrays start at 0 and new bool arrays start at false.
                Integrity = new IntegrityIndicator[numAcq];
                BurstGood = new bool[numAcq];
                GFSKAvgPower = new double[numAcq];
                GFSKPeakPower = new double[numAcq];
                OutputPower = new double[numAcq];
                DeltaF1Avg = new double[numAcq];
                DeltaF2Avg = new double[numAcq];
                MinDeltaF2Max = new double[numAcq];
                ICFT = new double[numAcq];
                MaxFreqDrift = new double[numAcq];
                MaxDriftRate = new double[numAcq];
                EDRRelativePower = new double[numAcq];
                EDRRmsDEVM = new double[numAcq];
                EDRPeakDEVM = new double[numAcq];
                EDR99PctDEVM = new double[numAcq];
                EDRFreqOffsetWi = new double[numAcq];
                EDRFreqOffsetWo = new double[numAcq];
                EDRFreqOffsetWio = new double[numAcq];
                EDRGFSKAvgPower = new double[numAcq];
                EDRDPSKAvgPower = new double[numAcq];
            }

            /// <summary>
            /// The default size of 16 applies only until InitializeAcq runs. Index by acquisition
            /// and keep below the current array length.
            /// </summary>
            public IntegrityIndicator[] Integrity = new IntegrityIndicator[16];
            public bool[] BurstGood = new bool[16];
            public double[] GFSKAvgPower = new double[16];
            public double[] GFSKPeakPower = new double[16];
            public double[] OutputPower = new double[16];
            public double[] DeltaF1Avg = new double[16];
            public double[] DeltaF2Avg = new double[16];
            public double[] MinDeltaF2Max = new double[16];
            public double[] ICFT = new double[16];
            public double[] MaxFreqDrift = new double[16];
            public double[] MaxDriftRate = new double[16];
            public double[] EDRRelativePower = new double[16];
            public double[] EDRRmsDEVM = new double[16];
            public double[] EDRPeakDEVM = new double[16];
            public double[] EDR99PctDEVM = new double[16];

            public double[] EDRFreqOffsetWi = new double[16];
            public double[] EDRFreqOffsetWo = new double[16];
            public double[] EDRFreqOffsetWio = new double[16];

            public double[] EDRGFSKAvgPower = new double[16];
            public double[] EDRDPSKAvgPower = new double[16];

            private double m_initCenterFreq;
            public double InitCenterFreq
            {
                get { return m_initCenterFreq; }
                set { m_initCenterFreq = value; }
            }
        }

        public class BtObwResults
        {
            // SCPI fetch return:
            // (IntegrityIndicator),
            // (BurstGood), (Obw), (FreqError), (dBBandwidth)

            // VXT service fetch return:
            // Integrity, BandwidthOccupied, BurstGood, FrequencyError, dBBandwidth

            // ID#	Name	Unit	Condition	Error value
            // 00	integrity		Always returned.
            // 01 burst good      Returns 1 when all measured bursts pass the analysis. Otherwise, 0. 
            // 02	occupied bandwidth	Hz	Only if burst qualifies	9.91E+37
            // 03	frequency error	Hz	Only if burst qualifies	9.91E+37
            // 04	dB bandwidth	Hz	Only if burst qualifies	9.91E+37

            public void InitializeAcq( int numAcq )
            {
                Integrity = new IntegrityIndicator[numAcq];
                BurstGood = new bool[numAcq];
                Obw = new double[numAcq];
                FreqError = new double[numAcq];
                dBBandwidth = new double[numAcq];
            }

            public IntegrityIndicator[] Integrity = new IntegrityIndicator[16];
            public bool[] BurstGood = new bool[16];
            public double[] Obw = new double[16];
            public double[] FreqError = new double[16];
            public double[] dBBandwidth = new double[16];
        }

        public class BtAcpResults
        {
            // SCPI fetch return:
            // (IntegrityIndicator),
            // (BurstGood), (AdjChanPowerUpper), (AdjChanPowerLower), (BtTxRefIndex), (BtNumExceptions, (BpPwrRef), /(BtPwrResults), (ExceptionInfo)

            // VXT service fetch return:
            // Integrity,
            // BurstGood, AdjChanPowerUpper, AdjChanPowerLower, BtTxRefIndex, BtTxRefPower, BtNumExceptions, ExceptionInfo, BtTxPwrResults

            // ID#  Name    Unit    Condition   Error value
            // 00	integrity		Always returned.
            // 01   Burst good  Returns 1 when all measured bursts pass the analysis. Otherwise, 0.
            // 02	adjacent channel power upper	dBm	Only if burst qualifies	9.91E+37
            // 03	adjacent channel power lower	dBm	Only if burst qualifies	9.91E+37
            // 04	bt tx reference index		Only if burst qualifies	9.91E+37
            // 05	bt tx reference power	dBm	Only if burst qualifies	9.91E+37
            // 06	exception info		Only if burst qualifies	9.91E+37
            // 07	bt num exceptions	dBm	Only if burst qualifies	9.91E+37
            // 08	bt tx power results 			Only if burst qualifies	9.91E+37
            public void InitializeAcq( int numAcq )
            {
                Integrity = new IntegrityIndicator[numAcq];
                BurstGood = new bool[numAcq];
                AdjChanPowerUpper = new double[numAcq];
                AdjChanPowerLower = new double[numAcq];
                BtTxRefIndex = new int[numAcq];
                BtTxRefPower = new double[numAcq];
                BtNumExceptions = new int[numAcq];
                // Only the outer array is allocated here. Each inner array stays null until it is
                // filled with results for that acquisition, and its length follows the bt acp
                // frequency list.
                BtPwrResults = new double[numAcq][];            // variable size array depending on the bt acp frequency list
            }

            public IntegrityIndicator[] Integrity = new IntegrityIndicator[16];
            public bool[] BurstGood = new bool[16];
            public double[] AdjChanPowerUpper = new double[16];
            public double[] AdjChanPowerLower = new double[16];
            public int[] BtTxRefIndex = new int[16];
            public double[] BtTxRefPower = new double[16];
            public int[] BtNumExceptions = new int[16];
            /// <summary>
            /// The inner arrays start as null. Check for null before reading BtPwrResults[i].
            /// </summary>
            public double[][] BtPwrResults = new double[16][];
        }

        public class BTSeqsResult
        {
            public BtTxAnalysisResults m_btTxModResults;
            /// <summary>
            /// A new BtTxAnalysisResults is built on every call, so an earlier m_btTxModResults
            /// reference no longer sees new data.
            /// </summary>
            public void SeqsResults( int numAcq )
            {
                m_btTxModResults = new BtTxAnalysisResults();
                m_btTxModResults.InitializeAcq( numAcq );
            }
        }

        // This class handles queueing up and unqueuing errors
        // for execution by the SYST:ERR? commands
        private class BtScpiErrors
        {
            /// <summary>
            /// Errors are kept in a stack, so Pop returns the most recently pushed error first
            /// (LIFO), not the oldest.
            /// </summary>
            private Stack<string> m_errors = new Stack<string>();
            public int Count
            {
                get { return m_errors.Count; }
            }

            public void Clear()
            {
                m_errors.Clear();
            }

            public string Pop()
            {
                // Stack.Pop throws InvalidOperationException when the stack is empty. Check Count
                // first.
                return m_errors.Pop();
            }

            public void PushError( int error_num, string error_desc )
            {
                // The whole entry is wrapped in double quotes, so an error number of -100 with
                // text "x" is stored as "\"-100,x\"".
                string e = "\"" + error_num + "," + error_desc + "\"";
                m_errors.Push( e );
            }

            public void PushErrorDataOutOfRange( string scpi_cmd )
            {
                // The failing SCPI command follows a semicolon after the standard text, inside the
                // same quotes.
                string e = "\"-222,Data out of range;" + scpi_cmd + "\"";
                m_errors.Push( e );
            }

            public void PushErrorInvalidCharData( string scpi_cmd )
            {
                string e = "\"-141,Invalid character data;" + scpi_cmd + "\"";
                m_errors.Push( e );
            }
            public void PushErrorInvalidStringData( string scpi_cmd )
            {
                string e = "\"-151,Invalid string data;" + scpi_cmd + "\"";
                m_errors.Push( e );
            }
        }


        // The repeated FETCH commands, 3 FETCH commenbds sent every 86 msec. To avoid repeated work only one FETCH
        // is talking to the service.  The rest of the FETCH are fed with the same result. This occurs regardless
        // of multiple acquireis and single shots.  It took me a while to discover this though, All FETCHes seem to be
        // identical in every respects, except for one.  the last one is always error free.
        //
        // Note this singleton class and the m_lastEvmFetches in InterceptorLogic are specfic to EVM FETCHes only.

        private class BtSavedEvmFetches
        {
            public string evmm1;
            public string evmm7;
            public string evmm11;
            public string evmm12;

            public void Clear()
            {
                // Clearing sets empty strings rather than null, so the cached fetch fields can be
                // used without a null check afterwards.
                evmm1 = "";
                evmm7 = "";
                evmm11 = "";
                evmm12 = "";
            }
        }

        // Object to encapsulate dut port to module number binding.
        public class BtPorts
        {
            // 00 none or inactive
            // 01 non-MIMO DUT port 1
            // 10 non-MIMO DUT port 2
            // 11 non-MIMO DUT port 1 and 2 (active)-

            public int RouteMask;
            /// <summary>
            /// This mask is replaced on every SetActiveMask call. RouteMask is a separate public
            /// field that this class never updates.
            /// </summary>
            private int m_activeMask;

            public int ActiveMask
            {
                get { return m_activeMask; }
            }

            public List<int> ActivePortNums
            {
                get { return m_activePortNums; }
            }
            public List<RaldaVio.InstIo> ActiveInsts
            {
                get { return m_activeInsts; }
            }
            public RaldaVio.InstIo FirstActiveInst
            {
                // This throws ArgumentOutOfRangeException when no port is active.
                get { return m_activeInsts[0]; }
            }
            public List<RaldaVio.ModuleInfo> ActiveModules
            {
                get { return m_activeModules; }
            }
            public RaldaVio.ModuleInfo FirstActiveModule
            {
                // This throws ArgumentOutOfRangeException when no port is active.
                get { return m_activeModules[0]; }
            }

            // Bidirectional maps
            public SortedDictionary<int, RaldaVio.ModuleInfo> m_DutportModuleMap = new SortedDictionary<int, RaldaVio.ModuleInfo>();
            public SortedDictionary<int, List<int>> m_ModuleDutportMap = new SortedDictionary<int, List<int>>();

            private List<int> m_activePortNums = new List<int>();
            private List<RaldaVio.InstIo> m_activeInsts = new List<RaldaVio.InstIo>();
            private List<RaldaVio.ModuleInfo> m_activeModules = new List<RaldaVio.ModuleInfo>();

            public int DutPortToRfioNum( int port_num )
            {
                // An unmapped port returns -1 instead of throwing. The catch also hides a null
                // module entry.
                try
                {
                    return m_DutportModuleMap[port_num].m_rfioNum;
                }
                catch
                {
                    return -1;
                }
            }
            public int DutPortToModuleNum( int port_num )
            {
                try
                {
                    // This returns -1 when the port is unmapped, or when its module or Inst is
                    // null.
                    return m_DutportModuleMap[port_num].Inst.ModuleIndex;
                }
                catch
                {
                    return -1;
                }
            }

            public List<int> ModuleIndexToDutPorts( int moduleidx )
            {
                try
                {
                    // An unknown module index returns null, not an empty list. Callers must check
                    // for null before iterating.
                    return m_ModuleDutportMap[moduleidx];
                }
                catch
                {
                    return null;
                }
            }

            public void SetActiveMask( int dut_port_mask )
            {
                // All three active lists are cleared first, so a port that was active before but
                // is missing from the new mask drops out.
                m_activeMask = 0;
                m_activePortNums.Clear();
                m_activeInsts.Clear();
                m_activeModules.Clear();
                int mask = 1;
                // Bit n-1 of the mask stands for DUT port n. For example, mask 0b101 marks ports 1
                // and 3. After 32 shifts the mask wraps, which covers every bit of an int.
                for( int port = 1; port <= 32; port++ )
                {
                    bool is_active = ((dut_port_mask & mask) != 0);
                    // Mask bits for ports that have no module map entry are ignored here. Their
                    // IsActive flag stays as it was.
                    if( m_DutportModuleMap.ContainsKey( port ) )
                    {
                        var module = m_DutportModuleMap[port];
                        // IsActive is written on every mapped port, active or not. This is what
                        // IsActive(port) reads later.
                        module.IsActive = is_active;
                        if( is_active )
                        {
                            m_activePortNums.Add( port );                       // for all active
                            m_activeModules.Add( module );
                            m_activeInsts.Add( module.Inst );
                        }
                    }
                    mask <<= 1;
                }
                // The raw mask is stored as given, including bits for unmapped ports, so
                // ActiveMask can show more ports than ActivePortNums.
                m_activeMask = dut_port_mask;                                   // save it so I don't need to create it over and over.
            }

            public void WriteAllActiveInst( string format, params object[] args )
            {
                string scpi_cmd = string.Format( format, args );
                // The command is written to each active instrument in port order. Two ports on the
                // same module get the command twice.
                foreach( RaldaVio.InstIo inst in m_activeInsts )
                    inst.Write( scpi_cmd );
            }

            public List<string> QueryAllActiveInst( string format, params object[] args )
            {
                List<string> vals = new List<string>();
                string scpi_query = string.Format( format, args );
                // The replies line up with ActiveInsts by index. Each query is a write followed by
                // a read, done one instrument after another.
                foreach( RaldaVio.InstIo inst in m_activeInsts )
                {
                    var val = inst.Query( scpi_query );
                    vals.Add( val );
                }
                return vals;
            }

            public bool IsActive( int dut_port_num )
            {
                // The ContainsKey check runs first, so an unmapped port returns false instead of
                // throwing.
                bool isit = m_DutportModuleMap.ContainsKey( dut_port_num ) && m_DutportModuleMap[dut_port_num].IsActive;
                return isit;
            }

            public RaldaVio.InstIo Inst( int dut_port_num )
            {
                // The indexer throws KeyNotFoundException when the port is not mapped. Write and
                // Query have the same precondition.
                return m_DutportModuleMap[dut_port_num].Inst;
            }
            public void Write( int dut_port_num, string scpi_string )
            {
                Inst( dut_port_num ).Write( scpi_string );
            }
            public string Query( int dut_port_num, string scpi_query )
            {
                return Inst( dut_port_num ).Query( scpi_query );
            }

            public List<RaldaVio.InstIo> MaskInsts( int dut_port_mask )
            {
                List<RaldaVio.InstIo> insts = new List<RaldaVio.InstIo>();
                List<int> port_nums = DutPortMaskToPortNums( dut_port_mask );
                foreach( int port in port_nums )
                {
                    // Ports in the mask that are not mapped are skipped, so the returned list can
                    // be shorter than the number of bits set.
                    if( m_DutportModuleMap.ContainsKey( port ) )
                    {
                        insts.Add( m_DutportModuleMap[port].Inst );
                    }
                }
                return insts;
            }

            public List<int> DutPortMaskToPortNums( int dut_port_mask )
            {
                List<int> vals = new List<int>();
                int mask = 1;

                // This uses the same bit-to-port rule as SetActiveMask: bit 0 is port 1. For
                // example, 0x6 gives ports 2 and 3. The map is not consulted here.
                for( int port = 1; port <= 32; port++ )
                {
                    bool is_active = ((dut_port_mask & mask) != 0);
                    if( is_active )
                    {
                        vals.Add( port );                       // for all active
                    }
                    mask <<= 1;
                }
                return vals;
            }
        }

        // The settings override represent the interceptor logic implementation of the SystemSettings
        // for MeasurementGating.
        public class SettingsOverride
        {
            public int ModAnalysisMeasOffset = 0;
            public double ModAnalysisSearchLength = 1e-3;
            public int ModAnalysisMeasInterval = 60;
            public int ModAnalysisResultLength = 60;
            public int ModAnalysisResultLengthState = 1;
        }

        public abstract class InstIo
        {
            public InstIo( int module_index, int chassisIndex )
            {
                m_moduleIndex = module_index;
                m_chassisIndex = chassisIndex;
                // These settings are struct fields on the instance, so each InstIo starts with its
                // own copy of the defaults.
                SenseSettings.DwellTime = 0.0005;
                // The EVM length and payload symbol length start at the static
                // m_wlamMaxMimoChannels value. Fields not set here keep their default of zero or
                // false.
                SenseSettings.EvmMeasInt = m_wlamMaxMimoChannels;
                SenseSettings.EvmMeasIntChangeFlag = false;
                SenseSettings.EvmMeasOffset = 0;
                SenseSettings.EvmMeasOffsetChangeFlag = false;

                SourceSettings.WaveformLengthMethodFlag = "payloadlength";
                SourceSettings.payloadLength = 1024;
                SourceSettings.payloadSymbolLength = m_wlamMaxMimoChannels;
                SourceSettings.packetLengthus = 180;
                SourceSettings.IdleInterval = 100;
                SourceSettings.useDutCycleFlag = false;
                SourceSettings.LTFSyze = 4;
                SourceSettings.sclRate = 0;
                SourceSettings.sclkAdjustRate = 0;

                m_sourcePort = 0;
                m_analyzerPort = 0;

                SenseSettings.EvmMeasPilotTrackingAmp = 0;
                SenseSettings.EvmMeasPilotTrackingPhase = 1;
                SenseSettings.EvmMeasPilotTrackingTiming = 1;
                SenseSettings.EvmMeasFreqSync = 2;
                SenseSettings.SubCarrierSpacingAdjustRate = 0;
            }

            public struct SenseSettings_t
            {
                public double Frequency;                    // from FREQuency:RF SCPI
                public double ReferenceLevel;               // from INPut:POWer - VSA scpi command set.
                public double TriggerLevel;                 // EXTernal:LEVel - VSA scpi command set
                public double DwellTime;                    // not used at this time, but wait period until next acquire when doing multi acquires.
                public double TriggerTimeout;               // Trigger timeout delay, default is integer 5 seconds
                public double TriggerOffset;                // delay in millisec per SYST:PRES command

                // EVM Specific items - corresponds directly to the VSA EVM SCPI settings.
                // These are used specifically by wlan and lte-tdd as of now.
                public int EvmMeasInt;                      // CONFigure:EVM:LENGth - LTE-TDD - 10      WLAN - 1024
                public bool EvmMeasIntChangeFlag;           // CONF:EVMint:CHANge:FLAG
                public int EvmMeasOffset;                   // CONFigure:EVM:OFFSet
                public bool EvmMeasOffsetChangeFlag;        // CONF:EVMoff:CHANge:FLAG
                public int EvmMeasPilotTrackingAmp;         // 1-on 0-off CONF:EVM:PILot:TRACking:AMPLitude
                public int EvmMeasPilotTrackingPhase;       // 1-on 0-off CONF:EVM:PILot:TRACking:PHASe
                public int EvmMeasPilotTrackingTiming;      // 1-on 0-off CONF:EVM:PILot:TRACking:TIMing
                public int EvmMeasFreqSync;                 // 0-off 1-Analog 2-Auto IQ
                public double SubCarrierSpacingAdjustRate;
            }
            public struct SourceSettings_t
            {
                public double Frequency;
                public double OutputPower;

                // ARB only data
                public bool ArbState;
                public string ArbWaveform;

                //VSG for EXM specific settings
                public string WaveformLengthMethodFlag;
                public int payloadLength;
                public int payloadSymbolLength;
                public int packetLengthus;
                public int wfmMarkerImproved;
                public int LTFSyze;
                public int IdleInterval;
                public bool useDutCycleFlag;
                public double sclRate;
                public double sclkAdjustRate;
            }

            public int ModuleIndex { get { return m_moduleIndex; } }
            public bool IsConfigured { get { return IsSourceConfigured || IsAnalyzerConfigured; } }
            public bool IsSourceConfigured;
            public bool IsAnalyzerConfigured;
            public int SourcePort
            {
                get { return m_sourcePort; }
                set { m_sourcePort = value; }
            }
            public int AnalyzerPort
            {
                get { return m_analyzerPort; }
                set { m_analyzerPort = value; }
            }

            public EXMModuleType ModuleType;
            public SourceSettings_t SourceSettings;
            public SenseSettings_t SenseSettings;
            public abstract void DeviceClear();
            public abstract void Write( string scpi_command );
            public abstract string Read();
            private int m_moduleIndex;
            private int m_sourcePort;
            private int m_analyzerPort;
            protected ExtInstrument m_platformInst;
            public ExtInstrument PlatformInst { get { return m_platformInst; } }
            private int m_chassisIndex;
            public int ChassisIndex { get { return m_chassisIndex; } }

            public void Write( string format, params object[] args )
            {
                Write( string.Format( format, args ) );
            }

            public string Query( string scpi_query )
            {
                // Query is a write followed by one read on the same session. Interleaving calls
                // from more than one thread on one InstIo would mix up the replies.
                Write( scpi_query );
                return Read();
            }
            
            public string Query( string format, params object[] args )
            {
                return Query( string.Format( format, args ) );
            }
            
            public int QueryInt( string format, params object[] args )
            {
                string val = Query( format, args );
                // Convert.ToInt32 throws FormatException on a non-integer reply such as "1.0", and
                // OverflowException on a value outside the int range.
                int intval = Convert.ToInt32( val );
                return intval;
            }
        }

        public class CInstIoXsa : InstIo
        {
            private VisaDevice m_xsa;
            public CInstIoXsa( VisaDevice xsa, int module_index, int chassis_index, PipedExtInstrument pipied_ext_inst )
                : base( module_index, chassis_index )
            {
                m_xsa = xsa;
                // The piped instrument passed in becomes PlatformInst, so platform code shares
                // this same session.
                m_platformInst = pipied_ext_inst;           // Utilize this class  as session for extinstrument app.
            }

            public override void DeviceClear()
            {
                m_xsa.DeviceClear();
            }

            public override void Write( string scpi_command )
            {
                m_xsa.Write( scpi_command );
            }

            public override string Read()
            {
                // TrimEnd with an empty char array trims trailing whitespace, including newlines.
                return m_xsa.Read().TrimEnd( new char[] { } );
            }
        }

        public class CInstIoVisa : InstIo
        {
            private Ivi.Visa.Interop.IMessage m_message;
            private Ivi.Visa.Interop.IFormattedIO488 m_formatted;
            private int m_module_number;
            private InstrumentModel m_instrumentModel;

            public CInstIoVisa( Ivi.Visa.Interop.IMessage message, int module_index, int chassis_index )
                : base( module_index, chassis_index )
            {
                m_message = message;
                m_formatted = new Ivi.Visa.Interop.FormattedIO488();
                m_formatted.IO = message as Ivi.Visa.Interop.IMessage;
                // The number shown in the TRX log is one-based, so module index 0 is logged as
                // TRX1.
                m_module_number = (module_index + 1);
                m_platformInst = new SlaveInstrument( m_message, m_formatted );

            }

            public CInstIoVisa( Ivi.Visa.Interop.IMessage message, int module_index, int chassis_index, InstrumentModel instrModel )
                : base( module_index, chassis_index )
            {
                m_message = message;
                m_formatted = new Ivi.Visa.Interop.FormattedIO488();
                m_formatted.IO = message as Ivi.Visa.Interop.IMessage;
                m_module_number = (module_index + 1);
                m_platformInst = new SlaveInstrument( m_message, m_formatted );
                m_instrumentModel = instrModel;
            }

            public override void DeviceClear()
            {
                m_message.Clear();
            }

            public override void Write( string scpi_command )
            {
                if( m_instrumentModel == InstrumentModel.MXG )
                    Output.Log( "=>MXG", "SG", scpi_command );

                else if( m_instrumentModel == InstrumentModel.PXA )
                    Output.Log( "=>PXA", "SA", scpi_command );

                else
                    Output.Log( "=>TRX" + m_module_number, "SA", scpi_command );

                // Exactly one trailing newline is added as the terminator. A command that already
                // ends in "\n" is sent unchanged.
                if( scpi_command.EndsWith( "\n" ) )
                {
                    m_message.WriteString( scpi_command );
                }
                else
                {
                    m_message.WriteString( scpi_command + '\n' );
                }
            }

            public override string Read()
            {
                // This trims whitespace, including the line terminator.
                string data = m_formatted.ReadString().TrimEnd( new char[] { } );

                if( m_instrumentModel == InstrumentModel.MXG )
                    Output.Log( "=>MXG", "SG", data );

                else if( m_instrumentModel == InstrumentModel.PXA )
                    Output.Log( "=>PXA", "SA", data );

                else
                    Output.Log( "<=TRX" + m_module_number, "SA", data );
                return data;
            }
        }

        // Exposed class to handle the complex InstIo map management to multiple exm slaves and chassis
        public class ExmInstruments
        {
            private Ivi.Visa.Interop.IResourceManager m_resourceManager;
            private Ivi.Visa.Interop.IMessage message;
            private int m_instCount;

            private InstIo m_masterInst;
            private InstIo m_masterSourceInst;
            private InstIo m_masterAnalyzerInst;

            private string   m_MXGvsia;
            private int      m_instChassis;
            private int      m_module_index;
            private bool     isStop = false;
            
            /// <summary>
            /// Slot indexes are chassis*4 + module for transceivers, so up to 16 slots cover four
            /// chassis of four modules each. An index of 16 or more throws
            /// IndexOutOfRangeException.
            /// </summary>
            private const int ExmMaxModules = 16;
            private InstIo[] m_insts = new InstIo[ExmMaxModules];

            /// <summary>
            /// Slots of the APVT master and slave analyzers (PAVTime:SYNC MASTer and SLAVe).
            /// </summary>
            public static class Source
            {
                public const int Master = 1;
                public const int Slave = 3;
            }


      
            public int InstCount
            {
                get { return m_instCount; }
            }
            public InstIo MasterInst
            {
                get { return m_masterInst; }
            }
            public InstIo MasterSourceInst
            {
                get { return m_masterSourceInst; }
            }
            public InstIo MasterAnalyzereInst
            {
                get { return m_masterAnalyzerInst; }
            }
            private void AddInst( int module_index, InstIo inst )
            {
                m_insts[module_index] = inst;
                // The count goes up on every call, even when the slot is already filled.
                // Reconnecting the same index counts it twice.
                ++m_instCount;
            }

            public void AssignMasterInst( int module_index, InstIo inst )
            {
                m_masterInst = inst;
                m_insts[module_index] = inst;
                // The master is also stored in the slot table and counted, just like any other
                // instrument.
                ++m_instCount;
            }

            public void AssignMasterSourceInst( int module_index )
            {
                // This picks whatever is in the slot, which can be null if that module was not
                // connected.
                m_masterSourceInst = m_insts[module_index];
            }

            public void AssignMasterAnalyzerInst( int module_index )
            {
                m_masterAnalyzerInst = m_insts[module_index];
            }


            // Connect to multi-chassis multi-module modules - specific to m9485a (sgt) and sftware wide only.
            public void ConnectSlave( string visaAddress, int instChassis, int module_index )
            {
                if( m_resourceManager == null )
                {
                    m_resourceManager = new Ivi.Visa.Interop.ResourceManager();
                }
                // The slot is cleared before trying, so a failed connection leaves it null and
                // IsPresent returns false.
                m_insts[instChassis * 4 + module_index] = null;         // assign null as default for a default increment.

                try
                {
                    // open and initialize slave inst
                    Ivi.Visa.Interop.IMessage messageSlave = ( Ivi.Visa.Interop.IMessage )m_resourceManager.Open( visaAddress, Ivi.Visa.Interop.AccessMode.NO_LOCK, 1000, "" );
                    // The one-second value applies to opening the resource. Each I/O operation
                    // afterwards is allowed 60 seconds.
                    messageSlave.Timeout = 60000;

                    InstIo slaveSG = new CInstIoVisa( messageSlave, instChassis * 4 + module_index, instChassis );
                    // The session is cleared and its status and error queue are reset before
                    // *IDN?, so leftover output does not become the reply.
                    slaveSG.DeviceClear();
                    slaveSG.Write( "*CLS" );                // reset status byte - and err buffer
                    string reply = slaveSG.Query( "*IDN?" );

                    // Only a non-empty *IDN? reply adds the module. Otherwise the session is
                    // closed and the slot stays null.
                    if( reply != null && reply.Length > 0 )
                    {
                        AddInst( instChassis * 4 + module_index, slaveSG );
                        Trace.WriteLine( "Connected to slave module " + (instChassis * 4 + module_index) );
                        string modstr = slaveSG.Query( "SYST:MOD:MOD?" );
                        // A model string containing 9431A or 9433A is taken as full duplex.
                        // Anything else is taken as half duplex.
                        if( modstr.Contains( "9431A" ) || modstr.Contains( "9433A" ) )
                        {
                            slaveSG.ModuleType = EXMModuleType.FullDuplex;
                        }
                        else
                        {                        
                            slaveSG.ModuleType = EXMModuleType.HalfDuplex;
                        }
                    }
                    else
                    {
                        messageSlave.Close();
                    }
                }
                catch
                {
                    // No module connected at this index so move on
                }
            }

            // method overload for connecting EXM, PXA, and MXG modules
            public void ConnectSlave(string visaAddress, int instChassis, int module_index, InstrumentModel instrModel )
            {
                if( m_resourceManager == null )
                {
                    m_resourceManager = new Ivi.Visa.Interop.ResourceManager();
                }
                if( instrModel == InstrumentModel.PXA || instrModel == InstrumentModel.MXG )
                {
                    // PXA and MXG use the slot chassis + module, not chassis*4 + module. For
                    // example, chassis 1 and module 0 give slot 1 instead of slot 4. These can
                    // collide with transceiver slots.
                    m_insts[instChassis + module_index] = null;
                }
                else
                {
                    m_insts[instChassis * 4 + module_index] = null;         // assign null as default for a default increment.
                }
                try
                {
                    // open and initialize slave inst
                    if( (instrModel != InstrumentModel.PXA && instrModel != InstrumentModel.MXG) || message == null )
                    {
                        message = ( Ivi.Visa.Interop.IMessage )m_resourceManager.Open( visaAddress, Ivi.Visa.Interop.AccessMode.NO_LOCK, 1000, "" );
                    }
                    // The address and indexes are saved so that CheckMessageSession can reopen the
                    // same PXA or MXG session after Close.
                    m_MXGvsia       = visaAddress;
                    m_instChassis   = instChassis;
                    m_module_index  = module_index;
                    message.Timeout = 60000;

                    if( instrModel == InstrumentModel.PXA || instrModel == InstrumentModel.MXG )
                    {
                        InstIo slaveSG = new CInstIoVisa( message, instChassis + module_index, instChassis, instrModel );
                        slaveSG.DeviceClear();
                        slaveSG.Write( "*CLS" );                // reset status byte - and err buffer
                        string reply = slaveSG.Query( "*IDN?" );

                        if( reply != null && reply.Length > 0 )
                        {
                            AddInst( instChassis + module_index, slaveSG );
                            Trace.WriteLine( "Connected to instrument " + visaAddress );
                        }
                        else
                        {
                            // Close it all off.
                            message.Close();
                        }
                    }
                    else
                    {
                        InstIo slaveSG = new CInstIoVisa( message, instChassis * 4 + module_index, instChassis );
                        slaveSG.DeviceClear();
                        slaveSG.Write( "*CLS" );                // reset status byte - and err buffer
                        string reply = slaveSG.Query( "*IDN?" );

                        if( reply != null && reply.Length > 0 )
                        {
                            AddInst( instChassis * 4 + module_index, slaveSG );
                            Trace.WriteLine( "Connected to slave module " + (instChassis * 4 + module_index) );
                            string modstr;
                            if( instrModel == InstrumentModel.EXM )
                            {
                                modstr = slaveSG.Query( "SYST:MOD:MOD?" );
                                // In this overload only 9431A counts as full duplex. 9433A is
                                // treated as half duplex.
                                if( modstr.Contains( "9431A" ) )
                                {
                                    slaveSG.ModuleType = EXMModuleType.FullDuplex;
                                }
                                else
                                {
                                    slaveSG.ModuleType = EXMModuleType.HalfDuplex;
                                }
                            }
                            else
                            {
                                // Any model that is not EXM, PXA or MXG is marked as VXTHD without
                                // asking for its model.
                                slaveSG.ModuleType = EXMModuleType.VXTHD;
                            }
                        }
                        else
                        {
                            // Close it all off.
                            message.Close();
                        }
                    }
                    
                }
                catch
                {
                    // No module connected at this index so move on
                }
            }
            /*  called when opening an acquire to make sure we have a good MXG message session ready for
             *  Close() like happens for PXA.
             */
            public void CheckMessageSession()
            {
                // Reopening happens only after Close has set isStop. While a session is open, this
                // returns at once.
                if( !isStop)
                    return;

                try
                {
                    // The saved address and indexes come from the last ConnectSlave call. If that
                    // call was never made, the open throws and the catch swallows it.
                    message = (Ivi.Visa.Interop.IMessage)m_resourceManager.Open(m_MXGvsia, Ivi.Visa.Interop.AccessMode.NO_LOCK, 1000, "");
                    message.Timeout = 60000;
                    // isStop is cleared before the identity check, so a failed *IDN? does not
                    // cause another reopen on the next call.
                    isStop = false;

                    InstIo slaveSG = new CInstIoVisa(message, m_instChassis + m_module_index, m_instChassis, InstrumentModel.MXG);
                    slaveSG.Write("*CLS");                // reset status byte - and err buffer
                    string reply = slaveSG.Query("*IDN?");

                    if (reply != null && reply.Length > 0)
                    {
                        // Re-adding to the slot increases InstCount again, even though the slot
                        // was already filled.
                        AddInst(m_instChassis + m_module_index, slaveSG);
                        Trace.WriteLine("Connected to instrument " + m_MXGvsia);

                    }
                    else
                    {
                        // Close it all off.
                        message.Close();
                    }
                }
                catch
                {
                    // No module connected at this index so move on
                }
            }

            public void Close()
            {
                if( message != null )
                {
                    try
                    {
                        // isStop is set before Close, so the flag is set even when Close throws
                        // and the catch runs.
                        isStop = true;
                        message.Close();
                        message = null;
                    }
                    catch( Exception )
                    {
                        // something is seriously wrong...

                        message = null;
                    }
                }

            }

            public bool IsPresent( int module_index )
            {
                InstIo inst = m_insts[module_index];
                return (inst != null);
            }

            public InstIo Inst( int module_index )
            {
                return m_insts[module_index];
            }
            private List<InstIo> PresentInsts
            {
                get
                {
                    // This builds a new list on every access. Empty slots are skipped, and slot
                    // order is kept.
                    List<InstIo> present = new List<InstIo>( ExmMaxModules );
                    foreach( InstIo inst in m_insts )
                    {
                        if( inst != null )
                            present.Add( inst );
                    }
                    return present;
                }
            }

            public void DeviceClearAll()
            {
                foreach( InstIo inst in this.PresentInsts )
                {
                    inst.DeviceClear();
                }
            }

            public void ClearAllAnalyzerConfigured()
            {
                foreach( InstIo inst in this.PresentInsts )
                {
                    inst.IsAnalyzerConfigured = false;
                }
            }
            public void ClearAllSourceConfigured()
            {
                foreach( InstIo inst in this.PresentInsts )
                {
                    inst.IsSourceConfigured = false;
                }
            }

            public bool IsConfigured( int module_idx )
            {
                InstIo inst = m_insts[module_idx];
                return (inst != null && inst.IsConfigured);
            }

            public List<InstIo> ConfiguredInsts
            {
                get
                {
                    // A new list is built on every access, keeping only present instruments where
                    // either the source or the analyzer is configured.
                    List<InstIo> configured = new List<InstIo>( ExmMaxModules );
                    foreach( InstIo inst in this.PresentInsts )
                    {
                        if( inst.IsConfigured )
                            configured.Add( inst );
                    }
                    return configured;
                }
            }
            public void DeviceClearConfigured()
            {
                foreach( InstIo inst in this.ConfiguredInsts )
                {
                    inst.DeviceClear();
                }
            }

            public void Write( int trx, string format, params object[] args )
            {
                string scpi_cmd = String.Format( format, args );
                // trx is one-based, so trx 1 goes to slot 0. Zero or a negative value writes
                // nothing. There is no upper bound check, so an empty slot throws
                // NullReferenceException.
                if( trx > 0 )
                {
                    m_insts[trx - 1].Write( scpi_cmd );
                }
            }

            public void WriteConfigured( string format, params object[] args )
            {
                string scpi_cmd = String.Format( format, args );
                foreach( InstIo inst in this.ConfiguredInsts )
                {
                    inst.Write( scpi_cmd );
                }
            }

            public string Query( int trx, string format, params object[] args )
            {
                string scpi_cmd = String.Format( format, args );
                // Here trx must also be no more than InstCount, and out-of-range values return an
                // empty string. Slots are not packed, so a counted instrument can sit above
                // InstCount and an empty slot can fall within it.
                if( (trx > 0) && (trx <= m_instCount) )
                {
                    string val = m_insts[trx - 1].Query( scpi_cmd );
                    return val;
                }
                return "";
            }

            public string[] QueryConfigured( string format, params object[] args )
            {
                string scpi_cmd = String.Format( format, args );
                List<string> vals = new List<string>( ExmMaxModules );
                // The replies follow ConfiguredInsts order, which is ascending slot order.
                foreach( InstIo inst in this.ConfiguredInsts )
                {
                    vals.Add( inst.Query( scpi_cmd ) );
                }
                return vals.ToArray();
            }
        }

        // Container to capture data from the SCPI response from a driving software's
        // "fetch" TX modulation data.
        public partial class TxModResults
        {
            private double m_initCenterFreq;
            /// <summary>
            /// OFDM is assumed by default until InitIsOfdm is set.
            /// </summary>
            public bool m_initIsOfdm = true;

            public IntegrityIndicator[] Integrity = new IntegrityIndicator[16];
            public bool[] BurstGood = new bool[16];
            public double[] BurstPowerAvg = new double[16];
            public double[] BurstPowerAvgMin = new double[16];
            public double[] BurstPowerAvgMax = new double[16];
            public double[] BurstPowerPeak = new double[16];
            public double[] BurstPowerPeakMin = new double[16];
            public double[] BurstPowerPeakMax = new double[16];
            public double[] EvmChain = new double[16];
            public double[] EvmChainMin = new double[16];
            public double[] EvmChainMax = new double[16];
            public double[] EvmStream = new double[16];
            public double[] EvmStreamMin = new double[16];
            public double[] EvmStreamMax = new double[16];
            public double[] DataRate = new double[16];
            public double[] FrequencyErrorHz = new double[16];
            public double[] FrequencyErrorPpm = new double[16];
            public double[] ClockErrorHz = new double[16];
            public double[] ClockErrorPpm = new double[16];
            public double[] AmplitudeError = new double[16];
            public double[] AmplitudeErrorMin = new double[16];
            public double[] AmplitudeErrorMax = new double[16];
            public double[] PhaseError = new double[16];
            public double[] PhaseErrorMin = new double[16];
            public double[] PhaseErrorMax = new double[16];
            public double[] IqLeakage = new double[16];
            /// <summary>
            /// Only the first m_wlamMaxMimoChannels entries get a 5000-element array in the
            /// constructor. Any entries after that stay null.
            /// </summary>
            public double[][] EvmSymbol = new double[16][];


            public string[] RUTPlan = new string[16];
            public double[] FEC = new double[16];
            public double[] DCM = new double[16];

            public TxModResults()
            {
                for( int i = 0; i < RaldaVio.m_wlamMaxMimoChannels; ++i )
                {
                    // Each chain holds up to 5000 per-symbol EVM values. A longer EVM result needs
                    // a bigger array.
                    EvmSymbol[i] = new double[5000];
                }
            }

            public double InitCenterFreq
            {
                get { return m_initCenterFreq; }
                set { m_initCenterFreq = value; }
            }

            public bool InitIsOfdm
            {
                get { return m_initIsOfdm; }
                set { m_initIsOfdm = value; }
            }
        }
        #endregion Nested Types
    }
}
