/*
 * Gives one IVDMappingAdminConfig view over the mappings of an adapter or, failing that, an
 * endpoint, identified by a virtual directory guid and an object guid. Init must run first. It
 * asks VDConfig for the adapter's admin config and initializes any adapter the lookup passes to
 * its callback. If that config is not a VDAdapterConfigProxyBase, it falls back to the endpoint
 * admin config. Every interface member then forwards unchanged to the chosen object, which is held
 * in a single field.
 */
using Dir = CALBEREL.Atlas.Directory;
using Loader = CALBEREL.Atlas.Loader;
using Log = CALBEREL.Atlas.Log;
using Mapping = CALBEREL.Atlas.VDir.Mapping;
using VDir = CALBEREL.Atlas.VDir;

namespace CALBEREL.Atlas.VDir
{
    ///<exclude/>
    /// <summary>
    /// Mapping admin of an IVDMapping object.
    /// Wraps the admin configuration of an adapter or, if there is none, of an endpoint.
    /// </summary>
    public class VDMappingAdminConfigWrapper : IVDMappingAdminConfig
    {
        public void Init(ATGuid a_vdGuid, ATGuid a_objectGuid)
        {
            // The callback initializes each non-null adapter it receives. Both branches return
            // true, telling the lookup to continue.
            m_mappingConfig = (VDConfig.Instance as VDConfig).GetAdapterAdminConfig(a_vdGuid, a_objectGuid, ad =>
            {
                if (ad != null)
                {
                    ad.Initialize();
                    return true;//Continue
                }
                return true;//Continue
            }) as Adapter.VDAdapterConfigProxyBase;
            // The fallback applies when the adapter lookup returns null or a type other than
            // VDAdapterConfigProxyBase. If the endpoint lookup also fails, the field stays null.
            if (m_mappingConfig == null)
                m_mappingConfig = (VDConfig.Instance as VDConfig).GetEndpointAdminConfig(a_vdGuid, a_objectGuid) as Endpoint.VDEndpointConfigProxyBase;
        }
        #region IVDMappingAdminConfig Members

        /// <summary>
        /// Each member below passes its arguments straight through. Calling any of them before
        /// Init, or after an Init that found nothing, throws NullReferenceException.
        /// </summary>
        public string[] GetMappingKeys()
        {
            return m_mappingConfig.GetMappingKeys();
        }
        public VDir.Mapping.VDMapping GetCurrentMapping(string a_mappingKey)
        {
            return m_mappingConfig.GetCurrentMapping(a_mappingKey);
        }
        public void SetCurrentMapping(string a_mappingKey, VDir.Mapping.VDMapping a_mapping)
        {
            m_mappingConfig.SetCurrentMapping(a_mappingKey, a_mapping);
        }
        public void VerifyMapping(string a_mappingKey, VDir.Mapping.VDMapping a_mapping)
        {
            m_mappingConfig.VerifyMapping(a_mappingKey, a_mapping);
        }
        public VDir.Mapping.VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return m_mappingConfig.GetDefaultMapping(a_mappingKey);
        }
        public Mapping.IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid)
        {
            return m_mappingConfig.GetSourceColumns(a_mappingKey, a_sid);
        }
        public bool CanCreateNewSourceColumns(string a_mappingKey)
        {
            return m_mappingConfig.CanCreateNewSourceColumns(a_mappingKey);
        }
        public VDir.Mapping.IVDColumn CreateNewSourceColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            return m_mappingConfig.CreateNewSourceColumn(a_mappingKey, a_displayName, a_id);
        }
        public Mapping.IVDColumn[] GetDestinationColumns(string a_mappingKey, string a_sid)
        {
            return m_mappingConfig.GetDestinationColumns(a_mappingKey, a_sid);
        }
        public bool CanCreateNewDestinationColumns(string a_mappingKey)
        {
            return m_mappingConfig.CanCreateNewDestinationColumns(a_mappingKey);
        }
        public VDir.Mapping.IVDColumn CreateNewDestinationColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            return m_mappingConfig.CreateNewDestinationColumn(a_mappingKey, a_displayName, a_id);
        }
        public bool AllowMultiSourceBindings(string a_mappingKey)
        {
            return m_mappingConfig.AllowMultiSourceBindings(a_mappingKey);
        }
        public bool InitializeSourceDataConnection(string a_mappingKey)
        {
            return m_mappingConfig.InitializeSourceDataConnection(a_mappingKey);
        }

        public Mapping.VDRecord GetNextSourceData(string a_mappingKey, string a_sid)
        {
            return m_mappingConfig.GetNextSourceData(a_mappingKey, a_sid);
        }
        public Mapping.VDTransferer GetSourceDataTransferer(string a_mappingKey)
        {
            return m_mappingConfig.GetSourceDataTransferer(a_mappingKey);
        }

        #endregion

        /// <summary>
        /// Set only by Init, and chosen once per Init call.
        /// </summary>
        IVDMappingAdminConfig m_mappingConfig;
    }
}
