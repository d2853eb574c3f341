/*
 * Works out the database connection string once, as a singleton, preferring the configured one and
 * falling back to a database file beside the calling assembly.
 */
using EPNetUtils.Core;
using EPNetUtils.Helper;
using System.Data.SqlServerCe;
using System.IO;

namespace FR.DAL.Helper
{
	public sealed class DBConfigurationManager : ConfigurationManagerBase
	{
		//Constructor
		private DBConfigurationManager() : base(AssemblyHelper.GetCallingAssemblyPath())
		{
			var connectionString = _confManager.GetConnectionString("ReputationDBContext");
			var connection = new SqlCeConnection(connectionString);
			// Opening is only a probe: any failure switches to the fallback file, and the
			// connection is disposed either way.
			try
			{
				connection.Open();
				ReputationDBContextConnectionString = connectionString;
			}
			catch
			{
				var databasePath = Path.Combine(AssemblyHelper.GetCallingAssemblyDirectoryPath(), "ReputationDB.sdf");
				ReputationDBContextConnectionString = string.Format("Data Source={0};Password = 'DB_PASSWORD_PLACEHOLDER'", databasePath);
			}
			finally
			{
				connection.Dispose();
			}
		}

		public static readonly DBConfigurationManager Instance = new DBConfigurationManager();

		#region Properties
		public string ReputationDBContextConnectionString
		{
			get;
			set;
		}
		#endregion
	}
}
