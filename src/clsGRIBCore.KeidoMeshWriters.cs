using System;
using System.Text;
using System.IO;

namespace Grib2Tools
{
    public static partial class clsGRIBCore
    {
        #region "Writers"

        /// <summary>
        /// The per-longitude counterpart of Write_GRIB2_DataTMIDO: one file per longitude column
        /// under the directory of aOutFile\YYYY, with one line per product of that column's values
        /// from north to south. Returns -1 on failure, with ERROR_CODE 9240 for the index search,
        /// 9241 for the list file and 9242 for the CSVs.
        /// </summary>
        public static Int32 Write_GRIB2_DataTMKEIDO(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                        Int32 aSkipCnt, Int32 aOutType)
        {
            Int32 i, j, k, l, ii, x;

            try
            {
                Get_Range_IndexNo(aIdo_Start, aKeido_Start, aIdo_End, aKeido_End, out j, out k, out l, out ii);
            }
            catch (Exception)
            {
                ERROR_CODE = 9240;
                return -1;
            }

            if (aOutFile.Trim() == "") return -1;

            gWRITE_DATETIME_TMKEIDO = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, true);

            if (aOutType == 0) return 0;

            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIB_FLAG == true)
            {
                aFlg = false;

                if (FILE_WTITE_APPEND_FLAG == 1)
                    aFlg = true;
                START_GRIB_FLAG = false;
            }

            Set_JapanTime_Data();

            try
            {
                Write_List_File(aOutFile, gGrib_DateTime.Trim() + gWRITE_DATETIME_TMKEIDO.Trim(), aFlg);
            }
            catch (Exception)
            {
                ERROR_CODE = 9241;
                return -1;
            }

            try
            {
                String aOutCSVPath = Get_Directory_Name(aOutFile) + "\\" + gGrib_DateYYYYJT.Trim();
                Directory.CreateDirectory(aOutCSVPath);

                String aFileTime = gGrib_DateTimeJT.Trim().Replace(" ", ",");

                Boolean aFlg1 = true;
                //2回目以降は追記,１回目は新規
                if (START_GRIBTIME_FLAG == true)
                {
                    aFlg1 = false;

                    if (FILE_WTITE_APPEND_FLAG == 1)
                        aFlg1 = true;
                    START_GRIBTIME_FLAG = false;
                }

                for (x = l; x <= ii; x++)
                {
                    String aKeido = string.Format("{0:###0.######0}", gKeido_XYData[x]).Trim();
                    String aOutCSVFile = aOutCSVPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + aKeido.Replace(".", "_") + ".CSV";

                    // A file written anew starts with the column's longitude and the latitudes
                    // of its rows; an existing one gets the data line only.
                    Boolean aAppend = aFlg1 && File.Exists(aOutCSVFile);
                    StringBuilder aSB = new StringBuilder();
                    if (aAppend == false)
                    {
                        aSB.Append(",");
                        for (i = j; i <= k; i++)
                        {
                            aSB.Append("," + aKeido);
                        }
                        aSB.Append(Environment.NewLine);

                        aSB.Append(",");
                        for (i = j; i <= k; i++)
                        {
                            aSB.Append("," + string.Format("{0:###0.######0}", gIdo_XYData[i]).Trim());
                        }
                        aSB.Append(Environment.NewLine);
                    }

                    aSB.Append(aFileTime);
                    for (i = j; i <= k; i++)
                    {
                        aSB.Append("," + gGrib_Data[i, x].ToString().Trim());
                    }
                    aSB.Append(Environment.NewLine);

                    using (StreamWriter sw = new StreamWriter(aOutCSVFile, aAppend, Encoding.Default))
                    {
                        sw.Write(aSB.ToString());
                    }

                    if (gEXEC_Stop_Flag == true)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                ERROR_CODE = 9242;
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Writes the grid points of the range with their regional mesh codes (JIS X 0410) to one
        /// CSV under the directory of aOutFile\YYYY\MM\DD, named like the grid file of
        /// Write_GRIB2_DataS with _MESH and aMeshType added. Returns -1 on failure, with
        /// ERROR_CODE 9250 for the index search, 9251 for a mesh type other than 1, 2 or 3, 9252
        /// for the path, 9253 for the list file and 9254 for the CSV.
        /// </summary>
        public static Int32 Write_GRIB2_DataMESH(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                        Int32 aSkipCnt, Int32 aOutType, Int32 aMeshType)
        {
            Int32 i, j, k, l, ii, x;
            String aOutCSVFile;

            try
            {
                Get_Range_IndexNo(aIdo_Start, aKeido_Start, aIdo_End, aKeido_End, out j, out k, out l, out ii);
            }
            catch (Exception)
            {
                ERROR_CODE = 9250;
                return -1;
            }

            if (aOutFile.Trim() == "") return -1;

            gWRITE_DATETIME_MESH = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, false);

            if (aOutType == 0) return 0;

            if (aMeshType < 1 || aMeshType > 3)
            {
                ERROR_CODE = 9251;
                return -1;
            }

            Set_JapanTime_Data();

            try
            {
                String aOutCSVPath = Get_Directory_Name(aOutFile).Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();
                Directory.CreateDirectory(aOutCSVPath);

                aOutCSVFile = aOutCSVPath + "\\" + Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim()) + "_MESH" + aMeshType.ToString();
                if (gSECTION4_MAXCnt > 1)
                {
                    aOutCSVFile = aOutCSVFile + "_" + (aSkipCnt + 1).ToString("0#");
                }
                aOutCSVFile = aOutCSVFile + ".CSV";
            }
            catch (Exception)
            {
                ERROR_CODE = 9252;
                return -1;
            }

            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIB_FLAG == true)
            {
                aFlg = false;
                START_GRIB_FLAG = false;
            }

