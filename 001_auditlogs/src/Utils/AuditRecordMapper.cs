using audit.Model;
using audit_logs.Models;

namespace audit_logs.Utils
{
    public static class AuditRecordMapper
    {
        /// <summary>
        /// Lowercases EntityType for output; ValueType is not carried into the DTO.
        /// </summary>
        public static AuditRecordDto ToDto(this AuditRecord record)
        {
            return new AuditRecordDto
            {
                Id = record.Id.ToString(),
                EntityType = record.EntityType?.ToLower(),
                RecordId = record.RecordId,
                UserId = record.UserId,
                ActionType = record.ActionType,
                ActionTime = record.ActionTime,
                Reason = record.Reason,
                UserIpAddress = record.UserIpAddress,
                Changes = record.Changes.Select(c => new ChangeDto
                {
                    Field = c.Field,
                    OldValue = c.OldValue,
                    NewValue = c.NewValue,
                }).ToList()
            };
        }


    }
}
