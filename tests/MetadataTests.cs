/*
 * Checks that a resource core answers metadata requests by filtering the catalogue written into a
 * lab, and that the records it hands out can then be read back synchronously through its Get
 * methods. Each test writes one kind of catalogue and builds a core. It runs the asynchronous
 * Request calls through Ask and Refuse, then compares the sorted, comma-joined codes that Codes
 * builds. The loops repeat the Get reads on a fresh core over the same lab folders, which has made
 * no requests of its own and must still see the same records. Bad input, such as a null or empty
 * code list or a null or empty code, must fail with InvalidParameter.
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
    /// The metadata jobs: requests answered from the catalogue, then the cache reads, also from a
    /// new core over the same resource path.
    /// </summary>
    public class MetadataTests
    {
        /// <summary>
        /// Every request here uses the lowest peer priority. These tests look only at the answers,
        /// not at the order in which jobs run.
        /// </summary>
        private const PeerPriority Low = PeerPriority.Lowest;

        [Fact]
        public void ConfigurationChangesAtRunTime()
        {
            var lab = new Lab();
            // In the first lab, X is listed both as an equipment and as a component, and its
            // NewComponentRecord.txt names X as a component.
            lab.Catalogue(new { equipments = new[] { new { code = "E1" }, new { code = "X" } }, components = new[] { new { code = "X" } } });
            File.WriteAllText(Path.Combine(lab.ConfigDir, "NewComponentRecord.txt"), "X\r\n");
            // The second lab lists E2 instead of E1, and its NewEquipmentRecord.txt names X as an
            // equipment instead, so the answers show which config folder the core is reading.
            var other = new Lab();
            other.Catalogue(new { equipments = new[] { new { code = "E2" }, new { code = "X" } }, components = new[] { new { code = "X" } } });
            File.WriteAllText(Path.Combine(other.ConfigDir, "NewEquipmentRecord.txt"), "X\r\n");
            var core = lab.Core();

            // After UpdateConfig, both the catalogue and the record files must come from the
            // second folder. Otherwise the equipment list would hold E1, and X would be routed to
            // components.
            core.UpdateConfig(other.ConfigDir);
            core.UpdatePlayerVersion("3.0.0");
            core.UpdateEngineVersion("4.0.0");

            // E2 comes back and E1 does not, which shows the catalogue was reloaded from the new
            // folder.
            Assert.Equal("E2,X", Codes(Ask<ICollection<ModuleEquipmentData>>(job => core.RequestAllEquipments(1, Low, 30, null, null, job.OnFinished, job.OnError))));
            // Because the new equipment record names X, the vague request must put X under
            // equipments only and leave cmpDatas null.
            var routed = Ask<ModuleResourcesData>(job => core.RequestVagueResByCodes(1, Low, 30, new[] { "X" }, null, job.OnFinished, job.OnError));
            Assert.Equal("X", Codes(routed.equipDatas));
            Assert.Null(routed.cmpDatas);
            Assert.Equal("3.0.0", core.Config.PlayerVersion);
            Assert.Equal("4.0.0", core.Config.EngineVersion);
            // An empty language code is refused and leaves the language at its constructor value.
            Assert.False(core.SwitchLanguage(""));
            Assert.Equal("zh_CN", core.Config.LanguageCode);
            // ar_EG is accepted, but the stored code becomes ar_SA, so the code the core keeps may
            // differ from the code asked for.
            Assert.True(core.SwitchLanguage("ar_EG"));
            Assert.Equal("ar_SA", core.Config.LanguageCode);
        }

        [Fact]
        public void EquipmentRequestsFilterTheCatalogueAndAreCached()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                equipments = new[]
                {
                    new { code = "E1", name = "Beaker", classification = "glass", tags = new[] { "basic" }, id = 101, dependencies = new object[0] },
                    new { code = "E2", name = "Stand", classification = "metal", tags = new[] { "heavy" }, id = 102, dependencies = new object[0] },
                    new { code = "E3", name = "Flask", classification = "glass", tags = new[] { "basic", "heavy" }, id = 103, dependencies = new[] { Dependency("C1", "COMPONENT") } },
                },
            });
            // Module101 is used because the ID lookups further down are checked only on that
            // platform.
            var core = lab.Core(ServicePlatform.Module101);

            // A tag filter keeps any item that carries the tag. E3 has both basic and heavy, so
            // "heavy" gives E2 and E3.
            Assert.Equal("E2,E3", Codes(Ask<ICollection<ModuleEquipmentData>>(job => core.RequestAllEquipments(1, Low, 30, new[] { "heavy" }, null, job.OnFinished, job.OnError))));
            // The lowercase search "flask" must find the name "Flask".
            Assert.Equal("E3", Codes(Ask<ICollection<ModuleEquipmentData>>(job => core.RequestAllEquipments(1, Low, 30, null, "flask", job.OnFinished, job.OnError))));
            // The page is zero-based: with E1, E2 and E3, page 1 of size 2 holds only the third
            // item, E3. The other paged calls below follow the same rule.
            Assert.Equal("E3", Codes(Ask<ModuleEquipmentDataList>(job => core.RequestAllEquipmentsByPage(1, Low, 30, null, null, 1, 2, job.OnFinished, job.OnError)).Items));
            // E9 is not in the catalogue and is dropped without an error. This call's single
            // record is reused below for the reference check.
            var byCodes = Ask<ICollection<ModuleEquipmentData>>(job => core.RequestEquipmentsByCodes(1, Low, 30, new[] { "E1", "E9" }, job.OnFinished, job.OnError));
            Assert.Equal("E1", Codes(byCodes));
            Assert.Equal("E1,E3", Codes(Ask<ICollection<ModuleEquipmentData>>(job => core.RequestClassifyEquipments(1, Low, 30, new[] { "glass" }, job.OnFinished, job.OnError))));
            // An empty code array is refused rather than answered with an empty list.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleEquipmentData>>(job => core.RequestEquipmentsByCodes(1, Low, 30, new string[0], job.OnFinished, job.OnError)).errorCode);

            // Assert.Same requires the Get read to return the very object the request handed out,
            // not a new copy.
            Assert.Same(byCodes.Single(), core.GetEquipmentByCode("E1"));
            foreach (var reader in new[] { core, lab.Core(ServicePlatform.Module101) })
            {
                Assert.Equal("E1,E2,E3", Codes(reader.GetAllEquipments()));
                Assert.Equal("E1,E3", Codes(reader.GetClassifiedEquipments("glass")));
                // The array overload of GetClassifiedEquipments must agree with the single-string
                // overload.
                Assert.Equal("E2", Codes(reader.GetClassifiedEquipments(new[] { "metal" })));
                Assert.Equal("E1,E2", Codes(reader.GetEquipmentsByCodes(new[] { "E1", "E2", "E9" })));
                Assert.Equal("Beaker", reader.GetEquipmentByCode("E1").Name);
                Assert.Null(reader.GetEquipmentByCode("E9"));
                // Metadata reads keep the dependencies listed in the catalogue, here C1 of type
                // COMPONENT.
                Assert.Equal("C1", reader.GetEquipmentMetaDataByCode("E3").Dependencies.Single().Code);
#pragma warning disable CS0618 // the id lookups are meant for Module101 only
                // The ID lookups match the catalogue's numeric id field, and an unknown id gives
                // null.
                Assert.Equal("E2", reader.GetEquipmentByID(102).Code);
                Assert.Equal("C1", reader.GetEquipmentMetaDataByID(103).Dependencies.Single().Code);
                Assert.Null(reader.GetEquipmentByID(999));
#pragma warning restore CS0618
            }
        }

        [Fact]
        public void ComponentRequestsFilterTheCatalogueAndAreCached()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                components = new[]
                {
                    new { code = "C1", classification = "CORE", id = 201 },
                    new { code = "C2", classification = "CORE", id = 202 },
                    new { code = "C3", classification = "chapter1", id = 203 },
                },
            });
            var core = lab.Core(ServicePlatform.Module101);

            // Components are filtered by one classification string. "CORE" matches C1 and C2 but
            // not C3, which is in chapter1.
            Assert.Equal("C1,C2", Codes(Ask<ICollection<ModuleComponentData>>(job => core.RequestAllComponents(1, Low, 30, "CORE", job.OnFinished, job.OnError))));
            // Page 1 of size 1 over the CORE pair C1, C2 gives C2.
            Assert.Equal("C2", Codes(Ask<ModuleComponentDataList>(job => core.RequestAllComponentsByPage(1, Low, 30, "CORE", 1, 1, job.OnFinished, job.OnError)).Items));
            Assert.Equal("C3", Codes(Ask<ICollection<ModuleComponentData>>(job => core.RequestComponentsByCodes(1, Low, 30, new[] { "C3", "C9" }, job.OnFinished, job.OnError))));
            // A single null among otherwise valid codes fails the whole request.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleComponentData>>(job => core.RequestComponentsByCodes(1, Low, 30, new[] { "C1", null }, job.OnFinished, job.OnError)).errorCode);

            foreach (var reader in new[] { core, lab.Core(ServicePlatform.Module101) })
            {
                Assert.Equal("C1,C2,C3", Codes(reader.GetAllComponents()));
                Assert.Equal("C1,C2", Codes(reader.GetClassifiedComponent("CORE")));
                Assert.Equal("C3", Codes(reader.GetComponentsByCodes(new[] { "C3" })));
                Assert.Equal("C2", reader.GetComponentByCode("C2").Code);
#pragma warning disable CS0618 // the id lookups are meant for Module101 only
                Assert.Equal("C3", reader.GetComponentByID(203).Code);
#pragma warning restore CS0618
            }
        }

        [Fact]
        public void ResourceRequestsFilterTheCatalogueAndAreCached()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                resources = new[]
                {
                    new { code = "R1", version = "1.0.0", resourceType = "TEXTURE" },
                    new { code = "R1", version = "2.0.0", resourceType = "TEXTURE" },
                    new { code = "R2", version = "1.0.0", resourceType = "TEXTURE" },
                    new { code = "R3", version = "1.0.0", resourceType = "SOUND" },
                },
            });
            var core = lab.Core();

            // The catalogue lists R1 twice, at 1.0.0 and 2.0.0. Codes still shows R1 once, so the
            // two versions come back as one record.
            Assert.Equal("R1,R2", Codes(Ask<ICollection<ModuleResourceData>>(job => core.RequestAllResources(1, Low, 30, "TEXTURE", job.OnFinished, job.OnError))));
            Assert.Equal("R3", Codes(Ask<ModuleResourceDataList>(job => core.RequestAllResourcesByPage(1, Low, 30, "SOUND", 0, 5, job.OnFinished, job.OnError)).Items));
            Assert.Equal("R2,R3", Codes(Ask<ICollection<ModuleResourceData>>(job => core.RequestResourcesByCodes(1, Low, 30, new[] { "R2", "R3" }, job.OnFinished, job.OnError))));
            // Asking for R1 at 2.0.0 must report that version as OnlineVersion.
            Assert.Equal("2.0.0", Ask<ModuleResourceData>(job => core.RequestResourceByCodeForVersion(1, Low, 30, "R1", "2.0.0", job.OnFinished, job.OnError)).OnlineVersion);
            // No R3 at 9.0.0 exists, so that pair is dropped and only R1 at 1.0.0 remains.
            var forVersion = Ask<ICollection<ModuleResourceData>>(job => core.RequestResourcesByCodesForVersion(1, Low, 30, new[] { new ResourceResItem("R1", "1.0.0"), new ResourceResItem("R3", "9.0.0") }, job.OnFinished, job.OnError));
            Assert.Equal("1.0.0", forVersion.Single().OnlineVersion);
            // An empty resource type is refused.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleResourceData>>(job => core.RequestAllResources(1, Low, 30, "", job.OnFinished, job.OnError)).errorCode);

            foreach (var reader in new[] { core, lab.Core() })
            {
                Assert.Equal("R1,R2,R3", Codes(reader.GetAllResources()));
                Assert.Equal("R1,R3", Codes(reader.GetResourcesByCodes(new[] { "R1", "R3" })));
                // The catalogue's resourceType field comes back as ModuleData.ConcreteType.
                Assert.Equal("TEXTURE", reader.GetResourceByCode("R2").ModuleData.ConcreteType);
            }
        }

        [Fact]
        public void InstallationRequestsFilterTheCatalogue()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                installations = new[]
                {
                    new { code = "I1", name = "Distillation", tags = new[] { "heat" } },
                    new { code = "I2", name = "Titration", tags = new[] { "cold" } },
                    new { code = "I3", name = "Filtration", tags = new[] { "cold" } },
                },
            });
            var core = lab.Core();

            // Tags and search apply together: I3 is also tagged cold, but "titr" matches only
            // Titration, so I2 alone is returned.
            Assert.Equal("I2", Codes(Ask<ICollection<ModuleInstallationData>>(job => core.RequestAllInstallations(1, Low, 30, new[] { "cold" }, "titr", job.OnFinished, job.OnError))));
            // With no filters, page 0 of size 2 returns I1 and I2 and leaves I3 out.
            Assert.Equal("I1,I2", Codes(Ask<ModuleInstallationDataList>(job => core.RequestAllInstallationsByPage(1, Low, 30, null, null, 0, 2, job.OnFinished, job.OnError)).Items));
            // Codes sorts its result, so the order of the requested codes does not matter here.
            Assert.Equal("I1,I3", Codes(Ask<ICollection<ModuleInstallationData>>(job => core.RequestInstallationsByCodes(1, Low, 30, new[] { "I3", "I1" }, job.OnFinished, job.OnError))));
            // A null code array is refused.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleInstallationData>>(job => core.RequestInstallationsByCodes(1, Low, 30, null, job.OnFinished, job.OnError)).errorCode);
        }

        [Fact]
        public void DrugRequestsFilterTheCatalogueAndAreCached()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                drugs = new[]
                {
                    new { code = "D1", name = "Salt", classification = "solid", tags = new[] { "safe" } },
                    new { code = "D2", name = "Acid", classification = "liquid", tags = new[] { "danger" } },
                    new { code = "D3", name = "Water", classification = "liquid", tags = new[] { "safe" } },
                },
            });
            var core = lab.Core();

            Assert.Equal("D1,D3", Codes(Ask<ICollection<ModuleDrugData>>(job => core.RequestAllDrugs(1, Low, 30, new[] { "safe" }, null, job.OnFinished, job.OnError))));
            // The tag, the search text and the paging all apply together: "danger" and "acid"
            // leave D2, which fills page 0 of size 1.
            Assert.Equal("D2", Codes(Ask<ModuleDrugDataList>(job => core.RequestAllDrugsByPage(1, Low, 30, new[] { "danger" }, "acid", 0, 1, job.OnFinished, job.OnError)).Items));
            Assert.Equal("D2", Codes(Ask<ICollection<ModuleDrugData>>(job => core.RequestDrugsByCodes(1, Low, 30, new[] { "D2" }, job.OnFinished, job.OnError))));
            // An empty string used as a code is refused.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleDrugData>>(job => core.RequestDrugsByCodes(1, Low, 30, new[] { "" }, job.OnFinished, job.OnError)).errorCode);

            foreach (var reader in new[] { core, lab.Core() })
            {
                Assert.Equal("D1,D2,D3", Codes(reader.GetAllDrugs()));
                Assert.Equal("D2,D3", Codes(reader.GetClassifiedDrugs("liquid")));
                // D9 is unknown and is dropped, as in the request calls.
                Assert.Equal("D1", Codes(reader.GetDrugsByCodes(new[] { "D1", "D9" })));
                Assert.Equal("Water", reader.GetDrugByCode("D3").Name);
            }
        }

        [Fact]
        public void ConfigRequestsFilterTheCatalogueAndAreCached()
        {
            var lab = new Lab();
            lab.Catalogue(new { configs = new[] { new { code = "T1" }, new { code = "T2" }, new { code = "T3" } } });
            var core = lab.Core();

            // A request for one config code still answers with a collection.
            Assert.Equal("T2", Codes(Ask<ICollection<ModuleConfigData>>(job => core.RequestConfigByCode(1, Low, 30, "T2", job.OnFinished, job.OnError))));
            // Page 1 of size 2 over T1, T2 and T3 holds only T3.
            Assert.Equal("T3", Codes(Ask<ModuleConfigDataList>(job => core.RequestAllConfigsByPage(1, Low, 30, 1, 2, job.OnFinished, job.OnError)).Items));
            Assert.Equal("T1,T2,T3", Codes(Ask<ICollection<ModuleConfigData>>(job => core.RequestAllConfigs(1, Low, 30, job.OnFinished, job.OnError))));
            // A null code is refused.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ICollection<ModuleConfigData>>(job => core.RequestConfigByCode(1, Low, 30, null, job.OnFinished, job.OnError)).errorCode);

            foreach (var reader in new[] { core, lab.Core() })
            {
                Assert.Equal("T1,T2,T3", Codes(reader.GetAllConfigs()));
                Assert.Equal("T1,T3", Codes(reader.GetConfigsByCodes(new[] { "T1", "T3" })));
                Assert.Equal("T2", reader.GetConfigByCode("T2").Code);
            }
        }

        [Fact]
        public void VagueRequestRoutesCodesByTheRegistry()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                components = new[] { new { code = "C1" }, new { code = "X" }, new { code = "Y" } },
                equipments = new[] { new { code = "E1" }, new { code = "X" }, new { code = "Y" } },
                drugs = new[] { new { code = "D1" } },
            });
            // The record files decide the routing. C1 and X are registered as components, E1 as an
            // equipment, and Y appears in neither file.
            File.WriteAllText(Path.Combine(lab.ConfigDir, "NewComponentRecord.txt"), "C1\r\nX\r\n");
            File.WriteAllText(Path.Combine(lab.ConfigDir, "NewEquipmentRecord.txt"), "E1\r\n");
            var core = lab.Core();

            // Drug codes go in their own array, and the first array is routed using the record
            // files.
            var answer = Ask<ModuleResourcesData>(job => core.RequestVagueResByCodes(1, Low, 30, new[] { "C1", "E1", "X", "Y" }, new[] { "D1" }, job.OnFinished, job.OnError));

            // X is registered as a component, so it appears only under components. Y is
            // unregistered and goes to both lists, since it exists in both catalogues.
            Assert.Equal("C1,X,Y", Codes(answer.cmpDatas));
            Assert.Equal("E1,Y", Codes(answer.equipDatas));
            Assert.Equal("D1", Codes(answer.drugDatas));
            // A null first array is refused even when the drug array is present and empty.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ModuleResourcesData>(job => core.RequestVagueResByCodes(1, Low, 30, null, new string[0], job.OnFinished, job.OnError)).errorCode);
        }

        [Fact]
        public void LanguagePacksAreAnsweredInTheCurrentLanguage()
        {
            var lab = new Lab();
            lab.Catalogue(new
            {
                languagePkgs = new[]
                {
                    new { code = "E1", version = "1.0.0", language = "en_US", package = "lang/E1.en.json" },
                    new { code = "E1", version = "1.0.0", language = "fr_FR", package = "lang/E1.fr.json" },
                    new { code = "E2", version = "1.0.0", language = "en_US", package = "lang/E2.en.json" },
                },
            });
            var core = lab.Core();
            // The language is switched before requesting, because packs are answered in the
            // current language. E1 also exists in fr_FR.
            Assert.True(core.SwitchLanguage("en_US"));

            var pack = Ask<ModuleLanguagePkgData>(job => core.RequestLanguagePkg(1, Low, 30, new LanguageResItem("E1", "1.0.0"), job.OnFinished, job.OnError));
            var packs = Ask<ICollection<ModuleLanguagePkgData>>(job => core.RequestLanguagePkgs(1, Low, 30, new[] { new LanguageResItem("E1", "1.0.0"), new LanguageResItem("E2", "1.0.0") }, job.OnFinished, job.OnError));

            Assert.Equal("en_US", pack.LanguageCode);
            // PackageUrl must end with the relative package path given in the catalogue.
            Assert.EndsWith("lang/E1.en.json", pack.ModuleData.PackageUrl);
            Assert.Equal(new[] { "en_US", "en_US" }, packs.Select(p => p.LanguageCode));
            Assert.Equal("E1,E2", Codes(packs));
            // GetLanguagePkg returns the same object that the request produced.
            Assert.Same(pack, core.GetLanguagePkg("E1"));
            // A fresh core that starts in en_US must read E2's pack, which only the first core
            // requested.
            Assert.Equal("en_US", lab.Core(language: "en_US").GetLanguagePkg("E2").LanguageCode);
            // An empty code in the language item is refused.
            Assert.Equal(ErrorCode.InvalidParameter, Refuse<ModuleLanguagePkgData>(job => core.RequestLanguagePkg(1, Low, 30, new LanguageResItem("", "1.0.0"), job.OnFinished, job.OnError)).errorCode);
        }
    }
}
