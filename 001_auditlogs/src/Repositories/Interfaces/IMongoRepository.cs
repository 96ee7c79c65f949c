using MongoDB.Bson;
using MongoDB.Driver;

namespace audit_logs.Repositories.Interfaces;
/// <summary>
/// Generic document access over a single collection.
/// </summary>
public interface IMongoRepository<T>
{
    IMongoCollection<T> Collection { get; }
    string GetCollectionName();
    Task InsertOneAsync(T obj);
    Task<T> DeleteAsync(ObjectId id);
    Task UpdateOneAsync(ObjectId id, T obj);
    /// <summary>
    /// Filter and sort default to null when the caller leaves them out.
    /// </summary>
    Task<IEnumerable<T>> GetPaginatedAsync(int pageNumber, int pageSize, FilterDefinition<T> filter = null, SortDefinition<T> sort = null);
    /// <summary>
    /// The filter defaults to null when omitted.
    /// </summary>
    Task<long> CountDocumentsAsync(FilterDefinition<T> filter = null);
}
