/*
 * Lets framework code publish log entries through a static event that any handler can subscribe
 * to. Log packs its four strings into a LogEventArgs and raises the event.
 */
namespace Agilent.Interceptor.Framework
{
    public struct LogEventArgs
    {
        public string Source;
        public string Description;
        public string Message;
        public string Comment;

        public LogEventArgs(string source, string description, string message, string comment)
        {
            Source = source;
            Description = description;
            Message = message;
            Comment = comment;
        }
    }
    
    public class Output
    {
        public static event LogOutputDelegate MessageLogged;
        
        public static void Log(string source, string description, string message, string comment = "")
        {
            // Calling this with no subscriber does nothing, because the event is
            // raised only when a handler is attached.
            LogOutputDelegate handler = MessageLogged;
            // The event is read once into a local, so a handler removed after the check cannot
            // cause a null call. The sender is always the literal "Module".
            if (handler != null)
                handler("Module",
                    new LogEventArgs(source, description, message, comment));
        }
    }
}
