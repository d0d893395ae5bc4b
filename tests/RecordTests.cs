/*
 * Checks the bootloader record format from both sides: a helper builds an intelHexRecord, AsString
 * renders it, and intelHexRecordInfo parses the text back. Further tests cover the 16-bit word
 * checksum and the sector lookup for a sector outside the map.
 */
using System ;
using BraleVo ;
using Xunit ;

namespace BraleVo.Tests
{
    /// <summary>
    /// Bootloader records, the word checksum and the configuration memory map.
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// Each character of data is queued on its own, so data holds hex digits, two per byte, in
        /// the order they are written.
        /// </summary>
        private static intelHexRecord Record( recordTypes type , string address , string data )
        {
            intelHexRecord record = new intelHexRecord( type ) { address = address.ToCharArray() } ;

            foreach ( char c in data )
            {
                record.recordData.Enqueue( c ) ;
            }

            return record ;
        }

        [Fact]
        public void EraseSectorRecordIsBuiltAndReadBack()
        {
            intelHexRecord erase = Record( recordTypes.MiscellaneousWrite , "0000" , "0180" ) ;
            erase.writeSubfunction = miscellaneousWriteSubfunctions.EraseSector ;

            string text = erase.AsString() ;

            // The last byte follows the Intel HEX rule, the two's complement of the byte sum:
            // 03+00+00+03+08+01+80 = 0x8F, and 0x100 - 0x8F = 0x71.
            Assert.Equal( ":0300000308018071" , text ) ;
            Assert.Equal( recordTypes.MiscellaneousWrite , intelHexRecordInfo.RecordType( text ) ) ;
            Assert.Equal( miscellaneousWriteSubfunctions.EraseSector , intelHexRecordInfo.SubFunction( text ) ) ;
            Assert.True( intelHexRecordInfo.IsEraseSectorCommand( text ) ) ;
            // Both expected sector numbers equal a 16-bit value divided by 128: 0x0180 here gives
            // 3, and the address 0x1F80 below gives 0x3F.
            Assert.Equal( 3 , intelHexRecordInfo.SectorAddress( text ) ) ;
        }

        [Fact]
        public void DataRecordOfSeveralBytesIsBuiltAndReadBack()
        {
            string text = Record( (recordTypes)0 , "1F80" , "0123ABCDEF" ).AsString() ;

            // Five data bytes give length 05; all bytes sum to 0x32F, whose low byte 0x2F gives
            // the checksum 0x100 - 0x2F = 0xD1.
            Assert.Equal( ":051F80000123ABCDEFD1" , text ) ;
            Assert.Equal( 5 , intelHexRecordInfo.Length( text ) ) ;
            Assert.Equal( 0x1F80 , intelHexRecordInfo.Address( text ) ) ;
            Assert.False( intelHexRecordInfo.IsEraseSectorCommand( text ) ) ;
            Assert.Equal( 0x3F , intelHexRecordInfo.SectorAddress( text ) ) ;
        }

        [Fact]
        public void ChecksumWrapsPast0xFFFF()
        {
            // Only the two words from index 1 count: 0xFFFF + 0x0002 = 0x10001, kept to 16 bits as
            // 0x0001; adding 0x1234 as well would give 0x1235.
            Assert.Equal( 0x0001 , ChecksumCalculator.GetChecksum( new UInt16[] { 0x1234 , 0xFFFF , 0x0002 } , 1 , 2 ) ) ;
        }

        [Fact]
        public void SectorOutsideTheMapIsUnknown()
        {
            // 99 is cast into the enum as a value outside the memory map, so both lookups must
            // throw.
            Assert.Throws<UnknownFlashSector>( () => EepromInformation.GetAddress( (EepromSectors)99 ) ) ;
            Assert.Throws<UnknownFlashSector>( () => EepromInformation.GetSize( (EepromSectors)99 ) ) ;
        }
    }
}
