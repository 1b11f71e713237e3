using System.Collections;

using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;
using Unity;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Registers the server's objects in the object factory's containers.
    /// </summary>
    public class VDRegisterObjectService : IVDRegisterObjectService
    {
        private VDConfig m_config;

        public void Init(VDConfig a_config)
        {
            m_config = a_config;
        }

        public void Register(IUnityContainer a_serverContainer, IUnityContainer a_clientContainer)
        {
            a_serverContainer.RegisterInstance<VDConfig>(m_config);
            a_serverContainer.RegisterInstance<IVDEndpointXPS>(VDEndpointXPSMediatorProxy.Instance);
            a_clientContainer.RegisterInstance<IVDEndpointXPS>(VDEndpointXPSMediatorProxy.Instance);
        }
    }

    /// <summary>
    /// Default configuration of the XPhone Server users adapter.
    /// </summary>
    public class VDAdapterServices : IVDAdapterServices
    {
        /// <summary>
        /// The adapter dials with the server's dial parameters: the first ones stored, created if there are none.
        /// </summary>
        public void SetXpsUserDefaultConfig(IVDAdapterConfig a_adapterConfig)
        {
            IATTDialParamManager manager = new ATTConfigManager(true).DialParamManager;
            ArrayList dialParams = manager.Query(ATTDialParamQueryParam.None, string.Empty);
            ATTDialParamObjectSerial dialParam = dialParams.Count > 0 ? (ATTDialParamObjectSerial)dialParams[0] : null;
            if (dialParam == null)
            {
                dialParam = manager.GetNew();
                dialParam.Name = "XPhone Server";
                manager.Create(ref dialParam);
            }
            ((IVDAdapterAdminConfig)a_adapterConfig).DialParamGuid = dialParam.Guid;
        }
    }

    /// <summary>
    /// Default configuration of the Lync endpoint.
    /// </summary>
    public class VDEndpointServices : IVDEndpointServices
    {
        /// <summary>
        /// Lync dials numbers in E.164 format.
        /// </summary>
        public void SetLyncDefaultConfig(IVDEndpointConfig a_endpointConfig)
        {
            ((IVDEndpointAdminConfig)a_endpointConfig).PhoneNumberFormat = VDPhoneNumberFormat.E164;
        }
    }
}
