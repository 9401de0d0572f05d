/*
 * Turns text typed into the whole genome view's search box into suggestions: the text is first
 * tried as a chromosome name or a "chr:start-stop" range, and otherwise matched against annotation
 * tracks. OnPrepareSearch stores the chromosome collection and the annotation data types in
 * fields, which the background search and ParseLocationText then read. OnSearchInBackground
 * queries a fixed sequence of named annotation tracks. Some are matched on display name and some
 * on one column, and dictionaries shared between some passes drop repeated hits. When a result is
 * chosen, OnResultSelected turns its location into view coordinates and asks the view to go there,
 * showing a message when it cannot.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;
using System.Windows;
using AGATHA_ResultViews.Table.WholeGenomeView;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.VM;
using DataAccess.Interfaces;
using AGATHA_ResultViews.WholeGenomeView.Annotation;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
	public class WGVSuggestionTextBoxVM : SuggestionTextBoxVM
	{
		private readonly IWholeGenomeViewTabVM _wgv;
		private readonly IDialogService _dialogService;

		public WGVSuggestionTextBoxVM(IWholeGenomeViewTabVM wgv, IDialogService dialogService)
		{
			this._wgv = wgv;
			this._dialogService = dialogService;
		}

		/// <summary>
		/// ParseLocationText returns null until OnPrepareSearch has set this.
		/// </summary>
		private IWGVChromosomeCollection _chromosomes;
		private List<WGVDataTypeVM_Annotation> _annotationDataTypesToSearch = new List<WGVDataTypeVM_Annotation>();
		/// <summary>
		/// Rebuilds the track list on every search, so tracks removed from the view since the last
		/// search are not searched. When DataTypes is null the list stays empty, and every
		/// SearchDataType call then returns at once.
		/// </summary>
		protected override void OnPrepareSearch(SearchParameter searchParameter)
		{
			this._annotationDataTypesToSearch = new List<WGVDataTypeVM_Annotation>();
			this._chromosomes = this._wgv.Chromosomes;
			if (this._wgv.DataTypes == null)
			{
				return;
			}
			foreach (var dataType in this._wgv.DataTypes)
			{
				if (dataType.DataType == WGVDataType.Annotation)
				{
					var annotationDataType = (WGVDataTypeVM_Annotation)dataType;
					this._annotationDataTypesToSearch.Add(annotationDataType);
				}
			}
		}

		protected override void OnSearchInBackground(SearchParameter searchParameter)
		{
			// A parsed location becomes the only suggestion; annotation tracks are not searched.
			var loc = this.ParseLocationText(searchParameter.SearchText);
			if (loc != null)
			{
				this.AddSearchResult(loc);
				return;
			}

			// Text starting with "chr" that matches the "chr*:" predicate but did not parse is
			// treated as a location still being typed, so no annotation search runs.
			if (searchParameter.SearchText.Trim().IndexOf("chr", StringComparison.OrdinalIgnoreCase) == 0 &&
			    Utils.GetStringPredicate("chr*:")(searchParameter.SearchText.Trim()))
			{
				return;
			}

			// Shared only within the RefSeq gene pass, so repeated gene names at the same place
			// are dropped. Setting it to null lets the transcript pass add every match.
			var existingEntries = new Dictionary<string, WGVSuggestionResultVM>();

			// REFSEQ - GENE
			this.SearchDataType("browse_refseq",
			                    null,
			                    null,
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    existingEntries);

			existingEntries = null;

			// REFSEQ - TRANSCRIPT
			this.SearchDataType("browse_refseq",
			                    null,
			                    "name",
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    null);

			// OMIM 
			existingEntries = new Dictionary<string, WGVSuggestionResultVM>();
			// first search the description
			this.SearchDataType("browse_omim_genes",
			                    null,
			                    null,
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    existingEntries);

			// then search the gene symbol
			this.SearchDataType("browse_omim_genes",
			                    null,
			                    "geneSymbol",
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    existingEntries);
			// The OMIM description and gene-symbol passes share one dictionary. A symbol equal to
			// an already added description at the same chromosome and location is skipped.
			existingEntries = null;

			this.SearchDataType("browse_omim_phenotypes",
			                    null,
			                    null,
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    null);

			// ENSEMBL

			this.SearchDataType("browse_ensembl",
			                    null,
			                    null,
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    null);

			// the SECOND ensembl results are the transcripts
			this.SearchDataType("browse_ensembl",
			                    null,
			                    "name",
			                    searchParameter.CancelToken,
			                    searchParameter.SearchPredicate,
			                    null);

		}

		/// <summary>
		/// Finds the track by DataTypeName and uses its DisplayName as the category when none is
		/// given. It loads all annotations and matches either each DisplayName (colToSearch null)
		/// or the string value of the named column. Cancellation is checked before loading, after
		/// loading and before each annotation, so a cancelled search stops partway and keeps the
		/// results already added.
		/// </summary>
		private void SearchDataType(string annotationDataTypeString, 
		                            string searchCategoryName, 
		                            string colToSearch,
		                            CancellationToken cancelToken,
		                            Predicate<string> searchPredicate,
		                            Dictionary<string, WGVSuggestionResultVM> duplicationCheckList)
		{
			if (this._annotationDataTypesToSearch == null || cancelToken.IsCancellationRequested ||
			    this._annotationDataTypesToSearch.Count == 0)
			{
				return;
			}
			var dataType = this._annotationDataTypesToSearch.FirstOrDefault(a => a.DataTypeName == annotationDataTypeString);
			if (dataType == null)
			{
				return;
			}

			if (searchCategoryName == null)
			{
				searchCategoryName = dataType.DisplayName;
			}

			List<WGVAnnotation> annotations;
			List<ITableColumn> columns;
			dataType.LoadAnnotations(out annotations, out columns, cancelToken);

			if (cancelToken.IsCancellationRequested)
			{
				return;
			}

			if (colToSearch == null)
			{
				foreach (var anno in annotations)
				{
					if (cancelToken.IsCancellationRequested)
					{
						return;
					}

					if (!String.IsNullOrEmpty(anno.DisplayName) && searchPredicate(anno.DisplayName))
					{
						this.MyAddSearchResult(anno.DisplayName, searchCategoryName, anno.ChrKey, anno.Location, duplicationCheckList);
					}
				}
			}
			else
			{
				// The explicit cast throws if the matching column is not an IConverterTableColumn;
				// a missing column returns without results.
				var col = (IConverterTableColumn)columns.FirstOrDefault(c => c.Name == colToSearch);
				if (col == null)
				{
					return;
				}
				foreach (var anno in annotations)
				{
					string v = null;
					if (cancelToken.IsCancellationRequested)
					{
						return;
					}
					// Rows whose value cannot be read as a string, or whose value is empty, are
					// skipped.
					if (col.TryGetValue<string>(anno.Row, out v) && !String.IsNullOrEmpty(v) && searchPredicate(v))
					{
						MyAddSearchResult(v, searchCategoryName, anno.ChrKey, anno.Location, duplicationCheckList);
					}
				}
			}
		}

		/// <summary>
		/// Drops the hit when chrKey names no chromosome. With a dictionary, the key is the display
		/// text, and a hit is skipped only when text, location and chromosome all match the stored
		/// one. Otherwise the entry is overwritten. Example: "BRCA1" found twice at the same place
		/// on the same chromosome adds one result; found at two places, it adds two and keeps the
		/// second in the dictionary.
		/// </summary>
		private void MyAddSearchResult(string displayText, string category, int chrKey, GenomicLocation location, Dictionary<string, WGVSuggestionResultVM> duplicationCheckList)
		{
			var c = this._chromosomes.GetChromosome(chrKey);
			if (c == null)
			{
				return;
			}
			var result = new WGVSuggestionResultVM(displayText, category, c.Shortname, location, true);
			if (duplicationCheckList != null)
			{
				WGVSuggestionResultVM oldResult;
				if (duplicationCheckList.TryGetValue(displayText, out oldResult) &&
				    location == oldResult.Location && oldResult.ChrShortname == c.Shortname)
				{
					return;
				}
				duplicationCheckList[displayText] = result;
			}

			this.AddSearchResult(result);
		}

		/// <summary>
		/// Example: "chr1:1,000-2,000" loses spaces and commas, then "chr", giving "1:1000-2000".
		/// That is no chromosome name, so it splits into "1" and "1000-2000", finds chr1 and parses
		/// start 1000 and stop 2000. These are clamped to the chromosome's actual range. "chrX:"
		/// becomes "X" and returns the whole chromosome with its padded location.
		/// </summary>
		public WGVSuggestionResultVM ParseLocationText(string text)
		{
			if (String.IsNullOrWhiteSpace(text) || this._chromosomes == null)
			{
				return null;
			}

			text = text.Replace(" ", "");
			text = text.Replace(",", "");
			if (text.StartsWith("chr", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring(3, text.Length - 3);
			}

			if (String.IsNullOrEmpty(text))
			{
				return null;
			}

			if (text.EndsWith(":"))
			{
				text = text.Substring(0, text.Length - 1);
			}

			if (String.IsNullOrEmpty(text))
			{
				return null;
			}
			// "chr" is prefixed again, so "17" and "chr17" both resolve.
			var chr = this._chromosomes.GetChromosomeByChrName("chr" + text);
			if (chr != null)
			{
				return new WGVSuggestionResultVM(chr.Name, null, chr.Shortname, chr.PaddedChrLocation, false);
			}
			
			var parts = text.Split(':');
			if (parts.Length != 2 || String.IsNullOrEmpty(parts[0]) || String.IsNullOrEmpty(parts[1]))
			{
				return null;
			}
			chr = this._chromosomes.GetChromosomeByChrName("chr" + parts[0]);
			if (chr == null)
			{
				return null;
			}
			// A negative number adds a '-' and gives more than two parts, so it is rejected here.
			parts = parts[1].Split('-');
			if (parts.Length != 2 || String.IsNullOrEmpty(parts[0]) || String.IsNullOrEmpty(parts[1]))
			{
				return null;
			}
			long start, stop;
			if (!long.TryParse(parts[0], out start) || !long.TryParse(parts[1], out stop))
			{
				return null;
			}
			// Zero-length and reversed ranges are rejected rather than swapped.
			if (stop <= start)
			{
				return null;
			}
			if (start < chr.ActualChrLocation.Start)
			{
				start = chr.ActualChrLocation.Start;
			}
			if (stop > chr.ActualChrLocation.Stop)
			{
				stop = chr.ActualChrLocation.Stop;
			}
			return new WGVSuggestionResultVM(GenomicLocation.ToFormattedString(chr.Shortname, new GenomicLocation(start, stop)), null, chr.Shortname, new GenomicLocation(start,stop), false);
		}

		/// <summary>
		/// With no chosen suggestion, the current text is parsed, and on success the box is
		/// rewritten with the normalised display text. The chromosome is looked up again by full
		/// name. TranslatePosition maps the chromosome-relative range into the view's coordinates,
		/// and ranges shorter than MinLocationLength are refused with a message.
		/// </summary>
		protected override void OnResultSelected(SuggestionResultVM result)
		{
			if (result == null)
			{
				result = this.ParseLocationText(this.SearchText);
				if (result != null)
				{
					this.SearchText = result.DisplayText;
				}
			}

			var search = result as WGVSuggestionResultVM;
			WGVChromosomeVM chromosome = (search != null ? this._wgv.Chromosomes.GetChromosomeByChrName(search.ChrFullName) : null);
			if (search == null || chromosome == null)
			{
				this._dialogService.ShowMessage(String.Format("Unable to find or go to \"{0}\"", this.SearchText));
				return;
			}

			var location = this._wgv.Chromosomes.TranslatePosition(search.Location.Start, search.Location.Stop, chromosome.ChrKey);
			if (location.Length < this._wgv.MinLocationLength)
			{
				this._dialogService.ShowMessage(String.Format("Unable to zoom to \"{0}\" because it is too small.", this.SearchText));
				return;
			}

			this._wgv.GoToLocation(location, search.IsAnnotation);
		}

	}
}
