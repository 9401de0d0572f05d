using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using AGATHA_AnalysisSetup;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.SNPSummary;
using AGATHA_Resources;
using DataAccess.Services;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Color = MigraDocCore.DocumentObjectModel.Color;
using Font = MigraDocCore.DocumentObjectModel.Font;
using Paragraph = System.Windows.Documents.Paragraph;
using Section = MigraDocCore.DocumentObjectModel.Section;
using Style = MigraDocCore.DocumentObjectModel.Style;
using Table = System.Windows.Documents.Table;
using Underline = MigraDocCore.DocumentObjectModel.Underline;

namespace AGATHA_ResultViews.Summary
{
    using Document = MigraDocCore.DocumentObjectModel.Document;
    using Table = System.Windows.Documents.Table;

    /// <summary>
    /// Summary tab that renders the batch summary as a FlowDocument and exports the same content to
    /// a landscape A4 PDF through MigraDoc. It reloads whenever the SNP summary tab regenerates its
    /// metrics.
    /// </summary>
    public class SummaryVM : TabVM
    {
        private readonly ILibraryService _libService;
        private readonly IDialogService _dialogService;
        private readonly IAnalysisResult _analysisResult;
        private readonly ILoggingService _loggingService;
        private readonly IConfigurationService _configurationService;
        /// <summary>
        /// Not readonly because OnDispose clears it after unsubscribing, so a second dispose does
        /// not unsubscribe twice.
        /// </summary>
        private SNPSummaryTabVM _snpSummaryTab;
        private readonly ISampleTableTabVM _sampleTableTab;

        /// <summary>
        /// Set only in CreateView, so it stays null until the view is first created. ExportToPdf
        /// calls Reload on it without a null check.
        /// </summary>
        private IReloadableView _view;
        /// <summary>
        /// Shared between ExportSummary and the deferred ExportToPdf. A second export started
        /// before the first one runs would overwrite it.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Export summary to file command (PDF)
        /// </summary>
        public ICommand ExportSummaryCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="analysisResult"></param>
        /// <param name="dialogService"></param>
        /// <param name="configurationService"></param>
        /// <param name="libService"></param>
        /// <param name="loggingService"></param>
        /// <param name="sampleTableTab"></param>
        /// <param name="snpSummaryTab"></param>
        public SummaryVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libService, ILoggingService loggingService,
                         ISampleTableTabVM sampleTableTab, SNPSummaryTabVM snpSummaryTab) : base("Summary")
        {
            ExportSummaryCommand = new GenericCommand(ExportSummary, true);

            _libService = libService;
            _dialogService = dialogService;
            _analysisResult = analysisResult;
            _loggingService = loggingService;
            _configurationService = configurationService;
            _sampleTableTab = sampleTableTab;
            _snpSummaryTab = snpSummaryTab;

            //subscribe to the regenerated event for the SNP Table (when QC threshold changes) so we can update this summary to match any changes
            if (_snpSummaryTab != null)
                _snpSummaryTab.SNPMetricsRegenerated += OnSNPMetricsRegenerated;
        }

