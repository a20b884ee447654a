using System;
using System.IO;

namespace Grib2Tools
{
    public static partial class clsGRIBCore
    {
        #region "From a product to the grid in memory"

        /// <summary>
        /// Counts the section 4 blocks (products) of the open file over all its messages, sets
        /// Core_Count_GRIB_HeaderData_GribSectionCnt and gSECTION4_MAXCnt, and makes SELECT_OUT
        /// one entry per product, all 0. Returns 0; -1 with ERROR_CODE 9200 when no file is open
        /// and 9201 when the sections can't be walked.
        /// </summary>
        public static int Count_GRIB_HeaderDataCore()
        {
            if (clsGrib2Control.raf == null)
            {
                ERROR_CODE = 9200;
                return -1;
            }
            long wSec3Pos = -1;
            int wCount = Walk_GRIB2_Sections(-1, ref wSec3Pos);
            if (wCount < 0)
            {
                ERROR_CODE = 9201;
                return -1;
            }
            Core_Count_GRIB_HeaderData_GribSectionCnt = wCount;
            gSECTION4_MAXCnt = wCount;
            clsParameterCategorys.SELECT_OUT = new int[wCount];
            return 0;
        }

        /// <summary>
        /// Walks the open file by its section lengths and returns the number of section 4 blocks
        /// up to and including product aProductNo (zero-based), or in the whole file when it has
        /// no such product; -1 when a section is broken. aSec3Pos is the last section 3 met. The stream
        /// is left where it was.
        /// </summary>
        private static int Walk_GRIB2_Sections(int aProductNo, ref long aSec3Pos)
        {
            FileStream raf = clsGrib2Control.raf;
            long wSavePos = raf.Position;
            long wPos = 0;
            int wCount = 0;
            try
            {
                while (wPos < raf.Length)
                {
                    raf.Seek(wPos, SeekOrigin.Begin);
                    int wLength = GribNumbers.int4(raf);
                    if (wLength == 1196575042) // "GRIB": section 0
                    {
                        wPos += 16;
                        continue;
                    }
                    if (wLength == 926365495) // "7777": section 8
                    {
                        wPos += 4;
                        continue;
                    }
                    int wNumber = GribNumbers.int1(raf);
                    if (wLength < 5 || wNumber < 1 || wNumber > 7) return -1;
                    if (wNumber == 3) aSec3Pos = wPos;
                    if (wNumber == 4)
                    {
                        wCount += 1;
                        if (wCount == aProductNo + 1) break;
                    }
                    wPos += wLength;
                }
            }
            finally
            {
                raf.Seek(wSavePos, SeekOrigin.Begin);
            }
            return wCount;
        }

        /// <summary>
        /// Sets the grid globals from the section 3 that applies to product number
        /// Core_FileRead_GRIB2_HeaderData_SkipCnt + 1 (zero-based) of the open file. Returns 0; -1
        /// with ERROR_CODE 9210 when no file is open, 9211 when there is no such product and 9212
        /// when its grid is not template 3.0.
        /// </summary>
        public static int FileRead_GRIB2_HeaderDataCore()
        {
            if (clsGrib2Control.raf == null)
            {
                ERROR_CODE = 9210;
                return -1;
            }
            int wProductNo = Core_FileRead_GRIB2_HeaderData_SkipCnt + 1;
            long wSec3Pos = -1;
            if (wProductNo < 0 || Walk_GRIB2_Sections(wProductNo, ref wSec3Pos) != wProductNo + 1 || wSec3Pos < 0)
            {
                ERROR_CODE = 9211;
                return -1;
            }

            long wSavePos = clsGrib2Control.raf.Position;
            clsGrib2Control.raf.Seek(wSec3Pos, SeekOrigin.Begin);
            bool wResult = Grib2Section3.Read_Section3(clsGrib2Control.raf);
            clsGrib2Control.raf.Seek(wSavePos, SeekOrigin.Begin);
            if (wResult == false || Grib2Section3.DATA_13_14 != 0)
            {
                ERROR_CODE = 9212;
                return -1;
            }

            // Angles are in millionths of a degree; each axis point is computed from them so that
            // no rounding builds up along the axis.
            gKeido_Cnt = Grib2Section3.DATA_31_34;
            gIdo_Cnt = Grib2Section3.DATA_35_38;
            gIdo_Start = Grib2Section3.DATA_47_50 / 1000000.0;
            gIdo_End = Grib2Section3.DATA_56_59 / 1000000.0;
            gKeido_Start = Grib2Section3.DATA_51_54 / 1000000.0;
            gKeido_End = Grib2Section3.DATA_60_63 / 1000000.0;
            gIdo_Dt = Grib2Section3.DATA_68_71 / 1000000.0;
            gKeido_Dt = Grib2Section3.DATA_64_67 / 1000000.0;

            gIdo_XYData = new double[gIdo_Cnt];
            for (int i = 0; i < gIdo_Cnt; i++)
            {
                gIdo_XYData[i] = (Grib2Section3.DATA_47_50 - (long)i * Grib2Section3.DATA_68_71) / 1000000.0;
            }
            gKeido_XYData = new double[gKeido_Cnt];
            for (int j = 0; j < gKeido_Cnt; j++)
            {
                gKeido_XYData[j] = (Grib2Section3.DATA_51_54 + (long)j * Grib2Section3.DATA_64_67) / 1000000.0;
            }
            return 0;
        }

