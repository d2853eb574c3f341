/*
 * Keeps a local SQL Server Compact database of remediation requests, quarantines and process
 * terminations, reached through LINQ to SQL. Initialize must run first: it sets the static
 * connection string and directories that every other member reads. ConfigureDB then creates the
 * file if missing, stamps or migrates its schema version (with a file copy as backup and
 * rollback), and on Windows grants the built-in Users group full control of the file. Instances
 * wrap one long-lived context for change-tracked edits that persist on Submit, while the static
 * queries each open and dispose their own short-lived context.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Linq;
using RemediationServiceContractLib;
using EPNetUtils.Helper;
using RemediationCommon.Misc;
using Telemetry;

namespace RemediationDBLib
{
	public class RemediationDB : IDisposable
	{
		/// <summary>
		/// Schema version that SetDbVersion writes; a stored value below it makes UpdateDBIfNeeded
		/// migrate.
		/// </summary>
		private const int _currentDbVersion = 1;
		private static Type _source = typeof(RemediationDB);
		private static string _dbDirectory;
		private static string _dbBackupDirectory;
		/// <summary>
		/// Set only by Initialize; a null value here means every context below is built before
		/// initialization.
		/// </summary>
		private static string _connection;
		private RemediationDBContext _context;
		private bool _disposed;

		public static void CreateDbIfNotExist()
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				// A new file gets its full schema from the context's mapped tables and a version
				// stamp right away, so the UpdateDBIfNeeded call that follows in ConfigureDB finds
				// nothing to do.
				if (!context.DatabaseExists())
				{
					context.CreateDatabase();
					SetDbVersion(context);
				}
			}
		}

		public static void UpdateDBIfNeeded()
		{
			int localVersion;
			// A missing metadata table reads as version 0, so a database from before that table
			// existed always counts as outdated.
			if (DbUpdateNeeded(out localVersion))
			{
				Log.CallbackLogManager.Instance.InfoFormat(_source, "Upgrading database from version {0} to {1}", localVersion, _currentDbVersion);
				try
				{
					// Backup runs inside the try, so a failed copy is also logged and followed by
					// a rollback attempt.
					Backup();
					using (RemediationDBContext context = new RemediationDBContext(_connection))
					{
						if (localVersion == 0) // Assuming the first version didn't have Metadata table and process termination tables
						{
							// Version 0 is migrated by creating each absent table separately, so a
							// partly migrated file only gains the tables it still lacks.
							var dbCeConnection = new SqlCeConnection(_connection);
							if (!SQLDBHelper.TableExists<MetaDataInfo>(dbCeConnection))
							{
								SQLDBHelper.CreateTable<MetaDataInfo>(dbCeConnection);
							}
							if (!SQLDBHelper.TableExists<ProcessTerminationRequest>(dbCeConnection))
							{
								SQLDBHelper.CreateTable<ProcessTerminationRequest>(dbCeConnection);
							}
						}
						
						SetDbVersion(context);
					}
				}
				catch(Exception e)
				{
                    Log.CallbackLogManager.Instance.Error(_source, "Failed to update database", e, TelemetryStability.OperationalError);
					// Copies the backup file over the live database, undoing any tables or version
					// row written before the failure.
					TryRollback();
				}
				finally
				{
					// Runs after both success and rollback, so the backup directory does not
					// outlive one upgrade attempt.
					TryDeleteBackup();
				}
			}
		}

		private static bool DbUpdateNeeded(out int localVersion)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				localVersion = GetDBVersion(context);
				return localVersion < _currentDbVersion;
			}
		}

		private static int GetDBVersion(RemediationDBContext context)
		{
			// Checked before querying, because the metadata table may not exist yet in an old
			// file.
			if (!SQLDBHelper.TableExists<MetaDataInfo>(new SqlCeConnection(_connection)))
			{
				return 0;
			}
			var dbVersion = context.GetTable<MetaDataInfo>().Where(r => r.Key == MetadataInfoType.DbVersion).Select(r => r.Value).SingleOrDefault();
			// A missing row or unreadable text is passed to ToSafeInt with 0 as the fallback,
			// which marks the database as needing an upgrade.
			return StringHelper.ToSafeInt(dbVersion, 0);
		}

		private static void SetDbVersion(RemediationDBContext context)
		{
			var metaDataTable = context.GetTable<MetaDataInfo>();
			// Updates the existing version row through change tracking, or inserts one if absent,
			// so repeated calls leave at most one row for this key.
			MetaDataInfo metaDataInfo = metaDataTable.Where(r => r.Key == MetadataInfoType.DbVersion).SingleOrDefault();
			if (metaDataInfo != null)
			{
				metaDataInfo.Value = _currentDbVersion.ToString();
			}
			else
			{
				metaDataTable.InsertOnSubmit(new MetaDataInfo { Key = MetadataInfoType.DbVersion, Value = _currentDbVersion.ToString() });
			}

			context.SubmitChanges();
		}

		internal static void SetDbFullControlToUsers(string path = null)
		{
			bool hasFullControl = false;
			// The group is matched by its translated account name, because the access rules below
			// are read as NTAccount names.
			string usersName = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value; // localized name of the builtin users group

			if (path == null)
			{
				path = Path.Combine(_dbDirectory, "RemediationDB.sdf");
			}

			FileSecurity fileSecurity = File.GetAccessControl(path, AccessControlSections.Access);
			// Both explicit and inherited rules are read, so an inherited Allow FullControl entry
			// for Users also counts as already granted.
			var accessRules = fileSecurity.GetAccessRules(true, true, typeof (NTAccount));
			foreach (AuthorizationRule rule in accessRules)
			{
				if (rule.IdentityReference.Value != usersName)
				{
					continue;
				}

				var fileRule = rule as FileSystemAccessRule;
				if (fileRule != null && (fileRule.FileSystemRights == FileSystemRights.FullControl && fileRule.AccessControlType == AccessControlType.Allow))
				{
					hasFullControl = true;
					break;
				}
			}

			if (!hasFullControl)
			{
				FileSystemAccessRule fileRule = new FileSystemAccessRule(usersName, FileSystemRights.FullControl, AccessControlType.Allow);
				// SetAccessRule replaces this identity's existing Allow entries with the single
				// full-control entry before the file ACL is written back.
				fileSecurity.SetAccessRule(fileRule);
				File.SetAccessControl(path, fileSecurity);
			}
		}

		private static void Backup()
		{
			DirectoryInfo directory = Directory.CreateDirectory(_dbBackupDirectory);
			File.Copy(Path.Combine(_dbDirectory, "RemediationDB.sdf"), Path.Combine(_dbBackupDirectory, "RemediationDB.sdf"), true);
		}

		private static void TryRollback()
		{
			try
			{
				File.Copy(Path.Combine(_dbBackupDirectory, "RemediationDB.sdf"), Path.Combine(_dbDirectory, "RemediationDB.sdf"), true);
			}
			catch (Exception e)
			{
                Log.CallbackLogManager.Instance.Error(_source, "Failed rolling back database", e, TelemetryStability.OperationalError);
			}
		}

		private static void TryDeleteBackup()
		{
			try
			{
				// Failure here is logged but not rethrown, so an undeletable backup never hides
				// the outcome of the upgrade.
				DirectoryHelper.ForceDeleteDirectory(_dbBackupDirectory, false);
			}
			catch (Exception e)
			{
				Log.CallbackLogManager.Instance.ErrorFormat(_source, "Could not delete database backup: {0}", e.Message);
				// return (cause there is nothing else to do)
			}
		}

		public static void Initialize(string dbDirectory, string dbBackupDirectory)
		{
			// The database file name is fixed; Backup, TryRollback and SetDbFullControlToUsers
			// rebuild the same path from _dbDirectory.
			_connection = String.Format("Data Source = {0}\\{1}", dbDirectory, "RemediationDB.sdf");
			_dbDirectory = dbDirectory;
			_dbBackupDirectory = dbBackupDirectory;
		}

		public RemediationDB()
		{
			_context = new RemediationDBContext(_connection);
			_disposed = false;
		}

		~RemediationDB()
		{
			// Finalizer path passes false so the managed context, which may already be finalized,
			// is not touched.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Guarded by _disposed, so a second Dispose call does not dispose the context
					// again.
					_context.Dispose();
				}
				_disposed = true;
			}
		}

		public static void ConfigureDB()
		{
			// Order matters: the file must exist before its version is read and before its ACL is
			// changed.
			CreateDbIfNotExist();
			UpdateDBIfNeeded();
			// File ACLs exist on Windows only.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				SetDbFullControlToUsers();
		}

		public void Submit()
		{
			_context.SubmitChanges();
		}

		public void AddRequest<T>(T request) where T : class
		{
			// Only queued on the instance context; nothing reaches the file until Submit or
			// UpdateRequestStatusAndSubmit calls SubmitChanges.
			_context.GetTable<T>().InsertOnSubmit(request);
		}

		public void GetRequest(long id, out Request request)
		{
			var res = from r in _context.GetTable<Request>()
					  where r.Id == id
					  select r;

			// Count and First are two separate queries; a missing id raises a plain Exception
			// rather than returning null.
			if (res.Count() == 0)
			{
				throw new Exception("Request not found");
			}

			request = res.First();
		}

		public void GetQuarantine(long id, out Quarantine quarantine)
		{
			Request req;
			GetRequest(id, out req);

			// Read through the request's association while this instance's context is still open.
			quarantine = req.Quarantine;
		}

		public void UpdateRequestStatusAndSubmit(RequestInfo requestInfo)
		{
			var res = from r in _context.GetTable<Request>()
					  where r.Id == requestInfo.RequestId
					  select r;

			// First throws if no request has this id; the status change is tracked by the instance
			// context and saved together with any pending inserts.
			Request request = res.First();
			request.Status = requestInfo.Status;

			_context.SubmitChanges();
		}

		public static Request GetRequest(long requestId)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var res = from r in context.GetTable<Request>()
						  where r.Id == requestId
						  select r;

				if (res.Count() == 0)
				{
					throw new Exception("Request not found");
				}

				// The entity is returned after its context is disposed, so only its already-loaded
				// columns should be relied on.
				return res.First();
			}
		}

		public static IList<Request> GetUnfinishedRequests()
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var unfinished = from r in context.GetTable<Request>()
								where r.Status == RequestStatus.Enqueued || r.Status == RequestStatus.Processing || r.Status == RequestStatus.ProcessingRepairTask
								select r;

				// The Count query only sizes the list; the loop copies the rows before the context
				// closes, since a deferred query could not run afterwards.
				var res = new List<Request>(unfinished.Count());
				foreach (var r in unfinished)
				{
					res.Add(r);
				}

				return res;
			}
		}

		public static int GetClientLastRequestId(ClientIdentifier clientId)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				// The table ids are int64.
				// The first 32 bits represent the client id, and the last 32 the requests per client counter.
				// Both are positive, but the highest bit is use for indicating positive numbers, so the range for
				// both are [0, 2 ^ 31 - 1]
				// This will NOT work when the last 32 bits reaches 2^31 . "OverflowException" will be thrown 
				// (there's an overloaded implementation of Max(), so I can't pass an argument to overflow back to int.MaxValue)
				long minClientId = (long)clientId << 32;
				// For client 3, minClientId is 12884901888 and maxClientId is 17179869183; both
				// bounds are exclusive, so an id with counter 0 is not matched.
				long maxClientId = (long)uint.MaxValue + minClientId;

				var unfinished = from r in context.GetTable<Request>()
								where r.Id < maxClientId && minClientId < r.Id
								select r.Id;

				// An empty range returns 0 instead of calling Max, which fails on an empty
				// sequence.
				return unfinished.Count() > 0 ? (int)unfinished.Max() : 0;
			}
		}

		public static long[] GetRequestsList()
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var res = from r in context.GetTable<Request>()
						  select r.Id;

				return res.ToArray();
			}
		}

		public static long[] GetQuarantieList()
		{
			using (var context = new RemediationDBContext(_connection))
			{
				var res = from q in context.GetTable<Quarantine>()
						  select q.RequestId;

				return res.ToArray();
			}
		}

		public static long[] GetNotDeletedQuarantineList()
		{
			using (var context = new RemediationDBContext(_connection))
			{
				var res = from q in context.GetTable<Quarantine>()
						  where q.DeleteId == null
						  select q.RequestId;

				return res.ToArray();
			}
		}

		public static long[] GetQuarantineListByIncidentId(string incidentId)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var res = from q in context.GetTable<Quarantine>()
						  join qr in context.GetTable<QuarantineRequest>() on q.RequestId equals qr.RequestId
						  where qr.IncidentId == incidentId || qr.IncidentId == null && incidentId == null
						  select q.RequestId;

				return res.ToArray();
			}
		}

		public static long[] GetQuarantieListByPath(string path)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var requests = from qr in context.GetTable<QuarantineRequest>()
							   select qr;

				List<long> idsList = new List<long>();
				// Every quarantine request row is loaded and compared in memory with
				// PathHelper.IsSame rather than filtered in the query.
				foreach (var r in requests)
				{
					if (PathHelper.IsSame(path, r.FilePath))
					{
						idsList.Add(r.RequestId);
					}
				}

				return idsList.ToArray();
			}
		}

		public static long[] GetQuarantieListByMD5(System.Data.Linq.Binary md5)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var res = from q in context.GetTable<Quarantine>()
						  where q.MD5 == md5
						  select q.RequestId;

				return res.ToArray();
			}
		}

		public static long[] GetProcessTerminations(string incidentId)
		{
			using (var context = new RemediationDBContext(_connection))
			{
				var res = from p in context.GetTable<ProcessTerminationRequest>()
						  where p.IncidentId == incidentId || p.IncidentId == null && incidentId == null
						  select p.RequestId;

				return res.ToArray();
			}
		}

		public static long GetQuarantineSize()
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				// Summing an empty table through LINQ to SQL yields a null that cannot become a
				// long, so the empty case returns 0 first.
				if (context.GetTable<Quarantine>().Count() == 0)
				{
					return 0;
				}

				// Rows with a DeleteId contribute 0, so only quarantines not yet deleted count
				// toward the size.
				return context.GetTable<Quarantine>().Sum(t => (t.DeleteId != null)? 0L : (long)t.ArchiveSize);
			}
		}

		public static List<long> GetQuarantineExpiredIds(int daysExpirationNumber)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var resIds = from r in context.GetTable<Request>()
							 join q in context.GetTable<Quarantine>() on r.Id equals q.RequestId
							 where (DateTime.UtcNow - r.DateTime).TotalDays > daysExpirationNumber && q.DeleteId == null
							 select q.RequestId;

				return resIds.ToList();
			}
		}

		public static IEnumerable<long> GetQuarantineListByQuota(long quotaInBytes)
		{
			using (RemediationDBContext context = new RemediationDBContext(_connection))
			{
				var quarantinedFilesById = from r in context.GetTable<Request>()
										   join q in context.GetTable<Quarantine>()
											  on r.Id equals q.RequestId
										   where q.DeleteId == null
										   orderby r.DateTime ascending// delete the oldest files first
										   select r;

				long accumulatedMemory = 0;
				foreach (var requestForQuarantined in quarantinedFilesById)
				{
					// The id is yielded before its size is added, so the entry that pushes the
					// total past the quota is included: with quota 100 and sizes 60 then 50, both
					// ids are returned.
					yield return requestForQuarantined.Quarantine.RequestId;

					accumulatedMemory += (long)requestForQuarantined.Quarantine.ArchiveSize;
					// The method is an iterator, so the context stays open until enumeration
					// finishes or the enumerator is disposed.
					if (accumulatedMemory > quotaInBytes) 
					{
						// we release quarantined files only until the size of quota
						break;
					}
				}
			}
		}

		[Database]
		private class RemediationDBContext : DataContext
		{
			public Table<MetaDataInfo> MetaDataInfo;
			public Table<Request> Requests;
			public Table<Quarantine> Quarantines;
			public Table<ProcessTerminationRequest> TerminationRequests;
			public Table<DeletionRequest> DeletionRequests;
			public Table<QuarantineRequest> QuarantineRequests;
			public Table<RestorationRequest> RestorationRequests;
			public Table<QuarantinedFileDeletionRequest> QuarantinedFileDeletionRequests;

			Dictionary<Type, ITable> Tables;

			public RemediationDBContext(string connection) :
				base(new SqlCeConnection(connection))
			{
				Tables = new Dictionary<Type, ITable>();
			}

			/// <summary>
			/// Hides DataContext.GetTable so every call on one context for the same T returns the
			/// same Table instance held in Tables.
			/// </summary>
			public new Table<T> GetTable<T>() where T : class
			{
				if (Tables.ContainsKey(typeof(T)))
				{
					return (Table<T>)Tables[typeof(T)];
				}
				Table<T> table = base.GetTable<T>();
				Tables[typeof(T)] = table;
				return table;
			}
		}
	}
}
