namespace QuaraLor
{
	/// <summary>
	/// The three ways to reach the box. Their names travel as ComboBoxItem tags.
	/// </summary>
	public enum connty { CT_LEGACY, CT_BTLE, CT_BT };

	public enum connst
	{
		CS_UNCONNECTED,
		CS_TYPE_SELECTED,
		CS_PORT_SELECTED,
		CS_MODEM_DEVICE_CONNECTED,
		CS_RECONNECTING,
		CS_UNRECOVERABLE_ERROR,
		CS_L_ESTABLISHING_MODEM_CONNECTION,
		CS_BT_ESTABLISHING_MODEM_CONNECTION,
		CS_BTLE_ESTABLISHING_MODEM_CONNECTION
	};

	/// <summary>
	/// Byte offsets into the 128-byte EEPROM image that the "W" command dumps. Each phone number
	/// takes ten consecutive bytes, and type n's match byte is MATCH_T0 + n (types 0 to F).
	/// </summary>
	public enum eepr
	{
		VERS = 0,
		DETREPINT = 1,
		HLTHREPINT = 2,
		PRPHD1 = 3, PRPHD2, PRPHD3, PRPHD4, PRPHD5, PRPHD6, PRPHD7, PRPHD8, PRPHD9, PRPHD10,
		SEPHD1 = 13, SEPHD2, SEPHD3, SEPHD4, SEPHD5, SEPHD6, SEPHD7, SEPHD8, SEPHD9, SEPHD10,
		SECONDARY = 23,
		USETMATCH = 24,
		USEDMATCH = 25,
		ALLTAGS = 26,
		PBLPRTHR = 27,
		BT_WAIT_CON = 28,
		BT_WAIT_DIS = 29,
		ALLRAWLOGS = 30,
		MDM_2G_FBK = 31,
		MATCH_T0 = 32,
		MATCH_T9 = MATCH_T0 + 9
	};

	public static class eeprExtensions
	{
		public static int IntValue(this eepr offset)
		{
			return (int)offset;
		}
	}
}
