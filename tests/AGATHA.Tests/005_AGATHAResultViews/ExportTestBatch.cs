using System;
using System.IO;
using System.Linq;
using AGATHA.Tests.Workflows;
using AGATHA_Library;
using DataAccess.Hdf5;
using DataAccess.Services;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// One genotyped batch (Best Practices run of the stand-in programs on the standard samples)
    /// shared by the tests of a class; each test opens it anew.
    /// </summary>
    public class GenotypedBatch : IDisposable
    {
        public GenotypedBatch() : this(StandardSamples(), "automated_qc")
        {
        }

        protected GenotypedBatch(WorkflowBatch batch, string mode)
        {
            Batch = batch;
            batch.RunFinished(mode);
        }

        private static WorkflowBatch StandardSamples()
        {
            var batch = new WorkflowBatch();
            batch.AddStandardCels();
            return batch;
        }

        public WorkflowBatch Batch { get; }

        public IAnalysisResult Open() => AnalysisResult.Open(Batch.Output, null, true);

        public string NewFolder(string name)
        {
            string path = Path.Combine(Batch.Dir, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose() => Batch.Dispose();
    }

    /// <summary>
    /// One copy-number discovery batch (WorkflowBatch.CopyNumberBatch, genotyped and then its copy
    /// number called): CNData\AxiomHMM.cnv.a5 holds the segments, LOH segments and log2 ratios.
    /// </summary>
    public sealed class CopyNumberDiscoveryBatch : GenotypedBatch
    {
        public CopyNumberDiscoveryBatch() : base(WorkflowBatch.CopyNumberBatch(), "copy_number_discovery")
        {
        }

        /// <summary>
        /// An annotation text file that places the probesets where the CN data file does (the
        /// library's annotation in the viewer).
        /// </summary>
        public string WriteAnnotation(IAnalysisResult result)
        {
            string annotation = Path.Combine(Batch.Dir, "annotation.txt");
            using (var reader = new Hdf5RefFileReader())
            {
                reader.Open(Path.Combine(result.FilePath, @"CNData\AxiomHMM.cnv.a5"));
                var probesets = reader.ReadDataTableToSimpleTable("/", "probeset");
                int id = probesets.Columns.IndexOf("probeset_id"), chr = probesets.Columns.IndexOf("chr"), position = probesets.Columns.IndexOf("position");
                File.WriteAllLines(annotation, new[] { "Probe Set ID\tChromosome\tPhysical Position" }.Concat(probesets.Rows.Select(r => r[id] + "\t" + r[chr] + "\t" + r[position])));
            }
            return annotation;
        }
    }

    /// <summary>The test classes that read the one genotyped batch without changing its results.</summary>
    [Xunit.CollectionDefinition(Name)]
    public class GenotypedBatchCollection : Xunit.ICollectionFixture<GenotypedBatch>
    {
        public const string Name = "Genotyped batch of the result views";
    }
}
