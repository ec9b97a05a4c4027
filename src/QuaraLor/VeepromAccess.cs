using System.Linq;

namespace QuaraLor
{
	/// <summary>
	/// The tag ID table in the image that the "V" command dumps: bytes 0-15 hold the ID count of
	/// types 0 to F, bytes 16-31 their first slot, and bytes 32-235 hold 102 slots of 16-bit tag
	/// IDs, low byte first.
	/// </summary>
	public class VeepromAccess
	{
		private const int firstSlotOffset = 16;
		private const int idSlotsOffset = 32;

		public int[] tagIdCount = new int[16];
		public int[] tagFirstSlot = new int[16];
		public int[] idSlots = new int[102];

		public VeepromAccess(byte[] image)
		{
			for (int i = 0; i < 16; i++)
			{
				tagIdCount[i] = image[i];
				tagFirstSlot[i] = image[firstSlotOffset + i];
			}
			for (int i = 0; i < idSlots.Length; i++)
				idSlots[i] = image[idSlotsOffset + 2 * i] | (image[idSlotsOffset + 2 * i + 1] << 8);
		}

		/// <summary>
		/// Writes the three tables back into the image; true when that changed any byte.
		/// </summary>
		public bool unload(ref byte[] image)
		{
			byte[] before = (byte[])image.Clone();
			for (int i = 0; i < 16; i++)
			{
				image[i] = (byte)tagIdCount[i];
				image[firstSlotOffset + i] = (byte)tagFirstSlot[i];
			}
			for (int i = 0; i < idSlots.Length; i++)
			{
				image[idSlotsOffset + 2 * i] = (byte)idSlots[i];
				image[idSlotsOffset + 2 * i + 1] = (byte)(idSlots[i] >> 8);
			}
			return !before.SequenceEqual(image);
		}
	}
}
