// Stand-in for EVSANO.DataAccess (the maker's package, not served): only the members this library calls.
using System.Linq;
using System.Threading.Tasks;

namespace EVSANO.DataAccess.Interfaces
{
    /// <summary>
    /// Reads and writes entities; GetAll is queried with LINQ, Create and Update save at once.
    /// </summary>
    public interface IDataStore
    {
        IQueryable<T> GetAll<T>() where T : class, IEntity;

        Task CreateAsync<T>(T entity) where T : class, IEntity;

        Task UpdateAsync<T>(T entity) where T : class, IEntity;
    }
}
