namespace audit_logs.Models
{
    /// <summary>
    /// Class that represents the structure to create a new AuditLog.
    /// OriginalJson may be an object or a JSON string; ModifiedJson is always JSON text.
    /// </summary>
    public class AuditLogData
    {
        public string EntityType { get; set; }
        public string RecordId { get; set; }
        public string UserId { get; set; }
        public string ActionType { get; set; }
        public string Reason { get; set; }
        public DateTime ActionTime { get; set; }
        /// <summary>
        /// The value before the change may be any object, while the value after is already a string.
        /// </summary>
        public object? OriginalJson { get; set; }
        public string? ModifiedJson { get; set; }
        public string UserIpAddress { get; set; }
    }
}
