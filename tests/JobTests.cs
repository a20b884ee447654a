/*
 * Drives each of the library's conversion jobs end to end on a small two-product GRIB2 file and
 * checks the CSV files, list files and return codes they leave behind. The jobs take all their
 * settings and keep their results in static fields of clsGRIBCore and clsGrib2Control. For that
 * reason the assembly runs tests one at a time, and GribTestBase puts that shared state back to a
 * known start before every test. The builder's file holds a 3 by 2 grid, with latitudes 36, 35.5
 * and 35 and longitudes 139 and 140, and the second product's values run from 1.1 to 1.6 row by
 * row from the north.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Grib2Tools.Tests.Grib2Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grib2Tools.Tests
{
    /// <summary>
    /// Resets the library's shared state before each test.
    /// </summary>
    public abstract class GribTestBase : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance. xUnit builds a fresh instance for every test, so
        /// each test writes into its own empty folder, which Dispose removes with everything in it.
        /// </summary>
        protected readonly string mDir = NewDir();

        /// <summary>
        /// Runs before every test. It closes any GRIB2 file a previous test left open and clears
        /// the log, start, stop and append flags and the error code. Only double fields named like
        /// the reader settings are zeroed; paths and fields of other types keep what earlier tests
        /// set, so each test sets the ones it uses.
        /// </summary>
        protected GribTestBase()
        {
            clsGrib2Control.GRIB2_CloseFile();
            clsGrib2Control.GRIB2LOG_FLAG = false;
            clsGRIBCore.START_GRIB_FLAG = false;
            clsGRIBCore.START_GRIBTIME_FLAG = false;
            clsGRIBCore.gEXEC_Stop_Flag = false;
            clsGRIBCore.FILE_WTITE_APPEND_FLAG = 0;
            clsGRIBCore.ERROR_CODE = 0;
            // The readers' bounds: 0 takes the whole grid.
            foreach (var f in typeof(clsGRIBCore).GetFields().Where(f => f.Name.StartsWith("Core_Read_GRIB2_DataFile") && f.FieldType == typeof(double)))
                f.SetValue(null, 0.0);
        }

        /// <summary>
        /// Closes the file before the recursive delete, because an input file still held open could
        /// stop the folder from being deleted.
        /// </summary>
        public void Dispose()
        {
            clsGrib2Control.GRIB2_CloseFile();
            Directory.Delete(mDir, true);
        }

        // The Japan reference time of the test files, as the writers name folders and files.
        protected static readonly DateTime Ref = Japan(BaseUtc);
        protected static readonly string Year = Ref.ToString("yyyy");
        /// <summary>
        /// A fourteen-digit stamp that starts the names of the per-time grid, mesh and list files.
        /// </summary>
        protected static readonly string Stamp = Ref.ToString("yyyyMMddHHmmss");
        protected static readonly string DayDir = Path.Combine(Ref.ToString("yyyy"), Ref.ToString("MM"), Ref.ToString("dd"));
        /// <summary>
        /// The list file gets one line per product written, and its path is taken relative to the
        /// output file's folder.
        /// </summary>
        protected static readonly string ListFile = Path.Combine(Year + "_LIST", Ref.ToString("MM"), Ref.ToString("dd"), Stamp + "_Lists.txt");

        /// <summary>
        /// Formats a UTC time as the date and time columns that open every row of the latitude,
        /// longitude and point files.
        /// </summary>
        protected static string Line(DateTime aUtc)
        {
            return Japan(aUtc).ToString("yyyy/MM/dd,HH:mm:ss");
        }

        /// <summary>
        /// Reads all lines of a file given as a folder plus any number of path parts, joined in
        /// order.
        /// </summary>
        protected static string[] Read(string aDir, params string[] aPath)
        {
            return File.ReadAllLines(Path.Combine(new[] { aDir }.Concat(aPath).ToArray()));
        }
    }

    /// <summary>
    /// One test per job, driven through the public calls as a caller program does.
    /// </summary>
    public class JobTests : GribTestBase
    {
        /// <summary>
        /// Writes the two-product file into the test folder and opens it with every product
        /// selected before the job runs. It returns the path for the job's input setting.
        /// </summary>
        private string TwoProductFile()
        {
            string wFile = Write(mDir, "in.grib2", TwoProducts());
            OpenAndSelectAll(wFile);
            return wFile;
        }

        [Fact]
        public void TM_WritesLatitudeFilesInUserFolderThenPointTimeFiles()
        {
            // The TM job writes its latitude files to a year folder under the user path, outside
            // the test folder. That folder is emptied first and removed at the end, because a
            // folder left from another run would add files to the count of three.
            string wUserYear = Path.Combine(clsGRIBCore.Get_UserPath(), Year);
            if (Directory.Exists(wUserYear)) Directory.Delete(wUserYear, true);
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_InFileCore = TwoProductFile();
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_SkipCntCore = 1;

            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMCore());

            // One latitude file per grid row. Two header rows repeat the latitude per column and
            // list the longitudes, then one row per product holds its values at that latitude.
            string[] wLat = Read(wUserYear, Year + "_35_5000000.CSV");
            Assert.Equal(new[] { ",,35.5000000,35.5000000", ",,139.0000000,140.0000000", Line(BaseUtc) + ",0.3,0.4", Line(BaseUtc) + ",1.3,1.4" }, wLat);
            Assert.Equal(3, Directory.GetFiles(wUserYear).Length);
            // The point files are made from the latitude files into the year folder beside the
            // output path, one per grid point. So 3 latitudes by 2 longitudes make the six files
            // counted below, each with one value per product.
            string[] wPoint = Read(mDir, Year, Year + "_35_5000000_140_0000000.CSV");
            Assert.Equal(new[] { Line(BaseUtc) + ",0.4", Line(BaseUtc) + ",1.4" }, wPoint);
            Assert.Equal(6, Directory.GetFiles(Path.Combine(mDir, Year)).Length);
            Directory.Delete(wUserYear, true);
        }

        [Fact]
        public void TMIDO_WritesOneFilePerLatitude_WholeGridAndClipped()
        {
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = TwoProductFile();
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "all", "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = 1;
            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
            // With all bounds zero, the 36 file holds both longitudes. The year folder gets one
            // file per latitude (three), and the list file gets one line per product (two).
            Assert.Equal(new[] { ",,36.0000000,36.0000000", ",,139.0000000,140.0000000", Line(BaseUtc) + ",0.1,0.2", Line(BaseUtc) + ",1.1,1.2" },
                         Read(mDir, "all", Year, Year + "_36_0000000.CSV"));
            Assert.Equal(3, Directory.GetFiles(Path.Combine(mDir, "all", Year)).Length);
            Assert.Equal(2, Read(mDir, "all", ListFile).Length);

            // The second run goes into another folder, with the latitude range given north to
            // south and a single longitude. Only the 35.5 and 35 rows at 140 are written, so two
            // files with one value column each.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "clip", "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Ido_Start = 35.5;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Ido_End = 35;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Keido_Start = 140;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_Keido_End = 140;
            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
            Assert.Equal(new[] { ",,35.0000000", ",,140.0000000", Line(BaseUtc) + ",0.6", Line(BaseUtc) + ",1.6" },
                         Read(mDir, "clip", Year, Year + "_35_0000000.CSV"));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(mDir, "clip", Year)).Length);
        }

        [Fact]
        public void TMKEIDO_WritesOneFilePerLongitude()
        {
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_InFileCore = TwoProductFile();
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_SkipCntCore = 1;

            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMKEIDOCore());

            // One file per longitude. Its header rows repeat the longitude and list the latitudes
            // from north to south, so the 140 file holds the grid's second column for both
            // products.
            Assert.Equal(new[] { ",,140.0000000,140.0000000,140.0000000", ",,36.0000000,35.5000000,35.0000000", Line(BaseUtc) + ",0.2,0.4,0.6", Line(BaseUtc) + ",1.2,1.4,1.6" },
                         Read(mDir, Year, Year + "_140_0000000.CSV"));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(mDir, Year)).Length);
            Assert.Equal(2, Read(mDir, ListFile).Length);
        }

        [Fact]
        public void MESH_WritesMeshCodedGridPerProduct()
        {
            clsGRIBCore.Core_Read_GRIB2_DataFileMESH_InFileCore = TwoProductFile();
            clsGRIBCore.Core_Read_GRIB2_DataFileMESH_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileMESH_SkipCntCore = 1;
            // Mesh type 1 gives four-digit codes, and each product goes to its own file under the
            // day folder, numbered _01 and _02.
            clsGRIBCore.Core_Read_GRIB2_DataFileMESH_MeshType = 1;

            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileMESHCore());

            string[] wMesh = Read(mDir, DayDir, Stamp + "_MESH1_02.CSV");
            // The first line holds a time three hours after the reference time, in Japan time,
            // followed by further fields of the product.
            Assert.Equal(Japan(BaseUtc.AddHours(3)).ToString("yyyy/MM/dd HH:mm:ss") + ",0,0,0,1,0", wMesh[0]);
            // Each grid point becomes code, latitude, longitude and value. For 36 N 139 E, 36 ×
            // 1.5 = 54 and 139 − 100 = 39 give the first-level code 5439.
            Assert.Equal(new[] { "5439,36.0000000,139.0000000,1.1", "5440,36.0000000,140.0000000,1.2", "5339,35.5000000,139.0000000,1.3",
                           "5340,35.5000000,140.0000000,1.4", "5239,35.0000000,139.0000000,1.5", "5240,35.0000000,140.0000000,1.6" },
                         wMesh.Skip(1));
            Assert.True(File.Exists(Path.Combine(mDir, DayDir, Stamp + "_MESH1_01.CSV")));
        }

        [Fact]
        public void LogDump_ListsEverySectionAndWritesNothing()
        {
            string wFile = Write(mDir, "in.grib2", TwoProducts());
            // With logging on, the TMIDO job dumps the file's sections to GRIB2LOG_DATA. The input
            // is not opened beforehand in this test.
            clsGrib2Control.GRIB2LOG_FLAG = true;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = wFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = 9999;

            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());

            string wLog = clsGrib2Control.GRIB2LOG_DATA.ToString();
            // Sections 0, 1, 3 and 8 appear once and sections 4 to 7 twice, so the two products
            // sit in one message that shares its grid section.
            foreach (int n in new[] { 0, 1, 3, 8 })
                Assert.Single(wLog.Split('\n'), s => s.Trim() == "[ SECTION " + n + " ]");
            foreach (int n in new[] { 4, 5, 6, 7 })
                Assert.Equal(2, wLog.Split('\n').Count(s => s.Trim() == "[ SECTION " + n + " ]"));
            // Each field is logged with its octet range and raw value. Octets 47 to 50 of the grid
            // section hold the first latitude in millionths of a degree, so 36000000 stands for 36
            // N.
            Assert.Contains("  47 --  50: 36000000", wLog);
            Assert.Contains("  19 --  22: 3", wLog);
            Assert.Contains("------------ Record count: 2 ------------", wLog);
            // The folder still holds only the input file, so nothing is written in log mode.
            Assert.Single(Directory.GetFileSystemEntries(mDir));
        }

        [Fact]
        public void CountReadHeaderAndConvert_OnAnOpenFile()
        {
            string wFile = Write(mDir, "in.grib2", TwoProducts());
            // Opens the file for the lower-level calls, which all work on the shared stream
            // clsGrib2Control.raf.
            Assert.True(clsGrib2Control.GRIB2_Initialize(wFile));
            Assert.Equal(2, clsGRIBCore.Core_Count_GRIB_HeaderData());

            // Reads the grid definition into the coordinate arrays, with the latitudes running
            // north to south.
            clsGRIBCore.Core_FileRead_GRIB2_HeaderData(-1);
            Assert.Equal(new[] { 36, 35.5, 35 }, clsGRIBCore.gIdo_XYData);
            Assert.Equal(new[] { 139.0, 140 }, clsGRIBCore.gKeido_XYData);

            FileStream raf = clsGrib2Control.raf;
            // The header calls leave the stream at the message's start, so its sections can be
            // read in order. Each reader returns false on failure, and && stops at the first one
            // that does.
            Assert.True(Grib2Section0.Read_Section0(raf) && Grib2Section1.Read_Section1(raf) && Grib2Section2.Read_Section2(raf)
                        && Grib2Section3.Read_Section3(raf) && Grib2Section4.Read_Section4(raf) && Grib2Section5.Read_Section5(raf)
                        && Grib2Section6.Read_Section6(raf) && Grib2Section7.Read_Section7(raf, true));
            // Lays the unpacked values into gGrib_Data, indexed [latitude, longitude]. Here [1, 0]
            // is 35.5 N 139 E and [2, 1] is 35 N 140 E of the first product.
            clsGRIBCore.Core_Write_GPV_Data2();
            clsGrib2Control.GRIB2_CloseFile();

            Assert.Equal(0.3, clsGRIBCore.gGrib_Data[1, 0]);
            Assert.Equal(0.6, clsGRIBCore.gGrib_Data[2, 1]);
        }

        // Reads both products with TMIDO, leaving the second one's grid in memory.
        private void ReadIntoMemory()
        {
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = TwoProductFile();
            // The job's files go to a subfolder so they do not mix with what the calling test
            // writes to the test folder.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "first", "out.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = 1;
            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
        }

        [Fact]
        public void FileWriteGribData_WritesGridCsvAndItsList()
        {
            ReadIntoMemory();
            // The bounds run from 36 N 140 E to 35.5 N 140 E. The grid goes to a stamped,
            // product-numbered file in the day folder rather than to the given name, and the list
            // file records that name.
            clsGRIBCore.Core_FileWrite_GRIB_Data(Path.Combine(mDir, "grid.csv"), 36, 140, 35.5, 140, 1);

            string[] wGrid = Read(mDir, DayDir, Stamp + "_02.CSV");
            // The header rows give the start latitude and the counts, two latitudes by one
            // longitude. After them come a longitude row and one row per latitude with the second
            // product's values.
            Assert.Equal("初期緯度,36.0000000", wGrid[1]);
            Assert.Equal(new[] { "格子数  ,2", "格子数  ,1" }, new[] { wGrid[3], wGrid[6] });
            Assert.Equal(new[] { ",140.0000000", "36.0000000,1.2", "35.5000000,1.4" }, wGrid.Skip(7));
            Assert.Equal(Stamp + "_02.CSV," + Japan(BaseUtc.AddHours(3)).ToString("yyyy/MM/dd HH:mm:ss") + ",0,0,0,1,0", Read(mDir, ListFile).Single());
        }

        [Fact]
        public void WriteDataA_WritesWholeGridAndItsList()
        {
            ReadIntoMemory();
            // Writes the whole in-memory grid to the given path itself, one line per latitude
            // after a time line. The list line names the file as it was given.
            Assert.Equal(0, clsGRIBCore.Write_GRIB2_DataA(Path.Combine(mDir, "data.txt"), 1, 0));

            string wTime = Japan(BaseUtc.AddHours(3)).ToString("yyyy/MM/dd HH:mm:ss");
            Assert.Equal(new[] { wTime + ",0,0,0,1,0", "1.1,1.2", "1.3,1.4", "1.5,1.6" }, Read(mDir, "data.txt"));
            Assert.Equal("data.txt," + wTime + ",0,0,0,1,0", Read(mDir, ListFile).Single());
        }

        [Fact]
        public void CsvInput_WritesTheGridAlreadyInMemory()
        {
            ReadIntoMemory();
            // The named .csv file is never created, yet the job returns 0 and writes the grid left
            // in memory by ReadIntoMemory. So the 35 file holds a single row with the second
            // product.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = Path.Combine(mDir, "converted.csv");
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = Path.Combine(mDir, "out.csv");

            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
            Assert.Equal(new[] { ",,35.0000000,35.0000000", ",,139.0000000,140.0000000", Line(BaseUtc) + ",1.5,1.6" }, Read(mDir, Year, Year + "_35_0000000.CSV"));

            // Zero bounds take the whole grid for the indexes the reader keeps, too.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_InFileCore = clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_OutFileCore = Path.Combine(mDir, "out.csv");
            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMKEIDOCore());
            // Indexes 0 to 2 and 0 to 1 cover all three latitudes and both longitudes.
            Assert.Equal(new[] { 0, 2, 0, 1 }, new[] { clsGRIBCore.GRIB2_IdoS_IndexNo, clsGRIBCore.GRIB2_IdoE_IndexNo,
                                                       clsGRIBCore.GRIB2_KeidoS_IndexNo, clsGRIBCore.GRIB2_KeidoE_IndexNo });

            // A writer that fails gives its -1 back, not an exception.
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_InFileCore = clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore;
            // Empty output paths are the failure used here for all three jobs.
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_OutFileCore = "";
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = "";
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_OutFileCore = "";
            Assert.Equal(new[] { -1, -1, -1 }, new[] { clsGRIBCore.Read_GRIB2_DataFileTMCore(), clsGRIBCore.Read_GRIB2_DataFileTMIDOCore(),
                                                       clsGRIBCore.Read_GRIB2_DataFileTMKEIDOCore() });
        }

        [Fact]
        public void Readers_ReturnErrorForAFileThatIsNotGrib2()
        {
            string wFile = Path.Combine(mDir, "not.grib2");
            File.WriteAllText(wFile, "this is not a GRIB2 file");
            clsGRIBCore.Core_Read_GRIB2_DataFileTM_InFileCore = wFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = wFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_InFileCore = wFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileMESH_InFileCore = wFile;

            // Every job returns -9999 for a file that is not GRIB2 and sets its own ERROR_CODE.
            // The MESH job reports the same code as TMIDO.
            Assert.Equal(-9999, clsGRIBCore.Read_GRIB2_DataFileTMCore());
            Assert.Equal(9030, clsGRIBCore.ERROR_CODE);
            Assert.Equal(-9999, clsGRIBCore.Read_GRIB2_DataFileTMIDOCore());
            Assert.Equal(9040, clsGRIBCore.ERROR_CODE);
            Assert.Equal(-9999, clsGRIBCore.Read_GRIB2_DataFileTMKEIDOCore());
            Assert.Equal(9050, clsGRIBCore.ERROR_CODE);
            // The code is cleared before the MESH call, so the 9040 checked next can only have
            // been set by that call.
            clsGRIBCore.ERROR_CODE = 0;
            Assert.Equal(-9999, clsGRIBCore.Read_GRIB2_DataFileMESHCore());
            Assert.Equal(9040, clsGRIBCore.ERROR_CODE);
        }
    }
}
