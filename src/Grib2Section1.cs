/*
 * Reads the identification section (section 1) of a GRIB2 file from the current stream position
 * into static fields. It also builds the section's reference time as UTC and as Japan time
 * (UTC+9), both as DateTime values and as formatted strings. Read_Section1 picks a reader by a
 * case code, and Read_Section1_A does the byte reading, then leaves the stream at the next
 * section. Every result lives in shared static state, so each read overwrites the previous one.
 * Log text goes to clsGrib2Control.GRIB2LOG_DATA.
 */
namespace Grib2Tools
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// All members are static, so there is a single copy of the section data for the whole process.
    /// </summary>
    [ComVisible(false)]
    internal class Grib2Section1
    {
        /// <summary>
        /// Each DATA_ field holds the value of the section's bytes named in its suffix; for
        /// example, DATA_6_7 holds bytes 6 to 7. The values come from the last read that got that
        /// far.
        /// </summary>
        public static int DATA_1_4;
        public static int DATA_5;
        public static int DATA_6_7;
        public static int DATA_8_9;
        public static int DATA_10;
        public static int DATA_11;
        public static int DATA_12;
        public static int DATA_13_14;
        public static int DATA_15;
        public static int DATA_16;
        public static int DATA_17;
        public static int DATA_18;
        public static int DATA_19;
        public static int DATA_20;
        public static int DATA_21;

        /// <summary>
        /// The section number that byte 5 must match. It is a writable static, not a constant.
        /// </summary>
        public static int DEF_SECTION = 1;
        /// <summary>
        /// Set to -9900 only when the section number check fails. Nothing shown here resets it to
        /// 0.
        /// </summary>
        public static int ERROR_CODE = 0;

        /// <summary>
        /// These hold local DateTime.Now until a read gets past the time bytes.
        /// </summary>
        public static DateTime DATA_BASE_TIME = DateTime.Now;
        public static DateTime DATA_JAPAN_TIME = DateTime.Now;

        /// <summary>
        /// The default strings stay in place until a read gets past the time bytes.
        /// </summary>
        public static string DATA_BASE_TIMESTR = "2017/12/31 00:00:00";
        public static string DATA_JAPAN_TIMESTR = "2017/12/31 00:00:00";

        public static string DATA_JAPAN_YYYYSTR = "2017";
        public static string DATA_JAPAN_MMMMSTR = "01";
        public static string DATA_JAPAN_DDDDSTR = "01";
        public static string DATA_JAPAN_HHHHSTR = "00";
        public static string DATA_JAPAN_mmmmSTR = "00";
        public static string DATA_JAPAN_SSSSSTR = "00";

        public static bool Read_Section1(FileStream raf)
        {
            bool ret = false;
            // Only case "A" has a reader. Any other code logs the code and returns false without
            // touching ERROR_CODE.
            switch (clsGribDataType.SECTION1_CASE)
            {
                case "A":
                    ret = Read_Section1_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 1 ] CASE ERROR :" + clsGribDataType.SECTION1_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        public static bool Read_Section1_A(FileStream raf)
        {
            bool ret = false;

            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 1 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            // Bytes 1 to 4 are the section length. The reserved bytes after byte 21 are skipped
            // by it at the end.
            long wTop = raf.Position;
            // wTop is taken before the length is read, so the length counts from the section's
            // first byte.
            Grib2Section1.DATA_1_4 = GribNumbers.int4(raf);
            Grib2Section1.DATA_5 = GribNumbers.int1(raf);
            if (Grib2Section1.DATA_5 != DEF_SECTION)
            {
                ERROR_CODE = -9900;
                clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 1 ] SECTION NUMBER ERROR :" + Grib2Section1.DATA_5.ToString()); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                // Returns false with the stream five bytes into the section; it is not rewound.
                return ret;
            }
            Grib2Section1.DATA_6_7 = GribNumbers.int2(raf);
            Grib2Section1.DATA_8_9 = GribNumbers.int2(raf);
            Grib2Section1.DATA_10 = GribNumbers.int1(raf);
            Grib2Section1.DATA_11 = GribNumbers.int1(raf);
            Grib2Section1.DATA_12 = GribNumbers.int1(raf);

            // The year takes two bytes; month, day, hour, minute and second take one byte each in
            // bytes 15 to 19.
            Grib2Section1.DATA_13_14 = GribNumbers.int2(raf);

            Grib2Section1.DATA_15 = GribNumbers.int1(raf);
            Grib2Section1.DATA_16 = GribNumbers.int1(raf);
            Grib2Section1.DATA_17 = GribNumbers.int1(raf);
            Grib2Section1.DATA_18 = GribNumbers.int1(raf);
            Grib2Section1.DATA_19 = GribNumbers.int1(raf);
            // The DateTime constructor throws ArgumentOutOfRangeException on an impossible
            // component, such as a month of 13 or 0. The exception leaves the method before bytes
            // 20 and 21 are read and before the seek.
            DATA_BASE_TIME = new DateTime(Grib2Section1.DATA_13_14,Grib2Section1.DATA_15,Grib2Section1.DATA_16,Grib2Section1.DATA_17,Grib2Section1.DATA_18,Grib2Section1.DATA_19,DateTimeKind.Utc);
            // In .NET custom formats, "/" and ":" are replaced by the current culture's
            // separators. The string can therefore differ from machine to machine.
            DATA_BASE_TIMESTR=DATA_BASE_TIME.ToString("yyyy/MM/dd HH:mm:ss");
            // Japan standard time is UTC+9 all year, whatever the machine's time zone. Example:
            // UTC 2017/12/31 15:00:00 gives 2018/01/01 00:00:00, so the Japan day and year can
            // differ from the UTC ones.
            DATA_JAPAN_TIME = DATA_BASE_TIME.AddHours(9);
            DATA_JAPAN_TIMESTR = DATA_JAPAN_TIME.ToString("yyyy/MM/dd HH:mm:ss");
            // The split strings are taken from the Japan time, not the UTC time, and are
            // zero-padded, e.g. "01" for January.
            DATA_JAPAN_YYYYSTR=DATA_JAPAN_TIME.ToString("yyyy");
            DATA_JAPAN_MMMMSTR=DATA_JAPAN_TIME.ToString("MM");
            DATA_JAPAN_DDDDSTR=DATA_JAPAN_TIME.ToString("dd");
            DATA_JAPAN_HHHHSTR=DATA_JAPAN_TIME.ToString("HH");
            DATA_JAPAN_mmmmSTR=DATA_JAPAN_TIME.ToString("mm");
            DATA_JAPAN_SSSSSTR=DATA_JAPAN_TIME.ToString("ss");
            // These bytes are read after the time is built because they follow byte 19 in the
            // stream.
            Grib2Section1.DATA_20 = GribNumbers.int1(raf);
            Grib2Section1.DATA_21 = GribNumbers.int1(raf);
            // Example: with a length of 21, the seek lands where reading stopped. With a length of
            // 25, it skips 4 more bytes.
            raf.Seek(wTop + Grib2Section1.DATA_1_4, SeekOrigin.Begin);
            // The field dump is appended only when logging is switched on. The header line above
            // is appended either way.
            if ( clsGrib2Control.GRIB2LOG_FLAG == true ) Output_Section1A_LogFile();
            return true;
        }

        /// <summary>
        /// This must follow a successful Read_Section1_A. With fields still at 0, the DateTime
        /// constructor throws, because year, month and day 0 are out of range.
        /// </summary>
        public static  void Output_Section1A_LogFile()
        {
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", Grib2Section1.DATA_1_4); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("      5    : {0}", Grib2Section1.DATA_5); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   6 --   7: {0}", Grib2Section1.DATA_6_7); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   8 --   9: {0}", Grib2Section1.DATA_8_9); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     10    : {0}", Grib2Section1.DATA_10); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     11    : {0}", Grib2Section1.DATA_11); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     12    : {0}", Grib2Section1.DATA_12); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("  13 --  14: {0}", Grib2Section1.DATA_13_14); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     15    : {0}", Grib2Section1.DATA_15); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     16    : {0}", Grib2Section1.DATA_16); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     17    : {0}", Grib2Section1.DATA_17); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     18    : {0}", Grib2Section1.DATA_18); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     19    : {0}", Grib2Section1.DATA_19); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            // This rebuilds the same base and Japan times from the stored fields. It does not
            // refresh the split DATA_JAPAN_ strings.
            DATA_BASE_TIME = new DateTime(Grib2Section1.DATA_13_14,Grib2Section1.DATA_15,Grib2Section1.DATA_16,Grib2Section1.DATA_17,Grib2Section1.DATA_18,Grib2Section1.DATA_19,DateTimeKind.Utc);
            DATA_BASE_TIMESTR=DATA_BASE_TIME.ToString("yyyy/MM/dd HH:mm:ss");
            DATA_JAPAN_TIME = DATA_BASE_TIME.AddHours(9);
            DATA_JAPAN_TIMESTR = DATA_JAPAN_TIME.ToString("yyyy/MM/dd HH:mm:ss");
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     20    : {0}", Grib2Section1.DATA_20); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("     21    : {0}", Grib2Section1.DATA_21); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
        }
    }
}
