/*
 * Converts a stored audit record to its output DTO, with the id as a string and each change's
 * values unwrapped through ConvertBsonValue.
 */
using audit.Model;
using audit_logs.Models;

namespace audit_logs.Utils
{
    public static class AuditRecordMapper
    {
        public static AuditRecordDto ToDto(this AuditRecord record)
        {
            // Fails with a named argument error instead of a null reference on the first member
            // access.
            if (record == null)
                throw new ArgumentNullException(nameof(record), "Record cannot be null");

            // Changes is projected directly, so a null list throws while an empty one yields an
            // empty list.
            return new AuditRecordDto
            {
                Id = record.Id.ToString(),
                EntityType = record.EntityType,
                RecordId = record.RecordId,
                UserId = record.UserId,
                ActionType = record.ActionType,
                ActionTime = record.ActionTime,
                Changes = record.Changes.Select(c => new ChangeDto
                {
                    Field = c.Field,
                    OldValue = AuditRecord.Change.ConvertBsonValue(c.OldValue),
                    NewValue = AuditRecord.Change.ConvertBsonValue(c.NewValue),
                    ValueType = c.ValueType
                }).ToList(),
                Reason = record.Reason,
                UserIpAddress = record.UserIpAddress
            };
        }
    }
}
