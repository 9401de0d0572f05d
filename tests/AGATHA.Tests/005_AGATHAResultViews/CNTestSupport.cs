using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AGATHA_Library;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Services;
using HDF5DotNet;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// What the CN and whole genome view tests share: a batch folder made in a temp folder, service
    /// fakes answering from a table of member names, an HDF5 compound table writer and table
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

        /// <summary>Field kinds: "s&lt;n&gt;" fixed string of n bytes, "i" 32-bit int, "f" 32-bit
        /// float. Writes a packed compound table the way the CN programs do.</summary>
        protected static void WriteTable(H5LocId loc, string name, (string Name, string Kind)[] fields, params object[][] rows)
        {
            int Size(string kind) => kind[0] == 's' ? int.Parse(kind.Substring(1)) : 4;
            int rowSize = fields.Sum(f => Size(f.Kind));
            var type = H5T.create(H5T.CreateClass.COMPOUND, rowSize);
            int offset = 0;
            foreach (var f in fields)
            {
                H5DataTypeId member = f.Kind[0] == 's' ? H5T.copy(new H5DataTypeId(H5T.H5Type.C_S1))
                    : new H5DataTypeId(f.Kind == "i" ? H5T.H5Type.NATIVE_INT : H5T.H5Type.NATIVE_FLOAT);
                if (f.Kind[0] == 's') H5T.setSize(member, Size(f.Kind));
                H5T.insert(type, f.Name, offset, member);
                offset += Size(f.Kind);
            }
            var buffer = new byte[Math.Max(1, rowSize * rows.Length)];
            for (int r = 0; r < rows.Length; r++)
            {
                offset = r * rowSize;
                for (int c = 0; c < fields.Length; c++)
                {
                    byte[] bytes = fields[c].Kind[0] == 's' ? Encoding.ASCII.GetBytes((string)rows[r][c])
                        : fields[c].Kind == "i" ? BitConverter.GetBytes((int)rows[r][c]) : BitConverter.GetBytes((float)rows[r][c]);
                    Array.Copy(bytes, 0, buffer, offset, bytes.Length);
                    offset += Size(fields[c].Kind);
                }
            }
            var space = H5S.create_simple(1, new long[] { rows.Length });
            var dataSet = H5D.create(loc, name, type, space);
            H5D.write(dataSet, type, new H5Array<byte>(buffer));
            H5D.close(dataSet);
            H5S.close(space);
            H5T.close(type);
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
