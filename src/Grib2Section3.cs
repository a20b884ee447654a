/*
 * Reads section 3 (grid definition) of a GRIB2 message into static fields, dispatching on
 * clsGribDataType.SECTION3_CASE. Read_Section3_A checks the section number, reads common octets 6
 * to 14, and reads octets 15 to 72 only when the template number in octets 13 to 14 is 0. It then
 * seeks to the section start plus the declared length, leaving the stream at the next section. For
 * any other template the template fields keep whatever an earlier section 3 put there, so they
 * must not be trusted unless DATA_13_14 is 0.
 */
using System;
using System.IO;

namespace Grib2Tools
{
    /// <summary>
    /// Section 3 (grid definition). Template 3.0, the regular latitude/longitude grid, is read
    /// whole; other templates keep the common octets only. Angles are in millionths of a degree.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section3
    {
        /// <summary>
        /// The value octet 5 must hold. A mismatch means the stream is not at a section 3.
        /// </summary>
        public static int DEF_SECTION = 3;
        /// <summary>
        /// Set to -9900 on a section number mismatch; never reset by this class.
        /// </summary>
        public static int ERROR_CODE = 0;

        public static int DATA_1_4;
        public static int DATA_5;
        public static int DATA_6;
        public static int DATA_7_10;
        public static int DATA_11;
        public static int DATA_12;
        public static int DATA_13_14;
        // Template 3.0
        public static int DATA_15;
        public static int DATA_16;
        public static int DATA_17_20;
        public static int DATA_21;
        public static int DATA_22_25;
        public static int DATA_26;
        public static int DATA_27_30;
        public static int DATA_31_34;   // Ni
        public static int DATA_35_38;   // Nj
        public static int DATA_39_42;
        public static int DATA_43_46;
        public static int DATA_47_50;   // La1
        public static int DATA_51_54;   // Lo1
        public static int DATA_55;
        public static int DATA_56_59;   // La2
        public static int DATA_60_63;   // Lo2
        public static int DATA_64_67;   // Di
        public static int DATA_68_71;   // Dj
        public static int DATA_72;

        /// <summary>
        /// Any case other than "A" is logged and returns false without touching the stream.
        /// </summary>
        public static bool Read_Section3(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION3_CASE)
            {
                case "A":
                    ret = Read_Section3_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 3 ] CASE ERROR :" + clsGribDataType.SECTION3_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        public static bool Read_Section3_A(FileStream raf)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 3 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            // The start is saved before the length is read, because the section length counts its
            // own four length octets. Seeking to wTop + length therefore lands exactly on the next
            // section.
            long wTop = raf.Position;
            DATA_1_4 = GribNumbers.int4(raf);
            DATA_5 = GribNumbers.int1(raf);
            // On a mismatch the method returns with the stream 5 octets past wTop and does no
            // seek.
            if (DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 3 ] SECTION NUMBER ERROR :" + DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                return false;
            }
            DATA_6 = GribNumbers.int1(raf);
            DATA_7_10 = GribNumbers.int4(raf);
            DATA_11 = GribNumbers.int1(raf);
            DATA_12 = GribNumbers.int1(raf);
            DATA_13_14 = GribNumbers.int2(raf);
            // Template 3.0 is the only template decoded octet by octet. For other templates only
            // octets 1 to 14 are refreshed.
            if (DATA_13_14 == 0)
            {
                DATA_15 = GribNumbers.int1(raf);
                DATA_16 = GribNumbers.int1(raf);
                DATA_17_20 = GribNumbers.int4(raf);
                DATA_21 = GribNumbers.int1(raf);
                DATA_22_25 = GribNumbers.int4(raf);
                DATA_26 = GribNumbers.int1(raf);
                DATA_27_30 = GribNumbers.int4(raf);
                DATA_31_34 = GribNumbers.int4(raf);
                DATA_35_38 = GribNumbers.int4(raf);
                DATA_39_42 = GribNumbers.int4(raf);
                DATA_43_46 = GribNumbers.int4(raf);
                DATA_47_50 = GribNumbers.int4(raf);
                DATA_51_54 = GribNumbers.int4(raf);
                DATA_55 = GribNumbers.int1(raf);
                DATA_56_59 = GribNumbers.int4(raf);
                DATA_60_63 = GribNumbers.int4(raf);
                DATA_64_67 = GribNumbers.int4(raf);
                DATA_68_71 = GribNumbers.int4(raf);
                DATA_72 = GribNumbers.int1(raf);
            }
            if (clsGrib2Control.GRIB2LOG_FLAG == true) Output_Section3A_LogFile();
            // The seek skips whatever was not read, including a non-3.0 template body. Example:
            // the test builder's 3.0 section is 72 octets, so one starting at offset 100 leaves
            // the stream at 172.
            raf.Seek(wTop + DATA_1_4, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Mirrors the reader: the common octets are always logged, and the template octets only
        /// for template 0, the only case where they were read.
        /// </summary>
        public static void Output_Section3A_LogFile()
        {
            clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
            clsGrib2Control.Append_LogData("      5    ", DATA_5);
            clsGrib2Control.Append_LogData("      6    ", DATA_6);
            clsGrib2Control.Append_LogData("   7 --  10", DATA_7_10);
            clsGrib2Control.Append_LogData("     11    ", DATA_11);
            clsGrib2Control.Append_LogData("     12    ", DATA_12);
            clsGrib2Control.Append_LogData("  13 --  14", DATA_13_14);
            if (DATA_13_14 != 0) return;
            clsGrib2Control.Append_LogData("     15    ", DATA_15);
            clsGrib2Control.Append_LogData("     16    ", DATA_16);
            clsGrib2Control.Append_LogData("  17 --  20", DATA_17_20);
            clsGrib2Control.Append_LogData("     21    ", DATA_21);
            clsGrib2Control.Append_LogData("  22 --  25", DATA_22_25);
            clsGrib2Control.Append_LogData("     26    ", DATA_26);
            clsGrib2Control.Append_LogData("  27 --  30", DATA_27_30);
            clsGrib2Control.Append_LogData("  31 --  34", DATA_31_34);
            clsGrib2Control.Append_LogData("  35 --  38", DATA_35_38);
            clsGrib2Control.Append_LogData("  39 --  42", DATA_39_42);
            clsGrib2Control.Append_LogData("  43 --  46", DATA_43_46);
            clsGrib2Control.Append_LogData("  47 --  50", DATA_47_50);
            clsGrib2Control.Append_LogData("  51 --  54", DATA_51_54);
            clsGrib2Control.Append_LogData("     55    ", DATA_55);
            clsGrib2Control.Append_LogData("  56 --  59", DATA_56_59);
            clsGrib2Control.Append_LogData("  60 --  63", DATA_60_63);
            clsGrib2Control.Append_LogData("  64 --  67", DATA_64_67);
            clsGrib2Control.Append_LogData("  68 --  71", DATA_68_71);
            clsGrib2Control.Append_LogData("     72    ", DATA_72);
        }
    }
}
