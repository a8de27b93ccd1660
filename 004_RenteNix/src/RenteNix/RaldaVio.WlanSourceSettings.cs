/*
 * Translates intercepted WLAN signal-generator commands into per-port state held on the shared
 * partial class, and then starts the generators from that state. Most setters check the port mask
 * and value count with IsMaskAndValuesOk, walk the selected ports and copy one value per port into
 * a slot array, in the order the values were given. Setters that affect the waveform raise
 * b_wfmChangeFlag. WlanSourceConfigInitiate then builds a waveform when parameters were
 * configured. WlanSourceInitiate stops source sync if needed, picks a MIMO or single-stream start
 * path for each listed device, and resets the per-test settings to their defaults. Every handler
 * clears bTrigArmedOnLastCommand.
 */
namespace RenteNix
{
public partial class RaldaVio : Agilent.Interceptor.Framework.InterceptorBehavior
{
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency[:CENTer][:PORT]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency[:CENTer]:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency[:CENTer][:PMASk]")]
public void WlanSourceFrequencyCenter(string fullText, int pmasIndex, int dut_port_mask, double[] frequencies)
{
// On a PXA the mask is forced to 1, so only the first value is used. It is written straight to
// m_exmInsts.Inst(1) as SCPI instead of through the port's instrument.
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
// j indexes the value list and i indexes the stored-frequency slots. Both start at 0 and step
// together once per selected port.
this.bTrigArmedOnLastCommand = false;
int j = 0;
// The flag is cleared first and raised only on the non-PXA path, so it ends true only if some
// port's frequency differs from the last value stored.
b_freqchangeFlag = false;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, frequencies.Length, "QCOM:WLAN:SOURce:FREQuency[:CENTer][:PMASk]"))
{
int i = 0;
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
var inst = m_wlanSourcePorts[pmasIndex].Inst(nPort);
// The scaled value goes to the instrument, while m_sourceCenterFreq keeps the raw value as given.
// The change test therefore compares values in the command's own units.
double freq = freqUnitsMultiplier * frequencies[j++];
if (m_model == InstrumentModel.PXA)
{
m_exmInsts.Inst(1).Write("SOUR:FREQ " + freq.ToString());
m_exmInsts.Inst(1).SourceSettings.Frequency = freq;
}
else
{
if (m_sourceCenterFreq[i] != frequencies[i])
{
b_freqchangeFlag = true;
}
inst.SourceSettings.Frequency = freq;
}
// The slot is filled by position in the value list, not by port number. With ports 2 and 4
// selected, the values go to slots 0 and 1.
m_sourceCenterFreq[i] = frequencies[i];
i++;
}
}
}


[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency:BANDwidth:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency:BANDwidth[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency:BWIDth[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FREQuency:BWIDth:PMASk")]

///<summary>
///     Configure the source wideband (width) in Frequency mode
///     comments: setting m_wlanWlanSourceMethod to param_std will clear out any arbitrary ARB loading
///     commands sent to the instrument
///</summary>
///<param name="pmasIndex">Port Mask</param>
///<param name="freqBw">
///    QCOM:WLAN:SOURce:FREQuency:BANDwidth:MASK 72,72,1,20,1,1,4,6,92,108,1,’’,’1/2’,’0.8’,’LEGACY’,2,1,0,16,16,16,16,243,486,’ON’,ON,2,222.22,’C’
///</param>
///
public void WLanSourceFrequencyBandwith(string fullText, int pmasIndex, int dut_port_mask, double[] freqBw)
{
m_wlanBwIsConfigured = true; // setting this flag means we will use this series of commands, versus SEQuencer file read
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
this.bTrigArmedOnLastCommand = false;
m_wlanWlanSourceMethod = WlanSourceMethod.ParamStd;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, freqBw.Length, "QCOM:WLAN:SOURce:FREQuency:BWIDth[:PMASk]"))
{
int j = 0;
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// Only the bandwidth is stored here; no instrument is written. The stored values are used once a
// parameter-built waveform is loaded.
m_sourceFreqBw[j] = freqBw[j];

j++;
}
}
}


