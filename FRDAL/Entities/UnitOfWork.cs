/*
 * Groups the repositories over one data context and saves their staged changes together.
 */
using System;
using FR.DAL;
using FR.DAL.Entities;
using System.Data.Linq;

namespace FR.DAL.Entities
{
	public class UnitOfWork : IUnitOfWork
	{
		private readonly System.Data.Linq.DataContext _context;
		private CertificateRepository _CertificateRepo;

		public UnitOfWork(System.Data.Linq.DataContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context wasn’t supplied");
			}
			_context = context;
		}

		public void Commit()
		{
			_context.SubmitChanges();
		}

		public IRepository<Tbl_Certificate> CertificateRepository
		{
			get
			{
				// Created on first use and then reused, so every caller shares one repository and
				// its pending changes.
				return _CertificateRepo ?? (_CertificateRepo = new CertificateRepository(_context));
			}
		}
	}
}
