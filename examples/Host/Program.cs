// Example host (examples/Host): the host's part and no more. It loads the behaviour module named in
// Host.ini, connects it to the instruments of the connection table there (through the VISA
// replacement), opens the session, reads SCPI lines from standard input, prints the replies to
// standard output (code page 1252) and log messages and errors to standard error, and closes the
// session at the end of input. RenteNixOptions.ini beside Host.exe holds the module's options.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Agilent.Interceptor.Framework;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Dictionary<string, string> settings = ReadSettings(Path.Combine(dir, args.Length > 0 ? args[0] : "Host.ini"));

            Output.MessageLogged += (sender, e) => Console.Error.WriteLine("log: {0} | {1} | {2} | {3}", e.Source, e.Description, e.Message, e.Comment);
            byte stb = 0, sre = 0;
            StatusByte.Initialize(v => stb |= v, v => sre = v, v => stb &= (byte)~v, () => stb);

            Stream stdout = Console.OpenStandardOutput();
            Console.SetOut(Console.Error);   // the module's own Console.WriteLine lines are log, not replies
            try
            {
                InterceptorBehavior behavior = CreateBehavior(dir, settings);
                Connections connections;
                Dispatcher dispatcher = Open(behavior, settings, out connections);
                using (connections)
                {
                    for (string line; (line = Console.In.ReadLine()) != null;)
                    {
                        if (line.Trim().Length == 0) continue;
                        try
                        {
                            string reply = dispatcher.Dispatch(line);
                            if (reply == null) continue;
                            byte[] bytes = BinaryBlock.GetEncoder().GetBytes(reply + "\n");
                            stdout.Write(bytes, 0, bytes.Length);
                            stdout.Flush();
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("error: " + line + ": " + e.GetType().Name + ": " + e.Message);
                        }
                    }
                    behavior.SessionClose();
                    behavior.Teardown();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e);
                return 1;
            }
        }

        /// <summary>The host's part before the first line: options, initialisation, connections, session.</summary>
        public static Dispatcher Open(InterceptorBehavior behavior, Dictionary<string, string> settings, out Connections connections)
        {
            behavior.InitializeOptions(new Dictionary<string, string>());
            behavior.Initialize();
            connections = new Connections(settings.Where(s => s.Key != "module" && s.Key != "class"));
            behavior.SessionOpen(connections.Pipeline);
            return new Dispatcher(behavior, connections.Pipeline);
        }

        /// <summary>key=value lines; ';' starts a comment line.</summary>
        public static Dictionary<string, string> ReadSettings(string path)
        {
            return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith(";") && l.Contains("="))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
        }

        /// <summary>Loads the first existing module path and creates the named (or first) InterceptorBehavior subclass.</summary>
        public static InterceptorBehavior CreateBehavior(string dir, Dictionary<string, string> settings)
        {
            string path = settings["module"].Split(';').Select(p => Path.GetFullPath(Path.Combine(dir, p.Trim()))).FirstOrDefault(File.Exists);
            if (path == null) throw new FileNotFoundException("no behaviour module at " + settings["module"]);
            string name;
            settings.TryGetValue("class", out name);
            Type type = Assembly.LoadFrom(path).GetExportedTypes()
                .First(t => typeof(InterceptorBehavior).IsAssignableFrom(t) && !t.IsAbstract && (name == null || t.FullName == name));
            return (InterceptorBehavior)Activator.CreateInstance(type);
        }
    }
}
