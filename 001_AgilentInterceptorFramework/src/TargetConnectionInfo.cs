/*
 * Holds the settings for one target instrument connection: title, connection string, auto-connect
 * flag, default-target flag, two timeouts and a VISA access mode. Every member is a plain
 * read/write property with no validation.
 */
namespace Agilent.Interceptor.Framework
{
    public class TargetConnectionInfo
    {
        /// <summary>
        /// False unless set, because the constructor does not take it.
        /// </summary>
        private bool _DefaultTarget;
        /// <summary>
        /// Holds the enum's zero value until set.
        /// </summary>
        private Ivi.Visa.Interop.AccessMode _VisaAccessMode;
        private string _Title = "";
        private string _ConnectionString = "";
        private bool _AutoConnect = true;
        /// <summary>
        /// Starts at 10000 ms. It is independent of CurrentTimeoutMilliseconds, and the two are set
        /// separately.
        /// </summary>
        private int _DefaultTimeoutMilliseconds = 10000; // ten seconds
        /// <summary>
        /// Starts at 2000 ms, lower than the default timeout.
        /// </summary>
        private int _CurrentTimeoutMilliseconds = 2000; // two seconds
        
        public TargetConnectionInfo(string title, string connectionString, bool autoConnect)
        {
            _Title = title;
            _ConnectionString = connectionString;
            _AutoConnect = autoConnect;
        }
        
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        
        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }
        
        public bool AutoConnect
        {
            get { return _AutoConnect; }
            set { _AutoConnect = value; }
        }
        
        public bool DefaultTarget
        {
            get { return _DefaultTarget; }
            set { _DefaultTarget = value; }
        }
        
        public int DefaultTimeoutMilliseconds
        {
            get { return _DefaultTimeoutMilliseconds; }
            set { _DefaultTimeoutMilliseconds = value; }
        }
        
        public int CurrentTimeoutMilliseconds
        {
            get { return _CurrentTimeoutMilliseconds; }
            set { _CurrentTimeoutMilliseconds = value; }
        }
        
        public Ivi.Visa.Interop.AccessMode VisaAccessMode
        {
            get { return _VisaAccessMode; }
            set { _VisaAccessMode = value; }
        }
    }
}
