/*
 * Builds one Intel HEX style record as text. Values are held as single hex digits: the address as
 * four characters, the data as a queue of characters two per byte, and the type and subfunction as
 * arrays of 4-bit values. AsString emits ':' followed by the length, address and type, then the
 * subfunction bytes for MiscellaneousWrite records, the data, and the checksum from checksumByte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraleVo
{
	public class intelHexRecord
	{
		private Queue<char> _recordData ;

		public intelHexRecord( recordTypes rt )
		{
            recordData = new Queue<char>() ;
            address = new char[] { '0' , '0' , '0' , '0' } ;
            recordType = rt ;
		}

		public char[] Length
		{
			get
			{
				// Counts bytes as data characters / 2 plus the subfunction's bytes; 6 data
				// characters with EraseSector give 3 + 1 = 4, written "04".
				byte record_length = (byte)( recordData.Count() / 2 ) ;

				if ( recordType == recordTypes.MiscellaneousWrite )
				{
					record_length += (byte)( writeSubfunctionsToByteArray( writeSubfunction ).Length / 2 ) ;
				}

				return ByteToByteArray( record_length ).Select( b => hexConverter.ToChar( b ) ).ToArray() ;
			}
		}

		public recordTypes recordType 
		{ 
			get ; 
			set ; 
		}
		public char[] address 
		{ 
			get; set; 
		}

		public Queue<char> recordData
		{ 
			get { return _recordData ; } 
			set { _recordData = value ; } 
		}
    
		public miscellaneousWriteSubfunctions writeSubfunction { get; set; }

		public static byte[] recordTypesToByteArray( recordTypes rt )
		{
			// The high digit is 0 and the low digit is the type value, which must be below 16 for
			// hexConverter.ToChar to accept it when printed.
			byte[] bytes = new byte[ 2 ] ;

			bytes[ 1U ] = (byte)rt ;

			return bytes ;
		}

		public static byte[] writeSubfunctionsToByteArray( miscellaneousWriteSubfunctions sub )
		{
			// Each array holds digits two per byte: DoubleClock is bytes 05 05, EraseBlock0 is 01,
			// EraseSector is 08 and ProgramSecurityBit is 05 01; any other value returns null.
			switch ( sub )
			{
				case miscellaneousWriteSubfunctions.DoubleClock:
					byte[] doubleClock = new byte[ 4 ] ;
					doubleClock[ 1 ] = 0x5 ;
					doubleClock[ 3 ] = 0x5 ;
					return doubleClock ;
				case miscellaneousWriteSubfunctions.EraseBlock0:
					byte[] eraseBlock = new byte[ 2 ] ;
					eraseBlock[ 1 ] = 1 ;
					return eraseBlock ;
				case miscellaneousWriteSubfunctions.EraseSector:
					byte[] eraseSector = new byte[ 2 ] ;
					eraseSector[ 1 ] = 8 ;
					return eraseSector ;
				case miscellaneousWriteSubfunctions.ProgramSecurityBit:
					byte[] programSecurityBit = new byte[ 4 ] ;
					programSecurityBit[ 1 ] = 0x5 ;
					programSecurityBit[ 3 ] = 0x1 ;
					return programSecurityBit ;
				default:
					return null ;
			}
		}

		public static byte ByteArrayToByte( byte[] ba )
		{
			// Only the low 4 bits of each element are used, so {0xA, 0x3} gives 0xA3.
			return (byte)( ( ( ba[ 0U ] & 0xF ) << 4 ) + ( ba[ 1U ] & 0xF ) ) ;
		}

		public static byte[] ByteToByteArray( byte b )
		{
			return new byte[] { (byte)( ( b & 0xF0 ) >> 4 ) , (byte)( b & 0xF ) } ;
		}

		public static byte CharPairToByte( char[] record_data )
		{
			return ByteArrayToByte( 
				new byte[] { 
					hexConverter.ToByte( record_data[ 0 ] ) , 
					hexConverter.ToByte( record_data[ 1 ] ) } ) ;
		}

		public byte checksumByte()
		{
			// Sums every byte of the record except the checksum, modulo 256, and returns the two's
			// complement; ":00000001FF" has a byte sum of 1, so its checksum is 0xFF.
			byte b = CharPairToByte( Length ) ;

			b += CharPairToByte( new char[] { address[ 0 ] , address[ 1 ] } ) ;
			b += CharPairToByte( new char[] { address[ 2 ] , address[ 3 ] } ) ;

			b += ByteArrayToByte( recordTypesToByteArray( recordType ) ) ;

			if ( recordType == recordTypes.MiscellaneousWrite )
			{
				// Digits at even positions are the high half of a byte, so DoubleClock adds 0x05 +
				// 0x05 = 10.
				b += (byte)( writeSubfunctionsToByteArray( writeSubfunction )
				    .Select( 
					    ( bt , index ) => ( index % 2 == 0 ) ? ( bt << 4 ) : (bt) )
				    .Sum() ) ;

			}

			b += (byte)( recordData.AsParallel()
				.Select( ( element , index ) => ( index % 2 == 0 ) ? ( hexConverter.ToByte( element ) << 4 ) : ( hexConverter.ToByte( element ) ) )
				.Sum() ) ;

			b = (byte)( ( -b ) & 0xFF ) ;

			return b ;
		}

		public string AsString()
		{
			StringBuilder sb = new StringBuilder( string.Empty ) ;

			sb.Append( ':' ) ;

			sb.Append( Length ) ;
			sb.Append( address ) ;

			foreach ( char a in recordTypesToByteArray( recordType ).Select( bt => hexConverter.ToChar( bt ) ) )
			{
				sb.Append( a ) ;
			}

			if ( recordType == recordTypes.MiscellaneousWrite )
			{
				foreach ( char a in writeSubfunctionsToByteArray( writeSubfunction ).Select( bt => hexConverter.ToChar( bt ) ) )
				{
					sb.Append( a ) ;
				}
			}

			foreach ( char a in recordData )
			{
				sb.Append( a ) ;
			}

			foreach ( char a in ByteToByteArray( checksumByte() ).Select( bt => hexConverter.ToChar( bt ) ) )
			{
				sb.Append( a ) ;
			}

			return sb.ToString() ;
		}
	}
}
