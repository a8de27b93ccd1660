/*
 * Stores the per-segment settings of a Bluetooth sense list, one intercepted command per setting.
 * Each handler rebuilds its whole array from its own arguments, so a segment's settings are the
 * entries at the same index across the separate arrays. Array lengths come from each command's
 * arguments, independently of the stored segment count. Boolean lists report each unparsable value
 * and keep going, while numeric lists stop at the first bad value and report its index. Times are
 * scaled by bt_timeUnitsMultiplier and frequencies by bt_freqUnitsMultiplier as they are stored;
 * levels and counts are kept as given.
 */
using System;
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio
    {
        /// <summary>
        /// The count is stored as given. None of the list setters in this file sizes its array from
        /// it.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:COUNt")]
        public void BtSenseListCount(int count)
        {
            bTrigArmedOnLastCommand = false;
            m_btSenseListSegmentCount = count;
        }


        /// <summary>
        /// Copies the values into a freshly allocated array, so later changes to the caller's array
        /// do not reach m_btSenseListSegmentOperation.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:OPERation")]
        public void BtSenseListOperation(int[] values)
        {
            bTrigArmedOnLastCommand = false;
            int i = values.Length;
            m_btSenseListSegmentOperation = new int[i];
            for (int k = 0; k < i; k++)
            {
                m_btSenseListSegmentOperation[k] = values[k];
            }
            return;
        }

        /// <summary>
        /// Stores each segment's DUT port mask. It also records how
        /// many ports each segment uses and the total number across all segments. Unlike the other
        /// setters, it leaves bTrigArmedOnLastCommand unchanged.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:PMASk")]
        public void BtSenseListPort(int[] dut_port_masks)
        {
            var rfios = new int[dut_port_masks.Length];
            m_btSenseListSegmentPortMask = new int[dut_port_masks.Length];
            m_btSenseListSegmentPortCount = new int[dut_port_masks.Length];
            // Reset before summing, so a repeated command replaces the total instead of adding to
            // the previous one.
            m_btSenseListFullCount = 0;
            for (int i = 0; i < dut_port_masks.Length; i++)
            {
                rfios[i] = dut_port_masks[i];
                m_btSenseListSegmentPortMask[i] = rfios[i];
                m_btSenseListSegmentPortCount[i] = Num1sInMask(rfios[i]);
                // The total is the sum of the Num1sInMask results over all segments. For example,
                // per-segment values 2 and 1 give 3.
                m_btSenseListFullCount = m_btSenseListFullCount + Num1sInMask(rfios[i]);
            }
            return;
        }

        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:MODulation")]
        public void BtSenseListConfModulation(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;

            int count = parms.Length;
            // The array is sized to parms before parsing, and Str2Bool writes into each slot by
            // reference. A value it rejects is reported as out of range together with its text,
            // and the loop continues, so later entries are still stored.
            m_btSenseListConfModulation = new bool[count];
            foreach (var v in parms)
            {
                if (Str2Bool(v, ref m_btSenseListConfModulation[i]) == false)
                {
                    m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:MODulation " + v);
                }
                i++;
            }
        }


        /// <summary>
        /// Same per-value parse and error report as the modulation flags, applied to the power
        /// flags.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:POWer")]
        public void BtSenseListConfPower(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int count = parms.Length;
            m_btSenseListConfPower = new bool[count];
            foreach (var v in parms)
            {
                if (Str2Bool(v, ref m_btSenseListConfPower[i]) == false)
                {
                    m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:POWer " + v);
                }
                i++;
            }
        }

        /// <summary>
        /// Same per-value parse and error report, applied to the SMASk flags.
        /// </summary>
        [Intercept("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:SMASk")]
        public void BtSenseListConfSMask(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int i = 0;
            int count = parms.Length;
            m_btSenseListConfSmask = new bool[count];
            foreach (var v in parms)
            {
                if (Str2Bool(v, ref m_btSenseListConfSmask[i]) == false)
                {
                    m_btScpiErrors.PushErrorDataOutOfRange("QCOM:BT:SENSe:LIST:SEGMent:CONFigure:SMASk " + v);
                }
                i++;
            }
        }

        /// <summary>
        /// Expects name/count pairs: ["A","2","B","4"] gives names A and B with stream counts 2 and
        /// 4. A non-numeric count reports its position in parms. For example, ["A","2","B","x"]
        /// stores A/2 and the name B, then reports index 3.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:PARameters")]
        public void BtSenseListParameters(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int cnt = parms.Length / 2;
            m_btSenseListParameter = new string[cnt];
            m_btSenseListStreamCount = new int[cnt];
            int index = 0;

            try
            {
                // With an odd length, cnt rounds down and the leftover element makes this
                // difference 1. The throw then stores nothing, leaves both new arrays at their
                // defaults and reports index 0.
                if (parms.Length - (2 * cnt) > 0) //force error
                {
                    throw new Exception();
                }

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListParameter[i] = parms[index];
                    index++;
                    m_btSenseListStreamCount[i] = int.Parse(parms[index]);
                    index++;

                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:PARameters at index " + index.ToString());
            }
        }

        /// <summary>
        /// Durations are scaled by bt_timeUnitsMultiplier as they are stored. On a parse failure the
        /// values before index are kept and the rest stay 0.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:DURation")]
        public void BtSenseListDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                // parms.Length is read inside the try, so a null argument is reported as index 0
                // instead of escaping the handler.
                int cnt = parms.Length;
                m_btSenseListDuration = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListDuration[i] = double.Parse(parms[i]) * bt_timeUnitsMultiplier;
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:DURation at index " + index.ToString());
            }


        }

        /// <summary>
        /// Follows the duration pattern: each value is parsed and scaled by bt_timeUnitsMultiplier,
        /// and index names the first bad entry. For example, ["1","x"] stores one scaled value,
        /// leaves the second at 0 and reports index 1.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:MOFFset")]
        public void BtSenseListMOffset(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListMOffset = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListMOffset[i] = double.Parse(parms[i]) * bt_timeUnitsMultiplier;
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:MOFFset at index " + index.ToString());
            }

        }

        /// <summary>
        /// Scaled by the time multiplier, the same as MOffset.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:MDURation")]
        public void BtSenseListMDuration(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListMDuration = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListMDuration[i] = double.Parse(parms[i]) * bt_timeUnitsMultiplier;
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:MDURation at index " + index.ToString());
            }

        }

        /// <summary>
        /// Frequencies use bt_freqUnitsMultiplier instead of the time multiplier. The error text
        /// names the command without its optional [:CENTer] node.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:FREQuency[:CENTer]")]
        public void BtSenseListFrequency(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListFrequency = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListFrequency[i] = double.Parse(parms[i]) * bt_freqUnitsMultiplier;
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:FREQuency at index " + index.ToString());
            }

        }

        /// <summary>
        /// Reference levels are stored unscaled, and so are the trigger levels below.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:POWer:REFerence[:LEVel]")]
        public void BtSenseListRefLevel(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListRefLevel = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListRefLevel[i] = double.Parse(parms[i]);
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:POWer:REFerence[:LEVel] at index " + index.ToString());
            }

        }

        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:TRIGger:LEVel")]
        public void BtSenseListTriggerLevel(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListTriggerLevel = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListTriggerLevel[i] = double.Parse(parms[i]);
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:TRIGger:LEVel at index " + index.ToString());
            }
        }

        /// <summary>
        /// Trigger offsets are scaled by the time multiplier, the same as durations.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:TRIGger:OFFSet")]
        public void BtSenseListTriggerOffset(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListTriggerOffset = new double[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListTriggerOffset[i] = double.Parse(parms[i]) * bt_timeUnitsMultiplier;
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:TRIGger:OFFset at index " + index.ToString());
            }
        }

        /// <summary>
        /// Counts are parsed as integers, so a decimal entry such as "2.5" fails and is reported
        /// with its index. Zero is kept as zero here, unlike the per-port average-count setter,
        /// which stores 0 as 1.
        /// </summary>
        [Intercept(":QCOM:BT:SENSe:LIST:SEGMent:AVERage:COUNt")]
        public void BtSenseListAverageCount(string[] parms)
        {
            bTrigArmedOnLastCommand = false;
            int index = 0;

            try
            {

                int cnt = parms.Length;
                m_btSenseListAverageCount = new int[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    m_btSenseListAverageCount[i] = int.Parse(parms[i]);
                    index++;
                }

            }
            catch
            {
                m_btScpiErrors.PushErrorInvalidStringData(":QCOM:BT:SENSe:LIST:SEGMent:AVERage:COUNt at index " + index.ToString());
            }

        }
    }


}
