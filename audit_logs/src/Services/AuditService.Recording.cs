using audit.Model;
using audit_logs.Models;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services.Interfaces;
using audit_logs.Models.DTO;
using audit_logs.Utils;
using MongoDB.Bson;
using System.Security.Claims;
using Microsoft.Extensions.Logging.Abstractions;

namespace audit_logs.Services
{
    /// <summary>
    /// Builds audit records from before and after snapshots and passes searches on to the
    /// repository.
    /// </summary>
    public partial class AuditService : IAuditService
    {
        /// <summary>
        /// For callers that hand in only the repository: copies go through JSON, there is no
        /// request to take an IP address from, and errors are not logged.
        /// </summary>
        public AuditService(IAuditRecordRepository auditLogRepository)
            : this(new DeepCopyService(), new HttpContextAccessor(), NullLogger<AuditService>.Instance, auditLogRepository)
        {
        }

        // Método para registrar una auditoría de manera asíncrona. 
        // Método que guarda el log de auditoría
        public async Task RecordAuditAsync(AuditRecord auditRecord)
        {
            if (auditRecord == null)
                throw new ArgumentNullException(nameof(auditRecord), "El registro de auditoría no puede ser nulo.");


            await AuditLogRepository.InsertOneAsync(auditRecord);
        }
    }
}
