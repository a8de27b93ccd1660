/*
 * Handles intercepted Zigbee sweep queries and correction commands. The count query returns the
 * first stored repeat count. The completion query marks the source list armed, blocks for two
 * seconds and returns ZigbeeOpc's result. The two correction commands send a correction-set on/off
 * write to every active instrument of the source or sense port at index 1.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Agilent.Interceptor.Framework;


namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        [InterceptAttribute("QCOM:ZIGBee:SOURce:SWEep:COUNt:PMASk?")]
        [InterceptAttribute("QCOM:ZIGBee:SOURce:SWEep:COUNt[:PMASk]?")]
        public int ZigbeeSourceSweepCountQuery() {
            bTrigArmedOnLastCommand = false;
            // Only index 0 of the repeat counts is reported.
            return m_zigbeeRepeatCount[0];
        }
        //"QCOM:ZIGBee:SOURce:COMPleted[:PMASk]?"      WAIT and return result
        [InterceptAttribute("QCOM:ZIGBee:SOURce:COMPleted:PMASk?")]
        [InterceptAttribute("QCOM:ZIGBee:SOURce:COMPleted[:PMASk]?")]
        public int ZigbeeSourceSweepCount(String fullText, int pmasIndex, int dut_port_mask) {
            bTrigArmedOnLastCommand = false;
            // The armed flag is set before the wait, so ZigbeeOpc runs with it already true.
            bIsSourceListArmed = true;
            Thread.Sleep(2000);
            return ZigbeeOpc();
        }

        [InterceptAttribute("KS:ZIGBee:SOURce:CORR:ALL")]
        public void KSZigbeeSourceCorrCsetAllOper(String fullText, String operation) {
            foreach(InstIo io in m_zigbeeSourcePorts[1].ActiveInsts) {
                // Matching ignores case, so "on" sends ON, while "OFF" or any other text sends
                // OFF.
                if(operation.ToUpper() == "ON") {
                    io.Write(":CORR:CSET:ALL ON");
                } else {
                    io.Write(":CORR:CSET:ALL OFF");
                }
            }
        }

        [InterceptAttribute("KS:ZIGBee:SENSe:CORR:ALL")]
        public void KSZigbeeSenseCorrCsetAllOper(String fullText, String operation) {
            foreach (InstIo io in m_zigbeeSensePorts[1].ActiveInsts) {
                if (operation.ToUpper() == "ON") {
                    io.Write(":CORR:CSET:ALL ON");
                } else {
                    io.Write(":CORR:CSET:ALL OFF");
                }
            }
        }
    }
}
