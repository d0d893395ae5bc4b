using System;

namespace BraleVo
{
    /// <summary>
    /// Thrown by xtrSerialPort when reading or writing a port that is not open.
    /// </summary>
    public class SlaveGPIBSerialPortInvalidOperationException : Exception
    {
        public SlaveGPIBSerialPortInvalidOperationException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown by xtrSerialPort when a read or write times out.
    /// </summary>
    public class SerialPortTimeoutException : Exception
    {
        public SerialPortTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown by xtrSerialPort when a null string is written.
    /// </summary>
    public class SerialPortArgumentNullException : Exception
    {
        public SerialPortArgumentNullException(string message, Exception inner) : base(message, inner) { }
    }
}
