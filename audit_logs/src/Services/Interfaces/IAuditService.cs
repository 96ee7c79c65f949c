using audit.Model;
using audit_logs.Models;
using audit_logs.Models.DTO;
using System.Security.Claims;
using System.Threading.Tasks;

namespace audit_logs.Services.Interfaces;
/// <summary>
/// Writes audit records and runs paged audit searches.
/// </summary>
public interface IAuditService
{
    Task RecordAuditAsync(AuditRecord auditRecord);
    /// <summary>
    /// This records the calling user, the states before and after a change, and an optional
    /// reason.
    /// Builds an entry from the signed-in user and the data before and after the change.
    /// </summary>
    Task CreateAuditLogAsync(ClaimsPrincipal user, object dataOriginal, object dataModified, string? reason = null);
    Task CreateAuditLogAsync(AuditLogData auditLogData);
    Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsBySpecificFilterAsync(SpecificAuditLogFilterDto filterDto);
    Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsMatchingTextOrDateAsync(AuditLogTextOrDateSearchDTO filtertTextOrDateDto);

    /// <summary>
    /// Attention!! This can be a bit slow if large objects are deep copied!
    /// Make sure this is only used for loggin purposes.
    /// Copies the source so its state can be kept before it is changed.
    /// </summary>
    Task<T> DeepCopyAsync<T>(T source); 

    /// <summary>
    /// Copies the source by going through JSON.
    /// </summary>
    Task<T> JsonDeepCopyAsync<T>(T source);
}
