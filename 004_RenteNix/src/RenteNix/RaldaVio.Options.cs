/*
 * Reads a line-based options file that sits beside the entry assembly and copies recognised values
 * into fields of RaldaVio and into per-section SettingsOverride objects. ParseOptionsFile opens
 * RenteNixOptions.ini, or RenteNixOptions.txt when the .ini is absent, and walks it one line at a
 * time. Lines containing '!' are skipped, bracketed lines start a new section whose
 * SettingsOverride is registered in optionalSettings, and every other line is tested against a
 * fixed chain of lowercase key substrings. Only the four ModAnalysis keys write into the current
 * section's SettingsOverride; every other key writes a class field, so the last line carrying that
 * key anywhere in the file decides its value. When neither file exists the method returns without
 * changing any state.
 */
using Agilent.Interceptor.Framework;

namespace RenteNix
{
    public partial class RaldaVio : InterceptorBehavior
    {
        /// <summary>
        /// Runs as a single pass with no return value; its whole effect is the fields and
        /// optionalSettings entries it writes while reading. Nothing here catches exceptions, so a
        /// malformed number on any line makes a Parse call throw out of this method, and the lines
        /// after it are not read.
        /// </summary>
        private void ParseOptionsFile()
        //read in the options file
        {
            //get options file name and path

            string pSessionFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\RenteNixOptions.ini";
            // Both candidate paths are built from the directory of the entry assembly, not from
            // the current working directory, by joining with a backslash; for a directory D this
            // gives D\RenteNixOptions.ini and D\RenteNixOptions.txt. Moving the executable
            // therefore moves where the options are looked for.
            string pSessionTextFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\RenteNixOptions.txt";
            // Holds the name taken from the most recent section header; it is reassigned only when
            // a header line is read, so it keeps the previous header's name between headers.
            string sConnect = "";
            // This first SettingsOverride receives any ModAnalysis values that appear before the
            // first section header, but this method never adds it to optionalSettings; each header
            // line replaces it with a fresh object that is registered. ModAnalysis lines placed
            // above every header therefore reach no stored section.
            SettingsOverride pOptionOverride = new SettingsOverride();

            // When neither file exists the whole body is skipped, so every field keeps the value
            // it had before the call and optionalSettings gains no entries; no log line is written
            // in that case either.
            if (System.IO.File.Exists(pSessionFile) || System.IO.File.Exists(pSessionTextFile))
            {
                System.IO.StreamReader pOptionsFile;
                // The .ini name is tested first, so when both files exist only the .ini is read
                // and the .txt is never opened; the .txt is used only when the .ini is absent.
                if (System.IO.File.Exists(pSessionFile))
                {
                    pOptionsFile = System.IO.File.OpenText(pSessionFile);
                }
                else
                {
                    pOptionsFile = System.IO.File.OpenText(pSessionTextFile);
                }
                string sLine;
                // Written once per call as soon as either file is found, before any line is read,
                // so it appears even when the file holds no recognised keys at all.
                Output.Log("Information", "", "Settings file found", "The following settings will be overridden");

                // ReadLine returns null only at end of file, which ends the loop; blank lines come
                // back as empty strings, match no test below and so have no effect.
                while ((sLine = pOptionsFile.ReadLine()) != null)
                {
                    // A '!' anywhere in the line, not only at its start, turns the whole line into
                    // a comment; a value, key or section header that contains '!' is therefore
                    // dropped as well, e.g. "ResultDisplay=1 !x" sets nothing.
                    if (sLine.Contains("!"))
                    {
                        continue;
                    }
                    // Header detection runs before any key test, so a line holding both '[' and
                    // ']' is always taken as a section header even when it also names a key; the
                    // brackets may sit anywhere on the line and in either order.
                    if (sLine.Contains("[") && sLine.Contains("]"))
                    {
                        // Every bracket is removed wherever it occurs and the remainder is split
                        // on '.', so only the text before the first dot names the section; e.g.
                        // "[RATE_A.Extra]" becomes "RATE_A.Extra" and then pTest[0] is "RATE_A".
                        string[] pTest = sLine.Replace("[", "").Replace("]", "").Split('.');
                        // Split always returns at least one element, even for an empty string, so
                        // this test always passes and sConnect is always replaced by the first
                        // part of the header.
                        if (pTest.Length > 0)
                        {
                            sConnect = pTest[0];
                        }
                        // A new SettingsOverride per header keeps ModAnalysis values from one
                        // section out of the next; every ModAnalysis line after this header writes
                        // into this object until the next header replaces it.
                        pOptionOverride = new SettingsOverride();
                        // The key stored in optionalSettings is the section name with every
                        // uppercase "RATE" replaced by "WIFI", case-sensitively; e.g. "RATE_A"
                        // becomes "WIFI_A", "RATE_RATE" becomes "WIFI_WIFI", while "rate_a" stays
                        // "rate_a". The object is added at the header, before any of that
                        // section's value lines are read.
                        optionalSettings.Add(sConnect.Replace("RATE", "WIFI"), pOptionOverride);
                    }
                    else if (sLine.ToLower().Contains("modanalysissearchlength"))
                    {
                        // From here on each branch tests the lowercased line with Contains, so
                        // keys match case-insensitively and anywhere in the line, including inside
                        // the value text; only the first matching branch in the chain runs.
                        // Split('=') puts the text between the first and second '=' in pTest[1],
                        // so "a=b=c" yields "b" as the value.
                        string[] pTest = sLine.Split('=');
                        // This branch has no length check and no ';' handling: a line without '='
                        // throws IndexOutOfRangeException, and a value such as "12.5;x" throws
                        // FormatException. double.Parse reads with the current culture, so the
                        // decimal separator in the file must match that culture.
                        pOptionOverride.ModAnalysisSearchLength = double.Parse(pTest[1]);
                        // Logging happens only after the parse succeeds, so a value that fails to
                        // parse is never logged; the logged text is the raw pTest[1], spaces
                        // included.
                        Output.Log("Information", "", "ModAnalysisSearchLength = " + pTest[1], "");
                    }
                    else if (sLine.ToLower().Contains("modanalysismeasinterval"))
                    {
                        string[] pTest = sLine.Split('=');
                        // int.Parse accepts leading and trailing whitespace, so
                        // "ModAnalysisMeasInterval = 10" stores 10, but a fractional "10.5" or a
                        // trailing ";note" throws because this branch, like the other ModAnalysis
                        // ones, parses the whole value text.
                        pOptionOverride.ModAnalysisMeasInterval = int.Parse(pTest[1]);
                        Output.Log("Information", "", "ModAnalysisMeasInterval = " + pTest[1], "");
                    }
                    else if (sLine.ToLower().Contains("modanalysismeasoffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        // Stored in the current section's object; before the first header it lands
                        // in the initial object that is never registered, so the value has no
                        // stored effect.
                        pOptionOverride.ModAnalysisMeasOffset = int.Parse(pTest[1]);
                        Output.Log("Information", "", "ModAnalysisMeasOffset = " + pTest[1], "");
                    }
                    else if (sLine.ToLower().Contains("modanalysisresultlength"))
                    {
                        string[] pTest = sLine.Split('=');
                        // "auto" is compared exactly after lowercasing, so "AUTO" or "Auto" select
                        // state 1, but any surrounding space, as in "ModAnalysisResultLength =
                        // auto", makes the comparison fail and sends " auto" to int.Parse, which
                        // throws.
                        if (pTest[1].ToLower() == "auto")
                        {
                            // State 1 leaves ModAnalysisResultLength untouched, so the object
                            // keeps whatever length it held when the header created it.
                            pOptionOverride.ModAnalysisResultLengthState = 1;
                            Output.Log("Information", "", "ModAnalysisResultLengthState = 1", "");
                        }
                        else
                        {
                            pOptionOverride.ModAnalysisResultLength = int.Parse(pTest[1]);
                            // A numeric value sets both the length and state 0; e.g.
                            // "ModAnalysisResultLength=400" stores 400 and state 0. The state is
                            // written after the length, so a failing parse leaves both unchanged.
                            pOptionOverride.ModAnalysisResultLengthState = 0;
                            Output.Log("Information", "", "ModAnalysisResultLength = " + pTest[1], "");
                            // Two log lines are written for the numeric case, one for the length
                            // and one for the state, while the auto case writes only the state
                            // line.
                            Output.Log("Information", "", "ModAnalysisResultLengthState = 0", "");
                        }
                    }
                    else if (sLine.ToLower().Contains("additionalinstrument"))
                    {
                        string[] pTest = sLine.Split('=');
                        // Without an '=' the array is not reassigned, so the loop below walks
                        // whatever m_addresses already held from an earlier line or from its
                        // initial value.
                        if (pTest.Length > 1)
                        {
                            // Unlike the single-value keys, every ';'-separated entry is kept;
                            // e.g. "AdditionalInstrument = A1 ; B2" gives [" A1 ", " B2"] before
                            // cleanup, and a trailing ';' adds one more, empty entry. A later
                            // additionalinstrument line replaces the whole array rather than
                            // appending to it.
                            m_addresses = pTest[1].Split(';');
                        }
                        for (int i = 0; i < m_addresses.Length; i++)
                        {
                            // All spaces inside an entry are removed, not only at its ends, so " A
                            // 1 " becomes "A1"; tabs are not spaces and stay in place.
                            m_addresses[i] = m_addresses[i].Replace(" ", "");
                            // One log line per entry, including any empty entry produced by a
                            // trailing ';'.
                            Output.Log("Information", "", "Additional Instrument = " + m_addresses[i], "");
                        }
                    }
                    else if ((sLine.ToLower().Contains("arbsourcesettlingdelayms")) && !(sLine.ToLower().Contains("wlanarbsourcesettlingdelayms")))
                    {
                        // The exclusion in the test above is needed because
                        // "wlanarbsourcesettlingdelayms" contains "arbsourcesettlingdelayms";
                        // without it the longer key would be captured here and its own branch
                        // further down would never run.
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Only the part before the first ';' is parsed, which lets a note
                            // follow the number; e.g. "ArbSourceSettlingDelayMs = 50 ; note"
                            // splits to " 50 ", which int.Parse accepts as 50. An empty value such
                            // as "ArbSourceSettlingDelayMs=" throws FormatException.
                            m_arbSourceSettlingDelayMs = int.Parse((pTest[1].Split(';'))[0]);
                            // The log prints the whole text after '=', including any ';' note, so
                            // the logged and stored values can differ; e.g. "50;note" is logged
                            // while 50 is stored.
                            Output.Log("Information", "", "ArbSourceSettlingDelayMs  = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("syncsourcesettlingdelayms"))
                    {
                        // A line without '=' leaves pTest with one element, and this Length test
                        // then skips it silently rather than throwing, unlike the ModAnalysis
                        // branches above.
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Written to a class field, not to the section's SettingsOverride, so
                            // section headers do not scope it; a later line with this key in any
                            // section overwrites the value.
                            m_syncSourceSettlingDelayMs = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "syncSourceSettlingDelayMs  = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("wlanarbsourcesettlingdelayms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Reached only because the arbsourcesettlingdelayms test earlier
                            // excludes lines containing this longer key; moving this branch above
                            // that one would not change which branch a line takes, since the
                            // exclusion already separates them.
                            m_wlanArbSourceSettlingDelayMs = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanArbSourceSettlingDelayMs   = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan_evm_average_num"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlan_EVM_Average_Num = 4;avg" stores 4, because the key test
                            // lowercases the line and the value keeps only the text before ';'.
                            m_wlanevmaveragenum = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlan_evm_average_num  = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("analyzerremotesyncdelayms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The log label here reads analyzerRemoteSyncDelayms, while the key
                            // matched is analyzerremotesyncdelayms in any letter case.
                            m_AnaylzerRemotesyncDelayMs = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "analyzerRemoteSyncDelayms  = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("resultdisplay"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // No key tested earlier in the chain contains "resultdisplay", so such
                            // a line reaches this branch; a value of "2" stores 2.
                            m_resultDisplay = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "ResultDisplay = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("scpiversion"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The whole text after '=' is stored as-is, with no ';' split and no
                            // trimming, so "SCPIVersion = X ; note" stores " X ; note" including
                            // the spaces.
                            m_SCPIVersion = pTest[1];
                            Output.Log("Information", "", "SCPIVersion = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("numtrxmaxlimit"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int, so "NumTrxMaxLimit = 8" stores 8 and "8.0" throws
                            // FormatException.
                            m_numTrxMaxLimit = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "NumTrxMaxLimit = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("iscalneeded"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "iscalneeded" and "iscalcheck" share the prefix "iscal" but neither
                            // contains the other, so each key reaches its own branch regardless of
                            // their order.
                            m_iscalNeeded = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "iscalneeded = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("iscalcheck"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Same parsing rule as above: the first ';' part, parsed with
                            // int.Parse, logged in full.
                            m_iscalCheck = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "iscalcheck = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("11axtemp"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // No log call is made for this key or for any key from here through
                            // sequencetriggersetup, so their values are applied without any record
                            // in the log.
                            m_11axTemp = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("11axheltf"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // String settings keep the first ';' part without trimming, so
                            // "11axHeLTF = X ; n" stores " X " with its spaces; compare the 11b
                            // filter type and EVM standard below, which are trimmed and
                            // lowercased.
                            m_wlan11axHeLTF = (pTest[1].Split(';'))[0];
                        }
                    }
                    else if (sLine.ToLower().Contains("11axgi"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Stored untrimmed and in its original case; only the key is matched
                            // case-insensitively.
                            m_wlan11axGI = (pTest[1].Split(';'))[0];
                        }
                    }
                    else if (sLine.ToLower().Contains("11axevalmode"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // A value with no ';' is taken whole, e.g. "11axEvalMode=Y" stores
                            // "Y".
                            m_wlan11axEvalMode = (pTest[1].Split(';'))[0];
                        }
                    }
                    else if (sLine.ToLower().Contains("loopbacktest"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "LoopbackTest = 1" stores 1; a missing '=' leaves the field
                            // unchanged.
                            m_wlanloopbackTest = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmfreqsync"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; a value like "on" throws FormatException rather
                            // than being ignored.
                            m_wlanevmFreqSync = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmpilottracking_ph"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key is a substring test on a shortened name, so any line
                            // containing "evmpilottracking_ph", e.g. one spelling out
                            // "evmpilottracking_phase", lands here.
                            m_wlanevmPilotTracking_Phase = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmpilottracking_amp"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The three pilot-tracking keys differ after the underscore ("_ph",
                            // "_amp", "_tim"), so none of them captures another's line.
                            m_wlanevmPilotTracking_Amp = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmpilottracking_tim"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Like the other two, the shortened key also matches a longer spelling
                            // such as "evmpilottracking_timing".
                            m_wlanevmPilotTracking_Timing = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmiqcompensation"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The field name carries FromIniFile, but a value read from the .txt
                            // file is stored here in exactly the same way.
                            m_wlanevmIqCompensationFromIniFile = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("rangesearch"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "RangeSearch = 0" stores 0; the key is lowercased before matching,
                            // so "RANGESEARCH" matches too.
                            m_wlanRangeSearch = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("equalizersmoothingenable"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "equalizersmoothingenable" and "equalizersmoothinglen" share the
                            // prefix "equalizersmoothing" but neither contains the other, so their
                            // order in the chain does not matter.
                            m_wlanEqSmoothing = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("equselltf"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "equselltf" is matched as written; a line must carry that exact
                            // sequence of letters, in any case.
                            m_wlanEqUseLLTF = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("equalizersmoothinglen"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int, so a length of "3" stores 3 and "3.5" throws.
                            m_wlanEqSmoothinglen = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("activeantennathreshold"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; a negative value such as "-40" is accepted by
                            // int.Parse and stored as -40.
                            m_wlanActAntThreshold = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("symbolclockcomp"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Reached only if no earlier key occurs in the line, so a value
                            // containing an earlier key name would be captured by that earlier
                            // branch instead.
                            m_wlanSymbolClockComp = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("11axstreamcount"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key is "11axstreamcount", while the field it fills is
                            // m_wlan11axsteamcount; a file line must use the key spelling.
                            m_wlan11axsteamcount = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wfmmarkerimprove"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "WfmMarkerImprove=1;x" stores 1 and never logs, since this branch
                            // has no log call.
                            m_wlanSourceWfmMarkerImprove = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("maskstandard"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Stored as a string with its spaces, taken from the text before the
                            // first ';'.
                            m_wlanMaskStandard = (pTest[1].Split(';'))[0];
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanrfbmode"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key is "wlanrfbmode"; a line spelling the name out in full would
                            // not contain this sequence and would not match here.
                            m_wlanRFblanckingModeSwitch = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("sources2marker"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int from the text before the first ';'.
                            m_wlanSourceS2Marker = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("commandscheck"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Sets m_wlanCommandsCheck directly; the errorcheck branch below can
                            // also write it, so whichever of the two lines comes later in the file
                            // decides the final value.
                            m_wlanCommandsCheck = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("errorcheck"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "commandscheck" does not contain "errorcheck", so an errorcheck line
                            // always reaches this branch rather than the one above.
                            m_wlanErrorCheck = int.Parse((pTest[1].Split(';'))[0]);
                            if (m_wlanErrorCheck == 0)
                            {
                                // Only errorcheck = 0 forces commands checking on; any other value
                                // leaves it alone. E.g. CommandsCheck=0 then ErrorCheck=0 ends
                                // with m_wlanCommandsCheck 1, but ErrorCheck=0 then
                                // CommandsCheck=0 ends with 0.
                                m_wlanCommandsCheck = 1;
                            }
                        }
                    }
                    else if (sLine.ToLower().Contains("evmmultiburstfilter"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "evmmultiburstfilter" and "evmmultiburstdetection" share
                            // "evmmultiburst" but differ afterwards, so each key reaches its own
                            // branch.
                            m_wlanEvmMultiBurstFilter = int.Parse((pTest[1].Split(';'))[0]); ;
                        }
                    }
                    else if (sLine.ToLower().Contains("ofdmaautosense"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int from the text before ';'; no log call is made.
                            m_wlanOfdmaAutoSense = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("evmmultiburstdetection"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Checked after ofdmaautosense; no earlier key is a substring of
                            // "evmmultiburstdetection", so such a line arrives here.
                            m_wlanEvmMultiBurstDetection = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("clipfegain"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "ClipFeGain = 6" stores 6; a value with a decimal point throws.
                            m_wlanclipfegain = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11beq"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlan11beq" does not appear inside "wlan11bevmstandard" or
                            // "wlan11bfilteralpha", so lines for those keys pass this test and
                            // reach their own branches.
                            m_wlan11bEq = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11bfilteralpha"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed with double.Parse in the current culture, so "0.5" stores 0.5
                            // only where '.' is that culture's decimal separator.
                            m_wlan11bfilterAlpha = double.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11bfiltertype"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The value is cut at ';', trimmed and lowercased, so " ABC ; x"
                            // stores "abc"; an empty value stores an empty string rather than
                            // throwing.
                            m_wlan11bFilterType = ((pTest[1].Split(';'))[0].Trim()).ToLower(); ;
                        }
                    }
                    else if (sLine.ToLower().Contains("sourcecontinuoustx"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; "SourceContinuousTx=1" stores 1.
                            m_wlanListSourceContTx = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11bevmstandard"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Trimmed and lowercased like the filter type above, so letter case
                            // and surrounding spaces in the file do not matter for this value.
                            m_wlan11bEvmStandard = ((pTest[1].Split(';'))[0].Trim()).ToLower();
                        }
                    }
                    else if (sLine.ToLower().Contains("sequencetriggersetup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "sequencetriggersetup" does not occur inside
                            // "sequencesemtriggersetup", because "sem" sits between "sequence" and
                            // "trigger", so the SEM key below still reaches its own branch.
                            m_wlanSequenceTriggerSetup = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("sequencesemtriggersetup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            m_wlanSequenceSemTriggerSetup = int.Parse((pTest[1].Split(';'))[0]);
                            // Logging resumes with this key; the logged text is the full value
                            // after '=', including any ';' note.
                            Output.Log("Information", "", "sequenceSemtriggersetup = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("mimoevmtriggersetup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "mimoevmtriggersetup" and "mimosemtriggersetup" differ in one letter
                            // group, so neither captures the other's line.
                            m_wlanMimoEvmTriggerSetup = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "mimoevmtriggersetup = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("mimosemtriggersetup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Stored as an int and logged; a line without '=' is skipped silently.
                            m_wlanMimoSemTriggerSetup = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "mimosemtriggersetup = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("simplepowetriggersetup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key is spelled "simplepowetriggersetup", and a line must contain
                            // that exact spelling to match; "simplepowertriggerleveloffset" does
                            // not contain it.
                            m_simplepowetriggersetup = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansequencerfbtriggerusethreshold"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full, e.g. "=1;x" logs "1;x" and
                            // stores 1.
                            m_wlanSequenceRFBTriggerUseThreshold = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansequencerfbtriggerusethreshold = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlandutpayloadlen"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "WlanDutPayloadLen = 1000" stores 1000; values beyond the int range
                            // make int.Parse throw OverflowException.
                            m_wlandutPayloadLen = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansflenable"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlansflenable = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantriggertimeout"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlantriggertimeout" is not contained in
                            // "wlanlistmodetriggertimeout", so the list-mode key further down is
                            // not captured here.
                            m_wlantriggertimeoutlen = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmimoresync"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int from the part before ';'.
                            m_wlanMimoResync = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmimospeedopt"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // No earlier key is a substring of "wlanmimospeedopt", so such a line
                            // arrives here.
                            m_wlanMimoSpeedOpt = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantriggerlevelfromxtt"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; "1" stores 1.
                            m_wlanTriggerLevelFromXtt = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("simplepowermeasureleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int, so an offset such as "-3" is accepted and "-3.5"
                            // throws.
                            m_simplepowermeasureleveloffset = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("simplepowertriggerleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Differs from the previous key only in "trigger" versus "measure", so
                            // each line reaches its own branch.
                            m_simplepowertriggerleveloffset = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantriggerholdoffseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The trigger holdoff keys in this run differ only by inner words and
                            // none contains another; e.g. "wlantriggerholdofftypeseqan" lacks the
                            // substring "wlantriggerholdoffseqan" because of "type", so each key
                            // reaches its own branch.
                            m_wlantriggerholdoffseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantriggerholdoffseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanverificationtriggerholdoffseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlanverificationtriggerholdoffseqan" is not a substring of the 11ag
                            // or 11b variants below, because "for11ag" or "for11b" sits between
                            // "verification" and "trigger".
                            m_wlanVerificationtriggerholdoffseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanverificationtriggerholdoffseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanverificationfor11agtriggerholdoffseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanVerificationFor11agtriggerholdoffseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanverificationfor11agtriggerholdoffseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanverificationfor11btriggerholdoffseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full, like the 11ag variant above.
                            m_wlanVerificationFor11btriggerholdoffseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanverificationfor11btriggerholdoffseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantriggerholdofftypeseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlantriggerholdofftypeseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantriggerholdofftypeseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlancalibrationtriggerholdofftypeseqan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanCalibrationtriggerholdofftypeseqan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlancalibrationtriggerholdofftypeseqan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanextratriggerdelay"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int without logging.
                            m_wlanextratriggerdelay = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanacqduration"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Stored into wlan_acqDuration; "WlanAcqDuration = 5;x" stores 5.
                            wlan_acqDuration = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("changemasksleeptime"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Stored into wlan_changeMaskSleepTime as an int; no log call.
                            wlan_changeMaskSleepTime = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpcretrycount"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; "3" stores 3.
                            m_wlantpcretrycount = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanwaveformonthefly"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlanwaveformonthefly = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanwaveformfwgeneration"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlanwaveformfwgeneration = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpcspeedup"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanTpcSpeedup = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpcspeedup = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpclength_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed with double.Parse, so fractional values are accepted; the log
                            // label omits the _us suffix that the key carries.
                            m_wlanTpcCaptureLen = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpclength = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("wlantpcoffset_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Same double parsing and culture rule as the length above;
                            // "wlantpcoffset_us = 12.5" stores 12.5 in a culture using '.'.
                            m_wlanTpcCaptureOffset = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpcoffset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanxtaltriggertype"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanXtalTriggerType = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanxtaltriggertype = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanxtaltriggerleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanXtalTriggerLevelOffset = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanxtaltriggerleveloffset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpctriggerleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlantpcTriggerLevelOffset = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpctriggerleveloffset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanftmsemtriggerdelaysiso"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed with double.Parse and not logged.
                            m_wlanFtmSemTriggerDelaySiso = double.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanftmsemacquisitiontimesiso"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed with double.Parse and not logged;
                            // "wlanftmsemacquisitiontimesiso" does not contain the trigger-delay
                            // key above, so each goes to its own branch.
                            m_wlanFtmSemAcquisitionTimeSiso = double.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanftmsemacquisitionnumbersiso"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // This SISO count is the only one of the SISO SEM keys that logs, and
                            // it is parsed as an int.
                            m_wlanFtmSemAcquisitionNumberSiso = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanftmsemacquisitionnumbersiso = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanftmsemtriggerdelaymimo"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The MIMO trigger delay mirrors the SISO one: a double, not logged.
                            m_wlanFtmSemTriggerDelayMimo = double.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanftmsemacquisitiontimemimo"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as a double with no log call.
                            m_wlanFtmSemAcquisitionTimeMimo = double.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansemspanoffset20"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlansemspanoffset20" is not contained in "wlansemspanoffset160", so
                            // each of the four span-offset keys matches only its own line; a key
                            // such as "wlansemspanoffset200" would, however, be caught by this
                            // branch.
                            m_wlanSemSpanOffset20 = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansemspanoffset40"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlanSemSpanOffset40 = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansemspanoffset80"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlanSemSpanOffset80 = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansemspanoffset160"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int with no log call.
                            m_wlanSemSpanOffset160 = int.Parse((pTest[1].Split(';'))[0]);
                        }
                    }
                    else if (sLine.ToLower().Contains("wlandiscardwrongmeasurement"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlandiscardwrongmeasurement = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlandiscardwrongmeasurement = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanseqacqtime_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int, so the _us value must be a whole number; "10.5"
                            // throws.
                            m_wlanSeqAcqTime_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanseqacqtime_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanseqmeastime_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged.
                            m_wlanSeqMeasTime_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanseqmeastime_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmimomeastime_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged; the key "wlanmimomeastime_us" is not
                            // contained in "wlanseqmeastime_us", so the two do not collide.
                            m_wlanWlanMimoMeasTime_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanmimomeastime_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpcbeforedelay_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlantpcbeforedelay_ms = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpcbeforedelay_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantpcafterdelay_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlantpcafterdelay_ms = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantpcafterdelay_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmaskmulacq"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlanmaskmulacq" is not a substring of "wlanmimomaskmulacq", because
                            // "mimo" sits between "wlan" and "mask", so the MIMO key below still
                            // gets its own branch.
                            m_wlanMaskMultipleAcq = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanmaskmulacq = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmimomaskmulacq"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanMimoMaskMultipleAcq = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanmimomaskmulacq = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlantrigtypeforseqmaskoffsetnumber"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key ends in "number" while the field ends in "Numb"; a file line
                            // must use the key spelling.
                            m_wlanTrigTypeForSeqMaskOffsetNumb = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlantrigtypeforseqmaskoffsetnumber = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlancomplexcorrection"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlancomplexcorrection = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlancomplexcorrection = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11axofdmasisotriggertype"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlan11axOfdmaSisoTriggerType = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlan11axofdmasisotriggertype = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlan11axofdmasisotriggerleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlan11axofdmasisotriggerleveloffset" does not contain
                            // "wlan11axofdmasisotriggertype", so it reaches this branch.
                            m_wlan11axOfdmaSisoTriggerLevelOffset = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlan11axofdmasisotriggerleveloffset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanmimoinitmethod"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged under the label wlanMimoInitMethod.
                            m_wlanMimoInitMethod = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanMimoInitMethod = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodetriggertimeout"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanListModetriggertimeoutlen = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodetriggertimeout = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodetriggerleveloffset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanListModetriggerLevelOffset = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodetriggerleveloffset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodeacqmeasoffset_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int, so this _ms offset takes whole numbers only.
                            m_wlanListModeAcqMeasOffset_ms = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodeacqmeasoffset_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodeastevmmeasoffset_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Unlike the acquisition offset above, this one is a double, so "1.5"
                            // is accepted.
                            m_wlanListModeAstEvmMeasOffset_ms = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodeastevmmeasoffset_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansenselistmodeastsemmeasoffset_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key tested is "wlansenselistmodeastsemmeasoffset_ms", while the
                            // log text shows "wlanlistmodeastsemmeasoffset_ms"; a file line must
                            // carry the longer name to be applied.
                            m_wlanListModeAstSemMeasOffset_ms = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodeastsemmeasoffset_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansenselistmodemeaslength_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // As above, the key requires "wlansense..." while the log label reads
                            // "wlanlistmodemeaslength_ms"; the value is parsed as a double.
                            m_wlanListModeMeasLength_ms = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodemeaslength_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcelistmodeoptpacket"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The key is "wlansourcelistmodeoptpacket", while the field it sets is
                            // m_wlanSourceListmodePacketCountAdjust; only the key spelling matters
                            // in the file.
                            m_wlanSourceListmodePacketCountAdjust = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcelistmodeoptpacket = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcelistmodemeasoffsetbefore_ms"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as a double and logged in full.
                            m_wlansourcelistmodemeasoffsetbefore_ms = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcelistmodemeasoffsetbefore_ms = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodesimulationenable"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed with double.Parse, so "1" and "1.0" both store 1.0.
                            m_wlanlistmodesimulation = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanlistmodesimulation = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanlistmodesimulationresult"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Like SCPIVersion, the whole text after '=' is kept with no ';' split
                            // or trimming.
                            m_wlanlistmodesimulationResult = pTest[1];
                            Output.Log("Information", "", "wlanlistmodesimulationresult = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanwfmgenheadidlelength"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlanwfmgenheadidlelength = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanwfmgenheadidlelength = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlanwfmgensamplerate"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int into m_wlansourcewfmgensamplerate_mhz, so a
                            // fractional rate such as "160.5" throws FormatException.
                            m_wlansourcewfmgensamplerate_mhz = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlanwfmgensamplerate = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmloadingmethod"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmloadingmethod = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmloadingmethod = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcemethodforsinglechain"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "wlansourcemethodforsinglechain" and "wlansourcemethodforblk" share
                            // "wlansourcemethodfor" but diverge after it, so neither captures the
                            // other.
                            m_wlanSourceMethodForSingleChain = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcemethodforsinglechain = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("completepreset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_completePreset = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "completepreset = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("deletecorrectiontablesonpreset"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_deleteCorrectionTables = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "deletecorrectiontablesonpreset = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("sourcebtpa"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "sourcebtpa" is not contained in "sourcebtlosses", so each key
                            // reaches its own branch.
                            m_sourceBtPa = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "sourcebtpa = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("setauxasdownlink"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_setAuxAsDownlink = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "setauxasdownlink = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("sourcebtlosses"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as a double, so a fractional value such as "1.5" is accepted
                            // where the culture uses '.'.
                            m_sourceBtLosses = double.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "sourcebtlosses = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("pathlosstableresetmethod"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_PathLossTableResetMethod = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "pathlosstableresetmethod = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("sourcezigbeepa"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_sourceZigbeePa = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "sourcezigbeepa = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmidletime_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmidletime_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmidletime_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs0_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The HE play-timing keys end in "_us", and that suffix keeps
                            // "hemcs1_us" from matching "hemcs10_us" or "hemcs11_us" lines,
                            // because there the "1" is followed by "0" or "1" rather than by
                            // "_us".
                            m_wlansourcewfmplaytimingforhemcs0_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs0_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs1_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Same int parse and log pattern; only a line containing "hemcs1_us"
                            // exactly lands here.
                            m_wlansourcewfmplaytimingforhemcs1_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs1_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs2_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs2_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs2_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs3_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs3_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs3_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs4_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs4_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs4_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs5_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs5_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs5_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs6_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs6_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs6_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs7_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs7_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs7_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs8_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs8_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs8_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs9_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforhemcs9_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs9_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs10_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Reached for "hemcs10_us" lines because the "hemcs1_us" test above
                            // fails on them.
                            m_wlansourcewfmplaytimingforhemcs10_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs10_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhemcs11_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Reached for "hemcs11_us" lines for the same reason, the "_us" suffix
                            // separating it from "hemcs1_us".
                            m_wlansourcewfmplaytimingforhemcs11_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhemcs11_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs0_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The VHT keys follow the same pattern as the HE ones, and "_us"
                            // likewise keeps "vhtmcs1_us" from matching "vhtmcs10_us" or
                            // "vhtmcs11_us".
                            m_wlansourcewfmplaytimingforvhtmcs0_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs0_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs1_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs1_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs1_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs2_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs2_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs2_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs3_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs3_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs3_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs4_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs4_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs4_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs5_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs5_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs5_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs6_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs6_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs6_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs7_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs7_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs7_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs8_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs8_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs8_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs9_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs9_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs9_us = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs10_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs10_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs10_us = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforvhtmcs11_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_wlansourcewfmplaytimingforvhtmcs11_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforvhtmcs11_us = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforlegacy_us"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // "legacy_us" shares no HE or VHT substring, so such a line arrives
                            // here.
                            m_wlansourcewfmplaytimingforlegacy_us = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforlegacy_us = " + pTest[1], "");
                        }
                    }

                    else if (sLine.ToLower().Contains("wlansourcewfmplaytimingforhepowerlevel"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int; this key has no "_us" suffix, unlike the
                            // play-timing keys above.
                            m_wlansourcewfmplaytimingforhepowerlevel = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "wlansourcewfmplaytimingforhepowerlevel = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("testmodeenable_wlan"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The three test-mode keys differ only after "testmodeenable_", so
                            // each sets its own field.
                            m_TestModeEnable_Wlan = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "testmodeenable_wlan = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("testmodeenable_bt"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_TestModeEnable_Bt = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "testmodeenable_bt = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("testmodeenable_zigbee"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_TestModeEnable_Zigbee = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "testmodeenable_zigbee = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansourcemethodforblk"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // The log label here includes the m_ prefix of the field name.
                            m_wlanSourceMethodForBlk = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "m_wlanSourceMethodForBlk = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("wlansempeakmargin"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged with the m_ prefix in its label.
                            m_wlansempeakmargin = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "m_wlansempeakmargin = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("uxmsourceport"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_uxmSourcePort = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "uxmsourceport = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("removefirstsourcestep"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_removeFirstSourceStep = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "removefirstsourceStep = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("offsetatlowseqanranges"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Parsed as an int and logged in full.
                            m_offsetAtLowSeqanRanges = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "offsetatlowseqanranges = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("numbersourcesteplow"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // Matches "numbersourcesteplow" anywhere in the line, so a key written
                            // "NumberSourceStepsLowLevel" would not match, because an "s" sits
                            // between "step" and "low".
                            m_numberSourceStepsLowLevel = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "numbersourcesteplow = " + pTest[1], "");
                        }
                    }
                    else if (sLine.ToLower().Contains("offsetpeakpowermargin"))
                    {
                        string[] pTest = sLine.Split('=');
                        if (pTest.Length > 1)
                        {
                            // This is the last test in the chain: a line matching none of the keys
                            // falls through every branch and is ignored without any log entry.
                            m_offsetPeakPowerMargin = int.Parse((pTest[1].Split(';'))[0]);
                            Output.Log("Information", "", "offsetpeakpowermargin = " + pTest[1], "");
                        }
                    }
                }
                // Close is reached only when the loop hits end of file; a Parse exception raised
                // inside the loop leaves the method before this line runs.
                pOptionsFile.Close();
            }
        }
    }
}
