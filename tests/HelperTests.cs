/*
 * Tests the static helpers that read dependencies from lab course files, read equipment .raldedor
 * files, unpack lab zips, and hash with MD5. Each test builds its inputs in a fresh Lab and calls
 * the helpers directly, with no core.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace VLabResource.Tests
{
    /// <summary>
    /// The public static helpers on lab, equipment and package files.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Dependencies are read from every key spelling in the course, including DrugData given as
        /// an array or as a string, and a loose jsonData form. Each code is listed once, in order
        /// of first appearance, so E1 is listed only once even though it appears twice. For
        /// "E3|0|NULL" only the part before the first '|' is taken. Null fields are skipped, and a
        /// missing file gives null.
        /// </summary>
        [Fact]
        public void LabFileDependenciesCoverEveryFormatOnce()
        {
            var lab = new Lab();
            string course = lab.Course("[{\"labObjType\": 1, \"name\": \"\", \"classAndABName\": \"E1\"}, {\"LabObjectType\": 2, \"ClassAndABName\": \"E2\"},"
                + " {\"DrugData\": [{\"DrugABName\": \"D1\", \"InstrumnetId\": \"E1\", \"DependenceABName\": \"E3|0|NULL\"}, {\"Other\": 1}]},"
                + " {\"DrugData\": \"{\\\"DrugABName\\\": \\\"D2\\\"}\"}, {\"DrugData\": null, \"Other\": null, \"labObjType\": 3, \"name\": null, \"classAndABName\": null, \"jsonData\": null}, {\"jsonData\": \"{DrugABName = \\\"D3\\\", InstrumnetId = \\\"E4\\\"}\"}]");

            var deps = RaldeDorFileHelper.GetDepResFromLabFile(course);

            Assert.Equal("E1:Equipment,E2:Equipment,D1:Drug,E3:Equipment,D2:Drug,D3:Drug,E4:Equipment", string.Join(",", deps.Select(dep => dep.resCode + ":" + dep.resType)));
            Assert.Null(RaldeDorFileHelper.GetDepResFromLabFile(Path.Combine(lab.Root, "missing.lab")));
        }

        [Fact]
        public void EquipmentFileNamesItsSubEquipment()
        {
            var lab = new Lab();
            Directory.CreateDirectory(lab.Unpacked("E1", ""));
            // The Slaves value uses a full-width comma and a '|' as separators and repeats E2.
            File.WriteAllText(lab.Unpacked("E1", "E1.raldedor"), "{\"ID\": 7, \"Name\": \"E1\", \"LabObjVersion\": \"1.2.0\", \"IsSlave\": \"True\", \"Slaves\": \"E2，E3|E2\","
                + " \"DrugData\": {\"InstrumnetId\": \"E4\"}, \"CombinationList\": [{\"labObjType\": \"E5\"}, {\"labObjType\": \"E3\"}]}");

            var info = RaldeDorElemenetHelper.LoadEquipInfoFromRaldeDorFile(lab.ResourceDir, "E1");

            Assert.Equal((7, "E1", "1.2.0", true, false), (info.TypeID, info.equipCode, info.equipVersion, info.isSlave, info.isDrug));
            // E2 and E3 come from Slaves, E4 from DrugData and E5 from CombinationList. Repeats
            // are dropped and first appearances are kept.
            Assert.Equal(new[] { "E2", "E3", "E4", "E5" }, info.subEquipCodes);
            // Trimming the trailing '/' from the resource path still gives an unpackPath ending in
            // '/'.
            Assert.Equal(lab.Unpacked("E1", "") + "/", RaldeDorElemenetHelper.LoadEquipInfoFromRaldeDorFile(lab.ResourceDir.TrimEnd('/'), "E1").unpackPath);
            Assert.Null(RaldeDorElemenetHelper.LoadEquipInfoFromRaldeDorFile(lab.ResourceDir, "E9"));
        }

        /// <summary>
        /// UnPackageLabZip unpacks a course into a folder under the application base directory, and
        /// GetLabDataFile points at the file there. DeCompressFile unpacks into any given folder;
        /// both return false for a missing input.
        /// </summary>
        [Fact]
        public void LabZipUnpacksBesideTheApplication()
        {
            var lab = new Lab();
            string course = lab.Course("{\"labObjType\": 1, \"name\": \"E1\"}");
            string folder = Path.Combine(lab.Root, "unzipped");

            Assert.True(RaldeDorElemenetHelper.UnPackageLabZip(course));
            Assert.True(RaldeDorElemenetHelper.DeCompressFile(course, folder));

            Assert.Equal("{\"labObjType\": 1, \"name\": \"E1\"}", File.ReadAllText(RaldeDorElemenetHelper.GetLabDataFile(course)));
            Assert.StartsWith(AppDomain.CurrentDomain.BaseDirectory, RaldeDorElemenetHelper.GetLabDataFile(course));
            Assert.True(File.Exists(Path.Combine(folder, "main.raldedor")));
            Assert.False(RaldeDorElemenetHelper.UnPackageLabZip(Path.ChangeExtension(course, ".zip")));
            Assert.False(RaldeDorElemenetHelper.DeCompressFile(course + ".missing", folder));
        }

        /// <summary>
        /// The file hash comes back as uppercase hex pairs joined by '-'. Normalising it removes
        /// the dashes and lowercases the letters. The string overload hashes the UTF-8 bytes. A
        /// missing file gives null, and normalising null gives an empty string.
        /// </summary>
        [Fact]
        public void Md5OfAFileIsNormalisedToLowerHex()
        {
            var lab = new Lab();
            string file = Path.Combine(lab.Root, "hello.txt");
            File.WriteAllText(file, "hello");

            Assert.Equal("5D-41-40-2A-BC-4B-2A-76-B9-71-9D-91-10-17-C5-92", MD5Utility.GetMD5HashFromFile(file));
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", MD5Utility.NormalizeMD5Hash(MD5Utility.GetMD5HashFromFile(file)));
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", MD5Utility.GetNormalizeMD5Hash("hello"));
            Assert.Equal(MD5Utility.GetMD5Hash(Encoding.UTF8.GetBytes("hello")), MD5Utility.GetMD5Hash("hello"));
            Assert.Null(MD5Utility.GetMD5HashFromFile(file + ".missing"));
            Assert.Equal(string.Empty, MD5Utility.NormalizeMD5Hash(null));
        }
    }
}
