using Agilent.Interceptor.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        private void WlanSourceInitSingleStreamMultiplePorts(int initIndex, bool sourcesWereSynced)
        {
            string model = "";
            // model stays empty for any other source method. In that case it only fails the
            // ACT80/AXT80 checks below.
            if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad)
                model = m_wlanSourceStdOld;
            else if (m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd)
                model = m_wlanSourceStd[0];

            // If nothing that would require syncing on the peripheral needed to change, skip sync it!
            if (!b_wfmChangeFlag && model != "ACT80" && model != "AXT80" && m_model != InstrumentModel.PXA
                && m_model != InstrumentModel.MXG)
            {
                if (b_freqchangeFlag == true)
                {
                    ConfigFreqforDLMIMO(m_exmInsts.Inst(0));
                    // There is a 300 ms pause after the frequency change and after the power
                    // change, before anything else is sent.
                    Thread.Sleep(300);
                    ConfigPowerforDLMIMO(m_exmInsts.Inst(0));
                    Thread.Sleep(300);
                }
                else
                    ConfigPowerforDLMIMO(m_exmInsts.Inst(0));

                // Enable MIMO Sync if more than 1 ports are being asked for
                if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)
                {
                    if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                    {
                        foreach (InstIo io in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            // The latch is cleared first, so a value of 1 left over from a
                            // previous high-power setup never carries over.
                            io.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            io.Write("SERVice:PRODuction:LATCh:VAL 0");
                            // The enhanced RF blanking latch is set to 1 only for AC/AX standards
                            // above the power threshold; in every other case it stays at 0.
                            if (model.Contains("AC") || model.Contains("AX"))
                            {
                                if (m_exmInsts.Inst(0).SourceSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                                {
                                    io.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                    io.Write("SERVice:PRODuction:LATCh:VAL 1");
                                }
                            }
                        }
                    }

                    // Start synching
                    if (!(m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON")))
                    {
                        m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                        // A connection count of 0 right after start means sync failed. Returning
                        // here leaves the trigger unarmed and the armed flags unchanged.
                        if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0)
                        {
                            Output.Log("ERROR", "", "Source MIMO Sync Failed! ", "");
                            return;
                        }
                    }

                    // The delay runs whether or not sync was started in this call.
                    Thread.Sleep(m_syncSourceSettlingDelayMs);

                    // Arm non-continuous playback
                    m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                    bIsSourceListArmed = true;
                    bTrigArmedOnLastCommand = true;
                }
            }
            else
            {
                // Sync settings are disabled before the modules are reconfigured and the sync
                // group is rebuilt.
                m_exmInsts.Inst(0).Write("SOUR:SYNC:SETT:ENAB OFF");
                List<int> dummyModuleIndex = new List<int>();
                int j = 0;
                int k = 0;
                int numActiveModules = m_wlanSourcePorts[initIndex].ActiveInsts.Count;

                if (m_wlanSourceMethodForBlk == 0)
                {
                    // Determine how many to sync from EXM connections and check for Physical module 8 souce configuration.
                    if (numActiveModules > 4)
                    {
                        // When more than 4 ports are active, sync covers 8 modules, or all present
                        // instruments if there are fewer than 8.
                        if (m_exmInsts.InstCount >= 8)
                            numActiveModules = 8;
                        else
                            numActiveModules = m_exmInsts.InstCount;  // Invalid scenario, but just syncing to max physical
                    }
                    else
                    {
                        // With 4 or fewer ports, sync covers 4 modules unless a module index of 4
                        // or above appears further down.
                        if (m_exmInsts.InstCount >= 4)
                            numActiveModules = 4;
                        else
                            numActiveModules = m_exmInsts.InstCount;  // Invalid scenario, but just syncing to max physical
                        // Check if a Source 8 is to be used in the UI config and adjust Num to sync appropriately
                        foreach (InstIo io in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            // A module at index 4 or above only exists in an 8-module sync group,
                            // so seeing one forces the count up to 8, or to as many instruments as
                            // are present.
                            if (io.ModuleIndex >= 4)
                            {
                                if (m_exmInsts.InstCount >= 8)
                                    numActiveModules = 8;
                                else
                                    numActiveModules = m_exmInsts.InstCount;
                            }
                        }
                    }
                    // Choose which modules must get dummy settings based on Sync needed and Sync actually being used in UI config
                    for (int i = 0; i < numActiveModules; i++)
                    {
                        // This walk assumes ActiveInsts is ordered by ascending ModuleIndex. Each
                        // slot i either matches the next active module or becomes a dummy. For
                        // example, active modules 0 and 2 with 4 to sync give dummies 1 and 3.
                        if (k < m_wlanSourcePorts[initIndex].ActiveInsts.Count)
                        {
                            if (m_wlanSourcePorts[initIndex].ActiveInsts[k].ModuleIndex == i)
                                k++;
                            else
                                dummyModuleIndex.Add(i);
                        }
                        else
                            dummyModuleIndex.Add(i);
                        // After the loop, j always equals numActiveModules, and the sync option
                        // lookups further down rely on that.
                        j++;
                    }
                }
                else
                {

                    Output.Log("Information", "", "wlanSourceMethodForBlk = " + m_wlanSourceMethodForBlk, "");
                    // This counts the set bits of the port mask. For example, mask 0b1011 gives 3.
                    // That count is the sync size used only when fewer physical modules are
                    // present than the 4 or 8 being aimed for.
                    int DutAntCountFromPMask = System.Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                    int retValue = 0;
                    while (DutAntCountFromPMask > 0)
                    {
                        if ((DutAntCountFromPMask & 1) > 0)
                        {
                            retValue++;
                        }
                        DutAntCountFromPMask >>= 1;
                    }
                    Output.Log("Information", "", "DutAntCountFromPMask = " + retValue, "");
                    
                    // Determine how many to sync from EXM connections and check for Physical module 8 souce configuration.
                    if (numActiveModules > 4)
                    {
                        if (m_exmInsts.InstCount >= 8)
                            numActiveModules = 8;
                        else
                            numActiveModules = retValue;
                    }
                    else
                    {
                        if (m_exmInsts.InstCount >= 4)
                            numActiveModules = 4;
                        else
                            numActiveModules = retValue;
                        // Check if a Source 8 is to be used in the UI config and adjust Num to sync appropriately
                        foreach (InstIo io in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            if (io.ModuleIndex >= 4)
                            {
                                if (m_exmInsts.InstCount >= 8)
                                    numActiveModules = 8;
                                else
                                    numActiveModules = m_exmInsts.InstCount;
                            }
                        }
                    }
                    // Choose which modules must get dummy settings based on Sync needed and Sync actually being used in UI config
                    for (int i = 0; i < numActiveModules; i++)
                    {
                        // This is the same ordered walk as the block above. Active modules matched
                        // in ascending ModuleIndex order, and every unmatched slot becomes a
                        // dummy.
                        if (k < m_wlanSourcePorts[initIndex].ActiveInsts.Count)
                        {
                            if (m_wlanSourcePorts[initIndex].ActiveInsts[k].ModuleIndex == i)
                                k++;
                            else
                                dummyModuleIndex.Add(i);
                        }
                        else
                            dummyModuleIndex.Add(i);
                        j++;
                    }
                }

                int m = 0;
                string dummyWaveformName = null;
                List<int> waveformModule = new List<int>();
                double dummyFreq = 0;
                double dummyPower = 0;
                // Create waveform according to settings and configure sources
                foreach (InstIo io in m_wlanSourcePorts[initIndex].ActiveInsts)
                {
                    // Generate and Load waveforms for playback (repeat count)
                    if (m_wlanRepeatCount[m] > 0)
                    {
                        bool bSourceAdded = false;
                        // A module that has already received its waveform is skipped. This keeps a
                        // duplicate entry in ActiveInsts from generating and loading it twice.
                        foreach (int id in waveformModule)
                        {
                            if (id == io.ModuleIndex)
                            {
                                bSourceAdded = true;
                            }
                        }

                        if (!bSourceAdded)
                        {
                            // The list is cleared before the waveform is loaded, and cleared again
                            // after sequence generation.
                            io.Write("SOUR:LIST 0");
                            waveformModule.Add(io.ModuleIndex);
                            // Playback repeats at least 3 times, even if a smaller positive count
                            // was configured. m advances when a waveform is loaded for this port,
                            // and also for a port that is played continuously.
                            int repeatCount = Math.Max(3, m_wlanRepeatCount[m++]);

                            // The current waveform name has to be read before ARB and output are
                            // turned off, because the sequence files are built from it.
                            string waveformName = io.Query("SOUR:RAD:ARB:WAV?");
                            io.Write("SOUR:RAD:ARB OFF");
                            io.Write("OUTP:MOD OFF");
                            io.Write("OUTP OFF");

                            GenerateWaveformSeqfilesWithDummyIndex(io, waveformName, repeatCount, io.ModuleIndex);
                            io.Write("SOUR:LIST 0");
                            // The name read back after sequence generation is reused for the dummy
                            // modules further down, so they play the same waveform as the last
                            // active module.
                            dummyWaveformName = io.Query("SOUR:RAD:ARB:WAV?");

                            ConfigWaveformSequenceForDLSISOWithDummyIndex(initIndex, io, dummyWaveformName, sourcesWereSynced,
                                io.ModuleIndex);

                            string[] syncOptionStringsOlderFW = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };
                            string[] syncOptionStringsNewerFW = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };

                            string[] syncOptionString;
                            // Firmware below 1506 expects "NON" as the no-sync keyword; later
                            // firmware expects "NONE". Every other entry is the same in both
                            // tables.
                            if (g_fwVersion < 1506)
                                syncOptionString = syncOptionStringsOlderFW;
                            else
                                syncOptionString = syncOptionStringsNewerFW;

                            // j equals the final numActiveModules, so j-1 maps the synced module
                            // count to a sync option: 1 gives "NON"/"NONE", 2 gives "TWO", 4 gives
                            // "FOUR", and 5 through 8 all give "EIGH".
                            io.Write("SOUR:SYNC:CONF " + syncOptionString[j-1]);
                            // Enter string of PXA Address sent in as user input at master(first source in PORT config)
                            if (syncOptionString[j - 1].Contains("EIGH") && io.ModuleIndex == 0)
                            {
                                io.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                            }

                            
                        }

                    }
                    else
                    {
                        m++;
                        string wvfmName = io.Query("SOUR:RAD:ARB:WAV?");
                        dummyWaveformName = wvfmName;
                        ConfigWaveformContinuously(initIndex, io, wvfmName, sourcesWereSynced);

                        // Set Sync Config on Master based on configuration
                        string[] syncOptionStringsOlderFW = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };
                        string[] syncOptionStringsNewerFW = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };

                        string[] syncOptionString;
                        if (g_fwVersion < 1506)
                            syncOptionString = syncOptionStringsOlderFW;
                        else
                            syncOptionString = syncOptionStringsNewerFW;
                        io.Write("SOUR:SYNC:CONF " + syncOptionString[j-1]);

                        // Enter string of PXA Address sent in as user input at master(first source in PORT config)
                        if (syncOptionString[j - 1].Contains("EIGH") && io.ModuleIndex == 0)
                        {
                            io.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                        }
                    }
                    // Set dummy settings to leftover EXM modules, just copy the last config settings of Active modules
                    dummyFreq = io.SourceSettings.Frequency;
                    dummyPower = io.SourceSettings.OutputPower;

                }

                // Configure dummy modules to sync with Active modules based on Sync configuration
                foreach (int index in dummyModuleIndex)
                {
                    // The list is cleared on each dummy module before its dummy configuration is
                    // applied.
                    m_exmInsts.Inst(index).Write("SOUR:LIST 0");

                    // These fixed values replace the copied settings from the active ports. Dummy
                    // modules only need to take part in sync at 1 GHz and -130 dBm.
                    dummyFreq = 1e9;
                    dummyPower = -130;
                    ConfigDummySourceForBeamformingWithDummyIndex(m_exmInsts.Inst(index),
                        dummyWaveformName, m_exmInsts.Inst(index).ModuleIndex, dummyFreq, dummyPower);

                    // Set Sync Config
                    string[] syncOptionStringsOlderFW = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };
                    string[] syncOptionStringsNewerFW = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };

                    string[] syncOptionString;
                    if (g_fwVersion < 1506)
                        syncOptionString = syncOptionStringsOlderFW;
                    else
                        syncOptionString = syncOptionStringsNewerFW;
                    m_exmInsts.Inst(index).Write("SOUR:SYNC:CONF " + syncOptionString[j-1]);

                    // Enter string of PXA Address sent in as user input at master(first source in PORT config)
                    if (syncOptionString[j - 1].Contains("EIGH") && m_exmInsts.Inst(index).ModuleIndex == 0)
                    {
                        m_exmInsts.Inst(index).Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                    }
                }

                // Blanking
                if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                {
                    foreach (InstIo io in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        // The latch is reset to 0 each time and set to 1 only above the threshold.
                        // Unlike the fast path, this path sets it regardless of the standard.
                        io.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                        io.Write("SERVice:PRODuction:LATCh:VAL 0");
                        // The power of module 0 decides blanking for every active port.
                        if (m_exmInsts.Inst(0).SourceSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                        {
                            io.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            io.Write("SERVice:PRODuction:LATCh:VAL 1");
                        }
                    }
                }

                // Start synching, but only if multiple modules will be synced!
                if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0 &&
                    !(m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON")))
                {
                    m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                    // A connection count of 0 right after start means sync failed. The return
                    // skips both the settling delay and the trigger arm.
                    if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0)
                    {
                        Output.Log("ERROR", "", "Source MIMO Sync Failed! ", "");
                        return;
                    }
                }

                Thread.Sleep(m_syncSourceSettlingDelayMs);

                // Arm non-continuous playback only when more than one port is active.
                if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)
                {
                    m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                    bIsSourceListArmed = true;
                    bTrigArmedOnLastCommand = true;
                }
            }
        }
    }
}
