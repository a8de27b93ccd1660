/*
 * Holds the host-supplied delegates that perform string, binary-block, list, number and
 * device-clear I/O, along with the table of target connections. Each I/O method passes its
 * arguments straight to the matching delegate and returns that delegate's result unchanged. If the
 * delegate for a called operation is null, the call throws NullReferenceException. Deriving from
 * MarshalByRefObject lets callers in another application domain or remoting context reach it
 * through a proxy. VisaDevice pairs an instance with one device name.
 */
using System;
using System.Collections.Generic;

namespace Agilent.Interceptor.Framework
{
    public class VisaDevicePipeline : MarshalByRefObject
    {
        private delVisaWriteString _WriterString;
        private delVisaReadString _ReaderString;
        private delVisaWriteIEEEBlock _WriterBinary;
        private delVisaReadIEEEBlock _ReaderBinary;
        private delVisaWriteList _WriterList;
        private delVisaReadList _ReaderList;
        private delVisaWriteNumber _WriterNumeric;
        private delVisaReadNumber _ReaderNumeric;
        private delVisaResourceName _GetResourceName;
        /// <summary>
        /// Read only by GetAllConnectionStrings. It is held by reference, so later changes made by
        /// the dictionary's owner show up here.
        /// </summary>
        private Dictionary<string, TargetConnectionInfo> _ConnectionStrings;
        private delVisaDeviceClear _DeviceClear;
        
        /// <summary>
        /// WriteString and the one-argument ReadString pass a null timeout, which leaves the
        /// timeout choice to the host delegate.
        /// </summary>
        public delegate void delVisaWriteString(string deviceName, int? timeoutMilliseconds, string command, bool flushAndEnd);
        public delegate string delVisaReadString(string deviceName, int? timeoutMilliseconds);
        
        /// <summary>
        /// Element type requested when reading a binary block. Nothing here interprets it; it is
        /// passed through to the host delegate.
        /// </summary>
        public enum BinaryBlockType
        {
            Int16,
            Int32,
            Real32,
            Real64,
            Byte8,
            BlockIeee4Byte,
            Indefinite
        }
        public delegate void delVisaWriteIEEEBlock(string deviceName, int? timeoutMilliseconds, string command, object data, bool flushToEnd);
        public delegate object delVisaReadIEEEBlock(string deviceName, int? timeoutMilliseconds, BinaryBlockType blockType, bool seekToBlock, bool flushToEnd);
        
        /// <summary>
        /// Element or text form for ASCII list and number transfers, passed through unchanged like
        /// BinaryBlockType.
        /// </summary>
        public enum AsciiType
        {
            Any,
            BSTR, 
            Int16,
            Int32,
            Real32,
            Real64,
            Byte8,
            TrimEol,
            Autodetect
        }
        
        public delegate void delVisaWriteList(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, object data, string listSeparator, bool flushAndEnd);
        public delegate object delVisaReadList(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, string listSeparator);
        public delegate void delVisaWriteNumber(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, object data, bool flushAndEnd);
        public delegate object delVisaReadNumber(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, bool flushToEnd);
        public delegate string delVisaResourceName(string deviceName);
        
        public delegate void delVisaDeviceClear(string deviceName);
        
        /// <summary>
        /// Stores each argument as given, with no null checks. Each delegate must be passed in the
        /// position of the field it fills, because several delegate types differ only in name.
        /// </summary>
        public VisaDevicePipeline(delVisaWriteString writeStringDelegate, delVisaReadString readStringDelagate,
                                  delVisaWriteIEEEBlock writeIEEEBlockDelegate, delVisaReadIEEEBlock readIEEEBlockDelegate,
                                  delVisaWriteList writeListDelegate, delVisaReadList readListDelegate,
                                  delVisaWriteNumber writeNumberDelegate, delVisaReadNumber readNumberDelegate,
                                  delVisaResourceName addressDelegate,
                                  Dictionary<string, TargetConnectionInfo> connectionStrings,
                                  delVisaDeviceClear deviceClearDelegate)
        {
            _WriterString = writeStringDelegate;
            _ReaderString = readStringDelagate;
            _WriterBinary = writeIEEEBlockDelegate;
            _ReaderBinary = readIEEEBlockDelegate;
            _WriterList = writeListDelegate;
            _ReaderList = readListDelegate;
            _WriterNumeric = writeNumberDelegate;
            _ReaderNumeric = readNumberDelegate;
            _GetResourceName = addressDelegate;
            _ConnectionStrings = connectionStrings;
            _DeviceClear = deviceClearDelegate;
        }
        
        /// <summary>
        /// Builds a new dictionary that maps each key to its connection string only. Callers can
        /// change the result without touching the stored TargetConnectionInfo entries. Keys stay
        /// unique because they come from a dictionary, and an empty table gives an empty result.
        /// </summary>
        public Dictionary<string, string> GetAllConnectionStrings()
        {
            Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
            
            foreach (KeyValuePair<string, TargetConnectionInfo> tci in _ConnectionStrings)
            {
                connectionStrings.Add(tci.Key, tci.Value.ConnectionString);
            }
            return connectionStrings;
        }
        
        public string GetVisaResourceName(string deviceName)
        {
            string address = _GetResourceName(deviceName);
            return address;
        }
        
        public void WriteString(string deviceName, string command, bool flushAndEnd)
        {
            // Sends with a null timeout and passes flushAndEnd through.
            _WriterString(deviceName, null, command, flushAndEnd);
        }
        
        public string ReadString(string deviceName)
        {
            string retVal = _ReaderString(deviceName, null);
            return retVal;
        }
        
        public string ReadString(string deviceName, int? timeoutMilliseconds)
        {
            // Same as the one-argument overload, but the caller supplies the timeout. A null
            // timeout matches the other overload exactly.
            string retVal = _ReaderString(deviceName, timeoutMilliseconds);
            return retVal;
        }
        
        public void WriteIEEEBlock(string deviceName, int? timeoutMilliseconds, string command, object data, bool flushToEnd)
        {
            _WriterBinary(deviceName, timeoutMilliseconds, command, data, flushToEnd);
        }
        
        public object ReadIEEEBlock(string deviceName, int? timeoutMilliseconds, BinaryBlockType blockType, bool seekToBlock, bool flushToEnd)
        {
            // The runtime type of the returned object depends on the host delegate and on
            // blockType.
            object data = _ReaderBinary(deviceName, timeoutMilliseconds, blockType, seekToBlock, flushToEnd);
            return data;
        }
        
        public void WriteList(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, object data, string listSeparator, bool flushAndEnd)
        {
            _WriterList(deviceName, timeoutMilliseconds, asciiType, data, listSeparator, flushAndEnd);
        }
        
        public object ReadList(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, string listSeparator)
        {
            object data = _ReaderList(deviceName, timeoutMilliseconds, asciiType, listSeparator);
            return data;
        }
        
        public void WriteNumber(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, object data, bool flushToEnd)
        {
            _WriterNumeric(deviceName, timeoutMilliseconds, asciiType, data, flushToEnd);
        }
        
        public object ReadNumber(string deviceName, int? timeoutMilliseconds, AsciiType asciiType, bool flushToEnd)
        {
            // Returns the host delegate's result boxed as object. Callers must cast it to the type
            // that asciiType implies.
            object data = _ReaderNumeric(deviceName, timeoutMilliseconds, asciiType, flushToEnd);
            return data;
        }
        
        public void DeviceClear(string deviceName)
        {
            // Forwards the device clear for the named device to the host delegate.
            _DeviceClear(deviceName);
        }
    }
    
}
