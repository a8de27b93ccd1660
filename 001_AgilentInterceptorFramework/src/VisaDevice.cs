/*
 * Gives behavior code a handle to one named target device by pairing a VisaDevicePipeline with a
 * fixed device name. Each method forwards to the pipeline method with the same purpose, passing
 * that name first, so all I/O runs through the host's delegates and any exceptions come from them.
 * Several devices can share one pipeline. Deriving from MarshalByRefObject lets it be used through
 * a remoting proxy instead of being copied.
 */
using System;

namespace Agilent.Interceptor.Framework
{
    public class VisaDevice : MarshalByRefObject
    {
        private VisaDevicePipeline _VisaPipe;
        private string _DeviceName;
        
        public VisaDevice(VisaDevicePipeline visaPipe, string deviceName)
        {
            _VisaPipe = visaPipe;
            _DeviceName = deviceName;
        }
        
        public string VisaResourceName
        {
            // Looked up through the pipeline on every access and never cached.
            get { return _VisaPipe.GetVisaResourceName(_DeviceName); }
        }
        
        public void Write(string command)
        {
            // Always sends with flushAndEnd set to true and with no timeout.
            _VisaPipe.WriteString(_DeviceName, command, true);
        }
        
        public string Read()
        {
            // Calls the pipeline overload that passes a null timeout.
            return _VisaPipe.ReadString(_DeviceName);
        }
        
        public string Read(int timeoutMilliseconds)
        {   
            return _VisaPipe.ReadString(_DeviceName, timeoutMilliseconds);
        }
        
        public void WriteIEEEBlock(Nullable<int> timeoutMilliseconds, string command, object data, bool flushToEnd)
        {
            _VisaPipe.WriteIEEEBlock(_DeviceName, timeoutMilliseconds, command, data, flushToEnd);
        }
        
        /// <summary>
        /// Returns whatever object the host's binary-read delegate produces for the requested block
        /// type.
        /// </summary>
        public object ReadIEEEBlock(Nullable<int> timeoutMilliseconds, VisaDevicePipeline.BinaryBlockType blockType, bool seekToBlock, bool flushToEnd)
        {
            return _VisaPipe.ReadIEEEBlock(_DeviceName, timeoutMilliseconds, blockType, seekToBlock, flushToEnd);
        }
        
        public void WriteList(Nullable<int> timeoutMilliseconds, VisaDevicePipeline.AsciiType asciiType, object data, string listSeparator, bool flushAndEnd)
        {
            _VisaPipe.WriteList(_DeviceName, timeoutMilliseconds, asciiType, data, listSeparator, flushAndEnd);
        }
        
        public object ReadList(Nullable<int> timeoutMilliseconds, VisaDevicePipeline.AsciiType asciiType, string listSeparator)
        {   
            object res = _VisaPipe.ReadList(_DeviceName, timeoutMilliseconds, asciiType, listSeparator);
            return res;
        }
        
        public void WriteNumber(Nullable<int> timeoutMilliseconds, VisaDevicePipeline.AsciiType asciiType, object data, bool flushToEnd)
        {
            _VisaPipe.WriteNumber(_DeviceName, timeoutMilliseconds, asciiType, data, flushToEnd);
        }
        
        public object ReadNumber(Nullable<int> timeoutMilliseconds, VisaDevicePipeline.AsciiType asciiType, bool flushToEnd)
        {
            object res = _VisaPipe.ReadNumber(_DeviceName, timeoutMilliseconds, asciiType, flushToEnd);
            return res;
        }
        
        public void DeviceClear()
        {
            _VisaPipe.DeviceClear(_DeviceName);
        }
        
    }
}
