namespace audit_logs.Models.DTO;
/// <summary>
/// Each filter left null is a criterion the caller does not set.
/// </summary>
public class SpecificAuditLogFilterDto
{
    public int pageNumber { get; set; }
    public int pageSize { get; set; }
    public string? userId { get; set; }
    public string? recordId { get; set; }
    public string? entityType { get; set; }
    public DateTime? actionTime { get; set; }
    public DateTime? startDate { get; set; }
    public DateTime? endDate { get; set; }
}
