/*
 * Reads the length, number and bit-map indicator of section 6, then seeks past the rest of the
 * section, dispatching on clsGribDataType.SECTION6_CASE. The log is written inline rather than
 * through a separate output method.
 */
using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 6 (bit map). Only the indicator is kept; a bit map itself is skipped.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section6
    {
        /// <summary>
        /// The value octet 5 must hold here.
        /// </summary>
        public static int DEF_SECTION = 6;
        /// <summary>
        /// Set to -9900 on a wrong section number.
        /// </summary>
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;
        public static int DATA_6;       // bit-map indicator, 255: none

        public static bool Read_Section6(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION6_CASE)
            {
                case "A":
                    ret = Read_Section6_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 6 ] CASE ERROR :" + clsGribDataType.SECTION6_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        public static bool Read_Section6_A(FileStream raf)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 6 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            // Saved before the length so the final seek is relative to the section start.
            long wTop = raf.Position;
            DATA_1_4 = GribNumbers.int4(raf);
            DATA_5 = GribNumbers.int1(raf);
            if (DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 6 ] SECTION NUMBER ERROR :" + DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                return false;
            }
            // Only the indicator octet is read. Any bit map that follows is never parsed.
            DATA_6 = GribNumbers.int1(raf);
            if (clsGrib2Control.GRIB2LOG_FLAG == true)
            {
                clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
                clsGrib2Control.Append_LogData("      5    ", DATA_5);
                clsGrib2Control.Append_LogData("      6    ", DATA_6);
            }
            // With indicator 255 the builder's section is 6 octets, so the seek lands where
            // reading already stopped. With a bit map present, it jumps over it.
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return true;
        }
    }
}
