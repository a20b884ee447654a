namespace Grib2Tools
{
    /// <summary>
    /// The layout case each section reader switches on ("A" is the one handled), and the
    /// edition number of the open file.
    /// </summary>
    public class clsGribDataType
    {
        public static string SECTION0_CASE = "A";
        public static string SECTION1_CASE = "A";
        public static string SECTION2_CASE = "A";
        public static string SECTION3_CASE = "A";
        public static string SECTION4_CASE = "A";
        public static string SECTION5_CASE = "A";
        public static string SECTION6_CASE = "A";
        public static string SECTION7_CASE = "A";
        public static string SECTION8_CASE = "A";

        public static int GRIB_DATATYPE_NUMBER = 0;
    }
}
