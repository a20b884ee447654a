/*
 * Builds GRIB2 byte images for the tests. Sec wraps any octets with a length and section number,
 * and Sec1 to Sec7 fill fixed field layouts. Message prepends section 0 and appends "7777". Write
 * and NewDir put the images into unique temporary folders. OpenAndSelectAll and Open prepare the
 * static reader state that clsGrib2Control and clsGRIBCore share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Grib2Tools.Tests
{
    /// <summary>
    /// Writes small GRIB2 files for the tests: each section from its octets, signed numbers in
    /// sign-and-magnitude form.
    /// </summary>
    internal static class Grib2Builder
    {
        /// <summary>
        /// The single reference time every built message carries. Japan shifts it by nine hours,
        /// matching the times the readers report.
        /// </summary>
        public static readonly DateTime BaseUtc = new DateTime(2001, 2, 3, 6, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Writes the magnitude big-endian in aOctets octets and sets the top bit of the first
        /// octet for a negative value. Example: N(300, 2) is 0x01 0x2C and N(-3, 2) is 0x80 0x03.
        /// The magnitude must fit in 8 * aOctets - 1 bits.
        /// </summary>
        public static byte[] N(long aValue, int aOctets)
        {
            long wMagnitude = Math.Abs(aValue);
            byte[] b = new byte[aOctets];
            for (int i = 0; i < aOctets; i++) b[aOctets - 1 - i] = (byte)(wMagnitude >> (8 * i));
            if (aValue < 0) b[0] |= 0x80;
            return b;
        }

        // A section: its length and number, then the given octets.
        public static byte[] Sec(int aNumber, params byte[][] aParts)
        {
            byte[] wBody = aParts.SelectMany(p => p).ToArray();
            // The length counts the four length octets and the number octet too, hence + 5.
            // Example: Sec2's 3-octet body gives length 8.
            return N(wBody.Length + 5, 4).Concat(new[] { (byte)aNumber }).Concat(wBody).ToArray();
        }

        public static byte[] Sec1(DateTime aUtc)
        {
            // Every field is fixed except the reference time: the year takes two octets and each
            // following part takes one.
            return Sec(1, N(34, 2), N(0, 2), N(2, 1), N(0, 1), N(1, 1), N(aUtc.Year, 2),
                       new[] { (byte)aUtc.Month, (byte)aUtc.Day, (byte)aUtc.Hour, (byte)aUtc.Minute, (byte)aUtc.Second }, N(0, 1), N(1, 1));
        }

        public static byte[] Sec2() { return Sec(2, new byte[] { 1, 2, 3 }); }

        // Template 3.0, angles in millionths of a degree.
        public static byte[] Sec3(int aNi, int aNj, int aLa1, int aLo1, int aLa2, int aLo2, int aDi, int aDj, int aTemplate = 0)
        {
            // The body always has template 3.0's layout, 72 octets in all, and aTemplate changes
            // only octets 13 to 14. A section marked 3.1 therefore still parses to its declared
            // end.
            return Sec(3, N(0, 1), N(aNi * aNj, 4), N(0, 1), N(0, 1), N(aTemplate, 2), N(6, 1), N(0, 1), N(0, 4), N(0, 1), N(0, 4),
                       N(0, 1), N(0, 4), N(aNi, 4), N(aNj, 4), N(0, 4), N(0, 4), N(aLa1, 4), N(aLo1, 4), N(48, 1),
                       N(aLa2, 4), N(aLo2, 4), N(aDi, 4), N(aDj, 4), N(0, 1));
        }

        public static byte[] Sec4(int aCategory, int aNumber, int aUnit, int aForecast, int aSurface = 1, int aSurfaceValue = 0)
        {
            // Produces a 34-octet section in template 4.0's layout. The unit and forecast go into
            // octets 18 and 19 to 22.
            return Sec(4, N(0, 2), N(0, 2), N(aCategory, 1), N(aNumber, 1), N(2, 1), N(0, 1), N(31, 1), N(0, 2), N(0, 1),
                       N(aUnit, 1), N(aForecast, 4), N(aSurface, 1), N(0, 1), N(aSurfaceValue, 4), N(255, 1), N(0, 1), N(0, 4));
        }

        public static byte[] Sec5(int aCount, float aR, int aE, int aD, int aBits, int aTemplate = 0)
        {
            // GetBytes yields machine order, so the octets are reversed on little-endian hosts to
            // put the IEEE single big-endian in the file.
            byte[] wR = BitConverter.GetBytes(aR);
            if (BitConverter.IsLittleEndian) Array.Reverse(wR);
            return Sec(5, N(aCount, 4), N(aTemplate, 2), wR, N(aE, 2), N(aD, 2), N(aBits, 1), N(0, 1));
        }

        /// <summary>
        /// A 6-octet section whose only content is the indicator, with no bit map after it.
        /// </summary>
        public static byte[] Sec6(int aIndicator = 255) { return Sec(6, N(aIndicator, 1)); }

        // Packs each X in aBits bits, most significant bit first.
        public static byte[] Sec7(int aBits, params int[] aX)
        {
            // Rounded up to whole octets. Example: 6 values of 8 bits take 6 octets, and 3 values
            // of 5 bits (15 bits) take 2.
            byte[] wData = new byte[(aX.Length * aBits + 7) / 8];
            long wPos = 0;
            foreach (int x in aX)
                for (int b = aBits - 1; b >= 0; b--, wPos++)
                    if (((x >> b) & 1) == 1) wData[wPos >> 3] |= (byte)(0x80 >> (int)(wPos & 7));
            return Sec(7, wData);
        }

        // Sections 5 to 7 for values X / 10 (8 bits each).
        public static byte[] Data(params int[] aX)
        {
            // Section 5's point count is the number of values, so it always agrees with what Sec7
            // packs.
            return Sec5(aX.Length, 0f, 0, 1, 8).Concat(Sec6()).Concat(Sec7(8, aX)).ToArray();
        }

        public static byte[] Message(params byte[][] aSections)
        {
            byte[] wBody = aSections.SelectMany(p => p).ToArray();
            // The total length adds 16 octets for section 0 itself and 4 for the closing "7777" to
            // the body. Octet 8 carries edition 2.
            byte[] wSec0 = Encoding.ASCII.GetBytes("GRIB").Concat(N(0, 2)).Concat(N(0, 1)).Concat(N(2, 1)).Concat(N(wBody.Length + 20, 8)).ToArray();
            return wSec0.Concat(wBody).Concat(Encoding.ASCII.GetBytes("7777")).ToArray();
        }

        // A 3 x 2 grid (latitudes 36, 35.5, 35; longitudes 139, 140) with two products of
        // temperature (0, 0) at forecast hours 0 and 3, in one message.
        public static readonly byte[] Grid = Sec3(2, 3, 36000000, 139000000, 35000000, 140000000, 1000000, 500000);

        public static byte[] TwoProducts()
        {
            // Section 3 appears once and covers both following groups of section 4 to 7, so both
            // products share Grid.
            return Message(Sec1(BaseUtc), Grid, Sec4(0, 0, 1, 0), Data(1, 2, 3, 4, 5, 6), Sec4(0, 0, 1, 3), Data(11, 12, 13, 14, 15, 16));
        }

        public static string Write(string aDir, string aName, params byte[][] aMessages)
        {
            Directory.CreateDirectory(aDir);
            string wFile = Path.Combine(aDir, aName);
            // Messages are concatenated back to back in one file, as the readers walk them.
            File.WriteAllBytes(wFile, aMessages.SelectMany(p => p).ToArray());
            return wFile;
        }

        public static string NewDir()
        {
            // A GUID per call keeps tests from sharing or overwriting each other's files.
            string wDir = Path.Combine(Path.GetTempPath(), "grib2tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(wDir);
            return wDir;
        }

        // Opens aFile as a caller does, counts its products and selects them all.
        public static int OpenAndSelectAll(string aFile)
        {
            // Logging is turned off so that counting does not fill the log.
            clsGrib2Control.GRIB2LOG_FLAG = false;
            clsGrib2Control.GRIB2_Initialize(aFile);
            int wCount = clsGRIBCore.Core_Count_GRIB_HeaderData();
            // Counting sizes SELECT_OUT with every entry 0; this loop marks every product for
            // output.
            for (int i = 0; i < wCount; i++) clsParameterCategorys.SELECT_OUT[i] = 1;
            // Closing here leaves the readers to open the file themselves, as a caller would.
            clsGrib2Control.GRIB2_CloseFile();
            return wCount;
        }

        public static FileStream Open(string aFile)
        {
            // A fresh log buffer, so each test only sees its own entries. The file is opened
            // read-only.
            clsGrib2Control.GRIB2LOG_DATA = new StringBuilder();
            return new FileStream(aFile, FileMode.Open, FileAccess.Read);
        }

        public static DateTime Japan(DateTime aUtc) { return aUtc.AddHours(9); }
    }
}
