using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using AGATHA.Tests.AGATHAServicesTests;
using AGATHA.Tests.AnalysisSetupTests;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_Services;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAMainTests
{
    /// <summary>
    /// The main program's tabs (DashboardVM, PreferencesVM) override TabVM.CreateView, which
    /// returns a WPF type, and MainViewVM makes them and a mailslot: none of them can be made
    /// here. Their jobs are followed through the services they hand the work to, with the same
    /// calls in the same order (the view model named on each step).
    /// </summary>
    public class MainProgramTests
    {
        private static IWorkflowInfo CreateWorkflow(SetupHarness h, IWorkflowService service, string batch, List<string> cels,
            string attributes = null, string arrZip = null)
        {
            h.ArrayType.Property = h.Library.GetArrayTypes().Single();
            var config = new AnalysisConfiguration { Name = "cfg", ArrayType = "Chip", Steps = new List<Step>() };
            return service.CreateWorkflow(Guid.NewGuid(), batch, h.ArrayType.Property, WorkflowMode.FromLegacy(WorkflowType.sample_qc),
                null, Path.Combine(h.Config.DefaultOutputPath, batch), cels, config, new ThresholdConfiguration(),
                h.Library.GetPathByPackage("ChipPkg"), false, null, attributes, arrZip, Guid.NewGuid(), null, null);
        }

        private static bool Done(IWorkflowInfo w)
        {
            return w.Status != WorkflowStatus.Queued && w.Status != WorkflowStatus.Running;
        }

        /// <summary>
        /// The viewer's CN-reference step 2 saves a workflow and starts the program with
        /// --profile/--batchName; at the start the dashboard lists the profile's workflows
        /// (DashboardVM.Load) and MainViewVM starts the one of that name.
        /// </summary>
        [Fact]
        public void Batch_named_on_the_command_line_is_found_and_started()
        {
            using (var h = new SetupHarness())
            {
                CreateWorkflow(h, h.Workflows, "Step2Batch", new List<string> { h.WriteCel("a.CEL") }).Save();

                var arguments = StartupArguments.Parse(new[] { "--profile", "Default", "--batchName", "Step2Batch" });
                Assert.Equal(("Default", "Step2Batch", false), (arguments.Profile, arguments.BatchName, arguments.HiddenTestFeature));

                var service = new WorkflowService(h.Config, DispatchProxy.Create<ILoggingService, NullProxy>(), null);
                var listed = service.GetAllWorkflowInfos()
                    .Where(w => h.Config.CurrentProfile.Equals(w.Profile, StringComparison.OrdinalIgnoreCase)).ToList();
                var named = listed.FirstOrDefault(w => w.BatchName == arguments.BatchName);
                Assert.NotNull(named);
                service.StartWorkflow(named);

                Assert.NotEqual(WorkflowStatus.Queued, named.Status);
                SetupHarness.WaitFor(() => Done(named));
                Assert.True(WorkflowInfo.TryRead(named.InfoFilePath, h.Config, out var saved));
                Assert.Equal(named.Status, saved.Status);
            }
        }

        /// <summary>
        /// A created workflow is announced to the dashboard (OnWorkflowCreated) and is of the
        /// current profile; Start (WorkflowVM.OnStartCommand) is offered for a new (Stopped) or
        /// failed one; removal deletes its file and is announced by its GUID (OnWorkflowRemoved).
        /// </summary>
        [Fact]
        public void Dashboard_workflow_is_listed_started_restarted_and_removed()
        {
            using (var h = new SetupHarness())
            {
                var removed = new List<IWorkflowInfo>();
                h.Workflows.WorkflowRemoved += w => removed.Add(w);
                var workflow = CreateWorkflow(h, h.Workflows, "Batch1", new List<string> { h.WriteCel("a.CEL") });
                workflow.Save();
                Assert.Same(workflow, h.Created.Single());
                Assert.Equal(h.Config.CurrentProfile, workflow.Profile);
                Assert.Equal(WorkflowStatus.Stopped, workflow.Status);

                h.Workflows.StartWorkflow(workflow);
                SetupHarness.WaitFor(() => Done(workflow));
                // the bare scan fails the run, and a failed workflow can be started again
                Assert.Equal(WorkflowStatus.Failed, workflow.Status);
                h.Workflows.StartWorkflow(workflow);
                SetupHarness.WaitFor(() => Done(workflow));

                h.Workflows.RemoveWorkflow(workflow);
                Assert.False(File.Exists(workflow.InfoFilePath));
                Assert.Equal(workflow.WorkflowGuid, removed.Single().WorkflowGuid);
                Assert.Empty(h.Workflows.GetAllWorkflowInfos());
            }
        }

        /// <summary>
        /// DashboardVM.OnRerunWorkflow: the saved workflow's attributes and ARR zip go to
        /// temp files, an empty one is passed on as null, and a new batch is made from the same
        /// CELs, configurations and array package.
        /// </summary>
        [Fact]
        public void Rerun_makes_a_new_batch_with_the_same_cels_and_attributes()
        {
            using (var h = new SetupHarness())
            {
                var cels = new List<string> { h.WriteCel("a.CEL"), h.WriteCel("b.CEL") };
                var arrZip = Path.Combine(h.Dir, "arr.tmp");
                using (var archive = ZipFile.Open(arrZip, ZipArchiveMode.Create))
                using (var entry = new StreamWriter(archive.CreateEntry("a.arr").Open()))
                    entry.Write("arr");
                CreateWorkflow(h, h.Workflows, "Batch1", cels, null, arrZip).Save();
                var workflow = h.Workflows.GetAllWorkflowInfos().Single();

                string attribFile = Path.GetTempFileName();
                string pairFile = Path.GetTempFileName();
                workflow.SampleAttributesFileSaveTo(attribFile, pairFile, false);
                Assert.Equal(0, new FileInfo(attribFile).Length);
                File.Delete(attribFile);
                Assert.True(new FileInfo(pairFile).Length > 0);

                var rerun = h.Workflows.CreateWorkflow(Guid.NewGuid(), "Batch1-20240201T1405",
                    h.Library.GetArrayByPackage(workflow.ArrayTypePackageName), workflow.WorkflowMode, null,
                    workflow.OutputPath + "-20240201T1405", workflow.GetCelFileList(), workflow.GetAnalysisConfig(),
                    workflow.GetThresholdConfig(), h.Library.GetPathByPackage(workflow.ArrayTypePackageName),
                    workflow.IsSuitCase, workflow.InputSuitcaseFilePath, null, pairFile, Guid.NewGuid(),
                    workflow.SourceBatch, workflow.ReferenceName);
                rerun.Save();
                File.Delete(pairFile);

                Assert.True(WorkflowInfo.TryRead(rerun.InfoFilePath, h.Config, out var saved));
                Assert.Equal(cels, saved.GetCelFileList());
                Assert.Equal(("ChipPkg", "sample_qc"), (saved.ArrayTypePackageName, saved.WorkflowMode.WorkflowName));
                var batchAttributes = Path.Combine(h.Dir, "ATTRIBUTES");
                saved.SampleAttributesFileSaveTo(Path.Combine(batchAttributes, "a.txt"), Path.Combine(batchAttributes, "arr.zip"));
                Assert.Equal("arr", File.ReadAllText(Path.Combine(batchAttributes, "a.arr")));
            }
        }

        /// <summary>
        /// The output options that PreferencesVM stores in the profile are the ones that a
        /// workflow takes when it is made; unset, both are on.
        /// </summary>
        [Fact]
        public void Output_options_stored_in_the_profile_are_taken_by_new_workflows()
        {
            using (var h = new SetupHarness())
            {
                var cels = new List<string> { h.WriteCel("a.CEL") };
                var before = CreateWorkflow(h, h.Workflows, "Before", cels);
                Assert.True(before.ReduceGenotypingBatchSize && before.SaveSummaryInA5Format);

                h.Config.SetCurrentProfileSetting("reduce_gt_batch_size", false.ToString(), "preferences");
                h.Config.SetCurrentProfileSetting("save_summary_in_a5_format", false.ToString(), "preferences");
                var after = CreateWorkflow(h, h.Workflows, "After", cels);
                Assert.False(after.ReduceGenotypingBatchSize || after.SaveSummaryInA5Format);
            }
        }

        /// <summary>
        /// DashboardVM.OpenResult: a folder is handed to the viewer only when it holds the
        /// batch files that AbstractAnalysisWorkflow.ValidateFolder asks for; the missing ones are
        /// listed.
        /// </summary>
        [Fact]
        public void Result_folder_is_opened_only_with_its_batch_info()
        {
            var folder = Path.Combine(Path.GetTempPath(), "agatha-open-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // (GlobalConfiguration.CanAccessFolder reads the folder's Windows ACL, which is
                // Windows-only: that check is followed through the code)
                Assert.True(GlobalConfiguration.CheckFolderWrite(folder, out _));
                Assert.False(GlobalConfiguration.IsMyLock(folder));
                var missing = AxiomAPTAnalysisBL.AbstractAnalysisWorkflow.ValidateFolder(folder);
                Assert.Equal(Path.Combine(folder, "AxiomAnalysisSuiteData\\batch_info.xml"), missing.Single());

                File.WriteAllText(missing.Single(), "<batch/>");
                Assert.Empty(AxiomAPTAnalysisBL.AbstractAnalysisWorkflow.ValidateFolder(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// PreferencesVM.OnBrowse and LibraryPath: a root folder or one that can't be written
    /// is refused; a chosen folder is stored in the profile and announced (the New Analysis tab
    /// then reloads its array types).
    /// </summary>
    [Collection(ApplicationFolderCollection.Name)]
    public class LibraryFolderTests : IDisposable
    {
        private readonly ServicesFixture _f = new ServicesFixture();

        public void Dispose() { _f.Dispose(); }

        [Fact]
        public void Library_folder_is_refused_when_root_or_unwritable_and_stored_otherwise()
        {
            var folder = _f.MakeDir("library");
            Assert.Null(new DirectoryInfo(Path.GetPathRoot(folder)).Parent);
            // /proc can't be written even by root
            Assert.False(ResourcesUtils.CheckWriteAccess("/proc", out var message));
            Assert.StartsWith("Unable to write to the folder", message);
            Directory.GetDirectories(folder, "*.*", SearchOption.AllDirectories);
            Assert.True(ResourcesUtils.CheckWriteAccess(folder, out _));

            int changed = 0;
            _f.Config.LibraryPathChanged += () => changed++;
            _f.Config.LibraryPath = folder;
            Assert.Equal(1, changed);

            var restarted = ServicesFixture.NewConfigurationService();
            restarted.CurrentProfile = _f.Profile;
            Assert.Equal(folder, restarted.LibraryPath);
        }
    }
}
