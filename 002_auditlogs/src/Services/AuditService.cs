using audit.Model;
using audit_logs.Models;
using audit_logs.Repositories.Interfaces;
using audit_logs.Services.Interfaces;
using audit_logs.Models.DTO;
using audit_logs.Utils;
using MongoDB.Bson;
using System.Security.Claims;

namespace audit_logs.Services
{
    /// <summary>
    /// Builds audit records from before and after snapshots and passes searches on to the
    /// repository.
    /// </summary>
    public class AuditService : IAuditService
    {
        // Esta propiedad representa el repositorio para acceder a los registros de auditoría. 
        public IAuditRecordRepository AuditLogRepository { get; }

        // Método para registrar una auditoría de manera asíncrona. 
        public async Task RecordAuditAsync(AuditRecord auditRecord)
        {
            if (auditRecord == null)
                throw new ArgumentNullException(nameof(auditRecord), "El registro de auditoría no puede ser nulo.");


            await AuditLogRepository.InsertOneAsync(auditRecord);
        }

        // Este método realiza una copia de un objeto usando reflexión. 
        public async Task<T> DeepCopyAsync<T>(T source)
        {
            return await Task.Run(() =>
            {
                if (source == null)
                    throw new ArgumentNullException(nameof(source), "El objeto fuente no puede ser nulo.");

                // MemberwiseClone is shallow: reference-type members stay shared with the source.
                var copyField = typeof(T).GetMethod("MemberwiseClone",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                return (T)copyField.Invoke(source, null);
            });
        }

        // Este método crea un registro de auditoría a partir de los datos de un usuario y los datos originales y modificados. 
        public async Task CreateAuditLogAsync(ClaimsPrincipal user, object dataOriginal, object dataModified, string reason)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user), "El usuario no puede ser nulo.");
            if (dataOriginal == null)
                throw new ArgumentNullException(nameof(dataOriginal), "Los datos originales no pueden ser nulos.");
            if (dataModified == null)
                throw new ArgumentNullException(nameof(dataModified), "Los datos modificados no pueden ser nulos.");

            var auditLogData = new AuditLogData
            {
                EntityType = dataOriginal.GetType().Name,
                RecordId = (dataOriginal.GetType().GetProperty("Id").GetValue(dataOriginal, null).ToString()),
                UserId = user.Identity.Name,
                ActionType = dataOriginal.GetType().Name,
                Reason = reason,
                ActionTime = DateTime.UtcNow,
                OriginalJson = dataOriginal,
                ModifiedJson = JsonConverter.ConvertObjectToJson(dataModified),
                UserIpAddress = "192.168.1.10"

            };

            await CreateAuditLogAsync(auditLogData);
        }

        // Este método crea un registro de auditoría a partir de datos ya convertidos en un objeto AuditLogData. 
        public async Task CreateAuditLogAsync(AuditLogData auditLogData)
        {
            if (auditLogData == null)
                throw new ArgumentNullException(nameof(auditLogData), "Los datos de auditoría no pueden ser nulos.");

            // Id is left at its default so the driver assigns a new ObjectId on insert.
            var auditRecord = new AuditRecord
            {
                EntityType = auditLogData.EntityType,
                RecordId = auditLogData.RecordId,
                UserId = auditLogData.UserId,
                ActionType = auditLogData.ActionType,
                ActionTime = auditLogData.ActionTime,
                Changes = new JsonComparer().GetDifferences(auditLogData.OriginalJson, auditLogData.ModifiedJson),
                Reason = auditLogData.Reason,
                UserIpAddress = auditLogData.UserIpAddress,

            };

            await RecordAuditAsync(auditRecord);
        }

        public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsBySpecificFilterAsync(SpecificAuditLogFilterDto filterDto)
        {
            return await AuditLogRepository.GetAuditLogsBySpecificFilterAsync(filterDto);
        }

        public async Task<PaginatedLogsResultDto<AuditRecordDto>> GetAuditLogsMatchingTextOrDateAsync(AuditLogTextOrDateSearchDTO filtertTextOrDateDto)
        {
            return await AuditLogRepository.GetAuditLogsMatchingTextOrDateAsync(filtertTextOrDateDto);
        }
    }
}
