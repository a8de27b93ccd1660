/*
 * Drives a signal source's arbitrary waveform (ARB) player over SCPI for WLAN source testing. It
 * derives per-index sequence file names from a quoted waveform name, defines those sequences
 * around the null waveform, loads and selects them, and arms bus-triggered single playback. Other
 * methods set up continuous free-run playback, check instrument catalogs for a file, validate load
 * parameters, set multi-source sync, and generate waveforms through wlanGenerator. Every playback
 * setup writes load, then select, then trigger, frequency, power and an optional sample-clock
 * rate, turns output on, and ends with *OPC? so the caller continues only after the instrument has
 * finished. Behaviour depends on shared fields such as m_model, sclRateNew, waveformSampleRate,
 * b_wfmGenOnFW and m_wlansourcewfmloadingmethod.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using Platform.Ext;
using Agilent.Interceptor.Framework;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.CSharp;
using System.Web.Script.Serialization;
using Agilent.SignalStudio.N7617;
using Agilent.SignalStudio.Wlan11ax;

namespace RenteNix
{
    /// <summary>
    /// EXM-specific derivation of the interceptor class.  This class decodes and executes instrument
    /// commands sent from the driver module.
    /// </summary>
    public partial class RaldaVio : InterceptorBehavior
    {
        #region Private Functions

        /// <summary>
        /// Arms a beamforming dummy source for one index. It derives the name of an index-specific
        /// sequence file, defines it, loads and selects it, and sets single bus-triggered playback.
        /// Frequency and power come from inst.SourceSettings. The 80p80 and non-80p80 paths differ
        /// only for names without "seq": 80p80 names always lose their last two base characters
        /// before "_index" is appended.
        /// </summary>
        void ConfigDummySourceForBeamformingWithDummyIndex(InstIo inst, string wfmName, int index)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            string[] seqfile = new string[2];
            string LBseqfilename = null;
            // The 80p80 test ignores case, but the "seq" test below is case-sensitive, so a name
            // with "SEQ" in upper case takes the non-seq branch.
            if (!wfmName.ToLower().Contains("80p80"))
            {
                if (wfmName.Contains("seq"))
                {
                    seqfile = wfmName.Split('.');
                    // Example: "'BFAB.seq'" splits to "'BFAB" and "seq'". Dropping two characters
                    // gives "'BF", and with index 3 the result is "'BF_3.seq".
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
                else
                {
                    seqfile = wfmName.Split('.');
                    // Example: "'BFAB.wfm'" with index 3 gives "'BFAB_3.seq". The leading quote
                    // survives here and is removed by Substring(1) in the commands below.
                    LBseqfilename = seqfile[0] + "_" + index + ".seq";
                }
            }
            else
            {
                if (wfmName.Contains("seq"))
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
                else
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
            }
            // Defines the derived sequence as NullWaveform.wfm repeated three times with all
            // markers, so the sequence exists before it is loaded and selected.
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            // Blocks until the load finishes, so the select command that follows does not act on a
            // file still being copied.
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            // Single-shot playback with retrigger off and a bus trigger source: the ARB stays idle
            // until a bus trigger arrives, then plays once.
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ " + instSetting.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW " + instSetting.OutputPower);
            // The sample-clock override runs only when sclRateNew is set. A non-zero
            // sclkAdjustRate takes priority and scales the rate stored for this waveform, for
            // example 80e6 × 0.5 gives 40e6. Otherwise a non-zero sclRate is written as an
            // absolute rate. When both are zero, no rate command is sent.
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        // Quotes are stripped so the name matches the waveformSampleRate keys. If
                        // the name is not a key, the exception is caught and no rate command is
                        // written.
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }                    
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }              
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }

        /// <summary>
        /// Same flow as the overload above, but frequency and power are passed in rather than read
        /// from SourceSettings. It also loads NullWaveform.wfm into playback memory before defining
        /// the sequence that uses it.
        /// </summary>
        void ConfigDummySourceForBeamformingWithDummyIndex(InstIo inst, string wfmName, int index, double freq, double power)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            string[] seqfile = new string[2];
            string LBseqfilename = null;

            if (!wfmName.ToLower().Contains("80p80"))
            {
                if (wfmName.Contains("seq"))
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
                else
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0] + "_" + index + ".seq";
                }
            }
            else
            {
                if (wfmName.Contains("seq"))
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
                else
                {
                    seqfile = wfmName.Split('.');
                    LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 2) + "_" + index + ".seq";
                }
            }
            // The null waveform is loaded from C:\NVARB on VXT models and from D:\NVARB on every
            // other model.
            if (m_model == RaldaVio.InstrumentModel.VXT) {
                inst.Write("SOUR:RAD:ARB:LOAD 'C:\\NVARB\\NullWaveform.wfm'");
            } else {
                inst.Write("SOUR:RAD:ARB:LOAD 'D:\\NVARB\\NullWaveform.wfm'");
            }
            
            inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ " + freq);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW " + power);
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }

        /// <summary>
        /// Arms a MIMO dummy source: it builds a per-index sequence name, defines it from the null
        /// waveform, and sets single bus-triggered playback at a fixed frequency and power.
        /// </summary>
        void ConfigDummySourceForMIMOWithDummyIndex(InstIo inst, string wfmName, int index)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            string[] seqfile = new string[2];
            string LBseqfilename = null;
            if (wfmName.Contains("seq"))
             {
                 // For names containing "seq" only the last character is dropped and the index is
                 // not used. Example: "'M22_1.seq'" becomes "'M22_1.seq".
                 LBseqfilename = wfmName.Substring(0, wfmName.Length - 1);
             }
            else
            {
                seqfile = wfmName.Split('.');
                // Example: "'M22_1.wfm'" gives base "'M22_1". Dropping the last character and
                // appending index 2 gives "'M22_2.seq".
                LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 1) + index + ".seq";
            }
            if (m_model == RaldaVio.InstrumentModel.VXT) {
                inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            } else {
                inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            }
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            // The frequency (1 GHz) and power level (-130) are fixed here and do not depend on
            // SourceSettings, unlike the other overload.
            inst.Write("SOUR:FREQ 1GHz");
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW -130");
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }
        /// <summary>
        /// Variant of the MIMO dummy setup that loads the null waveform first and takes frequency
        /// and power from its arguments.
        /// </summary>
        void ConfigDummySourceForMIMOWithDummyIndex(InstIo inst, string wfmName, int index, double freq, double power)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            string[] seqfile = new string[2];
            string LBseqfilename = null;
            if (wfmName.Contains("seq"))
            {
                seqfile = wfmName.Split('.');
                // This branch cuts wfmName to the length of its part before the first dot, minus
                // one, so it builds the same string as the else branch. Example: "'M22_1.seq'"
                // with index 2 gives "'M22_2.seq".
                LBseqfilename = wfmName.Substring(0, seqfile[0].Length - 1) + index + ".seq";
            }
            else
            {
                seqfile = wfmName.Split('.');
                LBseqfilename = seqfile[0].Substring(0, seqfile[0].Length - 1) + index + ".seq";
            }
            // Same model-dependent drive choice for the null waveform as the beamforming overload.
            if (m_model == RaldaVio.InstrumentModel.VXT) {
                inst.Write("SOUR:RAD:ARB:LOAD 'C:\\NVARB\\NullWaveform.wfm'");
            } else {
                inst.Write("SOUR:RAD:ARB:LOAD 'D:\\NVARB\\NullWaveform.wfm'");
            }

            if (m_model == RaldaVio.InstrumentModel.VXT) {
                inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            } else {
                inst.Write("SOUR:RAD:ARB:SEQ \"NVWFM:" + LBseqfilename.Substring(1) + "\", \"NVWFM:" + "NullWaveform.wfm\" , 3, ALL");
            }
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            inst.Write("SOUR:FREQ  " + freq);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW " + power);
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }

        /// <summary>
        /// Config source for dual link 80p80.
        /// This is misnamed as configures the instrument 80p80, not just sets the ARB filename.
        /// This function is called when the dut instrument is a MXG as these have limited streaming bandwidth
        /// so we need to trigger them with a special file that will stream their ARB wfms.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="wfmName"></param>
        void ConfigWaveformSequenceForDL80p80MIMO(InstIo inst, string wfmName)
        {
            InstIo.SourceSettings_t sourceSettings = inst.SourceSettings;
            string[] seqfile = new string[2];
            seqfile = wfmName.Split('.');
            // The sequence name keeps the whole part before the first dot. Example: "'DL8080.wfm'"
            // gives "'DL8080.seq", and Substring(1) then sends "DL8080.seq".
            string LBseqfilename = seqfile[0] + ".seq";
            inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Query("*OPC?");
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + LBseqfilename.Substring(1) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE SING");
            inst.Write("SOUR:RAD:ARB:RETR OFF");
            inst.Write("SOUR:RAD:ARB:TRIG BUS");
            // Uses the format overload of Write, with the value substituted for {0}, rather than
            // string concatenation.
            inst.Write("SOUR:FREQ {0}", sourceSettings.Frequency);
            inst.Write("OUTP:MOD ON");
            inst.Write("SOUR:POW {0}", sourceSettings.OutputPower);
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");
        }

        /// <summary>
        /// Returns true if sourceWfmFilename (which must be quoted and have the destination dir) is in memory.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="sourceWfmFilename"></param>
        /// <returns></returns>
        bool IsWaveformInArbMemory(InstIo inst, string sourceWfmFilename, string scpi_cmd)
        {
            // On invalid string data it pushes an invalid-string error and returns false without
            // querying the instrument.
            if (!IsValidScpiStringParm(sourceWfmFilename))
            {
                m_wlanScpiErrors.PushErrorInvalidStringData("QCOM:WLAN:SOURce:ARB:LOAD " + sourceWfmFilename + "\"");
                return false;
            }
            string s = sourceWfmFilename.ToUpper();
            if (sourceWfmFilename[0] == '\'')
            {
                int len = sourceWfmFilename.Length - 2; // strip 1st and last characters
                // Example: "'abc.wfm'" becomes "\"ABC.WFM\"", so a single-quoted argument is
                // searched in the double-quoted form.
                s = "\"" + s.Substring(1, len) + "\"";
            }
            // Both the catalog reply and the search text are upper-cased, so the match ignores
            // case. It is a substring search of the whole FCAT? reply.
            string arbCatalog = inst.Query("SOUR:RAD:ARB:FCAT?").ToUpper();
            if (!arbCatalog.Contains(s))
            {
                m_wlanScpiErrors.PushError(-256, "Filename not found; QCOM:WLAN:SOURce:ARB:LOAD " + sourceWfmFilename);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if souceWfmFilename is in WFM1.
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="souceWfmFilename"></param>
        /// <returns></returns>
        bool IsWaveformInArbMemoryForMXG(InstIo inst, string souceWfmFilename, string scpi_cmd)
        {
            if (!IsValidScpiStringParm(souceWfmFilename))
            {
                m_wlanScpiErrors.PushErrorInvalidStringData("QCOM:WLAN:SOURce:ARB:LOAD " + souceWfmFilename + "\"");
                return false;
            }
            string s = souceWfmFilename.ToUpper();
            if (souceWfmFilename[0] == '\'')
            {
                int len = souceWfmFilename.Length - 2;  // strip off 1st and last chracters
                // Unlike the method above, the quotes are removed and not replaced: "'abc.wfm'" is
                // searched as "ABC.WFM".
                s = s.Substring(1, len);
            }
            // Searches the WFM1 memory catalog instead of the ARB file catalog. A miss pushes
            // error -256 and returns false.
            string arbCatalog = inst.Query("MMEM:CAT? \"WFM1\"").ToUpper();
            if (!arbCatalog.Contains(s))
            {
                m_wlanScpiErrors.PushError(-256, "Filename not found; QCOM:WLAN:SOURce:ARB:LOAD " + souceWfmFilename);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the port mask and waveform enum of an ARB load request, returning false at the
        /// first check that fails. On success it has trimmed enum_wfm_parameter and filled std and
        /// rate through their ref parameters. The is_dl value from the lookup is discarded.
        /// </summary>
        bool WlanSourceArbLoadParmsOk(int dut_index, int dut_port_mask, ref string enum_wfm_parameter, int stream_count, string[] wfm_filenames, 
            ref string std, ref int rate, string scpi_cmd)
        {
            // With no filename list, the mask only has to be a subset of, or equal to, this DUT's
            // active source mask. With a list, the mask is checked together with the number of
            // filenames.
            if (wfm_filenames == null)  // load filename
            {
                if (!IsMaskSubsetOrEqual(m_wlanSourcePorts[dut_index].ActiveMask, dut_port_mask, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]"))
                {
                    return false;
                }
            }
            else if (!IsMaskAndValuesOk(m_wlanSourcePorts[dut_index].ActiveMask, dut_port_mask, wfm_filenames.Length, "QCOM:WLAN:SOURce:ARB:LOAD[:PMASk]"))
            {
                return false;
            }
            // Because the parameter is ref, the caller also receives the trimmed enum text.
            enum_wfm_parameter = enum_wfm_parameter.Trim();
            bool is_dl = false;
            // An enum that WlanEnumNameToStd does not recognise for this stream count is reported
            // as invalid character data.
            if (!WlanEnumNameToStd(enum_wfm_parameter, stream_count, ref std, ref rate, ref is_dl))
            {
                m_wlanScpiErrors.PushErrorInvalidCharData("QCOM:WLAN:SOURce:ARB:LOAD[:PMASk] " + enum_wfm_parameter + " - invalid enum");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects a waveform for playback, with model- and setting-dependent loading. It returns
        /// true on every path, including when an instrument command throws.
        /// </summary>
        bool WlanLoadArbWaveform(InstIo inst, string waveform_name, string qcom_scpi, bool forceDelete = false)
        {
            // On PXA and MXG models the passed instrument is replaced by m_exmInsts.Inst(1). The
            // name loses its first and last characters and is selected from WFM1 with no load
            // step.
            if (m_model == InstrumentModel.PXA || m_model == InstrumentModel.MXG)
            {
                inst = m_exmInsts.Inst(1);
                inst.Write("SOUR:RAD:ARB:WAV \"WFM1:" + waveform_name.Substring(1, waveform_name.Length-2) + "\"");
                inst.Query("*OPC?");
                return true;
            }
            // code added for automated tests when playing with other test points
            if (forceDelete)
            {
                // Stops list mode, the ARB, modulation and output before deleting every ARB file.
                // The error query afterwards reads an entry from the error queue.
                inst.Write("SOUR:LIST OFF");
                inst.Write("SOUR:RAD:ARB OFF");
                inst.Write("OUTP:MOD OFF");
                inst.Write("OUTP OFF");
                inst.Write("SOUR:RAD:ARB:DEL:ALL");
                inst.Query("SYSTEM:ERROR?");
            }
            try
            {
                // Loading method 1 copies the file into playback memory before selecting it. Any
                // other method only selects a file assumed to be in memory already.
                if (m_wlansourcewfmloadingmethod == 1)
                {
                    // load file directly from waveform generator
                    if (b_wfmGenOnFW)
                    {
                        string tempFileLoc = "C:\\NVARB";
                        // Unlike the other paths, this one uses the name as passed, quotes
                        // included, since Substring(0, Length) returns the whole string.
                        inst.Write("SOUR:RAD:ARB:LOAD \"" + tempFileLoc + "\\\\" + waveform_name.Substring(0, waveform_name.Length) + "\"");
                        inst.Query("*OPC?");
                        inst.Write("SOUR:RAD:ARB:WAV \"" + waveform_name.Substring(0, waveform_name.Length) + "\"");
                        inst.Query("*OPC?");
                    }
                    else
                    {
                        inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + waveform_name.Substring(1, waveform_name.Length - 2) + "\"");
                        inst.Query("*OPC?");
                        inst.Write("SOUR:RAD:ARB:WAV \"" + waveform_name.Substring(1, waveform_name.Length - 2) + "\"");
                        inst.Query("*OPC?");
                    }
                }
                else
                {
                    // use the file that is already loaded to the instrument memory
                    inst.Write("SOUR:RAD:ARB:WAV \"" + waveform_name.Substring(1, waveform_name.Length - 2) + "\"");
                    inst.Query("*OPC?");
                }
            }
            catch
            {
            }
            // Exceptions from any command above are caught, so a failed load still reaches this
            // return.
            return true;
        }
        /// <summary>
        /// Sets up continuous free-run playback of a quoted waveform name. Loading depends on
        /// b_wfmGenOnFW first, then on the loading method; otherwise the file is only selected.
        /// Marker routing, marker functions, frequency, modulation, power and the optional
        /// sample-clock rate follow. The final *OPC? waits for all of these.
        /// </summary>
        private void ConfigWaveformContinuously(int dut_index, InstIo inst, string wfmName, bool sourcesWereSynced)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            // With on-instrument generation enabled, the file is loaded from C:\NVARB\WlanARB even
            // when the loading method is 1.
            if (b_wfmGenOnFW)  // added wfm gen on FW to eliminate loading files of different power to EXM
            {
                string tempFileLoc = "C:\\NVARB\\" + "WlanARB";
                inst.Write("SOUR:RAD:ARB:LOAD \"" + tempFileLoc + "\\\\" + wfmName.Substring(1, wfmName.Length - 2) + "\"");
                inst.Query("*OPC?");
            }
            else if (m_wlansourcewfmloadingmethod == 1)
            {
                inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + wfmName.Substring(1,wfmName.Length-2) + "\"");
                inst.Query("*OPC?");
            }
            // The select always uses the NVWFM prefix, whichever load path ran above.
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + wfmName.Substring(1, wfmName.Length - 2) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            // Continuous free-run mode plays the waveform repeatedly without waiting for a
            // trigger.
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE CONT");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE:CONT FREE");
            //if SOURce1:RADio:ARB:TRIGger:OUTPut: S2Marker settting is blank in WavePosy, defult to S2Marker
            //else, use S2Marker value from Waveposy
            if (m_wlanSourceS2Marker == 3)
            {
                // Values other than 1 to 4 write no TRIG2 output command, so the instrument keeps
                // its current routing.
                inst.Write("TRIG2:OUTP S3Marker");
            }
            else if (m_wlanSourceS2Marker == 2)
            {
                inst.Write("TRIG2:OUTP S2Marker");
            }
            else if (m_wlanSourceS2Marker == 1)
            {
                inst.Write("TRIG2:OUTP S1Marker");
            }
            else if (m_wlanSourceS2Marker == 4) // bug 392321
            {
                inst.Write("TRIG2:OUTP S4Marker");
            }
            // A positive m_wlanSourceWfmMarkerImprove turns off the pulse marker and puts ALC hold
            // on marker 4. VXT models are never sent an ALC hold command in any branch.
            if (m_wlanSourceWfmMarkerImprove > 0)
            {
                inst.Write(":SOUR:RAD:ARB:MDES:PULS NONE");
                if (m_model != RaldaVio.InstrumentModel.VXT) {
                    inst.Write(":SOUR:RAD:ARB:MDES:ALCH M4");
                }
            }
            else
            {
                // Names containing "cw" in any case get no pulse marker and no ALC hold. All other
                // names use marker 2 for both.
                if (wfmName.ToLower().Contains("cw"))
                {
                    inst.Write(":SOUR:RAD:ARB:MDES:PULS NONE");
                    if (m_model != RaldaVio.InstrumentModel.VXT) {
                        inst.Write(":SOUR:RAD:ARB:MDES:ALCH NONE");
                    }
                }
                else
                {
                inst.Write(":SOUR:RAD:ARB:MDES:PULS M2");
                if (m_model != RaldaVio.InstrumentModel.VXT) {
                    inst.Write(":SOUR:RAD:ARB:MDES:ALCH M2");
                }
                } 
            }
            inst.Write("SOUR:FREQ {0}", instSetting.Frequency);
            // The "Null" check is case-sensitive: names containing it play with modulation off,
            // and every other name has modulation on.
            if (wfmName.Contains("Null"))
            { inst.Write("OUTP:MOD OFF"); }
            else
            { inst.Write("OUTP:MOD ON"); }
            inst.Write("SOUR:POW {0}", instSetting.OutputPower);
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }

        void sourcesyncFor80p80(InstIo inst,int mimoconfig)
        {
            // Maps a 1-based MIMO configuration count to a sync-configuration keyword. Example: 2
            // gives "TWO". Counts 5 to 8 all give "EIGH", and values outside 1 to 8 throw an index
            // exception.
            string[] config_11 = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };
            string[] config_12 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };
            string[] mimoconfig_name;
            // Firmware below 1506 takes the table whose first entry is "NON"; later firmware takes
            // the table with "NONE".
            if (g_fwVersion < 1506)
            {
                mimoconfig_name = config_11;
            }
            else
            {
                mimoconfig_name = config_12;
            }
            inst.Write("SOUR:SYNC:CONF " + mimoconfig_name[mimoconfig - 1]);

        }
        /// <summary>
        /// Same sequence as the overload with sourcesWereSynced, except the marker functions: here
        /// waveforms with "cw" in the name still get marker 2 for both pulse and ALC hold.
        /// </summary>
        private void ConfigWaveformContinuously(int dut_index, InstIo inst, string wfmName)
        {
            InstIo.SourceSettings_t instSetting = inst.SourceSettings;
            if (b_wfmGenOnFW)  // added wfm gen on FW to eliminate loading files of different power to EXM
            {
                string tempFileLoc = "C:\\NVARB\\" + "WlanARB";
                inst.Write("SOUR:RAD:ARB:LOAD \"" + tempFileLoc + "\\\\" + wfmName.Substring(1, wfmName.Length - 2) + "\"");
                inst.Query("*OPC?");
            }
            else if (m_wlansourcewfmloadingmethod == 1)
            {
                inst.Write("SOUR:RAD:ARB:LOAD \"NVWFM:" + wfmName.Substring(1, wfmName.Length - 2) + "\"");
                inst.Query("*OPC?");
            }
            inst.Write("SOUR:RAD:ARB:WAV \"NVWFM:" + wfmName.Substring(1, wfmName.Length - 2) + "\"");
            inst.Write("SOUR:RAD:ARB ON");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE CONT");
            inst.Write("SOUR:RAD:ARB:TRIG:TYPE:CONT FREE");
            //if SOURce1:RADio:ARB:TRIGger:OUTPut: S2Marker settting is blank in WavePosy, defult to S2Marker
            //else, use S2Marker value from Waveposy
            if (m_wlanSourceS2Marker == 3)
            {
                inst.Write("TRIG2:OUTP S3Marker");
            }
            else if (m_wlanSourceS2Marker == 2)
            {
                inst.Write("TRIG2:OUTP S2Marker");
            }
            else if (m_wlanSourceS2Marker == 1)
            {
                inst.Write("TRIG2:OUTP S1Marker");
            }
            else if (m_wlanSourceS2Marker == 4) // bug 392321
            {
                inst.Write("TRIG2:OUTP S4Marker");
            }
            if (m_wlanSourceWfmMarkerImprove > 0)
            {
                inst.Write(":SOUR:RAD:ARB:MDES:PULS NONE");
                if (m_model != RaldaVio.InstrumentModel.VXT) {
                    inst.Write(":SOUR:RAD:ARB:MDES:ALCH M4");
                }
            }
            else
            {
                inst.Write(":SOUR:RAD:ARB:MDES:PULS M2");
                if (m_model != RaldaVio.InstrumentModel.VXT) {
                    inst.Write(":SOUR:RAD:ARB:MDES:ALCH M2");
                }
            }
            inst.Write("SOUR:FREQ {0}", instSetting.Frequency);
            if (wfmName.Contains("Null"))
            { inst.Write("OUTP:MOD OFF"); }
            else
            { inst.Write("OUTP:MOD ON"); }
            inst.Write("SOUR:POW {0}", instSetting.OutputPower);
            if (sclRateNew)
            {
                if (inst.SourceSettings.sclkAdjustRate != 0)
                {
                    try
                    {
                        string temp = wfmName.Replace("\"", "");
                        temp = temp.Replace("'", "");
                        inst.Write(":SOUR:RAD:ARB:SCL:RATE " + (waveformSampleRate[temp] * inst.SourceSettings.sclkAdjustRate));
                    }
                    catch { }
                }
                else if (inst.SourceSettings.sclRate != 0)
                {
                    inst.Write(":SOUR:RAD:ARB:SCL:RATE " + inst.SourceSettings.sclRate);
                }
            }
            inst.Write("OUTP ON");
            inst.Query("*OPC?");

        }

        /// <summary>
        /// Generates a WLAN waveform for source index idx through wlanGenerator. It picks the
        /// generator from the standard name, using that index's NSS, guard interval, MCS and FEC
        /// settings, and gives every standard the same file name.
        /// </summary>
        private void GenerateWaveformOnTheFly(InstIo inst, int streamcount, int chainNumb, int idx, bool macAddressMulticast)
        {
            // The temporary directory under C:\NVARB is created first if it does not exist.
            if (!Directory.Exists("C:\\NVARB\\temp\\"))
            {
                Directory.CreateDirectory("C:\\NVARB\\temp\\");
            }
            // The first matching test wins, so the order matters: any upper-cased name that passes
            // the AX and AC tests and contains an N goes to the 11n generator. A name matching
            // none of the tests generates nothing.
            if (m_wlanSourceStd[idx].ToUpper().Contains("AX"))
            {
                Agilent.SignalStudio.Wlan11ax.Bandwidth bw = StdTo11axBW(m_wlanSourceStd[idx]);
                string fileName = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";
                wlanGenerator.axWfmGenerationOnTheFly(bw, chainNumb, m_sourceNSS[idx], inst, m_sourceGInterval[idx], m_sourceMCS[idx], m_sourceFecTypes[idx], fileName, m_sourceLTFType[idx], macAddressMulticast, m_wlanwfmgenheadidlelength);
            }
            else if (m_wlanSourceStd[idx].ToUpper().Contains("AC"))
            {
                Agilent.SignalStudio.Wlan11ac.Bandwidth bw = StdTo11acBW(m_wlanSourceStd[idx]);
                string fileName = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";
                wlanGenerator.acWfmGenerationOnTheFly(bw, chainNumb, m_sourceNSS[idx], inst, m_sourceGInterval[idx], m_sourceMCS[idx], m_sourceFecTypes[idx], fileName, macAddressMulticast);
            }
            else if (m_wlanSourceStd[idx].ToUpper().Contains("N"))
            {

                Agilent.SignalStudio.N7617.Bandwidth bw = StdTo11nBW(m_wlanSourceStd[idx]);
                string fileName = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";
                wlanGenerator.nWfmGenerationOnTheFly(bw, chainNumb, m_sourceNSS[idx], inst, m_sourceGInterval[idx], m_sourceMCS[idx], m_sourceFecTypes[idx], fileName, macAddressMulticast);

            }
            else if (m_wlanSourceStd[idx].ToUpper().Contains("WIFI_11A_"))
            {

                Agilent.SignalStudio.N7617.DataRate bw = StdTo11agDataRate(m_wlanSourceStd[idx]);
                string fileName = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";
                wlanGenerator.agWfmGenerationOnTheFly(bw, chainNumb, m_sourceNSS[idx], inst, m_sourceGInterval[idx], m_sourceMCS[idx], m_sourceFecTypes[idx], fileName, macAddressMulticast);
            }
            else if (m_wlanSourceStd[idx].ToUpper().Contains("WIFI_11B_"))
            {
                Agilent.SignalStudio.N7617.DataRate bw = StdTo11bDataRate(m_wlanSourceStd[idx]);
                Agilent.SignalStudio.N7617.DsssPreambleType premableType = StdTo11bPreambleType(m_wlanSourceStd[idx]);
                string fileName = "QC_WLAN_GENERAL_WAVEFORM_ON_THE_FLY";
                wlanGenerator.bWfmGenerationOnTheFly(bw, premableType, chainNumb, m_sourceNSS[idx], inst, m_sourceGInterval[idx], m_sourceMCS[idx], m_sourceFecTypes[idx], fileName, macAddressMulticast);
            }

            return;
        }

        /// <summary>
        /// Helper method to generate OFDMA waveforms
        /// Called from ConfigWlanWaveformOnTheFly
        /// </summary>
        ///<param name="streamCount">the number of streams</param>
        /// <param name="idx">Index of instrument</param>
        /// <param name="inst">Instrument</param>
        private void GenerateOFDMAWaveformOnSignalStudio(int streamCount, int idx, InstIo inst)
        {
            //this function should only called for dut inst1 as we will waste a lot of time if run this for each stream
            Agilent.SignalStudio.Wlan11ax.Bandwidth bw = StdTo11axBW(m_wlanSourceStd[idx]);
            // Reads the OFDMA resource-unit settings for index idx. These per-index arrays must
            // have been filled for that index before this call.
            int ruCount = m_sourceRUCount[idx];
            int[] mcs = m_sourceRUMCS[idx];
            string payload = "0000";
            string[] fec = m_sourceRUFEC[idx];
            string tonplan = m_sourceRUTonePlan[idx];
            bool compression = m_sourceCompression[idx];
            int[] amplitude = new int[m_sourceRUCountAllChains];
            int[] txChannels = new int[m_sourceRUCountAllChains];

            // Every resource unit across all chains gets amplitude 1 and the same transmit channel
            // value, m_wlamMaxMimoChannels. Both arrays are sized by m_sourceRUCountAllChains.
            for (int i = 0; i < m_sourceRUCountAllChains; i++)
            {
                amplitude[i] = 1;//we don't changing Amplitude, so NVXT will auto calculate everything;
                txChannels[i] = m_wlamMaxMimoChannels;
            }
            // SISO is kept for any stream count other than 2, 3 or 4 unless the standard is AXT80.
            // AXT80 gives Two80 for one stream and Two80M22 otherwise.
            mimoTestType tt = mimoTestType.SISO;

            if (m_wlanSourceStd[idx] == WlanStandard.AXT80.ToString())
            {
                if (streamCount == 1)
                    tt = mimoTestType.Two80;
                else
                    tt = mimoTestType.Two80M22;
            }
            else if(streamCount == 2)
            {
                tt = mimoTestType.M22;
            }
            else if (streamCount == 3)
            {
                tt = mimoTestType.M33;
            }
            else if (streamCount == 4)
            {
                tt = mimoTestType.M44;
            }

            // This shared field is set before generation and also passed as the generated waveform
            // name. Example: idx 0 gives "WIFI_11AX_OFDMA_0".
            m_wlanSourceArbEnumWfmParameter = "WIFI_11AX_OFDMA_" + idx;
            wlanGenerator.OFDMAUserGeneration(tt, bw, tonplan, ruCount, mcs, payload, fec, compression, amplitude, txChannels, m_wlanSourceArbEnumWfmParameter, m_sourceRUAID[idx]);
        }
        #endregion
    }
}
