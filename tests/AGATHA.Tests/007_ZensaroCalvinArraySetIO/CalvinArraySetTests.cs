/*
 * Writes array set data with ArraySetWriter, reads the file back with ArraySetParser into a fresh
 * ArraySetData, and compares the two. Array and Attr build the same fixed sample objects that each
 * test writes. The round-trip test checks that arrays, barcodes, media position, comment text, the
 * scan attribute and a user attribute survive the trip. A second test shows that data with
 * IsArraySetData false is written as a template that keeps only user attributes. A third shows
 * inputs that both the writer and the parser refuse.
 */
using System;
using System.IO;
using System.Linq;
using Zensaro.Calvin.ArraySetIO;
using Xunit;

namespace AGATHA.Tests.ZensaroCalvinArraySetIO
{
    public class CalvinArraySetTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-arrayset-" + Guid.NewGuid().ToString("N"));

        public CalvinArraySetTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        private static PhysicalArray Array(string name, string barcode)
        {
            // Comment holds '&' and '<', which XML must escape, so the round trip checks that they
            // come back as the same text.
            var pa = new PhysicalArray
            {
                GUID = Guid.NewGuid().ToString(),
                ArrayName = name,
                DalrizoBarcode = barcode,
                MediaType = "PlateOrStrip",
                MediaRow = 0,
                MediaCol = 3,
                LibraryPackageName = "LibPkg",
                MasterFileGUID = Guid.NewGuid().ToString(),
                PATAssignmentMethod = "DalrizoBarcode",
                CreatedStep = "Scanning",
                Comment = "c & <d>"
            };
            // The scan attribute goes in as the string "True" and is read back through the
            // ScanAttribute flag.
            pa.AddArrayAttribute(new ArrayAttribute(PhysicalArray.SCAN_ATTRIBUTE, "True"));
            return pa;
        }

        private static UserAttribute Attr()
        {
            // Two control items with one chosen value let the test check both lists separately
            // after reading.
            var ua = new UserAttribute("Gender", UserAttribute.SINGLE_CONTROL) { Required = true, NameSpace = UserAttribute.USER_DEFINED_NAMESPACE };
            ua.AddControlItems(new[] { "male", "female" });
            ua.AddUserAttributeValue("female");
            return ua;
        }

        [Fact]
        public void Array_set_file_round_trips_arrays_attributes_and_barcode()
        {
            var data = new ArraySetData { GUID = Guid.NewGuid().ToString(), OriginalProjectName = "Proj", CreatedBy = "me", CreatedStep = "ArrayRegistration" };
            data.AddPhysicalArray(Array("Sample1", "5501234567890123456789"));
            // The second array has an empty barcode; the loop below requires it to come back as an
            // empty string.
            data.AddPhysicalArray(Array("Sample2", ""));
            data.AddUserAttribute(Attr());
            string path = Path.Combine(_dir, "set.ars");
            ArraySetWriter.Write(path, data);

            // Parse fills the object it is given instead of returning a new one, and records the
            // path it read in FilePath.
            var read = new ArraySetData();
            ArraySetParser.Parse(path, read);

            Assert.True(read.IsArraySetData);
            Assert.Equal(path, read.FilePath);
            Assert.Equal(data.GUID, read.GUID);
            Assert.Equal("Proj", read.OriginalProjectName);
            Assert.Equal("ArrayRegistration", read.CreatedStep);
            Assert.Equal(2, read.PhysicalArrayCount);
            for (int i = 0; i < 2; i++)
            {
                PhysicalArray w = data.GetPhysicalArray(i), r = read.GetPhysicalArray(i);
                Assert.Equal(w.GUID, r.GUID);
                Assert.Equal(w.ArrayName, r.ArrayName);
                Assert.Equal(w.DalrizoBarcode, r.DalrizoBarcode);
                Assert.Equal(("PlateOrStrip", 0, 3), (r.MediaType, r.MediaRow, r.MediaCol));
                Assert.Equal(w.MasterFileGUID, r.MasterFileGUID);
                Assert.Equal(("DalrizoBarcode", "Scanning", "c & <d>"), (r.PATAssignmentMethod, r.CreatedStep, r.Comment));
                Assert.True(r.ScanAttribute);
            }
            // Looking up "SAMPLE1" finds the array written as "Sample1", so this lookup ignores
            // case.
            Assert.Equal("5501234567890123456789", read.GetPhysicalArrayByArrayName("SAMPLE1").DalrizoBarcode);

            UserAttribute ua = null;
            // The result comes back through the ref argument; ua starts as null, so NotNull shows
            // that the attribute was found by name and namespace.
            read.FindUserAttribute("Gender", UserAttribute.USER_DEFINED_NAMESPACE, ref ua);
            Assert.NotNull(ua);
            Assert.True(ua.Required);
            Assert.Equal(UserAttribute.SINGLE_CONTROL, ua.Type);
            Assert.Equal(new[] { "male", "female" }, ua.ControlItemIterator.ToArray());
            Assert.Equal(new[] { "female" }, ua.UserAttrValueIterator.ToArray());
        }

        [Fact]
        public void Template_keeps_only_user_attributes()
        {
            // With IsArraySetData false, the writer emits a TemplateFile root, and on reading the
            // type is TEMPLATE_TYPE with no physical arrays.
            var data = new ArraySetData { IsArraySetData = false, GUID = Guid.NewGuid().ToString() };
            data.AddUserAttribute(Attr());
            string path = Path.Combine(_dir, "t.xml");
            ArraySetWriter.Write(path, data);
            Assert.Contains("<TemplateFile", File.ReadAllText(path));

            var read = new ArraySetData();
            ArraySetParser.Parse(path, read);
            Assert.False(read.IsArraySetData);
            Assert.Equal(ArraySetData.TEMPLATE_TYPE, read.Type);
            Assert.Equal(data.GUID, read.GUID);
            Assert.Equal(0, read.PhysicalArrayCount);
            Assert.Equal(1, read.UserAttrCount);
        }

        [Fact]
        public void Missing_guid_or_unknown_attributes_are_refused()
        {
            // Assert.Throws matches the exact type, so the writer throws a plain Exception when no
            // GUID is set.
            Assert.Throws<Exception>(() => ArraySetWriter.Write(Path.Combine(_dir, "x.xml"), new ArraySetData()));

            string bad = Path.Combine(_dir, "bad.xml");
            File.WriteAllText(bad, "<ArraySetFile GUID=\"g\"><PhysicalArrays><PhysicalArray GUID=\"a\" Colour=\"red\"/></PhysicalArrays></ArraySetFile>");
            // An attribute the parser does not know is refused, and the message names it.
            var ex = Assert.Throws<Exception>(() => ArraySetParser.Parse(bad, new ArraySetData()));
            Assert.Contains("Colour", ex.Message);

            // "Baking" as CreatedStep is refused, while ArrayRegistration and Scanning pass in the
            // round trip.
            File.WriteAllText(bad, "<ArraySetFile GUID=\"g\" CreatedStep=\"Baking\"></ArraySetFile>");
            Assert.Throws<Exception>(() => ArraySetParser.Parse(bad, new ArraySetData()));

            // A root element with no GUID is refused.
            File.WriteAllText(bad, "<ArraySetFile></ArraySetFile>");
            Assert.Throws<Exception>(() => ArraySetParser.Parse(bad, new ArraySetData()));
        }
    }
}