[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:POWer[:LEVel][:PORT]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:POWer[:LEVel]:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:POWer[:LEVel][:PORT]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:POWer[:LEVel][:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:POWer[:LEVel]:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:POWer[:LEVel][:PMASk]")]

public void WlanSourcePower(string fullText, int pmasIndex, int dut_port_mask, double[] parms)
{
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
this.bTrigArmedOnLastCommand = false;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:POWer[:LEVEL][:PMASk]"))
{
int j = 0;
// Unlike the other setters, this loop walks the masked instruments themselves rather than port
// numbers. parms[j] pairs with the j-th selected instrument.
foreach (RaldaVio.InstIo inst in m_wlanSourcePorts[pmasIndex].MaskInsts(dut_port_mask))
{
string level = parms[j].ToString();
if (m_model == InstrumentModel.PXA)
{
// The PXA path sends the level as SCPI and also records it in SourceSettings. Other models only
// set OutputPower on the port's instrument.
m_exmInsts.Inst(1).Write("SOUR:POW " + level);
m_exmInsts.Inst(1).SourceSettings.OutputPower = parms[j];
}
else
{
inst.SourceSettings.OutputPower = parms[j];
}
j++;
}
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:TRIGger:TYPE:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:TRIGger:TYPE[:PMASk]")]

public void WlanSourceTriggerType(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
{
this.bTrigArmedOnLastCommand = false;
// Source sync is queried and stopped before any trigger type changes. This happens even if every
// value turns out to be invalid.
WlanQueryAndStopSourceSync(pmasIndex);
int streamIndex = 0;
int chanIndex = 1;
while (dut_port_mask > 0)
{
// Shifting left by 31 keeps only bit 0, so this tests the lowest mask bit. With mask 5 (binary
// 101), streamIndex 0 takes parms[0] and streamIndex 1 takes parms[1]. The mask is not checked
// against a port set here, so parms needs one entry per set bit.
if ((dut_port_mask << 31) != 0)
{
switch (parms[streamIndex].Trim().ToUpper())
{
case "CONT":
case "CONTINUOUS":
m_wlanTrigTypes[streamIndex] = TrigType.CONT;
// Continuous triggering clears the per-stream repeat count, while single triggering keeps whatever
// count was set before.
m_wlanRepeatCount[streamIndex] = 0;
break;
case "SING":
case "SINGLE":
m_wlanTrigTypes[streamIndex] = TrigType.SING;
break;
default:
// An unknown keyword is reported as a SCPI error, but streamIndex still advances, so later values
// stay paired with their bits.
m_wlanScpiErrors.PushErrorInvalidCharData("QCOM:WLAN:SOURce:TRIGger:TYPE " + parms[streamIndex]);
break;
}
streamIndex++;
}
dut_port_mask = dut_port_mask >> 1;

chanIndex++;
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:SOURce:SWEep:COUNt")]
[Agilent.Interceptor.Framework.Intercept("QCOM:GENerator:REPeat")]

public void GeneratorRepeat(int count)
{
this.bTrigArmedOnLastCommand = false;
// This is one count shared by the whole generator. It is separate from the per-stream counts in
// m_wlanRepeatCount.
generatorRepeatCount = count;
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:SWEep:COUNt?")]
[Agilent.Interceptor.Framework.Intercept("QCOM:SOURce:SWEep:COUNt?")]
[Agilent.Interceptor.Framework.Intercept("QCOM:GENerator:REPeat?")]

public int GeneratorRepeat()
{
this.bTrigArmedOnLastCommand = false;
return generatorRepeatCount;
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:SWEep:COUNt:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:SWEep:COUNt[:PMASk]")]

public void WlanSourceSweepCount(string fullText, int pmasIndex, int dut_port_mask, int[] counts)
{
this.bTrigArmedOnLastCommand = false;
if (m_model == InstrumentModel.PXA)
{
// On a PXA only bit 0 is kept, so only counts[0] is stored.
dut_port_mask = 1;
}

int streamIndex = 0;
while (dut_port_mask > 0)
{
// ~mask & 1 is zero exactly when bit 0 is set, so this branch runs once per set bit, lowest first.
if ((~dut_port_mask & 1) == 0)
{
// A new count differs from the stored one, so the waveform is marked changed. That makes the next
// initiate stop source sync before restarting.
if (m_wlanRepeatCount[streamIndex] != counts[streamIndex])
{
b_wfmChangeFlag = true;
}
m_wlanRepeatCount[streamIndex] = counts[streamIndex];
streamIndex++;
}
dut_port_mask = dut_port_mask >> 1;
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:PBONd:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:PBONd[:PMASk]")]

public void WlanSourcePortBond(string fullText, int pmasIndex, int dut_port_mask, int[] port_bonds)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, port_bonds.Length, "QCOM:WLAN:SOURce:PBONd[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// Each value is copied into the slot of its position in the list; the port number itself is not
// used.
m_sourcePortBond[arrayIndex] = port_bonds[arrayIndex];
arrayIndex++;
}
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:LINK[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:LINK:PMASk")]
public void WlanSourceLink(string fullText, int pmasIndex, int dut_port_mask, string[] source_link)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;

if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, source_link.Length, "QCOM:WLAN:SOURce:LINK[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
m_sourceLink[arrayIndex] = source_link[arrayIndex];
arrayIndex++;
}
}
}

///<summary> Set the guard interval </summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:GINTerval[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:GINTerval:PMASk")]
public void WlanSourceGInterval(string fullText, int pmasIndex, int dut_port_mask, double[] gInterval)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, gInterval.Length, "QCOM:WLAN:SOURce:GINTerval[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// These values are reset to 0.8 at the end of every WlanSourceInitiate, so they must be sent again
// before each test.
m_sourceGInterval[arrayIndex] = gInterval[arrayIndex];
arrayIndex++;
}
}
}

///<summary> Set the LTF type </summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:LTFType[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:LTFType:PMASk")]

public void WlanSourceLTFType(string fullText, int pmasIndex, int dut_port_mask, int[] LTFType)
{
this.bTrigArmedOnLastCommand = false;

int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, LTFType.Length, "QCOM:WLAN:SOURce:LTFType[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
m_sourceLTFType[arrayIndex] = LTFType[arrayIndex];
arrayIndex++;
// The flag is set whenever at least one port was stored. WlanSourceInitiate clears it after
// starting the generators.
newltfTestNode = true;
}
}
}

///<summary>
///      Set spatial NSS
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:NSS:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:NSS[:PMASk]")]

public void WLanSourceNSS(string fullText, int pmasIndex, int dut_port_mask, int[] nss)
{
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
this.bTrigArmedOnLastCommand = false;
// The SISO flag is reset to true before validation. It stays true if the check fails, and becomes
// false if any stored stream count is above 1.
m_allSourceSISO = true;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, nss.Length, "QCOM:WLAN:SOURce[:FBWidth]:NSS[:PMASk]"))
{
int j = 0;
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
m_sourceNSS[j] = nss[j];
if (nss[j] > 1)
{
m_allSourceSISO = false;
}
j++;
}
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FEC:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:FEC:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:FEC[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:FEC[:PMASk]")]

///<summary> Set the FEC </summary>
public void WLanSourceFec(string fullText, int pmasIndex, int dut_port_mask, string[] fec)
{
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
this.bTrigArmedOnLastCommand = false;
int j = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, fec.Length, "QCOM:WLAN:SOURce:FEC[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// The change flag is raised when the stored entry differs from the trimmed, upper-cased new value.
// The untrimmed text is what gets stored.
if (m_sourceFecTypes[j] != fec[j].Trim().ToUpper())
{
b_wfmChangeFlag = true;
}
m_sourceFecTypes[j] = fec[j];
j++;
}
}
}

[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:MCS[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:MCS:PMASk")]

public void WlanSourceMCS(string fullText, int pmasIndex, int dut_port_mask, int[] mcs)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, mcs.Length, "QCOM:WLAN:SOURce:MCS[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
m_sourceMCS[arrayIndex] = mcs[arrayIndex];
arrayIndex++;
}
}
}

