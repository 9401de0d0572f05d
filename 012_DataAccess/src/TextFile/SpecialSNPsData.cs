/*
 * Plain data holder for a probeset ID, chromosome, and male and female copy counts.
 */
namespace DataAccess.TextFile
{
    public class SpecialSNPsData
    {
        public string probeset_id;
        public string chr;
        public int copy_male;
        public int copy_female;
    }
}
