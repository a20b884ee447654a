using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Reads GRIB2 numbers: big-endian, signed ones in sign-and-magnitude form (the top bit is
    /// the sign).
    /// </summary>
    public class GribNumbers
    {
        public static int int1(FileStream raf)
        {
            return raf.ReadByte();
        }

        public static int int2(FileStream raf)
        {
            int a = raf.ReadByte();
            int b = raf.ReadByte();
            int wValue = ((a & 0x7f) << 8) | b;
            return (a & 0x80) == 0 ? wValue : -wValue;
        }

        public static int int4(FileStream raf)
        {
            int a = raf.ReadByte();
            int b = raf.ReadByte();
            int c = raf.ReadByte();
            int d = raf.ReadByte();
            int wValue = ((a & 0x7f) << 24) | (b << 16) | (c << 8) | d;
            return (a & 0x80) == 0 ? wValue : -wValue;
        }

        /// <summary>
        /// A 4-octet IEEE 754 single precision float.
        /// </summary>
        public static float IEEEfloat4(FileStream raf)
        {
            byte[] wBytes = new byte[4];
            raf.Read(wBytes, 0, 4);
            if (BitConverter.IsLittleEndian) Array.Reverse(wBytes);
            return BitConverter.ToSingle(wBytes, 0);
        }
    }
}
