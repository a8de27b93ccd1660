/*
 * Tests the framework's IEEE 488.2 definite-length blocks, both found inside command text and
 * packed from numeric arrays, along with the node-index lookup of CommandInfo, VisaDevicePipeline
 * forwarding each call to the delegate it was given, and the checks of ArgDetailAttribute. Each
 * test builds its object directly, with no instrument.
 */
using System;
using System.Collections.Generic;
using Agilent.Interceptor.Framework;
using Xunit;
using P = Agilent.Interceptor.Framework.VisaDevicePipeline;

namespace Platform.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Each row gives the command text, the offset of the block's '#', the payload, the header
        /// rebuilt from the payload, and the text before and after the block. In row one, '#',
        /// digit count 2 and count 10 take ten bytes starting at offset 5. Row three announces 5
        /// bytes but holds only 3, so no block is found: offset -1, empty data, header '#10'.
        /// </summary>
        [Theory]
        [InlineData("DATA #210ABCDEFGHIJ", 5, "ABCDEFGHIJ", "#210", "DATA ", "")]
        // "#" in text, an indefinite "#0" and a block cut short are skipped; text after the block is kept.
        [InlineData("A#B #0 #3999 #15hello;*OPC?", 13, "hello", "#15", "A#B #0 #3999 ", ";*OPC?")]
        [InlineData("X #15abc", -1, "", "#10", "", null)]
        // The payload is code page 1252 (80 99 9F), and a count with leading zeros ends where its header says.
        [InlineData("#13\u20AC\u2122\u0178", 0, "\u20AC\u2122\u0178", "#13", "", "")]
        [InlineData("#3010ABCDEFGHIJ;X", 0, "ABCDEFGHIJ", "#210", "", ";X")]
        public void BinaryBlock_FindsFirstCompleteBlock(string cmd, int index, string data, string header, string before, string after)
        {
            var b = new BinaryBlock(cmd);
            Assert.Equal(index, b.IndexOf);
            Assert.Equal(data, BinaryBlock.GetEncoder().GetString(b.Data));
            // The header is rebuilt from the payload size, not copied: '#3010' in the last row
            // comes back as '#210'.
            Assert.Equal(header, b.GetHeader());
            Assert.Equal(before, b.GetTextPriorToBlock());
            if (after != null)
            {
                Assert.Equal(after, b.GetTextAfterBlock());
                // A block continues exactly when text follows it, such as ';*OPC?' or ';X'.
                Assert.Equal(after != "", b.CommandContinuesAfterBlock());
            }
        }

        [Fact]
        public void BinaryBlock_ArraysPackBigEndian_AndTextUsesCodePage1252()
        {
            // Packing is big-endian: double 1.0 is 3F F0 followed by six zeros, -2.0 is C0
            // followed by seven zeros, float 1.0 is 3F 80 00 00, and int -2 is FF FF FF FE.
            Assert.Equal(new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0 }, new BinaryBlock(new[] { 1.0, -2.0 }).Data);
            Assert.Equal(new byte[] { 0x3F, 0x80, 0, 0 }, new BinaryBlock(new[] { 1.0f }).Data);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFE }, new BinaryBlock(new[] { 0x01020304, -2 }).Data);
            Assert.Equal(new byte[] { 1, 2, 0xFF, 0xFE }, new BinaryBlock(new short[] { 0x0102, -2 }).Data);
            // A trailing 0x0A is kept as is without the IeeeDoubleNewline setting.
            var nl = new BinaryBlock(new[] { 10 });
            // One int is four bytes, 00 00 00 0A, hence '#14'; a block built from data starts at
            // offset 0.
            Assert.Equal("#14", nl.GetHeader());
            Assert.Equal(0, nl.IndexOf);
            // 0x80 is the euro sign in code page 1252 (it is U+0080 in Latin-1).
            Assert.Equal("#13\u20AC\u00E9A", new BinaryBlock(new byte[] { 0x80, 0xE9, 0x41 }).ToString());
        }

        [Fact]
        public void CommandInfo_GetNodeIndex_FallsBackToDefault()
        {
            var ci = new CommandInfo();
            // A node with no entry yields the default passed in; once an entry is added, it wins
            // over the default.
            Assert.Equal(7, ci.GetNodeIndex("TRAC", 7));
            ci.AddNodeIndex("TRAC", 2);
            Assert.Equal(2, ci.GetNodeIndex("TRAC", 7));
            Assert.Equal(1, ci.GetNodeIndex("SENS", 1));
            // Lookup is case-sensitive: 'trac' misses the 'TRAC' entry.
            Assert.Equal(1, ci.GetNodeIndex("trac", 1));
        }

        [Fact]
        public void Pipeline_ForwardsEveryCallWithItsArguments()
        {
            var log = new List<string>();
            Action<object[]> rec = a => log.Add(string.Join("|", Array.ConvertAll(a, x => x == null ? "null" : x.ToString())));
            // The constructor takes, in order, the eight I/O delegates, the resource-name
            // function, the connection table (null here) and the device-clear action. Each fake
            // logs a tag and its arguments, and the readers return fixed values so the return path
            // is checked as well.
            var p = new P(
                (d, t, c, f) => rec(new object[] { "ws", d, t, c, f }),
                (d, t) => { rec(new object[] { "rs", d, t }); return "R" + d; },
                (d, t, c, o, f) => rec(new object[] { "wb", d, t, c, o, f }),
                (d, t, ty, s, f) => { rec(new object[] { "rb", d, t, ty, s, f }); return 11; },
                (d, t, ty, o, sep, f) => rec(new object[] { "wl", d, t, ty, o, sep, f }),
                (d, t, ty, sep) => { rec(new object[] { "rl", d, t, ty, sep }); return 12; },
                (d, t, ty, o, f) => rec(new object[] { "wn", d, t, ty, o, f }),
                (d, t, ty, f) => { rec(new object[] { "rn", d, t, ty, f }); return 13; },
                d => "VISA:" + d,
                null,
                d => rec(new object[] { "dc", d }));

            p.WriteString("sa", "CMD", true);
            // A call without a timeout forwards null, logged as 'rs|sa|null'; a given timeout
            // passes through unchanged.
            Assert.Equal("Rsa", p.ReadString("sa"));
            Assert.Equal("Rsb", p.ReadString("sb", 500));
            p.WriteIEEEBlock("sa", 100, "BLK ", "x", false);
            Assert.Equal(11, p.ReadIEEEBlock("sa", 200, P.BinaryBlockType.Real32, true, false));
            p.WriteList("sa", 300, P.AsciiType.Int16, "y", ",", true);
            Assert.Equal(12, p.ReadList("sa", 400, P.AsciiType.Real64, ";"));
            p.WriteNumber("sa", 500, P.AsciiType.Int32, "z", false);
            Assert.Equal(13, p.ReadNumber("sa", 600, P.AsciiType.Byte8, true));
            p.DeviceClear("sc");
            Assert.Equal("VISA:sd", p.GetVisaResourceName("sd"));
            // There is one log entry per call, in call order, with every argument as passed.
            Assert.Equal(new[] {
                "ws|sa|null|CMD|True", "rs|sa|null", "rs|sb|500", "wb|sa|100|BLK |x|False", "rb|sa|200|Real32|True|False",
                "wl|sa|300|Int16|y|,|True", "rl|sa|400|Real64|;", "wn|sa|500|Int32|z|False", "rn|sa|600|Byte8|True", "dc|sc" }, log);
            // The pipeline was built without a connection table.
            Assert.Throws<NullReferenceException>(() => p.GetAllConnectionStrings());
        }

        [Fact]
        public void Pipeline_GetAllConnectionStrings_MapsTitlesToAddressesInACopy()
        {
            var table = new Dictionary<string, TargetConnectionInfo>
            {
                { "sa", new TargetConnectionInfo("Analyzer", "TCPIP0::a::INSTR", true) },
                { "sg", new TargetConnectionInfo("Source", "TCPIP0::b::INSTR", false) },
            };
            var p = new P(null, null, null, null, null, null, null, null, null, table, null);
            var all = p.GetAllConnectionStrings();
            Assert.Equal(new Dictionary<string, string> { { "sa", "TCPIP0::a::INSTR" }, { "sg", "TCPIP0::b::INSTR" } }, all);
            all.Remove("sa");
            // Removing a key from the returned dictionary leaves the pipeline's count at 2, so
            // each call returns a new dictionary.
            Assert.Equal(2, p.GetAllConnectionStrings().Count);
        }

        [Fact]
        public void ArgDetail_RepeatedAndUnderlyingClassRules()
        {
            var ascii = new ArgDetailAttribute(ArgDetailFormat.ArbitraryAscii);
            // Repeated cannot be switched on for ArbitraryAscii, but switching it off is allowed.
            Assert.Throws<InvalidOperationException>(() => ascii.Repeated = true);
            ascii.Repeated = false;
            var str = new ArgDetailAttribute(ArgDetailFormat.String) { Repeated = true };
            Assert.True(str.Repeated);
            Assert.Equal("", str.UnderlyingClass);

            var byClass = new ArgDetailAttribute("Modes");
            Assert.Equal(ArgDetailFormat.EnumString, byClass.Format);
            Assert.Equal("Modes", byClass.UnderlyingClass);
            // With EnumCharacter and no class, or with a blank class name, reading UnderlyingClass
            // throws.
            Assert.Throws<InvalidOperationException>(() => new ArgDetailAttribute(ArgDetailFormat.EnumCharacter).UnderlyingClass);
            Assert.Throws<InvalidOperationException>(() => new ArgDetailAttribute(" ").UnderlyingClass);
        }
    }
}
