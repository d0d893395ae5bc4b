/*
 * Command-line start of the updater: checks the arguments, opens a serial port, runs one of remap,
 * read or send, and closes the port. Main turns every outcome into an exit code, 0 for success, 2
 * for wrong arguments and 1 for any failure, whose message goes to standard error. Open and Close
 * turn port failures into the program's own exceptions, so that message is one of theirs.
 */
using System ;
using System.IO ;

namespace BraleVo
{
    /// <summary>
    /// The updater's start: opens the port, runs one command against the supply and closes the port.
    /// </summary>
    public static class Program
    {
        public static int Main( string[] args )
        {
            string command = args.Length > 2 ? args[ 2 ] : null ;

            // send needs PORT BAUD send FILE, remap and read need three arguments, and any other
            // command gets -1, which no argument count matches, so it always ends in the usage
            // line.
            int argument_count = command == "send" ? 4 : ( command == "remap" || command == "read" ) ? 3 : -1 ;

            ushort baud_rate ;

            // The length test comes first, so args[1] is only read once there are at least three
            // arguments; the baud rate must fit 0 to 65535, so "115200" is refused.
            if ( args.Length != argument_count || !ushort.TryParse( args[ 1 ] , out baud_rate ) )
            {
                Console.Error.WriteLine( "usage: updater PORT BAUD remap|read|send FILE" ) ;

                return 2 ;
            }

            try
            {
                xtrSerialPort port = new xtrSerialPort( args[ 0 ] , baud_rate ) ;

                // An exception from Open, Run or Close skips the steps after it and ends with exit
                // code 1.
                Open( port ) ;

                Run( port , command , args ) ;

                Close( port ) ;

                return 0 ;
            }
            catch ( Exception e )
            {
                Console.Error.WriteLine( e.Message ) ;

                return 1 ;
            }
        }

        private static void Run( xtrSerialPort port , string command , string[] args )
        {
            switch ( command )
            {
                case "remap":
                    FlashRemapper remapper = new FlashRemapper_219( port ) ;

                    remapper.RemapFlash() ;
                    break ;

                case "read":
                    // The flash reader reports progress to this static field while reading, so it
                    // is set before the port is enumerated; each record line then goes to standard
                    // output.
                    SerialFlashReader._fu = new xtrFlashUpdater() ;

                    foreach ( string line in port.AsEnumerable() )
                    {
                        Console.WriteLine( line ) ;
                    }
                    break ;

                case "send":
                    using ( TextReader file = File.OpenText( args[ 3 ] ) )
                    {
                        // Records are sent in file order; transmitCommand throws when the supply
                        // refuses one, which stops the send at that record.
                        foreach ( string record in file.AsEnumerable() )
                        {
                            port.transmitCommand( record ) ;
                        }
                    }
                    break ;
            }
        }

        private static void Open( xtrSerialPort port )
        {
            try
            {
                port.Open() ;
            }
            // On Linux the runtime reports a port that does not exist as denied access too.
            catch ( UnauthorizedAccessException ) when ( OperatingSystem.IsWindows() || File.Exists( port.PortName ) )
            {
                throw new SlaveSerialPortUnauthorizedAccessException() ;
            }
            catch ( InvalidOperationException )
            {
                throw new SlaveSerialPortInvalidOperationException() ;
            }
            catch ( Exception )
            {
                // Any other failure, including a denied access whose filter above is false,
                // becomes SerialPortOpenException.
                throw new SerialPortOpenException() ;
            }
        }

        private static void Close( xtrSerialPort port )
        {
            try
            {
                port.Close() ;
            }
            catch ( Exception )
            {
                // Any failure to close becomes SerialPortFailedToClose, which Main reports with
                // exit code 1.
                throw new SerialPortFailedToClose() ;
            }
        }
    }
}
