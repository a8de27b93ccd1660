/*
 * Holds the settings a WLAN waveform generator object uses: output and settings folders, payload
 * length, idle intervals, coding mode, chain and stream counts, guard interval, a frame-control
 * word and four MAC addresses. The frame-control word and each MAC address are kept twice, as a
 * hex string and as a number. The setters convert the string to the number, and the getters
 * rebuild the string from the number, so the number is what the object really holds. The
 * constructor fixes the thread culture, fills the numeric forms from the default strings and picks
 * a fallback output folder. It then sets the function on each signal-setup object before reading
 * the 11n setup from the MIMO one.
 */
using System;
using Agilent.Interceptor.Framework;
using System.IO;
using Platform.Ext;
using Agilent.SignalStudio;
using Agilent.SignalStudio.N7617;
using Agilent.SignalStudio.Wlan11ax;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        public partial class WlanWaveformGenerator
        {
            /// <summary>
            /// Field initializers have already run here, so the default MAC strings, the
            /// frame-control string and the folder paths are in place before the body reads them.
            /// </summary>
            public WlanWaveformGenerator()
            {
                //Change Culture to avoid the comma thousand seperators and English decimal
                //Fixed bug 47113                
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                // Fills myMacAddress_valAry from the four default strings; a string that is not 12
                // characters after FormatHex stores -1 instead of an address value.
                for (int i=0; i< myMacAddressAry.Length; i++)
                {
                    myMacAddress_valAry[i] = convertMacAddress(myMacAddressAry[i]);
                }
                myFrameControl_val = convertFrameControl(myFrameControl);
                // When the default D:\NVARB folder does not exist, the output folder becomes
                // C:\NVARB; the fallback folder's existence is not checked.
                if(!Directory.Exists(destinationDir))
                {
                    destinationDir = "C:\\NVARB";
                }
                _n7617_ax.SetWlan11axFunction(Mimo11axFunction.Mimo11ax);
                _n7617_ac.SetWlan11acFunction(Mimo11acFunction.Mimo11ac);
                _n7617Mimo_n.SetMimoFunction(MimoFunction.Mimo11n);
                // The 11n setup is taken from the MIMO object only after its function has been set
                // to 11n, so keep these two steps in this order.
                _n7617_n = _n7617Mimo_n.WaveformSetup;
            }

            private bool mySaveSettingEnable;
            private string myDestinationPath = "D:\\NVARB";
            private string mySettingFilePath = "C:\\Temp";
            public bool saveSettingEnable //if enable, the generator will save the waveform generated
            {
                get { return mySaveSettingEnable; }
                set { mySaveSettingEnable = value; }
            }
            public string destinationDir //users specify the directory to save the waveform
            {
                get { return myDestinationPath; }
                set { myDestinationPath = value; }
            }
            public string settingFilesDir //users specifiy the directory to retreive the waveform setting files
            {
                get { return mySettingFilePath; }
                set { mySettingFilePath = value; }
            }
            private int payloadDataLength = 16;
            public int dataLength
            {
                get { return payloadDataLength; }
                set { payloadDataLength = value; }
            }
            private int myLegacyIdleInterval_us = 100;
            public int legacyIdleInterval_us
            {
                get { return myLegacyIdleInterval_us; }
                set { myLegacyIdleInterval_us = value; }
            }
            private int myIdleInterval_us = 100;
            public int idleInterval_us
            {
                get { return myIdleInterval_us; }
                set { myIdleInterval_us = value; }
            }
            private string myFrameControl = "0800";
            public string frameControlStr
            {
                get 
                {
                    // Every read rebuilds the text from myFrameControl_val and writes it back into
                    // myFrameControl, so a read returns the hex form of the stored number rather
                    // than the exact text that was set.
                    myFrameControl = revertFrameControl(myFrameControl_val);
                    return myFrameControl;
                }
                set 
                {
                   // Both forms are updated together; text that is not 4 characters after
                   // FormatHex leaves myFrameControl_val at -1.
                   myFrameControl = value;
                   myFrameControl_val = convertFrameControl(myFrameControl);
                }
            }
            /// <summary>
            /// Default strings for the four addresses, indexed 0 to 3 by macAddress1 to
            /// macAddress4; the constructor loops over this array's length, so it has to stay as
            /// long as myMacAddress_valAry.
            /// </summary>
            private string[] myMacAddressAry = {"010000C0FFEE", "010000C0FFEE", "010000C0FFEE", "010000C0FFEE"};
            private long[] myMacAddress_valAry = new long[4];
            public string macAddress1
            {
                get
                {
                    // As with frameControlStr, the getter regenerates the string from the stored
                    // number; macAddress2 to macAddress4 do the same for indexes 1 to 3.
                    myMacAddressAry[0] = revertMacAddress(myMacAddress_valAry[0]);
                    return myMacAddressAry[0];
                }
                set
                {
                    myMacAddressAry[0] = value;
                    myMacAddress_valAry[0] = convertMacAddress(myMacAddressAry[0]);
                }
            }
            public string macAddress2
            {
                get
                {
                    myMacAddressAry[1] = revertMacAddress(myMacAddress_valAry[1]);
                    return myMacAddressAry[1];
                }
                set
                {
                    myMacAddressAry[1] = value;
                    myMacAddress_valAry[1] = convertMacAddress(myMacAddressAry[1]);
                }
            }
            public string macAddress3
            {
                get
                {
                    myMacAddressAry[2] = revertMacAddress(myMacAddress_valAry[2]);
                    return myMacAddressAry[2];
                }
                set
                {
                    myMacAddressAry[2] = value;
                    myMacAddress_valAry[2] = convertMacAddress(myMacAddressAry[2]);
                }
            }
            public string macAddress4
            {
                get
                {
                    myMacAddressAry[3] = revertMacAddress(myMacAddress_valAry[3]);
                    return myMacAddressAry[3];
                }
                set
                {
                    myMacAddressAry[3] = value;
                    myMacAddress_valAry[3] = convertMacAddress(myMacAddressAry[3]);
                }
            }
            /// <summary>
            /// Numeric form of the frame-control word; the constructor overwrites this initial
            /// value with the conversion of myFrameControl.
            /// </summary>
            private int myFrameControl_val = 2048;
            /// <summary>
            /// Turns a hex string into a 48-bit value: the text is normalised with FormatHex and
            /// rejected with -1 unless it is 12 characters (6 bytes); otherwise it becomes bytes,
            /// then 48 bits, and the bits are packed into a long.
            /// </summary>
            private long convertMacAddress(string MacAddress)
            {
                long MacAddrVal = 0;
                byte[] MacAddrByte = new byte[6];
                byte[] MacAddrBit = new byte[48];
                MacAddress = Function.FormatHex(MacAddress);
                if (MacAddress.Length != 12)
                {
                    MacAddrVal = -1;
                    return MacAddrVal;
                }
                MacAddrByte = Function.HexStringToBytes(MacAddress);
                MacAddrBit = Function.ByteToBitConvert(MacAddrByte);
                Function.BitsToInt64LastLSB(MacAddrBit, out MacAddrVal);
                return MacAddrVal;
            }
            /// <summary>
            /// Reverse of convertMacAddress: the value is unpacked into 48 bits, grouped into 6
            /// bytes and rendered as hex text.
            /// </summary>
            private string revertMacAddress(long MacAddrVal)
            {
                String MacAddress = "";
                byte[] MacAddrByte = new byte[6];
                byte[] MacAddrBit = new byte[48];
                Function.Int64ToBitsLastLSB(MacAddrVal, MacAddrBit);
                Function.BitToByteConvert(MacAddrBit, MacAddrByte);
                MacAddress = Function.BytesToHexString(MacAddrByte);
                return MacAddress;
            }
            /// <summary>
            /// Same steps as convertMacAddress for a 16-bit word: 4 hex characters become 2 bytes,
            /// then 16 bits, then a uint that is cast to int; text of any other length gives -1.
            /// </summary>
            private int convertFrameControl(string FrameControl)
            {
                int FrameControlVal = 0;
                uint valInt = 0;
                byte[] FrameControlHex = new byte[2];
                byte[] FrameControlBit = new byte[16];
                FrameControl = Function.FormatHex(FrameControl);
                if (FrameControl.Length != 4)
                {
                    FrameControlVal = -1;
                    return FrameControlVal;
                }
                FrameControlHex = Function.HexStringToBytes(FrameControl);
                FrameControlBit = Function.ByteToBitConvert(FrameControlHex);
                Function.BitsToIntLastLSB(FrameControlBit, out valInt);
                FrameControlVal = (int)valInt;
                return FrameControlVal;
            }
            private string revertFrameControl(int FrameControlVal)
            {
                String FrameControl = "";
                uint valInt = 0;
                byte[] FrameControlHex = new byte[2];
                byte[] FrameControlBit = new byte[16];
                // The value is cast to uint to match the unsigned bit helper used in
                // convertFrameControl.
                valInt = (uint)FrameControlVal;
                Function.IntToBitsLastLSB(valInt, FrameControlBit);
                Function.BitToByteConvert(FrameControlBit, FrameControlHex);
                FrameControl = Function.BytesToHexString(FrameControlHex);
                return FrameControl;
            }

            private CodingMode myCodeModeN = CodingMode.BCC;
            private Agilent.SignalStudio.Wlan11ax.CodingType myCodeModeAX = Agilent.SignalStudio.Wlan11ax.CodingType.BCC;
            public string codeModeAX
            {
                get
                {
                    // Returns the enum member name, so setting "BCC" or "LDPC" reads back as the
                    // same text.
                    return myCodeModeAX.ToString();
                }
                set
                {
                    // The match is exact and case-sensitive: only "BCC" and "LDPC" are recognised.
                    switch (value)
                    {
                        case "BCC":
                            myCodeModeAX = Agilent.SignalStudio.Wlan11ax.CodingType.BCC;
                            break;
                        case "LDPC":
                            myCodeModeAX = Agilent.SignalStudio.Wlan11ax.CodingType.LDPC;
                            break;
                        // Any other value, for example "ldpc" or null, selects BCC, so the getter
                        // then returns "BCC" rather than the text that was set.
                        default:
                            myCodeModeAX = Agilent.SignalStudio.Wlan11ax.CodingType.BCC; //call it BCC
                            break;
                    }
                }
            }
            /// <summary>
            /// The chain count and the spatial-stream count are stored without any range check.
            /// </summary>
            private int Num11axTransChain = 1;
            public int NumTransChain_AX
            {
                get { return Num11axTransChain; }
                set { Num11axTransChain = value; }
            }
            private int Num11axSpatialStream = 1;
            public int NumSpatialStream_AX
            {
                get { return Num11axSpatialStream; }
                set { Num11axSpatialStream = value; }
            }
            private bool myShortGuardInterval;
            public bool shortGuardInterval
            {
                get { return myShortGuardInterval; }
                set { myShortGuardInterval = value; }
            }
        }
    }
}
