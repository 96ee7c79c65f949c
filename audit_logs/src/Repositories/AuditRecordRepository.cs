using audit.Model;
using audit.Repositories;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Linq.Expressions;
using audit_logs.Repositories.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;

namespace audit_logs.Repositories;
/// <summary>
/// Audit collection access; InsertBatch logs failures and reports 0 inserted instead of throwing.
/// </summary>
public class AuditRecordRepository(IMongoDatabase db, ILogger<AuditRecordRepository> logger) : MongoRepository<AuditRecord>(db), IAuditRecordRepository
{
    /// <summary>
    /// For callers without a logger: failures of InsertBatch are then not logged.
    /// </summary>
    public AuditRecordRepository(IMongoDatabase db) : this(db, NullLogger<AuditRecordRepository>.Instance)
    {
    }

    public override string GetCollectionName()
    {
        return "Audit";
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
        try
        {
            // Materialized once so the inserted list and returned count match.
            var enumerable = auditRecords.ToList();
            // Insert the provided audit records into the collection
            await Collection.InsertManyAsync(enumerable);
            // Return the count of inserted records
            return enumerable.Count;
        }
        catch (Exception e)
        {
            logger.LogError("[{Timestamp}] {Message}", DateTime.Now, e.Message);
            logger.LogError(e, e.Message);
        }
        return 0;
    }

    /// <summary>
    /// RecordId is stored as a string, so the ObjectId is compared in its hex form.
    /// </summary>
    /// <param name="originId">The ObjectId of the origin.</param>
    /// <returns>A task representing the asynchronous operation, with a list of audit records.</returns>
    public async Task<List<AuditRecord>> FindAllFromOrigin(ObjectId originId)
    {
        var filter = Builders<AuditRecord>.Filter.Eq(x => x.RecordId, originId.ToString());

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
        return await Collection.Find(Builders<AuditRecord>.Filter.Empty)
            .SortByDescending(u => u.ActionTime)
            .ToListAsync();
    }

    /// <summary>
    /// Retrieves a paginated list of audit records from the MongoDB collection.
    /// </summary>
    /// <param name="pageNumber">The page number to retrieve.</param>
    /// <param name="pageSize">The number of records to include on each page.</param>
    /// <returns>A task representing the asynchronous operation, with a list of audit records for the specified page.</returns>
    public async Task<List<AuditRecord>> GetPaginatedAsync(int pageNumber, int pageSize)
    {
        var filter = Builders<AuditRecord>.Filter.Empty;

        // Any non-List result becomes an empty list.
        return await base.GetPaginatedAsync(pageNumber, pageSize, filter, Builders<AuditRecord>.Sort.Descending(u => u.ActionTime)) is List<AuditRecord> records ? records : [];

    }

    /// <summary>
    /// Retrieves the total count of audit records in the MongoDB collection.
    /// </summary>
    /// <returns>A task representing the asynchronous operation, with the total count of audit records.</returns>
    public Task<long> CountDocumentsAsync()
    {
        // Use the base implementation with an empty filter to count all documents
        return base.CountDocumentsAsync(Builders<AuditRecord>.Filter.Empty);
    }
}
