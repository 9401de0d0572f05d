/*
 * Holds one column key, the same literal text as SNPTableColumnKeys.ID.
 */
namespace DataAccess.Constants
{
    public static class SignatureSnpTableColumnKeys
    {
        public const string ProbeSetId = "probeset_id";
    }
}
