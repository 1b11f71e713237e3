namespace CALBEREL.Atlas.VDir {
	/// <summary>
	/// Contains definitions of the LDAP directory and internal names 
	/// such as the attribute name for configuration data or the object 
	/// class. These are not intended to be changed.
	/// </summary>
	static class DBDefines {
		/* Stammobjekt und Objektklasse der Verzeichnisstruktur*/

		/// <summary>Root class name.</summary>
		public const string ROOT_OBJECT_CLASS = "calberelAtlasVDirRoot";
		/// <summary>RDN of the root object.</summary>
		public const string ROOT_RDN = "cn=VDir";

		/// <summary>Directory class name.</summary>
		public const string VDIR_OBJECT_CLASS = "calberelAtlasVDirDirectory";
		/// <summary>RDN of the root object for VDir config.</summary>
		public const string VDIR_RDN = "cn=Directory";

		/// <summary>Name of attribute.</summary>
		public const string VDIR_NAME = "calberelAtlasVDirDirectory_name";
		/// <summary>Name of attribute.</summary>
		public const string VDIR_CONFIG = "calberelAtlasVDirDirectory_config";

		/* Definitionen für die Adapter*/

		/// <summary>Adapter class name.</summary>
		public const string ADAPTER_OBJECT_CLASS = "calberelAtlasVDirAdapter";
		/// <summary>RDN of the root object for adapter.</summary>
		public const string ADAPTER_RDN = "cn=Adapter";

		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_NAME = "calberelAtlasVDirAdapter_name";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_DISPLAYNAME = "calberelAtlasVDirAdapter_displayname";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_DESCRIPTION = "calberelAtlasVDirAdapter_description";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_TYPE = "calberelAtlasVDirAdapter_type";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_SERIAL = "calberelAtlasVDirAdapter_serial";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_CONFIG = "calberelAtlasVDirAdapter_config";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_ACL = "calberelAtlasVDirAdapter_acl";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_DIALPARAM = "calberelAtlasVDirAdapter_dialparam";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_AUTOSTART = "calberelAtlasVDirAdapter_autostart";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_MAPPING = "calberelAtlasVDirAdapter_mapping";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_CACHE = "calberelAtlasVDirAdapter_cache";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_CLASSIFICATION = "calberelAtlasVDirAdapter_classification";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_PRIORITY = "calberelAtlasVDirAdapter_priority";
		/// <summary>Name of attribute.</summary>
		public const string ADAPTER_USEFUZZYSEARCH = "calberelAtlasVDirAdapter_usefuzzysearch";

		
		/* Definitionen für die Endpunkte (Endpoint) */
		/// <summary>Endpoint class name.</summary>
		public const string ENDPOINT_OBJECT_CLASS = "calberelAtlasVDirEndpoint";
		/// <summary>RDN of the root object for endpoints.</summary>
		public const string ENDPOINT_RDN = "cn=Endpoint";

		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_NAME = "calberelAtlasVDirEndpoint_name";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_DESCRIPTION = "calberelAtlasVDirEndpoint_description";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_TYPE = "calberelAtlasVDirEndpoint_type";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_SERIAL = "calberelAtlasVDirEndpoint_serial";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_CONFIG = "calberelAtlasVDirEndpoint_config";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_DIALPARAM = "calberelAtlasVDirEndpoint_dialparam";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_PHONENUMBERFORMAT = "calberelAtlasVDirEndpoint_phoneNumberFormat";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_AUTOSTART = "calberelAtlasVDirEndpoint_autostart";
		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_MAPPING = "calberelAtlasVDirEndpoint_mapping";

		/* Defintionen für sizelimit */

		/// <summary>Name of attribute.</summary>
		public const string ENDPOINT_SIZE_LIMIT = "calberelAtlasVDirEndpoint_sizelimit";
	}
}
