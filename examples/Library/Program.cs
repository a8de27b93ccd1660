// Library example (examples/Library): a caller's part for parts 002 (Platform) and 003 (Platform.Ext)
// as libraries and no more. It converts channels with each channel table (the directions it has) and
// one power with ConversionFormula, writes the library's trace through a FileTraceListener
// (Library.log beside Library.exe), saves the settings files (Config beside Library.exe) and reads
// them back, then opens the ExtInstrument at the address in Library.ini, loads a sequence saved to
// and read back from a sequence file, runs it and prints its results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Platform;
using Platform.Ext;

namespace Library
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Dictionary<string, string> settings = File.ReadAllLines(Path.Combine(dir, "Library.ini")).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith(";") && l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());

            Console.WriteLine("GSM 900 ARFCN 1: MS {0} Hz, BS {1} Hz", GsmChannels.ChannelToMobileStationFrequency(900, 1), GsmChannels.ChannelToBaseStationFrequency(900, 1));
            var umts = UmtsChannels.DownlinkChannelToValues(1, 10838);
            Console.WriteLine("UMTS band 1 UARFCN 10838: DL {0} Hz, UL {1} Hz (UARFCN {2}); back: DL {3}, UL {4}", umts.DownlinkFrequency, umts.UplinkFrequency,
                umts.UplinkChannel, UmtsChannels.DownlinkFrequencyToChannel(1, umts.DownlinkFrequency), UmtsChannels.UplinkFrequencyToChannel(1, umts.UplinkFrequency));
            var lte = LteChannels.UplinkChannelToValues(3, 19575);
            Console.WriteLine("LTE band 3 EARFCN 19575: UL {0} Hz, DL {1} Hz (EARFCN {2}); back: UL {3}, DL {4}", lte.UplinkFrequency, lte.DownlinkFrequency,
                lte.DownlinkChannel, LteChannels.UplinkFrequencyToChannel(3, lte.UplinkFrequency), LteChannels.DownlinkFrequencyToChannel(3, lte.DownlinkFrequency));
            Console.WriteLine("30 dBm = {0} W", ConversionFormula.dBmToWatts(30));

            var trace = new FileTraceListener(new FileStream(Path.Combine(dir, "Library.log"), FileMode.Create));
            TraceExtensions.AddListener(trace);
            try
            {
                // The settings files: the address from Library.ini and one limit, saved and read back.
                ComponentSettings.GetCurrent<ExtSettings>().VisaAddress = settings["address"];
                ComponentSettings.GetCurrent<LimitSettings>().PowerUpperLimit = 3;
                ComponentSettings.SaveAllCurrentSettings();
                var ext = (ExtSettings)ComponentSettings.Load(typeof(ExtSettings));
                var limits = (LimitSettings)ComponentSettings.Load(typeof(LimitSettings));
                Console.WriteLine("settings read back from {0}: address {1}, upper power limit {2} dB", ComponentSettings.SettingsDirectory, ext.VisaAddress, limits.PowerUpperLimit);

                // One acquisition measuring transmit power, with one source step, through a sequence file.
                var seq = new ListSequence();
                var acq = new Acquisition { Number = 1, Standard = "WCDMA", FreqChan = "1977.6", Power = 10, Duration = 10 };
                acq.AnalysisSteps.Add(new AnalysisStep(acq) { Number = 1, Duration = 5, MeasurementBitmap = (int)MeasurementType.TxPower, Power = 10 });
                seq.Acquisitions.Add(acq);
                seq.SourceSteps.Add(new SourceStep { Number = 1, Frequency = "2167.6", Power = -40, Waveform = "CW", Duration = 10 });
                string path = Path.Combine(dir, "sequence.txt");
                seq.Save(path);
                bool valid;
                seq = new ListSequence(path, out valid);
                Console.WriteLine("sequence file {0}: read back {1}, {2} acquisition(s), {3} source step(s)", path, valid, seq.Acquisitions.Count, seq.SourceSteps.Count);

                var inst = (ExtInstrument)ExtInstrument.GetInstrument();
                Console.WriteLine("opened {0}: {1}, {2}", ext.VisaAddress, inst.IdnString, inst.State);
                string error = "";
                inst.LoadSequence(seq, ref error);
                bool ran = inst.ArmTrigger(ref error) && inst.GetListSequencerResults(seq, ref error, 5);
                Console.WriteLine("sequence run: {0}{1}, integrity summary {2}", ran, error == "" ? "" : " (" + error + ")", seq.IntegritySummary);
                foreach (var a in seq.Acquisitions)
                    foreach (var step in a.AnalysisSteps)
                        foreach (var r in step.MeasurementResults.OfType<ResultTxPower>())
                            Console.WriteLine("acquisition {0} step {1}: TxPower {2} dBm, integrity {3}", a.Number, step.Number, r.Power, r.IntegrityValue);
                inst.Close();
                return ran ? 0 : 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e);
                return 1;
            }
            finally
            {
                TraceExtensions.RemoveListener(trace);
                trace.Close();
                Console.WriteLine("trace: {0} lines in {1}", File.ReadAllLines(Path.Combine(dir, "Library.log")).Length, Path.Combine(dir, "Library.log"));
            }
        }
    }
}
