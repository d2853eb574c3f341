using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Linq;

namespace FR.DAL.Entities
{
	//here we are defining an Generic Repository which will provide you
	//the data functions along with the predefined function for each method,

	public abstract class Repository<T> : IRepository<T> where T : class
	{
		protected System.Data.Linq.DataContext _context;
		public Repository(System.Data.Linq.DataContext context)
		{
			_context = context;
		}

		//Get Paricular ID on your Table
		public abstract T GetById(int id);

		//Get Paricular Name on your Table
		public abstract T GetByName(string name);

		//Get Everything
		public IEnumerable<T> GetAll()
		{
			// Returns the live table, so enumeration runs the query only when iterated and needs
			// the context still open.
			return Table;
		}

		//Use the Where Clase on your table, for lamda expanssion
		public IEnumerable<T> Query(Expression<Func<T, bool>> filter)
		{
			// The filter is an expression tree, so it must be translatable to SQL by the query
			// provider.
			return Table.Where(filter);
		}

		//This is for Inserting any data
		public void Add(T entity)
		{
			if (entity != null)
			{
				// Null entities are ignored silently; nothing reaches the database until the unit
				// of work commits.
				Table.InsertOnSubmit(entity);
			}
		}

		//This if for Inserting IEnumerable Item
		public void AddRange(IEnumerable<T> entities)
		{
			if (entities != null)
			{
				// Null items are filtered out rather than rejected.
				Table.InsertAllOnSubmit(entities.Where(i => i != null));
			}
		}

		//This if for Removing the Items you want.
		public void Remove(T entity)
		{
			if (entity != null)
			{
				Table.DeleteOnSubmit(entity);
			}
		}

		//This Table Function will update your object
		public void Update(T entity)
		{
			if (entity != null)
			{
				// Attach only starts tracking the entity; it throws if an entity with the same key
				// is already tracked.
				Table.Attach(entity);
				_context.Refresh(RefreshMode.KeepCurrentValues, entity);
			}
		}

		//Over loading if for Multi Entities
		public void UpdateRange(IEnumerable<T> entities)
		{
			if (entities != null)
			{
				List<T> items = entities.ToList();
				Table.AttachAll(items);
				_context.Refresh(RefreshMode.KeepCurrentValues, items);
			}
		}

		//Returns the first item matching the filter
		public T GetSingle(Expression<Func<T, bool>> filter)
		{
			// Returns null when nothing matches rather than throwing.
			return Table.Where(filter).FirstOrDefault();
		}

		private Table<T> Table
		{
			get
			{
				return _context.GetTable<T>();
			}
		}
	}
}
