namespace BraleVo
{
	/// <summary>
	/// Intel-hex record type codes as sent on the wire.
	/// </summary>
	public enum recordTypes
	{
		MiscellaneousWrite = 3 ,
		DisplayDeviceData = 4
	}

	/// <summary>
	/// Subfunctions of a miscellaneous-write record; EraseBlock0 and EraseSector are the codes sent
	/// first in the record's data.
	/// </summary>
	public enum miscellaneousWriteSubfunctions
	{
		EraseBlock0 = 1 ,
		DoubleClock = 5 ,
		ProgramSecurityBit = 6 ,
		EraseSector = 8
	}
}
