/*
 * Shows a summary document in a FlowDocumentScrollViewer and rebuilds it from a factory when
 * content changes. Reload moves onto the UI thread, marks a rebuild as pending, and builds at once
 * only while the viewer is enabled; otherwise OnEnabledChanged builds it when the viewer becomes
 * enabled. The viewer's Loaded handler subscribes to enablement changes and triggers the first
 * load, and IsClosing stops each path.
 */
using System.Windows;
using System.Windows.Controls;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Summary
{
    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl, IReloadableView
    {
        private readonly SummaryDocumentFactory _summaryDocumentFactory;
        public FlowDocumentScrollViewer Viewer => _viewer;

        /// <summary>
        /// Set by Reload and cleared by ReloadDocument, so a disabled viewer rebuilds once when it
        /// is enabled again.
        /// </summary>
        bool _needReloadDocument;

        public SummaryView(SummaryDocumentFactory summaryDocumentFactory)
            : this()
        {
            _summaryDocumentFactory = summaryDocumentFactory;
        }

        /// <summary>
        /// This constructor leaves the factory null, so Reload and ReloadDocument then do nothing.
        /// </summary>
        public SummaryView()
        {
            InitializeComponent();
        }

        void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && _needReloadDocument && !IsClosing)
            {
                ReloadDocument();
            }
        }

        private void ReloadDocument()
        {
            if (IsClosing)
            {
                return;
            }

            // Cleared before the null checks, so a missing factory or viewer drops the pending
            // rebuild.
            _needReloadDocument = false;

            if (_summaryDocumentFactory == null)
            {
                return;
            }

            if (_viewer == null)
            {
                return;
            }

            _viewer.Document = _summaryDocumentFactory.CreateDocument();

            if (_viewer.Document == null)
            {
                return;
            }

            _viewer.Document.MinPageWidth = 900;
            // 900 minus 48 and 36 gives a column width of 816.
            _viewer.Document.ColumnWidth = 900 - 48 - 36;
            _viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
        }

        public void Reload()
        {
            if (IsClosing)
            {
                return;
            }

            if (_summaryDocumentFactory == null)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the caller until the UI thread has run Reload.
                Dispatcher.Invoke(Reload);
                return;
            }

            _needReloadDocument = true;

            if (_viewer.IsEnabled)
            {
                ReloadDocument();
            }
        }

        public bool IsClosing { get; set; }

        public void OnSummaryContentChanged(object sender, DatabindableEventArgs e)
        {
            Reload();
        }

        private void _viewer_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsClosing)
            {
                return;
            }

            // Added on each Loaded event, so a repeated Loaded subscribes the handler again.
            _viewer.IsEnabledChanged += OnEnabledChanged;
            Reload();
        }
    }
}
