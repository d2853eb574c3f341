/*
 * Generic data access contract; in the shown implementation, adds, removes and updates only stage
 * changes, ignoring null items, until the unit of work commits.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace FR.DAL
{
	public interface IRepository<T>
	{
		T GetById(int id);
		T GetByName(string name);
		IEnumerable<T> GetAll();
		T GetSingle(Expression<Func<T, bool>> filter);
		IEnumerable<T> Query(Expression<Func<T, bool>> filter);
		void Add(T entity);
		void AddRange(IEnumerable<T> entities);
		void Remove(T entity);
		void Update(T entity);
		void UpdateRange(IEnumerable<T> entities);
	}
}
