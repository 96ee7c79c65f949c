using audit.Model;
using audit.Repositories;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Linq.Expressions;
using audit_logs.Repositories.Interfaces;

namespace audit_logs.Repositories;
/// <summary>
/// Audit collection access; InsertBatch logs failures and reports 0 inserted instead of throwing.
/// </summary>
public class AuditRecordRepository(IAppLogger<AuditRecordRepository> logger) : MongoRepository<AuditRecord>, IAuditRecordRepository
{
    public override string GetCollectionName()
    {
        return "Audit";
    }
 
    public async Task DeleteBeforeDate(DateTime date)
    {
        // Strictly earlier: entries exactly at date are kept.
        await Collection.DeleteManyAsync(
            Builders<AuditRecord>.Filter.Lt(x => x.ActionTime, date)
        );
    }

    public async Task<long> InsertBatch(IEnumerable<AuditRecord> auditRecords)
    {
        try
        {
            // Materialized once so the inserted list and returned count match.
            var enumerable = auditRecords.ToList();
            await Collection.InsertManyAsync(enumerable);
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
    public async Task<List<AuditRecord>> FindAllFromOrigin(ObjectId originId)
    {
        return await Collection.Find(x => x.RecordId == originId.ToString()).ToListAsync(); 
    }

    public async Task<AuditRecord> FindRecordByIdAsync(ObjectId id)
    {
        return await Collection.Find(x => x.Id == id).FirstOrDefaultAsync();
    }

    public async Task<List<AuditRecord>> GetAllAuditRecordsAsync()
    {
        return await Collection.Find(Builders<AuditRecord>.Filter.Empty)
            .SortByDescending(u => u.ActionTime)
            .ToListAsync();
    }

    public async Task<List<AuditRecord>> GetPaginatedAsync(int pageNumber, int pageSize)
    {
        var filter = Builders<AuditRecord>.Filter.Empty;

        // Any non-List result becomes an empty list.
        return await base.GetPaginatedAsync(pageNumber, pageSize, filter, Builders<AuditRecord>.Sort.Descending(u => u.ActionTime)) is List<AuditRecord> records ? records : [];

    }

    public Task<long> CountDocumentsAsync()
    {
        return base.CountDocumentsAsync(Builders<AuditRecord>.Filter.Empty);
    }
}
