/*
 * Converts a GRIB2 file, or a CSV input, into clipped output through two static readers that take
 * their inputs from static Core_* fields and differ in the writer they call and in what follows
 * the record loop. For CSV input they map latitude and longitude bounds to grid indices in the
 * shared GRIB2_*_IndexNo fields and write the grid once as record 0. For GRIB2 input they walk
 * clsGrib2Control.raf section by section, using the section 8 marker or the next section number to
 * decide whether the next product starts a new message or repeats sections inside the current one.
 * Each product picked by clsParameterCategorys.SELECT_OUT (only while GRIB2LOG_FLAG is false) gets
 * time data, a header read, a conversion and a write. Failures come back as return codes, with
 * ERROR_CODE set for the index search and for exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Grib2Tools
{
    // GRIB2処理を行っています
    public static partial class clsGRIBCore
    {

        #region "GRIB2 DataFile Read"

        /// <summary>
        /// Reads one input file and writes the clipped grid through Write_GRIB2_DataTM, then writes
        /// the forecast time data through Write_GRIB2_DataTM_TIME. All inputs come from the
        /// Core_Read_GRIB2_DataFileTM_* fields, which must be set before the call. It returns 0 on
        /// success. It returns -1 when the CSV index search fails (ERROR_CODE 9120), when a CSV
        /// write fails (the writer's ERROR_CODE) or when Make_Time_Data fails. It returns -2 when
        /// the header read fails, and -9999 when the GRIB2 branch throws (ERROR_CODE 9030).
        /// </summary>
        public static int Read_GRIB2_DataFileTMCore()
        {

            // Every input is copied from a static Core_Read_GRIB2_DataFileTM_* field, so a caller
            // sets those fields first; the locals can then be changed below without touching the
            // fields.
            string InFile = Core_Read_GRIB2_DataFileTM_InFileCore;
            string outFile = Core_Read_GRIB2_DataFileTM_OutFileCore;
            int SkipCnt = Core_Read_GRIB2_DataFileTM_SkipCntCore;
            double Ido_Start = Core_Read_GRIB2_DataFileTM_Ido_Start;
            double Keido_Start = Core_Read_GRIB2_DataFileTM_Keido_Start;
            double Ido_End = Core_Read_GRIB2_DataFileTM_Ido_End;
            double Keido_End = Core_Read_GRIB2_DataFileTM_Keido_End;
            // flagSelectRecordOut starts at 1, so the CSV branch always writes with output
            // selected; in the GRIB2 loop it is reset on every pass from the selection table.
            int flagSelectRecordOut = 1;


            // The input type is chosen only from the name: ".CSV" or ".csv" found after the first
            // character takes the CSV branch, so "a.csv.bak" counts as CSV, while ".Csv" or any
            // other name is read as GRIB2. IndexOf(string) is a case-sensitive, culture-sensitive
            // search.
            if ((InFile.IndexOf(".CSV") > 0) || (InFile.IndexOf(".csv") > 0))
            {
                // A start and end both equal to 0 means "no clip", and the whole grid range in
                // gIdo_Start/gIdo_End is used instead, by the index scan as well. The same rule
                // applies to longitude.
                if ((Ido_Start == 0) && (Ido_End == 0))
                {
                    Ido_Start = gIdo_Start;
                    Ido_End = gIdo_End;
                }
                if ((Keido_Start == 0) && (Keido_End == 0))
                {
                    Keido_Start = gKeido_Start;
                    Keido_End = gKeido_End;
                }
                // Any exception in the four scans, such as gIdo_XYData or gKeido_XYData holding
                // fewer values than gIdo_Cnt or gKeido_Cnt, lands in the catch and yields -1 with
                // ERROR_CODE 9120.
                try
                {
                    // a_ido is never read; its length gIdo_Cnt only sets how many times each
                    // latitude loop can run, and ii is the real index into gIdo_XYData.
                    int[] a_ido = new int[gIdo_Cnt];
                    int ii = 0;
                    GRIB2_IdoS_IndexNo = 0;
                    // Idoのスタート
                    // Latitudes in gIdo_XYData are walked from index 0 while they stay at or above
                    // Ido_Start, so the grid is taken to run from north to south. The start index
                    // ends as the last point not south of Ido_Start. For example, with latitudes
                    // 45, 44, 43 and Ido_Start 44, the index is 1. If the first latitude is
                    // already below Ido_Start, the index stays 0.
                    foreach (int idoS in a_ido)
                    {
                        if (gIdo_XYData[ii] >= Ido_Start)
                        {
                            GRIB2_IdoS_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Idoの終了
                    GRIB2_IdoE_IndexNo = (gIdo_Cnt - 1);
                    ii = 0;
                    // The end index is the last point whose latitude is at or above Ido_End minus
                    // 1e-9, so a grid value a hair below the bound through floating-point error
                    // still counts. With latitudes 45, 44, 43 and Ido_End 43 it ends at 2. The
                    // default gIdo_Cnt - 1 set above stays if the first point already fails the
                    // test.
                    foreach (int idoE in a_ido)
                    {
                        if (gIdo_XYData[ii] >= (Ido_End - 0.000000001))
                        {
                            GRIB2_IdoE_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Keidoのスタート
                    int[] a_keido = new int[gKeido_Cnt];
                    // Longitudes are walked from index 0 while they stay at or below Keido_Start,
                    // so they are taken to rise eastward; the start index is the last such point.
                    // With longitudes 130, 131, 132 and Keido_Start 131.5 it is 1, and it stays 0
                    // if the first longitude is already east of the bound.
                    GRIB2_KeidoS_IndexNo = 0;
                    ii = 0;
                    foreach (int keidoS in a_keido)
                    {
                        if (gKeido_XYData[ii] <= Keido_Start)
                        {
                            GRIB2_KeidoS_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Keidoの終了
                    GRIB2_KeidoE_IndexNo = (gKeido_Cnt - 1);
                    ii = 0;
                    // The end test adds 1e-9 to Keido_End, so a point equal to the bound up to
                    // rounding is kept. With 130, 131, 132 and Keido_End 132 the index is 2; as
                    // with latitude, gKeido_Cnt - 1 is kept if the first point already fails.
                    foreach (int keidoE in a_keido)
                    {
                        if (gKeido_XYData[ii] <= (Keido_End + 0.000000001))
                        {
                            GRIB2_KeidoE_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                }
                catch (Exception)
                {
                    ERROR_CODE = 9120;
                    return -1;
                }
                // The bounds, after any 0/0 replacement, go to the writer as record 0 with output
                // selected; a nonzero result is passed straight back and the time data is not
                // written.
                int lngReturn = Write_GRIB2_DataTM(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, 0, flagSelectRecordOut);
                if (lngReturn != 0)
                {
                    return lngReturn;
                }
                // A full garbage collection is forced between the grid write and the time write,
                // and again before returning.
                GC.Collect();

                // The time data goes to the same output file name with the same bounds and record
                // 0, with the last argument fixed at 1.
                int intRtn = Write_GRIB2_DataTM_TIME(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, 0, 1);
                if (intRtn != 0)
                {
                    return intRtn;
                }
                GC.Collect();
                // intRtn is 0 here, since any other value returned above.
                return intRtn;
            }
            else
            {
                // Every failure below, whether an explicit throw or an exception from a section
                // reader, the selection table or a writer, ends in the catch at the bottom with
                // ERROR_CODE 9030 and -9999. Only the time-data and header failures return
                // directly, and they close the file themselves.
                try
                {
                    // Initialize Check
                    clsGrib2Control.GRIB2LOG_DATA = new System.Text.StringBuilder();
                    // GRIB2_Initialize is given InFile and must leave a stream in
                    // clsGrib2Control.raf, which every section reader below advances. The log
                    // builder is replaced first, so each call starts with an empty log.
                    bool result = clsGrib2Control.GRIB2_Initialize(InFile);
                    if (result == false)
                    {
                        clsGrib2Control.GRIB2_CloseFile();
                        throw (new ApplicationException("Grib2 data type to find end of types"));
                    }
                    if (clsGrib2Control.raf == null)
                    {
                        clsGrib2Control.GRIB2_CloseFile();
                        throw (new ApplicationException("Grib2 called without file"));
                    }
                    // When initialization leaves the stream more than four bytes in, those last
                    // four bytes are read again as a section 8 end marker; if that read fails, the
                    // file is closed and an exception ends the call.
                    if (clsGrib2Control.raf.Position > 4)
                    {
                        clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 4, SeekOrigin.Begin);
                        result = Grib2Section8.Read_Section8(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find end of record"));
                        }
                    }
                    // lcounts counts products from 0, one per pass, each pass reading one set of
                    // sections 4 to 7. flagNextSec0 and flagNextSec2 carry over from the previous
                    // pass whether the next one begins a new message or repeats sections inside
                    // the current one. SECTION4_COUNTS is zeroed because it indexes the selection
                    // table.
                    int lcounts = 0;
                    bool flagNextSec0 = true;
                    bool flagNextSec2 = true;
                    clsGrib2Control.SECTION4_COUNTS = 0;
                    // The loop ends at the stream length, at the SkipCnt break, or when section 7
                    // leaves the position past the end.
                    while (clsGrib2Control.raf.Position < clsGrib2Control.raf.Length)
                    {
                        // Pending window messages are pumped on every pass, so the form keeps
                        // responding during a long file, and event handlers can run in the middle
                        // of this loop.
                        Application.DoEvents();
                        flagSelectRecordOut = 0;
                        // A product is written only when logging is off and SELECT_OUT holds 1 at
                        // the current SECTION4_COUNTS. That count is read before this pass's
                        // section 4 raises it, so the third product uses SELECT_OUT[2]. A table
                        // shorter than the product count throws and ends in the catch.
                        if (clsGrib2Control.GRIB2LOG_FLAG == false)
                        {
                            flagSelectRecordOut = clsParameterCategorys.SELECT_OUT[clsGrib2Control.SECTION4_COUNTS];
                        }

                        //====================================================
                        //==
                        //==    セクション０〜１まで読み込む
                        //==
                        //====================================================
                        if (flagNextSec0 == true)
                        {
                            // Sections 0 and 1 are read only on the first pass and after an end
                            // marker; a pass that repeats sections inside a message starts further
                            // in.
                            result = Grib2Section0.Read_Section0(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 0 of record. error code : " + Grib2Section0.ERROR_CODE.ToString()));
                            }
                            result = Grib2Section1.Read_Section1(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 1 of record. error code : " + Grib2Section1.ERROR_CODE.ToString()));
                            }
                        }
                        // Cleared at once, so the next pass skips sections 0 and 1 unless the
                        // end-marker check below sets the flag again.
                        flagNextSec0 = false;

                        // Sections 2 and 3 are read at a new message and when the next section
                        // found below is 3; when it is 4, the pass goes straight to section 4.
                        if (flagNextSec2 == true)
                        {
                            //====================================================
                            //==
                            //==    セクション２
                            //==
                            //====================================================
                            result = Grib2Section2.Read_Section2(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 2 of record. error code : " + Grib2Section2.ERROR_CODE.ToString()));
                            }

                            //====================================================
                            //==
                            //==    セクション３
                            //==
                            //====================================================
                            result = Grib2Section3.Read_Section3(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 3 of record. error code : " + Grib2Section3.ERROR_CODE.ToString()));
                            }
                        }

                        //====================================================
                        //==
                        //==    セクション４
                        //==
                        //====================================================
                        result = Grib2Section4.Read_Section4(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 4 of record. error code : " + Grib2Section4.ERROR_CODE.ToString()));
                        }
                        // Counts section 4 occurrences across the whole file, not per message, so
                        // it follows the product order used by SELECT_OUT.
                        clsGrib2Control.SECTION4_COUNTS += 1;

                        //====================================================
                        //==
                        //==    セクション５
                        //==
                        //====================================================
                        result = Grib2Section5.Read_Section5(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 5 of record. error code : " + Grib2Section5.ERROR_CODE.ToString()));
                        }
                        //====================================================
                        //==
                        //==    セクション６
                        //==
                        //====================================================
                        result = Grib2Section6.Read_Section6(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 6 of record. error code : " + Grib2Section6.ERROR_CODE.ToString()));
                        }
                        //====================================================
                        //==
                        //==    セクション７
                        //==
                        //====================================================
                        if (SkipCnt == 9999)
                        {
                            // With SkipCnt 9999 the second argument is false for every product,
                            // whatever the selection.
                            result = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);   // セクション7の情報を表示
                        }
                        else
                        {
                            // Otherwise the second argument is true only for a product chosen by
                            // the selection table, the same test that guards the write below.
                            if (flagSelectRecordOut == 1)
                            {
                                result = Grib2Section7.Read_Section7(clsGrib2Control.raf, true); // セクション7の情報を表示
                            }
                            else
                            {
                                result = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);   // セクション7の情報を表示
                            }
                        }
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 7 of record. error code : " + Grib2Section7.ERROR_CODE.ToString()));
                        }

                        // The log numbers records from 1, while lcounts counts from 0.
                        clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Record count: {0} ------------", lcounts + 1);
                        clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                        // If section 7 moved the position past the stream length, the message has
                        // no end marker. The log notes it, the stream is rewound to 0 and the loop
                        // ends without writing this product; the file is then closed and the time
                        // data is still written.
                        if (clsGrib2Control.raf.Position > clsGrib2Control.raf.Length)
                        {
                            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ ending 7777 missing ----------");
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            clsGrib2Control.raf.Seek(0, SeekOrigin.Begin);
                            break;
                        }

                        //====================================================
                        //==
                        //==    セクション８の「7777」の末尾を確認
                        //==
                        //====================================================
                        int idxSection8 = GribNumbers.int4(clsGrib2Control.raf);
                        // int4 reads four bytes as one integer. 926365495 is 0x37373737, the ASCII
                        // text "7777", so a match means the message ended and the next pass starts
                        // again at section 0.
                        if (idxSection8 == 926365495) // "7777"
                        {
                            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ]");
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", 7777);
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            flagNextSec0 = true;
                            flagNextSec2 = true;
                        }
                        else
                        {
                            // Otherwise the four bytes are taken as a section length and the next
                            // byte as the section number, as in a GRIB2 section header. Seeking
                            // back 5 bytes returns to the start of that section, so its reader
                            // sees the whole header.
                            long nextSection = GribNumbers.int1(clsGrib2Control.raf);
                            clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 5, SeekOrigin.Begin);
                            // Number 3 means a new grid inside the same message, so sections 2 and
                            // 3 are read next; 4 means only a new product, so the next pass starts
                            // at section 4.
                            if (nextSection == 3)
                            {
                                flagNextSec0 = false;
                                flagNextSec2 = true;
                            }
                            else if (nextSection == 4)
                            {
                                flagNextSec0 = false;
                                flagNextSec2 = false;
                            }
                            else
                            {
                                // Any other number is passed to Read_Section8 at the rewound
                                // position; success starts a new message on the next pass, and
                                // failure is logged before the throw.
                                result = Grib2Section8.Read_Section8(clsGrib2Control.raf);
                                if (result == true)
                                {
                                    flagNextSec0 = true;
                                    flagNextSec2 = true;
                                }
                                else
                                {
                                    clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Read_Section8 error ----------");
                                    clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                                    clsGrib2Control.GRIB2_CloseFile();
                                    throw (new ApplicationException("Grib2 failed to find end of record"));
                                }
                            }
                        }

                        //
                        //  メイン出力データ
                        //
                        if (flagSelectRecordOut == 1)
                        {
                            // 時刻情報を取得しておく
                            int rtnInt = Make_Time_Data(ref gGRIB_TimeTable);
                            if (rtnInt != 0)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                return -1;
                            }

                            //===========================================
                            // レコードスキップ 
                            Core_FileRead_GRIB2_HeaderData_SkipCnt = lcounts - 1;
                            // The static field set just above is lcounts - 1, so the first product
                            // gives -1 and the second 0. A nonzero result from the header read
                            // closes the file and returns -2.
                            if (FileRead_GRIB2_HeaderDataCore() != 0)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                return -2;
                            }
                            // Takes no arguments and its result is not checked; it runs between
                            // the header read and the write.
                            Write_GRIB2_Convert_DataCore2();
                            // In this branch the 0/0 replacement happens after the header read,
                            // not before the loop. Once replaced, the bounds are no longer 0, so
                            // every later product keeps the range taken at the first selected one.
                            if ((Ido_Start == 0) && (Ido_End == 0))
                            {
                                Ido_Start = gIdo_Start;
                                Ido_End = gIdo_End;
                            }
                            if ((Keido_Start == 0) && (Keido_End == 0))
                            {
                                Keido_Start = gKeido_Start;
                                Keido_End = gKeido_End;
                            }
                            // lcounts is passed as the record number. A nonzero result becomes an
                            // exception, so the caller sees -9999 with ERROR_CODE 9030 rather than
                            // the writer's own code.
                            int lngReturn = Write_GRIB2_DataTM(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, lcounts, flagSelectRecordOut);
                            if (lngReturn != 0)
                            {
                                throw (new NotSupportedException("Grib2 failed to find data of record"));
                            }
                            GC.Collect();
                        }

                        // The loop stops after the product whose zero-based count equals SkipCnt,
                        // so SkipCnt 2 handles products 0, 1 and 2. A negative SkipCnt never
                        // matches, and 9999 allows up to 10000.
                        if (lcounts == SkipCnt)
                        {
                            break;
                        }
                        lcounts += 1;
                    }
                    clsGrib2Control.GRIB2_CloseFile();

                    // lcounts here is SkipCnt after the SkipCnt break, the index of the unfinished
                    // product after the missing-marker break, and the number of products read
                    // after reaching the stream length. The time data is written even when no
                    // product was selected.
                    int intRtn = Write_GRIB2_DataTM_TIME(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, lcounts, 1);
                    if (intRtn != 0)
                    {
                        throw (new NotSupportedException("Grib2 failed to find data of record"));
                    }
                    GC.Collect();
                }
                catch (Exception)
                {
                    // The file is closed again here, which may follow a close already made just
                    // before the throw.
                    ERROR_CODE = 9030;
                    clsGrib2Control.GRIB2_CloseFile();
                    return -9999;
                }
            }

            // Reached only by the GRIB2 branch once the time write succeeds; the CSV branch has
            // already returned.
            return 0;
        }

        /// <summary>
        /// Runs the same flow as Read_GRIB2_DataFileTMCore, but takes inputs from the
        /// Core_Read_GRIB2_DataFileTMIDO_* fields, writes through Write_GRIB2_DataTMIDO and writes
        /// no time data in either branch. It returns 0 on success. It returns -1 when the CSV index
        /// search fails (ERROR_CODE 9120) or Make_Time_Data fails, and the writer's nonzero result
        /// in the CSV branch. It returns -2 when the header read fails, and -9999 with ERROR_CODE
        /// 9040 when the GRIB2 branch throws.
        /// </summary>
        public static int Read_GRIB2_DataFileTMIDOCore()
        {

            // As in the TM reader, the caller fills these static fields first, and the locals are
            // changed below without touching them.
            string InFile = Core_Read_GRIB2_DataFileTMIDO_InFileCore;
            string outFile = Core_Read_GRIB2_DataFileTMIDO_OutFileCore;
            int SkipCnt = Core_Read_GRIB2_DataFileTMIDO_SkipCntCore;
            double Ido_Start = Core_Read_GRIB2_DataFileTMIDO_Ido_Start;
            double Keido_Start = Core_Read_GRIB2_DataFileTMIDO_Keido_Start;
            double Ido_End = Core_Read_GRIB2_DataFileTMIDO_Ido_End;
            double Keido_End = Core_Read_GRIB2_DataFileTMIDO_Keido_End;
            // Starts at 1 so the CSV write is always selected; the GRIB2 loop resets it on every
            // pass.
            int flagSelectRecordOut = 1;

            // Same name test as the TM reader: ".CSV" or ".csv" after the first character,
            // case-sensitive, selects the CSV branch.
            if ((InFile.IndexOf(".CSV") > 0) || (InFile.IndexOf(".csv") > 0))
            {
                // Bounds of 0 and 0 mean the full grid range from gIdo_Start/gIdo_End and
                // gKeido_Start/gKeido_End, as in the TM reader.
                if ((Ido_Start == 0) && (Ido_End == 0))
                {
                    Ido_Start = gIdo_Start;
                    Ido_End = gIdo_End;
                }
                if ((Keido_Start == 0) && (Keido_End == 0))
                {
                    Keido_Start = gKeido_Start;
                    Keido_End = gKeido_End;
                }
                // Any exception in the four index scans returns -1 with ERROR_CODE 9120; a_ido and
                // a_keido only set the loop counts.
                try
                {
                    int[] a_ido = new int[gIdo_Cnt];
                    int ii = 0;
                    GRIB2_IdoS_IndexNo = 0;
                    // Idoのスタート
                    // This has the same north-to-south search as the TM reader. It keeps the last
                    // index whose latitude is at or above Ido_Start.
                    foreach (int idoS in a_ido)
                    {
                        if (gIdo_XYData[ii] >= Ido_Start)
                        {
                            GRIB2_IdoS_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Idoの終了
                    GRIB2_IdoE_IndexNo = (gIdo_Cnt - 1);
                    ii = 0;
                    // The end index is the last latitude at or above Ido_End minus 1e-9; with 45,
                    // 44, 43 and Ido_End 44 it is 1, and gIdo_Cnt - 1 stays if the first point
                    // fails.
                    foreach (int idoE in a_ido)
                    {
                        if (gIdo_XYData[ii] >= (Ido_End - 0.000000001))
                        {
                            GRIB2_IdoE_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Keidoのスタート
                    int[] a_keido = new int[gKeido_Cnt];
                    GRIB2_KeidoS_IndexNo = 0;
                    ii = 0;
                    // Longitudes are taken to rise eastward; the start index is the last point at
                    // or below Keido_Start, 0 if none.
                    foreach (int keidoS in a_keido)
                    {
                        if (gKeido_XYData[ii] <= Keido_Start)
                        {
                            GRIB2_KeidoS_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                    // Keidoの終了
                    GRIB2_KeidoE_IndexNo = (gKeido_Cnt - 1);
                    ii = 0;
                    // The end index is the last longitude at or below Keido_End plus 1e-9; with
                    // 130, 131, 132 and Keido_End 131 it is 1.
                    foreach (int keidoE in a_keido)
                    {
                        if (gKeido_XYData[ii] <= (Keido_End + 0.000000001))
                        {
                            GRIB2_KeidoE_IndexNo = ii;
                        }
                        else
                        {
                            break;
                        }
                        ii += 1;
                    }
                }
                catch (Exception)
                {
                    ERROR_CODE = 9120;
                    return -1;
                }
                // The grid is written once as record 0; the writer's result is the return value, 0
                // only on success.
                int lngReturn = Write_GRIB2_DataTMIDO(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, 0, flagSelectRecordOut);
                if (lngReturn != 0)
                {
                    return lngReturn;
                }
                GC.Collect();
                return lngReturn;
            }
            else
            {

                // Any exception in this branch ends as -9999 with ERROR_CODE 9040, which tells it
                // apart from the TM reader's 9030.
                try
                {
                    // Initialize Check
                    clsGrib2Control.GRIB2LOG_DATA = new System.Text.StringBuilder();
                    // The log builder is replaced and the stream in clsGrib2Control.raf is checked
                    // exactly as in the TM reader.
                    bool result = clsGrib2Control.GRIB2_Initialize(InFile);
                    if (result == false)
                    {
                        clsGrib2Control.GRIB2_CloseFile();
                        throw (new ApplicationException("Grib2 data type to find end of types"));
                    }
                    if (clsGrib2Control.raf == null)
                    {
                        clsGrib2Control.GRIB2_CloseFile();
                        throw (new ApplicationException("Grib2 called without file"));
                    }
                    // A stream left more than four bytes in is stepped back four bytes and checked
                    // as a section 8 end marker.
                    if (clsGrib2Control.raf.Position > 4)
                    {
                        clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 4, SeekOrigin.Begin);
                        result = Grib2Section8.Read_Section8(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find end of record"));
                        }
                    }


                    // lcounts counts products from 0; the two flags say whether the next pass
                    // starts a new message, a new grid or only a new product.
                    int lcounts = 0;
                    bool flagNextSec0 = true;
                    bool flagNextSec2 = true;
                    clsGrib2Control.SECTION4_COUNTS = 0;
                    // Ends at the stream length, at the SkipCnt break, or when section 7 runs past
                    // the end.
                    while (clsGrib2Control.raf.Position < clsGrib2Control.raf.Length)
                    {
                        Application.DoEvents();
                        flagSelectRecordOut = 0;
                        // Selection is off while logging is on; otherwise SELECT_OUT is indexed by
                        // the section 4 count before this pass raises it.
                        if (clsGrib2Control.GRIB2LOG_FLAG == false)
                        {
                            flagSelectRecordOut = clsParameterCategorys.SELECT_OUT[clsGrib2Control.SECTION4_COUNTS];
                        }

                        //====================================================
                        //==
                        //==    セクション０〜１まで読み込む
                        //==
                        //====================================================
                        if (flagNextSec0 == true)
                        {
                            // Sections 0 and 1 only at a new message.
                            result = Grib2Section0.Read_Section0(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 0 of record. error code : " + Grib2Section0.ERROR_CODE.ToString()));
                            }
                            result = Grib2Section1.Read_Section1(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 1 of record. error code : " + Grib2Section1.ERROR_CODE.ToString()));
                            }
                        }
                        flagNextSec0 = false;


                        // Sections 2 and 3 at a new message or when the next section found is 3.
                        if (flagNextSec2 == true)
                        {
                            //====================================================
                            //==
                            //==    セクション２
                            //==
                            //====================================================
                            result = Grib2Section2.Read_Section2(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 2 of record. error code : " + Grib2Section2.ERROR_CODE.ToString()));
                            }

                            //====================================================
                            //==
                            //==    セクション３
                            //==
                            //====================================================
                            result = Grib2Section3.Read_Section3(clsGrib2Control.raf);
                            if (result == false)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                throw (new ApplicationException("Grib2 failed to find section 3 of record. error code : " + Grib2Section3.ERROR_CODE.ToString()));
                            }
                        }

                        //====================================================
                        //==
                        //==    セクション４
                        //==
                        //====================================================
                        result = Grib2Section4.Read_Section4(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 4 of record. error code : " + Grib2Section4.ERROR_CODE.ToString()));
                        }
                        // Counts every section 4 in the file, matching the product order of
                        // SELECT_OUT.
                        clsGrib2Control.SECTION4_COUNTS += 1;

                        //====================================================
                        //==
                        //==    セクション５
                        //==
                        //====================================================
                        result = Grib2Section5.Read_Section5(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 5 of record. error code : " + Grib2Section5.ERROR_CODE.ToString()));
                        }
                        //====================================================
                        //==
                        //==    セクション６
                        //==
                        //====================================================
                        result = Grib2Section6.Read_Section6(clsGrib2Control.raf);
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 6 of record. error code : " + Grib2Section6.ERROR_CODE.ToString()));
                        }

                        //====================================================
                        //==
                        //==    セクション７
                        //==
                        //====================================================
                        if (SkipCnt == 9999)
                        {
                            // SkipCnt 9999 always passes false to the section 7 reader.
                            result = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);   // セクション7の情報を表示
                        }
                        else
                        {
                            // Otherwise true only for a product the selection table picked.
                            if (flagSelectRecordOut == 1)
                            {
                                result = Grib2Section7.Read_Section7(clsGrib2Control.raf, true); // セクション7の情報を表示
                            }
                            else
                            {
                                result = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);   // セクション7の情報を表示
                            }
                        }
                        if (result == false)
                        {
                            clsGrib2Control.GRIB2_CloseFile();
                            throw (new ApplicationException("Grib2 failed to find section 7 of record. error code : " + Grib2Section7.ERROR_CODE.ToString()));
                        }

                        clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Record count: {0} ------------", lcounts + 1);
                        clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                        // A position past the length means no end marker; the stream is rewound,
                        // the loop ends and this product is not written.
                        if (clsGrib2Control.raf.Position > clsGrib2Control.raf.Length)
                        {
                            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ ending 7777 missing ----------");
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            clsGrib2Control.raf.Seek(0, SeekOrigin.Begin);
                            break;
                        }

                        //====================================================
                        //==
                        //==    セクション８の「7777」の末尾を確認
                        //==
                        //====================================================
                        int idxSection8 = GribNumbers.int4(clsGrib2Control.raf);
                        // 926365495 is 0x37373737, the ASCII "7777" end marker; the next pass
                        // starts a new message.
                        if (idxSection8 == 926365495) // "7777"
                        {
                            clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ]");
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", 7777);
                            clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                            flagNextSec0 = true;
                            flagNextSec2 = true;
                        }
                        else
                        {
                            // The four bytes and one more are read as a section length and number,
                            // and the stream is stepped back 5 bytes to that section's start.
                            long nextSection = GribNumbers.int1(clsGrib2Control.raf);
                            clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 5, SeekOrigin.Begin);
                            // 3 repeats sections 2 and 3 in the same message; 4 repeats only
                            // sections 4 to 7.
                            if (nextSection == 3)
                            {
                                flagNextSec0 = false;
                                flagNextSec2 = true;
                            }
                            else if (nextSection == 4)
                            {
                                flagNextSec0 = false;
                                flagNextSec2 = false;
                            }
                            else
                            {
                                // Any other number is checked as a section 8 marker; failure is
                                // logged and thrown.
                                result = Grib2Section8.Read_Section8(clsGrib2Control.raf);
                                if (result == true)
                                {
                                    flagNextSec0 = true;
                                    flagNextSec2 = true;
                                }
                                else
                                {
                                    clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Read_Section8 error ----------");
                                    clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
                                    clsGrib2Control.GRIB2_CloseFile();
                                    throw (new ApplicationException("Grib2 failed to find end of record"));
                                }
                            }

                        }

                        //
                        //  メイン出力データ
                        //
                        if (flagSelectRecordOut == 1)
                        {
                            // 時刻情報を取得しておく
                            int rtnInt = Make_Time_Data(ref gGRIB_TimeTable);
                            // Each selected product rebuilds gGRIB_TimeTable here too; a nonzero
                            // result closes the file and returns -1 without setting ERROR_CODE.
                            if (rtnInt != 0)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                return -1;
                            }

                            //===========================================
                            // レコードスキップ 
                            Core_FileRead_GRIB2_HeaderData_SkipCnt = lcounts - 1;
                            // The header field is set to lcounts - 1 above; a nonzero result from
                            // the header read closes the file and returns -2.
                            if (FileRead_GRIB2_HeaderDataCore() != 0)
                            {
                                clsGrib2Control.GRIB2_CloseFile();
                                return -2;
                            }
                            Write_GRIB2_Convert_DataCore2();
                            // Zero bounds are replaced after the header read, and the first
                            // replacement holds for all later products.
                            if ((Ido_Start == 0) && (Ido_End == 0))
                            {
                                Ido_Start = gIdo_Start;
                                Ido_End = gIdo_End;
                            }
                            if ((Keido_Start == 0) && (Keido_End == 0))
                            {
                                Keido_Start = gKeido_Start;
                                Keido_End = gKeido_End;
                            }
                            // A nonzero write result is thrown and comes back as -9999 with
                            // ERROR_CODE 9040.
                            int lngReturn = Write_GRIB2_DataTMIDO(outFile, Ido_Start, Keido_Start, Ido_End, Keido_End, lcounts, flagSelectRecordOut);
                            if (lngReturn != 0)
                            {
                                throw (new NotSupportedException("Grib2 failed to find data of record"));
                            }
                            GC.Collect();
                        }

                        // Stops after the product whose zero-based count equals SkipCnt, so 0
                        // handles one product only.
                        if (lcounts == SkipCnt)
                        {
                            break;
                        }
                        lcounts += 1;
                    }
                    // Unlike the TM reader, the loop ends with only a close and no time write, so
                    // the final lcounts is not used.
                    clsGrib2Control.GRIB2_CloseFile();
                }
                catch (Exception)
                {
                    // The catch also closes the file, possibly after a close made before the
                    // throw.
                    ERROR_CODE = 9040;
                    clsGrib2Control.GRIB2_CloseFile();
                    return -9999;
                }
            }


            // Reached only by the GRIB2 branch once the loop ends without an error.
            return 0;
        }

        #endregion


    }
}
