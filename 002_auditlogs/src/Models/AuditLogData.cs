namespace audit_logs.Models
{
    /// <summary>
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
        public object OriginalJson { get; set; }
        public string ModifiedJson { get; set; }
        public string UserIpAddress { get; set; }
    }
}
