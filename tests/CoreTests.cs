/*
 * Checks that a core made through the Lab helper exposes the lab's config, cache and resource
 * directories, versions 1.0.0 and 2.0.0, and a mapped language code, and that
 * VLabResourceFactory.CreateCore returns null for an empty player version.
 */
using Xunit;

namespace VLabResource.Tests
{
    public class CoreTests
    {
        [Fact]
        public void CreateCoreKeepsItsConfigAndRefusesAnEmptyPlayerVersion()
        {
            var lab = new Lab();

            var core = lab.Core(language: "ar_EG");

            Assert.Equal(lab.ConfigDir, core.Config.CfgFilePath);
            Assert.Equal(lab.CacheDir, core.Config.ShareCachePath);
            Assert.Equal(lab.ResourceDir, core.Config.ResourcePath);
            Assert.EndsWith("/", core.Config.ResourcePath);
            Assert.Equal("1.0.0", core.Config.PlayerVersion);
            Assert.Equal("2.0.0", core.Config.EngineVersion);
            // The ar_EG passed in is expected back as ar_SA, not unchanged.
            Assert.Equal("ar_SA", core.Config.LanguageCode);
            // Only the player version differs from the config asserted above, so the null result
            // rests on that empty string.
            Assert.Null(VLabResourceFactory.CreateCore(new ResCoreConfig(lab.ConfigDir, lab.CacheDir, lab.ResourceDir, "", "2.0.0")));
        }
    }
}
