/*
 * Pins down BitHandler's bit-field rules with literal bytes: merging lists, packing and reading
 * unsigned values in both byte orders, cutting left-aligned fields, sign extension and masked
 * comparison. Each expected value can be checked by writing the bits out by hand. The round-trip
 * fact ties the writing and reading overloads of ConvertValueU together, so a change to one byte
 * order must keep both sides in step.
 */
using System;
using System.Linq;
using torneTec.EIF.Tools.Dataaspect;
using Xunit;

namespace torneTec.EIF.Tools.Tests
{
    public class BitHandlerTests
    {
        /// <summary>
        /// Both shorthand flag sets carry unsigned, since the asserts below expect the unsigned
        /// methods to throw NotSupportedException, and CompareBits to return error, when that flag
        /// is missing.
        /// </summary>
        const BitHandler.Flags BE = BitHandler.Flags.endian_big | BitHandler.Flags.unsigned;
        const BitHandler.Flags LE = BitHandler.Flags.endian_little | BitHandler.Flags.unsigned;

        [Fact]
        public void MergeListsOverwritesFromOffset()
        {
            Assert.Equal(new byte[] { 1, 9, 3, 4 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 9 }, 1));
            Assert.Equal(new byte[] { 8, 9, 3, 4 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 8, 9 }, 0));
            // Writing two bytes at offset 3 of a four-byte list runs past its end, and the list is
            // expected to grow to five bytes rather than drop the tail.
            Assert.Equal(new byte[] { 1, 2, 3, 8, 9 }, BitHandler.MergeLists(new byte[] { 1, 2, 3, 4 }, new byte[] { 8, 9 }, 3));
        }

        [Fact]
        public void ConvertValueUPacksValueInBothByteOrders()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, BitHandler.ConvertValueU(0x1234UL, 0, 0, 16, BE));
            Assert.Equal(new byte[] { 0x34, 0x12 }, BitHandler.ConvertValueU(0x1234UL, 0, 0, 16, LE));
            // Only the low 12 bits, 0xBCD, are kept, right-aligned in two bytes with the top
            // nibble zero.
            Assert.Equal(new byte[] { 0x0B, 0xCD }, BitHandler.ConvertValueU(0xABCDUL, 0, 0, 12, BE));
            // With bit offset 4 the bits from bit 4 upward are taken: 0x1234 shifted right by 4 is
            // 0x123, and its low 8 bits give the single byte 0x23.
            Assert.Equal(new byte[] { 0x23 }, BitHandler.ConvertValueU(0x1234UL, 0, 4, 8, LE));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 8, BE | BitHandler.Flags.signed));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 65, BE));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(1UL, 0, 0, 8, BitHandler.Flags.unsigned));
        }

        [Fact]
        public void GetBitsCutsFieldLeftAligned()
        {
            // GetBits counts its bit offset from the most significant bit of the first byte and
            // returns the field left-aligned: 0x55 0x80 is 01010101 10000000, and skipping one bit
            // leaves 10101011, which is 0xAB.
            Assert.Equal(new byte[] { 0xAB }, BitHandler.GetBits(new byte[] { 0x55, 0x80 }, 0, 1, 8));
            Assert.Equal(new byte[] { 0x48, 0xD1 }, BitHandler.GetBits(new byte[] { 0x12, 0x34, 0x56 }, 0, 2, 16));
            Assert.Equal(new byte[] { 0xB0 }, BitHandler.GetBits(new byte[] { 0xAB }, 0, 4, 4));
            Assert.Equal(new byte[] { 0xBC }, BitHandler.GetBits(new byte[] { 0xAB, 0xCD }, 0, 4, 8));
            Assert.Equal(new byte[] { 0xF3 }, BitHandler.GetBits(new byte[] { 0xAB, 0xCD }, 0, 6, 8));
            Assert.Equal(new byte[] { 0x12, 0x34 }, BitHandler.GetBits(new byte[] { 0xFF, 0x12, 0x34 }, 1, 0, 16));
            // GetBitsU works on a number and counts from its low end: byte offset 1 of 0xABCD is
            // 0xAB, and bits 4 to 7 are 0xC.
            Assert.Equal(0xABUL, BitHandler.GetBitsU(0xABCD, 1, 0, 8));
            Assert.Equal(0xCUL, BitHandler.GetBitsU(0xABCD, 0, 4, 4));
        }

        [Fact]
        public void ConvertValueUReadsBigEndian()
        {
            Assert.Equal(0x1234UL, BitHandler.ConvertValueU(new byte[] { 0x12, 0x34 }, 0, 0, 16, BE));
            Assert.Equal(0xABUL, BitHandler.ConvertValueU(new byte[] { 0xAB }, 0, 0, 8, BE));
            Assert.Equal(0x12345678UL, BitHandler.ConvertValueU(new byte[] { 0xFF, 0x12, 0x34, 0x56, 0x78 }, 1, 0, 32, BE));
            // A bit offset of 8 acts as one whole byte skipped, so 0xFF is passed over and 0x12
            // 0x34 is read.
            Assert.Equal(0x1234UL, BitHandler.ConvertValueU(new byte[] { 0xFF, 0x12, 0x34 }, 0, 8, 16, BE));
            Assert.Equal(0xABCUL, BitHandler.ConvertValueU(new byte[] { 0x0A, 0xBC }, 0, 0, 12, BE));
            // Here the bit offset counts from the low end of the byte, unlike GetBits: offset 4
            // yields the high nibble 0xA, offset 0 the low nibble 0xB.
            Assert.Equal(0xAUL, BitHandler.ConvertValueU(new byte[] { 0xAB }, 0, 4, 4, BE));
            Assert.Equal(0xBUL, BitHandler.ConvertValueU(new byte[] { 0xAB }, 0, 0, 4, BE));
            Assert.Equal(0xABCUL, BitHandler.ConvertValueU(new byte[] { 0xAB, 0xCD }, 0, 4, 12, BE));
        }

        [Fact]
        public void ConvertValueUReadsLittleEndian()
        {
            // Little endian puts the low byte first: 0xBC 0x0A reads as 0x0ABC, whose low 12 bits
            // are 0xABC.
            Assert.Equal(0xABCUL, BitHandler.ConvertValueU(new byte[] { 0xBC, 0x0A }, 0, 0, 12, LE));
            Assert.Equal(0xBUL, BitHandler.ConvertValueU(new byte[] { 0xAB }, 0, 0, 4, LE));
            Assert.Equal(0xABCUL, BitHandler.ConvertValueU(new byte[] { 0xFF, 0xBC, 0x0A }, 0, 8, 12, LE));
            Assert.Equal(0x1234UL, BitHandler.ConvertValueU(new byte[] { 0x34, 0x12 }, 0, 0, 16, LE));
            Assert.Equal(0x12345678UL, BitHandler.ConvertValueU(new byte[] { 0xFF, 0x78, 0x56, 0x34, 0x12 }, 1, 0, 32, LE));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueU(new byte[] { 0xAB }, 0, 0, 8, LE | BitHandler.Flags.signed));
        }

        [Fact]
        public void ConvertValueUReadsBackWhatItWrote()
        {
            const UInt64 value = 0xF1E2D3C4B5A69788;
            for (uint bits = 1; bits <= 64; bits++)
            {
                // C# masks a 64-bit shift count to its low six bits, so 1UL << 64 would be 1 and
                // the mask 0; the full width therefore takes the whole value.
                UInt64 expected = bits == 64 ? value : value & ((1UL << (int)bits) - 1);
                foreach (BitHandler.Flags flags in new[] { BE, LE })
                {
                    byte[] bytes = BitHandler.ConvertValueU(value, 0, 0, bits, flags).ToArray();
                    Assert.Equal(expected, BitHandler.ConvertValueU(bytes, 0, 0, bits, flags));
                }
            }
        }

        [Fact]
        public void ConvertValueSSignExtends()
        {
            // 0x0F 0xFF holds the 12-bit value 0xFFF, whose top bit is set, so sign extension
            // makes it -1.
            Assert.Equal(-1L, BitHandler.ConvertValueS(new byte[] { 0x0F, 0xFF }, 0, 0, 12, BitHandler.Flags.endian_big | BitHandler.Flags.signed));
            Assert.Equal(-1L, BitHandler.ConvertValueS(new byte[] { 0xFF, 0x0F }, 0, 0, 12, BitHandler.Flags.endian_little | BitHandler.Flags.signed));
            Assert.Equal(-1L, BitHandler.ConvertUnsignedToSigned(0xFF, 8));
            Assert.Equal(127L, BitHandler.ConvertUnsignedToSigned(0x7F, 8));
            Assert.Throws<NotSupportedException>(() => BitHandler.ConvertValueS(new byte[] { 0xFF }, 0, 0, 8, BE));
        }

        /// <summary>
        /// Wraps CompareBits with the second offset fixed at 0 and a mask of two 0xFF bytes unless
        /// another is given, so each assert states only what it varies.
        /// </summary>
        static BitHandler.CompareResult Compare(byte[] value1, byte[] value2, byte numberOfBits, BitHandler.Flags flags, uint offset1 = 0, byte[] mask = null)
        {
            return BitHandler.CompareBits(value1, value2, mask ?? new byte[] { 0xFF, 0xFF }, numberOfBits, offset1, 0, flags);
        }

        [Fact]
        public void CompareBitsBigEndian()
        {
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0x12, 0x34 }, new byte[] { 0x12, 0x34 }, 16, BE));
            Assert.Equal(BitHandler.CompareResult.value2bigger, Compare(new byte[] { 0x12, 0x34 }, new byte[] { 0x13, 0x00 }, 16, BE));
            Assert.Equal(BitHandler.CompareResult.value2bigger, Compare(new byte[] { 0xAB, 0xC0 }, new byte[] { 0xAB, 0xD0 }, 12, BE));
            // Without the unsigned flag CompareBits is expected to return error rather than throw.
            Assert.Equal(BitHandler.CompareResult.error, Compare(new byte[] { 0x12 }, new byte[] { 0x12 }, 8, BitHandler.Flags.endian_big));
        }

        [Fact]
        public void CompareBitsLittleEndian()
        {
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0x34, 0x12 }, new byte[] { 0x34, 0x12 }, 16, LE));
            Assert.Equal(BitHandler.CompareResult.value1bigger, Compare(new byte[] { 0x35, 0x12 }, new byte[] { 0x34, 0x12 }, 16, LE));
            // The later byte is the more significant one here: 0x12FF is below 0x1300 although
            // 0xFF is above 0x00.
            Assert.Equal(BitHandler.CompareResult.value2bigger, Compare(new byte[] { 0xFF, 0x12 }, new byte[] { 0x00, 0x13 }, 16, LE));
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0x35, 0x12 }, new byte[] { 0x34, 0x12 }, 16, LE, 0, new byte[] { 0x00, 0xFF }));
            // An offset1 of 1 skips the leading 0x00 of the first value, lining up 0x34 0x12 with
            // the second.
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0x00, 0x34, 0x12 }, new byte[] { 0x34, 0x12 }, 16, LE, 1));
            Assert.Equal(BitHandler.CompareResult.value2bigger, Compare(new byte[] { 0xC0, 0xAB }, new byte[] { 0xD0, 0xAB }, 12, LE));
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0xC0, 0xAB }, new byte[] { 0xD0, 0xAB }, 12, LE, 0, new byte[] { 0x00, 0xFF }));
            // The asserts expect the low nibble of the first byte to lie outside the 12 compared
            // bits, so 0xC5 and 0xC0 compare equal while 0xC0 and 0xD0 do not.
            Assert.Equal(BitHandler.CompareResult.equal, Compare(new byte[] { 0xC5, 0xAB }, new byte[] { 0xC0, 0xAB }, 12, LE));
        }
    }
}
