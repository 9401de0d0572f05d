/*
 * Supplies a copy-number segment table reader with its inputs. These are the data file in the
 * result's CNData folder and the special-SNP data from the array package's chip-type file. It also
 * adds one extra "Segment Type" column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using DataAccess.TextFile;
using DataAccess;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	public abstract class HistogramBaseCNSegmentsTableReader : CNDiscoverySegmentsTableReader
	{
		protected override string GetCNDataFile()
		{
			string cnDataFilePath = Path.Combine( AnalysisResult.FilePath, "CNData" );
			IList<string> files = Directory.EnumerateFiles( cnDataFilePath ).ToList();
			// Only a path ending in the fixed CNData file name matches, and no match returns null.
			// EnumerateFiles throws if the CNData folder does not exist.
			return ( from x in files where x.EndsWith( "CNData\\AxiomHMM.cnv.a5" ) select x ).FirstOrDefault();
		}

		protected override IDictionary<Tuple<string, int>, SpecialSNPsData> GetSpecialSNPsData()
		{
			string annotation = string.Empty;
			// The setting is tab-separated, and only its first field becomes the annotation. A
			// blank or missing setting leaves the annotation empty.
			string specialSNPsAnnotationsString = AnalysisResult.GetSetting( "Viewer.SNPSummaryTable.Annotation", null );
			if ( !string.IsNullOrWhiteSpace( specialSNPsAnnotationsString ) )
			{
				string[] specialSNPsAnnotations = specialSNPsAnnotationsString.Split( '\t' );
				if ( specialSNPsAnnotations.Length > 0 )
				{
					annotation = specialSNPsAnnotations[ 0 ];
				}
			}
			string specialSNPsFilepath = Path.Combine( LibraryService.GetPathByPackage( AnalysisResult.ArrayTypePackageName ), $"{AnalysisResult.ChipType}.specialSNPs" );
			return SpecialSNPReader.ReadSpecialSNPsFileData( specialSNPsFilepath, annotation );
		}

		protected override IList<string> GetAdditionalColumnNames()
		{
			return new List<string>() { "Segment Type" };
		}
	}
}
