using audit.Model;
using audit.Repositories;
using audit_logs.Models;
using audit_logs.Repositories.Interfaces;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace audit_logs.Repositories
{
    public class AuditRecordRepository : MongoRepository<AuditRecord>, IAuditRecordRepository
    {
        public override string GetCollectionName()
        {
            return "audit_logs";
        }

        /// <summary>
        /// Deletes audit records in the MongoDB collection that are older than or equal to the specified date.
        /// </summary>
        /// <param name="date">The date to compare against. Records older than or equal to this date will be deleted.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task DeleteBeforeDate(DateTime date)
        {
            // Create a filter to find records where ActionTime is less than or equal to the specified date
            var filter = Builders<AuditRecord>.Filter.Lte(r => r.ActionTime, date);

            // Delete all records that match the filter
            await Collection.DeleteManyAsync(filter);
        }

        /// <summary>
        /// Inserts a batch of audit records into the MongoDB collection.
        /// </summary>
        /// <param name="auditRecords">The collection of audit records to insert.</param>
        /// <returns>A task representing the asynchronous operation, with the count of inserted records.</returns>
        public async Task<long> InsertBatch(IEnumerable<AuditRecord> auditRecords)
        {
            // Insert the provided audit records into the collection
            await Collection.InsertManyAsync(auditRecords);
            // Return the count of inserted records
            return auditRecords.Count();
        }

        /// <summary>
        /// Retrieves the audit records of the collection; the origin ObjectId is not applied as a filter.
        /// </summary>
        /// <param name="originId">The ObjectId of the origin.</param>
        /// <returns>A task representing the asynchronous operation, with a list of audit records.</returns>
        public async Task<List<AuditRecord>> FindAllFromOrigin(ObjectId originId)
        {

            // originId isn't used; this returns every record.
            var filter = Builders<AuditRecord>.Filter.Empty;

            var result = await Collection.Find(filter).ToListAsync();

            return result;
        }

        /// <summary>
        /// Finds a single audit record by its unique ObjectId.
        /// </summary>
        /// <param name="id">The unique ObjectId of the audit record.</param>
        /// <returns>A task representing the asynchronous operation, with the found AuditRecord or null if not found.</returns>
        public async Task<AuditRecord> FindRecordByIdAsync(ObjectId id)
        {
            // Create a filter to find the record by its ObjectId
            var filter = Builders<AuditRecord>.Filter.Eq(r => r.Id, id);
            // Find and return the first matching record
            return await Collection.Find(filter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Retrieves all audit records from the MongoDB collection.
        /// </summary>
        /// <returns>A task representing the asynchronous operation, with a list of all audit records.</returns>
        public async Task<List<AuditRecord>> GetAllAuditRecordsAsync()
        {
            // Use an empty filter to fetch all records from the collection
            return await Collection.Find(new BsonDocument()).ToListAsync();
        }

        /// <summary>
        /// Retrieves a paginated list of audit records from the MongoDB collection.
        /// </summary>
        /// <param name="pageNumber">The page number to retrieve.</param>
        /// <param name="pageSize">The number of records to include on each page.</param>
        /// <returns>A task representing the asynchronous operation, with a list of audit records for the specified page.</returns>
        public async Task<List<AuditRecord>> GetPaginatedAsync(int pageNumber, int pageSize)
        {
            // Use an empty filter to fetch all records from the collection
            return (await base.GetPaginatedAsync(pageNumber, pageSize, new BsonDocument())).ToList();
        }

        /// <summary>
        /// Retrieves the total count of audit records in the MongoDB collection.
        /// </summary>
        /// <returns>A task representing the asynchronous operation, with the total count of audit records.</returns>
        public Task<long> CountDocumentsAsync()
        {
            // Use the base implementation with an empty filter to count all documents
            return base.CountDocumentsAsync();
        }


    }
}
