/*
 * Loads annotation rows from one table of a NAGA file, places them on the known chromosomes and on
 * the whole-genome axis, and caches them for a lazily built track. LoadAnnotations loads at most
 * once per instance under a per-instance lock and hands out the cached lists. It delegates to
 * OnLoadAnnotations, which reads the name, chromosome, start, stop and extra columns, keeps rows
 * that resolve to a known chromosome, then translates and sorts them. Track builds its view model
 * on first access through the virtual CreateTrack, which the second class overrides, and OnDispose
 * releases it.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation {
    public class WGVDataTypeVM_Annotation: WGVDataTypeVM {
        private readonly ViewProperty<WGVColorMode> _colorMode;
        private readonly IWGVChromosomeCollection _chromosomes;
        private readonly INAGAFileReader _nagaFile;
        private readonly AnnotationTableInfo _annotationTableInfo;
        private readonly Action<Object, WGVAnnotation> _onTrackItemSelected;
        private readonly Action<Object, GenomicLocation> _onTrackRegionSelected;
        /// <summary>
        /// Per-instance lock: guards the one-time load and the two cached lists.
        /// </summary>
        private readonly Object _syncLock = new Object();
        /// <summary>
        /// Static lock shared by every instance, so only one reader at a time runs Initialize.
        /// </summary>
        private static readonly Object _globalSyncLock = new Object();
        /// <summary>
        /// Null until a load succeeds; reset to null on failure so the next call retries.
        /// </summary>
        private List<WGVAnnotation> _loadedAnnotations;
        private List<ITableColumn> _otherLoadedColumns;
        private WGVTrackVM_Annotation _track;

        public override WGVDataType DataType => WGVDataType.Annotation;

        public override bool HasColor2 => false;

        public override bool DrawScaleY => false;

        public override double? BaseLine => null;

        public override bool DrawGridY => false;
        public IWGVAnnotationColorRetriever AnnotationColorRetriever { get; private set; }

        public WGVDataTypeVM_Annotation(IAnalysisResult analysisResult, IDialogService dialogService, String settingsKey,
            ViewProperty<WGVColorMode> colorMode, IWGVChromosomeCollection chromosomes,
            INAGAFileReader nagaFile, AnnotationTableInfo annotationTableInfo,
            IWGVAnnotationColorRetriever annotationColorRetriever, Action<Object, GenomicLocation> onTrackRegionSelected, Action<Object, WGVAnnotation> onTrackItemSelected)
            : base(analysisResult, dialogService, WGVDefaultSettings.GetDataTypeDisplayName(annotationTableInfo.TableName), annotationTableInfo.TableName, settingsKey) {

            _colorMode = colorMode;
            _chromosomes = chromosomes;
            _nagaFile = nagaFile;
            _annotationTableInfo = annotationTableInfo;
            AnnotationColorRetriever = annotationColorRetriever;
            _onTrackItemSelected = onTrackItemSelected;
            _onTrackRegionSelected = onTrackRegionSelected;
        }

        /// <summary>
        /// Every caller gets the same list instances, not copies. A failed or cancelled first load
        /// throws here, and a later call starts over.
        /// </summary>
        public void LoadAnnotations(out List<WGVAnnotation> annotations, out List<ITableColumn> otherColumns, CancellationToken cancelToken) {
            lock (_syncLock) {
                if (_loadedAnnotations == null) {
                    try {
                        OnLoadAnnotations(out _loadedAnnotations, out _otherLoadedColumns, cancelToken);
                    } catch {
                        _loadedAnnotations = null;
                        _otherLoadedColumns = null;
                        throw;
                    }
                }
                annotations = _loadedAnnotations;
                otherColumns = _otherLoadedColumns;
            }
        }

        private void OnLoadAnnotations(out List<WGVAnnotation> annotations, out List<ITableColumn> otherColumns, CancellationToken cancelToken) {
            annotations = new List<WGVAnnotation>();
            otherColumns = new List<ITableColumn>();

            // The four main columns come first and OtherCols follow; the reader is told to read
            // exactly these.
            List<String> columns = new List<String>() { _annotationTableInfo.NameCol, _annotationTableInfo.ChrCol, _annotationTableInfo.StartCol, _annotationTableInfo.StopCol };
            columns.AddRange(_annotationTableInfo.OtherCols);

            cancelToken.ThrowIfCancellationRequested();

            using (INAGAAnnotationTableReader reader = Bootstrapper.Resolve<INAGAAnnotationTableReader>()) {
                lock (_globalSyncLock) {
                    reader.Initialize(_nagaFile.FilePath, _annotationTableInfo.TableName, _annotationTableInfo.IdColumn, columns.ToArray());
                }

                cancelToken.ThrowIfCancellationRequested();

                // If the name column is missing or not an IConverterTableColumn, both lists stay
                // empty. LoadAnnotations then caches those empty lists and never retries.
                if (!(reader.Columns.FirstOrDefault(column => String.Equals(column.Name, _annotationTableInfo.NameCol, StringComparison.InvariantCultureIgnoreCase)) is IConverterTableColumn nameColumn)) {
                    return;
                }

                // The chromosome, start and stop columns must be SQLiteTableColumn; any other type
                // ends the load with empty lists, like the name check.
                if (!(reader.Columns.FirstOrDefault(column => String.Equals(column.Name, _annotationTableInfo.ChrCol, StringComparison.InvariantCultureIgnoreCase)) is SQLiteTableColumn chrColumn)) {
                    return;
                }

                if (!(reader.Columns.FirstOrDefault(column => String.Equals(column.Name, _annotationTableInfo.StartCol, StringComparison.InvariantCultureIgnoreCase)) is SQLiteTableColumn startColumn)) {
                    return;
                }

                if (!(reader.Columns.FirstOrDefault(column => String.Equals(column.Name, _annotationTableInfo.StopCol, StringComparison.InvariantCultureIgnoreCase)) is SQLiteTableColumn stopColumn)) {
                    return;
                }

                while (reader.MoveNext()) {
                    cancelToken.ThrowIfCancellationRequested();

                    ITableRow row = reader.Current;

                    // A row is skipped when start, stop or chromosome can't be read.
                    if (startColumn.TryGetValue(row, out Int64 start) &&
                        stopColumn.TryGetValue(row, out Int64 stop) &&
                        chrColumn.TryGetValue(row, out String chrName)) {

                        WGVChromosomeVM chr = _chromosomes.GetChromosomeByChrName(chrName);
                        // Rows on chromosomes unknown to the collection are dropped.
                        if (chr != null) {
                            // The result of reading the name is ignored, so a row with no readable
                            // name is still kept with whatever name the call yields.
                            nameColumn.TryGetValue(row, out String name);

                            WGVAnnotation annotation = new WGVAnnotation(row, name, new GenomicLocation(start, stop), chr.ChrKey);
                            annotations.Add(annotation);
                        }
                    }
                }

                // otherColumns gets every reader column except the four main ones, matched on
                // exact name. For example, if OtherCols lists "Score" and "Strand", and the reader
                // returns them, only those two end up here.
                String[] mainColumnIDs = new string[] { nameColumn.Name, startColumn.Name, stopColumn.Name, chrColumn.Name };
                otherColumns.AddRange(reader.Columns.Where(column => !mainColumnIDs.Contains(column.Name)));
            }

            cancelToken.ThrowIfCancellationRequested();

            // Runs after the reader is disposed and maps each chromosome-local start/stop to the
            // genome-wide axis.
            foreach (WGVAnnotation annotation in annotations) {
                annotation.WGVLocation = _chromosomes.TranslatePosition(annotation.Location.Start, annotation.Location.Stop, annotation.ChrKey);
            }

            // Sorting by genome-wide location gives consumers the annotations in genome order,
            // whatever order the table rows came in.
            annotations.Sort((a, b) => a.WGVLocation.CompareTo(b.WGVLocation));
        }

        /// <summary>
        /// Built on first access without locking, so the first read and OnDispose must not run at
        /// the same time.
        /// </summary>
        public WGVTrackVM_Annotation Track {
            get {
                if (_track == null) {
                    _track = CreateTrack(_colorMode, _onTrackRegionSelected, _onTrackItemSelected, _chromosomes);
                }

                return _track;
            }
        }

        /// <summary>
        /// Override point that lets a subclass choose the track type while reusing the loading and
        /// caching here.
        /// </summary>
        protected virtual WGVTrackVM_Annotation CreateTrack(ViewProperty<WGVColorMode> colorMode, Action<Object, GenomicLocation> onTrackRegionSelected, Action<Object, WGVAnnotation> onTrackItemSelected, IWGVChromosomeCollection chromosomes) {
            return new WGVTrackVM_Annotation(DisplayName, null, this, colorMode, null, onTrackRegionSelected, onTrackItemSelected, chromosomes);
        }

        /// <summary>
        /// The clone gets the same constructor arguments but neither the cached annotations nor the
        /// track, so it loads and builds its own.
        /// </summary>
        protected override WGVDataTypeVM CreateClone() {
            return new WGVDataTypeVM_Annotation(AnalysisResult, DialogService, _settingsKey, _colorMode, _chromosomes, _nagaFile, _annotationTableInfo, AnnotationColorRetriever, _onTrackRegionSelected, _onTrackItemSelected);
        }

        /// <summary>
        /// The track is disposed and cleared before the base cleanup, so a later Track access would
        /// build a new one.
        /// </summary>
        protected override void OnDispose() {
            if (_track != null) {
                _track.Dispose();
                _track = null;
            }

            base.OnDispose();
        }
    }

    /// <summary>
    /// Behaves exactly like WGVDataTypeVM_Annotation and differs only in the track view model it
    /// creates.
    /// </summary>
    public class WGVDataTypeVM_Annotation2: WGVDataTypeVM_Annotation {
        public WGVDataTypeVM_Annotation2(IAnalysisResult analysisResult, IDialogService dialogService, String settingsKey, ViewProperty<WGVColorMode> colorMode, IWGVChromosomeCollection chromosomes, INAGAFileReader nagaFile, AnnotationTableInfo annotationTableInfo, IWGVAnnotationColorRetriever annotationColorRetriever, Action<Object, GenomicLocation> onTrackRegionSelected, Action<Object, WGVAnnotation> onTrackItemSelected)
            : base(analysisResult, dialogService, settingsKey, colorMode, chromosomes, nagaFile, annotationTableInfo, annotationColorRetriever, onTrackRegionSelected, onTrackItemSelected) {
        }

        protected override WGVTrackVM_Annotation CreateTrack(ViewProperty<WGVColorMode> colorMode, Action<Object, GenomicLocation> onTrackRegionSelected, Action<Object, WGVAnnotation> onTrackItemSelected, IWGVChromosomeCollection chromosomes) {
            return new WGVTrackVM_Annotation2(DisplayName, null, this, colorMode, null, onTrackRegionSelected, onTrackItemSelected, chromosomes);
        }
    }

}
