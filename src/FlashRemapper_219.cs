/*
 * Moves EEPROM contents from an older layout, described by this class's constants, into the layout
 * given by EepromInformation. Each old block is read through EepromReader, shifted up by one word
 * into a zeroed block of the new size, and patched. Every block except the LAN block then gets a
 * checksum in word 0. RemapFlash builds every new block before writing any through EepromWriter.
 * The same rebuilt calibration block is written to both the calibration and factory calibration
 * sectors.
 */
using System ;
using System.Collections.Generic ;

namespace BraleVo
{
    public class FlashRemapper_219 : FlashRemapper
    {
        /// <summary>
        /// Old user blocks start 21 words apart; GetUserBlock reads 20 words from each, so block 3
        /// covers words 63–82.
        /// </summary>
        private const UInt16 UserBlockSize = 21 ;
        private EepromReader Reader { get ; set ; }
        private EepromWriter Writer { get ; set ; }

        private const UInt16 UserBlockStartAddress = 0 ;

        private const UInt16 ConfigurationStartAddress = 120 ; //0x78
        private const UInt16 ConfigurationSize = 8 ;

        private const UInt16 CalibrationStartAddress = 128 ; //0x80
        private const UInt16 CalibrationSize = 32 ;

        private const UInt16 ImmutableStartAddress = 240 ; //0xF0
        private const UInt16 ImmutableSize = 16 ;

        private const UInt16 LanStartAddress = 256 ; //0x100
        private const UInt16 LanSize = 49 ;

        /// <summary>
        /// Copied from EepromInformation when the object is created; it bounds both user-block
        /// loops.
        /// </summary>
        private UInt16 UserBlockNumber = EepromInformation.UserBlockNumber() ;


        public FlashRemapper_219( xtrSerialPort serial_port )
        {
            Reader = new EepromReader( serial_port ) ;

            Writer = new EepromWriter( serial_port ) ;
        }

        public void RemapFlash()
        {
            // All reads happen first because old and new ranges overlap. The old LAN words 256–303
            // lie under the new configuration and calibration blocks, and the old configuration
            // words 120–126 lie inside the new user area.
            UInt16[] new_immutable_block = GetNewImmutableBlock() ;

            UInt16[] new_configuration_block = GetNewConfigurationBlock() ;

            UInt16[] new_calibration_block = GetNewCalibrationBlock() ;

            UInt16[][] new_user_block = GetNewUserBlock() ;

            UInt16[] new_lan_block = GetNewLanBlock() ;

            // User block n is written at 0 + n × 64, so the blocks land at 0, 64, 128 and 192.
            for ( UInt16 block_number = 0 ; block_number != UserBlockNumber ; ++block_number )
            {
                Writer.WriteDataBlock( (UInt16)( EepromInformation.GetAddress( EepromSectors.UserBlock ) + block_number * EepromInformation.GetSize( EepromSectors.UserBlock ) ) , new_user_block[ block_number ] ) ;
            }

            // Writes go in this order: user blocks, LAN, calibration, immutable, configuration,
            // factory calibration. The writer retries each word until it reads back correctly, so
            // the method returns only after every word is verified.
            Writer.WriteDataBlock( EepromInformation.GetAddress( EepromSectors.LanBlock ) , new_lan_block ) ;

            Writer.WriteDataBlock( EepromInformation.GetAddress( EepromSectors.CalibrationBlock ) , new_calibration_block ) ;

            Writer.WriteDataBlock( EepromInformation.GetAddress( EepromSectors.ImmutableBlock ) , new_immutable_block ) ;

            Writer.WriteDataBlock( EepromInformation.GetAddress( EepromSectors.ConfigurationBlock ) , new_configuration_block ) ;

            Writer.WriteDataBlock( EepromInformation.GetAddress( EepromSectors.FactoryCalibrationBlock ) , new_calibration_block ) ;
        }

/***************************************************************************

Function: GetUserBlock()

***************************************************************************/
        private UInt16[] GetUserBlock( UInt16 block_number )
        {
            // Reads UserBlockSize − 1 words from the old offset 21 × block_number; block 2, for
            // example, reads words 42–61.
            return Reader.GetDataBlock( (UInt16)( UserBlockSize * block_number ) , UserBlockSize - 1 ) ;
        }

        private UInt16[] GetOldBlock(
            EepromSectors sector ,
            UInt16 block_number = 0 )
        {
            // Factory calibration has no separate old source, so it reads the old calibration
            // block; block_number only matters for user blocks.
            switch ( sector )
            {
                case EepromSectors.CalibrationBlock:
                    return GetCalibrationBlock() ;

                case EepromSectors.ConfigurationBlock:
                    return GetConfigurationBlock() ;

                case EepromSectors.FactoryCalibrationBlock:
                    return GetCalibrationBlock() ;

                case EepromSectors.ImmutableBlock:
                    return GetImmutableBlock() ;

                case EepromSectors.LanBlock:
                    return GetLanBlock() ;

                case EepromSectors.UserBlock:
                    return GetUserBlock( block_number ) ;

                default:
                    throw new UnknownFlashSector( "Unkown flash sector" ) ;
            }
        }
/***************************************************************************

Function: GetConfigurationBlock()

***************************************************************************/
        private UInt16[] GetConfigurationBlock()
        {
            // Each old-block reader fetches one word fewer than its size constant: here 7 words,
            // 120–126.
            return Reader.GetDataBlock( ConfigurationStartAddress , ConfigurationSize - 1 ) ;
        }

/***************************************************************************

Function: GetCalibrationBlock()

***************************************************************************/
        private UInt16[] GetCalibrationBlock()
        {
            // Reads 31 words, 128–158; after the one-word shift they fill words 1–31 of the
            // 32-word new block exactly.
            return Reader.GetDataBlock( CalibrationStartAddress , CalibrationSize - 1 ) ;
        }

/***************************************************************************

Function: GetImmutableBlock()

***************************************************************************/
        private UInt16[] GetImmutableBlock()
        {
            // Reads 15 words, 240–254.
            return Reader.GetDataBlock( ImmutableStartAddress , ImmutableSize - 1 ) ;
        }

/***************************************************************************

Function: GetLanBlock()

***************************************************************************/
        private UInt16[] GetLanBlock()
        {
            // Reads 48 words, 256–303, which become words 1–48 of the 64-word new LAN block. The
            // LAN block gets no checksum, so its word 0 stays 0.
            return Reader.GetDataBlock( LanStartAddress , LanSize - 1 ) ;
        }

