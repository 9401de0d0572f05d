using System;
using System.Collections.Generic;
using System.Data.SQLite;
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
        /// The library's annotation database (the tables the annotation reader reads), placing the
        /// probesets where the CN data file does.
        /// </summary>
        public string WriteAnnotation(IAnalysisResult result)
        {
            string annotation = Path.Combine(Batch.Dir, Guid.NewGuid().ToString("N") + ".annot.db");
            using (var reader = new Hdf5RefFileReader())
            using (var connection = new SQLiteConnection("Data Source=" + annotation))
            {
                reader.Open(Path.Combine(result.FilePath, @"CNData\AxiomHMM.cnv.a5"));
                var probesets = reader.ReadDataTableToSimpleTable("/", "probeset");
                int id = probesets.Columns.IndexOf("probeset_id"), chr = probesets.Columns.IndexOf("chr"), position = probesets.Columns.IndexOf("position");
                connection.Open();
                var sql = new List<(string, object[])> { ("create table Information (key text, value text)", new object[0]),
                    ("insert into Information values ('array_type', @p0)", new object[] { "Chip" }),
                    ("create table Annotations (ProbeSet_ID text, Chromosome text, Physical_Position integer)", new object[0]) };
                sql.AddRange(probesets.Rows.Select(r => ("insert into Annotations values (@p0, @p1, @p2)", new[] { r[id], r[chr], r[position] })));
                foreach (var (text, values) in sql)
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = text;
                        for (int i = 0; i < values.Length; i++)
                            command.Parameters.AddWithValue("@p" + i, values[i]);
                        command.ExecuteNonQuery();
                    }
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
