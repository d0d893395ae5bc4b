/*
 * Sums length words of data_block from index onward, wrapping modulo 65536; a zero length returns
 * 0.
 */
using System;

namespace BraleVo
{
	public static class ChecksumCalculator
	{
		public static UInt16 GetChecksum(
			UInt16[] data_block,
			UInt16 index,
			UInt16 length 
			)
		{
			UInt16 checksum = 0 ;

			for ( UInt16 i = 0 ; i != length ; ++i )
			{
				checksum += data_block[ i + index ] ;
			}

			return (UInt16)(checksum & 0xFFFF) ;
		}
	}
}
