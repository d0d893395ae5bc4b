namespace BraleVo
{
    /// <summary>
    /// Moves the configuration memory from an older layout into the one in EepromInformation.
    /// </summary>
    public interface FlashRemapper
    {
        void RemapFlash() ;
    }
}
