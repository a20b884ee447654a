using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 2 (local use), which is optional: when the next section is not 2, nothing is read.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section2
    {
        public static int DEF_SECTION = 2;
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;

        public static bool Read_Section2(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION2_CASE)
            {
                case "A":
                    ret = Read_Section2_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 2 ] CASE ERROR :" + clsGribDataType.SECTION2_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Steps back over the length and number when they belong to another section; else skips
        /// the local use data.
        /// </summary>
        public static bool Read_Section2_A(FileStream raf)
        {
            long wTop = raf.Position;
            int wLength = GribNumbers.int4(raf);
            int wNumber = GribNumbers.int1(raf);
            if (wNumber != DEF_SECTION)
            {
                raf.Seek(wTop, SeekOrigin.Begin);
                return true;
            }

            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 2 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            DATA_1_4 = wLength;
            DATA_5 = wNumber;
            if (clsGrib2Control.GRIB2LOG_FLAG == true)
            {
                clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
                clsGrib2Control.Append_LogData("      5    ", DATA_5);
            }
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return true;
        }
    }
}
