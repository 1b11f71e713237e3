/*
 * Tests VDir administration through the configuration service: adding, renaming, removing and
 * finding VDirs by name, the per-VDir app configuration, persistence across a restart, and the
 * errors for taken, empty and unknown names or guids. Each test starts from FirstStart, so the
 * default VDir named "VDir" exists alongside the ones created here.
 */
using System;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.VDir;
using Xunit;

namespace VDir.Tests
{
    public class VDirTests
    {
        [Fact]
        public void VDirsAreAddedRenamedFoundConfiguredRemovedAndKeptOverARestart()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid first = config.AddVDir("Sales");
            ATGuid second = config.AddVDir("Support");
            config.RenameVDir(first, "Sales EMEA");
            config.SetVDirM365Config(first, new VDM365AppConfig { TenantId = "tenant-1", ClientId = "client-1" });
            // Removing Support leaves only Sales EMEA and the default VDir.
            config.RemoveVDir(second);

            Assert.Equal(first, config.GetVDirGuid("Sales EMEA"));
            Assert.Equal("Sales EMEA", config.GetVDirName(first));
            // An unknown name gives an empty guid rather than an exception, unlike the unknown
            // guids in the last test.
            Assert.True(config.GetVDirGuid("Support").IsEmptyGuid);
            // The names are sorted before comparing, so the assertion does not depend on the order
            // GetVDirNames returns.
            Assert.Equal(new[] { "Sales EMEA", "VDir" }, config.GetVDirNames().Cast<string>().OrderBy(n => n));
            Assert.Equal("tenant-1", config.GetVDirM365Config(first).TenantId);

            // After the restart the renamed VDir and its app config come back from storage, and
            // the default VDir still holds its one adapter and one endpoint.
            Host.Restart();
            // FindAll keeps only matches for first, so the assertion checks that it appears
            // exactly once.
            Assert.Equal(new[] { first }, Host.Guids(config.GetVDirGuids()).FindAll(g => g == first));
            Assert.Equal("client-1", config.GetVDirM365Config(first).ClientId);
            ATGuid vdir = config.GetVDirGuid("VDir");
            Assert.Single(Host.Guids(config.GetAdapterGuids(vdir)));
            Assert.NotNull(config.GetEndpoint(vdir, Assert.Single(Host.Guids(config.GetEndpointGuids(vdir)))));
        }

        [Fact]
        public void NamesMustBeGivenAndUnused()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid guid = config.AddVDir("Marketing");

            Assert.IsType<VDObjectNameExistsException>(Host.Inner(() => config.AddVDir("VDir")));
            Assert.IsType<VDObjectNameExistsException>(Host.Inner(() => config.RenameVDir(guid, "VDir")));
            // An empty name is refused with ArgumentNullException, the same as null.
            Assert.IsType<ArgumentNullException>(Host.Inner(() => config.AddVDir("")));
            Assert.IsType<ArgumentNullException>(Host.Inner(() => config.RenameVDir(guid, null)));
            // Renaming a VDir to its own current name does not count as a clash.
            config.RenameVDir(guid, "Marketing");
            Assert.Equal("Marketing", config.GetVDirName(guid));
        }

        [Fact]
        public void UnknownVDirsAreNotFound()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid unknown = ATGuid.NewGuid();

            // Each of these guid-based calls refuses an unknown guid with
            // VDObjectNotFoundException.
            Assert.IsType<VDObjectNotFoundException>(Host.Inner(() => config.GetVDirName(unknown)));
            Assert.IsType<VDObjectNotFoundException>(Host.Inner(() => config.RenameVDir(unknown, "x")));
            Assert.IsType<VDObjectNotFoundException>(Host.Inner(() => config.RemoveVDir(unknown)));
            Assert.IsType<VDObjectNotFoundException>(Host.Inner(() => config.GetVDirM365Config(unknown)));
            Assert.IsType<VDObjectNotFoundException>(Host.Inner(() => config.GetAdapterGuids(unknown)));
        }
    }
}
