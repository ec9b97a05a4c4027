/*
 * Checks VeepromAccess against a 236-byte image, which is exactly the 32 table bytes plus 102
 * two-byte slots.
 */
using Xunit;

namespace QuaraLor.Tests
{
    public class VeepromAccessTests
    {
        [Fact]
        public void ReadsTheThreeTablesFromTheImage()
        {
            var image = new byte[236];
            image[3] = 2;
            image[16 + 3] = 5;
            // Slot 5 sits at bytes 42 and 43, low byte first, so 0x34 then 0x12 reads as 0x1234.
            image[32 + 2 * 5] = 0x34;
            image[32 + 2 * 5 + 1] = 0x12;

            var vx = new VeepromAccess(image);

            Assert.Equal(2, vx.tagIdCount[3]);
            Assert.Equal(5, vx.tagFirstSlot[3]);
            Assert.Equal(0x1234, vx.idSlots[5]);
        }

        [Fact]
        public void UnloadWritesTheTablesBackAndTellsWhetherAnythingChanged()
        {
            var image = new byte[236];
            var vx = new VeepromAccess(image);
            // Unloading unedited tables rewrites the same bytes and reports false.
            Assert.False(vx.unload(ref image));

            vx.tagIdCount[15] = 3;
            vx.tagFirstSlot[15] = 99;
            vx.idSlots[101] = 0xABCD;
            Assert.True(vx.unload(ref image));

            Assert.Equal(3, image[15]);
            Assert.Equal(99, image[31]);
            // Slot 101 occupies bytes 234 and 235, the last two bytes of the image.
            Assert.Equal(0xCD, image[234]);
            Assert.Equal(0xAB, image[235]);
            Assert.False(vx.unload(ref image));
        }
    }
}
