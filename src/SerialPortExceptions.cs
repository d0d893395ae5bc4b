using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;

namespace BraleVo
{
    // Base class for our rule object exceptions
    public class UpdaterException : Exception
    {
        // Use our own default message formatting for our exceptions
        string windowCaption = "Programming Error";

        // since all of the exceptions derived from this base class will only be concerned about 
        // providing a constructor with no additional logic - just the ability to send their messages
        // to its base
        public UpdaterException(string message) : base(message)
        {            
        }

        /// <summary>
        /// Shows this exception's message in a modal box with an error icon and the fixed caption.
        /// </summary>
        public void displayError()
        {
            MessageBox.Show(this.Message, windowCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }


    /// <summary>
    /// Each subclass below has only a parameterless constructor that passes its fixed message to
    /// the base.
    /// </summary>
    public class SerialPortOpenException : UpdaterException
    {
        const string errorMessage = "The COM port does not exist or could not be opened.";

        public SerialPortOpenException()
            : base(errorMessage)
        {
        }
    }


    public class SlaveSerialPortUnauthorizedAccessException : UpdaterException
    {
        /// <summary>
        /// The "\n" splits the message box text over two lines.
        /// </summary>
        const string errorMessage = "Access to the serial port is denied.\nCheck to make sure another application isn't using the serial port.";

        public SlaveSerialPortUnauthorizedAccessException()
            : base(errorMessage)
        {
        }
    }

    public class SlaveSerialPortInvalidOperationException : UpdaterException
    {
        /// <summary>
        /// Despite the similar name, this is not the type thrown by xtrSerialPort when reading or
        /// writing a closed port; that type takes a message and an inner exception.
        /// </summary>
        const string errorMessage = "Attempting to open an already open serial port.";

        public SlaveSerialPortInvalidOperationException()
            : base(errorMessage)
        {
        }
    }

    public class SerialPortFailedToClose : UpdaterException
    {
        const string errorMessage = "Error while closing the serial port.";

        public SerialPortFailedToClose()
            : base(errorMessage)
        {
        }
    }

    /// <summary>
    /// The serial port code above throws its own exception types for a closed port and never this
    /// one.
    /// </summary>
    public class SerialReadingFromClosedPort : UpdaterException
    {
        const string errorMessage = "Attempting to read from a closed serial port.";

        public SerialReadingFromClosedPort()
            : base(errorMessage)
        {
        }
    }
}