        /// <summary>
        /// Puts the values that section 7 unpacked into gGrib_Data[row, column], rows from north
        /// to south and columns from west to east. Returns 0; -1 with ERROR_CODE 9220 when no
        /// values were unpacked or they don't fill the grid.
        /// </summary>
        public static int Write_GRIB2_Convert_DataCore2()
        {
            double[] wValues = Grib2Section7.DATA_VALUES;
            if (wValues == null || wValues.Length != gIdo_Cnt * gKeido_Cnt)
            {
                ERROR_CODE = 9220;
                return -1;
            }
            gGrib_Data = new double[gIdo_Cnt, gKeido_Cnt];
            for (int i = 0; i < gIdo_Cnt; i++)
            {
                for (int j = 0; j < gKeido_Cnt; j++)
                {
                    gGrib_Data[i, j] = wValues[i * gKeido_Cnt + j];
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets gGrib_DateTime to the product's valid time (section 1's Japan reference time plus
        /// section 4's forecast time), gGrib_JAPAN_FILE_DATETIME_STR to the Japan
        /// reference time, and stores the valid time in aTimeTable at the product's index.
        /// Returns 0; -1 with ERROR_CODE 9230 for a unit of time other than minute, hour or day.
        /// </summary>
        public static int Make_Time_Data(ref DateTime[] aTimeTable)
        {
            DateTime wValidTime;
            switch (Grib2Section4.DATA_18)
            {
                case 0:
                    wValidTime = Grib2Section1.DATA_JAPAN_TIME.AddMinutes(Grib2Section4.DATA_19_22);
                    break;
                case 1:
                    wValidTime = Grib2Section1.DATA_JAPAN_TIME.AddHours(Grib2Section4.DATA_19_22);
                    break;
                case 2:
                    wValidTime = Grib2Section1.DATA_JAPAN_TIME.AddDays(Grib2Section4.DATA_19_22);
                    break;
                default:
                    ERROR_CODE = 9230;
                    return -1;
            }
            gGrib_DateTime = wValidTime.ToString("yyyy/MM/dd HH:mm:ss");
            gGrib_JAPAN_FILE_DATETIME_STR = Grib2Section1.DATA_JAPAN_TIME.ToString("yyyyMMddHHmmss");

            int wIndex = clsGrib2Control.SECTION4_COUNTS - 1;
            if (aTimeTable == null || aTimeTable.Length <= wIndex)
            {
                Array.Resize(ref aTimeTable, wIndex + 1);
            }
            aTimeTable[wIndex] = wValidTime;
            return 0;
        }

        /// <summary>
        /// The text after gGrib_DateTime on a CSV's first line: for GRIB2 (aDataType 2) the
        /// discipline, parameter category and number, type and scaled value of the first fixed
        /// surface, and with aTimeFlag the forecast time; empty for any other data type.
        /// </summary>
        public static string GET_Headers_StringData(int aDataType, bool aTimeFlag)
        {
            if (aDataType != 2) return "";
            string wHeader = "," + Grib2Section0.DATA_7 + "," + Grib2Section4.DATA_10 + "," + Grib2Section4.DATA_11
                           + "," + Grib2Section4.DATA_23 + "," + Grib2Section4.DATA_25_28;
            if (aTimeFlag == true) wHeader += "," + Grib2Section4.DATA_19_22;
            return wHeader;
        }

        #endregion
    }
}
