using System;
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Annotation columns include: 
    /// CHR 
    /// CHR_POS
    /// CUSTOM_ID 
    /// REF_ALLELE
    /// ALT_ALLELE
    /// ProbeSetType
    /// Note: there is so many ProbeSet functions
    ///   f_PhysicalPositionA
    ///   f_PhysicalPositionB
    ///   sp_IDToResultProbeSetID_GenotypingCallable (unfiltered)
    ///   f_SNPNameToCustomID
    ///   f_CHPVariation
    ///   f_IndelAllele (columns="IdxSNP", "SNP", "Dual", "RefAllele", "TGPrimer", "NS", "ReverseRefAllele", "ReverseNS")
    ///   f_ClusterGenotypes
    ///    
    /// Note: There are other important columns (with headers - false):
    ///   CopyNumberProbesQCThreshold
    ///   AffxDoNotDesignSNP_Exists
    ///   NA_Flanking_SNPs_Exist
    ///   NA_Flanking_Indels_Exist
    ///   MISSING_EMBEDDED_SNPS
    ///   
    /// </summary>
    public interface IAnnotationTableReader : ITableReader
    {
        /// <summary>
        /// A null columns argument leaves the column choice to the implementation.
        /// </summary>
        void Initialize(string databaseFilePath, string[] columns = null);

        /// <summary>
        /// Array type read from the annotation database.
        /// </summary>
        string ArrayType { get; }

        /// <summary>
        /// Chromosome lookup keyed by an integer, with a pair of strings for each entry.
        /// </summary>
        IReadOnlyDictionary<int, Tuple<string, string>> ReadChromosomeTable();
    }
}
