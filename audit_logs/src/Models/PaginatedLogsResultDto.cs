using audit_logs.Models.DTO;
using System.Collections.Generic;

namespace audit_logs.Models;
/// <summary>
/// One page of query results, with the totals needed to render paging controls for any record
/// type.
/// One page of results with the totals needed to page through them.
/// </summary>
public class PaginatedLogsResultDto<T>
{
    /// <summary>
    /// An empty page.
    /// </summary>
    public PaginatedLogsResultDto() : this([])
    {
    }

    public PaginatedLogsResultDto(IEnumerable<T> records)
    {
        Records = records;
    }

    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public long TotalRecords { get; set; }
    public int TotalPages { get; set; }
    public IEnumerable<T> Records { get; set; }
    /// <summary>
    /// Set when nothing was found, for the caller to show.
    /// </summary>
    public string? Message { get; set; }
}
