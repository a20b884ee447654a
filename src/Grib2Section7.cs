using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 7 (data). Unpacks simple packing (template 5.0) without a bit map into
    /// DATA_VALUES, in the order of the grid points.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section7
    {
        public static int DEF_SECTION = 7;
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;

        // The values of the last unpacked section; null when the last section was not unpacked.
        public static double[] DATA_VALUES = null;

        public static bool Read_Section7(FileStream raf, bool aUnpack)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION7_CASE)
            {
                case "A":
                    ret = Read_Section7_A(raf, aUnpack);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 7 ] CASE ERROR :" + clsGribDataType.SECTION7_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// With aUnpack false the packed data is skipped. Unpacking is refused when section 5 is
        /// not template 5.0 (ERROR_CODE -9971) or section 6 announced a bit map (-9972).
        /// </summary>
        public static bool Read_Section7_A(FileStream raf, bool aUnpack)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 7 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            DATA_VALUES = null;
            long wTop = raf.Position;
            DATA_1_4 = GribNumbers.int4(raf);
            DATA_5 = GribNumbers.int1(raf);
            if (DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 7 ] SECTION NUMBER ERROR :" + DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                return false;
            }
            if (clsGrib2Control.GRIB2LOG_FLAG == true)
            {
                clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
                clsGrib2Control.Append_LogData("      5    ", DATA_5);
            }

            bool ret = true;
            if (aUnpack == true)
            {
                if (Grib2Section5.DATA_10_11 != 0)
                {
                    ERROR_CODE = -9971;
                    ret = false;
                }
                else if (Grib2Section6.DATA_6 != 255)
                {
                    ERROR_CODE = -9972;
                    ret = false;
                }
                else
                {
                    byte[] wPacked = new byte[Math.Max(DATA_1_4 - 5, 0)];
                    raf.Read(wPacked, 0, wPacked.Length);
                    DATA_VALUES = Unpack_Simple(wPacked);
                }
            }
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return ret;
        }

        /// <summary>
        /// Y = (R + X * 2^E) / 10^D for each X of "bits per value" bits, most significant bit
        /// first.
        /// </summary>
        private static double[] Unpack_Simple(byte[] aPacked)
        {
            int wCount = Grib2Section5.DATA_6_9;
            int wBits = Grib2Section5.DATA_20;
            double wR = Grib2Section5.DATA_12_15;
            double wE = Math.Pow(2.0, Grib2Section5.DATA_16_17);
            double wD = Math.Pow(10.0, Grib2Section5.DATA_18_19);
            double[] wValues = new double[wCount];
            long wBitPos = 0;
            for (int i = 0; i < wCount; i++)
            {
                long X = 0;
                for (int b = 0; b < wBits; b++, wBitPos++)
                {
                    X = (X << 1) | (long)((aPacked[wBitPos >> 3] >> (7 - (int)(wBitPos & 7))) & 1);
                }
                wValues[i] = (wR + X * wE) / wD;
            }
            return wValues;
        }
    }
}
