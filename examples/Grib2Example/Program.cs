using System;
using System.IO;
using Grib2Tools;

namespace Grib2Example
{
    /// <summary>
    /// Reads every product of a GRIB2 file and writes one CSV per latitude under the folder of
    /// the output file: Grib2Example (GRIB2 file) (output file)
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Grib2Example <GRIB2 file> <output file>");
                return 2;
            }
            string wInFile = Path.GetFullPath(args[0]);
            string wOutFile = Path.GetFullPath(args[1]);

            // Count the products and select them all.
            if (clsGrib2Control.GRIB2_Initialize(wInFile) == false)
            {
                clsGrib2Control.GRIB2_CloseFile();
                Console.WriteLine("not a GRIB2 file: " + wInFile);
                return 1;
            }
            int wCount = clsGRIBCore.Core_Count_GRIB_HeaderData();
            for (int i = 0; i < wCount; i++) clsParameterCategorys.SELECT_OUT[i] = 1;
            clsGrib2Control.GRIB2_CloseFile();

            // The whole grid (zero bounds), every product.
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_InFileCore = wInFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_OutFileCore = wOutFile;
            clsGRIBCore.Core_Read_GRIB2_DataFileTMIDO_SkipCntCore = wCount - 1;
            int wResult = clsGRIBCore.Read_GRIB2_DataFileTMIDOCore();

            Console.WriteLine("products: " + wCount);
            Console.WriteLine("result: " + wResult + ", ERROR_CODE: " + clsGRIBCore.ERROR_CODE);
            Console.WriteLine("written under: " + Path.Combine(Path.GetDirectoryName(wOutFile), clsGRIBCore.gGrib_DateYYYYJT));
            return wResult == 0 ? 0 : 1;
        }
    }
}
