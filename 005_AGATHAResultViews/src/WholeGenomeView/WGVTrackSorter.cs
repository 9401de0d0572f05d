/*
 * Orders track view models for display. Tracks are ranked first by a fixed order of track type,
 * then, for sample tracks, by sample and data type in a sequence chosen by the sort mode, and last
 * by data-type display index. SortTracks builds a comparer for one sort mode and sorts the list in
 * place.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView
{
	public class WGVTrackSorter : IComparer<WGVTrackVM>
	{
		readonly WGVSortMode _sortMode;

		/// <summary>
		/// Private, so comparers are created only inside SortTracks.
		/// </summary>
		WGVTrackSorter( WGVSortMode sortMode )
		{
			_sortMode = sortMode;
		}

		public static void SortTracks( List<WGVTrackVM> tracks, WGVSortMode sortMode )
		{
			try
			{
				tracks.Sort( new WGVTrackSorter( sortMode ) );
			}
			catch (Exception)
			{
				// このCatch分を通ることは無いはず。perlの比較処理とCSの比較処理の結果に齟齬がありInvalid operation exception起きる
			}
		}

		public int Compare(WGVTrackVM x, WGVTrackVM y)
		{
			if (x == null && y == null)
				return 0;

			int result;

			// 1. TrackTypeで並び替える
			int i = x==null ? -1 : GetTrackTypeSortIndex(x.TrackType);
			// A null track ranks -1, before every real type (0 to 4). A null therefore ends the
			// comparison in this step and never reaches the later steps that read its members.
			result = i.CompareTo(y == null ? -1 : GetTrackTypeSortIndex(y.TrackType));
			if (result != 0)
				return result;

			//2. Track Typeが同じならSample順（SortModeがByDataTypeならData Type順）で並び替える
			if (IsSampleTrack(x) && IsSampleTrack(y))
			{
				// ByDataType groups by data type first, then puts SampleName before DataTypeName
				// and other tracks, then orders by sample. Other modes order by sample first.
				if (_sortMode == WGVSortMode.ByDataType)
				{
					// SortModeがByDataType：Data Type順→Sample順
					i = GetTrackDataTypeDisplayIndex(x);
					result = i.CompareTo( GetTrackDataTypeDisplayIndex( y ) );
					if (result != 0)
						return result;

					i = GetSampleTrackTypeSortIndex(x.TrackType);
					result = i.CompareTo( GetSampleTrackTypeSortIndex( y.TrackType ) );
					if (result != 0)
						return result;

					// A DataTypeName track counts as a sample track with no Sample; it ranks -1
					// here.
					i = x.Sample == null ? -1 : x.Sample.DisplayIndex;
					result = i.CompareTo( y.Sample == null ? -1 : y.Sample.DisplayIndex );
					if (result != 0)
						return result;
				}
				else
				{
					// SortModeがByDataType以外：Sample順→Data Type順
					i = x.Sample == null ? -1 : x.Sample.DisplayIndex;
					result = i.CompareTo( y.Sample == null ? -1 : y.Sample.DisplayIndex );
					if (result != 0)
						return result;

					i = GetSampleTrackTypeSortIndex( x.TrackType );
					result = i.CompareTo( GetSampleTrackTypeSortIndex( y.TrackType ) );
					if (result != 0)
						return result;
				}
			}

			// 3. Object Typeで並び替える
			i = GetTrackDataTypeDisplayIndex(x);
			// This step also breaks ties between non-sample tracks. Tracks that are still equal
			// return 0, and List.Sort does not keep their earlier relative order.
			result = i.CompareTo(GetTrackDataTypeDisplayIndex(y));
			if (result != 0)
				return result;

			return 0;
		}

		private static int GetTrackDataTypeDisplayIndex(WGVTrackVM track)
		{
			if (track.TrackDataType != null)
				return track.TrackDataType.DisplayIndex;
			else
				return -1;
		}

		/// <summary>
		/// Sample tracks and other unlisted types rank 2, between Histogram and RegionFile.
		/// </summary>
		static int GetTrackTypeSortIndex(WGVTrackType trackType)
		{
			switch (trackType)
			{
				case WGVTrackType.Info: return 0;
				case WGVTrackType.Histogram: return 1;
				case WGVTrackType.RegionFile: return 3;
				case WGVTrackType.Annotation: return 4;
			}
			return 2;
		}


		static int GetSampleTrackTypeSortIndex(WGVTrackType trackType)
		{
			switch (trackType)
			{
				case WGVTrackType.SampleName: return 0;
				case WGVTrackType.DataTypeName: return 1;
			}
			return 2;
		}


		/// <summary>
		/// サンプルトラックかどうかを判定する。
		/// </summary>
		/// <returns></returns>
		static bool IsSampleTrack(WGVTrackVM track)
		{
			return (track.Sample != null || track.TrackType == WGVTrackType.DataTypeName);
		}
	};
}