            try
            {
                Write_List_File(aOutFile, Get_File_Name(aOutCSVFile) + "," + gGrib_DateTime.Trim() + gWRITE_DATETIME_MESH.Trim(), aFlg);
            }
            catch (Exception)
            {
                ERROR_CODE = 9253;
                return -1;
            }

            try
            {
                var sb = new StringBuilder();
                sb.Append(gGrib_DateTime.Trim() + gWRITE_DATETIME_MESH);
                sb.Append(Environment.NewLine);

                for (i = j; i <= k; i++)
                {
                    for (x = l; x <= ii; x++)
                    {
                        sb.Append(Get_MeshCode(gIdo_XYData[i], gKeido_XYData[x], aMeshType).ToString());
                        sb.Append("," + string.Format("{0:###0.######0}", gIdo_XYData[i]).Trim());
                        sb.Append("," + string.Format("{0:###0.######0}", gKeido_XYData[x]).Trim());
                        sb.Append("," + gGrib_Data[i, x].ToString().Trim());
                        sb.Append(Environment.NewLine);
                    }
                }

                File.WriteAllText(aOutCSVFile, sb.ToString(), Encoding.Default);
            }
            catch (Exception)
            {
                ERROR_CODE = 9254;
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// The regional mesh code (JIS X 0410) of a point: the first (4 digits), second (6) or
        /// third (8) mesh for aMeshType 1, 2 or 3.
        /// </summary>
        private static long Get_MeshCode(double aIdo, double aKeido, int aMeshType)
        {
            // Y and X count third meshes (30" of latitude, 45" of longitude), so that each digit
            // comes from the same floor. The 1e-9 slack keeps a point on a mesh line in the mesh
            // north-east of it.
            long Y = (long)Math.Floor(aIdo * 120.0 + 0.000000001);
            long X = (long)Math.Floor(aKeido * 80.0 + 0.000000001);

            long wCode = (Y / 80) * 100 + (X / 80 - 100);
            if (aMeshType >= 2) wCode = wCode * 100 + ((Y % 80) / 10) * 10 + (X % 80) / 10;
            if (aMeshType >= 3) wCode = wCode * 100 + (Y % 10) * 10 + (X % 10);
            return wCode;
        }

        /// <summary>
        /// Writes the whole grid in memory to aOutFile: gGrib_DateTime and the header string, then
        /// one line of values per latitude row, north to south. It runs on its own thread, so a
        /// failure only sets ERROR_CODE 9260.
        /// </summary>
        public static void Write_GRIB2_Data(String aOutFile)
        {
            try
            {
                var sb = new StringBuilder();
                sb.Append(gGrib_DateTime.Trim() + gWRITE_DATETIME_A);
                sb.Append(Environment.NewLine);

                for (int i = 0; i < gIdo_Cnt; i++)
                {
                    for (int j = 0; j < gKeido_Cnt; j++)
                    {
                        if (j > 0) sb.Append(",");
                        sb.Append(gGrib_Data[i, j].ToString().Trim());
                    }
                    sb.Append(Environment.NewLine);
                }

                File.WriteAllText(aOutFile, sb.ToString(), Encoding.Default);
            }
            catch (Exception)
            {
                ERROR_CODE = 9260;
            }
        }

        /// <summary>
        /// Writes the grid CSV with the values that Core_FileWrite_GRIB_Data set.
        /// </summary>
        public static int FileWrite_GRIB_DataCore()
        {
            return Write_GRIB2_DataS(FileWrite_GRIB_Data_OutFileName, FileWrite_GRIB_Data_Ido_Start, FileWrite_GRIB_Data_Keido_Start,
                                     FileWrite_GRIB_Data_Ido_End, FileWrite_GRIB_Data_Keido_End, FileWrite_GRIB_Data_SkipCnt, 1);
        }

        /// <summary>
        /// The index search of Write_GRIB2_DataS: rows j to k run from aIdo_Start south to
        /// aIdo_End, columns l to ii from aKeido_Start east to aKeido_End, each end with the 1e-9
        /// slack.
        /// </summary>
        private static void Get_Range_IndexNo(double aIdo_Start, double aKeido_Start, double aIdo_End, double aKeido_End,
                                              out int j, out int k, out int l, out int ii)
        {
            j = 0;
            k = gIdo_Cnt - 1;
            l = 0;
            ii = gKeido_Cnt - 1;
            for (int i = 0; i < gIdo_Cnt && gIdo_XYData[i] >= aIdo_Start; i++) j = i;
            for (int i = 0; i < gIdo_Cnt && gIdo_XYData[i] >= aIdo_End - 0.000000001; i++) k = i;
            for (int i = 0; i < gKeido_Cnt && gKeido_XYData[i] <= aKeido_Start; i++) l = i;
            for (int i = 0; i < gKeido_Cnt && gKeido_XYData[i] <= aKeido_End + 0.000000001; i++) ii = i;
        }

        /// <summary>
        /// Copies the Japan-time strings of section 1 into the globals.
        /// </summary>
        private static void Set_JapanTime_Data()
        {
            gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
            gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
            gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
            gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
            gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
            gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
            gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();
        }

        /// <summary>
        /// When the file holds more than one product, writes aLine to the list file
        /// YYYY_LIST\MM\DD\(file stamp)_Lists.txt beside aOutFile.
        /// </summary>
        private static void Write_List_File(String aOutFile, String aLine, Boolean aAppend)
        {
            if (gSECTION4_MAXCnt <= 1) return;

            String aOutPath = Get_Directory_Name(aOutFile).Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_LIST\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();
            Directory.CreateDirectory(aOutPath);

            String aOutLISTFILE = aOutPath + "\\" + Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim()) + "_Lists.txt";
            using (StreamWriter sw = new StreamWriter(aOutLISTFILE, aAppend, Encoding.Default))
            {
                sw.WriteLine(aLine);
            }
        }

        #endregion
    }
}
