using System;
using System.Collections;
using Unity;
using System.Collections.Generic;

namespace CALBEREL.Atlas.VDir.Security {
	/// <summary>
	/// Implementies the Configuration User.
	/// Liefert Informationen über die verfügbaren AccessPathObjects. 
	/// Im Gegensatz zur Konfiguration dürfen hier auch mandantenspez. Informationen geliefert werden.
	/// </summary>
	public class VDConfigUser {
		/// <summary>
		/// Liefert die möglichen Objekte eines AccessPaths, je nach Typ.
		/// Ggfs. kann es mehrere Aufrufe des Objektes geben:
		/// 1. Das Objekt und alle übergeordneten Objekte (wenn im Index vorhanden)
		/// 2. Vollständigen Rest per LDAP-Suche
		/// </summary>
		/// <param name="a_config">Config-Zugriff</param>
		/// <param name="a_pathType">AccessPath-Typ</param>
		/// <param name="a_namePrefix">Leer oder vollständiger Namenspräfix, ohne Suffix</param>
		/// <returns>Liste mit gefundenen DN. Bei PathType==ADPath die gefundenen CMSObjectIDs.</returns>
		public ArrayList GetAccessPathObjects(IVDConfig a_config, AccessPathType a_pathType, string a_namePrefix) {
			ArrayList pathObjectList = new ArrayList();
			// Path types without a case here, including M365 in this overload, fall through and
			// return an empty list.
			switch (a_pathType) {
				case AccessPathType.Endpoint:
					AccessPathSearch endpointAdapterSearch = new AccessPathSearch();
					endpointAdapterSearch.Prefix = a_namePrefix;
					// Endpoint and Atlas searches are limited to the object range. The Well3
					// search below leaves Range at its default.
					endpointAdapterSearch.Range = AccessPath.SearchRange.Object;
					VDEndpointPathObjects.GetEntries(a_config, pathObjectList, endpointAdapterSearch);
					break;
				case AccessPathType.Atlas:
					AccessPathSearch atlasSearch = new AccessPathSearch();
					atlasSearch.Prefix = a_namePrefix;
					atlasSearch.Range = AccessPath.SearchRange.Object;
					VDAtlasPathObjects.GetEntries(pathObjectList, atlasSearch);
					break;
				case AccessPathType.ADPath:
					// AD paths receive the raw prefix rather than an AccessPathSearch.
					VDADPathObjects.GetUsers(pathObjectList, a_namePrefix);
					break;
				case AccessPathType.Well3:
					AccessPathSearch wellknownSearch = new AccessPathSearch();
					wellknownSearch.Prefix = a_namePrefix;
					VDWellknownPathObjects.GetUsers(pathObjectList, wellknownSearch);
					break;
			}
			return pathObjectList;
		}

		/// <summary>
		/// Returns the objects of an access path object.
		/// </summary>
		/// <param name="a_config">Access to config.</param>
		/// <param name="a_basePath">VDAccessPath with prefixes.</param>
		/// <remarks>
		/// The return value depends on type:
		/// - Atlas Path : List of directoryPaths with prefix and search range. 
		/// Can be added to config. Can also be searched in the future, but
		/// BE CAREFUL, that only the exiting paths will be searched!
		/// - AD Path : ADPath-Objector with correct CMSObjectID. Only Object/OneLevel works!
		/// LDAP/Subtree is NOT possible with own search (not implemented).
		/// - Endpoint/Adapter : ArrayList contains DNs of matching objects.
		/// </remarks>
		public ArrayList GetAccessPathObjects(IVDConfig a_config, IVDAccessPath a_basePath) {
			// Missing arguments yield null rather than an empty list, so callers have to handle
			// both results.
			if (a_config == null || a_basePath == null) {
				return null;
			}

			ArrayList pathObjectList = new ArrayList();
			AccessPathType pathType = a_basePath.PathType;
			// Prefix and range come from the path object itself, whereas the overload above builds
			// them from a_namePrefix.
			AccessPathSearch search = a_basePath.Search;
			switch (pathType) {
				case AccessPathType.Endpoint:
					VDEndpointPathObjects.GetEntries(a_config, pathObjectList, search);
					break;
				case AccessPathType.Atlas:
					VDAtlasPathObjects.GetEntries(pathObjectList, search);
					break;
				case AccessPathType.ADPath:
					// The as-casts give null when the path is not of the expected concrete type,
					// and that null is passed on unchanged.
					VDAccessADPath adPath = a_basePath as VDAccessADPath;
					VDADPathObjects.GetEntries(pathObjectList, adPath);
					break;
				case AccessPathType.Well3:
					VDWellknownPathObjects.GetUsers(pathObjectList, search);
					break;
				case AccessPathType.M365:
					VDAccessM365Path m365Path = (a_basePath as VDAccessM365Path);
					VDM365PathObjects.GetEntries(pathObjectList, m365Path);
					break;
			}
			return pathObjectList;
		}
	}
}
