using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Directory;
using CALBEREL.Atlas.Resource;
using Log = CALBEREL.Atlas.Log.ATLog;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// DBDirectoryRoot implements all methods to handle virtual
	/// Directories.
	/// </summary>
	/// <since>3.1.0</since>
	[ATDirectoryClass(DBDefines.ROOT_OBJECT_CLASS)]
	internal class DBDirectoryRoot : ATDirectoryClass
	{
		#region member variables
		/// <summary>
		/// Fixed key of the root entry. Every virtual directory is stored directly below it.
		/// </summary>
		public static ATGuid VDIR_ROOT_GUID = new ATGuid("6F3BA2C6-C3AB-4017-B3AF-33F63856184B");

		/// <summary>
		/// Liste der gefundenen Verzeichnisse
		/// </summary>
		private Dictionary<ATGuid, DBDirectory> m_directories = new Dictionary<ATGuid, DBDirectory>();
		#endregion

		/// <summary>
		/// Reads the root and all its directories at construction, and creates the root entry when
		/// it cannot be read.
		/// </summary>
		public DBDirectoryRoot() :
			base(VDIR_ROOT_GUID)
		{
			CheckAndCreateRootEntry(VDIR_ROOT_GUID);
		}

		/// <summary>
		/// Liest des MetaVerzeichnis und alle Resolver
		/// </summary>
		/// <param name="a_rootGuid"></param>
		private void CheckAndCreateRootEntry(ATGuid a_rootGuid)
		{
			// Any failure of Read leads to an attempt to create the root, not only a missing
			// entry.
			try
			{
				Read(a_rootGuid);
			}
			catch
			{
				Log.Common.LOG_DEBUGHIGH("CALBEREL.Atlas.VDir.DBDirectoryRoot.CheckAndCreateRootEntry", new ATFormatString("VirtualDirectoryRoot entry not found."));
				// get installation context for root
				try
				{
					// Inserted below a fixed parent key. A failure here is only logged, so the
					// constructor does not throw and the root is left without directories.
					Insert(DBDefines.ROOT_RDN, new ATGuid("00000000-0000-0000-0000-000000000202"));
				}
				catch (Exception e)
				{
					Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.DBDirectoryRoot.CheckAndCreateRootEntry", new ATFormatString(VDirSrvResX.Ids_VDRootCouldNotBeCreated(e.ToString())));
				}
			}
		}

		/// <summary>
		///  Lest das Metaverzeichnis und alle Resolver-Attribute
		/// </summary>
		/// <param name="a_guid">Die guid des Objektes</param>
		public override void Read(ATGuid a_guid)
		{
			// Kept outside the try so that a root that cannot be read reaches
			// CheckAndCreateRootEntry as an exception.
			base.Read(a_guid);

			try
			{
				m_directories.Clear();
				foreach (var obj in ATDirectoryServices.GetChildObjects(a_guid, new string[] {}, new[] { DBDefines.VDIR_OBJECT_CLASS }, false))
				{
					// A directory that fails to load is logged and skipped, so one bad entry does
					// not hide the others.
					try
					{
						var dbo = new DBDirectory(obj.ObjectGuid);
						dbo.Read(obj.ObjectGuid);
						m_directories.Add(dbo.Guid, dbo);
					}
					catch (Exception ex)
					{
						Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.DBDirectoryRoot.Read", ex);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Common.LOG_ERROR("CALBEREL.Atlas.VDir.DBDirectoryRoot.Read", ex);
			}
		}

		public ATGuid Guid
		{
			get { return ObjectGuid; }
		}

		#region directory-methodes
		/// <summary>
		/// Erzeugt eine Liste aller Verzeichnisse inklusive der virtuellen Endpoints und Adapter
		/// </summary>
		/// <returns>Liste aller Verzeichnisse inkl. der virtuellen Endpoints und Adapter</returns>
		/// <since>4.0.6</since>
		public List<VDDirectorySerial> GetVDirs()
		{
			var result = new List<VDDirectorySerial>();
			foreach(DBDirectory dir in m_directories.Values)
			{
				var configObj = dir.GetDirectorySerial();
				if (configObj != null)
				{
					result.Add(configObj);
				}
			}
			return result;
		}

		/// <summary>
		/// Erstellt ein neues Vdir und speichert es im Verzeichnis
		/// </summary>
		/// <param name="a_vdConfig">Das umzusetzende Objekt</param>
		/// <since>4.2.2</since>
		public void AddVDir(VDDirectorySerial a_vdConfig)
		{
			if (a_vdConfig == null)
			{
				throw new ArgumentNullException("a_vdConfig");
			}

			if (m_directories.ContainsKey(a_vdConfig.Guid))
			{
				throw new ArgumentException("a_vdConfig.Guid");
			}

			// Directory names are compared case-sensitively, unlike adapter and endpoint names.
			foreach (DBDirectory dir in m_directories.Values)
			{
				if (dir.Name == a_vdConfig.Name)
				{
					throw new VDObjectNameExistsException("Directory", a_vdConfig.Name);
				}
			}

			// Saved before it is cached, so a failed save leaves the cache unchanged.
			DBDirectory result = new DBDirectory(a_vdConfig);
			result.Save(ObjectGuid);
			m_directories.Add(result.Guid, result);
		}

		/// <summary>
		/// Ändert den Namen eines VDirs
		/// </summary>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_newName">Der neue Name</param>
		/// <since>4.2.2</since>
		public void RenameVDir(ATGuid a_vdGuid, string a_newName)
		{
			if (!m_directories.ContainsKey(a_vdGuid))
			{
				throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
			}

			DBDirectory dir = m_directories[a_vdGuid];
			// Without this early return, the loop below would find the directory itself and reject
			// its own name.
			if (dir.Name == a_newName)
			{
				return;
			}

			foreach (DBDirectory dbDir in m_directories.Values)
			{
				if (dbDir.Name == a_newName)
				{
					throw new VDObjectNameExistsException("Directory", a_newName);
				}
			}
			// The name changes in memory before Modify writes it. The key and children stay the
			// same.
			dir.Name = a_newName;
			dir.Modify(false);
		}


		/// <summary>
		/// Löscht ein VDir
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <since>4.2.2</since>
		public void RemoveVDir(ATGuid a_vdGuid)
		{
			if (!m_directories.ContainsKey(a_vdGuid))
			{
				throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
			}
			// Deleted from the directory before the cache entry is removed, so a failed delete
			// keeps the entry.
			m_directories[a_vdGuid].Delete();
			m_directories.Remove(a_vdGuid);
		}

		/// <summary>
		/// Gibt alle konfigurierten IDs aller Verzeichnisse zurück
		/// </summary>
		/// <returns>Liste der IDs aller konfigurierten Verzeichnisse</returns>
		/// <since>4.2.2</since>
		public ATGuidCollection GetVDirGuids()
		{
			var result = new ATGuidCollection();
			foreach (ATGuid key in m_directories.Keys)
			{
				result.Add(key);
			}
			return result;
		}

		/// <summary>
		/// Gibt alle konfigurierten Namen aller Verzeichnisse zurück
		/// </summary>
		/// <returns>Liste der Namen aller konfigurierten Verzeichnisse</returns>
		/// <since>4.2.2</since>
		public System.Collections.Specialized.StringCollection GetVDirNames()
		{
			var result = new System.Collections.Specialized.StringCollection();
			foreach (DBDirectory dir in m_directories.Values)
			{
				result.Add(dir.Name);
			}
			return result;
		}

		/// <summary>
		/// Gibt die ID eines VDir anhand des Namens zurück
		/// </summary>
		/// <param name="a_name">Der Name der abgefragt werden soll</param>
		/// <since>4.2.2</since>
		public ATGuid GetVDirGuid(string a_name)
		{
			// Returns the first match in dictionary order, or the empty Guid when none matches; it
			// never throws.
			foreach (DBDirectory dir in m_directories.Values)
			{
				if (dir.Name == a_name)
				{
					return dir.Guid;
				}
			}
			return ATGuid.EmptyGuid();
		}

		/// <summary>
		/// Gibt den Namen eines VDirs anhand der ID zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <since>4.2.2</since>
		public string GetVDirName(ATGuid a_vdGuid)
		{
			if (!m_directories.ContainsKey(a_vdGuid))
			{
				throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
			}

			return m_directories[a_vdGuid].Name;
		}

        /// <summary>
        /// Gibt die M365 App-Konfiguration eines VDirs anhand der ID zurück
        /// </summary>
        /// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
        /// <param name="a_vdGuid">Die ID des VDirs</param>
        /// <returns>Die M365 App-Konfiguration des VDirs</returns>
        public VDM365AppConfig GetVDirM365Config(ATGuid a_vdGuid)
        {
            if (!m_directories.ContainsKey(a_vdGuid))
            {
                throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
            }

            // Derived from a fresh serial of the stored configuration on each call.
            return m_directories[a_vdGuid].GetDirectorySerial().GetM365Config();
        }

        /// <summary>
        /// Setzt die M365 App-Konfiguration eines VDirs anhand der ID
        /// </summary>
        /// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
        /// <param name="a_vdGuid">Die ID des VDirs</param>
        /// <param name="a_appConfig">Die neue M365 App-Konfiguration</param>
        public void SetVDirM365Config(ATGuid a_vdGuid, VDM365AppConfig a_appConfig)
        {
            if (!m_directories.ContainsKey(a_vdGuid))
            {
                throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
            }

            // The configuration round-trips through a serial so the M365 settings are written into
            // the configuration collection. Only that collection is then copied back and
            // persisted.
            DBDirectory dir = m_directories[a_vdGuid];
            VDDirectorySerial serial = dir.GetDirectorySerial();
            serial.SetM365Config(a_appConfig);
            dir.CopyConfigFrom(serial);
            dir.Modify(false);
        }

        /// <summary>
        /// Gibt dder Zugriff auf das Verzeichnis anhand der ID zurück
        /// </summary>
        /// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
        /// <param name="a_vdGuid">Die ID des VDirs</param>
        /// <since>4.5</since>
        public DBDirectory GetDirectory(ATGuid a_vdGuid)
		{
			// Hands out the cached object itself. Callers change it directly, so DBServices wraps
			// every such call in its lock.
			if (!m_directories.ContainsKey(a_vdGuid))
			{
				throw new VDObjectNotFoundException("Virtual Directory", a_vdGuid);
			}
			return m_directories[a_vdGuid];
		}
		#endregion
	}
}
