using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    /*
 *  WiFi Translator
 */
    public partial class RaldaVio : InterceptorBehavior
    {
        #region RALNOZA WLAN:SOUR


        /// <summary>
        /// Generically configure WLAN source's NSS assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:NSS:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:NSS { <V#1>, ... }
        /// 
        /// Command description:
        /// Chooses which port this command applies to.
        /// Sets the NSS (number of spatial streams) of each resource unit
        /// for transmission on the selected source.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the number of spatial streams for this resource unit.
        /// 
        /// Usage:
        /// - Changes the NSS for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   [SOUR]:WLAN:DINDex command.
        /// - Each DUT's parameters conform to the rules laid out in [SOUR]:WLAN:RUN:NSS for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:NSS:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:NSS[:PMASk]")]
        public void WlanSourceResourceUnitNSS(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Values are stored only when the mask and value count pass the source check;
            // otherwise nothing is written. The index s counts the selected ports in order and
            // picks each port's RU count and storage row. The index i walks parms flat across all
            // ports, so parms must hold every RU value of the first port, then of the next, and so
            // on.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:NSS[:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    // Each port takes as many values as m_sourceRUCount holds for it. The ruCount
                    // argument plays no part in this.
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUNSS[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }

        /// <summary>
        /// Generically configure WLAN source's FEC assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:FEC:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:FEC { <V#1>, ... }
        /// 
        /// Command description:
        /// This command chooses which port(s) this command applies to.  
        /// It sets the FEC (forward error correction) of each resource unit for transmission on the selected source.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the FEC for this resource unit.
        /// 
        /// Usage:
        /// - Changes the FEC for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   [SOUR]:WLAN:DINDex command.
        /// - Each DUTs parameters conform to the rules laid out in [SOUR]:WLAN:RUN:FEC for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:FEC:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:FEC[:PMASk]")]
        public void WlanSourceResourceUnitFEC(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Same layout as the NSS command: values are consumed port by port, with
            // m_sourceRUCount[s] values for each port.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:FEC[:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUFEC[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }

        /// <summary>
        /// Generically configure WLAN source's MCS assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:MCS:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:MCS { <V#1>, ... }
        /// 
        /// Command description:
        /// This command chooses which port(s) this command applies to.  
        /// It sets the MCS (modulation and coding scheme) of each resource unit for transmission on the selected source.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the MCS for this resource unit.
        /// 
        /// Usage:
        /// - Changes the MCS for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   [SOUR]:WLAN:DINDex command.
        /// - Each DUTs parameters conform to the rules laid out in [SOUR]:WLAN:RUN:MCS for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:MCS:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:MCS[:PMASk]")]
        public void WlanSourceResourceUnitMCS(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Same layout as the NSS command: values are consumed port by port, with
            // m_sourceRUCount[s] values for each port.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:MCS[:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUMCS[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }

        /// <summary>
        /// Generically configure WLAN source's DCM assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:DCM:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:DCM { <V#1>, ... }
        /// 
        /// Command description:
        /// Sets the DCM (dual-carrier modulation) mode for each resource unit.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the DCM mode for this resource unit.
        /// 
        /// Usage:
        /// - Changes the DCM mode for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   INST:WLAN:DINDex command.
        /// - Each DUTs parameters conform to the rules laid out in [SOUR]:WLAN:RUN:DCM for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:DCM[:PMASk]")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:DCM:PMASk")]
        public void WlanSourceResourceUnitDCM(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Same layout as the NSS command: DCM values are kept as the strings received.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:DCM[:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUDCM[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }

        /// <summary>
        /// Generically configure WLAN source's Boost assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:POW:BOOS[:LEV]:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:POW:BOOS[:LEV] { <V#1>, ... }
        /// 
        /// Command description:
        /// Sets the power boost factor for each resource unit.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the power boost factor for this resource unit.
        /// 
        /// Usage:
        /// - Changes the Boost factor for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   INST:WLAN:DINDex command.
        /// - Each DUT's parameters conform to the rules laid out in [SOUR]:WLAN:RUN:BOOS[:LEV] for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:POWer:BOOSt[:LEVel][:PMASk]")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:POWer:BOOSt[:LEVel]:PMASk")]
        public void WlanSourceResourceUnitPowerBoost(string fullText, int pmasIndex, int dut_port_mask, int ruCount, double[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Same layout as the NSS command: boost values are stored as doubles, unscaled.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:POWer:BOOSt[:LEVel][:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUPowerBoost[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }

        /// <summary>
        /// Generically configure WLAN source's MAC Address assignments to resource units.  This command's parameters vary
        /// depending on which port(s) are chosen.
        /// 
        /// SCPI command:
        /// [SOUR]:WLAN:RUN:MACA:PMAS <#> { <V#1>, ... }
        /// [SOUR]:WLAN:RUN:MACA { <V#1>, ... }
        /// 
        /// Command description:
        /// Sets the MAC Address for each resource unit.
        /// 
        /// Parameters:
        /// #1, #2, etc. - Iterative parameter group, consists of following <V> value and *RST value.
        ///     Each group supplies a value available on the instrument based on calls to INST:CAPab:LIST?.
        /// <V#> - Selects the MAC Address for this resource unit.
        /// 
        /// Usage:
        /// - Changes the MAC Address for one or multiple resource units of the waveform(s) previously generated 
        /// or loaded to the instrument, without regenerating the waveform.
        /// - Parameters correspond to DUTs in the order configured by the
        ///   INST:WLAN:DINDex command.
        /// - Each DUT's parameters conform to the rules laid out in [SOUR]:WLAN:RUN:MACA for each unique segment.
        /// </summary>
        /// <param name="fullText"></param>
        /// <param name="pmasIndex"></param>
        /// <param name="dut_port_mask"></param>
        /// <param name="ruCount"></param>
        /// <param name="parms"></param>
        [Intercept("QCOM:WLAN:SOURce:RUNit:MACAdress:PMASk")]
        [Intercept("QCOM:WLAN:SOURce:RUNit:MACAdress[:PMASk]")]
        public void WlanSourceResourceUnitMacAddress(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int s = 0;
            int i = 0;

            // Same layout as the NSS command: MAC addresses are stored as the strings received.
            if (IsMaskAndRUValuesOk_Source(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUNit:MACAdress[:PMASk]"))
            {
                foreach (int p in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                {
                    for (int k = 0; k < m_sourceRUCount[s]; k++)
                    {
                        m_sourceRUMacAddress[s][k] = parms[i];
                        i++;
                    }
                    s++;
                }
            }
        }


        [Intercept("QCOM:WLAN:SOURce:PORT?")]
        [Intercept("QCOM:WLAN:SOURce:PMASk?")]
        public int WlanSourcePort(string fullText, int pmasIndex)
        {
            // Returns the active mask of the chosen source-port entry as it is stored, with no
            // check of any instrument.
            return m_wlanSourcePorts[pmasIndex].ActiveMask;
        }

        [Intercept("QCOM:WLAN:SOURce:ARB:WAVeform[:PORT]?")]
        [Intercept("QCOM:WLAN:SOURce:ARB:WAVeform[:PMASk]?")]
        [Intercept("QCOM:WLAN:SOURce:ARB:WAVeform:PMASk?")]
        public string WLanSourceArbWaveform(string fullText, int pmasIndex, int dut_port_mask)
        {
            bTrigArmedOnLastCommand = false;
            // The reply starts with the quoted enum parameter and a comma. Either one waveform
            // name per selected instrument follows, joined by commas, or an empty quoted string
            // when the mask check fails.
            string query_response = "'" + m_wlanSourceArbEnumWfmParameter + "',";
            if (IsMaskSubsetOrEqual(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, "QCOM:WLAN:SOURce:ARB:WAVeform[:PMASk]?"))
            {
                List<string> respones = new List<string>();
                foreach (InstIo inst in m_wlanSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
                {
                    string rsp;
                    // On the PXA model every selected port is answered by the first EXM
                    // instrument, so the same name repeats once per selected port.
                    if (m_model == InstrumentModel.PXA)
                        rsp = m_exmInsts.Inst(1).Query("SOUR:RAD:ARB:WAV?");
                    else
                        rsp = inst.Query("SOUR:RAD:ARB:WAV?");
                    respones.Add(rsp);

                }
                query_response += string.Join(",", respones);

            }
            else
                query_response += "''";
            return query_response;
        }

        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:COUNt ")]
        public void WlanSourceListCount(int count)
        {
            bTrigArmedOnLastCommand = false;
            m_wlanSourceListSegmentCount = count;
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:DURation ")]
        public void WlanSourceListDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListDuration = new double[n];

                for (int k = 0; k < n; k++)
                {
                    // Durations are scaled by timeUnitsMultiplier. A bad entry replaces the array,
                    // leaves the entries before it filled and the rest zero, and reports the index
                    // that failed.
                    m_wlanSourceListDuration[k] = double.Parse(parms[k]) * timeUnitsMultiplier;
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SOURce:DURation at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:MDURation")]
        public void WlanSourceListMDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListMDuration = new double[n];
                for (int k = 0; k < n; k++)
                {
                    // Scaled by timeUnitsMultiplier the same way as the segment durations.
                    m_wlanSourceListMDuration[k] = double.Parse(parms[k]) * timeUnitsMultiplier;
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:MDURation at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:MOFFset")]
        public void WlanSourceListMOffset(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int n = parms.Length;
                m_wlanSourceListMOffset = new double[n];
                for (int k = 0; k < n; k++)
                {
                    // The fixed offset m_wlansourcelistmodemeasoffsetbefore_ms is added before
                    // scaling, so it is scaled too. For example, with an offset of 1, an input of
                    // 2 and a multiplier of 0.001, the stored value is 0.003.
                    m_wlanSourceListMOffset[k] = (double.Parse(parms[k]) + m_wlansourcelistmodemeasoffsetbefore_ms) * timeUnitsMultiplier;
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:MOFFset  at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:DINDex")]
        public void WlanSourceListDINDex(int[] values)
        {
            int n = values.Length;

            for (int k = 0; k < n; k++)
            {
                // This writes into the array that already exists rather than allocating a new one,
                // so its length must be at least the number of values. Entries beyond the new
                // values keep their old contents.
                m_wlanSourceListDutIndex[k] = values[k];
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:OPERation")]
        public void WlanSourceListOperation(int[] values)
        {
            bTrigArmedOnLastCommand = false;
            int n = values.Length;
            m_wlanSourceListSegmentOperation = new int[n];

            for (int k = 0; k < n; k++)
            {
                m_wlanSourceListSegmentOperation[k] = values[k];
            }
        }

        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:PMASk")]
        public void WlanSourceListPort(int[] dut_port_masks)
        {
            int[] resmasks = new int[dut_port_masks.Length];

            m_wlanSourceListSegmentPortMask = new int[dut_port_masks.Length];
            m_wlanSourceListSegmentPortCount = new int[dut_port_masks.Length];
            m_wlanSourceListFullCount = 0;
            int combined_port_masks = 0;

            for (int k = 0; k < dut_port_masks.Length; k++)
            {
                // Log base 2 of the mask plus one turns a single-bit mask into a 1-based DUT port
                // number: a mask of 4 gives log2(4) + 1 = 3. This only holds when exactly one bit
                // is set. A mask of 6 gives about 3.58, and the cast truncates it to port 3.
                double port_mask_index = System.Math.Log(dut_port_masks[k], 2.0) + 1;
                // Segment port masks are always resolved through the source-port entry at index 1,
                // whatever index the RU commands used. The value stored per segment is the RFIO
                // mask that DutPortToRfioNum returns for the DUT port, not the caller's DUT mask.
                resmasks[k] = m_wlanSourcePorts[1].DutPortToRfioNum((int)port_mask_index);
                m_wlanSourceListSegmentPortMask[k] = resmasks[k];
                m_wlanSourceListSegmentPortCount[k] = Num1sInMask(resmasks[k]);
                // The full count is the total of set bits across all segment RFIO masks. For
                // example, segments mapping to RFIO masks 3 and 4 give counts 2 and 1, so the full
                // count is 3.
                m_wlanSourceListFullCount += Num1sInMask(resmasks[k]);

                // The caller's DUT masks, not the RFIO masks, are OR-ed together so that one
                // active mask covers every port used by any segment.
                combined_port_masks |= dut_port_masks[k];
            }

            // The active mask is set once, after every segment has been processed, so it reflects
            // the union of all segments.
            WlanSetActivePortMask(combined_port_masks, m_wlanSourcePorts[1], "QCOM:WLAN:SOURce:LIST:SEGMent:PMASk");
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:CONFigure:GENeration")]
        public void WLanSourceListConfGeneration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int n = parms.Length;
            m_wlanSourceListConfGeneration = new bool[n];

            foreach (string e in parms)
            {
                // A value that Str2Bool rejects is reported as out of range, and the loop goes on.
                // The slot for that value stays false unless Str2Bool wrote it.
                if (!Str2Bool(e, ref m_wlanSourceListConfGeneration[i]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SOURce:LIST:SEGMent:CONFigure:GENeration " + e);
                i++;
            }

        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:PARameters:STANdard")]
        public void WlanSourceListParametersStd(string[] parms)
        {
            // Calling this command selects the standard-parameter method, even when a later entry
            // fails.
            m_wlanWlanSourceMethod = WlanSourceMethod.ParamStd;
            bTrigArmedOnLastCommand = false;

            m_wlanSourceListParameterStd = new string[parms.Length];
            int i = 0;
            try
            {
                for (int k = 0; k < parms.Length; k++)
                {
                    m_wlanSourceListParameterStd[k] = parms[i];
                    // Single quotes are stripped anywhere in the text, so a quoted SCPI string is
                    // stored bare.
                    m_wlanSourceListParameterStd[k] = m_wlanSourceListParameterStd[k].Replace("'", "");
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:PARameters:STANdard at index " + i.ToString());
            }
        }

        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:FREQuency:BANDwidth")]
        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:FREQuency:BWIDth")]
        public void WlanSourceListBW(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListBandwidth = new double[n];
                for (int k = 0; k < n; k++)
                {
                    // Bandwidth must be an integer string. A decimal value such as "20.0" makes
                    // int.Parse fail and is reported as invalid data.
                    m_wlanSourceListBandwidth[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:FREQuency:BWIDth at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:PBONd")]
        public void WlanSourceListPBond(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int n = parms.Length;
                m_wlanSourceListPBond = new int[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListPBond[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:PBONd at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:MCS")]
        public void WlanSourceListMCS(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListMCS = new int[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListMCS[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:MCS at index " + i.ToString());
            }
        }

        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:NSS")]
        public void WlanSourceListNSS(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListNSS = new int[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListNSS[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:NSS at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:FREQuency[:CENTer]")]
        public void WlanSourceListFrequency(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int n = parms.Length;
                m_wlanSourceListFrequency = new double[n];

                for (int k = 0; k < n; k++)
                {
                    // Frequencies are scaled by freqUnitsMultiplier. Power and guard interval
                    // below are stored without scaling.
                    m_wlanSourceListFrequency[k] = double.Parse(parms[k]) * freqUnitsMultiplier;
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:FREQuency at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:POWer[:LEVel]")]
        public void WlanSourceListPower(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListPowLevel = new double[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListPowLevel[k] = double.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:POWer at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:TRIGger:TYPE")]
        public void WlanSourceListTriggerType(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListTriggerType = new string[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListTriggerType[k] = parms[k];
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:TRIGger:TYPE at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:SWEep:COUNt")]
        public void WlanSourceListSweepCount(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            // This flag is set before parsing, so it stays true even when a value fails to parse.
            bWlanSourceListSweepCount = true;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListSweepCount = new int[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListSweepCount[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:SWEep:COUNt at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:GINTerval")]
        public void WlanSourceListGINTerval(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListGInterval = new double[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListGInterval[k] = double.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:GINTerval at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:AVERage:COUNt")]
        public void WlanSourceListAverageCount(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListAverageCount = new int[n];
                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListAverageCount[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:AVERage:COUNt at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:LINK")]
        public void WlanSourceListSegmentLink(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListSegmentLink = new string[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListSegmentLink[k] = parms[k];
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:LINK at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:PPDU")]
        public void WlanSourceListSegmentPPDU(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            try
            {
                int n = parms.Length;
                m_wlanSourceListSegmentPPDU = new string[n];

                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListSegmentPPDU[k] = parms[k];
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:PPDU at index " + i.ToString());
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:FEC")]
        public void WlanSourceListSegmentFEC(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int n = parms.Length;
                m_wlanSourceListSegmentFEC = new string[n];
                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListSegmentFEC[k] = parms[k];
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:FEC at index " + i.ToString());
            }
        }

        [Intercept("QCOM:WLAN:SOURce:LIST:SEGMent:MIGRoup")]
        public void WlanSourceListMIGroup(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int n = parms.Length;
            m_wlanSourceListSegmentMIGroup = new bool[n];

            foreach (string e in parms)
            {
                // Same rule as CONFigure:GENeration: each rejected value is reported and the loop
                // goes on.
                if (!Str2Bool(e, ref m_wlanSourceListSegmentMIGroup[i]))
                    m_wlanScpiErrors.PushErrorDataOutOfRange("QCOM:WLAN:SOURce:LIST:SEGMent:MIGRoup " + e);
                i++;
            }
        }

        [Intercept(":QCOM:WLAN:SOURce:LIST:SEGMent:DCM ")]
        public void WlanSourceListSegmentDCM(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            try
            {
                int n = parms.Length;
                m_wlanSourceListSegmentDCM = new int[n];
                for (int k = 0; k < n; k++)
                {
                    m_wlanSourceListSegmentDCM[k] = int.Parse(parms[k]);
                    i++;
                }
            }
            catch
            {
                m_wlanScpiErrors.PushErrorInvalidStringData(":QCOM:WLAN:SOURce:LIST:SEGMent:DCM  at index " + i.ToString());
            }
        }


        #endregion

    }


}
