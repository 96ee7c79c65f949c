using audit.Model;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace audit_logs.Repositories.Interfaces;
/// <summary>
/// This adds audit-specific bulk operations, lookups, and counts to the generic repository.
/// </summary>
public interface IAuditRecordRepository : IMongoRepository<AuditRecord>
{
    Task InsertOneAsync(AuditRecord auditRecord);
    /// <summary>
    /// This removes audit records that are older than the given date.
    /// Records exactly at that date go too.
    /// </summary>
    Task DeleteBeforeDate(DateTime date);
    /// <summary>
    /// The returned value is the number of records inserted.
    /// </summary>
    Task<long> InsertBatch(IEnumerable<AuditRecord> auditRecords);
    /// <summary>
    /// This returns every audit record that is linked to a single origin id.
    /// Returns the audit records tied to the given origin id.
    /// </summary>
    Task<List<AuditRecord>> FindAllFromOrigin(ObjectId originId);
    Task<List<AuditRecord>> GetAllAuditRecordsAsync();
    /// <summary>
    /// Page arguments are a page number and a page size.
    /// </summary>
    Task<List<AuditRecord>> GetPaginatedAsync(int pageNumber, int pageSize);
    Task<long> CountDocumentsAsync();
}
