using System.Collections.Generic;

namespace audit_logs.Models;
/// <summary>
/// One page of results with the totals needed to page through them.
/// </summary>
public class PaginatedLogsResultDto<T>
{
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public long TotalRecords { get; set; }
    public int TotalPages { get; set; }
    public IEnumerable<T> Records { get; set; }
}
