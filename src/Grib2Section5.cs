/*
 * Reads section 5 (data representation) of a GRIB2 message into static fields, dispatching on
 * clsGribDataType.SECTION5_CASE. After the section number check it always reads the point count
 * and template number. It reads the packing parameters only for template 0, then seeks to the
 * section's declared end. For other templates the template 5.0 fields keep their previous values.
 */
using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 5 (data representation). Template 5.0, simple packing, is read whole; other
    /// templates keep the common octets only.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section5
    {
        /// <summary>
        /// The value octet 5 must hold here.
        /// </summary>
        public static int DEF_SECTION = 5;
        /// <summary>
        /// Set to -9900 on a wrong section number; not cleared on success.
        /// </summary>
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;
        public static int DATA_6_9;     // number of data points with values
        public static int DATA_10_11;   // data representation template number
        // Template 5.0
        public static float DATA_12_15; // reference value R
        public static int DATA_16_17;   // binary scale factor E
        public static int DATA_18_19;   // decimal scale factor D
        public static int DATA_20;      // bits per value
        public static int DATA_21;

        /// <summary>
        /// Only case "A" reads. Other cases are logged and return false.
        /// </summary>
        public static bool Read_Section5(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION5_CASE)
            {
                case "A":
                    ret = Read_Section5_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 5 ] CASE ERROR :" + clsGribDataType.SECTION5_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        public static bool Read_Section5_A(FileStream raf)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 5 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            // Saved before the length, which counts from this first octet.
            long wTop = raf.Position;
            DATA_1_4 = GribNumbers.int4(raf);
            DATA_5 = GribNumbers.int1(raf);
            if (DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 5 ] SECTION NUMBER ERROR :" + DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                return false;
            }
            DATA_6_9 = GribNumbers.int4(raf);
            DATA_10_11 = GribNumbers.int2(raf);
            // Only template 0 is decoded. The reference value, scale factors and bit count are
            // otherwise left from the previous section 5.
            if (DATA_10_11 == 0)
            {
                // Read as a 4-octet IEEE single, the form Grib2Builder.Sec5 writes big-endian, and
                // not as an integer like the neighbouring fields.
                DATA_12_15 = GribNumbers.IEEEfloat4(raf);
                DATA_16_17 = GribNumbers.int2(raf);
                DATA_18_19 = GribNumbers.int2(raf);
                DATA_20 = GribNumbers.int1(raf);
                DATA_21 = GribNumbers.int1(raf);
            }
            if (clsGrib2Control.GRIB2LOG_FLAG == true) Output_Section5A_LogFile();
            // The builder's template 5.0 section is 21 octets, so one starting at offset 300 ends
            // at 321.
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Skips the template fields unless DATA_10_11 is 0, matching what the reader filled.
        /// </summary>
        public static void Output_Section5A_LogFile()
        {
            clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
            clsGrib2Control.Append_LogData("      5    ", DATA_5);
            clsGrib2Control.Append_LogData("   6 --   9", DATA_6_9);
            clsGrib2Control.Append_LogData("  10 --  11", DATA_10_11);
            if (DATA_10_11 != 0) return;
            clsGrib2Control.Append_LogData("  12 --  15", DATA_12_15);
            clsGrib2Control.Append_LogData("  16 --  17", DATA_16_17);
            clsGrib2Control.Append_LogData("  18 --  19", DATA_18_19);
            clsGrib2Control.Append_LogData("     20    ", DATA_20);
            clsGrib2Control.Append_LogData("     21    ", DATA_21);
        }
    }
}