        private void ExportSummary()
        {
            // Cancelling the dialog returns before BeginProcess, so no EndProcess is owed in that
            // case.
            if (!_dialogService.ShowSaveFileDialog("Export Summary to File", ".pdf", out _fileName, true))
                return;

            _dialogService.BeginProcess(false);
            _dialogService.ShowProgress = false;
            _dialogService.Message = "Export Summary Information to PDF...";

            // Passing false builds the export variant of the document. CreateView passes true for
            // the on-screen view.
            FlowDocument fDoc = new SummaryDocumentFactory(_libService, _analysisResult, _loggingService, _configurationService, _sampleTableTab, this, _snpSummaryTab, false).CreateDocument();
            // The conversion runs on the UI thread before the deferred call. The FlowDocument and
            // its inline UI elements belong to this thread and must be read here.
            Document mDod = FlowDocumentToMigraDoc(fDoc);

            //deferring the export lets us update the UI to show the progress bar... if we don't, everything hangs until the export finishes, which makes for odd UX
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() => { ExportToPdf(mDod); }));
        }

        /// <summary>
        /// Converts a FlowDocument to a MigraDoc Document
        /// </summary>
        /// <param name="flowDocument">FlowDocument</param>
        /// <returns>MigraDoc Document</returns>
        private Document FlowDocumentToMigraDoc(FlowDocument flowDocument)
        {
            BlockCollection blocks = flowDocument.Blocks;

            Document doc = CreateMigraDocDocument();
            Section section = doc.AddSection();
            // MigraDoc reads plain numbers as points, so each margin is about 9mm.
            section.PageSetup.BottomMargin = 25;
            section.PageSetup.TopMargin = 25;
            section.PageSetup.LeftMargin = 27;
            section.PageSetup.RightMargin = 27;
            // Orientation is not set here, so the landscape orientation from DefaultPageSetup
            // still applies.
            section.PageSetup.PageFormat = PageFormat.A4;

            bool addSpaceAfter = false;
            foreach (Block block in blocks)
            {
                //Paragraph
                if (block is Paragraph)
                {
                    Paragraph fParagraph = block as Paragraph;
                    MigraDocCore.DocumentObjectModel.Paragraph mParagraph = new MigraDocCore.DocumentObjectModel.Paragraph();

                    //Add Space between headers and tables 

                    //Add extra space after the paragraph if the previous block was a table
                    if (addSpaceAfter)
                    {
                        mParagraph.Format.SpaceBefore = 10;
                    }

                    // This runs for every paragraph block and re-adds the same style name each
                    // time. The same happens with the list styles below.
                    Style addSpaceStyle = doc.AddStyle("AddSpaceStyle", "Normal");
                    addSpaceStyle.ParagraphFormat.SpaceAfter = 10;

                    if (fParagraph != null)
                    {
                        // Halving the WPF font size and adding one makes, for example, a size-24
                        // heading render at 13pt.
                        Font font = new Font { Bold = true, Underline = Underline.Single, Size = fParagraph.FontSize / 2 + 1, Name = fParagraph.FontFamily.ToString() };

                        // Only the text of the first inline's run is taken, so any later inlines
                        // in a heading are dropped. This also throws if the paragraph has no
                        // inlines.
                        mParagraph.AddFormattedText(fParagraph.Inlines.FirstInline.ContentStart.GetTextInRun(LogicalDirection.Forward), font);
                    }

                    mParagraph.Style = "AddSpaceStyle";
                    section.Add(mParagraph);
                    // Only a table sets this flag, so only the block directly after a table gets
                    // the extra 10pt before it.
                    addSpaceAfter = false;
                }

                //Table
                if (block is Table)
                {
                    Table fTable = block as Table;
                    MigraDocCore.DocumentObjectModel.Tables.Table mTable = section.AddTable();

                    //Easier to apply a border around the whole table than build the first/last vertical and horizontal cell borders independently. 
                    mTable.Borders.Bottom.Width = 1;
                    mTable.Borders.Top.Width = 1;
                    mTable.Borders.Left.Width = 1;
                    mTable.Borders.Right.Width = 1;

                    //Sets all text to the center of the cell
                    mTable.Format.Alignment = ParagraphAlignment.Center;

                    //add a column to the MigraDoc table for each column, adjusting the width for font size
                    foreach (TableColumn col in fTable.Columns)
                    {
                        // This assumes an absolute WPF column width; Auto or Star widths would
                        // give meaningless values. For example, a 200px column becomes 110pt.
                        mTable.AddColumn(col.Width.Value / 2 + 10);
                    }

                    //for each row group object, write each row to the MigraDoc table
                    foreach (TableRowGroup group in fTable.RowGroups)
                    {
                        foreach (TableRow row in group.Rows)
                        {
                            //Add a row
                            Row mRow = mTable.AddRow();

                            //If the table row has a background (signifying it's a header) set the background color for the cell
                            if (group.Background != null)
                            {
                                // A row-group background marks a header group, so every row in
                                // that group is shaded.
                                mRow.Shading.Color = MediaColorToMigraDocColor(group.Background);
                            }

                            //add cells to the row
                            for (var i = 0; i < row.Cells.Count; i++)
                            {
                                //Add a paragraph to the table cell
                                MigraDocCore.DocumentObjectModel.Paragraph mCell1 = mRow.Cells[i].AddParagraph();

                                //Set the font for the text in the cell
                                Font font = new Font
                                {
                                    Bold = row.Cells[i].FontWeight.ToString() == "Bold",
                                    Size = row.Cells[i].FontSize / 2 + 1,
                                    Name = row.Cells[i].FontFamily.ToString()
                                };

                                //Get the paragraph object for the cell block
                                Paragraph fCell1 = row.Cells[i].Blocks.FirstBlock as Paragraph;
                                // A cell whose first block is not a Paragraph, or that has no
                                // inlines, is left empty but still takes up its column.
                                Inline inline = fCell1?.Inlines.FirstInline;

                                if (inline != null)
                                {
                                    //if the inline is a UI element (such as a check mark or checkbox) get the text property to be rendered into the table cell
                                    string s;
                                    if (inline is InlineUIContainer)
                                    {
                                        // This assumes the UI container's child is a TextBlock.
                                        // Any other control throws an InvalidCastException.
                                        s = ((System.Windows.Controls.TextBlock)((InlineUIContainer)inline).Child).Text;
                                    }

                                    //otherwise, render the text run
                                    else if (inline is Run)
                                    {
                                        s = ((Run)inline).Text;
                                    }

                                    //no other block types are rendered
                                    else
                                    {
                                        // This aborts the whole export before any PDF is written.
                                        // The exception is thrown outside the try in ExportToPdf.
                                        throw new Exception(String.Format("Unrecognized cell inline type \"{0}\".", inline));
                                    }

                                    mCell1.AddFormattedText(s, font);
                                }
                            }
                        }
                    }

                    //Keep the last row of the table with the next paragraph on the same page to keep the table from getting separated across two pages 
                    section.LastTable.Rows[0].KeepWith = section.LastTable.Rows.Count - 1;

                    addSpaceAfter = true;
                }

                //List
                if (block is System.Windows.Documents.List)
                {
                    System.Windows.Documents.List fList = block as System.Windows.Documents.List;
                    Style listStyle = doc.AddStyle("ListStyle", "Normal");
                    // The negative indent pulls list text back toward the margin, balancing the
                    // 0.8cm bullet position below.
                    listStyle.ParagraphFormat.LeftIndent = "-1cm";

                    foreach (ListItem item in fList.ListItems)
                    {
                        //Add a paragraph for the list item
                        MigraDocCore.DocumentObjectModel.Paragraph mParagraph = new MigraDocCore.DocumentObjectModel.Paragraph();

                        //List Properties to bullet point the paragraph
                        ListInfo info = new ListInfo
                        {
                            ListType = ListType.BulletList1,
                            //1cm = 4 spaces
                            NumberPosition = ("0.8cm"),
                            ContinuePreviousList = false
                        };

                        // Only the first block of each list item is rendered. An item with no
                        // Paragraph still adds an empty bulleted line.
                        Paragraph fParagraph = item.Blocks.FirstBlock as Paragraph;

                        if (fParagraph != null)
                            foreach (Inline inline in fParagraph.Inlines)
                            {
                                //Set the font for the text in the cell
                                Font font = new Font
                                {
                                    Bold = inline.FontWeight.ToString() == "Bold",
                                    Size = inline.FontSize / 2 + 1,
                                    Name = inline.FontFamily.ToString()
                                };

                                mParagraph.AddFormattedText(inline.ContentStart.GetTextInRun(LogicalDirection.Forward), font);
                            }

                        mParagraph.Style = "ListStyle";
                        mParagraph.Format.ListInfo = info;

                        section.Add(mParagraph);
                    }

                    //Add space items 
                    Style addSpaceListStyle = doc.AddStyle("AddSpaceToListStyle", "Normal");
                    addSpaceListStyle.ParagraphFormat.SpaceAfter = 10;

                    // This assumes the list added at least one paragraph. An empty list would
                    // restyle the previous block instead.
                    section.LastParagraph.Style = "AddSpaceToListStyle";

                    //Add extra space after the paragraph if the previous block was a table
                    if (addSpaceAfter)
                    {
                        section.LastParagraph.Format.SpaceBefore = 10;
                    }

                    addSpaceAfter = false;
                }
            }

            //add a border around the document, which will be printed on each page
            TextFrame borderFrame = section.Footers.Primary.AddTextFrame();
            borderFrame.WrapFormat.Style = WrapStyle.Through;
            borderFrame.WrapFormat.DistanceLeft = "5mm";
            borderFrame.WrapFormat.DistanceTop = "5mm";
            borderFrame.RelativeHorizontal = RelativeHorizontal.Page;
            borderFrame.RelativeVertical = RelativeVertical.Page;
            borderFrame.Width = "287mm";
            borderFrame.Height = "200mm";
            borderFrame.LineFormat.Width = "10pt";
            borderFrame.LineFormat.Color = Colors.LightGray;

            return doc;
        }

        /// <summary>
        /// Creates a new MigraDoc document object
        /// </summary>
        /// <returns>MigraDoc Document</returns>
        private Document CreateMigraDocDocument()
        {
            // DefaultPageSetup is copied into each new section, which is why the section only
            // changes its margins.
            return new Document
            {
                DefaultPageSetup =
                           {
                               Orientation = Orientation.Landscape,
                               PageFormat = PageFormat.A4
                           },
                Info =
                           {
                               Title = "Summary Information for " + _analysisResult.BatchName,
                               Subject = "Batch Summary Information Export",
                               Author = _analysisResult.Profile,
                               Keywords = "Summary Information"
                           }
            };
        }

        /// <summary>
        /// Converts a MediaColor to a MigraDoc color
        /// </summary>
        /// <param name="mediaColor">Media Color to convert</param>
        /// <returns>MigraDoc Color</returns>
        private static Color MediaColorToMigraDocColor(System.Windows.Media.Brush mediaColor)
        {
            // A SolidColorBrush's ToString gives "#AARRGGBB", so the alpha byte is kept and parsed
            // as hex. Other brush types would not give a parseable colour.
            string mediaString = mediaColor.ToString().Trim('#');
            return Color.Parse("0x" + mediaString);
        }

        /// <summary>
        /// Export to PDF
        /// </summary>
        /// <param name="document">Document to export</param>
        private void ExportToPdf(Document document)
        {
            try
            {
                // Passing true makes PdfSharp embed Unicode fonts, so non-ANSI text renders
                // correctly.
                PdfDocumentRenderer documentRenderer = new PdfDocumentRenderer(true)
                {
                    Document = document
                };

                documentRenderer.RenderDocument();
                documentRenderer.PdfDocument.Save(_fileName);
                // The file is opened only after a successful save. On failure the exception is
                // shown instead.
                ExportToPdfCompleted();
            }
            catch (Exception e)
            {
                _dialogService.ShowException(e, null);
            }
            finally
            {
                // The finally block always ends the process started in ExportSummary. It also
                // reloads the view, because building the export document with the same factory may
                // have changed its state.
                _view.Reload();
                _dialogService.ShowProgress = false;
                _dialogService.EndProcess(false);
                _dialogService.Message = null;
            }
        }

        /// <summary>
        /// Exports to PDF complete
        /// </summary>
        private void ExportToPdfCompleted()
        {
            _fileName.OpenFileOrFolderInExplorer();
        }

        /// <summary>
        /// Handles the event fired when the tab regenerates its table of metrics
        /// </summary>
        private void OnSNPMetricsRegenerated(object sender, EventArgs e)
        {
            // This is raised when a QC threshold change regenerates the SNP metrics, so the
            // summary figures stay consistent with that tab.
            _view?.Reload();
        }

        /// <summary>
        /// Opens the Plate Details Notepad window - only available in Probe Logistic Distribution analyses.
        /// </summary>
        public void OpenPlateDetailsFile()
        {
            // The file exists only for some analysis types, so this silently does nothing when it
            // is absent.
            if (_analysisResult.PartExists("QC\\PlateQCDetails.txt"))
            {
                using (StreamReader sr = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, "QC\\PlateQCDetails.txt"), Encoding.UTF8))
                {
                    sr.ReadToEnd().OpenTextInNotepad("Plate QC Details");
                }
            }
        }

        #region Overrides of TabVM

        /// <summary>
        /// Create the view
        /// </summary>
        protected override FrameworkElement CreateView()
        {
            // This reuses the same factory inputs as the export, but with true for the on-screen
            // variant.
            SummaryView view = new SummaryView(new SummaryDocumentFactory(_libService, _analysisResult, _loggingService, _configurationService, _sampleTableTab, this, _snpSummaryTab, true));
            _view = view;

            return view;
        }

        /// <summary>
        /// Dispose of object and unsubscribe from the regenerated event
        /// </summary>
        protected override void OnDispose()
        {
            if (_snpSummaryTab != null)
            {
                // Marking the view as closing before unsubscribing prevents a late reload on a
                // view that is being torn down.
                if (_view != null) _view.IsClosing = true;
                _snpSummaryTab.SNPMetricsRegenerated -= OnSNPMetricsRegenerated;
                _snpSummaryTab = null;
            }

            base.OnDispose();
        }

        #endregion
    }
}