        private UInt16[][] GetNewUserBlock()
        {
            UInt16[][] new_user_block = AllocateNewUserBlock() ;

            for ( UInt16 block_number = 0 ; block_number != UserBlockNumber ; ++block_number )
            {
                new_user_block[ block_number ] = ConvertBlock( EepromSectors.UserBlock , block_number ) ;

                // Words 1–20 hold the old user data. Words 21–24 are cleared and words 25–28 are
                // set to fixed values before the checksum is taken over words 1–63.
                new_user_block[ block_number ][ 21U ] = 0x00 ;
                new_user_block[ block_number ][ 22U ] = 0x00 ;
                new_user_block[ block_number ][ 23U ] = 0x00 ;
                new_user_block[ block_number ][ 24U ] = 0x00 ;

                new_user_block[ block_number ][ 25U ] = 15564 ;
                new_user_block[ block_number ][ 26U ] = 52429 ;
                new_user_block[ block_number ][ 27U ] = 14545 ;
                new_user_block[ block_number ][ 28U ] = 46871 ;

                new_user_block[ block_number ] = AddChecksumToBlock( new_user_block[ block_number ] ) ;
            }

            return new_user_block ;
        }

        private UInt16[] GetNewConfigurationBlock()
        {
            UInt16[] new_configuration_block = ConvertBlock( EepromSectors.ConfigurationBlock ) ;

            // Word 10 lies past the copied old words 1–7, so it is already 0 here; the checksum
            // then covers words 1–15.
            new_configuration_block[ 10U ] = 0 ;

            new_configuration_block = AddChecksumToBlock( new_configuration_block ) ;

            return new_configuration_block ;
        }

        private UInt16[] GetNewCalibrationBlock()
        {
            UInt16[] new_calibration_block = ConvertBlock( EepromSectors.CalibrationBlock ) ;

            new_calibration_block = AddChecksumToBlock( new_calibration_block ) ;

            return new_calibration_block ;
        }

        private UInt16[] GetNewImmutableBlock()
        {
            UInt16[] new_immutable_block = ConvertBlock( EepromSectors.ImmutableBlock ) ;

            new_immutable_block = AddChecksumToBlock( new_immutable_block ) ;

            return new_immutable_block ;
        }

        private UInt16[] GetNewLanBlock()
        {
            return ConvertBlock( EepromSectors.LanBlock ) ;
        }

        private UInt16[] ConvertBlock( EepromSectors sector , UInt16 block_number = 0 )
        {
            UInt16[] old_block = GetOldBlock( sector , block_number ) ;

            // The new size comes from EepromInformation; CopyTo throws if the old block plus the
            // leading word would not fit.
            UInt16[] new_block = new UInt16[ EepromInformation.GetSize( sector ) ] ;

            old_block.CopyTo( new_block , 1 ) ;

            // Clears the words after the copied data up to the new size. For calibration (31 + 1 =
            // 32) the loop starts at the end and does nothing.
            for ( UInt16 i = (UInt16)( old_block.Length + 1 ) ; i != EepromInformation.GetSize( sector ) ; ++i )
            {
                new_block[ i ] = 0x00 ;
            }

            return new_block ;
        }

        public UInt16[] AddChecksumToBlock( UInt16[] old_block )
        {
            // Sums words 1 through Length − 1 and stores the result in word 0 of the same array,
            // which is returned; a configuration block, for example, sums words 1–15.
            UInt16 checksum = ChecksumCalculator.GetChecksum( old_block , 1 , (UInt16)( old_block.Length - 1 ) ) ;

            old_block[ 0 ] = checksum ;

            return old_block ;
        }

        private UInt16[][] AllocateNewUserBlock()
        {
            // One row per user block, each a zeroed array of the user block size (64).
            UInt16[][] user_block = new UInt16[ EepromInformation.UserBlockNumber() ][] ;

            for ( UInt16 block_number = 0 ; block_number != EepromInformation.UserBlockNumber() ; ++block_number )
            {
                user_block[ block_number ] = AllocateBlock( EepromInformation.GetSize( EepromSectors.UserBlock ) ) ;
            }

            return user_block ;
        }

        private UInt16[] AllocateBlock( UInt16 length )
        {
            UInt16[] block = new UInt16[ length ] ;

            Array.Clear( block , 0 , length ) ;

            return block ;
        }
    }
}
