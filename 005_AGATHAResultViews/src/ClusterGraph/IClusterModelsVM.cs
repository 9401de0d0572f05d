/*
 * Declares the disposable view model for cluster model overlays: readers, commands and label texts
 * for prior models, posterior models and special SNPs, plus visibility, a summary report and a
 * link to its cluster graph.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.ClusterGraph.ClusterCommands;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
    public interface IClusterModelsVM : IDisposable
    {
        ClustersSummary ClustersSummaryReport { get; set; }
        /// <summary>
        /// Only the property is read-only; holders of the returned List can still add or remove
        /// models.
        /// </summary>
        List<ClusterModel> GraphModels { get; }
        bool IsVisible { get; set; }
        PosteriorCommandsVM PosteriorCommands { get; set; }
        ClusterModelsBuilder PosteriorModelReader { get; set; }
        string PosteriorsSelectLabelText { get; set; }
        PriorCommandsVM PriorCommands { get; set; }
        ClusterModelsBuilder PriorModelReader { get; set; }
        string PriorsSelectLabelText { get; set; }
        SpecialSnpsCommandsVM SpecialSnpsCommands { get; set; }
        SpecialSNPReader SpecialSNPsReader { get; set; }
        void ClearGraphModels();
        string[] GetCurrentGenotypes();
        void LoadPosteriorCommands();
        void SetClusterGraphVM(ClusterGraphVM clusterGraph);
        void UpdateGraphModels();
    }
}