///<summary>
///      Set the DCM
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:DCM[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce[:FBWidth]:DCM:PMASk")]
public void WlanSourceDCM(string fullText, int pmasIndex, int dut_port_mask, string[] dcm)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, dcm.Length, "QCOM:WLAN:SOURce:DCM[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// A numeric 0 or 1 becomes OFF or ON; any other text is stored as given.
if (dcm[arrayIndex] == "0")
{
m_sourceDCM[arrayIndex] = "OFF";
}
else if (dcm[arrayIndex] == "1")
{
m_sourceDCM[arrayIndex] = "ON";
}
else
{
m_sourceDCM[arrayIndex] = dcm[arrayIndex];
}
arrayIndex++;
}
}
}

///<summary>
///      Set the STBC
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:STBC:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:STBC[:PMASk]")]
public void WLanSourceStbc(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
{
if (m_model == InstrumentModel.PXA)
{
dut_port_mask = 1;
}
this.bTrigArmedOnLastCommand = false;
int streamIndex = 0;
while (dut_port_mask > 0)
{
if ((~dut_port_mask & 1) == 0)
{
// No mask or count check is made here. "1" or "ON", in any case and with surrounding spaces, maps
// to 1, and every other value, including a typo, maps to 0.
switch (parms[streamIndex].Trim().ToUpper())
{
case "1":
case "ON":
m_sourceStbcTypes[streamIndex] = 1;
break;
default:
m_sourceStbcTypes[streamIndex] = 0;
break;
}
streamIndex++;
}
dut_port_mask = dut_port_mask >> 1;
}
}


///<summary>
///      Set type of OFDM
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:PPDU:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:PPDU[:PMASk]")]
public void WlanSourcePPDU(string fullText, int pmasIndex, int dut_port_mask, string[] ppdu)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, ppdu.Length, "QCOM:WLAN:SOURce:PPDU[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
m_sourcePPDU[arrayIndex] = ppdu[arrayIndex];
arrayIndex++;
}
}
}

