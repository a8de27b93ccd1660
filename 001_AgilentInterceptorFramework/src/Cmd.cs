using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Agilent.Interceptor.Framework.Feed
{
    /// <summary>
    /// Runs a command line through the system shell: cmd.exe /c on Windows, /bin/sh -c elsewhere.
    /// </summary>
    public class Cmd
    {
        /// <summary>
        /// Starts the command line and returns without waiting for it.
        /// </summary>
        public void RunCmd(string command)
        {
            Start(command).Dispose();
        }

        /// <summary>
        /// Runs the command line and returns when it has finished.
        /// </summary>
        public void RunCmdandWait(string command)
        {
            using (Process process = Start(command))
            {
                process.WaitForExit();
            }
        }

        private static Process Start(string command)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                info.FileName = "cmd.exe";
                info.Arguments = "/c " + command;
            }
            else
            {
                // The callers' cmd.exe idioms: "ping -n N host" waits about N-1 s, ">nul" discards.
                command = Regex.Replace(command, @"\bping -n (\d+) \S+", m => "sleep " + Math.Max(0, int.Parse(m.Groups[1].Value) - 1)).Replace(">nul", ">/dev/null");
                // Single quotes pass the line to the shell unchanged; each ' inside becomes '\''.
                info.FileName = "/bin/sh";
                info.Arguments = "-c '" + command.Replace("'", "'\\''") + "'";
            }
            return Process.Start(info);
        }
    }
}
