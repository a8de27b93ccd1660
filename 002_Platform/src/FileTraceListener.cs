/*
 * Writes each trace event as one line prefixed by the time elapsed since the type was first used,
 * the source and the event type. The file-name constructor puts the local time, formatted by the
 * shared suffix pattern, before the extension and stores the resulting name in a static property.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Platform
{
    public class FileTraceListener : TextWriterTraceListener
    {
        public const bool UseFileNameSuffix = true;

        public FileTraceListener(string fileName) :
                base(Path.GetFileNameWithoutExtension(fileName) + DateTime.Now.ToString(fileNameSufix) + Path.GetExtension(fileName))
        {
            FileName = Path.GetFileNameWithoutExtension(fileName) + DateTime.Now.ToString(fileNameSufix) + Path.GetExtension(fileName);
        }

        public FileTraceListener(Stream stream) :
                base(stream)
        {
        }

        /// <summary>
        /// Shared by all instances; a new pattern only affects file names built by later
        /// constructor calls.
        /// </summary>
        private static string fileNameSufix = ".yyyy-MM-dd-HH-mm-ss";
        private static Stopwatch globalTimer = Stopwatch.StartNew();

        public static string FileNameSufix
        {
            get { return fileNameSufix; }
            set { fileNameSufix = value; }
        }

        public static string FileName
        {
            get;
            private set;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Only the seconds part of the elapsed time is printed, so 75.5 s shows as "15.500".
            // The source is padded to 13 characters and the event type to 11. eventCache and id
            // are ignored.
            WriteLine(string.Format("{3:ss\\.fff} : {0,-13} : {1,-11} : {2}", source, eventType, message, globalTimer.Elapsed));
        }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Without arguments the text is passed through unformatted, so braces in it need no
            // escaping.
            if (args == null)
            {
                TraceEvent(eventCache, source, eventType, id, format);
            }
            else
            {
                TraceEvent(eventCache, source, eventType, id, string.Format(format, args));
            }
        }
    }
}
