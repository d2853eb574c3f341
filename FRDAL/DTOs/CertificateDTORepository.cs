/*
 * Read-only lookups that open a fresh connection and context per call and turn the rows into DTOs
 * before the context is disposed.
 */
using FR.DAL.Entities;
using FR.Entities.DTOs;
using FR.DAL.Assemblers;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using FR.DAL.Helper;

namespace FR.DAL.DTOs
{
	public class CertificateDTORepository
	{
		public static IEnumerable<CertificateDTO> GetAll()
		{
			using (SqlCeConnection connection = new SqlCeConnection(DBConfigurationManager.Instance.ReputationDBContextConnectionString))
			{
				using (ReputationDBContext context = new ReputationDBContext(connection))
				{
					UnitOfWork unitcertificate = new UnitOfWork(context);
					return unitcertificate.CertificateRepository.GetAll().ToDTOs();
				}
			}
		}

		public static IEnumerable<CertificateDTO> GetByName(string name)
		{
			using (SqlCeConnection connection = new SqlCeConnection(_connectionString))
			{
				using (ReputationDBContext context = new ReputationDBContext(connection))
				{
					UnitOfWork unitcertificate = new UnitOfWork(context);
					// Returns every row whose signer equals the name, as a list, not just the
					// first.
					return unitcertificate.CertificateRepository.Query(i => string.Compare(i.Fld_Signer, name, false) == 0).ToDTOs();
				}
			}
		}

		/// <summary>
		/// Read once when the type is first used, so GetAll sees later changes to the setting and
		/// GetByName does not.
		/// </summary>
		private static readonly string _connectionString = DBConfigurationManager.Instance.ReputationDBContextConnectionString;
	}
}
