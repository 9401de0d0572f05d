// Stand-in for the analysis executables that AGATHA's workflows start (the maker's analysis
// programs, which cannot be had here): apt-genotype-axiom, apt-summary-genotype-axiom,
// apt-geno-qc-axiom, ps-metrics, ps-classification, ps-classification-supplemental, ps-update,
// otv-caller, apt-copynumber-axiom-{safer,cnvmix,hmm,ref}, apt-copynumber-axiom-cnvmix-util,
// apt-summary-plate-norm and axas-qc-collector.
//
// It is started the way ExecuteAPT2Analysis (010) starts those programs: `<program> --xml-file
// "<job order>"`. The build puts a small launcher under each program's file name beside the
// analysis assembly (launchers/*.exe, see AptStandIn.csproj); the launcher runs this program with
// `--program <its own file name>`. Without that argument the program name is taken from the job
// order's executableName.
//
// It reads the job order (WorkflowStepParameters/ParameterFile/ParameterSet/Parameters), the
// arg-file it names, the CEL list (Calvin files, read with Zensaro.Data's CalvinProcessor) and the
// library files, prints progress and messages in the form ExecuteAPT2Analysis reads, and writes
// the files that the next step and the viewer read, with values computed from its inputs. It does
// not rebuild the genotyping, classification or copy-number algorithms: each value is a simple,
// documented function of the input intensities or of the earlier step's tables.
//
// Console protocol: progress lines "Progress: <program> <stage> step <i>/<n> percent=<NN>" (the
// sixth token carries the percentage); any other line is a message; a failure prints
// "FATAL ERROR: <reason>" and exits with 1. SIGTERM/SIGINT (the workflow being stopped) end the
// program with exit code 2 before it writes more.

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AptStandIn
{
    internal static class Program
    {
        private static volatile bool _stopped;

        public static int Main(string[] args)
        {
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnStop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, OnStop))
            {
                try
                {
                    string program = ArgValue(args, "--program");
                    if (CommandLinePrograms.Handles(program))
                        return CommandLinePrograms.Run(program, args);
                    string jobOrderPath = ArgValue(args, "--xml-file");
                    if (string.IsNullOrEmpty(jobOrderPath))
                        throw new StandInException("No job order given (--xml-file).");
                    if (!File.Exists(jobOrderPath))
                        throw new StandInException("The job order \"" + jobOrderPath + "\" does not exist.");

                    var job = JobOrder.Load(jobOrderPath);
                    if (string.IsNullOrEmpty(program))
                        program = Path.GetFileName(job.ExecutableName.Replace('\\', '/'));
                    var run = new Run(program, job);
                    Dispatch(run);
                    run.Message("Done.");
                    return 0;
                }
                catch (StoppedException)
                {
                    Console.Out.WriteLine("Stopped by request.");
                    return 2;
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine("FATAL ERROR: " + ex.Message);
                    Console.Out.Flush();
                    return 1;
                }
            }
        }

        private static void OnStop(PosixSignalContext context)
        {
            _stopped = true;
            context.Cancel = true;
        }

        /// <summary>Throws StoppedException once the program was asked to stop.</summary>
        public static void CheckStopped()
        {
            if (_stopped)
                throw new StoppedException();
        }

        private static string ArgValue(string[] args, string name)
        {
            int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        private static void Dispatch(Run run)
        {
            string name = Path.GetFileNameWithoutExtension(run.ProgramName).ToLowerInvariant();
            switch (name)
            {
                case "apt-genotype-axiom":
                case "apt-summary-genotype-axiom":
                    // Genotyping of given (plate-normalized) signals rather than of CEL files.
                    if (run.Job.Get("summary-input-file") != null)
                        PlateNorm.Regenotype(run);
                    else
                        Genotyping.Run(run);
                    break;
                case "apt-geno-qc-axiom":
                    GenoQc.Run(run);
                    break;
                case "ps-metrics":
                    SnpQc.RunMetrics(run);
                    break;
                case "ps-classification":
                    SnpQc.RunClassification(run);
                    break;
                case "ps-classification-supplemental":
                    SnpQc.RunSupplemental(run);
                    break;
                case "ps-update":
                    PlateNorm.Update(run);
                    break;
                case "otv-caller":
                    SnpQc.RunOtvCaller(run);
                    break;
                case "apt-summary-plate-norm":
                    PlateNorm.Run(run);
                    break;
                case "axas-qc-collector":
                    QcCollector.Run(run);
                    break;
                case "apt-copynumber-axiom-ref":
                    CopyNumber.RunReference(run);
                    break;
                case "apt-copynumber-axiom-cnvmix-util":
                    CopyNumber.RunRegionMetrics(run);
                    break;
                default:
                    if (name.StartsWith("apt-copynumber-axiom", StringComparison.Ordinal))
                    {
                        CopyNumber.Run(run);
                        break;
                    }
                    throw new StandInException("Unknown analysis program \"" + run.ProgramName + "\".");
            }
        }
    }

    /// <summary>A failure that the program reports as a FATAL ERROR line.</summary>
    internal class StandInException : Exception
    {
        public StandInException(string message) : base(message) { }
    }

    internal class StoppedException : Exception
    {
    }

    /// <summary>One run: the program name, its job order and the console protocol.</summary>
    internal class Run
    {
        private int _stage;
        private int _stages = 1;

        public Run(string programName, JobOrder job)
        {
            ProgramName = programName;
            Job = job;
        }

        public string ProgramName { get; }

        public JobOrder Job { get; }

        private string ShortName => Path.GetFileNameWithoutExtension(ProgramName);

        public void Message(string text)
        {
            Program.CheckStopped();
            // "progress" in a message would make ExecuteAPT2Analysis read it as a progress line.
            Console.Out.WriteLine(text.Replace("progress", "advance").Replace("Progress", "Advance"));
            Console.Out.Flush();
        }

        /// <summary>Announces the stages of this run; each Stage call reports one of them.</summary>
        public void Stages(int count)
        {
            _stages = Math.Max(1, count);
            _stage = 0;
        }

        public void Stage(string stageName)
        {
            Program.CheckStopped();
            _stage = Math.Min(_stage + 1, _stages);
            int percent = (int)Math.Round(100.0 * _stage / _stages);
            Console.Out.WriteLine("Progress: " + ShortName + " " + stageName.Replace(' ', '-') + " step " + _stage + "/" + _stages + " percent=" + percent);
            Console.Out.Flush();
        }
    }
}
