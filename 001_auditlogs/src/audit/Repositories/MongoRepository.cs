using audit_logs.Repositories.Interfaces;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Linq.Expressions;

namespace audit.Repositories;
/// <summary>
/// Base for collections of T; subclasses name the collection and work through Collection, so it
/// must be assigned before any method here is called.
/// </summary>
public abstract class MongoRepository<T> : IMongoRepository<T>
{
    protected readonly IMongoDatabase _db;
    protected IMongoCollection<T> _collection;

    public abstract string GetCollectionName();
    public IMongoCollection<T> Collection { get; set; }

    /// <summary>
    /// Default creates no indexes; override to add them.
    /// </summary>
    public virtual Task CreateIndexes()
    {
        return Task.CompletedTask;
    }

    public virtual async Task InsertOneAsync(T obj)
    {
        await Collection.InsertOneAsync(obj);
    }

    public virtual async Task InsertManyAsync(List<T> obj)
    {
        await Collection.InsertManyAsync(obj);
    }
    public async Task<long> CountDocumentsAsync(FilterDefinition<T>? filter = null)
    {
        return await Collection.CountDocumentsAsync(filter ?? Builders<T>.Filter.Empty);
    }

    /// <summary>
    /// Matches the "Id" member, so T must expose one mapped to the document id.
    /// </summary>
    public async Task<T> DeleteAsync(ObjectId id)
    {
        return await Collection.FindOneAndDeleteAsync(Builders<T>.Filter.Eq("Id", id));
    }

    public async Task UpdateOneAsync(ObjectId id, T obj)
    {
        await Collection
            .ReplaceOneAsync(Builders<T>.Filter.Eq("Id", id), obj);
    }

    protected async Task UpdateManyObjectIdAsync(string nameId, ObjectId id, ObjectId oldId)
    {
        await Collection.UpdateManyAsync(
            Builders<T>.Filter.Eq(nameId, oldId),
            Builders<T>.Update.Set(nameId, id)
        );
    }

    /// <summary>
    /// Matches "_id" against a string, so documents whose id is an ObjectId are never found by this
    /// overload.
    /// </summary>
    protected async Task<T> DeleteAsync(string id)
    {
        return await Collection.FindOneAndDeleteAsync(Builders<T>.Filter.Eq("_id", id));
    }

    /// <summary>
    /// pageNumber is 1-based: page 3 with size 20 skips 40 and returns up to 20.
    /// </summary>
    public async Task<IEnumerable<T>> GetPaginatedAsync(
    int pageNumber,
    int pageSize,
    FilterDefinition<T>? filter = null,
    SortDefinition<T>? sort = null)
    {
        var query = Collection.Find(filter ?? Builders<T>.Filter.Empty);

        // Without a sort the page order is whatever the server returns, so pages may overlap or
        // skip documents.
        if (sort is not null)
        {
            query = query.Sort(sort);
        }

        var result = await query
            .Skip((pageNumber - 1) * pageSize)
            .Limit(pageSize)
            .ToListAsync();

        return result;
    }



}
