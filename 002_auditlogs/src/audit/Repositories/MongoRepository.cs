using audit_logs.Repositories.Interfaces;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace audit.Repositories
{
    /// <summary>
    /// Base for Mongo-backed repositories; subclasses name their collection through
    /// GetCollectionName, and _collection must be assigned before any method here runs, since every
    /// call goes through it.
    /// </summary>
    public abstract class MongoRepository<T> : IMongoRepository<T>
    {
        // aqui tengo la conexión a la base de datos
        protected readonly IMongoDatabase _db;
        // aqui tengo la conexión a la colección de la base de datos
        protected IMongoCollection<T> _collection;

        public abstract string GetCollectionName();

        // propiedad que devuelve la colección de la base de datos
        public IMongoCollection<T> Collection
        {
            get { return _collection; }
            set { _collection = value; }
        }

        public virtual Task CreateIndexes()
        {
            return Task.CompletedTask;
        }

        // Inserta un objeto en la base de datos
        public virtual async Task InsertOneAsync(T obj)
        {
            await _collection.InsertOneAsync(obj);
        }

        public virtual async Task InsertManyAsync(List<T> obj)
        {
            await _collection.InsertManyAsync(obj);

        }

        // actualizar (este update sirve para un solo registro)
        public async Task UpdateOneAsync(ObjectId id, T obj)
        {
            // The filter reads the Id property by reflection, so T must expose a property called
            // exactly "Id" holding an ObjectId, or the cast or lookup fails.
            await _collection.FindOneAndReplaceAsync<T>(filter: u => (ObjectId)u.GetType().GetProperty("Id").GetValue(u, null) == id, replacement: obj);
        }

        // actualizar (este update sirve para varios registros y requiere del ObjetId completo)
        protected async Task UpdateManyObjectIdAsync(string nameId, ObjectId id, ObjectId oldId)
        {
            // Every document whose nameId field equals oldId is repointed to id; with no match the
            // call changes nothing and does not throw.
            var filter = Builders<T>.Filter.Eq(nameId, oldId);
            var update = Builders<T>.Update.Set(nameId, id);
            await _collection.UpdateManyAsync(filter, update);
        }

        // eliminar por ObjectId
        public async Task<T> DeleteAsync(ObjectId id)
        {
            // Returns the deleted document, or the default of T when nothing matched.
            return await _collection.FindOneAndDeleteAsync<T>(filter: a => (ObjectId)a.GetType().GetProperty("Id").GetValue(a, null) == id);

        }

        protected async Task<T> DeleteAsync(string id)
        {
            // This overload only works when T's Id property is a string.
            return await _collection.FindOneAndDeleteAsync<T>(filter: a => ((string)a.GetType().GetProperty("Id").GetValue(a, null)).ToString() == id);

        }


        public async Task<IEnumerable<T>> GetPaginatedAsync(int pageNumber, int pageSize, FilterDefinition<T> filter = null, SortDefinition<T> sort = null)
        {
            // A null filter means the whole collection.
            FilterDefinition<T> filterPagination = filter ?? Builders<T>.Filter.Empty;

            var query = _collection.Find(filterPagination);
            if (sort != null)
                query = query.Sort(sort);

            // Pages start at 1: pageNumber 3 with pageSize 20 skips 40 documents and returns at
            // most 20. Without a sort the order of pages is whatever the server returns.
            return await query
                .Skip((pageNumber - 1) * pageSize)
                .Limit(pageSize)
                .ToListAsync();
        }

        public async Task<long> CountDocumentsAsync(FilterDefinition<T> filter = null)
        {
            if (filter == null)
            {
                filter = Builders<T>.Filter.Empty;
            }

            return await _collection.CountDocumentsAsync(filter);
        }

    }
}
