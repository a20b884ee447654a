/*
 * Checks each GRIB2 section reader on its own, using small files from Grib2Builder: the static
 * fields it fills, where it leaves the stream, and the error code it sets when it refuses. The
 * readers share one FileStream and advance it section by section, so each test reads the sections
 * in file order. The tests often assert the stream position to prove that a reader consumed
 * exactly its own section. Later readers depend on earlier ones: section 7 unpacks with the
 * reference value, scales and bit width kept by section 5.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static Grib2Tools.Tests.Grib2Builder;

namespace Grib2Tools.Tests
{
    /// <summary>
    /// The section readers and the file check, on files written by Grib2Builder.
    /// </summary>
    public class SectionTests : GribTestBase
    {
        [Fact]
        public void Section1_ReadsFieldsAndJapanTime_AndRefusesAnotherSection()
        {
            // 15:00 UTC on the last day of a year falls at midnight of the next year in Japan
            // time. The Japan strings must therefore roll the year, month, day and hour over
            // together.
            DateTime wUtc = new DateTime(2017, 12, 31, 15, 0, 0, DateTimeKind.Utc);
            DateTime wJapan = Japan(wUtc);
            using (FileStream raf = Open(Write(mDir, "s1", Sec1(wUtc), Sec4(0, 0, 1, 0))))
            {
                Assert.True(Grib2Section1.Read_Section1(raf));
                // Octets 1 to 4 give the section length, 21, which is also where the stream stands
                // after the read. The year, month, day and hour fields stay in UTC.
                Assert.Equal(new[] { 21, 1, 34, 2017, 12, 31, 15, 1 },
                             new[] { Grib2Section1.DATA_1_4, Grib2Section1.DATA_5, Grib2Section1.DATA_6_7, Grib2Section1.DATA_13_14,
                                     Grib2Section1.DATA_15, Grib2Section1.DATA_16, Grib2Section1.DATA_17, Grib2Section1.DATA_21 });
                Assert.Equal("2017/12/31 15:00:00", Grib2Section1.DATA_BASE_TIMESTR);
                Assert.Equal(wJapan.ToString("yyyy/MM/dd HH:mm:ss"), Grib2Section1.DATA_JAPAN_TIMESTR);
                Assert.Equal(wJapan.ToString("yyyy MM dd HH"), string.Join(" ", Grib2Section1.DATA_JAPAN_YYYYSTR, Grib2Section1.DATA_JAPAN_MMMMSTR,
                                                                           Grib2Section1.DATA_JAPAN_DDDDSTR, Grib2Section1.DATA_JAPAN_HHHHSTR));
                Assert.Equal(21, raf.Position);

                // The stream now stands at section 4, which Read_Section1 refuses with -9900
                // instead of reading it.
                Assert.False(Grib2Section1.Read_Section1(raf));
                Assert.Equal(-9900, Grib2Section1.ERROR_CODE);
            }
        }

        [Fact]
        public void Section8_FindsTheMarkerAfterAFalseStart_OrFails()
        {
            // The first "77" is broken by "x", so the search must restart. The marker found at
            // offset 3 ends at 7, leaving the stream just before "AB".
            using (FileStream raf = Open(Write(mDir, "s8", Encoding.ASCII.GetBytes("77x7777AB"))))
            {
                Assert.True(Grib2Section8.Read_Section8(raf));
                Assert.Equal(7, raf.Position);
            }
            using (FileStream raf = Open(Write(mDir, "s8bad", Encoding.ASCII.GetBytes("77x77"))))
            {
                // Only "77" follows the "x", so the file ends before a full marker.
                Assert.False(Grib2Section8.Read_Section8(raf));
            }
        }

        // A message on a southern grid with negative E and D, read section by section.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Sections_ReadAMessage_WithOrWithoutSection2_AndSignedNumbers(bool aSection2)
        {
            // The grid corners lie at a negative latitude. GRIB2 stores signed numbers as sign and
            // magnitude, so DATA_47_50 must come back as -10500000.
            byte[] wGrid = Sec3(2, 1, -10500000, 350000000, -10500000, 351000000, 1000000, 1000000);
            byte[] wData = Sec5(2, 1.5f, -1, -2, 4).Concat(Sec6()).Concat(Sec7(4, 3, 15)).ToArray();
            byte[][] wSections = aSection2 ? new[] { Sec1(BaseUtc), Sec2(), wGrid, Sec4(0, 0, 1, 0), wData }
                                           : new[] { Sec1(BaseUtc), wGrid, Sec4(0, 0, 1, 0), wData };
            using (FileStream raf = Open(Write(mDir, "msg", Message(wSections))))
            {
                Assert.True(Grib2Section0.Read_Section0(raf) && Grib2Section1.Read_Section1(raf));
                Assert.True(Grib2Section2.Read_Section2(raf));
                // Section 0 is 16 octets and section 1 is 21, so the stream is at 37. With section
                // 2 present, Read_Section2 consumes its 8 octets; without it, the reader returns
                // true without moving.
                Assert.Equal(aSection2 ? 45 : 37, raf.Position);
                Assert.True(Grib2Section3.Read_Section3(raf) && Grib2Section4.Read_Section4(raf) && Grib2Section5.Read_Section5(raf)
                            && Grib2Section6.Read_Section6(raf) && Grib2Section7.Read_Section7(raf, true));

                Assert.Equal(-10500000, Grib2Section3.DATA_47_50);
                Assert.Equal(new[] { -1, -2 }, new[] { Grib2Section5.DATA_16_17, Grib2Section5.DATA_18_19 });
                // (1.5 + X / 2) * 100
                Assert.Equal(new[] { 300.0, 900.0 }, Grib2Section7.DATA_VALUES);
                // Four more octets read cleanly, so section 7 left the stream at the next
                // section's start.
                Assert.Equal(926365495, GribNumbers.int4(raf));
            }
        }

        [Fact]
        public void Section7_WithZeroBits_GivesTheReferenceValueEverywhere()
        {
            // Three points, reference 2.5, decimal scale 1 and zero bits. With no packed data,
            // every value is 2.5 / 10 = 0.25.
            using (FileStream raf = Open(Write(mDir, "zero", Sec5(3, 2.5f, 0, 1, 0), Sec6(), Sec7(0))))
            {
                Assert.True(Grib2Section5.Read_Section5(raf) && Grib2Section6.Read_Section6(raf) && Grib2Section7.Read_Section7(raf, true));
                Assert.Equal(new[] { 0.25, 0.25, 0.25 }, Grib2Section7.DATA_VALUES);
            }
        }

        [Fact]
        public void Refusals_NotGribEditionOneAndOtherPacking()
        {
            byte[] wEdition1 = Message(Sec1(BaseUtc));
            // Octet 8 of section 0 holds the edition number, and this sets it to 1.
            wEdition1[7] = 1;
            string wFile = Write(mDir, "ed1", wEdition1);
            Assert.False(clsGrib2Control.GRIB2_Initialize(wFile));
            // The type check still records edition 1 even though initialization fails.
            Assert.Equal(1, clsGribDataType.GRIB_DATATYPE_NUMBER);
            Assert.False(Grib2Section0.Read_Section0(clsGrib2Control.raf));
            Assert.Equal(-9911, Grib2Section0.ERROR_CODE);
            // A file that starts "GRID" instead of "GRIB" is refused with a different code.
            Assert.False(clsGrib2Control.GRIB2_Initialize(Write(mDir, "text", Encoding.ASCII.GetBytes("GRID file, not GRIB"))));
            Assert.False(Grib2Section0.Read_Section0(clsGrib2Control.raf));
            Assert.Equal(-9910, Grib2Section0.ERROR_CODE);
            Assert.False(clsGrib2Control.GRIB2_Initialize(Path.Combine(mDir, "missing")));

            // Complex packing (5.3) can be skipped but not unpacked; nor can a bit map.
            using (FileStream raf = Open(Write(mDir, "s7", Sec5(2, 0f, 0, 0, 8, 3), Sec6(), Sec7(8, 1, 2), Sec6(0), Sec7(8, 1, 2))))
            {
                Assert.True(Grib2Section5.Read_Section5(raf) && Grib2Section6.Read_Section6(raf));
                long wSec7 = raf.Position;
                // With false, section 7 is skipped. With true, unpacking is refused with -9971,
                // yet the stream still moves past all 7 octets of the section so the next one can
                // be read.
                Assert.True(Grib2Section7.Read_Section7(raf, false));
                raf.Seek(wSec7, SeekOrigin.Begin);
                Assert.False(Grib2Section7.Read_Section7(raf, true));
                Assert.Equal(-9971, Grib2Section7.ERROR_CODE);
                Assert.Equal(wSec7 + 7, raf.Position);

                // Setting the template to 0, simple packing, removes the packing refusal. The next
                // failure, -9972, can then only come from the bit map.
                Grib2Section5.DATA_10_11 = 0;
                Assert.True(Grib2Section6.Read_Section6(raf));
                Assert.False(Grib2Section7.Read_Section7(raf, true));
                Assert.Equal(-9972, Grib2Section7.ERROR_CODE);
            }
        }
    }
}
