/*
 * Writes EEPROM words over the serial port and confirms each one by reading it back with an
 * EepromReader on the same port. WriteDataBlock writes an array word by word to consecutive
 * addresses.
 */
using System ;
using System.Threading ;

namespace BraleVo
{
	public class EepromWriter
	{
        const string WriteCommand = "DIAG:MEM:WRITE" ;

		public EepromWriter( xtrSerialPort serialPort )
		{
            SerialPort = serialPort ;
		}

        public void WriteWordAt( UInt16 address , UInt16 data )
        {
            bool success = false ;

            EepromReader reader = new EepromReader( SerialPort ) ;

            // Repeats the write until the read-back matches, with no retry limit; a failed read
            // throws out of the loop.
            while ( !success )
            {
                SerialPort.WriteLine( FormWriteCommand( address , data ) ) ;
                
                // The pause gives the device 150 ms before the verifying read.
                Thread.Sleep( 150 ) ;

                if ( reader.GetWordAt( address ) == data )
                {
                    success = true ;
                }
                else
                {
                    success = false ;
                }
            }
        }

        public void WriteDataBlock( UInt16 startAddress , UInt16[] dataArray )
        {
            UInt16 address = startAddress ;

            foreach ( UInt16 dataWord in dataArray )
            {
                WriteWordAt( address , dataWord ) ;
                
                ++address ;
            }
        }

        private string FormWriteCommand( UInt16 address , UInt16 data )
        {
            // Address 0x0100 with data 0x1234 gives "DIAG:MEM:WRITE #h0100,#h1234".
            return string.Format( "{0} #h{1:X4},#h{2:X4}" , WriteCommand , address , data ) ;
        }


		private xtrSerialPort SerialPort { get ; set ; }
	}
}
