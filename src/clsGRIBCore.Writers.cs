/*
 * Cuts a latitude/longitude window out of the decoded grid held in the shared class fields and
 * writes it out as CSV text, in one of three layouts: one grid file per call, one file per
 * latitude row that grows by one time line per call, or per-latitude files built by a helper. Each
 * writer finds the window's grid index range, refreshes a header string, and returns early when
 * aOutType is 0. Otherwise it copies the Japan-time parts from Grib2Section1 into shared fields
 * that build every directory and file name. When gSECTION4_MAXCnt exceeds 1, it also appends a
 * line to a dated list file. The START_GRIB_FLAG and START_GRIBTIME_FLAG fields decide whether a
 * call overwrites or appends, and each is cleared by the first call that reads it, so call order
 * within a run matters.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
namespace Grib2Tools
{
    /// <summary>
    /// GRIB PREP用の関数を集めたクラス
    /// </summary>
    public static partial class clsGRIBCore
    {

        #region  読み込んだデータを指定されたファイルに書き出し

        /// <summary>
        /// 指定した範囲のGRIBデータを指定されたファイル名に書出し
        /// </summary>
        /// <param name="aOutFile">書き出すファイル名</param>
        /// <param name="aIdo_Start">緯度の開始範囲</param>
        /// <param name="aKeido_Start">経度の開始範囲</param>
        /// <param name="aIdo_End">緯度の終了範囲</param>
        /// <param name="aKeido_End">経度の終了範囲</param>
        /// <param name="aSkipCnt">指定した回数分記録しない</param>
        /// <param name="aOutType">0:GRIBデータファイル,1:XY緯経度ファイル</param>
        /// <returns></returns>
        public static Int32 Write_GRIB2_DataS(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                             Int32 aSkipCnt,Int32 aOutType)
        {
            // j/k end up as the first and last latitude indexes, l/ii as the first and last
            // longitude indexes, and jj/kk as the row and column counts of the window.
            Int32 i, j, k, l, ii, jj, kk,x;
            String  aOutCSVFile = "";
            String aOutCSVPath;

            // Rejects a blank name before any shared state is touched, so a blank name leaves the
            // header string and ERROR_CODE as they were.
            if (aOutFile.Trim() == "") return -1;

            #region  緯度経度の始点終点のインデックスを求める

            try
            {

                // q's contents are never read; it only makes the foreach run gIdo_Cnt times while
                // i does the real indexing, so an index past gIdo_XYData's length throws and is
                // caught below.
                int[] q;
                q = new int[gIdo_Cnt];
                j = 0;
                i = 0;

                // Scans latitudes from index 0 while they stay at or above aIdo_Start, keeping the
                // last such index, which implies the latitudes are stored in descending order. For
                // example, with latitudes 50,49,48,47 and a start of 49.5, j is 0 (50). A start of
                // 49 gives 1. If the first latitude is already below the start, j stays 0.
                foreach (int Count in q)
                {
                    if (gIdo_XYData[i] >= aIdo_Start)
                    {
                        j = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                // k defaults to the last row. It keeps that default when even the first latitude
                // is below the end bound, because the loop then breaks at once.
                k = gIdo_Cnt - 1;
                i = 0;


                foreach (int Count in q)
                {
                    // The 1e-9 slack lets a grid latitude that differs from aIdo_End only by
                    // rounding still count as inside. With 50,49,48,47 and an end of 47.5, k is 2
                    // (48). With an end of 47, k is 3.
                    if (gIdo_XYData[i] >= aIdo_End - 0.000000001)
                    {
                        k = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                // Same pattern for longitudes, but with <=, so longitudes are expected in
                // ascending order. l is the last index at or below aKeido_Start, and it stays 0 if
                // the first longitude is already past it.
                int[] p;
                p = new int[gKeido_Cnt];
                l = 0;
                i = 0;


                foreach (int Count in p)
                {
                    if (gKeido_XYData[i] <= aKeido_Start)
                    {
                        l = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                // ii defaults to the last column, as k does for rows.
                ii = gKeido_Cnt - 1;
                i = 0;


                foreach (int Count in p)
                {
                    // The slack here is added because the comparison is <=. With longitudes
                    // 130,131,132 and an end of 131.5, ii is 1 (131).
                    if (gKeido_XYData[i] <= aKeido_End + 0.000000001)
                    {
                        ii = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                // Inclusive counts: rows j=1..k=3 give jj=3. These counts go into the CSV header
                // lines.
                jj = k - j + 1;
                kk = ii - l + 1;
            }
            catch (Exception)
            {
                // Any failure while finding the window, such as an index beyond the coordinate
                // arrays, is reported as 9080 with -1.
                ERROR_CODE = 9080;
                return -1;
            }


            #endregion

            #region  ファイル書出し用文字列作成
            // The header string is stored in a shared field before the aOutType check, so a call
            // with aOutType 0 still refreshes it for later use.
            gWRITE_DATETIME_S = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, false);
            #endregion

            // aOutType 0 stops here with success, after the window and header work, without
            // touching the disk.
            if (aOutType == 0) return 0;//GRIBデータファイル

            #region  日本時間情報を取得
            // These Japan-time parts, year, month and day, name the output directories below. They
            // are copied into shared fields that the other writers overwrite in the same way.
            gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
            gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
            gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
            gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
            gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
            gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
            gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();
            #endregion



            #region  書出しファイルの検証


            try
            {
                // The CSV goes under the output file's directory in year\month\day subfolders. Its
                // base name comes from gGrib_JAPAN_FILE_DATETIME_STR, not from aOutFile's own
                // name.
                aOutCSVPath = Get_Directory_Name(aOutFile);
                String aOutCSVNAME = Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim());

                aOutCSVPath = aOutCSVPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();

                if (Directory.Exists(aOutCSVPath) == false)
                {
                    Directory.CreateDirectory(aOutCSVPath);
                }


                // aOutCSVNAME has no extension here. One of the two branches below adds ".CSV",
                // with or without a sequence suffix.
                aOutCSVFile = aOutCSVPath.Trim() + "\\" + aOutCSVNAME.Trim();

                if (gSECTION4_MAXCnt > 1) // 追記
                {
                    // With several section-4 records, each record gets its own file numbered from
                    // aSkipCnt+1 with at least two digits: aSkipCnt 0 gives "_01.CSV" and aSkipCnt
                    // 11 gives "_12.CSV".
                    aOutCSVFile = aOutCSVFile + "_" + (aSkipCnt + 1).ToString("0#").Trim() + ".CSV";
                }
                else // 新規書出し
                {
                    aOutCSVFile = aOutCSVFile + ".CSV";
                }

            }
            catch (Exception)
            {
                // Failure to build the path or create the directory is reported as 9090.
                ERROR_CODE = 9090;
                return -1;
            }


            // aFlg is the StreamWriter append flag for the list file only. The first call while
            // START_GRIB_FLAG is true overwrites and clears the flag, so later calls, including
            // the TM and TMIDO writers that share the flag, append.
            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIB_FLAG == true)
            {
                aFlg = false;
                START_GRIB_FLAG = false;
            }

            try
            {
                // The list file is kept only when there are several section-4 records, one line
                // per record file.
                if (gSECTION4_MAXCnt > 1) // 追記
                {
                    String aOutPath = Get_Directory_Name(aOutFile);
                    String aOutNAME = Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim());


                    //書出しリストファイル

                    string aOutLISTFILE = "";


                    // The list lives in a sibling tree, year + "_LIST"\month\day, beside the CSV
                    // tree, and is named after the same Japan-time file name with "_Lists.txt".
                    aOutPath = aOutPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_LIST\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();
                    if (Directory.Exists(aOutPath) == false)
                    {
                        Directory.CreateDirectory(aOutPath);
                    }

                    aOutLISTFILE = aOutPath.Trim() + "\\" + aOutNAME.Trim() + "_Lists.txt";



                    using (StreamWriter sw = new StreamWriter(aOutLISTFILE, aFlg, Encoding.Default))
                    {
                        // Each list line holds the CSV's file name, a comma, then the date-time
                        // text and the header string built above.
                        sw.WriteLine(Get_File_Name(aOutCSVFile) + ","+gGrib_DateTime.Trim()+gWRITE_DATETIME_S.Trim());
                    }

                }



            }
            catch (Exception)
            {
                // Error 9100 is shared by all three writers that keep a list file, so it does not
                // tell which one failed.
                ERROR_CODE = 9100;
                return -1;
            }



            #endregion

            #region CSV出力
            try
            {

                // The whole grid is built in memory and written in one call, so the file is
                // replaced in full each time. aFlg does not apply to it.
                var sb = new StringBuilder();

                sb.Append(gGrib_DateTime.Trim() + gWRITE_DATETIME_S);
                sb.Append(Environment.NewLine);

                // The header gives the first latitude, its spacing and the row count, then the
                // same three values for longitude. A reader can rebuild the axes from them.
                sb.Append("初期緯度," + string.Format("{0:###0.######0}", gIdo_XYData[j]).Trim());
                sb.Append(Environment.NewLine);

                sb.Append("格子間隔," + string.Format("{0:###0.######0}", gIdo_Dt).Trim());
                sb.Append(Environment.NewLine);

                sb.Append("格子数  ," + jj.ToString().Trim());
                sb.Append(Environment.NewLine);

                sb.Append("初期経度," + string.Format("{0:###0.######0}", gKeido_XYData[l]).Trim());
                sb.Append(Environment.NewLine);

                sb.Append("格子間隔," + string.Format("{0:###0.######0}", gKeido_Dt).Trim());
                sb.Append(Environment.NewLine);

                sb.Append("格子数  ," + kk.ToString().Trim());
                sb.Append(Environment.NewLine);

                // Column-heading line: an empty first cell over the latitude column, then each
                // longitude in the window.
                for (i = l; i <= ii; i++)
                {
                    sb.Append("," + string.Format("{0:###0.######0}", gKeido_XYData[i]).Trim());
                }
                sb.Append(Environment.NewLine);





                // One line per latitude in the window, from index j to k. Each line starts with
                // its latitude, then the values for columns l to ii.
                for (i = j; i <= k; i++)
                {
                    sb.Append(string.Format("{0:###0.######0}", gIdo_XYData[i]).Trim());

                    for (x = l; x <= ii; x++)
                    {
                        // gGrib_Data is indexed [latitude, longitude], matching the loop order.
                        sb.Append("," + gGrib_Data[i, x].ToString().Trim());
                    }
                    sb.Append(Environment.NewLine);
                }




                // Encoding.Default writes with the system's default code page, so the Japanese
                // header labels depend on the machine's locale settings.
                System.IO.File.WriteAllText(aOutCSVFile, sb.ToString(), Encoding.Default);


            }
            catch (Exception)
            {
                // Any failure while building or writing the CSV is reported as 9110.
                ERROR_CODE = 9110;
                return -1;
            }


            #endregion



            // 0 means success. Every failure returns -1 with ERROR_CODE set, except a blank file
            // name, which leaves ERROR_CODE unchanged.
            return 0;


        }

        /// <summary>
        ///  指定した範囲のGRIBデータをTM日付レベル順に記録する関数
        ///  日付レベルテーブルはコールする前にセット済みであることが条件
        /// </summary>
        /// <param name="aOutFile">書き出すファイル名</param>
        /// <param name="aIdo_Start">緯度の開始範囲</param>
        /// <param name="aKeido_Start">経度の開始範囲</param>
        /// <param name="aIdo_End">緯度の終了範囲</param>
        /// <param name="aKeido_End">経度の終了範囲</param>
        /// <param name="aSkipCnt">指定した回数分記録しない</param>
        /// <param name="aOutType">0:GRIBデータファイル,1:XY緯経度ファイル</param>
        /// <returns></returns>

        public static Int32 Write_GRIB2_DataTM(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                              Int32 aSkipCnt,Int32 aOutType)
        {
            // The window indexes go into the shared GRIB2_*_IndexNo fields instead of locals,
            // because Write_GRIB2_DataTM_TIME reads them without computing its own.
            int i, j;
            String aOutCSVFile = "";

            #region  緯度経度の始点終点のインデックスを求める

            try
            {

                int[] q;
                q = new int[gIdo_Cnt];
                // Same descending-latitude scan as in Write_GRIB2_DataS. With 50,49,48,47 and a
                // start of 49.5, the start index is 0.
                GRIB2_IdoS_IndexNo = 0;
                i = 0;

                foreach (int Count in q)
                {
                    if (gIdo_XYData[i] >= aIdo_Start)
                    {
                        GRIB2_IdoS_IndexNo = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                // The end index defaults to the last row and keeps that default if the first
                // latitude is already below the end bound.
                GRIB2_IdoE_IndexNo = gIdo_Cnt - 1;
                i = 0;


                foreach (int Count in q)
                {
                    if (gIdo_XYData[i] >= aIdo_End - 0.000000001)
                    {
                        GRIB2_IdoE_IndexNo = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                int[] p;
                p = new int[gKeido_Cnt];
                // Longitude start and end use the ascending <= scan, with the 1e-9 slack on the
                // end bound.
                GRIB2_KeidoS_IndexNo = 0;
                i = 0;


                foreach (int Count in p)
                {
                    if (gKeido_XYData[i] <= aKeido_Start)
                    {
                        GRIB2_KeidoS_IndexNo = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                GRIB2_KeidoE_IndexNo = gKeido_Cnt - 1;
                i = 0;


                foreach (int Count in p)
                {
                    if (gKeido_XYData[i] <= aKeido_End + 0.000000001)
                    {
                        GRIB2_KeidoE_IndexNo = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

            }
            catch (Exception)
            {
                // Error 9120 is used only for this writer's index scan.
                ERROR_CODE = 9120;
                return -1;
            }


            #endregion

            // The blank-name check comes after the scan, so the shared index fields are updated
            // even when the call then returns -1.
            if (aOutFile.Trim() == "") return -1;

            #region  ファイル書出し用文字列作成
            // Passing true selects a different header layout from Write_GRIB2_DataS. The result
            // goes to its own shared field.
            gWRITE_DATETIME_TM = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, true);  //8byte 時刻表示/8byte
            #endregion

            // aOutType 0 returns success after updating the indexes and header, which is enough to
            // prepare for Write_GRIB2_DataTM_TIME.
            if (aOutType == 0) return 0;//GRIBデータファイル

            #region  書出しファイルの検証


            // aFlg controls both the list file and every per-latitude CSV in this call. With
            // FILE_WTITE_APPEND_FLAG set to 1, even the first call appends, so a run split over
            // time adds to the same files.
            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIB_FLAG == true)
            {
                aFlg = false;

                if (FILE_WTITE_APPEND_FLAG == 1)
                    aFlg = true;//TIME分割時は追記に指定し同一ファイルに記録
                START_GRIB_FLAG = false;
            }

            #region  日本時間情報を取得
            gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
            gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
            gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
            gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
            gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
            gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
            gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();
            #endregion


            try
            {
                // Unlike Write_GRIB2_DataS, the list line here holds only the date-time and
                // header, with no CSV name, because the CSVs are per latitude.
                if (gSECTION4_MAXCnt > 1) // 追記
                {
                    String aOutPath;
                    aOutPath = Get_Directory_Name(aOutFile);
                    String aOutNAME = Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim());

                    //書出しリストファイル

                    string aOutLISTFILE = "";
                    aOutPath = aOutPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_LIST\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();
                    if (Directory.Exists(aOutPath) == false)
                    {
                        Directory.CreateDirectory(aOutPath);
                    }

                    aOutLISTFILE = aOutPath.Trim() + "\\" + aOutNAME.Trim() + "_Lists.txt";

                    using (StreamWriter sw = new StreamWriter(aOutLISTFILE, aFlg, Encoding.Default))
                    {
                        sw.WriteLine(gGrib_DateTime.Trim() + gWRITE_DATETIME_TM.Trim());
                    }

                }
            }
            catch (Exception)
            {
                ERROR_CODE = 9100;
                return -1;
            }


            #endregion

            #region CSV出力

            StringBuilder aSB1 = new StringBuilder();
            StringBuilder aSB2 = new StringBuilder();
            StringBuilder aSB3 = new StringBuilder();

            String aOutCSVPath;
            // These CSVs go under the user path plus the year, not under aOutFile's directory.
            // This directory work is outside any try, so a failure here throws to the caller.
            aOutCSVPath = Get_UserPath() + "\\" + gGrib_DateYYYYJT.Trim();

            if (Directory.Exists(aOutCSVPath) == false)
            {
                Directory.CreateDirectory(aOutCSVPath);
            }

            aOutCSVFile = "";
            // Spaces become commas, so each space-separated part of the Japan time string fills
            // its own CSV cell at the start of the data line.
            String aFileTime = gGrib_DateTimeJT.Trim();
            aFileTime = aFileTime.Replace(" ", ",");

            try
            {



                // One file per latitude row. Each call adds one time line to every row's file, so
                // a file gathers a time series along that latitude.
                for (i = GRIB2_IdoS_IndexNo; i <= GRIB2_IdoE_IndexNo; i++)
                {


                    #region ファイル名作成
                    // Both branches build the same name: year, an underscore, then the latitude
                    // with its dot turned into an underscore. The same latitude therefore maps to
                    // the same file on every call.
                    if (gSECTION4_MAXCnt > 1)
                        aOutCSVFile = aOutCSVPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";
                    else
                        aOutCSVFile = aOutCSVPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";

                    // An existing file gets only the data line, unless this is the first write of
                    // a new run (aFlg false), which writes it anew with its two header lines.
                    if (File.Exists(aOutCSVFile) == true && aFlg == true)
                    {
                        aSB3 = new StringBuilder();
                        aSB3.Append(aFileTime);
                        for (j = GRIB2_KeidoS_IndexNo; j <= GRIB2_KeidoE_IndexNo; j++)
                        {
                            aSB3.Append("," + gGrib_Data[i, j].ToString().Trim());
                        }

                        using (StreamWriter sw = new StreamWriter(aOutCSVFile, aFlg, Encoding.Default))
                        {
                            sw.WriteLine(aSB3.ToString());
                        }

                    }
                    else
                    {



                        // First header line: the latitude repeated once per longitude column. The
                        // leading "," plus each item's own comma makes the line start with two
                        // empty cells.
                        aSB1 = new StringBuilder();
                        aSB1.Append(",");
                        for (j = GRIB2_KeidoS_IndexNo; j <= GRIB2_KeidoE_IndexNo; j++)
                        {
                            aSB1.Append("," + string.Format("{0:###0.######0}", gIdo_XYData[i]).Trim());
                        }

                        // Second header line: the longitude of each column, with the same two
                        // empty leading cells.
                        aSB2 = new StringBuilder();
                        aSB2.Append(",");
                        for (j = GRIB2_KeidoS_IndexNo; j <= GRIB2_KeidoE_IndexNo; j++)
                        {
                            aSB2.Append("," + string.Format("{0:###0.######0}", gKeido_XYData[j]).Trim());
                        }

                        // Data line: the time cells, then the values for this latitude across the
                        // longitude window.
                        aSB3 = new StringBuilder();
                        aSB3.Append(aFileTime);
                        for (j = GRIB2_KeidoS_IndexNo; j <= GRIB2_KeidoE_IndexNo; j++)
                        {
                            aSB3.Append("," + gGrib_Data[i, j].ToString().Trim());
                        }


                        // When aFlg is false, this overwrites any existing file, so the first
                        // write of a run restarts each row file with its headers. When the file is
                        // missing, it is created either way.
                        using (StreamWriter sw = new StreamWriter(aOutCSVFile, aFlg, Encoding.Default))
                        {
                            sw.WriteLine(aSB1.ToString());
                            sw.WriteLine(aSB2.ToString());
                            sw.WriteLine(aSB3.ToString());
                        }


                    }
                    // The stop flag is checked after each file, so a stop request leaves the rows
                    // done so far written and returns 0.
                    if (gEXEC_Stop_Flag == true)
                    {
                        break;
                    }
                    #endregion



                }

            }
            catch (Exception)
            {
                // Any write failure inside the loop is reported as 9160 with -1. Files already
                // written stay on disk.
                ERROR_CODE = 9160;
                return -1;
            }


            #endregion



            return 0;



        }


        /// <summary>
        /// 指定した範囲のGRIBデータをTM日付レベル順に記録する関数
        /// 日付レベルテーブルはコールする前にセット済みであることが条件
        /// </summary>
        /// <param name="aOutFile">出力ファイル名</param>
        /// <param name="aIdo_Start">開始緯度</param>
        /// <param name="aKeido_Start">開始経度</param>
        /// <param name="aIdo_End">終了緯度</param>
        /// <param name="aKeido_End">終了経度</param>
        /// <param name="aSkipCnt">間引き指定値</param>
        /// <param name="aOutType">0:GRIBデータファイル 1:XY緯経度ファイル </param>
        /// <returns></returns>
        public static Int32 Write_GRIB2_DataTM_TIME(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                              Int32 aSkipCnt, Int32 aOutType)
        {
            // aRetCode carries the helper's result out of the loop. It stays 0 when the window is
            // empty or every helper call succeeds.
            int i;
            Int32 aRetCode = 0;

            #region  緯度経度の始点終点のインデックスは求められている事が前提
            #endregion

            // The coordinate arguments and aSkipCnt are not read. The row range comes from the
            // GRIB2_*_IndexNo fields set by a previous Write_GRIB2_DataTM call.
            if (aOutFile.Trim() == "") return -1;




            // aOutType 0 returns success without using the index fields.
            if (aOutType == 0) return 0;//GRIBデータファイル

            #region  日本時間情報を取得
            gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
            gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
            gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
            gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
            gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
            gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
            gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();
            #endregion


            string aFile;
            // aFile is a year folder under aOutFile's directory, created here and passed to the
            // helper with each source file.
            aFile = Get_Directory_Name(aOutFile.Trim()) + "\\" + gGrib_DateYYYYJT.Trim();
            if (Directory.Exists(aFile) == false)
            {
                Directory.CreateDirectory(aFile);
            }


            // This is the same user-path year folder Write_GRIB2_DataTM writes into, so the paths
            // built below name the files that writer produced.
            string aUserFile = Get_UserPath() + "\\" + gGrib_DateYYYYJT.Trim();

            String aOutCSVFile = "";

            #region  書出しファイルの検証


            // This writer has its own first-call flag, START_GRIBTIME_FLAG, so its
            // overwrite/append choice is independent of START_GRIB_FLAG. Write_GRIB2_DataTMIDO
            // also consumes this flag.
            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIBTIME_FLAG == true)
            {
                aFlg = false;

                if (FILE_WTITE_APPEND_FLAG == 1)
                    aFlg = true;//TIME分割時は追記に指定し同一ファイルに記録
                START_GRIBTIME_FLAG = false;
            }






            try
            {
                #region ファイル名作成
                for (i = GRIB2_IdoS_IndexNo; i <= GRIB2_IdoE_IndexNo; i++)
                {
                    if (gSECTION4_MAXCnt > 1)
                        aOutCSVFile = aUserFile.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";
                    else
                        aOutCSVFile = aUserFile.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";
                    // The helper gets each latitude file, the target folder, a fixed string
                    // argument and the append flag. Its result decides whether the loop continues.
                    aRetCode = clsAmdHspd.MAKE_CSVTIMES_FILEs(aOutCSVFile, aFile, "19601208", aFlg);



                    // A non-zero result from the helper stops the loop, and that code is returned
                    // as is.
                    if (aRetCode != 0)
                    {
                        break;
                    }

                    if (gEXEC_Stop_Flag == true)
                    {
                        break;
                    }

                    #endregion







                }
            }






            catch (Exception)
            {
                // Exceptions return -2 with 9140, unlike the -1 of the other writers, so callers
                // can tell a thrown failure from a helper error code.
                ERROR_CODE = 9140;
                return -2;
            }

            #endregion
            // Returns 0, or the first non-zero helper code.
            return aRetCode;

        }


        /// <summary>
        ///   指定した範囲のGRIBデータをTM日付レベル順に記録する関数
        ///  日付レベルテーブルはコールする前にセット済みであることが条件
        /// </summary>
        /// <param name="aOutFile">書き出すファイル名</param>
        /// <param name="aIdo_Start">緯度の開始範囲</param>
        /// <param name="aKeido_Start">経度の開始範囲</param>
        /// <param name="aIdo_End">緯度の終了範囲</param>
        /// <param name="aKeido_End">経度の終了範囲</param>
        /// <param name="aSkipCnt">指定した回数分記録しない</param>
        /// <param name="aOutType">0:GRIBデータファイル,1:XY緯経度ファイル</param>
        /// <returns></returns>
        public static Int32 Write_GRIB2_DataTMIDO(String aOutFile, Double aIdo_Start, Double aKeido_Start, Double aIdo_End, Double aKeido_End,
                                        Int32 aSkipCnt, Int32 aOutType)
        {
            Int32 i, j, k, l, ii, x;
            String aOutCSVFile = "";

            #region  緯度経度の始点終点のインデックスを求める

            try
            {

                // Same descending-latitude and ascending-longitude scans as Write_GRIB2_DataS,
                // into locals j, k, l and ii, so the shared GRIB2_* index fields stay untouched.
                int[] q;
                q = new int[gIdo_Cnt];
                j = 0;
                i = 0;

                foreach (int Count in q)
                {
                    if (gIdo_XYData[i] >= aIdo_Start)
                    {
                        j = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                k = gIdo_Cnt - 1;
                i = 0;


                foreach (int Count in q)
                {
                    if (gIdo_XYData[i] >= aIdo_End - 0.000000001)
                    {
                        k = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                int[] p;
                p = new int[gKeido_Cnt];
                l = 0;
                i = 0;


                foreach (int Count in p)
                {
                    if (gKeido_XYData[i] <= aKeido_Start)
                    {
                        l = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

                ii = gKeido_Cnt - 1;
                i = 0;


                foreach (int Count in p)
                {
                    if (gKeido_XYData[i] <= aKeido_End + 0.000000001)
                    {
                        ii = i;
                    }
                    else
                    { break; }
                    i = i + 1;
                }

            }
            catch (Exception)
            {
                // Error 9150 is used only for this writer's index scan.
                ERROR_CODE = 9150;
                return -1;
            }


            #endregion

            // As in Write_GRIB2_DataTM, a blank name is rejected only after the scan.
            if (aOutFile.Trim() == "") return -1;

            #region  ファイル書出し用文字列作成
            // Uses the same header style as Write_GRIB2_DataTM but stores it in its own shared
            // field.
            gWRITE_DATETIME_TMIDO = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, true);  //8byte 時刻表示/8byte
            #endregion

            if (aOutType == 0) return 0;//GRIBデータファイル

            #region  書出しファイルの検証


            // aFlg here governs only the list file. The per-latitude CSVs use aFlg1, which is
            // driven by START_GRIBTIME_FLAG.
            Boolean aFlg = true;
            //2回目以降は追記,１回目は新規
            if (START_GRIB_FLAG == true)
            {
                aFlg = false;

                if (FILE_WTITE_APPEND_FLAG == 1)
                    aFlg = true;//TIME分割時は追記に指定し同一ファイルに記録
                START_GRIB_FLAG = false;
            }

            #region  日本時間情報を取得
            gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
            gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
            gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
            gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
            gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
            gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
            gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();
            #endregion


            try
            {
                // The list line has the same shape as Write_GRIB2_DataTM's, date-time plus header,
                // in the same year_LIST\month\day tree.
                if (gSECTION4_MAXCnt > 1) // 追記
                {
                    String aOutPath;
                    aOutPath = Get_Directory_Name(aOutFile);
                    String aOutNAME = Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim());

                    //書出しリストファイル

                    string aOutLISTFILE = "";
                    aOutPath = aOutPath.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_LIST\\" + gGrib_DateMMMMJT.Trim() + "\\" + gGrib_DateDDDDJT.Trim();
                    if (Directory.Exists(aOutPath) == false)
                    {
                        Directory.CreateDirectory(aOutPath);
                    }

                    aOutLISTFILE = aOutPath.Trim() + "\\" + aOutNAME.Trim() + "_Lists.txt";

                    using (StreamWriter sw = new StreamWriter(aOutLISTFILE, aFlg, Encoding.Default))
                    {
                        // Appends when aFlg is true, otherwise it starts a new list for this
                        // Japan-time file name.
                        sw.WriteLine(gGrib_DateTime.Trim() + gWRITE_DATETIME_TMIDO.Trim());
                    }

                }



            }
            catch (Exception)
            {
                ERROR_CODE = 9100;
                return -1;
            }


            #endregion

            #region CSV出力

            StringBuilder aSB1 = new StringBuilder();
            StringBuilder aSB2 = new StringBuilder();
            StringBuilder aSB3 = new StringBuilder();

            String aOutCSVPath1;

            // The per-latitude CSVs go under aOutFile's directory plus the year, not the user
            // path. These directory calls are outside any try and throw to the caller on failure.
            aOutCSVPath1 = Get_Directory_Name(aOutFile) + "\\" + gGrib_DateYYYYJT.Trim();
            if (Directory.Exists(aOutCSVPath1) == false)
            {
                Directory.CreateDirectory(aOutCSVPath1);
            }

            aOutCSVFile = "";
            // As in Write_GRIB2_DataTM, each space-separated part of the Japan time string becomes
            // its own leading cell.
            String aFileTime = gGrib_DateTimeJT.Trim();
            aFileTime = aFileTime.Replace(" ", ",");

            try
            {


                // The first call while START_GRIBTIME_FLAG is true overwrites, unless
                // FILE_WTITE_APPEND_FLAG is 1, and clears the flag. A later call to
                // Write_GRIB2_DataTM_TIME in the same run then appends.
                Boolean aFlg1 = true;
                //2回目以降は追記,１回目は新規
                if (START_GRIBTIME_FLAG == true)
                {
                    aFlg1 = false;

                    if (FILE_WTITE_APPEND_FLAG == 1)
                        aFlg1 = true;//TIME分割時は追記に指定し同一ファイルに記録
                    START_GRIBTIME_FLAG = false;
                }

                // Loops over latitude rows j to k from the local scan. Each row's file gets this
                // call's time line.
                for (i = j; i <= k; i++)
                {


                    #region ファイル名作成
                    // Both branches give year_latitude.CSV with the dot replaced by an underscore,
                    // so repeated calls reach the same file for a given row.
                    if (gSECTION4_MAXCnt > 1)
                        aOutCSVFile = aOutCSVPath1.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";
                    else
                        aOutCSVFile = aOutCSVPath1.Trim() + "\\" + gGrib_DateYYYYJT.Trim() + "_" + string.Format("{0:###0.######0}", gIdo_XYData[i]).Replace(".", "_").Trim() + ".CSV";

                    //ストリームライタが繰り返し書込みをするように処理-------------------
                    // An existing file gets only the data line, unless this is the first write of
                    // a new run (aFlg1 false); a missing one is written with its header lines.
                    Boolean aFlg2 = aFlg1 && File.Exists(aOutCSVFile);
                    if (aFlg2 == true)
                    {
                        // Data line only: the time cells, then the values for columns l to ii of
                        // this row.
                        aSB3 = new StringBuilder();
                        aSB3.Append(aFileTime);
                        for (x = l; x <= ii; x++)
                        {
                            aSB3.Append("," + gGrib_Data[i, x].ToString().Trim());
                        }
                        using (StreamWriter sw = new StreamWriter(aOutCSVFile, aFlg1, Encoding.Default))
                        {
                            sw.WriteLine(aSB3.ToString());
                        }
                    }
                    else
                    {
                        // Full write: a line repeating the row's latitude per column, a line of
                        // longitudes, each preceded by two empty cells, then the data line.
                        aSB1 = new StringBuilder();
                        aSB1.Append(",");
                        for (x = l; x <= ii; x++)
                        {
                            aSB1.Append("," + string.Format("{0:###0.######0}", gIdo_XYData[i]).Trim());
                        }

                        aSB2 = new StringBuilder();
                        aSB2.Append(",");
                        for (x = l; x <= ii; x++)
                        {
                            aSB2.Append("," + string.Format("{0:###0.######0}", gKeido_XYData[x]).Trim());
                        }

                        aSB3 = new StringBuilder();
                        aSB3.Append(aFileTime);
                        for (x = l; x <= ii; x++)
                        {
                            aSB3.Append("," + gGrib_Data[i, x].ToString().Trim());
                        }

                        // aFlg1 false overwrites an existing file. aFlg1 true with no file creates
                        // it, so headers appear exactly once at the top.
                        using (StreamWriter sw = new StreamWriter(aOutCSVFile, aFlg1, Encoding.Default))
                        {
                            sw.WriteLine(aSB1.ToString());
                            sw.WriteLine(aSB2.ToString());
                            sw.WriteLine(aSB3.ToString());
                        }
                    }

                    #endregion
                    // A stop request ends the loop after the current row's file is written. Rows
                    // already written remain, and the method returns 0.
                    if (gEXEC_Stop_Flag == true)
                    {
                        break;
                    }


                }

            }
            catch (Exception)
            {
                // Failures inside the loop share 9160 with Write_GRIB2_DataTM.
                ERROR_CODE = 9160;
                return -1;
            }


            #endregion



            // Success, including the case of a stop request part-way through the rows.
            return 0;



        }
        #endregion


    }
}
