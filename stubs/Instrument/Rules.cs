// Plain stand-in of the instrument (stubs/Instrument), not the device: the answer rules of one
// module. Headers are normalised (upper case, short forms, leading ':' dropped, suffix 1 dropped,
// ';'-joined headers completed from the previous header's path). A rule of the table answers
// first; otherwise a command "HEADER value" stores value under HEADER and "HEADER?" returns it;
// otherwise a default of the table below, else "0". It reports no licences, ever: the licence
// list is always empty and cannot be set. Status: STAT:OPER:COND? shows a sequence initiated in
// mode SEQAN as waiting for its trigger (bit 5), and keeps the IEEE 488.2 status byte (*STB?).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Instrument
{
    public sealed class Rules
    {
        public const string Model = "E6640A";
        public const string Firmware = "A.19.32_R0001";   // read as version 1932 by the module
        private const int ListLength = 250;               // values in a measurement result list
        private const int IqSamples = 512;                // float32 samples in an I or Q block
        private const double MaxFrequency = 6e9;          // analyzer range: tuned above it, no burst is found
        private const double MaxInputDbm = 30;            // highest peak power (reference level) an acquisition takes
        private const int TriggerPolls = 2;               // no signal comes in: an initiated sequence is taken to trigger once its
                                                          // armed state (bit 5) was read twice (by the arm wait and the completion poll)

        private sealed class Cmd
        {
            public string Header, Args;
            public byte[] Block;
            public Match Match;
            public bool Query { get { return Header.EndsWith("?"); } }
        }

        private delegate string Rule(Rules m, Cmd c);

        private static readonly List<KeyValuePair<Regex, Rule>> Table = new List<KeyValuePair<Regex, Rule>>
        {
            R(@"^\*IDN\?$", (m, c) => "STANDIN," + Model + "," + m.index + "," + Firmware),
            R(@"^\*OPC\?$", (m, c) => "1"),
            R(@"^\*OPC$", (m, c) => { m.esr |= 1; return null; }),                 // operations complete at once
            R(@"^\*ESR\?$", (m, c) => { int e = m.esr; m.esr = 0; return e.ToString(CultureInfo.InvariantCulture); }),
            R(@"^\*STB\?$", (m, c) => m.StatusByte().ToString(CultureInfo.InvariantCulture)),
            R(@"^\*CLS$", (m, c) => { m.errors.Clear(); m.esr = 0; return null; }),
            R(@"^\*RST$", (m, c) => { m.armedPolls = 0; foreach (string k in m.values.Keys.Where(k => !k.StartsWith("INST:") && !k.StartsWith("*")).ToList()) m.values.Remove(k); return null; }),   // the mode and status enables stay
            R(@"^SYST:(LIC|LKEY)", (m, c) => c.Query ? "" : null),          // no licences
            R(@"^SYST:MOD:IND\?$", (m, c) => m.index.ToString(CultureInfo.InvariantCulture)),
            R(@"^SYST:MOD:MOD\?$", (m, c) => Model),
            R(@"^SYST:ERR.*\?$", (m, c) => m.errors.Count > 0 ? m.errors.Dequeue() : "+0,\"No error\""),
            R(@"^SOUR:LIST:TRIG$", (m, c) => { m.listPlayed = true; return null; }),
            R(@"^STAT:OPER:COND\?$", (m, c) => m.OperationCondition()),
            R(@"^INIT(?!:CONT)(:.*)?$", (m, c) => { string n; if (m.values.TryGetValue("INST:NSEL", out n) && n == "123") m.armedPolls = TriggerPolls; return null; }),   // the sequencer waits for its trigger; other measurements end at once
            R(@"^ABOR$", (m, c) => { m.armedPolls = 0; return null; }),
            R(@"^STAT:.*:(COND|EVEN)\?$", (m, c) => "0"),                    // idle
            R(@"^INST(:SEL|:NSEL)?$", SetMode),
            R(@"^MMEM:DATA$", (m, c) => { m.PutFile(Unquote(c.Args.TrimEnd(',', ' ')), c.Block ?? new byte[0]); return null; }),
            R(@"^MMEM:DATA\?$", (m, c) => Block(m.GetFile(Unquote(c.Args)) ?? new byte[0])),
            R(@"^MMEM:DEL$", (m, c) => { m.files.Remove(Path(Unquote(c.Args))); return null; }),
            R(@"^MMEM:MDIR$", (m, c) => { m.MakeDir(Unquote(c.Args)); return null; }),
            R(@"^MMEM:COPY$", (m, c) => { var a = Split(c.Args); m.PutFile(Unquote(a[1]), m.GetFile(Unquote(a[0])) ?? new byte[0]); return null; }),
            R(@"^MMEM:CAT\?$", (m, c) => m.Catalog(Unquote(c.Args))),
            R(@"^MMEM:LOAD:SEQ:(SAAL|ALIS|SLIS)$", LoadSequence),
            R(@"^MMEM:STOR:SEQ:ALIS$", (m, c) => { m.PutFile(Unquote(c.Args), Server.Latin1.GetBytes(m.analyzerFile ?? "")); return null; }),
            R(@"^SOUR:RAD:ARB:LOAD$", (m, c) => { string f = Unquote(c.Args); m.PutFile("WFM1\\" + Name(f), m.GetFile(f) ?? new byte[0]); return null; }),
            R(@"^SOUR:RAD:ARB:WLAN:GEN$", (m, c) => m.Generate(Unquote(c.Args))),
            R(@"^SOUR:RAD:ARB:F?CAT\?$", (m, c) => string.Join(",", m.Children("WFM1").Select(e => "\"" + Name(e) + "\""))),
            R(@"^SOUR:RAD:ARB:CAT:WAV\?$", (m, c) => "0,0," + m.Samples(Name(Unquote(c.Args)))),
            R(@"^FETC:LSEQ\?$", (m, c) => m.SequenceResults()),
            R(@"^FETC:LSEQ:.*BIQD:(IAMP|QPH)\?$", (m, c) => IqBlock(c.Match.Groups[1].Value == "QPH")),
            R(@"^FETC:ACP2\?$", (m, c) => { string ch; return Math.Round(double.Parse(m.values.TryGetValue("CHAN", out ch) ? ch : "0", CultureInfo.InvariantCulture)) + "," + List(4, 1); }),   // BT ACP: reference channel (the CHAN set), 4 values
            R(@"^MMEM:LOAD:(SET:WLAN|AXC)$", (m, c) => { m.values[c.Header] = c.Args; m.users = Users(Unquote(c.Args)); return null; }),
            R(@"^CALC:LSEQ:WLAN:EVM:RUAL:DET:AUTO$", (m, c) => { m.values[c.Header] = Bool(c.Args); if (Bool(c.Args) == "1") m.users = 1; return null; }),   // detected: one user
            R(@"^(FETC|READ|MEAS)(:.*)?\?$", (m, c) => m.Burst(c.Args.IndexOf("UserInfo", StringComparison.OrdinalIgnoreCase) >= 0 ? m.UserInfo() : List(ListLength, 0))),
        };

        /// <summary>Answers of queries nothing has set (key: header, or header + " " + argument).</summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "INST:SEL?", "SA" }, { "INST:NSEL?", "1" },
            { "DIAG:APPL:LOAD?", "\"SA\",\"WLAN\",\"BT\",\"VSA\"" },
            { "FEED:RF:PORT:OUTP?", "RFO" }, { "TRIG:LSEQ:VID:SLOP?", "POS" },
            { "SOUR:SYNC:CONF?", "NONE" }, { "SOUR:RAD:ARB:WAV?", "\"WFM1:NONE.WFM\"" },
            { "SOUR:RAD:ARB:SCL:RATE?", "100000000" }, { "SOUR:LIST:PLAY:COMP?", "1" },
            { "SOUR:FREQ?", "1000000000" }, { "SOUR:FREQ? MAX", "6000000000" }, { "SOUR:FREQ? MIN", "10000000" },
            { "SOUR:POW?", "-10" }, { "SOUR:POW? MAX", "20" }, { "SOUR:POW? MIN", "-150" },
            { "CAL:TEMP:CURR?", "30" }, { "CAL:TEMP:LALL?", "30" },
        };

        /// <summary>Mode names and numbers that INST:SEL and INST:NSEL set together.</summary>
        private static readonly Dictionary<string, string> Modes = new Dictionary<string, string>
        {
            { "SA", "1" }, { "SEQAN", "123" }, { "BT", "228" },
        };

        /// <summary>When set, every command and reply is written here.</summary>
        public static System.IO.TextWriter Trace;

        private readonly int index;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Queue<string> errors = new Queue<string>();
        private bool listPlayed;                                  // SOUR:LIST:TRIG seen, not yet reported
        private int armedPolls;                                   // condition reads left that show the initiated measurement armed
        private int esr;                                          // standard event status register (*ESR?)
        private int users = 1;                                    // users of the loaded RU allocation
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> dirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<KeyValuePair<string, List<int>>> sequence;   // (integration type, step bitmaps) per acquisition
        private string analyzerFile;                              // the loaded analyzer sequence, as MMEM:STOR:SEQ:ALIS writes it

        public Rules(int index)
        {
            this.index = index;
            MakeDir(@"D:\Users\Instrument\Documents\Sequences");
            MakeDir(@"D:\NVARB");
            MakeDir("WFM1");
        }

        /// <summary>Runs the units (text, block) of one message; the query replies joined by ';', or null.</summary>
        public string Execute(IEnumerable<KeyValuePair<string, byte[]>> units)
        {
            lock (this)
            {
                var replies = new List<string>();
                string[] path = null;
                foreach (var unit in units)
                {
                    if (unit.Key.Length == 0 && unit.Value == null) continue;
                    int space = unit.Key.IndexOfAny(new[] { ' ', '\t' });
                    var c = new Cmd
                    {
                        Header = Resolve(space < 0 ? unit.Key : unit.Key.Substring(0, space), ref path),
                        Args = space < 0 ? "" : unit.Key.Substring(space + 1).Trim(),
                        Block = unit.Value,
                    };
                    string reply;
                    try
                    {
                        reply = Answer(c);
                    }
                    catch (Exception e)   // a malformed command: queued as an error, the message goes on
                    {
                        errors.Enqueue("-100,\"Command error;" + unit.Key + " (" + e.GetType().Name + ")\"");
                        reply = "";
                    }
                    reply = reply ?? "";
                    if (c.Query) replies.Add(reply);
                    if (Trace != null)
                        Trace.WriteLine("[" + index + "] " + unit.Key + (unit.Value == null ? "" : " <" + unit.Value.Length + " bytes>")
                            + (c.Query ? " -> " + (reply.Length > 80 ? reply.Substring(0, 80) + "..." : reply) : ""));
                }
                return replies.Count == 0 ? null : string.Join(";", replies);
            }
        }

        private string Answer(Cmd c)
        {
            foreach (var rule in Table)
            {
                c.Match = rule.Key.Match(c.Header);
                if (c.Match.Success) return rule.Value(this, c);
            }
            string key = c.Header.TrimEnd('?');
            if (!c.Query)
            {
                if (c.Args.Length > 0) values[key] = Bool(c.Args);
                return null;
            }
            string v;
            if (c.Args.Length == 0 && values.TryGetValue(key, out v)) return v;
            if (Defaults.TryGetValue(c.Header + " " + c.Args.ToUpperInvariant(), out v) || Defaults.TryGetValue(c.Header, out v)) return v;
            return "0";
        }

        private static string SetMode(Rules m, Cmd c)
        {
            string mode = Unquote(c.Args).ToUpperInvariant();
            m.armedPolls = 0;   // a mode change ends the measurement
            bool numeric = c.Header.EndsWith("NSEL");
            m.values[numeric ? "INST:NSEL" : "INST:SEL"] = mode;
            string other = numeric ? Modes.FirstOrDefault(p => p.Value == mode).Key : (Modes.ContainsKey(mode) ? Modes[mode] : null);
            if (other != null) m.values[numeric ? "INST:SEL" : "INST:NSEL"] = other;
            else m.values.Remove(numeric ? "INST:SEL" : "INST:NSEL");
            return null;
        }

        // ---- status ----

        /// <summary>Bit 12 once after a source list was played; bit 5 while an initiated measurement waits for its trigger.</summary>
        private string OperationCondition()
        {
            int condition = (listPlayed ? 4096 : 0) | (armedPolls > 0 ? 32 : 0);
            listPlayed = false;
            if (armedPolls > 0) armedPolls--;
            return condition.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>IEEE 488.2 status byte: error queue (bit 2), event summary (bit 5: ESR and *ESE), service request (bit 6: the others and *SRE).</summary>
        private int StatusByte()
        {
            int stb = (errors.Count > 0 ? 4 : 0) | ((esr & Register("*ESE")) != 0 ? 32 : 0);
            return stb | ((stb & Register("*SRE") & ~64) != 0 ? 64 : 0);
        }

        /// <summary>An enable register as set (*ESE, *SRE), 0 if never set.</summary>
        private int Register(string header)
        {
            string v;
            return values.TryGetValue(header, out v) ? (int)double.Parse(v, CultureInfo.InvariantCulture) : 0;
        }

        // ---- sequence: FETCh:LSEQ? is built from the analyzer part of the loaded sequence file ----

        private static string LoadSequence(Rules m, Cmd c)
        {
            string file = Unquote(c.Args);
            byte[] data = m.GetFile(file);
            if (data == null)
            {
                m.errors.Enqueue("-256,\"File name not found;" + file + "\"");
                return null;
            }
            if (c.Match.Groups[1].Value != "SLIS") m.sequence = ParseSequence(m.analyzerFile = AnalyzerPart(Server.Latin1.GetString(data)), m.values);
            return null;
        }

        /// <summary>A sequence file without the rows of its source section.</summary>
        private static string AnalyzerPart(string text)
        {
            bool source = false;
            return string.Join("\n", text.Split('\n').Where(line =>
            {
                if (!line.Contains("\t") && !line.Contains("Version:")) source = line.Contains("Source") || (source && !line.Contains("Analyzer"));   // a section marker
                return !source || !line.Contains("\t") || line.StartsWith("#");
            }));
        }

        /// <summary>Settings of a loaded acquisition n that LSEQ:ACQn:SET:&lt;key&gt;? reads back: key, column.</summary>
        private static readonly Dictionary<string, string> AcqSettings = new Dictionary<string, string>
        {
            { "CNFR", "Freq(MHz)/Chan" }, { "PPOW", "Peak Power (dBm)" }, { "RAD:STAN", "Radio Standard" },
        };

        /// <summary>Acquisition rows have a first column; step rows follow them with it empty.</summary>
        private static List<KeyValuePair<string, List<int>>> ParseSequence(string text, Dictionary<string, string> values)
        {
            var acqs = new List<KeyValuePair<string, List<int>>>();
            string[] header = null, columns = null;
            bool analyzer = false;
            foreach (string line in text.Split('\n').Select(l => l.TrimEnd('\r')))
            {
                string[] cells = line.Split('\t');
                if (cells.Length == 1)
                {
                    if (line.Contains("Version:")) continue;
                    if (line.Contains("Analyzer")) { analyzer = true; columns = header; }
                    else if (line.Contains("Source")) analyzer = false;
                }
                else if (line.StartsWith("#")) header = cells.Select(h => h.Trim(' ', '#')).ToArray();
                else if (analyzer && columns != null)
                {
                    int it = Array.IndexOf(columns, "Integration Type"), bm = Array.IndexOf(columns, "Measurement Bitmap");
                    if (cells[0].Length > 0)
                    {
                        acqs.Add(new KeyValuePair<string, List<int>>(it >= 0 && it < cells.Length ? cells[it] : "", new List<int>()));
                        foreach (var s in AcqSettings.Where(s => Array.IndexOf(columns, s.Value) >= 0 && Array.IndexOf(columns, s.Value) < cells.Length))
                            values["LSEQ:" + Short("ACQ" + cells[0].Trim()) + ":SET:" + s.Key] = cells[Array.IndexOf(columns, s.Value)];
                    }
                    else if (acqs.Count > 0)
                        acqs[acqs.Count - 1].Value.Add(bm >= 0 && bm < cells.Length && cells[bm].Length > 0 ? int.Parse(cells[bm], CultureInfo.InvariantCulture) : 1);
                }
            }
            return acqs;
        }

        /// <summary>
        /// keyword, interface, integrity, acquisition count; per acquisition: checksum, step count;
        /// per step: checksum, bitmap; per set bit 0-30: integrity, value count, values. A "lower"
        /// or "upper" acquisition repeats the block of the last other one.
        /// </summary>
        private string SequenceResults()
        {
            if (sequence == null) return "0,0,0,0," + List(ListLength, 0);
            var sb = new StringBuilder("0,0,0," + sequence.Count);
            string last = "", ppow;
            int seed = 0, n = 0;
            double level;
            foreach (var acq in sequence)
            {
                string it = acq.Key.ToLowerInvariant();
                if (it == "lower" || it == "upper") { n++; sb.Append(last); continue; }
                // a peak power above the input range: acquisition failure (8), -999 for every value
                bool over = values.TryGetValue("LSEQ:" + Short("ACQ" + ++n) + ":SET:PPOW", out ppow)
                    && double.TryParse(ppow, NumberStyles.Float, CultureInfo.InvariantCulture, out level) && level > MaxInputDbm;
                var block = new StringBuilder("," + (over ? 8 : 0) + "," + acq.Value.Count);
                foreach (int bitmap in acq.Value)
                {
                    block.Append(",0," + bitmap);
                    for (int i = 0; i < 31; i++)
                        if ((bitmap & (1 << i)) != 0) block.Append(",0," + ListLength + "," + (over ? string.Join(",", Enumerable.Repeat("-999", ListLength)) : Values(1 << i, n, ++seed + 100 * index)));
                }
                last = block.ToString();
                sb.Append(last);
            }
            return sb.ToString();
        }

        // ---- generated values ----

        /// <summary>The values of one measurement of acquisition n; a Bluetooth ACP (bit 8) has its reference channel (CNFR - 2402 MHz) as value 1.</summary>
        private string Values(int measurement, int n, int seed)
        {
            string[] v = List(ListLength, seed).Split(',');
            string key = "LSEQ:" + Short("ACQ" + n) + ":SET:", std, cnfr;
            if (measurement == 256 && values.TryGetValue(key + "RAD:STAN", out std) && std.StartsWith("BLU", StringComparison.OrdinalIgnoreCase) && values.TryGetValue(key + "CNFR", out cnfr))
                v[1] = Math.Round(double.Parse(cnfr, CultureInfo.InvariantCulture) - 2402).ToString(CultureInfo.InvariantCulture);
            return string.Join(",", v);
        }

        /// <summary>A result list, or with FREQ:CENT above the range no burst: -999 in field 0.</summary>
        private string Burst(string list)
        {
            string f;
            double hz;
            bool none = values.TryGetValue("FREQ:CENT", out f) && double.TryParse(f, NumberStyles.Float, CultureInfo.InvariantCulture, out hz) && hz > MaxFrequency;
            return none ? "-999" + list.Substring(list.IndexOf(',')) : list;
        }

        /// <summary>Users of an RU allocation file (its "Number of Users" row, one per RU entry); 1 without the file.</summary>
        private static int Users(string file)
        {
            string row = System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file).FirstOrDefault(l => l.StartsWith("Vector-Number of Users")) : null;
            return row == null ? 1 : row.Split(',').Skip(1).Sum(v => int.Parse(v, CultureInfo.InvariantCulture));
        }

        /// <summary>One 20-value record per user; DCM (field 5) and FEC (field 6) as 0/1.</summary>
        private string UserInfo()
        {
            return string.Join(",", Enumerable.Range(0, users).Select(k =>
            {
                string[] f = List(20, k + 1 + 100 * index).Split(',');
                f[5] = (k % 2).ToString(CultureInfo.InvariantCulture);
                f[6] = ((k + index + 1) % 2).ToString(CultureInfo.InvariantCulture);
                return string.Join(",", f);
            }));
        }

        /// <summary>n values between -30 and -10 with one decimal, varied by seed.</summary>
        private static string List(int n, int seed)
        {
            return string.Join(",", Enumerable.Range(0, n).Select(i => (-10 - ((i + 13 * seed) * 37 % 200) / 10.0).ToString("0.0", CultureInfo.InvariantCulture)));
        }

        /// <summary>A tone of amplitude 0.1 over 32 samples: cosine for I, sine for Q, float32 in host order.</summary>
        private static string IqBlock(bool q)
        {
            var bytes = new byte[IqSamples * 4];
            for (int k = 0; k < IqSamples; k++)
            {
                double phase = 2 * Math.PI * k / 32;
                BitConverter.GetBytes((float)(0.1 * (q ? Math.Sin(phase) : Math.Cos(phase)))).CopyTo(bytes, 4 * k);
            }
            return Block(bytes);
        }

        private static string Block(byte[] data)
        {
            string len = data.Length.ToString(CultureInfo.InvariantCulture);
            return "#" + len.Length + len + Server.Latin1.GetString(data);
        }

        /// <summary>
        /// Firmware waveform generation: writes the configured request (SOUR:RAD:ARB:WLAN:CONF) as
        /// the file NVARB\WlanARB\name, named after the request's standard when no name is given;
        /// SOUR:RAD:ARB:WLAN:GEN? reads the name back.
        /// </summary>
        private string Generate(string name)
        {
            string request = values.TryGetValue("SOUR:RAD:ARB:WLAN:CONF", out request) ? Unquote(request) : "";
            string std = Regex.Match(request, "\"Std\":\"([^\"]+)\"").Groups[1].Value;
            if (name.Length == 0) name = (std.Length > 0 ? std : "WLAN") + ".wfm";
            PutFile(@"D:\NVARB\WlanARB\" + name, Server.Latin1.GetBytes(request));
            values["SOUR:RAD:ARB:WLAN:GEN"] = "\"" + name + "\"";
            return null;
        }

        // ---- files on the instrument ----

        private void PutFile(string path, byte[] data)
        {
            path = Path(path);
            files[path] = data;
            MakeDir(Parent(path));
        }

        private byte[] GetFile(string path)
        {
            byte[] data;
            return files.TryGetValue(Path(path), out data) ? data : null;
        }

        /// <summary>Samples of a waveform file (4 bytes each) found by name in any folder; 1000 if unknown.</summary>
        private int Samples(string name)
        {
            byte[] data = files.Where(f => Name(f.Key).Equals(name, StringComparison.OrdinalIgnoreCase) && f.Value.Length > 0).Select(f => f.Value).FirstOrDefault();
            return data == null ? 1000 : Math.Max(1, data.Length / 4);
        }

        private void MakeDir(string path)
        {
            for (path = Path(path); path.Length > 0 && dirs.Add(path); path = Parent(path)) { }
        }

        private IEnumerable<string> Children(string dir)
        {
            dir = Path(dir);
            return dirs.Concat(files.Keys).Where(e => e.Length > 0 && Parent(e).Equals(dir, StringComparison.OrdinalIgnoreCase)).OrderBy(e => e);
        }

        /// <summary>used, free, then "[DIR],,0" and "FILE,,size" entries.</summary>
        private string Catalog(string dir)
        {
            var entries = Children(dir).Select(e => files.ContainsKey(e) ? "\"" + Name(e) + ",," + files[e].Length + "\"" : "\"[" + Name(e) + "],,0\"");
            return string.Join(",", new[] { files.Values.Sum(f => (long)f.Length).ToString(CultureInfo.InvariantCulture), "1000000000" }.Concat(entries));
        }

        private static string Path(string p)
        {
            p = p.Replace('/', '\\').TrimEnd('\\', ':');
            return p.StartsWith("NVWFM:", StringComparison.OrdinalIgnoreCase) ? @"D:\NVARB\" + p.Substring(6) : p;   // the ARB's non-volatile folder
        }

        private static string Parent(string p)
        {
            int i = p.LastIndexOfAny(new[] { '\\', ':' });
            return i < 0 ? "" : p.Substring(0, i).TrimEnd(':');
        }

        private static string Name(string p)
        {
            return p.Substring(p.LastIndexOfAny(new[] { '\\', ':' }) + 1);
        }

        // ---- parsing ----

        private static KeyValuePair<Regex, Rule> R(string pattern, Rule rule)
        {
            return new KeyValuePair<Regex, Rule>(new Regex(pattern, RegexOptions.Compiled), rule);
        }

        /// <summary>Normalises a header; one without a leading ':' or '*' continues the previous header's path.</summary>
        private static string Resolve(string header, ref string[] path)
        {
            header = header.ToUpperInvariant();
            if (header.StartsWith("*")) return header;
            var nodes = header.TrimStart(':').Split(':').Select(Short).ToList();
            if (!header.StartsWith(":") && path != null) nodes.InsertRange(0, path);
            path = nodes.Take(nodes.Count - 1).ToArray();
            return string.Join(":", nodes);
        }

        /// <summary>Short form: 4 letters, or 3 when the 4th is a vowel; a numeric suffix 1 is the default.</summary>
        private static string Short(string node)
        {
            bool query = node.EndsWith("?");
            var m = Regex.Match(node.TrimEnd('?'), @"^([A-Z]+)(\d*)$");
            if (!m.Success) return node;
            string word = m.Groups[1].Value, suffix = m.Groups[2].Value;
            if (word.Length > 4) word = word.Substring(0, "AEIOU".IndexOf(word[3]) >= 0 ? 3 : 4);
            return word + (suffix == "1" ? "" : suffix) + (query ? "?" : "");
        }

        private static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0] ? s.Substring(1, s.Length - 2) : s;
        }

        /// <summary>Splits arguments at commas outside quotes.</summary>
        private static string[] Split(string args)
        {
            return Regex.Matches(args, @"(?:""[^""]*""|'[^']*'|[^,])+").Cast<Match>().Select(x => x.Value.Trim()).ToArray();
        }

        private static string Bool(string value)
        {
            string v = value.Trim().ToUpperInvariant();
            return v == "ON" ? "1" : v == "OFF" ? "0" : value.Trim();
        }
    }
}
