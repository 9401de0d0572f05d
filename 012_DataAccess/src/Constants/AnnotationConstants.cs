/*
 * Names of the tables, columns and keys in an annotation SQLite file, plus the short display names
 * that AnnotationTableReader uses when it builds its queries and renames or converts columns.
 */
namespace DataAccess.Constants
{
    public static class AnnotationConstants
    {
        /// <summary>
        /// Table name in Annotation DB
        /// </summary>
        public const string ANNOTATION_TABLE_NAME = "Annotations";
        public const string ANNOTATION_LOCALIZATION_TABLE_NAME = "Localization";
        public const string CHROMOSOME_TABLE_NAME = "Chromosome";
        /// <summary>
        /// AnnotationTableReader.Initialize passes this as the ID column, and the base reader fails
        /// initialization when the result set lacks it.
        /// </summary>
        public const string ANNOTATION_TABLE_ID_COLUMN_NAME = "ProbeSet_ID";
        public const string AFFY_SNP_ID_COLUMN_NAME = "Affy_SNP_ID";
        public const string AFFY_SNP_ID_COLUMN_SHORTNAME = "affy_snp_id_annot";
        public const string AFFY_SNP_ID_COLUMN_SHORTNAME_LOWER = "affy_snp_id_annot";
        public const string CHROMOSOME_COLUMN_NAME = "Chromosome";
        public const string CHROMOSOME_COLUMN_SHORTNAME = "chr_annot";
        public const string BIOALLELE_A_ILLUMINA_COLUMN_SHORTNAME = "alleleb_annot";
        public const string BIOALLELE_B_ILLUMINA_COLUMN_SHORTNAME = "allelea_annot";

        /// <summary>
        /// Annotation file basic information(key-value)
        /// </summary>
        public const string ANNOTATION_INFO_TABLE_NAME = "Information";
        public const string ANNOTATION_INFO_KEY = "key";
        public const string ANNOTATION_INFO_VALUE = "value";
        /// <summary>
        /// This key is looked up in the Information table, ignoring case, and its value becomes the
        /// reader's ArrayType.
        /// </summary>
        public const string ARRAY_TYPE_KEY_NAME = "array_type";

        /// <summary>
        /// Any column whose name matches one of these, ignoring case, gets the chromosome
        /// number-to-name converter.
        /// </summary>
        public static readonly string[] CHROMOSOME_ALIAS = new string[] { CHROMOSOME_COLUMN_NAME, CHROMOSOME_COLUMN_SHORTNAME };
        /// <summary>
        /// This and CHROMOSOME_TABLE_KEY_COLUMN_NAME name the same key column; OnInitialize pairs
        /// it with the short name column to turn stored chromosome numbers into text.
        /// </summary>
        public const string CHROMOSOME_TABLE_NUMBER_COLUMN_NAME = "key";
        public const string CHROMOSOME_TABLE_NAME_COLUMN_NAME = "shortname"; // Use short name as is in localization
        public const string CHROMOSOME_TABLE_KEY_COLUMN_NAME = "key";
        public const string CHROMOSOME_TABLE_SHORT_NAME_COLUMN_NAME = "shortname";
    }
}
