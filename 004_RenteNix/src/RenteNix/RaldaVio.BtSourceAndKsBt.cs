using Agilent.Interceptor.Framework;


using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
namespace RenteNix
{
    /// <summary>
    ///  Purpose: RALNOZA SCPI Translator for WLAN -- BT versions
    /// </summary>
    public partial class RaldaVio : InterceptorBehavior
    {
#region Enablers/disablers

 #region BT related commands

  #region BT SOURCE commands
/*****************************************************************************
*
* BT Source Commands
*
*****************************************************************************/

        // I cannot verify that BTEDR supports setting multiple RF outputs at a time but cannot verify the opposite either
        // So assume listed/stepped entities are . . . in a list/array   Many VSGs don't support this and do a set/gets per RF
        [Intercept("OBVIRO:BT:SOURce:FREQuency[:CENTer][:PORT]")]
        [Intercept("OBVIRO:BT:SOURce:FREQuency[:CENTer][:PMASk]")]
        [Intercept("OBVIRO:BT:SOURce:FREQuency[:CENTer]:PMASk")] // I prefer this form
        public void BtSourceFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            // Nothing is written unless the mask is allowed for this pmask and the number of
            // values matches the number of selected ports.
            if (IsMaskAndValuesOk(m_btSourcePorts[pmasIndex].ActiveMask, dut_port_mask, frequencies.Length, "OBVIRO:BT:SOURce:FREQuency[:CENTer][:PMASk]"))
            {
                var cnt = 0;
                // The selected ports are taken in ascending bit order, and frequencies[k] goes to
                // the k-th of them.
                int[] port_nums = m_btSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask).ToArray();
                double[] frequency = new double[port_nums.Length];
                

