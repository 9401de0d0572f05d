/*
 * Tests BlobReader against a genotype file written into a fresh temp folder for each test.
 * WriteBlob writes fixed-size binary records for each probeset and sample, plus a text index that
 * holds the header fields and each probeset's byte offset. Open gives BlobReader an
 * IAnalysisResult built with DispatchProxy, which maps part names to files in that folder, and
 * then calls Init. The test reads calls, signals and confidences, then updates and reverts calls.
 * Between those steps it reopens the reader to check that edits and their change flags persist in
 * the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataAccess.Blob;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class TableBlobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own uniquely named
        /// folder. Dispose deletes that folder recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-blob-" + Guid.NewGuid().ToString("N"));

        public TableBlobTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>The analysis result as the blob reader sees it: parts are files of its folder.</summary>
        public class ResultProxy : DispatchProxy
        {
            public string Dir;
            /// <summary>
            /// Members are matched by name, and a property getter arrives as get_DirectoryPath. Any
            /// member not handled here returns null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_DirectoryPath": return Dir;
                    case "PartExists": return File.Exists(Path.Combine(Dir, (string)args[0]));
                    case "GetStreamByName":
                    case "GetNewDestinationStream":
                        // FileMode and FileAccess come from the caller, so BlobReader decides
                        // whether a part is opened for reading or for writing.
                        return new FileStream(Path.Combine(Dir, (string)args[0]), (FileMode)args[1], (FileAccess)args[2]);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The part name is combined unchanged with the folder both here and in the proxy, so both
        /// resolve to the same file name.
        /// </summary>
        private const string Part = "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP";

        /// <summary>Writes a version 3 genotype file of two probesets by three samples and its index.</summary>
        private void WriteBlob(sbyte[][] calls)
        {
            var index = new List<string>
            {
                "#%num-probesets=2", "#%num-samples=3", "#%is-little-endian=" + BitConverter.IsLittleEndian, "#%max-alleles=2",
                "#%format-version=3.0", "#%field-1=Call:byte", "#%field-2=Confidence:float32",
                "#%field-3=AAlleleSignal:float32", "#%field-4=BAlleleSignal:float32",
                "#%cel-name-1=a.CEL", "#%cel-name-2=b.CEL", "#%cel-name-3=c.CEL",
                "probesetid\trowindex\toffset"
            };
            using (var writer = new BinaryWriter(File.Create(Path.Combine(_dir, Part + ".bin"))))
            {
                for (var p = 0; p < calls.Length; p++)
                {
                    // The offset is the stream position before this probeset's samples are
                    // written. Each sample takes 1 byte plus three 4-byte floats, 13 bytes, so
                    // three samples take 39 bytes: AX-0 sits at 0 and AX-1 at 39.
                    index.Add("AX-" + p + "\t" + p + "\t" + writer.BaseStream.Position);
                    for (var s = 0; s < 3; s++)
                    {
                        writer.Write((byte)calls[p][s]);
                        // Confidence is 0.01 × sample index, so sample 2 reads 0.02. The A signal
                        // is 1000 + index (1001 for sample 1) and the B signal is always 500.
                        writer.Write(0.01f * s);
                        writer.Write(1000f + s);
                        writer.Write(500f);
                    }
                }
            }
            File.WriteAllLines(Path.Combine(_dir, Part + ".index.txt"), index);
        }

        private BlobReader Open()
        {
            var result = DispatchProxy.Create<IAnalysisResult, ResultProxy>();
            ((ResultProxy)(object)result).Dir = _dir;
            var reader = new BlobReader(result);
            reader.Init();
            return reader;
        }

        private static sbyte[] Calls(BlobReader reader, string id) => reader.GetProbesetRowByID(id).Samples.Select(s => s.CallByte).ToArray();

        [Fact]
        public void Blob_ReadUpdatedAndReverted_ChangesSurviveReopening()
        {
            WriteBlob(new[] { new sbyte[] { 6, 8, 7 }, new sbyte[] { 7, 7, 11 } });

            using (var reader = Open())
            {
                Assert.Equal(new[] { "a.CEL", "b.CEL", "c.CEL" }, reader.SampleIDs);
                var row = reader.GetProbesetRowByID("AX-1");
                Assert.Equal(new sbyte[] { 7, 7, 11 }, row.Samples.Select(s => s.CallByte));
                Assert.Equal(new[] { 1001f, 500f }, row.Samples[1].allelesSignals);
                Assert.Equal(0.02f, row.Samples[2].Confidence);

                // A null entry leaves that sample's call as it is, so only samples 1 and 2 change.
                reader.UpdateProbeset("AX-1", new sbyte?[] { null, 8, 6 });
                Assert.Equal(new sbyte[] { 7, 8, 6 }, Calls(reader, "AX-1"));
                Assert.True(reader.HasChanged("AX-1"));
                Assert.False(reader.HasChanged("AX-0"));
                // The calls from before the edit stay available after the update.
                Assert.Equal(new sbyte[] { 7, 7, 11 }, reader.GetOriginalCalls("AX-1"));
            }

            // A new reader on the same files still shows the edit and its change flag, so
            // UpdateProbeset wrote to disk.
            using (var reader = Open())
            {
                Assert.Equal(new sbyte[] { 7, 8, 6 }, Calls(reader, "AX-1"));
                Assert.True(reader.HasChanged("AX-1"));
                reader.RevertProbeset("AX-1");
                Assert.Equal(new sbyte[] { 7, 7, 11 }, Calls(reader, "AX-1"));
                Assert.False(reader.HasChanged("AX-1"));
                // Reverting one probeset leaves the other probesets' calls untouched.
                Assert.Equal(new sbyte[] { 6, 8, 7 }, Calls(reader, "AX-0"));
            }
        }
    }
}
