using System;

namespace audit_logs.Models.DTO;
/// <summary>
/// Paged search that narrows results by user, record, entity type, and date, with each filter
/// being optional.
/// Each filter left null is a criterion the caller does not set.
/// </summary>
public class SpecificAuditLogFilterDto
{
    /// <summary>
    /// Page numbers start at 1, and by default a request returns ten records per page.
    /// </summary>
    public int pageNumber { get; set; } = 1;
    public int pageSize { get; set; } = 10;
    public string? userId { get; set; }
    public string? recordId { get; set; }

    /// <summary>
    /// Entities are usually tables in the database. so you can specify which table you want to check.
    /// </summary>
    public string? entityType { get; set; }

    /// <summary>
    /// The date of the audit record
    /// If used with endDate, the audit record must have been executed between these dates, including those dates.
    /// </summary>
    public DateTime? actionTime { get; set; }

    /// <summary>
    /// The minimum date limit of the audit record when looking for records in a time range
    /// </summary>
    public DateTime? startDate { get; set; }

    /// <summary>
    /// The maximum date limit of the audit record when looking for records in a time range
    /// </summary>
    public DateTime? endDate { get; set; }
}
