// Stand-in (stubs/Visa): opens TCP sessions for VISA resource strings.
//   TCPIP[n]::host::port::SOCKET          -> host:port
//   TCPIP[n]::host[::hislipN|instN]::INSTR -> host:(5025 + 100*N), the raw SCPI socket of module N
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Ivi.Visa.Interop
{
    public class ResourceManager : IResourceManager3
    {
        private static readonly Regex Socket = new Regex(@"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
        private static readonly Regex Instr = new Regex(@"^TCPIP\d*::([^:]+)(?:::(?:hislip|inst)(\d+))?::INSTR$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Real VISA honors the lock mode and opens INSTR resources by VXI-11 or HiSLIP; this stub
        /// ignores mode and OptionString and uses plain sockets.
        /// </summary>
        public IVisaSession Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "")
        {
            string name = ResourceName.Trim();
            var m = Socket.Match(name);
            if (m.Success)
                return new MessageSession(m.Groups[1].Value, int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), openTimeout);
            m = Instr.Match(name);
            if (m.Success)
            {
                int index = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                return new MessageSession(m.Groups[1].Value, 5025 + 100 * index, openTimeout);
            }
            throw new IOException("VI_ERROR_RSRC_NFOUND: " + ResourceName);
        }
    }
}
