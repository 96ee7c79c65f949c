using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace audit_logs.Repositories.Interfaces
{
    /// <summary>
    /// Generic data access over a single MongoDB collection that is keyed by ObjectId.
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
        /// A null filter or a null sort is allowed, and in that case no filtering or ordering is
        /// requested.
        /// Filter and sort default to null when the caller leaves them out.
        /// </summary>
        Task<IEnumerable<T>> GetPaginatedAsync(int pageNumber, int pageSize, FilterDefinition<T>? filter = null, SortDefinition<T>? sort = null);

        /// <summary>
        /// When the filter is null, every document in the collection is counted.
        /// The filter defaults to null when omitted.
        /// </summary>
        Task<long> CountDocumentsAsync(FilterDefinition<T>? filter = null);
    }
}
