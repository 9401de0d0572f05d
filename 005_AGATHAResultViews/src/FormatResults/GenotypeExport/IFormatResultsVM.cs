/*
 * Declares the genotype export dialog state. It covers output name and folder, file and call
 * format with the matching extension, and export options such as confidence, signal, pedigree,
 * annotations, alternate names and SNP list files. It also holds commands for browsing and
 * clearing. Settable members hold choices, while get-only IsEnabled members report which choices
 * are available. FormatGenotypingResults is the one method.
 */
using System.Collections.Generic;
using System.Windows.Input;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    public interface IFormatResultsVM
    {
        bool AdditionalDataAllChecked { get; set; }
        List<AdditionalDataColumnVM> AdditionalDataCollection { get; }
        Table.Annotation.IAnnotationSelectionVM AnnotationSelector { get; set; }
        ICommand BrowseOutputCommand { get; }
        ICommand BrowseSnpListCommand { get; }
        ICommand ClearSnpListCommand { get; }
        /// <summary>
        /// Typed as a nested type of the concrete FormatResultsVM class, so the interface cannot be
        /// used without that class.
        /// </summary>
        FormatResultsVM.CallFormats CurrentCallFormat { get; set; }
        FileFormat CurrentFileFormat { get; set; }
        bool ExportConfidence { get; set; }
        bool ExportSelectedSamplesOnly { get; set; }
        bool ExportSignal { get; set; }
        string Extension { get; }
        bool HasErrorFile { get; set; }
        bool HasErrorFolder { get; set; }
        bool HasErrorPedigree { get; set; }
        bool HasErrorSnpList { get; set; }
        /// <summary>
        /// Get-only, next to the settable IsCallsFileChecked, so the two are separate values.
        /// </summary>
        bool IncludeCallsFile { get; }
        bool IsCallsFileChecked { get; set; }
        bool IsEnabledAltProbesetNames { get; }
        bool IsEnabledAltSampleNames { get; }
        bool IsEnabledAnnotationData { get; }
        bool IsEnabledBestProbeSet { get; }
        bool IsEnabledCallFormats { get; }
        bool IsEnabledConfidence { get; }
        bool IsEnabledSelectedSamples { get; }
        bool IsEnabledSignal { get; }
        bool IsExportUseAltProbesetNames { get; set; }
        bool IsExportUseAltSampleNames { get; set; }
        bool IsIncludePedigree { get; set; }
        bool IsPedigreeEnabled { get; }
        bool IsSeparatorBetweenAlleles { get; set; }
        bool IsUseAnnotation { get; set; }
        string OutputFolder { get; set; }
        string OutputName { get; set; }
        string SelectedSnpListFile { get; set; }
        string SnpListFile { get; set; }
        /// <summary>
        /// A mutable List exposed with a setter, so both the reference and its contents can be
        /// replaced or changed.
        /// </summary>
        List<string> SuitcaseSnpList { get; set; }
        bool UseBestProbeSetAsFilter { get; set; }
        bool UseStandardChromosomes { get; set; }

        bool IsEnabledStandardChromsomes { get; }

        void FormatGenotypingResults();
    }
}
