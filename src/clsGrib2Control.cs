using System;
using System.IO;
using System.Text;

namespace Grib2Tools
{
    /// <summary>
    /// Opens and closes the GRIB2 file that the readers walk, and holds the log they write.
    /// </summary>
    public class clsGrib2Control
    {
        public static StringBuilder GRIB2LOG_DATA = new StringBuilder();
        public static bool GRIB2LOG_FLAG = false;

        public static FileStream raf = null;
        public static int SECTION4_COUNTS = 0;

        /// <summary>
        /// Opens aFile and checks its section 0. Returns true for "GRIB" edition 2, with the
        /// stream back at 0; false otherwise, leaving the file open for the caller to close.
        /// </summary>
        public static bool GRIB2_Initialize(string aFile)
        {
            GRIB2_CloseFile();
            try
            {
                raf = new FileStream(aFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                return false;
            }

            byte[] wSection0 = new byte[16];
            int wLength = raf.Read(wSection0, 0, 16);
            raf.Seek(0, SeekOrigin.Begin);
            if (wLength < 16) return false;

            clsGribDataType.GRIB_DATATYPE_NUMBER = wSection0[7];
            return Encoding.ASCII.GetString(wSection0, 0, 4) == "GRIB" && wSection0[7] == 2;
        }

        public static void GRIB2_CloseFile()
        {
            if (raf != null)
            {
                raf.Close();
                raf = null;
            }
        }

        /// <summary>
        /// Appends one field to the log, labelled with its octets as in Output_Section1A_LogFile.
        /// </summary>
        public static void Append_LogData(string aOctets, object aValue)
        {
            GRIB2LOG_DATA.AppendFormat("{0}: {1}", aOctets, aValue); GRIB2LOG_DATA.Append(Environment.NewLine);
        }
    }
}
