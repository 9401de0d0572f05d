/*
 * Terminates copy number reference creation when too few samples passed QC, using the QC results
 * already loaded into the context. A missing QCResultsInfo throws ArgumentNullException instead of
 * terminating.
 */
using System;
using System.Linq;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Infrastructure;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC;
using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamples
{
    public sealed class CheckMinimumNumberOfSamplesAction : IPipelineAction<ICopynumberRefCreationContext>
    {
        #region IPipelineAction<ICopynumberRefCreationContext> Members
        public string Name => "Check minimum samples count";

        public void Execute(ICopynumberRefCreationContext context)
        {
            if (context.QCResultsInfo == null)
            {
                throw new ArgumentNullException(nameof(context.QCResultsInfo));
            }

            // The comparison is strict, so a count equal to the minimum passes.
            if (GetPassedSamplesCount(context.QCResultsInfo) < context.Settings.MinPassedSamplesCount)
            {
                context.Terminate(context.WorkflowTypeName == "initial_copynumber_ref_creation"
                    || context.WorkflowTypeName == "best_practices_copynumber_ref_creation_step2"
                    ? string.Format("ERROR: No CN Reference can be made because there are fewer than {0} samples.", context.Settings.MinPassedSamplesCount)
                    : string.Format("ERROR. At least {0} samples are needed to make a copy number reference.", context.Settings.MinPassedSamplesCount), null);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// A sample counts if its key is in both the dish QC and call rate pass sets and not in the
        /// failed average call rate set. Example: dish {A,B,C}, call rate {B,C,D} and failed
        /// average {C} give {B,C} minus {C}, a count of 1.
        /// </summary>
        private int GetPassedSamplesCount(QCResultsInfo qCResultsInfo)
        {
            return
                qCResultsInfo.PassedDishQCFiles.Keys
                .Intersect(qCResultsInfo.PassedQCCallRateFiles.Keys)
                .Distinct().Except(qCResultsInfo.FailedAvgQCCallRateFiles.Keys).Count();
        }
        #endregion
    }
}
