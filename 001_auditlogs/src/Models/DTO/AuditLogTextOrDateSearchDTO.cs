namespace audit_logs.Models.DTO;
/// <summary>
/// Search by free text or by an exact time or a date range, one page at a time.
/// </summary>
public class AuditLogTextOrDateSearchDTO
{
    public int pageNumber { get; set; }
    public int pageSize { get; set; }
    public string? searchText { get; set; }
    public DateTime? actionTime { get; set; }
    public DateTime? startDate { get; set; }
    public DateTime? endDate { get; set; }
}
