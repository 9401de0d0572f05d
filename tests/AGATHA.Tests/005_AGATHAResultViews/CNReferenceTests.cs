/*
 * Tests the view model of the create-CN-reference dialog against the shared genotyped batch.
 * SampleTable builds a table whose rows are the batch's CEL names, with the last row failed and
 * the first selected. CreateCNReferenceVM validates its output folder and names, and
 * CreateStep2Input yields the CEL lists and the model name. The first test passes that input to
 * the workflow service, as the viewer does, and saves the workflow; the second checks the refusals
 * for an existing output batch and for an empty selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA.Tests.Workflows;
using AGATHA_ResultViews.Dialogs.CreateCNReference;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// Creating and testing a CN reference (best-practices step 2) from the samples of a batch:
    /// the dialog's choices become the step-2 input, from which the step-2 workflow is created.
    /// </summary>
    [Collection(GenotypedBatchCollection.Name)]
    public class CNReferenceTests
    {
        /// <summary>
        /// Shared by the whole collection, so each test writes its output to its own NewFolder.
        /// </summary>
        private readonly GenotypedBatch _fixture;

        public CNReferenceTests(GenotypedBatch fixture)
        {
            _fixture = fixture;
        }

        /// <summary>The sample table: every CEL of the batch, the last one failed QC, the first selected.</summary>
        private ITableVM SampleTable()
        {
            // Row index i follows the order of the batch's Cels, so the last row is the last CEL.
            var rows = _fixture.Batch.Cels.Select((cel, i) => new RowVM(Path.GetFileName(cel), i)).ToArray();
            var collection = new RowCollection();
            collection.Reset(rows);
            // Only the first row is selected; with the dialog's defaults the first test still
            // expects every passed sample.
            collection.SetSelection(rows[0]);
            var table = Fake<ITableVM>.Create(out var fake);
            fake.Values["FullCollection"] = rows;
            fake.Values["FailedCollection"] = new List<RowVM> { rows.Last() };
            fake.Values["Collection"] = collection;
            return table;
        }

        [Fact]
        public void StepTwoWorkflowIsCreatedForTheSamplesThatPassedQC()
        {
            string output = _fixture.NewFolder("step2");
            using (var result = _fixture.Open())
            {
                var vm = new CreateCNReferenceVM(null, null, SampleTable(), result) { OutputFolder = output, OutputName = "Step2", CNOutputName = "MyRef" };
                Assert.True(vm.Validate(out string error), error);

                var input = vm.CreateStep2Input();
                string[] cels = _fixture.Batch.Cels.Select(Path.GetFileName).ToArray();
                // CelFiles holds file names without the failed last one, while FullCelFileList
                // keeps every CEL as a path that resolves to the batch's files.
                Assert.Equal(cels.Take(cels.Length - 1), input.CelFiles);
                Assert.Equal(_fixture.Batch.Cels, input.FullCelFileList.Select(Path.GetFullPath));
                // CNOutputName MyRef gets the .cn_models extension.
                Assert.Equal("MyRef.cn_models", input.ModelName);

                // The step-2 workflow, created from that input as the viewer creates it.
                var mode = WorkflowBatch.Mode("best_practices_copynumber_ref_creation_step2");
                // The suitcase and output paths come from the input; the opened batch's folder and
                // the model name are passed as the source of step 2.
                var workflow = _fixture.Batch.Service().CreateWorkflow(Guid.NewGuid(), input.BatchName, _fixture.Batch.ArrayType(), mode,
                    Path.Combine(input.OutputPath, input.BatchName + ".suitcase"), Path.Combine(input.OutputPath, input.BatchName), input.FullCelFileList,
                    _fixture.Batch.Analysis, _fixture.Batch.Thresholds, _fixture.Batch.Library, false, null, null, null, Guid.NewGuid(), result.DirectoryPath, input.ModelName);
                workflow.Save();
                Assert.Equal("Step2", workflow.BatchName);
                // Save writes exactly one Step2 workflowInfo file under the batch's workflows
                // folder.
                Assert.Single(Directory.GetFiles(Path.Combine(_fixture.Batch.Dir, "workflows"), "Step2*.workflowInfo"));
            }
        }

        [Fact]
        public void TheDialogRefusesAnExistingBatchOrNoSelection()
        {
            string output = _fixture.NewFolder("step2-refused");
            // A folder named Taken already exists, so that output name is refused.
            Directory.CreateDirectory(Path.Combine(output, "Taken"));
            using (var result = _fixture.Open())
            {
                var table = SampleTable();
                // The selection is cleared here, but the name check is what fails first.
                table.Collection.ClearSelection();
                var vm = new CreateCNReferenceVM(null, null, table, result) { OutputFolder = output, OutputName = "Taken" };
                Assert.False(vm.Validate(out string error));
                Assert.Contains("already exists", error);

                vm.OutputName = "Free";
                // With TakeSelectedRows set and nothing selected, validation fails on the
                // selection.
                vm.TakeSelectedRows = true;
                Assert.False(vm.Validate(out error));
                Assert.Equal("Select at least one sample.", error);
            }
        }
    }
}
