/*
 * Reads octets 1 to 34 of section 4 (product definition) into static fields, dispatching on
 * clsGribDataType.SECTION4_CASE. After the section number check the octets are always laid out as
 * template 4.0, whatever template number octets 8 to 9 hold. A message may carry several section
 * 4s, and each call overwrites the fields, so they describe the product most recently read. The
 * method ends by seeking to the section start plus its declared length.
 */
using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 4 (product definition), read in template 4.0's layout, which templates 4.1 to
    /// 4.15 share; the rest of the section is skipped.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section4
    {
        /// <summary>
        /// The value octet 5 must hold for this section.
        /// </summary>
        public static int DEF_SECTION = 4;
        /// <summary>
        /// Set to -9900 when octet 5 is not 4; never reset here.
        /// </summary>
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;
        public static int DATA_6_7;
        public static int DATA_8_9;
        public static int DATA_10;      // parameter category
        public static int DATA_11;      // parameter number
        public static int DATA_12;
        public static int DATA_13;
        public static int DATA_14;
        public static int DATA_15_16;
        public static int DATA_17;
        public static int DATA_18;      // unit of time range: 0 minute, 1 hour, 2 day
        public static int DATA_19_22;   // forecast time
        public static int DATA_23;      // type of first fixed surface
        public static int DATA_24;
        public static int DATA_25_28;
        public static int DATA_29;
        public static int DATA_30;
        public static int DATA_31_34;

        /// <summary>
        /// Only case "A" reads. Any other case is logged and returns false with the stream
        /// untouched.
        /// </summary>
        public static bool Read_Section4(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION4_CASE)
            {
                case "A":
                    ret = Read_Section4_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 4 ] CASE ERROR :" + clsGribDataType.SECTION4_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        public static bool Read_Section4_A(FileStream raf)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 4 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            // Saved before the length octets, since the declared length includes them.
            long wTop = raf.Position;
            DATA_1_4 = GribNumbers.int4(raf);
            DATA_5 = GribNumbers.int1(raf);
            // On a mismatch the stream is left 5 octets past wTop and no seek is done.
            if (DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 4 ] SECTION NUMBER ERROR :" + DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                return false;
            }
            DATA_6_7 = GribNumbers.int2(raf);
            // The template number is kept for the log and callers only; it does not change how the
            // following octets are read.
            DATA_8_9 = GribNumbers.int2(raf);
            DATA_10 = GribNumbers.int1(raf);
            DATA_11 = GribNumbers.int1(raf);
            DATA_12 = GribNumbers.int1(raf);
            DATA_13 = GribNumbers.int1(raf);
            DATA_14 = GribNumbers.int1(raf);
            DATA_15_16 = GribNumbers.int2(raf);
            DATA_17 = GribNumbers.int1(raf);
            DATA_18 = GribNumbers.int1(raf);
            DATA_19_22 = GribNumbers.int4(raf);
            DATA_23 = GribNumbers.int1(raf);
            DATA_24 = GribNumbers.int1(raf);
            DATA_25_28 = GribNumbers.int4(raf);
            DATA_29 = GribNumbers.int1(raf);
            DATA_30 = GribNumbers.int1(raf);
            DATA_31_34 = GribNumbers.int4(raf);
            // The log is taken after all fields are read and before the stream moves on.
            if (clsGrib2Control.GRIB2LOG_FLAG == true) Output_Section4A_LogFile();
            // Any octets past 34 are skipped by this seek. Example: the test builder's section 4
            // is exactly 34 octets, so one starting at offset 200 ends at 234 and the seek moves
            // nothing further.
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Logs every field unconditionally, because Read_Section4_A always reads all of them.
        /// </summary>
        public static void Output_Section4A_LogFile()
        {
            clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
            clsGrib2Control.Append_LogData("      5    ", DATA_5);
            clsGrib2Control.Append_LogData("   6 --   7", DATA_6_7);
            clsGrib2Control.Append_LogData("   8 --   9", DATA_8_9);
            clsGrib2Control.Append_LogData("     10    ", DATA_10);
            clsGrib2Control.Append_LogData("     11    ", DATA_11);
            clsGrib2Control.Append_LogData("     12    ", DATA_12);
            clsGrib2Control.Append_LogData("     13    ", DATA_13);
            clsGrib2Control.Append_LogData("     14    ", DATA_14);
            clsGrib2Control.Append_LogData("  15 --  16", DATA_15_16);
            clsGrib2Control.Append_LogData("     17    ", DATA_17);
            clsGrib2Control.Append_LogData("     18    ", DATA_18);
            clsGrib2Control.Append_LogData("  19 --  22", DATA_19_22);
            clsGrib2Control.Append_LogData("     23    ", DATA_23);
            clsGrib2Control.Append_LogData("     24    ", DATA_24);
            clsGrib2Control.Append_LogData("  25 --  28", DATA_25_28);
            clsGrib2Control.Append_LogData("     29    ", DATA_29);
            clsGrib2Control.Append_LogData("     30    ", DATA_30);
            clsGrib2Control.Append_LogData("  31 --  34", DATA_31_34);
        }
    }
}
