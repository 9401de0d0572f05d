/*
 * Builds a histogram track from a segment table: for each stretch of the genome it holds a segment
 * whose count is raised once for every sample row that covers it, and draws these as vertical bars
 * into a bitmap. GetBitmapSource runs on the caller's thread, returns a cached bitmap when every
 * render parameter matches, and otherwise records the newest LoadTrackRequest and marks the
 * previous one obsolete. GetBitmapSource_Background, run inline or on a Task, turns the rows
 * grouped by chromosome into non-overlapping segments by splitting them against a per-chromosome
 * linked list, draws them with OnDrawBitmap, and publishes the bitmap. It then increments
 * RefreshFlag so the view asks again. All cache fields are shared through SyncObject, and
 * ClearCache or Update discard them so the next request rebuilds everything from the tables.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using DataAccess;
using AGATHA_Resources;
using System.Linq;

namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
	/// <summary>
	/// Selection, tooltips and labels are not supported by this track; only region queries and
	/// bitmap rendering do real work.
	/// </summary>
	public class WGVTrackVM_Histogram : WGVSelectableTrackVM<HistogramSegment>
	{
		public ITableVM SampleTable { get; private set; }

		public string SegmentType { get; private set; }

		public IWGVChromosomeCollection Chromosomes { get; private set; }

		public ITableVM SegmentTable { get; private set; }

		public override WGVTrackType TrackType => WGVTrackType.Histogram;

		private int _maxSampleCount;
		/// <summary>
		/// int.MinValue is a size no request can have, so the first call never hits the cache and
		/// always counts as a size change.
		/// </summary>
		private int _lastWidth = int.MinValue;
		private int _lastHeight = int.MinValue;
		/// <summary>
		/// Lower bound for the auto-scaled Y maximum, used both as a sample count and as a
		/// percentage.
		/// </summary>
		private const int AUTO_SCALE_MIN = 5;

		private GraphRange _lastRangeY;
		private GenomicLocation _lastLocation;
		private BitmapSource _lastBitmapSource;
		private Color _lastTrackDataColor1;
		private Color _lastTrackDataColor2;
		/// <summary>
		/// Raw rows grouped by chromosome short name; they are kept only until the background pass
		/// has turned them into _histogramSegments.
		/// </summary>
		private Dictionary<string, List<SegmentRow>> _segmentRowsByChr;
		private List<HistogramSegment> _histogramSegments;
		private int _totalSampleCount;

		/// <summary>
		/// Newest request to render; a background loop whose own request was obsoleted switches to
		/// this one, and null means ClearCache ran and the loop should stop.
		/// </summary>
		private LoadTrackRequest _loadRequest;

		public WGVTrackVM_Histogram(string segmentType,
		                            ITableVM sampleTable,
		                            ITableVM segmentTable,
		                            IWGVChromosomeCollection chromosomes,
		                            WGVDataTypeVM_Histogram dataType,
		                            Action<object, GenomicLocation> onTrackRegionSelected,
		                            Action<object, HistogramSegment> onTrackItemSelected)
			: base(dataType.DisplayName, null, dataType, null, null, onTrackRegionSelected, onTrackItemSelected)
		{
			this.SampleTable = sampleTable;
			this.SegmentType = segmentType;
			this.SegmentTable = segmentTable;
			this.Chromosomes = chromosomes;
		}

		/// <summary>
		/// Clearing first and then bumping RefreshFlag makes the view request a bitmap, which
		/// reloads rows from SegmentTable.
		/// </summary>
		public void Update()
		{
			ClearCache();
			this.RefreshFlag++;
		}

		/// <summary>
		/// Returns the segments overlapping region, or an empty list while segments are still being
		/// built.
		/// </summary>
		public IList<HistogramSegment> GetRegionSegments(GenomicLocation region)
		{
			List<HistogramSegment> histogramSegments;
			// Only the list reference is read under the lock; the scan below runs on that snapshot
			// without holding it.
			lock (this.SyncObject)
			{
				histogramSegments = this.HistogramSegments;
			}
			
			if (histogramSegments == null || histogramSegments.Count == 0)
			{
				return new List<HistogramSegment>(0);
			}

			var resultSegments = new List<HistogramSegment>();
			foreach(var segment in histogramSegments)
			{
				// The early exit assumes the list is ordered by WGVLocation.Start, which holds
				// when TranslatePosition keeps the chromosome order used in LoadHistogramSegments.
				if(segment.WGVLocation.Start > region.Stop)
				{
					break;
				}

				if(segment.WGVLocation.Overlaps(region))
				{
					resultSegments.Add(segment);
				}
			}

			return resultSegments;
		}

		public List<HistogramSegment> HistogramSegments => this._histogramSegments;

		public int TotalSampleCount => this._totalSampleCount;

		/// <summary>
		/// Loops until it has drawn the most recent request: each pass may build segments, draws,
		/// then under syncObj publishes the result and checks whether a newer request arrived
		/// meanwhile.
		/// </summary>
		private void GetBitmapSource_Background(LoadTrackRequest loadRequest, Dictionary<string, List<SegmentRow>> segmentRowsByChr, List<HistogramSegment> histogramSegments, bool usePercentage, int totalSampleCount, object syncObj)
		{
			try
			{
				while (true)
				{
					// A request obsoleted before work starts is swapped for the current one; a
					// null current request means the cache was cleared, so the loop ends.
					if (loadRequest.Obsoleted)
					{
						lock (syncObj)
						{
							if (this._loadRequest == null)
							{
								this.IsLoading = false;
								return;
							}

							loadRequest = this._loadRequest;
						}
					}

					if (histogramSegments == null)
					{
						if (segmentRowsByChr == null)
						{
							this.IsLoading = false;
							return;
						}

						// Segments are built at most once per loop run; the local variable keeps
						// them for later passes.
						histogramSegments = LoadHistogramSegments(segmentRowsByChr);
						int maxSampleCount = 0;
						foreach (var segment in histogramSegments)
						{
							maxSampleCount = Math.Max(segment.SampleCount, maxSampleCount);
						}

						lock (syncObj)
						{
							//Remember the data so we don't need to re-calculated them when scrolling.
							this._histogramSegments = histogramSegments;
							// Dropping the raw rows once segments exist stops GetBitmapSource from
							// reloading them, since it only reloads when both are null.
							this._segmentRowsByChr = null;
							this._maxSampleCount = maxSampleCount;

							//Update the auto-scale, for Y-axis
							var autoScaleRange = CalculateAutoScaleRange();
							// Recomputing the auto-scale here keeps the Y axis in step with the
							// new maximum count.
							this.TrackDataType.UpdateAutoScaleIfNeeded(autoScaleRange.Min, autoScaleRange.Max);
						}
					}

					// These obsolete checks between costly steps restart the loop so an outdated
					// request is not drawn to completion.
					if (loadRequest.Obsoleted)
					{
						continue;
					}


					BitmapSource result = this._lastBitmapSource;
					var itemLocations = new List<SelectableItemInfo<HistogramSegment>>();
					// The DirectBitmap is disposed after its contents are copied; freezing the
					// copy lets the UI thread read a BitmapSource made on this thread.
					using (var bitmap = new DirectBitmap(loadRequest.Width, loadRequest.Height))
					{
						if(loadRequest.Obsoleted)
						{
							continue;
						}

						int color1 = loadRequest.TrackDataColor1.ToDrawingColor().ToArgb();
						int color2 = loadRequest.TrackDataColor2.ToDrawingColor().ToArgb();
						this.OnDrawBitmap(bitmap, loadRequest.Location, loadRequest.Width, loadRequest.Height, loadRequest.RangeY, loadRequest.YScale, loadRequest.XScale, color1, color2, histogramSegments, itemLocations, usePercentage, totalSampleCount);
						if (loadRequest.Obsoleted)
						{
							continue;
						}

						result = bitmap.ToBitmapSource();
						result.Freeze();
					}

					// The cache key fields, bitmap and hit boxes are written together under the
					// lock so GetBitmapSource's cache check never sees a mix of two renders.
					lock (syncObj)
					{
						this._lastRangeY = loadRequest.RangeY;
						this._lastWidth = loadRequest.Width;
						this._lastHeight = loadRequest.Height;
						this._lastLocation = loadRequest.Location;
						this._lastTrackDataColor1 = loadRequest.TrackDataColor1;
						this._lastTrackDataColor2 = loadRequest.TrackDataColor2;
						this._lastBitmapSource = result;
						this.ItemLocations.Clear();
						this.ItemLocations.AddRange(itemLocations);

						bool isRegenerationNeeded = false;

						// If a newer request exists, the loop runs again with it; otherwise
						// loading ends and RefreshFlag tells the view to fetch the new bitmap.
						if(this._loadRequest != null && (loadRequest.Obsoleted || loadRequest.HasChanged(this._loadRequest)))
						{
							loadRequest = this._loadRequest;
							isRegenerationNeeded = true;
						}

						if(!isRegenerationNeeded)
						{
							//Made sure the WGVColumn get updated, since this is done in a background thread
							this.IsLoading = false;
							this.RefreshFlag++;
							return;
						}
					}
				}
			}
			catch
			{
				// Runs on exceptions, so a later call can start a new load. Every return clears the
				// flag itself; those that look for a newer request do it under that lock.
				this.IsLoading = false;
				throw;
			}
		}


		/// <summary>
		/// Never blocks on a background render: it returns the matching cached bitmap, or the
		/// previous one (null at first) while rendering continues. labels is always null.
		/// </summary>
		public override BitmapSource GetBitmapSource(int width,
		                                             int height,
		                                             GenomicLocation location,
		                                             GraphRange rangeY,
		                                             double xScale,
		                                             double yScale,
		                                             out WGVTrackItemLabelList labels)
		{
			labels = null;

			var trackDataColor1 = this.TrackDataColor1;
			// The second color, 0.6 alpha-blended, is used for chromosomes that are not marked as
			// primary color.
			var trackDataColor2 = trackDataColor1.GetAlphaBlendedColor(0.6);

			lock (this.SyncObject)
			{
				// The blended color is compared because it is part of the rendered output,
				// alongside the base color.
				if (this._lastBitmapSource != null && this._histogramSegments != null && this._lastRangeY == rangeY && this._lastWidth == width && this._lastHeight == height && this._lastLocation == location && this._lastTrackDataColor1 == this.TrackDataColor1 && this._lastTrackDataColor2 == trackDataColor2)
				{
					return this._lastBitmapSource;
				}

				//No need to request locations for the items
				this.ItemLocations.Clear();

				var loadRequest = new LoadTrackRequest(width, height, location, rangeY, xScale, yScale, trackDataColor1, trackDataColor2);
				// An identical request keeps the existing one, so repeated calls with the same
				// parameters do not cancel a render in progress.
				if(this._loadRequest == null || this._loadRequest.HasChanged(loadRequest))
				{
					//Cancel the previous request
					if(this._loadRequest != null)
					{
						this._loadRequest.Obsoleted = true;
					}

					this._loadRequest = loadRequest;
				}


				// Rows are read from the table only when neither rows nor built segments are
				// cached, as after ClearCache.
				if(this._histogramSegments == null && this._segmentRowsByChr == null)
				{
					this._segmentRowsByChr = this.LoadSegmentRowsByChrs(out this._totalSampleCount);
				}

				this._totalSampleCount = this.SampleTable.Collection.Count;

				// Rendering moves to a background task when segments still need building, when
				// there are more than a million, or when the size changed; for example scrolling
				// at a fixed size with 5000 built segments renders inline.
				bool loadInBgThread = this._histogramSegments == null || this._histogramSegments.Count > 1000000 || this._lastWidth != width || this._lastHeight != height;

				Dictionary<string, List<SegmentRow>> bg_segmentRowsByChr = this._segmentRowsByChr;
				List<HistogramSegment> bg_histogramSegments = this._histogramSegments;
				bool bg_usePercentage = this.TrackDataType.UsePercentage;
				int bg_totalSampleCount = this._totalSampleCount;
				// While a load runs no second one starts; the running loop picks up _loadRequest
				// because the one it holds was marked obsolete above.
				if (!this.IsLoading)
				{
					if (loadInBgThread)
					{
						this.IsLoading = true;
						// The lambda reads this._loadRequest when the task starts, not when it is
						// queued.
						Task.Run(() => GetBitmapSource_Background(this._loadRequest, bg_segmentRowsByChr, bg_histogramSegments, bg_usePercentage, bg_totalSampleCount, this.SyncObject));
					}
					else
					{
						//When in the foreground thread we don't need to make sure the track keep refreshing due to changes in data.
						this.GetBitmapSource_Background(this._loadRequest, bg_segmentRowsByChr, bg_histogramSegments, bg_usePercentage, bg_totalSampleCount, new object());
					}
				}

				// After an inline render this is the new bitmap; after starting a task it is the
				// previous one or null.
				return this._lastBitmapSource;
			}
		}

		/// <summary>
		/// Y grows downwards: the bar top is (yMax - value) * yScale and the baseline is yMax *
		/// yScale, clamped to the bitmap height.
		/// </summary>
		protected virtual void OnDrawBitmap(DirectBitmap bitmap, GenomicLocation location, int width, int height, GraphRange rangeY, double yScale, double xScale, int color1, int color2, List<HistogramSegment> histogramSegments, List<SelectableItemInfo<HistogramSegment>> segmentLocations, bool usePercentage, int totalSampleCount)
		{
			// With no samples nothing is drawn, which also avoids dividing by zero in percentage
			// mode.
			if (totalSampleCount == 0)
			{
				return;
			}

			long locStart = location.Start;
			double yMax = rangeY.Max;
			string curChrShortname = null;
			int color = color1;
			// Segments starting more than 1000 past the view end stop the loop, relying on the
			// list being sorted by start.
			long maxPos = location.Stop + 1000;
			int maxY = height - 1;
			double totalSampleCountDouble = (double) totalSampleCount;

			foreach (var item in histogramSegments)
			{
				if (!location.Overlaps(item.WGVLocation))
				{
					if (item.WGVLocation.Start > maxPos)
					{
						return;
					}

					continue;
				}

				int y1;
				if (usePercentage)
				{
					// Percentage example: 4 of 20 samples is 20; with yMax 50 and yScale 2, y1 =
					// (50 - 20) * 2 = 60 and y2 = 100.
					y1 = ((yMax - item.SampleCount * 100d / totalSampleCountDouble) * yScale).FastRound();
				}
				else
				{
					y1 = ((yMax - item.SampleCount) * yScale).FastRound();
				}

				int y2 = (yMax * yScale).FastRound();
				// The swap keeps y1 as the smaller value before clamping and filling.
				if (y1 > y2)
				{
					int temp = y1;
					y1 = y2;
					y2 = temp;
				}

				if (y1 < 0)
				{
					y1 = 0;
				}

				if(y2 > maxY)
				{
					y2 = maxY;
				}

				// The chromosome is looked up only when the short name changes, compared ignoring
				// case; an unknown chromosome gets the primary color.
				if (string.IsNullOrEmpty(curChrShortname) ||
				    !string.Equals(curChrShortname, item.ChrShortname, StringComparison.InvariantCultureIgnoreCase))
				{
					curChrShortname = item.ChrShortname;
					var chromosome = this.Chromosomes.GetChromosome(curChrShortname);
					color = chromosome == null || chromosome.IsPrimaryColor ? color1 : color2;
				}

				// X is the offset from the view start scaled to pixels, e.g. start 1500, view
				// start 1000, xScale 0.1 gives x1 = 50.
				var x1 = ((item.WGVLocation.Start - locStart) * xScale).FastRound();
				var x2 = ((item.WGVLocation.Stop - locStart) * xScale).FastRound();
				bitmap.FillRectangle(x1, y1, x2, y2, color);
				// These hit boxes end up in ItemLocations for pointer lookups on the drawn bars.
				segmentLocations.Add(new SelectableItemInfo<HistogramSegment>(x1, x2, y1, y2, item));
			}
		}

		/// <summary>
		/// Restores the same sentinels the fields start with and drops the built data, so the next
		/// GetBitmapSource misses the cache and reloads rows.
		/// </summary>
		public override void ClearCache()
		{
			lock (this.SyncObject)
			{
				this._lastRangeY = default(GraphRange);
				this._lastWidth = int.MinValue;
				this._lastHeight = int.MinValue;
				this._lastTrackDataColor1 = default(Color);
				this._lastTrackDataColor2 = default(Color);
				this._histogramSegments = null;
				this._segmentRowsByChr = null;
				this._lastLocation = default(GenomicLocation);
				this._lastBitmapSource = null;
				this.ItemLocations.Clear();
				this._totalSampleCount = 0;

				if(this._loadRequest != null)
				{
					// Obsoleting and nulling the request makes a running background loop exit at
					// its next obsolete check.
					this._loadRequest.Obsoleted = true;
					this._loadRequest = null;
				}
			}
		}

		/// <summary>
		/// Chromosomes are processed in AllChromosomes order, so rows for chromosomes not in that
		/// collection are left out; positions are then mapped to whole-genome coordinates.
		/// </summary>
		private List<HistogramSegment> LoadHistogramSegments(Dictionary<string, List<SegmentRow>> segmentRowsByChrs)
		{
			var result = new List<HistogramSegment>();
			foreach (var chromosome in this.Chromosomes.AllChromosomes)
			{
				if (segmentRowsByChrs.TryGetValue(chromosome.Shortname, out var chrSegmentRows))
				{
					LoadChromosomeHistogramSegments(chromosome, chrSegmentRows, result);
				}
			}

			foreach (var segment in result)
			{
				segment.WGVLocation = this.Chromosomes.TranslatePosition(segment.Start, segment.Stop, segment.ChrShortname);
			}

			return result;
		}

		/// <summary>
		/// Groups readable rows by chromosome and counts distinct sample filenames; if any of the
		/// four required columns is missing, an empty dictionary results and the track draws
		/// nothing.
		/// </summary>
		private Dictionary<string, List<SegmentRow>> LoadSegmentRowsByChrs(out int totalSampleCount)
		{
			totalSampleCount = 0;
			var segmentRowsByChrs = new Dictionary<string, List<SegmentRow>>();

			var columnStartPosition = this.SegmentTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Start Position"))?.GetLongValueRetriever();
			var columnStopPosition = this.SegmentTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Stop Position"))?.GetIntValueRetriever();
			var columnChromosome = this.SegmentTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Chromosome"))?.GetStringValueRetriever();
			var columnSampleFilename = this.SegmentTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Sample Filename"))?.GetStringValueRetriever();
			if(columnStartPosition == null || columnStopPosition == null || columnChromosome == null || columnSampleFilename == null)
			{
				return segmentRowsByChrs;
			}

			var sampleSet = new HashSet<string>();
			foreach(var row in this.SegmentTable.Collection)
			{
				// A row with any value that cannot be read is skipped entirely.
				if(!columnStartPosition.TryGetValue(row, out long longStartPosition) ||
				   !columnStopPosition.TryGetValue(row, out int intStopPosition) ||
				   !columnChromosome.TryGetValue(row, out string chromosome) ||
				   !columnSampleFilename.TryGetValue(row, out string sampleFilename))
				{
					continue;
				}

				// Start is read as long and stop as int, and both are cast to uint for the segment
				// arithmetic.
				var startPosition = (uint) longStartPosition;
				var stopPosition = (uint) intStopPosition;

				string chrShortname = chromosome;
				if(!segmentRowsByChrs.TryGetValue(chrShortname, out var segmentRows))
				{
					segmentRows = new List<SegmentRow>();
					segmentRowsByChrs[chrShortname] = segmentRows;
				}

				segmentRows.Add(new SegmentRow(startPosition, stopPosition, sampleFilename));
				sampleSet.Add(sampleFilename);
			}

			totalSampleCount = sampleSet.Count;
			return segmentRowsByChrs;
		}

		/// <summary>
		/// Sorts the chromosome's rows in place by sample name (case-insensitive), then start, then
		/// stop, then merges them one at a time into a linked list of non-overlapping segments.
		/// </summary>
		private void LoadChromosomeHistogramSegments(WGVChromosomeVM chromosome, List<SegmentRow> segmentsList, List<HistogramSegment> resultHistogramSegments)
		{
			segmentsList.Sort((a, b) =>
			                  {
								  int sampleNameCompare = string.Compare(a.SampleName, 0, b.SampleName, 0, int.MaxValue, StringComparison.CurrentCultureIgnoreCase);
				                  if(sampleNameCompare != 0)
				                  {
					                  return sampleNameCompare;
				                  }

				                  sampleNameCompare = a.Start.CompareTo(b.Start);
				                  if (sampleNameCompare == 0)
				                  {
					                  return a.Stop.CompareTo(b.Stop);
				                  }

				                  return sampleNameCompare;
			                  });

			var linkedList = new HistogramSegmentLinkedList();

			for (int i = 0; i < segmentsList.Count; i++)
			{
				var segmentRow = segmentsList[i];

				HistogramSegmentNode firstOverlap;
				HistogramSegmentNode lastOverlap;
				HistogramSegmentNode closestAfterNode;
				// A row touching existing segments splits them; otherwise it becomes a new segment
				// with one count, placed before the first segment that starts at or after its
				// stop.
				if (this.GetOverlaps(segmentRow, linkedList, out firstOverlap, out lastOverlap, out closestAfterNode))
				{
					SplitIntersections(segmentRow, firstOverlap, lastOverlap, linkedList, chromosome.Shortname);
				}
				else
				{
					var newHistogramSegment = new HistogramSegment(segmentRow.Start, segmentRow.Stop, chromosome.Shortname);
					newHistogramSegment.Increment(segmentRow.SampleName);
					linkedList.InsertSegment(newHistogramSegment, closestAfterNode);
				}
			}

			resultHistogramSegments.AddRange(linkedList.ToEnumerable());
		}

		/// <summary>
		/// One piece of a split: its range, whether the new row covers it and should add its
		/// sample, and the existing node whose sample counts it inherits, null for a gap.
		/// </summary>
		private struct IntersectionInfo
		{
			public IntersectionInfo(uint start, uint stop, bool hasSegmentRow, HistogramSegmentNode overlapNode)
			{
				this.Start = start;
				this.Stop = stop;
				this.HasSegmentRow = hasSegmentRow;
				this.OverlapNode = overlapNode;
			}

			public uint Start { get; }
			public uint Stop { get; }
			
			public HistogramSegmentNode OverlapNode { get; }
			public bool HasSegmentRow { get; }
		}

		/// <summary>
		/// Replaces the overlapped nodes with pieces; for existing [10,30) and row [20,40), ptr
		/// starts at 10 and yields [10,20) old only, [20,30) old plus row, [30,40) row only.
		/// </summary>
		private static void SplitIntersections(SegmentRow segmentRow, HistogramSegmentNode firstOverlap, HistogramSegmentNode lastOverlap, HistogramSegmentLinkedList resultLinkedList, string chrShortname)
		{
			//Simple case
			if(firstOverlap == lastOverlap && firstOverlap.Value.Start == segmentRow.Start && firstOverlap.Value.Stop == segmentRow.Stop)
			{
				firstOverlap.Value.Increment(segmentRow.SampleName);
				return;
			}

			uint ptr = Math.Min(segmentRow.Start, firstOverlap.Value.Start);
			var intersections = new List<IntersectionInfo>();

			var curNode = firstOverlap;
			for (;;)
			{
				var curSegment = curNode.Value;

				//Gap between this new segmentRow and the existing one
				if (ptr < curSegment.Start)
				{
					intersections.Add(new IntersectionInfo(ptr, curSegment.Start, true, null));
					ptr = curSegment.Start;
				}

				//SegmentRow instersection
				if (curSegment.Start < segmentRow.Start)
				{
					intersections.Add(new IntersectionInfo(ptr, segmentRow.Start, false, curNode));
					ptr = segmentRow.Start;
				}

				//Overshoot
				if (curSegment.Stop > segmentRow.Stop)
				{
					intersections.Add(new IntersectionInfo(ptr, segmentRow.Stop, true, curNode));
					ptr = segmentRow.Stop;
					intersections.Add(new IntersectionInfo(ptr, curSegment.Stop, false, curNode));
					ptr = curSegment.Stop;
				}
				else
				{
					intersections.Add(new IntersectionInfo(ptr, curSegment.Stop, true, curNode));
					ptr = curSegment.Stop;
				}

				if (curNode == lastOverlap)
				{
					break;
				}

				curNode = curNode.Next;
			}

			//still need to account for remaining new segmentRow after last overlap
			if (ptr < segmentRow.Stop)
			{
				intersections.Add(new IntersectionInfo(ptr, segmentRow.Stop, true, null));
			}

			// The neighbours are taken before removal so the new pieces go back into the same
			// place in the list.
			var prevNode = firstOverlap.Prev;
			var nextNode = lastOverlap.Next;

			if (firstOverlap == lastOverlap)
			{
				resultLinkedList.Remove(firstOverlap);
			}
			else
			{
				resultLinkedList.RemoveMultipleNodes(firstOverlap, lastOverlap);
			}

			//Now, rebuild the list
			var newSegments = new List<HistogramSegment>(intersections.Count);
			foreach (var item in intersections)
			{
				var newSegment = new HistogramSegment(item.Start, item.Stop, chrShortname);
				if (item.OverlapNode != null)
				{
					newSegment.CopySampleInfo(item.OverlapNode.Value);
				}

				if (item.HasSegmentRow)
				{
					newSegment.Increment(segmentRow.SampleName);
				}

				newSegments.Add(newSegment);
			}

			resultLinkedList.AddNodesBetween(prevNode, nextNode, newSegments);
		}

		/// <summary>
		/// Scans from the head; overlapping nodes are contiguous, so the scan ends at the first
		/// node past them or the first one starting at or after the row's stop, which becomes
		/// closestAfterNode.
		/// </summary>
		private bool GetOverlaps(SegmentRow segmentRow, HistogramSegmentLinkedList resultLinkedList, out HistogramSegmentNode firstOverlap, out HistogramSegmentNode lastOverlap, out HistogramSegmentNode closestAfterNode)
		{
			var curNode = resultLinkedList.First;

			firstOverlap = null;
			lastOverlap = null;
			closestAfterNode = null;
			if (curNode == null)
			{
				//Becomes the first item!
				return false;
			}

			bool foundOverlap = false;
			while (curNode != null)
			{
				//Found an item that start after this sampleRow.  We looped sequentially and will continue looping anyway.  So it is safe to break here.
				if(curNode.Value.Start >= segmentRow.Stop)
				{
					closestAfterNode = curNode;
					break;
				}

				if (Intersect(curNode.Value, segmentRow))
				{
					if(!foundOverlap)
					{
						foundOverlap = true;
						firstOverlap = curNode;
					}

					lastOverlap = curNode;
				}
				else if(foundOverlap)
				{
					break;
				}

				curNode = curNode.Next;
			}

			// closestAfterNode stays null when the scan runs off the end of the list.
			if(!foundOverlap)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Intervals are half-open: segment [10,20) and row [20,30) give 10 &lt;= 20 but 20 &gt; 20
		/// is false, so they do not intersect.
		/// </summary>
		private static bool Intersect(HistogramSegment histogramSegment, SegmentRow segmentRow)
		{
			//Yes this can be simplified, but don't simplify it first to keep track of which exact segmentRow has this intersection!
			if (histogramSegment.Start <= segmentRow.Start)
			{
				return histogramSegment.Stop > segmentRow.Start;
			}

			return histogramSegment.Start < segmentRow.Stop;
		}

		/// <summary>
		/// Percentage mode: max(5, maxCount / total * 100), rounded to a nice range and clamped to
		/// 0..100; count mode: 0 to max(5, maxCount), so a maximum of 3 gives 0..5.
		/// </summary>
		private GraphRange CalculateAutoScaleRange()
		{
			if (this.TrackDataType.UsePercentage && this._totalSampleCount > 0)
			{
				//As a percentage of total sample count
				var graphRange = new GraphRange(0, Math.Max(AUTO_SCALE_MIN, (double)this._maxSampleCount / (double) this._totalSampleCount * 100d));
				graphRange = GraphHelper.RoundToNiceRange(graphRange);

				return new GraphRange(Math.Max(0, graphRange.Min), 
				                      Math.Min(100, graphRange.Max));
			}

			return new GraphRange(0, Math.Max(Convert.ToInt32(AUTO_SCALE_MIN), this._maxSampleCount));
		}

		/// <summary>
		/// Returns false with 0 and 0 until the background pass has built segments and set
		/// _maxSampleCount.
		/// </summary>
		public override bool GetMinAndMax(out double min, out double max)
		{
			if (this._maxSampleCount > 0)
			{
				var range = this.CalculateAutoScaleRange();
				min = range.Min;
				max = range.Max;
				return true;
			}

			min = 0;
			max = 0;
			return false;
		}

		public override bool IsItemSelected(HistogramSegment item)
		{
			return false;
		}

		public override void ClearSelection()
		{
		}

		public override GenomicLocation? GetSelectedItemsLocation()
		{
			//Not supported
			return null;
		}

		protected override List<Tuple<string, string>> OnGetToolTipInfos(HistogramSegment item)
		{
			return null;
		}

		/// <summary>
		/// Snapshot of one render's parameters; Obsoleted is volatile so the background thread sees
		/// the flag set from the calling thread without taking the lock.
		/// </summary>
		private class LoadTrackRequest
		{
			public readonly int Width;
			public readonly int Height;
			public readonly GenomicLocation Location;
			public readonly GraphRange RangeY;
			public readonly double XScale;
			public readonly double YScale;
			public Color TrackDataColor1;
			public Color TrackDataColor2;
			public volatile bool Obsoleted;

			public LoadTrackRequest(int width, 
			                        int height, 
			                        GenomicLocation location, 
			                        GraphRange rangeY, 
			                        double xScale, 
			                        double yScale, 
			                        Color trackDataColor1, 
			                        Color trackDataColor2)
			{
				this.Width = width;
				this.Height = height;
				this.Location = location;
				this.RangeY = rangeY;
				this.XScale = xScale;
				this.YScale = yScale;
				this.TrackDataColor1 = trackDataColor1;
				this.TrackDataColor2 = trackDataColor2;
			}

			/// <summary>
			/// Compares every render parameter but not Obsoleted, so an obsolete request equal to a
			/// new one counts as unchanged.
			/// </summary>
			public bool HasChanged(LoadTrackRequest other)
			{
				if (this.Width != other.Width ||
				    this.Height != other.Height ||
				    this.Location != other.Location ||
				    this.RangeY != other.RangeY ||
				    this.XScale != other.XScale ||
				    this.YScale != other.YScale ||
				    this.TrackDataColor1 != other.TrackDataColor1 ||
				    this.TrackDataColor2 != other.TrackDataColor2)
				{
					return true;
				}

				return false;
			}
		}
	}
}
