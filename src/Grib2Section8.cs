/*
 * Finds the four-byte '7777' end marker of a GRIB2 stream. Read_Section8 dispatches on
 * clsGribDataType.SECTION8_CASE, where only "A" is handled. Read_Section8_A reads one byte at a
 * time from the current position, counting consecutive '7' bytes, and when the count reaches four
 * it sets DATA_1_4 to 7777 and logs it. The static length field keeps adding up the bytes read
 * across calls.
 */
using System;
using System.IO;

namespace Grib2Tools {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Grib2Section8 {
        // INITIAL VALUES
        public static int DEF_SECTION = 8;
        public static int ERROR_CODE = 0;

        // VALUES
        public static int DATA_1_4;

        // GLOBAL
        private static int length = 0;

        // ---------------------------------------------------------------------------
        public static bool Read_Section8(FileStream raf) {
            // Check SECTION8_CASE
            bool result = false;
            switch (clsGribDataType.SECTION8_CASE) {
                case "A":
                    result = Read_Section8_A(raf);
                    break;

                default:
                    // Any other case returns false without reading the stream.
                    clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ] CASE ERROR :" + clsGribDataType.SECTION8_CASE);
                    clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                    break;
            }

            return result;
        }

        // ---------------------------------------------------------------------------
        public static bool Read_Section8_A(FileStream raf) {
            bool result = false;

            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ]");
            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

            int count = 0;           
            while (raf.Position < raf.Length) {
                // ReadByte returns -1 only at end of stream, which the loop condition already
                // excludes, so temp holds a byte, 0-255.
                int temp = raf.ReadByte(); length++;
                // A non-'7' byte resets the run, so only four adjacent '7' bytes match; for
                // example, "77x7777" reaches four only at its last byte.
                if (temp == '7')
                    count++;
                else
                    count = 0;

                if (count == 4) {

                    DATA_1_4 = 7777;
                    clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", DATA_1_4);
                    clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

                    result = true;
                    // The stream is left just past the marker; reaching the end first returns
                    // false.
                    break;
                }
            }

            return result;
        }

    }

}
