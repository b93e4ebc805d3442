// Stand-in for EVSANO.DataAccess (the maker's package, not served): only the members this library calls.
namespace EVSANO.DataAccess.Interfaces
{
    /// <summary>
    /// Marks a class that is stored through IDataStore.
    /// </summary>
    public interface IEntity
    {
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; set; }
    }
}
