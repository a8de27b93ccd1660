/*
 * Configures multi-module WLAN signal sources for MIMO downlink by sending SCPI command strings to
 * instrument modules. WlanSourceInitMimo sends the ACT80 and AXT80 waveform names down an 80+80
 * path, which builds waveform sequences, configures synchronization or sync subsetting and arms
 * the trigger on the master module. Any other waveform name either re-applies only frequency and
 * power or, after a waveform change, rebuilds sequences, writes a sync configuration to every
 * module, starts sync from module 0 and arms its trigger. Where active modules leave gaps in the
 * index range, that path adds dummy sources to fill them. WlanSourceInitMimoByNssNtx follows the
 * same non-80+80 flow without dummy sources. Both methods read the change flags b_wfmChangeFlag
 * and b_freqchangeFlag, and they set bIsSourceListArmed and bTrigArmedOnLastCommand only after the
 * trigger command has been written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
//Add the interceptor reference:
using Agilent.Interceptor.Framework;
using System.Threading;
using System.IO;

namespace RenteNix
{
    /// <summary>
    /// Interceptor designed for the QC software's N9029A translator
    /// </summary>
    public partial class RaldaVio : InterceptorBehavior
    {
        //
        //*****************   Wlan Source Methods (initExm)    *******************
        //
        #region Wlan Source Methods


        //
        //*****************   For 80p80 MIMO    *******************
        //
        #region For 80p80 MIMO
        private void WlanSourceInitMimo(InstIo MasterMIMOSourceInst, int initIndex, bool sourcesWereSynced, InstIo SlaveMIMOSourceInst = null)
        {
            // The waveform name decides the path. ARBLoad takes m_wlanSourceStdOld and ParamStd
            // takes the first entry of m_wlanSourceStd. Any other method leaves the name empty, so
            // it goes to the general path below.
            string sourceWaveformName="";
            if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad)
            {
                sourceWaveformName = m_wlanSourceStdOld;
            }
            else if (m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd)
            {
                sourceWaveformName = m_wlanSourceStd[0];
            }

            // AXT80

            if ( (sourceWaveformName == "ACT80") || (sourceWaveformName == "AXT80") )
            {


                // Before reconfiguring, sync subsetting is turned off on module 0. If the sync
                // group reports a connection, it is stopped by a single command string that also
                // queries the connection again. The returned value is not used.
                m_exmInsts.Inst(0).Write("SOUR:SYNC:SETT:ENAB OFF");
                if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") != 0) { m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:STOP;CONN?"); }
                InstIo.SourceSettings_t MasterSettings;
                MasterSettings = MasterMIMOSourceInst.SourceSettings;
                // The repeat count has a floor of 3 and is indexed by the master's module index.
                // For example, a stored 1 becomes 3 and a stored 5 stays 5.
                int wlanRepeatCount = Math.Max(3, m_wlanRepeatCount[MasterMIMOSourceInst.ModuleIndex]);

                // The master's currently selected waveform is handed to the sequence generators as
                // their starting waveform.
                string epsiStart = MasterMIMOSourceInst.Query("SOUR:RAD:ARB:WAV?");
                // With eight active modules, the first entry of m_sourceNSS picks the generator
                // for 4, 2 or 1 streams. Any other value logs an error and returns before any
                // module is reconfigured. Only the sync stop above has run by then.
                if (m_wlanSourcePorts[initIndex].ActiveInsts.Count == 8)
                {
                    if (m_sourceNSS[0] == 4)
                    {
                        GenerateWaveformSeqfilesFor_Nss4_ChainMask255_80p80(MasterMIMOSourceInst, SlaveMIMOSourceInst, epsiStart, wlanRepeatCount);
                    }
                    else if (m_sourceNSS[0] == 2)
                    {
                       // The two-stream case still runs, but it logs a warning first.
                       Output.Log("WARNING", "", "ActiveInsts.Count == 8, Nss is 2 NOT Verified ", "");
                        GenerateWaveformSeqfilesFor_Nss2_ChainMask255_80p80(MasterMIMOSourceInst, SlaveMIMOSourceInst, epsiStart, wlanRepeatCount);
                    }
                    else if (m_sourceNSS[0] == 1)
                    {
                        GenerateWaveformSeqfilesFor_Nss1_ChainMask255_80p80(MasterMIMOSourceInst, SlaveMIMOSourceInst, epsiStart, wlanRepeatCount);
                    }
                    else
                    {
                        Output.Log("ERROR", "", "ActiveInsts.Count == 8, Nss is  " + m_sourceNSS[0], "");
                        return;
                    }


                    // Each active module leaves list mode, reads back the waveform that is now
                    // selected and has its sequence configured, then joins an eight-source sync
                    // group. The *OPC? query blocks until that module has finished before the next
                    // one starts. Only module 0 gets the remote address m_addresses[0].
                    foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        moduleInst.Write("SOUR:LIST 0");

                        string wfmRepeatSnippet = moduleInst.Query("SOUR:RAD:ARB:WAV?");
                        ConfigWaveformSequenceForDL80p80MIMO(moduleInst, wfmRepeatSnippet);


                        moduleInst.Write("SOUR:SYNC:CONF EIGH");
                        moduleInst.Query("*OPC?");
                        if (moduleInst.ModuleIndex == 0) { moduleInst.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\""); }
                    }
                }


                else if (m_sourceNSS[0] == 1)//if only 1 source, AXT acting like a VSG
                {
                    // With fewer than eight modules and one stream, the master alone carries both
                    // frequency segments. Its sync configuration is DONE, subsetting is enabled,
                    // and segment 2 is placed at m_sourceCenterFreq[1]. Every write is followed by
                    // *OPC?, so each setting completes before the next is sent.
                    GenerateWaveformSeqfilesFor1x1_80p80(MasterMIMOSourceInst, epsiStart, wlanRepeatCount);
                    MasterMIMOSourceInst.Write("SOUR:LIST 0");
                    string wfmRepeatSnippet = MasterMIMOSourceInst.Query("SOUR:RAD:ARB:WAV?");
                    ConfigWaveformSequenceForDL80p80MIMO(MasterMIMOSourceInst, wfmRepeatSnippet);


                    MasterMIMOSourceInst.Write("SOUR:SYNC:CONF DONE");
                    MasterMIMOSourceInst.Query("*OPC?");
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:ENAB ON");
                    MasterMIMOSourceInst.Query("*OPC?");
                    // Use Sync Subsetting to transmit both Primary Frequency Segment and Secondary Frequency Segment on one VXT alone
                    // one segment comes directly on VXT connector
                    // another segment will be remoted using Subsetting of Sync on SUbport-3
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:SEGM2:ENAB ON");
                    MasterMIMOSourceInst.Query("*OPC?");
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:SEGM2:FREQ " + m_sourceCenterFreq[1]);
                    MasterMIMOSourceInst.Query("*OPC?");
                    //  Remote Mixer/sub port 3 has to be connected ti source port 2 externally for this to work
                }
                else if (m_sourceNSS[0] == 2)//2x2, AXT acting like a FSx4
                {
                    // Two streams use the same steps as the one-stream case, with configuration
                    // DTWO and segment 2 at m_sourceCenterFreq[2]. SlaveMIMOSourceInst is used
                    // only in the eight-module case.
                    GenerateWaveformSeqfilesFor2x2_80p80(MasterMIMOSourceInst, epsiStart, wlanRepeatCount);
                    MasterMIMOSourceInst.Write("SOUR:LIST 0");
                    string wfmRepeatSnippet = MasterMIMOSourceInst.Query("SOUR:RAD:ARB:WAV?");
                    ConfigWaveformSequenceForDL80p80MIMO(MasterMIMOSourceInst, wfmRepeatSnippet);


                    MasterMIMOSourceInst.Write("SOUR:SYNC:CONF DTWO");
                    MasterMIMOSourceInst.Query("*OPC?");
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:ENAB ON");
                    MasterMIMOSourceInst.Query("*OPC?");
                    // Similar to 1x1 Sync subsetting
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:SEGM2:ENAB ON");
                    MasterMIMOSourceInst.Query("*OPC?");
                    MasterMIMOSourceInst.Write("SOUR:SYNC:SETT:SEGM2:FREQ " + m_sourceCenterFreq[2]);
                    MasterMIMOSourceInst.Query("*OPC?");
                }
                else
                {
                    // Any other stream count logs an error and returns, so nothing is armed.
                    Output.Log("ERROR", "", "ActiveInsts.Count != 8, Nss is  " + m_sourceNSS[0], "");
                    return;
                }


                // The RF blanking latch is first reset to 0 on every active module. It is set to 1
                // only when the master's output power, read into MasterSettings before the
                // waveforms were generated, is strictly above m_wlanRFblanckingModeSwitch. Power
                // equal to the threshold leaves it at 0. Only the VXT and MXG models get this
                // latch.
                if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                {
                    foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                        moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                        if (MasterSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                        {
                            moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                        }
                    }
                }

                // Sync is started first, then the settling delay runs, and only then is the
                // master's ARB trigger armed. The two flags are set after the trigger command is
                // written.
                WlanSyncSources(initIndex, true);
                Thread.Sleep(m_syncSourceSettlingDelayMs); //To reduce pulse-shaped waveform distortion during sync'ing
                MasterMIMOSourceInst.Write("SOUR:RAD:ARB:TRIG:INIT");
                bIsSourceListArmed = true;
                bTrigArmedOnLastCommand = true;
            }
            else
            {
                // If the waveform is unchanged, only frequency and power are re-applied, through
                // module 0. When the frequency has also changed, 300 ms pauses follow both the
                // frequency step and the power step.
                if (!b_wfmChangeFlag)
                {
                    if (b_freqchangeFlag)
                    {
                        ConfigFreqforDLMIMO(m_exmInsts.Inst(0));
                        Thread.Sleep(300);
                        ConfigPowerforDLMIMO(m_exmInsts.Inst(0));
                        Thread.Sleep(300);
                    }
                    else
                    {
                        ConfigPowerforDLMIMO(m_exmInsts.Inst(0));
                    }

                    if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                    {
                        foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                            // Here every module's latch follows module 0's output power, not the
                            // module's own power.
                            if (m_exmInsts.Inst(0).SourceSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                            {
                                moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                            }
                        }
                    }

                    // With a single active module, sync and trigger are left alone. The "NON"
                    // substring also matches "NONE", so both firmware spellings of no-sync skip
                    // the sync start.
                    if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)//Only need the Sequence if it is a Multi-Stream. 
                    {
                        if (!m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON"))
                        {
                            m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                        }
                        m_exmInsts.Inst(0).Query("*OPC?");
                        Thread.Sleep(m_syncSourceSettlingDelayMs); //To reduce pulse-shaped waveform distortion during sync'ing
                        m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                        bIsSourceListArmed = true;
                        bTrigArmedOnLastCommand = true;
                        // Returning here skips the waveform-change code, which would not run in
                        // this branch anyway.
                        return;
                    }

                }
                else //Wave or freq change,  m_retainSequenseOption == false
                {
                    //#1. check repeat mode
                    if (m_wlanSourcePorts[initIndex].ActiveInsts.Count <= m_wlanSourcePorts[initIndex].ActiveInsts[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1].ModuleIndex)
                    {
                        // This branch is reached when the active count is no greater than the last
                        // active module's index. The loops below assume indices in ascending
                        // order, and then this means there is a gap. Modules 0 and 2 give 2 <= 2
                        // and come here, while modules 0 and 1 give 2 <= 1 and take the contiguous
                        // branch. The missing indices are collected as dummy sources.
                        List<int> DummySrcIndexList = new List<int>();
                        // activSourceCount counts the active modules matched so far.
                        // activSourceIndex counts the slots walked and ends as the sync group
                        // size.
                        int activSourceIndex = 0;
                        int activSourceCount = 0;
                        int instCount = m_wlanSourcePorts[initIndex].ActiveInsts.Count;
                        // In mode 0, instCount is the span of module slots to walk. With more than
                        // four active modules it is 8, or m_exmInsts.InstCount if that is smaller.
                        // Otherwise it is 4 (or InstCount if smaller), raised to up to 8 when any
                        // active module's index is 4 or more.
                        if (m_wlanSourceMethodForBlk == 0)
                        {
                            if (instCount > 4)
                            {
                                if (m_exmInsts.InstCount >= 8)
                                    instCount = 8;
                                else
                                    instCount = m_exmInsts.InstCount;
                            }
                            else
                            {
                                if (m_exmInsts.InstCount >= 4)
                                    instCount = 4;
                                else
                                    instCount = m_exmInsts.InstCount;

                                foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                                {
                                    if (moduleInst.ModuleIndex >= 4)
                                    {
                                        if (m_exmInsts.InstCount >= 8)
                                            instCount = 8;
                                        else
                                            instCount = m_exmInsts.InstCount;
                                    }
                                }
                            }

                            // Each slot index i that does not match the next active module becomes
                            // a dummy. For example, with active modules 0 and 2 and instCount 4,
                            // the walk gives dummies [1] and activSourceIndex 3.
                            for (int i = 0; i < instCount; i++)
                            {
                                if (activSourceCount < m_wlanSourcePorts[initIndex].ActiveInsts.Count)
                                {
                                    if (m_wlanSourcePorts[initIndex].ActiveInsts[activSourceCount].ModuleIndex == i)
                                    {
                                        ++activSourceCount;
                                    }
                                    else
                                        DummySrcIndexList.Add(i);
                                    ++activSourceIndex;
                                }
                                else
                                {
                                    // Once every active module is matched, trailing slots become
                                    // dummies only while activSourceIndex is above 4. For example,
                                    // with modules 0 and 5 over 8 slots, the dummies are 1, 2, 3,
                                    // 4, 6 and 7, and activSourceIndex ends at 8.
                                    if (activSourceIndex > 4)
                                    {
                                        DummySrcIndexList.Add(i);
                                        ++activSourceIndex;
                                    }
                                }
                            }

                            // If the first active module's index is 4 or more, the group size is
                            // forced to 8.
                            if (m_wlanSourcePorts[initIndex].FirstActiveInst.ModuleIndex >= 4)
                                activSourceIndex = 8;
                        }
                        else
                        {
                            // In a non-zero mode, the set bits of ActiveMask are counted. For
                            // example, mask 0x0B (binary 1011) gives 3. That count replaces
                            // InstCount as the fallback when fewer than 4 or 8 modules exist. The
                            // rest matches mode 0.
                            Output.Log("Information", "", "wlanSourceMethodForBlk = " + m_wlanSourceMethodForBlk, "");
                            int mask = Convert.ToInt32(m_wlanSourcePorts[initIndex].ActiveMask);
                            int DutAntCountFromPMask = 0;
                            // A mask of zero or below skips the loop and leaves the count at 0.
                            while (mask > 0)
                            {
                                if ((mask & 0x01) > 0) ++DutAntCountFromPMask;
                                mask >>= 1;
                            }
                            Output.Log("Information", "", "DutAntCountFromPMask = " + DutAntCountFromPMask, "");

                            if (instCount > 4)
                            {
                                if (m_exmInsts.InstCount >= 8)
                                    instCount = 8;
                                else
                                    instCount = DutAntCountFromPMask;
                            }
                            else
                            {
                                if (m_exmInsts.InstCount >= 4)
                                    instCount = 4;
                                else
                                    instCount = DutAntCountFromPMask;

                                foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                                {
                                    if (moduleInst.ModuleIndex >= 4)
                                    {
                                        if (m_exmInsts.InstCount >= 8)
                                            instCount = 8;
                                        else
                                            instCount = m_exmInsts.InstCount;
                                    }
                                }
                            }

                            // This walk is the same as in mode 0, over the instCount chosen above.
                            for (int i = 0; i < instCount; i++)
                            {
                                if (activSourceCount < m_wlanSourcePorts[initIndex].ActiveInsts.Count)
                                {
                                    if (m_wlanSourcePorts[initIndex].ActiveInsts[activSourceCount].ModuleIndex == i)
                                    {
                                        ++activSourceCount;
                                    }
                                    else
                                        DummySrcIndexList.Add(i);
                                    ++activSourceIndex;
                                }
                                else
                                {
                                    if (activSourceIndex > 4)
                                    {
                                        DummySrcIndexList.Add(i);
                                        ++activSourceIndex;
                                    }
                                }
                            }

                            if (m_wlanSourcePorts[initIndex].FirstActiveInst.ModuleIndex >= 4)
                                activSourceIndex = 8;
                        }

                        // Here count is the position in the active list, not the module index.
                        // dumyWaveipsi, activSrcFreq and activSrcPower carry values out of the
                        // loop for the dummy sources.
                        int count = 0;
                        string dumyWaveipsi = null;
                        double activSrcFreq = 0, activSrcPower = 0;
                        foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                            // m_wlanRepeatCount is indexed here by position in the active list;
                            // count advances in both branches.
                            if (m_wlanRepeatCount[count] > 0)
                            {
                                int wlanRepeatCount = Math.Max(3, m_wlanRepeatCount[count++]);
                                string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");

                                // The ARB, modulation and RF output are switched off before the
                                // sequence files are generated for this module.
                                moduleInst.Write("SOUR:RAD:ARB OFF");
                                moduleInst.Write("OUTP:MOD OFF");
                                moduleInst.Write("OUTP OFF");
                                GenerateWaveformSeqfilesForMIMOWithDummyTRX(moduleInst, epsiStart, wlanRepeatCount, moduleInst.ModuleIndex);

                                moduleInst.Write("SOUR:LIST 0");
                                // dumyWaveipsi is overwritten by each module that takes this
                                // branch, so the dummies get the last such module's waveform. It
                                // stays null if no module takes this branch.
                                dumyWaveipsi = moduleInst.Query("SOUR:RAD:ARB:WAV?");
                                ConfigWaveformSequenceForDLMIMOForDummyTRX(initIndex, moduleInst, dumyWaveipsi, sourcesWereSynced, moduleInst.ModuleIndex);
                                // The table index is the sync group size minus one: 1 gives NON or
                                // NONE, 2 TWO, 3 THR, 4 FOUR, and 5 to 8 EIGH. A g_fwVersion below
                                // 1506 selects the "NON" spelling. The index must be 0 to 7, and a
                                // group of 0 or more than 8 throws IndexOutOfRangeException.
                                string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the < N9029A-505
                                string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                                string[] syncconfigSeq;
                                if (g_fwVersion < 1506)
                                    syncconfigSeq = syncSt;
                                else
                                    syncconfigSeq = syncSt2;

                                // Active and dummy modules alike get the configuration derived
                                // from activSourceIndex, so the whole group agrees on its size.
                                moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[activSourceIndex - 1]);
                            }
                            else
                            {
                                // A zero repeat count plays a single continuous waveform instead
                                // of sequence files, and passes sourcesWereSynced on. Only this
                                // branch sets the latch inside the loop, and it uses the module's
                                // own power.
                                count++;
                                string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");
                                ConfigWaveformContinuously(initIndex, moduleInst, epsiStart, sourcesWereSynced);
                                string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" }; //this is for the < N9029A-505
                                string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                                string[] syncconfigSeq;
                                if (g_fwVersion < 1506)
                                    syncconfigSeq = syncSt;
                                else
                                    syncconfigSeq = syncSt2;
                                moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[activSourceIndex - 1]);

                                if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                                {
                                    moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                    moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                                    if (SourcingSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                                    {
                                        moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                        moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                                    }
                                }
                            }
                            // After the loop, these hold the last active module's frequency and
                            // power, which every dummy copies.
                            activSrcFreq = moduleInst.SourceSettings.Frequency;
                            activSrcPower = moduleInst.SourceSettings.OutputPower;
                        }

                        foreach (int it in DummySrcIndexList)
                        {
                            // Dummies are addressed by slot index through m_exmInsts.Inst, not
                            // through the active list.
                            ConfigDummySourceForMIMOWithDummyIndex(m_exmInsts.Inst(it), dumyWaveipsi, m_exmInsts.Inst(it).ModuleIndex, activSrcFreq, activSrcPower);
                            string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" }; //this is for the < N9029A-505
                            string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                            string[] syncconfigSeq;
                            if (g_fwVersion < 1506)
                                syncconfigSeq = syncSt;
                            else
                                syncconfigSeq = syncSt2;
                            m_exmInsts.Inst(it).Write("SOUR:SYNC:CONF " + syncconfigSeq[activSourceIndex - 1]);
                        }

                        // Sync is started from module 0 only when it is not connected and the
                        // configuration is not NON or NONE. Connection is checked once more; on
                        // failure the method logs and returns before the trigger, leaving the
                        // armed flags unchanged.
                        if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0 && !m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON"))
                        {
                            m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                            if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0)
                            {
                                Output.Log("ERROR", "", "Source MIMO Sync Failed! ", "");
                                return;
                            }
                        }
                        Thread.Sleep(m_syncSourceSettlingDelayMs); //To reduce pulse-shaped waveform distortion during sync'ing
                        // The trigger is armed only for more than one active module, followed by a
                        // 300 ms pause.
                        if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)
                        {
                            m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                            bIsSourceListArmed = true;
                            bTrigArmedOnLastCommand = true;
                            Thread.Sleep(300);
                        }
                    }
                    else
                    {
                        //wave change, no retain sequence, repeat once.
                        int count = 0;
                        // In the contiguous case, m_wlanRepeatCount[0] alone chooses between
                        // sequence and continuous mode for every module. Inside the loop, the
                        // repeat count is indexed by module index, whereas the dummy branch
                        // indexes by list position.
                        if (m_wlanRepeatCount[count] > 0)
                        {
                            foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                            {
                                InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                                int wlanRepeatCount = Math.Max(3, m_wlanRepeatCount[moduleInst.ModuleIndex]);
                                string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");

                                moduleInst.Write("SOUR:RAD:ARB OFF");
                                moduleInst.Write("OUTP:MOD OFF");
                                moduleInst.Write("OUTP OFF");
                                GenerateWaveformSeqfiles(moduleInst, epsiStart, wlanRepeatCount);

                                moduleInst.Write("SOUR:LIST 0");

                                string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" }; //this is for the < N9029A-505
                                string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                                string[] syncconfigSeq;
                                if (g_fwVersion < 1506)
                                    syncconfigSeq = syncSt;
                                else
                                    syncconfigSeq = syncSt2;

                                // The sync configuration comes from the active count. The remote
                                // address test uses m_sourceStreamCount instead, so module 0 gets
                                // the address only when that stream count is 5 to 8.
                                moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1]);
                                if (moduleInst.ModuleIndex == 0 && syncconfigSeq[m_sourceStreamCount - 1].Contains("EIGH"))
                                {
                                    moduleInst.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                                }
                            }
                            // After every module has its files, the sequence is configured once
                            // through module 0, using module 0's currently selected waveform.
                            string dumyWaveipsi = m_exmInsts.Inst(0).Query("SOUR:RAD:ARB:WAV?");
                            ConfigWaveformSequenceForDLMIMO(initIndex, m_exmInsts.Inst(0), dumyWaveipsi);
                            if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                            {
                                foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                                {
                                    InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                                    moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                    moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                                    if (SourcingSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                                    {
                                        moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                        moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                            {
                                InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                                string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");
                                // This call uses the overload without sourcesWereSynced. The sync
                                // configuration here comes from m_sourceStreamCount rather than
                                // the active count.
                                ConfigWaveformContinuously(initIndex, moduleInst, epsiStart);
                                string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the < N9029A-505
                                string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                                string[] syncconfigSeq;
                                if (g_fwVersion < 1506)
                                    syncconfigSeq = syncSt;
                                else
                                    syncconfigSeq = syncSt2;
                                moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[m_sourceStreamCount - 1]);
                                if (moduleInst.ModuleIndex == 0 && syncconfigSeq[m_sourceStreamCount - 1].Contains("EIGH"))
                                {
                                    moduleInst.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                                }
                            }
                        }

                        // The sync start and failure handling match the dummy branch.
                        if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0 && !m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON"))
                        {
                            m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                            if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0)
                            {
                                Output.Log("ERROR", "", "Source MIMO Sync Failed! ", "");
                                return;
                            }
                        }
                        Thread.Sleep(m_syncSourceSettlingDelayMs); //To reduce pulse-shaped waveform distortion during sync'ing
                        if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)
                        {
                            // With several modules, the settling delay runs twice before the
                            // trigger is armed.
                            Thread.Sleep(m_syncSourceSettlingDelayMs); //To reduce pulse-shaped waveform distortion during sync'ing
                            m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                            bIsSourceListArmed = true;
                            bTrigArmedOnLastCommand = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This variant has no 80+80 path and no dummy sources. It takes the same sync and trigger
        /// steps as the contiguous case of WlanSourceInitMimo, sizing the sync configuration by the
        /// active count.
        /// </summary>
        private void WlanSourceInitMimoByNssNtx(InstIo MasterMIMOSourceInst, int initIndex, bool sourcesWereSynced)
        {
            string sourceWaveformName = "";
            if (m_wlanWlanSourceMethod == WlanSourceMethod.ARBLoad)
            {
            }
            else if (m_wlanWlanSourceMethod == WlanSourceMethod.ParamStd)
            {
                sourceWaveformName = m_wlanSourceStd[0];
            }


            // The unchanged-waveform path matches WlanSourceInitMimo, except that there is no
            // settling delay before the trigger.
            if (!b_wfmChangeFlag)
            {
                if (b_freqchangeFlag)
                {
                    ConfigFreqforDLMIMO(m_exmInsts.Inst(0));
                    Thread.Sleep(300);
                    ConfigPowerforDLMIMO(m_exmInsts.Inst(0));
                    Thread.Sleep(300);
                }
                else
                {
                    ConfigPowerforDLMIMO(m_exmInsts.Inst(0));
                }

                if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                {
                    foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                        moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                        if (m_exmInsts.Inst(0).SourceSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                        {
                            moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                        }
                    }
                }

                if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)//Only need the Sequence if it is a Multi-Stream. 
                {
                    if (!m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON"))
                    {
                        m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                    }
                    m_exmInsts.Inst(0).Query("*OPC?");
                    m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                    bIsSourceListArmed = true;
                    bTrigArmedOnLastCommand = true;
                }
            }
            else
            {
                //wave change, no retain sequence, repeat once.
                int count = 0;
                // m_wlanRepeatCount[0] chooses the mode for every module, and the per-module
                // repeat count is indexed by module index. Here both the sync configuration and
                // the remote-address test use the active count.
                if (m_wlanRepeatCount[count] > 0)
                {
                    foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                        int wlanRepeatCount = Math.Max(3, m_wlanRepeatCount[moduleInst.ModuleIndex]);
                        string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");

                        moduleInst.Write("SOUR:RAD:ARB OFF");
                        moduleInst.Write("OUTP:MOD OFF");
                        moduleInst.Write("OUTP OFF");
                        GenerateWaveformSeqfiles(moduleInst, epsiStart, wlanRepeatCount);

                        moduleInst.Write("SOUR:LIST 0");

                        string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" }; //this is for the < N9029A-505
                        string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                        string[] syncconfigSeq;
                        if (g_fwVersion < 1506)
                            syncconfigSeq = syncSt;
                        else
                            syncconfigSeq = syncSt2;

                        moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1]);
                        if (moduleInst.ModuleIndex == 0 && syncconfigSeq[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1].Contains("EIGH") )
                            moduleInst.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                    }
                    string dumyWaveipsi = m_exmInsts.Inst(0).Query("SOUR:RAD:ARB:WAV?");
                    ConfigWaveformSequenceForDLMIMO(initIndex, m_exmInsts.Inst(0), dumyWaveipsi);
                    if (m_model == InstrumentModel.VXT || m_model == InstrumentModel.MXG)
                    {
                        foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                        {
                            InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                            moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                            moduleInst.Write("SERVice:PRODuction:LATCh:VAL 0");
                            if (SourcingSettings.OutputPower > m_wlanRFblanckingModeSwitch)
                            {
                                moduleInst.Write("SERVice:PRODuction:LATCh:SELect \"Source RfBlankEnhance\"");
                                moduleInst.Write("SERVice:PRODuction:LATCh:VAL 1");
                            }
                        }
                    }
                }
                else
                {
                    foreach (InstIo moduleInst in m_wlanSourcePorts[initIndex].ActiveInsts)
                    {
                        InstIo.SourceSettings_t SourcingSettings = moduleInst.SourceSettings;
                        string epsiStart = moduleInst.Query("SOUR:RAD:ARB:WAV?");
                        ConfigWaveformContinuously(initIndex, moduleInst, epsiStart);
                        string[] syncSt = { "NON", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" }; //this is for the < N9029A-505
                        string[] syncSt2 = { "NONE", "TWO", "THR", "FOUR", "EIGH", "EIGH", "EIGH", "EIGH" };//this is for the >= N9029-505
                        string[] syncconfigSeq; 
                        if (g_fwVersion < 1506)
                            syncconfigSeq = syncSt;
                        else
                            syncconfigSeq = syncSt2;
                        // Each module's sync configuration is the active count minus one used as
                        // an index into the table, so at most eight modules can be active.
                        moduleInst.Write("SOUR:SYNC:CONF " + syncconfigSeq[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1]);
                        // Every active module gets the sync configuration. Module 0 also gets
                        // sync subsetting enabled.
                        if(moduleInst.ModuleIndex == 0)
                        {
                            if (syncconfigSeq[m_wlanSourcePorts[initIndex].ActiveInsts.Count - 1].Contains("EIGH"))
                            {
                                moduleInst.Write("SOUR:SYNC:REM:ADDR \"" + m_addresses[0] + "\"");
                            }
                            moduleInst.Write("SOUR:SYNC:SETT:ENAB ON");
                        }

                    }
                }

                // Sync is started if needed, but the connection is not checked again. For more
                // than one module, the trigger is armed with no settling delay.
                if (m_exmInsts.Inst(0).QueryInt("SOUR:SYNC:CONN?") == 0 && !m_exmInsts.Inst(0).Query("SOUR:SYNC:CONF?").Contains("NON"))
                {
                    m_exmInsts.Inst(0).Write("SOUR:SYNC:STAR");
                }
                if (m_wlanSourcePorts[initIndex].ActiveInsts.Count > 1)
                {
                    m_exmInsts.Inst(0).Write("SOUR:RAD:ARB:TRIG:INIT");
                    bIsSourceListArmed = true;
                    bTrigArmedOnLastCommand = true;
                }
            }
        }


        #endregion

        #endregion
    }
}
