// Stand-in for EVSANO.DataAccess (the maker's package, not served): IDataStore over an EF Core DbContext.
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.DataAccess
{
    public class EfDataStore : IDataStore
    {
        private readonly DbContext _context;

        public EfDataStore(DbContext context)
        {
            _context = context;
        }

        public IQueryable<T> GetAll<T>() where T : class, IEntity
        {
            return _context.Set<T>();
        }

        public async Task CreateAsync<T>(T entity) where T : class, IEntity
        {
            _context.Set<T>().Add(entity);
            await _context.SaveChangesAsync();
        }

        public async Task UpdateAsync<T>(T entity) where T : class, IEntity
        {
            _context.Set<T>().Update(entity);
            await _context.SaveChangesAsync();
        }
    }
}
