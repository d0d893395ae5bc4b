/*
 * Runs the configuration memory, bootloader and start code against a Python stub that acts as the
 * supply over a serial port. Each test makes its own Supply, which starts the stub, learns the
 * port name from the stub's first output line and, when disposed, closes every port it opened
 * before ending the stub. The tests talk to that port through EepromReader, EepromWriter,
 * xtrSerialPort and Program.Main, and check results by reading back through a second path.
 */
using System ;
using System.Collections.Generic ;
using System.Diagnostics ;
using System.IO ;
using System.Linq ;
using BraleVo ;
using Xunit ;

namespace BraleVo.Tests
{
    /// <summary>
    /// Starts the stand-in supply stubs/supply.py for one test and ends it when disposed.
    /// </summary>
    public sealed class Supply : IDisposable
    {
        private readonly Process process ;

        /// <summary>
        /// Ports opened through Open, kept so Dispose can close them while the stub still runs.
        /// </summary>
        private readonly List<xtrSerialPort> ports = new List<xtrSerialPort>() ;

        public string PortName { get ; }

        public Supply( IEnumerable<int> eeprom_words = null )
        {
            string script = AppContext.BaseDirectory ;

            // Walks up from the test output folder, one parent at a time, until a folder holding
            // stubs/supply.py is found.
            while ( !File.Exists( Path.Combine( script , "stubs" , "supply.py" ) ) )
            {
                script = Path.GetDirectoryName( script ) ;
            }

            ProcessStartInfo start = new ProcessStartInfo( "python3" ) { RedirectStandardOutput = true } ;
            start.ArgumentList.Add( Path.Combine( script , "stubs" , "supply.py" ) ) ;

            if ( eeprom_words != null )
            {
                // Words go to a temporary file as space-separated four-digit uppercase hex, so
                // 0x1234 becomes "1234" and 1 becomes "0001"; the file path is the stub's second
                // argument.
                string file = Path.GetTempFileName() ;
                File.WriteAllText( file , string.Join( " " , eeprom_words.Select( w => w.ToString( "X4" ) ) ) ) ;
                start.ArgumentList.Add( file ) ;
            }

            process = Process.Start( start ) ;
            // Blocks until the stub writes its first line, which must be the port name; no test
            // can connect before this.
            PortName = process.StandardOutput.ReadLine() ;
        }

        public xtrSerialPort Open()
        {
            xtrSerialPort port = new xtrSerialPort( PortName , 9600 ) ;
            port.Open() ;
            ports.Add( port ) ;
            return port ;
        }

        public void Dispose()
        {
            // Ports close first, then the stub is killed and waited for, so it has ended before
            // Dispose returns.
            ports.ForEach( port => port.Close() ) ;
            process.Kill() ;
            process.WaitForExit() ;
        }
    }

    /// <summary>
    /// The configuration memory, bootloader commands, flash read-back and the start against the
    /// stand-in supply.
    /// </summary>
    public class SupplyTests
    {
        /// <summary>
        /// A four-byte data record at 0x0010; its bytes sum to 04+00+10+00+01+02+03+04 = 0x1E, and
        /// 0x100 - 0x1E = 0xE2.
        /// </summary>
        private const string DataRecord = ":0400100001020304E2" ;

        [Fact]
        public void ReaderReadsLoadedBlockAndRefusesWordPastMemory()
        {
            using Supply supply = new Supply( new[] { 0x1234 , 0xABCD , 0x0001 } ) ;
            xtrSerialPort port = supply.Open() ;
            EepromReader reader = new EepromReader( port ) ;

            // Only three words are loaded, so the fourth word reads as 0.
            Assert.Equal( new UInt16[] { 0x1234 , 0xABCD , 0x0001 , 0 } , reader.GetDataBlock( 0 , 4 ) ) ;
            // The raw command answers with the word address and the value in "#h" hex; word 1
            // holds 0xABCD.
            Assert.Equal( "0x01= #hABCD" , port.sendSCPICommand( "DIAG:MEM:READ #h0001" ) ) ;
            // Word 1024 lies past the memory, which runs from word 0 to 1023, matching the 1024
            // words the remap test reads.
            Assert.Throws<UnableToReadEepromData>( () => reader.GetWordAt( 1024 ) ) ;
        }

        [Fact]
        public void WriterWritesBlockThatReadsBack()
        {
            using Supply supply = new Supply() ;
            xtrSerialPort port = supply.Open() ;

            // The three words end at word 1023, the last one; 0xFFFF and 0x8000 check that
            // all-ones and the top bit survive the round trip.
            new EepromWriter( port ).WriteDataBlock( 1021 , new UInt16[] { 0xFFFF , 0x0102 , 0x8000 } ) ;

            Assert.Equal( new UInt16[] { 0xFFFF , 0x0102 , 0x8000 } , new EepromReader( port ).GetDataBlock( 1021 , 3 ) ) ;
        }

        [Fact]
        public void TransmitAcceptsGoodRecordAndRefusesBadChecksum()
        {
            using Supply supply = new Supply() ;
            xtrSerialPort port = supply.Open() ;

            port.transmitCommand( intelHexRecordInfo.eraseFlash ) ;

            // Same record as DataRecord with the checksum byte raised by one, so the supply must
            // refuse it.
            Assert.Throws<SerialPortImproperDeviceResponseException>( () => port.transmitCommand( ":0400100001020304E3" ) ) ;
        }

