/*
 * Tests the adapter administration of a VDir through the config and two wrappers resolved from
 * Host: one edits an adapter's configuration and the other shows the running adapter. The tests
 * cover the full lifecycle, the refusal of unknown types and duplicate names, and the licence
 * limits. They also check that an imported version 1 mapping is upgraded. Edits made through a
 * configuration wrapper take effect only when the config saves the adapter, so each test creates
 * or edits an adapter and then calls SaveAdapter before reading it back.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using CALBEREL.Atlas;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace VDir.Tests
{
    public class AdapterTests
    {
        private static VDAdapterAdminConfigWrapper Edit(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            // The resolved wrapper is bound by Init to one VDir and one adapter before any of its
            // members is used; Admin below does the same for the running adapter.
            var edit = (VDAdapterAdminConfigWrapper)Host.Resolve<IVDAdapterAdminConfig>();
            edit.Init(a_vdGuid, a_adapterGuid);
            return edit;
        }

        private static VDAdapterAdminWrapper Admin(ATGuid a_vdGuid, ATGuid a_adapterGuid)
        {
            var admin = (VDAdapterAdminWrapper)Host.Resolve<IVDAdapterAdmin>();
            admin.Init(a_vdGuid, a_adapterGuid);
            return admin;
        }

        private static ATGuid CreateAndSave(IVDConfig a_config, ATGuid a_vdGuid, string a_type)
        {
            // A created adapter starts in the New configuration state, as the lifecycle test
            // shows; the save is what makes it count as an adapter of the VDir.
            ATGuid guid = a_config.CreateAdapter(a_vdGuid, a_type);
            a_config.SaveAdapter(a_vdGuid, guid);
            return guid;
        }

        [Fact]
        public void AdapterLifecycle()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.AddVDir("Adapters");
            Assert.Contains(config.GetAdapterTypes().Cast<VDAdapterDescription>(), d => d.Type == "SAMPLEDATA");

            ATGuid guid = config.CreateAdapter(vd, "SAMPLEDATA");
            VDAdapterAdminConfigWrapper edit = Edit(vd, guid);
            Assert.Equal((VDAdapterConfigState.New, "SAMPLEDATA"), (edit.State, edit.AdapterType));
            edit.DisplayName = "Contacts";
            edit.Description = "All contacts";
            edit.Priority = 500;
            edit.UseFuzzySearch = false;
            edit.Classification = "crm";
            edit.Cache = new VDAdapterCache { Enabled = true };
            // After the save, this database application is expected among the AppLink application
            // ids.
            edit.DbApplicaton = "crm-app";
            config.SaveAdapter(vd, guid);

            Assert.Contains(guid, Host.Guids(config.GetAdapterGuids(vd)));
            VDAdapterAdminWrapper admin = Admin(vd, guid);
            Assert.Equal(("Contacts", "SAMPLEDATA", VDAdapterState.Running, VDAdapterConfigErrorFlags.None), (admin.DisplayName, admin.GetAdapterType(), admin.State, admin.ConfigErrorFlags));
            Assert.Null(admin.GetLastError());
            Assert.Contains("crm-app", config.GetAppLinkConfigInfo().ApplicationIds);

            // A new edit wrapper reads back the values stored by the save, not the ones set on the
            // earlier wrapper.
            edit = Edit(vd, guid);
            Assert.Equal((500, false, "crm", true), (edit.Priority, edit.UseFuzzySearch, edit.Classification, edit.Cache.Enabled));
            edit.Priority = 700;
            config.SaveAdapter(vd, guid);
            Assert.Equal(700, config.GetAdapter(vd, guid).GetAdapterConfig().Priority);
            // Saving an existing adapter again replaces it, so the VDir still holds exactly one
            // adapter guid.
            Assert.Single(Host.Guids(config.GetAdapterGuids(vd)));

            config.DeactivateAdapter(vd, guid);
            // The admin wrapper obtained before these calls is expected to report each new state,
            // so it reads the live adapter rather than a copy taken at Init.
            Assert.Equal(VDAdapterState.Stopped, admin.State);
            config.ActivateAdapter(vd, guid);
            Assert.Equal(VDAdapterState.Running, admin.State);
            config.UpdateAdapterIndex(vd, guid);
            Assert.Equal(6, admin.GetIndexInfo().RecordCount);

            // Importing the exported XML creates a further adapter with its own guid. The copy
            // keeps the display name and the priority but gets a different Name, since adapters of
            // one VDir may not share a name.
            ATGuid imported = config.ImportAdapterConfig(vd, admin.GetAdapterConfigXml());
            VDAdapterAdminConfigWrapper copy = Edit(vd, imported);
            Assert.Equal(("Contacts", 700), (copy.DisplayName, copy.Priority));
            Assert.NotEqual(admin.Name, copy.Name);

            config.RemoveAdapter(vd, guid);
            Assert.Empty(Host.Guids(config.GetAdapterGuids(vd)));
            Assert.Null(config.GetAdapter(vd, guid));
        }

        [Fact]
        public void AnAdapterNeedsAKnownTypeAndAnUnusedName()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.AddVDir("Names");
            ATGuid first = CreateAndSave(config, vd, "LDAP");
            ATGuid second = config.CreateAdapter(vd, "LDAP");
            // Gives the second adapter the upper-case form of the first one's name, so the refused
            // save shows that the name check ignores case.
            Edit(vd, second).Name = Admin(vd, first).Name.ToUpperInvariant();

            Assert.IsType<VDObjectNameExistsException>(Host.Inner(() => config.SaveAdapter(vd, second)));
            // An unknown adapter type gives the empty guid instead of an exception.
            Assert.True(config.CreateAdapter(vd, "NO_SUCH_TYPE").IsEmptyGuid);
        }

        [Fact]
        public void UnlicensedModeRefusesTheLicensedTypesAndKeepsTheAcl()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");

            var unlicensed = config.GetAdapterLicenseInfos().Cast<VDAdapterLicenseInfo>().Where(i => !i.IsLicensed).Select(i => i.Type);
            // In the first-start configuration exactly these eight types are reported as
            // unlicensed.
            Assert.Equal(new[] { "AD", "GOOGLE_PRIVATE", "LDAP", "MAPICF", "MSCRM", "NAVISION", "NOTES_PRIVATE", "NOTES_PUBLIC" }, unlicensed.OrderBy(t => t));

            // The first-start VDir holds a single adapter, which Assert.Single also returns.
            ATGuid samples = Assert.Single(Host.Guids(config.GetAdapterGuids(vd)));
            Edit(vd, samples).Acl = new VDAccessControlList { Readers = { "wn_auth" } };
            config.SaveAdapter(vd, samples);
            // Reads the stored adapter through DBDirectoryRoot rather than through the config.
            // This shows that the saved ACL still has only wn_ever, although the edit set wn_auth.
            Assert.Equal(new[] { "wn_ever" }, new DBDirectoryRoot().GetDirectory(vd).GetAdapter(samples).Acl.Readers);

            ATGuid crm = config.AddVDir("Crm");
            VDAdapterAdminWrapper ldap = Admin(crm, CreateAndSave(config, crm, "LDAP"));
            // Activating an adapter of an unlicensed type leaves it stopped. Its last error names
            // the type, and the licence warning is keyed first by VDir guid, then by adapter name.
            config.ActivateAdapter(crm, ldap.Guid);
            Assert.Equal((VDAdapterState.Stopped, VDAdapterConfigErrorFlags.LicenseExceeded), (ldap.State, ldap.ConfigErrorFlags));
            Assert.Contains("LDAP", ldap.GetLastError());
            Assert.True(config.GetLicenseWarning()[crm].ContainsKey(ldap.Name));
        }

        [Fact]
        public void AnAdapterPastMaxAdapterCountStaysStoppedWithALicenceWarning()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.AddVDir("Licence");
            CreateAndSave(config, vd, "SAMPLEDATA");
            CreateAndSave(config, vd, "SAMPLEDATA");
            // This is the third adapter of this VDir, or the fourth when the single adapter of the
            // first-start VDir is counted. The test expects it to stay stopped with
            // LicenseExceeded.
            ATGuid fourth = CreateAndSave(config, vd, "SAMPLEDATA");

            VDAdapterAdminWrapper admin = Admin(vd, fourth);
            Assert.Equal((VDAdapterState.Stopped, VDAdapterConfigErrorFlags.LicenseExceeded), (admin.State, admin.ConfigErrorFlags));
            Assert.NotNull(admin.GetLastError());
            Assert.True(config.GetLicenseWarning()[vd].ContainsKey(admin.Name));
        }

        [Fact]
        public void AnImportedVersion1MappingBecomesVersion2WithTheDefaultEntries()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            string xml = config.GetAdapter(vd, Host.Guids(config.GetAdapterGuids(vd))[0]).GetAdapterConfigXml();
            var serializer = new DataContractSerializer(typeof(VDAdapterSerial));
            var serial = (VDAdapterSerial)serializer.ReadObject(XmlReader.Create(new StringReader(xml)));
            // Builds a version 1 mapping with one entry, displayName read from the source column
            // DisplayName, to replace the exported adapter's mapping.
            var oldMapping = new VDMapping("Contact", 1);
            oldMapping.AddMappingEntry(new VDMappingEntry("displayName", "DisplayName", null));
            serial.Mapping["Contact"] = oldMapping;
            var writer = new StringWriter();
            // Disposing the XmlWriter at the end of the using block flushes it into the
            // StringWriter; reading writer.ToString() before that could give incomplete XML.
            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                serializer.WriteObject(xmlWriter, serial);
            }

            ATGuid imported = config.ImportAdapterConfig(vd, writer.ToString());
            var mappingAdmin = (VDMappingAdminConfigWrapper)Host.Resolve<IVDMappingAdminConfig>();
            mappingAdmin.Init(vd, imported);
            VDMapping mapping = mappingAdmin.GetCurrentMapping("Contact");
            Assert.Equal(2, mapping.Version);
            // The import upgrades the mapping to version 2. It keeps the old displayName entry and
            // adds the seven adapter fields in their order, but not the other contact fields.
            Assert.Equal(new[] { "displayName", "adapterClassification", "priority", "fuzzyMatch", "aggregatedMatch", "iconIndex", "hasPhoto", "jpegPhoto" }, mapping.Entries.Select(e => e.Key));
        }
    }
}
