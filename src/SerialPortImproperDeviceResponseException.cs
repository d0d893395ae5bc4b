/*
 * Exception whose parameterless constructor always supplies a fixed message about the power supply
 * not confirming successful completion.
 */
using System;


namespace BraleVo
{
    public class SerialPortImproperDeviceResponseException : Exception
    {
        private const string message = "Power supply failed to respond back with successful completion character";

        public SerialPortImproperDeviceResponseException() : base( message ) { }
    }
}
