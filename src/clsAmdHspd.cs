using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Grib2Tools
{
    /// <summary>
    /// Turns the per-latitude files of Write_GRIB2_DataTM into time series per grid point.
    /// </summary>
    public class clsAmdHspd
    {
        /// <summary>
        /// Writes, for each value column of aInCSVFile, aOutDir\(input name)_(longitude).CSV with
        /// a "date,time,value" line per data line dated on or after aStartDate (yyyyMMdd). With
        /// aAppend only the lines past the file's present line count are added. Returns 0; -1
        /// when the input is missing or lacks its two header lines.
        /// </summary>
        public static int MAKE_CSVTIMES_FILEs(string aInCSVFile, string aOutDir, string aStartDate, bool aAppend)
        {
            if (File.Exists(aInCSVFile) == false) return -1;

            string[] wLines = File.ReadAllLines(aInCSVFile, Encoding.Default);
            if (wLines.Length < 2 || wLines[0].StartsWith(",") == false || wLines[1].StartsWith(",") == false) return -1;

            // Line 1 holds the latitude and line 2 the longitude of each value column.
            string[] wKeido = wLines[1].Split(',');
            string wName = Path.GetFileNameWithoutExtension(aInCSVFile);

            // The data lines dated on or after aStartDate, split once for all columns.
            List<string[]> wRows = new List<string[]>();
            for (int n = 2; n < wLines.Length; n++)
            {
                string[] wCells = wLines[n].Split(',');
                if (string.CompareOrdinal(wCells[0].Replace("/", ""), aStartDate) < 0) continue;
                wRows.Add(wCells);
            }

            for (int c = 2; c < wKeido.Length; c++)
            {
                List<string> wTimes = new List<string>();
                foreach (string[] wCells in wRows)
                {
                    if (wCells.Length <= c) continue;
                    wTimes.Add(wCells[0] + "," + wCells[1] + "," + wCells[c]);
                }

                string wOutFile = aOutDir + "\\" + wName + "_" + wKeido[c].Trim().Replace(".", "_") + ".CSV";
                int wHave = 0;
                if (aAppend == true && File.Exists(wOutFile) == true)
                {
                    wHave = File.ReadAllLines(wOutFile, Encoding.Default).Length;
                }
                using (StreamWriter sw = new StreamWriter(wOutFile, aAppend, Encoding.Default))
                {
                    for (int n = wHave; n < wTimes.Count; n++)
                    {
                        sw.WriteLine(wTimes[n]);
                    }
                }
            }
            return 0;
        }
    }
}
