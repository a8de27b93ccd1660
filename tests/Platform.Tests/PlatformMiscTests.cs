/*
 * Checks the unit conversions of ConversionFormula against values worked by hand, and checks
 * FileTraceListener's line format, its handling of braces in exception text, and the file name it
 * builds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Platform.Tests
{
    public class PlatformMiscTests
    {
        [Fact]
        public void ConversionFormula_KnownValues()
        {
            // dBm to watts is 10^((dBm-30)/10): 30 dBm is 1 W, and 0 dBm is 1 mW.
            Assert.Equal(1.0, ConversionFormula.dBmToWatts(30), 12);
            Assert.Equal(1e-3, ConversionFormula.dBmToWatts(0), 12);
            Assert.Equal(30.0, ConversionFormula.WattsTodBm(1), 12);
            // The volt values fit a 50-ohm load: 0 dBm gives sqrt(1e-3*50) = sqrt(0.05) V rms, and
            // peak is sqrt(2) times that, sqrt(0.1).
            Assert.Equal(Math.Sqrt(0.05), ConversionFormula.dBmToVoltsRms(0), 12);
            Assert.Equal(Math.Sqrt(0.1), ConversionFormula.dBmToVoltsPeak(0), 12);
            // Ratios use 20*log10: 0.1 gives -20 dB, and 1 % EVM (0.01) gives -40 dB; -20 dB maps
            // back to 10 %.
            Assert.Equal(-20.0, ConversionFormula.IqRatioToDb(0.1), 12);
            Assert.Equal(-40.0, ConversionFormula.EvmPercentToDb(1), 12);
            Assert.Equal(10.0, ConversionFormula.EvmDbToPercent(-20), 12);
            // A burst at duty cycle 0.25 lies 10*log10(1/0.25), about 6.02 dB, above the cycle
            // power.
            Assert.Equal(20 + 10 * Math.Log10(4), ConversionFormula.CyclePowerToBurstPowerdBm(0.25, 20), 12);
        }

        [Theory]
        [InlineData(0.0)]
        [InlineData(1.0)]
        public void ConversionFormula_DutyCycleOutsideOpenUnitIntervalThrows(double duty)
        {
            Assert.Throws<ArgumentException>(() => ConversionFormula.CyclePowerToBurstPowerdBm(duty, 0));
        }

        [Fact]
        public void FileTraceListener_WritesSourceLevelAndFormattedMessage()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var l = new FileTraceListener(new FileStream(path, FileMode.Create)))
                {
                    // Each line holds a time stamp of two digits, a dot and three digits, then the
                    // source padded to 13 columns, the level padded to 11, and the formatted
                    // message.
                    l.TraceEvent(null, "Instrument", TraceEventType.Warning, 10, "lost {0}", "link");
                    // A null argument array leaves the message as written, braces included.
                    l.TraceEvent(null, "X", TraceEventType.Error, 2, "kept {0}", null);
                }
                var lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^\d\d\.\d{3} : Instrument    : Warning     : lost link$", lines[0]);
                Assert.EndsWith(" : X             : Error       : kept {0}", lines[1]);
            }
            finally { File.Delete(path); }
        }

        /// <summary>
        /// Braces in the message, the inner message and the stack trace must be written as text,
        /// not used as format items.
        /// </summary>
        class BracedException : Exception
        {
            public BracedException() : base("outer {0}", new Exception("inner {x}")) { }
            public override string StackTrace { get { return "at A.B{C}\n at D"; } }
        }

        [Fact]
        public void TraceError_WritesBracesInInnerMessageAndStackAsText()
        {
            var ms = new MemoryStream();
            var source = new TraceSource("T", SourceLevels.All);
            source.Listeners.Clear();
            source.Listeners.Add(new FileTraceListener(ms));
            source.Error(new BracedException());
            source.Flush();
            var lines = Encoding.UTF8.GetString(ms.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Each line keeps the listener prefix, which is cut at its last ' : '; stack lines are
            // indented four spaces, and the inner exception two.
            Assert.Equal(new[] { "Exception: outer {0}", "    at A.B{C}", "    at D", "  Inner exception: inner {x}" },
                Array.ConvertAll(lines, l => l.Substring(l.LastIndexOf(" : ") + 3)));
        }

        [Fact]
        public void FileTraceListener_PathNameGetsSuffixBeforeExtensionInWorkingDirectory()
        {
            string old = FileTraceListener.FileNameSufix, name = "t" + Guid.NewGuid().ToString("N");
            FileTraceListener.FileNameSufix = "'-sfx'";
            try
            {
                using (var l = new FileTraceListener(Path.Combine(Path.GetTempPath(), "sub", name + ".log")))
                    l.WriteLine("hello");
                // FileName keeps only the file name, placed in the working directory, with the
                // suffix (its single quotes dropped) before '.log'.
                Assert.Equal(name + "-sfx.log", FileTraceListener.FileName);
                Assert.Equal("hello", File.ReadAllText(FileTraceListener.FileName).Trim());
            }
            finally
            {
                FileTraceListener.FileNameSufix = old;
                File.Delete(name + "-sfx.log");
            }
        }
    }
}
