namespace BraleVo
{
    /// <summary>
    /// The blocks of the configuration memory; EepromInformation gives each its address and size.
    /// </summary>
    public enum EepromSectors
    {
        UserBlock ,
        ConfigurationBlock ,
        CalibrationBlock ,
        FactoryCalibrationBlock ,
        ImmutableBlock ,
        LanBlock
    }
}
