using System;
using System.Windows.Forms;
using torneTec.EIF.Tools;
using torneTec.EIF.Tools.Dataaspect;

namespace torneTec.EIF.Tools.Example
{
    /// <summary>
    /// Reads hex text such as "12 34" from its arguments and prints the bytes and their unsigned
    /// value in both byte orders; "--help ID" opens the help topic of that ID instead.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--help")
            {
                OnlineHelp.OpenHelpID(new Control(), args[1]);
                return;
            }
            byte[] bytes = TextConverter.ByteBlockToByteArray(string.Join(" ", args));
            if (bytes == null)
            {
                Console.WriteLine("An even number of hex digits is needed.");
                return;
            }
            Console.WriteLine("bytes: " + ArrayHandler.ArrayToString(bytes, " ", b => b.ToString("X2")));
            uint bits = (uint)bytes.Length * 8;
            Console.WriteLine("big endian: 0x" + BitHandler.ConvertValueU(bytes, 0, 0, bits, BitHandler.Flags.endian_big | BitHandler.Flags.unsigned).ToString("X"));
            Console.WriteLine("little endian: 0x" + BitHandler.ConvertValueU(bytes, 0, 0, bits, BitHandler.Flags.endian_little | BitHandler.Flags.unsigned).ToString("X"));
        }
    }
}
