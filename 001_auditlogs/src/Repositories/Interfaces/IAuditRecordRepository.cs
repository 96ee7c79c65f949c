using audit.Model;

namespace audit_logs.Repositories.Interfaces;
public interface IAuditRecordRepository : IMongoRepository<AuditRecord>
{
    Task InsertOneAsync(AuditRecord auditRecord);
    Task DeleteBeforeDate(DateTime date);
    Task<long> InsertBatch(IEnumerable<AuditRecord> auditRecords);
    /// <summary>
    /// Returns the audit records tied to the given origin id.
    /// </summary>
    Task<List<AuditRecord>> FindAllFromOrigin(MongoDB.Bson.ObjectId originId);
    Task<List<AuditRecord>> GetAllAuditRecordsAsync();
    /// <summary>
    /// Page arguments are a page number and a page size.
    /// </summary>
    Task<List<AuditRecord>> GetPaginatedAsync(int pageNumber, int pageSize);
    Task<long> CountDocumentsAsync();
}
