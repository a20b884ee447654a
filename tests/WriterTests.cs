/*
 * Tests the writers' rules directly: mesh codes at each mesh type, a second run over files an
 * earlier run made, and the time files built from latitude files. The mesh test fills
 * clsGRIBCore's grid fields by hand instead of reading a file. The other tests run whole jobs
 * twice over the same output folder and compare line counts, which show whether lines were
 * appended or files rewritten.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Grib2Tools.Tests.Grib2Builder;

namespace Grib2Tools.Tests
{
    /// <summary>
    /// The writers' rules: mesh codes, new runs over existing files, and the time files.
    /// </summary>
    public class WriterTests : GribTestBase
    {
        // Tokyo Station inside a mesh, a point on mesh lines, and 35.05 N, where 1.5 x 35.05
        // falls just short of 52.575 in floating point.
        [Theory]
        [InlineData(1, 5339, 5339, 5239)]
        [InlineData(2, 533946, 533926, 523940)]
        [InlineData(3, 53394611, 53392600, 52394065)]
        public void Mesh_CodesAtEachType(int aMeshType, long aTokyo, long aOnLine, long aSouth)
        {
            // A hand-made 3 by 3 grid with all values zero. The points checked are [0,2] Tokyo
            // Station, [1,1] at 35.5 N 139.75 E on mesh lines, and [2,0] at 35.05 N 139.0625 E.
            clsGRIBCore.gIdo_Cnt = 3;
            clsGRIBCore.gKeido_Cnt = 3;
            clsGRIBCore.gIdo_XYData = new[] { 35.681236, 35.5, 35.05 };
            clsGRIBCore.gKeido_XYData = new[] { 139.0625, 139.75, 139.767125 };
            clsGRIBCore.gGrib_Data = new double[3, 3];
            clsGRIBCore.gSECTION4_MAXCnt = 1;
            clsGRIBCore.gGrib_JAPAN_FILE_DATETIME_STR = "20010203150000";

            // Bounds from the first corner to the last take the whole grid into one file at the
            // given mesh type.
            Assert.Equal(0, clsGRIBCore.Write_GRIB2_DataMESH(Path.Combine(mDir, "m.csv"), 35.681236, 139.0625, 35.05, 139.767125, 0, 1, aMeshType));

            // Skip(1) drops the file's time line, and the first field of each remaining row is its
            // mesh code.
            string[] wCodes = Directory.GetFiles(mDir, "*.CSV", SearchOption.AllDirectories).SelectMany(File.ReadAllLines)
                                       .Skip(1).Select(s => s.Split(',')[0]).ToArray();
            // South point: 35.05 × 1.5 = 52.575 gives 52, 0.575 × 8 = 4.6 gives 4, and 0.6 × 10
            // gives 6; 139.0625 gives 39, 0 and 5, hence 52394065. Truncating the slightly smaller
            // double would make that last latitude digit 5.
            Assert.Equal(new[] { aTokyo, aOnLine, aSouth }, new[] { wCodes[2], wCodes[4], wCodes[6] }.Select(long.Parse));

            // Mesh type 4 is outside the three types, so the writer returns -1 and sets 9251.
            Assert.Equal(-1, clsGRIBCore.Write_GRIB2_DataMESH(Path.Combine(mDir, "m.csv"), 0, 0, 0, 0, 0, 1, 4));
            Assert.Equal(9251, clsGRIBCore.ERROR_CODE);
        }

        // A second run over the same files: TM with the start flags rewrites each file with its
        // headers, so that the time files can still be made from it.
        [Fact]
        public void TM_NewRunRewritesExistingFilesWithHeaders()
        {
            string wUserYear = Path.Combine(clsGRIBCore.Get_UserPath(), Year);
            if (Directory.Exists(wUserYear)) Directory.Delete(wUserYear, true);
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_InFileCore = Write(mDir, "in.grib2", TwoProducts());
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_SkipCntCore = 1;
            for (int wRun = 0; wRun < 2; wRun++)
            {
                OpenAndSelectAll(clsGRIBCore.Core_Read_GRIB2_DataFileTM_InFileCore);
                // Both start flags are set on each run, so the second run rewrites the files
                // rather than appending to them.
                clsGRIBCore.START_GRIB_FLAG = true;
                clsGRIBCore.START_GRIBTIME_FLAG = true;
                Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMCore());
            }
            // Four lines are two header rows and one row per product, just as after a single run.
            // The point file likewise has one row per product.
            Assert.Equal(4, Read(wUserYear, Year + "_36_0000000.CSV").Length);
            Assert.Equal(2, Read(mDir, Year, Year + "_36_0000000_139_0000000.CSV").Length);
            Directory.Delete(wUserYear, true);
        }

        // TMIDO over a clipped range, then the whole grid: the rows written before keep their
        // lines while the new row's file is started.
        [Fact]
        public void TMIDO_KeepsExistingFilesWhenAnotherRowIsNew()
        {
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = Write(mDir, "in.grib2", TwoProducts());
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = 1;
            // The first run is clipped to 35.5 through 35, and the second covers the whole grid
            // with zero bounds.
            foreach (double wNorth in new[] { 35.5, 0 })
            {
                OpenAndSelectAll(clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore);
                clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Ido_Start = wNorth;
                clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Ido_End = wNorth == 0 ? 0 : 35;
                Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
            }
            // The 36 file is new in the second run: headers plus two rows. The 35.5 file keeps the
            // first run's two rows and gains two more.
            Assert.Equal(4, Read(mDir, Year, Year + "_36_0000000.CSV").Length);
            Assert.Equal(6, Read(mDir, Year, Year + "_35_5000000.CSV").Length);
        }

        [Fact]
        public void TimesFiles_FilterByDate_AppendOnlyNewLines_AndNeedHeaders()
        {
            string wIn = Path.Combine(mDir, "2001_35_0000000.CSV");
            // Two header rows, then rows at two dates, one of them before the date filter passed
            // below.
            File.WriteAllLines(wIn, new[] { ",,35.0000000,35.0000000", ",,139.0000000,140.0000000",
                                             "1960/12/07,09:00:00,1,2", "1960/12/08,09:00:00,3,4" });
            // Rows before the given yyyyMMdd date are left out. Each longitude column becomes its
            // own file, named after the input plus that longitude.
            Assert.Equal(0, clsAmdHspd.MAKE_CSVTIMES_FILEs(wIn, mDir, "19601208", false));
            File.AppendAllLines(wIn, new[] { "2001/02/03,15:00:00,5,6" });
            // With the append flag true, only the appended line is added, not again the rows
            // written by the first call.
            Assert.Equal(0, clsAmdHspd.MAKE_CSVTIMES_FILEs(wIn, mDir, "19601208", true));

            Assert.Equal(new[] { "1960/12/08,09:00:00,4", "2001/02/03,15:00:00,6" }, Read(mDir, "2001_35_0000000_140_0000000.CSV"));

            // A missing input returns -1, and so does an input whose header rows are gone.
            Assert.Equal(-1, clsAmdHspd.MAKE_CSVTIMES_FILEs(Path.Combine(mDir, "missing.CSV"), mDir, "19601208", false));
            File.WriteAllLines(wIn, new[] { "2001/02/03,15:00:00,5,6" });
            Assert.Equal(-1, clsAmdHspd.MAKE_CSVTIMES_FILEs(wIn, mDir, "19601208", false));
        }
    }
}
