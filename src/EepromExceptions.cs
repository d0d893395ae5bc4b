namespace BraleVo
{
    /// <summary>
    /// Thrown for a configuration memory sector that has no case in the layout.
    /// </summary>
    public class UnknownFlashSector : UpdaterException
    {
        public UnknownFlashSector( string message ) : base( message ) { }
    }

    /// <summary>
    /// Thrown when the supply's reply to a memory read holds no data word.
    /// </summary>
    public class UnableToReadEepromData : UpdaterException
    {
        public UnableToReadEepromData( string message ) : base( message ) { }
    }
}
