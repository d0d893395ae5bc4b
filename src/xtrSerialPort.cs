using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;

namespace BraleVo
{
    /// <summary>
    /// Serial port fixed to 8-N-1 with no handshake and ASCII text, wrapping reads and writes so
    /// failures surface as updater exceptions.
    /// </summary>
    public class xtrSerialPort : SerialPort
    {
        // DataBits has to be 8, and Parity and StopBits have to be None and One respectively.
        const byte dataBits = 8;
        const Parity parity = Parity.None;
        const StopBits stopBits = StopBits.One;
        const Handshake handShake = Handshake.None;
        // Standard timeout values are 10000 and 1000 milliseconds, but are set here to 10 seconds and 1 second respectively.
        const ushort readTimeout = 10000;
        const ushort writeTimeout = 1000;
        /// <summary>
        /// Device reply codes; only the success code is checked, the others are never compared
        /// against.
        /// </summary>
        const string successfulExecutionCode = ".";
        const string checksumFailureCode = "X";
        const string flashFailureCode = "F";
        const string unsupportedCommandCode = "N";
        const string invalidResponseCode = "E";
        const ushort retryAttempts = 8;

        public xtrSerialPort(string comPort, ushort baudRate)
            : base(comPort, baudRate, parity, dataBits, stopBits)
        {            
            this.Encoding = System.Text.Encoding.ASCII;
            this.Handshake = handShake;
            this.ReadTimeout = readTimeout;
            this.WriteTimeout = writeTimeout;
            // Write sends text unchanged until a caller sets NewLineForWrite.
            this.NewLineForWrite = false;
            this.NewLine = "\r";
        }

        // Used to determine whether we need to add a newline character to our transmitted data via property get/set
        public bool NewLineForWrite { get; set; }

        /// <summary>
        /// This method wraps a call to the serial's inherited ReadLine function and throws
        /// any exceptions that could occur.
        /// </summary>
        /// <returns>The text that was read from the port's buffer.</returns>
        public new string ReadLine()
        {
            // The newline character used for reading is \r.
            this.NewLine = "\r";

            try
            {
                return base.ReadLine();
            }
            catch (InvalidOperationException e)
            {
                // A closed port surfaces here as an InvalidOperationException from the base read.
                throw (new SlaveGPIBSerialPortInvalidOperationException("Attempting to read on a COM port that is not open", e));
            }
            catch (TimeoutException e)
            {
                throw (new SerialPortTimeoutException("Read operation timed out", e));
            }
        }

        /// <summary>
        /// This method wraps a call to the serial's inherited WriteLine function and throws
        /// any exceptions that could occur.
        /// </summary>
        /// <param name="text">The text that is to be written to the port's buffer.</param>
        public new void WriteLine(string text)
        {

            try
            {
                base.WriteLine(text);
            }

            catch (ArgumentNullException e)
            {
                throw (new SerialPortArgumentNullException("Writing a null string to the serial port", e));
            }

            catch (InvalidOperationException e)
            {
                throw (new SlaveGPIBSerialPortInvalidOperationException("Writing to a serial port that is not open", e));
            }

            catch (TimeoutException e)
            {
                throw (new SerialPortTimeoutException("Write to the serial port has timed out", e));
            }
        }

        public new void Write(string text)
        {
            if (NewLineForWrite)
            {
                // Appends "\r" rather than NewLine, so the terminator stays fixed whatever NewLine
                // is set to for reading.
                text = text + "\r";
            }

            try
            {
                base.Write(text);
            }

            catch (ArgumentNullException e)
            {
                throw (new SerialPortArgumentNullException("Writing a null string to the serial port", e));
            }

            catch (InvalidOperationException e)
            {
                throw (new SlaveGPIBSerialPortInvalidOperationException("Writing to a serial port that is not open", e));
            }

            catch (TimeoutException e)
            {
                throw (new SerialPortTimeoutException("Write to the serial port has timed out", e));
            }
        }

        /* NOTE: All messages between PC and Amp are followed by a newline ('\r') character. */

        /// <summary>
        /// This method sends an SCPI command to the attached port on the PC.
        /// </summary>
        /// <param name="command">String value representing the valid SCPI command that is to be sent.</param>
        /// <returns>The data results, if any, from the attempted execution.</returns>
        public string sendSCPICommand(string command)
        {
            // Sends a command and returns the first reply line, resending up to 8 times while
            // reads time out.
            string returnString = null;
            bool timedOut = false;

            for (ushort x = 0; x != retryAttempts; x++)
            {
                // WriteLine terminates the command with "\r", set in the constructor and by every read.
                WriteLine(command);

                try
                {
                    // Older version (minimal installation) accidentally spews out a \r instead of \r\n for SCPI command responses so both are deemed the end of line.
                    this.NewLine = "\r\n";

                    // ReadLine sets NewLine back to "\r" on entry, so this read ends at the first "\r";
                    // the "\n" that a "\r\n" reply leaves behind is dropped from the next reply.
                    returnString = ReadLine().TrimStart('\n');
                    // Newline restored after each response has been read.
                    this.NewLine = "\r";
                }

                catch (SerialPortTimeoutException)
                {
                    // The last retry failed, so throw another exception
                    if (x == (retryAttempts - 1))
                    {
                        // Only the eighth consecutive timeout escapes, as a
                        // SerialPortTimeoutException.
                        throw;
                    }

                    timedOut = true;
                }

                if (timedOut == false)
                {
                    return returnString;
                }
                else
                {
                    timedOut = false;
                }
            }
            // The reply on any attempt without a timeout is returned, so this throw follows only
            // if the loop ends without either.
            throw (new SerialPortImproperDeviceResponseException());
        }

        /// <summary>
        /// This method transmits a command to the slave that only elicits a
        /// ".", "X", "F" or "N" response, just like the slave responds to serial port
        /// communication.
        /// </summary>
        /// <param name="command">String variable representing the command we want to transmit.</param>
        public void transmitCommand(string command)
        {
            // Accepts a reply only when it holds both the success code and the echoed command
            // text; any other reply or a timeout causes a resend.
            string returnString = null;
            bool timedOut = false;

            for (ushort x = 0; x != retryAttempts; x++)
            {
                Write(command);

                try
                {
                    returnString = ReadLine();
                }

                catch (SerialPortTimeoutException)
                {
                    // The last retry failed, so throw another exception
                    if (x == (retryAttempts - 1)) 
                    {
                        throw;
                    }

                    timedOut = true;
                }


                // Checking timedOut first keeps a stale or null returnString from being tested
                // after a timeout.
                if ((timedOut == false) && returnString.Contains(successfulExecutionCode) && returnString.Contains(command))
                {                    
                    // If we made it to this point, the attempt was successful, and we don't need to retry
                    return;
                }

                // Reset so a timeout on one attempt does not reject a valid reply on the next.
                timedOut = false;
            }

            throw (new SerialPortImproperDeviceResponseException());
        }
    }
}
