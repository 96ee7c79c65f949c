using audit_logs.Repositories.Interfaces;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace audit.Repositories
{
    /// <summary>
    /// Base for Mongo-backed repositories; subclasses name their collection through
    /// GetCollectionName, and _collection must be assigned before any method here runs, since every
    /// call goes through it.
    /// Base for collections of T; subclasses name the collection and work through Collection, so it
    /// must be assigned before any method here is called.
    /// The constructor assigns it from GetCollectionName.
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
            await Collection.InsertOneAsync(obj);
        }

        public virtual async Task InsertManyAsync(List<T> obj)
        {
            await Collection.InsertManyAsync(obj);
        }

        /// <summary>
        /// When the filter is null, every document in the collection is counted.
        /// </summary>
        public async Task<long> CountDocumentsAsync(FilterDefinition<T>? filter = null)
        {
            return await Collection.CountDocumentsAsync(filter ?? Builders<T>.Filter.Empty);
        }

        // eliminar por ObjectId
        /// <summary>
        /// Matches the "Id" member, so T must expose one mapped to the document id.
        /// </summary>
        public async Task<T> DeleteAsync(ObjectId id)
        {
            // Returns the deleted document, or the default of T when nothing matched.
            return await Collection.FindOneAndDeleteAsync(Builders<T>.Filter.Eq("Id", id));
        }

        // actualizar (este update sirve para un solo registro)
        public async Task UpdateOneAsync(ObjectId id, T obj)
        {
            await Collection
                .ReplaceOneAsync(Builders<T>.Filter.Eq("Id", id), obj);
        }

        // actualizar (este update sirve para varios registros y requiere del ObjetId completo)
        protected async Task UpdateManyObjectIdAsync(string nameId, ObjectId id, ObjectId oldId)
        {
            // Every document whose nameId field equals oldId is repointed to id; with no match the
            // call changes nothing and does not throw.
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
            // A null filter means the whole collection.
            var query = Collection.Find(filter ?? Builders<T>.Filter.Empty);

            // Without a sort the page order is whatever the server returns, so pages may overlap or
            // skip documents.
            if (sort is not null)
            {
                query = query.Sort(sort);
            }

            // Pages start at 1: pageNumber 3 with pageSize 20 skips 40 documents and returns at
            // most 20.
            var result = await query
                .Skip((pageNumber - 1) * pageSize)
                .Limit(pageSize)
                .ToListAsync();

            return result;
        }
    }
}
