/*
 * Binds the generic repository to the certificate table, handing the caller's data context to the
 * base class that runs all queries.
 */
using System;
using System.Linq.Expressions;
using System.Data.Linq;

namespace FR.DAL.Entities
{
	public class CertificateRepository : Repository<Tbl_Certificate>
	{
		public CertificateRepository(DataContext context) : base(context) { }

		public override Tbl_Certificate GetById(int id)
		{
			throw new NotImplementedException();
		}

		public override Tbl_Certificate GetByName(string name)
		{
			throw new NotImplementedException();
		}
	}
}
