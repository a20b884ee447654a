namespace Grib2Tools
{
    /// <summary>
    /// The products to write: one entry per section 4 block of the file, 1 to write it.
    /// Count_GRIB_HeaderDataCore sizes it; the caller sets the entries.
    /// </summary>
    public class clsParameterCategorys
    {
        public static int[] SELECT_OUT = new int[0];
    }
}
