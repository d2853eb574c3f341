/*
 * Data context for the reputation database whose constructors all pass a shared attribute-based
 * mapping to the base class and then run the optional OnCreated hook; it exposes the certificate
 * and category tables.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Data;

namespace FR.DAL.Entities
{
	[Database(Name="ReputationDB.sdf")]
	public partial class ReputationDBContext : DataContext
	{
		/// <summary>
		/// Built once and shared by every context instance, so the entity attributes are read a
		/// single time.
		/// </summary>
		static MappingSource mappingSource = new AttributeMappingSource();
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    #endregion
		
		public ReputationDBContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public ReputationDBContext(IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public ReputationDBContext(string connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public ReputationDBContext(IDbConnection connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public Table<Tbl_Certificate> Tbl_Certificate
		{
			get
			{
				return this.GetTable<Tbl_Certificate>();
			}
		}
		
		public Table<Tbl_CertificateCategory> Tbl_CertificateCategory
		{
			get
			{
				return this.GetTable<Tbl_CertificateCategory>();
			}
		}
	}
}
