/*
 * Handles the WLAN sense commands that the interception framework routes here by matching the
 * command patterns in each InterceptAttribute. Almost every handler first clears
 * bTrigArmedOnLastCommand. It then checks the port mask and value count with IsMaskAndValuesOk, or
 * IsMaskAndRUValuesOk_Sense for per-resource-unit commands. Finally it walks the ports selected by
 * dut_port_mask in order and copies the i-th value into the i-th slot of a per-port field or of an
 * InstIo's SenseSettings. The fields written here are shared state that other handlers read. Link
 * and PPDU decide OFDMA auto sense, and the tone plan sets m_senseRUCount, which every RUNit
 * handler uses as its per-port value count, so a tone plan must come before the RUNit commands.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
   public partial class RaldaVio : InterceptorBehavior
   {                      
          #region shared code
          /// <summary>
          /// Applies centre frequencies per port. The scaled value goes to each selected InstIo,
          /// while the unscaled input is kept in m_senseCenterFreq and classified into a WLAN band.
          /// Three patterns, with and without the optional PORT and PMASk suffixes, route here.
          /// </summary>
          [InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency[:CENTer]:PMASk"), InterceptAttribute("QCOM:WLAN:SENSe:FREQuency[:CENTer][:PORT]"), InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency[:CENTer][:PMASk]")]
          public void WlanSenseFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
          {
              bTrigArmedOnLastCommand = false;

              // When the check fails, no instrument frequency, stored value or band is updated.
              if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, frequencies.Length, "QCOM:WLAN:SENSe:FREQuency[:CENTer][:PMASk]"))
              {
                  // This one is an InstIo object (not an instrument) because there is no SetFrequency.
                  int idx = 0;
                  // This uses an InstIo rather than an instrument because there is no
                  // SetFrequency. Both this loop and the next keep a running index, so value i
                  // pairs with the i-th selected port. Only the instrument setting is scaled by
                  // freqUnitsMultiplier.
                  foreach (InstIo instIo in m_wlanSensePorts[pmasIndex].MaskInsts(dut_port_mask))
                      instIo.SenseSettings.Frequency = freqUnitsMultiplier * frequencies[idx++];

                  idx = 0;
                  foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
                  {
                      // The stored copy is the raw input, and the band tests below compare that
                      // raw value against thresholds such as 3.0E9.
                      m_senseCenterFreq[idx] = frequencies[idx];

                      // Bands: below 3.0E9 is 2.4 GHz; above 3.0E9 and below 5.945E9 is 5 GHz;
                      // from 5.945E9 up to but not including 8E9 is 6 GHz. Exactly 3.0E9, or 8E9
                      // and above, matches no branch and leaves the band as it was. For example,
                      // 2.412E9 takes the second branch and 5.945E9 the third.
                      if ((m_senseCenterFreq[idx] > 3.0E9) && (m_senseCenterFreq[idx] < 5.945E9))
                      {
                          // Every port writes slot 0 of the band array, so with several ports the
                          // last one in mask order decides the band.
                          m_WlanFreqChannelBand[0] = WlanFreqChannelBand.WlanFreqChannelBand_5GHz;
                      }
                      else if (m_senseCenterFreq[idx] < 3.0E9)
                      {
                          m_WlanFreqChannelBand[0] = WlanFreqChannelBand.WlanFreqChannelBand_2P4GHz;
                      }
                      else if ((m_senseCenterFreq[idx] >= 5.945E9) && (m_senseCenterFreq[idx] < 8E9))
                      {
                          m_WlanFreqChannelBand[0] = WlanFreqChannelBand.WlanFreqChannelBand_6GHz;
                      }
                      idx += 1;
                  }
              }
          }
     #endregion  
      #region sense code
      /// <summary>
      /// Stores the analysis bandwidth per port and switches the sense method to the
      /// parameter-standard mode.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency:BANDwidth[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency:BANDwidth:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency:BWIDth[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:FREQuency:BWIDth:PMASk")]
      public void WLanSenseFrequencyBandwith(string fullText, int pmasIndex, int dut_port_mask, double[] freqBw)
      {
         // On PXA the requested mask is replaced by 0x01, so the check and the loop see exactly
         // one port whatever mask was sent.
         if (m_model == InstrumentModel.PXA)
         {
            dut_port_mask = 0x01;       // This value is the either the SIGAN port or the DUT port for PXA or MXIVSA.
         }

         bTrigArmedOnLastCommand = false;
         // The method is switched before the check, so it changes even when the mask or count is
         // rejected.
         m_wlanWlanSenseMethod = WlanSenseMethod.ParamStd;              

         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, freqBw.Length, "QCOM:WLAN:SENSe:FREQuency:BWIDth[:PMASk]"))
         {
            int idx = 0;
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               // Values are stored unscaled. The tone plan handler later compares slot 0 exactly
               // against 80e6.
               m_senseFreqBw[idx] = freqBw[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Sets the reference level on each selected instrument. Unlike frequency and dwell, no unit
      /// multiplier is applied and no per-port copy is kept.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:REFerence:LEVel[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence[:PORT]"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:POWer:REFerence[:PORT]"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:POWer:REFerence"), InterceptAttribute(@"QCOM:WLAN:SENSe:REFerence:LEVel[:PORT]"), InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence[:LEVel][:PORT]"), InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence[:LEVel]:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:POWer:REFerence[:LEVel][:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:REFerence:LEVel:PMASk")]
      public void WlanSenseReferenceLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, levels.Length, "QCOM:WLAN:SENSe:POWer:REFerence[:PMASk]"))
            foreach (InstIo instIo in m_wlanSensePorts[pmasIndex].MaskInsts(dut_port_mask))
               instIo.SenseSettings.ReferenceLevel = levels[idx++];
      }
      /// <summary>
      /// Sets the trigger level both on each selected instrument and in m_senseTrigLevel, with the
      /// same port-order pairing in both loops.
      /// </summary>
      [InterceptAttribute("QCOM:WLAN:SENSe:TRIGger:LEVel[:PORT]"), InterceptAttribute("QCOM:WLAN:SENSe[:FBWidth]:TRIGger:LEVel"), InterceptAttribute(@"QCOM:WLAN:SENSe:TRIGger:LEVel[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:TRIGger:LEVel:PMASk")]
      public void WlanSenseTriggerLevel(string fullText, int pmasIndex, int dut_port_mask, double[] levels)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, levels.Length, "QCOM:WLAN:SENSe:TRIGger:LEVel[:PMASk]"))
         {
            foreach (InstIo instIo in m_wlanSensePorts[pmasIndex].MaskInsts(dut_port_mask))
               instIo.SenseSettings.TriggerLevel = levels[idx++];

            int j = 0;
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseTrigLevel[j] = levels[j];
               j += 1;
            }
         }
      }
      /// <summary>
      /// Sets capture dwell time per selected instrument, scaled by timeUnitsMultiplier. No
      /// per-port copy is kept.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:DWELl[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:DWELl:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:DWELl[:PORT]")]
      public void WlanSenseDwell(string fullText, int pmasIndex, int dut_port_mask, double[] capture_times)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, capture_times.Length, "QCOM:WLAN:SENSe:DWELl[:PMASk]"))
            foreach (InstIo instIo in m_wlanSensePorts[pmasIndex].MaskInsts(dut_port_mask))
               instIo.SenseSettings.DwellTime = timeUnitsMultiplier * capture_times[idx++];
      }
      /// <summary>
      /// Only records the average count per port in m_senseAverageCount. Nothing is pushed to an
      /// instrument here.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:AVERage:COUNt:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:AVERage:COUNt[:PMASk]")]
      public void WlanSenseAverageCount(string fullText, int pmasIndex, int dut_port_mask, int[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:AVERage:COUNt[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseAverageCount[idx] = parms[idx];
               idx += 1;
            }
         }                 
      }
      /// <summary>
      /// Records the link direction per port. Slot 0 is read by WlanSensePPDU, so the link must be
      /// set before the PPDU for it to affect auto sense.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:LINK:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:LINK[:PMASk]")]
      public void WlanSenseLink(string fullText, int pmasIndex, int dut_port_mask, string[] link)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, link.Length, "QCOM:WLAN:SENSe:LINK[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseLink[idx] = link[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores spatial stream counts per port, with the same PXA single-port override as the
      /// bandwidth handler.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:NSS:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:NSS[:PMASk]")]
      public void WLanSenseNSS(string fullText, int pmasIndex, int dut_port_mask, int[] nss)
      {
         if (m_model == InstrumentModel.PXA)
         {
            dut_port_mask = 0x01;       // This value is the either the SIGAN port or the DUT port for PXA or MXIVSA.
         }

         bTrigArmedOnLastCommand = false;

         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, nss.Length, "QCOM:WLAN:SENSe[:FBWidth]:NSS[:PMASk]"))
         {
            int idx = 0;
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseNSS[idx] = nss[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores the FEC type strings per port as sent, without mapping.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:FEC[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:FEC:PMASk")]
      public void WlanSenseFec(string fullText, int pmasIndex, int dut_port_mask, string[] fec)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, fec.Length, "QCOM:WLAN:SENSe:FEC[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseFecTypes[idx] = fec[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores the guard interval per port as sent, without scaling.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:GINTerval:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:GINTerval[:PMASk]")]
      public void WlanSenseGInterval(string fullText, int pmasIndex, int dut_port_mask, double[] gInterval)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, gInterval.Length, "QCOM:WLAN:SENSe:GINTerval[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseGInterval[idx] = gInterval[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores the LTF type per port.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:LTFType[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:LTFType:PMASk")]
      public void WlanSenseLTFType(string fullText, int pmasIndex, int dut_port_mask, int[] LTFType)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, LTFType.Length, "QCOM:WLAN:SENSe:LTFType[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseLTFType[idx] = LTFType[idx];
               idx += 1;
               // The flag is raised only when at least one port was processed; a rejected check or
               // empty mask leaves it untouched.
               newltfTestNode = true;
            }
         }
      }

      /// <summary>
      /// Stores the MCS index per port.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:MCS:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:MCS[:PMASk]")]
      public void WlanSenseMCS(string fullText, int pmasIndex, int dut_port_mask, int[] mcs)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, mcs.Length, "QCOM:WLAN:SENSe:MCS[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseMCS[idx] = mcs[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores the DCM setting per port, normalising numeric flags to words.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:DCM[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:DCM:PMASk")]
      public void WlanSenseDCM(string fullText, int pmasIndex, int dut_port_mask, string[] dcm)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, dcm.Length, "QCOM:WLAN:SENSe:DCM[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               // "0" becomes "OFF" and "1" becomes "ON"; any other text, such as "ON" itself, is
               // stored unchanged.
               if (dcm[idx] == "0")
               {
                  m_senseDCM[idx] = "OFF";
               }
               else if (dcm[idx] == "1")
               {
                  m_senseDCM[idx] = "ON";
               }
               else
               {
                  m_senseDCM[idx] = dcm[idx];
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Accepts STBC so the command is consumed and clears the trigger-armed flag; the values are
      /// not stored.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:STBC:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:STBC[:PMASk]")]
      public void WlanSenseSTBC(string fullText, int pmasIndex, int dut_port_mask, string[] dcm)
      {
         bTrigArmedOnLastCommand = false;
      }
      /// <summary>
      /// Stores the PPDU type per port and then recomputes OFDMA auto sense from it.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:PPDU:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:PPDU[:PMASk]")]
      public void WlanSensePPDU(string fullText, int pmasIndex, int dut_port_mask, string[] ppdu)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, ppdu.Length, "QCOM:WLAN:SENSe:PPDU[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_sensePPDU[idx] = ppdu[idx];
               idx += 1;
            }
         }

         // This runs whether or not the check passed and looks only at slot 0. "TB" turns auto
         // sense off regardless of link, and "MU" turns it off only with link "UP". For example,
         // "MU" with link "DOWN" or "SU" with any link sets it to 1.
         if (((m_sensePPDU[0] == "MU") && (m_senseLink[0] == "UP")) ||
            (m_sensePPDU[0] == "TB"))
            m_wlanOfdmaAutoSense = 0;          // Auto sense off
         else
            m_wlanOfdmaAutoSense = 1;          // Auto sense on
      }
      /// <summary>
      /// Selects the DSSS EVM standard. This handler decodes dut_port_mask itself instead of
      /// calling IsMaskAndValuesOk.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:EVM:DMM[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:EVM:DMM:PMASk")]
      public void WLanSenseEvmDsssMeasMethod(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int portNum = 0x01;
         int idx = 0;
         // The mask is shifted right until it is zero, so mask 0x05 visits bits 0 and 2 and runs
         // the switch twice. Because the result is one shared field, the last mapping wins.
         for (; dut_port_mask > 0; dut_port_mask >>= 1, portNum += 1)
         {
            if ((dut_port_mask & 0x01) > 0)
            {
               // The input is trimmed and upper-cased first, so " std07 " selects "2007". Anything
               // else is reported as invalid character data and leaves the standard unchanged.
               switch (parms[idx].Trim().ToUpper())
               {
                  case @"STD99":
                     m_wlan11bEvmStandard = "1999";
                     break;
                  case @"STD07":
                     m_wlan11bEvmStandard = "2007";
                     break;
                  case @"STD16":
                     m_wlan11bEvmStandard = "2016";
                     break;

                  default: m_wlanScpiErrors.PushErrorInvalidCharData("QCOM:WLAN:SENSe:EVM:DSSS " + parms[idx]); break;
               }
            }
         }
      }
      /// <summary>
      /// Stores the OFDM channel estimation method per port and turns off the full frequency sync
      /// setting.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:EVM:OCEM[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:EVM:OCEM:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:EVM:OCEM[:PMASk]")]
      public void WLanSenseEvmOfdmChannelEstimation(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:EVM:OCEM[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_wlanEvmChanEstMethod[idx] = parms[idx];
               idx += 1;
            }
         }
         // The frequency sync flag is cleared and logged on every call, even when the mask or
         // count was rejected.
         m_wlanevmFreqSync_setting_active = false;
         Output.Log("Information", "", "m_wlanevmFreqSync_setting_active = false", "");
      }
      /// <summary>
      /// Maps the CFO estimation method per port to a short code and turns off the full frequency
      /// sync setting.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe[:FBWidth]:CFO:OEM[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:CFO:OEM:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:CFO:OEM[:PMASk]")]
      public void WlanSenseCFOMethod(string fullText, int pmasIndex, int dut_port_mask, string[] methods)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, methods.Length, "QCOM:WLAN:SENSe:CFO:OEM[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               // "PRE" is tested first, so text containing both PRE and FULL maps to "PRE". Text
               // with neither pushes error 701, leaves that port's entry unchanged, and still
               // advances to the next value.
               if (methods[idx].Contains(@"PRE"))
               {
                  m_wlanCFOMethod[idx] = "PRE";
               }
               else if (methods[idx].Contains(@"FULL"))
               {
                  m_wlanCFOMethod[idx] = "PPD";
               }
               else
               {
                  m_wlanScpiErrors.PushError("701 - QCOM:WLAN:SENSe:CFO:OEM - Incorrect CFO OFDM method configuration");
               }
               idx += 1;
            }
         }
         // As with channel estimation, this is cleared on every call, whether or not any method
         // was accepted.
         m_wlanevmFreqSync_setting_active = false;          // Stop the Full CFO
         Output.Log("Information", "", "m_wlanevmFreqSync_setting_active = false", "");
      }
      /// <summary>
      /// Stores the spectral mask power class per port as sent.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:SMASk:CLASs[:PMASk]")]
      public void WlanSenseSpectralMaskClass(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:SMASk:CLASs[:PMASk]"))
         {
            foreach (int j in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_sensePowerClass[idx] = parms[idx];
               idx += 1;
            }
         }
      }
      #region OFDMA Sense SCPI
      /// <summary>
      /// Sets the resource-unit tone plan per port. It first merges paired inputs for 80 MHz-split
      /// ports. Then, for each port, it derives the RU count and compression, initialises the
      /// per-RU fields, and rebuilds the OFDMA result array.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUTPlan:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUTPlan[:PMASk]")]
      public void WlanSenseResourceUnitTonePlan(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
      {
         bTrigArmedOnLastCommand = false;
         // The total is rebuilt from zero, so it reflects only the ports processed by this call.
         m_senseRUCountAllChains = 0;                                // Reset each time we call this function

         int idx = 0;
         int cutter = 0;
         int j = 0;
         // Arrays are reference types, so invalueConvert is the same array as parms, and merged
         // values overwrite the input in place.
         string[] invalueConvert = parms;
         // The count check comes before merging and sees the input length, not the number of
         // merged values.
         if (IsMaskAndValuesOk(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUTPlan[:PMASk]"))
         {
            // This pass walks every port in ActiveMask, not just dut_port_mask. cutter is the
            // output slot, and j counts the extra inputs already consumed by earlier paired ports.
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(m_wlanSensePorts[pmasIndex].ActiveMask))
            {
               // For an AXOFDMAT80 port, two inputs are joined. For example, 'a' and 'b' at slots
               // 0 and 1 lose their quotes and become 'a-b' in slot 0, and j rises so the next
               // port reads one slot further on.
               if (m_wlanSenseStd[cutter] == "AXOFDMAT80")
               {
                  parms[cutter + j] = parms[cutter + j].Replace("'", "");
                  parms[cutter + j + 1] = parms[cutter + j + 1].Replace("'", "");
                  invalueConvert[cutter] = "'" + parms[cutter + j] + "-" + parms[cutter + j + 1] + "'";
                  j = j + 1;
               }
               else
               {
                  invalueConvert[cutter] = parms[cutter + j];
               }
               cutter = cutter + 1;
            }
            parms = invalueConvert;

            // The second pass uses dut_port_mask, and reads the merged values in slot order.
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               m_senseRUTonePlan[idx] = parms[idx];

               // CalculateResourceUnitsCount also fills this port's m_senseCompression entry
               // through the ref argument. The count then sizes the per-RU fields through
               // InitializeSenseRUVariables.
               m_senseRUCount[idx] = CalculateResourceUnitsCount(m_senseRUTonePlan[idx], ref m_senseCompression[idx]);
               InitializeSenseRUVariables(idx, m_senseRUCount[idx]);

               // With slot 0 bandwidth exactly 80e6, one extra result slot is allocated. For
               // example, 4 RUs give 5 TxModResults entries instead of 4.
               if (m_senseFreqBw[0] == 80e6)
               {
                  m_OFDMA_txModResults = new TxModResults[m_senseRUCount[idx] + 1];
               }
               else
               {
                  m_OFDMA_txModResults = new TxModResults[m_senseRUCount[idx]];
               }
               // The result array is replaced for each port, so after the loop its size follows
               // the last port's RU count. Each entry is created and reset before use.
               for (int index = 0; index < m_OFDMA_txModResults.Count(); index++)
               {
                  m_OFDMA_txModResults[index] = new TxModResults();
                  m_OFDMA_txModResults[index].Reset();
               }

               // The total adds every port's count. For example, 4 and 2 RUs on two ports give 6.
               m_senseRUCountAllChains += m_senseRUCount[idx];
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU spatial stream counts. For each selected port it allocates a fresh array
      /// sized by that port's m_senseRUCount and fills it from parms.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:NSS[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:NSS:PMASk")]
      public void WlanSenseResourceUnitNSS(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:NSS[:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               // The input position resets for each port, so every port reads from the start of
               // parms. With 4 RUs on two ports, both get parms[0] through parms[3].
               inputValuesCount = 0;
               m_senseRUNSS[idx] = new int[m_senseRUCount[idx]];
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUNSS[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU FEC types. Unlike the NSS handler, it writes into the existing per-port
      /// arrays, which need at least m_senseRUCount[idx] entries.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:FEC[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:FEC:PMASk")]
      public void WlanSenseResourceUnitFEC(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:FEC[:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               // The reset here means each port copies the same leading values of parms, as in the
               // NSS handler.
               inputValuesCount = 0;
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUFEC[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU MCS values into the existing per-port arrays, taking m_senseRUCount[idx]
      /// values from the start of parms for each port.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:MCS[:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:MCS:PMASk")]
      public void WlanSenseResourceUnitMCS(string fullText, int pmasIndex, int dut_port_mask, int ruCount, int[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:MCS[:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               inputValuesCount = 0;
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUMCS[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU DCM strings as sent; unlike the per-port DCM handler, "0" and "1" are not
      /// mapped to words.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:DCM:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:DCM[:PMASk]")]
      public void WlanSenseResourceUnitDCM(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:DCM[:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               inputValuesCount = 0;
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUDCM[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU power boost levels unscaled, using the same count-driven copy from the start
      /// of parms for each port.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:POWer:BOOSt[:LEVel][:PMASk]"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:POWer:BOOSt[:LEVel]:PMASk")]
      public void WlanSenseResourceUnitPowerBoost(string fullText, int pmasIndex, int dut_port_mask, int ruCount, double[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:POWer:BOOSt[:LEVel][:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               inputValuesCount = 0;
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUPowerBoost[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      /// <summary>
      /// Stores per-RU MAC address strings as sent, using the same count-driven copy from the start
      /// of parms for each port.
      /// </summary>
      [InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:MACAdress:PMASk"), InterceptAttribute(@"QCOM:WLAN:SENSe:RUNit:MACAdress[:PMASk]")]
      public void WlanSenseResourceUnitMacAddress(string fullText, int pmasIndex, int dut_port_mask, int ruCount, string[] parms)
      {
         bTrigArmedOnLastCommand = false;

         int idx = 0;
         int inputValuesCount = 0;
         if (IsMaskAndRUValuesOk_Sense(m_wlanSensePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SENSe:RUNit:MACAdress[:PMASk]"))
         {
            foreach (int portNum in m_wlanSensePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
            {
               inputValuesCount = 0;
               for (int ruidx = 0; ruidx < m_senseRUCount[idx]; ruidx++)
               {
                  m_senseRUMacAddress[idx][ruidx] = parms[inputValuesCount];
                  inputValuesCount += 1;
               }
               idx += 1;
            }
         }
      }
      #endregion  
      #endregion
   }
}
