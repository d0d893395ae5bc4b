/*
 * Converts between hex digit characters and their 4-bit values, one value per byte, and packs
 * digit pairs into full bytes.
 */
using System;
using System.Linq;

namespace BraleVo
{
	public static class hexConverter
	{
		public static byte ToByte( char ch )
		{
			byte value ;

			if ( Char.IsDigit( ch ) )
			{
				value = (byte)( ch - '0' ) ;
			}
			else if ( Char.IsLetter( ch ) )
			{
				// Letters count from 'A' upward regardless of case, so 'f' and 'F' both give 15;
				// other characters throw ArgumentException.
				value = (byte)( char.ToUpper( ch ) - 'A' + 10 ) ;
			}
			else
			{
				throw new ArgumentException();
			}

			return value ;
		}

		public static char ToChar( byte bt )
		{
			if ( bt > 0xF )
			{
				throw new ArgumentException();
			}
			else if ( bt < 10 )
			{
				return (char)( bt + '0' ) ;
			}
			else
			{
				return (char)( bt + 'A' - 10 ) ;
			}
		}

		public static string ToString( byte[] bt_array )
		{
			return new string( bt_array.Select( a_byte => ToChar( a_byte ) ).ToArray() ) ;
		}

		public static byte[] DataCompressor( string str )
		{
			byte[] compressed_data = new byte[ str.Length / 2 ] ;

			for ( int i = 0 ; i != compressed_data.Length ; ++i )
			{
				// Each pair of characters forms one byte, high digit first, so "3A" gives 0x3A
				// (58); with an odd length the last character is ignored.
				compressed_data[ i ] = (byte)( ( ToByte( str[ 2 * i ] ) << 4 ) + ToByte( str[ ( 2 * i ) + 1 ] ) ) ;
			}

			return compressed_data ;
		}

		public static byte[] ToArray( string str )
		{
			return str.Select( character => ToByte( character ) ).ToArray() ;
		}
	}
}
