// Example host (examples/Host): sends one SCPI line to the behaviour's [Intercept] method whose
// pattern matches (SCPI match: short or long form of each node, optional [:nodes], a leading ':',
// '?' exactly for queries, a numeric suffix on any node) and binds its parameters: fullText = the
// line; an int …Index/…_index after it = the first node suffix (default 1); the others = the
// comma-separated arguments (quotes kept, a last array takes the rest, invariant numbers,
// defaults of optional parameters). The first candidate whose arguments convert is invoked. A line
// that nothing intercepts goes to the target instrument ("SA").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Agilent.Interceptor.Framework;

namespace Host
{
    /// <summary>
    /// Collects every [Intercept] attribute on the behaviour's methods once, each compiled to an
    /// anchored, case-insensitive regex, with one entry per attribute. Dispatch splits a line into
    /// header and arguments, keeps the entries whose regex matches the header and tries them in
    /// list order. Bind fills the parameters through TryConvert, and the first candidate that binds
    /// is invoked on the shared behaviour instance. The thread culture is invariant for the whole
    /// call, so handlers also format invariantly.
    /// </summary>
    public sealed class Dispatcher
    {
        private readonly object behavior;
        private readonly VisaDevicePipeline pipe;
        private readonly string target;
        /// <summary>
        /// Order follows GetMethods, which .NET does not guarantee, so when two patterns match one
        /// header the winning handler is not fixed by source order.
        /// </summary>
        private readonly List<KeyValuePair<Regex, MethodInfo>> handlers;

        public Dispatcher(object behavior, VisaDevicePipeline pipe, string target = "SA")
        {
            this.behavior = behavior;
            this.pipe = pipe;
            this.target = target;
            // NonPublic and Static are included, so private and static methods carrying the
            // attribute are handlers too.
            handlers = behavior.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .SelectMany(m => m.GetCustomAttributes(typeof(InterceptAttribute), true).Cast<InterceptAttribute>()
                    .Select(a => new KeyValuePair<Regex, MethodInfo>(Compile(a.CommandPattern), m)))
                .ToList();
        }

