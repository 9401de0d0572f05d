/*
 * Builds a temporary library folder with one array type, Chip, plus the services that the New
 * Analysis settings panels need. The constructor writes a package file, two analysis XML files, an
 * analysis settings file with one sample_qc workflow and step, and a thresholds file with one DQC
 * threshold. It then creates the configuration service as a ConfigProxy rooted at the same folder,
 * so the library and workflow services find those files. CreatePanels builds the two panels over
 * shared ArrayType and WorkflowMode properties, and Choose sets them in the order the threshold
 * panel needs. Dispose waits for every workflow raised through WorkflowCreated to leave Queued and
 * Running, and then deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AGATHA_Resources;
using AGATHA_AnalysisSetup;
using AGATHA_Services;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Zensaro.Data.Calvin;
using Xunit;

namespace AGATHA.Tests.AnalysisSetupTests
{
    /// <summary>
    /// A library folder with one array type ("Chip": package, analysis XML, analysis settings,
    /// thresholds) and a profile for the settings panels of the New Analysis tab, with the real library and workflow
    /// services and a configuration service keeping its settings in memory.
    /// </summary>
    public sealed class SetupHarness : IDisposable
    {
        /// <summary>
        /// A new GUID for each harness keeps tests from sharing a folder; Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "agatha-setup-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// ConfigProxy answers LibraryPath with Dir\lib, so this is the array type's folder under
        /// it; GetAllThresholdConfigs reads its default thresholds from the same path.
        /// </summary>
        public string LibDir => Path.Combine(Dir, "lib", "Chip");
        public readonly IConfigurationService Config;
        /// <summary>
        /// None: IDialogService names WPF types (ShowDialog takes a FrameworkElement), so no
        /// stand-in for it can be made here; the steps tested show no message.
        /// </summary>
        public readonly IDialogService Dialog = null;
        public readonly WorkflowService Workflows;
        public readonly LibraryService Library;
        /// <summary>
        /// Both panels receive these same objects, so each sees a value set through the other.
        /// </summary>
        public readonly ViewProperty<IArrayType> ArrayType = new ViewProperty<IArrayType>();
        public readonly ViewProperty<WorkflowMode> WorkflowMode = new ViewProperty<WorkflowMode>();
        /// <summary>
        /// Refilled by the analysis panel's callback from the selected configuration's workflows,
        /// and read by the threshold panel and by Choose.
        /// </summary>
        public readonly ObservableCollection<WorkflowMode> WorkflowModes = new ObservableCollection<WorkflowMode>();
        /// <summary>
        /// Filled by the WorkflowCreated handler, so that Dispose can wait on each workflow.
        /// </summary>
        public readonly List<IWorkflowInfo> Created = new List<IWorkflowInfo>();
        /// <summary>
        /// One list supplies the configuration's workflows, the step's workflow keys and the
        /// threshold step's keys, so all three name the same workflow.
        /// </summary>
        public static readonly string[] Modes = { "sample_qc" };

        public SetupHarness()
        {
            // Creates Dir and Dir\lib along the way.
            Directory.CreateDirectory(LibDir);
            File.WriteAllText(Path.Combine(LibDir, "Chip.ax_package"),
                "{\"array_name\":\"Chip\",\"display_name\":\"Chip Array\",\"pkg_name\":\"ChipPkg\",\"version\":\"1\"}");
            // Both XML files exist so that the settings tests can switch arg-file between them;
            // the step's FileName defaults to the first.
            WriteAnalysisXml("Chip.AxiomGT1.apt2.xml");
            WriteAnalysisXml("Chip.r2.AxiomGT1.apt2.xml");
            var config = new AnalysisConfiguration
            {
                Name = "Chip", ArrayType = "Chip", IsDefault = true, Visible = true,
                Workflows = Modes.Select(m => new WorkflowMode { WorkflowName = m, DisplayName = m, Displayable = true, Visible = true, ShowThresholdSettings = true, HasWorkflowKeys = true }).ToList(),
                Steps = new List<Step>
                {
                    new Step { Name = "sample_qc", Display = "Sample QC", Visible = true, WorkflowKeys = Modes.ToList(), AnalysisFiles = new List<AnalysisFile>
                    {
                        new AnalysisFile { Name = "arg-file", Display = "Analysis XML", FileName = "Chip.AxiomGT1.apt2.xml", Extensions = "*.AxiomGT1.apt2.xml" }
                    } }
                }
            };
            // Saved with IsDefault true as the array type's own analysis settings.
            AnalysisConfiguration.SaveConfiguration(config, Path.Combine(LibDir, "Chip.analysis_settings"), LibDir);
            var thresholds = new ThresholdConfiguration();
            thresholds.Categories.Add(new ThresholdStep
            {
                Name = "sample_qc", Display = "Sample QC", WorkflowKeys = Modes.ToList(),
                Thresholds = { new Threshold { Name = "axiom_dishqc_DQC", DataType = "float", Display = "DQC", Min = 0, Max = 1, Value = "0.82", Default = "0.82", Operand = "≥", IsVisible = true, Enabled = true, Required = true } }
            });
            // Because it is written into the library folder, ConfigProxy marks it as a default.
            ThresholdConfiguration.Save(thresholds, Path.Combine(LibDir, "Chip.ax_thresholds"));

            // The object returned implements IConfigurationService and is a ConfigProxy. Dir must
            // be set before any service calls it, because every folder path is combined from Dir.
            Config = DispatchProxy.Create<IConfigurationService, ConfigProxy>();
            ((ConfigProxy)(object)Config).Dir = Dir;
            Library = new LibraryService(Config);
            // Logging calls go to a NullProxy; the dialog service is passed as null.
            Workflows = new WorkflowService(Config, DispatchProxy.Create<ILoggingService, NullProxy>(), Dialog);
            Workflows.WorkflowCreated += w => Created.Add(w);
        }

        /// <summary>
        /// Both files get the same two parameters, chip-type and analysis-name.
        /// </summary>
        private void WriteAnalysisXml(string name)
        {
            File.WriteAllText(Path.Combine(LibDir, name), "<?xml version=\"1.0\"?><Apt2>" +
                "<Parameter name=\"chip-type\" analysis=\"main\" currentValue=\"Chip\"/>" +
                "<Parameter name=\"analysis-name\" analysis=\"main\" currentValue=\"AxiomGT1\"/></Apt2>");
        }

        /// <summary>
        /// The analysis and threshold settings panels of the New Analysis tab, sharing the array
        /// type and workflow as the tab shares them; the workflows offered come from the selected
        /// analysis configuration, as the tab's DetermineWorkflowModes takes them. (The tab itself,
        /// AnalysisSetupVM, overrides TabVM.CreateView, which returns a WPF type, so it cannot be
        /// loaded where WPF does not load.)
        /// </summary>
        public (AnalysisSettingsVM Settings, ThresholdSettingsVM Thresholds) CreatePanels()
        {
            // No input result is selected, and both panels share this empty property.
            var inputSuitcase = new ViewProperty<IAnalysisResult>(null);
            var settings = new AnalysisSettingsVM(Dialog, Config, Library, ArrayType, WorkflowMode, inputSuitcase, config =>
            {
                WorkflowModes.Clear();
                // A null configuration only clears the list.
                foreach (var mode in config?.Workflows ?? new List<WorkflowMode>()) WorkflowModes.Add(mode);
            });
            var thresholds = new ThresholdSettingsVM(Dialog, Config, Library, ArrayType, WorkflowMode, inputSuitcase, false, WorkflowModes);
            return (settings, thresholds);
        }

        /// <summary>
        /// Array type "Chip", the given workflow and the first threshold configuration chosen.
        /// </summary>
        public void Choose(ThresholdSettingsVM thresholds, string mode)
        {
            // Single throws unless the library lists exactly one array type.
            ArrayType.Property = Library.GetArrayTypes().Single();
            // The workflow is set between Initializing true and false, and the threshold
            // configuration is chosen only afterwards; Single needs WorkflowModes to already hold
            // the mode.
            thresholds.Initializing = true;
            WorkflowMode.Property = WorkflowModes.Single(m => m.WorkflowName == mode);
            thresholds.Initializing = false;
            thresholds.CurrentThreshold = thresholds.ThresholdConfigurations.First();
        }

        /// <summary>
        /// Polls every 20 ms for up to 20 seconds, then asserts once more, so a condition that is
        /// still false at the timeout fails the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>A scan file holding only the array type in its acquisition header.</summary>
        public string WriteCel(string name)
        {
            // The parent acquisition header carries the array type; a new GUID gives each file its
            // own id.
            var parent = new DataHeader("zensaro-calvin-scan-acquisition", Guid.NewGuid().ToString(), "2020-01-02T03:04:05Z", "en-US");
            parent.Parameters.Add(new StringParameter("zensaro-array-type", CalvinType.WString, "Chip", 64));
            var header = new DataHeader("zensaro-calvin-intensity");
            header.ParentDataHeaders.Add(parent);
            using (var ms = new MemoryStream())
            {
                // The only data group is created empty; the stream's bytes are taken after it.
                CalvinProcessor.CreateCalvinData(ms, header).CreateDataGroup("empty");
                var path = Path.Combine(Dir, name);
                File.WriteAllBytes(path, ms.ToArray());
                return path;
            }
        }

        public void Dispose()
        {
            // Waiting first keeps the folder from being deleted under a workflow that is still
            // queued or running.
            foreach (var w in Created) WaitFor(() => w.Status != WorkflowStatus.Queued && w.Status != WorkflowStatus.Running);
            // An IOException, such as a file still held open, is ignored so that cleanup does not
            // fail the test; other exceptions still propagate.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>Folders under the test folder, profile "Default", settings in memory.</summary>
    public class ConfigProxy : DispatchProxy
    {
        /// <summary>
        /// Root of every folder returned; it must be set before the first call.
        /// </summary>
        public string Dir;
        /// <summary>
        /// Keys are package + "|" + name. For example, ("last.threshold.config.file", file,
        /// "ChipPkg") is stored as "ChipPkg|last.threshold.config.file", and a setting with a null
        /// or empty package is stored as "|name".
        /// </summary>
        public readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Creates the folder on every call, so callers always get a directory that exists.
        /// </summary>
        private string Folder(params string[] parts)
        {
            var path = Path.Combine(new[] { Dir }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Dispatches on the member name; property getters arrive as get_ plus the property name.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            switch (method.Name)
            {
                case "get_LibraryPath": return Folder("lib");
                case "get_LogDirectory": return Folder("Logs");
                case "get_TempDirectory": return Folder("Temp");
                case "get_ApplicationDirectory": return Folder("App");
                case "get_DefaultOutputPath": return Folder("Output");
                case "get_WorkflowPath": return Folder("Profiles", "Default", "Workflows");
                // Only the App folder is created; the file itself is not written.
                case "get_AnalysisSetupInitFilePath": return Path.Combine(Folder("App"), "AnalysisSetupInit.txt");
                case "get_CurrentProfile": return "Default";
                case "GetProfileAnalysisConfigsDir": return Folder("Profiles", "Default", "AnalysisConfigs");
                case "GetProfileThresholdConfigsDir": return Folder("Profiles", "Default", "ThresholdConfigs");
                case "GetCurrentProfileSetting":
                    // Uses the same key order as SetCurrentProfileSetting, where the package is
                    // the second argument here; a missing key gives null.
                    return Settings.TryGetValue(args[1] + "|" + args[0], out var value) ? value : null;
                case "SetCurrentProfileSetting":
                    Settings[args[2] + "|" + args[0]] = (string)args[1];
                    return null;
                case "GetConfiguration":
                    // Only settings without a package are returned, with the leading "|" removed
                    // from their keys.
                    return Settings.Where(s => s.Key.StartsWith("|")).ToDictionary(s => s.Key.Substring(1), s => s.Value);
                case "GetProfileAnalysisConfigs":
                    // Files that TryRead cannot read are dropped.
                    return Directory.GetFiles(Folder("Profiles", "Default", "AnalysisConfigs"), "*.analysis_settings")
                        .Select(f => AnalysisConfiguration.TryRead(f, out var c) ? c : null).Where(c => c != null).ToList();
                case "GetAllThresholdConfigs":
                    // the array type's own files are the defaults, the profile's are not
                    var configs = new List<ThresholdConfiguration>();
                    // Library files are loaded first, then profile files, and IsDefault is
                    // overwritten after each load according to the folder.
                    foreach (var (folder, isDefault) in new[] { (Path.Combine(Dir, "lib", "Chip"), true), (Folder("Profiles", "Default", "ThresholdConfigs"), false) })
                        foreach (var f in Directory.GetFiles(folder, "*.ax_thresholds"))
                            if (ThresholdConfiguration.TryLoad(f, out var t)) { t.IsDefault = isDefault; configs.Add(t); }
                    return configs;
            }
            // Any other member returns the default: a new zero value for value-type returns, and
            // null for reference types and void.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    public class NullProxy : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Every call gets the same default as ConfigProxy's fallback: a zero value for value
            // types, otherwise null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