///<summary>
///      Set (for HTSU)
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:MIGRoup:PMASk")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:MIGRoup[:PMASk]")]
public void WlanSourceMIGroup(string fullText, int pmasIndex, int dut_port_mask, string[] miGroup)
{
this.bTrigArmedOnLastCommand = false;
int arrayIndex = 0;
bool mi_group = true;
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, miGroup.Length, "QCOM:WLAN:SOURce:MIGRoup[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// If Str2Bool fails to parse the text, that port's entry is left unchanged and the next value is
// tried.
if (Str2Bool(miGroup[arrayIndex], ref mi_group))
{
m_sourceMIGroup[arrayIndex] = mi_group;
}
arrayIndex++;
}
}
}


[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:CONFigure:INITiate")]

public void WlanSourceConfigInitiate(string fullText)
{
this.bTrigArmedOnLastCommand = false;
System.Collections.Generic.List<int> idxArr = new System.Collections.Generic.List<int>();
try
{
// For a list such as "X (@1,2)", start is 2 and ")" is at 7, so size is 5. Substring(4, 3) skips
// "(@" and yields "1,2". Without "@", or if parsing throws, device index 1 is used.
if (fullText.Contains("@"))
{
int start = fullText.IndexOf("(");
int size = fullText.IndexOf(")") - start;
string array = fullText.Substring(start + 2, size - 2);
System.Console.WriteLine(array);
string[] words = array.Split(',');
foreach (string word in words)
{
idxArr.Add(int.Parse(word));
}
}
else
idxArr.Add(1);
}
catch
{
idxArr.Add(1);
}
// The parsed indices are used only by the parameter path. The ARB path keeps the loaded waveform
// and only restores the saved standard for OFDMA waveforms.
if (m_wlanWlanSourceMethod == WlanSourceMethod.UNCONF)
{
m_wlanScpiErrors.PushErrorInvalidStringData("QCOM:WLAN:SOURce:INITiate --> No waveform configured on generator ");
return;
}
else if (m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd)
{

LoadWaveformFromParametersConfiguration(idxArr);

// Raising the flag makes the next WlanSourceInitiate stop source sync before starting the new
// waveform.
b_wfmChangeFlag = true;
}
else if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad)
{
if (m_wlanSourceArbEnumWfmParameter.Contains("OFDMA"))
{
m_wlanSourceStd[0] = m_wlanSourceStdOld;
}
}
}