                foreach (var p in port_nums)
                {
                    var inst = m_btSourcePorts[pmasIndex].Inst(p);
                    var freq = frequencies[index++];
                        // freqUnitsMultiplier scales the client's units to the value sent to the
                        // instrument. For example, 2402 with a multiplier of 1e6 sends 2.402e9.
                        frequency[cnt] = freqUnitsMultiplier * freq;
                    inst.Write("SOUR:FREQ " + frequency[cnt].ToString());
                        m_sourceCenterFreq[cnt] = frequencies[cnt];
                        // The scaled value is kept in SourceSettings because INITiate later reads
                        // it back to look up path loss and to program the list frequency.
                        inst.SourceSettings.Frequency = frequency[cnt];
                    cnt++;
                }
               
            }

        }

        
        [Intercept("OBVIRO:BT:SOURce:POWer[:LEVel][:PORT]")]
        [Intercept("OBVIRO:BT:SOURce:POWer[:LEVel][:PMASk]")]
        [Intercept("OBVIRO:BT:SOURce:POWer[:LEVel]:PMASk")]
        public void BtSourcePower(string fullText, int pmasIndex, int dut_port_mask, double[] parms)
        {
            bTrigArmedOnLastCommand = false;
            if (IsMaskAndValuesOk(m_btSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "OBVIRO:BT:SOURce:POWer[:LEVEL][:PMASk]"))
            {
                var index = 0;

                // MaskInsts is expected to yield instruments in the same port order as the parms
                // values.
                foreach (var inst in m_btSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    var power = parms[index].ToString();
                    inst.Write("SOUR:POW " + power);
                    // The power is cached without path loss. INITiate adds the loss when it builds
                    // the list amplitude.
                    inst.SourceSettings.OutputPower = parms[index];
                    index++;
                }
            }
        }

          [Intercept("OBVIRO:BT:SOURce:ARB:STATe[:PMASk]")]
          [Intercept("OBVIRO:BT:SOURce:ARB:STATe:PMASk")]
          [Intercept("OBVIRO:BT:SOURce:ARB:STATe[:PORT]")]
          public void BtSourceArbState(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
          {
              bTrigArmedOnLastCommand = false;
              if (IsMaskAndValuesOk(m_btSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "OBVIRO:BT:SOURce:ARB:STATe[:PMASk]"))
              {
                  var index = 0;

                  foreach (var inst in m_btSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                  {
                      bool enabled = false;
                      var parm = parms[index++];
                      // A value Str2Bool cannot parse is queued as an out-of-range error, and the
                      // loop moves on to the other ports.
                      if (Str2Bool(parm, ref enabled))
                      {
                          var state = enabled ? "1" : "0";
                          inst.Write("SOUR:RAD:ARB {0}", state);
                          inst.Write("OUTP:MOD {0}", state);
                      }
                      else
                      {
                          // The error records the offending text so the client can see which value
                          // was rejected.
                          m_btScpiErrors.PushErrorDataOutOfRange("OBVIRO:BT:SOURce:ARB:STATe[:PMASk] " + parm);
                      }
                  }
              }
          }
        
        [Intercept("OBVIRO:BT:SOURce:ARB:LOAD[:PMASk]")]
        [Intercept("OBVIRO:BT:SOURce:ARB:LOAD[:PORT]")]
        [Intercept("OBVIRO:BT:SOURce:ARB:LOAD:PMASk")]
        public void BtSourceArbLoad(string fullText, int pmasIndex, int dut_port_mask, string enum_wfm_parameter, string[] wfm_filenames = null)
        {
            bTrigArmedOnLastCommand = false;
            if (wfm_filenames != null)
            {
                for (var i = 0; i < wfm_filenames.Length; i++)
                    {
                    // Quotes are removed so the extension check sees the bare name. Names without
                    // a .wfm or .bin suffix get .wfm, and the quotes are added back for SCPI.
                    var wa = wfm_filenames[i].Replace("\'", "");
                    if ((wa.GetLast(4).ToUpper() != ".WFM") && (wa.GetLast(4).ToUpper() != ".BIN"))
                    {
                        wa += ".wfm";
                    }
                    
                    wfm_filenames[i] = "\'" + wa + "\'";
                }
            }
            enum_wfm_parameter = enum_wfm_parameter.Replace("\'", "");
            // The check may rewrite the waveform parameter and update the stored standard and rate
            // through ref. If it fails, nothing is loaded.
            if (!BtSourceArbLoadParmsOk(pmasIndex, dut_port_mask, ref enum_wfm_parameter, wfm_filenames, ref m_btSourceStd, ref m_btSourceRate, "OBVIRO:BT:SOURce:ARB:LOAD[:PMASk]"))
            {
                return;
            }
            // The stored waveform name is cleared first and set again only after every port has
            // loaded. A partial failure therefore leaves it empty, which the ARB:WAVeform query
            // reports.
            m_btSourceArbEnumWfmParameter = "";
            var wfm_check = enum_wfm_parameter.Split('_');
            
            foreach (var p in m_btSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
                var inst = m_btSourcePorts[pmasIndex].Inst(p);
                var wfm = "";
                var i = 0;
                for (; i < wfm_check.Length - 1; i++)
                {
                    wfm += wfm_check[i] + "_";
                }
                wfm += wfm_check[i];
                // Splitting on "_" and joining again keeps the parameter as it was, so "X_Y" loads
                // the file 'QC_X_Y.wfm'.
                var wfmName = "\'" + "QC_" + wfm + ".wfm" + "\'";
                // Loading stops at the first port that fails, and later ports keep their previous
                // waveform.
                if (!BtLoadArbWaveform(inst, wfmName, "OBVIRO:BT:SOURce:ARB:LOAD[:PMASk]"))
                {
                    // errors already appended to queue
                    return;
                }
            }
            m_btSourceArbEnumWfmParameter = enum_wfm_parameter;
        }
        
        [Intercept("OBVIRO:BT:SOURce:SWEep:COUNt[:PMASk]")]
        [Intercept("OBVIRO:BT:SOURce:SWEep:COUNt:PMASk")]
        public void BtSourceSweepCount(string fullText, int pmasIndex, int dut_port_mask, int[] counts)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;
            // The mask is walked from bit 0 upward. Each set bit takes the next count, and that
            // count is stored at the same position in m_btRepeatCount. Clear bits take nothing.
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    // For example, mask 0b101 with counts {5,7} stores 5 at index 0 and 7 at index
                    // 1.
                    m_btRepeatCount[index] = counts[index];
                    index++;
                }
                dut_port_mask >>= 1;

            }
            
        }

        [Intercept("OBVIRO:BT:SOURce:COMPleted[:PMASk]?")]
        [Intercept("OBVIRO:BT:SOURce:COMPleted:PMASk?")]
        public int BtSourceSweepCount(string fullText, int pmasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            // The query marks the list as armed and waits a fixed 2 s before asking for
            // operation-complete. That makes each call take at least that long.
            bIsSourceListArmed = true;
            Thread.Sleep(2000);
            // The returned value is whatever BtOpc reports once the wait ends.
            return BtOpc();

        }

        [Intercept("OBVIRO:BT:SOURce:FEC:PMASk")]
        [Intercept("OBVIRO:BT:SOURce:FEC[:PMASk]")]
        public void BtSourceFec(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            // parms[i] is a string and going to be upper cased.  It is either BCC or LDPC
            bTrigArmedOnLastCommand = false;
            var index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    string fec = parms[index].Trim().ToUpper();

                    // Any value other than LDPC, including an empty or unknown one, is stored as
                    // BCC.
                    if (fec == "LDPC")
                    {
                        // FEC is stored only here and is sent to no instrument by this command.
                        m_senseFecTypes[index] = "LDPC";
                    }
                    else
                    {
                        m_senseFecTypes[index] = "BCC";
                    }
                    index++;
                }
                dut_port_mask >>= 1;
            }
        }

        [Intercept("OBVIRO:BT:SOURce:STBC[:PMASk]")]
        [Intercept("OBVIRO:BT:SOURce:STBC:PMASk")]
        public void BtSourceStbc(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            var index = 0;
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    string stbc = parms[index].Trim().ToUpper();

                    // Only "1" or "ON" turn STBC on. Anything else turns it off.
                    if ((stbc == "1") || (stbc == "ON"))
                    {
                        m_sourceStbcTypes[index] = 0x01;    // calling this UseSTBC
                    }
                    else
                    {
                        m_sourceStbcTypes[index] = 0x00;
                    }
                    index++;
                }
                dut_port_mask >>= 1;
            }
        }

        [Intercept("OBVIRO:BT:SOURce:INITiate")]
        public void BtSourceInitiate(string fullText)
        {
            // set to false in case of error since the writeln functions below set this true. Tried to set a local bool to addres this but it did not work
            bTrigArmedOnLastCommand = false;
            var pmaskList = new List<int>();
            try
            {
                if (fullText.Contains("@"))
                {
                    var subStr1 = fullText.IndexOf("(");
                    var len = fullText.IndexOf(")") - subStr1;
                    // This skips the "(" and "@", so "(@1,2)" gives "1,2".
                    var s = fullText.Substring(subStr1 + 2, len - 2);
                    Console.WriteLine(s);
                    var sArr = s.Split(',');
                    foreach (var j in sArr)
                    {
                        pmaskList.Add(int.Parse(j));
                    }
                }
                else
                {
                    pmaskList.Add(1);
                }
            }
            catch
            {
                // in case we get number format or unable to parse exceptions
                pmaskList.Add(1);
            }
            foreach (var pmaskIndex in pmaskList)
            {
                var instances = m_btSourcePorts[pmaskIndex].ActiveInsts;
                InstIo vsg1 = instances[0];
                // The RF port configuration is applied before the per-instrument list setup, so
                // the list is built on ports that are already routed.
                BtRFPortConfigurationSource(pmaskIndex);
                var i = 0;
                foreach (var inst in m_btSourcePorts[pmaskIndex].ActiveInsts)
                {
                    // Instruments are paired with trigger types and repeat counts by their order
                    // in ActiveInsts. Index i counts instruments, not DUT port numbers.
                    if ((m_btTrigTypes[i] == TrigType.CONT) && (m_btRepeatCount[i] > 0))
                    {
                        // At least three plays are always requested, even when a smaller repeat
                        // count was set.
                        var cnt = Math.Max(3, m_btRepeatCount[i]);
                        var SourceSettings = inst.SourceSettings;
                        // The source path-loss table is keyed by the frequency the instrument
                        // reports now, so a FREQuency command must come before INITiate for the
                        // right loss to be looked up.
                        var pathLoss = BtSourcePathLossTable[SourceSettings.Frequency];
                        Output.Log("Information", "BtSourceInitiate", "pathLoss: " + pathLoss, "");
                        // The loss is added to the requested level, so the list amplitude is the
                        // level at the instrument port. For example, -40 dBm requested with a 3 dB
                        // loss gives -37 dBm.
                        var actualPower = pathLoss + SourceSettings.OutputPower;
                        Output.Log("Information", "BtSourceInitiate", "actualPower: " + actualPower, "");
                        var wfmPath = inst.Query("SOUR:RAD:ARB:WAV?");
                        if (wfmPath.Contains("DIRTY"))
                        {
                            // A waveform path that contains "DIRTY" has its play count multiplied
                            // by USER_INFO_ELEMENT_COUNT.
                            cnt *= USER_INFO_ELEMENT_COUNT;
                        }
                        if (m_model == InstrumentModel.VXT)
                        {
                            // The null waveform path depends on the instrument model. A VXT reads
                            // it from the C: drive and other models from the D: drive.
                            inst.Write("SOUR:RAD:ARB:LOAD \'C:\\NVARB\\Nullwaveform.bin\'");
                        }
                        else
                        {
                            inst.Write("SOUR:RAD:ARB:LOAD \'D:\\NVARB\\Nullwaveform.bin\'");
                        }
                        // Waiting on *OPC? makes sure the null waveform has finished loading
                        // before the list refers to it by name.
                        inst.Query("*OPC?"); // this forces the instrument to load the BIN file before 
                        // List mode is turned off while the list is rebuilt and only turned back
                        // on once every step is set.
                        inst.Write("SOUR:LIST 0");
                        inst.Write("SOUR:LIST:SET:CLE");
                        inst.Write("SOUR:LIST:NUMB:STEP 2");
                        // Step 1 plays the loaded waveform and step 2 plays the null waveform, so
                        // the output goes quiet once the counted plays end.
                        inst.Write("SOUR:LIST:SET:WAV " + wfmPath + "," + "\'Nullwaveform.bin\'");
                        inst.Write("SOUR:LIST:SET:TRAN:TIME 1e-4, 1e-4");
                        inst.Write("SOUR:LIST:SET:CNFR {0},{1}", SourceSettings.Frequency, SourceSettings.Frequency);
                        // -199 is the amplitude of the null step, well below any real output
                        // level.
                        inst.Write("SOUR:LIST:SET:AMPL {0},-199", actualPower);
                        inst.Write("SOUR:LIST:SET:DUR:TYPE COUN,COUN");
                        // Step 1 repeats cnt times and the null step plays once.
                        inst.Write("SOUR:LIST:SET:DUR:TCO {0},1", cnt);
                        inst.Write("SOUR:LIST 1");
                    }
                    else if ((m_btTrigTypes[i] == TrigType.CONT) && (m_btRepeatCount[i] == 0))
                    {
                        // A repeat count of zero builds a single step that plays continuously
                        // until it is stopped.
                        var SourceSettings = inst.SourceSettings; // force VSG property update, which is expensive list SetIn so keep it local
                        var pathLoss = BtSourcePathLossTable[SourceSettings.Frequency];
                        Output.Log("Information", "BtSourceInitiate", "pathLoss: " + pathLoss, "");
                        var actualPower = pathLoss + SourceSettings.OutputPower;
                        Output.Log("Information", "BtSourceInitiate", "actualPower: " + actualPower, "");
                        var wfmPath = inst.Query("SOUR:RAD:ARB:WAV?");
                        inst.Write("SOUR:LIST 0");
                        inst.Write("SOUR:LIST:SET:CLE");
                        inst.Write("SOUR:LIST:NUMB:STEP 1");
                        inst.Write("SOUR:LIST:SET:WAV " + wfmPath);
                        inst.Write("SOUR:LIST:SET:TRAN:TIME 1e-4");
                        inst.Write("SOUR:LIST:SET:CNFR {0}", SourceSettings.Frequency);
                        inst.Write("SOUR:LIST:SET:AMPL {0}", actualPower);
                        inst.Write("SOUR:LIST:SET:DUR:TYPE CONT");
                        inst.Write("SOUR:LIST 1");
                    }
                    i++;
                }
                i = 0;
                foreach (var inst in m_btSourcePorts[pmaskIndex].ActiveInsts)
                {
                    // This is true for every CONT port given either list branch above, so only
                    // ports in CONT mode get armed.
                    if ((m_btTrigTypes[i] == TrigType.CONT) && (m_btRepeatCount[i] >= 0))
                    {
                        // m_sourceBtPa picks which marker, M1 to M4, drives the list trigger
                        // output. Any other value falls back to one trigger pulse per step.
                        if (m_sourceBtPa == 1)
                        {
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M1");
                            inst.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else if (m_sourceBtPa == 2)
                        {
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M2");
                            inst.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else if (m_sourceBtPa == 3)
                        {
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M3");
                            inst.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else if (m_sourceBtPa == 4)
                        {
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE MARK");
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE:MARKer M4");
                            inst.Write("SOUR:LIST:STEP1:SETUP:OUTPUT:TRIGGER 1");
                        }
                        else
                        {
                            inst.Write("SOURce:LIST:TRIGger:OUTPut:TYPE STEP");
                        }
                        inst.Write("SOUR:LIST:TRIG");
                        bIsSourceListArmed = true;
                        // The armed flag is set only here, after SOUR:LIST:TRIG has been sent.
                        // Every other command clears it first, so it shows whether the most recent
                        // command armed a list.
                        bTrigArmedOnLastCommand = true;
                    }
                    i++;
                }
            }
        }
  #endregion BT SOURCE commands

#region WLAN BT Query Commands

  #region BT SOURCE commands
        /// <summary>
        /// This query is used to determine ports assigned to OBVIRO:BT:SOURCe.
        /// </summary>
        [Intercept("OBVIRO:BT:SOURce:PORT?")]
        [Intercept("OBVIRO:BT:SOURce:PMASk?")]
        public int BtSourcePort(string fullText, int pmasIndex)
        {
            // The mask is returned as an integer, one bit per DUT port.
            return m_btSourcePorts[pmasIndex].ActiveMask;
        }

        [Intercept("OBVIRO:BT:SOURce:ARB:WAVeform[:PMASk]?")]
        [Intercept("OBVIRO:BT:SOURce:ARB:WAVeform:PMASk?")]
        [Intercept("OBVIRO:BT:SOURce:ARB:WAVeform[:PORT]?")]
        public string BtSourceArbWaveform(string fullText, int pmasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            // The reply starts with the quoted waveform parameter from the last load that fully
            // succeeded, followed by what each selected instrument reports.
            var ret_val = "\'" + m_btSourceArbEnumWfmParameter + "',";
            if (IsMaskSubsetOrEqual(m_btSourcePorts[pmasIndex].ActiveMask, dut_port_mask, "OBVIRO:BT:SOURce:ARB:WAVeform[:PMASk]?"))
            {
                var wfms = new List<string>();
                foreach (var inst in m_btSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    var wfm = inst.Query("SOUR:RAD:ARB:WAV?");
                    wfms.Add(wfm);
                }
                ret_val += string.Join(",", wfms);
            }
            else
            {
                // A mask outside the active ports gives an empty quoted entry instead of querying
                // any instrument.
                ret_val += "\'\'";
            }
            return ret_val;
        }

        [Intercept("OBVIRO:BT:SOURce:TRIGger:TYPE:PMASk")]
        [Intercept("OBVIRO:BT:SOURce:TRIGger:TYPE[:PMASk]")]
        public void BtSourceTriggerType(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            var index = 0;
            var dutPort = 1; // dut port to execute
            while (dut_port_mask > 0)
            {
                if ((dut_port_mask & 1) > 0)
                {
                    // DUT ports are counted from 1. The module number is shifted by one to give
                    // the index m_exmInsts expects.
                    int m_inst = m_btSourcePorts[pmasIndex].DutPortToModuleNum(dutPort) + 1;
                    // The trigger type stored here is read by INITiate to decide how the list is
                    // built and armed.
                    var type = parms[index].Trim().ToUpper();
                    switch (type)
                    {
                        case "CONT":
                        case "CONTINUOUS":
                            {
                                m_btTrigTypes[index] = TrigType.CONT;
                                m_exmInsts.Write(m_inst, "SOUR:RAD:ARB:TRIG:TYPE:CONT FREE");
                                m_exmInsts.Write(m_inst, "SOUR:RAD:ARB:TRIG:TYPE CONT");
                                break;
                            }
                        case "SING":
                        case "SINGLE":
                            {
                                m_btTrigTypes[index] = TrigType.SING;
                                m_exmInsts.Write(m_inst, "SOUR:RAD:ARB:TRIG:TYPE:CONT FREE");
                                m_exmInsts.Write(m_inst, "SOUR:RAD:ARB:TRIG:TYPE SING");

                                break;
                            }
                        default:
                            {
                                // An unknown type leaves the stored trigger type for that slot as
                                // it was and queues an error.
                                m_btScpiErrors.PushErrorInvalidCharData("OBVIRO:BT:SOURce:TRIGger:TYPE " + parms[index]);
                                break;
                            }
                    }
                    index++;
                }
                dut_port_mask >>= 1;
                dutPort++;
            }
        }

        #endregion BT SOURCe  Query commands

 #region Query commands with extensions

        /// <summary>
        /// This command is used to perform specified SCPI query and parse result and return value in string array.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        [Intercept("KS:BT:QUERy:PARSe:DOUBle")]
        public string KsBTQueryParseDouble(string fullText, string query)
        {
            int testnum = 0;//for debug
            try
            {
                query = query.Replace("\'", "");
                // These extension queries always go to sense pmask 1, instrument 1.
                var inst = m_btSensePorts[1].Inst(1);
                testnum++;//for debug
                var result = inst.Query(query);
                testnum++;//for debug
                var splitArr = result.Split(',');
                testnum++;//for debug
                // The values are parsed and formatted again, so the reply uses .NET's number
                // format instead of the instrument's.
                var dbArr = StringArrayToDoubleArray(splitArr);
                testnum++;//for debug
                var sb = new StringBuilder();
                for (var i = 0; i < dbArr.Length; i++)
                    sb.AppendFormat("{0},", dbArr[i]);
                if (sb.ToString().Length > 0)
                {
                    // This removes the trailing comma added by the loop.
                    return sb.ToString().Substring(0, sb.ToString().Length - 1);
                }

                // An empty result and any exception both return -999, so the caller cannot tell
                // them apart.
                return "-999";
            }
            catch
            {
                // testnum records how many steps finished before the failure, showing whether the
                // query, the split or the parse threw.
                Output.Log("Information", "", "Parse exception " + testnum + " detected", "");
                return "-999";
            }
        }

        /// <summary>
        /// This command is used to perform specified SCPI query and parse result and return the value at the given position.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="query"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        [Intercept("KS:BT:QUERy:GET:POSition")]
        public double KsBTQueryGetPosition(string fullText, string query, int position)
        {
            int testnum = 0;//for debug

            try
            {
                query = query.Replace("\'", "");
                var inst = m_btSensePorts[1].Inst(1);
                testnum++;//for debug
                var result = inst.Query(query);
                testnum++;//for debug
                var splitArr = result.Split(',');
                testnum++;//for debug
                // position is zero-based. An index past the end of the reply throws and falls
                // through to -999.
                double getData = Convert.ToDouble(splitArr[position]);
                return getData;
            }
            catch
            {
                Output.Log("Information", "", "Parse exception " + testnum + " detected", "");
                return -999;
            }
        }
  #endregion Query commands with extensions

#endregion WLAN BT Query Commands

#region KS:BT specific commands

  #region Setters

        /// <summary>
        /// This command is used to convert setup file to Calibration table file; The name is default to be KS
        /// </summary>
        /// <param name="name"></param>
        [Intercept("KS:BT:MMEMory:STORe:CORRection")]
        public void KsStoreBtCorrection(string name = "KS")
        {
            // Only a named entry is added here. Its offset/loss list stays empty until
            // ADD:CORRection fills it.
            btPathLossTables.Add(new PathLossTable { Name = name });
        }

        /// <summary>
        /// This command may be used after KSAddLosslist function is called.
        /// The purpose of this command is to add a table to vsg, this table can be used 
        /// as and fetch frequency can be used as a key to retrieve the corresponding loss value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offsetAndLosslist"></param>
        [Intercept("KS:BT:MMEMory:ADD:CORRection")]
        public void KSAddBtCorrection(string name, double[] offsetAndLosslist)
        {
            bTrigArmedOnLastCommand = false;
            // The list alternates frequency and loss, so an odd length is rejected before any
            // table is touched.
            if ((offsetAndLosslist.Length % 2) != 0)
            {
                throw new ArgumentException("Number of offsets does not match number of frequencies.");
            }

            // The indexer is expected to return null for an unknown name, which creates the table.
            if (btPathLossTables[name] == null)
            {
                btPathLossTables.Add(new PathLossTable { Name = name });
            }
            else
            {
                // An existing table is replaced in full, not merged, so frequencies left out of
                // the new list are dropped.
                btPathLossTables[name].OffsetAndLossList.Clear();// We need to clear the offset and loss list because we don't want stale values
            }
            btPathLossTables[name].OffsetAndLossList.AddRange(offsetAndLosslist);
        }

        /// <summary>
        /// This command is used to check whether the selected correction table exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [Intercept("KS:BT:MMEMory:DIRectory:CORRection?")]
        public string KSBtDirCorrection(string name="KS")
        {
            bTrigArmedOnLastCommand = false;
            if (btPathLossTables.Exists(name))
            {
                return "YES";
            }
            return "NO";
        }
        /// <summary>
        /// This command is used to delete the selected correction table for calibrations to take affect
        /// </summary>
        /// <param name="name"></param>
        [Intercept("KS:BT:MMEMory:DELete:CORRection")]
        public void KSDeleteBtCorrection(string name="KS")
        {
            bTrigArmedOnLastCommand = false;
            btPathLossTables.Delete(name);
            // The name decides which global correction is turned off. A name containing both
            // "sense" and "source" only clears the sense flag.
            if (name.ToLower().Contains("sense"))
            {
                g_UseKSSensePathLoss = false;
            }
            else if (name.ToLower().Contains("source"))
            {
                g_UseKSSourcePathLoss = false;
            }
        }

        /// <summary>
        /// This command is used to switch from typical table format of all RF ports grouped 
        /// together to support needs of losslists grouped by instrument -> table.  WLAN2 instrumentation was communicated
        /// to COM as instrument1 -> FE1 -> table ...FE12 -> table,  instrument2->FE1 ->table ... FE12 ->table
        /// </summary>
        /// <param name="parms"></param>
        [Intercept("KS:BT:SENSe:CORRection[:LOSS]")]
        public void KSBtSensePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            // Each entry is a triple of table name, instrument number and DUT port.
            if ((parms.Length % 3) != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // Convert the input list to x number of table loss arrays.
            var paramCount = parms.Length / 3;
            var tableNames = new string[paramCount];           // name of the table
            var instNums = new int[paramCount];                // selected instrument 
            var dutPortNums = new int[paramCount];             // selected dut port
            var rfioNumbers = new int[paramCount];             // translated port numbers

            try
            {
                var index = 0;
                for (var i = 0; i < (parms.Length / 3); i++)
                {
                    tableNames[i] = parms[index];
                    instNums[i] = int.Parse(parms[index + 1]);
                    dutPortNums[i] = int.Parse(parms[index + 2]);
                    index += 3;
                }
            }
            catch
            {
                // do nothing
            }

            // Convert user view dut ports to rf output port for that instrument
            for (var i = 0; i < dutPortNums.Length; i++)
            {
                // A result of zero or less marks a port with no RF path, and its table is skipped
                // below.
                rfioNumbers[i] = m_btSensePorts[instNums[i]].DutPortToRfioNum(dutPortNums[i]);
            }

            // Now apply all the valid tables into the SSA BT path loss table                
            var rfIndex = 0;
            foreach (var table in tableNames)
            {
                // Null names come from unused slots and are skipped.
                if (table != null && btPathLossTables.Exists(table) && (rfioNumbers[rfIndex] > 0)) // skip empty name entries from list
                {
                    // A table needs at least one frequency/loss pair before it can be applied.
                    if (btPathLossTables[table].OffsetAndLossList.Count >= 2)
                    {
                        for (var i = 0; i < btPathLossTables[table].OffsetAndLossList.Count; i += 2)
                        {
                            // An existing frequency key is deleted before the add, so the newest
                            // table wins where tables overlap.
                            if (BtSensePathLossTable.Exists(btPathLossTables[table].OffsetAndLossList[i]))
                            {
                                BtSensePathLossTable.Delete(btPathLossTables[table].OffsetAndLossList[i]);
                            }
                            BtSensePathLossTable.Add(btPathLossTables[table].OffsetAndLossList[i], btPathLossTables[table].OffsetAndLossList[i + 1]);
                        }
                        // The sense correction is enabled only when at least one pair has been
                        // applied.
                        g_UseKSSensePathLoss = true;
                    }
                }
                rfIndex++;
            }

        }

        /// <summary>
        /// This command is used to switch from typical table format of all RF ports grouped 
        /// together to support needs of losslists grouped by instrument -> table.  WLAN2 instrumentation was communicated
        /// to COM as instrument1 -> FE1 -> table . . . FE12 -> table,  instrument2->FE1 ->table ... FE12 ->table.
        /// 
        /// This routine is not aware the source path loss(es) are specified
        /// </summary>
        /// <param name="parms"></param>
        [Intercept("KS:BT:SOURce:CORRection[:LOSS]")]
        public void KSBtSourcePathLossCorrection(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            // Each entry is a triple of table name, instrument number and DUT port.
            if ((parms.Length % 3) != 0)
            {
                throw new ArgumentException("Number of arguments not a multiple of 3");
            }

            // Convert the input list to x number of table loss arrays.
            var paramCount = parms.Length / 3;
            var tableNames = new string[paramCount];           // name of the table
            var instNums = new int[paramCount];                // selected instrument 
            var dutPortNums = new int[paramCount];             // selected dut port
            var rfioNumbers = new int[paramCount];             // translated port numbers

            try
            {
                var index = 0;
                for (var i = 0; i < parms.Length; i++)
                {
                    tableNames[i] = parms[index];
                    instNums[i] = int.Parse(parms[index + 1]);
                    dutPortNums[i] = int.Parse(parms[index + 2]);
                    index += 3;
                }
            }
            catch
            {
                // do nothing
            }

            // Convert user view dut ports to rf output port for that instrument
            for (var i = 0; i < dutPortNums.Length; i++)
            {
                rfioNumbers[i] = m_btSourcePorts[instNums[i]].DutPortToRfioNum(dutPortNums[i]);
            }

            // Now apply all the valid tables into the SSA WLAN path loss table                
            var rfIndex = 0;
            foreach (var table in tableNames)
            {
                if (btPathLossTables.Exists(table) && (rfioNumbers[rfIndex] > 0))
                {
                    if (btPathLossTables[table].OffsetAndLossList.Count >= 2)
                    {
                        for (var i = 0; i < btPathLossTables[table].OffsetAndLossList.Count; i += 2)
                        {
                            if (BtSourcePathLossTable.Exists(btPathLossTables[table].OffsetAndLossList[i]))
                            {
                                BtSourcePathLossTable.Delete(btPathLossTables[table].OffsetAndLossList[i]);
                            }
                            // Source losses are stored with m_sourceBtLosses added, so INITiate
                            // gets the total offset from a single lookup.
                            BtSourcePathLossTable.Add(btPathLossTables[table].OffsetAndLossList[i], btPathLossTables[table].OffsetAndLossList[i + 1] + m_sourceBtLosses);
                        }
                        g_UseKSSourcePathLoss = true;
                    }
                }
                rfIndex++;
            }
        }

        /// <summary>
        /// This command is used to program measurement loss advisement.  
        /// A case where this would be used because user has no preference for measurement.  
        /// We automatically put losslists on all valid (not grounded) DUT ports
        /// </summary>
        /// <param name="val"></param>
        [Intercept("KS:BT:MMEMory:CORRection:IGNore")]
        public void KSSkipBtPortCorrAssignment(string val)
        {
            // Only "true" (in any case) or "1" enable skipping. Any other value disables it.
            if (val.ToLower() == "true" || val == "1")
            {
                bSkipPortCorrAssignment = true;
            }
            else
            {
                bSkipPortCorrAssignment = false;
            }
        }

        [Intercept("KS:BT:SOURce:CORR:ALL")]
        public void KSBtSourceCorrCsetAllOper(string fullText, string operation)
        {

            foreach (var instance in m_btSourcePorts[1].ActiveInsts)
            {
                // Any operation other than "ON" turns the correction sets off.
                if (operation.ToUpper() == "ON")
                {
                    instance.Write(":CORR:CSET:ALL ON");
                }
                else
                {
                    instance.Write(":CORR:CSET:ALL OFF");
                }
            }
        }

        [Intercept("KS:BT:SENSe:CORR:ALL")]
        public void KSBtSenseCorrCsetAllOper(string fullText, string operation)
        {

            foreach (var instance in m_btSensePorts[1].ActiveInsts)
            {
                if (operation.ToUpper() == "ON")
                {
                    instance.Write(":CORR:CSET:ALL ON");
                }
                else
                {
                    instance.Write(":CORR:CSET:ALL OFF");
                }
            }
        }



  #endregion Setters

  #region Getters
        [Intercept("OBVIRO:BT:SOURce:SWEeping?")]
        public int BtSourcePlaying()
        {
            bool running = false;
            foreach (var instance in m_btSourcePorts[1].ActiveInsts)
            {
                // The sweep counts as running if any active instrument reports its list play as
                // not complete (0). The loop stops at the first such instrument.
                var doneState = instance.QueryInt("SOUR:LIST:PLAY:COMP?");
                if (doneState == 0)
                {
                    running = true;
                    break;
                }
            }
            return running ? 1 : 0;
            
        }
  #endregion Getters
        #endregion KS:BT specific commands

#region BT SOURce Unsupported commands


        [Intercept(":OBVIRO:BT:SOURce:ARB:SRATe")]
        public void BtSourceArbSampleRate(double rate)
        {
            // not available so don't let it throw
        }

#endregion BT SOURce Unsupported commands

#region BT SENSE commands
/*****************************************************************************
*
* BT SENSe Commands
*
*****************************************************************************/
        [Intercept("OBVIRO:BT:SENSe:LIST:MAXDuration?")]
        public double BtSenseListMaxduration()
        {
            bTrigArmedOnLastCommand = false;
            // 2^28 samples is the largest record length. At an IQ rate of 1.25 times the
            // bandwidth, this gives the longest capture time. For example, with a 100 MHz
            // bandwidth that is 268435456 / 125e6 ≈ 2.15 s before unit scaling.
            var maxMag = Math.Pow(2, 28); // record length of x number of samples
            var iqRate = bandWidth * 1.25;
            return maxMag / iqRate / timeUnitsMultiplier;
        }
        
        [Intercept("OBVIRO:BT:SENSe:LIST:SEGMent:MAXCount?")]
        public string BtSenseListMaxcount()
        {
            bTrigArmedOnLastCommand = false;
            // This is a fixed upper limit on segments, not something queried from an instrument.
            return "1000";
        }

        [Intercept("OBVIRO:BT:SENSe:LIST:SEGMent:COUNt?")]
        public int BtSenseListCount()
        {
            bTrigArmedOnLastCommand = false;
            return m_btSenseListSegmentCount;
        }

        [Intercept("OBVIRO:BT:SENSe:LIST:SEGMent:TEST")]
        public void BtSenseListTest(string[] tests)
        {
            bTrigArmedOnLastCommand = false;
            var size = tests.Length;
            // Each call replaces the earlier test lists, so the segment tests always match the
            // last command.
            m_btSenseListSegmentTest = new string[size];
            m_btSenseListSegmentTestBitmap = new int[size];
            for (var i = 0; i < size; i++)
            {
                m_btSenseListSegmentTest[i] = tests[i];
                var testBitmap = 0;
                // Bit 0x1 is power, 0x2 is EVM and 0x4 is mask. Matching is on substrings and
                // ignores case, so one entry can set several bits.
                if (tests[i].ToLower().Contains("power")) testBitmap |= 0x1;
                if (tests[i].ToLower().Contains("evm")) testBitmap |= 0x2;
                if (tests[i].ToLower().Contains("mask")) testBitmap |= 0x4;
                m_btSenseListSegmentTestBitmap[i] = testBitmap;
            }
        }

        [Intercept("OBVIRO:BT:LIST:FETCh")] // this works for the 89000 VSAs.
        [Intercept("OBVIRO:BT:SENSe:LIST:FETCh")] // this works for the 89000 VSAs.
        public void BtListFetch(string fullText, int fetcIndex)
        {
            // added this where I noticed that every command finishing called trigger abort.  So to be explicit I left it here.
            // set to false in case of error since the writeln functions below set this true. Tried to set a local bool to addres this but it did not work
            bTrigArmedOnLastCommand = false;
            var pmaskList = new List<int>();
            try
            {
                if (fullText.Contains("@"))
                {
                    var subStr1 = fullText.IndexOf("(");
                    var len = fullText.IndexOf(")") - subStr1;
                    var s = fullText.Substring(subStr1 + 2, len - 2);
                    Console.WriteLine(s);
                    var sArr = s.Split(',');
                    foreach (var j in sArr)
                    {
                        pmaskList.Add(int.Parse(j));
                    }
                }
                else
                {
                    pmaskList.Add(1);
                }
            }
            catch
            {
                // in case we get number format or unable to parse exceptions
                pmaskList.Add(1);
            }
            // The fetch always uses pmask 1 and the list configuration stored earlier, whatever
            // indexes were parsed above.
            BtFetchSeqan(1, m_btSenseListConfModulation, m_btSenseListConfSmask, m_btSenseListConfPower); //the return value is only used for auto
        }
#endregion BT SENSE commands

#endregion BT Commands
#endregion Enablers/disablers
    }
}
