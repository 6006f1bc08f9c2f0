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
    }
}
