/*
 * Names four threshold key strings that all end in "-max"; two of them have a c-suffixed partner.
 */
namespace DataAccess.Constants
{
    public static class CN_QCKeys
    {
        public const string MAPD_threshold = "mapd-max";
        public const string Waviness_sdthreshold = "waviness-sd-max";
        public const string MAPDc_threshold = "mapdc-max";
        public const string Waviness_sdc_threshold = "waviness-sdc-max";
    }
}
