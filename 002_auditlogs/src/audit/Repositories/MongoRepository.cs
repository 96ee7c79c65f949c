using audit_logs.Repositories.Interfaces;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace audit.Repositories
{
    /// <summary>
    /// Base for Mongo-backed repositories; subclasses name their collection through
    /// GetCollectionName, and the constructor assigns _collection from it, since every call goes
    /// through it.
    /// </summary>
    public abstract class MongoRepository<T> : IMongoRepository<T>
    {
        // aqui tengo la conexión a la base de datos
        protected readonly IMongoDatabase _db;
        // aqui tengo la conexión a la colección de la base de datos
        protected IMongoCollection<T> _collection;

        protected MongoRepository(IMongoDatabase db)
        {
            _db = db;
            _collection = db.GetCollection<T>(GetCollectionName());
        }

        public abstract string GetCollectionName();

        // propiedad que devuelve la colección de la base de datos
        public IMongoCollection<T> Collection
        {
            get { return _collection; }
            set { _collection = value; }
        }

        /// <summary>
        /// Default creates no indexes; override to add them.
        /// </summary>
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
            // Matches the "Id" member, so T must expose one mapped to the document id.
            await _collection
                .ReplaceOneAsync(Builders<T>.Filter.Eq("Id", id), obj);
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
        /// <summary>
        /// Matches the "Id" member, so T must expose one mapped to the document id.
        /// </summary>
        public async Task<T> DeleteAsync(ObjectId id)
        {
            // Returns the deleted document, or the default of T when nothing matched.
            return await _collection.FindOneAndDeleteAsync(Builders<T>.Filter.Eq("Id", id));

        }

        /// <summary>
        /// Matches "_id" against a string, so documents whose id is an ObjectId are never found by this
        /// overload.
        /// </summary>
        protected async Task<T> DeleteAsync(string id)
        {
            return await _collection.FindOneAndDeleteAsync(Builders<T>.Filter.Eq("_id", id));
        }


        /// <summary>
        /// pageNumber is 1-based: page 3 with size 20 skips 40 and returns up to 20.
        /// </summary>
        public async Task<IEnumerable<T>> GetPaginatedAsync(int pageNumber, int pageSize, FilterDefinition<T>? filter = null, SortDefinition<T>? sort = null)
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

        public async Task<long> CountDocumentsAsync(FilterDefinition<T>? filter = null)
        {
            if (filter == null)
            {
                filter = Builders<T>.Filter.Empty;
            }

            return await _collection.CountDocumentsAsync(filter);
        }

    }
}
