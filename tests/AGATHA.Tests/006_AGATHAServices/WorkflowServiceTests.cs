using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Services;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Xunit;
using Zensaro.Data.Calvin;

namespace AGATHA.Tests.AGATHAServicesTests
{
    [Collection(ApplicationFolderCollection.Name)]
    public class WorkflowServiceTests : IDisposable
    {
        private readonly ServicesFixture _f = new ServicesFixture();

        public void Dispose() { _f.Dispose(); }

        /// <summary>
        /// Writes a library with one array type (Chip_1) and one CEL file of it, and returns a
        /// function that creates a sample QC workflow of that CEL file in a batch of the given name.
        /// </summary>
        private Func<string, IWorkflowInfo> SampleQcWorkflowFactory(WorkflowService service)
        {
            var library = _f.MakeDir("library");
            File.WriteAllText(Path.Combine(library, "Chip_1.r1.AxiomGT1.apt2.xml"), "<x><Parameter name=\"chip-type\" currentValue=\"Chip_1\"/></x>");
            var arrayType = new ArrayType { ArrayTypeName = "Chip_1", PackageName = "Chip_1_pkg", DisplayName = "Chip 1", ArrayCategory = "gt", Path = library };
            var config = new AnalysisConfiguration { Name = "cfg", ArrayType = "Chip_1", Steps = new List<Step>() };
            var cels = new List<string> { Path.Combine(_f.Dir, "a.CEL") };
            using (var cel = File.Create(cels[0]))
            {
                var header = new DataHeader("zensaro-calvin-intensity", "cel-guid", "2020-01-02T03:04:05Z", "en-US");
                header.Parameters.Add(new StringParameter("zensaro-array-type", CalvinType.WString, "Chip_1", 64));
                header.Parameters.Add(new StringParameter("zensaro-plate-barcode", CalvinType.WString, "P1", 64));
                header.Parameters.Add(new StringParameter("zensaro-plate-peg-wellposition", CalvinType.WString, "A01", 64));
                header.Parameters.Add(new StringParameter("zensaro-array-id", CalvinType.WString, "id-1", 64));
                CalvinProcessor.CreateCalvinData(cel, header).CreateDataGroup("empty");
            }
            return batch => service.CreateWorkflow(Guid.NewGuid(), batch, arrayType, WorkflowMode.FromLegacy(WorkflowType.sample_qc), null,
                Path.Combine(_f.Dir, batch), cels, config, new ThresholdConfiguration(), library, false, null, null, null, Guid.NewGuid(), null, null);
        }

        /// <summary>
        /// Three workflows started with one slot: the first runs (through 010, which without the
        /// analysis programs ends it in Error), the others wait; stopping the third while queued aborts
        /// it; the second runs only once the first has completed.
        /// </summary>
        [Fact]
        public void QueueRunsOneAtATimeAndStopsAQueuedWorkflowAsAborted()
        {
            _f.Config.SetGlobalSetting("config.concurrent.workflow.count", "1");
            var logging = Fake<ILoggingService>.Create(out _);
            // IDialogService names a WPF type, so no stand-in of it loads here; the service only
            // asks it about a batch locked by another program.
            var service = new WorkflowService(_f.Config, logging, null);
            var createSampleQc = SampleQcWorkflowFactory(service);

            var all = new List<IWorkflowInfo>();
            int maxRunning = 0;
            IWorkflowInfo Create(string batch)
            {
                var workflow = createSampleQc(batch);
                workflow.StatusChanged += w =>
                {
                    lock (all) maxRunning = Math.Max(maxRunning, all.Count(x => x.Status == WorkflowStatus.Running));
                };
                lock (all) all.Add(workflow);
                return workflow;
            }

            var held = new HeldSynchronizationContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(held);
            try
            {
                var first = Create("batchA");
                var second = Create("batchB");
                var third = Create("batchC");
                Assert.Equal("Chip_1", first.ChipType);

                service.StartWorkflow(first);
                service.StartWorkflow(second);
                service.StartWorkflow(third);

                Assert.True(File.Exists(first.InfoFilePath));
                Assert.NotEqual(WorkflowStatus.Queued, first.Status);
                Assert.Equal(WorkflowStatus.Queued, second.Status);
                service.StopWorkflow(third);
                Assert.Equal(WorkflowStatus.Aborted, third.Status);

                // A run is over once its status is final and its batch lock (closed after the
                // last save) is gone.
                Func<IWorkflowInfo, bool> done = w => (w.Status == WorkflowStatus.Error || w.Status == WorkflowStatus.Finished)
                    && !File.Exists(Path.Combine(w.OutputPath, "lock"));
                Assert.True(held.RunUntil(() => done(first) && done(second)));
                Assert.Equal(WorkflowStatus.Aborted, third.Status);
                Assert.Equal(1, maxRunning);

                // Read back after a restart, the one saved as queued shows as aborted.
                var reloaded = new WorkflowService(_f.Config, logging, null).GetAllWorkflowInfos().ToList();
                Assert.Equal(WorkflowStatus.Aborted, reloaded.Single(w => w.BatchName == "batchC").Status);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Two slots: two workflows run side by side, and each closes its own batch lock when it
        /// completes, so neither batch stays locked.
        /// </summary>
        [Fact]
        public void TwoWorkflowsRunningSideBySideEachReleaseTheirBatchLock()
        {
            _f.Config.SetGlobalSetting("config.concurrent.workflow.count", "2");
            var service = new WorkflowService(_f.Config, Fake<ILoggingService>.Create(out _), null);
            var create = SampleQcWorkflowFactory(service);
            Func<IWorkflowInfo, string> lockFile = w => Path.Combine(w.OutputPath, "lock");

            var held = new HeldSynchronizationContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(held);
            try
            {
                var first = create("batchA");
                var second = create("batchB");
                service.StartWorkflow(first);
                service.StartWorkflow(second);
                Assert.NotEqual(WorkflowStatus.Queued, second.Status);
                // Both batches are locked before either completion runs.
                SpinWait.SpinUntil(() => File.Exists(lockFile(first)) && File.Exists(lockFile(second)), 30000);

                Assert.True(held.RunUntil(() => first.Status == WorkflowStatus.Error && second.Status == WorkflowStatus.Error
                    && !File.Exists(lockFile(first)) && !File.Exists(lockFile(second))));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                _f.Config.SetGlobalSetting("config.concurrent.workflow.count", "1");
            }
        }
    }
}
