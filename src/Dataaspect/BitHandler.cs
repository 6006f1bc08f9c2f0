/*
 * Reads, writes, extracts and compares unsigned and signed bit fields held in byte sequences or in
 * a 64-bit value. A field is located by a byte Offset plus a bit Begin and has a width in bits.
 * Flags choose byte order and signedness, and each public converter or comparer dispatches to a
 * big- or little-endian private helper, checking big-endian first when both endian bits are set.
 * The helpers share the static mask tables below, which are indexed by a bit count, so counts
 * above 64 (or above 8 for the byte tables) run off the tables. ConvertValueS reuses the unsigned
 * readers and then sign-extends through ConvertUnsignedToSigned, and MergeLists splices a byte
 * block, such as one produced by ConvertValueU, into a larger buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.EIF.Tools.Dataaspect
{
    public class BitHandler
    {
        /// <summary>
        /// Entry n is 8 - n for n from 1 to 7 and 0 at both ends; GetBits uses it as the right
        /// shift that brings the next byte's top bits down into the low end.
        /// </summary>
        static byte[] UpperBitsShift = new byte[] { 0, 7, 6, 5, 4, 3, 2, 1, 0 };
        /// <summary>
        /// Entry n has the top n bits of a byte set, for n from 0 to 8.
        /// </summary>
        static byte[] UpperBitsMask8 = new byte[] { 0x00, 0x80, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC, 0xFE, 0xFF };
        /// <summary>
        /// Entry n has the low n bits of a byte set, for n from 0 to 8.
        /// </summary>
        static byte[] LowerBitsMask8 = new byte[] { 0x00, 0x01, 0x03, 0x07, 0x0F, 0x1F, 0x3F, 0x7F, 0xFF };
        /// <summary>
        /// These are single-bit tables: UpperBit8[i] is bit 7 - i, LowerBit8[i] is bit i, and index
        /// 8 gives 0 in both.
        /// </summary>
        static byte[] UpperBit8 = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01, 0x00 };
        static byte[] LowerBit8 = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80, 0x00 };
        /// <summary>
        /// Entry n holds only bit n - 1, and entry 0 is 0. For an n-bit field this is the top
        /// (sign) bit, which is how ConvertUnsignedToSigned uses it; the table has 65 entries, for
        /// n from 0 to 64.
        /// </summary>
        static UInt64[] LowerBit64 = new UInt64[]{             0x00, 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 
0x80, 0x100, 0x200, 0x400, 0x800, 0x1000, 0x2000, 0x4000, 
0x8000, 0x10000, 0x20000, 0x40000, 0x80000, 0x100000, 0x200000, 0x400000, 
0x800000, 0x1000000, 0x2000000, 0x4000000, 0x8000000, 0x10000000, 0x20000000, 0x40000000, 
0x80000000, 0x100000000, 0x200000000, 0x400000000, 0x800000000, 0x1000000000, 0x2000000000, 0x4000000000, 
0x8000000000, 0x10000000000, 0x20000000000, 0x40000000000, 0x80000000000, 0x100000000000, 0x200000000000, 0x400000000000, 
0x800000000000, 0x1000000000000, 0x2000000000000, 0x4000000000000, 0x8000000000000, 0x10000000000000, 0x20000000000000, 0x40000000000000, 
0x80000000000000, 0x100000000000000, 0x200000000000000, 0x400000000000000, 0x800000000000000, 0x1000000000000000, 0x2000000000000000, 0x4000000000000000, 
0x8000000000000000};
        /// <summary>
        /// Entry n has the low n bits set, for n from 0 to 64; the converters,
        /// ConvertUnsignedToSigned and GetBitsU cut a value down to its field width with it.
        /// </summary>
        static UInt64[] LowerBitsMask64 = new UInt64[] {             0x00, 0x01, 0x03, 0x07, 0x0F, 0x1F, 0x3F, 0x7F, 
0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF, 0x3FFF, 0x7FFF, 
0xFFFF, 0x1FFFF, 0x3FFFF, 0x7FFFF, 0xFFFFF, 0x1FFFFF, 0x3FFFFF, 0x7FFFFF, 
0xFFFFFF, 0x1FFFFFF, 0x3FFFFFF, 0x7FFFFFF, 0xFFFFFFF, 0x1FFFFFFF, 0x3FFFFFFF, 0x7FFFFFFF, 
0xFFFFFFFF, 0x1FFFFFFFF, 0x3FFFFFFFF, 0x7FFFFFFFF, 0xFFFFFFFFF, 0x1FFFFFFFFF, 0x3FFFFFFFFF, 0x7FFFFFFFFF, 
0xFFFFFFFFFF, 0x1FFFFFFFFFF, 0x3FFFFFFFFFF, 0x7FFFFFFFFFF, 0xFFFFFFFFFFF, 0x1FFFFFFFFFFF, 0x3FFFFFFFFFFF, 0x7FFFFFFFFFFF, 
0xFFFFFFFFFFFF, 0x1FFFFFFFFFFFF, 0x3FFFFFFFFFFFF, 0x7FFFFFFFFFFFF, 0xFFFFFFFFFFFFF, 0x1FFFFFFFFFFFFF, 0x3FFFFFFFFFFFFF, 0x7FFFFFFFFFFFFF, 
0xFFFFFFFFFFFFFF, 0x1FFFFFFFFFFFFFF, 0x3FFFFFFFFFFFFFF, 0x7FFFFFFFFFFFFFF, 0xFFFFFFFFFFFFFFF, 0x1FFFFFFFFFFFFFFF, 0x3FFFFFFFFFFFFFFF, 0x7FFFFFFFFFFFFFFF, 
0xFFFFFFFFFFFFFFFF};       
        
        /// <summary>
        /// Values combine bitwise, and the converters and CompareBits test single bits, so a caller
        /// passes one endian bit together with unsigned or signed.
        /// </summary>
        [Flags]
        public enum Flags { none = 0, endian_big = 1, endian_little = 2, unsigned = 4, signed = 8 };
        /// <summary>
        /// Only CompareBits returns error, when the flags name no supported combination; the typed
        /// comparers return one of the other three values.
        /// </summary>
        public enum CompareResult { error = 0, equal = 1, value1bigger = 2, value2bigger = 3 };


        /// <summary>
        /// Replaces the bytes of dest starting at offset with the whole of src and keeps the rest
        /// of dest. For example, dest 1 2 3 4 5, src 9 9 and offset 1 give 1 9 9 4 5. If src runs
        /// past the end of dest the result grows, because Take with a negative count yields
        /// nothing; an offset beyond dest appends src without padding.
        /// </summary>
        public static IEnumerable<byte> MergeLists(IEnumerable<byte> dest, IEnumerable<byte> src, uint offset)
        {
            List<byte> RetVal = new List<byte>();
            if (0 < offset)
            {
                RetVal.AddRange(dest.Take((int)offset));
            }
            RetVal.AddRange(src);
            int nextOffset = (int)offset + src.Count();
            RetVal.AddRange(dest.Skip(nextOffset).Take(dest.Count() - nextOffset));
            return RetVal;
        }

        public static CompareResult CompareBits(IEnumerable<byte> Value1, IEnumerable<byte> Value2, IEnumerable<byte> Mask, byte numberOfBits, uint offset1, uint offset2, Flags flags)
        {
            // Only unsigned comparison is dispatched: big-endian with unsigned is tried first,
            // then little-endian with unsigned, and anything else, including signed, gives error.
            if ((flags & (Flags.endian_big | Flags.unsigned)) == (Flags.endian_big | Flags.unsigned))
            {
                return CompareBitsBeU(Value1, Value2, Mask, numberOfBits, offset1, offset2);
            }
            if ((flags & (Flags.endian_little | Flags.unsigned)) == (Flags.endian_little | Flags.unsigned))
            {
                return CompareBitsLeU(Value1, Value2, Mask, numberOfBits, offset1, offset2);
            }
            return CompareResult.error;
        }

        /// <summary>
        /// Writes the field of Value that starts Begin bits above its least significant bit and is
        /// NumberOfBits wide into ceil(NumberOfBits / 8) bytes. A signed flag, more than 64 bits or
        /// no endian flag throws NotSupportedException.
        /// </summary>
        public static IEnumerable<byte> ConvertValueU(UInt64 Value, uint Offset, uint Begin, uint NumberOfBits, Flags flags)
        {
            if ((flags & Flags.signed) > 0)
            {
                throw new NotSupportedException();
            }
            if (NumberOfBits > 64)
            {
                throw new NotSupportedException();
            }
            if ((flags & Flags.endian_big) > 0)
            {
                return ConvertValueBeU(Value, Offset, Begin, NumberOfBits);
            }
            else if ((flags & Flags.endian_little) > 0)
            {
                return ConvertValueLeU(Value, Offset, Begin, NumberOfBits);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        static IEnumerable<byte> ConvertValueBeU(UInt64 Value, uint Offset, uint Begin, uint NumberOfBits)
        {
            List<byte> RetVal = new List<byte>();
            // For example, Value 0x1234 with Begin 0 and 12 bits masks to 0x234 and yields 02 34,
            // most significant byte first, because each byte is inserted at the front.
            Value = Value >> (int)Begin;
            Value &= LowerBitsMask64[NumberOfBits];
            while (NumberOfBits > 0)
            {
                RetVal.Insert(0, (byte)(Value & 0xFF));
                NumberOfBits = NumberOfBits > 8 ? NumberOfBits - 8 : 0;
                Value >>= 8;
            }
            return RetVal;
        }
        static IEnumerable<byte> ConvertValueLeU(UInt64 Value, uint Offset, uint Begin, uint NumberOfBits)
        {
            List<byte> RetVal = new List<byte>();
            Value = Value >> (int)Begin;
            Value &= LowerBitsMask64[NumberOfBits];
            while (NumberOfBits > 0)
            {
                // This writes the same field as the big-endian writer but appends each byte, so
                // 0x234 over 12 bits yields 34 02, and zero bits yields an empty list.
                RetVal.Add((byte)(Value & 0xFF));
                NumberOfBits = NumberOfBits > 8 ? NumberOfBits - 8 : 0;
                Value >>= 8;
            }
            return RetVal;
        }




        /// <summary>
        /// Reads a NumberOfBits-wide field that starts at byte Offset and bit Begin, following the
        /// same flag rules as the writer. Bytes are fetched with ElementAt, which walks a
        /// non-indexed sequence from its start on every call.
        /// </summary>
        public static UInt64 ConvertValueU(IEnumerable<byte> Content, uint Offset, uint Begin, uint NumberOfBits, Flags flags)
        {
            if ((flags & Flags.signed) > 0)
            {
                throw new NotSupportedException();
            }
            if (NumberOfBits > 64)
            {
                throw new NotSupportedException();
            }
            if ((flags & Flags.endian_big) > 0)
            {
                return ConvertValueBeU(Content, Offset, Begin, NumberOfBits);
            }
            else if ((flags & Flags.endian_little) > 0)
            {
                return ConvertValueLeU(Content, Offset, Begin, NumberOfBits);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        static UInt64 ConvertValueBeU(IEnumerable<byte> Content, uint Offset, uint Begin, uint NumberOfBits)
        {
            UInt64 RetVal = 0;
            // bitsoffset is the bit position inside the first byte, and bitstail is the count of
            // leftover bits at the far end. For example, Begin 0 with 12 bits over AB CD gives a
            // tail of 4, so the low nibble of AB is taken first and then CD, giving 0xBCD.
            uint bitsoffset = Begin & 7;
            uint bitstail = (NumberOfBits + Begin) & 7;
            uint contentoffsetbegin = Offset + (Begin / 8);
            uint numBytes = (NumberOfBits - bitsoffset) / 8;
            uint contentoffsetend = contentoffsetbegin + numBytes;
            if (0 < bitstail)
            {
                RetVal = (UInt64)(Content.ElementAt((int)contentoffsetbegin) & LowerBitsMask8[bitstail]);
                // The whole bytes follow the leading partial byte.
                contentoffsetbegin++;
                contentoffsetend++;
            }
            for (int index = (int)contentoffsetbegin; index < contentoffsetend; index++)
            {
                RetVal <<= 8;
                RetVal |= Content.ElementAt(index);
            }
            if (0 < bitsoffset)
            {
                // A field that starts mid-byte takes its last bitsoffset bits from the top of the
                // byte after the whole bytes. For example, Begin 4 with 8 bits over AB CD gives
                // 0xB and then 0xC, so the result is 0xBC.
                RetVal <<= (int)bitsoffset;
                RetVal |= (UInt64)(Content.ElementAt((int)contentoffsetend) & UpperBitsMask8[bitsoffset]) >> (int)bitsoffset;
            }
            return RetVal;
        }
        static UInt64 ConvertValueLeU(IEnumerable<byte> Content, uint Offset, uint Begin, uint NumberOfBits)
        {
            // Whole bytes are read from the highest index down, so the byte at the lowest address
            // ends up least significant. For example, Begin 0 with 12 bits over 34 A2 takes the
            // low nibble of A2 first and then 34, giving 0x234.
            UInt64 RetVal = 0;
            uint bitsoffset = Begin & 7;
            uint bitstail = (NumberOfBits + Begin) & 7;
            uint contentoffsetbegin = Offset + (Begin / 8);
            uint numBytes = (NumberOfBits - bitsoffset) / 8;
            uint contentoffsetend = contentoffsetbegin + numBytes;
            if (0 < bitstail)
            {
                RetVal = (UInt64)(Content.ElementAt((int)contentoffsetend) & LowerBitsMask8[bitstail]);
            }
            for (int index = (int)contentoffsetend; index > contentoffsetbegin; index--)
            {
                RetVal <<= 8;
                RetVal |= Content.ElementAt(index - 1);
            }
            if (0 < bitsoffset)
            {
                // A mid-byte start appends the low bitsoffset bits of the byte at Offset as the
                // least significant part.
                RetVal <<= (int)bitsoffset;
                RetVal += (UInt64)(Content.ElementAt((int)Offset) & LowerBitsMask8[bitsoffset]);
            }
            return RetVal;
        }

        /// <summary>
        /// Reads the field as ConvertValueU does, but it rejects the unsigned flag instead of
        /// requiring signed, so an endian flag alone is enough. The result is then sign-extended
        /// from NumberOfBits.
        /// </summary>
        public static Int64 ConvertValueS(IEnumerable<byte> Content, uint Offset, uint Begin, uint NumberOfBits, Flags flags)
        {
            if ((flags & Flags.unsigned) > 0)
            {
                throw new NotSupportedException();
            }
            if (NumberOfBits > 64)
            {
                throw new NotSupportedException();
            }
            if ((flags & Flags.endian_big) > 0)
            {
                return ConvertUnsignedToSigned(ConvertValueBeU(Content, Offset, Begin, NumberOfBits), NumberOfBits);
            }
            else if ((flags & Flags.endian_little) > 0)
            {
                return ConvertUnsignedToSigned(ConvertValueLeU(Content, Offset, Begin, NumberOfBits), NumberOfBits);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Treats bit NumberOfBits - 1 as the sign and returns the two's-complement value. With 8
        /// bits, 0xFE has 0x80 set; ~0xFE masked to seven bits is 0x01, and adding 1 gives 2, so
        /// the result is -2, while 0x80 gives -128. NumberOfBits must be 1 to 64, because 0 makes
        /// NumberOfBits - 1U wrap and index past the table.
        /// </summary>
        public static Int64 ConvertUnsignedToSigned(UInt64 Value, uint NumberOfBits)
        {
            UInt64 NumberOfBitsLower = LowerBit64[NumberOfBits];
            UInt64 NumberOfBitsLower1Mask = LowerBitsMask64[NumberOfBits-1U];
            if (0 == (Value & NumberOfBitsLower))  // Positive number
            {
                return (Int64)Value;
            }
            else
            {
                return -((((Int64)~Value) & (Int64)NumberOfBitsLower1Mask) + 1);
            }
        }

        /// <summary>
        /// Copies a NoOfBits-wide field into ceil(NoOfBits / 8) bytes, shifted so the field starts
        /// at the most significant bit of the first result byte; Begin counts from the most
        /// significant bit of byte Offset. For example, AB CD with Begin 4 and 8 bits gives BC.
        /// When Begin is a multiple of 8 the bytes are returned as read, including any bits past
        /// NoOfBits in the last byte.
        /// </summary>
        public static IEnumerable<byte> GetBits(IEnumerable<byte> Content, uint Offset, uint Begin, uint NoOfBits)
        {
            int offset = (int)(Begin & 7);
            int offsetshr = UpperBitsShift[offset];

            uint start = Offset + (Begin >> 3);
            uint end = (NoOfBits + 7) >> 3;

            byte[] Result = Content.Skip((int)start).Take((int)end).ToArray();
            if (0 < offset)
            {
                for (int index = 0; index < end - 1; index++)
                {
                    // Each byte keeps its own bits shifted up by offset and takes its low offset
                    // bits from the top of the following byte.
                    Result[index] = (byte)((Result[index] << offset) & UpperBitsMask8[offsetshr]);
                    Result[index] |= (byte)((Result[index + 1] >> offsetshr) & ~UpperBitsMask8[offsetshr]);
                }
                // Handles the last Byte
                Result[end - 1] = (byte)((Result[end - 1] << offset) & UpperBitsMask8[offsetshr]);
                // Only a field that reaches past the copied range takes its last bits from the
                // byte after it.
                if (offset + NoOfBits > end * 8)
                {
                    // ElementAt throws ArgumentOutOfRangeException when start + end lies past the
                    // end of Content.
                    Result[end - 1] |= (byte)((Content.ElementAt((int)(start + end)) >> offsetshr) & ~UpperBitsMask8[offsetshr]);
                }
            }
            return Result;
        }

        /// <summary>
        /// Offset counts bytes and Begin counts bits, both from the least significant end of
        /// Content. For example, 0x12345678 with Offset 1, Begin 4 and 8 bits shifts right by 12
        /// and masks to 0x45. C# uses only the low six bits of a ulong shift count, so a total
        /// shift of 64 acts as no shift.
        /// </summary>
        public static UInt64 GetBitsU(UInt64 Content, uint Offset, uint Begin, uint NoOfBits)
        {
            Content >>= ((int)(Offset*8)+(int)Begin);
            Content &= LowerBitsMask64[NoOfBits];
            return Content;
        }



        /// <summary>
        /// Compares two big-endian unsigned fields under Mask. Whole bytes are compared from the
        /// lowest index up, so the first masked byte that differs decides the result; the leftover
        /// bits are then compared as the top bits of the byte after them. Mask is indexed from 0,
        /// while each value is read from its own offset. For example, 12 bits compare byte 0 in
        /// full and then the top four bits of byte 1.
        /// </summary>
        public static CompareResult CompareBitsBeU(IEnumerable<byte> Value1, IEnumerable<byte> Value2, IEnumerable<byte> Mask, byte numberOfBits, uint offset1, uint offset2)
        {
            byte numberOfByte = (byte)(numberOfBits >> 3);
            byte remainingBits = (byte)(numberOfBits & 7);
            for (int index = 0; index < numberOfByte; index++)
            {
                byte value1 = Value1.ElementAt(index + (int)offset1);
                byte value2 = Value2.ElementAt(index + (int)offset2);
                byte mask = Mask.ElementAt(index);
                if ((value1 & mask) != (value2 & mask))
                {
                    if ((value1 & mask) > (value2 & mask))
                    {
                        return CompareResult.value1bigger;
                    }
                    else
                    {
                        return CompareResult.value2bigger;
                    }
                }
            }
            if (0 < remainingBits)
            {
                byte value1 = Value1.ElementAt(numberOfByte + (int)offset1);
                byte value2 = Value2.ElementAt(numberOfByte + (int)offset2);
                byte mask = Mask.ElementAt(numberOfByte);
                if ((value1 & mask & UpperBitsMask8[remainingBits]) == (value2 & mask & UpperBitsMask8[remainingBits]))
                {
                    return CompareResult.equal;
                }
                if ((value1 & mask & UpperBitsMask8[remainingBits]) > (value2 & mask & UpperBitsMask8[remainingBits]))
                {
                    return CompareResult.value1bigger;
                }
                else
                {
                    return CompareResult.value2bigger;
                }
            }

            return CompareResult.equal;
        }


        /// <summary>
        /// This is the little-endian counterpart: whole bytes are compared from the highest index
        /// down, and the leftover bits are the top bits of byte 0, which is compared last as the
        /// least significant part. For example, 12 bits compare byte 1 in full and then the top
        /// four bits of byte 0.
        /// </summary>
        public static CompareResult CompareBitsLeU(IEnumerable<byte> Value1, IEnumerable<byte> Value2, IEnumerable<byte> Mask, byte numberOfBits, uint offset1, uint offset2)
        {
            byte numberOfByte = (byte)(numberOfBits >> 3);
            byte remainingBits = (byte)(numberOfBits & 7);
            // The whole bytes follow the partial byte of leftover bits, or start at 0 without it.
            int lowest = (0 < remainingBits) ? 1 : 0;
            for (int index = numberOfByte - 1 + lowest; index >= lowest; index--)
            {
                byte value1 = Value1.ElementAt(index + (int)offset1);
                byte value2 = Value2.ElementAt(index + (int)offset2);
                byte mask = Mask.ElementAt(index);
                if ((value1 & mask) != (value2 & mask))
                {
                    if ((value1 & mask) > (value2 & mask))
                    {
                        return CompareResult.value1bigger;
                    }
                    else
                    {
                        return CompareResult.value2bigger;
                    }
                }

            }
            if (0 < remainingBits)
            {
                byte value1 = Value1.ElementAt((int)offset1);
                byte value2 = Value2.ElementAt((int)offset2);
                byte mask = Mask.ElementAt(0);
                if ((value1 & mask & UpperBitsMask8[remainingBits]) == (value2 & mask & UpperBitsMask8[remainingBits]))
                {
                    return CompareResult.equal;
                }
                if ((value1 & mask & UpperBitsMask8[remainingBits]) > (value2 & mask & UpperBitsMask8[remainingBits]))
                {
                    return CompareResult.value1bigger;
                }
                else
                {
                    return CompareResult.value2bigger;
                }
            }
            return CompareResult.equal;
        }
    }
}