///<summary>     Initialize the Signal Generator </summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:INITiate")]

public void WlanSourceInitiate(string fullText)
{
// After a transmit test, unless loopback is on, each sense instrument of the last transmit device
// is switched back to the WLAN sequence analyzer. Any failure is logged and the method returns
// without starting a source.
if (lastTestTx && m_wlanloopbackTest == 0)
{
try
{
foreach (var info in m_wlanSensePorts[latestTxDutIndex].ActiveInsts)
{
info.Write("SYST:COMM:ANAL:DEL:ALL");
info.Query("*OPC?");
info.Query("SYST:COMM:ANAL:REL:WCOM?");
info.Write("INST:SEL SEQAN;SEL WLAN");
info.Query("*OPC?");
}
}
catch (System.Exception ex)
{
if (ex.Message.StartsWith("VI_ERROR_TMO"))
{
Agilent.Interceptor.Framework.Output.Log("Debug", "", "QCOM:WLAN:SOURce:INITiate TIMEOUT on SYST:COMM:ANAL:REL:WCOM? query", "");
}
else
{
Agilent.Interceptor.Framework.Output.Log("Debug", "", "QCOM:WLAN:SOURce:INITiate exception on SYST:COMM:ANAL:REL:WCOM? query " + ex.Message, "");
}
return;
}
senseMimoActive = false;
}
// These flags are set only after the analyzer hand-over succeeded. That is also the point where
// later code can see that a receive test is the latest one.
lastTestRx = true;
lastTestTx = false;

m_exmInsts.WriteConfigured("init:cont off");

this.bTrigArmedOnLastCommand = false;

{
bool bIsMimo = false;
System.Collections.Generic.List<int> arrIdxSrc = new System.Collections.Generic.List<int>();
try
{
if (fullText.Contains("@"))
{
int start = fullText.IndexOf("(");
int size = fullText.IndexOf(")") - start;
string array = fullText.Substring(start + 2, size - 2);
System.Console.WriteLine(array);
string[] words = array.Split(',');
foreach (string word in words)
{
arrIdxSrc.Add(int.Parse(word));
}
}
else
arrIdxSrc.Add(1);
}
catch
{
arrIdxSrc.Add(1);
}
// The last listed device index becomes the latest receive device.
latestRxDutIndex = arrIdxSrc[arrIdxSrc.Count - 1];
foreach (int arrSrc in arrIdxSrc)
{
System.Collections.Generic.List<InstIo> insts = m_wlanSourcePorts[arrSrc].ActiveInsts;
// The first active instrument drives the start paths; the MIMO paths also use the last one as the
// slave.
InstIo mct_io = insts[0];
// Only the first master module on models other than PXA and MXG stops an existing source sync, and
// only after a waveform change. A failure there aborts the whole initiate, including the default
// reset below.
if (b_wfmChangeFlag && m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG && m_isMasterFirstModule == true)
{
try
{
if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") != 0)
{
m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:STOP;CONN?");
m_exmInsts.Inst(0).Write("SOUR:SYNC:SETT:ENAB OFF");
}
}
catch (System.Exception ex)
{
if (ex.Message.StartsWith("VI_ERROR_TMO"))
{
Agilent.Interceptor.Framework.Output.Log("Debug", "", "QCOM:WLAN:SOURce:INITiate TIMEOUT on SOUR:SYNC:STOP;CONN? query", "");
}
else
{
Agilent.Interceptor.Framework.Output.Log("Debug", "", "QCOM:WLAN:SOURce:INITiate exception on SOUR:SYNC:STOP;CONN? query " + ex.Message, "");
}
return;
}
}
if (m_model != InstrumentModel.PXA && m_model != InstrumentModel.MXG)
{
RFPortConfigurationSource(arrSrc);
}
System.String testStandard = "";
CorrectionTableSwitch(arrSrc, CorrDirection.SOURCE);

// ARB loading takes the saved standard name, and the parameter path takes the first configured
// standard. For an unconfigured method the name stays empty and no 80 MHz branch is taken.
if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad)   // OFDM arb loading is from a mode like "OFDM54"
{
testStandard = m_wlanSourceStdOld;
}
else if (m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd)   // OFDM pramstd is from a wireless mode - fourth entry in wlan tx mode struct
{
testStandard = m_wlanSourceStd[0];
}
// For these two standards only port 0's stream count decides the path. Eight active instruments or
// 4 streams start MIMO, 1 or 3 streams start single-stream on several ports, and 2 streams start
// MIMO only when the last active instrument is module 3.
if (testStandard == "ACT80" || testStandard == "AXT80")
{
if (m_wlanSourcePorts[arrSrc].ActiveInsts.Count == 8 || m_sourceNSS[0] == 4) // 8 antenn and two MIMO 4x4 (like PXM & MXG), MIMO 4x2 (old MIMO example 1), MIMO 3x2 (old MIMO example 3)
{
InstIo slave_io = insts[insts.Count - 1];
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitMimo: " + testStandard + "Nss " + m_sourceNSS[0], "");
WlanSourceInitMimo(mct_io, arrSrc, bIsMimo, slave_io);
}
else if (m_sourceNSS[0] == 1)
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitSingleStreamMultiplePorts: " + testStandard + "Nss " + m_sourceNSS[0], "");
WlanSourceInitSingleStreamMultiplePorts(arrSrc, bIsMimo);
}
else if (m_sourceNSS[0] == 2)
{
if (m_wlanSourcePorts[arrSrc].ActiveInsts[m_wlanSourcePorts[arrSrc].ActiveInsts.Count - 1].ModuleIndex == 3)
{
InstIo slave_io = insts[insts.Count - 1];
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitMimo: " + testStandard + "Nss " + m_sourceNSS[0], "");
WlanSourceInitMimo(mct_io, arrSrc, bIsMimo, slave_io);
}
else
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitSingleStreamMultiplePorts: " + testStandard + "Nss " + m_sourceNSS[0], "");
WlanSourceInitSingleStreamMultiplePorts(arrSrc, bIsMimo);
}
}
else if (m_sourceNSS[0] == 3)
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitSingleStreamMultiplePorts: " + testStandard + "Nss " + m_sourceNSS[0], "");
WlanSourceInitSingleStreamMultiplePorts(arrSrc, bIsMimo);
}
}
else if (m_sourceStreamCount > 1 && m_wlanSourcePorts[arrSrc].ActiveInsts.Count == m_sourceStreamCount)
{
InstIo slave_io = insts[insts.Count - 1];
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitMimo: " + testStandard + "Nss " + m_sourceStreamCount, "");
WlanSourceInitMimo(mct_io, arrSrc, bIsMimo, slave_io);
}
else if (m_sourceStreamCount > 1 && m_wlanSourcePorts[arrSrc].ActiveInsts.Count > m_sourceStreamCount)
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitMimoByNssNtx: " + testStandard + "-Nss " + m_sourceStreamCount + "-InstCount " + m_wlanSourcePorts[arrSrc].ActiveInsts.Count, "");
WlanSourceInitMimoByNssNtx(mct_io, arrSrc, bIsMimo);
}
else if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad && (m_wlanSourcePorts[arrSrc].ActiveInsts.Count > 1) ||
((m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd) && (!m_allSourceSISO)) ||
((m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd) && (m_wlanSourcePorts[arrSrc].ActiveInsts.Count > 1) && (m_allSourceSISO)))
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitSingleStreamMultiplePorts: " + testStandard + "-Nss " + m_sourceStreamCount + "-InstCount " + m_wlanSourcePorts[arrSrc].ActiveInsts.Count, "");
WlanSourceInitSingleStreamMultiplePorts(arrSrc, bIsMimo);
}
else
{
Agilent.Interceptor.Framework.Output.Log("Information", "", "WlanSourceInitSingleStreamSinglePort: " + testStandard + "-Nss " + m_sourceStreamCount + "-InstCount " + m_wlanSourcePorts[arrSrc].ActiveInsts.Count, "");
WlanSourceInitSingleStreamSinglePort(arrSrc, bIsMimo);
}

}
// Per-test settings return to their defaults after the listed devices are started (guard interval
// 0.8, LTF type 4, one stream), so every test must resend any non-default values.
InitializeDouble(ref m_sourceGInterval, m_sourceGInterval.Length, 0.8);
InitializeInt(ref m_sourceLTFType, m_sourceLTFType.Length, 4);
newltfTestNode = false;
m_sourceStreamCount = 1;
InitializeInt(ref m_sourceNSS, m_sourceNSS.Length, 1);
InitializeInt(ref m_SenseStreamCounts, m_SenseStreamCounts.Length, 1);
m_allSourceSISO = true;
InitializeInt(ref m_senseNSS, m_senseNSS.Length, 1);
// Clearing the change flag means a later initiate skips the sync stop unless a setter has marked a
// change again.
b_wfmChangeFlag = false;
b_wfmGenOnFW = false;
}
}



