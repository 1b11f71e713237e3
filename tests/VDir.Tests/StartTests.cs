/*
 * Checks what the first start creates for each product setting: one VDir holding the product's
 * default adapters and endpoints, in the order compared. It also checks the extra defaults added
 * by the integration flag. Each case goes through Host.FirstStart, which removes all VDirs and
 * restarts with the given environment, so several cases can run in one loop without affecting each
 * other.
 */
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;
using Xunit;

namespace VDir.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Fails unless exactly one VDir exists, and returns its guid.
        /// </summary>
        private static ATGuid SingleVDir(IVDConfig a_config)
        {
            return Assert.Single(Host.Guids(a_config.GetVDirGuids()));
        }

        /// <summary>
        /// Resolves each adapter guid to its admin object, keeping the enumeration order.
        /// </summary>
        private static List<IVDAdapterAdmin> Adapters(IVDConfig a_config, ATGuid a_vdGuid)
        {
            return Host.Guids(a_config.GetAdapterGuids(a_vdGuid)).Select(g => a_config.GetAdapter(a_vdGuid, g)).ToList();
        }

        private static List<IVDEndpointAdmin> Endpoints(IVDConfig a_config, ATGuid a_vdGuid)
        {
            return Host.Guids(a_config.GetEndpointGuids(a_vdGuid)).Select(g => a_config.GetEndpoint(a_vdGuid, g)).ToList();
        }

        [Fact]
        public void FirstStartOfTheDefaultProductCreatesSamplesAndAppLink()
        {
            IVDConfig config = Host.FirstStart();

            ATGuid vdGuid = SingleVDir(config);
            Assert.Equal("VDir", config.GetVDirName(vdGuid));
            IVDAdapterAdmin adapter = Assert.Single(Adapters(config, vdGuid));
            Assert.Equal(("SAMPLEDATA", "Samples", VDAdapterState.Running), (adapter.GetAdapterType(), adapter.DisplayName, adapter.State));
            IVDEndpointAdmin endpoint = Assert.Single(Endpoints(config, vdGuid));
            Assert.Equal(("WEBCLIENT", "AppLink", VDEndpointState.Running), (endpoint.GetEndpointType(), endpoint.Name, endpoint.State));
            Assert.True(config.VDirEngineActivated);
        }

        [Fact]
        public void EachProductGetsItsDefaultConfiguration()
        {
            // Adapter and endpoint types are compared as space-joined strings, so order matters
            // and an empty string means no endpoints at all.
            var expected = new Dictionary<string, (string adapters, string endpoints)>
            {
                { "Integrated", ("XPSUSER", "XPS COMMANDER WEBCLIENT") },
                { "ClickOutlook", ("SAMPLEDATA", "") },
                { "CTIConnect", ("SAMPLEDATA", "") },
                { "CbyX", ("SAMPLEDATA", "CBYX") },
            };
            foreach (var product in expected)
            {
                IVDConfig config = Host.FirstStart(product.Key);
                ATGuid vdGuid = SingleVDir(config);
                Assert.Equal(product.Value.adapters, string.Join(" ", Adapters(config, vdGuid).Select(a => a.GetAdapterType())));
                Assert.Equal(product.Value.endpoints, string.Join(" ", Endpoints(config, vdGuid).Select(e => e.GetEndpointType())));
            }
        }

        [Fact]
        public void LyncAndXpsUserDefaultsAreApplied()
        {
            // With the integration flag, the Integrated product gains a LYNC endpoint set to E164
            // numbers, and its single XPSUSER adapter refers to a dial parameter.
            IVDConfig config = Host.FirstStart("Integrated", true);

            ATGuid vdGuid = SingleVDir(config);
            IVDEndpointAdmin lync = Endpoints(config, vdGuid).Single(e => e.GetEndpointType() == "LYNC");
            Assert.Equal(VDPhoneNumberFormat.E164, lync.GetEndpointConfig().PhoneNumberFormat);
            IVDAdapterAdmin xpsUser = Assert.Single(Adapters(config, vdGuid));
            ATGuid dialParamGuid = xpsUser.GetAdapterConfig().DialParamGuid;
            // GetDialParam returns null for an unknown guid, as ServerTests shows, so NotNull
            // proves the dial parameter was created.
            Assert.NotNull(config.GetDialParam(dialParamGuid));
        }
    }
}
