/*
 * Contract for saving every change the repositories have staged at once.
 */
namespace FR.DAL.Entities
{
	public interface IUnitOfWork
	{
		void Commit();
	}
}
