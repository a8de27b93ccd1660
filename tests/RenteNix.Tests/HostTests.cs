using System.Linq;
using Xunit;

namespace RenteNix.Tests
{
    public class HostTests
    {
        [Fact]
        public void SessionOpen_TakesTheExmBranchAndReadsTheModuleIndex()
        {
            using (var b = new Bench())
            {
                Assert.Equal("EXM", b.Field<object>("m_model").ToString());
                Assert.Equal("_TRX1", b.Field<string>("m_destFilenameSuffix"));
            }
        }

        [Fact]
        public void SessionOpen_WithFourModules_OpensTheSlavesOverVisa()
        {
            using (var b = new Bench(4))
            {
                // Bench(4) rewrites numtrxmaxlimit to 4 in the options file before opening, so the
                // instrument count follows that argument.
                Assert.Equal(4, b.Field<RaldaVio.ExmInstruments>("m_exmInsts").InstCount);
            }
        }

        [Fact]
        public void Identification_AndVersionsComeBack()
        {
            using (var b = new Bench())
            {
                string idn = b.Send("*IDN?");
                Assert.StartsWith("STANDIN,E6640A,0,A.19.32_R0001;", idn);
                Assert.Equal("2.0", b.Send("QCOM:SYST:VERS? WLAN"));
                Assert.NotNull(b.Send("QCOM:SYST:VERS?"));            // the general and the TD-SCDMA version answer too
                Assert.NotNull(b.Send("QCOM:SYST:VERS? TD-SCDMA"));
                // The instrument version is the last ';'-separated field of the *IDN? reply.
                Assert.Equal(idn.Split(';').Last(), b.Send("QCOM:SYSTem:INSTrument:VERSion?"));
            }
        }

        [Fact]
        public void UnmatchedLine_GoesToTheInstrument()
        {
            using (var b = new Bench())
            {
                Assert.Null(b.Send("SOUR:FREQ 2.412e9"));
                Assert.Equal("2.412e9", b.Send("SOUR:FREQ?"));
            }
        }

        [Fact]
        public void Routing_WithoutLicence_QueuesError300()
        {
            using (var b = new Bench())
            {
                b.Send("QCOM:WLAN:SOURce:ROUTe 1,1");
                Assert.Contains("-300", b.Send("QCOM:WLAN:ERRor?"));
                // A second read finds the queue empty, so one read consumes the error.
                Assert.Equal("0,\"No Error\"", b.Send("QCOM:WLAN:ERRor?"));
            }
        }
    }
}
