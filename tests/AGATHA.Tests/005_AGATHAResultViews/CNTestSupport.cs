using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA_Library;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Services;
using HDF5DotNet;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// What the CN and whole genome view tests share: a batch folder made in a temp folder, service
    /// fakes answering from a table of member names and table
    /// columns of fixed width (the measured width needs WPF text layout, which does not load here).
    /// </summary>
    public abstract class CNTestBase : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "agatha-cn-" + Guid.NewGuid().ToString("N"));

        protected CNTestBase() { Directory.CreateDirectory(Dir); }

        public virtual void Dispose() { Directory.Delete(Dir, true); }

        /// <summary>An interface whose members answer from Values (by member name, "get_" dropped);
        /// a delegate value is called with the arguments, which it may fill (out parameters).</summary>
        public class Fake : DispatchProxy
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            public List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                var name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
                Calls.Add(name);
                if (Values.TryGetValue(name, out var value))
                    return value is Func<object[], object> call ? call(args) : value;
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        protected static T CreateFake<T>(out Fake fake) where T : class
        {
            var proxy = DispatchProxy.Create<T, Fake>();
            fake = (Fake)(object)proxy;
            return proxy;
        }

        /// <summary>A batch folder made as the workflows make it.</summary>
        protected IAnalysisResult CreateBatch(string name = "Batch1")
        {
            var workflow = CreateFake<IWorkflowInfo>(out var values);
            var batch = Path.Combine(Dir, name);
            values.Values = new Dictionary<string, object>
            {
                ["SuitcaseFilePath"] = batch, ["OutputPath"] = batch, ["BatchName"] = name,
                ["ChipType"] = "Axiom_Test", ["ArrayTypeName"] = "Axiom_Test", ["ArrayTypePackageName"] = "Axiom_Test.r1",
                ["WorkflowMode"] = WorkflowMode.FromLegacy(WorkflowType.automated_qc),
                ["WorkflowGuid"] = Guid.NewGuid(), ["BatchId"] = Guid.NewGuid(), ["Profile"] = "Default",
            };
            return AnalysisResult.Create(workflow);
        }

        protected static void WritePart(IAnalysisResult result, string name, params string[] lines)
        {
            using (var writer = new StreamWriter(result.GetNewDestinationStream(name, FileMode.Create)))
                writer.Write(string.Join("\n", lines) + "\n");
        }

        protected class TextColumn : StringNormalColumnVM
        {
            public TextColumn(string key, IAnalysisResult result, params string[] values) : base(key, key, null, result, values) { }
            public override double DefaultWidth => 60;
        }

        protected class NumberColumn : FloatNormalColumnVM
        {
            public NumberColumn(string key, IAnalysisResult result, params float[] values) : base(key, key, null, result, values) { }
            public override double DefaultWidth => 60;
        }
    }
}
