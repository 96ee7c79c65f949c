using System;

namespace audit_logs.Models.DTO
{
    /// <summary>
    /// Search by free text or by an exact time or a date range, one page at a time.
    /// Paged search that matches free text, a single action date, or a start and end range.
    /// </summary>
    public class AuditLogTextOrDateSearchDTO
    {
        /// <summary>
        /// Page numbers start at 1, and by default a request returns ten records per page.
        /// </summary>
        public int pageNumber { get; set; } = 1;
        public int pageSize { get; set; } = 10;

        /// <summary>
        /// String to search
        /// </summary>
        public string? searchText { get; set; }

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
}
