/*
 * Reads the 16-octet indicator section that opens a GRIB2 message into static fields, then checks
 * the "GRIB" marker and edition 2. Read_Section0 chooses a reader by
 * clsGribDataType.SECTION0_CASE. Only case "A" is handled; any other case is logged and gives
 * false. The fields are static and every call overwrites them, so they always describe the last
 * message header read.
 */
using System;
using System.IO;
using System.Text;

namespace Grib2Tools
{
    /// <summary>
    /// Section 0 (indicator section): 16 octets, "GRIB", the discipline, the edition number and
    /// the total length of the message.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section0
    {
        /// <summary>
        /// Only a failed check sets this. Nothing here resets it, so after a later success it still
        /// holds the earlier code.
        /// </summary>
        public static int ERROR_CODE = 0;

        public static string DATA_1_4 = "";
        public static int DATA_5_6;
        public static int DATA_7;
        public static int DATA_8;
        public static long DATA_9_16;

        public static bool Read_Section0(FileStream raf)
        {
            bool ret = false;
            switch (clsGribDataType.SECTION0_CASE)
            {
                case "A":
                    ret = Read_Section0_A(raf);
                    break;
                default:
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 0 ] CASE ERROR :" + clsGribDataType.SECTION0_CASE); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Reads the 16 octets. Returns false unless they start with "GRIB" (ERROR_CODE -9910) and
        /// the edition is 2 (ERROR_CODE -9911).
        /// </summary>
        public static bool Read_Section0_A(FileStream raf)
        {
            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 0 ]"); clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            byte[] wGrib = new byte[4];
            raf.Read(wGrib, 0, 4);
            DATA_1_4 = Encoding.ASCII.GetString(wGrib);
            DATA_5_6 = GribNumbers.int2(raf);
            DATA_7 = GribNumbers.int1(raf);
            DATA_8 = GribNumbers.int1(raf);
            // Octets 9 to 16 are read as two 4-octet numbers. The first is shifted into the high
            // 32 bits, and the second is cast to uint so that its top bit cannot sign-extend over
            // the high half.
            DATA_9_16 = ((long)GribNumbers.int4(raf) << 32) | (uint)GribNumbers.int4(raf);
            // The log is written before validation, so a header that fails the checks is still
            // logged. All 16 octets have been consumed either way.
            if (clsGrib2Control.GRIB2LOG_FLAG == true) Output_Section0A_LogFile();

            // The marker is checked before the edition, so a file that is not GRIB at all reports
            // -9910 even if octet 8 happens to differ from 2.
            if (DATA_1_4 != "GRIB")
            {
                ERROR_CODE = -9910;
                return false;
            }
            if (DATA_8 != 2)
            {
                ERROR_CODE = -9911;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the static fields only, so it is meaningful only after Read_Section0_A has filled
        /// them.
        /// </summary>
        public static void Output_Section0A_LogFile()
        {
            clsGrib2Control.Append_LogData("   1 --   4", DATA_1_4);
            clsGrib2Control.Append_LogData("   5 --   6", DATA_5_6);
            clsGrib2Control.Append_LogData("      7    ", DATA_7);
            clsGrib2Control.Append_LogData("      8    ", DATA_8);
            clsGrib2Control.Append_LogData("   9 --  16", DATA_9_16);
        }
    }
}
