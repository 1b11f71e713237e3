/*
 * Tests endpoint administration through the VDir configuration service, starting each test from
 * Host.FirstStart so the default VDir and its single endpoint exist. Changes go into an edit
 * wrapper resolved from the container and reach storage only through SaveEndpoint. They are then
 * read back through a separate admin wrapper, the stored serial or a restart. The tests cover the
 * full lifecycle (create, save, modify, deactivate, import, remove), the per-VDir name rule, and
 * how an unlicensed module treats endpoint mappings.
 */
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace VDir.Tests
{
    public class EndpointTests
    {
        /// <summary>
        /// Resolves the admin config from the container and binds it to one VDir and endpoint with
        /// Init, which the tests call on the concrete wrapper type. A change made through a fresh
        /// wrapper is still saved by a later SaveEndpoint, as the step that sets SizeLimit to 30
        /// shows.
        /// </summary>
        private static VDEndpointAdminConfigWrapper Edit(ATGuid a_vdGuid, ATGuid a_endpointGuid)
        {
            var edit = (VDEndpointAdminConfigWrapper)Host.Resolve<IVDEndpointAdminConfig>();
            edit.Init(a_vdGuid, a_endpointGuid);
            return edit;
        }

        [Fact]
        public void EndpointLifecycle()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.AddVDir("Endpoints");
            Assert.Contains(config.GetEndpointTypes().Cast<VDEndpointDescription>(), d => d.Type == "COMMANDER");
            Assert.All(config.GetEndpointLicenseInfos().Cast<VDEndpointLicenseInfo>(), i => Assert.True(i.IsLicensed));
            // The dial parameter is only requested here, never stored through CreateDialParam; its
            // Guid is carried into the endpoint and compared when the saved config is read back.
            ATGuid dialParam = config.GetNewDialParam().Guid;

            ATGuid guid = config.CreateEndpoint(vd, "COMMANDER");
            VDEndpointAdminConfigWrapper edit = Edit(vd, guid);
            // A freshly created endpoint stays in the New config state until it is saved.
            Assert.Equal((VDEndpointConfigState.New, "COMMANDER"), (edit.State, edit.EndpointType));
            edit.Name = "Clients";
            edit.Description = "Client access";
            edit.DialParamGuid = dialParam;
            edit.PhoneNumberFormat = VDPhoneNumberFormat.E164;
            edit.SizeLimit = 20;
            // SaveEndpoint commits the pending edits; the admin wrapper below sees only saved
            // values and reports the endpoint Running with no config errors.
            config.SaveEndpoint(vd, guid);

            var admin = (VDEndpointAdminWrapper)Host.Resolve<IVDEndpointAdmin>();
            admin.Init(vd, guid);
            Assert.Equal(("Clients", "COMMANDER", VDEndpointState.Running, VDEndpointConfigErrorFlags.None), (admin.Name, admin.GetEndpointType(), admin.State, admin.ConfigErrorFlags));
            Assert.Null(admin.GetLastError());

            // The change is made through a new wrapper and still reaches storage on save, and
            // saving must keep the earlier phone number format and dial parameter unchanged.
            Edit(vd, guid).SizeLimit = 30;
            config.SaveEndpoint(vd, guid);
            IVDEndpointAdminConfig saved = config.GetEndpoint(vd, guid).GetEndpointConfig();
            Assert.Equal((30, VDPhoneNumberFormat.E164, dialParam), (saved.SizeLimit, saved.PhoneNumberFormat, saved.DialParamGuid));
            Assert.Single(Host.Guids(config.GetEndpointGuids(vd)));

            // The admin wrapper bound earlier reflects the state change without a new Init, so its
            // State is read at each access.
            config.DeactivateEndpoint(vd, guid);
            Assert.Equal(VDEndpointState.Stopped, admin.State);
            config.ActivateEndpoint(vd, guid);
            Assert.Equal(VDEndpointState.Running, admin.State);

            // Importing the exported XML of an existing endpoint yields a new guid. The name clash
            // with "Clients" is resolved by appending " (2)", and settings such as SizeLimit 30
            // carry over. The import stays pending until SaveEndpoint, after which the VDir holds
            // two endpoints.
            ATGuid imported = config.ImportEndpointConfig(vd, admin.GetEndpointConfigXml());
            Assert.Equal(("Clients (2)", 30), (Edit(vd, imported).Name, Edit(vd, imported).SizeLimit));
            config.SaveEndpoint(vd, imported);
            Assert.Equal(2, Host.Guids(config.GetEndpointGuids(vd)).Count);

            // Removing the original leaves exactly the imported endpoint.
            config.RemoveEndpoint(vd, guid);
            Assert.Equal(new[] { imported }, Host.Guids(config.GetEndpointGuids(vd)));
        }

        [Fact]
        public void AnEndpointNameIsUsedOnlyOncePerVDir()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            ATGuid guid = config.CreateEndpoint(vd, "COMMANDER");
            Edit(vd, guid).Name = "applink";

            // "applink" differs only in case from the default endpoint AppLink, so the name check
            // ignores case. The clash surfaces at save time inside VDGeneralException, which
            // Host.Inner unwraps.
            Assert.IsType<VDObjectNameExistsException>(Host.Inner(() => config.SaveEndpoint(vd, guid)));
            // An unknown endpoint type gives an empty guid instead of an exception.
            Assert.True(config.CreateEndpoint(vd, "NO_SUCH_TYPE").IsEmptyGuid);
        }

        [Fact]
        public void UnlicensedModeStoresNoEndpointMappingAndStartsWithTheDefault()
        {
            IVDConfig config = Host.FirstStart();
            ATGuid vd = config.GetVDirGuid("VDir");
            // The default VDir has one endpoint, AppLink, so index 0 selects it.
            ATGuid appLink = Host.Guids(config.GetEndpointGuids(vd))[0];
            var mappingAdmin = (VDMappingAdminConfigWrapper)Host.Resolve<IVDMappingAdminConfig>();
            mappingAdmin.Init(vd, appLink);
            VDMapping mapping = mappingAdmin.GetCurrentMapping("Contact");
            mapping.TryGetMappingEntry("phoneBusiness", out VDMappingEntry entry);
            // The entry is changed on the fetched mapping, which is then handed back with
            // SetCurrentMapping before the save.
            entry.Source = "phoneMobile";
            mappingAdmin.SetCurrentMapping("Contact", mapping);
            config.SaveEndpoint(vd, appLink);

            // Reads the stored serial directly from the database layer, bypassing the config
            // service, to show that the saved mapping still holds the default source phoneBusiness
            // in unlicensed mode.
            VDEndpointSerial stored = new DBDirectoryRoot().GetDirectory(vd).GetEndpoint(appLink);
            stored.Mapping["Contact"].TryGetMappingEntry("phoneBusiness", out VDMappingEntry storedEntry);
            Assert.Equal("phoneBusiness", storedEntry.Source);
            // After the restart the live config is rebuilt from storage, so it also shows the
            // default source and not the phoneMobile edit.
            Host.Restart();
            var live = (IVDMappingAdminConfig)config.GetEndpoint(vd, appLink).GetEndpointConfig();
            live.GetCurrentMapping("Contact").TryGetMappingEntry("phoneBusiness", out VDMappingEntry liveEntry);
            Assert.Equal("phoneBusiness", liveEntry.Source);
        }
    }
}
