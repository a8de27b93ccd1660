using System;
using System.ComponentModel;

namespace Agilent.Interceptor.Framework
{
    /// <summary>
    /// Class to allow setting, clearing, and reading the Standard
    /// defined Status Byte register bits, as well as setting the
    /// Service Request Enable register
    /// </summary>
    public class StatusByte
    {
        public delegate void StatusByteModify(byte val);
        public delegate byte StatusByteRead();

        static private StatusByteModify _SetMethod;
        static private StatusByteModify _SetServiceRequest;
        static private StatusByteModify _ClearMethod;
        static private StatusByteRead _ReadMethod;

        /// <summary>
        /// Hidden from editors and meant for the host. A later call replaces all four callbacks for
        /// the whole process.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        static public void Initialize(StatusByteModify setMethod, StatusByteModify setServiceRequest, StatusByteModify clearMethod, StatusByteRead readMethod)
        {
            _SetMethod = setMethod;
            _SetServiceRequest = setServiceRequest;
            _ClearMethod = clearMethod;
            _ReadMethod = readMethod;
        }

        /// <summary>
        /// Clears Status Register bits specified by bit pattern argument
        /// </summary>
        /// <param name="bitPattern">Bit mask where 1 means clear corresponding register bit</param>
        static public void Clear(byte bitPattern)
        {
            _ClearMethod(bitPattern);
        }

        /// <summary>
        /// Reads Status Register value
        /// </summary>
        /// <returns>R Status Register value</returns>
        static public byte Read()
        {
            return _ReadMethod();
        }

        /// <summary>
        /// Sets the Status Register bits specified by bit pattern argument
        /// </summary>
        /// <param name="statusByteValue">Bit mask where 1 means set corresponding register bit</param>
        static public void Set(byte statusByteValue)
        {
            _SetMethod(statusByteValue);
        }

        /// <summary>
        /// Sets the register where 1 means enable Service Request for the corresponding Status Register bit
        /// </summary>
        /// <param name="enableRegister">bit mask where 1 means enable Service Request notification for corresponding Status Register bit</param>
        static public void SetServiceRequest(byte enableRegister)
        {
            _SetServiceRequest(enableRegister);
        }
    }
}
