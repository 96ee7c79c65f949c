using audit.Model;
using audit_logs.Models;
using audit_logs.Models.DTO;
using System.Security.Claims;
using System.Threading.Tasks;

namespace audit_logs.Services.Interfaces
{
    /// <summary>
    /// Writes audit records and runs paged audit searches.
    /// </summary>
    public interface IAuditService
    {
        Task RecordAuditAsync(AuditRecord auditRecord);
        /// <summary>
        /// This records the calling user, the states before and after a change, and an optional
        /// reason.
        /// </summary>
        Task CreateAuditLogAsync(ClaimsPrincipal user, object dataOriginal, object dataModified, string? reason = null);
        Task CreateAuditLogAsync(AuditLogData auditLogData);
        Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsBySpecificFilterAsync(SpecificAuditLogFilterDto filterDto);
        Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsMatchingTextOrDateAsync(AuditLogTextOrDateSearchDTO filtertTextOrDateDto);

        /// <summary>
        /// Attention!! This can be a bit slow if large objects are deep copied!
        /// Make sure this is only used for loggin purposes.
        /// </summary>
        Task<T> DeepCopyAsync<T>(T source); 
    }
}
