namespace BraleVo
{
    /// <summary>
    /// The flash updater; SerialFlashReader reports how far a read has come in verifyPercentDone.
    /// </summary>
    public class xtrFlashUpdater
    {
        public int verifyPercentDone { get; set; }
    }
}
