/*
 * Byte-backed chromosome codes for special SNPs, with NotSpecial last.
 */
namespace DataAccess.TextFile
{
    public enum SpecialSNPChromosome : byte { X = 0, Y = 1, PAR = 2, MT = 3, Unknown = 4, NoCopy = 5, NotSpecial = 6}
}
