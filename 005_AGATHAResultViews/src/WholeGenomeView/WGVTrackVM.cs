/*
 * Base view model for one track: subclasses produce the track bitmap, value range and cache, while
 * this class holds the track's optional sample, data type, color mode and sort mode. The
 * constructor subscribes to change events on each non-null one, and OnDispose removes those
 * handlers, drops the references and clears the cache. Those events become property change
 * notifications. Color changes also increment RefreshFlag, so anything watching it can tell that
 * the drawing must be rebuilt.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAccess;
using AGATHA_ResultViews.Graph;
using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView
{
	/// <summary>
	/// 各Trackに対応するClass
	/// </summary>
	public abstract class WGVTrackVM : DisposableVM
	{
		private string _name;
		private int _refreshFlag;
		private bool _isLoading;

		public abstract WGVTrackType TrackType
		{
			get;
		}

		public abstract bool GetMinAndMax(out double min, out double max);

		/// <summary>
		/// Track図を描画するためのBitmapSourceの生成と、その過程で得られるラベルを返す。
		/// </summary>
		public abstract BitmapSource GetBitmapSource(
			int width, int height, GenomicLocation location, GraphRange rangeY, double xScale, double yScale,
			out WGVTrackItemLabelList labels);

		/// <summary>
		/// キャッシュのクリア
		/// </summary>
		public abstract void ClearCache();

		/// <summary>
		/// class WGVTrackを分割する要素の1つ目：どのデータ型のWGVTrackかを格納する
		/// データ型を指定しないWGVTrackの場合、nullを取る
		/// </summary>
		public WGVDataTypeVM TrackDataType { get; private set; }

		/// <summary>
		/// class WGVTrackを分割する要素の2つ目：どのサンプルのWGVTrackかを格納する
		/// サンプルを指定しないWGVTrackの場合、nullを取る
		/// </summary>
		public WGVSampleVM Sample { get; private set; }

		public string SampleName
		{
			get { return Sample?.SampleName; }
		}

		public System.Windows.Media.Color SampleColor
		{
			// TrackDataType, Sampleが双方ともにnullの場合、エラーを回避するため、黒色を返すようになっている（Sampleプロパティを直接参照している場合と値が意図的に変えてある）
			get { return Sample?.SampleColor ?? Colors.Black; }
		}

		/// <summary>
		/// このWGVTrackVMで描かれるBarChartの色設定を決める方法への参照
		/// ※それぞれのWGVTrackVMに対応するcolorModePropertyへの参照を格納しているため、WGVTrackControlとしての値にはなっていない
		/// </summary>
		public ViewProperty<WGVColorMode> ColorMode { get; private set; }

		/// <summary>
		/// このWGVTrackVMで描かれるBarChartの並び順を決める方法への参照
		/// ※それぞれのWGVTrackVMに対応するSortModePropertyへの参照を格納しているため、WGVTrackControlとしての値にはなっていない
		/// </summary>
		public ViewProperty<WGVSortMode> SortMode { get; private set; }






		//---------- Trackを閉じた状態で表示すべきかどうかの権限を持たせる

		/// <summary>
		/// このWGVTrackVMが格納するChartを閉じた状態で表示すべきかを判断する。閉じている場合はmarginが０になる。
		/// </summary>
		public bool CollapseEntireTrack
		{
			// True when the track has no data, or when tracks are sorted by data type and this
			// track's data type is collapsed.
			get { return (SortMode != null && SortMode.Property == WGVSortMode.ByDataType && TrackDataType != null && !TrackDataType.IsExpanded) || !HasData; }
		}

		/// <summary>
		/// Sample名を表示すべきかどうかを判断する。
		/// Sample Nameが表示されない場合、そのTrackはTrackDataTypeName若しくはRegionFileを表しているため、
		/// 優先度の問題ではなく、そのタイプ上必ず名前を持つのでDataTypeNameプロパティが存在する。
		/// </summary>
		public bool ShowSampleNameInstead
		{
			// True only in ByDataType sort mode for a track that has a sample.
			get { return SortMode != null && SortMode.Property == WGVSortMode.ByDataType && Sample != null; }
		}






		//---------- Trackの描画に必要な色をSampleとDataTypeいずれを参照すべきかの決定権と、その色を保持する変数



		/// <summary>
		/// Track描画に必要な色を返す。
		/// Track描画に使う色はSampleよりDataTypeが優先されるProperty。こちらを参照した方が、TrackColor優先順位判定が一度で済むので速度面ではこちらを使ったほうがいい…
		/// …はずだが、diffrentialの色の参照はなぜかImmutableのためできないためSample主導の色設定に統一されている。
		/// </summary>
		public virtual System.Windows.Media.Color TrackDataColor1
		{
			// BySample mode with a sample uses the sample color. Every other case, including
			// BySample with no sample, uses the data type color, or black when there is no data
			// type.
			get
			{
				//Trackの色がSample毎に設定可能であり、かつSampleがnullでない場合はSampleのColor
				if (ColorMode != null && ColorMode.Property == WGVColorMode.BySample && Sample != null)
					return SampleColor;
				else
					return TrackDataType?.DataTypeColor1 ?? Colors.Black; // TrackDataType, Sampleが双方ともにnullの場合、エラーを回避するため、黒色を返すようになっている…（Sampleプロパティを直接参照している場合と値が意図的に変えてある）
			}
		}

		public virtual System.Windows.Media.Color TrackDataColor2
		//TrackDataColor1に説明を集約させているためless
		{
			get
			{
				if (ColorMode != null && ColorMode.Property == WGVColorMode.BySample && Sample != null)
					return SampleColor;
				else
					return TrackDataType?.DataTypeColor2 ?? Colors.Black;
			}
		}

		public string Name
		{
			get { return _name; }
			set { SetField<string>( ref _name, value, "Name" ); }
		}

		public int RefreshFlag
		{
			get { return _refreshFlag; }
			set { SetField<int>( ref _refreshFlag, value, "RefreshFlag" ); }
		}

		public bool IsLoading
		{
			get { return _isLoading; }
			set { SetField<bool>( ref _isLoading, value, "IsLoading" ); }
		}

		/// <summary>
		/// New tracks count as having data until told otherwise.
		/// </summary>
		bool _hasData = true;

		public bool HasData
		{
			get { return _hasData; }
			set
			{
				SetField<bool>( ref _hasData, value, "HasData" );
				// CollapseEntireTrack reads HasData, so it is announced as well, on every set
				// whether or not the value changed.
				OnPropertyChanged( "CollapseEntireTrack" );
			}
		}

		/// <summary>
		/// Every handler added here must be removed in OnDispose; otherwise the shared sample, data
		/// type and mode objects would keep this track alive through their events.
		/// </summary>
		public WGVTrackVM( string name, WGVSampleVM sample, WGVDataTypeVM trackDataType, ViewProperty<WGVColorMode> colorMode, ViewProperty<WGVSortMode> sortMode )
		{
			_name = name;
			Sample = sample;
			if (Sample != null)
				Sample.ColorChanged += OnSample_ColorChanged;
			TrackDataType = trackDataType;
			if (TrackDataType != null)
			{
				TrackDataType.ColorChanged += OnDataType_ColorChanged;
				TrackDataType.ExpandedChanged += OnDataType_ExpandedChanged;
			}
			ColorMode = colorMode;
			if (ColorMode != null)
				ColorMode.PropertyChanged += OnColorModeChanged;
			SortMode = sortMode;
			if (SortMode != null)
				SortMode.PropertyChanged += OnSortModeChanged;
		}

		private void OnDataType_ExpandedChanged( object sender, EventArgs e )
		{
			OnPropertyChanged( "CollapseEntireTrack" );
		}

		private void OnSortModeChanged()
		{
			OnPropertyChanged( new[] { "CollapseEntireTrack", "ShowSampleNameInstead" } );
		}

		private void OnColorModeChanged()
		{
			// Incremented because the drawn colors may now come from the other source.
			RefreshFlag++;
			OnPropertyChanged( "Color" );
		}

		private void OnDataType_ColorChanged( object sender, EventArgs e )
		{
			// The data type color matters to the drawing only when colors are taken by data type
			// or no color mode is set.
			if (this.ColorMode == null || this.ColorMode.Property == WGVColorMode.ByDataType)
			{
				RefreshFlag++;
				OnPropertyChanged( "TrackDataColor1" );
				OnPropertyChanged( "TrackDataColor2" );
			}
		}

		private void OnSample_ColorChanged( object sender, EventArgs e )
		{
			OnPropertyChanged( "SampleColor" );
			// SampleColor is announced in every mode, but the drawing is refreshed only in
			// BySample mode or when no color mode is set.
			if (this.ColorMode == null || this.ColorMode.Property == WGVColorMode.BySample)
			{
				RefreshFlag++;
				OnPropertyChanged( "TrackDataColor1" );
				OnPropertyChanged( "TrackDataColor2" );
			}
		}

		/// <summary>
		/// Handlers are removed before the references are nulled. After disposal, the track colors
		/// fall back to black and CollapseEntireTrack depends only on HasData.
		/// </summary>
		protected override void OnDispose()
		{
			if (Sample != null)
			{
				Sample.ColorChanged -= OnSample_ColorChanged;
				Sample = null;
			}
			if (TrackDataType != null)
			{
				TrackDataType.ColorChanged -= OnDataType_ColorChanged;
				TrackDataType.ExpandedChanged -= OnDataType_ExpandedChanged;
				TrackDataType = null;
			}
			if (ColorMode != null)
			{
				ColorMode.PropertyChanged -= OnColorModeChanged;
				ColorMode = null;
			}
			if (SortMode != null)
			{
				SortMode.PropertyChanged -= OnSortModeChanged;
				SortMode = null;
			}
			ClearCache();

			base.OnDispose();
		}

	};
}
