/*
 * Builds the CN region QC table tab. The constructor stores the services it is given, then creates
 * the table view model over the analysis result and initializes it, so Table exists before any
 * view binds to it. CreateView supplies the WPF control for the tab. OnDispose releases the table
 * before the base tab's own cleanup runs.
 */
using System.Windows;
using System.Windows.Input;

using AGATHA_ResultViews.Analysis;

using DataAccess.Services;

using AGATHA_Resources;

namespace AGATHA_ResultViews.Table.CNRegionQC
{
	/// <summary>
	/// Tab of the CN region QC table; from it the selected regions can be shown in the mega region
	/// CN plot (ShowMegaRegionCommand, set by the analysis view model).
	/// </summary>
	public class CNRegionQCTableTabVM : TabVM
	{
		private readonly AnalysisResultVM _analysisVM;
		private readonly IAnalysisResult _analysisResult;
		private readonly IDialogService _dialogService;
		private readonly IConfigurationService _configurationService;
		private readonly ILoggingService _logger;
		private readonly IDirectoryService _directoryService;
		private readonly IFileService _fileService;

		public CNRegionQCTableVM Table { get; private set; }

		public ICommand ShowMegaRegionCommand { get; set; }

		private string _showMegaRegionText = "Show Mega Region CN Plot";
		public string ShowMegaRegionText
		{
			get => this._showMegaRegionText;
			// Going through SetField raises the property change that the bound button text listens
			// for.
			set => this.SetField(ref this._showMegaRegionText, value, nameof(ShowMegaRegionText));
		}

		public CNRegionQCTableTabVM(AnalysisResultVM analysisVM, IAnalysisResult analysisResult,
			IDialogService dialogService, IConfigurationService configurationService, ILoggingService logger,
			IDirectoryService directoryService, IFileService fileService) : base("CN Region QC Table")
		{
			this._analysisVM = analysisVM;
			this._analysisResult = analysisResult;
			this._dialogService = dialogService;
			this._configurationService = configurationService;
			this._logger = logger;
			this._directoryService = directoryService;
			this._fileService = fileService;
			// The table gets the same analysis result, dialog service and configuration service as
			// the tab, and is initialized right away.
			this.Table = new CNRegionQCTableVM(analysisResult, dialogService, configurationService);
			this.Table.Initialize(false);
		}

		protected override FrameworkElement CreateView()
		{
			return new CNRegionQCTableTabView();
		}

		protected override void OnDispose()
		{
			// Table is set to null after it is disposed, so a second OnDispose skips it; the base
			// cleanup still runs last in both cases.
			if (this.Table != null)
			{
				this.Table.Dispose();
				this.Table = null;
			}

			base.OnDispose();
		}
	}
}
