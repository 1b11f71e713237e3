/*
 * Base of the adapter and endpoint configuration proxies. Each mapping admin call is passed
 * unchanged, with its arguments and results, to the configuration the subclass returns from
 * MappingAdmin. No state is kept here, so results, exceptions and any call order the engine needs
 * come from the engine itself.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// Base of the configuration proxies: forwards the mapping admin to the engine's configuration.
    /// </summary>
    public abstract class VDMappingConfigProxyBase : IVDMappingAdminConfig
    {
        /// <summary>
        /// Read on every call, so a subclass that reassigns its configuration redirects all later
        /// mapping calls; a null result makes each call throw NullReferenceException.
        /// </summary>
        protected abstract IVDMappingAdminConfig MappingAdmin { get; }

        #region IVDMappingAdminConfig Members

        public string[] GetMappingKeys()
        {
            return MappingAdmin.GetMappingKeys();
        }

        public VDMapping GetCurrentMapping(string a_mappingKey)
        {
            return MappingAdmin.GetCurrentMapping(a_mappingKey);
        }

        public void SetCurrentMapping(string a_mappingKey, VDMapping a_mapping)
        {
            MappingAdmin.SetCurrentMapping(a_mappingKey, a_mapping);
        }

        public void VerifyMapping(string a_mappingKey, VDMapping a_mapping)
        {
            MappingAdmin.VerifyMapping(a_mappingKey, a_mapping);
        }

        public VDMapping GetDefaultMapping(string a_mappingKey)
        {
            return MappingAdmin.GetDefaultMapping(a_mappingKey);
        }

        public IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid)
        {
            return MappingAdmin.GetSourceColumns(a_mappingKey, a_sid);
        }

        public bool CanCreateNewSourceColumns(string a_mappingKey)
        {
            return MappingAdmin.CanCreateNewSourceColumns(a_mappingKey);
        }

        public IVDColumn CreateNewSourceColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            return MappingAdmin.CreateNewSourceColumn(a_mappingKey, a_displayName, a_id);
        }

        public IVDColumn[] GetDestinationColumns(string a_mappingKey, string a_sid)
        {
            return MappingAdmin.GetDestinationColumns(a_mappingKey, a_sid);
        }

        public bool CanCreateNewDestinationColumns(string a_mappingKey)
        {
            return MappingAdmin.CanCreateNewDestinationColumns(a_mappingKey);
        }

        public IVDColumn CreateNewDestinationColumn(string a_mappingKey, string a_displayName, string a_id)
        {
            return MappingAdmin.CreateNewDestinationColumn(a_mappingKey, a_displayName, a_id);
        }

        public bool AllowMultiSourceBindings(string a_mappingKey)
        {
            return MappingAdmin.AllowMultiSourceBindings(a_mappingKey);
        }

        /// <summary>
        /// Connection set-up and record reads are passed through as they are; this class does not
        /// track whether a connection was initialised before GetNextSourceData is called.
        /// </summary>
        public bool InitializeSourceDataConnection(string a_mappingKey)
        {
            return MappingAdmin.InitializeSourceDataConnection(a_mappingKey);
        }

        public VDRecord GetNextSourceData(string a_mappingKey, string a_sid)
        {
            return MappingAdmin.GetNextSourceData(a_mappingKey, a_sid);
        }

        public VDTransferer GetSourceDataTransferer(string a_mappingKey)
        {
            return MappingAdmin.GetSourceDataTransferer(a_mappingKey);
        }

        #endregion
    }
}
