/*
 * Declares the static state shared by the parts of the partial class clsGRIBCore, plus an
 * exception type and thin path helpers. Each Read_GRIB2_DataFile*Core method has its own group of
 * Core_ input fields, which the caller must set before calling. The grid fields are filled when a
 * product's grid is taken and are read by the conversion and writers. Everything is static, so two
 * reads running at once would overwrite each other's inputs and grid.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Grib2Tools
{
    /// <summary>
    /// The exception type that RunParallelGRIBCore reports as a known failure.
    /// </summary>
    public class ParallelForExampleException : Exception
    {
    }

    /// <summary>
    /// The shared state of clsGRIBCore: the readers' inputs, the grid in memory, the time and
    /// header strings, and the path helpers.
    /// </summary>
    public static partial class clsGRIBCore
    {
        #region "State"

        /// <summary>
        /// Failing methods return -1 and put a code here (the tests check 9200, 9211, 9212, 9220
        /// and 9230). The tests reset it by hand, so read it only after a -1 return.
        /// </summary>
        public static int ERROR_CODE = 0;

        // Inputs of Read_GRIB2_DataFileTMCore
        public static string Core_Read_GRIB2_DataFileTM_InFileCore = "";
        public static string Core_Read_GRIB2_DataFileTM_OutFileCore = "";
        /// <summary>
        /// A skip count beyond the last product is allowed: the reader still walks the file and
        /// returns 0, as the tests show with 9999.
        /// </summary>
        public static int Core_Read_GRIB2_DataFileTM_SkipCntCore = 0;
        public static int Core_Read_GRIB2_DataFileTM_InfoFlagCore = 0;
        public static double Core_Read_GRIB2_DataFileTM_Ido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTM_Keido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTM_Ido_End = 0;
        public static double Core_Read_GRIB2_DataFileTM_Keido_End = 0;

        // Inputs of Read_GRIB2_DataFileTMIDOCore
        public static string Core_Read_GRIB2_DataFileTMIDO_InFileCore = "";
        public static string Core_Read_GRIB2_DataFileTMIDO_OutFileCore = "";
        public static int Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = 0;
        public static int Core_Read_GRIB2_DataFileTMIDO_InfoFlagCore = 0;
        public static double Core_Read_GRIB2_DataFileTMIDO_Ido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTMIDO_Keido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTMIDO_Ido_End = 0;
        public static double Core_Read_GRIB2_DataFileTMIDO_Keido_End = 0;

        // Inputs of Read_GRIB2_DataFileTMKEIDOCore
        public static string Core_Read_GRIB2_DataFileTMKEIDO_InFileCore = "";
        public static string Core_Read_GRIB2_DataFileTMKEIDO_OutFileCore = "";
        public static int Core_Read_GRIB2_DataFileTMKEIDO_SkipCntCore = 0;
        public static int Core_Read_GRIB2_DataFileTMKEIDO_InfoFlagCore = 0;
        public static double Core_Read_GRIB2_DataFileTMKEIDO_Ido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTMKEIDO_Keido_Start = 0;
        public static double Core_Read_GRIB2_DataFileTMKEIDO_Ido_End = 0;
        public static double Core_Read_GRIB2_DataFileTMKEIDO_Keido_End = 0;

        // Inputs of Read_GRIB2_DataFileMESHCore
        public static string Core_Read_GRIB2_DataFileMESH_InFileCore = "";
        public static string Core_Read_GRIB2_DataFileMESH_OutFileCore = "";
        public static int Core_Read_GRIB2_DataFileMESH_SkipCntCore = 0;
        public static int Core_Read_GRIB2_DataFileMESH_InfoFlagCore = 0;
        public static double Core_Read_GRIB2_DataFileMESH_Ido_Start = 0;
        public static double Core_Read_GRIB2_DataFileMESH_Keido_Start = 0;
        public static double Core_Read_GRIB2_DataFileMESH_Ido_End = 0;
        public static double Core_Read_GRIB2_DataFileMESH_Keido_End = 0;
        public static int Core_Read_GRIB2_DataFileMESH_MeshType = 0;

        // The grid in memory: latitude rows run north to south, longitude columns west to east.
        public static int gIdo_Cnt = 0;
        public static int gKeido_Cnt = 0;
        /// <summary>
        /// One value per row, from gIdo_Start stepping by gIdo_Dt toward gIdo_End. The southern
        /// test grid gives 11 entries from -10.5 down to -11.5.
        /// </summary>
        public static double[] gIdo_XYData;
        /// <summary>
        /// One value per column. The southern test grid gives -20 and -19.75.
        /// </summary>
        public static double[] gKeido_XYData;
        public static double gIdo_Start = 0;
        public static double gIdo_End = 0;
        public static double gKeido_Start = 0;
        public static double gKeido_End = 0;
        /// <summary>
        /// Kept as positive magnitudes (0.1 and 0.25 in the tests), even when the axis values
        /// descend.
        /// </summary>
        public static double gIdo_Dt = 0;
        public static double gKeido_Dt = 0;
        /// <summary>
        /// The conversion refuses with 9220 when the decoded values are null or their count differs
        /// from gIdo_Cnt * gKeido_Cnt.
        /// </summary>
        public static double[,] gGrib_Data;
        public static int GRIB2_IdoS_IndexNo = 0;
        public static int GRIB2_IdoE_IndexNo = 0;
        public static int GRIB2_KeidoS_IndexNo = 0;
        public static int GRIB2_KeidoE_IndexNo = 0;

        // Time strings
        public static string gGrib_DateTime = "";
        /// <summary>
        /// The base time in Japan time as "yyyyMMddHHmmss", without the forecast added.
        /// </summary>
        public static string gGrib_JAPAN_FILE_DATETIME_STR = "";
        public static string gGrib_DateTimeJT = "";
        public static string gGrib_DateYYYYJT = "";
        public static string gGrib_DateMMMMJT = "";
        public static string gGrib_DateDDDDJT = "";
        public static string gGrib_DateHHHHJT = "";
        public static string gGrib_DatemmmmJT = "";
        public static string gGrib_DateSSSSJT = "";
        /// <summary>
        /// Starts empty. Make_Time_Data writes the valid time at index SECTION4_COUNTS - 1 of the
        /// table it is given by reference.
        /// </summary>
        public static DateTime[] gGRIB_TimeTable = new DateTime[0];

        // Header strings written after the date on the CSV's first line and in the list files
        public static string gWRITE_DATETIME_A = "";
        public static string gWRITE_DATETIME_S = "";
        public static string gWRITE_DATETIME_TM = "";
        public static string gWRITE_DATETIME_TMIDO = "";
        public static string gWRITE_DATETIME_TMKEIDO = "";
        public static string gWRITE_DATETIME_MESH = "";

        // Set by the caller or kept between calls
        public static bool START_GRIB_FLAG = false;
        public static bool START_GRIBTIME_FLAG = false;
        public static bool gEXEC_Stop_Flag = false;
        public static int FILE_WTITE_APPEND_FLAG = 0;
        /// <summary>
        /// After counting, this equals the number of section 4s found: 4 for the two-message test
        /// file.
        /// </summary>
        public static int gSECTION4_MAXCnt = 0;
        /// <summary>
        /// Chooses the product whose grid FileRead_GRIB2_HeaderDataCore takes. In the tests -1
        /// gives the first product and 1 the third, so product SkipCnt + 2 counted from one; past
        /// the last product it fails with 9211.
        /// </summary>
        public static int Core_FileRead_GRIB2_HeaderData_SkipCnt = 0;
        /// <summary>
        /// Counts section 4s across every message in the file, not only the first message.
        /// </summary>
        public static int Core_Count_GRIB_HeaderData_GribSectionCnt = 0;

        // Inputs of Core_FileWrite_GRIB_Data
        public static string FileWrite_GRIB_Data_OutFileName = "";
        public static double FileWrite_GRIB_Data_Ido_Start = 0;
        public static double FileWrite_GRIB_Data_Keido_Start = 0;
        public static double FileWrite_GRIB_Data_Ido_End = 0;
        public static double FileWrite_GRIB_Data_Keido_End = 0;
        public static int FileWrite_GRIB_Data_SkipCnt = 0;

        #endregion

        #region "Path"

        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string Get_AppPath_Master()
        {
            return Application.StartupPath;
        }

        /// <summary>
        /// The per-user data folder, under which Write_GRIB2_DataTM keeps its per-latitude files.
        /// </summary>
        public static string Get_UserPath()
        {
            // Write_GRIB2_DataTM places its per-latitude files under this per-user folder.
            return Application.LocalUserAppDataPath;
        }

        public static string Get_Directory_Name(string aFile)
        {
            // Returns an empty string for a bare file name, and null for a root path or null
            // input.
            return Path.GetDirectoryName(aFile);
        }

        public static string Get_File_Name(string aFile)
        {
            return Path.GetFileName(aFile);
        }

        public static string Get_File_Name_Without(string aFile)
        {
            // Strips only the last extension, so "a.b.csv" gives "a.b".
            return Path.GetFileNameWithoutExtension(aFile);
        }

        #endregion
    }
}
