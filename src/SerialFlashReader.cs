using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace BraleVo
{
    /// <summary>
    /// Reads the whole flash back as text lines by requesting one 128-address block at a time and
    /// yielding the data lines the device returns for it.
    /// </summary>
    public static class SerialFlashReader
    {
        // Using sample code from the Intel HEX file format specifications dated January 6, 1998
        const ushort _addressIncrement = 128;
        /// <summary>
        /// Each returned line covers 16 addresses, so one 128-address request yields 8 lines.
        /// </summary>
        const ushort _addressPerRead = 16;

        /// <summary>
        /// Must be set before enumeration starts, since progress is written to it after every
        /// block.
        /// </summary>
        public static xtrFlashUpdater _fu;

        public static IEnumerable<string> AsEnumerable(this xtrSerialPort sp)
        {
            UInt32 address = 0;
            char[] delimiters = new[] { '\r', '\n' };

            // Continue to the end of the flash
            while (address <= ushort.MaxValue)
            {
                // Request body is start address, end address and "00", all as uppercase hex text;
                // for address 0x0080 that gives "008000FF00".
                intelHexRecord readRecord = new intelHexRecord(recordTypes.DisplayDeviceData);

                // 4-digit starting address
                foreach (char c in address.ToString("X4").ToCharArray())
                {
                    readRecord.recordData.Enqueue(c);
                }

                // 4-digit ending address
                UInt16 endAddress = (ushort)(address + _addressIncrement - 1); 
                foreach (char c in endAddress.ToString("X4").ToCharArray())
                {
                    readRecord.recordData.Enqueue(c);
                }

                // 00 as new partition
                readRecord.recordData.Enqueue('0');
                readRecord.recordData.Enqueue('0');

                sp.Write(readRecord.AsString());
                // The first line after a request is discarded, so only the 8 data lines are
                // yielded.
                sp.ReadLine(); // remove first line returned

                for (ushort x = 0; x < (_addressIncrement / _addressPerRead); x++)
                {
                    yield return sp.ReadLine().TrimEnd(delimiters);
                }

                // address is 32-bit so it can pass 0xFFFF; the last block requested starts at
                // 0xFF80.
                address += _addressIncrement;

                // At address 0x8000 this gives 32768 * 100 / 65535 = 50.
                _fu.verifyPercentDone = (int)(address * 100 / ushort.MaxValue);
            }
        }
    }
}
