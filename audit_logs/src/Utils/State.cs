namespace audit_logs.Utils;

/// <summary>
/// The scope (entity kind) of the audit entry being written; AuditService sets it before it compares
/// the snapshots and clears it for the next entry.
/// </summary>
public static class State
{
    public static string? Scope { get; set; }
}