        [Fact]
        public void FlashReaderReturnsWhatDataRecordsWrote()
        {
            using Supply supply = new Supply() ;
            xtrSerialPort port = supply.Open() ;
            port.transmitCommand( DataRecord ) ;
            xtrFlashUpdater updater = new xtrFlashUpdater() ;
            // The flash reader reports its progress through this static field, so it must be set
            // before the port is enumerated.
            SerialFlashReader._fu = updater ;

            List<string> lines = port.AsEnumerable().ToList() ;

            // 4096 lines of 16 bytes cover the 65536 addresses 0x0000 to 0xFFFF; bytes never
            // written read as FF.
            Assert.Equal( 4096 , lines.Count ) ;
            Assert.Equal( ":1000100001020304FFFFFFFFFFFFFFFFFFFFFFFFE2" , lines[ 1 ] ) ;
            Assert.Equal( ":10FFF000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF11" , lines.Last() ) ;
            Assert.Equal( 100 , updater.verifyPercentDone ) ;
        }

        [Fact]
        public void StartSendsRecordsThenReadsThemBack()
        {
            using Supply supply = new Supply() ;
            string file = Path.GetTempFileName() ;
            File.WriteAllLines( file , new[] { intelHexRecordInfo.eraseFlash , DataRecord , intelHexRecordInfo.EOFRecord } ) ;
            TextWriter output = Console.Out ;
            StringWriter read = new StringWriter() ;

            // The send run opens and closes its own port, so the read run can open the same port
            // name again afterwards.
            Assert.Equal( 0 , Program.Main( new[] { supply.PortName , "9600" , "send" , file } ) ) ;
            // Standard output is swapped only around the read so its lines can be searched, and is
            // restored before any assert runs.
            Console.SetOut( read ) ;
            int exit_code = Program.Main( new[] { supply.PortName , "9600" , "read" } ) ;
            Console.SetOut( output ) ;

            Assert.Equal( 0 , exit_code ) ;
            Assert.Contains( ":1000100001020304FFFFFFFFFFFFFFFFFFFFFFFFE2" + Environment.NewLine , read.ToString() ) ;
        }

        [Fact]
        public void StartReportsMissingPortAndWrongArguments()
        {
            TextWriter error = Console.Error ;
            StringWriter written = new StringWriter() ;
            Console.SetError( written ) ;

            // The read run passes the argument check and fails on opening, writing the open error;
            // the send run lacks its file argument and writes the usage line, so the error text
            // holds the two in that order.
            int missing_port = Program.Main( new[] { "/dev/no-such-port" , "9600" , "read" } ) ;
            int no_file = Program.Main( new[] { "/dev/no-such-port" , "9600" , "send" } ) ;
            Console.SetError( error ) ;

            Assert.Equal( 1 , missing_port ) ;
            Assert.Equal( 2 , no_file ) ;
            Assert.StartsWith( new SerialPortOpenException().Message + Environment.NewLine + "usage:" , written.ToString() ) ;
        }
    }

    /// <summary>
    /// Moving the configuration memory from the old layout to the new one.
    /// </summary>
    public class RemapTests
    {
        [Fact]
        public void RemapMovesEveryOldBlockIntoTheNewLayout()
        {
            // Old word a holds 0x1000 + a.
            using Supply supply = new Supply( Enumerable.Range( 0x1000 , 305 ) ) ;

            Assert.Equal( 0 , Program.Main( new[] { supply.PortName , "9600" , "remap" } ) ) ;
            UInt16[] memory = new EepromReader( supply.Open() ).GetDataBlock( 0 , 1024 ) ;

            // Checks one new block: word 0 is the 16-bit sum of the block's other size - 1 words,
            // or 0 when checksum is false, and words 1 to old_length are the old words from
            // old_start on, in order.
            void AssertBlock( int start , int size , int old_start , int old_length , bool checksum )
            {
                UInt16[] block = memory.Skip( start ).Take( size ).ToArray() ;
                UInt16[] old = Enumerable.Range( 0x1000 + old_start , old_length ).Select( w => (UInt16)w ).ToArray() ;

                Assert.Equal( old , block.Skip( 1 ).Take( old_length ) ) ;
                Assert.Equal( checksum ? block.Skip( 1 ).Sum( w => w ) & 0xFFFF : 0 , block[ 0 ] ) ;
            }

            for ( int n = 0 ; n != 4 ; ++n )
            {
                // The four 64-word blocks at 0, 64, 128 and 192 each take 20 old words, starting
                // 21 apart at old words 0, 21, 42 and 63.
                AssertBlock( 64 * n , 64 , 21 * n , 20 , true ) ;
                // Words 25 to 28 of every one of these blocks must hold the same four fixed
                // values.
                Assert.Equal( new UInt16[] { 15564 , 52429 , 14545 , 46871 } , memory.Skip( 64 * n + 25 ).Take( 4 ) ) ;
            }

            AssertBlock( 256 , 16 , 120 , 7 , true ) ;
            // Word 7 of this block is the last of its seven copied words, old word 126.
            Assert.Equal( 0x1000 + 126 , memory[ 256 + 7 ] ) ;
            AssertBlock( 272 , 32 , 128 , 31 , true ) ;
            // Old words 128 to 158 appear twice, once in the block at 272 and once at 768.
            AssertBlock( 768 , 32 , 128 , 31 , true ) ;
            AssertBlock( 800 , 32 , 240 , 15 , true ) ;
            // The block at 352 takes old words 256 to 303 and has no checksum, so its word 0 must
            // be 0.
            AssertBlock( 352 , 64 , 256 , 48 , false ) ;
        }
    }
}
