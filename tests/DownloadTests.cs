/*
 * Tests the core's download calls for each resource kind (components, equipment, drugs,
 * installations, configs, versioned resources, language packs, mixed code lists and plain files)
 * against a catalogue that each test writes into a fresh Lab. Each test builds a Lab, writes its
 * catalogue, then makes one or more cores over the same resource path. A later core on that path
 * must answer with ReturnFromCache, so the cache has to live on disk and not only inside the first
 * core. Results come back through callbacks collected by a Job, or through Ask and Refuse, which
 * return the finished value or the error object. Most tests end with one refused call that checks
 * the error code for bad input.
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
    /// The download jobs: packages from the catalogue land unpacked under the resource path, and a
    /// second run answers from the cache, also in a new core over the same resource path.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// Every download call here passes this priority, always with the same leading arguments 1
        /// and 30. No assertion depends on any of these values.
        /// </summary>
        private const PeerPriority Low = PeerPriority.Lowest;

        /// <summary>
        /// C1 depends on component C2, so downloading C1 alone must also unpack C2 and list it
        /// under C1's depResInfo. Repeating the call from the same core and from a fresh core both
        /// hit the cache, and a code missing from the catalogue is refused with
        /// RemoteResourceInvalid.
        /// </summary>
        [Fact]
        public void ComponentsByCodesBringTheirDependencies()
        {
            // From the assertions below, each Module package holds a file named after its code
            // whose text is the code and the version, with "1.0.0" as the default version; for
            // example, C1 gives "C1 1.0.0".
            var lab = new Lab();
            // The property names of the anonymous object (components, equipments, drugs and so on)
            // choose the catalogue section each entry goes into.
            lab.Catalogue(new
            {
                components = new[] { lab.Module("C1", dependencies: new[] { Dependency("C2", "COMPONENT") }), lab.Module("C2") },
            });
            var core = lab.Core();
            // The Job keeps the last progress value, the result and any error from the callbacks
            // handed to the call.
            var job = new Job<List<ComponentInfo>>();

            // The test reads job.Result right after this call returns, so it relies on the job
            // holding the outcome by then.
            core.DownloadComponentsByCodes(1, Low, 30, new[] { "C1" }, job.OnProgress, job.OnFinished, job.OnError);

            // Single() also shows that C2 is not returned as an entry of its own, even though it
            // is downloaded; only the requested code comes back.
            var info = job.Result.Single();
            Assert.Equal(1f, job.Progress);
            // The resource path starts empty, so the first download must come from the server.
            Assert.Equal(("C1", "1.0.0", DownResSource.DownFromServer), (info.code, info.version, info.source));
            Assert.Equal("C2", info.depResInfo.depCmps.Single().code);
            Assert.Equal("C1 1.0.0", File.ReadAllText(lab.Unpacked("C1", "C1.txt")));
            Assert.Equal("C2 1.0.0", File.ReadAllText(lab.Unpacked("C2", "C2.txt")));
            // Combining a path with an empty part leaves it unchanged, so unpackDir must equal the
            // Unpacked folder exactly.
            Assert.Equal(lab.Unpacked("C1", ""), Path.Combine(info.unpackDir, ""));
            // The downloaded package file must still exist on disk after it has been unpacked.
            Assert.True(File.Exists(info.sourcePath));
            // The second core is created over the same resource path but starts with no state of
            // its own, so its cache hit can only come from what is on disk.
            foreach (var again in new[] { core, lab.Core() })
            {
                // The progress callback may be null; the call must still finish.
                var repeat = Ask<List<ComponentInfo>>(j => again.DownloadComponentsByCodes(1, Low, 30, new[] { "C1" }, null, j.OnFinished, j.OnError)).Single();
                Assert.Equal(DownResSource.ReturnFromCache, repeat.source);
            }
            // C9 is not in the catalogue.
            Assert.Equal(ErrorCode.RemoteResourceInvalid, Refuse<List<ComponentInfo>>(j => core.DownloadComponentsByCodes(1, Low, 30, new[] { "C9" }, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// The core starts with lab's config folder and is then switched to other's folder, which
        /// holds the catalogue and a different engine meta. Classify "CORE" must return C1 plus an
        /// entry named after the engine in effect, EngineB, carrying that engine's dependency R2.
        /// The first engine's dependency R1 must never land, even though it is in the catalogue.
        /// </summary>
        [Fact]
        public void ComponentsByClassifyIncludeTheEngineDependenciesForCore()
        {
            var lab = new Lab();
            // This engine meta is what the core sees first; after UpdateConfig it must stop
            // counting.
            File.WriteAllText(Path.Combine(lab.ConfigDir, "EngineMeta.json"), "{\"Name\": \"EngineA\", \"Dependencies\": [{\"Code\": \"R1\", \"ResourceType\": \"RESOURCE\", \"Version\": \"1.0.0\"}]}");
            var other = new Lab();
            File.WriteAllText(Path.Combine(other.ConfigDir, "EngineMeta.json"), "{\"Name\": \"EngineB\", \"Dependencies\": [{\"Code\": \"R2\", \"ResourceType\": \"RESOURCE\", \"Version\": \"1.0.0\"}]}");
            // Only other gets a catalogue, so the core can find these entries only after
            // UpdateConfig, while unpacked files still go under lab's resource path.
            other.Catalogue(new
            {
                components = new[] { Classified(other.Module("C1"), "CORE"), Classified(other.Module("C2"), "chapter1"), Classified(other.Module("C3"), "chapter1") },
                resources = new[] { other.Module("R1"), other.Module("R2") },
            });
            var core = lab.Core();
            // After this call the catalogue and the engine meta both come from other's folder, as
            // the later assertions show.
            core.UpdateConfig(other.ConfigDir);

            var chapter = Ask<List<ComponentInfo>>(j => core.DownloadComponentsByClassify(1, Low, 30, "chapter1", null, j.OnFinished, j.OnError));
            var coreInfos = Ask<List<ComponentInfo>>(j => core.DownloadComponentsByClassify(1, Low, 30, "CORE", null, j.OnFinished, j.OnError));

            Assert.Equal("C2,C3", string.Join(",", chapter.Select(info => info.code).OrderBy(code => code)));
            Assert.True(File.Exists(lab.Unpacked("C3", "C3.txt")));
            // The engine shows up as a component entry coded by the engine's Name field.
            Assert.Equal("C1,EngineB", string.Join(",", coreInfos.Select(info => info.code).OrderBy(code => code)));
            Assert.Equal("R2", coreInfos.Single(info => info.code == "EngineB").depResInfo.depRes.Single().code);
            Assert.True(File.Exists(lab.Unpacked("R2", "R2.txt")));
            // R1 is listed in the catalogue and in the first engine meta, yet its folder must be
            // absent.
            Assert.False(Directory.Exists(lab.Unpacked("R1", "")));
            // A new core has to be pointed at other's folder again before it can resolve
            // "chapter1".
            var restarted = lab.Core();
            restarted.UpdateConfig(other.ConfigDir);
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<ComponentInfo>>(j => restarted.DownloadComponentsByClassify(1, Low, 30, "chapter1", null, j.OnFinished, j.OnError)).First().source);
            // An empty classification is rejected as a parameter error, not as a remote lookup
            // failure.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<List<ComponentInfo>>(j => core.DownloadComponentsByClassify(1, Low, 30, "", null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// RequestComponentsByCodes fetches C1's catalogue data, and DownloadPureComponentsByDatas
        /// downloads exactly those items without following their dependencies.
        /// </summary>
        [Fact]
        public void PureComponentsComeFromTheGivenDatas()
        {
            var lab = new Lab();
            lab.Catalogue(new { components = new[] { lab.Module("C1", dependencies: new[] { Dependency("C2", "COMPONENT") }), lab.Module("C2") } });
            var core = lab.Core();
            // This call hands back ModuleComponentData through its finished callback and has no
            // progress callback.
            var datas = Ask<ICollection<ModuleComponentData>>(j => core.RequestComponentsByCodes(1, Low, 30, new[] { "C1" }, j.OnFinished, j.OnError));
            var job = new Job<List<ComponentInfo>>();

            core.DownloadPureComponentsByDatas(1, Low, 30, datas, job.OnProgress, job.OnFinished, job.OnError);

            Assert.Equal(("C1", DownResSource.DownFromServer), (job.Result.Single().code, job.Result.Single().source));
            Assert.Equal(1f, job.Progress);
            Assert.True(File.Exists(lab.Unpacked("C1", "C1.txt")));
            // C1 depends on C2, but the pure download must not fetch C2, unlike the by-codes
            // download.
            Assert.False(Directory.Exists(lab.Unpacked("C2", "")));
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<ComponentInfo>>(j => lab.Core().DownloadPureComponentsByDatas(1, Low, 30, datas, null, j.OnFinished, j.OnError)).Single().source);
            // A collection holding a single null entry is rejected.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<List<ComponentInfo>>(j => core.DownloadPureComponentsByDatas(1, Low, 30, new ModuleComponentData[] { null }, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// Runs on the Module101 platform. A by-codes download of E1 brings its component
        /// dependency C1, and classify "metal" returns E2 and E3. The to-dir variant unpacks E1
        /// outside the resource path, and data taken from a fresh core reports E2 as cached.
        /// </summary>
        [Fact]
        public void EquipmentsOnModule101BringTheirDependencies()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                equipments = new[] { Classified(lab.Module("E1", dependencies: new[] { Dependency("C1", "COMPONENT") }), "glass"), Classified(lab.Module("E2"), "metal"), Classified(lab.Module("E3"), "metal") },
                components = new[] { lab.Module("C1") },
            });
            var core = lab.Core(ServicePlatform.Module101);
            // The target folder sits under the lab root but outside the resource path.
            string elsewhere = Path.Combine(lab.Root, "elsewhere");
            var job = new Job<List<EquipmentInfo>>();

            core.DownloadEquipmentsByCodes(1, Low, 30, new[] { "E1" }, job.OnProgress, job.OnFinished, job.OnError);
            Assert.NotNull(job.Result);
            var byClassify = Ask<List<EquipmentInfo>>(j => core.DownloadEquipmentsByClassifies(1, Low, 30, new[] { "metal" }, null, j.OnFinished, j.OnError));
            var toDir = Ask<List<EquipmentInfo>>(j => core.DownloadEquipmentsByCodesToDir(1, Low, 30, new[] { "E1" }, elsewhere, null, j.OnFinished, j.OnError));

            Assert.Equal(("E1", DownResSource.DownFromServer), (job.Result.Single().code, job.Result.Single().source));
            Assert.Equal(1f, job.Progress);
            Assert.Equal("C1", job.Result.Single().depResInfo.depCmps.Single().code);
            Assert.True(File.Exists(lab.Unpacked("E1", "E1.txt")));
            Assert.True(File.Exists(lab.Unpacked("C1", "C1.txt")));
            Assert.Equal("E2,E3", string.Join(",", byClassify.Select(info => info.code).OrderBy(code => code)));
            Assert.True(File.Exists(lab.Unpacked("E3", "E3.txt")));
            // The to-dir variant unpacks into a subfolder named after the code with an "_pc"
            // suffix, the same form the language test finds under its own resource path.
            Assert.Equal(Path.Combine(elsewhere, "E1_pc"), toDir.Single().unpackDir);
            // GetEquipmentsByCodes returns the data directly rather than through callbacks.
            var datas = lab.Core(ServicePlatform.Module101).GetEquipmentsByCodes(new[] { "E2" });
            // E2 was unpacked by the classify call, so a further fresh core finds it in the cache.
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<EquipmentInfo>>(j => lab.Core(ServicePlatform.Module101).DownloadPureEquipmentsByDatas(1, Low, 30, datas, null, j.OnFinished, j.OnError)).Single().source);
            // An empty target folder is rejected.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<List<EquipmentInfo>>(j => core.DownloadEquipmentsByCodesToDir(1, Low, 30, new[] { "E1" }, "", null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// On the default platform, the sub-equipment of E1 is named by the Slaves field of the
        /// .raldedor file inside its package, because the catalogue entry lists no dependencies. E2
        /// must land and appear in depEquips, and a later classify from a fresh core returns both
        /// items from the cache.
        /// </summary>
        [Fact]
        public void EquipmentsOnTheDefaultPlatformBringTheirSubEquipment()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                equipments = new[]
                {
                    new { code = "E1", version = "1.0.0", classification = "glass", package = lab.Zip("E1", "E1.raldedor", "{\"ID\": 1, \"Name\": \"E1\", \"LabObjVersion\": \"1.0.0\", \"Slaves\": \"E2\"}") },
                    new { code = "E2", version = "1.0.0", classification = "glass", package = lab.Zip("E2", "E2.raldedor", "{\"ID\": 2, \"Name\": \"E2\", \"LabObjVersion\": \"1.0.0\"}") },
                },
            });
            var core = lab.Core();
            var job = new Job<List<EquipmentInfo>>();

            core.DownloadEquipmentsByCodes(1, Low, 30, new[] { "E1" }, job.OnProgress, job.OnFinished, job.OnError);

            var info = job.Result.Single();
            Assert.Equal(("E1", DownResSource.DownFromServer), (info.code, info.source));
            Assert.Equal(1f, job.Progress);
            Assert.Equal("E2", info.depResInfo.depEquips.Single().code);
            Assert.True(File.Exists(lab.Unpacked("E2", "E2.raldedor")));
            // Catalogue data for E1 is requested here so that a fresh core can run a pure download
            // from it.
            var datas = Ask<ICollection<ModuleEquipmentData>>(j => core.RequestEquipmentsByCodes(1, Low, 30, new[] { "E1" }, j.OnFinished, j.OnError));
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<EquipmentInfo>>(j => lab.Core().DownloadPureEquipmentsByDatas(1, Low, 30, datas, null, j.OnFinished, j.OnError)).Single().source);
            var byClassify = Ask<List<EquipmentInfo>>(j => lab.Core().DownloadEquipmentsByClassifies(1, Low, 30, new[] { "glass" }, null, j.OnFinished, j.OnError));
            // Both E1 and E2 landed during the first download, so the classify call on a fresh
            // core reports both as cached.
            Assert.Equal("E1:ReturnFromCache,E2:ReturnFromCache", string.Join(",", byClassify.OrderBy(i => i.code).Select(i => i.code + ":" + i.source)));
            // A code array holding a null entry is rejected even though its other code is valid.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<List<EquipmentInfo>>(j => core.DownloadEquipmentsByCodes(1, Low, 30, new[] { "E1", null }, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// The core runs with language en_US. D1's language package lands as Language/en_US.json
        /// beside D1's files. D2 has no language package, yet a language file is still written for
        /// it.
        /// </summary>
        [Fact]
        public void DrugsLandWithTheirLanguageFiles()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                drugs = new[] { lab.Module("D1"), lab.Module("D2") },
                languagePkgs = new[] { new { code = "D1", version = "1.0.0", language = "en_US", package = lab.Zip("D1.en", "en_US.json", "{\"Name\": \"Salt\"}") } },
            });
            // The language argument selects which language package, and which file name under
            // Language, the drug download uses.
            var core = lab.Core(language: "en_US");
            var job = new Job<List<DrugResInfo>>();

            core.DownloadDrugsByCodes(1, Low, 30, new[] { "D1", "D2" }, job.OnProgress, job.OnFinished, job.OnError);

            Assert.Equal("D1,D2", string.Join(",", job.Result.Select(info => info.code).OrderBy(code => code)));
            Assert.Equal(1f, job.Progress);
            // D1's file keeps the package text byte for byte, spaces included.
            Assert.Equal("{\"Name\": \"Salt\"}", File.ReadAllText(lab.Unpacked("D1", "Language/en_US.json")));
            // D2's file is compact JSON with a Name value, so it is written by the core rather
            // than copied from any package.
            Assert.Equal("{\"Name\":\"Name of D2\"}", File.ReadAllText(lab.Unpacked("D2", "Language/en_US.json")));
            Assert.True(File.Exists(lab.Unpacked("D2", "D2.txt")));
            // GetDrugsByCodes returns the data directly, without a job.
            var datas = core.GetDrugsByCodes(new[] { "D1" });
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<DrugResInfo>>(j => lab.Core(language: "en_US").DownloadPureDrugsByDatas(1, Low, 30, datas, null, j.OnFinished, j.OnError)).Single().source);
            // D2 was downloaded by the first call, so the same core now answers from the cache.
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<DrugResInfo>>(j => core.DownloadDrugsByCodes(1, Low, 30, new[] { "D2" }, null, j.OnFinished, j.OnError)).Single().source);
            // An empty code array is rejected.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<List<DrugResInfo>>(j => core.DownloadDrugsByCodes(1, Low, 30, new string[0], null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// An installation's dependencies are split by type: the COMPONENT entry goes to depCmps
        /// and the CHEMICAL_CONFIG entry goes to depConfigs, and both are unpacked.
        /// </summary>
        [Fact]
        public void InstallationsBringTheirDependencies()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                installations = new[] { lab.Module("I1", dependencies: new[] { Dependency("C1", "COMPONENT"), Dependency("T1", "CHEMICAL_CONFIG") }) },
                components = new[] { lab.Module("C1") },
                configs = new[] { lab.Module("T1") },
            });
            var core = lab.Core();
            var job = new Job<List<InstallationInfo>>();

            core.DownloadInstallationsByCodes(1, Low, 30, new[] { "I1" }, job.OnProgress, job.OnFinished, job.OnError);

            var info = job.Result.Single();
            Assert.Equal(("I1", "1.0.0"), (info.code, info.version));
            Assert.Equal(1f, job.Progress);
            Assert.Equal("C1", info.depResInfo.depCmps.Single().code);
            Assert.Equal("T1", info.depResInfo.depConfigs.Single().code);
            Assert.True(File.Exists(lab.Unpacked("I1", "I1.txt")));
            Assert.True(File.Exists(lab.Unpacked("T1", "T1.txt")));
            Assert.Equal(ErrorCode.RemoteResourceInvalid, Refuse<List<InstallationInfo>>(j => core.DownloadInstallationsByCodes(1, Low, 30, new[] { "I9" }, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// DownloadAllConfigs runs after T1 has landed, so one result mixes sources: T1 comes from
        /// the cache and T2 from the server.
        /// </summary>
        [Fact]
        public void ConfigsLandAllOrByCodes()
        {
            var lab = new Lab();
            lab.Catalogue(new { configs = new[] { lab.Module("T1"), lab.Module("T2") } });
            var core = lab.Core();
            var job = new Job<List<ConfigResInfo>>();

            core.DownloadConfigsByCodes(1, Low, 30, new[] { "T1" }, job.OnProgress, job.OnFinished, job.OnError);
            Assert.NotNull(job.Result);
            var all = Ask<List<ConfigResInfo>>(j => core.DownloadAllConfigs(1, Low, 30, null, j.OnFinished, j.OnError));

            Assert.Equal(("T1", DownResSource.DownFromServer), (job.Result.Single().code, job.Result.Single().source));
            Assert.Equal(1f, job.Progress);
            // The results are ordered by code before joining, so the check does not depend on the
            // order they come back in.
            Assert.Equal("T1:ReturnFromCache,T2:DownFromServer", string.Join(",", all.OrderBy(info => info.code).Select(info => info.code + ":" + info.source)));
            Assert.True(File.Exists(lab.Unpacked("T2", "T2.txt")));
            // T2 was fetched only by DownloadAllConfigs, and a fresh core still finds it cached.
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<ConfigResInfo>>(j => lab.Core().DownloadConfigsByCodes(1, Low, 30, new[] { "T2" }, null, j.OnFinished, j.OnError)).Single().source);
            Assert.Equal(ErrorCode.RemoteResourceInvalid, Refuse<List<ConfigResInfo>>(j => core.DownloadConfigsByCodes(1, Low, 30, new[] { "T9" }, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// For each by-codes download, asking for one known code together with one unknown code
        /// refuses the whole call with RemoteResourceInvalid, and the message names the unknown
        /// code.
        /// </summary>
        [Fact]
        public void CodesAsAnArrayWithAnUnknownCodeNameIt()
        {
            var lab = new Lab();
            // Each kind gets a single entry whose code ends in 2; the codes ending in 99 are
            // absent from every section.
            lab.Catalogue(new { components = new[] { lab.Module("C2") }, drugs = new[] { lab.Module("D2") }, installations = new[] { lab.Module("I2") }, configs = new[] { lab.Module("T2") } });
            var core = lab.Core();

            var errors = new[]
            {
                Refuse<List<ComponentInfo>>(j => core.DownloadComponentsByCodes(1, Low, 30, new[] { "C2", "C99" }, null, j.OnFinished, j.OnError)),
                Refuse<List<DrugResInfo>>(j => core.DownloadDrugsByCodes(1, Low, 30, new[] { "D2", "D99" }, null, j.OnFinished, j.OnError)),
                Refuse<List<InstallationInfo>>(j => core.DownloadInstallationsByCodes(1, Low, 30, new[] { "I2", "I99" }, null, j.OnFinished, j.OnError)),
                Refuse<List<ConfigResInfo>>(j => core.DownloadConfigsByCodes(1, Low, 30, new[] { "T2", "T99" }, null, j.OnFinished, j.OnError)),
            };

            Assert.All(errors, error => Assert.Equal(ErrorCode.RemoteResourceInvalid, error.errorCode));
            // The message is split on ':' and the second piece is trimmed. A message of the form
            // "text: C99" gives "C99". Any later colon would cut that piece short.
            Assert.Equal("C99,D99,I99,T99", string.Join(",", errors.Select(error => error.errorMessage.Split(':')[1].Trim())));
        }

        /// <summary>
        /// Two versions of R1 share one unpack folder. Downloading 1.0.0 and then 2.0.0 replaces
        /// the file text, and the 2.0.0 request comes from the server even though 1.0.0 is already
        /// in place. An empty version string is rejected.
        /// </summary>
        [Fact]
        public void ResourcesLandByCodeAndVersion()
        {
            var lab = new Lab();
            // Module's second argument overrides the default version, so the catalogue lists R1
            // twice under different versions.
            lab.Catalogue(new { resources = new[] { lab.Module("R1"), lab.Module("R1", "2.0.0"), lab.Module("R2") } });
            var core = lab.Core();
            var job = new Job<List<ResourceInfo>>();

            core.DownloadResourcesByCodes(1, Low, 30, new[] { "R2" }, job.OnProgress, job.OnFinished, job.OnError);
            var first = Ask<ResourceInfo>(j => core.DownloadResourceByCodeForVersion(1, Low, 30, "R1", "1.0.0", null, j.OnFinished, j.OnError));
            // This is checked now because the 2.0.0 download later overwrites the same file.
            Assert.Equal("R1 1.0.0", File.ReadAllText(lab.Unpacked("R1", "R1.txt")));
            var second = Ask<List<ResourceInfo>>(j => core.DownloadResourcesByCodesForVersion(1, Low, 30, new[] { new ResourceResItem("R1", "2.0.0") }, null, j.OnFinished, j.OnError));

            Assert.Equal(("R2", DownResSource.DownFromServer), (job.Result.Single().code, job.Result.Single().source));
            Assert.Equal(1f, job.Progress);
            Assert.Equal(("R1", "1.0.0"), (first.code, first.version));
            // The cache is matched by version: 1.0.0 being on disk does not let 2.0.0 return from
            // the cache.
            Assert.Equal(("R1", "2.0.0", DownResSource.DownFromServer), (second.Single().code, second.Single().version, second.Single().source));
            Assert.Equal("R1 2.0.0", File.ReadAllText(lab.Unpacked("R1", "R1.txt")));
            // GetResourcesByCodes returns R2's data directly, for a pure download on a fresh core.
            var datas = core.GetResourcesByCodes(new[] { "R2" });
            Assert.Equal(DownResSource.ReturnFromCache, Ask<List<ResourceInfo>>(j => lab.Core().DownloadPureResourcesByDatas(1, Low, 30, datas, null, j.OnFinished, j.OnError)).Single().source);
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ResourceInfo>(j => core.DownloadResourceByCodeForVersion(1, Low, 30, "R1", "", null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// Here the language packages are plain JSON files referenced by a path relative to the
        /// config folder, not zips. A single download, a pair download and a fresh core show the
        /// cache per item. A core over a second resource path still gets both packs, and an unknown
        /// code fails with ResourceError.
        /// </summary>
        [Fact]
        public void LanguagePacksLandAsLanguageFiles()
        {
            var lab = new Lab();
            Directory.CreateDirectory(Path.Combine(lab.ConfigDir, "lang"));
            File.WriteAllText(Path.Combine(lab.ConfigDir, "lang", "E1.json"), "E1 in English");
            File.WriteAllText(Path.Combine(lab.ConfigDir, "lang", "E2.json"), "E2 in English");
            lab.Catalogue(new
            {
                languagePkgs = new[]
                {
                    new { code = "E1", version = "1.0.0", language = "en_US", package = "lang/E1.json" },
                    new { code = "E2", version = "1.0.0", language = "en_US", package = "lang/E2.json" },
                },
            });
            var core = lab.Core(language: "en_US");
            var items = new[] { new LanguageResItem("E1", "1.0.0"), new LanguageResItem("E2", "1.0.0") };
            var job = new Job<LanguagePkgInfo>();

            core.DownloadLanguagePkg(1, Low, 30, items[0], job.OnProgress, job.OnFinished, job.OnError);
            Assert.NotNull(job.Result);
            // E1 already landed from the single call, so the pair comes back with E1 cached and E2
            // downloaded.
            var both = Ask<ICollection<LanguagePkgInfo>>(j => core.DownloadLanguagePkgs(1, Low, 30, items, null, j.OnFinished, j.OnError));
            var again = Ask<ICollection<LanguagePkgInfo>>(j => lab.Core(language: "en_US").DownloadLanguagePkgs(1, Low, 30, items, null, j.OnFinished, j.OnError));

            Assert.Equal(("E1", "en_US", DownResSource.DownFromServer), (job.Result.code, job.Result.language, job.Result.source));
            Assert.Equal(1f, job.Progress);
            Assert.Equal("E1 in English", File.ReadAllText(lab.Unpacked("E1", "Language/en_US.json")));
            Assert.Equal("E1:ReturnFromCache,E2:DownFromServer", string.Join(",", both.OrderBy(info => info.code).Select(info => info.code + ":" + info.source)));
            Assert.Equal("E2 in English", File.ReadAllText(lab.Unpacked("E2", "Language/en_US.json")));
            Assert.All(again, info => Assert.Equal(DownResSource.ReturnFromCache, info.source));
            // This resource path is given with a trailing '/', and the E2_pc folder must appear
            // directly beneath it.
            string sharingTheCache = Path.Combine(lab.Root, "res2") + "/";
            Assert.Equal(2, Ask<ICollection<LanguagePkgInfo>>(j => lab.Core(language: "en_US", resourceDir: sharingTheCache).DownloadLanguagePkgs(1, Low, 30, items, null, j.OnFinished, j.OnError)).Count);
            Assert.Equal("E2 in English", File.ReadAllText(Path.Combine(sharingTheCache, "E2_pc", "Language", "en_US.json")));
            // Unlike the by-codes downloads, an unknown language pack reports ResourceError rather
            // than RemoteResourceInvalid.
            Assert.Equal(ErrorCode.ResourceError, Refuse<LanguagePkgInfo>(j => core.DownloadLanguagePkg(1, Low, 30, new LanguageResItem("E9", "1.0.0"), null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// The vague download takes untyped codes and sorts them by what the catalogue says they
        /// are. C1 goes to depCmps and E1 to depEquips, while the separate drug list fills
        /// depDrugs. The to-dir variant puts E1 under the given folder.
        /// </summary>
        [Fact]
        public void VagueResourcesLandByWhatTheyAre()
        {
            var lab = new Lab();
            // None of these entries has dependencies, so each list in the result holds exactly the
            // requested item.
            lab.Catalogue(new { components = new[] { lab.Module("C1") }, equipments = new[] { lab.Module("E1") }, drugs = new[] { lab.Module("D1") } });
            var core = lab.Core();
            string elsewhere = Path.Combine(lab.Root, "elsewhere");
            var job = new Job<ModuleDepResDownInfo>();

            var toDir = Ask<ModuleDepResDownInfo>(j => core.DownloadVagueResByCodesToDir(1, Low, 30, new[] { "E1" }, null, elsewhere, null, j.OnFinished, j.OnError));
            // The first array mixes a component and an equipment code; the second array carries
            // drug codes only.
            core.DownloadVagueResByCodes(1, Low, 30, new[] { "C1", "E1" }, new[] { "D1" }, job.OnProgress, job.OnFinished, job.OnError);

            Assert.Equal(Path.Combine(elsewhere, "E1_pc"), toDir.depEquips.Single().unpackDir);
            Assert.True(File.Exists(Path.Combine(elsewhere, "E1_pc", "E1.txt")));
            Assert.Equal(("C1", "E1", "D1"), (job.Result.depCmps.Single().code, job.Result.depEquips.Single().code, job.Result.depDrugs.Single().code));
            Assert.Equal(1f, job.Progress);
            Assert.True(File.Exists(lab.Unpacked("D1", "D1.txt")));
            // The first list may be null when drug codes are given.
            Assert.Equal(DownResSource.ReturnFromCache, Ask<ModuleDepResDownInfo>(j => lab.Core().DownloadVagueResByCodes(1, Low, 30, null, new[] { "D1" }, null, j.OnFinished, j.OnError)).depDrugs.Single().source);
            // An empty first list together with a null drug list is rejected.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ModuleDepResDownInfo>(j => core.DownloadVagueResByCodes(1, Low, 30, new string[0], null, null, j.OnFinished, j.OnError)).errorCode);
        }

        /// <summary>
        /// The package is fetched once so that it is cached. Then two further downloads of the same
        /// URL into different files are issued back to back, and each job must receive a result
        /// naming its own target file.
        /// </summary>
        [Fact]
        public void TwoDownloadsOfOneCachedPackageCallBackOnceEach()
        {
            var lab = new Lab();
            // Zip returns a path relative to ConfigDir; AbsoluteUri turns the combined absolute
            // path into a file: URI for the download.
            string url = new System.Uri(Path.Combine(lab.ConfigDir, lab.Zip("P1", "P1.txt", "P1"))).AbsoluteUri;
            var core = lab.Core();
            // This first download completes before the other two start.
            Ask<PureFileInfo>(j => core.DownloadPureFile(1, Low, 30, url, Path.Combine(lab.Root, "first.zip"), null, null, j.OnFinished, j.OnError));
            var second = new Job<PureFileInfo>();
            var third = new Job<PureFileInfo>();

            // Both calls share the URL and differ only in their target path and their jobs.
            core.DownloadPureFile(1, Low, 30, url, Path.Combine(lab.Root, "second.zip"), null, null, second.OnFinished, second.OnError);
            core.DownloadPureFile(1, Low, 30, url, Path.Combine(lab.Root, "third.zip"), null, null, third.OnFinished, third.OnError);

            Assert.EndsWith("second.zip", second.Result.sourcePath);
            Assert.EndsWith("third.zip", third.Result.sourcePath);
        }

        /// <summary>
        /// JObject.FromObject turns the module entry into a JSON object, and the indexer sets or
        /// replaces its classification key. The return type is object, so mixed entries can share
        /// one array.
        /// </summary>
        private static object Classified(object module, string classification)
        {
            var item = Newtonsoft.Json.Linq.JObject.FromObject(module);
            item["classification"] = classification;
            return item;
        }
    }
}
