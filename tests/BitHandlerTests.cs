using System;
using System.Linq;
using torneTec.EIF.Tools.Dataaspect;
using Xunit;

namespace torneTec.EIF.Tools.Tests
{
    public class BitHandlerTests
    {
        const BitHandler.Flags BE = BitHandler.Flags.endian_big | BitHandler.Flags.unsigned;
        const BitHandler.Flags LE = BitHandler.Flags.endian_little | BitHandler.Flags.unsigned;

        [Fact]
        public void MergeListsOverwritesFromOffset()
        {
            Assert.Equal(new byte[] { 1, 9, 3, 4 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 9 }, 1));
            Assert.Equal(new byte[] { 8, 9, 3, 4 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 8, 9 }, 0));
            Assert.Equal(new byte[] { 1, 2, 3, 8, 9 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 8, 9 }, 3));
        }

        [Fact]
        public void ConvertValueUPacksValueInBothByteOrders()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, BitHandler.ConvertValueU(0x1234UL, 0, 0, 16, BE));
            Assert.Equal(new byte[] { 0x34, 0x12 }, BitHandler.ConvertValueU(0x1234UL, 0, 0, 16, LE));
            Assert.Equal(new byte[] { 0x0B, 0xCD }, BitHandler.ConvertValueU(0xABCDUL, 0, 0, 12, BE));
            Assert.Equal(new byte[] { 0x23 }, BitHandler.ConvertValueU(0x1234UL, 0, 4, 8, LE));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 8, BE | BitHandler.Flags.signed));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 65, BE));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 8, BitHandler.Flags.unsigned));
        }

        [Fact]
        public void GetBitsCutsFieldLeftAligned()
        {
            Assert.Equal(new byte[] { 0xAB }, BitHandler.GetBits(new byte[] { 0x55, 0x80 }, 0, 1, 8));
            Assert.Equal(new byte[] { 0x48, 0xD1 }, BitHandler.GetBits(new byte[] { 0x12, 0x34, 0x56 }, 0, 2, 16));
            Assert.Equal(new byte[] { 0xB0 }, BitHandler.GetBits(new byte[] { 0xAB }, 0, 4, 4));
            Assert.Equal(new byte[] { 0xBC }, BitHandler.GetBits(new byte[] { 0xAB, 0xCD }, 0, 4, 8));
            Assert.Equal(new byte[] { 0xF3 }, BitHandler.GetBits(new byte[] { 0xAB, 0xCD }, 0, 6, 8));
            Assert.Equal(new byte[] { 0x12, 0x34 }, BitHandler.GetBits(new byte[] { 0xFF, 0x12, 0x34 }, 1, 0, 16));
            Assert.Equal(0xABUL, BitHandler.GetBitsU(0xABCD, 1, 0, 8));
            Assert.Equal(0xCUL, BitHandler.GetBitsU(0xABCD, 0, 4, 4));
        }
    }
}
