using System.Threading;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Endpoint;

namespace CALBEREL.Atlas.VDir
{
	/// <summary>
	/// This class is responsible implements the database services 
	/// needed by the VDir-Module.
	/// </summary>
	/// <since>3.1.0</since>
	internal class DBServices
	{
		#region member variables
		/// <summary>
		/// Timeout in milliseconds for both reader and writer locks. When it elapses,
		/// ReaderWriterLock throws an ApplicationException and the call fails without touching the
		/// directory tree.
		/// </summary>
		private const int DefaultLockTimeout = 3000;

		/// <summary>
		/// lock to synchronize calls to the directory
		/// </summary>
		private ReaderWriterLock m_rwLock = new ReaderWriterLock();

		/// <summary>
		/// Created together with the service, so constructing DBServices reads the whole tree and
		/// may create the root entry. Nothing in this class reads it again. The cache reflects the
		/// directory as read then, plus changes made through this instance.
		/// </summary>
		private DBDirectoryRoot m_root = new DBDirectoryRoot();
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public DBServices() { }

		#region global Read-methods
		/// <summary>
		/// Erzeugt eine Liste aller Verzeichnisse inklusive der virtuellen Endpoints und Adapter
		/// </summary>
		/// <returns>Liste aller Verzeichnisse inkl. der virtuellen Endpoints und Adapter</returns>
		/// <since>4.0.6</since>
		public System.Collections.Generic.List<VDDirectorySerial> GetVDirs()
		{
			// Acquired before the try so the finally block only releases a lock that is actually
			// held; releasing an unheld lock throws.
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				// The list is built under the lock, but the caller uses its objects after the lock
				// is released.
				return m_root.GetVDirs();
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region Directory-methods
		/// <summary>
		/// Erstellt ein neues VDir
		/// </summary>
		/// <param name="a_vdSerial">Das umzusetzende Objekt</param>
		/// <since>4.2.2</since>
		public void AddVDir(VDDirectorySerial a_vdSerial)
		{
			// Writers are exclusive. No reader sees the tree while a directory is being added, and
			// the name check and insert happen as one step.
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.AddVDir(a_vdSerial);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Ändert den Namen eines VDirs
		/// </summary>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_newName">Der neue Name</param>
		/// <since>4.2.2</since>
		public void RenameVDir(ATGuid a_vdGuid, string a_newName)
		{
			// The duplicate-name check and the rename run under the same writer lock, so two
			// concurrent renames cannot both claim one name.
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.RenameVDir(a_vdGuid, a_newName);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Löscht ein VDir
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <since>4.2.2</since>
		public void RemoveVDir(ATGuid a_vdGuid)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.RemoveVDir(a_vdGuid);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Gibt alle konfigurierten IDs aller Verzeichnisse zurück
		/// </summary>
		/// <returns>Liste der IDs aller konfigurierten Verzeichnisse</returns>
		/// <since>4.2.2</since>
		public ATGuidCollection GetVDirGuids()
		{
			// Readers share the lock, so any number of these calls may run at once.
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetVDirGuids();
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Gibt alle konfigurierten Namen aller Verzeichnisse zurück
		/// </summary>
		/// <returns>Liste der Namen aller konfigurierten Verzeichnisse</returns>
		/// <since>4.2.2</since>
		public System.Collections.Specialized.StringCollection GetVDirNames()
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetVDirNames();
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Gibt die ID eines VDir anhand des Namens zurück
		/// </summary>
		/// <param name="a_name">Der Name der abgefragt werden soll</param>
		/// <since>4.2.2</since>
		public ATGuid GetVDirGuid(string a_name)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetVDirGuid(a_name);
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Gibt den Namen eines VDirs anhand der ID zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <since>4.2.2</since>
		public string GetVDirName(ATGuid a_vdGuid)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetVDirName(a_vdGuid);
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

        /// <summary>
        /// Gibt die M365 App-Konfiguration eines VDirs anhand der ID zurück
        /// </summary>
        /// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
        /// <param name="a_vdGuid">Die ID des VDirs</param>
        /// <returns>Die M365 App-Konfiguration des VDirs</returns>
        public VDM365AppConfig GetVDirM365Config(ATGuid a_vdGuid)
        {
            m_rwLock.AcquireReaderLock(DefaultLockTimeout);
            try
            {
                // A reader lock is enough: the configuration is taken from a new serial, and the
                // cached directory is not changed.
                return m_root.GetVDirM365Config(a_vdGuid);
            }
            finally
            {
                m_rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Setzt die M365 App-Konfiguration eines VDirs anhand der ID
        /// </summary>
        /// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
        /// <param name="a_vdGuid">Die ID des VDirs</param>
        /// <param name="a_appConfig">Die neue M365 App-Konfiguration</param>
        public void SetVDirM365Config(ATGuid a_vdGuid, VDM365AppConfig a_appConfig)
        {
            // Needs a writer lock because the configuration is read, changed and written back as
            // one step.
            m_rwLock.AcquireWriterLock(DefaultLockTimeout);
            try
            {
                m_root.SetVDirM365Config(a_vdGuid, a_appConfig);
            }
            finally
            {
                m_rwLock.ReleaseWriterLock();
            }
        }
		#endregion

		#region Adapter-Handling

		/// <summary>
		/// Gibt alle virtuelle Adapter eines VDirs zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <returns>Liste der VD-Adapter des VDirs</returns>
		/// <since>4.2.2</since>
		public System.Collections.Generic.List<VDAdapterSerial> GetAdapters(ATGuid a_vdGuid)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				// An unknown directory key throws VDObjectNotFoundException inside the try, so the
				// lock is still released.
				return m_root.GetDirectory(a_vdGuid).GetAdapters();
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Gibt einen VD-Adapter zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_adapterGuid">Die ID  des VD-Adapters</param>
		/// <returns>Der VD-Adapter</returns>
		/// <since>4.2.2</since>
		public VDAdapterSerial GetAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetDirectory(a_vdGuid).GetAdapter(a_adapterGuid);
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Anlegen eines Adapters für ein zentrales Verzeichnis
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das </exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_adapterSerial">Das Adapter-Config Objekt</param>
		/// <since>4.2.2</since>
		public void AddAdapter(ATGuid a_vdGuid, VDAdapterSerial a_adapterSerial)
		{
			// Adapter changes go through the same lock as directory changes because they alter a
			// directory's cached child collections.
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.GetDirectory(a_vdGuid).AddAdapter(a_adapterSerial);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Verändert einen Adapter für ein zentrales Verzeichnis
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis oder der Adapter nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das </exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_adapterSerial">Das Adapter-Config Objekt</param>
		/// <since>4.2.2</since>
		public void ModifyAdapter(ATGuid a_vdGuid, VDAdapterSerial a_adapterSerial)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				// Validation, the name check and the write run under one lock, so a concurrent add
				// cannot introduce a duplicate name between the check and the write.
				m_root.GetDirectory(a_vdGuid).ModifyAdapter(a_adapterSerial);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Löscht einen Adapter von einem zentralen Verzeichnis
		/// <para>Entfernt nur den Adapter aus dem Verzeichnis, nicht aus der UnityContainer-Registrierung</para>
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis oder der Adapter nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das </exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_adapterGuid">Die ID  des VD-Adapters</param>
		/// <since>4.2.2</since>
		public void RemoveAdapter(ATGuid a_vdGuid, ATGuid a_adapterGuid)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.GetDirectory(a_vdGuid).RemoveAdapter(a_adapterGuid);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		#endregion

		#region Endpoint-Handling

		/// <summary>
		/// Gibt alle virtuelle Endpoints eines VDirs zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <returns>Liste der VD-Endpoints des VDirs</returns>
		/// <since>4.2.2</since>
		public System.Collections.Generic.List<VDEndpointSerial> GetEndpoints(ATGuid a_vdGuid)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetDirectory(a_vdGuid).GetEndpoints();
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Gibt einen Virtuellen Endpoint zurück
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das VDir nicht gefunden wird</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_endpointGuid">Die ID  des VD-Endpoints</param>
		/// <returns>Der VD-Endpoint</returns>
		/// <since>4.2.2</since>
		public VDEndpointSerial GetEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
		{
			m_rwLock.AcquireReaderLock(DefaultLockTimeout);
			try
			{
				return m_root.GetDirectory(a_vdGuid).GetEndpoint(a_endpointGuid);
			}
			finally
			{
				m_rwLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Anlegen eines Endpoints für ein zentrales Verzeichnis
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das Objekt nicht erzeugt werden konnte</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_endpointSerial">Das Endpoint-Config Objekt</param>
		/// <since>4.2.2</since>
		public void AddEndpoint(ATGuid a_vdGuid, VDEndpointSerial a_endpointSerial)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				// As with adapters, the endpoint name check and the insert are done under a single
				// writer lock.
				m_root.GetDirectory(a_vdGuid).AddEndpoint(a_endpointSerial);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Verändert einen Endpoints für ein zentrales Verzeichnis
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis oder der Endpoint nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das Objekt nicht erzeugt werden konnte</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_endpointSerial">Das Endpoint-Config Objekt</param>
		/// <since>4.2.2</since>
		public void ModifyEndpoint(ATGuid a_vdGuid, VDEndpointSerial a_endpointSerial)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.GetDirectory(a_vdGuid).ModifyEndpoint(a_endpointSerial);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Löscht einen Endpoints von einem zentralen Verzeichnis
		/// <para>Entfernt nur den Endpoint aus dem Verzeichnis, nicht aus der UnityContainer-Registrierung</para>
		/// </summary>
		/// <exception cref="VDObjectNotFoundException">Wenn das Verzeichnis oder der Endpoint nicht gefunden wurde</exception>
		/// <exception cref="VDOperationFailedException">wenn das Löschen fehl schlägt</exception>
		/// <param name="a_vdGuid">Die ID des VDirs</param>
		/// <param name="a_endpointGuid">Die ID  des VD-Endpoints</param>
		/// <since>4.2.2</since>
		public void RemoveEndpoint(ATGuid a_vdGuid, ATGuid a_endpointGuid)
		{
			m_rwLock.AcquireWriterLock(DefaultLockTimeout);
			try
			{
				m_root.GetDirectory(a_vdGuid).RemoveEndpoint(a_endpointGuid);
			}
			finally
			{
				m_rwLock.ReleaseWriterLock();
			}
		}

		#endregion
	}
}
