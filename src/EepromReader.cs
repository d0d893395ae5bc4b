/*
 * Reads EEPROM words through a serial port one at a time. Each word costs a DIAG:MEM:READ command
 * and a reply whose four hex digits are parsed, and GetDataBlock repeats this over consecutive
 * addresses.
 */
using System ;
using System.IO.Ports ;
using System.Text ;
using System.Text.RegularExpressions ;

namespace BraleVo
{
    public class EepromReader
    {
        private xtrSerialPort SerialPort { get ; set ; }

        private const UInt16 FlashSize = 1024 ;

        private const string ReadCommand = "DIAG:MEM:READ" ;

        public EepromReader( xtrSerialPort serialPort )
        {
            SerialPort = serialPort ;
        }

        /// <summary>
        /// Issues block_length separate reads. A length of 0 returns an empty array, and any failed
        /// read throws and discards the words read so far.
        /// </summary>
        public UInt16[] GetDataBlock( UInt16 block_start_address , UInt16 block_length )
        {
            UInt16[] block = new UInt16[ block_length ] ;

            UInt16 address = block_start_address ;

            for ( UInt16 i = 0 ; i != block_length ; ++i )
            {
                block[ i ] = GetWordAt( address ) ;

                ++address ;
            }

            return block ;
        }

        public UInt16 GetWordAt( UInt16 address )
        {
            // A reply such as "0x1F= #h0A3C" yields 0x0A3C (2620); a reply without this pattern
            // raises UnableToReadEepromData.
            Regex hex_number_capture_expression = new Regex( @"0x[0-9a-fA-F]{2}= #h(?<hex_data>[0-9a-fA-F]{4})" ) ;

            string hex_number_string = SerialPort.sendSCPICommand( FormReadCommand( address ) ) ;

            Match regular_expression_match = hex_number_capture_expression.Match( hex_number_string ) ;

            if ( !regular_expression_match.Success )
            {
                throw new UnableToReadEepromData( "Unable to read power supply EEPROM" ) ;
            }

            return UInt16.Parse( regular_expression_match.Groups[ "hex_data" ].Value , System.Globalization.NumberStyles.HexNumber ) ;
        }

        private string FormReadCommand( UInt16 address )
        {
            StringBuilder command = new StringBuilder( ReadCommand ) ;

            // Address 272 becomes "DIAG:MEM:READ #h0110".
            command.AppendFormat( " #h{0:X4}" , address ) ;

            return command.ToString() ;
        }
    }
}
