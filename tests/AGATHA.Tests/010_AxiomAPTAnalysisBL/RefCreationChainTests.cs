/*
 * Runs the minimum-sample check and the finish step as a chain over a copy-number reference
 * creation context. The context is built on fakes of the workflow, the analysis result and the
 * configuration. A sample counts toward the minimum of 3 only when it is in both passed sets and
 * not among the failed-plate samples. Below the minimum, the chain is terminated and the workflow
 * fails with a message whose text depends on the workflow name; otherwise the finish step
 * completes the workflow.
 */
using System.Collections.Generic;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamples;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AxiomAPTAnalysisBLTests
{
    /// <summary>
    /// The copy-number reference workflows run as a chain of pipeline actions; the minimum-sample
    /// check stops the chain, and the workflow, with its message.
    /// </summary>
    public class RefCreationChainTests
    {
        /// <summary>
        /// With c.CEL on a failed plate, only 2 of 3 samples count, which is below the minimum of
        /// 3. The two workflow names expect different texts. With no failed plate, exactly 3 count
        /// and the chain runs to the end.
        /// </summary>
        [Theory]
        [InlineData("initial_copynumber_ref_creation", "c.CEL", "ERROR: No CN Reference can be made because there are fewer than 3 samples.")]
        [InlineData("best_practices_copynumber_ref_creation", "c.CEL", "ERROR. At least 3 samples are needed to make a copy number reference.")]
        [InlineData("initial_copynumber_ref_creation", null, null)]
        public void TooFewPassedSamplesStopTheChain(string workflowName, string failedOnPlate, string expectedMessage)
        {
            var workflow = Fake<IWorkflowInfo>.Create(out var wf);
            wf.Values["WorkflowMode"] = new WorkflowMode { WorkflowName = workflowName };
            wf.Values["OutputPath"] = "batch";
            // The fake keeps the set value, so the later status read shows what the chain changed.
            workflow.Status = WorkflowStatus.Running;
            var analysisResult = Fake<IAnalysisResult>.Create(out var result);
            var messages = new List<string>();
            // The list is stored by reference, so messages the check adds to
            // result.WorkflowMessages land in this local list.
            result.Values["WorkflowMessages"] = messages;
            var configuration = Fake<IConfigurationService>.Create(out var config);
            // The check takes its minimum from the workflow settings the configuration service
            // returns.
            config.Values["GetWorkflowSettings"] = new WorkflowSettings { CNRefSettings = new CNRefCreationWorkflowSettings { MinPassedSamplesCount = 3 } };

            var context = new InitialCopynumberRefCreationContext(workflow, analysisResult, null, configuration);
            // A sample counts when it passed dish QC and call-rate QC and its plate did not fail.
            context.QCResultsInfo = new QCResultsInfo();
            foreach (var cel in new[] { "a.CEL", "b.CEL", "c.CEL" })
            {
                context.QCResultsInfo.PassedDishQCFiles[cel] = 0.9f;
                context.QCResultsInfo.PassedQCCallRateFiles[cel] = 99f;
            }
            if (failedOnPlate != null)
                context.QCResultsInfo.FailedAvgQCCallRateFiles[failedOnPlate] = 90f;

            // Handlers run in the order added, so FinishStep is reached only when the check does
            // not terminate the chain.
            var chain = new Chain<ICopynumberRefCreationContext>();
            chain.AddHandler(new CopynumberRefCreationRequestHandler(new CheckMinimumNumberOfSamplesAction()));
            chain.AddHandler(new CopynumberRefCreationRequestHandler(new FinishStep(workflow, 0.01)));
            chain.Execute(context);

            Assert.Equal(expectedMessage != null, context.Terminated);
            Assert.Equal(expectedMessage, workflow.Message);
            Assert.Equal(expectedMessage != null ? WorkflowStatus.Failed : WorkflowStatus.Complete, workflow.Status);
            // The failure message is added once to the result's workflow messages; a passing run
            // adds none.
            Assert.Equal(expectedMessage == null ? new string[0] : new[] { expectedMessage }, messages);
        }
    }
}