        /// <summary>The reply (null when none). Handler exceptions are thrown on as they are.</summary>
        public string Dispatch(string line)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Only CR and LF are cut here: line, leading spaces included, is what fullText and
                // the forwarded command receive, and text is the trimmed copy used for parsing.
                line = line.TrimEnd('\r', '\n');
                string text = line.Trim();
                int space = text.IndexOfAny(new[] { ' ', '\t' });
                // Example: ":SENS:FREQ 1e9,2" gives header "SENS:FREQ" and arguments "1e9" and
                // "2"; the leading ':' is dropped so patterns need not carry it.
                string header = (space < 0 ? text : text.Substring(0, space)).TrimStart(':');
                List<string> args = space < 0 ? new List<string>() : SplitArguments(text.Substring(space + 1));
                var candidates = handlers.Select(h => new { h.Value, Match = h.Key.Match(header) }).Where(c => c.Match.Success).ToList();
                if (candidates.Count == 0)
                {
                    pipe.WriteString(target, line, true);
                    // A reply is read only when some ';'-separated part is a query, so
                    // "*RST;*IDN?" reads one line and "*RST" reads none.
                    return IsQuery(text) ? pipe.ReadString(target) : null;
                }
                foreach (var c in candidates)
                {
                    object[] values = Bind(c.Value, line, c.Match, args);
                    if (values == null) continue;
                    object result;
                    try
                    {
                        result = c.Value.Invoke(c.Value.IsStatic ? null : behavior, values);
                    }
                    catch (TargetInvocationException e)
                    {
                        // Rethrows the handler's own exception with its original stack trace
                        // instead of the TargetInvocationException wrapper; Throw() never returns,
                        // so the throw after it is never reached.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                    // Invoke returns null for void handlers, so they give no reply; other results
                    // become invariant text, for example 1.5 as "1.5".
                    return result == null ? null : Convert.ToString(result, CultureInfo.InvariantCulture);
                }
                throw new ArgumentException("arguments do not fit " + string.Join(" or ", candidates.Select(c => c.Value.Name).Distinct()) + ": " + line);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>Pattern to regex: each node as (?:SHORT|LONG)(\d*), [:NODE] optional, '?' as in the pattern.</summary>
        public static Regex Compile(string pattern)
        {
            string p = pattern.Trim().TrimStart(':');
            int questions = p.Length - p.TrimEnd('?').Length;
            var sb = new StringBuilder("^");
            bool first = true;
            // Group 1 takes a bracketed optional node such as "[:SENSe]", and group 2 takes a
            // plain node between colons.
            foreach (Match node in Regex.Matches(p.TrimEnd('?'), @"\[:([^\]]+)\]|([^:\[\]]+)"))
            {
                bool optional = node.Groups[1].Success;
                string name = optional ? node.Groups[1].Value : node.Groups[2].Value;
                // The short form is the leading run of non-lowercase characters: "FREQuency" gives
                // "FREQ", and an all-uppercase node has no separate short form.
                string shortForm = new string(name.TakeWhile(ch => !char.IsLower(ch)).ToArray());
                // Each node gets a (\d*) group for its suffix. "SENSe:FREQuency:CENTer?" becomes
                // ^(?:SENSe|SENS)(\d*):(?:FREQuency|FREQ)(\d*):(?:CENTer|CENT)(\d*)\?{1,1}$, which
                // "sens2:freq:cent?" matches with suffix 2.
                string part = (first ? "" : ":") + "(?:" + Regex.Escape(name) + (shortForm.Length > 0 && shortForm != name ? "|" + Regex.Escape(shortForm) : "") + @")(\d*)";
                sb.Append(optional ? "(?:" + part + ")?" : part);
                first = false;
            }
            // A pattern without '?' gets no '?' term, so with the $ anchor it never matches a
            // query header; "X??" accepts one or two.
            sb.Append(questions > 0 ? @"\?{1," + questions + "}" : "").Append("$");
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private static object[] Bind(MethodInfo method, string line, Match match, List<string> args)
        {
            ParameterInfo[] ps = method.GetParameters();
            var values = new object[ps.Length];
            int k = 0, a = 0;
            // fullText is bound only by exact name and string type, and only as the first
            // parameter; an int parameter right after it whose name ends in "index" gets the node
            // suffix.
            if (ps.Length > 0 && ps[0].Name == "fullText" && ps[0].ParameterType == typeof(string))
            {
                values[k++] = line;
                if (ps.Length > 1 && ps[1].ParameterType == typeof(int) && ps[1].Name.EndsWith("index", StringComparison.OrdinalIgnoreCase))
                    values[k++] = match.Groups.Cast<Group>().Skip(1).Where(g => g.Value.Length > 0).Select(g => int.Parse(g.Value, CultureInfo.InvariantCulture)).DefaultIfEmpty(1).First();
            }
            for (; k < ps.Length; k++)
            {
                Type type = ps[k].ParameterType;
                object value;
                // A last array parameter collects every remaining argument, so "x,1,2" for (string
                // s, double[] v) gives v = {1, 2}; with no argument left and a default present,
                // the default is used instead of an empty array.
                if (type.IsArray && k == ps.Length - 1 && !(a >= args.Count && ps[k].HasDefaultValue))
                {
                    var array = Array.CreateInstance(type.GetElementType(), Math.Max(0, args.Count - a));
                    for (int i = 0; a < args.Count; i++, a++)
                    {
                        // One element that fails to convert rejects the whole candidate.
                        if (!TryConvert(args[a], type.GetElementType(), out value)) return null;
                        array.SetValue(value, i);
                    }
                    value = array;
                }
                else if (a < args.Count)
                {
                    if (!TryConvert(args[a++], type, out value)) return null;
                }
                else if (ps[k].HasDefaultValue) value = ps[k].DefaultValue;
                else return null;
                values[k] = value;
            }
            return values;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string)) value = text;
            else if (type == typeof(int))
            {
                int i;
                double d;
                // An int also accepts a whole number in float form: "5", "5.0" and "1e3" give 5, 5
                // and 1000, while "2.5" fails.
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) value = i;
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d == Math.Floor(d) && Math.Abs(d) <= int.MaxValue) value = (int)d;
            }
            else if (type == typeof(double))
            {
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) value = d;
            }
            else
            {
                // Other types go through Convert.ChangeType; the three listed exceptions mean no
                // fit, and any other exception propagates.
                try { value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
            }
            return value != null;
        }

        /// <summary>Arguments split at commas outside quotes and parentheses, trimmed, quotes kept.</summary>
        public static List<string> SplitArguments(string text)
        {
            var args = new List<string>();
            // Only an all-blank text gives no arguments; "a," gives "a" and an empty second
            // argument.
            if (text.Trim().Length == 0) return args;
            var current = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            foreach (char ch in text)
            {
                // Inside quotes every character, commas included, is copied until the matching
                // quote; the quote characters themselves are kept.
                if (quote != '\0') { if (ch == quote) quote = '\0'; }
                else if (ch == '"' || ch == '\'') quote = ch;
                else if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == ',' && depth <= 0)
                {
                    args.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(ch);
            }
            args.Add(current.ToString().Trim());
            return args;
        }

        /// <summary>True when a ';'-separated part of the line (outside quotes) has a header ending in '?'.</summary>
        public static bool IsQuery(string line)
        {
            char quote = '\0';
            var header = new StringBuilder();
            bool inHeader = true;
            foreach (char ch in line + ";")
            {
                // Quoted text never enters the header, so DISP:TEXT "A?" is not a query.
                if (quote != '\0') { if (ch == quote) quote = '\0'; continue; }
                if (ch == '"' || ch == '\'') { quote = ch; continue; }
                if (ch == ';')
                {
                    if (header.ToString().Trim().EndsWith("?")) return true;
                    header.Clear();
                    inHeader = true;
                }
                else if (inHeader && (ch == ' ' || ch == '\t') && header.ToString().Trim().Length > 0) inHeader = false;
                else if (inHeader) header.Append(ch);
            }
            return false;
        }
    }
}
