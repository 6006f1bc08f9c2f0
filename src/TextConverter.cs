/*
 * Parses a hex byte string such as "0A 1b FF" into bytes after removing spaces. An odd digit count
 * returns null, and a pair that is not hex makes int.Parse throw FormatException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.EIF.Tools
{
    public class TextConverter
    {
        public static byte[] ByteBlockToByteArray(string Content)
        {
            List<byte> RetVal = new List<byte>();
            Content = Content.Replace(" ", "");
            if ((Content.Length & 1) != 0)
            {
                return null;
            }
            for (int index = 0; index < Content.Length; index += 2)
            {
                RetVal.Add((byte)int.Parse(Content.Substring(index, 2), System.Globalization.NumberStyles.HexNumber));
            }
            return RetVal.ToArray();
        }
    }
}
