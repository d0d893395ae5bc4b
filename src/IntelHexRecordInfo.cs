/*
 * Reads fields out of Intel HEX record strings by fixed character positions: ':' at 0, length at
 * 1–2, address at 3–6, type at 7–8 and data from 9. It also maps addresses to flash sectors and
 * recognizes erase-sector records by their type and first data byte.
 */
using System ;
using System.Linq ;

namespace BraleVo
{
	public static class intelHexRecordInfo
	{
		public const UInt16 MaxRecordLength	      = 43 ;
		public const UInt16 SemicolonIndex	      = 0 ;
		public const UInt16 SemicolonLength	      = 1 ;
		public const UInt16 LengthIndex		      = 1 ;
		public const UInt16 LengthLength	      = 2 ;
		public const UInt16 AddressIndex	      = 3 ;
		public const UInt16 AddressLength	      = 4 ;
		public const UInt16 RecordTypeIndex	      = 7 ;
		public const UInt16 RecordTypeLength     = 2 ;
		public const UInt16 DataIndex		      = 9 ;

		/// <summary>
		/// 0x10000 addresses split into 512 sectors gives 128 per sector, which is the right shift
		/// by 7 in the sector methods.
		/// </summary>
		public const UInt32 flashSize             = 0x10000 ;
		public const UInt16 flashAddressSize     = 16 ;
		public const UInt16 flashSectors         = 512 ;
		public const UInt16 flashSectorAddressSize = 9 ;

		/// <summary>
		/// Both strings follow checksumByte's rule: ":0100000301FB" has a byte sum of 1 + 3 + 1 =
		/// 5, and 0x100 − 5 = 0xFB.
		/// </summary>
		public const string EOFRecord	          = ":00000001FF" ;

		public const string eraseFlash           = ":0100000301FB";

		public static ushort Length( string hex_record )
		{
			return ushort.Parse( 
                hex_record.Substring( LengthIndex , LengthLength ) , 
                System.Globalization.NumberStyles.HexNumber ) ;
		}

		public static UInt16 Address( string hex_record )
		{
			string address_string = hex_record.Substring( AddressIndex , AddressLength ) ;

			return UInt16.Parse( address_string , System.Globalization.NumberStyles.HexNumber ) ;
		}

        public static UInt16 SectorAddress( string hex_record )
        {
            if ( IsEraseSectorCommand( hex_record ) )
            {
                // For an erase-sector record the target address is the four digits after the
                // subfunction byte, characters 11–14, rebuilt high digit first and shifted right
                // by 7.
                return (UInt16)(hex_record
                    .ToArray()
                    .Skip( 11 )
                    .Take( 4 )
                    .Select( 
						(elem , index) => hexConverter.ToByte( elem) << ((3- index) * 4) )
                    .Sum() >> 7);
            }

            return AddressToSectorAddress( Address( hex_record ) ) ;
        }

		public static UInt16 AddressToSectorAddress( UInt16 address )
        {
            // Address 0x1F80 (8064) falls in sector 63.
            return (UInt16)( ( address >> 7 ) & 0xFFFF ) ;
        }

		public static recordTypes RecordType( string hex_record )
		{
            // Combines characters 7 and 8 with the first as the high digit, so "03" gives 3.
            int record_type = ( hex_record.ToArray() )
                .Skip( RecordTypeIndex )
                .Take( RecordTypeLength )
                .Select( 
					(elem , index) => hexConverter.ToByte( elem) << ((1 - index ) * 4) )
                .Sum() ;
			
			return (recordTypes)record_type ;
        }

		public static miscellaneousWriteSubfunctions SubFunction( string hex_record )
		{
			// Reads the first data byte as the subfunction code.
			int subFunction = ( hex_record.ToArray() )
                .Skip( DataIndex )
                .Take( 2 )
                .Select( 
					( elem , index ) => hexConverter.ToByte( elem) << ( ( 1 - index ) * 4 ) )
                .Sum() ;
			
			return (miscellaneousWriteSubfunctions)subFunction ;
		}

        public static bool IsEraseSectorCommand( string hex_record )
        {
            bool isMiscellaneousWrite = RecordType( hex_record ) == recordTypes.MiscellaneousWrite ;

            bool isSectorErase = SubFunction( hex_record ) == miscellaneousWriteSubfunctions.EraseSector ;

            // SubFunction is read for every record, including ones that are not
            // MiscellaneousWrite; the result only matters when both checks match.
            return ( isMiscellaneousWrite && isSectorErase ) ;
        }
	}
}
