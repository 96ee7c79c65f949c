namespace audit_logs.Models
{
    /// <summary>
    /// One audit entry as returned to callers, with its changes listed field by field.
    /// Flat form for output: Id as a string and change values unwrapped from BSON.
    /// </summary>
    public class AuditRecordDto
    {
        public string Id { get; set; }
        public string EntityType { get; set; }
        public string RecordId { get; set; }
        public string UserId { get; set; }
        public string ActionType { get; set; }
        public DateTime ActionTime { get; set; }
        public List<ChangeDto> Changes { get; set; }
        public string Reason { get; set; }
        public string? UserIpAddress { get; set; }
    }


    /// <summary>
    /// A single changed field, holding its old and new values and a type label.
    /// </summary>
    public class ChangeDto
    {
        public string Field { get; set; }
        /// <summary>
        /// Holds a plain .NET value when ConvertBsonValue could unwrap it, otherwise the BsonValue
        /// itself.
        /// </summary>
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public string ValueType { get; set; }
    }
}