///<summary>
///     Set the Resource Unit Tone Plan source configuration
///     comments: input RU count is deduced
///</summary>
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:RUTPlan[:PMASk]")]
[Agilent.Interceptor.Framework.Intercept("QCOM:WLAN:SOURce:RUTPlan:PMASk")]
public void WlanSourceResourceUnitTonePlan(string fullText, int pmasIndex, int dut_port_mask, string[] parms)
{
this.bTrigArmedOnLastCommand = false;
// The total is cleared before validation, so it reads 0 when the mask or value count is rejected.
m_sourceRUCountAllChains = 0;
int arrayIndex = 0;
// Enumerable.Contains checks whether some element equals "," exactly, not whether an element
// contains a comma. In that case values are paired and rejoined, so "'26'" and "'1'" become
// "'26-1'", and the list halves in length.
if (System.Linq.Enumerable.Contains(parms, ","))
{
string[] str = new string[parms.Length / 2];
for (int i = 0; i < parms.Length / 2; i++)
{
parms[2 * i] = parms[2 * i].Replace("'", "");
parms[2 * i + 1] = parms[2 * i + 1].Replace("'", "");
str[i] = "'" + parms[2 * i] + "-" + parms[2 * i + 1] + "'";
}
parms = str;
}
if (IsMaskAndValuesOk(m_wlanSourcePorts[pmasIndex].ActiveMask, dut_port_mask, parms.Length, "QCOM:WLAN:SOURce:RUTPlan[:PMASk]"))
{
foreach (int nPort in m_wlanSourcePorts[pmasIndex].DutPortMaskToPortNums(dut_port_mask))
{
// m_sourceRUTonePlan will be ex: "'26-1'"
m_sourceRUTonePlan[arrayIndex] = parms[arrayIndex];
// The per-chain RU count and compression are derived from the tone-plan text. The per-RU variables
// for this slot are then sized from that count, and the count is added to the total across all
// chains.
m_sourceRUCount[arrayIndex] = CalculateResourceUnitsCount(m_sourceRUTonePlan[arrayIndex], ref m_sourceCompression[arrayIndex]);
InitializeSourceRUVariables(arrayIndex, m_sourceRUCount[arrayIndex]);
m_sourceRUCountAllChains += m_sourceRUCount[arrayIndex];
arrayIndex++;
}
}
}
}
}
