/*
 * Drives the course, courseware and pure-file downloads of cores built by the Lab helper against a
 * catalogue of zipped modules, and checks which modules each call reports and what lands on disk.
 * Most tests build a lab, write a course file holding MainRaldedor, make a core, pass Job
 * callbacks or the Ask and Refuse helpers to one asynchronous call, then assert on the result, the
 * last progress value and the files left behind. Each test also feeds one bad path or empty
 * argument and checks how it is turned away: a false result, an InvalidParameter error code, or an
 * exception thrown by the call itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VLabInterface;
using VLabPlatform;
using Xunit;
using static VLabResource.Tests.Lab;

namespace VLabResource.Tests
{
    /// <summary>
    /// The course jobs: a .lab file whose main.raldedor names equipment E1, component C1 (as an
    /// equipment entry) and drug D1 in E1.
    /// </summary>
    public class CourseTests
    {
        private const PeerPriority Low = PeerPriority.Lowest;

        /// <summary>
        /// The two scene items use different key spellings, labObjType with name and LabObjectType
        /// with ClassAndABName, and the drug is tied to E1 through InstrumnetId; the tests expect
        /// C1 and D1 to be found from these entries as they stand.
        /// </summary>
        private const string MainRaldedor = "{\"Scene\": {\"Items\": [{\"labObjType\": 1, \"name\": \"E1\"}, {\"LabObjectType\": 2, \"ClassAndABName\": \"C1\"}],"
            + " \"Drugs\": [{\"DrugData\": {\"DrugABName\": \"D1\", \"InstrumnetId\": \"E1\", \"DependenceABName\": \"0\"}}]}}";

        /// <summary>
        /// A lab with the course's modules, a CORE component C0, a config T1 and an engine
        /// dependency R1.
        /// </summary>
        private static Lab CourseLab()
        {
            var lab = new Lab();
            // R1 reaches a course only through this engine dependency list, which is why
            // AllResourcesOfACourseLand expects it as the single depRes entry.
            File.WriteAllText(Path.Combine(lab.ConfigDir, "EngineMeta.json"), "{\"Name\": \"Engine\", \"Dependencies\": [{\"Code\": \"R1\", \"ResourceType\": \"RESOURCE\", \"Version\": \"1.0.0\"}]}");
            CourseCatalogue(lab, "1.0.0");
            return lab;
        }

        /// <summary>
        /// E1's version is a parameter so a test can rewrite the catalogue ahead of a module it has
        /// already downloaded.
        /// </summary>
        private static void CourseCatalogue(Lab lab, string e1Version)
        {
            // C0 is classified CORE and C1 is not; the full course download is expected to bring
            // both, while the Module101 dependency download brings only C1.
            lab.Catalogue(new
            {
                components = new[] { new { code = "C0", version = "1.0.0", classification = "CORE", package = lab.Zip("C0", "C0.txt", "C0") }, new { code = "C1", version = "1.0.0", classification = "", package = lab.Zip("C1", "C1.txt", "C1") } },
                equipments = new[] { lab.Module("E1", e1Version) },
                drugs = new[] { lab.Module("D1") },
                configs = new[] { lab.Module("T1") },
                resources = new[] { lab.Module("R1") },
            });
        }

        [Fact]
        public void CourseIsIntactOnceItsModulesAreDownloaded()
        {
            var lab = CourseLab();
            string course = lab.Course(MainRaldedor);
            var core = lab.Core(ServicePlatform.Module101);

            // Nothing has been downloaded yet, so the course cannot be intact.
            Assert.False(core.CheckAllResForCourseIntact(course));
            // The returned info is not used; only what the download leaves behind matters for the
            // checks that follow.
            Ask<ModuleDepResDownInfo>(j => core.DownloadDepResForCourse(1, Low, 30, course, null, j.OnFinished, j.OnError));

            Assert.True(core.CheckAllResForCourseIntact(course));
            // A fresh core of the same lab, on the default platform, is expected to agree with the
            // core that did the download.
            Assert.True(lab.Core().CheckAllResForCourseIntact(course));
            // A course file that does not exist gives false rather than an error.
            Assert.False(core.CheckAllResForCourseIntact(Path.Combine(lab.Root, "missing.lab")));

            var other = new Lab();
            // A second lab whose course names only E2, an equipment depending on component C1.
            other.Catalogue(new { components = new[] { other.Module("C1") }, equipments = new[] { other.Module("E2", dependencies: new[] { Dependency("C1", "EQUIPMENT") }) } });
            var otherCore = other.Core(ServicePlatform.Module101);
            // C1 is fetched on its own, and E2 is then fetched from the data
            // RequestEquipmentsByCodes returns, so the course should be intact after these three
            // steps.
            Ask<List<ComponentInfo>>(j => otherCore.DownloadComponentsByCodes(1, Low, 30, new[] { "C1" }, null, j.OnFinished, j.OnError));
            var e2 = Ask<ICollection<ModuleEquipmentData>>(j => otherCore.RequestEquipmentsByCodes(1, Low, 30, new[] { "E2" }, j.OnFinished, j.OnError));
            Ask<List<EquipmentInfo>>(j => otherCore.DownloadPureEquipmentsByDatas(1, Low, 30, e2, null, j.OnFinished, j.OnError));
            // The course here is a bare item object rather than a Scene, and it is still expected
            // to count as intact.
            Assert.True(otherCore.CheckAllResForCourseIntact(other.Course("{\"labObjType\": 1, \"name\": \"E2\"}")));
        }

        [Fact]
        public void CourseNeedsAnUpdateWhileAModuleIsNotAtItsCatalogueVersion()
        {
            var lab = CourseLab();
            string course = lab.Course(MainRaldedor);
            var core = lab.Core();

            // Before any download the course needs an update.
            Assert.True(Ask<bool>(j => core.CheckAllResForCourseUpdate(1, Low, 30, course, j.OnFinished, j.OnError)));
            Ask<ModuleDepResDownInfo>(j => core.DownloadAllResForCourse(1, Low, 30, course, null, j.OnFinished, j.OnError));
            // Once everything is at its catalogue version, no update is needed.
            Assert.False(Ask<bool>(j => core.CheckAllResForCourseUpdate(1, Low, 30, course, j.OnFinished, j.OnError)));
            // With E1 now at 2.0.0 in the catalogue, the downloaded 1.0.0 copy is behind, so the
            // same core must report an update again.
            CourseCatalogue(lab, "2.0.0");

            Assert.True(Ask<bool>(j => core.CheckAllResForCourseUpdate(1, Low, 30, course, j.OnFinished, j.OnError)));
            // A course path that does not exist is expected to come back as InvalidParameter
            // through the error callback.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<bool>(j => core.CheckAllResForCourseUpdate(1, Low, 30, course + ".missing", j.OnFinished, j.OnError)).errorCode);
        }

        [Fact]
        public void AllResourcesOfACourseLand()
        {
            var lab = CourseLab();
            string course = lab.Course(MainRaldedor);
            var core = lab.Core();
            var job = new Job<ModuleDepResDownInfo>();

            // A Job is used directly here, instead of Ask, so the last progress value can be
            // checked.
            core.DownloadAllResForCourse(1, Low, 30, course, job.OnProgress, job.OnFinished, job.OnError);

            var info = job.Result;
            Assert.Equal(1f, job.Progress);
            // Both C0 and C1 are expected; the codes are sorted so the assertion does not rest on
            // their order.
            Assert.Equal("C0,C1", string.Join(",", info.depCmps.Select(i => i.code).OrderBy(code => code)));
            // Single() fails unless each of these kinds holds exactly one module: T1 from configs,
            // R1 from EngineMeta.json, E1 and D1 from the course.
            Assert.Equal(("T1", "R1", "E1", "D1"), (info.depConfigs.Single().code, info.depRes.Single().code, info.depEquips.Single().code, info.depDrugs.Single().code));
            foreach (var code in new[] { "C0", "C1", "T1", "R1", "E1", "D1" })
            {
                // Every module, including the config and engine dependency, must have been
                // unpacked.
                Assert.True(Directory.Exists(lab.Unpacked(code, "")), code);
            }
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ModuleDepResDownInfo>(j => core.DownloadAllResForCourse(1, Low, 30, course + ".missing", null, j.OnFinished, j.OnError)).errorCode);
        }

        [Fact]
        public void CourseDependenciesLandOnModule101()
        {
            var lab = CourseLab();
            string course = lab.Course(MainRaldedor);
            var core = lab.Core(ServicePlatform.Module101);
            var job = new Job<ModuleDepResDownInfo>();

            core.DownloadDepResForCourse(1, Low, 30, course, job.OnProgress, job.OnFinished, job.OnError);

            // Single() on depCmps means C0, the CORE component, must be left out on Module101.
            Assert.Equal(("C1", "E1", "D1"), (job.Result.depCmps.Single().code, job.Result.depEquips.Single().code, job.Result.depDrugs.Single().code));
            Assert.Equal(1f, job.Progress);
            Assert.True(File.Exists(lab.Unpacked("D1", "D1.txt")));
            // An empty course path is refused with InvalidParameter.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ModuleDepResDownInfo>(j => core.DownloadDepResForCourse(1, Low, 30, "", null, j.OnFinished, j.OnError)).errorCode);
        }

        [Fact]
        public void CourseElementsLandOnTheDefaultPlatform()
        {
            var lab = new Lab();
            // Here all three course names are catalogued as equipments; each zip holds a .raldedor
            // whose IsDrug is "True" only for D1, since (code == "D1") is a bool and prints as
            // True or False.
            lab.Catalogue(new
            {
                equipments = new[] { "E1", "C1", "D1" }.Select(code => new { code, version = "1.0.0", package = lab.Zip(code, code + ".raldedor", "{\"ID\": 1, \"Name\": \"" + code + "\", \"LabObjVersion\": \"1.0.0\", \"IsDrug\": \"" + (code == "D1") + "\"}") }),
            });
            string course = lab.Course(MainRaldedor);
            var core = lab.Core();
            var job = new Job<ModuleDepResDownInfo>();

            core.DownloadDepResForCourse(1, Low, 30, course, job.OnProgress, job.OnFinished, job.OnError);

            // On the default platform C1 and D1 come back as equipments too, unlike the Module101
            // run, where they are a component and a drug.
            Assert.Equal("C1,D1,E1", string.Join(",", job.Result.depEquips.Select(i => i.code).OrderBy(code => code)));
            Assert.Equal(1f, job.Progress);
            Assert.True(File.Exists(lab.Unpacked("D1", "D1.raldedor")));
            // On this platform a missing course file is expected to throw from the call itself
            // instead of reaching the error callback.
            Assert.Throws<FileNotFoundException>(() => core.DownloadDepResForCourse(1, Low, 30, course + ".missing", null, job.OnFinished, job.OnError));
        }

        [Fact]
        public void CoursewareLandsThroughEachOverload()
        {
            var lab = new Lab();
            string url = new System.Uri(Path.Combine(lab.ConfigDir, lab.Zip("W1", "main.raldedor", "{}"))).AbsoluteUri;
            string saveFile = Path.Combine(lab.Root, "cw", "w1.lab");
            string saveDir = Path.Combine(lab.Root, "cwdir");
            var core = lab.Core();
            var job = new Job<CoursewareInfo>();

            core.DownloadCourseware(1, Low, 30, url, saveFile, job.OnProgress, job.OnFinished, job.OnError);
            Assert.Equal((saveFile, DownResSource.DownFromServer), (job.Result.sourcePath, job.Result.source));
            Assert.Equal(1f, job.Progress);
            string md5 = MD5Utility.GetMD5HashFromFile(saveFile);
            // The URL here points nowhere, so ReturnFromCache shows the existing file was kept on
            // its MD5 alone, with no fetch.
            var again = Ask<CoursewareInfo>(j => core.DownloadCourseware(1, Low, 30, "file:///nowhere/w1.lab", saveFile, md5, null, j.OnFinished, j.OnError));
            // This overload takes a folder and a file name instead of a full save path.
            var named = Ask<CoursewareInfo>(j => core.DownloadCourseware(1, Low, 30, url, saveDir, "named.lab", null, null, j.OnFinished, j.OnError));
            // With no name, the test expects the file to be named from the normalized MD5 of the
            // URL plus .zip.
            var unnamed = Ask<CoursewareInfo>(j => core.DownloadCourseware(1, Low, 30, url, saveDir, null, null, null, j.OnFinished, j.OnError));

            Assert.Equal(DownResSource.ReturnFromCache, again.source);
            Assert.Equal(File.ReadAllBytes(saveFile), File.ReadAllBytes(named.sourcePath));
            Assert.Equal("named.lab", Path.GetFileName(named.sourcePath));
            // Compared after GetFullPath, so only the location has to match, not how the path is
            // written.
            Assert.Equal(Path.Combine(saveDir, MD5Utility.GetNormalizeMD5Hash(url) + ".zip"), Path.GetFullPath(unnamed.sourcePath));
            Assert.True(File.Exists(unnamed.sourcePath));
            // An empty URL is refused with InvalidParameter.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<CoursewareInfo>(j => core.DownloadCourseware(1, Low, 30, "", saveFile, null, j.OnFinished, j.OnError)).errorCode);
        }

        [Fact]
        public void PureFileLandsUnlessTheFileThereMatchesItsMd5()
        {
            var lab = new Lab();
            string url = new System.Uri(Path.Combine(lab.ConfigDir, lab.Zip("P1", "P1.txt", "P1"))).AbsoluteUri;
            string saveFile = Path.Combine(lab.Root, "files", "p1.zip");
            var core = lab.Core();
            var job = new Job<PureFileInfo>();

            // With no MD5 given, the file is expected to come from the server.
            core.DownloadPureFile(1, Low, 30, url, saveFile, null, job.OnProgress, job.OnFinished, job.OnError);

            Assert.Equal((saveFile, DownResSource.DownFromServer), (job.Result.sourcePath, job.Result.source));
            Assert.Equal(1f, job.Progress);
            // The saved file must equal the zip byte for byte, so a pure file is stored as
            // fetched, not unpacked.
            Assert.Equal(File.ReadAllBytes(Path.Combine(lab.ConfigDir, "pkgs", "P1.zip")), File.ReadAllBytes(saveFile));
            // The hash is lowercased here and passed unchanged in the courseware test; both are
            // expected to count as a match.
            string md5 = MD5Utility.GetMD5HashFromFile(saveFile).ToLower();
            Assert.Equal(DownResSource.ReturnFromCache, Ask<PureFileInfo>(j => core.DownloadPureFile(1, Low, 30, "file:///nowhere/p1.zip", saveFile, md5, null, j.OnFinished, j.OnError)).source);
            // A wrong MD5 such as "00" makes the core fetch again although a file is already
            // there.
            Assert.Equal(DownResSource.DownFromServer, Ask<PureFileInfo>(j => core.DownloadPureFile(1, Low, 30, url, saveFile, "00", null, j.OnFinished, j.OnError)).source);
            // An empty save path is refused with InvalidParameter.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<PureFileInfo>(j => core.DownloadPureFile(1, Low, 30, url, "", null, null, j.OnFinished, j.OnError)).errorCode);
        }
    }
}
