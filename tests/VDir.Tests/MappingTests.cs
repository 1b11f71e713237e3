/*
 * Tests mapping administration for the sample adapter and the AppLink endpoint of the default
 * VDir, plus the database round trip of a mapping. The mapping wrapper is resolved from the
 * container and bound by Init to a VDir and either an adapter guid or an endpoint guid, so one
 * type serves both. Mappings are fetched as VDMapping objects, changed in place, checked with
 * VerifyMapping and handed back with SetCurrentMapping. They reach storage only through
 * SaveAdapter or SaveEndpoint, and a restart proves they were stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace VDir.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// The bool from TryGetMappingEntry is not checked; the helper is used only with keys that
        /// exist.
        /// </summary>
        private static string Source(VDMapping a_mapping, string a_key)
        {
            a_mapping.TryGetMappingEntry(a_key, out VDMappingEntry entry);
            return entry.Source;
        }

        /// <summary>
        /// Opens the source connection for Contact and asserts that it succeeds. It then calls
        /// GetNextSourceData until it returns null, collecting every record in order.
        /// </summary>
        private static List<VDRecord> SourceData(IVDMappingAdminConfig a_mappingAdmin)
        {
            Assert.True(a_mappingAdmin.InitializeSourceDataConnection("Contact"));
            var records = new List<VDRecord>();
            for (VDRecord record = a_mappingAdmin.GetNextSourceData("Contact", null); record != null; record = a_mappingAdmin.GetNextSourceData("Contact", null))
            {
                records.Add(record);
            }
            return records;
        }

        [Fact]
        public void MappingsAreAdministeredSavedAndReadBackAfterARestart()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            // The default VDir has one adapter (Samples) and one endpoint (AppLink), so index 0
            // picks each.
            ATGuid samples = Host.Guids(config.GetAdapterGuids(vd))[0];
            ATGuid appLink = Host.Guids(config.GetEndpointGuids(vd))[0];
            var adapterMapping = (VDMappingAdminConfigWrapper)Host.Resolve<IVDMappingAdminConfig>();
            adapterMapping.Init(vd, samples);

            Assert.Equal(new[] { "Contact" }, adapterMapping.GetMappingKeys());
            Assert.Contains(adapterMapping.GetSourceColumns("Contact", null), c => c.Id == "LastName");
            // The sample source has fixed columns, but new destination columns can be added;
            // "room" is added so the mapping below can target it.
            Assert.False(adapterMapping.CanCreateNewSourceColumns("Contact"));
            Assert.True(adapterMapping.CanCreateNewDestinationColumns("Contact"));
            adapterMapping.CreateNewDestinationColumn("Contact", "Room", "room");
            Assert.Contains(adapterMapping.GetDestinationColumns("Contact", null), c => c.Id == "room");
            VDMapping mapping = adapterMapping.GetCurrentMapping("Contact");
            mapping.TryGetMappingEntry("displayName", out VDMappingEntry entry);
            entry.Source = "LastName";
            // Maps destination room from source column Company. The third argument is the constant
            // value, as the DBAdapter test shows with "500".
            mapping.AddMappingEntry(new VDMappingEntry("room", "Company", null));
            // VerifyMapping throws ArgumentException on unknown columns, as the next test shows;
            // here it passes because room was created above.
            adapterMapping.VerifyMapping("Contact", mapping);
            adapterMapping.SetCurrentMapping("Contact", mapping);
            // Changing the current mapping leaves the default mapping as it was: firstName still
            // comes from FirstName.
            Assert.Equal("FirstName", Source(adapterMapping.GetDefaultMapping("Contact"), "firstName"));

            List<VDRecord> records = SourceData(adapterMapping);
            // The transferer applies the current mapping, so displayName of the first record now
            // comes from LastName and reads "Miller". The sample source yields 6 records.
            Assert.Equal(("Miller", 6), (adapterMapping.GetSourceDataTransferer("Contact").Transfer(records[0]).Values["displayName"], records.Count));
            // Only SaveAdapter makes the adapter mapping persistent, and the check after the
            // restart depends on it.
            config.SaveAdapter(vd, samples);

            var endpointMapping = (VDMappingAdminConfigWrapper)Host.Resolve<IVDMappingAdminConfig>();
            endpointMapping.Init(vd, appLink);
            // Records read through the endpoint are keyed by destination field names and already
            // show displayName as "Miller", with the adapter mapping just set applied.
            records = SourceData(endpointMapping);
            Assert.Equal(("Miller", 6), (records[0].Values["displayName"], records.Count));
            VDMapping endpoint = endpointMapping.GetCurrentMapping("Contact");
            endpoint.TryGetMappingEntry("email", out VDMappingEntry email);
            // Endpoint mapping sources are field names such as company, not the adapter's source
            // columns.
            email.Source = "company";
            endpointMapping.SetCurrentMapping("Contact", endpoint);
            config.SaveEndpoint(vd, appLink);
            // Read back through the saved endpoint config, not the wrapper, to check the save.
            Assert.Equal("company", Source(((IVDMappingAdminConfig)config.GetEndpoint(vd, appLink).GetEndpointConfig()).GetCurrentMapping("Contact"), "email"));

            // After the restart the adapter config is rebuilt from storage and must show both the
            // changed displayName entry and the added room entry.
            Host.Restart();
            var stored = (IVDMappingAdminConfig)config.GetAdapter(vd, samples).GetAdapterConfig();
            Assert.Equal("LastName", Source(stored.GetCurrentMapping("Contact"), "displayName"));
            Assert.Equal("Company", Source(stored.GetCurrentMapping("Contact"), "room"));
        }

        [Fact]
        public void VerifyRefusesAMappingWithAnUnknownColumn()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            var mappingAdmin = (VDMappingAdminConfigWrapper)Host.Resolve<IVDMappingAdminConfig>();
            mappingAdmin.Init(vd, Host.Guids(config.GetAdapterGuids(vd))[0]);
            // The second constructor argument is the mapping version, which the DBAdapter test
            // reads back as Version.
            var unknownSource = new VDMapping("Contact", 2);
            unknownSource.AddMappingEntry(new VDMappingEntry("displayName", "NoSuchColumn", null));
            var unknownDestination = new VDMapping("Contact", 2);
            unknownDestination.AddMappingEntry(new VDMappingEntry("noSuchField", "LastName", null));

            // An unknown source column fails verification, and an unknown destination field makes
            // SetCurrentMapping throw as well.
            Assert.Throws<ArgumentException>(() => mappingAdmin.VerifyMapping("Contact", unknownSource));
            Assert.Throws<ArgumentException>(() => mappingAdmin.SetCurrentMapping("Contact", unknownDestination));
            // The refused SetCurrentMapping leaves the current mapping unchanged, still mapping
            // displayName from DisplayName.
            Assert.Equal("DisplayName", Source(mappingAdmin.GetCurrentMapping("Contact"), "displayName"));
        }

        [Fact]
        public void DBAdapterStoresEachMappingAndReadsItBack()
        {
            var mapping = new VDMapping("Contact", 1);
            mapping.AddMappingEntry(new VDMappingEntry("priority", null, "500"));
            // The serial is built by hand without the config service. Save is given a new guid of
            // its own, apart from the serial's Guid used to read it back.
            var serial = new VDAdapterSerial { Guid = ATGuid.NewGuid(), Name = "stored", AdapterType = "LDAP" };
            serial.Mapping.Add("Contact", mapping);
            new DBAdapter(serial).Save(ATGuid.NewGuid());

            // Reading by the serial's Guid returns the mapping with its version and the constant
            // value of its single entry intact.
            var read = new DBAdapter(serial.Guid);
            read.Read(serial.Guid);
            VDMapping stored = read.GetAdapterSerial().Mapping["Contact"];
            Assert.Equal((1, "500"), (stored.Version, stored.Entries.Single().Value));
        }
    }
}
