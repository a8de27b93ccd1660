using Agilent.Interceptor.Framework;
using System;
using System.Threading;
using System.Timers;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Handles the dual phase query: the master reading comes first, then the slave reading,
        /// joined by ", " into one comma-separated list.
        /// </summary>
        [Intercept(@"QCOM:APVT:DUAL:MEAS:PHAS?")]

        public String APvTMeasPhaseDual()
        {
           
            bTrigArmedOnLastCommand = false;
            string retMaster = m_exmInsts.Inst(ExmInstruments.Source.Master).Query("FETCh:PAVT2?");
            string retSlave = m_exmInsts.Inst(ExmInstruments.Source.Slave).Query("FETCh:PAVT2?");
                string retFinal = retMaster + ", " + retSlave;
                return retFinal;

        }

        [Intercept(@"QCOM:APVT:SNGL:MEAS:AMP?")]

        public String APvTMeasAmplSingle()
        {
            
            bTrigArmedOnLastCommand = false;
            string retMaster = m_exmInsts.Inst(ExmInstruments.Source.Master).Query("FETCh:PAVT3?");
            
         
            return retMaster;
 
        }

        [Intercept(@"QCOM:APVT:DUAL:MEAS:AMP?")]

        public String APvTMeasAmplDual()
        {
                    
            bTrigArmedOnLastCommand = false;
            string retMaster = m_exmInsts.Inst(ExmInstruments.Source.Master).Query("FETCh:PAVT3?");
            string retSlave = m_exmInsts.Inst(ExmInstruments.Source.Slave).Query("FETCh:PAVT3?");
                string retFinal = retMaster + ", " + retSlave;
                return retFinal;
        }

        /// <summary>
        /// Start times are cumulative. The first segment always starts at "0". Each later start
        /// time is the running sum of the lengths before it. For example, lengths 0.5 and 0.25 at
        /// indexes 1 and 2 with a count of 3 give "0, 0.5, 0.75".
        /// </summary>
        [Intercept(@"QCOM:APVT:SNGL:MEAS:TIME?")]

        public String APvTMeasStartTimeSingle()
        {
            
            bTrigArmedOnLastCommand = false;
            string ret = "0";

            // The times reported back to QuickCal is the time that the measurement started, in seconds
            
            double timeSum = 0;

            // the user readable segment list number also includes SS SubSlot
            for (int i = 1; i < apvtSegmentListCount; i++)
            {
                // the length has to be incremented with previous list values
                timeSum = timeSum + apvtSegmentLengthList[i];

                ret = ret + ", " + timeSum;
            }
    
            return ret;

        }

        [Intercept(@"QCOM:APVT:DUAL:MEAS:TIME?")]

        public String APvTMeasStartTimeDual()
        {
           
            bTrigArmedOnLastCommand = false;
            string ret = "0";

            // The times reported back to QuickCal is the time that the measurement started, in seconds
            
            double timeSum = 0;

            // the user readable segment list number also includes SS SubSlot
            for (int i = 1; i < apvtSegmentListCount; i++)
            {
                // the length has to be incremented with previous list values
                timeSum = timeSum + apvtSegmentLengthList[i];

                ret = ret + ", " + timeSum;
            }

            // Timing is always the same for Dual, so just add it twice.
            string retFinal = ret + ", " + ret;
            
            return retFinal;

        }

        /// <summary>
        /// Only AUTO, MANUAL or MAN are accepted, in any letter case, and both manual spellings are
        /// stored as "MAN". Any other value leaves the stored mode unchanged.
        /// </summary>
        [Intercept(@"QCOM:SOURce:POWer:ATTenuation:MODE")]

        public void sourcePowerAttenMode(String mode)
        {

            bTrigArmedOnLastCommand = false;
            
            if (mode.ToUpper() == "AUTO")
            {
                this.SourcePowerAttenMode = "AUTO";
            }
            else if (mode.ToUpper() == "MANUAL" || mode.ToUpper() == "MAN")
            {
                this.SourcePowerAttenMode = "MAN";
            }
        }

        [Intercept(@"QCOM:SOURce:POWer:ATTenuation:MODE?")]

        public String sourcePowerAttenMode()
        {
            bTrigArmedOnLastCommand = false;
            return this.SourcePowerAttenMode;
        }

        [Intercept(@"QCOM:FETCH:SENSe:IQ:FORMat")]

        public void FetchIQFormat(int format)
        {
            this.IQFormat = format;
        }


        [Intercept(@"QCOM:SENSe:FEED:PORT")]
        public void senseFeedPort(int[] indexes)
        {
            bTrigArmedOnLastCommand = false;
            // Only the second index picks the analyzer port. The first index is accepted but not
            // used. Any count other than two throws.
            if (indexes.Length == 2)
            {
                // When using EXTC the MPAD is separate from the SSA and requires a different command.
                if (m_model == InstrumentModel.EXTC)
                {
                    xSA.Write("MPAD:PORT:INP " + getPortName(indexes[1], false));
                }
                else if (m_model == InstrumentModel.X3U)
                {
                    xSA.Write("FEED:RF:PORT " + getPortName(indexes[1], false));
                }
                else
                {
                    xSA.Write("FEED:RF:PORT " + getPortName(indexes[1], false));
                }
            }
            else
                throw new ArgumentException("Expected 2 arguments.");
        }
               
        /// <summary>
        /// Initiate a factory calibration
        /// </summary>
        [Intercept(@"CAL:ALL")]
        public void CalAll()
        {
            // On EXM the alignment flag is set without a timer. In that case nothing shown here
            // ever clears it.
            if (m_model == InstrumentModel.EXM)
            {
                xSA.Write("CAL:NPEN");
            }
            else
            {
                xSA.Write("CAL:ALL");

                // A new timer is created on every call, and it clears the in-progress flag about
                // 40 s later. Calling again before then replaces the reference, so the earlier
                // timer's handler then acts on the newer timer.
                AlignmentTimer = new System.Timers.Timer();
                AlignmentTimer.Elapsed += AlignmentTimer_Elapsed;
                AlignmentTimer.Interval = 40000;  // in milliseconds
                AlignmentTimer.Enabled = true;
            }

            bAlignmentInProgress = true;
        }

        /// <summary>
        /// Timer event handler used to simulate a delay in calibration
        /// </summary>
        private void AlignmentTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            bAlignmentInProgress = false;
            AlignmentTimer.Elapsed -= AlignmentTimer_Elapsed;
            AlignmentTimer.Enabled = false;
            AlignmentTimer.Dispose();
            AlignmentTimer = null;
        }


        /// <summary>
        /// Timer event handler used to simulate a delay in switching modes
        /// </summary>
        private void ModeSwitchTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            bModeSwitchInProgress = false;
            ModeSwitchTimer.Elapsed -= ModeSwitchTimer_Elapsed;
            ModeSwitchTimer.Enabled = false;
            ModeSwitchTimer.Dispose();
            ModeSwitchTimer = null;
        }
    }
}
