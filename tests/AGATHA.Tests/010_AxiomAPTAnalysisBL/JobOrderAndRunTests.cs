/*
 * Tests the job order that JobOrderHelper writes and the run of the program it names, using shell
 * scripts that stand in for the analysis programs. Each test builds a workflow fake whose output
 * folder is a fresh temp folder. It writes a script there under the program's file name and asks
 * JobOrderHelper for a job order naming it. ExecuteAPT2Analysis.RunAnalysis then runs the script,
 * and the assertions read back what the run wrote into the fake's message and progress, the log
 * file and the callback. The cases cover progress parsing, a missing program, a fatal output line,
 * a non-zero exit code and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AxiomAPTAnalysisBL;
using DataAccess;
using Xunit;
using ExecutionStatus = AxiomAPTAnalysisBL.ExecutionStatus;

namespace AGATHA.Tests.AxiomAPTAnalysisBLTests
{
    /// <summary>
    /// An analysis step: the job order that JobOrderHelper writes, and the run of the program it
    /// names (ExecuteAPT2Analysis with InterpretWorkflowProgress).
    /// </summary>
    public class JobOrderAndRunTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and tests
        /// never see each other's scripts, job orders or logs.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-010-run-" + Guid.NewGuid().ToString("N"));

        public JobOrderAndRunTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// Recursive delete, so it also removes the scripts, the Logs subfolder and the cel list
        /// that the tests leave behind.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The fake's values are keyed by property name, so these entries are what the code under
        /// test reads as wf.WorkflowMode and wf.OutputPath.
        /// </summary>
        private IWorkflowInfo Workflow(out Fake<IWorkflowInfo> fake, WorkflowType type = WorkflowType.SampleQCWorkflow)
        {
            var wf = Fake<IWorkflowInfo>.Create(out fake);
            fake.Values["WorkflowMode"] = WorkflowMode.FromLegacy(type);
            fake.Values["OutputPath"] = _dir;
            return wf;
        }

        /// <summary>Writes a program under the name the job order names; it prints what the body echoes.</summary>
        private string Program(string body, string name = "apt-genotype-axiom.exe")
        {
            // The script is given a Windows-style program name because the job order and the run
            // refer to the program by this path.
            string exe = Path.Combine(_dir, name);
            File.WriteAllText(exe, "#!/bin/sh\n" + body + "\n");
            // File.SetUnixFileMode throws on Windows, so every test that builds a program needs a
            // Unix host. Without the execute bit the run could not start the script.
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return exe;
        }

        private string JobOrder(IWorkflowInfo wf, string exe)
        {
            string jobOrder = Path.Combine(_dir, "SignatureSNPAnalysis.APT2Input");
            // The only parameter is out-dir, and the creation must report success before any run
            // test goes on.
            Assert.True(JobOrderHelper.CreateInputXmlFile(wf, jobOrder, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("out-dir", _dir) }, exe));
            return jobOrder;
        }

        [Fact]
        public void GenotypingJobOrderNamesProgramParametersAndCelList()
        {
            var wf = Workflow(out _);
            string exe = Program("exit 0");
            string argFile = Path.Combine(_dir, "Chip.AxiomGT1.apt2.xml");
            File.WriteAllText(argFile, "<ParameterSet/>");
            string outDir = Path.Combine(_dir, "out");
            string celList = Path.Combine(outDir, "genotyping_cel_files.txt");
            string jobOrder = Path.Combine(_dir, "GenoTyping.APT2Input");
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("arg-file", argFile),
                new KeyValuePair<string, string>("genotyping-node:table-output", "false")
            };

            // Two CEL paths are passed. The cel list path sits in an out subfolder that does not
            // exist yet, so the helper has to create it.
            Assert.True(JobOrderHelper.CreateApt2GenoTypeobOrderFile(wf, jobOrder, parameters, new List<string> { "/cels/a.CEL", "/cels/b.CEL" },
                exe, outDir, Path.Combine(_dir, "GenotypingAPT2.log"), celList));

            Assert.Equal(exe, JobOrderHelper.ReadAptExecutableName(jobOrder));
            var written = XDocument.Load(jobOrder).Descendants("Parameter")
                .Select(p => ((string)p.Attribute("name"), (string)p.Attribute("analysis"), (string)p.Attribute("currentValue"))).ToArray();
            // Parameters come out in a fixed order: out-dir and cel-files first, then the caller's
            // list in its own order. A name with a colon is split, so
            // "genotyping-node:table-output" becomes name "table-output" with analysis
            // "genotyping-node".
            Assert.Equal(new (string, string, string)[]
            {
                ("out-dir", null, outDir),
                ("cel-files", null, celList),
                ("arg-file", null, argFile),
                ("table-output", "genotyping-node", "false")
            }, written);
            // The cel list starts with the header line cel_files, followed by one path per line in
            // the order given.
            Assert.Equal(new[] { "cel_files", "/cels/a.CEL", "/cels/b.CEL" }, File.ReadAllLines(celList));
        }

        [Fact]
        public void JobOrderForMissingProgramIsNotWritten()
        {
            var wf = Workflow(out _);
            // No file is written at this path, so the program is missing.
            string exe = Path.Combine(_dir, "ps-metrics.exe");
            string jobOrder = Path.Combine(_dir, "Ps_Metrics.APT2Input");

            Assert.False(JobOrderHelper.CreateInputXmlFile(wf, jobOrder, new List<KeyValuePair<string, string>>(), exe));
            // The failure is reported through wf.Message with the full program path.
            Assert.Equal("Algorithm " + exe + " is missing.", wf.Message);
            Assert.False(File.Exists(jobOrder));
        }

        /// <summary>
        /// With tokens "Progress:", program, "genotyping", "step", "1/2" and "percent=42", the
        /// sixth token gives 42. A value of 150 is capped at 100. Without "step" the sixth token is
        /// absent, so the result is 0. "percent=4=2" also yields 0.
        /// </summary>
        [Theory]
        [InlineData("Progress: apt-genotype-axiom genotyping step 1/2 percent=42", 42)]
        [InlineData("Progress: apt-genotype-axiom genotyping step 2/2 percent=150", 100)]
        [InlineData("Progress: apt-genotype-axiom genotyping percent=42", 0)]
        [InlineData("Progress: apt-genotype-axiom genotyping step 1/2 percent=4=2", 0)]
        public void ProgressIsTheSixthTokenOfTheLine(string line, int expected)
        {
            Assert.Equal(expected, InterpretWorkflowProgress.ParseProgressString(line));
        }

        [Fact]
        public void RunTurnsProgramOutputIntoMessageProgressAndLog()
        {
            var wf = Workflow(out var fake);
            // Progress starts at 0.1 so that the share added by the run can be told apart from the
            // starting value.
            wf.Progress = 0.1;
            // The second echo prints the script's first two arguments. This shows the program is
            // started as "--xml-file <job order>", and that later output replaces the progress
            // line in the message.
            string exe = Program("echo 'Progress: apt-genotype-axiom genotyping step 1/2 percent=50'\necho \"args $1 $2\"");
            string jobOrder = JobOrder(wf, exe);
            // The Logs subfolder does not exist beforehand; the assertion on its lines shows the
            // run creates it.
            string log = Path.Combine(_dir, "Logs", "SignatureSNPAnalysis.log");
            var reported = new List<(double, bool)>();

            // With no callback, the step named here decides how much workflow progress is added
            // once the program ends.
            var status = new ExecuteAPT2Analysis { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.SignatureSNPAnalysis }
                .RunAnalysis(wf, jobOrder, log, null);

            Assert.Equal(ExecutionStatus.Success, status);
            Assert.Equal("args --xml-file " + jobOrder, wf.Message);
            // Sample QC: the signature SNP step is 35% of the workflow, added when the program ends.
            Assert.Equal(0.1 + InterpretWorkflowProgress.SigSnpPercentSampleQcWorkflow, wf.Progress, 6);
            Assert.Contains("Progress: apt-genotype-axiom genotyping step 1/2 percent=50", File.ReadAllLines(log));

            // A pipeline step gets the program's own progress through its callback instead.
            new ExecuteAPT2Analysis().RunAnalysis(wf, jobOrder, log, (p, start) => reported.Add((p, start)));
            Assert.Equal(new[] { (0.0, true), (0.5, false) }, reported);
        }

        /// <summary>
        /// The first script would sleep 30 seconds after its fatal line. The second exits with code
        /// 3 after an ordinary line, and that line becomes the failure message.
        /// </summary>
        [Theory]
        [InlineData("echo 'FATAL ERROR: There is not enough space on the disk.'\nsleep 30", "FATAL ERROR: There is not enough space on the disk.")]
        [InlineData("echo 'Reading CEL files'\nexit 3", "Reading CEL files")]
        public void FatalErrorOrExitCodeFailsTheRun(string body, string message)
        {
            var wf = Workflow(out _);
            string jobOrder = JobOrder(wf, Program(body));
            var watch = Stopwatch.StartNew();

            var status = new ExecuteAPT2Analysis().RunAnalysis(wf, jobOrder, Path.Combine(_dir, "run.log"), null);

            Assert.Equal(ExecutionStatus.Failed, status);
            Assert.Equal(message, wf.Message);
            // A fatal error stops the program instead of waiting for it.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));
            // A failed run adds no progress, so the fake's default of 0 stays.
            Assert.Equal(0, wf.Progress);
        }

        [Fact]
        public void CancellingStopsTheProgram()
        {
            var wf = Workflow(out var fake);
            string jobOrder = JobOrder(wf, Program("echo started\nsleep 30"));
            var watch = Stopwatch.StartNew();
            // The task is not awaited. After half a second it sets IsCancelling, and the running
            // call sees the change through the fake's getter.
            Task.Delay(500).ContinueWith(_ => fake.Values["IsCancelling"] = true);

            var status = new ExecuteAPT2Analysis().RunAnalysis(wf, jobOrder, Path.Combine(_dir, "run.log"), null);

            Assert.Equal(ExecutionStatus.CanceledByUser, status);
            // The script would sleep 30 seconds, so a return under 20 seconds shows the program
            // was stopped rather than waited for.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));
        }
    }
}
