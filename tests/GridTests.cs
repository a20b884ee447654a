/*
 * Tests how clsGRIBCore goes from a built GRIB2 file to the grid in memory: product counting,
 * choosing a product's grid by skip count, the values-to-grid check, and valid-time derivation.
 * The tests set the static fields directly before each call, since these methods read their inputs
 * from shared static state rather than parameters. The files are written into mDir, which
 * GribTestBase provides.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Grib2Tools.Tests.Grib2Builder;

namespace Grib2Tools.Tests
{
    /// <summary>
    /// From a product to the grid in memory: counting, the grid of a product, the conversion and
    /// the valid time.
    /// </summary>
    public class GridTests : GribTestBase
    {
        private static byte[] Product(int aForecast, int aValues)
        {
            // Unit 1 with the given forecast, followed by sections 5 to 7 carrying the values 1 to
            // aValues.
            return Sec4(0, 0, 1, aForecast).Concat(Data(Enumerable.Range(1, aValues).ToArray())).ToArray();
        }

        // Message 1: section 2, a grid with two products (4-7 repeated), a southern grid with
        // one (3-7 repeated); message 2: a grid of template 3.1 with one product.
        private string RepeatedSectionsFile()
        {
            // Ni 2 and Nj 11: latitudes from -10.5 down to -11.5 in steps of 0.1 (11 rows) and
            // longitudes -20 to -19.75 in steps of 0.25 (2 columns), so 22 values.
            byte[] wSouth = Sec3(2, 11, -10500000, -20000000, -11500000, -19750000, 250000, 100000);
            // Marked template 3.1, so the reader keeps only the common octets of this grid.
            byte[] wRotated = Sec3(1, 1, 0, 0, 0, 0, 0, 0, 1);
            return Write(mDir, "rep.grib2",
                         Message(Sec1(BaseUtc), Sec2(), Grid, Product(0, 6), Product(1, 6), wSouth, Product(2, 22)),
                         Message(Sec1(BaseUtc), wRotated, Product(3, 1)));
        }

        [Fact]
        public void Count_WalksEveryMessageAndRepeatedSection_AsTheReadersDo()
        {
            // Before any file is opened in this test, counting fails with 9200.
            Assert.Equal(-1, clsGRIBCore.Count_GRIB_HeaderDataCore());
            Assert.Equal(9200, clsGRIBCore.ERROR_CODE);

            string wFile = RepeatedSectionsFile();
            clsGrib2Control.GRIB2_Initialize(wFile);
            // The position is moved so the later assert can show that counting restores it.
            clsGrib2Control.raf.Seek(10, SeekOrigin.Begin);
            Assert.Equal(0, clsGRIBCore.Count_GRIB_HeaderDataCore());
            Assert.Equal(10, clsGrib2Control.raf.Position);
            Assert.Equal(4, clsGRIBCore.Core_Count_GRIB_HeaderData_GribSectionCnt);
            // Four section 4s across both messages, and SELECT_OUT resized to four entries with
            // none selected.
            Assert.Equal(4, clsGRIBCore.gSECTION4_MAXCnt);
            Assert.Equal(new int[4], clsParameterCategorys.SELECT_OUT);
            clsGrib2Control.GRIB2_CloseFile();

            clsGrib2Control.GRIB2LOG_FLAG = true;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_InFileCore = wFile;
            // A skip count past every product makes the reader walk the whole file, so the log
            // records every section while the call still returns 0.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMKEIDO_SkipCntCore = 9999;
            Assert.Equal(0, clsGRIBCore.Read_GRIB2_DataFileTMKEIDOCore());
            string[] wLog = clsGrib2Control.GRIB2LOG_DATA.ToString().Split('\n').Select(s => s.Trim()).ToArray();
            // Two messages give two section 0 and two section 8 headers. There is one section 2,
            // three grids, and four products in sections 4 and 7; sections 5 and 6 are not counted
            // here.
            Assert.Equal(new[] { 2, 1, 3, 4, 4, 2 }, new[] { "0", "2", "3", "4", "7", "8" }.Select(n => wLog.Count(s => s == "[ SECTION " + n + " ]")));
        }

        [Fact]
        public void FileRead_TakesTheGridOfTheProductAfterSkipCnt()
        {
            clsGrib2Control.GRIB2_Initialize(RepeatedSectionsFile());
            // Checked again at the end: the position survives even a failed read.
            clsGrib2Control.raf.Seek(100, SeekOrigin.Begin);

            clsGRIBCore.Core_FileRead_GRIB2_HeaderData_SkipCnt = -1;
            // Skip count -1 takes the first product, which lies on Grid: 3 rows and 2 columns.
            Assert.Equal(0, clsGRIBCore.FileRead_GRIB2_HeaderDataCore());
            Assert.Equal(new[] { 3.0, 2 }, new double[] { clsGRIBCore.gIdo_Cnt, clsGRIBCore.gKeido_Cnt });

            // The third product has the southern grid: axes from the integer millionths.
            clsGRIBCore.Core_FileRead_GRIB2_HeaderData_SkipCnt = 1;
            Assert.Equal(0, clsGRIBCore.FileRead_GRIB2_HeaderDataCore());
            Assert.Equal(new[] { 11.0, 2, -10.5, -11.5, -20, -19.75, 0.1, 0.25 },
                         new double[] { clsGRIBCore.gIdo_Cnt, clsGRIBCore.gKeido_Cnt, clsGRIBCore.gIdo_Start, clsGRIBCore.gIdo_End,
                                        clsGRIBCore.gKeido_Start, clsGRIBCore.gKeido_End, clsGRIBCore.gIdo_Dt, clsGRIBCore.gKeido_Dt });
            Assert.Equal(new[] { -10.5, -10.6, -10.7, -10.8, -10.9, -11, -11.1, -11.2, -11.3, -11.4, -11.5 }, clsGRIBCore.gIdo_XYData);
            Assert.Equal(new[] { -20, -19.75 }, clsGRIBCore.gKeido_XYData);

            clsGRIBCore.Core_FileRead_GRIB2_HeaderData_SkipCnt = 2;
            // The fourth product lies on the template 3.1 grid, which is refused with 9212.
            Assert.Equal(-1, clsGRIBCore.FileRead_GRIB2_HeaderDataCore());
            Assert.Equal(9212, clsGRIBCore.ERROR_CODE);

            clsGRIBCore.Core_FileRead_GRIB2_HeaderData_SkipCnt = 3;
            // There is no fifth product, so the call gives 9211.
            Assert.Equal(-1, clsGRIBCore.FileRead_GRIB2_HeaderDataCore());
            Assert.Equal(9211, clsGRIBCore.ERROR_CODE);
            Assert.Equal(100, clsGrib2Control.raf.Position);
            clsGrib2Control.GRIB2_CloseFile();
        }

        [Fact]
        public void Convert_RefusesValuesThatDoNotFillTheGrid()
        {
            clsGRIBCore.gIdo_Cnt = 2;
            clsGRIBCore.gKeido_Cnt = 2;
            Grib2Section7.DATA_VALUES = new double[] { 1, 2, 3 };
            // A 2 x 2 grid needs 4 values, and 3 are refused.
            Assert.Equal(-1, clsGRIBCore.Write_GRIB2_Convert_DataCore2());
            Assert.Equal(9220, clsGRIBCore.ERROR_CODE);
            Grib2Section7.DATA_VALUES = null;
            // Reset first so the next assert shows that null input sets 9220 on its own.
            clsGRIBCore.ERROR_CODE = 0;
            Assert.Equal(-1, clsGRIBCore.Write_GRIB2_Convert_DataCore2());
            Assert.Equal(9220, clsGRIBCore.ERROR_CODE);
        }

        [Theory]
        [InlineData(0, 90, 90)]
        [InlineData(1, 20, 1200)]
        [InlineData(2, 2, 2880)]
        public void MakeTime_AddsTheForecastInItsUnit(int aUnit, int aForecast, int aMinutes)
        {
            Grib2Section1.DATA_BASE_TIME = BaseUtc;
            Grib2Section1.DATA_JAPAN_TIME = Japan(BaseUtc);
            Grib2Section4.DATA_18 = aUnit;
            Grib2Section4.DATA_19_22 = aForecast;
            // Count 3 puts the valid time at index 2. The one-entry table is grown to three, and
            // the earlier slots stay default.
            clsGrib2Control.SECTION4_COUNTS = 3;
            DateTime[] wTable = new DateTime[1];

            Assert.Equal(0, clsGRIBCore.Make_Time_Data(ref wTable));

            DateTime wValid = Japan(BaseUtc.AddMinutes(aMinutes));
            Assert.Equal(wValid.ToString("yyyy/MM/dd HH:mm:ss"), clsGRIBCore.gGrib_DateTime);
            // The file time string uses the base time, not the valid time.
            Assert.Equal(Japan(BaseUtc).ToString("yyyyMMddHHmmss"), clsGRIBCore.gGrib_JAPAN_FILE_DATETIME_STR);
            Assert.Equal(new[] { default(DateTime), default(DateTime), wValid }, wTable);
        }

        [Fact]
        public void MakeTime_RefusesOtherUnits_AndHeadersAreEmptyForOtherDataTypes()
        {
            // 13 is not one of units 0, 1 or 2, so the time is refused with 9230.
            Grib2Section4.DATA_18 = 13;
            DateTime[] wTable = new DateTime[0];
            Assert.Equal(-1, clsGRIBCore.Make_Time_Data(ref wTable));
            Assert.Equal(9230, clsGRIBCore.ERROR_CODE);
            // Header strings for data type 1 come back empty.
            Assert.Equal("", clsGRIBCore.GET_Headers_StringData(1, true));
        }
    }
}
