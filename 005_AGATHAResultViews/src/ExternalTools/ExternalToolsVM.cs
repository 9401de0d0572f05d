using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using AGATHA_Resources;
using DataAccess.Services;

namespace AGATHA_ResultViews.ExternalTools
{
    /// <summary>
    /// The "External Tools" tab: lists the installed tools found for this result's application tag
    /// and starts one, handing it the batch file or folder when the tool asks for it.
    /// </summary>
    public class ExternalToolsVM : TabVM, IExternalToolsVM
    {
        private readonly IDialogService _dialogService;
        private readonly IAnalysisResult _analysisResult;
        private readonly IExternalToolsService _externalToolsService;

        public ExternalToolsVM(IDialogService dialogService, IAnalysisResult analysisResult, IExternalToolsService externalToolsService) : base("External Tools")
        {
            _dialogService = dialogService;
            _analysisResult = analysisResult;
            _externalToolsService = externalToolsService;
        }

        public IReadOnlyList<ExternalToolDefinition> Tools => _externalToolsService.ExternalTools ?? new List<ExternalToolDefinition>();

        /// <summary>
        /// One paragraph per tool: its name as a link that starts it, then its tooltip text.
        /// </summary>
        public FlowDocument CreateDocument()
        {
            var document = new FlowDocument();
            document.Blocks.Add(new Paragraph(new Run("External Tools")) { FontSize = 18, FontWeight = FontWeights.Bold });
            foreach (ExternalToolDefinition tool in Tools)
            {
                string name = tool.Name;
                var link = new Hyperlink(new Run(name)) { ToolTip = tool.ToolTip };
                link.Click += (sender, e) => OpenExternalTool(name);
                var paragraph = new Paragraph(link);
                if (!string.IsNullOrEmpty(tool.ToolTip))
                {
                    paragraph.Inlines.Add(new Run(" - " + tool.ToolTip));
                }
                document.Blocks.Add(paragraph);
            }
            return document;
        }

        /// <summary>
        /// Starts the named tool; a failure to start it is shown as a message.
        /// </summary>
        public void OpenExternalTool(string name)
        {
            ExternalToolDefinition tool = Tools.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.Ordinal));
            if (tool == null)
                return;
            string error;
            if (!ExternalToolLauncher.Start(tool, _analysisResult, out error))
                _dialogService.ShowMessage("The external tool \"" + tool.Name + "\" could not be started: " + error, "External Tools", DialogButtons.Ok);
        }

        protected override FrameworkElement CreateView()
        {
            return new ExternalToolsView { DataContext = this };
        }
    }
}
