/*
 * Declares the contracts of the virtual directory module. IVDConfig is the admin side and
 * addresses VDirs, adapters and endpoints by Guid. IVDEngine is the engine it drives, which takes
 * and returns serialized configurations and engine objects instead. IVDProxyFactory builds proxies
 * from a type string, and IVDRegisterObjectService fills a server and a client Unity container.
 * The remaining interfaces cover logging settings, field mappings and queries through a named
 * endpoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Query;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Config.M365;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;
using Unity;

namespace CALBEREL.Atlas.VDir
{
    /// <summary>
    /// The configuration of the virtual directory, as admin callers reach it.
    /// </summary>
    public interface IVDConfig
    {
        #region IVDConfig Members

        void Init();
        int GetInterfaceVersion();
        /// <summary>
        /// These three match, by type, the arguments of IVDEngine.BeginConfiguration. On the engine
        /// side, the mode and the count can later be changed one at a time through SetLicenseMode
        /// and SetMaxAdapterCount.
        /// </summary>
        ATProductCALBEREL Product { get; }
        VDLicensedMode LicensedMode { get; }
        int MaxAdapterCount { get; }
        ATGuid AddVDir(string name);
        void RenameVDir(ATGuid a_vdGuid, string a_newName);
        void RemoveVDir(ATGuid a_vdGuid);
        ATGuidCollection GetVDirGuids();
        StringCollection GetVDirNames();
        ATGuid GetVDirGuid(string name);
        string GetVDirName(ATGuid vdirId);
        VDConfigSchema GetVDirSchema(ATGuid a_vdGuid);
        /// <summary>
        /// These cloud and license methods have engine counterparts with identical result types, so
        /// a VDResult can be handed through unchanged. ReportVDirInfo is the exception, as its
        /// engine form also takes a version and a product.
        /// </summary>
        VDResult<string, VDResultError> TryRegisterTenant(string accessToken, string companyName, string companyAddress, string adminName, string adminEmail);
        VDResult<string, VDResultError> TryUnregisterTenant(string accessToken);
        VDResult<VDTenantRegistrationState> GetRegistrationState();
        VDResult<VDCloudLicenseInfo> GetCloudLicenseInfo(bool forceRefresh);
        VDResult<string, VDResultError> GetCloudConnectionState();
        VDM365AppConfig GetVDirM365Config(ATGuid a_vdGuid);
        void SetVDirM365Config(ATGuid a_vdGuid, VDM365AppConfig a_appConfig);
        ATOperationResult<VDM365AppPermissions> GetM365AppPermissions(VDM365AppConfig a_appConfig);
        VDResult<string, VDResultError> GetVDirLicenseUrl();
        void ReportVDirInfo();
        bool MayReadVDir { get; }
        bool MayCreateVDir { get; }
        bool MayModifyVDir { get; }
        bool MayDeleteVDir { get; }

        /// <summary>
        /// This side takes just the type and hands back a Guid. SaveAdapter and the other adapter
        /// calls then name the adapter by the same pair of VDir and adapter Guids.
        /// </summary>
        ATGuid CreateAdapter(ATGuid a_vdGuid, string a_type);
        void SaveAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void RemoveAdapter(ATGuid a_vdGuid, ATGuid adapterGuid);
        /// <summary>
        /// Returns the admin view, whereas IVDEngine.GetAdapter with the same two Guids returns the
        /// engine's IVDAdapter.
        /// </summary>
        IVDAdapterAdmin GetAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        ATGuidCollection GetAdapterGuids(ATGuid a_vdGuid);
        ArrayList GetAdapterTypes();
        bool MayReadAdapter { get; }
        bool MayCreateAdapter { get; }
        bool MayModifyAdapter { get; }
        bool MayDeleteAdapter { get; }
        ArrayList GetAdapterLicenseInfos();
        void ActivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void DeactivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        /// <summary>
        /// Returns only the Guid of the imported adapter, whereas the engine's ImportAdapterConfig
        /// with the same arguments returns an IVDAdapterConfig.
        /// </summary>
        ATGuid ImportAdapterConfig(ATGuid a_vdGuid, string a_configXml);
        void UpdateAdapterIndex(ATGuid a_vdGuid, ATGuid a_adapterGuid);

        ATGuid CreateEndpoint(ATGuid a_vdGuid, string a_type);
        void SaveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        void RemoveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        IVDEndpointAdmin GetEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        ATGuidCollection GetEndpointGuids(ATGuid a_vdGuid);
        ArrayList GetEndpointTypes();
        bool MayReadEndpoint { get; }
        bool MayCreateEndpoint { get; }
        bool MayModifyEndpoint { get; }
        bool MayDeleteEndpoint { get; }
        ArrayList GetEndpointLicenseInfos();
        void ActivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        void DeactivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        ATGuid ImportEndpointConfig(ATGuid a_vdGuid, string a_configXml);

        #endregion

        #region IATTConfig Members

        ATTDialParamObjectSerial GetNewDialParam();
        /// <summary>
        /// Because the parameter is ref, the implementation can assign a different
        /// ATTDialParamObjectSerial back to the caller's variable. Callers should read the variable
        /// again after the call rather than keep an older reference.
        /// </summary>
        void ModifyDialParam(ref ATTDialParamObjectSerial a_dialParam);
        void CreateDialParam(ref ATTDialParamObjectSerial a_dialParam);
        void RemoveDialParam(ATGuid a_dialParamGuid);
        ATTDialParamObjectSerial GetDialParam(ATGuid a_dialParamGuid);
        ArrayList GetAllDialParams();

        #endregion

        #region IATTLicense Members

        void AddLicensePackage(string a_fileName, string a_licenseString);
        void RemoveLicensePackage(string a_licenseNumber);
        ArrayList GetInstalledLicensePackages();
        VDLicensePackageCbyX GetInstalledLicensePackageCbyX();
        string GetHardwareId();
        ArrayList GetProductLicensesInfoList();
        Dictionary<ATGuid, Dictionary<string, VDLicenseWarning>> GetLicenseWarning();
        VDAppLinkConfigInfo GetAppLinkConfigInfo();
        VDLicensedMode CheckLicensedMode();
        bool VDirEngineRestarted { get; }
        bool VDirEngineActivated { get; }

        #endregion

        #region IVDConfigUser Members

        /// <summary>
        /// Takes an access path as the base and returns an untyped ArrayList, so callers cast each
        /// element.
        /// </summary>
        ArrayList GetAccessPathObjects(IVDAccessPath a_basePath);
        VDWebHelpInfo GetWebHelpInfo();
        bool IsMapiEnabled();

        #endregion
    }

    /// <summary>
    /// Logging settings of the virtual directory.
    /// </summary>
    public interface IVDLoggingServices
    {
        /// <summary>
        /// Categories travel as a non-generic Hashtable, so keys and values are object and need
        /// casting on both get and set.
        /// </summary>
        Hashtable GetLoggingCategories();
        void SetLoggingCategories(Hashtable a_loggingCategories);
        bool IsLoggingEnabled();
        void EnableLogging(bool a_enable);
    }

    /// <summary>
    /// Admin access to the field mappings of an adapter or endpoint configuration.
    /// </summary>
    public interface IVDMappingAdminConfig
    {
        /// <summary>
        /// Every other member takes one of the keys returned here as a_mappingKey.
        /// </summary>
        string[] GetMappingKeys();
        VDMapping GetCurrentMapping(string a_mappingKey);
        void SetCurrentMapping(string a_mappingKey, VDMapping a_mapping);
        void VerifyMapping(string a_mappingKey, VDMapping a_mapping);
        VDMapping GetDefaultMapping(string a_mappingKey);
        IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid);
        bool CanCreateNewSourceColumns(string a_mappingKey);
        IVDColumn CreateNewSourceColumn(string a_mappingKey, string a_displayName, string a_id);
        IVDColumn[] GetDestinationColumns(string a_mappingKey, string a_sid);
        bool CanCreateNewDestinationColumns(string a_mappingKey);
        IVDColumn CreateNewDestinationColumn(string a_mappingKey, string a_displayName, string a_id);
        bool AllowMultiSourceBindings(string a_mappingKey);
        bool InitializeSourceDataConnection(string a_mappingKey);
        VDRecord GetNextSourceData(string a_mappingKey, string a_sid);
        /// <summary>
        /// The returned VDTransferer builds each destination value entry by entry. If Source is
        /// null, it uses the entry's constant Value. Otherwise it takes the source record's value
        /// for that column, or null when the record lacks it. Example: entries {Key "tel", Source
        /// "phone"} and {Key "co", Value "X"} turn {phone: "1"} into {tel: "1", co: "X"}.
        /// </summary>
        VDTransferer GetSourceDataTransferer(string a_mappingKey);
    }

    /// <summary>
    /// Queries through an endpoint of the engine.
    /// </summary>
    public interface IVDEndpointXPS
    {
        /// <summary>
        /// The two overloads differ only in the out type, a DataTable or a list of VDRecord. As out
        /// parameters, both are assigned whenever the method returns normally.
        /// </summary>
        int SyncQuery(string a_endpointName, ATQuery a_query, out DataTable a_table);
        int SyncQuery(string a_endpointName, ATQuery a_query, out List<VDRecord> a_results);
        ArrayList GetAvailableAdapterNames(string a_endpointName, ATQuery a_query);
        /// <summary>
        /// SortedList keeps keys unique and sorted under the default string comparer, so entries
        /// come back ordered by key.
        /// </summary>
        SortedList<string, Tuple<string, string>> GetAvailableAdapterInfos(string a_endpointName, ATQuery a_query);
        /// <summary>
        /// a_isActive is assigned on every normal return, including when the bool result is false.
        /// </summary>
        bool TryIsActive(string a_endpointName, out bool a_isActive);
    }

    /// <summary>
    /// Creates the proxies of the engine's objects by the proxy type they report.
    /// </summary>
    public interface IVDProxyFactory
    {
        /// <summary>
        /// There is one method per engine object kind: adapter, adapter configuration, endpoint and
        /// endpoint configuration. The adapter and endpoint interfaces expose type strings of this
        /// kind through GetProxyType.
        /// </summary>
        VDAdapterProxyBase CreateAdapterProxy(string a_type);
        VDAdapterConfigProxyBase CreateAdapterConfigProxy(string a_type);
        VDEndpointProxyBase CreateEndpointProxy(string a_type);
        VDEndpointConfigProxyBase CreateEndpointConfigProxy(string a_type);
    }

    /// <summary>
    /// Registers the objects of the process mode in the object factory's containers.
    /// </summary>
    public interface IVDRegisterObjectService
    {
        /// <summary>
        /// Init takes the concrete VDConfig rather than IVDConfig. Register receives the server
        /// container first and the client container second.
        /// </summary>
        void Init(VDConfig a_config);
        void Register(IUnityContainer a_serverContainer, IUnityContainer a_clientContainer);
    }

    /// <summary>
    /// Values are implicit, 0 to 2, so default(VDEngineState) is VDES_Stopped.
    /// </summary>
    public enum VDEngineState
    {
        VDES_Stopped,
        VDES_Configuring,
        VDES_Activated
    }

    /// <summary>
    /// The VDir engine, as the configuration drives it.
    /// </summary>
    public interface IVDEngine
    {
        VDEngineState State { get; }
        bool IsShutdown { get; }
        void BeginConfiguration(ATProductCALBEREL a_product, VDLicensedMode a_licensedMode, int a_maxAdapterCount);
        void Activate();
        void BeginShutdown();
        void SetLicenseMode(VDLicensedMode a_licensedMode);
        void SetMaxAdapterCount(int a_maxAdapterCount);
        void SetLicenseInfo(VDLicenseInfo a_licenseInfo);
        void AddVDir(VDDirectorySerial a_vdir);
        void RenameVDir(ATGuid a_vdGuid, string a_newName);
        void RemoveVDir(ATGuid a_vdGuid);
        VDConfigSchema GetVDirSchema(ATGuid a_vdGuid);
        VDResult<string, VDResultError> TryRegisterTenant(string a_accessToken, string a_companyName, string a_companyAddress, string a_adminName, string a_adminEmail);
        VDResult<string, VDResultError> TryUnregisterTenant(string a_accessToken);
        VDResult<VDTenantRegistrationState> GetRegistrationState();
        VDResult<VDCloudLicenseInfo> GetCloudLicenseInfo(bool a_forceRefresh);
        VDResult<string, VDResultError> GetCloudConnectionState();
        ATOperationResult<VDM365AppPermissions> GetM365AppPermissions(VDM365AppConfig a_appConfig);
        VDResult<string, VDResultError> GetVDirLicenseUrl();
        void ReportVDirInfo(string a_version, ATProductCALBEREL a_product);
        /// <summary>
        /// Creation comes in two forms. CreateAdapterConfig turns a type string into an
        /// IVDAdapterConfig, whose GetConfiguration yields a VDAdapterSerial. CreateAdapter takes
        /// such a VDAdapterSerial and returns the IVDAdapter.
        /// </summary>
        IVDAdapterConfig CreateAdapterConfig(ATGuid a_vdGuid, string a_type);
        IVDAdapter CreateAdapter(ATGuid a_vdGuid, VDAdapterSerial a_adapter);
        IVDAdapter GetAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void RemoveAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void ActivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void DeactivateAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        void UpdateAdapterIndex(ATGuid a_vdGuid, ATGuid a_adapterGuid);
        IVDAdapterConfig ImportAdapterConfig(ATGuid a_vdGuid, string a_configXml);
        /// <summary>
        /// Unlike IVDConfig.GetAdapterTypes, this takes a log to write to.
        /// </summary>
        ArrayList GetAdapterTypesEx(IATLog a_log);
        IVDEndpointConfig CreateEndpointConfig(ATGuid a_vdGuid, string a_type);
        IVDEndpoint CreateEndpoint(ATGuid a_vdGuid, VDEndpointSerial a_endpoint);
        IVDEndpoint GetEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        void RemoveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        void ActivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        void DeactivateEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid);
        IVDEndpointConfig ImportEndpointConfig(ATGuid a_vdGuid, string a_configXml);
        ArrayList GetEndpointTypes();
        Dictionary<ATGuid, Dictionary<string, VDLicenseWarning>> GetLicenseWarning();
        IEnumerable<string> GetConfiguredDbApplicationIds(ATGuid a_vdGuid);
        IEnumerable<string> GetDefaultDbApplicationIds(ATGuid a_vdGuid);
    }
}
