using System;
using System.IO;
using AGATHA.Tests.Workflows;
using AGATHA_Library;
using DataAccess;
using DataAccess.Services;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// One genotyped batch (Best Practices run of the stand-in programs on the standard samples)
    /// shared by the tests of a class; each test opens it anew.
    /// </summary>
    public sealed class GenotypedBatch : IDisposable
    {
        public GenotypedBatch()
        {
            Batch = new WorkflowBatch();
            Batch.AddStandardCels();
            var service = Batch.Service();
            var workflow = Batch.Create(service, WorkflowBatch.Mode("automated_qc"));
            WorkflowBatch.RunToEnd(service, workflow);
            if (workflow.Status != WorkflowStatus.Finished)
                throw new InvalidOperationException("The batch did not finish: " + workflow.Message);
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

    /// <summary>The test classes that read the one genotyped batch without changing its results.</summary>
    [Xunit.CollectionDefinition(Name)]
    public class GenotypedBatchCollection : Xunit.ICollectionFixture<GenotypedBatch>
    {
        public const string Name = "Genotyped batch of the result views";
    }
}
