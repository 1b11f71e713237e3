/*
 * Runs queries through the endpoint XPS mediator against the default VDir and checks that results
 * follow the activation state of the adapter and the endpoint. SyncQuery is used in both its
 * DataTable and record-list forms and returns the hit count. A deactivated adapter gives zero
 * hits, while a deactivated endpoint gives a negative result.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Query;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace VDir.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Fetched from the loader on each access; endpoints are addressed by name ("AppLink"), not
        /// by guid.
        /// </summary>
        private static IVDEndpointXPS Xps
        {
            get { return (IVDEndpointXPS)ATLoaderServices.GetObject("VDir", "VDEndpointXPSMediatorProxy"); }
        }

        /// <summary>
        /// The search text "miller" matches two sample records, Anna Miller and Ben Miller.
        /// </summary>
        private static readonly ATQuery Miller = new ATQuery { SearchText = "miller" };

        [Fact]
        public void AQueryThroughAnEndpointFindsTheRecordsOfTheActiveAdapters()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");

            Assert.Equal(2, Xps.SyncQuery("AppLink", Miller, out DataTable table));
            Assert.Equal(new[] { "Anna Miller", "Ben Miller" }, table.Rows.Cast<DataRow>().Select(r => (string)r["displayName"]));
            Assert.Equal(2, Xps.SyncQuery("AppLink", Miller, out List<VDRecord> records));
            Assert.Equal("+49 30 5550 200", records[1].Values["phoneBusiness"]);
            Assert.Equal(new[] { "sampledata" }, Xps.GetAvailableAdapterNames("AppLink", Miller).Cast<string>());
            // Maps the adapter name to its display name and type.
            Assert.Equal(System.Tuple.Create("Samples", "SAMPLEDATA"), Xps.GetAvailableAdapterInfos("AppLink", Miller)["sampledata"]);
            Assert.True(Xps.TryIsActive("AppLink", out bool active) && active);

            // With its only adapter stopped, the endpoint still answers but finds nothing.
            config.DeactivateAdapter(vd, Host.Guids(config.GetAdapterGuids(vd))[0]);
            Assert.Equal(0, Xps.SyncQuery("AppLink", Miller, out records));
            config.DeactivateEndpoint(vd, Host.Guids(config.GetEndpointGuids(vd))[0]);
            // TryIsActive still succeeds for a stopped endpoint and reports it inactive through
            // the out value. The query then returns a negative count instead of throwing.
            Assert.True(Xps.TryIsActive("AppLink", out active));
            Assert.False(active);
            Assert.True(Xps.SyncQuery("AppLink", Miller, out records) < 0);
        }
    }
}
