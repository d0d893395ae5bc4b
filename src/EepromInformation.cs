/*
 * Fixed word layout of the EEPROM that FlashRemapper_219 writes into. Each EepromSectors value
 * maps to a start address and a word count, and any other value makes both lookups throw
 * UnknownFlashSector. The user area holds several equal blocks, and UserBlockNumber gives their
 * count.
 */
using System ;

namespace BraleVo
{   
    public static class EepromInformation
    {
        /// <summary>
        /// Blocks sit in this order: user 0–255, configuration 256–271, calibration 272–303, LAN
        /// 352–415, factory calibration 768–799 and immutable 800–831. The sizes below keep these
        /// ranges from overlapping, so changing one address or size means checking its neighbours.
        /// </summary>
        private const UInt16 UserBlockStartAddress = 0 ;
        private const UInt16 ConfigurationBlockStartAddress = 256 ; //#x0100
        private const UInt16 CalibrationBlockStartAddress = 272 ; //0x110
        private const UInt16 FactoryCalibrationBlockStartAddress = 768 ; //0x300
        private const UInt16 ImmutableBlockStartAddress = 800 ; //#x0320
        private const UInt16 LanBlockStartAddress = 352 ; //0x0160

        private const UInt16 UserBlockSize = 64 ;
        /// <summary>
        /// Four user blocks of 64 words fill exactly 256 words, ending where the configuration
        /// block starts.
        /// </summary>
        private const UInt16 UserBlocks = 4 ;
        private const UInt16 ConfigurationBlockSize = 16 ;
        private const UInt16 CalibrationBlockSize = 32 ;
        private const UInt16 FactoryCalibrationBlockSize = 32 ;
        private const UInt16 ImmutableBlockSize = 32 ;
        private const UInt16 LanBlockSize = 64 ;

        public static UInt16 GetAddress( EepromSectors sector )
        {
            switch ( sector )
            {
                case EepromSectors.CalibrationBlock:
                    return CalibrationBlockStartAddress ;

                case EepromSectors.ConfigurationBlock:
                    return ConfigurationBlockStartAddress ;

                case EepromSectors.FactoryCalibrationBlock:
                    return FactoryCalibrationBlockStartAddress ;

                case EepromSectors.ImmutableBlock:
                    return ImmutableBlockStartAddress ;

                case EepromSectors.LanBlock:
                    return LanBlockStartAddress ;

                case EepromSectors.UserBlock:
                    return UserBlockStartAddress ;

                default:
                    throw new UnknownFlashSector( "Unkown flash sector" ) ;
            }
        }

        public static UInt16 GetSize( EepromSectors sector )
        {
            switch ( sector )
            {
                case EepromSectors.CalibrationBlock:
                    return CalibrationBlockSize ;

                case EepromSectors.ConfigurationBlock:
                    return ConfigurationBlockSize ;

                case EepromSectors.FactoryCalibrationBlock:
                    return FactoryCalibrationBlockSize ;

                case EepromSectors.ImmutableBlock:
                    return ImmutableBlockSize ;

                case EepromSectors.LanBlock:
                    return LanBlockSize ;

                case EepromSectors.UserBlock:
                    return UserBlockSize ;

                default:
                    throw new UnknownFlashSector( "Unkown flash sector" ) ;
            }
        }

        /// <summary>
        /// Callers address user block n at GetAddress(UserBlock) + n × GetSize(UserBlock), so block
        /// 3 starts at 192.
        /// </summary>
        public static UInt16 UserBlockNumber()
        {
            return UserBlocks ;
        }
    }
}
